/*
 * Loads setup.exe's embedded resources through a ResourceManager bound to CommonUtil's assembly.
 * It checks that the uninstaller binary and its startup config are present, and that each module's
 * properties template holds the chosen port once {port} is replaced.
 */
using System.Resources;
using System.Text;
using VelsaZo.Utils;
using Xunit;

namespace setup.Tests
{
    // setup.exe 的 Properties/Resources：安装与修复写出的配置模板，以及随安装拷贝的卸载程序
    public class SetupResourcesTests
    {
        private static readonly ResourceManager Resources = new ResourceManager("VelsaZo.Properties.Resources", typeof(CommonUtil).Assembly);

        [Fact]
        public void SetupCarriesTheUninstallerAndItsStartupConfig()
        {
            byte[] uninst = (byte[])Resources.GetObject("uninst");

            // MZ is the header that Windows executables start with.
            Assert.Equal("MZ", Encoding.ASCII.GetString(uninst, 0, 2));
            Assert.Contains("sku=\".NETFramework,Version=v4.8\"", Resources.GetString("uninst_exe"));
        }

        [Fact]
        public void PropertiesTemplatesTakeThePortAndBdasystemTheVersion()
        {
            foreach (string module in new[] { "bdasystem", "BusinessModel", "DataSource", "DataOrganize", "Report" })
            {
                string content = Encoding.Default.GetString((byte[])Resources.GetObject(module)).Replace("{port}", "8086");

                Assert.Contains(CommonUtil.GetPropertiesFrom(content).Values, value => value.Contains("8086"));
            }

            string bdasystem = Encoding.Default.GetString((byte[])Resources.GetObject("bdasystem"));
            // bdasystem must also carry a version line with four numeric parts, such as 1.0.0.0.
            Assert.Matches(@"(?<=version = )\d+(.\d+){3}", bdasystem);
        }
    }
}
