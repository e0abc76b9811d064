using System;
using System.Runtime.InteropServices;
using System.Text;


namespace SetupBusiness.Core
{
    public static partial class NativeMethods
    {
        /// <summary>
        /// Flag definition for the share type
        /// </summary>
        internal enum ShareType : uint
        {
            /// <summary>
            /// Directory tree
            /// </summary>
            Stypedisktree = 0,
            /// <summary>
            /// Printer queue
            /// </summary>
            Stypeprintq = 1,
            /// <summary>
            /// Communication device
            /// </summary>
            Stypedevice = 2,
            /// <summary>
            /// Interprocess communication (IPC)
            /// </summary>
            Stypeipc = 3,
            /// <summary>
            /// Special share types used by server
            /// </summary>
            Stypespecial = 0x80000000    
        }
        
        #region structs
        /// <summary>
        /// The field order and types must follow the native SHARE_INFO_502 layout, because the
        /// struct is marshalled to NetShareAdd at level 502.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct ShareInfo502
        {
            [MarshalAs(UnmanagedType.LPWStr)]
            internal String shi502netname;      /* Sharename */
            internal UInt32 shi502type;         /* Flag specifying types of objects that can be shared. */
            [MarshalAs(UnmanagedType.LPWStr)]
            internal String shi502remark;		/* Remark text */
            internal Int32 shi502permissions;   /* Permissions */
            internal Int32 shi502maxuses;       /* Max uses */
            internal Int32 shi502currentuses;   /* Current uses */
            [MarshalAs(UnmanagedType.LPWStr)]
            internal String shi502path;         /* Path name */
            internal IntPtr shi502passwd;	    /* Password */
            internal Int32 shi502reserved;      /* Reserved */
            internal IntPtr shi502securitydescriptor;   /* Security Descriptor */
        }
        #endregion

        #region Kernel32.dll

        /// <summary>
        /// The caller must give lpReturnValue a capacity of nSize characters, because the native
        /// call writes into that buffer.
        /// </summary>
        [DllImport("KERNEL32.DLL", EntryPoint = "GetPrivateProfileStringW", CharSet = CharSet.Unicode, SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        internal static extern int GetPrivateProfileString(
            string lpAppName,
            string lpKeyName,
            string lpDefault,
            StringBuilder lpReturnValue,
            int nSize,
            string lpFilename);

        #endregion

        #region Netapi32.dll

        [DllImport("Netapi32.dll")]
        internal static extern int NetShareAdd(
            [MarshalAs(UnmanagedType.LPWStr)] string server,
            int level,
            IntPtr buf,
            IntPtr parmerr);

        #endregion

        #region Shlwapi.dll

        /// <summary>
        /// Imported by ordinal 437, so the entry point is chosen by number, not by name.
        /// </summary>
        [DllImport("shlwapi.dll", EntryPoint = "#437", SetLastError = true)]
        internal static extern bool IsOS(int os);

        #endregion
        /*-----class end---------*/
    }
}
