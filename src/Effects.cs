/*
 * Turns typing events into particle effects in a shared World: a letter pop and shatter, a space,
 * an erase, the line blast with its word, the combo counter, milestones and critical hits. Each
 * public entry point adds a base of flashes, rings and shards, then offers the current Style a
 * skin beat through a Decor method, which returns true when it replaced the generic burst. One
 * seeded Random drives every jitter, so the same seed and call order repeat the same draws. hue,
 * styleStep and the Slash cut fields carry state from one call to the next. Text labels come from
 * the GlyphCache and use tags 1 to 4, so each new one can clear its predecessor.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace TypingFireworks
{
    // The look of each skin: which words its blasts get, and one-off beats
    // that replace a particle burst when one reads better.
    public sealed partial class Effects
    {
        // One letter typed.
        public const double LetterPop = 0.07;
        /// <summary>
        /// Upper bound for milestones, threshold of IsMax, and the smallest number the MAX subtitle
        /// shows.
        /// </summary>
        public const int MaxCombo = 100;
        /// <summary>
        /// Delay step between successive strokes or props, and the pop time of a blade.
        /// </summary>
        const double Hit = 0.05;

        /// <summary>
        /// Slash skin colours: Steel for blade outlines, rings and some glints; BladeCore for the
        /// bright core.
        /// </summary>
        static readonly Color Steel = Color.FromArgb(255, 170, 215, 255);
        static readonly Color BladeCore = Color.FromArgb(255, 242, 249, 255);
        /// <summary>
        /// Manga ink and paper; Paper is also the Manga flash colour and the second colour of the
        /// Slash glints.
        /// </summary>
        static readonly Color Ink = Color.FromArgb(255, 24, 18, 32);
        static readonly Color Paper = Color.FromArgb(255, 255, 255, 255);
        /// <summary>
        /// Fill, highlight and outline for the menace marks and for the Manga words and milestone
        /// title.
        /// </summary>
        static readonly Color MenaceFill = Color.FromArgb(255, 168, 64, 232);
        static readonly Color MenaceLight = Color.FromArgb(255, 236, 206, 255);
        static readonly Color MenaceEdge = Color.FromArgb(255, 30, 0, 48);
        /// <summary>
        /// Four sakura shades; Blossom[2] is the sakura ring colour, and flowers use the first two.
        /// </summary>
        static readonly Color[] Blossom = { Color.FromArgb(255, 255, 183, 201), Color.FromArgb(255, 255, 214, 226), Color.FromArgb(255, 255, 150, 182), Color.FromArgb(255, 255, 232, 238) };
        /// <summary>
        /// Six of the 24 palette hues, every fourth one, which the Pixel skin cycles through.
        /// </summary>
        static readonly int[] RetroHues = { 0, 4, 8, 12, 16, 20 };

        readonly World world;
        readonly GlyphCache glyphs;
        readonly Random rnd;
        /// <summary>
        /// Cursor into the 24-hue palette, advanced by NextHue.
        /// </summary>
        int hue;
        /// <summary>
        /// Slash cut state set by PickCut: the angle in radians, a point on the line, and, for line
        /// blasts, the caret.
        /// </summary>
        double cut;
        PointF cutAt;
        PointF cutEnd;
        public EffectStyle Style;
        /// <summary>
        /// Counts StyleHue calls; the Pixel case of LetterDecor also reads it to offset square
        /// hues.
        /// </summary>
        int styleStep;
        /// <summary>
        /// Strength multiplier applied to counts, speeds and sizes; at 0, several spark and petal
        /// loops run zero times.
        /// </summary>
        public double Intensity = 1;
        /// <summary>
        /// When false, every glyphs.Glyph lookup is skipped and letters fall back to plain chunks.
        /// </summary>
        public bool ShowLetters = true;

        public Effects(World world, GlyphCache glyphs, int seed)
        {
            this.world = world;
            this.glyphs = glyphs;
            // A fixed seed repeats the same sequence of random draws.
            rnd = new Random(seed);
            // The starting hue is random within 0..23.
            hue = rnd.Next(24);
        }

        public int NextHue()
        {
            // Wraps from 23 back to 0; the first call returns the hue after the random start.
            hue = (hue + 1) % 24;
            return hue;
        }

        // Glyph size from the caret height, kept even.
        public int GlyphPx(double caretHeight, double scale)
        {
            // Example: caretHeight 24 at scale 1 and Intensity 1 gives want 34.8, which lies
            // within 22..64; 34.8 / 2 rounds to 17, giving 34. With no caret height, 30 * scale is
            // used. Intensity 0 shrinks the size by 15%, and the result is at least 12.
            double want = caretHeight > 0 ? caretHeight * 1.45 : 30 * scale;
            double px = Math.Max(22 * scale, Math.Min(64 * scale, want)) * (0.85 + 0.15 * Intensity);
            return Math.Max(12, (int)Math.Round(px / 2) * 2);
        }

        double Rand(double a, double b)
        {
            // Uniform between a and b, with one draw from rnd per call.
            return a + rnd.NextDouble() * (b - a);
        }

        // The typed letter pops, then breaks into shards; without a glyph it
        // throws plain chunks.
        public void Letter(PointF at, double caretHeight, double scale, string text, int combo, bool critical = false)
        {
            // StyleHue advances styleStep on every letter, before the Pixel case of LetterDecor
            // reads it.
            int h = StyleHue();
            int px = GlyphPx(caretHeight, scale);
            int tier = ComboTracker.Tier(combo);
            double intensity = Intensity;
            bool pixel = Style == EffectStyle.Pixel;
            // The glyph is skipped for null text or with letters off, and a null result from the
            // cache leads to the chunk fallback below.
            GlyphArt art = text != null && ShowLetters ? glyphs.Glyph(text, px, h, pixel ? 4 : 0) : null;
            // PickCut must run before the shards, because Split reads the cut it stores, and
            // before LetterDecor, whose Slash case strokes along it.
            if (Style == EffectStyle.Slash)
                PickCut(at, false);
            if (art != null)
            {
                // The whole glyph lives for the pop plus any freeze still running, popping from
                // 1.8 (2.7 on a critical) down to 1 over LetterPop; the shards below are delayed
                // by LetterPop.
                world.Add(new Particle { Kind = PKind.Glyph, X = at.X, Y = at.Y, Sprite = art.Whole, Life = LetterPop + world.FreezeLeft, Scale0 = critical ? 2.7 : 1.8, Scale1 = 1, PopTime = LetterPop, Unfrozen = true });
                foreach (GlyphPiece piece in art.Pieces)
                {
                    // Each shard flies outward along its offset from the glyph centre. A piece
                    // within 0.5 of the centre has no direction, so it takes a random one with dy
                    // in -1..0, never downward.
                    double d = Math.Sqrt(piece.OffX * piece.OffX + piece.OffY * piece.OffY);
                    double dx = d > 0.5 ? piece.OffX / d : Rand(-1, 1);
                    double dy = d > 0.5 ? piece.OffY / d : Rand(-1, 0);
                    double sp = Rand(140, 460) * scale * intensity * (critical ? 2 : 1);
                    // An upward kick is subtracted from Vy on top of the outward speed. Criticals
                    // double the speed, raise the kick by 40%, spin 1.8 times faster and live 15%
                    // longer; Pixel shards never spin.
                    var shard = new Particle { Kind = PKind.Shard, Sprite = piece.Sprite, X = at.X + piece.OffX, Y = at.Y + piece.OffY, Vx = dx * sp + Rand(-40, 40) * scale, Vy = dy * sp - Rand(160, 360) * scale * intensity * (critical ? 1.4 : 1), Spin = pixel ? 0 : Rand(-11, 11) * (critical ? 1.8 : 1), Gravity = 1700 * scale, Drag = 1.1, Life = Rand(0.5, 0.85) * (critical ? 1.15 : 1), Delay = LetterPop };
                    if (Style == EffectStyle.Slash)
                    {
                        // Split replaces the velocity just set, so Slash shards part across the
                        // cut instead. On a critical, the fresh spin from Split gets the 1.8
                        // factor again.
                        Split(shard, 150 * scale * intensity * (critical ? 2 : 1));
                        if (critical) shard.Spin *= 1.8;
                    }
                    world.Add(shard);
                }
            }
            else
            {
                // Fallback: about seven chunks, each 16–30% of px in size.
                Chunks(at, (int)Math.Round(7 * intensity), px * 0.16, px * 0.3, h, Rand(150, 420) * scale * intensity, scale, 0.5, 0.85);
            }
            // A skin that handled the letter returns here, so the generic sparks and ring below
            // run only for Fireworks and any style without a case.
            if (LetterDecor(at, px, tier, scale)) return;
            // Tier 2 at Intensity 1 gives 12 sparks, all in the upper fan between -0.95π and
            // -0.05π.
            int sparks = (int)Math.Round((6 + 3 * tier) * intensity);
            for (int i = 0; i < sparks; i++)
            {
                double an = Rand(-0.95 * Math.PI, -0.05 * Math.PI);
                double sp = Rand(240, 680) * scale * intensity;
                world.Add(new Particle { Kind = PKind.Spark, X = at.X, Y = at.Y, Vx = Math.Cos(an) * sp, Vy = Math.Sin(an) * sp, Width = Rand(1.4, 2.6) * scale, Gravity = 900 * scale, Drag = 2.5, Life = Rand(0.16, 0.38), Color = SparkColor(h) });
            }
            world.Add(new Particle { Kind = PKind.Ring, X = at.X, Y = at.Y, Size = 3 * scale, Size2 = (26 + 10 * tier) * scale * intensity, Width = 3 * scale, Life = 0.22, Color = Palette.Light(h) });
        }

        // Combo counter above the caret, from 5 on; milestones show their own title.
        public void ComboLabel(PointF at, double caretHeight, double scale, int combo)
        {
            // The old counter is cleared first, even when no new one follows: below 5, and on
            // milestones, which draw their own title with tag 3.
            world.RemoveTag(1);
            if (combo < 5 || IsMilestone(combo)) return;
            int tier = ComboTracker.Tier(combo);
            // Four fills, indexed by tier.
            Color[] fills = { Color.FromArgb(255, 255, 255, 255), Color.FromArgb(255, 255, 214, 64), Color.FromArgb(255, 255, 140, 40), Color.FromArgb(255, 255, 70, 170) };
            Color fill = fills[tier];
            // 17 scale-units at tier 0, plus 4 per tier.
            int px = (int)Math.Round((17 + 4 * tier) * scale);
            Sprite s = glyphs.Text(CounterText(combo, tier), px, fill, Color.White, Color.FromArgb(255, 40, 30, 50));
            if (s == null) return;
            // The label sits 1.25 glyph sizes plus 8 scale-units above the caret.
            double lift = GlyphPx(caretHeight, scale) * 1.25 + 8 * scale;
            world.Add(new Particle { Kind = PKind.Label, Tag = 1, Sprite = s, X = at.X, Y = at.Y - lift, Vy = -16 * scale, Scale0 = 1.5, Scale1 = 1, PopTime = 0.12, Life = 1.1, Unfrozen = true });
        }

        public static string CounterText(int combo, int tier)
        {
            // The '!' is added from tier 1 on.
            return combo + " 콤보" + (tier >= 1 ? "!" : "");
        }

        public static string MilestoneText(int combo, int level)
        {
            // One to three exclamation marks: min(3, level), so all levels from 3 up get three.
            return combo + " 콤보" + new string('!', Math.Min(3, level));
        }

        public static bool IsMilestone(int combo)
        {
            // True only for 10, 20, ... up to 100.
            return combo >= 10 && combo % 10 == 0 && combo <= MaxCombo;
        }

        public static int MilestoneLevel(int combo)
        {
            // combo / 10 clamped to 1..10: 20 gives 2, 100 gives 10, and anything under 20 gives
            // 1.
            return Math.Max(1, Math.Min(10, combo / 10));
        }

        public void Milestone(PointF at, double caretHeight, double scale, int combo)
        {
            if (!IsMilestone(combo)) return;
            int level = MilestoneLevel(combo);
            double intensity = Intensity;
            // grow is 1 at level 1, 2 at level 5 and 3.25 at level 10; it scales the flash, the
            // rings and the sparks.
            double grow = 1 + 0.25 * (level - 1);
            int h = StyleHue();
            // Only levels 3 and up shake.
            if (level >= 3)
                world.Shake((2 + 1.5 * level) * scale * intensity, 0.16 + 0.03 * level);
            world.Add(new Particle { Kind = PKind.Flash, X = at.X, Y = at.Y, Size = 10 * scale, Size2 = 70 * grow * scale * intensity, Life = 0.16, Unfrozen = true, Color = FlashColor() });
            // One ring at level 1, two at levels 2–3 and three from level 4. Each later ring is
            // larger, thinner, 0.06 s later and three hues on.
            int rings = Math.Min(3, 1 + level / 2);
            for (int i = 0; i < rings; i++)
                world.Add(new Particle { Kind = PKind.Ring, X = at.X, Y = at.Y, Size = 4 * scale, Size2 = (70 + 34 * i) * grow * scale * intensity, Width = (5 - i) * scale, Delay = 0.06 * i, Life = 0.42, Color = RingColor((h + 3 * i) % 24) });
            // A skin burst replaces the generic sparks; the title is added either way.
            if (!MilestoneDecor(at, level, grow, scale))
                MilestoneSparks(at, level, grow, h, scale);
            MilestoneLabel(at, caretHeight, scale, combo, level);
        }

        void MilestoneSparks(PointF at, int level, double grow, int h, double scale)
        {
            double intensity = Intensity;
            // Capped at 140, which level 10 at Intensity 1 reaches exactly; the speed grows with
            // sqrt(grow).
            int sparks = Math.Min(140, (int)((20 + 12 * level) * intensity));
            for (int i = 0; i < sparks; i++)
            {
                double an = 2 * Math.PI * i / sparks + Rand(-0.08, 0.08);
                double sp = Rand(360, 620) * Math.Sqrt(grow) * scale * intensity;
                world.Add(new Particle { Kind = PKind.Spark, X = at.X, Y = at.Y, Vx = Math.Cos(an) * sp, Vy = Math.Sin(an) * sp, Width = Rand(1.8, 3.2) * scale, Gravity = 520 * scale, Drag = 1.8, Life = Rand(0.4, 0.75), Color = i % 2 == 0 ? Palette.Fill((h + i) % 24) : SparkColor(h) });
            }
            // Embers start at level 2, six per level.
            int embers = level >= 2 ? (int)(6 * level * intensity) : 0;
            for (int i = 0; i < embers; i++)
            {
                double an = Rand(-0.9 * Math.PI, -0.1 * Math.PI);
                double sp = Rand(120, 360) * scale;
                world.Add(new Particle { Kind = PKind.Ember, X = at.X, Y = at.Y, Vx = Math.Cos(an) * sp, Vy = Math.Sin(an) * sp, Size = Rand(1.8, 3.4) * scale, Gravity = 160 * scale, Drag = 0.8, Life = Rand(0.9, 1.5), Color = Palette.Light((h + i) % 24) });
            }
        }

        void MilestoneLabel(PointF at, double caretHeight, double scale, int combo, int level)
        {
            Color[] fills = { Color.FromArgb(255, 255, 214, 64), Color.FromArgb(255, 255, 140, 40), Color.FromArgb(255, 255, 70, 170) };
            // Manga, Sakura and Slash have fixed fills. The others pick by (level - 1) / 3: levels
            // 1–3 take the first fill, 4–6 the second and 7–10 the third.
            Color fill = Style == EffectStyle.Manga ? MenaceFill
                : Style == EffectStyle.Sakura ? Color.FromArgb(255, 255, 112, 160)
                : Style == EffectStyle.Slash ? Color.FromArgb(255, 150, 210, 255)
                : fills[Math.Min(2, (level - 1) / 3)];
            // Size grows by 6 scale-units per level up to level 7: 32 at level 1 and 68 from level
            // 7 on.
            int px = (int)Math.Round((26 + 6 * Math.Min(level, 7)) * scale);
            Sprite s = glyphs.Text(MilestoneText(combo, level), px, fill, Color.White, Color.FromArgb(255, 40, 30, 50));
            if (s == null) return;
            // The previous title is removed only once a new sprite exists.
            world.RemoveTag(3);
            world.Add(new Particle { Kind = PKind.Label, Tag = 3, Sprite = s, X = at.X, Y = at.Y - (GlyphPx(caretHeight, scale) * 1.6 + 22 * scale), Vy = -34 * scale, Scale0 = 2.2, Scale1 = 1, PopTime = 0.16, Life = 1.1, Unfrozen = true });
        }

        public void Space(PointF at, double scale)
        {
            // A skin beat replaces the whole generic space effect.
            if (SpaceDecor(at, scale)) return;
            world.Add(new Particle { Kind = PKind.Ring, X = at.X, Y = at.Y, Size = 2 * scale, Size2 = 18 * scale * Intensity, Width = 2.2 * scale, Life = 0.2, Color = Color.FromArgb(255, 235, 235, 245) });
            for (int i = 0; i < 4; i++)
            {
                // Four embers alternate left and right, mostly rising.
                double side = i % 2 == 0 ? -1 : 1;
                world.Add(new Particle { Kind = PKind.Ember, X = at.X, Y = at.Y, Vx = side * Rand(60, 160) * scale, Vy = Rand(-60, 10) * scale, Size = Rand(1.2, 2.2) * scale, Gravity = 300 * scale, Drag = 3, Life = Rand(0.25, 0.4), Color = Color.FromArgb(255, 200, 200, 210) });
            }
        }

        // An erased letter crumbles and drops, with a grey puff.
        public void Erase(PointF at, double caretHeight, double scale, string erased)
        {
            int px = GlyphPx(caretHeight, scale);
            // Null and the "•" string skip the glyph; hue -1 is passed as is to both the glyph and
            // the chunk fallback.
            GlyphArt art = erased != null && erased != "•" && ShowLetters ? glyphs.Glyph(erased, px, -1, 0) : null;
            if (art != null)
            {
                foreach (GlyphPiece piece in art.Pieces)
                    world.Add(new Particle { Kind = PKind.Shard, Sprite = piece.Sprite, X = at.X + piece.OffX, Y = at.Y + piece.OffY, Vx = Rand(-70, 70) * scale, Vy = Rand(-90, 30) * scale, Spin = Rand(-6, 6), Gravity = 1500 * scale, Drag = 0.6, Life = Rand(0.45, 0.75) });
            }
            else
            {
                Chunks(at, 6, px * 0.12, px * 0.22, -1, Rand(60, 140) * scale, scale, 0.4, 0.7);
            }
            // A grey puff drifts up in every case, after either the shards or the chunks.
            world.Add(new Particle { Kind = PKind.Puff, X = at.X, Y = at.Y, Vy = -20 * scale, Size = 4 * scale, Size2 = 20 * scale, Life = 0.35, Opacity = 0.35, Color = Color.FromArgb(255, 150, 150, 160) });
        }

        // The line blast: the last letters of the line are laid out left of the
        // caret and thrown outward from it. Returns the blast word.
        public string Boom(PointF at, double caretHeight, double scale, IList<string> line, int combo)
        {
            // A null line counts as empty.
            int n = line == null ? 0 : line.Count;
            int tier = ComboTracker.Tier(combo);
            // Intensity scales the power after the clamp in Power, so below 1 the power can drop
            // under 0.95. Example: 16 letters at tier 1 give 0.95 + 1 + 0.22 = 2.17, so sp = 1.47,
            // the freeze lasts 0.094 s and the shake is (7 + 10.85) * scale.
            double power = Power(n, combo) * Intensity;
            double sp = Math.Sqrt(power);
            int h = StyleHue();
            double freeze = 0.04 + 0.025 * power;
            world.Freeze(freeze);
            world.Shake((7 + 5 * power) * scale, 0.32 + 0.08 * power);
            // The combo counter (tag 1) and the milestone title (tag 3) are cleared here; BoomWord
            // clears the last blast word (tag 2).
            world.RemoveTag(1);
            world.RemoveTag(3);
            // plain is the Fireworks skin, which keeps fixed warm colours where the skins use
            // FlashColor and RingColor.
            bool plain = Style == EffectStyle.Fireworks;
            world.Add(new Particle { Kind = PKind.Flash, X = at.X, Y = at.Y, Size = 24 * scale, Size2 = 170 * sp * scale, Life = 0.22, Unfrozen = true, Color = plain ? Color.FromArgb(255, 255, 214, 110) : FlashColor() });
            world.Add(new Particle { Kind = PKind.Ring, X = at.X, Y = at.Y, Size = 10 * scale, Size2 = 330 * sp * scale, Width = 14 * sp * scale, Life = 0.45, Color = RingColor(h) });
            world.Add(new Particle { Kind = PKind.Ring, X = at.X, Y = at.Y, Size = 6 * scale, Size2 = 210 * sp * scale, Delay = LetterPop, Width = 8 * scale, Life = 0.4, Color = plain ? Color.FromArgb(255, 255, 160, 60) : RingColor(h) });
            // Smoke puffs appear only for Fireworks (8 + 2 * tier) and Sakura (5 + tier, pink);
            // other skins get none.
            int puffs = plain ? 8 + 2 * tier : Style == EffectStyle.Sakura ? 5 + tier : 0;
            for (int i = 0; i < puffs; i++)
                world.Add(new Particle { Kind = PKind.Puff, X = at.X + Rand(-20, 20) * scale, Y = at.Y + Rand(-14, 14) * scale, Vx = Rand(-60, 60) * scale, Vy = Rand(-90, 10) * scale, Size = 14 * scale, Size2 = Rand(60, 95) * sp * scale, Life = Rand(0.9, 1.4), Opacity = 0.2, Color = Style == EffectStyle.Sakura ? Color.FromArgb(255, 255, 200, 215) : Color.FromArgb(255, 96, 92, 106) });

            // The letter size is 5% above the typing glyph, kept even.
            int px = (int)Math.Round(GlyphPx(caretHeight, scale) * 1.05 / 2) * 2;
            // Only the last 28 entries are laid out.
            int first = Math.Max(0, n - 28);
            int shown = n - first;
            double step = px * 0.62;
            // left puts the last letter's centre half a step left of the caret. With px 34 the
            // step is 21.08, and for 10 letters the first centre lies 200.26 left of the caret.
            double left = at.X - shown * step + step / 2;
            int glyphCount = 0;
            if (Style == EffectStyle.Slash)
                PickCut(new PointF((float)(left + (shown - 1) * step / 2), at.Y), true, at);
            for (int i = first; i < n; i++)
            {
                string ch = line[i];
                // The position is taken before the blank check, so spaces keep their slot in the
                // row.
                var pos = new PointF((float)(left + (i - first) * step), at.Y);
                if (string.IsNullOrEmpty(ch) || ch.Trim().Length == 0) continue;
                // Fireworks steps the hue by position; the skins draw StyleHue for each letter,
                // advancing styleStep each time.
                int letterHue = plain ? (h + i) % 24 : StyleHue();
                GlyphArt art = ch != "•" && ShowLetters ? glyphs.Glyph(ch, px, letterHue, 2) : null;
                if (art == null)
                {
                    // No glyph: five chunks are flung from the letter's slot away from the caret
                    // (from = at).
                    Chunks(pos, 5, px * 0.14, px * 0.28, letterHue, Rand(420, 1100) * sp * scale, scale, 0.8, 1.4, at, 0);
                    continue;
                }
                glyphCount++;
                // The whole letter holds through the freeze plus 0.03 s; its shards are delayed
                // 0.03 s.
                world.Add(new Particle { Kind = PKind.Glyph, X = pos.X, Y = pos.Y, Sprite = art.Whole, Life = world.FreezeLeft + 0.03, Scale0 = 1.3, Scale1 = 1, PopTime = freeze, Unfrozen = true });
                foreach (GlyphPiece piece in art.Pieces)
                {
                    double x = pos.X + piece.OffX;
                    double y = pos.Y + piece.OffY;
                    // Each shard flies away from the caret with ±8 of jitter; one that lands
                    // within 1 of the caret is sent upward instead.
                    double dx = x - at.X + Rand(-8, 8);
                    double dy = y - at.Y + Rand(-8, 8);
                    double d = Math.Sqrt(dx * dx + dy * dy);
                    if (d < 1)
                    {
                        dx = Rand(-1, 1);
                        dy = -1;
                        d = Math.Sqrt(dx * dx + 1);
                    }
                    // Speed grows with power^0.35, about 1.31 at power 2.17, and an upward kick is
                    // added.
                    double v = Rand(380, 1000) * Math.Pow(power, 0.35) * scale;
                    var shard = new Particle { Kind = PKind.Shard, Sprite = piece.Sprite, X = x, Y = y, Delay = 0.03, Vx = dx / d * v, Vy = dy / d * v - Rand(150, 420) * scale, Spin = Style == EffectStyle.Pixel ? 0 : Rand(-20, 20), Gravity = 1400 * scale, Drag = 1.3, Life = Rand(0.8, 1.3) };
                    if (Style == EffectStyle.Slash)
                        Split(shard, 260 * sp * scale);
                    world.Add(shard);
                }
            }
            // With an empty or null line, the blast still throws 14 chunks from the caret.
            if (glyphCount == 0 && n == 0)
                Chunks(at, 14, 6 * scale, 13 * scale, h, Rand(500, 1200) * sp * scale, scale, 0.8, 1.4, at, 0);
            if (!BoomDecor(at, n, tier, sp, scale))
                BoomSparks(at, n, tier, sp, h, scale);
            // Returns the blast word even when its sprite could not be drawn.
            return BoomWord(at, power, sp, scale);
        }

        void BoomSparks(PointF at, int n, int tier, double sp, int h, double scale)
        {
            // Capped at 220; 20 letters at tier 1 give 48 + 80 + 12 = 140 at Intensity 1. A fixed
            // 120 * scale is subtracted from Vy so the cloud leans upward.
            int sparks = Math.Min(220, (int)((48 + 4 * n + 12 * tier) * Intensity));
            for (int i = 0; i < sparks; i++)
            {
                double an = Rand(0, 2 * Math.PI);
                double v = Rand(500, 1700) * sp * scale;
                world.Add(new Particle { Kind = PKind.Spark, X = at.X, Y = at.Y, Vx = Math.Cos(an) * v, Vy = Math.Sin(an) * v - 120 * scale, Width = Rand(1.6, 3.6) * scale, Gravity = 700 * scale, Drag = 1.6, Life = Rand(0.3, 0.85), Delay = Rand(0, 0.02), Color = SparkColor(h) });
            }
            // The ember count scales with sp, and embers fly only into the upper half, between -π
            // and 0.
            int embers = (int)(22 * Intensity * sp);
            for (int i = 0; i < embers; i++)
            {
                double an = Rand(-Math.PI, 0);
                double v = Rand(80, 380) * scale;
                world.Add(new Particle { Kind = PKind.Ember, X = at.X, Y = at.Y, Vx = Math.Cos(an) * v, Vy = Math.Sin(an) * v, Size = Rand(1.5, 3) * scale, Gravity = 250 * scale, Drag = 0.7, Life = Rand(1.2, 2.2), Color = rnd.Next(2) == 0 ? Color.FromArgb(255, 255, 170, 60) : Color.FromArgb(255, 255, 230, 120) });
            }
        }

        string BoomWord(PointF at, double power, double sp, double scale)
        {
            string word = WordFor(Style, power);
            // Size grows with power up to 2: 61 at power 0.95 and 84 at 2 and above, times scale.
            int px = (int)Math.Round((40 + 22 * Math.Min(power, 2)) * scale);
            Color[] c = WordColors();
            Sprite s = glyphs.Text(word, px, c[0], c[1], c[2]);
            if (s != null)
            {
                // The previous blast word is removed only when a new sprite exists.
                world.RemoveTag(2);
                world.Add(new Particle { Kind = PKind.Label, Tag = 2, Sprite = s, X = at.X, Y = at.Y - 70 * sp * scale, Vy = -30 * scale, Scale0 = 0.3, Scale1 = 1, PopTime = 0.2, Life = 1, Unfrozen = true });
            }
            return word;
        }

        public static double Power(int lineLength, int combo)
        {
            // Every 16 letters add 1 and each tier adds 0.22; the result is clamped to 0.95..2.4,
            // and a negative length counts as 0.
            double p = 0.95 + Math.Max(0, lineLength) / 16.0 + ComboTracker.Tier(combo) * 0.22;
            return Math.Max(0.95, Math.Min(2.4, p));
        }

        public static int BlastTier(double power)
        {
            // Under 1.25 gives tier 0, under 1.8 tier 1, and anything else 2; power 2.17 gives
            // tier 2.
            if (power < 1.25) return 0;
            if (power < 1.8) return 1;
            return 2;
        }

        public static string Word(double power)
        {
            switch (BlastTier(power))
            {
                case 0: return "펑!";
                case 1: return "콰광!";
                default: return "대폭발!!";
            }
        }

        // Blast words by force tier.
        public static string WordFor(EffectStyle style, double power)
        {
            // Three words per skin, chosen by BlastTier; Fireworks and any unlisted style use
            // Word.
            int tier = BlastTier(power);
            switch (style)
            {
                case EffectStyle.Manga:
                    return tier == 2 ? "ゴゴゴゴ!!" : tier == 1 ? "ドドドド!" : "ドン!";
                case EffectStyle.Sakura:
                    return tier == 2 ? "만개!!" : tier == 1 ? "꽃보라!" : "팡!";
                case EffectStyle.Pixel:
                    return tier == 2 ? "MEGA BOOM!!" : tier == 1 ? "KA-BOOM!" : "POW!";
                case EffectStyle.Slash:
                    return tier == 2 ? "일도양단!!" : tier == 1 ? "서걱!" : "싹!";
                default:
                    return Word(power);
            }
        }

        public static string CritWord(EffectStyle style)
        {
            // Sakura and Fireworks share the default word.
            switch (style)
            {
                case EffectStyle.Manga: return "バキィッ!";
                case EffectStyle.Pixel: return "CRITICAL!";
                case EffectStyle.Slash: return "치명타!";
                default: return "크리티컬!";
            }
        }

        Color SparkColor(int h)
        {
            // One draw from rnd picks white, pale yellow, orange or the hue's fill, each a quarter
            // of the time.
            switch (rnd.Next(4))
            {
                case 0: return Color.FromArgb(255, 255, 255, 255);
                case 1: return Color.FromArgb(255, 255, 240, 150);
                case 2: return Color.FromArgb(255, 255, 180, 60);
                default: return Palette.Fill(h);
            }
        }

        void Chunks(PointF at, int count, double minR, double maxR, int h, double speed, double scale, double life0, double life1)
        {
            // With from = at and no delay, the chunks take the upward fan.
            Chunks(at, count, minR, maxR, h, speed, scale, life0, life1, at, 0);
        }

        // Small random polygons; they fly away from "from", or upward when it is the same point.
        void Chunks(PointF at, int count, double minR, double maxR, int h, double speed, double scale, double life0, double life1, PointF from, double delay)
        {
            for (int i = 0; i < count; i++)
            {
                double r = Rand(minR, maxR);
                // Triangles or quadrilaterals, with each corner jittered ±0.4 rad and pulled in to
                // 60–100% of r.
                int corners = 3 + rnd.Next(2);
                var poly = new PointF[corners];
                for (int j = 0; j < corners; j++)
                {
                    double an = 2 * Math.PI * j / corners + Rand(-0.4, 0.4);
                    double rr = r * Rand(0.6, 1);
                    poly[j] = new PointF((float)(Math.Cos(an) * rr), (float)(Math.Sin(an) * rr));
                }
                double dx = at.X - from.X;
                double dy = at.Y - from.Y;
                double d = Math.Sqrt(dx * dx + dy * dy);
                // When the two points are more than 1 apart, chunks fly along from → at with ±0.5
                // rad of jitter; otherwise they go into the upper fan. Every chunk also gets an
                // upward kick of 80–220.
                double dir = d > 1 ? Math.Atan2(dy, dx) + Rand(-0.5, 0.5) : Rand(-0.95 * Math.PI, -0.05 * Math.PI);
                double v = speed * Rand(0.6, 1.2);
                // Every third chunk is light.
                world.Add(new Particle { Kind = PKind.Chunk, X = at.X, Y = at.Y, Vx = Math.Cos(dir) * v, Vy = Math.Sin(dir) * v - Rand(80, 220) * scale, Size = r, Poly = poly, Spin = Rand(-12, 12), Gravity = 1500 * scale, Drag = 1, Delay = delay, Life = Rand(life0, life1), Color = i % 3 == 0 ? Palette.Light(h) : Palette.Fill(h) });
            }
        }

        // Skins take a colour per letter within their own palette.
        int StyleHue()
        {
            // styleStep is advanced first, so the first call uses step 1. Manga uses hues 17–19,
            // Sakura 21–23 and Slash 12–14; Pixel cycles RetroHues, and Fireworks walks the full
            // palette through NextHue.
            styleStep++;
            switch (Style)
            {
                case EffectStyle.Manga: return 17 + (styleStep % 3);
                case EffectStyle.Sakura: return 21 + (styleStep % 3);
                case EffectStyle.Pixel: return RetroHues[styleStep % RetroHues.Length];
                case EffectStyle.Slash: return 12 + (styleStep % 3);
                default: return NextHue();
            }
        }

        Color FlashColor()
        {
            switch (Style)
            {
                case EffectStyle.Manga: return Paper;
                case EffectStyle.Sakura: return Color.FromArgb(255, 255, 214, 228);
                case EffectStyle.Pixel: return Color.FromArgb(255, 255, 255, 140);
                case EffectStyle.Slash: return Color.FromArgb(255, 235, 245, 255);
                default: return Color.FromArgb(255, 255, 236, 150);
            }
        }

        Color RingColor(int h)
        {
            switch (Style)
            {
                case EffectStyle.Manga: return Ink;
                case EffectStyle.Sakura: return Blossom[2];
                case EffectStyle.Pixel: return Palette.Fill(h);
                case EffectStyle.Slash: return Steel;
                default: return Palette.Light(h);
            }
        }

        // Word fill, highlight and outline.
        Color[] WordColors()
        {
            // Every case returns three colours; callers pass c[0], c[1] and c[2] to glyphs.Text in
            // that order.
            switch (Style)
            {
                case EffectStyle.Manga: return new[] { MenaceFill, MenaceLight, MenaceEdge };
                case EffectStyle.Sakura: return new[] { Color.FromArgb(255, 255, 112, 160), Color.FromArgb(255, 255, 236, 244), Color.FromArgb(255, 112, 16, 60) };
                case EffectStyle.Pixel: return new[] { Color.FromArgb(255, 255, 224, 32), Color.White, Color.FromArgb(255, 24, 24, 96) };
                case EffectStyle.Slash: return new[] { Color.FromArgb(255, 190, 228, 255), Color.White, Color.FromArgb(255, 8, 18, 48) };
                default: return new[] { Color.FromArgb(255, 255, 196, 40), Color.FromArgb(255, 255, 250, 210), Color.FromArgb(255, 90, 20, 10) };
            }
        }

        // Per-letter beats for every skin but the default one.
        bool LetterDecor(PointF at, int px, int tier, double scale)
        {
            double intensity = Intensity;
            switch (Style)
            {
                case EffectStyle.Manga:
                    // Manga: 5 + 2 * tier speed lines start on a circle 0.55 px out in the upper
                    // fan and fly outward at 260 scale-units, slowed by the wedge drag.
                    int lines = (int)Math.Round((5 + 2 * tier) * intensity);
                    for (int i = 0; i < lines; i++)
                    {
                        double an = Rand(-0.95 * Math.PI, -0.05 * Math.PI);
                        double rr = px * 0.55;
                        Wedge(at.X + Math.Cos(an) * rr, at.Y + Math.Sin(an) * rr, an, px * Rand(0.5, 0.9), Rand(2.5, 4.5) * scale, i % 3 == 2 ? Paper : Ink, Rand(0.14, 0.24), 0, 260 * scale);
                    }
                    return true;
                case EffectStyle.Sakura:
                    int petals = (int)Math.Round((3 + tier) * intensity);
                    for (int i = 0; i < petals; i++)
                    {
                        double an = Rand(-0.95 * Math.PI, -0.05 * Math.PI);
                        double sp = Rand(90, 260) * scale * intensity;
                        Petal(at.X, at.Y, Rand(5, 8) * scale, Math.Cos(an) * sp, Math.Sin(an) * sp, Rand(0.7, 1.1), 0);
                    }
                    world.Add(new Particle { Kind = PKind.Ring, X = at.X, Y = at.Y, Size = 3 * scale, Size2 = (22 + 8 * tier) * scale * intensity, Width = 2.5 * scale, Life = 0.24, Color = Blossom[2] });
                    return true;
                case EffectStyle.Pixel:
                    // Pixel: four squares at quarter turns starting straight up, eight from tier
                    // 2, with the hue offset by styleStep.
                    int squares = tier >= 2 ? 8 : 4;
                    for (int i = 0; i < squares; i++)
                    {
                        double an = 2 * Math.PI * i / squares - Math.PI / 2;
                        double sp = Rand(260, 420) * scale * intensity;
                        Square(at.X, at.Y, 3 * scale, Math.Cos(an) * sp, Math.Sin(an) * sp, Palette.Fill(RetroHues[(styleStep + i) % RetroHues.Length]), Rand(0.22, 0.32), 0, 5);
                    }
                    return true;
                case EffectStyle.Slash:
                    // Slash strokes along the cut that Letter picked before the shards.
                    SlashLetter(at, px, tier, scale);
                    return true;
            }
            // Fireworks has no case, so Letter adds its generic sparks and ring.
            return false;
        }

        bool SpaceDecor(PointF at, double scale)
        {
            switch (Style)
            {
                case EffectStyle.Manga:
                    // Manga: two wedges above and two below the caret, one in each pair pointing
                    // left (π) and one right (0), moving outward at 180 scale-units.
                    for (int i = 0; i < 4; i++)
                        Wedge(at.X, at.Y + (i < 2 ? -3 : 4) * scale, i % 2 == 0 ? Math.PI : 0, Rand(16, 28) * scale, 2.5 * scale, Ink, 0.2, 0, 180 * scale);
                    return true;
                case EffectStyle.Sakura:
                    for (int i = 0; i < 2; i++) Petal(at.X, at.Y, Rand(4, 6) * scale, (i == 0 ? -1 : 1) * Rand(60, 140) * scale, Rand(-90, -30) * scale, Rand(0.6, 0.9), 0);
                    return true;
                case EffectStyle.Pixel:
                    // Pixel: four grey squares going left and right, two rising and two dropping
                    // slightly.
                    for (int i = 0; i < 4; i++)
                        Square(at.X, at.Y, 2 * scale, (i % 2 == 0 ? -1 : 1) * Rand(120, 200) * scale, (i < 2 ? -1 : 0.3) * Rand(40, 90) * scale, Color.FromArgb(255, 220, 220, 232), 0.25, 0, 6);
                    return true;
                case EffectStyle.Slash:
                    // Slash: one short, nearly level stroke.
                    Blade(at.X, at.Y, Rand(-0.15, 0.15), 30 * scale, 2.5 * scale, 0.16, 0, true);
                    return true;
            }
            return false;
        }

        // Milestone bursts for the skins.
        bool MilestoneDecor(PointF at, int level, double grow, double scale)
        {
            double intensity = Intensity;
            switch (Style)
            {
                case EffectStyle.Manga:
                    // Manga: 14 + 4 * level focus wedges, at most 48, plus up to six menace marks
                    // alternating sides, each 18 scale-units higher and 0.08 s later than the
                    // last.
                    FocusRing(at, 34 * scale * Math.Sqrt(grow), 120 * grow * scale * intensity, Math.Min(48, 14 + 4 * level), scale, 0.5);
                    for (int i = 0; i < Math.Min(6, level); i++)
                    {
                        double side = i % 2 == 0 ? -1 : 1;
                        Menace(at.X + side * Rand(60, 110) * scale * Math.Sqrt(grow), at.Y - Rand(10, 50) * scale - 18 * i * scale, (int)Math.Round(Rand(22, 30) * scale), 0.08 * i, scale, 1.3);
                    }
                    return true;
                case EffectStyle.Sakura:
                    // Sakura: 12 + 8 * level petals in an even ring, capped at 90, which level 10
                    // reaches.
                    int petals = Math.Min(90, (int)((12 + 8 * level) * intensity));
                    for (int i = 0; i < petals; i++)
                    {
                        double an = 2 * Math.PI * i / petals + Rand(-0.1, 0.1);
                        double sp = Rand(200, 380) * Math.Sqrt(grow) * scale * intensity;
                        Petal(at.X, at.Y, Rand(5, 9) * scale, Math.Cos(an) * sp, Math.Sin(an) * sp, Rand(0.8, 1.3), 0);
                    }
                    return true;
                case EffectStyle.Pixel:
                    // Eight rays of squares, longer with the level.
                    int rays = Math.Min(7, 2 + level / 2);
                    for (int i = 0; i < 8; i++)
                        for (int j = 0; j < rays; j++)
                        {
                            double an = 2 * Math.PI * i / 8;
                            double sp = (220 + 70 * j) * Math.Sqrt(grow) * scale * intensity;
                            Square(at.X, at.Y, (4 - j * 0.3) * scale, Math.Cos(an) * sp, Math.Sin(an) * sp, Palette.Fill(RetroHues[(i + j) % RetroHues.Length]), 0.5, 0.03 * j, 3.5);
                        }
                    return true;
                case EffectStyle.Slash:
                    SlashMilestone(at, level, scale);
                    return true;
            }
            return false;
        }

        // The blast's skin props.
        bool BoomDecor(PointF at, int n, int tier, double sp, double scale)
        {
            double intensity = Intensity;
            switch (Style)
            {
                case EffectStyle.Manga:
                    // Manga: 40 + 8 * tier focus wedges between 60 and 300 * sp, and 2 + 2 * tier
                    // menace marks alternating sides, the first after Hit and each later one
                    // LetterPop after the previous.
                    FocusRing(at, 60 * sp * scale, 300 * sp * scale, 40 + 8 * tier, scale, 0.6);
                    for (int i = 0; i < 2 + 2 * tier; i++)
                    {
                        double side = i % 2 == 0 ? -1 : 1;
                        Menace(at.X + side * Rand(120, 220) * sp * scale, at.Y - Rand(0, 120) * sp * scale, (int)Math.Round(Rand(28, 40) * scale * Math.Sqrt(sp)), Hit + LetterPop * i, scale, 1.3);
                    }
                    return true;
                case EffectStyle.Sakura:
                    // Sakura: up to 200 petals thrown in every direction with an upward lean of
                    // 100 scale-units.
                    int petals = Math.Min(200, (int)((50 + 4 * n + 12 * tier) * intensity));
                    for (int i = 0; i < petals; i++)
                    {
                        double an = Rand(0, 2 * Math.PI);
                        double s = Rand(300, 900) * sp * scale;
                        Petal(at.X, at.Y, Rand(5, 10) * scale, Math.Cos(an) * s, Math.Sin(an) * s - 100 * scale, Rand(1, 1.8), Rand(0, 0.03));
                    }
                    return true;
                case EffectStyle.Pixel:
                    // Pixel: up to 160 squares along 16 fixed directions, with some gravity.
                    int blocks = Math.Min(160, (int)((40 + 3 * n + 10 * tier) * intensity));
                    for (int i = 0; i < blocks; i++)
                    {
                        double an = 2 * Math.PI * (i % 16) / 16;
                        double s = Rand(300, 1200) * sp * scale;
                        Square(at.X, at.Y, Rand(3, 6) * scale, Math.Cos(an) * s, Math.Sin(an) * s, Palette.Fill(RetroHues[i % RetroHues.Length]), Rand(0.5, 0.9), Rand(0, 0.03), 2.2, 500 * scale);
                    }
                    return true;
                case EffectStyle.Slash:
                    // Slash: the long cut set up by the PickCut call in Boom.
                    SlashBoom(at, tier, sp, scale);
                    return true;
            }
            return false;
        }

        // A critical hit: freeze, shake, flash, an impact star and rings, then
        // the skin's props and the critical word.
        public void Critical(PointF at, double caretHeight, double scale)
        {
            double intensity = Intensity;
            int px = GlyphPx(caretHeight, scale);
            world.Freeze(0.075);
            world.Shake(10 * scale * intensity, 0.28);
            world.Add(new Particle { Kind = PKind.Flash, X = at.X, Y = at.Y, Size = 8 * scale, Size2 = 110 * scale * intensity, Life = 0.18, Unfrozen = true, Color = FlashColor() });
            Color[] ic = ImpactColors();
            // The star radius is 1.75 px with a floor of 30 scale-units, times intensity. The
            // Pixel skin gets the regular eight-point star without random rotation.
            ImpactStar(at, Math.Max(30 * scale, px * 1.75) * intensity, ic, Style == EffectStyle.Pixel);
            // The outer ring takes the body colour ic[1]; the inner, later ring takes the back
            // colour ic[0].
            world.Add(new Particle { Kind = PKind.Ring, X = at.X, Y = at.Y, Size = px * 0.6, Size2 = px * 5.5 * intensity, Width = 9 * scale, Life = 0.3, Unfrozen = true, Color = ic[1] });
            world.Add(new Particle { Kind = PKind.Ring, X = at.X, Y = at.Y, Size = px * 0.4, Size2 = px * 3.4 * intensity, Width = 3.5 * scale, Life = 0.26, Delay = Hit, Unfrozen = true, Color = ic[0] });
            switch (Style)
            {
                case EffectStyle.Manga:
                    FocusRing(at, px * 1.1, px * 3.9, 30, scale, 0.38);
                    break;
                case EffectStyle.Sakura:
                    for (int i = 0; i < 24; i++)
                    {
                        double an = 2 * Math.PI * i / 24 + Rand(-0.1, 0.1);
                        double sp = Rand(300, 560) * scale * intensity;
                        Petal(at.X, at.Y, Rand(6, 10) * scale, Math.Cos(an) * sp, Math.Sin(an) * sp, Rand(0.6, 1.0), 0);
                    }
                    break;
                case EffectStyle.Pixel:
                    for (int i = 0; i < 8; i++)
                        for (int j = 0; j < 5; j++)
                        {
                            double an = Math.PI / 4 * i;
                            double sp = (320 + 110 * j) * scale * intensity;
                            Square(at.X, at.Y, (i % 2 == 0 ? 4.5 : 3.5) * scale, Math.Cos(an) * sp, Math.Sin(an) * sp, j % 2 == 0 ? Color.FromArgb(255, 255, 60, 60) : Color.White, 0.4, 0.02 * j, 4);
                        }
                    break;
                case EffectStyle.Slash:
                    SlashCritical(at, px, scale);
                    break;
                default:
                    // Default: eight streaks at odd multiples of π/8, alternating 1800 and 1200
                    // scale-units, with heavy drag and no gravity, then 28 falling sparks in an
                    // even ring.
                    for (int i = 0; i < 8; i++)
                    {
                        double an = 2 * Math.PI * i / 8 + Math.PI / 8;
                        double sp = (i % 2 == 0 ? 1800 : 1200) * scale * intensity;
                        world.Add(new Particle { Kind = PKind.Spark, X = at.X, Y = at.Y, Vx = Math.Cos(an) * sp, Vy = Math.Sin(an) * sp, Width = 4 * scale, Drag = 7, Life = 0.3, Unfrozen = true, Color = i % 2 == 0 ? Color.FromArgb(255, 255, 250, 220) : Color.FromArgb(255, 255, 190, 60) });
                    }
                    for (int i = 0; i < 28; i++)
                    {
                        double an = 2 * Math.PI * i / 28 + Rand(-0.1, 0.1);
                        double sp = Rand(420, 820) * scale * intensity;
                        world.Add(new Particle { Kind = PKind.Spark, X = at.X, Y = at.Y, Vx = Math.Cos(an) * sp, Vy = Math.Sin(an) * sp, Width = Rand(1.8, 3) * scale, Gravity = 700 * scale, Drag = 2.2, Life = Rand(0.35, 0.6), Color = i % 2 == 0 ? Color.FromArgb(255, 255, 214, 64) : Color.FromArgb(255, 255, 140, 30) });
                    }
                    break;
            }
            Color hit = Style == EffectStyle.Manga ? MenaceFill
                : Style == EffectStyle.Sakura ? Color.FromArgb(255, 255, 80, 130)
                : Color.FromArgb(255, 255, 70, 50);
            // The word size is px with a floor of 26 scale-units.
            Sprite s = glyphs.Text(CritWord(Style), (int)Math.Round(Math.Max(26 * scale, px)), hit, Color.FromArgb(255, 255, 240, 220), Color.FromArgb(255, 50, 0, 10));
            if (s == null) return;
            world.RemoveTag(4);   // one critical word at a time
            // Placed up and to the right of the caret, tilted -0.22 rad, popping from 2.9 down to
            // 1.
            world.Add(new Particle { Kind = PKind.Label, Tag = 4, Sprite = s, X = at.X + px * 1.5, Y = at.Y - px * 1.1, Vy = -50 * scale, Angle = -0.22, Scale0 = 2.9, Scale1 = 1.0, PopTime = 0.12, Life = 0.95, Unfrozen = true });
        }

        Color[] ImpactColors()
        {
            // Three colours in the order ImpactStar layers them: back, body, core.
            switch (Style)
            {
                case EffectStyle.Manga: return new[] { Ink, Paper, Color.FromArgb(255, 255, 72, 72) };
                case EffectStyle.Sakura: return new[] { Color.FromArgb(255, 150, 30, 80), Color.FromArgb(255, 255, 140, 185), Color.FromArgb(255, 255, 242, 246) };
                case EffectStyle.Pixel: return new[] { Color.FromArgb(255, 80, 20, 0), Color.FromArgb(255, 255, 204, 0), Color.FromArgb(255, 255, 72, 72) };
                case EffectStyle.Slash: return new[] { Color.FromArgb(255, 40, 60, 90), Steel, BladeCore };
                default: return new[] { Color.FromArgb(255, 120, 50, 0), Color.FromArgb(255, 255, 200, 40), Color.FromArgb(255, 255, 255, 232) };
            }
        }

        // Dark back, body, and a small core, as star-shaped chunks over
        // the glyph.
        void ImpactStar(PointF at, double radius, Color[] c, bool regular)
        {
            // The 2 * points vertices alternate between outer (even index) and inner (odd) radius,
            // π / points apart. Regular stars use exact radii 1.0 and 0.42 with no jitter; the
            // others get 12 points with jittered angles and radii.
            int points = regular ? 8 : 12;
            PointF[] shape = new PointF[points * 2];
            for (int i = 0; i < shape.Length; i++)
            {
                double an = Math.PI * i / points + (regular ? 0 : Rand(-0.08, 0.08));
                double r = radius * (i % 2 == 0 ? (regular ? 1.0 : Rand(0.8, 1.15)) : (regular ? 0.42 : Rand(0.34, 0.48)));
                shape[i] = new PointF((float)(Math.Cos(an) * r), (float)(Math.Sin(an) * r));
            }
            // All three layers share one angle and spin, so they stay aligned as they turn.
            double angle = regular ? 0 : Rand(0, 2 * Math.PI);
            double spin = regular ? 0 : Rand(-1.5, 1.5);
            // The back layer is 14% larger, the body is at full size and the core at half; they
            // are added in that order.
            double[] grow = { 1.14, 1.0, 0.5 };
            for (int i = 0; i < 3; i++)
            {
                var sized = new PointF[shape.Length];
                for (int j = 0; j < shape.Length; j++) sized[j] = new PointF(shape[j].X * (float)grow[i], shape[j].Y * (float)grow[i]);
                world.Add(new Particle { Kind = PKind.Chunk, X = at.X, Y = at.Y, Poly = sized, Angle = angle, Spin = spin, Size = radius * 1.2 * grow[i] + 2, Scale0 = 0.2, Scale1 = 1.0, PopTime = 0.06, Life = 0.34, Unfrozen = true, Color = c[i] });
            }
        }

        // A ring of inward-pointing wedges.
        void FocusRing(PointF c, double r0, double r1, int count, double scale, double life)
        {
            for (int i = 0; i < count; i++)
            {
                // Wedges sit at r1 ± 15% and point inward, and the length rad - r0 * (0.9..1.3),
                // at least 4, leaves their tips near r0. With r1 = 300 and r0 = 60, a wedge at 300
                // with factor 1.1 is 234 long and ends 66 from the centre. Every fourth wedge is
                // Paper.
                double a = 2 * Math.PI * i / count + Rand(-0.06, 0.06);
                double rad = r1 * Rand(0.85, 1.15);
                Wedge(c.X + Math.Cos(a) * rad, c.Y + Math.Sin(a) * rad, a + Math.PI,
                    Math.Max(4, rad - r0 * Rand(0.9, 1.3)), Rand(3, 7) * scale,
                    i % 4 == 3 ? Paper : Ink, life, 0, 0);
            }
        }

        void Wedge(double x, double y, double a, double len, double width, Color c, double life, double delay, double speed, bool edge = true)
        {
            // A triangle with its base across the origin and its tip len along +x, turned by a.
            var p = new[] { new PointF(0, (float)(-width / 2)), new PointF((float)len, 0), new PointF(0, (float)(width / 2)) };
            // With speed > 0 the wedge moves along its own direction with drag 6; at 0 it stays
            // put with no drag. edge false sets NoEdge.
            world.Add(new Particle { Kind = PKind.Chunk, X = x, Y = y, Angle = a, Vx = Math.Cos(a) * speed, Vy = Math.Sin(a) * speed, Drag = speed > 0 ? 6 : 0, Size = len + width, Poly = p, Life = life, Delay = delay, Unfrozen = true, NoEdge = !edge, Color = c });
        }

        void Menace(double x, double y, int px, double delay, double scale, double life, bool upright = false)
        {
            // A null sprite adds nothing. These labels carry no tag, so no RemoveTag call clears
            // them.
            Sprite s = glyphs.Text("ゴ", px, MenaceFill, MenaceLight, MenaceEdge);
            if (s == null) return;
            // Upright marks appear at full size without tilt; the others pop from 0.4 with a
            // random tilt of up to 0.22 rad.
            world.Add(new Particle { Kind = PKind.Label, Sprite = s, X = x, Y = y, Vy = -22 * scale, Angle = upright ? 0 : Rand(-0.22, 0.22), Scale0 = upright ? 1.0 : 0.4, Scale1 = 1.0, PopTime = upright ? 0 : 0.18, Life = life, Delay = delay });
        }

        void Petal(double x, double y, double r, double vx, double vy, double life, double delay, bool grow = false)
        {
            // Gravity is 20 * r, so larger petals fall harder; grow pops the petal in from 0.1
            // over 0.3 s.
            world.Add(new Particle { Kind = PKind.Chunk, X = x, Y = y, Vx = vx, Vy = vy, Size = r + 1, Poly = PetalShape(r, 0), Angle = Rand(0, 2 * Math.PI), Spin = Rand(-6, 6), Gravity = 20 * r, Drag = 1.2, Life = life, Delay = delay, Scale0 = grow ? 0.1 : 1, PopTime = grow ? 0.3 : 0, Color = Blossom[rnd.Next(Blossom.Length)] });
        }

        // Petal pointing to -x, notched at the other end; shift slides it off-centre.
        static PointF[] PetalShape(double r, double shift)
        {
            // Point 0 at x = -1 is the tip, and x = 0.8 between two points at x = 1 makes the
            // notch. shift is in units of r, so shift 1 moves the tip to the origin.
            double[] px = { -1, -0.45, 0.45, 1, 0.8, 1, 0.45, -0.45 };
            double[] py = { 0, -0.42, -0.4, -0.14, 0, 0.14, 0.4, 0.42 };
            var s = new PointF[px.Length];
            for (int i = 0; i < px.Length; i++) s[i] = new PointF((float)((px[i] + shift) * r), (float)(py[i] * r));
            return s;
        }

        // One square chunk; pop grows it in.
        void Square(double x, double y, double half, double vx, double vy, Color c, double life, double delay, double drag, double gravity = 0, bool pop = false)
        {
            float r = (float)half;
            // Size is 1.5 times half plus 1, which covers the corner at about 1.41 * half; pop
            // starts the square at scale 0 and grows it over 0.12 s.
            world.Add(new Particle { Kind = PKind.Chunk, X = x, Y = y, Vx = vx, Vy = vy, Drag = drag, Gravity = gravity, Size = half * 1.5 + 1, Poly = new[] { new PointF(-r, -r), new PointF(r, -r), new PointF(r, r), new PointF(-r, r) }, Life = life, Delay = delay, Color = c, Scale0 = pop ? 0 : 1, PopTime = pop ? 0.12 : 0 });
        }
    }
}
