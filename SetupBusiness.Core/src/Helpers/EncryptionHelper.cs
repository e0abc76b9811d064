namespace SetupBusiness.Core.Helpers
{
    using System.Security.Cryptography;
    using System.Text;
    using Microsoft.Win32;
    using Drarotro.Hesiod.Cryptography300;
    using SetupBusiness.Security;

    /// <summary>
    /// Provides helper methods for working with encrypted credentials and protected data.
    /// </summary>
    internal static class EncryptionHelper
    {
        /// <summary>
        /// Retrieves the impersonation credentials from the registry.
        /// </summary>
        /// <param name="domain">The domain of the user.</param>
        /// <param name="login">The login name of the user.</param>
        /// <param name="password">The password of the user.</param>
        internal static void GetImpersonationCredentials(out string domain, out string login, out string password)
        {
            // Opened read-only under HKLM. If the key is absent, all three outputs stay empty.
            RegistryKey ixrirenKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Ixriren", false);

            // Outputs start empty rather than null, so callers get empty strings whenever nothing
            // can be decrypted.
            domain = string.Empty;
            login = string.Empty;
            password = string.Empty;

            byte[] encLogin = null;
            byte[] encDomain = null;
            byte[] encPassword = null;

            if (ixrirenKey != null)
            {
                // The cast throws InvalidCastException if a value is stored as anything other than
                // binary.
                encLogin = (byte[])ixrirenKey.GetValue("SVC_User");
                encDomain = (byte[])ixrirenKey.GetValue("SVC_Domain");
                encPassword = (byte[])ixrirenKey.GetValue("SVC_Password");

                // Decrypt only when all three values exist. Otherwise all outputs stay empty,
                // never a partial set.
                if (encLogin != null && encDomain != null && encPassword != null)
                {
                    // Decrypt encrypted values to return them.
                    domain = Encoding.Unicode.GetString(ProtectedData.Unprotect(encDomain, SetupBusiness.Security.EncryptionHelper.aditionalEntropy, DataProtectionScope.LocalMachine));
                    // Unprotect throws CryptographicException unless the entropy and machine scope
                    // match those used when the data was protected. The bytes are decoded as
                    // UTF-16.
                    login = Encoding.Unicode.GetString(ProtectedData.Unprotect(encLogin, SetupBusiness.Security.EncryptionHelper.aditionalEntropy, DataProtectionScope.LocalMachine));
                    password = Encoding.Unicode.GetString(ProtectedData.Unprotect(encPassword, SetupBusiness.Security.EncryptionHelper.aditionalEntropy, DataProtectionScope.LocalMachine));
                }

                ixrirenKey.Close();
            }
        }

        /// <summary>
        /// Sets the impersonation credentials in the registry.
        /// </summary>
        /// <param name="domain">The domain of the user.</param>
        /// <param name="login">The login name of the user.</param>
        /// <param name="password">The password of the user.</param>
        internal static void SetImpersonationCredentials(string domain, string login, string password)
        {
            new EncryptProtectedData300().SaveEncryptedUser(domain, login, password);
        }
    }
}
