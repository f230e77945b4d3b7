// Stand-in for UnityGLTF: GLTFSceneExporter. It writes GameObject trees to a binary glTF (.glb)
// through SharpGLTF: the node tree with its transforms, the meshes of MeshFilters and
// SkinnedMeshRenderers (one primitive per submesh, with positions, normals, uvs and triangles)
// and their materials' base colours and main textures.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using SharpGLTF.Memory;
using SharpGLTF.Schema2;
using SharpGLTF.Transforms;
using UnityEngine;
using Num = System.Numerics;
using Texture = UnityEngine.Texture;

namespace UnityGLTF
{
    public class GLTFSceneExporter
    {
        /// <summary>
        /// Gives the file a texture can be read from, or anything else (such as its name) when it
        /// has none: such a texture is encoded to PNG instead.
        /// </summary>
        public delegate string RetrieveTexturePathDelegate(Texture texture);

        readonly Transform[] rootTransforms;
        readonly bool exportInactivePrimitives;
        readonly RetrieveTexturePathDelegate texturePathRetriever;

        ModelRoot model;
        Dictionary<UnityEngine.Mesh, SharpGLTF.Schema2.Mesh> meshes;
        Dictionary<UnityEngine.Material, SharpGLTF.Schema2.Material> materials;
        Dictionary<Texture, SharpGLTF.Schema2.Image> images;

        /// <summary>
        /// options is the caller's UnityGLTF.ExportOptions (src/UnityGLTF/ExportOptions.cs, out of
        /// reach of this assembly); its TexturePathRetriever and ExportInactivePrimitives are read.
        /// </summary>
        public GLTFSceneExporter(Transform[] rootTransforms, object options)
        {
            this.rootTransforms = rootTransforms;
            dynamic exportOptions = options;
            exportInactivePrimitives = exportOptions.ExportInactivePrimitives;
            texturePathRetriever = exportOptions.TexturePathRetriever;
        }

        /// <summary>
        /// Writes path/fileName.glb.
        /// </summary>
        public void SaveGLB(string path, string fileName)
        {
            model = ModelRoot.CreateModel();
            meshes = new Dictionary<UnityEngine.Mesh, SharpGLTF.Schema2.Mesh>();
            materials = new Dictionary<UnityEngine.Material, SharpGLTF.Schema2.Material>();
            images = new Dictionary<Texture, SharpGLTF.Schema2.Image>();

            SharpGLTF.Schema2.Scene scene = model.UseScene("Scene");
            foreach (Transform rootTransform in rootTransforms)
            {
                ExportNode(scene.CreateNode(rootTransform.name), rootTransform);
            }
            model.SaveGLB(Path.Combine(path, fileName + ".glb"));
        }

        /// <summary>
        /// Each node gets only its transform and, where there is one, a mesh; UnityGLTF's exporter
        /// also writes cameras and animations, which this stub never does.
        /// </summary>
        void ExportNode(Node node, Transform transform)
        {
            Vector3 p = transform.localPosition;
            Quaternion r = transform.localRotation;
            Vector3 s = transform.localScale;
            // Unity is left-handed and glTF right-handed: the X axis is mirrored.
            node.LocalTransform = new AffineTransform(new Num.Vector3(s.x, s.y, s.z), new Num.Quaternion(r.x, -r.y, -r.z, r.w), new Num.Vector3(-p.x, p.y, p.z));

            UnityEngine.Mesh mesh = null;
            UnityEngine.Material[] meshMaterials = null;
            MeshFilter filter = transform.GetComponent<MeshFilter>();
            SkinnedMeshRenderer skinned = transform.GetComponent<SkinnedMeshRenderer>();
            if (filter != null && filter.sharedMesh != null)
            {
                mesh = filter.sharedMesh;
                MeshRenderer renderer = transform.GetComponent<MeshRenderer>();
                meshMaterials = renderer != null ? renderer.sharedMaterials : new UnityEngine.Material[0];
            }
            else if (skinned != null && skinned.sharedMesh != null)
            {
                mesh = skinned.sharedMesh;
                meshMaterials = skinned.sharedMaterials;
            }
            if (mesh != null && mesh.vertexCount > 0)
            {
                node.Mesh = ExportMesh(mesh, meshMaterials);
            }

            foreach (Transform child in transform)
            {
                if (exportInactivePrimitives || child.gameObject.activeSelf)
                {
                    ExportNode(node.CreateNode(child.name), child);
                }
            }
        }

