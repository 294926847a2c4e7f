using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace TypingFireworks
{
    /// <summary>
    /// A low-level keyboard hook: every keystroke in any program, handed to the UI thread.
    /// </summary>
    sealed class KeyboardHook : IDisposable
    {
        readonly ISynchronizeInvoke ui;
        readonly Action<RawKey> onKey;
        // Kept in a field so the collector does not take the delegate while Windows still calls it.
        readonly Native.LowLevelKeyboardProc proc;
        IntPtr handle;

        public KeyboardHook(ISynchronizeInvoke ui, Action<RawKey> onKey)
        {
            this.ui = ui;
            this.onKey = onKey;
            proc = Hook;
            handle = Native.SetWindowsHookExW(Native.WH_KEYBOARD_LL, proc, Marshal.GetHINSTANCE(typeof(KeyboardHook).Module), 0);
            if (handle == IntPtr.Zero) throw new Win32Exception(Marshal.GetLastWin32Error());
        }

        // Windows waits on this procedure before the key goes anywhere, so it only hands the key on.
        IntPtr Hook(int code, IntPtr wParam, IntPtr lParam)
        {
            if (code >= 0)
            {
                var k = (Native.KBDLLHOOKSTRUCT)Marshal.PtrToStructure(lParam, typeof(Native.KBDLLHOOKSTRUCT));
                var key = new RawKey
                {
                    VKey = (int)k.vkCode,
                    MakeCode = (int)k.scanCode,
                    E0 = (k.flags & Native.LLKHF_EXTENDED) != 0,
                    Break = (k.flags & Native.LLKHF_UP) != 0
                };
                ui.BeginInvoke(onKey, new object[] { key });
            }
            return Native.CallNextHookEx(handle, code, wParam, lParam);
        }

        public void Dispose()
        {
            if (handle == IntPtr.Zero) return;
            Native.UnhookWindowsHookEx(handle);
            handle = IntPtr.Zero;
        }
    }
}
