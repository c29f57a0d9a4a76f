/*
 * Paints a push button itself through the visual-style button renderer and can add a font icon
 * beside the text. Mouse, focus, enabled and default-button changes each call UpdateVisualState,
 * which picks one ExPushButtonState. The VisualState setter then re-arms the alternation timer and
 * invalidates. OnPaint sets up the renderer lazily and, where buffered animation is supported,
 * hands the state to VisualStyleAnimation, which calls back into Draw; otherwise it calls Draw
 * directly. While the button is focused or default, the timer keeps switching between Defaulted
 * and DefaultedAnimating at the animation's duration.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

using System.Windows.Forms.Design;

using MimeNex.Windows.Drawing;

namespace MimeNex.Windows.Forms
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2240:ImplementISerializableCorrectly")]
    public class ExButton : Button
    {
        /// <summary>
        /// The state OnPaint draws. It is changed only through VisualState, so timer and repaint
        /// stay in step with it.
        /// </summary>
        private ExPushButtonState visualState = ExPushButtonState.Normal;
        private bool mouseOver = false;
        private bool mousePressed = false;
        /// <summary>
        /// Created once by InitializeVisualStyle, and only while visual styles are on; Draw reads
        /// it for the content rectangle.
        /// </summary>
        private VisualStyleRenderer renderer;
        /// <summary>
        /// animation and alternationTimer are created together or both left null, which
        /// UpdateAlternationTimer relies on when it calls animation without a null check.
        /// </summary>
        private VisualStyleAnimation<ExPushButtonState> animation;
        private Timer alternationTimer;
        private MimeNex.Windows.Drawing.FontIcon icon = MimeNex.Windows.Drawing.FontIcon.None;
        /// <summary>
        /// Multiplies the font height to give the side of the icon's square in pixels.
        /// </summary>
        private double iconSizeFactor = 1;
        /// <summary>
        /// Color.Empty means the icon follows ForeColor; see IconColor and
        /// ShouldSerializeIconColor.
        /// </summary>
        private Color iconColor = Color.Empty;
        private System.Drawing.ContentAlignment iconAlign = System.Drawing.ContentAlignment.MiddleLeft;

        public ExButton()
        {
            InitializeVisualStyle();
        }

        /// <summary>
        /// Called from the constructor and again on every paint. The null check makes this a
        /// one-time setup once visual styles are available, and a retry on each paint while they
        /// are not.
        /// </summary>
        private void InitializeVisualStyle()
        {
            if (renderer is null && Application.RenderWithVisualStyles)
            {
                renderer = new VisualStyleRenderer(VisualStyleElement.Button.PushButton.Normal);

                if (BufferedAnimation.IsSupported)
                {
                    animation = new VisualStyleAnimation<ExPushButtonState>(
                        this, renderer, visualState, Draw);
                    animation.SetDurationReference(
                        ExPushButtonState.DefaultedAnimating,
                        ExPushButtonState.Defaulted,
                        ExPushButtonState.Defaulted,
                        ExPushButtonState.DefaultedAnimating);
                    alternationTimer = new Timer();
                    // Each tick goes to AlternateVisualState, which stops the timer; the state
                    // change it makes may start it again.
                    alternationTimer.Tick += delegate
                    {
                        AlternateVisualState();
                    };

                    // Double buffering is turned off only on the animated path; without animation
                    // the control buffers through the framework instead.
                    DoubleBuffered = false;
                }
                else
                {
                    animation = null;
                    alternationTimer = null;
                    DoubleBuffered = true;
                }
            }
        }

        public override System.Windows.Forms.Cursor Cursor 
        {
            get { return base.Cursor; } 
            // The value passes through VisualFix.GetCursor before it reaches the base; Font below
            // does the same with VisualFix.GetFont.
            set { base.Cursor = VisualFix.GetCursor(value); }
        }

        public override Font Font
        {
            get { return base.Font; } 
            set { base.Font = VisualFix.GetFont(value); }
        }

        /// <summary>
        /// 获取或设置文本标签上的字体图标
        /// </summary>
        [DefaultValue(MimeNex.Windows.Drawing.FontIcon.None)]
        [Category("Appearance")]
        public MimeNex.Windows.Drawing.FontIcon Icon
        {
            get { return this.icon; }
            set
            {
                if (value != icon)
                {
                    this.icon = value;
                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// 获取或设置字体图标大小因子（值）
        /// </summary>
        [DefaultValue(1d)]
        [Category("Appearance")]
        public double IconSizeFactor
        {
            get { return this.iconSizeFactor; }
            set
            {
                if (value != iconSizeFactor)
                {
                    this.iconSizeFactor = value;
                    this.Invalidate();
                }
            }
        }

        [Category("Appearance")]
        public Color IconColor
        {
            get 
            {
                // While unset, the icon color tracks ForeColor, so changing ForeColor recolors the
                // icon too.
                if (this.iconColor == Color.Empty)
                    return this.ForeColor;
                else 
                    return this.iconColor; 
            }
            set
            {
                if (this.iconColor != value)
                {
                    this.iconColor = value;
                    this.Invalidate();
                }
            }
        }

        [DefaultValue(System.Drawing.ContentAlignment.MiddleLeft)]
        [Category("Appearance")]
        public System.Drawing.ContentAlignment IconAlign
        {
            get { return iconAlign; }
            set
            {
                if (value != iconAlign)
                {
                    iconAlign = value;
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
        /// Setting an equal state does nothing, so repeated mouse moves neither restart the timer
        /// nor repaint.
        /// </summary>
        protected ExPushButtonState VisualState
        {
            get { return visualState; }
            set
            {
                if (value != visualState)
                {
                    visualState = value;
                    UpdateAlternationTimer();
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Both helpers exist only on the animated path, hence the null checks.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (animation != null)
                {
                    animation.Dispose();
                }
                if (alternationTimer != null)
                {
                    alternationTimer.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        public override void NotifyDefault(bool value)
        {
            base.NotifyDefault(value);
            UpdateVisualState();
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            UpdateVisualState();
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            UpdateVisualState();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            UpdateVisualState();
        }

        protected override void OnMouseMove(MouseEventArgs mevent)
        {
            base.OnMouseMove(mevent);
            // Taken from coordinates, so moves reported outside the client area while the mouse is
            // captured during a press drop the hot state.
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
        /// Priority order: Disabled wins, then hover (Pressed only when focused and the mouse is
        /// down), then focus or default status, then Normal. Example: a default button the mouse is
        /// not over gets Defaulted, which arms the alternation timer.
        /// </summary>
        private void UpdateVisualState()
        {
            if (!Enabled)
            {
                VisualState = ExPushButtonState.Disabled;
            }
            else if (mouseOver)
            {
                VisualState = (Focused && mousePressed) ? ExPushButtonState.Pressed : ExPushButtonState.Hot;
            }
            else if (Focused || IsDefault) 
            {
                VisualState = ExPushButtonState.Defaulted;
            }
            else
            {
                VisualState = ExPushButtonState.Normal;
            }
        }

        protected override void OnPaint(PaintEventArgs pevent)
        {
            // Retried here so that a control created while visual styles were off picks up the
            // renderer later.
            InitializeVisualStyle();
            if (animation != null)
                animation.DrawFrame(pevent.Graphics, VisualState);
            else 
                Draw(pevent.Graphics, VisualState);
            // base.OnPaint is not called, so Paint subscribers are raised here explicitly.
            RaisePaintEvent(this, pevent);
        }

        /// <summary>
        /// Also the animation's frame callback, so it must paint a complete frame for whatever
        /// state it is given. The state is cast straight to PushButtonState for the renderer calls.
        /// </summary>
        private void Draw(Graphics graphics, ExPushButtonState state)
        {
            //1）绘制背景
            if (ButtonRenderer.IsBackgroundPartiallyTransparent((PushButtonState)state))
                ButtonRenderer.DrawParentBackground(graphics, ClientRectangle, this);
            else
                graphics.Clear(BackColor);

            ButtonRenderer.DrawButton(
                graphics,
                ClientRectangle,
                Focused && ShowFocusCues,
                (PushButtonState)state);

            //2）得到文本颜色和矩形区域
            Color foreColor;
            Rectangle textRectangle;
            // Example without visual styles: a 75×23 client area shrinks by 3 to (3,3,69,17), by 1
            // more to (4,4,67,15), and with Padding of 2 on each side to (6,6,63,11).
            if (Application.RenderWithVisualStyles)
            {
                foreColor = ForeColor;
                textRectangle = renderer.GetBackgroundContentRectangle(graphics, ClientRectangle);
            }
            else
            {
                foreColor = SystemColors.ControlText;
                textRectangle = ClientRectangle;
                textRectangle.Inflate(-3, -3);
            }
            textRectangle.Inflate(-1, -1);
            textRectangle.X += Padding.Left;
            textRectangle.Y += Padding.Top;
            textRectangle.Width -= Padding.Horizontal;
            textRectangle.Height -= Padding.Vertical;
            // Clipping keeps the image, icon and text inside the padded content area.
            graphics.SetClip(textRectangle);

            //3）绘制图片
            if (Image != null)
            {
                Rectangle imageBounds = new Rectangle(Point.Empty, Image.Size);
                graphics.DrawImageUnscaled(Image, ImageAlign.AlignRectangle(imageBounds, textRectangle));
            }

            //4）绘制图标
            if (this.Icon != FontIcon.None)
            {
                // The size is truncated: a 16.0 pixel font height with factor 1.5 gives 24, drawn
                // as a 24×24 square placed inside the text area by IconAlign.
                int size = (int)(Font.GetHeight() * IconSizeFactor);
                Rectangle iconBounds = new Rectangle(0, 0, size, size);
                FontIconRenderer.Instance.DrawIcon(graphics, Icon,
                                                   size,
                                                   IconAlign.AlignRectangle(iconBounds, textRectangle),
                                                   IconColor);

                // The text area gives up the icon's width or height on the icon's side so the text
                // does not overlap it. Any alignment that is not left, right or TopCenter is
                // handled as bottom and only shortens the height.
                if (IconAlign.IsLeft())
                {
                    textRectangle.X += iconBounds.Width;
                    textRectangle.Width -= iconBounds.Width;
                }
                else if (IconAlign.IsRight())
                {
                    textRectangle.Width -= iconBounds.Width;
                }
                else if (IconAlign == System.Drawing.ContentAlignment.TopCenter)
                {
                    textRectangle.Y += iconBounds.Height;
                    textRectangle.Height -= iconBounds.Height;
                }
                else
                {
                    textRectangle.Height -= iconBounds.Height;
                }
            }

            //5）绘制文本
            TextRenderer.DrawText(
                graphics,
                Text,
                Font,
                textRectangle,
                foreColor,
                TextAlign.ToTextFormatFlags());
        }

        /// <summary>
        /// The timer is stopped first. If the state is still one of the two defaulted states, the
        /// flip goes through VisualState, whose setter calls UpdateAlternationTimer and re-arms the
        /// timer. If the state has moved on, the tick just leaves the timer stopped.
        /// </summary>
        private void AlternateVisualState()
        {
            alternationTimer.Enabled = false;

            if (VisualState == ExPushButtonState.Defaulted)
            {
                VisualState = ExPushButtonState.DefaultedAnimating;
            }
            else if (VisualState == ExPushButtonState.DefaultedAnimating)
            {
                VisualState = ExPushButtonState.Defaulted;
            }
        }

        /// <summary>
        /// Arms the timer with the animation duration between Defaulted and DefaultedAnimating; a
        /// duration of zero leaves it off. It never disables the timer itself, because leaving the
        /// defaulted states is handled by the next tick.
        /// </summary>
        private void UpdateAlternationTimer()
        {
            if (alternationTimer != null)
            {
                if (VisualState == ExPushButtonState.Defaulted || VisualState == ExPushButtonState.DefaultedAnimating)
                {
                    int time = animation.GetDuration(
                        ExPushButtonState.Defaulted,
                        ExPushButtonState.DefaultedAnimating);
                    if (time != 0)
                    {
                        alternationTimer.Interval = time;
                        alternationTimer.Enabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// The designer finds these by name: IconColor goes into generated code only when it is set
        /// explicitly, and Reset makes it follow ForeColor again.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        private bool ShouldSerializeIconColor()
        {
            return iconColor != Color.Empty;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        private void ResetIconColor()
        {
            iconColor = Color.Empty;
        }
    }
}
