// Stands in for Unity's engine (UnityEngine): the built-in components (renderers, camera, audio, animation, particles, canvas, 2D physics) as plain holders of their values.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material material { get; set; } = new Material();
        public Material sharedMaterial { get => material; set => material = value; }
        public Material[] materials { get; set; } = new Material[0];
        public Material[] sharedMaterials { get => materials; set => materials = value; }
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public bool isVisible => enabled && gameObject.activeInHierarchy;
        public Bounds bounds => new Bounds(transform.position, Vector3.one);
    }

    public enum SpriteDrawMode { Simple, Sliced, Tiled }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public Vector2 size { get; set; } = Vector2.one;
        public SpriteDrawMode drawMode { get; set; }
        public SpriteMaskInteraction maskInteraction { get; set; }
    }

    public class MeshRenderer : Renderer { }
    public class LineRenderer : Renderer { public int positionCount { get; set; } public void SetPosition(int index, Vector3 position) { } }

    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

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
        public static Camera current => main;
        public static Camera[] allCameras => s_Cameras.FindAll(c => IsAlive(c) && c.isActiveAndEnabled).ToArray();
        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public float aspect => (float)pixelWidth / pixelHeight;
        public Color backgroundColor { get; set; } = Color.black;
        public CameraClearFlags clearFlags { get; set; }
        public int cullingMask { get; set; } = -1;
        public RenderTexture targetTexture { get; set; }
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        public Rect pixelRect => new Rect(0, 0, pixelWidth, pixelHeight);

        // An orthographic camera looking down +z: screen pixels map linearly to the view rectangle.
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            float h = orthographicSize * 2f, w = h * aspect;
            var local = new Vector3((p.x / pixelWidth - 0.5f) * w, (p.y / pixelHeight - 0.5f) * h, p.z);
            return transform.TransformPoint(local);
        }
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            float h = orthographicSize * 2f, w = h * aspect;
            var local = transform.InverseTransformPoint(p);
            return new Vector3((local.x / w + 0.5f) * pixelWidth, (local.y / h + 0.5f) * pixelHeight, local.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 p) => ScreenToWorldPoint(new Vector3(p.x * pixelWidth, p.y * pixelHeight, p.z));
        public Vector3 WorldToViewportPoint(Vector3 p) { var s = WorldToScreenPoint(p); return new Vector3(s.x / pixelWidth, s.y / pixelHeight, s.z); }
        public Vector3 ScreenToViewportPoint(Vector3 p) => new Vector3(p.x / pixelWidth, p.y / pixelHeight, p.z);
        public Vector3 ViewportToScreenPoint(Vector3 p) => new Vector3(p.x * pixelWidth, p.y * pixelHeight, p.z);
        public Ray ScreenPointToRay(Vector3 p) => new Ray(ScreenToWorldPoint(p), transform.forward);
        public void Render() { }
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
        public Vector3 GetPoint(float distance) => origin + direction * distance;
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float time { get; set; }
        public float spatialBlend { get; set; }
        public int priority { get; set; } = 128;
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = clip != null; }
        public void Play(ulong delay) => Play();
        public void PlayDelayed(float delay) => Play();
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
        public void Stop() { isPlaying = false; }
        public void Pause() { isPlaying = false; }
        public void UnPause() { isPlaying = clip != null; }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
    }

    public struct AnimatorStateInfo
    {
        internal int m_Hash;
        internal float m_Time;
        public bool IsName(string name) => Animator.StringToHash(name) == m_Hash;
        public int shortNameHash => m_Hash;
        public int fullPathHash => m_Hash;
        public float normalizedTime => m_Time;
        public float length => 1f;
        public float speed => 1f;
        public bool loop => false;
    }

    public enum AnimatorCullingMode { AlwaysAnimate, CullUpdateTransforms, CullCompletely }

    // Keeps the parameters it is given; states "play" instantly.
    public class Animator : Behaviour
    {
        readonly Dictionary<int, object> m_Params = new Dictionary<int, object>();
        int m_State;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }
        public AnimatorCullingMode cullingMode { get; set; }
        public bool isInitialized => true;
        public static int StringToHash(string name)
        {
            unchecked { int h = 23; foreach (var ch in name ?? "") h = h * 31 + ch; return h; }
        }
        public void SetTrigger(string name) => m_Params[StringToHash(name)] = true;
        public void SetTrigger(int id) => m_Params[id] = true;
        public void ResetTrigger(string name) => m_Params[StringToHash(name)] = false;
        public void ResetTrigger(int id) => m_Params[id] = false;
        public void SetBool(string name, bool value) => m_Params[StringToHash(name)] = value;
        public void SetBool(int id, bool value) => m_Params[id] = value;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => m_Params.TryGetValue(id, out var v) && v is bool b && b;
        public void SetInteger(string name, int value) => m_Params[StringToHash(name)] = value;
        public void SetInteger(int id, int value) => m_Params[id] = value;
        public int GetInteger(string name) => m_Params.TryGetValue(StringToHash(name), out var v) && v is int i ? i : 0;
        public void SetFloat(string name, float value) => m_Params[StringToHash(name)] = value;
        public void SetFloat(int id, float value) => m_Params[id] = value;
        public float GetFloat(string name) => m_Params.TryGetValue(StringToHash(name), out var v) && v is float f ? f : 0f;
        public void Play(string stateName) => m_State = StringToHash(stateName);
        public void Play(string stateName, int layer) => Play(stateName);
        public void Play(string stateName, int layer, float normalizedTime) => Play(stateName);
        public void Play(int stateNameHash) => m_State = stateNameHash;
        public void Play(int stateNameHash, int layer, float normalizedTime) => m_State = stateNameHash;
        public void CrossFade(string stateName, float transitionDuration) => Play(stateName);
        public void Rebind() { m_Params.Clear(); }
        public void Update(float deltaTime) { }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { m_Hash = m_State, m_Time = 1f };
        public bool IsInTransition(int layerIndex) => false;
        // The controller's behaviours, one of each type asked for, made when first asked for.
        readonly List<StateMachineBehaviour> m_Behaviours = new List<StateMachineBehaviour>();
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

    public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

    public class AnimationState
    {
        public string name { get; set; }
        public float speed { get; set; } = 1f;
        public float time { get; set; }
        public float normalizedTime { get; set; }
        public float length { get; set; } = 1f;
        public WrapMode wrapMode { get; set; }
        public AnimationClip clip { get; set; }
    }

    // Legacy animation: clips "play" instantly.
    public class Animation : Behaviour, IEnumerable
    {
        readonly Dictionary<string, AnimationState> m_States = new Dictionary<string, AnimationState>();
        public AnimationClip clip { get; set; }
        public bool playAutomatically { get; set; } = true;
        public WrapMode wrapMode { get; set; }
        public bool isPlaying => false;
        public AnimationState this[string name] { get { if (!m_States.TryGetValue(name, out var s)) m_States[name] = s = new AnimationState { name = name }; return s; } }
        public bool Play() => true;
        public bool Play(string animation) => true;
        public bool Play(PlayMode mode) => true;
        public bool Play(string animation, PlayMode mode) => true;
        public void CrossFade(string animation) { }
        public void CrossFade(string animation, float fadeLength) { }
        public void Stop() { }
        public void Stop(string name) { }
        public void Rewind() { }
        public void Sample() { }
        public bool IsPlaying(string name) => false;
        public void AddClip(AnimationClip clip, string newName) { this[newName].clip = clip; }
        public AnimationClip GetClip(string name) => m_States.TryGetValue(name, out var s) ? s.clip : null;
        public int GetClipCount() => m_States.Count;
        public IEnumerator GetEnumerator() => m_States.Values.GetEnumerator();
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public enum AdditionalCanvasShaderChannels { None = 0, TexCoord1 = 1, TexCoord2 = 2, TexCoord3 = 4, Normal = 8, Tangent = 16 }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public float planeDistance { get; set; } = 100f;
        public float scaleFactor { get; set; } = 1f;
        public float referencePixelsPerUnit { get; set; } = 100f;
        public bool overrideSorting { get; set; }
        public bool pixelPerfect { get; set; }
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public AdditionalCanvasShaderChannels additionalShaderChannels { get; set; }
        public bool isRootCanvas => ReferenceEquals(transform.parent, null) || transform.parent.GetComponentInParent<Canvas>() == null;
        public Canvas rootCanvas { get { var all = GetComponentsInParent<Canvas>(); return all.Length > 0 ? all[all.Length - 1] : this; } }
        public static void ForceUpdateCanvases() { }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }

    public class CanvasRenderer : Component
    {
        public Color GetColor() => m_Color;
        public void SetColor(Color color) => m_Color = color;
        Color m_Color = Color.white;
        public float GetAlpha() => m_Color.a;
        public void SetAlpha(float alpha) => m_Color.a = alpha;
        public bool cull { get; set; }
    }

    public static class RectTransformUtility
    {
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = rect.InverseTransformPoint(ReferenceEquals(cam, null) ? (Vector3)screenPoint : cam.ScreenToWorldPoint(screenPoint));
            return true;
        }
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = ReferenceEquals(cam, null) ? (Vector3)screenPoint : cam.ScreenToWorldPoint(screenPoint);
            return true;
        }
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => RectangleContainsScreenPoint(rect, screenPoint, null);
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out var p);
            return rect.rect.Contains(p);
        }
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => ReferenceEquals(cam, null) ? (Vector2)worldPoint : (Vector2)cam.WorldToScreenPoint(worldPoint);
    }

    // ---- particles: a holder of its settings; emission does nothing.
    public class ParticleSystem : Component
    {
        public struct MainModule
        {
            internal ParticleSystem m_Owner;
            public bool loop { get => m_Owner.m_Loop; set => m_Owner.m_Loop = value; }
            public float duration { get => m_Owner.m_Duration; set => m_Owner.m_Duration = value; }
            public MinMaxGradient startColor { get => m_Owner.m_StartColor; set => m_Owner.m_StartColor = value; }
            public MinMaxCurve startSize { get; set; }
            public MinMaxCurve startLifetime { get; set; }
            public MinMaxCurve startSpeed { get; set; }
            public float simulationSpeed { get; set; }
            public bool playOnAwake { get; set; }
            public int maxParticles { get; set; }
        }
        public struct EmissionModule
        {
            internal ParticleSystem m_Owner;
            public bool enabled { get => m_Owner.m_EmissionEnabled; set => m_Owner.m_EmissionEnabled = value; }
            public MinMaxCurve rateOverTime { get; set; }
        }
        public struct MinMaxCurve
        {
            public float constant;
            public MinMaxCurve(float constant) { this.constant = constant; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }
        public struct MinMaxGradient
        {
            public Color color;
            public MinMaxGradient(Color color) { this.color = color; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        internal bool m_Loop = true, m_EmissionEnabled = true, m_Playing;
        internal float m_Duration = 5f;
        internal MinMaxGradient m_StartColor = new MinMaxGradient(Color.white);

        public MainModule main => new MainModule { m_Owner = this };
        public EmissionModule emission => new EmissionModule { m_Owner = this };
        public bool isPlaying => m_Playing;
        public bool isStopped => !m_Playing;
        public bool isEmitting => m_Playing;
        public bool isPaused { get; private set; }
        public int particleCount => 0;
        public float time { get; set; }
        public void Play() => Play(true);
        public void Play(bool withChildren) { m_Playing = true; isPaused = false; if (withChildren) foreach (var p in Children()) p.Play(false); }
        public void Stop() => Stop(true);
        public void Stop(bool withChildren) { m_Playing = false; if (withChildren) foreach (var p in Children()) p.Stop(false); }
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) => Stop(withChildren);
        public void Pause() { isPaused = true; m_Playing = false; }
        public void Clear() { }
        public void Clear(bool withChildren) { }
        public void Simulate(float t) { }
        public void Emit(int count) { }
        public bool IsAlive() => m_Playing;
        public bool IsAlive(bool withChildren) => m_Playing;
        IEnumerable<ParticleSystem> Children()
        {
            foreach (var p in GetComponentsInChildren<ParticleSystem>(true)) if (!ReferenceEquals(p, this)) yield return p;
        }
    }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    public class ParticleSystemRenderer : Renderer { }

    // ---- 2D physics: nothing collides; raycasts hit nothing.
    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }
        public bool OverlapPoint(Vector2 point) => false;
    }
    public class BoxCollider2D : Collider2D { public Vector2 size { get; set; } = Vector2.one; }
    public class CircleCollider2D : Collider2D { public float radius { get; set; } = 0.5f; }
    public class PolygonCollider2D : Collider2D { }

    public enum RigidbodyType2D { Dynamic, Kinematic, Static }
    public enum ForceMode2D { Force, Impulse }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity { get; set; }
        public float angularVelocity { get; set; }
        public float gravityScale { get; set; } = 1f;
        public float mass { get; set; } = 1f;
        public bool isKinematic { get; set; }
        public bool simulated { get; set; } = true;
        public RigidbodyType2D bodyType { get; set; }
        public Vector2 position { get => transform.position; set => transform.position = value; }
        public float rotation { get; set; }
        public void AddForce(Vector2 force) { }
        public void AddForce(Vector2 force, ForceMode2D mode) { }
        public void AddTorque(float torque) { }
        public void MovePosition(Vector2 position) => this.position = position;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; set; }
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public float distance { get; set; }
        public Transform transform => collider != null ? collider.transform : null;
        public Rigidbody2D rigidbody => collider != null ? collider.GetComponent<Rigidbody2D>() : null;
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int intVal) => new LayerMask { value = intVal };
        public static int NameToLayer(string layerName) => 0;
        public static string LayerToName(int layer) => "Default";
        public static int GetMask(params string[] layerNames) => ~0;
    }

    public static class Physics2D
    {
        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);
        public const int DefaultRaycastLayers = -5;
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) => default;
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance) => default;
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask) => default;
        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results) => 0;
        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance) => 0;
        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance, int layerMask) => 0;
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction) => new RaycastHit2D[0];
        public static Collider2D OverlapPoint(Vector2 point) => null;
        public static Collider2D[] OverlapPointAll(Vector2 point) => new Collider2D[0];
        public static Collider2D OverlapCircle(Vector2 point, float radius) => null;
    }

    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys;
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) => new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) => Linear(timeStart, valueStart, timeEnd, valueEnd);
        public int length => keys.Length;
        public float Evaluate(float time)
        {
            if (keys.Length == 0) return 0f;
            if (time <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
                if (time <= keys[i].time)
                {
                    var a = keys[i - 1]; var b = keys[i];
                    return Mathf.Lerp(a.value, b.value, (time - a.time) / (b.time - a.time));
                }
            return keys[keys.Length - 1].value;
        }
    }

    [Serializable]
    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = outTangent = 0f; }
    }

    [Serializable]
    public class Gradient
    {
        public Color Evaluate(float time) => Color.white;
    }
}
