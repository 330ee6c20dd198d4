// Stand-in for the Unity engine: Resources and TextAsset. Resources.Load reads the files under the Resources
// folder that the host names: data files as TextAssets, prefab files (PrefabFile.cs) as GameObjects. Missing art
// loads as a blank placeholder of the asked type, named after its path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        internal byte[] mBytes = new byte[0];

        public string text
        {
            get { return Encoding.UTF8.GetString(mBytes); }
        }

        public byte[] bytes
        {
            get { return mBytes; }
        }
    }

    public static class Resources
    {
        static readonly string[] kTextExtensions = new string[] { ".txt", ".bytes", ".json", ".xml", ".csv" };

        internal static string sRootPath = "Resources";
        internal static Dictionary<string, Object> sCache = new Dictionary<string, Object>();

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
            Type type = systemTypeInstance ?? typeof(Object);
            string key = path.ToLowerInvariant() + "|" + type.FullName;
            // A prefab is one asset, whatever type it is asked for as: it is cached as a GameObject.
            string prefabKey = path.ToLowerInvariant() + "|" + typeof(GameObject).FullName;
            Object cached;
            if ((sCache.TryGetValue(key, out cached) && cached) ||
                (type.IsAssignableFrom(typeof(GameObject)) && sCache.TryGetValue(prefabKey, out cached) && cached))
            {
                return cached;
            }
            Object loaded = LoadUncached(path, type, prefabKey);
            if (loaded != null)
            {
                sCache[key] = loaded;
            }
            return loaded;
        }

        static Object LoadUncached(string path, Type type, string prefabKey)
        {
            if (type.IsAssignableFrom(typeof(GameObject)))
            {
                string prefab = FindFile(path, new string[] { PrefabFile.kExtension });
                if (prefab != null)
                {
                    return PrefabFile.Read(prefab, prefabKey);
                }
            }
            if (type.IsAssignableFrom(typeof(TextAsset)))
            {
                string file = FindFile(path, kTextExtensions);
                if (file != null)
                {
                    TextAsset asset = new TextAsset();
                    asset.mName = Path.GetFileNameWithoutExtension(file);
                    asset.mBytes = File.ReadAllBytes(file);
                    return asset;
                }
            }
            if (type == typeof(TextAsset))
            {
                return null;
            }
            // Unity's Resources.Load gives null when no asset is at the path; here only a
            // TextAsset request does, so Load("a/missing") as Object yields an empty GameObject
            // named missing.
            string name = path.Substring(path.LastIndexOf('/') + 1);
            if (type.IsAssignableFrom(typeof(GameObject)))
            {
                GameObject blank = GameObject.CreateBare(name);
                blank.mIsAsset = true;
                return blank;
            }
            Object placeholder = (Object)Activator.CreateInstance(type, true);
            placeholder.mName = name;
            return placeholder;
        }

        /// <summary>
        /// Empty here, and the asset stays in the cache; Unity frees the asset's loaded data and
        /// reads it again from disk when next used.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload)
        {
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // Finished at once and clears nothing; in Unity the operation runs in the background
            // and drops assets no longer referenced.
            AsyncOperation operation = new AsyncOperation();
            operation.mDone = true;
            return operation;
        }

        // The file for a resource path, its folders and name matched without regard to case.
        internal static string FindFile(string path, string[] extensions)
        {
            string[] parts = path.Replace('\\', '/').Trim('/').Split('/');
            string folder = sRootPath;
            for (int i = 0; i < parts.Length - 1; i++)
            {
                folder = FindEntry(Directory.Exists(folder) ? Directory.GetDirectories(folder) : new string[0], parts[i]);
                if (folder == null)
                {
                    return null;
                }
            }
            if (!Directory.Exists(folder))
            {
                return null;
            }
            string[] files = Directory.GetFiles(folder);
            foreach (string extension in extensions)
            {
                string found = FindEntry(files, parts[parts.Length - 1] + extension);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        static string FindEntry(string[] entries, string name)
        {
            foreach (string entry in entries)
            {
                if (string.Equals(Path.GetFileName(entry), name, StringComparison.OrdinalIgnoreCase))
                {
                    return entry;
                }
            }
            return null;
        }
    }
}
