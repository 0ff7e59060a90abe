/*
 * Repairs an installed server in place on a background worker, driving a progress bar and status
 * text on the WPF page while it runs. The worker stops the Tomcat service and moves the licence
 * and user data folders out of the server tree. It reads the current properties files into fields,
 * deletes the tree and unpacks a fresh one from a bundled zip, then moves the data back and
 * rewrites the properties merged with built-in defaults. After that it restarts the service,
 * repackages the client installer, runs versioned SQL upgrade scripts, creates shortcuts and
 * records the new version in the registry. A step that fails calls CancelAsync on the shared
 * backgroundWorker field, and DoWork checks CancellationPending after most steps and returns
 * early. SaveOldConfigFiles must therefore run before DeleteOldServerFiles and CoverConfigFiles
 * after CopyServerFiles, because the saved fields and moved folders carry the old state across the
 * deletion.
 */
using VelsaZo.Dialogs;
using VelsaZo.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Windows.Threading;

namespace VelsaZo.Pages
{
    public partial class RepairProcessPage : PageFunction<WizardResult>
    {
        /// <summary>
        /// Title text for this wizard step; the code shown here never reads it.
        /// </summary>
        private const string TITLE = "程序安装";
        /// <summary>
        /// Fallback Mybatis.properties text, joined with CRLF line breaks. SaveOldConfigFiles fills
        /// the {domain}, {port}, {username} and {password} placeholders from the install settings,
        /// and only when the existing Mybatis.properties cannot be read. The remaining lines are
        /// fixed connection-pool settings.
        /// </summary>
        private const string MYBATIS_PROPERTIES = "jdbc.mysql.driver=com.mysql.jdbc.Driver\r\n\r\njdbc.mysql.url=jdbc:mysql://{domain}:{port}/pelnetix?useUnicode=true&characterEncoding=utf8&allowMultiQueries=true\r\njdbc.mysql.username={username}\r\njdbc.mysql.password={password}\r\n\r\njdbc.initialSize=30\r\njdbc.minIdle=30\r\njdbc.maxIdle=100\r\njdbc.maxActive=200 \r\njdbc.maxWait=100000\r\njdbc.defaultAutoCommit=false\r\njdbc.removeAbandoned=true\r\njdbc.removeAbandonedTimeout=600\r\njdbc.testWhileIdle=true\r\njdbc.timeBetweenEvictionRunsMillis=60000\r\njdbc.numTestsPerEvictionRun=20\r\njdbc.minEvictableIdleTimeMillis=300000";
        /// <summary>
        /// Install settings passed in by the wizard; every step reads RootPath, the Tomcat values
        /// or the database values from it.
        /// </summary>
        private InstallMessage _installMessage;
        /// <summary>
        /// Shared by every step: a failing step calls CancelAsync on it, and DoWork reads
        /// CancellationPending from it. WorkerSupportsCancellation is set to true when it is
        /// created, because CancelAsync throws InvalidOperationException otherwise.
        /// </summary>
        private BackgroundWorker backgroundWorker;
        /// <summary>
        /// Stays null when no licence file existed before the repair, and CoverConfigFiles writes a
        /// licence only when it is non-null.
        /// </summary>
        private byte[] licenceBytes;
        /// <summary>
        /// The five module properties texts below are filled by SaveOldConfigFiles, either from the
        /// installed file or from an embedded default. CoverConfigFiles merges in any new default
        /// keys and writes them back into the freshly unpacked tree.
        /// </summary>
        private string bdasystemProperties;
        private string businessModelProperties;
        private string datasourceProperties;
        private string dataOrganizeProperties;
        private string reportProperties;
        /// <summary>
        /// Written unchanged into WEB-INF of every module named in modulesList.
        /// </summary>
        private string mybatisProperties;
        /// <summary>
        /// Folder names under RootPath\server whose WEB-INF each receives a copy of
        /// mybatisProperties.
        /// </summary>
        private List<string> modulesList = new List<string>();

        /// <summary>
        /// The page starts repairing as soon as it is constructed, so creating it is enough to
        /// begin the whole process.
        /// </summary>
        public RepairProcessPage(InstallMessage installMessage)
        {
            // The resolver is registered before InitializeComponent and before the work starts, so
            // assemblies embedded as resources can be loaded whenever the runtime first asks for
            // them.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
            InitializeComponent();
            this.tbkTip.Text = "正在修复" + AppVars.gProductName + "服务器，请等待。";
            this._installMessage = installMessage;
            this.grid.Background = new SolidColorBrush(SystemColors.ControlColor);
            // The order here is the order in which CoverConfigFiles writes Mybatis.properties.
            // Each listed folder must exist in the unpacked package, or File.Delete there throws
            // and the step cancels.
            modulesList.Add("bdasystem");
            modulesList.Add("BusinessModel");
            modulesList.Add("DataOrganize");
            // GroupAdmin is included only when the edition name equals "集团版" (group edition).
            if ("集团版".Equals(AppVars.gEditionName))
            {
                modulesList.Add("GroupAdmin");
            }
            modulesList.Add("DataSource");
            modulesList.Add("Report");
            // Repair returns right after starting the worker, so the constructor does not block
            // the UI thread.
            this.Repair();
        }

