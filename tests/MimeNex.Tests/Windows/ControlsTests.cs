using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MimeNex.Windows;
using MimeNex.Windows.Drawing;
using MimeNex.Windows.Forms;
using Xunit;

namespace MimeNex.Tests.Windows
{
    [Collection(WindowsFormsCollection.Name)]
    public class ControlsTests
    {
        private static readonly Color IconColor = Color.FromArgb(0, 0, 160);

        [Fact]
        public void EveryControlIsCreatedLaidOutAndPainted()
        {
            UiThread.Run(() =>
            {
                using (var form = new Form { StartPosition = FormStartPosition.Manual, Location = new Point(0, 0), ClientSize = new Size(900, 560) })
                {
                    var panel = new FlowLayoutPanel { Dock = DockStyle.Fill };
                    form.Controls.Add(panel);

                    var button = new ExButton { Text = "Speichern", Icon = FontIcon.Check, IconColor = IconColor, Size = new Size(120, 30) };
                    var checkedBox = new ExCheckBox { Text = "An", Checked = true };
                    var uncheckedBox = new ExCheckBox { Text = "An" };
                    var radioButton = new ExRadioButton { Text = "Eins", Checked = true };
                    var label = new ExLabel { Text = "Beschriftung" };
                    var linkLabel = new ExLinkLabel { Text = "Verweis", Cursor = Cursors.Hand };
                    var tabControl = new ExTabControl { Size = new Size(200, 100) };
                    tabControl.TabPages.Add("Allgemein");
                    tabControl.TabPages.Add("Erweitert");
                    var grid = new ExDataGridView { Size = new Size(200, 100) };
                    grid.Columns.Add("name", "Name");
                    grid.Rows.Add("Zeile");
                    var statusListBox = new StatusListBox { Size = new Size(200, 90) };
                    statusListBox.Items.AddRange(new object[] { "+ Erledigt", "- Fehlgeschlagen", "! Warnung", "i Hinweis" });
                    var separatorLine = new SeparatorLine { Width = 200 };
                    var radioButtonPanel = new RadioButtonPanel { Size = new Size(100, 60) };
                    radioButtonPanel.Controls.Add(new ExRadioButton { Text = "A", Value = 1 });
                    radioButtonPanel.Controls.Add(new ExRadioButton { Text = "B", Value = 2 });
                    var wizardPage = new WizardPage { Size = new Size(100, 60) };
                    var iconBoxes = Enum.GetValues(typeof(FontIcon)).Cast<FontIcon>()
                        .Select(icon => new IconBox { Icon = icon, Size = new Size(32, 32), ForeColor = IconColor, BackColor = Color.White })
                        .ToList();

                    panel.Controls.AddRange(new Control[] { button, checkedBox, uncheckedBox, radioButton, label, linkLabel, tabControl, grid, statusListBox, separatorLine, radioButtonPanel, wizardPage });
                    panel.Controls.AddRange(iconBoxes.ToArray());
                    form.Show();
                    radioButtonPanel.SelectedValue = 2;
                    form.PerformLayout();
                    Application.DoEvents();

                    Assert.Equal(new Size(200, 2), separatorLine.Size);
                    Assert.Same(radioButtonPanel.Controls[1], radioButtonPanel.CheckedRadioButton);

                    // The button draws its icon, a line-high check mark, in the icon colour.
                    using (var bitmap = UiThread.Paint(button))
                        Assert.True(UiThread.CountPixels(bitmap, IconColor, 90) > 10, "The button shows no icon.");

                    // A box checked through Checked shows another glyph than an unchecked one.
                    using (var checkedBitmap = UiThread.Paint(checkedBox))
                    using (var uncheckedBitmap = UiThread.Paint(uncheckedBox))
                        Assert.NotEqual(Signature(uncheckedBitmap), Signature(checkedBitmap));

                    // Mono leaves borders and children out of DrawToBitmap, which leaves nothing
                    // of the separator line and the radio button panel.
                    foreach (Control control in new Control[] { radioButton, label, linkLabel, tabControl, grid })
                        using (var bitmap = UiThread.Paint(control))
                            Assert.True(UiThread.CountColors(bitmap) > 1, control.GetType().Name + " paints nothing.");

                    // Each icon is drawn, and each looks different; None draws nothing. The marks
                    // are cut out of the triangle and the circles, so only the plain cross covers
                    // the centre.
                    var signatures = new List<string>();
                    foreach (var iconBox in iconBoxes)
                        using (var bitmap = UiThread.Paint(iconBox))
                        {
                            int iconPixels = UiThread.CountPixels(bitmap, IconColor);
                            if (iconBox.Icon == FontIcon.None)
                                Assert.Equal(0, iconPixels);
                            else
                                Assert.True(iconPixels > 20, iconBox.Icon + " is not drawn.");
                            Assert.True((iconBox.Icon == FontIcon.Times) == (bitmap.GetPixel(16, 16).ToArgb() == IconColor.ToArgb()), iconBox.Icon + " has the wrong centre.");
                            signatures.Add(Signature(bitmap));
                        }
                    Assert.Equal(signatures.Count, signatures.Distinct().Count());

                    // The status list shows the icon of each prefix in its colour.
                    using (var bitmap = UiThread.Paint(statusListBox))
                        foreach (var color in new[] { Color.FromArgb(0x00, 0x9E, 0x10), Color.FromArgb(0xD1, 0x00, 0x00), Color.FromArgb(0xF7, 0xA9, 0x00), Color.FromArgb(0x00, 0x74, 0xC7) })
                            Assert.True(UiThread.CountPixels(bitmap, color) > 5, "The status list shows no icon in " + color + ".");

                    // The hand cursor comes through VisualFix, whose cursor is loaded without user32 here.
                    Assert.Equal(Cursors.Hand.Handle, linkLabel.Cursor.Handle);
                }
            });
        }

