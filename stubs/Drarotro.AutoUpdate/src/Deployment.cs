// Stand-in for the maker's Drarotro.AutoUpdate library (Engine.Entities, Engine.Deployment): installs a
// downloaded package as its release notes say, and records the installed version.
namespace Drarotro.AutoUpdate.Engine.Entities
{
    using System.Collections.Generic;

    /// <summary>How a release is installed: Internal on this machine; Update also keeps the package in the
    /// install folder's upgrade folder for the workstations.</summary>
    public enum InstallTypeEnum { Internal, Update }

    /// <summary>The application a release installs and where.</summary>
    public class ApplicationDefinition
    {
        /// <summary>Gets or sets the family.</summary>
        public string Family { get; set; }

        /// <summary>Gets or sets the line.</summary>
        public string Line { get; set; }

        /// <summary>Gets or sets the application (module).</summary>
        public string Application { get; set; }

        /// <summary>Gets or sets the install folder.</summary>
        public string InstallDir { get; set; }

        /// <summary>Gets or sets the package's folder under <see cref="InstallDir"/>.</summary>
        public string RelativePackagePath { get; set; }

        /// <summary>Gets or sets the upgrade folder under <see cref="InstallDir"/>.</summary>
        public string RelativeDayReleasePackagePath { get; set; }

        /// <summary>Gets or sets how it is installed.</summary>
        public InstallTypeEnum InstallType { get; set; }

        /// <summary>Gets or sets further properties.</summary>
        public Dictionary<string, string> ExtendedProperties { get; set; }
    }
}

