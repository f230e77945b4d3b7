// Stand-in for UnityGLTF: GLTFSceneImporter. It reads a .glb or .gltf file through SharpGLTF and
// builds its default scene as GameObjects: the node tree with its transforms, meshes (vertices,
// normals, uvs, triangles per material, bounds, bind poses) on MeshFilter/MeshRenderer or
// SkinnedMeshRenderer, materials with their colours and textures, and the animations as legacy
// clips on an Animation component of the scene's root. Nothing is rendered.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GLTF.Schema;
using SharpGLTF.Schema2;
using SharpGLTF.Validation;
using UnityEngine;
using UnityGLTF.Loader;
using Num = System.Numerics;
using Mesh = UnityEngine.Mesh;
using Object = UnityEngine.Object;

namespace UnityGLTF
{
    public class GLTFSceneImporter : IDisposable
    {
        readonly string resId;
        readonly string gltfFileName;
        readonly FileLoader loader;
        readonly bool recenter;
        readonly object cacheData;

        GLTFRoot root;
        Dictionary<int, Texture2D> textures;
        readonly Dictionary<Node, GameObject> nodeObjects = new Dictionary<Node, GameObject>();
        readonly Dictionary<SharpGLTF.Schema2.Material, UnityEngine.Material> materials = new Dictionary<SharpGLTF.Schema2.Material, UnityEngine.Material>();

        /// <summary>
        /// Imports gltfFileName, read through options.ExternalDataLoader. cacheData is the caller's
        /// cache entry of this resource (an object with a `Dictionary&lt;int, Texture2D&gt;
        /// textureDictionary` field): decoded images are kept there by image index and reused by
        /// later imports of the same resource. With recenter, the model is moved so the middle of
        /// its bounds sits at the root's origin. texCompress asks for GPU texture compression,
        /// which has no meaning without a GPU: textures stay as decoded.
        /// </summary>
        public GLTFSceneImporter(string resId, string gltfFileName, ImportOptions options, bool recenter, bool texCompress, object cacheData)
        {
            this.resId = resId;
            this.gltfFileName = gltfFileName;
            loader = options.ExternalDataLoader;
            this.recenter = recenter;
            this.cacheData = cacheData;
        }

        /// <summary>
        /// Reading and decoding the file happen on a worker thread; the GameObjects are made on
        /// the frame pump's thread either way.
        /// </summary>
        public bool IsMultithreaded { get; set; }

        /// <summary>
        /// The shader of the imported materials; "Standard" when null.
        /// </summary>
        public string CustomShaderName { get; set; }

        /// <summary>
        /// The root of the imported scene; null until an import succeeded.
        /// </summary>
        public GameObject CreatedObject { get; private set; }

        public GameObject LastLoadedScene { get; private set; }

        public async Task LoadSceneAsync()
        {
            if (IsMultithreaded)
            {
                await Task.Run(() => ReadModel());
            }
            else
            {
                ReadModel();
            }
            await ToPumpThread();

            GameObject scene = BuildScene(root.Model);
            CreatedObject = scene;
            LastLoadedScene = scene;
        }

        public void Dispose()
        {
            root = null;
            nodeObjects.Clear();
            materials.Clear();
        }

        void ReadModel()
        {
            loader.LoadStream(gltfFileName).Wait();
            ReadContext context = ReadContext.Create(name => new ArraySegment<byte>(loader.ReadAllBytes(Uri.UnescapeDataString(name))));
            context = context.WithSettingsFrom(new ReadSettings { Validation = ValidationMode.Skip });
            using (Stream stream = loader.LoadedStream)
            {
                root = new GLTFRoot(context.ReadSchema2(stream));
            }
        }

        /// <summary>
        /// Continues on the thread that runs the frames, where GameObjects live.
        /// </summary>
        static Task ToPumpThread()
        {
            if (FramePump.IsPumpThread)
            {
                return Task.CompletedTask;
            }
            TaskCompletionSource<bool> onPump = new TaskCompletionSource<bool>();
            FramePump.Post(() => onPump.SetResult(true));
            return onPump.Task;
        }

        GameObject BuildScene(ModelRoot model)
        {
            SharpGLTF.Schema2.Scene gltfScene = model.DefaultScene ?? model.LogicalScenes.FirstOrDefault();
            GameObject scene = new GameObject(string.IsNullOrEmpty(gltfScene?.Name) ? "GLTFScene" : gltfScene.Name);

            textures = TextureCache();
            if (gltfScene != null)
            {
                foreach (Node node in gltfScene.VisualChildren)
                {
                    BuildNode(node, scene.transform);
                }
                foreach (Node node in gltfScene.VisualChildren)
                {
                    BuildMeshes(node);
                }
            }
            BuildAnimations(model, scene);

            if (recenter)
            {
                Recenter(scene);
            }
            return scene;
        }

