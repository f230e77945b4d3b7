// Stand-in for the Unity engine (UnityEngine): GameObject, a named, tagged object holding components
// in a Transform hierarchy, with its active state and the Awake/OnEnable/OnDisable calls it causes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed partial class GameObject : Object
    {
        private static readonly List<GameObject> allObjects = new List<GameObject>();

        internal readonly List<Component> ComponentList = new List<Component>();
        private Transform transformComponent;
        private bool selfActive = true;
        internal bool dontDestroyOnLoad;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, new Type[0])
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            tag = "Untagged";
            bool wantsRect = Array.IndexOf(components, typeof(RectTransform)) >= 0;
            transformComponent = wantsRect ? new RectTransform() : new Transform();
            transformComponent.AttachTo(this);
            ComponentList.Add(transformComponent);
            allObjects.Add(this);
            foreach (Type t in components)
            {
                if (t != typeof(Transform) && t != typeof(RectTransform))
                {
                    AddComponent(t);
                }
            }
        }

        internal static List<GameObject> AllObjects()
        {
            return new List<GameObject>(allObjects);
        }

        internal static List<GameObject> RootObjects()
        {
            List<GameObject> roots = new List<GameObject>();
            foreach (GameObject go in allObjects)
            {
                if (go.transformComponent.parent == null)
                {
                    roots.Add(go);
                }
            }
            return roots;
        }

        internal static void MoveRootToIndex(GameObject go, int index)
        {
            List<GameObject> roots = RootObjects();
            roots.Remove(go);
            index = Math.Max(0, Math.Min(index, roots.Count));
            allObjects.Remove(go);
            if (index >= roots.Count)
            {
                allObjects.Add(go);
            }
            else
            {
                allObjects.Insert(allObjects.IndexOf(roots[index]), go);
            }
        }

        public Transform transform
        {
            get { return transformComponent; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        /// <summary>
        /// Any string is accepted and compared here; Unity reports an error when a tag is set,
        /// compared or searched for that is not defined in the project's tag list.
        /// </summary>
        public string tag { get; set; }

        /// <summary>
        /// No range check in this stub; Unity only accepts layers 0 to 31 and reports an error
        /// otherwise.
        /// </summary>
        public int layer { get; set; }

        public bool isStatic { get; set; }

        public bool CompareTag(string value)
        {
            return tag == value;
        }

        public bool activeSelf
        {
            get { return selfActive; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (isDestroyed || !selfActive)
                {
                    return false;
                }
                Transform p = transformComponent.parent;
                return p == null || p.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (selfActive == value)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            selfActive = value;
            bool isActive = activeInHierarchy;
            if (wasActive != isActive)
            {
                HierarchyActiveChanged(isActive);
            }
        }

        internal void SetActiveSilently(bool value)
        {
            selfActive = value;
        }

        // Called on this object and its children when their activeInHierarchy changes.
        internal void HierarchyActiveChanged(bool nowActive)
        {
            if (nowActive)
            {
                foreach (Component c in ComponentList.ToArray())
                {
                    if (c.gameObject == this && activeInHierarchy)
                    {
                        c.OnActivated();
                    }
                }
                foreach (Transform child in transformComponent.ChildrenCopy())
                {
                    if (child.gameObject.selfActive && activeInHierarchy)
                    {
                        child.gameObject.HierarchyActiveChanged(true);
                    }
                }
            }
            else
            {
                foreach (Component c in ComponentList.ToArray())
                {
                    c.OnDeactivated();
                }
                foreach (Transform child in transformComponent.ChildrenCopy())
                {
                    if (child.gameObject.selfActive)
                    {
                        child.gameObject.HierarchyActiveChanged(false);
                    }
                }
            }
        }

        // Components

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(RectTransform) || componentType == typeof(Transform))
            {
                if (componentType == typeof(RectTransform) && !(transformComponent is RectTransform))
                {
                    ReplaceTransform(new RectTransform());
                    return transformComponent;
                }
                return null;
            }
            foreach (object attr in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                RequireComponent req = (RequireComponent)attr;
                foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (t != null && GetComponent(t) == null)
                    {
                        AddComponent(t);
                    }
                }
            }
            if (componentType.IsDefined(typeof(DisallowMultipleComponent), true))
            {
                Component existing = GetComponent(componentType);
                if (existing != null)
                {
                    return null;
                }
            }
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.AttachTo(this);
            ComponentList.Add(c);
            if (activeInHierarchy)
            {
                c.OnActivated();
            }
            return c;
        }

        // Internal: adds an already made component without any callback (used by Instantiate).
        internal void AddComponentSilently(Component c)
        {
            c.AttachTo(this);
            ComponentList.Add(c);
        }

        internal void ReplaceTransform(Transform replacement)
        {
            Transform old = transformComponent;
            replacement.AttachTo(this);
            replacement.TakeOverFrom(old);
            int index = ComponentList.IndexOf(old);
            ComponentList[index] = replacement;
            transformComponent = replacement;
            old.isDestroyed = true;
        }

        internal void RemoveComponent(Component c)
        {
            ComponentList.Remove(c);
        }

        public T GetComponent<T>()
        {
            foreach (Component c in ComponentList)
            {
                if (c is T t && !c.isDestroyed)
                {
                    return t;
                }
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in ComponentList)
            {
                if (type.IsInstanceOfType(c) && !c.isDestroyed)
                {
                    return c;
                }
            }
            return null;
        }

        public Component GetComponent(string type)
        {
            foreach (Component c in ComponentList)
            {
                if (c.GetType().Name == type && !c.isDestroyed)
                {
                    return c;
                }
            }
            return null;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public bool TryGetComponent(Type type, out Component component)
        {
            component = GetComponent(type);
            return component != null;
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            GetComponents(list);
            return list.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (Component c in ComponentList)
            {
                if (c is T t && !c.isDestroyed)
                {
                    results.Add(t);
                }
            }
        }

        public Component[] GetComponents(Type type)
        {
            List<Component> list = new List<Component>();
            foreach (Component c in ComponentList)
            {
                if (type.IsInstanceOfType(c) && !c.isDestroyed)
                {
                    list.Add(c);
                }
            }
            return list.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }

        public Component GetComponentInChildren(Type type)
        {
            return GetComponentInChildren(type, false);
        }

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            Component[] all = GetComponentsInChildren(type, includeInactive);
            return all.Length > 0 ? all[0] : null;
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            GetComponentsInChildren(includeInactive, list);
            return list.ToArray();
        }

        public void GetComponentsInChildren<T>(List<T> results)
        {
            GetComponentsInChildren(false, results);
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            CollectInChildren(this, includeInactive, results);
        }

        private static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> results)
        {
            if (!includeInactive && !go.activeInHierarchy)
            {
                return;
            }
            foreach (Component c in go.ComponentList)
            {
                if (c is T t && !c.isDestroyed)
                {
                    results.Add(t);
                }
            }
            foreach (Transform child in go.transformComponent.ChildrenCopy())
            {
                CollectInChildren(child.gameObject, includeInactive, results);
            }
        }

        public Component[] GetComponentsInChildren(Type type)
        {
            return GetComponentsInChildren(type, false);
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            List<Component> all = new List<Component>();
            CollectInChildren(this, includeInactive, all);
            return all.FindAll(c => type.IsInstanceOfType(c)).ToArray();
        }

        public T GetComponentInParent<T>()
        {
            return GetComponentInParent<T>(false);
        }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            T[] all = GetComponentsInParent<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }

        public Component GetComponentInParent(Type type)
        {
            return GetComponentInParent(type, false);
        }

        public Component GetComponentInParent(Type type, bool includeInactive)
        {
            Component[] all = GetComponentsInParent(type, includeInactive);
            return all.Length > 0 ? all[0] : null;
        }

        public T[] GetComponentsInParent<T>()
        {
            return GetComponentsInParent<T>(false);
        }

        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            GetComponentsInParent(includeInactive, list);
            return list.ToArray();
        }

        public void GetComponentsInParent<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            for (Transform t = transformComponent; t != null; t = t.parent)
            {
                GameObject go = t.gameObject;
                if (!includeInactive && !go.activeInHierarchy)
                {
                    continue;
                }
                foreach (Component c in go.ComponentList)
                {
                    if (c is T item && !c.isDestroyed)
                    {
                        results.Add(item);
                    }
                }
            }
        }

        public Component[] GetComponentsInParent(Type type)
        {
            return GetComponentsInParent(type, false);
        }

        public Component[] GetComponentsInParent(Type type, bool includeInactive)
        {
            List<Component> all = new List<Component>();
            GetComponentsInParent(includeInactive, all);
            return all.FindAll(c => type.IsInstanceOfType(c)).ToArray();
        }

        // Messages

        public void SendMessage(string methodName)
        {
            SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, object value)
        {
            SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (Component c in ComponentList.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.isDestroyed)
                {
                    received |= PlayerLoop.CallMessage(mb, methodName, value, true);
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        /// <summary>
        /// options is only handed on to children and every object sends with DontRequireReceiver,
        /// so a missing receiver is never reported in this stub; Unity logs an error under
        /// RequireReceiver when nothing receives the message.
        /// </summary>
        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            SendMessage(methodName, parameter, SendMessageOptions.DontRequireReceiver);
            foreach (Transform child in transformComponent.ChildrenCopy())
            {
                if (child.gameObject.activeInHierarchy)
                {
                    child.gameObject.BroadcastMessage(methodName, parameter, options);
                }
            }
        }

        // Finding

        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                string path = name.TrimStart('/');
                int slash = path.IndexOf('/');
                string first = slash < 0 ? path : path.Substring(0, slash);
                foreach (GameObject root in RootObjects())
                {
                    if (root.name != first || !root.activeInHierarchy)
                    {
                        continue;
                    }
                    if (slash < 0)
                    {
                        return root;
                    }
                    Transform t = root.transform.Find(path.Substring(slash + 1));
                    if (t != null && t.gameObject.activeInHierarchy)
                    {
                        return t.gameObject;
                    }
                }
                return null;
            }
            foreach (GameObject go in allObjects)
            {
                if (go.name == name && go.activeInHierarchy)
                {
                    return go;
                }
            }
            return null;
        }

        public static GameObject FindWithTag(string tag)
        {
            return FindGameObjectWithTag(tag);
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            GameObject[] all = FindGameObjectsWithTag(tag);
            return all.Length > 0 ? all[0] : null;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            List<GameObject> list = new List<GameObject>();
            foreach (GameObject go in allObjects)
            {
                if (go.tag == tag && go.activeInHierarchy)
                {
                    list.Add(go);
                }
            }
            return list.ToArray();
        }

        // Destruction

        internal override void DestroyNow()
        {
            if (isDestroyed)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            foreach (Transform child in transformComponent.ChildrenCopy())
            {
                child.gameObject.DestroyNow();
            }
            foreach (Component c in ComponentList.ToArray())
            {
                if (wasActive)
                {
                    c.OnDeactivated();
                }
            }
            // Every OnDestroy runs while the object's other components are still there, as in Unity.
            foreach (Component c in ComponentList.ToArray())
            {
                c.OnDestroyed();
            }
            foreach (Component c in ComponentList.ToArray())
            {
                c.isDestroyed = true;
            }
            transformComponent.DetachFromParent();
            allObjects.Remove(this);
            isDestroyed = true;
        }

        // Destroys every object that is not marked DontDestroyOnLoad (scene load).
        internal static void DestroySceneObjects()
        {
            foreach (GameObject root in RootObjects())
            {
                if (!root.dontDestroyOnLoad)
                {
                    root.DestroyNow();
                }
            }
        }
    }
}
