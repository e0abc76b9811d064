using Drarotro.Hesiod.Core;
using SetupBusiness.Core;
using SetupBusiness.Core.Helpers;
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace SetupBusiness
{
    public partial class CtlDccCredentials : Core.BaseWizardStep
    {
        public CtlDccCredentials()
        {
            InitializeComponent();

            base.StepConfigurations = new System.Collections.Generic.Dictionary<string, object>();
        }

        public override bool CanEnterStep()
        {
            return true;
        }

        public override bool CanExitStep(bool forward)
        {
            // Going back needs no valid data.
            if (!forward) // We are allways permitting to GO BACK.
                return true;

            if (string.IsNullOrEmpty(txtDominio.Text) || string.IsNullOrEmpty(txtPassword.Text))
            {
                ShowWarning(Properties.Resources.RES_PleaseProvideShareData);
                return false;
            }

            if (!txtDominio.Text.Contains("\\"))
            {
                ShowWarning(Properties.Resources.RES_ValidateDomainUser);
                return false;
            }

            // Prefilled saved credentials are not tested again. Here txtPassword holds the mask,
            // not the real password.
            if (uiDirty) //We only validate the input if the user typed something in it.
            {
                try
                {
                    // The login is tested with the text as typed. If the mask is still in the
                    // password box because only the user name changed, the saved password is sent,
                    // as ExitStep stores it.
                    Drarotro.Hesiod.Core.Impersonation.Impersonation.TestRemoteLoginGivenUser(txtDominio.Text.Split('\\')[0], txtDominio.Text.Split('\\')[1], txtPassword.Text.Equals(passwordMask, StringComparison.OrdinalIgnoreCase) ? savedPassword : txtPassword.Text);
                }
                catch (Exception ex)
                {
                    ShowWarning(string.Format(CultureInfo.InvariantCulture, Properties.Resources.RES_UnableToLoginInShare, Environment.NewLine, ex.Message));
                    return false;
                }
            }
            
            return true;
        }

        public override void EnterStep()
        {
            string impersonationDomain = string.Empty;
            string impersonationUserName = string.Empty;
            string impersonationPassword = string.Empty;

            lblWarning.Font = new Font(BrandingConfig.HighlightElementsFontName, BrandingConfig.BaseElementsFontSize, FontStyle.Bold);
            lblWarning.ForeColor = BrandingConfig.HighlightActiveBackColor;

            lblIntroCredentials.Font = new Font(BrandingConfig.BaseElementsFontName, BrandingConfig.BaseElementsFontSize, FontStyle.Bold);
            lblIntroCredentials.ForeColor = BrandingConfig.BaseElementsFontColor;
            
            EncryptionHelper.GetImpersonationCredentials(out impersonationDomain, out impersonationUserName, out impersonationPassword);

            if (!string.IsNullOrEmpty(impersonationDomain)
                && !string.IsNullOrEmpty(impersonationUserName)
                && !string.IsNullOrEmpty(impersonationPassword))
            {
                savedPassword = impersonationPassword;
                txtDominio.Text = impersonationDomain + @"\" + impersonationUserName;
                txtPassword.Text = impersonationPassword;

                // The real password is kept in savedPassword and the box shows only the mask;
                // ExitStep puts savedPassword back if the mask is untouched.
                txtPassword.Text = passwordMask;
            }

            // Subscribed after the prefill so that loading saved values does not mark the input as
            // dirty.
            txtDominio.TextChanged += EvtTextChanged;
            txtPassword.TextChanged += EvtTextChanged;

            // The first entry creates the timer, which hides a warning four seconds after
            // ShowWarning starts it.
            if (warningTimer == null)
            {
                warningTimer = new Timer();
                warningTimer.Interval = 4000;
                warningTimer.Tick += new EventHandler(WarningTimer_Tick);
                warningTimer.Stop();
            }

            // Reset because the prefill assignments above might otherwise leave the input marked
            // as dirty.
            uiDirty = false;

            RaiseUpdateUIEvent(new WizardStepEventArgs(true, false, true, false));
        }

        public override void ExitStep()
        {
            txtDominio.TextChanged -= EvtTextChanged;
            txtPassword.TextChanged -= EvtTextChanged;

            // Text after a second backslash is dropped, since only parts [0] and [1] are stored. A
            // name without a backslash (left by going back) is not stored.
            if (txtDominio.Text.Contains("\\") && uiDirty) // We only change the values if the user tiped something.
            {
                ModulesConfig.SetAttributeValue("dccLogin", txtDominio.Text.Split('\\')[1]);
                ModulesConfig.SetAttributeValue("dccDomain", txtDominio.Text.Split('\\')[0]);

                if (txtPassword.Text.Equals(passwordMask, StringComparison.OrdinalIgnoreCase))
                    ModulesConfig.SetAttributeValue("dccPassword", savedPassword);
                else                    
                    ModulesConfig.SetAttributeValue("dccPassword", txtPassword.Text);
            }
        }

        public override bool IsStepNeeded()
        {
            return true;
        }

        public override bool CanRecedStep()
        {
            return true;
        }

        private void WarningTimer_Tick(object sender, EventArgs e)
        {
            warningTimer.Stop();
            lblWarning.Visible = false;
        }

        private void EvtTextChanged(object sender, EventArgs e)
        {
            uiDirty = true;
        }

        private void ShowWarning(string warningText)
        {
            lblWarning.Text = warningText;
            lblWarning.Visible = true;
            warningTimer.Start();
        }
    }
}
