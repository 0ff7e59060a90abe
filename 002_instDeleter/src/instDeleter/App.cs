/*
 * Runs a one-shot uninstall at startup: it reads the install location from the uninstall registry
 * entry and asks for confirmation. It then stops and deletes the MySQL and Tomcat services,
 * removes the Start Menu shortcuts, deletes the uninstall key and empties the server folder. The
 * location is cached in mSourcePath because its registry key is deleted before the final cmd.exe
 * step, which needs the path again. Any exception aborts the remaining steps and is shown in a
 * message box, and the application shuts down either way.
 */
using Microsoft.Win32;
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.ServiceProcess;
using System.Diagnostics;

namespace IxreNix
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private const string TITLE = "elrelix服务器卸载";
        private const string MYSQL_SERVICENAME = "MySQL56_Elmefen";
        private const string TOMCAT_SERVICENAME = "Tomcat9_Elmefen";
        /// <summary>
        /// Stays empty when there is no uninstall entry, which skips the whole uninstall.
        /// </summary>
        private string mSourcePath = string.Empty;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                mSourcePath = GetSourcePath();
                if (!string.IsNullOrEmpty(mSourcePath))
                {
                    // Services are stopped before any files are deleted, because files held open
                    // by running services could not be removed and DeleteDir would silently skip
                    // them.
                    if (MessageBox.Show("您确定要卸载elrelix服务器吗？", TITLE, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                    {
                        RemoveMySqlService();
                        RemoveTomcatService();

                        DeleteStartMenuShortcut();

                        DeleteRegedit();
                        DeleteDir(mSourcePath + "\\server");
                        MessageBox.Show("elrelix服务器已成功地从您的计算机移除。", TITLE, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);

                        DeleteItselfByCMD();
                    }
                }
                // Reached when the user declines the prompt too, so no window is left open.
                Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, TITLE, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Existence is checked first because reading Status on a missing service throws. If the
        /// service has not stopped within 15 seconds, WaitForStatus throws and the startup handler
        /// skips every later step. The sc delete process is awaited so the removal is issued before
        /// the files go.
        /// </summary>
        private void RemoveMySqlService()
        {
            if (IsServiceExisted(MYSQL_SERVICENAME))
            {
                using (ServiceController controller = new ServiceController(MYSQL_SERVICENAME))
                {
                    if (controller.Status == ServiceControllerStatus.Running)
                    {
                        controller.Stop();
                        controller.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(15.0));
                    }
                }
                using (Process sc = Process.Start(new ProcessStartInfo("sc.exe", "delete " + MYSQL_SERVICENAME) { CreateNoWindow = true, UseShellExecute = false }))
                {
                    sc.WaitForExit();
                }
            }
        }

        /// <summary>
        /// Same sequence as RemoveMySqlService, applied to the Tomcat service.
        /// </summary>
        private void RemoveTomcatService()
        {
            if (IsServiceExisted(TOMCAT_SERVICENAME))
            {
                using (ServiceController controller = new ServiceController(TOMCAT_SERVICENAME))
                {
                    if (controller.Status == ServiceControllerStatus.Running)
                    {
                        controller.Stop();
                        controller.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(15.0));
                    }
                }
                using (Process sc = Process.Start(new ProcessStartInfo("sc.exe", "delete " + TOMCAT_SERVICENAME) { CreateNoWindow = true, UseShellExecute = false }))
                {
                    sc.WaitForExit();
                }
            }
        }

        /// <summary>
        /// Reads InstallLocation from the 32-bit uninstall entry. Returns an empty string if the
        /// key is missing and null if the value is missing or not a string; the caller's
        /// IsNullOrEmpty check treats both cases as not installed.
        /// </summary>
        private string GetSourcePath()
        {
            string sourcePath = string.Empty;
            RegistryKey serverKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\WOW6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\Elmefen Server", false);
            if (serverKey != null)
            {
                sourcePath = serverKey.GetValue("InstallLocation") as string;
                serverKey.Close();
            }
            return sourcePath;
        }

        /// <summary>
        /// Deletes every file and subfolder inside srcPath but leaves srcPath itself in place. A
        /// failure on one entry is swallowed and the loop moves on, while a missing srcPath throws
        /// from GetFileSystemInfos up to the startup handler.
        /// </summary>
        public void DeleteDir(string srcPath)
        {
            DirectoryInfo dir = new DirectoryInfo(srcPath);
            FileSystemInfo[] fileinfo = dir.GetFileSystemInfos();
            foreach (FileSystemInfo i in fileinfo)
            {
                try
                {
                    if (i is DirectoryInfo)
                    {
                        DirectoryInfo subdir = new DirectoryInfo(i.FullName);
                        subdir.Delete(true);
                    }
                    else
                    {
                        File.Delete(i.FullName);
                    }
                }
                catch (System.Exception)
                {
                }
            }
        }

        /// <summary>
        /// File.Delete does not throw for a file that is absent, so missing shortcuts cause no
        /// error. The product folder is removed only if nothing else is left in it.
        /// </summary>
        private void DeleteStartMenuShortcut()
        {
            const string shortcutName1 = "启动服务器.lnk";
            const string shortcutName2 = "elrelixTomcat服务器.lnk";
            const string shortcutName3 = "elrelixWeb.lnk";
            const string shortcutName4 = "证书管理.lnk";
            const string shortcutName5 = "获取服务器硬件信息.lnk";
            string programsFolder = "C:\\ProgramData\\Microsoft\\Windows\\Start Menu\\Programs";
            if (Directory.Exists(programsFolder+"\\elrelix"))
            {
                File.Delete(programsFolder+"\\elrelix\\"+shortcutName1);
                File.Delete(programsFolder + "\\elrelix\\" + shortcutName2);
                File.Delete(programsFolder + "\\elrelix\\" + shortcutName3);
                File.Delete(programsFolder + "\\elrelix\\" + shortcutName4);
                File.Delete(programsFolder + "\\elrelix\\" + shortcutName5);

                var productFolder = new DirectoryInfo(programsFolder + "\\elrelix");
                if (productFolder.GetFileSystemInfos().Count() == 0)
                    productFolder.Delete(true);
            }
        }

        private void DeleteRegedit()
        {
            RegistryKey uninstallKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\WOW6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall", true);
            uninstallKey.DeleteSubKey("Elmefen Server");
            uninstallKey.Close();
        }

        private void DeleteItselfByCMD()
        {
            // The ping waits up to 1000 ms so this process can exit first. rmdir /s /q then
            // removes the server folder itself, which DeleteDir leaves, together with anything
            // that could not be deleted earlier.
            ProcessStartInfo psi = new ProcessStartInfo("cmd.exe", "/C ping 1.1.1.1 -n 1 -w 1000 > Nul & rmdir /s/q \"" + mSourcePath + "\\server\"");
            psi.WindowStyle = ProcessWindowStyle.Hidden;//设置窗口状态为隐藏
            psi.CreateNoWindow = true;
            // Not awaited: the uninstaller shuts down right after this and leaves the command
            // running on its own.
            Process.Start(psi);
        }

        /// <summary>
        /// Enumerates all services and lowercases both names before comparing, so the match ignores
        /// case.
        /// </summary>
        private bool IsServiceExisted(string serviceName)
        {
            ServiceController[] services = ServiceController.GetServices();
            foreach (ServiceController service in services)
            {
                if (service.ServiceName.ToLower() == serviceName.ToLower())
                {
                    return true;
                }
            }
            return false;
        }
    }
}
