/*
 * Holds details of one product version: install type, version, instance, key, config path and
 * database server connection values.
 */
namespace SetupBusiness.Core
{
    #region
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    #endregion

    [DefaultProperty("Name")]
    public class ProductVersion
    {
        public string InstallType { get; set; }

        public string Version { get; set; }

        public string Instance { get; set; }

        public string ProductKey { get; set; }

        public string Name { get; set; }

        public string InstallConfigPath { get; set; }

        public string ServerName { get; set; }

        public string ServerUserName { get; set; }

        public string ServerUserPassword { get; set; }

        public string DatabaseName { get; set; }

        /// <summary>
        /// Lists and property views show the object by its Name; a null Name yields null.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }
    }
}
