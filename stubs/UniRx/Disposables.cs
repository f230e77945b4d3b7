// Stand-in for UniRx (UniRx): Disposable (Empty, Create) and CompositeDisposable.
using System;
using System.Collections.Generic;

namespace UniRx
{
    public static class Disposable
    {
        public static readonly IDisposable Empty = new EmptyDisposable();

        public static IDisposable Create(Action disposeAction)
        {
            return new AnonymousDisposable(disposeAction);
        }

        class EmptyDisposable : IDisposable
        {
            public void Dispose()
            {
            }
        }

        class AnonymousDisposable : IDisposable
        {
            Action dispose;

            public AnonymousDisposable(Action dispose)
            {
                this.dispose = dispose;
            }

            public void Dispose()
            {
                // Runs the action once, however often it is disposed.
                var action = System.Threading.Interlocked.Exchange(ref dispose, null);
                action?.Invoke();
            }
        }
    }

    /// <summary>
    /// Holds disposables and disposes them together; anything added after Dispose is disposed at once.
    /// </summary>
    public sealed class CompositeDisposable : IDisposable
    {
        readonly object gate = new object();
        readonly List<IDisposable> disposables = new List<IDisposable>();
        bool isDisposed;

        /// <summary>
        /// Unlike UniRx, whose Add throws ArgumentNullException for a null item, this stub has no
        /// null check: a null is stored in the list, or, once disposed, fails on item.Dispose().
        /// </summary>
        public void Add(IDisposable item)
        {
            bool disposeNow;
            lock (gate)
            {
                disposeNow = isDisposed;
                if (!disposeNow)
                {
                    disposables.Add(item);
                }
            }
            if (disposeNow)
            {
                item.Dispose();
            }
        }

        public void Dispose()
        {
            IDisposable[] items;
            lock (gate)
            {
                if (isDisposed)
                {
                    return;
                }
                isDisposed = true;
                items = disposables.ToArray();
                disposables.Clear();
            }
            foreach (var item in items)
            {
                item.Dispose();
            }
        }
    }
}
