// Stand-in for Online Maps (Infinity Code), in the namespace its caller imports (OnlineMapsExamples):
// markers and the managers that keep them (OnlineMapsMarker, OnlineMapsRange, OnlineMapsMarkerManager,
// OnlineMapsInteractiveElementManager<,>).
using System.Collections.Generic;
using UnityEngine;

namespace OnlineMapsExamples
{
    /// <summary>The zoom levels at which a marker is shown.</summary>
    public class OnlineMapsRange
    {
        public float min = 1f;
        public float max = 20f;
    }

    public class OnlineMapsMarker
    {
        public Texture2D texture;
        /// <summary>Longitude (x) and latitude (y).</summary>
        public Vector2 position;
        public OnlineMapsRange range = new OnlineMapsRange();
    }

    /// <summary>Keeps the items of one kind for the map.</summary>
    public abstract class OnlineMapsInteractiveElementManager<T, U> : MonoBehaviour
        where T : OnlineMapsInteractiveElementManager<T, U>
    {
        static T current;

        public List<U> items = new List<U>();

        /// <summary>The manager of the scene; a new GameObject holding one when the scene has none.</summary>
        public static T instance
        {
            get
            {
                if (current == null)
                {
                    current = FindObjectOfType<T>();
                }
                if (current == null)
                {
                    current = new GameObject(typeof(T).Name).AddComponent<T>();
                }
                return current;
            }
        }

        public static U AddItem(U item)
        {
            instance.items.Add(item);
            return item;
        }

        public static void RemoveAllItems()
        {
            instance.items.Clear();
        }
    }

    public class OnlineMapsMarkerManager : OnlineMapsInteractiveElementManager<OnlineMapsMarkerManager, OnlineMapsMarker>
    {
    }
}
