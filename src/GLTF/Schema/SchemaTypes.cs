/*
 * Schema enums and helpers for glTF data: primitive draw modes, accessor and component types,
 * sampler filters and wrap modes, animation paths and interpolation. It also declares the
 * IExtension contract, which serializes to a JProperty and clones against a new root.
 */
using System.Runtime.InteropServices;
using Newtonsoft.Json.Linq;

namespace GLTF.Schema
{
    public enum AlphaMode
    {
        OPAQUE,
        MASK,
        BLEND,
    }

    /// <summary>
    /// Members with explicit numbers carry the integer codes found in glTF files, so a parsed
    /// integer can be cast straight to the enum.
    /// </summary>
    public enum BufferViewTarget
    {
        None = 0,
        ArrayBuffer = 34962,
        ElementArrayBuffer = 34963,
    }

    public enum CameraType
    {
        perspective,
        orthographic,
    }

    public enum DrawMode
    {
        Points,
        Lines,
        LineLoop,
        LineStrip,
        Triangles,
        TriangleStrip,
        TriangleFan,
    }

    public enum GLTFAccessorAttributeType
    {
        SCALAR,
        VEC2,
        VEC3,
        VEC4,
        MAT2,
        MAT3,
        MAT4,
    }

    public enum GLTFAnimationChannelPath
    {
        translation,
        rotation,
        scale,
        weights,
    }

    public enum GLTFComponentType
    {
        Byte = 5120,
        UnsignedByte = 5121,
        Short = 5122,
        UnsignedShort = 5123,
        UnsignedInt = 5125,
        Float = 5126,
    }

    public interface IExtension
    {
        JProperty Serialize();
        IExtension Clone(GLTFRoot root);
    }

    public enum InterpolationType
    {
        LINEAR,
        STEP,
        CATMULLROMSPLINE,
        CUBICSPLINE,
    }

    public enum MagFilterMode
    {
        None = 0,
        Nearest = 9728,
        Linear = 9729,
    }

    public enum MinFilterMode
    {
        None = 0,
        Nearest = 9728,
        Linear = 9729,
        NearestMipmapNearest = 9984,
        LinearMipmapNearest = 9985,
        NearestMipmapLinear = 9986,
        LinearMipmapLinear = 9987,
    }

    /// <summary>
    /// Every field sits at offset 0, so the struct holds a single array reference seen through
    /// several element types. Assigning any one field replaces what all the others return, so read
    /// it back through the field that matches the data stored.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct NumericArray
    {
        [FieldOffset(0)] public uint[] AsUInts;
        [FieldOffset(0)] public float[] AsFloats;
        [FieldOffset(0)] public GLTF.Math.Vector2[] AsVec2s;
        [FieldOffset(0)] public GLTF.Math.Vector3[] AsVec3s;
        [FieldOffset(0)] public GLTF.Math.Vector4[] AsVec4s;
        [FieldOffset(0)] public GLTF.Math.Matrix4x4[] AsMatrix4x4s;
        [FieldOffset(0)] public GLTF.Math.Color[] AsColors;
        [FieldOffset(0)] public GLTF.Math.Vector2[] AsTexcoords;
        [FieldOffset(0)] public GLTF.Math.Vector3[] AsVertices;
        [FieldOffset(0)] public GLTF.Math.Vector3[] AsNormals;
        [FieldOffset(0)] public GLTF.Math.Vector4[] AsTangents;
        [FieldOffset(0)] public uint[] AsTriangles;
    }

    public enum WrapMode
    {
        None = 0,
        ClampToEdge = 33071,
        MirroredRepeat = 33648,
        Repeat = 10497,
    }
}
