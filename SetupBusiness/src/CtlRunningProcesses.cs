using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using SetupBusiness.Core;

namespace SetupBusiness
{
    /// <summary>
    /// Control to show the processes that are running and are required to stop for the installation to continue.
    /// </summary>
    public class CtlRunningProcesses : BaseWizardStep
    {
        #region Internal Fields

        /// <summary>
        /// The running processes
        /// </summary>
        private List<string> runningProcesses;

        private Label lblIntro;
        private ListView lstProcessos;
        private IContainer components;
        private CheckBox chkCloseProcesses;

        #endregion Internal Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CtlRunningProcesses" /> class.
        /// </summary>
        public CtlRunningProcesses()
        {
            InitializeComponent();
            StepConfigurations = new Dictionary<string, object>();
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Gets the list of running modules.
        /// </summary>
        /// <returns></returns>
        public override bool CanEnterStep()
        {
            // Entering is never refused; this snapshot is what decides, through IsStepNeeded,
            // whether the step is shown at all.
            runningProcesses = RunningProcessHelper.RunningModulesList(ModulesConfig);
            return true;
        }

        /// <summary>
        /// Forwards the execution to the next step or, if there are still running processes, refreshes the the running processes list.
        /// </summary>
        /// <param name="forward">if set to <c>true</c> [forward].</param>
        /// <returns></returns>
        public override bool CanExitStep(bool forward)
        {
            // Going back is never held up by running processes.
            if (!forward) { return true; }
            // Processes are only killed when the user ticks the box; otherwise the check below
            // only sees whether the user closed them.
            if (chkCloseProcesses.Checked) { RunningProcessHelper.KillModulesList(ModulesConfig); }
            Cursor.Current = Cursors.WaitCursor;
            runningProcesses = RunningProcessHelper.RunningModulesList(ModulesConfig);
            if (runningProcesses.Count > 0)
            {
                // Killed processes may take a moment to exit, so wait two seconds and check once
                // more before keeping the user on this step.
                Thread.Sleep(2000);
                runningProcesses = RunningProcessHelper.RunningModulesList(ModulesConfig);
            }
            Cursor.Current = Cursors.Default;
            if (runningProcesses.Count > 0)
            {
                LoadProcessList();
                lblIntro.Visible = true;
                // Returning false keeps the wizard on this step with the refreshed list, until
                // every listed process has ended.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Loads the list of processes
        /// </summary>
        public override void EnterStep()
        {
            // Branding is applied on each entry rather than in the constructor, and the list and
            // check box copy the label's font and colour.
            lblIntro.Font = new Font(BrandingConfig.BaseElementsFontName, BrandingConfig.BaseElementsFontSize);
            lblIntro.ForeColor = BrandingConfig.BaseElementsFontColor;
            lstProcessos.Font = lblIntro.Font;
            lstProcessos.ForeColor = lblIntro.ForeColor;
            chkCloseProcesses.Font = lstProcessos.Font;
            chkCloseProcesses.ForeColor = lblIntro.ForeColor;

            LoadProcessList();
            RaiseUpdateUIEvent(new WizardStepEventArgs(true, false, true, false));
            RaiseBringWindowToFrontEvent(null);
        }

        /// <summary>
        /// Nothing to do on exit step.
        /// </summary>
        public override void ExitStep()
        {
        }

        /// <summary>
        /// Step needed if any process was found.
        /// </summary>
        /// <returns></returns>
        public override bool IsStepNeeded()
        {
            // Relies on the list taken in CanEnterStep, so that method must run before this one.
            return runningProcesses.Count != 0;
        }

        /// <summary>
        /// Cannot step back.
        /// </summary>
        /// <returns></returns>
        public override bool CanRecedStep()
        {
            return false;
        }

        /// <summary>
        /// Should always show the next button.
        /// </summary>
        /// <param name="btnVisible">if set to <c>true</c> [BTN visible].</param>
        /// <returns></returns>
        public override bool ShowNextButton(bool btnVisible)
        {
            return true;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// This height change is needed for the displayed line to have a nice height.
        /// </summary>
        /// <param name="listView">The list view.</param>
        /// <param name="height">The height.</param>
        private static void SetHeight(ListView listView, int height)
        {
            ImageList imgList = null;
            try
            {
                imgList = new ImageList();
                // The list view sizes its rows from the small image height, so a 1-pixel-wide
                // image of the given height sets the row height, for example 20 pixels.
                imgList.ImageSize = new Size(1, height);
                listView.SmallImageList = imgList;
            }
            finally
            {
                if (imgList != null)
                {
                    imgList.Dispose();
                    imgList = null;
                }
            }
        }

        /// <summary>
        /// Loads the list of running processes
        /// </summary>
        private void LoadProcessList()
        {
            SetHeight(lstProcessos, 20);
            // Cleared first because this runs on every entry and every refused exit, and would
            // otherwise show duplicates.
            lstProcessos.Items.Clear();
            if (runningProcesses.Count > 0)
            {
                foreach (string str in runningProcesses)
                {
                    lstProcessos.Items.Add(str);
                }
            }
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

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(CtlRunningProcesses));
            this.lblIntro = new Label();
            this.lstProcessos = new ListView();
            this.chkCloseProcesses = new CheckBox();
            this.SuspendLayout();
            // 
            // lblIntro
            // 
            resources.ApplyResources(this.lblIntro, "lblIntro");
            this.lblIntro.ForeColor = Color.DimGray;
            this.lblIntro.Name = "lblIntro";
            // 
            // lstProcessos
            // 
            this.lstProcessos.BackColor = Color.WhiteSmoke;
            this.lstProcessos.BorderStyle = BorderStyle.None;
            resources.ApplyResources(this.lstProcessos, "lstProcessos");
            this.lstProcessos.HeaderStyle = ColumnHeaderStyle.None;
            this.lstProcessos.MultiSelect = false;
            this.lstProcessos.Name = "lstProcessos";
            this.lstProcessos.TabStop = false;
            this.lstProcessos.UseCompatibleStateImageBehavior = false;
            this.lstProcessos.View = View.List;
            // 
            // chkCloseProcesses
            // 
            resources.ApplyResources(this.chkCloseProcesses, "chkCloseProcesses");
            this.chkCloseProcesses.ForeColor = Color.DimGray;
            this.chkCloseProcesses.Name = "chkCloseProcesses";
            this.chkCloseProcesses.UseVisualStyleBackColor = true;
            // 
            // CtlRunningProcesses
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.Transparent;
            this.Controls.Add(this.lstProcessos);
            this.Controls.Add(this.lblIntro);
            this.Controls.Add(this.chkCloseProcesses);
            this.Name = "CtlRunningProcesses";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion Component Designer generated code
    }
}
