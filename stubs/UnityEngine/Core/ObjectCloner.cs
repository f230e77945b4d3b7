// Stand-in for the Unity engine (UnityEngine): what Object.Instantiate does. A GameObject tree is copied
// with its components; each component's serialized fields are copied and references to objects inside
// the copied tree point to their copies. Other objects (assets) are copied field by field.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public partial class Object
    {
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Instantiate((Object)original, position, rotation, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Instantiate((Object)original, position, rotation, parent);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Instantiate(original, position, rotation, null);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
        {
            return ObjectCloner.Clone(original, parent, false, true, position, rotation);
        }

        // Copies an asset-like object (not a GameObject or component) field by field, with a new identity.
        internal Object CloneAsset()
        {
            // MemberwiseClone copies every field, serialized or not, and leaves lists and other
            // referenced objects shared with the original, whereas Unity copies an asset such as a
            // ScriptableObject through serialization, so the copy gets its own lists.
            Object copy = (Object)MemberwiseClone();
            copy.instanceId = nextInstanceId++;
            copy.isDestroyed = false;
            return copy;
        }
    }

    internal static class ObjectCloner
    {
        private const int MaxDepth = 8;

        private sealed class RefComparer : IEqualityComparer<object>
        {
            public new bool Equals(object a, object b)
            {
                return ReferenceEquals(a, b);
            }

            public int GetHashCode(object o)
            {
                return RuntimeHelpers.GetHashCode(o);
            }
        }

        private static readonly Assembly stubsAssembly = typeof(Object).Assembly;

        internal static Object Clone(Object original, Transform parent, bool instantiateInWorldSpace)
        {
            return Clone(original, parent, instantiateInWorldSpace, false, Vector3.zero, Quaternion.identity);
        }

        internal static Object Clone(Object original, Transform parent, bool instantiateInWorldSpace, bool setPose, Vector3 position, Quaternion rotation)
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject sourceGo = original as GameObject;
            Component sourceComponent = original as Component;
            if (sourceGo == null && sourceComponent == null)
            {
                Object asset = original.CloneAsset();
                asset.name = original.name + "(Clone)";
                return asset;
            }
            if (sourceGo == null)
            {
                sourceGo = sourceComponent.gameObject;
            }

            Dictionary<object, object> map = new Dictionary<object, object>(new RefComparer());
            List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
            GameObject root = CopyTree(sourceGo, null, map, pairs);
            foreach (KeyValuePair<Component, Component> pair in pairs)
            {
                CopyFields(pair.Key, pair.Value, map);
            }

            root.name = sourceGo.name + "(Clone)";
            if (parent != null)
            {
                root.transform.SetParent(parent, instantiateInWorldSpace);
            }
            if (setPose)
            {
                root.transform.position = position;
                root.transform.rotation = rotation;
            }
            root.SetActive(sourceGo.activeSelf);
            return (Object)map[original];
        }

        private static GameObject CopyTree(GameObject source, Transform cloneParent, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            bool rect = source.transform is RectTransform;
            GameObject copy = rect ? new GameObject(source.name, typeof(RectTransform)) : new GameObject(source.name);
            // The root stays inactive until the whole tree is made, so no callback sees half a copy.
            copy.SetActiveSilently(cloneParent == null ? false : source.activeSelf);
            copy.tag = source.tag;
            copy.layer = source.layer;
            copy.isStatic = source.isStatic;
            copy.hideFlags = source.hideFlags;
            map[source] = copy;
            if (cloneParent != null)
            {
                copy.transform.SetParent(cloneParent, false);
            }
            copy.transform.CopySpatialFrom(source.transform);
            map[source.transform] = copy.transform;

            foreach (Component c in source.ComponentList.ToArray())
            {
                if (c is Transform || c.isDestroyed)
                {
                    continue;
                }
                Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.AddComponentSilently(cc);
                map[c] = cc;
                pairs.Add(new KeyValuePair<Component, Component>(c, cc));
            }
            foreach (Transform child in source.transform.ChildrenCopy())
            {
                CopyTree(child.gameObject, copy.transform, map, pairs);
            }
            return copy;
        }

        private static void CopyFields(Component source, Component target, Dictionary<object, object> map)
        {
            if (source is Behaviour sb)
            {
                ((Behaviour)target).enabled = sb.enabled;
            }
            for (Type t = source.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                bool stubType = t.Assembly == stubsAssembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || (!stubType && !IsSerialized(f)))
                    {
                        continue;
                    }
                    f.SetValue(target, CopyValue(f.GetValue(source), map, 0));
                }
            }
        }

        private static bool IsSerialized(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsNotSerialized)
            {
                return false;
            }
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true))
            {
                return false;
            }
            Type ft = f.FieldType;
            if (typeof(Delegate).IsAssignableFrom(ft) || typeof(IDictionary).IsAssignableFrom(ft) || ft == typeof(object))
            {
                return false;
            }
            return true;
        }

        private static bool IsUnityEvent(Type type)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                if (t.Namespace == "UnityEngine.Events")
                {
                    return true;
                }
            }
            return false;
        }

        private static object CopyValue(object value, Dictionary<object, object> map, int depth)
        {
            // A null field stays null in the copy, whereas Unity's serializer cannot store null
            // for a string, List, array or [Serializable] class field, so Unity's copy gets an
            // empty string, an empty collection or a new instance there.
            if (value == null)
            {
                return null;
            }
            Type vt = value.GetType();
            if (vt.IsValueType || value is string || value is Delegate)
            {
                return value;
            }
            if (value is Object)
            {
                object mapped;
                return map.TryGetValue(value, out mapped) ? mapped : value;
            }
            // Past eight levels of nesting, the nested object is shared with the original rather
            // than copied; Unity never shares a nested serialized object between an original and
            // its copy.
            if (depth >= MaxDepth)
            {
                return value;
            }
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(vt.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
                }
                return copy;
            }
            if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(vt);
                foreach (object item in (IList)value)
                {
                    list.Add(CopyValue(item, map, depth + 1));
                }
                return list;
            }
            if (IsUnityEvent(vt))
            {
                // Listeners added from code are not copied by Unity: the copy gets an empty event.
                return vt.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(vt) : value;
            }
            // Any [Serializable] class with a parameterless constructor is deep-copied, private
            // fields included, and framework collections such as HashSet<T> pass through here too;
            // Unity serializes only public or [SerializeField] fields of such classes, and never a
            // HashSet<T>.
            if (vt.IsSerializable && vt.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                object copy = Activator.CreateInstance(vt, true);
                for (Type t = vt; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        f.SetValue(copy, CopyValue(f.GetValue(value), map, depth + 1));
                    }
                }
                return copy;
            }
            // Here the copy shares the original's object for a field whose class is not
            // [Serializable]; Unity does not serialize such a field, so its copy keeps what the
            // field's own initializer gives.
            return value;
        }
    }
}
