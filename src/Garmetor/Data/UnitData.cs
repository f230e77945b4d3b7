using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Garmetor.Data
{
    /// <summary>
    /// Base of every data record. Records are read with JsonConvert and written back with ToJson, so
    /// a record's public fields are its JSON keys. DataAgent finds a record by its FIRST public
    /// field, so each record declares its id first; this base declares no fields of its own.
    /// </summary>
    public abstract class UnitData
    {
        /// <summary>
        /// The record as JSON, with the same keys JsonConvert reads; fields marked JsonIgnore (textures,
        /// materials, values worked out at run time) are left out.
        /// </summary>
        public virtual JObject ToJson()
        {
            return JObject.FromObject(this);
        }

        /// <summary>
        /// A member-by-member copy: lists, JObjects and textures are shared with the original.
        /// </summary>
        public UnitData ShallowCopy()
        {
            return (UnitData)this.MemberwiseClone();
        }

        /// <summary>
        /// The record's JSON text on one line.
        /// </summary>
        public override string ToString()
        {
            return ToJson().ToString(Formatting.None);
        }
    }
}
