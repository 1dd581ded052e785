/*
 * Draws a scalable, draggable and resizable IMGUI window with a tab column, a scrolling content
 * area and a footer that holds zoom buttons and a timed toast. Subclasses supply the title, the
 * tab labels and the tab contents, and they may persist scale and window rect through the
 * Load/Save hooks. The host changes visibility with Toggle or Close, calls Tick to keep the cursor
 * shown while the panel is open, and calls Draw from its GUI pass. Draw loads the saved scale and
 * rect once, clamps the rect, applies a scale matrix and handles key capture before drawing the
 * window. Key binding rows share one capture state (a token plus a setter), so only one row can
 * wait for a key at a time.
 */
using System;
using UnityEngine;

namespace StandardMenu
{
    internal abstract class ModPanelBase
    {
        protected const float TitleBarHeight = 32f;
        /// <summary>
        /// Zoom bounds, applied both to the loaded scale and to every SetScale call; for example,
        /// 2.45 + 0.10 clamps to 2.50.
        /// </summary>
        private const float MinScale = 0.60f;
        private const float MaxScale = 2.50f;
        protected const float ScaleStep = 0.10f;

        private bool _visible;
        private int _tab;
        /// <summary>
        /// Window rect in unscaled units, drawn under the scale matrix; WindowRectPixels converts
        /// it to screen pixels.
        /// </summary>
        private Rect _rect;
        /// <summary>
        /// These flags make LoadScale and LoadPanelRect run once, on the first Draw while the panel
        /// is visible.
        /// </summary>
        private bool _scaleLoaded;
        private float _scale = 1f;
        private bool _rectLoaded;
        private bool _resizing;
        /// <summary>
        /// Set whenever GUI.Window returns a different rect; the save waits until the mouse is
        /// released, so a drag is saved once at its end instead of every frame.
        /// </summary>
        private bool _rectMoved;
        private Vector2 _scroll;
        private string _toast;
        private float _toastUntil;
        /// <summary>
        /// Cursor visibility from before the panel forced the cursor on; it is valid only while
        /// _cursorForced is true.
        /// </summary>
        private bool _savedCursorVisible;
        private bool _cursorForced;

        private Action<KeyCode> _captureSetter;
        private Action<string> _comboSetter;
        /// <summary>
        /// Identifies the row that is capturing a key, compared with == on object (by reference),
        /// so the caller must pass the same instance on every frame.
        /// </summary>
        private object _captureToken;

        protected ModPanelBase()
        {
            _rect = new Rect(28f, 28f, DefaultWidth, DefaultHeight);
        }

        public bool Visible => _visible;
        protected int CurrentTab => _tab;
        public bool IsCapturingKey => _captureToken != null;


        protected abstract string Title { get; }
        protected abstract string[] TabLabels { get; }
        protected abstract void DrawTab(int index);
        protected virtual int WindowId => 61961;
        protected virtual string TitleNote { get { return null; } }
        protected virtual void DrawStatusStrip() { }
        protected virtual void DrawFooterHint() { }
        protected virtual void DrawFooterExtras() { }
        protected virtual float DrawTitleBarExtras(float x) { return x; }

        protected virtual void OnOpen() { }
        protected virtual void OnTabChanged(int index) { }

        /// <summary>
        /// The toast stays in the footer until Time.unscaledTime passes the deadline, so it still
        /// expires while the game's timeScale is 0.
        /// </summary>
        protected void Notify(string text, float seconds = 2.5f)
        {
            _toast = text;
            _toastUntil = Time.unscaledTime + seconds;
        }

        public void Toast(string text, float seconds = 2.5f)
        {
            Notify(text, seconds);
        }

        /// <summary>
        /// Before the first Draw the scale counts as 1; at scale 1.5 a rect x of 28 becomes 42
        /// pixels.
        /// </summary>
        public Rect WindowRectPixels()
        {
            float s = _scaleLoaded ? _scale : 1f;
            return new Rect(_rect.x * s, _rect.y * s, _rect.width * s, _rect.height * s);
        }

