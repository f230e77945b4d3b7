// Stand-in for the Unity engine (UnityEngine): Coroutine and the yield instructions
// (WaitForSeconds, WaitForEndOfFrame, WaitUntil, WaitWhile, AsyncOperation, CustomYieldInstruction).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>
    /// Step has no case for this type, so yielding it falls through to the plain next-frame wait in
    /// this stub, whereas Unity resumes the coroutine after the next fixed physics step.
    /// </summary>
    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly float until;

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
            until = Time.realtimeSinceStartup + time;
        }

        public float waitTime { get; set; }

        public override bool keepWaiting
        {
            get { return Time.realtimeSinceStartup < until; }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return !predicate(); }
        }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;

        public WaitWhile(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return predicate(); }
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        private bool done;

        public bool isDone
        {
            get { return done; }
        }

        /// <summary>
        /// Public setter in this stub, so code can change the progress; in Unity the property is
        /// read-only and only the engine advances it.
        /// </summary>
        public float progress { get; set; }

        public bool allowSceneActivation { get; set; } = true;

        public int priority { get; set; }

        public event Action<AsyncOperation> completed
        {
            add
            {
                if (done)
                {
                    value(this);
                }
                else
                {
                    completedHandlers += value;
                }
            }
            remove
            {
                completedHandlers -= value;
            }
        }

        private Action<AsyncOperation> completedHandlers;

        // For the stand-ins (not a Unity API): marks the operation finished and raises completed.
        public void SetDone()
        {
            if (done)
            {
                return;
            }
            done = true;
            progress = 1f;
            Action<AsyncOperation> handlers = completedHandlers;
            completedHandlers = null;
            if (handlers != null)
            {
                handlers(this);
            }
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        private enum WaitKind
        {
            None,
            NextFrame,
            Seconds,
            EndOfFrame,
            Coroutine,
            Async
        }

        internal readonly MonoBehaviour Owner;
        internal readonly IEnumerator Routine;
        internal readonly string MethodName;
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private WaitKind wait;
        private int resumeFrame;
        private float resumeTime;
        private Coroutine waitCoroutine;
        private AsyncOperation waitAsync;
        internal bool Finished;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            Owner = owner;
            Routine = routine;
            MethodName = methodName;
            stack.Push(routine);
        }

        internal void Stop()
        {
            Finished = true;
            stack.Clear();
        }

        internal bool WaitsForEndOfFrame
        {
            get { return wait == WaitKind.EndOfFrame; }
        }

        // True when the coroutine may go on in the normal (after Update) phase of this frame.
        internal bool ReadyToResume()
        {
            switch (wait)
            {
                case WaitKind.NextFrame:
                    return Time.frameCount >= resumeFrame;
                case WaitKind.Seconds:
                    return Time.time >= resumeTime;
                case WaitKind.Coroutine:
                    return waitCoroutine.Finished;
                case WaitKind.Async:
                    return waitAsync.isDone;
                case WaitKind.EndOfFrame:
                    return false;
                default:
                    return true;
            }
        }

        // Runs the coroutine until its next yield that has to wait.
        internal void Step()
        {
            wait = WaitKind.None;
            while (!Finished)
            {
                if (Owner == null)
                {
                    Stop();
                    return;
                }
                IEnumerator top = stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, Owner);
                    Stop();
                    return;
                }
                if (Finished)
                {
                    return;
                }
                if (!moved)
                {
                    stack.Pop();
                    if (stack.Count == 0)
                    {
                        Finished = true;
                        return;
                    }
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                if (current is WaitForSeconds seconds)
                {
                    wait = WaitKind.Seconds;
                    resumeTime = Time.time + seconds.Seconds;
                }
                else if (current is WaitForEndOfFrame)
                {
                    wait = WaitKind.EndOfFrame;
                }
                else if (current is Coroutine other)
                {
                    if (other.Finished)
                    {
                        continue;
                    }
                    wait = WaitKind.Coroutine;
                    waitCoroutine = other;
                }
                else if (current is AsyncOperation op)
                {
                    if (op.isDone)
                    {
                        continue;
                    }
                    wait = WaitKind.Async;
                    waitAsync = op;
                }
                else
                {
                    wait = WaitKind.NextFrame;
                    resumeFrame = Time.frameCount + 1;
                }
                return;
            }
        }
    }
}
