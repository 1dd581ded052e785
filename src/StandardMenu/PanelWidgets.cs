/*
 * Draws the panel's building blocks with Unity's immediate-mode GUILayout, taking every style from
 * PanelTheme. Each call places its controls in the current layout as it runs, so call order is
 * visual order, and BeginCard/EndCard plus the horizontal groups inside each row must stay
 * balanced within one GUI pass. Input widgets take the current value and return the new one, and
 * callers store the result themselves. Numbers are shown through Fmt so the decimal separator does
 * not follow the system locale.
 */
using System.Globalization;
using UnityEngine;

namespace StandardMenu
{
	/// <summary>
	/// 面板控件工厂 —— 页面代码全部通过这里摆控件。
	/// 标准系面板几乎所有页面都是「卡片 + 键值行 + 按钮 + 开关 + 滑条 + 步进 + 色块 + 输入框」，
	/// 集中到这里后，每个 mod 只需写数据与回调。样式统一取自 PanelTheme。
	/// </summary>
	internal static class PanelWidgets
	{
		// ===================================================================
		// 卡片与排版
		// ===================================================================

		/// <summary>开一张卡片：背景底 + 可选标题 + 分隔线，之后调用方自己写内容直到 EndCard。</summary>
		public static void BeginCard(string title = null)
		{
			// Opens a vertical group that only EndCard closes; every BeginCard needs exactly one
			// EndCard in the same pass or the layout groups fall out of balance.
			GUILayout.BeginVertical(PanelTheme.Card);
			if (!string.IsNullOrEmpty(title))
			{
				GUILayout.Label(title, PanelTheme.CardTitle);
				// The divider is drawn only under a title; untitled cards start straight with
				// their content.
				Divider();
			}
		}

		public static void EndCard() => GUILayout.EndVertical();

		/// <summary>一根细分隔线 + 一点留白。</summary>
		public static void Divider()
		{
			// Reserves a one-pixel-high strip across the full width, which the Divider style then
			// paints as the line.
			var rect = GUILayoutUtility.GetRect(1f, 1f, GUILayout.ExpandWidth(true));
			GUI.Box(rect, GUIContent.none, PanelTheme.Divider);
			GUILayout.Space(4f);
		}

		/// <summary>普通说明文字（可换行）。</summary>
		public static void Info(string text) => GUILayout.Label(text, PanelTheme.Sub);

		/// <summary>小号提示文字。</summary>
		public static void Hint(string text) => GUILayout.Label(text, PanelTheme.Hint);

		/// <summary>列标题 / 固定宽度的小字标签，配合 KV 与表格用。</summary>
		public static void Caption(string text, float width)
		{
			GUILayout.Label(text, PanelTheme.Sub, GUILayout.Width(width));
		}

		// ===================================================================
		// 键值行、按钮
		// ===================================================================

		/// <summary>「名称 ：值」一行。标签与值都可换行。</summary>
		public static void KV(string label, string value, float labelWidth = 96f)
		{
			GUILayout.BeginHorizontal();
			GUILayout.Label(label, PanelTheme.Sub, GUILayout.Width(labelWidth));
			GUILayout.Label(value, PanelTheme.Value);
			GUILayout.EndHorizontal();
		}

		/// <summary>带着色值的 KV，用于颜色预览等场景。</summary>
		public static void KVColored(string label, string value, Color color, float labelWidth = 96f)
		{
			GUILayout.BeginHorizontal();
			GUILayout.Label(label, PanelTheme.Sub, GUILayout.Width(labelWidth));
			// 不改共享 GUIStyle，复制一份再着色。
			var tinted = new GUIStyle(PanelTheme.Value);
			tinted.normal.textColor = color;
			GUILayout.Label(value, tinted);
			GUILayout.EndHorizontal();
		}

		/// <summary>固定宽度的普通按钮。</summary>
		public static bool Btn(string label, float width, GUIStyle style = null, float height = 21f)
		{
			// A null style falls back to the theme button; the result is true only for the event
			// in which the button is clicked.
			return GUILayout.Button(label, style ?? PanelTheme.Button, GUILayout.Width(width), GUILayout.Height(height));
		}

