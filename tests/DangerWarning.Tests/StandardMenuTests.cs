/*
 * Checks the shared menu library apart from the plug-in's own panel. WindowLayoutStore places a
 * window by the chosen screen corner, keeps it on screen, drags it with the mouse, and saves only
 * whole-pixel changes to an IWindowSlot. PanelTheme computes WCAG contrast and sets colours from
 * hex strings, and StandardPalette syncs its colours from the config. The layout test swaps the
 * static corner setting for its own and restores it in a finally block.
 */
using StandardMenu;
using UnityEngine;
using Xunit;

namespace DangerWarning.Tests
{
    [Collection("Plugin")]
    public sealed class StandardMenuTests
    {
        public StandardMenuTests(PluginFixture plugin)
        {
        }

        /// <summary>
        /// An in-memory window slot that counts its saves. A position of −1 means the window has
        /// not been placed yet.
        /// </summary>
        private sealed class Slot : IWindowSlot
        {
            public float PosX { get; set; } = -1f;
            public float PosY { get; set; } = -1f;
            public float Width { get; set; } = 300f;
            public float Height { get; set; } = 200f;
            public int Saves;

            public void SetRect(Rect rect)
            {
                (PosX, PosY, Width, Height) = (rect.x, rect.y, rect.width, rect.height);
                Saves++;
            }
        }

        [Fact]
        public void WindowLayoutStore_PlacesByCorner_ClampsOnScreen_DragsFromTheCentre_AndSavesWholePixelChanges()
        {
            // The static corner is shared state, so it is saved here and restored in the finally
            // block.
            int corner = WindowSlotRegistry.Corner;
            WindowSlotRegistry.Corner = 0;
            try
            {
                var store = new WindowLayoutStore();
                var slot = new Slot();
                Rect placed = store.GetRect(0, slot);
                // Corner 0 places a new window at the bottom right with a 16 px margin: x = 1920 −
                // 16 − 300 and y = 1080 − 16 − 200.
                Assert.Equal(new Rect(1920f - 16f - 300f, 1080f - 16f - 200f, 300f, 200f), placed);
                // A window saved far off screen is pulled back so that it starts 40 px from the
                // right edge.
                Assert.Equal(1920f - 40f, store.GetRect(1, new Slot { PosX = 5000f, PosY = 10f }).x);

                // Input counts y from the bottom of the screen, GUI rects from the top.
                UnityStub.MoveMouse(new Vector2(placed.center.x, 1080f - placed.center.y));
                UnityStub.HoldMouse(0);
                UnityStub.Step();
                store.ProcessInput(new[] { 0 }, new[] { placed }, Rect.zero, true);
                Assert.True(store.IsBusy);
                // The mouse moves 100.4 px left and 50 px up, as input counts y.
                UnityStub.MoveMouse(new Vector2(placed.center.x - 100.4f, 1080f - placed.center.y + 50f));
                UnityStub.Step();
                store.ProcessInput(new[] { 0 }, new[] { placed }, Rect.zero, true);
                UnityStub.ReleaseMouse(0);
                UnityStub.Step();
                store.ProcessInput(new[] { 0 }, new[] { placed }, Rect.zero, true);
                Assert.False(store.IsBusy);

                store.SaveRect(0, slot);
                // The saved offset is rounded to whole pixels, −100.4 to −100 and 50 px up to y −
                // 50, and it is saved once.
                Assert.Equal((placed.x - 100f, placed.y - 50f, 1), (slot.PosX, slot.PosY, slot.Saves));
                store.SaveRect(0, slot);
                // Saving an unchanged rect does not call SetRect again.
                Assert.Equal(1, slot.Saves);
            }
            finally
            {
                WindowSlotRegistry.Corner = corner;
                UnityStub.ReleaseMouse(0);
            }
        }

        [Fact]
        public void PanelTheme_Contrast_IsTheWcagRatio()
        {
            Assert.Equal(21f, PanelTheme.Contrast(Color.white, Color.black), 3);
            Assert.Equal(21f, PanelTheme.Contrast(Color.black, Color.white), 3);
            // Any colour against itself gives the minimum ratio of 1.
            Assert.Equal(1f, PanelTheme.Contrast(new Color(0.3f, 0.5f, 0.7f), new Color(0.3f, 0.5f, 0.7f)), 3);
            // Mid grey #777777 on white is about 4.48, just under the 4.5 that body text needs.
            Assert.Equal(4.48f, PanelTheme.Contrast(new Color(0x77 / 255f, 0x77 / 255f, 0x77 / 255f), Color.white), 2);
        }

        [Fact]
        public void PanelTheme_SetColor_ReportsOnlyARealChange_AndLeavesBadHexAlone()
        {
            Color field = Color.black;
            // A string that cannot be parsed returns false and leaves the field unchanged.
            Assert.False(PanelTheme.SetColor(ref field, "not a colour", 1f));
            Assert.Equal(Color.black, field);
            Assert.True(PanelTheme.SetColor(ref field, "#336699", 0.5f));
            Assert.Equal(new Color(0x33 / 255f, 0x66 / 255f, 0x99 / 255f, 0.5f), field);
            // Setting the same colour again reports no change, while changing only the alpha
            // counts as a change.
            Assert.False(PanelTheme.SetColor(ref field, "#336699", 0.5f));
            Assert.True(PanelTheme.SetColor(ref field, "#336699", 1f));
        }

        [Fact]
        public void StandardPalette_Sync_SetsTheFieldColour_AndReportsChangesOnly()
        {
            using var scene = new TestScene();
            // The first call brings the palette in line with the config, so the next call has
            // nothing to change.
            StandardPalette.Sync();
            Assert.False(StandardPalette.Sync());
            scene.Set(DangerWarningConfig.Instance.ColorFieldBg, "#336699");
            Assert.True(StandardPalette.Sync());
            Assert.Equal(new Color(0x33 / 255f, 0x66 / 255f, 0x99 / 255f, 1f), PanelTheme.ColField);
            Assert.False(StandardPalette.Sync());
        }
    }
}
