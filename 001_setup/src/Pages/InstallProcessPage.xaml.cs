/*
 * Installs the server stack from a WPF wizard page. A BackgroundWorker can lay down and register a
 * bundled MySQL service. It then extracts the server web modules, writes their database and port
 * settings, and sets up and configures a Tomcat service. Next it repackages the client installer
 * with the server address and writes an uninstall registry entry and Start-menu shortcuts. Stages
 * post status text and progress to the UI thread and then check CancellationPending; helpers
 * report a failure with a message box plus CancelAsync, so the next check ends the worker as
 * cancelled. RunWorkerCompleted then navigates to FinishPage or shows that installation stopped,
 * and every stage reads its paths, ports and credentials from the shared InstallMessage.
 */
using VelsaZo.Dialogs;
using VelsaZo.Properties;
using VelsaZo.Utils;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Xml;

namespace VelsaZo.Pages
{
    /// <summary>
    /// InstallProcessPage.xaml 的交互逻辑
    /// </summary>
    public partial class InstallProcessPage : PageFunction<WizardResult>
    {
        /// <summary>
        /// Created in Install. Helpers running on the worker thread call CancelAsync on it to
        /// signal failure, and DoWork turns the resulting CancellationPending into e1.Cancel at its
        /// next check.
        /// </summary>
        private System.ComponentModel.BackgroundWorker backgroundWorker;
        /// <summary>
        /// Web module folder names under RootPath\server, filled in the constructor.
        /// ChangedDatabaseConfig writes a Mybatis.properties into each one, and ChangedTomcatConfig
        /// removes and re-adds a Tomcat Context for each, appending them in this list's order.
        /// </summary>
        private List<string> modulesList = new List<string>();

        Dictionary<string, FileMessage> mFileMessages = new Dictionary<string, FileMessage>();
        /// <summary>
        /// Set only as the very last step of DoWork. RunWorkerCompleted needs both this flag and a
        /// non-cancelled result before it moves on, so an exception thrown out of DoWork (which
        /// leaves this false) is reported as an unknown error.
        /// </summary>
        bool finish = false;

        /// <summary>
        /// Wizard choices (install paths, ports, credentials, preload flags) read by every stage;
        /// assigned in the constructor before Install starts the worker, and not changed afterwards
        /// in this class.
        /// </summary>
        InstallMessage _installMessage;

        private const string MYBATIS_PROPERTIES = @"jdbc.mysql.driver=com.mysql.jdbc.Driver

jdbc.mysql.url=jdbc:mysql://{domain}:{port}/pelnetix?useUnicode=true&characterEncoding=utf8&allowMultiQueries=true
jdbc.mysql.username={username}
jdbc.mysql.password={password}

jdbc.initialSize=30
jdbc.minIdle=30
jdbc.maxIdle=100
jdbc.maxActive=200 
jdbc.maxWait=100000
jdbc.defaultAutoCommit=false
jdbc.removeAbandoned=true
jdbc.removeAbandonedTimeout=600
jdbc.testWhileIdle=true
jdbc.timeBetweenEvictionRunsMillis=60000
jdbc.numTestsPerEvictionRun=20
jdbc.minEvictableIdleTimeMillis=300000";

        /// <summary>
        /// my.ini written into MySqlPath by ChangeMyIni. {port} appears in both the [client] and
        /// [mysqld] sections, so one replacement makes the server and the command-line client use
        /// the same port.
        /// </summary>
        private const string MY_INI = @"[client]

no-beep
port={port}

[mysql]

default-character-set=utf8

[mysqld]
port={port}
interactive_timeout=31536000
wait_timeout=31536000
character-set-server=utf8
default-storage-engine=INNODB
max_connections=3000
max_allowed_packet=10485760
";

        public InstallProcessPage(InstallMessage installMessage)
        {
            // Registered before InitializeComponent and before any MySql.Data type is needed, so
            // assemblies the runtime cannot find on disk can still be served from this
            // executable's embedded resources.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
            InitializeComponent();
            tbkTip.Text = AppVars.gProductName + "服务器正在安装，请等待。";

            _installMessage = installMessage;

            grid.Background = new SolidColorBrush(SystemColors.ControlColor);

            // The module list must be complete before Install runs, because the worker reads it in
            // ChangedDatabaseConfig and ChangedTomcatConfig.
            modulesList.Add("bdasystem");
            modulesList.Add("BusinessModel");
            modulesList.Add("DataSource");
            // GroupAdmin is added only for the edition whose name equals this literal. It then
            // gets a Mybatis.properties and a Tomcat Context like the other modules, but
            // ChangedDatabaseConfig writes no dedicated port file for it.
            if ("集团版".Equals(AppVars.gEditionName))
            {
                modulesList.Add("GroupAdmin");
            }
            modulesList.Add("DataOrganize");
            modulesList.Add("Report");
            try
            {
                // Install only builds and starts the worker and then returns. Failures inside the
                // stages are reported by the stages themselves, so this catch sees only errors
                // raised while the worker is being set up.
                Install();
            }
            catch (Exception e1)
            {
                this.backgroundWorker.CancelAsync();
                MessageBox.Show(
                e1.Message,
                  "安装失败",
                 MessageBoxButton.OK,
                 MessageBoxImage.Hand,
                 MessageBoxResult.OK);
            }

        }

