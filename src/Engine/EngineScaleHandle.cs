using UnityEngine;
using UnityEngine.Events;

namespace Engine
{
    /// <summary>
    /// Scale handle, always on the first target's own axes: dragging an axis scales the targets
    /// along that local axis by how far the grab point moved, one handle length doubling it;
    /// dragging the centre scales them evenly, 100 pixels up or right doubling them.
    /// </summary>
    public class EngineScaleHandle : EngineBaseHandle
    {
        /// <summary>
        /// No scale factor goes below this, so a drag past the pivot does not flip or flatten
        /// the targets.
        /// </summary>
        private const float MinFactor = 0.01f;

        public UnityEvent Draging = new UnityEvent();

        private Vector3[] startScales = new Vector3[0];

        private Vector3 startPoint;

        private Vector3 startMouse;

        private float lastFactor;

        protected override Quaternion HandleRotation
        {
            get { return targets.Length > 0 ? targets[0].rotation : Quaternion.identity; }
        }

        protected override bool IsLocked(int index)
        {
            EngineLockObject locks = EngineTools.LockAxes;
            if (locks == null)
            {
                return false;
            }
            return index == 0 ? locks.scaleX : index == 1 ? locks.scaleY : locks.scaleZ;
        }

        protected override void OnBeginDrag()
        {
            startScales = new Vector3[rootTargets.Length];
            for (int i = 0; i < rootTargets.Length; i++)
            {
                startScales[i] = rootTargets[i].localScale;
            }
            int index = AxisIndex(selectedAxis);
            startPoint = index >= 0 ? PointOnLine(dragPivot, Axis(index)) : dragPivot;
            startMouse = Input.mousePosition;
            lastFactor = 1f;
        }

        protected override void OnDrag()
        {
            int index = AxisIndex(selectedAxis);
            float factor;
            if (index >= 0)
            {
                Vector3 point = PointOnLine(dragPivot, Axis(index));
                factor = 1f + Vector3.Dot(point - startPoint, Axis(index)) / dragSize;
            }
            else
            {
                factor = 1f + (Input.mousePosition.x - startMouse.x + Input.mousePosition.y - startMouse.y) / 100f;
            }
            factor = Mathf.Max(factor, MinFactor);
            if (factor == lastFactor)
            {
                return;
            }
            lastFactor = factor;

            for (int i = 0; i < rootTargets.Length; i++)
            {
                Vector3 scale = startScales[i];
                if (index == 0)
                {
                    scale.x *= factor;
                }
                else if (index == 1)
                {
                    scale.y *= factor;
                }
                else if (index == 2)
                {
                    scale.z *= factor;
                }
                else
                {
                    scale *= factor;
                }
                rootTargets[i].localScale = scale;
            }
            Draging.Invoke();
        }
    }
}
