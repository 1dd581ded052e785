/*
 * Binds the condor beam settings under the Condor config section and keeps a cached on/off flag
 * for them. BindAll must run before any entry is read, and Refresh re-reads Enabled into the flag.
 * Active combines that flag with the global switch, so the beam shows only when both are on.
 */
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace DangerWarning
{
	// ---------------------------------------------------------------------
	// 秃鹫俯冲光柱的开关与配色，默认关闭
	// ---------------------------------------------------------------------
	internal static class CondorLineConfig
	{
		public static ConfigEntry<bool> Enabled;
		public static ConfigEntry<bool> OnlyWhenDive;
		public static ConfigEntry<float> MaxLength;
		public static ConfigEntry<float> LineThickness;
		public static ConfigEntry<float> Opacity;
		public static ConfigEntry<Color> LineColor;

		// 缓存开关状态，由 Refresh / BindAll 更新。
		private static bool _active;
		public static bool Active => GeneralConfig.IsEnabled && _active;

		public static void Refresh()
		{
			// The null check lets Refresh run before BindAll without throwing; the flag then stays
			// false.
			_active = Enabled != null && Enabled.Value;
		}

		public static void BindAll(ConfigFile config)
		{
			Enabled = config.Bind("Condor", "Beam Enabled", false,
				"秃鹫俯冲指示光柱（备用功能，默认关闭）：沿秃鹫朝向画一条光柱，指向它正俯冲的目标方向；秃鹫常从背后袭来，光柱不一定在视野内，建议改用文字预警");
			OnlyWhenDive = config.Bind("Condor", "Beam Only When Dive", true,
				"仅在秃鹫俯冲时显示光柱；关闭后它盘旋、搬运时也会显示");
			MaxLength = config.Bind("Condor", "Beam Max Length", 120f,
				new ConfigDescription("光柱最大长度，单位米；光柱会一直画到地面或该长度为止",
				new AcceptableValueRange<float>(10f, 300f)));
			LineThickness = config.Bind("Condor", "Beam Line Thickness", 0.3f,
				new ConfigDescription("光柱粗细，单位是游戏世界长度",
				new AcceptableValueRange<float>(0.05f, 2f)));
			Opacity = config.Bind("Condor", "Beam Opacity", 0.8f,
				new ConfigDescription("光柱不透明度，0 为完全透明，1 为完全不透明",
				new AcceptableValueRange<float>(0f, 1f)));
			LineColor = config.Bind("Condor", "Beam Line Color", new Color(1f, 0.55f, 0.1f, 1f),
				"光柱颜色，仅 RGB 生效，不透明度由 Opacity 控制");
			// Seeds the cache from the saved value so Active is right at once; later edits to
			// Enabled reach Active only through Refresh.
			_active = Enabled.Value;
		}
	}
}
