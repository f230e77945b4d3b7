using Newtonsoft.Json;
using UnityEngine;

namespace Garmetor.Data
{
    /// <summary>
    /// One shader property of a MaterialData. type names which value field holds the value:
    /// "Color" _color, "Vector" _vector4, "Float" _float, "Range" _float within _range_limited
    /// (min, max), "Int" _int, "Bool" _bool, "Enum" _string, "Texture" texture with texture_url and
    /// texture_scale.
    /// </summary>
    public class Property
    {
        /// <summary>
        /// The shader's property name, e.g. "_Color", or "alphaMode" / "doubleSided".
        /// </summary>
        public string key = "";
        public string type = "";
        public string description = "";

        public Color _color;
        public Vector4 _vector4;
        public float _float;
        public Vector2 _range_limited;
        public int _int;
        public bool _bool;
        public string _string = "";

        /// <summary>
        /// Where the texture is stored; empty until uploaded.
        /// </summary>
        public string texture_url = "";
        public Vector2 texture_scale = Vector2.one;
        /// <summary>
        /// The texture itself (a Texture2D or a RenderTexture); in memory only.
        /// </summary>
        [JsonIgnore]
        public Texture texture;
    }
}
