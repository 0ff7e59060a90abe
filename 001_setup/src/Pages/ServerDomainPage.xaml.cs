/*
 * Collects the protocol, the domain or IP, and the external port the server will be reached at,
 * then opens ReadyPage. The port box is prefilled from InstallMessage.TomcatPort, which an earlier
 * step set. After validation, the three trimmed values go into the shared InstallMessage. Results
 * from ReadyPage and a confirmed Cancel both leave through OnReturn.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Input;

namespace VelsaZo.Pages
{
    /// <summary>
    /// ServerDomainPage.xaml 的交互逻辑
    /// </summary>
    public partial class ServerDomainPage : PageFunction<WizardResult>
    {
        private InstallMessage _installMessage;

        public ServerDomainPage(InstallMessage installMessage)
        {
            InitializeComponent();
            tbkTip.Text = AppVars.gProductName + "服务器域或 IP：";

            _installMessage = installMessage;
            grid.Background = new System.Windows.Media.SolidColorBrush(SystemColors.ControlColor);
            // TomcatPort is read once, at construction, so a later change to it does not reach
            // this box. The entered value is saved as TomcatOutsidePort, and TomcatPort itself is
            // left untouched.
            txtPort.Text = _installMessage.TomcatPort;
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

                ReadyPage wizardPage = new ReadyPage(_installMessage);
                wizardPage.Return += new ReturnEventHandler<WizardResult>(wizardPage_Return);

                this.NavigationService?.Navigate(wizardPage);
            }

            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Only checks that each box is non-empty, in the order protocol, domain, port, and focuses
        /// the first empty one. Unlike the MySQL port, this port gets no number or range check.
        /// </summary>
        private bool Validate()
        {
            if (string.IsNullOrEmpty(txtProtocol.Text))
            {
                System.Windows.MessageBox.Show("请输入访问协议。", this.Title, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                txtProtocol.Focus();
                return false;
            }

            if (string.IsNullOrEmpty(txtDomain.Text))
            {
                System.Windows.MessageBox.Show("请输入域或IP。", this.Title, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                txtDomain.Focus();
                return false;
            }

            if (string.IsNullOrEmpty(txtPort.Text))
            {
                System.Windows.MessageBox.Show("请输入端口。", this.Title, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                txtPort.Focus();
                return false;
            }

            return true;
        }

        //当进入下一步时，将数据设置到安装信息中
        private void FillProperties()
        {
            // All three values are trimmed when saved.
            _installMessage.TomcatProtocol = txtProtocol.Text.Trim();
            _installMessage.TomcatDomain = txtDomain.Text.Trim();
            _installMessage.TomcatOutsidePort = txtPort.Text.Trim();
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
    }
}
