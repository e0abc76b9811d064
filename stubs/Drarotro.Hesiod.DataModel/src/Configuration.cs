// Stand-in for the maker's Drarotro.Hesiod.DataModel library (Extensibility.Configuration): the applications
// and products enabled in the deployment center configuration (kept as XML by AutoUpdateConfiguration).
namespace Drarotro.Hesiod.DataModel.Extensibility.Configuration
{
    using System.Collections.Generic;

    /// <summary>The application lines of a configuration.</summary>
    public class ApplicationsList : List<ApplicationSetting>
    {
    }

    /// <summary>A family and line with its products.</summary>
    public class ApplicationSetting
    {
        /// <summary>Gets or sets the family.</summary>
        public string Family { get; set; }

        /// <summary>Gets or sets the line.</summary>
        public string Line { get; set; }

        /// <summary>Gets or sets the products of the line.</summary>
        public ProductList Products { get; set; }
    }

    /// <summary>The products of a line.</summary>
    public class ProductList : List<ProductSetting>
    {
    }

    /// <summary>A product (module) of a line.</summary>
    public class ProductSetting
    {
        /// <summary>Gets or sets the product (module) code.</summary>
        public string Product { get; set; }

        /// <summary>Gets or sets the product id (FAMILY_LINE_MODULE).</summary>
        public string ProductID { get; set; }

        /// <summary>Gets or sets whether updates of the product are enabled.</summary>
        public bool Enabled { get; set; }

        /// <summary>Gets or sets whether the product is installed.</summary>
        public bool Installed { get; set; }

        /// <summary>Gets or sets the product's description.</summary>
        public string Description { get; set; }
    }
}
