// Stand-in for UnityMainThreadDispatcher (PimDeWitte): queues work from any thread and runs it in
// order on the frame pump's thread, in Update.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UnityMainThreadDispatcher : MonoBehaviour
{
    static readonly Queue<Action> executionQueue = new Queue<Action>();
    static readonly object instanceGate = new object();
    static UnityMainThreadDispatcher instance;

    /// <summary>
    /// The dispatcher of the scene; made on first use when the scene has none (the host should make
    /// it on the frame pump's thread before other threads ask for it).
    /// </summary>
    public static UnityMainThreadDispatcher Instance()
    {
        lock (instanceGate)
        {
            if (instance == null)
            {
                instance = FindObjectOfType<UnityMainThreadDispatcher>();
            }
            if (instance == null)
            {
                var gameObject = new GameObject("UnityMainThreadDispatcher");
                instance = gameObject.AddComponent<UnityMainThreadDispatcher>();
                DontDestroyOnLoad(gameObject);
            }
            return instance;
        }
    }

    void Awake()
    {
        lock (instanceGate)
        {
            if (instance == null)
            {
                instance = this;
                DontDestroyOnLoad(gameObject);
            }
        }
    }

    /// <summary>Runs the queued work in the order it came, the actions queued so far each Update.</summary>
    public void Update()
    {
        while (true)
        {
            Action action;
            lock (executionQueue)
            {
                if (executionQueue.Count == 0)
                {
                    return;
                }
                action = executionQueue.Dequeue();
            }
            // A failing action is logged and the next one still runs, as each ran on its own.
            try
            {
                action.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    /// <summary>Starts the coroutine on the frame pump's thread.</summary>
    public void Enqueue(IEnumerator action)
    {
        lock (executionQueue)
        {
            executionQueue.Enqueue(() => StartCoroutine(action));
        }
    }

    public void Enqueue(Action action)
    {
        lock (executionQueue)
        {
            executionQueue.Enqueue(action);
        }
    }

    void OnDestroy()
    {
        lock (instanceGate)
        {
            if (instance == this)
            {
                instance = null;
            }
        }
    }
}
