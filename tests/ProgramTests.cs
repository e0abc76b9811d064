/*
 * Drives the program's startup helper and its main window FrmMain under Windows Forms. It covers
 * unpacking resource archives from the start folder, the server install path from the welcome page
 * to the download page, and the Close button's confirmation. PerformClick blocks while a modal box
 * is open, so Close answers the box from a timer whose Tick runs inside the box's own message
 * loop. The Registry collection keeps these window tests from running alongside the other ones.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;
using SetupBusiness.Core;
using Xunit;
using Res = SetupBusiness.Properties.Resources;

namespace SetupBusiness.Tests
{
    /// <summary>The program's start and its window (FrmMain built from the settings file beside the program).</summary>
    [Collection("Registry")]
    public class ProgramTests
    {
        // Clicks Close, answering the confirmation (if one shows) from a timer; returns the box's caption or null.
        private static string Close(FrmMain form, DialogResult answer)
        {
            string caption = null;
            using (var timer = new Timer { Interval = 200 })
            {
                // The box is recognised as a modal form whose type is declared inside MessageBox.
                // Setting its DialogResult ends the modal loop with that answer.
                timer.Tick += (s, e) =>
                {
                    Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.GetType().DeclaringType == typeof(MessageBox));
                    if (box != null)
                    {
                        caption = box.Text;
                        box.DialogResult = answer;
                    }
                };
                timer.Start();
                // PerformClick returns only after any confirmation has been answered, so the timer
                // is disposed only once the box is gone.
                Ui.Find<Button>(form, "CmdClose").PerformClick();
            }

            // A null result means no box appeared during the click.
            return caption;
        }

        [Fact]
        public void UnpackResourcesExtractsTheArchivesOfTheStartFolderAndSkipsMissingOnes()
        {
            // A random language code keeps both the archive and the extracted folder unique. The
            // archive goes into the start folder, where UnpackResources looks for res_<lang>.zip.
            string lang = "t" + Guid.NewGuid().ToString("N").Substring(0, 8), zip = Path.Combine(Application.StartupPath, $"res_{lang}.zip");
            using (var stream = new ZipOutputStream(File.Create(zip)))
            {
                stream.PutNextEntry(new ZipEntry(lang + "/strings.txt"));
                stream.Write(Encoding.ASCII.GetBytes("hello"), 0, 5);
            }

            try
            {
                Program.UnpackResources(lang);
                // This language has no archive, so the call must return quietly and create no
                // folder.
                Program.UnpackResources(lang + "x");
                // The module initializer sets the program path inside the bin folder, which makes
                // the bin folder the start folder and the place where extraction lands.
                Assert.Equal("hello", File.ReadAllText(Path.Combine(TestEnvironment.BinFolder, lang, "strings.txt")));
                Assert.False(Directory.Exists(Path.Combine(TestEnvironment.BinFolder, lang + "x")));
            }
            finally
            {
                File.Delete(zip);
                Directory.Delete(Path.Combine(TestEnvironment.BinFolder, lang), true);
            }
        }

        [Fact]
        public void WindowShowsTheServerInstallStepsAsTheSettingsChainThem()
        {
            using (var dc = new StandIn())
            using (var form = new FrmMain())
            {
                form.Show();
                Control panel = Ui.Find<Panel>(form, "pnlCurrentStep");
                Button next = Ui.Find<Button>(form, "CmdNext"), back = Ui.Find<Button>(form, "CmdBack");
                // Exactly one step control sits in the panel at a time, and Single throws if a
                // page change leaves none or two.
                BaseWizardStep Current() => (BaseWizardStep)panel.Controls.Cast<Control>().Single();
                var welcome = Assert.IsType<CtlWelcome>(Current());
                Assert.Equal("SetupBusiness.Erp100Plugin.ProductOperations", welcome.ProductOperations.GetType().FullName);
                Control loading = Ui.Find<Control>(welcome, "lcircleLoading");
                // The welcome page runs its check in the background, so the test waits for the
                // spinner to hide and Back to be enabled.
                Ui.WaitFor(() => !loading.Visible && back.Enabled);

                // The user's folder, and the stand-in of this test as the deployment center.
                dc.Configure(welcome.ModulesConfig);
                welcome.ModulesConfig.SetAttributeValue("userInstallPath", dc.Install);
                Ui.Find<TextBox>(welcome, "txtPastaInstalacao").Text = dc.Install;

                // Back (Help) opens a side page, whose Back returns to the welcome page; it checks the connection again.
                back.PerformClick();
                Assert.IsType<CtlWelcomeHelp>(Current());
                // The help page shares the same ProductOperations object, and Next is hidden while
                // it shows.
                Assert.Same(welcome.ProductOperations, Current().ProductOperations);
                Assert.False(next.Visible);
                back.PerformClick();
                Assert.Same(welcome, Current());
                Ui.Find<CheckBox>(welcome, "chkAcceptTerms").Checked = true;
                // Accepting the terms starts the check again, and Next becomes enabled once it
                // ends.
                Ui.WaitFor(() => !loading.Visible && next.Enabled);

                // Next goes to the download page; a folder where APP's package goes keeps it there with its error.
                Directory.CreateDirectory(Path.Combine(dc.Downloaded("APP"), "app.bin"));
                next.PerformClick();
                var download = Assert.IsType<CtlDownload>(Current());
                Assert.Same(welcome.ProductOperations, download.ProductOperations);
                // Leaving the welcome page with no previous version chosen stores install type
                // "0".
                Assert.Equal("0", (string)welcome.ModulesConfig.Attribute("userInstallType"));
                Ui.WaitFor(() => Ui.Find<Label>(download, "lblDownloadNote").Text == Res.RES_DownloadFail);

                // Close asks there: No stays, Yes closes.
                Assert.Equal(Res.RES_Warning, Close(form, DialogResult.No));
                Assert.Same(download, Current());
                Assert.False(form.IsDisposed);
                Assert.Equal(Res.RES_Warning, Close(form, DialogResult.Yes));
                Assert.True(form.IsDisposed);
            }
        }

        [Fact]
        public void CloseOnTheWelcomePageClosesWithoutAsking()
        {
            var form = new FrmMain();
            form.Show();
            Control loading = Ui.Find<Control>(form, "lcircleLoading");
            Ui.WaitFor(() => !loading.Visible);
            // On the welcome page no box appears, so the helper returns null and the form closes
            // at once.
            Assert.Null(Close(form, DialogResult.No));
            Assert.True(form.IsDisposed);
        }
    }
}
