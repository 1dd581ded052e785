/*
 * Draws a vertical screen-space bar above every frog mob, fading with distance. FrogBeaconConfig
 * binds the Frog section entries and caches the feature switch in _enabled, and IsEnabled combines
 * that cache with the master switch. FrogBeaconRenderer.Init builds a 1x1 white texture and a
 * persistent host object whose OnGUI calls Draw on Repaint events only. Draw resolves the main
 * camera with throttled retries, refreshes the frog list from MobManager at most every 0.25
 * seconds, and projects each frog's base and a point Height metres above it to screen space to
 * size the bar.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;

namespace DangerWarning;

/// <summary>
/// 青蛙光柱配置。
/// </summary>
internal static class FrogBeaconConfig
{
    public static ConfigEntry<bool> Enabled;

    public static ConfigEntry<float> Height;

    public static ConfigEntry<float> Width;

    public static ConfigEntry<float> MaxDistance;

    public static ConfigEntry<Color> Color;

    /// <summary>
    /// 总开关与本功能开关同时打开时才绘制。
    /// </summary>
    public static bool IsEnabled => GeneralConfig.IsEnabled && _enabled;

    /// <summary>
    /// Must be called after Enabled changes for IsEnabled to follow it; a missing entry reads as
    /// off.
    /// </summary>
    public static void Refresh()
    {
        _enabled = Enabled != null && Enabled.Value;
    }

    public static void BindAll(ConfigFile config)
    {
        Enabled = config.Bind(
            "Frog",
            "Enabled",
            true,
            "在每只青蛙头顶画一根竖直光柱，隔着地形也能看到它的位置"
        );

        Height = config.Bind(
            "Frog",
            "Height",
            20f,
            new ConfigDescription(
                "光柱高度，单位米",
                new AcceptableValueRange<float>(3f, 60f),
                null
            )
        );

        Width = config.Bind(
            "Frog",
            "Width",
            3f,
            new ConfigDescription(
                "光柱在屏幕上的宽度，单位像素",
                new AcceptableValueRange<float>(1f, 12f),
                null
            )
        );

        MaxDistance = config.Bind(
            "Frog",
            "Max Distance",
            120f,
            new ConfigDescription(
                "超过该距离的青蛙不再显示光柱，单位米；调大可看到更远处",
                new AcceptableValueRange<float>(10f, 500f),
                null
            )
        );

        Color = config.Bind(
            "Frog",
            "Color",
            new Color(1f, 0.85f, 0.2f, 1f),
            "光柱颜色，仅 RGB 生效，距离越远越淡"
        );

        // Seeds the cache so IsEnabled is correct right after binding without a Refresh call.
        _enabled = Enabled.Value;
    }

    /// <summary>
    /// Starts true, so before BindAll runs IsEnabled depends only on the master switch.
    /// </summary>
    private static bool _enabled = true;
}

/// <summary>
/// 在 Repaint 事件中绘制青蛙光柱。
/// </summary>
internal sealed class FrogBeaconHost : MonoBehaviour
{
    /// <summary>
    /// OnGUI runs several times per frame for layout and input events; drawing only on Repaint
    /// avoids repeating the projection work.
    /// </summary>
    private void OnGUI()
    {
        Event current = Event.current;
        if (current == null || current.type != EventType.Repaint)
        {
            return;
        }

        FrogBeaconRenderer.Draw();
    }
}

/// <summary>
/// 在屏幕上为每只青蛙画一根竖直光柱，距离越远越淡。
/// </summary>
internal static class FrogBeaconRenderer
{
    private const float RebuildInterval = 0.25f;

    private const float CameraRetryInterval = 0.5f;

    private static Texture2D _pixel;

    private static Camera _camera;

    private static GameObject _host;

    private static float _nextRebuild;

    private static float _nextCameraRetry;

    private static readonly List<FrogTongue> Frogs = new List<FrogTongue>();

    /// <summary>
    /// The texture is recreated on every call, while the host object is only created once and
    /// survives scene loads.
    /// </summary>
    public static void Init()
    {
        _pixel = new Texture2D(1, 1, TextureFormat.RGBA32, false)
        {
            hideFlags = HideFlags.HideAndDontSave,
            filterMode = FilterMode.Point
        };
        _pixel.SetPixel(0, 0, UnityEngine.Color.white);
        _pixel.Apply();

        if (_host == null)
        {
            _host = new GameObject("DangerWarningFrogBeacon");
            Object.DontDestroyOnLoad(_host);
            _host.AddComponent<FrogBeaconHost>();
        }
    }

    public static void Draw()
    {
        // Also returns when Init has not run; when disabled or gated off, the cached list is
        // cleared so no frog references are held.
        if (_pixel == null || !FrogBeaconConfig.IsEnabled || !BiomeGate.Allows(MapFeature.Frog))
        {
            if (Frogs.Count != 0)
            {
                Frogs.Clear();
            }

            return;
        }

        Camera camera = ResolveCamera();
        if (camera == null)
        {
            return;
        }

        RebuildIfDue();
        if (Frogs.Count == 0)
        {
            return;
        }

        float height = FrogBeaconConfig.Height.Value;
        float halfWidth = FrogBeaconConfig.Width.Value * 0.5f;
        float maxDistance = FrogBeaconConfig.MaxDistance.Value;
        Color baseColor = FrogBeaconConfig.Color.Value;
        int screenHeight = Screen.height;

        for (int i = 0; i < Frogs.Count; i++)
        {
            FrogTongue frog = Frogs[i];
            // Frogs destroyed since the last rebuild compare equal to null under Unity's operator
            // and are skipped.
            if (frog == null)
            {
                continue;
            }

            Vector3 bottom = frog.transform.position;
            Vector3 top = bottom + Vector3.up * height;
            Vector3 bottomScreen = camera.WorldToScreenPoint(bottom);
            Vector3 topScreen = camera.WorldToScreenPoint(top);
            // A z of zero or less means that end is behind the camera; z is depth along the
            // camera's forward axis, so the distance cut-off uses the base's depth rather than
            // straight-line distance.
            if (bottomScreen.z <= 0f || topScreen.z <= 0f || bottomScreen.z > maxDistance)
            {
                continue;
            }

            float x = bottomScreen.x;
            // Screen coordinates start at the bottom while GUI coordinates start at the top, so
            // both ends are flipped.
            float yBottom = screenHeight - bottomScreen.y;
            float yTop = screenHeight - topScreen.y;
            // For a screen height of 1080 with the base at y 300 and the top at y 500, yBottom is
            // 780 and yTop is 580, so the bar starts at 580 and is 200 pixels long.
            float y = Mathf.Min(yBottom, yTop);
            float length = Mathf.Max(1f, Mathf.Abs(yBottom - yTop));

            Color color = baseColor;
            // Alpha falls linearly with depth; at z 30 and a maximum of 120 it is multiplied by
            // 0.75, and it reaches zero at the maximum.
            color.a *= Mathf.Clamp01(1f - bottomScreen.z / maxDistance);
            GUI.color = color;
            GUI.DrawTexture(new Rect(x - halfWidth, y, halfWidth * 2f, length), _pixel);
        }

        // Reset so GUI drawn afterwards is not tinted with the last frog's colour.
        GUI.color = UnityEngine.Color.white;
    }

    /// <summary>
    /// Returns the cached camera while it is alive; once it is missing or destroyed, Camera.main is
    /// queried again at most every 0.5 seconds, and null is returned between attempts.
    /// </summary>
    private static Camera ResolveCamera()
    {
        Camera camera = _camera;
        if (camera != null)
        {
            return camera;
        }

        float now = Time.unscaledTime;
        if (now < _nextCameraRetry)
        {
            return null;
        }

        _nextCameraRetry = now + CameraRetryInterval;
        camera = Camera.main;
        _camera = camera;
        return camera;
    }

    private static void RebuildIfDue()
    {
        float now = Time.unscaledTime;
        if (now < _nextRebuild)
        {
            return;
        }

        // The next time is set before the early returns, so a missing MobManager or mob list also
        // waits the full interval before trying again.
        _nextRebuild = now + RebuildInterval;
        Frogs.Clear();

        MobManager manager = MobManager.instance;
        if (manager == null)
        {
            return;
        }

        List<Mob> mobs = manager.mobs;
        if (mobs == null)
        {
            return;
        }

        for (int i = 0; i < mobs.Count; i++)
        {
            // Keeps only mobs that are FrogTongue instances and still alive by Unity's null check.
            if (mobs[i] is FrogTongue frog && frog != null)
            {
                Frogs.Add(frog);
            }
        }
    }
}
