namespace SetupBusiness.Core {
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Reflection;
    using System.Text;

    using Drarotro.Hesiod.Core.Cryptography;

    public static class FileHelper {
        public static bool FileCheckSumIsOk(string fileName, string checkSum) {
            // The comparison is ordinal and case-sensitive, so a checksum that differs only in
            // letter case fails. A missing file returns false without hashing.
            return File.Exists(fileName) && GetFileCheckSum(fileName).Equals(checkSum);
        }

        /// https://msdn.microsoft.com/en-us/library/windows/desktop/ms724347(v=vs.85).aspx
        /// <summary>
        /// Devolve o valor de uma chave (key) de uma determinada seo (section) de um ficheiro de configurao ou inicializao.
        /// .
        /// </summary>
        /// <param name="iniFile">Ficheiro onde a chave deve ser localizada</param>
        /// <param name="section">Seo onde a chave deve ser localizada</param>
        /// <param name="key">Chave cujo valor deve localizar</param>
        /// <param name="defaultValue">Valor a ser devolvido caso a chave no exista</param>
        /// <returns>string vazia caso no encontre  chave, caso contrrio o valor da chave na seo</returns>
        public static string ReadIniFileString(string iniFile, string section, string key, string defaultValue) {
            // The buffer holds 255 characters, passed as the output buffer of the native call.
            // Longer values are cut short.
            StringBuilder sb = new StringBuilder(255);
            NativeMethods.GetPrivateProfileString(section, key, defaultValue, sb, 255, iniFile);
            return sb.ToString();
        }

        private static string GetFileCheckSum(string file) {
            var generator = new Md5FileChecksumGenerator();

            return generator.Generate(file);
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Disposition handled by calling method")]
        public static void WriteResourceToFile(string resourceName, string fileName) {
            // GetManifestResourceStream returns null for an unknown name, and input.CopyTo then
            // throws NullReferenceException. FileMode.Create overwrites any existing file.
            using (Stream input = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName)) {
                using (Stream output = new FileStream(fileName, FileMode.Create, FileAccess.Write)) {
                    input.CopyTo(output);
                }
            }
        }
    }
}
