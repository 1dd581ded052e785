using UnityEngine;

namespace DangerWarning;

/// <summary>
/// The currently displayed dive warning: the target of the most recent qualifying
/// dive, show-only (no click/input/interaction), cleared by time.
///
/// A newer dive overwrites the target and resets the timer.
/// </summary>
internal static class CondorWarningState
{
    private static string _target;
    private static float _until;

    // Bumped on every Set so the HUD knows when to rebuild its rich-text string.
    private static int _version;

    public static bool Active
    {
        // Unscaled time keeps the display length unaffected by timeScale. A zero _until, after
        // Clear, means inactive.
        get { return _until > 0f && Time.unscaledTime < _until; }
    }

    public static string Target
    {
        get { return _target; }
    }

    public static int Version
    {
        get { return _version; }
    }

    public static void Set(string target, float seconds)
    {
        _target = target;
        _until = Time.unscaledTime + seconds;
        // Bumped even for a repeat target, so the HUD rebuilds its text.
        _version++;
    }

    public static void Clear()
    {
        _until = 0f;
        _target = null;
    }
}
