/*
 * Converts Unity materials to and from a MaterialData record, and converts that record to and from
 * JSON. RecordMaterial and UpdateMaterialData read a live material's shader properties into a list
 * of typed Property entries. GenerateMaterial and UpdateMaterial do the reverse: they write those
 * entries back onto a material and turn on the matching shader keywords, blend settings and render
 * queue. Serialize uploads each texture to cloud storage and stores only its URL in the JSON.
 * Deserialize and RestoreMaterial download those URLs back into textures. DeCompress supplies
 * readable pixel copies wherever a texture must be encoded or duplicated.
 */
using Garmetor.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Stateless container: every member is static and works only on the Material and MaterialData
/// passed in, plus the shared cloud, file and downloader singletons.
/// </summary>
public class MaterialSerializer
{
    /// <summary>
    /// Rebuilds an existing material in place from the record. It first resets every shader
    /// property to a fixed default and clears all enabled keywords, then applies the record's
    /// properties in list order. Any property missing from the record therefore ends at the
    /// default, not at its previous value.
    /// </summary>
    public static void UpdateMaterial(Material mat, MaterialData materialData)
    {
        mat.name = materialData.name.UnicodeToString();
        // The shader is looked up by name. The loop below reads the new shader's property table,
        // so its defaults come from the shader that was just assigned, not from the material's old
        // one.
        mat.shader = Shader.Find(materialData.shader);
        // Default pass, one property per index: colors become white, vectors zero, floats and ints
        // 1, ranges the midpoint of their limits, and textures are cleared with scale (1,1).
        for (int i = 0; i < mat.shader.GetPropertyCount(); i++)
        {
            if (mat.shader.GetPropertyType(i) == ShaderPropertyType.Color)
            {
                mat.SetColor(mat.shader.GetPropertyName(i), Color.white);
            }
            if (mat.shader.GetPropertyType(i) == ShaderPropertyType.Vector)
            {
                mat.SetVector(mat.shader.GetPropertyName(i), Vector4.zero);
            }
            if (mat.shader.GetPropertyType(i) == ShaderPropertyType.Float)
            {
                mat.SetFloat(mat.shader.GetPropertyName(i), 1);
            }
            if (mat.shader.GetPropertyType(i) == ShaderPropertyType.Range)
            {
                // The midpoint of the range limits. For example, limits (0, 2) give (0 + 2) / 2 =
                // 1, so a range slider starts halfway.
                mat.SetFloat(mat.shader.GetPropertyName(i), (mat.shader.GetPropertyRangeLimits(i).x + mat.shader.GetPropertyRangeLimits(i).y) / 2);
            }
            if (mat.shader.GetPropertyType(i) == ShaderPropertyType.Texture)
            {
                // The texture is removed and its tiling reset, so a texture slot the record does
                // not mention ends up empty.
                mat.SetTexture(mat.shader.GetPropertyName(i), null);
                mat.SetTextureScale(mat.shader.GetPropertyName(i), Vector2.one);
            }
            if (mat.shader.GetPropertyType(i) == ShaderPropertyType.Int)
            {
                mat.SetInt(mat.shader.GetPropertyName(i), 1);
            }
        }
        // The keyword array is copied before the loop, so disabling keywords does not change the
        // array being walked. After the loop no keyword is left enabled, and the steps below
        // enable only what the record asks for.
        string[] keywords = mat.shaderKeywords;
        for (int j = 0; j < keywords.Length; j++)
        {
            if (mat.IsKeywordEnabled(keywords[j]))
            {
                mat.DisableKeyword(keywords[j]);
            }
        }
        // _EMISSION is only ever enabled here. When the flag is false the keyword stays off
        // because the loop above has already disabled it.
        if (materialData.emissionEnable)
        {
            if (materialData.emissionEnable)
            {
                mat.EnableKeyword("_EMISSION");
            }
            else
            {
                mat.DisableKeyword("_EMISSION");
            }
        }
        // Properties are applied in list order. When two entries touch the same setting, the later
        // one wins; the _Mode handling at the end of each pass depends on this.
        foreach (Property data in materialData.properties)
        {
            switch (data.type)
            {
                case "Color":
                    mat.SetColor(data.key, data._color);
                    break;

                case "Vector":
                    mat.SetVector(data.key, data._vector4);
                    break;

                case "Range":
                case "Float":
                    mat.SetFloat(data.key, data._float);
                    // These float toggles map to inverted "_OFF" keywords. A stored value of
                    // exactly 0 turns the feature off by enabling the keyword, and any other value
                    // disables it.
                    if (data.key == "_GlossyReflections")
                    {
                        if (data._float == 0)
                        {
                            mat.EnableKeyword("_GLOSSYREFLECTIONS_OFF");
                        }
                        else
                        {
                            mat.DisableKeyword("_GLOSSYREFLECTIONS_OFF");
                        }
                    }
                    if (data.key == "_SpecularHighlights")
                    {
                        if (data._float == 0)
                        {
                            mat.EnableKeyword("_SPECULARHIGHLIGHTS_OFF");
                        }
                        else
                        {
                            mat.DisableKeyword("_SPECULARHIGHLIGHTS_OFF");
                        }
                    }
                    // These three toggles use the opposite test: only a value of exactly 1 enables
                    // the keyword. A value such as 0.5 leaves it disabled.
                    if (data.key == "_DetailTex")
                    {
                        if (data._float == 1)
                        {
                            mat.EnableKeyword("_TEX_ON");
                        }
                        else
                        {
                            mat.DisableKeyword("_TEX_ON");
                        }
                    }
                    if (data.key == "_TintColor")
                    {
                        if (data._float == 1)
                        {
                            mat.EnableKeyword("_COLOR_ON");
                        }
                        else
                        {
                            mat.DisableKeyword("_COLOR_ON");
                        }
                    }
                    if (data.key == "_VertexColor")
                    {
                        if (data._float == 1)
                        {
                            mat.EnableKeyword("_VCOLOR_ON");
                        }
                        else
                        {
                            mat.DisableKeyword("_VCOLOR_ON");
                        }
                    }
                    break;

                // These map keywords are only enabled, never disabled here. A texture entry exists
                // only when the material had a texture in that slot, and earlier keyword clearing
                // handles the rest.
                case "Texture":
                    if (data.key == "_MetallicGlossMap")
                    {
                        mat.EnableKeyword("_METALLICGLOSSMAP");
                    }
                    if (data.key == "_SpecGlossMap")
                    {
                        mat.EnableKeyword("_SPECGLOSSMAP");
                    }
                    if (data.key == "_BumpMap")
                    {
                        mat.EnableKeyword("_NORMALMAP");
                    }
                    if (data.key == "_ParallaxMap")
                    {
                        mat.EnableKeyword("_PARALLAXMAP");
                    }
                    // The texture reference is assigned as stored. For a record created with
                    // isTemp this may still be unset until RestoreMaterial downloads it.
                    mat.SetTexture(data.key, data.texture);
                    mat.SetTextureScale(data.key, data.texture_scale);
                    break;

                case "Int":
                    mat.SetInt(data.key, data._int);
                    break;
            }
            ///这里刷新rendermode和queue;
            if (data.key == "_Mode")
            {
                // Every entry is checked, but only an entry keyed _Mode has an effect. Its float
                // value chooses the blend setup: 0 opaque, 1 cutout, 2 alpha blend, 3
                // premultiplied. Other values leave blend state and queue as the reset pass left
                // them.
                switch (data._float)
                {
                    case 0:
                        {
                            ////Opaque
                            mat.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
                            mat.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.Zero);
                            mat.SetInt("_ZWrite", 1);
                            mat.DisableKeyword("_ALPHATEST_ON");
                            mat.DisableKeyword("_ALPHABLEND_ON");
                            mat.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                            // 2450 is Unity's AlphaTest queue value, so opaque and cutout
                            // materials are drawn in the same queue.
                            mat.renderQueue = 2450;
                        }
                        break;
                    case 1:
                        {
                            mat.EnableKeyword("_ALPHATEST_ON");
                            mat.DisableKeyword("_ALPHABLEND_ON");
                            mat.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                            mat.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
                            mat.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.Zero);
                            mat.SetInt("_ZWrite", 1);
                            // The cutoff is forced to 0.5 when _Mode is processed. A stored
                            // _Cutoff keeps its value only if it comes after _Mode in the list.
                            // For example, [_Cutoff=0.3, _Mode=1] ends at 0.5, while [_Mode=1,
                            // _Cutoff=0.3] ends at 0.3.
                            mat.SetFloat("_Cutoff", 0.5f);
                            mat.renderQueue = 2450;
                        }
                        break;
                    case 2:
                        {
                            mat.DisableKeyword("_ALPHATEST_ON");
                            mat.EnableKeyword("_ALPHABLEND_ON");
                            mat.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                            mat.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                            mat.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                            mat.SetInt("_ZWrite", 0);
                            // 3000 is Unity's Transparent queue value. Both blended modes use it
                            // and turn depth writes off.
                            mat.renderQueue = 3000;
                        }
                        break;
                    case 3:
                        {
                            mat.DisableKeyword("_ALPHATEST_ON");
                            mat.DisableKeyword("_ALPHABLEND_ON");
                            mat.EnableKeyword("_ALPHAPREMULTIPLY_ON");
                            mat.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
                            mat.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                            mat.SetInt("_ZWrite", 0);
                            mat.renderQueue = 3000;
                        }
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Re-captures a live material into an existing record, uploads its textures again, and then
    /// reapplies the record to materialData.material. With delPre set, it first deletes the cloud
    /// files of the record's previous textures.
    /// </summary>
    public static async Task UpdateMaterialData(Material mat, MaterialData materialData, bool delPre)
    {
        materialData.name = mat.name;
        materialData.shader = mat.shader.name;
        int size = 0;
        // Deletion has to run before the properties list is replaced below, because the old list
        // is the only place that still holds the earlier texture URLs.
        if (delPre)
        {
            foreach (Property data in materialData.properties)
            {
                if (data.type == "Texture" && !string.IsNullOrEmpty(data.texture_url))
                {
                    // URLs containing the shared online-resource materials path are never deleted;
                    // an error is logged instead. In both branches the URL is cleared. The delete
                    // callback ignores its message, so the result of a deletion is not checked.
                    if (!data.texture_url.Contains("sample0app0assets/OnlineResource/Materials"))
                    {
                        CloudService.Instance.DeleteFile(data.texture_url, (string msg) => { });
                        data.texture_url = "";
                    }
                    else
                    {
                        Debug.LogError("try to delete online resource");
                        data.texture_url = "";
                    }
                }

            }
        }
        // A fresh list is built. Nothing from the old entries survives except what was deleted
        // above.
        materialData.properties = new System.Collections.Generic.List<Property>();
        string alphaMode;
        // The alphaMode entry comes from the material's RenderType tag: "TransparentCutout" gives
        // MASK, "Transparent" gives BLEND, and any other tag (or none) gives OPAQUE.
        // GenerateMaterial sets this tag through SetOverrideTag, so a generated material reads
        // back the same way.
        switch (mat.GetTag("RenderType", false))
        {
            case "TransparentCutout":
                alphaMode = "MASK";
                break;
            case "Transparent":
                alphaMode = "BLEND";
                break;
            default:
                alphaMode = "OPAQUE";
                break;
        }
        materialData.properties.Add(new Property()
        {
            key = "alphaMode",
            type = "Enum",
            description = "",
            _string = alphaMode,
        });

        // doubleSided is true only when the shader has _Cull and its value equals CullMode.Off. A
        // shader without _Cull is always reported as single-sided.
        materialData.properties.Add(new Property()
        {
            key = "doubleSided",
            type = "Bool",
            description = "",
            _bool = mat.HasProperty("_Cull") && mat.GetInt("_Cull") == (float)CullMode.Off,//doublesided
        });
        // The flag is read from the keyword state only when _EMISSION appears in the keyword list.
        // Otherwise it is set to false, so emission entries are skipped below.
        if (mat.shaderKeywords.Contains("_EMISSION"))
        {
            materialData.emissionEnable = mat.IsKeywordEnabled("_EMISSION");
        }
        else
        {
            materialData.emissionEnable = false;
        }
        for (int i = 0; i < mat.shader.GetPropertyCount(); i++)
        {
            string value = mat.shader.GetPropertyName(i);
            switch (value)
            {
                // These blend and UV-set values are not stored. UpdateMaterial and
                // GenerateMaterial derive the blend values from _Mode when the record is applied.
                case "_SrcBlend":
                case "_DstBlend":
                case "_ZWrite":
                case "_UVSec":
                    //不需要对这些参数进行保存。
                    continue;
            }
            // While emission is off, the emission color and map are left out. Applying the record
            // then leaves them at their reset defaults.
            if (mat.shader.GetPropertyName(i) == "_EmissionColor" && !materialData.emissionEnable)
            {
                continue;
            }

            if (mat.shader.GetPropertyName(i) == "_EmissionMap" && !materialData.emissionEnable)
            {
                continue;
            }
            Property property = new Property()
            {
                key = value
            };
            switch (mat.shader.GetPropertyType(i))
            {
                case ShaderPropertyType.Color:
                    property.type = "Color";
                    property._color = mat.GetColor(mat.shader.GetPropertyName(i));
                    break;
                case ShaderPropertyType.Vector:
                    property.type = "Vector";
                    property._vector4 = mat.GetVector(mat.shader.GetPropertyName(i));
                    break;
                case ShaderPropertyType.Float:
                    property.type = "Float";
                    property._float = mat.GetFloat(mat.shader.GetPropertyName(i));
                    break;
                case ShaderPropertyType.Range:
                    property.type = "Range";
                    property._float = mat.GetFloat(mat.shader.GetPropertyName(i));
                    property._range_limited = mat.shader.GetPropertyRangeLimits(i);
                    break;
                case ShaderPropertyType.Texture:
                    // In C#, continue inside this switch moves on to the next shader property. For
                    // this shader, textures are neither uploaded nor added to the list.
                    if (mat.shader.name == "Unlit/ScreenCutoutShader")
                        continue;
                    property.type = "Texture";
                    // A property with an empty texture slot gets a null type, which keeps it out
                    // of the list at the end of the iteration.
                    if (mat.GetTexture(mat.shader.GetPropertyName(i)) == null)
                    {
                        property.type = null;
                    }
                    else
                    {
                        property.texture = mat.GetTexture(mat.shader.GetPropertyName(i));
                        string generalPATH = FileTools.GetGeneralUploadDirectory();
                        // A new GUID keeps each upload's file name unique, for example
                        // "<guid>__MainTex.jpg". DeCompress supplies a readable copy, because the
                        // bound texture may be compressed or not readable on the CPU.
                        string fileName = System.Guid.NewGuid().ToString() + "_" + property.key + ".jpg";
                        byte[] Tex2DBytes = DeCompress(property.texture).EncodeToJPG();
                        FileTools.WriteFile(Tex2DBytes, Path.Combine(generalPATH, fileName));
                        string s3_folder = $"Users/{User.Instance.ID}/{SettingData.S3UserFolderType.Material.ToString()}/";
                        // Each upload is awaited before the next shader property is read, so
                        // textures are uploaded one at a time in shader property order.
                        string url = await CloudService.Instance.UploadFileAsync(generalPATH, s3_folder, fileName);
                        property.texture_url = url;
                        // size is the total number of JPG bytes uploaded in this call. Only
                        // textures add to it.
                        size += Tex2DBytes.Length;
                        property.texture_scale = mat.GetTextureScale(mat.shader.GetPropertyName(i));
                    }
                    break;
                case ShaderPropertyType.Int:
                    property.type = "Int";
                    property._int = mat.GetInt(mat.shader.GetPropertyName(i));
                    break;
            }
            property.description = mat.shader.GetPropertyDescription(i);
            if (property.type != null)
                materialData.properties.Add(property);
        }
        materialData.size = size;
        // The source texture object is kept on the property, not the decompressed copy. The record
        // is then written back onto the material it holds, which resets any property left out
        // above.
        UpdateMaterial(materialData.material, materialData);
    }

    /// <summary>
    /// Builds a new record from a live material without uploading anything. Textures are copied in
    /// memory, and the record's own material is generated from the copy.
    /// </summary>
    public static MaterialData RecordMaterial(Material mat)
    {
        // Each call gets a new GUID id and a zero size. Size only grows when Serialize or
        // UpdateMaterialData encodes and uploads textures.
        MaterialData materialData = new MaterialData()
        {
            id = System.Guid.NewGuid().ToString(),
            reference = "",
            name = mat.name,
            shader = mat.shader.name,
            size = 0,
            properties = new System.Collections.Generic.List<Property>(),
        };
        string alphaMode;
        switch (mat.GetTag("RenderType", false))
        {
            case "TransparentCutout":
                alphaMode = "MASK";
                break;
            case "Transparent":
                alphaMode = "BLEND";
                break;
            default:
                alphaMode = "OPAQUE";
                break;
        }
        materialData.properties.Add(new Property()
        {
            key = "alphaMode",
            type = "Enum",
            description = "",
            _string = alphaMode,
        });

        materialData.properties.Add(new Property()
        {
            key = "doubleSided",
            type = "Bool",
            description = "",
            _bool = mat.HasProperty("_Cull") && mat.GetInt("_Cull") == (float)CullMode.Off,//doublesided
        });
        // Unlike UpdateMaterialData, there is no else branch here. When _EMISSION is not in the
        // keyword list, emissionEnable keeps the initial value of the new record.
        if (mat.shaderKeywords.Contains("_EMISSION"))
        {
            materialData.emissionEnable = mat.IsKeywordEnabled("_EMISSION");
        }
        for (int i = 0; i < mat.shader.GetPropertyCount(); i++)
        {
            string value = mat.shader.GetPropertyName(i);
            switch (value)
            {
                case "_SrcBlend":
                case "_DstBlend":
                case "_ZWrite":
                case "_UVSec":
                    //不需要对这些参数进行保存。
                    continue;
            }
            if (mat.shader.GetPropertyName(i) == "_EmissionColor" && !materialData.emissionEnable)
            {
                continue;
            }

            if (mat.shader.GetPropertyName(i) == "_EmissionMap" && !materialData.emissionEnable)
            {
                continue;
            }
            Property property = new Property()
            {
                key = value
            };
            switch (mat.shader.GetPropertyType(i))
            {
                case ShaderPropertyType.Color:
                    property.type = "Color";
                    property._color = mat.GetColor(mat.shader.GetPropertyName(i));
                    break;
                case ShaderPropertyType.Vector:
                    property.type = "Vector";
                    property._vector4 = mat.GetVector(mat.shader.GetPropertyName(i));
                    break;
                case ShaderPropertyType.Float:
                    property.type = "Float";
                    property._float = mat.GetFloat(mat.shader.GetPropertyName(i));
                    break;
                case ShaderPropertyType.Range:
                    property.type = "Range";
                    property._float = mat.GetFloat(mat.shader.GetPropertyName(i));
                    property._range_limited = mat.shader.GetPropertyRangeLimits(i);
                    break;
                case ShaderPropertyType.Texture:
                    property.type = "Texture";
                    if (mat.GetTexture(mat.shader.GetPropertyName(i)) == null)
                    {
                        property.type = null;
                    }
                    else if (mat.GetTexture(mat.shader.GetPropertyName(i)).GetType() == typeof(Texture2D))
                    {
                        // Texture2D sources are replaced with a readable, uncompressed copy.
                        // Serialize can then encode it later, and the record does not share the
                        // original asset.
                        Texture2D texture2D = DeCompress(mat.GetTexture(mat.shader.GetPropertyName(i)));
                        texture2D.Apply();
                        property.texture = texture2D;
                    }
                    else if (mat.GetTexture(mat.shader.GetPropertyName(i)).GetType() == typeof(RenderTexture))
                    {
                        // A RenderTexture source gets a new RenderTexture built from the same
                        // descriptor, so its size and format match the original.
                        RenderTexture renderTexture = new RenderTexture(((RenderTexture)mat.GetTexture(mat.shader.GetPropertyName(i))).descriptor);
                        property.texture = renderTexture;
                    }
                    // The scale is read even when the type was set to null, but such a property is
                    // not added to the list.
                    property.texture_scale = mat.GetTextureScale(mat.shader.GetPropertyName(i));
                    break;
                case ShaderPropertyType.Int:
                    property.type = "Int";
                    property._int = mat.GetInt(mat.shader.GetPropertyName(i));
                    break;
            }
            property.description = mat.shader.GetPropertyDescription(i);
            if (property.type != null)
                materialData.properties.Add(property);
        }
        // The record's material is generated from the copied data, so later edits to the record's
        // material do not touch mat.
        materialData.material = GenerateMaterial(materialData);
        return materialData;
    }

    /// <summary>
    /// Creates a new material from the record. Because the material is new and has no prior
    /// keywords or values, no reset pass is needed: shader defaults cover anything the record
    /// leaves out.
    /// </summary>
    public static Material GenerateMaterial(MaterialData materialData)
    {
        // Shader.Find resolves the stored shader name, and the stored name is passed through
        // UnicodeToString before use.
        Material mat = new Material(Shader.Find(materialData.shader))
        {
            name = materialData.name.UnicodeToString()
        };
        // Here emission is set in both directions, because nothing else has cleared the keyword on
        // the new material.
        if (materialData.emissionEnable)
        {
            mat.EnableKeyword("_EMISSION");
        }
        else
        {
            mat.DisableKeyword("_EMISSION");
        }


        // The property handling matches UpdateMaterial. The differences are in the _Mode block
        // below, which also writes _Mode and the RenderType tag.
        foreach (Property data in materialData.properties)
        {
            switch (data.type)
            {
                case "Color":
                    mat.SetColor(data.key, data._color);
                    break;

                case "Vector":
                    mat.SetVector(data.key, data._vector4);
                    break;

                case "Range":
                case "Float":
                    mat.SetFloat(data.key, data._float);
                    if (data.key == "_GlossyReflections")
                    {
                        if (data._float == 0)
                        {
                            mat.EnableKeyword("_GLOSSYREFLECTIONS_OFF");
                        }
                        else
                        {
                            mat.DisableKeyword("_GLOSSYREFLECTIONS_OFF");
                        }
                    }
                    if (data.key == "_SpecularHighlights")
                    {
                        if (data._float == 0)
                        {
                            mat.EnableKeyword("_SPECULARHIGHLIGHTS_OFF");
                        }
                        else
                        {
                            mat.DisableKeyword("_SPECULARHIGHLIGHTS_OFF");
                        }
                    }
                    if (data.key == "_DetailTex")
                    {
                        if (data._float == 1)
                        {
                            mat.EnableKeyword("_TEX_ON");
                        }
                        else
                        {
                            mat.DisableKeyword("_TEX_ON");
                        }
                    }
                    if (data.key == "_TintColor")
                    {
                        if (data._float == 1)
                        {
                            mat.EnableKeyword("_COLOR_ON");
                        }
                        else
                        {
                            mat.DisableKeyword("_COLOR_ON");
                        }
                    }
                    if (data.key == "_VertexColor")
                    {
                        if (data._float == 1)
                        {
                            mat.EnableKeyword("_VCOLOR_ON");
                        }
                        else
                        {
                            mat.DisableKeyword("_VCOLOR_ON");
                        }
                    }
                    break;

                case "Texture":
                    if (data.key == "_MetallicGlossMap")
                    {
                        mat.EnableKeyword("_METALLICGLOSSMAP");
                    }
                    if (data.key == "_SpecGlossMap")
                    {
                        mat.EnableKeyword("_SPECGLOSSMAP");
                    }
                    if (data.key == "_BumpMap")
                    {
                        mat.EnableKeyword("_NORMALMAP");
                    }
                    if (data.key == "_ParallaxMap")
                    {
                        mat.EnableKeyword("_PARALLAXMAP");
                    }
                    // A null texture reference (for example a property whose download failed to
                    // decode) simply leaves the slot empty.
                    mat.SetTexture(data.key, data.texture);
                    mat.SetTextureScale(data.key, data.texture_scale);
                    break;

                case "Int":
                    mat.SetInt(data.key, data._int);
                    break;
            }
            ///这里刷新rendermode和queue;
            if (data.key == "_Mode")
            {
                // Same mode table as UpdateMaterial: 0 opaque, 1 cutout, 2 fade, 3 transparent.
                // Other values change nothing. The list-order rule for _Cutoff applies here too.
                switch (data._float)
                {
                    case 0:
                        {
                            ////Opaque
                            mat.SetFloat("_Mode", 0);
                            // The RenderType override tag is what RecordMaterial and
                            // UpdateMaterialData read back to choose alphaMode. For example, mode
                            // 1 gives TransparentCutout, which reads back as MASK.
                            mat.SetOverrideTag("RenderType", "Opaque");
                            mat.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
                            mat.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.Zero);
                            mat.SetInt("_ZWrite", 1);
                            mat.DisableKeyword("_ALPHATEST_ON");
                            mat.DisableKeyword("_ALPHABLEND_ON");
                            mat.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                            mat.renderQueue = 2450;
                        }
                        break;
                    case 1:
                        {
                            ////CutOut
                            mat.SetFloat("_Mode", 1);
                            mat.SetOverrideTag("RenderType", "TransparentCutout");
                            mat.EnableKeyword("_ALPHATEST_ON");
                            mat.DisableKeyword("_ALPHABLEND_ON");
                            mat.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                            mat.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
                            mat.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.Zero);
                            mat.SetInt("_ZWrite", 1);
                            mat.SetFloat("_Cutoff", 0.5f);
                            mat.renderQueue = 2450;
                        }
                        break;
                    case 2:
                        {
                            //Fade
                            mat.SetFloat("_Mode", 2);
                            mat.SetOverrideTag("RenderType", "Transparent");
                            mat.DisableKeyword("_ALPHATEST_ON");
                            mat.EnableKeyword("_ALPHABLEND_ON");
                            mat.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                            mat.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                            mat.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                            mat.SetInt("_ZWrite", 0);
                            mat.renderQueue = 3000;
                        }
                        break;
                    case 3:
                        {
                            //Transparent
                            mat.SetFloat("_Mode", 3);
                            mat.SetOverrideTag("RenderType", "Transparent");
                            mat.DisableKeyword("_ALPHATEST_ON");
                            mat.DisableKeyword("_ALPHABLEND_ON");
                            mat.EnableKeyword("_ALPHAPREMULTIPLY_ON");
                            mat.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
                            mat.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                            mat.SetInt("_ZWrite", 0);
                            mat.renderQueue = 3000;
                        }
                        break;
                }
            }
        }
        return mat;
    }

