/*
 * Runs the workstation wizard against a temporary share and a temporary install folder, checking
 * the credentials page, the share search and the install. The constructor saves the registry
 * values a test may change as actions queued in restore, which Dispose replays before deleting
 * both folders. Tests lay out the share with FillShare and ServiceSetup, set this machine's
 * service versions with Services, build the harness through Workstation, then enter the pages and
 * wait on the harness's Proceeded counter. A random family name keeps each test instance's
 * registry entries and share folders apart from any other's.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Drarotro.Hesiod.Cryptography300;
using Drarotro.Hesiod.DataModel.Communication.Specific;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Win32;
using SetupBusiness.Core;
using Xunit;
using Res = SetupBusiness.Properties.Resources;

namespace SetupBusiness.Tests
{
    /// <summary>
    /// A workstation (FrmMain's steps with isServer false) over a share folder filled as a server install leaves
    /// it, with the service account, the local AWS/AUC versions and the installed modules put back when done.
    /// </summary>
    [Collection("Registry")]
    public sealed class WorkstationTests : IDisposable
    {
        /// <summary>
        /// Registry paths under LocalMachine whose values the constructor saves and Services
        /// rewrites; the three product keys all sit below Vendor.
        /// </summary>
        private const string Vendor = @"SOFTWARE\Ixriren", Aws = Vendor + @"\WindowsService300", Auc = Vendor + @"\Cegid AutoUpdateClient", Aup = Vendor + @"\Cegid AutoUpdate";
        /// <summary>
        /// "W" plus the first seven hex digits of a new GUID in upper case, so eight characters
        /// such as W1A2B3C4, different for each test instance.
        /// </summary>
        private readonly string family = "W" + Guid.NewGuid().ToString("N").Substring(0, 7).ToUpperInvariant();
        private readonly string share = TestEnvironment.NewFolder(), local = TestEnvironment.NewFolder();
        /// <summary>
        /// Undo actions, run in the order they were added; closures capture each saved value.
        /// </summary>
        private readonly List<Action> restore = new List<Action>();

        public WorkstationTests()
        {
            // The family's applications subtree is removed whatever the test wrote there; passing
            // false means no exception when it was never created.
            restore.Add(() => Registry.LocalMachine.DeleteSubKeyTree(Vendor + @"\Cegid AutoUpdate\Applications\" + family, false));
            foreach (var (path, names) in new[] { (Aws, new[] { "VERSION" }), (Auc, new[] { "VERSION" }), (Aup, new[] { "VERSION" }), (Vendor, new[] { "SVC_User", "SVC_Domain", "SVC_Password" }) })
            {
                using (var key = Registry.LocalMachine.OpenSubKey(path))
                {
                    // A key that did not exist is deleted whole at the end, since the test may
                    // create it; none of its values need saving.
                    if (key == null)
                    {
                        restore.Add(() => Registry.LocalMachine.DeleteSubKeyTree(path, false));
                        continue;
                    }

                    foreach (string name in names)
                    {
                        object old = key.GetValue(name);
                        restore.Add(() =>
                        {
                            using (var k = Registry.LocalMachine.CreateSubKey(path))
                            {
                                // A value that was absent before is deleted again (without
                                // throwing if the test never wrote it), otherwise the old value is
                                // written back.
                                if (old == null) { k.DeleteValue(name, false); } else { k.SetValue(name, old); }
                            }
                        });
                    }
                }
            }

            // Makes sure the vendor key exists for the test; if it was missing, the action queued
            // above deletes it at the end. Close releases the handle CreateSubKey returns.
            Registry.LocalMachine.CreateSubKey(Vendor).Close();
        }

        public void Dispose()
        {
            Ui.CloseHosts();
            // Registry values are restored before the folders are removed.
            restore.ForEach(a => a());
            Directory.Delete(share, true);
            Directory.Delete(local, true);
        }

        [Fact]
        public void CredentialsPagePrefillsTheSavedAccountAndChecksTheTypedOne()
        {
            // The account is saved before the harness is built, so the credentials page has a
            // stored account to show on entry.
            new EncryptProtectedData300().SaveEncryptedUser("DOMAIN", "installer", "Install2024!");
            var wizard = Workstation();
            Step step = wizard["dcccredentials"];
            step.EnterStep();
            TextBox user = Ui.Find<TextBox>(step.StepUi, "txtDominio"), password = Ui.Find<TextBox>(step.StepUi, "txtPassword");
            Label warning = Ui.Find<Label>(step.StepUi, "lblWarning");
            Assert.Equal(@"DOMAIN\installer", user.Text);
            // The password box holds the control's private passwordMask, read through reflection,
            // not the saved password.
            Assert.Equal(typeof(CtlDccCredentials).GetField("passwordMask", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(step.StepUi), password.Text);
            Assert.True(step.CanExitStep(true));

            password.Text = "wrong";
            Assert.False(step.CanExitStep(true));
            // The warning starts with the share-login resource formatted with an empty detail,
            // then carries the login failure text.
            Assert.StartsWith(string.Format(Res.RES_UnableToLoginInShare, Environment.NewLine, string.Empty), warning.Text);
            Assert.Contains(@"bad password for DOMAIN\installer", warning.Text);
            // A user name with no domain part fails with a different warning.
            user.Text = "admin";
            Assert.False(step.CanExitStep(true));
            Assert.Equal(Res.RES_ValidateDomainUser, warning.Text);

            // Going back with it stores nothing.
            Assert.True(step.CanExitStep(false));
            step.ExitStep();
            // Leaving backwards leaves no dccLogin attribute on the products element.
            Assert.Null(wizard.Products.Attribute("dccLogin"));
            step.EnterStep();

            user.Text = @"DOMAIN\admin";
            password.Text = "Admin2024!";
            Assert.True(step.CanExitStep(true));
            step.ExitStep();
            // DOMAIN\admin is split into login admin and domain DOMAIN, stored with the password
            // as three products attributes.
            Assert.Equal(new[] { "admin", "DOMAIN", "Admin2024!" }, new[] { "dccLogin", "dccDomain", "dccPassword" }.Select(a => (string)wizard.Products.Attribute(a)));
        }

        [Fact]
        public void WorkstationSearchesTheShareAndInstallsItsModules()
        {
            FillShare();
            Services("3.0.0");
            ServiceSetup("AWS", "Unico", true);
            ServiceSetup("AUP", "Local", false);
            string service = ServiceRecord();
            // The service record starts as Stopped so the install can be seen starting it
            // (Running, checked below).
            File.WriteAllText(service, "Stopped");
            var wizard = Workstation();
            Step credentials = wizard["dcccredentials"];
            credentials.EnterStep();
            Ui.Find<TextBox>(credentials.StepUi, "txtDominio").Text = @"DOMAIN\installer";
            Ui.Find<TextBox>(credentials.StepUi, "txtPassword").Text = "Install2024!";
            Assert.True(credentials.CanExitStep(true));
            credentials.ExitStep();
            var progress = new List<int>();
            wizard.DccManager.StatusUpdate += (s, e) => progress.Add(((StatusUpdateEventArgs)e).Percent);

            // The download page searches: ERP and ADM are licensed and in the share, REP is not licensed, the
            // other family is not chosen; the share's AWS and AUC (3.1.0) are newer than this one's.
            Ui.Enter(wizard, "download");
            Ui.WaitFor(() => wizard.Proceeded == 1);
            // Four updates: the two newer services and the two licensed modules, the same four the
            // progress check below counts.
            Assert.Equal(4, wizard.DccManager.UpdateCount);
            // Sorted so the check does not depend on the order of the server list.
            Assert.Equal(new[] { "ADM True", "ERP True", "OTH False", "REP False" }, wizard.DccManager.apps.Key.Select(a => a.App + " " + a.Install).OrderBy(a => a));

            // The install page runs the share's AWS and AUC setups (AWS's asks for a restart, which the later
            // setup and modules keep), installs the modules and keeps the account, then starts the service.
            Ui.Enter(wizard, "install");
            Ui.WaitFor(() => wizard.Proceeded == 2);
            Assert.Equal(new[] { 100, 0, 25, 100, 0, 25 }, progress); // each search, then each setup and module (of the 4 counted)
            // Each module's zip is extracted into local\Apl, so each text file holds its name and
            // version.
            Assert.Equal(new[] { "ADM 10.0.2", "ERP 10.0.2" }, new[] { "ADM", "ERP" }.Select(a => File.ReadAllText(Path.Combine(local, "Apl", a + ".txt"))));
            Assert.Equal("10.0.2", InstallationHelper.GetAppVersion(family, "LE", "ERP"));
            Assert.Equal("EN", wizard.DccManager.apps.Value.ProductParameters.First(p => p.ParameterID == "INST_LANG").SelectedValue);
            SetupBusiness.Core.Helpers.EncryptionHelper.GetImpersonationCredentials(out string domain, out string login, out string password);
            // The account typed on the credentials page is the one kept for impersonation.
            Assert.Equal(new[] { "DOMAIN", "installer", "Install2024!" }, new[] { domain, login, password });
            var core = new[] { SetupBusiness.Core.Properties.Resources.RES_AWSName, SetupBusiness.Core.Properties.Resources.RES_DCClientName };
            // Events follow the install order: the two services first, then ERP and ADM by install
            // order, each named by its Description.
            Assert.Equal(new[] { core[0] + " Reboot", core[1] + " Success", "ERP 100 Success", "ADM 100 Success" }, wizard.Log.StatusEvents.Events.Select(e => e.Entity + " " + e.EventType));
            Assert.Equal("Running", File.ReadAllText(service));
            // The outcome is RESTART because the AWS setup wrote Restart=1.
            Assert.Equal("RESTART", (string)wizard.Products.Attribute("userInstallOutcome"));
        }

        [Fact]
        public void NewWorkstationCountsTheMissingServicesAndInstallsThemFirst()
        {
            FillShare();
            Services(null);
            var wizard = Workstation();
            var progress = new List<string>();
            wizard.DccManager.StatusUpdate += (s, e) => progress.Add(((StatusUpdateEventArgs)e).Percent + " " + ((StatusUpdateEventArgs)e).Text);

            // Neither AWS nor AUC is here: the search counts both and stops; the install begins with AWS's
            // setup from the share, stopping the service first; this share has no response file template.
            Ui.Enter(wizard, "download");
            Ui.WaitFor(() => wizard.Proceeded == 1);
            // With no version recorded for either service, only AWS and AUC are counted, and no
            // application list is built.
            Assert.Equal(2, wizard.DccManager.UpdateCount);
            Assert.Null(wizard.DccManager.apps.Key);
            Ui.Enter(wizard, "install");
            Ui.WaitFor(() => wizard.Proceeded == 2);
            // The last progress step names AWS at 0, so the install stopped at the AWS setup.
            Assert.Equal("0 " + SetupBusiness.Core.Properties.Resources.RES_AWSName, progress.Last());
            Assert.Contains(Path.Combine(share, "WindowsService300"), wizard.Log.StatusEvents.Events.Single().Message);
            // The single failed event leaves the outcome NOK.
            Assert.Equal("NOK", (string)wizard.Products.Attribute("userInstallOutcome"));
        }

        // A service setup in the share's SetupRede, with its response file template; it writes its log and the temp
        // folder's Setup.Log that asks for a restart, or removes that.
        private void ServiceSetup(string app, string setupType, bool restart)
        {
            // The temp Setup.Log a setup writes is removed at the end whichever test made it.
            restore.Add(() => File.Delete(Path.Combine(Path.GetTempPath(), "Setup.Log")));
            string rede = Path.Combine(share, "WindowsService300", "SetupRede", "LE"), setup = Path.Combine(rede, app, "Disk1", "setup.exe");
            // Template named app plus setup type, e.g. AWSUnico.iss; its placeholder shares its
            // name with the TAG_PATH product parameter that FillShare adds.
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(rede, "ISS")).FullName, app + setupType + ".iss"), "szDir=<TAG_PATH>\r\n");
            Directory.CreateDirectory(Path.GetDirectoryName(setup));
            // A shell script that writes IS_setup.Log with ResultCode=0, then writes Restart=1
            // into Setup.Log or deletes it; the temp folder falls back to /tmp when TMPDIR is
            // unset.
            File.WriteAllText(setup, "#!/bin/sh\nprintf '[ResponseResult]\\nResultCode=0\\n' > IS_setup.Log\n" + (restart ? "printf '[Ixriren]\\nRestart=1\\n' > " : "rm -f ") + "\"${TMPDIR:-/tmp}/Setup.Log\"\n");
            // Marks the script executable and waits, so the mode is set before the wizard runs it.
            System.Diagnostics.Process.Start("chmod", "+x " + setup).WaitForExit();
        }

        // The service manager stand-in's record of IxrirenWindowsService300 (removed when done).
        private string ServiceRecord()
        {
            // The folder comes from an environment variable and is created if missing; the record
            // file is deleted at the end.
            string services = Directory.CreateDirectory(Environment.GetEnvironmentVariable("WIN32STUBS_SERVICES")).FullName;
            restore.Add(() => File.Delete(Path.Combine(services, "IxrirenWindowsService300")));
            return Path.Combine(services, "IxrirenWindowsService300");
        }

        // This machine's AWS and AUC in that version (null: not installed), and no deployment center (AUP).
        private static void Services(string version)
        {
            foreach (string path in new[] { Aws, Auc, Aup })
            {
                using (var key = Registry.LocalMachine.CreateSubKey(path))
                {
                    // AUP never keeps a VERSION; AWS and AUC lose theirs only when version is
                    // null.
                    if (version == null || path == Aup) { key.DeleteValue("VERSION", false); } else { key.SetValue("VERSION", version); }
                }
            }
        }

        private WizardHarness Workstation()
        {
            // The family is set before the steps are built, so the wizard works on this test's
            // family; the share is the server folder.
            var wizard = new WizardHarness(isServer: false, updateMode: false, serverFolder: share, configure: p => p.Element("product").SetAttributeValue("family", family));
            wizard.Products.SetAttributeValue("userInstallType", 2);
            wizard.Products.SetAttributeValue("userInstallPath", local);
            return wizard;
        }

        // The share as a server install leaves it: the server's applications and licensed list, the packages
        // and notes of the licensed ones under Upgrade, and the service versions in SetupRede.
        private void FillShare()
        {
            string config = Directory.CreateDirectory(Path.Combine(share, "WindowsService300", "AutoUpdate", "Configuration")).FullName;
            // One server-list entry; every entry uses line LE, version 10.0.2 and install folder
            // local\Apl.
            XElement App(string f, string app, int order) => new XElement("App", new XAttribute("Family", f), new XAttribute("Line", "LE"), new XAttribute("App", app), new XAttribute("Version", "10.0.2"),
                new XAttribute("Description", app + " 100"), new XAttribute("InstallOrder", order), new XAttribute("InstallDir", Path.Combine(local, "Apl")));
            // ERP, ADM and REP are in the test's family; OTH sits in a second family, family plus
            // X.
            new XElement("ServerApps", App(family, "ERP", 1), App(family, "ADM", 2), App(family, "REP", 3), App(family + "X", "OTH", 1)).Save(Path.Combine(config, "ServerAppsList.xml"));

            var families = new FamiliesList();
            // Only ERP and ADM get licensed rows, a release file and a package, so REP is on the
            // server list but not licensed.
            foreach (string app in new[] { "ERP", "ADM" })
            {
                families.Applications.Rows.Add(family, "LE", app, app + " 100");
                string folder = Directory.CreateDirectory(Path.Combine(share, "Upgrade", family, "LE", app)).FullName;
                new XElement("Release", new XAttribute("Version", "10.0.2"), new XAttribute("Package", app + ".zip"), new XAttribute("FullName", app + " 100")).Save(Path.Combine(folder, app + ".xml"));
                using (var zip = new ZipOutputStream(File.Create(Path.Combine(folder, app + ".zip"))))
                {
                    zip.PutNextEntry(new ZipEntry(app + ".txt"));
                    // Ten bytes, the length of "ERP 10.0.2" and of "ADM 10.0.2".
                    zip.Write(System.Text.Encoding.ASCII.GetBytes(app + " 10.0.2"), 0, 10);
                }
            }

            // OTH is licensed but only for the other family.
            families.Applications.Rows.Add(family + "X", "LE", "OTH", "Other");
            families.ProductParameters.Rows.Add(family, "LE", "TAG_PATH", local, local);
            families.ProductParameters.Rows.Add(family, "LE", "INST_LANG", "PT", "PT");
            families.WriteXml(Path.Combine(config, "NewApplicationsList.xml"));
            // The other family's folder exists but holds no release or package.
            Directory.CreateDirectory(Path.Combine(share, "Upgrade", family + "X", "LE", "OTH"));
            // Both service versions here are 3.1.0, newer than the 3.0.0 that Services writes in
            // the install test.
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(share, "WindowsService300", "SetupRede", "LE")).FullName, "SetupN.ini"), "[Servidor]\r\nVERSAO_AWS=3.1.0\r\nVERSAO_AUC=3.1.0\r\n");
        }
    }
}
