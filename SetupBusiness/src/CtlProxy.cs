/*
 * Collects a proxy server, a port and optional domain credentials. On a forward exit that passes
 * validation, it records them both in StepConfigurations and as attributes on ModulesConfig.
 * EnterStep styles the warning label, matches the credential fields to the authentication check
 * box and creates the warning timer once. CanExitStep then either shows the warning for 1500 ms or
 * stores the settings. Moving backward neither validates nor stores anything.
 */
using SetupBusiness.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SetupBusiness.Properties;

namespace SetupBusiness
{
    public class CtlProxy: BaseWizardStep
    {
        #region Construtor
        /// <summary>
        /// Construtor
        /// </summary>
        public CtlProxy()
        {
            InitializeComponent();
            StepConfigurations = new Dictionary<string, object>();
        }
        #endregion

        #region Implementação dos métodos abstratos

        /// <summary>
        /// Este método verifica se é possível entrar neste step
        /// </summary>
        public override bool CanEnterStep()
        {
            return true;
        }

        /// <summary>
        /// Este método verifica se é possível sair deste step
        /// </summary>
        /// <param name="forward">parametro booleano que nos diz se é para andar em frente no wizard</param>
        /// <returns>true caso seja possível sair, false caso contrário</returns>
        public override bool CanExitStep(bool forward)
        {
            // Validation runs only for forward moves, so going back always succeeds and keeps
            // earlier stored values.
            Boolean bSuccess = true;

            if (forward)
            {
                // Only emptiness is tested. For example, server "proxy" with an empty port fails,
                // and "proxy" with "8080" passes.
                if (txtProxyServer.Text.Length.Equals(0) || txtPort.Text.Length.Equals(0))
                {
                    bSuccess = false;
                }

                // With authentication checked, domain, user and password must all be non-empty;
                // one empty field fails the exit.
                if (chkProxyAuthentication.Checked)
                {
                    if (txtDominio.Text.Length.Equals(0) || txtUser.Text.Length.Equals(0) || txtPassword.Text.Length.Equals(0))
                    {
                        bSuccess = false;
                    }
                }

                // A failure shows the warning and starts the timer that hides it. Nothing is
                // stored, and the wizard stays on this step because false is returned.
                if (!bSuccess)
                {
                    lblWarning.Visible = true;
                    warningTimer.Start();
                }
                else
                {
                    // Settings are written only after every check has passed.
                    StoreProxySettings();
                }
            }

            return bSuccess;
        }

        /// <summary>
        /// Este método executa a acção de entrar no step
        /// </summary>
        public override void EnterStep()
        {
            // Uses the highlight font name with the base font size, and the highlight colour as
            // the text colour.
            lblWarning.Font = new Font(BrandingConfig.HighlightElementsFontName, BrandingConfig.BaseElementsFontSize, FontStyle.Bold);
            lblWarning.ForeColor = BrandingConfig.HighlightActiveBackColor;

            // Re-syncs the enabled state on each entry, since the box may have been toggled on an
            // earlier visit.
            AdjustCredentialControls();

            // 1500 ms is how long the validation warning stays visible. Stop keeps it idle until a
            // failed exit starts it. The timer is created on the first entry only.
            if (warningTimer == null)
            {
                warningTimer = new Timer();
                warningTimer.Interval = 1500;
                warningTimer.Tick += WarningTimer_Tick;
                warningTimer.Stop();
            }

            // Raised on every entry, including the first one that creates the timer.
            RaiseUpdateUIEvent(new SetupBusiness.Core.WizardStepEventArgs(true, true, true, true));
        }

        /// <summary>
        /// Este método executa a acção de saír deste step
        /// </summary>
        public override void ExitStep()
        {
        }

