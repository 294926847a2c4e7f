using System.IO;
using Xunit;

namespace TypingFireworks.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// The folder is never created here, so the first Load sees a missing file.
        /// </summary>
        readonly string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "settings.ini");

        [Fact]
        public void Settings_are_kept_across_restarts()
        {
            var s = Settings.Load(path);
            s.Paused = true;
            s.Sound = false;
            s.Volume = Settings.VolumeChoices[2];
            s.Strength = 3;
            s.Style = EffectStyle.Sakura;
            s.Letters = false;
            s.QuietFullscreen = false;
            s.AutostartMark = AutostartMark.Done;
            s.Save();

            var t = Settings.Load(path);
            Assert.True(t.Paused);
            Assert.False(t.Sound);
            Assert.Equal(Settings.VolumeChoices[2], t.Volume);
            Assert.Equal(3, t.Strength);
            Assert.Equal(EffectStyle.Sakura, t.Style);
            Assert.False(t.Letters);
            Assert.False(t.QuietFullscreen);
            Assert.Equal(AutostartMark.Done, t.AutostartMark);
        }

        [Fact]
        public void A_missing_file_or_a_value_that_does_not_read_keeps_the_default()
        {
            var fresh = Settings.Load(path);
            Assert.Equal(Settings.VolumeChoices[1], fresh.Volume);
            Assert.Equal(AutostartMark.None, fresh.AutostartMark);

            // Load does not create the folder, so the test makes it before writing.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Each value that does not read falls back to its own default alone; strength 9 is out
            // of range and gives 2, while the valid letters=False still applies.
            File.WriteAllLines(path, new[] { "sound=maybe", "strength=9", "style=neon", "volume=x", "autostart=7", "letters=False" });
            var s = Settings.Load(path);
            Assert.True(s.Sound);
            Assert.Equal(2, s.Strength);
            Assert.Equal(EffectStyle.Fireworks, s.Style);
            Assert.Equal(Settings.VolumeChoices[1], s.Volume);
            Assert.Equal(AutostartMark.None, s.AutostartMark);
            Assert.False(s.Letters);
        }
    }
}
