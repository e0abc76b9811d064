using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using SetupBusiness.Core.Properties;

// Let us use Xml. elements
// ReSharper disable InconsistentNaming

namespace SetupBusiness.Core
{
    /// <summary>
    /// Class that will manage the auto update setup process
    /// </summary>
    public class SetupAutoUpdateManager : IDisposable
    {
        #region Private

        private bool disposed;
        /// <summary>
        /// Stores the configuration of the auto update settings
        /// </summary>
        private XElement modulesConfig;

        /// <summary>
        /// The file name of the new version of the setup
        /// </summary>
        private string setupFileName;

        /// <summary>
        /// The path were the new version of the setup will be downloaded
        /// </summary>
        private string targetSetupFilePath;

        /// <summary>
        /// Path of the application that will be updated that will be passed as a argument to the new updated setup version
        /// </summary>
        private string originalSetupFilePath;

        /// <summary>
        /// Manages the event logger.
        /// </summary>
        private Logger log;
        private bool isUpdateMode;
        #endregion

        public SetupAutoUpdateManager(Logger log, XElement modulesConfig, string setupFileName, bool isUpdateMode)
        {
            if (log == null)
            {
                throw new ArgumentNullException("log");
            }
            if (modulesConfig == null)
            {
                throw new ArgumentNullException("modulesConfig");
            }
            if (String.IsNullOrWhiteSpace(setupFileName))
            {
                throw new ArgumentNullException("setupFileName");
            }
            this.log = log;
            this.modulesConfig = modulesConfig;
            this.setupFileName = setupFileName;
            this.isUpdateMode = isUpdateMode;
        }

