/*
 * One step of a WPF page-function installation wizard: it shows the licence text read from
 * license.txt in the program's base directory and, on Next, opens the database-component step,
 * handing it the same InstallMessage. Each page subscribes to the Return event of the page it
 * opens and re-raises that result with OnReturn, so a finish or cancel outcome travels back up the
 * chain of pages to whoever started the wizard. Cancel asks for confirmation first, then sets the
 * shared gCloseFromPage flag and returns Canceled.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;
using VelsaZo.Utils;

namespace VelsaZo.Pages
{
    /// <summary>
    /// LicenceAgreementPage.xaml 的交互逻辑
    /// </summary>
    public partial class LicenceAgreementPage : PageFunction<WizardResult>
    {
        private InstallMessage _installMessage;

        public LicenceAgreementPage(InstallMessage installMessage)
        {
            InitializeComponent();
            tbkTip.Text = "请阅读" + AppVars.gProductName + "许可协议。接受协议中的条款后才能继续安装。";
            txtLicence.Text = CommonUtil.ReadTxtContent(AppDomain.CurrentDomain.BaseDirectory + "license.txt");

            _installMessage = installMessage;

            grid.Background = new System.Windows.Media.SolidColorBrush(SystemColors.ControlColor);
        }

        #region Event handling methods
        private void Back_Button_Click(object sender, RoutedEventArgs e)
        {
            this.NavigationService?.GoBack();
        }

        private void Next_Button_Click(object sender, RoutedEventArgs e)
        {
            // The wait cursor only covers building the next page and starting navigation, which
            // WPF completes asynchronously, so it is reset right after Navigate returns.
            this.Cursor = Cursors.Wait;

            SelectDatabaseComponentPage wizardPage = new SelectDatabaseComponentPage(_installMessage);
            wizardPage.Return += new ReturnEventHandler<WizardResult>(wizardPage_Return);

            this.NavigationService?.Navigate(wizardPage);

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
    }
}
