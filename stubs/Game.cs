// Stand-in for the game's own classes that the mod reads and patches: the condor, the spider, the
// characters, the mobs, the map and its biome, the layer helpers and the menu window base.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;
using Zorro.Core;

/// <summary>Perches until Swoop picks a character, then dives at it.</summary>
public class Condor : MonoBehaviour
{
    public enum CondorState
    {
        Perch,
        Dive
    }

    private CondorState _state;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
        _state = CondorState.Perch;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Swoop(Character character)
    {
        transform.rotation = Quaternion.LookRotation(character.Center - transform.position);
        _state = CondorState.Dive;
    }
}

/// <summary>Hangs from startPoint; each frame it casts down for the ground that it can grab.</summary>
public class Spider : MonoBehaviour
{
    public Transform startPoint;
    public float castRadius;
    public float castDistance;

    private void Update()
    {
        GetHit();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public RaycastHit GetHit()
    {
        RaycastHit hit = default;
        if (startPoint != null)
        {
            Physics.Raycast(startPoint.position, Vector3.down, out hit, castDistance, ~0, QueryTriggerInteraction.Ignore);
        }
        return hit;
    }
}

public class Character : MonoBehaviour
{
    public static Character localCharacter;

    public bool IsLocal => localCharacter == this;

    public Vector3 Center => transform.position;

    public PhotonView photonView => GetComponent<PhotonView>();
}

public class Mob : MonoBehaviour
{
}

public class FrogTongue : Mob
{
}

public class MobManager : MonoBehaviour
{
    public static MobManager instance;

    public List<Mob> mobs = new List<Mob>();

    private void Awake()
    {
        instance = this;
    }
}

public class MapHandler : Singleton<MapHandler>
{
    public enum BiomeType
    {
    }

    /// <summary>The biome the map is in; a run sets it.</summary>
    public BiomeType currentBiome;

    public static bool ExistsAndInitialized => Instance != null;

    public BiomeType GetCurrentBiome() => currentBiome;
}

public static class HelperFunctions
{
    /// <summary>Each value is the Unity layer of its kind.</summary>
    public enum LayerType
    {
        Default = 0,
        TerrainMap = 6
    }
}

public static class HelperExtensions
{
    public static LayerMask ToLayerMask(this HelperFunctions.LayerType layerType) => 1 << (int)layerType;
}

/// <summary>A menu window that opens and closes; the flags say how it behaves while open.</summary>
public class MenuWindow : MonoBehaviour
{
    public virtual bool openOnStart => true;
    public virtual bool selectOnOpen => true;
    public virtual bool closeOnPause => true;
    public virtual bool closeOnUICancel => true;
    public virtual bool blocksPlayerInput => true;
    public virtual bool showCursorWhileOpen => true;
    public virtual bool autoHideOnClose => true;

    public bool isOpen { get; private set; }

    private void Start()
    {
        if (openOnStart) Open();
    }

    protected void Open()
    {
        isOpen = true;
    }

    protected void Close()
    {
        isOpen = false;
    }
}

namespace Zorro.Core
{
    public class Singleton<T> : MonoBehaviour where T : Singleton<T>
    {
        public static T Instance { get; private set; }

        protected virtual void Awake()
        {
            Instance = (T)this;
        }
    }
}
