/*
 * Builds the full-screen MAX burst and every stroke of the Slash skin out of particles added to
 * the shared world. MaxBurst clears the four tagged labels, starts a sweep and runs MaxScene with
 * the world's ClipNew set to the screen. MaxScene hands off to one skin scene and finishes with
 * two centred labels. The Slash methods share the cut angle and points kept in fields: PickCut
 * must set them before Split or SlashBoom reads them in the same event, as Letter and Boom do. All
 * of the Slash skin's strokes are drawn with Blade, most with Glints alongside.
 */
using System;
using System.Drawing;

namespace TypingFireworks
{
    // The slash skin's moves, and the MAX! burst over the whole screen.
    public sealed partial class Effects
    {
        public const double CritChance = 0.05;

        // --- max burst -----------------------------------------------------

        public void MaxBurst(PointF at, double caretHeight, double scale, RectangleF screen, int combo)
        {
            // cx, cy is the screen centre, where the MAX labels sit and around which the Manga
            // lines and Slash blades are laid out; the opening flash stays at the caret point at.
            float cx = screen.X + screen.Width / 2f;
            float cy = screen.Y + screen.Height / 2f;
            // Tags 1 to 4 are the combo counter, blast word, milestone title and critical word set
            // elsewhere in this class, so none of them is left over the MAX title; the MAX labels
            // use tag 5.
            world.RemoveTag(1);
            world.RemoveTag(2);
            world.RemoveTag(3);
            world.RemoveTag(4);
            world.StartSweep(screen, 1.2);
            // ClipNew holds the screen only while MaxScene adds its particles; the finally block
            // puts it back to Empty even if MaxScene throws, so later effects are not created with
            // it.
            world.ClipNew = screen;
            try
            {
                MaxScene(at, scale, screen, cx, cy, combo);
            }
            finally
            {
                world.ClipNew = RectangleF.Empty;
            }
        }

        void MaxScene(PointF at, double scale, RectangleF screen, float cx, float cy, int combo)
        {
            world.Freeze(0.1);
            // The shake passes the larger of its own strength and what world.ShakeLeft() reports.
            world.Shake(Math.Max(16 * scale * Intensity, world.ShakeLeft()), 0.8);
            world.Add(new Particle { Kind = PKind.Flash, X = at.X, Y = at.Y, Size = 20 * scale, Size2 = 240 * scale, Life = 0.35, Unfrozen = true, Color = FlashColor() });
            // Each skin gets one scene; Fireworks and any style not listed fall to MaxFireworks.
            switch (Style)
            {
                case EffectStyle.Manga:
                    MaxManga(screen, cx, cy, scale);
                    break;
                case EffectStyle.Sakura:
                    MaxSakura(screen, scale);
                    break;
                case EffectStyle.Pixel:
                    MaxPixel(at, screen, scale);
                    break;
                case EffectStyle.Slash:
                    MaxSlash(screen, cx, cy, scale);
                    break;
                default:
                    MaxFireworks(screen, scale);
                    break;
            }
            // Three colours: fill, highlight and outline, passed to CenterLabel in that order.
            Color[] colors = WordColors();
            string title = Style == EffectStyle.Pixel ? "MAX COMBO!!" : "MAX!!";
            // Title size is 17% of the screen height, capped at 220 and at the width that fits the
            // title at about 0.62 px per character with a 10% margin, never below 40. On
            // 1920x1080, "MAX!!" gets min(220, 183.6, 1728 / 3.1 = 557) = 184; on an 800-wide
            // screen the longer Pixel title gets 720 / 6.82 ≈ 105.6, which rounds to 106.
            int px = (int)Math.Round(Math.Max(40, Math.Min(Math.Min(220, screen.Height * 0.17), screen.Width * 0.9 / (0.62 * title.Length))));
            CenterLabel(title, px, colors, cx, cy - px * 0.35f, 0);
            // The subtitle shows at least MaxCombo even when combo is lower. It is 36% of the
            // title size, sits below the centre and pops in 0.12 s after the title.
            CenterLabel(Math.Max(MaxCombo, combo) + (Style == EffectStyle.Pixel ? " COMBO" : " 콤보"), (int)(px * 0.36), colors, cx, cy + px * 0.55f, 0.12);
        }

