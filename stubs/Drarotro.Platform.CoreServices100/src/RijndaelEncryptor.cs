// Stand-in for the installed ERP's Drarotro.Platform.CoreServices100 library (Cryptography), which the plug-in
// loads from <install>/ERP100/Apl/ to encrypt the new install's connection settings (PRISECLE.DAT).
namespace Drarotro.Platform.CoreServices100.Cryptography
{
    using System;
    using System.IO;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    /// Encrypts text with Rijndael (AES) under a base64 key and IV.
    /// </summary>
    public class RijndaelEncryptor
    {
        /// <summary>Gets or sets the initialization vector, base64 (16 bytes).</summary>
        public string IV { get; set; }

        /// <summary>Gets or sets the key, base64 (16, 24 or 32 bytes).</summary>
        public string Key { get; set; }

        /// <summary>
        /// Returns <paramref name="text"/> (UTF-8) encrypted in CBC mode with PKCS7 padding, as base64; throws
        /// <see cref="FormatException"/> when <see cref="Key"/> or <see cref="IV"/> is not base64.
        /// </summary>
        public string EncryptText(string text)
        {
            using (var rijndael = new RijndaelManaged { Key = Convert.FromBase64String(Key), IV = Convert.FromBase64String(IV) })
            using (var output = new MemoryStream())
            {
                using (var crypto = new CryptoStream(output, rijndael.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(text);
                    crypto.Write(bytes, 0, bytes.Length);
                }

                return Convert.ToBase64String(output.ToArray());
            }
        }
    }
}
