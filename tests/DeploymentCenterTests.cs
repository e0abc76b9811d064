using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Win32;
using SetupBusiness.Core;
using Xunit;
using CoreRes = SetupBusiness.Core.Properties.Resources;

namespace SetupBusiness.Tests
{
    /// <summary>
    /// The deployment center stand-in over a catalogue of its own (families unique to the run), with the
    /// deployment center folder (registry PATH) pointed at a temp folder, both put back when done.
    /// </summary>
    public sealed class DeploymentCenterFixture : IDisposable
    {
        /// <summary>
        /// The server-side AutoUpdate key; its PATH value names the deployment center folder, and
        /// its Applications subtree records installed versions.
        /// </summary>
        internal const string ServerKey = @"SOFTWARE\Ixriren\Cegid AutoUpdate";
        /// <summary>
        /// Five random hex digits are not enough to give a family of its own, so "T" plus six is
        /// used; each test then adds its own suffix to give its releases a separate family.
        /// </summary>
        internal readonly string Family = "T" + Guid.NewGuid().ToString("N").Substring(0, 6).ToUpperInvariant(), Url;
        internal readonly string Catalogue = TestEnvironment.NewFolder(), DcFolder = TestEnvironment.NewFolder();
        /// <summary>
        /// 300000 random bytes, so that a 100000-byte prefix is a true partial download and a wrong
        /// prefix cannot match by chance.
        /// </summary>
        internal readonly byte[] Big = new byte[300000];
        private readonly Process server;
        private readonly object oldPath;

        public DeploymentCenterFixture()
        {
            new Random().NextBytes(Big);
            // CreateDirectory returns Apl; two parents up is the packages folder that the
            // releases' Package names are relative to.
            string packages = Directory.CreateDirectory(Path.Combine(Catalogue, "packages", "app", "Apl")).Parent.Parent.FullName;
            File.WriteAllText(Path.Combine(packages, "app", "Apl", "readme.txt"), "APP");
            // The install script writes "installed" plus its first argument into Apl/APP.version,
            // which is how the install test sees that the command ran with the release's
            // parameters.
            File.WriteAllText(Path.Combine(packages, "app", "install.sh"), "echo \"installed $1\" > Apl/APP.version\n");
            // Exits with code 3, so the install of the release that runs it fails.
            File.WriteAllText(Path.Combine(packages, "bad.sh"), "echo failing; exit 3\n");
            File.WriteAllBytes(Path.Combine(packages, "big.bin"), Big);
            File.WriteAllText(Path.Combine(packages, "small.bin"), "small");
            // The release id is family-app-version, and BAD gets install order 2, so it is ordered
            // after APP.
            string Release(string family, string app, string version, string name, string package, string extra = "", string body = "") =>
                $"<Release ReleaseID='{family}-{app}-{version}' Family='{family}' Line='LE' Application='{app}' Version='{version}' FullName='{name}' InstallOrder='{(app == "BAD" ? 2 : 1)}' "
                + $"UpdateType='Update' ReleaseTypeID='1' SetupType='Local' Package='{package}' {extra}><CommandLine>/bin/sh</CommandLine>{body}</Release>";
            string s = Family + "S";
            File.WriteAllText(Path.Combine(Catalogue, "releases.xml"), "<Releases>"
                + Release(s, "APP", "1.0.1", "Alpha", "small.bin") + Release(s, "APP", "1.0.2", "Alpha", "small.bin") + Release(s, "OTH", "1.0.1", "Gamma", "small.bin")
                + Release(s, "ADM", "1.0.1", "Beta", "small.bin", body: $"<DependsOn ProductID='{s}_LE_OTH'/>") + Release(s, "ADM", "1.0.2", "Beta", "small.bin", "Cancelled='true'")
                + Release(Family + "D", "BIG", "1.0.1", "Big", "big.bin")
                + Release(Family + "I", "APP", "1.0.1", "Alpha", "app.zip", body: "<Parameters>install.sh 1.0.1</Parameters>")
                + Release(Family + "I", "BAD", "1.0.1", "Broken", "bad.sh", body: "<Parameters>bad.sh</Parameters>") + "</Releases>");
            using (var key = Registry.LocalMachine.CreateSubKey(ServerKey))
            {
                // The old PATH is kept so Dispose can restore it, or delete it if there was none.
                oldPath = key.GetValue("PATH");
                key.SetValue("PATH", DcFolder);
            }

            // StartDeploymentCenter returns the running process and the port it listens on.
            server = TestEnvironment.StartDeploymentCenter(Catalogue, out int port);
            Url = $"http://127.0.0.1:{port}/DeploymentCenter/Service.svc";
        }

