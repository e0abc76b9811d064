using System.Xml;

namespace Drarotro.Platform.Security
{
    /// <summary>
    /// Gathers prilic information.
    /// </summary>
    public class Prilic
    {
        /// <summary>
        /// License information.
        /// </summary>
        public XmlDocument License { get; set; }
        /// <summary>
        /// Client's identifier.
        /// </summary>
        public string ClientId { get; set; }
    }
}
