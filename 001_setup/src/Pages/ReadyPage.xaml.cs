/*
 * Confirmation step of the setup wizard, from which the user goes back, starts the install or
 * cancels. Next builds an InstallProcessPage with the same InstallMessage and subscribes to its
 * Return, so the install page's result passes through this page's OnReturn to the page that opened
 * this one. Cancel asks first, then sets a global flag and returns Canceled.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;

namespace VelsaZo.Pages
{
    /// <summary>
    /// ReadyPage.xaml 的交互逻辑
    /// </summary>
    public partial class ReadyPage : PageFunction<WizardResult>
    {
        private InstallMessage _installMessage;

        public ReadyPage(InstallMessage installMessage)
        {
            InitializeComponent();

            _installMessage = installMessage;

            this.grid.Background = new SolidColorBrush(SystemColors.ControlColor);

            // The text block stays visible unless both MySQL and Tomcat are preloaded.
            if (_installMessage.PreloadedMySql && _installMessage.PreloadedTomcat)
            {
                this.textBlock.Visibility = Visibility.Hidden;
            }
        }

        private void Back_Button_Click(object sender, RoutedEventArgs e)
        {
            NavigationService?.GoBack();
        }

        private void Next_Button_Click(object sender, RoutedEventArgs e)
        {
            this.Cursor = Cursors.Wait;

            var wizardPage = new InstallProcessPage(_installMessage);
            // Without this subscription, the install page's result would never reach this page's
            // caller.
            wizardPage.Return += wizardPage_Return;
            NavigationService?.Navigate(wizardPage);

            this.Cursor = Cursors.Arrow;
        }

        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show($"您确定要终止安装{AppVars.gProductName}服务器吗？", this.WindowTitle, MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                // Set before OnReturn so the flag is already true when the return is handled.
                AppVars.gCloseFromPage = true;
                this.OnReturn(new ReturnEventArgs<WizardResult>(WizardResult.Canceled));
            }
        }

        private void wizardPage_Return(object sender, ReturnEventArgs<WizardResult> e)
        {
            this.OnReturn(e);
        }
    }
}
