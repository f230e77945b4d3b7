// Stand-in for the Unity engine: namespaces that scripts import (`using UnityEngine.Assertions;`,
// `UnityEngine.Serialization`, `UnityEngine.XR`) though they use nothing of them.
namespace UnityEngine.Assertions
{
    public static class Assert
    {
    }
}

namespace UnityEngine.Serialization
{
    public class FormerlySerializedAsAttribute : System.Attribute
    {
        public FormerlySerializedAsAttribute(string oldName)
        {
        }
    }
}

namespace UnityEngine.XR
{
    public static class XRSettings
    {
    }
}