        Dictionary<int, Texture2D> TextureCache()
        {
            if (cacheData == null)
            {
                return new Dictionary<int, Texture2D>();
            }
            dynamic cache = cacheData;
            if (cache.textureDictionary == null)
            {
                cache.textureDictionary = new Dictionary<int, Texture2D>();
            }
            return cache.textureDictionary;
        }

        void BuildNode(Node node, Transform parent)
        {
            GameObject nodeObject = new GameObject(string.IsNullOrEmpty(node.Name) ? "GLTFNode" : node.Name);
            nodeObject.transform.SetParent(parent, false);
            nodeObjects[node] = nodeObject;

            Num.Vector3 scale;
            Num.Quaternion rotation;
            Num.Vector3 translation;
            if (!Num.Matrix4x4.Decompose(node.LocalMatrix, out scale, out rotation, out translation))
            {
                scale = Num.Vector3.One;
                rotation = Num.Quaternion.Identity;
                translation = node.LocalMatrix.Translation;
            }
            nodeObject.transform.localPosition = ToUnityPosition(translation);
            nodeObject.transform.localRotation = ToUnityRotation(rotation);
            nodeObject.transform.localScale = new Vector3(scale.X, scale.Y, scale.Z);

            foreach (Node child in node.VisualChildren)
            {
                BuildNode(child, nodeObject.transform);
            }
        }

        /// <summary>
        /// After the whole tree exists, so that skins find their joints.
        /// </summary>
        void BuildMeshes(Node node)
        {
            if (node.Mesh != null)
            {
                GameObject nodeObject = nodeObjects[node];
                List<UnityEngine.Material> meshMaterials = new List<UnityEngine.Material>();
                Mesh mesh = BuildMesh(node.Mesh, meshMaterials);
                if (mesh != null)
                {
                    if (node.Skin != null)
                    {
                        SkinnedMeshRenderer skinned = nodeObject.AddComponent<SkinnedMeshRenderer>();
                        Transform[] bones = new Transform[node.Skin.JointsCount];
                        Matrix4x4[] bindposes = new Matrix4x4[bones.Length];
                        for (int i = 0; i < bones.Length; i++)
                        {
                            (Node joint, Num.Matrix4x4 inverseBind) = node.Skin.GetJoint(i);
                            GameObject jointObject;
                            bones[i] = nodeObjects.TryGetValue(joint, out jointObject) ? jointObject.transform : null;
                            bindposes[i] = ToUnityMatrix(inverseBind);
                        }
                        // This stub sets bind poses but never fills the mesh's bone weights from
                        // the JOINTS_0 and WEIGHTS_0 attributes, unlike UnityGLTF, which reads
                        // them into the skinned mesh.
                        mesh.bindposes = bindposes;
                        skinned.sharedMesh = mesh;
                        skinned.bones = bones;
                        skinned.rootBone = node.Skin.Skeleton != null && nodeObjects.ContainsKey(node.Skin.Skeleton) ? nodeObjects[node.Skin.Skeleton].transform : (bones.Length > 0 ? bones[0] : null);
                        skinned.sharedMaterials = meshMaterials.ToArray();
                    }
                    else
                    {
                        nodeObject.AddComponent<MeshFilter>().sharedMesh = mesh;
                        nodeObject.AddComponent<MeshRenderer>().sharedMaterials = meshMaterials.ToArray();
                    }
                }
            }
            foreach (Node child in node.VisualChildren)
            {
                BuildMeshes(child);
            }
        }

