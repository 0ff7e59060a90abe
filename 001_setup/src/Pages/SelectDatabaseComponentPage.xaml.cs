/*
 * Wizard step with a radio choice about MySQL. Next records in InstallMessage.PreloadedMySql
 * whether rdoInstall was left unchecked, then opens ConfigureMySqlPage when it is checked or
 * InitDatabasePage otherwise. Both branches get the same InstallMessage and forward their returned
 * result upward through OnReturn.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;

namespace VelsaZo.Pages
{
    /// <summary>
    /// SelectDatabaseComponentPage.xaml 的交互逻辑
    /// </summary>
    public partial class SelectDatabaseComponentPage : PageFunction<WizardResult>
    {
        private InstallMessage _installMessage;

        public SelectDatabaseComponentPage(InstallMessage installMessage)
        {
            InitializeComponent();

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
            this.Cursor = Cursors.Wait;

            // Runs before the branch, so whichever page opens next already sees the updated
            // PreloadedMySql.
            FillProperties();

            // IsChecked is a nullable bool, so comparing it with true treats null as not checked
            // and leads to InitDatabasePage.
            if (rdoInstall.IsChecked == true)
            {
                ConfigureMySqlPage wizardPage = new ConfigureMySqlPage(_installMessage);
                wizardPage.Return += new ReturnEventHandler<WizardResult>(wizardPage_Return);

                this.NavigationService?.Navigate(wizardPage);
            }
            else
            {
                InitDatabasePage wizardPage = new InitDatabasePage(_installMessage);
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
        //当进入下一步时，将数据设置到安装信息中
        private void FillProperties()
        {
            // A checked install button gives false and an unchecked one gives true; the cast of
            // the nullable IsChecked throws InvalidOperationException if it is null.
            _installMessage.PreloadedMySql = !(bool)rdoInstall.IsChecked;
        }
        #endregion
    }
}
