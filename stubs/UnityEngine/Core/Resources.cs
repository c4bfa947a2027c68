// Stand-in for Unity's UnityEngine.Resources and TextAsset. There is no asset database: a
// text asset is read from the program's folder "Resources" (<path>.txt, .json, .bytes, ... or the path as
// given); a prefab is a blank, empty template GameObject named after its path that Instantiate clones; any
// other asset (sprite, texture, material, audio clip, animator controller ...) is a blank object of the asked
// type named after its path. The same path and type give the same object.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly byte[] m_Bytes;

        internal TextAsset(byte[] bytes) { m_Bytes = bytes ?? new byte[0]; }

        public string text { get { return Encoding.UTF8.GetString(m_Bytes); } }

        public byte[] bytes { get { return (byte[])m_Bytes.Clone(); } }

        public override string ToString() { return text; }
    }

    public static class Resources
    {
        private static readonly string[] s_TextExtensions = { ".txt", ".json", ".bytes", ".xml", ".csv", ".html", ".htm", ".yaml", ".fnt" };
        private static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();

        // The folder the text assets are read from.
        internal static string Folder { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null) return null;
            if (systemTypeInstance == null) systemTypeInstance = typeof(Object);
            string key = systemTypeInstance.FullName + "|" + path;
            if (s_Cache.TryGetValue(key, out var cached) && !Object.IsNull(cached)) return cached;
            Object asset = Create(path, systemTypeInstance);
            if (asset != null) s_Cache[key] = asset;
            return asset;
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.SetDone();
            return op;
        }

        private static string FindTextFile(string path)
        {
            string basePath = Path.Combine(Folder, path.Replace('\\', '/').TrimStart('/'));
            foreach (var ext in s_TextExtensions)
                if (File.Exists(basePath + ext)) return basePath + ext;
            if (File.Exists(basePath)) return basePath;
            return null;
        }

        private static string ShortName(string path)
        {
            int slash = path.LastIndexOf('/');
            return slash >= 0 ? path.Substring(slash + 1) : path;
        }

        private static Object Create(string path, Type type)
        {
            if (type.IsAssignableFrom(typeof(TextAsset)) && type != typeof(GameObject))
            {
                string file = FindTextFile(path);
                if (file != null) return new TextAsset(File.ReadAllBytes(file)) { name = ShortName(path) };
                if (type == typeof(TextAsset)) return null;
            }
            if (type == typeof(Object) || type == typeof(GameObject))
                return Prefab(path);
            if (typeof(Component).IsAssignableFrom(type))
            {
                var template = Prefab(path);
                return template.GetComponent(type) ?? template.AddComponent(type);
            }
            if (type.IsAbstract) return null;
            try
            {
                var asset = (Object)Activator.CreateInstance(type, true);
                asset.name = ShortName(path);
                return asset;
            }
            catch (MissingMethodException)
            {
                return null;
            }
        }

        // A blank prefab template, filled with the content the host gives for that path.
        private static GameObject Prefab(string path)
        {
            var template = new GameObject(ShortName(path), true);
            EngineHost.prefabContent?.Invoke(path, template);
            return template;
        }

        internal static void Reset() { s_Cache.Clear(); }
    }
}
