using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace TypingFireworks
{
    /// <summary>
    /// The program: creates its parts, joins them, and runs each keystroke through them.
    /// </summary>
    sealed class App : ApplicationContext
    {
        // Effects.Intensity for Settings.Strength 1, 2 and 3.
        static readonly double[] Intensities = { 0.7, 1, 1.4 };
        static readonly string[] DemoLine = { "타", "자", " ", "폭", "죽", "!" };

        readonly Settings settings;
        readonly Tray tray;
        readonly World world = new World();
        readonly Overlay overlay;
        readonly Effects effects;
        readonly Engine engine;
        readonly SoundEngine sound = new SoundEngine();
        readonly BurstSounds sounds = new BurstSounds();
        readonly UiaHelper uia = new UiaHelper();
        readonly CaretFinder caret;
        readonly KeyboardHook hook;
        readonly double scale;

        public App() : this(Settings.Load(Settings.DefaultPath))
        {
        }

        public App(Settings settings)
        {
            this.settings = settings;
            overlay = new Overlay(world);
            using (Graphics g = overlay.CreateGraphics()) scale = g.DpiX / 96.0;
            effects = new Effects(world, new GlyphCache(), Environment.TickCount);
            engine = new Engine(effects, Environment.TickCount);
            caret = new CaretFinder(uia);
            // The tray's menu shows the Engine's counts, so it comes after the Engine.
            bool autostarted = AutostartDefault.Apply(settings, Application.ExecutablePath);
            tray = new Tray(this, settings);
            if (autostarted)
                tray.Balloon("타자 폭죽", "트레이에서 실행 중이에요. Windows를 시작할 때 같이 실행되고, 아이콘을 우클릭하면 설정을 열 수 있어요.");
            new Thread(uia.Warm) { IsBackground = true, Name = "uia warm" }.Start();
            hook = new KeyboardHook(overlay, OnKey);
        }

        public long Letters { get { return engine.Letters; } }
        public long Booms { get { return engine.Booms; } }

        void OnKey(RawKey key)
        {
            string text;
            StrokeKind kind = engine.Classify(key, out text);
            if (kind == StrokeKind.None || settings.Paused) return;
            if (settings.QuietFullscreen && CaretFinder.FullScreenInFront()) return;
            bool password;
            CaretInfo c = caret.Find(out password);
            if (password && kind == StrokeKind.Letter) text = "•";
            Apply();
            RectangleF screen = Screen.FromPoint(c.Point).Bounds;
            Play(engine.Stroke(kind, text, c.Point, c.Height, scale, screen));
            overlay.Wake();
        }

        // The tray changes the settings directly, so they are read again for every burst.
        void Apply()
        {
            effects.Style = settings.Style;
            effects.Intensity = Intensities[settings.Strength - 1];
            effects.ShowLetters = settings.Letters;
        }

        void Play(BurstSound s)
        {
            if (settings.Sound) sound.Play(sounds.For(s), settings.Volume / 100.0);
        }

        /// <summary>A line blast at the centre of the primary screen; it counts nothing.</summary>
        public void Demo()
        {
            Apply();
            Rectangle r = Screen.PrimaryScreen.Bounds;
            effects.Boom(new PointF(r.X + r.Width / 2f, r.Y + r.Height / 2f), 24 * scale, scale, new List<string>(DemoLine), 0);
            Play(BurstSound.Boom);
            overlay.Wake();
        }

        public void Quit()
        {
            hook.Dispose();
            tray.Dispose();
            sound.Dispose();
            overlay.Dispose();
            ExitThread();
        }
    }
}
