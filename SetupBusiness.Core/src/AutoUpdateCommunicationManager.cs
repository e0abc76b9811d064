using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Drarotro.AutoUpdate.Core.Configuration;
using Drarotro.AutoUpdate.Engine.Communication;
using Drarotro.Hesiod.DataModel.Communication.Specific;
using Resources = SetupBusiness.Core.Properties.Resources;

namespace SetupBusiness.Core
{
    /// <summary>
    /// Class that manages communication with the PDC.
    /// </summary>
    public class AutoUpdateCommunicationManager
    {
        #region Private Members

        private DeploymentCenterManager _deploymentCenterManager;
        private WebServiceManager _wserviceManager;

        // pairs of product/release key vs PDC transaction id for download operations
        private List<KeyValuePair<string, string>> _downloadIDs = new List<KeyValuePair<string, string>>();

        // pairs of product/release key vs PDC transaction id for installation operations
        private List<KeyValuePair<string, string>> _installIDs = new List<KeyValuePair<string, string>>();

        // last download and last installation notification: each one runs after the one before,
        // so a finish or error finds the id its start stored, and a list is touched by one task at a time
        private Task _downloadNotifyTask = Task.FromResult(0);
        private Task _installNotifyTask = Task.FromResult(0);
        private readonly object _notifyLock = new object();

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the Logger object.
        /// </summary>
        private Logger Log { get; set; }

        /// <summary>
        /// Gets the list with available groups
        /// </summary>
        public static List<string> Groups { get; set; }

