/*
 * Decides whether a renderer belongs to a spore bomb by walking up its transform parents to a node
 * whose name contains a name token, with a fallback check on the renderer's shared material names.
 * Both checks use case-insensitive substring search that allocates nothing. Each check keeps a
 * cache keyed by Unity instance ID, used only while its optimization toggle in SporeBombConfig is
 * on. Because the keys are instance IDs of scene objects, SporeBombHost calls ResetCache on each
 * level change.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DangerWarning
{
    // 孢子炸弹的识别逻辑：
    //   - 对象名携带 "SporeMushroom" / "SporeFungus"（如 SporeMushroomPrimo(Clone)），这是首选判据
    //   - 材质名携带 SporeShroom / SporeMushroom / SporeFungus，作为次级判据
    // 两者都按大小写无关的子串匹配。
    internal static class SporeBombFinder
    {
        /// <summary>
        /// Checked against every transform on the path from a renderer up to the scene root.
        /// </summary>
        private static readonly string[] NameTokens = { "SporeMushroom", "SporeFungus" };
        /// <summary>
        /// Checked against material names, and used only after the name walk finds no root.
        /// </summary>
        private static readonly string[] MaterialTokens = { "SporeShroom", "SporeMushroom", "SporeFungus" };

        // 复用的材质缓冲区，避免每次读取共享材质都产生 GC 分配。
        private static readonly List<Material> MaterialBuffer = new List<Material>();

        // 从渲染器向上查找根节点时复用的路径缓冲区：一路走过的节点先记在这里，
        // 每次查找开始时清空，避免每次调用都重新分配列表。
        private static readonly List<Transform> PathBuffer = new List<Transform>();

        // 向上查找结果缓存，键是节点（Transform）实例 ID，值是所属的孢子根节点（可能为 null，即已知阴性）。
        // 父链上走过的每个节点都会回填，同一父链上的其余渲染器只需一次字典命中。
        private static readonly Dictionary<int, Transform> RootCache = new Dictionary<int, Transform>();

        // 材质判定结果的 identity 缓存：键是材质实例 ID，值是是否孢子材质。
        // 反复出现的少数几种材质只判定一次；读操作托管堆零分配。
        private static readonly Dictionary<int, bool> MaterialIsSporeCache = new Dictionary<int, bool>();

        // 关卡切换时必须丢掉全部原生对象引用，否则失活物体回收后是残留的 Unity fake-null。
        internal static void ResetCache()
        {
            // Clears both caches and both buffers, so no Transform or Material reference survives
            // into the next level.
            RootCache.Clear();
            MaterialIsSporeCache.Clear();
            PathBuffer.Clear();
            MaterialBuffer.Clear();
        }

        internal static bool IsSporeBombName(string name)
        {
            return ContainsAny(name, NameTokens);
        }

        internal static bool IsSporeMaterialName(string name)
        {
            return ContainsAny(name, MaterialTokens);
        }

        // IndexOf 带 OrdinalIgnoreCase：扫描是分帧的热路径，用不分配的大小写无关子串查找，
        // 避免 ToLowerInvariant 为每个字符串现造一个小写副本。
        private static bool ContainsAny(string value, string[] tokens)
        {
            // Null or empty names never match.
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            // Returns on the first token found, so order affects only speed, not the result.
            for (int i = 0; i < tokens.Length; i++)
            {
                if (value.IndexOf(tokens[i], StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return true;
                }
            }

            return false;
        }

        // 只读 sharedMaterials：访问 .material 会为渲染器克隆出每实例材质，所以这里坚持读共享材质。
        internal static bool HasSporeMaterial(Renderer renderer)
        {
            if (renderer == null)
            {
                return false;
            }

            // 传入可复用缓冲区：该重载只填充缓冲区、零托管分配；
            // 无参的 sharedMaterials 每次返回新数组，扫描累积后会触发大量 GC.Alloc。
            renderer.GetSharedMaterials(MaterialBuffer);
            // GetSharedMaterials overwrites the buffer, so Count reflects only this renderer's
            // material slots.
            for (int i = 0; i < MaterialBuffer.Count; i++)
            {
                Material material = MaterialBuffer[i];
                // Empty material slots are skipped rather than treated as a non-match for the
                // whole renderer.
                if (material != null && MaterialIsSpore(material))
                {
                    return true;
                }
            }

            return false;
        }

        // 材质名判定（与查找结果缓存无关，仅与材质名判定结果缓存相关），便于排障时独立关掉。
        private static bool MaterialIsSpore(Material material)
        {
            // With the cache off, the name is compared on every call, and nothing is read from or
            // written to the dictionary.
            if (!SporeBombConfig.OptMaterialCache)
            {
                return IsSporeMaterialName(material.name);
            }

            // Keyed by instance ID, so a result, negative or positive, stays in place until
            // ResetCache.
            int id = material.GetInstanceID();
            bool cached;
            if (MaterialIsSporeCache.TryGetValue(id, out cached))
            {
                return cached;
            }

            cached = IsSporeMaterialName(material.name);
            MaterialIsSporeCache[id] = cached;
            return cached;
        }

        internal static Transform FindRoot(Transform start)
        {
            if (start == null)
            {
                return null;
            }

            // Returns the nearest matching ancestor, or the start node itself if it matches.
            if (!SporeBombConfig.OptTransformCache)
            {
                // 退回原始做法：每次从头向上查找，不写入也不读取缓存。
                for (Transform node = start; node != null; node = node.parent)
                {
                    if (IsSporeBombName(node.name))
                    {
                        return node;
                    }
                }
                return null;
            }

            // 先沿父链收集路径，直到命中终点或撞到已缓存的已知结果；
            // 再把这一段的结果整段回填，同一父链上的其他渲染器下一次即可直接命中。
            PathBuffer.Clear();
            Transform current = start;
            Transform result = null;

            // The walk stops at the first cached node, which is not added to the path because it
            // already has an entry, or at a matching name, which is added and so maps to itself.
            for (; current != null; current = current.parent)
            {
                Transform cached;
                if (RootCache.TryGetValue(current.GetInstanceID(), out cached))
                {
                    result = cached;
                    break;
                }

                PathBuffer.Add(current);
                if (IsSporeBombName(current.name))
                {
                    result = current;
                    break;
                }
            }

            // Every visited node maps to the same result, including null for a known negative.
            // Example: renderer R under child C under "SporeMushroomPrimo(Clone)" stores R, C and
            // the root as that root, so a sibling renderer under C stops at C's entry.
            for (int i = 0; i < PathBuffer.Count; i++)
            {
                RootCache[PathBuffer[i].GetInstanceID()] = result;
            }

            // Null when nothing up to the scene root matches and no cached entry said otherwise.
            return result;
        }
    }
}
