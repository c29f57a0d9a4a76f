using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace MimeNex.Windows.Forms
{
    /// <summary>
    /// Helpers for Windows Forms controls.
    /// </summary>
    public static class ControlExtensions
    {
        /// <summary>
        /// Runs an action on the thread that owns the control, waiting until it is done.
        /// </summary>
        /// <param name="control">The control.</param>
        /// <param name="action">The action to run.</param>
        public static void Call(this Control control, Action action)
        {
            if (control.InvokeRequired)
                control.Invoke(action);
            else
                action();
        }

        /// <summary>
        /// Binds a list or combo box to a dictionary: each key becomes an item's value, reachable
        /// through SelectedValue, and the dictionary value its display text.
        /// </summary>
        /// <param name="control">The list or combo box.</param>
        /// <param name="dictionary">The items, in the dictionary's order.</param>
        public static void BindSource(this ListControl control, IDictionary dictionary)
        {
            // The entries are copied, so a later change of the dictionary shows only after the
            // next call.
            List<DictionaryEntry> entries = new List<DictionaryEntry>();
            foreach (DictionaryEntry entry in dictionary)
                entries.Add(entry);

            // Unbinding first lets the members be set without the old items being looked up
            // under them.
            control.DataSource = null;
            control.DisplayMember = "Value";
            control.ValueMember = "Key";
            control.DataSource = entries;
        }
    }
}
