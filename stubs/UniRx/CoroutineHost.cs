// Stand-in for UniRx's MainThreadDispatcher as a coroutine runner: one hidden object that runs FromCoroutine's routines.
using System;
using System.Collections;
using UnityEngine;

namespace UniRx
{
    public sealed class MainThreadDispatcher : MonoBehaviour
    {
        static MainThreadDispatcher _instance;

        static MainThreadDispatcher Instance
        {
            get
            {
                if (_instance == null)
                {
                    var host = new GameObject("MainThreadDispatcher");
                    DontDestroyOnLoad(host);
                    _instance = host.AddComponent<MainThreadDispatcher>();
                }
                return _instance;
            }
        }

        /// <summary>Runs the action on the main thread at the start of the next frame.</summary>
        public static void Post(Action<object> action, object state)
        {
            EngineLoop.Post(() => action(state));
        }

        internal static Coroutine RunRoutine(IEnumerator routine)
        {
            return Instance.StartCoroutine(routine);
        }

        internal static void StopRoutine(Coroutine coroutine)
        {
            if (coroutine != null && _instance != null) _instance.StopCoroutine(coroutine);
        }
    }

    internal static class CoroutineHost
    {
        /// <summary>Starts the routine on the dispatcher; done runs when it ends. Disposing stops it.</summary>
        public static IDisposable Run(IEnumerator routine, Action done)
        {
            var coroutine = MainThreadDispatcher.RunRoutine(Wrap(routine, done));
            return Disposable.Create(() => MainThreadDispatcher.StopRoutine(coroutine));
        }

        static IEnumerator Wrap(IEnumerator routine, Action done)
        {
            yield return routine;
            if (done != null) done();
        }
    }
}
