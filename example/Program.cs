// The start: does the host's part and no more. It sets the config folder, loads the plug-in as
// BepInEx does, builds a small scene, steps a few seconds of frames pressing F3 once, and prints
// the lines, the warning, the marks and the panel captions that the mod made.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx;
using DangerWarning;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Object = UnityEngine.Object;

// Must run before the plug-in is added, because the BaseUnityPlugin constructor builds its cfg
// path from Paths.ConfigPath at that moment, so a later change would not move the file.
Paths.ConfigPath = args.Length > 0 ? args[0] : Path.Combine("BepInEx", "config");
// Parsed with the invariant culture; a non-numeric second argument throws, and the number is cast
// to BiomeType below as it stands.
int biome = args.Length > 1 ? int.Parse(args[1], CultureInfo.InvariantCulture) : 1;

var manager = new GameObject("BepInEx_Manager");
Object.DontDestroyOnLoad(manager);
manager.AddComponent<Plugin>();

var camera = new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
camera.transform.position = new Vector3(0f, 6f, -12f);
new GameObject("Map").AddComponent<MapHandler>().currentBiome = (MapHandler.BiomeType)biome;
MobManager mobs = new GameObject("Mobs").AddComponent<MobManager>();

// The layer matters because Physics.Raycast skips objects whose layer is not in its mask. With the
// default unit box scaled to 400×1×400 at y 3.5, the top face sits at y 4, so the characters
// placed at y 4.5 stand half a unit above it and the frog at y 4 rests on it.
var ground = new GameObject("Ground", typeof(BoxCollider)) { layer = (int)HelperFunctions.LayerType.TerrainMap };
ground.transform.position = new Vector3(0f, 3.5f, 0f);
ground.transform.localScale = new Vector3(400f, 1f, 400f);

Character Player(string name, Vector3 position)
{
    var go = new GameObject(name);
    go.transform.position = position;
    go.AddComponent<PhotonView>().Owner = new Player { NickName = name };
    return go.AddComponent<Character>();
}

Character.localCharacter = Player("Me", new Vector3(0f, 4.5f, 0f));
Player("Friend", new Vector3(8f, 4.5f, 6f));

var spider = new GameObject("Spider").AddComponent<Spider>();
spider.startPoint = new GameObject("Thread").transform;
spider.startPoint.SetParent(spider.transform);
// The ground's top face at y 4 lies 6 units below this thread start.
spider.startPoint.position = new Vector3(3f, 10f, 5f);
spider.castRadius = 1f;
spider.castDistance = 8f;

var condor = new GameObject("Condor").AddComponent<Condor>();
condor.transform.position = new Vector3(-10f, 30f, 20f);

var frog = new GameObject("Frog");
frog.transform.position = new Vector3(-4f, 4f, 14f);
mobs.mobs.Add(frog.AddComponent<FrogTongue>());

var mushroom = new GameObject("SporeMushroomPrimo(Clone)");
mushroom.transform.position = new Vector3(1f, 4f, -4f);
var cap = new GameObject("Cap", typeof(MeshRenderer));
cap.transform.SetParent(mushroom.transform);
cap.transform.localPosition = new Vector3(0f, 0.5f, 0f);

UnityStub.Run(2.5f);
condor.Swoop(Character.localCharacter);
UnityStub.Press(KeyCode.F3);
UnityStub.Run(0.5f);

Console.WriteLine();
// Include also lists lines on inactive objects; whether each one is shown comes from its enabled
// flag, printed alongside.
foreach (LineRenderer line in Object.FindObjectsByType<LineRenderer>(FindObjectsInactive.Include, FindObjectsSortMode.None))
{
    Console.WriteLine($"Line under {line.transform.parent.name}: {line.GetPosition(0)} -> {line.GetPosition(1)}, shown: {line.enabled}");
}

foreach (GuiRecord mark in UnityStub.Drawn.Where(r => r.Source != "DangerWarningMenu"))
{
    Console.WriteLine($"{mark.Source} drew {mark.Kind} {mark.Text} at {mark.Rect}, colour {mark.Color}");
}

// Texture draws and blank captions are dropped, leaving only the panel's text, trimmed and joined
// with bars.
Console.WriteLine("Panel: " + string.Join(" | ", UnityStub.Drawn
    .Where(r => r.Source == "DangerWarningMenu" && !string.IsNullOrWhiteSpace(r.Text) && r.Kind != "Texture")
    .Select(r => r.Text.Trim())));
