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

    /// <summary>
    /// Every call creates a new GameObject at the origin, so each call to ToUnityWorldSpace adds
    /// one more object to the scene.
    /// </summary>
    public static Transform GetRootScene() {
        return new GameObject().transform;
    }
}
