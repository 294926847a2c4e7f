using System;
using System.Drawing;
using System.Windows.Forms;

namespace TypingFireworks
{
    /// <summary>
    /// The tray icon and its menu - the program's only visible surface.
    ///
    /// There is no taskbar button; the tray menu is where its behaviour is changed.
    /// </summary>
    sealed class Tray : IDisposable
    {
        readonly App app;
        readonly Settings settings;
        readonly NotifyIcon icon = new NotifyIcon();
        readonly ContextMenuStrip menu = new ContextMenuStrip();
        readonly Icon image;

        public Tray(App app, Settings settings)
        {
            this.app = app;
            this.settings = settings;

            // Sized to the system small-icon width. The icon is kept so Dispose can release it.
            image = IconArt.TrayIcon(SystemInformation.SmallIconSize.Width);
            icon.Icon = image;
            icon.ContextMenuStrip = menu;
            menu.ShowImageMargin = false;
            menu.ShowCheckMargin = true;
            // The menu is rebuilt on every open, so counters and check marks show the current
            // state.
            menu.Opening += delegate(object s, System.ComponentModel.CancelEventArgs e) { Build(); };
            icon.MouseClick += delegate(object s, MouseEventArgs e)
            {
                // Left click plays a demonstration burst.
                if (e.Button == MouseButtons.Left) app.Demo();
            };

            Build();
            UpdateText();
            icon.Visible = true;
        }

        public void Balloon(string title, string text)
        {
            icon.BalloonTipTitle = title;
            icon.BalloonTipText = text;
            icon.BalloonTipIcon = ToolTipIcon.None;
            icon.ShowBalloonTip(6000);
        }

        void UpdateText()
        {
            // NotifyIcon.Text rejects text longer than 63 characters, so both strings must stay
            // short.
            icon.Text = settings.Paused ? "타자 폭죽 (멈춤)" : "타자 폭죽 — 우클릭으로 설정";
        }

        void Build()
        {
            menu.Items.Clear();

            var count = new ToolStripMenuItem(
                "타자 폭죽 · " + app.Letters.ToString("N0") + "타 · 폭발 " + app.Booms.ToString("N0") + "번");
            count.Enabled = false;
            menu.Items.Add(count);
            menu.Items.Add(new ToolStripSeparator());

            Check("잠깐 멈추기", settings.Paused, delegate
            {
                settings.Paused = !settings.Paused;
                Save();
            });

            Check("소리", settings.Sound, delegate
            {
                settings.Sound = !settings.Sound;
                Save();
            });

            var volume = new ToolStripMenuItem("소리 크기");
            string[] names = { "작게", "보통", "크게" };
            for (int i = 0; i < names.Length; i++)
            {
                // Declared inside the loop so each delegate captures its own value rather than the
                // shared loop index. VolumeChoices needs at least three entries.
                int v = Settings.VolumeChoices[i];
                var item = new ToolStripMenuItem(names[i], null, delegate
                {
                    settings.Volume = v;
                    // Picking a volume also turns sound back on.
                    settings.Sound = true;
                    Save();
                });
                item.Checked = settings.Volume == v;
                volume.DropDownItems.Add(item);
            }
            menu.Items.Add(volume);

            var strength = new ToolStripMenuItem("폭발 세기");
            string[] strengths = { "은은하게", "보통", "화끈하게" };
            for (int i = 0; i < strengths.Length; i++)
            {
                // Strength is stored as 1 to 3, not as the zero-based menu index.
                int s = i + 1;
                var item = new ToolStripMenuItem(strengths[i], null, delegate
                {
                    settings.Strength = s;
                    Save();
                    app.Demo();
                });
                item.Checked = settings.Strength == s;
                strength.DropDownItems.Add(item);
            }
            menu.Items.Add(strength);

            var fx = new ToolStripMenuItem("이펙트 종류");
            foreach (EffectStyle s in EffectStyles.All)
            {
                EffectStyle pick = s;
                var item = new ToolStripMenuItem(EffectStyles.Name(s), null, delegate
                {
                    settings.Style = pick;
                    Save();
                    app.Demo(); // let the user see it without typing a sentence
                });
                item.Checked = settings.Style == s;
                fx.DropDownItems.Add(item);
            }
            menu.Items.Add(fx);

            Check("글자 조각 보이기 (끄면 모양만)", settings.Letters, delegate
            {
                settings.Letters = !settings.Letters;
                Save();
            });

            Check("전체 화면일 때 쉬기", settings.QuietFullscreen, delegate
            {
                settings.QuietFullscreen = !settings.QuietFullscreen;
                Save();
            });

            menu.Items.Add(new ToolStripMenuItem("불꽃 시험 발사", null, delegate { app.Demo(); }));

            string exe = Application.ExecutablePath;
            Check("Windows 시작할 때 같이 실행", Autostart.IsEnabled(exe), delegate
            {
                AutostartDefault.Settle(settings);
                // Reads the startup state again at click time, so the toggle acts on the actual
                // registration rather than the check mark shown when the menu opened.
                if (!Autostart.Set(exe, !Autostart.IsEnabled(exe)))
                    MessageBox.Show("시작 프로그램 등록을 바꾸지 못했어요.", "타자 폭죽",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
            });

            menu.Items.Add(new ToolStripSeparator());
            menu.Items.Add(new ToolStripMenuItem("종료", null, delegate { app.Quit(); }));
        }

        void Check(string text, bool on, EventHandler click)
        {
            var item = new ToolStripMenuItem(text, null, click);
            item.Checked = on;
            menu.Items.Add(item);
        }

        void Save()
        {
            settings.Save();
            UpdateText();
        }

        public void Dispose()
        {
            // Hidden before disposal so the icon does not linger in the tray.
            icon.Visible = false;
            icon.Dispose();
            menu.Dispose();
            image.Dispose();
        }
    }
}
