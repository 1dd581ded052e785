/*
 * Runs as the BepInEx plugin entry point. On Awake it binds every config section, initialises each
 * feature host, and creates a persistent hidden object carrying DangerWarningHost. It then routes
 * config reloads and setting changes to ApplyConfigs, applies this assembly's Harmony patches, and
 * applies the configs once.
 */
using System.Reflection;
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace DangerWarning
{
    [BepInPlugin("DangerWarning", "DangerWarning", "1.3.1")]
    public class Plugin : BaseUnityPlugin
    {
        private GameObject _menuHost;

        private void Awake()
        {
            // Binding comes first because ApplyConfigs and the hosts dereference these entries.
            // For example, SpiderLineConfig.RefreshEnabled reads Enabled.Value, which would fail
            // on an unbound entry.
            GeneralConfig.BindAll(Config);
            SpiderLineConfig.BindAll(Config);
            CondorLineConfig.BindAll(Config);
            CondorWarningConfig.BindAll(Config);
            FrogBeaconConfig.BindAll(Config);
            SporeBombConfig.BindAll(Config);
            new DangerWarningConfig().Init(Config);
            SpiderLineHost.Init(Logger);
            CondorLineHost.Init(Logger);
            CondorWarning.Init(Logger);
            CondorWarningHud.Init();
            FrogBeaconRenderer.Init();
            SporeBombHost.Init(Logger);

            _menuHost = new GameObject("DangerWarningMenu");
            // HideAndDontSave together with DontDestroyOnLoad keeps the host alive across scene
            // loads and out of the saved scene.
            _menuHost.hideFlags = HideFlags.HideAndDontSave;
            DontDestroyOnLoad(_menuHost);
            _menuHost.AddComponent<DangerWarningHost>();

            // Any single setting change reruns the whole refresh, not just the section that
            // changed.
            Config.ConfigReloaded += (_, __) => ApplyConfigs();
            Config.SettingChanged += (_, __) => ApplyConfigs();

            // Patching happens after the hosts are initialised, so SpiderGetHitPatch runs against
            // a host whose material is already resolved.
            new Harmony("DangerWarning").PatchAll(Assembly.GetExecutingAssembly());

            ApplyConfigs();
            Logger.LogInfo("[DangerWarning] v1.3.1 已加载");
        }

        /// <summary>
        /// 重新读取全部配置缓存，并把粗细、颜色与显隐开关推到现有的线上。
        /// </summary>
        private static void ApplyConfigs()
        {
            GeneralConfig.Refresh();
            CondorLineConfig.Refresh();
            CondorWarningConfig.Refresh();
            if (!CondorWarningConfig.Active) CondorWarningState.Clear();
            FrogBeaconConfig.Refresh();
            SporeBombConfig.Refresh();
            // The host steps come after the Refresh calls because they read the refreshed values.
            // SpiderLineHost.ApplyConfig also depends on GeneralConfig.Refresh, since its enabled
            // state folds in the master switch.
            SpiderLineHost.ApplyConfig();
            CondorLineHost.ApplyConfig();
        }
    }
}
