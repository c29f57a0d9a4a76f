/*
 * Pins how FormatConvert parses and formats iCalendar values: durations, recurrence rules,
 * date-times and date-only periods. Each case parses a text and formats it back to the very same
 * text. The last theory checks that FoldingWriter folds at its byte limit without cutting a
 * character in two.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using MimeNex.Scheduling.ICalendar;
using Xunit;

namespace MimeNex.Tests.Scheduling
{
    public class FormatConvertTests
    {
        [Theory]
        [InlineData("P2W", 20160)]
        [InlineData("-P1DT2H", -1560)]
        [InlineData("PT1H0M30S", 60.5)]
        public void DurationRoundTrips(string text, double minutes)
        {
            // Worked numbers: P2W is 2 x 7 x 1440 = 20160 minutes; -P1DT2H is -(1440 + 120) =
            // -1560; PT1H0M30S is 60.5; formatting must give back the exact text, zero minutes
            // included.
            var timeSpan = FormatConvert.ToTimeSpan(text);

            Assert.Equal(TimeSpan.FromMinutes(minutes), timeSpan);
            Assert.Equal(text, FormatConvert.ToString(timeSpan));
        }

        [Fact]
        public void RecurrenceRuleKeepsDayPositionsAndUtcUntil()
        {
            var text = "FREQ=MONTHLY;UNTIL=20241231T230000Z;INTERVAL=2;BYDAY=2MO,-1FR,SU;BYSETPOS=-1;WKST=SU";

            var rule = FormatConvert.ToRecurrenceRule(text);

            Assert.Equal(RecurrenceFrequency.MONTHLY, rule.Frequency);
            Assert.Equal(new DateTime(2024, 12, 31, 23, 0, 0, DateTimeKind.Utc), rule.Until.ToUniversalTime());
            Assert.Equal(2, rule.Interval);
            // A day without a number gets position 0, and formatting leaves the 0 out again, as
            // the round trip back to SU shows.
            Assert.Equal(new[] { "2 Monday", "-1 Friday", "0 Sunday" }, rule.ByDay.Select(x => x.Position + " " + x.DayOfWeek));
            Assert.Equal(new[] { -1 }, rule.ByPosition);
            Assert.Equal(DayOfWeek.Sunday, rule.FirstDayOfWeek);
            // Formatting writes the parts back in the order they were read.
            Assert.Equal(text, FormatConvert.ToString(rule));
        }

        [Fact]
        public void RecurrenceRuleKeepsDateUntil()
        {
            var text = "FREQ=YEARLY;UNTIL=20300101;BYMONTHDAY=-1;BYMONTH=3";

            var rule = FormatConvert.ToRecurrenceRule(text);

            // An UNTIL given as a date only parses to midnight and is formatted back without a
            // time.
            Assert.Equal(new DateTime(2030, 1, 1), rule.Until);
            Assert.Equal(text, FormatConvert.ToString(rule));
        }

        [Fact]
        public void DateTimeWithZIsUtcAndWithoutIsLocal()
        {
            // A trailing Z gives DateTimeKind.Utc; without it the value is Local with the same
            // clock reading, with no conversion in between.
            var utc = FormatConvert.ToDateTime("20240105T090000Z");
            var local = FormatConvert.ToDateTime("20240105T100000");

            Assert.Equal(DateTimeKind.Utc, utc.Kind);
            Assert.Equal(new DateTime(2024, 1, 5, 9, 0, 0), utc);
            Assert.Equal(DateTimeKind.Local, local.Kind);
            Assert.Equal(new DateTime(2024, 1, 5, 10, 0, 0), local);
            Assert.Equal("20240105T090000Z", FormatConvert.ToString(utc, true));
            Assert.Equal("20240105T100000", FormatConvert.ToString(local, true));
        }

        [Fact]
        public void DatePeriodIsNotShiftedByTimeZones()
        {
            var date = FormatConvert.ToDateTimePeriod("20240110");
            var dateTime = FormatConvert.ToDateTimePeriod("20240110T000000");

            Assert.False(date.HasTime);
            Assert.True(dateTime.HasTime);
            // A date-only period goes through local and universal conversion in either order
            // without its day moving.
            foreach (var period in new[] { date.ToLocalPeriod(), date.ToUniversalPeriod(), date.ToUniversalPeriod().ToLocalPeriod() })
            {
                Assert.Equal(new DateTime(2024, 1, 10), period.Start);
                Assert.Equal("20240110", FormatConvert.ToString(period));
            }

            // A date-time is a point in time, which keeps its instant.
            var universal = dateTime.ToUniversalPeriod();
            // A date-time period, by contrast, is converted to UTC and back to its original local
            // start.
            Assert.Equal(dateTime.Start.ToUniversalTime(), universal.Start);
            Assert.Equal(dateTime.Start, universal.ToLocalPeriod().Start);
        }

        [Theory]
        [InlineData(74, "ä", true)]
        [InlineData(73, "ä", false)]
        [InlineData(73, "\U0001F600", true)]
        public void FoldingWriterNeverSplitsACharacter(int prefixLength, string character, bool folds)
        {
            // Worked example with a limit of 75 bytes: 74 a plus the two-byte ä makes 76, so the
            // fold comes before the ä; 73 plus 2 is exactly 75 and stays; 73 plus the four-byte
            // emoji is 77 and folds without splitting its surrogate pair.
            var prefix = new string('a', prefixLength);
            var sb = new StringBuilder();
            using (var writer = new FoldingWriter(new StringWriter(sb), 75))
            {
                writer.Write(prefix + character + "\r\nb");
            }

            // A fold is CRLF plus one space; the CRLF in the input starts a new line, so "b" is
            // never folded.
            var expected = folds ? prefix + "\r\n " + character + "\r\nb" : prefix + character + "\r\nb";
            Assert.Equal(expected, sb.ToString());
        }
    }
}
