// Stand-in for Unity's engine (UnityEngine, UnityEngine.SceneManagement): time, screen, input,
// logging, the camera, physics ray casts and rendering objects that keep their state and draw nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Screen
    {
        /// <summary>
        /// Start at 1920×1080 here, unlike Unity, which reports the actual game window size.
        /// </summary>
        public static int width { get; internal set; } = 1920;
        public static int height { get; internal set; } = 1080;
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
        // The modifiers stand in one run, from RightShift to LeftMeta.
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt, RightMeta, LeftMeta
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> HeldBefore = new HashSet<KeyCode>();
        internal static readonly HashSet<int> Mouse = new HashSet<int>();
        internal static readonly HashSet<int> MouseBefore = new HashSet<int>();

        public static Vector3 mousePosition { get; internal set; }

        public static bool GetKey(KeyCode key) => Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => Held.Contains(key) && !HeldBefore.Contains(key);
        public static bool GetKeyUp(KeyCode key) => !Held.Contains(key) && HeldBefore.Contains(key);
        public static bool GetMouseButton(int button) => Mouse.Contains(button);
        public static bool GetMouseButtonDown(int button) => Mouse.Contains(button) && !MouseBefore.Contains(button);
        public static bool GetMouseButtonUp(int button) => !Mouse.Contains(button) && MouseBefore.Contains(button);
    }

    public sealed class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;

        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera camera in allCameras)
                {
                    if (camera.gameObject.tag == "MainCamera") return camera;
                }
                return null;
            }
        }

        public static Camera[] allCameras
        {
            get
            {
                var cameras = new List<Camera>();
                foreach (GameObject go in UnityStub.LiveObjects())
                {
                    Camera camera = go.GetComponent<Camera>();
                    if (camera != null && camera.isActiveAndEnabled) cameras.Add(camera);
                }
                return cameras.ToArray();
            }
        }

        /// <summary>A perspective projection: z is the depth along the view axis, negative behind.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 view = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float focal = Screen.height * 0.5f / Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector3(
                Screen.width * 0.5f + view.x * focal / view.z,
                Screen.height * 0.5f + view.y * focal / view.z,
                view.z);
        }
    }

    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;
    }

    public class Collider : Component
    {
        public bool isTrigger { get; set; }

        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        /// <summary>The world box: the local box scaled and moved by the transform, rotation left out.</summary>
        public override Bounds bounds => new Bounds(transform.TransformPoint(center), Vector3.Scale(size, transform.lossyScale));
    }

    public static class Physics
    {
        /// <summary>The nearest collider box that the ray enters within maxDistance.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance,
            int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = default;
            Vector3 dir = direction.normalized;
            float best = float.PositiveInfinity;
            foreach (GameObject go in UnityStub.LiveObjects())
            {
                if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0) continue;
                foreach (Component component in go.Components)
                {
                    if (!(component is Collider collider) || collider == null) continue;
                    if (collider.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore) continue;
                    // Each collider is tested as its axis-aligned bounds box here, unlike Unity,
                    // which tests the collider's own shape and rotation; a plain Collider has
                    // zero-size bounds and so is practically never hit.
                    if (Enter(collider.bounds, origin, dir, out float distance) && distance <= maxDistance && distance < best)
                    {
                        best = distance;
                        hitInfo = new RaycastHit { point = origin + dir * distance, distance = distance, collider = collider };
                    }
                }
            }
            return hitInfo.collider != null;
        }

        /// <summary>Where the ray enters the box; a ray that starts inside it does not hit it, as in Unity.</summary>
        private static bool Enter(Bounds box, Vector3 origin, Vector3 dir, out float distance)
        {
            distance = 0f;
            float far = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float o = Axis(origin, i), d = Axis(dir, i), low = Axis(box.min, i), high = Axis(box.max, i);
                if (Math.Abs(d) < 1e-8f)
                {
                    if (o < low || o > high) return false;
                    continue;
                }
                float t1 = (low - o) / d, t2 = (high - o) / d;
                distance = Math.Max(distance, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
                if (distance > far) return false;
            }
            return distance > 0f;
        }

        private static float Axis(Vector3 v, int i) => i == 0 ? v.x : i == 1 ? v.y : v.z;
    }

    public sealed class Shader : Object
    {
        private static readonly string[] BuiltIn = { "Sprites/Default", "Unlit/Transparent Color", "Unlit/Color", "Standard" };

        /// <summary>
        /// Only these four names are found here, unlike Unity, which finds any shader included in
        /// the build; each call also returns a new Shader object.
        /// </summary>
        public static Shader Find(string name) =>
            Array.IndexOf(BuiltIn, name) >= 0 ? new Shader { name = name } : null;
    }

    public class Material : Object
    {
        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Shader shader { get; set; }
        public Texture mainTexture { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material[] sharedMaterials { get; set; } = new Material[0];
        public Material sharedMaterial
        {
            get => sharedMaterials.Length > 0 ? sharedMaterials[0] : null;
            set => sharedMaterials = new[] { value };
        }
        public int sortingOrder { get; set; }
        public bool receiveShadows { get; set; } = true;

        /// <summary>A unit cube under the transform, rotation left out.</summary>
        public Bounds bounds => new Bounds(transform.position, transform.lossyScale);

        public void GetSharedMaterials(List<Material> m)
        {
            m.Clear();
            m.AddRange(sharedMaterials);
        }
    }

    public sealed class MeshRenderer : Renderer
    {
    }

    public sealed class LineRenderer : Renderer
    {
        private Vector3[] _positions = new Vector3[2];

        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
        public int numCapVertices { get; set; }
        public int numCornerVertices { get; set; }
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;

        public int positionCount
        {
            get => _positions.Length;
            set => Array.Resize(ref _positions, value);
        }

        public void SetPosition(int index, Vector3 position) => _positions[index] = position;

        public Vector3 GetPosition(int index) => _positions[index];
    }

    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public enum FilterMode { Point, Bilinear, Trilinear }

    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        private static Texture2D _white;
        private readonly Color[] _pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color[width * height];
        }

        public static Texture2D whiteTexture
        {
            get
            {
                if (_white == null)
                {
                    _white = new Texture2D(4, 4) { name = "white" };
                    _white.SetPixels(Array.ConvertAll(new Color[16], _ => Color.white));
                }
                return _white;
            }
        }

        /// <summary>
        /// Coordinates outside the texture are neither wrapped nor clamped here, unlike Unity,
        /// which applies the texture's wrapMode; out-of-range values write another pixel or throw.
        /// </summary>
        public void SetPixel(int x, int y, Color color) => _pixels[y * width + x] = color;

        public Color GetPixel(int x, int y) => _pixels[y * width + x];

        public void SetPixels(Color[] colors) => colors.CopyTo(_pixels, 0);

        /// <summary>
        /// Does nothing here, unlike Unity, which uploads the pixels to the GPU; GetPixel reads the
        /// set pixels either way.
        /// </summary>
        public void Apply()
        {
        }
    }

    public sealed class Font : Object
    {
        public static string[] GetOSInstalledFontNames() => (string[])UnityStub.InstalledFonts.Clone();

        public static Font CreateDynamicFontFromOSFont(string fontname, int size) =>
            Array.IndexOf(UnityStub.InstalledFonts, fontname) >= 0 ? new Font { name = fontname } : null;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int handle { get; internal set; }
    }

    public static class SceneManager
    {
        internal static int Handle = 1;

        public static Scene GetActiveScene() => new Scene { handle = Handle };
    }
}
