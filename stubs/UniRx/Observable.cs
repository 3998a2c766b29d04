// Stand-in for UniRx's Observable: factories and operators, handed on to System.Reactive (time operators run on FrameScheduler).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
    public static partial class Observable
    {
        // ---- factories ----

        public static IObservable<T> Create<T>(Func<IObserver<T>, IDisposable> subscribe)
        {
            return Rx.Create(subscribe);
        }

        public static IObservable<T> Defer<T>(Func<IObservable<T>> observableFactory)
        {
            return Rx.Defer(observableFactory);
        }

        public static IObservable<T> Empty<T>()
        {
            return Rx.Empty<T>(ImmediateScheduler.Instance);
        }

        public static IObservable<T> Never<T>()
        {
            return Rx.Never<T>();
        }

        public static IObservable<T> Throw<T>(Exception error)
        {
            return Rx.Throw<T>(error, ImmediateScheduler.Instance);
        }

        public static IObservable<T> Return<T>(T value)
        {
            return Rx.Return(value, ImmediateScheduler.Instance);
        }

        public static IObservable<Unit> ReturnUnit()
        {
            return Return(Unit.Default);
        }

        public static IObservable<Unit> Return(Unit value)
        {
            return Rx.Return(value, ImmediateScheduler.Instance);
        }

        public static IObservable<int> Range(int start, int count)
        {
            return Rx.Range(start, count, ImmediateScheduler.Instance);
        }

        /// <summary>
        /// Runs function synchronously on the thread that subscribes, once for each subscription,
        /// where UniRx's Start hands it to its default async-conversion scheduler.
        /// </summary>
        public static IObservable<T> Start<T>(Func<T> function)
        {
            return Defer(() => Return(function()));
        }

        /// <summary>
        /// Like Start(function), runs action at subscription time on the subscribing thread rather
        /// than on UniRx's async-conversion scheduler, then emits Unit and completes.
        /// </summary>
        public static IObservable<Unit> Start(Action action)
        {
            return Defer(() => { action(); return ReturnUnit(); });
        }

        /// <summary>The last value of each source, in order, once all have completed.</summary>
        public static IObservable<T[]> WhenAll<T>(params IObservable<T>[] sources)
        {
            if (sources.Length == 0) return Return(new T[0]);
            // A source that completes with no value makes LastAsync, and with it the whole result,
            // fail with InvalidOperationException; UniRx's WhenAll instead counts that source as
            // done and leaves default(T) in its slot.
            return Rx.Zip(sources.Select(s => Rx.LastAsync(s))).Select(list => list.ToArray());
        }

        public static IObservable<T[]> WhenAll<T>(IEnumerable<IObservable<T>> sources)
        {
            return WhenAll(sources.ToArray());
        }

        public static IObservable<Unit> WhenAll(params IObservable<Unit>[] sources)
        {
            if (sources.Length == 0) return ReturnUnit();
            return Rx.Select(Rx.Zip(sources.Select(s => Rx.DefaultIfEmpty(Rx.TakeLast(s, 1)))), _ => Unit.Default);
        }

        public static IObservable<Unit> WhenAll(IEnumerable<IObservable<Unit>> sources)
        {
            return WhenAll(sources.ToArray());
        }

        public static IObservable<T> Concat<T>(params IObservable<T>[] sources)
        {
            return Rx.Concat(sources);
        }

        public static IObservable<T> Concat<T>(IEnumerable<IObservable<T>> sources)
        {
            return Rx.Concat(sources);
        }

        public static IObservable<T> Merge<T>(params IObservable<T>[] sources)
        {
            return Rx.Merge(sources, ImmediateScheduler.Instance);
        }

        public static IObservable<T> Merge<T>(IEnumerable<IObservable<T>> sources)
        {
            return Rx.Merge(sources, ImmediateScheduler.Instance);
        }

        public static IObservable<T> Merge<T>(this IObservable<IObservable<T>> sources)
        {
            return Rx.Merge(sources);
        }

        // ---- projection and filtering ----

        public static IObservable<TR> Select<T, TR>(this IObservable<T> source, Func<T, TR> selector)
        {
            return Rx.Select(source, selector);
        }

        public static IObservable<TR> Select<T, TR>(this IObservable<T> source, Func<T, int, TR> selector)
        {
            return Rx.Select(source, selector);
        }

        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate)
        {
            return Rx.Where(source, predicate);
        }

        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, int, bool> predicate)
        {
            return Rx.Where(source, predicate);
        }

        public static IObservable<TR> SelectMany<T, TR>(this IObservable<T> source, Func<T, IObservable<TR>> selector)
        {
            return Rx.SelectMany(source, selector);
        }

        public static IObservable<TR> SelectMany<T, TR>(this IObservable<T> source, IObservable<TR> other)
        {
            return Rx.SelectMany(source, _ => other);
        }

        public static IObservable<TR> SelectMany<T, TC, TR>(this IObservable<T> source, Func<T, IObservable<TC>> collectionSelector, Func<T, TC, TR> resultSelector)
        {
            return Rx.SelectMany(source, collectionSelector, resultSelector);
        }

        public static IObservable<TR> SelectMany<T, TR>(this IObservable<T> source, Func<T, IEnumerable<TR>> selector)
        {
            return Rx.SelectMany(source, selector);
        }

        /// <summary>When the source completes, goes on with other; a source that completes with no value completes the result.</summary>
        public static IObservable<TR> ContinueWith<T, TR>(this IObservable<T> source, IObservable<TR> other)
        {
            return ContinueWith(source, _ => other);
        }

        /// <summary>When the source completes, goes on with selector(last value); a source that completes with no value completes the result.</summary>
        public static IObservable<TR> ContinueWith<T, TR>(this IObservable<T> source, Func<T, IObservable<TR>> selector)
        {
            return Rx.SelectMany(Rx.TakeLast(source, 1, ImmediateScheduler.Instance), selector);
        }

        public static IObservable<Unit> AsUnitObservable<T>(this IObservable<T> source)
        {
            return Rx.Select(source, _ => Unit.Default);
        }

        public static IObservable<T> AsObservable<T>(this IObservable<T> source)
        {
            return Rx.AsObservable(source);
        }

        public static IObservable<TR> Cast<T, TR>(this IObservable<T> source)
        {
            return Rx.Select(source, x => (TR)(object)x);
        }

        public static IObservable<TR> OfType<T, TR>(this IObservable<T> source)
        {
            return Rx.OfType<TR>(Rx.Select(source, x => (object)x));
        }

        public static IObservable<T> First<T>(this IObservable<T> source)
        {
            return Rx.FirstAsync(source);
        }

        public static IObservable<T> First<T>(this IObservable<T> source, Func<T, bool> predicate)
        {
            return Rx.FirstAsync(source, predicate);
        }

        public static IObservable<T> FirstOrDefault<T>(this IObservable<T> source)
        {
            return Rx.FirstOrDefaultAsync(source);
        }

        public static IObservable<T> FirstOrDefault<T>(this IObservable<T> source, Func<T, bool> predicate)
        {
            return Rx.FirstOrDefaultAsync(source, predicate);
        }

        public static IObservable<T> Last<T>(this IObservable<T> source)
        {
            return Rx.LastAsync(source);
        }

        public static IObservable<T> Last<T>(this IObservable<T> source, Func<T, bool> predicate)
        {
            return Rx.LastAsync(source, predicate);
        }

        public static IObservable<T> LastOrDefault<T>(this IObservable<T> source)
        {
            return Rx.LastOrDefaultAsync(source);
        }

        public static IObservable<T> LastOrDefault<T>(this IObservable<T> source, Func<T, bool> predicate)
        {
            return Rx.LastOrDefaultAsync(source, predicate);
        }

        public static IObservable<T> Single<T>(this IObservable<T> source)
        {
            return Rx.SingleAsync(source);
        }

        public static IObservable<T> Single<T>(this IObservable<T> source, Func<T, bool> predicate)
        {
            return Rx.SingleAsync(source, predicate);
        }

        public static IObservable<T> SingleOrDefault<T>(this IObservable<T> source)
        {
            return Rx.SingleOrDefaultAsync(source);
        }

        public static IObservable<T> Take<T>(this IObservable<T> source, int count)
        {
            return Rx.Take(source, count);
        }

        public static IObservable<T> TakeWhile<T>(this IObservable<T> source, Func<T, bool> predicate)
        {
            return Rx.TakeWhile(source, predicate);
        }

        public static IObservable<T> TakeWhile<T>(this IObservable<T> source, Func<T, int, bool> predicate)
        {
            return Rx.TakeWhile(source, predicate);
        }

        public static IObservable<T> TakeUntil<T, TOther>(this IObservable<T> source, IObservable<TOther> other)
        {
            return Rx.TakeUntil(source, other);
        }

        public static IObservable<T> TakeLast<T>(this IObservable<T> source, int count)
        {
            return Rx.TakeLast(source, count, ImmediateScheduler.Instance);
        }

        public static IObservable<T> Skip<T>(this IObservable<T> source, int count)
        {
            return Rx.Skip(source, count);
        }

        public static IObservable<T> SkipWhile<T>(this IObservable<T> source, Func<T, bool> predicate)
        {
            return Rx.SkipWhile(source, predicate);
        }

        public static IObservable<T> SkipUntil<T, TOther>(this IObservable<T> source, IObservable<TOther> other)
        {
            return Rx.SkipUntil(source, other);
        }

        public static IObservable<T> Distinct<T>(this IObservable<T> source)
        {
            return Rx.Distinct(source);
        }

        public static IObservable<T> DistinctUntilChanged<T>(this IObservable<T> source)
        {
            return Rx.DistinctUntilChanged(source);
        }

        public static IObservable<T> StartWith<T>(this IObservable<T> source, T value)
        {
            return Rx.StartWith(source, ImmediateScheduler.Instance, value);
        }

        public static IObservable<T> DefaultIfEmpty<T>(this IObservable<T> source)
        {
            return Rx.DefaultIfEmpty(source);
        }

        public static IObservable<T> IgnoreElements<T>(this IObservable<T> source)
        {
            return Rx.IgnoreElements(source);
        }

        public static IObservable<T> Concat<T>(this IObservable<T> source, params IObservable<T>[] seconds)
        {
            return Rx.Concat(new[] { source }.Concat(seconds));
        }

        public static IObservable<T> Merge<T>(this IObservable<T> source, params IObservable<T>[] seconds)
        {
            return Rx.Merge(new[] { source }.Concat(seconds), ImmediateScheduler.Instance);
        }

        public static IObservable<TR> Zip<T, T2, TR>(this IObservable<T> source, IObservable<T2> second, Func<T, T2, TR> resultSelector)
        {
            return Rx.Zip(source, second, resultSelector);
        }

        public static IObservable<TR> CombineLatest<T, T2, TR>(this IObservable<T> source, IObservable<T2> second, Func<T, T2, TR> resultSelector)
        {
            return Rx.CombineLatest(source, second, resultSelector);
        }

        public static IObservable<T> Switch<T>(this IObservable<IObservable<T>> sources)
        {
            return Rx.Switch(sources);
        }

        public static IObservable<T> Repeat<T>(this IObservable<T> source)
        {
            return Rx.Repeat(source);
        }

        public static IObservable<T> Retry<T>(this IObservable<T> source)
        {
            return Rx.Retry(source);
        }

        public static IObservable<T> Retry<T>(this IObservable<T> source, int retryCount)
        {
            return Rx.Retry(source, retryCount);
        }

        public static IObservable<TAcc> Scan<T, TAcc>(this IObservable<T> source, TAcc seed, Func<TAcc, T, TAcc> accumulator)
        {
            return Rx.Scan(source, seed, accumulator);
        }

        public static IObservable<TAcc> Aggregate<T, TAcc>(this IObservable<T> source, TAcc seed, Func<TAcc, T, TAcc> accumulator)
        {
            return Rx.Aggregate(source, seed, accumulator);
        }

        public static IObservable<T[]> ToArray<T>(this IObservable<T> source)
        {
            return Rx.ToArray(source);
        }

        public static IObservable<IList<T>> ToList<T>(this IObservable<T> source)
        {
            return Rx.ToList(source);
        }

        public static IObservable<T> Share<T>(this IObservable<T> source)
        {
            return Rx.RefCount(Rx.Publish(source));
        }

        // ---- side effects and errors ----

        public static IObservable<T> Do<T>(this IObservable<T> source, Action<T> onNext)
        {
            return Rx.Do(source, onNext);
        }

        public static IObservable<T> Do<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError)
        {
            return Rx.Do(source, onNext, onError);
        }

        public static IObservable<T> Do<T>(this IObservable<T> source, Action<T> onNext, Action onCompleted)
        {
            return Rx.Do(source, onNext, onCompleted);
        }

        public static IObservable<T> Do<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError, Action onCompleted)
        {
            return Rx.Do(source, onNext, onError, onCompleted);
        }

        public static IObservable<T> Do<T>(this IObservable<T> source, IObserver<T> observer)
        {
            return Rx.Do(source, observer);
        }

        public static IObservable<T> DoOnError<T>(this IObservable<T> source, Action<Exception> onError)
        {
            return Rx.Do(source, _ => { }, onError);
        }

        public static IObservable<T> DoOnCompleted<T>(this IObservable<T> source, Action onCompleted)
        {
            return Rx.Do(source, _ => { }, onCompleted);
        }

        public static IObservable<T> DoOnTerminate<T>(this IObservable<T> source, Action onTerminate)
        {
            return Rx.Do(source, _ => { }, _ => onTerminate(), onTerminate);
        }

        public static IObservable<T> DoOnSubscribe<T>(this IObservable<T> source, Action onSubscribe)
        {
            return Rx.Defer(() => { onSubscribe(); return source; });
        }

        public static IObservable<T> DoOnCancel<T>(this IObservable<T> source, Action onCancel)
        {
            return Rx.Create<T>(observer =>
            {
                bool terminated = false;
                var subscription = source.Subscribe(new AnonymousObserver<T>(
                    observer.OnNext,
                    e => { terminated = true; observer.OnError(e); },
                    () => { terminated = true; observer.OnCompleted(); }));
                return Disposable.Create(() =>
                {
                    if (!terminated) onCancel();
                    subscription.Dispose();
                });
            });
        }

        public static IObservable<T> Finally<T>(this IObservable<T> source, Action finallyAction)
        {
            return Rx.Finally(source, finallyAction);
        }

        public static IObservable<T> Catch<T, TException>(this IObservable<T> source, Func<TException, IObservable<T>> errorHandler) where TException : Exception
        {
            return Rx.Catch(source, errorHandler);
        }

        public static IObservable<T> Catch<T>(this IObservable<T> source, IObservable<T> second)
        {
            return Rx.Catch(source, second);
        }

        /// <summary>Ends quietly (completes) on an error.</summary>
        public static IObservable<T> CatchIgnore<T>(this IObservable<T> source)
        {
            return Rx.Catch<T, Exception>(source, _ => Empty<T>());
        }

        public static IObservable<T> CatchIgnore<T, TException>(this IObservable<T> source, Action<TException> errorAction) where TException : Exception
        {
            return Rx.Catch<T, TException>(source, e => { errorAction(e); return Empty<T>(); });
        }
    }
}
