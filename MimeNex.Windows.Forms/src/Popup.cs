/*
 * Shows a borderless form with no taskbar entry, owned by the form of a linked control and
 * normally shown without taking activation. ShowLink moves the owner subscriptions to that
 * control's form, records the control and shows the window under that form. While linked, the
 * popup hides when the owner deactivates and reappears when the owner is activated again.
 * SetVisibleCore and OnVisibleChanged together stop a popup that was asked to hide from being made
 * visible by another route. Subclasses tune activation, owner linking and the drop shadow through
 * the virtual flags.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

namespace MimeNex.Windows.Forms
{
    public class Popup : WindowBase
    {
        /// <summary>
        /// The constructor fixes this value, so it is hidden from the property grid and not
        /// serialized by the designer; the same holds for StartPosition and ShowInTaskbar.
        /// </summary>
        [BrowsableAttribute(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new FormBorderStyle FormBorderStyle
        {
            get { return base.FormBorderStyle; }
            set { base.FormBorderStyle = value; }
        }

        [BrowsableAttribute(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new FormStartPosition StartPosition
        {
            get { return base.StartPosition; }
            set { base.StartPosition = value; }
        }

        [BrowsableAttribute(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new bool ShowInTaskbar
        {
            get { return base.ShowInTaskbar; }
            set { base.ShowInTaskbar = value; }
        }

        private Control linkedControl;

        public Control LinkedControl
        {
            get { return linkedControl; }
            // LinkedControlChanged is raised only when the reference actually changes, so linking
            // the same control again does not raise it.
            private set
            {
                if (value != linkedControl)
                {
                    linkedControl = value;
                    OnLinkedControlChanged(EventArgs.Empty);
                }
            }
        }

        protected override bool ShowWithoutActivation { get { return PreventActivation; } }
        /// <summary>
        /// Both AttachLinkedOwner and DetachLinkedOwner read this flag, so an override must return
        /// the same value for the popup's whole lifetime or the handlers stay attached.
        /// </summary>
        protected virtual bool LinkWithOwnerActivation { get { return true; } }
        protected virtual bool PreventActivation { get { return true; } }
        protected virtual bool ShowDropShadow { get { return true; } }

        private bool showOnOwnerActivation;
        private bool stayHidden;

        public Popup()
        {
            linkedControl = null;
            showOnOwnerActivation = false;
            stayHidden = false;
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            ShowInTaskbar = false;
        }

        /// <summary>
        /// Window styles are read when the handle is created, so from then on the virtual flags act
        /// as constants.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                var baseParams = base.CreateParams;
                const int CS_DROPSHADOW = 0x20000;
                const int WS_EX_NOACTIVATE = 0x08000000;
                if (ShowDropShadow)
                {
                    baseParams.ClassStyle |= CS_DROPSHADOW;
                }
                else baseParams.ClassStyle &= ~CS_DROPSHADOW;
                if (PreventActivation)
                    baseParams.ExStyle |= WS_EX_NOACTIVATE; // prevent stealing focus when showing without activation
                return baseParams;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Removes the activation handlers from the owner before the popup is disposed.
            if (disposing && Owner != null)
                DetachLinkedOwner(Owner);
            base.Dispose(disposing);
        }

        /// <summary>
        /// The control must not be null. Owner still refers to the previous form at this point,
        /// because Show(newForm) below sets the new one; the comparison decides whether the
        /// subscriptions move. If the control has no form, Show(null) shows the popup without an
        /// owner.
        /// </summary>
        public void ShowLink(Control control)
        {
            var oldForm = Owner;
            var newForm = control.FindForm();
            if (newForm != oldForm)
            {
                if (oldForm != null) 
                    DetachLinkedOwner(oldForm);
                if (newForm != null) 
                    AttachLinkedOwner(newForm);
            }
            LinkedControl = control;
            // Hiding first makes the following Show start from the hidden state under the new
            // owner.
            if (Visible)
                Hide();
            Show(newForm);
        }

        protected virtual void AttachLinkedOwner(Form form)
        {
            if (LinkWithOwnerActivation)
            {
                form.Activated += Owner_Activated;
                form.Deactivate += Owner_Deactivate;
            }
        }

        protected virtual void DetachLinkedOwner(Form form)
        {
            if (LinkWithOwnerActivation)
            {
                form.Activated -= Owner_Activated;
                form.Deactivate -= Owner_Deactivate;
            }
        }

        protected override void SetVisibleCore(bool value)
        {
            // Records the last explicit request; OnVisibleChanged uses it to undo a show that did
            // not come through this method.
            stayHidden = !value;
            base.SetVisibleCore(value);
        }

        protected virtual void OnLinkedControlChanged(EventArgs e)
        {
            var eh = LinkedControlChanged;
            if (eh != null)
                eh(this, e);
        }

        public event EventHandler LinkedControlChanged;

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            // If the popup is activated anyway, activation is handed back to the owner.
            if (!IsDesignTime && PreventActivation && Owner != null)
                Owner.Activate();
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (Visible)
            {
                // Becoming visible cancels any pending reshow from Owner_Activated.
                showOnOwnerActivation = false;
                if (stayHidden)
                    Hide();
            }
        }

        protected virtual void OnMouseForwarding(CancelEventArgs e)
        {
            var eh = MouseForwarding;
            if (eh != null)
                eh(this, e);
        }

        public event EventHandler<CancelEventArgs> MouseForwarding;

        private void Owner_Activated(object sender, EventArgs e)
        {
            if (showOnOwnerActivation)
                Show();
        }

        /// <summary>
        /// Hide goes through SetVisibleCore(false), which sets stayHidden; the later Show in
        /// Owner_Activated clears it again.
        /// </summary>
        private void Owner_Deactivate(object sender, EventArgs e)
        {
            if (Visible)
            {
                Hide();
                showOnOwnerActivation = true;
            }
        }

        protected override void WndProc(ref Message m)
        {
            const int WM_MOUSEACTIVATE = 0x21;
            const int MA_NOACTIVATE = 3;
            const int MA_NOACTIVATEANDEAT = 4;
            if (!IsDesignTime && PreventActivation && m.Msg == WM_MOUSEACTIVATE)
            {
                // Cancel starts as true, so the click is discarded unless a MouseForwarding
                // handler clears it. Clearing it lets the click reach the popup. In both cases the
                // popup stays inactive.
                CancelEventArgs ce = new CancelEventArgs(true);
                OnMouseForwarding(ce);
                m.Result = (IntPtr)(ce.Cancel ? MA_NOACTIVATEANDEAT : MA_NOACTIVATE);
                return;
            }
            base.WndProc(ref m);
        }
    }
}
