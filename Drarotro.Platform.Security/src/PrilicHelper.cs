/*
 * Finds a license file through an ERP instance's registry configuration path, keeps the text
 * between its first and second hyphens, decodes it from Base64 and parses it as XML. The user
 * element's id attribute becomes the client identifier. A missing file or any failure while
 * decoding returns null.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;

namespace Drarotro.Platform.Security
{
    /// <summary>
    /// Provides a set of methods to read a Drarotro prilic file
    /// </summary>
    public static class PrilicHelper
    {
        /// <summary>
        /// Reads Prilic file
        /// </summary>
        /// <param name="erpVersion">instance's erp version</param>
        /// <param name="erpPlatform">instance's erp platform</param>
        /// <param name="erpInstance">erp instance</param>
        /// <returns>Prilic object</returns>
        public static Prilic ReadPrilicFile(string erpVersion, string erpPlatform, string erpInstance)
        {
            string registryFolder = RegistryHelper.GetRegistryFolder(erpVersion, erpPlatform);
            // ReadErpRegistryValue returns an empty string when the value is absent, leaving
            // filePath as just "\PRILIC.LIC".
            string configPath = RegistryHelper.ReadErpRegistryValue(registryFolder + @"\" + erpInstance + @"\ADM", "PERCURSOCONFIG");
            var filePath = configPath + @"\PRILIC.LIC";

            if (File.Exists(filePath))
            {
                try
                {
                    var content = File.ReadAllText(filePath, Encoding.UTF8);
                    char[] charsToTrim = { '\0' };
                    content = content.Trim(charsToTrim);
                    // Keeps the segment after the first hyphen, so "A-B-C" yields "B"; text with
                    // no hyphen throws and the catch returns null.
                    content = content.Split('-')[1].Trim();

                    var prilic = new Prilic();
                    prilic.License = new XmlDocument();
                    // A null resolver stops loading from fetching external DTDs or entities.
                    prilic.License.XmlResolver = null;
                    prilic.License.LoadXml(Encoding.ASCII.GetString(Convert.FromBase64String(content)));
                    // A missing user element or id attribute throws NullReferenceException, which
                    // also ends in null.
                    prilic.ClientId = prilic.License.SelectSingleNode("/drarotro/user").Attributes["id"].Value;
                    return prilic;
                }
                catch
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }
    }
}
