// Stand-in for UniRx (UniRx): MainThreadDispatcher, the component that runs UniRx's coroutines on the
// frame pump.
using System.Collections;
using UnityEngine;

namespace UniRx
{
    public class MainThreadDispatcher : MonoBehaviour
    {
        static readonly object gate = new object();
        static MainThreadDispatcher instance;

        /// <summary>Made on first use, kept across scenes, as UniRx does when none is in the scene.</summary>
        static MainThreadDispatcher Instance
        {
            get
            {
                lock (gate)
                {
                    if (instance == null)
                    {
                        var gameObject = new GameObject("MainThreadDispatcher");
                        instance = gameObject.AddComponent<MainThreadDispatcher>();
                        DontDestroyOnLoad(gameObject);
                    }
                    return instance;
                }
            }
        }

        public new static Coroutine StartCoroutine(IEnumerator routine)
        {
            return ((MonoBehaviour)Instance).StartCoroutine(routine);
        }
    }
}
