/*
 * Runs a product update session against a remote update service: it builds a list of installed
 * applications from a modules XML configuration, asks the service which updates apply, downloads
 * each package, then installs it. InitializeDeploymentCenterConnection must run before
 * SearchUpdates, and SearchUpdates before any download, install or removal method, because those
 * methods read the update list that SearchUpdates fills. Downloads run one at a time, each on a
 * task that the caller waits for. Installs are split three ways: requirement rows; rows of family
 * "AWS300", run through a silent setup.exe; and the remaining module rows, run through a deploy
 * manager. Progress, start, finish and error events are raised throughout, and RestartNeeded
 * gathers whether any install asked for a reboot.
 */
namespace SetupBusiness.Core
{
	using System;
	using System.CodeDom.Compiler;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Data;
	using System.Diagnostics.CodeAnalysis;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using System.Runtime.CompilerServices;
	using System.Runtime.Versioning;
	using System.Threading.Tasks;
	using System.Xml.Linq;
	using Drarotro.Hesiod.DataModel.Communication.Specific;
	using SetupBusiness.Core.Properties;
	using System.ServiceProcess;
	using Drarotro.Hesiod.Core.ProcessHelper;
	using Drarotro.AutoUpdate.Core.Communication;
	using Drarotro.AutoUpdate.Engine.Deployment;
	using Drarotro.AutoUpdate.Engine.Entities;
	using Drarotro.AutoUpdate.Core.Configuration;
	using Drarotro.AutoUpdate.Core.Products;
	using Drarotro.AutoUpdate.Engine.Download;

	/// <summary>
	/// The events below are invoked directly without a null check, so a caller must subscribe to
	/// each one before calling a method that raises it.
	/// </summary>
	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Needs Refactor to Download and Install Managers")]
	public class DeploymentCenterManager
	{
		/// <summary>
		///   Fires whenever the installation/download status changes 
		/// </summary>
		public event EventHandler StatusUpdate;

		/// <summary>
		///   Fires whenever a file starts downloading
		/// </summary>
		public event EventHandler DownloadStart;

		/// <summary>
		///   Fires when a file finishes downloading
		/// </summary>
		public event EventHandler DownloadFinished;

		/// <summary>
		///   Fires when some by goes wrong when downloading a file
		/// </summary>
		public event EventHandler DownloadError;

		/// <summary>
		///   Fires when a file starts installing
		/// </summary>
		public event EventHandler InstallStart;

		/// <summary>
		///   Fires when a file installation finished
		/// </summary>
		public event EventHandler InstallFinished;

		/// <summary>
		///   Fires when there is a problem installing a file
		/// </summary>
		public event EventHandler InstallError;

		// Fields
		private string _downloadPath;
		/// <summary>
		/// Passed by reference to DeploymentCenterHelper.UpdateConfiguration, which may replace it.
		/// </summary>
		private Logger _logger;
		/// <summary>
		/// Count of updates whose progress has been reported so far. It is the numerator of the
		/// install percentage and is reset to 0 only in InstallRequirements.
		/// </summary>
		private int currUpdate;
		/// <summary>
		/// Denominator of the install percentage. It is set to the full row count in
		/// InstallRequirements and then lowered in InstallServiceUpdates by one for each row that
		/// needs no install.
		/// </summary>
		private int updateCount;
		/// <summary>
		/// Byte total seen at the last speed sample, used with lastStatusUpdateTime to work out
		/// download speed in Downloader_DownloadingStatus.
		/// </summary>
		private long lastUpdateDownloadedSize;
		/// <summary>
		/// Time of the last full status message; the package download sets it when the download
		/// starts, and each speed sample after it resets it.
		/// </summary>
		private DateTime lastStatusUpdateTime;
		/// <summary>
		/// Created in InitializeDeploymentCenterConnection; SearchUpdates uses it to query
		/// applications and updates.
		/// </summary>
		private AutoUpdateCommunicationManager aupCommMnanager;
		/// <summary>
		/// Holds the service URL, proxy, version, licenses, groups and modules. Its Path is also
		/// the folder that StatusManager and DeployManager are given.
		/// </summary>
		private AutoUpdateConfiguration dcenterConfig;
		/// <summary>
		/// Available applications returned by the service, later handed by reference to the
		/// configuration update.
		/// </summary>
		private FamiliesList families;
		/// <summary>
		/// Update rows, dependencies and server rows found by SearchUpdates. Every download and
		/// install method reads it, and RemoveProductsFromDownloadAndInstall removes rows from it.
		/// </summary>
		private UpdateList updateList;

		/// <summary>
		/// Gets or sets the download path.
		/// </summary>
		/// <value>
		/// The download path.
		/// </value>
		public string DownloadPath
		{
			get
			{
				return this._downloadPath;
			}
			set
			{
				this._downloadPath = value;
			}
		}

		/// <summary>
		/// Gets or sets the licences to be updated
		/// </summary>
		public List<string> Licenses { get; set; }

		/// <summary>
		/// Gets or sets the logger.
		/// </summary>
		/// <value>
		/// The log.
		/// </value>
		public Logger Log
		{
			get
			{
				return this._logger;
			}
			set
			{
				this._logger = value;
			}
		}

