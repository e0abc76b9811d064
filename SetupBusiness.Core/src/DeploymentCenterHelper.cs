/*
 * Prepares the auto-update service configuration during setup and checks the installation state
 * before and after. WriteDeploymentCenterConfiguration loads the configuration XML under the
 * install path, or builds one from the ConfigureDefault* methods when it is absent. It then merges
 * every module allowed by the chosen product index into the application and product lists and
 * saves the file. UpdateConfiguration runs that write first, reloads the saved file into the
 * caller's configuration, fills the selected values of the matching product parameters, and writes
 * the families data next to the configuration. The status methods log the outcome and turn
 * failures into InvalidOperationException.
 */
namespace SetupBusiness.Core {
    using System;
    using System.Data;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.ServiceProcess;

    using Drarotro.AutoUpdate.Core.Configuration;
    using Drarotro.AutoUpdate.Core.ServiceContracts;
    using Drarotro.AutoUpdateClient.Core;
    using Drarotro.Hesiod.Core;
    using Drarotro.Hesiod.Core.Configuration;
    using Drarotro.Hesiod.Core.RecurrenceCalendar;
    using Drarotro.Hesiod.DataModel.Communication.Specific;
    using Drarotro.Hesiod.DataModel.Extensibility.Configuration;

    using SetupBusiness.Core.Properties;

    using ApplicationStatus = Drarotro.AutoUpdate.Core.ServiceContracts.ApplicationStatus;

    /// <summary>
    /// Agregação de operações de apoio à instalação
    /// </summary>
    internal static class DeploymentCenterHelper {
        /// <summary>
        /// Logs the end of an installation from a client status. Error logs a failure and throws
        /// with the client's error text. UpToDate logs success and returns true. Any other state
        /// logs success without up-to-date and returns false. st is checked before log.
        /// </summary>
        internal static bool LogDeploymentCenterClientStatus(Logger log, ApplicationStatus st) {
            if (st == null) {
                throw new ArgumentNullException("st");
            }

            if (log == null) {
                throw new ArgumentNullException("log");
            }

            if (st.InstallState == InstallationState.Error) {
                log.LogInstallEnd(false, false, st.ApplicationDescription, st.InstallError);
                throw new InvalidOperationException(st.InstallError);
            }

            if (st.InstallState == InstallationState.UpToDate) {
                log.LogInstallEnd(true, true, st.ApplicationDescription, string.Empty);
                return true;
            }

            log.LogInstallEnd(true, false, st.ApplicationDescription, string.Empty);
            return false;
        }

        /// <summary>
        /// Throws InvalidOperationException when setup must not proceed. An installation in
        /// progress is checked first, so when it is also locked by an administrator only the
        /// in-progress message is logged.
        /// </summary>
        internal static void CheckServerStatus(Logger log) {
            if (log == null) {
                throw new ArgumentNullException("log");
            }

            if (PersistenceHelper.InstallationInProgress()) {
                log.LogEvent(Resources.RES_InstallInProgress_Log);
                throw new InvalidOperationException(Resources.RES_InstallInProgressEvent);
            }

            if (PersistenceHelper.InstallationLockedByAdmin()) {
                log.LogEvent(Resources.RES_InstallBlockedLog);
                throw new InvalidOperationException(Resources.RES_InstallBlockedEvent);
            }
        }

