/*
 * Lets the user choose how to change an existing installation. Next acts only when rdoRepair is
 * checked, opening RepairProcessPage with the shared InstallMessage and forwarding its Return
 * result. With any other option selected, Next leaves the page where it is. Cancel asks for
 * confirmation, sets the global close flag and returns Canceled.
 */
using System.Windows;
using System.Windows.Navigation;
using System.Windows.Input;

namespace VelsaZo.Pages
{
    /// <summary>
    /// UpdatePage.xaml 的交互逻辑
    /// </summary>
    public partial class UpdatePage : PageFunction<WizardResult>
    {
        private InstallMessage _installMessage;

        public UpdatePage(InstallMessage installMessage)
        {
            InitializeComponent();
            tbkTip.Text = "更改" + AppVars.gProductName + "服务器的安装。";

            _installMessage = installMessage;

            grid.Background = new System.Windows.Media.SolidColorBrush(SystemColors.ControlColor);
        }

        #region Event handling methods
        private void Next_Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Cursor = Cursors.Wait;

            // IsChecked is a nullable bool, so comparing with true makes both false and null skip
            // navigation.
            if (rdoRepair.IsChecked == true)
            {
                RepairProcessPage wizardPage = new RepairProcessPage(_installMessage);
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
    }
}
