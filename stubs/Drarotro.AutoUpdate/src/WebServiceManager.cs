// Stand-in for the maker's Drarotro.AutoUpdate library (Engine.Communication): the client of the deployment
// center service, over plain HTTP to the stand-in server (stubs/DeploymentCenter, whose Program.cs documents
// the protocol): POST <service URL>/<operation>?client=&licences=&groups=&adoption=, DataSet XML in and out.
namespace Drarotro.AutoUpdate.Engine.Communication
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Linq;
    using Drarotro.AutoUpdate.Core.Communication;
    using Drarotro.AutoUpdate.Core.Configuration;
    using Drarotro.Hesiod.DataModel.Communication.Base;
    using Drarotro.Hesiod.DataModel.Communication.Specific;

    /// <summary>Talks to the deployment center service.</summary>
    public class WebServiceManager
    {
        private readonly string serviceUrl, clientVersion;
        private readonly bool useDefaultCredentials;
        private readonly ProxyConfiguration proxy;

        /// <summary>Creates a client of <paramref name="url"/>, through <paramref name="proxyConfig"/>, sending the
        /// current user's credentials to the service when <paramref name="useDefaultCredentials"/> is set.</summary>
        public WebServiceManager(string url, string clientVersion, bool useDefaultCredentials, ProxyConfiguration proxyConfig)
        {
            serviceUrl = url.TrimEnd('/');
            this.clientVersion = clientVersion;
            this.useDefaultCredentials = useDefaultCredentials;
            proxy = proxyConfig;
        }

        /// <summary>Returns the releases newer than the installed versions in <paramref name="applications"/>.</summary>
        public UpdateList CheckForApplicationUpdates(List<string> licenseIds, List<string> groups, AppList applications, AdoptionLevel adoptionLevel)
        {
            var updates = new UpdateList();
            Send("updates", licenseIds, "&groups=" + Escape(groups) + "&adoption=" + adoptionLevel, s => applications.WriteXml(s), s => updates.ReadXml(s, XmlReadMode.IgnoreSchema));
            return updates;
        }

        /// <summary>Returns the applications the licences cover, among the configuration's modules.</summary>
        public FamiliesList GetAvailableApplications(List<string> licenseIds, AutoUpdateConfiguration autoUpdateConfig)
        {
            var families = new FamiliesList();
            Send("applications", licenseIds, "&groups=" + Escape(autoUpdateConfig?.Groups), s => Write(s, autoUpdateConfig?.Modules ?? new List<string>()), s => families.ReadXml(s, XmlReadMode.IgnoreSchema));
            return families;
        }

        /// <summary>Reports a download start; returns its transaction id.</summary>
        public string NotifyDownloadStarted(List<string> licenseIds, string releaseId, string serverId) =>
            Notify("DownloadStarted", licenseIds, "ReleaseID=" + releaseId, "ServerID=" + serverId);

        /// <summary>Reports the end of download <paramref name="downloadId"/>; returns the service's transaction id.</summary>
        public string NotifyDownloadFinished(List<string> licenseIds, string downloadId) =>
            Notify("DownloadFinished", licenseIds, "TransactionID=" + downloadId);

        /// <summary>Reports a failed download; returns the service's transaction id.</summary>
        public string NotifyDownloadError(List<string> licenseIds, string productId, string releaseId, string downloadId, Exception ex) =>
            Notify("DownloadError", licenseIds, "ProductID=" + productId, "ReleaseID=" + releaseId, "TransactionID=" + downloadId, "Error=" + ex?.Message);

        /// <summary>Reports an installation start; returns its transaction id.</summary>
        public string NotifyInstallationStarted(List<string> licenseIds, string releaseId) =>
            Notify("InstallationStarted", licenseIds, "ReleaseID=" + releaseId);

        /// <summary>Reports the end of installation <paramref name="installId"/>; returns the service's transaction id.</summary>
        public string NotifyInstallationFinished(List<string> licenseIds, string installId) =>
            Notify("InstallationFinished", licenseIds, "TransactionID=" + installId);

        /// <summary>Reports a failed installation; returns the service's transaction id.</summary>
        public string NotifyInstallationError(List<string> licenseIds, string installId, Exception ex) =>
            Notify("InstallationError", licenseIds, "TransactionID=" + installId, "Error=" + ex?.Message);

        private static string Escape(IEnumerable<string> values) => Uri.EscapeDataString(string.Join(",", values ?? Enumerable.Empty<string>()));

        private static void Write(Stream stream, IEnumerable<string> lines)
        {
            using (var writer = new StreamWriter(stream))
            {
                foreach (string line in lines)
                {
                    writer.WriteLine(line?.Replace('\n', ' ').Replace('\r', ' '));
                }
            }
        }

        private string Notify(string kind, List<string> licenseIds, params string[] fields)
        {
            string id = null;
            Send("notify/" + kind, licenseIds, string.Empty, s => Write(s, fields), s => id = new StreamReader(s).ReadToEnd().Trim());
            return id;
        }

        private void Send(string operation, IEnumerable<string> licenseIds, string query, Action<Stream> writeBody, Action<Stream> readAnswer)
        {
            var request = WebRequestFactory.Create(serviceUrl + "/" + operation + "?client=" + Uri.EscapeDataString(clientVersion ?? string.Empty) + "&licences=" + Escape(licenseIds) + query, proxy, 0);
            request.Method = "POST";
            request.UseDefaultCredentials = useDefaultCredentials;
            using (var body = request.GetRequestStream())
            {
                writeBody(body);
            }

            using (var response = request.GetResponse())
            using (var answer = response.GetResponseStream())
            {
                readAnswer(answer);
            }
        }
    }
}
