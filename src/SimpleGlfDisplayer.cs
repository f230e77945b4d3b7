/*
 * Cycles a RawImage through its textures about every tenth of a second, but only after Setup
 * supplies both.
 */
using UnityEngine;
using UnityEngine.UI;

public class SimpleGlfDisplayer : MonoBehaviour {
    public Texture[] loadingIconAnimTex;
    public RawImage loadingIcon;
    public bool isInit = false;
    int textureIdx = 0;
    float deltaTime = 0.0f;

    public void Setup(RawImage _loadingIcon, Texture[] _loadingIconAnimTex) {
        this.loadingIcon = _loadingIcon;
        this.loadingIconAnimTex = _loadingIconAnimTex;
        isInit = true;
    }
    void Update() {
        if (isInit == false) {
            return;
        }
        deltaTime += Time.deltaTime;
        // Resetting to zero drops any time past 0.1 seconds, so the pace runs slightly slower than
        // ten textures per second.
        if (deltaTime > 0.1f) {
            deltaTime = 0f;
            // The index moves before the first assignment, so index 1 shows first.
            textureIdx++;
            if (textureIdx >= this.loadingIconAnimTex.Length) {
                textureIdx = 0;
            }
            loadingIcon.texture = this.loadingIconAnimTex[textureIdx];
        }
    }
}