        [Fact]
        public void PopupsAreShownAtTheirLinkedControl()
        {
            UiThread.Run(() =>
            {
                using (var form = new Form { StartPosition = FormStartPosition.Manual, Location = new Point(20, 20), ClientSize = new Size(400, 300) })
                using (var tooltipPopup = new TooltipPopup { ErrorText = "Falsch", InfoText = "Hinweis" })
                using (var overlay = new Overlay())
                {
                    var textBox = new TextBox { Location = new Point(30, 40), Width = 150 };
                    var panel = new Panel { Location = new Point(30, 120), Size = new Size(200, 100) };
                    form.Controls.Add(textBox);
                    form.Controls.Add(panel);
                    form.Show();

                    tooltipPopup.ShowLink(textBox);
                    overlay.ShowLink(panel);
                    Application.DoEvents();

                    // A wide control gets the tooltip 2 pixels below it; the overlay covers the
                    // control exactly.
                    Point textBoxOnScreen = form.PointToScreen(textBox.Location);
                    Assert.True(tooltipPopup.Visible);
                    Assert.Equal(new Point(textBoxOnScreen.X, textBoxOnScreen.Y + textBox.Height + 2), tooltipPopup.Location);
                    Assert.True(overlay.Visible);
                    Assert.Equal(new Rectangle(form.PointToScreen(panel.Location), panel.Size), overlay.Bounds);

                    // Mono leaves children out of DrawToBitmap, so the tooltip's error icon is
                    // painted on its own.
                    var errorIconBox = tooltipPopup.Controls.Cast<Control>().SelectMany(child => child.Controls.Cast<Control>()).OfType<IconBox>().Single(iconBox => iconBox.Icon == FontIcon.TimesCircle);
                    using (var bitmap = UiThread.Paint(errorIconBox))
                        Assert.True(UiThread.CountPixels(bitmap, Color.FromArgb(209, 0, 0)) > 10, "The tooltip shows no error icon.");
                }
            });
        }

        [Fact]
        public void WindowCallsTheWindowsApiWithoutTheWindowsDlls()
        {
            UiThread.Run(() =>
            {
                Assert.False(NativeMethods.Exists("uxtheme.dll", "BufferedPaintInit"));
                Assert.False(BufferedAnimation.IsSupported);

                using (var window = new TestWindow { StartPosition = FormStartPosition.Manual, Location = new Point(0, 0), ClientSize = new Size(300, 200) })
                {
                    var scrollPanel = new Panel { AutoScroll = true, Location = new Point(10, 10), Size = new Size(150, 100) };
                    scrollPanel.Controls.Add(new Panel { Size = new Size(100, 400) });
                    int wheelEvents = 0;
                    scrollPanel.MouseWheel += (sender, e) => wheelEvents++;
                    scrollPanel.Controls[0].MouseWheel += (sender, e) => wheelEvents++;
                    window.Controls.Add(scrollPanel);
                    window.Show();
                    window.BringToTop();
                    Application.DoEvents();

                    // A wheel message over the panel is sent to it and swallowed; one beside it is
                    // left to the window.
                    Point inside = window.PointToScreen(new Point(50, 50));
                    var message = Message.Create(window.Handle, 0x020A, (IntPtr)(-120 << 16), (IntPtr)((inside.Y << 16) | inside.X));
                    Assert.True(window.PreFilterMessage(ref message));
                    Assert.Equal(1, wheelEvents);

                    Point outside = window.PointToScreen(new Point(250, 150));
                    message.LParam = (IntPtr)((outside.Y << 16) | outside.X);
                    Assert.False(window.PreFilterMessage(ref message));
                    Assert.Equal(1, wheelEvents);
                }
            });
        }

        private static string Signature(Bitmap bitmap)
        {
            var text = new System.Text.StringBuilder();
            for (int y = 0; y < bitmap.Height; y++)
                for (int x = 0; x < bitmap.Width; x++)
                    text.Append(bitmap.GetPixel(x, y).ToArgb()).Append(',');
            return text.ToString();
        }

        private class TestWindow : Window
        {
            public TestWindow()
            {
                // The window icon is looked up in the entry assembly, which is the test runner.
                ShowIcon = false;
            }
        }
    }
}