        /// <summary>
        /// One Unity mesh for the glTF mesh: its triangle primitives become submeshes, one
        /// material each. Null when the mesh has no triangles.
        /// </summary>
        Mesh BuildMesh(SharpGLTF.Schema2.Mesh gltfMesh, List<UnityEngine.Material> meshMaterials)
        {
            List<Vector3> vertices = new List<Vector3>();
            List<Vector3> normals = new List<Vector3>();
            List<Vector2> uvs = new List<Vector2>();
            List<Color> colors = new List<Color>();
            List<int[]> submeshes = new List<int[]>();
            bool hasNormals = true;
            bool hasUvs = true;
            bool hasColors = false;

            foreach (MeshPrimitive primitive in gltfMesh.Primitives)
            {
                Accessor positions = primitive.GetVertexAccessor("POSITION");
                if (positions == null)
                {
                    continue;
                }
                int[] triangles = primitive.GetTriangleIndices().SelectMany(t => new[] { t.A, t.C, t.B }).ToArray();
                if (triangles.Length == 0)
                {
                    continue;
                }

                int first = vertices.Count;
                foreach (Num.Vector3 p in positions.AsVector3Array())
                {
                    vertices.Add(ToUnityPosition(p));
                }

                Accessor normalAccessor = primitive.GetVertexAccessor("NORMAL");
                hasNormals &= normalAccessor != null;
                if (normalAccessor != null)
                {
                    foreach (Num.Vector3 n in normalAccessor.AsVector3Array())
                    {
                        normals.Add(ToUnityPosition(n));
                    }
                }

                // Only the first UV set is read here, and TANGENT is not read at all, unlike
                // UnityGLTF, which also imports further TEXCOORD sets and tangents into the Unity
                // mesh.
                Accessor uvAccessor = primitive.GetVertexAccessor("TEXCOORD_0");
                hasUvs &= uvAccessor != null;
                if (uvAccessor != null)
                {
                    foreach (Num.Vector2 uv in uvAccessor.AsVector2Array())
                    {
                        uvs.Add(new Vector2(uv.X, 1f - uv.Y));
                    }
                }

                Accessor colorAccessor = primitive.GetVertexAccessor("COLOR_0");
                if (colorAccessor != null)
                {
                    // Earlier primitives without colours are white.
                    while (colors.Count < first)
                    {
                        colors.Add(Color.white);
                    }
                    foreach (Num.Vector4 c in colorAccessor.AsColorArray(1f))
                    {
                        colors.Add(new Color(c.X, c.Y, c.Z, c.W));
                    }
                    hasColors = true;
                }
                while (hasColors && colors.Count < vertices.Count)
                {
                    colors.Add(Color.white);
                }

                submeshes.Add(triangles.Select(i => i + first).ToArray());
                meshMaterials.Add(GetMaterial(primitive.Material));
            }

            if (submeshes.Count == 0)
            {
                return null;
            }

            Mesh mesh = new Mesh();
            mesh.name = string.IsNullOrEmpty(gltfMesh.Name) ? "GLTFMesh" : gltfMesh.Name;
            mesh.vertices = vertices.ToArray();
            if (hasNormals)
            {
                mesh.normals = normals.ToArray();
            }
            if (hasUvs)
            {
                mesh.uv = uvs.ToArray();
            }
            if (hasColors)
            {
                mesh.colors = colors.ToArray();
            }
            mesh.subMeshCount = submeshes.Count;
            for (int i = 0; i < submeshes.Count; i++)
            {
                mesh.SetTriangles(submeshes[i], i);
            }
            mesh.RecalculateBounds();
            return mesh;
        }

        UnityEngine.Material GetMaterial(SharpGLTF.Schema2.Material gltfMaterial)
        {
            UnityEngine.Material material;
            if (gltfMaterial != null && materials.TryGetValue(gltfMaterial, out material))
            {
                return material;
            }

            material = new UnityEngine.Material(Shader.Find(CustomShaderName ?? "Standard"));
            if (gltfMaterial == null)
            {
                material.name = "Default";
                return material;
            }
            material.name = string.IsNullOrEmpty(gltfMaterial.Name) ? "Material" + gltfMaterial.LogicalIndex : gltfMaterial.Name;

            MaterialChannel? baseColor = gltfMaterial.FindChannel("BaseColor") ?? gltfMaterial.FindChannel("Diffuse");
            if (baseColor.HasValue)
            {
                Num.Vector4 c = baseColor.Value.Color;
                material.SetColor("_Color", new Color(c.X, c.Y, c.Z, c.W));
                SetTexture(material, "_MainTex", baseColor.Value);
            }
            MaterialChannel? metallicRoughness = gltfMaterial.FindChannel("MetallicRoughness");
            if (metallicRoughness.HasValue)
            {
                material.SetFloat("_Metallic", metallicRoughness.Value.GetFactor("MetallicFactor"));
                material.SetFloat("_Glossiness", 1f - metallicRoughness.Value.GetFactor("RoughnessFactor"));
                SetTexture(material, "_MetallicGlossMap", metallicRoughness.Value);
            }
            MaterialChannel? normal = gltfMaterial.FindChannel("Normal");
            if (normal.HasValue)
            {
                SetTexture(material, "_BumpMap", normal.Value);
            }
            MaterialChannel? occlusion = gltfMaterial.FindChannel("Occlusion");
            if (occlusion.HasValue)
            {
                SetTexture(material, "_OcclusionMap", occlusion.Value);
            }
            MaterialChannel? emissive = gltfMaterial.FindChannel("Emissive");
            if (emissive.HasValue)
            {
                Num.Vector4 e = emissive.Value.Color;
                material.SetColor("_EmissionColor", new Color(e.X, e.Y, e.Z, 1f));
                SetTexture(material, "_EmissionMap", emissive.Value);
            }
            // The Standard shader's rendering modes: 0 opaque, 1 cutout, 3 transparent.
            if (gltfMaterial.Alpha == SharpGLTF.Schema2.AlphaMode.MASK)
            {
                material.SetFloat("_Mode", 1f);
                material.SetFloat("_Cutoff", gltfMaterial.AlphaCutoff);
                material.EnableKeyword("_ALPHATEST_ON");
                material.renderQueue = 2450;
            }
            else if (gltfMaterial.Alpha == SharpGLTF.Schema2.AlphaMode.BLEND)
            {
                material.SetFloat("_Mode", 3f);
                material.EnableKeyword("_ALPHAPREMULTIPLY_ON");
                material.renderQueue = 3000;
            }
            else
            {
                material.SetFloat("_Mode", 0f);
            }

            materials[gltfMaterial] = material;
            return material;
        }