        /// <summary>
        /// Replaces any existing schedule with a weekly calendar that runs once every Friday from
        /// today, with no end date.
        /// </summary>
        internal static void ConfigureDefaultSchedule(AutoUpdateConfiguration autoUpdateConfig) {
            if (autoUpdateConfig == null) {
                throw new ArgumentNullException("autoUpdateConfig");
            }

            autoUpdateConfig.ScheduleConfig = new ScheduleConfiguration();
            autoUpdateConfig.ScheduleConfig.CalendarType = RecurrenceCalendarType.WeeklyRecurrence;

            var weeklyRecurrence = new WeeklyRecurrence {
                RecurrenceInterval = 1,
                DailyRecurrenceType = DailyRecurrenceType.SingleEvent
            };

            var rnd = new Random();
            // Random.Next excludes its upper bound, so the hour falls in 0–22 and the minute in
            // 0–58. For example, draws of 14 and 30 give a start of 14:30:00.
            weeklyRecurrence.DailyRecurrenceStartTime = new TimeSpan(rnd.Next(0, 23), rnd.Next(0, 59), 0);
            weeklyRecurrence.RecursOnFriday = true;
            weeklyRecurrence.StartDate = DateTime.Today;
            weeklyRecurrence.EndDateType = EndDateType.NeverEnds;

            autoUpdateConfig.ScheduleConfig.RecurrenceCalendar = weeklyRecurrence;

            // Sets the end of the daily window to 23:59:59 on the calendar just assigned. The
            // start time drawn above always falls before it.
            autoUpdateConfig.ScheduleConfig.RecurrenceCalendar.DailyRecurrenceEndTime = new TimeSpan(23, 59, 59);
        }

        /// <summary>
        /// Replaces the notification settings with a disabled set that uses the default
        /// configuration and has empty To, From and Subject.
        /// </summary>
        internal static void ConfigureDefaultNotificationSettings(AutoUpdateConfiguration autoUpdateConfig) {
            if (autoUpdateConfig == null) {
                throw new ArgumentNullException("autoUpdateConfig");
            }

            autoUpdateConfig.NotificationConfig = new NotificationConfiguration {
                NotificationEnabled = false,
                UseByOmissionConfiguration = true,
                To = string.Empty,
                From = string.Empty,
                Subject = string.Empty
            };
        }

        /// <summary>
        /// Replaces the update settings. For example, with a path of
        /// C:\App\WindowsService300\AutoUpdate, downloads go to
        /// C:\App\WindowsService300\AutoUpdate\Downloads. Third-party products and "only my
        /// problems" are off, and recommended updates are on.
        /// </summary>
        internal static void ConfigureDefaultUpdateConfig(string path, AutoUpdateConfiguration autoUpdateConfig) {
            if (autoUpdateConfig == null) {
                throw new ArgumentNullException("autoUpdateConfig");
            }

            autoUpdateConfig.UpdateConfig = new UpdateConfiguration();
            autoUpdateConfig.UpdateConfig.AutoUpdateSetting = 0;
            autoUpdateConfig.UpdateConfig.DownloadPath = Path.Combine(path, "Downloads");
            autoUpdateConfig.UpdateConfig.ThirdPartyProducts = false;
            autoUpdateConfig.UpdateConfig.OnlyMyProblems = false;
            autoUpdateConfig.UpdateConfig.AlsoRecommended = true;
        }

        /// <summary>
        /// Replaces the proxy settings with a disabled proxy that has an empty server, port 0 and
        /// no authentication.
        /// </summary>
        internal static void ConfigureDefaultProxy(AutoUpdateConfiguration autoUpdateConfig) {
            if (autoUpdateConfig == null) {
                throw new ArgumentNullException("autoUpdateConfig");
            }

            autoUpdateConfig.ProxyConfig = new ProxyConfiguration();
            autoUpdateConfig.ProxyConfig.Enabled = false;
            autoUpdateConfig.ProxyConfig.Server = string.Empty;
            autoUpdateConfig.ProxyConfig.Port = 0L;
            autoUpdateConfig.ProxyConfig.Authentification = false;
            autoUpdateConfig.ProxyConfig.Domain = string.Empty;
            autoUpdateConfig.ProxyConfig.Login = string.Empty;
            autoUpdateConfig.ProxyConfig.Password = string.Empty;
        }

