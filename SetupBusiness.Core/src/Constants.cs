/*
 * Gathers the library's shared values in one static class: application and service codes,
 * lowercase key names from "family" to "module", install-type names and integer codes, and
 * registry names. Because each is const, callers compile the value into their own assemblies, so
 * changing one needs those assemblies rebuilt. Warning 1591, for undocumented public members, is
 * disabled around the file.
 */
#pragma warning disable 1591
namespace SetupBusiness.Core
{
    /// <summary>
    /// SetupBusiness.Core public constants.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// AUC application family name.
        /// </summary>
        public const string ApplicationAuc = "AUC";

        /// <summary>
        /// Name of the windows service for setup business.
        /// </summary>
        public const string WindowsServiceName = "IxrirenWindowsService300";

        /// <summary>
        /// Registry key for windows service configuration.
        /// </summary>
        public const string WindowsServiceRegKey = "WindowsService300";

        /// <summary>
        /// Family through Module are all-lowercase keys, unlike the capitalized Local, Unico, Rede
        /// and Upgrade below.
        /// </summary>
        public const string Family = "family";

        public const string Line = "line";

        public const string Group = "group";

        public const string ProductIndex = "productIndex";

        public const string Application = "application";

        public const string Product = "product";

        public const string Module = "module";

        public const string Local = "Local";

        public const string Unico = "Unico";

        public const string Rede = "Rede";

        public const string Upgrade = "Upgrade";

        /// <summary>
        /// Three-part version with every part zero.
        /// </summary>
        public const string EmptyVersion = "0.0.0";

        /// <summary>
        /// InstallRede, InstallMonoposto and InstallPosto are the distinct codes 0, 1 and 2.
        /// </summary>
        public const int InstallRede = 0;

        public const int InstallMonoposto = 1;

        public const int InstallPosto = 2;

        public const string FamilyWindowsServices = "AWS300";

        public const string LineWindowsServices = "LE";

        public const string ApplicationWindowsServices = "AWS";

        public const string ApplicationDeploymentCenter = "AUP";

        public const string AvoidProductsToDownload = "AvoidProductsToDownload";

        public const string SetupBusinessOption = "OPT";

        /// <summary>
        /// The escaped backslashes give a single-backslash subkey path; Windows runs each RunOnce
        /// value once at the next logon.
        /// </summary>
        public const string RunOncePath = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\RunOnce";

        public const string SetupBusinessRestart = "SetupBusiness_Restart";
    }
}
#pragma warning restore 1591
