/*
 * Enumerates the occurrences of a recurring calendar event as periods in local time. It starts
 * from a reference period, steps through a recurrence rule, merges in extra included periods and
 * skips excluded datetimes. GetFirstPeriod resets the shared counter and interval start and must
 * be called before GetNextPeriod, which each time takes the previous period by reference and
 * replaces it with the next one. Underneath, GetNextDateTime fills a queue one interval at a time:
 * GetIntervalStart aligns the first interval, GetDateTimesOfInterval expands the rule's BYxxx
 * lists into that interval's datetimes, and AddInterval steps to the next. The rule's count and
 * end point are checked as datetimes are taken from the queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace MimeNex.Scheduling.ICalendar
{
    public class OccurrenceFinder
    {
        /// <summary>
        /// Takes the rule, the event's own period as the reference occurrence, its recurrence
        /// periods as included periods and its exception datetimes from the event.
        /// </summary>
        public OccurrenceFinder(ICalendarEvent calendarEvent)
            : this(calendarEvent.RecurrenceRule, calendarEvent.GetPeriod(), calendarEvent.RecurrencePeriods, calendarEvent.ExceptionDateTimes)
        { }

        /// <summary>
        /// Parses a rule string and uses no included or excluded periods.
        /// </summary>
        public OccurrenceFinder(string rrule, DateTimePeriod referencePeriod)
            : this(FormatConvert.ToRecurrenceRule(rrule), referencePeriod, new List<DateTimePeriod>(), new List<DateTimePeriod>())
        { }

        public OccurrenceFinder(RecurrenceRule recurrenceRule, DateTimePeriod referencePeriod, List<DateTimePeriod> includedPeriods, List<DateTimePeriod> excludedDateTimes)
        {
            // All periods are converted to local time here and below, so every comparison in the
            // finder is between local values.
            referencePeriod = referencePeriod.ToLocalPeriod();
            
            this.recurrenceRule = recurrenceRule;
            referenceDateTime = referencePeriod.Start;
            duration = referencePeriod.Duration;

            queue = new LinkedList<DateTime>();
            counter = 0;
            // Placeholder until GetFirstPeriod sets it from the reference; calling GetNextPeriod
            // before GetFirstPeriod would start generating intervals from the minimum DateTime.
            nextIntervalStart = new DateTime();

            // Sorted by start so that FirstOrDefault in GetNextRecurringPeriod finds the earliest
            // included period after a given time.
            this.includedPeriods = includedPeriods.Select(x => x.ToLocalPeriod()).OrderBy(x => x.Start).ToList();
            
            // Order does not matter for exclusions, which are only tested with Any.
            this.excludedDateTimes = excludedDateTimes.Select(x => x.ToLocalPeriod()).ToList();
        }

        RecurrenceRule recurrenceRule;
        /// <summary>
        /// Every recurring occurrence reuses this duration, and the reference's time and day fill
        /// in any unit the rule leaves open.
        /// </summary>
        DateTime referenceDateTime;
        TimeSpan duration;

        /// <summary>
        /// Pending datetimes of the current interval: GetNextDateTime adds each with AddFirst in
        /// the order GetDateTimesOfInterval yields them, so the first one produced ends up at Last,
        /// where datetimes are taken from.
        /// </summary>
        LinkedList<DateTime> queue;
        /// <summary>
        /// Counts the rule's occurrences handed out, including the reference occurrence, so that it
        /// can be checked against the rule's Count. Included periods are not counted.
        /// </summary>
        int counter;
        /// <summary>
        /// Start of the next interval still to be expanded into the queue; aligned by
        /// GetIntervalStart and advanced by AddInterval.
        /// </summary>
        DateTime nextIntervalStart;

        List<DateTimePeriod> includedPeriods;
        List<DateTimePeriod> excludedDateTimes;

        /// <summary>
        /// Count 0 and Until DateTime.MaxValue are the rule's no-limit values, so only a rule with
        /// both has no last occurrence; without a rule there is a single occurrence, which is not
        /// infinite.
        /// </summary>
        public bool IsInfinite
        {
            get { return recurrenceRule != null && recurrenceRule.Count == 0 && recurrenceRule.Until == DateTime.MaxValue; }
        }

        // Occurrences are local, so a UTC end point is compared in local time too.
        DateTime LocalUntil
        {
            get { return recurrenceRule.Until.Kind == DateTimeKind.Utc ? recurrenceRule.Until.ToLocalTime() : recurrenceRule.Until; }
        }

        public bool IsMinimumDaily
        {
            // True without a rule or when the frequency compares at or above DAILY.
            get { return recurrenceRule == null || recurrenceRule.Frequency >= RecurrenceFrequency.DAILY; }
        }

        /// <summary>
        /// Periods are treated as half-open: an occurrence ending exactly at period.Start or
        /// starting exactly at period.End does not count. Only the span from the first occurrence's
        /// start to the last occurrence's end is compared, not each occurrence.
        /// </summary>
        public bool Intersects(DateTimePeriod period)
        {
            period = period.ToLocalPeriod();

            // GetFirstPeriod resets the shared counter and interval start, so this call cannot be
            // interleaved with a caller's own enumeration.
            var firstPeriod = GetFirstPeriod();
            if (firstPeriod == null)
                return false;
            if (firstPeriod.Start >= period.End)
                return false;
            // An unlimited series has no last period to compare, so any such series starting
            // before the period's end is taken as intersecting.
            if (IsInfinite)
                return true;

            // A finite series is walked to its end to find the last period, one step per
            // occurrence.
            var lastPeriod = firstPeriod;
            var nextPeriod = firstPeriod;
            while (GetNextPeriod(ref nextPeriod))
                lastPeriod = nextPeriod;
            if (lastPeriod.End <= period.Start)
                return false;

            return true;
        }

        /// <summary>
        /// Returns the reference occurrence unless it is excluded, in which case the first
        /// non-excluded recurring or included period is returned instead, or null when every one is
        /// excluded. Without a rule, exclusions are not consulted and the reference period is
        /// returned as is.
        /// </summary>
        public DateTimePeriod GetFirstPeriod()
        {
            var period = new DateTimePeriod(referenceDateTime, duration);

            // Set before exclusions are checked, so an excluded reference still uses up one of
            // Count; later excluded occurrences are likewise counted by GetNextDateTime before
            // they are tested.
            counter = 1;
            if (recurrenceRule != null)
            {
                // Aligns the first interval to the one holding the reference, so the interval's
                // other datetimes after the reference are generated too.
                nextIntervalStart = GetIntervalStart(referenceDateTime);
                if (excludedDateTimes.Count != 0)
                {
                    do
                    {
                        // A date-only exclusion removes any occurrence on that calendar date; one
                        // with a time removes only the occurrence starting at exactly that
                        // instant.
                        if (!excludedDateTimes.Any(x => x.HasTime ? x.Start == period.Start : x.Start.Date == period.Start.Date))
                            return period;
                    }
                    while (GetNextRecurringPeriod(ref period));
                    return null;
                }
            }

            return period;
        }

        /// <summary>
        /// nextPeriod carries in the previous period, whose start is the point searched after, and
        /// on true carries out the next non-excluded period. Without a rule there is only the
        /// reference occurrence, so included periods are never returned from here.
        /// </summary>
        public bool GetNextPeriod(ref DateTimePeriod nextPeriod)
        {
            if (recurrenceRule == null)
                return false;
            if (excludedDateTimes.Count != 0)
            {
                while (GetNextRecurringPeriod(ref nextPeriod))
                {
                    var nextPeriodLocal = nextPeriod;
                    // With a time, the exclusion must match the start exactly; without one,
                    // x.Start is compared with the occurrence's date at midnight.
                    if (!excludedDateTimes.Any(x => x.HasTime ? x.Start == nextPeriodLocal.Start : x.Start == nextPeriodLocal.Start.Date))
                        return true;
                }
                // Every remaining occurrence was excluded.
                return false;
            }
            return GetNextRecurringPeriod(ref nextPeriod);
        }

        // Determines the next recurring event.  An included period lying between the previous period and the next
        // recurring datetime is returned first; the recurring datetime is then kept for the following call.
        private bool GetNextRecurringPeriod(ref DateTimePeriod nextPeriod)
        {
            var previousDateTime = nextPeriod.Start;
            var nextDateTime = previousDateTime;

            if (GetNextDateTime(ref nextDateTime))
            {
                if (includedPeriods.Count != 0)
                {
                    // Example: previous 10:00, next recurring 12:00 and an included period at
                    // 11:00: 11:00 is returned and 12:00 goes back to the queue. The next call,
                    // with previous 11:00, takes 12:00 from the queue, since no included period
                    // lies after 11:00 and at or before 12:00.
                    var includedPeriod = includedPeriods.FirstOrDefault(x => x.Start > previousDateTime && x.Start <= nextDateTime);
                    if (includedPeriod != null)
                    {
                        // The recurring datetime is put back for the next call, and is not
                        // counted yet, unless the included period falls on the same instant, in
                        // which case both are the same occurrence.
                        if (includedPeriod.Start != nextDateTime)
                        {
                            queue.AddLast(nextDateTime);
                            // With Count 2 and counter at 1 after the reference, taking 12:00
                            // raised counter to 2; this restores 1, so 12:00 can still be taken on
                            // the next call.
                            counter--;
                        }
                        // A zero-length included period takes the reference occurrence's duration.
                        nextPeriod = includedPeriod.Duration == TimeSpan.Zero ? new DateTimePeriod(includedPeriod.Start, duration) : includedPeriod;
                        return true;
                    }
                }
                nextPeriod = new DateTimePeriod(nextDateTime, duration);
                return true;
            }
            // The rule is exhausted, so the remaining included periods are handed out one per call
            // in start order.
            if (includedPeriods.Count != 0)
            {
                var includedPeriod = includedPeriods.FirstOrDefault(x => x.Start > previousDateTime);
                if (includedPeriod != null)
                {
                    nextPeriod = includedPeriod.Duration == TimeSpan.Zero ? new DateTimePeriod(includedPeriod.Start, duration) : includedPeriod;
                    return true;
                }
            }
            return false;
        }

        // Determines next recurring event datetime, honouring the rule's count and end point.
        private bool GetNextDateTime(ref DateTime nextDateTime)
        {
            // Example with Count 3: GetFirstPeriod sets counter to 1, the next two calls raise it
            // to 2 and 3, and the fourth call stops here, giving three occurrences in all.
            if (recurrenceRule.Count != 0 && counter >= recurrenceRule.Count)
                return false;
            // Filters that can never match would otherwise leave the loop below advancing
            // intervals without ever filling the queue.
            if (queue.Count == 0 && !HasMatchableFilters())
                return false;

            while (queue.Count == 0)
            {
                // An interval starting after the end point cannot hold an occurrence within it.
                if (recurrenceRule.Until != DateTime.MaxValue && nextIntervalStart > LocalUntil)
                    return false;
                // Only datetimes after the previous occurrence are queued, which drops those of
                // the first interval at or before the reference so the reference is not handed out
                // twice.
                foreach (DateTime dateTime in GetDateTimesOfInterval(nextIntervalStart))
                    if (dateTime > nextDateTime)
                        queue.AddFirst(dateTime);
                nextIntervalStart = AddInterval(nextIntervalStart);
            }
            nextDateTime = queue.Last.Value;
            queue.RemoveLast();
            // The interval may start before the end point while this datetime lies past it; false
            // is returned without counting it.
            if (recurrenceRule.Until != DateTime.MaxValue && nextDateTime > LocalUntil)
                return false;
            counter++;
            return true;
        }

        // A filter list that holds values but none within its valid range can never match any interval.
        private bool HasMatchableFilters()
        {
            // Seconds allow 60 as well as 0 to 59. The signed lists reject zero and accept values
            // from -max to max, since negative values count from the end of the month, year or
            // set. A ByDay position is checked against plus or minus 53.
            return HasValueInRange(recurrenceRule.BySecond, 0, 60)
                && HasValueInRange(recurrenceRule.ByMinute, 0, 59)
                && HasValueInRange(recurrenceRule.ByHour, 0, 23)
                && HasValueInRange(recurrenceRule.ByMonth, 1, 12)
                && HasSignedValueInRange(recurrenceRule.ByDayOfMonth, 31)
                && HasSignedValueInRange(recurrenceRule.ByDayOfYear, 366)
                && HasSignedValueInRange(recurrenceRule.ByWeekOfYear, 53)
                && HasSignedValueInRange(recurrenceRule.ByPosition, int.MaxValue)
                && (recurrenceRule.ByDay.Count == 0 || recurrenceRule.ByDay.Any(x => x.Position >= -53 && x.Position <= 53));
        }

        private static bool HasValueInRange(List<int> values, int min, int max)
        {
            return values.Count == 0 || values.Any(x => x >= min && x <= max);
        }

        private static bool HasSignedValueInRange(List<int> values, int max)
        {
            return values.Count == 0 || values.Any(x => x != 0 && x >= -max && x <= max);
        }

        private List<DateTime> GetDateTimesOfInterval(DateTime intervalStart)
        {
            // Builds every combination of date, hour, minute and second; with the dates in order
            // and each unit list sorted, the combinations come out ascending.
            var dateTimes = new List<DateTime>();
            foreach (var date in GetDates(intervalStart))
                foreach (var hour in GetHours(intervalStart))
                    foreach (var minute in GetMinutes(intervalStart))
                        foreach (var second in GetSeconds(intervalStart))
                            dateTimes.Add(date.Add(new TimeSpan(hour, minute, second)));
            // ByPosition picks from the whole combined set by 1-based position, negative values
            // from the end: with five datetimes, -1 selects the fifth and 6 is dropped.
            if (recurrenceRule.ByPosition.Count != 0)
            {
                var dateTimesSelection = new List<DateTime>();
                foreach (var position in GetPositions(dateTimes.Count))
                    dateTimesSelection.Add(dateTimes[position - 1]);
                return dateTimesSelection;
            }
            return dateTimes;
        }

        private DateTime AddInterval(DateTime dateTime)
        {
            switch (recurrenceRule.Frequency)
            {
                case RecurrenceFrequency.SECONDLY:
                    return dateTime.AddSeconds(recurrenceRule.Interval);
                case RecurrenceFrequency.MINUTELY:
                    return dateTime.AddMinutes(recurrenceRule.Interval);
                case RecurrenceFrequency.HOURLY:
                    return dateTime.AddHours(recurrenceRule.Interval);
                case RecurrenceFrequency.DAILY:
                    return dateTime.AddDays(recurrenceRule.Interval);
                case RecurrenceFrequency.WEEKLY:
                    // DateTime has no AddWeeks, so a week interval steps by seven days.
                    return dateTime.AddDays(recurrenceRule.Interval * 7);
                case RecurrenceFrequency.MONTHLY:
                    return dateTime.AddMonths(recurrenceRule.Interval);
                case RecurrenceFrequency.YEARLY:
                    return dateTime.AddYears(recurrenceRule.Interval);
                default:
                    throw new Exception("The interval frequency is invalid.");
            }
        }

        /// <summary>
        /// Truncates a datetime to the start of the interval that holds it. The date expanders
        /// below treat a MONTHLY result as the month's first day, a YEARLY result as January 1 and
        /// a WEEKLY result as the first day of its week.
        /// </summary>
        private DateTime GetIntervalStart(DateTime dateTime)
        {
            switch (recurrenceRule.Frequency)
            {
                case RecurrenceFrequency.SECONDLY:
                    return dateTime.TruncateToSeconds();
                case RecurrenceFrequency.MINUTELY:
                    return dateTime.TruncateToMinutes();
                case RecurrenceFrequency.HOURLY:
                    return dateTime.TruncateToHours();
                case RecurrenceFrequency.DAILY:
                    return dateTime.Date;
                case RecurrenceFrequency.WEEKLY:
                    return dateTime.GetDateOfWeek(recurrenceRule.FirstDayOfWeek);
                case RecurrenceFrequency.MONTHLY:
                    return dateTime.GetDateOfMonth();
                case RecurrenceFrequency.YEARLY:
                    return dateTime.GetDateOfYear();
                default:
                    throw new Exception("The interval frequency is invalid.");
            }
        }

        /// <summary>
        /// For SECONDLY each interval is one second, so BySecond can only keep or drop that
        /// interval's own second; for other frequencies the listed seconds are expanded. Without
        /// BySecond, non-SECONDLY rules repeat the reference's second: DAILY from 09:30:15 with no
        /// BYxxx lists yields 09:30:15 on each date.
        /// </summary>
        private List<int> GetSeconds(DateTime intervalStart)
        {
            var seconds = new List<int>();
            if (recurrenceRule.BySecond.Count != 0)
            {
                seconds = recurrenceRule.BySecond.Where(x => x >= 0 && x <= 60).Distinct().OrderBy(x => x).ToList();
                if (recurrenceRule.Frequency == RecurrenceFrequency.SECONDLY)
                    seconds = seconds.Where(x => x == intervalStart.Second).ToList();
            }
            else
                seconds.Add(recurrenceRule.Frequency == RecurrenceFrequency.SECONDLY ? intervalStart.Second : referenceDateTime.Second);

            return seconds;
        }

        /// <summary>
        /// Same pattern as GetSeconds: for frequencies comparing at or below MINUTELY, ByMinute
        /// only keeps or drops the interval's own minute, and otherwise it expands the listed
        /// minutes.
        /// </summary>
        private List<int> GetMinutes(DateTime intervalStart)
        {
            var minutes = new List<int>();
            if (recurrenceRule.ByMinute.Count != 0)
            {
                minutes = recurrenceRule.ByMinute.Where(x => x >= 0 && x <= 59).Distinct().OrderBy(x => x).ToList();
                if (recurrenceRule.Frequency <= RecurrenceFrequency.MINUTELY)
                    minutes = minutes.Where(x => x == intervalStart.Minute).ToList();
            }
            else
                minutes.Add(recurrenceRule.Frequency <= RecurrenceFrequency.MINUTELY ? intervalStart.Minute : referenceDateTime.Minute);

            return minutes;
        }

        /// <summary>
        /// Same pattern again for hours, with HOURLY as the boundary.
        /// </summary>
        private List<int> GetHours(DateTime intervalStart)
        {
            var hours = new List<int>();
            if (recurrenceRule.ByHour.Count != 0)
            {
                hours = recurrenceRule.ByHour.Where(x => x >= 0 && x <= 23).Distinct().OrderBy(x => x).ToList();
                if (recurrenceRule.Frequency <= RecurrenceFrequency.HOURLY)
                    hours = hours.Where(x => x == intervalStart.Hour).ToList();
            }
            else
                hours.Add(recurrenceRule.Frequency <= RecurrenceFrequency.HOURLY ? intervalStart.Hour : referenceDateTime.Hour);

            return hours;
        }

        /// <summary>
        /// days are 1-based day numbers within a month or year whose first day falls on
        /// firstDayOfWeek, the weekday of the interval's first day. Only days whose weekday and
        /// position match some ByDay entry are kept, in the given order; position 0 matches every
        /// such weekday.
        /// </summary>
        private List<int> GetDaysOfInterval(int daysInInterval, DayOfWeek firstDayOfWeek, IEnumerable<int> days)
        {
            var daysOfInterval = new List<int>();
            foreach (var day in days)
            {
                // The weekday of day n is the first day's weekday moved on by n - 1 days.
                var dayOfWeek = (DayOfWeek)((((int)firstDayOfWeek) + day - 1) % 7);
                // Counts weeks of the interval, not calendar weeks: days 1 to 7 are week 1.
                // weekReverse is the matching count from the end, which negative positions
                // select: -1 is the last such weekday.
                var week = (day - 1) / 7 + 1;
                var weekReverse = (daysInInterval - day) / 7 + 1;

                // Example: in a 31-day month starting on a Wednesday, day 29 is a Wednesday with
                // week 28 / 7 + 1 = 5 and weekReverse 2 / 7 + 1 = 1, so it matches Wednesday at
                // position 5 and at -1.
                foreach (var recurrenceDay in recurrenceRule.ByDay)
                    if (recurrenceDay.DayOfWeek == dayOfWeek)
                        if (recurrenceDay.Position == 0 || recurrenceDay.Position == week || recurrenceDay.Position == -weekReverse)
                        {
                            daysOfInterval.Add(day);
                            // A day matched by several entries is added once.
                            break;
                        }
            }
            return daysOfInterval;
        }

        /// <summary>
        /// Negative days count back from the month's end: -1 in a 30-day month is 30. Days that do
        /// not exist in this month, such as 31 in a 30-day month, are dropped rather than moved.
        /// </summary>
        private List<int> GetDaysOfMonth(int daysInMonth)
        {
            var daysConverted = new List<int>();
            foreach (var day in recurrenceRule.ByDayOfMonth)
            {
                var dayConverted = day < 0 ? daysInMonth + day + 1 : day;
                if (dayConverted >= 1 && dayConverted <= daysInMonth)
                    daysConverted.Add(dayConverted);
            }
            return daysConverted.Distinct().OrderBy(x => x).ToList();
        }

        /// <summary>
        /// Same conversion against the year's length: -1 gives 365 or 366.
        /// </summary>
        private List<int> GetDaysOfYear(int daysInYear)
        {
            var daysConverted = new List<int>();
            foreach (var day in recurrenceRule.ByDayOfYear)
            {
                var dayConverted = day < 0 ? daysInYear + day + 1 : day;
                if (dayConverted >= 1 && dayConverted <= daysInYear)
                    daysConverted.Add(dayConverted);
            }
            return daysConverted.Distinct().OrderBy(x => x).ToList();
        }

        /// <summary>
        /// Same conversion for week numbers against the year's week count.
        /// </summary>
        private List<int> GetWeeksOfYear(int weeksInYear)
        {
            var weeksConverted = new List<int>();
            foreach (var week in recurrenceRule.ByWeekOfYear)
            {
                var weekConverted = week < 0 ? weeksInYear + week + 1 : week;
                if (weekConverted >= 1 && weekConverted <= weeksInYear)
                    weeksConverted.Add(weekConverted);
            }
            return weeksConverted.Distinct().OrderBy(x => x).ToList();
        }

        private List<int> GetMonths()
        {
            return recurrenceRule.ByMonth.Where(v => v >= 1 && v <= 12).Distinct().OrderBy(v => v).ToList();
        }

        /// <summary>
        /// Out-of-range positions are dropped, and sorting keeps the selected datetimes in the
        /// order of the set.
        /// </summary>
        private List<int> GetPositions(int datesInInterval)
        {
            var positionsConverted = new List<int>();
            foreach (var position in recurrenceRule.ByPosition)
            {
                var positionConverted = position < 0 ? datesInInterval + position + 1 : position;
                if (positionConverted >= 1 && positionConverted <= datesInInterval)
                    positionsConverted.Add(positionConverted);
            }
            return positionsConverted.Distinct().OrderBy(x => x).ToList();
        }

        /// <summary>
        /// For the remaining frequencies an interval lies within one date, so ByMonth, ByDayOfYear,
        /// ByDayOfMonth and ByDay only keep or drop that date. ByDay positions and ByWeekOfYear are
        /// not consulted there.
        /// </summary>
        private List<DateTime> GetDates(DateTime intervalStart)
        {
            switch (recurrenceRule.Frequency)
            {
                case RecurrenceFrequency.WEEKLY:
                    return GetDatesOfWeek(intervalStart);
                case RecurrenceFrequency.MONTHLY:
                    return GetDatesOfMonth(intervalStart);
                case RecurrenceFrequency.YEARLY:
                    return GetDatesOfYear(intervalStart);
                default:
                    var dates = new List<DateTime>();
                    var date = intervalStart.Date;

                    if (recurrenceRule.ByMonth.Count != 0 && !GetMonths().Contains(date.Month))
                        return dates;
                    if (recurrenceRule.ByDayOfYear.Count != 0)
                    {
                        var daysInYear = DateTimeFormatInfo.InvariantInfo.Calendar.GetDaysInYear(date.Year);
                        var dayOfYear = DateTimeFormatInfo.InvariantInfo.Calendar.GetDayOfYear(date);
                        if (!GetDaysOfYear(daysInYear).Contains(dayOfYear))
                            return dates;
                    }
                    if (recurrenceRule.ByDayOfMonth.Count != 0)
                    {
                        var daysInMonth = DateTime.DaysInMonth(date.Year, date.Month);
                        if (!GetDaysOfMonth(daysInMonth).Contains(date.Day))
                            return dates;
                    }
                    if (recurrenceRule.ByDay.Count != 0)
                    {
                        var isOk = false;
                        var dayOfWeek = date.DayOfWeek;
                        foreach (var recurrenceDay in recurrenceRule.ByDay)
                            if (recurrenceDay.DayOfWeek == dayOfWeek)
                            {
                                isOk = true;
                                break;
                            }
                        if (!isOk)
                            return dates;
                    }

                    dates.Add(intervalStart.Date);
                    return dates;
            }
        }

        private List<DateTime> GetDatesOfWeek(DateTime startOfWeek)
        {
            var dates = new List<DateTime>();
            // The week's first day is taken from startOfWeek itself, so offsets 0 to 6 run through
            // the week in order; ByDay positions are ignored here.
            var firstDayOfWeek = startOfWeek.DayOfWeek;

            // Without ByDay, the reference's weekday is used: with the week starting on Monday and
            // a Thursday reference, (4 - 1 + 7) % 7 = 3 days are added.
            if (recurrenceRule.ByDay.Count != 0)
            {
                for (int dayOffset = 0; dayOffset < 7; dayOffset++)
                {
                    var dayOfWeek = (DayOfWeek)(((int)firstDayOfWeek + dayOffset) % 7);
                    foreach (var recurrenceDay in recurrenceRule.ByDay)
                        if (recurrenceDay.DayOfWeek == dayOfWeek)
                        {
                            dates.Add(startOfWeek.AddDays(dayOffset));
                            break;
                        }
                }
            }
            else
                dates.Add(startOfWeek.AddDays(((int)referenceDateTime.DayOfWeek - (int)firstDayOfWeek + 7) % 7));

            // ByMonth filters afterwards, so a week spanning two months can keep only its days in
            // a listed month.
            if (recurrenceRule.ByMonth.Count != 0)
            {
                var months = GetMonths();
                dates = dates.Where(x => months.Contains(x.Month)).ToList();
            }
            return dates;
        }

        private List<DateTime> GetDatesOfMonth(DateTime startOfMonth)
        {
            var dates = new List<DateTime>();
            if (recurrenceRule.ByMonth.Count != 0 && !GetMonths().Contains(startOfMonth.Month))
                return dates;

            // Without day lists, the reference's day is used, clamped to the month's length: a
            // reference on the 31st gives the 30th in a 30-day month.
            var daysInMonth = DateTime.DaysInMonth(startOfMonth.Year, startOfMonth.Month);
            // When both lists are set, ByDay filters the ByDayOfMonth days, with positions still
            // counted over the whole month; with only ByDay, every day of the month is a
            // candidate.
            if (recurrenceRule.ByDayOfMonth.Count != 0 || recurrenceRule.ByDay.Count != 0)
            {
                var days = new List<int>();
                if (recurrenceRule.ByDayOfMonth.Count != 0)
                    days = GetDaysOfMonth(daysInMonth);
                if (recurrenceRule.ByDay.Count != 0)
                    days = GetDaysOfInterval(daysInMonth, startOfMonth.DayOfWeek, days.Count == 0 ? Enumerable.Range(1, daysInMonth) : days);

                foreach (var day in days)
                    dates.Add(startOfMonth.AddDays(day - 1));
            }
            else
                dates.Add(startOfMonth.AddDays(Math.Min(referenceDateTime.Day, daysInMonth) - 1));

            return dates;
        }

        /// <summary>
        /// The branches take priority in order: ByMonth, then ByWeekOfYear, then the day lists. In
        /// the ByMonth branch, GetDatesOfMonth applies ByDayOfMonth and ByDay per month, and
        /// ByWeekOfYear and ByDayOfYear are not consulted.
        /// </summary>
        private List<DateTime> GetDatesOfYear(DateTime startOfYear)
        {
            var dates = new List<DateTime>();
            if (recurrenceRule.ByMonth.Count != 0)
            {
                foreach (var month in GetMonths())
                    dates.AddRange(GetDatesOfMonth(startOfYear.AddMonths(month - 1)));
            }
            else if (recurrenceRule.ByWeekOfYear.Count != 0)
            {
                // The week number of December 31 under the first-four-day rule gives the year's
                // week count, which negative week numbers count back from. Week n is then the
                // seven days starting (n - 1) * 7 days after January 1, with January 1's weekday
                // as their first day.
                var weeksInYear = DateTimeFormatInfo.InvariantInfo.Calendar.GetWeekOfYear(new DateTime(startOfYear.Year, 12, 31), CalendarWeekRule.FirstFourDayWeek, recurrenceRule.FirstDayOfWeek);
                foreach (var week in GetWeeksOfYear(weeksInYear))
                    dates.AddRange(GetDatesOfWeek(startOfYear.AddDays((week - 1) * 7)));
            }
            else if (recurrenceRule.ByDayOfYear.Count != 0 || recurrenceRule.ByDayOfMonth.Count != 0 || recurrenceRule.ByDay.Count != 0)
            {
                var days = new List<int>();
                var daysInYear = DateTimeFormatInfo.InvariantInfo.Calendar.GetDaysInYear(startOfYear.Year);
                if (recurrenceRule.ByDayOfYear.Count != 0)
                    days = GetDaysOfYear(daysInYear);
                if (recurrenceRule.ByDayOfMonth.Count != 0)
                {
                    // ByDayOfMonth days become day-of-year numbers by adding the days of earlier
                    // months, and are joined with any ByDayOfYear days: day 1 in a non-leap year
                    // gives 1, 32, 60 and so on.
                    var daysBeforeMonth = 0;
                    for (int month = 1; month <= 12; month++)
                    {
                        var daysInMonth = DateTime.DaysInMonth(startOfYear.Year, month);
                        foreach (var day in GetDaysOfMonth(daysInMonth))
                            days.Add(daysBeforeMonth + day);
                        daysBeforeMonth += daysInMonth;
                    }
                    days = days.Distinct().OrderBy(v => v).ToList();
                }
                // ByDay then filters those days, or chooses from the whole year with positions
                // counted across it, so position 1 with Monday is the year's first Monday.
                if (recurrenceRule.ByDay.Count != 0)
                    days = GetDaysOfInterval(daysInYear, startOfYear.DayOfWeek, days.Count == 0 ? Enumerable.Range(1, daysInYear) : days);

                foreach (var day in days)
                    dates.Add(startOfYear.AddDays(day - 1));
            }
            else
            {
                // With no lists, the reference's month and day recur, clamped to that month's
                // length: a February 29 reference gives February 28 in a non-leap year. The Kind
                // of the interval start is kept.
                var daysInMonth = DateTime.DaysInMonth(startOfYear.Year, referenceDateTime.Month);
                var day = Math.Min(referenceDateTime.Day, daysInMonth);
                dates.Add(DateTime.SpecifyKind(new DateTime(startOfYear.Year, referenceDateTime.Month, day), startOfYear.Kind));
            }

            return dates;
        }
    }
}
