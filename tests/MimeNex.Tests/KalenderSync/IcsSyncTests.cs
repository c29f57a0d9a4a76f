/*
 * Runs synchronization against local iCalendar files. It checks that additions, edits and
 * deletions flow both ways between file and database, and that an unmatched patient name survives
 * a round trip. It also checks that a failing link is logged and reported while others sync, and
 * that a remote deletion of a billed appointment only unlinks it. Link builds a link with its
 * type's default patterns, and AddAppointment inserts a row directly. ReadEvents, ChangeFile and
 * AddMassage read and rewrite the file as another calendar program would.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MimeNex.KalenderSync;
using MimeNex.Scheduling.ICalendar;
using MimeNex.Tests.Support;
using Xunit;

namespace MimeNex.Tests.KalenderSync
{
    [Collection("Host")]
    public class IcsSyncTests
    {
        /// <summary>
        /// The field initializer runs for every test, because xUnit builds a new instance per test,
        /// and it keeps the directory that Host.Prepare returns.
        /// </summary>
        private readonly string databaseDirectory = Host.Prepare();

        /// <summary>
        /// Internal so that CalDavSyncTests can build its links the same way.
        /// </summary>
        internal static InterfaceConfig Link(int therapistId, InterfaceType type, string address)
        {
            var patternFactory = new PatternFactory();
            return new InterfaceConfig
            {
                TherapistId = therapistId,
                Type = type,
                Address = address,
                SummaryPattern = patternFactory.GetDefaultSummaryPattern(type),
                LocationPattern = patternFactory.GetDefaultLocationPattern(type),
                DescriptionPattern = patternFactory.GetDefaultDescriptionPattern(type),
            };
        }

        internal static int AddAppointment(int therapistId, int dayOffset, string from, string to, string summary, int patientId)
        {
            // RETURNING id hands back the new row's key. The row starts as 'Nein' in abgerechnet;
            // one test later sets 'Ja' to mark it billed.
            return (int)Host.Execute(
                "INSERT INTO behandlungstermin (datum, uhrzeit, uhrzeit2, kurzbeschreibung, patient, art, abgerechnet, therapeut) " +
                "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, 'Nein', @p6) RETURNING id",
                DateTime.Today.AddDays(dayOffset), from, to, summary, patientId, patientId != 0 ? "B" : "T", therapistId);
        }

        internal static List<ICalendarEvent> ReadEvents(string path)
        {
            using (var reader = new ICalendarReader(File.OpenRead(path)))
            {
                return reader.Read().GetEvents().ToList();
            }
        }

        private static void ChangeFile(string path, Action<ICalendarObject> change)
        {
            ICalendarObject calendar;
            // The reader is disposed before File.Create truncates the same path for writing.
            using (var reader = new ICalendarReader(File.OpenRead(path)))
            {
                calendar = reader.Read();
            }
            change(calendar);
            using (var writer = new ICalendarWriter(File.Create(path)))
            {
                writer.Write(calendar);
            }
        }

        /// <summary>
        /// Adds a massage of 15:00 to 16:00 today for the patient named in the summary to the file.
        /// </summary>
        private static void AddMassage(string path, string uid, string summary)
        {
            ChangeFile(path, calendar => calendar.AddEvent(new ICalendarEvent
            {
                Uid = uid,
                Start = new DateTimePeriod(DateTime.Today.AddHours(15), true),
                End = new DateTimePeriod(DateTime.Today.AddHours(16), true),
                Summary = summary,
                Description = "Bezeichnung: Massage",
                LastModified = DateTime.Now,
            }));
        }

        [Fact]
        public void SynchronizeVerbCarriesNewEditedAndDeletedEntriesBothWays()
        {
            var path = Path.Combine(databaseDirectory, "anna.ics");
            Config.Instance.InterfaceConfigs = new List<InterfaceConfig> { Link(1, InterfaceType.Ics, path) };
            // The seed gives Anna a treatment today, one three days ago and a meeting in two days.
            var treatment = (int)Host.Execute("SELECT id FROM behandlungstermin WHERE kurzbeschreibung = 'Erstanamnese'");
            var meeting = AddAppointment(1, -2, "12:00", "13:00", "Besprechung", 0);

            // The "synchronize" verb goes through the command-line entry and uses the links in
            // Config.Instance. Later tests call Synchronize with a single link instead.
            AppLauncher.Run(new[] { "synchronize" });

            // Exported with the field patterns; without a licence only the trial window is synced.
            var events = ReadEvents(path);
            Assert.Equal(3, events.Count);
            var treatmentEvent = events.Single(x => x.Summary == "Huber, Maria");
            Assert.Contains("Bezeichnung: Erstanamnese", treatmentEvent.Description);
            Assert.Contains("Geburtsdatum: 12.04.1975", treatmentEvent.Description);
            // Today at 9:00, converted to local time.
            Assert.Equal(DateTime.Today.AddHours(9), treatmentEvent.GetPeriod().ToLocalPeriod().Start);
            Assert.Contains(events, x => x.Summary == "Besprechung");

            // An event added to the file becomes an appointment, its patient found by name.
            AddMassage(path, "added-in-file", "Fischer, Lena");
            // Edits on both sides: the file moves the treatment, the book renames the meeting.
            ChangeFile(path, calendar =>
            {
                var e = calendar.GetEvents().Single(x => x.Summary == "Huber, Maria");
                e.Start = new DateTimePeriod(DateTime.Today.AddHours(10), true);
                e.End = new DateTimePeriod(DateTime.Today.AddHours(11), true);
                // LastModified moves past the previous sync, so the file's move is taken as a
                // change.
                e.LastModified = DateTime.Now.AddMinutes(1);
            });
            Host.Execute("UPDATE behandlungstermin SET kurzbeschreibung = 'Teamsitzung' WHERE id = @p0", meeting);

            AppLauncher.Run(new[] { "synchronize" });

            // The massage's summary matches patient 3, and its description's label becomes the
            // short description.
            Assert.Equal("Massage", Host.Execute("SELECT kurzbeschreibung FROM behandlungstermin WHERE therapeut = 1 AND patient = 3 AND uhrzeit = '15:00'"));
            // Concatenating both times checks start and end in one comparison, e.g. "10:00-11:00".
            Assert.Equal("10:00-11:00", Host.Execute("SELECT uhrzeit || '-' || uhrzeit2 FROM behandlungstermin WHERE id = @p0", treatment));
            Assert.Contains(ReadEvents(path), x => x.Summary == "Teamsitzung");

            // Deletions on both sides: the book drops the meeting, the file drops the treatment.
            Host.Execute("DELETE FROM behandlungstermin WHERE id = @p0", meeting);
            ChangeFile(path, calendar => calendar.RemoveEvent(calendar.GetEvents().Single(x => x.Summary == "Huber, Maria")));

            AppLauncher.Run(new[] { "synchronize" });

            Assert.Equal(new[] { "Fischer, Lena", "Wagner, Peter" }, ReadEvents(path).Select(x => x.Summary).OrderBy(x => x).ToArray());
            Assert.Equal(0L, Host.Execute("SELECT count(*) FROM behandlungstermin WHERE id = @p0", treatment));
        }

        [Fact]
        public void UnknownPatientKeepsItsNameWhenTheAppointmentGoesBack()
        {
            var path = Path.Combine(databaseDirectory, "anna.ics");
            var link = Link(1, InterfaceType.Ics, path);
            // The first sync creates the file, which ChangeFile needs to exist before it can add
            // the event.
            AppLauncher.Synchronize(link);
            AddMassage(path, "unknown-patient", "Neu, Hans");
            AppLauncher.Synchronize(link);
            // The name matches no patient, so the appointment keeps it in its note.
            var appointment = (int)Host.Execute("SELECT id FROM behandlungstermin WHERE bemerkung = 'Unbestimmter Patient: Neu, Hans'");

            // A local change sends the appointment back with the name from its note.
            Host.Execute("UPDATE behandlungstermin SET uhrzeit = '16:00', uhrzeit2 = '17:00' WHERE id = @p0", appointment);
            AppLauncher.Synchronize(link);

            var sent = ReadEvents(path).Single(x => x.Uid == "unknown-patient");
            // The summary is rebuilt from the note, and the description keeps only the label.
            Assert.Equal("Neu, Hans", sent.Summary);
            Assert.Equal("Bezeichnung: Massage", sent.Description);
        }

        [Fact]
        public void FailingLinkIsReportedWhileTheOthersStillSync()
        {
            var path = Path.Combine(databaseDirectory, "anna.ics");
            // The first link's directory does not exist. It is listed first, so its failure must
            // not stop the link after it.
            Config.Instance.InterfaceConfigs = new List<InterfaceConfig>
            {
                Link(2, InterfaceType.Ics, Path.Combine(databaseDirectory, "missing", "jonas.ics")),
                Link(1, InterfaceType.Ics, path),
            };

            var exception = Assert.Throws<SynchronizationException>(() => AppLauncher.Synchronize());

            // The failure is named by therapist and link type.
            Assert.Equal(new[] { "Keller, Jonas (iCalendar-Datei (*.ics))" }, exception.FailedInterfaces.ToArray());
            Assert.Equal(new[] { "Huber, Maria", "Wagner, Peter" }, ReadEvents(path).Select(x => x.Summary).OrderBy(x => x).ToArray());
            // The log entry carries the therapist ID of the failed link.
            Assert.Contains("The synchronization failed. (therapist ID: 2)", File.ReadAllText(Log.FilePath));
        }

        [Fact]
        public void RemoteDeletionOfABilledAppointmentOnlyUnlinksIt()
        {
            var path = Path.Combine(databaseDirectory, "anna.ics");
            var link = Link(1, InterfaceType.Ics, path);
            var billed = AddAppointment(1, 0, "08:00", "09:00", "Akupunktur", 1);
            AppLauncher.Synchronize(link);
            // Billed only after the first sync, so the appointment is already linked to an
            // exported event.
            Host.Execute("UPDATE behandlungstermin SET abgerechnet = 'Ja' WHERE id = @p0", billed);
            // RemoveEvents empties the file, as if the event had been deleted remotely.
            ChangeFile(path, calendar => calendar.RemoveEvents());

            AppLauncher.Synchronize(link);

            // A NULL sync column with the row still present shows the link was dropped and the
            // appointment kept.
            Assert.Equal(1L, Host.Execute("SELECT count(*) FROM behandlungstermin WHERE sync IS NULL AND id = @p0", billed));
        }
    }
}
