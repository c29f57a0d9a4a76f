/*
 * Gives controls info and error tooltips plus validation rules. Each registered control gets a
 * Reference holding its texts and rules. GetReference creates that Reference on first use and
 * hooks the control's focus and mouse events. Entering a control with any text shows the shared
 * TooltipPopup after a short delay, and leaving hides it. SetError also draws or removes an
 * outline on the shared OutlineOverlay. Rules run from the control's Validating event, or for
 * every control through Validate, and HasError then reports whether any error text remains.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;


namespace MimeNex.Windows.Forms
{
    public class InputHelper : Component
    {
        /// <summary>
        /// Pause between entering a control and showing its popup; leaving earlier cancels it.
        /// </summary>
        const Int32 TooltipDelayInMilliSeconds = 300;

        private TooltipPopup tooltipPopup;
        private DelayTimer tooltipTimer;
        private OutlineOverlay outlineOverlay;
        /// <summary>
        /// One entry per control that was ever given text or a rule, or that was entered; entries
        /// are removed only in Dispose.
        /// </summary>
        private Dictionary<Control, Reference> references;

        public InputHelper()
            : base()
        {
            tooltipPopup = new TooltipPopup();
            tooltipTimer = new DelayTimer();
            outlineOverlay = new OutlineOverlay();
            references = new Dictionary<Control, Reference>();
        }

        /// <summary>
        /// Joining the container lets the form dispose this component, and with it unhook every
        /// control.
        /// </summary>
        public InputHelper(IContainer container) : this()
        {
            container.Add(this);
        }

        /// <summary>
        /// Any non-null ErrorText counts, including an empty string.
        /// </summary>
        public Boolean HasError
        {
            get
            {
                foreach (Reference reference in references.Values)
                    if (reference.ErrorText != null)
                        return true;

                return false;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Handlers are removed before the map is cleared, while the keys are still known.
                foreach (Control control in references.Keys)
                    DetachEvents(control);

                references.Clear();

                outlineOverlay.Dispose();
                tooltipTimer.Dispose();
                tooltipPopup.Dispose();
            }

            base.Dispose(disposing);
        }

        public void SetInfo(Control control, String text)
        {
            if (control == null)
                throw new ArgumentNullException("control");

            // Passing null clears the info text.
            GetReference(control).InfoText = text;
        }

        public void SetError(Control control, String text)
        {
            if (control == null)
                throw new ArgumentNullException("control");

            GetReference(control).ErrorText = text;

            // Null text removes the outline (Color.Empty); any other text, even "", draws the
            // error-colored outline.
            outlineOverlay.SetOutline(control, text != null ? Color.FromArgb(209, 0, 0) : Color.Empty);
        }

        public void AddValidation<T>(T control, InputValidator<T> validator) where T : Control
        {
            AddValidation(control, validator.Error, validator.Validate);
        }

        public void AddValidation<T>(T control, String error, Predicate<T> validate) where T : Control
        {
            if (control == null)
                throw new ArgumentNullException("control");
            
            Reference reference = GetReference(control);

            // Validating is hooked only when the first rule is added, so each control gets one
            // handler no matter how many rules it has.
            if (reference.Validations == null)
            {
                reference.Validations = new List<Action<CancelEventArgs>>();
                control.Validating += Control_Validating;
            }

            // Each rule captures its control and message: on failure it cancels and sets the
            // message; on success it clears the control's error, including one set earlier by
            // SetError.
            reference.Validations.Add(e =>
            {
                if (!validate(control))
                {
                    e.Cancel = true;
                    SetError(control, error);
                }
                else SetError(control, null);
            });
        }

        /// <summary>
        /// Each control gets a fresh CancelEventArgs, so one failing control does not stop the
        /// others from being checked; read HasError afterwards for the result.
        /// </summary>
        public void Validate()
        {
            foreach (Reference reference in references.Values)
                Validate(reference, new CancelEventArgs());
        }

        private void Validate(Reference reference, CancelEventArgs e)
        {
            if (reference.Validations != null)
            {
                foreach (Action<CancelEventArgs> validation in reference.Validations)
                {
                    // Stops at the first failing rule, so its message stays. Example: rule A
                    // passes and clears the error, rule B fails and sets its message, and rule C
                    // never runs.
                    if (e.Cancel) return;

                    validation(e);
                }
            }
        }

        private Reference GetReference(Control control)
        {
            Reference reference;

            // Focus and mouse events share the same handlers, so keyboard focus and hovering both
            // open the popup.
            if (!references.TryGetValue(control, out reference))
            {
                reference = new Reference();
                references.Add(control, reference);

                control.Enter += Control_Enter;
                control.Leave += Control_Leave;
                control.MouseEnter += Control_Enter;
                control.MouseLeave += Control_Leave;
            }

            return reference;
        }

        private void DetachEvents(Control control)
        {
            control.Enter -= Control_Enter;
            control.Leave -= Control_Leave;
            control.MouseEnter -= Control_Enter;
            control.MouseLeave -= Control_Leave;
            control.Validating -= Control_Validating;
        }

        private void Control_Enter(object sender, EventArgs e)
        {
            Control control = (Control)sender;

            // Re-entering the control whose popup is already showing does nothing, so the timer is
            // not restarted.
            if (!tooltipPopup.Visible || control != tooltipPopup.LinkedControl)
            {
                Reference reference = GetReference(control);

                // A control with neither text shows no popup.
                if (reference.ErrorText != null || reference.InfoText != null)
                {
                    tooltipPopup.ErrorText = reference.ErrorText;
                    tooltipPopup.InfoText = reference.InfoText;

                    // The texts are copied now, and the popup appears only if no Leave stops the
                    // timer within the delay.
                    tooltipTimer.Start(TooltipDelayInMilliSeconds, () =>
                    {
                        tooltipPopup.ShowLink(control);
                    });
                }
            }
        }

        /// <summary>
        /// Either a focus leave or a mouse leave hides the popup, even if the other still applies.
        /// </summary>
        private void Control_Leave(object sender, EventArgs e)
        {
            tooltipTimer.Stop();
            tooltipPopup.Hide();
        }

        private void Control_Validating(object sender, CancelEventArgs e)
        {
            Control control = (Control)sender;
            Reference reference = GetReference(control);

            // A failing rule sets e.Cancel, which in WinForms keeps focus on the control.
            Validate(reference, e);
        }

        /// <summary>
        /// Per-control state; Validations stays null until the first AddValidation.
        /// </summary>
        private class Reference
        {
            public string ErrorText, InfoText;
            public List<Action<CancelEventArgs>> Validations;
        }
    }
}
