using System;
using System.Windows.Forms;
using Drarotro.Hesiod.UI.CommonDialogs;
using Drarotro.Hesiod.UI.Properties;
using Microsoft.ManagementConsole;
using Microsoft.ManagementConsole.Advanced;
using Drarotro.Hesiod.Core;

namespace Drarotro.Hesiod.UI
{
	/// <summary>
    /// Ixriren Windows Services v3.0 Class that manages displaying of a dialog box containing a simple message and an icon
	/// </summary>
	public sealed class HesiodDialogs
	{
        /// <summary>
        /// Ixriren Windows Services v3.0 text
        /// </summary>
        public const string HESIOD_NAME = "Ixriren Windows Services v3.0";

		/// <summary>
		/// Shows a modal dialog box displaying a simple message
		/// </summary>
        /// <param name="owner">parent window</param>
		/// <param name="message">text of the message</param>
		/// <param name="icon">icon of the message</param>
		public static void ShowMessage(IWin32Window owner, string message, MessageBoxIcon icon)
		{
			// The caption is always HESIOD_NAME. With a single OK button there is no choice to
			// report, so the result is dropped.
			MessageBox.Show(owner, message, HESIOD_NAME, MessageBoxButtons.OK, icon);
		}

		/// <summary>
		/// Shows a modal message box that contains text, and a Yes and No button, a question label and a default button 2
		/// </summary>
        /// <param name="owner">parent window</param>
		/// <param name="message">text of the message</param>
		/// <returns>
		/// Returns <see cref="DialogResult"/>. 
		/// </returns>
		public static DialogResult ShowYesNoQuestion(IWin32Window owner, string message)
		{
			// Button2 is the default, so pressing Enter answers No. Callers must compare against
			// DialogResult.Yes rather than test for No.
			return MessageBox.Show(owner, message, HESIOD_NAME, MessageBoxButtons.YesNo,
				MessageBoxIcon.Question,MessageBoxDefaultButton.Button2);
		}

		/// <summary>
		/// Shows a modal dialog box - with content that's using the MMC-style message box - possibly containing text and buttons,
		/// and returns the dialog's result.
		/// </summary>
		/// <param name="snapInBase">NamespaceSnapInBase object whose console shows the message box</param>
		/// <param name="message">text of the message</param>
		/// <remarks>
		/// This method provides the same functionality as the 
		/// <see cref="O:Microsoft.ManagementConsole.Console.ShowDialog"/> method, except that it shows a MMC specific message box.
		/// </remarks>
		/// <returns>
		/// Returns <see cref="DialogResult"/>. 
		/// </returns>
		public static DialogResult ShowYesNoQuestion(NamespaceSnapInBase snapInBase, string message)
		{
			// This overload goes through the MMC console instead of a WinForms owner window.
			// snapInBase and its Console must be non-null.
			var messageBoxParameters = new MessageBoxParameters();
			messageBoxParameters.Caption = HESIOD_NAME;
			messageBoxParameters.Text = message;
			messageBoxParameters.Buttons = MessageBoxButtons.YesNo;
			messageBoxParameters.Icon = MessageBoxIcon.Question;
			messageBoxParameters.DefaultButton = MessageBoxDefaultButton.Button2;
			return snapInBase.Console.ShowDialog(messageBoxParameters);
		}

		/// <summary>
        /// Shows an Error Dialog
		/// </summary>
		public static void ErrorDialog(string errorTitle, string errorMessage)
        {
            // Without an owner, ShowDialog makes the currently active window the owner.
            using (var dlg = new ErrorDialog(errorTitle, errorMessage))
            {
                dlg.ShowDialog();
            }
        }

		/// <summary>
        /// Shows a Warning Dialog
		/// </summary>
		public static void WarningDialog(string errorTitle, string errorMessage)
		{
			using (var dlg = new WarningDialog(errorTitle, errorMessage))
			{
				dlg.ShowDialog();
			}
		}

		/// <summary>
		/// Shows an Info Dialog, with details by default
		/// </summary>
		public static void InfoDialogDetail(string errorTitle, string errorMessage)
		{
		    // CenterScreen is set because there is no owner to centre on.
		    using (var infoDialogDetail = new InfoDialogDetail(errorTitle, errorMessage) {StartPosition = FormStartPosition.CenterScreen})
		    {
		        infoDialogDetail.ShowDialog();
		    }
		}

