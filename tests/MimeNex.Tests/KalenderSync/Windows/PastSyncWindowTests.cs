/*
 * Tests the past-sync window. Each test gets a fresh host folder and database from Host.Prepare
 * and sets three iCalendar file links as the config's links; Sophie's file lies in a folder that
 * does not exist. A test opens the window on the driver's UI thread and sets its controls by name.
 * It then posts a click on the sync button, answers the message box that follows, and checks the
 * box's text and kind and the files written. Dispose closes the window only if a test opened one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MimeNex.KalenderSync;
using MimeNex.Tests.Support;
using MimeNex.Tests.Windows;
using Xunit;

namespace MimeNex.Tests.KalenderSync.Windows
{
    /// <summary>
    /// Drives the past-sync window directly, as the main window opens it behind the licence check
    /// (the tests run with the trial licence, under Xvfb).
    /// </summary>
    [Collection(WindowsFormsCollection.Name)]
    public class PastSyncWindowTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so the constructor can already build
        /// the link paths inside this folder.
        /// </summary>
        private readonly string databaseDirectory = Host.Prepare();
        private readonly InterfaceConfig anna;
        private readonly InterfaceConfig jonas;
        private readonly InterfaceConfig sophie;
        private PastSyncWindow window;

        public PastSyncWindowTests()
        {
            anna = IcsSyncTests.Link(1, InterfaceType.Ics, Path.Combine(databaseDirectory, "anna.ics"));
            jonas = IcsSyncTests.Link(2, InterfaceType.Ics, Path.Combine(databaseDirectory, "jonas.ics"));
            // A file in a folder that does not exist: its sync fails.
            sophie = IcsSyncTests.Link(3, InterfaceType.Ics, Path.Combine(databaseDirectory, "missing", "sophie.ics"));
            // The links are given out of name order, so the first test's expected list shows the
            // order the window itself presents.
            Config.Instance.InterfaceConfigs = new List<InterfaceConfig> { sophie, jonas, anna };
        }

        public void Dispose()
        {
            // The window is null when a test failed before Open; Close also shuts any dialog a
            // failed test left open.
            if (window != null)
                WindowDriver.Close(window);
        }

        [Fact]
        public void SyncsOnlyTheChosenLinkWithinTheTrialLimitAndKeepsItsSyncState()
        {
            IcsSyncTests.AddAppointment(2, -20, "10:00", "11:00", "Massage", 2);
            Open();

            Assert.Equal(new[] { "Berger, Anna (iCalendar-Datei (*.ics))", "Keller, Jonas (iCalendar-Datei (*.ics))", "Wolf, Sophie (iCalendar-Datei (*.ics))" },
                WindowDriver.Run(() =>
                {
                    var links = Get<ComboBox>("interfaceComboBox");
                    // GetItemText returns each item's text as the user sees it, not the
                    // InterfaceConfig object behind it.
                    return links.Items.Cast<object>().Select(links.GetItemText).ToArray();
                }));
            // The last 30 days up to yesterday are offered.
            Assert.Equal(DateTime.Today.AddDays(-30), WindowDriver.Run(() => Get<DateTimePicker>("fromDatePicker").Value.Date));
            Assert.Equal(DateTime.Today.AddDays(-1), WindowDriver.Run(() => Get<DateTimePicker>("toDatePicker").Value.Date));

            WindowDriver.Run(() => Get<ComboBox>("interfaceComboBox").SelectedValue = jonas);
            // The click is posted, not run, so the modal box it opens waits on the UI thread while
            // Answer finds it; the longer timeout leaves room for the sync itself.
            WindowDriver.Click(Get<Button>("syncButton"));
            var box = WindowDriver.Answer("OK", 60000);

            Assert.Equal("Die Synchronisierung wurde erfolgreich abgeschlossen.", box.Text);
            // Only the chosen link is synced. The trial cuts every period to the last 7 days, so
            // the appointment 20 days ago stays out.
            Assert.Equal(new[] { "Huber, Maria" }, IcsSyncTests.ReadEvents(jonas.Address).Select(x => x.Summary));
            // Anna's file is never created, which shows the links not chosen were left alone.
            Assert.False(File.Exists(anna.Address));
            // A past sync leaves the state of the regular sync alone.
            Assert.False(File.Exists(Path.Combine(databaseDirectory, "KalenderSync2-" + jonas.Id + ".dat")));
        }

        [Fact]
        public void RefusesAPeriodThatEndsBeforeItStartsAndReportsAFailedSync()
        {
            Open();
            WindowDriver.Run(() =>
            {
                Get<ComboBox>("interfaceComboBox").SelectedValue = anna;
                Get<DateTimePicker>("fromDatePicker").Value = DateTime.Today.AddDays(-1);
                // "From" is four days after "To", which the window must refuse before syncing
                // anything.
                Get<DateTimePicker>("toDatePicker").Value = DateTime.Today.AddDays(-5);
            });
            WindowDriver.Click(Get<Button>("syncButton"));
            var box = WindowDriver.Answer("OK");

            Assert.Equal("Das Datum \"Von\" darf nicht nach dem Datum \"Bis\" liegen.", box.Text);
            // Kind comes from the box's icon, so this checks that the refusal is shown as an
            // error.
            Assert.Equal("Error", box.Kind);
            Assert.False(File.Exists(anna.Address));

            // A link that cannot be synced is reported.
            WindowDriver.Run(() =>
            {
                Get<ComboBox>("interfaceComboBox").SelectedValue = sophie;
                // "To" keeps its value of five days ago, so the period is now a valid single day
                // and only the missing folder can make the sync fail.
                Get<DateTimePicker>("fromDatePicker").Value = DateTime.Today.AddDays(-5);
            });
            WindowDriver.Click(Get<Button>("syncButton"));
            box = WindowDriver.Answer("OK", 60000);

            Assert.Equal("Die Synchronisierung der Kalenderanbindung ist fehlgeschlagen.", box.Text);
            Assert.Equal("Error", box.Kind);
        }

        private void Open()
        {
            // The form is created and shown on the driver's UI thread, so its events and
            // background completions come back there.
            window = WindowDriver.Run(() =>
            {
                var form = new PastSyncWindow(Config.Instance);
                form.Show();
                return form;
            });
        }

        /// <summary>
        /// Searches all descendants by name and fails unless exactly one control matches.
        /// </summary>
        private T Get<T>(string name) where T : Control
        {
            return WindowDriver.Find<T>(window, name);
        }
    }
}
