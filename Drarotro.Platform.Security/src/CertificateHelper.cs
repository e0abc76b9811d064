using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Drarotro.Platform.Security
{
    /// <summary>
    /// Helper methods to process our Certification file
    /// </summary>
    public static class CertificateHelper
    {
		/// <summary>
		/// Encryption password for DigitalCertificate
		/// </summary>
		private const string EncryptionPassword = "<ENCRYPTION_PASSWORD>";

        /// <summary>
        /// DigitalCertificate property name (stored on embedded Resources)
        /// </summary>
        private const string DigitalCertificateName = "KE16JEVjp3eH737e8S177";

        /// <summary>
        /// Certificate password
        /// </summary>
        private const string CertificatePassword = "<CERTIFICATE_PASSWORD>";

        private static readonly object lockSync = new object();




        /// <summary>
        /// Returns a X509Certificate based on the encrypted Resources file
        /// </summary>
        /// <returns></returns>
        public static X509Certificate2 GetCertificate()
		{
			// The caller check runs before the resource is read or anything is decrypted.
			Drarotro.Platform.Security.Functions.CheckCallingAssemblySecurity(Assembly.GetCallingAssembly());

            ResourceManager rm = new ResourceManager("Drarotro.Platform.Security.Properties.Resources", Assembly.GetExecutingAssembly());
            // MachineKeySet places the imported private key in the machine key store, not the
            // current user's profile.
            return GetCertificate(rm.GetString(DigitalCertificateName), X509KeyStorageFlags.MachineKeySet);
        }




        /// <summary>
        /// Returns a personal X509Certificate based on the encrypted Resources file
        /// </summary>
        /// <returns></returns>
        public static X509Certificate2 GetCertificatePersonal()
		{
			Drarotro.Platform.Security.Functions.CheckCallingAssemblySecurity(Assembly.GetCallingAssembly());

            ResourceManager rm = new ResourceManager("Drarotro.Platform.Security.Properties.Resources", Assembly.GetExecutingAssembly());
            // Same embedded resource as GetCertificate; only the key storage flag differs, here
            // UserKeySet.
            return GetCertificate(rm.GetString(DigitalCertificateName), X509KeyStorageFlags.UserKeySet);
        }




        /// <summary>
        /// Returns certificate
        /// </summary>
        /// <param name="encryptedDigitalCertificate">Certificate encrypted string</param>
        /// <param name="flags">Key storage flags</param>
        /// <returns>Certificate</returns>
        private static X509Certificate2 GetCertificate(string encryptedDigitalCertificate, X509KeyStorageFlags flags = X509KeyStorageFlags.MachineKeySet)
        {
            X509Certificate2 digitalCertificate = new X509Certificate2();
            // The resource holds Base64 text that decrypts to a hex string of the certificate
            // bytes.
            string decryptedDigitalCertificate = Rijndael.Decrypt(encryptedDigitalCertificate, CertificateHelper.EncryptionPassword);

            // Import here reads from a path, so the bytes go to a temp file that the finally block
            // removes even when Import throws; the lock serialises these steps across threads.
            lock (lockSync)
            {
                // A new GUID on each call keeps repeated or concurrent calls from sharing a file
                // name.
                string tempFileName = string.Format(CultureInfo.InvariantCulture, "{0}.tmp", Guid.NewGuid().ToString());
                var path = Path.Combine(Path.GetTempPath(), tempFileName);
                try
                {
                    File.WriteAllBytes(path, ConvertHexStringToByteArray(decryptedDigitalCertificate));
                    digitalCertificate.Import(path, CertificateHelper.CertificatePassword, flags);
                }
                finally
                {
                    File.Delete(path);
                }
            }
            return digitalCertificate;
        }




        /// <summary>
        /// Converts hex string to byte array
        /// </summary>
        /// <param name="hexValue">hex value</param>
        /// <returns>byte array</returns>
        private static byte[] ConvertHexStringToByteArray(string hexValue)
        {
            // Two hex characters make one byte, e.g. "0AFF" gives { 0x0A, 0xFF }. An odd length
            // makes the last Substring throw, and a non-hex pair makes Convert.ToByte throw
            // FormatException.
            byte[] retorno = new byte[hexValue.Length / 2];
            for (int i = 0; i < hexValue.Length; i += 2)
                retorno[i / 2] = Convert.ToByte(hexValue.Substring(i, 2), 16);
            return retorno;
        }
    }
}
