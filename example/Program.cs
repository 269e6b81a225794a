// Plays the mod loader's and the game's part with the stand-ins in stubs/: loads the plug-in
// from DIR as the loader does, runs one round of the game and prints which texture each
// material shows.
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using BepInEx.Bootstrap;
using BirthdayPhotos;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;

// Exits with code 1 and a usage line unless exactly one argument, the plug-in folder, is given.
if (args.Length != 1)
{
    Console.Error.WriteLine("usage: dotnet run --project example -- DIR");
    return 1;
}

var dir = Path.GetFullPath(args[0]);
// This must come before AddComponent, because the BaseUnityPlugin constructor looks the plug-in up
// in this table by its GUID and throws KeyNotFoundException without the entry. Location names a
// file directly inside DIR.
Chainloader.PluginInfos[Plugin.Guid] = new PluginInfo { Location = Path.Combine(dir, "BirthdayPhotos.dll") };
// Adding the component constructs the plug-in and calls its Awake at once; its Start waits for the
// first frame.
new GameObject("BepInEx_Manager").AddComponent<Plugin>();

SceneManager.LoadScene("SampleSceneRelay");

// The shader lists only _BaseColorMap and _BaseColor, so HasProperty is true for those two names
// alone.
var lit = new Shader("HDRP/Lit", "_BaseColorMap", "_BaseColor");
Material Lit(string name) => new Material(lit) { name = name };
var roots = new List<GameObject>();
// The behaviour T is added last, so its Awake already finds the renderer and a spawned network
// object; each root is kept for the listing at the end.
T Spawn<T>(string name, Material material) where T : Component, new()
{
    var go = new GameObject(name);
    go.AddComponent<MeshRenderer>().sharedMaterials = new[] { material };
    go.AddComponent<NetworkObject>().Spawn();
    roots.Add(go);
    return go.AddComponent<T>();
}

var bug = new EnemyType { enemyName = "Hoarding bug" };
var masked = new EnemyType { enemyName = "Masked" };
var level = new SelectableLevel();
level.Enemies.Add(new SpawnableEnemyWithRarity { enemyType = bug });
level.OutsideEnemies.Add(new SpawnableEnemyWithRarity { enemyType = new EnemyType { enemyName = "Forest giant" } });
var axle = new Item { itemName = "Large axle", isScrap = true };
var flashlight = new Item { itemName = "Flashlight" };
var clipboard = new Item { itemName = "clipboard" };
var ship = new GameObject("StartOfRound").AddComponent<StartOfRound>();
ship.levels = new[] { level };
ship.allItemsList = new AllItemsList { itemsList = { axle, flashlight, clipboard, new Item { itemName = "Shovel" } } };

var monster = Spawn<EnemyAI>("HoarderBug", Lit("HoarderBugMat"));
monster.enemyType = bug;
var radarDot = new GameObject("MapDot") { layer = LayerMask.NameToLayer("MapRadar") };
radarDot.transform.SetParent(monster.transform);
radarDot.AddComponent<MeshRenderer>().sharedMaterials = new[] { Lit("MapDotMat") };
var maskedEnemy = Spawn<MaskedPlayerEnemy>("MaskedPlayerEnemy", Lit("ScavengerSuit"));
maskedEnemy.enemyType = masked;
var scrapMaterial = Lit("AxleMat");
var scrap = Spawn<GrabbableObject>("LargeAxle", scrapMaterial);
scrap.itemProperties = axle;
Spawn<GrabbableObject>("Flashlight", Lit("FlashlightMat")).itemProperties = flashlight;
Spawn<GrabbableObject>("Clipboard", Lit("ClipboardMat")).itemProperties = clipboard;
var paintings = new[] { Lit("LethalGothicPainting"), Lit("Posters (Instance)"), Lit("RuinsByTheSea") };

var roundManager = new GameObject("RoundManager").AddComponent<RoundManager>();
roundManager.FinishGeneratingLevel();
// The first frame runs Start on every component added so far, the plug-in and the ship included;
// the other two frames each step every running coroutine once.
for (int i = 0; i < 3; i++) Engine.RunFrame();

maskedEnemy.GetComponent<MeshRenderer>().sharedMaterials = new[] { Lit("BunnySuit") };
maskedEnemy.SetSuit(2);
// Puts the plain axle material back so the listing shows what the value sync below does to it.
scrap.GetComponent<MeshRenderer>().sharedMaterials = new[] { scrapMaterial };
Engine.RunFrame();
roundManager.SyncScrapValuesClientRpc(new[] { new NetworkObjectReference(scrap.GetComponent<NetworkObject>()) }, new[] { 40 });

Console.WriteLine();
string Shown(Material m) => $"{m.name} -> {m.GetTexture("_BaseColorMap")?.name ?? "(no texture)"}";
foreach (var root in roots)
    foreach (var renderer in root.GetComponentsInChildren<Renderer>(true))
        Console.WriteLine($"{root.name}/{renderer.name}: {string.Join(", ", Array.ConvertAll(renderer.sharedMaterials, Shown))}");
foreach (var painting in paintings) Console.WriteLine("painting " + Shown(painting));
return 0;
