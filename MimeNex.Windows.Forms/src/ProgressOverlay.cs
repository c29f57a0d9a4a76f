/*
 * Covers a linked control with a nearly opaque panel that shows a status text, a progress bar and
 * an optional cancel button. Showing it takes focus from the linked control and disables it; for a
 * form, it disables the enabled child controls and enabled top-level menu items instead. Hiding it
 * re-enables exactly those items and withdraws the cancel callback. The progress bar switches
 * between marquee and block display depending on whether the value is in range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Action = System.Action;

namespace MimeNex.Windows.Forms
{
    public partial class ProgressOverlay : Overlay
    {
        public ProgressOverlay()
        {
            InitializeComponent();
            // The bar stays in marquee mode until SetProgress receives an in-range value, and the
            // cancel button stays hidden until ActivateCancel.
            progressBar.Style = ProgressBarStyle.Marquee;
            cancelButton.Visible = false;
            cancelButton.Click += (sender, e) => Cancel();
            Opacity = 0.95;
        }

        public string StatusText
        {
            get { return statusLabel.Text; }
            set { statusLabel.Text = value; }
        }

        #region Control Locking

        /// <summary>
        /// Unlike the base class, the overlay may take activation so its cancel button can be
        /// clicked, and it stays shown when the owner is deactivated.
        /// </summary>
        protected override bool PreventActivation { get { return false; } }
        protected override bool LinkWithOwnerActivation { get { return false; } }

        /// <summary>
        /// Only items that this overlay switched from enabled to disabled are recorded, so items
        /// disabled elsewhere stay disabled after it hides.
        /// </summary>
        private List<Control> disabledControls = new List<Control>();
        private List<MenuItem> disabledMenuItems = new List<MenuItem>();

        protected override void SetVisibleCore(bool value)
        {
            // The code runs only on a real visibility change, so a repeated Show does not record
            // the same controls twice.
            if (value != Visible && LinkedControl != null)
            {
                if (value)
                {
                    IContainerControl container = LinkedControl.GetContainerControl();
                    if (container == LinkedControl || container.ActiveControl == LinkedControl)
                    {
                        // removing focus from linked control
                        container.ActiveControl = null;
                    }
                    var form = LinkedControl as Form;
                    if (form != null && form.Menu != null)
                    {
                        // disabling menu bar items
                        foreach (var item in form.Menu.MenuItems.Cast<MenuItem>())
                        {
                            if (item.Enabled)
                            {
                                disabledMenuItems.Add(item);
                                item.Enabled = false;
                            }
                        }
                    }
                    // For a top-level control, its children are disabled rather than the control
                    // itself.
                    if (LinkedControl.Parent == null)
                    {
                        foreach (var control in LinkedControl.Controls.Cast<Control>())
                        {
                            // do not disable already disabled controls
                            if (control.Enabled)
                            {
                                disabledControls.Add(control);
                                control.Enabled = false;
                            }
                        }
                    }
                    else
                    {
                        if (LinkedControl.Enabled)
                        {
                            disabledControls.Add(LinkedControl);
                            LinkedControl.Enabled = false;
                        }
                    }
                }
                else
                {
                    // The cancel callback is dropped first, so a callback from an earlier run is
                    // not invoked by a later Cancel.
                    DeactivateCancel();
                    // enabling controls
                    foreach (var control in disabledControls)
                    {
                        control.Enabled = true;
                    }
                    disabledControls.Clear();
                    // enabling menu bar items
                    foreach (var item in disabledMenuItems)
                    {
                        item.Enabled = true;
                    }
                    disabledMenuItems.Clear();
                }
            }
            base.SetVisibleCore(value);
        }

        #endregion

        #region Progress

        public void SetProgress(int value)
        {
            // Example with Minimum 0 and Maximum 100: a value of 42 shows blocks at 42, while -1
            // or 101 returns the bar to marquee and leaves Value unchanged.
            if (value >= progressBar.Minimum && value <= progressBar.Maximum)
            {
                progressBar.Style = ProgressBarStyle.Blocks;
                progressBar.Value = value;
            }
            else
            {
                progressBar.Style = ProgressBarStyle.Marquee;
            }
        }

        #endregion

        #region Cancellation

        private Action cancelCallback = null;

        public void ActivateCancel(Action callback)
        {
            if (callback == null)
                throw new ArgumentNullException("callback");
            // Replaces any earlier callback and re-enables a button that Cancel disabled.
            cancelCallback = callback;
            cancelButton.Enabled = true;
            cancelButton.Visible = true;
        }

        public void DeactivateCancel()
        {
            cancelButton.Visible = false;
            cancelCallback = null;
        }

        public void Cancel()
        {
            // The button is disabled before the callback runs, so further clicks do nothing until
            // ActivateCancel is called again; the button stays visible.
            cancelButton.Enabled = false;
            if (cancelCallback != null)
                cancelCallback();
        }

        #endregion

    }
}
