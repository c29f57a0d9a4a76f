using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace MimeNex.Windows.Forms
{
    /// <summary>
    /// Represents a wizzard form page.
    /// </summary>
    public class WizardPage : CustomControl
    {
        private bool isReady;

        public WizardPage()
        {
            // Pages start ready, so a page that never changes IsReady allows moving on right away.
            isReady = true;

            BackColor = SystemColors.Window;
            Dock = DockStyle.Fill;
        }

        /// <summary>
        /// Is raised when the page value of IsReady property is changed.
        /// </summary>
        public event EventHandler IsReadyChanged;

        /// <summary>
        /// Gets or sets the background color for the control.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override Color BackColor
        {
            get { return base.BackColor; }
            set { base.BackColor = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the control is docked to the parent container.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override DockStyle Dock
        {
            get { return base.Dock; }
            set { base.Dock = value; }
        }

        /// <summary>
        /// Gets a value indicating whether the a mext page and a finish instruction can be send.
        /// </summary>
        public bool IsReady
        {
            get { return isReady; }
            protected set
            {
                // The event fires only on a real change; setting the same value again raises
                // nothing.
                if (value != isReady)
                {
                    isReady = value;
                    OnIsReadyChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets the text of next button.
        /// </summary>
        public virtual string NextButtonText
        {
            // Pages override this, for example to show a finish caption on the last page.
            get { return "Weiter"; }
        }

        /// <summary>
        /// Creates a page that should follow.
        /// </summary>
        /// <returns>
        /// The next page or null.
        /// </returns>
        public virtual WizardPage CreateNextPage()
        {
            // Null means no page follows, which makes this page the last one.
            return null;
        }

        /// <summary>
        /// Notifies the page that it will become active.
        /// </summary>
        public void NotifyPageEnter()
        {
            OnPageEnter(EventArgs.Empty);
        }

        /// <summary>
        /// Notifies the page that it will become inactive.
        /// </summary>
        public void NotifyPageLeave()
        {
            OnPageLeave(EventArgs.Empty);
        }

        /// <summary>
        /// Raises the PageEnter event.
        /// </summary>
        /// <param name="e">An EventArgs that contains the event data.</param>
        protected virtual void OnPageEnter(EventArgs e)
        {
        }

        /// <summary>
        /// Raises the PageLeave event.
        /// </summary>
        /// <param name="e">An EventArgs that contains the event data.</param>
        protected virtual void OnPageLeave(EventArgs e)
        {
        }

        /// <summary>
        /// Raises the IsReadyChanged event.
        /// </summary>
        /// <param name="e">An EventArgs that contains the event data.</param>
        protected virtual void OnIsReadyChanged(EventArgs e)
        {
            // The delegate is copied first, so a handler removed between the null check and the
            // call cannot cause a null reference.
            var handler = IsReadyChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}
