/*
 * Builds a new uncompressed texture from a metallic-gloss texture by moving its channels. It works
 * either all at once or spread across frames in a coroutine that calls back when done. Both paths
 * read the source with GetPixel, which needs a readable texture.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SketchfabMetalicTextureRemap : MonoBehaviour
{
    private Texture2D metallicTex;
    public (Texture2D, Texture2D) TextureFix(Texture2D tex)
    {
        metallicTex = new Texture2D(tex.width, tex.height, TextureFormat.ARGB32, false);
        for (var i = 0; i < tex.width; i++)
        {
            for (var j = 0; j < tex.height; j++)
            {
                var colorData = tex.GetPixel(i, j);
                // Red takes blue, green and blue take red, and alpha is 1 minus green. Example: (r
                // 0.2, g 0.8, b 1) becomes (1, 0.2, 0.2, 0.2).
                var newColorData = new Color(colorData.b, colorData.r, colorData.r, 1 - colorData.g);
                metallicTex.SetPixel(i, j, newColorData);
            }
        }
        metallicTex.Apply();
        return (metallicTex, metallicTex);
    }

    public void TextureFix(Texture2D tex, Action<Texture2D, Texture2D> callback){
        StartCoroutine(ColorFix(tex, callback));
    }

    IEnumerator ColorFix(Texture2D tex, Action<Texture2D, Texture2D> callback)
    {
        var metallicTex = new Texture2D(tex.width, tex.height, TextureFormat.ARGB32, false);
        for (var i = 0; i < tex.width; i++)
        {
            for (var j = 0; j < tex.height; j++)
            {
                var colorData = tex.GetPixel(i, j);
                var newColorData = new Color(colorData.b, colorData.r, colorData.r, 1 - colorData.g);
                metallicTex.SetPixel(i, j, newColorData);
            }
            // Yields once per column, so a texture 256 pixels wide takes 256 frames.
            yield return null;
        }
        metallicTex.Apply();
        callback(metallicTex, metallicTex);
    }
}