        // Sixteen staggered bursts on a grid, then confetti from the top.
        void MaxFireworks(RectangleF s, double scale)
        {
            double intensity = Intensity;
            for (int i = 0; i < 16; i++)
            {
                int col = i % 4;
                // row = (col + i / 4) % 4, so each group of four shifts the rows by one: i = 0..3
                // gives cells (0,0), (1,1), (2,2), (3,3), and i = 4 gives (0,1). Over 16 bursts
                // every cell of the 4x4 grid is used once, and back-to-back bursts never share a
                // row or a column.
                int row = (i + i / 4) % 4;
                // Jitter keeps each burst within 15–85% of its cell, and the grid spans 6% to 94%
                // of the screen on both axes.
                double x = s.X + s.Width * (0.06 + 0.88 * (col + Rand(0.15, 0.85)) / 4);
                double y = s.Y + s.Height * (0.08 + 0.84 * (row + Rand(0.15, 0.85)) / 4);
                // Bursts start 0.09 s apart, from 0.1 s up to 1.45 s for the sixteenth.
                double delay = 0.1 + 0.09 * i;
                int h = NextHue();
                world.Add(new Particle { Kind = PKind.Flash, X = x, Y = y, Size = 6 * scale, Size2 = 80 * scale * intensity, Life = 0.16, Delay = delay, Color = Color.FromArgb(255, 255, 236, 150) });
                world.Add(new Particle { Kind = PKind.Ring, X = x, Y = y, Size = 4 * scale, Size2 = 110 * scale * intensity, Width = 4 * scale, Life = 0.4, Delay = delay, Color = Palette.Light(h) });
                // At Intensity 0 the spark count is 0, so the loop below never runs and never
                // divides by zero.
                int sparks = (int)(40 * intensity);
                for (int j = 0; j < sparks; j++)
                {
                    // Sparks are spread evenly round the circle with a small jitter; even ones
                    // take the hue's fill and odd ones SparkColor.
                    double an = 2 * Math.PI * j / sparks + Rand(-0.06, 0.06);
                    double sp = Rand(280, 520) * scale * intensity;
                    world.Add(new Particle { Kind = PKind.Spark, X = x, Y = y, Vx = Math.Cos(an) * sp, Vy = Math.Sin(an) * sp, Width = Rand(1.8, 3) * scale, Gravity = 380 * scale, Drag = 1.5, Life = Rand(0.6, 1.1), Delay = delay, Color = j % 2 == 0 ? Palette.Fill(h) : SparkColor(h) });
                }
            }
            // The 140 confetti rectangles start up to 40 scale-units above the top edge, fall with
            // positive Vy, are spread over the first 0.7 s and take any of the 24 hues.
            for (int i = 0; i < 140; i++)
            {
                float w = (float)(Rand(4, 7) * scale);
                float hh = (float)(Rand(2, 4) * scale);
                world.Add(new Particle { Kind = PKind.Chunk, X = s.X + s.Width * Rand(0, 1), Y = s.Y - Rand(0, 40) * scale, Vx = Rand(-80, 80) * scale, Vy = Rand(60, 260) * scale, Size = w + 1f, Poly = new[] { new PointF(-w, -hh), new PointF(w, -hh), new PointF(w, hh), new PointF(-w, hh) }, Spin = Rand(-9, 9), Gravity = 240 * scale, Drag = 0.5, Life = Rand(2.2, 3.2), Delay = Rand(0, 0.7), Color = Palette.Fill(rnd.Next(24)) });
            }
        }

