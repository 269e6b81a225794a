using System;
using System.IO;
using BepInEx;
using BepInEx.Bootstrap;
using Unity.Netcode;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BirthdayPhotos.Tests
{
    /// <summary>
    /// Starts the plug-in once for the run, as the loader does, on a plug-in folder of small PNGs,
    /// and builds game objects the way the game does.
    /// </summary>
    internal static class Host
    {
        private static readonly byte[] Png = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4z8AAAAMBAQDJ/pLvAAAAAElFTkSuQmCC");
        private static readonly StringWriter Output = new StringWriter();

        public static readonly string Dir = Path.Combine(Path.GetTempPath(), "BirthdayPhotosTests-" + Guid.NewGuid());
        public static readonly string StartLog;
        public static readonly Shader LitShader = new Shader("HDRP/Lit", "_BaseColorMap", "_BaseColor");

        static Host()
        {
            foreach (var file in new[] { "Photos/hoarding bug.png", "Photos/bee.png", "Photos/bee hive.png", "Photos/mom.png", "Photos2/grandma.png", "Paintings/classic_painting.png" })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(Dir, file)));
                File.WriteAllBytes(Path.Combine(Dir, file), Png);
            }
            File.WriteAllText(Path.Combine(Dir, "Photos", "broken.jpg"), "not an image");
            AppDomain.CurrentDomain.ProcessExit += (_, _) => Directory.Delete(Dir, true);

            Console.SetOut(Output);
            Chainloader.PluginInfos[Plugin.Guid] = new PluginInfo { Location = Path.Combine(Dir, "BirthdayPhotos.dll") };
            new GameObject("BepInEx_Manager").AddComponent<Plugin>();
            StartLog = Output.ToString();
        }

        /// <summary>Does nothing itself: the first call runs the static constructor, which starts the plug-in.</summary>
        public static void Started() { }

        /// <summary>What the plug-in logs while the action runs.</summary>
        public static string LogOf(Action action)
        {
            var start = Output.GetStringBuilder().Length;
            action();
            return Output.ToString().Substring(start);
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++) Engine.RunFrame();
        }

        public static Material Lit(string name) => new Material(LitShader) { name = name };

        /// <summary>A spawned network object with one renderer, as the game makes monsters and items.</summary>
        public static T Make<T>(string name, Material material, Transform parent = null) where T : Component, new()
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent);
            go.AddComponent<MeshRenderer>().sharedMaterials = new[] { material };
            go.AddComponent<NetworkObject>().Spawn();
            return go.AddComponent<T>();
        }

        public static T MakeItem<T>(string itemName, bool isScrap, Material material) where T : GrabbableObject, new()
        {
            var item = Make<T>(itemName, material);
            item.itemProperties = new Item { itemName = itemName, isScrap = isScrap };
            return item;
        }

        public static Material Shown(Component component) => component.GetComponent<MeshRenderer>().sharedMaterials[0];

        public static Texture2D Photo(PhotoLibrary library, string file) => library.Get(Path.GetFileNameWithoutExtension(file)).Texture;
    }
}
