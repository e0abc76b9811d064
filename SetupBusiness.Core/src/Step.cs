using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace SetupBusiness.Core
{
    /// <summary>
    /// Class for the Wizard Step
    /// </summary>
    public class Step
    {
        private BaseWizardStep stepUi;

        /// <summary>
        /// Gets or sets the step sUccessor identifier
        /// </summary>
        public string StepId { get; set; }

        /// <summary>
        /// Gets or sets the sequence id of the step
        /// </summary>
        public int SequenceId { get; set; }

        /// <summary>
        /// Gets or sets the Next step identifier
        /// </summary>
        public int NextStepId { get; set; }

        /// <summary>
        /// Gets or sets the step based control type
        /// </summary>
        public string ControlType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the step is on update mode or not
        /// </summary>
        public bool UpdateMode { get; set; }

        /// <summary>
        /// Gets or sets the step's DeploymentCenterManager
        /// </summary>
        public DeploymentCenterManager DCManager { get; set; }

        /// <summary>
        /// Gets or sets the step's DeploymentCenterClientManager
        /// </summary>
        public DeploymentCenterClientManager DccManager { get; set; }

        /// <summary>
        /// Gets or sets the step's Logger
        /// </summary>
        public Logger Log { get; set; }
        
        public StepsConfig StepsConfig { get; set; }

        /// <summary>
        /// Gets or sets the step's ModulesConfig
        /// </summary>
        public XElement ModulesConfig { get; set; }

        public DynamicResourcesConfig DynamicResourcesConfig { get; set; }

        public BrandingConfig BrandingConfig { get; set; }

        public IProductOperations ProductOperations
        {
            get => stepUi.ProductOperations;
            set => stepUi.ProductOperations = value;
        }

        public Dictionary<string, object> StepConfigurations
        {
            get => stepUi.StepConfigurations;
            set => stepUi.StepConfigurations = value;
        }

        public BaseWizardStep StepUi
        {
            get => stepUi;
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                stepUi = value;
                stepUi.DccManager = DccManager;
                stepUi.DCManager = DCManager;
                StepUi.Log = Log;
                stepUi.ModulesConfig = ModulesConfig;
                stepUi.StepsConfig = StepsConfig;
                stepUi.DynamicResourcesConfig = DynamicResourcesConfig;
                stepUi.BrandingConfig = BrandingConfig;
                stepUi.CanProceed += StepUiCanProceed;
                stepUi.UpdateMode = UpdateMode;
                stepUi.ShowStep += StepUiShowStep;
                StepUi.UpdateUI += StepUi_UpdateUI;
                stepUi.BringWindowToFront += StepUiBringWindowToFront;
                // ReSharper disable once PossibleNullReferenceException
                stepUi.StepConfigurations = new Dictionary<string, object>();
            }
        }

        private void StepUi_UpdateUI(object sender, EventArgs e)
        {
            // ReSharper disable once PossibleNullReferenceException
            UpdateUI.Invoke(sender, e);
        }

        private void StepUiBringWindowToFront(object sender, EventArgs e)
        {
            // ReSharper disable once PossibleNullReferenceException
            BringWindowToFront.Invoke(sender, e);
        }

        public void StepUiShowStep(object sender, EventArgs e)
        {
            // ReSharper disable once PossibleNullReferenceException
            ShowStep.Invoke(sender, e);
        }

        public void StepUiCanProceed(object sender, EventArgs e)
        {
            // ReSharper disable once PossibleNullReferenceException
            CanProceed.Invoke(sender, e);
        }

        /// <summary>
        /// Event raises when a step can move forward without the user needs to press the next button 
        /// </summary>
        public event EventHandler CanProceed;

        /// <summary>
        /// Event raises when the window of the main user interface needs to be brought to the front
        /// </summary>
        public event EventHandler BringWindowToFront;

        /// <summary>
        /// Event raises when ShowStep needs to be called
        /// </summary>
        public event EventHandler ShowStep;

        /// <summary>
        /// Event raises when we need update the UI strings
        /// </summary>
        public event EventHandler UpdateUI;

        /// <summary>
        /// Indicates if the step implements the unassisted scenario.
        /// </summary>
        /// <returns>True if the step is implements the unassisted scenario.</returns>
        public bool Unattended => StepUi.Unattended;

        /// <summary>
        /// Determines if the step can be entered
        /// </summary>
        /// <returns>True if the step can be entered</returns>
        public bool CanEnterStep()
        {
            return StepUi.CanEnterStep();
        }

        /// <summary>
        /// Determines if the step can be exited
        /// </summary>
        /// <param name="forward">Whether we are going forward or backwards</param>
        /// <returns>True if the step can be exited</returns>
        public bool CanExitStep(bool forward)
        {
            return StepUi.CanExitStep(forward);
        }

        /// <summary>
        /// Custom step enter behaviour
        /// </summary>
        public void EnterStep()
        {
            StepUi.EnterStep();
        }

        /// <summary>
        /// Clean up chance for the step
        /// </summary>
        public void ExitStep()
        {
            StepUi.ExitStep();
        }

        /// <summary>
        /// Checks if the step is needed to be used with the current modules/products
        /// </summary>
        /// <returns>True if the step needs to be shown</returns>
        public bool IsStepNeeded() {
            return StepUi.IsStepNeeded();
        }

        /// <summary>
        /// Checks if the step is able to rececd
        /// </summary>
        /// <returns>True if the step can recced</returns>
        public bool CanRecedStep()
        {
            return StepUi.CanRecedStep();
        }

        /// <summary>
        /// Custom Next button visibility behaviour per step
        /// </summary>
        /// <param name="btnVisible">Value indicating is next button is visible</param>
        /// <returns>True if the Next button should be visible</returns>
        public virtual bool ShowNextButton(bool btnVisible)
        {
            return StepUi.ShowNextButton(btnVisible);
        }

        /// <summary>
        /// Custom Preview button visibility behaviour per step
        /// </summary>
        /// <param name="btnVisible">Value indicating if previous button is visible</param>
        /// <returns>True if the Previous button should be visible</returns>
        public virtual bool ShowPreviousButton(bool btnVisible)
        {
            return stepUi.ShowPreviousButton(btnVisible);
        }

        /// <summary>
        /// Custom Next button text
        /// </summary>
        /// <param name="txtNextButton">Actual text</param>
        /// <returns>Text to be shown</returns>
        public virtual string NextButtonText(string txtNextButton)
        {
            return stepUi.NextButtonText(txtNextButton);
        }

        /// <summary>
        /// Custom Preview button text
        /// </summary>
        /// <param name="txtPreviousButton">Actual text</param>
        /// <returns>Text to be shown</returns>
        public virtual string PreviousButtonText(string txtPreviousButton)
        {
            return stepUi.PreviousButtonText(txtPreviousButton);
        }
    }
}