		/// <summary>
		/// Gets or sets the type of the install.
		/// </summary>
		/// <value>
		/// The type of the install.
		/// </value>
		public int InstallType { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [restart needed].
		/// </summary>
		/// <value>
		///   <c>true</c> if [restart needed]; otherwise, <c>false</c>.
		/// </value>
		public bool RestartNeeded { get; set; }

		/// <summary>
		///   Gets or sets the chosen product by label index
		/// </summary>
		public int ChosenProductIndex { get; set; }

		/// <summary>
		/// Gets the update count.
		/// </summary>
		/// <value>
		/// The update count.
		/// </value>
		public int UpdateCount
		{
			get
			{
				// Returns -1 before SearchUpdates has filled the list, so callers can tell "not
				// searched yet" apart from "no updates" (0).
				if (this.updateList == null)
				{
					return -1;
				}

				return this.updateList.Updates.Count;
			}
		}

		/// <summary>
		///   Gets the Deployment Center path on file system
		/// </summary>
		public string DCPath
		{
			get
			{
				// Reads the configuration that InitializeDeploymentCenterConnection creates, so it
				// cannot be used before that call.
				return this.dcenterConfig.Path;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DeploymentCenterManager"/> class.
		/// </summary>
		/// <param name="log">The log.</param>
		public DeploymentCenterManager(Logger log)
		{
			// Set default values
			this.RestartNeeded = false;
			// Set through the property so that the same _logger field is later passed by reference
			// to the configuration helper.
			this.Log = log;
		}

		/// <summary>
		/// Initializes the deployment center connection.
		/// </summary>
		/// <param name="modulesConfig">The modules configuration.</param>
		/// <exception cref="System.ArgumentNullException">modulesConfig</exception>
		public void InitializeDeploymentCenterConnection(XElement modulesConfig)
		{
			if (modulesConfig == null)
			{
				throw new ArgumentNullException("modulesConfig");
			}

			// A fresh configuration first supplies the default Path used to find the stored file.
			this.dcenterConfig = new AutoUpdateConfiguration();

			// Load the stored configuration if it exists on the path
			if (!string.IsNullOrEmpty(this.dcenterConfig.Path))
			{
				// The stored file lives at <Path>\Configuration\AutoUpdateConfiguration.xml. When
				// present, it replaces the default object as a whole.
				string updateConfiguration = Path.Combine(this.dcenterConfig.Path, "Configuration", "AutoUpdateConfiguration.xml");
				if (File.Exists(updateConfiguration))
				{
					this.dcenterConfig = AutoUpdateConfiguration.Load(updateConfiguration);
				}
			}

			// Proxy settings are applied after loading, so values taken from modulesConfig
			// override any in the stored file.
			DeploymentCenterHelper.SetProxySettings(modulesConfig, this.dcenterConfig);

			// Passing "-debug" on the process command line selects the
			// deploymentCenterService_Debug attribute; otherwise deploymentCenterService is used.
			// Either attribute must be present on modulesConfig.
			this.dcenterConfig.WebServiceURL = Environment.GetCommandLineArgs().Contains("-debug")
				? modulesConfig.Attribute("deploymentCenterService_Debug").Value
				: modulesConfig.Attribute("deploymentCenterService").Value;

			// The reported version is the installed version of the "AUP" application, and the same
			// value is also sent to the communication manager below.
			this.dcenterConfig.Version = InstallationHelper.GetAppVersion("AWS300", "LE", "AUP");
			// The manager is built from the values set just above, so the proxy and URL must be
			// final before this line.
			this.aupCommMnanager = new AutoUpdateCommunicationManager(this, this.Log, this.dcenterConfig.WebServiceURL, this.dcenterConfig.Version, this.dcenterConfig.ProxyConfig);
		}

		/// <summary>
		/// Searches updates available for installation.
		/// </summary>
		/// <param name="modulesConfig">The modules configuration.</param>
		/// <exception cref="System.ArgumentNullException">modulesConfig</exception>
		public void SearchUpdates(XElement modulesConfig)
		{
			// Everything below needs aupCommMnanager and dcenterConfig, so
			// InitializeDeploymentCenterConnection must have run first.
			if (modulesConfig == null)
			{
				throw new ArgumentNullException("modulesConfig");
			}

			AppList appList = null;
			try
			{
				// Initial status
				this.StatusUpdate.Invoke(this, new StatusUpdateEventArgs(percent: 25, text: Resources.RES_PrepareUpdateList));

				// appList is local and is disposed in the finally block. Only updateList and
				// families outlive this call.
				appList = this.GetListOfProductsToUpdate(modulesConfig, appList);
				List<string> groups = this.GetListOfGroupsToUpdate(modulesConfig);

				// Only the single licenseID attribute is used as the license list for the service
				// calls and the events.
				this.Licenses = new List<string>
				{
					modulesConfig.Attribute("licenseID").Value
				};

				// Groups is a static member, so this assignment is shared by every user of the
				// communication manager type.
				AutoUpdateCommunicationManager.Groups = new List<string>(groups);

				// Licenses, groups and modules are appended to the configuration lists, not
				// replaced, so calling SearchUpdates a second time adds the entries again.
				this.dcenterConfig.Licenses.Add(modulesConfig.Attribute("licenseID").Value);

				foreach (string group in groups)
				{
					this.dcenterConfig.Groups.Add(group);
				}

				foreach (AppList.ApplicationsRow application in appList.Applications)
				{
					// Each module is registered as "Family-Line-Application", for example
					// "F1-L2-App".
					this.dcenterConfig.Modules.Add(string.Format("{0}-{1}-{2}", application.Family, application.Line, application.Application));
				}

				// Get list of applications that can be updated
				this.families = this.aupCommMnanager.GetAvailableApplications(this.Licenses, this.dcenterConfig);

				this.Log.LogEvent(Resources.RES_ObtainingServiceMetadata);

				// Check for Updates
				this.StatusUpdate.Invoke(this, new StatusUpdateEventArgs(percent: 50, text: Resources.RES_CheckForAvailableApplications));
				// The updates are checked against appList, which holds the installed version of
				// every application selected by ChosenProductIndex.
				this.updateList = this.aupCommMnanager.CheckForApplicationUpdates(this.Licenses, appList);

				// Rows whose Cancelled value is "true" in any case are dropped. The x-- makes the
				// loop check the row that shifted into index x after the removal; without it, a
				// second cancelled row right after the first would be skipped.
				for (int x = 0; x < this.updateList.Updates.Count(); x++)
				{
					UpdateList.UpdatesRow update = this.updateList.Updates[x];

					if (update.Cancelled.Equals("true", StringComparison.OrdinalIgnoreCase))
					{
						this.updateList.Updates.RemoveUpdatesRow(update);
						x--;
					}
				}

				this.Log.LogEvent(Resources.RES_ObtainingUpdates);

				this.StatusUpdate.Invoke(this, new StatusUpdateEventArgs(percent: 75, text: Resources.RES_LoadingAvailableApplications));
			}
			catch
			{
				throw;
			}
			finally
			{
				if (appList != null)
				{
					appList.Dispose();
				}
			}
		}

		/// <summary>
		/// Keeps product elements that have a group attribute and a productIndex at or below
		/// ChosenProductIndex. For example, with ChosenProductIndex 2, products 0, 1 and 2
		/// contribute their groups, and duplicates are removed. Every product element needs a
		/// productIndex attribute, because the &amp; operator evaluates both sides of the test.
		/// </summary>
		private List<string> GetListOfGroupsToUpdate(XContainer modulesConfig)
		{
			return
					modulesConfig.Descendants("product")
							.Where(x => x.Attribute("group") != null & Convert.ToInt32(x.Attribute("productIndex").Value) <= this.ChosenProductIndex)
							.Select(x => x.Attribute("group").Value)
							.Distinct() // Unique collection
							.ToList();
		}

		/// <summary>
		/// Builds the application table sent to the service. It holds two fixed rows for the
		/// "AWS300"/"LE" applications "AWS" and "AUP", plus one row per module under each selected
		/// product. Every row carries the locally installed version.
		/// </summary>
		private AppList GetListOfProductsToUpdate(XContainer modulesConfig, AppList appList)
		{
			appList = new AppList();

			// Distinct family/line pairs of the selected products, used only to collect the keys
			// of modules that are already configured.
			var diffFamilies =
					modulesConfig.Descendants("product")
							.Where(x => Convert.ToInt32(x.Attribute("productIndex").Value) <= this.ChosenProductIndex)
							.Select(x => new { Family = x.Attribute("family").Value, Line = x.Attribute("line").Value })
							.Distinct() // Unique collection
							.ToList();

			// Modules take family, line and productIndex from their parent product element.
			// Distinct works on anonymous types by value, so a module listed twice under the same
			// family, line and minor gives one row.
			var allApps =
					modulesConfig.Descendants("module")
							.Where(x => Convert.ToInt32(x.Parent.Attribute("productIndex").Value) <= this.ChosenProductIndex)
							.Select(x => new { Family = x.Parent.Attribute("family").Value, Application = x.Attribute("name").Value, Line = x.Parent.Attribute("line").Value, Minor = x.Parent.Attribute("minor").Value })
							.Distinct() // Unique collection
							.ToList();

			// The version columns are filled from Major, Minor and Build. For example, "5.1.230"
			// gives "5", "1" and "230", while a two-part "5.1" gives a Build of -1, stored as
			// "-1".
			Version appVersion = System.Version.Parse(InstallationHelper.GetAppVersion("AWS300", "LE", "AWS"));
			appList.Applications.AddApplicationsRow(
					"AWS300",
					"AWS", // Name
					string.Empty, // Description
					"LE", // Line
					appVersion.Major.ToString(CultureInfo.InvariantCulture),
					appVersion.Minor.ToString(CultureInfo.InvariantCulture),
					appVersion.Build.ToString(CultureInfo.InvariantCulture) // Revision
			);

			appVersion = System.Version.Parse(InstallationHelper.GetAppVersion("AWS300", "LE", "AUP"));
			appList.Applications.AddApplicationsRow(
					"AWS300",
					"AUP", // Name
					string.Empty, // Description
					"LE", // Line
					appVersion.Major.ToString(CultureInfo.InvariantCulture),
					appVersion.Minor.ToString(CultureInfo.InvariantCulture),
					appVersion.Build.ToString(CultureInfo.InvariantCulture) // Revision
			);

			// Flattens the configured-module keys of every family/line into one list for the
			// membership test below.
			var diffkeys =
					diffFamilies.Select(
							d => InstallationHelper.GetAlreadyConfiguredModules(d.Family, d.Line, true))
							.ToList()
							.SelectMany(d => d)
							.ToList();

			foreach (var appDetail in allApps)
			{
				// Keys are upper-cased "FAMILY_LINE_APPLICATION", for example "F1_L2_APP", to
				// match the form of the configured-module keys.
				string key = string.Format(CultureInfo.InvariantCulture, "{0}_{1}_{2}", appDetail.Family.ToUpperInvariant(), appDetail.Line.ToUpperInvariant(), appDetail.Application.ToUpperInvariant());
				appVersion = System.Version.Parse(InstallationHelper.GetAppVersion(appDetail.Family, appDetail.Line, appDetail.Application));

				if (diffkeys.Contains(key))
				{
					// Create Update
					appList.Applications.AddApplicationsRow(
							appDetail.Family,
							appDetail.Application, // Name
							string.Empty, // Description
							appDetail.Line,
							appVersion.Major.ToString(CultureInfo.InvariantCulture),
							appVersion.Minor.ToString(CultureInfo.InvariantCulture),
							appVersion.Build.ToString(CultureInfo.InvariantCulture)); // Revision
				}
				else
				{
					// Create new Install
					appList.Applications.AddApplicationsRow(
							appDetail.Family,
							appDetail.Application, // Name
							string.Empty, // Description
							appDetail.Line,
							appVersion.Major.ToString(CultureInfo.InvariantCulture),
							appVersion.Minor.ToString(CultureInfo.InvariantCulture),
							appVersion.Build.ToString(CultureInfo.InvariantCulture)); // Revision
				}
			}
			// Returns a new table; the incoming appList argument is replaced at the first line of
			// the method.
			return appList;
		}

		public void DownloadUpdates()
		{
			// Creates the root download folder if needed. _downloadPath must have been set through
			// DownloadPath before this call.
			if (!Directory.Exists(this._downloadPath))
			{
				Directory.CreateDirectory(this._downloadPath);
			}

			// Rows are sorted by the InstallOrder column through DataTable.Select. Each
			// DownloadUpdate call blocks until its download ends, and the first failure throws,
			// which stops the remaining downloads.
			DataRow[] updates = ((DataTable)this.updateList.Updates).Select(string.Empty, "InstallOrder ASC");
			foreach (UpdateList.UpdatesRow update in updates)
			{
				this.DownloadUpdate(update);
			}

		}

		// Just download an app. Use this.DownloadUpdates() to download all available updates   
		private void DownloadUpdate(UpdateList.UpdatesRow update)
		{
			// Skips the download when a file already at the target path passes the checksum. In
			// that case none of the download events fire for this update.
			string packageFilePath = string.Empty;

			string moduleDescription = InstallationHelper.GetModuleDescription(update);
			this.Log.LogEvent(string.Format(CultureInfo.InvariantCulture, Resources.RES_DownloadingModule, moduleDescription));
			// Resets the progress bar to 0 and shows the module being fetched.
			this.StatusUpdate.Invoke(this, new StatusUpdateEventArgs(0, moduleDescription));

			// Get server location to download service from
			UpdateList.UpdateServersRow server = (UpdateList.UpdateServersRow)((DataTable)this.updateList.UpdateServers).Select(string.Format(CultureInfo.InvariantCulture, "ReleaseID = '{0}'", update.ReleaseID)).FirstOrDefault();

			// Get file to download
			string downloadUrl = server.PackageURL;
			// Looks up the server row with the same ReleaseID. Its PackageURL file name becomes
			// the local package name inside the update's folder.
			string localFolder = this.GetUpdateDownloadFolder(update);
			packageFilePath = Path.Combine(localFolder, Path.GetFileName(downloadUrl));

			// A package kept from an earlier run is reused only when its checksum matches the
			// expected one.
			if (FileHelper.FileCheckSumIsOk(packageFilePath, update.FileCheckSum))
			{
				return;
			}

			this.DownloadWorkerTask(update, server, downloadUrl, localFolder, packageFilePath);
		}

		/// <summary>
		/// Builds the local folder for an update. A row of type "Requisit" uses
		/// &lt;DownloadPath&gt;\Family\Line\Application. Every other row adds a version folder, for
		/// example &lt;DownloadPath&gt;\F\L\App\4.2.17 for Major 4, Minor 2, Revision 17.
		/// InstallUpdate and InstallServiceUpdate rebuild the same path to find the package.
		/// </summary>
		private string GetUpdateDownloadFolder(UpdateList.UpdatesRow update)
		{
			if (update.UpdateType.Equals("Requisit", StringComparison.OrdinalIgnoreCase))
			{
				return Path.Combine(this._downloadPath, update.Family, update.Line, update.Application);
			}

			return Path.Combine(this._downloadPath, update.Family, update.Line, update.Application, string.Join(".", update.Major, update.Minor, update.Revision));
		}

		/// <summary>
		/// Runs DownloadProduct on a task and blocks on the continuation with Wait, so downloads
		/// stay sequential for the caller.
		/// </summary>
		private void DownloadWorkerTask(UpdateList.UpdatesRow update, UpdateList.UpdateServersRow server, string downloadUrl, string localFolder, string packageFilePath)
		{
			string notesUrl = server.PackageNotes;

			if (!Directory.Exists(localFolder))
			{
				Directory.CreateDirectory(localFolder);
			}

			Task.Factory.StartNew(() => this.DownloadProduct(update, server, downloadUrl, localFolder, packageFilePath, notesUrl)).
					ContinueWith(
							t =>
									{
										// A faulted task exposes its error as an
										// AggregateException, so the first inner exception is
										// taken as the real cause for the event and the rethrow.
										Exception workerSetupError = t.Exception;
										if (workerSetupError != null)
										{
											// This is inside an aggregate exception
											if (workerSetupError.GetType().Equals(typeof(AggregateException)) && workerSetupError.InnerException != null)
											{
												workerSetupError = workerSetupError.InnerException;
											}

											// After DownloadError is raised, the rethrow faults
											// the continuation, and Wait then throws it to
											// DownloadUpdates wrapped in an AggregateException.
											this.DownloadError.Invoke(this, new DownloadEventArgs(update) { Licenses = this.Licenses, DownloadError = workerSetupError });
											throw workerSetupError;
										}
										else
										{
											// Reached only when the download task ended without an
											// exception.
											this.Log.LogEvent(string.Format(CultureInfo.InvariantCulture, Resources.RES_DownloadedModule, InstallationHelper.GetModuleDescription(update)));
										}
									}).Wait();
		}

		/// <summary>
		/// The notes file is always downloaded, before the package. Any downloader error is thrown,
		/// and the worker continuation turns it into a DownloadError event.
		/// </summary>
		private void DownloadProduct(UpdateList.UpdatesRow update, UpdateList.UpdateServersRow server, string downloadUrl, string localFolder, string packageFilePath, string notesUrl)
		{
			// Download Notes
			int timeOut = 5000;
			// Both downloaders use a 5000 timeout and 2 retries.
			int retryCount = 2;
			using (var notesDownloader = new DownloadManager(this.dcenterConfig.ProxyConfig))
			{
				notesDownloader.RequestTimeout = timeOut;
				notesDownloader.RetryCount = retryCount;
				notesDownloader.AppendFile = false;
				// Empty product and release IDs are passed for the notes file, so the progress
				// handler does not attach a notes download to any update row.
				notesDownloader.Download(string.Empty, string.Empty, localFolder, Path.GetFileName(notesUrl), notesUrl);
				if (notesDownloader.Error != null)
				{
					throw notesDownloader.Error;
				}

				// We only download actual files if we need to, otherwise it's useless (a module even could not have a file to download)
				bool needToDownload = this.IsUpdateRequired(update, true);
				if (needToDownload)
				{
					this.DownloadStart.Invoke(this, new DownloadEventArgs(update) { Licenses = this.Licenses, ServerId = server.ServerID });
					// Starts the speed-sampling clock used by Downloader_DownloadingStatus.
					this.lastStatusUpdateTime = DateTime.Now;

					using (var downloader = new DownloadManager(this.dcenterConfig.ProxyConfig))
					{
						// Progress callbacks come back on the download's thread and are turned
						// into StatusUpdate events.
						downloader.DownloadingStatus += Downloader_DownloadingStatus;
						downloader.DownloadID = (string)update["application"];
						downloader.RequestTimeout = timeOut;
						downloader.RetryCount = retryCount;
						downloader.AppendFile = true;
						downloader.IgnoreReleaseIdOnDownloadPath = true;
						downloader.Download(update.ProductID, update.ReleaseID, localFolder, Path.GetFileName(downloadUrl), downloadUrl);
						if (downloader.Error != null)
						{
							throw downloader.Error;
						}


						// A package that fails the checksum after downloading is deleted, so a
						// later DownloadUpdate run does not reuse it, and the error is thrown.
						if (!FileHelper.FileCheckSumIsOk(packageFilePath, update.FileCheckSum))
						{
							File.Delete(packageFilePath);
							throw new InvalidOperationException(Resources.RES_CheckSumFailedAfterDownload);
						}
					}
				}

				// DownloadFinished also fires when only the notes were fetched; needToDownload
				// tells subscribers whether a package was downloaded.
				this.DownloadFinished.Invoke(this, new DownloadEventArgs(update, true, needToDownload, localFolder, Path.GetFileName(notesUrl), Path.GetFileName(downloadUrl), this.Licenses));
			}
		}

		public void UpdateConfiguration(XContainer modulesConfig, string installLocation)
		{
			// The configuration, logger and families fields are passed by reference, so the helper
			// can replace them. families comes from SearchUpdates.
			DeploymentCenterHelper.UpdateConfiguration(modulesConfig, installLocation, this.InstallType, ref this._logger, ref this.dcenterConfig, ref this.families, this.ChosenProductIndex);
		}

		public void InstallRequirements(XElement modulesconfig, string installLocation)
		{
			StatusManager statusManager = new StatusManager(this.dcenterConfig.Path);

			// Selects only rows whose Application is "FX.NET.471" and whose Family is not
			// "AWS300", ordered by family, then by InstallOrder parsed as an integer (so 10 comes
			// after 2), then by Revision.
			var orderedFirstProducts = from u in this.updateList.Updates.AsEnumerable()
									   where !u.Family.Equals("AWS300") && u.Application.Equals("FX.NET.471")
									   orderby u.Family, int.Parse(u.InstallOrder, CultureInfo.InvariantCulture), u.Revision ascending
									   select u;

			// The progress counters are reset here over the full row count, and
			// InstallServiceUpdates and ExecuteModuleUpdate then build on them, so this method
			// must run before those.
			this.currUpdate = 0;
			this.updateCount = this.updateList.Updates.Count();

			foreach (UpdateList.UpdatesRow update in orderedFirstProducts)
			{
				string moduleDesc = InstallationHelper.GetModuleDescription(update);

				int originalInstallType = this.InstallType;
				try
				{
					// Each requirement is installed with InstallType forced to 2, and the caller's
					// value is restored afterwards.
					this.InstallType = 2;

					this.ExecuteModuleUpdate(modulesconfig, installLocation, statusManager, update, moduleDesc);
				}
				catch (Exception ex)
				{
					// A failed requirement is only logged, so the remaining requirements still
					// install.
					this.Log.LogEvent(string.Format(CultureInfo.InvariantCulture, Resources.RES_ErrorInstalling, moduleDesc, ex.Message));
				}

				// Runs after the catch as well, because the catch takes every exception, so
				// InstallType is always restored.
				this.InstallType = originalInstallType;
			}
		}

		public bool InstallServiceUpdates(string installLocation)
		{
			// Stop service before installing
			ServiceHelper.ShutDownService("IxrirenWindowsService300");

			// Updating the update count
			foreach (UpdateList.UpdatesRow update in (from u in this.updateList.Updates.AsEnumerable()
													  orderby u.Family, int.Parse(u.InstallOrder, CultureInfo.InvariantCulture), u.Revision ascending
													  select u))
			{
				// Rows that need no install are taken out of the denominator. For example, with 12
				// rows of which 4 are up to date, progress becomes a share of 8.
				if (!this.IsUpdateRequired(update, false))
				{
					this.updateCount--;
				}
			}

			// Service rows are matched on family "AWS300" in any case and run in integer
			// InstallOrder.
			var serviceUpdates = from u in this.updateList.Updates.AsEnumerable()
						   where u.Family.Equals("AWS300", StringComparison.OrdinalIgnoreCase)
						   orderby int.Parse(u.InstallOrder, CultureInfo.InvariantCulture) ascending
						   select u;

			bool success = true;

			foreach (UpdateList.UpdatesRow update in serviceUpdates)
			{
				if (this.IsUpdateRequired(update, false))
				{
					// A failed service release marks the result false but does not stop the loop,
					// so the later releases are still tried.
					if (!this.InstallServiceUpdate(installLocation, update))
					{
						success = false;
					}
				}

				// Stop service incase not stop after installing a release
				ServiceHelper.ShutDownService("IxrirenWindowsService300");
			}


			return success;
		}

		public void InstallModuleUpdates(XElement modulesConfig, string installLocation)
		{
			StatusManager statusManager = new StatusManager(this.dcenterConfig.Path);

			// Every row not of family "AWS300" is included, so the requirement rows already
			// handled by InstallRequirements come up again. IsUpdateRequired in
			// ExecuteModuleUpdate then decides whether they still need installing.
			var ordered = from u in this.updateList.Updates.AsEnumerable()
						  where !u.Family.Equals("AWS300")
						  orderby u.Family, int.Parse(u.InstallOrder, CultureInfo.InvariantCulture), u.Revision ascending
						  select u;

			foreach (UpdateList.UpdatesRow update in ordered)
			{
				string moduleDesc = InstallationHelper.GetModuleDescription(update);

				try
				{
					this.ExecuteModuleUpdate(modulesConfig, installLocation, statusManager, update, moduleDesc);
				}
				catch (Exception ex)
				{
					// Unlike InstallRequirements, a failure here is logged and rethrown, so the
					// later modules and the completion report below are skipped.
					this.Log.LogEvent(string.Format(CultureInfo.InvariantCulture, Resources.RES_ErrorInstalling, moduleDesc, ex.Message));
					throw;
				}
			}

			// Finish the installation
			statusManager.ReportStatus(new Status(AutoUpdateStatus.Completed, string.Empty, 0, 0, DateTime.Now.ToString(CultureInfo.InvariantCulture)));

			statusManager = null;
			// Create a temp file with the merged apps and update line
			// So that the run as admin service can update the apps line and general manifests
			ProductManager productManager = new ProductManager();
			// Writes the merged app list, which ProductManager.DumpServerAppsList produces.
			productManager.DumpServerAppsList();

		}

		private void ExecuteModuleUpdate(XElement modulesConfig, string installLocation, StatusManager statusManager, UpdateList.UpdatesRow update, string moduleDesc)
		{
			this.Log.LogEvent(string.Format(CultureInfo.InvariantCulture, Resources.RES_InstallingModule, moduleDesc));

			// Modules that are not required are logged as installing but get no progress step and
			// no install.
			if (this.IsUpdateRequired(update, false))
			{
				// The percentage is taken before the counter moves, so the first module shows 0.
				// For example, currUpdate 3 of updateCount 12 gives 25.
				this.StatusUpdate.Invoke(this, new StatusUpdateEventArgs((int)(((double)this.currUpdate / (double)this.updateCount) * 100), moduleDesc));
				this.currUpdate++;

				this.InstallUpdate(modulesConfig, installLocation, statusManager, update);
			}
		}

		/// <summary>
		/// For each name, the first update row whose FullName contains it, in any case, is removed
		/// and counted. Then the first dependency row whose DepProductID equals that row's
		/// ProductID is removed. A null list returns 0, and a name with no match adds nothing.
		/// </summary>
		public int RemoveProductsFromDownloadAndInstall(IList<string> productsToRemove)
		{
			int cancelModules = 0;
			if (productsToRemove != null)
			{
				foreach (string application in productsToRemove)
				{
					// Keep FullName in case of application being required by more than one family
					string productId = string.Empty;
					int index = -1;
					for (int i = 0; i < this.updateList.Updates.Count; i++)
					{
						// The substring match means "App" also matches a FullName such as
						// "MyApp2", and only the first such row is taken per name.
						if (this.updateList.Updates[i].FullName.ToUpperInvariant().Contains(application.ToUpperInvariant()))
						{
							productId = this.updateList.Updates[i].ProductID;
							index = i;
							// Returns the count of rows removed; a name given twice can remove two
							// matching rows.
							cancelModules++;
							break;
						}
					}

					if (index > -1)
					{
						this.updateList.Updates.RemoveUpdatesRow(this.updateList.Updates[index]);

						// Remove the dependency on the removed product
						index = -1;
						for (int i = 0; i < this.updateList.UpdateDependencies.Count; i++)
						{
							if (this.updateList.UpdateDependencies[i].DepProductID.Equals(productId, StringComparison.OrdinalIgnoreCase))
							{
								index = i;
								break;
							}
						}

						if (index > -1 && this.updateList.UpdateDependencies.Count > index)
						{
							this.updateList.UpdateDependencies.RemoveUpdateDependenciesRow(this.updateList.UpdateDependencies[index]);
						}
					}
				}
			}
			return cancelModules;
		}

		private void InstallUpdate(XElement modulesConfig, string installLocation, StatusManager statusManager, UpdateList.UpdatesRow update)
		{
			// Takes the first server row for the ReleaseID; indexing the empty array throws if no
			// server row exists.
			UpdateList.UpdateServersRow server = (UpdateList.UpdateServersRow)((DataTable)this.updateList.UpdateServers).Select(string.Format(CultureInfo.InvariantCulture, "ReleaseID = '{0}'", update.ReleaseID))[0];
			string folder = this.GetUpdateDownloadFolder(update);

			// Despite the names, both paths point into the local download folder that
			// GetUpdateDownloadFolder builds, where DownloadProduct saved the files.
			string downloadUrl = Path.Combine(folder, Path.GetFileName(server.PackageURL));
			string notesUrl = Path.Combine(folder, Path.GetFileName(server.PackageNotes));

			this.InstallStart.Invoke(this, new InstallEventArgs
			{
				LicenseIds = this.Licenses,
				ReleaseId = update.ReleaseID,
				ProductId = update.ProductID,
				ProductName = update.Application,
			});

			ApplicationDefinition appDef = new ApplicationDefinition
			{
				Family = update.Family,
				Line = update.Line,
				Application = update.Application,
				InstallDir = installLocation,
				RelativePackagePath = InstallationHelper.GetInstallationVariable(modulesConfig, "RELATIVEPACKAGEPATH", isServer: true, application: update.Application),
				RelativeDayReleasePackagePath = "Upgrade",
				InstallType = InstallTypeEnum.Update,
				ExtendedProperties = new Dictionary<string, string>(),
			};

			// The deploy manager is given the local package, notes and checksum. Its install types
			// start with Internal only.
			DeployManager updateManager = new DeployManager(
					urlPackage: string.Empty,
					releaseType: ReleaseTypeHelper.GetReleaseType(update.ReleaseTypeID),
					setupType: SetupTypeHelper.GetSetupType(update.SetupType),
					updaterFullPathEXE: this.dcenterConfig.Path,
					tempPackageFilePath: downloadUrl,
					tempNotesPackageFilePath: notesUrl,
					checkSum: update.FileCheckSum,
					applicationToInstall: appDef,
					restartServices: string.Empty,
					timeOut: string.Empty,
					installTypes: null,
					statusManager: statusManager)
			{
				InstallTypes = new List<InstallTypeEnum>
			{
				InstallTypeEnum.Internal,
			}
			};

			// When InstallType equals Constants.InstallRede, Update is added to the deploy types,
			// the same rule IsUpdateRequired uses.
			if (this.InstallType == Constants.InstallRede)
			{
				updateManager.InstallTypes.Add(InstallTypeEnum.Update);
			}

			updateManager.Deploy();

			// The reboot need is read right after Deploy and before validation, so it is still
			// known if validation throws.
			bool internalNeedToReboot = updateManager.NeedToReboot;
			try
			{
				updateManager.ValidateDeploy();

				this.InstallFinished.Invoke(this, new InstallEventArgs
				{
					LicenseIds = this.Licenses,
					ReleaseId = update.ReleaseID,
					ProductId = update.ProductID,
					ProductName = update.Application,
				});
				// The logged reboot flag is true when this release's reboot need differs from
				// RestartNeeded as it stood before this release. For example, false before and
				// true now logs true, while true and true logs false.
				this.Log.LogInstallEnd(success: true, reboot: !(this.RestartNeeded == internalNeedToReboot), app: InstallationHelper.GetModuleDescription(update), installError: string.Empty);
			}
			catch (Exception ex)
			{
				// Even if the deploy is valid on an enclosed installer, vital information can be stored in the inner exceptions
				if (ex.InnerException == null)
				{
					this.Log.LogInstallEnd(success: false, reboot: !(this.RestartNeeded == internalNeedToReboot), app: InstallationHelper.GetModuleDescription(update), installError: ex.Message + " | " + ex.StackTrace);
				}
				else
				{
					this.Log.LogInstallEnd(success: false, reboot: !(this.RestartNeeded == internalNeedToReboot), app: InstallationHelper.GetModuleDescription(update), installError: ex.Message + " | " + ex.StackTrace + " || " + ex.InnerException.Message + " | " + ex.InnerException.StackTrace);
				}

				this.InstallError.Invoke(this, new InstallEventArgs
				{
					LicenseIds = this.Licenses,
					ReleaseId = update.ReleaseID,
					ProductId = update.ProductID,
					InstallError = ex,
				});
				// Rethrown after InstallError is raised, so the caller's loop decides whether to
				// go on.
				throw;
			}
			finally
			{
				// RestartNeeded only ever turns on: once a release needs a reboot, later releases
				// that don't cannot clear it.
				if (!this.RestartNeeded)
				{
					this.RestartNeeded = internalNeedToReboot;
				}
			}
		}

		private bool InstallServiceUpdate(string installLocation, UpdateList.UpdatesRow update)
		{
			// Placeholders: {0} is the generated response file, {1} the setup log file, and {2}
			// the installer location ID.
			const string InstallShieldParams = "-s -f1\"{0}\" -f2\"{1}\" /L{2} /deleter";

			bool success;
			bool installRestartNeeded = this.RestartNeeded;

			string moduleDesc = InstallationHelper.GetModuleDescription(update);
			// Same percentage rule as ExecuteModuleUpdate: the value is taken before currUpdate is
			// incremented.
			this.StatusUpdate.Invoke(this, new StatusUpdateEventArgs((int)(((double)this.currUpdate / (double)this.updateCount) * 100), moduleDesc));
			this.currUpdate++;
			this.Log.LogEvent(string.Format(CultureInfo.InvariantCulture, Resources.RES_InstallingModule, moduleDesc));

			// Get server location to download service from
			UpdateList.UpdateServersRow server = (UpdateList.UpdateServersRow)((DataTable)this.updateList.UpdateServers).Select(string.Format(CultureInfo.InvariantCulture, "ReleaseID = '{0}'", update.ReleaseID))[0];

			// Unzip the downloaded release package
			string unzipedFolder = InstallationHelper.UnzipRelease(Path.Combine(this.GetUpdateDownloadFolder(update), Path.GetFileName(server.PackageURL)), this.GetUpdateDownloadFolder(update));
			this.InstallStart.Invoke(
					this,
					new InstallEventArgs
					{
						LicenseIds = this.Licenses,
						ReleaseId = update.ReleaseID,
						ProductId = update.ProductID,
					});

			// Generate the InstallShield response file
			string issFile = InstallationHelper.GenerateIss(installLocation, update.Application, @"Unico", unzipedFolder);
			// The setup log is written to IS_setup.Log in the unzipped folder, and the validation
			// step below reads it back.
			string arguments = string.Format(CultureInfo.InvariantCulture, InstallShieldParams, issFile, Path.Combine(unzipedFolder, "IS_setup.Log"), LocationHelper.InstallshieldLocationId);
			// Runs setup.exe synchronously; the exit code goes to validation together with the
			// log.
			int result = ProcessHelper.ExecuteSyncCommand(Path.Combine(unzipedFolder, "Unico\\setup.exe"), arguments);

			string errorMessage = string.Empty;

			installRestartNeeded = this.RestartNeeded;
			bool reboot = false;

			// Success and the reboot flag are both derived from the setup log and the exit code;
			// errorMessage carries the reason on failure.
			success = InstallationHelper.ValidateInstallShieldDeploy(Path.Combine(unzipedFolder, "IS_setup.Log"), result, ref reboot, out errorMessage);
			// As in InstallUpdate, a service release that needs no reboot keeps a reboot asked for
			// by an earlier one.
			this.RestartNeeded |= reboot;

			// The generated response file is deleted whether or not the install succeeded.
			File.Delete(issFile);

			// The reboot flag is logged as true only when this install changed RestartNeeded from
			// false to true.
			this.Log.LogInstallEnd(success, !(installRestartNeeded == this.RestartNeeded), InstallationHelper.GetModuleDescription(update), errorMessage);
			if (success)
			{
				this.InstallFinished.Invoke(
						this,
						new InstallEventArgs
						{
							LicenseIds = this.Licenses,
							ReleaseId = update.ReleaseID,
							ProductId = update.ProductID,
							ProductName = update.Application,
						});
			}
			else
			{
				this.InstallError.Invoke(
						this,
						new InstallEventArgs
						{
							LicenseIds = this.Licenses,
							ReleaseId = update.ReleaseID,
							ProductId = update.ProductID,
							InstallError = new InvalidOperationException(errorMessage),
						});
			}

			// The failure is reported by the event and the return value only; no exception is
			// thrown here.
			return success;
		}

		private void Downloader_DownloadingStatus(string productID, string releaseID, string downloadID, int percentComplete, long bytesTransferred, long totalBytes)
		{
			// Maps the progress callback back to its update row; callbacks for the notes download
			// use empty IDs and so fall through to the plain percentage update.
			var svcUpdate = this.updateList.Updates.Where(x => x.ProductID.Equals(productID) && x.ReleaseID.Equals(releaseID)).FirstOrDefault();
			if (svcUpdate != null)
			{
				string moduleDesc = InstallationHelper.GetModuleDescription(svcUpdate);

				DateTime now = DateTime.Now;
				TimeSpan ts = now - this.lastStatusUpdateTime;
				// Full text with speed is sent at most about every 100 ms; calls in between only
				// move the percentage.
				if (ts.TotalMilliseconds > 100)
				{
					double elapsed = (now - this.lastStatusUpdateTime).TotalSeconds;

					// Speed is the byte increase since the last sample over the elapsed seconds.
					// For example, 1,204,800 now against 1,000,000 before over 0.2 s gives
					// 1,024,000 bytes/s, shown as 1000 kb/s after integer division by 1024.
					int downloadSpeed = (int)Math.Floor(((double)(totalBytes + bytesTransferred) - this.lastUpdateDownloadedSize) / elapsed);
					this.lastUpdateDownloadedSize = totalBytes + bytesTransferred;
					this.lastStatusUpdateTime = DateTime.Now;

					this.StatusUpdate.Invoke(this, new StatusUpdateEventArgs(percentComplete, moduleDesc + " - " + (downloadSpeed / 1024).ToString("0", CultureInfo.CurrentCulture) + "kb/s"));
				}
				else
				{
					this.StatusUpdate.Invoke(this, new StatusUpdateEventArgs(percentComplete));
				}
			}
			else
			{
				this.StatusUpdate.Invoke(this, new StatusUpdateEventArgs(percentComplete));
			}
		}

		/// <summary>
		/// Application releases are required when the installed version is older. Software-update
		/// releases are required when a trial deploy manager validates them. Any other release type
		/// is always required. The forDownload flag does not change the result.
		/// </summary>
		private bool IsUpdateRequired(UpdateList.UpdatesRow update, bool forDownload)
		{
			ReleaseType releaseType = ReleaseTypeHelper.GetReleaseType(update.ReleaseTypeID);
			if (releaseType != ReleaseType.Application)
			{
				if (releaseType == ReleaseType.SoftwareUpdate)
				{
					// The check is built on the local package and notes paths, so it reflects
					// files already in the download folder.
					var updateServer = (UpdateList.UpdateServersRow)((DataTable)this.updateList.UpdateServers).Select(string.Format(CultureInfo.InvariantCulture, "ReleaseID = '{0}'", update.ReleaseID)).FirstOrDefault();
					var folder = this.GetUpdateDownloadFolder(update);
					string downloadUrl = Path.Combine(folder, Path.GetFileName(updateServer.PackageURL));
					var notesUrl = Path.Combine(folder, Path.GetFileName(updateServer.PackageNotes));

					// No application or status manager is given, since only ValidateDeploy is
					// called and its result is returned.
					var depManager = new DeployManager(
							urlPackage: string.Empty,
							releaseType: ReleaseType.SoftwareUpdate,
							setupType: SetupTypeHelper.GetSetupType(update.SetupType),
							updaterFullPathEXE: this.dcenterConfig.Path,
							tempPackageFilePath: downloadUrl,
							tempNotesPackageFilePath: notesUrl,
							checkSum: update.FileCheckSum,
							applicationToInstall: null,
							restartServices: string.Empty,
							timeOut: string.Empty,
							installTypes: null,
							statusManager: null)
					{
						InstallTypes = new List<InstallTypeEnum>
					{
						InstallTypeEnum.Internal,
					}
					};

					// Uses the same install-type rule as InstallUpdate, so the check matches the
					// real deploy.
					if (this.InstallType == Constants.InstallRede)
					{
						depManager.InstallTypes.Add(InstallTypeEnum.Update);
					}

					return depManager.ValidateDeploy();
				}
			}
			else
			{
				Version appVersion = System.Version.Parse(InstallationHelper.GetAppVersion(update.Family, update.Line, update.Application));
				// The Version comparison is numeric per part. For example, installed 4.2.9 against
				// offered 4.2.17 gives true, where a text comparison would give false.
				Version productVersion = System.Version.Parse(string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}", update.Major, update.Minor, update.Revision));

				return appVersion < productVersion;
			}
			// Reached only for release types other than Application and SoftwareUpdate.
			return true;
		}
	}
}
