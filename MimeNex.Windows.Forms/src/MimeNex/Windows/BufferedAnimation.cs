using System;
using System.Drawing;
using System.Runtime.InteropServices;


namespace MimeNex.Windows
{
    public class BufferedAnimation : IDisposable
    {
        #region Static members

        private static bool? isSupported;

        /// <summary>
        /// Gets a value indicating whether the current operating system is Windows Vista or newer.
        /// </summary>
        /// <value><strong>true</strong> if the current operating system is Windows Vista or newer; otherwise, <strong>false</strong>.</value>
        public static bool IsSupported
        {
            get
            {
                // The export is looked up only on first access and the result is cached for all
                // instances.
                if (!isSupported.HasValue)
                    isSupported = NativeMethods.Exists("uxtheme.dll", "BufferedPaintInit");
                return isSupported.Value;
            }
        }

        #endregion


        private bool disposed = false;
        private System.Windows.Forms.Control control;
        private int currentState;
        private Action<System.Drawing.Graphics, int> drawControl;
        private Func<int, int, int> getDuration;
        private int defaultDuration;



        /// <summary>
        /// Initializes a new instance of the <see cref="BufferedAnimation"/> class.
        /// </summary>
        /// <param name="control">The <see cref="System.Windows.Forms.Control"/> to animate.</param>
        /// <param name="initState">The initial animation state.</param>
        /// <param name="drawControl">Control rendering procedure.</param>
        /// <param name="getDuration"><para>Procedure which calculates the duration of an animation from one state to another, in milliseconds.</para><para><strong>null</strong> to use the default value of 500 milliseconds.</para></param>
        public BufferedAnimation
          (System.Windows.Forms.Control control, 
          int initState, 
          Action<Graphics, int> drawControl, 
          Func<int, int, int> getDuration = null)
        {
            // Support is checked before the arguments, so an unsupported system throws here even
            // when the arguments are null.
            if (!IsSupported)
                throw new Exception("Buffered animations are not supported.");
            if (control == null)
                throw new ArgumentNullException("control");
            if (drawControl == null)
                throw new ArgumentNullException("drawControl");

            this.control = control;
            this.currentState = initState;
            this.drawControl = drawControl;
            this.getDuration = getDuration;
            this.defaultDuration = 500;
            // A resize makes any running animation stale, so all animations on the control are
            // stopped.
            this.control.Resize += this.Control_Resize;

            // Each instance calls this once. The matching BufferedPaintUnInit call is in Dispose.
            NativeMethods.BufferedPaintInit();
        }

        /// <summary>
        /// Finalizer.
        /// </summary>
        ~BufferedAnimation()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Gets or sets the default animation duration, in milliseconds.
        /// </summary>
        /// <value>The default animation duration, in milliseconds.</value>
        public int DefaultDuration
        {
            get { return this.defaultDuration; }
            set
            {
                if (value != this.defaultDuration)
                {
                    // Zero is allowed and means no transition. A negative value is rejected only
                    // when it differs from the current value.
                    if (value < 0)
                        throw new ArgumentOutOfRangeException("value");
                    this.defaultDuration = value;
                }
            }
        }

        #region IDisposable implementation (1)

        /// <summary>
        /// Disposes the <see cref="BufferedAnimation"/> instance.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
        }

        #endregion


        #region virtual methods (1)

        /// <summary>
        /// Disposes the <see cref="BufferedAnimation"/> instance.
        /// </summary>
        /// <param name="disposing"><strong>true</strong>, if the method is called explicitly; otherwise, <strong>false</strong>.</param>
        public virtual void Dispose(bool disposing)
        {
            // Repeated calls do nothing, so BufferedPaintUnInit runs at most once per instance.
            if (this.disposed)
                return;

            // Animations on the control are stopped before buffered painting is uninitialised. The
            // finalizer leaves the control alone, and a control without a handle has none running.
            if (disposing)
            {
                this.control.Resize -= this.Control_Resize;
                if (this.control.IsHandleCreated)
                    this.Cancel();
            }

            NativeMethods.BufferedPaintUnInit();
            this.disposed = true;
        }

