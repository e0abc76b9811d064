/*
 * Checks the jobs that call into native Windows DLLs, which under Mono are answered by a native
 * library, and checks the setup package executable. xUnit builds a new instance for each test, so
 * each test gets its own temporary folder, and Dispose deletes it. Output starts a process and
 * returns its standard output. Package copies the setup package into that folder and puts a shell
 * script named mono first on PATH. The wizard launch that the package makes then runs the script
 * instead. The other tests reach the parent-process lookups, private NativeMethods calls, INI
 * reading, silent-install log checks and network share creation.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using SetupBusiness.Core;
using Xunit;

namespace SetupBusiness.Tests
{
    // The jobs that reach Windows' own DLLs, run under Mono through libwin32stubs.so, and the
    // setup package stand-in SetupBusinessSetup.exe.
    [Collection("Registry")]
    public class NativeStubsTests : IDisposable
    {
        /// <summary>
        /// The test output folder, which also holds the helper and package executables the tests
        /// launch.
        /// </summary>
        static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// A fresh folder named "sbn" plus a GUID, created when the instance is built.
        /// </summary>
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "sbn" + Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose() => Directory.Delete(dir, true);

        /// <summary>
        /// UseShellExecute must be false for redirection to work. The whole output is read before
        /// WaitForExit so that a full pipe cannot stall the child.
        /// </summary>
        static string Output(ProcessStartInfo start)
        {
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            using (var p = Process.Start(start))
            {
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }

        /// <summary>
        /// Runs the helper's GetParentFile verb under mono for the given process id and returns
        /// what it prints.
        /// </summary>
        static string GetParentFile(int pid) =>
            Output(new ProcessStartInfo("mono", $"\"{Path.Combine(Bin, "SetupBusiness.ProcessHelper.exe")}\" GetParentFile {pid}"));

        // A copy of the package beside a SetupBusiness.exe, and a "mono" first on PATH that runs
        // the given script instead, as the wizard would run, with the arguments the package gives it.
        ProcessStartInfo Package(string script, string arguments)
        {
            string package = Path.Combine(dir, "SetupBusinessSetup.exe"), mono = Path.Combine(dir, "bin", "mono");
            File.Copy(Path.Combine(Bin, "SetupBusinessSetup.exe"), package);
            // The empty SetupBusiness.exe only has to exist beside the package.
            File.WriteAllText(Path.Combine(dir, "SetupBusiness.exe"), "");
            Directory.CreateDirectory(Path.GetDirectoryName(mono));
            File.WriteAllText(mono, "#!/bin/sh\n" + script + "\n");
            // Both the script and the package copy must be executable; waiting ensures chmod has
            // finished before the package starts.
            Process.Start("chmod", $"+x \"{mono}\" \"{package}\"").WaitForExit();
            var start = new ProcessStartInfo(package, arguments);
            // Putting the script's folder in front of PATH makes any "mono" lookup by the package
            // find the script first.
            start.EnvironmentVariables["PATH"] = Path.GetDirectoryName(mono) + ":" + Environment.GetEnvironmentVariable("PATH");
            return start;
        }

        [Fact]
        public void GetParentFilePrintsTheParentExecutable()
        {
            // The sleeping child stays alive while its parent is queried, then is killed.
            using (var child = Process.Start("sleep", "30"))
            {
                // The child was started by this process, so its parent file is this process's main
                // module, the mono executable when running under Mono.
                Assert.Equal(Process.GetCurrentProcess().MainModule.FileName, GetParentFile(child.Id));
                child.Kill();
            }
            // Started by the package, the wizard finds the package as its parent.
            string mono = Process.GetCurrentProcess().MainModule.FileName, helper = Path.Combine(Bin, "SetupBusiness.ProcessHelper.exe");
            // The script execs the real mono on the helper with $$, the shell's own id. exec keeps
            // that id, so the helper asks for the parent of its own process, which the package
            // started. The package passes the helper's output through to this test.
            Assert.Equal(Path.Combine(dir, "SetupBusinessSetup.exe"), Output(Package($"exec \"{mono}\" \"{helper}\" GetParentFile $$", "")));
        }

        [Fact]
        public void FrmMainWin32CallsAnswer()
        {
            const BindingFlags Static = BindingFlags.Static | BindingFlags.NonPublic;
            // The methods are static and non-public, so they are looked up with explicit binding
            // flags and exact parameter types and invoked through reflection.
            Func<string, Type[], object[], object> call = (name, types, args) => typeof(NativeMethods).GetMethod(name, Static, null, types, null).Invoke(null, args);
            using (var child = Process.Start("sleep", "30"))
            {
                Assert.Equal(Process.GetCurrentProcess().Id, call("ParentProcessId", new[] { typeof(int) }, new object[] { child.Id }));
                child.Kill();
            }
            // A process id with no process behind it yields -1.
            Assert.Equal(-1, call("ParentProcessId", new[] { typeof(int) }, new object[] { int.MaxValue }));
            // With these arguments SetForegroundWindow and ReleaseCapture report true, and
            // SendMessage returns zero.
            Assert.True((bool)call("SetForegroundWindow", new[] { typeof(IntPtr) }, new object[] { IntPtr.Zero }));
            Assert.True((bool)call("ReleaseCapture", Type.EmptyTypes, null));
            Assert.Equal(IntPtr.Zero, call("SendMessage", new[] { typeof(IntPtr), typeof(uint), typeof(IntPtr), typeof(IntPtr) }, new object[] { IntPtr.Zero, 0xA1u, (IntPtr)2, IntPtr.Zero }));
        }

        [Fact]
        public void ReadIniFileStringReadsKeysOrGivesTheDefault()
        {
            string ini = Path.Combine(dir, "SetupN.ini");
            // The file holds a comment line, another section with the same key, and a section name
            // padded with spaces. The key is lower case, padded, and has a quoted value.
            File.WriteAllText(ini, "; versions\r\n[Other]\r\nVERSAO_APP=1.0\r\n[ Servidor ]\r\n versao_app = \"10.2.3\" \r\n");
            // Section and key are matched without regard to case or padding, the quotes are
            // stripped, and the 1.0 under [Other] is never returned.
            Assert.Equal("10.2.3", FileHelper.ReadIniFileString(ini, "servidor", "VERSAO_APP", "0.0.0"));
            // The same file given with backslashes in its path is still read.
            Assert.Equal("10.2.3", FileHelper.ReadIniFileString(ini.Replace('/', '\\'), "Servidor", "VERSAO_APP", "0.0.0"));
            // A missing key or a missing file both yield the default.
            Assert.Equal("0.0.0", FileHelper.ReadIniFileString(ini, "Servidor", "VERSAO_OTHER", "0.0.0"));
            Assert.Equal("0.0.0", FileHelper.ReadIniFileString(ini + ".none", "Servidor", "VERSAO_APP", "0.0.0"));
        }

        [Fact]
        public void ValidateInstallShieldDeployJudgesTheLog()
        {
            string log = Path.Combine(dir, "IS_setup.Log");
            // Writes a log with the given ResultCode, validates it with the given return code, and
            // returns success, the restart flag and the error text.
            Func<string, long, Tuple<bool, bool, string>> validate = (resultCode, ret) =>
            {
                File.WriteAllText(log, "[InstallShield Silent]\r\nVersion=v7.00\r\nFile=Log File\r\n[ResponseResult]\r\nResultCode=" + resultCode + "\r\n");
                bool restart = false;
                bool ok = InstallationHelper.ValidateInstallShieldDeploy(log, ret, ref restart, out string error);
                return Tuple.Create(ok, restart, error);
            };
            Assert.Equal(Tuple.Create(true, false, ""), validate("0", 0));
            // Return code 3010 still counts as success but sets the restart flag.
            Assert.Equal(Tuple.Create(true, true, ""), validate("0", 3010));
            // ResultCode -4 fails with a message, and the log file is deleted afterwards.
            var failed = validate("-4", 0);
            Assert.False(failed.Item1);
            Assert.NotEmpty(failed.Item3);
            Assert.False(File.Exists(log));
        }

        [Fact]
        public void CreateNetworkShareRecordsTheShareOnce()
        {
            // The variable names the file where the native library records shares; it is cleared
            // in finally so later tests see no share file.
            Environment.SetEnvironmentVariable("WIN32STUBS_SHARES", Path.Combine(dir, "shares"));
            try
            {
                Assert.Equal(NetworkShareHelper.NetError.Success, NetworkShareHelper.CreateNetworkShare("", dir, "SetupShare", "Setup", false));
                // The same name in another case on a named server is reported as a duplicate, so
                // names compare without regard to case.
                Assert.Equal(NetworkShareHelper.NetError.NetDuplicateShare, NetworkShareHelper.CreateNetworkShare("server", dir, "SETUPSHARE", "Setup", false));
                // With the last argument true, a second share named with a trailing "$" is
                // recorded.
                Assert.Equal(NetworkShareHelper.NetError.Success, NetworkShareHelper.CreateNetworkShare("", dir, "SetupShare", "Setup", true));
                Assert.Equal(NetworkShareHelper.NetError.NetUnknownDevDir, NetworkShareHelper.CreateNetworkShare("", Path.Combine(dir, "none"), "Other", "Setup", false));
                // Only the two successful calls leave lines, each holding a name and a folder
                // separated by a tab.
                Assert.Equal($"SetupShare\t{dir}\nSetupShare$\t{dir}\n", File.ReadAllText(Path.Combine(dir, "shares")));
            }
            finally
            {
                Environment.SetEnvironmentVariable("WIN32STUBS_SHARES", null);
            }
        }
    }
}
