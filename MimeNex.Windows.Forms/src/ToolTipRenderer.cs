/*
 * Paints tooltip backgrounds with the theme's standard tooltip element when visual styles are on
 * and the theme defines that element. Otherwise it draws a one-pixel frame filled with the Info
 * system color. The element check and the renderer are each created once, on first use, and then
 * reused.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace MimeNex.Windows.Forms
{
    public static class ToolTipRenderer
    {
        private static readonly VisualStyleElement ToolTipElement = VisualStyleElement.ToolTip.Standard.Normal;
        private static bool? hasVisualStyle = null;
        private static VisualStyleRenderer visualStyleRenderer = null;

        private static bool HasVisualStyle
        {
            get
            {
                if (Application.RenderWithVisualStyles)
                {
                    // The result is cached on the first query made while visual styles are on;
                    // later theme changes do not refresh it.
                    if (!hasVisualStyle.HasValue)
                        hasVisualStyle = VisualStyleRenderer.IsElementDefined(ToolTipElement);
                    return hasVisualStyle.Value;
                }
                else return false;
            }
        }

        public static void DrawToolTip(Graphics graphics, Rectangle bounds)
        {
            var renderer = GetRenderer();
            if (renderer != null)
                renderer.DrawBackground(graphics, bounds);
            else
            {
                ControlPaint.DrawBorder(graphics, bounds, SystemColors.WindowFrame, ButtonBorderStyle.Solid);
                using (Brush brush = new SolidBrush(SystemColors.Info))
                {
                    // bounds is a copy, so shrinking it by one pixel per side keeps the fill
                    // inside the border; for example, 100x20 becomes 98x18 at an offset of (1,1).
                    bounds.Inflate(-1, -1);
                    graphics.FillRectangle(brush, bounds);
                }
            }
        }

        public static Region GetRegion(Graphics graphics, Rectangle bounds)
        {
            var renderer = GetRenderer();
            // Returns null when no themed renderer is available.
            return renderer == null ? null : renderer.GetBackgroundRegion(graphics, bounds);
        }

        private static VisualStyleRenderer GetRenderer()
        {
            if (HasVisualStyle)
            {
                if (visualStyleRenderer == null)
                    visualStyleRenderer = new VisualStyleRenderer(ToolTipElement);
                return visualStyleRenderer;
            }
            else return null;
        }
    }
}
