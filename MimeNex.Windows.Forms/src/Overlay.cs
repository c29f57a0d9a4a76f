/*
 * Lays a borderless, shadowless popup over a linked control's on-screen bounds. Position and size
 * are recomputed when the linked control changes, when the popup is shown, and when the owner form
 * moves or resizes. While the popup is hidden, these updates are skipped.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Security.Permissions;
using MimeNex.Windows.Drawing;

namespace MimeNex.Windows.Forms
{
    public class Overlay : Popup
    {
        public Overlay()
        {
        }

        protected override bool ShowDropShadow { get { return false; } }

        protected override void AttachLinkedOwner(Form form)
        {
            base.AttachLinkedOwner(form);
            form.Move += Owner_Move;
            form.Resize += Owner_Resize;
        }

        protected override void DetachLinkedOwner(Form form)
        {
            base.DetachLinkedOwner(form);
            form.Move -= Owner_Move;
            form.Resize -= Owner_Resize;
        }

        protected override void OnLinkedControlChanged(EventArgs e)
        {
            base.OnLinkedControlChanged(e);
            UpdateLocation();
            UpdateSize();
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (Visible)
            {
                UpdateLocation();
                UpdateSize();
            }
        }

        private void Owner_Move(object sender, EventArgs e)
        {
            UpdateLocation();
        }

        private void Owner_Resize(object sender, EventArgs e)
        {
            UpdateSize();
        }

        private void UpdateLocation()
        {
            // A child's Location is relative to its parent's client area, so the parent converts
            // it to screen coordinates; a top-level control maps its own client origin instead.
            // Example: a child at (10,20) whose parent's client origin is at screen (100,200)
            // gives (110,220).
            if (Visible && LinkedControl != null)
                Location = (LinkedControl.Parent != null) ? LinkedControl.Parent.PointToScreen(LinkedControl.Location) : LinkedControl.PointToScreen(Point.Empty);
            
        }

        private void UpdateSize()
        {
            // A top-level control contributes its client size, so the overlay covers only the area
            // inside its frame.
            if (Visible && LinkedControl != null)
                Size = (LinkedControl.Parent != null) ? LinkedControl.Size : LinkedControl.ClientSize;
        }
    }
}
