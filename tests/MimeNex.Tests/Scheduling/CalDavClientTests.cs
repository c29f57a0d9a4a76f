/*
 * Checks the CalDAV client against a calendar that Host creates, plus the multistatus reader on
 * its own. The first test walks one event through create, ETag listing by time range, read,
 * conditional update and conditional delete, and checks that the collection's CTag changes after
 * each write. The second feeds the reader a multistatus with a foreign element between two
 * responses.
 */
using System;
using System.Linq;
using MimeNex.Scheduling.CalDav;
using MimeNex.Scheduling.ICalendar;
using MimeNex.Tests.Support;
using Xunit;

namespace MimeNex.Tests.Scheduling
{
    public class CalDavClientTests
    {
        [Fact]
        public void AddFindGetUpdateAndRemoveAnEvent()
        {
            var client = new CalDavClient(Host.CreateCalendar("client"));
            client.SetBasicAuth(Host.CalDavUser, "pw");
            var start = new DateTime(2030, 3, 4, 9, 0, 0, DateTimeKind.Utc);
            var calendarEvent = new ICalendarEvent
            {
                Uid = Guid.NewGuid().ToString(),
                Timestamp = DateTime.UtcNow,
                Start = new DateTimePeriod(start, true),
                End = new DateTimePeriod(start.AddHours(1), true),
                Summary = "Termin, mit Komma"
            };
            var calendar = new ICalendarObject();
            calendar.AddEvent(calendarEvent);
            // CTag of the empty collection; it is compared after each write to show that the
            // collection version moves.
            var emptyCTag = client.GetCTag();

            // Without a path the event is stored under its UID; a second create on that path is
            // refused.
            string path = null;
            // path is passed by ref as null and AddCalendar fills it in.
            Assert.True(client.AddCalendar(ref path, calendar));
            Assert.EndsWith("/" + calendarEvent.Uid + ".ics", path);
            var again = path;
            // A second create on the now-used path returns false instead of overwriting.
            Assert.False(client.AddCalendar(ref again, calendar));
            var addedCTag = client.GetCTag();
            Assert.NotEqual(emptyCTag, addedCTag);

            // ETags are listed by time range: the event's day yields its path and the following
            // day yields nothing.
            var eTags = client.GetCalendarETags(start.Date, start.Date.AddDays(1));
            Assert.Equal(new[] { path }, eTags.Keys);
            Assert.Empty(client.GetCalendarETags(start.Date.AddDays(1), start.Date.AddDays(2)));

            var stored = client.GetCalendar(path).GetFirstEvent();
            Assert.Equal("Termin, mit Komma", stored.Summary);
            Assert.Equal(start, stored.Start.Start);
            // The Utc kind survives the trip through the server.
            Assert.Equal(DateTimeKind.Utc, stored.Start.Start.Kind);
            Assert.Equal(TimeSpan.FromHours(1), stored.GetPeriod().Duration);

            var changed = client.GetCalendars(new[] { path })[path];
            changed.GetFirstEvent().Summary = "Verschoben";
            // The update is conditional on the ETag read before it; it succeeds once and changes
            // the ETag on the server.
            Assert.True(client.UpdateCalendar(path, changed, eTags[path]));
            // The ETag read before the update is stale now.
            Assert.False(client.UpdateCalendar(path, changed, eTags[path]));
            Assert.Equal("Verschoben", client.GetCalendars(new[] { path })[path].GetFirstEvent().Summary);
            var updatedCTag = client.GetCTag();
            Assert.NotEqual(addedCTag, updatedCTag);

            // Deleting with the ETag from before the update is refused, while the current one from
            // GetETag works; GetETag then returns null.
            Assert.False(client.RemoveCalendar(path, eTags[path]));
            Assert.True(client.RemoveCalendar(path, client.GetETag(path)));
            Assert.Null(client.GetETag(path));
            Assert.Empty(client.GetCalendarETags(start.Date, start.Date.AddDays(1)));
            Assert.NotEqual(updatedCTag, client.GetCTag());
        }

        [Fact]
        public void MultistatusReadsOnAfterAnUnknownElement()
        {
            const string Multistatus = "<d:multistatus xmlns:d=\"DAV:\">"
                + "<d:response><d:href>/a.ics</d:href><d:propstat><d:prop><d:getetag>\"1\"</d:getetag></d:prop></d:propstat></d:response>"
                + "<d:responsedescription>Teilweise</d:responsedescription>"
                + "<d:response><d:href>/b.ics</d:href><d:propstat><d:prop><d:getetag>\"2\"</d:getetag></d:prop></d:propstat></d:response>"
                + "</d:multistatus>";

            using (var reader = new CalDavReader(Multistatus))
            {
                var resources = reader.ReadMultistatus();
                // Both responses come back, so the responsedescription between them is skipped and
                // the read goes on.
                Assert.Equal(new[] { "/a.ics", "/b.ics" }, resources.Select(x => x.Path));
                // ETag values keep their surrounding quotes.
                Assert.Equal("\"2\"", resources[1].GetPropery("getetag"));
            }
        }
    }
}
