// Stand-in for the Unity engine (UnityEngine): colliders, Rigidbody, Physics and RaycastHit.
// Nothing is simulated; a collider's world bounds come from its shape and transform, and
// Physics.Raycast really tests the ray against those bounds of the enabled colliders of active
// objects.
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        // The world box around the collider's shape.
        public virtual Bounds bounds
        {
            get { return new Bounds(transform.position, Vector3.zero); }
        }

        // The world box around a local box, through the object's transform.
        internal Bounds WorldBounds(Vector3 center, Vector3 size)
        {
            Matrix4x4 m = transform.localToWorldMatrix;
            Vector3 e = size * 0.5f;
            Bounds b = new Bounds(m.MultiplyPoint(center), Vector3.zero);
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
                b.Encapsulate(m.MultiplyPoint(center + corner));
            }
            return b;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;

        public Vector3 size { get; set; } = Vector3.one;

        public override Bounds bounds
        {
            get { return WorldBounds(center, size); }
        }
    }

    public class MeshCollider : Collider
    {
        private Mesh mesh;
        private bool meshSet;

        // Unset, it is the mesh of the object's MeshFilter, as the engine takes it on adding.
        public Mesh sharedMesh
        {
            get
            {
                if (!meshSet)
                {
                    MeshFilter filter = GetComponent<MeshFilter>();
                    return filter != null ? filter.sharedMesh : null;
                }
                return mesh;
            }
            set
            {
                mesh = value;
                meshSet = true;
            }
        }

        public override Bounds bounds
        {
            get
            {
                Mesh m = sharedMesh;
                return m != null ? WorldBounds(m.bounds.center, m.bounds.size) : base.bounds;
            }
        }
    }

    public class Rigidbody : Component
    {
        public bool isKinematic;

        public bool useGravity = true;
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }

        public Vector3 point { get; internal set; }

        public float distance { get; internal set; }
    }

    public static class Physics
    {
        // The nearest hit along the ray, within maxDistance, on the bounds of the enabled
        // colliders of active objects.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity)
        {
            hitInfo = new RaycastHit();
            bool found = false;
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.enabled)
                {
                    continue;
                }
                float distance;
                if (HitBox(ray, c.bounds, out distance) && distance <= maxDistance && (!found || distance < hitInfo.distance))
                {
                    found = true;
                    hitInfo = new RaycastHit
                    {
                        collider = c,
                        distance = distance,
                        point = ray.origin + ray.direction * distance
                    };
                }
            }
            return found;
        }

        // Slab test of a ray against a box; a ray starting inside hits at distance 0.
        private static bool HitBox(Ray ray, Bounds box, out float distance)
        {
            Vector3 o = ray.origin;
            Vector3 d = ray.direction;
            Vector3 min = box.min;
            Vector3 max = box.max;
            float near = float.NegativeInfinity;
            float far = float.PositiveInfinity;
            for (int axis = 0; axis < 3; axis++)
            {
                float oa = o[axis];
                float da = d[axis];
                if (Math.Abs(da) < 1e-12f)
                {
                    if (oa < min[axis] || oa > max[axis])
                    {
                        distance = 0f;
                        return false;
                    }
                    continue;
                }
                float t1 = (min[axis] - oa) / da;
                float t2 = (max[axis] - oa) / da;
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            distance = Math.Max(near, 0f);
            return near <= far && far >= 0f;
        }
    }
}
