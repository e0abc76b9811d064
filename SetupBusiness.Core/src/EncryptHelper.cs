using System;
using System.Security.Cryptography;
using System.Text;
using System.Security;
using System.Runtime.InteropServices;

namespace SetupBusiness.Core
{
    /// <summary>
    /// Encryption methods
    /// </summary>
    public static class EncryptHelper
    {
        /// <summary>
        /// Encrypts the string.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns>the encrypted string</returns>
        public static string EncryptString(SecureString input)
        {
            // The entropy "OPT" must match the entropy used in DecryptString, or Unprotect fails.
            // The text is encoded as UTF-16 before protection and Base64-encoded for registry
            // storage.
            return Convert.ToBase64String(
                ProtectedData.Protect(
                    Encoding.Unicode.GetBytes(ToInsecureString(input)),
                    Encoding.Unicode.GetBytes("OPT"),
                    DataProtectionScope.LocalMachine));
        }

        /// <summary>
        /// Decrypts the string.
        /// </summary>
        /// <param name="encryptedData">The encrypted data.</param>
        /// <returns>returns the decrypted secure string</returns>
        public static SecureString DecryptString(string encryptedData)
        {
            // Null, bad Base64 or data protected on another machine all fall back to an empty
            // SecureString, never an exception.
            try
            {
                byte[] decryptedData = ProtectedData.Unprotect(
                    Convert.FromBase64String(encryptedData),
                    Encoding.Unicode.GetBytes("OPT"),
                    DataProtectionScope.LocalMachine);
                return ToSecureString(Encoding.Unicode.GetString(decryptedData));
            }
            catch
            {
                return new SecureString();
            }
        }

        /// <summary>
        /// Converts to a secure string.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns>returns the secure string representation of the string passed as parameter</returns>
        public static SecureString ToSecureString(string input)
        {
            SecureString secure = new SecureString();
            // A null input throws here.
            foreach (char c in input)
            {
                secure.AppendChar(c);
            }

            // The result is read-only and cannot be appended to afterwards.
            secure.MakeReadOnly();

            return secure;
        }

        /// <summary>
        /// Converts to an insecure string.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns>the string version of the SecureString passed as parameter</returns>
        public static string ToInsecureString(SecureString input)
        {
            string returnValue = string.Empty;

            IntPtr ptr = Marshal.SecureStringToBSTR(input);

            try
            {
                returnValue = Marshal.PtrToStringBSTR(ptr);
            }
            finally
            {
                // The unmanaged copy is zeroed before it is freed, though the returned managed
                // string still holds the plain text.
                Marshal.ZeroFreeBSTR(ptr);
            }

            return returnValue;
        }
    }
}
