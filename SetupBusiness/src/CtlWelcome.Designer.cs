using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;
using SetupBusiness.Core;
using SetupBusiness.Helpers;

namespace SetupBusiness
{
    public class CtlWelcome: BaseWizardStep
    {
        private XElement productsConfig;

        private System.Windows.Forms.CheckBox chkAcceptTerms;
        private System.Windows.Forms.Label lblDisclaimer;
        private System.Windows.Forms.Label lblTipoInstalacao;
        private System.Windows.Forms.ComboBox cmbTipoInstalacao;
        private System.Windows.Forms.Label lblPastaInstalacao;
        private System.Windows.Forms.TextBox txtPastaInstalacao;
        private System.Windows.Forms.Button cmdBrowserFolder;
        private System.Windows.Forms.LinkLabel linkLicense;
        private System.Windows.Forms.Label lblAccept;
        private MRG.Controls.UI.LoadingCircle lcircleLoading;
        private System.Windows.Forms.LinkLabel lnkProxyConfig;
        private System.Windows.Forms.Label lblWelcomeHeader;
        private System.Windows.Forms.LinkLabel lnkManual;
        private System.Windows.Forms.LinkLabel lnkFAQ;

        /// <summary> 
        /// Variável de designer necessária.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.LinkLabel lnkAdvancedConfigurations;
        private Label txtProductLicence;
        private ComboBox cmbProductLicence;
        #region Constructor
        private bool noConnectivity = true;

        public CtlWelcome()
        {
            InitializeComponent();
            linkLicense.Left = lblAccept.Left + lblAccept.Width;
            StepConfigurations = new System.Collections.Generic.Dictionary<string, object>();
            this.cmbTipoInstalacao.Cursor = System.Windows.Forms.Cursors.Arrow;

            productsConfig = XDocument.Load(System.Windows.Forms.Application.ExecutablePath + ".config").Descendants("productsConfig").First();
        }
        #endregion

        #region IWizardStep members
        public override Boolean CanEnterStep()
        {
            return true;
        }

        public override Boolean CanExitStep(Boolean forward)
        {
            var canExit = true;

            if (forward)
            {
                VerifyProceed();

                if (cmbTipoInstalacao.SelectedItem.GetType().Equals(typeof(ProductVersion)) && !StepConfigurations.Keys.Contains("SqlServerConnectionSuccessfull"))
                {
                    StoreInformation();
                    RaiseShowStepEvent(new WizardStepEventArgs(StepsConfig.GetStepByName("sql")));
                    this.StepConfigurations.Remove("ProceedToInstall");
                    this.StepConfigurations.Add("ProceedToInstall", true);
                    canExit = false;
                }


            }
            else
            {
                // Help: the install folder is not created.
                RaiseShowStepEvent(new WizardStepEventArgs(StepsConfig.GetStepByName("welcomehelp")));
                return false;
            }

            try
            {
                System.IO.Directory.CreateDirectory(txtPastaInstalacao.Text);
            }
            catch
            {
                lblDisclaimer.Text = Properties.Resources.RES_ErrorCreatingDirectory;
                lblDisclaimer.ForeColor = BrandingConfig.HighlightActiveBackColor;
                return false;
            }

            return canExit;
        }