        // Speed lines from the screen edges toward the centre, and columns of menace marks.
        void MaxManga(RectangleF s, float cx, float cy, double scale)
        {
            for (int i = 0; i < 64; i++)
            {
                // 64 rays evenly spaced round the centre, each with a little jitter.
                double an = 2 * Math.PI * i / 64 + Rand(-0.02, 0.02);
                double cos = Math.Cos(an), sin = Math.Sin(an);
                // reach is how far the ray runs from the centre before leaving the screen: the
                // nearer of the side edge (half width / |cos|) and the top or bottom edge (half
                // height / |sin|). The 1e-6 guard keeps horizontal and vertical rays from dividing
                // by zero. On 1920x1080 at 0 rad reach is 960; at 45° the side gives 1357.6 and
                // the top 763.7, so reach is 763.7.
                double toSide = Math.Abs(cos) > 1e-6 ? s.Width / 2f / Math.Abs(cos) : double.MaxValue;
                double toTop = Math.Abs(sin) > 1e-6 ? s.Height / 2f / Math.Abs(sin) : double.MaxValue;
                double reach = Math.Min(toSide, toTop);
                // Each wedge starts at the screen edge and points back toward the centre (an + π),
                // covering 35–62% of the way in. Every third wedge is Paper and the rest Ink;
                // speed 0 leaves them still.
                Wedge(cx + cos * reach, cy + sin * reach, an + Math.PI, reach * Rand(0.35, 0.62), Rand(14, 34) * scale, i % 3 == 2 ? Paper : Ink, Rand(1.3, 1.7), 0, 0, false);
            }
            // The four columns sit at 10–22% and 78–90% of the width, away from the centred title.
            double[] columns = { 0.1, 0.22, 0.78, 0.9 };
            int px = (int)Math.Round(Math.Max(28, s.Height * 0.075));
            int k = 0;
            foreach (double col in columns)
            {
                for (int row = 0; row < 4; row++)
                {
                    // This gives 16 marks in all. Each row sits a quarter px further right, so the
                    // columns slant, and k delays the marks 0.05 s apart, the last at 0.87 s.
                    Menace(s.X + s.Width * col + row * px * 0.25, s.Y + s.Height * (0.2 + 0.17 * row) + Rand(-10, 10) * scale, px, 0.12 + 0.05 * k, scale, 1.9, true);
                    k++;
                }
            }
        }

        // A petal shower over the screen and a few blooming flowers.
        void MaxSakura(RectangleF s, double scale)
        {
            // 260 petals are scattered over the screen, drifting right and down, with delays up to
            // 1 s; grow makes each pop in from 0.1 scale.
            for (int i = 0; i < 260; i++)
                Petal(s.X + s.Width * Rand(0, 0.95), s.Y + s.Height * Rand(0, 0.95), Rand(6, 12) * scale, Rand(160, 420) * scale, Rand(80, 240) * scale, Rand(2, 3), Rand(0, 1), true);
            for (int i = 0; i < 7; i++)
            {
                double x = s.X + s.Width * Rand(0.1, 0.9);
                double y = s.Y + s.Height * Rand(0.15, 0.85);
                double r = Rand(22, 36) * scale;
                // Flowers bloom 0.12 s apart, from 0.1 s to 0.82 s.
                double delay = 0.1 + 0.12 * i;
                double spin = Rand(-1.2, 1.2);
                double angle = Rand(0, 2 * Math.PI);
                for (int j = 0; j < 5; j++)
                    world.Add(new Particle { Kind = PKind.Chunk, X = x, Y = y, Size = r * 2 + 1, Poly = PetalShape(r, 1), Angle = angle + 2 * Math.PI * j / 5, Spin = spin, Life = 1.8, Delay = delay, Scale0 = 0.1, Scale1 = 1, PopTime = 0.35, Color = Blossom[j % 2] });
                world.Add(new Particle { Kind = PKind.Ember, X = x, Y = y, Size = r * 0.3, Life = 1.8, Delay = delay, Color = Color.FromArgb(255, 255, 220, 120) });
            }
        }

