/*
 * Import triangle and vertex counts, plus a frame-to-floats conversion delegate.
 */
namespace UnityGLTF
{
    public struct ImportStatistics
    {
        public long TriangleCount;
        public long VertexCount;
    }

    public delegate float[] ValuesConvertion(GLTF.Schema.NumericArray data, int frame);
}
