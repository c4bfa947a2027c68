// Stand-in for Unity's UnityEngine.PlayerPrefs: int, float and string values kept in the JSON file
// "playerprefs.json" under Application.persistentDataPath, written on every change.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Keeps the int, float and string maps of one store under a lock, and reads the store from the
    /// file on first use. Each setter first drops the key from all three maps, so a key holds one
    /// type. Every change rewrites the file through a temporary file and a move.
    /// </summary>
    public static class PlayerPrefs
    {
        private sealed class Store
        {
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
        }

        private static readonly object s_Lock = new object();
        private static Store s_Store;

        private static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); } }

        private static Store Data
        {
            get
            {
                if (s_Store == null)
                {
                    s_Store = new Store();
                    try
                    {
                        if (File.Exists(FilePath))
                            s_Store = JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath)) ?? new Store();
                    }
                    catch (Exception e)
                    {
                        Debug.LogWarning("PlayerPrefs: cannot read " + FilePath + ": " + e.Message);
                    }
                }
                return s_Store;
            }
        }

        // Forgets the values in memory, so that the next access reads the file (after the folder changed).
        internal static void Reload()
        {
            lock (s_Lock) s_Store = null;
        }

        private static void Write()
        {
            try
            {
                string json = JsonSerializer.Serialize(s_Store, new JsonSerializerOptions { WriteIndented = true });
                string tmp = FilePath + ".tmp";
                File.WriteAllText(tmp, json);
                File.Move(tmp, FilePath, true);
            }
            catch (Exception e)
            {
                Debug.LogWarning("PlayerPrefs: cannot write " + FilePath + ": " + e.Message);
            }
        }

        private static void RemoveEverywhere(Store d, string key)
        {
            d.ints.Remove(key);
            d.floats.Remove(key);
            d.strings.Remove(key);
        }

        public static void SetInt(string key, int value)
        {
            lock (s_Lock)
            {
                var d = Data;
                RemoveEverywhere(d, key);
                d.ints[key] = value;
                Write();
            }
        }

        public static int GetInt(string key) { return GetInt(key, 0); }

        public static int GetInt(string key, int defaultValue)
        {
            lock (s_Lock) return Data.ints.TryGetValue(key, out int v) ? v : defaultValue;
        }

        public static void SetFloat(string key, float value)
        {
            lock (s_Lock)
            {
                var d = Data;
                RemoveEverywhere(d, key);
                d.floats[key] = value;
                Write();
            }
        }

        public static float GetFloat(string key) { return GetFloat(key, 0f); }

        public static float GetFloat(string key, float defaultValue)
        {
            lock (s_Lock) return Data.floats.TryGetValue(key, out float v) ? v : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            lock (s_Lock)
            {
                var d = Data;
                RemoveEverywhere(d, key);
                d.strings[key] = value ?? string.Empty;
                Write();
            }
        }

        public static string GetString(string key) { return GetString(key, string.Empty); }

        public static string GetString(string key, string defaultValue)
        {
            lock (s_Lock) return Data.strings.TryGetValue(key, out string v) ? v : defaultValue;
        }

        public static bool HasKey(string key)
        {
            lock (s_Lock)
            {
                var d = Data;
                return d.ints.ContainsKey(key) || d.floats.ContainsKey(key) || d.strings.ContainsKey(key);
            }
        }

        public static void DeleteKey(string key)
        {
            lock (s_Lock)
            {
                RemoveEverywhere(Data, key);
                Write();
            }
        }

        public static void DeleteAll()
        {
            lock (s_Lock)
            {
                s_Store = new Store();
                Write();
            }
        }

        // Every change is already on disk.
        public static void Save()
        {
            lock (s_Lock)
            {
                if (s_Store != null) Write();
            }
        }
    }
}
