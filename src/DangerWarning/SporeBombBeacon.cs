/*
 * Draws spore bomb beams as screen-space rectangles of a tinted 1×1 white texture. Draw uses
 * GUI.DrawTexture, so it must run inside an OnGUI pass. Each marker root is offset upward, culled
 * by distance and by being behind the camera, then projected to a rectangle. When there are more
 * than BeaconMaxCount beams, only the nearest ones are drawn, fading with depth.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DangerWarning
{
    /// <summary>
    /// 在屏幕上为每个孢子炸弹画一根竖直光柱，越远越透明；
    /// 超过最大数量时只画离摄像机最近的那些。
    /// </summary>
    internal static class SporeBombBeacon
    {
        /// <summary>
        /// All fields are in GUI pixels. Y is the top edge and Depth is the screen-space z of the
        /// bottom point.
        /// </summary>
        private struct Beam
        {
            internal float Depth;
            internal float CenterX;
            internal float PixelWidth;
            internal float Y;
            internal float PixelHeight;
        }

        private static Texture2D _pixel;
        /// <summary>
        /// The camera is cached across calls. It is looked up again once Unity reports it
        /// destroyed.
        /// </summary>
        private static Camera _camera;
        private static readonly List<Beam> _candidates = new(64);
        /// <summary>
        /// The delegate is created once so that sorting does not allocate a new one each frame.
        /// </summary>
        private static readonly System.Comparison<Beam> ByDepth = CompareByDepth;

        internal static void Init()
        {
            if (_pixel != null) return;
            // A white pixel with point filtering, so GUI.color alone sets the beam colour.
            var texture = new Texture2D(1, 1, TextureFormat.RGBA32, false);
            texture.hideFlags = HideFlags.HideAndDontSave;
            texture.filterMode = FilterMode.Point;
            _pixel = texture;
            _pixel.SetPixel(0, 0, Color.white);
            _pixel.Apply();
        }

        internal static void Draw(Dictionary<int, SporeBombMarker.RootState> roots)
        {
            if (_pixel == null || roots.Count == 0) return;

            Camera camera = _camera;
            if (camera == null)
            {
                camera = ResolveCamera();
                _camera = camera;
                if (camera == null) return;
            }

            float height = SporeBombConfig.BeaconHeight;
            float halfWidth = SporeBombConfig.BeaconWidth * 0.5f;
            float maxDist = SporeBombConfig.BeaconMaxDistance;
            float minWidth = SporeBombConfig.BeaconMinPixelWidth;
            float maxWidth = SporeBombConfig.BeaconMaxPixelWidth;
            float minAlpha = SporeBombConfig.BeaconMinAlpha;
            Color color = SporeBombConfig.BeaconColor;

            Vector3 right = camera.transform.right;
            Vector3 camPos = camera.transform.position;
            float maxDistSqr = maxDist * maxDist;
            // Screen space has its origin at the bottom-left, while GUI space has it at the
            // top-left. The y values are flipped by subtracting them from the screen height.
            float scrH = Screen.height;

            _candidates.Clear();
            foreach (KeyValuePair<int, SporeBombMarker.RootState> entry in roots)
            {
                SporeBombMarker.RootState state = entry.Value;
                Transform root = state.Root;
                if (root == null || !root.gameObject.activeInHierarchy) continue;

                Vector3 bottom = root.position + Vector3.up * state.BeamBottomOffset;

                // Squared distances avoid a square root for each marker.
                if ((bottom - camPos).sqrMagnitude > maxDistSqr) continue;

                Vector3 top = bottom + Vector3.up * height;

                Vector3 bottomScreen = camera.WorldToScreenPoint(bottom);
                // A z value at or below zero means the point is behind the camera. Projecting it
                // would give mirrored coordinates.
                if (bottomScreen.z <= 0f) continue;
                Vector3 topScreen = camera.WorldToScreenPoint(top);
                if (topScreen.z <= 0f) continue;

                // Projecting points half the beam width to either side along the camera's right
                // vector makes the on-screen width shrink with distance. The result is then
                // clamped to the configured pixel range.
                Vector3 leftScreen = camera.WorldToScreenPoint(bottom - right * halfWidth);
                Vector3 rightScreen = camera.WorldToScreenPoint(bottom + right * halfWidth);

                float yBottom = scrH - bottomScreen.y;
                float yTop = scrH - topScreen.y;
                _candidates.Add(new Beam
                {
                    Depth = bottomScreen.z,
                    CenterX = bottomScreen.x,
                    PixelWidth = Mathf.Clamp(Mathf.Abs(rightScreen.x - leftScreen.x), minWidth, maxWidth),
                    Y = Mathf.Min(yBottom, yTop),
                    PixelHeight = Mathf.Max(1f, Mathf.Abs(yBottom - yTop)),
                });
            }

            int cap = SporeBombConfig.BeaconMaxCount;
            int drawn = _candidates.Count;
            // The list is sorted only when over the cap, nearest first. Below the cap, beams are
            // drawn in dictionary order. A cap of zero or less draws nothing.
            if (drawn > cap)
            {
                _candidates.Sort(ByDepth);
                drawn = cap;
            }

            for (int i = 0; i < drawn; i++)
            {
                Beam beam = _candidates[i];
                Color c = color;
                // Example: maxDist 100, depth 25 and minAlpha 0.2 give a factor of 1 − 0.25 =
                // 0.75. Lerp then gives 0.8, so the colour's alpha is multiplied by 0.8. Depth is
                // measured along the view axis, not as a straight-line distance.
                c.a *= Mathf.Lerp(minAlpha, 1f, Mathf.Clamp01(1f - beam.Depth / maxDist));
                GUI.color = c;
                GUI.DrawTexture(new Rect(beam.CenterX - beam.PixelWidth * 0.5f, beam.Y, beam.PixelWidth, beam.PixelHeight), _pixel);
            }
            // Resets the tint so later GUI drawing is not coloured.
            GUI.color = Color.white;
        }

        private static int CompareByDepth(Beam a, Beam b) => a.Depth.CompareTo(b.Depth);

        /// <summary>
        /// Falls back to the first active, enabled camera when there is no main camera.
        /// </summary>
        private static Camera ResolveCamera()
        {
            Camera main = Camera.main;
            if (main != null) return main;
            foreach (Camera camera in Camera.allCameras)
            {
                if (camera != null && camera.isActiveAndEnabled) return camera;
            }
            return null;
        }
    }
}
