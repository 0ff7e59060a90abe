/*
 * Wizard page that collects the Tomcat install folder and its connector, shutdown and redirect
 * ports, validates them, and stores them on the shared InstallMessage before moving on to
 * RootPathPage. The folder box starts from a default under C:\ and can be replaced through a
 * folder browser. Each time the path is set, a WMI query of fixed logical disks fills in the free
 * space of the matching drive. Next runs Validate, then FillProperties, then navigates. Whatever
 * result the next page returns is forwarded unchanged, so a finish or cancel further on travels
 * back up through this page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceProcess;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using VelsaZo.Properties;
using VelsaZo.Utils;
using System.Management;

namespace VelsaZo.Pages
{
    /// <summary>
    /// ConfigureTomcatPage.xaml 的交互逻辑
    /// </summary>
    public partial class ConfigureTomcatPage : PageFunction<WizardResult>
    {       
        /// <summary>
        /// Install settings object passed in by the caller and handed on to RootPathPage; this page
        /// writes the Tomcat path and port fields into it.
        /// </summary>
        private InstallMessage _installMessage;

        public ConfigureTomcatPage(InstallMessage installMessage)
        {
            this.InitializeComponent();

            // Default folder is C:\ followed by the English company name; FillProperties later
            // appends \tomcat9 to whatever folder is chosen.
            this.txtTomcatPath.Text = @"C:\" + AppVars.gCompanyName_en;
            this._installMessage = installMessage;     
            this.grid.Background = new SolidColorBrush(SystemColors.ControlColor);      

            // Runs after InitializeComponent and after the default path is set, so the free-space
            // label matches the drive of the starting folder.
            GetAvailableSpace();
        }
    
        private void Back_Button_Click(object sender, RoutedEventArgs e)
        {
            this.NavigationService?.GoBack();
        }
               
        private void Next_Button_Click(object sender, RoutedEventArgs e)
        {
            // The wait cursor covers validation, which can create a folder and probe ports; it is
            // reset on both the success and the failure paths.
            this.Cursor = Cursors.Wait;
            if (Validate())
            {                
                FillProperties();
                RootPathPage wizardPage = new RootPathPage(this._installMessage);
                // Subscribing before navigating lets the next page's result, finished or canceled,
                // pass straight up through wizardPage_Return.
                wizardPage.Return += new ReturnEventHandler<WizardResult>(wizardPage_Return);

                this.NavigationService?.Navigate(wizardPage);
            }
            this.Cursor = Cursors.Arrow;
        }
        
        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            // The default button is No, so pressing Enter on the prompt keeps the installer
            // running; only Yes returns Canceled to the caller.
            if (MessageBox.Show("您确定要终止安装" + AppVars.gProductName + "服务器吗？", this.WindowTitle, MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                AppVars.gCloseFromPage = true;
                OnReturn(new ReturnEventArgs<WizardResult>(WizardResult.Canceled));
            }
        }
     
        /// <summary>
        /// Relays the result of RootPathPage, and of anything after it, to this page's own caller
        /// unchanged.
        /// </summary>
        private void wizardPage_Return(object sender, ReturnEventArgs<WizardResult> e)
        {
            OnReturn(e);
        }
       
        /// <summary>
        /// Checks run in a fixed order and stop at the first failure, which shows a message and
        /// focuses the offending box: folder, connector port, shutdown port, redirect port, then
        /// that the three ports differ pairwise.
        /// </summary>
        private bool Validate()
        {
            try
            {
                // A missing folder is created here, before any port is checked, so it stays on
                // disk even when a later check fails; any exception while creating it (bad
                // characters, no such drive, no access) is reported as an invalid path.
                if (!Directory.Exists(this.txtTomcatPath.Text))
                {
                    DirectoryInfo di = new DirectoryInfo(this.txtTomcatPath.Text);
                    di.Create();
                }
            }
            catch
            {
                MessageBox.Show("无效路径。", this.Title, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                return false;
            }

            // Each port goes through the same three steps on trimmed text: not empty, then an
            // integer from 1000 to 65535 (so 80 or 70000 are rejected), then not reported occupied
            // by CommonUtil.IsPortOccupied.
            int port = 0;
            if (string.IsNullOrEmpty(this.txtPort.Text.Trim()))
            {
                MessageBox.Show("请输入端口号。", "选择MySql数据库的安装路径", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                this.txtPort.Focus();
                return false;
            }
            else if (!(Int32.TryParse(this.txtPort.Text.Trim(), out port) && port >= 1000 && port <= 65535))
            {
                MessageBox.Show("端口号必须为1000到65535的整数。", "选择MySql数据库的安装路径", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                this.txtPort.Focus();
                return false;
            }
            else if (CommonUtil.IsPortOccupied(port))
            {
                MessageBox.Show("端口号 " + this.txtPort.Text.Trim() + " 已被占用。", "选择MySql数据库的安装路径", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                this.txtPort.Focus();
                return false;
            }

            int shutDown = 0;
            if (string.IsNullOrEmpty(this.txtShutdownPort.Text.Trim()))
            {
                MessageBox.Show("请输入端口号。", "选择MySql数据库的安装路径", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                this.txtShutdownPort.Focus();
                return false;
            }
            else if (!(Int32.TryParse(this.txtShutdownPort.Text.Trim(), out shutDown) && shutDown >= 1000 && shutDown <= 65535))
            {
                MessageBox.Show("端口号必须为1000到65535的整数。", "选择MySql数据库的安装路径", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                this.txtShutdownPort.Focus();
                return false;
            }
            else if (CommonUtil.IsPortOccupied(shutDown))
            {
                MessageBox.Show("端口号 " + this.txtShutdownPort.Text.Trim() + " 已被占用。", "选择MySql数据库的安装路径", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                this.txtShutdownPort.Focus();
                return false;
            }

            int redirect = 0;
            if (string.IsNullOrEmpty(this.txtRedirectPort.Text.Trim()))
            {
                MessageBox.Show("请输入端口号。", "选择MySql数据库的安装路径", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                this.txtRedirectPort.Focus();
                return false;
            }
            else if (!(Int32.TryParse(this.txtRedirectPort.Text.Trim(), out redirect) && redirect >= 1000 && redirect <= 65535))
            {
                MessageBox.Show("端口号必须为1000到65535的整数。", "选择MySql数据库的安装路径", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                this.txtRedirectPort.Focus();
                return false;
            }
            else if (CommonUtil.IsPortOccupied(redirect))
            {
                MessageBox.Show("端口号 " + this.txtRedirectPort.Text.Trim() + " 已被占用。", "选择MySql数据库的安装路径", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                this.txtRedirectPort.Focus();
                return false;
            }

            // Distinctness is checked only after all three ports pass on their own; for example
            // 8080, 8005, 8080 fails the connector-versus-redirect test and focuses the connector
            // box.
            if (port == shutDown)
            {
                MessageBox.Show("连接端口与关闭端口不能相等。", this.WindowTitle, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                this.txtPort.Focus();
                return false;
            }
            if (port == redirect)
            {
                MessageBox.Show("连接端口与重定向端口不能相等。", this.WindowTitle, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                this.txtPort.Focus();
                return false;
            }
            if (shutDown == redirect)
            {
                MessageBox.Show("关闭端口与重定向端口不能相等。", this.WindowTitle, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                this.txtShutdownPort.Focus();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Removes every file and subfolder inside srcPath but leaves srcPath itself; a failure on
        /// one entry is swallowed so the remaining entries are still attempted.
        /// </summary>
        private void DeleteDir(string srcPath)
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
                catch (Exception)
                {
                }
            }
        }  

        private void FillProperties()
        {   
            // The stored Tomcat path is the chosen folder plus \tomcat9, so C:\Apps becomes
            // C:\Apps\tomcat9; the ports are stored as their raw, untrimmed text.
            this._installMessage.TomcatPath = this.txtTomcatPath.Text + "\\tomcat9";
                    
            this._installMessage.TomcatPort = this.txtPort.Text;
            this._installMessage.TomcatShutdownPort = this.txtShutdownPort.Text;
            this._installMessage.TomcatRedirectPort = this.txtRedirectPort.Text;

        }
       
        private void ChangedPath_Button_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderDialog = new System.Windows.Forms.FolderBrowserDialog();
            folderDialog.Description = "将Tomcat服务器安装到以下路径：";
            if (folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Only an OK result replaces the path and refreshes the free-space label;
                // cancelling the dialog keeps the previous folder.
                this.txtTomcatPath.Text = folderDialog.SelectedPath;                

                GetAvailableSpace();
            }
        }

        /// <summary>
        /// Lists logical disks through WMI and skips all but fixed drives (DriveType 3, the value
        /// of System.IO.DriveType.Fixed). It shows the free space of the drive whose DeviceID, such
        /// as C:, the path text starts with; the label stays empty if none matches.
        /// </summary>
        private void GetAvailableSpace()
        {
            SelectQuery query = new SelectQuery("select * from win32_logicaldisk");
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);
            ManagementObjectCollection collection = searcher.Get();
            this.tbkAvailableSpace.Text = string.Empty;
            if (collection != null && collection.Count > 0)
            {
                foreach (ManagementObject item in collection)
                {
                    int driveType = Convert.ToInt32(item["DriveType"]);
                    if (driveType != Convert.ToInt32(DriveType.Fixed))
                        continue;

                    string letter = item["DeviceID"].ToString();
                    if (txtTomcatPath.Text.Trim().StartsWith(letter))
                    {
                        this.tbkAvailableSpace.Text = "可用空间：" +  GetSpaceString(Convert.ToDouble(item["FreeSpace"]));
                    }
                }
            }
        }
        private string GetSpaceString(double space)
        {
            List<string> units = new List<string>();
            units.Add("B");
            units.Add("KB");
            units.Add("MB");
            units.Add("GB");
            units.Add("TB");
            units.Add("PB");
            int index = 0;
            // Divides by 1024 while the value exceeds 1000 and a larger unit exists. So 5368709120
            // bytes steps through 5242880 and 5120 down to 5 and prints 5GB, and because the
            // threshold is 1000, 1010 bytes shows as 1KB; PB is the largest unit.
            while (space > 1000 && index < units.Count - 1)
            {
                space /= 1024;
                index++;
            }
            return Math.Round(space, 1).ToString() + units[index];
        }    
    }    
}
