/*
 * Runs the first page of a server setup wizard. It fills in the logo and welcome text, then either
 * opens the licence agreement page with the same install message or, after the user confirms,
 * returns Canceled. Later pages' results come back through this page's Return, so the wizard's
 * caller gets its result from here.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Security.Cryptography;


namespace VelsaZo.Pages
{
    /// <summary>
    /// WelcomePage.xaml 的交互逻辑
    /// </summary>
    public partial class WelcomePage : PageFunction<WizardResult>
    {
        InstallMessage _installMessage;

        public WelcomePage(InstallMessage installMessage)
        {
            this.InitializeComponent();

            tbkProduct.Text = AppVars.gStringLogo;
            tbkTip1.Text = "欢迎使用" + AppVars.gProductName + " " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(2) + " 服务器安装向导";
            tbkTip2.Text = "向导将指引您在计算机中安装" + AppVars.gProductName + "服务器。若要继续，请单击“下一步”。";

            _installMessage = installMessage;
        }

        private void Next_Button_Click(object sender, RoutedEventArgs e)
        {
            this.Cursor = Cursors.Wait;
            LicenceAgreementPage lap = new LicenceAgreementPage(_installMessage);
            // Subscribing before navigating lets the licence page's result be passed on through
            // OnReturn here.
            lap.Return += new ReturnEventHandler<WizardResult>(wizardPage_Return);
            NavigationService?.Navigate(lap);
            // Navigate is asynchronous, so the wait cursor covers only building the next page.
            this.Cursor = Cursors.Arrow;
        }

        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("您确定要终止安装" + AppVars.gProductName + "服务器吗？", WindowTitle, MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                AppVars.gCloseFromPage = true;
                OnReturn(new ReturnEventArgs<WizardResult>(WizardResult.Canceled));
            }
        }

        void wizardPage_Return(object sender, ReturnEventArgs<WizardResult> e)
        {
            OnReturn(e);
        }
    }
}
