using System.Xml.Linq;
using System;
using System.Linq;

namespace SetupBusiness.Core
{
    /// <summary>
    /// Helper class that contains basic XML Linq methods used in the several parts of SetupBusiness.
    /// </summary>
    public static class XmlHelper
    {
        /// <summary>
        /// Returns the value of the first attribute with the given name, or defaultValue when the
        /// element has no such attribute. A null element throws instead of falling back to the
        /// default.
        /// </summary>
        public static string GetXmlAttribute(XElement element, string attribute, string defaultValue)
        {
            if (element == null) { throw new ArgumentNullException("element"); }

            var attributes = element.Attributes(attribute);

            return attributes != null && attributes.Count() > 0 ? attributes.First().Value : defaultValue;
        }
    }
}
