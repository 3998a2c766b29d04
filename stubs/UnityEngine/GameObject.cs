// Stands in for Unity's engine (UnityEngine): GameObject (active state, components, tags, Find).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> s_All = new List<GameObject>();
        [ThreadStatic] internal static bool s_CreatingAsset;
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true, m_IsAsset, m_DontDestroyOnLoad;
        internal string m_SceneName;
        readonly Transform m_Transform;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            m_IsAsset = s_CreatingAsset;
            m_SceneName = SceneManager.s_ActiveName;
            var prev = Component.s_PendingOwner;
            Component.s_PendingOwner = this;
            // Every object gets a RectTransform here. Unity gives a new GameObject a plain
            // Transform unless a RectTransform is among its components.
            m_Transform = new RectTransform();
            Component.s_PendingOwner = prev;
            m_Components.Add(m_Transform);
            if (!m_IsAsset) s_All.Add(this);
        }
        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (var t in components) AddComponent(t);
        }

        internal static GameObject CreateAsset(string name)
        {
            bool was = s_CreatingAsset; s_CreatingAsset = true;
            try { return new GameObject(name); } finally { s_CreatingAsset = was; }
        }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        /// <summary>
        /// Any string is accepted as a tag here; Unity throws when the tag is not defined in the
        /// Tag Manager.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public Scene scene => new Scene(m_DontDestroyOnLoad ? "DontDestroyOnLoad" : m_SceneName);
        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy => !m_IsAsset && !m_Destroyed && m_ActiveSelf && (ReferenceEquals(m_Transform.m_Parent, null) || m_Transform.m_Parent.gameObject.activeInHierarchy);
        public bool CompareTag(string tag) => this.tag == tag;

        public void SetActive(bool value)
        {
            // A destroyed object silently ignores SetActive here, while Unity throws
            // MissingReferenceException when a destroyed GameObject is used.
            if (m_ActiveSelf == value || m_Destroyed) return;
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            bool now = activeInHierarchy;
            if (was != now) PropagateActive(now);
        }

        internal void PropagateActive(bool now)
        {
            if (now)
            {
                if (!activeInHierarchy) return;
                foreach (var c in m_Components.ToArray())
                    if (c is MonoBehaviour mb && IsAlive(mb) && activeInHierarchy) mb.Activate();
            }
            else
            {
                foreach (var c in m_Components.ToArray())
                    if (c is MonoBehaviour mb && IsAlive(mb)) mb.Deactivate(true);
            }
            foreach (var child in m_Transform.m_Children.ToArray())
                if (child.gameObject.m_ActiveSelf && IsAlive(child)) child.gameObject.PropagateActive(now);
        }

        // ---- components
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType)
        {
            if (m_Destroyed) throw new MissingReferenceException("The object of type 'GameObject' has been destroyed.");
            if (typeof(Transform).IsAssignableFrom(componentType)) return m_Transform;
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var rt in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (rt != null && !rt.IsAbstract && ReferenceEquals(GetComponent(rt), null)) AddComponent(rt);
            var c = CreateComponent(componentType);
            if (!SerialRules.IsStubType(componentType)) Placeholders.Fill(c);
            if (c is MonoBehaviour mb && activeInHierarchy) mb.Activate();
            return c;
        }

        internal Component CreateComponent(Type componentType)
        {
            Component c;
            var prev = Component.s_PendingOwner;
            Component.s_PendingOwner = this;
            try { c = (Component)Activator.CreateInstance(componentType, true); }
            catch (System.Reflection.TargetInvocationException e) { throw e.InnerException ?? e; }
            finally { Component.s_PendingOwner = prev; }
            c.m_GameObject = this;
            m_Components.Add(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type)
        {
            foreach (var c in m_Components) if (type.IsInstanceOfType(c) && IsAlive(c)) return c;
            return null;
        }
        public Component GetComponent(string type)
        {
            foreach (var c in m_Components) if ((c.GetType().Name == type || c.GetType().FullName == type) && IsAlive(c)) return c;
            return null;
        }
        public T[] GetComponents<T>() => m_Components.Where(c => c is T && IsAlive(c)).Cast<T>().ToArray();
        public Component[] GetComponents(Type type) => m_Components.Where(c => type.IsInstanceOfType(c) && IsAlive(c)).ToArray();

        internal IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var child in m_Transform.m_Children.ToArray())
                foreach (var g in child.gameObject.SelfAndDescendants(includeInactive)) yield return g;
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);
        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            // The object it is called on is searched whatever its state; its children only while active (or asked for).
            var own = GetComponent(type);
            if (!ReferenceEquals(own, null)) return own;
            foreach (var child in m_Transform.m_Children.ToArray())
                foreach (var g in child.gameObject.SelfAndDescendants(includeInactive || m_IsAsset)) { var c = g.GetComponent(type); if (!ReferenceEquals(c, null)) return c; }
            return null;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => SelfAndDescendants(includeInactive || m_IsAsset).SelectMany(g => g.GetComponents<T>()).ToArray();
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => SelfAndDescendants(includeInactive || m_IsAsset).SelectMany(g => g.GetComponents(type)).ToArray();

        internal IEnumerable<GameObject> SelfAndAncestors()
        {
            for (var t = m_Transform; !ReferenceEquals(t, null); t = t.m_Parent) yield return t.gameObject;
        }
        public T GetComponentInParent<T>() => (T)(object)GetComponentInParent(typeof(T));
        public T GetComponentInParent<T>(bool includeInactive) => (T)(object)GetComponentInParent(typeof(T), includeInactive);
        public Component GetComponentInParent(Type type) => GetComponentInParent(type, false);
        public Component GetComponentInParent(Type type, bool includeInactive)
        {
            foreach (var g in SelfAndAncestors())
            {
                if (!includeInactive && !m_IsAsset && !g.activeInHierarchy) continue;
                var c = g.GetComponent(type); if (!ReferenceEquals(c, null)) return c;
            }
            return null;
        }
        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);
        public T[] GetComponentsInParent<T>(bool includeInactive) => SelfAndAncestors().Where(g => includeInactive || m_IsAsset || g.activeInHierarchy).SelectMany(g => g.GetComponents<T>()).ToArray();

        // ---- find
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            bool rooted = name.StartsWith("/");
            var parts = name.Trim('/').Split('/');
            foreach (var go in s_All.ToArray())
            {
                if (!go.activeInHierarchy || go.name != parts[parts.Length - 1]) continue;
                var t = go.transform; bool ok = true;
                for (int i = parts.Length - 2; i >= 0 && ok; i--)
                {
                    t = t.m_Parent;
                    ok = !ReferenceEquals(t, null) && t.name == parts[i];
                }
                if (ok && rooted && !ReferenceEquals(t.m_Parent, null)) ok = false;
                if (ok) return go;
            }
            return null;
        }

        internal override void DestroyNow()
        {
            if (m_Destroyed) return;
            var all = SelfAndDescendants(true).ToList();
            foreach (var g in all)
                foreach (var c in g.m_Components.ToArray())
                    if (c is MonoBehaviour mb && IsAlive(mb)) mb.Deactivate(true);
            foreach (var g in all)
                foreach (var c in g.m_Components.ToArray())
                    if (c is MonoBehaviour mb && IsAlive(mb)) mb.CallDestroy();
            var p = m_Transform.m_Parent;
            if (!ReferenceEquals(p, null)) p.m_Children.Remove(m_Transform);
            m_Transform.m_Parent = null;
            foreach (var g in all)
            {
                foreach (var c in g.m_Components) c.m_Destroyed = true;
                g.m_Destroyed = true;
                s_All.Remove(g);
            }
        }
    }

    public class MissingReferenceException : Exception { public MissingReferenceException(string message) : base(message) { } }
}
