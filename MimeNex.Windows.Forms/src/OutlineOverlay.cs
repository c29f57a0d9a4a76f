using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace MimeNex.Windows.Forms
{
    /// <summary>
    /// Overlay that draws coloured frames around registered controls. Magenta is the transparency
    /// key, so only the frames show and anything painted magenta becomes see-through.
    /// </summary>
    public class OutlineOverlay : Overlay
    {
        private Dictionary<Control, Color> outlines;

        public OutlineOverlay()
            : base()
        {
            outlines = new Dictionary<Control, Color>();

            BackColor = Color.Magenta;
            TransparencyKey = BackColor;
        }

        public void SetOutline(Control control, Color color)
        {
            if (control == null)
                throw new ArgumentNullException("control");

            // Color.Empty removes the control's outline; any other colour adds or replaces it.
            if (color != Color.Empty)
                outlines[control] = color;
            else
                outlines.Remove(control);

            // Mono ignores the transparency key, and the overlay would cover the whole form and
            // take its input, so there the frames are drawn by the controls' parents instead.
            if (DrawOnParents)
            {
                control.Parent.Paint -= Parent_Paint;
                if (outlines.Keys.Any(x => x.Parent == control.Parent))
                    control.Parent.Paint += Parent_Paint;
                control.Parent.Invalidate();
                return;
            }

            // The overlay hides when the last outline goes and is shown, linked to the control's
            // form, when the first one is added; a control not yet on a form waits for a later
            // outline.
            if (Visible)
            {
                if (outlines.Count == 0)
                    Hide();
                else
                    Invalidate();
            }
            else if (outlines.Count != 0)
            {
                var form = control.FindForm();
                if (form != null)
                    ShowLink(form);
            }
        }

        private static readonly bool DrawOnParents = Type.GetType("Mono.Runtime") != null;

        private void Parent_Paint(object sender, PaintEventArgs e)
        {
            foreach (var entry in outlines.Where(x => x.Key.Parent == sender))
            {
                using (Pen pen = new Pen(entry.Value, 2))
                    e.Graphics.DrawRectangle(pen, Rectangle.Inflate(entry.Key.Bounds, 2, 2));
            }
        }

        protected override void OnMouseForwarding(CancelEventArgs e)
        {
            base.OnMouseForwarding(e);

            // Always let mouse input pass through to the controls beneath.
            e.Cancel = false;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            foreach (var entry in outlines)
            {
                Control control = entry.Key;
                Color color = entry.Value;

                // Control.Location is relative to its parent, so it goes through screen
                // coordinates into overlay coordinates. The control must still have a Parent.
                Point outlineLocation = PointToClient(control.Parent.PointToScreen(control.Location));
                Rectangle rectangle = new Rectangle(outlineLocation, control.Size);



                using (Pen pen = new Pen(color, 2))
                {
                    // Inflating by 2 puts the 2-pixel frame just outside the control's bounds
                    // instead of over its edge.
                    rectangle.Inflate(2, 2);
                    e.Graphics.DrawRectangle(pen, rectangle);
                }
            }
        }
    }
}
