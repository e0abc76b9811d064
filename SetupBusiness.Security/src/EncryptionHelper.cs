 namespace SetupBusiness.Security
{
    /// <summary>
    /// Shared encryption settings; the fields are mutable statics, so any assembly code can change
    /// them.
    /// </summary>
    internal static class EncryptionHelper 
    {
        /// <summary>
        /// The same bytes must be supplied to both protect and unprotect data.
        /// </summary>
        internal static byte[] aditionalEntropy = new byte[] { 0, 0, 0, 0, 0, 0, 0 };
        /// <summary>
        /// Keep this value secret
        /// </summary>
        internal static string rijndaelEncryptorKey = "YOUR_RIJNDAEL_KEY_BASE64";
        /// <summary>
        /// Keep this value secret
        /// </summary>
        internal static string rijndaelEncryptorIV = "YOUR_RIJNDAEL_IV_BASE64";
    }
}
