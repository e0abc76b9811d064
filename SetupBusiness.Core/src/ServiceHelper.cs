using System;
using System.ServiceProcess;
using System.IO;
using System.Diagnostics;

namespace SetupBusiness.Core
{
    /// <summary>
    /// Service methods
    /// </summary>
    public static class ServiceHelper
    {
        /// <summary>
        /// Shuts down the service.
        /// </summary>
        /// <param name="serviceName">Name of the service.</param>
        public static void ShutDownService(string serviceName)
        {
            ServiceController service = null;

            try
            {
                if (ExistsService(serviceName))
                {
                    try
                    {
                        service = new ServiceController(serviceName);

                        // Stop only requests the stop; the service may still be running when this
                        // returns.
                        if (service.Status == ServiceControllerStatus.Running)
                        {
                            service.Stop();
                        }
                    }
                    catch
                    {
                        // Any failure to query or stop the service falls back to killing every
                        // process with the service executable's name, which can include unrelated
                        // processes with the same name.
                        ForceKillService(serviceName);
                    }
                }
            }
            finally 
            {
                if (service != null)
                {
                    service.Dispose();
                    service = null;
                }
            }

            
        }

        /// <summary>
        /// Starts the service.
        /// </summary>
        /// <param name="serviceName">Name of the service.</param>
        public static void StartService(string serviceName)
        {
            ServiceController service = null;

            try
            {
                if (ExistsService(serviceName))
                {
                    service = new ServiceController(serviceName);

                    // A service that is not exactly Stopped, for example StopPending, is left
                    // alone.
                    if (service.Status == ServiceControllerStatus.Stopped)
                    {
                        service.Start();
                    }
                }
            }
            finally
            {

                if (service != null)
                {
                    service.Dispose();
                    service = null;
                }
            }
        }

        /// <summary>
        /// Exists the service.
        /// </summary>
        /// <param name="serviceName">Name of the service.</param>
        /// <returns>
        /// true if exists false otherwise
        /// </returns>
        public static bool ExistsService(string serviceName)
        {
            ServiceController service = null;

            try
            {
                service = new ServiceController(serviceName);
                // ServiceController resolves the service lazily, so reading Status is what throws
                // for a nonexistent service.
                var temp = service.Status; // just to force the checking...
                
                return true;
            }
            catch (InvalidOperationException)
            {
                //nothing... the service doesn't exist so return false...
                return false;
            }
            finally
            {
                if (service != null)
                {
                    service.Dispose();
                    service = null;
                }
            }
        }

        /// <summary>
        /// Forces the shut down service.
        /// </summary>
        /// <param name="serviceName">Name of the service.</param>
        private static void ForceKillService(string serviceName)
        {
            try
            {
                // A quoted ImagePath is cut at its closing quote, so the arguments after it are
                // dropped; every failure is swallowed.
                string imagePath = GetServiceExecutable(serviceName);
                Process[] procs = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(imagePath.StartsWith("\"") ? imagePath.Split('"')[1] : imagePath));

                foreach (Process proc in procs)
                {
                    proc.Kill();
                }

            }
            catch
            { 
                // we don't really care...
            }
            
        }

        //http://social.msdn.microsoft.com/Forums/en-US/winservices/thread/623fd1cb-1aa0-49ea-82d0-cd193e77f58f
        /// <summary>
        /// Gets the service executable.
        /// </summary>
        /// <param name="serviceName">Name of the service.</param>
        /// <returns>the service execucuable name</returns>
        private static string GetServiceExecutable(string serviceName)
        {
            string serviceRegistry = @"SYSTEM\CurrentControlSet\Services\" + serviceName;

            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(serviceRegistry, false);
            
            // A missing key or ImagePath throws NullReferenceException, which ForceKillService
            // absorbs.
            string imagePath = key.GetValue("ImagePath").ToString();
            
            key.Close();

            return Environment.ExpandEnvironmentVariables(imagePath);
        }
    }
}
