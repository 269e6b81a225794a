/*
 * Loads the images of one folder into textures and picks one per name. Load reads .jpg, .jpeg and
 * .png files in ordinal file-name order into Photo entries, each with a normalized key. Get finds
 * an exact key, which the paintings use. Choose prefers the shortest key containing the requested
 * name and otherwise hashes the name, plus the salt if any, onto an index. Each choice is cached
 * per name and salt, so a name keeps its photo for the session.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace BirthdayPhotos
{
    internal class Photo
    {
        public string FileName;
        /// <summary>
        /// The file name without extension, lowercased and stripped of spaces, hyphens and
        /// underscores by Normalize.
        /// </summary>
        public string Key;
        public Texture2D Texture;
    }

    /// <summary>
    /// Библиотека фото из одной папки. Выбор для имени стабилен за сессию и зависит только от
    /// имени и содержимого папки.
    /// </summary>
    internal class PhotoLibrary
    {
        private static readonly string[] Extensions = { ".jpg", ".jpeg", ".png" };

        private readonly List<Photo> _photos = new List<Photo>();
        // ключ — имя + соль
        private readonly Dictionary<string, KeyValuePair<Photo, string>> _choices = new Dictionary<string, KeyValuePair<Photo, string>>();

        public string Name { get; }
        public int Count => _photos.Count;

        public PhotoLibrary(string name)
        {
            Name = name;
        }

        public void Load(string dir, TextureWrapMode wrap = TextureWrapMode.Repeat)
        {
            if (!Directory.Exists(dir))
            {
                Plugin.Log.LogWarning($"[{Name}] Папка не найдена: {dir}");
                return;
            }

            // The fixed ordinal order keeps the indices behind the hash fallback stable for as
            // long as the folder content stays the same.
            foreach (var file in Directory.GetFiles(dir)
                                          .Where(f => Extensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
                                          .OrderBy(f => Path.GetFileName(f), StringComparer.Ordinal))
            {
                try
                {
                    // LoadImage replaces the 2 by 2 size with the image's own. The true passed to
                    // it marks the texture non-readable after upload.
                    var texture = new Texture2D(2, 2, TextureFormat.RGBA32, true);
                    if (!ImageConversion.LoadImage(texture, File.ReadAllBytes(file), true))
                    {
                        Plugin.Log.LogError($"[{Name}] Не удалось прочитать картинку: {file}");
                        // The texture created for a failed file is destroyed, not added to the library.
                        UnityEngine.Object.Destroy(texture);
                        continue;
                    }
                    texture.name = "BirthdayPhoto_" + Path.GetFileName(file);
                    // Repeat lets Tiling repeat the photo for Photos and Photos2. Paintings are
                    // loaded with Clamp instead.
                    texture.wrapMode = wrap;
                    texture.filterMode = FilterMode.Trilinear;
                    texture.anisoLevel = 4;
                    // Не выгружается вместе с неиспользуемыми ассетами
                    texture.hideFlags = HideFlags.DontUnloadUnusedAsset;

                    _photos.Add(new Photo
                    {
                        FileName = Path.GetFileName(file),
                        Key = Normalize(Path.GetFileNameWithoutExtension(file)),
                        Texture = texture,
                    });
                }
                catch (Exception e)
                {
                    Plugin.Log.LogError($"[{Name}] Ошибка загрузки {file}: {e}");
                }
            }

            Plugin.Log.LogInfo($"[{Name}] Загружено фото: {_photos.Count} из {dir}");
        }

        /// <summary>Фото по имени файла без расширения (для картин)</summary>
        public Photo Get(string fileNameWithoutExtension)
        {
            var key = Normalize(fileNameWithoutExtension);
            return _photos.FirstOrDefault(p => p.Key == key);
        }

        public Photo Choose(string name, out string reason, ulong salt = 0)
        {
            reason = null;
            if (_photos.Count == 0) return null;

            var key = Normalize(name ?? "");
            var cacheKey = key + "#" + salt;
            // A cached entry also returns its reason, so repeated calls produce the same log text.
            if (_choices.TryGetValue(cacheKey, out var cached)) { reason = cached.Value; return cached.Key; }

            Photo chosen = null;
            if (key.Length > 0)
            {
                foreach (var p in _photos)
                {
                    if (p.Key.Contains(key))
                    {
                        // The shortest containing key wins, and on equal length the earlier file
                        // in sorted order stays. For the name "Flashlight", the keys "flashlight"
                        // and "proflashlight" both match and "flashlight" is chosen.
                        if (chosen == null || p.Key.Length < chosen.Key.Length) chosen = p;
                    }
                }
            }

            if (chosen != null)
            {
                reason = "по имени файла";
            }
            else
            {
                // The hash is reduced modulo the photo count: with 5 photos, a hash of 12 gives
                // index 2. With a salt, "key#salt" is hashed, so each instance can land on a
                // different photo.
                chosen = _photos[(int)(Fnv1a(salt == 0 ? key : key + "#" + salt) % (uint)_photos.Count)];
                reason = salt == 0 ? "по хешу" : "по хешу экземпляра";
            }

            _choices[cacheKey] = new KeyValuePair<Photo, string>(chosen, reason);
            return chosen;
        }

        public static string Normalize(string s)
        {
            var sb = new StringBuilder(s.Length);
            foreach (var c in s.ToLowerInvariant())
            {
                // For example, "Ship_Posters" and "ship posters" both become "shipposters".
                if (c == ' ' || c == '-' || c == '_') continue;
                sb.Append(c);
            }
            return sb.ToString();
        }

        private static uint Fnv1a(string s)
        {
            unchecked
            {
                uint h = 2166136261;
                // This is 32-bit FNV-1a over the UTF-8 bytes. unchecked keeps the multiply
                // wrapping modulo 2^32 even under checked compilation.
                foreach (var b in Encoding.UTF8.GetBytes(s)) { h ^= b; h *= 16777619; }
                return h;
            }
        }
    }
}
