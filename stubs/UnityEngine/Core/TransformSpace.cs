// Stand-in for the Unity engine (UnityEngine): Transform, the spatial part (local and world position,
// rotation and scale, matrices, point/direction conversions, Translate, Rotate, LookAt) and Space.
using System;

namespace UnityEngine
{
    public enum Space
    {
        World = 0,
        Self = 1
    }

    public partial class Transform
    {
        private Vector3 localPos = Vector3.zero;
        private Quaternion localRot = Quaternion.identity;
        private Vector3 localScl = Vector3.one;

        private Vector3 savedPosition;
        private Quaternion savedRotation;
        private Vector3 savedScale;

        public Vector3 localPosition
        {
            get { return localPos; }
            set { localPos = value; Changed(); }
        }

        public Quaternion localRotation
        {
            get { return localRot; }
            set { localRot = value; Changed(); }
        }

        public Vector3 localScale
        {
            get { return localScl; }
            set { localScl = value; Changed(); }
        }

        public Vector3 localEulerAngles
        {
            get { return localRot.eulerAngles; }
            set { localRotation = Quaternion.Euler(value); }
        }

        protected virtual void Changed()
        {
            hasChanged = true;
        }

        public Vector3 position
        {
            get
            {
                Transform p = parent;
                return p == null ? localPos : p.localToWorldMatrix.MultiplyPoint3x4(localPos);
            }
            set
            {
                Transform p = parent;
                localPosition = p == null ? value : p.worldToLocalMatrix.MultiplyPoint3x4(value);
            }
        }

        public Quaternion rotation
        {
            get
            {
                Transform p = parent;
                return p == null ? localRot : p.rotation * localRot;
            }
            set
            {
                Transform p = parent;
                localRotation = p == null ? value : Quaternion.Inverse(p.rotation) * value;
            }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        /// <summary>
        /// The scale here is the product of the parent chain's scales, one axis at a time, and
        /// rotation is ignored. Unity derives lossyScale from the world rotation and scale matrix,
        /// so the two differ under a rotated parent with non-uniform scale.
        /// </summary>
        public Vector3 lossyScale
        {
            get
            {
                Transform p = parent;
                return p == null ? localScl : Vector3.Scale(p.lossyScale, localScl);
            }
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(localPos, localRot, localScl);
                Transform p = parent;
                return p == null ? local : p.localToWorldMatrix * local;
            }
        }

        public Matrix4x4 worldToLocalMatrix
        {
            get { return localToWorldMatrix.inverse; }
        }

        public Vector3 right
        {
            get { return rotation * Vector3.right; }
            set { rotation = Quaternion.FromToRotation(Vector3.right, value); }
        }

        public Vector3 up
        {
            get { return rotation * Vector3.up; }
            set { rotation = Quaternion.FromToRotation(Vector3.up, value); }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
            set { rotation = Quaternion.LookRotation(value); }
        }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        public void SetLocalPositionAndRotation(Vector3 localPosition, Quaternion localRotation)
        {
            this.localPosition = localPosition;
            this.localRotation = localRotation;
        }

        public void GetPositionAndRotation(out Vector3 position, out Quaternion rotation)
        {
            position = this.position;
            rotation = this.rotation;
        }

        // Conversions

        public Vector3 TransformPoint(Vector3 point)
        {
            return localToWorldMatrix.MultiplyPoint3x4(point);
        }

        public Vector3 TransformPoint(float x, float y, float z)
        {
            return TransformPoint(new Vector3(x, y, z));
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            return worldToLocalMatrix.MultiplyPoint3x4(point);
        }

        public Vector3 InverseTransformPoint(float x, float y, float z)
        {
            return InverseTransformPoint(new Vector3(x, y, z));
        }

        public Vector3 TransformDirection(Vector3 direction)
        {
            return rotation * direction;
        }

        public Vector3 TransformDirection(float x, float y, float z)
        {
            return TransformDirection(new Vector3(x, y, z));
        }

