/*
 * Draws a soft, tinted circle over each registered spore bomb from OnGUI, so walls and floors
 * never hide it. Init builds the radial-falloff texture once. Draw then projects each root's
 * center to the screen, skips roots that are inactive, too far away or behind the camera, sizes
 * each radius from world size and distance, keeps the nearest BeaconMaxCount candidates, and draws
 * each one as two stacked quads. The camera is looked up once and cached, and is looked up again
 * only after the cached reference becomes null.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DangerWarning
{
    // 光晕：把程序生成的软边圆点贴到孢子炸弹的屏幕位置，在 GUI 阶段绘制，墙和地面都挡不住。
    // 只标 (x, y) 的大致位置，不提供深度信息，不能替代光柱给出的竖直高度。
    // 半径以世界尺寸换算到屏幕像素，并夹在 glow-min / glow-max 的上下限之间。
    internal static class SporeBombGlow
    {
        /// <summary>
        /// Edge length of the square glow texture in pixels; it only affects smoothness, because
        /// the texture is stretched to the computed radius.
        /// </summary>
        private const int TextureSize = 128;

        // 单个光晕的绘制候选；候选过多时只画最近的 BeaconMaxCount 个，与光柱共用数量上限。
        private struct Blob
        {
            /// <summary>
            /// Camera-space z from WorldToScreenPoint, used for sorting by nearness along the view
            /// direction rather than by straight-line distance.
            /// </summary>
            internal float Depth;
            internal float CenterX;
            internal float CenterY;
            /// <summary>
            /// Already clamped to the glow's pixel bounds.
            /// </summary>
            internal float Radius;
            /// <summary>
            /// GlowIntensity multiplied by the linear distance fade.
            /// </summary>
            internal float Alpha;
        }

        // 复用候选列表；用静态 Comparison 排序，避免每帧分配。
        private static readonly List<Blob> _candidates = new List<Blob>(64);
        /// <summary>
        /// The delegate is created once, so Sort does not allocate a new one each frame.
        /// </summary>
        private static readonly System.Comparison<Blob> ByDepth = CompareByDepth;

        /// <summary>
        /// Null until Init runs; Draw returns immediately while it is null.
        /// </summary>
        private static Texture2D _glow;
        private static Camera _camera;

        internal static void Init()
        {
            // Repeated calls keep the existing texture.
            if (_glow != null)
            {
                return;
            }

            Texture2D texture = new Texture2D(TextureSize, TextureSize, TextureFormat.RGBA32, false);
            // HideAndDontSave keeps the texture out of the hierarchy and stops scene unloads from
            // destroying it.
            texture.hideFlags = HideFlags.HideAndDontSave;
            // Clamp wrap stops the transparent edge pixels from sampling the opposite side under
            // bilinear filtering.
            texture.wrapMode = TextureWrapMode.Clamp;
            texture.filterMode = FilterMode.Bilinear;
            _glow = texture;

            // 软边：中心 1，向外在 55%~100% 半径上平滑淡出，边缘全透明。
            Color[] pixels = new Color[TextureSize * TextureSize];
            // For 128 pixels the center is 63.5, so dx and dy run from -1 to 1 across the texture.
            float center = (TextureSize - 1) * 0.5f;
            for (int y = 0; y < TextureSize; y++)
            {
                for (int x = 0; x < TextureSize; x++)
                {
                    float dx = (x - center) / center;
                    float dy = (y - center) / center;
                    // Normalized radius, clamped so the corners, which lie beyond radius 1, get
                    // full fade.
                    float u = Mathf.Clamp01(Mathf.Sqrt(dx * dx + dy * dy));
                    float fade = Mathf.InverseLerp(0.55f, 1f, u);
                    // Smoothstep fall-off: u ≤ 0.55 gives alpha 1, u = 0.775 gives fade 0.5 and
                    // alpha 0.5, and u ≥ 1 gives alpha 0.
                    float alpha = 1f - fade * fade * (3f - 2f * fade);
                    pixels[y * TextureSize + x] = new Color(1f, 1f, 1f, alpha);
                }
            }

            _glow.SetPixels(pixels);
            // Uploads the pixels to the GPU; without it SetPixels would not show up when drawing.
            _glow.Apply();
        }

        internal static void Draw(Dictionary<int, SporeBombMarker.RootState> roots)
        {
            // A missing texture, no roots or a disabled glow ends drawing before any camera work.
            if (_glow == null || roots.Count == 0 || !SporeBombConfig.GlowEnabled)
            {
                return;
            }

            Camera camera = _camera;
            if (camera == null)
            {
                camera = ResolveCamera();
                _camera = camera;
                if (camera == null)
                {
                    return;
                }
            }

            Color color = SporeBombConfig.GlowColor;
            float intensity = SporeBombConfig.GlowIntensity;
            float minPixel = SporeBombConfig.GlowMinPixelSize;
            float maxPixel = SporeBombConfig.GlowMaxPixelSize;
            float maxDistance = SporeBombConfig.GlowMaxDistance;
            float pixelScale = SporeBombConfig.GlowPixelScale;
            float maxDistanceSqr = maxDistance * maxDistance;

            int screenHeight = Screen.height;
            // Screen pixels covered by one meter at one meter of distance, from the vertical field
            // of view. Example: height 1080 at 60° gives 540 ÷ tan 30° ≈ 935.
            float pixelsPerMeter = screenHeight * 0.5f /
                Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad);
            Vector3 camPos = camera.transform.position;

            int beaconCap = SporeBombConfig.BeaconMaxCount;

            // 第一遍：世界 → 屏幕投影，收集候选。
            _candidates.Clear();
            foreach (KeyValuePair<int, SporeBombMarker.RootState> entry in roots)
            {
                SporeBombMarker.RootState state = entry.Value;
                Transform root = state.Root;
                // Destroyed or inactive roots stay in the table but are not drawn.
                if (root == null || !root.gameObject.activeInHierarchy)
                {
                    continue;
                }

                Vector3 anchor = root.position + state.CenterOffset;
                float sqr = (anchor - camPos).sqrMagnitude;
                // Compared as squared distances, so the square root is taken only for bombs that
                // pass this check.
                if (sqr > maxDistanceSqr)
                {
                    continue;
                }

                Vector3 projected = camera.WorldToScreenPoint(anchor);
                // A z value of 0 or less means the point is behind the camera, where its x and y
                // screen values would not be usable.
                if (projected.z <= 0f)
                {
                    continue;
                }

                float distance = Mathf.Sqrt(sqr);
                // Example: world radius 0.5, scale 1.4, 935 pixels per meter at 10 m gives 0.5 ×
                // 1.4 × 935 ÷ 10 ≈ 65 px, within the default 6 to 256 range. Max(distance, 0.01)
                // avoids division by zero.
                float radius = state.WorldRadius * pixelScale * pixelsPerMeter / Mathf.Max(distance, 0.01f);
                radius = Mathf.Clamp(radius, minPixel, maxPixel);
                // Linear fade: at 20 m with a 40 m limit, fade is 0.5; a non-positive limit would
                // disable fading.
                float fade = maxDistance > 0f ? Mathf.Clamp01(1f - distance / maxDistance) : 1f;

                // CenterY is flipped because WorldToScreenPoint measures y from the bottom of the
                // screen and GUI rectangles measure it from the top.
                _candidates.Add(new Blob
                {
                    Depth = projected.z,
                    CenterX = projected.x,
                    CenterY = screenHeight - projected.y,
                    Radius = radius,
                    Alpha = intensity * fade
                });
            }

            // 第二遍：只画最近的 beaconCap 个。
            int count = _candidates.Count;
            // Sorting happens only when there are more candidates than the cap; otherwise all are
            // drawn in dictionary order.
            if (count > beaconCap)
            {
                _candidates.Sort(ByDepth);
                count = beaconCap;
            }

            for (int i = 0; i < count; i++)
            {
                Blob blob = _candidates[i];
                // Skips blobs that are almost fully faded, without drawing any GUI quads for them.
                if (blob.Alpha <= 0.001f)
                {
                    continue;
                }

                // 两层叠画：外侧大而淡的柔光 + 内侧本体，得到带柔和外缘的圆点。
                DrawBlob(blob, color, blob.Radius * 1.35f, blob.Alpha * 0.3f);
                DrawBlob(blob, color, blob.Radius, blob.Alpha);
            }

            // Resets the GUI tint so GUI drawing that runs later in this pass is not colored by
            // the last blob.
            GUI.color = Color.white;
        }

        private static void DrawBlob(Blob blob, Color color, float radius, float alpha)
        {
            Color tint = color;
            tint.a = alpha;
            GUI.color = tint;

            float diameter = radius * 2f;
            Rect rect = new Rect(blob.CenterX - radius, blob.CenterY - radius, diameter, diameter);
            // The true argument turns on alpha blending, so the texture's soft edge shows through.
            GUI.DrawTexture(rect, _glow, ScaleMode.StretchToFill, true);
        }

        private static int CompareByDepth(Blob a, Blob b)
        {
            // Ascending by depth, so the nearest blobs come first and survive the cap.
            return a.Depth.CompareTo(b.Depth);
        }

        /// <summary>
        /// Prefers Camera.main, then the first active and enabled camera in Camera.allCameras, and
        /// null if there is none.
        /// </summary>
        private static Camera ResolveCamera()
        {
            Camera camera = Camera.main;
            if (camera != null)
            {
                return camera;
            }

            Camera[] all = Camera.allCameras;
            for (int i = 0; i < all.Length; i++)
            {
                Camera candidate = all[i];
                if (candidate != null && candidate.isActiveAndEnabled)
                {
                    return candidate;
                }
            }

            return null;
        }
    }
}
