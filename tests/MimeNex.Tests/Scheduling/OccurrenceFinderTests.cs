/*
 * These tests expand a recurrence rule from a one-hour reference period into start times through
 * OccurrenceFinder and compare them with the expected dates. They cover monthly day positions
 * counted from either end of the month and a yearly rule that starts on a leap day. A third case
 * adds a recurrence date on top of a rule with COUNT. The expected values are unspecified-kind
 * DateTimes while the references are local ones; the comparison still works because DateTime
 * equality compares ticks only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MimeNex.Scheduling.ICalendar;
using Xunit;

namespace MimeNex.Tests.Scheduling
{
    public class OccurrenceFinderTests
    {
        /// <summary>
        /// Collects the start of the first period, then keeps asking GetNextPeriod, which advances
        /// the same period variable by ref. It stops after ten starts so that a rule without COUNT
        /// or UNTIL cannot loop forever.
        /// </summary>
        private static List<DateTime> Starts(string rrule, DateTime reference, params DateTime[] rdates)
        {
            // Each extra date becomes its own period, and the exclusion list is always empty here.
            var finder = new OccurrenceFinder(FormatConvert.ToRecurrenceRule(rrule), new DateTimePeriod(reference, TimeSpan.FromHours(1)),
                rdates.Select(x => new DateTimePeriod(x, true)).ToList(), new List<DateTimePeriod>());
            var starts = new List<DateTime>();
            var period = finder.GetFirstPeriod();
            starts.Add(period.Start);
            while (starts.Count < 10 && finder.GetNextPeriod(ref period))
                starts.Add(period.Start);
            return starts;
        }

        [Fact]
        public void MonthlyDayPositionsCountFromTheStartAndFromTheEnd()
        {
            var reference = new DateTime(2026, 1, 12, 9, 0, 0, DateTimeKind.Local);

            // 12 January 2026 is the second Monday of its month. Counting Mondays from the start
            // then gives 9 February and 9 March, both at the reference time of day.
            Assert.Equal(new[] { reference, new DateTime(2026, 2, 9, 9, 0, 0), new DateTime(2026, 3, 9, 9, 0, 0) },
                Starts("FREQ=MONTHLY;COUNT=3;BYDAY=2MO", reference));
            // The reference, a Monday, still comes first and counts toward COUNT=3 even though it
            // is no Friday. After it come the last Fridays of January and February.
            Assert.Equal(new[] { reference, new DateTime(2026, 1, 30, 9, 0, 0), new DateTime(2026, 2, 27, 9, 0, 0) },
                Starts("FREQ=MONTHLY;COUNT=3;BYDAY=-1FR", reference));
        }

        [Fact]
        public void YearlyLeapDayAndRecurrenceDatesBesideTheCount()
        {
            // The leap day falls back to the last day of February in the years without one.
            var leapDay = new DateTime(2024, 2, 29, 9, 0, 0, DateTimeKind.Local);
            // 2025 and 2026 have no 29 February, so both later occurrences land on the 28th and
            // keep 09:00.
            Assert.Equal(new[] { leapDay, new DateTime(2025, 2, 28, 9, 0, 0), new DateTime(2026, 2, 28, 9, 0, 0) },
                Starts("FREQ=YEARLY;COUNT=3", leapDay));

            // An RDATE adds to the set; COUNT bounds the rule's own occurrences.
            var reference = new DateTime(2024, 1, 1, 10, 0, 0, DateTimeKind.Local);
            // The 15:00 extra date is merged in time order between the first and second daily
            // occurrence, giving four starts from a COUNT of three.
            Assert.Equal(new[] { reference, new DateTime(2024, 1, 1, 15, 0, 0), new DateTime(2024, 1, 2, 10, 0, 0), new DateTime(2024, 1, 3, 10, 0, 0) },
                Starts("FREQ=DAILY;COUNT=3", reference, new DateTime(2024, 1, 1, 15, 0, 0, DateTimeKind.Local)));
        }
    }
}
