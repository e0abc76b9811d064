// Stand-in for the maker's Drarotro.Hesiod.Core library (service part): queries, starts and
// restarts a Windows service through System.ServiceProcess.ServiceController.
using System;
using System.ServiceProcess;

namespace Drarotro.Hesiod.Core
{
    /// <summary>Controls the Hesiod Windows service.</summary>
    public static class HesiodServiceController
    {
        /// <summary>True when the service is installed and running.</summary>
        public static bool IsServiceActive(string serviceName)
        {
            try
            {
                using (var sc = new ServiceController(serviceName))
                {
                    return sc.Status == ServiceControllerStatus.Running;
                }
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        /// <summary>Stops the service if running, then starts it, waiting up to <paramref name="timeoutMilliseconds"/> for each.</summary>
        public static void RestartService(string serviceName, int timeoutMilliseconds)
        {
            using (var sc = new ServiceController(serviceName))
            {
                if (sc.Status != ServiceControllerStatus.Stopped)
                {
                    sc.Stop();
                    sc.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMilliseconds(timeoutMilliseconds));
                }
                sc.Start();
                sc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMilliseconds(timeoutMilliseconds));
            }
        }

        /// <summary>Starts the service and waits up to <paramref name="timeoutMilliseconds"/> for it to run.</summary>
        public static void StartService(string serviceName, int timeoutMilliseconds)
        {
            using (var sc = new ServiceController(serviceName))
            {
                sc.Start();
                sc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMilliseconds(timeoutMilliseconds));
            }
        }
    }
}
