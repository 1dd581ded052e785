/*
 * A MonoBehaviour on a hidden GameObject that persists across scene loads and owns the table of
 * registered spore-bomb roots, keyed by instance ID. Update notices scene changes through the
 * scene handle, resets per-level state, obeys the biome gate and rescan requests, and advances an
 * amortized scan over every renderer, including inactive ones. OnGUI passes the same table to the
 * beacon and glow drawers during Repaint. Scan progress lives in instance fields until the
 * renderer snapshot is used up, and Init must run first to create the drawers' resources and this
 * object.
 */
using System.Collections.Generic;
using BepInEx.Logging;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace DangerWarning
{
    // 孢子炸弹检测项的宿主组件。显式挂在独立的 DontDestroyOnLoad 宿主对象上，
    // 负责分帧全场景发现与每帧绘制。
    internal sealed class SporeBombHost : MonoBehaviour
    {
        /// <summary>
        /// May be null; every use is guarded.
        /// </summary>
        private static ManualLogSource Log;
        /// <summary>
        /// Static, so repeated Init calls create only one host object.
        /// </summary>
        private static GameObject _host;

        /// <summary>
        /// Shared by scanning and both drawers; entries survive level changes unless their root was
        /// destroyed.
        /// </summary>
        private readonly Dictionary<int, SporeBombMarker.RootState> _roots = new Dictionary<int, SporeBombMarker.RootState>();
        /// <summary>
        /// Reused buffer passed to SporeBombMarker.Build for every registration.
        /// </summary>
        private readonly List<Renderer> _rendererBuffer = new List<Renderer>();

        /// <summary>
        /// Starts at int.MinValue, so the first enabled Update treats the active scene as new and
        /// schedules a scan.
        /// </summary>
        private int _lastSceneHandle = int.MinValue;
        /// <summary>
        /// Static, so RequestRescan works without access to the component instance; Update clears
        /// it when it acts on the request.
        /// </summary>
        private static bool _rescanRequested;
        /// <summary>
        /// Snapshot of all renderers taken when a scan starts; null means the next scan step takes
        /// a new one.
        /// </summary>
        private Renderer[] _fullScanRenderers;
        private int _fullScanIndex;
        private bool _fullScanPending;
        /// <summary>
        /// Real-time timestamp, so the start delay does not depend on Time.timeScale.
        /// </summary>
        private float _fullScanStartTime;

        internal static void Init(ManualLogSource log)
        {
            Log = log;
            SporeBombBeacon.Init();
            SporeBombGlow.Init();

            // Later Init calls only replace the log and re-run the drawers' Init methods.
            if (_host == null)
            {
                _host = new GameObject("DangerWarningSporeBomb");
                _host.hideFlags = HideFlags.HideAndDontSave;
                Object.DontDestroyOnLoad(_host);
                _host.AddComponent<SporeBombHost>();
            }
        }

        // 手动重新扫描请求入口；请求留到下一次 Update 消化。
        public static void RequestRescan()
        {
            _rescanRequested = true;
        }

        private void Update()
        {
            // While disabled, nothing advances; a scene change in that time is still noticed on
            // the next enabled Update, because the handle is compared then.
            if (!SporeBombConfig.IsEnabled)
            {
                return;
            }

            Scene scene = SceneManager.GetActiveScene();
            int handle = scene.handle;
            if (handle != _lastSceneHandle)
            {
                _lastSceneHandle = handle;
                ResetLevelState();
            }

            // 当前区域不允许此项检测时：清掉留存结果并连分帧扫描一起跳过。
            if (!BiomeGate.Allows(MapFeature.SporeBomb))
            {
                // Only the registered roots are cleared; a pending scan keeps its progress and
                // resumes once the gate allows it again.
                if (_roots.Count != 0)
                {
                    _roots.Clear();
                }
                return;
            }

            // A rescan discards any scan in progress and starts without the level delay; existing
            // roots are kept, so TryRegister skips the ones still alive.
            if (Hotkey.Pressed(SporeBombConfig.RescanKey) || _rescanRequested)
            {
                _rescanRequested = false;
                _fullScanPending = true;
                _fullScanRenderers = null;
                _fullScanIndex = 0;
                _fullScanStartTime = Time.realtimeSinceStartup;
                if (Log != null)
                {
                    Log.LogInfo("[孢子炸弹] 手动重新扫描全图");
                }
            }

            // Waits until the start time is reached, which is the level-entry delay or the time of
            // the rescan request.
            if (_fullScanPending && Time.realtimeSinceStartup >= _fullScanStartTime)
            {
                RunAmortizedFullScan();
            }
        }

        private void OnGUI()
        {
            // OnGUI runs for layout and input events too; drawing only on Repaint avoids drawing
            // everything several times per frame.
            if (UnityEngine.Event.current.type != EventType.Repaint || !SporeBombConfig.IsEnabled)
            {
                return;
            }

            if (SporeBombConfig.BeaconEnabled)
            {
                SporeBombBeacon.Draw(_roots);
            }

            // Called regardless of the glow switch, because SporeBombGlow.Draw checks that switch
            // itself.
            SporeBombGlow.Draw(_roots);
        }

        private void ResetLevelState()
        {
            _fullScanRenderers = null;
            _fullScanIndex = 0;
            _fullScanPending = true;
            // 进入关卡后延迟再扫描：错开加载尖峰；延迟为 0 或优化关闭时立即开始。
            float delay = SporeBombConfig.OptStartDelay ? SporeBombConfig.FullScanStartDelaySeconds : 0f;
            // Example: a 2 s delay gives a start time 2 s of real time from now; a negative value
            // is clamped to 0.
            _fullScanStartTime = Time.realtimeSinceStartup + Mathf.Max(0f, delay);
            // Finder caches are keyed by instance IDs of the previous level, so they are cleared
            // before the new scan.
            SporeBombFinder.ResetCache();
            // 换图时群系缓存立即失效，不必等 0.5 秒窗口。
            BiomeGate.Invalidate();

            List<int> staleKeys = null;
            // Stale keys are collected first because a Dictionary cannot be changed while it is
            // being enumerated; only roots whose Unity object is gone are removed.
            foreach (KeyValuePair<int, SporeBombMarker.RootState> entry in _roots)
            {
                if (entry.Value.Root == null)
                {
                    (staleKeys ?? (staleKeys = new List<int>())).Add(entry.Key);
                }
            }

            if (staleKeys == null)
            {
                return;
            }

            for (int i = 0; i < staleKeys.Count; i++)
            {
                _roots.Remove(staleKeys[i]);
            }
        }

        private void RunAmortizedFullScan()
        {
            if (_fullScanRenderers == null)
            {
                // Includes inactive objects and skips sorting; renderers created after this
                // snapshot are not seen until the next scan.
                _fullScanRenderers = Object.FindObjectsByType<Renderer>(FindObjectsInactive.Include, FindObjectsSortMode.None);
                _fullScanIndex = 0;
            }

            int perFrameLimit = SporeBombConfig.FullScanBudgetPerFrame;
            // Keeps the per-frame limit at 1 or more, so the scan always makes progress.
            if (perFrameLimit < 1)
            {
                perFrameLimit = 1;
            }
            // Example: index 2000, limit 1000 and 2500 renderers give stopAt = min(3000, 2500) =
            // 2500.
            int stopAt = Mathf.Min(_fullScanIndex + perFrameLimit, _fullScanRenderers.Length);

            // 上限按机器性能自动调整：每帧最多花这么多毫秒，低帧率机器据此自动减量。
            // 毫秒预算关闭时退化为只按个数上限执行（扫得更快但可能掉帧）。
            float msBudget = SporeBombConfig.OptMillisecondBudget ? SporeBombConfig.FullScanBudgetMilliseconds : 0f;
            // A budget of 0, or the optimization being off, becomes positive infinity, leaving
            // only the count cap.
            float timeBudget = msBudget > 0f
                ? Time.realtimeSinceStartup + msBudget * 0.001f
                : float.PositiveInfinity;

            while (_fullScanIndex < stopAt)
            {
                Renderer renderer = _fullScanRenderers[_fullScanIndex];
                // The index is advanced before the work, so a break on the time budget never
                // reprocesses this renderer.
                _fullScanIndex++;
                // Entries in the snapshot can have been destroyed since it was taken.
                if (renderer != null)
                {
                    Transform root = SporeBombFinder.FindRoot(renderer.transform);
                    // For a match found only by material, the renderer's own transform becomes the
                    // root.
                    if (root == null && SporeBombFinder.HasSporeMaterial(renderer))
                    {
                        root = renderer.transform;
                    }

                    // Skips parts whose ancestor, or the part itself, is already registered, so
                    // one bomb is not registered several times.
                    if (root != null && !IsCoveredByRegisteredRoot(renderer.transform))
                    {
                        TryRegister(root);
                    }
                }

                // The time is checked after each renderer, so at least one is processed per frame.
                if (Time.realtimeSinceStartup >= timeBudget)
                {
                    break;
                }
            }

            // Returns early while renderers remain; the next Update continues from _fullScanIndex.
            if (_fullScanIndex < _fullScanRenderers.Length)
            {
                return;
            }

            // Clears the snapshot so the array can be collected, and marks the level as fully
            // scanned.
            _fullScanPending = false;
            _fullScanRenderers = null;
            _fullScanIndex = 0;
            if (Log != null)
            {
                Log.LogDebug(string.Format("[孢子炸弹] 本关卡全场景发现完成，共登记 {0} 颗", _roots.Count));
            }
        }

        // 渲染器的父链上（含自身）已有登记过的根节点时，视为该颗孢子的零件，不另起一颗。
        private bool IsCoveredByRegisteredRoot(Transform candidate)
        {
            // Walks from the candidate up to the scene root; cost grows with the hierarchy depth.
            for (Transform node = candidate; node != null; node = node.parent)
            {
                if (_roots.ContainsKey(node.GetInstanceID()))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true only when a new state is stored.
        /// </summary>
        private bool TryRegister(Transform root)
        {
            if (root == null)
            {
                return false;
            }

            int key = root.GetInstanceID();
            SporeBombMarker.RootState existing;
            if (_roots.TryGetValue(key, out existing))
            {
                // A live entry is left alone; an entry whose root has been destroyed is dropped
                // and built again.
                if (existing.Root != null)
                {
                    return false;
                }
                _roots.Remove(key);
            }

            // A null result leaves the root unregistered, so a later scan or rescan can try it
            // again.
            SporeBombMarker.RootState state = SporeBombMarker.Build(root, _rendererBuffer);
            if (state == null)
            {
                return false;
            }

            _roots[key] = state;
            if (Log != null)
            {
                Log.LogDebug("[孢子炸弹] 已登记 " + root.name);
            }
            return true;
        }
    }
}
