// Stand-in for UniRx's Subscribe overloads (ObservableExtensions) and AddTo for a CompositeDisposable.
using System;
using System.Collections.Generic;

namespace UniRx
{
    public static class ObservableExtensions
    {
        static readonly Action<Exception> Throw = e => System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e).Throw();
        static readonly Action Nop = () => { };

        public static IDisposable Subscribe<T>(this IObservable<T> source)
        {
            // The observer made here has no stop flag, so onNext still runs after OnError or
            // OnCompleted. UniRx's Subscribe ignores calls once it has stopped.
            return source.Subscribe(new AnonymousObserver<T>(_ => { }, Throw, Nop));
        }

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext)
        {
            return source.Subscribe(new AnonymousObserver<T>(onNext, Throw, Nop));
        }

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError)
        {
            return source.Subscribe(new AnonymousObserver<T>(onNext, onError, Nop));
        }

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action onCompleted)
        {
            return source.Subscribe(new AnonymousObserver<T>(onNext, Throw, onCompleted));
        }

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError, Action onCompleted)
        {
            return source.Subscribe(new AnonymousObserver<T>(onNext, onError, onCompleted));
        }
    }

    public static partial class DisposableExtensions
    {
        /// <summary>Adds the disposable to the group and returns it.</summary>
        public static T AddTo<T>(this T disposable, ICollection<IDisposable> container) where T : IDisposable
        {
            if (disposable == null) throw new ArgumentNullException("disposable");
            if (container == null) throw new ArgumentNullException("container");
            container.Add(disposable);
            return disposable;
        }
    }
}
