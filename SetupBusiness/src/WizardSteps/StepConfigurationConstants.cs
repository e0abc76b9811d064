/*
 * Holds string constants shared by the setup wizard steps; many values simply repeat the
 * constant's own name, the proxy ones share one prefix, and the last three give default SQL Server
 * connection settings.
 */
namespace SetupBusiness.WizardSteps
{
    public static class StepConfigurationConstants
    {
       
        public const string ProceedToInstall = "ProceedToInstall";
        public const string SqlDataFolder = "SqlDataFolder";
        public const string SqlInstallForder = "SqlInstallForder";
        public const string SqlProductName = "SQL Express";
        public const string SqlServerConnectionSuccessfull = "SqlServerConnectionSuccessfull";
        public const string SelectedErpInstance = "SelectedErpInstance";
        public const string SelectedSqlServer = "SelectedSqlServer";
        public const string SelectedSqlServerUserName = "SelectedSqlServerUserName";
        public const string SelectedSqlServerUserPassword = "SelectedSqlServerUserPassword";
        /// <summary>
        /// The four proxy constants below reuse this value as a prefix, adding an underscore and
        /// the setting name.
        /// </summary>
        public const string ProxyConfig = "proxyConfig";
        public const string ProxyConfigServer = "proxyConfig_Server";
        public const string ProxyConfigPort = "proxyConfig_Port";
        public const string ProxyConfigUser = "proxyConfig_User";
        public const string ProxyConfigDomain = "proxyConfig_Domain";
        public const string ProxyConfigPassword= "proxyConfig_Password";
        /// <summary>
        /// The leading dot is SQL Server shorthand for the local machine, so this names an instance
        /// on the computer running setup.
        /// </summary>
        public const string DefaultSqlServerName = @".\PRIEXPRESS100";
        public const string DefaultSqlUserName = @"sa";
        public const string DefaultSqlUserPassword = @"<SQL_PASSWORD>";
    }
}
