// Stand-in for the Unity engine (UnityEngine): AssetBundle, the content of a downloaded asset
// bundle. Bundles are built by the Unity editor, so under the stand-in a bundle holds nothing.
namespace UnityEngine
{
    public sealed class AssetBundle : Object
    {
    }
}
