/*
 * Builds disposable scenes for the DangerWarning tests. The constructor and Dispose each call
 * UnityStub.LoadScene and then Step. In between, a test builds ground, camera, spider, player and
 * map objects and overrides config entries through Set. Dispose rolls those overrides back before
 * the scene is reloaded. GuiProbe runs a test's own IMGUI delegate.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace DangerWarning.Tests
{
    /// <summary>Runs a test's own IMGUI code in OnGUI.</summary>
    internal sealed class GuiProbe : MonoBehaviour
    {
        /// <summary>
        /// When left null, OnGUI draws nothing.
        /// </summary>
        public Action Draw;

        private void OnGUI() => Draw?.Invoke();
    }

    /// <summary>
    /// A fresh scene for one test: the objects it builds are destroyed, and the settings it changes
    /// put back, when it is disposed.
    /// </summary>
    internal sealed class TestScene : IDisposable
    {
        /// <summary>
        /// Undo actions recorded by Set; Dispose runs them newest first.
        /// </summary>
        private readonly List<Action> _restore = new List<Action>();

        public TestScene()
        {
            UnityStub.LoadScene();
            UnityStub.Step();
        }

        public void Set<T>(ConfigEntry<T> entry, T value)
        {
            // The old value is captured before overwriting. If one entry is set from 1 to 2 and
            // then to 3, disposal restores 2 and then 1, ending at the original value.
            T old = entry.Value;
            _restore.Add(() => entry.Value = old);
            entry.Value = value;
        }

        public GameObject Ground(float top, int layer = (int)HelperFunctions.LayerType.TerrainMap)
        {
            var ground = new GameObject("Ground", typeof(BoxCollider)) { layer = layer };
            // The box is 1 unit tall and centred half a unit below top, so its upper face sits
            // exactly at top: with top 10 it spans y 9 to 10.
            ground.transform.position = new Vector3(0f, top - 0.5f, 0f);
            ground.transform.localScale = new Vector3(400f, 1f, 400f);
            return ground;
        }

        public Camera Camera(Vector3 position)
        {
            // The MainCamera tag lets Unity's Camera.main find this camera.
            var camera = new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
            camera.transform.position = position;
            return camera.GetComponent<Camera>();
        }

        public Spider Spider(Vector3 anchor)
        {
            var spider = new GameObject("Spider").AddComponent<Spider>();
            spider.startPoint = new GameObject("Thread").transform;
            spider.startPoint.SetParent(spider.transform);
            spider.startPoint.position = anchor;
            spider.castRadius = 1f;
            spider.castDistance = 8f;
            return spider;
        }

        public Character Player(string nickName, Vector3 position)
        {
            // A null nickname still names the object "Player", but the owner's NickName stays
            // null.
            var go = new GameObject(nickName ?? "Player");
            go.transform.position = position;
            go.AddComponent<PhotonView>().Owner = new Player { NickName = nickName };
            return go.AddComponent<Character>();
        }

        public MapHandler Map(int biome)
        {
            MapHandler map = new GameObject("Map").AddComponent<MapHandler>();
            map.currentBiome = (MapHandler.BiomeType)biome;
            BiomeGate.Invalidate();
            return map;
        }

        public static void Near(Vector3 expected, Vector3 actual)
        {
            // Passes when the two vectors are less than 0.001 units apart.
            Xunit.Assert.True(Vector3.Distance(expected, actual) < 1e-3f, $"Expected {expected}, got {actual}");
        }

        /// <summary>The LineRenderers that the mod made under this object.</summary>
        public static List<LineRenderer> Lines(Component owner)
        {
            var lines = new List<LineRenderer>();
            // Passing true also collects lines on inactive children.
            owner.GetComponentsInChildren(true, lines);
            return lines;
        }

        public void Dispose()
        {
            for (int i = _restore.Count - 1; i >= 0; i--) _restore[i]();
            UnityStub.LoadScene();
            UnityStub.Step();
        }
    }
}
