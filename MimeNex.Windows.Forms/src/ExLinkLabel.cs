/*
 * A LinkLabel that takes its link colors from the current visual style and shows hover by marking
 * the link under the mouse as visited. VisitedLinkColor is set equal to ActiveLinkColor, so a
 * hovered link draws in the active color. The color and visited properties are hidden from the
 * designer, and cursor handling is taken over in WndProc.
 */
using System;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.Drawing;
using System.ComponentModel;

namespace MimeNex.Windows.Forms
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2240:ImplementISerializableCorrectly")]
    public class ExLinkLabel : LinkLabel
    {
        private bool useVisualStyle = false;
        private LinkLabel.Link highlightedLink = null;

        public ExLinkLabel()
        {
            InitializeVisualStyle();
            // Matches the DefaultValue on LinkBehavior, so the designer writes nothing while it
            // keeps this value.
            LinkBehavior = LinkBehavior.AlwaysUnderline;
        }

        /// <summary>
        /// Compares the field with the current visual-style setting on each call from the
        /// constructor and OnPaint. If the theme element is defined, its state 1 color becomes
        /// LinkColor and its state 2 color becomes ActiveLinkColor; otherwise both fall back to
        /// Color.Empty.
        /// </summary>
        private void InitializeVisualStyle()
        {
            if (useVisualStyle != Application.RenderWithVisualStyles)
            {
                VisualStyleElement elem = VisualStyleElement.CreateElement("TEXTSTYLE", 6, 1);
                if (Application.RenderWithVisualStyles && VisualStyleRenderer.IsElementDefined(elem))
                {
                    VisualStyleRenderer renderer = new VisualStyleRenderer(elem);
                    LinkColor = renderer.GetColor(ColorProperty.TextColor);
                    // The same renderer is switched to another state of the element before the
                    // second color is read.
                    renderer.SetParameters(elem.ClassName, elem.Part, 2);
                    ActiveLinkColor = renderer.GetColor(ColorProperty.TextColor);
                }
                else
                {
                    LinkColor = Color.Empty;
                    ActiveLinkColor = LinkColor;
                }
                // SetHighlightedLink depends on this, since it marks the hovered link Visited.
                VisitedLinkColor = ActiveLinkColor;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new Color LinkColor
        {
            get { return base.LinkColor; }
            set { base.LinkColor = value; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new Color ActiveLinkColor
        {
            get { return base.ActiveLinkColor; }
            set { base.ActiveLinkColor = value; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new Color VisitedLinkColor
        {
            get { return base.VisitedLinkColor; }
            set { base.VisitedLinkColor = value; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new bool LinkVisited
        {
            get { return base.LinkVisited; }
            set { base.LinkVisited = value; }
        }

        [DefaultValue(LinkBehavior.AlwaysUnderline)]
        public new LinkBehavior LinkBehavior
        {
            get { return base.LinkBehavior; }
            set { base.LinkBehavior = value; }
        }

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

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // PointInLink returns null over plain text, which clears any highlight.
            SetHighlightedLink(PointInLink(e.X, e.Y));
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            SetHighlightedLink(null);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            InitializeVisualStyle();
            base.OnPaint(e);
        }

        /// <summary>
        /// Uses Visited as a hover flag. Moving straight from one link to another clears the old
        /// link and sets the new one.
        /// </summary>
        private void SetHighlightedLink(LinkLabel.Link link)
        {
            if (link != null)
            {
                if (link != highlightedLink)
                {
                    if (highlightedLink != null)
                        highlightedLink.Visited = false;
                    link.Visited = true;
                    highlightedLink = link;
                }
            }
            else if (highlightedLink != null)
            {
                highlightedLink.Visited = false;
                highlightedLink = null;
            }
        }

        #region Hieden Methods

        /// <summary>
        /// WM_SETCURSOR is answered here without calling the base, so the base cursor handling does
        /// not run. OverrideCursor, passed through VisualFix.GetCursor, is used when it is set;
        /// otherwise the control's Cursor applies over the whole label.
        /// </summary>
        protected override void WndProc(ref Message msg)
        {
            const int WM_SETCURSOR = 0x0020;

            if (msg.Msg == WM_SETCURSOR)
            {
                Cursor.Current = OverrideCursor != null ? VisualFix.GetCursor(OverrideCursor) : Cursor;
            }
            else
            {
                base.WndProc(ref msg);
            }
        }

        #endregion
    }
}
