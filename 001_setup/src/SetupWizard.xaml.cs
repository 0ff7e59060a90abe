/*
 * Picks a fresh-install flow or an update flow by checking whether the product's Uninstall
 * registry key exists, and hosts that flow in a navigation window that asks for confirmation
 * before the user aborts. Each launcher is a PageFunction that owns one InstallMessage and
 * navigates to its first page in Start. When that page returns, the launcher raises WizardReturn
 * with the page's result and the InstallMessage, and the window closes. The update launcher first
 * loads the previous install's paths, ports and decrypted database password from the same key.
 */
using System;
using System.Windows;
using System.Reflection;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Windows.Navigation;

namespace VelsaZo
{
    public class SetupWizard: global::SetupWizard.NavigationWindow
    {
        public InstallMessage InstallMessage
        {
            get;
            private set;
        }
        
        public SetupWizard()
        {
            InitializeComponent();
            this.Closing += SetupWizard_Closing;

            this.Title = AppVars.gProductName + AppVars.gEditionName + " " + Assembly.GetExecutingAssembly().GetName().Version.ToString(2) + " 服务器安装向导";
            try
            {
                //Server程序没安装过，现在开始安装
                RegistryKey productionLocation = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\Elmefen Server", true);
                // The key is opened writable under LocalMachine. A process without write access
                // gets an exception there, which the catch turns into a message and a shutdown. A
                // null key means no earlier install and starts the install flow; an existing key
                // is closed at once and starts the update flow.
                if (productionLocation == null)
                {
                    var wizardLauncher = new SetupWizardLauncher();
                    wizardLauncher.WizardReturn += wizardLauncher_WizardReturn;
                    // Navigate hosts the launcher PageFunction, and its Start override then moves
                    // on to the first real page.
                    Navigate(wizardLauncher);
                }
                else
                {
                    productionLocation.Close();
                    var wizardLauncher = new UpdateWizardLauncher();
                    wizardLauncher.WizardReturn += wizardLauncher_WizardReturn;
                    Navigate(wizardLauncher);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, this.Title, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                Application.Current.Shutdown();
            }

        }

        /// <summary>
        /// Any result closes the window; the result and data carried in e are not inspected here.
        /// </summary>
        private void wizardLauncher_WizardReturn(object sender, WizardReturnEventArgs e)
        {
            this.Close();
        }

        private void SetupWizard_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The prompt is skipped when a page has set gCloseFromPage or when the finish page is
            // showing. The flag is reset below whether or not this close goes ahead.
            if (!AppVars.gCloseFromPage)
            {
                if (!(this.Content is Pages.FinishPage))
                {
                    // The default button is No, and answering No cancels the close.
                    if (MessageBox.Show("您确定要终止安装" + AppVars.gProductName + "服务器吗？", this.Title, 
                        MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.No)
                    {
                        e.Cancel = true;
                    }
                }
            }
            AppVars.gCloseFromPage = false;
        }
    }


    /// <summary>
    /// Install-flow launcher. KeepAlive keeps this same instance in the navigation journal, so its
    /// InstallMessage and the Return handler on the welcome page survive navigating away from it.
    /// </summary>
    public class SetupWizardLauncher : System.Windows.Navigation.PageFunction<WizardResult>
    {
        private readonly InstallMessage _installMessage = new InstallMessage();
        public event WizardReturnEventHandler WizardReturn;

        protected override void Start()
        {
            base.Start();
            this.KeepAlive = true;
            _installMessage.InstallerType = InstallerTypeEnum.First;
            var welcomePage = new Pages.WelcomePage(_installMessage);
            welcomePage.Return += wizardPage_Return;
            // If the function is not hosted, NavigationService is null and no page is shown.
            NavigationService?.Navigate(welcomePage);
        }

        private void wizardPage_Return(object sender, ReturnEventArgs<WizardResult> e)
        {
            // Forwards the page's own result together with the shared InstallMessage, then
            // OnReturn(null) ends this PageFunction without a result of its own.
            WizardReturn?.Invoke(this, new WizardReturnEventArgs(e.Result, _installMessage));
            OnReturn(null);
        }
    }

    public class UpdateWizardLauncher : System.Windows.Navigation.PageFunction<WizardResult>
    {
        const string TOMCAT_SERVICENAME = "Tomcat9_Elmefen";

        private readonly InstallMessage _installMessage = new InstallMessage();
        public event WizardReturnEventHandler WizardReturn;

        protected override void Start()
        {
            base.Start();
            this.KeepAlive = true;
            // InitInstallMessage runs before the type is set and the page is built, so UpdatePage
            // receives the stored values.
            InitInstallMessage();
            _installMessage.InstallerType = InstallerTypeEnum.Update;
            var updatePage = new Pages.UpdatePage(_installMessage);
            updatePage.Return += wizardPage_Return;
            NavigationService?.Navigate(updatePage);
        }

        private void InitInstallMessage()
        {
            // Each value is read with "as string", so a missing or non-string value becomes null.
            // Only the protocol, the MySQL port and the password get fallbacks. If the key is
            // gone, the InstallMessage defaults stay as they are.
            try
            {
                RegistryKey productionLocation = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\Elmefen Server", true);
                if (productionLocation != null)
                {
                    _installMessage.RootPath = productionLocation.GetValue("InstallLocation") as string;

                    _installMessage.TomcatPath = productionLocation.GetValue("TomcatPath") as string;

                    _installMessage.TomcatProtocol = productionLocation.GetValue("TomcatProtocol") as string;
                    if (string.IsNullOrEmpty(_installMessage.TomcatProtocol))
                    {
                        _installMessage.TomcatProtocol = "http://";
                    }

                    _installMessage.TomcatDomain = productionLocation.GetValue("TomcatDomain") as string;

                    _installMessage.TomcatPort = productionLocation.GetValue("TomcatPort") as string;

                    var portstr = productionLocation.GetValue("MySQLPort") as string;
                    if (!string.IsNullOrEmpty(portstr))
                    {
                        _installMessage.DatabasePort = portstr;
                    }
                    else
                    {
                        // For example, with no MySQLPort value stored, DatabasePort becomes
                        // "3306".
                        _installMessage.DatabasePort = "3306";

                    }

                    // The stored password is AES ciphertext in Base64. A missing or empty value
                    // gives an empty root password instead of null.
                    var dbPassword = productionLocation.GetValue("DBPWD") as string;
                    if (string.IsNullOrEmpty(dbPassword))
                    {
                        _installMessage.DatabaseRootPassword = string.Empty;
                    }
                    else
                    {
                        _installMessage.DatabaseRootPassword = Utils.CommonUtil.AesDecrypt(dbPassword, "AES_KEY_16_CHARS");
                    }
                    productionLocation.Close();

                }
            }
            catch (Exception e)
            {
                // Any failure, such as a stored password that is not valid Base64, shows the
                // message and shuts the application down.
                MessageBox.Show(e.Message, "程序安装", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                Application.Current.Shutdown();
            }
        }

        private void wizardPage_Return(object sender, ReturnEventArgs<WizardResult> e)
        {
            WizardReturn?.Invoke(this, new WizardReturnEventArgs(e.Result, _installMessage));
            OnReturn(null);
        }
    }

    /// <summary>
    /// Data is typed as object; both launchers pass their InstallMessage, so a handler has to cast
    /// it.
    /// </summary>
    public class WizardReturnEventArgs
    {
        public WizardResult Result { get; }
        public object Data { get; }

        public WizardReturnEventArgs(WizardResult result, object data)
        {
            Result = result;
            Data = data;
        }
    }
}
