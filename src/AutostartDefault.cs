namespace TypingFireworks
{
    /// <summary>
    /// Autostart is on by default: the first start turns it on once, and the user's own toggle
    /// settles it for good.
    /// </summary>
    public static class AutostartDefault
    {
        /// <summary>
        /// At the first start (mark None) turns autostart on and marks it Pending. Returns true
        /// when it did, so the App can say so in a balloon.
        /// </summary>
        public static bool Apply(Settings settings, string exe)
        {
            if (settings.AutostartMark != AutostartMark.None) return false;
            bool on = Autostart.Set(exe, true);
            settings.AutostartMark = AutostartMark.Pending;
            settings.Save();
            return on;
        }

        /// <summary>Called before the user's own toggle, so that the default never comes back.</summary>
        public static void Settle(Settings settings)
        {
            if (settings.AutostartMark == AutostartMark.Done) return;
            settings.AutostartMark = AutostartMark.Done;
            settings.Save();
        }
    }
}
