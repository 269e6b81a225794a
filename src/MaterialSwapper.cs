/*
 * Gives enemies, scrap and store items photo textures by replacing each renderer's materials with
 * cached copies whose base texture is a photo from a PhotoLibrary. The patch postfixes call
 * ApplyEnemy, ApplyItem or ApplyStoreItem, usually one frame late through ApplyNextFrame. Each of
 * these collects mesh renderers and passes them to Apply, which asks the library for a photo by
 * display name and writes copies from GetCopy back into the renderers. The static caches last the
 * whole session: Copies shares one copy per source material and photo, OurMaterials marks those
 * copies, and LoggedObjects keeps logging to the first pass per object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

namespace BirthdayPhotos
{
    internal static class MaterialSwapper
    {
        // Свойства базовой текстуры и базового цвета в шейдерах игры.
        private static readonly string[] TextureProps = { "_BaseColorMap", "_MainTex" };
        private static readonly string[] ColorProps = { "_BaseColor", "_Color" };

        // Одна копия материала на пару «исходный материал + фото» — объекты делят материалы.
        private static readonly Dictionary<string, Material> Copies = new Dictionary<string, Material>();
        /// <summary>
        /// Instance ids of copies made by GetCopy. A material found here is already swapped, so it
        /// is counted rather than copied again.
        /// </summary>
        private static readonly HashSet<int> OurMaterials = new HashSet<int>();
        /// <summary>
        /// Instance ids of targets already seen by Apply. The missing-photo warning and the report
        /// are written on the first pass, and later only when a pass replaces something.
        /// </summary>
        private static readonly HashSet<int> LoggedObjects = new HashSet<int>();
        /// <summary>
        /// -2 means the layer has not been looked up yet. NameToLayer returns -1 for an unknown
        /// layer, so -2 cannot clash with a real result.
        /// </summary>
        private static int radarLayer = -2;

        // --- Отложенный запуск ---
        // Замена выполняется на следующем кадре, после Start самого объекта.

        public static void ApplyNextFrame(MonoBehaviour owner, Action apply)
        {
            try { owner.StartCoroutine(NextFrame(apply)); }
            catch (Exception e)
            {
                Plugin.Log.LogError($"Не удалось запланировать замену для {owner?.name}: {e}");
            }
        }

        private static IEnumerator NextFrame(Action apply)
        {
            // Yielding null resumes on the next frame, after the object's own Start has run.
            yield return null;
            Safe(apply);
        }

        public static void Safe(Action action)
        {
            // Errors are logged and swallowed, so a failing swap does not propagate into the
            // patched game method.
            try { action(); }
            catch (Exception e) { Plugin.Log.LogError($"Ошибка замены текстуры: {e}"); }
        }

        // --- Монстры и предметы ---
        // Рендереры на слое MapRadar (миникарта) пропускаются.

        public static void ApplyEnemy(EnemyAI enemy)
        {
            if (enemy == null) return;
            var name = enemy.enemyType != null ? enemy.enemyType.enemyName : enemy.gameObject.name;
            // Renderers that have a GrabbableObject or PlayerControllerB in their parent chain are
            // left out, inactive ones included. This way items and players parented to the enemy
            // keep their materials.
            var renderers = Renderers(enemy.gameObject)
                .Where(r => r.GetComponentInParent<GrabbableObject>(true) == null
                            && r.GetComponentInParent<PlayerControllerB>(true) == null);
            Apply(enemy, "Монстр", name, renderers, Plugin.MainPhotos, salt: 0UL);
        }

        // Лут: фото из папки Photos.
        public static void ApplyItem(GrabbableObject item)
        {
            if (item == null || item.itemProperties == null) return;
            // Keeping only renderers whose nearest GrabbableObject is this item skips other items
            // nested inside it.
            var renderers = Renderers(item.gameObject).Where(r => r.GetComponentInParent<GrabbableObject>(true) == item);
            Apply(item, "Лут", item.itemProperties.itemName, renderers, Plugin.MainPhotos, salt: 0UL);
        }

        // Предметы магазина: фото из папки Photos2, у каждого экземпляра своё.
        public static void ApplyStoreItem(GrabbableObject item)
        {
            if (item == null || item.itemProperties == null) return;
            var renderers = Renderers(item.gameObject).Where(r => r.GetComponentInParent<GrabbableObject>(true) == item);
            // Adding 1 keeps salt 0 for the unsalted case, so the object with NetworkObjectId 0
            // gets salt 1 and still its own pick. An unspawned item falls back to the shared
            // per-name choice.
            var salt = item.IsSpawned ? item.NetworkObjectId + 1UL : 0UL;
            Apply(item, "Предмет", item.itemProperties.itemName, renderers, Plugin.StorePhotos, salt);
        }

        private static IEnumerable<Renderer> Renderers(GameObject root)
        {
            if (radarLayer == -2) radarLayer = LayerMask.NameToLayer("MapRadar");
            // Only mesh and skinned mesh renderers count, which leaves out particle, line and
            // other renderer kinds as well as the minimap layer.
            return root.GetComponentsInChildren<Renderer>(true)
                .Where(r => (r is MeshRenderer || r is SkinnedMeshRenderer) && r.gameObject.layer != radarLayer);
        }

        private static void Apply(Component target, string kind, string name, IEnumerable<Renderer> renderers, PhotoLibrary library, ulong salt)
        {
            var photo = library.Choose(name, out var reason, salt);
            var firstTime = LoggedObjects.Add(target.GetInstanceID());

            if (photo == null)
            {
                if (firstTime) Plugin.Log.LogWarning($"[{kind}] {name}: нет фото в папке {library.Name} — пропускаю");
                return;
            }

            int total = 0, replaced = 0, ours = 0;
            var shaders = new SortedSet<string>();
            var skipped = new SortedSet<string>();

            foreach (var renderer in renderers)
            {
                // The sharedMaterials getter returns a copy of the array. Edits therefore go into
                // mats and are written back below, only when something changed.
                var mats = renderer.sharedMaterials;
                bool changed = false;
                for (int i = 0; i < mats.Length; i++)
                {
                    var m = mats[i];
                    if (m == null) continue;
                    total++;
                    var shaderName = m.shader != null ? m.shader.name : "?";
                    shaders.Add(shaderName);

                    // A slot that already holds a copy is left in place and counted in ours, so
                    // running again on the same renderer never copies a copy.
                    if (OurMaterials.Contains(m.GetInstanceID())) { ours++; continue; }

                    var copy = GetCopy(m, photo);
                    // GetCopy returns null when the shader has neither texture property. The slot
                    // keeps its material and the shader name goes into the report.
                    if (copy == null) { skipped.Add(shaderName); continue; }

                    mats[i] = copy;
                    changed = true;
                    replaced++;
                }
                if (changed) renderer.sharedMaterials = mats;
            }

            // Повторные вызовы без замен не спамят лог
            if (!firstTime && replaced == 0) return;

            // ours counts as replaced in the report. For example, 3 slots with 2 swapped earlier
            // and 1 swapped now report 3 of 3.
            var line = $"[{kind}] {name} → {photo.FileName} ({reason}) | заменено материалов: {replaced + ours} из {total}"
                     + $" | шейдеры: {(shaders.Count > 0 ? string.Join(", ", shaders) : "нет")}";
            if (skipped.Count > 0) line += $" | без _BaseColorMap/_MainTex: {string.Join(", ", skipped)}";
            Plugin.Log.LogInfo(line);
        }

        private static Material GetCopy(Material src, Photo photo)
        {
            // Ключ — оба id: один исходный материал может получить разные фото.
            var key = src.GetInstanceID() + "|" + photo.Texture.GetInstanceID();
            // The copy != null test uses Unity's null check, so a destroyed copy is rebuilt
            // instead of reused.
            if (Copies.TryGetValue(key, out var copy) && copy != null) return copy;

            // Шейдер должен уметь хотя бы одно из свойств — иначе это не наш материал
            if (!TextureProps.Any(src.HasProperty)) return null;

            copy = new Material(src)
            {
                name = src.name + " (BirthdayPhoto)",
                // Копия не выгружается вместе с неиспользуемыми ассетами.
                hideFlags = HideFlags.DontUnloadUnusedAsset,
            };

            // Tiling задаётся в свойствах самой копии, исходный материал не меняется
            var t = Plugin.Tiling.Value;
            foreach (var prop in TextureProps)
            {
                if (!copy.HasProperty(prop)) continue;
                copy.SetTexture(prop, photo.Texture);
                // A scale of t by t repeats the photo t times in each direction, so Tiling 3 gives
                // a 3 by 3 grid. The repeat relies on the Repeat wrap mode that MainPhotos and
                // StorePhotos are loaded with.
                copy.SetTextureScale(prop, new Vector2(t, t));
                copy.SetTextureOffset(prop, Vector2.zero);
            }

            // Белый цвет снимает вклад цвета, который исходный материал множил на текстуру
            foreach (var prop in ColorProps)
            {
                if (copy.HasProperty(prop)) copy.SetColor(prop, Color.white);
            }

            Copies[key] = copy;
            OurMaterials.Add(copy.GetInstanceID());
            return copy;
        }
    }
}
