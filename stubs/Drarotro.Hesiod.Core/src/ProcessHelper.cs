// Stand-in for the maker's Drarotro.Hesiod.Core library (ProcessHelper): runs a program and waits for it.
namespace Drarotro.Hesiod.Core.ProcessHelper
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;

    /// <summary>
    /// Starts processes.
    /// </summary>
    public static class ProcessHelper
    {
        /// <summary>
        /// Runs <paramref name="exe"/> with <paramref name="args"/>, waits for it to end and returns its exit code.
        /// Off Windows, backslashes in the path become slashes and a managed (.NET) executable is started
        /// through <c>mono</c>, since Mono's binfmt handler may be absent; native files start directly.
        /// </summary>
        public static int ExecuteSyncCommand(string exe, string args)
        {
            if (exe == null) { throw new ArgumentNullException("exe"); }
            var info = new ProcessStartInfo(exe, args ?? string.Empty) { UseShellExecute = false, CreateNoWindow = true };
            if (Path.DirectorySeparatorChar == '/')
            {
                exe = exe.Replace('\\', '/');
                info.FileName = exe;
                if (IsManaged(exe))
                {
                    info.FileName = "mono";
                    info.Arguments = "\"" + exe + "\" " + info.Arguments;
                }
            }
            info.WorkingDirectory = Path.GetDirectoryName(Path.GetFullPath(exe));
            using (var p = Process.Start(info))
            {
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        private static bool IsManaged(string file)
        {
            try { AssemblyName.GetAssemblyName(file); return true; }
            catch (Exception) { return false; }
        }
    }
}
