/*
 * Drives the link settings window through WindowDriver, which runs code on the UI thread, clicks
 * buttons and answers message boxes. One test walks four cases in order, sharing one Config. An
 * empty address is refused, Cancel discards typed fields, and a reachable iCalendar path is
 * accepted with every field copied into the link. An unreachable CalDAV address is reported as an
 * error. Snapshot joins every stored link field into one string, so equal snapshots before and
 * after show that nothing was written.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using MimeNex.KalenderSync;
using MimeNex.Tests.Windows;
using Xunit;

namespace MimeNex.Tests.KalenderSync.Windows
{
    /// <summary>
    /// Drives the link window as a user would (needs an X display, e.g. xvfb-run).
    /// </summary>
    [Collection(WindowsFormsCollection.Name)]
    public class InterfaceWindowTests
    {
        [Fact]
        public void OkStoresOnlyCheckedAndReachableSettings()
        {
            var config = new Config();

            // An empty address is refused without an access test, and nothing is stored.
            var link = new InterfaceConfig { Type = InterfaceType.Ics };
            var before = Snapshot(link);
            var window = Open(config, link);
            // Waiting on the click makes sure the handler has run before the checks.
            WindowDriver.Click(Get<Button>(window, "okButton")).Wait();
            // The pause gives the window time to open any dialog before the check that none is
            // modal.
            Thread.Sleep(500);
            Assert.Equal(DialogResult.None, window.DialogResult);
            Assert.False(WindowDriver.Run(() => Application.OpenForms.Cast<Form>().Any(x => x.Modal)));
            Assert.Equal(before, Snapshot(link));
            WindowDriver.Close(window);

            // Cancel leaves the link as it was, whatever the fields say.
            var path = Path.Combine(Path.GetTempPath(), "interface-window-" + Guid.NewGuid().ToString("N") + ".ics");
            window = Open(config, link);
            WindowDriver.Run(() =>
            {
                Get<TextBox>(window, "addressTextBox").Text = path;
                // The 14 entered here appears in the link as -14 days, so the start box counts
                // days back from today.
                Get<NumericUpDown>(window, "startDaysBox").Value = 14;
            });
            WindowDriver.Click(Get<Button>(window, "cancelButton")).Wait();
            Assert.Equal(DialogResult.Cancel, window.DialogResult);
            Assert.Equal(before, Snapshot(link));
            WindowDriver.Close(window);

            // A reachable iCalendar file is accepted and every field lands in the link.
            try
            {
                window = Open(config, link);
                WindowDriver.Run(() =>
                {
                    // The surrounding spaces must be trimmed; the link is expected to hold the
                    // bare path.
                    Get<TextBox>(window, "addressTextBox").Text = "  " + path + " ";
                    Get<ComboBox>(window, "modeComboBox").SelectedValue = InterfaceMode.RemoteUpdate;
                    Get<ComboBox>(window, "timezoneComboBox").SelectedValue = "Europe/Berlin";
                    Get<NumericUpDown>(window, "startDaysBox").Value = 14;
                    Get<NumericUpDown>(window, "endDaysBox").Value = 60;
                });
                // Not waited on, because the access test may raise a modal box. The wait that
                // follows ends on either outcome, or after 20 seconds.
                WindowDriver.Click(Get<Button>(window, "okButton"));
                WindowDriver.WaitUntil(() => window.DialogResult != DialogResult.None || Application.OpenForms.Cast<Form>().Any(x => x.Modal),
                    "the link is checked", 20000);

                Assert.Equal(DialogResult.OK, window.DialogResult);
                Assert.Equal(path, link.Address);
                Assert.Equal(InterfaceMode.RemoteUpdate, link.Mode);
                Assert.Equal("Europe/Berlin", link.Timezone);
                Assert.Equal(TimeSpan.FromDays(-14), link.StartTimeSpan);
                Assert.Equal(TimeSpan.FromDays(60), link.EndTimeSpan);
                // The access test creates the file.
                Assert.True(File.Exists(path));
                WindowDriver.Close(window);
            }
            finally
            {
                File.Delete(path);
            }

            // A CalDAV address where nothing answers shows an error and keeps the window open.
            var calDavLink = new InterfaceConfig { Type = InterfaceType.CalDav };
            before = Snapshot(calDavLink);
            window = Open(config, calDavLink);
            WindowDriver.Run(() =>
            {
                Get<TextBox>(window, "addressTextBox").Text = "http://127.0.0.1:1/user/calendar/";
                Get<TextBox>(window, "usernameTextBox").Text = "user";
                Get<TextBox>(window, "passwordTextBox").Text = "secret";
            });
            WindowDriver.Click(Get<Button>(window, "okButton"));

            // Answer presses OK on the message box, waiting up to 20 seconds, and reports which
            // kind of box it was.
            Assert.Equal("Error", WindowDriver.Answer("OK", 20000).Kind);
            Assert.Equal(DialogResult.None, window.DialogResult);
            Assert.True(WindowDriver.Run(() => window.Visible));
            Assert.Equal(before, Snapshot(calDavLink));
            WindowDriver.Close(window);
        }

        private static InterfaceWindow Open(Config config, InterfaceConfig link)
        {
            return WindowDriver.Run(() =>
            {
                // Created and shown non-modally on the UI thread, so the test thread stays free to
                // drive the window.
                var window = new InterfaceWindow(config, link, true);
                window.Show();
                return window;
            });
        }

        private static T Get<T>(Form window, string name) where T : Control
        {
            return WindowDriver.Find<T>(window, name);
        }

        private static string Snapshot(InterfaceConfig link)
        {
            // EncryptedPassword is part of the snapshot, so a stored password would also show up
            // as a change.
            return string.Join("|", link.Address, link.Username, link.EncryptedPassword, link.Mode, link.Timezone,
                link.StartTimeSpan, link.EndTimeSpan, link.SummaryPattern, link.LocationPattern, link.DescriptionPattern);
        }
    }
}
