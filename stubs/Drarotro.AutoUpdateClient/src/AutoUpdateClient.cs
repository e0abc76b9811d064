// Stand-in for the maker's Drarotro.AutoUpdateClient library (Core, Engine): the workstation engine, which installs
// on this machine the applications a server published in its shared install folder. It reads the server's
// deployment center folder (<share>/WindowsService300/AutoUpdate/, or DeploymentCenterInstallDir on a server):
// Configuration/ServerAppsList.xml (ProductManager.DumpServerAppsList), Configuration/NewApplicationsList.xml (a
// FamiliesList) and Configuration/AutoUpdateConfiguration.xml; and the packages the server keeps for workstations
// in <share>/Upgrade/<Family>/<Line>/<App>/ (a package and its release notes, as DeployManager copies them).
namespace Drarotro.AutoUpdateClient.Core
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Drarotro.AutoUpdate.Core.Configuration;
    using Drarotro.AutoUpdate.Engine.Deployment;
    using Drarotro.AutoUpdateClient.Engine;

    /// <summary>The applications installed on the server.</summary>
    public class ServerAppsList : List<ServerApp>
    {
    }

    /// <summary>An application installed on the server.</summary>
    public class ServerApp
    {
        /// <summary>Gets or sets the family.</summary>
        public string Family { get; set; }

        /// <summary>Gets or sets the line.</summary>
        public string Line { get; set; }

        /// <summary>Gets or sets the application (module).</summary>
        public string App { get; set; }

        /// <summary>Gets or sets the version installed on the server.</summary>
        public string Version { get; set; }

        /// <summary>Gets or sets the folder of the share holding the application's packages (Upgrade\Family\Line\App).</summary>
        public string KeyDisk { get; set; }

        /// <summary>Gets or sets the description.</summary>
        public string AppDescription { get; set; }

        /// <summary>Gets or sets the install order within the family.</summary>
        public int InstallOrder { get; set; }

        /// <summary>Gets or sets whether the application is to be installed.</summary>
        public bool Install { get; set; }

        /// <summary>Gets or sets the server's install folder below its TAG_PATH (empty when the same).</summary>
        public string RelativePath { get; set; }

        /// <summary>Gets the descriptions by culture LCID (as text); any culture without its own gets <see cref="AppDescription"/>.</summary>
        public Descriptions ApplicationDescriptions { get; }

        /// <summary>Creates an application.</summary>
        public ServerApp() => ApplicationDescriptions = new Descriptions(this);

        /// <summary>Descriptions by culture.</summary>
        public class Descriptions : Dictionary<string, string>
        {
            private readonly ServerApp app;

            internal Descriptions(ServerApp app) => this.app = app;

            /// <summary>Gets or sets the description for the culture <paramref name="lcid"/>.</summary>
            public new string this[string lcid] { get => TryGetValue(lcid, out string d) ? d : app.AppDescription; set => base[lcid] = value; }
        }
    }

    /// <summary>The state of the deployment center an installation depends on.</summary>
    public static class PersistenceHelper
    {
        /// <summary>True while the deployment center installs a release: the last line of its Logs/AutoUpdateStatus.log
        /// (StatusManager) says Installing.</summary>
        public static bool InstallationInProgress()
        {
            string log = Path.Combine(ServiceWorkingThread.Folder, "Logs", "AutoUpdateStatus.log");
            return File.Exists(log) && File.ReadAllLines(log).Where(l => l.Length > 0).Select(l => l.Split('\t')).LastOrDefault()?[1] == AutoUpdateStatus.Installing.ToString();
        }

        /// <summary>True when an administrator switched the deployment center off (IsActive false in its configuration).</summary>
        public static bool InstallationLockedByAdmin() => LoadSettingsFromCurrentInstallation()?.IsActive == false;

        /// <summary>Loads the deployment center's Configuration/AutoUpdateConfiguration.xml; null when there is none.</summary>
        public static AutoUpdateConfiguration LoadSettingsFromCurrentInstallation()
        {
            string file = Path.Combine(ServiceWorkingThread.Folder, "Configuration", "AutoUpdateConfiguration.xml");
            return File.Exists(file) ? AutoUpdateConfiguration.Load(file) : null;
        }
    }
}

