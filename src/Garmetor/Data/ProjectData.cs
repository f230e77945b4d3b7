/*
 * Describes a whole project as serialized with Json.NET: identity, target platforms, screen
 * orientations, scenes, publishing metadata and permissions. Orientation holds one screen preset,
 * and its defaults describe a 720x1280 portrait layout. Copy is a shallow MemberwiseClone, so the
 * copy shares every list and JArray with the original.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace Garmetor.Data
{
    public class ProjectData : UnitData
    {
        public class Orientation
        {
            public enum Platform
            {
                Phone,
                Pad,
                Headset,
                Custom
            }

            public enum Type
            {
                Ratio21x9,
                Ratio9x21,
                Ratio20x9,
                Ratio9x20,
                Ratio195x9,
                Ratio9x195,
                Ratio19x9,
                Ratio9x19,
                Ratio16x9,
                Ratio9x16,
                Ratio16x10,
                Ratio10x16,
                Ratio10x7,
                Ratio7x10,
                Ratio5x3,
                Ratio3x5,
                Ratio4x3,
                Ratio3x4,
                Ratio143x1,
                Ratio1x143,
                Custom
            }

            public int platform;
            /// <summary>
            /// Index 9 of Type is Ratio9x16, which matches the default title "9:16" and the
            /// 720x1280 size.
            /// </summary>
            public int type = 9;

            public string title = "9:16";
            public int width = 720;
            public int height = 1280;
        }

        public string proj_id = "";
        public string proj_name = "";
        public string proj_type = "";
        public string proj_descr = "";
        public string user_id = "";
        public List<string> proj_platform = new List<string>();
        public List<Orientation> orientation = new List<Orientation>();
        /// <summary>
        /// Matches the default orientation's width and height, written as "width,height".
        /// </summary>
        public string default_resolution = "720,1280";
        public List<string> module_type = new List<string>();
        public bool show_target = true;
        public List<string> target_ids = new List<string>();
        public List<float> loc = new List<float>();
        public List<string> xml_urls = new List<string>();
        public string snapshot_url = "";
        public string create_date = "";
        public string last_update_date = "";
        public string proj_size = "";
        public string password = "";
        public int permission = 1;
        public JArray permission_friend = new JArray();
        public List<string> tags = new List<string>();
        public List<string> category = new List<string>();
        public List<SceneData> scenes = new List<SceneData>();
        public string editor_license_key = "";
        public string editor_ver = "";
        public List<string> short_urls = new List<string>();
        public List<string> proj_cover_urls = new List<string>();
        public bool use_gyro_instead_slam = false;
        public bool isPublish = false;

        [JsonIgnore]
        public bool isExpired;

        /// <summary>
        /// Shallow: editing scenes, tags or orientation on the copy also changes the original.
        /// </summary>
        public ProjectData Copy()
        {
            return (ProjectData)this.MemberwiseClone();
        }
    }
}
