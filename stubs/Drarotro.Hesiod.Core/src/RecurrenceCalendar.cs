// Stand-in for the maker's Drarotro.Hesiod.Core library (RecurrenceCalendar, Configuration): the update
// schedule kept in the deployment center configuration (serialized with XmlSerializer).
namespace Drarotro.Hesiod.Core.RecurrenceCalendar
{
    using System;
    using System.Xml;
    using System.Xml.Serialization;

    /// <summary>How a schedule recurs: every n days, or on given weekdays every n weeks.</summary>
    public enum RecurrenceCalendarType { DailyRecurrence, WeeklyRecurrence }

    /// <summary>Whether an event happens once a day (at the start time) or repeatedly between the start and end times.</summary>
    public enum DailyRecurrenceType { SingleEvent, RecurringEvent }

    /// <summary>When a schedule ends: never, or on a given date.</summary>
    public enum EndDateType { NeverEnds, EndByDate }

    /// <summary>A recurring schedule.</summary>
    [XmlInclude(typeof(WeeklyRecurrence))]
    public abstract class Recurrence
    {
        /// <summary>Gets or sets the interval between occurrences (days or weeks).</summary>
        public int RecurrenceInterval { get; set; }

        /// <summary>Gets or sets how often the event happens on a day.</summary>
        public DailyRecurrenceType DailyRecurrenceType { get; set; }

        /// <summary>Gets or sets the first day of the schedule.</summary>
        public DateTime StartDate { get; set; }

        /// <summary>Gets or sets when the schedule ends.</summary>
        public EndDateType EndDateType { get; set; }

        /// <summary>Gets or sets the time of day the event starts.</summary>
        [XmlIgnore]
        public TimeSpan DailyRecurrenceStartTime { get; set; }

        /// <summary>Gets or sets the time of day the event window ends.</summary>
        [XmlIgnore]
        public TimeSpan DailyRecurrenceEndTime { get; set; }

        /// <summary>Gets or sets the start time as XML text (XmlSerializer cannot write a TimeSpan).</summary>
        [XmlElement(nameof(DailyRecurrenceStartTime))]
        public string StartTimeXml { get => XmlConvert.ToString(DailyRecurrenceStartTime); set => DailyRecurrenceStartTime = XmlConvert.ToTimeSpan(value); }

        /// <summary>Gets or sets the end time as XML text.</summary>
        [XmlElement(nameof(DailyRecurrenceEndTime))]
        public string EndTimeXml { get => XmlConvert.ToString(DailyRecurrenceEndTime); set => DailyRecurrenceEndTime = XmlConvert.ToTimeSpan(value); }
    }

    /// <summary>A schedule on given weekdays.</summary>
    public class WeeklyRecurrence : Recurrence
    {
        /// <summary>Gets or sets whether it occurs on Fridays.</summary>
        public bool RecursOnFriday { get; set; }
    }
}

namespace Drarotro.Hesiod.Core.Configuration
{
    using Drarotro.Hesiod.Core.RecurrenceCalendar;

    /// <summary>When the deployment center looks for updates.</summary>
    public class ScheduleConfiguration
    {
        /// <summary>Gets or sets the kind of recurrence.</summary>
        public RecurrenceCalendarType CalendarType { get; set; }

        /// <summary>Gets or sets the recurrence.</summary>
        public Recurrence RecurrenceCalendar { get; set; }
    }
}
