/*
 * Provides the shared settings and input layer for an in-game control panel used by BepInEx
 * plugins. KeyComboUtil converts strings like "Ctrl+Shift+K" from a string ConfigEntry into
 * KeyCombo values and back, and checks them against Unity Input each frame, requiring the held
 * modifiers to match exactly. L chooses Chinese or English panel text from a bool entry that
 * ModConfigBase.BindStandardMenu passes to it. MenuWindowHost drives the game's MenuWindow by
 * reflection, so input blocking and cursor display follow the panel. ModConfigBase registers the
 * menu, panel-geometry and color entries; its load and save helpers fall back to defaults until
 * BindStandardMenu has run.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;

namespace StandardMenu
{
    // ---------------------------------------------------------------
    // 标准化按键结构与序列化工具
    // ---------------------------------------------------------------
    // 一个比 KeyCode + bool 元组更安全的"按键 + 组合键"标识。Key 为 0
    // （KeyCode.None）时表示未绑定，任何场合下都不匹配；Ctrl / Alt /
    // Shift / Meta 之间相互独立，调用方应用 ModifiersMatch()
    // 来检查"当前按住的修饰键集合"是否恰好等于"绑定的修饰键集合"。
    //
    // Meta 对应 Unity KeyCode 中的 LeftMeta / RightMeta（macOS 上的 Cmd）。
    public struct KeyCombo
    {
        /// <summary>
        /// Main key. The default KeyCode.None, also produced by Parse when no key token is
        /// recognized, makes the whole combo inert.
        /// </summary>
        public KeyCode Key;
        public bool Ctrl;
        public bool Alt;
        public bool Shift;
        public bool Meta;

        /// <summary>
        /// True if at least one modifier flag is set. It does not affect matching, because
        /// ModifiersMatch compares all four flags regardless.
        /// </summary>
        public bool HasModifiers => Ctrl || Alt || Shift || Meta;
        /// <summary>
        /// Down and Held check this first, so an unbound combo never reaches Input.GetKeyDown or
        /// Input.GetKey.
        /// </summary>
        public bool IsValid => Key != KeyCode.None;
    }

    // 把 KeyCombo 与"可写到 BepInEx ConfigFile 里"的字符串表示互转，
    // 同时把 Unity KeyDown / KeyHold 检测封装成 KeyComboUtil.Down(combo) / KeyComboUtil.Held(combo)，
    // 让 MonoBehaviour 只需关心"逻辑键是否绑定 / 当前是否触发"，不再需要散落的 GetKey
    // 硬编码。
    public static class KeyComboUtil
    {
        /// <summary>
        /// Splits on '+' and reads the tokens in any order, ignoring case. Modifier names set
        /// flags, and any token that parses as a KeyCode becomes Key. Example: " ctrl + shift + k "
        /// gives Ctrl and Shift true with Key = K. Formatting that result produces "Ctrl+Shift+K".
        /// </summary>
        public static KeyCombo Parse(string text)
        {
            KeyCombo combo = new KeyCombo { Key = KeyCode.None };
            // Null or empty text means unbound. This matches the convention that an empty config
            // value leaves the menu key unassigned.
            if (string.IsNullOrEmpty(text))
            {
                return combo;
            }

            string[] tokens = text.Split('+');
            for (int i = 0; i < tokens.Length; i++)
            {
                string token = tokens[i].Trim();
                // Skips empty pieces from input like "Ctrl++K" or a trailing '+', so they neither
                // fail nor reset anything.
                if (token.Length == 0)
                {
                    continue;
                }

                // Modifier names are handled before Enum.Parse is tried. That keeps a token such
                // as "Shift" as a flag and never turns it into a main key.
                if (IsModifierName(token))
                {
                    // Flags are OR-ed, so a repeated modifier ("Ctrl+Control+K") is harmless. Each
                    // token can set only the flag it names.
                    combo.Ctrl |= EqualsIgnoreCase(token, "ctrl") || EqualsIgnoreCase(token, "control");
                    combo.Alt |= EqualsIgnoreCase(token, "alt");
                    combo.Shift |= EqualsIgnoreCase(token, "shift");
                    combo.Meta |= EqualsIgnoreCase(token, "meta") || EqualsIgnoreCase(token, "win") ||
                                  EqualsIgnoreCase(token, "cmd") || EqualsIgnoreCase(token, "command");
                    continue;
                }

                // Tokens that match neither a modifier nor a KeyCode are silently dropped. If
                // several key tokens appear, the last one that parses wins, so "A+B" gives Key =
                // B.
                if (TryParseKey(token, out KeyCode key))
                {
                    combo.Key = key;
                }
            }

            return combo;
        }

        // 把 KeyCombo 序列化成 "Ctrl+Alt+Shift+Meta+KeyName" 形式，用于显示
        // 和写 BepInEx ConfigEntry（写入前要先 Format 才能放进字符串配置项）。
        // 解析时 Parse 不区分大小写。
        public static string Format(KeyCombo combo)
        {
            // An unbound combo formats to an empty string, even if modifier flags are set. Parsing
            // that string back gives an unbound combo.
            if (combo.Key == KeyCode.None)
            {
                return string.Empty;
            }

            // Modifiers are always written in the fixed order Ctrl, Alt, Shift, Meta. The main key
            // goes last as its enum name, so the output parses back to the same flags and key.
            string prefix = string.Empty;
            if (combo.Ctrl)
            {
                prefix += "Ctrl+";
            }
            if (combo.Alt)
            {
                prefix += "Alt+";
            }
            if (combo.Shift)
            {
                prefix += "Shift+";
            }
            if (combo.Meta)
            {
                prefix += "Meta+";
            }
            return prefix + combo.Key;
        }

        // 把 (Ctrl, Alt, Shift, Meta, KeyCode) 五件套直接序列化，
        // 给调用方少绕一层结构体。
        public static string Format(bool ctrl, bool alt, bool shift, bool meta, KeyCode key)
        {
            // Builds a temporary KeyCombo and reuses the single-argument Format, so both overloads
            // give identical text.
            return Format(new KeyCombo { Key = key, Ctrl = ctrl, Alt = alt, Shift = shift, Meta = meta });
        }

        // 未绑定时返回"未绑定"字面值，让状态栏 / 配置文件都有非空文本可读。
        public static string Pretty(string text)
        {
            // Only changes what is displayed. The stored config value stays empty, and Parse still
            // treats it as unbound.
            return string.IsNullOrEmpty(text) ? "未绑定" : text;
        }

        // 判断按键是否为修饰键（Shift / Ctrl / Alt / Meta 的左右变体）。
        public static bool IsModifierKey(KeyCode key)
        {
            // Relies on Unity's KeyCode numbering, which places the left and right Shift, Control,
            // Alt and Meta keys contiguously between RightShift and LeftMeta.
            if ((int)key >= (int)KeyCode.RightShift && (int)key <= (int)KeyCode.LeftMeta)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Each Held* helper treats the left and right variants as the same modifier. A binding
        /// cannot tell them apart.
        /// </summary>
        public static bool HeldCtrl()
        {
            return Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
        }

        public static bool HeldAlt()
        {
            return Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt);
        }

        public static bool HeldShift()
        {
            return Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
        }

        public static bool HeldMeta()
        {
            return Input.GetKey(KeyCode.LeftMeta) || Input.GetKey(KeyCode.RightMeta);
        }

        // 当前按住的修饰键集合是否和绑定完全一致；
        // 这样 Ctrl+K 与单独 K 不会触发到同一个监听。
        public static bool ModifiersMatch(KeyCombo combo)
        {
            // Every flag must equal the live state in both directions. A binding of plain K fails
            // while Ctrl is held, and Ctrl+K fails if Shift is also held.
            return HeldCtrl() == combo.Ctrl
                && HeldAlt() == combo.Alt
                && HeldShift() == combo.Shift
                && HeldMeta() == combo.Meta;
        }

        // 单帧触发：当绑定的 Key 与当前按住的修饰键都满足、且恰好在本帧按下主键时返回 true。
        public static bool Down(KeyCombo combo)
        {
            // Input.GetKeyDown is true only on the frame the main key goes down. Pressing the
            // modifiers after the main key therefore never fires. The main key must come last,
            // with the modifiers already held.
            return combo.IsValid && Input.GetKeyDown(combo.Key) && ModifiersMatch(combo);
        }

        // 每帧持续检测：与 GetKey 行为一致；
        // 文本输入框这类需要屏蔽快捷键的场景在调用前自行处理。
        public static bool Held(KeyCombo combo)
        {
            // True on every frame that the main key and the exact modifier set are held. Callers
            // can time this for long-press handling, as the "长按秒数" setting requires.
            return combo.IsValid && Input.GetKey(combo.Key) && ModifiersMatch(combo);
        }

        /// <summary>
        /// Must list the same names that Parse checks. A name missing here would reach TryParseKey
        /// instead and could be read as a main key or dropped.
        /// </summary>
        private static bool IsModifierName(string token)
        {
            return EqualsIgnoreCase(token, "ctrl") || EqualsIgnoreCase(token, "control") ||
                   EqualsIgnoreCase(token, "alt") ||
                   EqualsIgnoreCase(token, "shift") ||
                   EqualsIgnoreCase(token, "meta") || EqualsIgnoreCase(token, "win") ||
                   EqualsIgnoreCase(token, "cmd") || EqualsIgnoreCase(token, "command");
        }

        private static bool EqualsIgnoreCase(string a, string b)
        {
            // Ordinal, culture-independent comparison. Modifier names therefore match the same way
            // under any system locale.
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        private static bool TryParseKey(string token, out KeyCode key)
        {
            try
            {
                // Enum.Parse with ignoreCase true accepts any KeyCode name in any letter case,
                // such as "f3" or "Alpha1". It throws for unknown names, and the catch below turns
                // that into false.
                key = (KeyCode)Enum.Parse(typeof(KeyCode), token, true);
                return true;
            }
            catch
            {
                // The out parameter must be assigned on every path. None is the value Parse would
                // keep anyway.
                key = KeyCode.None;
                return false;
            }
        }
    }

    // ---------------------------------------------------------------
    // 简易双语
    // ---------------------------------------------------------------
    // 只保留菜单框架自身的界面文字；各 Mod 自己的菜单条目仍由各 Mod 负责翻译。
    // 开关保存在 BepInEx 配置里，游戏内面板底部也有一个按钮可以立刻切换并写回配置。
    // ---------------------------------------------------------------
    internal static class L
    {
        /// <summary>
        /// Null until Bind is called. Until then English reads false, so the Chinese text is used.
        /// </summary>
        private static ConfigEntry<bool> _useEnglish;

        public static void Bind(ConfigEntry<bool> useEnglish)
        {
            _useEnglish = useEnglish;
        }

        /// <summary>
        /// Read live from the config entry on every call. Edits made through the config file or
        /// Toggle show up on the next draw without any cache to clear.
        /// </summary>
        public static bool English => _useEnglish != null && _useEnglish.Value;

        /// <summary>
        /// Both texts are passed at each call site. The entry only chooses between them and holds
        /// no translation table.
        /// </summary>
        public static string T(string chinese, string english)
        {
            return English ? english : chinese;
        }

        // 切换语言显示（英文 <-> 中文），并写回配置
        public static void Toggle()
        {
            // Does nothing before Bind. Otherwise it flips the value and saves the whole
            // ConfigFile immediately, so the choice survives a restart.
            if (_useEnglish == null) return;
            _useEnglish.Value = !_useEnglish.Value;
            _useEnglish.ConfigFile.Save();
        }
    }

    // ---------------------------------------------------------------
    // 菜单窗口宿主
    // ---------------------------------------------------------------
    // 借用游戏的 MenuWindow：打开时阻断玩家输入并显示鼠标，
    // 不随暂停 / UI 取消自动关闭。打开 / 关闭通过反射调用基类的非公开
    // Open / Close 方法完成。
    internal sealed class MenuWindowHost : MenuWindow
    {
        /// <summary>
        /// MethodInfo objects cached on first use and shared by every instance, since lookup only
        /// depends on the MenuWindow type.
        /// </summary>
        private static System.Reflection.MethodInfo _openMethod;
        private static System.Reflection.MethodInfo _closeMethod;

        /// <summary>
        /// These overrides make the window open only when SetActive asks, ignore pause and
        /// UI-cancel, block player input and show the cursor while open.
        /// </summary>
        public override bool openOnStart => false;
        public override bool selectOnOpen => false;
        public override bool closeOnPause => false;
        public override bool closeOnUICancel => false;
        public override bool blocksPlayerInput => true;
        public override bool showCursorWhileOpen => true;
        public override bool autoHideOnClose => true;

        // ---- 静态状态 ----
        public static MenuWindowHost Instance { get; private set; }

        /// <summary>
        /// Creates a child GameObject under host, hidden and excluded from scene saving. Each call
        /// replaces Instance, so SetActive always drives the most recently created window.
        /// </summary>
        public static MenuWindowHost Create(GameObject host)
        {
            // Parented with worldPositionStays false, so the child keeps its local defaults
            // relative to host.
            GameObject go = new GameObject("StandardMenu_MenuWindow");
            go.hideFlags = HideFlags.HideAndDontSave;
            go.transform.SetParent(host.transform, false);
            Instance = go.AddComponent<MenuWindowHost>();
            return Instance;
        }

        // 切换菜单窗口的打开状态；反射调用失败时只记录警告。
        public static void SetActive(bool active)
        {
            // Before Create has run, this is a no-op, so callers can toggle the menu at any time.
            if (Instance == null)
            {
                return;
            }

            try
            {
                if (active)
                {
                    // Checking isOpen first keeps repeated SetActive(true) calls from running Open
                    // again on an already open window. The close branch below does the same for
                    // Close.
                    if (!Instance.isOpen)
                    {
                        if (_openMethod == null)
                        {
                            // Looks up the non-public instance method "Open" declared on
                            // MenuWindow. If it is not found, the ?. on the next line skips the
                            // call without any warning.
                            _openMethod = typeof(MenuWindow).GetMethod("Open",
                                System.Reflection.BindingFlags.Instance |
                                System.Reflection.BindingFlags.NonPublic);
                        }
                        _openMethod?.Invoke(Instance, null);
                    }
                }
                else if (Instance.isOpen)
                {
                    if (_closeMethod == null)
                    {
                        _closeMethod = typeof(MenuWindow).GetMethod("Close",
                            System.Reflection.BindingFlags.Instance |
                            System.Reflection.BindingFlags.NonPublic);
                    }
                    _closeMethod?.Invoke(Instance, null);
                }
            }
            catch (Exception ex)
            {
                // Reflection failures, including exceptions thrown inside Open or Close, are
                // caught here. The caller's frame continues and only a warning is logged.
                UnityEngine.Debug.LogWarning($"[StandardMenu] 切换菜单窗口状态失败：{ex.Message}");
            }
        }
    }

    // ---------------------------------------------------------------
    // 面板窗口矩形（可序列化），与 Rect 互相隐式转换
    // ---------------------------------------------------------------
    [Serializable]
    public struct PanelRectData
    {
        /// <summary>
        /// Plain public float fields, marked Serializable so the rectangle can be serialized, with
        /// implicit conversions to and from Unity's Rect.
        /// </summary>
        public float x;
        public float y;
        public float width;
        public float height;

        /// <summary>
        /// Both conversions copy all four fields unchanged, so a Rect converted to PanelRectData
        /// and back is identical.
        /// </summary>
        public static implicit operator Rect(PanelRectData d)
        {
            return new Rect(d.x, d.y, d.width, d.height);
        }

        public static implicit operator PanelRectData(Rect r)
        {
            return new PanelRectData { x = r.x, y = r.y, width = r.width, height = r.height };
        }
    }

    // ---------------------------------------------------------------
    // 配置基类
    // ---------------------------------------------------------------
    // ConfigEntry<T> 配置基类。各 Mod 插件的菜单配置继承它：
    //   - 菜单按键、总开关、界面语言、面板外观、打开方式与配色都在基类 BindStandardMenu() 里绑定；
    //   - 菜单按键的类型为 ConfigEntry<string> 而非 KeyCombo，用 KeyComboUtil 解析；
    //   - 派生类统一调用 BindStandardMenu 一处即可注册全部配置项。
    // ---------------------------------------------------------------
    public abstract class ModConfigBase
    {
        /// <summary>
        /// Set by BindStandardMenu. Until then Save does nothing, and the panel helpers below
        /// return defaults.
        /// </summary>
        protected ConfigFile _file;

        public abstract void Init(ConfigFile config);
        public void Save() { _file?.Save(); }

        // 一键配色：各 Mod 重写这些默认值即可，菜单与"一键配色"会自动跟随这套颜色
        public virtual string DefWindowBg => "#15171C";
        public virtual string DefTitleBar => "#21252E";
        public virtual string DefNavBg => "#1A1D24";
        public virtual string DefCardBg => "#1E222A";
        public virtual string DefCardEdge => "#39404E";
        public virtual string DefButtonBg => "#272C36";
        public virtual string DefFieldBg => "#101318";
        public virtual string DefAccent => "#FFC94D";
        public virtual string DefTextMain => "#E8EAEF";
        public virtual string DefTextSub => "#C3CAD6";
        public virtual string DefTextHint => "#A6AFBE";
        public virtual string DefOk => "#74D69A";
        public virtual string DefWarn => "#F2A65A";
        public virtual string DefBad => "#EB6B6B";
        public virtual string DefVideoBorder => "#0A0D12";

        // 菜单框架自己的配置项
        public ConfigEntry<string> MenuKey { get; protected set; }
        public ConfigEntry<bool> MasterEnabled { get; protected set; }

        /// <summary>
        /// 0 toggles the menu on a short press, and 1 requires holding for MenuLongPressSeconds.
        /// The range keeps any other value out.
        /// </summary>
        public ConfigEntry<int> MenuOpenMode { get; protected set; }
        public ConfigEntry<float> MenuLongPressSeconds { get; protected set; }

        // 面板外观（所有接入本菜单的 Mod 共用的全局设置）
        public ConfigEntry<float> PanelScale { get; protected set; }
        public ConfigEntry<float> PanelRectX { get; protected set; }
        public ConfigEntry<float> PanelRectY { get; protected set; }
        public ConfigEntry<float> PanelRectW { get; protected set; }
        public ConfigEntry<float> PanelRectH { get; protected set; }

        // 配色（"配色"配置分组）
        public ConfigEntry<string> ColorWindowBg { get; protected set; }
        public ConfigEntry<string> ColorTitleBar { get; protected set; }
        public ConfigEntry<string> ColorNavBg { get; protected set; }
        public ConfigEntry<string> ColorCardBg { get; protected set; }
        public ConfigEntry<string> ColorCardEdge { get; protected set; }
        public ConfigEntry<string> ColorButtonBg { get; protected set; }
        public ConfigEntry<string> ColorFieldBg { get; protected set; }
        public ConfigEntry<string> ColorAccent { get; protected set; }
        public ConfigEntry<string> ColorTextMain { get; protected set; }
        public ConfigEntry<string> ColorTextSub { get; protected set; }
        public ConfigEntry<string> ColorTextHint { get; protected set; }
        public ConfigEntry<string> ColorOk { get; protected set; }
        public ConfigEntry<string> ColorWarn { get; protected set; }
        public ConfigEntry<string> ColorBad { get; protected set; }
        public ConfigEntry<string> ColorVideoBorder { get; protected set; }

        // ---- 统一绑定（自动完成菜单套件配置注册）----
        protected void BindStandardMenu(ConfigFile config, string modName, string defaultMenuKey = "F3")
        {
            _file = config;

            string section = "菜单";
            string panel = "面板";
            // BepInEx Bind returns the existing entry value when the key is already in the file.
            // defaultMenuKey therefore only takes effect on first creation.
            MenuKey = config.Bind(section, "菜单按键", defaultMenuKey,
                "打开/关闭控制面板的按键，支持组合键，例如 F3、Alt+P、Ctrl+Shift+K。留空表示未绑定，只能靠面板上的 × 关闭。");
            MasterEnabled = config.Bind(section, "启用", true,
                "总开关。关闭后蜘蛛红线、秃鹫光柱与预警、青蛙光柱、孢子炸弹高亮全部停用。");

            // 界面语言：面板界面本身的中英文文字由菜单框架统一处理
            L.Bind(config.Bind(section, "界面语言（英文）", false,
                "面板界面是否使用英文。也可在面板底部一键切换中英文。"));

            // 面板外观
            PanelScale = config.Bind(panel, "面板缩放", 1f,
                new ConfigDescription("控制面板整体缩放（含文字）。",
                    new AcceptableValueRange<float>(0.6f, 2.5f)));

            // 窗口位置 / 尺寸
            PanelRectX = config.Bind(panel, "面板窗口 X", 28f, new ConfigDescription("面板窗口左上角 X 坐标（逻辑像素）。拖动面板后自动保存。", new AcceptableValueRange<float>(-1000f, 8192f)));
            PanelRectY = config.Bind(panel, "面板窗口 Y", 28f, new ConfigDescription("面板窗口左上角 Y 坐标（逻辑像素）。拖动面板后自动保存。", new AcceptableValueRange<float>(-1000f, 8192f)));
            // Width and height have tighter ranges than position. A saved size of 1234×200 is
            // clamped by the entry to 1100×320.
            PanelRectW = config.Bind(panel, "面板窗口宽度", 700f, new ConfigDescription("面板窗口宽度（逻辑像素）。拖动右下角调整后自动保存。", new AcceptableValueRange<float>(560f, 1100f)));
            PanelRectH = config.Bind(panel, "面板窗口高度", 560f, new ConfigDescription("面板窗口高度（逻辑像素）。拖动右下角调整后自动保存。", new AcceptableValueRange<float>(320f, 1000f)));

            // 日志
            config.Bind(section, "详细日志", false,
                "输出详细日志，便于排查问题。");

            // 菜单打开方式
            MenuOpenMode = config.Bind(section, "打开方式", 0,
                new ConfigDescription("打开/关闭菜单的方式：0 = 短按切换；1 = 长按达到秒数才切换（避免误触）。", new AcceptableValueRange<int>(0, 1)));
            MenuLongPressSeconds = config.Bind(section, "长按秒数", 1.5f,
                new ConfigDescription("长按切换菜单时需要持续按住的秒数。", new AcceptableValueRange<float>(0.2f, 3f)));

            // Colors are bound last, after the menu and panel entries.
            BindColors(config);
        }

        // 菜单的一键配色配置绑定到"配色"分组
        private void BindColors(ConfigFile config)
        {
            string section = "配色";
            // Each color is stored as a "#RRGGBB" string, with its default taken from the matching
            // virtual Def* property.
            ColorWindowBg = config.Bind(section, "窗口背景色", DefWindowBg, "控制面板窗口的底色，格式 #RRGGBB。面板「配色」页可直接调整，点「恢复默认配色」还原。");
            ColorTitleBar = config.Bind(section, "标题栏背景色", DefTitleBar, "标题栏底色，格式 #RRGGBB。面板「配色」页可直接调整，点「恢复默认配色」还原。");
            ColorNavBg = config.Bind(section, "导航栏背景色", DefNavBg, "左侧页签栏底色，格式 #RRGGBB。面板「配色」页可直接调整，点「恢复默认配色」还原。");
            ColorCardBg = config.Bind(section, "卡片背景色", DefCardBg, "内容卡片底色，格式 #RRGGBB。面板「配色」页可直接调整，点「恢复默认配色」还原。");
            ColorCardEdge = config.Bind(section, "卡片描边色", DefCardEdge, "卡片与分隔线的描边色，格式 #RRGGBB。面板「配色」页可直接调整，点「恢复默认配色」还原。");
            ColorButtonBg = config.Bind(section, "按钮背景色", DefButtonBg, "普通按钮底色（悬停/按下会自动变亮），格式 #RRGGBB。面板「配色」页可直接调整，点「恢复默认配色」还原。");
            ColorFieldBg = config.Bind(section, "输入框背景色", DefFieldBg, "输入框与滑条轨道底色，格式 #RRGGBB。面板「配色」页可直接调整，点「恢复默认配色」还原。");
            ColorAccent = config.Bind(section, "强调色", DefAccent, "关键功能色：数值、选中项、页签高亮、滑条滑块与主按钮都用它，格式 #RRGGBB。面板「配色」页可直接调整，点「恢复默认配色」还原。");
            ColorTextMain = config.Bind(section, "主文字色", DefTextMain, "标题、卡片标题、按钮等主要文字，格式 #RRGGBB。面板「配色」页可直接调整，点「恢复默认配色」还原。");
            ColorTextSub = config.Bind(section, "正文文字色", DefTextSub, "说明文字与表单标签，格式 #RRGGBB。面板「配色」页可直接调整，点「恢复默认配色」还原。");
            ColorTextHint = config.Bind(section, "小字文字色", DefTextHint, "脚注、提示、尺寸数值等小号文字，格式 #RRGGBB。面板「配色」页可直接调整，点「恢复默认配色」还原。");
            ColorOk = config.Bind(section, "正常状态色", DefOk, "「显示中」「已开启」等正常状态，格式 #RRGGBB。面板「配色」页可直接调整，点「恢复默认配色」还原。");
            ColorWarn = config.Bind(section, "警告状态色", DefWarn, "「未在局内」「已达上限」等提醒，格式 #RRGGBB。面板「配色」页可直接调整，点「恢复默认配色」还原。");
            ColorBad = config.Bind(section, "错误状态色", DefBad, "异常与危险操作的文字，格式 #RRGGBB。面板「配色」页可直接调整，点「恢复默认配色」还原。");
            ColorVideoBorder = config.Bind(section, "小窗描边色", DefVideoBorder, "屏幕上小窗四周的描边与小窗标签底色，格式 #RRGGBB。面板「配色」页可直接调整，点「恢复默认配色」还原。");
        }

        // 窗口外观配置；恢复到默认尺寸/位置时返回 null 让面板套用默认快照。
        public Rect? LoadPanelRect()
        {
            // Returns null before BindStandardMenu has run, just as it does for the untouched
            // default rectangle.
            if (PanelRectX == null || PanelRectY == null || PanelRectW == null || PanelRectH == null)
            {
                return null;
            }
            float x = PanelRectX.Value;
            float y = PanelRectY.Value;
            float w = PanelRectW.Value;
            float h = PanelRectH.Value;
            // 从未拖动/缩放过：与默认一致就不带出去，让面板自己套默认快照
            if (Mathf.Approximately(x, 28f) && Mathf.Approximately(y, 28f) &&
                Mathf.Approximately(w, 700f) && Mathf.Approximately(h, 560f))
            {
                return null;
            }
            return new Rect(x, y, w, h);
        }

        public void SavePanelRect(Rect rect)
        {
            // Only PanelRectX is null-checked. All four entries are set together in
            // BindStandardMenu, so one check stands for all of them.
            if (PanelRectX == null) return;
            // Rounds to whole logical pixels before storing. A width of 700.4 is saved as 700, and
            // the entry's range clamps any result that falls outside it.
            PanelRectX.Value = Mathf.Round(rect.x);
            PanelRectY.Value = Mathf.Round(rect.y);
            PanelRectW.Value = Mathf.Round(rect.width);
            PanelRectH.Value = Mathf.Round(rect.height);
            // 立刻写回 INI：窗口位置 / 宽高被调整后即刻落盘，重启游戏后自动还原
            Save();
        }
        public float LoadPanelScale()
        {
            // Returns 1 before BindStandardMenu. Otherwise it clamps to the same 0.6–2.5 range the
            // entry declares.
            if (PanelScale == null) return 1f;
            return Mathf.Clamp(PanelScale.Value, 0.6f, 2.5f);
        }

        public void SavePanelScale(float value)
        {
            if (PanelScale == null) return;
            // Rounds to two decimals, then clamps. For example, 1.234 becomes round(123.4) / 100 =
            // 1.23, and 3.0 becomes 2.5. It then writes the file immediately, just like
            // SavePanelRect.
            PanelScale.Value = Mathf.Clamp(Mathf.Round(value * 100f) / 100f, 0.6f, 2.5f);
            Save();
        }

        // ---------------------------------------------------------------
        // 日志钩子
        // ---------------------------------------------------------------
        // 默认不输出；派生类可覆盖这两个方法并接到自己的 logger。
        public virtual void Log(string message) { }
        public virtual void Warn(string message) { }
    }
}
