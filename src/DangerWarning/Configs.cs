/*
 * GeneralConfig keeps the master switch and the map-check switch as plain bool copies of their
 * config entries. Refresh copies the entries into those bools, and a missing entry counts as on.
 * Hotkey turns a combo string such as "Ctrl+Shift+F5" into a main key plus a set of modifiers. It
 * parses only when the string changes, and Pressed reports true on the frame the main key goes
 * down while exactly the listed modifiers are held.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace DangerWarning
{
    /// <summary>
    /// 总开关与地图判断开关。总开关为 false 时所有子功能共用的判定口同时熄火，
    /// 但各子功能自己的开关保持原值，重新打开后恢复原来的状态。
    /// </summary>
    internal static class GeneralConfig
    {
        public static ConfigEntry<bool> Enabled;
        public static ConfigEntry<bool> MapCheck;

        // 子功能每帧读取的本地字段，热路径里避免反复去读配置对象
        private static bool _enabled = true;
        private static bool _mapCheck = true;

        public static bool IsEnabled => _enabled;
        public static bool MapCheckEnabled => _mapCheck;

        /// <summary>
        /// Swaps in the master entry from outside and updates the cache at once. A null entry
        /// leaves the master switch permanently on.
        /// </summary>
        public static void AttachMaster(ConfigEntry<bool> master)
        {
            Enabled = master;
            _enabled = master == null || master.Value;
        }

        /// <summary>
        /// Needs to run after every config change, because IsEnabled and MapCheckEnabled return
        /// only the cached bools.
        /// </summary>
        public static void Refresh()
        {
            _enabled = Enabled == null || Enabled.Value;
            _mapCheck = MapCheck == null || MapCheck.Value;
        }

        public static void BindAll(ConfigFile config)
        {
            MapCheck = config.Bind("General", "Map Check", true,
                "地图判断：开启后只在可能出现对应对象的地图上运行需要持续扫描的功能（孢子炸弹=雨林与森蕈，青蛙光柱=雾沼），省去无效地图上的开销；关闭后无视地图始终运行。蜘蛛线与秃鹫线由敌人自身驱动，没敌人时本就不会运行，因此不受此开关影响");
            // At this point Enabled is still null unless AttachMaster ran earlier, so _enabled
            // comes out true.
            Refresh();
        }
    }

    internal static class Hotkey
    {
        /// <summary>
        /// The last combo string that was parsed. A different string, compared ordinally, triggers
        /// a new Parse, so an unchanged string costs one comparison per call.
        /// </summary>
        private static string _combo;
        private static KeyCode _main = KeyCode.None;
        private static bool _ctrl;
        private static bool _alt;
        private static bool _shift;
        private static bool _valid;

        /// <summary>
        /// Example: for "Ctrl+F5", F5 must go down this frame with either Ctrl held and neither Alt
        /// nor Shift held. Holding Shift as well makes it return false. An empty or null combo is
        /// never pressed.
        /// </summary>
        public static bool Pressed(string combo)
        {
            if (string.IsNullOrEmpty(combo)) return false;
            if (!string.Equals(combo, _combo, System.StringComparison.Ordinal))
            {
                Parse(combo);
                _combo = combo;
            }
            if (!_valid) return false;
            if (HeldCtrl() != _ctrl || HeldAlt() != _alt || HeldShift() != _shift) return false;
            return Input.GetKeyDown(_main);
        }

        /// <summary>
        /// All parsed state is reset first, so a failed parse leaves _valid false. An unknown token
        /// stops parsing at once. When several key tokens appear, the last one wins. Empty tokens,
        /// as in "Ctrl++F", are skipped.
        /// </summary>
        private static void Parse(string combo)
        {
            _main = KeyCode.None;
            _ctrl = false;
            _alt = false;
            _shift = false;
            _valid = false;
            string[] parts = combo.Split('+');
            foreach (string raw in parts)
            {
                string token = raw.Trim();
                if (token.Length == 0) continue;
                if (Same(token, "Ctrl") || Same(token, "Control"))
                {
                    _ctrl = true;
                }
                else if (Same(token, "Alt"))
                {
                    _alt = true;
                }
                else if (Same(token, "Shift"))
                {
                    _shift = true;
                }
                else if (System.Enum.TryParse(token, true, out KeyCode main))
                {
                    _main = main;
                }
                else
                {
                    _main = KeyCode.None;
                    return;
                }
            }
            // A combo made only of modifiers, such as "Ctrl+Shift", has no main key and never
            // fires.
            _valid = _main != KeyCode.None;
        }

        private static bool Same(string a, string b) =>
            string.Equals(a, b, System.StringComparison.OrdinalIgnoreCase);

        private static bool HeldCtrl() => Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
        private static bool HeldAlt() => Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt);
        private static bool HeldShift() => Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
    }
}
