namespace SetupBusiness.Core
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Xml.Linq;

    #endregion

    /// <summary>
    /// Structure for dynamic resources management.
    /// </summary>
    /// <remarks>
    /// Dynamic resource is a resource which needs to be managed(added, edited) separately.
    /// e.g. Welcome text.
    /// </remarks>
    public class DynamicResourcesConfig
    {
        #region Fields

        /// <summary>
        /// Resources list
        /// </summary>
        private XContainer resourcesConfig;

        /// <summary>
        /// Current resources language.
        /// </summary>
        private string locale;

        #endregion

        #region Constructors

        /// <summary>
        /// Instantiates the <see cref="DynamicResourcesConfig"/> class.
        /// </summary>
        /// <param name="resourcesConfig">Resources collection.</param>
        public DynamicResourcesConfig(XContainer resourcesConfig)
        {
            // The container is kept by reference, so later edits to the XML are seen by the next
            // lookup.
            this.resourcesConfig = resourcesConfig;

            // Get the current language from Thread.CurrentThread.CurrentUICulture.
            this.locale = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Gets the resource by the key.
        /// </summary>
        /// <param name="resourceKey">Text to find.</param>
        /// <returns>Resource text.</returns>
        public string GetResource(string resourceKey)
        {
            // Every descendant must carry language, key and value attributes; an element that
            // lacks one throws when the query runs. Both comparisons ignore case.
            IEnumerable<string> queryList =
                from x in this.resourcesConfig.Descendants()
                where x.Attribute("language").Value.Equals(this.locale, StringComparison.OrdinalIgnoreCase) &&
                x.Attribute("key").Value.Equals(resourceKey, StringComparison.OrdinalIgnoreCase)
                select x.Attribute("value").Value;

            // If language is not found return default language
            if (queryList.Count() > 0)
            {
                // When a key appears more than once for a language, the first match in document
                // order wins.
                return queryList.ToList()[0];
            }
            else
            {
                // This fallback looks up the key under the fixed "PT" language.
                queryList =
                    from x in this.resourcesConfig.Descendants()
                    where x.Attribute("language").Value.Equals("PT", StringComparison.OrdinalIgnoreCase) &&
                    x.Attribute("key").Value.Equals(resourceKey, StringComparison.OrdinalIgnoreCase)
                    select x.Attribute("value").Value;

                if (queryList.Count() > 0)
                {
                    return queryList.ToList()[0];
                }
                else
                {
                    // A key that is absent in both the current language and the "PT" fallback
                    // returns null, so callers must handle null.
                    return null;
                }
            }

        }
        #endregion
    }
}
