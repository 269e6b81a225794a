/*
 * Hooks the game with Harmony postfixes and sends each event to the swappers. Enemy and item Start
 * calls schedule MaterialSwapper for the next frame. A masked enemy's suit change and the scrap
 * value sync reapply at once, while ship start and level generation run PaintingSwapper. Every
 * postfix body goes through MaterialSwapper.Safe, so an exception stays in the log instead of
 * reaching the game. IsScrap and IsStoreItem, gated by the config switches, decide which library
 * an item uses. On ship start, WriteNames also writes the enemy, scrap and store item names it
 * finds into text files beside the photos.
 */
using System;
using System.Collections.Generic;
using GameNetcodeStuff;
using HarmonyLib;
using Unity.Netcode;
using UnityEngine;

namespace BirthdayPhotos
{
    internal static class Patches
    {
        public static void Apply(Harmony harmony)
        {
            Patch(harmony, typeof(EnemyAI), "Start", nameof(EnemyStarted));
            Patch(harmony, typeof(MaskedPlayerEnemy), "Start", nameof(EnemyStarted));
            // Смена костюма у маскированных меняет материалы — применяем заново
            Patch(harmony, typeof(MaskedPlayerEnemy), "SetSuit", nameof(MaskedSuitChanged));
            Patch(harmony, typeof(GrabbableObject), "Start", nameof(ItemStarted));
            Patch(harmony, typeof(CaveDwellerPhysicsProp), "Start", nameof(ItemStarted));
            Patch(harmony, typeof(RoundManager), "SyncScrapValuesClientRpc", nameof(ScrapValuesSynced));
            Patch(harmony, typeof(StartOfRound), "Start", nameof(ShipLoaded));
            Patch(harmony, typeof(RoundManager), "FinishGeneratingLevel", nameof(DungeonGenerated));
        }

        private static void Patch(Harmony harmony, Type type, string method, string postfix)
        {
            try
            {
                // DeclaredMethod looks only at methods declared on the type itself, so each
                // subclass Start listed in Apply is patched on its own. A missing method is
                // skipped with a warning instead of stopping the rest.
                var original = AccessTools.DeclaredMethod(type, method);
                if (original == null)
                {
                    Plugin.Log.LogWarning($"Метод {type.Name}.{method} не найден — этот патч пропущен");
                    return;
                }
                // HarmonyMethod finds the private static postfix by name. Harmony fills __instance
                // with the patched object and fills other parameters by matching the original
                // method's parameter names.
                harmony.Patch(original, postfix: new HarmonyMethod(typeof(Patches), postfix));
                Plugin.Log.LogInfo($"Патч: {type.Name}.{method}");
            }
            catch (Exception e)
            {
                // A failing patch is logged and the remaining patches are still applied.
                Plugin.Log.LogError($"Не удалось пропатчить {type.Name}.{method}: {e}");
            }
        }

        private static void EnemyStarted(EnemyAI __instance) => MaterialSwapper.Safe(delegate
        {
            if (!Plugin.Enemies.Value) return;
            // Выполняем на следующем кадре
            MaterialSwapper.ApplyNextFrame(__instance, () => MaterialSwapper.ApplyEnemy(__instance));
        });

        private static void MaskedSuitChanged(MaskedPlayerEnemy __instance) => MaterialSwapper.Safe(delegate
        {
            // This runs immediately rather than next frame. Slots already holding a copy are
            // skipped, so only materials put in by the suit change get new copies.
            if (Plugin.Enemies.Value) MaterialSwapper.ApplyEnemy(__instance);
        });

        private static void ItemStarted(GrabbableObject __instance) => MaterialSwapper.Safe(delegate
        {
            // Scrap is checked first, so a scrap item never reaches the store check, and an item
            // that is neither is left alone.
            if (IsScrap(__instance))
            {
                MaterialSwapper.ApplyNextFrame(__instance, () => MaterialSwapper.ApplyItem(__instance));
            }
            else if (IsStoreItem(__instance))
            {
                MaterialSwapper.ApplyNextFrame(__instance, () => MaterialSwapper.ApplyStoreItem(__instance));
            }
        });

        // Конец генерации уровня: картины здания уже загружены
        private static void DungeonGenerated() => MaterialSwapper.Safe(() =>
            PaintingSwapper.ApplyAll("здание сгенерировано"));

