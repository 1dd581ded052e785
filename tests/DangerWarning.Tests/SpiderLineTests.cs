/*
 * Checks the spider warning line: a LineRenderer hung from a spider's anchor point down towards
 * the ground below it. The tests look at the line's end points, width and colour, and at how
 * SpiderLineRecord.Apply reacts to a ray hit, a miss, and a later hit. They also check that there
 * is one line per anchored spider and that no line exists without an anchor. Setting changes reach
 * existing lines at once, while a spider created while the feature is off gets its line only after
 * the feature is back on and a frame has run.
 */
using UnityEngine;
using Xunit;

namespace DangerWarning.Tests
{
    [Collection("Plugin")]
    public sealed class SpiderLineTests
    {
        public SpiderLineTests(PluginFixture plugin)
        {
        }

        [Fact]
        public void SpiderLine_RunsFromTheAnchorToTheGroundLessTheCastRadius()
        {
            using var scene = new TestScene();
            scene.Ground(4f);
            Spider spider = scene.Spider(new Vector3(2f, 10f, 3f));
            // The test runs two frames before it reads the line.
            UnityStub.Step();
            UnityStub.Step();

            LineRenderer line = Assert.Single(TestScene.Lines(spider));
            Assert.Equal("DangerWarning", line.gameObject.name);
            Assert.True(line.enabled);
            Assert.Equal(new Vector3(2f, 10f, 3f), line.GetPosition(0));
            // The line starts at the anchor, which sits at the spider's position here. With the
            // ground at y 4, it ends at y 3, so the drawn end stops 1 m short of the ground
            // height.
            Assert.Equal(new Vector3(2f, 3f, 3f), line.GetPosition(1));
            Assert.Equal(0.2f, line.startWidth);
            // The default colour, given as RGBA hex.
            Assert.Equal("FF2626CC", ColorUtility.ToHtmlStringRGBA(line.startColor));
        }

        [Fact]
        public void SpiderLineRecord_Apply_ClampsBothEnds_HidesOnAMiss_AndRedrawsOnTheNextHit()
        {
            using var scene = new TestScene();
            Collider ground = scene.Ground(0f).GetComponent<BoxCollider>();
            Transform top = new GameObject("Thread").transform;
            top.position = new Vector3(0f, 10f, 0f);
            LineRenderer line = new GameObject("Line").AddComponent<LineRenderer>();
            // The anchor sits at y 10, and the record is built directly around this line.
            var record = new SpiderLineRecord(null, line, top, 1f, 8f);

            record.Apply(new RaycastHit { point = new Vector3(0f, 2.5f, 0f), collider = ground });
            // A hit at y 2.5 ends the line at y 2.
            Assert.Equal(2f, line.GetPosition(1).y);
            record.Apply(new RaycastHit { point = new Vector3(0f, 10.8f, 0f), collider = ground });
            // A hit above the anchor, at 10.8, is held to y 9.5, which is still below the anchor's
            // y 10.
            Assert.Equal(9.5f, line.GetPosition(1).y);

            // A default RaycastHit has no collider, so the miss hides the line.
            record.Apply(default);
            Assert.False(line.enabled);
            record.Apply(new RaycastHit { point = new Vector3(0f, 10.8f, 0f), collider = ground });
            Assert.True(line.enabled);
        }

        [Fact]
        public void SpiderLines_OnePerSpider_NoneWithoutAnAnchor_AndTheSettingsReachThem()
        {
            using var scene = new TestScene();
            scene.Ground(4f);
            Spider first = scene.Spider(new Vector3(0f, 10f, 0f));
            Spider second = scene.Spider(new Vector3(5f, 9f, 0f));
            Spider loose = scene.Spider(new Vector3(9f, 9f, 0f));
            // Without a start point this spider has no anchor, so it must get no line.
            loose.startPoint = null;
            UnityStub.Run(0.1f);
            Assert.Single(TestScene.Lines(first));
            Assert.Equal(new Vector3(5f, 3f, 0f), Assert.Single(TestScene.Lines(second)).GetPosition(1));
            Assert.Empty(TestScene.Lines(loose));

            LineRenderer line = TestScene.Lines(first)[0];
            scene.Set(SpiderLineConfig.Opacity, 0.5f);
            scene.Set(SpiderLineConfig.LineColor, new Color(0f, 1f, 0f, 1f));
            // The opacity setting replaces the colour's own alpha, so green with opacity 0.5 is
            // drawn as (0, 1, 0, 0.5).
            Assert.Equal(new Color(0f, 1f, 0f, 0.5f), line.endColor);

            scene.Set(SpiderLineConfig.Enabled, false);
            Spider late = scene.Spider(new Vector3(-5f, 9f, 0f));
            UnityStub.Step();
            Assert.False(line.enabled);
            // While the feature is off, a new spider gets no line, and the existing line is
            // hidden.
            Assert.Empty(TestScene.Lines(late));
            SpiderLineConfig.Enabled.Value = true;
            // Turning the feature back on shows the existing line at once, but the new spider's
            // line only appears after the next frame.
            Assert.True(line.enabled);
            UnityStub.Step();
            Assert.Single(TestScene.Lines(late));
        }
    }
}
