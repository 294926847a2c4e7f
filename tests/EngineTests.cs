using System.Drawing;
using System.Linq;
using Xunit;

namespace TypingFireworks.Tests
{
    /// <summary>
    /// Runs the engine against a real World and Effects, with no window or display.
    /// </summary>
    public class EngineTests
    {
        static readonly PointF At = new PointF(400, 300);
        static readonly RectangleF Screen = new RectangleF(0, 0, 1280, 800);

        readonly World world = new World();
        readonly Engine engine;

        public EngineTests()
        {
            engine = new Engine(new Effects(world, new GlyphCache(), 1), 1);
        }

        BurstSound Type(string letter)
        {
            return engine.Stroke(StrokeKind.Letter, letter, At, 20, 1, Screen);
        }

        static RawKey Down(int vk) { return new RawKey { VKey = vk }; }
        static RawKey Up(int vk) { return new RawKey { VKey = vk, Break = true }; }

        [Fact]
        public void A_letter_pops_at_the_caret_and_counts()
        {
            string text;
            // With no shift or caps lock held, the letter key reads lowercase.
            Assert.Equal(StrokeKind.Letter, engine.Classify(Down('H'), out text));
            Assert.Equal("h", text);

            Assert.Equal(BurstSound.Pop, Type(text));
            Assert.Contains(world.Particles, p => p.Kind == PKind.Glyph);
            Assert.Contains(world.Particles, p => p.Kind == PKind.Shard);
            Assert.Equal(1, engine.Letters);
        }

        [Fact]
        public void Keys_read_as_a_US_layout_with_shift_and_caps_lock()
        {
            string text;
            // Shift and caps lock state carry over between Classify calls, so the order matters:
            // the release below must come before the caps lock part.
            engine.Classify(Down(VK.LShift), out text);
            engine.Classify(Down('A'), out text);
            Assert.Equal("A", text);
            engine.Classify(Down('1'), out text);
            Assert.Equal("!", text);
            // 0xBA is the semicolon key on a US layout; with shift it gives a colon.
            engine.Classify(Down(0xBA), out text);
            Assert.Equal(":", text);
            engine.Classify(Up(VK.LShift), out text);

            engine.Classify(Down(VK.Capital), out text);
            engine.Classify(Down('A'), out text);
            Assert.Equal("A", text);
            // With caps lock on, shift flips letters back to lowercase.
            engine.Classify(Down(VK.RShift), out text);
            engine.Classify(Down('A'), out text);
            Assert.Equal("a", text);
            // 0x67 is keypad 7, which shift held here does not change.
            engine.Classify(Down(0x67), out text);
            Assert.Equal("7", text);

            // A packet key carries its character in MakeCode, and that character becomes the text
            // as it is.
            Assert.Equal(StrokeKind.Letter, engine.Classify(new RawKey { VKey = VK.Packet, MakeCode = '한' }, out text));
            Assert.Equal("한", text);
        }

        [Fact]
        public void Modifiers_shortcuts_and_other_keys_make_no_stroke()
        {
            string text;
            // A key release never makes a stroke.
            Assert.Equal(StrokeKind.None, engine.Classify(Up('A'), out text));
            Assert.Equal(StrokeKind.None, engine.Classify(Down(VK.Hangul), out text));
            Assert.Equal(StrokeKind.None, engine.Classify(Down(0x70), out text)); // F1
            // While Control is held, letters and Enter make no stroke; once it is released below,
            // Enter counts again.
            Assert.Equal(StrokeKind.None, engine.Classify(Down(VK.LControl), out text));
            Assert.Equal(StrokeKind.None, engine.Classify(Down('C'), out text));
            Assert.Equal(StrokeKind.None, engine.Classify(Down(VK.Return), out text));
            engine.Classify(Up(VK.LControl), out text);
            Assert.Equal(StrokeKind.Enter, engine.Classify(Down(VK.Return), out text));
            Assert.Equal(StrokeKind.Erase, engine.Classify(Down(VK.Delete), out text));
            // Tab counts as a space.
            Assert.Equal(StrokeKind.Space, engine.Classify(Down(VK.Tab), out text));
        }