        public void Dispose()
        {
            // The process is killed and waited for before its catalogue folder is deleted.
            server.Kill();
            server.WaitForExit();
            using (var key = Registry.LocalMachine.CreateSubKey(ServerKey))
            {
                if (oldPath == null) { key.DeleteValue("PATH", false); } else { key.SetValue("PATH", oldPath); }

                // Mono writes registry values to disk lazily: flush before the test host ends.
                key.Flush();

                foreach (string suffix in new[] { "S", "D", "I" })
                {
                    // Removes the installed-version keys that the tests wrote for each family;
                    // false means a family that was never written raises no error.
                    key.DeleteSubKeyTree(@"Applications\" + Family + suffix, false);
                }
            }

            Directory.Delete(Catalogue, true);
            Directory.Delete(DcFolder, true);
        }
    }

    /// <summary>DeploymentCenterManager against the deployment center stand-in, as the download and install steps use it.</summary>
    [Collection("Registry")]
    public class DeploymentCenterTests : IClassFixture<DeploymentCenterFixture>
    {
        private readonly DeploymentCenterFixture dc;
        /// <summary>
        /// Holds the event args of every download and install event, in the order they are raised;
        /// xUnit makes a new instance for each test, so each test starts with an empty list.
        /// </summary>
        private readonly List<EventArgs> events = new List<EventArgs>();
        private readonly Logger log = new Logger();

        public DeploymentCenterTests(DeploymentCenterFixture fixture) => dc = fixture;

        /// <summary>
        /// The same URL goes in both service attributes, and the product element carries one module
        /// element per name given.
        /// </summary>
        private XElement Modules(string family, params string[] modules) => new XElement("productsConfig",
            new XAttribute("deploymentCenterService", dc.Url), new XAttribute("deploymentCenterService_Debug", dc.Url), new XAttribute("licenseID", "LIC-1"),
            new XElement("product", new XAttribute("family", family), new XAttribute("line", "LE"), new XAttribute("minor", "0"), new XAttribute("productIndex", "0"), new XAttribute("group", family),
                modules.Select(m => new XElement("module", new XAttribute("name", m)))));

        // Connects and searches as the download step does, with its events recorded.
        private DeploymentCenterManager Search(XElement modules, string downloads)
        {
            // InstallType 0 and the download path are set before the connection is made.
            var manager = new DeploymentCenterManager(log) { InstallType = 0, DownloadPath = downloads };
            manager.StatusUpdate += (s, e) => { };
            manager.DownloadFinished += (s, e) => events.Add(e);
            manager.DownloadError += (s, e) => events.Add(e);
            manager.InstallFinished += (s, e) => events.Add(e);
            manager.InstallError += (s, e) => events.Add(e);
            // The connection must be set up before SearchUpdates uses it.
            manager.InitializeDeploymentCenterConnection(modules);
            manager.SearchUpdates(modules);
            return manager;
        }

