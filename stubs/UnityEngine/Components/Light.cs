// Stand-in for the Unity engine (UnityEngine): Light. It holds the values the code sets and reads,
// and lights nothing.
namespace UnityEngine
{
    // The order is the engine's (the light editor's dropdown indexes it).
    public enum LightType
    {
        Spot = 0,
        Directional = 1,
        Point = 2
    }

    public enum LightShadows
    {
        None = 0,
        Hard = 1,
        Soft = 2
    }

    public enum LightRenderMode
    {
        Auto = 0,
        ForcePixel = 1,
        ForceVertex = 2
    }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;

        public Color color { get; set; } = Color.white;

        public float intensity { get; set; } = 1f;

        public float range { get; set; } = 10f;

        public float spotAngle { get; set; } = 30f;

        public LightShadows shadows { get; set; } = LightShadows.None;

        public float shadowStrength { get; set; } = 1f;

        public float shadowBias { get; set; } = 0.05f;

        public float shadowNormalBias { get; set; } = 0.4f;

        public float shadowNearPlane { get; set; } = 0.2f;

        public LightRenderMode renderMode { get; set; } = LightRenderMode.Auto;

        public int cullingMask { get; set; } = -1;
    }
}
