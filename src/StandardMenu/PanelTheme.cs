/*
 * Keeps the panel's colour tokens and GUIStyles as shared static state for the whole menu. The
 * first EnsureBuilt call, made inside OnGUI, copies each style from GUI.skin with its own size,
 * weight and alignment and the first installed CJK font, then paints every style from the current
 * tokens. Every call, the first included, then runs PaletteSync, which the host sets. Painting
 * gives the listed states of a style one text colour and a generated 1×1 or 3×3 texture, and
 * buttons get hover and pressed textures lightened from their base colour. The colour helpers
 * parse and print hex, fill rectangles and measure WCAG contrast.
 */
using System;
using UnityEngine;

namespace StandardMenu
{
	/// <summary>
	/// 面板主题 —— 配色令牌与全部 GUIStyle。
	///
	/// 颜色令牌由 StandardPalette.Sync 从配置写入，DeriveTokens 把令牌套到样式上。
	/// GUI.skin 只能在 OnGUI 里读取，所以样式在第一次 EnsureBuilt 时才构建。
	/// </summary>
	internal static class PanelTheme
	{
		// ===================================================================
		// 颜色令牌：初值是 ModConfigBase 的 Def* 默认色，alpha 与 StandardPalette.Sync 一致
		// ===================================================================

		public static Color ColWindow = Hex("#15171C", 0.97f);
		public static Color ColTitleBar = Hex("#21252E", 1f);
		public static Color ColNavBg = Hex("#1A1D24", 0.9f);
		public static Color ColCard = Hex("#1E222A", 0.92f);
		public static Color ColCardEdge = Hex("#39404E", 1f);
		public static Color ColBtn = Hex("#272C36", 1f);
		public static Color ColField = Hex("#101318", 1f);
		/// <summary>
		/// ButtonPrimary and ChipOn draw ColWindow text on this colour and SliderThumb uses it as
		/// its base, so changing it or ColWindow changes the contrast of those pairs.
		/// </summary>
		public static Color ColPrimary = Hex("#FFC94D", 1f);
		public static Color ColVideoBorder = Hex("#0A0D12", 1f);
		public static Color TxtMain = Hex("#E8EAEF", 1f);
		public static Color TxtSub = Hex("#C3CAD6", 1f);
		public static Color TxtWeak = Hex("#A6AFBE", 1f);
		public static Color TxtAccent = Hex("#FFC94D", 1f);
		public static Color TxtOk = Hex("#74D69A", 1f);
		public static Color TxtWarn = Hex("#F2A65A", 1f);
		public static Color TxtBad = Hex("#EB6B6B", 1f);

		/// <summary>每次 EnsureBuilt 都会调用，把配置里的配色同步到令牌；由宿主设置。</summary>
		public static Func<bool> PaletteSync;

		// ===================================================================
		// 样式
		// ===================================================================

		public static GUIStyle Window;
		public static GUIStyle TitleBar;
		public static GUIStyle TitleText;
		public static GUIStyle TitleNote;
		public static GUIStyle NavBg;
		public static GUIStyle NavItem;
		public static GUIStyle NavItemOn;
		public static GUIStyle Scroll;
		public static GUIStyle Card;
		public static GUIStyle CardTitle;
		public static GUIStyle Divider;
		public static GUIStyle Border;
		public static GUIStyle Sub;
		public static GUIStyle Hint;
		public static GUIStyle Value;
		public static GUIStyle Button;
		public static GUIStyle ButtonPrimary;
		public static GUIStyle Mini;
		public static GUIStyle Chip;
		public static GUIStyle ChipOn;
		public static GUIStyle Field;
		public static GUIStyle Toggle;
		public static GUIStyle SliderTrack;
		public static GUIStyle SliderThumb;

		// 普通 IMGUI 字体可能缺中文字形，依次尝试这些系统字体。
		private static readonly string[] CjkFonts =
		{
			"Microsoft YaHei UI", "Microsoft YaHei", "SimHei", "SimSun",
			"Noto Sans CJK SC", "PingFang SC", "Arial Unicode MS"
		};