        /// <summary>
        /// Replaces the impersonation settings with a disabled entry that has an empty domain,
        /// login and password.
        /// </summary>
        internal static void ConfigureDefaultImpersonation(AutoUpdateConfiguration autoUpdateConfig) {
            if (autoUpdateConfig == null) {
                throw new ArgumentNullException("autoUpdateConfig");
            }

            autoUpdateConfig.AuthenticationConfig = new AuthenticationConfiguration();
            autoUpdateConfig.AuthenticationConfig.Enabled = false;
            autoUpdateConfig.AuthenticationConfig.Domain = string.Empty;
            autoUpdateConfig.AuthenticationConfig.Login = string.Empty;
            autoUpdateConfig.AuthenticationConfig.Password = string.Empty;
        }

        /// <summary>
        /// A proxy is enabled only when the "proxyConfig" attribute is present. Server and port
        /// must then also be present, or .Value throws NullReferenceException.
        /// </summary>
        internal static void SetProxySettings(System.Xml.Linq.XElement modulesConfig, AutoUpdateConfiguration autoUpdateConfig) {
            if (modulesConfig == null) {
                throw new ArgumentNullException("modulesConfig");
            }

            if (autoUpdateConfig == null) {
                throw new ArgumentNullException("autoUpdateConfig");
            }

            // Starts disabled, so when the attribute is absent the configuration gets a disabled
            // proxy with Server and Port left unset.
            var proxyConfig = new ProxyConfiguration { Enabled = false };

            if (modulesConfig.Attribute("proxyConfig") != null) {
                proxyConfig.Enabled = true;
                proxyConfig.Server = modulesConfig.Attribute("proxyConfig_Server").Value;
                // Parsed with the invariant culture. A non-numeric port throws FormatException
                // before anything is assigned to autoUpdateConfig.
                proxyConfig.Port = int.Parse(modulesConfig.Attribute("proxyConfig_Port").Value, CultureInfo.InvariantCulture);

                // An absent or empty user (the proxy page writes none without authentication)
                // leaves Login, Password and Domain unset, so the password and domain attributes
                // are only read when a user is given.
                if (modulesConfig.Attribute("proxyConfig_User") != null && modulesConfig.Attribute("proxyConfig_User").Value.Length > 0) {
                    proxyConfig.Login = modulesConfig.Attribute("proxyConfig_User").Value;
                    proxyConfig.Password = modulesConfig.Attribute("proxyConfig_Password").Value;
                    proxyConfig.Domain = modulesConfig.Attribute("proxyConfig_Domain").Value;
                }
            }

            // Replaces the whole ProxyConfig object, so no earlier proxy values survive.
            autoUpdateConfig.ProxyConfig = proxyConfig;
        }

