/*
 * Binds every setting of the "SporeBomb" section to a BepInEx ConfigFile and copies each value
 * into a plain static field, so per-frame code reads fields instead of entry wrappers. BindAll has
 * to run first: it creates each entry with its default, description and range, then calls Refresh
 * once. After any entry changes, Refresh must be called again, or the static copies keep their old
 * values. Color settings are stored as hex strings and parsed with Unity's ColorUtility, with
 * built-in colors used when parsing fails. IsEnabled combines the global switch with this
 * section's own switch.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace DangerWarning
{
    // 检测项「孢子炸弹」的配置：是否启用、画法参数、性能参数。
    internal static class SporeBombConfig
    {
        // 孢子炸弹子开关，受总开关约束：关掉后不扫描、不画标记。
        public static ConfigEntry<bool> EnabledEntry;

        // 手动重新扫描键：按下时丢弃扫描进度并重新做一次全场景发现。
        public static ConfigEntry<string> RescanKeyEntry;

        // —— 光柱 ——

        public static ConfigEntry<bool> BeaconEnabledEntry;
        /// <summary>
        /// Hex string such as "#FF2020"; a value that cannot be parsed causes no error, because
        /// Refresh then uses DefaultBeaconColor.
        /// </summary>
        public static ConfigEntry<string> BeaconColorEntry;
        /// <summary>
        /// World-space width in meters before it is converted to screen pixels and limited by the
        /// two pixel-width bounds below.
        /// </summary>
        public static ConfigEntry<float> BeaconWidthEntry;
        public static ConfigEntry<float> BeaconHeightEntry;
        /// <summary>
        /// The lower and upper pixel bounds are separate entries and are stored independently in
        /// Refresh.
        /// </summary>
        public static ConfigEntry<float> BeaconMinPixelWidthEntry;
        public static ConfigEntry<float> BeaconMaxPixelWidthEntry;
        public static ConfigEntry<float> BeaconMinAlphaEntry;
        /// <summary>
        /// Also the cap on glow blobs: SporeBombGlow.Draw reads BeaconMaxCount, so this one value
        /// limits both markers.
        /// </summary>
        public static ConfigEntry<int> BeaconMaxCountEntry;
        /// <summary>
        /// Beacons and glows each have their own distance limit (defaults 10 m and 40 m), so with
        /// the defaults a bomb between 10 m and 40 m gets only a glow.
        /// </summary>
        public static ConfigEntry<float> BeaconMaxDistanceEntry;

        // —— 光晕 ——

        public static ConfigEntry<bool> GlowEnabledEntry;
        /// <summary>
        /// Parsed the same way as the beacon color, with DefaultGlowColor as its fallback.
        /// </summary>
        public static ConfigEntry<string> GlowColorEntry;
        public static ConfigEntry<float> GlowIntensityEntry;
        public static ConfigEntry<float> GlowMinPixelSizeEntry;
        public static ConfigEntry<float> GlowMaxPixelSizeEntry;
        public static ConfigEntry<float> GlowMaxDistanceEntry;
        /// <summary>
        /// Multiplier applied to the bomb's projected world radius before it is clamped to the
        /// glow's pixel bounds.
        /// </summary>
        public static ConfigEntry<float> GlowPixelScaleEntry;

        // —— 性能 ——

        public static ConfigEntry<int> FullScanBudgetPerFrameEntry;
        public static ConfigEntry<float> FullScanBudgetMillisecondsEntry;
        /// <summary>
        /// Seconds of real time between a level change and the start of the scan; used only while
        /// OptStartDelay is on.
        /// </summary>
        public static ConfigEntry<float> FullScanStartDelaySecondsEntry;

        // 性能优化单项开关（可独立关闭用于排查）
        public static ConfigEntry<bool> OptMaterialCacheEntry;
        public static ConfigEntry<bool> OptTransformCacheEntry;
        public static ConfigEntry<bool> OptMillisecondBudgetEntry;
        public static ConfigEntry<bool> OptStartDelayEntry;

        /// <summary>
        /// Private, so other code reads it only through IsEnabled, which also requires the global
        /// switch.
        /// </summary>
        private static bool _enabled;

        /// <summary>
        /// Key combination text passed to Hotkey.Pressed each frame; an empty string means no key
        /// is bound.
        /// </summary>
        public static string RescanKey;

        public static bool BeaconEnabled;
        /// <summary>
        /// Parsed once in Refresh, so the drawing code never parses hex strings per frame.
        /// </summary>
        public static Color BeaconColor;
        public static float BeaconWidth;
        public static float BeaconHeight;
        public static float BeaconMinPixelWidth;
        public static float BeaconMaxPixelWidth;
        public static float BeaconMinAlpha;
        /// <summary>
        /// Shared count cap for the beacon and glow drawers.
        /// </summary>
        public static int BeaconMaxCount;
        public static float BeaconMaxDistance;

        public static bool GlowEnabled;
        public static Color GlowColor;
        public static float GlowIntensity;
        public static float GlowMinPixelSize;
        public static float GlowMaxPixelSize;
        public static float GlowMaxDistance;
        public static float GlowPixelScale;

        public static int FullScanBudgetPerFrame;
        public static float FullScanBudgetMilliseconds;
        public static float FullScanStartDelaySeconds;

        public static bool OptMaterialCache;
        public static bool OptTransformCache;
        public static bool OptMillisecondBudget;
        public static bool OptStartDelay;

        /// <summary>
        /// True only when both switches are on; for example, global off with this section on gives
        /// false, which stops both scanning and drawing in SporeBombHost.
        /// </summary>
        public static bool IsEnabled
        {
            get { return GeneralConfig.IsEnabled && _enabled; }
        }

        // 把各条目值拷贝到 static 供每帧直接读，避免热路径每次访问都走 Config 封装。
        public static void Refresh()
        {
            // A missing entry counts as disabled here, while the beacon and optimization toggles
            // below count a missing entry as enabled.
            _enabled = EnabledEntry != null && EnabledEntry.Value;
            RescanKey = RescanKeyEntry != null ? RescanKeyEntry.Value : string.Empty;

            // A null entry gives true, so beacons stay on if this entry was never bound.
            BeaconEnabled = BeaconEnabledEntry == null || BeaconEnabledEntry.Value;
            BeaconColor = ParseColor(BeaconColorEntry, DefaultBeaconColor);
            // These entries are read without a null check, so Refresh must not be called before
            // BindAll has created them.
            BeaconWidth = BeaconWidthEntry.Value;
            BeaconHeight = BeaconHeightEntry.Value;
            BeaconMinPixelWidth = BeaconMinPixelWidthEntry.Value;
            BeaconMaxPixelWidth = BeaconMaxPixelWidthEntry.Value;
            BeaconMinAlpha = BeaconMinAlphaEntry.Value;
            BeaconMaxCount = BeaconMaxCountEntry.Value;
            BeaconMaxDistance = BeaconMaxDistanceEntry.Value;

            // Read directly, unlike BeaconEnabled, so this entry must exist.
            GlowEnabled = GlowEnabledEntry.Value;
            GlowColor = ParseColor(GlowColorEntry, DefaultGlowColor);
            GlowIntensity = GlowIntensityEntry.Value;
            GlowMinPixelSize = GlowMinPixelSizeEntry.Value;
            GlowMaxPixelSize = GlowMaxPixelSizeEntry.Value;
            GlowMaxDistance = GlowMaxDistanceEntry.Value;
            GlowPixelScale = GlowPixelScaleEntry.Value;

            FullScanBudgetPerFrame = FullScanBudgetPerFrameEntry.Value;
            FullScanBudgetMilliseconds = FullScanBudgetMillisecondsEntry.Value;
            FullScanStartDelaySeconds = FullScanStartDelaySecondsEntry.Value;

            // Each optimization defaults to on when its entry is absent.
            OptMaterialCache = OptMaterialCacheEntry == null || OptMaterialCacheEntry.Value;
            OptTransformCache = OptTransformCacheEntry == null || OptTransformCacheEntry.Value;
            OptMillisecondBudget = OptMillisecondBudgetEntry == null || OptMillisecondBudgetEntry.Value;
            OptStartDelay = OptStartDelayEntry == null || OptStartDelayEntry.Value;
        }

        /// <summary>
        /// Returns the parsed color only when the entry exists and ColorUtility.TryParseHtmlString
        /// succeeds; otherwise it returns the fallback. A six-digit string such as "#FF2020" parses
        /// with alpha 1, so only the fallback colors carry a different alpha.
        /// </summary>
        private static Color ParseColor(ConfigEntry<string> entry, Color fallback)
        {
            Color parsed;
            if (entry != null && ColorUtility.TryParseHtmlString(entry.Value, out parsed))
            {
                return parsed;
            }
            return fallback;
        }

        /// <summary>
        /// Used only when the color string fails to parse; the beacon fallback is slightly
        /// transparent (alpha 0.85), and the glow fallback is opaque.
        /// </summary>
        private static readonly Color DefaultBeaconColor = new Color(1f, 0.13f, 0.13f, 0.85f);
        private static readonly Color DefaultGlowColor = new Color(1f, 0.19f, 0.19f, 1f);

        /// <summary>
        /// Each Bind returns the entry with the value already stored in the config file if there is
        /// one, or the given default otherwise; all keys share the "SporeBomb" section.
        /// </summary>
        public static void BindAll(ConfigFile config)
        {
            EnabledEntry = config.Bind(
                "SporeBomb", "Enabled", true,
                "孢子炸弹子开关：在孢子炸弹位置叠加穿墙发光光晕，并在其上方画一根醒目的红色光柱");

            // The empty default leaves the rescan key unbound; Refresh copies it into RescanKey as
            // an empty string.
            RescanKeyEntry = config.Bind(
                "SporeBomb", "Rescan Key", "",
                "手动重新扫描一遍全图的组合键，写法如 F5 或 Ctrl+R，留空表示不绑定");

            // 光柱：提示孢子炸弹的「竖直方向」位置（最关键——光晕只给出水平方向）
            BeaconEnabledEntry = config.Bind(
                "SporeBomb", "Beacon Enabled", true,
                "孢子炸弹光柱子开关：是否在炸弹上方画竖直光柱");

            // A plain string with no acceptable-value constraint, so any text is accepted here and
            // validated only by ParseColor.
            BeaconColorEntry = config.Bind(
                "SporeBomb", "Beacon Color", "#FF2020",
                "光柱颜色，十六进制 RGB");

            // AcceptableValueRange limits the entry to 0 to 5 meters; a width of 0 is allowed by
            // the range.
            BeaconWidthEntry = config.Bind(
                "SporeBomb", "Beacon Width", 0.7f,
                new ConfigDescription(
                    "光柱在世界里的宽度（米），近处会限制最大像素宽度，不会随距离变成粗块",
                    new AcceptableValueRange<float>(0f, 5f)));

            // Measured upward from the bomb's base, within 0.2 to 40 meters.
            BeaconHeightEntry = config.Bind(
                "SporeBomb", "Beacon Height", 10f,
                new ConfigDescription(
                    "光柱高度（米），从孢子炸弹底部往上算",
                    new AcceptableValueRange<float>(0.2f, 40f)));

            // Allowed range 1 to 40 pixels, default 2.
            BeaconMinPixelWidthEntry = config.Bind(
                "SporeBomb", "Beacon Min Pixel Width", 2f,
                new ConfigDescription(
                    "光柱最小屏幕宽度（像素），保证远处依然看得见",
                    new AcceptableValueRange<float>(1f, 40f)));

            // Allowed range 2 to 200 pixels, default 12.
            BeaconMaxPixelWidthEntry = config.Bind(
                "SporeBomb", "Beacon Max Pixel Width", 12f,
                new ConfigDescription(
                    "光柱最大屏幕宽度（像素），避免近处变成粗块挡视野",
                    new AcceptableValueRange<float>(2f, 200f)));

            // At 1 there is no fading with distance; lower values let far beacons become fainter.
            BeaconMinAlphaEntry = config.Bind(
                "SporeBomb", "Beacon Min Alpha", 1f,
                new ConfigDescription(
                    "最远处的不透明度下限，1 表示全程同样浓，设小则远处更淡",
                    new AcceptableValueRange<float>(0f, 1f)));

            // Integer range 1 to 64, so at least one marker of each kind can always be drawn.
            BeaconMaxCountEntry = config.Bind(
                "SporeBomb", "Beacon Max Count", 8,
                new ConfigDescription(
                    "最多同时画几根光柱，只保留最近的几根，避免密集区域糊屏",
                    new AcceptableValueRange<int>(1, 64)));

            // Default 10 m, which is shorter than the glow's default 40 m.
            BeaconMaxDistanceEntry = config.Bind(
                "SporeBomb", "Beacon Max Distance", 10f,
                new ConfigDescription(
                    "光柱只在该距离（米）内显示，超出不画",
                    new AcceptableValueRange<float>(1f, 200f)));

            // 光晕：穿墙辅助光（只给水平方向的大致位置）
            GlowEnabledEntry = config.Bind(
                "SporeBomb", "Glow Enabled", true,
                "是否在孢子炸弹位置叠加一层穿墙的发光光晕，便于隔墙发现");

            // Parsed with DefaultGlowColor as its fallback.
            GlowColorEntry = config.Bind(
                "SporeBomb", "Glow Color", "#FF3030",
                "光晕颜色，十六进制 RGB");

            // Multiplied by the distance fade in SporeBombGlow to give each blob's alpha.
            GlowIntensityEntry = config.Bind(
                "SporeBomb", "Glow Intensity", 0.8f,
                new ConfigDescription(
                    "光晕强度 0~1，越大越亮",
                    new AcceptableValueRange<float>(0f, 1f)));

            // Lower clamp for the glow radius, so distant bombs still show at least this many
            // pixels.
            GlowMinPixelSizeEntry = config.Bind(
                "SporeBomb", "Glow Min Pixel Size", 6f,
                new ConfigDescription(
                    "光晕最小半径（像素），避免远处看不见",
                    new AcceptableValueRange<float>(1f, 64f)));

            // Upper clamp for the glow radius; at close range the computed radius would otherwise
            // grow without limit.
            GlowMaxPixelSizeEntry = config.Bind(
                "SporeBomb", "Glow Max Pixel Size", 256f,
                new ConfigDescription(
                    "光晕最大半径（像素），避免近处糊成一片",
                    new AcceptableValueRange<float>(16f, 512f)));

            // Glows past this distance are skipped, and alpha fades linearly to zero as a bomb
            // approaches this limit.
            GlowMaxDistanceEntry = config.Bind(
                "SporeBomb", "Glow Max Distance", 40f,
                new ConfigDescription(
                    "光晕只在该距离（米）内显示，超出不画",
                    new AcceptableValueRange<float>(1f, 200f)));

            // Used in the glow radius formula: world radius × this × pixels per meter ÷ distance.
            GlowPixelScaleEntry = config.Bind(
                "SporeBomb", "Glow Pixel Scale", 1.4f,
                new ConfigDescription(
                    "光晕半径相对物体投影大小的放大倍数，越大越显眼",
                    new AcceptableValueRange<float>(0.2f, 6f)));

            // 性能参数
            FullScanBudgetPerFrameEntry = config.Bind(
                "SporeBomb", "Full Scan Budget Per Frame", 1000,
                new ConfigDescription(
                    "分帧全场景发现时，每帧最多检查多少个渲染器；越小越平滑，越大越快扫完（默认 1000，整图约 2–3 秒扫完）",
                    new AcceptableValueRange<int>(200, 20000)));

            // Used only while OptMillisecondBudget is on; the time is checked after each renderer,
            // so every frame still processes at least one.
            FullScanBudgetMillisecondsEntry = config.Bind(
                "SporeBomb", "Full Scan Budget Milliseconds", 2f,
                new ConfigDescription(
                    "分帧全场景发现时，每帧最多花费多少毫秒；与上面的个数上限共同生效，低帧率机器据此自动减量",
                    new AcceptableValueRange<float>(0.5f, 16f)));

            // 0 starts the scan on the first frame of a new level, the same as turning
            // OptStartDelay off.
            FullScanStartDelaySecondsEntry = config.Bind(
                "SporeBomb", "Full Scan Start Delay Seconds", 2f,
                new ConfigDescription(
                    "进入新关卡后延迟多少秒再开始全场景发现，避开加载尖峰；0 为立即开始",
                    new AcceptableValueRange<float>(0f, 10f)));

            // Controls whether SporeBombFinder stores one result per material instance ID.
            OptMaterialCacheEntry = config.Bind(
                "SporeBomb", "Optimize Material Cache", true,
                "优化：缓存每个材质的判定结果，避免反复按材质名比对。关闭后每次发现都重新比对材质名（更耗 CPU）");

            // Controls whether SporeBombFinder.FindRoot reads and fills its per-transform root
            // cache.
            OptTransformCacheEntry = config.Bind(
                "SporeBomb", "Optimize Transform Cache", true,
                "优化：缓存从渲染器向上查找到的孢子根节点，并对整条父链回填，避免重复向上遍历。关闭后每个渲染器都从头向上查找（更耗 CPU）");

            // When off, RunAmortizedFullScan sets the time limit to infinity and only the count
            // cap applies.
            OptMillisecondBudgetEntry = config.Bind(
                "SporeBomb", "Optimize Millisecond Budget", true,
                "优化：分帧全场景发现时同时限制每帧耗时（毫秒），低帧率机器自动减量以保持流畅。关闭后只按每帧个数上限执行（扫得更快但可能掉帧）");

            // When off, ResetLevelState uses a delay of 0 regardless of FullScanStartDelaySeconds.
            OptStartDelayEntry = config.Bind(
                "SporeBomb", "Optimize Start Delay", true,
                "优化：进入新关卡后延迟一段时间再开始全场景发现，避开加载尖峰。关闭后进入关卡立即开始（可能加重加载卡顿）");

            // Fills the static copies right away, so fields are valid from the moment binding
            // finishes.
            Refresh();
        }
    }
}
