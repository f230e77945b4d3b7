// Stand-in for GLTFSerialization (part of UnityGLTF): GLTF.Schema.GLTFRoot, the parsed glTF
// document, here the model that SharpGLTF read.
using SharpGLTF.Schema2;

namespace GLTF.Schema
{
    public class GLTFRoot
    {
        public GLTFRoot(ModelRoot model)
        {
            Model = model;
        }

        public ModelRoot Model { get; private set; }
    }
}
