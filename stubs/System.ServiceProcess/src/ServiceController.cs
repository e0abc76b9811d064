// Stand-in for Windows' service manager as System.ServiceProcess shows it (Mono's own throws
// NotImplementedException on Linux). The services of this machine are the files of the folder
// named by $WIN32STUBS_SERVICES, or else of ~/.local/share/win32stubs/services: one file per
// service, named after it, holding its state (Stopped, Running, ...). A service without a file
// does not exist.
using System.ComponentModel;
using System.IO;
using System.Threading;

namespace System.ServiceProcess
{
    /// <summary>States of a service, with Windows' values.</summary>
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7,
    }

    /// <summary>Thrown when a service does not reach a state in the time given.</summary>
    public class TimeoutException : SystemException
    {
        public TimeoutException(string message) : base(message) { }
    }

    /// <summary>A service of the record: its state is read and written on each call.</summary>
    public class ServiceController : Component
    {
        private readonly string serviceName;

        public ServiceController(string name)
        {
            serviceName = name;
        }

        /// <summary>The recorded state; a service with no record throws <see cref="InvalidOperationException"/>.</summary>
        public ServiceControllerStatus Status
        {
            get
            {
                string file = RecordFile();
                if (!File.Exists(file))
                {
                    throw new InvalidOperationException(string.Format("Service {0} was not found on computer '.'.", serviceName));
                }
                return (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), File.ReadAllText(file).Trim(), true);
            }
        }

        public void Start()
        {
            if (Status == ServiceControllerStatus.Running)
            {
                throw new InvalidOperationException(string.Format("Cannot start service {0} on computer '.'.", serviceName));
            }
            File.WriteAllText(RecordFile(), ServiceControllerStatus.Running.ToString());
        }

        public void Stop()
        {
            if (Status == ServiceControllerStatus.Stopped)
            {
                throw new InvalidOperationException(string.Format("Cannot stop {0} service on computer '.'.", serviceName));
            }
            File.WriteAllText(RecordFile(), ServiceControllerStatus.Stopped.ToString());
        }

        /// <summary>Waits until the service is in <paramref name="desiredStatus"/>, or throws <see cref="TimeoutException"/>.</summary>
        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            DateTime end = DateTime.UtcNow + timeout;
            while (Status != desiredStatus)
            {
                if (DateTime.UtcNow >= end)
                {
                    throw new TimeoutException("Time out has expired and the operation has not been completed.");
                }
                Thread.Sleep(250);
            }
        }

        private string RecordFile()
        {
            string folder = Environment.GetEnvironmentVariable("WIN32STUBS_SERVICES");
            if (string.IsNullOrEmpty(folder))
            {
                folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local/share/win32stubs/services");
            }
            return Path.Combine(folder, serviceName);
        }
    }
}
