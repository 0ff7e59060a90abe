/*
 * Tests the installer's CommonUtil helpers: AES encryption of the stored database password,
 * parsing of key=value properties text from a string or a file, the port-occupancy check and
 * reading a UTF-8 text file. Each test builds its own input, so the tests can run in any order.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using VelsaZo.Utils;
using Xunit;

namespace setup.Tests
{
    public class CommonUtilTests
    {
        // InstallProcessPage.AddRegedit 存 DBPWD 用的密钥
        private const string RegistryKey = "AES_KEY_16_CHARS";

        /// <summary>
        /// The encoding writes no byte order mark, so the file holds only the UTF-8 text. The temp
        /// file is not deleted afterwards.
        /// </summary>
        private static string TempFile(string content)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, content, new UTF8Encoding(false));
            return path;
        }

        [Fact]
        public void RegistryPasswordRoundTripsOnlyWithTheKeyThatStoredIt()
        {
            string stored = CommonUtil.AesEncrypt("根密码 p@ss;word", RegistryKey);

            Assert.NotEqual("根密码 p@ss;word", stored);
            Assert.Equal("根密码 p@ss;word", CommonUtil.AesDecrypt(stored, RegistryKey));

            // A wrong key may throw CryptographicException or return other text. The test accepts
            // both and only requires that the plaintext is not recovered.
            string other;
            try
            {
                other = CommonUtil.AesDecrypt(stored, "AES_KEY_16_BYTES");
            }
            catch (CryptographicException)
            {
                other = null;
            }
            Assert.NotEqual("根密码 p@ss;word", other);
        }

        [Fact]
        public void EmptyPasswordIsStoredEmptyAndReadBackAsNothing()
        {
            Assert.Equal(string.Empty, CommonUtil.AesEncrypt(string.Empty, RegistryKey));
            // Empty input encrypts to empty, but decrypting empty gives null, so a caller reading
            // an unset value gets null.
            Assert.Null(CommonUtil.AesDecrypt(string.Empty, RegistryKey));
        }

        [Fact]
        public void PropertiesAreTrimmedAndMalformedLinesSkipped()
        {
            // 值里可以有等号；重复的键取最后一个（与 Java 读取 .properties 相同）
            const string content = "version = 1.0.0.0\r\n# 注释\r\nserver.port=8080\r\n\r\nurl = a=b\r\n  name =  elrelix  \r\nserver.port = 8086\r\n";

            var fromString = CommonUtil.GetPropertiesFrom(content);
            var fromPath = CommonUtil.GetPropertiesFromPath(TempFile(content));

            foreach (var dic in new[] { fromString, fromPath })
            {
                // Four keys remain because the comment and blank lines add nothing. The second
                // server.port replaces 8080 with 8086.
                Assert.Equal(4, dic.Count);
                Assert.Equal("1.0.0.0", dic["version"]);
                Assert.Equal("8086", dic["server.port"]);
                Assert.Equal("elrelix", dic["name"]);
                Assert.Equal("a=b", dic["url"]);
            }
        }

        [Fact]
        public void PortIsOccupiedOnlyWhileAListenerHoldsIt()
        {
            // Port 0 lets the OS pick a free port, so the test never collides with a fixed one.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            try
            {
                Assert.True(CommonUtil.IsPortOccupied(port));
            }
            finally
            {
                listener.Stop();
            }
            Assert.False(CommonUtil.IsPortOccupied(port));
        }

        [Fact]
        public void ReadTxtContentReadsUtf8ChineseText()
        {
            string path = TempFile("elrelix 软件许可协议\n示例软件有限公司");

            // The single \n becomes Environment.NewLine, and a newline is also added after the
            // last line.
            Assert.Equal("elrelix 软件许可协议" + Environment.NewLine + "示例软件有限公司" + Environment.NewLine, CommonUtil.ReadTxtContent(path));
        }
    }
}
