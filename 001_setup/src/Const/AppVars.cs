/*
 * Application-wide static names, used in window titles, prompts and Start Menu shortcut paths,
 * plus a flag that lets a close skip the wizard's exit confirmation once.
 */
using System.Windows;
using System.Windows.Controls;

namespace VelsaZo
{
    static class AppVars
    {
        /// <summary>
        /// SetupWizard_Closing reads this flag and resets it to false on every close attempt, so
        /// setting it affects a single close.
        /// </summary>
        public static bool gCloseFromPage = false;

        public static string gCompanyName = "示例软件有限公司";

        public static string gCompanyName_en = "elmefen";
        /// <summary>
        /// 产品名称
        /// </summary>
        public static string gProductName = "elrelix";
        /// <summary>
        /// 产品版本
        /// </summary>
        public static string gEditionName = "企业版";

        //开始菜单快捷方式的文件夹
        public static string gStartMenuFolder = "elrelix";

        //在读取数据前显示的文字
        public static string gStringLogo = "elrelix";

        public static string gClientName = "Elmefen Windows Client";

    }
}
