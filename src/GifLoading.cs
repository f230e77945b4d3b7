/*
 * Plays a frame-by-frame loading animation on a RawImage while spinning this object about its Y
 * axis. Setup resets the wait timer, sizes the image to the first texture and, when autoShow is
 * set, activates the object and starts a coroutine that steps through the textures. Enabling the
 * object runs Setup with its defaults. The coroutine stops once 360 seconds of frame time have
 * built up.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GifLoading : MonoBehaviour {
	private const float maxWaitingTime = 360.0f; // 전체 로딩 체크 최대 제한

    public RawImage loadingIcon;
    public Texture[] loadingIconAnimTex;
    float loadingIconPlaySpd;

    float waitingElapsedTime;
    int lastTexIdx = -1;
    void OnEnable() {
        Setup(true);
    }

    void Update() {
        this.transform.Rotate(new Vector3(0, 30 * Time.deltaTime, 0));
    }

    public void Setup(bool loadingIconShowing = true, float loadingIconPlaySpeed = 0.1f, bool autoShow = true) {
        waitingElapsedTime = 0.0f;
        if (loadingIconShowing) {
            // Needs at least one texture in loadingIconAnimTex.
            loadingIcon.rectTransform.sizeDelta = new Vector2(loadingIconAnimTex[0].width, loadingIconAnimTex[0].height); // 원본 사이즈로
            lastTexIdx = 0;
            loadingIcon.texture = loadingIconAnimTex[lastTexIdx];
            loadingIconPlaySpd = loadingIconPlaySpeed;
            // A zero or negative speed becomes 1 so the division in the coroutine never divides by
            // zero or runs backward.
            if (loadingIconPlaySpd <= 0.0f)
            {
                loadingIconPlaySpd = 1.0f;
            }
            loadingIcon.gameObject.SetActive(true);
        }
        else
        {
            loadingIcon.gameObject.SetActive(false);
        }
        if (autoShow) {
            this.gameObject.SetActive(true);
            StartCoroutine(CRCheckLoadingFinished());
        }
    }

    /// <summary>
    /// Adds one frame's time per call; the coroutine calls it once per frame.
    /// </summary>
    bool CheckLoadingFinished() {
        waitingElapsedTime += Time.deltaTime;
        if (waitingElapsedTime >= maxWaitingTime) {
            return true;
        }
        return false;
    }

    IEnumerator CRCheckLoadingFinished() {
        yield return new WaitForEndOfFrame();
        float deltaTime = 0.0f;
        while (!CheckLoadingFinished()) {
            // loadingIconPlaySpd is seconds per texture: at 0.1, after 0.35 seconds this is 3.5,
            // so texture 3 shows.
            deltaTime += (Time.deltaTime / loadingIconPlaySpd); 
            // Wraps around: with 8 textures, step 9 shows index 1.
            int texIdx = Mathf.FloorToInt(deltaTime) % loadingIconAnimTex.Length;
            if (lastTexIdx != texIdx) {
                lastTexIdx = texIdx;
                loadingIcon.texture = loadingIconAnimTex[lastTexIdx];
            }
            yield return null;
        }
    }
}