        // A grid of squares popping in outward from the caret, then eight square bursts.
        void MaxPixel(PointF at, RectangleF s, double scale)
        {
            // The cell size keeps the grid at about 900 cells or fewer but never below 56
            // scale-units. On 1920x1080, sqrt(2304) = 48, so 56 wins, giving 34 columns by 19
            // rows.
            double cell = Math.Max(56 * scale, Math.Sqrt(s.Width * s.Height / 900.0));
            double diag = Math.Sqrt(s.Width * s.Width + s.Height * s.Height);
            for (double y = s.Y + cell / 2; y < s.Bottom; y += cell)
            {
                for (double x = s.X + cell / 2; x < s.Right; x += cell)
                {
                    double d = Math.Sqrt((x - at.X) * (x - at.X) + (y - at.Y) * (y - at.Y));
                    // The hue band changes every two cells of distance from the caret, which draws
                    // concentric colour rings. The delay 0.9 * d / diag makes the squares pop in
                    // as a wave moving out from the caret over up to 0.9 s.
                    Square(x, y, cell * 0.36, 0, 0, Palette.Fill(RetroHues[(int)(d / (cell * 2)) % RetroHues.Length]), 0.55, 0.9 * d / diag, 0, 0, true);
                }
            }
            // Eight bursts 0.1 s apart from 0.3 s, each with 8 directions times 3 speeds (240, 350
            // and 460 scale-units); the hue steps with the speed.
            for (int i = 0; i < 8; i++)
            {
                double x = s.X + s.Width * Rand(0.1, 0.9);
                double y = s.Y + s.Height * Rand(0.1, 0.8);
                double delay = 0.3 + 0.1 * i;
                for (int j = 0; j < 8; j++)
                    for (int k = 0; k < 3; k++)
                    {
                        double an = 2 * Math.PI * j / 8;
                        double sp = (240 + 110 * k) * scale;
                        Square(x, y, 4 * scale, Math.Cos(an) * sp, Math.Sin(an) * sp, Palette.Fill(RetroHues[(i + k) % RetroHues.Length]), 0.6, delay, 2.5);
                    }
            }
        }

        void CenterLabel(string text, int px, Color[] c, float x, float y, double delay)
        {
            // c needs at least three colours: fill, highlight and outline. If the glyph cache
            // returns no sprite, the label is skipped.
            Sprite s = glyphs.Text(text, px, c[0], c[1], c[2]);
            if (s == null) return;
            // None of the RemoveTag calls in this class clears tag 5, so both MAX labels live
            // their full 2.4 s.
            world.Add(new Particle { Kind = PKind.Label, Tag = 5, Sprite = s, X = x, Y = y, Vy = -12, Scale0 = 1.8, Scale1 = 1, PopTime = 0.22, Life = 2.4, Delay = delay, Unfrozen = true });
        }

        // --- slash skin ----------------------------------------------------

        // A cut through a single point.
        void PickCut(PointF on, bool line) => PickCut(on, line, on);

        // A line cut gets a shallow angle, a letter cut a steep one.
        void PickCut(PointF on, bool line, PointF end)
        {
            // cut is an angle in radians. Negative values tilt the line up to the right, since
            // negative y is upward here, as the upward spark fans show. Line blasts get -0.22 to
            // -0.08 and single letters -0.95 to -0.4.
            cut = line ? Rand(-0.22, -0.08) : Rand(-0.95, -0.4);
            // cutAt is the point the cut passes through, and Split measures sides from it; cutEnd
            // is read only by SlashBoom to size its blade.
            cutAt = on;
            cutEnd = end;
        }

        // Sends a piece away from the cut line; its side of the line picks the
        // direction, and it drifts a little along the cut.
        void Split(Particle p, double speed)
        {
            // side is the sign of the cross product of the cut direction and the piece's offset.
            // With cut = 0, a piece below cutAt (ry > 0) gets side 1 and moves down, while one
            // above moves up; a piece exactly on the line counts as side 1.
            double nx = Math.Cos(cut), ny = Math.Sin(cut);
            double rx = p.X - cutAt.X, ry = p.Y - cutAt.Y;
            double side = nx * ry - ny * rx >= 0 ? 1 : -1;
            double push = Rand(0.8, 1.3) * speed, hop = Rand(0.2, 0.5) * speed;
            // Moves perpendicular to the cut by push, plus hop along it.
            p.Vx = -ny * side * push + nx * side * hop;
            p.Vy = nx * side * push + ny * side * hop;
            p.Spin = side * Rand(0.5, 2.5);   // cut pieces turn as they separate
            // Split replaces the velocity and spin the caller set and keeps only 60% of the
            // piece's gravity.
            p.Gravity *= 0.6;
        }

        // One stroke through the letter, with glints.
        void SlashLetter(PointF at, int px, int tier, double scale)
        {
            // The stroke runs along the cut that Letter chose and waits 0.042 s, within the 0.07 s
            // LetterPop. It grows in length with tier, and its thickness is 9% of px with a floor
            // of 2.5 scale-units.
            Blade(at.X, at.Y, cut, px * (1.9 + 0.2 * tier), Math.Max(2.5 * scale, px * 0.09), 0.20, 0.042);
            Glints(at.X, at.Y, cut, px * 0.9, 3 + tier, scale * Intensity, 0.042);
        }