        #endregion


        #region Other methods (4)

        private void Cancel()
        {
            NativeMethods.BufferedPaintStopAllAnimations(control.Handle);
        }

        private void Control_Resize(object sender, EventArgs e)
        {
            Cancel();
        }

        /// <summary>
        /// Animates the control and displays the current frame.
        /// </summary>
        /// <param name="graphics">The graphics device.</param>
        /// <param name="newState">The next animation state.</param>
        public void DrawFrame(Graphics graphics, int newState)
        {
            if (graphics == null)
                throw new ArgumentNullException("graphics");

            IntPtr hdc = graphics.GetHdc();
            try
            {
                // While an animation is running, this paints its current frame and returns true.
                // The requested newState is then ignored, so a state change made mid-animation
                // does not start a new transition.
                if (NativeMethods.BufferedPaintRenderAnimation(this.control.Handle, hdc))
                    // current animation presented
                    return;

                NativeMethods.RECT rc = new NativeMethods.RECT(this.control.ClientRectangle);
                NativeMethods.BP_ANIMATIONPARAMS animationParams = new NativeMethods.BP_ANIMATIONPARAMS();
                // The API requires cbSize to be set to the marshalled size of the structure.
                animationParams.cbSize = (uint)Marshal.SizeOf(animationParams);
                animationParams.style = NativeMethods.BP_ANIMATIONSTYLE.LINEAR;
                // An unchanged state gives duration 0, so the frame switches at once. With no
                // callback, going from state 0 to state 1 takes 500 ms.
                animationParams.dwDuration = (uint)(newState != this.currentState
                    ? this.GetDuration(this.currentState, newState)
                    : 0);
                IntPtr fromDC, toDC;
                IntPtr hbpAnimation = NativeMethods.BeginBufferedAnimation
                  (this.control.Handle,
                  hdc,
                  ref rc,
                  NativeMethods.BP_BUFFERFORMAT.COMPATIBLEBITMAP,
                  IntPtr.Zero,
                  ref animationParams,
                  out fromDC,
                  out toDC);
                // If no animation handle is returned, the control is drawn directly in its current
                // state and currentState is not advanced.
                if (hbpAnimation != IntPtr.Zero)
                {
                    #region Begin buffered animation

                    try
                    {
                        // Either buffer may be zero, so each one is drawn only when it is present.
                        if (fromDC != IntPtr.Zero)
                        {
                            using (Graphics g = Graphics.FromHdc(fromDC))
                                this.drawControl(g, this.currentState);
                        }
                        if (toDC != IntPtr.Zero)
                        {
                            using (Graphics g = Graphics.FromHdc(toDC))
                                this.drawControl(g, newState);
                        }
                        // This is updated only after both frames are drawn. If drawControl throws,
                        // the old state is kept.
                        this.currentState = newState;
                    }
                    finally
                    {
                        // The animation must be ended even when drawing fails. Passing true
                        // updates the target DC.
                        NativeMethods.EndBufferedAnimation(hbpAnimation, true);

                    }
                    #endregion
                }
                else
                    // buffered animation is not available
                    this.drawControl(graphics, this.currentState);

            }
            finally
            {
                // The Graphics cannot be used for drawing until its HDC is released.
                graphics.ReleaseHdc(hdc);
            }
        }

        /// <summary>
        /// Gets the animation duration.
        /// </summary>
        /// <param name="oldState">The old state.</param>
        /// <param name="newState">The new state.</param>
        /// <returns>Returns the animation duration</returns>
        private int GetDuration(int oldState, int newState)
        {
            if (this.getDuration != null)
            {
                // A negative result from the callback falls back to DefaultDuration. For example,
                // -1 becomes 500 ms when the default is unchanged.
                int duration = this.getDuration(oldState, newState);
                if (duration >= 0)
                    return duration;
            }

            return this.DefaultDuration;
        }
        #endregion
    }
}
