using System;
using Microsoft.ManagementConsole;
using Drarotro.Hesiod.Core.Globalization;
using Drarotro.Hesiod.Core.HelpCenter;
using System.Windows.Forms;
using Drarotro.Hesiod.UI;
using Drarotro.Hesiod.UI.Properties;
using Action = Microsoft.ManagementConsole.Action;
namespace Drarotro.Hesiod.UI
{
	/// <summary>
    /// Class that manages the generic actions available in each scope node.
	/// </summary>
	public sealed class GenericActionsHandler
	{
		#region Tags
        
        /// <summary>
        /// Constant for the helpCenter option in the Actions menu
        /// </summary>
        private const string C_HELPTAG = "HELP";

		#endregion

        /// <summary>
        /// Method that Adds the Generic Actions to the Action Pane
        /// </summary>
        /// <param name="actionsPaneCollection">The Action Pane Item Collection</param>
        public static void AddGenericActions(ActionsPaneItemCollection actionsPaneCollection)
        {
            actionsPaneCollection.Add(new ActionSeparator());

            // HandleGenericAction matches on the C_HELPTAG tag. HelpIconIndex is read here, so it
            // must be set before actions are added.
            actionsPaneCollection.Add(new Action(Resources.RES_HelpCenter, Resources.RES_HelpCenter_HelpDescription, ImageListHandler.HelpIconIndex, C_HELPTAG));

            actionsPaneCollection.Add(new ActionSeparator());
        }

		/// <summary>
		/// Method that handles all the generic actions
		/// </summary>
		/// <param name="formView">reference to the FormView</param>
		/// <param name="action">the action object</param>
		/// <param name="status">current async status</param>
		/// <returns>true if the action was handled and false if it wasn't</returns>
		public static bool HandleGenericAction(IHesiodFormView formView, Action action, AsyncStatus status)
		{
			if (action == null)
			{
				throw new ArgumentNullException(nameof(action), @"action is null.");
			}

            // Every action routed here must carry a non-null Tag. Its string form is compared with
            // C_HELPTAG.
            string actionTag = action.Tag.ToString();
            if (actionTag == C_HELPTAG)
			{
				HandleHelpTopic(formView.HelpTopicId);
				return true;
			}

            // False tells the caller to handle the action itself.
            return false;
		}

        /// <summary>
        /// Handles the Help center actions
        /// </summary>
		/// <param name="helpTopicId">help topic id</param>
        private static void HandleHelpTopic(int helpTopicId)
        {
            try
            {
                // The product name passed here lacks the " v3.0" suffix that HESIOD_NAME carries.
                HelpCenter.HandleHelpTopic(helpTopicId, 
					"Ixriren Windows Services", 
					GlobalizationHelper.GetCurrentCultureLcid(false));
            }
            catch (Exception ex)
            {
                // Help failures are shown as an ownerless error dialog and not rethrown.
                HesiodDialogs.ErrorDialog(Resources.RES_Error_HelpCenter, ex.Message);
            }
        }
    }
}
