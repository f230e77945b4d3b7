// Stand-in for the Unity engine (UnityEngine): Renderer and its kinds, and MeshFilter. They hold
// materials, meshes, sprites and settings and draw nothing. Material and mesh instancing works as
// in the engine: reading `material`/`materials`/`mesh` gives this renderer's own copy, made once.
using System;
using System.Runtime.CompilerServices;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        // Which renderer made each material copy (a copy of the object shares them, and makes
        // its own on first read, as in the engine).
        private static readonly ConditionalWeakTable<Material, Renderer> owners = new ConditionalWeakTable<Material, Renderer>();

        private Material[] shared = new Material[0];

        public bool enabled { get; set; } = true;

        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

        public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;

        public Material sharedMaterial
        {
            get { return shared.Length > 0 ? shared[0] : null; }
            set
            {
                if (shared.Length == 0)
                {
                    shared = new Material[1];
                }
                shared[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])shared.Clone(); }
            set { shared = value != null ? (Material[])value.Clone() : new Material[0]; }
        }

        public Material material
        {
            get
            {
                if (shared.Length == 0 || shared[0] == null)
                {
                    return null;
                }
                return Own(0);
            }
            set { sharedMaterial = value; }
        }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < shared.Length; i++)
                {
                    if (shared[i] != null)
                    {
                        Own(i);
                    }
                }
                return (Material[])shared.Clone();
            }
            set { sharedMaterials = value; }
        }

        // The world box of what the renderer draws; with nothing to draw, a point at the object.
        public virtual Bounds bounds
        {
            get { return new Bounds(transform.position, Vector3.zero); }
        }

        // Replaces the shared material at index by this renderer's own copy (once).
        private Material Own(int index)
        {
            Material m = shared[index];
            Renderer owner;
            if (!owners.TryGetValue(m, out owner) || !ReferenceEquals(owner, this))
            {
                Material copy = new Material(m);
                copy.name = m.name + " (Instance)";
                owners.AddOrUpdate(copy, this);
                shared[index] = copy;
                m = copy;
            }
            return m;
        }

        // The world box around a local box, through the object's transform.
        internal Bounds WorldBounds(Bounds local)
        {
            Matrix4x4 m = transform.localToWorldMatrix;
            Vector3 e = local.extents;
            Bounds b = new Bounds(m.MultiplyPoint(local.center), Vector3.zero);
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
                b.Encapsulate(m.MultiplyPoint(local.center + corner));
            }
            return b;
        }
    }

    public class MeshFilter : Component
    {
        private static readonly ConditionalWeakTable<Mesh, MeshFilter> owners = new ConditionalWeakTable<Mesh, MeshFilter>();

        public Mesh sharedMesh { get; set; }

        // This filter's own copy of the shared mesh (made once); setting it sets the shared mesh.
        public Mesh mesh
        {
            get
            {
                MeshFilter owner;
                if (sharedMesh == null)
                {
                    sharedMesh = new Mesh();
                    owners.AddOrUpdate(sharedMesh, this);
                }
                else if (!owners.TryGetValue(sharedMesh, out owner) || !ReferenceEquals(owner, this))
                {
                    Mesh copy = Object.Instantiate(sharedMesh);
                    copy.name = sharedMesh.name + " Instance";
                    owners.AddOrUpdate(copy, this);
                    sharedMesh = copy;
                }
                return sharedMesh;
            }
            set
            {
                sharedMesh = value;
                if (value != null)
                {
                    owners.AddOrUpdate(value, this);
                }
            }
        }
    }

    public class MeshRenderer : Renderer
    {
        public override Bounds bounds
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                return filter != null && filter.sharedMesh != null ? WorldBounds(filter.sharedMesh.bounds) : base.bounds;
            }
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }

        public Transform[] bones { get; set; } = new Transform[0];

        public Transform rootBone { get; set; }

        public override Bounds bounds
        {
            get { return sharedMesh != null ? WorldBounds(sharedMesh.bounds) : base.bounds; }
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }

        public Color color { get; set; } = Color.white;

        public override Bounds bounds
        {
            get { return sprite != null ? WorldBounds(sprite.bounds) : base.bounds; }
        }
    }
}
