using UnityEngine;

namespace Engine
{
    /// <summary>
    /// Meshes built in code for the engine's own drawing (curve points, handle caps).
    /// </summary>
    public static class EngineGraphics
    {
        /// <summary>
        /// A box of width x height x depth times scale, centred on offset, in the given vertex
        /// colour. Each face has its own four vertices so it gets its own normal; (0.7, 0.2, 0.2,
        /// 0.2) gives a cube 0.14 wide.
        /// </summary>
        public static Mesh CreateCubeMesh(Color color, Vector3 offset, float scale, float width, float height, float depth)
        {
            float x = width * scale * 0.5f;
            float y = height * scale * 0.5f;
            float z = depth * scale * 0.5f;

            Vector3[] corners =
            {
                new Vector3(-x, -y, -z), new Vector3(-x, y, -z), new Vector3(x, y, -z), new Vector3(x, -y, -z),
                new Vector3(-x, -y, z), new Vector3(-x, y, z), new Vector3(x, y, z), new Vector3(x, -y, z),
            };

            // Corner indices per face, wound clockwise seen from outside (Unity's front face).
            int[][] faces =
            {
                new[] { 0, 1, 2, 3 }, // back  (-z)
                new[] { 7, 6, 5, 4 }, // front (+z)
                new[] { 4, 5, 1, 0 }, // left  (-x)
                new[] { 3, 2, 6, 7 }, // right (+x)
                new[] { 1, 5, 6, 2 }, // top   (+y)
                new[] { 4, 0, 3, 7 }, // bottom(-y)
            };
            Vector3[] faceNormals =
            {
                Vector3.back, Vector3.forward, Vector3.left, Vector3.right, Vector3.up, Vector3.down,
            };

            Vector3[] vertices = new Vector3[24];
            Vector3[] normals = new Vector3[24];
            Color[] colors = new Color[24];
            int[] triangles = new int[36];
            for (int f = 0; f < 6; f++)
            {
                for (int c = 0; c < 4; c++)
                {
                    vertices[f * 4 + c] = corners[faces[f][c]] + offset;
                    normals[f * 4 + c] = faceNormals[f];
                    colors[f * 4 + c] = color;
                }
                triangles[f * 6 + 0] = f * 4 + 0;
                triangles[f * 6 + 1] = f * 4 + 1;
                triangles[f * 6 + 2] = f * 4 + 2;
                triangles[f * 6 + 3] = f * 4 + 0;
                triangles[f * 6 + 4] = f * 4 + 2;
                triangles[f * 6 + 5] = f * 4 + 3;
            }

            Mesh mesh = new Mesh();
            mesh.vertices = vertices;
            mesh.normals = normals;
            mesh.colors = colors;
            mesh.triangles = triangles;
            mesh.RecalculateBounds();
            return mesh;
        }
    }
}
