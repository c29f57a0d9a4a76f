/*
 * InputHelper validates registered text boxes, trims their text, marks a failing field with a red
 * outline and shows the error in a TooltipPopup when that field is entered. The test sets up one
 * blank field and one filled field on a real form. It validates them, samples the painted form
 * beside each field and waits for the delayed tooltip outside the UI thread. Filling the blank
 * field and validating again must then clear the error and the outline.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MimeNex.Windows.Forms;
using Xunit;

namespace MimeNex.Tests.Windows
{
    [Collection(WindowsFormsCollection.Name)]
    public class InputHelperTests
    {
        /// <summary>
        /// The red that the error outline is expected to be drawn in.
        /// </summary>
        private static readonly Color ErrorColor = Color.FromArgb(209, 0, 0);

        /// <summary>
        /// Paints the form and reads the pixel 2 pixels left of the field at half its height. For
        /// the name box at (20, 20) that is x = 18 and y = 20 plus half its height, which lies
        /// inside the 1 to 3 pixel band of the outline.
        /// </summary>
        private static int FramePixel(Form form, Control field)
        {
            using (var bitmap = WindowDriver.Paint(form))
            {
                return bitmap.GetPixel(field.Left - 2, field.Top + field.Height / 2).ToArgb();
            }
        }

        [Fact]
        public void AnEmptyFieldGetsAnErrorOutlineAndTooltipUntilItIsFilled()
        {
            Form form = null;
            InputHelper inputHelper = null;
            TextBox nameBox = null;
            TextBox otherBox = null;
            try
            {
                WindowDriver.Run(() =>
                {
                    form = new Form { StartPosition = FormStartPosition.Manual, Location = new Point(0, 0), ClientSize = new Size(300, 200) };
                    nameBox = new TextBox { Location = new Point(20, 20), Width = 150, Text = "   " };
                    otherBox = new TextBox { Location = new Point(20, 80), Width = 150, Text = "ok" };
                    form.Controls.Add(nameBox);
                    form.Controls.Add(otherBox);
                    inputHelper = new InputHelper();
                    // Both fields get the same rule, so that only their contents decide which one
                    // fails.
                    inputHelper.AddValidation(nameBox, InputValidator.TrimmedNotEmpty);
                    inputHelper.AddValidation(otherBox, InputValidator.TrimmedNotEmpty);
                    form.Show();

                    // Three spaces trim to an empty string and fail the rule, while "ok" passes.
                    inputHelper.Validate();

                    // Only the blank field fails, and it is trimmed on the way.
                    Assert.True(inputHelper.HasError);
                    Assert.Equal("", nameBox.Text);
                    Application.DoEvents();

                    // The red frame lies 1 to 3 pixels outside the field: on its left edge, not
                    // around the other field. Under Mono the form draws it (its transparency key
                    // does not work there).
                    Assert.Equal(ErrorColor.ToArgb(), FramePixel(form, nameBox));
                    Assert.NotEqual(ErrorColor.ToArgb(), FramePixel(form, otherBox));

                    // Entering the field shows its error after the tooltip delay.
                    form.ActiveControl = otherBox;
                    // Moving focus away first makes the switch to the name box a real change of
                    // active control, even if the name box held focus right after Show.
                    form.ActiveControl = nameBox;
                });

                // The wait runs outside the UI thread, so that thread is free to run the tooltip
                // delay and show the popup.
                WindowDriver.WaitUntil(() => Application.OpenForms.OfType<TooltipPopup>().Any(popup => popup.Visible), "the tooltip shows");
                WindowDriver.Run(() =>
                {
                    // Single also asserts that the helper uses only one popup for all its fields.
                    var tooltipPopup = Application.OpenForms.OfType<TooltipPopup>().Single();
                    Assert.Equal("Das Feld darf nicht leer sein.", tooltipPopup.ErrorText);
                    Assert.Same(nameBox, tooltipPopup.LinkedControl);

                    // A filled field clears the error and the outline goes.
                    form.ActiveControl = otherBox;
                    // Leaving the failing field hides its tooltip at once.
                    Assert.False(tooltipPopup.Visible);
                    // The surrounding spaces must be trimmed away by Validate, as the next
                    // assertions check.
                    nameBox.Text = " Müller ";
                    inputHelper.Validate();
                    Assert.False(inputHelper.HasError);
                    Assert.Equal("Müller", nameBox.Text);
                    Assert.NotEqual(ErrorColor.ToArgb(), FramePixel(form, nameBox));
                });
            }
            finally
            {
                // The helper and the form are disposed on the UI thread that created them, even
                // after a failed assertion.
                WindowDriver.Run(() =>
                {
                    if (inputHelper != null)
                        inputHelper.Dispose();
                    if (form != null)
                        form.Dispose();
                });
            }
        }
    }
}
