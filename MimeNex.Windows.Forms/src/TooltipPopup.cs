/*
 * Popup showing an error row and an info row, each with an icon, next to its linked control. The
 * rows with empty text collapse when it becomes visible, and then it is placed beside or below the
 * control. While linked to a form, it follows that form's moves and resizes. Its window shape
 * comes from ToolTipRenderer and is rebuilt at the next paint after a resize or window message
 * 794.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;


namespace MimeNex.Windows.Forms
{
    public partial class TooltipPopup : Popup
    {
        /// <summary>
        /// Set whenever the region must be rebuilt; OnPaint clears it, because the region needs the
        /// paint Graphics.
        /// </summary>
        bool updateRegionOnPaint;

        public TooltipPopup()
        {
            updateRegionOnPaint = true;

            InitializeComponent();

            errorIconBox.ForeColor = Color.FromArgb(209, 0, 0);
            infoIconBox.ForeColor = Color.FromArgb(0, 116, 199);

            // Empty texts collapse both rows until real text is assigned.
            ErrorText = "";
            InfoText = "";
        }

        public String ErrorText
        {
            get { return errorLabel.Text; }
            set { SetLabel(0, errorLabel, value); }
        }

        public String InfoText
        {
            get { return infoLabel.Text; }
            set { SetLabel(1, infoLabel, value); }
        }

        protected override void AttachLinkedOwner(Form form)
        {
            base.AttachLinkedOwner(form);

            // Following the owner keeps the popup next to its control when the form moves or
            // resizes.
            form.Move += Owner_Move;
            form.Resize += Owner_Resize;
        }

        protected override void DetachLinkedOwner(Form form)
        {
            base.DetachLinkedOwner(form);

            form.Move -= Owner_Move;
            form.Resize -= Owner_Resize;
        }

        protected override void OnMouseForwarding(CancelEventArgs e)
        {
            base.OnMouseForwarding(e);

            // Any mouse input the Popup base forwards closes the tooltip.
            Hide();
        }
        
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);

            if (Visible)
            {
                SuspendLayout();

                // A row with empty text switches to Absolute size, with the default RowStyle
                // height of 0, so it takes no space; a row with text sizes to its label.
                tableLayoutPanel.RowStyles[0].SizeType = String.IsNullOrEmpty(errorLabel.Text) ? SizeType.Absolute : SizeType.AutoSize;
                tableLayoutPanel.RowStyles[1].SizeType = String.IsNullOrEmpty(infoLabel.Text) ? SizeType.Absolute : SizeType.AutoSize;

                ResumeLayout();

                // Placed after layout so it uses the final size.
                UpdateLocation();
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            UpdateRegion();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (updateRegionOnPaint)
            {
                updateRegionOnPaint = false;
                // The region is built once per flag set, not on every paint.
                Region = ToolTipRenderer.GetRegion(e.Graphics, ClientRectangle);
            }
            

            ToolTipRenderer.DrawToolTip(e.Graphics, ClientRectangle);
        }

        private void SetLabel(int row, Label label, String text)
        {
            if (text != label.Text)
            {
                label.Text = text;
            }
        }

        private void Owner_Move(Object sender, EventArgs e)
        {
            UpdateLocation();
        }

        private void Owner_Resize(Object sender, EventArgs e)
        {
            UpdateLocation();
        }

        private void UpdateLocation()
        {
            if (Visible && LinkedControl != null)
            {
                // Uses screen coordinates of the control's top-left corner, or its client origin
                // when it has no parent.
                Point point = (LinkedControl.Parent != null) ? LinkedControl.Parent.PointToScreen(LinkedControl.Location) : LinkedControl.PointToScreen(Point.Empty);
                Size size = (LinkedControl.Parent != null) ? LinkedControl.Size : LinkedControl.ClientSize;
                // Tall controls and combo boxes get the popup to their right, others get it below,
                // with a 2-pixel gap. Example: a 120×23 text box at screen (300,200) gives
                // (300,225); a 20×60 control gives (322,200).
                bool vertical = size.Height > size.Width || LinkedControl is ComboBox;

                Location = point + (vertical ? new Size(size.Width + 2, 0) : new Size(0, size.Height + 2));
            }
        }

        private void UpdateRegion()
        {
            // The rebuild waits for OnPaint; a hidden popup rebuilds at its next paint.
            updateRegionOnPaint = true;

            if (Visible)
                Invalidate();
        }

        protected override void WndProc(ref Message m)
        {
            // Window message 794 also rebuilds the region before normal handling goes on.
            if (m.Msg == 794)
                UpdateRegion();

            base.WndProc(ref m);
        }
    }
}
