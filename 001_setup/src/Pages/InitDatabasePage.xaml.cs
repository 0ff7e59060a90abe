/*
 * Collects the MySQL connection settings for a setup wizard page (host, port, an optional root
 * login and the product's user account) and checks them by actually opening connections. Pressing
 * Next validates the fields and tests the root login only when initialization is checked, then
 * tests the user login. On success it copies the values into the shared InstallMessage and
 * navigates to SelectWebComponentPage. That page's result is relayed back to this page's caller.
 * The init checkbox keeps InstallMessage.NeedInitDatabase and the root controls in step, and an
 * assembly resolver loads missing DLLs from embedded resources.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using MySql.Data.MySqlClient;

namespace VelsaZo.Pages
{
    /// <summary>
    /// InitDatabasePage.xaml 的交互逻辑
    /// </summary>
    public partial class InitDatabasePage : PageFunction<WizardResult>
    {

        /// <summary>
        /// Shared installation state passed in by the previous page and handed on to the next, so
        /// values written here are seen by later pages.
        /// </summary>
        InstallMessage _installMessage;
        public InitDatabasePage(InstallMessage installMessage)
        {
            // Registered before InitializeComponent so the resolver is already in place when
            // loading the page or the MySQL client asks for an assembly.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
            InitializeComponent();
            chkNeedInit.Content = "初始化" + AppVars.gProductName + "系统数据库";
            gbProductUser.Header = AppVars.gProductName + " 用户账户";
    		tbkTip.Text=AppVars.gProductName + "将使用您已安装的MySQL数据库来存储系统数据，请指定数据库的连接属性。";
            _installMessage = installMessage;
            grid.Background = new SolidColorBrush(SystemColors.ControlColor);
            // Starts with initialization selected; the Checked handler below is what mirrors this
            // state into NeedInitDatabase and the root controls.
            chkNeedInit.IsChecked = true;
        }

        private static System.Reflection.Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // For a request such as "MySql.Data, Version=…, Culture=neutral", the simple name
            // gives the resource "VelsaZo.MySql.Data.dll".
            String resourceName = "VelsaZo." + new AssemblyName(args.Name).Name + ".dll";
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                // Returning null tells the runtime this handler cannot supply the assembly, so
                // normal resolution failure follows.
                if (stream == null)
                    return null;
                Byte[] assemblyData = new Byte[stream.Length];
                stream.Read(assemblyData, 0, assemblyData.Length);
                return Assembly.Load(assemblyData);
            }
        }

        private void Back_Button_Click(object sender, RoutedEventArgs e)
        {
            NavigationService?.GoBack();
        }

        private void Next_Button_Click(object sender, RoutedEventArgs e)
        {
            // The wait cursor covers the blocking connection tests and is put back whether
            // validation passes or fails.
            Cursor = Cursors.Wait;
            if (Validate())
            {
                FillProperties();
                SelectWebComponentPage page = new SelectWebComponentPage(_installMessage);

                // Chains results: when the next page finishes, wizardPage_Return passes its
                // outcome on through OnReturn, so it travels back through each page to the wizard
                // host.
                page.Return += wizardPage_Return;
                NavigationService?.Navigate(page);
            }
            Cursor = Cursors.Arrow;
        }

        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("您确定要终止安装" + AppVars.gProductName + "服务器吗？", this.WindowTitle, MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                // Records in the shared AppVars that the close came from a page, then ends this
                // page function with Canceled.
                AppVars.gCloseFromPage = true;
                OnReturn(new ReturnEventArgs<WizardResult>(WizardResult.Canceled));
            }
        }

        private void wizardPage_Return(object sender, ReturnEventArgs<WizardResult> e)
        {
            OnReturn(e);
        }

        /// <summary>
        /// Checks host, port and user name in that order, stopping at the first gap with an error
        /// box and focus on that field. Only then does it open test connections.
        /// </summary>
        private bool Validate()
        {
            if (string.IsNullOrEmpty(txtDomain.Text.Trim()))
            {
                MessageBox.Show("请输入主机名或IP地址。", "配置系统数据库", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                txtDomain.Focus();
                return false;
            }
            else if (string.IsNullOrEmpty(txtPort.Text.Trim()))
            {
                MessageBox.Show("请输入端口号。", "配置系统数据库", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                txtPort.Focus();
                return false;
            }
            else if (string.IsNullOrEmpty(txtUserName.Text.Trim()))
            {
                MessageBox.Show("请输入" + AppVars.gProductName + "用户账户的用户名。", "配置系统数据库", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                txtUserName.Focus();
                return false;
            }
            else
            {
                // Reads the checkbox directly; when initialization is off, a synthetic success
                // result stands in so the root login is not tested.
                PELNETIXResult rootResult = (chkNeedInit.IsChecked == true ? TestConnection(txtRootUserName.Text.Trim(), pbRootPassword.Password) : new PELNETIXResult { Result = true });
                if (!rootResult.Result)
                {
                    MessageBox.Show(rootResult.Message, "连接结果", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                    return false;
                }
                PELNETIXResult userResult = TestConnection(txtUserName.Text.Trim(), pbPassword.Password);
                if (!userResult.Result)
                {
                    MessageBox.Show(userResult.Message, "连接结果", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                    return false;
                }
                return true;
            }
        }


        /// <summary>
        /// Stores trimmed host, port and user name in the shared InstallMessage, but keeps
        /// passwords exactly as typed.
        /// </summary>
        private void FillProperties()
        {
            _installMessage.DatabaseDomain = txtDomain.Text.Trim();
            _installMessage.DatabasePort = txtPort.Text.Trim();
            _installMessage.DatabaseRootPassword = pbRootPassword.Password;
            _installMessage.DatabaseUserName = txtUserName.Text.Trim();
            _installMessage.DatabasePassword = pbPassword.Password;
        }

        private void btnTest_Click(object sender, RoutedEventArgs e)
        {
            // Starts as success so that, when NeedInitDatabase is false, the user connection test
            // below still runs.
            PELNETIXResult rootResult = new PELNETIXResult { Result = true };
            Cursor = Cursors.Wait;
			if (string.IsNullOrEmpty(txtUserName.Text.Trim()))
            {
                MessageBox.Show("请输入" + AppVars.gProductName + "用户账户的用户名。", "配置系统数据库", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                txtUserName.Focus();
            }
            else
            {
                // Uses the InstallMessage flag rather than the checkbox, which the
                // Checked/Unchecked handlers keep equal.
                if (_installMessage.NeedInitDatabase)
                {
                    rootResult = TestConnection(txtRootUserName.Text.Trim(), pbRootPassword.Password);
                    if (!rootResult.Result)
                        MessageBox.Show(rootResult.Message, "测试连接", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                }

                {
                    // The user login is tested only if the root test passed or was skipped, so at
                    // most one failure message is shown.
                    if (rootResult.Result)
                    {
                        PELNETIXResult userResult = TestConnection(txtUserName.Text.Trim(), pbPassword.Password);
                        if (userResult.Result)
                        {
                            MessageBox.Show("连接成功", "测试连接", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                        }
                        else
                        {
                            MessageBox.Show(userResult.Message, "测试连接", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                        }
                    }
                }
            }
            Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Builds a connection string from the host and port fields plus the given credentials,
        /// opens a connection and closes it again. A successful Open sets Result to true. An Open
        /// failure sets Result to false, with a message naming the user.
        /// </summary>
        private PELNETIXResult TestConnection(string userName, string password)
        {
            PELNETIXResult result = new PELNETIXResult();
            try
            {
                MySqlConnectionStringBuilder conStr = new MySqlConnectionStringBuilder();
                conStr["server"] = txtDomain.Text.Trim();
                conStr["port"] = txtPort.Text.Trim();
                conStr["user"] = userName;
                conStr["password"] = password;
                using (MySqlConnection conn = new MySqlConnection(conStr.ConnectionString))
                {
                    try
                    {
                        conn.Open();
                        result.Result = true;
                    }
                    catch (Exception ex)
                    {
                        result.Result = false;
                        result.Message = "用户 " + userName + " 连接失败，" + ex.Message;
                    }
                    finally
                    {
                        // Runs after both a successful and a failed Open, so no test connection
                        // stays open.
                        conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches errors raised while building the connection string or creating the
                // connection; the error is shown here and the result is returned without Result
                // being set in this method.
                MessageBox.Show(ex.Message, "测试连接", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
            }
            return result;
        }

        /// <summary>
        /// Turns on database initialization and enables the root password box and its labels.
        /// </summary>
        private void chkNeedInit_Checked(object sender, RoutedEventArgs e)
        {
            _installMessage.NeedInitDatabase = true;
            pbRootPassword.IsEnabled = true;
            lblRootName.IsEnabled = true;
            lblRootPassword.IsEnabled = true;
        }

        /// <summary>
        /// Clears the flag and disables the root password box and labels; Validate then skips the
        /// root test.
        /// </summary>
        private void chkNeedInit_Unchecked(object sender, RoutedEventArgs e)
        {
            _installMessage.NeedInitDatabase = false;
            pbRootPassword.IsEnabled = false;
            lblRootName.IsEnabled = false;
            lblRootPassword.IsEnabled = false;
        }
    }
}
