// Stand-in for the Unity engine (UnityEngine.Profiling): Profiler. The size of an object is
// reckoned from the data it holds (pixels, vertices, samples); other objects count a fixed
// overhead.
namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        private const long ObjectOverhead = 256;

        public static long GetRuntimeMemorySizeLong(Object o)
        {
            if (o == null)
            {
                return 0;
            }
            if (o is Texture t)
            {
                return ObjectOverhead + 4L * t.width * t.height;
            }
            if (o is Mesh m)
            {
                // position, normal, tangent, colour and uv per vertex, and the indices.
                long indices = 0;
                for (int i = 0; i < m.subMeshCount; i++)
                {
                    indices += m.GetIndices(i).Length;
                }
                return ObjectOverhead + 60L * m.vertexCount + 4L * indices;
            }
            if (o is AudioClip a)
            {
                return ObjectOverhead + 4L * a.samples * a.channels;
            }
            return ObjectOverhead;
        }
    }
}