		/// <summary>
		/// Set once and never cleared: styles are built from the skin seen on the first call only,
		/// and DeriveTokens does nothing until it is true.
		/// </summary>
		private static bool _built;
		/// <summary>
		/// Null when no listed font is installed or none could be created; Make then leaves the
		/// skin's own font in place.
		/// </summary>
		private static Font _font;
		/// <summary>
		/// Set only together with a created font, so FontName falls back to the skin-default label
		/// whenever _font is null.
		/// </summary>
		private static string _fontName;

		/// <summary>样式所用字体的名称；没有可用的中文字体时沿用皮肤自带字体。</summary>
		public static string FontName => _fontName ?? L.T("皮肤默认字体", "Skin default font");

		/// <summary>
		/// 在 OnGUI 里每次绘制前调用：第一次从 GUI.skin 构建样式并选字体，之后每次都跑 PaletteSync，
		/// 「配色」页或配置文件里改的颜色下一帧就生效。
		/// </summary>
		public static void EnsureBuilt()
		{
			if (!_built)
			{
				// Set before Build and DeriveTokens because DeriveTokens returns at once while the
				// flag is false; it also means a Build that throws is not retried on the next
				// call.
				_built = true;
				Build(GUI.skin);
				DeriveTokens();
			}

			// Runs after the initial paint on the first call and on every call after; the bool it
			// returns is discarded here, and a null delegate simply skips syncing.
			PaletteSync?.Invoke();
		}

		private static void Build(GUISkin skin)
		{
			// The font has to be resolved first, since every Make call reads _font.
			_font = ResolveFont();
			Window = Make(skin.window, 13);
			TitleBar = Make(skin.box, 13);
			TitleText = Make(skin.label, 15, FontStyle.Bold);
			TitleNote = Make(skin.label, 12);
			NavBg = Make(skin.box, 13);
			NavItem = Make(skin.button, 13);
			NavItemOn = Make(skin.button, 13, FontStyle.Bold);
			Scroll = Make(skin.label, 13);
			Card = Make(skin.box, 13);
			// The one-pixel border matches the edge of the 3×3 Framed texture that DeriveTokens
			// puts on Card and Border, so the edge stays one pixel wide and only the centre
			// stretches.
			Card.padding = new RectOffset(10, 10, 8, 8);
			Card.border = new RectOffset(1, 1, 1, 1);
			CardTitle = Make(skin.label, 14, FontStyle.Bold);
			Divider = Make(skin.box, 13);
			Border = Make(skin.box, 13);
			Border.border = new RectOffset(1, 1, 1, 1);
			Sub = Make(skin.label, 13);
			Sub.wordWrap = true;
			Hint = Make(skin.label, 12);
			Hint.wordWrap = true;
			Value = Make(skin.label, 13, FontStyle.Bold);
			Button = Make(skin.button, 13, FontStyle.Normal, TextAnchor.MiddleCenter);
			ButtonPrimary = Make(skin.button, 13, FontStyle.Bold, TextAnchor.MiddleCenter);
			Mini = Make(skin.button, 11, FontStyle.Normal, TextAnchor.MiddleCenter);
			Chip = Make(skin.button, 12, FontStyle.Normal, TextAnchor.MiddleCenter);
			ChipOn = Make(skin.button, 12, FontStyle.Bold, TextAnchor.MiddleCenter);
			Field = Make(skin.textField, 13);
			Toggle = Make(skin.toggle, 13);
			SliderTrack = Make(skin.horizontalSlider, 13);
			SliderThumb = Make(skin.horizontalSliderThumb, 13);
		}

		private static GUIStyle Make(GUIStyle source, int fontSize, FontStyle fontStyle = FontStyle.Normal,
			TextAnchor alignment = TextAnchor.MiddleLeft)
		{
			// The copy constructor leaves the skin's own styles untouched; only the copy gets the
			// new size, weight and alignment.
			var style = new GUIStyle(source) { fontSize = fontSize, fontStyle = fontStyle, alignment = alignment };
			if (_font != null) style.font = _font;
			return style;
		}

