/*
 * Tab control that repaints itself fully and at once after every resize.
 */
using System;
using System.Windows.Forms;
using MimeNex.Windows.Drawing;
namespace MimeNex.Windows.Forms
{
    public class ExTabControl : TabControl
    {
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // Refresh repaints at once, not at the next idle paint.
            Refresh();
        }
    }
}
