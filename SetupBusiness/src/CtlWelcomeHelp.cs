using SetupBusiness.Core;
using SetupBusiness.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace SetupBusiness
{
    /// <summary>
    /// Welcome help step: read-only rich text loaded from a file next to the executable. Next is
    /// hidden, so the user can only go back.
    /// </summary>
    public class CtlWelcomeHelp: BaseWizardStep
    {
        #region Construtor
        /// <summary>
        /// Construtor
        /// </summary>
        public CtlWelcomeHelp()
        {
            InitializeComponent();
            StepConfigurations = new Dictionary<string, object>();
        }
        #endregion

        #region Implementação dos métodos abstratos
        /// <summary>
        /// Este método executa a acção de entrar no step
        /// </summary>
        public override void EnterStep()
        {
            String fileName = DynamicResourcesConfig.GetResource("RES_WelcomeHelp");
            // The file name comes from the dynamic resource key RES_WelcomeHelp. LoadFile reads
            // RTF and throws if the file is missing or not valid RTF.
            rtbLicense.LoadFile(Path.GetDirectoryName(Application.ExecutablePath) + "\\\\" + fileName);
            // Selecting all and applying font and colour replaces the file's own formatting with
            // the branding. Select(0, 0) then leaves nothing highlighted.
            rtbLicense.SelectAll();
            rtbLicense.SelectionFont = new Font(BrandingConfig.BaseElementsFontName, BrandingConfig.BaseElementsFontSize);
            rtbLicense.SelectionColor = BrandingConfig.BaseElementsFontColor;
            rtbLicense.Select(0, 0);
            rtbLicense.Visible = true;
            // Informar a WIZARD que não é possivel fazer o proceed
            RaiseUpdateUIEvent(new WizardStepEventArgs(true, true, false, true));

        }

        /// <summary>
        /// Este método executa a acção de saír deste step
        /// </summary>
        public override void ExitStep()
        {

        }

        /// <summary>
        /// Este metodo informa se o step é necessário, mesmo que nao seja iria ser configurado mais de baixo!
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

        public override Boolean ShowNextButton(Boolean btnVisible)
        {
            // Always false: Next never shows on this step.
            return false;
        }

        public override string PreviousButtonText(string txtPreviousButton)
        {
            return Resources.RES_Previous;
        }

        #region Designer
        private RichTextBox rtbLicense;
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
            ComponentResourceManager resources = new ComponentResourceManager(typeof(CtlEula));
            this.rtbLicense = new RichTextBox();
            this.SuspendLayout();
            // 
            // rtbLicense
            // 
            resources.ApplyResources(this.rtbLicense, "rtbLicense");
            this.rtbLicense.BackColor = Color.White;
            this.rtbLicense.BorderStyle = BorderStyle.None;
            this.rtbLicense.ForeColor = Color.DimGray;
            this.rtbLicense.Name = "rtbLicense";
            this.rtbLicense.ReadOnly = true;
            // 
            // CtlEula
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.Transparent;
            this.Controls.Add(this.rtbLicense);
            this.Name = "CtlEula";
            this.ResumeLayout(false);
        }
        #endregion
    }
}
