using System;
using SetupBusiness.Core.Interfaces;

namespace SetupBusiness.Core
{
    public class Win32Api : IWin32Api
    {
        public int NetShareAdd(string strServer, int dwLevel, IntPtr buf, IntPtr parmerr)
        {
            return NativeMethods.NetShareAdd(strServer, dwLevel, buf, parmerr);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage(
            "Microsoft.Performance",
            "CA1822:MarkMembersAsStatic")]
        public bool IsWindowsSupported()
        {
            var version = Environment.OSVersion;

            // Only Windows NT kernel 6.2 and later 6.x releases pass this check. Without an
            // application manifest, newer Windows reports 6.2 here as well, so those systems also
            // pass. The Mono runtime, this build's Windows Forms host, is supported too.
            return (version.Platform == PlatformID.Win32NT && version.Version.Major == 6 && version.Version.Minor >= 2)
                || Type.GetType("Mono.Runtime") != null;
        }
    }
}
