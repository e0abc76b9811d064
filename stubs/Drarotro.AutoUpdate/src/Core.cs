// Stand-in for the maker's Drarotro.AutoUpdate library (Core, Core.ServiceContracts, Core.Deploy,
// Core.Communication, Core.Products): where the deployment engine keeps its state, and shared helpers.
namespace Drarotro.AutoUpdate.Core
{
    using System;
    using System.IO;
    using Drarotro.AutoUpdate.Core.Deploy;
    using Drarotro.Hesiod.Core.Registry;
    using Microsoft.Win32;

    /// <summary>The deployment engine's registry keys (under HKEY_LOCAL_MACHINE).</summary>
    public static class AutoUpdateRegistry
    {
        /// <summary>The deployment center's key; its PATH value names the deployment center folder.</summary>
        public const string ServerKeyPath = RegistryProxy.ServicesRegKeyPath + @"\Cegid AutoUpdate";

        /// <summary>Installed applications: Applications\family\line\application, with NAME (family\line\application), VERSION, DESCRIPTION,
        /// INSTALLORDER and INSTALLDIR values (as InstallationHelper.GetAppVersion reads VERSION).</summary>
        public const string ApplicationsKeyPath = ServerKeyPath + @"\Applications";

        /// <summary>Gets the deployment center folder, ending with a separator: the PATH value written by the
        /// last deploy, else the common application data folder's Ixriren/AutoUpdate.</summary>
        public static string DeploymentCenterFolder
        {
            get
            {
                string path;
                using (var key = Registry.LocalMachine.OpenSubKey(ServerKeyPath))
                {
                    path = key?.GetValue("PATH") as string;
                }

                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Ixriren", "AutoUpdate");
                }

                return DeployHelper.LocalPath(path).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            }
        }
    }
}

namespace Drarotro.AutoUpdate.Core.ServiceContracts
{
    /// <summary>Where an application's installation stands.</summary>
    public enum InstallationState { Pending, Installing, Installed, UpToDate, Error }

    /// <summary>The installation status of one application.</summary>
    public class ApplicationStatus
    {
        /// <summary>Gets or sets the state.</summary>
        public InstallationState InstallState { get; set; }

        /// <summary>Gets or sets the application's description.</summary>
        public string ApplicationDescription { get; set; }

        /// <summary>Gets or sets the error of a failed installation.</summary>
        public string InstallError { get; set; }
    }
}

namespace Drarotro.AutoUpdate.Core.Deploy
{
    using System.IO;

    /// <summary>Path helpers of the deployment engine.</summary>
    public static class DeployHelper
    {
        /// <summary>Gets the system temporary folder, ending with a separator.</summary>
        public static string WindowsTempFolder => Path.GetTempPath().TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;

        /// <summary>Returns <paramref name="path"/> with Windows separators turned into this system's.</summary>
        public static string LocalPath(string path) => path?.Replace('\\', Path.DirectorySeparatorChar);
    }
}

namespace Drarotro.AutoUpdate.Core.Communication
{
    using System.Net;
    using Drarotro.AutoUpdate.Core.Configuration;

    /// <summary>Creates the HTTP requests of the deployment engine.</summary>
    public static class WebRequestFactory
    {
        /// <summary>Creates a request for <paramref name="url"/> through <paramref name="proxy"/> when it is enabled
        /// (with credentials when it asks for them or names a login), else direct; timeouts in milliseconds.</summary>
        public static HttpWebRequest Create(string url, ProxyConfiguration proxy, int timeout)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Timeout = request.ReadWriteTimeout = timeout > 0 ? timeout : 100000;
            request.Proxy = null;
            if (proxy != null && proxy.Enabled)
            {
                var webProxy = new WebProxy(proxy.Server, (int)proxy.Port);
                if (proxy.Authentification || !string.IsNullOrEmpty(proxy.Login))
                {
                    webProxy.Credentials = new NetworkCredential(proxy.Login, proxy.Password, proxy.Domain);
                }

                request.Proxy = webProxy;
            }

            return request;
        }
    }
}

namespace Drarotro.AutoUpdate.Core.Products
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using Drarotro.AutoUpdate.Core.Configuration;
    using Microsoft.Win32;

    /// <summary>The applications installed on this server.</summary>
    public class ProductManager
    {
        /// <summary>
        /// Writes the server's installed applications, as registered by the deploys, to
        /// <c>&lt;deployment center folder&gt;Configuration/ServerAppsList.xml</c>, next to NewApplicationsList.xml
        /// (the FamiliesList of the applications to install). The file, read by the workstation engine:
        /// <code>&lt;ServerApps&gt;&lt;App Family="ERP100" Line="LE" App="ERP" Version="10.0.2" Description="…" InstallOrder="1" InstallDir="…"/&gt;…&lt;/ServerApps&gt;</code>
        /// </summary>
        public void DumpServerAppsList()
        {
            var root = new XElement("ServerApps");
            using (var apps = Registry.LocalMachine.OpenSubKey(AutoUpdateRegistry.ApplicationsKeyPath))
            {
                foreach (string path in apps == null ? new string[0] : Paths(apps, 3))
                {
                    using (var key = apps.OpenSubKey(path))
                    {
                        // Key names may come back lower-cased (Mono): NAME keeps family\line\application as written.
                        string[] name = ((key.GetValue("NAME") as string) ?? path).Split('\\');
                        root.Add(new XElement(
                            "App",
                            new XAttribute("Family", name[0]),
                            new XAttribute("Line", name[1]),
                            new XAttribute("App", name[2]),
                            new XAttribute("Version", key.GetValue("VERSION") ?? "0.0.0"),
                            new XAttribute("Description", key.GetValue("DESCRIPTION") ?? name[2]),
                            new XAttribute("InstallOrder", key.GetValue("INSTALLORDER") ?? "0"),
                            new XAttribute("InstallDir", key.GetValue("INSTALLDIR") ?? string.Empty)));
                    }
                }
            }

            string folder = Path.Combine(new AutoUpdateConfiguration().Path, "Configuration");
            Directory.CreateDirectory(folder);
            root.Save(Path.Combine(folder, "ServerAppsList.xml"));
        }

        // The subkey paths (a\b\c) found depth levels under key.
        private static IEnumerable<string> Paths(RegistryKey key, int depth) => depth == 0 ? new[] { string.Empty } : key.GetSubKeyNames().SelectMany(name =>
        {
            using (var sub = key.OpenSubKey(name))
            {
                return Paths(sub, depth - 1).Select(path => path.Length == 0 ? name : name + "\\" + path).ToList();
            }
        });
    }
}
