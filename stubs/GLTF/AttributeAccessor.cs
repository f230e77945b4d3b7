// Stand-in for GLTFSerialization (part of UnityGLTF): GLTF.AttributeAccessor. src/ only names the
// type (the animation sampler cache in src/UnityGLTF/Cache); the importer here reads accessors
// through SharpGLTF, so it carries no data of its own.
namespace GLTF
{
    public class AttributeAccessor
    {
    }
}