        public override void EnterStep()
        {
            lblWelcomeHeader.Text = String.Format(System.Globalization.CultureInfo.InvariantCulture, Properties.Resources.RES_FirstWelcomeMessage, BrandingConfig.ProductName);
            lblWelcomeHeader.Font = new System.Drawing.Font(BrandingConfig.HeaderFontName, BrandingConfig.HeaderFontSize, System.Drawing.FontStyle.Bold);
            lblWelcomeHeader.ForeColor = BrandingConfig.HeaderFontColor;
            lblWelcomeHeader.BackColor = System.Drawing.Color.Transparent;

            lblTipoInstalacao.Font = new System.Drawing.Font(BrandingConfig.BaseElementsFontName, BrandingConfig.BaseElementsFontSize);
            lblTipoInstalacao.ForeColor = BrandingConfig.BaseElementsFontColor;

            lblPastaInstalacao.Font = lblTipoInstalacao.Font;
            lblPastaInstalacao.ForeColor = lblTipoInstalacao.ForeColor;
            cmbTipoInstalacao.Font = lblTipoInstalacao.Font;
            cmbTipoInstalacao.ForeColor = lblTipoInstalacao.ForeColor;
            txtPastaInstalacao.Font = lblTipoInstalacao.Font;
            txtPastaInstalacao.ForeColor = lblTipoInstalacao.ForeColor;
            cmdBrowserFolder.BackColor = BrandingConfig.HighlightActiveBackColor;
            cmdBrowserFolder.ForeColor = BrandingConfig.HighlightElementsFontColor;
            chkAcceptTerms.Font = new System.Drawing.Font(BrandingConfig.BaseElementsFontName, BrandingConfig.BaseElementsFontSize, System.Drawing.FontStyle.Bold);
            chkAcceptTerms.ForeColor = lblTipoInstalacao.ForeColor;
            lblDisclaimer.Font = new System.Drawing.Font(BrandingConfig.BaseElementsFontName, BrandingConfig.BaseElementsFontSize - 1);
            lblDisclaimer.ForeColor = lblTipoInstalacao.ForeColor;

            linkLicense.LinkColor = BrandingConfig.HighlightActiveBackColor;

            lnkProxyConfig.LinkColor = BrandingConfig.HighlightActiveBackColor;

            lnkFAQ.Font = new System.Drawing.Font(BrandingConfig.BaseElementsFontName, BrandingConfig.BaseElementsFontSize - 1);
            lnkManual.Font = lnkFAQ.Font;
            lnkFAQ.LinkColor = BrandingConfig.HighlightActiveBackColor;
            lnkManual.LinkColor = BrandingConfig.HighlightActiveBackColor;

            lnkAdvancedConfigurations.Font = lnkFAQ.Font;
            lnkAdvancedConfigurations.LinkColor = BrandingConfig.HighlightActiveBackColor;


            if (StepConfigurations.ContainsKey("ProceedToInstall") && StepConfigurations.Keys.Contains("SqlServerConnectionSuccessfull") && (bool)StepConfigurations["SqlServerConnectionSuccessfull"] && (bool)StepConfigurations["ProceedToInstall"])
            {
                RaiseShowStepEvent(new WizardStepEventArgs(StepsConfig.GetStepByName("download")));
                return;
            }

            if (!StepConfigurations.ContainsKey("SelectedSqlServer"))
            {
                StepConfigurations.Add("SqlInstallForder", "C:\\Program Files\\Microsoft SQL Server");
                StepConfigurations.Add("SelectedSqlServer", ".\\PRIEXPRESS100");
                StepConfigurations.Add("SelectedSqlServerUserName", "sa");
                StepConfigurations.Add("SelectedSqlServerUserPassword", "<SQL_SA_PASSWORD>");
            }


            if(cmbTipoInstalacao.Items.Count == 0)
            {
                if (DccManager.IsServer)
                {
                    cmbTipoInstalacao.Items.Add(Properties.Resources.RES_ServerInstall);
                    cmbTipoInstalacao.Items.Add(Properties.Resources.RES_WorkstationInstall);

                    if (ModulesConfig.Attribute("userInstallType") == null)
                    {
                        cmbTipoInstalacao.SelectedIndex = Int32.Parse(ModulesConfig.Attribute("defaultInstallation").Value, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        cmbTipoInstalacao.SelectedIndex = Int32.Parse(ModulesConfig.Attribute("userInstallType").Value, System.Globalization.CultureInfo.InvariantCulture);
                    }


                    if (!UpdateMode && StepsConfig.ProductOperations != null)
                    {
                        foreach (var item in StepsConfig.ProductOperations.ProductPreviousVersions)
                        {
                            int idVersion = cmbTipoInstalacao.Items.Add(item);
                            cmbTipoInstalacao.SelectedIndex = idVersion;
                        }
                    }
                }
                else
                {
                    cmbTipoInstalacao.Items.Add(Properties.Resources.RES_Workstation);
                    cmbTipoInstalacao.SelectedIndex = 0;
                    cmbTipoInstalacao.Enabled = false;
                    lnkAdvancedConfigurations.Visible = false;
                }                
            }

            lcircleLoading.Color = BrandingConfig.HighlightActiveBackColor;

            if(cmbProductLicence.Items.Count == 0)
            {
                cmbProductLicence.Items.Add(Properties.Resources.RES_BusinessPremium);

                cmbProductLicence.SelectedIndex = 0;
            }


            if (ModulesConfig.Attribute("userInstallPath") == null)
            {
                txtPastaInstalacao.Text = "C:\\Program Files\\Ixriren";
            }
            else
            {
                txtPastaInstalacao.Text = ModulesConfig.Attribute("userInstallPath").Value;
            }

            VerifyProceed();
            CheckRequirements();
        }

        private void CheckForNewSetupVersions()
        {
            using (var setUpAutomaticUpdateObj = new SetupAutoUpdateManager(Log, ModulesConfig, BrandingConfig.PackageName, UpdateMode))
            {
                this.BeginInvoke((MethodInvoker)delegate
                {
                    Log.LogEvent(Properties.Resources.RES_SearchSetupUpdates);
                    lblDisclaimer.Text = Properties.Resources.RES_SearchSetupUpdates;
                });

                if (setUpAutomaticUpdateObj.CheckForNewSetupVersion())
                {
                    this.BeginInvoke((MethodInvoker)delegate
                    {
                        Log.LogEvent(Properties.Resources.RES_NewSetupVersionFound);
                        lblDisclaimer.Text = Properties.Resources.RES_NewSetupVersionFound;
                    });

                    Thread.Sleep(2000);

                    if (setUpAutomaticUpdateObj.ExecuteSetupAutoUpdate())
                    {
                        this.BeginInvoke((MethodInvoker)delegate
                        {
                            Application.Exit();
                        });
                    }
                }
            }

            this.BeginInvoke((MethodInvoker)delegate
            {
                lblDisclaimer.Text = Properties.Resources.RES_AcceptEula;
            });
        }

        public override void ExitStep()
        {
            StoreInformation();
        }

        private void StoreInformation()
        {
            if (cmbTipoInstalacao.SelectedItem.GetType().Equals(typeof(ProductVersion)))
            {
                ModulesConfig.SetAttributeValue("userInstallType", ((ProductVersion)cmbTipoInstalacao.SelectedItem).InstallType);
            }
            else
            {
                if (ModulesConfig.Attribute("previousInstallConfigDir") != null)
                {
                    ModulesConfig.Attribute("previousInstallConfigDir").Remove();
                }

                if (DccManager.IsServer)
                {
                    ModulesConfig.SetAttributeValue("userInstallType", cmbTipoInstalacao.SelectedIndex);
                }
                else
                {
                    ModulesConfig.SetAttributeValue("userInstallType", 2); //tipo de instalação de estação
                }
            }
            ModulesConfig.SetAttributeValue("userInstallPath", txtPastaInstalacao.Text);

        }


        public override Boolean IsStepNeeded()
        {
            return true;
        }

        public override Boolean CanRecedStep()
        {
            return false;
        }

        public override String NextButtonText(String txtNextButton)
        {
            if (UpdateMode)
            {
                return Properties.Resources.RES_Update;
            }

            return Properties.Resources.RES_Install;
        }

        public override Boolean ShowNextButton(Boolean btnVisible)
        {
            return true;
        }

        public override String PreviousButtonText(string txtPreviousButton)
        {
            if (!UpdateMode)
            {
                return Properties.Resources.RES_Help;
            }
            else
            {
                return base.PreviousButtonText(txtPreviousButton);
            }
        }

        public override Boolean ShowPreviousButton(bool btnVisible)
        {
            return !UpdateMode;
        }

        #endregion

        #region InternalImplementation

        private void CheckRequirements()
        {
            lblDisclaimer.Text = String.Format(System.Globalization.CultureInfo.InvariantCulture, Properties.Resources.RES_VerifyingConnectivity, Environment.NewLine);
            lnkProxyConfig.Visible = false;
            StartLoadingCircle();

            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                noConnectivity = !HttpHelper.CheckConnectivity(ModulesConfig);
            }).ContinueWith((a) =>
            {
                if (noConnectivity)
                {
                    this.BeginInvoke((MethodInvoker)delegate ()
                    {
                        lnkProxyConfig.Visible = true;

                        if (ModulesConfig.Attribute("proxyConfig") == null)
                        {
                            lblDisclaimer.Text = Properties.Resources.RES_ConfigProxy;
                        }
                        else
                        {
                            lblDisclaimer.Text = Properties.Resources.RES_NoConnectivity;
                        }
                    });
                }
                else
                {
                    CheckForNewSetupVersions();
                }

                this.BeginInvoke((MethodInvoker)delegate ()
                {
                    StopLoadingCircle();
                    lblDisclaimer.Left = lnkFAQ.Left;
                });
            });
        }