    /// <summary>
    /// Turns a record into JSON. Every Texture property is encoded as PNG, written to the upload
    /// directory and uploaded, and its URL is written both into the JSON and back onto the
    /// property.
    /// </summary>
    public static async Task<JObject> Serialize(MaterialData data)
    {
        int size = 0;
        // These keys are the ones Deserialize reads. It requires all of them except
        // emission_enable.
        JObject json = new JObject
        {
            { "id", data.id },
            { "res_name", data.name },
            { "shader", data.shader },
            { "reference", data.reference},
            { "emission_enable" ,data.emissionEnable}
        };

        JArray propertiesJarray = new JArray();
        foreach (Property property in data.properties)
        {
            JObject propertyJson = new JObject()
            {
                { "key",property.key},
                { "type",property.type},
                { "description",property.description},
            };
            // Each property's value is encoded as text or a JSON number by type: colors, vectors
            // and scales as strings through the AsString helpers; floats, ints and bools natively.
            switch (property.type)
            {
                case "Color":
                    propertyJson.Add("value", property._color.AsStringRGBA());
                    break;
                case "Vector":
                    propertyJson.Add("value", property._vector4.AsString());
                    break;
                case "Range":
                    propertyJson.Add("value", property._float);
                    propertyJson.Add("rangeLimited", property._range_limited.AsString());
                    break;
                case "Float":
                    propertyJson.Add("value", property._float);
                    break;
                case "Texture":
                    // For this shader, texture entries are skipped entirely. continue skips the
                    // Add at the end of the loop, so the entry does not appear in the JSON array.
                    if (data.shader == "Unlit/ScreenCutoutShader")
                        continue;
                    string generalPATH = FileTools.GetGeneralUploadDirectory();
                    // Serialize encodes PNG, while UpdateMaterialData encodes JPG.
                    // property.texture must be set, because its width and height are read by
                    // DeCompress.
                    string fileName = Guid.NewGuid().ToString() + "_" + property.key + ".png";
                    byte[] Tex2DBytes = DeCompress(property.texture).EncodeToPNG();
                    FileTools.WriteFile(Tex2DBytes, Path.Combine(generalPATH, fileName));
                    string s3_folder = $"Users/{User.Instance.ID}/{SettingData.S3UserFolderType.Material.ToString()}/";
                    string url = await CloudService.Instance.UploadFileAsync(generalPATH, s3_folder, fileName);
                    // Writing the URL onto the property means the record itself now points at the
                    // newly uploaded file. Earlier URLs are replaced without being deleted.
                    property.texture_url = url;

                    propertyJson.Add("value", property.texture_url);
                    propertyJson.Add("scale", property.texture_scale.AsString());
                    size += Tex2DBytes.Length;
                    break;
                case "Int":
                    propertyJson.Add("value", property._int);
                    break;
                case "Enum":
                    propertyJson.Add("value", property._string);
                    break;
                case "Bool":
                    propertyJson.Add("value", property._bool);
                    break;
                // Types not listed here, including a null type, produce an entry with only key,
                // type and description, and no value.
                default:
                    break;
            }
            propertiesJarray.Add(propertyJson);
        }
        // size is written as a string. Deserialize reads it back with Newtonsoft's explicit int
        // conversion, which parses the string.
        json["size"] = size.ToString();
        json.Add("properties", propertiesJarray);
        return json;
    }

