/*
 * Toggles a GameObject and all its child renderers between their own materials and generated
 * see-through ones. TransparentModel swaps each shared material for a transparent counterpart,
 * creating one per distinct original and recording the pair in materialMap. RestoreModel uses the
 * same map in reverse. Because the map lives on the instance, repeated toggles reuse the generated
 * materials. Restoring only maps back materials that this same instance generated.
 */
using System.Collections.Generic;
using UnityEngine;

public class PolyModelPreview
{
    // 目前需要被操作的模型
    private GameObject target;
    /// <summary>
    /// Maps each original material to its transparent replacement. Each original gets one entry,
    /// shared by every renderer that uses it.
    /// </summary>
    private Dictionary<Material, Material> materialMap = new Dictionary<Material, Material>();


    public PolyModelPreview(GameObject _target)
    {
        target = _target;
    }

    /// <summary>
    /// 對目標物件操作，讓其變為透明
    /// </summary>
    public void TransparentModel()
    {
        if (target == null)
        {
            Debug.LogError("未指定目標模型");
            return;
        }
        var renderers = target.GetComponentsInChildren<Renderer>();
        for (int i = 0; i < renderers.Length; i++)
        {
            List<Material> mats = new List<Material>();
            // Each slot takes one of three paths: a generated material is kept, an original seen
            // before is mapped, and a new original is generated and recorded. The first path means
            // a second call without a restore leaves the model as it is.
            for (int j = 0; j < renderers[i].sharedMaterials.Length; j++)
            {
                if (materialMap.ContainsValue(renderers[i].sharedMaterials[j]))
                {
                    mats.Add(renderers[i].sharedMaterials[j]);
                }
                else if (!materialMap.ContainsKey(renderers[i].sharedMaterials[j]))
                {
                    Material mat = renderers[i].sharedMaterials[j];
                    // Alpha depends on the original's name: 0.1 for Blocks/BlocksGlass, 0.2 for
                    // Blocks/BlocksGem, and 0.3 for Blocks/Basic and every other name.
                    if (renderers[i].sharedMaterials[j].name == "Blocks/Basic")
                    {
                        mat = GenerateTransparentMaterial(0.3f);
                        materialMap.Add(renderers[i].sharedMaterials[j], mat);
                        Debug.Log("加入材質 " + mat.name + " 對應 " + renderers[i].sharedMaterials[j].name);
                    }
                    else if (renderers[i].sharedMaterials[j].name == "Blocks/BlocksGlass")
                    {
                        mat = GenerateTransparentMaterial(0.1f);
                        materialMap.Add(renderers[i].sharedMaterials[j], mat);
                        Debug.Log("加入材質 " + mat.name + " 對應 " + renderers[i].sharedMaterials[j].name);
                    }
                    else if (renderers[i].sharedMaterials[j].name == "Blocks/BlocksGem")
                    {
                        mat = GenerateTransparentMaterial(0.2f);
                        materialMap.Add(renderers[i].sharedMaterials[j], mat);
                        Debug.Log("加入材質 " + mat.name + " 對應 " + renderers[i].sharedMaterials[j].name);
                    }
                    else
                    {
                        mat = GenerateTransparentMaterial(0.3f);
                        materialMap.Add(renderers[i].sharedMaterials[j], mat);
                        Debug.Log("加入材質 " + mat.name + " 對應 " + renderers[i].sharedMaterials[j].name);
                    }

                    mats.Add(mat);
                }
                else
                {
                    mats.Add(materialMap[renderers[i].sharedMaterials[j]]);
                }
            }
            // The array is built fresh and assigned once, since editing the array returned by
            // sharedMaterials would not change the renderer.
            renderers[i].sharedMaterials = mats.ToArray();
            Debug.Log("更新材質");
        }
    }

    /// <summary>
    /// 恢復成非透明狀態
    /// </summary>
    public void RestoreModel()
    {
        if (target == null)
        {
            Debug.LogError("未指定目標模型");
            return;
        }
        var renderers = target.GetComponentsInChildren<Renderer>();
        for (int i = 0; i < renderers.Length; i++)
        {
            List<Material> mats = new List<Material>();
            for (int j = 0; j < renderers[i].sharedMaterials.Length; j++)
            {
                // Looks up the original by value with a linear scan of the map. A material with no
                // entry is kept as it is and logged.
                if (materialMap.ContainsValue(renderers[i].sharedMaterials[j]))
                {
                    foreach (var _material in materialMap)
                    {
                        if (_material.Value == renderers[i].sharedMaterials[j])
                        {
                            mats.Add(_material.Key);
                            break;
                        }
                    }
                }
                else
                {
                    mats.Add(renderers[i].sharedMaterials[j]);
                    Debug.LogError(renderers[i].gameObject.name + " 找不到對應材質");
                }
            }

            // Generated materials are not destroyed here; they stay in materialMap and are reused
            // by the next TransparentModel call.
            renderers[i].sharedMaterials = mats.ToArray();
        }
    }


    /// <summary>
    /// 產生透明材質
    /// </summary>
    /// <param name="alpha"></param>
    /// <returns></returns>
    private Material GenerateTransparentMaterial(float alpha)
    {
        // Every generated material is plain white at the given alpha; nothing from the original's
        // color or textures is carried over.
        Color oldColor = new Color(1, 1, 1, alpha);
        var mat = new Material(Shader.Find("Standard"));
        // Mode 3 together with these keywords, One and OneMinusSrcAlpha blending and depth writes
        // off applies the Standard shader's Transparent setup from script.
        mat.SetInt("_Mode", 3);
        mat.DisableKeyword("_ALPHATEST_ON");
        mat.DisableKeyword("_ALPHABLEND_ON");
        mat.EnableKeyword("_ALPHAPREMULTIPLY_ON");
        mat.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
        mat.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
        mat.SetInt("_ZWrite", 0);
        // 3000 is the Transparent render queue, so these materials draw after opaque geometry.
        mat.renderQueue = 3000;
        mat.SetColor("_Color", oldColor);
        return mat;
    }
}
