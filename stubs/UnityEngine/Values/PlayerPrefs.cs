// Plain stand-in for UnityEngine.PlayerPrefs (saved preferences, kept in memory for this run).
using System.Collections.Generic;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public static int GetInt(string key, int defaultValue = 0) =>
            Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;

        public static float GetFloat(string key, float defaultValue = 0f) =>
            Values.TryGetValue(key, out object v) && v is float f ? f : defaultValue;

        public static string GetString(string key, string defaultValue = "") =>
            Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;

        public static void SetInt(string key, int value) => Values[key] = value;
        public static void SetFloat(string key, float value) => Values[key] = value;
        public static void SetString(string key, string value) => Values[key] = value ?? "";

        public static bool HasKey(string key) => Values.ContainsKey(key);
        /// <summary>
        /// Unity's PlayerPrefs also has DeleteKey to remove a single key, but this stub can only
        /// clear every key at once.
        /// </summary>
        public static void DeleteAll() => Values.Clear();

        /// <summary>Nothing to write: the values live in memory.</summary>
        public static void Save() { }
    }
}
