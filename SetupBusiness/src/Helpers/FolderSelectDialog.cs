using System;
using System.Windows.Forms;

namespace SetupBusiness.Helpers
{
    /// <summary>
    /// Folder picker used by the welcome and SQL Server pages: InitialDirectory in, FileName out.
    /// </summary>
    public class FolderSelectDialog
    {
        /// <summary>
        /// Gets or sets the folder the dialog starts in.
        /// </summary>
        public string InitialDirectory { get; set; }

        /// <summary>
        /// Gets the chosen folder.
        /// </summary>
        public string FileName { get; private set; }

        /// <summary>
        /// Shows the dialog owned by the active window.
        /// </summary>
        /// <returns><c>true</c> when the user chose a folder.</returns>
        public bool ShowDialog()
        {
            using (var dialog = new FolderBrowserDialog { SelectedPath = InitialDirectory })
            {
                var owner = Form.ActiveForm;
                var result = owner == null ? dialog.ShowDialog() : dialog.ShowDialog(new WindowWrapper(owner.Handle));
                if (result != DialogResult.OK)
                {
                    return false;
                }

                FileName = dialog.SelectedPath;
                return true;
            }
        }
    }
}