        [Fact]
        public void CheckConnectivityAsksTheServiceUrl()
        {
            // A running service answers at the URL, so the check returns true.
            Assert.True(HttpHelper.CheckConnectivity(Modules(dc.Family)));
            // Nothing listens on a free port, so the check fails there.
            Assert.False(HttpHelper.CheckConnectivity(new XElement("productsConfig", new XAttribute("deploymentCenterService", $"http://127.0.0.1:{TestEnvironment.FreePort()}/DeploymentCenter/Service.svc"))));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SearchFindsTheNewerReleasesAndDownloadsAllButTheAvoidedOnes(bool windowsFolder)
        {
            // A folder as the welcome page gives it (drive letter, backslashes) lies under the current folder here.
            string family = dc.Family + "S", work = TestEnvironment.NewFolder(), current = Environment.CurrentDirectory;
            string downloads = windowsFolder ? @"C:\Program Files\Ixriren\Downloads" : Path.Combine(work, "Downloads");
            // Setting the current folder to work makes a path given in Windows form resolve inside
            // it.
            Environment.CurrentDirectory = work;
            using (var key = Registry.LocalMachine.CreateSubKey(DeploymentCenterFixture.ServerKey + @"\Applications\" + family + @"\LE\APP"))
            {
                // With APP 1.0.1 recorded as installed, only APP 1.0.2 counts as newer.
                key.SetValue("VERSION", "1.0.1");
            }

            try
            {
                var manager = Search(Modules(family, "APP", "ADM", "OTH"), downloads);
                // Three updates are found: APP 1.0.2, ADM 1.0.1 (its 1.0.2 is cancelled) and OTH
                // 1.0.1.
                Assert.Equal(3, manager.UpdateCount);
                // Updates are removed by full name without regard to case, so "gamma" removes OTH
                // and "none" removes nothing, giving a count of 1.
                Assert.Equal(1, manager.RemoveProductsFromDownloadAndInstall(new List<string> { "gamma", "none" }));
                Assert.Equal(2, manager.UpdateCount);

                string notes = Path.Combine(dc.Catalogue, "notifications.log");
                // Lines already in the notifications log are counted, so that only this run's
                // entries are checked.
                int seen = File.Exists(notes) ? File.ReadAllLines(notes).Length : 0;
                manager.DownloadUpdates();
                // Only download events are raised here, and they are sorted by release id because
                // their order is not fixed.
                var done = events.Cast<DownloadEventArgs>().OrderBy(e => e.ReleaseId).ToList();
                Assert.Equal(new[] { family + "-ADM-1.0.1", family + "-APP-1.0.2" }, done.Select(e => e.ReleaseId));
                Assert.All(done, e => Assert.True(e.PackagedDownloaded && e.NotesDownloaded));
                // Packages are stored under downloads/family/line/application/version.
                Assert.Equal(Path.Combine(downloads, family, "LE", "APP", "1.0.2"), done[1].LocalDownloadPath);
                Assert.Equal("small", File.ReadAllText(Path.Combine(done[1].LocalDownloadPath, done[1].PackageFileName)));
                // The notes file is the release's XML, with its CommandLine element.
                Assert.Equal("/bin/sh", (string)XDocument.Parse(File.ReadAllText(Path.Combine(done[1].LocalDownloadPath, done[1].NotesFileName))).Root.Element("CommandLine"));

                // Each download's finish reaches the service under the transaction id its start was given.
                Ui.WaitFor(() =>
                {
                    // Only lines written after this run's downloads began are considered.
                    string[] lines = File.Exists(notes) ? File.ReadAllLines(notes).Skip(seen).ToArray() : new string[0];
                    // The third tab-separated field of a DownloadStarted line is its transaction
                    // id.
                    var starts = lines.Where(l => l.Contains("\tDownloadStarted\t") && l.Contains("\tReleaseID=" + family + "-")).Select(l => l.Split('\t')[2]).ToList();
                    // The wait ends when both starts are present and each has a DownloadFinished
                    // line ending with its transaction id.
                    return starts.Count == 2 && starts.All(id => lines.Any(l => l.Contains("\tDownloadFinished\t") && l.EndsWith("\tTransactionID=" + id)));
                });
            }
            finally
            {
                // The current folder is restored before work is deleted.
                Environment.CurrentDirectory = current;
                Process.Start("rm", "-rf " + work).WaitForExit(); // Directory.Delete maps the names with '\'
            }
        }

        [Fact]
        public void DownloadResumesAPartialPackageAndRejectsACorruptedOne()
        {
            string family = dc.Family + "D", downloads = TestEnvironment.NewFolder();
            // The package folder is created at the path the manager will use, so a partial file
            // can be placed there first.
            string package = Path.Combine(Directory.CreateDirectory(Path.Combine(downloads, family, "LE", "BIG", "1.0.1")).FullName, "big.bin");
            var manager = Search(Modules(family, "BIG"), downloads);

            // The first third of the real package stands for an interrupted download.
            File.WriteAllBytes(package, dc.Big.Take(100000).ToArray());
            manager.DownloadUpdates();
            // The download resumes from the partial file and completes it to the full package.
            Assert.Equal(dc.Big, File.ReadAllBytes(package));
            manager.DownloadUpdates();
            // The second call raises no further event, so a package that is already complete is
            // not fetched again.
            Assert.Single(events);

            // A partial file that is not the package's start is resumed, fails the checksum and is deleted.
            File.WriteAllBytes(package, new byte[100000]);
            // The checksum failure comes out of DownloadUpdates wrapped in an AggregateException.
            var error = Assert.Throws<AggregateException>(() => manager.DownloadUpdates());
            Assert.Equal(CoreRes.RES_CheckSumFailedAfterDownload, error.InnerException.Message);
            // The download error event carries the same exception object that was thrown.
            Assert.Same(error.InnerException, Assert.IsType<DownloadEventArgs>(events.Last()).DownloadError);
            // The corrupt file is deleted.
            Assert.False(File.Exists(package));
            Directory.Delete(downloads, true);
        }

        [Fact]
        public void UpdateConfigurationStopsAtTheLicenceCheck()
        {
            string install = TestEnvironment.NewFolder();
            var manager = Search(Modules(dc.Family + "I", "APP"), install);
            // The licence check throws InvalidOperationException with the invalid-product text.
            var error = Assert.Throws<InvalidOperationException>(() => manager.UpdateConfiguration(Modules(dc.Family + "I", "APP"), install));
            Assert.Equal(CoreRes.RES_LicenseInvalidProduct, error.Message);
            // The configuration file is already written under the install folder when the licence
            // check fails.
            Assert.True(File.Exists(Path.Combine(install, "WindowsService300", "AutoUpdate", "Configuration", "AutoUpdateConfiguration.xml")));
            Directory.Delete(install, true);
        }

        [Fact]
        public void InstallModuleUpdatesDeploysThePackageAndReportsAFailingCommand()
        {
            string family = dc.Family + "I", install = TestEnvironment.NewFolder(), downloads = Path.Combine(install, "Downloads");
            var modules = Modules(family, "APP", "BAD");
            var manager = Search(modules, downloads);
            // The failing release is removed by its full name, so the first install covers APP
            // only.
            manager.RemoveProductsFromDownloadAndInstall(new List<string> { "Broken" });
            manager.DownloadUpdates();
            manager.InstallModuleUpdates(modules, install);

            // The package contents are unpacked into the install folder.
            Assert.Equal("APP", File.ReadAllText(Path.Combine(install, "Apl", "readme.txt")));
            // The script ran in the install folder with the release's parameter 1.0.1.
            Assert.Equal("installed 1.0.1", File.ReadAllText(Path.Combine(install, "Apl", "APP.version")).Trim());
            // The installed version is recorded in the server tree, so the next search skips APP.
            Assert.Equal("1.0.1", InstallationHelper.GetAppVersion(family, "LE", "APP"));
            Assert.Equal(family + "_LE_APP", Assert.IsType<InstallEventArgs>(events.Last()).ProductId);
            // The installed application is added to the server's applications list in the
            // deployment center folder.
            Assert.Contains("App=\"APP\"", File.ReadAllText(Path.Combine(dc.DcFolder, "Configuration", "ServerAppsList.xml")));

            // With APP installed, the search finds only BAD, whose command fails.
            manager = Search(modules, downloads);
            Assert.Equal(1, manager.UpdateCount);
            manager.DownloadUpdates();
            // A failing command makes InstallModuleUpdates throw InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => manager.InstallModuleUpdates(modules, install));
            var failed = Assert.IsType<InstallEventArgs>(events.Last());
            Assert.Equal(family + "_LE_BAD", failed.ProductId);
            // The event's error message includes the command's exit code.
            Assert.Contains("exit code 3", failed.InstallError.Message);
            Assert.Equal(InstallEventType.Error, log.StatusEvents.Events.Last().EventType);
            log.WriteToFile(Path.Combine(install, "Setup.log"));
            // The failure line in the log names the release by its full name, "Broken".
            Assert.Contains(string.Format(CoreRes.RES_InstallFailedDetail, "Broken"), File.ReadAllText(Path.Combine(install, "Setup.log")));
            Directory.Delete(install, true);
        }
    }
}