        /// <summary>
        /// Merges the modules selected by chosenProductIndex into the service configuration and
        /// saves it. The configuration is loaded from disk when it exists, otherwise built from
        /// defaults. Existing products are re-enabled, and new products are added only when
        /// families.Applications knows them. Throws after saving when no product was enabled or
        /// added. Returns the saved configuration.
        /// </summary>
        internal static AutoUpdateConfiguration WriteDeploymentCenterConfiguration(Logger log, System.Xml.Linq.XContainer modulesConfig, string path, AutoUpdateConfiguration dcenterConfig, FamiliesList families, int chosenProductIndex) {
            if (log == null) {
                throw new ArgumentNullException("log");
            }

            if (modulesConfig == null) {
                throw new ArgumentNullException("modulesConfig");
            }

            if (dcenterConfig == null) {
                throw new ArgumentNullException("dcenterConfig");
            }

            if (families == null) {
                throw new ArgumentNullException("families");
            }

            // Rebases path on the service folder. For example, C:\App becomes
            // C:\App\WindowsService300\AutoUpdate, and the file is then
            // C:\App\WindowsService300\AutoUpdate\Configuration\AutoUpdateConfiguration.xml.
            path = Path.Combine(path, "WindowsService300\\AutoUpdate");
            AutoUpdateConfiguration config;

            string deploymentCenterConfiguration = Path.Combine(path, "Configuration", "AutoUpdateConfiguration.xml");

            // An existing file is kept as loaded, including its schedule, proxy and application
            // list. dcenterConfig is used only when the file is missing.
            if (File.Exists(deploymentCenterConfiguration)) {
                // A configurao existe
                // Deverá ser carregada e alterada

                config = AutoUpdateConfiguration.Load(Path.Combine(path, "Configuration", "AutoUpdateConfiguration.xml"));
            } else {
                // No existe configurao
                // Criar com base nas definies que tnhamos antigamente

                config = new AutoUpdateConfiguration();
                // The defaults are applied in order and Applications starts empty. Afterwards the
                // default proxy is overwritten with the ProxyConfig of dcenterConfig.
                config.IsActive = true;
                // The trailing backslash matters because UpdateConfiguration appends
                // "Configuration\\" directly to this Path.
                config.Path = path + "\\";

                //////////////////////////////////////////////////////////////////////////////
                // Impersonation
                ConfigureDefaultImpersonation(config);

                //////////////////////////////////////////////////////////////////////////////
                // Proxy
                ConfigureDefaultProxy(config);

                //////////////////////////////////////////////////////////////////////////////
                // Update config
                ConfigureDefaultUpdateConfig(path, config);

                //////////////////////////////////////////////////////////////////////////////
                // Notifications
                ConfigureDefaultNotificationSettings(config);

                //////////////////////////////////////////////////////////////////////////////
                // Aplicaes activas
                config.UpdateConfig.Applications = new ApplicationsList();

                //////////////////////////////////////////////////////////////////////////////
                // Parmetros de scheduling
                ConfigureDefaultSchedule(config);

                //////////////////////////////////////////////////////////////////////////////
                // Proxy
                // Assigns existing values from DC configuration
                config.ProxyConfig = dcenterConfig.ProxyConfig;
            }

            // Takes every module element whose parent's productIndex is at most
            // chosenProductIndex. For example, with chosenProductIndex 2, parents with index 0, 1
            // and 2 are used and index 3 is skipped. Distinct compares the anonymous values field
            // by field, so repeated modules collapse into one entry. A missing attribute throws
            // NullReferenceException, and a non-numeric index throws FormatException.
            var familiesToPrecess = modulesConfig
                .Descendants("module")
                .Where(x => Convert.ToInt32(x.Parent.Attribute("productIndex").Value) <= chosenProductIndex)
                .Select(x => new { Family = x.Parent.Attribute("family").Value, Application = x.Attribute("name").Value, Line = x.Parent.Attribute("line").Value, Minor = x.Parent.Attribute("minor").Value })
                .Distinct()
                .ToList();

            // Set when any product is re-enabled or added. If it stays false, the method throws
            // after saving.
            bool productAdded = false;

            foreach (var family in familiesToPrecess) {
                // Entries whose line is "Requisits", in any letter case, never reach the
                // application list.
                if (string.Equals(family.Line, "Requisits", StringComparison.OrdinalIgnoreCase)) {
                    // Neste momento so nos interessa apanhar os executveis
                    // Como no existem dependncias no elemento <requisits> ignora
                    // o nome desse elemente
                    continue;
                }

                bool lineExists = false;
                ApplicationSetting applicationSetting = null;

                // Reuses the first existing entry with the same family and line, compared without
                // regard to case.
                foreach (ApplicationSetting elem in config.UpdateConfig.Applications) {
                    if (elem.Family.Equals(family.Family, StringComparison.OrdinalIgnoreCase) &&
                        elem.Line.Equals(family.Line, StringComparison.OrdinalIgnoreCase)) {
                        lineExists = true;
                        applicationSetting = elem;
                        break;
                    }
                }

                // A new entry is appended only after its products are handled. It is appended even
                // when none of its products turns out to be known.
                if (!lineExists) {
                    applicationSetting = new ApplicationSetting();
                    applicationSetting.Family = family.Family;
                    applicationSetting.Line = family.Line;
                    applicationSetting.Products = new ProductList();
                }

                bool productExists = false;
                // Builds the key that identifies a product. For example, family "erp", line "v10"
                // and module "sales" give ERP_V10_SALES.
                string productID = String.Format(CultureInfo.InvariantCulture, "{0}_{1}_{2}", family.Family.ToUpperInvariant(), family.Line.ToUpperInvariant(), family.Application.ToUpperInvariant());

                //////////////////////////////////////////////////////////////////////////////
                // Aplicaes activas
                foreach (ProductSetting elem in applicationSetting.Products) {
                    // A product already present is switched back on and counts as added, without
                    // looking it up in families.
                    if (elem.ProductID.Equals(productID, StringComparison.OrdinalIgnoreCase)) {
                        productExists = true;
                        elem.Enabled = true;
                        productAdded = true;
                        break;
                    }
                }

                //////////////////////////////////////////////////////////////////////////////
                // Detailhes de cada aplicao
                if (!productExists) {

                    // Uses a DataTable filter expression. Quotes are doubled so that a value such
                    // as O'NEIL stays inside its quoted literal as 'O''NEIL'.
                    var appDetails = families.Applications.Select(string.Format(CultureInfo.InvariantCulture,
                        "Family = '{0}' AND Line = '{1}' AND Application = '{2}'",
                        family.Family.ToUpperInvariant().Replace("'", "''"), family.Line.ToUpperInvariant().Replace("'", "''"), family.Application.ToUpperInvariant().Replace("'", "''")));

                    if (appDetails.Length > 0)  // Don't process unknown products
                    {
                        var product = new ProductSetting();
                        product.Product = family.Application.ToUpperInvariant();
                        product.ProductID = productID;
                        product.Enabled = true;
                        product.Installed = true;
                        // The description comes from the Name column of the first matching row.
                        product.Description = appDetails[0]["Name"].ToString();
                        applicationSetting.Products.Add(product);
                        productAdded = true;
                    }
                    else {
                        // An unknown module is only logged. The loop goes on with the next module,
                        // and productAdded is left as it was.
                        log.LogError(string.Format(CultureInfo.InvariantCulture, Resources.RES_LicenseInvalidModule, family.Application.ToUpperInvariant()));
                    }
                }

                if (!lineExists) {
                    config.UpdateConfig.Applications.Add(applicationSetting);
                }
            }

            //////////////////////////////////////////////////////////////////////////////
            // Se no existirem tambm vamos tap-los
            if (config.Licenses == null) {
                // Guarantees that a license list exists before saving.
                config.Licenses = new LicensesList();
            }

            if (productAdded) {
                if (config.Licenses == null) {
                    config.Licenses = new LicensesList();
                }
            }

            // The file is saved before the productAdded check, so it is written even when the
            // method then throws.
            config.Save(deploymentCenterConfiguration);

            if (!productAdded) {
                throw new InvalidOperationException(Resources.RES_LicenseInvalidProduct);
            }

            return config;
        }

