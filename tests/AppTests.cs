using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace TypingFireworks.Tests
{
    /// <summary>
    /// The whole program as Program starts it, on the X display that the README's test command
    /// gives, with the stand-ins in stubs/.
    /// </summary>
    public class AppTests : IDisposable
    {
        /// <summary>
        /// Each test object gets its own random folder that is never created, so every test starts
        /// from a missing settings file and its defaults.
        /// </summary>
        readonly string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "settings.ini");
        readonly string exe = Application.ExecutablePath;
        App app;

        public void Dispose()
        {
            // Autostart lives outside the temp folder, so it is switched off for this executable
            // after every test, or it would leak into the next one.
            if (app != null) app.Quit();
            Autostart.Set(exe, false);
        }

        static object Field(object o, string name)
        {
            return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        /// <summary>
        /// The menu is shown and closed so whatever it does on opening runs before its items are
        /// read; the tray test opens it again to see the changed checks.
        /// </summary>
        ContextMenuStrip OpenMenu()
        {
            var menu = (ContextMenuStrip)Field(Field(app, "tray"), "menu");
            menu.Show(0, 0);
            menu.Close();
            return menu;
        }

        static ToolStripMenuItem Item(ToolStrip menu, string text)
        {
            // Single throws on no match or on two matches, so a renamed or doubled label fails
            // right here.
            return menu.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == text);
        }

        [Fact]
        public void The_first_start_turns_on_autostart_and_says_so_once()
        {
            // Autostart starts off, and with no settings file the stored mark starts at None.
            Autostart.Set(exe, false);
            app = new App(Settings.Load(path));
            var icon = (NotifyIcon)Field(Field(app, "tray"), "icon");
            Assert.True(icon.Visible);
            Assert.Contains("Windows", icon.BalloonTipText);
            Assert.True(Autostart.IsEnabled(exe));
            // A fresh Load shows the mark was written to the file, not just kept in memory.
            Assert.Equal(AutostartMark.Pending, Settings.Load(path).AutostartMark);
            app.Quit();

            // Autostart is switched off by hand; since the stored mark is no longer None, the
            // second start must neither turn it back on nor show the balloon again.
            Autostart.Set(exe, false);
            app = new App(Settings.Load(path));
            Assert.Equal("", ((NotifyIcon)Field(Field(app, "tray"), "icon")).BalloonTipText);
            Assert.False(Autostart.IsEnabled(exe));
        }

        [Fact]
        public void Typing_on_the_display_reaches_the_counter()
        {
            var settings = Settings.Load(path);
            settings.Sound = false;
            app = new App(settings);
            Type("type --delay 40 \"ab\"");
            Type("key Return");
            // Waits at most 3 s, so a lost key fails the asserts below instead of hanging.
            Pump(() => app.Booms == 1);
            Assert.Equal(2, app.Letters);
            Assert.Equal(1, app.Booms);
            // The first menu item carries the live letter and burst counts.
            Assert.Equal("타자 폭죽 · 2타 · 폭발 1번", OpenMenu().Items[0].Text);
        }

        static void Type(string args)
        {
            using (Process p = Process.Start("xdotool", args))
                p.WaitForExit();
        }

        void Pump(Func<bool> until)
        {
            // Runs the message loop on this thread so input and timers are handled; it gives up
            // silently after 3000 ms and leaves failing to the asserts after it.
            var clock = Stopwatch.StartNew();
            while (!until() && clock.ElapsedMilliseconds < 3000) Application.DoEvents();
        }

        [Fact]
        public void A_full_screen_window_in_front_silences_the_bursts_while_that_is_set()
        {
            var settings = Settings.Load(path);
            settings.Sound = false;
            app = new App(settings);
            using (var cover = new Form { FormBorderStyle = FormBorderStyle.None, StartPosition = FormStartPosition.Manual, Bounds = Screen.PrimaryScreen.Bounds })
            {
                cover.Show();
                // --sync makes xdotool wait until the window really has focus.
                Type("windowfocus --sync " + cover.Handle);
                Pump(CaretFinder.FullScreenInFront);
                Assert.True(CaretFinder.FullScreenInFront());
                Type("type --delay 40 \"ab\"");
                // A condition that is never true always waits the full 3 s, so every typed key has
                // had time to arrive before the count is checked.
                Pump(() => false);
                Assert.Equal(0, app.Letters);

                // Changed on the live object without a restart; the app picks it up as it runs.
                settings.QuietFullscreen = false;
                Type("type --delay 40 \"ab\"");
                Pump(() => app.Letters == 2);
                Assert.Equal(2, app.Letters);

                // Shrinking the window ends full screen without closing it.
                cover.Bounds = new System.Drawing.Rectangle(0, 0, 300, 200);
                Pump(() => !CaretFinder.FullScreenInFront());
                Assert.False(CaretFinder.FullScreenInFront());
            }
        }

        [Fact]
        public void The_tray_menu_changes_what_it_names()
        {
            app = new App(Settings.Load(path));
            ContextMenuStrip menu = OpenMenu();
            // Items counts every entry on the menu, whatever its kind.
            Assert.Equal(13, menu.Items.Count);

            // Each click is checked against a fresh Load, so every menu change has to be saved at
            // once.
            Item(menu, "소리").PerformClick();
            Assert.False(Settings.Load(path).Sound);
            Item(menu, "소리 크기").DropDownItems[2].PerformClick();
            Assert.Equal(Settings.VolumeChoices[2], Settings.Load(path).Volume);
            // Picking a volume turns sound back on.
            Assert.True(Settings.Load(path).Sound);
            Item(menu, "폭발 세기").DropDownItems[0].PerformClick();
            Assert.Equal(1, Settings.Load(path).Strength);
            Item(menu, "이펙트 종류").DropDownItems[3].PerformClick();
            Assert.Equal(EffectStyle.Pixel, Settings.Load(path).Style);
            Item(menu, "잠깐 멈추기").PerformClick();
            Item(menu, "글자 조각 보이기 (끄면 모양만)").PerformClick();
            Item(menu, "전체 화면일 때 쉬기").PerformClick();
            Settings s = Settings.Load(path);
            Assert.True(s.Paused);
            Assert.False(s.Letters);
            Assert.False(s.QuietFullscreen);

            menu = OpenMenu();
            Assert.True(Item(menu, "잠깐 멈추기").Checked);
            Assert.Equal("픽셀", Item(menu, "이펙트 종류").DropDownItems.Cast<ToolStripMenuItem>().Single(i => i.Checked).Text);

            // Still on from this test's first start.
            Assert.True(Autostart.IsEnabled(exe));
            Item(menu, "Windows 시작할 때 같이 실행").PerformClick();
            Assert.False(Autostart.IsEnabled(exe));
            // Switching it off from the menu marks it Done.
            Assert.Equal(AutostartMark.Done, Settings.Load(path).AutostartMark);
        }
    }
}
