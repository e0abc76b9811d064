/*
 * Holds one install event as plain data: its entity, message and InstallEventType.
 */
namespace SetupBusiness.Core
{
    #region Using Directives

    using System.Xml.Serialization;

    #endregion

    public class InstallEvent
    {
        public string Entity { get; set; }

        public string Message { get; set; }

        public InstallEventType EventType { get; set; }
    }
}
