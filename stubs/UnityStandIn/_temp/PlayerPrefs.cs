// TEMPORARY stand-in of Unity's UnityEngine.PlayerPrefs (in memory; the real one comes from main).
using System.Collections.Generic;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> s_values = new Dictionary<string, object>();
        public static bool HasKey(string key) => s_values.ContainsKey(key);
        public static string GetString(string key, string def = "") => s_values.TryGetValue(key, out object v) ? v as string ?? def : def;
        public static void SetString(string key, string value) => s_values[key] = value;
        public static int GetInt(string key, int def = 0) => s_values.TryGetValue(key, out object v) && v is int i ? i : def;
        public static void SetInt(string key, int value) => s_values[key] = value;
        public static float GetFloat(string key, float def = 0f) => s_values.TryGetValue(key, out object v) && v is float f ? f : def;
        public static void SetFloat(string key, float value) => s_values[key] = value;
        public static void DeleteKey(string key) => s_values.Remove(key);
        public static void DeleteAll() => s_values.Clear();
        public static void Save() { }
    }
}