        /// <summary>
        /// Writes the configuration, then reloads it from disk into dcenterConfig so the caller
        /// sees what was saved. It then sets the parameter values in families and writes families
        /// to NewApplicationsList.xml. The reload must follow the write. Log and families are
        /// checked inside WriteDeploymentCenterConfiguration.
        /// </summary>
        internal static void UpdateConfiguration(System.Xml.Linq.XContainer modulesConfig, string installLocation, int InstallType, ref Logger Log, ref AutoUpdateConfiguration dcenterConfig, ref FamiliesList families, int chosenProductIndex) {
            if (modulesConfig == null) {
                throw new ArgumentNullException("modulesConfig");
            }

            if (installLocation == null) {
                throw new ArgumentNullException("installLocation");
            }

            WriteDeploymentCenterConfiguration(Log, modulesConfig, installLocation, dcenterConfig, families, chosenProductIndex);

            // Same file that WriteDeploymentCenterConfiguration builds from installLocation.
            dcenterConfig = AutoUpdateConfiguration.Load(Path.Combine(installLocation, "WindowsService300\\AutoUpdate", "Configuration", "AutoUpdateConfiguration.xml"));

            UpdateDCConfiguration(modulesConfig, installLocation, InstallType, ref families, chosenProductIndex);

            // Gravar o nvo ficheiro com os dados resultantes
            string newApplicationsListFileName = dcenterConfig.Path + "Configuration\\" + "NewApplicationsList.xml";
            // The file name comes from the reloaded Path. For example,
            // C:\App\WindowsService300\AutoUpdate\ plus Configuration\NewApplicationsList.xml.
            families.WriteXml(newApplicationsListFileName);
        }

