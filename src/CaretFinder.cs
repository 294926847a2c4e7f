using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace TypingFireworks
{
    /// <summary>Where a stroke lands: the caret's middle, its height, and who told us.</summary>
    public sealed class CaretInfo
    {
        public Point Point;
        public int Height;
        public string Source;
    }

    /// <summary>
    /// Finds the caret of whatever program has the keyboard: the Win32 caret first, then UI
    /// Automation, then the mouse pointer.
    /// </summary>
    sealed class CaretFinder
    {
        // A stroke waits on these, so they stay short; a slow program's caret is given up on.
        const int CaretTimeoutMs = 60;
        const int PasswordTimeoutMs = 40;

        readonly UiaHelper uia;

        public CaretFinder(UiaHelper uia)
        {
            this.uia = uia;
        }

        public CaretInfo Find(out bool password)
        {
            password = false;
            var gui = new Native.GUITHREADINFO { cbSize = Marshal.SizeOf(typeof(Native.GUITHREADINFO)) };
            if (Native.GetGUIThreadInfo(0, ref gui) && gui.hwndCaret != IntPtr.Zero)
            {
                Native.RECT r = gui.rcCaret;
                var p = new Native.POINT { X = r.Left, Y = r.Top };
                Native.ClientToScreen(gui.hwndCaret, ref p);
                int h = r.Bottom - r.Top;
                UiaHelper.Answer pw = uia.Query(false, PasswordTimeoutMs);
                password = pw != null && pw.IsPassword;
                return new CaretInfo { Point = new Point(p.X, p.Y + h / 2), Height = h, Source = "caret" };
            }

            UiaHelper.Answer a = uia.Query(true, CaretTimeoutMs);
            if (a != null)
            {
                password = a.IsPassword;
                if (a.Caret != null) return a.Caret;
                if (a.Editable && a.Element != null) return a.Element;
            }
            return new CaretInfo { Point = Cursor.Position, Height = 0, Source = "mouse" };
        }

        /// <summary>
        /// A window other than the desktop and the shell is in front and covers its whole screen.
        /// </summary>
        public static bool FullScreenInFront()
        {
            IntPtr w = Native.GetForegroundWindow();
            if (w == IntPtr.Zero || w == Native.GetDesktopWindow() || w == Native.GetShellWindow()) return false;
            Native.RECT r;
            if (!Native.GetWindowRect(w, out r)) return false;
            Rectangle rect = Rectangle.FromLTRB(r.Left, r.Top, r.Right, r.Bottom);
            return rect.Contains(Screen.FromRectangle(rect).Bounds);
        }
    }
}
