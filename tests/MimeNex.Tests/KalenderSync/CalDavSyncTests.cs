/*
 * Runs calendar synchronization against a CalDAV server prepared by Host. Appointments in the
 * practice database and events on the server must follow each other both ways for plain CalDAV, a
 * provider-specific CalDAV type and Google CalDAV links. Put writes raw iCalendar events straight
 * to the server, and Events reads them back through CalDavClient. Each step changes one side,
 * synchronizes, and inspects the other. The shared "Host" collection keeps these tests from
 * running in parallel with other tests using the same host.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using MimeNex.KalenderSync;
using MimeNex.Scheduling.CalDav;
using MimeNex.Scheduling.ICalendar;
using MimeNex.Tests.Support;
using Xunit;

namespace MimeNex.Tests.KalenderSync
{
    [Collection("Host")]
    public class CalDavSyncTests
    {
        public CalDavSyncTests()
        {
            // xUnit builds a new instance for every test, so the host is reset before each one.
            Host.Prepare();
        }

        private static void Put(string url, string uid, string lines)
        {
            using (var client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "text/calendar; charset=utf-8";
                client.Encoding = Encoding.UTF8;
                // Wraps the given property lines in a minimal calendar with one event and the
                // given UID. Lines are written with \n and turned into the CRLF endings iCalendar
                // uses.
                client.UploadString(url, "PUT", "BEGIN:VCALENDAR\r\nVERSION:2.0\r\nPRODID:-//test//test//EN\r\nBEGIN:VEVENT\r\nUID:" + uid
                    + "\r\nDTSTAMP:20260101T000000Z\r\n" + lines.Replace("\n", "\r\n") + "\r\nEND:VEVENT\r\nEND:VCALENDAR\r\n");
            }
        }

        private static List<ICalendarEvent> Events(string calendarUrl)
        {
            var client = new CalDavClient(calendarUrl);
            client.SetBasicAuth(Host.CalDavUser, "pw");
            // Events of every calendar found under the URL are flattened into one list.
            return client.GetCalendars(client.GetCalendarPathes()).Values.SelectMany(x => x.GetEvents()).ToList();
        }

        private static void SynchronizeExpectingTheBrokenLink()
        {
            // Each full run must throw SynchronizationException naming only the broken link, while
            // the three working links still sync.
            var exception = Assert.Throws<SynchronizationException>(() => AppLauncher.Synchronize());
            Assert.Equal(new[] { "Kein Therapeut (CalDAV-Server)" }, exception.FailedInterfaces.ToArray());
        }

        [Fact]
        public void CalDavTerminlandAndGoogleLinksSyncBothWays()
        {
            var today = DateTime.Today.ToString("yyyyMMdd");
            var anna = Host.CreateCalendar("anna");
            var jonas = Host.CreateCalendar("jonas");
            var sophie = Host.CreateCalendar("sophie");
            var calDav = IcsSyncTests.Link(1, InterfaceType.CalDav, anna);
            calDav.Username = Host.CalDavUser;
            calDav.SetPassword("pw");
            var terminland = IcsSyncTests.Link(2, InterfaceType.TerminlandCalDav, jonas);
            terminland.Username = Host.CalDavUser;
            terminland.SetPassword("pw");
            var google = IcsSyncTests.Link(3, InterfaceType.GoogleCalDav, sophie);
            google.SetPassword("oauth-token");
            // This link uses therapist 0 and a calendar path that does not exist on the server, so
            // it always fails.
            var broken = IcsSyncTests.Link(0, InterfaceType.CalDav, Host.CalDavPrincipal + "missing/");
            Config.Instance.InterfaceConfigs = new List<InterfaceConfig> { calDav, terminland, google, broken };
            // Anna's and Jonas's appointments of today and the past week come from the seed.
            var annaTreatment = (int)Host.Execute("SELECT id FROM behandlungstermin WHERE kurzbeschreibung = 'Erstanamnese'");
            var jonasTreatment = (int)Host.Execute("SELECT id FROM behandlungstermin WHERE therapeut = 2 AND kurzbeschreibung = 'Homöopathie'");
            // A Google-linked appointment for therapist 3 and patient 3, dated yesterday.
            var sophieTreatment = IcsSyncTests.AddAppointment(3, -1, "11:00", "12:00", "Homöopathie", 3);

            SynchronizeExpectingTheBrokenLink();

            Assert.Equal(new[] { "Huber, Maria", "Wagner, Peter" }, Events(anna).Select(x => x.Summary).OrderBy(x => x).ToArray());
            Assert.Contains("Geburtsdatum: 12.04.1975", Events(jonas).Single().Description);
            Assert.Equal("Fischer, Lena", Events(sophie).Single().Summary);

            // Added, edited and deleted on the server.
            Put(anna + "added.ics", "added", "DTSTART:" + today + "T140000\nDTEND:" + today + "T150000\nSUMMARY:Fischer\\, Lena\nDESCRIPTION:Bezeichnung: Kontrolle");
            var jonasEvent = Events(jonas).Single();
            // The existing event is replaced under its own UID, moved to 10:00, with a
            // LAST-MODIFIED stamp.
            Put(jonas + jonasEvent.Uid + ".ics", jonasEvent.Uid, "DTSTART:" + today + "T100000\nDTEND:" + today + "T110000\nSUMMARY:Wagner\\, Peter\nLAST-MODIFIED:20260101T000000Z");
            // Edited and deleted in the book.
            Host.Execute("UPDATE behandlungstermin SET kurzbeschreibung = 'Nachsorge' WHERE id = @p0", sophieTreatment);

            SynchronizeExpectingTheBrokenLink();

            // The added event becomes a 14:00 appointment for patient 3, and the description's
            // label becomes its short description.
            Assert.Equal("Kontrolle", Host.Execute("SELECT kurzbeschreibung FROM behandlungstermin WHERE therapeut = 1 AND uhrzeit = '14:00' AND patient = 3"));
            Assert.Equal("10:00", Host.Execute("SELECT uhrzeit FROM behandlungstermin WHERE id = @p0", jonasTreatment));
            Assert.Contains("Bezeichnung: Nachsorge", Events(sophie).Single().Description);

            // A deletion in the book and a deletion on the server happen before the same sync.
            Host.Execute("DELETE FROM behandlungstermin WHERE id = @p0", annaTreatment);
            using (var client = new WebClient())
            {
                client.UploadString(jonas + Events(jonas).Single().Uid + ".ics", "DELETE", "");
            }

            SynchronizeExpectingTheBrokenLink();

            // The first calendar loses the deleted treatment but keeps the event added earlier on
            // the server.
            Assert.Equal(new[] { "Fischer, Lena", "Wagner, Peter" }, Events(anna).Select(x => x.Summary).OrderBy(x => x).ToArray());
            // count(*) comes back as a long, hence 0L.
            Assert.Equal(0L, Host.Execute("SELECT count(*) FROM behandlungstermin WHERE id = @p0", jonasTreatment));
        }

        [Fact]
        public void RecurringServerEventBecomesOneAppointmentPerOccurrenceAndALocalDeletionExcludesIt()
        {
            // Two weeks back with COUNT=4 gives weekly occurrences at -14, -7, 0 and +7 days.
            var start = DateTime.Today.AddDays(-14).ToString("yyyyMMdd");
            var sophie = Host.CreateCalendar("sophie");
            var google = IcsSyncTests.Link(3, InterfaceType.GoogleCalDav, sophie);
            google.SetPassword("oauth-token");
            Put(sophie + "weekly.ics", "weekly", "DTSTART:" + start + "T070000\nDTEND:" + start + "T080000\nRRULE:FREQ=WEEKLY;COUNT=4\nSUMMARY:Fischer\\, Lena\nDESCRIPTION:Bezeichnung: Gruppe");

            AppLauncher.Synchronize(google);

            // From the window's start on: a week ago, today and in a week.
            Assert.Equal(3L, Host.Execute("SELECT count(*) FROM behandlungstermin WHERE therapeut = 3 AND patient = 3 AND kurzbeschreibung = 'Gruppe' AND uhrzeit = '07:00'"));

            // Deleting today's occurrence in the book must not be undone by the next sync. Instead
            // it becomes an exception date on the series.
            Host.Execute("DELETE FROM behandlungstermin WHERE therapeut = 3 AND datum = @p0", DateTime.Today);
            AppLauncher.Synchronize(google);

            // The series master is the event without a RecurrenceId.
            var weekly = Events(sophie).Single(x => x.RecurrenceId == null);
            Assert.Contains(weekly.ExceptionDateTimes, x => x.ToLocalPeriod().Start == DateTime.Today.AddHours(7));
            // Two remain: the occurrences a week ago and in a week.
            Assert.Equal(2L, Host.Execute("SELECT count(*) FROM behandlungstermin WHERE therapeut = 3"));
        }
    }
}
