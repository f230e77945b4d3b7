/*
 * Detects Sketchfab glTF models and rebuilds their metallic-gloss textures once per material name.
 * The first material with a given name that has a _MetallicGlossMap gets a temporary
 * SketchfabMetalicTextureRemap component, which produces the remapped texture. That material is
 * then stored by name, and later material slots with the same name are pointed at the stored
 * material.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SketchfabFix
{
    public static bool IsSketchfabModel(Garmetor.Data.ObjectData objectData)
    {
        // Both spellings of the sub_type are accepted.
        return objectData.resourceData.sub_type == "gltf_sketchfab" || objectData.resourceData.sub_type == "gltf_sketchFab";
    }

    public static void SketchfabFixed(GameObject obj)
    {
        var renderers = obj.GetComponentsInChildren<Renderer>();
        var instanceList = new Dictionary<string, Material>();
        for (var i = 0; i < renderers.Length; i++)
        {
            for (var j = 0; j < renderers[i].sharedMaterials.Length; j++)
            {
                // Materials without a metallic-gloss texture are left as they are.
                if (renderers[i].sharedMaterials[j].HasProperty("_MetallicGlossMap") &&
                    renderers[i].sharedMaterials[j].GetTexture("_MetallicGlossMap") != null)
                {
                    var tempMat = renderers[i].sharedMaterials[j];
                    if (!instanceList.ContainsKey(renderers[i].sharedMaterials[j].name))
                    {
                        var sketchfabRemap = renderers[i].gameObject.GetComponent<SketchfabMetalicTextureRemap>();
                        if (sketchfabRemap == null)
                        {
                            sketchfabRemap = renderers[i].gameObject.AddComponent<SketchfabMetalicTextureRemap>();
                        }
                        var result = sketchfabRemap.TextureFix(tempMat.GetTexture("_MetallicGlossMap") as Texture2D);
                        // Destroyed only after TextureFix has read its pixels. Destroy is deferred
                        // to the end of the frame.
                        UnityEngine.Object.Destroy(tempMat.GetTexture("_MetallicGlossMap"));
                        tempMat.EnableKeyword("_METALLICGLOSSMAP");
                        tempMat.SetTexture("_MetallicGlossMap", result.Item1);
                        // TextureFix returns the same texture twice, so metallic and occlusion
                        // share one texture.
                        tempMat.SetTexture("_OcclusionMap", result.Item2);
                        instanceList.Add(tempMat.name, tempMat);
                        UnityEngine.Object.Destroy(sketchfabRemap);
                    }
                    else
                    {
                        // The array is rebuilt and assigned back because sharedMaterials returns a
                        // copy. Writing into that copy would not change the renderer.
                        var tempMatList = new List<Material>();
                        for (var k = 0; k < renderers[i].sharedMaterials.Length; k++)
                        {
                            if (k != j)
                            {
                                tempMatList.Add(renderers[i].sharedMaterials[k]);
                            }
                            else
                            {
                                tempMatList.Add(instanceList[renderers[i].sharedMaterials[j].name]);
                            }
                        }
                        renderers[i].sharedMaterials = tempMatList.ToArray();
                    }
                }
            }
        }
    }
}
