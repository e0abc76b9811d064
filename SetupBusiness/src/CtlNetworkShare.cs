/*
 * Shares the installation folder over the network and shows the command to run from that share. On
 * entry it does nothing more when the recorded install outcome is NOK or RESTART, or when
 * UpdateMode is set. Otherwise it styles the controls and tries to create a share under one name,
 * retrying once under a second name if the first already exists. The result decides the
 * explanation label and the command box. Only a newly created share also copies the setup package
 * into the installation folder. The step runs only when userInstallType is 0 and offers no way
 * back.
 */
using MRG.Controls.UI;
using SetupBusiness.Core;
using SetupBusiness.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace SetupBusiness
{
    /// <summary>
    /// Step responsável por criar a partilha para instalações multipost
    /// </summary>
    public class CtlNetworkShare: BaseWizardStep
    {
        #region Construtor
        /// <summary>
        /// Construtor
        /// </summary>
        public CtlNetworkShare()
        {
            InitializeComponent();
            StepConfigurations = new Dictionary<string, object>();
        }
        #endregion

        #region Implementação dos métodos abstratos

        /// <summary>
        /// Este método verifica se é possível entrar neste step
        /// </summary>
        /// <returns>true caso seja possível entrar, outra caso contrário</returns>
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
            return true;
        }

        /// <summary>
        /// Este método executa a acção de entrar no step
        /// </summary>
        public override void EnterStep()
        {
            // check para evitar possíveis erros de installação no final do processo!!
            if (ModulesConfig.Attribute("userInstallOutcome").Value.ToUpper(CultureInfo.InvariantCulture).Equals("NOK") ||
                ModulesConfig.Attribute("userInstallOutcome").Value.ToUpper(CultureInfo.InvariantCulture).Equals("RESTART") ||
                UpdateMode)
            {
                // The outcome test upper-cases with the invariant culture, so "nok" or "Restart"
                // also match. On this path no share is created, no text is filled and the UI
                // update at the end is not raised.
                RaiseCanProceedEvent(null);

                return;
            }

            // Styling is applied before the labels get their text, and only on the path that
            // creates a share.
            ApplyUIBranding();

            // First share name tried; the only fallback is the one assigned after a duplicate
            // result.
            String shName = "Ixriren";
            String installPath = ModulesConfig.Attribute("userInstallPath").Value;

            // Relative part of the command: the keyDisk folder joined with the package name. It is
            // later placed under the share root, or after the error tag when no share exists.
            String cmd = Path.Combine(ModulesConfig.Attribute("keyDisk").Value, BrandingConfig.PackageName);

            // UNC root of the share on this machine, e.g. machine PC01 and share Ixriren give
            // \\PC01\Ixriren. It must be rebuilt whenever shName changes.
            String shareRoot = string.Format(CultureInfo.InvariantCulture, "\\\\{0}\\{1}",
                                                Environment.MachineName, shName);

            // Shares installPath on this machine under shName with the resource description; the
            // returned code drives the retry and the switch below.
            NetworkShareHelper.NetError neterr = NetworkShareHelper.CreateNetworkShare(Environment.MachineName,
                                      installPath,
                                      shName,
                                      Resources.RES_ShareDesc,
                                      false);

            // 2118 : NERR_DuplicateShare 
            if (neterr.Equals(NetworkShareHelper.NetError.NetDuplicateShare))
            {
                // Only a duplicate on the first name triggers this single retry. If the fallback
                // name is also taken, neterr stays NetDuplicateShare and the switch reports the
                // fallback name as the existing share.
                shName = "Cegidv10";
                shareRoot = string.Format(CultureInfo.InvariantCulture, "\\\\{0}\\{1}",
                                                    Environment.MachineName, shName);
                neterr = NetworkShareHelper.CreateNetworkShare(Environment.MachineName,
                                                                      installPath,
                                                                      shName,
                                                                      Resources.RES_ShareDesc,
                                                                      false);
            }

            // 0 : NERR_Success 
            switch (neterr)
            {
                case NetworkShareHelper.NetError.Success:
                    // Copies the setup package into the keyDisk folder beneath the install path,
                    // so it sits inside the folder that was just shared.
                    InstallationHelper.CopySetupBusiness(Path.Combine(ModulesConfig.Attribute("userInstallPath").Value, ModulesConfig.Attribute("keyDisk").Value), BrandingConfig.PackageName);

                    lblShareExplain.Text = Resources.RES_ShareCreated;
                    txtInstallCommand.Text = Path.Combine(shareRoot, cmd);
                    break;
                // An existing share of that name is used as it stands: nothing is copied, the
                // label names the share and the command still points into it.
                case NetworkShareHelper.NetError.NetDuplicateShare:
                    lblShareExplain.Text = String.Format(CultureInfo.InvariantCulture, Resources.RES_ShareDuplicated, shName);
                    txtInstallCommand.Text = Path.Combine(shareRoot, cmd);
                    break;
                // Any other error leaves no share path, so the command becomes the resource tag
                // followed by the relative command.
                default:
                    lblShareExplain.Text = Resources.RES_ShareCreationError;
                    txtInstallCommand.Text = Resources.RES_NetworkShareTag + cmd;
                    break;
            }

            // Raised for every share result; only the early return above skips it.
            RaiseUpdateUIEvent(new WizardStepEventArgs(true, true, true, false));
        }

        /// <summary>
        /// Applies branding fonts and colours to the header, explanation and command box, and
        /// recolours the copy button's icon.
        /// </summary>
        private void ApplyUIBranding()
        {
            // Custom Branding
            lblFinishHeader.Font = new Font(BrandingConfig.HeaderFontName, BrandingConfig.HeaderFontSize, FontStyle.Bold);
            lblFinishHeader.ForeColor = BrandingConfig.HeaderFontColor;
            lblFinishHeader.BackColor = Color.Transparent;

            lblShareExplain.Font = new Font(BrandingConfig.BaseElementsFontName, BrandingConfig.BaseElementsFontSize);
            lblShareExplain.ForeColor = BrandingConfig.BaseElementsFontColor;

            txtInstallCommand.Font = new Font(BrandingConfig.BaseElementsFontName, BrandingConfig.BaseElementsFontSize - 1);
            // The chained assignment sets the command box and the explanation label to the same
            // colour.
            txtInstallCommand.ForeColor = lblShareExplain.ForeColor = BrandingConfig.BaseElementsFontColor;

            // Pixels with alpha 0 stay transparent, and every other pixel takes the highlight
            // colour, including its alpha. For example, a half-transparent edge pixel (alpha 128)
            // becomes exactly as opaque as the highlight colour.
            Bitmap b = Resources.copy;
            for (int i = 0; i < b.Height; i++)
            {
                for (int j = 0; j < b.Width; j++)
                {
                    // GetPixel and SetPixel take (x, y), so j is the column and i is the row.
                    if (b.GetPixel(j, i).A != 0)
                    {
                        b.SetPixel(j, i, BrandingConfig.HighlightActiveBackColor);
                    }
                }
            }
            cmdBrowseLic.BackgroundImage = b;
            cmdBrowseLic.FlatAppearance.MouseOverBackColor = Color.Transparent;
            cmdBrowseLic.FlatAppearance.MouseDownBackColor = Color.Transparent;
            cmdBrowseLic.FlatAppearance.CheckedBackColor = BrandingConfig.HighlightActiveBackColor;
            // Alpha 0 makes the border colour invisible even where a border would be drawn.
            cmdBrowseLic.FlatAppearance.BorderColor = Color.FromArgb(0, 255, 255, 255);
            cmdBrowseLic.FlatAppearance.BorderSize = 0;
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
            // The step is needed only when userInstallType parses to 0; int.Parse throws if the
            // value is not an integer.
            return int.Parse(ModulesConfig.Attribute("userInstallType").Value, CultureInfo.InvariantCulture).Equals(0);
        }
        #endregion

        /// <summary>
        /// Returns false, so once this step has run the wizard cannot step back past it.
        /// </summary>
        public override Boolean CanRecedStep()
        {
            // Esta verificação tem a que ser feita mais acima para evitar receder (tal como na instalação do SQL)
            return false;
        }

        public override Boolean ShowNextButton(Boolean btnVisible)
        {
            return true;
        }

        #region Eventos
        private void cmdBrowseLic_Click(object sender, EventArgs e)
        {
            // Copies whatever the command box currently shows, whether that is a share path or the
            // tagged error form.
            Clipboard.SetText(txtInstallCommand.Text);
        }

        private void txtInstallCommand_Leave(object sender, EventArgs e)
        {
            // Clears the selection when focus leaves, so the read-only box shows no leftover
            // highlight.
            txtInstallCommand.Select(0, 0);
        }

        private void txtInstallCommand_Enter(object sender, EventArgs e)
        {
            // The select-all is queued with BeginInvoke so it runs after focus handling finishes;
            // a click that gives focus would otherwise place the caret and drop the selection.
            BeginInvoke((Action)(() =>
            {
                txtInstallCommand.SelectAll();
            }));
        }
        #endregion

        #region Designer
        /// <summary>
        /// InitializeComponent never assigns components, so it stays null and Dispose only calls
        /// the base.
        /// </summary>
        private IContainer components;
        private Label lblFinishHeader;
        private Label lblShareExplain;
        private TextBox txtInstallCommand;
        private Button cmdBrowseLic;
        private FlowLayoutPanel flowLayoutPnlPathCopy;
        private FlowLayoutPanel flowLayoutPnlMain;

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
            ComponentResourceManager resources = new ComponentResourceManager(typeof(CtlNetworkShare));
            this.lblFinishHeader = new Label();
            this.lblShareExplain = new Label();
            this.txtInstallCommand = new TextBox();
            this.cmdBrowseLic = new Button();
            this.flowLayoutPnlPathCopy = new FlowLayoutPanel();
            this.flowLayoutPnlMain = new FlowLayoutPanel();
            this.flowLayoutPnlPathCopy.SuspendLayout();
            this.flowLayoutPnlMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblFinishHeader
            // 
            resources.ApplyResources(this.lblFinishHeader, "lblFinishHeader");
            this.lblFinishHeader.ForeColor = Color.DimGray;
            this.lblFinishHeader.Name = "lblFinishHeader";
            // 
            // lblShareExplain
            // 
            resources.ApplyResources(this.lblShareExplain, "lblShareExplain");
            this.lblShareExplain.ForeColor = Color.DimGray;
            this.lblShareExplain.Name = "lblShareExplain";
            // 
            // txtInstallCommand
            // 
            this.txtInstallCommand.BackColor = SystemColors.Control;
            resources.ApplyResources(this.txtInstallCommand, "txtInstallCommand");
            this.txtInstallCommand.Name = "txtInstallCommand";
            this.txtInstallCommand.ReadOnly = true;
            this.txtInstallCommand.Enter += new EventHandler(this.txtInstallCommand_Enter);
            this.txtInstallCommand.Leave += new EventHandler(this.txtInstallCommand_Leave);
            // 
            // cmdBrowseLic
            // 
            this.cmdBrowseLic.BackColor = Color.Transparent;
            resources.ApplyResources(this.cmdBrowseLic, "cmdBrowseLic");
            this.cmdBrowseLic.FlatAppearance.BorderColor = Color.DarkGray;
            this.cmdBrowseLic.FlatAppearance.BorderSize = 0;
            this.cmdBrowseLic.ForeColor = Color.WhiteSmoke;
            this.cmdBrowseLic.Name = "cmdBrowseLic";
            this.cmdBrowseLic.UseVisualStyleBackColor = false;
            this.cmdBrowseLic.Click += new EventHandler(this.cmdBrowseLic_Click);
            // 
            // flowLayoutPnlPathCopy
            // 
            this.flowLayoutPnlPathCopy.Controls.Add(this.txtInstallCommand);
            this.flowLayoutPnlPathCopy.Controls.Add(this.cmdBrowseLic);
            resources.ApplyResources(this.flowLayoutPnlPathCopy, "flowLayoutPnlPathCopy");
            this.flowLayoutPnlPathCopy.Name = "flowLayoutPnlPathCopy";
            // 
            // flowLayoutPnlMain
            // 
            this.flowLayoutPnlMain.BackColor = Color.Transparent;
            this.flowLayoutPnlMain.Controls.Add(this.lblFinishHeader);
            this.flowLayoutPnlMain.Controls.Add(this.lblShareExplain);
            this.flowLayoutPnlMain.Controls.Add(this.flowLayoutPnlPathCopy);
            resources.ApplyResources(this.flowLayoutPnlMain, "flowLayoutPnlMain");
            this.flowLayoutPnlMain.Name = "flowLayoutPnlMain";
            // 
            // CtlNetworkShare
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.Transparent;
            this.Controls.Add(this.flowLayoutPnlMain);
            this.Name = "CtlNetworkShare";
            this.flowLayoutPnlPathCopy.ResumeLayout(false);
            this.flowLayoutPnlPathCopy.PerformLayout();
            this.flowLayoutPnlMain.ResumeLayout(false);
            this.flowLayoutPnlMain.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
