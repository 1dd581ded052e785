/*
 * Draws a warning beam for each condor. A Harmony postfix on Condor.Start calls SafeAttach, which
 * creates a child GameObject holding a two-point LineRenderer and a Beam component, and records it
 * in a dictionary keyed by the condor. Each frame the Beam's LateUpdate checks the config gates
 * and the condor's private _state, then casts a ray along the condor's forward axis against the
 * terrain mask. It stretches the line from just ahead of the bird to the hit point or the
 * configured maximum length. Init must run first: it builds the shared material and resolves the
 * state accessor and terrain mask, and sets _failed when that is impossible, which turns
 * SafeAttach and ApplyConfig into no-ops.
 */
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace DangerWarning;

/// <summary>
/// Host for the Condor dive beam. A plain <see cref="LineRenderer"/> drawn along the
/// Condor's forward axis, stopped at the first terrain surface.
/// </summary>
internal static class CondorLineHost
{
    private const string BeamObjectName = "DangerWarningCondorBeam";

    /// <summary>
    /// Stored by Init so SafeAttach can report an attach failure long after startup.
    /// </summary>
    private static BepInEx.Logging.ManualLogSource _log;
    /// <summary>
    /// Set by Init when no shader or no state accessor can be found; once true, SafeAttach and
    /// ApplyConfig return immediately, so no beams are created or restyled.
    /// </summary>
    private static bool _failed;
    /// <summary>
    /// Limits SafeAttach to logging only the first attach exception, so a failure that repeats for
    /// every spawned condor is reported once.
    /// </summary>
    private static bool _errorLogged;

    // Fast accessor for the private state field, with a reflection fallback.
    private static AccessTools.FieldRef<Condor, Condor.CondorState> _stateRef;
    /// <summary>
    /// Used when the FieldRef cannot be built or later throws; GetState then reads _state through
    /// boxed reflection.
    /// </summary>
    private static System.Reflection.FieldInfo _stateField;

    /// <summary>
    /// Order matters: material first, then the state accessor, then the terrain mask. An early
    /// return leaves _terrainMask at -1, but _failed then stops any beam from being created.
    /// </summary>
    public static void Init(BepInEx.Logging.ManualLogSource log)
    {
        _log = log;
        _lineMaterial = CreateMaterial();
        if (_lineMaterial == null)
        {
            _failed = true;
            log.LogError("[DangerWarning] 找不到可用线条着色器，秃鹫光柱已禁用");
            return;
        }

        try
        {
            // FieldRefAccess throws when the field cannot be bound; the catch falls back to a
            // FieldInfo lookup, which is null if no such field exists.
            _stateRef = AccessTools.FieldRefAccess<Condor, Condor.CondorState>("_state");
        }
        catch
        {
            _stateRef = null;
            _stateField = AccessTools.Field(typeof(Condor), "_state");
        }

        // With neither accessor the state cannot be read, so the OnlyWhenDive gate could not work;
        // the whole feature is disabled instead.
        if (_stateRef == null && _stateField == null)
        {
            _failed = true;
            log.LogError("[DangerWarning] 读取秃鹫状态失败，秃鹫光柱已禁用");
            return;
        }

        // Resolve the layer mask once so the beam only stops at terrain.
        _terrainMask = (int)HelperExtensions.ToLayerMask(HelperFunctions.LayerType.TerrainMap);
    }

    private static Material CreateMaterial()
    {
        // Shader.Find returns null for a shader that is not in the build, so the ?? chain falls
        // through to the next candidate.
        Shader shader = Shader.Find("Sprites/Default")
                        ?? Shader.Find("Unlit/Transparent Color")
                        ?? Shader.Find("Unlit/Color");
        if (shader == null)
        {
            return null;
        }

        Material mat = new Material(shader);
        // HideAndDontSave keeps the material out of the hierarchy, out of saved scenes and out of
        // unused-asset unloading, so one instance can serve every beam for the session.
        mat.hideFlags = HideFlags.HideAndDontSave;
        mat.mainTexture = null;
        // A white base colour leaves the tint neutral, so the line's start and end colours decide
        // what is drawn.
        mat.color = Color.white;
        return mat;
    }

