// Stand-in for Unity's engine (UnityEngine): the player loop, and the members that only a run needs,
// to step frames, press keys, act as a user on the IMGUI and read what the last frame drew.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>One control that the last Repaint pass drew.</summary>
    public struct GuiRecord
    {
        public string Kind;
        public string Text;
        public Rect Rect;
        public Color Color;
        public Texture Texture;
        /// <summary>The name of the game object whose OnGUI drew it.</summary>
        public string Source;
    }

    public static class UnityStub
    {
        private sealed class UserAction
        {
            public string Kind;
            public string Caption;
            public int Skip;
            public int Seen;
            public bool Armed;
            public string Text;
            public float Value;
        }

        private sealed class QueuedWindow
        {
            public int Id;
            public GUI.WindowFunction Function;
            public Matrix4x4 Matrix;
        }

        private static readonly List<GameObject> Objects = new List<GameObject>();
        private static readonly List<Object> PendingDestroy = new List<Object>();
        private static readonly Dictionary<(System.Type, string), MethodInfo> Messages = new Dictionary<(System.Type, string), MethodInfo>();
        private static readonly HashSet<KeyCode> HeldKeys = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> TappedKeys = new HashSet<KeyCode>();
        private static readonly HashSet<int> HeldMouse = new HashSet<int>();
        private static readonly List<Event> QueuedEvents = new List<Event>();
        private static readonly List<QueuedWindow> Windows = new List<QueuedWindow>();
        private static readonly HashSet<int> DraggableWindows = new HashSet<int>();
        private static List<UserAction> _nextActions = new List<UserAction>();
        private static List<UserAction> _actions = new List<UserAction>();
        private static Vector2? _nextDrag;
        private static Vector2? _drag;
        private static int _currentWindow = -1;
        private static string _source;
        private static List<GuiRecord> _recording;

        /// <summary>The fonts that Font.GetOSInstalledFontNames reports.</summary>
        public static string[] InstalledFonts { get; set; } = new string[0];

        /// <summary>What the last frame's Repaint pass drew, in order.</summary>
        public static IReadOnlyList<GuiRecord> Drawn { get; private set; } = new GuiRecord[0];

        public static void SetScreen(int width, int height)
        {
            Screen.width = width;
            Screen.height = height;
        }

        // ---- input, for the next frame ------------------------------------------------------------

        /// <summary>Presses a key for one frame with the given modifiers held, and queues its KeyDown event.</summary>
        public static void Press(KeyCode key, params KeyCode[] modifiers)
        {
            TappedKeys.Add(key);
            TappedKeys.UnionWith(modifiers);
            QueuedEvents.Add(new Event
            {
                type = EventType.KeyDown,
                keyCode = key,
                control = modifiers.Contains(KeyCode.LeftControl) || modifiers.Contains(KeyCode.RightControl),
                alt = modifiers.Contains(KeyCode.LeftAlt) || modifiers.Contains(KeyCode.RightAlt),
                shift = modifiers.Contains(KeyCode.LeftShift) || modifiers.Contains(KeyCode.RightShift),
                command = modifiers.Contains(KeyCode.LeftMeta) || modifiers.Contains(KeyCode.RightMeta),
            });
        }

        public static void Hold(KeyCode key) => HeldKeys.Add(key);

        public static void Release(KeyCode key) => HeldKeys.Remove(key);

        public static void HoldMouse(int button) => HeldMouse.Add(button);

        public static void ReleaseMouse(int button) => HeldMouse.Remove(button);

        /// <summary>Screen pixels, y counted from the bottom as Input.mousePosition does.</summary>
        public static void MoveMouse(Vector2 position) => Input.mousePosition = new Vector3(position.x, position.y, 0f);

        /// <summary>Queues a mouse event at a window-local point.</summary>
        public static void SendMouse(EventType type, Vector2 point) =>
            QueuedEvents.Add(new Event { type = type, mousePosition = point });

        // ---- acting as a user on the IMGUI, for the next frame ------------------------------------

        /// <summary>Clicks the button or toggle with this caption (spaces around it ignored); skip passes over earlier ones.</summary>
        public static void Click(string caption, int skip = 0) =>
            _nextActions.Add(new UserAction { Kind = "Click", Caption = caption.Trim(), Skip = skip });

        /// <summary>Types into the text field that follows the label with this caption.</summary>
        public static void Type(string label, string text, int skip = 0) =>
            _nextActions.Add(new UserAction { Kind = "Type", Caption = label.Trim(), Skip = skip, Text = text });

        /// <summary>Sets the slider that follows the label with this caption.</summary>
        public static void Slide(string label, float value, int skip = 0) =>
            _nextActions.Add(new UserAction { Kind = "Slide", Caption = label.Trim(), Skip = skip, Value = value });

        /// <summary>Drags a window by this distance; the left mouse button reads as held that frame.</summary>
        public static void DragWindow(Vector2 distance) => _nextDrag = distance;

        // ---- scenes and frames --------------------------------------------------------------------

        /// <summary>Loads a new scene: every object not kept by DontDestroyOnLoad is destroyed.</summary>
        public static void LoadScene()
        {
            // Objects are destroyed and get OnDestroy at once, whereas Unity's
            // SceneManager.LoadScene completes the change in the next frame.
            SceneManager.Handle++;
            foreach (GameObject go in Objects.ToArray())
            {
                if (go.transform.parent == null && !go.KeptOnLoad) PendingDestroy.Add(go);
            }
            ProcessDestroys();
        }

        public static void Run(float seconds, float deltaTime = 1f / 60f)
        {
            for (float t = 0f; t < seconds - 1e-4f; t += deltaTime) Step(deltaTime);
        }

        public static void Step(float deltaTime = 1f / 60f)
        {
            ProcessDestroys();
            // Every clock advances by the deltaTime passed in. Scaled and unscaled time move
            // together and realtimeSinceStartup counts simulated time, whereas in Unity timeScale
            // separates the first two and the last follows the wall clock.
            Time.frameCount++;
            Time.deltaTime = deltaTime;
            Time.unscaledDeltaTime = deltaTime;
            Time.time += deltaTime;
            Time.unscaledTime += deltaTime;
            Time.realtimeSinceStartup += deltaTime;

            (_actions, _nextActions) = (_nextActions, new List<UserAction>());
            _drag = _nextDrag;
            _nextDrag = null;
            Input.HeldBefore.Clear();
            Input.HeldBefore.UnionWith(Input.Held);
            Input.Held.Clear();
            Input.Held.UnionWith(HeldKeys);
            Input.Held.UnionWith(TappedKeys);
            TappedKeys.Clear();
            Input.MouseBefore.Clear();
            Input.MouseBefore.UnionWith(Input.Mouse);
            Input.Mouse.Clear();
            Input.Mouse.UnionWith(HeldMouse);
            if (_drag != null) Input.Mouse.Add(0);

            // FixedUpdate and OnEnable are never sent, though Unity sends both in its player loop.
            List<MonoBehaviour> behaviours = Behaviours();
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (behaviour == null || behaviour.Started || !behaviour.isActiveAndEnabled) continue;
                behaviour.Started = true;
                Send(behaviour, "Start");
            }
            foreach (string message in new[] { "Update", "LateUpdate" })
            {
                foreach (MonoBehaviour behaviour in behaviours)
                {
                    if (behaviour != null && behaviour.Started && behaviour.isActiveAndEnabled) Send(behaviour, message);
                }
            }

            // Each queued input event gets a single OnGUI pass with no Layout pass before it,
            // whereas Unity runs Layout ahead of each event. Only one Layout and one Repaint come
            // at the end.
            var passes = new List<Event>(QueuedEvents) { new Event { type = EventType.Layout }, new Event { type = EventType.Repaint } };
            QueuedEvents.Clear();
            foreach (Event pass in passes)
            {
                bool repaint = pass.type == EventType.Repaint;
                _recording = repaint ? new List<GuiRecord>() : null;
                foreach (UserAction action in _actions)
                {
                    action.Seen = 0;
                    action.Armed = false;
                }
                foreach (MonoBehaviour behaviour in Behaviours())
                {
                    if (behaviour == null || !behaviour.Started || !behaviour.isActiveAndEnabled) continue;
                    Event.current = pass;
                    if (repaint) pass.type = EventType.Repaint;
                    else if (pass.type == EventType.Used) continue;
                    OnGUI(behaviour);
                }
                if (repaint) Drawn = _recording;
            }
            Event.current = null;
            _recording = null;
            ProcessDestroys();
        }

        private static void OnGUI(MonoBehaviour behaviour)
        {
            if (Message(behaviour.GetType(), "OnGUI") == null) return;
            _source = behaviour.gameObject.name;
            GUI.color = Color.white;
            GUI.matrix = Matrix4x4.identity;
            GUILayoutUtility.Reset();
            Windows.Clear();
            Send(behaviour, "OnGUI");
            foreach (QueuedWindow window in Windows.ToArray())
            {
                GUI.color = Color.white;
                GUI.matrix = window.Matrix;
                GUILayoutUtility.Reset();
                _currentWindow = window.Id;
                try
                {
                    window.Function(window.Id);
                }
                catch (Exception ex)
                {
                    Debug.LogError(ex);
                }
                _currentWindow = -1;
            }
            Windows.Clear();
        }

        private static List<MonoBehaviour> Behaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (GameObject go in Objects.ToArray())
            {
                foreach (Component component in go.Components.ToArray())
                {
                    if (component is MonoBehaviour behaviour) list.Add(behaviour);
                }
            }
            return list;
        }

        // ---- what the engine itself calls --------------------------------------------------------

        internal static void Register(GameObject go) => Objects.Add(go);

        internal static List<GameObject> LiveObjects() => Objects;

        internal static void QueueDestroy(Object obj) => PendingDestroy.Add(obj);

        /// <summary>Calls a message the way Unity does: found by name at any access level, an exception logged.</summary>
        internal static void Send(Component component, string message)
        {
            MethodInfo method = Message(component.GetType(), message);
            if (method == null) return;
            try
            {
                method.Invoke(component, null);
            }
            catch (TargetInvocationException ex)
            {
                Debug.LogError(ex.InnerException);
            }
        }

        private static MethodInfo Message(System.Type type, string name)
        {
            if (Messages.TryGetValue((type, name), out MethodInfo method)) return method;
            for (System.Type t = type; t != null && method == null; t = t.BaseType)
            {
                method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, System.Type.EmptyTypes, null);
            }
            Messages[(type, name)] = method;
            return method;
        }

        private static void ProcessDestroys()
        {
            if (PendingDestroy.Count == 0) return;
            var doomed = new List<Object>();
            foreach (Object obj in PendingDestroy.ToArray())
            {
                if (obj is GameObject go) Collect(go.transform, doomed);
                else doomed.Add(obj);
            }
            PendingDestroy.Clear();
            // OnDestroy runs while every doomed object still compares alive, then they all turn null.
            foreach (Object obj in doomed)
            {
                // OnDestroy goes to every doomed MonoBehaviour, including those on objects that
                // were never active, whereas Unity only calls it on objects that have been active.
                if (obj is MonoBehaviour behaviour && !obj.Destroyed) Send(behaviour, "OnDestroy");
            }
            foreach (Object obj in doomed)
            {
                obj.Destroyed = true;
                if (obj is GameObject go)
                {
                    Objects.Remove(go);
                    go.transform.parent?.Children.Remove(go.transform);
                }
                else if (obj is Component component)
                {
                    component.gameObject.Components.Remove(component);
                }
            }
        }

        private static void Collect(Transform node, List<Object> doomed)
        {
            foreach (Transform child in node.Children) Collect(child, doomed);
            doomed.AddRange(node.gameObject.Components);
            doomed.Add(node.gameObject);
        }

        // ---- what the IMGUI stand-in calls --------------------------------------------------------

        internal static void Record(string kind, string text, Rect rect) => Record(kind, text, rect, GUI.color, null);

        internal static void Record(string kind, string text, Rect rect, Color color, Texture texture) =>
            _recording?.Add(new GuiRecord { Kind = kind, Text = text, Rect = rect, Color = color, Texture = texture, Source = _source });

        private static UserAction Match(string kind, string caption)
        {
            string trimmed = (caption ?? string.Empty).Trim();
            foreach (UserAction action in _actions)
            {
                if (action.Kind == kind && action.Caption == trimmed && action.Seen++ == action.Skip) return action;
            }
            return null;
        }

        internal static bool Clicked(string caption)
        {
            UserAction action = Match("Click", caption);
            if (action == null) return false;
            _actions.Remove(action);
            return true;
        }

        internal static void LabelSeen(string caption)
        {
            UserAction action = Match("Type", caption) ?? Match("Slide", caption);
            if (action != null) action.Armed = true;
        }

        private static UserAction Armed(string kind)
        {
            UserAction action = _actions.FirstOrDefault(a => a.Kind == kind && a.Armed);
            if (action != null) _actions.Remove(action);
            return action;
        }

        internal static string Typed(string current) => Armed("Type")?.Text ?? current;

        internal static float Slid(float current) => Armed("Slide")?.Value ?? current;

        internal static void QueueWindow(int id, GUI.WindowFunction function) =>
            Windows.Add(new QueuedWindow { Id = id, Function = function, Matrix = GUI.matrix });

        internal static void WindowDraggable() => DraggableWindows.Add(_currentWindow);

        internal static Rect DragWindowRect(int id, Rect rect)
        {
            if (_drag == null || !DraggableWindows.Contains(id)) return rect;
            rect.x += _drag.Value.x;
            rect.y += _drag.Value.y;
            _drag = null;
            return rect;
        }
    }
}
