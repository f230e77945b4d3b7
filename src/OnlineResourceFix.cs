/*
 * Decides whether a resource has a default shader name and, for such resources, reassigns shaders
 * across a loaded model. OnlineResoureceMaterialReplace collects the Renderers under the object
 * and passes the shader name through a swap of the two transparent names. One switch branch then
 * sets the chosen shader and its blend, keyword and render-queue settings on every shared
 * material. Shared materials are edited in place, so the changes reach every renderer that uses
 * the same material asset, not only this object.
 */
using UnityEngine;

public class OnlineResourceFix
{
    /// <summary>
    /// True when default_shader_name is non-empty. resourceData must not be null.
    /// </summary>
    public static bool IsOnlineResourece(Garmetor.Data.ObjectData objectData)
    {
        return !string.IsNullOrEmpty(objectData.resourceData.default_shader_name);
    }
    /// <summary>
    /// "Unlit/Transparent" and "Unlit/Transparent Cutout" trade places, and every other name passes
    /// through unchanged. So a resource named "Unlit/Transparent" ends in the cutout branch below,
    /// and one named "Unlit/Transparent Cutout" ends in the "Unlit/Transparent" branch.
    /// </summary>
    static string OnlineResoureceMaterialNameSwitch(string defaultShaderName) {
        switch(defaultShaderName) {
            case "Unlit/Transparent":
                return "Unlit/Transparent Cutout";
            case "Unlit/Transparent Cutout":
                return "Unlit/Transparent";
            default:
                return defaultShaderName;
        }
    }