    /// <summary>
    /// Rebuilds a record from JSON. With isTemp true (the default), textures are not downloaded and
    /// no material is built; only URLs and scales are kept until RestoreMaterial runs. With isTemp
    /// false, textures are fetched and the material is generated at once.
    /// </summary>
    public static async Task<MaterialData> Deserialize(JObject json, bool isTemp = true)
    {
        // id, res_name, shader, reference and size must be present: the indexer returns null for a
        // missing key, and ToString or the cast would then throw. A missing emission_enable is
        // read as false.
        MaterialData materialData = new MaterialData()
        {
            id = json["id"].ToString(),
            name = json["res_name"].ToString().UnicodeToString(),
            shader = json["shader"].ToString(),
            reference = json["reference"].ToString(),
            size = (int)json["size"],
            emissionEnable = json["emission_enable"] != null ? (bool)json["emission_enable"] : false,
            isTemp = isTemp,
            properties = new System.Collections.Generic.List<Property>()
        };
        // Unlike Serialize, every entry is added, including those with unknown types, and the
        // description may be null.
        foreach (JToken propertyJSON in json["properties"])
        {
            Property property = new Property()
            {
                key = propertyJSON["key"].ToString(),
                type = propertyJSON["type"].ToString(),
                description = propertyJSON["description"]?.ToString(),
            };
            switch (propertyJSON["type"].ToString())
            {
                case "Color":
                    property._color = propertyJSON["value"].ToString().AsColor();
                    break;
                case "Vector":
                    property._vector4 = propertyJSON["value"].ToString().AsVec4();
                    break;
                case "Range":
                    property._float = (float)propertyJSON["value"];
                    property._range_limited = propertyJSON["rangeLimited"].ToString().AsVec2();
                    break;
                case "Float":
                    property._float = (float)propertyJSON["value"];
                    break;
                case "Texture":
                    property.texture_url = propertyJSON["value"].ToString();
                    // The cache path comes from the URL, so the same URL always maps to the same
                    // cache file.
                    if (!isTemp)
                    {
                        string path = Downloader.GetCacheFilesLocation() + Downloader.UrlToCacheFileName(property.texture_url);
                        try
                        {
                            await Downloader.Instance.DownloadFileAsync(property.texture_url, path, false);
                            byte[] data = await FileTools.ReadFile(path);
                            Texture2D texture2D = new Texture2D(2, 2);
                            // LoadImage resizes the 2x2 placeholder to the image's real size. If
                            // decoding fails, property.texture is left unset and GenerateMaterial
                            // leaves that slot empty.
                            if (texture2D.LoadImage(data))
                            {
                                property.texture = texture2D;
                            }
                        }
                        catch (Exception)
                        {
                            // Any download or read failure falls back to a blank 2x2 texture, so
                            // the properties that follow are still processed.
                            property.texture = new Texture2D(2, 2);
                        }
                    }
                    // The scale is read whether or not the texture was loaded, so a temporary
                    // record still keeps its tiling.
                    property.texture_scale = propertyJSON["scale"].ToString().AsVec2();

                    break;
                case "Int":
                    property._int = (int)propertyJSON["value"];
                    break;
                case "Enum":
                    property._string = propertyJSON["value"].ToString();
                    break;
                case "Bool":
                    property._bool = (bool)propertyJSON["value"];
                    break;
                default:
                    break;
            }
            materialData.properties.Add(property);
        }
        // Temporary records keep material unset. RestoreMaterial fills it in later.
        if (!isTemp)
        {
            materialData.material = GenerateMaterial(materialData);
        }
        return materialData;
    }

