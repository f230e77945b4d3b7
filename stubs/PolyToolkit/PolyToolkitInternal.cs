// Stand-in for Poly Toolkit's internal helpers (PolyToolkitInternal): assertions, the singleton
// game object of a service, and debug logging.
using System;
using UnityEngine;

namespace PolyToolkitInternal
{
    public static class PolyUtils
    {
        public static void AssertNotNull(object obj, string message)
        {
            if (obj == null)
            {
                throw new Exception("Assertion failed: " + message);
            }
        }

        public static void AssertTrue(bool condition, string message)
        {
            if (!condition)
            {
                throw new Exception("Assertion failed: " + message);
            }
        }
    }

    public static class PolyInternalUtils
    {
        // A root object that lives across scene loads.
        public static GameObject CreateSingletonGameObject(string name)
        {
            GameObject gameObject = new GameObject(name);
            UnityEngine.Object.DontDestroyOnLoad(gameObject);
            return gameObject;
        }
    }

    public static class PtDebug
    {
        public static void LogFormat(string format, params object[] args)
        {
            Debug.Log(string.Format(format, args));
        }
    }
}
