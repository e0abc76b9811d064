/*
 * Reads and writes the installer's registry state, builds and checks silent setup runs, and
 * reports versions. Registry lookups open a key under HKLM, read one value through
 * GetRegistryString and close the key, choosing between server and client subtrees by an isServer
 * flag. Most of them turn a missing key or value into an empty string, -1, false or "0.0.0"
 * instead of throwing. GenerateIss writes a setup.iss answer file from a template.
 * ValidateInstallShieldDeploy judges a finished run from its result log and exit code, and then
 * deletes the logs. The selected option is kept encrypted through EncryptHelper, and the
 * parent-process lookup is handed to a separate helper executable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Drarotro.Hesiod.Core.Registry;
using System.Globalization;
using Drarotro.AutoUpdate.Core.Deploy;
using ICSharpCode.SharpZipLib.Zip;
using System.IO;
using Drarotro.AutoUpdate.Core;
using System.Security;
using Microsoft.Win32;
using System.Text;
using System.Text.RegularExpressions;

namespace SetupBusiness.Core
{
    /// <summary>
    /// Installation methods
    /// </summary>
    public static class InstallationHelper
    {
        
        /// <summary>
        /// Gets the parent exe.
        /// </summary>
        /// <returns>the parent application of the current process</returns>
        public static string GetParentExe()
        {
            // The lookup runs in SetupBusiness.ProcessHelper.exe, which is given the current
            // process ID, e.g. "GetParentFile 4312"; UseShellExecute must be false for standard
            // output to be redirected.
            System.Diagnostics.Process p = new System.Diagnostics.Process 
            {
                StartInfo = 
                {
                    FileName = "SetupBusiness.ProcessHelper.exe",
                    Arguments = string.Format("GetParentFile {0}", System.Diagnostics.Process.GetCurrentProcess().Id),
                    ErrorDialog = true,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                }
            };

            // Start throws if the helper executable cannot be started, and nothing here catches
            // it, so the exception reaches the caller.
            p.Start();

            // The text the helper writes is returned as it stands; CopySetupBusiness checks it
            // with File.Exists before using it as a path.
            string parentExe = p.StandardOutput.ReadToEnd();
            // Dispose frees the Process object's resources; it does not stop the helper.
            p.Dispose();

            return parentExe;
        }

        /// <summary>
        /// Copies the setup business.
        /// </summary>
        /// <param name="folder">The folder.</param>
        /// <param name="exename">The exename.</param>
        public static void CopySetupBusiness(string folder, string exename)
        {
            // Any exception from GetParentExe, such as a missing helper executable, is not caught
            // here.
            string parentExe = GetParentExe();

            // Empty output, or a path that does not exist on disk, ends the method without
            // copying.
            if (!string.IsNullOrEmpty(parentExe) && File.Exists(parentExe))
            {
                string exelocation = Path.Combine(folder, exename);

                // The comparison is ordinal and case-sensitive on the raw strings, so "C:\App" and
                // "c:\app\" count as different and the copy goes ahead; when the parent already
                // lives in exactly folder, nothing is copied.
                if (!Path.GetDirectoryName(parentExe).Equals(folder))
                {
                    // First delete the exe...
                    try
                    {
                        // The target is deleted first because File.Copy without overwrite throws
                        // when the destination exists; File.Delete itself does not throw for a
                        // missing file.
                        File.Delete(exelocation);
                        File.Copy(parentExe, exelocation);
                    }
                    catch 
                    {
                        // We don't really care if we cannot delete/copy the file ...
                    }
                }
            }
        }

        /// <summary>
        /// Adds the reboot needed flag.
        /// </summary>
        public static void AddRebootNeeded()
        {
            // The flag lives under HKLM RunOnce, so the key is opened for writing; OpenSubKey
            // returns null when the key does not exist, and then nothing is written.
            RegistryKey runKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce", true);

            if (runKey != null)
            {
                // The data is an empty string, because GetRebootNeeded looks only at whether the
                // value exists.
                runKey.SetValue("SetupBusiness_Restart", string.Empty, RegistryValueKind.String);
                runKey.Close();
            }
        }

        /// <summary>
        /// Gets the reboot needed flag.
        /// </summary>
        /// <returns>true if is needed false otherwise</returns>
        public static bool GetRebootNeeded()
        {
            // The key is opened writable even though it is only read, so this needs the same
            // rights as AddRebootNeeded.
            using (RegistryKey runKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce", true))
            {
                // An empty-string value still comes back as a non-null object, so the flag written
                // by AddRebootNeeded reads as true; a missing key gives false.
                return runKey != null && runKey.GetValue("SetupBusiness_Restart") != null;
            }
        }
        /// <summary>
        /// Sets the setup business selected option flag.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="option">The option.</param>
        /// <param name="isServer">if set to <c>true</c> [is server].</param>
        public static void SetSetupBusinessSelectedOption(string path, string option, bool isServer)
        {
            // Server and client settings live in two sibling subtrees under
            // RegistryProxy.ServicesRegKeyPath, and path is appended as it is, so it may name
            // nested subkeys separated by backslashes.
            string setupRegKeyPath = RegistryProxy.ServicesRegKeyPath + @"\Cegid AutoUpdate\Applications\" + path;

            if (!isServer)
            {
                setupRegKeyPath = RegistryProxy.ServicesRegKeyPath + @"\Cegid AutoUpdateClient\Applications\" + path;
            }

            // The key is opened writable and is not created if absent, so without an existing key
            // the option is dropped without any error.
            RegistryKey registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(setupRegKeyPath, true);
            if (registryKey != null)
            {
                // The option is stored as Base64 text of data protected with the local-machine
                // scope and the fixed entropy in EncryptHelper, so it is read back through
                // EncryptHelper.DecryptString on the same machine.
                registryKey.SetValue("OPT", EncryptHelper.EncryptString(EncryptHelper.ToSecureString(option)), RegistryValueKind.String);

                registryKey.Close();
            }
        }

        /// <summary>
        /// Gets the setup business selected option.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="isServer">if set to <c>true</c> [is server].</param>
        /// <returns>the selected option or -1 if invalid</returns>
        public static int GetSetupBusinessSelectedOption(string path, bool isServer)
        {
            // -1 is the answer for a missing key, for a missing or undecryptable value, and for
            // text that is not an integer.
            int val = -1;
            string setupRegKeyPath = RegistryProxy.ServicesRegKeyPath + @"\Cegid AutoUpdate\Applications\" + path;

            if (!isServer)
            {
                setupRegKeyPath = RegistryProxy.ServicesRegKeyPath + @"\Cegid AutoUpdateClient\Applications\" + path;
            }

            RegistryKey registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(setupRegKeyPath, false);
            if (registryKey != null)
            {
                // A missing "OPT" value reads as "", and DecryptString turns any failure into an
                // empty SecureString, so these cases reach TryParse as an empty string and give
                // -1; a stored "3" decrypts to "3" and returns 3.
                string option = EncryptHelper.ToInsecureString(EncryptHelper.DecryptString(GetRegistryString(registryKey, "OPT")));

                registryKey.Close();

                // TryParse sets val to 0 when it fails, so the explicit return is what keeps the
                // -1 result.
                if (!int.TryParse(option, out val)) 
                {
                    return -1;
                }
            }

            return val;
        }       
        
        /// <summary>
        /// Gets the server already configured modules.
        /// </summary>
        /// <param name="family">The family.</param>
        /// <param name="line">The line.</param>
        /// <param name="isServer">if set to <c>true</c> [is server].</param>
        /// <returns>A list of already configured modules</returns>
        public static IEnumerable<string> GetAlreadyConfiguredModules(string family, string line, bool isServer)
        {
            // Each subkey under the product line is reported as family_line_subkey; e.g. family
            // "F", line "L" and a subkey "M1" give "F_L_M1".
            List<string> configuredModulesList = new List<string>();
            string regPath = @"\Applications\" + family + @"\" + line;

            if (isServer)
            {
                regPath = @"Ixriren AutoUpdate" + regPath;
            }
            else
            {
                regPath = @"Ixriren AutoUpdateClient" + regPath;
            }

            // The path is relative to RegistryProxy.ServicesRegKeyPath; when the key does not
            // exist the list comes back empty, never null.
            RegistryKey setupregKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(RegistryProxy.ServicesRegKeyPath + @"\" + regPath, false);

            if (setupregKey != null)
            {
                foreach (string s in setupregKey.GetSubKeyNames())
                {
                    configuredModulesList.Add(family + "_" + line + "_" + s);
                }

                setupregKey.Close();
            }

            return configuredModulesList;
        }

        /// <summary>
        /// Gets the installation variable.
        /// </summary>
        /// <param name="modulesConfig">The modules config.</param>
        /// <param name="variable">The variable.</param>
        /// <param name="isServer">if set to <c>true</c> [is server].</param>
        /// <param name="application">The application.</param>
        /// <returns>the variable value or empty string if not found</returns>
        public static string GetInstallationVariable(XContainer modulesConfig, string variable, bool isServer, string application)
        {
            // Every exception inside the try, including the ArgumentNullException thrown just
            // below, is turned into an empty string, so a null modulesConfig also yields an empty
            // string.
            try
            {
                if (modulesConfig == null)
                {
                    throw new ArgumentNullException("modulesConfig");
                }

                // The product element must carry family and line attributes; if either is missing,
                // .Value is read on null and the resulting exception is caught, giving an empty
                // string.
                string family = modulesConfig.Element("product").Attribute("family").Value;
                string line = modulesConfig.Element("product").Attribute("line").Value;

                string serviceRegKeyPath = @"\Applications\" + family + @"\" + line;

                // An application name adds one more subkey level, e.g. family "F", line "L" and
                // application "A" give \Applications\F\L\A; a null or empty name stays at the line
                // level.
                if (!string.IsNullOrEmpty(application))
                {
                    serviceRegKeyPath = serviceRegKeyPath + @"\" + application;
                }

                // The server and client branches differ only in the subtree opened under
                // RegistryProxy.ServicesRegKeyPath; both return an empty string for a missing key
                // or value.
                if (isServer)
                {
                    RegistryKey registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(RegistryProxy.ServicesRegKeyPath + @"\Cegid AutoUpdate" + serviceRegKeyPath, false);
                    if (registryKey == null)
                    {
                        return string.Empty;
                    }
                    else
                    {
                        string retVal = GetRegistryString(registryKey, variable);
                        
                        registryKey.Close();
                        
                        return retVal;
                    }
                }
                else
                {
                    RegistryKey registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(RegistryProxy.ServicesRegKeyPath + @"\Cegid AutoUpdateClient" + serviceRegKeyPath, false);
                    if (registryKey == null)
                    {
                        return string.Empty;
                    }
                    else
                    {
                        string retVal = GetRegistryString(registryKey, variable);
                        
                        registryKey.Close();
                        
                        return retVal;
                    }
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the Windows service variable.
        /// </summary>
        /// <param name="variable">The variable.</param>
        /// <returns>the variable value or empty string if not found</returns>
        public static string GetWindowsServiceVariable(string variable)
        {
            // Windows service settings come from RegistryProxy.PwsRegistryKeyPath, with an empty
            // string for a missing key or value; unlike GetInstallationVariable, exceptions from
            // opening the key are not caught.
            RegistryKey registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(RegistryProxy.PwsRegistryKeyPath, false);
            if (registryKey == null)
            {
                return string.Empty;
            }

            string retVal = GetRegistryString(registryKey, variable);

            registryKey.Close();

            return retVal;
        }
      
        /// <summary>
        /// Gets the app version.
        /// </summary>
        /// <param name="family">The family.</param>
        /// <param name="line">The line.</param>
        /// <param name="application">The application.</param>
        public static string GetAppVersion(string family, string line, string application)
        {
            RegistryKey registryKey = null;

            // The arguments are checked before the try, so a null argument throws instead of
            // becoming "0.0.0".
            if (family == null)
            {
                throw new ArgumentNullException("family");
            }

            if (application == null)
            {
                throw new ArgumentNullException("application");
            }

            if (line == null)
            {
                throw new ArgumentNullException("line");
            }

            try
            {
                // The code is matched case-insensitively: "AUC" and "AUP" read the client and
                // server roots, "AWS" reads the service key, and any other code reads its own
                // subkey, e.g. family "F", line "L" and "App" give ...\Applications\F\L\App.
                switch (application.ToUpperInvariant())
                {
                    case "AUC":
                        registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(RegistryProxy.ServicesRegKeyPath + @"\Cegid AutoUpdateClient", false);
                        break;

                    case "AUP":
                        registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(RegistryProxy.ServicesRegKeyPath + @"\Cegid AutoUpdate", false);
                        break;

                    case "AWS":
                        registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(RegistryProxy.PwsRegistryKeyPath, false);
                        break;

                    default:
                        registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(RegistryProxy.ServicesRegKeyPath + @"\Cegid AutoUpdate\Applications\" + family + @"\" + line + @"\" + application, false);
                        break;
                }

                // A missing key leaves registryKey null, and a VERSION value that is not a string
                // makes the cast throw; both land in the catch and give "0.0.0", as does an empty
                // or missing value.
                string version = (string)registryKey.GetValue("VERSION");

                if (string.IsNullOrEmpty(version))
                {
                    registryKey.Close();
                    return "0.0.0";
                }

                registryKey.Close();
                registryKey = null;

                return version;
            }
            catch (Exception)
            {
                // The key is closed here as well, so a cast failure after a successful open does
                // not leave it open.
                if (registryKey != null)
                {
                    registryKey.Close();
                    registryKey = null;
                }

                return "0.0.0";
            }
        }

        /// <summary>
        /// Unzips the release package.
        /// </summary>
        /// <param name="updateFile">The update file.</param>
        /// <param name="unzipFolder">The unzip folder.</param>
        /// <returns>package folder</returns>
        public static string UnzipRelease(string updateFile, string unzipFolder)
        {
            // Any extraction failure, such as a missing or corrupt archive, returns an empty
            // string instead of the folder, so callers test for empty to detect failure.
            try
            {
                FastZip fastZip = new FastZip();
                fastZip.ExtractZip(updateFile, unzipFolder, string.Empty);

                return unzipFolder;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Generates the ISS file.
        /// </summary>
        /// <param name="installLocation">The install location.</param>
        /// <param name="application">The application.</param>
        /// <param name="relativePackagePath">The relative package path.</param>
        public static string GenerateIss(string installLocation, string application, string relativePackagePath, string issFolder)
        {
            StreamReader streamReader = null;
            StreamWriter streamWriter = null;
            FileStream fileStream = null;

            try
            {
                // The template name joins application and relativePackagePath with no separator,
                // e.g. "ABC" and "Srv" give ABCSrv.iss in issFolder; the output is always
                // setup.iss in the same folder.
                string issTemplate = application + relativePackagePath + ".iss";
                issTemplate = Path.Combine(issFolder, issTemplate);

                string issLocation = Path.Combine(issFolder, "setup.iss");

                if (File.Exists(issLocation))
                {
                    File.Delete(issLocation);
                }

                // There is no catch, so a missing template makes the StreamReader throw to the
                // caller after any old setup.iss has already been deleted.
                streamReader = new StreamReader(issTemplate);
                fileStream = new FileStream(issLocation, FileMode.Create, FileAccess.Write);
                // The output is encoded in Windows code page 1252, whatever encoding the template
                // was read with.
                streamWriter = new StreamWriter(fileStream, Encoding.GetEncoding(1252));

                while (!streamReader.EndOfStream)
                {
                    string line = streamReader.ReadLine();
                    // Every <word> tag on a line counts; a TAG_PATH among them decides the line.
                    MatchCollection match = Regex.Matches(line, @"<(\w+)>");
                    string tag = string.Empty;

                    // Once TAG_PATH has been seen it is kept, otherwise the last tag wins; e.g.
                    // "<A>x<TAG_PATH>y<B>" ends with TAG_PATH and "<A>x<B>" ends with B.
                    foreach (Match name in match)
                    {
                        if (!tag.Equals("TAG_PATH"))
                        {
                            tag = name.Groups[1].Value;
                        }
                    }

                    if (tag.Length > 0)
                    {
                        switch (tag)
                        {
                            case "TAG_PATH":
                                // The whole line is replaced, so any other text on a TAG_PATH line
                                // is dropped; e.g. an installLocation of C:\App writes
                                // "szDir=C:\App".
                                streamWriter.WriteLine(string.Format(CultureInfo.InvariantCulture, @"szDir={0}", installLocation));
                                break;
                            
                            default:
                                // Any other tags are removed from the line, and the rest of the
                                // line is kept.
                                streamWriter.WriteLine(Regex.Replace(line, @"<\w+>", string.Empty));
                                break;
                        }
                    }
                    else
                    {
                        // Lines with no tags are copied unchanged.
                        streamWriter.WriteLine(line);
                    }
                }

                // The writer is flushed here because the finally block closes only the file stream
                // and the reader, not the writer.
                streamWriter.Flush();

                return issLocation;
            }
            finally
            {
                // Closing the file stream releases setup.iss; the writer needs no separate close
                // once it has been flushed.
                if (fileStream != null)
                {
                    fileStream.Close();
                    fileStream = null;
                }

                streamWriter = null;

                if (streamReader != null)
                {
                    streamReader.Close();
                    streamReader = null;
                }
            }
        }

        /// <summary>
        /// Validates the install shield deploy - for installshield package only
        /// </summary>
        /// <param name="setupLog">The setup log.</param>
        /// <param name="ret">The ret.</param>
        /// <param name="restartNeeded">if set to <c>true</c> [restart needed].</param>
        /// <param name="error">The error.</param>
        /// <returns></returns>
        public static bool ValidateInstallShieldDeploy(string setupLog, long ret, ref bool restartNeeded, out string error)
        {
            // A restart flag already set by the caller stays true; only a false flag is recomputed
            // from the logs, and the result goes back through the ref parameter.
            if (!restartNeeded)
            {
                restartNeeded = IsRestartNeeded(setupLog, DeployHelper.WindowsTempFolder + @"Setup.Log");
            }

            error = string.Empty;

            bool retVal;

            // Errors found in the setup log take precedence over the exit code, so even ret 0
            // gives false when the log reports a failure or is missing.
            if (CheckForSetupErrors(out error, setupLog))
            {
                retVal = false;
            }
            else if (ret == 0)
            {
                retVal = true;
            }
            else if (ret == 3010)
            {
                // Exit code 3010 counts as success but forces a restart; any code other than 0 or
                // 3010 gives false even when the log shows no error.
                retVal = true;
                restartNeeded = true; // restart on 3010 return type...
            }
            else
            {
                retVal = false;
            }

            // Both logs are removed whatever the outcome, so a second call for the same run finds
            // no log and reports failure; File.Delete does not throw for a missing file.
            File.Delete(DeployHelper.WindowsTempFolder + @"\setup.Log");
            File.Delete(setupLog);

            return retVal;
        }

        /// <summary>
        /// Gets the server application version.
        /// </summary>
        /// <param name="keyDisk">The drive.</param>
        /// <param name="serverPath">The server path.</param>
        /// <param name="line">The line.</param>
        /// <param name="application">The application.</param>
        /// <returns>version return 0.0.0 if none</returns>
        public static string GetServerAppVersion(string keyDisk, string serverPath, string line, string application)
        {
            try
            {
                // The file is serverPath\keyDisk\SetupRede\line\SetupN.ini, read from section
                // Servidor with key VERSAO_ plus application (e.g. "XYZ" reads VERSAO_XYZ),
                // passing "0.0.0" as the default; any exception also yields "0.0.0".
                string iniFile = Path.Combine(serverPath, keyDisk, "SetupRede", line, "SetupN.ini");

                return FileHelper.ReadIniFileString(iniFile, "Servidor", "VERSAO_" + application, "0.0.0");
            }
            catch (Exception)
            {
                return "0.0.0";
            }
        }
     
        /// <summary>
        /// Gets the module description.
        /// </summary>
        /// <param name="update">row update</param>
        /// <returns>the module name deduced from the module itself</returns>
        public static string GetModuleDescription(System.Data.DataRow update)
        {
            if (update == null)
            {
                throw new ArgumentNullException("update");
            }

            // Both columns are cast directly, so a DBNull in either one throws
            // InvalidCastException.
            string appCode = (string)update["application"];
            string retVal = (string)update["FullName"];

            // Only the AWS and AUP codes, compared case-insensitively, get a resource name; every
            // other row keeps its FullName.
            if (appCode.Equals("AWS", StringComparison.OrdinalIgnoreCase))
            {
                retVal = Properties.Resources.RES_AWSName;
            }
            else if (appCode.Equals("AUP", StringComparison.OrdinalIgnoreCase))
            {
                retVal = Properties.Resources.RES_DCName;
            }

            return retVal;
        }

        #region Private members

        /// <summary>
        /// Gets the registry string.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        private static string GetRegistryString(RegistryKey key, string value)
        {
            // A missing value gives an empty string; any other value goes through ToString, so a
            // DWORD of 5 reads as "5".
            object obj = key.GetValue(value);
            string retVal = string.Empty;

            if (obj != null)
            {
                retVal = obj.ToString();
            }

            return retVal;
        }    

        /// <summary>
        /// Checks for setup business errors.
        /// </summary>
        /// <param name="outError">The out error.</param>
        /// <param name="file">The file.</param>
        /// <returns></returns>
        private static bool CheckForSetupErrors(out string outError, string file)
        {
            // A true result means failure, with outError holding its message; a missing log counts
            // as a failure with an empty message.
            outError = string.Empty;

            if (!File.Exists(file))
            {
                return true;
            }

            // ResultCode in section ResponseResult holds the setup's result; an absent or empty
            // code counts as success.
            string errorVal = FileHelper.ReadIniFileString(file, "ResponseResult", "ResultCode", string.Empty);

            if (string.IsNullOrEmpty(errorVal))
            {
                return false;
            }

            // A code that is not an integer makes Convert.ToInt32 throw FormatException, which is
            // caught neither here nor in ValidateInstallShieldDeploy.
            int error = Convert.ToInt32(errorVal, CultureInfo.InvariantCulture);

            switch (error)
            {
                case 0:
                    return false;

                case -2:
                    outError = Properties.Resources.RES_CheckForSetupErrors_InvalidMode;
                    break;

                case -3:
                    // On NT platforms -3 is reported with its message; on other platforms it
                    // counts as success.
                    if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                    {
                        outError = Properties.Resources.RES_CheckForSetupErrors_InfoNotFoundInISSFile;
                    }
                    else
                    {
                        return false;
                    }
                    break;

                case -4:
                    outError = Properties.Resources.RES_CheckForSetupErrors_OutOfMemoryToInstall;
                    break;

                case -5:
                    outError = Properties.Resources.RES_CheckForSetupErrors_FileNotFound;
                    break;

                case -6:
                    outError = Properties.Resources.RES_CheckForSetupErrors_ImpossibleToWriteFile;
                    break;

                case -7:
                    outError = Properties.Resources.RES_CheckForSetupErrors_ImpossibleToWriteLog;
                    break;

                case -8:
                    outError = Properties.Resources.RES_CheckForSetupErrors_InvalidResponseFilePath;
                    break;

                case -9:
                    outError = Properties.Resources.RES_CheckForSetupErrors_InvalidTypeList;
                    break;

                case -10:
                    outError = Properties.Resources.RES_CheckForSetupErrors_InvalidTypeData;
                    break;

                case -11:
                    outError = Properties.Resources.RES_CheckForSetupErrors_UnknowErrorDuringInstall;
                    break;

                case -12:
                    // -12 is the reverse of -3: it counts as success on NT platforms and as an
                    // error elsewhere.
                    if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                    {
                        return false;
                    }

                    outError = Properties.Resources.RES_CheckForSetupErrors_DialogBoxOutOfOrder;
                    break;

                case -51:
                    outError = Properties.Resources.RES_CheckForSetupErrors_CouldntCreateDirectory;
                    break;

                case -52:
                    outError = Properties.Resources.RES_CheckForSetupErrors_ImpossibleToAccessDirectory;
                    break;

                // Any other nonzero code, e.g. -99 or 1, falls through to the generic install
                // error.
                default:
                    outError = Properties.Resources.RES_CheckForSetupErrors_ErrorInstallingApplication;
                    break;
            }

            return true;
        }

        /// <summary>
        /// Determines whether [is restart needed]
        /// </summary>
        /// <param name="installShieldLog">The install shield log.</param>
        /// <param name="log">The log.</param>
        /// <returns>true if yes false otherwise </returns>
        private static bool IsRestartNeeded(string installShieldLog, string log)
        {
            // The ResultCode read here is not kept; only the Restart value from the second log
            // decides the result.
            FileHelper.ReadIniFileString(installShieldLog, "ResponseResult", "ResultCode", string.Empty);

            string restartNeeded = FileHelper.ReadIniFileString(log, "Ixriren", "Restart", string.Empty);

            // Both halves require Restart to be exactly "1" and together cover every platform, so
            // the result is true exactly when the value is "1"; "0", "" or "yes" give false.
            if ((restartNeeded.Equals("1") && Environment.OSVersion.Platform != PlatformID.Win32Windows) ||
                 (restartNeeded.Equals("1") && Environment.OSVersion.Platform == PlatformID.Win32Windows))
            {
                return true;
            }

            return false;
        }
        #endregion
    }
}
