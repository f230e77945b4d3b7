// Stand-in for the Unity engine (UnityEngine): MonoBehaviour, a script component driven by the player
// loop (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy), with coroutines and Invoke.
using System;
using System.Collections;

namespace UnityEngine
{
    public partial class MonoBehaviour : Behaviour
    {
        internal bool awakeCalled;
        internal bool startCalled;
        internal bool enabledInLoop;

        public bool useGUILayout { get; set; } = true;

        internal override void OnActivated()
        {
            if (!awakeCalled)
            {
                awakeCalled = true;
                PlayerLoop.Register(this);
                PlayerLoop.CallMessage(this, "Awake");
            }
            if (enabled && !enabledInLoop && !isDestroyed && gameObject.activeInHierarchy)
            {
                enabledInLoop = true;
                PlayerLoop.CallMessage(this, "OnEnable");
            }
        }

        internal override void OnDeactivated()
        {
            if (enabledInLoop)
            {
                enabledInLoop = false;
                PlayerLoop.CallMessage(this, "OnDisable");
            }
            // Deactivating the GameObject stops its coroutines, as in Unity.
            PlayerLoop.StopCoroutines(this, null);
        }

        internal override void OnEnabledChanged(bool value)
        {
            if (isDestroyed || !awakeCalled || gameObject == null || !gameObject.activeInHierarchy)
            {
                return;
            }
            if (value && !enabledInLoop)
            {
                enabledInLoop = true;
                PlayerLoop.CallMessage(this, "OnEnable");
            }
            else if (!value && enabledInLoop)
            {
                enabledInLoop = false;
                PlayerLoop.CallMessage(this, "OnDisable");
            }
        }

        internal override void OnDestroyed()
        {
            PlayerLoop.StopCoroutines(this, null);
            PlayerLoop.CancelInvokes(this, null);
            if (awakeCalled)
            {
                PlayerLoop.CallMessage(this, "OnDestroy");
            }
            PlayerLoop.Unregister(this);
        }

        // Coroutines

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return StartCoroutineNamed(routine, null);
        }

        public Coroutine StartCoroutine(string methodName)
        {
            return StartCoroutine(methodName, null);
        }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            IEnumerator routine = PlayerLoop.CallMessageReturning(this, methodName, value) as IEnumerator;
            if (routine == null)
            {
                return null;
            }
            return StartCoroutineNamed(routine, methodName);
        }

        private Coroutine StartCoroutineNamed(IEnumerator routine, string methodName)
        {
            if (gameObject == null || !gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine(this, routine, methodName);
            PlayerLoop.StartCoroutine(c);
            return c;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
            {
                routine.Stop();
            }
        }

        public void StopCoroutine(IEnumerator routine)
        {
            PlayerLoop.StopCoroutine(this, routine);
        }

        public void StopCoroutine(string methodName)
        {
            PlayerLoop.StopCoroutines(this, methodName);
        }

        public void StopAllCoroutines()
        {
            PlayerLoop.StopCoroutines(this, null);
        }

        // Invoke

        public void Invoke(string methodName, float time)
        {
            PlayerLoop.AddInvoke(this, methodName, time, -1f);
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            // A repeat rate of zero or less runs once here; Unity throws for a repeat rate that
            // small.
            PlayerLoop.AddInvoke(this, methodName, time, repeatRate);
        }

        public void CancelInvoke()
        {
            PlayerLoop.CancelInvokes(this, null);
        }

        public void CancelInvoke(string methodName)
        {
            PlayerLoop.CancelInvokes(this, methodName);
        }

        public bool IsInvoking()
        {
            return PlayerLoop.IsInvoking(this, null);
        }

        public bool IsInvoking(string methodName)
        {
            return PlayerLoop.IsInvoking(this, methodName);
        }

        public static void print(object message)
        {
            Debug.Log(message);
        }
    }
}
