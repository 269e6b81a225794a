/*
 * Puts photos from the Paintings folder onto a fixed set of painting and poster materials matched
 * by name. The texture is written straight into every loaded material that matches, not into a
 * copy. ApplyAll runs on scene loads, ship start and level generation. Done keeps each material
 * instance from being handled twice, including instances that had no photo or no texture property.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BirthdayPhotos
{
    internal static class PaintingSwapper
    {
        // Имя материала картины (без " (Instance)") → имя файла фото в папке Paintings.
        private static readonly Dictionary<string, string> Targets = new Dictionary<string, string>
        {
            { "LethalGothicPainting",    "classic_painting" },
            { "RuinsByTheSea",           "manor_painting_1" },
            { "WallFallingDownPainting", "manor_painting_2" },
            { "WallFallingDownPainting 1", "manor_painting_3" },
            { "Posters",                 "ship_posters" },
        };

        private static readonly string[] TextureProps = { "_BaseColorMap", "_MainTex" };
        private static readonly HashSet<int> Done = new HashSet<int>();

        public static void ApplyAll(string reason)
        {
            if (Plugin.Paintings == null || !Plugin.Paintings.Value || Plugin.PaintingPhotos.Count == 0) return;

            int changed = 0;
            foreach (var m in Resources.FindObjectsOfTypeAll<Material>())
            {
                if (m == null || Done.Contains(m.GetInstanceID())) continue;
                // Names are compared without the " (Instance)" suffix, so "Posters (Instance)" and
                // "Posters" both map to ship_posters.
                var baseName = m.name.Replace(" (Instance)", "");
                if (!Targets.TryGetValue(baseName, out var file)) continue;

                // Get normalizes the name, so ship_posters also matches a file called "Ship
                // Posters" with any loaded extension.
                var photo = Plugin.PaintingPhotos.Get(file);
                if (photo == null)
                {
                    Plugin.Log.LogWarning($"[Картина] {baseName}: нет файла {file}.jpg в папке Paintings");
                    Done.Add(m.GetInstanceID());
                    continue;
                }

                bool replaced = false;
                foreach (var prop in TextureProps)
                {
                    if (!m.HasProperty(prop)) continue;
                    // When the shader has both properties, both get the photo.
                    m.SetTexture(prop, photo.Texture);
                    replaced = true;
                }
                Done.Add(m.GetInstanceID());

                if (replaced)
                {
                    changed++;
                    Plugin.Log.LogInfo($"[Картина] {m.name} → {photo.FileName} | шейдер: {(m.shader != null ? m.shader.name : "?")}");
                }
                else
                {
                    Plugin.Log.LogWarning($"[Картина] {m.name}: у шейдера {(m.shader != null ? m.shader.name : "?")} нет _BaseColorMap/_MainTex");
                }
            }

            if (changed > 0) Plugin.Log.LogInfo($"Картины заменены: {changed} ({reason})");
        }
    }
}
