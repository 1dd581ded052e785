/*
 * Keeps one LineRenderer per Spider. Each line is created lazily the first time the GetHit patch
 * reports a hit, parented to that spider, and stored in a dictionary. A tracker component on the
 * line object removes the entry when that object is destroyed, including when the spider goes away
 * with it. ApplyConfig pushes width, colour and visibility to every stored line. If Init finds no
 * usable shader, every entry point returns without doing anything.
 */
using System.Collections.Generic;
using BepInEx.Logging;
using UnityEngine;

namespace DangerWarning
{
    internal static class SpiderLineHost
    {
        /// <summary>
        /// Because the holder is a child of the spider, destroying the spider destroys the holder
        /// too. OnDestroy then drops the record from Records.
        /// </summary>
        private sealed class LineTracker : MonoBehaviour
        {
            private SpiderLineRecord _record;

            public void Bind(SpiderLineRecord record) => _record = record;

            private void OnDestroy()
            {
                if (_record != null && Records.Remove(_record.Spider))
                {
                    _record = null;
                }
            }
        }

        private const string LineObjectName = "DangerWarning";

        /// <summary>
        /// Keyed by Spider instance, so each spider has at most one record.
        /// </summary>
        private static readonly Dictionary<Spider, SpiderLineRecord> Records = new();

        private static Material _lineMaterial;
        private static bool _failed;

        public static void Init(ManualLogSource log)
        {
            _lineMaterial = CreateMaterial();
            if (_lineMaterial == null)
            {
                _failed = true;
                log.LogError("[DangerWarning] 找不到可用线条着色器，功能已禁用");
            }
        }

        /// <summary>
        /// Tries three shaders in order. The material colour is white so it does not tint the
        /// per-line colours.
        /// </summary>
        private static Material CreateMaterial()
        {
            Shader shader = Shader.Find("Sprites/Default")
                         ?? Shader.Find("Unlit/Transparent Color")
                         ?? Shader.Find("Unlit/Color");
            if (shader == null) return null;

            var material = new Material(shader);
            material.hideFlags = HideFlags.HideAndDontSave;
            material.mainTexture = null;
            material.color = Color.white;
            return material;
        }

        public static void ApplyHit(Spider spider, RaycastHit hit)
        {
            if (spider == null || _failed || !SpiderLineConfig.IsEnabled) return;

            if (!Records.TryGetValue(spider, out SpiderLineRecord record) || record == null)
            {
                record = Create(spider);
                if (record == null) return;
            }
            record.Apply(hit);
        }

        private static SpiderLineRecord Create(Spider spider)
        {
            // A spider without a startPoint gets no line and no record. A later hit simply tries
            // again.
            Transform top = spider.startPoint;
            if (top == null) return null;

            // The LineTracker is added at creation so the cleanup hook exists before the record is
            // bound to it.
            var holder = new GameObject(LineObjectName, typeof(LineTracker));
            holder.transform.SetParent(spider.transform, false);
            holder.transform.localPosition = Vector3.zero;
            holder.transform.localRotation = Quaternion.identity;
            holder.transform.localScale = Vector3.one;

            var line = holder.AddComponent<LineRenderer>();
            line.sharedMaterial = _lineMaterial;
            // World-space positions let SpiderLineRecord write world coordinates directly, so the
            // holder's own transform does not shift the line.
            line.useWorldSpace = true;
            line.loop = false;
            line.positionCount = 2;
            line.numCapVertices = 0;
            line.numCornerVertices = 0;
            line.sortingOrder = -1;
            line.receiveShadows = false;
            // The line starts hidden. SpiderLineRecord.Apply turns it on at the first hit that has
            // a collider.
            line.enabled = false;

            Color color = CurrentColor();
            line.startColor = color;
            line.endColor = color;
            float width = SpiderLineConfig.LineThickness.Value;
            line.startWidth = width;
            line.endWidth = width;

            // The spider's castRadius and castDistance are captured once here, so later changes to
            // those fields on the spider are not seen.
            var record = new SpiderLineRecord(spider, line, top, spider.castRadius, spider.castDistance);
            holder.GetComponent<LineTracker>().Bind(record);
            Records.Add(spider, record);
            return record;
        }

        private static Color CurrentColor()
        {
            Color color = SpiderLineConfig.LineColor.Value;
            // Example: the default colour (1, 0.15, 0.15, 1) with Opacity 0.8 becomes alpha 0.8.
            // Opacity values outside 0–1 are clamped.
            color.a = Mathf.Clamp01(SpiderLineConfig.Opacity.Value);
            return color;
        }

        public static void ApplyConfig()
        {
            if (_failed) return;

            float width = SpiderLineConfig.LineThickness.Value;
            Color color = CurrentColor();
            // Calling this also updates the cached Spider Enabled flag. This is how toggling that
            // setting takes effect.
            bool enabled = SpiderLineConfig.RefreshEnabled();

            foreach (KeyValuePair<Spider, SpiderLineRecord> entry in Records)
            {
                SpiderLineRecord record = entry.Value;
                if (record == null || record.Line == null) continue;

                // The width is written only when it changed. The colours are written every time.
                if (record.Line.startWidth != width)
                {
                    record.Line.startWidth = width;
                    record.Line.endWidth = width;
                }
                record.Line.startColor = color;
                record.Line.endColor = color;
                // A line that had no hit stays hidden even when the feature is re-enabled.
                record.Line.enabled = enabled && record.Visible;
            }
        }

        /// <summary>
        /// Destroys the shared material and forgets the records. The line objects themselves are
        /// left in place.
        /// </summary>
        public static void Dispose()
        {
            if (_lineMaterial != null)
            {
                Object.Destroy(_lineMaterial);
                _lineMaterial = null;
            }
            Records.Clear();
        }
    }
}
