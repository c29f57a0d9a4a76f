/*
 * Owner-draws a list of strings in which a two-character prefix such as "+ " selects a colored
 * icon. The icon is drawn in a column at the left, and the prefix is dropped from the shown text.
 * Items are not selectable by default, the row height follows the font, and the properties the
 * constructor fixes are hidden from the designer.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using MimeNex.Windows.Drawing;

namespace MimeNex.Windows.Forms
{
    public class StatusListBox : ListBox
    {
        private bool showIcons; 

        public StatusListBox()
        {
            showIcons = true;

            SelectionMode = SelectionMode.None;
            // OwnerDrawFixed sends every row through OnDrawItem with one shared ItemHeight.
            DrawMode = DrawMode.OwnerDrawFixed;
            TabStop = false;
        }

        [DefaultValue(true)]
        public virtual bool ShowIcons
        {
            get { return showIcons; }
            set
            {
                if (value != showIcons)
                {
                    showIcons = value;
                    Invalidate();
                }
            }
        }

        [DefaultValue(SelectionMode.None)]
        public override SelectionMode SelectionMode { get { return base.SelectionMode; } set { base.SelectionMode = value; } }

        [BrowsableAttribute(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override DrawMode DrawMode { get { return base.DrawMode; } set { base.DrawMode = value; } }

        [BrowsableAttribute(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new bool TabStop { get { return base.TabStop; } set { base.TabStop = value; } }

        [BrowsableAttribute(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override int ItemHeight { get { return base.ItemHeight; } set { base.ItemHeight = value; } }

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            // ListBox rejects item heights above 255, hence the cap; for example, a font height of
            // 15.96 gives 15 + 2 = 17.
            ItemHeight = Math.Min((int)Font.GetHeight() + 2, 255);
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            // Skips indexes outside the list, such as -1 when the list is empty.
            if (e.Index < 0 || e.Index >= Items.Count)
                return;

            // Items must be strings; any other item type throws here.
            var item = (string)Items[e.Index];

            var bounds = e.Bounds;

            if (ShowIcons)
            {
                // The icon column is square, one font height wide, and is reserved even for items
                // without an icon, so all texts line up. For example, bounds 200 wide and a
                // 16-pixel font leave 184 pixels for the text, starting 16 pixels to the right.
                var iconWidth = (int)Font.GetHeight();
                var iconBounds = e.Bounds;
                iconBounds.Width = iconWidth;

                using (var brush = new SolidBrush(BackColor))
                    e.Graphics.FillRectangle(brush, iconBounds);
                DrawIcon(e.Graphics, GetIcon(item), iconBounds, iconWidth);

                bounds.X += iconWidth;
                bounds.Width -= iconWidth;
            }

            Color backColor = BackColor;
            Color foreColor = ForeColor;

            // Selection colors apply only when selection has been enabled through SelectionMode.
            if (SelectionMode != SelectionMode.None
                && (e.State & DrawItemState.Selected) == DrawItemState.Selected)
            {
                backColor = e.BackColor;
                foreColor = e.ForeColor;
            }

            using (var brush = new SolidBrush(backColor))
                e.Graphics.FillRectangle(brush, bounds);
            DrawText(e.Graphics, GetText(item), bounds, foreColor);
        }

        private void DrawText(Graphics graphics, string text, Rectangle bounds, Color color)
        {
            const TextFormatFlags format = TextFormatFlags.VerticalCenter;
            TextRenderer.DrawText(graphics, text, Font, bounds, color, format);
        }

        private void DrawIcon(Graphics graphics, FontIcon icon, Rectangle bounds, int height)
        {
            if(icon != FontIcon.None)
                FontIconRenderer.Instance.DrawIcon(graphics, icon, height, bounds, GetIconColor(icon));
        }

        private string GetText(string item)
        {
            // The prefix is stripped only when it maps to an icon, so "x Done" or "+Done" is shown
            // whole.
            return GetIcon(item) == FontIcon.None ? item : item.Substring(2);
        }

        private FontIcon GetIcon(string item)
        {
            // Needs at least two characters with a space in second place. "+ ", "- ", "! " and "i
            // " give the check, times, exclamation triangle and info circle icons.
            if (item.Length > 1 && item[1] == ' ')
                switch (item[0])
                {
                    case '+': return FontIcon.Check;
                    case '-': return FontIcon.Times;
                    case '!': return FontIcon.ExclamationTriangle;
                    case 'i': return FontIcon.InfoCircle;
                }
            return FontIcon.None;
        }

        private Color GetIconColor(FontIcon icon)
        {
            switch (icon)
            {
                case FontIcon.Check: return Color.FromArgb(0x00, 0x9E, 0x10);
                case FontIcon.Times: return Color.FromArgb(0xD1, 0x00, 0x00);
                case FontIcon.ExclamationTriangle: return Color.FromArgb(0xF7, 0xA9, 0x00);
                case FontIcon.InfoCircle: return Color.FromArgb(0x00, 0x74, 0xC7);
                // Reached only for icons not listed above, because DrawIcon never requests a color
                // for None.
                default: return ForeColor;
            }
        }
    }
}
