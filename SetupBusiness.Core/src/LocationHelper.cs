using System.Threading;

namespace SetupBusiness.Core
{
    /// <summary>
    /// Locale helper class
    /// </summary>
    public static class LocationHelper
    {
        /// <summary>
        /// Gets the installshield location id.
        /// </summary>
        /// <value>
        /// The installshield location id.
        /// </value>
        public static string InstallshieldLocationId
        {
            get
            {
                // The match is on the exact LCID, so other regional variants of these languages
                // fall back to English.
                switch (Thread.CurrentThread.CurrentCulture.LCID)
                {
                    case 1046: // pt_br
                        return NativeMethods.Iscultbr;

                    case 2070: // pt
                        return NativeMethods.Iscultpt;
                    
                    case 1034: // spanish (sp)
                    case 3082:
                        return NativeMethods.Iscultes;

                    case 1036: // french (fr)
                        return NativeMethods.Iscultfr;

                    default: // default english (en - en_v1) or system default...
                        return NativeMethods.Isculten;
                }
            }
        }
    }
}
