/*
 * Material color and opacity by string uid. MaterialUnit stores a material's ID, its name and an
 * opacity flag.
 */
using UBlockly;

namespace UBlockly.Codable
{
    using System.Collections.Generic;
    using UnityEngine;

    public interface ICodableModel : ICodable
    {
        #region Color
        
        List<MaterialUnit> GetMaterialNames();

        Color GetColor(string uid);
        
        void SetColor(string uid, Color color);

        void SetOpacity(string uid, float percent);
        
        #endregion
    }

    public class MaterialUnit
    {
        public string ID;
        public string Name;
        public bool isStandardOpaque;
        /// <summary>
        /// The constructor does not set this, so it stays at the default until something assigns
        /// it.
        /// </summary>
        public Color originColor;

        public MaterialUnit(string id, string name, bool isStandardOpaque)
        {
            ID = id;
            Name = name;
            this.isStandardOpaque = isStandardOpaque;
        }
    }
}
