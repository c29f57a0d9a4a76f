/*
 * Exercises the library's dialogs on the UI thread. The licence dialog must list the licence's
 * features and leave the licence key as it was when closed without OK. The about dialog must show
 * its logo and join all third-party notices into its modal list. The error window must show the
 * error, copy its details and close, whether shown modelessly or modally. A Window must refuse to
 * close while its CheckForClosing override returns false. Small test doubles stand in for the
 * licence, for the third-party source and for a window with unsaved data.
 */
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
        /// <summary>
        /// The text that the about dialog's list is expected to put between two third-party
        /// notices.
        /// </summary>
        private const string Separator = "\r\n\r\n------------------------------------------\r\n\r\n";

        [Fact]
        public void LicenseDialogShowsTheFeaturesAndRestoresTheKeyWhenClosedWithoutOk()
        {
            // The key is deliberately incomplete. The test expects the dialog to clear it while
            // open and to restore it when closed.
            var license = new TestLicense { Key = "UNVOLLSTAENDIG" };
            WindowDriver.Run(() =>
            {
                using (var dialog = new LicenseDialog(license))
                {
                    dialog.Show();
                    // The feature strings must appear in the status list unchanged and in the same
                    // order.
                    Assert.Equal(license.GetFeatures(), WindowDriver.Descendants(dialog).OfType<StatusListBox>().Single().Items.Cast<string>());

                    // The incomplete key in the box clears the licence key while the dialog is
                    // open; closing without OK puts it back and saves nothing.
                    Assert.Equal("", license.Key);
                    dialog.Close();
                    Assert.Equal("UNVOLLSTAENDIG", license.Key);
                    // Saved counts SaveFile calls, so zero means closing without OK wrote no
                    // licence file.
                    Assert.Equal(0, license.Saved);
                }
            });
        }

        [Fact]
        public void AboutDialogShowsTheLogoAndTheThirdPartyList()
        {
            // The expected order is the core notices, then those of the Windows.Forms library,
            // then the notices added through AddThirdParty.
            var expected = new MimeNex.ThirdParty().GetInfos()
                .Concat(new MimeNex.Windows.Forms.ThirdParty().GetInfos())
                .Concat(new TestThirdParty().GetInfos());
            // The dialog is created and shown on the UI thread and handed back, so that it can be
            // searched and later closed from the test thread.
            var dialog = WindowDriver.Run(() =>
            {
                var aboutDialog = new AboutDialog();
                aboutDialog.AddThirdParty(new TestThirdParty());
                aboutDialog.Show();
                return aboutDialog;
            });
            Assert.NotNull(WindowDriver.Run(() => WindowDriver.Descendants(dialog).OfType<PictureBox>().Single().BackgroundImage));

            // The list opens modally.
            var linkLabel = WindowDriver.Find<ExLinkLabel>(dialog, "thirdPartyLinkLabel");
            // OnLinkClicked is protected, so reflection raises the click. Post queues the call
            // without waiting, because the list dialog opens modally and would block a Run until
            // it closed.
            WindowDriver.Post(() => typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(linkLabel, new object[] { new LinkLabelLinkClickedEventArgs(linkLabel.Links[0]) }));
            // The predicate leaves out the about dialog itself, so only the newly opened list
            // matches.
            var listDialog = WindowDriver.WaitForForm<Dialog>(form => form != dialog);
            Assert.Equal(string.Join(Separator, expected), WindowDriver.Run(() => WindowDriver.Descendants(listDialog).OfType<TextBox>().Single().Text));
            WindowDriver.Close(dialog);
        }

        [Fact]
        public void ErrorWindowShowsTheErrorLetsItBeCopiedAndCloses()
        {
            // The exception is thrown and caught so that it carries a stack trace, which makes
            // error.ToString() include one.
            Exception error;
            try
            {
                throw new InvalidOperationException("Die Verbindung ist abgebrochen.", new TimeoutException("Zeitüberschreitung"));
            }
            catch (Exception exception)
            {
                error = exception;
            }

            WindowDriver.Run(() =>
            {
                // The customer id of 4711 is later expected to show up in the details text as
                // "Kundennummer: 4711".
                using (var window = new ErrorWindow(error) { License = new TestLicense { CustomerId = 4711 }, ReportEnabled = true })
                {
                    window.Show();
                    Assert.Contains(WindowDriver.Descendants(window).OfType<Label>(), label => label.Text.Contains("Die Verbindung ist abgebrochen."));
                    string details = WindowDriver.Descendants(window).OfType<TextBox>().Single().Text;
                    Assert.Contains("Kundennummer: 4711", details);
                    Assert.Contains(error.ToString(), details);

                    // Buttons are looked up by their caption, which is why the captions must be
                    // unique within the window.
                    Buttons(window)["Details kopieren"].PerformClick();
                    Assert.Equal(details, Clipboard.GetText());

                    Buttons(window)["Schließen"].PerformClick();
                    // A form shown with Show is disposed by closing it, so Dispose afterwards
                    // proves the close button really closed it.
                    Assert.True(window.IsDisposed);
                }
            });

            // Without reporting there is nothing to copy; shown modally, as when the program
            // fails, the window closes from its button.
            var modalWindow = WindowDriver.Run(() => new ErrorWindow(error) { ReportEnabled = false });
            // ShowDialog blocks until the window closes, so it is posted; the returned handle is
            // waited on after the close button is clicked.
            var shown = WindowDriver.Post(() => modalWindow.ShowDialog());
            WindowDriver.WaitUntil(() => modalWindow.Visible, "the error window is shown");
            Assert.False(WindowDriver.Run(() => Buttons(modalWindow)["Details kopieren"].Visible));
            Assert.DoesNotContain("Kundennummer", WindowDriver.Run(() => WindowDriver.Descendants(modalWindow).OfType<TextBox>().Single().Text));
            // Click simulates a real click on the button instead of calling PerformClick, which
            // matches how a user would close a modal window.
            WindowDriver.Click(WindowDriver.Run(() => Buttons(modalWindow)["Schließen"]));
            // Waits until ShowDialog has returned on the UI thread.
            shown.Wait();
            Assert.False(WindowDriver.Run(() => modalWindow.Visible));
            // Closing a modally shown form hides it without disposing it, so the window has to be
            // disposed here.
            WindowDriver.Run(modalWindow.Dispose);
        }

        [Fact]
        public void AWindowNotSafeToCloseStaysOpenWhenTheUserClosesIt()
        {
            WindowDriver.Run(() =>
            {
                using (var window = new UnsavedWindow())
                {
                    window.Show();
                    window.Close();
                    Assert.True(window.Visible);

                    window.Saved = true;
                    window.Close();
                    Assert.True(window.IsDisposed);
                }
            });
        }

        /// <summary>
        /// Maps every button under the control by its text. A duplicate caption makes ToDictionary
        /// throw.
        /// </summary>
        private static Dictionary<string, Button> Buttons(Control control)
        {
            return WindowDriver.Descendants(control).OfType<Button>().ToDictionary(button => button.Text);
        }

        private class UnsavedWindow : Window
        {
            public bool Saved;

            /// <summary>
            /// Returning false keeps the window open when it is closed, and returning true lets the
            /// close go through.
            /// </summary>
            protected override bool CheckForClosing()
            {
                return Saved;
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
            /// <summary>
            /// Only SaveFile changes this count, which lets a test see whether the licence was
            /// written.
            /// </summary>
            public int Saved { get; private set; }

            /// <summary>
            /// Always invalid, so every dialog treats this licence as unlicensed.
            /// </summary>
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
