/*
 * Binds the Spider section and caches its Enabled flag in a bool. The effective switch also
 * requires the master switch from GeneralConfig. Width, opacity and colour are read directly from
 * the entries by SpiderLineHost.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace DangerWarning
{
    /// <summary>
    /// 蜘蛛红线的配置入口。显隐开关、粗细、透明度、颜色随配置变化立即推到现有的线上，
    /// 新出现的线在创建时取当前值。
    /// </summary>
    internal static class SpiderLineConfig
    {
        public static ConfigEntry<bool> Enabled;
        public static ConfigEntry<float> LineThickness;
        public static ConfigEntry<float> Opacity;
        public static ConfigEntry<Color> LineColor;

        private static bool _enabled = true;

        /// <summary>
        /// True only when both the master switch and this feature's own flag are on. Turning the
        /// master switch off therefore leaves _enabled unchanged.
        /// </summary>
        public static bool IsEnabled => GeneralConfig.IsEnabled && _enabled;

        /// <summary>
        /// Rereads the entry and then returns the combined state. SpiderLineHost.ApplyConfig uses
        /// this both to update the cache and to decide visibility.
        /// </summary>
        public static bool RefreshEnabled()
        {
            _enabled = Enabled.Value;
            return IsEnabled;
        }

        public static void BindAll(ConfigFile config)
        {
            const string spider = "Spider";
            Enabled = config.Bind(spider, "Enabled", true,
                "蜘蛛红线开关：从蛛丝锚点垂直向下一条线，指向它正下方的危险地面");

            LineThickness = config.Bind(spider, "Line Thickness", 0.2f,
                new ConfigDescription("线条粗细，单位是游戏世界长度",
                    new AcceptableValueRange<float>(0.05f, 2f)));

            Opacity = config.Bind(spider, "Opacity", 0.8f,
                new ConfigDescription("线条不透明度，0 为完全透明，1 为完全不透明",
                    new AcceptableValueRange<float>(0f, 1f)));

            // Any alpha set here is replaced by Opacity in SpiderLineHost.CurrentColor.
            LineColor = config.Bind(spider, "Line Color", new Color(1f, 0.15f, 0.15f, 1f),
                "线条颜色，仅 RGB 生效，不透明度由 Opacity 控制");

            _enabled = Enabled.Value;
        }
    }
}
