/*
 * A Label whose Cursor and Font setters route each value through VisualFix.GetCursor and
 * VisualFix.GetFont before storing it on the base control.
 */
using System.Windows.Forms;
using System.Drawing;

namespace MimeNex.Windows.Forms
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2240:ImplementISerializableCorrectly")]
    public class ExLabel : Label
    {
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
    }
}
