using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using SetupBusiness.Core;
using SetupBusiness.Properties;
using System.Xml.Linq;

namespace SetupBusiness
{
    /// <summary>
    /// Wizard host. The constructor reads the settings and decides between server and workstation
    /// and between install and update, then picks one step list. Steps are shown one at a time in
    /// pnlCurrentStep.
    /// </summary>
    public class FrmMain : Form
    {
        #region Fields

        /// <summary>
        /// A step whose SequenceId and NextStepId are both this value is the critical-error step.
        /// Entering it remembers the step being left in rollbackStep, and Next, Back and CanProceed
        /// then return to that step.
        /// </summary>
        private const int CriticalErrorStep = -1;

        private DynamicResourcesConfig resourcesConfig;

        private StepsConfig stepsConfig;

        private BrandingConfig brandingConfig;

        private XElement productsConfig;

        private DeploymentCenterManager dcenterManager;

        private DeploymentCenterClientManager dccManager;

        /// <summary>
        /// Starts as server and only becomes false when the start folder is a UNC path named after
        /// keyDisk.
        /// </summary>
        private bool isServer = true;

        private Logger log;
        private readonly bool updateMode;

        /// <summary>
        /// rollbackStep is non-null only while the critical-error step is shown, because ShowStep
        /// clears it for every other step.
        /// </summary>
        private Step currentStep, rollbackStep;

        private System.ComponentModel.IContainer components;
        private Button CmdNext;
        private Button CmdBack;
        private Panel panel1;
        private Button CmdClose;
        private PictureBox picProductImage;
        private Panel pnlCurrentStep;
        private Label lbVersion;

        #endregion Fields

        #region Init

