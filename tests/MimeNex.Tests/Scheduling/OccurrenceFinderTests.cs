using System;
using System.Collections.Generic;
using MimeNex.Scheduling.ICalendar;
using Xunit;

namespace MimeNex.Tests.Scheduling
{
    public class OccurrenceFinderTests
    {
        private static List<DateTime> Starts(string rrule, DateTime reference)
        {
            var finder = new OccurrenceFinder(rrule, new DateTimePeriod(reference, TimeSpan.FromHours(1)));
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

            Assert.Equal(new[] { reference, new DateTime(2026, 2, 9, 9, 0, 0), new DateTime(2026, 3, 9, 9, 0, 0) },
                Starts("FREQ=MONTHLY;COUNT=3;BYDAY=2MO", reference));
            Assert.Equal(new[] { reference, new DateTime(2026, 1, 30, 9, 0, 0), new DateTime(2026, 2, 27, 9, 0, 0) },
                Starts("FREQ=MONTHLY;COUNT=3;BYDAY=-1FR", reference));
        }
    }
}
