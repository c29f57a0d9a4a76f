/*
 * Reads an iCalendar text holding a time zone, a timed event, an all-day event, and a weekly
 * series with an excluded date and an override. It checks how times, all-day dates, occurrences
 * and the escaped description come out. The calendar is then written back, every written line is
 * checked for folding and line breaks, and the reread component tree is compared with the first
 * one property by property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using MimeNex.Scheduling.ICalendar;
using Xunit;

namespace MimeNex.Tests.Scheduling
{
    public class ICalendarRoundTripTests
    {
        /// <summary>
        /// The DESCRIPTION as it must read once unfolded and unescaped; the second read must give
        /// the same text.
        /// </summary>
        private const string Description =
            "Bitte Überweisung für März mitbringen, Zählerstand prüfen; danach Rückruf bei Frau Müller.\nGrüße";

        // The DESCRIPTION arrives folded, with its text escaped as RFC 5545 requires.
        private static readonly string Text = string.Join("\r\n", new[]
        {
            "BEGIN:VCALENDAR",
            "VERSION:2.0",
            "PRODID:-//Test//Test//DE",
            "BEGIN:VTIMEZONE",
            "TZID:Europe/Berlin",
            "BEGIN:STANDARD",
            "DTSTART:19701025T030000",
            "RRULE:FREQ=YEARLY;BYMONTH=10;BYDAY=-1SU",
            "TZOFFSETFROM:+0200",
            "TZOFFSETTO:+0100",
            "END:STANDARD",
            "END:VTIMEZONE",
            "BEGIN:VEVENT",
            "UID:single@test",
            "DTSTAMP:20240101T080000Z",
            "DTSTART;TZID=Europe/Berlin:20240105T100000",
            "DTEND;TZID=Europe/Berlin:20240105T110000",
            "SUMMARY:Einzeltermin",
            "END:VEVENT",
            "BEGIN:VEVENT",
            "UID:allday@test",
            "DTSTAMP:20240101T080000Z",
            "DTSTART;VALUE=DATE:20240110",
            "DTEND;VALUE=DATE:20240111",
            "SUMMARY:Ganztägig",
            "END:VEVENT",
            "BEGIN:VEVENT",
            "UID:weekly@test",
            "DTSTAMP:20240101T080000Z",
            "DTSTART:20240108T090000Z",
            "DTEND:20240108T100000Z",
            "RRULE:FREQ=WEEKLY;UNTIL=20240205T090000Z",
            "EXDATE:20240122T090000Z",
            "SUMMARY:Wöchentlich",
            "DESCRIPTION:Bitte Überweisung für März mitbringen\\, Zählerstand prüfen\\;",
            "  danach Rückruf bei Frau Müller.\\nGrüße",
            "END:VEVENT",
            "BEGIN:VEVENT",
            "UID:weekly@test",
            "DTSTAMP:20240101T080000Z",
            "RECURRENCE-ID:20240115T090000Z",
            "DTSTART:20240115T120000Z",
            "DTEND:20240115T130000Z",
            "SUMMARY:Verschoben",
            "END:VEVENT",
            "END:VCALENDAR",
            ""
        });

        [Fact]
        public void ReadExpandWriteAndReadAgain()
        {
            ICalendarObject calendar;
            using (var reader = new ICalendarReader(Text))
            {
                calendar = reader.Read();
                // A loop reading until null ends after the last calendar.
                var next = Task.Run(() => reader.Read());
                // The second Read runs in a task with a five-second limit, so a reader that blocks
                // at the end instead of returning null fails the test instead of hanging it.
                Assert.True(next.Wait(TimeSpan.FromSeconds(5)));
                Assert.Null(next.Result);
            }

            var events = calendar.GetEvents().ToList();
            // Four events come back: the override is a separate VEVENT sharing the series UID.
            Assert.Equal(4, events.Count);
            Assert.Equal("Europe/Berlin", calendar.GetFirstTzid());

            // A TZID time is taken as local time, not as UTC and not as unspecified.
            var single = events[0].GetPeriod();
            // 10:00 in the TZID zone is compared as the same clock reading in local time.
            Assert.Equal(new DateTime(2024, 1, 5, 10, 0, 0), single.Start);
            Assert.Equal(DateTimeKind.Local, single.Start.Kind);
            Assert.Equal(TimeSpan.FromHours(1), single.Duration);

            // An all-day event stays on its date whatever the local time zone is.
            Assert.False(events[1].Start.HasTime);
            // OccurrenceFinder gives the all-day event one whole day starting at midnight of its
            // date.
            var allDay = new OccurrenceFinder(events[1]).GetFirstPeriod();
            Assert.Equal(new DateTime(2024, 1, 10), allDay.Start);
            Assert.Equal(TimeSpan.FromDays(1), allDay.Duration);

            // Weekly until the UTC time of the last occurrence, which is included; the EXDATE is
            // skipped.
            var finder = new OccurrenceFinder(events[2]);
            var occurrences = new List<DateTimePeriod>();
            // GetNextPeriod moves period on in place and returns false when the series ends; the
            // loop also stops if period becomes null.
            for (var period = finder.GetFirstPeriod(); period != null; )
            {
                occurrences.Add(period);
                if (!finder.GetNextPeriod(ref period))
                {
                    break;
                }
            }

            // Of five weekly starts the third is the EXDATE, which leaves four, and the last one
            // equals UNTIL.
            Assert.Equal(
                new[] { new DateTime(2024, 1, 8, 9, 0, 0), new DateTime(2024, 1, 15, 9, 0, 0), new DateTime(2024, 1, 29, 9, 0, 0), new DateTime(2024, 2, 5, 9, 0, 0) },
                occurrences.Select(x => x.Start.ToUniversalTime()));
            Assert.All(occurrences, x => Assert.Equal(TimeSpan.FromHours(1), x.Duration));
            Assert.Equal(Description, events[2].Description);

            // The override names the second occurrence by its start.
            Assert.True(events[3].IsRecurrence);
            // StartEquals compares only the starts; the RECURRENCE-ID is first turned into a local
            // period to match the occurrence.
            Assert.True(DateTimePeriod.StartEquals(events[3].RecurrenceId.ToLocalPeriod(), occurrences[1]));

            var sb = new StringBuilder();
            using (var writer = new ICalendarWriter(sb))
            {
                writer.Write(calendar);
            }

            var written = sb.ToString();
            Assert.EndsWith("END:VCALENDAR\r\n", written);
            // Every physical line must be free of stray CR or LF and at most 75 UTF-8 bytes long;
            // the empty string after the last CRLF also passes.
            foreach (var line in written.Split(new[] { "\r\n" }, StringSplitOptions.None))
            {
                Assert.DoesNotContain("\r", line);
                Assert.DoesNotContain("\n", line);
                Assert.InRange(Encoding.UTF8.GetByteCount(line), 0, 75);
            }

            ICalendarObject reread;
            using (var reader = new ICalendarReader(written))
            {
                reread = reader.Read();
            }

            // The trees must match in names, in properties and their order, and in children,
            // checked recursively.
            AssertSameComponent(calendar.Component, reread.Component);
            Assert.Equal(Description, reread.GetEvents().ElementAt(2).Description);

            // The null end of an event with a duration only is copied as no end.
            var copy = new ICalendarEvent { Start = events[0].Start, Duration = TimeSpan.FromMinutes(30) };
            // An End read from an event that has only a duration is null, and assigning it sets no
            // end, so GetPeriod still takes the length from Duration.
            copy.End = new ICalendarEvent { Start = events[0].Start, Duration = TimeSpan.FromMinutes(30) }.End;
            Assert.Null(copy.End);
            Assert.Equal(TimeSpan.FromMinutes(30), copy.GetPeriod().Duration);
        }

        private static void AssertSameComponent(ICalendarComponent expected, ICalendarComponent actual)
        {
            Assert.Equal(expected.Name, actual.Name);
            Assert.Equal(Describe(expected.Properties), Describe(actual.Properties));
            Assert.Equal(expected.Components.Count, actual.Components.Count);
            for (var i = 0; i < expected.Components.Count; i++)
            {
                AssertSameComponent(expected.Components[i], actual.Components[i]);
            }
        }

        private static IEnumerable<string> Describe(IEnumerable<ICalendarProperty> properties)
        {
            // Each property becomes "NAME;KEY=v1,v2:value", so names, parameters and values are
            // compared as strings in order.
            return properties.Select(p => p.Name
                + string.Concat(p.Parameters.Select(x => ";" + x.Key + "=" + string.Join(",", x.Value.ToArray())).ToArray())
                + ":" + p.Value).ToList();
        }
    }
}
