using System.IO;
using System.Reflection;
using System.Xml;

namespace Drarotro.Platform.Security
{
    /// <summary>
    /// Provides a set of methods to read a Drarotro prisecle file
    /// </summary>
    public static class PrisecleHelper
    {
        /// <summary>
        /// Locker to allow sequential file reading
        /// </summary>
        static readonly object shared = new object();

        /// <summary>
        /// Decrypts the prisecle content
        /// </summary>
        /// <param name="prisecleContent">prisecle content</param>
        /// <param name="maxLength">expected field/content max length</param>
        /// <returns></returns>
        static string DecryptPrisecle(string prisecleContent, int maxLength)
        {
            return SecurityHelper.Decrypt(prisecleContent, maxLength);
        }

        /// <summary>
        /// Retrieves the prisecle's contents.
        /// </summary>
        /// <param name="prisecleContent">prisecle's contents.</param>
        /// <param name="priempreName">database name</param>
        /// <returns></returns>
        static Prisecle ReadContent(string prisecleContent, string priempreName)
        {
            // Decrypt prisecle's file hosted content and return the information
            return new Prisecle
            {
                User = DecryptPrisecle(prisecleContent.Substring(150, 60), 20),
                Password = DecryptPrisecle(prisecleContent.Substring(210, 120), 40),
                Server = DecryptPrisecle(prisecleContent.Substring(0, 150), 50),
                Name = priempreName
            };
        }

        public static Prisecle ReadPrisecleFile(string erpVersion, string erpPlatform, string erpInstance)
        {
            Drarotro.Platform.Security.Functions.CheckCallingAssemblySecurity(Assembly.GetCallingAssembly());

            string registryFolder = RegistryHelper.GetRegistryFolder(erpVersion, erpPlatform);
            string configPath = RegistryHelper.ReadErpRegistryValue(registryFolder + @"\" + erpInstance + @"\ADM", "PERCURSOCONFIG");
            var prisecleContent = File.ReadAllText(configPath + @"\PRISECLE.BIN");
            var platformConfigPath = configPath + @"\PLATFORM.CONFIG";

            var priempreName = "PRIEMPRE";
            if (File.Exists(platformConfigPath))
            {
                var doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(platformConfigPath);
                priempreName = doc.ChildNodes[0].InnerText;
            }

            // Decrypt prisecle's file hosted content and return the information
            lock (shared)
            {
                return ReadContent(prisecleContent, priempreName);
            }
        }
        
        /// <summary>
        /// Indicates the existence of the prisecle file
        /// </summary>
        /// <param name="erpVersion">ERP version</param>
        /// <param name="erpPlatform">ERP platform</param>
        /// <param name="instanceName"></param>
        /// <returns>true if the file exists</returns>
        public static bool ExistsPrisecleFile(string erpVersion, string erpPlatform, string instanceName)
        {
            Drarotro.Platform.Security.Functions.CheckCallingAssemblySecurity(Assembly.GetCallingAssembly());

            string registryFolder = RegistryHelper.GetRegistryFolder(erpVersion, erpPlatform);
            string configPath = RegistryHelper.ReadErpRegistryValue(registryFolder + @"\" + instanceName + @"\ADM", "PERCURSOCONFIG");
            return File.Exists(configPath + @"\PRISECLE.BIN");
        }
    }
}
