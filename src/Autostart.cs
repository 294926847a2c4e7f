using System;
using Microsoft.Win32;

namespace TypingFireworks
{
    /// <summary>
    /// "Start with Windows": a value in the current user's Run key naming the exe.
    /// </summary>
    public static class Autostart
    {
        const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
        const string ValueName = "TypingFireworks";

        public static bool IsEnabled(string exe)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RunKey))
            {
                string v = key == null ? null : key.GetValue(ValueName) as string;
                return v != null && string.Equals(v.Trim().Trim('"'), exe, StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>Returns false when the registry refuses the change.</summary>
        public static bool Set(string exe, bool on)
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RunKey))
                {
                    if (on) key.SetValue(ValueName, "\"" + exe + "\"");
                    else key.DeleteValue(ValueName, false);
                }
                return true;
            }
            catch (Exception e) when (e is UnauthorizedAccessException || e is System.Security.SecurityException || e is System.IO.IOException)
            {
                return false;
            }
        }
    }
}
