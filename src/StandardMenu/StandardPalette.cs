/*
 * Holds the panel's colour slots, two built-in presets and a set of contrast pairs, and pushes the
 * configured colours into PanelTheme. Initialize must run first: it builds the 15 slot items from
 * a ModConfigBase, each reading and writing one string config entry and using its default when
 * that entry is null. Sync then reads each slot's hex text in a fixed index order, writes it into
 * the matching PanelTheme field with a per-field alpha, and calls PanelTheme.DeriveTokens only
 * when at least one field changed. Before Initialize the accessors return empty arrays and Sync
 * changes nothing.
 */
using System;
using BepInEx.Configuration;
using UnityEngine;

namespace StandardMenu
{
	/// <summary>
	/// 配色方案。
	///
	/// 把 15 个颜色槽位摆在一起（窗口背景、标题栏、导航、卡片、描边、按钮、输入框、
	/// 强调色、文字、状态色、小窗描边），其余样式由 PanelTheme.DeriveTokens 推导；
	/// 自带高对比度与柔和暗色两套预设，并列出几组文字/背景的对比度供检查。
	///
	/// 颜色来自本 mod 的 ConfigEntry&lt;string&gt;（十六进制文本），配置项缺失时读默认值。
	/// Sync() 把这些颜色写进 PanelTheme 的全局色值，有变化时重新推导派生样式。
	/// </summary>
	internal static class StandardPalette
	{
		/// <summary>
		/// Array position is the index Sync uses: 0 is the window background, 7 the accent, 14 the
		/// window border.
		/// </summary>
		private static PanelColorItem[] _items;
		private static PanelColorPreset[] _presets;
		private static PanelContrastPair[] _contrast;
		/// <summary>
		/// True once Initialize has run; presets and contrast pairs are built in the same call.
		/// </summary>
		public static bool Initialized => _items != null;

		// ===================================================================
		// 初始化
		// ===================================================================

		public static void Initialize(ModConfigBase config)
		{
		_items = new[]
		{
			Item("窗口背景色",  "Window background", config.ColorWindowBg, config.DefWindowBg, "控制面板窗口的底色。", "Background of the panel window."),
			Item("标题栏背景色","Title bar",         config.ColorTitleBar, config.DefTitleBar, "面板顶部标题栏的底色。", "Background of the title bar."),
			Item("导航栏背景色","Nav bar",           config.ColorNavBg,    config.DefNavBg,    "左侧页签栏的底色。", "Background of the tab column."),
			Item("卡片背景色",  "Card",              config.ColorCardBg,   config.DefCardBg,   "内容卡片的底色，正文与小字都显示在它上面。", "Background of the content cards."),
			Item("卡片描边色",  "Card edge",         config.ColorCardEdge, config.DefCardEdge, "卡片描边与分隔线。", "Card outlines and dividers."),
			Item("按钮背景色",  "Button",            config.ColorButtonBg, config.DefButtonBg, "普通按钮底色，悬停与按下时会自动变亮。", "Normal button colour; hover/press are derived."),
			Item("输入框背景色","Field",             config.ColorFieldBg,  config.DefFieldBg,  "输入框与滑条轨道的底色。", "Text fields and slider tracks."),
			Item("强调色",      "Accent",            config.ColorAccent,   config.DefAccent,   "关键功能色：数值、选中项、页签高亮、滑条滑块与主按钮都用它。", "Key colour: values, selection, active tab, sliders and primary buttons."),
			Item("主文字色",    "Main text",         config.ColorTextMain, config.DefTextMain, "标题、卡片标题、按钮上的文字。", "Titles, card headings and button captions."),
			Item("正文文字色",  "Body text",         config.ColorTextSub,  config.DefTextSub,  "说明文字与表单标签。", "Descriptions and form labels."),
			Item("小字文字色",  "Hint text",         config.ColorTextHint, config.DefTextHint, "脚注、提示、尺寸数值等小号文字。嫌看不清就把它调亮。", "Footnotes, tips and small values. Brighten it if it is hard to read."),
			Item("正常状态色",  "OK",                config.ColorOk,       config.DefOk,       "「显示中」「已开启」等正常状态。", "Normal states such as showing / on."),
			Item("警告状态色",  "Warning",           config.ColorWarn,     config.DefWarn,     "「未在局内」等需要注意的状态。", "States that need attention."),
			Item("错误状态色",  "Error",             config.ColorBad,      config.DefBad,      "异常与危险操作的文字。", "Errors and destructive actions."),
			Item("小窗描边色",  "Window border",     config.ColorVideoBorder, config.DefVideoBorder, "屏幕上小窗四周的描边，同时也是小窗标签的底色。", "Outline around each window, also the label background."),
		};

		// Each Hex array holds 15 colours in the same order as _items, so entry i belongs to slot
		// i.
		_presets = new[]
		{
			new PanelColorPreset
			{
				Name = "高对比",
				NameEn = "High contrast",
				Hex = new[] { "#000000", "#14161B", "#0E1013", "#0B0B0D", "#7A828F", "#1C1F26", "#000000", "#FFD24A", "#FFFFFF", "#F0F3F8", "#D6DCE7", "#7FE8A8", "#FFB86B", "#FF8A8A", "#000000" },
			},
			new PanelColorPreset
			{
				Name = "柔和暗色",
				NameEn = "Soft dark",
				Hex = new[] { "#101218", "#191E29", "#141821", "#181C26", "#333A48", "#222836", "#0C0E13", "#E8B95A", "#DDE2EA", "#B0B8C6", "#8E97A6", "#7CC79B", "#DFA063", "#D98282", "#0A0C11" },
			},
		};

		// Colours are fetched through delegates when evaluated, so each pair reflects the theme
		// after the latest Sync rather than at Initialize. Recommend is the target ratio: 7 for
		// hint and main text, 4.5 for body and accent.
		_contrast = new[]
		{
			Pair("小字 / 卡片", "Hint / card", () => PanelTheme.TxtWeak,   () => PanelTheme.ColCard, 7f),
			Pair("正文 / 卡片", "Body / card", () => PanelTheme.TxtSub,    () => PanelTheme.ColCard, 4.5f),
			Pair("主文字 / 卡片", "Main / card", () => PanelTheme.TxtMain, () => PanelTheme.ColCard, 7f),
			Pair("小字 / 窗口", "Hint / window", () => PanelTheme.TxtWeak, () => PanelTheme.ColWindow, 7f),
			Pair("强调色 / 卡片", "Accent / card", () => PanelTheme.TxtAccent, () => PanelTheme.ColCard, 4.5f),
		};
		}

