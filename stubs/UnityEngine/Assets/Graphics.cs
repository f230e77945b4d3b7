// Stand-in for the Unity engine (UnityEngine): GL and Graphics (calls accepted, nothing drawn;
// Blit copies a Texture2D's pixels into a RenderTexture) and RenderSettings (values held).
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>
    /// Unity's GL draws immediate-mode geometry and keeps a matrix stack; every method here has an
    /// empty body, so nothing is drawn and no matrix is kept.
    /// </summary>
    public static class GL
    {
        public const int LINES = 1;
        public const int LINE_STRIP = 2;
        public const int QUADS = 7;

        public static void PushMatrix()
        {
        }

        public static void PopMatrix()
        {
        }

        public static void MultMatrix(Matrix4x4 m)
        {
        }

        public static void Begin(int mode)
        {
        }

        public static void End()
        {
        }

        public static void Color(Color c)
        {
        }

        public static void Vertex(Vector3 v)
        {
        }

        public static void Vertex3(float x, float y, float z)
        {
        }
    }

    public static class Graphics
    {
        public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix)
        {
        }

        // A Texture2D's pixels are copied in, scaled to the destination's size (nearest pixel); any other
        // source leaves nothing to read back.
        public static void Blit(Texture source, RenderTexture dest)
        {
            // Unity accepts a null dest and then draws to the screen; here a null dest throws a
            // NullReferenceException when dest.Pixels or dest.width is read.
            Texture2D tex = source as Texture2D;
            if (tex == null || tex.width == 0 || tex.height == 0)
            {
                dest.Pixels = null;
                return;
            }
            Color[] pixels = new Color[dest.width * dest.height];
            for (int y = 0; y < dest.height; y++)
            {
                int sy = y * tex.height / dest.height;
                for (int x = 0; x < dest.width; x++)
                {
                    int sx = x * tex.width / dest.width;
                    pixels[y * dest.width + x] = tex.GetPixel(sx, sy);
                }
            }
            dest.Pixels = pixels;
        }
    }

    public static class RenderSettings
    {
        public static Material skybox { get; set; }
        public static Color subtractiveShadowColor { get; set; } = new Color(0.42f, 0.478f, 0.627f, 1f);
        public static AmbientMode ambientMode { get; set; } = AmbientMode.Skybox;
        public static Color ambientLight { get; set; } = new Color(0.212f, 0.227f, 0.259f, 1f);
        public static DefaultReflectionMode defaultReflectionMode { get; set; } = DefaultReflectionMode.Skybox;
        public static Cubemap customReflection { get; set; }
        public static float reflectionIntensity { get; set; } = 1f;
        public static int reflectionBounces { get; set; } = 1;
    }
}