        /// <summary>
        /// Sets SelectedValue on each row of families.ProductParameters whose family and line match
        /// a pair selected by chosenProductIndex. The pairs are selected the same way as in
        /// WriteDeploymentCenterConfiguration. Rows of other families are left untouched.
        /// </summary>
        private static void UpdateDCConfiguration(System.Xml.Linq.XContainer modulesConfig, string installLocation, int InstallType, ref FamiliesList families, int chosenProductIndex) {
            // Alterar parmetros da configurao do DC para instalao
            // Apenas actuar sobre as famlias definidas nas product features
            var familiesToProcess = modulesConfig
                .Descendants("module")
                .Where(x => Convert.ToInt32(x.Parent.Attribute("productIndex").Value) <= chosenProductIndex)
                .Select(x => new { Family = x.Parent.Attribute("family").Value, Line = x.Parent.Attribute("line").Value })
                .Distinct()
                .ToList();

            // Collects every forcedParameter in the document, whatever its family. The query is
            // lazy, so it is run again for each parameter that reaches the default case.
            var familyParameters = modulesConfig
                .Descendants("forcedParameter")
                .Select(x => new { ParameterId = x.Attribute("id").Value, Value = x.Attribute("value").Value });

            foreach (var parameter in families.ProductParameters) {
                foreach (var family in familiesToProcess) {
                    if (parameter["family"].ToString().Equals(family.Family, StringComparison.OrdinalIgnoreCase) &&
                        parameter["line"].ToString().Equals(family.Line, StringComparison.OrdinalIgnoreCase)) {
                        // INST_TYPE becomes "Rede" for a network installation and "Local"
                        // otherwise. TAG_PATH becomes the install location. Any other id takes a
                        // forced value or its default.
                        switch (parameter["ParameterID"].ToString()) {
                            case "INST_TYPE":
                                if (InstallType == (int)InstallationType.Network) {
                                    parameter["SelectedValue"] = "Rede";
                                }
                                else {
                                    parameter["SelectedValue"] = "Local";
                                }
                                break;
                            case "TAG_PATH":
                                parameter["SelectedValue"] = installLocation;
                                break;
                            default:
                                // Pesquisar parmetros que estejam definidos na forma explcita
                                // no ficheiro de configurao
                                var parameterId = parameter["ParameterID"].ToString();
                                // The forced value is used only when exactly one forcedParameter
                                // has this id, compared without regard to case. For example, two
                                // forcedParameter elements with id X both give way, and X gets its
                                // DefaultValue.
                                var explicitParameters = familyParameters
                                    .Where(x => x.ParameterId.Equals(parameterId, StringComparison.OrdinalIgnoreCase));

                                //////////////////////////////////////////////////////////////////////////////
                                // Encontrou um parmetro explcito?
                                if (explicitParameters.Count() == 1) {
                                    // SIM: definir dado
                                    parameter["SelectedValue"] = explicitParameters.First().Value;
                                }
                                else {
                                    // No
                                    parameter["SelectedValue"] = parameter["DefaultValue"];
                                }

                                break;
                        }
                    }
                }
            }
        }
    }
}