    public static void OnlineResoureceMaterialReplace(GameObject gameObject, string defaultShaderName)
    {
        // Includes the object itself and, with no argument, skips renderers on inactive children.
        var rendererList = gameObject.GetComponentsInChildren<Renderer>();
        defaultShaderName = OnlineResoureceMaterialNameSwitch(defaultShaderName);

        Shader shader;
        switch (defaultShaderName)
        {
            // Configures Standard in opaque mode: _Mode 0, all three alpha keywords off, blend
            // One/Zero, depth writes on, and metallic and glossiness zeroed. The queue value 2450
            // is the value Unity uses for its AlphaTest queue.
            case "Standard":
                shader = Shader.Find("Standard");
                for (var i = 0; i < rendererList.Length; i++)
                {
                    for (var j = 0; j < rendererList[i].sharedMaterials.Length; j++)
                    {
                        // sharedMaterials returns a new array each time, but its elements are the
                        // material assets themselves, so these writes stick.
                        rendererList[i].sharedMaterials[j].shader = shader;
                        rendererList[i].sharedMaterials[j].SetFloat("_Mode", 0);
                        rendererList[i].sharedMaterials[j].DisableKeyword("_ALPHATEST_ON");
                        rendererList[i].sharedMaterials[j].DisableKeyword("_ALPHABLEND_ON");
                        rendererList[i].sharedMaterials[j].DisableKeyword("_ALPHAPREMULTIPLY_ON");
                        rendererList[i].sharedMaterials[j].SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
                        rendererList[i].sharedMaterials[j].SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.Zero);
                        rendererList[i].sharedMaterials[j].SetFloat("_Metallic", 0);
                        rendererList[i].sharedMaterials[j].SetFloat("_Glossiness", 0);
                        rendererList[i].sharedMaterials[j].SetInt("_ZWrite", 1);
                        rendererList[i].sharedMaterials[j].renderQueue = 2450;
                    }
                }
                break;
            case "Unlit/Color":
                shader = Shader.Find("Unlit/Color");
                for (var i = 0; i < rendererList.Length; i++)
                {
                    for (var j = 0; j < rendererList[i].sharedMaterials.Length; j++)
                    {
                        rendererList[i].sharedMaterials[j].shader = shader;
                        // 2000 is the Geometry queue, drawn before the alpha-tested and
                        // transparent queues.
                        rendererList[i].sharedMaterials[j].renderQueue = 2000;
                    }
                }
                break;
            case "Unlit/Transparent":
                shader = Shader.Find("Unlit/Transparent");
                for (var i = 0; i < rendererList.Length; i++)
                {
                    for (var j = 0; j < rendererList[i].sharedMaterials.Length; j++)
                    {
                        rendererList[i].sharedMaterials[j].shader = shader;
                        // 3000 is the Transparent queue, drawn after opaque and alpha-tested
                        // geometry.
                        rendererList[i].sharedMaterials[j].renderQueue = 3000;
                    }
                }
                break;
            case "Unlit/Transparent Cutout":
                // The cutout name maps to Standard in cutout mode rather than to an unlit shader.
                shader = Shader.Find("Standard");
                for (var i = 0; i < rendererList.Length; i++)
                {
                    for (var j = 0; j < rendererList[i].sharedMaterials.Length; j++)
                    {
                        rendererList[i].sharedMaterials[j].shader = shader;
                        // White keeps the texture untinted. With _ALPHATEST_ON and _Cutoff 0.5,
                        // pixels whose alpha is below 0.5 are discarded, and the rest are drawn
                        // opaque with depth writes.
                        rendererList[i].sharedMaterials[j].color = Color.white;
                        rendererList[i].sharedMaterials[j].SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
                        rendererList[i].sharedMaterials[j].SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.Zero);
                        rendererList[i].sharedMaterials[j].EnableKeyword("_ALPHATEST_ON");
                        rendererList[i].sharedMaterials[j].DisableKeyword("_ALPHABLEND_ON");
                        rendererList[i].sharedMaterials[j].DisableKeyword("_ALPHAPREMULTIPLY_ON");
                        rendererList[i].sharedMaterials[j].SetInt("_ZWrite", 1);
                        rendererList[i].sharedMaterials[j].SetFloat("_Metallic", 0);
                        rendererList[i].sharedMaterials[j].SetFloat("_Glossiness", 0);
                        rendererList[i].sharedMaterials[j].SetFloat("_Mode", 1);
                        rendererList[i].sharedMaterials[j].SetFloat("_Cutoff", 0.5f);
                        rendererList[i].sharedMaterials[j].renderQueue = 2450;
                    }
                }
                break;
            case "Unlit/Texture":
                shader = Shader.Find("Unlit/Texture");
                for (var i = 0; i < rendererList.Length; i++)
                {
                    for (var j = 0; j < rendererList[i].sharedMaterials.Length; j++)
                    {
                        rendererList[i].sharedMaterials[j].shader = shader;
                        rendererList[i].sharedMaterials[j].renderQueue = 2000;
                    }
                }
                break;
            // Any unlisted name gets the same opaque Standard setup as the "Standard" branch,
            // which this branch repeats step for step.
            default:
                shader = Shader.Find("Standard");
                for (var i = 0; i < rendererList.Length; i++)
                {
                    for (var j = 0; j < rendererList[i].sharedMaterials.Length; j++)
                    {
                        rendererList[i].sharedMaterials[j].shader = shader;
                        rendererList[i].sharedMaterials[j].SetFloat("_Mode", 0);
                        rendererList[i].sharedMaterials[j].DisableKeyword("_ALPHATEST_ON");
                        rendererList[i].sharedMaterials[j].DisableKeyword("_ALPHABLEND_ON");
                        rendererList[i].sharedMaterials[j].DisableKeyword("_ALPHAPREMULTIPLY_ON");
                        rendererList[i].sharedMaterials[j].SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
                        rendererList[i].sharedMaterials[j].SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.Zero);
                        rendererList[i].sharedMaterials[j].SetFloat("_Metallic", 0);
                        rendererList[i].sharedMaterials[j].SetFloat("_Glossiness", 0);
                        rendererList[i].sharedMaterials[j].SetInt("_ZWrite", 1);
                        rendererList[i].sharedMaterials[j].renderQueue = 2450;
                    }
                }
                break;
        }
    }
}
