using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MimeNex.KalenderSync;
using Xunit;

namespace MimeNex.Tests.KalenderSync.Windows
{
    /// <summary>
    /// Drives the link window as a user would (needs an X display, e.g. xvfb-run).
    /// </summary>
    [Collection("WinForms")]
    public class InterfaceWindowTests
    {
        [Fact]
        public void OkStoresOnlyCheckedAndReachableSettings()
        {
            MimeNex.Tests.Windows.UiThread.Run(OkStoresOnlyCheckedAndReachableSettingsOnUiThread);
        }

        private void OkStoresOnlyCheckedAndReachableSettingsOnUiThread()
        {
            var config = new Config();
            int messageBoxes = 0;

            // Message boxes are modal: a timer closes them as the user would, and counts them.
            using (var closer = new Timer { Interval = 50 })
            {
                InterfaceWindow window = null;
                closer.Tick += (sender, e) =>
                {
                    foreach (var form in Application.OpenForms.Cast<Form>().Where(x => x != window && x.Modal).ToList())
                    {
                        messageBoxes++;
                        form.Close();
                    }
                };
                closer.Start();

                // An empty address is refused without an access test, and nothing is stored.
                var link = new InterfaceConfig { Type = InterfaceType.Ics };
                var before = Snapshot(link);
                using (window = Open(config, link))
                {
                    Click(window, "okButton");
                    Pump(500);
                    Assert.Equal(DialogResult.None, window.DialogResult);
                    Assert.Equal(0, messageBoxes);
                    Assert.Equal(before, Snapshot(link));
                }

                // Cancel leaves the link as it was, whatever the fields say.
                var path = Path.Combine(Path.GetTempPath(), "interface-window-" + Guid.NewGuid().ToString("N") + ".ics");
                using (window = Open(config, link))
                {
                    Get<TextBox>(window, "addressTextBox").Text = path;
                    Get<NumericUpDown>(window, "startDaysBox").Value = 14;
                    Click(window, "cancelButton");
                    Assert.Equal(DialogResult.Cancel, window.DialogResult);
                    Assert.Equal(before, Snapshot(link));
                }

                // A reachable iCalendar file is accepted and every field lands in the link.
                try
                {
                    using (window = Open(config, link))
                    {
                        Get<TextBox>(window, "addressTextBox").Text = "  " + path + " ";
                        Get<ComboBox>(window, "modeComboBox").SelectedValue = InterfaceMode.RemoteUpdate;
                        Get<ComboBox>(window, "timezoneComboBox").SelectedValue = "Europe/Berlin";
                        Get<NumericUpDown>(window, "startDaysBox").Value = 14;
                        Get<NumericUpDown>(window, "endDaysBox").Value = 60;
                        Click(window, "okButton");
                        WaitFor(() => window.DialogResult != DialogResult.None || messageBoxes > 0);

                        Assert.Equal(0, messageBoxes);
                        Assert.Equal(DialogResult.OK, window.DialogResult);
                        Assert.Equal(path, link.Address);
                        Assert.Equal(InterfaceMode.RemoteUpdate, link.Mode);
                        Assert.Equal("Europe/Berlin", link.Timezone);
                        Assert.Equal(TimeSpan.FromDays(-14), link.StartTimeSpan);
                        Assert.Equal(TimeSpan.FromDays(60), link.EndTimeSpan);
                        // The access test creates the file.
                        Assert.True(File.Exists(path));
                    }
                }
                finally
                {
                    File.Delete(path);
                }

                // A CalDAV address where nothing answers shows an error and keeps the window open.
                var calDavLink = new InterfaceConfig { Type = InterfaceType.CalDav };
                before = Snapshot(calDavLink);
                using (window = Open(config, calDavLink))
                {
                    Get<TextBox>(window, "addressTextBox").Text = "http://127.0.0.1:1/user/calendar/";
                    Get<TextBox>(window, "usernameTextBox").Text = "user";
                    Get<TextBox>(window, "passwordTextBox").Text = "secret";
                    Click(window, "okButton");
                    WaitFor(() => window.DialogResult != DialogResult.None || messageBoxes > 0);
                    Pump(200);

                    Assert.Equal(1, messageBoxes);
                    Assert.Equal(DialogResult.None, window.DialogResult);
                    Assert.True(window.Visible);
                    Assert.Equal(before, Snapshot(calDavLink));
                }
            }
        }

        private static InterfaceWindow Open(Config config, InterfaceConfig link)
        {
            var window = new InterfaceWindow(config, link, true);
            window.Show();
            Application.DoEvents();
            return window;
        }

        private static T Get<T>(Form window, string name) where T : Control
        {
            return (T)window.Controls.Find(name, true).Single();
        }

        private static void Click(Form window, string name)
        {
            Get<Button>(window, name).PerformClick();
            Application.DoEvents();
        }

        private static void WaitFor(Func<bool> condition, int timeoutMilliseconds = 20000)
        {
            var stopwatch = Stopwatch.StartNew();
            while (!condition() && stopwatch.ElapsedMilliseconds < timeoutMilliseconds)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
        }

        private static void Pump(int milliseconds)
        {
            WaitFor(() => false, milliseconds);
        }

        private static string Snapshot(InterfaceConfig link)
        {
            return string.Join("|", link.Address, link.Username, link.EncryptedPassword, link.Mode, link.Timezone,
                link.StartTimeSpan, link.EndTimeSpan, link.SummaryPattern, link.LocationPattern, link.DescriptionPattern);
        }
    }
}
