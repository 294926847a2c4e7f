using System;

namespace TypingFireworks
{
    /// <summary>
    /// The burst sounds, synthesised once at start as 44.1 kHz 16-bit mono, as SoundEngine.Play
    /// takes them.
    /// </summary>
    public sealed class BurstSounds
    {
        const int Rate = 44100;

        readonly Random rnd = new Random(5);
        public readonly short[] Pop, Crack, Crumble, Boom;

        public BurstSounds()
        {
            // A short falling blip.
            Pop = Make(0.06, 0.35, (t, u) => Math.Sin(2 * Math.PI * (900 * t - 2500 * t * t)) * Math.Exp(-u * 6));
            // A sharp noise burst over a high click.
            Crack = Make(0.14, 0.6, (t, u) => (Noise() * 0.7 + Math.Sin(2 * Math.PI * 2400 * t) * 0.3) * Math.Exp(-u * 9));
            // Sparse grains of noise, thinning out.
            Crumble = Make(0.25, 0.4, (t, u) => (rnd.NextDouble() < 0.12 * (1 - u) ? Noise() : 0) + Noise() * 0.1 * (1 - u));
            // A low falling thump with rumble.
            double lp = 0;
            Boom = Make(0.7, 0.9, (t, u) =>
            {
                lp += (Noise() - lp) * 0.05;
                return (Math.Sin(2 * Math.PI * (90 * t - 35 * t * t)) * 0.7 + lp * 1.5) * Math.Exp(-u * 4);
            });
        }

        public short[] For(BurstSound s)
        {
            switch (s)
            {
                case BurstSound.Pop: return Pop;
                case BurstSound.Crack: return Crack;
                case BurstSound.Crumble: return Crumble;
                case BurstSound.Boom: return Boom;
                default: return null;
            }
        }

        double Noise()
        {
            return rnd.NextDouble() * 2 - 1;
        }

        // wave(t, u) at t seconds, u the share of the sound gone by; a 3 ms fade-in avoids a click.
        static short[] Make(double seconds, double peak, Func<double, double, double> wave)
        {
            int n = (int)(seconds * Rate);
            var s = new short[n];
            for (int i = 0; i < n; i++)
            {
                double t = (double)i / Rate;
                double v = wave(t, (double)i / n) * Math.Min(1, t / 0.003) * peak;
                s[i] = (short)(Math.Max(-1, Math.Min(1, v)) * short.MaxValue);
            }
            return s;
        }
    }
}
