/*
 * Counts and installs updates for a workstation or server from a deployment center share, and
 * reports progress through StatusUpdate. The constructor sets process-wide options on
 * ServiceWorkingThread. SearchUpdates compares the installed AWS and AUC versions with the server
 * copies and, when both are installed, uses GetServerApps to flag the chosen modules to install,
 * storing the total in UpdateCount. InstallModuleUpdates writes forced parameter values into the
 * fetched families list and installs each flagged app one at a time, while InstallServiceUpdates
 * runs silent InstallShield setups for the service parts. The apps pair must be filled by
 * GetServerApps before InstallModuleUpdates runs, and totalAppCount and appCount, shared by all
 * the install methods, turn progress into percentages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Drarotro.AutoUpdate.Core;
using Drarotro.AutoUpdateClient.Core;
using Drarotro.AutoUpdateClient.Engine;
using Drarotro.Hesiod.DataModel.Communication.Specific;
using Resources = SetupBusiness.Core.Properties.Resources;

namespace SetupBusiness.Core
{
    /// <summary>
    /// This class should be the interface for the AutoUpdate Workstation
    /// </summary>
    public class DeploymentCenterClientManager
    {
        #region Events 

        /// <summary>
        /// Raised with a StatusUpdateEventArgs carrying a percentage and a description.
        /// SearchUpdates checks for a subscriber first, but the install methods raise it directly,
        /// so a handler must be attached before they run.
        /// </summary>
        public event EventHandler StatusUpdate;

        #endregion

        #region Private Members
        
        /// <summary>
        /// Client engine that lists the server's apps, answers visibility questions and installs
        /// apps; it is created once in the constructor and used by every lookup and install here.
        /// </summary>
        private readonly CommunicationServer wksManager;

        #endregion

        #region Public Properties
        /// <summary>
        /// Defines if a module restart is needed or not
        /// </summary>
        public bool RestartNeeded { get; set; }

        /// <summary>
        /// Defines the Logger
        /// </summary>
        public Logger Log { get; set; }

        /// <summary>
        /// Set to true once InstallServiceUpdate actually runs a setup; nothing in this class sets
        /// it back to false.
        /// </summary>
        public bool OneApp { get; set; }

        /// <summary>
        /// Holds -1 until SearchUpdates runs, then the number of pending installs it counted, and 0
        /// after InstallModuleUpdates gets through every app without an exception.
        /// </summary>
        public int UpdateCount { get; set; }

        /// <summary>
        /// Chooses where setups and server versions are read from: on a server, the install
        /// location and the windows service variable's folder; on a workstation,
        /// ServiceWorkingThread.ServerLocation.
        /// </summary>
        public bool IsServer { get; set; }

        /// <summary>
        /// Server apps (Key) paired with their families list (Value), filled by GetServerApps;
        /// InstallModuleUpdates reads both and changes the Value's parameter rows in place.
        /// </summary>
        public KeyValuePair<ServerAppsList, FamiliesList> apps { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Creates AutoUpdate Manager using the specified updates container and modules configuration
        /// </summary>
        /// <param name="modulesConfig">Modules configuration</param>
        public DeploymentCenterClientManager(XContainer modulesConfig, Logger log, bool server, string serverFolder)
        {
            // Only modulesConfig is checked here; log is stored unchecked, so callers must pass
            // one for the install methods, which log directly.
            if (modulesConfig == null) { throw new ArgumentNullException("modulesConfig"); }

            RestartNeeded = false;
            OneApp = false;
            Log = log;
            IsServer = server;
            wksManager = new CommunicationServer();

            wksManager.IncludeOutDatedAppsInNewAppsRequest = true;
            // These settings belong to ServiceWorkingThread itself rather than to this instance,
            // so they are shared by everything in the process and a second manager overwrites
            // them.
            ServiceWorkingThread.isServer = server;
            ServiceWorkingThread.UseImpersonation = false;
            if (server == false)
            {
                // Workstations read setups and server versions from this folder; on a server the
                // location already held by ServiceWorkingThread is kept.
                ServiceWorkingThread.ServerLocation = serverFolder;
            }
            UpdateCount = -1;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// gets all application available in the server folder to perform an installation
        /// </summary>
        /// <param name="modulesConfig">Modules configuration</param>
        /// <param name="chosenProductIndex">Contains the chosen product index</param>
        public void GetServerApps(XContainer modulesConfig, int chosenProductIndex)
        {
            apps = new KeyValuePair<ServerAppsList, FamiliesList>();
            // GetNewServerApps replaces the whole pair, so any list from an earlier call is
            // discarded along with its Install flags.
            apps = wksManager.GetNewServerApps(null);
            // Keeps the modules of every product whose productIndex is at most the chosen one and
            // reduces them to distinct family and line pairs. For example, with chosenProductIndex
            // 1, modules under products indexed 0 and 1 count and those under 2 are ignored. A
            // productIndex that is missing or not an integer throws.
            var chosenModules = modulesConfig.Descendants("module").Where(x=>Convert.ToInt32(x.Parent.Attribute("productIndex").Value) <= chosenProductIndex)
                                                                   .Select(x => new { Family = x.Parent.Attribute("family").Value, Line = x.Parent.Attribute("line").Value })
                                                                   .Distinct().ToList();            
            foreach (var app in apps.Key.OrderBy(p=>p.InstallOrder))
            {
                // Each app whose family and line match a chosen pair, ignoring case, has its
                // Install flag replaced by the engine's visibility answer; apps outside the chosen
                // products keep the Install value the server list gave them.
                if (chosenModules.Where(x => x.Family.Equals(app.Family, StringComparison.OrdinalIgnoreCase) && x.Line.Equals(app.Line, StringComparison.OrdinalIgnoreCase)).Count() > 0)
                {
                    app.Install = wksManager.IsModuleVisible(null, apps.Value, app.Family, app.Line, app.App, app.KeyDisk);
                    if (app.Install)
                    {
                        // totalAppCount is not reset here, so a direct call adds to whatever an
                        // earlier search left; SearchUpdates resets it first.
                        totalAppCount++;
                    }
                }
            }
        }                

        /// <summary>
        /// Planned installs for this run, the denominator of every progress percentage.
        /// </summary>
        private int totalAppCount = 0;
        /// <summary>
        /// Installs started so far, the numerator; module and service installs both increment it,
        /// so the percentage carries on across them.
        /// </summary>
        private int appCount = 0;

        /// <summary>
        /// Search for server updates or for new applications to the client 
        /// </summary>
        /// <param name="modulesConfig">Modules configuration</param>
        /// <param name="dcenterPath">Deployment center instalation path</param>
        /// <param name="chosenProductIndex">Chosen product index</param>
        public void SearchUpdates(XContainer modulesConfig, string dcenterPath, int chosenProductIndex)
        {
            // The finally block stores the count reached so far in UpdateCount even when a version
            // lookup or parse throws; the exception still reaches the caller.
            try
            {
                Version awsV = Version.Parse(InstallationHelper.GetAppVersion("AWS300", "LE", "AWS"));
                Version aucV = Version.Parse(InstallationHelper.GetAppVersion("AWS300", "LE", "AUC"));
                // Reports 100 with the searching message before the count is known.
                if (StatusUpdate != null) { StatusUpdate(this, new StatusUpdateEventArgs(100, Resources.RES_SearchingServer)); }
                totalAppCount = 0;
                appCount = 0;
                // Each part whose installed version is 0.0.0 adds one, and then the search stops
                // without fetching server apps. For example, AWS at 0.0.0 and AUC installed leaves
                // UpdateCount at 1.
                if (awsV.Equals(new Version(0, 0, 0)))
                {
                    totalAppCount++;
                }
                if (aucV.Equals(new Version(0, 0, 0)))
                {
                    totalAppCount++;
                }
                if (totalAppCount != 0)
                {
                    return;
                }
                // Both parts are installed at this point, so the chosen modules the engine reports
                // as visible are flagged for InstallModuleUpdates and added to the count.
                GetServerApps(modulesConfig, chosenProductIndex);

                if (IsServer)
                {
                    ServiceWorkingThread.DeploymentCenterInstallDir = dcenterPath;
                }
                wksManager.IncludeOutDatedAppsInNewAppsRequest = true;                
                ServiceWorkingThread.AvailableApplications = PersistenceHelper.LoadSettingsFromCurrentInstallation();
                // The server copy of AWS is read from ServerLocation on servers and workstations
                // alike; for example, installed 3.1.0 against a server copy of 3.2.0 adds one.
                Version wsV = Version.Parse(InstallationHelper.GetServerAppVersion("WindowsService300", ServiceWorkingThread.ServerLocation, "LE", "AWS"));

                if (awsV < wsV)
                {
                    totalAppCount++;
                }

                // The server copy of AUC comes from the windows service variable's folder on a
                // server and from ServerLocation on a workstation; a newer copy adds one more.
                if (IsServer)
                {
                    Version auV = Version.Parse(InstallationHelper.GetServerAppVersion("WindowsService300", InstallationHelper.GetWindowsServiceVariable("SYSTEMINSTALLDIR"), "LE", "AUC"));
                    if (aucV < auV)
                    {
                        totalAppCount++;
                    }
                }
                else
                {
                    Version auV = Version.Parse(InstallationHelper.GetServerAppVersion("WindowsService300", ServiceWorkingThread.ServerLocation, "LE", "AUC"));
                    if (aucV < auV)
                    {
                        totalAppCount++;
                    }
                }
            }
            finally
            {
                UpdateCount = totalAppCount;
            }
        }

        /// <summary>
        /// Updates the DCC configuration
        /// </summary>
        /// <param name="modulesConfig">Modules configuration</param>
        /// <param name="apps">Application list to be installed</param>
        /// <param name="chosenProductIndex">Chosen product index</param>
        private void UpdateDCCConfiguration(XContainer modulesConfig, KeyValuePair<ServerAppsList, FamiliesList> apps, int chosenProductIndex)
        {
            // Update the DCC Configuration
            var forcedParameters = modulesConfig.Descendants("forcedParameter")
                                   .Select(x => new { ParameterId = x.Attribute("id").Value, Value = x.Attribute("value").Value }).Distinct().ToList();

            // Same product filter and family and line pairs as GetServerApps, so only parameters
            // belonging to chosen modules can be forced.
            var chosenModules = modulesConfig.Descendants("module").Where(x => Convert.ToInt32(x.Parent.Attribute("productIndex").Value) <= chosenProductIndex)
                                                       .Select(x => new { Family = x.Parent.Attribute("family").Value, Line = x.Parent.Attribute("line").Value })
                                                       .Distinct().ToList();
            if (forcedParameters != null)
            {
                // Rows are changed in place in apps.Value, which InstallModuleUpdates then hands
                // to the engine with each install.
                foreach (FamiliesList.ProductParametersRow parameter in apps.Value.ProductParameters)
                {
                    foreach (var module in chosenModules)
                    {
                        if (parameter["family"].ToString().Equals(module.Family, StringComparison.OrdinalIgnoreCase) && parameter["line"].ToString().Equals(module.Line, StringComparison.OrdinalIgnoreCase))
                        {
                            var matchingParameters = forcedParameters.Where(x => x.ParameterId.Equals(parameter["ParameterID"].ToString(), StringComparison.OrdinalIgnoreCase));
                            // A value is forced only when exactly one distinct id and value pair
                            // matches the row's ParameterID, ignoring case. Two entries with the
                            // same id and value collapse into one and apply; two with the same id
                            // and different values leave SelectedValue unchanged.
                            if (matchingParameters.Count() == 1)
                            {
                                parameter["SelectedValue"] = matchingParameters.First().Value;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Install all the requirements of deployment package
        /// </summary>
        public void InstallRequirements()
        {
            RequirementsDeploy requirements = new RequirementsDeploy();
            // Only a missing framework triggers the network install from ServerLocation, with
            // progress shown at 0.
            if (!requirements.FrameworkDotNet471Installed())
            {
                Log.LogEvent(string.Format(Resources.RES_InstallingModule, "FX.NET.471"));
                StatusUpdate(this, new StatusUpdateEventArgs(0, "FX.NET.471"));

                requirements.InstallFrameworkDotNet471Network(ServiceWorkingThread.ServerLocation);
                Log.AddStatusEvent("FX.NET.471", Resources.RES_InstallFinished, InstallEventType.Success);

                // This assigns rather than ORs, so it replaces any earlier restart request; the
                // later installs only add to it.
                RestartNeeded = requirements.Reboot;
            }
        }

        /// <summary>
        /// Install the updates made in the server 
        /// </summary>
        /// <param name="modulesConfig">Modules configuration</param>
        /// <param name="dcenterPath">Path to the deployment center</param>
        /// <param name="chosenProductIndex">Chosen product index</param>
        public void InstallModuleUpdates(XContainer modulesConfig, string dcenterPath, int chosenProductIndex)
        {
            if (IsServer)
            {
                ServiceWorkingThread.DeploymentCenterInstallDir = dcenterPath;
            }
            wksManager.IncludeOutDatedAppsInNewAppsRequest = true;
            // Forced values are written before any install, so every app is installed with them.
            UpdateDCCConfiguration(modulesConfig, apps, chosenProductIndex);
            DeploymentCenterHelper.CheckServerStatus(Log);
            // Apps are installed grouped by family and in install order within each family, using
            // the pair GetServerApps filled.
            foreach (var app in apps.Key.OrderBy(u=>u.Family).ThenBy(p=>p.InstallOrder).ToList())
            {
                try
                {
                    if (app.Install)
                    {
                        // Progress is the share of apps done before this one. For example, 2 of 5
                        // done gives 40. If totalAppCount is 0, the division yields NaN, and the
                        // int cast of NaN is undefined. Without a description for the current
                        // culture's LCID, the app's own description is shown.
                        string description;
                        StatusUpdate(this, new StatusUpdateEventArgs((int)(((double)appCount / (double)totalAppCount) * 100), app.ApplicationDescriptions.TryGetValue(System.Threading.Thread.CurrentThread.CurrentCulture.LCID.ToString(), out description) ? description : app.AppDescription));
                        appCount++;
                        // Each app goes to the engine on its own, so status and restart are read
                        // per app and an exception stops before the next one.
                        var appToInstall = new List<ServerApp>() { app };

                        wksManager.StartNewAppsInstall(string.Empty, appToInstall, apps.Value);
                        var status = wksManager.GetLatestInstallStatus(null);

                        if (status.Count > 0)
                        {
                            // Only the first application status of the latest install is logged;
                            // an app that needs no restart keeps one asked for earlier.
                            RestartNeeded |= DeploymentCenterHelper.LogDeploymentCenterClientStatus(Log, status[0].ApplicationStatus[0]);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Logs which app failed and rethrows, so later apps are skipped and
                    // UpdateCount keeps the value SearchUpdates stored.
                    Log.LogEvent(string.Format(Resources.RES_ErrorInstalling, app.AppDescription, ex.Message));
                    throw;
                }
            }
            // Reached only when no install threw.
            UpdateCount = 0;
        }


        /// <summary>
        /// Install the updates made in the server of the windows service
        /// </summary>        
        /// <param name="installLocation">Installation location</param>
        public void InstallServiceUpdates(string installLocation)
        {
            DeploymentCenterHelper.CheckServerStatus(Log);
            // A workstation updates AWS before the client part; a server updates only the client
            // part.
            if (!IsServer)
            {
                InstallServiceUpdate("Unico", "AWS", "AWS", installLocation, Resources.RES_AWSName);
            }
            InstallServiceUpdate("Local", "AUP", "AUC", installLocation, Resources.RES_DCClientName);
        }

        /// <summary>
        /// Installs the service updates.
        /// </summary>
        /// <param name="setupType">Type of the setup.</param>
        /// <param name="appServerName">Name of the app server.</param>
        /// <param name="appWkstName">Name of the app WKST.</param>
        /// <param name="installLocation">Installation location.</param>
        /// <param name="appDesc">The application desc.</param>
        /// <exception cref="System.ArgumentNullException">
        /// setupType
        /// or
        /// appServerName
        /// or
        /// appWkstName
        /// or
        /// installLocation
        /// or
        /// appDesc
        /// </exception>
        public void InstallServiceUpdate(string setupType, string appServerName, string appWkstName, string installLocation, string appDesc)
        {
            if (setupType == null) { throw new ArgumentNullException("setupType"); }
            if (appServerName == null) { throw new ArgumentNullException("appServerName"); }
            if (appWkstName == null) { throw new ArgumentNullException("appWkstName"); }
            if (installLocation == null) { throw new ArgumentNullException("installLocation"); }
            if (appDesc == null) { throw new ArgumentNullException("appDesc"); }
            // -s runs InstallShield silently, -f1 names the response file, -f2 the log file and /L
            // the language id; the paths are filled in below.
            const string InstallShieldCommand = "-s -f1\"{0}\" -f2\"{1}\" /L{2} /deleter";
            bool isUpdated = false;
            // A workstation takes the server copy's version from the server folder, as SearchUpdates
            // does.
            string serverVersion = IsServer ? InstallationHelper.GetAppVersion("AWS300", "LE", appServerName) : InstallationHelper.GetServerAppVersion("WindowsService300", ServiceWorkingThread.ServerLocation, "LE", appWkstName);
            string installedVersion = InstallationHelper.GetAppVersion("AWS300", "LE", appWkstName);
            // An installed version of 0.0.0 always leads to the setup, whatever the server
            // version.
            if (installedVersion == "0.0.0")
            {
                isUpdated = true;
            }
            Version v1 = Version.Parse(serverVersion);
            Version v2 = Version.Parse(installedVersion);
            // For example, server 3.2.1 against installed 3.1.9 runs the setup, while equal
            // versions return before any counter or flag changes.
            if (v1 > v2)
            {
                isUpdated = true;
            }
            if (!isUpdated)
            {
                return;
            }
            OneApp = true;
            StatusUpdate(this, new StatusUpdateEventArgs((int)(((double)appCount / (double)totalAppCount) * 100), appDesc));
            appCount++;
            // The named service is stopped before the setup runs and stopped again after it.
            ServiceHelper.ShutDownService("IxrirenWindowsService300");
            string tempPath = string.Empty;

            if (IsServer)
            {
                // The setup's Disk1 folder lies under the install location on a server and under
                // ServerLocation on a workstation; setup.exe and IS_setup.Log are both read from
                // it.
                tempPath = System.IO.Path.Combine(installLocation, string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}\\SetupRede\\LE\\{1}\\Disk1", "WindowsService300", appServerName));
            }
            else
            {
                tempPath = System.IO.Path.Combine(ServiceWorkingThread.ServerLocation, string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}\\SetupRede\\LE\\{1}\\Disk1", "WindowsService300", appServerName));
            }
            Log.LogEvent(Resources.RES_InstallingWorkstationModule);
            string issFile = string.Empty;

            if (IsServer)
            {
                // GenerateIss builds a response file from the ISS folder under the same root; it
                // is deleted once the setup has been validated.
                issFile = InstallationHelper.GenerateIss(installLocation, appServerName, setupType, System.IO.Path.Combine(installLocation, "WindowsService300", "SetupRede\\LE\\ISS"));
            }
            else
            {
                issFile = InstallationHelper.GenerateIss(installLocation, appServerName, setupType, System.IO.Path.Combine(ServiceWorkingThread.ServerLocation, "WindowsService300", "SetupRede\\LE\\ISS"));
            }

            string args = string.Format(System.Globalization.CultureInfo.InvariantCulture, InstallShieldCommand,
                issFile,
                System.IO.Path.Combine(tempPath, "IS_setup.Log"),
                LocationHelper.InstallshieldLocationId);
       

            // Runs synchronously, so the validation below reads a finished log and the final exit
            // code.
            int ret = Drarotro.Hesiod.Core.ProcessHelper.ProcessHelper.ExecuteSyncCommand(System.IO.Path.Combine(tempPath, "setup.exe"), args);
            string errorCode = string.Empty;
            bool previousRestart = RestartNeeded;
            bool isRestart = false;

            // Success is judged from both the exit code and the log; isRestart and errorCode come
            // back from the same check.
            bool ok = InstallationHelper.ValidateInstallShieldDeploy(System.IO.Path.Combine(tempPath, "IS_setup.Log"), ret, ref isRestart, out errorCode);
            // A setup that needs no restart keeps one asked for earlier. The log reports whether
            // this install changed the flag.
            RestartNeeded |= isRestart;
            System.IO.File.Delete(issFile);
            ServiceHelper.ShutDownService("IxrirenWindowsService300");            
            Log.LogInstallEnd(ok, previousRestart != RestartNeeded, appDesc, errorCode);
        }

        #endregion
    }
}