        // Лут, значения которого пришли с сервера
        private static void ScrapValuesSynced(NetworkObjectReference[] spawnedScrap) => MaterialSwapper.Safe(delegate
        {
            if (spawnedScrap == null) return;
            foreach (var reference in spawnedScrap)
            {
                // References that do not resolve to a spawned object on this client are skipped.
                if (reference.TryGet(out var networkObject))
                {
                    var item = networkObject.GetComponent<GrabbableObject>();
                    // This runs without waiting a frame. An item already swapped in its Start pass
                    // only counts its existing copies again.
                    if (IsScrap(item)) MaterialSwapper.Safe(() => MaterialSwapper.ApplyItem(item));
                }
            }
        });

        /// <summary>
        /// Names are compared case-insensitively against itemName, so "Clipboard" is excluded as
        /// well.
        /// </summary>
        private static readonly HashSet<string> StoreItemExclusions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "clipboard", "Sticky note", "Body",
        };

        // Предметы магазина: всё не-scrap, кроме трупов, CaveDwellerPhysicsProp и исключений по имени.
        private static bool IsStoreItem(GrabbableObject item) =>
            Plugin.StoreItems.Value
            && item != null
            && item.itemProperties != null
            && !item.itemProperties.isScrap
            && !(item is RagdollGrabbableObject)
            && !(item is CaveDwellerPhysicsProp)
            && !StoreItemExclusions.Contains(item.itemProperties.itemName ?? "");

        private static bool IsScrap(GrabbableObject item)
        {
            return Plugin.Scrap.Value
                && item != null
                && item.itemProperties != null
                && item.itemProperties.isScrap
                // Трупы игроков не трогаем
                && !(item is RagdollGrabbableObject);
        }

        // Старт корабля: списки имён и картины корабля.
        private static void ShipLoaded(StartOfRound __instance)
        {
            // Names and paintings run in separate Safe calls, so a failure while writing the files
            // does not stop the paintings.
            MaterialSwapper.Safe(delegate
            {
                WriteNames(__instance);
            });
            MaterialSwapper.Safe(() => PaintingSwapper.ApplyAll("корабль загружен"));
        }

        private static void WriteNames(StartOfRound round)
        {
            var enemies = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
            // Every loaded EnemyType asset counts, along with each level's inside, outside and
            // daytime spawn pools. The sorted set drops duplicates regardless of case.
            foreach (var enemyType in Resources.FindObjectsOfTypeAll<EnemyType>())
                Add(enemies, enemyType != null ? enemyType.enemyName : null);
            if (round.levels != null)
            {
                foreach (var level in round.levels)
                {
                    if (level == null) continue;
                    foreach (var pool in new[] { level.Enemies, level.OutsideEnemies, level.DaytimeEnemies })
                    {
                        if (pool == null) continue;
                        foreach (var spawnable in pool)
                            Add(enemies, spawnable != null && spawnable.enemyType != null ? spawnable.enemyType.enemyName : null);
                    }
                }
            }

            var loot = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
            var store = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
            if (round.allItemsList != null && round.allItemsList.itemsList != null)
            {
                // isScrap splits the game's item list into the name lists for Photos and Photos2.
                foreach (var item in round.allItemsList.itemsList)
                    if (item != null) Add(item.isScrap ? loot : store, item.itemName);
            }

            // Photos is created if missing, but the store list is written only when Photos2
            // already exists.
            System.IO.Directory.CreateDirectory(Plugin.PhotosDir);
            System.IO.File.WriteAllLines(System.IO.Path.Combine(Plugin.PhotosDir, "_enemy_names.txt"), enemies);
            System.IO.File.WriteAllLines(System.IO.Path.Combine(Plugin.PhotosDir, "_scrap_names.txt"), loot);
            if (System.IO.Directory.Exists(Plugin.Photos2Dir))
                System.IO.File.WriteAllLines(System.IO.Path.Combine(Plugin.Photos2Dir, "_item_names.txt"), store);
            Plugin.Log.LogInfo($"Записаны имена: монстров {enemies.Count} (_enemy_names.txt), лута {loot.Count} (_scrap_names.txt), "
                             + $"предметов магазина {store.Count} (Photos2/_item_names.txt)");
            Plugin.Log.LogInfo("Монстры: " + string.Join(", ", enemies));
        }

        private static void Add(SortedSet<string> set, string name)
        {
            // Names are trimmed and blank or null ones are dropped, so "Flashlight " and
            // "flashlight" end up as one entry.
            if (!string.IsNullOrWhiteSpace(name)) set.Add(name.Trim());
        }
    }
}