        [Fact]
        public void Combo_shows_from_five_bursts_milestones_and_maxes_once()
        {
            // Tag 1 is absent for four bursts and appears at the fifth; the tenth brings a Boom
            // and tag 3, the hundredth a Boom and tag 5.
            for (int i = 1; i <= 4; i++) Type("a");
            Assert.DoesNotContain(world.Particles, p => p.Tag == 1);
            Type("a");
            Assert.Contains(world.Particles, p => p.Tag == 1);
            for (int i = 6; i <= 9; i++) Type("a");
            Assert.Equal(BurstSound.Boom, Type("a"));
            Assert.Contains(world.Particles, p => p.Tag == 3);

            for (int i = 11; i <= 99; i++) Type("a");
            Assert.DoesNotContain(world.Particles, p => p.Tag == 5);
            Assert.Equal(BurstSound.Boom, Type("a"));
            Assert.Contains(world.Particles, p => p.Tag == 5);
            // Once tag 5 is removed, later bursts do not bring it back.
            world.RemoveTag(5);
            Type("a");
            Assert.DoesNotContain(world.Particles, p => p.Tag == 5);
        }

        [Fact]
        public void A_pause_ends_the_combo()
        {
            // Between Next(1.4) and the checks, 1.4 s after still counts and 1.6 s after does not,
            // so the combo ends somewhere in that gap.
            var combo = new ComboTracker();
            Assert.Equal(1, combo.Next(0));
            Assert.Equal(2, combo.Next(1.4));
            Assert.Equal(2, combo.Current(2.8));
            Assert.Equal(0, combo.Current(3));
            Assert.Equal(1, combo.Next(3));
        }

        [Fact]
        public void Now_and_then_a_letter_is_a_critical_hit()
        {
            BurstSound s = BurstSound.Pop;
            // A critical hit comes by chance, so up to 300 tries are allowed.
            for (int i = 0; i < 300 && s != BurstSound.Crack; i++)
            {
                world.Step(2); // a pause between letters keeps milestones out
                s = Type("a");
            }
            Assert.Equal(BurstSound.Crack, s);
            // A critical hit also freezes and shakes the world and adds tag 4.
            Assert.True(world.FreezeLeft > 0);
            Assert.True(world.ShakeLeft() > 0);
            Assert.Contains(world.Particles, p => p.Tag == 4);
        }

        [Fact]
        public void Space_joins_the_line_and_erase_takes_its_last_entry()
        {
            Type("a");
            Assert.Equal(BurstSound.Pop, engine.Stroke(StrokeKind.Space, null, At, 20, 1, Screen));
            Type("b");
            Assert.Equal(new[] { "a", " ", "b" }, engine.Line);

            world.Particles.Clear();
            Assert.Equal(BurstSound.Crumble, engine.Stroke(StrokeKind.Erase, null, At, 20, 1, Screen));
            Assert.Equal(new[] { "a", " " }, engine.Line);
            Assert.Contains(world.Particles, p => p.Kind == PKind.Shard);

            engine.Line.Clear();
            world.Particles.Clear();
            // On an empty line erase still crumbles, but with chunks in place of shards.
            Assert.Equal(BurstSound.Crumble, engine.Stroke(StrokeKind.Erase, null, At, 20, 1, Screen));
            Assert.Contains(world.Particles, p => p.Kind == PKind.Chunk);
        }

        [Fact]
        public void Enter_blasts_the_line_and_counts_the_blast()
        {
            Type("h");
            Type("i");
            Assert.Equal(BurstSound.Boom, engine.Stroke(StrokeKind.Enter, null, At, 20, 1, Screen));
            Assert.Empty(engine.Line);
            Assert.Equal(1, engine.Booms);
            Assert.Contains(world.Particles, p => p.Tag == 2);
            // Each entry of the line flies as a glyph at scale 1.3; the exact double comparison
            // holds only while that value is set as it is.
            Assert.Equal(2, world.Particles.Count(p => p.Kind == PKind.Glyph && p.Scale0 == 1.3));
        }
    }
}
