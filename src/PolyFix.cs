/*
 * Detects models whose sub_type is "gltf_poly" and adjusts renderer settings for the Blocks
 * shaders they use. It switches off reflection probes for all three Blocks shaders, and also
 * switches off shadow casting for the glass shader.
 */
using UnityEngine;

public class PolyFix
{
    public static bool IsPolyModel(Garmetor.Data.ObjectData objectData)
    {
        return objectData.resourceData.sub_type == "gltf_poly";
    }

    public static void PolyShaderFixed(GameObject obj)
    {
        var renderers = obj.GetComponentsInChildren<Renderer>();
        for (var i = 0; i < renderers.Length; i++)
        {
            for (var j = 0; j < renderers[i].sharedMaterials.Length; j++)
            {
                // These settings apply to the whole renderer, so one matching material is enough
                // to change it. Nothing here turns them back on.
                if (renderers[i].sharedMaterials[j].shader.name == "Blocks/Basic")
                {
                    renderers[i].reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
                }
                else if (renderers[i].sharedMaterials[j].shader.name == "Blocks/BlocksGlass")
                {
                    renderers[i].shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                    renderers[i].reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
                }
                else if (renderers[i].sharedMaterials[j].shader.name == "Blocks/BlocksGem")
                {
                    renderers[i].reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
                }
            }
        }
    }
}
