using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using MimeNex.Licensing;
using MimeNex.Windows.Forms;
using Xunit;

namespace MimeNex.Tests.Windows
{
    [Collection(WindowsFormsCollection.Name)]
    public class DialogTests
    {
        private const string Separator = "\r\n\r\n------------------------------------------\r\n\r\n";

        [Fact]
        public void LicenseDialogShowsTheFeaturesAndRestoresTheKeyWhenClosedWithoutOk()
        {
            var license = new TestLicense { Key = "UNVOLLSTAENDIG" };
            UiThread.Run(() =>
            {
                using (var dialog = new LicenseDialog(license))
                {
                    dialog.Show();
                    Assert.Equal(license.GetFeatures(), Descendants(dialog).OfType<StatusListBox>().Single().Items.Cast<string>());

                    // The incomplete key in the box clears the licence key while the dialog is
                    // open; closing without OK puts it back and saves nothing.
                    Assert.Equal("", license.Key);
                    dialog.Close();
                    Assert.Equal("UNVOLLSTAENDIG", license.Key);
                    Assert.Equal(0, license.Saved);
                }
            });
        }

        [Fact]
        public void AboutDialogShowsTheLogoAndTheThirdPartyList()
        {
            var expected = new MimeNex.ThirdParty().GetInfos()
                .Concat(new MimeNex.Windows.Forms.ThirdParty().GetInfos())
                .Concat(new TestThirdParty().GetInfos());
            string shownList = null;
            UiThread.Run(() =>
            {
                using (var dialog = new AboutDialog())
                {
                    dialog.AddThirdParty(new TestThirdParty());
                    dialog.Show();
                    Assert.NotNull(Descendants(dialog).OfType<PictureBox>().Single().BackgroundImage);

                    // The list opens modally: a timer reads it and closes it.
                    var timer = new Timer { Interval = 100 };
                    timer.Tick += delegate
                    {
                        var listDialog = Application.OpenForms.OfType<Dialog>().FirstOrDefault(form => form != dialog && form.Visible);
                        if (listDialog != null)
                        {
                            timer.Stop();
                            shownList = Descendants(listDialog).OfType<TextBox>().Single().Text;
                            listDialog.Close();
                        }
                    };
                    timer.Start();
                    var linkLabel = Descendants(dialog).OfType<ExLinkLabel>().Single(label => label.Text == "Komponenten und Lizenzen");
                    typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.Instance | BindingFlags.NonPublic)
                        .Invoke(linkLabel, new object[] { new LinkLabelLinkClickedEventArgs(linkLabel.Links[0]) });
                    timer.Dispose();
                    dialog.Close();
                }
            });
            Assert.Equal(string.Join(Separator, expected), shownList);
        }

        [Fact]
        public void ErrorWindowShowsTheErrorLetsItBeCopiedAndCloses()
        {
            Exception error;
            try
            {
                throw new InvalidOperationException("Die Verbindung ist abgebrochen.", new TimeoutException("Zeitüberschreitung"));
            }
            catch (Exception exception)
            {
                error = exception;
            }

            UiThread.Run(() =>
            {
                using (var window = new ErrorWindow(error) { License = new TestLicense { CustomerId = 4711 }, ReportEnabled = true })
                {
                    window.Show();
                    Assert.Contains(Descendants(window).OfType<Label>(), label => label.Text.Contains("Die Verbindung ist abgebrochen."));
                    string details = Descendants(window).OfType<TextBox>().Single().Text;
                    Assert.Contains("Kundennummer: 4711", details);
                    Assert.Contains(error.ToString(), details);

                    Buttons(window)["Details kopieren"].PerformClick();
                    Assert.Equal(details, Clipboard.GetText());

                    Buttons(window)["Schließen"].PerformClick();
                    Assert.True(window.IsDisposed);
                }

                // Without reporting there is nothing to copy; shown modally, as when the program
                // fails, the window closes from its button.
                using (var window = new ErrorWindow(error) { ReportEnabled = false })
                {
                    bool? copyShown = null;
                    string details = null;
                    var timer = new Timer { Interval = 100 };
                    timer.Tick += delegate
                    {
                        if (window.Visible)
                        {
                            timer.Stop();
                            copyShown = Buttons(window)["Details kopieren"].Visible;
                            details = Descendants(window).OfType<TextBox>().Single().Text;
                            Buttons(window)["Schließen"].PerformClick();
                        }
                    };
                    timer.Start();
                    window.ShowDialog();
                    timer.Dispose();
                    Assert.False(window.Visible);
                    Assert.False(copyShown);
                    Assert.DoesNotContain("Kundennummer", details);
                }
            });
        }

        private static Dictionary<string, Button> Buttons(Control control)
        {
            return Descendants(control).OfType<Button>().ToDictionary(button => button.Text);
        }

        private static IEnumerable<Control> Descendants(Control control)
        {
            foreach (Control child in control.Controls)
            {
                yield return child;
                foreach (Control descendant in Descendants(child))
                    yield return descendant;
            }
        }

        private class TestThirdParty : MimeNex.ThirdParty
        {
            public override List<string> GetInfos()
            {
                return new List<string> { "Testkomponente\r\nMIT-Lizenz" };
            }
        }

        private class TestLicense : ILicense
        {
            public string Key { get; set; }
            public int CustomerId { get; set; }
            public int Saved { get; private set; }

            public bool IsValid()
            {
                return false;
            }

            public List<string> GetFeatures()
            {
                return new List<string> { "+ Synchronisation", "- Vollversion" };
            }

            public void SaveFile()
            {
                Saved++;
            }
        }
    }
}
