using System;
using System.Collections.Generic;
using System.IO;

namespace TypingFireworks
{
    /// <summary>
    /// What the tray menu sets, kept as key=value lines in TypingFireworks\settings.ini under the
    /// user's AppData folder.
    /// </summary>
    public sealed class Settings
    {
        /// <summary>Volumes in percent; the tray's three volume items take them in order.</summary>
        public static readonly int[] VolumeChoices = { 35, 70, 100 };

        public bool Paused;
        public bool Sound = true;
        public int Volume = VolumeChoices[1];
        public int Strength = 2;
        public EffectStyle Style = EffectStyle.Fireworks;
        public bool Letters = true;
        public bool QuietFullscreen = true;
        public AutostartMark AutostartMark = AutostartMark.None;

        readonly string path;

        public Settings(string path)
        {
            this.path = path;
        }

        public static string DefaultPath
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "TypingFireworks", "settings.ini");
            }
        }

        /// <summary>A missing file, or a value that does not read, keeps its default.</summary>
        public static Settings Load(string path)
        {
            var s = new Settings(path);
            if (!File.Exists(path)) return s;
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string line in File.ReadAllLines(path))
            {
                int eq = line.IndexOf('=');
                if (eq > 0) values[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
            s.Paused = Bool(values, "paused", s.Paused);
            s.Sound = Bool(values, "sound", s.Sound);
            s.Letters = Bool(values, "letters", s.Letters);
            s.QuietFullscreen = Bool(values, "quietFullscreen", s.QuietFullscreen);
            s.Volume = Int(values, "volume", 0, 100, s.Volume);
            s.Strength = Int(values, "strength", 1, 3, s.Strength);
            s.AutostartMark = (AutostartMark)Int(values, "autostart", (int)AutostartMark.None, (int)AutostartMark.Done, (int)s.AutostartMark);
            string v;
            EffectStyle style;
            if (values.TryGetValue("style", out v) && EffectStyles.TryParse(v, out style)) s.Style = style;
            return s;
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, new[]
            {
                "paused=" + Paused,
                "sound=" + Sound,
                "volume=" + Volume,
                "strength=" + Strength,
                "style=" + EffectStyles.Key(Style),
                "letters=" + Letters,
                "quietFullscreen=" + QuietFullscreen,
                "autostart=" + (int)AutostartMark
            });
        }

        static bool Bool(Dictionary<string, string> values, string key, bool fallback)
        {
            string v;
            bool b;
            return values.TryGetValue(key, out v) && bool.TryParse(v, out b) ? b : fallback;
        }

        static int Int(Dictionary<string, string> values, string key, int min, int max, int fallback)
        {
            string v;
            int n;
            return values.TryGetValue(key, out v) && int.TryParse(v, out n) && n >= min && n <= max ? n : fallback;
        }
    }
}
