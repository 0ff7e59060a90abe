/*
 * Wizard step for the server installation folder, pre-filled from InstallMessage.RootPath. Next
 * first runs Validate, which creates the folder if it is missing and rejects any path that throws.
 * Only then is the text copied back into InstallMessage and the server-domain page opened with the
 * same object. The browse button only changes the text box, so nothing is stored until Next
 * succeeds. Results returned by later pages are passed upward unchanged.
 */
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;

namespace VelsaZo.Pages
{
    /// <summary>
    /// RootPathPage.xaml 的交互逻辑
    /// </summary>
    public partial class RootPathPage : PageFunction<WizardResult>
    {
        private InstallMessage _installMessage;

        public RootPathPage(InstallMessage installMessage)
        {
            InitializeComponent();
            tbkTip.Text = "请选择" + AppVars.gProductName + "服务器的安装路径。";

            _installMessage = installMessage;
            txtRootPath.Text = _installMessage.RootPath;

            grid.Background = new System.Windows.Media.SolidColorBrush(SystemColors.ControlColor);
        }

        #region Event handling methods
        private void Back_Button_Click(object sender, RoutedEventArgs e)
        {
            this.NavigationService?.GoBack();
        }

        private void Next_Button_Click(object sender, RoutedEventArgs e)
        {
            this.Cursor = Cursors.Wait;

            // On failure the page stays where it is; Validate has already shown the error, and the
            // cursor is still restored below.
            if (Validate())
            {
                FillProperties();

                ServerDomainPage wizardPage = new ServerDomainPage(_installMessage);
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

        private void wizardPage_Return(object sender, ReturnEventArgs<WizardResult> e)
        {
            OnReturn(e);
        }
        #endregion

        #region Utility
        /// <summary>
        /// Validation works by side effect: a missing folder is created at once, even if the user
        /// later goes back or cancels. Any exception counts as an invalid path, for example empty
        /// text or a folder that cannot be created.
        /// </summary>
        private bool Validate()
        {
            //目录控制
            try
            {
                if (!Directory.Exists(txtRootPath.Text))
                {
                    //不存在时创建目录
                    DirectoryInfo dri = new DirectoryInfo(txtRootPath.Text);
                    dri.Create();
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
            _installMessage.RootPath = txtRootPath.Text;
        }
        #endregion

        #region 选择更改服务器安装目录
        private void ChangedPath_Button_Click(object sender, RoutedEventArgs e)
        {
            // The folder picker comes from Windows Forms; the chosen path replaces the text only
            // when the user confirms with OK.
            System.Windows.Forms.FolderBrowserDialog folderDialog = new System.Windows.Forms.FolderBrowserDialog();
            folderDialog.Description = "选择" + AppVars.gProductName + "服务器的安装目录";

            if (folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                txtRootPath.Text = folderDialog.SelectedPath;
            }
        }
        #endregion
    }
}
