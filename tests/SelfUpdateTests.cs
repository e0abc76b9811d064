/*
 * Runs a full copy of the program from a scratch folder against a local deployment center that
 * serves a newer SetupBusinessSetup.exe, then polls until the package file's bytes match the
 * served ones. The served copy is made different and newer before the server starts. The child
 * process gets its own Mono registry folder and path mapping through environment variables.
 * Dispose ends every process whose command line contains the folder, stops the server and deletes
 * both folders.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Xunit;

namespace SetupBusiness.Tests
{
    // Self-update: the wizard, started through its package, finds a newer setup on the deployment
    // center, downloads it into SetupBusinessUpdate and starts it, and the new setup's wizard
    // copies it over the old package.
    [Collection("Registry")]
    public class SelfUpdateTests : IDisposable
    {
        /// <summary>
        /// catalogue is the folder the deployment center serves: releases.xml plus
        /// setup/SetupBusinessSetup.exe.
        /// </summary>
        readonly string folder = TestEnvironment.NewFolder(), catalogue = TestEnvironment.NewFolder();
        Process server;

        public void Dispose()
        {
            Process.Start("pkill", "-f " + folder).WaitForExit();
            server?.Kill();
            Directory.Delete(folder, true);
            Directory.Delete(catalogue, true);
        }

        [Fact]
        public void PackageIsReplacedByANewerServedSetup()
        {
            foreach (string file in Directory.GetFiles(TestEnvironment.BinFolder))
            {
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            }
            string package = Path.Combine(folder, "SetupBusinessSetup.exe"), update = Path.Combine(folder, "SetupBusinessUpdate", "SetupBusinessSetup.exe");
            string served = Path.Combine(Directory.CreateDirectory(Path.Combine(catalogue, "setup")).FullName, "SetupBusinessSetup.exe");
            File.Copy(package, served);
            // A unique appended line makes the served bytes differ from the package, so matching
            // bytes at the end prove that a copy happened.
            File.AppendAllText(served, "served " + Guid.NewGuid());
            // Write times of two hours ago for the package and one hour ago for the served file
            // make the served file the newer one.
            File.SetLastWriteTimeUtc(package, DateTime.UtcNow.AddHours(-2));
            File.SetLastWriteTimeUtc(served, DateTime.UtcNow.AddHours(-1));
            File.WriteAllText(Path.Combine(catalogue, "releases.xml"), "<Releases />");
            server = TestEnvironment.StartDeploymentCenter(catalogue, out int port);

            string settings = Path.Combine(folder, "SetupBusiness.exe.config");
            XDocument doc = XDocument.Load(settings);
            XElement products = doc.Descendants("productsConfig").First();
            // The copied settings point at the local port before the package starts.
            products.SetAttributeValue("deploymentCenterService", $"http://127.0.0.1:{port}/DeploymentCenter/Service.svc");
            products.SetAttributeValue("latestSetupUrl", $"http://127.0.0.1:{port}/setup/SetupBusinessSetup.exe");
            doc.Save(settings);

            // Windows starts any downloaded .exe; here a file needs the execute bit, which the
            // download keeps when it overwrites an executable file.
            Directory.CreateDirectory(Path.GetDirectoryName(update));
            // An empty file is created first, so the download overwrites an existing executable
            // and keeps its execute bit.
            File.WriteAllText(update, string.Empty);
            Process.Start("chmod", $"+x \"{update}\" \"{package}\" \"{Path.Combine(folder, "SetupBusiness.ProcessHelper.exe")}\"").WaitForExit();

            var start = new ProcessStartInfo(package) { UseShellExecute = false, WorkingDirectory = folder };
            // MONO_IOMAP=all makes Mono map Windows-style paths and case, and MONO_REGISTRY_PATH
            // gives the child a registry inside the scratch folder.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(folder, "registry");
            Process.Start(start);

            byte[] expected = File.ReadAllBytes(served);
            var watch = Stopwatch.StartNew();
            // Polls every half second for up to 90 seconds. On a timeout the loop just ends and
            // the asserts below fail.
            while (!File.ReadAllBytes(package).SequenceEqual(expected) && watch.Elapsed < TimeSpan.FromSeconds(90))
            {
                System.Threading.Thread.Sleep(500);
            }

            // Both the downloaded update and the replaced package must equal the served bytes.
            Assert.Equal(expected, File.ReadAllBytes(update));
            Assert.Equal(expected, File.ReadAllBytes(package));
        }
    }
}
