// Stand-in for Microsoft.ManagementConsole (the MMC 3.0 snap-in host that loads Drarotro.Hesiod.UI):
// only the members that library calls; the console's dialogs are shown with Windows Forms.
using System.Collections.ObjectModel;
using System.Windows.Forms;
using Microsoft.ManagementConsole.Advanced;

namespace Microsoft.ManagementConsole
{
    /// <summary>An item of the actions pane.</summary>
    public abstract class ActionsPaneItem { }

    /// <summary>A separator line in the actions pane.</summary>
    public sealed class ActionSeparator : ActionsPaneItem { }

    /// <summary>A command of the actions pane, told apart by its tag.</summary>
    public class Action : ActionsPaneItem
    {
        /// <summary>Creates an action.</summary>
        public Action(string displayName, string description, int imageIndex, object tag)
        {
            DisplayName = displayName;
            Description = description;
            ImageIndex = imageIndex;
            Tag = tag;
        }

        /// <summary>Text shown in the pane.</summary>
        public string DisplayName { get; set; }

        /// <summary>Text shown in the status bar.</summary>
        public string Description { get; set; }

        /// <summary>Index of the action's image.</summary>
        public int ImageIndex { get; set; }

        /// <summary>Caller's data identifying the action.</summary>
        public object Tag { get; set; }
    }

    /// <summary>The ordered items of an actions pane.</summary>
    public sealed class ActionsPaneItemCollection : Collection<ActionsPaneItem> { }

    /// <summary>Progress of an asynchronous action.</summary>
    public class AsyncStatus { }

    /// <summary>Base of a snap-in, giving access to its console.</summary>
    public abstract class NamespaceSnapInBase
    {
        /// <summary>The console hosting the snap-in.</summary>
        public Console Console { get; } = new Console();
    }

    /// <summary>A property sheet, which shows dialogs modal to itself.</summary>
    public sealed class PropertySheet
    {
        /// <summary>Shows a form modally.</summary>
        public DialogResult ShowDialog(Form form) => form.ShowDialog();

        /// <summary>Shows a message box.</summary>
        public DialogResult ShowDialog(MessageBoxParameters parameters) => parameters.Show();
    }
}

namespace Microsoft.ManagementConsole.Advanced
{
    /// <summary>Content of a console message box.</summary>
    public class MessageBoxParameters
    {
        /// <summary>Title.</summary>
        public string Caption { get; set; }

        /// <summary>Message.</summary>
        public string Text { get; set; }

        /// <summary>Buttons shown.</summary>
        public MessageBoxButtons Buttons { get; set; }

        /// <summary>Icon shown.</summary>
        public MessageBoxIcon Icon { get; set; }

        /// <summary>Button chosen by Enter.</summary>
        public MessageBoxDefaultButton DefaultButton { get; set; }

        internal DialogResult Show() => MessageBox.Show(Text, Caption, Buttons, Icon, DefaultButton);
    }

    /// <summary>The console that shows a snap-in's dialogs.</summary>
    public sealed class Console
    {
        /// <summary>Shows a message box.</summary>
        public DialogResult ShowDialog(MessageBoxParameters parameters) => parameters.Show();

        /// <summary>Shows a form modally.</summary>
        public DialogResult ShowDialog(Form form) => form.ShowDialog();
    }
}
