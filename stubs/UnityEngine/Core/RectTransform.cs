// Stand-in for the Unity engine (UnityEngine): RectTransform, a Transform with anchors, pivot and size,
// kept as plain values (no layout pass).
using System;

namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1
        }

        public enum Edge
        {
            Left = 0,
            Right = 1,
            Top = 2,
            Bottom = 3
        }

        public delegate void ReapplyDrivenProperties(RectTransform driven);

        public static event ReapplyDrivenProperties reapplyDrivenProperties;

        private Vector2 anchorMinValue = new Vector2(0.5f, 0.5f);
        private Vector2 anchorMaxValue = new Vector2(0.5f, 0.5f);
        private Vector2 pivotValue = new Vector2(0.5f, 0.5f);
        private Vector2 sizeDeltaValue = new Vector2(100f, 100f);
        private Vector2 anchoredPos;
        private bool syncing;

        private Vector2 ParentSize()
        {
            RectTransform p = parent as RectTransform;
            return p == null ? Vector2.zero : p.rect.size;
        }

        // The point the anchors give in the parent's local space.
        private Vector2 AnchorReference()
        {
            RectTransform p = parent as RectTransform;
            if (p == null)
            {
                return Vector2.zero;
            }
            Rect pr = p.rect;
            return new Vector2(
                pr.x + pr.width * (anchorMinValue.x + (anchorMaxValue.x - anchorMinValue.x) * pivotValue.x),
                pr.y + pr.height * (anchorMinValue.y + (anchorMaxValue.y - anchorMinValue.y) * pivotValue.y));
        }

        private void PositionFromAnchored()
        {
            syncing = true;
            Vector2 r = AnchorReference();
            Vector3 lp = localPosition;
            localPosition = new Vector3(r.x + anchoredPos.x, r.y + anchoredPos.y, lp.z);
            syncing = false;
        }

        protected override void Changed()
        {
            base.Changed();
            if (!syncing)
            {
                Vector2 r = AnchorReference();
                Vector3 lp = localPosition;
                anchoredPos = new Vector2(lp.x - r.x, lp.y - r.y);
            }
        }

        internal override void LocalValuesKept()
        {
            PositionFromAnchored();
        }

        internal override void CopySpatialFrom(Transform other)
        {
            base.CopySpatialFrom(other);
            RectTransform rt = other as RectTransform;
            if (rt != null)
            {
                anchorMinValue = rt.anchorMinValue;
                anchorMaxValue = rt.anchorMaxValue;
                pivotValue = rt.pivotValue;
                sizeDeltaValue = rt.sizeDeltaValue;
                anchoredPos = rt.anchoredPos;
            }
            else
            {
                Changed();
            }
        }

        // After this rect changed size or place: the children keep their anchored values, so their
        // local positions follow the new rect.
        private void RefreshChildren()
        {
            for (int i = 0; i < childCount; i++)
            {
                RectTransform child = GetChild(i) as RectTransform;
                if (child != null)
                {
                    child.PositionFromAnchored();
                    child.RefreshChildren();
                }
            }
        }

        public Vector2 anchorMin
        {
            get { return anchorMinValue; }
            set { anchorMinValue = value; PositionFromAnchored(); RefreshChildren(); }
        }

        public Vector2 anchorMax
        {
            get { return anchorMaxValue; }
            set { anchorMaxValue = value; PositionFromAnchored(); RefreshChildren(); }
        }

        public Vector2 pivot
        {
            get { return pivotValue; }
            set { pivotValue = value; PositionFromAnchored(); RefreshChildren(); }
        }

        public Vector2 sizeDelta
        {
            get { return sizeDeltaValue; }
            set { sizeDeltaValue = value; hasChanged = true; PositionFromAnchored(); RefreshChildren(); }
        }

        public Vector2 anchoredPosition
        {
            get { return anchoredPos; }
            set { anchoredPos = value; PositionFromAnchored(); }
        }

        public Vector3 anchoredPosition3D
        {
            get { return new Vector3(anchoredPos.x, anchoredPos.y, localPosition.z); }
            set
            {
                anchoredPos = new Vector2(value.x, value.y);
                syncing = true;
                Vector3 lp = localPosition;
                localPosition = new Vector3(lp.x, lp.y, value.z);
                syncing = false;
                PositionFromAnchored();
            }
        }

        public Vector2 offsetMin
        {
            get { return anchoredPos - Vector2.Scale(sizeDeltaValue, pivotValue); }
            set
            {
                Vector2 offset = value - offsetMin;
                sizeDeltaValue -= offset;
                anchoredPosition = anchoredPos + Vector2.Scale(offset, Vector2.one - pivotValue);
                RefreshChildren();
            }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPos + Vector2.Scale(sizeDeltaValue, Vector2.one - pivotValue); }
            set
            {
                Vector2 offset = value - offsetMax;
                sizeDeltaValue += offset;
                anchoredPosition = anchoredPos + Vector2.Scale(offset, pivotValue);
                RefreshChildren();
            }
        }

        public Rect rect
        {
            get
            {
                Vector2 ps = ParentSize();
                float w = ps.x * (anchorMaxValue.x - anchorMinValue.x) + sizeDeltaValue.x;
                float h = ps.y * (anchorMaxValue.y - anchorMinValue.y) + sizeDeltaValue.y;
                return new Rect(-pivotValue.x * w, -pivotValue.y * h, w, h);
            }
        }

        /// <summary>
        /// This stub has no guard on the array, so a null array or one shorter than four throws
        /// here, while Unity logs an error and returns without filling anything. The corners run
        /// clockwise from bottom left, as in Unity.
        /// </summary>
        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            GetLocalCorners(fourCornersArray);
            Matrix4x4 m = localToWorldMatrix;
            for (int i = 0; i < 4; i++)
            {
                fourCornersArray[i] = m.MultiplyPoint3x4(fourCornersArray[i]);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            Vector2 ps = ParentSize();
            Vector2 sd = sizeDeltaValue;
            sd[i] = size - ps[i] * (anchorMaxValue[i] - anchorMinValue[i]);
            sizeDelta = sd;
        }

        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            int axis = (edge == Edge.Top || edge == Edge.Bottom) ? 1 : 0;
            bool end = edge == Edge.Top || edge == Edge.Right;
            float anchorValue = end ? 1f : 0f;
            Vector2 min = anchorMinValue;
            Vector2 max = anchorMaxValue;
            min[axis] = anchorValue;
            max[axis] = anchorValue;
            anchorMinValue = min;
            anchorMaxValue = max;
            Vector2 sd = sizeDeltaValue;
            sd[axis] = size;
            sizeDeltaValue = sd;
            Vector2 ap = anchoredPos;
            ap[axis] = end ? -inset - size * (1f - pivotValue[axis]) : inset + size * pivotValue[axis];
            anchoredPosition = ap;
            RefreshChildren();
        }

        /// <summary>
        /// This stub recalculates nothing here: it only raises reapplyDrivenProperties, which no
        /// other line of the class raises. Unity's call forces the rect transform's internal data
        /// to be recalculated.
        /// </summary>
        public void ForceUpdateRectTransforms()
        {
            if (reapplyDrivenProperties != null)
            {
                reapplyDrivenProperties(this);
            }
        }
    }
}