        /// <summary>
        /// Closing drops any pending key capture, so a later key press is not bound to a row that
        /// is no longer on screen.
        /// </summary>
        public void Toggle()
        {
            _visible = !_visible;
            if (_visible)
            {
                OnOpen();
            }
            else
            {
                CancelCapture();
            }
            UpdateCursor();
        }

        public void Close()
        {
            _visible = false;
            CancelCapture();
            UpdateCursor();
        }

        public void Tick()
        {
            UpdateCursor();
        }

        /// <summary>
        /// On the first visible call it remembers the cursor state, then shows the cursor again on
        /// each call in case something else hid it. On close it restores the saved state once.
        /// </summary>
        private void UpdateCursor()
        {
            if (_visible)
            {
                if (!_cursorForced)
                {
                    _savedCursorVisible = Cursor.visible;
                    _cursorForced = true;
                }
                if (!Cursor.visible)
                    Cursor.visible = true;
            }
            else if (_cursorForced)
            {
                _cursorForced = false;
                Cursor.visible = _savedCursorVisible;
            }
        }

        /// <summary>
        /// The default hooks keep nothing: scale starts at 1 and the rect at its constructor
        /// default.
        /// </summary>
        protected virtual float LoadScale()
        {
            return 1f;
        }

        protected virtual void SaveScale(float value)
        {
        }

        protected virtual Rect? LoadPanelRect()
        {
            return null;
        }

        protected virtual void SavePanelRect(Rect rect)
        {
        }

        /// <summary>
        /// Size limits in unscaled units; Draw and the resize grip both clamp to them.
        /// </summary>
        protected virtual float MinWidth => 560f;
        protected virtual float MaxWidth => 1100f;
        protected virtual float MinHeight => 320f;
        protected virtual float MaxHeight => 1000f;
        protected virtual float NavWidth => 104f;
        protected virtual float DefaultWidth => 700f;
        protected virtual float DefaultHeight => 560f;

        public void Draw()
        {
            if (!_visible)
            {
                return;
            }

            if (!_scaleLoaded)
            {
                _scaleLoaded = true;
                _scale = Mathf.Clamp(LoadScale(), MinScale, MaxScale);
            }

            if (!_rectLoaded)
            {
                _rectLoaded = true;
                Rect? saved = LoadPanelRect();
                if (saved != null)
                {
                    Rect r = saved.Value;
                    r.width = Mathf.Clamp(r.width, MinWidth, MaxWidth);
                    r.height = Mathf.Clamp(r.height, MinHeight, MaxHeight);
                    // Screen size divided by scale gives the visible area in unscaled units; for
                    // example, 1920 / 1.5 = 1280.
                    float us = Screen.width / _scale, uh = Screen.height / _scale;
                    // Keeps at least 120 units of the window on screen horizontally and keeps the
                    // top edge between 0 and 40 units above the bottom. Max(0, …) keeps the upper
                    // bound valid on tiny screens.
                    r.x = Mathf.Clamp(r.x, -r.width + 120f, Mathf.Max(0f, us - 120f));
                    r.y = Mathf.Clamp(r.y, 0f, Mathf.Max(0f, uh - 40f));
                    _rect = r;
                }
            }

            PanelTheme.EnsureBuilt();
            // Runs before GUI.Window so that a captured KeyDown is consumed with e.Use before any
            // control inside the window sees it.
            HandleKeyCapture();

            // The previous matrix is restored at the end, so GUI drawn by the host after this
            // panel is not scaled.
            Matrix4x4 previousMatrix = GUI.matrix;
            GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(_scale, _scale, 1f));

            // Clamped again on every frame to cover screen resolution changes and zoom changes
            // since the rect was loaded.
            _rect.width = Mathf.Clamp(_rect.width, MinWidth, MaxWidth);
            _rect.height = Mathf.Clamp(_rect.height, MinHeight, MaxHeight);
            float unscaledW = Screen.width / _scale;
            float unscaledH = Screen.height / _scale;
            _rect.x = Mathf.Clamp(_rect.x, -_rect.width + 120f, Mathf.Max(0f, unscaledW - 120f));
            _rect.y = Mathf.Clamp(_rect.y, 0f, Mathf.Max(0f, unscaledH - 40f));

