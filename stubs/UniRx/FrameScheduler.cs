// Stand-in for UniRx's main-thread scheduler: System.Reactive's time operators run on the engine stand-in's frame loop
// (EngineLoop.OnFrame) and its simulated Time.time, as UniRx's Scheduler.MainThread runs on Unity's frames.
using System;
using System.Reactive.Concurrency;
using UnityEngine;

namespace UniRx
{
    /// <summary>Runs a callback once per frame of the engine loop, after the MonoBehaviour Updates, until disposed.</summary>
    internal sealed class FrameHook : IDisposable
    {
        readonly Func<bool> _tick;
        readonly int _startFrame;
        bool _disposed;

        /// <summary>tick runs each frame after this one; it returns false to stop.</summary>
        public FrameHook(Func<bool> tick)
        {
            _tick = tick;
            _startFrame = Time.frameCount;
            EngineLoop.OnFrame += OnFrame;
        }

        void OnFrame()
        {
            if (_disposed) return;
            // The loop was reset (tests): what was pending belongs to the old run.
            if (Time.frameCount < _startFrame) { Dispose(); return; }
            if (Time.frameCount == _startFrame) return;
            bool goOn;
            try
            {
                goOn = _tick();
            }
            catch (Exception e)
            {
                // As Unity does with an exception in a coroutine: logged, and that routine ends.
                Dispose();
                Debug.LogException(e);
                return;
            }
            if (!goOn) Dispose();
        }

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            EngineLoop.OnFrame -= OnFrame;
        }
    }

    /// <summary>System.Reactive scheduler over the frame loop: an action due after a time runs on the first later frame
    /// whose simulated Time.time has reached it.</summary>
    internal sealed class FrameScheduler : IScheduler, ISchedulerPeriodic, IStopwatchProvider, IServiceProvider
    {
        public static readonly FrameScheduler Instance = new FrameScheduler();

        // Time.time accumulates float frame steps; a due time this close counts as reached.
        const double Epsilon = 1e-4;
        static readonly DateTimeOffset Epoch = new DateTimeOffset(2000, 1, 1, 0, 0, 0, TimeSpan.Zero);

        public DateTimeOffset Now { get { return Epoch + TimeSpan.FromSeconds(Time.time); } }

        public IDisposable Schedule<TState>(TState state, Func<IScheduler, TState, IDisposable> action)
        {
            return Schedule(state, TimeSpan.Zero, action);
        }

        public IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
        {
            double due = Time.time + Math.Max(0.0, dueTime.TotalSeconds);
            var inner = new SerialDisposable();
            var hook = new FrameHook(() =>
            {
                if (Time.time + Epsilon < due) return true;
                inner.Disposable = action(this, state);
                return false;
            });
            return new CompositeDisposable(hook, inner);
        }

        public IDisposable Schedule<TState>(TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action)
        {
            return Schedule(state, dueTime - Now, action);
        }

        public IDisposable SchedulePeriodic<TState>(TState state, TimeSpan period, Func<TState, TState> action)
        {
            double step = Math.Max(0.0, period.TotalSeconds);
            double due = Time.time + step;
            return new FrameHook(() =>
            {
                if (Time.time + Epsilon < due) return true;
                due += step;
                state = action(state);
                return true;
            });
        }

        public IStopwatch StartStopwatch()
        {
            return new FrameStopwatch();
        }

        public object GetService(Type serviceType)
        {
            if (serviceType == typeof(ISchedulerPeriodic) || serviceType == typeof(IStopwatchProvider)) return this;
            return null;
        }

        sealed class FrameStopwatch : IStopwatch
        {
            readonly float _start = Time.time;
            public TimeSpan Elapsed { get { return TimeSpan.FromSeconds(Math.Max(0f, Time.time - _start)); } }
        }
    }
}
