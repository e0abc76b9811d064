namespace SetupBusiness.Core
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Linq;

    /// <summary>
    /// Structure all methods to execute for each wizard step.
    /// </summary>
    public interface IWizardStep
    {
        /// <summary>
        /// Occurs when [can proceed].
        /// </summary>
        event EventHandler CanProceed;

        /// <summary>
        /// Occurs when [bring window to front].
        /// </summary>
        event EventHandler BringWindowToFront;

        /// <summary>
        /// Occurs when [show step].
        /// </summary>
        event EventHandler ShowStep;

        /// <summary>
        /// Occurs when [update UI].
        /// </summary>
        event EventHandler UpdateUI;

        /// <summary>
        /// Gets a value indicating whether SetupBusiness is running unnattended.
        /// </summary>
        /// <value><c>true</c> if unattended; otherwise, <c>false</c>.</value>
        bool Unattended { get; }

        /// <summary>
        /// Gets or sets a value indicating whether SetupBusiness is running in update mode or not.
        /// </summary>
        /// <value><c>true</c> if [update mode]; otherwise, <c>false</c>.</value>
        bool UpdateMode { get; set; }

        /// <summary>
        /// Gets or sets the steps config.
        /// </summary>
        /// <value>The steps config.</value>
        StepsConfig StepsConfig { get; set; }

        /// <summary>
        /// Gets or sets the modules config.
        /// </summary>
        /// <value>The modules config.</value>
        XElement ModulesConfig { get; set; }

        /// <summary>
        /// Gets or sets the dynamic resources configuration.
        /// </summary>
        /// <value>The dynamic resources configuration.</value>
        DynamicResourcesConfig DynamicResourcesConfig { get; set; }

        /// <summary>
        /// Gets or sets the branding config.
        /// </summary>
        /// <value>The branding config.</value>
        BrandingConfig BrandingConfig { get; set; }

        /// <summary>
        /// Gets or sets the deployment center manager.
        /// </summary>
        /// <value>The deployment center manager.</value>
        DeploymentCenterManager DCManager { get; set; }

        /// <summary>
        /// Gets or sets the deployment center manager.
        /// </summary>
        /// <value>The deployment center manager.</value>
        DeploymentCenterClientManager DccManager { get; set; }

        /// <summary>
        /// Gets or sets the log.
        /// </summary>
        /// <value>The log.</value>
        Logger Log { get; set; }

        /// <summary>
        /// Gets or sets the step configurations.
        /// </summary>
        /// <value>The step configurations.</value>
        Dictionary<string, object> StepConfigurations { get; set; }

        /// <summary>
        /// Gets or sets the product operations.
        /// </summary>
        /// <value>The product operations.</value>
        IProductOperations ProductOperations { get; set; }

        /// <summary>
        /// Can the wizard enter a specific step.
        /// </summary>
        /// <returns><c>true</c> if this instance [can enter step] the specified step; otherwise, <c>false</c></returns>
        bool CanEnterStep();

        /// <summary>
        /// Can the wizard go forward towards the next step.
        /// </summary>
        /// <param name="forward">If set to <c>true</c>
        /// , will identify that the wizard wants to proceed to the next step.</param>
        /// <returns><c>true</c> if this instance [can exit] the specified step; otherwise, <c>false</c></returns>
        bool CanExitStep(bool forward);

        /// <summary>
        /// Can the wizard go back towards the previous step.
        /// </summary>
        /// <returns><c>true</c> if this instance [can recedd step] the specified step; otherwise, <c>false</c></returns>
        bool CanRecedStep();

        /// <summary>
        /// Enters the specified step. Code is executed when the application is about to show this step.
        /// </summary>
        void EnterStep();

        /// <summary>
        /// Exits the specified step. Code is executed when the application has done everything necessary in this step.
        /// </summary>
        void ExitStep();

        /// <summary>
        /// Determines whether is a specific step is needed or not.
        /// </summary>
        /// <returns><c>true</c> if [is step needed] the specified step; otherwise, <c>false</c></returns>
        bool IsStepNeeded();

        /// <summary>
        /// Shows the next button.
        /// </summary>
        /// <param name="btnVisible">if set to <c>true</c>[BTN visible].</param>
        /// <returns>Returns a boolean</returns>
        bool ShowNextButton(bool btnVisible);

        /// <summary>
        /// Shows the Previous button.
        /// </summary>
        /// <param name="btnVisible">if set to <c>true</c>[BTN Visible].</param>
        /// <returns>Returns a boolean</returns>
        bool ShowPreviousButton(bool btnVisible);

        /// <summary>
        /// For the Next button.
        /// </summary>
        /// <param name="txtNextButton">The txt Next button.</param>
        /// <returns>Returns a string</returns>
        string NextButtonText(string txtNextButton);

        /// <summary>
        /// For the previous button.
        /// </summary>
        /// <param name="txtPreviousButton">The txt Previous button.</param>
        /// <returns>Returns a string</returns>
        string PreviousButtonText(string txtPreviousButton);
    }
}
