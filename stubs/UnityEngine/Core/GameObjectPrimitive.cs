// Stand-in for the Unity engine (UnityEngine): GameObject.CreatePrimitive, an object with a MeshFilter
// (simple box or flat geometry of the primitive's size), a MeshRenderer with the default material and a collider.
using System;

namespace UnityEngine
{
    public sealed partial class GameObject
    {
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject go = new GameObject(type.ToString());
            Mesh mesh = new Mesh();
            mesh.name = type.ToString();
            switch (type)
            {
                case PrimitiveType.Plane:
                    SetFlat(mesh, new Vector3(-5f, 0f, -5f), new Vector3(10f, 0f, 0f), new Vector3(0f, 0f, 10f));
                    break;
                case PrimitiveType.Quad:
                    SetFlat(mesh, new Vector3(-0.5f, -0.5f, 0f), new Vector3(1f, 0f, 0f), new Vector3(0f, 1f, 0f));
                    break;
                case PrimitiveType.Capsule:
                case PrimitiveType.Cylinder:
                    // Sphere, Capsule and Cylinder all get an eight-corner box mesh in this stub:
                    // 1×1×1, or 1×2×1 for the capsule and cylinder. Unity builds rounded meshes
                    // for these shapes.
                    SetBox(mesh, new Vector3(1f, 2f, 1f));
                    break;
                default:
                    SetBox(mesh, Vector3.one);
                    break;
            }
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
            if (type == PrimitiveType.Plane || type == PrimitiveType.Quad)
            {
                go.AddComponent<MeshCollider>();
            }
            else
            {
                // Every primitive that is not flat gets a BoxCollider here. Unity gives the sphere
                // a SphereCollider and the capsule and cylinder a CapsuleCollider.
                BoxCollider box = go.AddComponent<BoxCollider>();
                box.size = type == PrimitiveType.Capsule || type == PrimitiveType.Cylinder ? new Vector3(1f, 2f, 1f) : Vector3.one;
            }
            return go;
        }

        private static void SetFlat(Mesh mesh, Vector3 origin, Vector3 u, Vector3 v)
        {
            mesh.vertices = new[] { origin, origin + v, origin + u + v, origin + u };
            mesh.uv = new[] { new Vector2(0f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(1f, 0f) };
            mesh.triangles = new[] { 0, 1, 2, 0, 2, 3 };
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
        }

        private static void SetBox(Mesh mesh, Vector3 size)
        {
            Vector3 e = size * 0.5f;
            Vector3[] corners = new Vector3[8];
            for (int i = 0; i < 8; i++)
            {
                corners[i] = new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
            }
            mesh.vertices = corners;
            mesh.triangles = new[]
            {
                0, 2, 3, 0, 3, 1,
                4, 5, 7, 4, 7, 6,
                0, 4, 6, 0, 6, 2,
                1, 3, 7, 1, 7, 5,
                0, 1, 5, 0, 5, 4,
                2, 6, 7, 2, 7, 3
            };
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
        }
    }
}
