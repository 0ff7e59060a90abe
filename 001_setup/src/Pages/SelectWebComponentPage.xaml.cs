/*
 * Asks whether the wizard should install Tomcat or use one already present. Next records the
 * choice in the shared InstallMessage. It then opens ConfigureTomcatPage when rdoInstall is
 * checked and SelectTomcatPathPage otherwise, forwarding the Return result of whichever page
 * opens.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Input;

namespace VelsaZo.Pages
{
    /// <summary>
    /// SelectWebComponentPage.xaml 的交互逻辑
    /// </summary>
    public partial class SelectWebComponentPage : PageFunction<WizardResult>
    {
        private InstallMessage _installMessage;

        public SelectWebComponentPage(InstallMessage installMessage)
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

            // Runs before the branch, so PreloadedTomcat is set on both paths and is true exactly
            // when SelectTomcatPathPage is the page opened.
            FillProperties();

            if (rdoInstall.IsChecked == true)
            {
                ConfigureTomcatPage wizardPage = new ConfigureTomcatPage(_installMessage);
                wizardPage.Return += new ReturnEventHandler<WizardResult>(wizardPage_Return);

                this.NavigationService?.Navigate(wizardPage);
            }
            else
            {
                SelectTomcatPathPage wizardPage = new SelectTomcatPathPage(_installMessage);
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
        //当进入下一步时，将数据设置到安装信息中
        private void FillProperties()
        {
            // The cast needs IsChecked to be true or false; a null (indeterminate) state throws
            // here, before any navigation.
            _installMessage.PreloadedTomcat = !(bool)rdoInstall.IsChecked;
        }
        #endregion
    }
}