namespace Drarotro.AutoUpdate.Engine.Deployment
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.IO.Compression;
    using System.Xml.Linq;
    using Drarotro.AutoUpdate.Core;
    using Drarotro.AutoUpdate.Core.Deploy;
    using Drarotro.AutoUpdate.Engine.Entities;
    using Drarotro.Hesiod.Core.Cryptography;
    using Microsoft.Win32;

    /// <summary>Kinds of release (the ReleaseTypeID number or name): an application's version, a fix over it, a prerequisite.</summary>
    public enum ReleaseType { Application = 1, SoftwareUpdate = 2, Requisit = 3 }

    /// <summary>How a package is set up: on this machine, single-machine or network.</summary>
    public enum SetupType { Local, Unico, Rede }

    /// <summary>The deployment engine's states.</summary>
    public enum AutoUpdateStatus { Installing, Installed, Error, Completed }

    /// <summary>Reads release types.</summary>
    public static class ReleaseTypeHelper
    {
        /// <summary>Returns the release type named or numbered by <paramref name="releaseTypeId"/>.</summary>
        public static ReleaseType GetReleaseType(string releaseTypeId) => StatusManager.Parse<ReleaseType>(releaseTypeId);
    }

    /// <summary>Reads setup types.</summary>
    public static class SetupTypeHelper
    {
        /// <summary>Returns the setup type named by <paramref name="setupType"/>.</summary>
        public static SetupType GetSetupType(string setupType) => StatusManager.Parse<SetupType>(setupType);
    }

    /// <summary>A status report: state, message, current step, number of steps, date.</summary>
    public class Status
    {
        /// <summary>Creates a report.</summary>
        public Status(AutoUpdateStatus status, string message, int current, int total, string date)
        {
            Text = string.Join("\t", date, status, current, total, message);
        }

        /// <summary>Gets the report as a tab-separated line.</summary>
        public string Text { get; }
    }

    /// <summary>Appends status reports to &lt;folder&gt;/Logs/AutoUpdateStatus.log (tab-separated lines).</summary>
    public class StatusManager
    {
        private readonly string file;

        /// <summary>Creates a reporter writing under the deployment center folder <paramref name="path"/>.</summary>
        public StatusManager(string path)
        {
            file = Path.Combine(DeployHelper.LocalPath(path ?? string.Empty), "Logs", "AutoUpdateStatus.log");
        }

        /// <summary>Records <paramref name="status"/>.</summary>
        public void ReportStatus(Status status)
        {
            lock (typeof(StatusManager))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
                File.AppendAllText(file, status.Text + Environment.NewLine);
            }
        }

        internal static T Parse<T>(string value) where T : struct =>
            Enum.TryParse(value, true, out T result) && Enum.IsDefined(typeof(T), result) ? result : throw new ArgumentException("Unknown " + typeof(T).Name + ": " + value);
    }

    /// <summary>
    /// Installs a downloaded package. The release notes (XML) give <c>CommandLine</c>, <c>Parameters</c> and an
    /// optional <c>Reboot</c> (true), and the root's <c>Version</c>, <c>FullName</c>, <c>InstallOrder</c> attributes.
    /// A zip package is extracted into the install folder and the command runs there; any other package runs in
    /// its download folder (the package itself when there is no command line). A relative command is looked
    /// for in the install folder, then the download folder; the command gets INSTALLDIR in its environment.
    /// Exit code 0 succeeds, 3010 succeeds and asks for a reboot. On success the version is recorded under
    /// <see cref="AutoUpdateRegistry.ApplicationsKeyPath"/>.
    /// </summary>
    public class DeployManager
    {
        private readonly string updaterPath, packageFile, notesFile, checkSum, timeOut;
        private readonly ApplicationDefinition application;
        private readonly StatusManager statusManager;
        private bool deployed;
        private Exception error;

        /// <summary>Creates the deploy of one release.</summary>
        public DeployManager(string urlPackage, ReleaseType releaseType, SetupType setupType, string updaterFullPathEXE, string tempPackageFilePath, string tempNotesPackageFilePath, string checkSum, ApplicationDefinition applicationToInstall, string restartServices, string timeOut, List<InstallTypeEnum> installTypes, StatusManager statusManager)
        {
            updaterPath = updaterFullPathEXE;

            // Read where the program downloaded them, through FileStream on the name given (under
            // MONO_IOMAP, XDocument.Load, ZipFile.OpenRead and File.Copy map a name with '\').
            packageFile = tempPackageFilePath;
            notesFile = tempNotesPackageFilePath;
            this.checkSum = checkSum;
            application = applicationToInstall;
            this.timeOut = timeOut;
            InstallTypes = installTypes ?? new List<InstallTypeEnum> { InstallTypeEnum.Internal };
            this.statusManager = statusManager;
        }

        /// <summary>Gets or sets how the release is installed.</summary>
        public List<InstallTypeEnum> InstallTypes { get; set; }

        /// <summary>Gets whether the installed release asks for a reboot.</summary>
        public bool NeedToReboot { get; private set; }

        /// <summary>Installs the release; a failure is kept for <see cref="ValidateDeploy"/>.</summary>
        public void Deploy()
        {
            deployed = true;
            try
            {
                Report(AutoUpdateStatus.Installing, packageFile);
                Install();
                Report(AutoUpdateStatus.Installed, packageFile);
            }
            catch (Exception ex)
            {
                error = ex;
                Report(AutoUpdateStatus.Error, ex.Message);
            }
        }

        /// <summary>Returns true when the deploy succeeded and throws its error when it failed; before
        /// <see cref="Deploy"/>, checks that the release notes on disk can be read.</summary>
        public bool ValidateDeploy()
        {
            if (!deployed)
            {
                XDocument.Parse(File.ReadAllText(notesFile));
            }
            else if (error != null)
            {
                throw new InvalidOperationException("Deploy of " + Path.GetFileName(packageFile) + " failed: " + error.Message, error);
            }

            return true;
        }

        private void Install()
        {
            if (!string.IsNullOrEmpty(checkSum) && new Md5FileChecksumGenerator().Generate(packageFile) != checkSum)
            {
                throw new InvalidDataException("Checksum mismatch: " + packageFile);
            }

            XElement notes = XDocument.Parse(File.ReadAllText(notesFile)).Root;
            string download = Path.GetDirectoryName(Path.GetFullPath(packageFile));
            string target = application == null ? download : Path.GetFullPath(DeployHelper.LocalPath(Path.Combine(application.InstallDir ?? string.Empty, application.RelativePackagePath ?? string.Empty)));
            string command = DeployHelper.LocalPath((string)notes.Element("CommandLine"));
            bool zip;
            using (var stream = File.OpenRead(packageFile))
            {
                zip = stream.ReadByte() == 'P' && stream.ReadByte() == 'K' && stream.ReadByte() == 3 && stream.ReadByte() == 4;
            }

            Directory.CreateDirectory(target);
            if (zip)
            {
                using (var archive = new ZipArchive(File.OpenRead(packageFile)))
                {
                    foreach (var entry in archive.Entries)
                    {
                        string file = Path.GetFullPath(Path.Combine(target, DeployHelper.LocalPath(entry.FullName)));
                        if (!file.StartsWith(target, StringComparison.Ordinal))
                        {
                            throw new InvalidDataException("Entry outside the install folder: " + entry.FullName);
                        }

                        Directory.CreateDirectory(Path.GetDirectoryName(file));
                        if (entry.Name.Length > 0)
                        {
                            entry.ExtractToFile(file, true);
                        }
                    }
                }
            }
            else if (string.IsNullOrEmpty(command))
            {
                command = packageFile;
            }

            string work = zip ? target : download;
            if (!string.IsNullOrEmpty(command))
            {
                foreach (string folder in new[] { work, download })
                {
                    if (File.Exists(Path.Combine(folder, command)))
                    {
                        command = Path.Combine(folder, command);
                        break;
                    }
                }

                var info = new ProcessStartInfo(command, (string)notes.Element("Parameters") ?? string.Empty) { WorkingDirectory = work, UseShellExecute = false };
                info.EnvironmentVariables["INSTALLDIR"] = target;
                using (var process = Process.Start(info))
                {
                    if (!process.WaitForExit(int.TryParse(timeOut, out int seconds) && seconds > 0 ? seconds * 1000 : -1))
                    {
                        process.Kill();
                        throw new TimeoutException(command + " did not end within " + seconds + " s");
                    }

                    if (process.ExitCode != 0 && process.ExitCode != 3010)
                    {
                        throw new InvalidOperationException(command + " " + info.Arguments + " ended with exit code " + process.ExitCode);
                    }

                    NeedToReboot = process.ExitCode == 3010 || "true".Equals((string)notes.Element("Reboot"), StringComparison.OrdinalIgnoreCase);
                }
            }

            if (application == null)
            {
                return;
            }

            if (InstallTypes.Contains(InstallTypeEnum.Update) && !string.IsNullOrEmpty(application.RelativeDayReleasePackagePath))
            {
                string upgrade = DeployHelper.LocalPath(Path.Combine(application.InstallDir, application.RelativeDayReleasePackagePath, application.Family, application.Line, application.Application));
                Directory.CreateDirectory(upgrade);
                File.WriteAllBytes(Path.Combine(upgrade, Path.GetFileName(packageFile)), File.ReadAllBytes(packageFile));
                File.WriteAllBytes(Path.Combine(upgrade, Path.GetFileName(notesFile)), File.ReadAllBytes(notesFile));
            }

            using (var key = Registry.LocalMachine.CreateSubKey(string.Join("\\", AutoUpdateRegistry.ApplicationsKeyPath, application.Family, application.Line, application.Application)))
            {
                key.SetValue("NAME", string.Join("\\", application.Family, application.Line, application.Application));
                key.SetValue("VERSION", (string)notes.Attribute("Version") ?? "0.0.0");
                key.SetValue("DESCRIPTION", (string)notes.Attribute("FullName") ?? application.Application);
                key.SetValue("INSTALLORDER", (string)notes.Attribute("InstallOrder") ?? "0");
                key.SetValue("INSTALLDIR", target);
            }

            if (!string.IsNullOrEmpty(updaterPath))
            {
                using (var key = Registry.LocalMachine.CreateSubKey(AutoUpdateRegistry.ServerKeyPath))
                {
                    key.SetValue("PATH", DeployHelper.LocalPath(updaterPath));
                }
            }
        }

        private void Report(AutoUpdateStatus status, string message) =>
            statusManager?.ReportStatus(new Status(status, message, 0, 0, DateTime.Now.ToString(System.Globalization.CultureInfo.InvariantCulture)));
    }
}
