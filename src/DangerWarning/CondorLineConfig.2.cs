using BepInEx.Configuration;
using UnityEngine;

namespace DangerWarning;

/// <summary>
/// Config entries for the Condor dive beam. The beam is shown only while both its own
/// switch and the mod master switch are on.
/// </summary>
internal static class CondorLineConfig
{
    public static ConfigEntry<bool> BeamEnabled;
    public static ConfigEntry<bool> OnlyWhenDive;
    public static ConfigEntry<float> MaxLength;
    public static ConfigEntry<Color> LineColor;
    public static ConfigEntry<float> LineThickness;
    public static ConfigEntry<float> Opacity;

    /// <summary>
    /// Cached copy read by every beam each frame. It starts false and only changes when Refresh
    /// runs, so the beam stays off until then.
    /// </summary>
    private static bool _enabled;

    public static bool Active
    {
        get { return GeneralConfig.IsEnabled && _enabled; }
    }

    public static void Refresh()
    {
        _enabled = BeamEnabled != null && BeamEnabled.Value;
    }

    public static void BindAll(ConfigFile config)
    {
        BeamEnabled = config.Bind(
            "Condor", "Beam Enabled", true,
            "秃鹫冲刺时显示光柱指向落点");

        OnlyWhenDive = config.Bind(
            "Condor", "Beam Only When Diving", true,
            "开启后仅在秃鹫冲刺(俯冲)时显示光柱；关闭则秃鹫处于任何状态时都显示");

        // Used both as the raycast distance and as the drawn length when nothing is hit.
        MaxLength = config.Bind(
            "Condor", "Beam Max Distance", 45f,
            new ConfigDescription(
                "光柱最大射线检测距离，单位米。",
                new AcceptableValueRange<float>(5f, 150f)));

        // The alpha here is overridden by Opacity when the colour is applied.
        LineColor = config.Bind(
            "Condor", "Beam Line Color", new Color(1f, 0.25f, 0.18f, 0.92f),
            "光柱颜色。");

        LineThickness = config.Bind(
            "Condor", "Beam Line Thickness", 0.25f,
            new ConfigDescription(
                "光柱粗细。",
                new AcceptableValueRange<float>(0.03f, 2f)));

        Opacity = config.Bind(
            "Condor", "Beam Line Opacity", 0.92f,
            new ConfigDescription(
                "光柱的综合不透明度，只写入每帧颜色，不重建网格。",
                new AcceptableValueRange<float>(0f, 1f)));
    }
}
