/*
 * Adapts fonts and cursors to the running system. Fonts designed in Segoe UI 9 pt are rescaled to
 * the message-box font, and the framework's hand cursor is swapped for the system one.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;

namespace MimeNex.Windows.Forms
{
    internal class VisualFix
    {
        public static readonly Font DesignFont;
        public static readonly Font NativeFont;
        public static readonly Cursor HandCursor;

        static VisualFix()
        {
            const int IDC_HAND = 32649;
            DesignFont = new Font("Segoe UI", 9f);
            NativeFont = SystemFonts.MessageBoxFont;
            HandCursor = new Cursor(NativeMethods.LoadCursor(IntPtr.Zero, IDC_HAND));
        }

        public static Font GetFont(Font font)
        {
            if (DesignFont.Name == "Segoe UI" && NativeFont.Equals(DesignFont))
            {
                return font;
            }
            else
            {
                // Keeps the ratio to the design size; for example, 12 pt with a 10 pt message-box
                // font gives 12 / 9 * 10 ≈ 13.33 pt. A new Font is returned on each call.
                float size = font.SizeInPoints / DesignFont.SizeInPoints * NativeFont.SizeInPoints;
                return new Font(NativeFont.FontFamily, size, font.Style);
            }
        }

        public static Cursor GetCursor(Cursor cursor)
        {
            // .net uses an undocumented HAND cursor that is different than the native cursor
            return (cursor == Cursors.Hand) ? HandCursor : cursor;
        }
    }
}
