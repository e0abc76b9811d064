/*
 * Exercises the setup core's pieces through their public calls, one xUnit fact each: the wizard
 * step list built from XML, language-dependent resources, branding, registry-backed installation
 * data, string encryption, the service credentials shared with a COM class, release unzipping and
 * answer-file generation, checksums, logging, proxy settings and service control. Registry tests
 * write under one vendor key in HKLM. They use family names made fresh for each run and delete or
 * restore what they touch in finally blocks. The class joins the "Registry" collection, so xUnit
 * does not run it in parallel with other classes of that collection.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml.Linq;
using System.Xml.Serialization;
using Drarotro.AutoUpdate.Core.Configuration;
using Drarotro.Hesiod.DataModel.Communication.Specific;
using Microsoft.Win32;
using SetupBusiness.Core;
using Xunit;
using CoreRes = SetupBusiness.Core.Properties.Resources;

namespace SetupBusiness.Tests
{
    /// <summary>Core's wizard framework and helpers, through its own classes.</summary>
    [Collection("Registry")]
    public class CoreTests
    {
        /// <summary>
        /// Root of every registry path the tests build; the server, client and configured
        /// application trees and the service credential values all sit below it in HKLM.
        /// </summary>
        const string Vendor = @"SOFTWARE\Ixriren";

        [Fact]
        public void StepsConfigBuildsTheProgramsStepsAndNavigates()
        {
            // Builds one step element; seq carries the sequence and nextStep attributes, and a
            // step built without it gets neither.
            string Step(string id, string type, string seq = null) => $"<step id='{id}' type='SetupBusiness.{type}' controlAssembly='SetupBusiness.exe' {seq}/>";
            // Besides four program steps, the list holds a type that cannot be found and the
            // nested OwnStep named in lower case, to show that the first is dropped and the second
            // still resolves.
            var steps = XElement.Parse("<installSteps>" + Step("help", "CtlWelcomeHelp", "sequence='1' nextStep='2'") + Step("proxy", "CtlProxy", "sequence='2' nextStep='3'")
                + Step("finish", "CtlFinish", "sequence='3'") + Step("eula", "CtlEula") + "<step id='x' type='Unknown.Step'/><step id='own' type='setupbusiness.tests.coretests+ownstep'/></installSteps>");
            // Names the plug-in assembly and type from which StepsConfig creates the
            // ProductOperations object it hands to every step.
            var modules = new XElement("productsConfig", new XAttribute("pluginAssembly", "SetupBusiness.Erp100Plugin.dll"), new XAttribute("pluginType", "SetupBusiness.Erp100Plugin.ProductOperations"));
            var config = new StepsConfig(steps, modules, null, null, false, null, null, new Logger());

            // StepList keeps document order and leaves out "x", whose type is unknown, while "own"
            // is found despite the differing case.
            Assert.Equal(new[] { "help", "proxy", "finish", "eula", "own" }, config.StepList.Select(s => s.StepId));
            Assert.NotNull(config.ProductOperations);
            // All steps get the same ProductOperations instance, not one each.
            Assert.All(config.StepList, s => Assert.Same(config.ProductOperations, s.ProductOperations));
            // GetNextStep(null) yields the first step by sequence, and each later call follows the
            // current step's nextStep: help (1→2), proxy (2→3), finish (3, no next).
            Step help = config.GetNextStep(null), proxy = config.GetNextStep(help), finish = config.GetNextStep(proxy);
            Assert.Equal(new[] { "help", "proxy", "finish" }, new[] { help.StepId, proxy.StepId, finish.StepId });
            Assert.IsType<CtlProxy>(proxy.StepUi);
            Assert.Null(config.GetNextStep(finish));
            Assert.Same(help, config.GetPreviousStep(proxy));
            Assert.Null(config.GetPreviousStep(help));
            // The lookup by name matches "EULA" to the id "eula", so it ignores case.
            Step eula = config.GetStepByName("EULA");
            // A step declared without sequence attributes reports -1 for both numbers, and so it
            // is outside the navigation chain.
            Assert.Equal(new[] { -1, -1 }, new[] { eula.SequenceId, eula.NextStepId });
            Assert.Null(config.GetNextStep(eula));
            Assert.Null(config.GetStepByName("none"));

            // A plug-in that cannot be made is only logged: the steps get none.
            modules.SetAttributeValue("pluginType", "No.Such.Type");
            // A second StepsConfig over the changed modules still builds its steps, but the first
            // one, help, has no ProductOperations.
            Assert.Null(new StepsConfig(steps, modules, null, null, false, null, null, new Logger()).StepList[0].ProductOperations);
        }

        /// <summary>A step of the assembly that builds the steps, named by a type that differs in case only.</summary>
        public class OwnStep : BaseWizardStep
        {
            /// <summary>
            /// The overrides return fixed values; the class only has to exist so that the
            /// lower-case type name in the steps XML can resolve to it.
            /// </summary>
            public override bool CanRecedStep() => true;
            public override void EnterStep() { }
            public override void ExitStep() { }
            public override bool IsStepNeeded() => true;
        }

        [Fact]
        public void DynamicResourcesFallBackToPortuguese()
        {
            // The UI culture is changed for this thread only and put back in finally, so later
            // tests on the same thread see the original culture.
            var culture = Thread.CurrentThread.CurrentUICulture;
            // Under en-US the lookup prefers the EN entry of a key and falls back to PT when no EN
            // entry exists.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
            try
            {
                var resources = new DynamicResourcesConfig(XElement.Parse("<languageResources><resource language='PT' key='RES_Eula' value='Eula_PT.rtf'/>"
                    + "<resource language='EN' key='RES_Eula' value='Eula_EN.rtf'/><resource language='PT' key='RES_Help' value='Help_PT.rtf'/></languageResources>"));
                // The key is given in lower case and still matches RES_Eula, and of its two
                // entries the EN one wins.
                Assert.Equal("Eula_EN.rtf", resources.GetResource("res_eula"));
                // RES_Help exists only in PT, so the Portuguese value is returned.
                Assert.Equal("Help_PT.rtf", resources.GetResource("RES_Help"));
                // A key with no entry in any language gives null rather than an exception.
                Assert.Null(resources.GetResource("RES_None"));
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = culture;
            }
        }

        [Fact]
        public void BrandingParsesFontsAndColoursAndNeedsEveryAttribute()
        {
            // Colours are written as "r,g,b" decimal triples and sizes as integers.
            var xml = XElement.Parse("<branding productName='ERP 100' packageName='Setup.exe' faqURL='http://faq' manualURL='http://manual'>"
                + "<headerBranding font='Tahoma' size='14' color='0,51,102'/><baseElementsBranding font='Arial' size='9' color='64,64,64'/>"
                + "<highlightElementsBranding font='Tahoma' size='10' color='255,255,255' inactiveColor='160,160,160' backColor='0,102,204'/></branding>");
            var branding = new BrandingConfig(xml);
            // Sizes come back as ints, and names are taken as written in the attributes.
            Assert.Equal(new object[] { "ERP 100", "Setup.exe", "Tahoma", 14, "Arial", 9, 10 }, new object[] { branding.ProductName, branding.PackageName, branding.HeaderFontName, branding.HeaderFontSize, branding.BaseElementsFontName, branding.BaseElementsFontSize, branding.HighlightElementsFontSize });
            Assert.Equal(Color.FromArgb(0, 51, 102), branding.HeaderFontColor);
            // The highlight element's inactiveColor becomes the inactive back colour, backColor
            // the active one, and color the font colour.
            Assert.Equal(Color.FromArgb(160, 160, 160), branding.HighlightInactiveBackColor);
            Assert.Equal(Color.FromArgb(0, 102, 204), branding.HighlightActiveBackColor);
            Assert.Equal(Color.FromArgb(255, 255, 255), branding.HighlightElementsFontColor);
            // ProductImage is set although the XML names no image.
            Assert.NotNull(branding.ProductImage);

            xml.Element("highlightElementsBranding").Attribute("backColor").Remove();
            // With one attribute removed the constructor throws instead of falling back to a
            // default, so each attribute read here is required.
            Assert.Throws<NullReferenceException>(() => new BrandingConfig(xml));
        }

        [Fact]
        public void RegistryReadersReadWhatTheInstallWrote()
        {
            // A "T" followed by eight upper-case hex digits gives a family that no earlier run or
            // real install uses.
            string family = "T" + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant();
            // The server tree holds versions and package paths, and the client tree holds the
            // client-side values of the same line.
            string server = Vendor + @"\Cegid AutoUpdate\Applications\" + family, client = Vendor + @"\Cegid AutoUpdateClient\Applications\" + family;
            // Keys under this third tree mark modules as already configured; only their names are
            // read.
            string configured = Vendor + @"\Ixriren AutoUpdate\Applications\" + family;
            try
            {
                using (var key = Registry.LocalMachine.CreateSubKey(server + @"\LE\ERP"))
                {
                    key.SetValue("VERSION", "10.0.2");
                    key.SetValue("RELATIVEPACKAGEPATH", "Erp");
                }

                // INST is set on the line key itself, with a different value on each side, so the
                // lookups below show which tree was read.
                Registry.LocalMachine.CreateSubKey(server + @"\LE").SetValue("INST", "Server");
                Registry.LocalMachine.CreateSubKey(client + @"\LE").SetValue("INST", "Client");
                // The configured module keys are created empty and closed at once, since only
                // their existence matters.
                Registry.LocalMachine.CreateSubKey(configured + @"\LE\ERP").Close();
                Registry.LocalMachine.CreateSubKey(configured + @"\LE\ADM").Close();

                // The version is read from the module key in the server tree.
                Assert.Equal("10.0.2", InstallationHelper.GetAppVersion(family, "LE", "ERP"));
                // ADM has no key in the server tree, so the version defaults to "0.0.0".
                Assert.Equal("0.0.0", InstallationHelper.GetAppVersion(family, "LE", "ADM"));
                // With true, the names come back as family_line_module from the configured tree;
                // the test sorts and upper-cases them because it does not rely on their order or
                // case.
                Assert.Equal(new[] { family + "_LE_ADM", family + "_LE_ERP" }, InstallationHelper.GetAlreadyConfiguredModules(family, "LE", true).OrderBy(m => m).Select(m => m.ToUpperInvariant()));
                // With false, nothing is found, since no configured keys were made for that case.
                Assert.Empty(InstallationHelper.GetAlreadyConfiguredModules(family, "LE", false));

                // The family and line are taken from the product element of productsConfig.
                var modules = XElement.Parse($"<productsConfig><product family='{family}' line='LE'/></productsConfig>");
                // With a module name, the value is read from that module's key in the server tree.
                Assert.Equal("Erp", InstallationHelper.GetInstallationVariable(modules, "RELATIVEPACKAGEPATH", true, "ERP"));
                Assert.Equal("Server", InstallationHelper.GetInstallationVariable(modules, "INST", true, null));
                // An empty module name behaves like null and reads the line key, and false
                // switches to the client tree.
                Assert.Equal("Client", InstallationHelper.GetInstallationVariable(modules, "INST", false, string.Empty));
                // A module with no key yields an empty string, not null.
                Assert.Equal(string.Empty, InstallationHelper.GetInstallationVariable(modules, "RELATIVEPACKAGEPATH", true, "ADM"));
                // Without a product element there is no family or line to look up, and the result
                // is empty.
                Assert.Equal(string.Empty, InstallationHelper.GetInstallationVariable(new XElement("productsConfig"), "INST", true, null));

                // The chosen option is kept encrypted in the line's key, on the server and on the client side.
                Assert.Equal(-1, InstallationHelper.GetSetupBusinessSelectedOption(family + @"\LE", true));
                // The option is saved on the server side as "2" and on the client side as "1", so
                // the two reads below show which side each call used.
                InstallationHelper.SetSetupBusinessSelectedOption(family + @"\LE", "2", true);
                InstallationHelper.SetSetupBusinessSelectedOption(family + @"\LE", "1", false);
                // The stored value differs from the plain text, so it is not kept as written.
                Assert.NotEqual("2", Registry.LocalMachine.OpenSubKey(server + @"\LE").GetValue("OPT"));
                // The getter decrypts the value and parses it to an int.
                Assert.Equal(2, InstallationHelper.GetSetupBusinessSelectedOption(family + @"\LE", true));
                Assert.Equal(1, InstallationHelper.GetSetupBusinessSelectedOption(family + @"\LE", false));
                InstallationHelper.SetSetupBusinessSelectedOption(family + @"\XX", "2", true);
                // Setting under a line that has no key leaves nothing to read back, and the getter
                // still returns -1.
                Assert.Equal(-1, InstallationHelper.GetSetupBusinessSelectedOption(family + @"\XX", true));
            }
            finally
            {
                // Each tree is removed whole; false means a tree that was never created raises no
                // error.
                foreach (string key in new[] { server, client, configured })
                {
                    Registry.LocalMachine.DeleteSubKeyTree(key, false);
                }
            }
        }

        [Fact]
        public void EncryptHelperRoundTripsAndTurnsBadDataIntoEmpty()
        {
            // The text goes to a SecureString first, because EncryptString takes one.
            string secret = EncryptHelper.EncryptString(EncryptHelper.ToSecureString("Opção 7"));
            // The round trip keeps non-ASCII characters.
            Assert.Equal("Opção 7", EncryptHelper.ToInsecureString(EncryptHelper.DecryptString(secret)));
            // Input that does not decrypt yields an empty string instead of an exception.
            Assert.Equal(string.Empty, EncryptHelper.ToInsecureString(EncryptHelper.DecryptString("bm90IHByb3RlY3RlZA==")));
            // Null is handled the same way as input that does not decrypt.
            Assert.Equal(string.Empty, EncryptHelper.ToInsecureString(EncryptHelper.DecryptString(null)));
        }

        /// <summary>
        /// Matches the COM method as called through a raw vtable slot: the interface pointer comes
        /// first, the three strings are passed as BSTRs, and the int return is the HRESULT.
        /// </summary>
        delegate int SaveThroughCom(IntPtr self, [MarshalAs(UnmanagedType.BStr)] string domain, [MarshalAs(UnmanagedType.BStr)] string user, [MarshalAs(UnmanagedType.BStr)] string password);

        [Fact]
        public void ServiceCredentialsSavedBy005AreReadBackByCore()
        {
            // These three value names under the vendor key hold the service credentials.
            string[] names = { "SVC_User", "SVC_Password", "SVC_Domain" };
            using (var vendor = Registry.LocalMachine.CreateSubKey(Vendor))
            {
                // Any values already present are kept so the finally block can put them back.
                var saved = names.Select(n => vendor.GetValue(n)).ToArray();
                try
                {
                    // Deleting the values first makes the read below start from nothing; false
                    // means absent values raise no error.
                    Array.ForEach(names, n => vendor.DeleteValue(n, false));
                    SetupBusiness.Core.Helpers.EncryptionHelper.GetImpersonationCredentials(out string domain, out string login, out string password);
                    // Missing values come back as empty strings, not nulls.
                    Assert.Equal(new[] { "", "", "" }, new[] { domain, login, password });

                    SetupBusiness.Core.Helpers.EncryptionHelper.SetImpersonationCredentials("CORP", "svc.setup", "pa$$ wörd");
                    // The password is stored as binary data rather than as a string value.
                    Assert.IsType<byte[]>(vendor.GetValue("SVC_Password"));
                    SetupBusiness.Core.Helpers.EncryptionHelper.GetImpersonationCredentials(out domain, out login, out password);
                    Assert.Equal(new[] { "CORP", "svc.setup", "pa$$ wörd" }, new[] { domain, login, password });

                    // A COM client asks for 005's interface by its IID and calls SaveEncryptedUser, its first method after IDispatch's.
                    var iid = new Guid("58795257-7B4B-40D6-9262-124E3471B768");
                    // QueryInterface returns 0 (S_OK) and puts the interface pointer in com.
                    Assert.Equal(0, Marshal.QueryInterface(Marshal.GetIUnknownForObject(new Drarotro.Hesiod.Cryptography300.EncryptProtectedData300()), ref iid, out IntPtr com));
                    // Marshal.ReadIntPtr(com) reads the vtable address, and slot 7 comes after
                    // IUnknown's three methods and IDispatch's four; calling it returns 0 for
                    // S_OK.
                    Assert.Equal(0, Marshal.GetDelegateForFunctionPointer<SaveThroughCom>(Marshal.ReadIntPtr(Marshal.ReadIntPtr(com), 7 * IntPtr.Size))(com, "COM", "svc.com", "pw"));
                    SetupBusiness.Core.Helpers.EncryptionHelper.GetImpersonationCredentials(out domain, out login, out password);
                    // Core reads back the values that were written through COM, so both sides use
                    // the same storage and encryption.
                    Assert.Equal(new[] { "COM", "svc.com", "pw" }, new[] { domain, login, password });
                }
                finally
                {
                    // Each value is restored: a value that was absent is deleted, and one that
                    // existed is written back.
                    for (int i = 0; i < names.Length; i++)
                    {
                        if (saved[i] == null) { vendor.DeleteValue(names[i], false); } else { vendor.SetValue(names[i], saved[i], RegistryValueKind.Binary); }
                    }

                    // Flushing pushes the restored values to storage before the key is disposed.
                    vendor.Flush();
                }
            }
        }

        [Fact]
        public void UnzipReleaseThenGenerateIssFillsTheTemplate()
        {
            // A fresh folder holds the zip, the release tree it is made from and the unzip target.
            string folder = TestEnvironment.NewFolder(), zip = Path.Combine(folder, "release.zip"), target = Path.Combine(folder, "unzip");
            // CreateDirectory returns the Unico folder, and its parent is the release folder the
            // zip is made from.
            string source = Directory.CreateDirectory(Path.Combine(folder, "release", "Unico")).Parent.FullName;
            File.WriteAllText(Path.Combine(source, "Unico", "setup.exe"), string.Empty);
            // The template repeats TAG_PATH, has tags with no value and one line that mixes the
            // path with another tag.
            File.WriteAllText(Path.Combine(source, "ERPUnico.iss"), "[SdWelcome-0]\r\nszDir=<TAG_PATH>\r\nLanguage=<TAG_LANG>\r\nKeys=<TAG_A>,<TAG_B>\r\nszDir=<TAG_PATH> <TAG_A>\r\nResult=1\r\n");
            // The zip is recursive, and the empty filter takes every file.
            new ICSharpCode.SharpZipLib.Zip.FastZip().CreateZip(zip, source, true, string.Empty);

            // On success UnzipRelease returns the target folder, with subfolders kept.
            Assert.Equal(target, InstallationHelper.UnzipRelease(zip, target));
            Assert.True(File.Exists(Path.Combine(target, "Unico", "setup.exe")));
            // A missing zip gives an empty string instead of an exception.
            Assert.Equal(string.Empty, InstallationHelper.UnzipRelease(Path.Combine(folder, "missing.zip"), target));

            string iss = InstallationHelper.GenerateIss(@"C:\Ixriren\ERP", "ERP", "Unico", target);
            // The answer file is written as setup.iss in the unzip folder.
            Assert.Equal(Path.Combine(target, "setup.iss"), iss);
            // Each TAG_PATH becomes the given path, and the tags with no value become empty, so
            // "Keys=<TAG_A>,<TAG_B>" turns into "Keys=,"; the line that mixed the path with TAG_A
            // comes out as the bare path, and the untagged lines stay as they were.
            Assert.Equal(new[] { "[SdWelcome-0]", @"szDir=C:\Ixriren\ERP", "Language=", "Keys=,", @"szDir=C:\Ixriren\ERP", "Result=1" }, File.ReadAllLines(iss));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ModuleDescriptionNamesTheServicesAndElseTheFullName()
        {
            // The Updates table of a new UpdateList supplies the row schema, including the
            // Application and FullName columns.
            var updates = new UpdateList().Updates;
            // Each row gets FullName "ERP 100 " plus the application code, so the tests can tell
            // the full name from a resource name.
            System.Data.DataRow Row(string app) { var row = updates.NewRow(); row["Application"] = app; row["FullName"] = "ERP 100 " + app; return row; }
            // An ordinary application is described by its FullName.
            Assert.Equal("ERP 100 ERP", InstallationHelper.GetModuleDescription(Row("ERP")));
            // The lower-case "aws" still maps to the resource name, so the code is compared
            // without regard to case.
            Assert.Equal(CoreRes.RES_AWSName, InstallationHelper.GetModuleDescription(Row("aws")));
            Assert.Equal(CoreRes.RES_DCName, InstallationHelper.GetModuleDescription(Row("AUP")));
            // A null row throws ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => InstallationHelper.GetModuleDescription(null));
        }

        [Fact]
        public void FileCheckSumIsOkComparesTheMd5()
        {
            string folder = TestEnvironment.NewFolder(), file = Path.Combine(folder, "package.zip");
            File.WriteAllText(file, "abc");
            // The expected digest is given as lower-case hex.
            Assert.True(FileHelper.FileCheckSumIsOk(file, "900150983cd24fb0d6963f7d28e17f72"));
            // The same digest in upper case is rejected, so the comparison is case-sensitive.
            Assert.False(FileHelper.FileCheckSumIsOk(file, "900150983CD24FB0D6963F7D28E17F72"));
            // A missing file gives false rather than an exception.
            Assert.False(FileHelper.FileCheckSumIsOk(file + ".missing", "900150983cd24fb0d6963f7d28e17f72"));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void LoggerWritesTheLogAndTheEventsInstallEventsReadsBack()
        {
            string folder = TestEnvironment.NewFolder();
            var log = new Logger();
            // The three calls give one module each outcome: finished, finished but needing a
            // reboot, and failed with a detail text.
            log.LogInstallEnd(true, false, "ERP", string.Empty);
            log.LogInstallEnd(true, true, "ADM", string.Empty);
            log.LogInstallEnd(false, false, "SQL", "exit code 3");
            log.AddStatusEvent("Setup", "done", InstallEventType.Info);
            // The error goes into the log text but adds no install event, as the event check below
            // shows.
            log.LogError("boom");
            log.WriteToFile(Path.Combine(folder, "Setup.log"));
            log.WriteEventsToFile(Path.Combine(folder, "InstallationEvents.Log"));

            string text = File.ReadAllText(Path.Combine(folder, "Setup.log"));
            // The log holds the opening line, one formatted line per module outcome and the raw
            // error text.
            foreach (string line in new[] { CoreRes.RES_LogInit, string.Format(CoreRes.RES_InstallFinishedDetail, "ERP"), string.Format(CoreRes.RES_RebootNeededDetail, "ADM"), string.Format(CoreRes.RES_InstallFailedDetail, "SQL"), "boom" })
            {
                Assert.Contains(line, text);
            }

            InstallEvents events;
            using (var reader = File.OpenText(Path.Combine(folder, "InstallationEvents.Log")))
            {
                // The events file is the XML form of InstallEvents, so XmlSerializer can read it
                // back.
                events = (InstallEvents)new XmlSerializer(typeof(InstallEvents)).Deserialize(reader);
            }

            // The events keep their logging order, and each outcome maps to Success, Reboot or
            // Error.
            Assert.Equal(new[] { "ERP Success", "ADM Reboot", "SQL Error", "Setup Info" }, events.Events.Select(e => e.Entity + " " + e.EventType));
            // The failed module's event holds the general failure text, not the detail that was
            // passed in.
            Assert.Equal(CoreRes.RES_InstallFailed, events.Events[2].Message);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void SetProxySettingsTakesTheProxyAttributes()
        {
            var config = new AutoUpdateConfiguration();
            // proxyConfig='1' turns the proxy on, and the other attributes each fill one field.
            var modules = XElement.Parse("<productsConfig proxyConfig='1' proxyConfig_Server='proxy.local' proxyConfig_Port='3128' proxyConfig_User='bob' proxyConfig_Password='pw' proxyConfig_Domain='CORP'/>");
            DeploymentCenterHelper.SetProxySettings(modules, config);
            var proxy = config.ProxyConfig;
            // The port is parsed to a long, 3128L.
            Assert.Equal(new object[] { true, "proxy.local", 3128L, "bob", "pw", "CORP" }, new object[] { proxy.Enabled, proxy.Server, proxy.Port, proxy.Login, proxy.Password, proxy.Domain });

            modules.SetAttributeValue("proxyConfig_User", string.Empty);
            modules.SetAttributeValue("proxyConfig_Password", null);
            // The same configuration object is reused, so each call overwrites the proxy settings.
            DeploymentCenterHelper.SetProxySettings(modules, config);
            Assert.True(config.ProxyConfig.Enabled);
            // An empty user name becomes a null login, and the proxy stays enabled.
            Assert.Null(config.ProxyConfig.Login);

            DeploymentCenterHelper.SetProxySettings(new XElement("productsConfig"), config);
            // Without the attributes, the proxy is turned off.
            Assert.False(config.ProxyConfig.Enabled);

            modules.SetAttributeValue("proxyConfig_Port", "x");
            // A port that is not a number throws FormatException, which SetProxySettings does not
            // catch.
            Assert.Throws<FormatException>(() => DeploymentCenterHelper.SetProxySettings(modules, config));
        }

        [Fact]
        public void ServiceHelperStopsAndStartsARecordedServiceAndLeavesAnUnknownOneAlone()
        {
            // The environment variable names a folder in which each service is a file holding its
            // state, so the tests can read that state back.
            string services = Environment.GetEnvironmentVariable("WIN32STUBS_SERVICES"), record = Path.Combine(services, "SbtService");
            Directory.CreateDirectory(services);
            File.WriteAllText(record, "Running");
            try
            {
                // Stopping a running service writes "Stopped" to its file, and starting it writes
                // "Running" back.
                ServiceHelper.ShutDownService("SbtService");
                Assert.Equal("Stopped", File.ReadAllText(record));
                ServiceHelper.StartService("SbtService");
                Assert.Equal("Running", File.ReadAllText(record));

                // A service with no file does not exist.
                Assert.False(ServiceHelper.ExistsService("SbtNoService"));
                ServiceHelper.ShutDownService("SbtNoService");
                ServiceHelper.StartService("SbtNoService");
                // Stopping and starting an unknown service throw nothing and create no file for
                // it.
                Assert.False(File.Exists(Path.Combine(services, "SbtNoService")));
            }
            finally
            {
                File.Delete(record);
            }
        }
    }
}
