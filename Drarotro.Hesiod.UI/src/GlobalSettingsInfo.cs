using Drarotro.Hesiod.UI;
using Drarotro.Hesiod.UI.Properties;
namespace Drarotro.Hesiod.UI
{

	/// <summary>
    /// Ixriren Windows Services v3.0 Class that contains general information about the service settings to display
    /// in each configuration page.
	/// </summary>
    public sealed class GlobalSettingsInfo
    {
        #region Properties 

        /// <summary>
        /// This is a bare file name with no path.
        /// </summary>
        public const string CONFIG_FILE = "Drarotro.Hesiod.WindowsService.exe.config";

        /// <summary>
        /// This name is what AfterConfigurationChanges passes to HesiodServiceController. Changing
        /// it changes which service is started or restarted.
        /// </summary>
        public const string SERVICENAME = "CEGIDWINDOWSSERVICE300"; 

		/// <summary>
		/// Sets the value specifying whether there's a subscription to the notification service 
		/// </summary>
		public static bool NotificationActive
		{
			get;
			set;
		}

        /// <summary>
		/// Sets the value specifying the e-mail list that'll be sent to 
		/// </summary>
		public static string NotificationTo
		{
			get;
			set;
		}

		/// <summary>
		/// Sets the value specifying the e-mail account the notifications'll be sent from
		/// </summary>
		public static string NotificationFrom
		{
			get;
			set;
		}

		/// <summary>
		/// Sets the value specifying the subject of the notifications'll be sent
		/// </summary>
		public static string NotificationSubject
		{
			get;
			set;
		}

        /// <summary>
        /// Sets the value specifying whether when the service restarts it'll use the default configuration file
        /// </summary>
        /// <remarks>
        /// If the value is FALSE, use 'Hesiod.WindowsService.exe.config' file, If the value is TRUE, use 'Hesiod.WindowsService.exe.default.config' file.
        /// </remarks>
        public static bool UseConfigurationByDefault
        {
            get;
            set;
        }

        #endregion

        #region Constructor

		/// <summary>
        /// Construtor
		/// </summary>
		public GlobalSettingsInfo() 
		{
            // The properties are static, so constructing any instance resets the shared values for
            // every page. UseConfigurationByDefault is not touched and keeps its current value,
            // false until set.
            NotificationActive = true;
            NotificationTo = "";
            NotificationFrom = "";
            NotificationSubject = Resources.RES_Notification_SubjectDefault;
        }
        #endregion
    }
}
