/*
 * Starts the setup wizard only when this process is the first to create the named mutex; any later
 * launch shuts down at once. Exceptions that escape the UI thread are appended as a timestamped
 * entry to a log file in the program folder, and the user sees the message of the innermost
 * exception.
 */
using System;
using System.Text;
using System.Windows;

namespace VelsaZo
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Kept in a field for the life of the App, so the named mutex stays owned while the wizard
        /// runs and a second launch finds it already created.
        /// </summary>
        System.Threading.Mutex mutex;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            bool createsNew;
            // initiallyOwned is true, so createsNew comes back true only for the first process to
            // create this name; every later launch gets false and shows no window.
            mutex = new System.Threading.Mutex(true, "elmefen_serverInstaller", out createsNew);
            if (createsNew)
            {
                var wizard = new SetupWizard();
                MainWindow = wizard;
                wizard.Show();
            }
            else
            {
                Current.Shutdown();
            }
        }

        /// <summary>
        /// 获取最原始的异常
        /// </summary>
        /// <param name="e">错误Exception</param>
        public Exception GetFinalException(Exception e)
        {
            // Follows InnerException links down to the deepest one. An exception with no inner
            // exception is returned unchanged, and null returns null.
            if (e == null)
                return null;
            Exception ex = e;
            while (ex.InnerException != null)
                ex = ex.InnerException;
            return ex;
        }
        /// <summary>
        /// UI线程的异常捕获
        /// </summary>
        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("日期时间：" + DateTime.Now.ToString());
            sb.AppendLine("错误信息：" + e.Exception.Message);
            sb.AppendLine("堆栈跟踪：" + e.Exception.StackTrace);
            sb.AppendLine("=======================================================================");
            sb.AppendLine();
            sb.AppendLine();

            // BaseDirectory ends with a directory separator, so plain concatenation puts the log
            // in the program folder.
            string fileName = AppDomain.CurrentDomain.BaseDirectory + "serverInstaller.log";
            try
            {
                if (!System.IO.File.Exists(fileName))
                {
                    // File.Create returns an open stream, which is closed at once so the append
                    // below can open the file.
                    System.IO.File.Create(fileName).Close();
                }
                System.IO.File.AppendAllText(fileName, sb.ToString());
                MessageBox.Show(GetFinalException(e.Exception).Message, "发生了一个错误", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                // Handled is set only after both the log write and the message box succeed. If the
                // write throws, the catch shows the whole report and leaves Handled false, so the
                // dispatcher treats the exception as unhandled.
                e.Handled = true;
            }
            catch (Exception)
            {
                MessageBox.Show(sb.ToString(), "程序已崩溃", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }
    }
}
