using System;
using System.Runtime.InteropServices;

namespace SetupBusiness.Core
{
    /// <summary>
    /// network shares related methods
    /// </summary>
       public static class NetworkShareHelper
    {
        /// <summary>
        /// Creates the network share.
        /// </summary>
        /// <param name="server">The server.</param>
        /// <param name="path">The path.</param>
        /// <param name="shareName">Name of the share.</param>
        /// <param name="shareDesc">The share desc.</param>
        /// <param name="admin">if set to <c>true</c> [admin].</param>
        /// <returns>Net Error</returns>
        public static NetError CreateNetworkShare(string server, string path, string shareName, string shareDesc, bool admin)
        {
            if (server == null)
            {
                throw new ArgumentNullException("server");
            }

            if (path == null)
            {
                throw new ArgumentNullException("path");
            }
           
            if (shareName == null)
            {
                throw new ArgumentNullException("shareName");
            }
            
            if (shareDesc == null)
            {
                throw new ArgumentNullException("shareDesc");
            }
       
            NativeMethods.ShareInfo502 shareInfo = new NativeMethods.ShareInfo502();

            // Creates a new regular network share.
            shareInfo.shi502netname = shareName;
            shareInfo.shi502type = (uint)NativeMethods.ShareType.Stypedisktree;

            if (admin)
            {
                // Creates a new create a special share.
                shareInfo.shi502type = (uint)NativeMethods.ShareType.Stypespecial;
                // The trailing $ hides the share from browse lists.
                shareInfo.shi502netname = shareName + "$";  // Add '$' to end of name. This overrides the shared name specifier.
            }
            
            shareInfo.shi502permissions = 0;                    // MSDN says this field is ignored for share-level security.
            shareInfo.shi502path = path;                        // Path to the local directory that is to be shared.
            shareInfo.shi502passwd = IntPtr.Zero;               // Password is ignored for user-level security.
            shareInfo.shi502remark = shareDesc;
            // -1 means no limit on concurrent connections.
            shareInfo.shi502maxuses = -1;                       // maximum number of concurrent connections that the share
            shareInfo.shi502securitydescriptor = IntPtr.Zero;	// A pointer to a SECURITY_DESCRIPTOR structure.
            
            string srvName = server;

            // An empty server name is passed through as is and means the local machine; otherwise
            // a leading \\ is added if it is absent.
            if (server.Length > 0)
            {
                srvName = server;
                // anexa '\' no server name...caso necessário...
                if (server[0] != '\\')
                {
                    srvName = @"\\" + server;
                }
            }

            // The buffer is freed right after the call; NetShareAdd does not keep it. If the call
            // throws, the buffer leaks.
            IntPtr bufPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(shareInfo));

            Marshal.StructureToPtr(shareInfo, bufPtr, false);
            var api = new Win32Api();
            int ret = api.NetShareAdd(srvName, 502, bufPtr, IntPtr.Zero);
            
            Marshal.FreeCoTaskMem(bufPtr);
            
            // Codes not listed in NetError are returned as undefined enum values.
            return (NetError)ret;
        }
  
        public enum NetError : int
        {
            Success = 0,
            //Win32 Specific
            NetErrorBase = 2100,
            NetUnknownDevDir = (NetErrorBase + 16),
            NetDuplicateShare = (NetErrorBase + 18),
            NetBufferTooSmall = (NetErrorBase + 23)            
        }
    }
}
