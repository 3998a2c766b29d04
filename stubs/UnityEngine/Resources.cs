// Stands in for Unity's engine (UnityEngine): Resources over the files of src/Assets/Resources (text, ScriptableObjects and prefabs from JSON; art is a blank placeholder).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        static string s_Root;
        static readonly Dictionary<(string, Type), Object> s_Cache = new Dictionary<(string, Type), Object>();

        /// <summary>The Resources folder: `Resources` (or `Assets/Resources`) beside the running assembly, else the nearest src/Assets/Resources up from the current directory (settable).</summary>
        public static string Root
        {
            get
            {
                if (s_Root != null) return s_Root;
                var beside = Path.Combine(AppContext.BaseDirectory, "Resources");
                if (Directory.Exists(beside)) return s_Root = beside;
                var copied = Path.Combine(AppContext.BaseDirectory, "Assets", "Resources");   // where the build's copy of src/Assets/Resources lands
                if (Directory.Exists(copied)) return s_Root = copied;
                for (var d = new DirectoryInfo(Directory.GetCurrentDirectory()); d != null; d = d.Parent)
                {
                    var p = Path.Combine(d.FullName, "src", "Assets", "Resources");
                    if (Directory.Exists(p)) return s_Root = p;
                }
                return s_Root = beside;
            }
            set { s_Root = value; ClearCache(); }
        }

        internal static void ClearCache() { lock (s_Cache) s_Cache.Clear(); }

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null) return null;
            path = path.Replace('\\', '/').Trim('/');
            var type = systemTypeInstance ?? typeof(Object);
            lock (s_Cache)
            {
                if (s_Cache.TryGetValue((path, type), out var cached) && Object.IsAlive(cached)) return cached;
                var o = LoadUncached(path, type);
                // TextAssets skip the cache, so each Load of the same text returns a new object,
                // whereas Unity returns the same loaded asset instance on repeated loads.
                if (!ReferenceEquals(o, null) && !(o is TextAsset)) s_Cache[(path, type)] = o;
                return o;
            }
        }

        static string FindFile(string path, params string[] exts)
        {
            var full = Path.Combine(Root, path);
            var dir = Path.GetDirectoryName(full); var stem = Path.GetFileName(full);
            if (!Directory.Exists(dir)) return null;
            foreach (var f in Directory.GetFiles(dir))
            {
                var ext = Path.GetExtension(f).ToLowerInvariant();
                if (ext == ".meta" || Path.GetFileNameWithoutExtension(f) != stem) continue;
                if (exts.Length == 0 || exts.Contains(ext)) return f;
            }
            return null;
        }

        static bool IsArt(Type t) => typeof(Object).IsAssignableFrom(t) && t != typeof(Object) && t != typeof(ScriptableObject) && SerialRules.IsStubType(t)
            && t != typeof(TextAsset) && t != typeof(GameObject) && !typeof(Component).IsAssignableFrom(t) && !t.IsAbstract;

        static Object LoadUncached(string path, Type type)
        {
            var stem = Path.GetFileName(path);
            if (type == typeof(Object))
            {
                // untyped: a prefab JSON is the prefab, another file its text; no file is a blank prefab (art is never shipped)
                var f = FindFile(path);
                // A missing file yields an empty GameObject asset here, where Unity's
                // Resources.Load returns null for a path with no asset.
                if (f == null) return GameObject.CreateAsset(stem);
                if (f.EndsWith(".json", StringComparison.OrdinalIgnoreCase) && TryParseObject(f) is JObject j && (j["components"] != null || j["children"] != null))
                    return BuildPrefab(j, stem);
                return new TextAsset { name = stem, m_Bytes = File.ReadAllBytes(f) };
            }
            if (type == typeof(TextAsset))
            {
                var f = FindFile(path);
                return f == null ? null : new TextAsset { name = stem, m_Bytes = File.ReadAllBytes(f) };
            }
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                var f = FindFile(path, ".json", ".prefab");
                GameObject go;
                if (f != null) go = BuildPrefab(JObject.Parse(File.ReadAllText(f)), stem);
                else
                {
                    // With no file, a GameObject or Component request still succeeds here with a
                    // blank GameObject, plus the requested component when the type is not
                    // abstract, whereas Unity returns null for a missing asset.
                    go = GameObject.CreateAsset(stem);
                    if (type != typeof(GameObject) && !type.IsAbstract) go.AddComponent(type);
                }
                if (type == typeof(GameObject)) return go;
                return go.GetComponent(type);
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type) && (!SerialRules.IsStubType(type) || type == typeof(ScriptableObject) || type.IsAbstract))
            {
                // the asset's own type: the requested one, or the subclass its "$type" names
                var f = FindFile(path, ".json", ".asset");
                if (f == null || !(TryParseObject(f) is JObject j)) return null;
                var named = FindType((string)j["$type"]);
                var t = named != null && type.IsAssignableFrom(named) ? named : type;
                if (t.IsAbstract || t == typeof(ScriptableObject)) return null;
                return LoadScriptable(t, j, stem);
            }
            // Art types give a blank placeholder named after the path even when no file exists,
            // where Unity would return null for a missing asset.
            if (IsArt(type)) return Placeholders.Blank(type, stem);
            return null;
        }

        static JToken TryParseObject(string file)
        {
            try { return JToken.Parse(File.ReadAllText(file)); }
            catch (JsonException e) { Debug.LogError($"Resources: {file}: {e.Message}"); return null; }
        }

        /// <summary>A "$type" key (full or short class name) picks the subclass of the requested type, as Unity's asset records its script.</summary>
        internal static ScriptableObject LoadScriptable(Type type, JToken json, string name)
        {
            var sub = json is JObject o && o["$type"] is JValue v ? FindType((string)v) : null;
            if (sub != null && type.IsAssignableFrom(sub)) type = sub;
            var so = ScriptableObject.CreateBlank(type);
            so.name = name;
            using (var reader = json.CreateReader()) UnitySerializer.Instance.Populate(reader, so);
            so.CallLoadMessages();
            return so;
        }

        // {"name": "...", "active": true, "components": [{"type": "Full.Type.Name", "fields": {...}}], "children": [ ...same... ]}
        static GameObject BuildPrefab(JObject json, string defaultName)
        {
            var go = GameObject.CreateAsset((string)json["name"] ?? defaultName);
            if (json["active"] != null) go.m_ActiveSelf = (bool)json["active"];
            if (json["tag"] != null) go.tag = (string)json["tag"];
            foreach (JObject child in (json["children"] as JArray ?? new JArray()).OfType<JObject>())
                BuildPrefab(child, "GameObject").transform.SetParent(go.transform, false);
            foreach (JObject comp in (json["components"] as JArray ?? new JArray()).OfType<JObject>())
            {
                var typeName = (string)comp["type"];
                var t = FindType(typeName);
                if (t == null) { Debug.LogError($"Prefab '{defaultName}': no type {typeName}"); continue; }
                var c = go.AddComponent(t);
                if (comp["fields"] is JObject fields)
                    using (var reader = fields.CreateReader()) UnitySerializer.Instance.Populate(reader, c);
            }
            return go;
        }

        internal static Type FindType(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                var t = a.GetType(name);
                if (t != null) return t;
            }
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types; try { types = a.GetTypes(); } catch { continue; }
                var t = types.FirstOrDefault(x => x.Name == name);
                if (t != null) return t;
            }
            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();
        public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            path = (path ?? "").Replace('\\', '/').Trim('/');
            var dir = Path.Combine(Root, path);
            // A path naming one asset file rather than a folder gives an empty array here, whereas
            // Unity's LoadAll returns that asset.
            if (!Directory.Exists(dir)) return new Object[0];
            var result = new List<Object>();
            foreach (var f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(x => x, StringComparer.Ordinal))
            {
                if (f.EndsWith(".meta")) continue;
                var rel = Path.GetRelativePath(Root, f).Replace('\\', '/');
                rel = rel.Substring(0, rel.Length - Path.GetExtension(rel).Length);
                var o = Load(rel, systemTypeInstance);
                if (!ReferenceEquals(o, null) && !result.Contains(o)) result.Add(o);
            }
            return result.ToArray();
        }

    }
}