            Rect before = _rect;
            _rect = GUI.Window(WindowId, _rect, DrawWindowInternal, GUIContent.none, PanelTheme.Window);
            if (_rect != before) _rectMoved = true;
            // Resizing saves on its own MouseUp, so here the save only covers drags, once the left
            // button is up.
            if (_rectMoved && !_resizing && !Input.GetMouseButton(0))
            {
                SavePanelRect(_rect);
                _rectMoved = false;
            }

            GUI.matrix = previousMatrix;
        }

        /// <summary>
        /// The title bar is drawn at absolute positions, and the layout space pushes the layout
        /// controls below it. DragWindow comes last so that the buttons drawn earlier get the mouse
        /// first, and its area leaves out the right 120 units of the title bar.
        /// </summary>
        private void DrawWindowInternal(int id)
        {
            DrawTitleBar();

            GUILayout.Space(TitleBarHeight + 6f);

            GUILayout.BeginHorizontal();
            DrawNav();
            GUILayout.BeginVertical();
            GUILayout.Space(2f);
            DrawStatusStrip();
            _scroll = GUILayout.BeginScrollView(_scroll, false, false,
                GUIStyle.none, GUI.skin.verticalScrollbar, PanelTheme.Scroll,
                GUILayout.ExpandHeight(true));
            DrawTab(_tab);
            GUILayout.EndScrollView();
            GUILayout.EndVertical();
            GUILayout.Space(8f);
            GUILayout.EndHorizontal();
            DrawFooter();
            DrawResizeHandle();

            GUI.DragWindow(new Rect(0f, 0f, _rect.width - 120f, TitleBarHeight));
        }

        private void DrawTitleBar()
        {
            GUI.Box(new Rect(0f, 0f, _rect.width, TitleBarHeight), GUIContent.none, PanelTheme.TitleBar);

            // The title is measured so that the note can start 8 units after it.
            float titleWidth = PanelTheme.TitleText.CalcSize(new GUIContent(Title)).x;

            GUI.Label(new Rect(12f, 0f, titleWidth + 6f, TitleBarHeight), Title, PanelTheme.TitleText);
            if (!string.IsNullOrEmpty(TitleNote))
            {
                GUI.Label(new Rect(12f + titleWidth + 8f, 0f, 320f, TitleBarHeight), TitleNote, PanelTheme.TitleNote);
            }

            // The close button sits 8 units from the right edge; DrawTitleBarExtras receives its
            // left edge.
            float x = _rect.width - 8f - 26f;
            if (GUI.Button(new Rect(x, 6f, 26f, 20f), "×", PanelTheme.Button))
            {
                Close();
            }

            DrawTitleBarExtras(x);
        }

        private void DrawNav()
        {
            GUILayout.BeginVertical(PanelTheme.NavBg, GUILayout.Width(NavWidth), GUILayout.ExpandHeight(true));
            string[] labels = TabLabels;
            for (int i = 0; i < labels.Length; i++)
            {
                // Clicking the tab that is already active does nothing, so OnTabChanged fires only
                // on a real change.
                bool active = _tab == i;
                if (GUILayout.Button(labels[i], active ? PanelTheme.NavItemOn : PanelTheme.NavItem, GUILayout.Height(26f)))
                {
                    if (!active)
                    {
                        _tab = i;
                        OnTabChanged(i);
                    }
                }
            }
            GUILayout.FlexibleSpace();
            DrawNavFooter();
            GUILayout.EndVertical();
        }

        protected virtual void DrawNavFooter() { }

