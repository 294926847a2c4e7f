using System;
using System.Collections.Generic;
using System.Drawing;

namespace TypingFireworks
{
    /// <summary>
    /// One moving piece of a burst. Effects fills in the fields; the World runs it.
    /// </summary>
    public sealed class Particle
    {
        public PKind Kind;
        public double X, Y, Vx, Vy;
        // Puff, Ring and Flash grow from Size to Size2; Chunk uses Size as its reach.
        public double Size, Size2, Width;
        public double Life, Delay;
        public double Gravity, Drag, Spin, Angle;
        // Most particles leave these unset, so they start at 1: no pop, fully opaque.
        public double Scale0 = 1, Scale1 = 1, PopTime, Opacity = 1;
        public Color Color;
        public Sprite Sprite;
        public PointF[] Poly;
        public int Tag;
        // Keeps moving and ageing through a freeze.
        public bool Unfrozen;
        public bool NoEdge;
        public double Age;
        public RectangleF Clip;

        /// <summary>Share of its life that has passed, 0 to 1.</summary>
        public double T { get { return Life > 0 ? Math.Min(1, Age / Life) : 1; } }

        public double Scale
        {
            get { return PopTime > 0 && Age < PopTime ? Scale0 + (Scale1 - Scale0) * Age / PopTime : Scale1; }
        }

        /// <summary>Opacity, faded out over the last 30% of its life.</summary>
        public double Alpha { get { return Opacity * Math.Max(0, Math.Min(1, (1 - T) / 0.3)); } }

        /// <summary>Size grown toward Size2, fast at first and easing out.</summary>
        public double Grown
        {
            get { double u = 1 - T; return Size + (Size2 - Size) * (1 - u * u); }
        }
    }

    /// <summary>A bitmap, drawn centred on its particle.</summary>
    public sealed class Sprite
    {
        public readonly Bitmap Image;

        public Sprite(Bitmap image) { Image = image; }
    }

    /// <summary>
    /// All live particles, with the freeze, shake and sweep that act on the whole picture.
    /// </summary>
    public sealed class World
    {
        readonly List<Particle> particles = new List<Particle>();
        readonly Random rnd = new Random(7);
        double freeze;
        double shake, shakeTime, shakeAge;
        RectangleF sweep;
        double sweepTime, sweepAge;

        /// <summary>Particles added while this is not empty are drawn only inside it.</summary>
        public RectangleF ClipNew;

        public IList<Particle> Particles { get { return particles; } }

        public double FreezeLeft { get { return freeze; } }

        /// <summary>Nothing left to draw: the overlay may hide.</summary>
        public bool Idle { get { return particles.Count == 0 && SweepDone >= 1; } }

        public void Add(Particle p)
        {
            p.Clip = ClipNew;
            particles.Add(p);
        }

        public void Freeze(double seconds)
        {
            // The longest freeze asked for wins.
            freeze = Math.Max(freeze, seconds);
        }

        public void Shake(double amplitude, double seconds)
        {
            shake = amplitude;
            shakeTime = seconds;
            shakeAge = 0;
        }

        public double ShakeLeft()
        {
            return shakeTime > 0 ? shake * Math.Max(0, 1 - shakeAge / shakeTime) : 0;
        }

        /// <summary>The jitter to draw with now, up to ShakeLeft in each direction.</summary>
        public PointF ShakeOffset()
        {
            double s = ShakeLeft();
            return new PointF((float)((rnd.NextDouble() * 2 - 1) * s), (float)((rnd.NextDouble() * 2 - 1) * s));
        }

        public void RemoveTag(int tag)
        {
            particles.RemoveAll(p => p.Tag == tag);
        }

        public void StartSweep(RectangleF rect, double seconds)
        {
            sweep = rect;
            sweepTime = seconds;
            sweepAge = 0;
        }

        public RectangleF SweepRect { get { return sweep; } }

        /// <summary>How far the sweep has come, 0 to 1; 1 when none runs.</summary>
        public double SweepDone { get { return sweepTime > 0 ? Math.Min(1, sweepAge / sweepTime) : 1; } }

        public void Step(double dt)
        {
            bool frozen = freeze > 0;
            freeze = Math.Max(0, freeze - dt);
            shakeAge += dt;
            sweepAge += dt;
            foreach (Particle p in particles)
            {
                if (frozen && !p.Unfrozen) continue;
                if (p.Delay > 0)
                {
                    p.Delay -= dt;
                    continue;
                }
                p.Age += dt;
                if (p.Drag > 0)
                {
                    double k = Math.Exp(-p.Drag * dt);
                    p.Vx *= k;
                    p.Vy *= k;
                }
                p.Vy += p.Gravity * dt;
                p.X += p.Vx * dt;
                p.Y += p.Vy * dt;
                p.Angle += p.Spin * dt;
            }
            particles.RemoveAll(p => p.Age >= p.Life);
        }
    }

    /// <summary>
    /// Hues 0 to 23 round the colour wheel; -1 gives greys.
    /// </summary>
    public static class Palette
    {
        public static Color Fill(int h)
        {
            if (h < 0) return Color.FromArgb(255, 150, 150, 160);
            return FromHue(h * 15.0);
        }

        // Fill, paled halfway toward white.
        public static Color Light(int h)
        {
            Color c = Fill(h);
            return Color.FromArgb(255, (c.R + 255) / 2, (c.G + 255) / 2, (c.B + 255) / 2);
        }

        static Color FromHue(double deg)
        {
            // Full value, saturation 0.8: the six-sector HSV formula.
            const double s = 0.8;
            double f = deg / 60 % 1;
            int sector = (int)(deg / 60) % 6;
            int v = 255, lo = (int)(255 * (1 - s)), down = (int)(255 * (1 - s * f)), up = (int)(255 * (1 - s * (1 - f)));
            switch (sector)
            {
                case 0: return Color.FromArgb(255, v, up, lo);
                case 1: return Color.FromArgb(255, down, v, lo);
                case 2: return Color.FromArgb(255, lo, v, up);
                case 3: return Color.FromArgb(255, lo, down, v);
                case 4: return Color.FromArgb(255, up, lo, v);
                default: return Color.FromArgb(255, v, lo, down);
            }
        }
    }
}
