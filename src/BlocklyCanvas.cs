/*
 * Singleton component that caches its own Transform in Awake as canvas.
 */
using UnityEngine;
using UnityEngine.UI;

public class BlocklyCanvas : UToolbox.MonoSingleton<BlocklyCanvas>
{
    public Transform canvas { get; private set; }

    void Awake()
    {
        canvas = GetComponent<Transform>();
    }
}
