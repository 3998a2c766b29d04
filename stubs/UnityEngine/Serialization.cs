// Stands in for Unity's engine (UnityEngine): Unity's serialization rules as the stand-in applies them
// (which fields are serialized, blank placeholders for serialized references, Instantiate's deep copy).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class SerialRules
    {
        internal static readonly Assembly StubsAssembly = typeof(Object).Assembly;
        internal static bool IsStubType(Type t) => t.Assembly == StubsAssembly;

        // The engine's own base classes: their fields are the engine's bookkeeping, never copied.
        static bool IsEngineBase(Type t) => t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
            || t == typeof(ScriptableObject) || t == typeof(Transform) || t == typeof(object);

        /// <summary>Unity's rule: public or [SerializeField], not static/readonly/[NonSerialized]; a stand-in type keeps all its fields.</summary>
        internal static bool IsSerializedField(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) return false;
            if (IsStubType(f.DeclaringType)) return true;
            return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
        }

        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

        /// <summary>The serialized fields of a type, base class first, each in declaration order.</summary>
        internal static FieldInfo[] SerializedFields(Type type)
        {
            lock (s_Fields)
            {
                if (s_Fields.TryGetValue(type, out var cached)) return cached;
                var chain = new List<Type>();
                for (var t = type; t != null && !IsEngineBase(t); t = t.BaseType) chain.Insert(0, t);
                var fields = chain.SelectMany(t => t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(IsSerializedField).OrderBy(f => f.MetadataToken)).ToArray();
                s_Fields[type] = fields;
                return fields;
            }
        }

        internal static bool IsListType(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        internal static Type ElementType(Type t) => t.IsArray ? t.GetElementType() : IsListType(t) ? t.GetGenericArguments()[0] : null;
        // What Unity puts in place of a null string, array or list: "", an empty array, a new list; null for any other type.
        internal static object Empty(Type t) => t == typeof(string) ? "" : t.IsArray ? Array.CreateInstance(t.GetElementType(), 0) : IsListType(t) ? Activator.CreateInstance(t) : null;
        internal static bool IsSerializableClass(Type t) => t.IsClass && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
            && t != typeof(string) && !t.IsAbstract && !t.IsGenericTypeDefinition && t.IsSerializable && !typeof(IDictionary).IsAssignableFrom(t);

        internal static object NewInstance(Type t)
        {
            var ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
        }
    }

    /// <summary>Fills a script's null serialized references with blank placeholders, as a scene would hold them.</summary>
    internal static class Placeholders
    {
        internal static void Fill(Component owner)
        {
            if (ReferenceEquals(owner.gameObject, null)) return;
            FillObject(owner, owner.GetType(), owner, 0);
        }

        static void FillObject(object target, Type type, Component owner, int depth)
        {
            // Filling stops after five levels of nested classes here (depths 0 to 4), while
            // Unity's serializer goes down ten levels.
            if (depth > 4) return;
            foreach (var f in SerialRules.SerializedFields(type))
            {
                if (!ReferenceEquals(f.GetValue(target), null)) continue;
                var v = Make(f.FieldType, f.Name, owner, depth);
                if (!ReferenceEquals(v, null)) f.SetValue(target, v);
            }
        }

        static object Make(Type ft, string name, Component owner, int depth)
        {
            var empty = SerialRules.Empty(ft);
            if (empty != null) return empty;
            if (typeof(Object).IsAssignableFrom(ft))
            {
                if (!SerialRules.IsStubType(ft) || ft.ContainsGenericParameters) return null;
                if (ft.IsAbstract && (ft = Concrete(ft)) == null) return null;
                if (ft == typeof(GameObject)) return NewChild(owner, name);
                if (typeof(Component).IsAssignableFrom(ft))
                {
                    var child = NewChild(owner, name);
                    return typeof(Transform).IsAssignableFrom(ft) ? child.transform : child.AddComponent(ft);
                }
                return Blank(ft, name);
            }
            if (typeof(UnityEventBase).IsAssignableFrom(ft) && !ft.IsAbstract && !ft.ContainsGenericParameters) return Activator.CreateInstance(ft);
            if (SerialRules.IsSerializableClass(ft) && !SerialRules.IsStubType(ft) && ft.GetConstructor(Type.EmptyTypes) != null)
            {
                var inst = Activator.CreateInstance(ft);
                FillObject(inst, ft, owner, depth + 1);
                return inst;
            }
            return null;
        }

        static readonly Dictionary<Type, Type> s_Concrete = new Dictionary<Type, Type>();

        // An abstract engine/library type (Graphic, TMP_Text, ...) gets its nearest concrete subclass from the stand-ins.
        static Type Concrete(Type abstractType)
        {
            lock (s_Concrete)
            {
                if (s_Concrete.TryGetValue(abstractType, out var c)) return c;
                int Depth(Type t) { int d = 0; for (; t != null && t != abstractType; t = t.BaseType) d++; return d; }
                c = SerialRules.StubsAssembly.GetTypes()
                    .Where(t => abstractType.IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters && t.GetConstructor(Type.EmptyTypes) != null)
                    .OrderBy(Depth).ThenBy(t => t.FullName, StringComparer.Ordinal).FirstOrDefault();
                return s_Concrete[abstractType] = c;
            }
        }

        static GameObject NewChild(Component owner, string name)
        {
            var owningGo = owner.gameObject;
            var go = owningGo.m_IsAsset ? GameObject.CreateAsset(name) : new GameObject(name);
            go.transform.SetParent(owningGo.transform, false);
            return go;
        }

        /// <summary>A blank asset of an engine/library type (Sprite, AudioClip, Material, a ScriptableObject, ...).</summary>
        internal static Object Blank(Type ft, string name)
        {
            Object o = typeof(ScriptableObject).IsAssignableFrom(ft) ? ScriptableObject.CreateInstance(ft) : (Object)SerialRules.NewInstance(ft);
            o.name = name;
            return o;
        }
    }

    /// <summary>Instantiate: a deep copy of an object with its children and components, references inside the copy remapped.</summary>
    internal static class Cloner
    {
        static readonly object Skip = new object();

        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
        {
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (ReferenceEquals(srcGo, null))
            {
                var copy = original is ScriptableObject ? ScriptableObject.CreateBlank(original.GetType()) : (Object)SerialRules.NewInstance(original.GetType());
                CopyFields(original, copy, new Dictionary<Object, Object>());
                copy.name = original.name + "(Clone)";
                (copy as ScriptableObject)?.CallLoadMessages();
                return copy;
            }

            var map = new Dictionary<Object, Object>();
            var dstGo = CloneStructure(srcGo, map);
            foreach (var pair in map.ToArray())
                if (pair.Key is Component sc && !(sc is Transform)) CopyFields(sc, pair.Value, map);
            dstGo.name = srcGo.name + "(Clone)";

            var t = dstGo.transform;
            if (position.HasValue)
            {
                if (!ReferenceEquals(parent, null)) t.SetParent(parent, false);
                t.position = position.Value; t.rotation = rotation ?? Quaternion.identity;
            }
            else if (!ReferenceEquals(parent, null))
            {
                if (worldStays) { var wp = srcGo.transform.position; var wr = srcGo.transform.rotation; t.SetParent(parent, false); t.position = wp; t.rotation = wr; }
                else t.SetParent(parent, false);
            }

            // the copy goes live: registered, then Awake/OnEnable if active
            var all = map.Values.OfType<GameObject>().ToList();
            foreach (var g in all)
            {
                g.m_IsAsset = false;
                g.m_SceneName = UnityEngine.SceneManagement.SceneManager.s_ActiveName;
                GameObject.s_All.Add(g);
            }
            if (dstGo.activeInHierarchy) dstGo.PropagateActive(true);
            return map[original];
        }

        static GameObject CloneStructure(GameObject src, Dictionary<Object, Object> map)
        {
            var dst = GameObject.CreateAsset(src.name);
            dst.m_ActiveSelf = src.m_ActiveSelf;
            dst.tag = src.tag;
            map[src] = dst;
            var st = src.transform; var dt = dst.transform;
            map[st] = dt;
            dt.m_LocalPosition = st.m_LocalPosition; dt.m_LocalRotation = st.m_LocalRotation; dt.m_LocalScale = st.m_LocalScale;
            if (st is RectTransform sr && dt is RectTransform dr)
            {
                dr.m_AnchorMin = sr.m_AnchorMin; dr.m_AnchorMax = sr.m_AnchorMax; dr.m_SizeDelta = sr.m_SizeDelta; dr.m_Pivot = sr.m_Pivot;
            }
            foreach (var c in src.m_Components.ToArray())
            {
                if (c is Transform || !Object.IsAlive(c)) continue;
                var copy = dst.CreateComponent(c.GetType());
                if (c is Behaviour sb) ((Behaviour)copy).m_Enabled = sb.m_Enabled;
                map[c] = copy;
            }
            foreach (var child in st.m_Children.ToArray())
            {
                var dc = CloneStructure(child.gameObject, map);
                dc.transform.m_Parent = dt;
                dt.m_Children.Add(dc.transform);
            }
            return dst;
        }

        internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth = 0)
        {
            foreach (var f in SerialRules.SerializedFields(src.GetType()))
            {
                var v = CopyValue(f.GetValue(src), f.FieldType, map, depth);
                if (!ReferenceEquals(v, Skip)) f.SetValue(dst, v);
            }
        }

        static object CopyValue(object v, Type declared, Dictionary<Object, Object> map, int depth)
        {
            if (v == null) return typeof(Delegate).IsAssignableFrom(declared) ? Skip : null;
            var t = v.GetType();
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            if (t.IsPrimitive || t.IsEnum || v is string || v is decimal) return v;
            if (t.IsValueType) return v;
            if (depth > 10) return Skip;
            // A UnityEvent comes out as a new empty event here, so its listeners are not carried
            // over; Unity's Instantiate copies the persistent listeners set up in the Inspector.
            if (v is UnityEventBase) return Activator.CreateInstance(t);
            if (t.IsArray)
            {
                var a = (Array)v; var et = t.GetElementType();
                var na = Array.CreateInstance(et, a.Length);
                for (int i = 0; i < a.Length; i++) { var e = CopyValue(a.GetValue(i), et, map, depth + 1); na.SetValue(ReferenceEquals(e, Skip) ? null : e, i); }
                return na;
            }
            if (SerialRules.IsListType(t))
            {
                var l = (IList)v; var et = t.GetGenericArguments()[0];
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var item in l) { var e = CopyValue(item, et, map, depth + 1); nl.Add(ReferenceEquals(e, Skip) ? null : e); }
                return nl;
            }
            if (SerialRules.IsSerializableClass(t))
            {
                var copy = SerialRules.NewInstance(t);
                CopyFields(v, copy, map, depth + 1);
                return copy;
            }
            return Skip;
        }
    }
}
