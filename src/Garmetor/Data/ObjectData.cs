/*
 * Defines the saved form of one scene object as nested attribute groups: general, transform,
 * material, blockly, animation and type. These are serialized with Json.NET, and the linked
 * ResourceData is left out and kept only as res_id. Clone produces a copy whose attribute groups
 * can be edited without changing the source. The resource itself stays shared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Garmetor.Data
{
    [Serializable]
    public class ObjectData : UnitData
    {
        /// <summary>
        /// Setting the resource also stores its res_id, which is the only resource value that is
        /// serialized. The value must not be null, because its res_id is read right away.
        /// </summary>
        [JsonIgnore]
        public ResourceData resourceData { get { return _resourceData; } set { _resourceData = value; res_id = _resourceData.res_id; } }

        public string res_id = "";

        /// <summary>
        /// Public only so the property can be backed by it. Assigning it directly bypasses the
        /// res_id update.
        /// </summary>
        [JsonIgnore]
        public ResourceData _resourceData = new ResourceData();

        public GeneralAttr generalAttr = new GeneralAttr();
        public TransformAttr transformAttr = new TransformAttr();
        public MaterialAttr materialAttr = new MaterialAttr();
        public BlocklyAttr blocklyAttr = new BlocklyAttr();
        /// <summary>
        /// Free-form JSON per animation, so the schema is set by whatever writes these objects.
        /// </summary>
        public List<JObject> animationAttr = new List<JObject>();
        public JObject typeAttr = new JObject();

        [Serializable]
        public class GeneralAttr
        {
            public string obj_id = "";
            public string obj_name = "";
            public string obj_type = "";
            public string obj_parent_id = "";
            public bool logic;
            public bool interactable = true;
            public bool active = true;
        
            //#Temp Property
            public bool isFold;
        }

        public class TransformAttr
        {
            public List<string> transform = new List<string>();
            public List<RectTransformAttr> rect_transform = new List<RectTransformAttr>();
            public string simulated_rotation = "";
        }

        public class RectTransformAttr
        {
            public string position = "";
            public string rotation = "";
            public string scale = "";
            public string size_delta = "";
            public string simulated_rotation = "";
        }

        public class MaterialAttr
        {
            public JArray materials = new JArray();
        }

        public class BlocklyAttr
        {
            public string uid = "";
            public bool reference;
        }

        /// <summary>
        /// The snapshot array lets materials be rebuilt from the same tokens. Animation and type
        /// JSON are deep-cloned, lists are rebuilt, and resourceData passes through its setter, so
        /// res_id matches.
        /// </summary>
        public ObjectData Clone()
        {
            JToken[] materialSource = new JToken[materialAttr.materials.Count];
            materialAttr.materials.CopyTo(materialSource, 0);

            return new ObjectData()
            {
                resourceData = this.resourceData,
                generalAttr = new ObjectData.GeneralAttr()
                {
                    obj_id = this.generalAttr.obj_id,
                    obj_name = this.generalAttr.obj_name,
                    obj_type = this.generalAttr.obj_type,
                    obj_parent_id = this.generalAttr.obj_parent_id,
                    logic = this.generalAttr.logic,
                    interactable = this.generalAttr.interactable,
                    active = this.generalAttr.active
                },
                blocklyAttr = new ObjectData.BlocklyAttr()
                {
                    uid = this.blocklyAttr.uid,
                    reference = this.blocklyAttr.reference
                },
                animationAttr = this.animationAttr.Select(item => (JObject)item.DeepClone()).ToList(),
                materialAttr = new ObjectData.MaterialAttr()
                {
                    materials = new JArray(materialSource)
                },
                typeAttr = (JObject)this.typeAttr.DeepClone()
                ,
                transformAttr = new ObjectData.TransformAttr()
                {
                    transform = List_CopyWithoutReference(this.transformAttr.transform),
                    rect_transform = RectTransformAttr_Clone(this.transformAttr.rect_transform),
                    simulated_rotation = this.transformAttr.simulated_rotation
                }
            };
        }

        #region TMP
        /// <summary>
        /// Strings are immutable, so a new list with the same elements is enough to make the copy
        /// independent.
        /// </summary>
        private List<string> List_CopyWithoutReference(List<string> source)
        {
            return new List<string>(source);
        }

        /// <summary>
        /// Builds a new RectTransformAttr per element, so editing a clone's rect values leaves the
        /// source untouched.
        /// </summary>
        private List<RectTransformAttr> RectTransformAttr_Clone(List<RectTransformAttr> source)
        {
            List<RectTransformAttr> newValue = new List<RectTransformAttr>();
            foreach (RectTransformAttr value in source)
            {
                RectTransformAttr rect = new RectTransformAttr()
                {
                    position = value.position,
                    rotation = value.rotation,
                    scale = value.scale,
                    size_delta = value.size_delta,
                    simulated_rotation = value.simulated_rotation
                };
                newValue.Add(rect);
            }

            return newValue;
        }
        #endregion
    }
}