        public Vector3 InverseTransformDirection(Vector3 direction)
        {
            return Quaternion.Inverse(rotation) * direction;
        }

        public Vector3 InverseTransformDirection(float x, float y, float z)
        {
            return InverseTransformDirection(new Vector3(x, y, z));
        }

        public Vector3 TransformVector(Vector3 vector)
        {
            return localToWorldMatrix.MultiplyVector(vector);
        }

        public Vector3 InverseTransformVector(Vector3 vector)
        {
            return worldToLocalMatrix.MultiplyVector(vector);
        }

        // Movement

        public void Translate(Vector3 translation)
        {
            Translate(translation, Space.Self);
        }

        public void Translate(Vector3 translation, Space relativeTo)
        {
            if (relativeTo == Space.World)
            {
                position = position + translation;
            }
            else
            {
                position = position + TransformDirection(translation);
            }
        }

        public void Translate(float x, float y, float z)
        {
            Translate(new Vector3(x, y, z), Space.Self);
        }

        public void Translate(float x, float y, float z, Space relativeTo)
        {
            Translate(new Vector3(x, y, z), relativeTo);
        }

        public void Translate(Vector3 translation, Transform relativeTo)
        {
            if (relativeTo != null)
            {
                position = position + relativeTo.TransformDirection(translation);
            }
            else
            {
                position = position + translation;
            }
        }

        public void Rotate(Vector3 eulers)
        {
            Rotate(eulers, Space.Self);
        }

        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            Quaternion q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self)
            {
                localRotation = localRot * q;
            }
            else
            {
                rotation = q * rotation;
            }
        }

        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            Rotate(new Vector3(xAngle, yAngle, zAngle), Space.Self);
        }

        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo)
        {
            Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo);
        }

        public void Rotate(Vector3 axis, float angle)
        {
            Rotate(axis, angle, Space.Self);
        }

        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            if (relativeTo == Space.Self)
            {
                localRotation = localRot * Quaternion.AngleAxis(angle, axis);
            }
            else
            {
                rotation = Quaternion.AngleAxis(angle, axis) * rotation;
            }
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        /// <summary>
        /// A null target throws a NullReferenceException here, as does the overload below; Unity
        /// skips the call and leaves the rotation unchanged when target is null.
        /// </summary>
        public void LookAt(Transform target)
        {
            LookAt(target.position, Vector3.up);
        }

        public void LookAt(Transform target, Vector3 worldUp)
        {
            LookAt(target.position, worldUp);
        }

        public void LookAt(Vector3 worldPosition)
        {
            LookAt(worldPosition, Vector3.up);
        }

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 dir = worldPosition - position;
            if (dir.sqrMagnitude > 0f)
            {
                rotation = Quaternion.LookRotation(dir, worldUp);
            }
        }

        // Reparenting

        private void SpatialBeforeReparent(bool worldPositionStays)
        {
            if (worldPositionStays)
            {
                savedPosition = position;
                savedRotation = rotation;
                savedScale = lossyScale;
            }
        }

        private void SpatialAfterReparent(bool worldPositionStays)
        {
            if (!worldPositionStays)
            {
                LocalValuesKept();
                return;
            }
            rotation = savedRotation;
            position = savedPosition;
            Transform p = parent;
            if (p == null)
            {
                localScale = savedScale;
            }
            else
            {
                Vector3 ps = p.lossyScale;
                localScale = new Vector3(Divide(savedScale.x, ps.x), Divide(savedScale.y, ps.y), Divide(savedScale.z, ps.z));
            }
        }

        private static float Divide(float a, float b)
        {
            return b == 0f ? a : a / b;
        }

        // Called after a reparenting that kept the local values.
        internal virtual void LocalValuesKept()
        {
        }

        internal virtual void CopySpatialFrom(Transform other)
        {
            localPos = other.localPos;
            localRot = other.localRot;
            localScl = other.localScl;
        }
    }
}
