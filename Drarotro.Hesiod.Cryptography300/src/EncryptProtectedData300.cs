/*
 * Encrypts a domain, user name and password with machine-scope DPAPI and writes each as a binary
 * value under one HKLM key, for COM clients calling through IEncryptProtectedData300.
 */
using Microsoft.Win32;
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace Drarotro.Hesiod.Cryptography300
{
    /// <summary>
    /// With ClassInterfaceType.None, COM clients see the method only through the default interface
    /// named below.
    /// </summary>
    [Guid("2A6B56E2-F74F-4F13-A76E-0D9F54AF86F2")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IEncryptProtectedData300))]
    [ComVisible(true)]
    public class EncryptProtectedData300 : IEncryptProtectedData300
    {
        #region Private Fields

        // prepare entropy
        private static byte[] s_aditionalEntropy = { 0, 0, 0, 0, 0, 0, 0 };

        private string svcPath = @"SOFTWARE\Ixriren";

        #endregion Private Fields

        #region Public Methods

        [ComVisible(true)]
        public void SaveEncryptedUser(String Domain, String User, String Password)
        {
            // Nulls become empty strings because Encoding.GetBytes throws on null; empty input is
            // still encrypted and written.
            if (Domain == null)
                Domain = string.Empty;
            if (User == null)
                User = string.Empty;
            if (Password == null)
                Password = string.Empty;

            // UTF-16LE uses two bytes per character, so "ab" becomes 4 bytes; readers must decode
            // with Encoding.Unicode.
            byte[] domain = Encoding.Unicode.GetBytes(Domain);
            byte[] user = Encoding.Unicode.GetBytes(User);
            byte[] password = Encoding.Unicode.GetBytes(Password);

            // LocalMachine scope lets any process on this machine decrypt the data, given the same
            // entropy bytes.
            byte[] protectedDomain = ProtectedData.Protect(domain, s_aditionalEntropy, DataProtectionScope.LocalMachine);
            byte[] protectedUser = ProtectedData.Protect(user, s_aditionalEntropy, DataProtectionScope.LocalMachine);
            byte[] protectedPassword = ProtectedData.Protect(password, s_aditionalEntropy, DataProtectionScope.LocalMachine);

            // OpenSubKey does not create the key, so it must already exist.
            RegistryKey BaseRegKey = Registry.LocalMachine.OpenSubKey(svcPath, true);
            BaseRegKey.SetValue("SVC_User", protectedUser, RegistryValueKind.Binary);
            BaseRegKey.SetValue("SVC_Password", protectedPassword, RegistryValueKind.Binary);

            BaseRegKey.SetValue("SVC_Domain", protectedDomain, RegistryValueKind.Binary);
        }

        #endregion Public Methods
    }
}
