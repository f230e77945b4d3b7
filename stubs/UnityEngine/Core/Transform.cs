// Stand-in for the Unity engine (UnityEngine): Transform, the hierarchy part (parent, children,
// sibling order, Find). The spatial part is in TransformSpace.cs.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Transform : Component, IEnumerable
    {
        private Transform parentTransform;
        private readonly List<Transform> children = new List<Transform>();

        internal List<Transform> ChildrenCopy()
        {
            return new List<Transform>(children);
        }

        public bool hasChanged { get; set; }

        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value, true); }
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.parentTransform != null)
                {
                    t = t.parentTransform;
                }
                return t;
            }
        }

        public int childCount
        {
            get { return children.Count; }
        }

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= children.Count)
            {
                throw new UnityException("Transform child out of bounds");
            }
            return children[index];
        }

        /// <summary>
        /// This stub walks a copy of the child list, so children added, removed or reordered during
        /// the loop don't change what it visits. Unity's enumerator reads the live list through
        /// GetChild by index.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return ChildrenCopy().GetEnumerator();
        }

        public void SetParent(Transform p)
        {
            SetParent(p, true);
        }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, parentTransform))
            {
                return;
            }
            for (Transform t = p; t != null; t = t.parentTransform)
            {
                if (ReferenceEquals(t, this))
                {
                    return;
                }
            }
            bool wasActive = gameObject.activeInHierarchy;
            SpatialBeforeReparent(worldPositionStays);
            if (parentTransform != null)
            {
                parentTransform.children.Remove(this);
            }
            parentTransform = p;
            if (p != null)
            {
                p.children.Add(this);
            }
            else
            {
                GameObject.MoveRootToIndex(gameObject, int.MaxValue);
            }
            SpatialAfterReparent(worldPositionStays);
            hasChanged = true;
            bool isActive = gameObject.activeInHierarchy;
            if (wasActive != isActive)
            {
                gameObject.HierarchyActiveChanged(isActive);
            }
        }

        internal void DetachFromParent()
        {
            if (parentTransform != null)
            {
                parentTransform.children.Remove(this);
                parentTransform = null;
            }
        }

        // Used when a GameObject's Transform is replaced by a RectTransform.
        internal void TakeOverFrom(Transform old)
        {
            parentTransform = old.parentTransform;
            if (parentTransform != null)
            {
                int i = parentTransform.children.IndexOf(old);
                parentTransform.children[i] = this;
            }
            foreach (Transform child in old.children)
            {
                children.Add(child);
                child.parentTransform = this;
            }
            old.children.Clear();
            CopySpatialFrom(old);
        }

        public bool IsChildOf(Transform p)
        {
            for (Transform t = this; t != null; t = t.parentTransform)
            {
                if (ReferenceEquals(t, p))
                {
                    return true;
                }
            }
            return false;
        }

        public Transform Find(string n)
        {
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in current.children)
                {
                    if (child.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null)
                {
                    return null;
                }
                current = next;
            }
            return current;
        }

        public Transform FindChild(string n)
        {
            return Find(n);
        }

        public void DetachChildren()
        {
            foreach (Transform child in ChildrenCopy())
            {
                child.SetParent(null, true);
            }
        }

        // Sibling order

        public int GetSiblingIndex()
        {
            if (parentTransform != null)
            {
                return parentTransform.children.IndexOf(this);
            }
            return GameObject.RootObjects().IndexOf(gameObject);
        }

        public void SetSiblingIndex(int index)
        {
            if (parentTransform != null)
            {
                List<Transform> list = parentTransform.children;
                list.Remove(this);
                if (index < 0)
                {
                    index = 0;
                }
                if (index > list.Count)
                {
                    index = list.Count;
                }
                list.Insert(index, this);
            }
            else
            {
                GameObject.MoveRootToIndex(gameObject, index);
            }
        }

        public void SetAsFirstSibling()
        {
            SetSiblingIndex(0);
        }

        public void SetAsLastSibling()
        {
            SetSiblingIndex(int.MaxValue);
        }
    }
}
