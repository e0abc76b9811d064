/*
 * Finds the parent of a process and lists or kills running processes by main-module file name. For
 * the parent lookup, the overloads turn the current process or a process id into a handle, and
 * ntdll's NtQueryInformationProcess fills an instance of this struct. The parent id is then read
 * from that struct. GetProcessesInUse and KillProcessesInUse both walk Process.GetProcesses, match
 * each main module name against a '|'-separated list without regard to case, and dispose each
 * Process object when done with it.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System;

namespace SetupBusiness.ProcessHelper
{
    public struct ParentProcessUtilities
    {
        // These members must match PROCESS_BASIC_INFORMATION
        internal IntPtr Reserved1;
        internal IntPtr PebBaseAddress;
        internal IntPtr Reserved2_0;
        internal IntPtr Reserved2_1;
        internal IntPtr UniqueProcessId;
        /// <summary>
        /// Holds the parent's process id after the query. The field count and order fix the struct
        /// size passed as the buffer length.
        /// </summary>
        internal IntPtr InheritedFromUniqueProcessId;

        /// <summary>
        /// Returns an NTSTATUS, where 0 means success. Information class 0 asks for the basic
        /// information block that this struct mirrors.
        /// </summary>
        [DllImport("ntdll.dll")]
        private static extern int NtQueryInformationProcess(IntPtr processHandle, int processInformationClass, ref ParentProcessUtilities processInformation, int processInformationLength, out int returnLength);

        /// <summary>
        /// Gets the parent process of the current process.
        /// </summary>
        /// <returns>An instance of the Process class.</returns>
        public static Process GetParentProcess()
        {
            return GetParentProcess(Process.GetCurrentProcess().Handle);
        }

        /// <summary>
        /// Gets the parent process of specified process.
        /// </summary>
        /// <param name="id">The process id.</param>
        /// <returns>An instance of the Process class.</returns>
        public static Process GetParentProcess(int id)
        {
            // The using block disposes only this Process object once its handle has been queried.
            // The returned parent is a separate Process.
            using (Process process = Process.GetProcessById(id))
            {
                return GetParentProcess(process.Handle);
            }
        }

        /// <summary>
        /// Gets the parent process of a specified process.
        /// </summary>
        /// <param name="handle">The process handle.</param>
        /// <returns>An instance of the Process class.</returns>
        public static Process GetParentProcess(IntPtr handle)
        {
            var pbi = new ParentProcessUtilities();
            int returnLength;
            // Marshal.SizeOf gives six pointer sizes, for example 48 bytes in a 64-bit process, so
            // the call fills exactly this layout.
            int status = NtQueryInformationProcess(handle, 0, ref pbi, Marshal.SizeOf(pbi), out returnLength);
            // Any nonzero status ends the lookup with an exception carrying that value.
            if (status != 0)
                throw new Win32Exception(status);

            try
            {
                // GetProcessById throws ArgumentException when no running process has that id, for
                // example after the parent has exited, and that case yields null.
                return Process.GetProcessById(pbi.InheritedFromUniqueProcessId.ToInt32());
            }
            catch (ArgumentException)
            {
                // not found
                return null;
            }
        }

        /// <summary>
        /// Returns one label per match in the form "display name (module)". For example,
        /// "app.exe|tool.exe" with a running app.exe whose window is titled "Editor" gives "Editor
        /// (app.exe)".
        /// </summary>
        public static List<string> GetProcessesInUse(string queryModules)
        {
            var processesInUse = new List<string>();
            var allProcesses = Process.GetProcesses();
            foreach (var process in allProcesses)
            {
                // Any exception, such as one from reading MainModule of a process that cannot be
                // opened, drops the rest of that process's checks and moves to the next process.
                try
                {
                    foreach (string queryModule in queryModules.Split('|'))
                    {
                        if (queryModule.Equals(process.MainModule.ModuleName, StringComparison.OrdinalIgnoreCase))
                        {
                            string processNameToDisplay = string.Empty;
                            // The display name is the window title if there is one, else the
                            // file's product name, else the process name.
                            if (process.MainWindowTitle.Length > 0)
                            {
                                processNameToDisplay = process.MainWindowTitle;
                            }
                            else if (!string.IsNullOrEmpty(process.MainModule.FileVersionInfo.ProductName))
                            {
                                processNameToDisplay = process.MainModule.FileVersionInfo.ProductName;
                            }
                            else
                            {
                                processNameToDisplay = process.ProcessName;
                            }
                            processNameToDisplay += " (" + queryModule + ")";
                            // Identical labels, such as two instances with the same title, are
                            // listed once.
                            if (!processesInUse.Contains(processNameToDisplay))
                            {
                                processesInUse.Add(processNameToDisplay);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    // Runs whether or not the checks threw, so each Process object is disposed.
                    process.Dispose();
                }
            }
            return processesInUse;
        }

        /// <summary>
        /// Kills every process whose main-module file name equals one of the '|'-separated
        /// queryModules, compared case-insensitively, as GetProcessesInUse lists them.
        /// </summary>
        public static void KillProcessesInUse(string queryModules)
        {
            var allProcesses = Process.GetProcesses();
            foreach (var process in allProcesses)
            {
                // Each entry gets its own try, so a failure on one entry does not stop the checks
                // of the others.
                foreach (var queryModule in queryModules.Split('|'))
                {
                    try
                    {
                        // Reading MainModule throws for processes this one cannot open; those are
                        // skipped.
                        if (queryModule.Equals(process.MainModule.ModuleName, StringComparison.OrdinalIgnoreCase))
                        {
                            // Kill requests termination and returns without waiting for the
                            // process to exit.
                            process.Kill();
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                process.Dispose();
            }
        }
    }
}
