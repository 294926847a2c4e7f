namespace TypingFireworks
{
    /// <summary>
    /// A keystroke as the hook sees it: virtual key, scan code, extended flag and key-up flag.
    /// </summary>
    public struct RawKey
    {
        public int VKey;
        public int MakeCode;
        /// <summary>
        /// Set for keys sent with the E0 extended prefix.
        /// </summary>
        public bool E0;
        /// <summary>
        /// True for key-up, false for key-down.
        /// </summary>
        public bool Break;
    }

    /// <summary>What a stroke is for. The engine never sees a window, a balloon or a sound card.</summary>
    public enum StrokeKind { None, Letter, Space, Erase, Enter }

    /// <summary>
    /// What one particle is drawn as.
    /// </summary>
    public enum PKind
    {
        Puff, Ring, Chunk, Shard, Glyph, Spark, Ember, Flash, Label
    }

    public static class VK
    {
        public const int Back = 0x08;
        public const int Tab = 0x09;
        public const int Return = 0x0D;
        public const int Shift = 0x10;
        public const int Control = 0x11;
        public const int Menu = 0x12;
        public const int Capital = 0x14;
        /// <summary>
        /// The same code is used for Kana on Japanese layouts.
        /// </summary>
        public const int Hangul = 0x15;
        public const int Space = 0x20;
        public const int Delete = 0x2E;
        public const int LWin = 0x5B;
        public const int RWin = 0x5C;
        public const int LShift = 0xA0;
        public const int RShift = 0xA1;
        public const int LControl = 0xA2;
        public const int RControl = 0xA3;
        public const int LMenu = 0xA4;
        public const int RMenu = 0xA5;
        /// <summary>
        /// Carries Unicode characters injected through SendInput rather than a physical key.
        /// </summary>
        public const int Packet = 0xE7;
    }
}
