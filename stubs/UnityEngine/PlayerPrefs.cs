// Stands in for Unity's engine (UnityEngine): PlayerPrefs kept in a JSON file (env var PLAYERPREFS_PATH, default PlayerPrefs.json in the current directory).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public class PlayerPrefsException : Exception { public PlayerPrefsException(string error) : base(error) { } }

    public static class PlayerPrefs
    {
        static readonly object s_Lock = new object();
        static Dictionary<string, object> s_Values;
        static string s_Path;

        static string FilePath => Environment.GetEnvironmentVariable("PLAYERPREFS_PATH") is string p && p != "" ? p : Path.Combine(Directory.GetCurrentDirectory(), "PlayerPrefs.json");

        static Dictionary<string, object> Values
        {
            get
            {
                var path = FilePath;
                if (s_Values != null && s_Path == path) return s_Values;
                s_Path = path;
                s_Values = new Dictionary<string, object>();
                if (File.Exists(path))
                {
                    try
                    {
                        foreach (var kv in JObject.Parse(File.ReadAllText(path)))
                        {
                            var v = kv.Value;
                            s_Values[kv.Key] = v.Type == JTokenType.Integer ? (object)(int)v : v.Type == JTokenType.Float ? (object)(float)v : (string)v;
                        }
                    }
                    catch (JsonException e) { Debug.LogWarning("PlayerPrefs file unreadable: " + e.Message); }
                }
                return s_Values;
            }
        }

        /// <summary>
        /// Every setter and DeleteKey rewrites the whole file at once in this stub, whereas Unity
        /// holds changes in memory until Save is called or the application quits normally.
        /// </summary>
        static void Set(string key, object value) { lock (s_Lock) { Values[key] = value; Write(); } }
        static T Get<T>(string key, T defaultValue) { lock (s_Lock) return Values.TryGetValue(key, out var v) && v is T t ? t : defaultValue; }

        static void Write()
        {
            var o = new JObject();
            foreach (var kv in Values) o[kv.Key] = JToken.FromObject(kv.Value);
            var dir = Path.GetDirectoryName(Path.GetFullPath(s_Path));
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            File.WriteAllText(s_Path, o.ToString(Formatting.Indented));
        }

        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value ?? "");
        public static int GetInt(string key) => Get(key, 0);
        public static int GetInt(string key, int defaultValue) => Get(key, defaultValue);
        public static float GetFloat(string key) => Get(key, 0f);
        public static float GetFloat(string key, float defaultValue) => Get(key, defaultValue);
        public static string GetString(string key) => Get(key, "");
        public static string GetString(string key, string defaultValue) => Get(key, defaultValue);
        public static bool HasKey(string key) { lock (s_Lock) return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { lock (s_Lock) { if (Values.Remove(key)) Write(); } }
        public static void DeleteAll() { lock (s_Lock) { Values.Clear(); Write(); } }
        public static void Save() { lock (s_Lock) Write(); }
    }
}
