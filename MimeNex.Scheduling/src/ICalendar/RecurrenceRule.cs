/*
 * Holds the parts of a recurrence rule that OccurrenceFinder expands into occurrences: a frequency
 * and interval, an optional count or end point, the BYxxx lists and the week's first day.
 */
using System;
using System.Collections.Generic;

namespace MimeNex.Scheduling.ICalendar
{
    public class RecurrenceRule
    {
        public RecurrenceRule()
        {
            Frequency = RecurrenceFrequency.DAILY;
            // DateTime.MaxValue here and Count 0 below are the no-limit values that
            // OccurrenceFinder tests for.
            Until = DateTime.MaxValue;
            Count = 0;
            Interval = 1;
            // The lists have private setters and start empty, so callers fill them in place; in
            // OccurrenceFinder an empty list places no restriction on occurrences.
            BySecond = new List<int>();
            ByMinute = new List<int>();
            ByHour = new List<int>();
            ByDay = new List<RecurrenceDay>();
            ByDayOfMonth = new List<int>();
            ByDayOfYear = new List<int>();
            ByWeekOfYear = new List<int>();
            ByMonth = new List<int>();
            ByPosition = new List<int>();
            FirstDayOfWeek = DayOfWeek.Monday;
        }

        public RecurrenceFrequency Frequency { get; set; }

        public DateTime Until { get; set; }

        public int Count { get; set; }

        public int Interval { get; set; }

        public List<int> BySecond { get; private set; }

        public List<int> ByMinute { get; private set; }

        public List<int> ByHour { get; private set; }

        public List<RecurrenceDay> ByDay { get; private set; }

        public List<int> ByDayOfMonth { get; private set; }

        public List<int> ByDayOfYear { get; private set; }

        public List<int> ByWeekOfYear { get; private set; }

        public List<int> ByMonth { get; private set; }

        public List<int> ByPosition { get; private set; }

        public DayOfWeek FirstDayOfWeek { get; set; }
    }
}
