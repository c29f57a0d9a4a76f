/*
 * Paints a radio button itself through the visual-style radio button renderer, instead of leaving
 * the drawing to the base class. Enabled, Checked, hover and mouse-press changes all feed
 * UpdateVisualState, which reduces them to one RadioButtonState. The VisualState setter repaints
 * only when that state really changes. OnPaint sets the renderer up lazily, then draws either
 * through the animation object or straight through Draw. Draw paints the background and glyph,
 * then the image, text and focus rectangle inside the space left after the glyph and Padding. A
 * free Value object rides along, and the designer persists it only when it is a non-empty string.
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
    public class ExRadioButton : RadioButton
    {
        /// <summary>
        /// Current drawing state; it starts as UncheckedNormal and changes only through the
        /// VisualState setter.
        /// </summary>
        RadioButtonState visualState = RadioButtonState.UncheckedNormal;
        /// <summary>
        /// Hover and press flags set by the mouse handlers; they are read only by
        /// UpdateVisualState.
        /// </summary>
        bool mouseOver = false;
        bool mousePressed = false;

        /// <summary>
        /// Stays null while visual styles are off, so InitializeVisualStyle tries again at every
        /// paint until they are on.
        /// </summary>
        VisualStyleRenderer renderer;
        /// <summary>
        /// Null when visual styles are off or BufferedAnimation is unsupported; OnPaint then calls
        /// Draw directly.
        /// </summary>
        VisualStyleAnimation<RadioButtonState> animation;

        public ExRadioButton()
            : base()
        {
            InitializeVisualStyle();
            Value = null;
        }

        private void InitializeVisualStyle()
        {

            if (renderer == null && Application.RenderWithVisualStyles)
            {
                renderer = new VisualStyleRenderer(VisualStyleElement.Button.RadioButton.UncheckedNormal);

                if (BufferedAnimation.IsSupported)
                {
                    // The animation gets Draw as its paint callback and the current state as its
                    // starting frame; on this path the control's own double buffering is switched
                    // off.
                    animation = new VisualStyleAnimation<RadioButtonState>(this, renderer, visualState, Draw);
                    DoubleBuffered = false;
                }
                else
                {
                    animation = null;
                    DoubleBuffered = true;
                }
            }

        }

        /// <summary>
        /// The setter skips equal values, so a stream of mouse moves that keeps the same state
        /// causes no repaints.
        /// </summary>
        protected RadioButtonState VisualState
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

        /// <summary>
        /// Passes straight through to the base but is hidden from the property grid and never
        /// written by the designer.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new FlatStyle FlatStyle
        {
            get { return base.FlatStyle; }
            set { base.FlatStyle = value; }
        }

        /// <summary>
        /// Any object; StringConverter lets it be typed as a string in the designer, and
        /// ShouldSerializeValue decides whether it is persisted.
        /// </summary>
        [TypeConverter(typeof(StringConverter))]
        [Category("Data")]
        public Object Value { get; set; }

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

        /// <summary>
        /// The animation is disposed only on an explicit Dispose, not from a finalizer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && animation != null)
                animation.Dispose();

            base.Dispose(disposing);
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            UpdateVisualState();
        }

        protected override void OnCheckedChanged(EventArgs e)
        {
            base.OnCheckedChanged(e);
            UpdateVisualState();
        }

        protected override void OnMouseMove(MouseEventArgs mevent)
        {
            base.OnMouseMove(mevent);
            // Recomputed from the position rather than set to true, because while a button is held
            // the control can get moves from outside its client area.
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
        /// Priority: disabled wins, then pressed-while-hovered, then hovered, else normal. A press
        /// dragged off the control shows Normal, not Pressed, because mouseOver is false.
        /// </summary>
        private void UpdateVisualState()
        {
            if (!Enabled)
                VisualState = Checked ? RadioButtonState.CheckedDisabled : RadioButtonState.UncheckedDisabled;
            else if (mouseOver)
            {
                if (mousePressed)
                    VisualState = Checked ? RadioButtonState.CheckedPressed : RadioButtonState.UncheckedPressed;
                else
                    VisualState = Checked ? RadioButtonState.CheckedHot : RadioButtonState.UncheckedHot;
            }
            else
                VisualState = Checked ? RadioButtonState.CheckedNormal : RadioButtonState.UncheckedNormal;
        }

        protected override void OnPaint(PaintEventArgs pevent)
        {
            // Runs at every paint so a renderer is created once visual styles become available.
            InitializeVisualStyle();

            if (animation != null)
                animation.DrawFrame(pevent.Graphics, VisualState);
            else
                Draw(pevent.Graphics, VisualState);

            // base.OnPaint is not called, so Paint handlers are raised here after the custom
            // drawing.
            RaisePaintEvent(this, pevent);
        }

        private void Draw(Graphics graphics, RadioButtonState state)
        {
            // Transparent parts of the glyph need the parent's background behind them; otherwise a
            // plain clear with BackColor is enough.
            if (RadioButtonRenderer.IsBackgroundPartiallyTransparent(state))
                RadioButtonRenderer.DrawParentBackground(graphics, ClientRectangle, this);
            else
                graphics.Clear(BackColor);

            // CheckButton zeichen
            Rectangle checkButtonArea = new Rectangle(Point.Empty, RadioButtonRenderer.GetGlyphSize(graphics, state));
            // The glyph-sized rectangle is aligned inside the client area by CheckAlign, and only
            // its location is used.
            RadioButtonRenderer.DrawRadioButton(graphics, CheckAlign.AlignRectangle(checkButtonArea, ClientRectangle).Location, state);

            /* Text zeichnen 
             * http://referencesource.microsoft.com/#System.Windows.Forms/winforms/Managed/System/WinForms/ButtonBaseAdapter.cs,1546
             * http://referencesource.microsoft.com/#System.Windows.Forms/winforms/Managed/System/WinForms/RadioButton.cs,621
             */

            Color foreColor = Application.RenderWithVisualStyles ? ForeColor : SystemColors.ControlText;
            Rectangle textArea = ClientRectangle;

            // Takes the glyph's space off the text area. Example with a 13×13 glyph in a 100×20
            // client: left alignment gives X 13, width 87; right gives width 87; TopCenter gives Y
            // 13, height 7. Any other alignment takes the 13 off the bottom.
            if (CheckAlign.IsLeft())
            {
                textArea.X += checkButtonArea.Width;
                textArea.Width -= checkButtonArea.Width;
            }
            else if (CheckAlign.IsRight())
            {
                textArea.Width -= checkButtonArea.Width;
            }
            else if (CheckAlign == System.Drawing.ContentAlignment.TopCenter)
            {
                textArea.Y += checkButtonArea.Height;
                textArea.Height -= checkButtonArea.Height;
            }
            else
            {
                textArea.Height -= checkButtonArea.Height;
            }

            
            // Padding is removed after the glyph, so it separates the text from the glyph, not
            // from the control edge.
            textArea.X += Padding.Left;
            textArea.Y += Padding.Top;
            textArea.Width -= Padding.Horizontal;
            textArea.Height -= Padding.Vertical;

            // Clipping keeps the image and text out of the glyph's area.
            graphics.SetClip(textArea);

            if (Image != null)
            {
                Rectangle sourceBounds = new Rectangle(Point.Empty, Image.Size);
                // The image is placed by ImageAlign at its own size, and anything outside textArea
                // is clipped.
                Rectangle destinationBounds = ImageAlign.AlignRectangle(sourceBounds, textArea);
                
                graphics.DrawImageUnscaled(Image, destinationBounds);
            }

            TextFormatFlags flags = TextAlign.ToTextFormatFlags();

            TextRenderer.DrawText(graphics, Text, Font, textArea, foreColor, flags);

            // The focus rectangle surrounds the measured text, not the whole text area, and is
            // pulled in 2 pixels on each side.
            if (Focused && ShowFocusCues)
            {
                Size size = TextRenderer.MeasureText(graphics, Text, Font, textArea.Size, flags);
                Rectangle rectangle = TextAlign.AlignRectangle(new Rectangle(Point.Empty, size), textArea);
                rectangle.Inflate(-2, 0);
                ControlPaint.DrawFocusRectangle(graphics, rectangle);
            }
        }

        /// <summary>
        /// Only a non-empty string is persisted; null, "" and any non-string object are left out of
        /// the designer code.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        private bool ShouldSerializeValue()
        {
            String value = this.Value as String;
            return value != null && value.Length != 0;
        }

        /// <summary>
        /// The designer's Reset puts Value back to null, the constructor's default.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        private void ResetValue()
        {
            Value = null;
        }
    }
}
