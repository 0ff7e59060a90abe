/*
 * Lets the user point the wizard at an existing Tomcat folder instead of installing one. Next goes
 * on only when the folder exists and contains conf\server.xml. The path is then stored in the
 * shared InstallMessage and RootPathPage opens, with its Return result forwarded back through this
 * page. Cancel asks for confirmation and then ends the page with Canceled.
 */
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;

namespace VelsaZo.Pages
{
    /// <summary>
    /// SelectTomcatPathPage.xaml 的交互逻辑
    /// </summary>
    public partial class SelectTomcatPathPage : PageFunction<WizardResult>
    {
        private InstallMessage _installMessage;


        public SelectTomcatPathPage(InstallMessage installMessage)
        {
            InitializeComponent();

            _installMessage = installMessage;

            grid.Background = new System.Windows.Media.SolidColorBrush(SystemColors.ControlColor);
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

                RootPathPage wizardPage = new RootPathPage(_installMessage);
                wizardPage.Return += new ReturnEventHandler<WizardResult>(wizardPage_Return);

                this.NavigationService?.Navigate(wizardPage);
            }

            this.Cursor = Cursors.Arrow;
        }

        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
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
        /// Unlike the MySQL page, this creates nothing, so the folder must already exist. Example:
        /// "D:\tomcat" passes only if "D:\tomcat\conf\server.xml" is present. Exceptions thrown by
        /// malformed paths are caught and reported as a plain invalid path.
        /// </summary>
        private bool Validate()
        {
            //目录控制
            try
            {
                if (!Directory.Exists(txtTomcatPath.Text))
                {
                    MessageBox.Show("无效路径： " + txtTomcatPath.Text + " 。", this.Title, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                    return false;
                }

                //验证是否配置文件
                string tomcatConf = txtTomcatPath.Text + "\\conf\\server.xml";
                if (!File.Exists(tomcatConf))
                {
                    MessageBox.Show("无效路径：" + txtTomcatPath.Text + "。找不到" + tomcatConf + "文件。", this.Title, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                    return false;
                }
            }
            catch
            {
                MessageBox.Show("无效路径。", this.Title, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                return false;
            }

            return true;
        }

        //当进入下一步时，将数据设置到安装信息中
        private void FillProperties()
        {
            // Stored exactly as typed, without trimming, so it is the same text Validate checked.
            _installMessage.TomcatPath = txtTomcatPath.Text;
        }
        #endregion

        #region 选择更改 Tomcat 安装目录
        private void ChangedPath_Button_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderDialog = new System.Windows.Forms.FolderBrowserDialog();
            folderDialog.Description = "选择已安装的Tomcat服务器的根目录";

            if (folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Picking a folder only fills the box; the folder is checked when Next is pressed.
                txtTomcatPath.Text = folderDialog.SelectedPath;
            }
        }
        #endregion
    }
}
