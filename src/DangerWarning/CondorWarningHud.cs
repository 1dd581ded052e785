/*
 * Shows the condor-dive warning as one rich-text line drawn with IMGUI. Init creates a single
 * persistent host object carrying CondorWarningHudBehaviour, and ignores later calls. On each
 * Repaint while CondorWarningState is active, the behaviour matches its GUIStyle to the screen
 * height and text scale, builds the coloured label-plus-target string, measures it, and draws it
 * centred on the configured point with an optional dark band behind. Each step caches its result
 * and rebuilds only when its inputs change; Measure reads the style's font size, so EnsureStyle
 * must run before it.
 */
using UnityEngine;

namespace DangerWarning;

internal static class CondorWarningHud
{
    private static GameObject _host;

    public static void Init()
    {
        if (_host != null)
        {
            return;
        }

        _host = new GameObject("DangerWarningCondorHud");
        // Survives scene loads so the warning can still be drawn after a level change.
        Object.DontDestroyOnLoad(_host);
        _host.AddComponent<CondorWarningHudBehaviour>();
    }
}

/// <summary>
/// Draws one tinted line at a configurable position. Entirely OnGUI, so it survives any
/// layout/prefab change in the game and needs no scene asset.
/// </summary>
internal sealed class CondorWarningHudBehaviour : MonoBehaviour
{
    private UnityEngine.Font _font;
    private GUIStyle _style;
    /// <summary>
    /// Screen height the current font size was computed for; a resize forces a rebuild.
    /// </summary>
    private int _styleScreenHeight;

    // Cached style, text and size; rebuilt only when their inputs change.
    private int _builtVersion = -1;
    private float _styleScale = -1f;
    /// <summary>
    /// Font size of the cached measurement, so a new size re-measures even when the text is
    /// unchanged.
    /// </summary>
    private float _measuredFontSize = -1f;
    private Color _builtLabel;
    private Color _builtName;
    private string _builtTarget;
    private string _builtText;
    private string _measuredText;
    private Vector2 _measuredSize;
    /// <summary>
    /// Reused for every call: Measure puts the text in it, and GUI.Label draws that same content.
    /// </summary>
    private readonly GUIContent _content = new GUIContent();

    private void Awake()
    {
        _font = ResolveFont();
    }

    private void OnGUI()
    {
        Event current = Event.current;
        // Only Repaint draws; layout and input events would repeat the work without rendering
        // anything.
        if (current == null || current.type != EventType.Repaint || !CondorWarningState.Active)
        {
            return;
        }

        string target = CondorWarningState.Target;
        if (string.IsNullOrEmpty(target))
        {
            return;
        }

        EnsureStyle();

        string text = BuildText(target);

        Vector2 size = Measure(text);

        float centerX = Screen.width * CondorWarningConfig.PosX.Value;
        float centerY = Screen.height * CondorWarningConfig.PosY.Value;

        // Top-left corner of a box centred on the configured point, clamped to stay on screen:
        // e.g. width 1920, PosX 1 and text 300 wide give x 1770, clamped to 1620.
        float rectX = Mathf.Clamp(centerX - size.x * 0.5f, 0f, Mathf.Max(0f, Screen.width - size.x));
        float rectY = Mathf.Clamp(centerY - size.y * 0.5f, 0f, Mathf.Max(0f, Screen.height - size.y));

        Rect rect = new Rect(rectX, rectY, size.x, size.y);

        // Shadow-ish dark band behind, for readability over bright map geometry.
        if (CondorWarningConfig.Background != null && CondorWarningConfig.Background.Value)
        {
            // The band reaches 60% of the text height past each side and 15% above and below: e.g.
            // text 45 high adds 27 px left and right and about 7 px top and bottom.
            float extraH = size.y * 0.6f;
            float extraV = size.y * 0.15f;
            GUI.DrawTexture(
                new Rect(rect.x - extraH, rect.y - extraV, rect.width + extraH * 2f, rect.height + extraV * 2f),
                Texture2D.whiteTexture,
                ScaleMode.StretchToFill,
                true,
                0f,
                new Color(0f, 0f, 0f, 0.55f),
                0f,
                0f);
        }

        GUI.Label(rect, _content, _style);
    }

    private Vector2 Measure(string text)
    {
        if (_measuredText != text || _measuredFontSize != _style.fontSize)
        {
            _measuredText = text;
            _measuredFontSize = _style.fontSize;
            _content.text = text;
            _measuredSize = _style.CalcSize(_content);
        }

        return _measuredSize;
    }

    private string BuildText(string target)
    {
        Color labelColor = CondorWarningConfig.LabelColor.Value;
        Color nameColor = CondorWarningConfig.NameColor.Value;

        // Rebuild when the version, target or either colour changes; a new Set with the same
        // target still bumps Version and forces a rebuild.
        if (_builtVersion == CondorWarningState.Version
            && _builtTarget == target
            && _builtLabel == labelColor
            && _builtName == nameColor
            && _builtText != null)
        {
            return _builtText;
        }

        _builtVersion = CondorWarningState.Version;
        _builtTarget = target;
        _builtLabel = labelColor;
        _builtName = nameColor;
        // The fixed label and the target each get their own colour tag, which needs richText
        // enabled on the style.
        _builtText = "<color=#" + ColorUtility.ToHtmlStringRGB(labelColor) + ">秃鹫锁定</color>"
                     + "<color=#" + ColorUtility.ToHtmlStringRGB(nameColor) + ">" + target + "</color>";
        return _builtText;
    }

    private void EnsureStyle()
    {
        float scale = CondorWarningConfig.TextScale.Value;

        if (_style != null && _styleScreenHeight == Screen.height && _styleScale == scale)
        {
            return;
        }

        _styleScreenHeight = Screen.height;
        _styleScale = scale;

        // e.g. a 1080-pixel-high screen at scale 0.5 gives RoundToInt(22.68) = 23; tiny results
        // are raised to 8.
        int size = Mathf.Max(8, Mathf.RoundToInt(Screen.height * 0.042f * scale));

        if (_style == null)
        {
            // Copied once from the active skin's label style; GUI.skin is only usable inside
            // OnGUI, which is where this runs.
            _style = new GUIStyle(GUI.skin.label);
        }

        _style.alignment = TextAnchor.MiddleCenter;
        _style.wordWrap = false;
        _style.richText = true;
        _style.clipping = TextClipping.Clip;
        _style.fontStyle = FontStyle.Bold;

        // Without a resolved OS font the skin's default font stays.
        if (_font != null)
        {
            _style.font = _font;
        }

        _style.fontSize = size;
    }

    private static UnityEngine.Font ResolveFont()
    {
        // Plain OnGUI's default font may lack CJK glyphs, so "秃鹫锁定" + a Chinese
        // nickname would draw as tofu boxes.
        string[] candidates =
        {
            "Microsoft YaHei UI", "Microsoft YaHei", "SimHei", "SimSun",
            "Noto Sans CJK SC", "PingFang SC", "Arial Unicode MS"
        };

        // Candidates are tried in order, and only when the OS lists them as installed; the first
        // that loads is used as a dynamic font, and null means none matched.
        string[] installed = UnityEngine.Font.GetOSInstalledFontNames();
        if (installed == null)
        {
            return null;
        }

        for (int i = 0; i < candidates.Length; i++)
        {
            if (System.Array.IndexOf(installed, candidates[i]) >= 0)
            {
                UnityEngine.Font font = UnityEngine.Font.CreateDynamicFontFromOSFont(candidates[i], 24);
                if (font != null)
                {
                    return font;
                }
            }
        }

        return null;
    }
}
