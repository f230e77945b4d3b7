// Stand-in for TextureScale (Unify Community wiki script): resizes a Texture2D in place, by nearest
// pixel (Point) or by bilinear filtering (Bilinear).
using System;
using UnityEngine;

public static class TextureScale
{
    public static void Point(Texture2D tex, int newWidth, int newHeight)
    {
        var width = tex.width;
        var height = tex.height;
        var source = tex.GetPixels();
        var result = new Color[newWidth * newHeight];
        for (var y = 0; y < newHeight; y++)
        {
            // The source pixel whose span holds the centre of the new one.
            var sourceY = Math.Min((int)((y + 0.5f) * height / newHeight), height - 1);
            for (var x = 0; x < newWidth; x++)
            {
                var sourceX = Math.Min((int)((x + 0.5f) * width / newWidth), width - 1);
                result[y * newWidth + x] = source[sourceY * width + sourceX];
            }
        }
        Replace(tex, newWidth, newHeight, result);
    }

    public static void Bilinear(Texture2D tex, int newWidth, int newHeight)
    {
        var width = tex.width;
        var height = tex.height;
        var source = tex.GetPixels();
        var result = new Color[newWidth * newHeight];
        // The first and last pixels of each row and column keep their places.
        var stepX = newWidth > 1 ? (width - 1f) / (newWidth - 1) : 0f;
        var stepY = newHeight > 1 ? (height - 1f) / (newHeight - 1) : 0f;
        for (var y = 0; y < newHeight; y++)
        {
            var sourceY = y * stepY;
            var y0 = Math.Min((int)sourceY, height - 1);
            var y1 = Math.Min(y0 + 1, height - 1);
            var ty = sourceY - y0;
            for (var x = 0; x < newWidth; x++)
            {
                var sourceX = x * stepX;
                var x0 = Math.Min((int)sourceX, width - 1);
                var x1 = Math.Min(x0 + 1, width - 1);
                var tx = sourceX - x0;
                var bottom = Color.Lerp(source[y0 * width + x0], source[y0 * width + x1], tx);
                var top = Color.Lerp(source[y1 * width + x0], source[y1 * width + x1], tx);
                result[y * newWidth + x] = Color.Lerp(bottom, top, ty);
            }
        }
        Replace(tex, newWidth, newHeight, result);
    }

    static void Replace(Texture2D tex, int newWidth, int newHeight, Color[] pixels)
    {
        tex.Reinitialize(newWidth, newHeight);
        tex.SetPixels(pixels);
        tex.Apply();
    }
}
