/*
 * Edits a list of colors kept as strings through Read/Write delegates given by the caller, with
 * presets, reset to fallback, an optional contrast table and an HSV picker. Each write is followed
 * by PanelTheme.DeriveTokens so that the dependent theme values are recomputed. Between frames the
 * picker keeps its target by item Name and its H/S/V values, and Draw adds the picker card below
 * the list whenever a target is set.
 */
using UnityEngine;

namespace StandardMenu
{
    /// <summary>
    /// Read returns the current color string and Write stores one; Fallback is the value written by
    /// both reset actions.
    /// </summary>
    public class PanelColorItem
    {
        public string Name;
        public string NameEn;
        public string Note;
        public string NoteEn;
        public string Fallback;
        public System.Func<string> Read;
        public System.Action<string> Write;
    }

    /// <summary>
    /// Hex entries are applied by position to the picker's items.
    /// </summary>
    public class PanelColorPreset
    {
        public string Name;
        public string NameEn;
        public string[] Hex;
    }

    /// <summary>
    /// Recommend is the minimum ratio shown in the OK color; lower ratios use TxtBad.
    /// </summary>
    public class PanelContrastPair
    {
        public string Name;
        public string NameEn;
        public System.Func<Color> Fore;
        public System.Func<Color> Back;
        public float Recommend;
    }

    internal sealed class PanelColorPicker
    {
        private readonly PanelColorItem[] _items;
        private readonly PanelColorPreset[] _presets;
        private readonly PanelContrastPair[] _contrast;

        /// <summary>
        /// Name of the item being edited; if two items share a Name, the picker edits the first one
        /// found.
        /// </summary>
        private string _pickerTarget;
        private float _pickerH;
        private float _pickerS;
        private float _pickerV;
        private bool _showContrast;

        public PanelColorPicker(PanelColorItem[] items, PanelColorPreset[] presets = null, PanelContrastPair[] contrast = null)
        {
            // Null arrays become empty ones, so the loops in Draw simply skip them.
            _items = items ?? new PanelColorItem[0];
            _presets = presets ?? new PanelColorPreset[0];
            _contrast = contrast ?? new PanelContrastPair[0];
        }

        public void Draw()
        {
            if (_presets.Length > 0)
            {
                PanelWidgets.BeginCard(L.T("预置配色", "Presets"));
                foreach (PanelColorPreset preset in _presets)
                {
                    if (PanelWidgets.BtnWide(L.T(preset.Name, preset.NameEn), null, 23f))
                    {
                        ApplyPreset(preset);
                    }
                }
                PanelWidgets.EndCard();
            }

            PanelWidgets.BeginCard(L.T("操作", "Actions"));
            if (PanelWidgets.BtnWide(L.T("恢复默认配色", "Reset to defaults"), null, 23f))
            {
                foreach (PanelColorItem item in _items)
                {
                    item.Write(item.Fallback);
                }
                PanelTheme.DeriveTokens();
            }
            _showContrast = PanelWidgets.ToggleRow(_showContrast, L.T("显示对比度检查", "Show contrast check"), null);
            PanelWidgets.EndCard();

            if (_showContrast && _contrast.Length > 0)
            {
                PanelWidgets.BeginCard(L.T("对比度检查（WCAG AA）", "Contrast check (WCAG AA)"));
                foreach (PanelContrastPair pair in _contrast)
                {
                    // Computed on every frame from the delegates, so the table follows live edits;
                    // a ratio of 4.2 against a Recommend of 4.5 shows in TxtBad.
                    float ratio = PanelTheme.Contrast(pair.Fore(), pair.Back());
                    Color col = ratio >= pair.Recommend ? PanelTheme.TxtOk : PanelTheme.TxtBad;
                    PanelWidgets.KVColored(L.T(pair.Name, pair.NameEn), ratio.ToString("0.00") + " : 1 (" + "≥ " + pair.Recommend + ")", col, 140f);
                }
                PanelWidgets.EndCard();
            }

            PanelWidgets.BeginCard(L.T("自定义配色", "Custom colors"));
            foreach (PanelColorItem item in _items)
            {
                DrawColorRow(item);
            }
            PanelWidgets.EndCard();

            if (!string.IsNullOrEmpty(_pickerTarget))
            {
                DrawHsvPicker();
            }
        }

