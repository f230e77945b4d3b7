// Stand-in for the text-to-3D model service behind Editor/GenerateModelFromText: it builds each
// job's model as a glb through SharpGLTF, its shape from the art style, its colour from a colour
// the prompt names (else one its words give) and its node named after the model. The catalogue's
// triangle model is built the same way.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using SharpGLTF.Schema2;

namespace Valvovex.Server
{
    public static class ModelGenerator
    {
        private static readonly Dictionary<string, Vector3> Colours = new Dictionary<string, Vector3>
        {
            { "red", new Vector3(0.8f, 0.1f, 0.1f) },
            { "orange", new Vector3(1f, 0.5f, 0f) },
            { "yellow", new Vector3(1f, 0.9f, 0.1f) },
            { "green", new Vector3(0.1f, 0.6f, 0.2f) },
            { "blue", new Vector3(0.1f, 0.3f, 0.9f) },
            { "purple", new Vector3(0.5f, 0.2f, 0.7f) },
            { "pink", new Vector3(1f, 0.6f, 0.7f) },
            { "brown", new Vector3(0.5f, 0.3f, 0.1f) },
            { "white", new Vector3(1f, 1f, 1f) },
            { "grey", new Vector3(0.5f, 0.5f, 0.5f) },
            { "gray", new Vector3(0.5f, 0.5f, 0.5f) },
            { "black", new Vector3(0.05f, 0.05f, 0.05f) }
        };

        /// <summary>
        /// The model of one job: low-poly a faceted ball, cartoon a capsule, sculpture a vase on a
        /// plinth, any other style a smooth ball (metallic for pbr).
        /// </summary>
        public static byte[] Generate(string name, string prompt, string artStyle)
        {
            List<Vector2> profile;
            int segments = 16;
            switch (artStyle)
            {
                case "low-poly":
                    profile = Arc(0.5f, 0.5f, -90, 90, 3);
                    segments = 6;
                    break;
                case "cartoon":
                    profile = Arc(0.4f, 0.4f, -90, 0, 4).Concat(Arc(0.4f, 0.8f, 0, 90, 4)).ToList();
                    break;
                case "sculpture":
                    profile = new List<Vector2>
                    {
                        new Vector2(0f, 0f), new Vector2(0.4f, 0f), new Vector2(0.4f, 0.1f), new Vector2(0.15f, 0.15f),
                        new Vector2(0.35f, 0.5f), new Vector2(0.2f, 0.9f), new Vector2(0.3f, 1f), new Vector2(0f, 1f)
                    };
                    break;
                default:
                    profile = Arc(0.5f, 0.5f, -90, 90, 12);
                    segments = 24;
                    break;
            }
            Vector3[] positions = Lathe(profile, segments, out int[] indices);
            return Build(name, positions, indices, ColourOf(prompt), artStyle == "pbr" ? 1f : 0f);
        }

        /// <summary>
        /// The catalogue's model: one white triangle.
        /// </summary>
        public static byte[] Triangle()
        {
            Vector3[] positions = { Vector3.Zero, Vector3.UnitX, Vector3.UnitY };
            return Build("Triangle", positions, new[] { 0, 1, 2 }, Vector3.One, 0f);
        }

        /// <summary>
        /// The first colour word of the prompt, else a colour from the prompt's hash.
        /// </summary>
        private static Vector3 ColourOf(string prompt)
        {
            foreach (string word in prompt.ToLowerInvariant().Split(' ', ',', '.', '-'))
            {
                if (Colours.TryGetValue(word, out Vector3 colour))
                {
                    return colour;
                }
            }
            byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(prompt));
            return new Vector3(hash[0], hash[1], hash[2]) / 255f;
        }

        /// <summary>
        /// Points (radius, height) on a circle of the given radius round (0, centre), from one angle
        /// to another in degrees.
        /// </summary>
        private static List<Vector2> Arc(float radius, float centre, float from, float to, int steps)
        {
            return Enumerable.Range(0, steps + 1)
                .Select(i => (from + (to - from) * i / steps) * MathF.PI / 180f)
                .Select(a => new Vector2(radius * MathF.Cos(a), centre + radius * MathF.Sin(a)))
                .ToList();
        }

        /// <summary>
        /// Turns the profile (radius, height), bottom to top, round the y axis in the given number of
        /// segments; the triangles face outwards.
        /// </summary>
        private static Vector3[] Lathe(List<Vector2> profile, int segments, out int[] indices)
        {
            Vector3[] positions = new Vector3[profile.Count * segments];
            List<int> triangles = new List<int>();
            for (int j = 0; j < profile.Count; j++)
            {
                for (int k = 0; k < segments; k++)
                {
                    float angle = 2f * MathF.PI * k / segments;
                    Vector2 point = profile[j];
                    positions[j * segments + k] = new Vector3(point.X * MathF.Cos(angle), point.Y, point.X * MathF.Sin(angle));
                    if (j + 1 < profile.Count)
                    {
                        int a = j * segments + k;
                        int b = j * segments + (k + 1) % segments;
                        triangles.AddRange(new[] { a, a + segments, b, b, a + segments, b + segments });
                    }
                }
            }
            indices = triangles.ToArray();
            return positions;
        }

        /// <summary>
        /// A glb of one node of one mesh of the given triangles in one colour.
        /// </summary>
        private static byte[] Build(string name, Vector3[] positions, int[] indices, Vector3 colour, float metallic)
        {
            ModelRoot model = ModelRoot.CreateModel();
            Material material = model.CreateMaterial(name);
            material.InitializePBRMetallicRoughness();
            MaterialChannel baseColor = material.FindChannel("BaseColor").Value;
            baseColor.Color = new Vector4(colour, 1f);
            material.FindChannel("MetallicRoughness").Value.SetFactor("MetallicFactor", metallic);

            byte[] positionBytes = MemoryMarshal.AsBytes(positions.AsSpan()).ToArray();
            Accessor position = model.CreateAccessor();
            position.SetVertexData(model.UseBufferView(positionBytes, 0, null, 0, BufferMode.ARRAY_BUFFER), 0, positions.Length,
                new SharpGLTF.Memory.AttributeFormat(DimensionType.VEC3, EncodingType.FLOAT));
            byte[] indexBytes = MemoryMarshal.AsBytes(indices.AsSpan()).ToArray();
            Accessor index = model.CreateAccessor();
            index.SetIndexData(model.UseBufferView(indexBytes, 0, null, 0, BufferMode.ELEMENT_ARRAY_BUFFER), 0, indices.Length,
                IndexEncodingType.UNSIGNED_INT);

            Mesh mesh = model.CreateMesh(name);
            MeshPrimitive primitive = mesh.CreatePrimitive();
            primitive.DrawPrimitiveType = PrimitiveType.TRIANGLES;
            primitive.SetVertexAccessor("POSITION", position);
            primitive.SetIndexAccessor(index);
            primitive.Material = material;
            model.UseScene("Scene").CreateNode(name).Mesh = mesh;
            return model.WriteGLB().ToArray();
        }
    }
}
