using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Drarotro.Platform.Security
{
    /// <summary>
    /// Provides helper methods to access information on windows registry
    /// </summary>
    public static class RegistryHelper
    {
        /// <summary>
        /// System's registry sub key path that indicates at which mode the current windows' sytem is (32bit or 64bit)
        /// </summary>
        private const string ArchitectureRegistryPath = @"SYSTEM\CurrentControlSet\Control\Session Manager\Environment";

        /// <summary>
        /// Lists sub keys for a given root path
        /// </summary>
        /// <param name="subKey">the subkey path</param>
        /// <returns>the keys found at the given sub key path</returns>
        public static IEnumerable<string> ListKeys(string subKey)
        {
            return ListKeys(subKey, null);
        }

        /// <summary>
        /// Lists sub keys for a given root path
        /// </summary>
        /// <param name="subKey">the subkey path</param>
        /// <param name="keyFilter">key filter function</param>
        /// <returns>the keys found at the given sub key path</returns>
        public static IEnumerable<string> ListKeys(string subKey, Func<string, bool> keyFilter)
        {
            using (var registryKey = Registry.LocalMachine.OpenSubKey(BuildSubKey(subKey)))
            {
                if (registryKey == null)
                {
                    return Enumerable.Empty<string>();
                }

                var result = registryKey.GetSubKeyNames();
                if (keyFilter != null)
                {
                    return result.Where(key => keyFilter(key));
                }
                return result;
            }
        }

        /// <summary>
        /// Reads a given key's name value from the windows Registry, from the Local Machine, and from a given sub key.
        /// </summary>
        /// <param name="registrySubkey">the subkey</param>
        /// <param name="key">the key's name</param>
        /// <returns></returns>
        public static string ReadErpRegistryValue(string registrySubkey, string key)
        {
            StringBuilder rSubKey = new StringBuilder(@"SOFTWARE\");

            if (Is64BitMode())
            {
                rSubKey.Append(@"Wow6432Node\");
            }

            rSubKey.Append(@"DRAROTRO\" + registrySubkey);

            return RegistryHelper.ReadRegistryValue(Registry.LocalMachine, rSubKey.ToString(), key);
        }

        /// <summary>
        /// Returns the erp's instance registry value in the local machine.
        /// </summary>
        /// <param name="erpVersion">The erp's version.</param>
        /// <param name="erpPlatform">The erp's platform.</param>
        /// <param name="instance">The instance.</param>
        /// <param name="key">Desired key.</param>
        /// <returns>The key's name value, empty it doesn't exist or given subkey wasn't found.</returns>
        public static string ReadErpRegistryKeyValue(string erpVersion, string erpPlatform, string instance, string key)
        {
            return ReadErpRegistryValue(GetRegistryFolder(erpVersion, erpPlatform) + @"\" + instance + @"\ADM", key);
        }

        /// <summary>
        /// Reads a given key's name value from the windows Registry and from a given sub key.
        /// </summary>
        /// <param name="registryKey">the base key</param>
        /// <param name="registrySubkey">the subkey</param>
        /// <param name="key">the key's name</param>
        /// <returns></returns>
        public static string ReadRegistryValue(RegistryKey registryKey, string registrySubkey, string key)
        {
            if (string.IsNullOrEmpty(registrySubkey) || string.IsNullOrEmpty(key) || registryKey == null)
            {
                return string.Empty;
            }

            try
            {
                using (var r = registryKey.OpenSubKey(registrySubkey))
                {
                    if (r == null)
                        return string.Empty;

                    return r.GetValue(key).ToString();
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }


        /// <summary>
        /// Returns the erp's registry key
        /// </summary>
        /// <param name="erpVersion">the erp's version</param>
        /// <param name="erpPlatform">the erp's platform</param>
        /// <returns>Registry key</returns>
        public static string GetRegistryFolder(string erpVersion, string erpPlatform)
        {
            StringBuilder registryKey = new StringBuilder("SG");

            switch (erpPlatform)
            {
                case "Executive":
                    registryKey.Append("E");
                    break;
                case "Professional":
                    registryKey.Append("P");
                    break;
                case "StarterEasy":
                    registryKey.Append("EZ");
                    break;
                case "Express":
                    registryKey.Append("EX");
                    break;
                case "Starter":
                    registryKey.Append("S");
                    break;
            }

            switch (erpVersion)
            {
                case "V100":
                    registryKey.Append("100");
                    break;

                case "V800":
                    registryKey.Append("800");
                    break;
                case "V760":
                    registryKey.Append("750");
                    break;

                case "V900":
                    registryKey.Append("900");
                    break;
            }
            return registryKey.ToString();
        }

        /// <summary>
        /// Builds sub key path based on the indication of the mode of current system
        /// </summary>
        /// <param name="subKey">sub key path</param>
        /// <returns>sub key path</returns>
        private static string BuildSubKey(string subKey)
        {
            StringBuilder rSubKey = new StringBuilder(@"SOFTWARE\");

            if (Is64BitMode())
            {
                rSubKey.Append(@"Wow6432Node\");
            }

            rSubKey.Append(subKey);

            return rSubKey.ToString();
        }

        /// <summary>
        /// Gets the value from the constant indicator the mode at which the system is running
        /// </summary>
        /// <returns>True if 64 bit mode</returns>
        private static bool Is64BitMode()
        {
            return !RegistryHelper.ReadRegistryValue(Registry.LocalMachine, ArchitectureRegistryPath, "PROCESSOR_ARCHITECTURE").Equals("x86");
        }
    }
}