        void SetTexture(UnityEngine.Material material, string property, MaterialChannel channel)
        {
            if (channel.Texture == null || channel.Texture.PrimaryImage == null)
            {
                return;
            }
            SharpGLTF.Schema2.Image image = channel.Texture.PrimaryImage;
            Texture2D texture;
            if (!textures.TryGetValue(image.LogicalIndex, out texture) || texture == null)
            {
                // The glTF sampler's wrap and filter modes are not applied to the texture here,
                // unlike UnityGLTF, which sets them on each texture it builds.
                texture = new Texture2D(2, 2);
                texture.name = string.IsNullOrEmpty(image.Name) ? "Texture" + image.LogicalIndex : image.Name;
                if (!texture.LoadImage(image.Content.Content.ToArray()))
                {
                    Debug.LogWarning("glTF image " + texture.name + " of " + gltfFileName + " (" + resId + ") can't be decoded");
                }
                textures[image.LogicalIndex] = texture;
            }
            material.SetTexture(property, texture);
        }

        /// <summary>
        /// Each glTF animation becomes a legacy clip on the root's Animation, named as in the file,
        /// as long as its last key; the first is the default clip.
        /// </summary>
        void BuildAnimations(ModelRoot model, GameObject scene)
        {
            if (model.LogicalAnimations.Count == 0)
            {
                return;
            }
            UnityEngine.Animation animation = scene.AddComponent<UnityEngine.Animation>();
            foreach (SharpGLTF.Schema2.Animation gltfAnimation in model.LogicalAnimations)
            {
                // Each clip here carries only its name, length and loop mode, with no curves,
                // unlike UnityGLTF, which turns each animation channel's keys into curves on the
                // clip.
                AnimationClip clip = new AnimationClip();
                clip.name = string.IsNullOrEmpty(gltfAnimation.Name) ? "animation:" + gltfAnimation.LogicalIndex : gltfAnimation.Name;
                clip.legacy = true;
                clip.wrapMode = UnityEngine.WrapMode.Loop;
                clip.length = gltfAnimation.Duration;
                animation.AddClip(clip, clip.name);
                if (animation.clip == null)
                {
                    animation.clip = clip;
                }
            }
        }

        /// <summary>
        /// Moves the root's children so the box around every mesh is centred on the root.
        /// </summary>
        static void Recenter(GameObject scene)
        {
            Renderer[] renderers = scene.GetComponentsInChildren<Renderer>();
            if (renderers.Length == 0)
            {
                return;
            }
            Bounds bounds = renderers[0].bounds;
            for (int i = 1; i < renderers.Length; i++)
            {
                bounds.Encapsulate(renderers[i].bounds);
            }
            Vector3 offset = scene.transform.InverseTransformPoint(bounds.center);
            foreach (Transform child in scene.transform)
            {
                child.localPosition -= offset;
            }
        }

        // glTF is right-handed and Unity left-handed: the X axis is mirrored.
        static Vector3 ToUnityPosition(Num.Vector3 v)
        {
            return new Vector3(-v.X, v.Y, v.Z);
        }

        static Quaternion ToUnityRotation(Num.Quaternion q)
        {
            return new Quaternion(q.X, -q.Y, -q.Z, q.W);
        }

        static Matrix4x4 ToUnityMatrix(Num.Matrix4x4 m)
        {
            // System.Numerics stores row vectors (translation in M41..M43); Unity column vectors.
            // Mirroring X on both sides negates the terms that mix X with Y or Z.
            Matrix4x4 u = new Matrix4x4();
            u.m00 = m.M11;  u.m01 = -m.M21; u.m02 = -m.M31; u.m03 = -m.M41;
            u.m10 = -m.M12; u.m11 = m.M22;  u.m12 = m.M32;  u.m13 = m.M42;
            u.m20 = -m.M13; u.m21 = m.M23;  u.m22 = m.M33;  u.m23 = m.M43;
            u.m30 = -m.M14; u.m31 = m.M24;  u.m32 = m.M34;  u.m33 = m.M44;
            return u;
        }
    }
}
