using BepInEx.Configuration;
using UnityEngine;

namespace DangerWarning;

/// <summary>
/// Wires this mod's settings into the standard F3 menu through
/// <see cref="StandardMenu.ModConfigBase"/>.
/// </summary>
internal sealed class DangerWarningConfig : StandardMenu.ModConfigBase
{
    public static DangerWarningConfig Instance { get; private set; }

    public override void Init(ConfigFile config)
    {
        // DangerWarningHost reads Instance, which stays null until Init runs.
        Instance = this;
        BindStandardMenu(config, "DangerWarning", "F3");

        // The whole-mod switch is user-facing; the features consult it through GeneralConfig.
        GeneralConfig.AttachMaster(MasterEnabled);
    }
}
