// Stand-in for the maker's Drarotro.AutoUpdate library (Core.Configuration): the deployment center's
// settings, saved and loaded as XML with XmlSerializer.
namespace Drarotro.AutoUpdate.Core.Configuration
{
    using System.Collections.Generic;
    using System.IO;
    using System.Xml.Serialization;
    using Drarotro.AutoUpdate.Core.Deploy;
    using Drarotro.Hesiod.Core.Configuration;
    using Drarotro.Hesiod.DataModel.Extensibility.Configuration;

    /// <summary>The deployment center's settings.</summary>
    public class AutoUpdateConfiguration
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(AutoUpdateConfiguration));
        private string path = AutoUpdateRegistry.DeploymentCenterFolder;

        /// <summary>Gets or sets the deployment center folder (ends with a separator; backslashes become
        /// slashes off Windows). A new configuration holds the folder of <see cref="AutoUpdateRegistry"/>.</summary>
        public string Path { get => path; set => path = DeployHelper.LocalPath(value); }

        /// <summary>Gets or sets the deployment center service URL.</summary>
        public string WebServiceURL { get; set; }

        /// <summary>Gets or sets the client version sent to the service.</summary>
        public string Version { get; set; }

        /// <summary>Gets or sets whether automatic updates are active.</summary>
        public bool IsActive { get; set; }

        /// <summary>Gets or sets the proxy used to reach the service.</summary>
        public ProxyConfiguration ProxyConfig { get; set; } = new ProxyConfiguration();

        /// <summary>Gets or sets the account the service runs installs under.</summary>
        public AuthenticationConfiguration AuthenticationConfig { get; set; }

        /// <summary>Gets or sets what is updated and where it is downloaded.</summary>
        public UpdateConfiguration UpdateConfig { get; set; }

        /// <summary>Gets or sets the mail notifications.</summary>
        public NotificationConfiguration NotificationConfig { get; set; }

        /// <summary>Gets or sets when updates are searched.</summary>
        public ScheduleConfiguration ScheduleConfig { get; set; }

        /// <summary>Gets or sets the licences.</summary>
        public LicensesList Licenses { get; set; } = new LicensesList();

        /// <summary>Gets or sets the product groups.</summary>
        public List<string> Groups { get; set; } = new List<string>();

        /// <summary>Gets or sets the modules (FAMILY-LINE-MODULE).</summary>
        public List<string> Modules { get; set; } = new List<string>();

        /// <summary>Loads the configuration saved at <paramref name="fileName"/>.</summary>
        public static AutoUpdateConfiguration Load(string fileName)
        {
            using (var stream = File.OpenRead(DeployHelper.LocalPath(fileName)))
            {
                return (AutoUpdateConfiguration)Serializer.Deserialize(stream);
            }
        }

        /// <summary>Saves the configuration at <paramref name="fileName"/>, creating its folder.</summary>
        public void Save(string fileName)
        {
            fileName = DeployHelper.LocalPath(fileName);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(fileName)));
            using (var stream = File.Create(fileName))
            {
                Serializer.Serialize(stream, this);
            }
        }
    }

    /// <summary>The licences of a configuration.</summary>
    public class LicensesList : List<string>
    {
    }

    /// <summary>A proxy server.</summary>
    public class ProxyConfiguration
    {
        /// <summary>Gets or sets whether the proxy is used.</summary>
        public bool Enabled { get; set; }

        /// <summary>Gets or sets whether the proxy needs credentials (they are also sent when a login is set).</summary>
        public bool Authentification { get; set; }

        /// <summary>Gets or sets the proxy host.</summary>
        public string Server { get; set; }

        /// <summary>Gets or sets the proxy port.</summary>
        public long Port { get; set; }

        /// <summary>Gets or sets the user.</summary>
        public string Login { get; set; }

        /// <summary>Gets or sets the password.</summary>
        public string Password { get; set; }

        /// <summary>Gets or sets the user's domain.</summary>
        public string Domain { get; set; }
    }

    /// <summary>The account installs run under.</summary>
    public class AuthenticationConfiguration
    {
        /// <summary>Gets or sets whether the account is used.</summary>
        public bool Enabled { get; set; }

        /// <summary>Gets or sets the domain.</summary>
        public string Domain { get; set; }

        /// <summary>Gets or sets the user.</summary>
        public string Login { get; set; }

        /// <summary>Gets or sets the password.</summary>
        public string Password { get; set; }
    }

    /// <summary>What is updated and where packages are downloaded.</summary>
    public class UpdateConfiguration
    {
        /// <summary>Gets or sets the update mode (0: download and install).</summary>
        public int AutoUpdateSetting { get; set; }

        /// <summary>Gets or sets the download folder.</summary>
        public string DownloadPath { get; set; }

        /// <summary>Gets or sets whether third-party products are updated.</summary>
        public bool ThirdPartyProducts { get; set; }

        /// <summary>Gets or sets whether only fixes of reported problems are taken.</summary>
        public bool OnlyMyProblems { get; set; }

        /// <summary>Gets or sets whether recommended releases are also taken.</summary>
        public bool AlsoRecommended { get; set; }

        /// <summary>Gets or sets the application lines that are updated.</summary>
        public ApplicationsList Applications { get; set; }
    }

    /// <summary>Mail notifications of the deployment center.</summary>
    public class NotificationConfiguration
    {
        /// <summary>Gets or sets whether notifications are sent.</summary>
        public bool NotificationEnabled { get; set; }

        /// <summary>Gets or sets whether the default mail settings are used.</summary>
        public bool UseByOmissionConfiguration { get; set; }

        /// <summary>Gets or sets the recipient.</summary>
        public string To { get; set; }

        /// <summary>Gets or sets the sender.</summary>
        public string From { get; set; }

        /// <summary>Gets or sets the subject.</summary>
        public string Subject { get; set; }
    }
}