        // One to five strokes at the milestone's point, more of them, rotated,
        // as the level climbs.
        void SlashMilestone(PointF at, int level, double scale)
        {
            // Integer division gives two strokes at levels 1 and 2, three at 3 and 4, four at 5
            // and 6, and five from level 7 up.
            int n = Math.Min(5, 1 + (level + 1) / 2);
            double baseAngle = Rand(-0.9, -0.4);
            for (int i = 0; i < n; i++)
            {
                // Strokes are π / n apart, spreading over half a turn, since each blade runs both
                // ways through the point. Each one starts Hit (0.05 s) after the last.
                double a = baseAngle + Math.PI * i / n;
                double life = 0.36, delay = Hit * i;
                Blade(at.X, at.Y, a, (110 + 26 * level) * scale * Intensity, (4 + 0.6 * level) * scale, life, delay);
                Glints(at.X, at.Y, a, (50 + 12 * level) * scale, 4 + level, scale * Intensity, delay);
            }
        }

        // The blast as one long cut along the line, with smaller cross cuts
        // added by tier.
        void SlashBoom(PointF at, int tier, double sp, double scale)
        {
            // cutAt is the centre of the laid-out letters and cutEnd is the caret, so the X
            // distance is half the row's width. Blade takes this value as its full length, so the
            // stroke reaches half / 2 to each side: the row plus 100 * sp * scale beyond each end.
            // With 10 letters at a step of 20 the distance is 100, and at sp = scale = 1 the blade
            // is 400 long against a 200-wide row.
            double half = 2f * Math.Abs(cutEnd.X - cutAt.X) + 200 * sp * scale;   // covers every word at every scale
            Blade(cutAt.X, cutAt.Y, cut, half, 9 * sp * scale, 0.42, 0);
            Glints(cutAt.X, cutAt.Y, cut, half / 2, (int)(24 * sp * Intensity), scale * Intensity, 0);
            // There are 1 + tier cross cuts, alternating sides and turned 0.45–0.8 of a right
            // angle from the cut. Each is placed within 30% of half / 2 from the centre in X and
            // ±20 scale-units in Y, and starts 0.06 s after the previous one.
            int fans = 1 + tier;
            for (int i = 0; i < fans; i++)
            {
                double a = cut + Math.PI / 2 * (i % 2 == 0 ? 1 : -1) * Rand(0.45, 0.8);
                double delay = 0.06 * (1 + i), x = cutAt.X + Rand(-0.3, 0.3) * half / 2, y = cutAt.Y + Rand(-20, 20) * scale;
                Blade(x, y, a, Rand(200, 360) * sp * scale, 6 * sp * scale, 0.32, delay);
                Glints(x, y, a, 100 * sp * scale, 8, scale * Intensity, delay);
            }
        }

        // Two crossing strokes and a thin one through the middle.
        void SlashCritical(PointF at, int px, double scale)
        {
            // Thickness is 20% of px with a floor of 5 scale-units. The two main blades cross at
            // ±0.75 rad, the second 0.06 s after the first; the thin third one, 0.45 as thick and
            // 9 px long, lands at 0.1 s.
            double thick = Math.Max(5 * scale, px * 0.20);
            Blade(at.X, at.Y, -0.75, px * 5.5, thick, 0.34, 0);
            Blade(at.X, at.Y,  0.75, px * 5.5, thick, 0.34, 0.06);
            Blade(at.X, at.Y,  0.08, px * 9.0, thick * 0.45, 0.30, 0.1);
            Glints(at.X, at.Y, -0.75, px * 2.4, 10, scale * Intensity, 0);
            Glints(at.X, at.Y,  0.75, px * 2.4, 10, scale * Intensity, 0.06);
        }

