using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace MimeNex.Scheduling.ICalendar
{
    /// <summary>
    /// Converts between iCalendar text values (RFC 5545) and their .NET counterparts. Parsing and
    /// formatting use the invariant culture.
    /// </summary>
    /// <remarks>
    /// A date-time with a trailing Z is UTC. A date-time without it, whether floating or qualified by
    /// a TZID parameter, and a date are taken as local time.
    /// </remarks>
    public static class FormatConvert
    {
        #region Fields

        private const string DateFormat = "yyyyMMdd";
        private const string DateTimeFormat = "yyyyMMdd'T'HHmmss";

        private static readonly string[] DayNames = { "SU", "MO", "TU", "WE", "TH", "FR", "SA" };

        #endregion

        #region Public Methods

        /// <summary>
        /// Converts a DATE or DATE-TIME value to a <see cref="DateTime"/>.
        /// </summary>
        /// <param name="str">The value, e.g. "20240101", "20240101T100000" or "20240101T090000Z".</param>
        /// <returns>The date and time, of kind <see cref="DateTimeKind.Utc"/> for a value with a trailing Z and of kind <see cref="DateTimeKind.Local"/> otherwise.</returns>
        /// <exception cref="System.FormatException">The value is not a date or date-time.</exception>
        public static DateTime ToDateTime(string str)
        {
            var s = str.Trim().ToUpperInvariant();
            var kind = DateTimeKind.Local;
            if (s.EndsWith("Z"))
            {
                s = s.Substring(0, s.Length - 1);
                kind = DateTimeKind.Utc;
            }

            // A date has no time of day to shift, so a Z after a date is not accepted.
            var format = s.Length == DateFormat.Length && kind == DateTimeKind.Local ? DateFormat : DateTimeFormat;
            DateTime dateTime;
            if (!DateTime.TryParseExact(s, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime))
            {
                throw new FormatException(string.Format("The value \"{0}\" is not a date or date-time.", str));
            }

            return DateTime.SpecifyKind(dateTime, kind);
        }

        /// <summary>
        /// Converts a DATE, DATE-TIME or PERIOD value to a <see cref="DateTimePeriod"/>.
        /// </summary>
        /// <param name="str">The value: a date, a date-time, or a start date-time followed by "/" and an end date-time or a duration.</param>
        /// <returns>The period. A date gives a date period and a single date-time a period of zero duration.</returns>
        /// <exception cref="System.FormatException">The value is not a date, date-time or period.</exception>
        public static DateTimePeriod ToDateTimePeriod(string str)
        {
            var parts = str.Split('/');
            if (parts.Length > 2)
            {
                throw new FormatException(string.Format("The value \"{0}\" is not a period.", str));
            }

            var start = ToDateTime(parts[0]);
            var hasTime = HasTime(parts[0]);
            if (parts.Length == 1)
            {
                return new DateTimePeriod(start, hasTime);
            }

            var s = parts[1].Trim().TrimStart('+', '-');
            if (s.StartsWith("P", StringComparison.OrdinalIgnoreCase))
            {
                return new DateTimePeriod(start, start + ToTimeSpan(parts[1]), hasTime);
            }

            return new DateTimePeriod(start, ToDateTime(parts[1]), hasTime);
        }

        /// <summary>
        /// Converts a DURATION value to a <see cref="TimeSpan"/>.
        /// </summary>
        /// <param name="str">The value, e.g. "PT1H30M", "P1D", "-PT15M" or "P2W".</param>
        /// <returns>The duration.</returns>
        /// <exception cref="System.FormatException">The value is not a duration.</exception>
        public static TimeSpan ToTimeSpan(string str)
        {
            var s = str.Trim().ToUpperInvariant();
            var i = 0;
            var negative = false;
            if (i < s.Length && (s[i] == '+' || s[i] == '-'))
            {
                negative = s[i] == '-';
                i++;
            }

            if (i >= s.Length || s[i] != 'P')
            {
                throw new FormatException(string.Format("The value \"{0}\" is not a duration.", str));
            }

            i++;
            var timeSpan = TimeSpan.Zero;
            var inTime = false;
            var components = 0;
            while (i < s.Length)
            {
                if (s[i] == 'T' && !inTime)
                {
                    inTime = true;
                    i++;
                    continue;
                }

                var digits = i;
                while (i < s.Length && s[i] >= '0' && s[i] <= '9')
                {
                    i++;
                }

                if (i == digits || i == s.Length)
                {
                    throw new FormatException(string.Format("The value \"{0}\" is not a duration.", str));
                }

                var n = int.Parse(s.Substring(digits, i - digits), NumberStyles.None, CultureInfo.InvariantCulture);
                // Weeks and days belong before the T, hours, minutes and seconds after it; a
                // month is not a fixed length and has no designator in a DURATION.
                switch (inTime ? "T" + s[i] : s[i].ToString())
                {
                    case "W":
                        timeSpan += TimeSpan.FromDays(7.0 * n);
                        break;

                    case "D":
                        timeSpan += TimeSpan.FromDays(n);
                        break;

                    case "TH":
                        timeSpan += TimeSpan.FromHours(n);
                        break;

                    case "TM":
                        timeSpan += TimeSpan.FromMinutes(n);
                        break;

                    case "TS":
                        timeSpan += TimeSpan.FromSeconds(n);
                        break;

                    default:
                        throw new FormatException(string.Format("The value \"{0}\" is not a duration.", str));
                }

                components++;
                i++;
            }

            if (components == 0)
            {
                throw new FormatException(string.Format("The value \"{0}\" is not a duration.", str));
            }

            return negative ? timeSpan.Negate() : timeSpan;
        }

        /// <summary>
        /// Converts an RRULE value to a <see cref="RecurrenceRule"/>.
        /// </summary>
        /// <param name="str">The value, e.g. "FREQ=WEEKLY;UNTIL=20240129T090000Z;BYDAY=MO,-1FR".</param>
        /// <returns>The recurrence rule.</returns>
        /// <remarks>
        /// UNTIL is read like any date or date-time value: with a trailing Z it is UTC, otherwise
        /// local time. Rule parts that are not known are ignored.
        /// </remarks>
        /// <exception cref="System.FormatException">The value has no FREQ or a rule part is invalid.</exception>
        public static RecurrenceRule ToRecurrenceRule(string str)
        {
            var recurrenceRule = new RecurrenceRule();
            var hasFrequency = false;
            foreach (var part in str.Split(';'))
            {
                if (part.Trim().Length == 0)
                {
                    continue;
                }

                var index = part.IndexOf('=');
                if (index == -1)
                {
                    throw new FormatException(string.Format("The rule part \"{0}\" has no value.", part));
                }

                var name = part.Substring(0, index).Trim().ToUpperInvariant();
                var value = part.Substring(index + 1).Trim().ToUpperInvariant();
                switch (name)
                {
                    case "FREQ":
                        if (!Enum.GetNames(typeof(RecurrenceFrequency)).Contains(value))
                        {
                            throw new FormatException(string.Format("The frequency \"{0}\" is invalid.", value));
                        }

                        recurrenceRule.Frequency = (RecurrenceFrequency)Enum.Parse(typeof(RecurrenceFrequency), value);
                        hasFrequency = true;
                        break;

                    case "UNTIL":
                        recurrenceRule.Until = ToDateTime(value);
                        break;

                    case "COUNT":
                        recurrenceRule.Count = ToInt32(value);
                        break;

                    case "INTERVAL":
                        recurrenceRule.Interval = ToInt32(value);
                        break;

                    case "BYSECOND":
                        recurrenceRule.BySecond.AddRange(ToInt32List(value));
                        break;

                    case "BYMINUTE":
                        recurrenceRule.ByMinute.AddRange(ToInt32List(value));
                        break;

                    case "BYHOUR":
                        recurrenceRule.ByHour.AddRange(ToInt32List(value));
                        break;

                    case "BYDAY":
                        recurrenceRule.ByDay.AddRange(value.Split(',').Select(ToRecurrenceDay));
                        break;

                    case "BYMONTHDAY":
                        recurrenceRule.ByDayOfMonth.AddRange(ToInt32List(value));
                        break;

                    case "BYYEARDAY":
                        recurrenceRule.ByDayOfYear.AddRange(ToInt32List(value));
                        break;

                    case "BYWEEKNO":
                        recurrenceRule.ByWeekOfYear.AddRange(ToInt32List(value));
                        break;

                    case "BYMONTH":
                        recurrenceRule.ByMonth.AddRange(ToInt32List(value));
                        break;

                    case "BYSETPOS":
                        recurrenceRule.ByPosition.AddRange(ToInt32List(value));
                        break;

                    case "WKST":
                        recurrenceRule.FirstDayOfWeek = ToDayOfWeek(value);
                        break;
                }
            }

            if (!hasFrequency)
            {
                throw new FormatException(string.Format("The rule \"{0}\" has no frequency.", str));
            }

            return recurrenceRule;
        }

        /// <summary>
        /// Converts a <see cref="DateTime"/> to a DATE or DATE-TIME value.
        /// </summary>
        /// <param name="dateTime">The date and time.</param>
        /// <param name="hasTime"><c>true</c> for a DATE-TIME value; <c>false</c> for a DATE value.</param>
        /// <returns>The value, e.g. "20240101", "20240101T100000", or "20240101T090000Z" for a UTC date-time.</returns>
        public static string ToString(DateTime dateTime, bool hasTime)
        {
            if (!hasTime)
            {
                return dateTime.ToString(DateFormat, CultureInfo.InvariantCulture);
            }

            var s = dateTime.ToString(DateTimeFormat, CultureInfo.InvariantCulture);
            return dateTime.Kind == DateTimeKind.Utc ? s + "Z" : s;
        }

        /// <summary>
        /// Converts a <see cref="TimeSpan"/> to a DURATION value.
        /// </summary>
        /// <param name="timeSpan">The duration. Fractions of a second are dropped.</param>
        /// <returns>The value, e.g. "PT1H30M", "P1D", "-PT15M" or "P2W".</returns>
        public static string ToString(TimeSpan timeSpan)
        {
            var sb = new StringBuilder();
            var seconds = Math.Abs(timeSpan.Ticks / TimeSpan.TicksPerSecond);
            if (timeSpan < TimeSpan.Zero && seconds != 0)
            {
                sb.Append('-');
            }

            sb.Append('P');
            if (seconds != 0 && seconds % (7 * 86400) == 0)
            {
                // A week count stands alone in a DURATION.
                sb.Append(seconds / (7 * 86400)).Append('W');
                return sb.ToString();
            }

            var days = seconds / 86400;
            var units = new[] { seconds / 3600 % 24, seconds / 60 % 60, seconds % 60 };
            if (days != 0)
            {
                sb.Append(days).Append('D');
            }

            // Hours may only be followed by minutes and minutes by seconds, so the units between the
            // first and the last one that is not zero are all written, e.g. "PT1H0M30S".
            var first = Array.FindIndex(units, x => x != 0);
            var last = Array.FindLastIndex(units, x => x != 0);
            if (first == -1 && days == 0)
            {
                first = last = 2;
            }

            if (first != -1)
            {
                sb.Append('T');
                for (var i = first; i <= last; i++)
                {
                    sb.Append(units[i]).Append("HMS"[i]);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Converts a <see cref="RecurrenceRule"/> to an RRULE value.
        /// </summary>
        /// <param name="recurrenceRule">The recurrence rule.</param>
        /// <returns>The value, e.g. "FREQ=WEEKLY;UNTIL=20240129T090000Z;BYDAY=MO,-1FR".</returns>
        /// <remarks>
        /// A UTC UNTIL is written with a trailing Z, a local one at midnight as a date and any other
        /// local one as a floating date-time. Parts that have their default value are left out.
        /// </remarks>
        public static string ToString(RecurrenceRule recurrenceRule)
        {
            var parts = new List<string>();
            parts.Add("FREQ=" + recurrenceRule.Frequency);
            if (recurrenceRule.Until != DateTime.MaxValue)
            {
                var until = recurrenceRule.Until;
                parts.Add("UNTIL=" + ToString(until, until.Kind == DateTimeKind.Utc || until.TimeOfDay != TimeSpan.Zero));
            }

            if (recurrenceRule.Count != 0)
            {
                parts.Add("COUNT=" + ToString(recurrenceRule.Count));
            }

            if (recurrenceRule.Interval != 1)
            {
                parts.Add("INTERVAL=" + ToString(recurrenceRule.Interval));
            }

            AddListPart(parts, "BYSECOND", recurrenceRule.BySecond.Select(ToString));
            AddListPart(parts, "BYMINUTE", recurrenceRule.ByMinute.Select(ToString));
            AddListPart(parts, "BYHOUR", recurrenceRule.ByHour.Select(ToString));
            AddListPart(parts, "BYDAY", recurrenceRule.ByDay.Select(x => (x.Position != 0 ? ToString(x.Position) : "") + DayNames[(int)x.DayOfWeek]));
            AddListPart(parts, "BYMONTHDAY", recurrenceRule.ByDayOfMonth.Select(ToString));
            AddListPart(parts, "BYYEARDAY", recurrenceRule.ByDayOfYear.Select(ToString));
            AddListPart(parts, "BYWEEKNO", recurrenceRule.ByWeekOfYear.Select(ToString));
            AddListPart(parts, "BYMONTH", recurrenceRule.ByMonth.Select(ToString));
            AddListPart(parts, "BYSETPOS", recurrenceRule.ByPosition.Select(ToString));
            if (recurrenceRule.FirstDayOfWeek != DayOfWeek.Monday)
            {
                parts.Add("WKST=" + DayNames[(int)recurrenceRule.FirstDayOfWeek]);
            }

            return string.Join(";", parts.ToArray());
        }

        /// <summary>
        /// Converts a <see cref="DateTimePeriod"/> to a DATE, DATE-TIME or PERIOD value.
        /// </summary>
        /// <param name="period">The period.</param>
        /// <returns>
        /// A date for a date period, a date-time for a period of zero duration, and otherwise the
        /// start and end date-times separated by "/".
        /// </returns>
        public static string ToString(DateTimePeriod period)
        {
            if (!period.HasTime)
            {
                return ToString(period.Start, false);
            }

            if (period.Duration == TimeSpan.Zero)
            {
                return ToString(period.Start, true);
            }

            return ToString(period.Start, true) + "/" + ToString(period.End, true);
        }

        #endregion

        #region Private Methods

        private static bool HasTime(string str)
        {
            return str.IndexOf('T') != -1 || str.IndexOf('t') != -1;
        }

        private static int ToInt32(string str)
        {
            int i;
            if (!int.TryParse(str, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out i))
            {
                throw new FormatException(string.Format("The value \"{0}\" is not an integer.", str));
            }

            return i;
        }

        private static List<int> ToInt32List(string str)
        {
            return str.Split(',').Select(ToInt32).ToList();
        }

        private static string ToString(int i)
        {
            return i.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Converts a weekday with an optional signed position, e.g. "MO", "2MO" or "-1FR".
        /// </summary>
        private static RecurrenceDay ToRecurrenceDay(string str)
        {
            if (str.Length < 2)
            {
                throw new FormatException(string.Format("The weekday \"{0}\" is invalid.", str));
            }

            var position = str.Substring(0, str.Length - 2);
            return new RecurrenceDay
            {
                DayOfWeek = ToDayOfWeek(str.Substring(str.Length - 2)),
                Position = position.Length == 0 ? 0 : ToInt32(position)
            };
        }

        private static DayOfWeek ToDayOfWeek(string str)
        {
            var index = Array.IndexOf(DayNames, str);
            if (index == -1)
            {
                throw new FormatException(string.Format("The weekday \"{0}\" is invalid.", str));
            }

            return (DayOfWeek)index;
        }

        private static void AddListPart(List<string> parts, string name, IEnumerable<string> values)
        {
            var value = string.Join(",", values.ToArray());
            if (value.Length != 0)
            {
                parts.Add(name + "=" + value);
            }
        }

        #endregion
    }
}
