using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace System.Runtime.CompilerServices
{
    /// <summary>Marks the method the runtime calls when the module loads (C# 9).</summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}

namespace SetupBusiness.Tests
{
    /// <summary>
    /// What every test shares: Mono's registry in a folder of the run (fixed once, when the test
    /// assembly loads, before anything touches the registry), temp folders, and the deployment
    /// center stand-in started on a free port.
    /// </summary>
    internal static class TestEnvironment
    {
        /// <summary>The folder the test assembly runs from (the program's files are copied there).</summary>
        internal static readonly string BinFolder = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>The program as the tests run it: SetupBusiness.exe of the test's folder.</summary>
        internal static readonly string ProgramPath = Path.Combine(BinFolder, "SetupBusiness.exe");

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Initialize()
        {
            if (Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") == null)
            {
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(BinFolder, "registry"));
            }

            // The service manager stand-in's record: no service exists until a test records one.
            Environment.SetEnvironmentVariable("WIN32STUBS_SERVICES", Path.Combine(BinFolder, "services"));

            // Mono's Application.ExecutablePath is the process's first argument: the program's
            // settings (ExecutablePath + ".config") and start folder are then the ones it has when
            // started from this folder.
            mono_runtime_set_main_args(1, new[] { ProgramPath });
        }

        [DllImport("__Internal")]
        private static extern int mono_runtime_set_main_args(int argc, string[] argv);

        /// <summary>Creates an empty folder under the system temp folder.</summary>
        internal static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "sbt-" + Guid.NewGuid().ToString("N").Substring(0, 12));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>A TCP port nothing listens on.</summary>
        internal static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Starts a stand-in program of the test's folder under Mono and returns its process once it has
        /// printed its first line (it listens), or null when it ended without one.
        /// </summary>
        internal static Process StartStandIn(string program, string arguments)
        {
            var process = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(BinFolder, program) + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            return process.StandardOutput.ReadLine() != null ? process : null;
        }

        /// <summary>
        /// Starts the deployment center stand-in on a free port over the given catalogue and
        /// returns its process once it listens; the service URL is
        /// http://127.0.0.1:port/DeploymentCenter/Service.svc.
        /// </summary>
        internal static Process StartDeploymentCenter(string catalogue, out int port)
        {
            // A port taken between FreePort and the server's start ends the server at once: try
            // another one.
            for (int attempt = 1; ; attempt++)
            {
                port = FreePort();
                var process = StartStandIn("DeploymentCenter.exe", string.Format("--port {0} --catalogue \"{1}\"", port, catalogue));
                if (process != null)
                {
                    return process;
                }

                if (attempt == 3)
                {
                    throw new InvalidOperationException("The deployment center stand-in did not start.");
                }
            }
        }
    }
}
