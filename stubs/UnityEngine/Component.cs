// Stands in for Unity's engine (UnityEngine): Component, Behaviour, MonoBehaviour (messages, coroutines), ScriptableObject.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        [ThreadStatic] internal static GameObject s_PendingOwner;
        internal GameObject m_GameObject;

        public Component() { m_GameObject = s_PendingOwner; }

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.transform;
        public override string name { get => m_GameObject != null ? m_GameObject.name : base.name; set { if (!ReferenceEquals(m_GameObject, null)) m_GameObject.name = value; else base.name = value; } }
        public string tag { get => m_GameObject.tag; set => m_GameObject.tag = value; }
        public bool CompareTag(string tag) => m_GameObject.tag == tag;

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public Component GetComponent(Type type) => m_GameObject.GetComponent(type);
        public Component GetComponent(string type) => m_GameObject.GetComponent(type);
        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
        public Component[] GetComponents(Type type) => m_GameObject.GetComponents(type);
        public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => m_GameObject.GetComponentInChildren<T>(includeInactive);
        public Component GetComponentInChildren(Type t) => m_GameObject.GetComponentInChildren(t);
        public Component GetComponentInChildren(Type t, bool includeInactive) => m_GameObject.GetComponentInChildren(t, includeInactive);
        public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
        public Component[] GetComponentsInChildren(Type t, bool includeInactive = false) => m_GameObject.GetComponentsInChildren(t, includeInactive);
        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>();
        public T GetComponentInParent<T>(bool includeInactive) => m_GameObject.GetComponentInParent<T>(includeInactive);
        public Component GetComponentInParent(Type t) => m_GameObject.GetComponentInParent(t);
        public T[] GetComponentsInParent<T>() => m_GameObject.GetComponentsInParent<T>();
        public T[] GetComponentsInParent<T>(bool includeInactive) => m_GameObject.GetComponentsInParent<T>(includeInactive);

        internal override void DestroyNow()
        {
            if (m_Destroyed) return;
            if (this is Transform) { Debug.LogError("Destroying the transform component is not allowed."); return; }
            if (this is MonoBehaviour mb) { mb.Deactivate(true); mb.CallDestroy(); }
            m_GameObject?.m_Components.Remove(this);
            m_Destroyed = true;
        }
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;
        public virtual bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (this is MonoBehaviour mb && IsAlive(mb) && mb.m_Awoken && gameObject.activeInHierarchy)
                {
                    if (value) mb.Activate(); else mb.Deactivate(false);
                }
            }
        }
        public bool isActiveAndEnabled => m_Enabled && !ReferenceEquals(m_GameObject, null) && m_GameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken, m_InEnabledState, m_Started, m_StartQueued, m_DestroyCalled;

        internal void Activate()
        {
            if (!m_Awoken)
            {
                m_Awoken = true;
                EngineLoop.Register(this);
                Messages.Call(this, "Awake");
                if (!IsAlive(this) || !gameObject.activeInHierarchy) return;
            }
            if (m_Enabled && !m_InEnabledState)
            {
                m_InEnabledState = true;
                Messages.Call(this, "OnEnable");
                if (!m_Started && !m_StartQueued) { m_StartQueued = true; EngineLoop.QueueStart(this); }
            }
        }

        internal void Deactivate(bool hierarchy)
        {
            if (m_InEnabledState)
            {
                m_InEnabledState = false;
                Messages.Call(this, "OnDisable");
            }
            if (hierarchy) { StopAllCoroutines(); }
        }

        internal void CallDestroy()
        {
            StopAllCoroutines();
            if (m_Awoken && !m_DestroyCalled) { m_DestroyCalled = true; Messages.Call(this, "OnDestroy"); }
            EngineLoop.Unregister(this);
        }

        // ---- coroutines
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!IsAlive(this) || !gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            return EngineLoop.StartCoroutine(this, routine);
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) EngineLoop.StopCoroutines(this, c => c == routine); }
        public void StopCoroutine(IEnumerator routine) { if (routine != null) EngineLoop.StopCoroutines(this, c => c.m_Routine == routine); }
        public void StopAllCoroutines() => EngineLoop.StopCoroutines(this, c => true);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(string className)
        {
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                var t = a.GetType(className);
                if (t != null) return CreateInstance(t);
            }
            return null;
        }
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = CreateBlank(type);
            so.CallLoadMessages();
            return so;
        }
        internal static ScriptableObject CreateBlank(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);
        internal void CallLoadMessages()
        {
            Messages.Call(this, "Awake");
            Messages.Call(this, "OnEnable");
        }
        /// <summary>
        /// Does nothing in this stub, whereas in the Unity Editor it marks the asset as changed so
        /// the change is saved.
        /// </summary>
        public void SetDirty() { }
    }

    // Finds and calls the messages (Awake, Start, Update, ...) that scripts declare, public or not.
    internal static class Messages
    {
        static readonly Dictionary<(Type, string, int), MethodInfo> s_Cache = new Dictionary<(Type, string, int), MethodInfo>();

        internal static MethodInfo Find(Type type, string name, int args)
        {
            var key = (type, name, args);
            lock (s_Cache)
            {
                if (s_Cache.TryGetValue(key, out var m)) return m;
                for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
                {
                    foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (mi.Name == name && mi.GetParameters().Length == args && !mi.IsGenericMethodDefinition) { m = mi; break; }
                    if (m != null) break;
                }
                s_Cache[key] = m;
                return m;
            }
        }

        internal static bool Has(Object target, string name) => Find(target.GetType(), name, 0) != null;

        internal static void Call(Object target, string name, params object[] args)
        {
            var m = Find(target.GetType(), name, args.Length);
            if (m == null) return;
            Invoke(target, m, args);
        }

        internal static object Invoke(Object target, MethodInfo m, object[] args)
        {
            try
            {
                var r = m.Invoke(target, args);
                if (r is IEnumerator e && target is MonoBehaviour mb && m.Name != "Update" && IsAlive(mb) && mb.gameObject.activeInHierarchy)
                    return mb.StartCoroutine(e);
                return r;
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, target); return null; }
        }

        static bool IsAlive(Object o) => Object.IsAlive(o);

    }
}
