using System;
using UnityEngine;

namespace Engine
{
    /// <summary>
    /// Rotate handle: a ring around each axis and an outer ring facing the camera. Dragging a ring
    /// turns the targets about the pivot by the angle the mouse sweeps around it.
    /// </summary>
    public class EngineRotationHandle : EngineBaseHandle
    {
        /// <summary>
        /// Draging(index, axis, angle): index 0, 1, 2 for the x, y, z ring and 3 for the screen
        /// ring; axis is the ring's unit mask ((1, 0, 0) for x, zero for the screen ring); angle
        /// is the change in degrees since the last call.
        /// </summary>
        public class RotationDragEvent
        {
            private Action<int, Vector3, float> listeners;

            public void AddListener(Action<int, Vector3, float> call)
            {
                listeners += call;
            }

            public void RemoveListener(Action<int, Vector3, float> call)
            {
                listeners -= call;
            }

            public void Invoke(int index, Vector3 axis, float angle)
            {
                listeners?.Invoke(index, axis, angle);
            }
        }

        private const int RingSegments = 32;

        private const float TwoPi = (float)(Math.PI * 2);

        /// <summary>
        /// The screen ring is this much larger than the axis rings.
        /// </summary>
        private const float ScreenRingScale = 1.2f;

        public RotationDragEvent Draging = new RotationDragEvent();

        private Quaternion[] startRotations = new Quaternion[0];

        private Vector3[] startPositions = new Vector3[0];

        private Vector3 dragAxis;

        private Vector3 startVector;

        private Vector3 startMouse;

        private float lastAngle;

        protected override EngineHandleAxis HitTest(Vector3 mousePosition)
        {
            float size = HandleSize();
            EngineHandleAxis nearest = EngineHandleAxis.none;
            float nearestDistance = selectionMargin;
            for (int i = 0; i < 3; i++)
            {
                if (IsLocked(i))
                {
                    continue;
                }
                float distance = ScreenDistanceToRing(mousePosition, Axis(i), size);
                if (distance < nearestDistance)
                {
                    nearestDistance = distance;
                    nearest = AxisFlag(i);
                }
            }
            if (!IsLocked(3) && ScreenDistanceToRing(mousePosition, sceneCamera.transform.forward, size * ScreenRingScale) < nearestDistance)
            {
                nearest = EngineHandleAxis.screen;
            }
            return nearest;
        }

        protected override bool IsLocked(int index)
        {
            EngineLockObject locks = EngineTools.LockAxes;
            if (locks == null)
            {
                return false;
            }
            return index == 0 ? locks.rotationX : index == 1 ? locks.rotationY : index == 2 ? locks.rotationZ : locks.rotationScreen;
        }

        private float ScreenDistanceToRing(Vector3 mousePosition, Vector3 normal, float radius)
        {
            Vector3 a = Vector3.Cross(normal, Mathf.Abs(normal.y) < 0.99f ? Vector3.up : Vector3.right).normalized;
            Vector3 b = Vector3.Cross(normal, a);
            float nearest = float.PositiveInfinity;
            for (int i = 0; i < RingSegments; i++)
            {
                float a0 = i * TwoPi / RingSegments;
                float a1 = (i + 1) * TwoPi / RingSegments;
                Vector3 p0 = Pivot + (a * Mathf.Cos(a0) + b * Mathf.Sin(a0)) * radius;
                Vector3 p1 = Pivot + (a * Mathf.Cos(a1) + b * Mathf.Sin(a1)) * radius;
                nearest = Mathf.Min(nearest, ScreenDistanceToSegment(mousePosition, p0, p1));
            }
            return nearest;
        }

        protected override void OnBeginDrag()
        {
            startRotations = new Quaternion[rootTargets.Length];
            startPositions = new Vector3[rootTargets.Length];
            for (int i = 0; i < rootTargets.Length; i++)
            {
                startRotations[i] = rootTargets[i].rotation;
                startPositions[i] = rootTargets[i].position;
            }
            int index = AxisIndex(selectedAxis);
            dragAxis = index >= 0 ? Axis(index) : sceneCamera.transform.forward;
            Vector3 hit;
            PointOnPlane(dragAxis, dragPivot, out hit);
            startVector = hit - dragPivot;
            startMouse = Input.mousePosition;
            lastAngle = 0;
        }

        protected override void OnDrag()
        {
            float angle = DragAngle();
            if (angle == lastAngle)
            {
                return;
            }
            float delta = angle - lastAngle;
            lastAngle = angle;

            Quaternion turn = Quaternion.AngleAxis(angle, dragAxis);
            for (int i = 0; i < rootTargets.Length; i++)
            {
                rootTargets[i].rotation = turn * startRotations[i];
                rootTargets[i].position = dragPivot + turn * (startPositions[i] - dragPivot);
            }

            int index = AxisIndex(selectedAxis);
            Vector3 mask = index == 0 ? Vector3.right : index == 1 ? Vector3.up : index == 2 ? Vector3.forward : Vector3.zero;
            Draging.Invoke(index >= 0 ? index : 3, mask, delta);
        }

        /// <summary>
        /// The signed angle, about the drag axis, from where the mouse grabbed the ring to where
        /// it is now. A ring seen edge-on turns half a degree per pixel of horizontal movement.
        /// </summary>
        private float DragAngle()
        {
            Vector3 hit;
            if (Mathf.Abs(Vector3.Dot(MouseRay().direction, dragAxis)) < 0.1f || !PointOnPlane(dragAxis, dragPivot, out hit)
                || startVector.magnitude < 1e-4f)
            {
                return (Input.mousePosition.x - startMouse.x) * 0.5f;
            }
            Vector3 current = hit - dragPivot;
            float sin = Vector3.Dot(Vector3.Cross(startVector, current), dragAxis);
            float cos = Vector3.Dot(startVector, current);
            return Mathf.Atan2(sin, cos) * Mathf.Rad2Deg;
        }
    }
}
