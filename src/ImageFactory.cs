/*
 * Resizes textures to a target box while keeping their aspect ratio, either fitting wholly inside
 * it or covering it and optionally cropping the overflow from the centre. Every resize goes
 * through TextureScale.Point. The code reads the texture's width and height again afterwards, so
 * it relies on that call resizing the passed texture in place. The RawImage overload fits first
 * and then sizes the rect to the fitted texture.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public static class ImageFactory {
    /// <summary>
    /// The texture is resized in place before being assigned, so the caller's Texture2D changes
    /// size too.
    /// </summary>
    public static void FitSizeTo(RawImage _targetRawImage, Texture2D _inputTexture, Vector2 _targetSize, float _fixSizeValue, Color _objColor) {
        FitSizeTo(_inputTexture, _targetSize);

        //處理RawImage的長寬超出DivMaster的部份
        Vector2 imageSize = new Vector2(_inputTexture.width * _fixSizeValue, _inputTexture.height * _fixSizeValue);
        RectTransform DivRectTransform = _targetRawImage.GetComponentInParent<RectTransform>();
        // Each offset is half the difference between the scaled texture and the box. Example: a
        // texture fitted to 400x300 with _fixSizeValue 1 in a 400x400 box gives offsetMax (0, -50)
        // and offsetMin (0, 50), pulling the rect in by 50 units at top and bottom.
        DivRectTransform.offsetMax = new Vector2((imageSize.x - _targetSize.x) / 2, (imageSize.y - _targetSize.y) / 2);
        DivRectTransform.offsetMin = new Vector2((imageSize.x - _targetSize.x) / 2, (imageSize.y - _targetSize.y) / 2) * -1;
        _inputTexture.wrapMode = TextureWrapMode.Clamp;
        _targetRawImage.texture = _inputTexture;
        _targetRawImage.color = _objColor;
    }

    /// <summary>
    /// Fits inside the box: the side whose ratio is tighter matches the box and the other side
    /// follows the texture's ratio. Example: 800x400 (ratio 2) into 300x300 (ratio 1) takes the
    /// second branch, giving 300x150.
    /// </summary>
    public static void FitSizeTo(Texture2D _inputTexture, Vector2 _targetSize) {
        Vector2 bestFitSize = new Vector2(0, 0);
        //先判斷是圖片的長寬比是不是需要改的目標比例
        float scale_dimension = (float)_inputTexture.width / (float)_inputTexture.height;
        float convention_dimension = _targetSize.x / _targetSize.y;
        if (convention_dimension > scale_dimension) //輸出框比原圖更寬
            bestFitSize = new Vector2(_inputTexture.width * _targetSize.y / _inputTexture.height, _targetSize.y);
        else if (convention_dimension < scale_dimension) //輸出框比原圖更高
            bestFitSize = new Vector2(_targetSize.x, _inputTexture.height * _targetSize.x / _inputTexture.width);
        else
            bestFitSize = new Vector2(_targetSize.x, _targetSize.y);
        TextureScale.Point(_inputTexture, Mathf.RoundToInt(bestFitSize.x), Mathf.RoundToInt(bestFitSize.y));
    }

    /// <summary>
    /// Stretches to exactly the given size, rounded to whole pixels, ignoring the aspect ratio.
    /// </summary>
    public static void ResizeTo(Texture2D _inputTexture, Vector2 _targetSize) {
        TextureScale.Point(_inputTexture, Mathf.RoundToInt(_targetSize.x), Mathf.RoundToInt(_targetSize.y));
    }

    //此函式會根據原圖片的長寬比，由原圖的短邊自動求出目標尺寸的長邊，實現等比縮放
    public static Texture2D OverflowSizeTo(Texture2D inputTexture, Vector2 targetSize, Color inputColor, bool cutOutside = false) {
        Vector2 bestFitSize = new Vector2(0, 0);
        //先判斷是圖片的長寬比是不是需要改的目標比例
        float scale_dimension = (float)inputTexture.width / (float)inputTexture.height;
        float convention_dimension = targetSize.x / targetSize.y;
        // Example: 800x400 into 300x300 takes the second branch and scales to 600x300, which
        // covers the box; with cutOutside, the 300 extra columns are trimmed 150 from each side.
        if (convention_dimension > scale_dimension) //輸出框比原圖更寬
            bestFitSize = new Vector2(targetSize.x, targetSize.x / scale_dimension);
        else if (convention_dimension < scale_dimension) //輸出框比原圖更高
            bestFitSize = new Vector2(targetSize.y * scale_dimension, targetSize.y);
        else
            bestFitSize = new Vector2(targetSize.x, targetSize.y);

        //調整圖片尺寸
        TextureScale.Point(inputTexture, Mathf.RoundToInt(bestFitSize.x), Mathf.RoundToInt(bestFitSize.y));

        if (cutOutside) {
            inputTexture = ImageFactory.OverflowCutOutSide(inputTexture, targetSize);
        }
        return inputTexture;
    }

    /// <summary>
    /// Chooses which axis to trim by which dimension already equals the target exactly; if neither
    /// does, the flag stays false and columns are trimmed.
    /// </summary>
    public static Texture2D OverflowCutOutSide(Texture2D inputTexture, Vector2 targetSize) {
        bool HorizontalCut = false;
        //黑邊在水平燈邊
        if (inputTexture.width == targetSize.x) {
            HorizontalCut = true;
        }
        //黑邊再垂直兩邊
        else if (inputTexture.height == targetSize.y) {
            HorizontalCut = false;
        }
      

        Texture2D clipTexture = new Texture2D(Mathf.RoundToInt(targetSize.x), Mathf.RoundToInt(targetSize.y));
        if (HorizontalCut) {
            // Each i maps to x = i % width and y = i / width of the target, reading the source row
            // shifted by half the height excess. For a 300x600 source into 300x300 the shift is
            // 150, so rows 150 to 449 are kept.
            for (int i = 0; i < clipTexture.width * clipTexture.height; i++) {
                int addHeight = (int)(inputTexture.height - targetSize.y) / 2;
                UnityEngine.Color tempPixelColor = inputTexture.GetPixel((i) % Mathf.RoundToInt(targetSize.x), (i) / Mathf.RoundToInt(targetSize.x) + addHeight);
                clipTexture.SetPixel((i) % Mathf.RoundToInt(targetSize.x), (i) / Mathf.RoundToInt(targetSize.x), tempPixelColor);
            }
        }
        else {
            for (int i = 0; i < clipTexture.width * clipTexture.height; i++) {
                int addWidth = (int)(inputTexture.width - targetSize.x) / 2;
                UnityEngine.Color tempPixelColor = inputTexture.GetPixel((i) % Mathf.RoundToInt(targetSize.x) + addWidth, (i) / Mathf.RoundToInt(targetSize.x));
                clipTexture.SetPixel((i) % Mathf.RoundToInt(targetSize.x), (i) / Mathf.RoundToInt(targetSize.x), tempPixelColor);
            }
        }

        // Apply uploads the SetPixel changes; without it, the new texture would not show them when
        // rendered.
        clipTexture.Apply();

        // The input texture is destroyed, so callers, including OverflowSizeTo's callers, must use
        // only the returned texture from here on.
        UnityEngine.Object.Destroy(inputTexture);
        return clipTexture;
    }
}
