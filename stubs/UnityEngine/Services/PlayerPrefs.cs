// Stand-in for Unity's UnityEngine.PlayerPrefs (engine stand-in): real, kept in PlayerPrefs.json under persistentDataPath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Keeps typed values in a dictionary. The dictionary is loaded from a JSON file under the
    /// persistent data path on first use and again whenever that path changes. After each set or
    /// delete, the whole set is written back through a temporary file, all under one lock.
    /// </summary>
    public sealed class PlayerPrefs
    {
        // Each value is kept with its kind: "i" int, "f" float, "s" string.
        static Dictionary<string, KeyValuePair<string, string>> s_Values;
        static string s_LoadedFrom;
        static readonly object s_Lock = new object();

        static string FilePath { get { return Path.Combine(StandInSettings.PersistentDataPath, "PlayerPrefs.json"); } }

        static Dictionary<string, KeyValuePair<string, string>> Values
        {
            get
            {
                string file = FilePath;
                if (s_Values == null || s_LoadedFrom != file)
                {
                    s_Values = new Dictionary<string, KeyValuePair<string, string>>();
                    s_LoadedFrom = file;
                    if (File.Exists(file))
                    {
                        try
                        {
                            var stored = JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(file));
                            if (stored != null)
                                foreach (var pair in stored)
                                    if (pair.Value != null && pair.Value.Length == 2)
                                        s_Values[pair.Key] = new KeyValuePair<string, string>(pair.Value[0], pair.Value[1]);
                        }
                        catch (Exception e) { Console.Error.WriteLine("PlayerPrefs: cannot read " + file + ": " + e.Message); }
                    }
                }
                return s_Values;
            }
        }

        static void Set(string key, string kind, string value)
        {
            // Writes the file at once on every set, while Unity writes to disk only on Save or
            // when the application quits.
            lock (s_Lock) { Values[key] = new KeyValuePair<string, string>(kind, value); Save(); }
        }

        static string Get(string key, string kind)
        {
            lock (s_Lock)
            {
                KeyValuePair<string, string> v;
                return Values.TryGetValue(key, out v) && v.Key == kind ? v.Value : null;
            }
        }

        public static void SetInt(string key, int value) { Set(key, "i", value.ToString(CultureInfo.InvariantCulture)); }
        public static void SetFloat(string key, float value) { Set(key, "f", value.ToString("R", CultureInfo.InvariantCulture)); }
        public static void SetString(string key, string value) { Set(key, "s", value ?? ""); }

        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue)
        {
            string v = Get(key, "i");
            return v != null ? int.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
        }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue)
        {
            string v = Get(key, "f");
            return v != null ? float.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
        }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue)
        {
            string v = Get(key, "s");
            return v ?? defaultValue;
        }

        public static bool HasKey(string key) { lock (s_Lock) { return Values.ContainsKey(key); } }
        public static void DeleteKey(string key) { lock (s_Lock) { if (Values.Remove(key)) Save(); } }
        public static void DeleteAll() { lock (s_Lock) { Values.Clear(); Save(); } }

        public static void Save()
        {
            lock (s_Lock)
            {
                var stored = new SortedDictionary<string, string[]>(StringComparer.Ordinal);
                foreach (var pair in Values) stored[pair.Key] = new[] { pair.Value.Key, pair.Value.Value };
                string file = FilePath;
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                string temp = file + ".tmp";
                File.WriteAllText(temp, JsonSerializer.Serialize(stored, new JsonSerializerOptions { WriteIndented = true }));
                File.Move(temp, file, true);
            }
        }
    }
}
