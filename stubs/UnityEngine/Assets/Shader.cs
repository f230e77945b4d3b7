// Stand-in for the Unity engine (UnityEngine): Shader. Find gives a shader of that name; its property
// list comes from a small table of the shaders the program names (nothing is compiled or drawn).
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        internal sealed class Property
        {
            public string name;
            public ShaderPropertyType type;
            public string description;
            public Vector4 defaultValue;
            public Vector2 range;
        }

        private static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, int> s_PropertyIds = new Dictionary<string, int>();
        private static readonly List<string> s_PropertyNames = new List<string>();

        private readonly List<Property> m_Properties = new List<Property>();

        private Shader(string shaderName)
        {
            name = shaderName;
            renderQueue = 2000;
            Describe(this);
        }

        public int renderQueue { get; private set; }

        internal List<Property> Properties { get { return m_Properties; } }

        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            Shader shader;
            // Any non-empty name yields a shader, made once and then cached by name, so callers
            // here never get null for it; Unity's Find returns null for a shader that does not
            // exist.
            if (!s_Shaders.TryGetValue(name, out shader))
            {
                shader = new Shader(name);
                s_Shaders[name] = shader;
            }
            return shader;
        }

        public static int PropertyToID(string name)
        {
            int id;
            if (!s_PropertyIds.TryGetValue(name, out id))
            {
                id = s_PropertyNames.Count + 1;
                s_PropertyIds[name] = id;
                s_PropertyNames.Add(name);
            }
            return id;
        }

        internal static string IDToName(int id)
        {
            return id >= 1 && id <= s_PropertyNames.Count ? s_PropertyNames[id - 1] : null;
        }

        public int GetPropertyCount()
        {
            return m_Properties.Count;
        }

        public string GetPropertyName(int propertyIndex)
        {
            return m_Properties[propertyIndex].name;
        }

        public ShaderPropertyType GetPropertyType(int propertyIndex)
        {
            return m_Properties[propertyIndex].type;
        }

        public string GetPropertyDescription(int propertyIndex)
        {
            return m_Properties[propertyIndex].description;
        }

        public Vector2 GetPropertyRangeLimits(int propertyIndex)
        {
            Property p = m_Properties[propertyIndex];
            if (p.type != ShaderPropertyType.Range)
            {
                throw new ArgumentException("Property is not a Range");
            }
            return p.range;
        }

        internal Property FindProperty(string propertyName)
        {
            return m_Properties.Find(p => p.name == propertyName);
        }

        // The property table. Each entry: name, type, description, default (x y z w), range.
        private void Add(string propName, ShaderPropertyType type, string description, float x = 0f, float y = 0f, float z = 0f, float w = 0f)
        {
            m_Properties.Add(new Property { name = propName, type = type, description = description, defaultValue = new Vector4(x, y, z, w) });
        }

        private void Range(string propName, string description, float value, float min, float max)
        {
            m_Properties.Add(new Property { name = propName, type = ShaderPropertyType.Range, description = description, defaultValue = new Vector4(value, 0f, 0f, 0f), range = new Vector2(min, max) });
        }

        private void Tex(string propName, string description)
        {
            Add(propName, ShaderPropertyType.Texture, description);
        }

        private void Col(string propName, string description, float r = 1f, float g = 1f, float b = 1f, float a = 1f)
        {
            Add(propName, ShaderPropertyType.Color, description, r, g, b, a);
        }

        private static void Describe(Shader s)
        {
            // A name missing from this table gets a shader with no properties and queue 2000,
            // while Unity takes the property list and render queue from the real compiled shader.
            switch (s.name)
            {
                case "Standard":
                case "Autodesk Interactive":
                    s.Col("_Color", "Color");
                    s.Tex("_MainTex", "Albedo");
                    s.Range("_Cutoff", "Alpha Cutoff", 0.5f, 0f, 1f);
                    s.Range("_Glossiness", "Smoothness", 0.5f, 0f, 1f);
                    s.Range("_GlossMapScale", "Smoothness Scale", 1f, 0f, 1f);
                    s.Range("_Metallic", "Metallic", 0f, 0f, 1f);
                    s.Tex("_MetallicGlossMap", "Metallic");
                    if (s.name == "Autodesk Interactive")
                    {
                        s.Tex("_SpecGlossMap", "Roughness Map");
                    }
                    s.Add("_SpecularHighlights", ShaderPropertyType.Float, "Specular Highlights", 1f);
                    s.Add("_GlossyReflections", ShaderPropertyType.Float, "Glossy Reflections", 1f);
                    s.Add("_BumpScale", ShaderPropertyType.Float, "Scale", 1f);
                    s.Tex("_BumpMap", "Normal Map");
                    s.Range("_Parallax", "Height Scale", 0.02f, 0.005f, 0.08f);
                    s.Tex("_ParallaxMap", "Height Map");
                    s.Range("_OcclusionStrength", "Strength", 1f, 0f, 1f);
                    s.Tex("_OcclusionMap", "Occlusion");
                    s.Col("_EmissionColor", "Color", 0f, 0f, 0f, 1f);
                    s.Tex("_EmissionMap", "Emission");
                    s.Add("_UVSec", ShaderPropertyType.Float, "UV Set for secondary textures");
                    s.Add("_Mode", ShaderPropertyType.Float, "__mode");
                    s.Add("_SrcBlend", ShaderPropertyType.Float, "__src", 1f);
                    s.Add("_DstBlend", ShaderPropertyType.Float, "__dst");
                    s.Add("_ZWrite", ShaderPropertyType.Float, "__zw", 1f);
                    break;
                case "Unlit/Color":
                case "Blocks/Basic":
                case "Blocks/BlocksGlass":
                case "Blocks/BlocksGem":
                    s.Col("_Color", "Main Color");
                    break;
                case "Unlit/Texture":
                case "Unlit/ScreenCutoutShader":
                    s.Tex("_MainTex", "Base (RGB)");
                    break;
                case "Unlit/Transparent":
                    s.Tex("_MainTex", "Base (RGB) Trans (A)");
                    s.renderQueue = 3000;
                    break;
                case "Unlit/Transparent Cutout":
                    s.Tex("_MainTex", "Base (RGB) Trans (A)");
                    s.Range("_Cutoff", "Alpha cutoff", 0.5f, 0f, 1f);
                    s.renderQueue = 2450;
                    break;
                case "UI/Default":
                case "Garmetor/EngineGizmo":
                case "Garmetor/WebShader":
                    s.Tex("_MainTex", "Sprite Texture");
                    s.Col("_Color", "Tint");
                    s.renderQueue = 3000;
                    break;
                case "Garmetor/DoubleFace":
                    s.Tex("_MainTex", "Texture");
                    s.Col("_Color", "Color");
                    s.Col("_FrontColor", "Front Color");
                    s.Range("_Cutoff", "Alpha Cutoff", 0.5f, 0f, 1f);
                    s.Add("_Cull", ShaderPropertyType.Float, "Cull");
                    s.Add("_ZSwitch", ShaderPropertyType.Float, "ZWrite", 1f);
                    s.renderQueue = 2450;
                    break;
                case "Garmetor/RoundMask":
                    s.Tex("_MainTex", "Texture");
                    s.Col("_Color", "Color");
                    s.Add("_RoundRadius", ShaderPropertyType.Float, "Round Radius");
                    s.Add("_Width", ShaderPropertyType.Float, "Width", 100f);
                    s.Add("_Height", ShaderPropertyType.Float, "Height", 100f);
                    s.renderQueue = 3000;
                    break;
                case "Garmetor/ChromaKey":
                case "Garmetor/HSVMatting":
                    s.Tex("_MainTex", "Texture");
                    s.Col("_keyingColor", "Keying Color", 0f, 1f, 0f, 1f);
                    s.Add("_keyingColorH", ShaderPropertyType.Float, "Keying Hue");
                    s.Add("_keyingColorS", ShaderPropertyType.Float, "Keying Saturation");
                    s.Add("_keyingColorV", ShaderPropertyType.Float, "Keying Value");
                    s.Add("_deltaH", ShaderPropertyType.Float, "Delta Hue");
                    s.Add("_deltaS", ShaderPropertyType.Float, "Delta Saturation");
                    s.Add("_deltaV", ShaderPropertyType.Float, "Delta Value");
                    s.Add("_threshold", ShaderPropertyType.Float, "Threshold");
                    s.Add("_slope", ShaderPropertyType.Float, "Slope");
                    s.Add("_FlipY", ShaderPropertyType.Float, "Flip Y");
                    s.renderQueue = 3000;
                    break;
                case "Skybox/Panoramic":
                    s.Col("_Tint", "Tint Color", 0.5f, 0.5f, 0.5f, 0.5f);
                    s.Range("_Exposure", "Exposure", 1f, 0f, 8f);
                    s.Range("_Rotation", "Rotation", 0f, 0f, 360f);
                    s.Tex("_MainTex", "Spherical  (HDR)");
                    s.renderQueue = 1000;
                    break;
                case "Skybox/Equi-Angular Cubemap Panorama":
                    s.Tex("_Tex", "Texture");
                    s.renderQueue = 1000;
                    break;
                case "Hidden/Internal-Colored":
                    s.Col("_Color", "Color");
                    s.Add("_SrcBlend", ShaderPropertyType.Int, "SrcBlend", 5f);
                    s.Add("_DstBlend", ShaderPropertyType.Int, "DstBlend", 10f);
                    s.Add("_Cull", ShaderPropertyType.Int, "Cull", 2f);
                    s.Add("_ZWrite", ShaderPropertyType.Int, "ZWrite", 1f);
                    break;
                case "Custom/ShadowDrawer":
                    s.Col("_Color", "Shadow Color", 0f, 0f, 0f, 0.6f);
                    break;
                case "TSF/BaseOutline1":
                    s.Tex("_MainTex", "Base (RGB)");
                    s.Tex("_DetailTex", "Detail");
                    s.Tex("_ToonShade", "ToonShader Cubemap(RGB)");
                    s.Add("_TintColor", ShaderPropertyType.Float, "Tint Color");
                    s.Col("_Color", "Main Color");
                    s.Add("_VertexColor", ShaderPropertyType.Float, "Vertex Color");
                    s.Range("_Brightness", "Brightness", 1f, 0.5f, 3f);
                    s.Col("_OutlineColor", "Outline Color", 0f, 0f, 0f, 1f);
                    s.Range("_Outline", "Outline width", 0.01f, 0f, 1f);
                    break;
            }
        }
    }
}