    // ---- per-Condor attach / detach -----------------------------------------
    private static readonly Dictionary<Condor, Beam> Beams = new Dictionary<Condor, Beam>();
    /// <summary>
    /// Shared by every beam through sharedMaterial, so no per-beam material copies are made.
    /// </summary>
    private static Material _lineMaterial;
    /// <summary>
    /// Raycast layer mask; -1 (all layers) until Init resolves the terrain-map layer.
    /// </summary>
    private static int _terrainMask = -1;

    private sealed class Beam : MonoBehaviour
    {
        private Condor _condor;
        private LineRenderer _line;

        public LineRenderer Line
        {
            get { return _line; }
        }

        public void Bind(Condor condor, LineRenderer line)
        {
            _condor = condor;
            _line = line;
        }

        /// <summary>
        /// Runs after all Update calls, so the line follows the condor's position for the current
        /// frame.
        /// </summary>
        private void LateUpdate()
        {
            if (_line == null || _condor == null)
            {
                return;
            }

            // Each of the three gates below hides the line and returns; checking enabled first
            // avoids writing to a renderer that is already hidden.
            if (!CondorLineConfig.Active)
            {
                if (_line.enabled)
                {
                    _line.enabled = false;
                }

                return;
            }

            // If the state cannot be read, GetState returns Perch, so with OnlyWhenDive set the
            // beam stays hidden.
            if (CondorLineConfig.OnlyWhenDive.Value && CondorLineHost.GetState(_condor) != Condor.CondorState.Dive)
            {
                if (_line.enabled)
                {
                    _line.enabled = false;
                }

                return;
            }

            Vector3 forward = _condor.transform.forward;
            // A near-zero forward vector gives no usable direction to normalise or raycast along.
            if (forward.sqrMagnitude < 0.0001f)
            {
                if (_line.enabled)
                {
                    _line.enabled = false;
                }

                return;
            }

            forward.Normalize();
            Vector3 start = _condor.transform.position + forward * 1.5f;
            float maxLength = CondorLineConfig.MaxLength.Value;
            // Endpoint used when nothing is hit: e.g. maxLength 50 puts the end 51.5 units ahead
            // of the condor's pivot.
            Vector3 end = start + forward * maxLength;

            RaycastHit hit;
            // Only terrain-map colliders stop the beam, and triggers are ignored, so the line ends
            // on the first ground surface within maxLength.
            if (Physics.Raycast(start, forward, out hit, maxLength, CondorLineHost._terrainMask, QueryTriggerInteraction.Ignore))
            {
                end = hit.point;
            }

            _line.SetPosition(0, start);
            _line.SetPosition(1, end);
            if (!_line.enabled)
            {
                _line.enabled = true;
            }
        }

        /// <summary>
        /// Asks Detach to drop this condor's key from Beams, so a later Attach for it is not
        /// rejected; Detach skips the removal if the condor reference already compares equal to
        /// null.
        /// </summary>
        private void OnDestroy()
        {
            CondorLineHost.Detach(_condor);
            _condor = null;
            _line = null;
        }
    }

