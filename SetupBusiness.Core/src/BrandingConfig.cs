/*
 * Builds the installer's branding settings from an XML element. Product name, package name and the
 * FAQ and manual links are read from attributes on the root element. Fonts and colours are read
 * from the first headerBranding, baseElementsBranding and highlightElementsBranding elements found
 * below it. The image and icon come from compiled resources, not from the XML. Every value is set
 * once in the constructor, but all properties stay settable afterwards.
 */
namespace SetupBusiness.Core
{
    #region Using Directives

    using System;
    using System.Drawing;
    using System.Globalization;
    using System.Linq;
    using System.Xml.Linq;
    using SetupBusiness.Core.Properties;

    #endregion

    /// <summary>
    /// Globally avalible structure for aplication globall settings.
    /// </summary>
    public class BrandingConfig
    {
        #region Properties

        public string ProductName { get; set; }

        public string PackageName { get; set; }

        public Icon ProductIcon { get; set; }

        public Bitmap ProductImage { get; set; }

        public string FaqURL { get; set; }

        public string ManualURL { get; set; }

        public string HeaderFontName { get; set; }

        public int HeaderFontSize { get; set; }

        public Color HeaderFontColor { get; set; }

        public string BaseElementsFontName { get; set; }

        public int BaseElementsFontSize { get; set; }

        public Color BaseElementsFontColor { get; set; }

        public string HighlightElementsFontName { get; set; }

        public int HighlightElementsFontSize { get; set; }

        public Color HighlightElementsFontColor { get; set; }

        public Color HighlightActiveBackColor { get; set; }

        public Color HighlightInactiveBackColor { get; set; }
        #endregion

        #region Constructors

        /// <summary>
        /// Instantiates the <see cref="BrandingConfig"/> class.
        /// </summary>
        /// <param name="resources">Resource XML DOM.</param>
        /// <exception cref="System.ArgumentNullException">Resources argument is null.</exception>
        public BrandingConfig(XElement resources)
        {
            // Only the root element is checked here; a missing attribute further down makes
            // Attribute return null, and reading Value then throws NullReferenceException.
            if (resources == null)
            {
                throw new ArgumentNullException("resources");
            }

            // These come from the assembly's embedded Resources, so the XML cannot replace the
            // header image or application icon.
            this.ProductImage = Resources.HeaderImage;
            this.ProductIcon = Resources.ApplicationIcon;

            // These four attributes must sit on the root element itself, not on a descendant.
            this.ProductName = resources.Attribute("productName").Value;
            this.PackageName = resources.Attribute("packageName").Value;
            this.FaqURL = resources.Attribute("faqURL").Value;
            this.ManualURL = resources.Attribute("manualURL").Value;

            //Get Header Branding
            XElement node = resources.Descendants("headerBranding").First();
            // First() on the line above throws InvalidOperationException when no headerBranding
            // element exists anywhere below the root.
            this.HeaderFontName = node.Attribute("font").Value;
            // Parsed with the invariant culture as a whole number: "12" gives 12, while "12.5" or
            // an empty value throws FormatException.
            this.HeaderFontSize = int.Parse(node.Attribute("size").Value, CultureInfo.InvariantCulture);
            // Colours are comma-separated decimal R,G,B triples, for example "0,51,102" gives red
            // 0, green 51 and blue 102. Fewer than three parts throws IndexOutOfRangeException,
            // any extra parts are ignored, and a part outside 0–255 makes Color.FromArgb throw
            // ArgumentException; the resulting colour is fully opaque.
            string[] tempValues = node.Attribute("color").Value.Split(',');

            //RGB Font Color
            this.HeaderFontColor = Color.FromArgb(int.Parse(tempValues[0], CultureInfo.InvariantCulture),
                                                  int.Parse(tempValues[1], CultureInfo.InvariantCulture),
                                                  int.Parse(tempValues[2], CultureInfo.InvariantCulture));

            //Get Main Info Branding
            node = resources.Descendants("baseElementsBranding").First();
            // Same font, size and colour layout as the header element, taken from the first
            // baseElementsBranding element.
            this.BaseElementsFontName = node.Attribute("font").Value;
            this.BaseElementsFontSize = int.Parse(node.Attribute("size").Value, CultureInfo.InvariantCulture);
            tempValues = node.Attribute("color").Value.Split(',');

            //RGB Font Color
            this.BaseElementsFontColor = Color.FromArgb(int.Parse(tempValues[0], CultureInfo.InvariantCulture),
                                                        int.Parse(tempValues[1], CultureInfo.InvariantCulture),
                                                        int.Parse(tempValues[2], CultureInfo.InvariantCulture));

            //Get Highlight Info Branding
            node = resources.Descendants("highlightElementsBranding").First();
            this.HighlightElementsFontName = node.Attribute("font").Value;
            this.HighlightElementsFontSize = int.Parse(node.Attribute("size").Value, CultureInfo.InvariantCulture);
            // The highlight element carries three colour attributes: inactiveColor for the
            // inactive background, backColor for the active background and color for the font.
            tempValues = node.Attribute("inactiveColor").Value.Split(',');

            //RGB Background Color
            this.HighlightInactiveBackColor = Color.FromArgb(int.Parse(tempValues[0], CultureInfo.InvariantCulture),
                                                             int.Parse(tempValues[1], CultureInfo.InvariantCulture),
                                                             int.Parse(tempValues[2], CultureInfo.InvariantCulture));

            tempValues = node.Attribute("backColor").Value.Split(',');

            //RGB Background Color
            this.HighlightActiveBackColor = Color.FromArgb(int.Parse(tempValues[0], CultureInfo.InvariantCulture),
                                                           int.Parse(tempValues[1], CultureInfo.InvariantCulture),
                                                           int.Parse(tempValues[2], CultureInfo.InvariantCulture));

            // tempValues is overwritten on each parse, so each colour must be built before the
            // next attribute is split.
            tempValues = node.Attribute("color").Value.Split(',');

            //RGB Font Color
            this.HighlightElementsFontColor = Color.FromArgb(int.Parse(tempValues[0], CultureInfo.InvariantCulture),
                                                             int.Parse(tempValues[1], CultureInfo.InvariantCulture),
                                                             int.Parse(tempValues[2], CultureInfo.InvariantCulture));

        }
        #endregion
    }
}
