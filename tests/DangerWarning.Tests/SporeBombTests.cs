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

            foreach (bool cache in new[] { true, false })
            {
                scene.Set(SporeBombConfig.OptTransformCacheEntry, cache);
                SporeBombFinder.ResetCache();
                Assert.Equal(root, SporeBombFinder.FindRoot(cap));
                // The sibling meets the parent that the first walk cached.
                Assert.Equal(root, SporeBombFinder.FindRoot(gill));
                Assert.Equal(root, SporeBombFinder.FindRoot(root));
                Assert.Null(SporeBombFinder.FindRoot(rock));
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
            Assert.True(SporeBombFinder.HasSporeMaterial(renderer));
            Assert.False(SporeBombFinder.HasSporeMaterial(plain));
        }

        [Fact]
        public void BiomeGate_LetsFrogsOnlyIn8_AndSporeBombsIn1And7_UnlessMapCheckIsOffOrThereIsNoMap()
        {
            using var scene = new TestScene();
            BiomeGate.Invalidate();
            Assert.True(BiomeGate.Allows(MapFeature.Frog) && BiomeGate.Allows(MapFeature.SporeBomb));

            MapHandler map = scene.Map(3);
            Assert.False(BiomeGate.Allows(MapFeature.Frog) || BiomeGate.Allows(MapFeature.SporeBomb));
            foreach ((int biome, bool frog, bool spore) in new[] { (8, true, false), (1, false, true), (7, false, true) })
            {
                map.currentBiome = (MapHandler.BiomeType)biome;
                BiomeGate.Invalidate();
                Assert.Equal((frog, spore), (BiomeGate.Allows(MapFeature.Frog), BiomeGate.Allows(MapFeature.SporeBomb)));
            }

            scene.Set(GeneralConfig.MapCheck, false);
            map.currentBiome = (MapHandler.BiomeType)3;
            BiomeGate.Invalidate();
            Assert.True(BiomeGate.Allows(MapFeature.Frog) && BiomeGate.Allows(MapFeature.SporeBomb));
        }
    }
}
