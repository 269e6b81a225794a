/*
 * BepInEx entry point. Awake binds the config switches and loads the three photo folders that sit
 * beside the plugin DLL. It then installs the Harmony patches and re-runs PaintingSwapper on every
 * scene load. The libraries load before the patches, so the first postfix already finds its
 * photos. The swappers and patches all read the static fields declared here.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace BirthdayPhotos
{
    [BepInPlugin(Guid, PluginName, Version)]
    public class Plugin : BaseUnityPlugin
    {
        public const string Guid = "birthday.birthdayphotos";
        public const string PluginName = "BirthdayPhotos";
        public const string Version = "1.2.0";

        internal static ManualLogSource Log;
        internal static ConfigEntry<bool> Enemies;
        internal static ConfigEntry<bool> Scrap;
        internal static ConfigEntry<bool> StoreItems;
        internal static ConfigEntry<bool> Paintings;
        internal static ConfigEntry<int> Tiling;

        internal static string PhotosDir;
        internal static string Photos2Dir;

        /// <summary>
        /// Created with the class and filled in Awake. The names are the folder names shown in log
        /// lines.
        /// </summary>
        internal static readonly PhotoLibrary MainPhotos = new PhotoLibrary("Photos");
        internal static readonly PhotoLibrary StorePhotos = new PhotoLibrary("Photos2");
        internal static readonly PhotoLibrary PaintingPhotos = new PhotoLibrary("Paintings");

        private void Awake()
        {
            // Log is set before the try so the catch below can report errors.
            Log = Logger;
            try
            {
                Enemies = Config.Bind("General", "Enemies", true, "Ставить фото на монстров (папка Photos)");
                Scrap = Config.Bind("General", "Scrap", true, "Ставить фото на лут (scrap, папка Photos)");
                StoreItems = Config.Bind("General", "StoreItems", true, "Ставить фото на предметы из магазина: фонарики, лопаты, рации и т.д. (папка Photos2)");
                Paintings = Config.Bind("General", "Paintings", true, "Заменить картины в особняке, картину-украшение корабля и постеры на корабле (папка Paintings)");
                // AcceptableValueRange keeps Tiling between 1 and 10 when it is read through the
                // config.
                Tiling = Config.Bind("General", "Tiling", 1,
                    new ConfigDescription("1 = одно фото на материал, 3 = сетка 3×3 и т.д. (монстры и предметы)",
                                          new AcceptableValueRange<int>(1, 10)));

                var pluginDir = System.IO.Path.GetDirectoryName(Info.Location);
                PhotosDir = System.IO.Path.Combine(pluginDir, "Photos");
                Photos2Dir = System.IO.Path.Combine(pluginDir, "Photos2");
                MainPhotos.Load(PhotosDir);
                StorePhotos.Load(Photos2Dir);
                // Paintings use Clamp, so an image shown once does not pick up pixels wrapping in
                // from the opposite edge.
                PaintingPhotos.Load(System.IO.Path.Combine(pluginDir, "Paintings"), TextureWrapMode.Clamp);

                // The plugin GUID doubles as the Harmony id.
                Patches.Apply(new Harmony(Guid));

                // Картины проверяются при каждой загрузке сцены
                SceneManager.sceneLoaded += (scene, _) => MaterialSwapper.Safe(() => PaintingSwapper.ApplyAll("сцена " + scene.name));

                Log.LogInfo($"{PluginName} {Version} загружен. Enemies={Enemies.Value}, Scrap={Scrap.Value}, "
                          + $"StoreItems={StoreItems.Value}, Paintings={Paintings.Value}, Tiling={Tiling.Value}");
            }
            catch (System.Exception e)
            {
                Log.LogError($"Ошибка запуска плагина: {e}");
            }
        }
    }
}
