/*
 * Control that draws a single FontIcon glyph through FontIconRenderer, sized to the smaller of its
 * width and height. OnResize forces the width to match the height, so the control stays square.
 * With no icon in design mode, it draws a dashed border so the empty control can still be seen.
 * Text, Font and the background-image properties are hidden from the property grid and not
 * serialized, and OnPaint draws no text.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using MimeNex.Windows.Drawing;
using System.Windows.Forms.VisualStyles;


namespace MimeNex.Windows.Forms
{
    public class IconBox : Control
    {
        private FontIcon icon;

        public IconBox()
            : base()
        {
            icon = FontIcon.None;

            // UserPaint with optimized double buffering lets OnPaint draw the whole control, and
            // SupportsTransparentBackColor allows a transparent BackColor.
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.SupportsTransparentBackColor | ControlStyles.UserPaint, true);
        }

        /// <summary>
        /// Font, Text and the background-image properties just pass through to the base; they are
        /// only hidden from the designer.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override Font Font
        {
            get { return base.Font; }
            set { base.Font = value; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override String Text
        {
            get { return base.Text; }
            set { base.Text = value; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override Image BackgroundImage
        {
            get { return base.BackgroundImage; }
            set { base.BackgroundImage = value; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override ImageLayout BackgroundImageLayout
        {
            get { return base.BackgroundImageLayout; }
            set { base.BackgroundImageLayout = value; }
        }

        /// <summary>
        /// Invalidates only when the icon really changes.
        /// </summary>
        [Category("Appearance")]
        [DefaultValue(FontIcon.None)]
        public FontIcon Icon
        {
            get { return icon; }
            set
            {
                if (value != icon)
                {
                    icon = value;
                    Invalidate();
                }
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // An empty box has nothing to draw at design time, so a dashed outline marks its
            // bounds there.
            if (DesignMode && Icon == FontIcon.None)
            {
                DrawDesignBorder(e.Graphics);
            }

            // The icon is sized from the smaller side; after OnResize both sides are normally
            // equal.
            FontIconRenderer.Instance.DrawIcon(e.Graphics, Icon, Math.Min(Width, Height), ClientRectangle, ForeColor);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // Height decides the size, so a resize to 40×24 ends up 24×24.
            Width = Height;
        }

        private void DrawDesignBorder(Graphics graphics)
        {
            Rectangle rectangle = ClientRectangle;
            // DrawRectangle covers width+1 by height+1 pixels, so one is taken off to keep the
            // right and bottom edges visible.
            rectangle.Width -= 1;
            rectangle.Height -= 1;

            // A light dashed pen on a dark background and a dark one on a light background, split
            // at brightness 0.5.
            using (Pen pen = new Pen((BackColor.GetBrightness() < 0.5) ? ControlPaint.Light(BackColor) : ControlPaint.Dark(BackColor)))
            {
                pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
                graphics.DrawRectangle(pen, rectangle);
            }
        }
    }
}