        /// <summary>
        /// Executes the steps necessary to perform the setup auto update
        /// </summary>
        /// <returns>True if the setup is updated and should restart the process. 
        /// False if the setup don't need to be updated or if the update fails.</returns>
        public bool ExecuteSetupAutoUpdate()
        {
            var needToUpdate = false;
            if (DownloadNewSetupFile())
            {
                Process.Start(targetSetupFilePath, @"/C:""" + setupFileName + @" """"" + originalSetupFilePath + @"""");
                needToUpdate = true;
            }
            return needToUpdate;
        }

        /// <summary>
        /// Downloads the new version of the setup and stores it in the current executable folder 
        /// </summary>
        /// <returns></returns>
        private bool DownloadNewSetupFile()
        {
            var newBaselineSetupLocation = Environment.GetCommandLineArgs().Contains("-debug")
                ? new Uri(modulesConfig.Attribute("latestSetupUrl").Value)
                : new Uri(modulesConfig.Attribute("latestSetupUrl").Value);
            try
            {
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(newBaselineSetupLocation);
                httpWebRequest.Credentials = CredentialCache.DefaultCredentials;
                httpWebRequest.Method = "GET";
                if (modulesConfig.Attribute("proxyConfig") != null)
                {
                    var proxy = new WebProxy(modulesConfig.Attribute("proxyConfig_Server").Value,
                        Convert.ToInt32(modulesConfig.Attribute("proxyConfig_Port").Value, CultureInfo.InvariantCulture));
                    if (modulesConfig.Attribute("proxyConfig_User") != null)
                    {
                        proxy.Credentials = new NetworkCredential(modulesConfig.Attribute("proxyConfig_User").Value,
                            modulesConfig.Attribute("proxyConfig_Password").Value,
                            modulesConfig.Attribute("proxyConfig_Domain").Value);
                    }
                    else
                    {
                        proxy.UseDefaultCredentials = true;
                    }
                    WebRequest.DefaultWebProxy = proxy;
                }

                using (var httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
                {
                    string updateDirectory = Path.Combine(Path.GetDirectoryName(originalSetupFilePath), "SetupBusinessUpdate");
                    targetSetupFilePath = Path.Combine(updateDirectory, setupFileName);
                    if (!Directory.Exists(updateDirectory))
                    {
                        Directory.CreateDirectory(updateDirectory);
                    }
                    using (var fileStream = File.Create(targetSetupFilePath))
                    {
                        using (var responseStream = httpWebResponse.GetResponseStream())
                        {
                            // ReSharper disable once PossibleNullReferenceException
                            responseStream.CopyTo(fileStream);
                        }
                    }
                }
                return true;
            }
            catch (Exception)
            {
                log.LogEvent(Resources.RES_NewSetupVersionDownloadFailed);
                return false;
            }
        }

        /// <summary>
        /// Compares the dates between the version of the setup in the client application and the version of the setup in the server
        /// </summary>
        /// <returns>True if there is a newer version available. Returns false in all other cases (error checking, local version is updated, etc)</returns>
        public bool CheckForNewSetupVersion()
        {
            var needUpdate = false;
            var newBaselineSetupLocation = Environment.GetCommandLineArgs().Contains("-debug") ?
                new Uri(modulesConfig.Attribute("latestSetupUrl").Value) :
                new Uri(modulesConfig.Attribute("latestSetupUrl").Value);
            try
            { 
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(newBaselineSetupLocation);
                httpWebRequest.Credentials = CredentialCache.DefaultCredentials;
                httpWebRequest.Method = "HEAD";
                httpWebRequest.Timeout = 3000;
                if (modulesConfig.Attribute("proxyConfig") != null)
                {
                    var proxy = new WebProxy(modulesConfig.Attribute("proxyConfig_Server").Value,
                        Convert.ToInt32(modulesConfig.Attribute("proxyConfig_Port").Value, CultureInfo.InvariantCulture));
                    if (modulesConfig.Attribute("proxyConfig_User") != null)
                    {
                        proxy.Credentials = new NetworkCredential(modulesConfig.Attribute("proxyConfig_User").Value,
                            modulesConfig.Attribute("proxyConfig_Password").Value,
                            modulesConfig.Attribute("proxyConfig_Domain").Value);
                    }
                    else
                    {
                        proxy.UseDefaultCredentials = true;
                    }
                    WebRequest.DefaultWebProxy = proxy;
                }

                using (var httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
                {
                    var fileInfo = GetCurrentSetupVersion();
                    if (fileInfo != null)
                    {
                        var formatStrings = new List<string>(){
                            @"ddd, dd MMM yyyy HH:mm:ss 'GMT'",
                            @"ddd, dd MMM yyyy HH:mm:ss 'UTC'"
                        };
                        var webServerSetupDate = DateTime.ParseExact(httpWebResponse.Headers.GetValues("Last-Modified")[0],
                            formatStrings.ToArray(), CultureInfo.InvariantCulture.DateTimeFormat,
                            DateTimeStyles.AssumeUniversal);
                        if (fileInfo.LastWriteTime < webServerSetupDate)
                        {
                            needUpdate = true;
                            originalSetupFilePath = fileInfo.FullName;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // The most likely reason for this exception is invalid configuration
                // so it's not worth logging it.
                needUpdate = false;
            }
            return needUpdate;
        }

        /// <summary>
        /// Gets the information of the file for the current executable version
        /// </summary>
        /// <returns>A object with the information of the current executable passed as a parameter, null if exception or file is not found</returns>
        private FileInfo GetCurrentSetupVersion()
        {
            FileInfo currentFileVersion = null;
            string parentExecutable = InstallationHelper.GetParentExe();
            //If we don't get a executable then it's setup that we start on UI
            if (!String.IsNullOrEmpty(parentExecutable))
            {
                if (!Path.GetFileName(parentExecutable).Equals("msvsmon.exe", StringComparison.OrdinalIgnoreCase) 
                    && !Path.GetFileName(parentExecutable).Equals("devenv.exe", StringComparison.OrdinalIgnoreCase) )
                {
                    currentFileVersion = new FileInfo(parentExecutable);
                }
            }
            else
            {
                var process = Process.GetCurrentProcess();
                if(process.MainModule.ModuleName.Equals(setupFileName, StringComparison.OrdinalIgnoreCase))
                {
                    currentFileVersion = new FileInfo(process.MainModule.FileName);
                }
            }
            return currentFileVersion;
        }

        /// <summary>
        /// Copy the downloaded setup file to the root of the unziped setup
        /// </summary>
        /// <param name="destinationExe"></param>
        public static void CopyDownloadedSetup(string destinationExe)
        {
            try
            {
                var parentExecutable = InstallationHelper.GetParentExe();
                if (!String.IsNullOrEmpty(parentExecutable))
                {
                    if (!Path.GetFileName(destinationExe).Equals(Path.GetFileName(parentExecutable), StringComparison.OrdinalIgnoreCase))
                    {
                        File.Delete(destinationExe);
                    }
                    File.Copy(parentExecutable, Path.Combine(Path.GetDirectoryName(destinationExe)
                        , Path.GetFileName(parentExecutable)), true);
                }
            }
            catch (Exception)
            {
                //We don't worry about it, because it's only about copying the latest setup to avoid CS481300
            }
        }

        #region IDisposable

        /// <summary>
        /// Standard Dispose method 
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose method for the class
        /// </summary>
        /// <param name="disposing">Whether the method should be disposing the class</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
            }
            disposed = true;
        }
        #endregion
    }
}
