// Stand-in for UniRx (UniRx): ReactiveProperty<T>, a value whose changes are a stream.
using System;
using System.Collections.Generic;

namespace UniRx
{
    /// <summary>
    /// Gives its current value to each new subscriber, then every change; setting an equal value
    /// tells nobody.
    /// </summary>
    public class ReactiveProperty<T> : IObservable<T>, IDisposable
    {
        readonly ObserverList<T> observers = new ObserverList<T>();
        T value;

        public ReactiveProperty()
        {
        }

        public ReactiveProperty(T initialValue)
        {
            value = initialValue;
        }

        public T Value
        {
            get { return value; }
            set
            {
                if (EqualityComparer<T>.Default.Equals(this.value, value))
                {
                    return;
                }
                this.value = value;
                observers.OnNext(value);
            }
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            if (observers.IsStopped)
            {
                return observers.Add(observer);
            }
            // Added before it hears the current value, so a value set from inside that call reaches it too.
            var current = value;
            var subscription = observers.Add(observer);
            observer.OnNext(current);
            return subscription;
        }

        public void Dispose()
        {
            observers.OnCompleted();
        }
    }
}