		private static Font ResolveFont()
		{
			string[] installed = Font.GetOSInstalledFontNames();
			if (installed == null) return null;
			foreach (string name in CjkFonts)
			{
				// A name must match an installed name exactly; the order of CjkFonts sets the
				// preference, so the first installed one that yields a font wins.
				if (Array.IndexOf(installed, name) < 0) continue;
				Font font = Font.CreateDynamicFontFromOSFont(name, 24);
				if (font != null)
				{
					_fontName = name;
					return font;
				}
			}
			return null;
		}

		/// <summary>把颜色令牌套到样式上。样式尚未构建时什么也不做，构建时会补一次。</summary>
		public static void DeriveTokens()
		{
			if (!_built) return;

			Paint(Window, ColWindow, TxtMain);
			Paint(TitleBar, ColTitleBar, TxtMain);
			Paint(TitleText, null, TxtMain);
			Paint(TitleNote, null, TxtWeak);
			Paint(NavBg, ColNavBg, TxtSub);
			PaintButton(NavItem, ColNavBg, TxtSub);
			// 选中的页签、芯片、滑块与主按钮都用强调色。
			PaintButton(NavItemOn, ColCard, TxtAccent);
			Paint(Scroll, null, TxtSub);
			Paint(Card, null, TxtSub);
			// Paint with a null background only sets text colours; the framed texture then goes on
			// every listed state, so a card looks the same hovered or pressed.
			SetBackground(Card, Framed(ColCard, ColCardEdge));
			Paint(CardTitle, null, TxtMain);
			Paint(Divider, ColCardEdge, TxtSub);
			Paint(Border, null, TxtSub);
			// A clear centre leaves only the one-pixel ColCardEdge outline visible.
			SetBackground(Border, Framed(Color.clear, ColCardEdge));
			Paint(Sub, null, TxtSub);
			Paint(Hint, null, TxtWeak);
			Paint(Value, null, TxtAccent);
			PaintButton(Button, ColBtn, TxtMain);
			PaintButton(ButtonPrimary, ColPrimary, ColWindow);
			PaintButton(Mini, ColBtn, TxtMain);
			PaintButton(Chip, ColBtn, TxtSub);
			PaintButton(ChipOn, ColPrimary, ColWindow);
			Paint(Field, ColField, TxtMain);
			Paint(Toggle, null, TxtSub);
			Paint(SliderTrack, ColField, TxtSub);
			PaintButton(SliderThumb, ColPrimary, TxtMain);
		}

		/// <summary>所有状态同一底色（null 则不改底图）与同一文字色。</summary>
		private static void Paint(GUIStyle style, Color? background, Color text)
		{
			// With a null background the backgrounds copied from the skin stay as they were.
			if (background != null) SetBackground(style, Solid(background.Value));
			// States lists seven states; onFocused is not among them, so its text colour stays as
			// copied from the skin.
			foreach (GUIStyleState state in States(style)) state.textColor = text;
		}

		/// <summary>按钮：悬停与按下时的底色由 baseColor 逐级变亮推导。</summary>
		private static void PaintButton(GUIStyle style, Color baseColor, Color text)
		{
			Paint(style, baseColor, text);
			// Example: ColBtn #272C36 has red 39/255 ≈ 0.153, so hover red is 0.233 and pressed
			// red 0.313; ColPrimary's red of 1 stays 1 because each channel is capped at 1, and
			// alpha is kept as it was.
			Texture2D hover = Solid(Brighter(baseColor, 0.08f));
			Texture2D pressed = Solid(Brighter(baseColor, 0.16f));
			// These overwrite the base texture that Paint gave the hover and active states;
			// normal, focused and onNormal keep the base colour.
			style.hover.background = hover;
			style.onHover.background = hover;
			style.active.background = pressed;
			style.onActive.background = pressed;
		}

		private static void SetBackground(GUIStyle style, Texture2D texture)
		{
			foreach (GUIStyleState state in States(style)) state.background = texture;
		}

		private static GUIStyleState[] States(GUIStyle style) => new[]
		{
			style.normal, style.hover, style.active, style.focused, style.onNormal, style.onHover, style.onActive
		};

		private static Color Brighter(Color color, float amount) =>
			new Color(Mathf.Min(1f, color.r + amount), Mathf.Min(1f, color.g + amount), Mathf.Min(1f, color.b + amount), color.a);