        private static System.Reflection.Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // The resource name is built from the short assembly name only, so version, culture
            // and token are ignored. For example, a request for "MySql.Data, Version=…,
            // PublicKeyToken=…" looks up the resource VelsaZo.MySql.Data.dll.
            var name = string.Format("VelsaZo.{0}.dll", new AssemblyName(args.Name).Name);

            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(name))
            {
                if (stream == null)
                {
                    // Returning null tells the runtime this handler cannot supply the assembly, so
                    // the normal load failure is raised to the code that needed it.
                    return null;
                }
                // The whole resource is read into a byte array and loaded from memory. The
                // resulting assembly therefore has no file location on disk.
                var data = new byte[stream.Length];
                stream.Read(data, 0, data.Length);
                return Assembly.Load(data);
            }
        }

        void Install()
        {
            backgroundWorker = new System.ComponentModel.BackgroundWorker();
            // This must be true, because CancelAsync, which every helper below uses to signal
            // failure, throws InvalidOperationException on a worker that does not support
            // cancellation.
            backgroundWorker.WorkerSupportsCancellation = true;
            using (backgroundWorker)
            {
            // DoWork runs on a thread-pool thread. Controls are touched only through
            // Dispatcher.BeginInvoke, which queues the update and returns without waiting, so the
            // text shown can trail slightly behind the step that is actually running.
            backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler((object obj, System.ComponentModel.DoWorkEventArgs e1) =>
           {

               //初始化数据库
               if (_installMessage.PreloadedMySql)
               {
                   // Preloaded MySQL branch: the server already exists, so no files, service or
                   // users are created here. Only the schema script runs, and only when
                   // NeedInitDatabase is set.
                   this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                       new ThreadStart(() =>
                       {

                           prgDetection.Value += 5;
                           tbDescription.Text = "正在初始化数据库";
                       }));

                   if (_installMessage.NeedInitDatabase)
                       InitDatabase();
               }
               else
               {
                   try
                   {
                       // The folder of the command interpreter named by ComSpec serves as the
                       // system folder; for example C:\Windows\system32\cmd.exe becomes
                       // C:\Windows\system32. The two C++ runtime DLLs are written there only if
                       // absent, and any failure, including an unset ComSpec, is swallowed.
                       string comSpec = Environment.GetEnvironmentVariable("ComSpec");
                       string systemFolder = comSpec.Remove(comSpec.LastIndexOf("\\"));
                       if (!File.Exists(systemFolder + "\\msvcp100.dll"))
                       {
                           CopyDirectory(new FileMessage { FileName = "msvcp100.dll", Content = Properties.Resources.msvcp100, NeedUnzip = false }, new DirectoryInfo(systemFolder));
                       }
                       if (!File.Exists(systemFolder + "\\msvcr100.dll"))
                       {
                           CopyDirectory(new FileMessage { FileName = "msvcr100.dll", Content = Properties.Resources.msvcr100, NeedUnzip = false }, new DirectoryInfo(systemFolder));
                       }

                   }
                   catch { }

                   // Tri-state loop flag. It stays null when the user asks to retry a failed
                   // service registration: the continue statements jump to the while test, so the
                   // whole MySQL sequence restarts from service removal. It becomes true once
                   // users are created. Cancellation leaves through the return statements instead.
                   bool? isRetry = null;
                   do
                   {
                       this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                            new ThreadStart(() =>
                            {
                                // Progress is reset to 0 on every pass, so a retried pass does not
                                // pile up increments. Starting from 0, the MySQL stages add
                                // 5+5+12+3+3+8 for a total of 36.
                                this.prgDetection.Value = 0;
                                prgDetection.Value += 5;
                                tbDescription.Text = "正在移除数据库服务";
                            }));
                       //移除以前安装的服务
                       RemoveMySqlService();
                       // RemoveMySqlService calls CancelAsync when the old service will not stop.
                       // This check turns that into a cancelled result before any MySQL file is
                       // deleted.
                       if (backgroundWorker.CancellationPending)
                       {
                           e1.Cancel = true;
                           return;
                       }

                       this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                            new ThreadStart(() =>
                            {
                                prgDetection.Value += 5;
                                tbDescription.Text = "正在拷贝数据库文件";

                            }));
                       //拷贝MySQL
                       FileInfo mySqlZipFileInfo = new FileInfo(AppDomain.CurrentDomain.BaseDirectory + "MySQL56.zip");
                       // A missing archive does not throw. The else branch requests cancellation
                       // and shows a message, and the check that follows ends the worker.
                       if (mySqlZipFileInfo.Exists)
                       {
                           //检测是否有文件正在使用
                           DirectoryInfo directoryInfo = new DirectoryInfo(_installMessage.MySqlPath);
                           //确认文件是否能替换
                           if (directoryInfo.Exists)
                           {
                               // Same tri-state as isRetry. It is null after the user chooses
                               // retry, so DeleteDir runs again; true when the user declines;
                               // false once the folder is empty. DeleteDir skips entries it cannot
                               // delete, so leftover entries are how a file in use shows up.
                               bool? retry;
                               do
                               {
                                   DeleteDir(_installMessage.MySqlPath);
                                   if (directoryInfo.Exists && directoryInfo.GetFileSystemInfos().Length != 0)
                                   {
                                       var flag = ShowRetryDialog("MySQL数据库被占用，无法覆盖。", "拷贝数据库文件");
                                       if (flag)
                                       {
                                           retry = null;

                                       }
                                       else
                                       {
                                           retry = true;
                                       }
                                   }
                                   else
                                   {
                                       retry = false;
                                   }
                               } while (!retry.HasValue);
                               // Anything other than an emptied folder means the user declined.
                               // This sets e1.Cancel directly instead of waiting for the next
                               // check.
                               if (retry != false)
                               {
                                   //终止退出
                                   backgroundWorker.CancelAsync();
                                   e1.Cancel = true;
                                   return;
                               }
                           }
                           // The archive is extracted into the parent of MySqlPath. Remove cuts
                           // the 8 characters of \MySQL56 at their last occurrence, e.g.
                           // D:\Soft\MySQL56 becomes D:\Soft. If MySqlPath lacks \MySQL56,
                           // LastIndexOf gives -1, Remove throws out of DoWork, and the run ends
                           // as an unknown error.
                           CopyDirectory(new FileMessage { FileName = "MySQL56.zip", Content = mySqlZipFileInfo, NeedUnzip = true }, new DirectoryInfo(_installMessage.MySqlPath.Remove(_installMessage.MySqlPath.LastIndexOf("\\MySQL56"), 8)));
                       }
                       else
                       {
                           // Cancellation is requested before the message box so the state is
                           // already set. The check that follows then ends the worker without
                           // trying to configure missing files.
                           backgroundWorker.CancelAsync();
                           MessageBox.Show(
                          "找不到MySQL56.zip文件。",
                            "安装服务器",
                           MessageBoxButton.OK,
                           MessageBoxImage.Hand,
                           MessageBoxResult.OK);
                       }

                       if (backgroundWorker.CancellationPending)
                       {
                           e1.Cancel = true;
                           return;
                       }
                       // my.ini is written only after the archive has been extracted, because the
                       // copy empties the MySQL folder. It must also come before the service is
                       // installed and started, so the server reads the chosen port.
                       this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                            new ThreadStart(() =>
                            {
                                prgDetection.Value += 12;
                                tbDescription.Text = "正在修改数据库配置";
                            }));
                       //修改my.ini
                       ChangeMyIni();
                       if (backgroundWorker.CancellationPending)
                       {
                           e1.Cancel = true;
                           return;
                       }
                       this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                          new ThreadStart(() =>
                          {
                              prgDetection.Value += 3;
                              tbDescription.Text = "正在为数据库注册服务";
                          }));

                       //注册MySQL56服务
                       try
                       {
                           //内存运行cmd
                           Process p = new Process();
                           //设置要启动的应用程序
                           p.StartInfo.FileName = "cmd.exe";
                           //是否使用操作系统shell启动
                           p.StartInfo.UseShellExecute = false;
                           // 接受来自调用程序的输入信息
                           p.StartInfo.RedirectStandardInput = true;
                           //输出信息
                           p.StartInfo.RedirectStandardOutput = true;
                           // 输出错误
                           p.StartInfo.RedirectStandardError = true;
                           //不显示程序窗口
                           p.StartInfo.CreateNoWindow = true;
                           //启动程序
                           p.Start();

                           //向cmd窗口发送输入信息
                           p.StandardInput.WriteLine("");
                           // Commands are fed through cmd's redirected standard input. cd /d
                           // changes drive as well as folder, mysqld -install registers the
                           // service under this name, and exit closes cmd so that ReadToEnd can
                           // return.
                           p.StandardInput.WriteLine("cd /d \"" + _installMessage.MySqlPath + "\\bin\"");
                           p.StandardInput.WriteLine("mysqld -install MySQL56_Elmefen");
                           p.StandardInput.WriteLine("exit");

                           //获取cmd窗口的输出信息
                           string output = p.StandardOutput.ReadToEnd();

                           // Success is recognised only by this exact English confirmation text in
                           // the captured output. Any other text takes the failure branch and
                           // shows the output to the user.
                           if (!output.Contains("Service successfully installed."))
                           {
                               var flag = ShowCommandOutputRetryDialog(output + System.Environment.NewLine + "注：该操作有可能会被360等杀毒软件阻止，请关闭杀毒软件再重试。", "注册MySQL5.6失败");
                               if (flag)
                               {
                                   // In a do-while, continue goes straight to the loop test.
                                   // isRetry is still null there, so the whole pass restarts with
                                   // service removal and a fresh copy of the MySQL files.
                                   continue;
                               }
                               else
                               {
                                   // Declining only requests cancellation. The check after the
                                   // try/catch then ends the worker.
                                   backgroundWorker.CancelAsync();
                               }
                           }
                           else
                           {
                               isRetry = true;
                           }

                       }
                       catch (Exception ex)
                       {
                           // Exceptions such as cmd failing to start get the same retry-or-stop
                           // choice, using the exception message in place of command output.
                           var flag = ShowRetryDialog(ex.Message + System.Environment.NewLine + "注：该操作有可能会被360等杀毒软件阻止，请关闭杀毒软件再重试。", "注册MySQL5.6失败");
                           if (flag)
                           {
                               continue;
                           }
                           else
                           {
                               backgroundWorker.CancelAsync();
                           }
                       }
                       if (backgroundWorker.CancellationPending)
                       {
                           e1.Cancel = true;
                           return;
                       }

                       this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                            new ThreadStart(() =>
                            {
                                prgDetection.Value += 3;
                                tbDescription.Text = "正在启动数据库服务";
                            }));
                       // The service has to be running before InitMySql connects on DatabasePort.
                       StartMySqlService();
                       if (backgroundWorker.CancellationPending)
                       {
                           e1.Cancel = true;
                           return;
                       }
                       this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                           new ThreadStart(() =>
                           {
                               prgDetection.Value += 8;
                               tbDescription.Text = "正在创建 " + _installMessage.DatabaseUserName + " 用户并为其分配权限";
                           }));
                       InitMySql();
                       // InitMySql reports its own failures through CancelAsync. The loop still
                       // ends here, and the check right after the loop picks up any cancellation.
                       isRetry = true;
                   } while (!isRetry.HasValue);
               }
               if (backgroundWorker.CancellationPending)
               {
                   e1.Cancel = true;
                   return;
               }
               this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                 new ThreadStart(() =>
                 {
                     prgDetection.Value += 15;
                     tbDescription.Text = "正在拷贝服务器文件";
                 }));
               //拷贝服务器文件
               FileInfo serverZipFileInfo = new FileInfo(AppDomain.CurrentDomain.BaseDirectory + "Server Components.zip");
               // Server Components.zip is extracted into RootPath\server. The existing server
               // folder is emptied first, using the same retry protocol as the MySQL folder.
               if (serverZipFileInfo.Exists)
               {
                   //检测是否有文件正在使用
                   DirectoryInfo directoryInfo = new DirectoryInfo(_installMessage.RootPath + "\\server");
                   //确认文件是否能替换
                   if (directoryInfo.Exists)
                   {

                       bool? retry;
                       do
                       {
                           DeleteDir(_installMessage.RootPath + "\\server");
                           if (directoryInfo.Exists && directoryInfo.GetFileSystemInfos().Length != 0)
                           {
                               var flag = ShowRetryDialog(AppVars.gProductName + "服务器被占用，无法覆盖。", "拷贝" + AppVars.gProductName + "服务器文件");
                               if (flag)
                               {
                                   retry = null;

                               }
                               else
                               {
                                   retry = true;
                               }
                           }
                           else
                           {
                               retry = false;
                           }
                       } while (!retry.HasValue);
                       // A declined retry cancels at once and leaves the partly emptied server
                       // folder as it is.
                       if (retry != false)
                       {
                           //终止退出
                           backgroundWorker.CancelAsync();
                           e1.Cancel = true;
                           return;
                       }
                   }
                   // CopyDirectory also empties any Server Components subfolder left by an earlier
                   // extraction and deletes the copied archive afterwards. The uninstaller and its
                   // config are written straight from embedded resources. AddRegedit later points
                   // UninstallString at this uninst.exe.
                   CopyDirectory(new FileMessage { FileName = "Server Components.zip", Content = serverZipFileInfo, NeedUnzip = true }, new DirectoryInfo(_installMessage.RootPath + "\\server"));
                   CopyDirectory(new FileMessage { FileName = "uninst.exe", Content = Properties.Resources.uninst }, new DirectoryInfo(_installMessage.RootPath + "\\server"));
                   CopyDirectory(new FileMessage { FileName = "uninst.exe.config", Content = Properties.Resources.uninst_exe }, new DirectoryInfo(_installMessage.RootPath + "\\server"));

               }
               else
               {
                   backgroundWorker.CancelAsync();
                   MessageBox.Show(
                  "找不到Server Components.zip文件。",
                    "安装服务器",
                   MessageBoxButton.OK,
                   MessageBoxImage.Hand,
                   MessageBoxResult.OK);
               }

               if (backgroundWorker.CancellationPending)
               {
                   e1.Cancel = true;
                   return;
               }
               // Module configuration must follow the extraction, because it writes into the
               // WEB-INF folders that the archive has just created.
               this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new ThreadStart(() =>
                    {
                        prgDetection.Value += 15;
                        tbDescription.Text = "正在修改系统数据库配置";
                    }));
               //修改系统配置数据库
               ChangedDatabaseConfig();
               if (backgroundWorker.CancellationPending)
               {
                   e1.Cancel = true;
                   return;
               }

               // res is set to true on every path that reaches the end of the body, so this loop
               // runs exactly once. Early exits happen only through the return statements.
               bool? res;
               do
               {
                   // With a preloaded Tomcat, its files and service are left alone. Only
                   // server.xml is edited, and ChangedTomcatConfig keeps that Tomcat's ports.
                   if (!_installMessage.PreloadedTomcat)
                   {
                       if (backgroundWorker.CancellationPending)
                       {
                           e1.Cancel = true;
                           return;
                       }
                       this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                                     new ThreadStart(() =>
                                     {
                                         tbDescription.Text = "正在移除Tomcat服务";
                                         // Tomcat stages add progress only while the bar is below
                                         // 70. On the MySQL path the bar is at 66 here (36 + 15 +
                                         // 15), so this step takes it to 76 and the later Tomcat
                                         // steps add nothing.
                                         if (prgDetection.Value < 70)
                                             prgDetection.Value += 10;
                                     }));
                       //移除以前安装的Tomcat服务
                       RemoveTomcatService();
                       if (backgroundWorker.CancellationPending)
                       {
                           e1.Cancel = true;
                           return;
                       }
                       this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                          new ThreadStart(() =>
                          {
                              // This sets rather than adds, but only while the bar is below 70. On
                              // the preloaded-MySQL path, from a bar starting at 0 it would be 45
                              // here (5 + 15 + 15 + 10) and drops back to 40.
                              if (prgDetection.Value < 70)
                                  prgDetection.Value = 40;
                              tbDescription.Text = "正在拷贝Tomcat文件";
                          }));
                       //拷贝tomcat
                       FileInfo tomcatZipFileInfo = new FileInfo(AppDomain.CurrentDomain.BaseDirectory + "tomcat9.zip");
                       // Tomcat gets the same sequence as MySQL: empty the target folder with the
                       // retry dialog, then extract the archive. A missing archive requests
                       // cancellation instead of throwing.
                       if (tomcatZipFileInfo.Exists)
                       {
                           //检测是否有文件正在使用
                           DirectoryInfo directoryInfo = new DirectoryInfo(_installMessage.TomcatPath);
                           //确认文件是否能替换
                           if (directoryInfo.Exists)
                           {
                               bool? retry;
                               do
                               {
                                   DeleteDir(_installMessage.TomcatPath);
                                   if (directoryInfo.Exists && directoryInfo.GetFileSystemInfos().Length != 0)
                                   {
                                       var flag = ShowRetryDialog("Tomcat被占用，无法覆盖。", "拷贝Tomcat服务器文件");
                                       if (flag)
                                       {
                                           retry = null;

                                       }
                                       else
                                       {
                                           retry = true;
                                       }
                                   }
                                   else
                                   {
                                       retry = false;
                                   }
                               } while (!retry.HasValue);
                               if (retry != false)
                               {
                                   //终止退出
                                   backgroundWorker.CancelAsync();
                                   e1.Cancel = true;
                                   return;
                               }
                           }
                           // Like the MySQL archive, tomcat9.zip is extracted into the parent of
                           // TomcatPath. The 8 characters of \tomcat9 are cut at their last
                           // occurrence, e.g. D:\Soft\tomcat9 becomes D:\Soft.
                           CopyDirectory(new FileMessage { FileName = "tomcat9.zip", Content = tomcatZipFileInfo, NeedUnzip = true }, new DirectoryInfo(_installMessage.TomcatPath.Remove(_installMessage.TomcatPath.LastIndexOf("\\tomcat9"), 8)));
                       }
                       else
                       {
                           backgroundWorker.CancelAsync();
                           MessageBox.Show(
                          "找不到tomcat9.zip文件。",
                            "安装服务器",
                           MessageBoxButton.OK,
                           MessageBoxImage.Hand,
                           MessageBoxResult.OK);
                       }
                   }
                   // This check sits outside the preload branch, so a failed copy stops the run
                   // before server.xml is edited.
                   if (backgroundWorker.CancellationPending)
                   {
                       e1.Cancel = true;
                       return;
                   }
                   this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                        new ThreadStart(() =>
                        {
                            tbDescription.Text = "正在修改Tomcat配置";
                            if (prgDetection.Value < 70)
                                prgDetection.Value += 10;
                        }));
                   //修改Tomcat配置文件
                   ChangedTomcatConfig();
                   if (!_installMessage.PreloadedTomcat)
                   {
                       if (backgroundWorker.CancellationPending)
                       {
                           e1.Cancel = true;
                           return;
                       }
                       this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                            new ThreadStart(() =>
                            {
                                tbDescription.Text = "正在注册Tomcat服务";
                                if (prgDetection.Value < 70)
                                    prgDetection.Value += 10;
                            }));
                       //注册Tomcat服务
                       if (backgroundWorker.CancellationPending)
                       {
                           e1.Cancel = true;
                           return;
                       }
                       // InstallTomcatService already repeats the registration while the user asks
                       // to retry. A false result therefore means the user declined, and the
                       // worker is cancelled immediately.
                       if (!InstallTomcatService())
                       {
                           backgroundWorker.CancelAsync();
                           e1.Cancel = true;
                           return;
                       }
                       if (backgroundWorker.CancellationPending)
                       {
                           e1.Cancel = true;
                           return;
                       }
                       // Auto-start is configured after registration and before the first start,
                       // so the service is marked automatic whether or not the start below
                       // succeeds.
                       this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                            new ThreadStart(() =>
                            {
                                tbDescription.Text = "正在设置开机自动启动Tomcat服务";
                                if (prgDetection.Value < 70)
                                    prgDetection.Value += 1;
                            }));
                       //设置开机自动启动
                       SetAutoStartTomcat();
                       if (backgroundWorker.CancellationPending)
                       {
                           e1.Cancel = true;
                           return;
                       }
                       this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                            new ThreadStart(() =>
                            {
                                tbDescription.Text = "正在启动Tomcat服务";
                                if (prgDetection.Value < 70)
                                    prgDetection.Value += 10;
                            }));
                       //启动Tomcat服务
                       StartTomcatService();
                       res = true;
                   }
                   else
                   {
                       res = true;
                   }
               } while (!res.HasValue);


               if (backgroundWorker.CancellationPending)
               {
                   e1.Cancel = true;
                   return;
               }
               this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                 new ThreadStart(() =>
                 {
                     prgDetection.Value += 5;
                     tbDescription.Text = "正在拷贝客户端安装包文件";
                 }));
               //拷贝客户端安装包
               FileInfo zipClientFileInfo = new FileInfo(AppDomain.CurrentDomain.BaseDirectory + AppVars.gClientName + ".zip");
               // The client archive is named after gClientName and extracted into
               // RootPath\server\app\client. That folder is then served by the /app/client Context
               // that ChangedTomcatConfig adds.
               if (zipClientFileInfo.Exists)
               {
                   //检测是否有文件正在使用
                   DirectoryInfo directoryInfo = new DirectoryInfo(_installMessage.RootPath + "\\server\\app\\client");
                   //确认文件是否能替换
                   if (directoryInfo.Exists)
                   {
                       bool? retry;
                       do
                       {
                           DeleteDir(directoryInfo.FullName);
                           if (directoryInfo.Exists && directoryInfo.GetFileSystemInfos().Length != 0)
                           {
                               var flag = ShowRetryDialog("客户端安装包文件被占用，无法覆盖。", "拷贝客户端安装包文件");
                               if (flag)
                               {
                                   retry = null;

                               }
                               else
                               {
                                   retry = true;
                               }
                           }
                           else
                           {
                               retry = false;
                           }
                       } while (!retry.HasValue);
                       if (retry != false)
                       {
                           //终止退出
                           backgroundWorker.CancelAsync();
                           e1.Cancel = true;
                           return;
                       }
                   }
                   // CopyDirectory deletes the copied zip after extracting it. That matters for
                   // the repack below, because ZipFile.CreateFromDirectory throws if the target
                   // zip already exists.
                   CopyDirectory(new FileMessage { FileName = AppVars.gClientName + ".zip", Content = zipClientFileInfo, NeedUnzip = true }, directoryInfo);
                   //修改客户端包setup.exe.config
                   try
                   {
                       // The extracted client's setup.exe.config is opened as a mapped
                       // configuration, so this installer's own config is not touched. The four
                       // appSettings keys must already exist. Any failure, such as a missing file
                       // or key, is ignored and leaves the package unedited.
                       var fileMap = new ExeConfigurationFileMap();
                       fileMap.ExeConfigFilename = directoryInfo.FullName + "\\" + AppVars.gClientName + "\\setup.exe.config";
                       var config = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
                       config.AppSettings.Settings["ServerProtocol"].Value = _installMessage.TomcatProtocol;
                       config.AppSettings.Settings["ServerIP"].Value = _installMessage.TomcatDomain;
                       // ServerPort takes TomcatOutsidePort, which can differ from the TomcatPort
                       // written into server.xml. ServerType is fixed at "1".
                       config.AppSettings.Settings["ServerPort"].Value = _installMessage.TomcatOutsidePort;
                       config.AppSettings.Settings["ServerType"].Value = "1";
                       config.Save();
                   }
                   catch
                   {

                   }
                   //重新打包客户端安装包
                   try
                   {
                       // includeBaseDirectory is true, so the new zip holds the client folder as
                       // its top-level entry; for a client named X, app\client\X\setup.exe.config
                       // becomes X/setup.exe.config inside X.zip. DeleteDir empties the folder and
                       // Directory.Delete removes it. Failures are ignored and can leave the
                       // extracted folder in place.
                       ZipFile.CreateFromDirectory(directoryInfo.FullName + "\\" + AppVars.gClientName, directoryInfo.FullName + "\\" + AppVars.gClientName + ".zip", CompressionLevel.Optimal, true);
                       DeleteDir(directoryInfo.FullName + "\\" + AppVars.gClientName);
                       Directory.Delete(directoryInfo.FullName + "\\" + AppVars.gClientName);
                   }
                   catch
                   {

                   }
                   //拷贝ie
                   CopyDirectory(new FileMessage { FileName = "Internet Explorer.zip", Content = new FileInfo(AppDomain.CurrentDomain.BaseDirectory + "Internet Explorer.zip"), NeedUnzip = false }, directoryInfo);
                   //拷贝dot net framework
                   CopyDirectory(new FileMessage { FileName = "DotNetFramework.zip", Content = new FileInfo(AppDomain.CurrentDomain.BaseDirectory + "DotNetFramework.zip"), NeedUnzip = false }, directoryInfo);
               }
               else
               {
                   // A missing client archive requests cancellation with a message. The check
                   // after this block then ends the worker before the registry is written.
                   backgroundWorker.CancelAsync();
                   MessageBox.Show(
                  "找不到" + AppVars.gClientName + ".zip文件。",
                    "安装服务器",
                   MessageBoxButton.OK,
                   MessageBoxImage.Hand,
                   MessageBoxResult.OK);
               }


               if (backgroundWorker.CancellationPending)
               {
                   e1.Cancel = true;
                   return;
               }
               // The registry entry and shortcuts come last. An uninstall entry is written only
               // after files, configuration and services have all passed their cancellation
               // checks.
               this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                  new ThreadStart(() =>
                  {
                      tbDescription.Text = "修改注册表";
                      prgDetection.Value += 5;
                  }));
               //修改注册表
               AddRegedit();
               if (backgroundWorker.CancellationPending)
               {
                   e1.Cancel = true;
                   return;
               }
               this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                  new ThreadStart(() =>
                  {
                      tbDescription.Text = "创建快捷方式";
                      prgDetection.Value += 5;
                  }));
               //创建开始菜单快捷方式
               CommonUtil.CreateStartMenuShortcut(_installMessage);

               if (backgroundWorker.CancellationPending)
               {
                   e1.Cancel = true;
                   return;
               }
               // Reached only when no stage cancelled. This is the only place finish becomes true.
               finish = true;
           });
            // RunWorkerCompleted is raised through the synchronization context captured when
            // RunWorkerAsync was called on the UI thread, so controls can be used directly here.
            backgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler((object s, System.ComponentModel.RunWorkerCompletedEventArgs e1) =>
            {
                if (!e1.Cancelled && finish)
                {
                    var wizardPage = new FinishPage(_installMessage);
                    wizardPage.Return += new ReturnEventHandler<WizardResult>(wizardPage_Return);

                    // FinishPage's Return is routed through wizardPage_Return, so this page
                    // function hands back the same WizardResult. The null-conditional skips
                    // navigation when the page has no NavigationService.
                    NavigationService?.Navigate(wizardPage);
                }
                else
                {
                    loadingWait.Stop();
                    // Cancelled is false here only when DoWork threw. Cancelled runs were already
                    // explained by the failing stage's own message box, so they only get the final
                    // status text.
                    if (!e1.Cancelled)
                    {
                        MessageBox.Show(
                        "未知错误。",
                        "安装失败",
                         MessageBoxButton.OK,
                         MessageBoxImage.Hand,
                         MessageBoxResult.OK);
                    }
                    tbDescription.Text = "安装已终止。";
                }
            });
            backgroundWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Blocks the calling worker thread until the user answers a RetryDialog shown modally on
        /// the UI thread. The dialog is queued with BeginInvoke and the captured flag is polled
        /// every second. Returns true only when the dialog result is true. Calling it on the UI
        /// thread would spin there forever, because the queued dialog could never run.
        /// </summary>
        private bool ShowRetryDialog(string tipContent, string tipTitle)
        {
            bool? retry = null;
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                         new ThreadStart(() =>
                         {
                             var retryDialog = new RetryDialog() { Owner = Application.Current.MainWindow, TipContent = tipContent, TipTitle = tipTitle };
                             var res = retryDialog.ShowDialog();
                             if (res == true)
                             {
                                 retry = true;
                             }
                             else
                             {
                                 retry = false;
                             }
                         }));
            while (!retry.HasValue)
            {
                Thread.Sleep(1000);
            }
            return retry.Value;
        }
        /// <summary>
        /// Same blocking handshake as ShowRetryDialog, but it shows a CommandOutputRetryDialog for
        /// messages that carry captured command output.
        /// </summary>
        private bool ShowCommandOutputRetryDialog(string tipContent, string tipTitle)
        {
            bool? retry = null;
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                         new ThreadStart(() =>
                         {
                             var retryDialog = new CommandOutputRetryDialog() { Owner = Application.Current.MainWindow, TipContent = tipContent, TipTitle = tipTitle };
                             var res = retryDialog.ShowDialog();
                             if (res == true)
                             {
                                 retry = true;
                             }
                             else
                             {
                                 retry = false;
                             }
                         }));
            while (!retry.HasValue)
            {
                Thread.Sleep(1000);
            }
            return retry.Value;
        }

        /// <summary>
        /// 安装移除以前的数据库服务
        /// </summary>
        private void RemoveMySqlService()
        {
            // Does nothing when no service by this name exists. A running service gets up to 15
            // seconds to stop. If it still runs, the install is cancelled; otherwise sc delete
            // removes it, and the output is read only to wait for cmd to exit.
            if (CommonUtil.IsServiceExisted("MySQL56_Elmefen"))
            {
                using (ServiceController service = new ServiceController("MySQL56_Elmefen"))
                {
                    if (service.Status == ServiceControllerStatus.Running)
                    {
                        // WaitForStatus throws System.ServiceProcess.TimeoutException when 15
                        // seconds pass. Nothing here catches it, so it leaves DoWork and the run
                        // ends as an unknown error.
                        service.Stop();
                        //等待直到完全停止
                        service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(15));
                    }
                    //停不下来就退出
                    if (service.Status == ServiceControllerStatus.Running)
                    {
                        backgroundWorker.CancelAsync();
                        MessageBox.Show(
                            "服务MySQL56_Elmefen已存在，请关闭并卸载服务后重新安装。",
                              "安装失败",
                             MessageBoxButton.OK,
                             MessageBoxImage.Hand,
                             MessageBoxResult.OK);
                    }
                    else
                    {
                        Process p = new Process();
                        //设置要启动的应用程序
                        p.StartInfo.FileName = "cmd.exe";
                        //是否使用操作系统shell启动
                        p.StartInfo.UseShellExecute = false;
                        // 接受来自调用程序的输入信息
                        p.StartInfo.RedirectStandardInput = true;
                        //输出信息
                        p.StartInfo.RedirectStandardOutput = true;
                        // 输出错误
                        p.StartInfo.RedirectStandardError = true;
                        //不显示程序窗口
                        p.StartInfo.CreateNoWindow = true;
                        //启动程序
                        p.Start();

                        //向cmd窗口发送输入信息
                        p.StandardInput.WriteLine("");
                        // The service name is the same one that mysqld -install registers again
                        // later, which is why the old entry has to go first.
                        p.StandardInput.WriteLine("sc delete MySQL56_Elmefen");
                        p.StandardInput.WriteLine("exit");

                        //获取cmd窗口的输出信息
                        p.StandardOutput.ReadToEnd();
                    }
                }
            }
        }
        /// <summary>
        /// 安装MySQL56服务
        /// </summary>
        private bool InstallMySqlService()
        {
            // Runs the same registration as the inline block in DoWork, but as a loop that returns
            // the outcome. b stays null while the user keeps choosing retry, becomes true on the
            // success text, and false when the user declines. Declining after a failed command
            // only returns false; declining after an exception also calls CancelAsync.
            bool? b = null;
            do
            {
                try
                {
                    //内存运行cmd
                    Process p = new Process();
                    //设置要启动的应用程序
                    p.StartInfo.FileName = "cmd.exe";
                    //是否使用操作系统shell启动
                    p.StartInfo.UseShellExecute = false;
                    // 接受来自调用程序的输入信息
                    p.StartInfo.RedirectStandardInput = true;
                    //输出信息
                    p.StartInfo.RedirectStandardOutput = true;
                    // 输出错误
                    p.StartInfo.RedirectStandardError = true;
                    //不显示程序窗口
                    p.StartInfo.CreateNoWindow = true;
                    //启动程序
                    p.Start();

                    //向cmd窗口发送输入信息
                    p.StandardInput.WriteLine("");
                    p.StandardInput.WriteLine("cd /d \"" + _installMessage.MySqlPath + "\\bin\"");
                    p.StandardInput.WriteLine("mysqld -install MySQL56_Elmefen");
                    p.StandardInput.WriteLine("exit");

                    //获取cmd窗口的输出信息
                    string output = p.StandardOutput.ReadToEnd();

                    if (!output.Contains("Service successfully installed."))
                    {
                        var r = ShowCommandOutputRetryDialog(output + System.Environment.NewLine + "注：该操作有可能会被360等杀毒软件阻止，请关闭杀毒软件再重试。", "注册MySQL5.6失败");
                        if (r)
                        {
                            continue;
                        }
                        else
                        {
                            b = false;
                        }
                    }
                    else
                    {
                        b = true;
                    }

                }
                catch (Exception ex)
                {
                    var r = ShowRetryDialog(ex.Message + System.Environment.NewLine + "注：该操作有可能会被360等杀毒软件阻止，请关闭杀毒软件再重试。", "注册MySQL5.6失败");
                    if (r)
                    {
                        continue;
                    }
                    else
                    {
                        backgroundWorker.CancelAsync();
                        b = false;
                    }
                }
            } while (!b.HasValue);
            return b.Value;
        }
        /// <summary>
        /// 修改my.ini
        /// </summary>
        private void ChangeMyIni()
        {
            try
            {
                // Example: DatabasePort 3307 writes port=3307 under both [client] and [mysqld].
                // File.Create overwrites any my.ini that came from the archive. The Length
                // argument only sets the buffer size, and the bytes come from Encoding.Default.
                string myINI = MY_INI.Replace("{port}", _installMessage.DatabasePort);
                using (FileStream fs = File.Create(_installMessage.MySqlPath + "\\my.ini", myINI.Length))
                {
                    Byte[] bts = System.Text.Encoding.Default.GetBytes(myINI);
                    fs.Write(bts, 0, bts.Length);
                    fs.Flush();
                    fs.Close();
                }
            }
            catch (Exception ex)
            {
                backgroundWorker.CancelAsync();
                MessageBox.Show(
                ex.Message,
                  "安装失败",
                 MessageBoxButton.OK,
                 MessageBoxImage.Hand,
                 MessageBoxResult.OK);
            }
        }

        private static string EscapeSql(string value)
        {
            // MySqlHelper.EscapeString escapes quote characters and backslashes, so a value can
            // sit inside the single-quoted literals in InitMySql. A null value passes through, and
            // concatenating null gives an empty literal.
            return value == null ? null : MySqlHelper.EscapeString(value);
        }

        /// <summary>
        /// 初始化Mysql账号
        /// </summary>
        private void InitMySql()
        {
            try
            {
                // Logs in as root using the fixed password in this string, not
                // DatabaseRootPassword. The batch below is what sets root's password to
                // DatabaseRootPassword.
                string conn_string = "server=" + _installMessage.DatabaseDomain + ";port=" + _installMessage.DatabasePort + ";user=root;password=123456;CharSet=utf8";
                using (MySqlConnection myConn = new MySqlConnection(conn_string))
                {
                    try
                    {
                        myConn.Open();
                        // One multi-statement batch, run in this order: switch to the mysql
                        // schema, set root's password, create the application user reachable from
                        // any host ('%'), grant it insert/select/update/delete on pelnetix, then
                        // the whole text of system_versions.sql. The first failing statement, for
                        // example CREATE USER for an existing user, throws and stops the rest.
                        MySqlCommand cmd = new MySqlCommand(
                            "use mysql;"
                            + "UPDATE user SET Password=PASSWORD('" + EscapeSql(_installMessage.DatabaseRootPassword) + "') WHERE User='root';"
                            + "flush privileges;"
                            + "CREATE USER '" + EscapeSql(_installMessage.DatabaseUserName) + "'@'%' IDENTIFIED  BY '" + EscapeSql(_installMessage.DatabasePassword) + "';"
                            + "GRANT INSERT,SELECT,UPDATE,DELETE ON pelnetix.* TO '"
                            + EscapeSql(_installMessage.DatabaseUserName) + "'@'%';flush privileges;" + CommonUtil.ReadTxtContent(AppDomain.CurrentDomain.BaseDirectory + "system_versions.sql"));
                        cmd.Connection = myConn;
                        // 1200 seconds gives the batch, including the appended script, up to 20
                        // minutes before the command times out.
                        cmd.CommandTimeout = 1200;
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        backgroundWorker.CancelAsync();
                        MessageBox.Show(
                            ex.Message,
                              "安装失败",
                             MessageBoxButton.OK,
                             MessageBoxImage.Hand,
                             MessageBoxResult.OK);
                    }
                    finally
                    {
                        myConn.Close();
                    }
                }

            }
            catch (Exception ex)
            {
                // The outer catch covers failures outside the inner try, such as an invalid
                // connection string rejected by the MySqlConnection constructor.
                backgroundWorker.CancelAsync();
                MessageBox.Show(
                    ex.Message,
                      "安装失败",
                     MessageBoxButton.OK,
                     MessageBoxImage.Hand,
                     MessageBoxResult.OK);
            }
        }
        /// <summary>
        /// 启动MySqlService服务
        /// </summary>
        private void StartMySqlService()
        {
            try
            {
                using (ServiceController service = new ServiceController("MySQL56_Elmefen"))
                {
                    // Starts the service only from Stopped and waits up to 180 seconds. Any other
                    // state is judged by the Running check below. A WaitForStatus timeout throws
                    // into the catch, which cancels as well.
                    if (service.Status == ServiceControllerStatus.Stopped)
                    {
                        service.Start();
                        //等待启动直到完全启动
                        service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(180));
                    }
                    if (service.Status != ServiceControllerStatus.Running)
                    {
                        backgroundWorker.CancelAsync();
                        MessageBox.Show(
                        "无法启动服务MySQL56_Elmefen",
                          "安装失败",
                         MessageBoxButton.OK,
                         MessageBoxImage.Hand,
                         MessageBoxResult.OK);

                    }
                }

            }
            catch (Exception ex)
            {
                backgroundWorker.CancelAsync();
                MessageBox.Show(
                    "无法启动MySQL56_Elmefen服务。" + ex.Message,
                      "安装失败",
                     MessageBoxButton.OK,
                     MessageBoxImage.Hand,
                     MessageBoxResult.OK);
            }
        }
        /// <summary>
        /// Same start-and-verify logic as StartMySqlService, applied to the Tomcat service
        /// registered by InstallTomcatService.
        /// </summary>
        private void StartTomcatService()
        {
            try
            {
                using (ServiceController service = new ServiceController("Tomcat9_Elmefen"))
                {
                    if (service.Status == ServiceControllerStatus.Stopped)
                    {
                        service.Start();
                        //等待启动直到完全启动
                        service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(180));
                    }
                    if (service.Status != ServiceControllerStatus.Running)
                    {
                        backgroundWorker.CancelAsync();
                        MessageBox.Show(
                        "无法启动服务Tomcat9_Elmefen",
                          "安装失败",
                         MessageBoxButton.OK,
                         MessageBoxImage.Hand,
                         MessageBoxResult.OK);

                    }
                }

            }
            catch (Exception ex)
            {
                backgroundWorker.CancelAsync();
                MessageBox.Show(
                    "无法启动Tomcat9_Elmefen服务。" + ex.Message,
                      "安装失败",
                     MessageBoxButton.OK,
                     MessageBoxImage.Hand,
                     MessageBoxResult.OK);
            }
        }
        /// <summary>
        /// 修改系统配置数据库配置
        /// </summary>
        private void ChangedDatabaseConfig()
        {
            // The Mybatis text is built once and written unchanged into every module in
            // modulesList, so all modules connect with DatabaseUserName rather than root.
            string configFile_pelnetix = MYBATIS_PROPERTIES
                        .Replace("{domain}", _installMessage.DatabaseDomain)
                        .Replace("{port}", _installMessage.DatabasePort)
                        .Replace("{username}", _installMessage.DatabaseUserName)
                        .Replace("{password}", _installMessage.DatabasePassword);

            try
            {
                //修改配置
                foreach (var module in modulesList)
                {
                    // File.Delete does nothing for a missing file, but it throws when the module's
                    // WEB-INF folder does not exist. That ends the loop and cancels through the
                    // catch.
                    File.Delete(_installMessage.RootPath + "\\server\\" + module + "\\WEB-INF\\Mybatis.properties");

                    using (FileStream fs = File.Create(_installMessage.RootPath + "\\server\\" + module + "\\WEB-INF\\Mybatis.properties", configFile_pelnetix.Length))
                    {
                        Byte[] bts = System.Text.Encoding.Default.GetBytes(configFile_pelnetix);
                        fs.Write(bts, 0, bts.Length);
                        fs.Flush();
                        fs.Close();
                    }
                }

                //修改端口
                File.Delete(_installMessage.RootPath + "\\server\\bdasystem\\WEB-INF\\bdasystem.properties");
                // Each port file comes from an embedded resource template whose {port} placeholder
                // becomes TomcatPort. The text is decoded and re-encoded with Encoding.Default.
                using (FileStream fs = File.Create(_installMessage.RootPath + "\\server\\bdasystem\\WEB-INF\\bdasystem.properties"))
                {
                    byte[] bts = Properties.Resources.bdasystem;
                    string content = System.Text.Encoding.Default.GetString(bts).Replace("{port}", _installMessage.TomcatPort);
                    //替换版本号
                    content = Regex.Replace(content, @"(?<=version = )\d+(.\d+){3}", Assembly.GetExecutingAssembly().GetName().Version.ToString(), RegexOptions.IgnoreCase);

                    Byte[] bts1 = System.Text.Encoding.Default.GetBytes(content);
                    fs.Write(bts1, 0, bts1.Length);
                    fs.Flush();
                    fs.Close();
                }

                //修改端口
                File.Delete(_installMessage.RootPath + "\\server\\BusinessModel\\WEB-INF\\BusinessModel.properties");
                using (FileStream fs = File.Create(_installMessage.RootPath + "\\server\\BusinessModel\\WEB-INF\\BusinessModel.properties"))
                {
                    byte[] bts = Properties.Resources.BusinessModel;
                    string content = System.Text.Encoding.Default.GetString(bts).Replace("{port}", _installMessage.TomcatPort);
                    Byte[] bts1 = System.Text.Encoding.Default.GetBytes(content);
                    fs.Write(bts1, 0, bts1.Length);
                    fs.Flush();
                    fs.Close();
                }

                //修改端口
                File.Delete(_installMessage.RootPath + "\\server\\DataSource\\WEB-INF\\DataSource.properties");
                using (FileStream fs = File.Create(_installMessage.RootPath + "\\server\\DataSource\\WEB-INF\\DataSource.properties"))
                {
                    byte[] bts = Properties.Resources.DataSource;
                    string content = System.Text.Encoding.Default.GetString(bts).Replace("{port}", _installMessage.TomcatPort);
                    Byte[] bts1 = System.Text.Encoding.Default.GetBytes(content);
                    fs.Write(bts1, 0, bts1.Length);
                    fs.Flush();
                    fs.Close();
                }

                //修改端口
                File.Delete(_installMessage.RootPath + "\\server\\DataOrganize\\WEB-INF\\DataOrganize.properties");
                using (FileStream fs = File.Create(_installMessage.RootPath + "\\server\\DataOrganize\\WEB-INF\\DataOrganize.properties"))
                {
                    byte[] bts = Properties.Resources.DataOrganize;
                    string content = System.Text.Encoding.Default.GetString(bts).Replace("{port}", _installMessage.TomcatPort);
                    Byte[] bts1 = System.Text.Encoding.Default.GetBytes(content);
                    fs.Write(bts1, 0, bts1.Length);
                    fs.Flush();
                    fs.Close();
                }

                //修改端口
                File.Delete(_installMessage.RootPath + "\\server\\Report\\WEB-INF\\Report.properties");
                using (FileStream fs = File.Create(_installMessage.RootPath + "\\server\\Report\\WEB-INF\\Report.properties"))
                {
                    byte[] bts = Properties.Resources.Report;
                    string content = System.Text.Encoding.Default.GetString(bts).Replace("{port}", _installMessage.TomcatPort);
                    Byte[] bts1 = System.Text.Encoding.Default.GetBytes(content);
                    fs.Write(bts1, 0, bts1.Length);
                    fs.Flush();
                    fs.Close();
                }
            }
            catch (Exception ex)
            {
                // A failure part way through leaves the files written so far in place and cancels
                // the install.
                backgroundWorker.CancelAsync();
                MessageBox.Show(
                ex.Message,
                  "安装失败",
                 MessageBoxButton.OK,
                 MessageBoxImage.Hand,
                 MessageBoxResult.OK);
            }
        }
        /// <summary>
        /// 安装移除以前的Tomcat9服务
        /// </summary>
        private void RemoveTomcatService()
        {
            // Mirror of RemoveMySqlService for the Tomcat service: stop it within 15 seconds or
            // cancel, then delete it with sc so service.bat can register the same name again.
            if (CommonUtil.IsServiceExisted("Tomcat9_Elmefen"))
            {
                using (ServiceController service = new ServiceController("Tomcat9_Elmefen"))
                {
                    if (service.Status == ServiceControllerStatus.Running)
                    {
                        service.Stop();
                        //等待直到完全停止
                        service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(15));
                    }
                    //停不下来就退出
                    if (service.Status == ServiceControllerStatus.Running)
                    {
                        backgroundWorker.CancelAsync();
                        MessageBox.Show(
                            "服务Tomcat9_Elmefen已存在，请关闭并卸载服务后重新安装。",
                              "安装失败",
                             MessageBoxButton.OK,
                             MessageBoxImage.Hand,
                             MessageBoxResult.OK);
                    }
                    else
                    {
                        Process p = new Process();
                        //设置要启动的应用程序
                        p.StartInfo.FileName = "cmd.exe";
                        //是否使用操作系统shell启动
                        p.StartInfo.UseShellExecute = false;
                        // 接受来自调用程序的输入信息
                        p.StartInfo.RedirectStandardInput = true;
                        //输出信息
                        p.StartInfo.RedirectStandardOutput = true;
                        // 输出错误
                        p.StartInfo.RedirectStandardError = true;
                        //不显示程序窗口
                        p.StartInfo.CreateNoWindow = true;
                        //启动程序
                        p.Start();

                        //向cmd窗口发送输入信息
                        p.StandardInput.WriteLine("");
                        p.StandardInput.WriteLine("sc delete Tomcat9_Elmefen");
                        p.StandardInput.WriteLine("exit");

                        //获取cmd窗口的输出信息
                        p.StandardOutput.ReadToEnd();
                    }
                }
            }
        }
        /// <summary>
        /// 安装Tomcat9服务
        /// </summary>
        private bool InstallTomcatService()
        {
            // Runs service.bat from TomcatPath\bin to register the service under this name,
            // repeating only this command while the user chooses retry. Success is recognised by
            // the exact English confirmation line. On decline it calls CancelAsync and returns
            // false.
            bool? b = null;
            do
            {
                try
                {

                    //内存运行cmd
                    Process p = new Process();
                    //设置要启动的应用程序
                    p.StartInfo.FileName = "cmd.exe";
                    //是否使用操作系统shell启动
                    p.StartInfo.UseShellExecute = false;
                    // 接受来自调用程序的输入信息
                    p.StartInfo.RedirectStandardInput = true;
                    //输出信息
                    p.StartInfo.RedirectStandardOutput = true;
                    // 输出错误
                    p.StartInfo.RedirectStandardError = true;
                    //不显示程序窗口
                    p.StartInfo.CreateNoWindow = true;
                    //启动程序
                    p.Start();

                    //向cmd窗口发送输入信息
                    p.StandardInput.WriteLine("");
                    p.StandardInput.WriteLine("cd /d \"" + _installMessage.TomcatPath + "\\bin\"");
                    p.StandardInput.WriteLine("service.bat install Tomcat9_Elmefen");
                    p.StandardInput.WriteLine("exit");

                    //获取cmd窗口的输出信息
                    string output = p.StandardOutput.ReadToEnd();

                    // The expected text includes the service name, so renaming the service means
                    // changing both the install command and this check.
                    if (!output.Contains("The service 'Tomcat9_Elmefen' has been installed."))
                    {
                        var r = ShowCommandOutputRetryDialog(output + System.Environment.NewLine + "注：该操作有可能会被360等杀毒软件阻止，请关闭杀毒软件再重试。", "注册Tomcat9失败");
                        if (r)
                        {
                            continue;
                        }
                        else
                        {
                            backgroundWorker.CancelAsync();
                            b = false;
                        }
                    }
                    else
                    {
                        b = true;
                    }

                }
                catch (Exception ex)
                {
                    // Exceptions, such as cmd failing to start, get the same retry-or-stop choice,
                    // with the exception message shown in place of command output.
                    var r = ShowRetryDialog(ex.Message + System.Environment.NewLine + "注：该操作有可能会被360等杀毒软件阻止，请关闭杀毒软件再重试。", "注册Tomcat9失败");
                    if (r)
                    {
                        continue;
                    }
                    else
                    {
                        backgroundWorker.CancelAsync();
                        b = false;
                    }
                }
            } while (!b.HasValue);
            return b.Value;

        }

        /// <summary>
        /// 设置Tomcat服务开机自动启动
        /// </summary>
        private void SetAutoStartTomcat()
        {
            try
            {
                //内存运行cmd
                Process p = new Process();
                //设置要启动的应用程序
                p.StartInfo.FileName = "cmd.exe";
                //是否使用操作系统shell启动
                p.StartInfo.UseShellExecute = false;
                // 接受来自调用程序的输入信息
                p.StartInfo.RedirectStandardInput = true;
                //输出信息
                p.StartInfo.RedirectStandardOutput = true;
                // 输出错误
                p.StartInfo.RedirectStandardError = true;
                //不显示程序窗口
                p.StartInfo.CreateNoWindow = true;
                //启动程序
                p.Start();

                //向cmd窗口发送输入信息
                p.StandardInput.WriteLine("");
                // sc's syntax requires the space after "start=". The output is read only so the
                // method waits for cmd to exit.
                p.StandardInput.WriteLine("sc config Tomcat9_Elmefen start= auto");
                p.StandardInput.WriteLine("exit");

                //获取cmd窗口的输出信息
                p.StandardOutput.ReadToEnd();

            }
            catch (Exception ex)
            {
                backgroundWorker.CancelAsync();
                MessageBox.Show(
                    ex.Message,
                      "安装失败",
                     MessageBoxButton.OK,
                     MessageBoxImage.Hand,
                     MessageBoxResult.OK);
            }
        }


        /// <summary>
        /// 修改Tomcat配置文件
        /// </summary>
        private void ChangedTomcatConfig()
        {
            // Edits Tomcat's conf\server.xml in place. For a Tomcat this installer lays down, it
            // sets the shutdown port on Server and the port and redirectPort on HTTP/1.1
            // connectors. In every case it replaces this installer's Context entries under the
            // Catalina engine's first Host with one per module plus five app paths. Any exception
            // cancels the install.
            string filePath = _installMessage.TomcatPath + "\\conf\\server.xml";
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // A null XmlResolver stops Load from fetching any external DTD or entity that
                // server.xml refers to.
                xmlDoc.XmlResolver = null;
                XmlElement xmlCatalinaService = null;
                XmlElement xmlEngine = null;
                xmlDoc.Load(filePath);
                // SelectSingleNode("Server") returns the root element. The Service named Catalina
                // is searched among its children, and xmlCatalinaService stays null if there is
                // none.
                XmlElement xmlServer = (XmlElement)xmlDoc.SelectSingleNode("Server");
                foreach (XmlElement element in xmlServer.SelectNodes("Service"))
                {
                    if ("Catalina".Equals(element.GetAttribute("name")))
                    {
                        xmlCatalinaService = element;
                        break;
                    }
                }
                // A preloaded Tomcat keeps its shutdown and connector ports. Only connectors whose
                // protocol attribute is exactly "HTTP/1.1" are changed.
                if (!_installMessage.PreloadedTomcat)
                {
                    xmlServer.SetAttribute("port", _installMessage.TomcatShutdownPort);
                    if (xmlCatalinaService != null)
                    {
                        foreach (XmlElement element in xmlCatalinaService.SelectNodes("Connector"))
                        {
                            if ("HTTP/1.1".Equals(element.GetAttribute("protocol")))
                            {
                                element.SetAttribute("port", _installMessage.TomcatPort);
                                element.SetAttribute("redirectPort", _installMessage.TomcatRedirectPort);
                            }
                        }
                    }
                }
                // The Engine search runs on xmlCatalinaService regardless of the preload flag. If
                // no Catalina Service was found, the call fails with NullReferenceException, which
                // the catch turns into a cancellation.
                foreach (XmlElement element in xmlCatalinaService.SelectNodes("Engine"))
                {
                    if ("Catalina".Equals(element.GetAttribute("name")))
                    {
                        xmlEngine = element;
                        break;
                    }
                }
                if (xmlEngine != null)
                {
                    XmlElement xmlHost = (XmlElement)xmlEngine.SelectSingleNode("Host");
                    // Contexts this installer owns are removed before fresh ones are appended, so
                    // a rerun does not duplicate paths. Owned means an empty path, '/' plus a
                    // module name (e.g. "/Report" trims to "Report"), "/selfAnalysis", or one of
                    // the five app paths. Other Contexts are kept.
                    foreach (XmlElement element in xmlHost.SelectNodes("Context"))
                    {
                        string path = element.GetAttribute("path");
                        if (string.IsNullOrEmpty(path))
                        {
                            xmlHost.RemoveChild(element);
                        }
                        if (modulesList.Contains(path.TrimStart(new char[] { '/' })) || "/selfAnalysis".Equals(path)
                            || new[] { "/app/web", "/app/wap", "/app/client", "/app/integration", "/app/selfAnalysis" }.Contains(path))
                        {
                            xmlHost.RemoveChild(element);
                        }
                    }
                    // docBase is RootPath with forward slashes; for example RootPath D:\App and
                    // module Report give path /Report and docBase D:/App/server/Report. reloadable
                    // false stops Tomcat from watching the classes for changes.
                    foreach (var item in modulesList)
                    {
                        XmlElement xmlContext = xmlDoc.CreateElement("Context");
                        xmlContext.SetAttribute("path", "/" + item);
                        xmlContext.SetAttribute("docBase", _installMessage.RootPath.Replace('\\', '/') + "/server/" + item);
                        xmlContext.SetAttribute("reloadable", "false");
                        xmlHost.AppendChild(xmlContext);
                    }
                    // The five app Contexts point at folders under RootPath\server\app. The client
                    // folder filled earlier by the worker is one of them.
                    XmlElement xmlWebContext = xmlDoc.CreateElement("Context");
                    xmlWebContext.SetAttribute("path", "/app/web");
                    xmlWebContext.SetAttribute("docBase", _installMessage.RootPath.Replace('\\', '/') + "/server/app/web");
                    xmlWebContext.SetAttribute("reloadable", "false");
                    xmlHost.AppendChild(xmlWebContext);

                    XmlElement xmlWapContext = xmlDoc.CreateElement("Context");
                    xmlWapContext.SetAttribute("path", "/app/wap");
                    xmlWapContext.SetAttribute("docBase", _installMessage.RootPath.Replace('\\', '/') + "/server/app/wap");
                    xmlWapContext.SetAttribute("reloadable", "false");
                    xmlHost.AppendChild(xmlWapContext);

                    XmlElement xmlClientContext = xmlDoc.CreateElement("Context");
                    xmlClientContext.SetAttribute("path", "/app/client");
                    xmlClientContext.SetAttribute("docBase", _installMessage.RootPath.Replace('\\', '/') + "/server/app/client");
                    xmlClientContext.SetAttribute("reloadable", "false");
                    xmlHost.AppendChild(xmlClientContext);

                    XmlElement xmlIntegrationContext = xmlDoc.CreateElement("Context");
                    xmlIntegrationContext.SetAttribute("path", "/app/integration");
                    xmlIntegrationContext.SetAttribute("docBase", _installMessage.RootPath.Replace('\\', '/') + "/server/app/integration");
                    xmlIntegrationContext.SetAttribute("reloadable", "false");
                    xmlHost.AppendChild(xmlIntegrationContext);

                    XmlElement xmlSelfAnalysisContext = xmlDoc.CreateElement("Context");
                    xmlSelfAnalysisContext.SetAttribute("path", "/app/selfAnalysis");
                    xmlSelfAnalysisContext.SetAttribute("docBase", _installMessage.RootPath.Replace('\\', '/') + "/server/app/selfAnalysis");
                    xmlSelfAnalysisContext.SetAttribute("reloadable", "false");
                    xmlHost.AppendChild(xmlSelfAnalysisContext);

                }
                else
                {
                    // Without the Catalina Engine the install is cancelled. The document is still
                    // saved below, keeping any port changes already made.
                    backgroundWorker.CancelAsync();
                    MessageBox.Show(
                       "找不到名为Catalina的Engine节点。",
                         "安装失败",
                        MessageBoxButton.OK,
                        MessageBoxImage.Hand,
                        MessageBoxResult.OK);
                }

                xmlDoc.Save(filePath);
            }
            catch (Exception ex)
            {
                backgroundWorker.CancelAsync();
                MessageBox.Show(
                ex.Message,
                  "安装失败",
                 MessageBoxButton.OK,
                 MessageBoxImage.Hand,
                 MessageBoxResult.OK);
            }
        }



        /// <summary>
        /// Used for a preloaded MySQL server. It connects as root with the root password the user
        /// entered and runs pelnetix.sql as a single command with the same 20-minute timeout as
        /// InitMySql. MySqlConnectionStringBuilder quotes each value, so characters such as ';' in
        /// the password stay inside their field.
        /// </summary>
        private void InitDatabase()
        {

            string conn_string = new MySqlConnectionStringBuilder { ["server"] = _installMessage.DatabaseDomain, ["port"] = _installMessage.DatabasePort, ["user"] = "root", ["password"] = _installMessage.DatabaseRootPassword, ["CharSet"] = "utf8" }.ConnectionString;
            using (MySqlConnection myConn = new MySqlConnection(conn_string))
            {
                try
                {
                    myConn.Open();
                    MySqlCommand cmd = new MySqlCommand(CommonUtil.ReadTxtContent(AppDomain.CurrentDomain.BaseDirectory + "pelnetix.sql"));
                    cmd.Connection = myConn;
                    cmd.CommandTimeout = 1200;
                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    backgroundWorker.CancelAsync();
                    MessageBox.Show(
                        ex.Message,
                          "安装失败",
                         MessageBoxButton.OK,
                         MessageBoxImage.Hand,
                         MessageBoxResult.OK);
                }
                finally
                {
                    myConn.Close();
                }
            }
        }

        /// <summary>
        /// Forwards FinishPage's result as this page function's own return, so the wizard chain
        /// unwinds back to whoever navigated here.
        /// </summary>
        void wizardPage_Return(object sender, ReturnEventArgs<WizardResult> e)
        {
            this.OnReturn(e);
        }

        /// <summary>
        /// Creates destFolder if needed, then writes fileName into it from one of three content
        /// kinds. A FileInfo is copied with overwrite, a string is encoded with Encoding.Default,
        /// and a byte[] is written as is. Any other content type writes no file.
        /// </summary>
        private void CopyDirectory(FileMessage fileMessage, DirectoryInfo destFolder)
        {
            if (!destFolder.Exists)
            {
                destFolder.Create();
            }
            //文件名
            string fileName = fileMessage.FileName;
            //文件
            if (fileMessage.Content is FileInfo)
            {
                (fileMessage.Content as FileInfo).CopyTo(destFolder + "\\" + fileName, true);
            }
            //字符
            else if (fileMessage.Content is string)
            {
                using (FileStream fs = File.Create(destFolder + "\\" + fileName))
                {
                    Byte[] bts = System.Text.Encoding.Default.GetBytes(fileMessage.Content as string);
                    fs.Write(bts, 0, bts.Length);
                    fs.Flush();
                    fs.Close();
                }
            }
            //byte[]
            else if (fileMessage.Content is byte[])
            {
                using (FileStream fs = File.Create(destFolder + "\\" + fileName))
                {
                    fs.Write(fileMessage.Content as byte[], 0, (fileMessage.Content as byte[]).Length);
                    fs.Flush();
                    fs.Close();
                }
            }
            // For archives, the folder named after the zip without ".zip" (tomcat9.zip gives
            // tomcat9) is emptied first, because ZipFile.ExtractToDirectory throws IOException
            // when an entry's file already exists. Extraction goes into destFolder itself, so
            // top-level folders inside the archive land directly under it.
            if (fileMessage.NeedUnzip)
            {
                //解压
                string foldName = fileName.Replace(".zip", "");
                if (Directory.Exists(destFolder + "\\" + foldName))
                {
                    DeleteDir(destFolder + "\\" + foldName);
                }
                string filePath = destFolder + "\\" + fileName;
                string fileToUnZip = destFolder.ToString();

                try
                {
                    ZipFile.ExtractToDirectory(filePath, fileToUnZip);
                }
                catch (Exception e)
                {
                    // An extraction failure requests cancellation. Execution then continues, so
                    // the copied archive is deleted in either case.
                    backgroundWorker.CancelAsync();
                    MessageBox.Show(
                    e.Message,
                      "安装失败",
                     MessageBoxButton.OK,
                     MessageBoxImage.Hand,
                     MessageBoxResult.OK);
                }
                File.Delete(filePath);
            }
        }

        /// <summary>
        /// Deletes every file and subfolder inside srcPath but keeps srcPath itself. Entries that
        /// fail, such as locked files, are skipped silently, so callers find leftovers by listing
        /// the folder again. srcPath must exist, or GetFileSystemInfos throws
        /// DirectoryNotFoundException.
        /// </summary>
        public void DeleteDir(string srcPath)
        {

            DirectoryInfo dir = new DirectoryInfo(srcPath);
            FileSystemInfo[] fileinfo = dir.GetFileSystemInfos();  //返回目录中所有文件和子目录
            foreach (FileSystemInfo i in fileinfo)
            {
                try
                {
                    if (i is DirectoryInfo)            //判断是否文件夹
                    {
                        DirectoryInfo subdir = new DirectoryInfo(i.FullName);
                        subdir.Delete(true);          //删除子目录和文件
                    }
                    else
                    {
                        File.Delete(i.FullName);      //删除指定文件
                    }
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// Walks srcPath breadth-first and opens each file to see whether another process holds it.
        /// It returns false when every file opens. On a failed open it asks the user: OK sets the
        /// result to null and the scan goes on, while any other answer shuts the application down.
        /// </summary>
        private bool? IsUsed(string srcPath)
        {
            Queue<DirectoryInfo> queue = new Queue<DirectoryInfo>();
            queue.Enqueue(new DirectoryInfo(srcPath));
            bool? retry = false;
            while (queue.Count > 0 && retry != true)
            {
                DirectoryInfo dir = queue.Dequeue();
                FileSystemInfo[] fileinfo = dir.GetFileSystemInfos();  //返回目录中所有文件和子目录
                foreach (FileSystemInfo i in fileinfo)
                {
                    if (i is DirectoryInfo)            //判断是否文件夹
                    {
                        queue.Enqueue(new DirectoryInfo(i.FullName));
                    }
                    else
                    {
                        FileStream fs = null;
                        try
                        {
                            // FileShare.None fails whenever another handle is open on the file,
                            // which is how a file in use is detected. The finally block closes the
                            // stream whether or not it opened.
                            fs = new FileStream(i.FullName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.None);
                        }
                        catch (Exception ex)
                        {
                            retry = true;

                            MessageBoxResult r = MessageBox.Show(
                              ex.Message + "点击是重试，点击否不管，点击取消退出安装",
                              "检测文件是否被占用",
                              MessageBoxButton.OKCancel,
                              MessageBoxImage.Hand,
                              MessageBoxResult.OK);
                            if (r == MessageBoxResult.OK)
                            {
                                retry = null;
                            }
                            else if (r == MessageBoxResult.No)
                            {
                                retry = true;
                            }
                            else
                            {
                                Application.Current.Shutdown();
                            }
                        }
                        finally
                        {
                            if (fs != null) fs.Close();
                        }
                    }
                }
            }
            return retry;
        }

        /// <summary>
        /// 添加注册表信息
        /// </summary>
        private void AddRegedit()
        {
                // Writes an uninstall entry named "Elmefen Server" under the WOW6432Node Uninstall
                // key, with icon, display name, version, publisher and uninstaller path.
                // CreateSubKey opens an existing entry, so a reinstall overwrites its values.
                // OpenSubKey returns null when the key is missing; the resulting
                // NullReferenceException, like any access error, is caught and cancels the
                // install.
                try
                {
                    //1打开某项主键
                    Microsoft.Win32.RegistryKey root = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\WOW6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall", true);
                    //2.创建子项name
                    Microsoft.Win32.RegistryKey regname = root.CreateSubKey("Elmefen Server");
                    //3.在键name中创建键值对key-value
                    regname.SetValue("DisplayIcon", _installMessage.TomcatPath + "\\webapps\\ROOT\\favicon.ico");
                    regname.SetValue("DisplayName", AppVars.gProductName + "服务器");
                    // DisplayVersion uses the same assembly version that ChangedDatabaseConfig
                    // stamps into bdasystem.properties.
                    regname.SetValue("DisplayVersion", Assembly.GetExecutingAssembly().GetName().Version.ToString());
                    regname.SetValue("Publisher", AppVars.gCompanyName);
                    regname.SetValue("InstallLocation", _installMessage.RootPath);
                    regname.SetValue("InstallSource", _installMessage.RootPath);
                    regname.SetValue("UninstallString", _installMessage.RootPath + "\\server\\uninst.exe");

                    // The extra values record this install's Tomcat and MySQL locations, protocol,
                    // domain and ports alongside the standard uninstall fields.
                    regname.SetValue("TomcatPath", _installMessage.TomcatPath);
                    regname.SetValue("TomcatProtocol", _installMessage.TomcatProtocol);
                    regname.SetValue("TomcatDomain", _installMessage.TomcatDomain);
                    regname.SetValue("TomcatPort", _installMessage.TomcatPort);

                    regname.SetValue("MySQLPath", _installMessage.MySqlPath);
                    regname.SetValue("MySQLPort", _installMessage.DatabasePort);
                    regname.SetValue("DBUser", "root");
                    // DBUser is always root, and DBPWD holds DatabaseRootPassword passed through
                    // CommonUtil.AesEncrypt with a fixed key string rather than the plain
                    // password.
                    regname.SetValue("DBPWD", CommonUtil.AesEncrypt(_installMessage.DatabaseRootPassword, "AES_KEY_16_CHARS"));
                    //6关闭当前项主键
                    regname.Close();
                    //7关闭根主键
                    root.Close();
                }
                catch (Exception e)
                {
                    backgroundWorker.CancelAsync();
                    MessageBox.Show(
                    e.Message,
                    "安装失败",
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand,
                    MessageBoxResult.OK);
                }

         }

            /// <summary>
            /// Builds a Start-menu group named after the product under the all-users Programs
            /// folder, using the Windows Script Host shortcut API. A preloaded Tomcat gets a
            /// shortcut to its bin\startup.bat; an installed one gets Tomcat9_Elmefenw.exe in bin.
            /// Further shortcuts open the local web app, a certificate page and the
            /// hardware-information page. Any failure is swallowed.
            /// </summary>
            private void CreateStartMenuShortcut()
            {
                try
                {
                    string programPath = @"C:\ProgramData\Microsoft\Windows\Start Menu\Programs";
                    if (!Directory.Exists(programPath + "\\" + AppVars.gProductName))
                    {
                        new DirectoryInfo(programPath + "\\" + AppVars.gProductName).Create();
                    }
                    //服务器状态
                    var shell = new IWshRuntimeLibrary.WshShell();
                    IWshRuntimeLibrary.IWshShortcut shortcut = null;
                    if (_installMessage.PreloadedTomcat)
                    {
                        shortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(programPath + "\\" + AppVars.gProductName + "\\启动服务器.lnk");
                        shortcut.TargetPath = _installMessage.TomcatPath + "\\bin\\startup.bat";
                    }
                    else
                    {
                        // 远程控制
                        shortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(programPath + "\\" + AppVars.gProductName + "\\" + AppVars.gProductName + "Tomcat服务器.lnk");
                        shortcut.TargetPath = _installMessage.TomcatPath + @"\bin\Tomcat9_Elmefenw.exe";
                    }
                    shortcut.WorkingDirectory = _installMessage.TomcatPath + @"\bin";
                    shortcut.Save();

                    //启动web界面
                    var shortcut1 = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(programPath + "\\" + AppVars.gProductName + "\\" + AppVars.gProductName + "Web.lnk");
                    // Targets the /app/web Context registered in server.xml on TomcatPort. The
                    // icon comes from the web folder extracted under RootPath\server\app.
                    shortcut1.TargetPath = "http://127.0.0.1:" + _installMessage.TomcatPort + @"\app\web";
                    shortcut1.IconLocation = _installMessage.RootPath + @"\server\app\web\web.ico";
                    shortcut1.Save();

                    //获取证书管理
                    var shortcut2 = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(programPath + "\\" + AppVars.gProductName + "\\证书管理.lnk");
                    shortcut2.TargetPath = "http://sales.example/salesweb";
                    shortcut2.IconLocation = _installMessage.RootPath + @"\server\app\web\certificate.ico";
                    shortcut2.Save();



                    // 服务器机器码
                    var shortcut4 = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(programPath + "\\" + AppVars.gProductName + "\\获取服务器硬件信息.lnk");
                    // Opens a page inside the same /app/web Context on TomcatPort. Its icon also
                    // comes from the extracted web folder.
                    shortcut4.TargetPath = "http://127.0.0.1:" + _installMessage.TomcatPort + @"\app\web\html\hardwareInfo\hardwareInfo.html";
                    shortcut4.IconLocation = _installMessage.RootPath + @"\server\app\web\hardwareInfo.ico";
                    shortcut4.Save();
                }
                catch (Exception)
                { }
            }
        }
    }