        /// <summary>
        /// Only positions, normals and the first uv set are written; UnityGLTF's exporter also
        /// writes tangents, vertex colours and a second uv set when the mesh has them.
        /// </summary>
        SharpGLTF.Schema2.Mesh ExportMesh(UnityEngine.Mesh mesh, UnityEngine.Material[] meshMaterials)
        {
            SharpGLTF.Schema2.Mesh gltfMesh;
            if (meshes.TryGetValue(mesh, out gltfMesh))
            {
                return gltfMesh;
            }
            gltfMesh = model.CreateMesh(mesh.name);
            meshes[mesh] = gltfMesh;

            Vector3[] vertices = mesh.vertices;
            Num.Vector3[] positions = new Num.Vector3[vertices.Length];
            for (int i = 0; i < vertices.Length; i++)
            {
                positions[i] = new Num.Vector3(-vertices[i].x, vertices[i].y, vertices[i].z);
            }
            Accessor positionAccessor = VertexAccessor(positions, DimensionType.VEC3);

            Accessor normalAccessor = null;
            Vector3[] normals = mesh.normals;
            if (normals != null && normals.Length == vertices.Length)
            {
                Num.Vector3[] n = new Num.Vector3[normals.Length];
                for (int i = 0; i < normals.Length; i++)
                {
                    // glTF asks for unit normals; a zero normal (none computed) points up.
                    Num.Vector3 normal = new Num.Vector3(-normals[i].x, normals[i].y, normals[i].z);
                    n[i] = normal.LengthSquared() > 0f ? Num.Vector3.Normalize(normal) : Num.Vector3.UnitY;
                }
                normalAccessor = VertexAccessor(n, DimensionType.VEC3);
            }

            Accessor uvAccessor = null;
            Vector2[] uvs = mesh.uv;
            if (uvs != null && uvs.Length == vertices.Length)
            {
                Num.Vector2[] uv = new Num.Vector2[uvs.Length];
                for (int i = 0; i < uvs.Length; i++)
                {
                    uv[i] = new Num.Vector2(uvs[i].x, 1f - uvs[i].y);
                }
                uvAccessor = VertexAccessor(uv, DimensionType.VEC2);
            }

            for (int submesh = 0; submesh < mesh.subMeshCount; submesh++)
            {
                int[] triangles = mesh.GetTriangles(submesh);
                if (triangles.Length == 0)
                {
                    continue;
                }
                // Mirroring turns the faces around; swapping two corners turns them back.
                uint[] indices = new uint[triangles.Length];
                for (int i = 0; i + 2 < triangles.Length; i += 3)
                {
                    indices[i] = (uint)triangles[i];
                    indices[i + 1] = (uint)triangles[i + 2];
                    indices[i + 2] = (uint)triangles[i + 1];
                }
                BufferView indexView = model.UseBufferView(MemoryMarshal.AsBytes(indices.AsSpan()).ToArray(), 0, null, 0, BufferMode.ELEMENT_ARRAY_BUFFER);
                Accessor indexAccessor = model.CreateAccessor();
                indexAccessor.SetIndexData(indexView, 0, indices.Length, IndexEncodingType.UNSIGNED_INT);

                MeshPrimitive primitive = gltfMesh.CreatePrimitive();
                primitive.DrawPrimitiveType = SharpGLTF.Schema2.PrimitiveType.TRIANGLES;
                primitive.SetVertexAccessor("POSITION", positionAccessor);
                if (normalAccessor != null)
                {
                    primitive.SetVertexAccessor("NORMAL", normalAccessor);
                }
                if (uvAccessor != null)
                {
                    primitive.SetVertexAccessor("TEXCOORD_0", uvAccessor);
                }
                primitive.SetIndexAccessor(indexAccessor);
                if (meshMaterials != null && meshMaterials.Length > 0)
                {
                    UnityEngine.Material material = meshMaterials[Math.Min(submesh, meshMaterials.Length - 1)];
                    if (material != null)
                    {
                        primitive.Material = ExportMaterial(material);
                    }
                }
            }
            return gltfMesh;
        }

        Accessor VertexAccessor<T>(T[] values, DimensionType dimensions) where T : struct
        {
            BufferView view = model.UseBufferView(MemoryMarshal.AsBytes(values.AsSpan()).ToArray(), 0, null, 0, BufferMode.ARRAY_BUFFER);
            Accessor accessor = model.CreateAccessor();
            accessor.SetVertexData(view, 0, values.Length, new AttributeFormat(dimensions, EncodingType.FLOAT));
            return accessor;
        }

        /// <summary>
        /// Only the base colour and _MainTex are carried over; UnityGLTF's exporter also maps
        /// metallic, roughness, normal, occlusion and emission properties, none of which this stub
        /// writes.
        /// </summary>
        SharpGLTF.Schema2.Material ExportMaterial(UnityEngine.Material material)
        {
            SharpGLTF.Schema2.Material gltfMaterial;
            if (materials.TryGetValue(material, out gltfMaterial))
            {
                return gltfMaterial;
            }
            gltfMaterial = model.CreateMaterial(material.name);
            materials[material] = gltfMaterial;
            gltfMaterial.InitializePBRMetallicRoughness();

            MaterialChannel baseColor = gltfMaterial.FindChannel("BaseColor").Value;
            if (material.HasProperty("_Color"))
            {
                Color c = material.GetColor("_Color");
                baseColor.Color = new Num.Vector4(c.r, c.g, c.b, c.a);
                if (c.a < 1f)
                {
                    gltfMaterial.Alpha = SharpGLTF.Schema2.AlphaMode.BLEND;
                }
            }
            Texture texture = material.HasProperty("_MainTex") ? material.GetTexture("_MainTex") : null;
            if (texture != null)
            {
                SharpGLTF.Schema2.Image image = ExportImage(texture);
                if (image != null)
                {
                    baseColor.SetTexture(0, image);
                }
            }
            return gltfMaterial;
        }

        SharpGLTF.Schema2.Image ExportImage(Texture texture)
        {
            SharpGLTF.Schema2.Image image;
            if (images.TryGetValue(texture, out image))
            {
                return image;
            }
            string path = texturePathRetriever != null ? texturePathRetriever(texture) : null;
            byte[] bytes = null;
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
            {
                bytes = File.ReadAllBytes(path);
            }
            else if (texture is Texture2D)
            {
                bytes = ((Texture2D)texture).EncodeToPNG();
            }
            if (bytes == null || bytes.Length == 0)
            {
                return null;
            }
            image = model.UseImage(new MemoryImage(bytes));
            image.Name = texture.name;
            images[texture] = image;
            return image;
        }
    }
}