        /// <summary>
        /// A string that does not parse still shows as text, with a TxtBad swatch and no border.
        /// </summary>
        private void DrawColorRow(PanelColorItem item)
        {
            string hex = item.Read();
            Color parsed;
            bool valid = PanelTheme.TryParse(hex, out parsed);

            PanelWidgets.BeginCard(null);
            GUILayout.BeginHorizontal();
            GUILayout.Label(L.T(item.Name, item.NameEn), PanelTheme.Sub, GUILayout.Width(120f));
            GUILayout.Label(hex, PanelTheme.Value, GUILayout.Width(80f));

            Rect swatch = GUILayoutUtility.GetRect(24f, 18f, GUILayout.Width(24f));
            if (valid)
            {
                PanelTheme.FillRect(swatch, parsed);
                GUI.Box(swatch, GUIContent.none, PanelTheme.Border);
            }
            else
            {
                PanelTheme.FillRect(swatch, PanelTheme.TxtBad);
            }

            if (GUILayout.Button(L.T("编辑", "Edit"), PanelTheme.Mini, GUILayout.Width(46f), GUILayout.Height(18f)))
            {
                OpenPicker(item, hex);
            }
            if (GUILayout.Button(L.T("重置", "Reset"), PanelTheme.Mini, GUILayout.Width(46f), GUILayout.Height(18f)))
            {
                item.Write(item.Fallback);
                PanelTheme.DeriveTokens();
            }
            GUILayout.EndHorizontal();

            if (!string.IsNullOrEmpty(item.Note))
            {
                PanelWidgets.Hint(L.T(item.Note, item.NoteEn));
            }
            PanelWidgets.EndCard();
        }

        /// <summary>
        /// The sliders start from the current color; a string that cannot be parsed starts them at
        /// black (0, 0, 0). Keyboard focus is cleared.
        /// </summary>
        private void OpenPicker(PanelColorItem item, string currentHex)
        {
            _pickerTarget = item.Name;
            Color c;
            if (PanelTheme.TryParse(currentHex, out c))
            {
                Color.RGBToHSV(c, out _pickerH, out _pickerS, out _pickerV);
            }
            else
            {
                _pickerH = _pickerS = _pickerV = 0f;
            }
            GUIUtility.keyboardControl = 0;
        }

        private void DrawHsvPicker()
        {
            // If the target is no longer in the list, the picker closes instead of drawing.
            PanelColorItem target = System.Array.Find(_items, i => i.Name == _pickerTarget);
            if (target == null)
            {
                _pickerTarget = null;
                return;
            }

            PanelWidgets.BeginCard(L.T("拾色器", "Color Picker"));
            PanelWidgets.Hint(L.T("拖动滑条调整色相、饱和度、明度；点击空白处关闭。", "Drag sliders to adjust H/S/V; click outside to close."));

            _pickerH = PanelWidgets.SliderRow(L.T("色相", "Hue"), _pickerH, 0f, 1f, "0.00", 80f, 50f);
            _pickerS = PanelWidgets.SliderRow(L.T("饱和度", "Saturation"), _pickerS, 0f, 1f, "0.00", 80f, 50f);
            _pickerV = PanelWidgets.SliderRow(L.T("明度", "Value"), _pickerV, 0f, 1f, "0.00", 80f, 50f);

            // The preview is recomputed on every frame, and Apply writes its hex form, not the
            // original string.
            Color preview = Color.HSVToRGB(_pickerH, _pickerS, _pickerV);
            Rect swatch = GUILayoutUtility.GetRect(60f, 40f, GUILayout.ExpandWidth(true));
            PanelTheme.FillRect(swatch, preview);
            GUI.Box(swatch, GUIContent.none, PanelTheme.Border);
            GUILayout.Label(PanelTheme.ToHex(preview), PanelTheme.Value);

            GUILayout.BeginHorizontal();
            if (PanelWidgets.BtnWide(L.T("确定", "Apply"), PanelTheme.ButtonPrimary, 23f))
            {
                target.Write(PanelTheme.ToHex(preview));
                PanelTheme.DeriveTokens();
                _pickerTarget = null;
            }
            if (PanelWidgets.BtnWide(L.T("取消", "Cancel"), null, 23f))
            {
                _pickerTarget = null;
            }
            GUILayout.EndHorizontal();

            PanelWidgets.EndCard();
        }

        private void ApplyPreset(PanelColorPreset preset)
        {
            // Pairs items and hex entries up to the shorter list: with 5 items and 3 entries only
            // the first three are written. A null Hex writes nothing, but the tokens are still
            // derived.
            int count = System.Math.Min(_items.Length, preset.Hex?.Length ?? 0);
            for (int i = 0; i < count; i++)
            {
                _items[i].Write(preset.Hex[i]);
            }
            PanelTheme.DeriveTokens();
        }
    }
}
