/*
 * Drives the plugin's colour-scheme picker through the stub player loop. The first test opens the
 * panel with F3, opens the colour page, picks a preset and checks two things: the colours written
 * to the cfg, and that a frame later the theme (window colour, accent, chip texture) follows. It
 * then restores the default colours. The second test builds a picker over two in-memory items and
 * checks how presets longer or shorter than the item list are applied.
 */
using System.Linq;
using StandardMenu;
using UnityEngine;
using Xunit;

namespace DangerWarning.Tests
{
    [Collection("Plugin")]
    public sealed class ColourSchemeTests
    {
        private readonly PluginFixture _plugin;

        public ColourSchemeTests(PluginFixture plugin)
        {
            _plugin = plugin;
        }

        [Fact]
        public void Preset_WritesItsColoursToTheCfg_AndTheThemeFollowsOnTheNextFrame()
        {
            using var scene = new TestScene();
            UnityStub.Press(KeyCode.F3);
            UnityStub.Step();
            UnityStub.Click("配色");
            UnityStub.Step();
            // A click queued before a Step becomes one of that Step's actions, and it fires when
            // the OnGUI passes draw a button with this caption. The Step after that is the frame
            // on which the theme is expected to follow the written cfg.
            UnityStub.Click("高对比");
            UnityStub.Step();
            UnityStub.Step();
            Assert.Equal("#000000", _plugin.Stored("窗口背景色"));
            Assert.Equal("#FFD24A", _plugin.Stored("强调色"));
            Assert.Equal(new Color(0f, 0f, 0f, 0.97f), PanelTheme.ColWindow);
            Assert.Equal("#FFD24A", PanelTheme.ToHex(PanelTheme.TxtAccent));
            Assert.Equal(PanelTheme.ColPrimary, PanelTheme.ChipOn.normal.background.GetPixel(0, 0));

            UnityStub.Click("恢复默认配色");
            UnityStub.Step();
            Assert.Equal("#15171C", _plugin.Stored("窗口背景色"));
            UnityStub.Press(KeyCode.F3);
            UnityStub.Step();
        }

        [Fact]
        public void Preset_WritesOnlyAsManyColoursAsBothSidesHave()
        {
            using var scene = new TestScene();
            string[] stored = { "#111111", "#222222" };
            // Each item's Read and Write close over one slot of stored, so whatever the picker
            // writes can be read straight from the array.
            PanelColorItem Item(int i) => new PanelColorItem { Name = "C" + i, Read = () => stored[i], Write = hex => stored[i] = hex };
            var picker = new PanelColorPicker(new[] { Item(0), Item(1) }, new[]
            {
                new PanelColorPreset { Name = "Three", Hex = new[] { "#AAAAAA", "#BBBBBB", "#CCCCCC" } },
                new PanelColorPreset { Name = "One", Hex = new[] { "#DDDDDD" } },
            });
            new GameObject("Probe").AddComponent<GuiProbe>().Draw = () =>
            {
                PanelTheme.EnsureBuilt();
                picker.Draw();
            };
            UnityStub.Step();
            UnityStub.Click("Three");
            UnityStub.Step();
            // Three has three colours for two items, so only the first two land and #CCCCCC is
            // dropped. One then has a single colour, so only item 0 changes and item 1 keeps
            // #BBBBBB.
            Assert.Equal(new[] { "#AAAAAA", "#BBBBBB" }, stored);
            UnityStub.Click("One");
            UnityStub.Step();
            Assert.Equal(new[] { "#DDDDDD", "#BBBBBB" }, stored);
        }
    }
}
