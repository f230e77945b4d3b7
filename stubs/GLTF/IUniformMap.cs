// Stand-in for UnityGLTF: IUniformMap, the base of the material maps in src/UnityGLTF/MaterialMapping.cs.
namespace UnityGLTF
{
    public interface IUniformMap
    {
    }
}
