// Stand-in for the Unity engine (UnityEngine): GeometryUtility, frustum planes and box tests.
using System;

namespace UnityEngine
{
    public static class GeometryUtility
    {
        // From the camera's pose and lens (camera space looks down -z, as in Unity).
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            // This stub rebuilds both matrices from the transform's position and rotation, the
            // field of view or orthographic size, the aspect and the clip planes. Unity instead
            // multiplies camera.projectionMatrix by camera.worldToCameraMatrix, so a custom matrix
            // set on a Unity camera has no effect here.
            Transform t = camera.transform;
            Matrix4x4 worldToCamera = Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * Matrix4x4.TRS(t.position, t.rotation, Vector3.one).inverse;
            Matrix4x4 projection;
            if (camera.orthographic)
            {
                float h = camera.orthographicSize;
                float w = h * camera.aspect;
                projection = Matrix4x4.Ortho(-w, w, -h, h, camera.nearClipPlane, camera.farClipPlane);
            }
            else
            {
                projection = Matrix4x4.Perspective(camera.fieldOfView, camera.aspect, camera.nearClipPlane, camera.farClipPlane);
            }
            return CalculateFrustumPlanes(projection * worldToCamera);
        }

        // Planes of the frustum (left, right, bottom, top, near, far), normals pointing inwards.
        public static Plane[] CalculateFrustumPlanes(Matrix4x4 worldToProjectionMatrix)
        {
            Matrix4x4 m = worldToProjectionMatrix;
            Vector4 r0 = m.GetRow(0);
            Vector4 r1 = m.GetRow(1);
            Vector4 r2 = m.GetRow(2);
            Vector4 r3 = m.GetRow(3);
            Vector4[] eq = { r3 + r0, r3 - r0, r3 + r1, r3 - r1, r3 + r2, r3 - r2 };
            Plane[] planes = new Plane[6];
            for (int i = 0; i < 6; i++)
            {
                Vector3 n = new Vector3(eq[i].x, eq[i].y, eq[i].z);
                float len = n.magnitude;
                planes[i] = new Plane(n, eq[i].w / len);
            }
            return planes;
        }

        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            Vector3 c = bounds.center;
            Vector3 e = bounds.extents;
            foreach (Plane p in planes)
            {
                Vector3 n = p.normal;
                float r = e.x * Math.Abs(n.x) + e.y * Math.Abs(n.y) + e.z * Math.Abs(n.z);
                if (p.GetDistanceToPoint(c) + r < 0f)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
