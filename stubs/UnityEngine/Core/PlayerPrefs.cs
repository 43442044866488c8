// Stand-in for UnityEngine's PlayerPrefs: int, float and string values by key, kept in memory
// and written by Save (and on quit) to <Application.persistentDataPath>/PlayerPrefs.json,
// which is read on first use: {"ints":{"k":1},"floats":{"k":0.5},"strings":{"k":"v"}}.
// A key holds one kind of value; reading it as another kind gives the default, as in Unity.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        sealed class Store
        {
            public Dictionary<string, int> ints = new Dictionary<string, int>();
            public Dictionary<string, float> floats = new Dictionary<string, float>();
            public Dictionary<string, string> strings = new Dictionary<string, string>();
        }

        /// <summary>
        /// Any thread can take this lock, so calls work from any thread in this stub, unlike
        /// Unity's PlayerPrefs, which throws when used off the main thread.
        /// </summary>
        static readonly object s_Lock = new object();
        static Store s_Store;
        static string s_LoadedFrom;

        public const string FileName = "PlayerPrefs.json";

        // The file PlayerPrefs reads and writes.
        public static string FilePath => Path.Combine(Application.persistentDataPath, FileName);

        static Store Data
        {
            get
            {
                if (s_Store != null) return s_Store;
                s_LoadedFrom = FilePath;
                s_Store = new Store();
                try
                {
                    if (File.Exists(s_LoadedFrom))
                        s_Store = JsonConvert.DeserializeObject<Store>(File.ReadAllText(s_LoadedFrom)) ?? new Store();
                }
                catch (Exception e)
                {
                    Debug.LogWarning($"PlayerPrefs: could not read {s_LoadedFrom}: {e.Message}");
                    s_Store = new Store();
                }
                s_Store.ints ??= new Dictionary<string, int>();
                s_Store.floats ??= new Dictionary<string, float>();
                s_Store.strings ??= new Dictionary<string, string>();
                return s_Store;
            }
        }

        static void Remove(Store d, string key)
        {
            d.ints.Remove(key);
            d.floats.Remove(key);
            d.strings.Remove(key);
        }

        public static void SetInt(string key, int value)
        {
            lock (s_Lock) { var d = Data; Remove(d, key); d.ints[key] = value; }
        }

        public static int GetInt(string key) => GetInt(key, 0);

        public static int GetInt(string key, int defaultValue)
        {
            lock (s_Lock) return Data.ints.TryGetValue(key, out var v) ? v : defaultValue;
        }

        public static void SetFloat(string key, float value)
        {
            lock (s_Lock) { var d = Data; Remove(d, key); d.floats[key] = value; }
        }

        public static float GetFloat(string key) => GetFloat(key, 0f);

        public static float GetFloat(string key, float defaultValue)
        {
            lock (s_Lock) return Data.floats.TryGetValue(key, out var v) ? v : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            lock (s_Lock) { var d = Data; Remove(d, key); d.strings[key] = value ?? string.Empty; }
        }

        public static string GetString(string key) => GetString(key, string.Empty);

        public static string GetString(string key, string defaultValue)
        {
            lock (s_Lock) return Data.strings.TryGetValue(key, out var v) ? v : defaultValue;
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
            lock (s_Lock) Remove(Data, key);
        }

        public static void DeleteAll()
        {
            lock (s_Lock)
            {
                var d = Data;
                d.ints.Clear();
                d.floats.Clear();
                d.strings.Clear();
            }
        }

        public static void Save()
        {
            lock (s_Lock)
            {
                if (s_Store == null) return; // nothing read or changed
                var path = s_LoadedFrom ?? FilePath;
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                var tmp = path + ".tmp";
                File.WriteAllText(tmp, JsonConvert.SerializeObject(s_Store, Formatting.Indented));
                File.Move(tmp, path, true);
            }
        }

        // Forgets the values in memory (unsaved changes are lost); the next use reads the file
        // again from the current persistentDataPath. EngineLoop.Reset calls it.
        internal static void ResetCache()
        {
            lock (s_Lock)
            {
                s_Store = null;
                s_LoadedFrom = null;
            }
        }
    }
}