        private void DrawFooter()
        {
            GUILayout.BeginHorizontal();
            GUILayout.Space(8f);

            GUILayout.Label(Loc("缩放", "Zoom"), PanelTheme.Hint, GUILayout.Width(30f));
            if (GUILayout.Button("－", PanelTheme.Mini, GUILayout.Width(24f), GUILayout.Height(18f)))
            {
                SetScale(_scale - ScaleStep);
            }
            GUILayout.Label(PanelWidgets.Fmt(_scale, "0.0") + "x", PanelTheme.Sub, GUILayout.Width(32f));
            if (GUILayout.Button("＋", PanelTheme.Mini, GUILayout.Width(24f), GUILayout.Height(18f)))
            {
                SetScale(_scale + ScaleStep);
            }
            if (GUILayout.Button(Loc("重置", "Reset"), PanelTheme.Mini, GUILayout.Width(38f), GUILayout.Height(18f)))
            {
                SetScale(1f);
            }

            DrawFooterExtras();
            GUILayout.Space(10f);

            // While a toast is live it takes the place of the footer hint.
            if (!string.IsNullOrEmpty(_toast) && Time.unscaledTime < _toastUntil)
            {
                // A copy of the style is made so that changing its text color leaves
                // PanelTheme.Sub unchanged.
                GUIStyle toastStyle = new GUIStyle(PanelTheme.Sub);
                toastStyle.normal.textColor = PanelTheme.TxtOk;
                GUILayout.Label(_toast, toastStyle);
            }
            else
            {
                DrawFooterHint();
            }

            GUILayout.FlexibleSpace();
            GUILayout.Space(18f);
            GUILayout.EndHorizontal();
            GUILayout.Space(4f);
        }

        /// <summary>
        /// The default returns the first argument; subclasses override this to choose the text.
        /// </summary>
        protected virtual string Loc(string chinese, string english)
        {
            return chinese;
        }

        /// <summary>
        /// Mouse positions inside GUI.Window are local to the window, so the new size is the mouse
        /// position plus 8; a drag to (640, 500) gives 648 × 508 before clamping. While _resizing
        /// is set, Draw does not save.
        /// </summary>
        private void DrawResizeHandle()
        {
            Rect grip = new Rect(_rect.width - 16f, _rect.height - 16f, 14f, 14f);
            GUI.Label(grip, "◢", PanelTheme.Hint);

            Event e = Event.current;
            if (e == null) return;
            if (e.type == EventType.MouseDown && grip.Contains(e.mousePosition))
            {
                _resizing = true;
                e.Use();
            }
            else if (_resizing && e.type == EventType.MouseDrag)
            {
                _rect.width = Mathf.Clamp(e.mousePosition.x + 8f, MinWidth, MaxWidth);
                _rect.height = Mathf.Clamp(e.mousePosition.y + 8f, MinHeight, MaxHeight);
                e.Use();
            }
            else if (_resizing && e.type == EventType.MouseUp)
            {
                _resizing = false;
                SavePanelRect(_rect);
                e.Use();
            }
        }

        protected void SetScale(float value)
        {
            // Rounds to hundredths before clamping so repeated steps do not drift; 0.70000005
            // becomes 0.70, and 0.6 − 0.1 clamps back to 0.6.
            _scale = Mathf.Clamp(Mathf.Round(value * 100f) / 100f, MinScale, MaxScale);
            SaveScale(_scale);
        }

        protected float Scale => _scale;