        /// <summary>
        /// Responsable for storing the proxy user inputs
        /// </summary>
        private void StoreProxySettings()
        {
            // 1 - remove existing entries
            StepConfigurations.Remove("proxyConfig");
            // Remove then Add overwrites any value from an earlier forward pass; Dictionary.Add
            // would throw on a key that already exists, while Remove on a missing key does
            // nothing.
            StepConfigurations.Add("proxyConfig", "1");
            StepConfigurations.Remove("proxyConfig_Server");
            StepConfigurations.Add("proxyConfig_Server", txtProxyServer.Text);
            StepConfigurations.Remove("proxyConfig_Port");
            StepConfigurations.Add("proxyConfig_Port", txtPort.Text);

            // Credentials are written only while the box is checked. Values stored on an earlier
            // pass are removed if it is later unchecked.
            if (chkProxyAuthentication.Checked)
            {
                // Values are taken from the text boxes as typed, with no trimming.
                StepConfigurations.Remove("proxyConfig_User");
                StepConfigurations.Add("proxyConfig_User", txtUser.Text);
                StepConfigurations.Remove("proxyConfig_Domain");
                StepConfigurations.Add("proxyConfig_Domain", txtDominio.Text);
                StepConfigurations.Remove("proxyConfig_Password");
                StepConfigurations.Add("proxyConfig_Password", txtPassword.Text);
            }
            else
            {
                // Unchecking after a stored pass removes credentials left from that pass, so only
                // the server settings remain.
                StepConfigurations.Remove("proxyConfig_User");
                StepConfigurations.Remove("proxyConfig_Domain");
                StepConfigurations.Remove("proxyConfig_Password");
            }

            // all inputs are True, store inputs
            ModulesConfig.SetAttributeValue("proxyConfig", "1");
            // The attributes mirror the dictionary entries key for key, all stored as strings,
            // with "1" marking the proxy as configured.
            ModulesConfig.SetAttributeValue("proxyConfig_Server", txtProxyServer.Text);
            ModulesConfig.SetAttributeValue("proxyConfig_Port", txtPort.Text);

            if (chkProxyAuthentication.Checked)
            {
                ModulesConfig.SetAttributeValue("proxyConfig_User", txtUser.Text);
                ModulesConfig.SetAttributeValue("proxyConfig_Domain", txtDominio.Text);
                ModulesConfig.SetAttributeValue("proxyConfig_Password", txtPassword.Text);
            }
            else
            {
                // A null value removes the attribute.
                ModulesConfig.SetAttributeValue("proxyConfig_User", null);
                ModulesConfig.SetAttributeValue("proxyConfig_Domain", null);
                ModulesConfig.SetAttributeValue("proxyConfig_Password", null);
            }
        }

        /// <summary>
        /// Este método informa se o step é necessário, mesmo que nao seja iria ser configurado mais de baixo!
        /// </summary>
        /// <returns>true caso seja necessário no processo de instalação, false caso contrário</returns>
        public override bool IsStepNeeded()
        {
            return true;
        }
        #endregion

        public override Boolean CanRecedStep()  
        {
            return true;
        }

        public override Boolean ShowPreviousButton(Boolean btnVisible)
        {
            return true;
        }

        public override Boolean ShowNextButton(Boolean btnVisible)
        {
            return true;
        }

        public override string NextButtonText(string txtNextButton)
        {
            return Resources.RES_Confirm;
        }

        public override string PreviousButtonText(string txtPreviousButton)
        {
            return Resources.RES_Return;
        }

        #region Eventos

        #region Timer
        /// <summary>
        /// Stopping on the first tick makes the warning hide once, 1500 ms after a failed exit
        /// started the timer.
        /// </summary>
        private void WarningTimer_Tick(object sender, EventArgs e)
        {
            warningTimer.Stop();
            
            lblWarning.Visible = false;
        }
        #endregion

        #region UI Events
        /// <summary>
        /// Labels and boxes for domain, user and password follow the check box, enabled only while
        /// it is checked.
        /// </summary>
        private void AdjustCredentialControls()
        {
            lblDominio.Enabled = chkProxyAuthentication.Checked;
            lblUser.Enabled = chkProxyAuthentication.Checked;
            lblPassword.Enabled = chkProxyAuthentication.Checked;

            txtDominio.Enabled = chkProxyAuthentication.Checked;
            txtUser.Enabled = chkProxyAuthentication.Checked;
            txtPassword.Enabled = chkProxyAuthentication.Checked;
        }

        /// <summary>
        /// Runs on every toggle, keeping the fields in step with the value that CanExitStep and
        /// StoreProxySettings read.
        /// </summary>
        private void ChkProxyAuthentication_CheckedChanged(object sender, EventArgs e)
        {
            AdjustCredentialControls();
        }
        #endregion

        #endregion

