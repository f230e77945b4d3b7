using Garmetor.Data;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Static helpers for mapping positions from the root scene into Unity world space.
/// </summary>
public class BlocklyUtil
{
    public static Vector3 ToUnityWorldSpace(Vector3 pos)
    {
        Transform rootScene = GetRootScene();
        return rootScene.TransformPoint(pos);
    }

    private static Transform cachedRootScene;

    /// <summary>
    /// Creates a GameObject at the origin on first use (or after it was destroyed) and reuses it
    /// on later calls.
    /// </summary>
    public static Transform GetRootScene() {
        if (cachedRootScene == null)
            cachedRootScene = new GameObject().transform;
        return cachedRootScene;
    }
}
