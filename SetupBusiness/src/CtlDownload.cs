/*
 * Runs the download phase of a setup wizard. On entry it styles the labels, wires status events to
 * the progress bars, connects to the deployment center and starts WorkerTask. WorkerTask searches
 * for updates on a background task. On a server with updates it then downloads them, and finally
 * it either signals the wizard to proceed or marks the step as failed. Failures in the search, the
 * download or the continuations all go through DCManager_DownloadError, which sets
 * errorsOnDownload, and CanExitStep then reruns WorkerTask instead of leaving. When the SQL
 * Express 2019 package arrives, DCManager_DownloadFinished writes a batch file and points the
 * package's notes file at it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;
using MRG.Controls.UI;
using SetupBusiness.Core;
using SetupBusiness.Properties;

namespace SetupBusiness
{
    /// <summary>
    /// User control to show download status and if needed check licenses.
    /// </summary>
    public class CtlDownload : BaseWizardStep
    {
        #region Internal Fields

        /// <summary>
        /// Controls if error has occured
        /// </summary>
        private bool errorsOnDownload;

        /// <summary>
        /// progBarMain shows the overall phase: it is reset to 0 by WorkerTask and set to 25 or 33
        /// when downloading starts. progBarDetail shows the percentage reported by status events.
        /// </summary>
        private NewProgressBar progBarMain;

        private NewProgressBar progBarDetail;
        private Label lblMain;
        private Label lblDetail;
        private Label lblDownloadNote;
        private IContainer components;

        #endregion Internal Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CtlDownload" /> class.
        /// </summary>
        public CtlDownload()
        {
            InitializeComponent();
            // Keys read by this step are AvoidProductsToDownload, SqlInstallForder, SqlDataFolder
            // and SelectedSqlServerUserPassword. A missing key skips the matching feature rather
            // than failing.
            StepConfigurations = new Dictionary<string, object>();
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// The step runs without user input and needs no answers from the user to complete.
        /// </summary>
        public override bool Unattended => true;

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Always allows entering the step.
        /// </summary>
        /// <returns></returns>
        public override bool CanEnterStep()
        {
            return true;
        }

        /// <summary>
        /// Cannot exit the step until the downloads are completed.
        /// </summary>
        /// <param name="forward">if set to <c>true</c> [forward].</param>
        /// <returns></returns>
        public override bool CanExitStep(bool forward)
        {
            // On a failed run the flag is cleared and the work restarts, and false keeps the
            // wizard on this step. For example, pressing Next after a failed download retries the
            // download instead of moving on.
            var bRes = true;
            if (errorsOnDownload) 
            {
                //#### Cancel step exitng goind back to step "download status"
                bRes = false;
                errorsOnDownload = false;
                WorkerTask();
            }
            return bRes;
        }

        /// <summary>
        /// Searches the updates, if any found, start downloading.
        /// </summary>
        public override void EnterStep()
        {
            lblMain.Font = new Font(BrandingConfig.BaseElementsFontName, BrandingConfig.BaseElementsFontSize);
            lblMain.ForeColor = BrandingConfig.BaseElementsFontColor;
            lblDetail.Font = new Font(BrandingConfig.BaseElementsFontName, BrandingConfig.BaseElementsFontSize);
            lblDetail.ForeColor = BrandingConfig.BaseElementsFontColor;
            lblDownloadNote.Font = lblDetail.Font;
            lblDownloadNote.ForeColor = lblDetail.ForeColor;
            progBarDetail.ForeColor = BrandingConfig.HighlightActiveBackColor;
            progBarMain.ForeColor = BrandingConfig.HighlightActiveBackColor;

            // A server also listens to DCManager progress. Every install listens to DccManager
            // progress, and both feed the same handler and bars.
            if (DccManager.IsServer)
            {
                DCManager.StatusUpdate += UpdateProgressBar;
            }
            DccManager.StatusUpdate += UpdateProgressBar;
            Log.LogEvent(Resources.RES_InitializeDeploymentCenter);
            DCManager.InitializeDeploymentCenterConnection(ModulesConfig);
            // int.Parse throws if the userInstallType attribute is missing or not an integer, so
            // ModulesConfig must carry it before this step is entered.
            DCManager.InstallType = int.Parse(ModulesConfig.Attribute("userInstallType").Value, CultureInfo.InvariantCulture);
            WorkerTask();
        }

        public override bool IsStepNeeded()
        {
            return true;
        }

        public override bool CanRecedStep()
        {
            return false;
        }

        public override void ExitStep()
        {
        }

        /// <summary>
        /// Both navigation buttons are hidden and receding is refused, so leaving the step depends
        /// on the events that WorkerTask and DCManager_DownloadError raise.
        /// </summary>
        public override bool ShowNextButton(bool btnVisible)
        {
            return false;
        }

        public override bool ShowPreviousButton(bool btnVisible)
        {
            return false;
        }

        public override string NextButtonText(string txtNextButton)
        {
            return Resources.RES_Continue;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Updates the progress bar of the download progress.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">The e.</param>
        private void UpdateProgressBar(object sender, EventArgs e)
        {
            // The cast assumes every status sender passes StatusUpdateEventArgs. The update is
            // marshalled with BeginInvoke because the events can arrive off the UI thread.
            var evt = (StatusUpdateEventArgs)e;
            //Begins to invoke the action on the GUI thread
            BeginInvoke(new MethodInvoker(delegate
            {
                // Percentages above 100 are clamped, so a report of 130 shows as 100 rather than
                // exceeding the bar's range.
                progBarDetail.Value = evt.Percent > 100 ? 100 : evt.Percent;
                if (!string.IsNullOrEmpty(evt.Text))
                {
                    lblDetail.Text = evt.Text;
                }
            }));
        }

        /// <summary>
        /// Creates the worker task.
        /// </summary>
        private void WorkerTask()
        {
            // Three chained stages run in order: a search on the task pool, a download
            // continuation, and a final continuation that detaches handlers and decides the
            // outcome. ContinueWith is used without options, so each stage runs even when the
            // previous one faulted.
            Task.Factory.StartNew(() =>
            {
                BeginInvoke(new MethodInvoker(delegate
                {
                    RaiseUpdateUIEvent(new WizardStepEventArgs(false, false, false));
                    lblDownloadNote.Text = Resources.RES_DownloadMain;
                    if (DccManager.IsServer)
                    {
                        lblMain.Text = Resources.RES_Communicating;
                    }
                    else
                    {
                        lblMain.Text = Resources.RES_CommunicatingServer;
                    }
                    progBarMain.Value = 0;
                    lblDetail.Text = string.Empty;
                    progBarDetail.Value = 0;
                }));

                // The search runs only while UpdateCount is negative. On a retry after a
                // successful search, the search is skipped and the code goes straight back to
                // downloading.
                if (DCManager.UpdateCount < 0)
                {
                    if (DccManager.IsServer)
                    {
                        DCManager.SearchUpdates(ModulesConfig);
                        //#### Deactivate products
                        if (StepConfigurations.ContainsKey("AvoidProductsToDownload"))
                        {
                            DCManager.RemoveProductsFromDownloadAndInstall((List<string>)StepConfigurations["AvoidProductsToDownload"]);
                        }
                    }

                    //#### Network Install and Local Install
                    if (DCManager.InstallType == 0 || DCManager.InstallType == 2)
                    {
                        //#### Force int.MaxValue selected product to install all
                        if (DCManager.InstallType == 2)
                            DCManager.ChosenProductIndex = int.MaxValue;

                        DccManager.SearchUpdates(ModulesConfig, DCManager == null ? string.Empty : DCManager.DCPath, DCManager.ChosenProductIndex);
                    }
                }
            }).ContinueWith(r =>
            {
                // This Exception belongs to the search task, not to this continuation.
                if (r.Exception != null)
                {
                    // A failed search is shown as a failed download: Next retries.
                    LogTaskException(Log, r);
                    DCManager_DownloadError(this, EventArgs.Empty);
                    return;
                }
                // A client, or a server that found no updates, skips downloading. The final stage
                // then raises CanProceed directly.
                if (DccManager.IsServer && DCManager.UpdateCount > 0)
                {
                    BeginInvoke(new MethodInvoker(delegate
                    {
                        lblMain.Text = Resources.RES_StartingDownload;
                        //Network Install 25% progBar
                        if (DCManager.InstallType == 0) { progBarMain.Value = 25; } else { progBarMain.Value = 33; };
                    }));
                    // The handlers are attached just before DownloadUpdates and detached in the
                    // final stage, so a download error reported in between sets errorsOnDownload.
                    DCManager.DownloadFinished += DCManager_DownloadFinished;
                    DCManager.DownloadError += DCManager_DownloadError;
                    // FirstOrDefault().Value requires a userInstallPath attribute. Downloads go to
                    // a "Downloads" subfolder of that path.
                    DCManager.DownloadPath = Path.Combine(ModulesConfig.Attributes("userInstallPath").FirstOrDefault().Value, "Downloads");
                    DCManager.DownloadUpdates();
                }
            }).ContinueWith(r =>
            {
                // Detaching runs on every path, so a retry through CanExitStep can attach the
                // handlers again.
                DCManager.DownloadFinished -= DCManager_DownloadFinished;
                DCManager.DownloadError -= DCManager_DownloadError;
                // Worked cases: if the search fails, the first continuation sets errorsOnDownload,
                // and this stage does nothing more. If DownloadUpdates throws, r.Exception is set
                // here and the error path is taken once. If neither happens, the wizard may
                // proceed.
                if (r.Exception == null && !errorsOnDownload)
                    RaiseCanProceedEvent(null);
                else if (!errorsOnDownload)
                {
                    // A fault no download error reported (e.g. preparing the download folder).
                    LogTaskException(Log, r);
                    DCManager_DownloadError(this, EventArgs.Empty);
                }
            });
        }

        /// <summary>
        /// Fires when download error event is received
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void DCManager_DownloadError(object sender, EventArgs e)
        {
            // The flag is set before the UI update, so CanExitStep sees the failure even before
            // the queued label change runs.
            errorsOnDownload = true;
            BeginInvoke(new MethodInvoker(delegate
            {
                lblDownloadNote.Text = Resources.RES_DownloadFail;
                RaiseUpdateUIEvent(new WizardStepEventArgs(true, true, false));
            }));
        }

        /// <summary>
        /// Fired when DC reports a download as finished.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">The e.</param>
        private void DCManager_DownloadFinished(object sender, EventArgs e)
        {
            var productArgs = (DownloadEventArgs)e;
            // Only a downloaded SQLExpress2019 package is changed. Finish events for all other
            // products are ignored.
            if (productArgs.Application.Equals("SQLExpress2019", StringComparison.OrdinalIgnoreCase) && productArgs.PackagedDownloaded)
            {
                //#### Following lines to force instalation of SQL Express 2019
                var batFileName = "InstallSQLUserConfig.bat";
                var batFilePath = productArgs.LocalDownloadPath + "\\" + batFileName; 

                // Both the instance folder and the password are required, and without either no
                // batch file or notes change is written. The data folder falls back to the
                // instance folder unless SqlDataFolder is non-empty.
                if (StepConfigurations.ContainsKey("SqlInstallForder") && StepConfigurations.ContainsKey("SelectedSqlServerUserPassword"))
                {
                    var sqlDataFolder = (string)StepConfigurations["SqlInstallForder"];

                    if (StepConfigurations.ContainsKey("SqlDataFolder") && !String.IsNullOrEmpty((string)StepConfigurations["SqlDataFolder"]))
                    {
                        sqlDataFolder = (string)StepConfigurations["SqlDataFolder"];
                    }
                    //#### Replace @@REQUISITDIR@@ @@INSTANCEDIR@@ @@SQLDATADIR@@ @@PASSWORD@@ with real build configuration
                    string instructions = Resources.InstallSQLUserConfig.Replace(
                        "@@REQUISITDIR@@", productArgs.LocalDownloadPath)
                        .Replace("@@INSTANCEDIR@@", (string)StepConfigurations["SqlInstallForder"])
                        .Replace("@@SQLDATADIR@@", sqlDataFolder)
                        .Replace("@@PASSWORD@@", ((string)StepConfigurations["SelectedSqlServerUserPassword"]).Replace("%", "%%"));

                    // Encoding.Default writes the script in the system's default code page, and an
                    // existing file of the same name is overwritten.
                    File.WriteAllText(batFilePath, instructions, Encoding.Default);

                    //#### Alterar dados do ficheiro .notes para iniciar o ficheiro (DOWNLOAD.notes) bat criado
                    var notesFilePath = productArgs.LocalDownloadPath + "\\" + productArgs.NotesFileName;
                    // Read the XML.
                    XDocument doc = XDocument.Load(productArgs.LocalDownloadPath + "\\" + productArgs.NotesFileName, LoadOptions.None);
                    // Set the CommandLine element to the name of the bat created
                    doc.Descendants("CommandLine").First().SetValue(batFileName);
                    // Use the SetValue method to set the atr values as empty
                    doc.Descendants("Parameters").First().SetValue("");
                    // save xml
                    doc.Save(notesFilePath);
                }
            }
        }

        /// <summary>
        /// Reports a faulted task by logging every exception in its chain and then setting
        /// userInstallOutcome to NOK.
        /// </summary>
        private void LogTaskException(Logger log, Task r)
        {
            Exception exp = r.Exception;
            // Only an exact AggregateException is unwrapped, and only by one level. lblMain.Text
            // is included so the log names the phase that was running.
            if (exp.GetType().Equals(typeof(AggregateException)) && exp.InnerException != null)
            {
                exp = exp.InnerException;
            }

            while (exp != null)
            {
                log.LogError(string.Format(CultureInfo.InvariantCulture, Resources.RES_Error1, Environment.NewLine, lblMain.Text, exp.Message, exp.StackTrace));

                // The status event is added once, for the innermost exception, while each level of
                // the chain gets its own error log entry.
                if (exp.InnerException == null)
                {
                    log.AddStatusEvent(string.Format(CultureInfo.InvariantCulture, Resources.RES_Error3, lblMain.Text), exp.Message, InstallEventType.Error);
                }

                exp = exp.InnerException;
            }

            ModulesConfig.SetAttributeValue("userInstallOutcome", "NOK");
        }
        #endregion Private Methods

        #region Component Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The designer value of 50 on both progress bars is only a preview, because WorkerTask
        /// resets them to 0 before any work starts.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(CtlDownload));
            this.lblMain = new Label();
            this.lblDetail = new Label();
            this.lblDownloadNote = new Label();
            this.progBarDetail = new NewProgressBar();
            this.progBarMain = new NewProgressBar();
            this.SuspendLayout();
            // 
            // lblMain
            // 
            this.lblMain.AutoEllipsis = true;
            resources.ApplyResources(this.lblMain, "lblMain");
            this.lblMain.ForeColor = Color.DimGray;
            this.lblMain.Name = "lblMain";
            // 
            // lblDetail
            // 
            this.lblDetail.AutoEllipsis = true;
            resources.ApplyResources(this.lblDetail, "lblDetail");
            this.lblDetail.ForeColor = Color.DimGray;
            this.lblDetail.Name = "lblDetail";
            // 
            // lblDownloadNote
            // 
            this.lblDownloadNote.AutoEllipsis = true;
            resources.ApplyResources(this.lblDownloadNote, "lblDownloadNote");
            this.lblDownloadNote.ForeColor = Color.DimGray;
            this.lblDownloadNote.Name = "lblDownloadNote";
            // 
            // progBarDetail
            // 
            resources.ApplyResources(this.progBarDetail, "progBarDetail");
            this.progBarDetail.Name = "progBarDetail";
            this.progBarDetail.Value = 50;
            // 
            // progBarMain
            // 
            resources.ApplyResources(this.progBarMain, "progBarMain");
            this.progBarMain.Name = "progBarMain";
            this.progBarMain.Value = 50;
            // 
            // CtlDownload
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.Transparent;
            this.Controls.Add(this.lblDownloadNote);
            this.Controls.Add(this.lblMain);
            this.Controls.Add(this.progBarDetail);
            this.Controls.Add(this.progBarMain);
            this.Controls.Add(this.lblDetail);
            this.Name = "CtlDownload";
            this.ResumeLayout(false);
        }

        #endregion Component Designer generated code
    }
}
