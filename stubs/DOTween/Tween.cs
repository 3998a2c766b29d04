// Stand-in for DOTween (DG.Tweening): Tween, Tweener and Sequence. Tweens run on the engine stand-in's frame
// loop (EngineLoop.OnFrame) by Time.deltaTime, set their values each frame and fire their callbacks.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);

    public enum Ease
    {
        Linear,
        OutQuad,
        InExpo,
        OutBack,
    }

    public abstract class Tween
    {
        internal float duration;
        internal int loops = 1;
        internal Ease ease = Ease.OutQuad;
        internal TweenCallback onComplete;
        internal TweenCallback onUpdate;
        internal Sequence parent;
        internal bool killed;
        internal UnityEngine.Object target;

        private float _elapsed;
        private int _completedLoops;

        /// <summary>Stops the tween where it is, without its OnComplete.</summary>
        public void Kill()
        {
            killed = true;
            DOTween.Remove(this);
        }

        /// <summary>One frame of a tween that runs by itself; true once it has finished.</summary>
        internal bool Advance(float deltaTime)
        {
            if (killed) return true;
            // A tween whose target was destroyed is killed quietly.
            if (!ReferenceEquals(target, null) && target == null)
            {
                killed = true;
                return true;
            }
            float previous = _elapsed;
            _elapsed += deltaTime;
            while (duration > 0f && _elapsed >= duration && (loops < 0 || _completedLoops + 1 < loops))
            {
                Goto(duration, previous);
                _elapsed -= duration;
                _completedLoops++;
                Rewind();
                previous = 0f;
            }
            bool finished = _elapsed >= duration && loops >= 0;
            Goto(Math.Min(_elapsed, duration), previous);
            onUpdate?.Invoke();
            if (finished)
            {
                killed = true;
                onComplete?.Invoke();
            }
            return finished;
        }

        /// <summary>Sets the values for the time position within one loop; previous is the position before.</summary>
        internal abstract void Goto(float position, float previous);

        /// <summary>Puts the values back to where the tween starts.</summary>
        internal abstract void Rewind();

        /// <summary>The whole length of the tween, all loops included (an infinite loop counts once).</summary>
        internal float FullDuration => duration * Math.Max(loops, 1);

        internal static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear:
                    return t;
                case Ease.InExpo:
                    return t <= 0f ? 0f : (float)Math.Pow(2, 10 * (t - 1));
                case Ease.OutBack:
                    const float s = 1.70158f;
                    float u = t - 1f;
                    return u * u * ((s + 1f) * u + s) + 1f;
                default:
                    return -t * (t - 2f);
            }
        }
    }

    /// <summary>Tweens one value from its value when the tween starts to an end value.</summary>
    public abstract class Tweener : Tween
    {
    }

    internal sealed class TweenerCore<T> : Tweener
    {
        private readonly DOGetter<T> _getter;
        private readonly DOSetter<T> _setter;
        private readonly T _end;
        private readonly Func<T, T, float, T> _lerp;
        private T _start;
        private bool _started;

        internal TweenerCore(DOGetter<T> getter, DOSetter<T> setter, T end, float duration, Func<T, T, float, T> lerp)
        {
            _getter = getter;
            _setter = setter;
            _end = end;
            _lerp = lerp;
            this.duration = duration;
        }

        internal override void Goto(float position, float previous)
        {
            if (!_started)
            {
                _start = _getter();
                _started = true;
            }
            float t = duration > 0f ? Math.Min(Math.Max(position / duration, 0f), 1f) : 1f;
            _setter(t >= 1f ? _end : _lerp(_start, _end, Evaluate(ease, t)));
        }

        internal override void Rewind()
        {
            if (_started)
            {
                _setter(_start);
            }
        }
    }

    /// <summary>Runs tweens and callbacks one after another (Append) or together (Join).</summary>
    public sealed class Sequence : Tween
    {
        private struct Item
        {
            public float start;
            public Tween tween;
            public TweenCallback callback;
        }

        private readonly List<Item> _items = new List<Item>();
        private float _lastAppendStart;

        internal Sequence()
        {
            ease = Ease.Linear;
        }

        internal void Add(float start, Tween tween, TweenCallback callback)
        {
            if (tween != null)
            {
                tween.parent = this;
                DOTween.Remove(tween);
                duration = Math.Max(duration, start + tween.FullDuration);
            }
            else
            {
                duration = Math.Max(duration, start);
            }
            _items.Add(new Item { start = start, tween = tween, callback = callback });
        }

        internal void AppendItem(Tween tween, TweenCallback callback, float interval)
        {
            _lastAppendStart = duration;
            if (interval > 0f)
            {
                duration += interval;
            }
            else
            {
                Add(duration, tween, callback);
            }
        }

        internal void JoinItem(Tween tween) => Add(_lastAppendStart, tween, null);

        internal override void Goto(float position, float previous)
        {
            foreach (var item in _items)
            {
                // An item is reached when the position gets to its start; right after a (re)start the
                // items at the very beginning count as reached too.
                bool reached = position >= item.start;
                if (item.callback != null)
                {
                    if (reached && (_fresh ? item.start >= previous : item.start > previous))
                    {
                        item.callback();
                    }
                }
                else if (reached && (_fresh || previous < item.start + item.tween.duration || previous < item.start)
                    && !item.tween.killed && !(!ReferenceEquals(item.tween.target, null) && item.tween.target == null))
                {
                    // A tween already finished before this frame is left alone.
                    float local = Math.Min(position - item.start, item.tween.duration);
                    item.tween.Goto(local, Math.Max(previous - item.start, 0f));
                    item.tween.onUpdate?.Invoke();
                    if (local >= item.tween.duration)
                    {
                        item.tween.onComplete?.Invoke();
                    }
                }
            }
            _fresh = false;
        }

        private bool _fresh = true;

        internal override void Rewind()
        {
            for (int i = _items.Count - 1; i >= 0; i--)
            {
                _items[i].tween?.Rewind();
            }
            _fresh = true;
        }
    }
}
