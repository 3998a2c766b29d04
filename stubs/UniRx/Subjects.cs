// Stand-in for UniRx's subjects (Subject, BehaviorSubject, AsyncSubject) and ReactiveProperty; the subjects hand on to System.Reactive's.
using System;
using System.Collections.Generic;
using RxSubjects = System.Reactive.Subjects;

namespace UniRx
{
    public interface ISubject<TSource, TResult> : IObserver<TSource>, IObservable<TResult>
    {
    }

    public interface ISubject<T> : ISubject<T, T>, IObserver<T>, IObservable<T>
    {
    }

    public abstract class SubjectBase<T> : ISubject<T>, IDisposable
    {
        internal abstract RxSubjects.SubjectBase<T> Inner { get; }

        public bool HasObservers { get { return Inner.HasObservers; } }
        public bool IsDisposed { get { return Inner.IsDisposed; } }

        public void OnNext(T value) { Inner.OnNext(value); }
        public void OnError(Exception error) { Inner.OnError(error); }
        public void OnCompleted() { Inner.OnCompleted(); }
        public IDisposable Subscribe(IObserver<T> observer) { return Inner.Subscribe(observer); }
        public void Dispose() { Inner.Dispose(); }
    }

    public sealed class Subject<T> : SubjectBase<T>
    {
        readonly RxSubjects.Subject<T> _inner = new RxSubjects.Subject<T>();
        internal override RxSubjects.SubjectBase<T> Inner { get { return _inner; } }
    }

    public sealed class BehaviorSubject<T> : SubjectBase<T>
    {
        readonly RxSubjects.BehaviorSubject<T> _inner;
        internal override RxSubjects.SubjectBase<T> Inner { get { return _inner; } }

        public BehaviorSubject(T defaultValue) { _inner = new RxSubjects.BehaviorSubject<T>(defaultValue); }

        public T Value { get { return _inner.Value; } }
    }

    public sealed class AsyncSubject<T> : SubjectBase<T>
    {
        readonly RxSubjects.AsyncSubject<T> _inner = new RxSubjects.AsyncSubject<T>();
        internal override RxSubjects.SubjectBase<T> Inner { get { return _inner; } }

        /// <summary>
        /// Before the subject completes, this blocks inside System.Reactive's GetResult until it
        /// does. UniRx throws InvalidOperationException at once in that case.
        /// </summary>
        public T Value { get { return _inner.GetResult(); } }
        public bool IsCompleted { get { return _inner.IsCompleted; } }
    }

    public interface IReadOnlyReactiveProperty<T> : IObservable<T>
    {
        T Value { get; }
        bool HasValue { get; }
    }

    public interface IReactiveProperty<T> : IReadOnlyReactiveProperty<T>
    {
        new T Value { get; set; }
    }

    /// <summary>A value that tells its subscribers its current value at once and every change after.</summary>
    [Serializable]
    public class ReactiveProperty<T> : IReactiveProperty<T>, IDisposable
    {
        static readonly IEqualityComparer<T> Comparer = EqualityComparer<T>.Default;

        T _value;
        readonly RxSubjects.Subject<T> _changes = new RxSubjects.Subject<T>();
        bool _disposed;

        public ReactiveProperty() : this(default(T)) { }

        public ReactiveProperty(T initialValue) { _value = initialValue; }

        public T Value
        {
            get { return _value; }
            set
            {
                if (Comparer.Equals(_value, value)) return;
                SetValueAndForceNotify(value);
            }
        }

        public bool HasValue { get { return true; } }

        public void SetValueAndForceNotify(T value)
        {
            _value = value;
            if (!_disposed) _changes.OnNext(value);
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            if (_disposed)
            {
                observer.OnCompleted();
                return Disposable.Empty;
            }
            var subscription = _changes.Subscribe(observer);
            observer.OnNext(_value);
            return subscription;
        }

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            _changes.OnCompleted();
            _changes.Dispose();
        }

        public override string ToString() { return _value == null ? "(null)" : _value.ToString(); }
    }

    public class ReadOnlyReactiveProperty<T> : IReadOnlyReactiveProperty<T>, IDisposable
    {
        readonly ReactiveProperty<T> _inner;
        readonly IDisposable _sourceSubscription;

        /// <summary>
        /// UniRx leaves HasValue false and sends nothing to subscribers until the source gives a
        /// value. This stub starts with default(T), gives it to each subscriber and always reports
        /// HasValue as true.
        /// </summary>
        public ReadOnlyReactiveProperty(IObservable<T> source) : this(source, default(T)) { }

        public ReadOnlyReactiveProperty(IObservable<T> source, T initialValue)
        {
            _inner = new ReactiveProperty<T>(initialValue);
            // Errors and completion from the source are dropped here. UniRx passes them on to the
            // property's subscribers.
            _sourceSubscription = source.Subscribe(new AnonymousObserver<T>(x => _inner.Value = x, e => { }, () => { }));
        }

        public T Value { get { return _inner.Value; } }
        public bool HasValue { get { return true; } }

        public IDisposable Subscribe(IObserver<T> observer) { return _inner.Subscribe(observer); }

        public void Dispose()
        {
            _sourceSubscription.Dispose();
            _inner.Dispose();
        }

        public override string ToString() { return _inner.ToString(); }
    }

    public static class ReactivePropertyExtensions
    {
        public static ReactiveProperty<T> ToReactiveProperty<T>(this IObservable<T> source)
        {
            return ToReactiveProperty(source, default(T));
        }

        public static ReactiveProperty<T> ToReactiveProperty<T>(this IObservable<T> source, T initialValue)
        {
            var property = new ReactiveProperty<T>(initialValue);
            // The source subscription is not kept, so disposing the property does not end it.
            // UniRx's property disposes its source subscription in Dispose.
            source.Subscribe(new AnonymousObserver<T>(x => property.Value = x, e => { }, () => { }));
            return property;
        }

        public static ReadOnlyReactiveProperty<T> ToReadOnlyReactiveProperty<T>(this IObservable<T> source)
        {
            return new ReadOnlyReactiveProperty<T>(source);
        }

        public static ReadOnlyReactiveProperty<T> ToReadOnlyReactiveProperty<T>(this IObservable<T> source, T initialValue)
        {
            return new ReadOnlyReactiveProperty<T>(source, initialValue);
        }
    }

    /// <summary>An observer made of its three callbacks.</summary>
    internal sealed class AnonymousObserver<T> : IObserver<T>
    {
        readonly Action<T> _onNext;
        readonly Action<Exception> _onError;
        readonly Action _onCompleted;

        public AnonymousObserver(Action<T> onNext, Action<Exception> onError, Action onCompleted)
        {
            _onNext = onNext;
            _onError = onError;
            _onCompleted = onCompleted;
        }

        public void OnNext(T value) { _onNext(value); }
        public void OnError(Exception error) { _onError(error); }
        public void OnCompleted() { _onCompleted(); }
    }
}