    /// <summary>
    /// At most one beam per condor: a null condor or one already in Beams is ignored.
    /// </summary>
    private static void Attach(Condor condor)
    {
        if (condor == null || Beams.ContainsKey(condor))
        {
            return;
        }

        GameObject go = new GameObject(BeamObjectName);
        // Parenting ties the beam object's lifetime to the bird; the line uses world-space points,
        // so this transform does not move what is drawn.
        go.transform.SetParent(condor.transform, false);
        go.transform.localPosition = Vector3.zero;
        go.transform.localRotation = Quaternion.identity;
        go.transform.localScale = Vector3.one;

        LineRenderer line = go.AddComponent<LineRenderer>();
        line.sharedMaterial = _lineMaterial;
        line.useWorldSpace = true;
        line.loop = false;
        // Index 0 is the start ahead of the condor and index 1 the hit point or max-length end;
        // LateUpdate rewrites both every frame it shows the line.
        line.positionCount = 2;
        line.numCapVertices = 0;
        line.numCornerVertices = 0;
        line.sortingOrder = -1;
        line.receiveShadows = false;
        // Starts hidden; LateUpdate enables it only after computing endpoints.
        line.enabled = false;

        Color c = CurrentColor();
        line.startColor = c;
        line.endColor = c;

        float width = CondorLineConfig.LineThickness.Value;
        line.startWidth = width;
        line.endWidth = width;

        Beam beam = go.AddComponent<Beam>();
        beam.Bind(condor, line);

        // The entry lets ApplyConfig restyle existing beams and lets Attach reject a second call
        // for the same condor.
        Beams.Add(condor, beam);
    }

    private static void Detach(Condor condor)
    {
        if (condor == null)
        {
            return;
        }

        Beams.Remove(condor);
    }

    private static Color CurrentColor()
    {
        // Opacity replaces the configured colour's alpha, clamped to 0..1: e.g. Opacity 1.4 gives
        // alpha 1.
        Color c = CondorLineConfig.LineColor.Value;
        c.a = Mathf.Clamp01(CondorLineConfig.Opacity.Value);
        return c;
    }

    /// <summary>Apply changed thickness and color to the existing beams.</summary>
    public static void ApplyConfig()
    {
        if (_failed)
        {
            return;
        }

        float width = CondorLineConfig.LineThickness.Value;
        Color c = CurrentColor();

        // Apply to every live beam.
        foreach (KeyValuePair<Condor, Beam> kv in Beams)
        {
            Beam beam = kv.Value;
            // Entries whose beam or line has been destroyed are skipped, not removed.
            if (beam == null || beam.Line == null)
            {
                continue;
            }

            // Width is rewritten only when the start width differs; colour is written on every
            // call.
            if (beam.Line.startWidth != width)
            {
                beam.Line.startWidth = width;
                beam.Line.endWidth = width;
            }

            beam.Line.startColor = c;
            beam.Line.endColor = c;
        }
    }

    // ---- helpers ------------------------------------------------------------

    /// <summary>Public entry point used by the Harmony patch. Never let exceptions escape into game code.</summary>
    public static void SafeAttach(Condor condor)
    {
        if (_failed)
        {
            return;
        }

        try
        {
            Attach(condor);
        }
        catch (System.Exception ex)
        {
            if (!_errorLogged)
            {
                _errorLogged = true;
                if (_log != null)
                {
                    _log.LogError("[DangerWarning] 创建秃鹫光柱失败：" + ex.Message);
                }
            }
        }
    }

    /// <summary>Resolve a Condor's state, falling back to reflection if the fast accessor fails.</summary>
    private static Condor.CondorState GetState(Condor condor)
    {
        // If the FieldRef throws once it is dropped for good and the FieldInfo is looked up, so
        // every later call goes straight to reflection.
        if (_stateRef != null)
        {
            try
            {
                return _stateRef(condor);
            }
            catch
            {
                _stateRef = null;
                _stateField = AccessTools.Field(typeof(Condor), "_state");
            }
        }

        if (_stateField != null)
        {
            return (Condor.CondorState)_stateField.GetValue(condor);
        }

        // Without any accessor the result is Perch, which is not Dive.
        return Condor.CondorState.Perch;
    }
}

/// <summary>
/// Each condor gets its beam right after its own Start finishes; SafeAttach keeps any exception
/// inside the mod.
/// </summary>
[HarmonyPatch(typeof(Condor), "Start")]
internal static class CondorStartPatch
{
    private static void Postfix(Condor __instance)
    {
        CondorLineHost.SafeAttach(__instance);
    }
}