        /// <summary>
        /// 修复服务器
        /// </summary>
        private void Repair()
        {
            // RunWorkerAsync returns at once, so this using block ends while DoWork is still
            // running. The handlers and the field keep the worker reachable until it completes.
            using (backgroundWorker = new BackgroundWorker() { WorkerSupportsCancellation = true })
            {
                // Runs on a thread-pool thread. Each stage posts a status and progress update to
                // the UI thread, runs its step synchronously, then checks whether that step
                // requested cancellation. The progress increments add up to
                // 3+10+10+40+10+3+10+10+5+5 = 106.
                backgroundWorker.DoWork += (obj, e) =>
                  {
                      // BeginInvoke only queues the update, so the label can change after the
                      // following step has already started. The worker never waits for the UI.
                      this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                      {
                          this.tbDescription.Text = "正在关闭" + AppVars.gProductName + "服务";
                          this.prgDetection.Value += 3;
                      }));
                      // Stopping the service first means its files are not held open while the
                      // server tree is moved and deleted below.
                      CloseTomcatService();//关闭tomcat服务
                      this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                      {
                          this.tbDescription.Text = "正在保存配置文件";
                          this.prgDetection.Value += 10;
                      }));
                      // Must come before DeleteOldServerFiles. It moves the licence, data folders
                      // and properties text out of the server tree, and the deletion would
                      // otherwise destroy them.
                      SaveOldConfigFiles();//将原有的内容保存到缓存
                      // CancelAsync inside a step only sets this flag. Setting e.Cancel and
                      // returning is what makes RunWorkerCompleted see Cancelled as true.
                      if (backgroundWorker.CancellationPending)
                      {
                          e.Cancel = true;
                          return;
                      }
                      this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                      {
                          this.tbDescription.Text = "正在删除旧的服务器文件";
                          this.prgDetection.Value += 10;
                      }));
                      // If the user declines to retry while files are still locked, this step
                      // cancels and nothing is copied over a half-deleted tree.
                      DeleteOldServerFiles();//删除旧的服务器文件
                      if (backgroundWorker.CancellationPending)
                      {
                          e.Cancel = true;
                          return;
                      }
                      this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                      {
                          this.tbDescription.Text = "正在拷贝服务器文件";
                          this.prgDetection.Value += 40;
                      }));
                      // Unpacks the new server into the now-empty server folder; CoverConfigFiles
                      // relies on the WEB-INF folders it creates.
                      CopyServerFiles();//拷贝服务器文件
                      if (backgroundWorker.CancellationPending)
                      {
                          e.Cancel = true;
                          return;
                      }
                      this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                      {
                          this.tbDescription.Text = "正在更新服务器配置文件";
                          this.prgDetection.Value += 10;
                      }));
                      // Has no cancellation check of its own. A cancel it requests is seen by the
                      // check after StartTomcatService, so the service is still started first.
                      CoverConfigFiles();//覆盖配置文件
                      this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                      {
                          this.tbDescription.Text = "正在开启" + AppVars.gProductName + "服务";
                          this.prgDetection.Value += 3;
                      }));
                      // Started only after the configuration has been rewritten, so the service
                      // comes up with the merged properties and the restored data.
                      StartTomcatService();//开启tomcat服务
                      if (backgroundWorker.CancellationPending)
                      {
                          e.Cancel = true;
                          return;
                      }
                      this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                      {
                          this.tbDescription.Text = "正在拷贝客户端安装包文件";
                          this.prgDetection.Value += 10;
                      }));
                      // Writes into server\app\client, which exists only after the server package
                      // has been unpacked.
                      CopyClientInstallerFiles();//拷贝文件
                      if (backgroundWorker.CancellationPending)
                      {
                          e.Cancel = true;
                          return;
                      }
                      this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                      {
                          this.tbDescription.Text = "正在执行更新数据库的脚本";
                          this.prgDetection.Value += 10;
                      }));
                      // Must run before AddRegedit. It reads DisplayVersion as the previously
                      // installed version, and AddRegedit overwrites that value with the new one.
                      UpdateDatabase();
                      if (backgroundWorker.CancellationPending)
                      {
                          e.Cancel = true;
                          return;
                      }
                      this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                      {
                          this.tbDescription.Text = "正在创建快捷方式";
                          this.prgDetection.Value += 5;
                      }));
                      // Delegates to the CommonUtil helper with the install settings; the private
                      // CreateStartMenuShortcut below is not the one called here.
                      CommonUtil.CreateStartMenuShortcut(_installMessage);//创建快捷方式
                      if (backgroundWorker.CancellationPending)
                      {
                          e.Cancel = true;
                          return;
                      }
                      this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                      {
                          this.tbDescription.Text = "修改注册表";
                          this.prgDetection.Value += 5;
                      }));
                      // Last step, so the registered version changes only after every earlier step
                      // has run.
                      AddRegedit();//注册注册表
                      if (backgroundWorker.CancellationPending)
                      {
                          e.Cancel = true;
                      }
                      else
                      {
                          this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                          {
                              // Queued to the UI thread before DoWork returns, so it is posted
                              // ahead of the RunWorkerCompleted handler.
                              MessageBox.Show("安装已完成。", "安装完成", MessageBoxButton.OK, MessageBoxImage.Information);
                          }));
                      }
                  };
                // Runs on the UI thread, because the worker was started from it. An exception
                // escaping DoWork arrives here with Cancelled false and Error set, so it also
                // leads to the finish page.
                backgroundWorker.RunWorkerCompleted += (s, e) =>
                {
                    if (!e.Cancelled)
                    {
                        // FinishPage's Return event is forwarded so this page function completes
                        // with whatever result the finish page returns.
                        FinishPage finishPage = new FinishPage(_installMessage);
                        finishPage.Return += wizardPage_Return;
                        // NavigationService is null when the page is not hosted in a navigator;
                        // the null-conditional then skips navigation silently.
                        NavigationService?.Navigate(finishPage);
                    }
                    else
                    {
                        // On cancel the page stays where it is: the loadingWait animation stops
                        // and the status shows that installation was terminated.
                        this.loadingWait.Stop();
                        this.tbDescription.Text = "安装已终止。";
                    }
                };
                backgroundWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// 关闭tomcat服务
        /// </summary>
        private void CloseTomcatService()
        {
            // Acts only when the service is Running. Stop is followed by a wait of up to 180
            // seconds, and WaitForStatus throws a TimeoutException if the service has not stopped
            // by then. That exception and the InvalidOperationException raised when the service
            // does not exist are both swallowed, so the repair always continues.
            try
            {
                using (System.ServiceProcess.ServiceController serviceController = new System.ServiceProcess.ServiceController("Tomcat9_Elmefen"))
                {
                    if (serviceController.Status == System.ServiceProcess.ServiceControllerStatus.Running)
                    {
                        serviceController.Stop();//停止
                        serviceController.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(180));//等待tomcat服务的状态变为Stopped
                    }
                }
            }
            catch (Exception)
            {
                // 如果没有安装了tomcat，看也确实无法操作，所以如果是异常，就不管继续进行操作了
            }
        }

        /// <summary>
        /// 执行更新数据库
        /// </summary>
        private void UpdateDatabase()
        {
            //开始执行更新数据脚本
            using (Microsoft.Win32.RegistryKey regeditKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall", true))
            {
                // Opens the 32-bit-view Uninstall key for writing. CreateSubKey returns the
                // existing product subkey or creates an empty one, and an empty one has no
                // DisplayVersion.
                using (Microsoft.Win32.RegistryKey regeditSubKey = regeditKey.CreateSubKey("Elmefen Server"))
                {
                    // Any failure below, such as a missing DisplayVersion, a missing script folder
                    // or an unreadable script, is swallowed, and no further scripts run.
                    try
                    {
                        //先更正sql文件的顺序
                        string expression = @"\d+\.\d+\.\d+\.\d+";
                        // Script names must contain exactly two dotted four-part versions. The
                        // first is the lowest installed version the script applies from; the
                        // second is the version it brings the database up to.
                        List<FileInfo> fileInfos = new List<FileInfo>();
                        //升级程序的版本
                        var currentVersion = Assembly.GetExecutingAssembly().GetName().Version;
                        //系统原有的版本
                        var oldVersion = regeditSubKey.GetValue("DisplayVersion") as string;
                        // new Version(null) throws ArgumentNullException when the registry has no
                        // DisplayVersion string, which ends the update through the catch below.
                        Version oldVersionObj = new Version(oldVersion);
                        // The folder "数据库更新脚本" (database update scripts) sits next to the
                        // executable. GetFiles throws if the folder is absent, and the catch then
                        // skips all scripts.
                        DirectoryInfo directoryInfo = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory + "数据库更新脚本");
                        //挑选出需要执行的sql文件
                        foreach (FileInfo fileInfo in directoryInfo.GetFiles())
                        {
                            MatchCollection mc = Regex.Matches(fileInfo.Name, expression);
                            if (mc.Count == 2)
                            {
                                Version min = new Version(mc[0].Value);
                                Version max = new Version(mc[1].Value);
                                if (oldVersionObj <= min && max <= currentVersion)
                                {
                                    fileInfos.Add(fileInfo);
                                }
                            }
                        }
                        //再按照文件名排序
                        fileInfos.Sort((info1, info2) =>
                        {
                            return string.Compare(info1.Name, info2.Name);
                        });
                        // Port, user and password come from the product's registry key. The
                        // password is stored encrypted and is decrypted with CommonUtil.AesDecrypt
                        // before use.
                        var mysqlPort = regeditSubKey.GetValue("MySQLPort") as string;
                        var userName = regeditSubKey.GetValue("DBUser") as string;
                        var password = regeditSubKey.GetValue("DBPWD") as string;
                        password = CommonUtil.AesDecrypt(password, "AES_KEY_16_CHARS");
                        // A missing or empty value falls back to the standard MySQL port 3306 or
                        // to fixed default credentials.
                        if (string.IsNullOrEmpty(mysqlPort))
                            mysqlPort = "3306";
                        if (string.IsNullOrEmpty(userName))
                            userName = "root";
                        if (string.IsNullOrEmpty(password))
                            password = "root";
                        // Always connects to the MySQL server on the local loopback address, using
                        // the pelnetix database.
                        string strConn = new MySql.Data.MySqlClient.MySqlConnectionStringBuilder { ["server"] = "127.0.0.1", ["port"] = mysqlPort, ["user id"] = userName, ["password"] = password, ["database"] = "pelnetix" }.ConnectionString;
                        //开始执行sql
                        foreach (FileInfo fileInfo in fileInfos)
                        {
                            // Scripts run one by one in sorted order, each on its own connection.
                            // The first failure stops the rest; ExecuteSqlScript has already told
                            // the user which file to run by hand.
                            bool flag = ExecuteSqlScript(fileInfo, strConn);
                            if (!flag)
                            {
                                //执行出错就旧的不去，新的不来，由试用服务器控制
                                break;
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// 执行sql脚本
        /// </summary>
        /// <param name="sqlScript">sql脚本</param>
        /// <param name="strConn">连接字符串</param>
        private bool ExecuteSqlScript(FileInfo sqlScript, string strConn)
        {
            // Reads the whole script as UTF-8 text and sends it as a single command. The read sits
            // outside the try, so an IO error here propagates to UpdateDatabase's catch and ends
            // the run without any dialog.
            string sql = File.ReadAllText(sqlScript.FullName, Encoding.UTF8);
            using (MySql.Data.MySqlClient.MySqlConnection mySqlConnection = new MySql.Data.MySqlClient.MySqlConnection(strConn))
            {
                using (MySql.Data.MySqlClient.MySqlCommand mySqlCommand = new MySql.Data.MySqlClient.MySqlCommand(sql, mySqlConnection))
                {
                    try
                    {
                        mySqlConnection.Open();
                        // ExecuteScalar is used only to execute the script; the value it returns
                        // is ignored.
                        mySqlCommand.ExecuteScalar();
                    }
                    catch
                    {
                        //如果出错，就弹出框给与提示，只允许继续安装，但不影响文件的拷贝
                        MessageBox.Show("执行脚本 " + sqlScript.Name + " 出错，请拷贝 " + sqlScript.FullName + " 的sql代码到数据库去执行。", "执行sql脚本"
                             , MessageBoxButton.OK, MessageBoxImage.Error);
                        // Returns false after telling the user which script failed and its full
                        // path; returns true only when open and execute both succeed.
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 开启tomcat服务
        /// </summary>
        private void StartTomcatService()
        {
            // Starts the service only when it is fully Stopped; any other state, such as a pending
            // start, is left alone. Start is followed by a wait of up to 180 seconds, and a
            // timeout or a missing service is swallowed so the remaining steps still run.
            try
            {
                using (System.ServiceProcess.ServiceController serviceController = new System.ServiceProcess.ServiceController("Tomcat9_Elmefen"))
                {
                    if (serviceController.Status == System.ServiceProcess.ServiceControllerStatus.Stopped)
                    {
                        serviceController.Start();
                        serviceController.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Running, TimeSpan.FromSeconds(180));//等待tomcat服务的状态变为Running
                    }
                }
            }
            catch (Exception)
            {
                // 如果没有安装了tomcat，看也确实无法操作，所以如果是异常，就不管继续进行操作了
            }
        }

        /// <summary>
        /// 创建开始菜单快捷方式
        /// </summary>
        private void CreateStartMenuShortcut()
        {
            // Creates the "云智算" folder under the all-users Start Menu Programs folder and writes
            // shortcuts into it through the Windows Script Host COM objects. The server shortcut,
            // web shortcut, certificate shortcut and hardware-info shortcut are saved in that
            // order. Any failure stops the remaining shortcuts and is swallowed.
            try
            {
                string startMenuPath = @"C:\ProgramData\Microsoft\Windows\Start Menu\Programs";
                if (!Directory.Exists(startMenuPath + @"\云智算"))
                {
                    DirectoryInfo directoryInfo = new DirectoryInfo(startMenuPath + @"\云智算");
                    directoryInfo.Create();
                }
                //服务进行快捷方式
                IWshRuntimeLibrary.WshShell shell = new IWshRuntimeLibrary.WshShellClass();
                IWshRuntimeLibrary.IWshShortcut shortcut = null;

                // With a preloaded Tomcat, the shortcut runs startup.bat from its bin folder;
                // otherwise it opens the service's manager executable. Both variants share the bin
                // working directory set below.
                if (_installMessage.PreloadedTomcat)
                {
                    shortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(startMenuPath + @"\云智算\启动服务器.lnk");
                    shortcut.TargetPath = _installMessage.TomcatPath + @"\bin\startup.bat";
                }
                else
                {
                    shortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(startMenuPath + @"\云智算\云智算Tomcat服务器.lnk");
                    shortcut.TargetPath = _installMessage.TomcatPath + @"\bin\Tomcat9_Elmefenw.exe";
                }

                shortcut.WorkingDirectory = _installMessage.TomcatPath + @"\bin";
                shortcut.Save();
                //web图标快捷方式
                IWshRuntimeLibrary.IWshShortcut shortcut1 = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(startMenuPath + @"\云智算\云智算Web.lnk");
                // Points at the local web app on TomcatPort, using the loopback address.
                shortcut1.TargetPath = @"http://127.0.0.1:" + _installMessage.TomcatPort + @"\app\web";
                shortcut1.IconLocation = _installMessage.RootPath + @"\server\web\web.ico";
                shortcut1.Save();
                //证书管理快捷方式
                IWshRuntimeLibrary.IWshShortcut shortcut2 = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(startMenuPath + @"\云智算\证书管理.lnk");
                // Opens a fixed external web address for certificate management, with an icon
                // taken from the installed web app.
                shortcut2.TargetPath = @"http://sales.elmefen.com:8081/salesweb";
                shortcut2.IconLocation = _installMessage.RootPath + @"\server\app\web\certificate.ico";
                shortcut2.Save();
                //硬件信息快捷方式
                IWshRuntimeLibrary.IWshShortcut shortcut3 = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(startMenuPath + @"\云智算\获取服务器硬件信息.lnk");
                // Opens the hardware information page served by the local Tomcat.
                shortcut3.TargetPath = @"http://127.0.0.1:" + _installMessage.TomcatPort + @"\app\web\html\hardwareInfo\hardwareInfo.html";
                shortcut3.IconLocation = _installMessage.RootPath + @"\server\app\web\hardwareInfo.ico";
                shortcut3.Save();
            }
            catch (Exception)
            {
                // 如果没有安装了tomcat，看也确实无法操作，所以如果是异常，就不管继续进行操作了
            }
        }

        /// <summary>
        /// 将配置文件加载到缓存中
        /// </summary>
        private void SaveOldConfigFiles()
        {
            //保存数据文件的 license
            try
            {
                // The licence is read fully into memory because the server tree, including this
                // file, is deleted next. A missing file leaves licenceBytes null.
                if (File.Exists(_installMessage.RootPath + @"\server\bdasystem\WEB-INF\license\pelnetix.lic"))
                {
                    using (FileStream fileStream = new FileStream(_installMessage.RootPath + @"\server\bdasystem\WEB-INF\license\pelnetix.lic", System.IO.FileMode.Open, FileAccess.Read))
                    {
                        licenceBytes = new byte[fileStream.Length];
                        fileStream.Read(licenceBytes, 0, (int)fileStream.Length);
                    }
                }
                //先判断images文件夹在根目录是否存在，如果存在就删除
                if (Directory.Exists(_installMessage.RootPath + @"\images"))
                {
                    // The pattern repeats for every data folder: remove any leftover copy at
                    // RootPath, then move the live folder out of the tree to RootPath. DeleteDir
                    // only empties the folder, and Directory.Delete then removes it. That
                    // non-recursive delete throws if any entry survived, which reaches the outer
                    // catch and cancels the repair.
                    DeleteDir(_installMessage.RootPath + @"\images");
                    Directory.Delete(_installMessage.RootPath + @"\images");
                }
                //判断images文件是否存在
                if (Directory.Exists(_installMessage.RootPath + @"\server\bdasystem\WEB-INF\images"))
                {
                    // Directory.Move renames the folder rather than copying it, so the data is out
                    // of the server tree before DeleteOldServerFiles runs. CoverConfigFiles moves
                    // it back to the same place.
                    Directory.Move(_installMessage.RootPath + @"\server\bdasystem\WEB-INF\images", _installMessage.RootPath + @"\images");
                }
                //先判断reportResource文件夹在根目录是否存在，如果存在就删除
                if (Directory.Exists(_installMessage.RootPath + @"\reportResource"))
                {
                    DeleteDir(_installMessage.RootPath + @"\reportResource");
                    Directory.Delete(_installMessage.RootPath + @"\reportResource");
                }
                //判断reportResource文件是否存在
                if (Directory.Exists(_installMessage.RootPath + @"\server\Report\WEB-INF\resource"))
                {
                    // Report's WEB-INF\resource is parked under the different name reportResource
                    // at RootPath.
                    Directory.Move(_installMessage.RootPath + @"\server\Report\WEB-INF\resource", _installMessage.RootPath + @"\reportResource");
                }
                //先判断file文件夹在根目录是否存在，如果存在就删除
                if (Directory.Exists(_installMessage.RootPath + @"\file"))
                {
                    DeleteDir(_installMessage.RootPath + @"\file");
                    Directory.Delete(_installMessage.RootPath + @"\file");
                }
                if (Directory.Exists(_installMessage.RootPath + @"\server\Report\WEB-INF\file"))
                {
                    // Report's WEB-INF\file and bdasystem's WEB-INF\file both target
                    // RootPath\file. CoverConfigFiles moves RootPath\file back only to Report's
                    // WEB-INF.
                    Directory.Move(_installMessage.RootPath + @"\server\Report\WEB-INF\file", _installMessage.RootPath + @"\file");
                }
                if (Directory.Exists(_installMessage.RootPath + @"\server\bdasystem\WEB-INF\file"))
                {
                    try
                    {
                        // If Report's file folder was already moved, the destination exists and
                        // Directory.Move throws. This inner catch ignores that so the remaining
                        // folders and properties are still saved.
                        Directory.Move(_installMessage.RootPath + @"\server\bdasystem\WEB-INF\file", _installMessage.RootPath + @"\file");
                    }
                    catch
                    {
                    }
                }
                //先判断datasource_files文件夹在根目录是否存在，如果存在就删除
                if (Directory.Exists(_installMessage.RootPath + @"\datasource_files"))
                {
                    DeleteDir(_installMessage.RootPath + @"\datasource_files");
                    Directory.Delete(_installMessage.RootPath + @"\datasource_files");
                }
                //判断datasource_files文件夹是否存在
                if (Directory.Exists(_installMessage.RootPath + @"\server\DataSource\WEB-INF\datasource_files"))
                {
                    Directory.Move(_installMessage.RootPath + @"\server\DataSource\WEB-INF\datasource_files", _installMessage.RootPath + @"\datasource_files");
                }
                //先判断DataOrganize_files文件夹在根目录是否存在，如果存在就删除
                if (Directory.Exists(_installMessage.RootPath + @"\DataOrganize_files"))
                {
                    DeleteDir(_installMessage.RootPath + @"\DataOrganize_files");
                    Directory.Delete(_installMessage.RootPath + @"\DataOrganize_files");
                }
                //判断DataOrganize_files文件是否存在
                if (Directory.Exists(_installMessage.RootPath + @"\server\DataOrganize\WEB-INF\file"))
                {
                    // DataOrganize's WEB-INF\file is parked as DataOrganize_files so it does not
                    // collide with RootPath\file.
                    Directory.Move(_installMessage.RootPath + @"\server\DataOrganize\WEB-INF\file", _installMessage.RootPath + @"\DataOrganize_files");
                }

                //先判断fileDB文件夹在根目录是否存在，如果存在就删除
                if (Directory.Exists(_installMessage.RootPath + @"\fileDB"))
                {
                    DeleteDir(_installMessage.RootPath + @"\fileDB");
                    Directory.Delete(_installMessage.RootPath + @"\fileDB");
                }
                //判断fileDB文件是否存在
                if (Directory.Exists(_installMessage.RootPath + @"\server\fileDB"))
                {
                    // fileDB lives directly under server rather than in a module's WEB-INF.
                    Directory.Move(_installMessage.RootPath + @"\server\fileDB", _installMessage.RootPath + @"\fileDB");
                }


                try
                {
                    // Each properties text is taken from the installed file when it can be read.
                    // Otherwise the embedded default is decoded with Encoding.Default (the system
                    // ANSI code page on .NET Framework), and its {port} placeholder is replaced
                    // with TomcatPort.
                    bdasystemProperties = CommonUtil.ReadTxtContent(_installMessage.RootPath + @"\server\bdasystem\WEB-INF\bdasystem.properties");
                }
                catch
                {
                    //用默认的bdasystem.properties文件
                    byte[] bytes = Properties.Resources.bdasystem;
                    bdasystemProperties = Encoding.Default.GetString(bytes).Replace("{port}", _installMessage.TomcatPort);
                }
                try
                {
                    businessModelProperties = CommonUtil.ReadTxtContent(_installMessage.RootPath + @"\server\BusinessModel\WEB-INF\BusinessModel.properties");
                }
                catch
                {
                    //用默认的BusinessModel.properties文件
                    byte[] bytes = Properties.Resources.BusinessModel;
                    businessModelProperties = Encoding.Default.GetString(bytes).Replace("{port}", _installMessage.TomcatPort);
                }
                try
                {
                    datasourceProperties = CommonUtil.ReadTxtContent(_installMessage.RootPath + @"\server\DataSource\WEB-INF\DataSource.properties");
                }
                catch
                {
                    //用默认的DataSource.properties文件
                    byte[] bytes = Properties.Resources.DataSource;
                    datasourceProperties = Encoding.Default.GetString(bytes).Replace("{port}", _installMessage.TomcatPort);
                }
                try
                {
                    dataOrganizeProperties = CommonUtil.ReadTxtContent(_installMessage.RootPath + @"\server\DataOrganize\WEB-INF\DataOrganize.properties");
                }
                catch
                {
                    //用默认的DataOrganize.properties文件
                    byte[] bytes = Properties.Resources.DataOrganize;
                    dataOrganizeProperties = Encoding.Default.GetString(bytes).Replace("{port}", _installMessage.TomcatPort);
                }
                try
                {
                    reportProperties = CommonUtil.ReadTxtContent(_installMessage.RootPath + @"\server\Report\WEB-INF\Report.properties");
                }
                catch
                {
                    //用默认的Report.properties文件
                    byte[] bytes = Properties.Resources.Report;
                    reportProperties = Encoding.Default.GetString(bytes).Replace("{port}", _installMessage.TomcatPort);
                }

                try
                {
                    // Only the bdasystem copy of Mybatis.properties is read; CoverConfigFiles
                    // writes this one text to every module in modulesList.
                    mybatisProperties = CommonUtil.ReadTxtContent(_installMessage.RootPath + @"\server\bdasystem\WEB-INF\Mybatis.properties");
                }
                catch
                {
                    //用默认的Mybatis.properties内容
                    mybatisProperties = MYBATIS_PROPERTIES.Replace("{domain}", _installMessage.DatabaseDomain).Replace("{port}", _installMessage.DatabasePort).Replace("{username}", _installMessage.DatabaseUserName).Replace("{password}", _installMessage.DatabasePassword);
                }
            }
            catch (Exception ex)
            {
                // Cancelling here makes DoWork return before DeleteOldServerFiles, so the server
                // tree is not deleted after its data could not be fully saved. The error box is
                // shown directly from the worker thread.
                backgroundWorker.CancelAsync();
                MessageBox.Show(ex.Message, "安装失败", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
        }

        /// <summary>
        /// 删除旧的服务器文件
        /// </summary>
        private void DeleteOldServerFiles()
        {
            // Empties the server folder, retrying while entries remain for as long as the user
            // chooses to retry. result acts as a three-state flag: null means try again, false
            // means the folder is empty, and true means the user gave up.
            DirectoryInfo directoryInfoServer = new DirectoryInfo(_installMessage.RootPath + @"\server");
            if (directoryInfoServer.Exists)
            {
                bool? result = false;
                do
                {
                    DeleteDir(_installMessage.RootPath + @"\server");
                    // DeleteDir keeps the server folder itself, so any entry still listed is a
                    // file or folder that could not be deleted, typically because it is in use.
                    if (directoryInfoServer.Exists && directoryInfoServer.GetFileSystemInfos().Length > 0)
                    {
                        // ShowRetryDialog blocks this worker thread until the user answers. True
                        // (retry) leads to another deletion pass.
                        if (ShowRetryDialog(AppVars.gProductName + @"服务器被占用，无法覆盖。", "拷贝" + AppVars.gProductName + "服务器文件"))
                        {
                            result = null;
                        }
                        else
                            result = true;
                    }
                    else
                    {
                        result = false;
                    }
                } while (!result.HasValue);
                // Because == binds tighter than ??, this reads result ?? true. result is never
                // null after the loop, so this cancels exactly when the user declined to retry.
                if (result ?? false == false)
                {
                    backgroundWorker.CancelAsync();
                    return;
                }
            }
        }

        /// <summary>
        /// 拷贝客户端安装文件
        /// </summary>
        private void CopyClientInstallerFiles()
        {
            // The client zip is expected to unpack into a folder named after AppVars.gClientName
            // under server\app\client. Its setup.exe.config is pointed at this server, the folder
            // is zipped again, and the unpacked copy is removed.
            try
            {
                FileInfo clientZipFileInfo = new FileInfo(AppDomain.CurrentDomain.BaseDirectory + AppVars.gClientName + ".zip");
                if (clientZipFileInfo.Exists)
                {
                    //客户端安装文件基本目录
                    DirectoryInfo clientDirectoryInfo = new DirectoryInfo(_installMessage.RootPath + @"\server\app\client");
                    // CopyDirectory would also create this folder; creating it here keeps the path
                    // ready for the config edits below.
                    if (!clientDirectoryInfo.Exists)
                    {
                        clientDirectoryInfo.Create();
                    }
                    // CopyDirectory deletes the copied zip after extracting it. That matters
                    // below, because ZipFile.CreateFromDirectory throws if the target zip already
                    // exists.
                    CopyDirectory(new FileMessage()
                    {
                        FileName = AppVars.gClientName + ".zip",
                        Content = clientZipFileInfo,
                        NeedUnzip = true
                    }, clientDirectoryInfo);
                    //修改配置文件
                    try
                    {
                        // Maps the unpacked client's setup.exe.config and sets four appSettings. A
                        // missing key makes the indexer return null and throws, and this catch
                        // swallows it, leaving the config as shipped.
                        System.Configuration.ExeConfigurationFileMap fileMap = new System.Configuration.ExeConfigurationFileMap();
                        fileMap.ExeConfigFilename = clientDirectoryInfo.FullName + "\\" + AppVars.gClientName + @"\setup.exe.config";
                        var configuration = System.Configuration.ConfigurationManager.OpenMappedExeConfiguration(fileMap, System.Configuration.ConfigurationUserLevel.None);
                        // ServerProtocol, ServerIP and ServerPort come from the Tomcat settings,
                        // so the repackaged client connects to this server; ServerType is set to
                        // "1".
                        configuration.AppSettings.Settings["ServerProtocol"].Value = _installMessage.TomcatProtocol;
                        configuration.AppSettings.Settings["ServerIP"].Value = _installMessage.TomcatDomain;
                        configuration.AppSettings.Settings["ServerPort"].Value = _installMessage.TomcatPort;
                        configuration.AppSettings.Settings["ServerType"].Value = "1";//表明是新的安装称程序
                        configuration.Save();
                    }
                    catch
                    {
                    }
                    try
                    {
                        // Passing true for includeBaseDirectory stores the gClientName folder
                        // itself inside the archive, so unpacking reproduces the same folder.
                        // Failures here are swallowed and leave the unpacked folder in place.
                        System.IO.Compression.ZipFile.CreateFromDirectory(clientDirectoryInfo.FullName + "\\" + AppVars.gClientName, clientDirectoryInfo.FullName + "\\" + AppVars.gClientName + ".zip", System.IO.Compression.CompressionLevel.Optimal, true);
                        DeleteDir(clientDirectoryInfo.FullName + "\\" + AppVars.gClientName);
                        Directory.Delete(clientDirectoryInfo.FullName + "\\" + AppVars.gClientName);
                    }
                    catch
                    {
                    }
                    // Both prerequisite zips are copied as they are, without extraction.
                    // FileInfo.CopyTo throws if either is missing, which reaches the outer catch
                    // and cancels the repair.
                    CopyDirectory(new FileMessage()
                    {
                        FileName = "Internet Explorer.zip",
                        Content = new FileInfo(AppDomain.CurrentDomain.BaseDirectory + "Internet Explorer.zip"),
                        NeedUnzip = false
                    }, clientDirectoryInfo);
                    CopyDirectory(new FileMessage()
                    {
                        FileName = "DotNetFramework.zip",
                        Content = new FileInfo(AppDomain.CurrentDomain.BaseDirectory + "DotNetFramework.zip"),
                        NeedUnzip = false
                    }, clientDirectoryInfo);
                }
                else
                {
                    // A missing client zip cancels before the database scripts, shortcuts and
                    // registry update run.
                    backgroundWorker.CancelAsync();
                    MessageBox.Show("找不到" + AppVars.gClientName + ".zip文件。"
                           , "安装服务器", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
            }
            catch (Exception ex)
            {
                // Any other failure in this step also cancels the repair and shows the exception
                // message.
                backgroundWorker.CancelAsync();
                MessageBox.Show(ex.Message
                                    , "安装服务器", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
        }

        /// <summary>
        /// 拷贝服务器文件
        /// </summary>
        private void CopyServerFiles()
        {
            // Extracts the bundled server zip into RootPath\server and then writes the uninstaller
            // and its config from embedded resources. Each resource goes through whichever branch
            // of CopyDirectory matches its type.
            try
            {
                FileInfo serverZipFileInfo = new FileInfo(AppDomain.CurrentDomain.BaseDirectory + "Server Components.zip");
                if (serverZipFileInfo.Exists)
                {
                    CopyDirectory(new FileMessage()
                    {
                        FileName = "Server Components.zip",
                        Content = serverZipFileInfo,
                        NeedUnzip = true
                    }, new DirectoryInfo(_installMessage.RootPath + @"\server"));
                    CopyDirectory(new FileMessage()
                    {
                        FileName = "uninst.exe",
                        Content = Properties.Resources.uninst
                    }, new DirectoryInfo(_installMessage.RootPath + @"\server"));
                    CopyDirectory(new FileMessage()
                    {
                        FileName = "uninst.exe.config",
                        Content = Properties.Resources.uninst_exe
                    }, new DirectoryInfo(_installMessage.RootPath + @"\server"));
                }
                else
                {
                    // Without the server zip the tree stays empty, so the repair is cancelled
                    // before configuration is written back.
                    backgroundWorker.CancelAsync();
                    MessageBox.Show("找不到Server Components.zip文件。"
                           , "安装服务器", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
            }
            catch (Exception ex)
            {
                backgroundWorker.CancelAsync();
                MessageBox.Show(ex.Message
                                    , "安装服务器", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
        }

        /// <summary>
        /// 覆盖配置文件
        /// </summary>
        private void CoverConfigFiles()
        {
            // Undoes what SaveOldConfigFiles moved out, then rewrites the properties files in the
            // fresh tree. The licence is written with FileMode.Create, which replaces any licence
            // shipped in the package.
            try
            {
                if (licenceBytes != null)
                {
                    using (FileStream fsLicense = new FileStream(_installMessage.RootPath + @"\server\bdasystem\WEB-INF\license\pelnetix.lic", System.IO.FileMode.Create))
                    {
                        fsLicense.Write(licenceBytes, 0, licenceBytes.Length);
                        fsLicense.Flush();
                    }
                }
                //先判断file文件夹在根目录是否存在，如果存在就拷贝
                if (Directory.Exists(_installMessage.RootPath + @"\server\Report\WEB-INF\file"))
                {
                    // For each saved folder, whatever the new package placed at that location is
                    // removed first, then the copy parked at RootPath is moved back in. User data
                    // therefore replaces packaged content rather than merging with it.
                    DeleteDir(_installMessage.RootPath + @"\server\Report\WEB-INF\file");
                    Directory.Delete(_installMessage.RootPath + @"\server\Report\WEB-INF\file");
                }
                if (Directory.Exists(_installMessage.RootPath + @"\file"))
                {
                    Directory.Move(_installMessage.RootPath + @"\file", _installMessage.RootPath + @"\server\Report\WEB-INF\file");
                }
                //先判断images文件夹在根目录是否存在，如果存在就拷贝
                if (Directory.Exists(_installMessage.RootPath + @"\server\bdasystem\WEB-INF\images"))
                {
                    DeleteDir(_installMessage.RootPath + @"\server\bdasystem\WEB-INF\images");
                    Directory.Delete(_installMessage.RootPath + @"\server\bdasystem\WEB-INF\images");
                }
                if (Directory.Exists(_installMessage.RootPath + @"\images"))
                {
                    Directory.Move(_installMessage.RootPath + @"\images", _installMessage.RootPath + @"\server\bdasystem\WEB-INF\images");
                }
                //先判断reportResource文件夹在根目录是否存在，如果存在就拷贝
                if (Directory.Exists(_installMessage.RootPath + @"\server\Report\WEB-INF\resource"))
                {
                    DeleteDir(_installMessage.RootPath + @"\server\Report\WEB-INF\resource");
                    Directory.Delete(_installMessage.RootPath + @"\server\Report\WEB-INF\resource");
                }
                if (Directory.Exists(_installMessage.RootPath + @"\reportResource"))
                {
                    // reportResource returns under its original name, resource, in Report's
                    // WEB-INF.
                    Directory.Move(_installMessage.RootPath + @"\reportResource", _installMessage.RootPath + @"\server\Report\WEB-INF\resource");
                }
                //先判断datasource_files文件夹在根目录是否存在，如果存在就拷贝
                if (Directory.Exists(_installMessage.RootPath + @"\server\DataSource\WEB-INF\datasource_files"))
                {
                    DeleteDir(_installMessage.RootPath + @"\server\DataSource\WEB-INF\datasource_files");
                    Directory.Delete(_installMessage.RootPath + @"\server\DataSource\WEB-INF\datasource_files");
                }
                if (Directory.Exists(_installMessage.RootPath + @"\datasource_files"))
                {
                    Directory.Move(_installMessage.RootPath + @"\datasource_files", _installMessage.RootPath + @"\server\DataSource\WEB-INF\datasource_files");
                }
                //先判断DataOrganize_files文件夹在根目录是否存在，如果存在就拷贝
                if (Directory.Exists(_installMessage.RootPath + @"\server\DataOrganize\WEB-INF\file"))
                {
                    DeleteDir(_installMessage.RootPath + @"\server\DataOrganize\WEB-INF\file");
                    Directory.Delete(_installMessage.RootPath + @"\server\DataOrganize\WEB-INF\file");
                }
                if (Directory.Exists(_installMessage.RootPath + @"\DataOrganize_files"))
                {
                    // DataOrganize_files goes back as DataOrganize's WEB-INF\file.
                    Directory.Move(_installMessage.RootPath + @"\DataOrganize_files", _installMessage.RootPath + @"\server\DataOrganize\WEB-INF\file");
                }

                //先判断fileDB文件夹在根目录是否存在，如果存在就拷贝
                if (Directory.Exists(_installMessage.RootPath + @"\server\fileDB"))
                {
                    DeleteDir(_installMessage.RootPath + @"\server\fileDB");
                    Directory.Delete(_installMessage.RootPath + @"\server\fileDB");
                }
                if (Directory.Exists(_installMessage.RootPath + @"\fileDB"))
                {
                    Directory.Move(_installMessage.RootPath + @"\fileDB", _installMessage.RootPath + @"\server\fileDB");
                }

                //Mybatis.properties
                foreach (var module in modulesList)
                {
                    // File.Delete does nothing for a missing file but throws
                    // DirectoryNotFoundException when the module's WEB-INF folder does not exist,
                    // which cancels the repair. The bufferSize argument to File.Create only sets
                    // buffering, not file length.
                    File.Delete(_installMessage.RootPath + @"\server\" + module + @"\WEB-INF\Mybatis.properties");
                    using (FileStream fsMybatis = File.Create(_installMessage.RootPath + @"\server\" + module + @"\WEB-INF\Mybatis.properties", mybatisProperties.Length))
                    {
                        byte[] byteMybatis = Encoding.Default.GetBytes(mybatisProperties);
                        fsMybatis.Write(byteMybatis, 0, byteMybatis.Length);
                        fsMybatis.Flush();
                    }
                }
                //bdasystem.properties
                File.Delete(_installMessage.RootPath + @"\server\bdasystem\WEB-INF\bdasystem.properties");
                // For each module properties file: every key in the embedded default that the
                // saved text lacks is appended as a key = value line, and existing values are
                // never changed. For example, saved a=1 and default a=2, b=3 give the saved text
                // plus "b = 3", with a staying 1.
                using (FileStream fsBdasystem = File.Create(_installMessage.RootPath + @"\server\bdasystem\WEB-INF\bdasystem.properties", bdasystemProperties.Length))
                {
                    //先进行比较，看是否有添加配置项。如果有，则添加
                    var dicFromExe = CommonUtil.GetPropertiesFrom(Encoding.Default.GetString(Properties.Resources.bdasystem).Replace("{port}", _installMessage.TomcatPort));
                    // The default is parsed after the same {port} substitution used in
                    // SaveOldConfigFiles, so an appended key that mentions the port carries this
                    // installation's TomcatPort.
                    var dicFromOld = CommonUtil.GetPropertiesFrom(bdasystemProperties);
                    StringBuilder contentBuilder = new StringBuilder(bdasystemProperties);
                    foreach (string key in dicFromExe.Keys)
                    {
                        if (!dicFromOld.ContainsKey(key))
                        {
                            contentBuilder.AppendLine(key + " = " + dicFromExe[key]);
                        }
                    }
                    // A length difference means at least one line was appended; otherwise the text
                    // is kept as it was.
                    if (!(contentBuilder.Length == bdasystemProperties.Length))
                    {
                        bdasystemProperties = contentBuilder.ToString();
                    }
                    //替换版本号
                    bdasystemProperties = Regex.Replace(bdasystemProperties, @"(?<=version = )\d+(.\d+){3}", Assembly.GetExecutingAssembly().GetName().Version.ToString(), RegexOptions.IgnoreCase);
                    var byteBdasystem = Encoding.Default.GetBytes(bdasystemProperties);
                    fsBdasystem.Write(byteBdasystem, 0, byteBdasystem.Length);
                    fsBdasystem.Flush();
                }
                //BusinessModel.properties
                File.Delete(_installMessage.RootPath + @"\server\BusinessModel\WEB-INF\BusinessModel.properties");
                // Same merge as bdasystem, without the version rewrite.
                using (FileStream fsBusinessModel = File.Create(_installMessage.RootPath + @"\server\BusinessModel\WEB-INF\BusinessModel.properties", businessModelProperties.Length))
                {
                    //先进行比较，看是否有添加配置项。如果有，则添加
                    var dicFromExe = CommonUtil.GetPropertiesFrom(Encoding.Default.GetString(Properties.Resources.BusinessModel).Replace("{port}", _installMessage.TomcatPort));
                    var dicFromOld = CommonUtil.GetPropertiesFrom(businessModelProperties);
                    StringBuilder contentBuilder = new StringBuilder(businessModelProperties);
                    foreach (string key in dicFromExe.Keys)
                    {
                        if (!dicFromOld.ContainsKey(key))
                        {
                            contentBuilder.AppendLine(key + " = " + dicFromExe[key]);
                        }
                    }
                    if (!(contentBuilder.Length == businessModelProperties.Length))
                    {
                        businessModelProperties = contentBuilder.ToString();
                    }
                    var byteBusinessModel = Encoding.Default.GetBytes(businessModelProperties);
                    fsBusinessModel.Write(byteBusinessModel, 0, byteBusinessModel.Length);
                    fsBusinessModel.Flush();
                }
                //DataSource.properties
                File.Delete(_installMessage.RootPath + @"\server\DataSource\WEB-INF\DataSource.properties");
                // Same merge for DataSource.properties.
                using (FileStream fsDataSource = File.Create(_installMessage.RootPath + @"\server\DataSource\WEB-INF\DataSource.properties", datasourceProperties.Length))
                {
                    //先进行比较，看是否有添加配置项。如果有，则添加
                    var dicFromExe = CommonUtil.GetPropertiesFrom(Encoding.Default.GetString(Properties.Resources.DataSource).Replace("{port}", _installMessage.TomcatPort));
                    var dicFromOld = CommonUtil.GetPropertiesFrom(datasourceProperties);
                    StringBuilder contentBuilder = new StringBuilder(datasourceProperties);
                    foreach (string key in dicFromExe.Keys)
                    {
                        if (!dicFromOld.ContainsKey(key))
                        {
                            contentBuilder.AppendLine(key + " = " + dicFromExe[key]);
                        }
                    }
                    if (!(contentBuilder.Length == datasourceProperties.Length))
                    {
                        datasourceProperties = contentBuilder.ToString();
                    }
                    var byteDataSource = Encoding.Default.GetBytes(datasourceProperties);
                    fsDataSource.Write(byteDataSource, 0, byteDataSource.Length);
                    fsDataSource.Flush();
                }//DataOrganize.properties
                // Same delete-then-rewrite for DataOrganize.properties.
                File.Delete(_installMessage.RootPath + @"\server\DataOrganize\WEB-INF\DataOrganize.properties");
                using (FileStream fsDataOrganize = File.Create(_installMessage.RootPath + @"\server\DataOrganize\WEB-INF\DataOrganize.properties", dataOrganizeProperties.Length))
                {
                    //先进行比较，看是否有添加配置项。如果有，则添加
                    var dicFromExe = CommonUtil.GetPropertiesFrom(Encoding.Default.GetString(Properties.Resources.DataOrganize).Replace("{port}", _installMessage.TomcatPort));
                    var dicFromOld = CommonUtil.GetPropertiesFrom(dataOrganizeProperties);
                    StringBuilder contentBuilder = new StringBuilder(dataOrganizeProperties);
                    foreach (string key in dicFromExe.Keys)
                    {
                        if (!dicFromOld.ContainsKey(key))
                        {
                            contentBuilder.AppendLine(key + " = " + dicFromExe[key]);
                        }
                    }
                    if (!(contentBuilder.Length == dataOrganizeProperties.Length))
                    {
                        dataOrganizeProperties = contentBuilder.ToString();
                    }
                    var byteDataOrganize = Encoding.Default.GetBytes(dataOrganizeProperties);
                    fsDataOrganize.Write(byteDataOrganize, 0, byteDataOrganize.Length);
                    fsDataOrganize.Flush();
                }
                //Report.properties
                File.Delete(_installMessage.RootPath + @"\server\Report\WEB-INF\Report.properties");
                // Same merge for Report.properties. All five files are encoded with
                // Encoding.Default, matching how the defaults were decoded.
                using (FileStream fsReport = File.Create(_installMessage.RootPath + @"\server\Report\WEB-INF\Report.properties", reportProperties.Length))
                {
                    //先进行比较，看是否有添加配置项。如果有，则添加
                    var dicFromExe = CommonUtil.GetPropertiesFrom(Encoding.Default.GetString(Properties.Resources.Report).Replace("{port}", _installMessage.TomcatPort));
                    var dicFromOld = CommonUtil.GetPropertiesFrom(reportProperties);
                    StringBuilder contentBuilder = new StringBuilder(reportProperties);
                    foreach (string key in dicFromExe.Keys)
                    {
                        if (!dicFromOld.ContainsKey(key))
                        {
                            contentBuilder.AppendLine(key + " = " + dicFromExe[key]);
                        }
                    }
                    if (!(contentBuilder.Length == reportProperties.Length))
                    {
                        reportProperties = contentBuilder.ToString();
                    }
                    var byteReport = Encoding.Default.GetBytes(reportProperties);
                    fsReport.Write(byteReport, 0, byteReport.Length);
                    fsReport.Flush();
                }
            }
            catch (Exception ex)
            {
                // A failure part-way through leaves the restored folders and files written so far
                // in place, and the cancel is seen after StartTomcatService.
                backgroundWorker.CancelAsync();
                MessageBox.Show(ex.Message
                                    , "安装服务器", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
        }

        /// <summary>
        /// 修改注册表
        /// </summary>
        private void AddRegedit()
        {
            // Records this program's version as DisplayVersion. The next run of UpdateDatabase
            // reads it as the installed version when choosing scripts.
            try
            {
                using (Microsoft.Win32.RegistryKey regeditKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall", true))
                {
                    using (Microsoft.Win32.RegistryKey regeditSubKey = regeditKey.CreateSubKey("Elmefen Server"))
                    {
                        regeditSubKey.SetValue("DisplayVersion", Assembly.GetExecutingAssembly().GetName().Version.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                // A registry failure cancels, so the completion message and the finish page are
                // not shown.
                backgroundWorker.CancelAsync();
                MessageBox.Show(ex.Message
                                   , "安装失败", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
        }

        /// <summary>
        /// 递归删除文件夹目录及文件
        /// </summary>
        public void DeleteDir(string srcPath)
        {
            // Empties srcPath but keeps the folder itself, deleting each child recursively. Errors
            // on single entries are swallowed, so callers that need the folder gone call
            // Directory.Delete afterwards, and that call fails if anything survived.
            // GetFileSystemInfos throws when srcPath does not exist, so callers check first.
            DirectoryInfo dir = new DirectoryInfo(srcPath);
            //获取当前文件夹下的全部文件和文件夹
            FileSystemInfo[] fileinfo = dir.GetFileSystemInfos();
            foreach (FileSystemInfo i in fileinfo)
            {
                try
                {
                    if (i is DirectoryInfo)     //判断是否为文件夹
                    {
                        DirectoryInfo subdir = new DirectoryInfo(i.FullName);
                        subdir.Delete(true);          //删除子目录和文件
                    }
                    else
                    {
                        File.Delete(i.FullName);      //删除指定文件
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// 显示重试窗口
        /// </summary>
        /// <param name="tipContent"></param>
        /// <param name="tipTitle"></param>
        /// <returns></returns>
        private bool ShowRetryDialog(string tipContent, string tipTitle)
        {
            // Must be called from the worker thread. The dialog is queued to the UI thread, and
            // this thread polls the captured result once a second until the dialog closes. Called
            // on the UI thread, the loop would block the dispatcher so the dialog could never run.
            // Only an explicit true from ShowDialog counts as retry; closing or cancelling gives
            // false.
            bool? result = null;
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                RetryDialog dialog = new RetryDialog
                {
                    Owner = System.Windows.Application.Current.MainWindow,
                    TipContent = tipContent,
                    TipTitle = tipTitle
                };
                var flag = dialog.ShowDialog();
                result = flag == true;
            }));
            while (!result.HasValue)
            {
                Thread.Sleep(1000);
            }
            return result.Value;
        }

        /// <summary>
        /// 拷贝目录或者文件到目标目录
        /// </summary>
        /// <param name="fileMessage">源文件信息</param>
        /// <param name="destFolder">目标路径</param>
        private void CopyDirectory(FileMessage fileMessage, DirectoryInfo destFolder)
        {
            //创建主路径
            if (!destFolder.Exists)
            {
                // destFolder + "\\" relies on DirectoryInfo.ToString returning the path it was
                // created with. Content may be a FileInfo (copied, overwriting), a string (encoded
                // with Encoding.Default) or a byte array (written as is); any other type writes
                // nothing.
                destFolder.Create();
            }
            string fileName = fileMessage.FileName;
            if (fileMessage.Content is FileInfo)
            {
                (fileMessage.Content as FileInfo).CopyTo(destFolder + "\\" + fileName, true);
            }
            else if (fileMessage.Content is string)
            {
                using (FileStream fsPage = File.Create(destFolder + "\\" + fileName))
                {
                    var contentByte = Encoding.Default.GetBytes(fileMessage.Content as string);
                    fsPage.Write(contentByte, 0, contentByte.Length);
                    fsPage.Flush();
                    fsPage.Close();
                }
            }
            else if (fileMessage.Content is byte[])
            {
                using (FileStream fsPage = File.Create(destFolder + "\\" + fileName))
                {
                    fsPage.Write(fileMessage.Content as byte[], 0, (fileMessage.Content as byte[]).Length);
                    fsPage.Flush();
                    fsPage.Close();
                }
            }
            if (fileMessage.NeedUnzip)
            {
                // Every ".zip" in the name is removed to find the folder the archive is expected
                // to produce; for example, "Server Components.zip" gives "Server Components". An
                // existing folder of that name is emptied but kept.
                var folder = fileName.Replace(".zip", "");
                if (Directory.Exists(destFolder + "\\" + folder))
                {
                    DeleteDir(destFolder + "\\" + folder);
                }
                var path = destFolder + "\\" + fileName;
                var toPath = destFolder + "";
                try
                {
                    // The archive is extracted into destFolder itself, not into a subfolder.
                    // Extraction failures, such as an entry colliding with an existing file, are
                    // swallowed so the process goes on.
                    System.IO.Compression.ZipFile.ExtractToDirectory(path, toPath);
                }
                catch (Exception)
                {
                    //解压文件存在失败的可能性，先不用管，不能将整个过程中断
                }
                // The copied zip is always deleted after the extraction attempt, whether or not it
                // succeeded.
                File.Delete(path);
            }
        }

        #region 绑定各种事件

        /// <summary>
        /// 页面返回
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void wizardPage_Return(object sender, ReturnEventArgs<WizardResult> e)
        {
            // Ends this page function with the finish page's result, passing it on to whoever
            // navigated here.
            this.OnReturn(e);
        }

        /// <summary>
        /// 处理dll找不到的问题
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // Looks for the requested assembly among this program's embedded resources, named by
            // the namespace prefix, the simple assembly name and ".dll". For example, a request
            // for "MySql.Data, Version=…" looks for the prefix plus "MySql.Data.dll". Returning
            // null when no such resource exists lets normal load failure proceed.
            String resourceName = "VelsaZo." + new AssemblyName(args.Name).Name + ".dll";
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                    return null;
                Byte[] assemblyData = new Byte[stream.Length];
                stream.Read(assemblyData, 0, assemblyData.Length);
                // Loads the assembly from the bytes read out of the resource stream rather than
                // from a file path.
                return Assembly.Load(assemblyData);
            }
        }

        #endregion
    }
}
