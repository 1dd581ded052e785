/*
 * Drives the in-game settings panel through the input stub. Keys are pressed, held and released,
 * buttons are clicked by their caption, and a few frames are stepped so the menu host can respond.
 * After each change the test reads the open state, the cursor, the drawn captions and the values
 * saved in the cfg file. Covered here are opening and closing, tabs and toggles, the menu key's
 * short-press and long-press modes, zoom bounds, panel-rect rounding, and capturing key combos for
 * each key row. Most tests close the panel at the end, with F3 or ×, so that the next test starts
 * with it closed.
 */
using System.IO;
using System.Linq;
using StandardMenu;
using UnityEngine;
using Xunit;

namespace DangerWarning.Tests
{
    [Collection("Plugin")]
    public sealed class PanelTests
    {
        private readonly PluginFixture _plugin;

        public PanelTests(PluginFixture plugin)
        {
            _plugin = plugin;
        }

        /// <summary>
        /// Reads whether the shared menu window is currently open.
        /// </summary>
        private static bool Open => MenuWindowHost.Instance.isOpen;

        /// <summary>
        /// Collects the trimmed text of every caption the menu host drew, leaving out draws that
        /// have no text.
        /// </summary>
        private static string[] Captions() => UnityStub.Drawn
            .Where(r => r.Source == "DangerWarningMenu" && r.Text != null).Select(r => r.Text.Trim()).ToArray();

        /// <summary>
        /// Steps the given number of frames. Two is the default because a key press is acted on
        /// only after frames have run.
        /// </summary>
        private static void Frames(int count = 2)
        {
            for (int i = 0; i < count; i++) UnityStub.Step();
        }

        [Fact]
        public void Panel_F3Opens_AToggleOnATabSavesItsEntry_F3Closes()
        {
            using var scene = new TestScene();
            scene.Set(SpiderLineConfig.Enabled, true);
            // The cursor is hidden first so that the test can see opening the panel make it
            // visible.
            Cursor.visible = false;
            UnityStub.Press(KeyCode.F3);
            Frames();
            Assert.True(Open);
            Assert.True(Cursor.visible);
            Assert.Contains("DangerWarning v1.3.1", Captions());

            UnityStub.Click("蜘蛛");
            Frames(1);
            UnityStub.Click("启用");
            Frames(1);
            // Clicking 启用 on the 蜘蛛 tab flips the spider switch from true to false and writes the
            // change to the cfg file straight away.
            Assert.False(SpiderLineConfig.Enabled.Value);
            Assert.Contains("\nEnabled = false", File.ReadAllText(_plugin.ConfigFile));

            UnityStub.Press(KeyCode.F3);
            Frames();
            Assert.False(Open);
            Assert.False(Cursor.visible);
            // Makes the cursor visible again after the panel has hidden it.
            Cursor.visible = true;
        }

        [Fact]
        public void KeyComboUtil_ParsesAliasesInAnyOrder_FormatsCtrlAltShiftMeta_AndLeavesModifiersAloneUnbound()
        {
            // Modifiers may come in any order and as aliases, and the output always puts them in
            // the order Ctrl, Alt, Shift, Meta.
            Assert.Equal("Ctrl+Shift+K", KeyComboUtil.Format(KeyComboUtil.Parse("shift+ctrl+k")));
            Assert.Equal("Ctrl+Alt+Meta+F5", KeyComboUtil.Format(KeyComboUtil.Parse("cmd + Alt + control + f5")));
            // When two keys that are not modifiers are given, only the last one is kept.
            Assert.Equal("K", KeyComboUtil.Format(KeyComboUtil.Parse("F3+K")));
            // A combo that is only modifiers is invalid, and so is one with an unknown key name.
            Assert.False(KeyComboUtil.Parse("Ctrl+Shift").IsValid);
            Assert.False(KeyComboUtil.Parse("Ctrl+Foo").IsValid);
            // win alone is an alias for a modifier, so nothing is left to format.
            Assert.Equal(string.Empty, KeyComboUtil.Format(KeyComboUtil.Parse("win")));
            Assert.Equal("未绑定", KeyComboUtil.Pretty(string.Empty));
        }

        [Fact]
        public void MenuKey_ShortPressIgnoresExtraModifiers_LongPressTogglesOncePerHold()
        {
            using var scene = new TestScene();
            // In the short-press mode, pressing F3 with an extra Ctrl held does not open the
            // panel.
            UnityStub.Press(KeyCode.F3, KeyCode.LeftControl);
            Frames();
            Assert.False(Open);

            scene.Set(DangerWarningConfig.Instance.MenuOpenMode, 1);
            UnityStub.Hold(KeyCode.F3);
            // Mode 1 needs a hold. The panel is still closed after 1.4 s and open after 1.55 s, so
            // the threshold lies between the two.
            UnityStub.Run(1.4f);
            Assert.False(Open);
            UnityStub.Run(0.15f);
            Assert.True(Open);
            // Holding the key 2 s longer does not toggle again, because one hold toggles only
            // once.
            UnityStub.Run(2f);
            Assert.True(Open);
            UnityStub.Release(KeyCode.F3);
            Frames(1);
            UnityStub.Hold(KeyCode.F3);
            // A fresh hold of 1.6 s passes the threshold, so it toggles the panel closed.
            UnityStub.Run(1.6f);
            UnityStub.Release(KeyCode.F3);
            Frames(1);
            Assert.False(Open);
        }

