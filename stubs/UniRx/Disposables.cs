// Stand-in for UniRx's disposables: Disposable, CompositeDisposable, SerialDisposable, SingleAssignmentDisposable.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UniRx
{
    public interface ICancelable : IDisposable
    {
        bool IsDisposed { get; }
    }

    public static class Disposable
    {
        public static readonly IDisposable Empty = new EmptyDisposable();

        public static IDisposable Create(Action disposeAction)
        {
            return new AnonymousDisposable(disposeAction);
        }

        class EmptyDisposable : IDisposable
        {
            public void Dispose() { }
        }

        class AnonymousDisposable : ICancelable
        {
            Action _dispose;
            public bool IsDisposed { get { return _dispose == null; } }

            public AnonymousDisposable(Action dispose) { _dispose = dispose; }

            public void Dispose()
            {
                var action = System.Threading.Interlocked.Exchange(ref _dispose, null);
                if (action != null) action();
            }
        }
    }

    /// <summary>A group of disposables disposed together; what is added after Dispose is disposed at once.</summary>
    public sealed class CompositeDisposable : ICollection<IDisposable>, ICancelable
    {
        readonly object _gate = new object();
        readonly List<IDisposable> _disposables;
        bool _disposed;

        public CompositeDisposable() { _disposables = new List<IDisposable>(); }
        public CompositeDisposable(int capacity) { _disposables = new List<IDisposable>(capacity); }
        public CompositeDisposable(params IDisposable[] disposables) { _disposables = new List<IDisposable>(disposables); }
        public CompositeDisposable(IEnumerable<IDisposable> disposables) { _disposables = new List<IDisposable>(disposables); }

        public int Count { get { lock (_gate) return _disposables.Count; } }
        public bool IsReadOnly { get { return false; } }
        public bool IsDisposed { get { return _disposed; } }

        public void Add(IDisposable item)
        {
            if (item == null) throw new ArgumentNullException("item");
            bool disposeNow;
            lock (_gate)
            {
                disposeNow = _disposed;
                if (!_disposed) _disposables.Add(item);
            }
            if (disposeNow) item.Dispose();
        }

        /// <summary>Removes the item and disposes it; false when it was not in the group.</summary>
        public bool Remove(IDisposable item)
        {
            if (item == null) throw new ArgumentNullException("item");
            bool removed;
            lock (_gate) removed = !_disposed && _disposables.Remove(item);
            if (removed) item.Dispose();
            return removed;
        }

        public void Dispose()
        {
            IDisposable[] current = null;
            lock (_gate)
            {
                if (!_disposed)
                {
                    _disposed = true;
                    current = _disposables.ToArray();
                    _disposables.Clear();
                }
            }
            if (current != null) foreach (var d in current) d.Dispose();
        }

        /// <summary>Disposes every item and keeps the group usable.</summary>
        public void Clear()
        {
            IDisposable[] current;
            lock (_gate)
            {
                current = _disposables.ToArray();
                _disposables.Clear();
            }
            foreach (var d in current) d.Dispose();
        }

        /// <summary>
        /// Contains(null) returns false here, since Add never stores null; UniRx's
        /// CompositeDisposable throws ArgumentNullException for it instead.
        /// </summary>
        public bool Contains(IDisposable item) { lock (_gate) return _disposables.Contains(item); }
        public void CopyTo(IDisposable[] array, int arrayIndex) { lock (_gate) _disposables.CopyTo(array, arrayIndex); }

        public IEnumerator<IDisposable> GetEnumerator()
        {
            List<IDisposable> copy;
            lock (_gate) copy = new List<IDisposable>(_disposables);
            return copy.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>Holds one disposable at a time; setting a new one disposes the old one.</summary>
    public sealed class SerialDisposable : ICancelable
    {
        readonly object _gate = new object();
        IDisposable _current;
        bool _disposed;

        public bool IsDisposed { get { lock (_gate) return _disposed; } }

        public IDisposable Disposable
        {
            get { return _current; }
            set
            {
                IDisposable old = null;
                bool disposeValue;
                lock (_gate)
                {
                    disposeValue = _disposed;
                    if (!_disposed)
                    {
                        old = _current;
                        _current = value;
                    }
                }
                if (old != null) old.Dispose();
                if (disposeValue && value != null) value.Dispose();
            }
        }

        public void Dispose()
        {
            IDisposable old = null;
            lock (_gate)
            {
                if (!_disposed)
                {
                    _disposed = true;
                    old = _current;
                    _current = null;
                }
            }
            if (old != null) old.Dispose();
        }
    }

    /// <summary>Holds one disposable set once; set after Dispose, it is disposed at once.</summary>
    public sealed class SingleAssignmentDisposable : ICancelable
    {
        readonly SerialDisposable _inner = new SerialDisposable();
        bool _assigned;

        public bool IsDisposed { get { return _inner.IsDisposed; } }

        public IDisposable Disposable
        {
            get { return _inner.Disposable; }
            set
            {
                if (_assigned) throw new InvalidOperationException("Disposable is already set");
                _assigned = true;
                _inner.Disposable = value;
            }
        }

        public void Dispose() { _inner.Dispose(); }
    }
}
