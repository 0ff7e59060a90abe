/*
 * Final wizard page that shows the product's web addresses built from the InstallMessage protocol,
 * domain and port, and opens them in a browser when clicked. On Finish it optionally writes a
 * desktop shortcut and then returns Finished to the wizard. It also hooks AppDomain assembly
 * resolution so that assemblies the runtime cannot find are loaded from resources embedded in this
 * executable.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;

namespace VelsaZo.Pages
{
    /// <summary>
    /// FinishPage.xaml 的交互逻辑
    /// </summary>
    public partial class FinishPage : PageFunction<WizardResult>
    {
        private InstallMessage _installMessage;

        public FinishPage(InstallMessage installMessage)
        {
            // Hooked before InitializeComponent, so any assembly the runtime cannot locate from
            // this point on is looked up among the embedded resources.
            AppDomain.CurrentDomain.AssemblyResolve +=new ResolveEventHandler(CurrentDomain_AssemblyResolve);

            this.InitializeComponent();
            this.tbkProduct.Text = AppVars.gProductName;
            this.tbkTip1.Text = AppVars.gProductName + "服务器安装完成";
            this.tbkTip2.Text = AppVars.gProductName + "服务器已成功安装，单击“完成”以退出向导。";
            this.tbkTip3.Text = AppVars.gProductName + "登录：";
            this._installMessage = installMessage;
            this.tbkIndex.Text = _installMessage.TomcatProtocol + _installMessage.TomcatDomain + ":" 
                + _installMessage.TomcatPort + "/app/web";
            this.tbkHardwareInfo.Text = _installMessage.TomcatProtocol + _installMessage.TomcatDomain + ":"
                + _installMessage.TomcatPort + "/app/web/html/hardwareInfo/hardwareInfo.html";
        }

        private void TextBlock_MouseEnter(object sender, MouseEventArgs e)
        {
            (sender as System.Windows.Controls.TextBox).TextDecorations.Add(System.Windows.TextDecorations.Underline);
        }

        private void TextBlock_MouseLeave(object sender, MouseEventArgs e)
        {
            (sender as System.Windows.Controls.TextBox).TextDecorations.Clear();
        }

        private void TextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var tb = sender as System.Windows.Controls.TextBox;
            // A drag that selected text is treated as copying rather than a click, so no browser
            // is launched.
            if (tb.SelectionLength > 0)
                return;

            var arg = tb.Text;
            try
            {
                // The default value of the http open command holds a quoted executable path
                // followed by arguments. The text between the first two quotes is launched with
                // the address as its argument; any failure here, such as a missing key or an
                // unquoted value, falls back to Internet Explorer.
                Microsoft.Win32.RegistryKey root = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(@"http\shell\open\command\");
                string currentWebAppPath = root.GetValue("").ToString();
                int start = currentWebAppPath.IndexOf('"');
                int end = currentWebAppPath.IndexOf('"', start + 1);
                Process.Start(currentWebAppPath.Substring(start + 1, end - start - 1), arg);
            }
            catch
            {
                Process.Start("iexplore.exe", arg);
            }
        }

        private void Finish_Button_Click(object sender, RoutedEventArgs e)
        {
            this.Cursor = Cursors.Wait;
            try
            {
                // If the shortcut step throws, the error is shown and OnReturn is skipped, leaving
                // the page open with this flag already set.
                AppVars.gCloseFromPage = true;

                if (this.chkCreateShortcut.IsChecked == true)
                    CreateDesktopShortcut();

                OnReturn(new ReturnEventArgs<WizardResult>(WizardResult.Finished));
            }
            catch (Exception exn)
            {
                MessageBox.Show(exn.Message, "创建快捷方式", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
            this.Cursor = Cursors.Arrow;
        }

        private void CreateDesktopShortcut()
        {
            string deskpath = GetDesktopPath();

            IWshRuntimeLibrary.WshShell shell = new IWshRuntimeLibrary.WshShellClass();
            IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(deskpath + "\\" + AppVars.gProductName + "Web.lnk");
            shortcut.TargetPath = "http://127.0.0.1:" + this._installMessage.TomcatPort + "/app/web";
            shortcut.IconLocation = this._installMessage.RootPath + @"\server\app\web\web.ico";
            shortcut.Save();
        }

        private string GetDesktopPath()
        {
            // The desktop is taken as USERPROFILE\Desktop rather than being asked of the shell.
            string strPersonalPath = Environment.GetEnvironmentVariable("userprofile");
            return strPersonalPath + @"\Desktop";
        }

        private static Assembly CurrentDomain_AssemblyResolve(Object sender, ResolveEventArgs args)
        {
            // Resources are expected to be named VelsaZo.<simple assembly name>.dll; returning
            // null tells the runtime the assembly was not found here.
            string dllNamespace = "VelsaZo." + new AssemblyName(args.Name).Name + ".dll";
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(dllNamespace))
            {
                if (stream == null)
                    return null;

                byte[] assemblyData = new byte[stream.Length];
                stream.Read(assemblyData, 0, assemblyData.Length);
                return Assembly.Load(assemblyData);
            }
        }       
    }
}
