/*
 * Carries the choices the install or update wizard collects: the install root, whether the JDK and
 * MySQL are to be installed or are already present, database address, port and credentials, and
 * the Tomcat location, protocol, domain and ports. Each launcher creates one instance and hands it
 * to its first page. The update launcher first overwrites several fields with values stored in the
 * registry. The defaults describe a first install: type First, the same default folder for every
 * path, and ports 8080, 8005 and 8443.
 */
namespace VelsaZo
{
    public class InstallMessage
    {
        /// <summary>
        /// Starts as First; UpdateWizardLauncher switches it to Update after loading the stored
        /// values.
        /// </summary>
        private InstallerTypeEnum installerType= InstallerTypeEnum.First;

        private string rootPath = @"C:\elmefen";

        public string RootPath
        {
            get { return rootPath; }
            set { rootPath = value; }
        }
        

        private bool installJDK = false;

        public bool InstallJDK
        {
            get { return installJDK; }
            set { installJDK = value; }
        }

        private bool installMySql = false;

        public bool InstallMySql
        {
            get { return installMySql; }
            set { installMySql = value; }
        }

        private bool preloadedMySql = false;

        public bool PreloadedMySql
        {
            get { return preloadedMySql; }
            set { preloadedMySql = value; }
        }

        private string mySqlPath = @"C:\elmefen";

        public string MySqlPath
        {
            get { return mySqlPath; }
            set { mySqlPath = value; }
        }

        private bool needInitDatabase = true;

        public bool NeedInitDatabase
        {
            get { return needInitDatabase; }
            set { needInitDatabase = value; }
        }
        
        /// <summary>
        /// The database fields have no initializer and start as null, unlike the Tomcat domain and
        /// outside port, which start as empty strings.
        /// </summary>
        private string databaseDomain;

        public string DatabaseDomain
        {
            get { return databaseDomain; }
            set { databaseDomain = value; }
        }

        /// <summary>
        /// Held as text, not as a number. The update path fills in "3306" when the registry holds
        /// no MySQLPort value.
        /// </summary>
        private string databasePort;

        public string DatabasePort
        {
            get { return databasePort; }
            set { databasePort = value; }
        }

        /// <summary>
        /// Holds the unencrypted root password. On update it is the decrypted registry value, or an
        /// empty string when nothing is stored.
        /// </summary>
        private string databaseRootPassword;

        public string DatabaseRootPassword
        {
            get { return databaseRootPassword; }
            set { databaseRootPassword = value; }
        }

        private string databaseUserName;

        public string DatabaseUserName
        {
            get { return databaseUserName; }
            set { databaseUserName = value; }
        }

        private string databasePassword;

        public string DatabasePassword
        {
            get { return databasePassword; }
            set { databasePassword = value; }
        }
        
        private bool preloadedTomcat = false;

        public bool PreloadedTomcat
        {
            get { return preloadedTomcat; }
            set { preloadedTomcat = value; }
        }

        private string tomcatPath = @"C:\elmefen";

        public string TomcatPath
        {
            get { return tomcatPath; }
            set { tomcatPath = value; }
        }

        private string tomcatProtocol = "http://";

        public string TomcatProtocol
        {
            get { return tomcatProtocol; }
            set { tomcatProtocol = value; }
        }

        private string tomcatDomain = "";

        public string TomcatDomain
        {
            get { return tomcatDomain; }
            set { tomcatDomain = value; }
        }

        private string tomcatOutsidePort = "";

        public string TomcatOutsidePort
        {
            get { return tomcatOutsidePort; }
            set { tomcatOutsidePort = value; }
        }

        /// <summary>
        /// CreateStartMenuShortcut builds the local web shortcut targets from this port. On update
        /// the port is replaced by the registry value, which is null when that value is missing.
        /// </summary>
        private string tomcatPort = "8080";

        public string TomcatPort
        {
            get { return tomcatPort; }
            set { tomcatPort = value; }
        }

        private string tomcatShutdownPort = "8005";

        public string TomcatShutdownPort
        {
            get { return tomcatShutdownPort; }
            set { tomcatShutdownPort = value; }
        }

        private string tomcatRedirectPort = "8443";

        public string TomcatRedirectPort
        {
            get { return tomcatRedirectPort; }
            set { tomcatRedirectPort = value; }
        }

        public InstallerTypeEnum InstallerType
        {
            get { return installerType; }
            set { installerType = value; }
        }


    }
}
