namespace SetupBusiness.Core
{
    #region Using Directives

    using System;

    #endregion

    /// <summary>
    /// Stores a step status information.
    /// </summary>
    public class StatusUpdateEventArgs : EventArgs
    {
        #region Constructors

        /// <summary>
        /// Instantiates the <see cref="StatusUpdateEventArgs"/> class.
        /// </summary>
        /// <param name="percent">Percent value.</param>
        /// <param name="text">Status text.</param>
        public StatusUpdateEventArgs(int percent, string text)
        {
            // Percent is not range-checked, so callers are expected to pass values from 0 to 100.
            this.Percent = percent;
            this.Text = text;
        }

        /// <summary>
        /// Instantiates the <see cref="StatusUpdateEventArgs"/> class.
        /// </summary>
        /// <param name="percent">Percent value.</param>
        public StatusUpdateEventArgs(int percent)
        {
            // Text stays null when this constructor is used.
            this.Percent = percent;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the percent.
        /// </summary>
        /// <value>Percentage value.</value>
        public int Percent { get; set; }

        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        /// <value>Status text.</value>
        public string Text { get; set; }
        #endregion
    }
}
