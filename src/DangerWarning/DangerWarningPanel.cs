/*
 * Draws the mod's settings window as six tabbed pages on top of StandardMenu.ModPanelBase, which
 * calls the overridden hooks for title, tabs, footer, status strip and stored scale and position.
 * Each page is a stack of cards whose rows are bound directly to BepInEx ConfigEntry objects
 * through the private Toggle, Slider, SliderInt, EnumRow and ColorRow helpers. Each helper
 * compares the widget's returned value with the entry and only writes and saves the config file
 * when it changed, so an untouched frame saves nothing. Null entries are skipped silently, and
 * every use of DangerWarningConfig.Instance checks for null.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;

namespace DangerWarning;

/// <summary>
/// 危险预警各项功能的设置面板。
/// </summary>
internal sealed class DangerWarningPanel : StandardMenu.ModPanelBase
{
    protected override int WindowId => 41927;

    protected override string Title => "DangerWarning v1.3.1";

    protected override string TitleNote => Loc("危险预警","Danger Warning");

    /// <summary>
    /// The order here must match the indices handled in DrawTab, 0 General through 5 Colors; the
    /// array is rebuilt on every access so labels follow the current language.
    /// </summary>
    protected override string[] TabLabels => new[]
    {
        Loc("通用", "General"), Loc("蜘蛛", "Spider"),
        Loc("秃鹫", "Condor"), Loc("青蛙", "Frog"), Loc("孢子炸弹", "Spore Bomb"), Loc("配色", "Colors")
    };

    /// <summary>
    /// An index outside 0 to 5 draws an empty page.
    /// </summary>
    protected override void DrawTab(int index)
    {
        switch (index)
        {
            case 0:
                DrawGeneral();
                break;
            case 1:
                DrawSpider();
                break;
            case 2:
                DrawCondor();
                break;
            case 3:
                DrawFrog();
                break;
            case 4:
                DrawSpore();
                break;
            case 5:
                DrawColors();
                break;
        }
    }

    protected override string Loc(string zh, string en) => StandardMenu.L.T(zh, en);

    /// <summary>
    /// May be null until DangerWarningConfig has created its instance, so every member below tests
    /// it before use.
    /// </summary>
    private static DangerWarningConfig Cfg => DangerWarningConfig.Instance;

    /// <summary>
    /// Falls back to a scale of 1 while the config instance is missing.
    /// </summary>
    protected override float LoadScale() => Cfg?.LoadPanelScale() ?? 1f;

    protected override void SaveScale(float v)
    {
        if (Cfg != null)
        {
            Cfg.SavePanelScale(v);
        }
    }

    /// <summary>
    /// Returns null when no config instance exists, so no stored rectangle is offered.
    /// </summary>
    protected override Rect? LoadPanelRect() => Cfg?.LoadPanelRect();

    protected override void SavePanelRect(Rect r)
    {
        if (Cfg != null)
        {
            Cfg.SavePanelRect(r);
        }
    }

    protected override void DrawFooterHint()
    {
        // Without a bound menu key the text shows F3 as a label only; MenuOpenMode 0 reads as
        // short press and any other value as long press.
        string key = Cfg?.MenuKey != null ? StandardMenu.KeyComboUtil.Pretty(Cfg.MenuKey.Value) : "F3";
        int mode = Cfg?.MenuOpenMode?.Value ?? 0;
        GUILayout.Label(
            (mode == 0 ? Loc("短按 ", "Short press ") : Loc("长按 ", "Long press ")) + key
            + Loc(" 开/关面板。", " toggles panel."),
            StandardMenu.PanelTheme.Hint
        );
    }

    protected override void DrawNavFooter()
    {
        GUILayout.Label(Loc("字体：", "Font: ") + StandardMenu.PanelTheme.FontName,
            StandardMenu.PanelTheme.Hint);
    }

    /// <summary>
    /// Created once, then kept across frames so the picker's own state survives redraws.
    /// </summary>
    private StandardMenu.PanelColorPicker _colorPicker;

    private void DrawColors()
    {
        // Construction waits until StandardPalette reports it is initialized; until then the tab
        // only shows a notice and retries on the next draw.
        if (_colorPicker == null && StandardMenu.StandardPalette.Initialized)
        {
            _colorPicker = new StandardMenu.PanelColorPicker(
                StandardMenu.StandardPalette.Items(),
                StandardMenu.StandardPalette.Presets(),
                StandardMenu.StandardPalette.Contrast());
        }

        if (_colorPicker == null)
        {
            StandardMenu.PanelWidgets.Info(Loc("配色系统尚未就绪。", "Color system not ready yet."));
            return;
        }

        _colorPicker.Draw();
    }

    private void DrawCondor()
    {
        StandardMenu.PanelWidgets.BeginCard(Loc("秃鹫文字预警", "Condor warning"));
        StandardMenu.PanelWidgets.Info(Loc("秃鹫俯冲时在屏幕上弹出提示，从背后袭来也能及时察觉。", "Shows a warning when a condor dives, even from behind."));
        Toggle(Loc("启用", "Enabled"), CondorWarningConfig.Enabled);
        StandardMenu.PanelWidgets.EndCard();

        StandardMenu.PanelWidgets.BeginCard(Loc("预警范围", "Warning range"));
        EnumRow(
            Loc("范围", "Scope"),
            new[] { Loc("附近", "Nearby"), Loc("全图", "Whole map") },
            CondorWarningConfig.Range);
        // The nearby distance slider is only shown while the scope is Nearby; with Whole map the
        // stored distance is kept but hidden.
        if (CondorWarningConfig.Range != null
            && CondorWarningConfig.Range.Value == CondorWarningConfig.Scope.Nearby)
        {
            Slider(Loc("附近距离", "Nearby distance"), CondorWarningConfig.NearbyDistance, 5f, 200f);
        }

        EnumRow(
            Loc("目标", "Target"),
            new[] { Loc("仅自己", "Only me"), Loc("任何玩家", "Any player") },
            CondorWarningConfig.TargetMode);
        StandardMenu.PanelWidgets.Hint(Loc("仅「任何玩家」时提示里会显示玩家名。", "Player name is shown only with \"Any player\"."));
        StandardMenu.PanelWidgets.EndCard();

        StandardMenu.PanelWidgets.BeginCard(Loc("提示样式", "Warning style"));
        Slider(Loc("停留秒数", "Duration"), CondorWarningConfig.Duration, 0.5f, 10f);
        Slider(Loc("文字缩放", "Text scale"), CondorWarningConfig.TextScale, 0.2f, 4f);
        Slider(Loc("位置 X", "Position X"), CondorWarningConfig.PosX, 0f, 1f);
        Slider(Loc("位置 Y", "Position Y"), CondorWarningConfig.PosY, 0f, 1f);
        Toggle(Loc("半透明衬底", "Background"), CondorWarningConfig.Background);
        ColorRow(Loc("标题颜色", "Label color"), CondorWarningConfig.LabelColor);
        ColorRow(Loc("名字颜色", "Name color"), CondorWarningConfig.NameColor);
        // SliderInt rounds and clamps the value into 1 to 20.
        SliderInt(Loc("名字最大字数", "Max name length"), CondorWarningConfig.NameLength, 1, 20);
        StandardMenu.PanelWidgets.EndCard();

        // The beam entries live in CondorLineConfig, separate from the warning text entries in
        // CondorWarningConfig.
        StandardMenu.PanelWidgets.BeginCard(Loc("秃鹫光柱（备用）", "Condor beam (optional)"));
        StandardMenu.PanelWidgets.Info(Loc("沿秃鹫朝向画一条光柱；秃鹫常从背后袭来，光柱不一定在视野内，默认关闭。", "A beam along the condor's facing; usually off-screen, disabled by default."));
        Toggle(Loc("启用光柱", "Enable beam"), CondorLineConfig.Enabled);
        Toggle(Loc("仅俯冲时", "Only when diving"), CondorLineConfig.OnlyWhenDive);
        Slider(Loc("最大长度", "Max length"), CondorLineConfig.MaxLength, 10f, 300f);
        Slider(Loc("光柱粗细", "Beam thickness"), CondorLineConfig.LineThickness, 0.05f, 2f);
        Slider(Loc("不透明度", "Opacity"), CondorLineConfig.Opacity, 0f, 1f);
        ColorRow(Loc("光柱颜色", "Beam color"), CondorLineConfig.LineColor);
        StandardMenu.PanelWidgets.EndCard();
    }

    private void DrawFrog()
    {
        StandardMenu.PanelWidgets.BeginCard(Loc("青蛙光柱", "Frog beacon"));
        StandardMenu.PanelWidgets.Info(Loc("在每只青蛙头顶画一根竖直光柱，隔着地形也能看到它的位置。", "A vertical beacon above each frog, visible through terrain."));
        Toggle(Loc("启用", "Enabled"), FrogBeaconConfig.Enabled);
        StandardMenu.PanelWidgets.EndCard();

        StandardMenu.PanelWidgets.BeginCard(Loc("外观", "Appearance"));
        Slider(Loc("高度（米）", "Height (m)"), FrogBeaconConfig.Height, 3f, 60f);
        Slider(Loc("屏幕宽度（像素）", "Screen width (px)"), FrogBeaconConfig.Width, 1f, 12f);
        Slider(Loc("最大距离（米）", "Max distance (m)"), FrogBeaconConfig.MaxDistance, 10f, 500f);
        ColorRow(Loc("颜色", "Color"), FrogBeaconConfig.Color);
        StandardMenu.PanelWidgets.EndCard();
    }

    protected override void DrawStatusStrip()
    {
        StandardMenu.PanelWidgets.Info(GeneralConfig.IsEnabled
            ? Loc("总开关：开", "Master: ON")
            : Loc("总开关：关", "Master: OFF"));
    }

    private void DrawGeneral()
    {
        StandardMenu.PanelWidgets.BeginCard(Loc("总开关", "Master switch"));
        StandardMenu.PanelWidgets.Info(Loc("关闭后蜘蛛线、秃鹫光柱与预警、青蛙光柱、孢子炸弹高亮全部停止，且不再产生每帧开销（本菜单除外）。", "When off, all features stop with no per-frame cost (except this menu)."));
        // The third argument is the hover hint passed through to ToggleRow.
        Toggle(Loc("启用 DangerWarning", "Enable DangerWarning"), GeneralConfig.Enabled,
            Loc("整个 Mod 的总开关", "Master switch of the whole mod"));
        Toggle(Loc("地图判断", "Map check"), GeneralConfig.MapCheck,
            Loc("只在可能出现对应对象的地图上运行持续扫描类功能",
                "Only scan on maps where the objects can appear"));
        StandardMenu.PanelWidgets.EndCard();

        StandardMenu.PanelWidgets.BeginCard(Loc("菜单", "Menu"));
        // The card is closed before returning so BeginCard and EndCard stay paired even on this
        // early exit.
        if (Cfg == null)
        {
            StandardMenu.PanelWidgets.Hint(Loc("菜单配置尚未就绪。", "Menu config not ready."));
            StandardMenu.PanelWidgets.EndCard();
            return;
        }

        // The setter callback writes and saves the new combination immediately.
        KeyComboBindRow(Loc("菜单按键", "Menu key"), Cfg.MenuKey.Value, v => { Cfg.MenuKey.Value = v; Cfg.MenuKey.ConfigFile.Save(); }, Cfg.MenuKey,
            Loc("点击后按下新按键；可按住 Ctrl/Alt/Shift 再按主键组合，Esc 取消", "Click then press a key; hold Ctrl/Alt/Shift to combine, Esc cancels"));

        GUILayout.Label(Loc("打开方式", "Open mode"), StandardMenu.PanelTheme.Sub);
        int mode = Cfg.MenuOpenMode.Value;
        // A negative result from ChipRow means nothing was picked and is ignored, as is re-picking
        // the current chip.
        int newMode = StandardMenu.PanelWidgets.ChipRow(
            new[] { Loc("短按切换", "Short press"), Loc("长按切换", "Long press") }, mode, 62f);
        if (newMode >= 0 && newMode != mode)
        {
            Cfg.MenuOpenMode.Value = newMode;
            Cfg.MenuOpenMode.ConfigFile.Save();
        }

        // The hold duration is only shown for long-press mode, value 1.
        if (Cfg.MenuOpenMode.Value == 1)
        {
            Slider(Loc("长按秒数", "Long-press seconds"), Cfg.MenuLongPressSeconds, 0.2f, 3f);
        }

        GUILayout.Label(Loc("界面语言", "Language"), StandardMenu.PanelTheme.Sub);
        // Index 0 is Chinese and 1 is English; with only two choices, any different pick flips the
        // language through L.Toggle rather than setting it.
        int langIndex = StandardMenu.L.English ? 1 : 0;
        int newLang = StandardMenu.PanelWidgets.ChipRow(new[] { "中文", "English" }, langIndex, 62f);
        if (newLang >= 0 && newLang != langIndex)
        {
            StandardMenu.L.Toggle();
        }
        StandardMenu.PanelWidgets.EndCard();
    }

    private void DrawSpider()
    {
        StandardMenu.PanelWidgets.BeginCard(Loc("蜘蛛红线", "Spider line"));
        StandardMenu.PanelWidgets.Info(Loc("从蜘蛛正下方一条竖直红线连接蜘蛛与它会抓住的地面，便于判断其威胁范围。", "A vertical red line from a spider down to the ground it can grab."));
        Toggle(Loc("启用", "Enabled"), SpiderLineConfig.Enabled);
        StandardMenu.PanelWidgets.EndCard();

        StandardMenu.PanelWidgets.BeginCard(Loc("外观", "Appearance"));
        Slider(Loc("线条粗细", "Line thickness"), SpiderLineConfig.LineThickness, 0.05f, 2f);
        Slider(Loc("不透明度", "Opacity"), SpiderLineConfig.Opacity, 0f, 1f);
        ColorRow(Loc("线条颜色", "Line color"), SpiderLineConfig.LineColor);
        StandardMenu.PanelWidgets.EndCard();
    }

    private void DrawSpore()
    {
        StandardMenu.PanelWidgets.BeginCard(Loc("孢子炸弹", "Spore bomb"));
        StandardMenu.PanelWidgets.Info(Loc("在孢子炸弹位置叠加穿墙光晕，并在其上方画红色光柱，便于隔墙发现。", "A through-wall glow and a red beacon at each spore bomb."));
        Toggle(Loc("启用", "Enabled"), SporeBombConfig.EnabledEntry);

        GUILayout.BeginHorizontal();
        // The button and hint are laid out on one horizontal row, with FlexibleSpace pushing them
        // to the left.
        if (StandardMenu.PanelWidgets.Btn(Loc("立即重扫", "Rescan now"), 120f))
        {
            // Only asks SporeBombHost for a rescan; the toast lasts 2.5 seconds.
            SporeBombHost.RequestRescan();
            Notify(Loc("已重新扫描全图", "Rescanning the whole map"), 2.5f);
        }

        GUILayout.Label(Loc("漏发现时点此重新扫描全图", "Rescan the whole map when something is missed"),
            StandardMenu.PanelTheme.Hint);
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();

        // An empty binding leaves the rescan without a hotkey, as the hint text says.
        KeyComboBindRow(
            Loc("重扫按键", "Rescan key"),
            SporeBombConfig.RescanKeyEntry.Value,
            v =>
            {
                SporeBombConfig.RescanKeyEntry.Value = v;
                SporeBombConfig.RescanKeyEntry.ConfigFile.Save();
            },
            SporeBombConfig.RescanKeyEntry,
            Loc("可选：给重扫绑定一个组合键，留空表示不绑定", "Optional hotkey for the rescan; empty = unbound"));
        StandardMenu.PanelWidgets.EndCard();

        // The remaining spore settings are split into three further cards drawn in this order.
        DrawSporeBeacon();
        DrawSporeGlow();
        DrawSporeOptimize();
    }

    private void DrawSporeBeacon()
    {
        StandardMenu.PanelWidgets.BeginCard(Loc("光柱", "Beacon"));
        Toggle(Loc("启用光柱", "Enable beacon"), SporeBombConfig.BeaconEnabledEntry);
        // The colour is stored as a string; the fallback colour is only used for the swatch when
        // the stored text does not parse.
        ColorRow(Loc("颜色", "Color"), SporeBombConfig.BeaconColorEntry, new Color(1f, 0.13f, 0.13f));
        Slider(Loc("宽度（米）", "Width (m)"), SporeBombConfig.BeaconWidthEntry, 0f, 5f);
        Slider(Loc("高度（米）", "Height (m)"), SporeBombConfig.BeaconHeightEntry, 0.2f, 40f);
        Slider(Loc("最小像素宽", "Min pixel width"), SporeBombConfig.BeaconMinPixelWidthEntry, 1f, 40f);
        // The minimum and maximum pixel width sliders are independent, so nothing here stops the
        // minimum from exceeding the maximum.
        Slider(Loc("最大像素宽", "Max pixel width"), SporeBombConfig.BeaconMaxPixelWidthEntry, 2f, 200f);
        Slider(Loc("最远不透明度", "Min alpha at range"), SporeBombConfig.BeaconMinAlphaEntry, 0f, 1f);
        SliderInt(Loc("最多显示数量", "Max count"), SporeBombConfig.BeaconMaxCountEntry, 1, 64);
        Slider(Loc("显示距离（米）", "Max distance (m)"), SporeBombConfig.BeaconMaxDistanceEntry, 1f, 200f);
        StandardMenu.PanelWidgets.EndCard();
    }

    private void DrawSporeGlow()
    {
        StandardMenu.PanelWidgets.BeginCard(Loc("光晕", "Glow"));
        Toggle(Loc("启用光晕", "Enable glow"), SporeBombConfig.GlowEnabledEntry);
        ColorRow(Loc("颜色", "Color"), SporeBombConfig.GlowColorEntry, new Color(1f, 0.19f, 0.19f));
        Slider(Loc("强度", "Intensity"), SporeBombConfig.GlowIntensityEntry, 0f, 1f);
        Slider(Loc("最小半径（像素）", "Min radius (px)"), SporeBombConfig.GlowMinPixelSizeEntry, 1f, 64f);
        Slider(Loc("最大半径（像素）", "Max radius (px)"), SporeBombConfig.GlowMaxPixelSizeEntry, 16f, 512f);
        Slider(Loc("距离（米）", "Max distance (m)"), SporeBombConfig.GlowMaxDistanceEntry, 1f, 200f);
        Slider(Loc("半径放大倍数", "Radius scale"), SporeBombConfig.GlowPixelScaleEntry, 0.2f, 6f);
        StandardMenu.PanelWidgets.EndCard();
    }

    private void DrawSporeOptimize()
    {
        StandardMenu.PanelWidgets.BeginCard(Loc("性能优化", "Performance"));
        StandardMenu.PanelWidgets.Info(Loc("下面几项用于降低进入关卡时整图发现的开销，默认开启。关闭某项即回到优化前的直算方式，通常只在排查问题时才关。", "Options to reduce the full-map discovery cost; keep them on unless profiling."));
        // Whole-number budget between 200 and 20000 renderers per frame.
        SliderInt(Loc("每帧检查渲染器上限", "Max renderers per frame"), SporeBombConfig.FullScanBudgetPerFrameEntry, 200, 20000);
        StandardMenu.PanelWidgets.Hint(Loc("分帧发现时每帧最多检查多少个渲染器，越小越平滑、越大越快扫完（整图约 2–3 秒）。", "How many renderers are checked per frame during discovery; larger finishes sooner."));
        StandardMenu.PanelWidgets.Divider();
        Toggle(Loc("材质判定缓存", "Material cache"), SporeBombConfig.OptMaterialCacheEntry);
        StandardMenu.PanelWidgets.Hint(Loc("缓存每个材质的判定结果，避免反复按材质名比对，降低整图扫描的 CPU 开销。", "Cache per-material match results to reduce scan CPU cost."));
        Toggle(Loc("父链查找缓存", "Transform cache"), SporeBombConfig.OptTransformCacheEntry);
        StandardMenu.PanelWidgets.Hint(Loc("缓存从渲染器向上查到的孢子根节点并回填整条父链，避免重复向上遍历。", "Cache the spore root found up the hierarchy to avoid repeated traversal."));
        Toggle(Loc("每帧毫秒上限", "Millisecond budget"), SporeBombConfig.OptMillisecondBudgetEntry);
        StandardMenu.PanelWidgets.Hint(Loc("分帧发现时同时限制每帧耗时，低帧率机器据此自动减量以保持流畅。", "Also cap time spent per frame during discovery."));
        // The millisecond and delay sliders stay visible even when their toggles are off.
        Slider(Loc("毫秒上限", "Milliseconds per frame"), SporeBombConfig.FullScanBudgetMillisecondsEntry, 0.5f, 16f);
        Toggle(Loc("进关卡延迟启动", "Start delay"), SporeBombConfig.OptStartDelayEntry);
        StandardMenu.PanelWidgets.Hint(Loc("进入新关卡后先等一会儿再开始整图发现，避开加载与物体激活的尖峰。", "Delay discovery after entering a level to avoid the load spike."));
        Slider(Loc("起始延迟（秒）", "Start delay (s)"), SporeBombConfig.FullScanStartDelaySecondsEntry, 0f, 10f);
        StandardMenu.PanelWidgets.EndCard();
    }

    /// <summary>
    /// Writes and saves only when the toggle state differs from the stored value.
    /// </summary>
    private static void Toggle(string label, ConfigEntry<bool> entry, string hint = null)
    {
        if (entry == null)
        {
            return;
        }

        bool cur = StandardMenu.PanelWidgets.ToggleRow(entry.Value, label, hint);
        if (cur != entry.Value)
        {
            entry.Value = cur;
            entry.ConfigFile.Save();
        }
    }

    private static void Slider(string label, ConfigEntry<float> entry, float min, float max,
        string format = "0.##")
    {
        if (entry == null)
        {
            return;
        }

        float cur = StandardMenu.PanelWidgets.SliderRow(label, entry.Value, min, max, format);
        // Differences up to 1e-4 are ignored so slider float noise does not save every frame; for
        // example 1.00002 against a stored 1 writes nothing.
        if (Mathf.Abs(cur - entry.Value) > 1e-4f)
        {
            entry.Value = cur;
            entry.ConfigFile.Save();
        }
    }

    private static void SliderInt(string label, ConfigEntry<int> entry, int min, int max)
    {
        if (entry == null)
        {
            return;
        }

        // The slider yields a float, so it is rounded to the nearest integer and clamped back into
        // range; for example 3.6 becomes 4.
        int cur = Mathf.Clamp(
            Mathf.RoundToInt(StandardMenu.PanelWidgets.SliderRow(label, entry.Value, min, max, "0")), min,
            max);
        if (cur != entry.Value)
        {
            entry.Value = cur;
            entry.ConfigFile.Save();
        }
    }

    /// <summary>
    /// Maps enum values to chip indices with Convert.ToInt32 and back with Enum.ToObject, so the
    /// enum's values must be 0 to n-1 in the same order as the option labels.
    /// </summary>
    private void EnumRow<T>(string label, string[] options, ConfigEntry<T> entry)
        where T : struct, Enum
    {
        if (entry == null)
        {
            return;
        }

        GUILayout.Label(label, StandardMenu.PanelTheme.Sub);
        int idx = Convert.ToInt32(entry.Value);
        int newIdx = StandardMenu.PanelWidgets.ChipRow(options, idx, 96f);
        if (newIdx >= 0 && newIdx != idx)
        {
            entry.Value = (T)Enum.ToObject(typeof(T), newIdx);
            entry.ConfigFile.Save();
        }
    }

    /// <summary>
    /// Edits a Color entry as a #RRGGBB text box next to a swatch of the current colour.
    /// </summary>
    private static void ColorRow(string label, ConfigEntry<Color> entry)
    {
        if (entry == null)
        {
            return;
        }

        GUILayout.BeginHorizontal();
        GUILayout.Label(label, StandardMenu.PanelTheme.Sub, GUILayout.Width(118f));

        Color cur = entry.Value;
        string hex = "#" + ColorUtility.ToHtmlStringRGB(cur);
        string typed = StandardMenu.PanelWidgets.TextBox(hex, 92f);
        // The comparison ignores case so the same hex in lowercase does not trigger a save, and
        // text that does not parse leaves the entry unchanged.
        if (!string.Equals(typed, hex, StringComparison.OrdinalIgnoreCase)
            && ColorUtility.TryParseHtmlString(typed, out Color parsed))
        {
            // ToHtmlStringRGB drops alpha, so the stored alpha is carried over; stored alpha 0.5
            // and typed #FF0000 give (1, 0, 0, 0.5).
            parsed.a = cur.a;
            entry.Value = parsed;
            entry.ConfigFile.Save();
        }

        DrawSwatch(cur);
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
    }

    /// <summary>
    /// Variant for colours stored as strings: the typed text itself is saved, but only once it
    /// parses as an HTML colour; a null entry value shows as empty.
    /// </summary>
    private static void ColorRow(string label, ConfigEntry<string> entry, Color fallback)
    {
        if (entry == null)
        {
            return;
        }

        GUILayout.BeginHorizontal();
        GUILayout.Label(label, StandardMenu.PanelTheme.Sub, GUILayout.Width(118f));

        string cur = entry.Value ?? string.Empty;
        string typed = StandardMenu.PanelWidgets.TextBox(cur, 92f);
        if (!string.Equals(typed, cur, StringComparison.OrdinalIgnoreCase)
            && ColorUtility.TryParseHtmlString(typed, out _))
        {
            entry.Value = typed;
            entry.ConfigFile.Save();
        }

        // The swatch is parsed from the entry after any write above, so it already reflects a
        // colour typed this frame.
        DrawSwatch(ColorUtility.TryParseHtmlString(entry.Value, out Color parsed) ? parsed : fallback);
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
    }

    /// <summary>
    /// Reserves a 24 by 18 area and fills it with the tinted white texture, then restores GUI.color
    /// so later controls are not tinted.
    /// </summary>
    private static void DrawSwatch(Color color)
    {
        Rect r = GUILayoutUtility.GetRect(24f, 18f, GUILayout.Width(24f));
        Color prev = GUI.color;
        GUI.color = color;
        GUI.DrawTexture(r, Texture2D.whiteTexture);
        GUI.color = prev;
    }
}