        // MAX COMBO: nine long, thick blades across the screen, one every 0.08 s,
        // every second one turned toward the vertical.
        void MaxSlash(RectangleF s, float cx, float cy, double scale)
        {
            double diag = Math.Sqrt(s.Width * s.Width + s.Height * s.Height);
            for (int i = 0; i < 9; i++)
            {
                // Even strokes keep an angle within ±0.9 rad, and odd ones add 0.6 to 1 of a right
                // angle on top of that.
                double a = Rand(-0.9, 0.9) + (i % 2 == 0 ? 0 : Math.PI / 2 * Rand(0.6, 1));
                double delay = 0.08 * i;
                double x = cx + Rand(-0.2, 0.2) * s.Width, y = cy + Rand(-0.2, 0.2) * s.Height;
                // Each blade is 75–95% of the screen diagonal, starts within ±20% of the width and
                // height from the centre, lives 1.1 s and is drawn with edge off.
                Blade(x, y, a, diag * Rand(0.75, 0.95), Rand(18, 32) * scale, 1.1, delay, false);
                Glints(x, y, a, diag * 0.45, 26, scale * Intensity * 1.5, delay);
            }
        }

        // One blade: a steel outline with a brighter core, popping in.
        void Blade(double x, double y, double a, double len, double width, double life, double delay, bool edge = true)
        {
            // Both particles of the stroke share this bend, so the outline and the core curve the
            // same way.
            double bend = (rnd.Next(2) != 0 ? -1 : 1) * width * 0.9;   // one bend direction per stroke
            // The outline (Steel, 1.9 times the width, full length) is added first and the core
            // (BladeCore, the width, 96% of the length) second. Both pop from 0.3 to full size
            // over Hit.
            foreach (bool core in new[] { false, true })
                world.Add(new Particle { Kind = PKind.Chunk, X = x, Y = y, Angle = a, Size = len / 2 + width * 3, Poly = BladeShape(core ? len * 0.96 : len, core ? width : width * 1.9, bend), Life = life, Delay = delay, Scale0 = 0.3, Scale1 = 1, PopTime = Hit, Unfrozen = true, NoEdge = !edge, Color = core ? BladeCore : Steel });
        }

        // A tapered outline along x, bent to one side by bend.
        static PointF[] BladeShape(double len, double thick, double bend)
        {
            // Sixteen points: the first eight walk the upper edge from t = -1 to 1, and index 15 -
            // k holds the matching lower point, so the polygon returns along the bottom.
            var p = new PointF[16];
            for (int k = 0; k < 8; k++)
            {
                // taper = 1 - t² is 0 at both tips and 1 in the middle. bend shifts both edges the
                // same way while their gap stays taper * thick: with thick 10 and bend 9, the
                // middle spans -14 to -4, entirely on one side of the axis.
                double t = -1 + 2 * k / 7.0, taper = 1 - t * t;
                p[k] = new PointF((float)(t * len / 2), (float)(-taper * (thick / 2 + bend)));
                p[15 - k] = new PointF((float)(t * len / 2), (float)(taper * (thick / 2 - bend)));
            }
            return p;
        }

        // Sparks along a blade, thrown sideways off it to both sides.
        void Glints(double x, double y, double a, double half, int count, double s, double delay)
        {
            // Each spark starts at a random point within half of the centre along the blade and
            // alternates sides. It is pushed perpendicular at 120–420 * s, plus up to 30% of that
            // along the blade. Width uses max(1, s), so a small s never thins the sparks; every
            // third spark is Steel and the rest Paper.
            double nx = Math.Cos(a), ny = Math.Sin(a);
            for (int i = 0; i < count; i++)
            {
                double o = Rand(-1, 1) * half, side = i % 2 == 0 ? 1 : -1;
                double push = Rand(120, 420) * s, hop = Rand(-0.3, 0.3) * push;
                world.Add(new Particle { Kind = PKind.Spark, X = x + nx * o, Y = y + ny * o, Vx = -ny * side * push + nx * hop, Vy = nx * side * push + ny * hop, Width = Rand(1.2, 2.2) * Math.Max(1, s), Gravity = 300 * s, Drag = 4, Life = Rand(0.18, 0.4), Delay = delay, Color = i % 3 == 0 ? Steel : Paper });
            }
        }

        /// <summary>
        /// True from MaxCombo (100) upward.
        /// </summary>
        public static bool IsMax(int combo) => combo >= MaxCombo;
    }
}
