/*
 * Declares the BepInEx settings for the condor-dive warning under the "Condor" section and caches
 * its on/off switch. BindAll must run before anything reads an entry: it binds each one with its
 * default and, where given, an accepted range, then copies Enabled into _enabled. Active combines
 * that cache with GeneralConfig.IsEnabled. Refresh re-reads Enabled, so a changed value reaches
 * Active only after Refresh is called.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace DangerWarning;

/// <summary>
/// The condor-dive warning is a separate feature from the beam: it is gated on its own
/// switch and on the mod master switch.
/// </summary>
internal static class CondorWarningConfig
{
    public static ConfigEntry<bool> Enabled;
    /// <summary>
    /// Nearby drops warnings about other players farther than NearbyDistance from the local
    /// character; WholeMap has no limit. A dive at the local player is never filtered by this.
    /// </summary>
    public static ConfigEntry<Scope> Range;
    /// <summary>
    /// Metres between the two characters' centres, accepted range 5 to 200.
    /// </summary>
    public static ConfigEntry<float> NearbyDistance;
    /// <summary>
    /// OnlyMe drops every dive aimed at another player, whatever Range says.
    /// </summary>
    public static ConfigEntry<Target> TargetMode;
    /// <summary>
    /// Seconds the warning stays up, 0.5 to 10; each new qualifying dive restarts the timer.
    /// </summary>
    public static ConfigEntry<float> Duration;
    /// <summary>
    /// The HUD font size is 4.2% of screen height times this value, with a floor of 8 pixels.
    /// </summary>
    public static ConfigEntry<float> TextScale;
    /// <summary>
    /// PosX and PosY are screen fractions for the text's centre, y measured from the top; the HUD
    /// clamps the box to stay on screen.
    /// </summary>
    public static ConfigEntry<float> PosX;
    public static ConfigEntry<float> PosY;
    public static ConfigEntry<bool> Background;
    /// <summary>
    /// Only RGB reaches the HUD, because BuildText converts colours with ToHtmlStringRGB.
    /// </summary>
    public static ConfigEntry<Color> LabelColor;
    public static ConfigEntry<Color> NameColor;
    /// <summary>
    /// Longest name kept for another player; Truncate keeps one character fewer when the cut would
    /// split a surrogate pair.
    /// </summary>
    public static ConfigEntry<int> NameLength;

    /// <summary>
    /// Starts true, so until BindAll runs Active follows only GeneralConfig.
    /// </summary>
    private static bool _enabled = true;

    /// <summary>
    /// Whether the warning should show. Gated on the mod master switch, deliberately
    /// NOT on the beam's own enable (<see cref="CondorLineConfig.Active"/>) — the two
    /// are independent features.
    /// </summary>
    public static bool Active
    {
        get { return GeneralConfig.IsEnabled && _enabled; }
    }

    public static void Refresh()
    {
        // A null entry, before BindAll has run, reads as disabled.
        _enabled = Enabled != null && Enabled.Value;
    }

    public static void BindAll(ConfigFile config)
    {
        Enabled = config.Bind(
            "Condor", "Warning Enabled", true,
            "秃鹫俯冲时在屏幕上方弹出文字提示，从背后袭来也能及时察觉");

        Range = config.Bind(
            "Condor", "Warning Scope", Scope.Nearby,
            "预警范围：Nearby 只提示附近的俯冲（按被扑玩家与你的距离判断），WholeMap 提示全图所有俯冲");

        NearbyDistance = config.Bind(
            "Condor", "Warning Nearby Distance", 30f,
            new ConfigDescription(
                "Warning Scope 为 Nearby 时的距离阈值，单位米；被扑玩家在此范围内才提示",
                new AcceptableValueRange<float>(5f, 200f)));

        TargetMode = config.Bind(
            "Condor", "Warning Target", Target.OnlyMe,
            "预警目标：OnlyMe 只提示锁定自己的秃鹫，AnyPlayer 锁定任何玩家都提示并显示被锁定的玩家名");

        Duration = config.Bind(
            "Condor", "Warning Duration", 2.5f,
            new ConfigDescription(
                "提示文字停留的秒数",
                new AcceptableValueRange<float>(0.5f, 10f)));

        TextScale = config.Bind(
            "Condor", "Warning Text Scale", 0.5f,
            new ConfigDescription(
                "提示文字大小，1 为参考大小，默认 0.5 即参考大小的一半",
                new AcceptableValueRange<float>(0.2f, 4f)));

        PosX = config.Bind(
            "Condor", "Warning Position X", 0.5f,
            new ConfigDescription(
                "提示文字水平位置，占屏幕宽度的比例，0 最左、0.5 居中、1 最右",
                new AcceptableValueRange<float>(0f, 1f)));

        PosY = config.Bind(
            "Condor", "Warning Position Y", 0.5f,
            new ConfigDescription(
                "提示文字垂直位置，占屏幕高度的比例，0 最上、0.5 居中、1 最下",
                new AcceptableValueRange<float>(0f, 1f)));

        Background = config.Bind(
            "Condor", "Warning Background", true,
            "提示文字背后是否绘制一层半透明衬底，开启更醒目、关闭则只有文字");

        LabelColor = config.Bind(
            "Condor", "Warning Label Color", new Color(1f, 0.2f, 0.2f, 1f),
            "「秃鹫锁定」四个字的颜色，仅 RGB 生效，默认红");

        NameColor = config.Bind(
            "Condor", "Warning Name Color", new Color(1f, 0.9f, 0.2f, 1f),
            "玩家名字（或「你」）的颜色，仅 RGB 生效，默认黄");

        NameLength = config.Bind(
            "Condor", "Warning Name Length", 6,
            new ConfigDescription(
                "玩家名最多显示几个字，超出部分截断",
                new AcceptableValueRange<int>(1, 20)));

        _enabled = Enabled.Value;
    }

    public enum Scope
    {
        Nearby = 0,
        WholeMap = 1
    }

    public enum Target
    {
        OnlyMe = 0,
        AnyPlayer = 1
    }
}
