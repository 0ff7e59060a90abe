/*
 * Collects the MySQL install folder, port, root password and the product's database account, and
 * shows the free space of the fixed drive that the chosen folder is on. The constructor fills in
 * defaults and reads the disk space, and the folder button refreshes both. On Next, Validate runs
 * its checks in order and stops at the first failure. Only when every check passes does
 * FillProperties copy the values into the shared InstallMessage, and then the page moves to
 * SelectWebComponentPage. Cancel, and any result coming back from later pages, end this page
 * through OnReturn.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;

namespace VelsaZo.Pages
{
    /// <summary>
    /// ConfigureMySqlPage.xaml 的交互逻辑
    /// </summary>
    public partial class ConfigureMySqlPage : PageFunction<WizardResult>
    {
        /// <summary>
        /// This is the same InstallMessage reference each wizard page receives and passes on; this
        /// page writes only the MySQL fields.
        /// </summary>
        private InstallMessage _installMessage;

        public ConfigureMySqlPage(InstallMessage installMessage)
        {
            InitializeComponent();

            tbkTip.Text = "请选择MySQL数据库的安装路径，以及设置其运行端口、root用户的初始密码和" + AppVars.gProductName + "系统连接该数据库的账号和密码。";
            gbProductUser.Header = AppVars.gProductName + " 用户账户";

            txtMySqlPath.Text = "C:\\" + AppVars.gCompanyName_en;
            txtUserName.Text = AppVars.gCompanyName_en;
            _installMessage = installMessage;

            grid.Background = new System.Windows.Media.SolidColorBrush(SystemColors.ControlColor);
            // Runs after the default path is set because it picks the drive by reading
            // txtMySqlPath; if called earlier, the label would stay blank.
            GetAvailableSpace();
        }

        //获取剩余磁盘空间
        private void GetAvailableSpace()
        {
            // Lists the logical disks through WMI, skips any that are not fixed drives, and shows
            // the free space of the drive whose DeviceID (such as "D:") begins the path, so
            // "D:\Db" matches "D:". The label is cleared first, so a path on a removable, network
            // or unmatched drive leaves it empty. The prefix test is case-sensitive.
            SelectQuery query = new SelectQuery("select * from win32_logicaldisk");
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);
            ManagementObjectCollection collection = searcher.Get();
            tbkAvailableSpace.Text = string.Empty;
            if (collection != null && collection.Count > 0)
            {
                foreach (ManagementObject item in collection)
                {
                    //判断是否硬盘
                    int driveType = Convert.ToInt32(item["DriveType"]);
                    if (driveType != Convert.ToInt32(DriveType.Fixed))
                        continue;
                    //驱动器的名字
                    string deviceid = item["DeviceID"].ToString();
                    //设置成只取MySQL安装目录的磁盘空间
                    if (txtMySqlPath.Text.Trim().StartsWith(deviceid))
                    {
                        tbkAvailableSpace.Text = "可用空间：" + GetSpaceString(Convert.ToDouble(item["FreeSpace"]));
                    }
                }
            }
        }

        // 单位自动转换，大于1000时按1024进位，依次为B、KB、MB、GB、TB、PB
        private string GetSpaceString(double space)
        {
            // Divides by 1024 while the value is over 1000 and stops at PB however large the
            // input. Example: 1,500,000,000 bytes → 1,464,843.75 KB → 1,430.5 MB → 1.397 GB,
            // printed as "1.4GB". Because the threshold is 1000 but the divisor is 1024, 1010
            // bytes becomes 0.986 KB and prints as "1KB".
            List<string> list = new List<string>();
            list.Add("B");
            list.Add("KB");
            list.Add("MB");
            list.Add("GB");
            list.Add("TB");
            list.Add("PB");
            int index = 0;
            while (space > 1000d && index < list.Count - 1)
            {
                space /= 1024d;
                index++;
            }
            return Math.Round(space, 1).ToString() + list[index];
        }

        #region Event handling methods
        private void Back_Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.NavigationService?.GoBack();
        }

        private void Next_Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Cursor = Cursors.Wait;

            if (Validate())
            {
                FillProperties();

                // The next page gets the same InstallMessage, and subscribing to its Return lets a
                // finish or a cancel from any later page pass back up through wizardPage_Return.
                SelectWebComponentPage wizardPage = new SelectWebComponentPage(_installMessage);
                wizardPage.Return += new ReturnEventHandler<WizardResult>(wizardPage_Return);

                this.NavigationService?.Navigate(wizardPage);
            }

            this.Cursor = Cursors.Arrow;
        }

        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            // The default is No, so pressing Enter keeps the install going. On Yes the global
            // close flag is set before OnReturn ends this page function with Canceled.
            MessageBoxResult result = MessageBox.Show("您确定要终止安装" + AppVars.gProductName + "服务器吗？", this.WindowTitle, MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No);
            if (result == MessageBoxResult.Yes)
            {
                AppVars.gCloseFromPage = true;
                OnReturn(new ReturnEventArgs<WizardResult>(WizardResult.Canceled));
            }
        }

        private void wizardPage_Return(object sender, System.Windows.Navigation.ReturnEventArgs<WizardResult> e)
        {
            OnReturn(e);
        }
        #endregion

        #region Utility

        /// <summary>
        /// The checks run in order (folder, port, root password, account password), and the first
        /// failure shows a message, focuses that box and returns false. A missing folder is created
        /// here, and any exception from checking or creating it is reported as an invalid path. The
        /// folder stays on disk even if a later check fails.
        /// </summary>
        private bool Validate()
        {
            //目录控制
            try
            {
                if (!Directory.Exists(txtMySqlPath.Text))
                {
                    //不存在时创建目录
                    DirectoryInfo dri = new DirectoryInfo(txtMySqlPath.Text);
                    dri.Create();
                }
            }
            catch
            {
                MessageBox.Show("无效路径。", this.Title, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                return false;
            }

            //检查并校验端口号的有效性
            if (string.IsNullOrEmpty(txtPort.Text.Trim()))
            {
                MessageBox.Show("请输入端口号。", "选择MySql数据库的安装路径", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                txtPort.Focus();
                return false;
            }
            else
            {
                int port = 0;
                // Only whole numbers from 1000 to 65535 are accepted: "80" and "70000" fail the
                // range, "abc" fails parsing, and "3306" goes on to CommonUtil.IsPortOccupied.
                if (!int.TryParse(txtPort.Text.Trim(), out port) || port < 1000 || port > 65535)
                {
                    MessageBox.Show("端口号必须为1000到65535的整数。", "选择MySql数据库的安装路径", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                    txtPort.Focus();
                    return false;
                }
                else if (VelsaZo.Utils.CommonUtil.IsPortOccupied(port))
                {
                    MessageBox.Show("端口号 " + txtPort.Text.Trim() + " 已被占用。", "选择MySql数据库的安装路径", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                    txtPort.Focus();
                    return false;
                }
            }

            //检查并校验root账户密码的有效性
            if (string.IsNullOrEmpty(pbRootPassword.Password))
            {
                MessageBox.Show("请输入root 账户的密码。", "选择MySql数据库的安装路径", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                pbRootPassword.Focus();
                return false;
            }
            else if (!pbRootPassword.Password.Equals(pbRootPasswordConfirm.Password))
            {
                // Passwords are compared exactly, with no trimming.
                MessageBox.Show("root 账户的密码与确认密码不一致。", "选择MySql数据库的安装路径", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                pbRootPassword.Focus();
                return false;
            }

            //检查并校验用户账户密码的有效性
            if (string.IsNullOrEmpty(pbPassword.Password))
            {
                MessageBox.Show("请输入" + AppVars.gProductName + " 用户账户的密码。", "选择MySql数据库的安装路径", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                pbPassword.Focus();
                return false;
            }
            else if (!pbPassword.Password.Equals(pbPasswordConfirm.Password))
            {
                MessageBox.Show(AppVars.gProductName + " 用户账户的密码与确认密码不一致。", "选择MySql数据库的安装路径", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                pbPassword.Focus();
                return false;
            }

            return true;
        }

        //遍历删除目录下的所有文件和文件夹
        private void DeleteDir(string srcPath)
        {
            // Empties srcPath by deleting each subfolder recursively and each file, but leaves
            // srcPath itself. A failure on one entry is swallowed and the loop goes on; only the
            // directory listing, which sits outside the try, can throw.
            DirectoryInfo dir = new DirectoryInfo(srcPath);
            FileSystemInfo[] fileinfo = dir.GetFileSystemInfos();  //返回目录中所有文件和子目录
            foreach (FileSystemInfo i in fileinfo)
            {
                try
                {
                    if (i is DirectoryInfo)     //判断是否文件夹
                    {
                        DirectoryInfo subdir = new DirectoryInfo(i.FullName);
                        subdir.Delete(true);    //删除子目录和文件
                    }
                    else
                    {
                        File.Delete(i.FullName);      //删除指定文件
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        //当进入下一步时，将数据设置到安装信息中
        private void FillProperties()
        {
            // The install path is the chosen folder plus a MySQL56 subfolder, so "D:\Db" becomes
            // "D:\Db\MySQL56", on the same drive the free-space label reports.
            _installMessage.MySqlPath = txtMySqlPath.Text + "\\MySQL56";
            // The port and the user name are trimmed, while the passwords are stored exactly as
            // typed.
            _installMessage.DatabasePort = txtPort.Text.Trim();
            _installMessage.DatabaseRootPassword = pbRootPassword.Password;
            _installMessage.DatabaseUserName = txtUserName.Text.Trim();
            _installMessage.DatabasePassword = pbPassword.Password;
        }
        #endregion

        #region 选择更改 MySQL 安装目录
        private void ChangedPath_Button_Click(object sender, RoutedEventArgs e)
        {
            //选择目录
            System.Windows.Forms.FolderBrowserDialog folderDialog = new System.Windows.Forms.FolderBrowserDialog();
            folderDialog.Description = "选择MySQL数据库的安装目录";

            // On OK the new folder replaces the text and the free space is recomputed for its
            // drive; cancelling the dialog changes nothing.
            if (folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                txtMySqlPath.Text = folderDialog.SelectedPath;
                GetAvailableSpace();
            }
        }
        #endregion
    }
}
