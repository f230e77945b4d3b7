/*
 * Gathers the distinct materials under an object into Units and converts them to and from JSON.
 * Setup or Review builds the units from RawImages, Images and renderers. Bake writes each unit's
 * shader, colour, indices, queue and Standard parameters. Review applies entries back to units
 * that have the same name, renderer index and material index. Review also accepts the short index
 * keys ren_idx and mat_idx, which Bake never writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

using Newtonsoft.Json.Linq;

using UnityEngine;
using UnityEngine.UI;

public class ValvovexMaterial : MonoBehaviour
{
    public Action<Unit> IsUpdate;
    /// <summary>
    /// Wraps one Material with the renderer and slot indices it was found at, and forwards property
    /// access to that material.
    /// </summary>
    [Serializable]
    public class Unit
    {
        public Material material;
        public int rendererIndex;
        public int materialIndex;
        readonly Texture defaultTex;

        /// <summary>
        /// The name, shader and color properties read through to the live material; their private
        /// setters discard any value.
        /// </summary>
        public string name
        {
            get => material.name;
            private set 
            { }
        }
        public Shader shader
        {
            get => material.shader;
            private set
            { }
        }
        public Color color
        {
            get => material.color;
            private set
            { }
        }
        public Unit(Material material, int rendererIndex, int materialIndex)
        {
            this.material = material;
            this.rendererIndex = rendererIndex;
            this.materialIndex = materialIndex;
            defaultTex = material.HasProperty("_MainTex") ? material.GetTexture("_MainTex") : null;
        }
        public bool HasProperty(string key)
        {
            return material.HasProperty(key);
        }
        public void SetShader(string shaderName)
        {
            material.shader = Shader.Find(shaderName);
        }
        public void RenderQueue(int value)
        {
            material.renderQueue = value;
        }
        public int GetRenderQueue()
        {
            return material.renderQueue;
        }
        public void EnableKeyword(string key)
        {
            material.EnableKeyword(key);
        }
        public void DisableKeyword(string key)
        {
            material.DisableKeyword(key);
        }
        public Color GetColor(string key)
        {
            if (material.HasProperty(key))
            {
                return material.GetColor(key);
            }
            else
            {
                return Color.white;
            }
        }
        /// <summary>
        /// A null or empty key writes material.color. A named key is written only when the material
        /// has that property.
        /// </summary>
        public void SetColor(string key, Color value)
        {
            if (!string.IsNullOrEmpty(key))
            {
                if (material.HasProperty(key))
                {
                    material.SetColor(key, value);
                }
            }
            else
            {
                material.color = value;
            }
        }
        /// <summary>
        /// Unlike GetColor, the float, int and texture accessors do not check that the property
        /// exists.
        /// </summary>
        public float GetFloat(string key)
        {
            return material.GetFloat(key);
        }
        public void SetFloat(string key, float value)
        {
            material.SetFloat(key, value);
        }
        public int GetInt(string key)
        {
            return material.GetInt(key);
        }
        public void SetInt(string key, int value)
        {
            material.SetInt(key, value);
        }
        public Texture GetTexture(string key)
        {
            return material.GetTexture(key);
        }
        public void SetTexture(string key, Texture value)
        {
            material.SetTexture(key, value);
        }
    }
    [SerializeField]
    public List<Unit> units = new List<Unit>();
    /// <summary>
    /// Rebuilds the units from the object, then checks every JSON entry against every unit. Each
    /// unit that matches an entry is updated, and entries without a name are skipped.
    /// </summary>
    public void Review(GameObject obj, JArray jsonList)
    {
        units = GenerateUnits(obj);
        foreach (JToken json in jsonList)
        {
            foreach (Unit unit in units)
            {
                // The short keys are preferred, with a fallback to the long keys that Bake writes.
                var rendererIndex = json["ren_idx"] != null ? (int)json["ren_idx"] : (int)json["rendererIndex"];
                var materialIndex = json["mat_idx"] != null ? (int)json["mat_idx"] : (int)json["materialIndex"];
                if (json["name"] != null && json["name"].ToString() == unit.name && rendererIndex == unit.rendererIndex && materialIndex == unit.materialIndex)
                {
                    unit.SetShader(json["shader"].ToString());
                    // A material given this cutout shader gets the skybox camera's render texture
                    // as its main texture.
                    if (json["shader"].ToString() == "Unlit/ScreenCutoutShader" && unit.HasProperty("_MainTex"))
                    {
                        unit.SetTexture("_MainTex", SkyboxCamHelper.Instance.RenderTexture);
                    }
                    // A colour string that starts with an empty field is rewritten to plain white
                    // in the JSON itself, so the split below gives four numbers.
                    if (json["color"].ToString() == ",1,1,1,1")
                    {
                        json["color"] = "1,1,1,1";
                    }
                    // Expects at least four comma-separated parts in "r,g,b,a" order. For example,
                    // "1,0.5,0,1" gives full red, half green, no blue and full alpha.
                    var color = json["color"].ToString().Split(',');
                    if (unit.HasProperty("_Color"))
                    {
                        // float.Parse uses the invariant culture, the same culture Bake writes
                        // with.
                        unit.SetColor("_Color", new Color(float.Parse(color[0], CultureInfo.InvariantCulture), float.Parse(color[1], CultureInfo.InvariantCulture), float.Parse(color[2], CultureInfo.InvariantCulture), float.Parse(color[3], CultureInfo.InvariantCulture)));
                    }
                    else
                    {
                        unit.SetColor(null, new Color(float.Parse(color[0], CultureInfo.InvariantCulture), float.Parse(color[1], CultureInfo.InvariantCulture), float.Parse(color[2], CultureInfo.InvariantCulture), float.Parse(color[3], CultureInfo.InvariantCulture)));
                    }

                    // This queue is applied before the mode. For Standard materials that have a
                    // mode, StandardShaderInit then replaces it.
                    if (json["render_queue"] != null)
                    {
                        unit.RenderQueue((int)json["render_queue"]);
                    }


                    // Tests the shader that was just set from the JSON, not the one the material
                    // had before.
                    if (unit.shader.name == ("Standard"))
                    {
                        if (json["mode"] != null)
                        {
                            StandardShaderInit(unit, (int)json["mode"]);
                        }

                        if (json["cut_off"] != null)
                        {
                            unit.SetFloat("_Cutoff", (float)json["cut_off"]);
                        }


                        // The metallic keyword follows whether a metallic gloss map texture
                        // exists, and is only touched when the entry has a metallic value.
                        if (json["metallic"] != null)
                        {
                            unit.SetFloat("_Metallic", (float)json["metallic"]);
                            if (unit.GetTexture("_MetallicGlossMap") != null)
                            {
                                unit.EnableKeyword("_METALLICGLOSSMAP");
                            }
                            else
                            {
                                unit.DisableKeyword("_METALLICGLOSSMAP");
                            }
                        }

                        // Emission is switched on when an emission map exists but is never
                        // switched off here.
                        if (unit.GetTexture("_EmissionMap") != null)
                        {
                            unit.EnableKeyword("_EMISSION");
                        }

                        if (json["smoothness"] != null)
                        {
                            unit.SetFloat("_Glossiness", (float)json["smoothness"]);
                        }
                    }
                    else if (unit.shader.name == ("Garmetor/DoubleFace"))
                    {
                        // _ZSwitch follows the queue: 2450 gives 1, 3000 gives 0, and any other
                        // queue leaves it unchanged.
                        if (unit.GetRenderQueue() == 2450)
                        {
                            unit.SetInt("_ZSwitch", 1);
                        }
                        else if (unit.GetRenderQueue() == 3000)
                        {
                            unit.SetInt("_ZSwitch", 0);
                        }
                    }
                }
            }

        }

    }

    /// <summary>
    /// Collects RawImages first, then Images, then renderers, and skips any material reference
    /// already seen. UI units use the image's position in its own array for both indices, so a
    /// RawImage, an Image and a renderer can all have index 0, and only the name tells them apart.
    /// </summary>
    List<Unit> GenerateUnits(GameObject obj)
    {
        List<Unit> units = new List<Unit>();
        Renderer[] renderers = obj.GetComponentsInChildren<Renderer>();
        Image[] uiFrontImages = obj.GetComponentsInChildren<Image>();
        RawImage[] uiBackImages = obj.GetComponentsInChildren<RawImage>();
        List<Material> materials = new List<Material>();
        for (int i = 0; i < uiBackImages.Length; i++)
        {
            if (!materials.Contains(uiBackImages[i].material))
            {
                // Each image on the shared default UI material gets its own new UI/Default
                // material named after the image's object. The default material never enters the
                // seen list, so the next such image is replaced too.
                if (uiBackImages[i].material.name == "Default UI Material")
                {
                    uiBackImages[i].material = new Material(Shader.Find("UI/Default")) { name = uiBackImages[i].name };
                }
                materials.Add(uiBackImages[i].material);
                Unit unit = new Unit(uiBackImages[i].material, i, i);
                units.Add(unit);
            }
        }
        for (int i = 0; i < uiFrontImages.Length; i++)
        {
            if (!materials.Contains(uiFrontImages[i].material))
            {
                if (uiFrontImages[i].material.name == "Default UI Material")
                {
                    uiFrontImages[i].material = new Material(Shader.Find("UI/Default")) { name = uiFrontImages[i].name };
                }
                materials.Add(uiFrontImages[i].material);
                Unit unit = new Unit(uiFrontImages[i].material, i, i);
                units.Add(unit);
            }
        }
        for (var i = 0; i < renderers.Length; i++)
        {
            // Renderer units record the renderer index and the slot index. For example, renderer 2
            // with slots [A, B], where A was already seen, adds only B as (2, 1).
            var rendMaterials = renderers[i].sharedMaterials;
            for (var j = 0; j < rendMaterials.Length; j++)
            {
                if (!materials.Contains(rendMaterials[j]))
                {
                    materials.Add(rendMaterials[j]);
                    Unit unit = new Unit(rendMaterials[j], i, j);
                    units.Add(unit);
                }
            }
        }
        materials.Clear();
        return units;
    }

    /// <summary>
    /// Sets the blending, depth writes, keywords and queue for Standard modes 0 to 3, in the same
    /// way as ValvovexCodableModel. Any other mode value only sets _Mode.
    /// </summary>
    void StandardShaderInit(Unit choosingUnit, int mode)
    {
        choosingUnit.SetInt("_Mode", mode);
        switch (mode)
        {
            case 0:
                choosingUnit.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
                choosingUnit.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.Zero);
                choosingUnit.SetInt("_ZWrite", 1);
                choosingUnit.DisableKeyword("_ALPHATEST_ON");
                choosingUnit.DisableKeyword("_ALPHABLEND_ON");
                choosingUnit.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                // Mode 0 is Opaque but gets the AlphaTest queue (2450), matching
                // ValvovexCodableModel.
                choosingUnit.RenderQueue((int)UnityEngine.Rendering.RenderQueue.AlphaTest);
                break;
            case 1:
                choosingUnit.EnableKeyword("_ALPHATEST_ON");
                choosingUnit.DisableKeyword("_ALPHABLEND_ON");
                choosingUnit.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                choosingUnit.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
                choosingUnit.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.Zero);
                choosingUnit.SetInt("_ZWrite", 1);
                choosingUnit.SetFloat("_Cutoff", 0.5f);
                choosingUnit.RenderQueue((int)UnityEngine.Rendering.RenderQueue.AlphaTest);
                break;
            case 2:
                choosingUnit.DisableKeyword("_ALPHATEST_ON");
                choosingUnit.EnableKeyword("_ALPHABLEND_ON");
                choosingUnit.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                choosingUnit.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                choosingUnit.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                choosingUnit.SetInt("_ZWrite", 0);
                choosingUnit.RenderQueue((int)UnityEngine.Rendering.RenderQueue.Transparent);
                break;
            case 3:
                choosingUnit.DisableKeyword("_ALPHATEST_ON");
                choosingUnit.DisableKeyword("_ALPHABLEND_ON");
                choosingUnit.EnableKeyword("_ALPHAPREMULTIPLY_ON");
                choosingUnit.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
                choosingUnit.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                choosingUnit.SetInt("_ZWrite", 0);
                choosingUnit.RenderQueue((int)UnityEngine.Rendering.RenderQueue.Transparent);
                break;
        }
    }

    /// <summary>
    /// Builds the units without applying any JSON; Bake reads whatever units exist at that point.
    /// </summary>
    public void Setup(GameObject obj)
    {
        units = GenerateUnits(obj);
    }

    /// <summary>
    /// Writes one entry per unit using the long index keys, which Review accepts.
    /// </summary>
    public JArray Bake()
    {
        JArray jsonList = new JArray();
        foreach (Unit unit in units)
        {
            JObject json = new JObject()
            {
                { "name",unit.name},
                { "shader",unit.shader.name}
            };
            if (unit.HasProperty("_Color"))
            {
                // AsStringRGBA writes with the invariant culture, which must match the culture Review
                // parses with.
                json.Add("color", unit.GetColor("_Color").AsStringRGBA());
            }
            else
            {
                // Materials without _Color are written as white.
                json.Add("color", "1,1,1,1");
            }
            json.Add("rendererIndex", unit.rendererIndex);
            json.Add("materialIndex", unit.materialIndex);
            json.Add("render_queue", unit.GetRenderQueue());
            // Only Standard units carry mode, cut_off, metallic and smoothness, and a missing
            // _Cutoff is written as 0.5.
            if (unit.shader.name == "Standard")
            {
                json.Add("mode", unit.GetInt("_Mode"));
                if (unit.HasProperty("_Cutoff"))
                {
                    json.Add("cut_off", unit.GetFloat("_Cutoff"));
                }
                else
                {
                    json.Add("cut_off", 0.5f);
                }
                json.Add("metallic", unit.GetFloat("_Metallic"));
                json.Add("smoothness", unit.GetFloat("_Glossiness"));
            }
            jsonList.Add(json);

        }
        return jsonList;
    }
}
