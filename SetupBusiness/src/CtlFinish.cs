/*
 * Final wizard page of the installer. On entry it reads the install outcome from the ModulesConfig
 * element, may run the plugin post-install operations and the finish operations, shows matching
 * texts in branding fonts, and lists events from an XML log in a grid.
 * ExecutePluginPostInstallOperations copies values from StepConfigurations into ModulesConfig
 * before the plugin runs. If the plugin fails, it rewrites the outcome to "NOK", which EnterStep,
 * ExitStep and NextButtonText all read afterwards. On leaving, an "OK" outcome makes ExitStep
 * launch one configured program, picked by update mode, ERP instance selection and server role.
 * Back navigation is switched off.
 */
using SetupBusiness.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Windows.Forms;
using SetupBusiness.Properties;

namespace SetupBusiness
{
    /// <summary>
    /// Last step of the installation engine
    /// </summary>
    public class CtlFinish : BaseWizardStep
    {
        private Label lblFinishHeader;
        private Label lblFinish;
        private LinkLabel lnkFAQ;
        private LinkLabel lnkManual;
        private LinkLabel lnkLog;
        /// <summary>
        /// Filled only in EnterStep, with one read-only row per logged event, holding an icon
        /// column and a text column.
        /// </summary>
        private DataGridView grdInstallEvents;
        private DataGridViewImageColumn colIcon;
        private DataGridViewTextBoxColumn colText;
        private IContainer components;

        public CtlFinish() : base()
        {
            InitializeComponent();
            // StepConfigurations starts empty here, so the ContainsKey checks in
            // ExecutePluginPostInstallOperations and ExitStep find nothing until entries are added
            // to it.
            StepConfigurations = new Dictionary<string, object>();
        }

        /// <summary>
        /// Checks if can enter step
        /// </summary>
        /// <returns>Returns if can enter step</returns>
        public override bool CanEnterStep()
        {
            return true;
        }

        /// <summary>
        /// Checks if can exit step
        /// </summary>
        /// <param name="forward">If true, navigating forward, if false, navigating backward</param>
        /// <returns>Returns if can exit step</returns>
        public override bool CanExitStep(bool forward)
        {
            return true;
        }