		/// <summary>填满横向的按钮。</summary>
		public static bool BtnWide(string label, GUIStyle style = null, float height = 23f)
		{
			return GUILayout.Button(label, style ?? PanelTheme.Button, GUILayout.ExpandWidth(true), GUILayout.Height(height));
		}

		// ===================================================================
		// 输入
		// ===================================================================

		/// <summary>单行输入框。</summary>
		public static string TextBox(string value, float width)
		{
			// Null is drawn as empty text, so callers may pass an unset string; the typed text
			// comes back and must be stored by the caller.
			return GUILayout.TextField(value ?? string.Empty, PanelTheme.Field, GUILayout.Width(width), GUILayout.Height(20f));
		}

		/// <summary>开关行：复选框 + 标签，可选下方提示文字。</summary>
		public static bool ToggleRow(bool value, string label, string hint = null)
		{
			// The two leading spaces keep the label clear of the checkbox; the optional hint is
			// drawn as its own line below and does not affect the result.
			var result = GUILayout.Toggle(value, "  " + label, PanelTheme.Toggle);
			if (!string.IsNullOrEmpty(hint)) Hint(hint);
			return result;
		}

		/// <summary>带数值显示的滑条行：「标签 ──滑条── 数值」。</summary>
		public static float SliderRow(string label, float value, float min, float max, string format = "0.##", float labelWidth = 118f, float valueWidth = 56f)
		{
			GUILayout.BeginHorizontal();
			GUILayout.Label(label, PanelTheme.Sub, GUILayout.Width(labelWidth));
			// The returned value is not rounded; only the label is formatted, e.g. 0.456 with
			// format 0.## shows 0.46 but 0.456 is returned.
			var result = GUILayout.HorizontalSlider(value, min, max, PanelTheme.SliderTrack, PanelTheme.SliderThumb, GUILayout.Height(18f));
			GUILayout.Label(Fmt(result, format), PanelTheme.Value, GUILayout.Width(valueWidth));
			GUILayout.EndHorizontal();
			return result;
		}

		/// <summary>-  数值  + 步进行。结果取整并裁剪到 [min,max]。</summary>
		public static float NumberRow(string label, float value, float step, float min, float max, string format = "0",
			float labelWidth = 118f, float valueWidth = 60f)
		{
			GUILayout.BeginHorizontal();
			GUILayout.Label(label, PanelTheme.Sub, GUILayout.Width(labelWidth));
			if (GUILayout.Button("－", PanelTheme.Mini, GUILayout.Width(26f), GUILayout.Height(18f)))
				value = Mathf.Clamp(Mathf.Round(value - step), min, max);
			GUILayout.Label(Fmt(value, format), PanelTheme.Value, GUILayout.Width(valueWidth));
			if (GUILayout.Button("＋", PanelTheme.Mini, GUILayout.Width(26f), GUILayout.Height(18f)))
				value = Mathf.Clamp(Mathf.Round(value + step), min, max);
			// Pushes the controls to the left so the row does not stretch the buttons.
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			return value;
		}

		/// <summary>一排单选「芯片」按钮。返回被点中的索引，未点中时返回 -1；由调用方决定是否据此改 selected。</summary>
		public static int ChipRow(string[] labels, int selected, float width = 62f)
		{
			// -1 means no chip was pressed this event.
			int pressed = -1;
			GUILayout.BeginHorizontal();
			for (int i = 0; i < labels.Length; i++)
			{
				bool selectedNow = selected == i;
				var style = selectedNow ? PanelTheme.ChipOn : PanelTheme.Chip;
				// The highlight follows selected, not the click, so it moves only after the caller
				// writes the returned index back; a selected outside the label range highlights no
				// chip.
				if (GUILayout.Button(labels[i], style, GUILayout.Width(width), GUILayout.Height(20f))) pressed = i;
			}
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			return pressed;
		}

		/// <summary>数值格式化，固定用不变文化（小数点不受系统区域影响）。</summary>
		public static string Fmt(float value, string format)
		{
			// For example 1.5 with format 0.## always gives 1.5, even where the system locale uses
			// a decimal comma.
			return value.ToString(format, CultureInfo.InvariantCulture);
		}
	}
}
