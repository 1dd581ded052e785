using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using HarmonyLib;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace DangerWarning.Tests
{
    [Collection("Plugin")]
    public sealed class LoadTests
    {
        private readonly PluginFixture _plugin;

        public LoadTests(PluginFixture plugin)
        {
            _plugin = plugin;
        }

        [Fact]
        public void Load_WritesEverySection_CreatesTheHosts_PatchesOnce_AndLogs()
        {
            string cfg = File.ReadAllText(_plugin.ConfigFile);
            foreach (string section in new[] { "General", "Spider", "Condor", "Frog", "SporeBomb", "菜单", "面板", "配色" })
            {
                Assert.Contains("[" + section + "]", cfg);
            }
            Assert.Contains("[DangerWarning] v1.3.1 已加载", _plugin.Log);

            string[] hosts = Object.FindObjectsByType<MonoBehaviour>(FindObjectsInactive.Include, FindObjectsSortMode.None)
                .Select(b => b.gameObject.name).ToArray();
            foreach (string host in new[] { "DangerWarningMenu", "DangerWarningCondorHud", "DangerWarningFrogBeacon", "DangerWarningSporeBomb" })
            {
                Assert.Contains(host, hosts);
            }
            Assert.Single(Harmony.GetPatchInfo(AccessTools.Method(typeof(Spider), "GetHit")).Postfixes);
            Assert.Single(Harmony.GetPatchInfo(AccessTools.Method(typeof(Condor), "Start")).Postfixes);
            Assert.Single(Harmony.GetPatchInfo(AccessTools.Method(typeof(Condor), "Swoop")).Postfixes);
        }

        [Fact]
        public void Settings_ReloadedFileAndInGameChange_AndMasterSwitch_ReachTheLiveLine()
        {
            using var scene = new TestScene();
            scene.Ground(4f);
            Spider spider = scene.Spider(new Vector3(0f, 10f, 0f));
            UnityStub.Step();
            LineRenderer line = Assert.Single(TestScene.Lines(spider));
            Assert.True(line.enabled);

            string saved = File.ReadAllText(_plugin.ConfigFile);
            scene.Set(SpiderLineConfig.LineThickness, SpiderLineConfig.LineThickness.Value);
            File.WriteAllText(_plugin.ConfigFile, Regex.Replace(saved, "(?m)^Line Thickness = .*$", "Line Thickness = 0.5"));
            SpiderLineConfig.LineThickness.ConfigFile.Reload();
            Assert.Equal(0.5f, line.startWidth);

            scene.Set(SpiderLineConfig.Enabled, false);
            Assert.False(line.enabled);
            SpiderLineConfig.Enabled.Value = true;
            Assert.True(line.enabled);

            scene.Set(DangerWarningConfig.Instance.MasterEnabled, false);
            UnityStub.Step();
            Assert.False(line.enabled);
            Assert.True(SpiderLineConfig.Enabled.Value);
            DangerWarningConfig.Instance.MasterEnabled.Value = true;
            UnityStub.Step();
            Assert.True(line.enabled);
        }
    }
}
