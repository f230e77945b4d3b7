using UnityEngine;
using UnityEngine.Events;

namespace Engine
{
    /// <summary>
    /// Move handle: dragging an axis moves the targets along it, dragging the centre moves them in
    /// the plane facing the camera. Targets keep their offsets to each other.
    /// </summary>
    public class EnginePositionHandle : EngineBaseHandle
    {
        public UnityEvent Draging = new UnityEvent();

        private Vector3[] startPositions = new Vector3[0];

        private Vector3 startPoint;

        private Vector3 lastOffset;

        protected override bool IsLocked(int index)
        {
            EngineLockObject locks = EngineTools.LockAxes;
            if (locks == null)
            {
                return false;
            }
            return index == 0 ? locks.positionX : index == 1 ? locks.positionY : locks.positionZ;
        }

        protected override void OnBeginDrag()
        {
            startPositions = new Vector3[rootTargets.Length];
            for (int i = 0; i < rootTargets.Length; i++)
            {
                startPositions[i] = rootTargets[i].position;
            }
            startPoint = DragPoint();
            lastOffset = Vector3.zero;
        }

        protected override void OnDrag()
        {
            Vector3 offset = DragPoint() - startPoint;
            if (offset == lastOffset)
            {
                return;
            }
            lastOffset = offset;
            for (int i = 0; i < rootTargets.Length; i++)
            {
                rootTargets[i].position = startPositions[i] + offset;
            }
            Draging.Invoke();
        }

        /// <summary>
        /// The grabbed point: on the dragged axis line, or on the camera-facing plane through the
        /// pivot for the centre.
        /// </summary>
        private Vector3 DragPoint()
        {
            int index = AxisIndex(selectedAxis);
            if (index >= 0)
            {
                return PointOnLine(dragPivot, Axis(index));
            }
            Vector3 hit;
            PointOnPlane(-sceneCamera.transform.forward, dragPivot, out hit);
            return hit;
        }
    }
}
