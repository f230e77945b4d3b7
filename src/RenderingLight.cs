/*
 * Creates a single directional light aimed straight down and destroys it on Dispose.
 */
using UnityEngine;

public class RenderingLight {
    private Light shadowLight;

    public void Init() {
        shadowLight = new GameObject("ShadowLight").AddComponent<Light>();
        shadowLight.transform.SetParent(null);
        shadowLight.transform.position = new Vector3(0f, 0f, 0f);
        // A 90-degree pitch points the light along world down. For a directional light only the
        // rotation matters; the position has no effect.
        shadowLight.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
        shadowLight.transform.localScale = new Vector3(1f, 1f, 1f);
        shadowLight.type = LightType.Directional;
        shadowLight.color = Color.white;
        // The intensity is nearly zero, so the light barely brightens anything, yet it still casts
        // soft shadows at full strength.
        shadowLight.intensity = 0.001f;
        shadowLight.shadows = LightShadows.Soft;
        shadowLight.shadowStrength = 1f;
        shadowLight.shadowBias = 0.05f;
        shadowLight.shadowNormalBias = 0.4f;
        shadowLight.shadowNearPlane = 0.2f;
        // Forces per-pixel lighting for this light.
        shadowLight.renderMode = LightRenderMode.ForcePixel;
        shadowLight.cullingMask = LayerMask.GetMask("Default");        
    }

    public void Dispose() {
        Object.Destroy(shadowLight.gameObject);
    }
}
