/*
 * Sets up a Window as a dialog: the constructor fixes the border, hides the icon, taskbar entry
 * and minimize box, and centers the form on its parent. The three redeclared properties only
 * forward to the base, but their attributes remove them from the property grid and from
 * designer-generated code, so the designer writes no values for them over the constructor's.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace MimeNex.Windows.Forms
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2240:ImplementISerializableCorrectly")]
    public class Dialog : Window
    {
        public Dialog()
        {
            // Window
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ShowIcon = false;
            ShowInTaskbar = false;
            MinimizeBox = false;

            // Form
            StartPosition = FormStartPosition.CenterParent;
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new FormBorderStyle FormBorderStyle
        {
            get { return base.FormBorderStyle; }
            set { base.FormBorderStyle = value; }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new bool ShowInTaskbar
        {
            get { return base.ShowInTaskbar; }
            set { base.ShowInTaskbar = value; }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new FormStartPosition StartPosition
        {
            get { return base.StartPosition; }
            set { base.StartPosition = value; }
        }
    }
}
