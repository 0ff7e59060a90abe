namespace VelsaZo
{
    /// <summary>
    /// A container for application strings.
    /// </summary>
    internal static class AppConstants
    {
        /// <summary>
        /// Service name of MySql
        /// </summary>
        public const string MYSQL_SERVICENAME = "MySQL56_Elmefen";

        /// <summary>
        /// Service name of Tomcat
        /// </summary>
        public const string TOMCAT_SERVICENAME = "Tomcat9_Elmefen";
    }
}
