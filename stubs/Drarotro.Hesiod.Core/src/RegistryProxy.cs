// Stand-in for the maker's Drarotro.Hesiod.Core library (Registry): the vendor's registry key paths.
namespace Drarotro.Hesiod.Core.Registry
{
    /// <summary>
    /// Registry key paths, relative to HKEY_LOCAL_MACHINE.
    /// </summary>
    public static class RegistryProxy
    {
        /// <summary>
        /// The vendor key under which the services keep their settings.
        /// </summary>
        public const string ServicesRegKeyPath = @"SOFTWARE\Ixriren";

        /// <summary>
        /// The Windows service's key (WindowsService300) under the vendor key.
        /// </summary>
        public const string PwsRegistryKeyPath = ServicesRegKeyPath + @"\WindowsService300";
    }
}
