// Stand-in for the Unity engine (UnityEngine): the player loop that drives MonoBehaviours, and
// FramePump, the host's handle on it (not a Unity API).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    // The host's frame pump (not a Unity API): runs frames of the player loop.
    public static class FramePump
    {
        // Runs one frame: posted work, Start, Update, Invoke, coroutines, LateUpdate, end of frame, Destroy.
        public static void RunFrame()
        {
            PlayerLoop.RunFrame();
        }

        // Runs frames (at Application.targetFrameRate, 60 when unset) until Application.Quit or maxFrames.
        public static void Run(int maxFrames = int.MaxValue)
        {
            for (int i = 0; i < maxFrames && !PlayerLoop.QuitRequested; i++)
            {
                long started = Stopwatch.GetTimestamp();
                PlayerLoop.RunFrame();
                if (PlayerLoop.QuitRequested)
                {
                    break;
                }
                // A targetFrameRate of 0 or below gives 60 frames a second here, whereas Unity
                // treats -1, its default, as the platform's default rate.
                int fps = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
                double left = 1000.0 / fps - Stopwatch.GetElapsedTime(started).TotalMilliseconds;
                if (left > 0)
                {
                    PlayerLoop.PostedSignal.WaitOne((int)Math.Ceiling(left));
                }
            }
            PlayerLoop.QuitRequested = false;
        }

        // Queues work (from any thread) to run on the frame pump's thread at the start of the next frame.
        public static void Post(Action action)
        {
            PlayerLoop.Posted.Enqueue(action);
            PlayerLoop.PostedSignal.Set();
        }

        // True on the thread that runs the frames (or before any frame ran).
        public static bool IsPumpThread
        {
            get { return PlayerLoop.PumpThreadId == 0 || PlayerLoop.PumpThreadId == Environment.CurrentManagedThreadId; }
        }

        // True once Application.Quit has ended the pump (until Run starts again).
        public static bool QuitRequested
        {
            get { return PlayerLoop.QuitRequested; }
        }
    }

    internal static class PlayerLoop
    {
        private sealed class InvokeItem
        {
            public MonoBehaviour Owner;
            public string MethodName;
            public float Time;
            public float Repeat;
            public bool Cancelled;
        }

        private sealed class PendingDestroy
        {
            public Object Target;
            public float Time;
        }

        internal static readonly ConcurrentQueue<Action> Posted = new ConcurrentQueue<Action>();
        internal static readonly AutoResetEvent PostedSignal = new AutoResetEvent(false);
        internal static volatile bool QuitRequested;

        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<InvokeItem> invokes = new List<InvokeItem>();
        private static readonly List<PendingDestroy> destroys = new List<PendingDestroy>();
        private static readonly Dictionary<(Type, string, int), MethodInfo> methodCache = new Dictionary<(Type, string, int), MethodInfo>();

        internal static void Register(MonoBehaviour mb)
        {
            behaviours.Add(mb);
        }

        internal static void Unregister(MonoBehaviour mb)
        {
            behaviours.Remove(mb);
        }

        // Messages

        internal static MethodInfo FindMethod(Type type, string methodName, int argCount)
        {
            (Type, string, int) key = (type, methodName, argCount);
            MethodInfo found;
            if (methodCache.TryGetValue(key, out found))
            {
                return found;
            }
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == methodName && m.GetParameters().Length == argCount && !m.ContainsGenericParameters)
                    {
                        found = m;
                        break;
                    }
                }
                if (found != null)
                {
                    break;
                }
            }
            methodCache[key] = found;
            return found;
        }

        // Calls a message (a method with no argument, or one argument when value is given);
        // returns whether the method exists. An exception goes to Debug.LogException.
        internal static bool CallMessage(MonoBehaviour mb, string methodName)
        {
            return CallMessage(mb, methodName, null, false);
        }

        internal static bool CallMessage(MonoBehaviour mb, string methodName, object value, bool allowArgument)
        {
            MethodInfo m = FindMethod(mb.GetType(), methodName, 0);
            object[] args = null;
            if (allowArgument && (value != null || m == null))
            {
                MethodInfo withArg = FindMethod(mb.GetType(), methodName, 1);
                if (withArg != null)
                {
                    m = withArg;
                    args = new[] { value };
                }
            }
            if (m == null)
            {
                return false;
            }
            object result = Call(mb, m, args);
            // Any message that returns an IEnumerator is started as a coroutine here, Update and
            // LateUpdate included; Unity runs only some messages, such as Start, as coroutines and
            // reports an error for Update.
            if (result is IEnumerator routine && mb.gameObject != null && mb.gameObject.activeInHierarchy)
            {
                mb.StartCoroutine(routine);
            }
            return true;
        }

        internal static object CallMessageReturning(MonoBehaviour mb, string methodName, object value)
        {
            MethodInfo m = FindMethod(mb.GetType(), methodName, value == null ? 0 : 1);
            if (m == null && value == null)
            {
                m = FindMethod(mb.GetType(), methodName, 1);
            }
            if (m == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            return Call(mb, m, m.GetParameters().Length == 0 ? null : new[] { value });
        }

        private static object Call(MonoBehaviour mb, MethodInfo m, object[] args)
        {
            try
            {
                return m.Invoke(mb, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, mb);
            }
            catch (Exception e)
            {
                Debug.LogException(e, mb);
            }
            return null;
        }

        private static bool IsRunning(MonoBehaviour mb)
        {
            return !mb.isDestroyed && mb.enabledInLoop && mb.gameObject != null && mb.gameObject.activeInHierarchy;
        }

        // Coroutines

        internal static void StartCoroutine(Coroutine c)
        {
            c.Step();
            if (!c.Finished)
            {
                coroutines.Add(c);
            }
        }

        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (ReferenceEquals(c.Owner, owner) && ReferenceEquals(c.Routine, routine))
                {
                    c.Stop();
                }
            }
        }

        internal static void StopCoroutines(MonoBehaviour owner, string methodName)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (ReferenceEquals(c.Owner, owner) && (methodName == null || c.MethodName == methodName))
                {
                    c.Stop();
                }
            }
        }

        // Invoke

        internal static void AddInvoke(MonoBehaviour owner, string methodName, float time, float repeat)
        {
            invokes.Add(new InvokeItem { Owner = owner, MethodName = methodName, Time = UnityEngine.Time.time + time, Repeat = repeat });
        }

        internal static void CancelInvokes(MonoBehaviour owner, string methodName)
        {
            foreach (InvokeItem item in invokes)
            {
                if (ReferenceEquals(item.Owner, owner) && (methodName == null || item.MethodName == methodName))
                {
                    item.Cancelled = true;
                }
            }
            invokes.RemoveAll(i => i.Cancelled);
        }

        internal static bool IsInvoking(MonoBehaviour owner, string methodName)
        {
            return invokes.Exists(i => !i.Cancelled && ReferenceEquals(i.Owner, owner) && (methodName == null || i.MethodName == methodName));
        }

        // Sends a message to every awake MonoBehaviour of an active object (OnApplicationQuit, ...).
        internal static void Broadcast(string methodName, object value, bool withArgument)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (!mb.isDestroyed && mb.gameObject != null && mb.gameObject.activeInHierarchy)
                {
                    CallMessage(mb, methodName, value, withArgument);
                }
            }
        }

        // Destroy

        internal static void QueueDestroy(Object target, float delay)
        {
            destroys.Add(new PendingDestroy { Target = target, Time = UnityEngine.Time.time + delay });
        }

        // The frame

        internal static int PumpThreadId;

        internal static void RunFrame()
        {
            PumpThreadId = Environment.CurrentManagedThreadId;
            if (!(SynchronizationContext.Current is PumpSynchronizationContext))
            {
                SynchronizationContext.SetSynchronizationContext(new PumpSynchronizationContext());
            }
            Time.BeginFrame();

            // Only the work queued before this frame: work posted by work runs next frame.
            Action work;
            int queued = Posted.Count;
            for (int i = 0; i < queued && Posted.TryDequeue(out work); i++)
            {
                try
                {
                    work();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }

            Input.BeginFrame();

            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (!mb.startCalled && IsRunning(mb))
                {
                    mb.startCalled = true;
                    CallMessage(mb, "Start");
                }
            }

            while (Time.NextFixedStep())
            {
                foreach (MonoBehaviour mb in behaviours.ToArray())
                {
                    if (mb.startCalled && IsRunning(mb))
                    {
                        CallMessage(mb, "FixedUpdate");
                    }
                }
            }

            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.startCalled && IsRunning(mb))
                {
                    CallMessage(mb, "Update");
                }
            }

            RunInvokes();
            RunCoroutines(false);

            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.startCalled && IsRunning(mb))
                {
                    CallMessage(mb, "LateUpdate");
                }
            }

            RunCoroutines(true);
            RunDestroys();
            Input.EndFrame();
        }

        private static void RunInvokes()
        {
            float now = UnityEngine.Time.time;
            foreach (InvokeItem item in invokes.ToArray())
            {
                if (item.Cancelled || item.Time > now)
                {
                    continue;
                }
                if (item.Owner == null)
                {
                    item.Cancelled = true;
                    continue;
                }
                if (item.Repeat > 0f)
                {
                    item.Time += item.Repeat;
                    if (item.Time < now)
                    {
                        item.Time = now + item.Repeat;
                    }
                }
                else
                {
                    item.Cancelled = true;
                }
                if (!item.Owner.gameObject.activeInHierarchy && item.Repeat > 0f)
                {
                    continue;
                }
                if (!CallMessage(item.Owner, item.MethodName))
                {
                    Debug.LogError("Trying to Invoke method: " + item.Owner.GetType().Name + "." + item.MethodName + " couldn't be called.");
                }
            }
            invokes.RemoveAll(i => i.Cancelled);
        }

        private static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.Finished)
                {
                    continue;
                }
                if (c.Owner == null)
                {
                    c.Stop();
                    continue;
                }
                bool ready = endOfFrame ? c.WaitsForEndOfFrame : c.ReadyToResume();
                if (ready)
                {
                    c.Step();
                }
            }
            coroutines.RemoveAll(c => c.Finished);
        }

        private static void RunDestroys()
        {
            float now = UnityEngine.Time.time;
            foreach (PendingDestroy d in destroys.ToArray())
            {
                if (d.Time <= now)
                {
                    destroys.Remove(d);
                    if (!d.Target.isDestroyed)
                    {
                        d.Target.DestroyNow();
                    }
                }
            }
        }
    }
}
