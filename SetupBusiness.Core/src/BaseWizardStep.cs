using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml.Linq;

namespace SetupBusiness.Core
{
    // BaseWizardStep must be a .NET 2.0 User Control as the Wizard Design fails with non user control.
    [TypeDescriptionProvider(typeof(AbstractControlDescriptionProvider<BaseWizardStep, UserControl>))]
    public abstract class BaseWizardStep : FadeControl, IWizardStep
    {
        /// <summary>
        /// Event raises when a step can move forward without the user needs to press the next button 
        /// </summary>
        public event EventHandler CanProceed;

        /// <summary>
        /// Event raises when the window of the main user interface needs to be brouht to the front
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
        /// Raises the UpdateUI event
        /// </summary>
        /// <param name="e">EventArgs of the UpdateUI to Raise</param>
        protected void RaiseUpdateUIEvent(EventArgs e)
        {
            // Events are null while nobody subscribes, so the check makes raising a no-op instead
            // of a NullReferenceException.
            if (UpdateUI != null)
            {
                UpdateUI(this, e);
            }
        }

        /// <summary>
        /// Raises the CanProceed event
        /// </summary>
        /// <param name="e">EventArgs of the CanProceed to Raise</param>
        protected void RaiseCanProceedEvent(EventArgs e)
        {
            // Lets a step move the wizard on by itself; with no subscriber nothing advances and
            // the user must press Next.
            if (CanProceed != null)
            {
                CanProceed(this, e);
            }
        }

        /// <summary>
        /// Raises the ShowStep event
        /// </summary>
        /// <param name="e">EventArgs of the ShowStep to Raise</param>
        protected void RaiseShowStepEvent(EventArgs e)
        {
            // Same null guard as the other raisers; without a subscriber the request to show the
            // step is dropped silently.
            if (ShowStep != null)
            {
                ShowStep(this, e);
            }
        }

        /// <summary>
        /// Raises the BringWindowToFront event
        /// </summary>
        /// <param name="e">EventArgs of the BringWindowToFront to Raise</param>
        protected void RaiseBringWindowToFrontEvent(EventArgs e)
        {
            // Only the host can act on this, so without a subscriber the window stays where it is.
            if (BringWindowToFront != null)
            {
                BringWindowToFront(this, e);
            }
        }

        /// <summary>
        /// Indicates if the step implements the unassisted scenario.
        /// </summary>
        /// <returns>True if the step is implements the unassisted scenario.</returns>
        public virtual bool Unattended
        {
            // Defaults to false so a step supports the unattended scenario only when a derived
            // class overrides this to return true.
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets or sets the step's ModulesConfig
        /// </summary>
        public virtual XElement ModulesConfig { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the step is on update mode or not
        /// </summary>
        public virtual bool UpdateMode { get; set; }

        /// <summary>
        /// Gets or sets the step's StepsConfig
        /// </summary>
        public virtual StepsConfig StepsConfig { get; set; }

        /// <summary>
        /// Gets or sets the step's DeploymentCenterManager
        /// </summary>
        public virtual DeploymentCenterManager DCManager { get; set; }

        /// <summary>
        /// Gets or sets the step's DeploymentCenterClientManager
        /// </summary>
        public virtual DeploymentCenterClientManager DccManager { get; set; }

        /// <summary>
        /// Gets or sets the step's Logger
        /// </summary>
        public virtual Logger Log { get; set; }

        /// <summary>
        /// Gets or sets the step's DynamicResourcesConfig
        /// </summary>
        public virtual DynamicResourcesConfig DynamicResourcesConfig { get; set; }

        /// <summary>
        /// Gets or sets the step's BrandingConfig
        /// </summary>
        public virtual BrandingConfig BrandingConfig { get; set; }

        /// <summary>
        /// Gets or sets a dictionary with the stepConfigurations
        /// </summary>
        public virtual Dictionary<string, object> StepConfigurations { get; set; }

        /// <summary>
        /// Gets or sets the current product operations
        /// </summary>
        public virtual IProductOperations ProductOperations { get; set; }

        /// <summary>
        /// Determines if the step can be entered
        /// </summary>
        /// <returns>True if the step can be entered</returns>
        public virtual bool CanEnterStep()
        {
            // Default lets every step be entered; derived steps override this to block entry.
            return true;
        }

        /// <summary>
        /// Determines if the step can be exited
        /// </summary>
        /// <param name="forward">Whether we are going forward or backwards</param>
        /// <returns>True if the step can be exited</returns>
        public virtual bool CanExitStep(bool forward)
        {
            // The forward flag lets a step allow going back while still blocking going forward, or
            // the reverse; the default allows both directions.
            return true;
        }

        /// <summary>
        /// Method to implement in the derived classes
        /// </summary>
        /// <returns></returns>
        public abstract bool CanRecedStep();

        /// <summary>
        /// Method to implement in the derived classes
        /// </summary>
        /// <returns></returns>
        public abstract void EnterStep();

        /// <summary>
        /// Method to implement in the derived classes
        /// </summary>
        /// <returns></returns>
        public abstract void ExitStep();

        /// <summary>
        /// Method to implement in the derived classes
        /// </summary>
        /// <returns></returns>
        public abstract bool IsStepNeeded();

        /// <summary>
        /// Custom Next button visibility behaviour per step
        /// </summary>
        /// <param name="btnVisible">Value indicating is next button is visible</param>
        /// <returns>True if the Next button should be visible</returns>
        public virtual bool ShowNextButton(bool btnVisible)
        {
            // The wizard passes in its own proposed visibility and this default returns it
            // unchanged; a step overrides this only to force the button shown or hidden.
            return btnVisible;
        }

        /// <summary>
        /// Custom Preview button visibility behaviour per step
        /// </summary>
        /// <param name="btnVisible">Value indicating if previous button is visible</param>
        /// <returns>True if the Previous button should be visible</returns>
        public virtual bool ShowPreviousButton(bool btnVisible)
        {
            // Same pass-through as ShowNextButton, for the Previous button.
            return btnVisible;
        }

        /// <summary>
        /// Custom Next button text
        /// </summary>
        /// <param name="txtNextButton">Actual text</param>
        /// <returns>Text to be shown</returns>
        public virtual string NextButtonText(string txtNextButton)
        {
            // Returning the argument keeps the caller's text; overriding lets a single step
            // relabel Next without affecting the others.
            return txtNextButton;
        }

        /// <summary>
        /// Custom Preview button text
        /// </summary>
        /// <param name="txtPreviousButton">Actual text</param>
        /// <returns>Text to be shown</returns>
        public virtual string PreviousButtonText(string txtPreviousButton)
        {
            // Pass-through like NextButtonText, for the Previous button.
            return txtPreviousButton;
        }
    }
}
