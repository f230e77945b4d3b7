/*
 * Adapts a model for Blockly colour and opacity commands. SetUp gathers the MaterialManager
 * cookies that belong to this object and keys each one by a MaterialUnit. Init records each unit's
 * starting colour, and Reset writes that colour and its alpha back. SetOpacity also switches
 * Standard-shader materials between opaque and transparent render modes. Name changes from
 * BlocklyExt are copied into DisplayName.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using UBlockly.Codable;

public class ValvovexCodableModel : CodableModel
{
    /// <summary>
    /// Filled in SetUp with one applyData material for each matching cookie, in cookie order.
    /// </summary>
    [SerializeField]
    public List<Material> materials;

    /// <summary>
    /// Commands find entries by scanning for a matching Key.ID, not by dictionary lookup.
    /// </summary>
    public Dictionary<MaterialUnit, MaterialManager.ModelMaterialCookie> modelMaterialCookies;

    /// <summary>
    /// These integers are compared with, and written to, the Standard shader's _Mode property.
    /// </summary>
    private enum RenderMode : int
    {
        Opaque = 0,
        Cutout = 1,
        Fade = 2,
        Transparent = 3
    }

    private BlocklyExt ext;

    public override void SetUp(GameObject gameObject, string blocklyID)
    {
        materials = new List<Material>();
        modelMaterialCookies = new Dictionary<MaterialUnit, MaterialManager.ModelMaterialCookie>();
        // Only cookies whose gameObject is exactly this object are taken; cookies on children or
        // other objects are skipped.
        foreach (var modelMaterialCookie in MaterialManager.Instance.modelMaterialCookies)
        {
            if(modelMaterialCookie.gameObject == gameObject)
            {
                // True only for a Standard-shader material in Opaque mode at setup time. This is
                // passed into the MaterialUnit, and SetOpacity restores Opaque at full opacity
                // only when the unit is flagged isStandardOpaque.
                var isOpaque = false;
                if(modelMaterialCookie.material.shader.name == "Standard")
                {
                    if(modelMaterialCookie.material.GetInt("_Mode") == (int)RenderMode.Opaque)
                    {
                        isOpaque = true;
                    }
                    
                }
                
                materials.Add(modelMaterialCookie.applyData.material);
                // The ID is the primitive index and then the mesh index, each padded to two
                // digits. For example, primitive 1 and mesh 0 give "0100".
                var matUnit = new MaterialUnit(modelMaterialCookie.primitiveIndex.ToString("D2") + modelMaterialCookie.meshIndex.ToString("D2"), modelMaterialCookie.material.name, isOpaque);
                modelMaterialCookies.Add(matUnit, modelMaterialCookie);
            }
        }
        ext = new BlocklyExt();
        ext.Setup(gameObject);
        ext.OnNameChanged += (newName) =>
        {
            DisplayName = newName;
        };
        // The base setup runs last, after both collections and the extension are ready.
        base.SetUp(gameObject, blocklyID);
    }

    public override void Init()
    {
        foreach(var modelMaterialCookie in modelMaterialCookies)
        {
            // A cookie whose index is out of range is skipped and gets no origin colour; later
            // cookies are still read.
            if(modelMaterialCookie.Value.renderer.materials.Count() <= modelMaterialCookie.Value.primitiveIndex)
            {
                continue;
            }
            // A material without _Color records white as its origin colour, so Reset later writes
            // white.
            if(modelMaterialCookie.Value.renderer.materials[modelMaterialCookie.Value.primitiveIndex].HasProperty("_Color"))
            {
                var color = modelMaterialCookie.Value.renderer.materials[modelMaterialCookie.Value.primitiveIndex].GetColor("_Color");
                modelMaterialCookie.Key.originColor = color;
            }
            else
            {
                modelMaterialCookie.Key.originColor = Color.white;
            }
        }
        base.Init();
    }

    #region TextCommand
    /// <summary>
    /// Returns the MaterialUnit keys themselves, in dictionary order.
    /// </summary>
    public override List<MaterialUnit> GetMaterialNames()
    {
        return modelMaterialCookies.Keys.ToList();
    }

    public override Color GetColor(string uid)
    {
        // The first unit with a matching ID decides the result. No match, an index out of range or
        // a missing _Color all give white.
        foreach(var modelMaterialCookie in modelMaterialCookies)
        {
            if(modelMaterialCookie.Key.ID == uid)
            {
                if (modelMaterialCookie.Value.renderer.materials.Count() <= modelMaterialCookie.Value.primitiveIndex)
                {
                    return Color.white;
                }
                if(modelMaterialCookie.Value.renderer.materials[modelMaterialCookie.Value.primitiveIndex].HasProperty("_Color"))
                {
                    var color = modelMaterialCookie.Value.renderer.materials[modelMaterialCookie.Value.primitiveIndex].GetColor("_Color");
                    return color;
                }
                else
                {
                    return Color.white;
                }
            }
        }
        return Color.white;
    }

    public override void SetColor(string uid, Color color)
    {
        // The scan goes on after a match, so every unit sharing the ID is recoloured. An index out
        // of range ends the whole call at once, and a material without _Color is skipped.
        foreach (var modelMaterialCookie in modelMaterialCookies)
        {
            if (modelMaterialCookie.Key.ID == uid)
            {
                if (modelMaterialCookie.Value.renderer.materials.Count() <= modelMaterialCookie.Value.primitiveIndex)
                {
                    return;
                }
                if (modelMaterialCookie.Value.renderer.materials[modelMaterialCookie.Value.primitiveIndex].HasProperty("_Color"))
                {
                    modelMaterialCookie.Value.renderer.materials[modelMaterialCookie.Value.primitiveIndex].SetColor("_Color", color);
                }
            }
        }
    }

    public override void SetOpacity(string uid, float percent)
    {
        foreach (var modelMaterialCookie in modelMaterialCookies)
        {
            if (modelMaterialCookie.Key.ID == uid)
            {
                if (modelMaterialCookie.Value.renderer.materials.Count() <= modelMaterialCookie.Value.primitiveIndex)
                {
                    return;
                }
                // Percent maps to alpha, so 50 gives 0.5.
                var a = percent / 100f;
                // The white default only matters when _Color is missing, and then nothing is
                // written back below.
                var color = Color.white;
                if (modelMaterialCookie.Value.renderer.materials[modelMaterialCookie.Value.primitiveIndex].HasProperty("_Color"))
                {
                    color = modelMaterialCookie.Value.renderer.materials[modelMaterialCookie.Value.primitiveIndex].GetColor("_Color");
                }
                
                color.a = a;
                // Only an exact 100 counts as full opacity, while 99.9 takes the transparent
                // branch. At full opacity a Standard material goes back to Opaque only if it
                // started opaque; otherwise its mode stays as it is.
                if (a == 1)
                {
                    if (modelMaterialCookie.Value.renderer.materials[modelMaterialCookie.Value.primitiveIndex].shader.name == "Standard")
                    {
                        if (modelMaterialCookie.Key.isStandardOpaque == true)
                        {
                            SetStardardRenderMode(modelMaterialCookie.Value.renderer.materials[modelMaterialCookie.Value.primitiveIndex], RenderMode.Opaque);
                        }
                    }
                }
                else
                {
                    if (modelMaterialCookie.Value.renderer.materials[modelMaterialCookie.Value.primitiveIndex].shader.name == "Standard")
                    {
                        // Opaque becomes Transparent, and the other modes are re-applied to
                        // themselves, which resets their keywords, blending and queue.
                        switch (modelMaterialCookie.Value.renderer.materials[modelMaterialCookie.Value.primitiveIndex].GetInt("_Mode"))
                        {
                            case (int)RenderMode.Opaque:
                                SetStardardRenderMode(modelMaterialCookie.Value.renderer.materials[modelMaterialCookie.Value.primitiveIndex], RenderMode.Transparent);
                                break;
                            case (int)RenderMode.Cutout:
                                SetStardardRenderMode(modelMaterialCookie.Value.renderer.materials[modelMaterialCookie.Value.primitiveIndex], RenderMode.Cutout);
                                break;
                            case (int)RenderMode.Fade:
                                SetStardardRenderMode(modelMaterialCookie.Value.renderer.materials[modelMaterialCookie.Value.primitiveIndex], RenderMode.Fade);
                                break;
                            case (int)RenderMode.Transparent:
                                SetStardardRenderMode(modelMaterialCookie.Value.renderer.materials[modelMaterialCookie.Value.primitiveIndex], RenderMode.Transparent);
                                break;
                        }
                    }
                }
                // The colour is written after the mode switch and carries the original RGB with
                // the new alpha.
                if (modelMaterialCookie.Value.renderer.materials[modelMaterialCookie.Value.primitiveIndex].HasProperty("_Color"))
                {
                    modelMaterialCookie.Value.renderer.materials[modelMaterialCookie.Value.primitiveIndex].SetColor("_Color", color);
                }
            }
        }
    }

    /// <summary>
    /// Sets _Mode together with the blend factors, depth writes, keywords and render queue for that
    /// mode. Opaque and Cutout use queue 2450, Fade and Transparent use 3000, and Cutout also
    /// forces _Cutoff to 0.5.
    /// </summary>
    private void SetStardardRenderMode(Material unit, RenderMode mode)
    {
        unit.SetInt("_Mode", (int)mode);
        switch (mode)
        {
            case RenderMode.Opaque:
                unit.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
                unit.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.Zero);
                unit.SetInt("_ZWrite", 1);
                unit.DisableKeyword("_ALPHATEST_ON");
                unit.DisableKeyword("_ALPHABLEND_ON");
                unit.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                unit.renderQueue = 2450;
                break;
            case RenderMode.Cutout:
                unit.EnableKeyword("_ALPHATEST_ON");
                unit.DisableKeyword("_ALPHABLEND_ON");
                unit.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                unit.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
                unit.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.Zero);
                unit.SetInt("_ZWrite", 1);
                unit.SetFloat("_Cutoff", 0.5f);
                unit.renderQueue = 2450;
                break;
            case RenderMode.Fade:
                unit.DisableKeyword("_ALPHATEST_ON");
                unit.EnableKeyword("_ALPHABLEND_ON");
                unit.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                // Fade blends with straight alpha, while Transparent below uses premultiplied
                // alpha (One, OneMinusSrcAlpha).
                unit.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                unit.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                unit.SetInt("_ZWrite", 0);
                unit.renderQueue = 3000;
                break;
            case RenderMode.Transparent:
                unit.DisableKeyword("_ALPHATEST_ON");
                unit.DisableKeyword("_ALPHABLEND_ON");
                unit.EnableKeyword("_ALPHAPREMULTIPLY_ON");
                unit.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
                unit.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                unit.SetInt("_ZWrite", 0);
                unit.renderQueue = 3000;
                break;
        }
    }
    #endregion

    /// <summary>
    /// Relies on Init having stored originColor. An origin alpha of 1 gives 100 percent and
    /// restores Opaque for units that started opaque, while an alpha of 0.5 gives 50.
    /// </summary>
    public override void Reset()
    {
        foreach(var modelMaterialCookie in modelMaterialCookies)
        {
            SetColor(modelMaterialCookie.Key.ID, modelMaterialCookie.Key.originColor);
            SetOpacity(modelMaterialCookie.Key.ID, modelMaterialCookie.Key.originColor.a * 100);
        }
    }

    public override void Dispose()
    {
        base.Dispose();
        // The extension is released after the base dispose.
        ext?.Dispose();
    }
}