        /// <summary>
        /// Executed when the step is entered
        /// </summary>
        public override void EnterStep()
        {
            // Sizes derive from the branding base size: with a base of 9 the header is 10 bold,
            // the body text 9 and the three links 8. The three links share one Font object.
            lblFinishHeader.Font = new Font(BrandingConfig.BaseElementsFontName, BrandingConfig.BaseElementsFontSize + 1, FontStyle.Bold);
            lblFinishHeader.ForeColor = BrandingConfig.BaseElementsFontColor;
            lblFinish.Font = new Font(BrandingConfig.BaseElementsFontName, BrandingConfig.BaseElementsFontSize);
            lnkFAQ.Font = new Font(BrandingConfig.BaseElementsFontName, BrandingConfig.BaseElementsFontSize - 1);
            lnkManual.Font = lnkFAQ.Font;
            lnkLog.Font = lnkFAQ.Font;
            lnkFAQ.LinkColor = BrandingConfig.HighlightActiveBackColor;
            lnkManual.LinkColor = BrandingConfig.HighlightActiveBackColor;
            lnkLog.LinkColor = BrandingConfig.HighlightActiveBackColor;

            bool executeAnalysis = true;

            #region User Messages

            // The outcome is upper-cased with the invariant culture before matching, so "ok" and
            // "OK" take the same case. A value not listed here leaves the design-time texts and
            // still lists the log.
            switch (ModulesConfig.Attribute("userInstallOutcome").Value.ToUpper(CultureInfo.InvariantCulture))
            {
                case "NOMODULES":
                    lblFinishHeader.Text = Resources.RES_NoModules;
                    // In update mode with no modules, neither the plugin operations nor the finish
                    // operations run; only the detail text differs.
                    if (UpdateMode)
                        lblFinish.Text = Resources.RES_NoModulesDetailUpdate;
                    else
                    {
                        ExecutePluginPostInstallOperations();
                        ExecuteFinishOperations();

                        lblFinish.Text = Resources.RES_NoModulesDetail;
                    }

                    // Clearing this flag hides the grid and moves the links up in the else branch
                    // below, in both update and normal mode.
                    executeAnalysis = false;

                    break;

                case "RESTART":
                    // A reboot outcome runs no plugin or finish operations but still lists the
                    // logged events.
                    lblFinishHeader.Text = Resources.RES_InstallRestart;
                    lblFinish.Text = Resources.RES_MustReboot;

                    break;

                case "OK":
                    // Plugin operations run before the finish operations. If they fail, the
                    // outcome becomes "NOK": the finish operations are skipped and the error texts
                    // are shown, as for "NOK".
                    ExecutePluginPostInstallOperations();
                    // An exact comparison is enough here because
                    // ExecutePluginPostInstallOperations writes the literal "NOK" on failure.
                    if (ModulesConfig.Attribute("userInstallOutcome").Value == "NOK")
                    {
                        lblFinishHeader.Text = Resources.RES_InstallErrors;
                        lblFinish.Text = Resources.RES_CheckLog;

                        break;
                    }

                    // Reached only when the plugin operations succeeded or were skipped because
                    // ProductOperations is null.
                    ExecuteFinishOperations();

                    lblFinishHeader.Text = Resources.RES_InstallEnded;

                    if (!UpdateMode)
                    {
                        // A server install gets its own text, matching the case in which
                        // NextButtonText returns RES_Start.
                        if (DccManager.IsServer)
                            lblFinish.Text = Resources.RES_ExecuteInit;
                        else
                            lblFinish.Text = Resources.RES_InstallFinished;
                    }
                    else
                        lblFinish.Text = Resources.RES_UpdateCompleteDetail;

                    break;

                // Also reached when an earlier step already stored "NOK"; no operations run in
                // this case.
                case "NOK":
                    lblFinishHeader.Text = Resources.RES_InstallErrors;
                    lblFinish.Text = Resources.RES_CheckLog;

                    break;
            }

            #endregion User Messages

            #region Installation log

            if (executeAnalysis)
            {
                // The log file sits next to the setup executable. A missing or malformed file
                // makes GetInstallationEvents throw out of EnterStep.
                InstallEvents installEvents = GetInstallationEvents(Path.Combine(Application.StartupPath, "InstallationEvents.Log"));

                foreach (InstallEvent installEvent in installEvents.Events)
                {
                    // Replaced by the row index that Rows.Add returns, which is used just below to
                    // style that row.
                    int index = 0;
                    string eventDescription = installEvent.Entity;
                    // Successful events show only their entity. Other events add the message on a
                    // second line when it is not empty.
                    if (installEvent.Message.Length > 0 && installEvent.EventType != InstallEventType.Success)
                    {
                        // Messages are cut to 63 characters plus "...": a 100-character message
                        // shows its first 63 characters followed by the dots, while a message of
                        // exactly 63 stays whole.
                        if (installEvent.Message.Length > 63)
                            eventDescription += Environment.NewLine + installEvent.Message.Substring(0, 63) + "...";
                        else
                            eventDescription += Environment.NewLine + installEvent.Message;
                    }

                    switch (installEvent.EventType)
                    {
                        case InstallEventType.General: // the install page's failure event
                        case InstallEventType.Error:
                            index = grdInstallEvents.Rows.Add(new object[] { Resources.Error.ToBitmap(), eventDescription });
                            break;

                        case InstallEventType.Warning:
                        // Info events share the warning icon; only errors and the general failure
                        // event get the error icon.
                        case InstallEventType.Info:
                            index = grdInstallEvents.Rows.Add(new object[] { Resources.Warning.ToBitmap(), eventDescription });
                            break;

                        case InstallEventType.Success:
                            index = grdInstallEvents.Rows.Add(new object[] { Resources.Sucess.ToBitmap(), eventDescription });
                            break;
                    }

                    // Rows auto-size to their cells, so 35 is a floor, not a fixed height.
                    // ReadOnly stops edits to the row.
                    grdInstallEvents.Rows[index].MinimumHeight = 35;
                    grdInstallEvents.Rows[index].ReadOnly = true;
                }
            }
            else
            {
                grdInstallEvents.Visible = false;
                // The links take over the grid's place, stacked 20 pixels apart and aligned to the
                // FAQ link's left edge. With the grid at Top 120, the log link sits at 120, FAQ at
                // 140 and the manual link at 160.
                lnkLog.Top = grdInstallEvents.Top;
                lnkLog.Left = lnkFAQ.Left;
                lnkFAQ.Top = lnkLog.Top + 20;
                lnkManual.Top = lnkFAQ.Top + 20;
            }

            #endregion Installation log

            // Next button always enabled          
            RaiseUpdateUIEvent(new WizardStepEventArgs(true, false, true, false));
        }

