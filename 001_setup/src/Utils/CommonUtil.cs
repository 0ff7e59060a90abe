/*
 * Static installer helpers with no shared state: checking for a local TCP listener on a port or a
 * Windows service by name, reading text and key=value property files, AES encryption and
 * decryption of strings as Base64 text, and writing Start Menu shortcuts through the Windows
 * Script Host COM library.
 */
using System;
using System.ServiceProcess;
using System.Net.NetworkInformation;
using System.Net;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using IWshRuntimeLibrary;
using System.Windows;


namespace VelsaZo.Utils
{
    public static class CommonUtil
    {
        /// <summary>  
        /// 判断本机某端口是否被占用  
        /// </summary>  
        /// <param name="port">端口号</param>  
        /// <returns>返回结果</returns>  
        public static bool IsPortOccupied(int port)
        {
            bool result = false;
            IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
            // Only active TCP listeners count. UDP ports and outbound TCP connections are not
            // checked, so a port used only by those reads as free.
            IPEndPoint[] ipEndPoints = ipGlobalProperties.GetActiveTcpListeners();
            foreach (IPEndPoint item in ipEndPoints)
            {
                if (item.Port == port)
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        //判断服务是否存在
        public static bool IsServiceExisted(string serviceName)
        {
            ServiceController[] services = ServiceController.GetServices();
            foreach (ServiceController sc in services)
            {
                // Both names are lowercased, so the match ignores case; it compares ServiceName,
                // not DisplayName. A null serviceName throws on ToLower.
                if (sc.ServiceName.ToLower() == serviceName.ToLower())
                {
                    return true;
                }
            }
            return false;
        }

        #region 读取文档内容
        /// <summary>
        /// 读取文档内容
        /// </summary>
        public static string ReadTxtContent(string path)
        {
            StringBuilder content = new StringBuilder();
            using (StreamReader sr = new StreamReader(path, Encoding.UTF8))
            {
                String line = null;
                while ((line = sr.ReadLine()) != null)
                {
                    // ReadLine strips each line ending and AppendLine adds Environment.NewLine
                    // back, so LF and CRLF files both come out with the platform line ending, and
                    // a last line without an ending gains one.
                    content.AppendLine(line);
                }
            }
            return content.ToString();
        }
        #endregion

        #region 加密解密
        /// <summary>
        /// AES加密算法
        /// </summary>
        /// <param name="str">明文（待加密）</param>
        /// <param name="key">密钥</param>
        public static string AesEncrypt(string str, string key)
        {
            // Null or empty input returns an empty string without ever using the key.
            if (string.IsNullOrEmpty(str)) return string.Empty;
            Byte[] toEncryptArray = Encoding.UTF8.GetBytes(str);

            // The key is its UTF-8 bytes, which must total 16, 24 or 32; any other length throws
            // when Key is set. ECB uses no IV, so the same plaintext and key always give the same
            // output.
            RijndaelManaged rm = new RijndaelManaged
            {
                Key = Encoding.UTF8.GetBytes(key),
                Mode = CipherMode.ECB,
                Padding = PaddingMode.PKCS7
            };

            ICryptoTransform cTransform = rm.CreateEncryptor();
            // PKCS7 pads to whole 16-byte blocks. A 5-byte input becomes 16 bytes, while a 16-byte
            // input gains a full padding block to reach 32 bytes, which Base64 turns into 44
            // characters.
            Byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);

            return Convert.ToBase64String(resultArray, 0, resultArray.Length);
        }

        /// <summary>
        /// AES解密
        /// </summary>
        /// <param name="str">密文（待解密）</param>
        /// <param name="key">密钥</param>
        public static string AesDecrypt(string str, string key)
        {
            // Unlike AesEncrypt, null or empty input returns null rather than an empty string.
            // Input that is not Base64 throws FormatException, and a wrong key usually fails on
            // the padding with a CryptographicException.
            if (string.IsNullOrEmpty(str)) return null;
            Byte[] toEncryptArray = Convert.FromBase64String(str);

            RijndaelManaged rm = new RijndaelManaged
            {
                Key = Encoding.UTF8.GetBytes(key),
                Mode = CipherMode.ECB,
                Padding = PaddingMode.PKCS7
            };

            ICryptoTransform cTransform = rm.CreateDecryptor();
            Byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);

            return Encoding.UTF8.GetString(resultArray);
        }
    
        #endregion

