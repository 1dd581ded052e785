using System.Collections.Generic;
using UnityEngine;

namespace DangerWarning
{
    // 孢子炸弹的登记数据：根节点与由其渲染器合并包围盒算出的光晕锚点、尺寸和光柱起点。
    internal static class SporeBombMarker
    {
        internal sealed class RootState
        {
            internal Transform Root;
            /// <summary>From Root.position to the centre of the bomb's renderers, where the glow sits.</summary>
            internal Vector3 CenterOffset;
            /// <summary>Half the largest side of the renderers' combined bounds, in metres.</summary>
            internal float WorldRadius;
            /// <summary>From Root.position.y down to the bottom of the bounds, where the beacon starts.</summary>
            internal float BeamBottomOffset;
        }

        /// <summary>
        /// The buffer is filled with every renderer under root, inactive ones included, and is left
        /// empty again. A root with no renderer gives null.
        /// </summary>
        internal static RootState Build(Transform root, List<Renderer> buffer)
        {
            if (root == null)
            {
                return null;
            }

            buffer.Clear();
            root.GetComponentsInChildren(true, buffer);
            if (buffer.Count == 0)
            {
                return null;
            }

            Bounds bounds = buffer[0].bounds;
            for (int i = 1; i < buffer.Count; i++)
            {
                bounds.Encapsulate(buffer[i].bounds);
            }
            buffer.Clear();

            Vector3 position = root.position;
            Vector3 size = bounds.size;
            return new RootState
            {
                Root = root,
                CenterOffset = bounds.center - position,
                WorldRadius = Mathf.Max(size.x, Mathf.Max(size.y, size.z)) * 0.5f,
                BeamBottomOffset = bounds.min.y - position.y
            };
        }
    }
}
