/*
 * Encrypts and decrypts Unicode text with the framework Rijndael algorithm, exchanging Base64
 * strings. Each public method derives a 32-byte key and a 16-byte IV from the password and a fixed
 * salt through PasswordDeriveBytes, so text decrypts only with the password that encrypted it. The
 * private overloads push the bytes through a CryptoStream into a MemoryStream.
 */
using System;
using System.IO;

namespace Drarotro.Platform.Security
{
    internal sealed class Rijndael
    {
        /// <summary>
        /// Private constructor, since only static members are used.
        /// </summary>
        private Rijndael()
        {
        }



        public static string Decrypt(string cipherText, string password)
        {
            byte[] cipherBytes = Convert.FromBase64String(cipherText);
            using (System.Security.Cryptography.PasswordDeriveBytes pdb = new System.Security.Cryptography.PasswordDeriveBytes(password, System.Text.Encoding.ASCII.GetBytes("<SALT>")))
            {
                // Key is taken before IV because successive GetBytes calls continue one derived
                // byte stream; Encrypt uses the same order, and swapping it would produce a
                // different key and IV.
                byte[] decryptedData = Decrypt(cipherBytes, pdb.GetBytes(32), pdb.GetBytes(16));
                // UTF-16 decoding mirrors the Encoding.Unicode bytes produced by Encrypt.
                return System.Text.Encoding.Unicode.GetString(decryptedData);
            }
        }



        private static byte[] Decrypt(byte[] cipherData, byte[] key, byte[] iv)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (System.Security.Cryptography.Rijndael alg = System.Security.Cryptography.Rijndael.Create())
                {
                    alg.Key = key;
                    alg.IV = iv;
                    using (System.Security.Cryptography.CryptoStream cs = new System.Security.Cryptography.CryptoStream(ms, alg.CreateDecryptor(), System.Security.Cryptography.CryptoStreamMode.Write))
                    {
                        cs.Write(cipherData, 0, cipherData.Length);
                        // Closing flushes the final padded block into ms; ToArray still works
                        // after the MemoryStream has been closed.
                        cs.Close();
                    }
                }
                return ms.ToArray();
            }
        }



        public static string Encrypt(string text, string password)
        {
            byte[] clearBytes = System.Text.Encoding.Unicode.GetBytes(text);
            using (System.Security.Cryptography.PasswordDeriveBytes pdb = new System.Security.Cryptography.PasswordDeriveBytes(password, System.Text.Encoding.ASCII.GetBytes("<SALT>")))
            {
                // Example: 3 characters become 6 UTF-16 bytes, padded to one 16-byte block, giving
                // 24 Base64 characters.
                return Convert.ToBase64String(Encrypt(clearBytes, pdb.GetBytes(32), pdb.GetBytes(16)));
            }
        }



        private static byte[] Encrypt(byte[] clearData, byte[] key, byte[] iv)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (System.Security.Cryptography.Rijndael alg = System.Security.Cryptography.Rijndael.Create())
                {
                    alg.Key = key;
                    alg.IV = iv;
                    using (System.Security.Cryptography.CryptoStream cs = new System.Security.Cryptography.CryptoStream(ms, alg.CreateEncryptor(), System.Security.Cryptography.CryptoStreamMode.Write))
                    {
                        cs.Write(clearData, 0, clearData.Length);
                        cs.Close();
                    }
                }
                return ms.ToArray();
            }
        }



    }
}
