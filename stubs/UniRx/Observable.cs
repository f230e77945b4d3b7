// Stand-in for UniRx (UniRx): Observable (Create, Defer, Concat, EveryUpdate, EveryEndOfFrame) and the
// operators the project chains (Select, Where, Do, DoOnCancel, DoOnTerminate, SelectMany,
// DistinctUntilChanged, DelayFrame).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UniRx
{
    public static partial class Observable
    {
        /// <summary>
        /// A stream that runs subscribe for each subscriber. After OnCompleted or OnError the
        /// subscriber hears nothing more and what subscribe returned is disposed.
        /// </summary>
        public static IObservable<T> Create<T>(Func<IObserver<T>, IDisposable> subscribe)
        {
            return new CreateObservable<T>(subscribe);
        }

        /// <summary>Calls the factory at each subscription and subscribes to what it gives.</summary>
        public static IObservable<T> Defer<T>(Func<IObservable<T>> observableFactory)
        {
            return Create<T>(observer =>
            {
                IObservable<T> source;
                try
                {
                    source = observableFactory();
                }
                catch (Exception e)
                {
                    observer.OnError(e);
                    return Disposable.Empty;
                }
                return source.Subscribe(observer);
            });
        }

        /// <summary>Subscribes to each source when the one before it has completed.</summary>
        public static IObservable<T> Concat<T>(params IObservable<T>[] sources)
        {
            return Create<T>(observer =>
            {
                var index = 0;
                var isDisposed = false;
                var isRunning = false;
                var hasPending = false;
                IDisposable current = Disposable.Empty;
                Action moveNext = null;
                moveNext = () =>
                {
                    // A source that completes inside Subscribe only marks the next step, so the
                    // loop below keeps the subscription of the newest source.
                    if (isRunning)
                    {
                        hasPending = true;
                        return;
                    }
                    isRunning = true;
                    do
                    {
                        hasPending = false;
                        if (isDisposed)
                        {
                            break;
                        }
                        if (index == sources.Length)
                        {
                            observer.OnCompleted();
                            break;
                        }
                        var source = sources[index++];
                        current = source.Subscribe(new AnonymousObserver<T>(observer.OnNext, observer.OnError, moveNext));
                    }
                    while (hasPending);
                    isRunning = false;
                };
                moveNext();
                return Disposable.Create(() =>
                {
                    isDisposed = true;
                    current.Dispose();
                });
            });
        }

        /// <summary>Counts frames: one value after each Update of the frame pump.</summary>
        public static IObservable<long> EveryUpdate()
        {
            return EveryFrame(false);
        }

        /// <summary>Counts frames: one value at the end of each frame.</summary>
        public static IObservable<long> EveryEndOfFrame()
        {
            return EveryFrame(true);
        }

        static IObservable<long> EveryFrame(bool atEndOfFrame)
        {
            return Create<long>(observer =>
            {
                var cancel = new Cancellation();
                MainThreadDispatcher.StartCoroutine(EveryFrameCore(observer, cancel, atEndOfFrame));
                return Disposable.Create(() => cancel.IsCancelled = true);
            });
        }

        static IEnumerator EveryFrameCore(IObserver<long> observer, Cancellation cancel, bool atEndOfFrame)
        {
            long count = 0;
            while (true)
            {
                if (atEndOfFrame)
                {
                    yield return new WaitForEndOfFrame();
                }
                else
                {
                    yield return null;
                }
                if (cancel.IsCancelled)
                {
                    yield break;
                }
                observer.OnNext(count++);
            }
        }

        public static IObservable<R> Select<T, R>(this IObservable<T> source, Func<T, R> selector)
        {
            return Create<R>(observer => source.Subscribe(new AnonymousObserver<T>(x =>
            {
                R result;
                try
                {
                    result = selector(x);
                }
                catch (Exception e)
                {
                    observer.OnError(e);
                    return;
                }
                observer.OnNext(result);
            }, observer.OnError, observer.OnCompleted)));
        }

        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate)
        {
            return Create<T>(observer => source.Subscribe(new AnonymousObserver<T>(x =>
            {
                bool pass;
                try
                {
                    pass = predicate(x);
                }
                catch (Exception e)
                {
                    observer.OnError(e);
                    return;
                }
                if (pass)
                {
                    observer.OnNext(x);
                }
            }, observer.OnError, observer.OnCompleted)));
        }

        /// <summary>Runs the action on each value before passing it on.</summary>
        public static IObservable<T> Do<T>(this IObservable<T> source, Action<T> onNext)
        {
            return Create<T>(observer => source.Subscribe(new AnonymousObserver<T>(x =>
            {
                try
                {
                    onNext(x);
                }
                catch (Exception e)
                {
                    observer.OnError(e);
                    return;
                }
                observer.OnNext(x);
            }, observer.OnError, observer.OnCompleted)));
        }

        /// <summary>Runs the action when the subscription is disposed before the stream has ended.</summary>
        public static IObservable<T> DoOnCancel<T>(this IObservable<T> source, Action onCancel)
        {
            return Create<T>(observer =>
            {
                var hasEnded = false;
                var subscription = source.Subscribe(new AnonymousObserver<T>(observer.OnNext, e =>
                {
                    hasEnded = true;
                    observer.OnError(e);
                }, () =>
                {
                    hasEnded = true;
                    observer.OnCompleted();
                }));
                return Disposable.Create(() =>
                {
                    if (!hasEnded)
                    {
                        onCancel();
                    }
                    subscription.Dispose();
                });
            });
        }

        /// <summary>Runs the action when the stream completes or fails, before passing that on.</summary>
        public static IObservable<T> DoOnTerminate<T>(this IObservable<T> source, Action onTerminate)
        {
            return Create<T>(observer => source.Subscribe(new AnonymousObserver<T>(observer.OnNext, e =>
            {
                onTerminate();
                observer.OnError(e);
            }, () =>
            {
                onTerminate();
                observer.OnCompleted();
            })));
        }

        /// <summary>
        /// Subscribes to the stream each value gives and merges their values; completes when the
        /// source and every inner stream have completed.
        /// </summary>
        public static IObservable<R> SelectMany<T, R>(this IObservable<T> source, Func<T, IObservable<R>> selector)
        {
            return Create<R>(observer =>
            {
                var gate = new object();
                var group = new CompositeDisposable();
                var active = 1;
                Action completeOne = () =>
                {
                    bool isLast;
                    lock (gate)
                    {
                        isLast = --active == 0;
                    }
                    if (isLast)
                    {
                        observer.OnCompleted();
                    }
                };
                group.Add(source.Subscribe(new AnonymousObserver<T>(x =>
                {
                    IObservable<R> inner;
                    try
                    {
                        inner = selector(x);
                    }
                    catch (Exception e)
                    {
                        observer.OnError(e);
                        return;
                    }
                    lock (gate)
                    {
                        active++;
                    }
                    group.Add(inner.Subscribe(new AnonymousObserver<R>(observer.OnNext, observer.OnError, completeOne)));
                }, observer.OnError, completeOne)));
                return group;
            });
        }

        /// <summary>Passes a value on only when it differs from the one before.</summary>
        public static IObservable<T> DistinctUntilChanged<T>(this IObservable<T> source)
        {
            return Create<T>(observer =>
            {
                var hasValue = false;
                var last = default(T);
                var comparer = EqualityComparer<T>.Default;
                return source.Subscribe(new AnonymousObserver<T>(x =>
                {
                    if (hasValue && comparer.Equals(last, x))
                    {
                        return;
                    }
                    hasValue = true;
                    last = x;
                    observer.OnNext(x);
                }, observer.OnError, observer.OnCompleted));
            });
        }

        /// <summary>Passes each value and the completion on after the given number of frames.</summary>
        public static IObservable<T> DelayFrame<T>(this IObservable<T> source, int frameCount)
        {
            // UniRx's DelayFrame throws ArgumentOutOfRangeException for a negative frameCount, but
            // this stub has no such check: a negative count, like zero, makes the loop in
            // DelayFrameCore run no times, so each value and the completion pass on in the first
            // step of their coroutine.
            return Create<T>(observer =>
            {
                var cancel = new Cancellation();
                var subscription = source.Subscribe(new AnonymousObserver<T>(
                    x => MainThreadDispatcher.StartCoroutine(DelayFrameCore(frameCount, cancel, () => observer.OnNext(x))),
                    observer.OnError,
                    () => MainThreadDispatcher.StartCoroutine(DelayFrameCore(frameCount, cancel, observer.OnCompleted))));
                return Disposable.Create(() =>
                {
                    cancel.IsCancelled = true;
                    subscription.Dispose();
                });
            });
        }

        static IEnumerator DelayFrameCore(int frameCount, Cancellation cancel, Action action)
        {
            for (var i = 0; i < frameCount; i++)
            {
                yield return null;
            }
            if (!cancel.IsCancelled)
            {
                action();
            }
        }

        sealed class Cancellation
        {
            public volatile bool IsCancelled;
        }

        sealed class CreateObservable<T> : IObservable<T>
        {
            readonly Func<IObserver<T>, IDisposable> subscribe;

            public CreateObservable(Func<IObserver<T>, IDisposable> subscribe)
            {
                this.subscribe = subscribe;
            }

            public IDisposable Subscribe(IObserver<T> observer)
            {
                var sink = new AutoDetachObserver<T>(observer);
                sink.SetResource(subscribe(sink) ?? Disposable.Empty);
                return sink;
            }
        }

        /// <summary>
        /// Passes values on until the stream ends or is disposed; at the end it disposes the
        /// subscription's resource.
        /// </summary>
        sealed class AutoDetachObserver<T> : IObserver<T>, IDisposable
        {
            readonly object gate = new object();
            readonly IObserver<T> observer;
            IDisposable resource;
            bool isStopped;
            bool isDisposed;

            public AutoDetachObserver(IObserver<T> observer)
            {
                this.observer = observer;
            }

            public void SetResource(IDisposable value)
            {
                bool disposeNow;
                lock (gate)
                {
                    disposeNow = isDisposed;
                    if (!disposeNow)
                    {
                        resource = value;
                    }
                }
                if (disposeNow)
                {
                    value.Dispose();
                }
            }

            public void OnNext(T value)
            {
                if (!isStopped)
                {
                    observer.OnNext(value);
                }
            }

            public void OnError(Exception error)
            {
                if (isStopped)
                {
                    return;
                }
                isStopped = true;
                try
                {
                    observer.OnError(error);
                }
                finally
                {
                    Dispose();
                }
            }

            public void OnCompleted()
            {
                if (isStopped)
                {
                    return;
                }
                isStopped = true;
                try
                {
                    observer.OnCompleted();
                }
                finally
                {
                    Dispose();
                }
            }

            public void Dispose()
            {
                IDisposable current;
                lock (gate)
                {
                    if (isDisposed)
                    {
                        return;
                    }
                    isDisposed = true;
                    isStopped = true;
                    current = resource;
                    resource = null;
                }
                current?.Dispose();
            }
        }
    }

    internal sealed class AnonymousObserver<T> : IObserver<T>
    {
        readonly Action<T> onNext;
        readonly Action<Exception> onError;
        readonly Action onCompleted;
        bool isStopped;

        public AnonymousObserver(Action<T> onNext, Action<Exception> onError, Action onCompleted)
        {
            this.onNext = onNext;
            this.onError = onError;
            this.onCompleted = onCompleted;
        }

        public void OnNext(T value)
        {
            if (!isStopped)
            {
                onNext(value);
            }
        }

        public void OnError(Exception error)
        {
            if (isStopped)
            {
                return;
            }
            isStopped = true;
            onError(error);
        }

        public void OnCompleted()
        {
            if (isStopped)
            {
                return;
            }
            isStopped = true;
            onCompleted();
        }
    }
}
