// Stand-in for the Unity engine (UnityEngine): Material, a property bag for real (numbers, colours,
// vectors, textures with their scale, keywords, tags, render queue) over a Shader's property table.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    // Stores are replaced, never changed in place, so a field-by-field copy (Instantiate) shares nothing
    // that either side later changes.
    public class Material : Object
    {
        private Shader m_Shader;
        private Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        private Dictionary<string, Vector4> m_Vectors = new Dictionary<string, Vector4>();
        private Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
        private Dictionary<string, Vector2> m_TextureScales = new Dictionary<string, Vector2>();
        private Dictionary<string, string> m_Tags = new Dictionary<string, string>();
        private List<string> m_Keywords = new List<string>();
        private int m_RenderQueue = -1;

        public Material(Shader shader)
        {
            m_Shader = shader;
            name = string.Empty;
        }

        public Material(Material source)
        {
            m_Shader = source.m_Shader;
            name = source.name;
            CopyPropertiesFromMaterial(source);
        }

        public Shader shader
        {
            get { return m_Shader; }
            set { m_Shader = value; }
        }

        public int renderQueue
        {
            get { return m_RenderQueue >= 0 ? m_RenderQueue : (m_Shader != null ? m_Shader.renderQueue : 2000); }
            set { m_RenderQueue = value; }
        }

        public bool enableInstancing { get; set; }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        // The keywords that are enabled.
        public string[] shaderKeywords
        {
            get { return m_Keywords.ToArray(); }
            set { m_Keywords = new List<string>(value ?? new string[0]); }
        }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            m_Floats = new Dictionary<string, float>(mat.m_Floats);
            m_Vectors = new Dictionary<string, Vector4>(mat.m_Vectors);
            m_Textures = new Dictionary<string, Texture>(mat.m_Textures);
            m_TextureScales = new Dictionary<string, Vector2>(mat.m_TextureScales);
            m_Tags = new Dictionary<string, string>(mat.m_Tags);
            m_Keywords = new List<string>(mat.m_Keywords);
            m_RenderQueue = mat.m_RenderQueue;
            enableInstancing = mat.enableInstancing;
        }

        private Shader.Property Declared(string propName)
        {
            return m_Shader != null && propName != null ? m_Shader.FindProperty(propName) : null;
        }

        public bool HasProperty(string name)
        {
            if (name == null)
            {
                return false;
            }
            return Declared(name) != null || m_Floats.ContainsKey(name) || m_Vectors.ContainsKey(name) || m_Textures.ContainsKey(name);
        }

        /// <summary>
        /// HasInt is true for any property that HasProperty finds, including floats, colours and
        /// textures; in Unity it is true only for a property that the shader declares as Int.
        /// </summary>
        public bool HasInt(string name)
        {
            return HasProperty(name);
        }

        // Numbers: floats and ints share one store, as in Unity's legacy Get/SetInt.
        public void SetFloat(string name, float value)
        {
            if (name != null)
            {
                m_Floats = new Dictionary<string, float>(m_Floats) { [name] = value };
            }
        }

        public float GetFloat(string name)
        {
            float value;
            if (name != null && m_Floats.TryGetValue(name, out value))
            {
                return value;
            }
            Shader.Property p = Declared(name);
            return p != null ? p.defaultValue.x : 0f;
        }

        public void SetInt(string name, int value)
        {
            SetFloat(name, value);
        }

        public int GetInt(string name)
        {
            return (int)GetFloat(name);
        }

        // Colours and vectors share one store.
        public void SetVector(string name, Vector4 value)
        {
            if (name != null)
            {
                m_Vectors = new Dictionary<string, Vector4>(m_Vectors) { [name] = value };
            }
        }

        public Vector4 GetVector(string name)
        {
            Vector4 value;
            if (name != null && m_Vectors.TryGetValue(name, out value))
            {
                return value;
            }
            Shader.Property p = Declared(name);
            return p != null ? p.defaultValue : Vector4.zero;
        }

        public void SetColor(string name, Color value)
        {
            SetVector(name, value);
        }

        public Color GetColor(string name)
        {
            return GetVector(name);
        }

        public void SetTexture(string name, Texture value)
        {
            if (name != null)
            {
                m_Textures = new Dictionary<string, Texture>(m_Textures) { [name] = value };
            }
        }

        public Texture GetTexture(string name)
        {
            Texture value;
            return name != null && m_Textures.TryGetValue(name, out value) ? value : null;
        }

        public Texture GetTexture(int nameID)
        {
            return GetTexture(Shader.IDToName(nameID));
        }

        public void SetTextureScale(string name, Vector2 value)
        {
            if (name != null)
            {
                m_TextureScales = new Dictionary<string, Vector2>(m_TextureScales) { [name] = value };
            }
        }

        public Vector2 GetTextureScale(string name)
        {
            Vector2 value;
            return name != null && m_TextureScales.TryGetValue(name, out value) ? value : Vector2.one;
        }

        // IDs of the texture properties: those the shader declares and any other set on the material.
        public int[] GetTexturePropertyNameIDs()
        {
            List<int> ids = new List<int>();
            if (m_Shader != null)
            {
                foreach (Shader.Property p in m_Shader.Properties)
                {
                    if (p.type == ShaderPropertyType.Texture)
                    {
                        ids.Add(Shader.PropertyToID(p.name));
                    }
                }
            }
            foreach (string key in m_Textures.Keys)
            {
                int id = Shader.PropertyToID(key);
                if (!ids.Contains(id))
                {
                    ids.Add(id);
                }
            }
            return ids.ToArray();
        }

        public void EnableKeyword(string keyword)
        {
            if (!m_Keywords.Contains(keyword))
            {
                m_Keywords = new List<string>(m_Keywords) { keyword };
            }
        }

        public void DisableKeyword(string keyword)
        {
            if (m_Keywords.Contains(keyword))
            {
                List<string> keywords = new List<string>(m_Keywords);
                keywords.Remove(keyword);
                m_Keywords = keywords;
            }
        }

        public bool IsKeywordEnabled(string keyword)
        {
            return m_Keywords.Contains(keyword);
        }

        public void SetOverrideTag(string tag, string val)
        {
            Dictionary<string, string> tags = new Dictionary<string, string>(m_Tags);
            if (string.IsNullOrEmpty(val))
            {
                tags.Remove(tag);
            }
            else
            {
                tags[tag] = val;
            }
            m_Tags = tags;
        }

        public string GetTag(string tag, bool searchFallbacks)
        {
            return GetTag(tag, searchFallbacks, string.Empty);
        }

        public string GetTag(string tag, bool searchFallbacks, string defaultValue)
        {
            string value;
            // Only tags set with SetOverrideTag are read, and searchFallbacks is ignored; Unity's
            // GetTag also returns the tags that the shader itself declares, such as RenderType,
            // and searches fallback shaders when that flag is set.
            return m_Tags.TryGetValue(tag, out value) ? value : defaultValue;
        }

        // Activating a pass for drawing: nothing is drawn.
        public bool SetPass(int pass)
        {
            // The result is always true, while in Unity false means the pass should not be
            // rendered.
            return true;
        }
    }
}
