// Stand-in for UniRx's time and frame operators (Timer, Interval, EveryUpdate, NextFrame, TimerFrame, DelayFrame, ...):
// they run on the engine stand-in's frame loop and its simulated Time, never on wall-clock time.
using System;
using System.Collections;
using System.Collections.Generic;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
    public static partial class Observable
    {
        // ---- simulated time ----

        /// <summary>Emits 0 and completes on the first frame whose simulated time has reached dueTime.</summary>
        public static IObservable<long> Timer(TimeSpan dueTime)
        {
            return Rx.Timer(dueTime, FrameScheduler.Instance);
        }

        public static IObservable<long> Timer(TimeSpan dueTime, TimeSpan period)
        {
            return Rx.Timer(dueTime, period, FrameScheduler.Instance);
        }

        public static IObservable<long> Interval(TimeSpan period)
        {
            return Rx.Interval(period, FrameScheduler.Instance);
        }

        public static IObservable<T> Take<T>(this IObservable<T> source, TimeSpan duration)
        {
            return Rx.Take(source, duration, FrameScheduler.Instance);
        }

        public static IObservable<T> Skip<T>(this IObservable<T> source, TimeSpan duration)
        {
            return Rx.Skip(source, duration, FrameScheduler.Instance);
        }

        public static IObservable<T> Delay<T>(this IObservable<T> source, TimeSpan dueTime)
        {
            return Rx.Delay(source, dueTime, FrameScheduler.Instance);
        }

        public static IObservable<T> DelaySubscription<T>(this IObservable<T> source, TimeSpan dueTime)
        {
            return Rx.DelaySubscription(source, dueTime, FrameScheduler.Instance);
        }

        /// <summary>Errors with a TimeoutException when no value comes within dueTime (counted again after each value),
        /// worded as on Unity's runtime, which the callers look for.</summary>
        public static IObservable<T> Timeout<T>(this IObservable<T> source, TimeSpan dueTime)
        {
            return Rx.Timeout(source, dueTime, Rx.Throw<T>(new TimeoutException("The operation has timed-out.")), FrameScheduler.Instance);
        }

        public static IObservable<T> Throttle<T>(this IObservable<T> source, TimeSpan dueTime)
        {
            return Rx.Throttle(source, dueTime, FrameScheduler.Instance);
        }

        public static IObservable<T> Sample<T>(this IObservable<T> source, TimeSpan interval)
        {
            return Rx.Sample(source, interval, FrameScheduler.Instance);
        }

        /// <summary>Passes each notification on at the next frame of the engine loop (its main thread).</summary>
        public static IObservable<T> ObserveOnMainThread<T>(this IObservable<T> source)
        {
            return Rx.ObserveOn(source, FrameScheduler.Instance);
        }

        // ---- frames ----

        /// <summary>Emits the count (0, 1, ...) on every frame after this one.</summary>
        public static IObservable<long> EveryUpdate()
        {
            return Rx.Create<long>(observer =>
            {
                long count = 0;
                return new FrameHook(() => { observer.OnNext(count++); return true; });
            });
        }

        public static IObservable<long> EveryLateUpdate()
        {
            return EveryUpdate();
        }

        public static IObservable<long> EveryEndOfFrame()
        {
            return EveryUpdate();
        }

        /// <summary>Emits Unit on the next frame and completes.</summary>
        public static IObservable<Unit> NextFrame(FrameCountType frameCountType = FrameCountType.Update)
        {
            return Rx.Create<Unit>(observer => new FrameHook(() =>
            {
                observer.OnNext(Unit.Default);
                observer.OnCompleted();
                return false;
            }));
        }

        /// <summary>Emits 0 and completes after dueTimeFrameCount frames (at least one).</summary>
        public static IObservable<long> TimerFrame(int dueTimeFrameCount, FrameCountType frameCountType = FrameCountType.Update)
        {
            return Rx.Create<long>(observer =>
            {
                int frames = 0;
                return new FrameHook(() =>
                {
                    if (++frames < dueTimeFrameCount) return true;
                    observer.OnNext(0L);
                    observer.OnCompleted();
                    return false;
                });
            });
        }

        /// <summary>Emits 0, 1, ... every periodFrameCount frames.</summary>
        public static IObservable<long> IntervalFrame(int periodFrameCount, FrameCountType frameCountType = FrameCountType.Update)
        {
            return Rx.Create<long>(observer =>
            {
                int frames = 0;
                long count = 0;
                return new FrameHook(() =>
                {
                    if (++frames < periodFrameCount) return true;
                    frames = 0;
                    observer.OnNext(count++);
                    return true;
                });
            });
        }

        /// <summary>Passes each value and the completion on frameCount frames later; an error passes at once.</summary>
        public static IObservable<T> DelayFrame<T>(this IObservable<T> source, int frameCount, FrameCountType frameCountType = FrameCountType.Update)
        {
            return Rx.Create<T>(observer =>
            {
                var pending = new Queue<KeyValuePair<int, Action>>();
                int frames = 0;
                var hook = new FrameHook(() =>
                {
                    frames++;
                    while (pending.Count > 0 && pending.Peek().Key <= frames)
                    {
                        pending.Dequeue().Value();
                    }
                    return true;
                });
                var subscription = source.Subscribe(new AnonymousObserver<T>(
                    x => pending.Enqueue(new KeyValuePair<int, Action>(frames + Math.Max(1, frameCount), () => observer.OnNext(x))),
                    e => { pending.Clear(); observer.OnError(e); },
                    () => pending.Enqueue(new KeyValuePair<int, Action>(frames + Math.Max(1, frameCount), observer.OnCompleted))));
                return new CompositeDisposable(subscription, hook);
            });
        }

        public static IObservable<T> TakeUntilDestroy<T>(this IObservable<T> source, UnityEngine.Component target)
        {
            return source.TakeUntil(UniRx.Triggers.ObservableTriggerExtensions.OnDestroyAsObservable(target));
        }

        public static IObservable<T> TakeUntilDestroy<T>(this IObservable<T> source, UnityEngine.GameObject target)
        {
            return source.TakeUntil(UniRx.Triggers.ObservableTriggerExtensions.OnDestroyAsObservable(target));
        }

        public static IObservable<T> TakeUntilDisable<T>(this IObservable<T> source, UnityEngine.Component target)
        {
            return source.TakeUntil(UniRx.Triggers.ObservableTriggerExtensions.OnDisableAsObservable(target));
        }

        public static IObservable<T> TakeUntilDisable<T>(this IObservable<T> source, UnityEngine.GameObject target)
        {
            return source.TakeUntil(UniRx.Triggers.ObservableTriggerExtensions.OnDisableAsObservable(target));
        }

        // ---- coroutines ----

        /// <summary>Runs the coroutine on the frame loop; emits Unit and completes when it ends.</summary>
        public static IObservable<Unit> FromCoroutine(Func<IEnumerator> coroutine)
        {
            return Rx.Create<Unit>(observer => CoroutineHost.Run(coroutine(), () => { observer.OnNext(Unit.Default); observer.OnCompleted(); }));
        }

        /// <summary>Runs the coroutine on the frame loop with the observer it reports to.</summary>
        public static IObservable<T> FromCoroutine<T>(Func<IObserver<T>, IEnumerator> coroutine)
        {
            return Rx.Create<T>(observer => CoroutineHost.Run(coroutine(observer), null));
        }
    }
}
