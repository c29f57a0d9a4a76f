using System;
using System.IO;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using IOPath = System.IO.Path;

namespace MimeNex.Windows.Forms
{
    public abstract class WindowBase : Form
    {
        private AutoScaleMode? initialAutoScaleMode;

        public WindowBase()
        {
            // Set once in the constructor; LicenseManager reports design mode while the designer
            // builds the form.
            IsDesignTime = LicenseManager.UsageMode == LicenseUsageMode.Designtime;

            Font = IsDesignTime
                ? VisualFix.DesignFont
                : VisualFix.NativeFont;
        }

        /// <summary>
        /// Gets a value indicating whether this object is used at design-time.
        /// </summary>
        protected bool IsDesignTime { get; private set; }

        /// <summary>
        /// Gets or sets the font of the text displayed by the control.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override Font Font
        {
            get { return base.Font; }
            set { base.Font = value; }
        }

        /// <summary>
        /// Gets or sets the automatic scaling mode of the form.
        /// </summary>
        public new AutoScaleMode AutoScaleMode
        {
            get { return base.AutoScaleMode; }
            set
            {
                // Before the handle exists the value is only stored; it is applied in
                // OnHandleCreated once the designer-set font and size are in place.
                if (IsHandleCreated)
                {
                    base.AutoScaleMode = value;
                }
                else
                {
                    initialAutoScaleMode = value;
                }
            }
        }

        /// <summary>
        /// Raises the HandleCreated event.
        /// </summary>
        /// <param name="e">An EventArgs that contains the event data.</param>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);

            if (!IsDesignTime && initialAutoScaleMode.HasValue)
            {
                // At design time the stored mode is never applied, so the designer keeps the base
                // setting.
                base.AutoScaleMode = initialAutoScaleMode.Value;
            }
        }

        /// <summary>
        /// Raises the FormClosing event.
        /// </summary>
        /// <param name="e">A FormClosingEventArgs that contains the event data.</param>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Resets any cancel value left by the caller so the closing handlers start from
            // "allow".
            e.Cancel = false;

            base.OnFormClosing(e);
        }

        /// <summary>
        /// Raises the FormClosed event.
        /// </summary>
        /// <param name="e">A FormClosedEventArgs that contains the event data.</param>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // The window is hidden before the Closed handlers run, so slow cleanup there happens
            // off-screen.
            base.Hide();

            base.OnFormClosed(e);
        }

        /// <summary>
        /// Performs the work of scaling the entire control and any child controls.
        /// </summary>
        /// <param name="x">The horizontal scaling factor.</param>
        /// <param name="y">The vertical scaling factor.</param>
        protected override void ScaleCore(float x, float y)
        {
            // Factors below 1 become 1, so layouts grow on high DPI but never shrink below their
            // designed size, for example 0.8 becomes 1.0 while 1.25 stays as it is.
            base.ScaleCore((x < 1.0f) ? 1.0f : x, (y < 1.0f) ? 1.0f : y);
        }

        /// <summary>
        /// Brings the window to the top.
        /// </summary>
        public void BringToTop()
        {
            // Does nothing before the handle exists, since no native window is there to move.
            if (IsHandleCreated)
            {
                var flags = NativeMethods.SWP_NOSIZE | NativeMethods.SWP_NOMOVE;
                // Windows meant to show without activation also stay inactive when raised.
                if (ShowWithoutActivation) flags |= NativeMethods.SWP_NOACTIVATE;

                NativeMethods.SetWindowPos(new HandleRef(this, Handle), NativeMethods.HWND_TOP, 0, 0, 0, 0, flags);
            }
        }

        /// <summary>
        /// Retrieves a child control located at the specified screen point.
        /// </summary>
        /// <param name="screenPoint">The screen point to use.</param>
        /// <param name="prefer">An optional predicate that checks if a control is preferred.</param>
        /// <returns>
        /// The child control or null should no child control exist at specified point.
        /// </returns>
        public Control GetControlAtScreenPoint(Point screenPoint, Predicate<Control> prefer = null)
        {
            return GetControlAtScreenPoint(this, screenPoint, prefer);
        }

        private Control GetControlAtScreenPoint(Control parentControl, Point screenPoint, Predicate<Control> prefer)
        {
            var clientPoint = parentControl.PointToClient(screenPoint);

            // Hidden and disabled children are skipped, so the search falls through to whatever
            // lies beneath them.
            var childControl = parentControl.GetChildAtPoint(clientPoint, GetChildAtPointSkip.Invisible | GetChildAtPointSkip.Disabled);

            if (childControl != null)
            {
                // A preferred control is returned even if it has children, which ends the search
                // at that level.
                if (prefer != null && prefer(childControl)) return childControl;

                if (childControl.HasChildren) return GetControlAtScreenPoint(childControl, screenPoint, prefer);

                return childControl;
            }

            // Null when the point falls outside every child, including points on the parent's own
            // background.
            return null;
        }
    }
}
