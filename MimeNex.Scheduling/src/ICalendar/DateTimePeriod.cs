using System;

namespace MimeNex.Scheduling.ICalendar
{
    /// <summary>
    /// Represents a period of time between a start and an end, or a single date or date-time when
    /// both are equal.
    /// </summary>
    /// <remarks>
    /// A period without time is a date period (VALUE=DATE): its values are calendar dates that
    /// belong to no time zone, so converting it to local or universal time never shifts them.
    /// </remarks>
    public class DateTimePeriod
    {
        #region Constructors

        /// <summary>
        /// Constructs a <see cref="DateTimePeriod"/> object.
        /// </summary>
        /// <param name="start">The start date and time.</param>
        /// <param name="end">The end date and time.</param>
        /// <param name="hasTime"><c>true</c> if the period has a time of day; <c>false</c> if it is a date period.</param>
        public DateTimePeriod(DateTime start, DateTime end, bool hasTime)
        {
            Start = start;
            End = end;
            HasTime = hasTime;
        }

        /// <summary>
        /// Constructs a <see cref="DateTimePeriod"/> object with a zero duration.
        /// </summary>
        /// <param name="start">The date and time.</param>
        /// <param name="hasTime"><c>true</c> if the value has a time of day; <c>false</c> if it is a date.</param>
        public DateTimePeriod(DateTime start, bool hasTime)
            : this(start, start, hasTime)
        {
        }

        /// <summary>
        /// Constructs a <see cref="DateTimePeriod"/> object with a time of day.
        /// </summary>
        /// <param name="start">The start date and time.</param>
        /// <param name="duration">The duration.</param>
        public DateTimePeriod(DateTime start, TimeSpan duration)
            : this(start, start + duration, true)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the start date and time.
        /// </summary>
        public DateTime Start { get; private set; }

        /// <summary>
        /// Gets the end date and time.
        /// </summary>
        public DateTime End { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the period has a time of day; <c>false</c> for a date period.
        /// </summary>
        public bool HasTime { get; private set; }

        /// <summary>
        /// Gets the duration.
        /// </summary>
        public TimeSpan Duration
        {
            get { return End - Start; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Converts the period to local time.
        /// </summary>
        /// <returns>
        /// The period in local time. UTC values are converted and other values are taken as local
        /// already; the values of a date period are kept and only marked as local.
        /// </returns>
        public DateTimePeriod ToLocalPeriod()
        {
            return new DateTimePeriod(ToLocalTime(Start), ToLocalTime(End), HasTime);
        }

        /// <summary>
        /// Converts the period to universal time.
        /// </summary>
        /// <returns>
        /// The period in universal time. Local and unspecified values are converted; the values of
        /// a date period are kept and only marked as universal.
        /// </returns>
        public DateTimePeriod ToUniversalPeriod()
        {
            return new DateTimePeriod(ToUniversalTime(Start), ToUniversalTime(End), HasTime);
        }

        /// <summary>
        /// Determines whether two periods have the same start.
        /// </summary>
        /// <param name="a">The first period, or <c>null</c>.</param>
        /// <param name="b">The second period, or <c>null</c>.</param>
        /// <returns>
        /// <c>true</c> if both are <c>null</c> or both start at the same date and time; <c>false</c> if
        /// only one is <c>null</c>.
        /// </returns>
        /// <remarks>
        /// The starts are compared as they stand, without regard to their <see cref="DateTimeKind"/>.
        /// </remarks>
        public static bool StartEquals(DateTimePeriod a, DateTimePeriod b)
        {
            if (a == null || b == null)
            {
                return a == null && b == null;
            }

            return a.Start == b.Start;
        }

        #endregion

        #region Private Methods

        private DateTime ToLocalTime(DateTime dateTime)
        {
            // MinValue and MaxValue stand for an open start or end and are never shifted.
            if (!HasTime || dateTime.Kind != DateTimeKind.Utc || dateTime == DateTime.MinValue || dateTime == DateTime.MaxValue)
            {
                return DateTime.SpecifyKind(dateTime, DateTimeKind.Local);
            }

            return dateTime.ToLocalTime();
        }

        private DateTime ToUniversalTime(DateTime dateTime)
        {
            if (!HasTime || dateTime.Kind == DateTimeKind.Utc || dateTime == DateTime.MinValue || dateTime == DateTime.MaxValue)
            {
                return DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
            }

            // An unspecified value is taken as local time.
            return DateTime.SpecifyKind(dateTime, DateTimeKind.Local).ToUniversalTime();
        }

        #endregion
    }
}
