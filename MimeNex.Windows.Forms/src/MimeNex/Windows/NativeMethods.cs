using System;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace MimeNex.Windows
{
    /// <summary>
    /// Windows API declarations used by the library. Where the Windows DLLs are not there, as under
    /// Mono on other systems, the calls that are reached while a program runs answer with their
    /// managed equivalent instead of throwing.
    /// </summary>
    internal static class NativeMethods
    {
        #region Constants and structures

        public const int SW_RESTORE = 9;

        public const uint SWP_NOSIZE = 0x0001;
        public const uint SWP_NOMOVE = 0x0002;
        public const uint SWP_NOACTIVATE = 0x0010;

        public static readonly IntPtr HWND_TOP = IntPtr.Zero;

        /// <summary>
        /// The theme property that holds the transition durations between the states of a part.
        /// </summary>
        public const int TMT_TRANSITIONDURATIONS = 6000;

        private const int IDC_HAND = 32649;

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;

            public RECT(Rectangle rectangle)
            {
                Left = rectangle.Left;
                Top = rectangle.Top;
                Right = rectangle.Right;
                Bottom = rectangle.Bottom;
            }
        }

        public enum BP_BUFFERFORMAT
        {
            COMPATIBLEBITMAP = 0
        }

        public enum BP_ANIMATIONSTYLE
        {
            LINEAR = 1
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct BP_ANIMATIONPARAMS
        {
            public uint cbSize;
            public uint dwFlags;
            public BP_ANIMATIONSTYLE style;
            public uint dwDuration;
        }

        #endregion

        #region Availability

        /// <summary>
        /// Whether the Windows DLLs can be loaded. Decided once, on first use of this class.
        /// </summary>
        private static readonly bool hasWindowsApi = HasWindowsApi();

        private static bool HasWindowsApi()
        {
            try
            {
                // A harmless user32 call. Where user32 is missing, Mono throws either exception
                // below; on these machines it is EntryPointNotFoundException.
                GetDesktopWindow();
                return true;
            }
            catch (DllNotFoundException)
            {
                return false;
            }
            catch (EntryPointNotFoundException)
            {
                return false;
            }
        }

        /// <summary>
        /// Checks whether a DLL exports the given function.
        /// </summary>
        /// <param name="dll">The DLL file name.</param>
        /// <param name="entryPoint">The name of the exported function.</param>
        /// <returns><strong>true</strong> if the DLL can be loaded and exports the function; otherwise, <strong>false</strong>.</returns>
        public static bool Exists(string dll, string entryPoint)
        {
            // Without the Windows DLLs no Windows export can be there.
            if (!hasWindowsApi)
                return false;

            IntPtr module = LoadLibrary(dll);
            if (module == IntPtr.Zero)
                return false;

            try
            {
                return GetProcAddress(module, entryPoint) != IntPtr.Zero;
            }
            finally
            {
                FreeLibrary(module);
            }
        }

        #endregion

        #region Windows

        /// <summary>
        /// Loads a system cursor. Without the Windows DLLs the hand cursor is Windows Forms' own
        /// hand cursor and any other cursor the default one.
        /// </summary>
        public static IntPtr LoadCursor(IntPtr hInstance, int lpCursorName)
        {
            if (hasWindowsApi)
                return NativeLoadCursor(hInstance, lpCursorName);

            return (lpCursorName == IDC_HAND ? Cursors.Hand : Cursors.Default).Handle;
        }

        /// <summary>
        /// Sends a message to a window and returns the result of its window procedure. Without the
        /// Windows DLLs the message goes straight to the window procedure of the Windows Forms
        /// control that owns the handle; a handle of no control gives zero.
        /// </summary>
        public static IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam)
        {
            if (hasWindowsApi)
                return NativeSendMessage(hWnd, msg, wParam, lParam);

            Control control = Control.FromHandle(hWnd);
            if (control == null)
                return IntPtr.Zero;

            // WndProc is protected; the call through reflection still reaches the override of the
            // control's own class.
            MethodInfo wndProc = typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(Message).MakeByRefType() }, null);
            object[] arguments = { Message.Create(hWnd, (int)msg, wParam, lParam) };
            wndProc.Invoke(control, arguments);
            return ((Message)arguments[0]).Result;
        }

        /// <summary>
        /// Changes the position, size and Z order of a window. Without the Windows DLLs only the Z
        /// order and activation are applied to the Windows Forms control that owns the handle, as
        /// the callers pass SWP_NOSIZE | SWP_NOMOVE; a handle of no control gives
        /// <strong>false</strong>.
        /// </summary>
        public static bool SetWindowPos(HandleRef hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags)
        {
            if (hasWindowsApi)
                return NativeSetWindowPos(hWnd, hWndInsertAfter, X, Y, cx, cy, uFlags);

            Control control = Control.FromHandle(hWnd.Handle);
            if (control == null)
                return false;

            if (hWndInsertAfter == HWND_TOP)
                control.BringToFront();
            if ((uFlags & SWP_NOACTIVATE) == 0 && control is Form)
                ((Form)control).Activate();
            return true;
        }

        [DllImport("user32.dll")]
        private static extern IntPtr GetDesktopWindow();

        [DllImport("user32.dll", EntryPoint = "LoadCursor", CharSet = CharSet.Auto)]
        private static extern IntPtr NativeLoadCursor(IntPtr hInstance, int lpCursorName);

        [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
        private static extern IntPtr NativeSendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", EntryPoint = "SetWindowPos")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool NativeSetWindowPos(HandleRef hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool IsIconic(IntPtr hWnd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        #endregion

        #region Modules

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr LoadLibrary(string lpFileName);

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, ExactSpelling = true)]
        private static extern IntPtr GetProcAddress(IntPtr hModule, string procName);

        [DllImport("kernel32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool FreeLibrary(IntPtr hModule);

        #endregion

        #region Themes and buffered painting

        [DllImport("uxtheme.dll")]
        public static extern int GetThemeTransitionDuration(IntPtr hTheme, int iPartId, int iStateIdFrom, int iStateIdTo, int iPropId, out uint pdwDuration);

        [DllImport("uxtheme.dll")]
        public static extern int BufferedPaintInit();

        [DllImport("uxtheme.dll")]
        public static extern int BufferedPaintUnInit();

        [DllImport("uxtheme.dll")]
        public static extern int BufferedPaintStopAllAnimations(IntPtr hwnd);

        [DllImport("uxtheme.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool BufferedPaintRenderAnimation(IntPtr hwnd, IntPtr hdcTarget);

        [DllImport("uxtheme.dll")]
        public static extern IntPtr BeginBufferedAnimation(IntPtr hwnd, IntPtr hdcTarget, ref RECT rcTarget, BP_BUFFERFORMAT dwFormat, IntPtr pPaintParams, ref BP_ANIMATIONPARAMS pAnimationParams, out IntPtr phdcFrom, out IntPtr phdcTo);

        [DllImport("uxtheme.dll")]
        public static extern int EndBufferedAnimation(IntPtr hbpAnimation, [MarshalAs(UnmanagedType.Bool)] bool fUpdateTarget);

        #endregion
    }
}
