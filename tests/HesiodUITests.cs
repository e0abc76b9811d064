/*
 * Exercises the UI helper library through its public entry points. ShowAndClose runs code that
 * opens modal dialogs and closes them from a WinForms timer, recording each dialog's height and
 * control texts so the tests can check what was shown. Date clamping is checked against fixed
 * bounds. The generic actions handler is checked both for the help entry it adds to an actions
 * pane and for routing a help action to the help center. The "Registry" collection makes xUnit run
 * these tests one after another with the other classes in that collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Drarotro.Hesiod.Core.HelpCenter;
using Drarotro.Hesiod.UI;
using Drarotro.Hesiod.UI.Utils;
using Microsoft.ManagementConsole;
using Xunit;
using MmcAction = Microsoft.ManagementConsole.Action;

namespace SetupBusiness.Tests
{
    [Collection("Registry")]
    public class HesiodUITests
    {
        /// <summary>
        /// The fixed topic id 4711 is what HelpActionOpensTopicThroughHelpCenter expects to see as
        /// the file name 4711.htm.
        /// </summary>
        class View : IHesiodFormView { public int HelpTopicId => 4711; }

        // Runs show, closing each dialog of 006 it opens from a timer (other tests' windows stay); returns "height:texts" of each form.
        static string ShowAndClose(System.Action show)
        {
            // One entry per closed form, in the order the ticks find them.
            var seen = new List<string>();
            // A WinForms timer ticks on the UI thread, so it still fires while the modal dialog's
            // own message loop runs inside show(); disposing it stops later ticks.
            using (var timer = new Timer { Interval = 300 })
            {
                timer.Tick += (s, e) =>
                {
                    // ToList takes a snapshot because closing a form removes it from OpenForms
                    // while the loop runs.
                    foreach (var f in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Namespace == typeof(Drarotro.Hesiod.UI.CommonDialogs.WarningDialog).Namespace).ToList())
                    {
                        // A dialog 308 pixels high holding "Done" and "Trace" would give
                        // "308:Done|Trace", with texts in the order of the form's Controls
                        // collection.
                        seen.Add(f.Height + ":" + string.Join("|", f.Controls.Cast<Control>().Select(c => c.Text)));
                        f.Close();
                    }
                };
                timer.Start();
                // Blocks until the dialog is closed by a tick, so seen is complete when this
                // returns.
                show();
            }
            return string.Join("\n", seen);
        }

        [Fact]
        public void DialogsOpenAndClose()
        {
            Assert.Contains("Failed|Trace", ShowAndClose(() => HesiodDialogs.ErrorDialog("Failed", "Trace")));
            Assert.Contains("Careful", ShowAndClose(() => HesiodDialogs.WarningDialog("Careful", "Trace")));
            // The detail info dialog is identified by its height, which is the prefix of its
            // entry.
            Assert.StartsWith("308:", ShowAndClose(() => HesiodDialogs.InfoDialogDetail("Done", "Trace")));
        }

        [Fact]
        public void DateValidationClamps()
        {
            // Each value is clamped into its range: days 1 to 31, months 1 to 12, years 1 to
            // 999999. For each range one input is below it, one inside and one above.
            Assert.Equal(new[] { 1, 15, 31, 1, 6, 12, 1, 2024, 999999 }, new[] {
                DateValidation.ValidateDay(0), DateValidation.ValidateDay(15), DateValidation.ValidateDay(40),
                DateValidation.ValidateMonth(-5), DateValidation.ValidateMonth(6), DateValidation.ValidateMonth(13),
                DateValidation.ValidateYear(0), DateValidation.ValidateYear(2024), DateValidation.ValidateYear(1000000) });
        }

        [Fact]
        public void GenericActionsAddHelpBetweenSeparators()
        {
            var items = new ActionsPaneItemCollection();
            GenericActionsHandler.AddGenericActions(items);
            // Exactly three items: the help action sits between two separators.
            Assert.Equal(3, items.Count);
            Assert.IsType<ActionSeparator>(items[0]);
            Assert.Equal("HELP", ((MmcAction)items[1]).Tag);
            Assert.IsType<ActionSeparator>(items[2]);
        }

        [Fact]
        public void HelpActionOpensTopicThroughHelpCenter()
        {
            bool handled = false;
            // No topic file beside the tests: the help center's error comes back in 006's error dialog.
            var shown = ShowAndClose(() => handled = GenericActionsHandler.HandleGenericAction(new View(), new MmcAction("Help", "", 0, "HELP"), null));
            Assert.True(handled);
            // The topic path joins the help folder, the current culture's LCID and the topic id;
            // with LCID 1033 it ends in 1033 and then 4711.htm.
            Assert.Contains(Path.Combine("Ixriren Windows Services", System.Globalization.CultureInfo.CurrentCulture.LCID.ToString(), "4711.htm"), shown);
            // An action tagged anything but "HELP" is not handled and opens no dialog, so it needs
            // no ShowAndClose.
            Assert.False(GenericActionsHandler.HandleGenericAction(new View(), new MmcAction("Other", "", 0, "OTHER"), null));
        }
    }
}