		/// <summary>
		/// Shows an Info Dialog, with details by default
		/// </summary>
		public static void InfoDialogDetail(IWin32Window owner, string errorTitle, string errorMessage)
		{
			// CenterScreen applies here too, so the dialog is centred on the screen, not on the
			// owner.
			using (var infoDialogDetail = new InfoDialogDetail(errorTitle, errorMessage) { StartPosition = FormStartPosition.CenterScreen })
			{
				infoDialogDetail.ShowDialog(owner);
			}
		}

		/// <summary>
		/// Shows a modal error dialog box owned by the given window.
		/// </summary>
        /// <param name="owner">parent window</param>
        /// <param name="errorTitle">title of the message</param>
        /// <param name="errorMessage">text of the message</param>
        public static void ErrorDialog(IWin32Window owner, string errorTitle, string errorMessage)
        {
            using (var dlg = new ErrorDialog(errorTitle, errorMessage))
            {
                dlg.ShowDialog(owner);
            }
        }

		/// <summary>
		/// Shows a modal error dialog box through the given property sheet.
		/// </summary>
		/// <param name="ParentSheet">Parent PropertySheet object</param>
        /// <param name="errorTitle">title of the message</param>
        /// <param name="errorMessage">text of the message</param>
        public static void ErrorDialog(PropertySheet ParentSheet, string errorTitle, string errorMessage)
        {
            using (var dlg = new ErrorDialog(errorTitle, errorMessage))
            {
                // The dialog is shown through the property sheet, so the sheet stays modal-blocked
                // while it is open.
                ParentSheet.ShowDialog(dlg);
            }
        }

		/// <summary>
		/// Shows a modal error dialog box through the MMC console.
		/// </summary>
		/// <param name="snapInBase">NamespaceSnapInBase object whose console shows the dialog</param>
        /// <param name="errorTitle">title of the message</param>
        /// <param name="errorMessage">text of the message</param>
        /// <remarks>
		/// This method uses the 
		/// <see cref="O:Microsoft.ManagementConsole.Console.ShowDialog"/> method to show the dialog.
		/// </remarks>
		public static void ErrorDialog(NamespaceSnapInBase snapInBase, string errorTitle, string errorMessage)
        {
            using (var dlg = new ErrorDialog(errorTitle, errorMessage))
            {
                snapInBase.Console.ShowDialog(dlg);
            }
        }

		/// <summary>
        /// Shows an Information Dialog
		/// </summary>
        public static void InfoDialog(IWin32Window owner, string message)
        {
			ShowMessage(owner,message,MessageBoxIcon.Information);
        }

		/// <summary>
		/// Shows an Information Dialog
		/// </summary>
		public static void InfoDialog(PropertySheet ParentSheet, string message)
		{
			var messageBoxParameters = new MessageBoxParameters();
			messageBoxParameters.Caption = HESIOD_NAME;
			messageBoxParameters.Text = message;
			messageBoxParameters.Icon = MessageBoxIcon.Information;
			ParentSheet.ShowDialog(messageBoxParameters);
		}

		/// <summary>
		/// Shows an Information Dialog
		/// </summary>
		public static void InfoDialog(NamespaceSnapInBase snapInBase, string message)
		{
			var messageBoxParameters = new MessageBoxParameters();
			messageBoxParameters.Caption = HESIOD_NAME;
			messageBoxParameters.Text = message;
			messageBoxParameters.Icon = MessageBoxIcon.Information;
			snapInBase.Console.ShowDialog(messageBoxParameters);
		}

		/// <summary>
		/// Offers a restart when the service is active and a start when it is not. Answering No
		/// leaves the service as it is.
		/// </summary>
		public static void AfterConfigurationChanges(NamespaceSnapInBase snapInBase)
		{
		    string message;
		    bool restart;
            // The state is read once, before the question. A change while the box is open is not
            // seen, and the earlier choice still runs.
            bool isServiceActive = HesiodServiceController.IsServiceActive(GlobalSettingsInfo.SERVICENAME);
		    if (isServiceActive)
		    {
		        restart = true;
                message =  Resources.RES_Question_RestartService;  
		    }
		    else
		    {
		        restart = false;
                message = Resources.RES_Question_StartService;
            }

			// Start or restart service
            if (ShowYesNoQuestion(snapInBase, message) == DialogResult.Yes)
			{
                if (restart)
                {
                    // A restart gets a larger timeout (30000) than a start (20000).
                    HesiodServiceController.RestartService(GlobalSettingsInfo.SERVICENAME, 30000);    
                }
                else
                {
                    HesiodServiceController.StartService(GlobalSettingsInfo.SERVICENAME, 20000);
                }
			}
		}

	}    


}
