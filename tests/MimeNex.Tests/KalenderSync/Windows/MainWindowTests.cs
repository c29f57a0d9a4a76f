/*
 * Drives the calendar-link main window end to end. Each test puts links into the process-wide
 * Config.Instance, opens a MainWindow on the UI thread through WindowDriver, and clicks buttons or
 * menu items. It answers the message boxes that follow from the test thread, then checks both the
 * visible list texts and the configuration file reloaded from the database directory. The
 * constructor points the task scheduler at a fresh temporary store and resets the shared
 * configuration, so every test starts with no links, a 30-minute interval and no registered task;
 * Dispose closes any open window and deletes that store. The helpers wrap each control lookup and
 * read in WindowDriver.Run, so controls are only touched on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Windows.Forms;
using MimeNex.Configuration;
using MimeNex.KalenderSync;
using MimeNex.Tests.Support;
using MimeNex.Tests.Windows;
using MimeNex.Windows.Forms;
using Xunit;

namespace MimeNex.Tests.KalenderSync.Windows
{
    /// <summary>
    /// Drives the main window as a user would, on the shared UI thread under Xvfb, with the trial
    /// licence (no licence file) and the host stand-in. The window's modal dialogs and message
    /// boxes are answered from the test thread while the UI thread waits in them.
    /// </summary>
    [Collection(WindowsFormsCollection.Name)]
    public class MainWindowTests : IDisposable
    {
        /// <summary>
        /// Display text of the ICS link type as it appears in list entries and messages, which read
        /// "therapist (type)".
        /// </summary>
        private const string IcsName = "iCalendar-Datei (*.ics)";

        /// <summary>
        /// The folder that Host.Prepare returns, used here for the ICS files, the per-link sync
        /// state files and the saved configuration that SavedConfig reads back.
        /// </summary>
        private readonly string databaseDirectory = Host.Prepare();
        /// <summary>
        /// Per-instance file name built from a GUID in N format (32 hex digits), handed to the
        /// scheduler through TASKSCHEDULER_STORE in the constructor and deleted in Dispose.
        /// </summary>
        private readonly string taskStore = Path.Combine(Path.GetTempPath(), "tasks-" + Guid.NewGuid().ToString("N") + ".xml");
        /// <summary>
        /// Set by Open and stays null until a test opens the window, which is why Dispose checks it
        /// before closing.
        /// </summary>
        private MainWindow window;

        public MainWindowTests()
        {
            // Set before any window is opened, so the window reads the automatic-sync state from
            // this test's own empty store; the automatic-sync test relies on finding no task at
            // first.
            Environment.SetEnvironmentVariable("TASKSCHEDULER_STORE", taskStore);
            // Config.Instance outlives each test, so the links and interval left by the previous
            // test are overwritten here.
            Config.Instance.InterfaceConfigs = new List<InterfaceConfig>();
            Config.Instance.IntervalInMinutes = 30;
        }

        public void Dispose()
        {
            if (window != null)
                WindowDriver.Close(window);
            Environment.SetEnvironmentVariable("TASKSCHEDULER_STORE", null);
            // File.Delete does nothing when the file was never created, so tests that register no
            // task still dispose without error.
            File.Delete(taskStore);
        }

        [Fact]
        public void ListsTheTherapistsAndLinksAndAddsOneLinkPerTherapist()
        {
            // Therapist 2 already has a link, so the list starts with one entry and therapist 1 is
            // the one added through the window.
            var jonas = Link(2, "jonas.ics");
            Config.Instance.InterfaceConfigs = new List<InterfaceConfig> { jonas };
            Open();

            // Items returns the texts the combo box shows: every therapist from the host database
            // in this order, followed by the "no therapist" entry.
            Assert.Equal(new[] { "Berger, Anna", "Keller, Jonas", "Wolf, Sophie", "Kein Therapeut" }, Items("therapistComboBox"));
            Assert.Equal(new[] { "Keller, Jonas (" + IcsName + ")" }, Items("interfacesListBox"));

            // Add a file link for Anna through the link window.
            var path = Path.Combine(databaseDirectory, "anna.ics");
            // Therapist and link type are chosen by value on the UI thread; therapist 1 has no
            // link yet, so the add button opens the link window instead of refusing.
            WindowDriver.Run(() =>
            {
                Get<ComboBox>("therapistComboBox").SelectedValue = 1;
                Get<ComboBox>("interfaceComboBox").SelectedValue = InterfaceType.Ics;
            });
            WindowDriver.Click(Get<Button>("addButton"));
            // Blocks until the InterfaceWindow is shown; the UI thread stays inside that dialog
            // while the test fills in the address and presses OK.
            var linkWindow = WindowDriver.WaitForForm<InterfaceWindow>();
            WindowDriver.Run(() => WindowDriver.Find<TextBox>(linkWindow, "addressTextBox").Text = path);
            WindowDriver.Click(WindowDriver.Find<Button>(linkWindow, "okButton"));
            // The list is awaited rather than the dialog closing, because the new entry only
            // appears after the OK handler has added and saved the link.
            WindowDriver.WaitUntil(() => Items("interfacesListBox").Length == 2, "the new link is listed");

            Assert.Equal(new[] { "Keller, Jonas (" + IcsName + ")", "Berger, Anna (" + IcsName + ")" }, Items("interfacesListBox"));
            var saved = SavedConfig().InterfaceConfigs;
            // The saved order is insertion order: the existing link for therapist 2 first, the new
            // one for therapist 1 appended.
            Assert.Equal(new[] { 2, 1 }, saved.Select(x => x.TherapistId));
            Assert.Equal(InterfaceType.Ics, saved[1].Type);
            Assert.Equal(path, saved[1].Address);

            // A second link for the same therapist is refused: no link window, nothing changes.
            var click = WindowDriver.Click(Get<Button>("addButton"));
            // Click returns before its handler ends, because the UI thread sits in the error box
            // until Answer presses OK; waiting on click afterwards makes sure the handler has
            // finished before the counts are checked.
            var box = WindowDriver.Answer("OK");
            click.Wait();
            Assert.Equal("Für jeden Therapeuten kann nur eine Kalenderanbindung angelegt werden.", box.Text);
            Assert.Equal("Error", box.Kind);
            // Both the list and the saved file still hold two links, so the refusal neither added
            // nor saved anything.
            Assert.Equal(2, Items("interfacesListBox").Length);
            Assert.Equal(2, SavedConfig().InterfaceConfigs.Count);
        }

        [Fact]
        public void EditSavesTheChangedLinkAndCancelKeepsIt()
        {
            // The assertion after Cancel shows that Link builds a link whose start offset is seven
            // days back.
            var anna = Link(1, "anna.ics");
            Config.Instance.InterfaceConfigs = new List<InterfaceConfig> { anna };
            Open();
            // Edit works on the selected list entry, so entry 0 is selected first.
            Select(0);

            // Cancel: the link stays as it was and nothing is saved.
            WindowDriver.Click(Get<Button>("editButton"));
            var linkWindow = WindowDriver.WaitForForm<InterfaceWindow>();
            // The box is changed before Cancel, so the check below shows that Cancel throws the
            // edit away.
            WindowDriver.Run(() => WindowDriver.Find<NumericUpDown>(linkWindow, "startDaysBox").Value = 14);
            WindowDriver.Click(WindowDriver.Find<Button>(linkWindow, "cancelButton"));
            WindowDriver.WaitUntilClosed(linkWindow);

            Assert.Equal(TimeSpan.FromDays(-7), Config.Instance.InterfaceConfigs.Single().StartTimeSpan);
            // SavedConfig gives null here, so Cancel wrote no configuration file.
            Assert.Null(SavedConfig());

            // OK: the changed link is stored and still listed under its name.
            WindowDriver.Click(Get<Button>("editButton"));
            linkWindow = WindowDriver.WaitForForm<InterfaceWindow>();
            WindowDriver.Run(() => WindowDriver.Find<NumericUpDown>(linkWindow, "startDaysBox").Value = 14);
            WindowDriver.Click(WindowDriver.Find<Button>(linkWindow, "okButton"));
            WindowDriver.WaitUntilClosed(linkWindow);

            var saved = SavedConfig().InterfaceConfigs.Single();
            // The Id is unchanged, so OK updates the existing link instead of adding a new one;
            // this also keeps the state file name, built from therapist and Id, the same.
            Assert.Equal(anna.Id, saved.Id);
            // Worked number: the box was set to 14 and the stored offset is -14 days, so the box
            // holds the size of a negative start offset.
            Assert.Equal(TimeSpan.FromDays(-14), saved.StartTimeSpan);
            Assert.Equal(anna.Address, saved.Address);
            Assert.Equal(new[] { "Berger, Anna (" + IcsName + ")" }, Items("interfacesListBox"));
        }

        [Fact]
        public void ToggleDisablesAndEnablesTheLinkAndDeleteRemovesItAfterAsking()
        {
            var anna = Link(1, "anna.ics");
            Config.Instance.InterfaceConfigs = new List<InterfaceConfig> { anna };
            // An empty state file is enough, since only its existence is checked to show that
            // deleting the link also deletes it.
            var statePath = StatePath(anna);
            File.WriteAllText(statePath, "");
            Open();
            Select(0);

            // Button text is read on the UI thread; "Deaktivieren" on the button means the link is
            // currently enabled.
            Assert.Equal("Deaktivieren", WindowDriver.Run(() => Get<Button>("toggleButton").Text));
            WindowDriver.Click(Get<Button>("toggleButton"));
            // The toggle saves at once, which SavedConfig confirms without closing the window.
            WindowDriver.WaitUntil(() => Get<Button>("toggleButton").Text == "Aktivieren", "the toggle button offers to enable");
            // A disabled link keeps its entry, prefixed with "[Deaktiviert] ".
            Assert.Equal(new[] { "[Deaktiviert] Berger, Anna (" + IcsName + ")" }, Items("interfacesListBox"));
            Assert.False(SavedConfig().InterfaceConfigs.Single().Enabled);

            WindowDriver.Click(Get<Button>("toggleButton"));
            WindowDriver.WaitUntil(() => Get<Button>("toggleButton").Text == "Deaktivieren", "the toggle button offers to disable");
            Assert.Equal(new[] { "Berger, Anna (" + IcsName + ")" }, Items("interfacesListBox"));
            Assert.True(SavedConfig().InterfaceConfigs.Single().Enabled);

            // No keeps the link.
            WindowDriver.Click(Get<Button>("deleteButton"));
            // Answer waits for the confirmation box and presses No; declining keeps both the entry
            // and its state file.
            var box = WindowDriver.Answer("No");
            Assert.Equal("Möchten Sie ausgewählte Kalenderanbindung wirklich löschen?", box.Text);
            Assert.Single(Items("interfacesListBox"));
            Assert.True(File.Exists(statePath));

            // Yes removes it and its sync state.
            WindowDriver.Click(Get<Button>("deleteButton"));
            WindowDriver.Answer("Yes");
            // After Yes the handler goes on to remove the link, so the test waits for the list to
            // empty before checking the saved file and the state file.
            WindowDriver.WaitUntil(() => Items("interfacesListBox").Length == 0, "the link is no longer listed");
            Assert.Empty(SavedConfig().InterfaceConfigs);
            Assert.False(File.Exists(statePath));
        }

        [Fact]
        public void SyncNowReportsTheFailedLinkAndOtherwiseSuccessWithTheTrialNotice()
        {
            // Therapist 1's file lies directly in the database directory, while therapist 2's path
            // points into a "missing" subfolder; that second link is the one the failure message
            // names.
            var annaPath = Path.Combine(databaseDirectory, "anna.ics");
            Config.Instance.InterfaceConfigs = new List<InterfaceConfig>
            {
                IcsSyncTests.Link(1, InterfaceType.Ics, annaPath),
                IcsSyncTests.Link(2, InterfaceType.Ics, Path.Combine(databaseDirectory, "missing", "jonas.ics")),
            };
            Open();

            WindowDriver.Click(Get<Button>("syncButton"));
            // A sync can take a while, so the result box is awaited for up to 60000 ms instead of
            // the default.
            var box = WindowDriver.Answer("OK", 60000);
            // The failure message puts each failed link on its own line after a CRLF, written as
            // in the list.
            Assert.Equal("Die Synchronisierung folgender Kalenderanbindungen ist fehlgeschlagen:\r\nKeller, Jonas (" + IcsName + ")", box.Text);
            Assert.Equal("Error", box.Kind);
            // The other link was still synced.
            Assert.Equal(new[] { "Huber, Maria", "Wagner, Peter" }, IcsSyncTests.ReadEvents(annaPath).Select(x => x.Summary).OrderBy(x => x));

            // With the failing link disabled, the sync succeeds.
            Select(1);
            // The second entry is selected before toggling, so only the failing link is disabled.
            WindowDriver.Click(Get<Button>("toggleButton"));
            WindowDriver.WaitUntil(() => Items("interfacesListBox")[1].StartsWith("[Deaktiviert] "), "the link is disabled");
            WindowDriver.Click(Get<Button>("syncButton"));
            box = WindowDriver.Answer("OK", 60000);
            // With no licence file the trial limits the sync to the last 7 days, and the success
            // message says so after a blank line.
            Assert.Equal("Die Synchronisierung wurde erfolgreich abgeschlossen.\r\n\r\n" +
                "Im Rahmen der eingeschränkten Testversion wurden aber nur die Termine der letzten 7 Tage synchronisiert.", box.Text);
            Assert.Equal("Information", box.Kind);
        }

        [Fact]
        public void PastSyncIsNotAvailableInTheTrial()
        {
            Config.Instance.InterfaceConfigs = new List<InterfaceConfig> { Link(1, "anna.ics") };
            Open();

            // Menu items are found by menu caption and item caption through the MenuItem helper.
            WindowDriver.Click(MenuItem("Extras", "Vergangene Termine synchronisieren..."));
            var box = WindowDriver.Answer("OK");

            Assert.Equal("Diese Funktion steht in der Testversion nicht zur Verfügung.", box.Text);
            // No PastSyncWindow is open afterwards, so the trial notice replaces the window
            // instead of coming from it.
            Assert.False(WindowDriver.Run(() => Application.OpenForms.OfType<PastSyncWindow>().Any()));
        }

        [Fact]
        public void EraseDuplicatesAsksForTheSelectedLinkThenDeletesDuplicatesAndResetsTheSyncState()
        {
            var anna = Link(1, "anna.ics");
            Config.Instance.InterfaceConfigs = new List<InterfaceConfig> { anna };
            // Two with the same start and end, one with the same start only.
            IcsSyncTests.AddAppointment(1, 1, "10:00", "11:00", "Akupunktur", 1);
            IcsSyncTests.AddAppointment(1, 1, "10:00", "11:00", "Akupunktur", 1);
            IcsSyncTests.AddAppointment(1, 1, "10:00", "10:30", "Massage", 2);
            // Syncing once creates the state file the erase must remove; count is read after this,
            // and the erase must lower it by exactly one.
            AppLauncher.Synchronize(anna);
            Assert.True(File.Exists(StatePath(anna)));
            var count = AppointmentCount(1);
            Open();

            // Without a selected link the user is told to choose one.
            Select(-1);
            // Select(-1) cleared the selection, so the command has no link and only asks the user
            // to choose one.
            WindowDriver.Click(MenuItem("Extras", "Doppelte Termine löschen..."));
            Assert.Equal("Sie müssen vorher eine Kalenderanbindung in der Liste auswählen.", WindowDriver.Answer("OK").Text);

            // No leaves everything as it was.
            Select(0);
            WindowDriver.Click(MenuItem("Extras", "Doppelte Termine löschen..."));
            var question = WindowDriver.Answer("No");
            // StartsWith is used because the question goes on after the link's quoted list text.
            Assert.StartsWith("Wollen Sie wirklich doppelte Termine von \"Berger, Anna (" + IcsName + ")\" suchen und löschen lassen?", question.Text);
            Assert.Equal(count, AppointmentCount(1));
            Assert.True(File.Exists(StatePath(anna)));

            WindowDriver.Click(MenuItem("Extras", "Doppelte Termine löschen..."));
            WindowDriver.Answer("Yes");
            // Yes starts the search and delete; its result box is awaited for up to a minute.
            var box = WindowDriver.Answer("OK", 60000);

            Assert.Equal("Das Löschen von doppelten Terminen wurde erfolgreich abgeschlossen.", box.Text);
            // Exactly one row is gone: of the two identical 10:00 to 11:00 appointments one is
            // left, and the 10:00 to 10:30 one that shares only the start survives.
            Assert.Equal(count - 1, AppointmentCount(1));
            Assert.Equal(1L, Host.Execute("SELECT count(*) FROM behandlungstermin WHERE therapeut = 1 AND uhrzeit = '10:00' AND uhrzeit2 = '11:00'"));
            // The sync state is reset by deleting its file.
            Assert.False(File.Exists(StatePath(anna)));
        }

        [Fact]
        public void HelpMenuOpensTheLicenceAndAboutDialogsAndTheyClose()
        {
            Open();

            WindowDriver.Click(MenuItem("Hilfe", "Lizenz..."));
            var licenseDialog = WindowDriver.WaitForForm<LicenseDialog>();
            // The feature list is read as strings on the UI thread, and the trial line must be
            // among them.
            Assert.Contains("i Die Testversion ist freigeschaltet.", WindowDriver.Run(() =>
                WindowDriver.Find<StatusListBox>(licenseDialog, "featureListBox").Items.Cast<string>().ToList()));
            WindowDriver.Click(WindowDriver.Find<Button>(licenseDialog, "abortButton"));
            WindowDriver.WaitUntilClosed(licenseDialog);
            // Aborting the licence dialog leaves the licence invalid, since there is still no
            // licence file.
            Assert.False(License.Instance.IsValid());

            WindowDriver.Click(MenuItem("Hilfe", "Info..."));
            var aboutDialog = WindowDriver.WaitForForm<AboutDialog>();
            WindowDriver.Click(WindowDriver.Find<Button>(aboutDialog, "okButton"));
            WindowDriver.WaitUntilClosed(aboutDialog);

            // The main window is still visible after both dialogs have closed.
            Assert.True(WindowDriver.Run(() => window.Visible));
        }

        [Fact]
        public void AutomaticSyncShowsTheRegisteredTaskOrTheSavedInterval()
        {
            // No task: unchecked, the saved interval shown and the box disabled.
            Config.Instance.IntervalInMinutes = 20;
            // Without a task the window shows this saved interval of 20 and keeps the box
            // disabled.
            Open();
            Assert.False(WindowDriver.Run(() => Get<CheckBox>("autoCheckBox").Checked));
            Assert.Equal(20m, WindowDriver.Run(() => Get<NumericUpDown>("intervalMinutesBox").Value));
            Assert.False(WindowDriver.Run(() => Get<NumericUpDown>("intervalMinutesBox").Enabled));
            // Closed before the task is registered, so the second window reads the scheduler
            // afresh.
            WindowDriver.Close(window);

            // The user's task: checked with its interval, and the box enabled.
            using (var scheduler = UserScheduler())
            {
                // Creates the task under the name and SID that UserScheduler builds, in this
                // test's store, with a 45-minute interval.
                scheduler.CreateOrUpdateTask(TimeSpan.FromMinutes(45));
            }
            Open();
            // With a task the check box is on and the box shows the task's 45 minutes, not the
            // saved 30.
            Assert.True(WindowDriver.Run(() => Get<CheckBox>("autoCheckBox").Checked));
            Assert.Equal(45m, WindowDriver.Run(() => Get<NumericUpDown>("intervalMinutesBox").Value));
            Assert.True(WindowDriver.Run(() => Get<NumericUpDown>("intervalMinutesBox").Enabled));
        }

        [Fact]
        public void ClosingSavesTheIntervalAndAnnouncesTheScheduleChange()
        {
            // Without automatic sync, a new interval is only saved: closing asks nothing.
            Open();
            WindowDriver.Run(() => Get<NumericUpDown>("intervalMinutesBox").Value = 50);
            WindowDriver.Click(MenuItem("Datei", "Beenden"));
            WindowDriver.WaitUntilClosed(window);
            // The new value 50 reaches the saved file once the window has closed.
            Assert.Equal(50, SavedConfig().IntervalInMinutes);

            // Switched on at 15 minutes: the user is told that the schedule is changed with
            // administrator rights, and the interval is saved.
            Open();
            // Switching auto sync on and changing the interval together is what makes closing show
            // the notice.
            WindowDriver.Run(() =>
            {
                Get<CheckBox>("autoCheckBox").Checked = true;
                Get<NumericUpDown>("intervalMinutesBox").Value = 15;
            });
            // The close button brings up the notice, and the window cannot finish closing until OK
            // is pressed.
            WindowDriver.Click(Get<Button>("closeButton"));
            var box = WindowDriver.Answer("OK");
            Assert.StartsWith("Es wurden Änderungen an den Einstellungen zur Automatischen Synchronisierung vorgenommen.", box.Text);
            // Closing may take longer after the notice, so the wait allows 30000 ms.
            WindowDriver.WaitUntilClosed(window, 30000);
            Assert.Equal(15, SavedConfig().IntervalInMinutes);
        }

        /// <summary>
        /// The user's task as the window reads it: under Mono the SID is the login name.
        /// </summary>
        private static Scheduler UserScheduler()
        {
            var user = WindowsIdentity.GetCurrent();
            string sid;
            // Reading user.User.Value may throw NotImplementedException; the login name then
            // serves as the SID.
            try { sid = user.User.Value; }
            catch (NotImplementedException) { sid = user.Name; }
            return new Scheduler(user.Name, sid);
        }

        private InterfaceConfig Link(int therapistId, string fileName)
        {
            // Every test link is an ICS file link in the database directory, built by
            // IcsSyncTests.Link.
            return IcsSyncTests.Link(therapistId, InterfaceType.Ics, Path.Combine(databaseDirectory, fileName));
        }

        private void Open()
        {
            // The window is created and shown on the UI thread and handed back to the test thread;
            // Show returns at once, unlike a modal dialog.
            window = WindowDriver.Run(() =>
            {
                var mainWindow = new MainWindow();
                mainWindow.Show();
                return mainWindow;
            });
        }

        private T Get<T>(string name) where T : Control
        {
            return WindowDriver.Find<T>(window, name);
        }

        private string[] Items(string listName)
        {
            // Runs on the UI thread and returns each entry through GetItemText, so the texts match
            // what the control displays.
            return WindowDriver.Run(() =>
            {
                var list = Get<ListControl>(listName);
                // ListControl has no shared Items collection, so a ListBox is read as such and
                // anything else is cast to ComboBox.
                var items = list is ListBox ? ((ListBox)list).Items.Cast<object>() : ((ComboBox)list).Items.Cast<object>();
                return items.Select(list.GetItemText).ToArray();
            });
        }

        private void Select(int index)
        {
            // An index of -1 clears the selection, as the duplicate-erase test uses.
            WindowDriver.Run(() => Get<ListBox>("interfacesListBox").SelectedIndex = index);
        }

        private MenuItem MenuItem(string menu, string item)
        {
            // Single throws unless exactly one top-level menu and one item in it carry the
            // captions, so a renamed or doubled caption fails at lookup.
            return WindowDriver.Run(() => window.Menu.MenuItems.Cast<MenuItem>().Single(x => x.Text == menu)
                .MenuItems.Cast<MenuItem>().Single(x => x.Text == item));
        }

        private Config SavedConfig()
        {
            // Reads the file in the database directory rather than Config.Instance, so assertions
            // see what was saved; it is null when nothing has been saved yet.
            return ConfigManager.LoadFile<Config>(databaseDirectory, ConfigManager.DefaultFileName);
        }

        private string StatePath(InterfaceConfig link)
        {
            // Worked example: a link for therapist 1 gives "KalenderSync1-" followed by the link's
            // Id and ".dat".
            return Path.Combine(databaseDirectory, "KalenderSync" + link.TherapistId + "-" + link.Id + ".dat");
        }

        private static long AppointmentCount(int therapistId)
        {
            // therapistId is bound as @p0, and the boxed count is cast to long.
            return (long)Host.Execute("SELECT count(*) FROM behandlungstermin WHERE therapeut = @p0", therapistId);
        }
    }
}
