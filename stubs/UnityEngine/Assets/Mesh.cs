// Stand-in for the Unity engine (UnityEngine): Mesh, vertex and index data held for real (nothing is
// uploaded or drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // Arrays and lists are replaced, never changed in place, so a field-by-field copy (Instantiate)
    // shares nothing that either side later changes.
    public sealed class Mesh : Object
    {
        private sealed class SubMesh
        {
            public int[] indices = new int[0];
            public MeshTopology topology = MeshTopology.Triangles;
        }

        private Vector3[] m_Vertices = new Vector3[0];
        private Vector3[] m_Normals = new Vector3[0];
        private Vector4[] m_Tangents = new Vector4[0];
        private Color[] m_Colors = new Color[0];
        private Vector2[][] m_UVs = new Vector2[8][];
        private Matrix4x4[] m_Bindposes = new Matrix4x4[0];
        private BoneWeight[] m_BoneWeights = new BoneWeight[0];
        private List<SubMesh> m_SubMeshes = new List<SubMesh> { new SubMesh() };
        private Bounds m_Bounds;

        public Mesh()
        {
            name = string.Empty;
            for (int i = 0; i < m_UVs.Length; i++)
            {
                m_UVs[i] = new Vector2[0];
            }
        }

        public int vertexCount { get { return m_Vertices.Length; } }

        public Vector3[] vertices
        {
            get { return (Vector3[])m_Vertices.Clone(); }
            set
            {
                m_Vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone();
                RecalculateBounds();
            }
        }

        public Vector3[] normals
        {
            get { return (Vector3[])m_Normals.Clone(); }
            set { m_Normals = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
        }

        public Vector4[] tangents
        {
            get { return (Vector4[])m_Tangents.Clone(); }
            set { m_Tangents = value == null ? new Vector4[0] : (Vector4[])value.Clone(); }
        }

        public Color[] colors
        {
            get { return (Color[])m_Colors.Clone(); }
            set { m_Colors = value == null ? new Color[0] : (Color[])value.Clone(); }
        }

        public Color32[] colors32
        {
            get
            {
                Color32[] result = new Color32[m_Colors.Length];
                for (int i = 0; i < result.Length; i++)
                {
                    result[i] = m_Colors[i];
                }
                return result;
            }
            set
            {
                Color32[] source = value ?? new Color32[0];
                m_Colors = new Color[source.Length];
                for (int i = 0; i < source.Length; i++)
                {
                    m_Colors[i] = source[i];
                }
            }
        }

        private Vector2[] GetUV(int channel)
        {
            return (Vector2[])m_UVs[channel].Clone();
        }

        private void SetUV(int channel, Vector2[] value)
        {
            Vector2[][] uvs = (Vector2[][])m_UVs.Clone();
            uvs[channel] = value == null ? new Vector2[0] : (Vector2[])value.Clone();
            m_UVs = uvs;
        }

        public Vector2[] uv { get { return GetUV(0); } set { SetUV(0, value); } }
        public Vector2[] uv2 { get { return GetUV(1); } set { SetUV(1, value); } }
        public Vector2[] uv3 { get { return GetUV(2); } set { SetUV(2, value); } }
        public Vector2[] uv4 { get { return GetUV(3); } set { SetUV(3, value); } }
        public Vector2[] uv5 { get { return GetUV(4); } set { SetUV(4, value); } }
        public Vector2[] uv6 { get { return GetUV(5); } set { SetUV(5, value); } }
        public Vector2[] uv7 { get { return GetUV(6); } set { SetUV(6, value); } }
        public Vector2[] uv8 { get { return GetUV(7); } set { SetUV(7, value); } }

        public BoneWeight[] boneWeights
        {
            get { return (BoneWeight[])m_BoneWeights.Clone(); }
            set { m_BoneWeights = value == null ? new BoneWeight[0] : (BoneWeight[])value.Clone(); }
        }

        public Matrix4x4[] bindposes
        {
            get { return (Matrix4x4[])m_Bindposes.Clone(); }
            set { m_Bindposes = value == null ? new Matrix4x4[0] : (Matrix4x4[])value.Clone(); }
        }

        public Bounds bounds
        {
            get { return m_Bounds; }
            set { m_Bounds = value; }
        }

        public int subMeshCount
        {
            get { return m_SubMeshes.Count; }
            set
            {
                List<SubMesh> subMeshes = new List<SubMesh>(m_SubMeshes);
                while (subMeshes.Count < value)
                {
                    subMeshes.Add(new SubMesh());
                }
                if (subMeshes.Count > value)
                {
                    subMeshes.RemoveRange(value, subMeshes.Count - value);
                }
                m_SubMeshes = subMeshes;
            }
        }

        // All triangle indices of every triangle submesh.
        public int[] triangles
        {
            get
            {
                List<int> all = new List<int>();
                foreach (SubMesh s in m_SubMeshes)
                {
                    if (s.topology == MeshTopology.Triangles)
                    {
                        all.AddRange(s.indices);
                    }
                }
                return all.ToArray();
            }
            set
            {
                // Indices are stored without checks, while Unity rejects, with an error, a count
                // that is not a multiple of 3 or an index past the vertex count.
                m_SubMeshes = new List<SubMesh> { new SubMesh { indices = (int[])(value ?? new int[0]).Clone() } };
            }
        }

        public void Clear()
        {
            Clear(true);
        }

        /// <summary>
        /// keepVertexLayout is ignored, because this stub has no vertex layout, only the arrays,
        /// and the same fields are reset whichever value is passed.
        /// </summary>
        public void Clear(bool keepVertexLayout)
        {
            m_Vertices = new Vector3[0];
            m_Normals = new Vector3[0];
            m_Tangents = new Vector4[0];
            m_Colors = new Color[0];
            m_UVs = new Vector2[8][];
            for (int i = 0; i < m_UVs.Length; i++)
            {
                m_UVs[i] = new Vector2[0];
            }
            m_SubMeshes = new List<SubMesh> { new SubMesh() };
            m_Bounds = new Bounds();
        }

        public void SetTriangles(int[] triangles, int submesh)
        {
            SetIndices(triangles, MeshTopology.Triangles, submesh);
        }

        public void SetTriangles(List<int> triangles, int submesh)
        {
            SetIndices(triangles.ToArray(), MeshTopology.Triangles, submesh);
        }

        public int[] GetTriangles(int submesh)
        {
            SubMesh s = m_SubMeshes[submesh];
            return s.topology == MeshTopology.Triangles ? (int[])s.indices.Clone() : new int[0];
        }

        public void SetIndices(int[] indices, MeshTopology topology, int submesh)
        {
            // An index past the last submesh grows subMeshCount here, while Unity's SetIndices
            // logs an out-of-bounds error and sets nothing.
            if (submesh >= m_SubMeshes.Count)
            {
                subMeshCount = submesh + 1;
            }
            List<SubMesh> subMeshes = new List<SubMesh>(m_SubMeshes);
            // No index is compared with the vertex count, while Unity refuses indices that point
            // past the last vertex.
            subMeshes[submesh] = new SubMesh { indices = (int[])indices.Clone(), topology = topology };
            m_SubMeshes = subMeshes;
        }

        public int[] GetIndices(int submesh)
        {
            return (int[])m_SubMeshes[submesh].indices.Clone();
        }

        public MeshTopology GetTopology(int submesh)
        {
            return m_SubMeshes[submesh].topology;
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0)
            {
                m_Bounds = new Bounds();
                return;
            }
            Vector3 min = m_Vertices[0];
            Vector3 max = m_Vertices[0];
            foreach (Vector3 v in m_Vertices)
            {
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }
            Bounds b = new Bounds();
            b.SetMinMax(min, max);
            m_Bounds = b;
        }

        // Area-weighted vertex normals from the triangles.
        public void RecalculateNormals()
        {
            Vector3[] result = new Vector3[m_Vertices.Length];
            foreach (SubMesh s in m_SubMeshes)
            {
                if (s.topology != MeshTopology.Triangles)
                {
                    continue;
                }
                for (int i = 0; i + 2 < s.indices.Length; i += 3)
                {
                    int a = s.indices[i];
                    int b = s.indices[i + 1];
                    int c = s.indices[i + 2];
                    Vector3 n = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                    result[a] += n;
                    result[b] += n;
                    result[c] += n;
                }
            }
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = result[i].normalized;
            }
            m_Normals = result;
        }
    }

    public struct BoneWeight
    {
        public int boneIndex0;
        public int boneIndex1;
        public int boneIndex2;
        public int boneIndex3;
        public float weight0;
        public float weight1;
        public float weight2;
        public float weight3;
    }
}
