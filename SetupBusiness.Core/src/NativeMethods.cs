/*
 * Declares Win32 imports for window messages, window lookup and process snapshots, and finds a
 * process's parent by walking a process snapshot. ParentProcessId takes a snapshot of running
 * processes and wraps its handle in SafeSnapshotHandle, so a using block closes it. It then steps
 * through the entries with Process32First and Process32Next until one has the requested ID. The
 * string constants are hexadecimal language IDs that LocationHelper picks from by culture.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.ComponentModel;
using System.Security.Permissions;
using Microsoft.Win32.SafeHandles;

namespace SetupBusiness.Core
{
    public static partial class NativeMethods
    {
        /// <summary>
        /// In the Windows headers 0xA1 is WM_NCLBUTTONDOWN and 2 is HTCAPTION.
        /// </summary>
        public const int WmnclButtonDown = 0xA1;
        public const int Htcaption = 2;
        /// <summary>
        /// Each culture constant is a language ID in hex, e.g. "0416" is 0x416 = 1046, the LCID
        /// that LocationHelper maps to Iscultbr; "0009" carries only the primary English language.
        /// </summary>
        public const string Iscultpt = "0816";
        public const string Iscultbr = "0416";
        public const string Isculten = "0009";
        public const string Iscultes = "040a";
        public const string Iscultfr = "040c";
        /// <summary>
        /// This is the last error Process32First leaves when the snapshot holds no processes;
        /// ParentProcessId then returns -1 instead of throwing.
        /// </summary>
        private const int ERROR_NO_MORE_FILES = 18;

        [DllImport("user32.dll")]
        internal static extern IntPtr SendMessage(int hWnd, int msg, int wParam, int lParam);

        [DllImport("user32.dll")]
        internal static extern bool ReleaseCapture();

        [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
        internal static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr w, IntPtr l);

        /// <summary>
        ///  Retrieves the parent process id.
        /// </summary>
        /// <param name="process">The process.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">process</exception>
        internal static int ParentProcessId(this Process process)
        {
            if (process == null)
            {
                throw new ArgumentNullException("process");
            }

            return ParentProcessId(process.Id);
        }

        /// <summary>
        /// Retrieves the Parent process Id.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        internal static int ParentProcessId(int id)
        {
            PROCESSENTRY32 peInfo = new PROCESSENTRY32();
            // dwSize must hold the marshaled size before Process32First is called, or the call
            // fails; Marshal.SizeOf uses the declared layout, including the 260-character name.
            peInfo.dwSize = (uint)Marshal.SizeOf(typeof(PROCESSENTRY32));

            // The using block disposes the handle, which calls CloseHandle through
            // SafeSnapshotHandle.ReleaseHandle, on the early returns and throws as well.
            using (SafeSnapshotHandle hSnapshot = CreateToolhelp32Snapshot(SnapshotFlags.Process, (uint)id))
            {
                if (hSnapshot.IsInvalid)
                {
                    // An invalid handle (-1) means the snapshot failed; the parameterless
                    // Win32Exception picks up the last Win32 error, which is recorded because the
                    // import sets SetLastError.
                    throw new Win32Exception();
                }

                if (!Process32First(hSnapshot, ref peInfo))
                {
                    int ret = Marshal.GetLastWin32Error();
                    if (ret == ERROR_NO_MORE_FILES)
                    {
                        return -1;
                    }

                    throw new Win32Exception(ret);
                }

                // Entries are compared by ID one at a time, so the loop ends at the first match or
                // when Process32Next returns false at the end of the list; no match returns -1.
                do
                {
                    if ((int)peInfo.th32ProcessID == id)
                    {
                        return (int)peInfo.th32ParentProcessID;
                    }
                }
                while (Process32Next(hSnapshot, ref peInfo));
            }

            return -1;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct PROCESSENTRY32
        {
            internal uint dwSize;
            internal uint cntUsage;
            internal uint th32ProcessID;
            internal IntPtr th32DefaultHeapID;
            internal uint th32ModuleID;
            internal uint cntThreads;
            internal uint th32ParentProcessID;
            internal int pcPriClassBase;
            internal uint dwFlags;
            /// <summary>
            /// The name is marshaled as an inline array of 260 characters, matching the fixed size
            /// of the native buffer.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            internal string szExeFile;
        }

        [Flags]
        private enum SnapshotFlags : uint
        {
            HeapList = 0x00000001,
            Process = 0x00000002,
            Thread = 0x00000004,
            Module = 0x00000008,
            Module32 = 0x00000010,
            All = (HeapList | Process | Thread | Module),
            Inherit = 0x80000000,
            NoHeaps = 0x40000000
        }

        /// <summary>Receives snapshot handles.</summary>
        [System.Security.SuppressUnmanagedCodeSecurity]
        [HostProtection(SecurityAction.LinkDemand, MayLeakOnAbort = true)]
        internal sealed class SafeSnapshotHandle : SafeHandleMinusOneIsInvalid
        {
            [DllImport("kernel32.dll", ExactSpelling = true, CharSet = CharSet.Auto, SetLastError = true)]
            [System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
            private static extern bool CloseHandle(IntPtr handle);
            /// <summary>
            /// The marshaler needs this parameterless constructor to build the handle object that
            /// CreateToolhelp32Snapshot returns.
            /// </summary>
            internal SafeSnapshotHandle()
                : base(true)
            {
            }

            [System.Security.SecurityCritical]
            internal SafeSnapshotHandle(IntPtr handle)
                : base(true)
            {
                this.SetHandle(handle);
            }

            /// <summary>
            /// This runs once, when the handle is disposed or finalized; base(true) makes this
            /// object the owner of the handle, so it is closed here.
            /// </summary>
            protected override bool ReleaseHandle()
            {
                return CloseHandle(handle);
            }
        }

        [DllImport("kernel32.dll", EntryPoint = "CreateToolhelp32Snapshot", SetLastError = true)]
        private static extern SafeSnapshotHandle CreateToolhelp32Snapshot(SnapshotFlags flags, uint id);

        [DllImport("kernel32.dll", EntryPoint = "Process32First", SetLastError = true)]
        private static extern bool Process32First(SafeSnapshotHandle hSnapshot, ref PROCESSENTRY32 lppe);

        [DllImport("kernel32.dll", EntryPoint = "Process32Next", SetLastError = true)]
        private static extern bool Process32Next(SafeSnapshotHandle hSnapshot, ref PROCESSENTRY32 lppe);

        [DllImport("USER32.DLL", CharSet = CharSet.Unicode)]
        internal static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        //Brings the thread that created the specified window into the foreground and activates the window. Keyboard input is directed to the window, and various visual cues are changed for the user. The system assigns a slightly higher priority to the thread that created the foreground window than it does to other threads.
        [DllImport("USER32.DLL")]
        internal static extern bool SetForegroundWindow(IntPtr hWnd);
      
        /*-----class end---------*/
    }
}
