using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MimeNex.Scheduling.ICalendar
{
    /// <summary>
    /// Represents an iCalendar event.
    /// </summary>
    public class ICalendarEvent
    {
        #region Constructors

        /// <summary>
        /// Constructs an <see cref="ICalendarEvent"/> object.
        /// </summary>
        public ICalendarEvent()
        {
            Component = new ICalendarComponent
            {
                Name = "VEVENT"
            };
        }

        /// <summary>
        /// Constructs an <see cref="ICalendarEvent"/> object.
        /// </summary>
        /// <param name="component">The VEVENT component.</param>
        public ICalendarEvent(ICalendarComponent component)
        {
            if (component == null)
            {
                throw new ArgumentNullException("component");
            }

            if (component.Name != "VEVENT")
            {
                throw new ArgumentException("The iCalendar component must be a VEVENT.", "component");
            }

            Component = component;
        }

        /// <summary>
        /// Constructs an <see cref="ICalendarEvent"/> object.
        /// </summary>
        /// <param name="calendarEvent">The iCalendar event to initialize this object with.</param>
        public ICalendarEvent(ICalendarEvent calendarEvent)
        {
            if (calendarEvent == null)
            {
                throw new ArgumentNullException("calendarEvent");
            }

            Component = new ICalendarComponent(calendarEvent.Component);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the <see cref="ICalendarComponent"/> object.
        /// </summary>
        public ICalendarComponent Component { get; private set; }

        /// <summary>
        /// Gets or sets the unique identifier.
        /// </summary>
        public string Uid
        {
            get { return Component.GetPropertyValue("UID"); }
            set { Component.SetPropertyValue("UID", value); }
        }

        /// <summary>
        /// Gets or sets date and time that the iCalendar object was created.
        /// </summary>
        public DateTime Timestamp
        {
            // DTSTAMP is always written in UTC; a local or unspecified input is converted first,
            // so reading it back can yield a different wall-clock time than was set.
            get { return FormatConvert.ToDateTime(Component.GetPropertyValue("DTSTAMP")); }
            set { Component.SetPropertyValue("DTSTAMP", FormatConvert.ToString(value.ToUniversalTime(), true)); }
        }

        /// <summary>
        /// Gets or sets date and time that the iCalendar object was last modified.
        /// </summary>
        public DateTime LastModified
        {
            get
            {
                var s = Component.GetPropertyValue("LAST-MODIFIED");
                // An absent LAST-MODIFIED gives DateTime.MinValue instead of being parsed, so
                // callers can test for "never modified" without catching a parse error.
                if (s.Length == 0)
                {
                    return DateTime.MinValue;
                }

                return FormatConvert.ToDateTime(s);
            }
            set { Component.SetPropertyValue("LAST-MODIFIED", FormatConvert.ToString(value.ToUniversalTime(), true)); }
        }

        /// <summary>
        /// Gets or sets date and time that the iCalendar object was created.
        /// </summary>
        public DateTime Created
        {
            get { return FormatConvert.ToDateTime(Component.GetPropertyValue("CREATED")); }
            set { Component.SetPropertyValue("CREATED", FormatConvert.ToString(value.ToUniversalTime(), true)); }
        }

        /// <summary>
        /// Gets or sets the revision sequence number.
        /// </summary>
        public int Sequence
        {
            get
            {
                int i;
                // A missing or non-numeric SEQUENCE reads as revision 0 rather than throwing.
                if (!int.TryParse(Component.GetPropertyValue("SEQUENCE"), out i))
                {
                    return 0;
                }

                return i;
            }
            set { Component.SetPropertyValue("SEQUENCE", value.ToString()); }
        }

        /// <summary>
        /// Gets or sets the start date and time with optional time zone identifier.
        /// </summary>
        public DateTimePeriod Start
        {
            get { return FormatConvert.ToDateTimePeriod(Component.GetPropertyValue("DTSTART")); }
            // Start is read through value.Start, so assigning null throws; a MinValue or MaxValue
            // start removes DTSTART through SetDateTime.
            set { SetDateTime("DTSTART", value.Start, value.HasTime); }
        }

        /// <summary>
        /// Gets or sets the end date and time with optional time zone identifier.
        /// </summary>
        /// <remarks>
        /// If the value of this property is <c>null</c>, the value of the <see cref="Duration"/> property is used.
        /// </remarks>
        public DateTimePeriod End
        {
            get
            {
                var s = Component.GetPropertyValue("DTEND");
                if (s.Length == 0)
                {
                    return null;
                }

                return FormatConvert.ToDateTimePeriod(s);
            }
            set
            {
                // A null end removes DTEND and leaves any duration, as the getter reads it.
                if (value == null)
                {
                    Component.SetPropertyValue("DTEND", null);
                    return;
                }

                // DTEND and DURATION are kept mutually exclusive: setting an end clears any
                // duration, and setting a duration clears any end.
                SetDateTime("DTEND", value.Start, value.HasTime);
                Component.SetPropertyValue("DURATION", null);
            }
        }

        /// <summary>
        /// Gets or sets the duration.
        /// </summary>
        /// <remarks>
        /// If the value of this property is 0, the value of the <see cref="End"/> property is used.
        /// </remarks>
        public TimeSpan Duration
        {
            get
            {
                var s = Component.GetPropertyValue("DURATION");
                if (s.Length == 0)
                {
                    // A missing DURATION reads as zero, which GetPeriod treats as "use DTEND, or
                    // one day for a date-only start".
                    return TimeSpan.Zero;
                }

                return FormatConvert.ToTimeSpan(s);
            }
            set
            {
                Component.SetPropertyValue("DURATION", FormatConvert.ToString(value));
                Component.SetPropertyValue("DTEND", null);
            }
        }

        /// <summary>
        /// Gets or sets the short text summary.
        /// </summary>
        public string Summary
        {
            get { return GetText("SUMMARY"); }
            set { SetText("SUMMARY", value); }
        }

        /// <summary>
        /// Gets or sets the location text.
        /// </summary>
        public string Location
        {
            get { return GetText("LOCATION"); }
            set { SetText("LOCATION", value); }
        }

        /// <summary>
        /// Gets or sets the description text.
        /// </summary>
        public string Description
        {
            get { return GetText("DESCRIPTION"); }
            set { SetText("DESCRIPTION", value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the event is transparent.
        /// </summary>
        public bool IsTransparent
        {
            // Only the exact value TRANSPARENT counts; an absent TRANSP or any other text reads as
            // opaque.
            get { return Component.GetPropertyValue("TRANSP") == "TRANSPARENT"; }
            set { Component.SetPropertyValue("TRANSP", value ? "TRANSPARENT" : "OPAQUE"); }
        }

        /// <summary>
        /// Gets a value indicating whether recurrences are generated with a <see cref="RecurrenceRule"/> object.
        /// </summary>
        public bool IsRecurring
        {
            // Tests that an RRULE property exists, not that it parses, so this can be true while
            // RecurrenceRule throws on a malformed value.
            get { return Component.GetProperty("RRULE") != null; }
        }

        /// <summary>
        /// Gets a value indicating whether the event is a recurrence.
        /// </summary>
        public bool IsRecurrence
        {
            get { return Component.GetProperty("RECURRENCE-ID") != null; }
        }

        /// <summary>
        /// Gets or sets the recurrence identifier with optional time zone identifier.
        /// </summary>
        public DateTimePeriod RecurrenceId
        {
            get
            {
                var s = Component.GetPropertyValue("RECURRENCE-ID");
                if (s.Length == 0)
                {
                    return null;
                }

                return FormatConvert.ToDateTimePeriod(s);
            }
            set { SetDateTime("RECURRENCE-ID", value.Start, value.HasTime); }
        }

        /// <summary>
        /// Gets or sets the recurrence rule.
        /// </summary>
        public RecurrenceRule RecurrenceRule
        {
            get
            {
                var s = Component.GetPropertyValue("RRULE");
                if (s.Length == 0)
                {
                    return null;
                }

                return FormatConvert.ToRecurrenceRule(s);
            }
            set { Component.SetPropertyValue("RRULE", FormatConvert.ToString(value)); }
        }

        /// <summary>
        /// Gets or sets the inclusion period list.
        /// </summary>
        public List<DateTimePeriod> RecurrencePeriods
        {
            get
            {
                var collection = new List<DateTimePeriod>();
                // One event may carry several RDATE lines, each holding a comma-separated list;
                // all of them are flattened into one list in file order.
                foreach (var p in Component.GetProperties("RDATE"))
                {
                    if (!string.IsNullOrEmpty(p.Value))
                    {
                        collection.AddRange(p.Value.Split(',').Select(x => FormatConvert.ToDateTimePeriod(x)));
                    }
                }

                return collection;
            }
            set
            {
                // The setter replaces every existing RDATE line and writes one property per
                // period, never a comma-joined list.
                Component.RemoveProperties("RDATE");
                foreach (var period in value)
                {
                    var rdate = new ICalendarProperty
                    {
                        Name = "RDATE",
                        Value = FormatConvert.ToString(period),
                        ValueType = period.HasTime ? null : "DATE"
                    };

                    // A floating or local time borrows the TZID of DTSTART; UTC times and
                    // date-only values get no TZID so they are not shifted twice.
                    rdate.SetParameterValue("TZID", period.HasTime && period.Start.Kind != DateTimeKind.Utc ? GetStartTzid() : null);
                    Component.Properties.Add(rdate);
                }
            }
        }

        /// <summary>
        /// Gets or sets the exception date-time list.
        /// </summary>
        public List<DateTimePeriod> ExceptionDateTimes
        {
            get
            {
                var collection = new List<DateTimePeriod>();
                foreach (var p in Component.GetProperties("EXDATE"))
                {
                    if (!string.IsNullOrEmpty(p.Value))
                    {
                        // Same flattening as RDATE: several EXDATE lines with comma-separated
                        // entries become one list.
                        collection.AddRange(p.Value.Split(',').Select(x => FormatConvert.ToDateTimePeriod(x)));
                    }
                }

                return collection;
            }
            set
            {
                Component.RemoveProperties("EXDATE");
                foreach (var date in value)
                {
                    var exdate = new ICalendarProperty
                    {
                        Name = "EXDATE",
                        Value = FormatConvert.ToString(date),
                        ValueType = date.HasTime ? null : "DATE"
                    };

                    // Mirrors RDATE: only non-UTC date-times take the DTSTART time zone.
                    exdate.SetParameterValue("TZID", date.HasTime && date.Start.Kind != DateTimeKind.Utc ? GetStartTzid() : null);
                    Component.Properties.Add(exdate);
                }
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Undoes iCalendar text escaping: "\n" or "\N" becomes a line feed and any other escaped
        /// character is kept literally, so "a\,b" reads as "a,b". A trailing lone backslash is
        /// dropped.
        /// </summary>
        private string GetText(string propertyName)
        {
            var sb = new StringBuilder();
            var escape = false;
            var s = Component.GetPropertyValue(propertyName);
            for (var i = 0; i < s.Length; i++)
            {
                var c = s[i];
                if (escape)
                {
                    if (c == 'n' || c == 'N')
                    {
                        sb.Append("\n");
                    }
                    else
                    {
                        sb.Append(c);
                    }

                    escape = false;
                }
                else if (c == '\\')
                {
                    escape = true;
                }
                else
                {
                    sb.Append(c);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Escapes backslash, semicolon and comma and turns line feeds into "\n"; other control
        /// characters, including carriage return, are dropped. Example: "x;y\r\nz" is stored as
        /// "x\;y\nz". A null text throws.
        /// </summary>
        private void SetText(string propertyName, string text)
        {
            var sb = new StringBuilder();
            foreach (var c in text)
            {
                if (c == '\\' || c == ';' || c == ',')
                {
                    sb.Append('\\');
                    sb.Append(c);
                }
                else if (c == '\n')
                {
                    sb.Append("\\n");
                }
                else if (!char.IsControl(c))
                {
                    sb.Append(c);
                }
            }

            Component.SetPropertyValue(propertyName, sb.ToString());
        }

        private void SetDateTime(string propertyName, DateTime dateTime, bool hasTime)
        {
            // MinValue and MaxValue act as "no date": the property is removed instead of writing
            // an out-of-range timestamp.
            if (dateTime == DateTime.MinValue || dateTime == DateTime.MaxValue)
            {
                Component.SetPropertyValue(propertyName, null);
                return;
            }

            var p = Component.GetOrAddProperty(propertyName);
            p.Value = FormatConvert.ToString(dateTime, hasTime);
            // Date-only values need VALUE=DATE; for date-times the parameter is removed so the
            // default DATE-TIME type applies.
            p.ValueType = hasTime ? null : "DATE";
            // TZID comes from DTSTART, so DTSTART must be set first for DTEND or RECURRENCE-ID to
            // carry the same zone.
            p.SetParameterValue("TZID", hasTime && dateTime.Kind != DateTimeKind.Utc ? GetStartTzid() : null);
        }

        /// <summary>
        /// Gets the date-time period.
        /// </summary>
        /// <returns>
        /// The date-time period.
        /// </returns>
        public DateTimePeriod GetPeriod()
        {
            var start = Start;
            var end = End;
            if (end != null)
            {
                // A date-only DTEND equal to DTSTART would give an empty period, so it is widened
                // to one whole day.
                if (!end.HasTime && end.Start == start.Start)
                {
                    return new DateTimePeriod(start.Start, TimeSpan.FromDays(1));
                }

                return new DateTimePeriod(start.Start, end.Start, true);
            }

            var duration = Duration;
            // A date-only event with neither DTEND nor DURATION lasts one day, e.g. DTSTART
            // 20240101 gives 1 January 00:00 to 2 January 00:00. A timed event with no duration
            // stays zero-length.
            if (duration == TimeSpan.Zero && !start.HasTime)
            {
                duration = TimeSpan.FromDays(1);
            }

            return new DateTimePeriod(start.Start, duration);
        }

        /// <summary>
        /// Gets the time zone identifier of the start date.
        /// </summary>
        /// <returns>The time zone identifier of the start date, or <c>null</c> if there is none.</returns>
        public string GetStartTzid()
        {
            var p = Component.GetProperty("DTSTART");
            if (p != null)
            {
                var tzid = p.GetParameterValue("TZID");
                if (!string.IsNullOrEmpty(tzid))
                {
                    return tzid;
                }
            }

            return null;
        }

        /// <summary>
        /// Sets the time zone identifier of the start date.
        /// </summary>
        /// <param name="tzid">The time zone identifier of the start date.</param>
        public void SetStartTzid(string tzid)
        {
            // Creates an empty DTSTART if none exists; passing null removes the TZID parameter.
            Component.GetOrAddProperty("DTSTART").SetParameterValue("TZID", tzid);
        }

        #endregion
    }
}
