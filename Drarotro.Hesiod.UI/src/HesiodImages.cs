using System.Drawing;
using Drarotro.Hesiod.UI.Properties;

namespace Drarotro.Hesiod.UI
{
    /// <summary>
    /// Ixriren Windows Services v3.0 class to handle its images
    /// </summary>
    public sealed class HesiodImages
    {
        /// <summary>
        /// Hesiod Icon
        /// </summary>
        public static Icon HesiodIcon
        {
            // Resources is internal, so these public getters are how other assemblies reach the
            // icons. HesiodIcon maps to RES_ICON_PWS.
            get { return Resources.RES_ICON_PWS; }
        }

        /// <summary>
        /// Refresh Icon
        /// </summary>
        public static Icon RefreshIcon
        {
            get { return Resources.RES_ICON_Refresh; }
        }

        /// <summary>
        /// Properties Icon
        /// </summary>
        public static Icon PropertiesIcon
        {
            get { return Resources.RES_ICON_Properties; }
        }

        /// <summary>
        /// Expand Configuration Icon
        /// </summary>
        public static Icon ExpandConfigIcon
        {
            get { return Resources.RES_ICON_Expand_Config; }
        }

        /// <summary>
        /// Help Icon
        /// </summary>
        public static Icon HelpIcon
        {
            get { return Resources.RES_ICON_Help; }
        }
    }
}
