// Stand-in for the UToolbox utility library (UToolbox): MonoSingleton<T>, a component reached through a
// static Instance.
using UnityEngine;

namespace UToolbox
{
    public class MonoSingleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        static T instance;

        /// <summary>The T of the scene; a new GameObject holding one when the scene has none.</summary>
        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<T>();
                }
                if (instance == null)
                {
                    instance = new GameObject(typeof(T).Name).AddComponent<T>();
                }
                return instance;
            }
        }
    }
}
