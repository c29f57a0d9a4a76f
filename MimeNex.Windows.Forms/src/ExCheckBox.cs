/*
 * Paints a check box itself with the visual-style check box renderer and carries an extra Value
 * object. Check-state, enabled and mouse events call UpdateVisualState, which maps CheckState plus
 * the enabled, hover and press flags to one CheckBoxState. The VisualState setter invalidates
 * whenever that state changes. OnPaint sets up the renderer lazily and, where buffered animation
 * is supported, routes the state through VisualStyleAnimation, which calls back into Draw;
 * otherwise it calls Draw directly.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Windows.Forms.VisualStyles;
using MimeNex.Windows.Drawing;

namespace MimeNex.Windows.Forms
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2240:ImplementISerializableCorrectly")]
    public class ExCheckBox : CheckBox
    {
        private CheckBoxState visualState = CheckBoxState.UncheckedNormal;
        private bool mouseOver = false;
        private bool mousePressed = false;
        private VisualStyleRenderer renderer;
        /// <summary>
        /// Null when buffered animation is unsupported or visual styles were off at setup; OnPaint
        /// and Dispose both check for that.
        /// </summary>
        private VisualStyleAnimation<CheckBoxState> animation;

        public ExCheckBox()
        {
            InitializeVisualStyle();

            // Starts with no value, the same state ResetValue gives, so the designer treats a
            // fresh control as default.
            Value = null;
        }

        /// <summary>
        /// Builds the renderer once while visual styles are on; on later paints the null check
        /// skips it, and while styles are off it is retried on each paint.
        /// </summary>
        private void InitializeVisualStyle()
        {
            if (renderer is null && Application.RenderWithVisualStyles)
            {
                renderer = new VisualStyleRenderer(VisualStyleElement.Button.CheckBox.UncheckedNormal);

                if (BufferedAnimation.IsSupported)
                {
                    animation = new VisualStyleAnimation<CheckBoxState>(this, renderer, visualState, Draw);
                    DoubleBuffered = false;
                }
                else
                {
                    animation = null;
                    DoubleBuffered = true;
                }
            }
        }

        protected CheckBoxState VisualState
        {
            get { return visualState; }
            set
            {
                if (value != visualState)
                {
                    visualState = value;
                    Invalidate();
                }
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new FlatStyle FlatStyle
        {
            get { return base.FlatStyle; }
            set { base.FlatStyle = value; }
        }

        /// <summary>
        /// Edited as text in the property grid through StringConverter, though code may assign any
        /// object.
        /// </summary>
        [TypeConverter(typeof(StringConverter))]
        [Category("Data")]
        public object Value { get; set; }

        public override Cursor Cursor
        {
            get { return base.Cursor; }
            set { base.Cursor = VisualFix.GetCursor(value); }
        }

        public override Font Font
        {
            get { return base.Font; }
            set { base.Font = VisualFix.GetFont(value); }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && animation != null)
            {
                animation.Dispose();
            }
            base.Dispose(disposing);
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            UpdateVisualState();
        }

        /// <summary>
        /// Covers changes into or out of Indeterminate, which can leave Checked unchanged.
        /// </summary>
        protected override void OnCheckStateChanged(EventArgs e)
        {
            base.OnCheckStateChanged(e);
            UpdateVisualState();
        }

        /// <summary>
        /// Mono raises only CheckedChanged when Checked is set, so the glyph is updated here too.
        /// </summary>
        protected override void OnCheckedChanged(EventArgs e)
        {
            base.OnCheckedChanged(e);
            UpdateVisualState();
        }

        protected override void OnMouseMove(MouseEventArgs mevent)
        {
            base.OnMouseMove(mevent);
            mouseOver = ClientRectangle.Contains(mevent.Location);
            UpdateVisualState();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            mouseOver = false;
            UpdateVisualState();
        }

        protected override void OnMouseDown(MouseEventArgs mevent)
        {
            base.OnMouseDown(mevent);
            mousePressed = true;
            UpdateVisualState();
        }

        protected override void OnMouseUp(MouseEventArgs mevent)
        {
            base.OnMouseUp(mevent);
            mousePressed = false;
            UpdateVisualState();
        }

        /// <summary>
        /// Within each CheckState the order is disabled, then hover (pressed if the mouse is down),
        /// then normal. Unlike ExButton, focus plays no part here. Example: Indeterminate, enabled,
        /// hovered and with the button down gives MixedPressed.
        /// </summary>
        private void UpdateVisualState()
        {
            switch (CheckState)
            {
                case CheckState.Unchecked:
                    if (!Enabled)
                        VisualState = CheckBoxState.UncheckedDisabled;
                    else if (mouseOver)
                        VisualState = mousePressed ? CheckBoxState.UncheckedPressed : CheckBoxState.UncheckedHot;
                    else
                        VisualState = CheckBoxState.UncheckedNormal;
                    break;

                case CheckState.Indeterminate:
                    if (!Enabled)
                        VisualState = CheckBoxState.MixedDisabled;
                    else if (mouseOver)
                        VisualState = mousePressed ? CheckBoxState.MixedPressed : CheckBoxState.MixedHot;
                    else
                        VisualState = CheckBoxState.MixedNormal;
                    break;

                case CheckState.Checked:
                    if (!Enabled)
                        VisualState = CheckBoxState.CheckedDisabled;
                    else if (mouseOver)
                        VisualState = mousePressed ? CheckBoxState.CheckedPressed : CheckBoxState.CheckedHot;
                    else
                        VisualState = CheckBoxState.CheckedNormal;
                    break;
            }
        }

        protected override void OnPaint(PaintEventArgs pevent)
        {
            InitializeVisualStyle();
            if (animation != null)
                animation.DrawFrame(pevent.Graphics, VisualState);
            else
                Draw(pevent.Graphics, VisualState);
            RaisePaintEvent(this, pevent);
        }

        /// <summary>
        /// Also the animation's frame callback, so each call paints background, glyph, image, text
        /// and focus cue.
        /// </summary>
        private void Draw(Graphics graphics, CheckBoxState state)
        {
            if (CheckBoxRenderer.IsBackgroundPartiallyTransparent(state))
                CheckBoxRenderer.DrawParentBackground(graphics, ClientRectangle, this);
            else
                graphics.Clear(BackColor);

            // The glyph takes the renderer's size for the current state and is placed within the
            // whole client area by CheckAlign.
            Rectangle glyphBounds = new Rectangle(Point.Empty, CheckBoxRenderer.GetGlyphSize(graphics, state));
            CheckBoxRenderer.DrawCheckBox(
                graphics,
                CheckAlign.AlignRectangle(glyphBounds, ClientRectangle).Location,
                state);

            Color foreColor = Application.RenderWithVisualStyles ? ForeColor : SystemColors.ControlText;
            Rectangle textRectangle = ClientRectangle;
            // Example: a 13×13 glyph in a 100×20 client area with a left alignment leaves the text
            // at X 13 with width 87; Padding of 3 on all sides then gives (16,3,81,14). Any
            // alignment that is not left, right or TopCenter is handled as bottom.
            if (CheckAlign.IsLeft())
            {
                textRectangle.X += glyphBounds.Width;
                textRectangle.Width -= glyphBounds.Width;
            }
            else if (CheckAlign.IsRight())
            {
                textRectangle.Width -= glyphBounds.Width;
            }
            else if (CheckAlign == System.Drawing.ContentAlignment.TopCenter)
            {
                textRectangle.Y += glyphBounds.Height;
                textRectangle.Height -= glyphBounds.Height;
            }
            else
            {
                textRectangle.Height -= glyphBounds.Height;
            }
            textRectangle.X += Padding.Left;
            textRectangle.Y += Padding.Top;
            textRectangle.Width -= Padding.Horizontal;
            textRectangle.Height -= Padding.Vertical;

            // The clip keeps the text and image from spilling onto the glyph.
            graphics.SetClip(textRectangle);
            if (Image != null)
            {
                Rectangle imageBounds = new Rectangle(Point.Empty, Image.Size);
                graphics.DrawImageUnscaled(Image, ImageAlign.AlignRectangle(imageBounds, textRectangle));
            }
            TextFormatFlags flags = TextAlign.ToTextFormatFlags();
            TextRenderer.DrawText(graphics, Text, Font, textRectangle, foreColor, flags);

            // The focus box wraps the measured text, aligned the same way as the text and narrowed
            // by 2 pixels on each side, rather than the whole text area.
            if (Focused && ShowFocusCues)
            {
                Size textSize = TextRenderer.MeasureText(graphics, Text, Font, textRectangle.Size, flags);
                Rectangle focusRectangle = TextAlign.AlignRectangle(new Rectangle(Point.Empty, textSize), textRectangle);
                focusRectangle.Inflate(-2, 0);
                ControlPaint.DrawFocusRectangle(graphics, focusRectangle);
            }
        }

        /// <summary>
        /// Designer convention: Value goes into generated code only when it is a non-empty string;
        /// other objects and empty strings are not serialized.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        private bool ShouldSerializeValue()
        {
            return Value is string && ((string)Value).Length > 0;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        private void ResetValue()
        {
            Value = null;
        }
    }
}