        public FrmMain()
        {
            InitializeComponent();
            // Turn on double buffering
            this.DoubleBuffered = true;

            // First() throws if any section is missing, and Value throws if an attribute is
            // missing. Either way the form is never built and Program's catch shows the error.
            XDocument doc = XDocument.Load(Application.ExecutablePath + ".config");
            resourcesConfig = new DynamicResourcesConfig(doc.Descendants("languageResources").First());
            productsConfig = doc.Descendants("productsConfig").First();
            brandingConfig = new BrandingConfig(doc.Descendants("branding").First());
            string keyDisk = productsConfig.Attribute("keyDisk").Value;
            string family = productsConfig.Element("product").Attribute("family").Value;
            string line = productsConfig.Element("product").Attribute("line").Value;
            log = new Logger();
            dcenterManager = new DeploymentCenterManager(log);

            //true if its called from server final media: server setup(root) folder is working folder (no child folders)
            //true if somebody call directly this program from server root folder
            string checkRoot = InstallationHelper.GetParentExe();
            // With no parent setup exe, fall back to the folder of the first ancestor process that
            // is not this setup. Otherwise use the folder holding the parent exe, so
            // \\srv\share\KEY\x.exe gives \\srv\share\KEY.
            if (string.IsNullOrEmpty(checkRoot))
            {
                // This reads brandingConfig.PackageName, so it must stay after the branding
                // section is loaded.
                checkRoot = this.GetWorkingFolder();
            }
            else
            {
                checkRoot = Directory.GetParent(checkRoot).FullName;
            }

            // Workstation only when the folder is a UNC path and its last segment equals keyDisk,
            // ignoring case. \\srv\share\KEY with keyDisk "KEY" is a workstation, and C:\KEY stays
            // a server. checkRoot needs at least two characters or Substring throws.
            if ((checkRoot.Substring(0, 2).Equals(@"\\")) && Path.GetFileName(checkRoot).Equals(keyDisk, StringComparison.OrdinalIgnoreCase))
            {
                this.isServer = false;
            }

            // Removes every occurrence of keyDisk, not just the last segment, and leaves the
            // result in upper case. \\srv\share\KEY becomes \\SRV\SHARE\ with the trailing
            // separator kept.
            checkRoot = checkRoot.ToUpperInvariant().Replace(keyDisk.ToUpperInvariant(), string.Empty);

            //is update only if setups are already installed
            int subOption = InstallationHelper.GetSetupBusinessSelectedOption(family + @"\" + line, this.isServer);
            // The lookup key is family\line. A non-negative result marks a previous install and
            // becomes the chosen product index; a negative one means a fresh install.
            if (subOption >= 0)
            {
                updateMode = true;
                dcenterManager.ChosenProductIndex = subOption;
            }

            dccManager = new DeploymentCenterClientManager(productsConfig, log, isServer, checkRoot);

            // get steps based on branding installation type (server or workstation)
            string installationType = "workstationSteps";
            // The step list is chosen in two levels: serverSteps or workstationSteps, then
            // updateSteps or installSteps inside it.
            if (this.isServer)
            {
                installationType = "serverSteps";
            }

            if (updateMode)
            {
                stepsConfig = new StepsConfig(doc.Descendants(installationType).Descendants("updateSteps").First(), productsConfig, brandingConfig, resourcesConfig, updateMode, dcenterManager, dccManager, log);
            }
            else
            {
                stepsConfig = new StepsConfig(doc.Descendants(installationType).Descendants("installSteps").First(), productsConfig, brandingConfig, resourcesConfig, updateMode, dcenterManager, dccManager, log);
            }

            // transfer some parameters to productOperations
            if (stepsConfig.ProductOperations != null)
            {
                // These flags are set only after StepsConfig is built, and only when
                // ProductOperations exists.
                stepsConfig.ProductOperations.IsServer = this.isServer;
                stepsConfig.ProductOperations.UpdateMode = this.updateMode;
            }

            // UI setup code
            this.picProductImage.Image = brandingConfig.ProductImage;
            this.Icon = brandingConfig.ProductIcon;

            // GetCommandLineArgs also holds the program path. The match is exact and
            // case-sensitive.
            if (Environment.GetCommandLineArgs().Contains("-debug"))
            {
                this.Text = brandingConfig.ProductName + " v" + Assembly.GetExecutingAssembly().GetName().Version;
            }
            else
            {
                this.Text = brandingConfig.ProductName;
            }

            // Both buttons share the same Font instance.
            this.CmdBack.Font = new Font(brandingConfig.HighlightElementsFontName, brandingConfig.HighlightElementsFontSize);
            this.CmdNext.Font = this.CmdBack.Font;
            this.CmdBack.ForeColor = brandingConfig.HighlightElementsFontColor;
            this.CmdNext.ForeColor = this.CmdBack.ForeColor;
            this.CmdBack.BackColor = brandingConfig.HighlightActiveBackColor;
            this.CmdNext.BackColor = this.CmdBack.BackColor;
            this.AcceptButton = this.CmdNext;

            // A transparent back color paints the parent's background, so reparenting lets the
            // product image show behind the close button.
            this.CmdClose.Parent = this.picProductImage;
            this.CmdClose.BackColor = Color.Transparent;

            #region Version number in label

            this.lbVersion.ForeColor = Color.Gray;
            this.lbVersion.Text = this.GetFileVersion();
            #endregion
        }
        private string GetFileVersion()
        {
            string defaultVersion = "0.0.0.0";

            try
            {
                return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
            }
            catch { }

            return defaultVersion;
        }

        /// <summary>
        /// Walks up the parent processes while the name contains either marker (ProcessName has no
        /// extension, so neither has the marker). GetProcessById throws if an ancestor has already
        /// exited.
        /// </summary>
        private string GetWorkingFolder()
        {
            Process process = Process.GetCurrentProcess();
            int id = process.Id;
            while (process.ProcessName.Contains("SetupBusiness") || process.ProcessName.Contains(Path.GetFileNameWithoutExtension(this.brandingConfig.PackageName)))
            {
                id = NativeMethods.ParentProcessId(id);
                process = Process.GetProcessById(id);
            }
            return Path.GetDirectoryName(process.MainModule.FileName);
        }

        private void FrmMain_Load(object sender, EventArgs e)
        {
            // remove close button and also Alt+F4
            ControlBox = false;

            // currentStep is assigned before ShowStep because ShowStep reads
            // this.currentStep.StepUi. On this first call the step copies its own
            // StepConfigurations onto itself.
            this.currentStep = stepsConfig.GetNextStep(null);
            this.ShowStep(this.currentStep);
        }

        /// <summary>
        /// EventHandler method raised by the current step to request that the form be brought to front
        /// </summary>
        private void CurrentStep_BringWindowToFront(object sender, EventArgs e)
        {
            NativeMethods.SetForegroundWindow(this.Handle);
        }

        /// <summary>
        /// EventHandler method raised by the current step to show a specified step in the wizard
        /// </summary>
        private void CurrentStep_ShowStep(object sender, EventArgs e)
        {
            // Throws InvalidCastException unless the step raises a WizardStepEventArgs.
            this.ShowStep(((WizardStepEventArgs)e).Step);
        }

        /// <summary>
        /// EventHandler method raised by the current step to update the UI state of the next and back buttons
        /// </summary>
        private void CurrentStep_UpdateUiState(object sender, EventArgs e)
        {
            // get the step that throw the event
            WizardStepEventArgs ea = (WizardStepEventArgs)e;

            // update next button state
            this.SetButtonState(this.CmdNext, ea.CanProceed, ea.BtnNextVisible);

            // update previous button state
            this.SetButtonState(this.CmdBack, ea.CanReturn, ea.BtnPreviousVisible);
        }

        private void CmdClose_Click(object sender, EventArgs e)
        {
            bool closeApplication = true;
            // Asks for confirmation only during the download, install and network share steps; any
            // other step closes at once.
            if (currentStep.StepId.Equals("download", StringComparison.OrdinalIgnoreCase) ||
                currentStep.StepId.Equals("install", StringComparison.OrdinalIgnoreCase) ||
                currentStep.StepId.Equals("networkshare", StringComparison.OrdinalIgnoreCase))
            {
                if (MessageBox.Show(Resources.RES_CloseApplication, Resources.RES_Warning, MessageBoxButtons.YesNo) == DialogResult.No)
                {
                    closeApplication = false;
                }
            }

            if (closeApplication)
            {
                this.resourcesConfig = null;
                this.Close();
            }
        }

        #region Step EventHandler Subscriber

        /// <summary>
        /// This method will show the passed as parameter step and follow all the needed configurations
        /// </summary>
        /// <param name="stepToShow">
        /// the step to be shown
        /// </param>
        public void ShowStep(Step stepToShow)
        {
            // A null step ends the wizard. If the step refuses entry, nothing changes and the
            // current step stays shown.
            if (stepToShow == null)
            {
                this.Close();
            }
            else if (stepToShow.CanEnterStep())
            {
                // Fade out only a step UI that is still hosted.
                if (this.currentStep.StepUi.Parent != null)
                {
                    this.currentStep.StepUi.FadeOut(false);
                }

                this.SuspendLayout();

                // Skipped steps recurse, one level per skipped step, until a needed step or null
                // is reached.
                if (stepToShow.IsStepNeeded())
                {
                    // The panel hosts exactly one step UI at a time.
                    this.pnlCurrentStep.Controls.Clear();
                    this.pnlCurrentStep.Controls.Add(stepToShow.StepUi);

                    // go Back only if current currentStep can recede
                    this.CmdBack.Visible = stepToShow.CanRecedStep();

                    this.rollbackStep = null;
                    // Remember the step being left so the critical-error step can return to it.
                    if ((stepToShow.SequenceId == CriticalErrorStep) && (stepToShow.NextStepId == CriticalErrorStep))
                    {
                        this.rollbackStep = this.currentStep;
                    }

                    // pass configs needed to navigate to the next currentStep if needed
                    stepToShow.StepConfigurations = this.currentStep.StepConfigurations;

                    // set next currentStep
                    this.currentStep = stepToShow;

                    // only add expected event handling methods
                    this.AddStepEventHandlers();

                    // this should be done before updating the ui nateve
                    this.currentStep.EnterStep();

                    // resume the logic of rendering
                    this.ResumeLayout();

                    // Do the fade in animation
                    this.currentStep.StepUi.FadeIn();

                    // update buttons state
                    this.CmdNext.Text = this.currentStep.NextButtonText(this.CmdNext.Text);
                    // The step receives the current visibility as its default and may override it,
                    // after CanRecedStep has set Back.
                    this.CmdNext.Visible = this.currentStep.ShowNextButton(this.CmdNext.Visible);

                    this.CmdBack.Text = this.currentStep.PreviousButtonText(this.CmdBack.Text);
                    this.CmdBack.Visible = this.currentStep.ShowPreviousButton(this.CmdBack.Visible);

                    // set focus
                    this.currentStep.StepUi.Focus();
                }
                else
                {
                    // this step is not needed, so go on to the next one
                    this.ResumeLayout(false);
                    this.ShowStep(this.stepsConfig.GetNextStep(stepToShow));
                }
            }
        }

        /// <summary>
        /// This method will subscribe the given step events with the method that will
        /// handle them for the current step screen
        /// </summary>
        private void AddStepEventHandlers()
        {
            // Reads the private delegate field behind each event, which has the same name as the
            // event. Any existing subscriber skips this form's handler, so a step shown again is
            // not subscribed twice. If the field is renamed or the event gets custom accessors,
            // GetField returns null and GetValue throws.
            if (!(typeof(Step).GetField("CanProceed", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(this.currentStep) is Delegate))
            {
                this.currentStep.CanProceed += this.StepToShow_CanProceed;
            }

            if (!(typeof(Step).GetField("UpdateUI", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(this.currentStep) is Delegate))
            {
                this.currentStep.UpdateUI += this.CurrentStep_UpdateUiState;
            }

            if (!(typeof(Step).GetField("ShowStep", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(this.currentStep) is Delegate))
            {
                this.currentStep.ShowStep += this.CurrentStep_ShowStep;
            }

            if (!(typeof(Step).GetField("BringWindowToFront", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(this.currentStep) is Delegate))
            {
                this.currentStep.BringWindowToFront += this.CurrentStep_BringWindowToFront;
            }
        }

        /// <summary>
        /// This method will register the method that should run when form is ready to proceed
        /// </summary>
        private void StepToShow_CanProceed(object sender, EventArgs e)
        {
            // Queued to the UI thread, so the event may be raised from a worker thread and the
            // step's handler returns before the transition runs.
            this.BeginInvoke(new MethodInvoker(delegate
            {
                // if current step is try step... go to Rollback button step
                if ((this.currentStep.SequenceId == CriticalErrorStep) && (this.currentStep.NextStepId == CriticalErrorStep) && this.rollbackStep != null)
                {
                    // go to Rollback button step
                    this.currentStep.ExitStep();
                    this.ShowStep(this.rollbackStep);
                }
                else
                {
                    this.ShowStep(this.stepsConfig.GetNextStep(this.currentStep));
                }
            }));
        }

        /// <summary>
        /// This method is ran when the next button is clicked, thus forcing the next step to be presented
        /// </summary>
        private void CmdNext_Click(object sender, EventArgs e)
        {
            GotoNextStep();
        }

        /// <summary>
        /// Forward navigation asks CanExitStep(true), back navigation asks CanExitStep(false). On
        /// the critical-error step both go to the remembered step.
        /// </summary>
        private void GotoNextStep()
        {
            // if current step is rollback button... go to closeStep
            if ((this.currentStep.SequenceId == CriticalErrorStep) && (this.currentStep.NextStepId == CriticalErrorStep) && this.rollbackStep != null)
            {
                // go to Rollback button step
                if (this.currentStep.CanExitStep(true))
                {
                    this.currentStep.ExitStep();
                    this.ShowStep(this.rollbackStep);
                }
            }
            else
            {
                if (this.currentStep.CanExitStep(true))
                {
                    this.currentStep.ExitStep();
                    this.ShowStep(this.stepsConfig.GetNextStep(this.currentStep));
                }
            }
        }

        /// <summary>
        /// This method is ran when the previous button is clicked,
        /// thus forcing the method to know which step is the previous one to be presented
        /// </summary>
        private void CmdBack_Click(object sender, EventArgs e)
        {
            // if current step is rollback button... go to closeStep
            if ((this.currentStep.SequenceId == CriticalErrorStep) && (this.currentStep.NextStepId == CriticalErrorStep) && this.rollbackStep != null)
            {
                // go to Rollback button step
                if (this.currentStep.CanExitStep(false))
                {
                    this.currentStep.ExitStep();
                    this.ShowStep(this.rollbackStep);
                }
            }
            else
            {
                if (this.currentStep.CanExitStep(false))
                {
                    this.currentStep.ExitStep();

                    this.ShowStep(this.stepsConfig.GetPreviousStep(this.currentStep));
                }
            }
        }

        #endregion Step EventHandler Subscriber

        #region Window Dragging

        private void PicProductImage_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // The form has no border. Releasing capture and sending a non-client button-down
                // with HTCAPTION lets Windows drag it as if the title bar was pressed.
                NativeMethods.ReleaseCapture();

                // https://msdn.microsoft.com/en-us/library/windows/desktop/ms646310.aspx
                // make the form window drag and drop with the mouse
                IntPtr handle = this.Handle;
                uint msg = NativeMethods.WmnclButtonDown;        // WM_NCLBUTTONDOWN=0xA1
                IntPtr wParam = new IntPtr(NativeMethods.Htcaption);   // HTCAPTION=0x02
                IntPtr lParam = new IntPtr(0);

                _ = NativeMethods.SendMessage(handle, msg, wParam, lParam);
            }
        }

        #endregion Window Dragging

        #endregion Listeners

        #region Methods
        /// <summary>
        /// Marshalled with BeginInvoke so steps can call it from any thread. It needs the window
        /// handle to exist. The back color follows the enabled state.
        /// </summary>
        private void SetButtonState(Button cmdButton, bool enabled, bool visible)
        {
            BeginInvoke(new MethodInvoker(delegate
            {
                try
                {
                    if (enabled)
                    {
                        cmdButton.BackColor = brandingConfig.HighlightActiveBackColor;
                    }
                    else
                    {
                        cmdButton.BackColor = brandingConfig.HighlightInactiveBackColor;
                    }

                    cmdButton.Enabled = enabled;
                    cmdButton.Visible = visible;
                }
                catch
                {
                    // this ignore is needed to catch some cross thread exception that occurs, but is hard to reproduce
                }
            }));
        }
        #endregion Methods

        #region Windows Form Designer generated code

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmMain));
            this.CmdNext = new Button();
            this.CmdBack = new Button();
            this.panel1 = new Panel();
            this.lbVersion = new Label();
            this.CmdClose = new Button();
            this.picProductImage = new PictureBox();
            this.pnlCurrentStep = new Panel();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picProductImage)).BeginInit();
            this.SuspendLayout();
            // 
            // CmdNext
            // 
            resources.ApplyResources(this.CmdNext, "CmdNext");
            this.CmdNext.BackColor = Color.FromArgb(34, 120, 170);
            this.CmdNext.FlatAppearance.BorderColor = Color.DarkGray;
            this.CmdNext.FlatAppearance.BorderSize = 0;
            this.CmdNext.ForeColor = Color.WhiteSmoke;
            this.CmdNext.Name = "CmdNext";
            this.CmdNext.UseVisualStyleBackColor = false;
            this.CmdNext.Click += new EventHandler(this.CmdNext_Click);
            // 
            // CmdBack
            // 
            resources.ApplyResources(this.CmdBack, "CmdBack");
            this.CmdBack.BackColor = Color.FromArgb(34, 120, 170);
            this.CmdBack.FlatAppearance.BorderColor = Color.DarkGray;
            this.CmdBack.FlatAppearance.BorderSize = 0;
            this.CmdBack.ForeColor = Color.WhiteSmoke;
            this.CmdBack.Name = "CmdBack";
            this.CmdBack.UseVisualStyleBackColor = false;
            this.CmdBack.Click += new EventHandler(this.CmdBack_Click);
            // 
            // panel1
            // 
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.BackColor = Color.White;
            this.panel1.Controls.Add(this.lbVersion);
            this.panel1.Controls.Add(this.CmdClose);
            this.panel1.Controls.Add(this.picProductImage);
            this.panel1.Controls.Add(this.pnlCurrentStep);
            this.panel1.Name = "panel1";
            // 
            // lbVersion
            // 
            this.lbVersion.BackColor = Color.Transparent;
            this.lbVersion.ForeColor = Color.White;
            resources.ApplyResources(this.lbVersion, "lbVersion");
            this.lbVersion.Name = "lbVersion";
            // 
            // CmdClose
            // 
            this.CmdClose.BackColor = Color.Transparent;
            resources.ApplyResources(this.CmdClose, "CmdClose");
            this.CmdClose.DialogResult = DialogResult.Cancel;
            this.CmdClose.FlatAppearance.BorderColor = Color.Gray;
            this.CmdClose.FlatAppearance.BorderSize = 0;
            this.CmdClose.FlatAppearance.MouseDownBackColor = Color.Transparent;
            this.CmdClose.FlatAppearance.MouseOverBackColor = Color.Transparent;
            this.CmdClose.ForeColor = Color.WhiteSmoke;
            this.CmdClose.Name = "CmdClose";
            this.CmdClose.TabStop = false;
            this.CmdClose.UseVisualStyleBackColor = false;
            this.CmdClose.Click += new EventHandler(this.CmdClose_Click);
            // 
            // picProductImage
            // 
            resources.ApplyResources(this.picProductImage, "picProductImage");
            this.picProductImage.Name = "picProductImage";
            this.picProductImage.TabStop = false;
            this.picProductImage.MouseDown += new MouseEventHandler(this.PicProductImage_MouseDown);
            // 
            // pnlCurrentStep
            // 
            resources.ApplyResources(this.pnlCurrentStep, "pnlCurrentStep");
            this.pnlCurrentStep.Name = "pnlCurrentStep";
            // 
            // FrmMain
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.GradientActiveCaption;
            this.Controls.Add(this.CmdNext);
            this.Controls.Add(this.CmdBack);
            this.Controls.Add(this.panel1);
            this.ForeColor = SystemColors.ControlDarkDark;
            this.FormBorderStyle = FormBorderStyle.None;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmMain";
            this.SizeGripStyle = SizeGripStyle.Show;
            this.Load += new EventHandler(this.FrmMain_Load);
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.picProductImage)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