    ///<summary>
    /// 连接网络根据url重置texture。
    /// </summary>
    public static async Task RestoreMaterial(MaterialData materialData)
    {
        // isGenerating acts as a cooperative guard. A second call for the same record yields each
        // frame until the first call clears the flag, so textures are not downloaded or the
        // material generated twice at the same time.
        while (materialData.isGenerating)
        {
            await Task.Yield();
        }
        materialData.isGenerating = true;
        // Every Texture property is downloaded again from its URL, whatever its current texture.
        // The decode and fallback rules match Deserialize.
        foreach (Property property in materialData.properties)
        {
            if (property.type == "Texture")
            {
                string path = Downloader.GetCacheFilesLocation() + Downloader.UrlToCacheFileName(property.texture_url);
                try
                {
                    await Downloader.Instance.DownloadFileAsync(property.texture_url, path, false);
                    byte[] data = await FileTools.ReadFile(path);
                    Texture2D texture2D = new Texture2D(2, 2);
                    if (texture2D.LoadImage(data))
                    {
                        property.texture = texture2D;
                    }
                }
                catch (Exception)
                {
                    property.texture = new Texture2D(2, 2);
                }
            }
        }
        // Only after all textures are in place is the material generated and the record marked
        // non-temporary. Then the guard is released for any waiting caller.
        materialData.material = GenerateMaterial(materialData);
        materialData.isTemp = false;
        materialData.isGenerating = false;
    }

