// Stand-in for the Valvovex backend: projects and scenes, the user's library (resources, online
// resources, image targets, sort table), the catalogue and templates, materials and the
// text-to-model jobs (ModelGenerator builds each job's model, put in storage).
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Valvovex.Server
{
    public partial class BackendServer
    {
        private static string NewId()
        {
            return Guid.NewGuid().ToString("N").Substring(0, 24);
        }

        private JObject[] ItemsOf(JObject collection, JToken userId)
        {
            return collection.Properties().Select(p => (JObject)p.Value).Where(v => (string)v["user_id"] == (string)userId).ToArray();
        }

        private Reply AddLog(string kind, JObject data)
        {
            JArray list = Store.Logs[kind] as JArray;
            if (list == null)
            {
                Store.Logs[kind] = list = new JArray();
            }
            data["date"] = Now();
            list.Add(data);
            return Ok(new JObject { { "result", "ok" } });
        }

        #region projects

        /// <summary>
        /// The body is the whole project (ProjectData); the server gives its proj_id and dates,
        /// and the client's version when it names none.
        /// </summary>
        private Reply CreateProject(JObject data, string ver)
        {
            if (UserOf(data["user_id"]) == null)
            {
                return Fail("user_id not exist");
            }
            JObject project = (JObject)data.DeepClone();
            string id = NewId();
            project["proj_id"] = id;
            project["create_date"] = Now();
            if (string.IsNullOrEmpty((string)project["last_update_date"]))
            {
                project["last_update_date"] = project["create_date"];
            }
            if (string.IsNullOrEmpty((string)project["editor_ver"]))
            {
                project["editor_ver"] = ver;
            }
            if (project["scenes"] == null)
            {
                project["scenes"] = new JArray();
            }
            Store.Projects[id] = project;
            return Ok(new JObject { { "proj_id", id } });
        }

        /// <summary>
        /// The user's projects without their scenes, oldest first.
        /// </summary>
        private Reply GetProjects(JObject data)
        {
            JArray list = new JArray();
            foreach (JObject project in ItemsOf(Store.Projects, data["user_id"]).OrderBy(p => (string)p["create_date"]))
            {
                JObject copy = (JObject)project.DeepClone();
                copy.Remove("scenes");
                list.Add(copy);
            }
            return Ok(new JObject { { "projects", list } });
        }

        /// <summary>
        /// The scenes of each asked project, in the order asked.
        /// </summary>
        private Reply GetProjectScenes(JObject data)
        {
            JArray list = new JArray();
            foreach (JToken id in (JArray)data["project_ids"] ?? new JArray())
            {
                JObject project = Store.Projects[(string)id] as JObject;
                if (project == null || (string)project["user_id"] != (string)data["user_id"])
                {
                    return Fail("proj_id is not existed");
                }
                list.Add(new JObject
                {
                    { "proj_id", project["proj_id"] },
                    { "proj_type", project["proj_type"] },
                    { "editor_ver", project["editor_ver"] },
                    { "scenes", project["scenes"] }
                });
            }
            return Ok(new JObject { { "projects", list } });
        }

        /// <summary>
        /// Each given field replaces the stored one; scenes stay as they are unless sent. Publishing
        /// beyond the plan's max_proj_publish is refused.
        /// </summary>
        private Reply UpdateProjects(JObject data)
        {
            JObject user = UserOf(data["user_id"]);
            JArray projects = (JArray)data["projects"] ?? new JArray();
            foreach (JObject update in projects)
            {
                JObject project = Store.Projects[(string)update["proj_id"] ?? ""] as JObject;
                if (project == null || (string)project["user_id"] != (string)data["user_id"])
                {
                    return Fail("proj_id is not existed");
                }
            }
            JObject[] own = ItemsOf(Store.Projects, data["user_id"]);
            int published = own.Count(p => (bool?)p["isPublish"] ?? false);
            int publishing = own.Count(p =>
            {
                JToken update = projects.FirstOrDefault(u => (string)u["proj_id"] == (string)p["proj_id"]);
                return (bool?)(update != null && update["isPublish"] != null ? update : p)["isPublish"] ?? false;
            });
            if (user != null && publishing > published && publishing > (int)PlanOf(PlanTypeOf(user))["max_proj_publish"])
            {
                return Fail("over max publish projects");
            }
            foreach (JObject update in projects)
            {
                JObject project = (JObject)Store.Projects[(string)update["proj_id"]];
                foreach (JProperty field in update.Properties())
                {
                    if (field.Name != "proj_id" && field.Name != "user_id" && field.Name != "create_date")
                    {
                        project[field.Name] = field.Value.DeepClone();
                    }
                }
            }
            return Ok(new JObject { { "result", "ok" } });
        }

        private Reply DeleteProjects(JObject data)
        {
            foreach (JToken id in (JArray)data["project_ids"] ?? new JArray())
            {
                JObject project = Store.Projects[(string)id] as JObject;
                if (project != null && (string)project["user_id"] == (string)data["user_id"])
                {
                    Store.Projects.Remove((string)id);
                }
            }
            return Ok(new JObject { { "result", "ok" } });
        }

        #endregion

        #region library

        /// <summary>
        /// A resource the user uploaded (its file is already in storage). Refused with "over max
        /// storage size" when it would pass the plan's storage.
        /// </summary>
        private Reply AddResource(JObject data)
        {
            JObject user = UserOf(data["user_id"]);
            if (user == null)
            {
                return Fail("user_id not exist");
            }
            string userId = (string)user["user_id"];
            long max = SizeInBytes((string)PlanOf(PlanTypeOf(user))["max_storage"]);
            if (UsedBytes(userId) + SizeInBytes((string)data["size"]) > max)
            {
                return Fail("over max storage size");
            }
            JObject resource = (JObject)data.DeepClone();
            resource.Remove("editor_license_key");
            string id = NewId();
            resource["res_id"] = id;
            resource["create_date"] = Now();
            Store.Resources[id] = resource;
            return Ok(new JObject { { "res_id", id }, { "create_date", resource["create_date"] } });
        }

        private Reply GetResources(JObject data)
        {
            string main = (string)data["main_type"] ?? "";
            string sub = (string)data["sub_type"] ?? "";
            JArray list = new JArray(ItemsOf(Store.Resources, data["user_id"])
                .Where(r => (main == "" || (string)r["main_type"] == main) && (sub == "" || (string)r["sub_type"] == sub))
                .OrderBy(r => (string)r["create_date"]));
            return Ok(new JObject { { "list", list } });
        }

        /// <summary>
        /// Removes the ids from the user's resources and from the online resources the user added.
        /// </summary>
        private Reply DeleteResources(JToken userId, JArray ids)
        {
            JArray online = Store.UserOnlineResources[(string)userId ?? ""] as JArray;
            foreach (JToken id in ids)
            {
                JObject resource = Store.Resources[(string)id ?? ""] as JObject;
                if (resource != null && (string)resource["user_id"] == (string)userId)
                {
                    Store.Resources.Remove((string)id);
                }
                if (online != null)
                {
                    foreach (JToken item in online.Where(o => (string)o == (string)id).ToList())
                    {
                        item.Remove();
                    }
                }
            }
            return Ok(new JObject { { "result", "ok" } });
        }

        /// <summary>
        /// The catalogue (online_resources.json), by category, main_type and sub_type ("" = all).
        /// </summary>
        private JObject[] Catalogue()
        {
            return Shipped("online_resources.json").Cast<JObject>().ToArray();
        }

        private Reply GetOnlineResources(JObject data)
        {
            string category = (string)data["category"] ?? "";
            string main = (string)data["main_type"] ?? "";
            string sub = (string)data["sub_type"] ?? "";
            JArray list = new JArray(Catalogue().Where(r => (category == "" || (string)r["category"] == category)
                && (main == "" || (string)r["main_type"] == main) && (sub == "" || (string)r["sub_type"] == sub)));
            return Ok(new JObject { { "online_res_list", list } });
        }

        private Reply GetUserOnlineResources(JObject data)
        {
            JArray owned = Store.UserOnlineResources[(string)data["user_id"] ?? ""] as JArray ?? new JArray();
            JArray list = new JArray(Catalogue().Where(r => owned.Any(o => (string)o == (string)r["res_id"])));
            return Ok(new JObject { { "online_res_list", list } });
        }

        private Reply AddOnlineResourceToUser(JObject data)
        {
            string userId = (string)data["user_id"] ?? "";
            string resId = (string)data["res_id"] ?? "";
            if (UserOf(userId) == null)
            {
                return Ok(new JObject { { "result", "user_id not exist" } });
            }
            if (!Catalogue().Any(r => (string)r["res_id"] == resId))
            {
                return Ok(new JObject { { "result", "res_id not exist" } });
            }
            JArray owned = Store.UserOnlineResources[userId] as JArray;
            if (owned == null)
            {
                Store.UserOnlineResources[userId] = owned = new JArray();
            }
            if (!owned.Any(o => (string)o == resId))
            {
                owned.Add(resId);
            }
            return Ok(new JObject { { "result", "ok" } });
        }

        /// <summary>
        /// An image target; refused with "over max images size" once the plan's max_targets are
        /// used.
        /// </summary>
        private Reply AddTarget(JObject data)
        {
            JObject user = UserOf(data["user_id"]);
            if (user == null)
            {
                return Fail("user_id not exist");
            }
            if (ItemsOf(Store.Targets, data["user_id"]).Length >= (int)PlanOf(PlanTypeOf(user))["max_targets"])
            {
                return Fail("over max images size");
            }
            JObject target = (JObject)data.DeepClone();
            target.Remove("editor_license_key");
            string id = NewId();
            target["target_id"] = id;
            target["create_date"] = Now();
            target["scanned_times"] = 0;
            target["scannable"] = 1;
            Store.Targets[id] = target;
            return Ok(new JObject { { "target_id", id }, { "create_date", target["create_date"] } });
        }

        private Reply GetTargets(JObject data)
        {
            if (UserOf(data["user_id"]) == null)
            {
                return Fail("user_id not exist");
            }
            return Ok(new JObject { { "list", new JArray(ItemsOf(Store.Targets, data["user_id"]).OrderBy(t => (string)t["create_date"])) } });
        }

        private Reply DeleteTarget(JObject data)
        {
            JObject target = Store.Targets[(string)data["target_id"] ?? ""] as JObject;
            if (target != null && (string)target["user_id"] == (string)data["user_id"])
            {
                Store.Targets.Remove((string)data["target_id"]);
            }
            return Ok(new JObject { { "result", "ok" } });
        }

        private Reply GetSort(JObject data)
        {
            JArray sort = Store.Sorts[(string)data["user_id"] ?? ""] as JArray;
            if (sort == null)
            {
                return Fail("user not resource sort");
            }
            return Ok(new JObject { { "sort", sort } });
        }

        private Reply UpdateSort(JObject data)
        {
            Store.Sorts[(string)data["user_id"] ?? ""] = (JArray)data["sort"] ?? new JArray();
            return Ok(new JObject { { "result", "ok" } });
        }

        #endregion

        #region templates, catalogue pages

        private string TemplateUserId()
        {
            return (string)Shipped("editor_config.json")["template_id"];
        }

        private Reply GetTemplateTarget(JObject data)
        {
            JObject target = Store.Targets[(string)data["target_id"] ?? ""] as JObject;
            if (target == null || (string)target["user_id"] != TemplateUserId())
            {
                return Fail("target_id not exist");
            }
            return Ok(target);
        }

        /// <summary>
        /// A resource of a template project: one of the template user's ("user_resource") or one
        /// of the catalogue ("online_resource").
        /// </summary>
        private Reply GetTemplateResource(JObject data)
        {
            string resId = (string)data["res_id"] ?? "";
            JObject resource = Store.Resources[resId] as JObject;
            if (resource != null && (string)resource["user_id"] == TemplateUserId())
            {
                return Ok(new JObject { { "type", "user_resource" }, { "resource", resource } });
            }
            JObject online = Catalogue().FirstOrDefault(r => (string)r["res_id"] == resId);
            if (online != null)
            {
                return Ok(new JObject { { "type", "online_resource" }, { "resource", online } });
            }
            return Fail("res_id not exist");
        }

        private Reply GetAdvertise(JObject data)
        {
            int offset = (int?)data["offset"] ?? 0;
            int limit = (int?)data["limit"] ?? 4;
            JArray list = new JArray(ForLanguage("advertise.json", data).Skip(offset).Take(limit));
            return Ok(new JObject { { "advertiseList", list } });
        }

        private Reply GetLearningResources(JObject data)
        {
            return Ok(new JObject { { "resourceList", new JArray(ForLanguage("learning_resources.json", data)) } });
        }

        /// <summary>
        /// Entries of a language-keyed file, falling back to "en".
        /// </summary>
        private JToken[] ForLanguage(string file, JObject data)
        {
            JObject byLanguage = (JObject)Shipped(file);
            return (byLanguage[(string)data["language"] ?? ""] ?? byLanguage["en"]).ToArray();
        }

        #endregion

        #region materials

        private Reply GetUserMaterials(JObject data)
        {
            return Ok(new JObject { { "materials", new JArray(ItemsOf(Store.Materials, data["user_id"]).OrderBy(m => (string)m["create_date"])) } });
        }

        private Reply SaveMaterial(JObject data, bool create)
        {
            if (UserOf(data["user_id"]) == null)
            {
                return Fail("user_id not exist");
            }
            JObject material = (JObject)data.DeepClone();
            material.Remove("editor_license_key");
            string id = create ? NewId() : (string)data["id"] ?? "";
            JObject old = Store.Materials[id] as JObject;
            if (!create && (old == null || (string)old["user_id"] != (string)data["user_id"]))
            {
                return Fail("id not exist");
            }
            material["id"] = id;
            material["create_date"] = create ? Now() : old["create_date"];
            Store.Materials[id] = material;
            return Ok(new JObject { { "id", id } });
        }

        private Reply DeleteMaterials(JObject data)
        {
            foreach (JToken id in (JArray)data["ids"] ?? new JArray())
            {
                JObject material = Store.Materials[(string)id ?? ""] as JObject;
                if (material != null && (string)material["user_id"] == (string)data["user_id"])
                {
                    Store.Materials.Remove((string)id);
                }
            }
            return Ok(new JObject { { "result", "ok" } });
        }

        #endregion

        #region text to model

        public const int ModelPointCost = 15;

        /// <summary>
        /// Takes 15 points, the plan's first, then the user's own; refused with "Insufficient user
        /// points" when they don't reach.
        /// </summary>
        private Reply GenerateModel(JObject data)
        {
            JObject user = UserOf(data["user_id"]);
            if (user == null)
            {
                return Fail("user_id not exist");
            }
            int plan = (int)user["plan_point_remaining"];
            int own = (int)user["user_point_remaining"];
            if (plan + own < ModelPointCost)
            {
                return Fail("Insufficient user points");
            }
            int fromPlan = Math.Min(plan, ModelPointCost);
            user["plan_point_remaining"] = plan - fromPlan;
            user["user_point_remaining"] = own - (ModelPointCost - fromPlan);
            string id = NewId();
            Store.AiJobs[id] = new JObject
            {
                { "id", id },
                { "user_id", user["user_id"] },
                { "model_name", data["model_name"] ?? "" },
                { "prompt", data["prompt"] ?? "" },
                { "art_style", data["art_style"] ?? "" },
                { "negative_prompt", data["negative_prompt"] ?? "" },
                { "ai_model", data["ai_model"] ?? "" },
                { "created", DateTime.UtcNow.Ticks }
            };
            return Ok(new JObject { { "id", id } });
        }

        /// <summary>
        /// A job waits one step (PENDING), previews for one (IN_PROGRESS, PREVIEW), refines for
        /// one (IN_PROGRESS, REFINE), then is SUCCEEDED with its model file in storage.
        /// </summary>
        private Reply GetModelStatus(JObject data)
        {
            JArray list = new JArray();
            foreach (JObject job in ItemsOf(Store.AiJobs, data["user_id"]).OrderBy(j => (long)j["created"]))
            {
                double steps = AiStepSeconds <= 0 ? 3 : (DateTime.UtcNow - new DateTime((long)job["created"])).TotalSeconds / AiStepSeconds;
                string status = steps < 1 ? "PENDING" : steps < 3 ? "IN_PROGRESS" : "SUCCEEDED";
                string task = steps < 1 ? "PENDING" : steps < 2 ? "PREVIEW" : "REFINE";
                double progress = steps < 1 ? 0 : steps < 3 ? Math.Floor((steps - Math.Floor(steps)) * 100) : 100;
                string url = "";
                if (status == "SUCCEEDED")
                {
                    string key = "AI/" + (string)job["user_id"] + "/" + (string)job["id"] + ".glb";
                    string file = StoragePath("sample-bucket", key);
                    if (!File.Exists(file))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(file));
                        File.WriteAllBytes(file, ModelGenerator.Generate((string)job["model_name"], (string)job["prompt"], (string)job["art_style"]));
                    }
                    url = BaseUrl + "/sample-bucket/" + key;
                }
                list.Add(new JObject
                {
                    { "id", job["id"] },
                    { "model_name", job["model_name"] },
                    { "status", status },
                    { "task", task },
                    { "url", url },
                    { "progress", progress }
                });
            }
            return Ok(new JObject { { "model_status", list } });
        }

        private Reply DeleteModel(JObject data)
        {
            JObject job = Store.AiJobs[(string)data["id"] ?? ""] as JObject;
            if (job != null && (string)job["user_id"] == (string)data["user_id"])
            {
                Store.AiJobs.Remove((string)data["id"]);
            }
            return Ok(new JObject { { "result", "ok" } });
        }

        #endregion
    }
}
