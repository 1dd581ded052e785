/*
 * Checks the frog beacon, which draws one thin screen-space strip above each frog mob that is in
 * front of the camera and within range. Strips are picked out of the stub's recorded GUI draws by
 * their source host. Mobs are built on the fly and registered in a MobManager, so the beacon finds
 * them the way it would in the game. The second test layers its conditions one at a time: first no
 * camera, then a camera, then a change of biome.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace DangerWarning.Tests
{
    [Collection("Plugin")]
    public sealed class FrogBeaconTests
    {
        public FrogBeaconTests(PluginFixture plugin)
        {
        }

        /// <summary>
        /// Keeps only the draws made by the beacon host, in the order they were drawn.
        /// </summary>
        private static GuiRecord[] Strips() => UnityStub.Drawn.Where(r => r.Source == "DangerWarningFrogBeacon").ToArray();

        /// <summary>
        /// Builds a mob of the given type at a position and adds it to the manager's list, which is
        /// where the beacon looks for frogs.
        /// </summary>
        private static T Mob<T>(MobManager mobs, Vector3 position) where T : Mob
        {
            var mob = new GameObject(typeof(T).Name).AddComponent<T>();
            mob.transform.position = position;
            mobs.mobs.Add(mob);
            return mob;
        }

        [Fact]
        public void Beacon_StandsOverEachFrog_FadingWithDepth()
        {
            using var scene = new TestScene();
            scene.Map(8);
            scene.Camera(Vector3.zero);
            MobManager mobs = new GameObject("Mobs").AddComponent<MobManager>();
            Mob<FrogTongue>(mobs, new Vector3(0f, 0f, 20f));
            Mob<FrogTongue>(mobs, new Vector3(5f, 0f, 60f));
            UnityStub.Run(0.6f);

            GuiRecord[] strips = Strips();
            Assert.Equal(2, strips.Length);
            GuiRecord near = strips[0];
            // The strip is 3 px wide and centred on x 960, and it ends at y 540, so it rises from
            // the frog's screen point.
            Assert.Equal(new Rect(958.5f, 540f - near.Rect.height, 3f, near.Rect.height), near.Rect);
            // 20 m up at 20 m deep: the focal length of a 60° view over 1080 px.
            Assert.Equal(540f / Mathf.Tan(30f * Mathf.Deg2Rad), near.Rect.height, 2);
            // Opacity falls linearly with depth: at 20 m it is 1 − 20/120 ≈ 0.833, and the frog at
            // 60 m gets exactly 0.5.
            Assert.Equal(1f - 20f / 120f, near.Color.a, 3);
            Assert.Equal(0.5f, strips[1].Color.a, 3);
        }

        [Fact]
        public void Beacon_SkipsFrogsBehindOrTooDeep_OtherMobs_TheWrongBiome_AndWaitsForACamera()
        {
            using var scene = new TestScene();
            MapHandler map = scene.Map(8);
            MobManager mobs = new GameObject("Mobs").AddComponent<MobManager>();
            // Of these frogs, one is behind the camera and one is deeper than the 120 m fade
            // range. Of the other two mobs, one is not a frog and one is destroyed before the run,
            // so none of them may get a strip.
            Mob<FrogTongue>(mobs, new Vector3(0f, 0f, -10f));
            Mob<FrogTongue>(mobs, new Vector3(0f, 0f, 130f));
            Mob<Mob>(mobs, new Vector3(0f, 0f, 30f));
            Object.Destroy(Mob<FrogTongue>(mobs, new Vector3(0f, 0f, 40f)));
            UnityStub.Run(0.6f);
            // Nothing is drawn yet because no camera exists.
            Assert.Empty(Strips());

            scene.Camera(Vector3.zero);
            Mob<FrogTongue>(mobs, new Vector3(0f, 0f, 50f));
            UnityStub.Run(0.6f);
            // With a camera present, only the new frog at 50 m qualifies, and the earlier rejected
            // mobs still draw nothing.
            Assert.Single(Strips());

            // Leaving biome 8 hides every strip, even for a frog that qualifies.
            map.currentBiome = (MapHandler.BiomeType)1;
            UnityStub.Run(0.6f);
            Assert.Empty(Strips());
        }
    }
}
