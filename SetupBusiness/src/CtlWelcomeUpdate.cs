/*
 * Runs the welcome step of the update wizard. On entry it styles the controls from the branding
 * settings and records the install type and path in ModulesConfig. It then starts a background
 * chain that checks connectivity, looks for a newer setup and searches the deployment centre and
 * DccManager for updates. Worker-thread code reaches the controls only through BeginInvoke, and
 * the queued delegates run in the order they are posted. The shared noConnectivity flag, the
 * acceptance checkbox and the spinner's visibility feed VerifyProceed, which raises the step's UI
 * event. When no updates are found, the chain records NOMODULES and jumps to the finish step.
 */
using MRG.Controls.UI;
using SetupBusiness.Core;
using SetupBusiness.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace SetupBusiness
{
    public partial class CtlWelcomeUpdate : BaseWizardStep
    {
        /// <summary>
        /// Starts true so VerifyProceed keeps the first flag false until the background check
        /// proves connectivity. It is written on a worker thread and read by the UI-thread code.
        /// </summary>
        private bool noConnectivity = true;

        public CtlWelcomeUpdate()
        {
            InitializeComponent();

            // Places the license link right after the accept label. For example, Left 20 and Width
            // 100 put it at 120.
            linkLicense.Left = lblAccept.Left + lblAccept.Width;
        }

        public override bool CanEnterStep()
        {
            return true;
        }

        public override bool CanExitStep(bool forward)
        {
            bool valid = true;
            // Refreshes the UI state from the current flags. Leaving is never blocked here, in
            // either direction.
            VerifyProceed();
            return valid;
        }

        public override void EnterStep()
        {
            lblWelcomeHeader.Text = string.Format(CultureInfo.InvariantCulture, Resources.RES_UpdateWelcomeMessage, BrandingConfig.ProductName);

            lblWelcomeHeader.Font = new Font(BrandingConfig.HeaderFontName, BrandingConfig.HeaderFontSize, FontStyle.Bold);
            lblWelcomeHeader.ForeColor = BrandingConfig.HeaderFontColor;
            lblWelcomeHeader.BackColor = Color.Transparent;

            lblUpdateStatus.Font = new Font(BrandingConfig.BaseElementsFontName, BrandingConfig.BaseElementsFontSize, FontStyle.Bold);
            lblUpdateStatus.ForeColor = BrandingConfig.BaseElementsFontColor;
            lblUpdateStatus.BackColor = Color.Transparent;

            chkAcceptTerms.Font = new Font(BrandingConfig.BaseElementsFontName, BrandingConfig.BaseElementsFontSize, FontStyle.Bold);

            lblDisclaimer.Font = new Font(BrandingConfig.BaseElementsFontName, BrandingConfig.BaseElementsFontSize - 1);

            linkLicense.LinkColor = BrandingConfig.HighlightActiveBackColor;
            lnkProxyConfig.LinkColor = BrandingConfig.HighlightActiveBackColor;

            lnkFAQ.Font = new Font(BrandingConfig.BaseElementsFontName, BrandingConfig.BaseElementsFontSize - 1);
            lnkManual.Font = lnkFAQ.Font;

            lnkFAQ.LinkColor = BrandingConfig.HighlightActiveBackColor;
            lnkManual.LinkColor = BrandingConfig.HighlightActiveBackColor;

            lcircleLoading.Color = BrandingConfig.HighlightActiveBackColor;

            // Runs before the check starts, while noConnectivity is still true, so the first flag
            // stays false until the background chain finishes.
            VerifyProceed();

            // Must come before CheckRequirements, because SendUpdateRequest parses the
            // userInstallType written here.
            PreloadExistingData();

            CheckRequirements();

            // SendUpdateRequest removes the products named here from the deployment centre
            // download. The key is added once and kept when the step is entered again.
            if (!StepConfigurations.ContainsKey("AvoidProductsToDownload"))
            {
                StepConfigurations.Add("AvoidProductsToDownload", new List<string>() { "SQL Express" });
            }
        }

        public override bool IsStepNeeded()
        {
            return true; // Update mode.
        }

        public override bool CanRecedStep()
        {
            return false;
        }

        public override void ExitStep()
        {
             // Makes sure the list exists even when the step is left through the link handlers,
             // which call ExitStep before they jump.
             if (!StepConfigurations.ContainsKey("AvoidProductsToDownload"))
            {
                StepConfigurations.Add("AvoidProductsToDownload", new List<string>() { "SQL Express" });
            }
        }

        public override string NextButtonText(string txtNextButton)
        {
            // The incoming text is ignored; the label depends only on UpdateMode.
            return UpdateMode ? Resources.RES_Update : Resources.RES_Install;
        }

        private void CheckRequirements()
        {
            lblDisclaimer.Text = string.Format(CultureInfo.InvariantCulture, Resources.RES_VerifyingConnectivity, Environment.NewLine);

            lnkProxyConfig.Visible = false;
            lnkProxyConfig.Left = lnkFAQ.Left;

            StartLoadingCircle();

            // The first continuation has no options, so it runs after the connectivity check off
            // the UI thread. That is why every control change below is posted with BeginInvoke.
            Task.Factory.StartNew(() => { noConnectivity = !HttpHelper.CheckConnectivity(ModulesConfig); })
            .ContinueWith(a =>
            {
                if (noConnectivity)
                {
                    BeginInvoke((MethodInvoker)delegate
                    {
                        lblUpdateStatus.Text = Resources.RES_StatusNoConnectivity;
                        lnkProxyConfig.Visible = true;

                        // Without a saved proxy setting, the user is pointed to proxy
                        // configuration; otherwise a plain no-connectivity message is shown.
                        if (ModulesConfig.Attribute("proxyConfig") == null)
                        {
                            lblDisclaimer.Text = Resources.RES_ConfigProxy;
                        }
                        else
                        {
                            lblDisclaimer.Text = Resources.RES_NoConnectivity;
                        }
                    });
                }
                else
                {
                    // Runs synchronously on the worker and may end the application if a newer
                    // setup installs.
                    CheckForNewSetupVersions();

                    BeginInvoke((MethodInvoker)delegate
                    {
                        // The searching text is shown only on a server, where SendUpdateRequest
                        // queries the deployment centre.
                        if(DccManager.IsServer)
                        {
                            lblUpdateStatus.Text = Resources.RES_SearchingUpdates;
                            lblDisclaimer.Text = Resources.RES_SearchingUpdates;
                        }
                    });

                    // The flag was false when this branch began and is written only by the first
                    // task, so the search runs.
                    if (!noConnectivity)
                    {
                        SendUpdateRequest();
                    }

                    BeginInvoke((MethodInvoker)delegate
                    {
                        lblDisclaimer.Text = Resources.RES_AcceptEula;

                        // If either manager reports at least one update, the user stays on this
                        // step. With both counts at zero, the logs are written out, NOMODULES is
                        // recorded and the wizard jumps to finish. The spinner delegate below is
                        // posted later, so it sees that attribute and skips VerifyProceed.
                        if (DCManager.UpdateCount > 0 || DccManager.UpdateCount > 0)
                        {
                            lblUpdateStatus.Text = Resources.RES_NewVersionsAvailable;
                        }
                        else
                        {
                            Log.LogEvent(Resources.RES_NoModules);
                            Log.WriteToFile(Path.Combine(Application.StartupPath, "Installation.Log"));
                            Log.WriteEventsToFile(Path.Combine(Application.StartupPath, "InstallationEvents.Log"));

                            ModulesConfig.SetAttributeValue("userInstallOutcome", "NOMODULES");
                            RaiseShowStepEvent(new WizardStepEventArgs(StepsConfig.GetStepByName("finish")));
                        }
                    });
                }

                // Runs in both branches, so the spinner is always hidden once the checks end;
                // VerifyProceed reads its visibility to decide whether Next is enabled, and runs
                // again here unless the wizard has jumped to the finish step.
                BeginInvoke((MethodInvoker)delegate
                {
                    StopLoadingCircle();
                    lblDisclaimer.Left = lnkFAQ.Left;
                    if (ModulesConfig.Attribute("userInstallOutcome") == null)
                    {
                        VerifyProceed();
                    }
                });
            }).ContinueWith(a =>
            {
                // A fault of the checks (e.g. the deployment centre search on a network error) is
                // logged and shown; the spinner stops and Next follows the terms again.
                Exception exp = a.Exception?.InnerException;
                // Here a is the first continuation, and the inner exception is its first failure,
                // such as int.Parse in SendUpdateRequest. A fault there stops the chain before the
                // spinner delegate is posted, so this branch has to hide the spinner itself.
                if (exp != null)
                {
                    BeginInvoke((MethodInvoker)delegate
                    {
                        // The status text is read before it is replaced, so the log names the
                        // stage that failed.
                        Log.LogError(string.Format(CultureInfo.InvariantCulture, Resources.RES_Error1, Environment.NewLine, lblUpdateStatus.Text, exp.Message, exp.StackTrace));
                        lblUpdateStatus.Text = string.Format(CultureInfo.InvariantCulture, Resources.RES_Error3, lblUpdateStatus.Text);
                        lblDisclaimer.Text = exp.Message;
                        StopLoadingCircle();
                        lblDisclaimer.Left = lnkFAQ.Left;
                        VerifyProceed();
                    });
                }
            });
        }

        private void CheckForNewSetupVersions()
        {
            using (var setupAuManager = new SetupAutoUpdateManager(Log, ModulesConfig, BrandingConfig.PackageName, UpdateMode))
            {
                BeginInvoke((MethodInvoker)delegate
                {
                    Log.LogEvent(Resources.RES_SearchSetupUpdates);
                    lblUpdateStatus.Text = Resources.RES_SearchSetupUpdates;
                });

                if (setupAuManager.CheckForNewSetupVersion())
                {
                    BeginInvoke((MethodInvoker)delegate
                    {
                        Log.LogEvent(Resources.RES_NewSetupVersionFound);
                        lblUpdateStatus.Text = Resources.RES_NewSetupVersionFound;
                    });

                    // The pause runs on the worker thread and leaves the found-version message on
                    // screen for two seconds before the update starts.
                    System.Threading.Thread.Sleep(2000);

                    // Exit is posted only when the auto-update reports success; otherwise the
                    // checks continue with the current setup.
                    if (setupAuManager.ExecuteSetupAutoUpdate())
                    {
                        BeginInvoke((MethodInvoker)delegate
                        {
                            Application.Exit();
                        });
                    }
                }
            }
        }

        private void SendUpdateRequest()
        {
            string serverPath = string.Empty;

            // Only a server queries the deployment centre. Elsewhere serverPath stays empty and
            // InstallType is not assigned here, so the DccManager search below depends on the
            // value DCManager already holds.
            if (DccManager.IsServer)
            {
                DCManager.InitializeDeploymentCenterConnection(ModulesConfig);

                // The value comes from PreloadExistingData and is 0 or 1 on a server. A missing
                // attribute or a non-number throws, and the fault continuation reports it.
                DCManager.InstallType = int.Parse(ModulesConfig.Attribute("userInstallType").Value, CultureInfo.InvariantCulture);

                DCManager.StatusUpdate += DcManager_StatusUpdate;
                try
                {
                    DCManager.SearchUpdates(ModulesConfig);
                }
                finally
                {
                    // Unsubscribed straight after the synchronous search, even when it throws, so
                    // repeat checks do not stack handlers.
                    DCManager.StatusUpdate -= DcManager_StatusUpdate;
                }

                serverPath = DCManager.DCPath;

                if (StepConfigurations.ContainsKey("AvoidProductsToDownload"))
                {
                    DCManager.RemoveProductsFromDownloadAndInstall((List<string>)StepConfigurations["AvoidProductsToDownload"]);
                }
            }

            // Network installs (type 0, e.g. INST_TYPE "Rede") also search DccManager, using the
            // deployment centre path and its chosen product index.
            if (DCManager.InstallType == 0)
            {
                DccManager.SearchUpdates(ModulesConfig, serverPath, DCManager.ChosenProductIndex);
            }
        }

        private void DcManager_StatusUpdate(object sender, EventArgs e)
        {
            BeginInvoke((MethodInvoker)delegate
            {
                // The event can fire on the worker thread, so the text is posted. The args must be
                // StatusUpdateEventArgs, or the cast throws inside the UI delegate.
                lblDisclaimer.Text = ((StatusUpdateEventArgs)e).Text;
            });
        }

        private void PreloadExistingData()
        {
            string shortName = InstallationHelper.GetWindowsServiceVariable("SYSTEMINSTALLDIR");

            if (DccManager.IsServer)
            {
                // The comparison ignores case, so "Rede" and "REDE" both map to type 0. Any other
                // value gives 1.
                if (InstallationHelper.GetInstallationVariable(ModulesConfig, "INST_TYPE", true, string.Empty).Equals("Rede", StringComparison.OrdinalIgnoreCase))
                    ModulesConfig.SetAttributeValue("userInstallType", 0); //Network
                else
                    ModulesConfig.SetAttributeValue("userInstallType", 1); //Client/Server
            }
            else
            {
                // Machines that are not servers are always recorded as local installs.
                ModulesConfig.SetAttributeValue("userInstallType", 2); //Local
            }

            ModulesConfig.SetAttributeValue("userInstallPath", shortName);
        }

        private void StartLoadingCircle()
        {
            lcircleLoading.Active = true;
            lcircleLoading.Visible = true;
        }

        private void StopLoadingCircle()
        {
            lcircleLoading.Active = false;
            lcircleLoading.Visible = false;
        }

        private void ChkAcceptTerms_CheckedChanged(object sender, EventArgs e)
        {
            VerifyProceed();
        }

        private void VerifyProceed()
        {
            // Without connectivity, the disclaimer is reset on every call and the first flag stays
            // false, whatever the checkbox says.
            if(noConnectivity)
            {
                if (ModulesConfig.Attribute("proxyConfig") == null)
                {
                    lblDisclaimer.Text = Resources.RES_ConfigProxy;
                }
                else
                {
                    lblDisclaimer.Text = Resources.RES_NoConnectivity;
                }
                
                RaiseUpdateUIEvent(new WizardStepEventArgs(false, true, false));
            }
            else if (chkAcceptTerms.CheckState != CheckState.Checked || noConnectivity || lcircleLoading.Visible)
            {
                RaiseUpdateUIEvent(new WizardStepEventArgs(false, true, false));
            }
            else
            {
                RaiseUpdateUIEvent(new WizardStepEventArgs(true, true, false));
            }
        }

        private void CmbTipoInstalacao_KeyPress(object sender, KeyPressEventArgs e)
        {
            e.Handled = true;
        }

        private void LblAccept_Click(object sender, EventArgs e)
        {
            // Setting the property raises CheckedChanged, so VerifyProceed runs again just as for
            // a direct click on the box.
            chkAcceptTerms.Checked = !chkAcceptTerms.Checked;
        }

        private void LinkLicense_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // ExitStep is called before the jump so the avoid-products list exists whichever step
            // follows.
            ExitStep();
            RaiseShowStepEvent(new WizardStepEventArgs(StepsConfig.GetStepByName("eula")));
        }

        private void LnkProxyConfig_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            ExitStep();
            RaiseShowStepEvent(new WizardStepEventArgs(StepsConfig.GetStepByName("proxy")));
        }
        
        private void LnkFAQ_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                // A failure to open the URL is only written to the console; no message reaches the
                // user.
                Process.Start(BrandingConfig.FaqURL);
            }
            catch (Exception ex)
            {
                Console.WriteLine("An error occurred while opening the URL: " + ex.Message);
            }
        }

        private void LnkManual_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                Process.Start(BrandingConfig.ManualURL);
            }
            catch (Exception ex)
            {
                Console.WriteLine("An error occurred while opening the URL: " + ex.Message);
            }
        }
    }
}