        /// <summary>
        /// Gets the list with availabe modules
        /// </summary>
        public static List<string> Modules { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the AutoUpdateCommunicationManager class.
        /// </summary>
        /// <param name="dcm">The deployment center manager.</param>
        /// <param name="log">The logger object.</param>
        /// <param name="webServiceUrl">The WSDL url.</param>
        /// <param name="clientVersion">The client version.</param>
        /// <param name="proxyConfig">The proxy configuration.</param>
        public AutoUpdateCommunicationManager(DeploymentCenterManager dcm, Logger log, string webServiceUrl, string clientVersion, ProxyConfiguration proxyConfig)
        {
            if (dcm == null) { throw new ArgumentNullException("dcm"); }
            if (webServiceUrl == null) { throw new ArgumentNullException("webServiceUrl"); }
            if (clientVersion == null) { throw new ArgumentNullException("clientVersion"); }
            if (proxyConfig == null) { throw new ArgumentNullException("proxyConfig"); }
            if (log == null) { throw new ArgumentNullException("log"); }

            // The third argument is passed as false. Its meaning is defined by WebServiceManager.
            _wserviceManager = new WebServiceManager(webServiceUrl, clientVersion, false, proxyConfig);
            _deploymentCenterManager = dcm;

            Log = log;

            // Every download and install event of the deployment center manager is forwarded to
            // the web service as a notification.
            _deploymentCenterManager.DownloadError += new EventHandler(_deploymentCenterManager_DownloadError);
            _deploymentCenterManager.DownloadFinished += new EventHandler(_deploymentCenterManager_DownloadFinished);
            _deploymentCenterManager.DownloadStart += new EventHandler(_deploymentCenterManager_DownloadStart);
            _deploymentCenterManager.InstallError += new EventHandler(_deploymentCenterManager_InstallError);
            _deploymentCenterManager.InstallFinished += new EventHandler(_deploymentCenterManager_InstallFinished);
            _deploymentCenterManager.InstallStart += new EventHandler(_deploymentCenterManager_InstallStart);
        }

        #endregion

        #region Destructor

        /// <summary>
        /// Clears the AutoUpdateCommunicationManager data.
        /// </summary>
        ~AutoUpdateCommunicationManager()
        {
            // The finalizer detaches the handlers. While the manager holds these delegates,
            // though, it keeps this object reachable, so the finalizer only runs once both objects
            // are unreachable.
            _deploymentCenterManager.DownloadFinished -= new EventHandler(_deploymentCenterManager_DownloadFinished);
            _deploymentCenterManager.DownloadError -= new EventHandler(_deploymentCenterManager_DownloadError);
            _deploymentCenterManager.DownloadStart -= new EventHandler(_deploymentCenterManager_DownloadStart);
            _deploymentCenterManager.InstallError -= new EventHandler(_deploymentCenterManager_InstallError);
            _deploymentCenterManager.InstallFinished -= new EventHandler(_deploymentCenterManager_InstallFinished);
            _deploymentCenterManager.InstallStart -= new EventHandler(_deploymentCenterManager_InstallStart);

            _wserviceManager = null;
            _deploymentCenterManager = null;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Validates for deployment center updates.
        /// </summary>
        /// <param name="licenseIds">A list containing the license ids.</param>
        /// <param name="applicationListToUpdate">The application list to update.</param>
        /// <returns>The update list.</returns>
        public UpdateList CheckForApplicationUpdates(IList<string> licenseIds, AppList applicationListToUpdate)
        {
            // Groups is static and shared by all instances, and it must be assigned before this
            // call.
            return _wserviceManager.CheckForApplicationUpdates(
                licenseIds.ToList(),
                Groups,
                applicationListToUpdate,
                Drarotro.Hesiod.DataModel.Communication.Base.AdoptionLevel.All);
        }

        /// <summary>
        /// Gets the available applications.
        /// </summary>
        /// <param name="licenseIds">A list containing the license ids.</param>
        /// <param name="autoUpdateConfig">The auto update configuration.</param>
        /// <returns>The products list.</returns>
        public FamiliesList GetAvailableApplications(IList<string> licenseIds, AutoUpdateConfiguration autoUpdateConfig)
        {
            return _wserviceManager.GetAvailableApplications(licenseIds.ToList(), autoUpdateConfig);
        }

        /// <summary>
        /// Notifies the PDC that the application download has failed.
        /// </summary>
        /// <param name="licenseIDs">List of license IDs.</param>
        /// <param name="productID">The product ID.</param>
        /// <param name="releaseID">The releaseID.</param>
        /// <param name="ex">The exception object.</param>
        private void NotifyDownloadError(List<string> licenseIDs, string productID, string releaseID, Exception ex)
        {
            Task notifyTask = ContinueNotification(ref _downloadNotifyTask, () =>
            {
                // Download ids are keyed by the product id concatenated with the release id, the
                // same key NotifyDownloadStarted stores. If no start was notified (or it failed),
                // no entry is found and nothing is sent.
                var downloadId = _downloadIDs.Where(x => x.Key.Equals(productID + releaseID)).FirstOrDefault();

                // A lookup that finds nothing returns the default pair, whose key and value are
                // null. Comparing against that default is how a missing id is detected.
                if (!downloadId.Equals(default(KeyValuePair<string, string>)))
                {
                    _wserviceManager.NotifyDownloadError(licenseIDs, productID, releaseID, downloadId.Value, ex);
                    // The entry is removed once reported, so a later error or finish for the same
                    // key sends nothing.
                    _downloadIDs.Remove(downloadId);
                }
            });

            // The continuation only logs a task fault, so a failed notification never reaches the
            // installer flow.
            notifyTask.ContinueWith(r =>
            {
                TaskHelper.LogTaskException(Log, r);
            });
        }

        /// <summary>
        /// Notifies the PDC that the application download has finished.
        /// </summary>
        /// <param name="licenseIDs">List of license IDs.</param>
        /// <param name="productID">The product ID.</param>
        /// <param name="releaseID">The releaseID.</param>
        private void NotifyDownloadFinished(List<string> licenseIDs, string productID, string releaseID)
        {
            Task notifyTask = ContinueNotification(ref _downloadNotifyTask, () =>
            {
                // This uses the same product plus release key as the start notification, which
                // has run before this one.
                var downloadId = _downloadIDs.Where(x => x.Key.Equals(productID + releaseID)).FirstOrDefault();

                if (!downloadId.Equals(default(KeyValuePair<string, string>)))
                {
                    _wserviceManager.NotifyDownloadFinished(licenseIDs, downloadId.Value);
                    // The entry is removed after reporting, so each download transaction id is
                    // closed at most once.
                    _downloadIDs.Remove(downloadId);
                }
            });

            notifyTask.ContinueWith(r =>
            {
                TaskHelper.LogTaskException(Log, r);
            });
        }

        /// <summary>
        /// Notifies the PDC that the application download has started.
        /// </summary>
        /// <param name="licenseIDs">List of license IDs.</param>
        /// <param name="productID">The product ID.</param>
        /// <param name="releaseID">The releaseID.</param>
        /// <param name="serverID">The serverID.</param>
        private void NotifyDownloadStarted(List<string> licenseIDs, string productID, string releaseID, string serverID)
        {
            Task notifyTask = ContinueNotification(ref _downloadNotifyTask, () =>
            {
                // The service returns the transaction id that the later finish or error calls must
                // report. The id is stored only after this call returns; the later notifications
                // run after this one.
                var downloadId = _wserviceManager.NotifyDownloadStarted(licenseIDs, releaseID, serverID);
                // Two starts for the same key leave duplicates, and only the first match is used
                // later.
                _downloadIDs.Add(new KeyValuePair<string, string>(productID + releaseID, downloadId));
            });

            notifyTask.ContinueWith(r =>
            {
                TaskHelper.LogTaskException(Log, r);
            });
        }

        /// <summary>
        /// Notifies the PDC that the application installation has failed.
        /// </summary>
        /// <param name="licenseIDs">List of license IDs.</param>
        /// <param name="productID">The product ID.</param>
        /// <param name="releaseID">The releaseID.</param>
        /// <param name="ex">The exception object.</param>
        private void NotifyInstallationError(List<string> licenseIDs, string productID, string releaseID, Exception ex)
        {
            Task notifyTask = ContinueNotification(ref _installNotifyTask, () =>
            {
                // Install ids use the same product plus release key as NotifyInstallationStarted.
                // If nothing is found, the error is not reported at all.
                var installId = _installIDs.Where(x => x.Key.Equals(productID + releaseID)).FirstOrDefault();

                if (!installId.Equals(default(KeyValuePair<string, string>)))
                {
                    _wserviceManager.NotifyInstallationError(licenseIDs, installId.Value, ex);
                    // The entry is removed after reporting, so each install transaction is closed
                    // at most once.
                    _installIDs.Remove(installId);
                }
            });

            notifyTask.ContinueWith(r =>
            {
                TaskHelper.LogTaskException(Log, r);
            });
        }

        /// <summary>
        /// Notifies the PDC that the application installation has finished.
        /// </summary>
        /// <param name="licenseIDs">List of license IDs.</param>
        /// <param name="productID">The product ID.</param>
        /// <param name="releaseID">The releaseID.</param>
        private void NotifyInstallationFinished(List<string> licenseIDs, string productID, string releaseID)
        {
            Task notifyTask = ContinueNotification(ref _installNotifyTask, () =>
            {
                // This only sends a notification if the matching start task, which has run
                // before this one, stored an id for this key.
                var installId = _installIDs.Where(x => x.Key.Equals(productID + releaseID)).FirstOrDefault();

                if (!installId.Equals(default(KeyValuePair<string, string>)))
                {
                    _wserviceManager.NotifyInstallationFinished(licenseIDs, installId.Value);
                    _installIDs.Remove(installId);
                }
            });

            notifyTask.ContinueWith(r =>
            {
                TaskHelper.LogTaskException(Log, r);
            });
        }

        /// <summary>
        /// Notifies the PDC that the application installation has started.
        /// </summary>
        /// <param name="licenseIDs">List of license IDs.</param>
        /// <param name="productID">The product ID.</param>
        /// <param name="releaseID">The releaseID.</param>
        private void NotifyInstallationStarted(List<string> licenseIDs, string productID, string releaseID)
        {
            Task notifyTask = ContinueNotification(ref _installNotifyTask, () =>
            {
                // The returned installation transaction id is kept so the finish or error
                // notification can refer to it.
                var installId = _wserviceManager.NotifyInstallationStarted(licenseIDs, releaseID);
                _installIDs.Add(new KeyValuePair<string, string>(productID + releaseID, installId));
            });

            notifyTask.ContinueWith(r =>
            {
                TaskHelper.LogTaskException(Log, r);
            });
        }

        /// <summary>
        /// Runs a notification after the previous one of its kind, whatever that one's outcome.
        /// </summary>
        /// <param name="lastTask">The last notification task of the kind; it becomes the new one.</param>
        /// <param name="notification">The notification.</param>
        /// <returns>The notification task.</returns>
        private Task ContinueNotification(ref Task lastTask, Action notification)
        {
            lock (_notifyLock)
            {
                return lastTask = lastTask.ContinueWith(t => notification());
            }
        }
        #endregion

        #region Events

        private void _deploymentCenterManager_InstallStart(object sender, EventArgs e)
        {
            // The event passes a plain EventArgs. The cast assumes install events always carry
            // InstallEventArgs and throws otherwise.
            InstallEventArgs args = (InstallEventArgs)e;

            NotifyInstallationStarted(args.LicenseIds.ToList(), args.ProductId, args.ReleaseId);
        }

        private void _deploymentCenterManager_InstallError(object sender, EventArgs e)
        {
            InstallEventArgs args = (InstallEventArgs)e;

            NotifyInstallationError(args.LicenseIds.ToList(), args.ProductId, args.ReleaseId, args.InstallError);
        }

        private void _deploymentCenterManager_InstallFinished(object sender, EventArgs e)
        {
            InstallEventArgs args = (InstallEventArgs)e;

            NotifyInstallationFinished(args.LicenseIds.ToList(), args.ProductId, args.ReleaseId);
        }

        private void _deploymentCenterManager_DownloadStart(object sender, EventArgs e)
        {
            // The cast assumes download events always carry DownloadEventArgs.
            DownloadEventArgs args = (DownloadEventArgs)e;

            NotifyDownloadStarted(args.Licenses.ToList(), args.ProductId, args.ReleaseId, args.ServerId);
        }

        private void _deploymentCenterManager_DownloadError(object sender, EventArgs e)
        {
            DownloadEventArgs args = (DownloadEventArgs)e;

            NotifyDownloadError(args.Licenses.ToList(), args.ProductId, args.ReleaseId, args.DownloadError);
        }

        private void _deploymentCenterManager_DownloadFinished(object sender, EventArgs e)
        {
            DownloadEventArgs args = (DownloadEventArgs)e;

            NotifyDownloadFinished(args.Licenses.ToList(), args.ProductId, args.ReleaseId);
        }

        #endregion
    }
}
