using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace Garmetor.Data
{
    /// <summary>
    /// The signed-in user's profile, built from the login answer (login, login_thirdparty,
    /// xr_openid, Editor/login_edu) and sent back by upde_usr_info_by_user_id.
    /// </summary>
    public class UserData : UnitData
    {
        public string user_id = "";
        public string shared_id = "";
        public string session_key = "";
        public string name = "";
        public string email = "";
        public string password = "";
        public string gender = "";
        public string birth = "";
        public string cell_phone = "";
        public string job = "";
        public string home_country = "";
        /// <summary>
        /// The avatar URL; the login requests put SettingData.default_head_pic here when the server
        /// gives none.
        /// </summary>
        public string head_pic = "";
        /// <summary>
        /// How the user signed in, e.g. "third_party"; empty for a password login.
        /// </summary>
        public string account_type = "";
        /// <summary>
        /// True while the user may still change shared_id.
        /// </summary>
        public bool update_shared_id;
        /// <summary>
        /// The user's editor options as the server keeps them (web_domain, show_tips,
        /// show_youtube, ...); the login requests add the keys the server left out.
        /// </summary>
        public JObject editor_config = new JObject();

        /// <summary>
        /// The avatar image once downloaded; in memory only.
        /// </summary>
        [JsonIgnore]
        public Texture2D coverTex;

        /// <summary>
        /// The user's materials loaded in this session; in memory only.
        /// </summary>
        [JsonIgnore]
        public List<MaterialData> materialDatas = new List<MaterialData>();
    }
}
