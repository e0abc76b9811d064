/*
 * Finds earlier installations of the ERP product by reading local-machine registry paths, and
 * after a fresh server install it writes the connection configuration files the installed product
 * reads. Erp uses reflection over its own private constants whose names start with PRIMAV_ to get
 * the registry paths to probe. For each path it reads the Default and SetupRede subkeys and adds a
 * ProductVersion only when a Prisecle file for that platform, version and instance exists and can
 * be read. ProductOperations returns that search through ProductPreviousVersions. Its
 * ExecutePostInstallationOperations takes the installer's modules XML element, either copies an
 * earlier Prisecle file or writes a new encrypted one, and then builds the PFR configuration. Both
 * file writers load assemblies from the install folder at run time and ignore any exception those
 * steps raise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using Drarotro.Platform.Security;
using SetupBusiness.Core;
using SetupBusiness.Security;
using System.Xml.Linq;
using System.IO;
using System.Xml;
using System.Reflection;

namespace SetupBusiness.Erp100Plugin
{
    internal static class Erp
    {
        /// <summary>
        /// Marks a constant as a registry path to probe. SearchForPreviousInstalledVersions picks
        /// up every private const whose name starts with this text, so adding a path only needs a
        /// new const with this prefix. PRIMAVCONST itself does not match because its name has no
        /// underscore after PRIMAV.
        /// </summary>
        private const string PRIMAVCONST = "PRIMAV_";
        /// <summary>
        /// Name of the instance subkey under each product path. The same text is passed as the
        /// instance name to PrisecleHelper and stored in ProductVersion.Instance.
        /// </summary>
        private const string DEFAULT_INSTANCE_KEY = "Default";

        private const string ADM_REGISTRY_KEY = "ADM";

        private const string ERP_REGISTRY_KEY = "ERP";

        /// <summary>
        /// When this value exists under Default\ADM, the install type becomes 2, unless the
        /// SetupRede check later sets it to 0.
        /// </summary>
        private const string POSTO_REGISTRY_KEY = "POSTO";

        private const string ERP_NAME_REGISTRY_KEY = "NOME";

        private const string ERP_VERSION_REGISTRY_KEY = "VERSAO";

        /// <summary>
        /// When this subkey has an ADM child, the install type is forced to 0. That check runs
        /// after the POSTO check, so it takes precedence.
        /// </summary>
        private const string SETUPREDE_REGISTRY_KEY = "SetupRede";

        private const string PERCURSOCONFIG_REGISTRY_KEY = "PERCURSOCONFIG";

        /// <summary>
        /// Starter 9.00 Line Directory
        /// </summary>
        private const string PRIMAV_SGS900 = @"Software\DRAROTRO\SGS900\";

        //ERP_PLATFORM_SGS is a value in the product instance name, it must mention the product platform
        private const string ERP_PLATFORM_SGS = "SGS";

        /// <summary>
        /// Returned by GetErpPlatform when the letters of the probed key segment equal
        /// ERP_PLATFORM_SGS.
        /// </summary>
        private const string ERP_PLATFORM_Starter = "Starter";

        //ERP_VERSION_900 is a value in the product instance name, it must mention the product version
        private const string ERP_VERSION_900 = "900";

        /// <summary>
        /// Returned by GetErpVersion when the digits of the probed key segment equal
        /// ERP_VERSION_900.
        /// </summary>
        private const string ERP_VERSION_V900 = "V900";

        /// <summary>
        /// Searches for a previous ERP installed version
        /// </summary>
        /// <returns>a List of all previous installed versions</returns>
        public static ICollection<ProductVersion> SearchForPreviousInstalledVersions()
        {
            // Reassigned before each use inside the loop, so a value left over from one probed
            // path is never reported for another.
            Prisecle prisecleDefaultDetails = null;
            var previousDetections = new List<ProductVersion>();

            // IsLiteral together with !IsInitOnly keeps const fields and drops static readonly
            // ones. Of the constants declared here, only PRIMAV_SGS900 passes the name filter, so
            // a single path is probed.
            var registryKeys = typeof(Erp).GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Where(f => f.Name.StartsWith(PRIMAVCONST) && f.IsLiteral && !f.IsInitOnly);
            foreach (var registryKeyField in registryKeys)
            {
                // For a const field, GetRawConstantValue returns the literal text directly,
                // without needing an instance.
                var registryKeyValue = (string)registryKeyField.GetRawConstantValue();

                //ERP interface
                RegistryKey ERPbaseRegistryKey = Registry.LocalMachine.OpenSubKey(registryKeyValue, false);
                // A missing base path means the product was never installed there, so that path
                // yields no entry.
                if (ERPbaseRegistryKey != null)
                {
                    // Both subkeys are opened read-only and either may be null. Only one of them
                    // needs to exist for an entry to be considered.
                    RegistryKey productRegistryKey = ERPbaseRegistryKey.OpenSubKey(DEFAULT_INSTANCE_KEY);
                    RegistryKey setupRedeRegistryKey = ERPbaseRegistryKey.OpenSubKey(SETUPREDE_REGISTRY_KEY);

                    // Default value 1 stands when there is a Default subkey, its ADM has no POSTO
                    // value, and there is no SetupRede\ADM. For example, Default\ADM with POSTO
                    // plus SetupRede\ADM gives 2 first and then 0.
                    int installType = 1;

                    if (setupRedeRegistryKey != null || productRegistryKey != null)
                    {
                        RegistryKey versionKey;
                        RegistryKey admRegistryKey;

                        // The ERP and ADM subkeys under Default take priority. The SetupRede
                        // versions are read only when Default is missing.
                        if (productRegistryKey != null)
                        {
                            versionKey = productRegistryKey.OpenSubKey(ERP_REGISTRY_KEY);

                            admRegistryKey = productRegistryKey.OpenSubKey(ADM_REGISTRY_KEY);

                            //verify if instance is a Milllennium mutiposto
                            if (admRegistryKey?.GetValue(POSTO_REGISTRY_KEY) != null)
                            {
                                installType = 2;
                            }
                        }
                        else
                        {
                            versionKey = setupRedeRegistryKey.OpenSubKey(ERP_REGISTRY_KEY);

                            admRegistryKey = setupRedeRegistryKey.OpenSubKey(ADM_REGISTRY_KEY);
                        }

                        // The condition is true exactly when setupRedeRegistryKey is not null,
                        // whether or not Default exists.
                        if (productRegistryKey != null && setupRedeRegistryKey != null || productRegistryKey == null && setupRedeRegistryKey != null)
                        {
                            // This ADM key is opened separately from admRegistryKey, which may
                            // point to Default\ADM instead. The using block closes it here.
                            using (RegistryKey setupRedeAdmRegistryKey = setupRedeRegistryKey.OpenSubKey(ADM_REGISTRY_KEY))
                            {
                                if (setupRedeAdmRegistryKey != null)
                                {
                                    installType = 0;
                                }
                            }
                        }

                        // The last segment of the probed path, "SGS900" from "Software\DRAROTRO\SGS900\",
                        // feeds both GetErpVersion and GetErpPlatform (Mono's key Name is lower-cased).
                        var platformKey = registryKeyValue.TrimEnd('\\').Substring(registryKeyValue.TrimEnd('\\').LastIndexOf(@"\") + 1);

                        // For "SGS900" this passes version "V900", platform "Starter" and instance
                        // "Default" to locate the file. A segment that is not recognised passes
                        // empty strings.
                        if (PrisecleHelper.ExistsPrisecleFile(GetErpVersion(platformKey), GetErpPlatform(platformKey), DEFAULT_INSTANCE_KEY))
                        {
                            prisecleDefaultDetails = PrisecleHelper.ReadPrisecleFile(GetErpVersion(platformKey), GetErpPlatform(platformKey), DEFAULT_INSTANCE_KEY);
                            // A null read adds no entry, so the conditional expressions below
                            // always take the Prisecle values.
                            if (prisecleDefaultDetails != null)
                            {
                                // Name, Version and InstallConfigPath stay null when versionKey or
                                // admRegistryKey is missing.
                                previousDetections.Add(new ProductVersion
                                {
                                    Name = (String)versionKey?.GetValue(ERP_NAME_REGISTRY_KEY),
                                    Instance = DEFAULT_INSTANCE_KEY,
                                    InstallType = installType.ToString(),
                                    Version = (string)versionKey?.GetValue(ERP_VERSION_REGISTRY_KEY),
                                    ServerName = (prisecleDefaultDetails != null ? prisecleDefaultDetails.Server : string.Empty),
                                    ServerUserName = (prisecleDefaultDetails != null ? prisecleDefaultDetails.User : string.Empty),
                                    ServerUserPassword = (prisecleDefaultDetails != null ? prisecleDefaultDetails.Password : string.Empty),
                                    DatabaseName = (prisecleDefaultDetails != null ? prisecleDefaultDetails.Name : string.Empty),
                                    ProductKey = string.Empty,
                                    InstallConfigPath = (string)admRegistryKey?.GetValue(PERCURSOCONFIG_REGISTRY_KEY)
                                });
                            }

                        }
                        // Each key may be null depending on which branch opened it, so each one is
                        // closed only if it was opened.
                        if (admRegistryKey != null)
                        {
                            admRegistryKey.Close();
                        }
                        if (versionKey != null)
                        {
                            versionKey.Close();
                        }
                        if (setupRedeRegistryKey != null)
                        {
                            setupRedeRegistryKey.Close();
                        }
                        if (productRegistryKey != null)
                        {
                            productRegistryKey.Close();
                        }
                    }
                    // The base key is closed even when neither the Default nor the SetupRede
                    // subkey was found.
                    ERPbaseRegistryKey.Close();
                }
            }
            // Returns an empty list, never null, when no probed path produced an entry.
            return previousDetections;
        }

        /// <summary>
        /// Removes digits and hyphens, then compares case-sensitively. For example, "SGS900"
        /// becomes "SGS", which gives "Starter", while "sgs900" becomes "sgs", which gives an empty
        /// string.
        /// </summary>
        private static string GetErpPlatform(string platformKey)
        {
            if (new string(platformKey.Where(c => c != '-' && (c < '0' || c > '9')).ToArray()) == ERP_PLATFORM_SGS)
            {
                return ERP_PLATFORM_Starter;
            }

            return string.Empty;
        }

        /// <summary>
        /// Keeps only the digits. For example, "SGS900" becomes "900", which gives "V900"; any
        /// other digit sequence gives an empty string.
        /// </summary>
        private static string GetErpVersion(string platformKey)
        {
            if (new string(platformKey.Where(c => char.IsDigit(c)).ToArray()) == ERP_VERSION_900)
            {
                return ERP_VERSION_V900;
            }
            else
            {
                return string.Empty;
            }
        }
    }

    /// <summary>
    /// Post-install hook for the ERP plugin. Each read of ProductPreviousVersions runs the full
    /// registry and file search again rather than returning a cached result.
    /// </summary>
    public class ProductOperations : IProductOperations
    {
        #region IProductOperations Members

        /// <summary>
        /// Backing field for Log. Nothing else in this class reads it.
        /// </summary>
        private Logger _logger;

        /// <summary>
        /// IsServer and UpdateMode together decide whether ExecutePostInstallationOperations does
        /// anything. Both must be set before it is called.
        /// </summary>
        public bool IsServer { get; set; }
        public bool UpdateMode { get; set; }

        /// <summary>
        /// Work happens only on a non-update server install. The previousInstallConfigDir attribute
        /// chooses between copying the earlier Prisecle file and encrypting a new one, and the PFR
        /// configuration is written in either case.
        /// </summary>
        public void ExecutePostInstallationOperations(XElement modulesConfig)
        {
            if (!UpdateMode && IsServer)
            {
                if (modulesConfig.Attribute("previousInstallConfigDir") != null)
                {
                    CopyPrisecle(modulesConfig);
                }
                else
                {
                    CreateTemporaryPrisecle(modulesConfig);
                }

                CreatePFRConfig(modulesConfig);
            }
        }

        private void CopyPrisecle(XElement modulesConfig)
        {
            // Built by string concatenation rather than Path.Combine, so previousInstallConfigDir
            // must already end with a directory separator.
            string pathFrom = modulesConfig.Attribute("previousInstallConfigDir").Value + modulesConfig.Attribute("prisicleBinFileName").Value;

            String installPath = modulesConfig.Attribute("userInstallPath").Value;
            string keyDisk = modulesConfig.Attribute("keyDisk").Value;
            string product = modulesConfig.Element("product").Attribute("line").Value;
            string xmlFilename = modulesConfig.Attribute("prisicleBinFileName").Value;
            // The destination is installPath\keyDisk\Config\line\fileName, and it keeps the same
            // file name as the source.
            String pathTo = Path.Combine(installPath, keyDisk, @"Config", product, xmlFilename);

            // The copy is skipped without notice if the source is missing or the destination
            // folder does not exist. An existing target file is overwritten. Missing attributes
            // make the Value reads above throw, because nothing here catches exceptions.
            if (File.Exists(pathFrom) && Directory.Exists(Path.GetDirectoryName(pathTo)))
            {
                File.Copy(pathFrom, pathTo, true);
            }
        }

        /// <summary>
        /// Builds one prisecle element from the SQL Server attributes, encrypts its XML text with
        /// an encryptor type loaded from the install folder, and writes the result to the file
        /// named by prisicleDatFileName.
        /// </summary>
        private static void CreateTemporaryPrisecle(XElement modulesConfig)
        {
            XmlDocument prisecleInfo = new XmlDocument();
            // The element is never appended to the document; only its OuterXml is used.
            XmlElement newElem = prisecleInfo.CreateElement("prisecle");

            newElem.SetAttribute("serverName", modulesConfig.Attribute("userSQLServerName").Value);
            newElem.SetAttribute("serverLogin", modulesConfig.Attribute("userSQLServerLogin").Value);
            newElem.SetAttribute("serverPassword", modulesConfig.Attribute("userSQLServerPassword").Value);
            newElem.SetAttribute("serverTimeout", "120");

            // When userSqlDataFolder is absent, DataFolder is written as an empty string so the
            // attribute is always present.
            if (modulesConfig.Attribute("userSqlDataFolder") != null)
            {
                newElem.SetAttribute("DataFolder", modulesConfig.Attribute("userSqlDataFolder").Value);
            }
            else
            {
                newElem.SetAttribute("DataFolder", "");
            }

            // When called from ExecutePostInstallationOperations, this method only runs without
            // previousInstallConfigDir, so along that route the migration flag stays unset.
            if (modulesConfig.Attribute("previousInstallConfigDir") != null)
                   {
                newElem.SetAttribute("migration", "true");
            }

            // These attribute reads sit outside the try block, so a missing attribute throws out
            // of the method instead of being ignored.
            String installPath = modulesConfig.Attribute("userInstallPath").Value;
            string keyDisk = modulesConfig.Attribute("keyDisk").Value;

            string product = modulesConfig.Element("product").Attribute("line").Value;
            string xmlFilename = modulesConfig.Attribute("prisicleDatFileName").Value;
            String path = Path.Combine(installPath, keyDisk, @"Config", product, xmlFilename);

            try
            {
                string drarotroPlatformCoreservicesDLLPath = Path.Combine(installPath, keyDisk, @"Apl\Drarotro.Platform.CoreServices100.dll");

                // If the core services assembly is not at the install location, no file is written
                // and no error is raised.
                if (File.Exists(drarotroPlatformCoreservicesDLLPath))
                {
                    // The type is loaded by full name and used through dynamic, so there is no
                    // compile-time reference to it. If the type is not found, CreateInstance
                    // throws and the catch below ignores the exception.
                    Assembly assembly = Assembly.LoadFrom(drarotroPlatformCoreservicesDLLPath);
                    Type t = assembly.GetType("Drarotro.Platform.CoreServices100.Cryptography.RijndaelEncryptor");

                    dynamic RijndaelEncryptor = Activator.CreateInstance(t);

                    // IV and Key come from EncryptionHelper and are set before EncryptText is
                    // called.
                    RijndaelEncryptor.IV = EncryptionHelper.rijndaelEncryptorIV;
                    RijndaelEncryptor.Key = EncryptionHelper.rijndaelEncryptorKey;

                    string prisecleString = RijndaelEncryptor.EncryptText(newElem.OuterXml);

                    if (File.Exists(path))
                    {
                        File.Delete(path);
                    }

                    // Throws if the Config\line folder does not exist yet. The catch below ignores
                    // that exception, leaving no file.
                    File.WriteAllText(path, prisecleString);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Creates a ConnectionConfig object through reflection, sets whichever known properties it
        /// exposes, and calls WriteConfigurationFiles. Paths are built from keyDiskPFR rather than
        /// keyDisk.
        /// </summary>
        private static void CreatePFRConfig(XElement modulesConfig)
        {
            string installPath = modulesConfig.Attribute("userInstallPath").Value;
            string keyDisk = modulesConfig.Attribute("keyDiskPFR").Value;

            // Both the configuration file and the database file are placed in
            // installPath\keyDiskPFR\Config\Data.
            string configPath = Path.Combine(installPath, keyDisk, @"Config", "Data");
            string configProvider = "Database.ORM.ORM";
            string configDataProvider = "System.Data.SqlClient";

            string configSQLServer = modulesConfig.Attribute("userSQLServerName").Value;
            string configLogin = modulesConfig.Attribute("userSQLServerLogin").Value;
            string configPassword = modulesConfig.Attribute("userSQLServerPassword").Value;
            int configTimeout = 120;
            string configFilePath = Path.Combine(configPath, modulesConfig.Attribute("configPFRFileName").Value);
            string databaseFilePath = Path.Combine(configPath, modulesConfig.Attribute("databasePFRFileName").Value);
            string database = "PFR";

            try
            {
                string fiscalReportsDataModelDLLPath = Path.Combine(installPath, keyDisk, @"Apl\Drarotro.FiscalReports.Engine.DataModel.dll");

                if (File.Exists(fiscalReportsDataModelDLLPath))
                {
                    Assembly assembly = Assembly.LoadFrom(fiscalReportsDataModelDLLPath);
                    Type t = assembly.GetType("Drarotro.FiscalReports.Engine.DataModel.Config.ConnectionConfig");

                    // CreateInstance needs a constructor that takes two strings, the configuration
                    // file path and the database file path. Without one it throws, and the catch
                    // below ignores the exception.
                    object connectionConfigObject = Activator.CreateInstance(t, configFilePath, databaseFilePath);

                    // Each property is set only if the type declares it, so a type with fewer
                    // properties receives a partial configuration.
                    var connectionsConfigName = t.GetProperty("Name");

                    if (connectionsConfigName != null)
                    {
                        connectionsConfigName.SetValue(connectionConfigObject, configProvider);
                    }

                    var connectionsConfigProvider = t.GetProperty("Provider");

                    if (connectionsConfigProvider != null)
                    {
                        connectionsConfigProvider.SetValue(connectionConfigObject, configDataProvider);
                    }

                    var connectionsConfigSQLServerName = t.GetProperty("DataSource");

                    if (connectionsConfigSQLServerName != null)
                    {
                        connectionsConfigSQLServerName.SetValue(connectionConfigObject, configSQLServer);
                    }


                    var connectionsConfigLogin = t.GetProperty("UserId");

                    if (connectionsConfigLogin != null)
                    {
                        connectionsConfigLogin.SetValue(connectionConfigObject, configLogin);
                    }


                    var connectionsConfigPassword = t.GetProperty("Password");

                    if (connectionsConfigPassword != null)
                    {
                        connectionsConfigPassword.SetValue(connectionConfigObject, configPassword);
                    }

                    // The value is boxed as an int, so a Timeout property of a different type
                    // makes SetValue throw. In that case the later properties are not set and
                    // WriteConfigurationFiles is not called.
                    var connectionsConfigTimeout = t.GetProperty("Timeout");

                    if (connectionsConfigTimeout != null)
                    {
                        connectionsConfigTimeout.SetValue(connectionConfigObject, configTimeout);
                    }

                    var connectionsConfigDatabaseName = t.GetProperty("DatabaseName");

                    if (connectionsConfigDatabaseName != null)
                    {
                        connectionsConfigDatabaseName.SetValue(connectionConfigObject, database);
                    }

                    // GetMethod looks the method up by name alone, and it is invoked with no
                    // arguments. If the method is overloaded, GetMethod throws and the catch below
                    // ignores the exception.
                    var writeConfigurationFiles = t.GetMethod("WriteConfigurationFiles");

                    if (writeConfigurationFiles != null)
                    {
                        writeConfigurationFiles.Invoke(connectionConfigObject, null);
                    }
                }
            }
            catch
            {
            }
        }
        #endregion

        #region IProductOperations Members

        /// <summary>
        /// Lists all product previous versions
        /// </summary>
        public ICollection<ProductVersion> ProductPreviousVersions { get { return Erp.SearchForPreviousInstalledVersions(); } }

        /// <summary>
        /// Current version log
        /// </summary>
        public Logger Log
        {
            get
            {
                return _logger;
            }
            set
            {
                _logger = value;
            }
        }


        #endregion
    }
}
