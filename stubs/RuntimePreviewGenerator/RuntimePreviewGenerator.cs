// Stand-in for Runtime Preview Generator (yasirkula): it renders previews of materials and
// models; nothing is rendered here, so a preview is a texture of the asked size filled with the
// background colour.
using UnityEngine;

public static class RuntimePreviewGenerator
{
    public static Color BackgroundColor = new Color(0.3f, 0.3f, 0.3f, 1f);

    /// <summary>
    /// Extra space around the previewed object, as a fraction of its size (negative zooms in).
    /// </summary>
    public static float Padding;

    public static Vector3 PreviewDirection = new Vector3(-0.57735f, -0.57735f, -0.57735f);

    /// <summary>
    /// A preview of the material on the given primitive: a width by height texture of
    /// BackgroundColor.
    /// </summary>
    public static Texture2D GenerateMaterialPreview(Material material, PrimitiveType previewPrimitive, int width = 64, int height = 64)
    {
        Texture2D texture = new Texture2D(width, height);
        Color[] pixels = new Color[width * height];
        for (int i = 0; i < pixels.Length; i++)
        {
            pixels[i] = BackgroundColor;
        }
        texture.SetPixels(pixels);
        texture.Apply();
        return texture;
    }
}
