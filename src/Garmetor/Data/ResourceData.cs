/*
 * Describes one resource, such as an image, video, model or link, as sent to and received from the
 * server. Empty strings are the defaults. res_id is the value ObjectData keeps when it serializes
 * a reference to a resource.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Garmetor.Data
{
    public class ResourceData : UnitData
    {
        public string res_id = "";
        public string res_name = "";
        public string main_type = "";
        public string sub_type = "";
        public string res_url = "";
        public string res_url_fbx = "";
        public List<string> res_gltf_resource = new List<string>();
        public string prev_img_url = "";
        public string snapshot_url = "";
        public string default_shader_name = ""; //背景才使用此屬性
        public string size = "";
        public string width_height = "";
        public string category = "";
        public string descr = "";
        public string resource_type = "";
        public bool has_anim;
        public long like;
        public long downloads;
        public long dislike;
        public bool show = true;
        public string path = ""; //if path = "", up/S3/Users/:userID/obj
    }
}
