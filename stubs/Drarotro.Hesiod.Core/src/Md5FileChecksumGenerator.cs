// Stand-in for the maker's Drarotro.Hesiod.Core library (Cryptography): file checksums.
namespace Drarotro.Hesiod.Core.Cryptography
{
    using System.IO;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    /// Computes a file's MD5 checksum.
    /// </summary>
    public class Md5FileChecksumGenerator
    {
        /// <summary>
        /// Returns the MD5 of the file at <paramref name="path"/> as 32 lower-case hex digits (as <c>md5sum</c> prints it).
        /// </summary>
        public string Generate(string path)
        {
            using (var md5 = MD5.Create())
            using (var s = File.OpenRead(path))
            {
                var sb = new StringBuilder(32);
                foreach (byte b in md5.ComputeHash(s)) { sb.Append(b.ToString("x2")); }
                return sb.ToString();
            }
        }
    }
}