    /// <summary>
    /// Deletes the cloud files behind a record's texture URLs. The record is not changed: URLs stay
    /// on the properties, unlike the delPre path in UpdateMaterialData.
    /// </summary>
    public static void DeleteMaterialData(MaterialData data)
    {
        foreach (Property property in data.properties)
        {
            if (property.type == "Texture" && !string.IsNullOrEmpty(property.texture_url))
            {
                // Files under the shared online-resource materials path are kept, and only an
                // error is logged. The delete callback's message is discarded.
                if (!property.texture_url.Contains("sample0app0assets/OnlineResource/Materials"))
                {
                    CloudService.Instance.DeleteFile(property.texture_url, (string msg) => { });
                }
                else
                {
                    Debug.LogError("try to delete online resource");
                }
            }
        }
    }

    /// <summary>
    /// Makes a CPU-readable Texture2D copy of any texture by drawing it on the GPU and reading the
    /// pixels back. This is how compressed or non-readable textures become encodable.
    /// </summary>
    public static Texture2D DeCompress(Texture source)
    {
        // The temporary target matches the source size, has no depth buffer and uses default
        // format and color space. It is returned to Unity's pool once the pixels are read.
        RenderTexture renderTex = RenderTexture.GetTemporary(
                   source.width,
                   source.height,
                   0,
                   RenderTextureFormat.Default,
                   RenderTextureReadWrite.Default);

        // The blit draws the source into the temporary target, which turns any compressed format
        // into plain pixels.
        Graphics.Blit(source, renderTex);
        RenderTexture previous = RenderTexture.active;
        RenderTexture.active = renderTex;
        // ReadPixels reads from the currently active RenderTexture, which is why the temporary
        // target is made active just before it.
        Texture2D readableText = new Texture2D(source.width, source.height);
        readableText.ReadPixels(new Rect(0f, 0f, renderTex.width, renderTex.height), 0, 0);
        readableText.Apply();
        // The previous active target is restored, so the surrounding rendering is left as it was
        // before the call.
        RenderTexture.active = previous;
        RenderTexture.ReleaseTemporary(renderTex);
        return readableText;
    }
}
