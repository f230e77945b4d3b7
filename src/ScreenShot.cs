/*
 * Captures a square region of the screen, centred but shifted by a given offset, into a new
 * texture that is resized to the requested size and passed to a callback. When the outline effect
 * has a render texture, the capture reads from it; otherwise it reads from the screen at the end
 * of the frame.
 */
using UnityEngine;
using System;
using System.Collections;

public class ScreenShot : MonoBehaviour
{
    /// <summary>
    /// When set, the capture waits one frame before reading.
    /// </summary>
    public bool isNeedWaitGLDisable = true;

    Texture2D screenshot;

    /// <summary>
    /// 截取部分截图
    /// </summary>
    /// <param name="center">中心点</param>
    /// <param name="width">尺寸大小</param>
    /// <param name="height">尺寸大小</param>
    /// <param name="callback">回调</param>
    public void TakeSnapShot(Vector2 center, int width, int height, Action<Texture2D> callback)
    {
        StartCoroutine(Shot(center, width, height, () =>
        {
            // The callback receives the shared field, which Shot sets to this request's own
            // texture just before invoking it.
            callback?.Invoke(screenshot);
        }));
    }

    IEnumerator Shot(Vector2 center, int width, int height, Action callback)
    {
        if (isNeedWaitGLDisable)
        {
            yield return null;
        }

        // The square side is the smaller of two screen-based sizes: at 1920×1080 these are
        // 300+1120·0.96=1375.2 and 300+480·50/48=800, so 800 pixels are captured.
        float minWH = 300f + (Screen.width - 800) * 48f / 50f;
        float maxWH = 300f + (Screen.height - 600) * 50f / 48f;
        float finalSize = minWH > maxWH ? maxWH : minWH;

        screenshot = new Texture2D((int)finalSize, (int)finalSize, TextureFormat.ARGB32, true);
        var ownShot = screenshot;

        var rtTemp = Engine.OutlineEffectMaterial.Instance.distRenderTexture;
        if (rtTemp != null)
        {
            var saveTarget = RenderTexture.active;
            RenderTexture.active = rtTemp;
            float oneUnit = (float)Screen.height * 0.01f;
            // The region sits one hundredth of the screen height below true centre; at 1920×1080
            // with a zero offset it starts at (560, 129.2).
            screenshot.ReadPixels(new Rect(Screen.width / 2 - finalSize / 2 + center.x, Screen.height / 2 - finalSize / 2 - (oneUnit) + center.y, finalSize, finalSize), 0, 0);

            screenshot.Apply();
            TextureScale.Bilinear(screenshot, width, height);

            // Restores the render texture that was active before the read.
            RenderTexture.active = saveTarget;
        }
        else
        {
            yield return new WaitForEndOfFrame();
            // Another call may have replaced the shared field during the wait, so this request's
            // own texture is put back before reading.
            screenshot = ownShot;

            float oneUnit = (float)Screen.height * 0.01f;
            screenshot.ReadPixels(new Rect(Screen.width / 2 - finalSize / 2 + center.x, Screen.height / 2 - finalSize / 2 - (oneUnit) + center.y, finalSize, finalSize), 0, 0);

            screenshot.Apply();
            TextureScale.Bilinear(screenshot, width, height);
        }

        callback.Invoke();
    }
}
