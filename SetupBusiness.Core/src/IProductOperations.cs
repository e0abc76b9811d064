namespace SetupBusiness.Core
{
    using System.Collections.Generic;
    using System.Xml.Linq;

    /// <summary>
    /// Structure all methods to exceute in a product.
    /// </summary>
    public interface IProductOperations
    {
        /// <summary>
        /// Gets or sets a value indicating whether it is in updating mode.
        /// </summary>
        /// <value><c>true</c> if [update mode]; otherwise, <c>false</c>.</value>
        bool UpdateMode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is server.
        /// </summary>
        /// <value><c>true</c> if this instance is server; otherwise, <c>false</c>.</value>
        bool IsServer { get; set; }

        /// <summary>
        /// Executes the post installation operations.
        /// </summary>
        /// <param name="modulesConfig">The modules configuration.</param>
        void ExecutePostInstallationOperations(XElement modulesConfig);

        /// <summary>
        /// Gets the product previous versions.
        /// </summary>
        /// <value>The product previous versions.</value>
        ICollection<ProductVersion> ProductPreviousVersions { get; }

        /// <summary>
        /// Gets or sets the log.
        /// </summary>
        /// <value>The log.</value>
        Logger Log { get; set; }
    }
}
