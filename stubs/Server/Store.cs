// Stand-in for the Valvovex backend: its state, one JSON file a collection in the data folder,
// each a JSON object keyed by id (user id, session's user id, proj_id, res_id, ...).
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Valvovex.Server
{
    public class Store
    {
        private readonly string dir;
        private readonly Dictionary<string, JObject> collections = new Dictionary<string, JObject>();

        public Store(string dir)
        {
            this.dir = dir;
            foreach (string name in new[] { "users", "sessions", "projects", "resources", "user_online_resources", "targets", "sorts", "materials", "coupons", "ai_jobs", "thirdparty_tokens", "logs", "meta" })
            {
                string file = Path.Combine(dir, name + ".json");
                collections[name] = File.Exists(file) ? (JObject)Parse(File.ReadAllText(file)) : new JObject();
            }
        }

        public JObject Users { get { return collections["users"]; } }
        /// <summary>user id → { session_key, device_id }</summary>
        public JObject Sessions { get { return collections["sessions"]; } }
        public JObject Projects { get { return collections["projects"]; } }
        public JObject Resources { get { return collections["resources"]; } }
        /// <summary>user id → [res_id of the catalogue]</summary>
        public JObject UserOnlineResources { get { return collections["user_online_resources"]; } }
        public JObject Targets { get { return collections["targets"]; } }
        /// <summary>user id → the sort table (array)</summary>
        public JObject Sorts { get { return collections["sorts"]; } }
        public JObject Materials { get { return collections["materials"]; } }
        public JObject Coupons { get { return collections["coupons"]; } }
        public JObject AiJobs { get { return collections["ai_jobs"]; } }
        /// <summary>"thirdparty:token" → { email, name }</summary>
        public JObject ThirdPartyTokens { get { return collections["thirdparty_tokens"]; } }
        /// <summary>kind → [entries]</summary>
        public JObject Logs { get { return collections["logs"]; } }

        public bool Seeded
        {
            get { return (bool?)collections["meta"]["seeded"] ?? false; }
            set { collections["meta"]["seeded"] = value; }
        }

        /// <summary>
        /// JSON text to a token, dates left as the text they were written in.
        /// </summary>
        public static JToken Parse(string text)
        {
            using (JsonTextReader reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None })
            {
                return JToken.ReadFrom(reader);
            }
        }

        public void Save()
        {
            foreach (KeyValuePair<string, JObject> pair in collections)
            {
                File.WriteAllText(Path.Combine(dir, pair.Key + ".json"), pair.Value.ToString());
            }
        }
    }
}
