/*
 * Drives wizard pages the way the main form joins them, against a local deployment center process.
 * StandIn builds a catalogue of two releases in a family name unique to the test, points the
 * server registry PATH value at a temporary folder, and starts the service; its Dispose undoes all
 * of this. Ui hosts a step's control in a shown form, enters the step, and pumps messages while
 * background work completes. Each PagesTests test enters steps of a WizardHarness and checks its
 * recorded UI states, its Proceeded count, its product attributes, the logs and the files left
 * behind. Dispose closes the host forms after each test.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Win32;
using SetupBusiness.Core;
using Xunit;
using Res = SetupBusiness.Properties.Resources;

namespace SetupBusiness.Tests
{
    /// <summary>
    /// The deployment center stand-in over a catalogue of one family unique to the test (APP "Alpha" and
    /// BET "Beta" 1.0.1, small packages), the deployment center folder (registry PATH) in a temp folder, and
    /// an install folder; registry keys and folders are removed when done.
    /// </summary>
    internal sealed class StandIn : IDisposable
    {
        /// <summary>
        /// The HKLM key whose PATH value names the deployment center folder; the tests write
        /// installed versions under its Applications subkey.
        /// </summary>
        internal const string Server = @"SOFTWARE\Ixriren\Cegid AutoUpdate";
        /// <summary>
        /// "H" plus seven upper-case hex digits, unique per instance, so registry subkeys and
        /// download folders of concurrent or leftover runs never collide.
        /// </summary>
        internal readonly string Family = "H" + Guid.NewGuid().ToString("N").Substring(0, 7).ToUpperInvariant(), Url;
        /// <summary>
        /// Three temporary folders, all deleted in Dispose.
        /// </summary>
        internal readonly string Catalogue = TestEnvironment.NewFolder(), DcFolder = TestEnvironment.NewFolder(), Install = TestEnvironment.NewFolder();
        private readonly Process server;
        /// <summary>
        /// The PATH value found before the test (null if there was none), restored in Dispose.
        /// </summary>
        private readonly object oldPath;

        internal StandIn()
        {
            Directory.CreateDirectory(Path.Combine(Catalogue, "packages"));
            File.WriteAllText(Path.Combine(Catalogue, "packages", "app.bin"), "alpha package");
            File.WriteAllText(Path.Combine(Catalogue, "packages", "bet.bin"), "beta package");
            // Builds one release element. Release("APP", "Alpha") gives ReleaseID
            // "{Family}-APP-1.0.1" with Package "app.bin" and the command line /bin/true, which
            // exits successfully without doing anything.
            string Release(string app, string name) => $"<Release ReleaseID='{Family}-{app}-1.0.1' Family='{Family}' Line='LE' Application='{app}' Version='1.0.1' FullName='{name}' "
                + $"InstallOrder='1' UpdateType='Update' ReleaseTypeID='1' SetupType='Local' Package='{app.ToLowerInvariant()}.bin'><CommandLine>/bin/true</CommandLine></Release>";
            File.WriteAllText(Path.Combine(Catalogue, "releases.xml"), "<Releases>" + Release("APP", "Alpha") + Release("BET", "Beta") + "</Releases>");
            // CreateSubKey opens the key if it exists and creates it otherwise.
            using (var key = Registry.LocalMachine.CreateSubKey(Server))
            {
                oldPath = key.GetValue("PATH");
                key.SetValue("PATH", DcFolder);
            }

            server = TestEnvironment.StartDeploymentCenter(Catalogue, out int port);
            // The service address is built from the port the process chose; Configure derives the
            // latest setup URL from it.
            Url = $"http://127.0.0.1:{port}/DeploymentCenter/Service.svc";
        }

        /// <summary>Points the product settings at the stand-in and at this test's family, with APP and BET.</summary>
        internal void Configure(XElement products)
        {
            products.SetAttributeValue("deploymentCenterService", Url);
            products.SetAttributeValue("deploymentCenterService_Debug", Url);
            products.SetAttributeValue("latestSetupUrl", Url.Replace("DeploymentCenter/Service.svc", "setup/SetupBusinessSetup.exe"));
            XElement product = products.Element("product");
            product.SetAttributeValue("family", Family);
            // ReplaceNodes drops whatever the first product held, leaving exactly the APP and BET
            // modules.
            product.ReplaceNodes(new XElement("module", new XAttribute("name", "APP")), new XElement("module", new XAttribute("name", "BET")));
        }

        /// <summary>The folder a release is downloaded to.</summary>
        internal string Downloaded(string app) => Path.Combine(Install, "Downloads", Family, "LE", app, "1.0.1");

        public void Dispose()
        {
            // Kill only while it runs; WaitForExit then covers both the killed and the
            // already-exited case.
            if (!server.HasExited)
            {
                server.Kill();
            }

            server.WaitForExit();
            using (var key = Registry.LocalMachine.CreateSubKey(Server))
            {
                // Puts back the earlier value, or removes the one this instance added; false keeps
                // a missing value from throwing.
                if (oldPath == null) { key.DeleteValue("PATH", false); } else { key.SetValue("PATH", oldPath); }
                // The family's subkeys are removed under both the server and the client keys,
                // ignoring ones never created.
                key.DeleteSubKeyTree(@"Applications\" + Family, false);
            }

            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Ixriren\Cegid AutoUpdateClient\Applications\" + Family, false);
            foreach (string folder in new[] { Catalogue, DcFolder, Install })
            {
                Directory.Delete(folder, true);
            }

            // The steps write these logs beside the program; they are deleted so that the next
            // test starts without them.
            foreach (string log in new[] { "Installation.Log", "InstallationEvents.Log" })
            {
                File.Delete(Path.Combine(TestEnvironment.BinFolder, log));
            }
        }
    }

    /// <summary>Showing steps as FrmMain does and waiting for their background work.</summary>
    internal static class Ui
    {
        /// <summary>
        /// Every form Enter opened, guarded by a lock.
        /// </summary>
        private static readonly List<Form> Hosts = new List<Form>();

        /// <summary>Pumps the test thread's messages until the condition holds (fails after 30 s).</summary>
        internal static void WaitFor(Func<bool> condition)
        {
            // DoEvents lets callbacks that background work posted through BeginInvoke run on this
            // thread. The assert throws out of the loop once 30 seconds have passed, and the 20 ms
            // sleep keeps the loop from spinning.
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed.TotalSeconds < 30, "timed out");
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        /// <summary>Hosts the step's control in a shown form (its BeginInvoke needs a handle), then enters it as FrmMain.ShowStep does.</summary>
        internal static Step Enter(WizardHarness wizard, string id, Dictionary<string, object> configurations = null)
        {
            Step step = wizard[id];
            // The form must be shown before entering so the control has a handle for BeginInvoke.
            var form = new Form();
            lock (Hosts) { Hosts.Add(form); }
            form.Controls.Add(step.StepUi);
            form.Show();
            Assert.True(step.CanEnterStep());
            // Configurations replace the step's dictionary before EnterStep so the step reads them
            // as it enters.
            if (configurations != null)
            {
                step.StepConfigurations = configurations;
            }

            step.EnterStep();
            return step;
        }

        /// <summary>Closes the forms <see cref="Enter"/> opened.</summary>
        internal static void CloseHosts()
        {
            lock (Hosts)
            {
                // Disposing a form also disposes its controls, so the step UIs hosted here go with
                // it.
                Hosts.ForEach(form => form.Dispose());
                Hosts.Clear();
            }
        }

        /// <summary>A control of the step (or form) by its designer name.</summary>
        internal static T Find<T>(Control parent, string name) where T : Control => (T)parent.Controls.Find(name, true).Single();
    }

    /// <summary>The pages of the server lists as FrmMain joins them, against the deployment center stand-in.</summary>
    [Collection("Registry")]
    public class PagesTests : IDisposable
    {
        public void Dispose() => Ui.CloseHosts();

        /// <summary>
        /// The extra configure runs last, so it can override the install type, install path and
        /// service settings set before it.
        /// </summary>
        private static WizardHarness Server(StandIn dc, Action<XElement> configure = null) => new WizardHarness(true, false, configure: p =>
        {
            dc.Configure(p);
            p.SetAttributeValue("userInstallType", 0);
            p.SetAttributeValue("userInstallPath", dc.Install);
            configure?.Invoke(p);
        });

        [Fact]
        public void DownloadFetchesAndChecksTheChosenProductsAndRetriesAfterAFailure()
        {
            using (var dc = new StandIn())
            {
                var wizard = Server(dc);
                // A folder where APP's package goes makes its download fail.
                string blocker = Directory.CreateDirectory(Path.Combine(dc.Downloaded("APP"), "app.bin")).FullName;
                // Beta is listed by its FullName, so only APP is downloaded.
                Step download = Ui.Enter(wizard, "download", new Dictionary<string, object> { { "AvoidProductsToDownload", new List<string> { "Beta" } } });
                // The failure shows as a state with Next usable and visible while Proceeded stays
                // 0.
                Ui.WaitFor(() => wizard.UiStates.Any(s => s.CanProceed && s.BtnNextVisible));
                Assert.Equal(Res.RES_DownloadFail, Ui.Find<Label>(download.StepUi, "lblDownloadNote").Text);
                Assert.Equal(0, wizard.Proceeded);

                // Next retries.
                Directory.Delete(blocker);
                // Next on the failed page returns false and starts a retry instead of leaving;
                // Proceeded reaches 1 once the retry succeeds.
                Assert.False(download.CanExitStep(true));
                Ui.WaitFor(() => wizard.Proceeded == 1);
                Assert.Equal("alpha package", File.ReadAllText(Path.Combine(dc.Downloaded("APP"), "app.bin")));
                // The release notes file is named after the ReleaseID.
                Assert.True(File.Exists(Path.Combine(dc.Downloaded("APP"), dc.Family + "-APP-1.0.1.notes.xml")));
                // The skipped product never gets a download folder.
                Assert.False(Directory.Exists(dc.Downloaded("BET")));
                Assert.Equal(25, Ui.Find<ProgressBar>(download.StepUi, "progBarMain").Value);
                // Downloading alone leaves the outcome attribute unset.
                Assert.Null(wizard.Products.Attribute("userInstallOutcome"));
            }
        }

        [Fact]
        public void DownloadShowsAFailedSearchOrPreparationAndNextRetries()
        {
            using (var dc = new StandIn())
            {
                // The search fails (the service answers an error), then a file where the downloads folder goes.
                string releases = Path.Combine(dc.Catalogue, "releases.xml"), downloads = Path.Combine(dc.Install, "Downloads");
                // With the catalogue moved away the service answers the search with an error.
                File.Move(releases, releases + ".off");
                var wizard = Server(dc);
                Step download = Ui.Enter(wizard, "download");
                int seen = 0;
                // The first mend restores the catalogue but puts a file where the Downloads folder
                // goes, so the next attempt fails at preparation. The second mend removes that
                // file so the third attempt succeeds.
                foreach (Action mend in new Action[] { () => { File.Move(releases + ".off", releases); File.WriteAllText(downloads, string.Empty); }, () => File.Delete(downloads) })
                {
                    // Skipping the first seen states makes each wait look only at states produced
                    // after the previous retry.
                    Ui.WaitFor(() => wizard.UiStates.Skip(seen).Any(s => s.CanProceed && s.BtnNextVisible));
                    Assert.Equal(Res.RES_DownloadFail, Ui.Find<Label>(download.StepUi, "lblDownloadNote").Text);
                    Assert.Equal(0, wizard.Proceeded);
                    mend();
                    seen = wizard.UiStates.Count;
                    Assert.False(download.CanExitStep(true));
                }

                Ui.WaitFor(() => wizard.Proceeded == 1);
                Assert.Equal("alpha package", File.ReadAllText(Path.Combine(dc.Downloaded("APP"), "app.bin")));
            }
        }

        [Fact]
        public void WelcomeUpdateGivesNextAfterItsChecksAlsoWhenTheSearchFails()
        {
            // Runs once with a working search and once with the catalogue deleted.
            foreach (bool fails in new[] { false, true })
            {
                using (var dc = new StandIn())
                {
                    // APP is older than the catalogue's; the terms are ticked while the checks run.
                    using (var key = Registry.LocalMachine.CreateSubKey($@"{StandIn.Server}\Applications\{dc.Family}\LE\APP"))
                    {
                        // Installed 1.0.0 is older than the catalogue's 1.0.1.
                        key.SetValue("VERSION", "1.0.0");
                    }

                    if (fails)
                    {
                        File.Delete(Path.Combine(dc.Catalogue, "releases.xml"));
                    }

                    var wizard = new WizardHarness(true, true, configure: dc.Configure);
                    Step welcome = Ui.Enter(wizard, "welcomeupdate");
                    Ui.Find<CheckBox>(welcome.StepUi, "chkAcceptTerms").Checked = true;
                    Control loading = Ui.Find<Control>(welcome.StepUi, "lcircleLoading");
                    // First the loading indicator must disappear, then the latest state must allow
                    // proceeding.
                    Ui.WaitFor(() => !loading.Visible);
                    Ui.WaitFor(() => wizard.UiStates.Last().CanProceed);
                    // No other step was shown, so the page stays on welcome in both cases.
                    Assert.Empty(wizard.Shown);
                    // A failed search shows RES_Error3 formatted with RES_SearchingUpdates;
                    // otherwise the page reports new versions.
                    Assert.Equal(fails ? string.Format(Res.RES_Error3, Res.RES_SearchingUpdates) : Res.RES_NewVersionsAvailable, Ui.Find<Label>(welcome.StepUi, "lblUpdateStatus").Text);
                }
            }
        }

        [Fact]
        public void InstallStopsWithNokAndFinishListsItsEvents()
        {
            using (var dc = new StandIn())
            {
                var wizard = Server(dc);
                // Download then install, each raising Proceeded by one when its work ends.
                Ui.Enter(wizard, "download");
                Ui.WaitFor(() => wizard.Proceeded == 1);
                Ui.Enter(wizard, "install");
                Ui.WaitFor(() => wizard.Proceeded == 2);

                // The deployment center stand-in licenses nothing: the configuration step refuses.
                Assert.Equal("NOK", (string)wizard.Products.Attribute("userInstallOutcome"));
                Assert.DoesNotContain("not implemented", File.ReadAllText(Path.Combine(TestEnvironment.BinFolder, "Installation.Log")));
                // The events log is XML; each InstallEvent carries a Message element.
                var events = XDocument.Load(Path.Combine(TestEnvironment.BinFolder, "InstallationEvents.Log")).Descendants("InstallEvent").ToList();
                Assert.Contains(events, e => (string)e.Element("Message") == SetupBusiness.Core.Properties.Resources.RES_LicenseInvalidProduct);

                Step finish = Ui.Enter(wizard, "finish");
                Assert.Equal(Res.RES_InstallErrors, Ui.Find<Label>(finish.StepUi, "lblFinishHeader").Text);
                var grid = Ui.Find<DataGridView>(finish.StepUi, "grdInstallEvents");
                // The grid shows one row per logged event.
                Assert.Equal(events.Count, grid.Rows.Count);

                // A failure while painting the rows would end the program (Mono exits on unhandled UI exceptions).
                grid.Refresh();
                Assert.False(grid.IsDisposed);
            }
        }

        [Fact]
        public void FinishOnOkListsTheEventsRemembersTheOptionAndStartsTheProgramAfter()
        {
            using (var dc = new StandIn())
            {
                // The script writes its first argument to a relative started.txt, so the file
                // lands in the folder it runs from, which the test expects to be the install
                // folder.
                File.WriteAllText(Path.Combine(dc.Install, "after.sh"), "#!/bin/sh\necho \"$1\" > started.txt\n");
                Process.Start("chmod", "+x " + Path.Combine(dc.Install, "after.sh")).WaitForExit();
                var wizard = Server(dc, configure: p =>
                {
                    p.SetAttributeValue("userInstallOutcome", "OK");
                    // The [TARGETDIR] placeholder must resolve to the install path for the script
                    // to be found.
                    p.SetAttributeValue("executeAfterInstaller", "[TARGETDIR]/after.sh");
                    p.SetAttributeValue("executeAfterInstallerParameter", "ok");
                });

                // The family's key exists once its modules are installed.
                string option = dc.Family + @"\LE";
                // Before the finish page runs, the family key exists but the selected option reads
                // -1.
                Registry.LocalMachine.CreateSubKey(StandIn.Server + @"\Applications\" + option).Close();
                Assert.Equal(-1, InstallationHelper.GetSetupBusinessSelectedOption(option, true));
                // One successful install end is logged and written to the events file, giving the
                // finish grid a single row.
                wizard.Log.LogInstallEnd(true, false, "Alpha", string.Empty);
                wizard.Log.WriteEventsToFile(Path.Combine(TestEnvironment.BinFolder, "InstallationEvents.Log"));

                // Without the SQL settings the plug-in's post-install operations fail: errors are shown, nothing is remembered.
                Step failed = Ui.Enter(Server(dc, configure: p => p.SetAttributeValue("userInstallOutcome", "OK")), "finish");
                Assert.Equal(Res.RES_InstallErrors, Ui.Find<Label>(failed.StepUi, "lblFinishHeader").Text);
                Assert.Equal(-1, InstallationHelper.GetSetupBusinessSelectedOption(option, true));

                // The SQL settings the welcome page keeps for the plug-in's post-install operations.
                Step finish = Ui.Enter(wizard, "finish", new Dictionary<string, object> { { "SelectedSqlServer", @".\SQL" }, { "SelectedSqlServerUserName", "sa" }, { "SelectedSqlServerUserPassword", "secret" } });
                Assert.Equal("OK", (string)wizard.Products.Attribute("userInstallOutcome"));
                Assert.Equal(Res.RES_InstallEnded, Ui.Find<Label>(finish.StepUi, "lblFinishHeader").Text);
                Assert.Single(Ui.Find<DataGridView>(finish.StepUi, "grdInstallEvents").Rows);
                // A successful finish records option 0.
                Assert.Equal(0, InstallationHelper.GetSetupBusinessSelectedOption(option, true));

                // The log link opens Installation.Log in notepad.exe (the stand-in beside the program); the page stays.
                string log = Path.Combine(TestEnvironment.BinFolder, "Installation.Log");
                wizard.Log.WriteToFile(log);
                var link = Ui.Find<LinkLabel>(finish.StepUi, "lnkLog");
                // OnLinkClicked is protected, so it is invoked through reflection with the first
                // link to act as a click.
                typeof(LinkLabel).GetMethod("OnLinkClicked", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
                // /proc/<pid>/cmdline holds the arguments separated by NUL characters; a process
                // that is gone, or a file that cannot be read, yields an empty string.
                string CommandLine(Process p) { try { return File.ReadAllText("/proc/" + p.Id + "/cmdline"); } catch (IOException) { return string.Empty; } }
                Process notepad = null;
                // Matches a process whose arguments contain notepad.exe followed directly by the
                // log path as the next argument.
                Ui.WaitFor(() => (notepad = Process.GetProcesses().FirstOrDefault(p => CommandLine(p).Contains("notepad.exe\0" + log))) != null);
                notepad.Kill();
                Assert.False(finish.StepUi.IsDisposed);

                Assert.Equal(Res.RES_Start, finish.NextButtonText(string.Empty));
                // Leaving the page starts after.sh with "ok"; echo adds a newline, hence "ok\n".
                finish.ExitStep();
                string started = Path.Combine(dc.Install, "started.txt");
                Ui.WaitFor(() => File.Exists(started) && File.ReadAllText(started) == "ok\n");
            }
        }

        [Fact]
        public void UpdateWithNothingNewerGoesToFinishWithNoModules()
        {
            using (var dc = new StandIn())
            {
                // Both modules are installed at 1.0.1, the catalogue's version, so nothing is
                // newer.
                foreach (string app in new[] { "APP", "BET" })
                {
                    using (var key = Registry.LocalMachine.CreateSubKey($@"{StandIn.Server}\Applications\{dc.Family}\LE\{app}"))
                    {
                        key.SetValue("VERSION", "1.0.1");
                    }
                }

                var wizard = new WizardHarness(true, true, configure: dc.Configure);
                Ui.Enter(wizard, "welcomeupdate");
                // The welcome page jumps straight to finish instead of proceeding.
                Ui.WaitFor(() => wizard.Shown.Count > 0);
                Assert.Same(wizard["finish"], wizard.Shown.Single());
                Assert.Equal("NOMODULES", (string)wizard.Products.Attribute("userInstallOutcome"));
                Assert.Contains(Res.RES_NoModules, File.ReadAllText(Path.Combine(TestEnvironment.BinFolder, "Installation.Log")));

                Step finish = Ui.Enter(wizard, "finish");
                Assert.Equal(Res.RES_NoModulesDetailUpdate, Ui.Find<Label>(finish.StepUi, "lblFinish").Text);
                // With no modules the events grid is hidden.
                Assert.False(Ui.Find<DataGridView>(finish.StepUi, "grdInstallEvents").Visible);
            }
        }

        [Fact]
        public void NetworkShareSharesTheInstallFolderOnlyAfterAnInstallThatDidNotFail()
        {
            // The test's own install folder with an ERP100 subfolder, and its own share record
            // file.
            string install = TestEnvironment.NewFolder(), shares = Path.Combine(install, "shares");
            Directory.CreateDirectory(Path.Combine(install, "ERP100"));
            Environment.SetEnvironmentVariable("WIN32STUBS_SHARES", shares);
            try
            {
                var wizard = new WizardHarness(true, false, configure: p =>
                {
                    p.SetAttributeValue("userInstallType", 0);
                    p.SetAttributeValue("userInstallPath", install);
                    p.SetAttributeValue("userInstallOutcome", "NOK");
                });
                // With a NOK outcome the step proceeds at once, and no share is recorded.
                Ui.Enter(wizard, "networkshare");
                Assert.Equal(1, wizard.Proceeded);
                Assert.False(File.Exists(shares));

                wizard.Products.SetAttributeValue("userInstallOutcome", "OK");
                // With OK the step shares the folder and stays shown, so Proceeded is still 1.
                Step share = Ui.Enter(wizard, "networkshare");
                Assert.Equal(1, wizard.Proceeded);
                // One share line: the share name, a tab, and the install folder.
                Assert.Equal($"Ixriren\t{install}\n", File.ReadAllText(shares));
                Assert.Equal(Res.RES_ShareCreated, Ui.Find<Label>(share.StepUi, "lblShareExplain").Text);
                // The command is a UNC path on this machine through the share to ERP100's setup
                // executable.
                Assert.Equal(Path.Combine($@"\\{Environment.MachineName}\Ixriren", "ERP100", "SetupBusinessSetup.exe"), Ui.Find<TextBox>(share.StepUi, "txtInstallCommand").Text);
                // The setup (the program's parent) is copied into the shared folder.
                Assert.True(File.Exists(Path.Combine(install, "ERP100", "SetupBusinessSetup.exe")));
            }
            finally
            {
                Environment.SetEnvironmentVariable("WIN32STUBS_SHARES", null);
                Directory.Delete(install, true);
            }
        }

        [Fact]
        public void ProxyStoresItsSettingsAndTheConnectivityCheckGoesThroughThem()
        {
            // A proxy on loopback that records each request head and asks for Basic credentials when told to.
            var heads = new List<string>();
            bool askCredentials = false;
            // Port 0 lets the system pick a free loopback port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        using (TcpClient client = listener.AcceptTcpClient())
                        {
                            client.ReceiveTimeout = 5000;
                            var reader = new StreamReader(client.GetStream(), Encoding.ASCII);
                            string head = string.Empty, line;
                            // Header lines are read up to the empty line that ends the request
                            // head.
                            while (!string.IsNullOrEmpty(line = reader.ReadLine()))
                            {
                                head += line + "\n";
                            }

                            lock (heads) { heads.Add(head); }
                            // Without the Basic header, and while credentials are asked for, the
                            // proxy answers 407; otherwise it answers 200 with the body "ok".
                            // Every answer closes the connection.
                            bool refuse = askCredentials && !head.Contains("Proxy-Authorization: Basic");
                            byte[] answer = Encoding.ASCII.GetBytes(refuse ? "HTTP/1.1 407 Proxy Authentication Required\r\nProxy-Authenticate: Basic realm=\"t\"\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"
                                : "HTTP/1.1 200 OK\r\nContent-Length: 2\r\nConnection: close\r\n\r\nok");
                            client.GetStream().Write(answer, 0, answer.Length);
                        }
                    }
                }
                catch (SocketException)
                {
                }
            }) { IsBackground = true }.Start();

            // The connectivity setup changes the process-wide default proxy; it is restored in
            // finally.
            IWebProxy saved = WebRequest.DefaultWebProxy;
            try
            {
                foreach (bool authentication in new[] { false, true })
                {
                    askCredentials = authentication;
                    // A host name only the proxy answers (Mono never proxies loopback addresses).
                    var wizard = new WizardHarness(true, false, configure: p => p.SetAttributeValue("deploymentCenterService", "http://dc.test/DeploymentCenter/Service.svc"));
                    Step proxy = Ui.Enter(wizard, "proxy");
                    Ui.Find<TextBox>(proxy.StepUi, "txtProxyServer").Text = "127.0.0.1";
                    Ui.Find<TextBox>(proxy.StepUi, "txtPort").Text = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
                    Ui.Find<CheckBox>(proxy.StepUi, "chkProxyAuthentication").Checked = authentication;
                    // Without authentication the page exits at once; with the box checked and no
                    // credentials it refuses.
                    Assert.Equal(!authentication, proxy.CanExitStep(true));
                    if (authentication)
                    {
                        Ui.Find<TextBox>(proxy.StepUi, "txtDominio").Text = "DOM";
                        Ui.Find<TextBox>(proxy.StepUi, "txtUser").Text = "user";
                        Ui.Find<TextBox>(proxy.StepUi, "txtPassword").Text = "pass";
                        Assert.True(proxy.CanExitStep(true));
                    }

                    Assert.Equal("1", (string)wizard.Products.Attribute("proxyConfig"));
                    Assert.Equal(authentication ? "user" : null, (string)wizard.Products.Attribute("proxyConfig_User"));
                    // Initializing the connection applies the stored proxy settings before the
                    // check runs.
                    new DeploymentCenterManager(wizard.Log).InitializeDeploymentCenterConnection(wizard.Products);
                    Assert.True(HttpHelper.CheckConnectivity(wizard.Products));
                    string head;
                    lock (heads) { head = heads.Last(); }
                    // A request line with an absolute URI shows the request went through the
                    // proxy.
                    Assert.StartsWith("GET http://dc.test/DeploymentCenter/Service.svc ", head);
                    Assert.Equal(authentication, head.Contains("Proxy-Authorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(@"DOM\user:pass"))));
                    if (authentication)
                    {
                        // Unchecked and confirmed again, the credentials are forgotten.
                        Ui.Find<CheckBox>(proxy.StepUi, "chkProxyAuthentication").Checked = false;
                        Assert.True(proxy.CanExitStep(true));
                        Assert.Null(wizard.Products.Attribute("proxyConfig_User"));
                        // The password is also dropped from the step's configurations.
                        Assert.False(proxy.StepConfigurations.ContainsKey("proxyConfig_Password"));
                    }
                }
            }
            finally
            {
                WebRequest.DefaultWebProxy = saved;
                listener.Stop();
            }
        }

        [Fact]
        public void RunningProcessesListsTheConfiguredProgramAndClosesIt()
        {
            // A copy of sleep under a name no other program has (15 characters, the kernel's limit).
            string name = "sbt" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".exe";
            string dir = TestEnvironment.NewFolder();
            File.Copy("/bin/sleep", Path.Combine(dir, name));
            using (var sleeper = Process.Start(Path.Combine(dir, name), "60"))
            {
                try
                {
                    // The shutdownApp element names the program the step looks for.
                    var wizard = new WizardHarness(true, false, configure: p => p.Element("shutdownApp").Value = name);
                    Step step = Ui.Enter(wizard, "runningprocesses");
                    Assert.True(step.IsStepNeeded());
                    Assert.EndsWith($"({name})", Ui.Find<ListView>(step.StepUi, "lstProcessos").Items.Cast<ListViewItem>().Single().Text);
                    Ui.Find<CheckBox>(step.StepUi, "chkCloseProcesses").Checked = true;
                    // With the close box checked, leaving the step ends the process.
                    Assert.True(step.CanExitStep(true));
                    Assert.True(sleeper.WaitForExit(10000));
                    Assert.True(step.CanEnterStep());
                    // Once the program is gone the step is no longer needed.
                    Assert.False(step.IsStepNeeded());
                }
                finally
                {
                    // Kills the copy if an assert failed before the step closed it.
                    if (!sleeper.HasExited) { sleeper.Kill(); }
                }
            }

            // Deleted after the using block, once the process handle is disposed.
            Directory.Delete(dir, true);
        }
    }
}