        /// <summary>
        /// Execute the final tasks of Setup
        /// </summary>
        private void ExecuteFinishOperations()
        {
            // InstallType is an int compared with enum values by cast. Only these two install
            // types call CopySetupBusiness, with the target built from userInstallPath and
            // keyDisk; for example, "C:\App" and "Disk1" give "C:\App\Disk1".
            if (DCManager.InstallType == (int)InstallationType.WorkstationOrDrive || DCManager.InstallType == (int)InstallationType.AdvancedServer)
                InstallationHelper.CopySetupBusiness(Path.Combine(ModulesConfig.Attribute("userInstallPath").Value, ModulesConfig.Attribute("keyDisk").Value), BrandingConfig.PackageName);

            // Only non-update runs store the selected option.
            if (!UpdateMode)
            {
                // Add entry to register
                string family = ModulesConfig.Element("product").Attribute("family").Value;
                // The key is family and line joined by a backslash, so family "F" and line "L"
                // give "F\L". Both attributes must exist on the product element, or reading Value
                // throws.
                string line = ModulesConfig.Element("product").Attribute("line").Value;

                if (DccManager.IsServer)
                {                   
                    // Servers store the chosen product index twice, once with true and once with
                    // false as the last argument; other machines store it only with false.
                    InstallationHelper.SetSetupBusinessSelectedOption(family + "\\" + line, DCManager.ChosenProductIndex.ToString(), true);
                    InstallationHelper.SetSetupBusinessSelectedOption(family + "\\" + line, DCManager.ChosenProductIndex.ToString(), false);
                }
                else
                {
                    InstallationHelper.SetSetupBusinessSelectedOption(family + "\\" + line, DCManager.ChosenProductIndex.ToString(), false);
                }
            }
        }

        /// <summary>
        /// Executes all Plugin operations
        /// </summary>
        private void ExecutePluginPostInstallOperations()
        {
            // With no ProductOperations, nothing is copied and the outcome is left untouched.
            if (ProductOperations != null)
            {
                // Values gathered by earlier steps are copied into ModulesConfig first, because
                // the plugin receives only that element. Absent keys leave the existing attributes
                // as they are.
                if (StepConfigurations.ContainsKey("SelectedSqlServer"))
                {
                    ModulesConfig.SetAttributeValue("userSQLServerName", StepConfigurations["SelectedSqlServer"]);
                }

                if (StepConfigurations.ContainsKey("SelectedSqlServerUserName"))
                {
                    ModulesConfig.SetAttributeValue("userSQLServerLogin", StepConfigurations["SelectedSqlServerUserName"]);
                }

                if (StepConfigurations.ContainsKey("SelectedSqlServerUserPassword"))
                {
                    ModulesConfig.SetAttributeValue("userSQLServerPassword", StepConfigurations["SelectedSqlServerUserPassword"]);
                }

                if (StepConfigurations.ContainsKey("SqlDataFolder"))
                {
                    ModulesConfig.SetAttributeValue("userSqlDataFolder", StepConfigurations["SqlDataFolder"]);
                }

                try
                {
                    // IsServer is set before the call so the plugin sees the current role.
                    ProductOperations.IsServer = DccManager.IsServer;
                    ProductOperations.ExecutePostInstallationOperations(ModulesConfig);
                }
                catch (Exception ex)
                {
                    // Any exception is logged with its stack trace and not rethrown; the outcome
                    // change below is the only signal EnterStep gets.
                    Log.LogError("Post Install Operations Failed: " + ex.Message + Environment.NewLine + ex.StackTrace);

                    ModulesConfig.Attribute("userInstallOutcome").SetValue("NOK");
                }
            }
        }