        /// <summary>
        /// Clicking the button starts capture for this token; clicking it again cancels. Clear
        /// writes KeyCode.None straight away and leaves any capture in progress untouched.
        /// </summary>
        protected void KeyBindRow(string label, KeyCode current, Action<KeyCode> setter, object token, string hint = null)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label(label, PanelTheme.Sub, GUILayout.Width(132f));
            bool waiting = _captureToken != null && _captureToken == token;
            string shown = waiting ? Loc("请按下任意键…", "Press any key...") : (current == KeyCode.None ? Loc("未绑定", "Not bound") : current.ToString());
            if (GUILayout.Button(shown, waiting ? PanelTheme.ChipOn : PanelTheme.Button, GUILayout.Width(140f), GUILayout.Height(21f)))
            {
                if (waiting)
                {
                    CancelCapture();
                }
                else
                {
                    _captureSetter = setter;
                    // A combo capture left open on another row would otherwise take this key.
                    _comboSetter = null;
                    _captureToken = token;
                    // Removing keyboard focus keeps the pressed key from going into a focused text
                    // field.
                    GUIUtility.keyboardControl = 0;
                    Notify(Loc("按 Esc 可取消设置。", "Press Esc to cancel."), 4f);
                }
            }
            if (GUILayout.Button(Loc("清除", "Clear"), PanelTheme.Mini, GUILayout.Width(46f), GUILayout.Height(21f)) && setter != null)
            {
                setter(KeyCode.None);
            }
            GUILayout.EndHorizontal();
            if (!string.IsNullOrEmpty(hint))
            {
                GUILayout.Label(hint, PanelTheme.Hint);
            }
        }

        /// <summary>
        /// This row leaves _captureSetter as it is, but HandleKeyCapture checks _comboSetter first,
        /// so the combo setter receives the key. Clear writes an empty string.
        /// </summary>
        protected void KeyComboBindRow(string label, string current, Action<string> setter, object token, string hint = null)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label(label, PanelTheme.Sub, GUILayout.Width(132f));
            bool waiting = _captureToken != null && _captureToken == token;
            string shown = waiting
                ? Loc("请按下组合键…", "Press a combo...")
                : KeyComboUtil.Pretty(current);
            if (GUILayout.Button(shown, waiting ? PanelTheme.ChipOn : PanelTheme.Button, GUILayout.Width(140f), GUILayout.Height(21f)))
            {
                if (waiting)
                {
                    CancelCapture();
                }
                else
                {
                    _comboSetter = setter;
                    _captureToken = token;
                    GUIUtility.keyboardControl = 0;
                    Notify(Loc("可按住 Ctrl/Alt/Shift 再按主键；按 Esc 取消。", "Hold Ctrl/Alt/Shift then press a key; Esc cancels."), 4f);
                }
            }
            if (GUILayout.Button(Loc("清除", "Clear"), PanelTheme.Mini, GUILayout.Width(46f), GUILayout.Height(21f)) && setter != null)
            {
                setter(string.Empty);
            }
            GUILayout.EndHorizontal();
            if (!string.IsNullOrEmpty(hint))
            {
                GUILayout.Label(hint, PanelTheme.Hint);
            }
        }

        /// <summary>
        /// Only a KeyDown with a real keyCode ends the capture. In combo mode, pressing a modifier
        /// alone is ignored so it can be held; plain Escape cancels, and Escape with a modifier is
        /// bound as a combo. In single-key mode, Escape cancels and any other key is bound.
        /// </summary>
        private void HandleKeyCapture()
        {
            if (_captureToken == null)
            {
                return;
            }
            Event e = Event.current;
            if (e == null || e.type != EventType.KeyDown)
            {
                return;
            }
            KeyCode pressed = e.keyCode;
            if (pressed == KeyCode.None)
            {
                return;
            }

            if (_comboSetter != null)
            {
                if (KeyComboUtil.IsModifierKey(pressed))
                {
                    return;
                }
                if (pressed == KeyCode.Escape && !HasAnyModifier(e))
                {
                    Notify(Loc("已取消按键设置。", "Key binding cancelled."));
                }
                else
                {
                    // Each modifier counts if either the event flag or KeyComboUtil reports it
                    // held.
                    bool ctrl = e.control || KeyComboUtil.HeldCtrl();
                    bool alt = e.alt || KeyComboUtil.HeldAlt();
                    bool shift = e.shift || KeyComboUtil.HeldShift();
                    bool meta = e.command || KeyComboUtil.HeldMeta();
                    string combo = KeyComboUtil.Format(ctrl, alt, shift, meta, pressed);
                    _comboSetter?.Invoke(combo);
                    Notify(Loc("已设置为 ", "Set to ") + combo);
                }
            }
            else if (pressed == KeyCode.Escape)
            {
                Notify(Loc("已取消按键设置。", "Key binding cancelled."));
            }
            else
            {
                _captureSetter?.Invoke(pressed);
                Notify(Loc("已设置为 ", "Set to ") + pressed.ToString());
            }

            // Capture ends after any handled key, and the event is consumed so the window does not
            // act on it too.
            CancelCapture();
            e.Use();
        }

        private static bool HasAnyModifier(Event e)
        {
            // Used only to tell a plain Escape, which cancels, from Escape pressed with a
            // modifier.
            return e.control || e.alt || e.shift || e.command || KeyComboUtil.HeldCtrl() || KeyComboUtil.HeldAlt() || KeyComboUtil.HeldShift() || KeyComboUtil.HeldMeta();
        }

        private void CancelCapture()
        {
            _captureSetter = null;
            _comboSetter = null;
            _captureToken = null;
        }
    }
}
