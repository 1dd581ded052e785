// Stand-in for Unity's immediate-mode GUI (UnityEngine: GUI, GUILayout and their styles). Nothing
// is drawn: the Repaint pass records each control, and a run acts as a user through UnityStub.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's immediate-mode GUI without drawing anything: each control places itself
    /// through a stack of layout groups in GUILayoutUtility, then reports its kind, text and rect
    /// to UnityStub, which also decides whether a button was clicked, what was typed or where a
    /// slider moved.
    /// </summary>
    public enum EventType
    {
        MouseDown = 0,
        MouseUp = 1,
        MouseMove = 2,
        MouseDrag = 3,
        KeyDown = 4,
        KeyUp = 5,
        Repaint = 7,
        Layout = 8,
        Used = 12
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public enum TextClipping { Overflow, Clip }

    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }

    public sealed class Event
    {
        public static Event current { get; set; }

        public EventType type { get; set; }
        public Vector2 mousePosition { get; set; }
        public KeyCode keyCode { get; set; }
        public bool control { get; set; }
        public bool alt { get; set; }
        public bool shift { get; set; }
        public bool command { get; set; }

        public void Use() => type = EventType.Used;
    }

    public class GUIContent
    {
        public static readonly GUIContent none = new GUIContent();

        public GUIContent()
        {
        }

        public GUIContent(string text)
        {
            this.text = text;
        }

        public string text { get; set; } = string.Empty;
    }

    public sealed class RectOffset
    {
        public RectOffset()
        {
        }

        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }

        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
        public int horizontal => left + right;
        public int vertical => top + bottom;
    }

    public sealed class GUIStyleState
    {
        public Texture2D background { get; set; }
        public Color textColor { get; set; } = Color.black;

        internal GUIStyleState Copy() => new GUIStyleState { background = background, textColor = textColor };
    }

    public sealed class GUIStyle
    {
        private static readonly Regex Tag = new Regex("</?[a-z]+(=[^>]*)?>");

        public static GUIStyle none => new GUIStyle();

        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
            normal = other.normal.Copy();
            hover = other.hover.Copy();
            active = other.active.Copy();
            focused = other.focused.Copy();
            onNormal = other.onNormal.Copy();
            onHover = other.onHover.Copy();
            onActive = other.onActive.Copy();
            font = other.font;
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            alignment = other.alignment;
            wordWrap = other.wordWrap;
            richText = other.richText;
            clipping = other.clipping;
            border = new RectOffset(other.border.left, other.border.right, other.border.top, other.border.bottom);
            padding = new RectOffset(other.padding.left, other.padding.right, other.padding.top, other.padding.bottom);
        }

        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyleState hover { get; set; } = new GUIStyleState();
        public GUIStyleState active { get; set; } = new GUIStyleState();
        public GUIStyleState focused { get; set; } = new GUIStyleState();
        public GUIStyleState onNormal { get; set; } = new GUIStyleState();
        public GUIStyleState onHover { get; set; } = new GUIStyleState();
        public GUIStyleState onActive { get; set; } = new GUIStyleState();
        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; } = true;
        public TextClipping clipping { get; set; }
        public RectOffset border { get; set; } = new RectOffset();
        public RectOffset padding { get; set; } = new RectOffset();

        /// <summary>An estimate: CJK characters are one em wide, others about half, plus the padding.</summary>
        public Vector2 CalcSize(GUIContent content)
        {
            string text = content?.text ?? string.Empty;
            if (richText) text = Tag.Replace(text, string.Empty);
            float size = fontSize > 0 ? fontSize : 13f;
            float widest = 0f;
            string[] lines = text.Split('\n');
            foreach (string line in lines)
            {
                float width = 0f;
                foreach (char c in line) width += c >= '\u2E80' ? size : size * 0.55f;
                widest = Math.Max(widest, width);
            }
            return new Vector2(widest + padding.horizontal, lines.Length * size * 1.25f + padding.vertical);
        }
    }

    public sealed class GUISkin
    {
        public GUIStyle label { get; set; } = new GUIStyle();
        public GUIStyle button { get; set; } = new GUIStyle { alignment = TextAnchor.MiddleCenter };
        public GUIStyle box { get; set; } = new GUIStyle();
        public GUIStyle textField { get; set; } = new GUIStyle();
        public GUIStyle toggle { get; set; } = new GUIStyle();
        public GUIStyle window { get; set; } = new GUIStyle();
        public GUIStyle horizontalSlider { get; set; } = new GUIStyle();
        public GUIStyle horizontalSliderThumb { get; set; } = new GUIStyle();
        public GUIStyle verticalScrollbar { get; set; } = new GUIStyle();
    }

    public static class GUIUtility
    {
        public static int keyboardControl { get; set; }
    }

    public sealed class GUILayoutOption
    {
        internal enum Kind { Width, Height, ExpandWidth, ExpandHeight }

        internal readonly Kind Type;
        internal readonly float Value;

        internal GUILayoutOption(Kind type, float value)
        {
            Type = type;
            Value = value;
        }
    }

    /// <summary>A plain layout: each group stacks its elements along one axis from its corner.</summary>
    public static class GUILayoutUtility
    {
        private sealed class Group
        {
            public bool Horizontal;
            public float X, Y, CursorX, CursorY, Width, Height;
        }

        private static readonly Stack<Group> Groups = new Stack<Group>();

        internal static void Reset()
        {
            Groups.Clear();
            Groups.Push(new Group());
        }

        internal static Rect Next(float width, float height)
        {
            Group group = Groups.Peek();
            var rect = new Rect(group.CursorX, group.CursorY, width, height);
            if (group.Horizontal) group.CursorX += width;
            else group.CursorY += height;
            group.Width = Math.Max(group.Width, group.CursorX - group.X + (group.Horizontal ? 0f : width));
            group.Height = Math.Max(group.Height, group.CursorY - group.Y + (group.Horizontal ? height : 0f));
            return rect;
        }

        internal static Rect Next(Vector2 size, GUILayoutOption[] options)
        {
            foreach (GUILayoutOption option in options)
            {
                // Only Width and Height change the size here, and ExpandWidth and ExpandHeight
                // options are ignored, unlike Unity, where they decide whether an element
                // stretches to fill its group.
                if (option.Type == GUILayoutOption.Kind.Width) size.x = option.Value;
                if (option.Type == GUILayoutOption.Kind.Height) size.y = option.Value;
            }
            return Next(size.x, size.y);
        }

        internal static bool Horizontal => Groups.Peek().Horizontal;

        internal static void Begin(bool horizontal)
        {
            Group parent = Groups.Peek();
            Groups.Push(new Group { Horizontal = horizontal, X = parent.CursorX, Y = parent.CursorY, CursorX = parent.CursorX, CursorY = parent.CursorY });
        }

        internal static void End()
        {
            if (Groups.Count <= 1) return;
            Group group = Groups.Pop();
            Next(group.Width, group.Height);
        }

        public static Rect GetRect(float width, float height, params GUILayoutOption[] options) =>
            Next(new Vector2(width, height), options);
    }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float width) => new GUILayoutOption(GUILayoutOption.Kind.Width, width);
        public static GUILayoutOption Height(float height) => new GUILayoutOption(GUILayoutOption.Kind.Height, height);
        public static GUILayoutOption ExpandWidth(bool expand) => new GUILayoutOption(GUILayoutOption.Kind.ExpandWidth, expand ? 1f : 0f);
        public static GUILayoutOption ExpandHeight(bool expand) => new GUILayoutOption(GUILayoutOption.Kind.ExpandHeight, expand ? 1f : 0f);

        private static Rect Place(string text, GUIStyle style, GUILayoutOption[] options) =>
            GUILayoutUtility.Next((style ?? GUI.skin.label).CalcSize(new GUIContent(text)), options);

        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) =>
            GUI.Label(Place(text, style, options), text, style);

        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) =>
            GUI.Button(Place(text, style, options), text, style);

        public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options)
        {
            Rect rect = Place(text, style, options);
            bool result = UnityStub.Clicked(text) ? !value : value;
            UnityStub.Record("Toggle", text, rect);
            return result;
        }

        public static string TextField(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            Rect rect = Place(text, style, options);
            string result = UnityStub.Typed(text);
            UnityStub.Record("TextField", result, rect);
            return result;
        }

        public static float HorizontalSlider(float value, float leftValue, float rightValue, GUIStyle slider, GUIStyle thumb,
            params GUILayoutOption[] options)
        {
            // A fixed 100 by 18 size is used and the slider and thumb styles are ignored, unlike
            // Unity, which sizes the slider from its styles.
            Rect rect = GUILayoutUtility.Next(new Vector2(100f, 18f), options);
            float result = Mathf.Clamp(UnityStub.Slid(value), Math.Min(leftValue, rightValue), Math.Max(leftValue, rightValue));
            UnityStub.Record("Slider", result.ToString(CultureInfo.InvariantCulture), rect);
            return result;
        }

        public static void Space(float pixels)
        {
            if (GUILayoutUtility.Horizontal) GUILayoutUtility.Next(pixels, 0f);
            else GUILayoutUtility.Next(0f, pixels);
        }

        /// <summary>
        /// Empty in this stub, so it takes no room and pushes nothing aside, unlike Unity, where it
        /// soaks up the group's spare space.
        /// </summary>
        public static void FlexibleSpace()
        {
        }

        public static void BeginHorizontal(params GUILayoutOption[] options) => GUILayoutUtility.Begin(true);
        public static void EndHorizontal() => GUILayoutUtility.End();
        public static void BeginVertical(params GUILayoutOption[] options) => GUILayoutUtility.Begin(false);
        /// <summary>
        /// The style and options are ignored here, unlike Unity, which draws the style as the
        /// group's background and applies the options.
        /// </summary>
        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) => GUILayoutUtility.Begin(false);
        public static void EndVertical() => GUILayoutUtility.End();

        /// <summary>
        /// No scrolling or clipping happens in this stub: the content is laid out as a plain
        /// vertical group and the given position comes back unchanged, unlike Unity, which returns
        /// the position moved by the user's scrolling.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical,
            GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar, GUIStyle background, params GUILayoutOption[] options)
        {
            GUILayoutUtility.Begin(false);
            return scrollPosition;
        }

        public static void EndScrollView() => GUILayoutUtility.End();
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static GUISkin skin { get; set; } = new GUISkin();

        public static void Label(Rect position, string text, GUIStyle style)
        {
            UnityStub.LabelSeen(text);
            UnityStub.Record("Label", text, position);
        }

        public static void Label(Rect position, GUIContent content, GUIStyle style) => Label(position, content?.text, style);

        public static bool Button(Rect position, string text, GUIStyle style)
        {
            bool clicked = UnityStub.Clicked(text);
            UnityStub.Record("Button", text, position);
            return clicked;
        }

        public static void Box(Rect position, GUIContent content, GUIStyle style) => UnityStub.Record("Box", content?.text, position);

        public static void DrawTexture(Rect position, Texture image) => UnityStub.Record("Texture", image?.name, position, color, image);

        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) => DrawTexture(position, image);

        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect,
            Color color, float borderWidth, float borderRadius) =>
            UnityStub.Record("Texture", image?.name, position, color, image);

        /// <summary>
        /// As in Unity, the window's function runs after the OnGUI that asked for it. The rect comes
        /// back moved when a run drags this window and its function called DragWindow.
        /// </summary>
        public static Rect Window(int id, Rect clientRect, WindowFunction func, GUIContent content, GUIStyle style)
        {
            Rect rect = UnityStub.DragWindowRect(id, clientRect);
            UnityStub.Record("Window", content?.text, rect);
            UnityStub.QueueWindow(id, func);
            return rect;
        }

        public static void DragWindow(Rect position) => UnityStub.WindowDraggable();
    }
}
