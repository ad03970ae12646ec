// Stand-in for UnityEngine.PlayerPrefs (not the Unity engine): kept in PlayerPrefs.json under persistentDataPath.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, JsonElement> s_values;
        static string s_path;

        static Dictionary<string, JsonElement> Values()
        {
            string path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
            if (s_values == null || s_path != path)
            {
                s_path = path;
                s_values = File.Exists(path)
                    ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path))
                    : new Dictionary<string, JsonElement>();
            }
            return s_values;
        }

        /// <summary>
        /// Every SetInt or SetString writes the whole file at once in this stub, unlike Unity,
        /// which writes to disk only on Save or when the application quits.
        /// </summary>
        static void Set(string key, object value)
        {
            Values()[key] = JsonSerializer.SerializeToElement(value);
            Save();
        }

        public static void Save() { File.WriteAllText(s_path, JsonSerializer.Serialize(Values())); }

        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue)
        {
            return Values().TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number && e.TryGetInt32(out int v) ? v : defaultValue;
        }
        public static string GetString(string key) { return GetString(key, string.Empty); }
        public static string GetString(string key, string defaultValue)
        {
            return Values().TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.String ? e.GetString() : defaultValue;
        }
        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value); }
        public static void DeleteAll() { Values().Clear(); Save(); }
    }
}
