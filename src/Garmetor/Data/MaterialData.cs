using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

namespace Garmetor.Data
{
    /// <summary>
    /// A user material: its shader and the values of the shader's properties. MaterialSerializer
    /// writes and reads its JSON (Editor/CreateUserMaterial, Editor/GetUserMaterials, .valvovex
    /// files) and builds the engine Material from it.
    /// </summary>
    public class MaterialData : UnitData
    {
        public string id = "";
        public string name = "";
        /// <summary>
        /// The id of what the material belongs to: the material it was copied from, the model
        /// object that uses it, or its folder; empty for a plain user material.
        /// </summary>
        public string reference = "";
        /// <summary>
        /// The shader's name, e.g. "Standard".
        /// </summary>
        public string shader = "";
        /// <summary>
        /// Bytes of the texture files uploaded for it.
        /// </summary>
        public int size;
        public bool emissionEnable;
        public List<Property> properties = new List<Property>();

        /// <summary>
        /// True while only the record is loaded: textures not yet downloaded and no material built
        /// (MaterialSerializer.RestoreMaterial finishes it).
        /// </summary>
        public bool isTemp;
        /// <summary>
        /// True while its preview image is being made.
        /// </summary>
        public bool isGenerating;

        [JsonIgnore]
        public Material material;
        [JsonIgnore]
        public Texture2D previewTex;
    }
}
