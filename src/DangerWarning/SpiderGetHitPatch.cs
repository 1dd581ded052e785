/*
 * A Harmony postfix on Spider.GetHit that passes the raycast result the method returned to
 * SpiderLineHost while the spider line feature is enabled.
 */
using HarmonyLib;
using UnityEngine;

namespace DangerWarning
{
    [HarmonyPatch(typeof(Spider), "GetHit")]
    internal static class SpiderGetHitPatch
    {
        [HarmonyPostfix]
        private static void Postfix(Spider __instance, RaycastHit __result)
        {
            if (!SpiderLineConfig.IsEnabled || __instance == null) return;
            SpiderLineHost.ApplyHit(__instance, __result);
        }
    }
}
