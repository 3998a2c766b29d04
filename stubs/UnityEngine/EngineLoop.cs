// Stands in for Unity's engine (UnityEngine): the player's frame loop (EngineLoop is the stand-in's own hook) and Time.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Time
    {
        public const float FrameSeconds = 1f / 30f;
        internal static double s_Time, s_Unscaled;
        public static float time => (float)s_Time;
        public static float unscaledTime => (float)s_Unscaled;
        /// <summary>
        /// This advances by a fixed 1/30 s per frame together with unscaledTime, so it does not
        /// follow the wall clock as Unity's does. After three frames it reads 0.1, however much
        /// real time has passed.
        /// </summary>
        public static float realtimeSinceStartup => (float)s_Unscaled;
        /// <summary>
        /// This is set once per frame to FrameSeconds times timeScale (1/30 s at scale 1, 1/60 s at
        /// 0.5), where Unity reports the measured frame time.
        /// </summary>
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
    }

    public static class EngineLoop
    {
        static readonly ConcurrentQueue<Action> s_Posted = new ConcurrentQueue<Action>();
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> s_PendingStart = new List<MonoBehaviour>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<(Object obj, double at)> s_Destroys = new List<(Object, double)>();
        static readonly Stopwatch s_Clock = Stopwatch.StartNew();
        static double s_LastFrameReal;

        /// <summary>Raised once per frame after the MonoBehaviour Updates and coroutines.</summary>
        public static event Action OnFrame;
        /// <summary>Simulated seconds per real second; 0 = frames run as fast as possible.</summary>
        public static double Pace;

        /// <summary>Thread-safe: runs the action on the main thread at the start of the next frame.</summary>
        public static void Post(Action action) { if (action != null) s_Posted.Enqueue(action); }

        public static void RunFrames(int count) { for (int i = 0; i < count; i++) RunFrame(); }

        public static bool RunUntil(Func<bool> done, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (done()) return true;
                RunFrame();
            }
            return done();
        }

        public static void RunFrame()
        {
            if (Pace > 0)
            {
                double due = s_LastFrameReal + Time.FrameSeconds / Pace, now = s_Clock.Elapsed.TotalSeconds;
                if (due > now) System.Threading.Thread.Sleep(TimeSpan.FromSeconds(due - now));
                s_LastFrameReal = Math.Max(due, s_Clock.Elapsed.TotalSeconds - 1.0);
            }
            else s_LastFrameReal = s_Clock.Elapsed.TotalSeconds;

            // 1. the posted actions
            for (int n = s_Posted.Count; n > 0 && s_Posted.TryDequeue(out var a); n--) Safe(a);

            // 2. time
            Time.frameCount++;
            Time.unscaledDeltaTime = Time.FrameSeconds;
            Time.deltaTime = Time.FrameSeconds * Time.timeScale;
            Time.s_Unscaled += Time.FrameSeconds;
            Time.s_Time += Time.deltaTime;

            // 3. Start
            RunPendingStarts();

            // 4. Update
            Send("Update", true);

            // 5. coroutines
            foreach (var co in s_Coroutines.ToArray())
                if (!co.m_Done && IsReady(co, false)) Step(co);

            // 6. the hooks
            var handlers = OnFrame;
            if (handlers != null) foreach (Action h in handlers.GetInvocationList()) Safe(h);

            // 7. LateUpdate, then the coroutines that wait for the end of the frame
            Send("LateUpdate", true);
            foreach (var co in s_Coroutines.ToArray())
                if (!co.m_Done && IsReady(co, true)) Step(co);
            s_Coroutines.RemoveAll(c => c.m_Done);

            // 8. Destroy
            var dueDestroys = s_Destroys.Where(d => d.at <= Time.s_Time + 1e-6).ToList();
            s_Destroys.RemoveAll(d => d.at <= Time.s_Time + 1e-6);
            foreach (var d in dueDestroys) if (Object.IsAlive(d.obj)) Safe(d.obj.DestroyNow);

            // 9. a requested scene load
            SceneManager.ProcessPendingLoad();
        }

        /// <summary>Sends OnApplicationPause to the live behaviours, as when the app leaves (true) or comes back to (false) the screen.</summary>
        public static void ApplicationPause(bool paused) => Send("OnApplicationPause", false, paused);

        /// <summary>Sends a message to the live, enabled behaviours of active objects (only those started, if asked).</summary>
        static void Send(string message, bool startedOnly, params object[] args)
        {
            foreach (var b in s_Behaviours.ToArray())
                if (Object.IsAlive(b) && (b.m_Started || !startedOnly) && b.m_InEnabledState && b.gameObject.activeInHierarchy) Messages.Call(b, message, args);
        }

        static void Safe(Action a)
        {
            try { a(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        static void RunPendingStarts()
        {
            for (int guard = 0; guard < 100 && s_PendingStart.Count > 0; guard++)
            {
                var batch = s_PendingStart.ToArray();
                s_PendingStart.Clear();
                foreach (var b in batch)
                {
                    if (!Object.IsAlive(b) || b.m_Started) continue;
                    if (!b.m_InEnabledState || !b.gameObject.activeInHierarchy) { b.m_StartQueued = false; continue; }
                    b.m_Started = true;
                    Messages.Call(b, "Start");
                }
            }
        }

        internal static void Register(MonoBehaviour b) => s_Behaviours.Add(b);
        internal static void Unregister(MonoBehaviour b) { s_Behaviours.Remove(b); s_PendingStart.Remove(b); }
        internal static void QueueStart(MonoBehaviour b) => s_PendingStart.Add(b);
        internal static void QueueDestroy(Object obj, double at) => s_Destroys.Add((obj, at < 0 ? double.MinValue : at));

        // ---- coroutines
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { m_Owner = owner, m_Routine = routine };
            co.m_Stack.Push(routine);
            s_Coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (var co in s_Coroutines.ToArray())
                if (!co.m_Done && ReferenceEquals(co.m_Owner, owner) && which(co)) co.m_Done = true;
        }

        static bool IsReady(Coroutine co, bool endOfFrame)
        {
            switch (co.m_Wait)
            {
                case WaitForEndOfFrame _: return endOfFrame;
                case WaitForSeconds _: return !endOfFrame && Time.frameCount > co.m_WaitFrame && Time.s_Time + 1e-6 >= co.m_WaitUntil;
                case Coroutine c: return !endOfFrame && c.m_Done;
                case AsyncOperation op: return !endOfFrame && op.isDone;
                default: return !endOfFrame && Time.frameCount > co.m_WaitFrame;
            }
        }

        static void Step(Coroutine co)
        {
            for (int guard = 0; guard < 100000; guard++)
            {
                if (co.m_Done) return;
                if (co.m_Stack.Count == 0) { co.m_Done = true; return; }
                if (!Object.IsAlive(co.m_Owner)) { co.m_Done = true; return; }
                var top = co.m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e, co.m_Owner); co.m_Done = true; return; }
                if (co.m_Done) return;
                if (!moved) { co.m_Stack.Pop(); continue; }
                var y = top.Current;
                if (y is IEnumerator nested) { co.m_Stack.Push(nested); continue; }
                co.m_Wait = y;
                co.m_WaitFrame = Time.frameCount;
                if (y is WaitForSeconds w) co.m_WaitUntil = Time.s_Time + w.m_Seconds;
                return;
            }
            Debug.LogError("A coroutine yielded too many nested enumerators in one frame.");
        }

        /// <summary>Destroys every object, clears the queues and puts Time back to 0 (for tests).</summary>
        public static void Reset()
        {
            while (s_Posted.TryDequeue(out _)) { }
            foreach (var go in GameObject.s_All.ToArray())
                if (Object.IsAlive(go) && ReferenceEquals(go.transform.m_Parent, null)) Safe(go.DestroyNow);
            GameObject.s_All.Clear();
            s_Behaviours.Clear(); s_PendingStart.Clear(); s_Coroutines.Clear(); s_Destroys.Clear();
            Time.s_Time = Time.s_Unscaled = 0; Time.frameCount = 0; Time.deltaTime = Time.unscaledDeltaTime = 0f; Time.timeScale = 1f;
            SceneManager.ResetState();
            Resources.ClearCache();
        }
    }
}