        private void StartLoadingCircle()
        {
            lcircleLoading.Active = true;
            lcircleLoading.Visible = true;

            VerifyProceed();
        }

        private void StopLoadingCircle()
        {
            lcircleLoading.Active = false;
            lcircleLoading.Visible = false;

            VerifyProceed();
        }

        #endregion

        #region Events

        private void CmdBrowserFolder_Click(object sender, EventArgs e)
        {
            Helpers.FolderSelectDialog fsd = new Helpers.FolderSelectDialog();

            if (System.IO.Directory.Exists(txtPastaInstalacao.Text))
            {
                fsd.InitialDirectory = txtPastaInstalacao.Text;
            }
            else
            {
                fsd.InitialDirectory = "C:\\Program Files";
            }

            if (fsd.ShowDialog())
            {
                txtPastaInstalacao.Text = fsd.FileName;
            }

            fsd = null;
        }

        private void TxtInstallFolder_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar != (char)Keys.Back && !char.IsSeparator(e.KeyChar) && !char.IsControl(e.KeyChar))
            {
                var regex = new System.Text.RegularExpressions.Regex(@"^[^*<>?""*|/]+$");
                e.Handled = !(regex.IsMatch(e.KeyChar.ToString()));
            }
        }

        private void TxtInstallFolder_TextChanged(object sender, EventArgs e)
        {
            VerifyProceed();
        }

        private void ChkAcceptTerms_CheckedChanged(Object sender, EventArgs e)
        {
            if (!chkAcceptTerms.Checked)
            {
                this.lblDisclaimer.Text = Properties.Resources.RES_AcceptEula;
            }

            VerifyProceed();
        }

        private void VerifyProceed()
        {
            Boolean updateBtnVisible = !UpdateMode && DccManager.IsServer;
            this.lblDisclaimer.ForeColor = this.lblTipoInstalacao.ForeColor;
            this.lblDisclaimer.MaximumSize = new System.Drawing.Size(350, 0);

            if (noConnectivity)
            {
                if (ModulesConfig.Attribute("proxyConfig") == null)
                {
                    lblDisclaimer.Text = Properties.Resources.RES_ConfigProxy;
                }
                else
                {
                    lblDisclaimer.Text = Properties.Resources.RES_NoConnectivity;
                }
                
                RaiseUpdateUIEvent(new WizardStepEventArgs(false, updateBtnVisible, true , updateBtnVisible));
            }
            else if (this.txtPastaInstalacao.Text.Length == 0 || this.chkAcceptTerms.CheckState != CheckState.Checked)
            {
                RaiseUpdateUIEvent(new WizardStepEventArgs(false, updateBtnVisible, true, updateBtnVisible));
            }
            else if(DccManager.IsServer && this.chkAcceptTerms.CheckState != CheckState.Checked)
            {
                RaiseUpdateUIEvent(new WizardStepEventArgs(false, updateBtnVisible, true, updateBtnVisible));
            }
            else if(lcircleLoading.Visible)
            {
                RaiseUpdateUIEvent(new WizardStepEventArgs(false, updateBtnVisible, true, updateBtnVisible));
            }
            else
            {
                this.lblDisclaimer.Text = Properties.Resources.RES_VerifyingSucess;
                this.lblDisclaimer.MaximumSize = new System.Drawing.Size(Width, 0);
                RaiseUpdateUIEvent(new WizardStepEventArgs(true, updateBtnVisible, true, updateBtnVisible));
            }
        }

        private void CmbInstallationType_KeyPress(object sender, KeyPressEventArgs e)
        {
            e.Handled = true;
        }

        private void CmbProductLicence_KeyPress(object sender, KeyPressEventArgs e)
        {
            e.Handled = true;
        }

        private void cmbTipoInstalacao_Format(object sender, ListControlConvertEventArgs e)
        {
            if (e.Value.GetType().Equals(typeof(ProductVersion)))
            {
                e.Value = String.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.RES_MigrateFromPreviousVersion, e.Value);
            }
        }

        private void CmbProductLicence_SelectedIndexChanged(object sender, EventArgs e)
        {
            DCManager.ChosenProductIndex = this.cmbProductLicence.SelectedIndex;
        }

        private void cmbTipoInstalacao_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cmbTipoInstalacao.SelectedItem.GetType().Equals(typeof(ProductVersion)))
            {
                ProductVersion productVersion = (ProductVersion)cmbTipoInstalacao.SelectedItem;
                StepConfigurations.Remove("SelectedErpInstance");
                StepConfigurations.Add("SelectedErpInstance", productVersion);
            }
        }

        private void LblAccept_Click(object sender, System.EventArgs e)
        {
            chkAcceptTerms.Checked = !chkAcceptTerms.Checked;
        }

        private void LinkLicense_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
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
                Process.Start(BrandingConfig.FaqURL);
            }
            catch (Exception ex)
            {
                // Handle any exceptions that may occur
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
                // Handle any exceptions that may occur
                Console.WriteLine("An error occurred while opening the URL: " + ex.Message);
            }
        }

        private void lnkAdvancedConfigurations_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            ExitStep();
            RaiseShowStepEvent(new WizardStepEventArgs(StepsConfig.GetStepByName("sql")));
        }

        private void cmbTipoInstalacao_Click(object sender, EventArgs e)
        {
            if (!cmbTipoInstalacao.DroppedDown)
            {
                cmbTipoInstalacao.DroppedDown = true;
            }
        }

        private void CmbProductLicence_Click(object sender, EventArgs e)
        {
            if (!cmbProductLicence.DroppedDown)
            {
                cmbProductLicence.DroppedDown = true;
            }
        }

        #endregion

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CtlWelcome));
            this.chkAcceptTerms = new System.Windows.Forms.CheckBox();
            this.lblDisclaimer = new System.Windows.Forms.Label();
            this.lblTipoInstalacao = new System.Windows.Forms.Label();
            this.cmbTipoInstalacao = new System.Windows.Forms.ComboBox();
            this.lblPastaInstalacao = new System.Windows.Forms.Label();
            this.txtPastaInstalacao = new System.Windows.Forms.TextBox();
            this.cmdBrowserFolder = new System.Windows.Forms.Button();
            this.linkLicense = new System.Windows.Forms.LinkLabel();
            this.lblAccept = new System.Windows.Forms.Label();
            this.lcircleLoading = new MRG.Controls.UI.LoadingCircle();
            this.lnkProxyConfig = new System.Windows.Forms.LinkLabel();
            this.lblWelcomeHeader = new System.Windows.Forms.Label();
            this.lnkManual = new System.Windows.Forms.LinkLabel();
            this.lnkFAQ = new System.Windows.Forms.LinkLabel();
            this.lnkAdvancedConfigurations = new System.Windows.Forms.LinkLabel();
            this.txtProductLicence = new System.Windows.Forms.Label();
            this.cmbProductLicence = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // chkAcceptTerms
            // 
            resources.ApplyResources(this.chkAcceptTerms, "chkAcceptTerms");
            this.chkAcceptTerms.ForeColor = System.Drawing.Color.DimGray;
            this.chkAcceptTerms.Name = "chkAcceptTerms";
            this.chkAcceptTerms.UseVisualStyleBackColor = true;
            this.chkAcceptTerms.CheckedChanged += new System.EventHandler(this.ChkAcceptTerms_CheckedChanged);
            // 
            // lblDisclaimer
            // 
            resources.ApplyResources(this.lblDisclaimer, "lblDisclaimer");
            this.lblDisclaimer.ForeColor = System.Drawing.Color.DimGray;
            this.lblDisclaimer.Name = "lblDisclaimer";
            // 
            // lblTipoInstalacao
            // 
            resources.ApplyResources(this.lblTipoInstalacao, "lblTipoInstalacao");
            this.lblTipoInstalacao.ForeColor = System.Drawing.Color.DimGray;
            this.lblTipoInstalacao.Name = "lblTipoInstalacao";
            // 
            // cmbTipoInstalacao
            // 
            resources.ApplyResources(this.cmbTipoInstalacao, "cmbTipoInstalacao");
            this.cmbTipoInstalacao.ForeColor = System.Drawing.Color.DimGray;
            this.cmbTipoInstalacao.FormattingEnabled = true;
            this.cmbTipoInstalacao.Name = "cmbTipoInstalacao";
            this.cmbTipoInstalacao.SelectedIndexChanged += new System.EventHandler(this.cmbTipoInstalacao_SelectedIndexChanged);
            this.cmbTipoInstalacao.Format += new System.Windows.Forms.ListControlConvertEventHandler(this.cmbTipoInstalacao_Format);
            this.cmbTipoInstalacao.Click += new System.EventHandler(this.cmbTipoInstalacao_Click);
            this.cmbTipoInstalacao.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.CmbInstallationType_KeyPress);
            // 
            // lblPastaInstalacao
            // 
            resources.ApplyResources(this.lblPastaInstalacao, "lblPastaInstalacao");
            this.lblPastaInstalacao.ForeColor = System.Drawing.Color.DimGray;
            this.lblPastaInstalacao.Name = "lblPastaInstalacao";
            // 
            // txtPastaInstalacao
            // 
            this.txtPastaInstalacao.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
            this.txtPastaInstalacao.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.FileSystemDirectories;
            resources.ApplyResources(this.txtPastaInstalacao, "txtPastaInstalacao");
            this.txtPastaInstalacao.ForeColor = System.Drawing.Color.DimGray;
            this.txtPastaInstalacao.Name = "txtPastaInstalacao";
            this.txtPastaInstalacao.TextChanged += new System.EventHandler(this.TxtInstallFolder_TextChanged);
            this.txtPastaInstalacao.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.TxtInstallFolder_KeyPress);
            // 
            // cmdBrowserFolder
            // 
            this.cmdBrowserFolder.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(34)))), ((int)(((byte)(120)))), ((int)(((byte)(170)))));
            resources.ApplyResources(this.cmdBrowserFolder, "cmdBrowserFolder");
            this.cmdBrowserFolder.FlatAppearance.BorderColor = System.Drawing.Color.DarkGray;
            this.cmdBrowserFolder.FlatAppearance.BorderSize = 0;
            this.cmdBrowserFolder.ForeColor = System.Drawing.Color.WhiteSmoke;
            this.cmdBrowserFolder.Name = "cmdBrowserFolder";
            this.cmdBrowserFolder.UseVisualStyleBackColor = false;
            this.cmdBrowserFolder.Click += new System.EventHandler(this.CmdBrowserFolder_Click);
            // 
            // linkLicense
            // 
            resources.ApplyResources(this.linkLicense, "linkLicense");
            this.linkLicense.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            this.linkLicense.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(34)))), ((int)(((byte)(120)))), ((int)(((byte)(170)))));
            this.linkLicense.Name = "linkLicense";
            this.linkLicense.TabStop = true;
            this.linkLicense.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LinkLicense_LinkClicked);
            // 
            // lblAccept
            // 
            resources.ApplyResources(this.lblAccept, "lblAccept");
            this.lblAccept.ForeColor = System.Drawing.Color.DimGray;
            this.lblAccept.Name = "lblAccept";
            this.lblAccept.Click += new System.EventHandler(this.LblAccept_Click);
            // 
            // lcircleLoading
            // 
            this.lcircleLoading.Active = true;
            resources.ApplyResources(this.lcircleLoading, "lcircleLoading");
            this.lcircleLoading.BackColor = System.Drawing.Color.Transparent;
            this.lcircleLoading.Color = System.Drawing.Color.DodgerBlue;
            this.lcircleLoading.InnerCircleRadius = 8;
            this.lcircleLoading.Name = "lcircleLoading";
            this.lcircleLoading.NumberSpoke = 24;
            this.lcircleLoading.OuterCircleRadius = 9;
            this.lcircleLoading.RotationSpeed = 50;
            this.lcircleLoading.SpokeThickness = 4;
            this.lcircleLoading.StylePreset = MRG.Controls.UI.LoadingCircle.StylePresets.IE7;
            // 
            // lnkProxyConfig
            // 
            resources.ApplyResources(this.lnkProxyConfig, "lnkProxyConfig");
            this.lnkProxyConfig.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            this.lnkProxyConfig.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(34)))), ((int)(((byte)(120)))), ((int)(((byte)(170)))));
            this.lnkProxyConfig.Name = "lnkProxyConfig";
            this.lnkProxyConfig.TabStop = true;
            this.lnkProxyConfig.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LnkProxyConfig_LinkClicked);
            // 
            // lblWelcomeHeader
            // 
            this.lblWelcomeHeader.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.lblWelcomeHeader, "lblWelcomeHeader");
            this.lblWelcomeHeader.ForeColor = System.Drawing.Color.Black;
            this.lblWelcomeHeader.Name = "lblWelcomeHeader";
            // 
            // lnkManual
            // 
            resources.ApplyResources(this.lnkManual, "lnkManual");
            this.lnkManual.Name = "lnkManual";
            this.lnkManual.TabStop = true;
            this.lnkManual.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LnkManual_LinkClicked);
            // 
            // lnkFAQ
            // 
            resources.ApplyResources(this.lnkFAQ, "lnkFAQ");
            this.lnkFAQ.Name = "lnkFAQ";
            this.lnkFAQ.TabStop = true;
            this.lnkFAQ.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LnkFAQ_LinkClicked);
            // 
            // lnkAdvancedConfigurations
            // 
            resources.ApplyResources(this.lnkAdvancedConfigurations, "lnkAdvancedConfigurations");
            this.lnkAdvancedConfigurations.Name = "lnkAdvancedConfigurations";
            this.lnkAdvancedConfigurations.TabStop = true;
            this.lnkAdvancedConfigurations.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkAdvancedConfigurations_LinkClicked);
            // 
            // txtProductLicence
            // 
            resources.ApplyResources(this.txtProductLicence, "txtProductLicence");
            this.txtProductLicence.ForeColor = System.Drawing.Color.DimGray;
            this.txtProductLicence.Name = "txtProductLicence";
            // 
            // cmbProductLicence
            // 
            resources.ApplyResources(this.cmbProductLicence, "cmbProductLicence");
            this.cmbProductLicence.ForeColor = System.Drawing.Color.DimGray;
            this.cmbProductLicence.FormattingEnabled = true;
            this.cmbProductLicence.Name = "cmbProductLicence";
            this.cmbProductLicence.SelectedIndexChanged += new System.EventHandler(this.CmbProductLicence_SelectedIndexChanged);
            this.cmbProductLicence.Click += new System.EventHandler(this.CmbProductLicence_Click);
            this.cmbProductLicence.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.CmbProductLicence_KeyPress);
            // 
            // CtlWelcome
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.cmbProductLicence);
            this.Controls.Add(this.txtProductLicence);
            this.Controls.Add(this.lnkAdvancedConfigurations);
            this.Controls.Add(this.lnkProxyConfig);
            this.Controls.Add(this.lnkManual);
            this.Controls.Add(this.lnkFAQ);
            this.Controls.Add(this.lblWelcomeHeader);
            this.Controls.Add(this.lcircleLoading);
            this.Controls.Add(this.linkLicense);
            this.Controls.Add(this.cmdBrowserFolder);
            this.Controls.Add(this.lblTipoInstalacao);
            this.Controls.Add(this.cmbTipoInstalacao);
            this.Controls.Add(this.lblPastaInstalacao);
            this.Controls.Add(this.txtPastaInstalacao);
            this.Controls.Add(this.chkAcceptTerms);
            this.Controls.Add(this.lblDisclaimer);
            this.Controls.Add(this.lblAccept);
            this.Name = "CtlWelcome";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
