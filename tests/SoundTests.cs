using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace TypingFireworks.Tests
{
    /// <summary>Through the winmm stand-in, which writes what it plays to WINMM_STUB_OUT.</summary>
    public class SoundTests
    {
        [Fact]
        public void Sounds_overlap_on_a_small_pool_of_voices_at_their_gain()
        {
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Environment.SetEnvironmentVariable("WINMM_STUB_OUT", file);
            var sounds = new BurstSounds();
            using (var engine = new SoundEngine())
            {
                // Seven long sounds at once: six voices, and the seventh takes the oldest.
                engine.Play(sounds.Pop, 0.5);
                for (int i = 0; i < 6; i++) engine.Play(sounds.Boom, 2);
                var clock = Stopwatch.StartNew();
                while (engine.Played < 7 && clock.ElapsedMilliseconds < 3000) System.Threading.Thread.Sleep(10);
                Assert.Equal(7, engine.Played);
                Assert.False(engine.Broken);
            }
            byte[] pcm = File.ReadAllBytes(file);
            Assert.Equal((sounds.Pop.Length + 6 * sounds.Boom.Length) * 2, pcm.Length);
            for (int i = 0; i < sounds.Pop.Length; i++)
                Assert.Equal((short)(sounds.Pop[i] * 0.5), BitConverter.ToInt16(pcm, i * 2));
            // Gain is capped at 1.
            Assert.Equal(sounds.Boom[1000], BitConverter.ToInt16(pcm, (sounds.Pop.Length + 1000) * 2));
        }
    }
}
