using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace TypingFireworks
{
    /// <summary>One piece of a cut glyph; OffX, OffY are its centre less the glyph's centre.</summary>
    public sealed class GlyphPiece
    {
        public Sprite Sprite;
        public double OffX, OffY;
    }

    public sealed class GlyphArt
    {
        public Sprite Whole;
        public List<GlyphPiece> Pieces = new List<GlyphPiece>();
    }

    /// <summary>
    /// Letters and labels drawn once as bitmaps and kept, as the same letters come again and again.
    /// </summary>
    public sealed class GlyphCache
    {
        // GDI+ puts another face in its place where Malgun Gothic is missing.
        const string FontName = "Malgun Gothic";
        // A long typing session meets many sizes and hues; past this the cache starts over.
        const int MaxEntries = 1000;

        static readonly Color Outline = Color.FromArgb(255, 28, 20, 36);

        readonly Dictionary<string, GlyphArt> glyphs = new Dictionary<string, GlyphArt>();
        readonly Dictionary<string, Sprite> texts = new Dictionary<string, Sprite>();
        readonly Random rnd = new Random(11);
        readonly FontFamily family;

        public GlyphCache()
        {
            using (var font = new Font(FontName, 12, FontStyle.Bold, GraphicsUnit.Pixel))
                family = font.FontFamily;
        }

        public GlyphArt Glyph(string text, int px, int hue, int cut)
        {
            string key = text + "\n" + px + "\n" + hue + "\n" + cut;
            GlyphArt art;
            if (glyphs.TryGetValue(key, out art)) return art;
            if (glyphs.Count > MaxEntries) glyphs.Clear();
            Bitmap whole = Render(text, px, Palette.Fill(hue), Palette.Light(hue), Outline, Math.Max(2f, px / 14f));
            if (whole != null)
            {
                art = new GlyphArt { Whole = new Sprite(whole) };
                Cut(whole, cut, art.Pieces);
            }
            glyphs[key] = art;
            return art;
        }

        public Sprite Text(string text, int px, Color fill, Color light, Color edge)
        {
            string key = text + "\n" + px + "\n" + fill.ToArgb() + "\n" + light.ToArgb() + "\n" + edge.ToArgb();
            Sprite s;
            if (texts.TryGetValue(key, out s)) return s;
            if (texts.Count > MaxEntries) texts.Clear();
            Bitmap b = Render(text, px, fill, light, edge, Math.Max(3f, px / 6f));
            s = b == null ? null : new Sprite(b);
            texts[key] = s;
            return s;
        }

        // Bold text with an outline of the given width, shaded from light at the top to fill below;
        // null when the text draws nothing.
        Bitmap Render(string text, int px, Color fill, Color light, Color edge, float edgeWidth)
        {
            if (string.IsNullOrEmpty(text) || px <= 0) return null;
            using (var path = new GraphicsPath())
            {
                path.AddString(text, family, (int)FontStyle.Bold, px, PointF.Empty, StringFormat.GenericTypographic);
                RectangleF r = path.GetBounds();
                if (r.Width <= 0 || r.Height <= 0) return null;
                float pad = edgeWidth + 2;
                int w = (int)Math.Ceiling(r.Width + 2 * pad), h = (int)Math.Ceiling(r.Height + 2 * pad);
                using (var m = new Matrix())
                {
                    m.Translate(pad - r.X, pad - r.Y);
                    path.Transform(m);
                }
                var b = new Bitmap(w, h, PixelFormat.Format32bppArgb);
                using (Graphics g = Graphics.FromImage(b))
                using (var pen = new Pen(edge, edgeWidth * 2) { LineJoin = LineJoin.Round })
                using (var brush = new LinearGradientBrush(new Rectangle(0, 0, w, h), light, fill, LinearGradientMode.Vertical))
                {
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    // The pen is centred on the outline, so half of it hides under the fill.
                    g.DrawPath(pen, path);
                    g.FillPath(brush, path);
                }
                return b;
            }
        }

        // cut 0: a handful of irregular shards around seed points; cut n: an n by n grid of blocks.
        void Cut(Bitmap whole, int cut, List<GlyphPiece> pieces)
        {
            int w = whole.Width, h = whole.Height;
            int[] argb = Pixels(whole);
            int count;
            Func<int, int, int> owner;
            if (cut > 0)
            {
                count = cut * cut;
                owner = (x, y) => Math.Min(cut - 1, y * cut / h) * cut + Math.Min(cut - 1, x * cut / w);
            }
            else
            {
                count = 5 + rnd.Next(3);
                var seeds = new PointF[count];
                for (int i = 0; i < count; i++)
                {
                    double an = 2 * Math.PI * i / count + rnd.NextDouble() * 0.8;
                    double rr = 0.15 + rnd.NextDouble() * 0.3;
                    seeds[i] = new PointF((float)(w * (0.5 + Math.Cos(an) * rr)), (float)(h * (0.5 + Math.Sin(an) * rr)));
                }
                owner = (x, y) =>
                {
                    int best = 0;
                    float bestD = float.MaxValue;
                    for (int i = 0; i < seeds.Length; i++)
                    {
                        float dx = x - seeds[i].X, dy = y - seeds[i].Y, d = dx * dx + dy * dy;
                        if (d < bestD) { bestD = d; best = i; }
                    }
                    return best;
                };
            }

            var who = new int[w * h];
            var left = new int[count]; var top = new int[count]; var right = new int[count]; var bottom = new int[count];
            for (int i = 0; i < count; i++) { left[i] = top[i] = int.MaxValue; right[i] = bottom[i] = -1; }
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    if ((argb[y * w + x] >> 24) == 0) { who[y * w + x] = -1; continue; }
                    int k = owner(x, y);
                    who[y * w + x] = k;
                    left[k] = Math.Min(left[k], x); right[k] = Math.Max(right[k], x);
                    top[k] = Math.Min(top[k], y); bottom[k] = Math.Max(bottom[k], y);
                }

            for (int k = 0; k < count; k++)
            {
                if (right[k] < 0) continue;   // nothing drawn in this piece
                int pw = right[k] - left[k] + 1, ph = bottom[k] - top[k] + 1;
                var part = new int[pw * ph];
                for (int y = 0; y < ph; y++)
                    for (int x = 0; x < pw; x++)
                    {
                        int at = (top[k] + y) * w + left[k] + x;
                        if (who[at] == k) part[y * pw + x] = argb[at];
                    }
                pieces.Add(new GlyphPiece
                {
                    Sprite = new Sprite(FromPixels(part, pw, ph)),
                    OffX = left[k] + pw / 2.0 - w / 2.0,
                    OffY = top[k] + ph / 2.0 - h / 2.0
                });
            }
        }

        static int[] Pixels(Bitmap b)
        {
            var data = b.LockBits(new Rectangle(0, 0, b.Width, b.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            var argb = new int[b.Width * b.Height];
            for (int y = 0; y < b.Height; y++)
                Marshal.Copy(data.Scan0 + y * data.Stride, argb, y * b.Width, b.Width);
            b.UnlockBits(data);
            return argb;
        }

        static Bitmap FromPixels(int[] argb, int w, int h)
        {
            var b = new Bitmap(w, h, PixelFormat.Format32bppArgb);
            var data = b.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            for (int y = 0; y < h; y++)
                Marshal.Copy(argb, y * w, data.Scan0 + y * data.Stride, w);
            b.UnlockBits(data);
            return b;
        }
    }
}
