/*
 * Sizes and scales the 2D object area so a canvas of the current project orientation fits inside
 * the sampler rect, and switches between the 2D root and the 3D main area. Setup must run first:
 * it hooks the mode and orientation events, hands obj2DRoot and this rect to Engine, and applies
 * the current orientation once. Dispose removes both event handlers.
 */
using Garmetor.Data;
using UnityEngine;
using UnityEngine.UI;

public class Root2D : BasicUI
{
    public GameObject root;
    public GameObject mainArea;
    public GameObject obj2DRoot;
    public RectTransform sampler;
    public AspectRatioFitter aspectRatioFitter;

    public void Setup()
    {
        Engine.EngineStatus.OnModeChange += OnObjectTypeSwitch;
        Engine.EngineStatus.OnOrientationChange += OnCanvasModeChange;
        Engine.EngineObject.root2D = obj2DRoot;
        Engine.EngineHUD.thisRectTransform = transform as RectTransform;
        OnCanvasModeChange(Engine.EngineStatus.CurrentOrientation);
    }

    /// <summary>
    /// Exactly one of root and mainArea is active for the 2D and 3D modes; the layout is reapplied
    /// after the switch.
    /// </summary>
    public void OnObjectTypeSwitch(Engine.Mode mode)
    {
        root.SetActive(mode == Engine.Mode.Mode2D);
        mainArea.SetActive(mode == Engine.Mode.Mode3D);
        OnCanvasModeChange(Engine.EngineStatus.CurrentOrientation);
    }

    public override void Dispose()
    {
        Engine.EngineStatus.OnModeChange -= OnObjectTypeSwitch;
        Engine.EngineStatus.OnOrientationChange -= OnCanvasModeChange;
        
        base.Dispose();
    }

    public void OnCanvasModeChange(ProjectData.Orientation orientation)
    {
        // Aspect ratio is width over height, so 1080x1920 gives 0.5625.
        aspectRatioFitter.aspectRatio = (float) orientation.width / orientation.height;
        obj2DRoot.GetComponent<RectTransform>().sizeDelta = new Vector2(orientation.width, orientation.height);

        // Portrait fits the sampler's width and landscape fits its height. For example, 1080x1920
        // with a sampler 540 wide gives scale 0.5. A square orientation takes the height branch.
        if (orientation.height > orientation.width)
        {
            obj2DRoot.transform.localScale = Vector3.one * sampler.rect.size.x / orientation.width;
        }
        else
        {
            obj2DRoot.transform.localScale = Vector3.one * sampler.rect.size.y / orientation.height;
        }
    }
}
