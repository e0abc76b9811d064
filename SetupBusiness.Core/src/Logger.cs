using System;
using System.Globalization;
using System.IO;
using System.Text;
using SetupBusiness.Core.Properties;

// Let us use Xml. elements
// ReSharper disable InconsistentNaming

namespace SetupBusiness.Core
{
    /// <summary>
    /// Class contains atributes and methods for log
    /// </summary>
    public class Logger
    {
        private StringBuilder logContents;

        /// <summary>
        /// Gets or sets StatusEvents
        /// </summary>
        public InstallEvents StatusEvents { get; set; }

        /// <summary>
        /// Init the class atributes
        /// </summary>
        public Logger()
        {
            this.logContents = new StringBuilder();
            this.LogEvent(Resources.RES_LogInit);
            this.StatusEvents = new InstallEvents();
        }

        /// <summary>
        /// Add status event 
        /// </summary>
        /// <param name="entity">Entity</param>
        /// <param name="message">Message text of the event</param>
        /// <param name="type">Type of Event</param>
        public void AddStatusEvent(string entity, string message, InstallEventType type)
        {
            this.StatusEvents.Events.Add(new InstallEvent() { Entity = entity, Message = message, EventType = type });
        }

        /// <summary>
        /// Adds a simple info event to the log
        /// </summary>
        /// <param name="strEvent">The description of the event</param>
        public void LogEvent(String strEvent)
        {
            this.logContents.AppendLine(DateTime.Now + " - " + strEvent);
        }

        /// <summary>
        /// Adds an error event to the log
        /// </summary>
        /// <param name="strEvent">The description of the error event</param>
        public void LogError(String strEvent)
        {
            this.logContents.AppendLine(DateTime.Now + String.Format(CultureInfo.CurrentCulture, " {0} - ", Resources.RES_Error) + strEvent);
        }

        /// <summary>
        /// Writes the log to a file
        /// </summary>
        /// <param name="file">The file path and name</param>
        public void WriteToFile(String file)
        {
            File.WriteAllText(file, this.logContents.ToString());
        }

        /// <summary>
        /// Serialize the Itms to a file
        /// </summary>
        /// <param name="file">file root</param>
        public void WriteEventsToFile(String file)
        {
            FileStream eventsFileStream = null;
            try
            {
                System.Xml.Serialization.XmlSerializer eventsSerializer = new System.Xml.Serialization.XmlSerializer(typeof(InstallEvents));
                eventsFileStream = File.Create(file);
                eventsSerializer.Serialize(eventsFileStream, this.StatusEvents);
            }
            finally
            {
                //This will always excute, whether the serialization succeeds or not.
                if (eventsFileStream != null)
                {
                    eventsFileStream.Close();
                    eventsFileStream = null;
                }
            }
        }

        /// <summary>
        /// Writes the closing event for a installation step to the log
        /// </summary>
        /// <param name="success">Success/failure of the installation</param>
        /// <param name="reboot">Whether the installation requires a reboot</param>
        /// <param name="app">The application installed</param>
        /// <param name="installError">The error that came upon failure</param>
        public void LogInstallEnd(bool success, bool reboot, String app, String installError)
        {
            if (success)
            {
                if (reboot)
                {
                    AddStatusEvent(app, Resources.RES_RebootNeeded, InstallEventType.Reboot);
                    LogEvent(String.Format(CultureInfo.CurrentCulture, Resources.RES_RebootNeededDetail, app));
                }
                else
                {
                    AddStatusEvent(app, Resources.RES_InstallFinished, InstallEventType.Success);
                    LogEvent(String.Format(CultureInfo.CurrentCulture, Resources.RES_InstallFinishedDetail, app));
                }
            }
            else
            {
                AddStatusEvent(app, Resources.RES_InstallFailed, InstallEventType.Error);
                LogEvent(String.Format(CultureInfo.CurrentCulture, Resources.RES_InstallFailedDetail, app, installError));
            }
        }
    }
}