        [Fact]
        public void Zoom_StepsByATenth_StaysWithinBounds_AndIsSaved()
        {
            using var scene = new TestScene();
            UnityStub.Press(KeyCode.F3);
            Frames();
            UnityStub.Click("通用");
            Frames(1);
            UnityStub.Click("＋");
            Frames(1);
            // Each click on ＋ adds 0.1, so the scale goes from 1 to 1.1.
            Assert.Equal("1.1", _plugin.Stored("面板缩放"));
            for (int i = 0; i < 6; i++)
            {
                UnityStub.Click("－");
                Frames(1);
            }
            // Six clicks on − would reach 0.5, but the scale stops at its lower bound of 0.6.
            Assert.Equal("0.6", _plugin.Stored("面板缩放"));
            for (int i = 0; i < 20; i++)
            {
                UnityStub.Click("＋");
                Frames(1);
            }
            // Twenty clicks on ＋ from 0.6 would reach 2.6, but the scale stops at 2.5.
            Assert.Equal("2.5", _plugin.Stored("面板缩放"));
            UnityStub.Click("重置");
            Frames(1);
            Assert.Equal("1", _plugin.Stored("面板缩放"));
            // Closes the panel for the tests that follow.
            UnityStub.Press(KeyCode.F3);
            Frames();
        }

        [Fact]
        public void PanelRect_DefaultsLoadAsNone_AndSavesInWholePixels()
        {
            using var scene = new TestScene();
            DangerWarningConfig config = DangerWarningConfig.Instance;
            // No panel rect has been saved yet, so loading gives null.
            Assert.Null(config.LoadPanelRect());
            scene.Set(config.PanelRectX, 28f);
            scene.Set(config.PanelRectY, 28f);
            scene.Set(config.PanelRectW, 700f);
            scene.Set(config.PanelRectH, 560f);
            config.SavePanelRect(new Rect(100.6f, 50.4f, 800.5f, 2000f));
            // The position and width are rounded to whole pixels, 100.6→101, 50.4→50 and
            // 800.5→800. The height of 2000 comes back as 1000, so an upper limit applies.
            Assert.Equal(new Rect(101f, 50f, 800f, 1000f), config.LoadPanelRect());
            Assert.Equal("101", _plugin.Stored("面板窗口 X"));
        }

        [Fact]
        public void MenuKeyRow_CapturesACombo_WaitsThroughAModifier_EscCancels_ClearUnbinds()
        {
            using var scene = new TestScene();
            scene.Set(DangerWarningConfig.Instance.MenuKey, "F3");
            UnityStub.Press(KeyCode.F3);
            Frames();
            UnityStub.Click("通用");
            Frames(1);
            // Clicking the row's F3 button makes that row wait for a combo, and it shows the
            // prompt caption.
            UnityStub.Click("F3");
            Frames(1);
            Assert.Contains("请按下组合键…", Captions());
            // A lone modifier does not end the capture. The row keeps waiting until a key that is
            // not a modifier arrives.
            UnityStub.Press(KeyCode.LeftControl);
            Frames();
            UnityStub.Press(KeyCode.K, KeyCode.LeftControl);
            Frames();
            Assert.Equal("Ctrl+K", _plugin.Stored("菜单按键"));

            // F3 no longer toggles the panel, so it stays open.
            UnityStub.Press(KeyCode.F3);
            Frames();
            Assert.True(Open);
            // Right Ctrl counts the same as left Ctrl for the new Ctrl+K binding.
            UnityStub.Press(KeyCode.K, KeyCode.RightControl);
            Frames();
            Assert.False(Open);
            UnityStub.Press(KeyCode.K, KeyCode.LeftControl);
            Frames();
            Assert.True(Open);

            UnityStub.Click("Ctrl+K");
            Frames(1);
            // Escape cancels a capture and keeps the old binding.
            UnityStub.Press(KeyCode.Escape);
            Frames();
            Assert.Equal("Ctrl+K", _plugin.Stored("菜单按键"));
            UnityStub.Click("清除");
            Frames(1);
            // 清除 unbinds the key, which is stored as an empty value.
            Assert.Equal(string.Empty, _plugin.Stored("菜单按键"));
            UnityStub.Click("×");
            Frames();
            Assert.False(Open);
        }

        [Fact]
        public void KeyRows_EachWaitsOnItsOwn_ARebindGoesToTheRowClicked()
        {
            using var scene = new TestScene();
            scene.Set(DangerWarningConfig.Instance.MenuKey, "F3");
            scene.Set(SporeBombConfig.RescanKeyEntry, "F9");
            UnityStub.Press(KeyCode.F3);
            Frames();
            UnityStub.Click("通用");
            Frames(1);
            UnityStub.Click("F3");
            Frames(1);
            UnityStub.Click("孢子炸弹");
            Frames(1);
            // The capture started on the 通用 tab does not show its prompt on another tab.
            Assert.DoesNotContain("请按下组合键…", Captions());
            UnityStub.Click("F9");
            Frames(1);
            UnityStub.Press(KeyCode.F7);
            Frames();
            // F7 goes only to the rescan row that was clicked last, and the menu key keeps F3.
            Assert.Equal("F7", _plugin.Stored("Rescan Key"));
            Assert.Equal("F3", _plugin.Stored("菜单按键"));
            UnityStub.Click("×");
            Frames();
            Assert.False(Open);
        }
    }
}
