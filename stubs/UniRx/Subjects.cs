// Stand-in for UniRx (UniRx): BehaviorSubject<T>, which holds its last value and delivers each value to its subscribers.
using System;
using System.Collections.Generic;

namespace UniRx
{
    /// <summary>
    /// Subscribers of a subject and its end (completed or an error): shared by BehaviorSubject and
    /// ReactiveProperty.
    /// </summary>
    internal sealed class ObserverList<T>
    {
        readonly object gate = new object();
        IObserver<T>[] observers = new IObserver<T>[0];
        bool isStopped;
        Exception error;

        public bool HasObservers
        {
            get { return observers.Length > 0; }
        }

        public bool IsStopped
        {
            get { return isStopped; }
        }

        /// <summary>Adds the observer, or tells it the end when the stream has ended.</summary>
        public IDisposable Add(IObserver<T> observer)
        {
            Exception ended = null;
            bool stopped;
            lock (gate)
            {
                stopped = isStopped;
                ended = error;
                if (!stopped)
                {
                    var next = new IObserver<T>[observers.Length + 1];
                    Array.Copy(observers, next, observers.Length);
                    next[observers.Length] = observer;
                    observers = next;
                }
            }
            if (stopped)
            {
                if (ended != null)
                {
                    observer.OnError(ended);
                }
                else
                {
                    observer.OnCompleted();
                }
                return Disposable.Empty;
            }
            return Disposable.Create(() => Remove(observer));
        }

        void Remove(IObserver<T> observer)
        {
            lock (gate)
            {
                var index = Array.IndexOf(observers, observer);
                if (index < 0)
                {
                    return;
                }
                var next = new List<IObserver<T>>(observers);
                next.RemoveAt(index);
                observers = next.ToArray();
            }
        }

        public void OnNext(T value)
        {
            if (isStopped)
            {
                return;
            }
            foreach (var observer in observers)
            {
                observer.OnNext(value);
            }
        }

        public void OnError(Exception e)
        {
            IObserver<T>[] current;
            lock (gate)
            {
                if (isStopped)
                {
                    return;
                }
                isStopped = true;
                error = e;
                current = observers;
                observers = new IObserver<T>[0];
            }
            foreach (var observer in current)
            {
                observer.OnError(e);
            }
        }

        public void OnCompleted()
        {
            IObserver<T>[] current;
            lock (gate)
            {
                if (isStopped)
                {
                    return;
                }
                isStopped = true;
                current = observers;
                observers = new IObserver<T>[0];
            }
            foreach (var observer in current)
            {
                observer.OnCompleted();
            }
        }

        public void Clear()
        {
            lock (gate)
            {
                observers = new IObserver<T>[0];
            }
        }
    }

    /// <summary>
    /// A subject that holds its last value and gives it to each new subscriber first.
    /// </summary>
    public sealed class BehaviorSubject<T> : IObserver<T>, IObservable<T>, IDisposable
    {
        readonly object gate = new object();
        readonly ObserverList<T> observers = new ObserverList<T>();
        T lastValue;

        public BehaviorSubject(T defaultValue)
        {
            lastValue = defaultValue;
        }

        public T Value
        {
            // UniRx's Value throws the stored error after OnError, and ObjectDisposedException
            // after Dispose; this stub returns the last value in both cases.
            get { return lastValue; }
        }

        public bool HasObservers
        {
            get { return observers.HasObservers; }
        }

        public void OnNext(T value)
        {
            if (observers.IsStopped)
            {
                return;
            }
            lock (gate)
            {
                lastValue = value;
            }
            observers.OnNext(value);
        }

        public void OnError(Exception error)
        {
            observers.OnError(error);
        }

        public void OnCompleted()
        {
            observers.OnCompleted();
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            if (observers.IsStopped)
            {
                return observers.Add(observer);
            }
            // Added before it hears the current value, so a value sent from inside that call reaches it too.
            T current;
            lock (gate)
            {
                current = lastValue;
            }
            var subscription = observers.Add(observer);
            observer.OnNext(current);
            return subscription;
        }

        public void Dispose()
        {
            // UniRx marks the subject disposed, so later OnNext, Subscribe and Value throw
            // ObjectDisposedException; this stub only drops the current subscribers, and later
            // calls work as before, with new subscribers added and fed as usual.
            observers.Clear();
        }
    }
}
