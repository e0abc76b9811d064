namespace SetupBusiness.Core
{
    using System.Windows.Forms;

    /// <summary>
    /// Base user control of the wizard steps: FrmMain shows a step with FadeIn and hides the step it
    /// leaves with FadeOut.
    /// </summary>
    public class FadeControl : UserControl
    {
        /// <summary>
        /// Shows the control and brings it to the front of its parent.
        /// </summary>
        public void FadeIn()
        {
            this.Visible = true;
            this.BringToFront();
        }

        /// <summary>
        /// Hides the control. Steps are reused, so it is disposed only when asked.
        /// </summary>
        /// <param name="dispose">if set to <c>true</c> the control is disposed once hidden.</param>
        public void FadeOut(bool dispose)
        {
            this.Visible = false;
            if (dispose)
            {
                this.Dispose();
            }
        }
    }
}