namespace Drarotro.AutoUpdateClient.Engine
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using Drarotro.AutoUpdate.Core;
    using Drarotro.AutoUpdate.Core.Configuration;
    using Drarotro.AutoUpdate.Core.Deploy;
    using Drarotro.AutoUpdate.Core.ServiceContracts;
    using Drarotro.AutoUpdate.Engine.Deployment;
    using Drarotro.AutoUpdate.Engine.Entities;
    using Drarotro.AutoUpdateClient.Core;
    using Drarotro.Hesiod.DataModel.Communication.Specific;
    using Microsoft.Win32;

    /// <summary>Settings of the engine.</summary>
    public static class ServiceWorkingThread
    {
        /// <summary>Whether this machine is the server.</summary>
        public static bool isServer;

        /// <summary>Whether the share is read under the saved service account (kept; this engine reads as the current user).</summary>
        public static bool UseImpersonation;

        /// <summary>The server's shared install folder (a workstation's source).</summary>
        public static string ServerLocation;

        /// <summary>The deployment center folder on a server.</summary>
        public static string DeploymentCenterInstallDir;

        /// <summary>The deployment center settings in force.</summary>
        public static AutoUpdateConfiguration AvailableApplications;

        /// <summary>Gets the deployment center folder read: DeploymentCenterInstallDir (else the registered one) on a server,
        /// <c>&lt;ServerLocation&gt;/WindowsService300/AutoUpdate</c> on a workstation.</summary>
        internal static string Folder => DeployHelper.LocalPath(isServer
            ? (string.IsNullOrEmpty(DeploymentCenterInstallDir) ? AutoUpdateRegistry.DeploymentCenterFolder : DeploymentCenterInstallDir)
            : Path.Combine(ServerLocation ?? string.Empty, "WindowsService300", "AutoUpdate"));
    }

    /// <summary>The outcome of one install run.</summary>
    public class InstallStatus
    {
        /// <summary>Gets when the run ended.</summary>
        public DateTime Date { get; } = DateTime.Now;

        /// <summary>Gets the status of each application of the run.</summary>
        public List<ApplicationStatus> ApplicationStatus { get; } = new List<ApplicationStatus>();
    }

    /// <summary>The engine's requests: what the server offers, and installing it here.</summary>
    public class CommunicationServer
    {
        private readonly List<InstallStatus> history = new List<InstallStatus>();

        /// <summary>Gets or sets whether applications installed here in an older version are offered too (else only new ones).</summary>
        public bool IncludeOutDatedAppsInNewAppsRequest { get; set; }

        /// <summary>Returns the server's applications not installed here (and, with <see cref="IncludeOutDatedAppsInNewAppsRequest"/>,
        /// those installed in an older version), with the server's NewApplicationsList; missing files give empty lists.</summary>
        public KeyValuePair<ServerAppsList, FamiliesList> GetNewServerApps(object session)
        {
            string config = Path.Combine(ServiceWorkingThread.Folder, "Configuration");
            var families = new FamiliesList();
            var apps = new ServerAppsList();
            if (File.Exists(Path.Combine(config, "NewApplicationsList.xml")))
            {
                families.ReadXml(Path.Combine(config, "NewApplicationsList.xml"));
            }

            if (File.Exists(Path.Combine(config, "ServerAppsList.xml")))
            {
                foreach (var e in XDocument.Load(Path.Combine(config, "ServerAppsList.xml")).Root.Elements("App"))
                {
                    var app = new ServerApp { Family = (string)e.Attribute("Family"), Line = (string)e.Attribute("Line"), App = (string)e.Attribute("App"), Version = (string)e.Attribute("Version"), AppDescription = (string)e.Attribute("Description") };
                    app.InstallOrder = int.TryParse((string)e.Attribute("InstallOrder"), out int order) ? order : 0;
                    app.KeyDisk = string.Join("\\", "Upgrade", app.Family, app.Line, app.App);
                    string root = TagPath(families, app), dir = DeployHelper.LocalPath((string)e.Attribute("InstallDir") ?? string.Empty);
                    app.RelativePath = root != null && dir.StartsWith(root, StringComparison.OrdinalIgnoreCase) ? dir.Substring(root.Length).Trim(Path.DirectorySeparatorChar) : string.Empty;
                    Version here = LocalVersion(app), there = System.Version.TryParse(app.Version, out there) ? there : new Version(0, 0);
                    if (here == null || (IncludeOutDatedAppsInNewAppsRequest && here < there))
                    {
                        apps.Add(app);
                    }
                }
            }

            return new KeyValuePair<ServerAppsList, FamiliesList>(apps, families);
        }

        /// <summary>True when the application is in the server's NewApplicationsList (its licence covers it) and the share
        /// holds its packages in <paramref name="keyDisk"/>.</summary>
        public bool IsModuleVisible(object session, FamiliesList families, string family, string line, string app, string keyDisk) =>
            families.Applications.Any(r => Same(r.Family, family) && Same(r.Line, line) && Same(r.Application, app))
            && Directory.Exists(Path.Combine(Share, DeployHelper.LocalPath(keyDisk)));

        /// <summary>Installs <paramref name="apps"/> here, each from its release notes and package in the share's KeyDisk folder
        /// (the notes whose Version is the server's, naming the package in its Package attribute), into its family and line's
        /// TAG_PATH parameter (then the server's folder below it) with <see cref="DeployManager"/>; the outcome is kept for
        /// <see cref="GetLatestInstallStatus"/>: UpToDate when this version is already here, Installed, or Error.</summary>
        public void StartNewAppsInstall(string session, List<ServerApp> apps, FamiliesList families)
        {
            var run = new InstallStatus();
            foreach (var app in apps)
            {
                var status = new ApplicationStatus { ApplicationDescription = app.AppDescription, InstallState = InstallationState.Installing };
                run.ApplicationStatus.Add(status);
                try
                {
                    if (System.Version.TryParse(app.Version, out Version v) && LocalVersion(app) >= v)
                    {
                        status.InstallState = InstallationState.UpToDate;
                        continue;
                    }

                    string root = TagPath(families, app) ?? throw new InvalidOperationException("No TAG_PATH parameter for " + app.Family + "/" + app.Line);
                    string folder = Path.Combine(Share, DeployHelper.LocalPath(app.KeyDisk));
                    var notes = Directory.Exists(folder) ? Directory.GetFiles(folder, "*.xml").FirstOrDefault(f => (string)XDocument.Load(f).Root.Attribute("Version") == app.Version) : null;
                    if (notes == null)
                    {
                        throw new FileNotFoundException("No release notes of " + app.App + " " + app.Version + " in " + folder);
                    }

                    var definition = new ApplicationDefinition { Family = app.Family, Line = app.Line, Application = app.App, InstallDir = root, RelativePackagePath = app.RelativePath };
                    var deploy = new DeployManager(null, ReleaseType.Application, SetupType.Local, null, Path.Combine(folder, (string)XDocument.Load(notes).Root.Attribute("Package") ?? string.Empty), notes, null, definition, null, null, new List<InstallTypeEnum> { InstallTypeEnum.Internal }, null);
                    deploy.Deploy();
                    deploy.ValidateDeploy();
                    status.InstallState = InstallationState.Installed;
                }
                catch (Exception ex)
                {
                    status.InstallState = InstallationState.Error;
                    status.InstallError = ex.Message;
                }
            }

            history.Insert(0, run);
        }

        /// <summary>Returns the install runs of this engine, the latest first.</summary>
        public List<InstallStatus> GetLatestInstallStatus(object session) => history;

        private static string Share => Path.GetFullPath(Path.Combine(ServiceWorkingThread.Folder, "..", ".."));

        private static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        private static string TagPath(FamiliesList families, ServerApp app)
        {
            var p = families?.ProductParameters.FirstOrDefault(r => Same(r.Family, app.Family) && Same(r.Line, app.Line) && Same(r.ParameterID, "TAG_PATH"));
            string path = string.IsNullOrEmpty(p?.SelectedValue) ? p?.DefaultValue : p.SelectedValue;
            return string.IsNullOrEmpty(path) ? null : DeployHelper.LocalPath(path).TrimEnd(Path.DirectorySeparatorChar);
        }

        private static Version LocalVersion(ServerApp app)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(string.Join("\\", AutoUpdateRegistry.ApplicationsKeyPath, app.Family, app.Line, app.App)))
            {
                return System.Version.TryParse(key?.GetValue("VERSION") as string, out Version v) ? v : null;
            }
        }
    }

    /// <summary>The .NET Framework 4.7.1 prerequisite.</summary>
    public class RequirementsDeploy
    {
        /// <summary>The offline installer looked for in the share's Requisits folder.</summary>
        public const string FrameworkSetup = "NDP471-KB4033342-x86-x64-AllOS-ENU.exe";

        /// <summary>Gets whether the framework install asked for a reboot.</summary>
        public bool Reboot { get; private set; }

        /// <summary>True on Mono (which provides the 4.7.1 API) or when the registry's NDP\v4\Full Release is at least 461308.</summary>
        public bool FrameworkDotNet471Installed()
        {
            if (Type.GetType("Mono.Runtime") != null)
            {
                return true;
            }

            using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full"))
            {
                return key?.GetValue("Release") is int release && release >= 461308;
            }
        }

        /// <summary>Runs <c>&lt;folder&gt;/Requisits/</c><see cref="FrameworkSetup"/> quietly; exit code 3010 or 1641 sets
        /// <see cref="Reboot"/>, any other but 0 throws.</summary>
        public void InstallFrameworkDotNet471Network(string folder)
        {
            string setup = Path.Combine(DeployHelper.LocalPath(folder ?? string.Empty), "Requisits", FrameworkSetup);
            if (!File.Exists(setup))
            {
                throw new FileNotFoundException("The .NET Framework 4.7.1 setup is missing: " + setup, setup);
            }

            int code = Hesiod.Core.ProcessHelper.ProcessHelper.ExecuteSyncCommand(setup, "/q /norestart");
            if (code != 0 && code != 3010 && code != 1641)
            {
                throw new InvalidOperationException(setup + " ended with exit code " + code);
            }

            Reboot = code != 0;
        }
    }
}
