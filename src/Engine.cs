using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;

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

    /// <summary>Which burst sound a stroke wants.</summary>
    public enum BurstSound { None, Pop, Crack, Crumble, Boom }

    /// <summary>
    /// Turns keystrokes into strokes and strokes into bursts: keeps the held modifiers, the line
    /// typed so far, the combo and the counts.
    /// </summary>
    public sealed class Engine
    {
        // The digit row with Shift on a US layout, 0 to 9.
        const string ShiftedDigits = ")!@#$%^&*(";

        readonly Effects effects;
        readonly Random rnd;
        readonly ComboTracker combo = new ComboTracker();
        readonly Stopwatch clock = Stopwatch.StartNew();
        readonly List<string> line = new List<string>();
        readonly HashSet<int> held = new HashSet<int>();
        bool capsLock;

        public long Letters { get; private set; }
        public long Booms { get; private set; }
        public IList<string> Line { get { return line; } }

        public Engine(Effects effects, int seed)
        {
            this.effects = effects;
            rnd = new Random(seed);
        }

        public StrokeKind Classify(RawKey key, out string text)
        {
            text = null;
            int vk = key.VKey;
            switch (vk)
            {
                case VK.Shift: case VK.LShift: case VK.RShift:
                case VK.Control: case VK.LControl: case VK.RControl:
                case VK.Menu: case VK.LMenu: case VK.RMenu:
                case VK.LWin: case VK.RWin:
                    if (key.Break) held.Remove(vk); else held.Add(vk);
                    return StrokeKind.None;
            }
            if (key.Break) return StrokeKind.None;
            if (vk == VK.Capital) { capsLock = !capsLock; return StrokeKind.None; }
            // A key pressed with Control, Alt or Win is a shortcut, not typing.
            if (Held(VK.Control, VK.LControl, VK.RControl) || Held(VK.Menu, VK.LMenu, VK.RMenu) || Held(VK.LWin, VK.RWin))
                return StrokeKind.None;
            switch (vk)
            {
                case VK.Back: case VK.Delete: return StrokeKind.Erase;
                case VK.Return: return StrokeKind.Enter;
                case VK.Space: case VK.Tab: return StrokeKind.Space;
                case VK.Packet:
                    text = ((char)key.MakeCode).ToString();
                    return StrokeKind.Letter;
            }
            text = UsLayout(vk, Held(VK.Shift, VK.LShift, VK.RShift));
            return text == null ? StrokeKind.None : StrokeKind.Letter;
        }

        bool Held(params int[] keys)
        {
            foreach (int k in keys) if (held.Contains(k)) return true;
            return false;
        }

        string UsLayout(int vk, bool shift)
        {
            if (vk >= 'A' && vk <= 'Z')
                return ((char)(shift != capsLock ? vk : vk + 32)).ToString();
            if (vk >= '0' && vk <= '9')
                return (shift ? ShiftedDigits[vk - '0'] : (char)vk).ToString();
            if (vk >= 0x60 && vk <= 0x69) return ((char)('0' + vk - 0x60)).ToString();
            switch (vk)
            {
                case 0x6A: return "*";
                case 0x6B: return "+";
                case 0x6D: return "-";
                case 0x6E: return ".";
                case 0x6F: return "/";
                case 0xBA: return shift ? ":" : ";";
                case 0xBB: return shift ? "+" : "=";
                case 0xBC: return shift ? "<" : ",";
                case 0xBD: return shift ? "_" : "-";
                case 0xBE: return shift ? ">" : ".";
                case 0xBF: return shift ? "?" : "/";
                case 0xC0: return shift ? "~" : "`";
                case 0xDB: return shift ? "{" : "[";
                case 0xDC: return shift ? "|" : "\\";
                case 0xDD: return shift ? "}" : "]";
                case 0xDE: return shift ? "\"" : "'";
            }
            return null;
        }

        /// <summary>
        /// Bursts one stroke at the caret and returns the sound that fits it.
        /// </summary>
        public BurstSound Stroke(StrokeKind kind, string text, PointF at, double caretHeight, double scale, RectangleF screen)
        {
            switch (kind)
            {
                case StrokeKind.Letter:
                    int n = combo.Next(clock.Elapsed.TotalSeconds);
                    bool critical = rnd.NextDouble() < Effects.CritChance;
                    effects.Letter(at, caretHeight, scale, text, n, critical);
                    if (critical) effects.Critical(at, caretHeight, scale);
                    effects.ComboLabel(at, caretHeight, scale, n);
                    effects.Milestone(at, caretHeight, scale, n);
                    bool max = Effects.IsMax(n) && !Effects.IsMax(n - 1);
                    if (max) effects.MaxBurst(at, caretHeight, scale, screen, n);
                    line.Add(text);
                    Letters++;
                    if (max || Effects.IsMilestone(n)) return BurstSound.Boom;
                    return critical ? BurstSound.Crack : BurstSound.Pop;
                case StrokeKind.Space:
                    effects.Space(at, scale);
                    line.Add(" ");
                    return BurstSound.Pop;
                case StrokeKind.Erase:
                    string last = null;
                    if (line.Count > 0)
                    {
                        last = line[line.Count - 1];
                        line.RemoveAt(line.Count - 1);
                    }
                    effects.Erase(at, caretHeight, scale, last);
                    return BurstSound.Crumble;
                case StrokeKind.Enter:
                    effects.Boom(at, caretHeight, scale, line, combo.Current(clock.Elapsed.TotalSeconds));
                    line.Clear();
                    Booms++;
                    return BurstSound.Boom;
            }
            return BurstSound.None;
        }
    }

    /// <summary>
    /// Counts letters typed without a pause between them.
    /// </summary>
    public sealed class ComboTracker
    {
        /// <summary>A longer pause than this between two letters ends the combo.</summary>
        public const double Pause = 1.5;

        double last = double.NegativeInfinity;
        int combo;

        /// <summary>Counts a letter typed at the given time in seconds and returns the combo.</summary>
        public int Next(double now)
        {
            combo = Current(now) + 1;
            last = now;
            return combo;
        }

        /// <summary>The combo as it stands at the given time: 0 once the pause has passed.</summary>
        public int Current(double now)
        {
            return now - last <= Pause ? combo : 0;
        }

        /// <summary>0 to 3 as the combo climbs toward Effects.MaxCombo.</summary>
        public static int Tier(int combo)
        {
            if (combo >= 80) return 3;
            if (combo >= 50) return 2;
            if (combo >= 20) return 1;
            return 0;
        }
    }
}
