/*
 * The library's custom controls are built inside one real form on the UI thread and laid out,
 * painted and checked. The checks cover the control sizes, the selection made by value and the
 * bitmaps that come back from WindowDriver.Paint. A second test shows a tooltip popup and an
 * overlay attached to a text box and a panel and checks their screen positions. Signature flattens
 * a bitmap into text so that two renderings can be compared pixel by pixel.
 */
using System.Drawing;
using System.Windows.Forms;
using MimeNex.Windows.Drawing;
using MimeNex.Windows.Forms;
using Xunit;

namespace MimeNex.Tests.Windows
{
    [Collection(WindowsFormsCollection.Name)]
    public class ControlsTests
    {
        /// <summary>
        /// A saturated, distinct colour for the icons, so that their painting stands out from the
        /// gray and white around them.
        /// </summary>
        private static readonly Color IconColor = Color.FromArgb(0, 0, 160);

        [Fact]
        public void EveryControlIsCreatedLaidOutAndPainted()
        {
            WindowDriver.Run(() =>
            {
                using (var form = new Form { StartPosition = FormStartPosition.Manual, Location = new Point(0, 0), ClientSize = new Size(900, 560) })
                {
                    var panel = new FlowLayoutPanel { Dock = DockStyle.Fill };
                    form.Controls.Add(panel);

                    // The button gets both text and an icon, so that its painting has more than
                    // one colour to show.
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
                    // The leading characters look like status markers that StatusListBox renders;
                    // one item of each kind is given.
                    statusListBox.Items.AddRange(new object[] { "+ Erledigt", "- Fehlgeschlagen", "! Warnung", "i Hinweis" });
                    // Only the width is set; the height is left for the control to decide, and it
                    // is checked later.
                    var separatorLine = new SeparatorLine { Width = 200 };
                    var radioButtonPanel = new RadioButtonPanel { Size = new Size(100, 60) };
                    radioButtonPanel.Controls.Add(new ExRadioButton { Text = "A", Value = 1 });
                    radioButtonPanel.Controls.Add(new ExRadioButton { Text = "B", Value = 2 });
                    var wizardPage = new WizardPage { Size = new Size(100, 60) };
                    var iconBox = new IconBox { Icon = FontIcon.Check, Size = new Size(32, 32), ForeColor = IconColor, BackColor = Color.White };
                    panel.Controls.AddRange(new Control[] { button, checkedBox, uncheckedBox, radioButton, label, linkLabel, tabControl, grid, statusListBox, separatorLine, radioButtonPanel, wizardPage, iconBox });
                    form.Show();
                    // Selecting by value must check the radio button whose Value is 2, which is
                    // the second child.
                    radioButtonPanel.SelectedValue = 2;
                    // The forced layout and the message pump let the handles, layout and pending
                    // paints finish before anything is measured or drawn.
                    form.PerformLayout();
                    Application.DoEvents();

                    // The separator ends up two pixels high even though only its width of 200 was
                    // set.
                    Assert.Equal(new Size(200, 2), separatorLine.Size);
                    Assert.Same(radioButtonPanel.Controls[1], radioButtonPanel.CheckedRadioButton);

                    // A box checked through Checked shows another glyph than an unchecked one.
                    using (var checkedBitmap = WindowDriver.Paint(checkedBox))
                    using (var uncheckedBitmap = WindowDriver.Paint(uncheckedBox))
                        Assert.NotEqual(Signature(uncheckedBitmap), Signature(checkedBitmap));

                    // Mono leaves borders and children out of DrawToBitmap, which leaves nothing
                    // of the separator line and the radio button panel.
                    foreach (Control control in new Control[] { button, radioButton, label, linkLabel, tabControl, grid, statusListBox, iconBox })
                        using (var bitmap = WindowDriver.Paint(control))
                            Assert.True(WindowDriver.CountColors(bitmap) > 1, control.GetType().Name + " paints nothing.");

                    // The hand cursor comes through VisualFix, whose cursor is loaded without user32 here.
                    Assert.Equal(Cursors.Hand.Handle, linkLabel.Cursor.Handle);
                }
            });
        }

        [Fact]
        public void PopupsAreShownAtTheirLinkedControl()
        {
            WindowDriver.Run(() =>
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
                    // ShowLink shows the popup; the expected location assumes the text box sits
                    // directly on the form, so that its Location is in client coordinates.
                    Assert.True(tooltipPopup.Visible);
                    // With the text box at (30, 40) in the client area, the tooltip's left edge is
                    // the text box's screen X. Its top is the text box's screen Y plus the box
                    // height plus 2.
                    Assert.Equal(new Point(textBoxOnScreen.X, textBoxOnScreen.Y + textBox.Height + 2), tooltipPopup.Location);
                    Assert.True(overlay.Visible);
                    // The overlay takes the panel's screen rectangle, which is its client location
                    // mapped to the screen, with the panel's size.
                    Assert.Equal(new Rectangle(form.PointToScreen(panel.Location), panel.Size), overlay.Bounds);
                }
            });
        }

        /// <summary>
        /// Writes every pixel's ARGB value followed by a comma, row by row. Two bitmaps therefore
        /// give the same string only when their contents and width match pixel for pixel.
        /// </summary>
        private static string Signature(Bitmap bitmap)
        {
            var text = new System.Text.StringBuilder();
            for (int y = 0; y < bitmap.Height; y++)
                for (int x = 0; x < bitmap.Width; x++)
                    text.Append(bitmap.GetPixel(x, y).ToArgb()).Append(',');
            return text.ToString();
        }
    }
}
