/*
 * Pairs an error message with a predicate for InputHelper.AddValidation. TrimmedNotEmpty is a
 * ready-made rule that trims the control's text in place and fails when nothing is left.
 */
using System;
using System.Windows.Forms;

namespace MimeNex.Windows.Forms
{
    public static class InputValidator
    {
        public static InputValidator<Control> TrimmedNotEmpty
        {
            get
            {
                // A new instance on every access. Validating with it writes the trimmed text back
                // into the control.
                return new InputValidator<Control>("Das Feld darf nicht leer sein.", control =>
                {
                    control.Text = control.Text.Trim();

                    return !String.IsNullOrEmpty(control.Text);
                });
            }
        }
    }

    public class InputValidator<T> where T : Control
    {
        public InputValidator(String error, Predicate<T> validate)
        {
            Error = error;
            Validate = validate;
        }

        public String Error { get; private set; }
        public Predicate<T> Validate { get; private set; }
    }
}
