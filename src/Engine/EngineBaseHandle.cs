using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Engine
{
    /// <summary>
    /// Common part of the move, rotate and scale handles on the ObjController object. Each frame
    /// it puts itself on the targets' pivot, finds the part of the handle under the mouse, and
    /// turns a left-button drag on that part into changes of the targets' transforms: BeginDrag
    /// before the first change, the handle's Draging after each change, EndDrag after the last.
    /// Only the enabled handle runs; drawing it is the renderer's.
    /// </summary>
    public abstract class EngineBaseHandle : MonoBehaviour
    {
        public Camera sceneCamera;

        public UnityEvent BeginDrag = new UnityEvent();

        public UnityEvent EndDrag = new UnityEvent();

        /// <summary>
        /// How close, in screen pixels, the mouse must come to a part of the handle to pick it.
        /// </summary>
        public float selectionMargin = 10f;

        /// <summary>
        /// Length of the handle's axes in screen pixels.
        /// </summary>
        public float screenSize = 90f;

        protected Transform[] targets = new Transform[0];

        /// <summary>
        /// Targets whose parent is also a target are moved by their parent alone.
        /// </summary>
        protected Transform[] rootTargets = new Transform[0];

        protected EngineHandleAxis selectedAxis = EngineHandleAxis.none;

        protected bool isDragging;

        /// <summary>
        /// The pivot and axes frozen when the drag began, so the handle following the targets
        /// does not feed back into the drag.
        /// </summary>
        protected Vector3 dragPivot;

        protected Quaternion dragRotation;

        protected float dragSize;

        public Transform[] Targets
        {
            get { return targets; }
            set
            {
                targets = value ?? new Transform[0];
                List<Transform> roots = new List<Transform>();
                foreach (Transform t in targets)
                {
                    bool hasSelectedParent = false;
                    foreach (Transform other in targets)
                    {
                        if (other != t && t.IsChildOf(other))
                        {
                            hasSelectedParent = true;
                        }
                    }
                    if (!hasSelectedParent)
                    {
                        roots.Add(t);
                    }
                }
                rootTargets = roots.ToArray();
                UpdatePivot();
            }
        }

        /// <summary>
        /// True while the mouse is over a part of the handle or a drag is going on, so a click
        /// there is not taken as a selection click.
        /// </summary>
        public bool IsHover
        {
            get { return isDragging || selectedAxis != EngineHandleAxis.none; }
        }

        protected Vector3 Pivot
        {
            get { return transform.position; }
        }

        /// <summary>
        /// The handle's orientation: the first target's in local mode (always, for scale), the
        /// world's in global mode.
        /// </summary>
        protected virtual Quaternion HandleRotation
        {
            get
            {
                return EngineTools.PivotRotation == EnginePivotRotation.local && targets.Length > 0
                    ? targets[0].rotation
                    : Quaternion.identity;
            }
        }

        /// <summary>
        /// The centre of all targets' bounds in centre mode, else the first target's position.
        /// </summary>
        protected void UpdatePivot()
        {
            if (targets.Length == 0)
            {
                return;
            }
            Vector3 position = targets[0].position;
            if (EngineTools.PivotMode == EnginePivotMode.center)
            {
                position = Vector3.zero;
                foreach (Transform t in targets)
                {
                    position += EngineFocus.CalculateBounds(t).center;
                }
                position /= targets.Length;
            }
            transform.position = position;
            transform.rotation = HandleRotation;
        }

        protected Vector3 Axis(int index)
        {
            Vector3 axis = index == 0 ? Vector3.right : index == 1 ? Vector3.up : Vector3.forward;
            return (isDragging ? dragRotation : transform.rotation) * axis;
        }

        protected static EngineHandleAxis AxisFlag(int index)
        {
            return index == 0 ? EngineHandleAxis.x : index == 1 ? EngineHandleAxis.y : EngineHandleAxis.z;
        }

        protected static int AxisIndex(EngineHandleAxis axis)
        {
            return axis == EngineHandleAxis.x ? 0 : axis == EngineHandleAxis.y ? 1 : axis == EngineHandleAxis.z ? 2 : -1;
        }

        /// <summary>
        /// World length that shows as screenSize pixels at the pivot.
        /// </summary>
        protected float HandleSize()
        {
            return EngineBezierCurve.GetScreenScale(Pivot, sceneCamera) * screenSize / 90f;
        }

        protected virtual void Update()
        {
            if (targets.Length == 0 || sceneCamera == null)
            {
                return;
            }

            if (!isDragging)
            {
                UpdatePivot();
                selectedAxis = HitTest(Input.mousePosition);
                if (selectedAxis != EngineHandleAxis.none && Input.GetMouseButtonDown(0) && EngineStatus.CurrentHoverWindow == Window.Main)
                {
                    dragPivot = Pivot;
                    dragRotation = transform.rotation;
                    dragSize = HandleSize();
                    isDragging = true;
                    // Listeners snapshot the targets here, before anything changes.
                    BeginDrag.Invoke();
                    OnBeginDrag();
                }
                return;
            }

            // The frame the button comes up still applies the last mouse movement.
            OnDrag();
            if (!Input.GetMouseButton(0))
            {
                isDragging = false;
                EndDrag.Invoke();
                UpdatePivot();
                selectedAxis = HitTest(Input.mousePosition);
            }
            else
            {
                UpdatePivot();
            }
        }

        protected virtual void OnDisable()
        {
            // A handle switched off mid-drag still closes the drag, so the undo step is kept.
            if (isDragging)
            {
                isDragging = false;
                EndDrag.Invoke();
            }
            selectedAxis = EngineHandleAxis.none;
        }

        /// <summary>
        /// The part of the handle under the mouse, or none: the centre (free) or the nearest axis
        /// that is not locked.
        /// </summary>
        protected virtual EngineHandleAxis HitTest(Vector3 mousePosition)
        {
            if (ScreenDistanceToPivot(mousePosition) < selectionMargin)
            {
                return IsLocked(0) && IsLocked(1) && IsLocked(2) ? EngineHandleAxis.none : EngineHandleAxis.free;
            }
            float size = HandleSize();
            EngineHandleAxis nearest = EngineHandleAxis.none;
            float nearestDistance = selectionMargin;
            for (int i = 0; i < 3; i++)
            {
                if (IsLocked(i))
                {
                    continue;
                }
                float distance = ScreenDistanceToSegment(mousePosition, Pivot, Pivot + Axis(i) * size);
                if (distance < nearestDistance)
                {
                    nearestDistance = distance;
                    nearest = AxisFlag(i);
                }
            }
            return nearest;
        }

        /// <summary>
        /// Whether the lock axes hold the handle's axis of this index still.
        /// </summary>
        protected abstract bool IsLocked(int index);

        protected abstract void OnBeginDrag();

        protected abstract void OnDrag();

        #region geometry
        protected Vector3 ToScreen(Vector3 world)
        {
            return sceneCamera.WorldToScreenPoint(world);
        }

        /// <summary>
        /// Distance in pixels from the mouse to the screen image of the segment a-b; infinite when
        /// an end is behind the camera.
        /// </summary>
        protected float ScreenDistanceToSegment(Vector3 mousePosition, Vector3 a, Vector3 b)
        {
            Vector3 sa = ToScreen(a);
            Vector3 sb = ToScreen(b);
            if (sa.z <= 0 || sb.z <= 0)
            {
                return float.PositiveInfinity;
            }
            Vector2 p = new Vector2(mousePosition.x, mousePosition.y);
            Vector2 s0 = new Vector2(sa.x, sa.y);
            Vector2 s1 = new Vector2(sb.x, sb.y);
            Vector2 seg = s1 - s0;
            float lengthSq = seg.x * seg.x + seg.y * seg.y;
            float t = lengthSq > 0 ? Mathf.Clamp01(((p.x - s0.x) * seg.x + (p.y - s0.y) * seg.y) / lengthSq) : 0f;
            Vector2 closest = s0 + seg * t;
            return (p - closest).magnitude;
        }

        /// <summary>
        /// Distance in pixels from the mouse to the screen image of the pivot.
        /// </summary>
        protected float ScreenDistanceToPivot(Vector3 mousePosition)
        {
            Vector3 s = ToScreen(Pivot);
            if (s.z <= 0)
            {
                return float.PositiveInfinity;
            }
            return new Vector2(mousePosition.x - s.x, mousePosition.y - s.y).magnitude;
        }

        protected Ray MouseRay()
        {
            return sceneCamera.ScreenPointToRay(Input.mousePosition);
        }

        /// <summary>
        /// The point of the line (origin, direction) nearest to the mouse ray. A line seen
        /// end-on has no such point that moves with the mouse, so it gives origin.
        /// </summary>
        protected Vector3 PointOnLine(Vector3 origin, Vector3 direction)
        {
            Ray ray = MouseRay();
            Vector3 w0 = origin - ray.origin;
            float a = Vector3.Dot(direction, direction);
            float b = Vector3.Dot(direction, ray.direction);
            float c = Vector3.Dot(ray.direction, ray.direction);
            float d = Vector3.Dot(direction, w0);
            float e = Vector3.Dot(ray.direction, w0);
            float denom = a * c - b * b;
            if (Mathf.Abs(denom) < 1e-6f)
            {
                return origin;
            }
            float t = (b * e - c * d) / denom;
            return origin + direction * t;
        }

        /// <summary>
        /// Where the mouse ray meets the plane through point with this normal.
        /// </summary>
        protected bool PointOnPlane(Vector3 normal, Vector3 point, out Vector3 hit)
        {
            Ray ray = MouseRay();
            Plane plane = new Plane(normal, point);
            float enter;
            if (plane.Raycast(ray, out enter))
            {
                hit = ray.GetPoint(enter);
                return true;
            }
            hit = point;
            return false;
        }
        #endregion
    }
}
