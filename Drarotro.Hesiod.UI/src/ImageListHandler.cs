namespace Drarotro.Hesiod.UI
{
    /// <summary>
    /// Ixriren Windows Services v3.0 Class to handle its image list.
    /// </summary>
    public sealed class ImageListHandler
    {
        #region Properties

        /// <summary>
        /// Hesiod Icon index
        /// </summary>
        public static int HesiodIconIndex
        {
            // Every index defaults to 0 until assigned, so an unset index shows the first image.
            // AddGenericActions reads HelpIconIndex, so it must be set first.
            get;
            set;
        }

        /// <summary>
        /// Properties Icon index
        /// </summary>
        public static int PropertiesIconIndex {
            get;
            set;
        }

        /// <summary>
        /// Refresh Icon index
        /// </summary>
        public static int RefreshIconIndex {
            get;
            set;
        }

        /// <summary>
        /// Expand Configuration Icon Index
        /// </summary>
        public static int ExpandConfigIconIndex
        {
            get;
            set;
        }

        /// <summary>
        /// Help Icon Index
        /// </summary>
        public static int HelpIconIndex
        {
            get;
            set;
        }
        #endregion
    }
}
