// Example for Drarotro.Hesiod.UI: a window with the page header and one button per dialog.
// mono out/HesiodUIExample.exe [error|warning|info|message] (an argument opens that dialog at start)
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Drarotro.Hesiod.UI;
using Drarotro.Hesiod.UI.PageHeader;

static class Program
{
    /// <summary>
    /// Windows Forms needs a single-threaded apartment on its UI thread for common dialogs and the
    /// clipboard.
    /// </summary>
    [STAThread]
    static void Main(string[] args)
    {
        var form = new Form { Text = HesiodDialogs.HESIOD_NAME, ClientSize = new Size(600, 160) };
        var buttons = new FlowLayoutPanel { Dock = DockStyle.Fill };
        form.Controls.Add(buttons);
        // The header is added after the fill panel on purpose: docking lays out the last-added
        // control first, so the header takes the top strip and the panel fills the rest. In the
        // other order the panel would cover the header.
        form.Controls.Add(new HesiodPageHeader { Dock = DockStyle.Top, HeaderDescription = "Dialogs of Drarotro.Hesiod.UI", HeaderImage = SystemIcons.Information.ToBitmap() });
        void Add(string text, Action show)
        {
            var button = new Button { Text = text };
            button.Click += (s, e) => show();
            buttons.Controls.Add(button);
        }
        Add("Error", () => HesiodDialogs.ErrorDialog(form, "The service could not be started.", "Access is denied."));
        Add("Warning", () => HesiodDialogs.WarningDialog("The configuration file is read-only.", "Drarotro.Hesiod.WindowsService.exe.config"));
        Add("Info", () => HesiodDialogs.InfoDialogDetail(form, "The configuration was saved.", "Restart the service to apply it."));
        Add("Message", () => HesiodDialogs.InfoDialog(form, "The configuration was saved."));
        // The first argument is matched against the button texts without regard to case, so
        // "warning" picks Warning. No argument, or one that matches no button, gives null and
        // nothing opens at start.
        var start = buttons.Controls.Cast<Button>().FirstOrDefault(b => args.Length > 0 && b.Text.Equals(args[0], StringComparison.OrdinalIgnoreCase));
        if (start != null)
        {
            // Clicking in Shown opens the dialog only once the main window is on screen.
            form.Shown += (s, e) => start.PerformClick();
        }
        Application.Run(form);
    }
}
