/*
 * Checks the condor's dive beam and its on-screen dive warning against the stub scene. Each test
 * builds a TestScene for config, ground and players, spawns a condor and starts a dive with Swoop.
 * It then steps frames and reads either the condor's LineRenderer or the IMGUI records drawn by
 * the HUD object. The beam tests cover when it shows and where its two ends fall. The warning
 * tests cover colour, placement, duration, the master switch, and which victims and names count.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace DangerWarning.Tests
{
    [Collection("Plugin")]
    public sealed class CondorTests
    {
        public CondorTests(PluginFixture plugin)
        {
        }

        private static Condor Condor(Vector3 position)
        {
            var condor = new GameObject("Condor").AddComponent<Condor>();
            condor.transform.position = position;
            return condor;
        }

        [Fact]
        public void Beam_RunsFromAheadOfTheDivingCondorToTheTerrain()
        {
            using var scene = new TestScene();
            scene.Set(CondorLineConfig.Enabled, true);
            scene.Ground(0f);
            Condor condor = Condor(new Vector3(0f, 30f, 0f));
            UnityStub.Step();
            LineRenderer beam = Assert.Single(TestScene.Lines(condor));
            Assert.Equal("DangerWarningCondorBeam", beam.gameObject.name);
            Assert.False(beam.enabled);
            Assert.Equal(0.3f, beam.startWidth);
            Assert.Equal("FF8C1ACC", ColorUtility.ToHtmlStringRGBA(beam.startColor));

            condor.Swoop(scene.Player("Me", new Vector3(0f, 0f, 40f)));
            UnityStub.Step();
            Assert.True(beam.enabled);
            // The start point fits a point 1.5 units from the condor along the line to the target.
            // The offset (0, -0.9, 1.2) is 1.5 × (0, -30, 40) / 50.
            TestScene.Near(new Vector3(0f, 29.1f, 1.2f), beam.GetPosition(0));
            TestScene.Near(new Vector3(0f, 0f, 40f), beam.GetPosition(1));

            condor.transform.position = new Vector3(10f, 30f, 0f);
            UnityStub.Step();
            // The end point fits the same direction (0, -0.6, 0.8) cast from the new position down
            // to y = 0. It is not re-aimed at the player, who is still at x = 0.
            TestScene.Near(new Vector3(10f, 0f, 40f), beam.GetPosition(1));
        }

        [Fact]
        public void Beam_HiddenWhilePerchedUnderOnlyWhenDive_FullLengthWithNoTerrainHit()
        {
            using var scene = new TestScene();
            scene.Set(CondorLineConfig.Enabled, true);
            // A trigger and a collider off the terrain layer are both in the beam's way.
            scene.Ground(20f).GetComponent<BoxCollider>().isTrigger = true;
            scene.Ground(10f, 0);
            Condor condor = Condor(new Vector3(0f, 30f, 0f));
            condor.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
            // At 1/60 s per frame, Run(0.05f) steps three frames (t = 0, 1/60, 2/60), and the
            // condor has not dived in any of them.
            UnityStub.Run(0.05f);
            LineRenderer beam = Assert.Single(TestScene.Lines(condor));
            Assert.False(beam.enabled);

            scene.Set(CondorLineConfig.OnlyWhenDive, false);
            UnityStub.Step();
            Assert.True(beam.enabled);
            // Euler(90, 0, 0) turns forward straight down. The beam starts 1.5 below the condor at
            // 28.5 and, stopping at neither the trigger nor the box at 10, ends 120 further down.
            TestScene.Near(new Vector3(0f, 28.5f - 120f, 0f), beam.GetPosition(1));

            scene.Set(CondorLineConfig.LineThickness, 1f);
            // No Step comes between the two lines, so the new thickness must be on the beam once
            // scene.Set returns.
            Assert.Equal(1f, beam.endWidth);
            scene.Set(DangerWarningConfig.Instance.MasterEnabled, false);
            UnityStub.Step();
            Assert.False(beam.enabled);
        }
    
        /// <summary>
        /// Keeps only what the last Repaint pass drew from the game object with the HUD's name.
        /// </summary>
        private static GuiRecord[] Hud() => UnityStub.Drawn.Where(r => r.Source == "DangerWarningCondorHud").ToArray();

        [Fact]
        public void Warning_ADiveAtMe_ShowsTheColouredTextCentred_ForTheDuration()
        {
            using var scene = new TestScene();
            Character me = scene.Player("Me", new Vector3(0f, 0f, 0f));
            Character.localCharacter = me;
            Condor condor = Condor(new Vector3(0f, 20f, 10f));
            condor.Swoop(me);
            UnityStub.Step();

            GuiRecord[] hud = Hud();
            // Records keep drawing order, so hud[0] is the backdrop drawn before the text, and the
            // backdrop is wider than it.
            Assert.Equal(new Color(0f, 0f, 0f, 0.55f), hud[0].Color);
            GuiRecord text = hud[1];
            Assert.Equal("<color=#FF3333>秃鹫锁定</color><color=#FFE633>你</color>", text.Text);
            Assert.Equal(new Vector2(960f, 540f), text.Rect.center);
            Assert.True(hud[0].Rect.width > text.Rect.width);

            // With the first Step this makes 145 frames, about 2.42 s, and the warning still
            // shows. Run(0.1f) adds 6 frames for about 2.52 s in all, and then it is gone.
            UnityStub.Run(2.4f);
            Assert.NotEmpty(Hud());
            UnityStub.Run(0.1f);
            Assert.Empty(Hud());

            // The master switch going off takes a warning on screen with it, for good.
            condor.Swoop(me);
            UnityStub.Step();
            Assert.NotEmpty(Hud());
            scene.Set(DangerWarningConfig.Instance.MasterEnabled, false);
            UnityStub.Step();
            Assert.Empty(Hud());
            // The switch is turned back on directly and a frame is stepped, yet the warning
            // cleared earlier does not come back; only the next Swoop shows one.
            DangerWarningConfig.Instance.MasterEnabled.Value = true;
            UnityStub.Step();
            Assert.Empty(Hud());
            condor.Swoop(me);
            UnityStub.Step();
            Assert.NotEmpty(Hud());
        }

        [Fact]
        public void Warning_TargetAndScope_DecideWhichDivesShow_AndNamesAreCleanedAndCut()
        {
            using var scene = new TestScene();
            Condor condor = Condor(new Vector3(0f, 20f, 0f));
            Character me = scene.Player("Me", Vector3.zero);
            // Near stands 29 units away and far 31. Once the brackets are gone, bAbcd is five
            // UTF-16 chars and the emoji takes two more, so a cut at six would fall inside the
            // emoji's pair and it is dropped whole.
            Character near = scene.Player("<b>Abcd\U0001F600z", new Vector3(29f, 0f, 0f));
            Character far = scene.Player(null, new Vector3(31f, 0f, 0f));
            Character.localCharacter = me;

            // The state is cleared before every swoop, so each result reflects that one dive, and
            // null means no warning was raised.
            string Dive(Character victim)
            {
                CondorWarningState.Clear();
                condor.Swoop(victim);
                return CondorWarningState.Active ? CondorWarningState.Target : null;
            }

            // Under the default target mode, another player's dive raises no warning.
            Assert.Null(Dive(near));
            scene.Set(CondorWarningConfig.TargetMode, CondorWarningConfig.Target.AnyPlayer);
            Assert.Equal("你", Dive(me));
            // The brackets go first, then the name is cut to six without splitting the emoji.
            Assert.Equal("bAbcd", Dive(near));
            Assert.Null(Dive(far));
            scene.Set(CondorWarningConfig.Range, CondorWarningConfig.Scope.WholeMap);
            // The far player has a null name, and under WholeMap the warning shows a fixed text
            // for them instead of a name.
            Assert.Equal("其他玩家", Dive(far));
            scene.Set(CondorWarningConfig.Range, CondorWarningConfig.Scope.Nearby);
            Character.localCharacter = null;
            // With no local character set, even the near player's dive gives no warning under
            // Nearby.
            Assert.Null(Dive(near));
        }
    }
}