        /// <summary>
        /// Executed when the step is exited
        /// </summary>
        public override void ExitStep()
        {
            // A missing outcome attribute reads as empty here and launches nothing. The comparison
            // ignores case, as the match in EnterStep does.
            if (XmlHelper.GetXmlAttribute(ModulesConfig, "userInstallOutcome", string.Empty).Equals("OK", StringComparison.OrdinalIgnoreCase))
            {
                // Each missing attribute becomes an empty string, and an empty command means
                // nothing is started.
                string targetFolder = ModulesConfig.Attribute("userInstallPath") == null ? string.Empty : ModulesConfig.Attribute("userInstallPath").Value;
                string executeAfterInstaller = ModulesConfig.Attribute("executeAfterInstaller") == null ? string.Empty : ModulesConfig.Attribute("executeAfterInstaller").Value;
                string executeAfterInstallerParameter = ModulesConfig.Attribute("executeAfterInstallerParameter") == null ? string.Empty : ModulesConfig.Attribute("executeAfterInstallerParameter").Value;
                string executeAfterMigration = ModulesConfig.Attribute("executeAfterMigration") == null ? string.Empty : ModulesConfig.Attribute("executeAfterMigration").Value;
                string executeAfterMigrationParameter = ModulesConfig.Attribute("executeAfterMigrationParameter") == null ? string.Empty : ModulesConfig.Attribute("executeAfterMigrationParameter").Value;
                string executeAfterUpdate = ModulesConfig.Attribute("executeAfterUpdate") == null ? string.Empty : ModulesConfig.Attribute("executeAfterUpdate").Value;
                string executeAfterUpdateParameter = ModulesConfig.Attribute("executeAfterUpdateParameter") == null ? string.Empty : ModulesConfig.Attribute("executeAfterUpdateParameter").Value;

                if (!UpdateMode)
                {
                    // The order matters: a selected ERP instance wins over the server role, and
                    // only non-server machines without that selection fall through to the update
                    // command. For example, a non-update server run with no ERP key starts
                    // executeAfterInstaller.
                    if (StepConfigurations.ContainsKey("SelectedErpInstance"))
                    {
                        if (!string.IsNullOrEmpty(executeAfterMigration))
                            StartApplication(executeAfterMigration.Replace("[TARGETDIR]", targetFolder), executeAfterMigrationParameter);
                    }
                    else if (DccManager.IsServer)
                    {
                        if (!string.IsNullOrEmpty(executeAfterInstaller))
                            StartApplication(executeAfterInstaller.Replace("[TARGETDIR]", targetFolder), executeAfterInstallerParameter);
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(executeAfterUpdate))
                            StartApplication(executeAfterUpdate.Replace("[TARGETDIR]", targetFolder), executeAfterUpdateParameter);
                    }
                }
                else
                {
                    // In update mode the update command also counts as empty when it holds only
                    // whitespace.
                    if (!string.IsNullOrWhiteSpace(executeAfterUpdate))
                        StartApplication(executeAfterUpdate.Replace("[TARGETDIR]", targetFolder), executeAfterUpdateParameter);
                }
            }
        }

        /// <summary>
        /// The process is started without waiting or disposing. Output and error are not
        /// redirected, so the caller gets no result. A relative name yields an empty working
        /// directory, and Start throws if the file cannot be run.
        /// </summary>
        private static void StartApplication(string applicationName, string parameter)
        {
            Process install = new Process();

            install.StartInfo.FileName = applicationName;
            install.StartInfo.ErrorDialog = true;
            install.StartInfo.UseShellExecute = false;
            install.StartInfo.RedirectStandardOutput = false;
            install.StartInfo.RedirectStandardError = false;
            // The working directory is the program's own folder, for example "C:\App" for
            // "C:\App\app.exe".
            install.StartInfo.WorkingDirectory = Path.GetDirectoryName(applicationName);
            install.StartInfo.Arguments = parameter;

            install.Start();
        }

        /// <summary>
        /// Returns if the step is necessary
        /// </summary>
        /// <returns>Returns if the step is necessary</returns>
        public override bool IsStepNeeded()
        {
            return true;
        }

