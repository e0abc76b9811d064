/*
 * Serializable wrapper for a list of InstallEvent records; the constructor starts Events empty
 * rather than null.
 */
namespace SetupBusiness.Core
{
    #region Using Directives

    using System;
    using System.Collections.ObjectModel;
    using System.Xml.Serialization;

    #endregion

    [Serializable]
    public class InstallEvents
    {
        [XmlArray]
        public Collection<InstallEvent> Events { get; set; }

        public InstallEvents()
        {
            this.Events = new Collection<InstallEvent>();
        }
    }
}
