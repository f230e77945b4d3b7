using Newtonsoft.Json;
using UnityEngine;

namespace Garmetor.Data
{
    /// <summary>
    /// One row of the user's resource-folder tree: a folder or a resource, kept in tree order.
    /// The table goes to and from the server as a JSON array of these records.
    /// </summary>
    public class SortData : UnitData
    {
        /// <summary>
        /// A resource's res_id, or the folder's own id; declared first because DataAgent looks rows
        /// up by their first field.
        /// </summary>
        public string id = "";
        public string name = "";
        /// <summary>
        /// The id of the folder this row sits in; empty at the root.
        /// </summary>
        public string parent = "";
        /// <summary>
        /// Depth in the tree: 0 at the root, a folder's children one more than the folder.
        /// </summary>
        public int layer = 0;
        public bool isFolder;
        public bool isExpanded;
        public bool isShow;
        public bool isSelect;

        /// <summary>
        /// The row's preview image once loaded; in memory only.
        /// </summary>
        [JsonIgnore]
        public Texture2D tex;
    }
}
