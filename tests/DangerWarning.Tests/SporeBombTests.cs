/*
 * Checks the spore-bomb finder and overlay. FindRoot walks up the transform tree to the nearest
 * bomb root, and HasSporeMaterial matches by material name. BiomeGate decides which features are
 * allowed in the current biome. The scan marks each bomb found after the start delay with a beacon
 * strip and glow quads. Beacons and glows are told apart in the recorded draws by the width of
 * their texture, 1 px for beacons and 128 px for glows. The last tests cover the rescan key, the
 * cap on how many beacons are drawn, and how hotkeys match modifiers exactly.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace DangerWarning.Tests
{
    [Collection("Plugin")]
    public sealed class SporeBombTests
    {
        public SporeBombTests(PluginFixture plugin)
        {
        }

        /// <summary>
        /// Creates a named child under the given parent, for building transform trees.
        /// </summary>
        private static Transform Child(string name, Transform parent)
        {
            Transform child = new GameObject(name).transform;
            child.SetParent(parent);
            return child;
        }

        [Fact]
        public void FindRoot_FindsTheNearestNamedAncestor_WithTheTransformCacheOnAndOff()
        {
            using var scene = new TestScene();
            Transform group = new GameObject("SporeFungusGroup").transform;
            Transform root = Child("SporeMushroomPrimo(Clone)", group);
            Transform stem = Child("Stem", root);
            Transform cap = Child("Cap", stem);
            Transform gill = Child("Gill", stem);
            Transform rock = new GameObject("Rock").transform;

            // The same lookups must give the same answers with the transform cache on and off.
            // ResetCache clears any cached parents so each pass starts empty.
            foreach (bool cache in new[] { true, false })
            {
                scene.Set(SporeBombConfig.OptTransformCacheEntry, cache);
                SporeBombFinder.ResetCache();
                Assert.Equal(root, SporeBombFinder.FindRoot(cap));
                // The sibling meets the parent that the first walk cached.
                Assert.Equal(root, SporeBombFinder.FindRoot(gill));
                // The root counts as its own root.
                Assert.Equal(root, SporeBombFinder.FindRoot(root));
                Assert.Null(SporeBombFinder.FindRoot(rock));
                // A second lookup for a transform with no root still gives null, including when
                // the miss may have been cached.
                Assert.Null(SporeBombFinder.FindRoot(rock));
            }
        }

        [Fact]
        public void HasSporeMaterial_MatchesTheSharedMaterialName()
        {
            using var scene = new TestScene();
            var renderer = new GameObject("Blob").AddComponent<MeshRenderer>();
            renderer.sharedMaterials = new[] { new Material(Shader.Find("Standard")) { name = "Rock" }, new Material(Shader.Find("Standard")) { name = "M_sporeshroom_01" } };
            var plain = new GameObject("Stone").AddComponent<MeshRenderer>();
            plain.sharedMaterial = new Material(Shader.Find("Standard")) { name = "Rock" };
            // One matching material among several is enough for a match.
            Assert.True(SporeBombFinder.HasSporeMaterial(renderer));
            Assert.False(SporeBombFinder.HasSporeMaterial(plain));
        }

        [Fact]
        public void BiomeGate_LetsFrogsOnlyIn8_AndSporeBombsIn1And7_UnlessMapCheckIsOffOrThereIsNoMap()
        {
            using var scene = new TestScene();
            // No map exists yet, so once the cached answer is cleared, both features are allowed.
            BiomeGate.Invalidate();
            Assert.True(BiomeGate.Allows(MapFeature.Frog) && BiomeGate.Allows(MapFeature.SporeBomb));

            MapHandler map = scene.Map(3);
            // Biome 3 allows neither feature.
            Assert.False(BiomeGate.Allows(MapFeature.Frog) || BiomeGate.Allows(MapFeature.SporeBomb));
            foreach ((int biome, bool frog, bool spore) in new[] { (8, true, false), (1, false, true), (7, false, true) })
            {
                map.currentBiome = (MapHandler.BiomeType)biome;
                // The gate caches its answers, so it is invalidated after each change of biome.
                BiomeGate.Invalidate();
                Assert.Equal((frog, spore), (BiomeGate.Allows(MapFeature.Frog), BiomeGate.Allows(MapFeature.SporeBomb)));
            }

            // With the map check turned off, even biome 3 allows both features.
            scene.Set(GeneralConfig.MapCheck, false);
            map.currentBiome = (MapHandler.BiomeType)3;
            BiomeGate.Invalidate();
            Assert.True(BiomeGate.Allows(MapFeature.Frog) && BiomeGate.Allows(MapFeature.SporeBomb));
        }
    
        /// <summary>
        /// Creates a renderer at a position, with one shared material of the given name.
        /// </summary>
        private static MeshRenderer Renderer(string name, Vector3 position, string material = "Rock")
        {
            var renderer = new GameObject(name).AddComponent<MeshRenderer>();
            renderer.transform.position = position;
            renderer.sharedMaterial = new Material(Shader.Find("Standard")) { name = material };
            return renderer;
        }

        /// <summary>
        /// Keeps the spore overlay draws whose texture has the given width.
        /// </summary>
        private static GuiRecord[] Marks(int textureWidth) => UnityStub.Drawn
            .Where(r => r.Source == "DangerWarningSporeBomb" && r.Texture.width == textureWidth).ToArray();

        private static GuiRecord[] Beacons() => Marks(1);

        private static GuiRecord[] Glows() => Marks(128);

        [Fact]
        public void Scan_AfterTheStartDelay_MarksEachBombByNameOrMaterial_WithABeaconAndAGlow()
        {
            using var scene = new TestScene();
            scene.Camera(Vector3.zero);
            Transform mushroom = new GameObject("SporeMushroomPrimo(Clone)").transform;
            mushroom.position = new Vector3(0f, -1f, 6f);
            Renderer("Cap", new Vector3(0f, 0f, 6f)).transform.SetParent(mushroom);
            Renderer("Stem", new Vector3(0f, -0.5f, 6f)).transform.SetParent(mushroom);
            // This object is a bomb only because of its material name, and the rock next to it is
            // neither named nor made of a matching material.
            Renderer("Blob", new Vector3(3f, 0f, 8f), "M_SporeShroom");
            Renderer("Rock", new Vector3(-3f, 0f, 8f));
            UnityStub.Run(1.9f);
            // Nothing is marked at 1.9 s. The marks appear by 2.1 s, so the first scan happens
            // between the two.
            Assert.Empty(Beacons());

            UnityStub.Run(0.2f);
            // The mushroom with two renderers and the blob found by its material give two beacons.
            Assert.Equal(2, Beacons().Length);
            Assert.Equal(4, Glows().Length);
            // The mushroom's beacon starts at the bottom of its two renderers, 1 m below the cap's centre.
            GuiRecord beacon = Beacons().Single(r => r.Rect.center.x == 960f);
            float bottom = 540f + 1f * (540f / Mathf.Tan(30f * Mathf.Deg2Rad)) / 6f;
            Assert.Equal(bottom, beacon.Rect.yMax, 2);
            Assert.Equal(new Color(1f, 0x20 / 255f, 0x20 / 255f, 1f), beacon.Color);
        }

        [Fact]
        public void Scan_TheRescanKeyFindsALateBomb_AndTheCountCapKeepsTheNearest()
        {
            using var scene = new TestScene();
            scene.Camera(Vector3.zero);
            scene.Set(SporeBombConfig.RescanKeyEntry, "F5");
            Renderer("SporeFungus", new Vector3(0f, 0f, 8f));
            // The first scan finds the bomb at z 8, and the one added afterwards stays unmarked
            // until a rescan.
            UnityStub.Run(2.1f);
            Renderer("SporeFungus", new Vector3(1f, 0f, 4f));
            UnityStub.Run(0.1f);
            Assert.Single(Beacons());

            // F5 held with Ctrl does not match the plain F5 binding.
            UnityStub.Press(KeyCode.F5, KeyCode.LeftControl);
            UnityStub.Run(0.1f);
            Assert.Single(Beacons());
            UnityStub.Press(KeyCode.F5);
            UnityStub.Run(0.1f);
            Assert.Equal(2, Beacons().Length);

            scene.Set(SporeBombConfig.BeaconMaxCountEntry, 1);
            UnityStub.Step();
            // With a cap of 1, the nearer bomb, at z 4 and offset to the right, keeps its beacon,
            // while both bombs keep their glows.
            Assert.True(Assert.Single(Beacons()).Rect.center.x > 960f);
            Assert.Equal(2, Glows().Length);
        }

        [Fact]
        public void Hotkey_FiresOnlyWithExactlyItsModifiers()
        {
            UnityStub.Press(KeyCode.R, KeyCode.LeftControl);
            UnityStub.Step();
            // A binding matches only when the held modifiers are exactly the ones it names, no
            // more and no fewer.
            Assert.True(Hotkey.Pressed("Ctrl+R"));
            Assert.False(Hotkey.Pressed("R"));
            Assert.False(Hotkey.Pressed("Ctrl+Shift+R"));
            Assert.False(Hotkey.Pressed("Ctrl+Nope"));
            // The extra frame clears the previous press before the next one.
            UnityStub.Step();
            UnityStub.Press(KeyCode.R, KeyCode.RightControl, KeyCode.LeftShift);
            UnityStub.Step();
            Assert.False(Hotkey.Pressed("Ctrl+R"));
            // Right Ctrl counts as Ctrl, and the names are matched as aliases without regard to
            // case.
            Assert.True(Hotkey.Pressed("control+shift+r"));
        }
    }
}
