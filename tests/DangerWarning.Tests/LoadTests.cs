/*
 * Checks how the plug-in loads and how its settings travel to the live effects. It looks at the
 * cfg file written by the shared fixture, at the host GameObjects and Harmony postfixes left
 * behind by loading, and at the console log. It then changes settings in three ways: by rewriting
 * the cfg file and reloading it, by assigning values in code, and by flipping the master switch.
 * It also confirms that every feature needs both its own switch and the master switch to be on.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace DangerWarning.Tests
{
    [Collection("Plugin")]
    public sealed class LoadTests
    {
        /// <summary>
        /// The fixture shared by the collection, which gives access to the config file path and the
        /// captured log.
        /// </summary>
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
            // The loader writes this line to the console, and the fixture's Tee copies it into
            // Log.
            Assert.Contains("[DangerWarning] v1.3.1 已加载", _plugin.Log);

            string[] hosts = Object.FindObjectsByType<MonoBehaviour>(FindObjectsInactive.Include, FindObjectsSortMode.None)
                .Select(b => b.gameObject.name).ToArray();
            // Each host name must belong to some MonoBehaviour's GameObject, inactive ones
            // included.
            foreach (string host in new[] { "DangerWarningMenu", "DangerWarningCondorHud", "DangerWarningFrogBeacon", "DangerWarningSporeBomb" })
            {
                Assert.Contains(host, hosts);
            }
            // A single postfix on each patched method shows that patching ran exactly once.
            Assert.Single(Harmony.GetPatchInfo(AccessTools.Method(typeof(Spider), "GetHit")).Postfixes);
            Assert.Single(Harmony.GetPatchInfo(AccessTools.Method(typeof(Condor), "Start")).Postfixes);
            Assert.Single(Harmony.GetPatchInfo(AccessTools.Method(typeof(Condor), "Swoop")).Postfixes);
        }

        [Fact]
        public void Settings_ReloadedFileAndInGameChange_AndMasterSwitch_ReachTheLiveLine()
        {
            using var scene = new TestScene();
            scene.Ground(4f);
            // The ground is at y 4 and the spider at y 10, so the spider gets a line that is
            // visible.
            Spider spider = scene.Spider(new Vector3(0f, 10f, 0f));
            UnityStub.Step();
            LineRenderer line = Assert.Single(TestScene.Lines(spider));
            Assert.True(line.enabled);

            string saved = File.ReadAllText(_plugin.ConfigFile);
            scene.Set(SpiderLineConfig.LineThickness, SpiderLineConfig.LineThickness.Value);
            // Only the Line Thickness line is replaced in the saved text, so every other entry
            // reloads with its current value.
            File.WriteAllText(_plugin.ConfigFile, Regex.Replace(saved, "(?m)^Line Thickness = .*$", "Line Thickness = 0.5"));
            SpiderLineConfig.LineThickness.ConfigFile.Reload();
            // The new width reaches the existing line as soon as Reload returns, with no frame in
            // between.
            Assert.Equal(0.5f, line.startWidth);

            scene.Set(SpiderLineConfig.Enabled, false);
            // Turning the spider switch off hides the line at once, without a Step.
            Assert.False(line.enabled);
            SpiderLineConfig.Enabled.Value = true;
            Assert.True(line.enabled);

            scene.Set(DangerWarningConfig.Instance.MasterEnabled, false);
            // Unlike the spider's own switch, the master switch takes effect only after a frame
            // has run.
            UnityStub.Step();
            Assert.False(line.enabled);
            // The master switch hides the line but leaves the spider's own setting untouched.
            Assert.True(SpiderLineConfig.Enabled.Value);
            DangerWarningConfig.Instance.MasterEnabled.Value = true;
            UnityStub.Step();
            Assert.True(line.enabled);
        }
    
        [Fact]
        public void General_AnUnboundMasterReadsOn_AndEveryFeatureNeedsBothSwitches()
        {
            using var scene = new TestScene();
            ConfigEntry<bool> master = GeneralConfig.Enabled;
            try
            {
                // When no master entry is attached, the master reads as on, and it still does
                // after a Refresh.
                GeneralConfig.AttachMaster(null);
                Assert.True(GeneralConfig.IsEnabled);
                GeneralConfig.Refresh();
                Assert.True(GeneralConfig.IsEnabled);
            }
            finally
            {
                // The original entry is put back so that the loop below, and later tests, use the
                // bound master.
                GeneralConfig.AttachMaster(master);
            }

            var features = new (ConfigEntry<bool> Own, Func<bool> On)[]
            {
                (SpiderLineConfig.Enabled, () => SpiderLineConfig.IsEnabled),
                (CondorLineConfig.Enabled, () => CondorLineConfig.Active),
                (CondorWarningConfig.Enabled, () => CondorWarningConfig.Active),
                (FrogBeaconConfig.Enabled, () => FrogBeaconConfig.IsEnabled),
                (SporeBombConfig.EnabledEntry, () => SporeBombConfig.IsEnabled),
            };
            // For each feature the check runs four cases: both switches on, its own switch off,
            // the master off, and both back on. Only the first and the last may report it as
            // active.
            foreach ((ConfigEntry<bool> own, Func<bool> on) in features)
            {
                scene.Set(own, true);
                Assert.True(on());
                own.Value = false;
                Assert.False(on());
                own.Value = true;
                master.Value = false;
                Assert.False(on());
                master.Value = true;
                Assert.True(on());
            }
        }
    }
}