        #region Designer
        /// <summary>
        /// Not created in InitializeComponent; it stays null until the first EnterStep.
        /// </summary>
        private Timer warningTimer;
        private Label lblIntro;
        private Label lblProxyServer;
        private TextBox txtProxyServer;
        private Label lblPort;
        private TextBox txtPort;
        private CheckBox chkProxyAuthentication;
        private Label lblDominio;
        private TextBox txtDominio;
        private Label lblUser;
        private TextBox txtUser;
        private Label lblPassword;
        private TextBox txtPassword;
        private Label lblWarning;
        /// <summary>
        /// Never assigned in InitializeComponent, so the Dispose check finds it null and only the
        /// base dispose runs.
        /// </summary>
        private IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(CtlProxy));
            this.lblIntro = new Label();
            this.lblProxyServer = new Label();
            this.txtProxyServer = new TextBox();
            this.lblPort = new Label();
            this.txtPort = new TextBox();
            this.chkProxyAuthentication = new CheckBox();
            this.lblDominio = new Label();
            this.txtDominio = new TextBox();
            this.lblUser = new Label();
            this.txtUser = new TextBox();
            this.lblPassword = new Label();
            this.txtPassword = new TextBox();
            this.lblWarning = new Label();
            this.SuspendLayout();
            // 
            // lblIntro
            // 
            resources.ApplyResources(this.lblIntro, "lblIntro");
            this.lblIntro.ForeColor = Color.DimGray;
            this.lblIntro.Name = "lblIntro";
            // 
            // lblProxyServer
            // 
            resources.ApplyResources(this.lblProxyServer, "lblProxyServer");
            this.lblProxyServer.ForeColor = Color.DimGray;
            this.lblProxyServer.Name = "lblProxyServer";
            // 
            // txtProxyServer
            // 
            resources.ApplyResources(this.txtProxyServer, "txtProxyServer");
            this.txtProxyServer.ForeColor = Color.DimGray;
            this.txtProxyServer.Name = "txtProxyServer";
            // 
            // lblPort
            // 
            resources.ApplyResources(this.lblPort, "lblPort");
            this.lblPort.ForeColor = Color.DimGray;
            this.lblPort.Name = "lblPort";
            // 
            // txtPort
            // 
            resources.ApplyResources(this.txtPort, "txtPort");
            this.txtPort.ForeColor = Color.DimGray;
            this.txtPort.Name = "txtPort";
            // 
            // chkProxyAuthentication
            // 
            resources.ApplyResources(this.chkProxyAuthentication, "chkProxyAuthentication");
            this.chkProxyAuthentication.ForeColor = Color.DimGray;
            this.chkProxyAuthentication.Name = "chkProxyAuthentication";
            this.chkProxyAuthentication.UseVisualStyleBackColor = true;
            this.chkProxyAuthentication.CheckedChanged += new EventHandler(this.ChkProxyAuthentication_CheckedChanged);
            // 
            // lblDominio
            // 
            resources.ApplyResources(this.lblDominio, "lblDominio");
            this.lblDominio.ForeColor = Color.DimGray;
            this.lblDominio.Name = "lblDominio";
            // 
            // txtDominio
            // 
            resources.ApplyResources(this.txtDominio, "txtDominio");
            this.txtDominio.ForeColor = Color.DimGray;
            this.txtDominio.Name = "txtDominio";
            // 
            // lblUser
            // 
            resources.ApplyResources(this.lblUser, "lblUser");
            this.lblUser.ForeColor = Color.DimGray;
            this.lblUser.Name = "lblUser";
            // 
            // txtUser
            // 
            resources.ApplyResources(this.txtUser, "txtUser");
            this.txtUser.ForeColor = Color.DimGray;
            this.txtUser.Name = "txtUser";
            // 
            // lblPassword
            // 
            resources.ApplyResources(this.lblPassword, "lblPassword");
            this.lblPassword.ForeColor = Color.DimGray;
            this.lblPassword.Name = "lblPassword";
            // 
            // txtPassword
            // 
            resources.ApplyResources(this.txtPassword, "txtPassword");
            this.txtPassword.ForeColor = Color.DimGray;
            this.txtPassword.Name = "txtPassword";
            // 
            // lblWarning
            // 
            resources.ApplyResources(this.lblWarning, "lblWarning");
            this.lblWarning.ForeColor = Color.DimGray;
            this.lblWarning.Name = "lblWarning";
            // 
            // CtlProxy
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.Transparent;
            this.Controls.Add(this.lblWarning);
            this.Controls.Add(this.lblPassword);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.lblUser);
            this.Controls.Add(this.txtUser);
            this.Controls.Add(this.lblDominio);
            this.Controls.Add(this.txtDominio);
            this.Controls.Add(this.chkProxyAuthentication);
            this.Controls.Add(this.lblPort);
            this.Controls.Add(this.txtPort);
            this.Controls.Add(this.lblProxyServer);
            this.Controls.Add(this.txtProxyServer);
            this.Controls.Add(this.lblIntro);
            this.Name = "CtlProxy";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
