using System;
using System.Drawing;
using System.Windows.Forms;

namespace SetupBusiness.Core
{
    /// <summary> 
    /// NewProgressBar
    /// </summary>
    public class NewProgressBar : ProgressBar
    {
        /// <summary>
        /// Just custom construction.
        /// </summary>
        public NewProgressBar()
        {
            // With UserPaint the control calls the OnPaint and OnPaintBackground overrides below
            // instead of leaving drawing to the native control.
            SetStyle(ControlStyles.UserPaint, true);
        }

        /// <summary>
        /// Overrides the OnPaintBackground event.
        /// </summary>
        /// <param name="pevent">Event to be override</param>
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            // None... Helps control the flicker
        }

        /// <summary>
        /// Overrides the OnPaint event.
        /// </summary>
        /// <param name="e">Event to be override</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            SolidBrush brush = null;
            try
            {
                if (e == null)
                {
                    throw new ArgumentNullException("e");
                }
                // Everything is drawn to a bitmap first and copied in one call, which avoids
                // flicker.
                using (var offScreenImage = new Bitmap(Width, Height))
                {
                    using (var offScreenGraphics = Graphics.FromImage(offScreenImage))
                    {
                        var rect = new Rectangle(0, 0, Width, Height);
                        if (ProgressBarRenderer.IsSupported)
                        {
                            ProgressBarRenderer.DrawHorizontalBar(offScreenGraphics, rect);
                        }
                        // Shrinks each side by 2, so the filled bar sits inside the frame.
                        rect.Inflate(new Size(-2, -2)); // Deflate inner rect.
                        // Example: Width 200, Value 50, Maximum 100 gives an inner width of 196
                        // and a filled width of 98.
                        rect.Width = (int)(rect.Width * ((double)Value / Maximum));
                        if (rect.Width == 0)
                        {
                            rect.Width = 1; // Can't draw rec with width of 0.
                        }
                        brush = new SolidBrush(ForeColor);
                        offScreenGraphics.FillRectangle(brush, 2, 2, rect.Width, rect.Height);

                        // Now draw the whole thing to the window.
                        e.Graphics.DrawImage(offScreenImage, 0, 0);
                    }
                }
            }
            finally
            {
                // The finally block frees the brush even when drawing throws.
                if (brush != null)
                {
                    brush.Dispose();
                    brush = null;
                }
            }
        }
    }
}
