/*
 * Runs the DangerWarning settings panel. Awake builds the panel and menu window and hooks up
 * palette sync. Every Update polls the menu key, ticks the panel and shows the menu window only
 * while the panel is visible. OnGUI draws the panel and logs exceptions as warnings rather than
 * letting them escape. The key toggles the panel either on press (mode 0) or after being held for
 * a set time.
 */
using StandardMenu;
using UnityEngine;

namespace DangerWarning;

/// <summary>
/// Owns the F3 panel and its menu window (see <see cref="MenuWindowHost"/>).
/// </summary>
internal sealed class DangerWarningHost : MonoBehaviour
{
    private DangerWarningPanel _panel;
    private float _menuHoldTime;
    /// <summary>
    /// Set once a long press has toggled the panel, so holding on does not toggle it again until
    /// the key is released.
    /// </summary>
    private bool _menuConsumed;

    private void Awake()
    {
        _panel = new DangerWarningPanel();
        MenuWindowHost.Create(gameObject);
        StandardPalette.Initialize(DangerWarningConfig.Instance);
        PanelTheme.PaletteSync = StandardPalette.Sync;
    }

    private void Update()
    {
        HandleMenuKey();
        _panel.Tick();
        MenuWindowHost.SetActive(_panel.Visible);
    }

    /// <summary>
    /// Polled every frame; supports quick-press and long-press opening. Ignored while
    /// the panel is capturing a rebind key.
    /// </summary>
    private void HandleMenuKey()
    {
        DangerWarningConfig config = DangerWarningConfig.Instance;
        if (config == null || config.MenuKey == null || _panel.IsCapturingKey)
        {
            // Clearing the hold state stops a rebind capture or missing key from leaving a
            // half-counted long press behind.
            _menuHoldTime = 0f;
            _menuConsumed = false;
            return;
        }

        KeyCombo combo = KeyComboUtil.Parse(config.MenuKey.Value);
        if (!combo.IsValid)
        {
            _menuHoldTime = 0f;
            _menuConsumed = false;
            return;
        }

        // Missing entries fall back to quick-press mode and a 1.5-second hold.
        int mode = config.MenuOpenMode != null ? config.MenuOpenMode.Value : 0;
        float needed = config.MenuLongPressSeconds != null ? config.MenuLongPressSeconds.Value : 1.5f;

        if (mode == 0)
        {
            // Quick press.
            if (KeyComboUtil.Down(combo))
            {
                _panel.Toggle();
            }

            return;
        }

        // Hold time counts in unscaled time, so pausing the game does not stretch it: e.g. at 60
        // fps a 1.5 s threshold is met after about 90 frames.
        if (KeyComboUtil.Held(combo))
        {
            _menuHoldTime += Time.unscaledDeltaTime;
            if (_menuHoldTime >= needed && !_menuConsumed)
            {
                _panel.Toggle();
                _menuConsumed = true;
            }
        }
        else
        {
            _menuHoldTime = 0f;
            _menuConsumed = false;
        }
    }

    private void OnGUI()
    {
        try
        {
            _panel.Draw();
        }
        catch (System.Exception ex)
        {
            Debug.LogWarning("[DangerWarning] 面板异常：" + ex.Message);
        }
    }

    private void OnDestroy()
    {
        MenuWindowHost.SetActive(false);
        _panel?.Close();
    }
}