		// ===================================================================
		// 供页面绘制
		// ===================================================================

		public static PanelColorItem[] Items() => _items ?? new PanelColorItem[0];
		/// <summary>
		/// These return empty arrays rather than null before Initialize, so page code can loop
		/// without a check.
		/// </summary>
		public static PanelColorPreset[] Presets() => _presets ?? new PanelColorPreset[0];
		public static PanelContrastPair[] Contrast() => _contrast ?? new PanelContrastPair[0];

		/// <summary>
		/// 把配置中的颜色同步到 PanelTheme。有任何颜色变化时重新推导派生样式并返回 true。
		/// </summary>
		public static bool Sync()
		{
			var changed = false;
			// Before Initialize there are no slots to read, so no field changes and no derive
			// runs.
			if (_items == null) return false;

			// Alpha comes from here, not from the hex: window 0.97, nav 0.9 and cards 0.92 stay
			// slightly see-through, every other field is opaque. The |= operator does not
			// short-circuit, so every Set still runs after a change has been found.
			changed |= Set(ref PanelTheme.ColWindow,    0, 0.97f);
			changed |= Set(ref PanelTheme.ColTitleBar,  1, 1f);
			changed |= Set(ref PanelTheme.ColNavBg,     2, 0.9f);
			changed |= Set(ref PanelTheme.ColCard,      3, 0.92f);
			changed |= Set(ref PanelTheme.ColCardEdge,  4, 1f);
			changed |= Set(ref PanelTheme.ColBtn,       5, 1f);
			changed |= Set(ref PanelTheme.ColField,     6, 1f);
			changed |= Set(ref PanelTheme.ColPrimary,   7, 1f);
			changed |= Set(ref PanelTheme.TxtMain,      8, 1f);
			changed |= Set(ref PanelTheme.TxtSub,       9, 1f);
			changed |= Set(ref PanelTheme.TxtWeak,      10, 1f);
			// Slot 7 feeds both ColPrimary and TxtAccent, so one accent setting drives the primary
			// colour and the accent text together.
			changed |= Set(ref PanelTheme.TxtAccent,    7, 1f);
			changed |= Set(ref PanelTheme.TxtOk,        11, 1f);
			changed |= Set(ref PanelTheme.TxtWarn,      12, 1f);
			changed |= Set(ref PanelTheme.TxtBad,       13, 1f);
			changed |= Set(ref PanelTheme.ColVideoBorder, 14, 1f);
			// Derived styles are rebuilt only after a real change in at least one field.
			if (!changed) return false;

			PanelTheme.DeriveTokens();
			return true;
		}

		// ===================================================================
		// 内部实现
		// ===================================================================

		private static bool Set(ref Color field, int index, float alpha)
		{
			// An index past the slot list leaves the field at its old colour and counts as
			// unchanged.
			if (index < 0 || index >= _items.Length) return false;
			// Read yields the config text, or the slot's default when the entry was null;
			// SetColor's result becomes Sync's change flag.
			var hex = _items[index].Read();
			return PanelTheme.SetColor(ref field, hex, alpha);
		}

		private static PanelColorItem Item(string name, string nameEn, ConfigEntry<string> entry, string fallback,
			string note, string noteEn)
		{
			// Read and Write capture entry, so a slot bound to a null entry still shows its
			// default and quietly ignores writes.
			return new PanelColorItem
			{
				Name = name,
				NameEn = nameEn,
				Note = note,
				NoteEn = noteEn,
				Fallback = fallback,
				Read = () => entry != null ? entry.Value : fallback,
				Write = hex => { if (entry != null) entry.Value = hex; },
			};
		}

		/// <summary>
		/// Only wraps a foreground/background pair with its recommended ratio; nothing is computed
		/// here.
		/// </summary>
		private static PanelContrastPair Pair(string name, string nameEn, Func<Color> fore, Func<Color> back, float recommend)
		{
			return new PanelContrastPair
			{
				Name = name,
				NameEn = nameEn,
				Fore = fore,
				Back = back,
				Recommend = recommend,
			};
		}
	}
}