        /// <summary>
        /// Returns if can  recede step. Not used in this step.
        /// </summary>
        /// <returns>Returns if can recede step</returns>
        public override bool CanRecedStep()
        {
            // Returns false, so the user cannot step back from this page once the install has
            // finished.
            return false;
        }

        public override bool ShowPreviousButton(bool btnVisible)
        {
            return false;
        }

        public override bool ShowNextButton(bool btnVisible)
        {
            return true;
        }

        public override string NextButtonText(string txtNextButton)
        {
            // Start appears only for a successful non-update server install, the same case in
            // which EnterStep shows RES_ExecuteInit. Every other outcome, including NOK and
            // RESTART, gives End.
            if (ModulesConfig.Attribute("userInstallOutcome").Value.ToUpper(CultureInfo.InvariantCulture) == "OK")
            {
                if (UpdateMode)
                    return Resources.RES_End;
                else
                {
                    if (DccManager.IsServer)
                        return Resources.RES_Start;
                    else
                        return Resources.RES_End;
                }
            }
            else
                return Resources.RES_End;
        }

        /// <summary>
        /// Deserializes the events XML with DTDs ignored and no resolver, so external references
        /// are not fetched. The reader is closed in finally whether deserialization succeeds or
        /// throws, and any exception reaches the caller.
        /// </summary>
        private static InstallEvents GetInstallationEvents(string file)
        {
            StreamReader reader = null;

            try
            {
                XmlSerializer xmlSer = new XmlSerializer(typeof(InstallEvents));
                reader = new StreamReader(file);

                XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
                using (XmlReader xmlReader = XmlReader.Create(reader, settings))
                {
                    return (InstallEvents)xmlSer.Deserialize(xmlReader);
                }
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
        }

        /// <summary>
        /// The FAQ address comes from branding. A failure to open it is only written to the
        /// console, so the page stays usable.
        /// </summary>
        private void LnkFAQ_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start(BrandingConfig.FaqURL);
            }
            catch (Exception ex)
            {
                Console.WriteLine("An error occurred while opening the URL: " + ex.Message);
            }
        }

        /// <summary>
        /// Same handling as the FAQ link, using the manual address from branding.
        /// </summary>
        private void LnkManual_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start(BrandingConfig.ManualURL);
            }
            catch (Exception ex)
            {
                Console.WriteLine("An error occurred while opening the URL: " + ex.Message);
            }
        }

        /// <summary>
        /// Opens the text log Installation.Log from the startup folder in Notepad, a different file
        /// from the InstallationEvents.Log read for the grid. There is no catch here, so a failure
        /// to start Notepad propagates from the click handler.
        /// </summary>
        private void LinkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Specify the file path
            string filePath = Path.Combine(Application.StartupPath, "Installation.Log");

            // Open the log file automatically
            System.Diagnostics.Process.Start("notepad.exe", filePath);
        }

        /// <summary>
        /// Disposes the designer components only on an explicit Dispose, then lets the base class
        /// release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Row cells wrap while the grid's default style does not, and rows auto-size, so event
        /// text with a line break shows on two lines. Selection colours equal the normal ones, so a
        /// selected row looks unchanged.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(CtlFinish));
            DataGridViewCellStyle alternatingRowsCellStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle defaultCellStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle rowsCellStyle = new DataGridViewCellStyle();
            lblFinishHeader = new Label();
            lblFinish = new Label();
            lnkFAQ = new LinkLabel();
            lnkManual = new LinkLabel();
            lnkLog = new LinkLabel();
            grdInstallEvents = new DataGridView();
            colIcon = new DataGridViewImageColumn();
            colText = new DataGridViewTextBoxColumn();
            ((ISupportInitialize)grdInstallEvents).BeginInit();
            SuspendLayout();
            // 
            // lblFinishHeader
            // 
            resources.ApplyResources(lblFinishHeader, "lblFinishHeader");
            lblFinishHeader.ForeColor = Color.DimGray;
            lblFinishHeader.Name = "lblFinishHeader";
            // 
            // lblFinish
            // 
            resources.ApplyResources(lblFinish, "lblFinish");
            lblFinish.ForeColor = Color.DimGray;
            lblFinish.Name = "lblFinish";
            // 
            // lnkFAQ
            // 
            resources.ApplyResources(lnkFAQ, "lnkFAQ");
            lnkFAQ.Name = "lnkFAQ";
            lnkFAQ.TabStop = true;
            lnkFAQ.LinkClicked += new LinkLabelLinkClickedEventHandler(LnkFAQ_LinkClicked);
            // 
            // lnkManual
            // 
            resources.ApplyResources(lnkManual, "lnkManual");
            lnkManual.Name = "lnkManual";
            lnkManual.TabStop = true;
            lnkManual.LinkClicked += new LinkLabelLinkClickedEventHandler(LnkManual_LinkClicked);
            // 
            // lnkLog
            // 
            resources.ApplyResources(lnkLog, "lnkLog");
            lnkLog.LinkColor = Color.FromArgb(0, 0, 250);
            lnkLog.Name = "lnkLog";
            lnkLog.TabStop = true;
            lnkLog.LinkClicked += new LinkLabelLinkClickedEventHandler(LinkLabel1_LinkClicked);
            // 
            // grdInstallEvents
            // 
            grdInstallEvents.AllowUserToAddRows = false;
            grdInstallEvents.AllowUserToDeleteRows = false;
            grdInstallEvents.AllowUserToResizeColumns = false;
            grdInstallEvents.AllowUserToResizeRows = false;
            alternatingRowsCellStyle.BackColor = Color.WhiteSmoke;
            alternatingRowsCellStyle.ForeColor = Color.DimGray;
            alternatingRowsCellStyle.SelectionBackColor = Color.WhiteSmoke;
            alternatingRowsCellStyle.SelectionForeColor = Color.DimGray;
            grdInstallEvents.AlternatingRowsDefaultCellStyle = alternatingRowsCellStyle;
            grdInstallEvents.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
            grdInstallEvents.BackgroundColor = Color.WhiteSmoke;
            grdInstallEvents.BorderStyle = BorderStyle.None;
            grdInstallEvents.CellBorderStyle = DataGridViewCellBorderStyle.None;
            grdInstallEvents.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            grdInstallEvents.ColumnHeadersVisible = false;
            grdInstallEvents.Columns.AddRange(new DataGridViewColumn[] { colIcon, colText });
            defaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            defaultCellStyle.BackColor = Color.WhiteSmoke;
            defaultCellStyle.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            defaultCellStyle.ForeColor = Color.DimGray;
            defaultCellStyle.SelectionBackColor = Color.WhiteSmoke;
            defaultCellStyle.SelectionForeColor = Color.DimGray;
            defaultCellStyle.WrapMode = DataGridViewTriState.False;
            grdInstallEvents.DefaultCellStyle = defaultCellStyle;
            grdInstallEvents.GridColor = Color.WhiteSmoke;
            resources.ApplyResources(grdInstallEvents, "grdInstallEvents");
            grdInstallEvents.Name = "grdInstallEvents";
            grdInstallEvents.RowHeadersVisible = false;
            rowsCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            rowsCellStyle.BackColor = Color.WhiteSmoke;
            rowsCellStyle.ForeColor = Color.DimGray;
            rowsCellStyle.SelectionBackColor = Color.WhiteSmoke;
            rowsCellStyle.SelectionForeColor = Color.DimGray;
            rowsCellStyle.WrapMode = DataGridViewTriState.True;
            grdInstallEvents.RowsDefaultCellStyle = rowsCellStyle;
            grdInstallEvents.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            grdInstallEvents.TabStop = false;
            // 
            // colIcon
            // 
            resources.ApplyResources(colIcon, "colIcon");
            colIcon.Name = "colIcon";
            // 
            // colText
            // 
            resources.ApplyResources(colText, "colText");
            colText.Name = "colText";
            // 
            // CtlFinish
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.Transparent;
            Controls.Add(grdInstallEvents);
            Controls.Add(lnkLog);
            Controls.Add(lnkManual);
            Controls.Add(lnkFAQ);
            Controls.Add(lblFinish);
            Controls.Add(lblFinishHeader);
            Name = "CtlFinish";
            ((ISupportInitialize)grdInstallEvents).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
