using System.Drawing;
using System.Windows.Forms;

namespace Drarotro.Hesiod.UI.CommonDialogs
{
	/// <summary>
	/// The warning dialog's layout with an error icon and title: a title, and the message in a
	/// details box that opens collapsed.
	/// </summary>
	public class ErrorDialog : WarningDialog
	{
		public ErrorDialog(string errorTitle, string errorMessage) : base(errorTitle, errorMessage)
		{
			this.Text = "Error";
			((PictureBox)this.Controls["errorPicture"]).Image = SystemIcons.Error.ToBitmap();
		}
	}
}
