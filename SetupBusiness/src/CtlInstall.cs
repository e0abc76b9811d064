/*
 * Runs the installation as an unattended wizard step that shows progress on two bars and two
 * labels. EnterStep applies branding, subscribes the progress handlers, opens the DCManager
 * connection, reads the install type from ModulesConfig and starts WorkerTask, which runs
 * InstallRequisits and then, when updates exist, InstallUpdates on a background task. The
 * continuation logs any failure, records the userInstallOutcome attribute in ModulesConfig, writes
 * the log files and raises the can-proceed event. All control updates go through BeginInvoke
 * because the work runs off the UI thread. On a server, when the install-finished event names the
 * product "SQLExpress2019" outside update mode, firewall rules are rebuilt and remote access is
 * enabled through a SQL batch.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;

using SetupBusiness.Core;
using SetupBusiness.Core.Helpers;
using SetupBusiness.Properties;

namespace SetupBusiness
{
    public partial class CtlInstall : BaseWizardStep
    {

        public CtlInstall()
        {
            this.InitializeComponent();
            // Starts empty; the SQL follow-up methods later read the keys "SqlInstallForder",
            // "SelectedSqlServer", "SelectedSqlServerUserName" and "SelectedSqlServerUserPassword"
            // from it with the indexer, so those keys must be filled in before the SQL install
            // finishes.
            this.StepConfigurations = new Dictionary<string, object>();
        }

        #region *******  Inherited methods  *******

        /// <summary>
        /// Step unattended setting
        /// </summary>
        public override bool Unattended
        {
            get { return true; }
        }

        /// <summary>
        /// Verifica se o passo pode ser executado ou não, dependendo de critérios
        /// definidos no próprio passo. 
        /// Deve ser override nos passos que assim o exigirem.
        /// </summary>
        /// <returns>true indica que o passo pode ser realizado. false indica o contrário.</returns>
        public override bool CanEnterStep()
        {
            return true;
        }

        /// <summary>
        /// Verifica se o passo pode ser terminado ou não, dependendo de critérios
        /// definidos no próprio passo. 
        /// Se não for override toma-se os true como default.
        /// </summary>
        /// <param name="forward">Indica se estamos em passo forward ou backwards</param>
        /// <returns>true indica que o passo pode ser realizado. false indica o contrário.</returns>
        public override bool CanExitStep(bool forward)
        {
            return true;
        }

        /// <summary>
        /// Entrou no passo. Neste método são despoletadas as acções inerentes ao passo.
        /// </summary>
        public override void EnterStep()
        {
            // Branding fonts and colours replace the designer defaults each time the step is
            // entered; on the progress bars ForeColor carries the highlight colour.
            this.lblMain.Font = new Font(BrandingConfig.BaseElementsFontName, BrandingConfig.BaseElementsFontSize); 
            this.lblMain.ForeColor = BrandingConfig.BaseElementsFontColor;
            this.lblDetail.Font = new Font(BrandingConfig.BaseElementsFontName, BrandingConfig.BaseElementsFontSize);
            this.lblDetail.ForeColor = BrandingConfig.BaseElementsFontColor;
            this.progBarDetail.ForeColor = BrandingConfig.HighlightActiveBackColor;
            this.progBarMain.ForeColor = BrandingConfig.HighlightActiveBackColor;

            // DCManager progress and finish events are only wired on a server, so the SQL
            // follow-up can only run there; DccManager progress is wired in both roles.
            if (DccManager.IsServer)
            {
                DCManager.StatusUpdate += this.UpdateProgressBar;
                DCManager.InstallFinished += this.DCManager_InstallFinished;
            }
            DccManager.StatusUpdate += this.UpdateProgressBar;


            this.Log.LogEvent(Resources.RES_InitializeDeploymentCenter);

            // The connection is initialized before InstallType is set, and both happen before
            // WorkerTask, whose stages branch on InstallType. A missing "userInstallType"
            // attribute makes .Value throw, and a non-integer value makes int.Parse throw, here on
            // the UI thread.
            this.DCManager.InitializeDeploymentCenterConnection(this.ModulesConfig);
            this.DCManager.InstallType = int.Parse(this.ModulesConfig.Attribute("userInstallType").Value,
                CultureInfo.InvariantCulture);

            // Returns at once; the step leaves the wizard only when the worker's continuation
            // raises the can-proceed event.
            this.WorkerTask();
        }

        private void DCManager_InstallFinished(object sender, EventArgs e)
        {
            // The cast throws InvalidCastException if the event carries any other EventArgs type.
            // The product name is compared ordinally and case-sensitively, and the firewall rules
            // are added before remote access is switched on.
            var args = (InstallEventArgs)e;
            if (args.ProductName.Equals("SQLExpress2019") && !UpdateMode && DccManager.IsServer)
            {
                AddFirewallSqlExceptions();

                ConfigureSqlRemoteAccess();
            }
        }

        /// <summary>
        /// Runs four netsh commands in order: delete the inbound and outbound rules with the fixed
        /// names, then add them again so that repeated runs do not pile up rules with the same
        /// name.
        /// </summary>
        private void AddFirewallSqlExceptions()
        {
            var firstcommand = "advfirewall firewall delete rule name=\"MSSQL$PRIEXPRESS100 Rule IN\"";
            var secondcommand = "advfirewall firewall delete rule name=\"MSSQL$PRIEXPRESS100 Rule OUT\"";
            var thirdcommand = "advfirewall firewall add rule name=\"MSSQL$PRIEXPRESS100 Rule IN\" dir=in action=allow program=\"{0}\\MSSQL15.PRIEXPRESS100\\MSSQL\\Binn\\sqlservr.exe\" enable=\"yes\" profile=\"any\"";
            var fourthcommand = "advfirewall firewall add rule name=\"MSSQL$PRIEXPRESS100 Rule OUT\" dir=out action=allow program=\"{0}\\MSSQL15.PRIEXPRESS100\\MSSQL\\Binn\\sqlservr.exe\" enable=\"yes\" profile=\"any\"";
            // The {0} placeholder becomes the configured install folder; for a value of D:\Sql the
            // program path is D:\Sql\MSSQL15.PRIEXPRESS100\MSSQL\Binn\sqlservr.exe.
            thirdcommand = string.Format(CultureInfo.CurrentCulture, thirdcommand,
                StepConfigurations["SqlInstallForder"]);
            fourthcommand = string.Format(CultureInfo.CurrentCulture, fourthcommand,
                StepConfigurations["SqlInstallForder"]);

            // UseShellExecute must be false for RedirectStandardOutput to be allowed, and
            // CreateNoWindow keeps a console from appearing during setup.
            Process p = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = "netsh.exe",
                    Arguments = firstcommand,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                }
            };
            p.Start();
            // Reading until EndOfStream drains netsh's output and blocks until the process closes
            // it, so each command ends before the next one starts and a delete cannot race the
            // matching add. Errors from ReadLine are swallowed.
            while (!p.StandardOutput.EndOfStream)
            {
                try
                {
                    p.StandardOutput.ReadLine();
                }
                catch { }
            }

            // Same start-and-drain pattern for deleting the outbound rule.
            p = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = "netsh.exe",
                    Arguments = secondcommand,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                }
            };
            p.Start();
            while (!p.StandardOutput.EndOfStream)
            {
                try
                {
                    p.StandardOutput.ReadLine();
                }
                catch { }
            }

            // Adds the inbound allow rule for the formatted executable path on every firewall
            // profile.
            p = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = "netsh.exe",
                    Arguments = thirdcommand,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                }
            };
            p.Start();
            while (!p.StandardOutput.EndOfStream)
            {
                try
                {
                    p.StandardOutput.ReadLine();
                }
                catch { }
            }

            // Adds the matching outbound allow rule.
            p = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = "netsh.exe",
                    Arguments = fourthcommand,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                }
            };
            p.Start();

            while (!p.StandardOutput.EndOfStream)
            {
                try
                {
                    p.StandardOutput.ReadLine();
                }
                catch { }
            }
        }

        private void ConfigureSqlRemoteAccess()
        {
            // Uses SQL authentication with the server, user and password held in
            // StepConfigurations; Convert.ToString turns a null entry into an empty string. No
            // database is named, so the login's default database is used.
            var connectionBuilder = new System.Data.SqlClient.SqlConnectionStringBuilder
            {
                DataSource = Convert.ToString(StepConfigurations["SelectedSqlServer"], CultureInfo.CurrentCulture),
                UserID = Convert.ToString(StepConfigurations["SelectedSqlServerUserName"], CultureInfo.CurrentCulture),
                Password = Convert.ToString(StepConfigurations["SelectedSqlServerUserPassword"], CultureInfo.CurrentCulture)
            };
            using (var conn = new System.Data.SqlClient.SqlConnection(connectionBuilder.ConnectionString))
            {
                try
                {
                    conn.Open();
                    var command = new System.Data.SqlClient.SqlCommand
                    {
                        CommandType = System.Data.CommandType.Text,
                        CommandText = string.Format(CultureInfo.CurrentCulture, "EXEC sp_configure 'remote access', 1;{0}RECONFIGURE;", Environment.NewLine),
                        Connection = conn
                    };
                    command.ExecuteNonQuery();
                    conn.Close();
                    
                }
                catch (System.Data.SqlClient.SqlException ex)
                {
                    // Only SqlException is caught and logged, so a failed connection or command
                    // does not stop the install. Other exceptions still reach whoever raised the
                    // finish event.
                    this.Log.LogEvent($"{Resources.RES_SqlConnectionFailed}{Environment.NewLine}Error:{Environment.NewLine}{ex.Message}");
                    return;
                }
            }
        }

        /// <summary>
        /// Verifica se o passo é necessário ou não.
        /// </summary>
        /// <returns>Booleano .true. indica que é necessário executar o passo.</returns>
        public override bool IsStepNeeded()
        {
            return true;
        }

        /// <summary>
        /// Verifica se podemos recuar para o passo prévio.
        /// </summary>
        /// <returns>Booleano .true. indica que podemos voltar atrás.</returns>
        public override bool CanRecedStep()
        {
            // The step cannot be left backwards once the installation has started.
            return false;
        }

        /// <summary>
        /// Saiu do passo.
        /// </summary>
        public override void ExitStep()
        {
            
        }

        public override bool ShowNextButton(bool btnVisible)
        {
            // Both navigation buttons stay hidden whatever the wizard asks; the step moves on only
            // through RaiseCanProceedEvent at the end of WorkerTask.
            return false;
        }

        public override bool ShowPreviousButton(bool btnVisible)
        {
            return false;
        }

        #endregion

        #region ********  Events  ********

        private void UpdateProgressBar(object sender, EventArgs e)
        {
            // Managers raise this from their own threads, so the cast happens there and the
            // control changes are posted to the UI thread. Percent is capped at 100, so 130 shows
            // as 100, and a null or empty Text keeps the previous detail line.
            StatusUpdateEventArgs evt = (StatusUpdateEventArgs)e;
            this.BeginInvoke(new System.Windows.Forms.MethodInvoker(() =>
            {
                this.progBarDetail.Value = evt.Percent > 100 ? 100 : evt.Percent;
                if (!String.IsNullOrEmpty(evt.Text))
                {
                    this.lblDetail.Text = evt.Text;
                }
            }));
        }

        #endregion ****** Events ******

        #region ********  Functions  ********

        private void WorkerTask()
        {
            // The body runs on the thread pool. It resets both bars and labels first; updates are
            // only tried when InstallRequisits returns true, meaning no restart is pending, and
            // when either manager counted at least one update.
            Task.Factory.StartNew(() =>
            {
                this.BeginInvoke(new System.Windows.Forms.MethodInvoker(() =>
                {
                    this.lblMain.Text = Resources.RES_Communicating;
                    this.progBarMain.Value = 0;
                    this.lblDetail.Text = string.Empty;
                    this.progBarDetail.Value = 0;
                }));

                if (this.InstallRequisits())
                {
                    if (this.DCManager.UpdateCount > 0 || this.DccManager.UpdateCount > 0)
                    {
                        this.InstallUpdates();
                    }
                }
            }).ContinueWith((r) =>
            {
                // The continuation runs after success or failure alike. On failure
                // LogTaskException sets "NOK" first, so ReportWorkerJob finds the attribute
                // already present and leaves it unchanged.
                if (r.Exception != null)
                {
                    this.LogTaskException(this.Log, r);
                }

                this.ReportWorkerJob();
                // Always raised last, after the outcome and logs are written, so the wizard moves
                // on even after an error.
                this.RaiseCanProceedEvent(null);
            });
        }

        private void ReportWorkerJob()
        {
            this.BeginInvoke(new System.Windows.Forms.MethodInvoker(() =>
            {
                this.lblMain.Text = Resources.RES_InstallFinished;
            }));

            // An outcome is only written when none exists yet, i.e. when no earlier failure
            // recorded "NOK".
            if (this.ModulesConfig.Attribute("userInstallOutcome") == null) // Configuração não foi tentada
            {
                // In a normal install the result is "RESTART" if either manager needs a reboot,
                // otherwise "OK".
                if (!this.UpdateMode)
                {
                    if (this.DCManager.RestartNeeded || this.DccManager.RestartNeeded)
                    {
                        this.ModulesConfig.SetAttributeValue("userInstallOutcome", "RESTART");
                    }
                    else
                    {
                        this.ModulesConfig.SetAttributeValue("userInstallOutcome", "OK");
                    }
                }
                else
                {
                    // Não foram encontradas atualizações para aplicar  
                    if (this.DCManager.UpdateCount == 0 && !DccManager.OneApp)
                    {
                        // In update mode, if DCManager found no updates and OneApp is false, the
                        // result is "NOMODULES" even when DccManager had updates. For example,
                        // UpdateCount 0 with OneApp false gives NOMODULES, while UpdateCount 0
                        // with OneApp true falls through to RESTART or OK.
                        this.ModulesConfig.SetAttributeValue("userInstallOutcome", "NOMODULES");
                    }
                    else
                    {
                        if (this.DCManager.RestartNeeded || this.DccManager.RestartNeeded)
                        {
                            this.ModulesConfig.SetAttributeValue("userInstallOutcome", "RESTART");
                        }
                        else
                        {
                            this.ModulesConfig.SetAttributeValue("userInstallOutcome", "OK");
                        }
                    }
                }
            }

            // Both logs are written to the application's startup folder after the outcome is set,
            // on success and on failure alike.
            this.Log.WriteToFile(Path.Combine(Application.StartupPath, "Installation.Log"));
            this.Log.WriteEventsToFile(Path.Combine(Application.StartupPath, "InstallationEvents.Log"));
        }

        private void LogTaskException(Logger log, Task r)
        {
            // Task.Exception is an AggregateException; only its first InnerException is followed,
            // so further aggregated exceptions are not logged.
            Exception currentTaskEx = r.Exception;

            if (currentTaskEx.GetType().Equals(typeof(AggregateException)))
            {
                // If the exception is AggregateException, then it means executing
                // the task chain. Get the InnerException exception thrown contained in 
                // the aggregation.
                if (currentTaskEx.InnerException != null)
                {
                    currentTaskEx = currentTaskEx.InnerException;
                }
            }

            // go through the full tree of inner exceptions 
            while (currentTaskEx != null)
            {
                // Log all inner exception messages
                log.LogError(string.Format(CultureInfo.InvariantCulture, Resources.RES_Error1,
                    Environment.NewLine, this.lblMain.Text, currentTaskEx.Message, currentTaskEx.StackTrace));

                // Only the innermost exception becomes a status event, so the end-of-run summary
                // shows the root cause rather than the wrappers.
                if (currentTaskEx.InnerException == null)
                {
                    // Base message of error need to be fired as an event to be displayed in 
                    // details at the end of the execution.
                    log.AddStatusEvent(
                        string.Format(CultureInfo.InvariantCulture, Resources.RES_Error3, this.lblMain.Text),
                        currentTaskEx.Message, InstallEventType.General); // Generic event type    		
                }

                currentTaskEx = currentTaskEx.InnerException;
            }

            // Assign userInstallOutcome to warn configurator.exe wasn't succesfull finished    		
            this.ModulesConfig.SetAttributeValue("userInstallOutcome", "NOK");
        }

        private bool InstallRequisits()
        {
            // Read outside the try, so a missing "userInstallPath" attribute throws without the
            // failure label or the final bar reset.
            string destinationDir = this.ModulesConfig.Attribute("userInstallPath").Value;
            bool canInstallUpdates = true;
            try
            {

                this.BeginInvoke(new System.Windows.Forms.MethodInvoker(() =>
                {
                    // The main bar marks the stage: install type 0 starts at 50, any other type at
                    // 66.
                    if (this.DCManager.InstallType == 0)
                    {
                        this.progBarMain.Value = 50;
                    }
                    else
                    {
                        this.progBarMain.Value = 66;
                    }
                    this.progBarDetail.Value = 0;
                    this.lblMain.Text = Resources.RES_InstallingRequisits;
                    this.Log.LogEvent(this.lblMain.Text);
                }));

                // Instalação de prépaser da DCc
                if (DccManager.IsServer)
                {
                    // Instalação de prépaser do CSD
                    DCManager.InstallRequirements(ModulesConfig, destinationDir);
                }
                else
                {
                    DccManager.InstallRequirements();
                }

                // A pending reboot from either manager is registered and makes the method return
                // false, so WorkerTask skips InstallUpdates.
                if (this.DCManager.RestartNeeded || this.DccManager.RestartNeeded)
                {
                    InstallationHelper.AddRebootNeeded();
                    canInstallUpdates = false;
                }

                this.BeginInvoke(new System.Action(() =>
                {
                    this.lblMain.Text = Resources.RES_InstallFinished;
                    this.Log.LogEvent(this.lblMain.Text);
                }));
            }
            catch (Exception)
            {
                // The label shows the failure stage and the exception is rethrown with its stack
                // intact, so the task faults and the continuation logs it.
                this.BeginInvoke(new System.Action(() => { this.lblMain.Text = Resources.RES_InWizardExecution; }));
                throw;
            }
            finally
            {
                // Runs on success and failure; it is posted after the success or failure label, so
                // the UI queue applies it last and both bars end at 100.
                this.BeginInvoke(new System.Action(() =>
                {
                    this.progBarMain.Value = 100;
                    this.progBarDetail.Value = 100;
                    this.lblDetail.Text = string.Empty;
                }));
            }
            return canInstallUpdates;
        }

        private void InstallUpdates()
        {
            string destinationDir = this.ModulesConfig.Attribute("userInstallPath").Value;

            try
            {
                // Starts true so that, on a workstation, which never runs the server stage, the
                // DccManager service updates are not blocked.
                bool serviceUpdatesInstalled = true;

                // Instalação da parte CSD
                if (DccManager.IsServer)
                {
                    // Instalação de atualizações de prépaser do CSD
                    this.BeginInvoke(new System.Windows.Forms.MethodInvoker(() =>
                    {
                        if (this.DCManager.InstallType == 0)
                        {
                            this.progBarMain.Value = 50;
                        }
                        else
                        {
                            this.progBarMain.Value = 66;
                        }
                        this.progBarDetail.Value = 0;
                        if (this.DCManager.InstallType == 0)
                        {
                            this.lblMain.Text = Resources.RES_InstallingServer;
                        }
                        else
                        {
                            this.lblMain.Text = Resources.RES_InstallingProduct;
                        }
                        this.Log.LogEvent(lblMain.Text);
                    }));

                    // Order matters here: service updates, then configuration, then module
                    // updates. The service result decides whether the workstation service updates
                    // run further down.
                    serviceUpdatesInstalled = this.DCManager.InstallServiceUpdates(destinationDir);

                    this.DCManager.UpdateConfiguration(this.ModulesConfig, destinationDir);
                    this.Log.LogEvent(Resources.RES_ConfiguringDC);

                    this.DCManager.InstallModuleUpdates(this.ModulesConfig, destinationDir);
                }

                // The workstation stage runs only for install types 0 and 2. The main bar moves to
                // 75 on a server, after the server stage, or to 50 on a workstation.
                if (this.DCManager.InstallType == 0 || this.DCManager.InstallType == 2)
                {
                    // Atualiza barra de progressão Global para etapa de instalação de DC CLIENTE
                    this.BeginInvoke(new System.Action(() =>
                    {
                        if (DccManager.IsServer)
                        {
                            this.progBarMain.Value = 75;
                        }
                        else
                        {
                            this.progBarMain.Value = 50;
                        }
                        this.progBarDetail.Value = 0;
                        this.lblMain.Text = Resources.RES_InstallingWorkstation;
                        this.Log.LogEvent(lblMain.Text);
                    }));

                    this.Log.LogEvent(Resources.RES_ConfiguringDCCModules);

                    // Instalação de atualizações de prépaser do CSD
                    if ((this.DCManager.InstallType == 0 || this.DCManager.InstallType == 2) & serviceUpdatesInstalled)
                    {
                        this.DccManager.InstallServiceUpdates(destinationDir);
                    }
                    // Updates are searched for before module updates are installed, using the DC
                    // path and chosen product index from DCManager.
                    this.DccManager.SearchUpdates(this.ModulesConfig, this.DCManager.DCPath, this.DCManager.ChosenProductIndex);
                    this.DccManager.InstallModuleUpdates(this.ModulesConfig, this.DCManager == null ? string.Empty : this.DCManager.DCPath, this.DCManager.ChosenProductIndex);
                }

                // Utilizador usurpa a identidade
                if (!DccManager.IsServer && this.ModulesConfig.Attribute("dccLogin") != null)
                {
                    var domain = this.ModulesConfig.Attribute("dccDomain").Value;
                    var user = this.ModulesConfig.Attribute("dccLogin").Value;
                    var pwd = this.ModulesConfig.Attribute("dccPassword").Value;
                    EncryptionHelper.SetImpersonationCredentials(domain, user, pwd);
                }

                this.BeginInvoke(new System.Action(() =>
                {
                    lblMain.Text = Resources.RES_InstallFinished;
                    this.Log.LogEvent(this.lblMain.Text);
                }));
            }
            catch (Exception)
            {
                this.BeginInvoke(new System.Action(() => { this.lblMain.Text = Resources.RES_InWizardExecution; }));
                throw;
            }
            finally
            {
                this.BeginInvoke(new System.Action(() =>
                {
                    this.progBarMain.Value = 100;
                    this.progBarDetail.Value = 100;
                    this.lblDetail.Text = string.Empty;
                }));

                // Starts the named service in the finally block, so it is started after success
                // and after failure alike.
                ServiceHelper.StartService("IxrirenWindowsService300");
            }
        }

        #endregion ****** Functions ******
    }
}
