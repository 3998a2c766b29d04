// Stands in for Unity's engine (UnityEngine): the built-in components the code uses (renderers, camera, audio, animator,
// particles, canvas, 2D physics) as plain holders of their values; nothing is drawn or heard.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        /// <summary>
        /// True whenever the renderer is enabled and its object is active, whereas Unity's
        /// isVisible needs some camera to actually see the renderer.
        /// </summary>
        public bool isVisible => enabled && gameObject.activeInHierarchy;
        /// <summary>
        /// Scales the size by lossyScale and ignores rotation, whereas Unity gives the world-space
        /// box around the rotated shape.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position, Vector3.Scale(transform.lossyScale, BoundsSize));
        internal virtual Vector3 BoundsSize => Vector3.one;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public Vector2 size { get; set; } = Vector2.one;
        public SpriteMaskInteraction maskInteraction { get; set; }
        internal override Vector3 BoundsSize => sprite != null ? sprite.bounds.size : Vector3.zero;
    }

    public class Camera : Behaviour
    {
        static readonly List<Camera> s_Cameras = new List<Camera>();
        public Camera() { s_Cameras.Add(this); }
        /// <summary>The first enabled camera tagged MainCamera; the stand-in makes one when the scene has none.</summary>
        public static Camera main
        {
            get
            {
                s_Cameras.RemoveAll(c => !IsAlive(c));
                foreach (var c in s_Cameras) if (c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c;
                var go = new GameObject("Main Camera") { tag = "MainCamera" };
                return go.AddComponent<Camera>();
            }
        }
        public float orthographicSize { get; set; } = 5f;
        public RenderTexture targetTexture { get; set; }
        public float aspect => (float)pixelWidth / pixelHeight;
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;

        // An orthographic camera looking down +z: screen pixels map linearly onto the view rectangle.
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            float h = orthographicSize * 2f, w = h * aspect;
            return transform.TransformPoint(new Vector3((p.x / pixelWidth - 0.5f) * w, (p.y / pixelHeight - 0.5f) * h, p.z));
        }
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            float h = orthographicSize * 2f, w = h * aspect;
            var local = transform.InverseTransformPoint(p);
            return new Vector3((local.x / w + 0.5f) * pixelWidth, (local.y / h + 0.5f) * pixelHeight, local.z);
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool mute { get; set; }
        public bool loop { get; set; }
        public bool isPlaying { get; private set; }
        /// <summary>
        /// Once started, isPlaying stays true until Stop, even when loop is false, whereas Unity
        /// turns it false when the clip ends.
        /// </summary>
        public void Play() { isPlaying = clip != null; }
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
        public void Stop() { isPlaying = false; }
    }

    public struct AnimatorStateInfo
    {
        internal int m_Hash;
        public bool IsName(string name) => Animator.StringToHash(name) == m_Hash;
        public int shortNameHash => m_Hash;
        /// <summary>
        /// Always 1, as if each state had already played through once, whereas Unity gives the real
        /// progress through the state.
        /// </summary>
        public float normalizedTime => 1f;
    }

    // Keeps the parameters it is given; a state "plays" at once.
    public class Animator : Behaviour
    {
        readonly Dictionary<int, object> m_Params = new Dictionary<int, object>();
        int m_State = StringToHash("Idle");
        public float speed { get; set; } = 1f;
        public static int StringToHash(string name)
        {
            unchecked { int h = 23; foreach (var ch in name ?? "") h = h * 31 + ch; return h; }
        }
        // A trigger plays its state ("AttackTrigger" plays "Attack") for ClipLength simulated seconds, then the
        // animator goes back to Idle; the controller's behaviours hear the enter and the exit, as Unity's would.
        public const float ClipLength = 0.5f;
        public void SetTrigger(string name)
        {
            m_Params[StringToHash(name)] = true;
            var state = new AnimatorStateInfo { m_Hash = StringToHash(name.EndsWith("Trigger") ? name.Substring(0, name.Length - 7) : name) };
            m_State = state.m_Hash;
            foreach (var b in m_Behaviours.ToArray()) b.OnStateEnter(this, state, 0);
            double end = Time.time + ClipLength / (speed > 0f ? speed : 1f);
            Action tick = null;
            tick = () =>
            {
                if (!IsAlive(this)) { EngineLoop.OnFrame -= tick; return; }
                if (Time.time < end || m_State != state.m_Hash) { if (m_State != state.m_Hash) EngineLoop.OnFrame -= tick; return; }
                EngineLoop.OnFrame -= tick;
                m_State = StringToHash("Idle");
                foreach (var b in m_Behaviours.ToArray()) b.OnStateExit(this, state, 0);
            };
            EngineLoop.OnFrame += tick;
        }
        public void ResetTrigger(string name) => m_Params[StringToHash(name)] = false;
        public void SetBool(string name, bool value) => m_Params[StringToHash(name)] = value;
        public bool GetBool(string name) => m_Params.TryGetValue(StringToHash(name), out var v) && v is bool b && b;
        public void SetInteger(string name, int value) => m_Params[StringToHash(name)] = value;
        public void SetFloat(string name, float value) => m_Params[StringToHash(name)] = value;
        public float GetFloat(string name) => m_Params.TryGetValue(StringToHash(name), out var v) && v is float f ? f : 0f;
        public void Play(string stateName) => m_State = StringToHash(stateName);
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { m_Hash = m_State };
        // The controller's behaviours, one of each type asked for, made when first asked for.
        readonly List<StateMachineBehaviour> m_Behaviours = new List<StateMachineBehaviour>();
        /// <summary>
        /// Never gives null, whereas Unity returns null when the controller holds no behaviour of
        /// that type.
        /// </summary>
        public T GetBehaviour<T>() where T : StateMachineBehaviour
        {
            foreach (var b in m_Behaviours) if (b is T t) return t;
            var created = ScriptableObject.CreateInstance<T>();
            created.m_Animator = this;
            m_Behaviours.Add(created);
            return created;
        }
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        internal Animator m_Animator;
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }
        public bool overrideSorting { get; set; }
        public int sortingOrder { get; set; }
    }

    // Particles: keeps whether it plays; emits nothing.
    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public void Emit(int count) { }
    }

    // 2D physics: a point query finds the enabled box colliders of active objects that contain the point.
    public class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }
        internal virtual bool ContainsPoint(Vector2 point) => false;
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
        internal override bool ContainsPoint(Vector2 point)
        {
            var local = (Vector2)transform.InverseTransformPoint(point) - offset;
            return Mathf.Abs(local.x) <= size.x / 2f && Mathf.Abs(local.y) <= size.y / 2f;
        }
    }

    /// <summary>
    /// Nothing moves the body here: velocity and gravityScale are only stored, whereas Unity's 2D
    /// physics applies them every physics step.
    /// </summary>
    public class Rigidbody2D : Component
    {
        public Vector2 velocity { get; set; }
        public float gravityScale { get; set; } = 1f;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; set; }
        public Vector2 point { get; set; }
        public Transform transform => collider != null ? collider.transform : null;
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public static class Physics2D
    {
        static IEnumerable<RaycastHit2D> Hits(Vector2 origin, Vector2 direction)
        {
            if (direction != Vector2.zero) yield break;   // the code only asks what lies under a point
            foreach (var c in Object.FindObjectsOfType<Collider2D>())
                if (c.enabled && c.ContainsPoint(origin)) yield return new RaycastHit2D { collider = c, point = origin };
        }
        /// <summary>
        /// Any non-zero direction hits nothing here, whereas Unity casts along that direction.
        /// </summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction)
        {
            foreach (var h in Hits(origin, direction)) return h;
            return default;
        }
        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results)
        {
            int n = 0;
            foreach (var h in Hits(origin, direction)) { if (n >= results.Length) break; results[n++] = h; }
            return n;
        }
    }

    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
    }
}
