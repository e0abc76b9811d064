/*
 * Event data between a wizard step and its host: either navigation state (whether to proceed or
 * return and which buttons show) or a target Step with optional settings for the next step.
 */
namespace SetupBusiness.Core
{
    using System;
    using System.Collections.Generic;

    public class WizardStepEventArgs : EventArgs
    {
        /// <summary>
        /// CanReturn stays false with this overload, and Step and NextStepConfig stay null.
        /// </summary>
        public WizardStepEventArgs(bool canProceed, bool btnNextVisible, bool btnPreviousVisible)
        {
            this.CanProceed = canProceed;
            this.BtnNextVisible = btnNextVisible;
            this.BtnPreviousVisible = btnPreviousVisible;
        }

        public WizardStepEventArgs(bool canProceed, bool canReturn, bool btnNextVisible, bool btnPreviousVisible)
        {
            this.CanProceed = canProceed;
            this.CanReturn = canReturn;
            this.BtnNextVisible = btnNextVisible;
            this.BtnPreviousVisible = btnPreviousVisible;
        }

        /// <summary>
        /// All navigation flags stay false with the Step-based overloads.
        /// </summary>
        public WizardStepEventArgs(Step step)
        {
            this.Step = step;
        }

        public WizardStepEventArgs(Step step, Dictionary<string, object> nextStepConfig)
        {
            this.Step = step;
            this.NextStepConfig = nextStepConfig;
        }

        public bool CanProceed { get; set; }

        public bool BtnNextVisible { get; set; }

        public bool BtnPreviousVisible { get; set; }

        public bool CanReturn { get; set; }

        public Step Step { get; set; }

        public System.Collections.Generic.Dictionary<string, object> NextStepConfig { get; set; }
    }
}
