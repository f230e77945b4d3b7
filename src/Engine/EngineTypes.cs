/*
 * Enums and small contracts for the editor engine: tools, handle axes, pivot, selection, canvas
 * and mouse modes, windows and object kinds. IAnimationInfo tracks animation progress, and IGL
 * draws for a given culling mask.
 */
namespace Engine
{
    public delegate void AnimationCallback<TValue>(TValue value, float t, bool completed);

    public enum BoxSelectionMethod
    {
        looseFitting,
        boundsCenter,
        tansformCenter,
    }

    public enum CurveType
    {
        Line,
        Square,
        Circle,
        Elliptical,
    }

    public enum EditMode
    {
        Element,
        Behaviour,
    }

    public enum EngineCanvasMode
    {
        selectMode,
        dragMode,
        rotateMode,
    }

    /// <summary>
    /// x, y and z each take their own bit, and each pair is the sum of its parts: xz = x | z = 1 |
    /// 4 = 5. A test such as (axis &amp; EngineHandleAxis.x) != 0 therefore tells whether a handle
    /// includes x. screen, free and snap use the higher bits 8, 16 and 32, so they can be combined
    /// with the axis bits without clashing.
    /// </summary>
    public enum EngineHandleAxis
    {
        none = 0,
        x = 1,
        y = 2,
        z = 4,
        xy = 3,
        xz = 5,
        yz = 6,
        screen = 8,
        free = 16,
        snap = 32,
    }

    public enum EngineHandleType
    {
        @record,
        position,
        rotation,
        scale,
    }

    public enum EnginePivotMode
    {
        center,
        pivot,
    }

    public enum EnginePivotRotation
    {
        local,
        @global,
    }

    public enum EngineSelectMode
    {
        single,
        multiple,
        range,
    }

    public enum EngineTool
    {
        none,
        move,
        rotate,
        scale,
        select,
        pointLight,
        directionalLight,
        spotLight,
    }

    /// <summary>
    /// currentProgress has a setter, unlike duration and inProgress, so callers can move the
    /// progress directly as well as read it.
    /// </summary>
    public interface IAnimationInfo
    {
        float duration { get; }
        float currentProgress { get; set; }
        bool inProgress { get; }
        void ResetAnimation();
    }

    public interface IGL
    {
        void Draw(int cullingMask);
    }

    public enum Mode
    {
        Mode2D,
        Mode3D,
    }

    public enum MouseMode
    {
        selectMode,
        moveMode,
        rotateMode,
        resizeMode,
    }

    public enum ObjectType
    {
        undefined,
        Type2D,
        Type3D,
        Light,
    }

    public enum SkyboxMode
    {
        Color,
        Texture,
        Video,
    }

    public enum ViewAspect
    {
        First,
        Third,
    }

    public enum Window
    {
        Main,
        LeftPanel,
        RightPanel,
        ScenePanel,
        HeadPanel,
        UGUI,
        Popup,
        Blockly,
        None,
    }
}
