using System;
using BepInEx.Logging;
using HarmonyLib;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace DangerWarning;

/// <summary>
/// Postfix on <c>Condor.Swoop(Character)</c>, where a condor commits to a
/// dive, which raises the on-screen warning when this mod should warn.
/// </summary>
[HarmonyPatch(typeof(Condor), "Swoop")]
internal static class CondorSwoopPatch
{
    /// <summary>
    /// Runs after Swoop returns. The parameter name "character" must match Swoop's parameter so
    /// Harmony can pass it in.
    /// </summary>
    private static void Postfix(Condor __instance, Character character)
    {
        CondorWarning.Notify(__instance, character);
    }
}

/// <summary>
/// Decides whether a committed dive should show the warning, then tells the HUD.
///
/// The decision uses which <see cref="Character"/> the condor locked onto, whether
/// that is us, and where both of us are. The target's photon nick is only looked up
/// once the warning is going to be shown.
/// </summary>
internal static class CondorWarning
{
    private static ManualLogSource _log;
    private static bool _loggedError;

    public static void Init(ManualLogSource log)
    {
        _log = log;
    }

    public static void Notify(Condor condor, Character victim)
    {
        try
        {
            NotifyCore(condor, victim);
        }
        catch (Exception ex)
        {
            // Only the first exception is logged. None ever reach Swoop.
            if (!_loggedError && _log != null)
            {
                _loggedError = true;
                _log.LogError("[DangerWarning] 秃鹫预警异常：" + ex);
            }
        }
    }

    private static void NotifyCore(Condor condor, Character victim)
    {
        if (!CondorWarningConfig.Active || condor == null || victim == null)
        {
            return;
        }

        // Target scope: OnlyMe ignores dives at other players.
        bool mine = victim.IsLocal;
        if (CondorWarningConfig.TargetMode.Value == CondorWarningConfig.Target.OnlyMe && !mine)
        {
            return;
        }

        // Distance cap, but never suppress a warning for ourselves.
        if (!mine && CondorWarningConfig.Range.Value == CondorWarningConfig.Scope.Nearby)
        {
            // With no local character, distance can't be measured, so dives at other players are
            // dropped.
            Character me = Character.localCharacter;
            if (me == null)
            {
                return;
            }

            // Measured between the two characters' centers.
            if (Vector3.Distance(me.Center, victim.Center) > CondorWarningConfig.NearbyDistance.Value)
            {
                return;
            }
        }

        string target;
        if (mine)
        {
            // The local player is shown with a fixed word instead of their nickname.
            target = "你";
        }
        else
        {
            // Sanitize runs before Truncate, so removed brackets don't count toward the length
            // limit.
            target = Truncate(Sanitize(GetPlayerName(victim)), CondorWarningConfig.NameLength.Value);
        }

        CondorWarningState.Set(target, CondorWarningConfig.Duration.Value);
    }

    private static string GetPlayerName(Character character)
    {
        try
        {
            PhotonView pv = character.photonView;
            Player player = pv != null ? pv.Owner : null;
            string name = player != null ? player.NickName : null;
            if (!string.IsNullOrEmpty(name))
            {
                return name;
            }
        }
        catch
        {
        }

        // Fallback label when the view, owner or nickname is missing, or the lookup throws.
        return "其他玩家";
    }

    /// <summary>
    /// The HUD draws with rich text on. A nick containing "&lt;color=#f00&gt;" would
    /// otherwise colour — or, if malformed, swallow — the rest of the line.
    /// </summary>
    private static string Sanitize(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return value;
        }

        if (value.IndexOf('<') < 0 && value.IndexOf('>') < 0)
        {
            return value;
        }

        return value.Replace("<", string.Empty).Replace(">", string.Empty);
    }

    private static string Truncate(string value, int max)
    {
        // A max of zero or less means no limit.
        if (string.IsNullOrEmpty(value) || max <= 0 || value.Length <= max)
        {
            return value;
        }

        int cut = max;

        // Do not split a surrogate pair.
        if (char.IsHighSurrogate(value[cut - 1]))
        {
            cut--;
        }

        return value.Substring(0, cut);
    }
}
