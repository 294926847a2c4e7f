using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace TypingFireworks
{
    /// <summary>The tray icon, drawn in code so that the program ships no image files.</summary>
    public static class IconArt
    {
        /// <summary>A small firework burst: rays round a bright core, size by size.</summary>
        public static Icon TrayIcon(int size)
        {
            using (var b = new Bitmap(size, size))
            {
                using (Graphics g = Graphics.FromImage(b))
                {
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    float c = size / 2f, r = size * 0.46f;
                    for (int i = 0; i < 8; i++)
                    {
                        double an = Math.PI * 2 * i / 8;
                        float len = i % 2 == 0 ? r : r * 0.7f;
                        using (var pen = new Pen(Palette.Fill(i * 3), Math.Max(1.5f, size / 10f)) { StartCap = LineCap.Round, EndCap = LineCap.Round })
                            g.DrawLine(pen, c + (float)Math.Cos(an) * r * 0.3f, c + (float)Math.Sin(an) * r * 0.3f,
                                c + (float)Math.Cos(an) * len, c + (float)Math.Sin(an) * len);
                    }
                    float core = size * 0.16f;
                    using (var brush = new SolidBrush(Color.FromArgb(255, 255, 236, 150)))
                        g.FillEllipse(brush, c - core, c - core, core * 2, core * 2);
                }
                return Icon.FromHandle(b.GetHicon());
            }
        }
    }
}