		private static Texture2D Solid(Color color)
		{
			// HideAndDontSave keeps the texture out of the hierarchy and saved scenes and from
			// being unloaded as an unused asset; every call makes a new texture.
			var texture = new Texture2D(1, 1) { hideFlags = HideFlags.HideAndDontSave };
			texture.SetPixel(0, 0, color);
			texture.Apply();
			return texture;
		}

		/// <summary>3×3 的描边贴图：一像素的边用 edge，中心用 fill，配合 border 做九宫格拉伸。</summary>
		private static Texture2D Framed(Color fill, Color edge)
		{
			var texture = new Texture2D(3, 3) { hideFlags = HideFlags.HideAndDontSave };
			for (int y = 0; y < 3; y++)
			{
				for (int x = 0; x < 3; x++)
				{
					// Only the centre pixel (1, 1) gets fill; the eight around it get edge.
					texture.SetPixel(x, y, x == 1 && y == 1 ? fill : edge);
				}
			}
			texture.Apply();
			return texture;
		}

		// ===================================================================
		// 颜色工具
		// ===================================================================

		/// <summary>解析失败时返回 false 且不动 field；否则写入带指定 alpha 的颜色，只有值真的变了才返回 true。</summary>
		public static bool SetColor(ref Color field, string hex, float alpha)
		{
			if (!TryParse(hex, out Color parsed)) return false;
			parsed.a = alpha;
			// Compared after the alpha is set, so the same RGB with a different alpha still counts
			// as a change. Example: writing "#FFC94D" with alpha 1 into ColPrimary, which already
			// holds that colour, returns false and leaves it alone.
			if (parsed == field) return false;
			field = parsed;
			return true;
		}

		public static bool TryParse(string hex, out Color color)
		{
			// White is the result only for null or empty input; otherwise TryParseHtmlString
			// assigns the out value, on failure as well.
			color = Color.white;
			// Trim lets surrounding spaces through; ColorUtility accepts forms such as #RGB,
			// #RRGGBB, forms with alpha and named colours, and SetColor then replaces any alpha
			// the text gave.
			return !string.IsNullOrEmpty(hex) && ColorUtility.TryParseHtmlString(hex.Trim(), out color);
		}

		/// <summary>
		/// Drops alpha: ColWindow prints as #15171C with its 0.97 lost, and SetColor takes alpha as
		/// a separate argument.
		/// </summary>
		public static string ToHex(Color color) => "#" + ColorUtility.ToHtmlStringRGB(color);

		/// <summary>纯色矩形；画完把 GUI.color 还原。</summary>
		public static void FillRect(Rect rect, Color color)
		{
			Color previous = GUI.color;
			GUI.color = color;
			// The white texture tinted by GUI.color paints a solid rectangle of the given colour;
			// restoring GUI.color afterwards keeps later controls untinted.
			GUI.DrawTexture(rect, Texture2D.whiteTexture);
			GUI.color = previous;
		}

		/// <summary>WCAG 对比度：两色相对亮度之比，1 到 21（白对黑为 21）。</summary>
		public static float Contrast(Color a, Color b)
		{
			float la = Luminance(a);
			float lb = Luminance(b);
			// Argument order does not matter because the brighter luminance always goes on top;
			// alpha is ignored, and two equal colours give 1.
			return (Mathf.Max(la, lb) + 0.05f) / (Mathf.Min(la, lb) + 0.05f);
		}

		private static float Luminance(Color c) => 0.2126f * Linear(c.r) + 0.7152f * Linear(c.g) + 0.0722f * Linear(c.b);

		/// <summary>
		/// Turns an sRGB channel into linear light: 0.5 becomes ((0.5 + 0.055) / 1.055)^2.4 ≈
		/// 0.214, while 0.02 falls below the cut and becomes 0.02 / 12.92 ≈ 0.0015.
		/// </summary>
		private static float Linear(float channel) =>
			channel <= 0.03928f ? channel / 12.92f : (float)Math.Pow((channel + 0.055f) / 1.055f, 2.4f);

		private static Color Hex(string hex, float alpha)
		{
			// The parse result is not checked; the alpha argument replaces whatever alpha the
			// literal carried.
			TryParse(hex, out Color color);
			color.a = alpha;
			return color;
		}
	}
}
