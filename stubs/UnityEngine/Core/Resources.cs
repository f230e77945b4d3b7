// Stand-in for the Unity engine (UnityEngine): Resources, reading <app folder>/Resources/<path>.* (where
// src/Resources is copied): text files as TextAsset, images as Texture2D or Sprite, fonts as Font,
// .mat placeholders (their shader's name) as Material. There are no prefabs: asking for one gives
// null, as Unity does for a missing asset, unless a driver has handed one in with SetPrefab.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly string[] imageExtensions = { ".png", ".jpg", ".jpeg" };
        private static readonly string[] textExtensions = { ".txt", ".json", ".bytes", ".csv", ".xml", ".html", ".htm", ".yaml", ".fnt" };
        private static readonly string[] fontExtensions = { ".ttf", ".otf" };
        private static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        private static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

        // Not a Unity API: a driver or test hands in the object a prefab at this path would give
        // (null takes it back); Load then gives it as Unity gives a prefab.
        public static void SetPrefab(string path, GameObject prefab)
        {
            if (prefab == null)
            {
                prefabs.Remove(path);
            }
            else
            {
                prefabs[path] = prefab;
            }
        }

        private static string Root
        {
            get { return Path.Combine(AppContext.BaseDirectory, "Resources"); }
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            GameObject prefab;
            if (prefabs.TryGetValue(path, out prefab) && systemTypeInstance.IsInstanceOfType(prefab))
            {
                return prefab;
            }
            string full = Path.Combine(Root, path.Replace('\\', '/'));
            string dir = Path.GetDirectoryName(full);
            string file = Path.GetFileName(full);
            if (!Directory.Exists(dir))
            {
                return null;
            }
            foreach (string candidate in Directory.GetFiles(dir, file + ".*"))
            {
                if (Path.GetFileNameWithoutExtension(candidate) != file)
                {
                    continue;
                }
                Object asset = LoadFile(candidate, systemTypeInstance);
                if (asset != null)
                {
                    return asset;
                }
            }
            return null;
        }

        public static Object[] LoadAll(string path)
        {
            return LoadAll(path, typeof(Object));
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            Object[] all = LoadAll(path, typeof(T));
            T[] result = new T[all.Length];
            for (int i = 0; i < all.Length; i++)
            {
                result[i] = (T)all[i];
            }
            return result;
        }

        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            List<Object> found = new List<Object>();
            string dir = Path.Combine(Root, path.Replace('\\', '/'));
            if (Directory.Exists(dir))
            {
                List<string> files = new List<string>(Directory.GetFiles(dir, "*", SearchOption.AllDirectories));
                files.Sort(StringComparer.Ordinal);
                foreach (string f in files)
                {
                    Object asset = LoadFile(f, systemTypeInstance);
                    if (asset != null)
                    {
                        found.Add(asset);
                    }
                }
            }
            else
            {
                Object single = Load(path, systemTypeInstance);
                if (single != null)
                {
                    found.Add(single);
                }
            }
            return found.ToArray();
        }

        /// <summary>
        /// In this stub any path asked for as a Font gives a new Font named after the file, and
        /// every other type gives null. Unity gives only its own built-in assets of the names it
        /// knows.
        /// </summary>
        public static Object GetBuiltinResource(Type type, string path)
        {
            if (type == typeof(Font))
            {
                return new Font(Path.GetFileNameWithoutExtension(path));
            }
            return null;
        }

        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            return (T)GetBuiltinResource(typeof(T), path);
        }

        /// <summary>
        /// This stub empties the whole cache, used or not, and hands back an operation that is
        /// already done. Unity unloads only assets nothing refers to, and its operation finishes
        /// later.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            lock (cache)
            {
                cache.Clear();
            }
            AsyncOperation op = new AsyncOperation();
            op.SetDone();
            return op;
        }

        /// <summary>
        /// Does nothing in this stub, so the asset stays in the cache, while Unity unloads the
        /// asset from memory.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload)
        {
        }

        // Loads one file as the asked type; null when the file is not of that kind.
        private static Object LoadFile(string file, Type type)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            string key = file + "|" + type.FullName;
            lock (cache)
            {
                Object cached;
                if (cache.TryGetValue(key, out cached) && cached != null)
                {
                    return cached;
                }
            }
            Object asset = null;
            string name = Path.GetFileNameWithoutExtension(file);
            if (Array.IndexOf(imageExtensions, ext) >= 0)
            {
                Texture2D texture = new Texture2D(2, 2);
                texture.LoadImage(File.ReadAllBytes(file));
                texture.name = name;
                // In this stub any image can be loaded as a Sprite, built over the whole texture
                // with a centred pivot. In Unity a Sprite comes only from a texture imported as
                // one, with the rect and pivot set at import.
                if (type == typeof(Sprite))
                {
                    Sprite sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                    sprite.name = name;
                    asset = sprite;
                }
                else
                {
                    asset = texture;
                }
            }
            else if (Array.IndexOf(textExtensions, ext) >= 0)
            {
                asset = new TextAsset(File.ReadAllBytes(file));
                asset.name = name;
            }
            else if (Array.IndexOf(fontExtensions, ext) >= 0)
            {
                asset = new Font(name);
            }
            else if (ext == ".mat")
            {
                // A material placeholder holds the name of its shader.
                asset = new Material(Shader.Find(File.ReadAllText(file).Trim()));
                asset.name = name;
            }
            if (asset == null || !type.IsInstanceOfType(asset))
            {
                return null;
            }
            lock (cache)
            {
                cache[key] = asset;
            }
            return asset;
        }
    }
}
