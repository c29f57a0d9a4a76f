/*
 * Pairs a weekday with a position; OccurrenceFinder treats position 0 as every such weekday.
 */
using System;

namespace MimeNex.Scheduling.ICalendar
{
    public class RecurrenceDay
    {
        public DayOfWeek DayOfWeek;

        public int Position;
    }
}
