using System.Drawing;
using System.Windows.Forms;

namespace MimeNex.Windows.Drawing
{
    /// <summary>
    /// Layout helpers for <see cref="ContentAlignment"/>.
    /// </summary>
    public static class ContentAlignmentExtensions
    {
        private const ContentAlignment AnyLeft = ContentAlignment.TopLeft | ContentAlignment.MiddleLeft | ContentAlignment.BottomLeft;
        private const ContentAlignment AnyRight = ContentAlignment.TopRight | ContentAlignment.MiddleRight | ContentAlignment.BottomRight;
        private const ContentAlignment AnyCenter = ContentAlignment.TopCenter | ContentAlignment.MiddleCenter | ContentAlignment.BottomCenter;
        private const ContentAlignment AnyTop = ContentAlignment.TopLeft | ContentAlignment.TopCenter | ContentAlignment.TopRight;
        private const ContentAlignment AnyMiddle = ContentAlignment.MiddleLeft | ContentAlignment.MiddleCenter | ContentAlignment.MiddleRight;

        /// <summary>
        /// Places a rectangle inside bounds according to the alignment.
        /// </summary>
        /// <param name="alignment">The alignment.</param>
        /// <param name="rectangle">The rectangle whose size is kept; its location is ignored.</param>
        /// <param name="bounds">The bounds to align in.</param>
        /// <returns>A rectangle of the size of <paramref name="rectangle"/> aligned in <paramref name="bounds"/>.</returns>
        public static Rectangle AlignRectangle(this ContentAlignment alignment, Rectangle rectangle, Rectangle bounds)
        {
            // Centring splits the free space, an odd pixel going to the right or bottom. Example:
            // 10x10 in (0,0,31,20) at MiddleCenter gives (10,5,10,10).
            int x;
            if ((alignment & AnyLeft) != 0)
                x = bounds.X;
            else if ((alignment & AnyCenter) != 0)
                x = bounds.X + (bounds.Width - rectangle.Width) / 2;
            else
                x = bounds.Right - rectangle.Width;

            int y;
            if ((alignment & AnyTop) != 0)
                y = bounds.Y;
            else if ((alignment & AnyMiddle) != 0)
                y = bounds.Y + (bounds.Height - rectangle.Height) / 2;
            else
                y = bounds.Bottom - rectangle.Height;

            return new Rectangle(x, y, rectangle.Width, rectangle.Height);
        }

        /// <summary>
        /// Gets a value indicating whether the alignment is at the left.
        /// </summary>
        public static bool IsLeft(this ContentAlignment alignment)
        {
            return (alignment & AnyLeft) != 0;
        }

        /// <summary>
        /// Gets a value indicating whether the alignment is at the right.
        /// </summary>
        public static bool IsRight(this ContentAlignment alignment)
        {
            return (alignment & AnyRight) != 0;
        }

        /// <summary>
        /// Converts the alignment to the matching text format flags.
        /// </summary>
        /// <returns>The horizontal and vertical alignment flags for <see cref="TextRenderer"/>.</returns>
        public static TextFormatFlags ToTextFormatFlags(this ContentAlignment alignment)
        {
            TextFormatFlags flags;
            if ((alignment & AnyLeft) != 0)
                flags = TextFormatFlags.Left;
            else if ((alignment & AnyCenter) != 0)
                flags = TextFormatFlags.HorizontalCenter;
            else
                flags = TextFormatFlags.Right;

            if ((alignment & AnyTop) != 0)
                flags |= TextFormatFlags.Top;
            else if ((alignment & AnyMiddle) != 0)
                flags |= TextFormatFlags.VerticalCenter;
            else
                flags |= TextFormatFlags.Bottom;

            return flags;
        }
    }
}
