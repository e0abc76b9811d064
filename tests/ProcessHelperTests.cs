using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace SetupBusiness.Tests
{
    public class ProcessHelperTests
    {
        // Runs SetupBusiness.ProcessHelper.exe as the wizard does and returns what it prints.
        static string Run(string command, string argument)
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SetupBusiness.ProcessHelper.exe");
            using (var p = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" {command} \"{argument}\"") { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                var output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }

        [Fact]
        public void FindsThenKillsProcessesByModuleName()
        {
            // A copy of sleep under a name no other program has (15 characters, the kernel's limit).
            string name = "sbt" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".exe";
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), name + ".d")).FullName;
            File.Copy("/bin/sleep", Path.Combine(dir, name));
            // Another program whose name merely starts with the same stem, as "apple" to "app.exe".
            string other = name.Substring(0, name.Length - 4) + "x";
            File.Copy("/bin/sleep", Path.Combine(dir, other));
            using (var sleeper = Process.Start(Path.Combine(dir, name), "60"))
            using (var survivor = Process.Start(Path.Combine(dir, other), "60"))
            {
                Assert.EndsWith($"({name})", Run("GetProcessesInUse", "none.exe|" + name.ToUpperInvariant()).ToLowerInvariant());
                Run("KillProcessesInUse", "none.exe|" + name);
                Assert.True(sleeper.WaitForExit(10000));
                Assert.False(survivor.HasExited);
                survivor.Kill();
                Assert.Equal("", Run("GetProcessesInUse", name));
            }
            Directory.Delete(dir, true);
        }

        [Fact]
        public void UnknownCommandPrintsError() => Assert.Equal("error", Run("Unknown", "x"));
    }
}
