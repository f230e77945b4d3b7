/*
 * Types for binary glTF chunks: ChunkInfo records where a chunk starts, its length and its format,
 * and IGLTFObject exposes its root.
 */
namespace GLTF
{
    public enum ChunkFormat : uint
    {
        JSON = 1313821514u,
        BIN = 5130562u,
    }

    public struct ChunkInfo
    {
        public long StartPosition;
        public uint Length;
        public ChunkFormat Type;
    }

    public interface IGLTFObject
    {
        GLTF.Schema.GLTFRoot Root { get; }
    }
}
