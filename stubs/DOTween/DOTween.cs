// Stand-in for DOTween (DG.Tweening): the DOTween entry points and the settings and sequence extension
// methods the game calls. Active tweens advance once per frame on EngineLoop.OnFrame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        private static readonly List<Tween> _active = new List<Tween>();

        public static void Init()
        {
            Hook();
        }

        public static Sequence Sequence()
        {
            return Track(new Sequence());
        }

        public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
        {
            return Track(new TweenerCore<int>(getter, setter, endValue, duration,
                (a, b, t) => (int)Math.Round(a + (b - a) * t)));
        }

        internal static T Track<T>(T tween) where T : Tween
        {
            Hook();
            _active.Add(tween);
            return tween;
        }

        internal static void Remove(Tween tween)
        {
            _active.Remove(tween);
        }

        // Subscribed again on each use, so a reset of the frame loop does not lose the hook.
        private static void Hook()
        {
            EngineLoop.OnFrame -= Update;
            EngineLoop.OnFrame += Update;
        }

        private static void Update()
        {
            float deltaTime = Time.deltaTime;
            foreach (var tween in _active.ToArray())
            {
                try
                {
                    if (tween.killed || tween.Advance(deltaTime))
                    {
                        _active.Remove(tween);
                    }
                }
                catch (Exception e)
                {
                    // As DOTween's safe mode: a tween whose setter or callback throws is logged and killed.
                    Debug.LogException(e);
                    tween.Kill();
                }
            }
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        /// <summary>-1 loops for ever.</summary>
        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            t.loops = loops;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onUpdate = action;
            return t;
        }

        public static Sequence Append(this Sequence s, Tween t)
        {
            s.AppendItem(t, null, 0f);
            return s;
        }

        public static Sequence AppendCallback(this Sequence s, TweenCallback callback)
        {
            s.AppendItem(null, callback, 0f);
            return s;
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            s.AppendItem(null, null, interval);
            return s;
        }

        public static Sequence Join(this Sequence s, Tween t)
        {
            s.JoinItem(t);
            return s;
        }
    }
}
