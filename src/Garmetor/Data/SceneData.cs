/*
 * Holds one scene: info, environment settings, placed objects, JSON arrays for behaviours and
 * bezier data, and the IDs of targets and materials used. Blockly content is stored through
 * xml_url, while the parsed blocklyXML node is runtime-only and skipped by Json.NET.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Xml;

namespace Garmetor.Data
{
    public class SceneData : UnitData
    {
        public class Info
        {
            public string id = "";
            public string type = "";
            public string name = "";
            public long size = 0;
        }

        public class Environment
        {
            public string shader = "";
            public string scene_skybox_res_id = "";
            public string scene_skybox_snapshot_4096 = "";
            public string scene_skybox_snapshot_2048 = "";
            public string scene_skybox_snapshot_1024 = "";

            public bool ground_shadow = true;
            /// <summary>
            /// Stored as a comma-separated string of four numbers, so it must be parsed before use.
            /// </summary>
            public string ground_shadow_color = "0,0,0,0.6";
        }

        public Info info = new Info();
        public Environment environment = new Environment();
        public List<ObjectData> objs = new List<ObjectData>();
        public JArray behav = new JArray();
        public JArray bezier = new JArray();
        public List<string> target_ids = new List<string>();
        public List<string> material_ids = new List<string>();
        public string xml_url = "";

        [JsonIgnore]
        public XmlNode blocklyXML;
    }


}