        #region 在开始菜单创建启动快捷方式
        /// <summary>
        /// 在开始菜单创建启动快捷方式
        /// </summary>
        public static void CreateStartMenuShortcut(InstallMessage _installMessage)
        {
            // Every exception in here is caught and ignored, so shortcuts saved before a failure
            // stay in place.
            try
            {
                string path = @"C:\ProgramData\Microsoft\Windows\Start Menu\Programs";
                // The shortcuts go into a subfolder named after gProductName inside the all-users
                // Start Menu Programs folder; the subfolder is created if it is missing.
                if (!Directory.Exists(path + "\\" + AppVars.gProductName))
                {
                    new DirectoryInfo(path + "\\" + AppVars.gProductName).Create();
                }

                //shell快捷方式
                WshShell shell = new WshShellClass();
                IWshShortcut shortcut = null;

                // With PreloadedTomcat the shortcut runs startup.bat of the existing server.
                // Otherwise it targets the executable under bin at TomcatPath. Both use bin as the
                // working directory.
                if (_installMessage.PreloadedTomcat)
                {
                    shortcut = (IWshShortcut)shell.CreateShortcut(path + "\\" + AppVars.gProductName + "\\启动服务器.lnk");
                    shortcut.TargetPath = _installMessage.TomcatPath + "\\bin\\startup.bat";
                }
                else
                {
                    shortcut = (IWshShortcut)shell.CreateShortcut(path + "\\" + AppVars.gProductName + "\\" + AppVars.gProductName + "Tomcat服务器.lnk");
                    shortcut.TargetPath = _installMessage.TomcatPath + @"\bin\Tomcat9_Elmefenw.exe";
                }
                shortcut.WorkingDirectory = _installMessage.TomcatPath + "\\bin";  //起始位置
                shortcut.Save();


                //浏览器
                IWshShortcut shortcut2 = (IWshShortcut)shell.CreateShortcut(path + "\\" + AppVars.gProductName + "\\" + AppVars.gProductName + "Web.lnk");
                // The web shortcuts point at the local machine on TomcatPort. For example, port
                // 8080 gives a target under /app/web on port 8080. Their icons come from the web
                // folder under RootPath.
                shortcut2.TargetPath = @"http://127.0.0.1:" + _installMessage.TomcatPort + "/app/web";
                shortcut2.IconLocation = _installMessage.RootPath + @"\server\app\web\web.ico";
                shortcut2.Save();

                //证书管理
                IWshShortcut shortcut3 = (IWshShortcut)shell.CreateShortcut(path + "\\" + AppVars.gProductName + "\\证书管理.lnk");
                shortcut3.TargetPath = @"http://sales.elmefen.example/salesweb";
                shortcut3.IconLocation = _installMessage.RootPath + @"\server\app\web\certificate.ico";
                shortcut3.Save();

                //获取硬件信息
                IWshShortcut shortcut4 = (IWshShortcut)shell.CreateShortcut(path + "\\" + AppVars.gProductName + "\\获取服务器硬件信息.lnk");
                shortcut4.TargetPath = @"http://127.0.0.1:" + _installMessage.TomcatPort + "/app/web/html/hardwareInfo/hardwareInfo.html";
                shortcut4.IconLocation = _installMessage.RootPath + @"\server\app\web\hardwareInfo.ico";
                shortcut4.Save();

            }
            catch (Exception)
            {

            }

        }
        #endregion


        /// <summary>
        /// 通过.properties文件的path获取字典类
        /// </summary>
        public static Dictionary<string, string> GetPropertiesFromPath(string path)
        {
            // Each line is split at its first '=' only, so values may contain '='. Both sides are
            // trimmed, lines without '=' (blank lines included) are skipped, a later duplicate key
            // overwrites an earlier one, and lines starting with '#' get no special handling. For
            // example, " url = a=b " gives key "url" with value "a=b".
            Dictionary<string, string> dic = new Dictionary<string, string>();
            using (StreamReader sr = new StreamReader(path, Encoding.UTF8))
            {
                String line = string.Empty;
                while ((line = sr.ReadLine()) != null)
                {
                    string[] lineSplit = line.Split(new[] { '=' }, 2);
                    if (lineSplit.Length == 2)
                    {
                        dic[lineSplit[0].Trim()] = lineSplit[1].Trim();
                    }
                }
            }
            return dic;
        }

        public static Dictionary<string, string> GetPropertiesFrom(string str)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();

            // Splitting on '\n' alone leaves a '\r' at the end of each line, which Trim then
            // removes from the value. A null str throws.
            string[] strs = str.Split('\n');
            foreach (string s in strs)
            {
                string[] lineSplit = s.Split(new[] { '=' }, 2);
                if (lineSplit.Length == 2)
                {
                    dic[lineSplit[0].Trim()] = lineSplit[1].Trim();
                }
            }
            return dic;
        }
    }


}
