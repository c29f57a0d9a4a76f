using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace MimeNex.Windows.Forms
{
    /// <summary>
    /// Represents a window.
    /// </summary>
    public class Window : WindowBase, IMessageFilter
    {
        public Window()
        {
            StartPosition = FormStartPosition.CenterScreen;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the maximize button is displayed in the caption bar of the form.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new bool MaximizeBox
        {
            get { return base.MaximizeBox; }
            set { base.MaximizeBox = value; }
        }

        /// <summary>
        /// Gets or sets the position of the form when it first appears.
        /// </summary>
        [DefaultValue(FormStartPosition.CenterScreen)]
        public new FormStartPosition StartPosition
        {
            get { return base.StartPosition; }
            set { base.StartPosition = value; }
        }

        /// <summary>
        /// Raises the HandleCreated event.
        /// </summary>
        /// <param name="e">An EventArgs that contains the event data.</param>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);

            if (!IsDesignTime)
            {
                // The designed size becomes the lower bound, so the user can enlarge the window
                // but never shrink it below its layout.
                MinimumSize = Size;

                if (FormBorderStyle == FormBorderStyle.FixedSingle ||
                    FormBorderStyle == FormBorderStyle.FixedDialog ||
                    FormBorderStyle == FormBorderStyle.Fixed3D ||
                    FormBorderStyle == FormBorderStyle.FixedToolWindow)
                {
                    // Fixed borders cannot be resized, so the maximize button is removed to match.
                    MaximizeBox = false;
                }

                if (ShowIcon)
                {
                    // When the resource is missing or is not an Icon, the cast yields null and the
                    // form falls back to the default icon.
                    Icon = new AssemblyInfo(App.GetAssembly()).GetResourceObject("Icon") as Icon;
                }
            }
        }

        /// <summary>
        /// Raises the Activated event.
        /// </summary>
        /// <param name="e">An EventArgs that contains the event data.</param>
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            // The filter is only registered while this window is active, so only the active window
            // reroutes wheel messages.
            Application.AddMessageFilter(this);
        }

        /// <summary>
        /// Raises the Deactivate event.
        /// </summary>
        /// <param name="e">An EventArgs that contains the event data.</param>
        protected override void OnDeactivate(EventArgs e)
        {
            base.OnDeactivate(e);
            // Removed on deactivation to balance the add in OnActivated; without it the filter
            // would pile up once per activation.
            Application.RemoveMessageFilter(this);
        }

        /// <summary>
        /// Raises the FormClosing event.
        /// </summary>
        /// <param name="e">A FormClosingEventArgs that contains the event data.</param>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);

            // A cancel set by an earlier handler is respected and never overridden.
            if (!e.Cancel)
            {
                // User, shutdown and unspecified closes ask CheckForClosing; owner closes are not
                // routed through it here.
                if (e.CloseReason == CloseReason.UserClosing ||
                    e.CloseReason == CloseReason.WindowsShutDown ||
                    e.CloseReason == CloseReason.None)
                {
                    e.Cancel = !CheckForClosing();
                }
            }
        }

        /// <summary>
        /// Checks if the window can be safely closed.
        /// </summary>
        /// <returns>
        /// true if it is ok to close the window; otherwise, false.
        /// </returns>
        protected virtual bool CheckForClosing()
        {
            return true;
        }

        /// <summary>
        /// Adds a new menu item.
        /// </summary>
        /// <param name="text">The menu item text.</param>
        /// <param name="action">The menu item action.</param>
        /// <returns>
        /// The menu item.
        /// </returns>
        public MenuItem AddMenuItem(string text, Action action = null)
        {
            if (Menu == null)
            {
                // The main menu is created lazily on the first call and reused afterwards.
                Menu = new MainMenu();
            }

            return AddMenuItem(Menu, text, action);
        }

        /// <summary>
        /// Adds a new menu item.
        /// </summary>
        /// <param name="parentMenu">The menu under which to add the item.</param>
        /// <param name="text">The menu item text.</param>
        /// <param name="action">The menu item action.</param>
        /// <returns>
        /// The menu item.
        /// </returns>
        public MenuItem AddMenuItem(Menu parentMenu, string text, Action action = null)
        {
            if (parentMenu == null) throw new ArgumentNullException("parentMenu");
            if (text == null) throw new ArgumentNullException("text");

            // Without an action the item gets no click handler, which suits parent items that only
            // hold submenus.
            var item = action == null
                ? new MenuItem(text)
                : new MenuItem(text, (sender, e) => action());

            parentMenu.MenuItems.Add(item);

            return item;
        }

        /// <summary>
        /// Shows a question message box with Yes and No buttons.
        /// </summary>
        /// <param name="message">The message text to display.</param>
        /// <returns>
        /// true if the user chose Yes; otherwise, false.
        /// </returns>
        public bool ShowQuestion(string message)
        {
            // The window caption doubles as the message box title, and passing this makes the box
            // modal to the window.
            return MessageBox.Show(this, message, Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }

        /// <summary>
        /// Shows a message box with one OK button.
        /// </summary>
        /// <param name="message">The message text to display.</param>
        public void ShowInfo(string message)
        {
            MessageBox.Show(this, message, Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Shows a warning message box with one OK button.
        /// </summary>
        /// <param name="message">The message text to display.</param>
        public void ShowWarning(string message)
        {
            MessageBox.Show(this, message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        /// <summary>
        /// Shows an error message box with one OK button.
        /// </summary>
        /// <param name="message">The message text to display.</param>
        public void ShowError(string message)
        {
            MessageBox.Show(this, message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Filters out a message before it is dispatched.
        /// </summary>
        /// <param name="m">The window message.</param>
        public virtual bool PreFilterMessage(ref Message m)
        {
            const int WM_MOUSEWHEEL = 0x020A;

            if (m.Msg == WM_MOUSEWHEEL)
            {
                // Workaround for the fact that mouse scroll gets directed to the form when it is not focused.

                int screenCoordinates = unchecked((int)m.LParam.ToInt64());
                // Low word of lParam is x, high word is y, both in screen coordinates. Each is a
                // signed 16-bit value, negative on monitors left of or above the primary one.
                var mousePosition = new Point((short)(screenCoordinates & 0xffff), (short)(screenCoordinates >> 16));
                // Descends to the innermost control under the pointer, but stops early at a
                // scrollable control whose vertical scrollbar is showing, so that control gets the
                // wheel rather than a child that cannot scroll.
                var mouseControl = GetControlAtScreenPoint(mousePosition, childControl => childControl is ScrollableControl && (childControl as ScrollableControl).VerticalScroll.Visible);
                if (mouseControl != null)
                {
                    // Send the message to the control directly.
                    NativeMethods.SendMessage(mouseControl.Handle, (uint)m.Msg, m.WParam, m.LParam);

                    // Returning true swallows the original message, so the form never sees the
                    // wheel a second time.
                    return true;
                }
            }

            return false;
        }
    }
}
