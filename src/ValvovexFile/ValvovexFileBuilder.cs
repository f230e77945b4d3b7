/*
 * Packs a project and the files it references into one binary file. CollectFiles and CollectModule
 * build a shared list of ResData entries from project, target and resource data. CollectMaterial
 * serializes the scene materials and appends their texture entries to that same list.
 * DownloadResource then fetches each file into memory and swaps its URL in the project JSON text
 * for the entry's id. Finally the resources and materials arrays are added, and CreatFile writes a
 * header, the space-padded JSON and every padded file body in list order.
 */
using Garmetor.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

namespace ValvovexFile
{
    /// <summary>
    /// One file to pack: its main file uses the f_ fields and its optional preview uses the p_
    /// fields. After a download, an empty res_url or preview_url means the body is held in memory
    /// and will be embedded rather than linked.
    /// </summary>
    public class ResData
    {
        public string res_id;
        public string name;
        public string main_type;
        public string sub_type;
        public string res_url;
        /// <summary>
        /// Stays null when DownloadResource skips the entry. It becomes an empty array when the
        /// download or read fails, which makes IsFailedFile drop the entry.
        /// </summary>
        public byte[] f_file;
        public long f_length;
        /// <summary>
        /// Despite the name, this holds the count of padding bytes written after the body, not a
        /// position. For example, a 10-byte body gives 2.
        /// </summary>
        public int f_offset;

        public string preview_url;
        public byte[] p_file;
        public long p_length;
        /// <summary>
        /// Padding after the preview body, computed like f_offset.
        /// </summary>
        public int p_offset;

        /// <summary>
        /// DownloadResource compares this value against "InBuilt" and "OnlineResource", so the
        /// default spelling here matches neither.
        /// </summary>
        public string resource_type = "InBuild";
    }

    public class ValvovexFileBuilder
    {
        /// <summary>
        /// 打包makar文件
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="projectData"></param>
        /// <param name="resourceDatas"></param>
        /// <param name="targetDatas"></param>
        /// <param name="matDatas"></param>
        /// <returns></returns>
        public static async Task BuildValvovexFile(
            string filePath, 
            Garmetor.Data.ProjectData projectData, 
            List<ResourceData> resourceDatas, 
            List<TargetData> targetDatas, 
            List<MaterialData> matDatas)
        {
            // This is set before the download step serializes the project, so the packed JSON is
            // built from the object after the change.
            projectData.editor_ver = "3.5.4.0";
            // The list returned here is shared with and mutated by every later step.
            var resDatas = CollectFiles(projectData, resourceDatas,targetDatas);
            // This must run before DownloadResource, because SerializeMaterial appends texture
            // entries to resDatas. Entries added after the download would never get a body.
            var matArray = CollectMaterial(projectData, matDatas, resDatas);

            // The project is handled as text so that URLs can be replaced by plain string
            // substitution before it is parsed back.
            var projectJson = await DownloadResource(projectData.ToJson().ToString(), resDatas);
            // The date is added after the text replacement, so it is never affected by it. It uses
            // local time.
            projectJson["create_date"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

            // JObject.Add throws when the key already exists, so the project JSON must not already
            // contain "resources" or "materials".
            SerializedResData(projectJson, resDatas);
            SerializedMatData(projectJson, matArray);

            CreatFile(projectJson, filePath, resDatas);
        }

        /// <summary>
        /// 收集文件
        /// </summary>
        /// <param name="projectData"></param>
        private static List<ResData> CollectFiles(ProjectData projectData, List<ResourceData> resourceDatas, List<TargetData> targetDatas)
        {
            // The snapshot entry is always added, even when snapshot_url is empty. In that case
            // DownloadResource skips it, f_file stays null, and IsFailedFile drops it because its
            // sub-type is jpg.
            var resDatas = new List<ResData>
            {
                new ResData
                {
                    // These URLs carry no resource id, so a fresh GUID becomes the id that
                    // replaces the URL in the JSON.
                    res_id = Guid.NewGuid().ToString(),
                    name = "snapshot_url",
                    main_type = "cover",
                    sub_type = "jpg",
                    res_url = projectData.snapshot_url,
                    resource_type = "UserUpload"
                }
            };

            // Cover and xml URLs are not deduplicated, so a repeated URL yields two entries with
            // different GUIDs.
            for (int i = 0; i < projectData.proj_cover_urls.Count; i++)
            {
                resDatas.Add(new ResData
                {
                    res_id = Guid.NewGuid().ToString(),
                    name = "proj_cover_url",
                    main_type = "cover",
                    sub_type = "jpg",
                    res_url = projectData.proj_cover_urls[i],
                    resource_type = "UserUpload"
                });
            }

            for (int i = 0; i < projectData.xml_urls.Count; i++)
            {
                resDatas.Add(new ResData
                {
                    res_id = Guid.NewGuid().ToString(),
                    name = "xml",
                    main_type = "xml",
                    sub_type = "xml",
                    res_url = projectData.xml_urls[i],
                    resource_type = "UserUpload"
                });
            }

            // Each target yields two entries with the same id, one for the image and one for the
            // gcss file, told apart by sub_type. Because the Contains check looks at the id, a
            // target id listed twice is collected only once.
            foreach (var targetId in projectData.target_ids)
            {
                if (!Contains(resDatas, targetId))
                {
                    foreach (var targetData in targetDatas)
                    {
                        // Every matching entry in targetDatas is added, so duplicate target
                        // records add duplicate pairs.
                        if (targetId == targetData.target_id)
                        {
                            resDatas.Add(new ResData
                            {
                                res_id = targetData.target_id,
                                name = targetData.target_name,
                                main_type = "target",
                                sub_type = "target",
                                res_url = targetData.image_url,
                                resource_type = "UserUpload"
                            });
                            resDatas.Add(new ResData
                            {
                                res_id = targetData.target_id,
                                name = targetData.target_name,
                                main_type = "target",
                                sub_type = "gcss",
                                res_url = targetData.gcss_url,
                                resource_type = "UserUpload"
                            });
                        }
                    }
                }
            }

            foreach (var sceneData in projectData.scenes)
            {
                // The skybox is looked up in resourceDatas by id. An id that is absent there adds
                // nothing, and the entry is always named "scene_skybox".
                if (!string.IsNullOrEmpty(sceneData.environment.scene_skybox_res_id))
                {
                    if (!Contains(resDatas, sceneData.environment.scene_skybox_res_id))
                    {
                        foreach (var resourceData in resourceDatas)
                        {
                            if (resourceData.res_id == sceneData.environment.scene_skybox_res_id)
                            {
                                resDatas.Add(new ResData
                                {
                                    res_id = resourceData.res_id,
                                    name = "scene_skybox",
                                    main_type = resourceData.main_type,
                                    sub_type = resourceData.sub_type,
                                    res_url = resourceData.res_url,
                                    resource_type = resourceData.resource_type
                                });
                            }
                        }
                    }
                }

                // Snapshot entries get new GUIDs for each scene and are not deduplicated across
                // scenes.
                if (!string.IsNullOrEmpty(sceneData.environment.scene_skybox_snapshot_1024))
                {
                    resDatas.Add(new ResData
                    {
                        res_id = Guid.NewGuid().ToString(),
                        name = "scene_skybox_snapshot_1024",
                        main_type = "skybox",
                        sub_type = "jpg",
                        res_url = sceneData.environment.scene_skybox_snapshot_1024,
                        resource_type = "UserUpload"
                    });
                }

                if (!string.IsNullOrEmpty(sceneData.environment.scene_skybox_snapshot_2048))
                {
                    resDatas.Add(new ResData
                    {
                        res_id = Guid.NewGuid().ToString(),
                        name = "scene_skybox_snapshot_2048",
                        main_type = "skybox",
                        sub_type = "jpg",
                        res_url = sceneData.environment.scene_skybox_snapshot_2048,
                        resource_type = "UserUpload"
                    });
                }

                if (!string.IsNullOrEmpty(sceneData.environment.scene_skybox_snapshot_4096))
                {
                    resDatas.Add(new ResData
                    {
                        res_id = Guid.NewGuid().ToString(),
                        name = "scene_skybox_snapshot_4096",
                        main_type = "skybox",
                        sub_type = "jpg",
                        res_url = sceneData.environment.scene_skybox_snapshot_4096,
                        resource_type = "UserUpload"
                    });
                }

                // 收集物体资源
                foreach (var objectData in sceneData.objs)
                {
                    // An object with its own resource id is either a plain resource, added once
                    // per id, or a module whose files are resolved from its attributes.
                    if (!string.IsNullOrEmpty(objectData.resourceData.res_id))
                    {
                        if(objectData.resourceData.main_type != "module")
                        {
                            if (!Contains(resDatas, objectData.resourceData.res_id))
                            {
                                resDatas.Add(new ResData
                                {
                                    res_id = objectData.resourceData.res_id,
                                    name = objectData.resourceData.res_name,
                                    main_type = objectData.resourceData.main_type,
                                    sub_type = objectData.resourceData.sub_type,
                                    res_url = objectData.resourceData.res_url,
                                    preview_url = string.IsNullOrEmpty(objectData.resourceData.prev_img_url) ? objectData.resourceData.snapshot_url : objectData.resourceData.prev_img_url,
                                    resource_type = objectData.resourceData.resource_type
                                }) ;
                            }
                        }
                        else
                        {
                            // CollectModule deduplicates only within its own result, so an id
                            // already in resDatas can be added here a second time.
                            resDatas.AddRange(CollectModule(objectData, resourceDatas)); //模块
                        }
                    }
                    else
                    {
                        var resId = objectData.res_id;
                        // The id is lowercased so that the five module kinds below match
                        // regardless of case.
                        resId = resId.ToLower();
                        if (resId == "iot" || 
                            resId == "quiz" || 
                            resId == "coloring_target" ||
                            resId == "point_card" ||
                            resId == "scratch_card")
                        {
                            // CollectModule only has cases for point_card, scratch_card and quiz,
                            // so iot and coloring_target objects add nothing here.
                            resDatas.AddRange(CollectModule(objectData, resourceDatas)); //模块
                        }
                    }
                }

                foreach (var behavJson in sceneData.behav)
                {
                    // Only behaviours of type "Skybox" bring in files, resolved the same way as
                    // the environment skybox.
                    var behavType = behavJson["behav_type"].ToString();
                    if (behavType == "Skybox")
                    {
                        var res_id = behavJson["skybox_id"].ToString();
                        if (!string.IsNullOrEmpty(res_id))
                        {
                            if (!Contains(resDatas, res_id))
                            {
                                foreach (var resourceData in resourceDatas)
                                {
                                    if (resourceData.res_id == res_id)
                                    {
                                        resDatas.Add(new ResData
                                        {
                                            res_id = resourceData.res_id,
                                            name = "scene_skybox",
                                            main_type = resourceData.main_type,
                                            sub_type = resourceData.sub_type,
                                            res_url = resourceData.res_url,
                                            resource_type = resourceData.resource_type
                                        });
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return resDatas;
        }

        /// <summary>
        /// 收集模块资源
        /// </summary>
        /// <returns></returns>
        private static List<ResData> CollectModule(ObjectData objectData, List<ResourceData> resourceDatas)
        {
            // The list starts empty, so the Contains checks below deduplicate only among this
            // module's own files.
            var resDatas = new List<ResData>();
            // A module name with no matching case returns an empty list.
            var moduleName = objectData.typeAttr["module"]["name"].ToString();
            switch (moduleName)
            {
                // A point card needs its background plus, for each point, its collected and
                // uncollected images. Each id is resolved through resourceDatas.
                case "point_card":
                    JObject jsonObject = (JObject)objectData.typeAttr["module"];
                    if (!string.IsNullOrEmpty(jsonObject["backgroundID"].ToString()))
                    {
                        if (!Contains(resDatas, jsonObject["backgroundID"].ToString()))
                        {
                            foreach (var resourceData in resourceDatas)
                            {
                                if (resourceData.res_id == jsonObject["backgroundID"].ToString())
                                {
                                    resDatas.Add(new ResData
                                    {
                                        res_id = resourceData.res_id,
                                        name = resourceData.res_name,
                                        main_type = resourceData.main_type,
                                        sub_type = resourceData.sub_type,
                                        res_url = resourceData.res_url,
                                        resource_type = resourceData.resource_type
                                    });
                                }
                            }
                        }
                    }

                    foreach (var jToken in jsonObject["points"])
                    {
                        if (!Contains(resDatas, jToken["collectedPointID"].ToString()))
                        {
                            foreach (var resourceData in resourceDatas)
                            {
                                if (resourceData.res_id == jToken["collectedPointID"].ToString())
                                {
                                    resDatas.Add(new ResData
                                    {
                                        res_id = resourceData.res_id,
                                        name = resourceData.res_name,
                                        main_type = resourceData.main_type,
                                        sub_type = resourceData.sub_type,
                                        res_url = resourceData.res_url,
                                        resource_type = resourceData.resource_type
                                    });
                                }
                            }
                        }

                        if (!Contains(resDatas, jToken["uncollectedPointID"].ToString()))
                        {
                            foreach (var resourceData in resourceDatas)
                            {
                                if (resourceData.res_id == jToken["uncollectedPointID"].ToString())
                                {
                                    resDatas.Add(new ResData
                                    {
                                        res_id = resourceData.res_id,
                                        name = resourceData.res_name,
                                        main_type = resourceData.main_type,
                                        sub_type = resourceData.sub_type,
                                        res_url = resourceData.res_url,
                                        resource_type = resourceData.resource_type
                                    });
                                }
                            }
                        }
                    }
                    break;
                // A scratch card needs its background, each card's scratch image and the award
                // images nested under each card. Empty ids are skipped.
                case "scratch_card":
                    JObject jsonObject1 = (JObject)objectData.typeAttr["module"];
                    if (!string.IsNullOrEmpty(jsonObject1["backgroundID"].ToString()))
                    {
                        if (!Contains(resDatas, jsonObject1["backgroundID"].ToString()))
                        {
                            foreach (var resourceData in resourceDatas)
                            {
                                if (resourceData.res_id == jsonObject1["backgroundID"].ToString())
                                {
                                    resDatas.Add(new ResData
                                    {
                                        res_id = resourceData.res_id,
                                        name = resourceData.res_name,
                                        main_type = resourceData.main_type,
                                        sub_type = resourceData.sub_type,
                                        res_url = resourceData.res_url,
                                        resource_type = resourceData.resource_type
                                    });
                                }
                            }
                        }
                    }
                    
                    foreach (var jToken in jsonObject1["cards"])
                    {
                        if (!string.IsNullOrEmpty(jToken["scratchID"].ToString()))
                        {
                            if (!Contains(resDatas, jToken["scratchID"].ToString()))
                            {
                                foreach (var resourceData in resourceDatas)
                                {
                                    if (resourceData.res_id == jToken["scratchID"].ToString())
                                    {
                                        resDatas.Add(new ResData
                                        {
                                            res_id = resourceData.res_id,
                                            name = resourceData.res_name,
                                            main_type = resourceData.main_type,
                                            sub_type = resourceData.sub_type,
                                            res_url = resourceData.res_url,
                                            resource_type = resourceData.resource_type
                                        });
                                    }
                                }
                            }
                        }

                        foreach (var awardToken in jToken["awards"])
                        {
                            if (!string.IsNullOrEmpty(awardToken["awardID"].ToString()))
                            {
                                if (!Contains(resDatas, awardToken["awardID"].ToString()))
                                {
                                    foreach (var resourceData in resourceDatas)
                                    {
                                        if (resourceData.res_id == awardToken["awardID"].ToString())
                                        {
                                            resDatas.Add(new ResData
                                            {
                                                res_id = resourceData.res_id,
                                                name = resourceData.res_name,
                                                main_type = resourceData.main_type,
                                                sub_type = resourceData.sub_type,
                                                res_url = resourceData.res_url,
                                                resource_type = resourceData.resource_type
                                            });
                                        }
                                    }
                                }
                            }                   
                        }                     
                    }
                    break;
                // Each quiz question gets a cover entry with a new GUID, even when cover_url is
                // empty. An empty URL is skipped at download and the entry is later dropped as
                // failed.
                case "quiz": 
                    JObject jsonObject2 = (JObject)objectData.typeAttr["module"];

                    foreach (var jtoken in jsonObject2["question_list"])
                    {
                        resDatas.Add(new ResData
                        {
                            res_id = System.Guid.NewGuid().ToString(),
                            name = "quiz_cover_url",
                            main_type = "cover",
                            sub_type = "jpg",
                            res_url = jtoken["cover_url"].ToString(),
                            resource_type = "UserUpload"
                        });

                        // Question and option resources carry a preview URL, using the same
                        // fallback to snapshot_url as plain objects.
                        foreach (var question in jtoken["questions_json"])
                        {
                            if (!Contains(resDatas, question["res_id"].ToString()))
                            {
                                foreach (var resourceData in resourceDatas)
                                {
                                    if (resourceData.res_id == question["res_id"].ToString())
                                    {
                                        resDatas.Add(new ResData
                                        {
                                            res_id = resourceData.res_id,
                                            name = resourceData.res_name,
                                            main_type = resourceData.main_type,
                                            sub_type = resourceData.sub_type,
                                            res_url = resourceData.res_url,
                                            preview_url = string.IsNullOrEmpty(resourceData.prev_img_url) ? resourceData.snapshot_url : resourceData.prev_img_url,
                                            resource_type = resourceData.resource_type
                                        });
                                    }
                                }
                            }
                        }

                        foreach (var option in jtoken["options_json"])
                        {
                            if (!Contains(resDatas, option["res_id"].ToString()))
                            {
                                foreach (var resourceData in resourceDatas)
                                {
                                    if (resourceData.res_id == option["res_id"].ToString())
                                    {
                                        resDatas.Add(new ResData
                                        {
                                            res_id = resourceData.res_id,
                                            name = resourceData.res_name,
                                            main_type = resourceData.main_type,
                                            sub_type = resourceData.sub_type,
                                            res_url = resourceData.res_url,
                                            preview_url = string.IsNullOrEmpty(resourceData.prev_img_url) ? resourceData.snapshot_url : resourceData.prev_img_url,
                                            resource_type = resourceData.resource_type
                                        });
                                    }
                                }
                            }
                        }
                    }
                    break;
            }
            return resDatas;
        }

        /// <summary>
        /// 收集材质
        /// </summary>
        /// <param name="projectData"></param>
        /// <param name="matDatas"></param>
        /// <param name="resDatas"></param>
        private static JArray CollectMaterial(ProjectData projectData, List<MaterialData> matDatas, List<ResData> resDatas)
        {
            // A material listed by several scenes is serialized again for each one. Each pass
            // creates new texture GUIDs and new texture entries.
            JArray jArray = new JArray();
            foreach (var sceneData in projectData.scenes)
            {
                foreach (var id in sceneData.material_ids)
                {
                    foreach (var matData in matDatas)
                    {
                        // Every material with a matching id is serialized, so duplicate ids in
                        // matDatas add more than one entry.
                        if(matData.id == id)
                        {
                            jArray.Add(SerializeMaterial(matData, resDatas));
                        }
                    }
                }
            }
            return jArray;
        }

        /// <summary>
        /// 序列化材质数据
        /// </summary>
        /// <param name="data"></param>
        public static JObject SerializeMaterial(MaterialData data, List<ResData> resDatas)
        {
            // The display name is converted with StringExtension.StringToUnicode before it is
            // stored.
            JObject jMat = new JObject
            {
                { "id", data.id },
                { "res_name", StringExtension.StringToUnicode(data.name) },
                { "shader", data.shader },
                { "reference", data.reference },
                { "emission_enable", data.emissionEnable }
            };

            JArray jProperties = new JArray();
            foreach (var property in data.properties)
            {
                JObject jProperty = new JObject
                {
                    { "key", property.key },
                    { "type", property.type },
                    { "description", property.description }
                };

                switch (property.type)
                {
                    case "Color":
                        // Colour and vector values are written as comma-joined components, for
                        // example "1,0.5,0,1".
                        jProperty.Add("value", property._color.r + "," + property._color.g + "," + property._color.b + "," + property._color.a);
                        break;
                    case "Vector":
                        jProperty.Add("value", property._vector4.x + "," + property._vector4.y + "," + property._vector4.z + "," + property._vector4.w);
                        break;
                    case "Range":
                        jProperty.Add("value", property._float);
                        // A Range property keeps both its current value and its "min,max" limits.
                        jProperty.Add("rangeLimited", property._range_limited.x + "," + property._range_limited.y);
                        break;
                    case "Float":
                        jProperty.Add("value", property._float);
                        break;
                    case "Texture":
                        if (data.shader == "Unlit/ScreenCutoutShader")
                        {
                            // The continue skips the jProperties.Add below, so this texture
                            // property is absent from the output entirely.
                            continue; //没有贴图
                        }
                        else
                        {
                            // The texture is linked by this GUID from the start. Its URL never
                            // appears in the project JSON, so no text replacement is needed for
                            // it.
                            var texId = Guid.NewGuid().ToString();
                            jProperty.Add("value", texId);
                            jProperty.Add("scale", property.texture_scale.x + "," + property.texture_scale.y);

                            // This adds to the caller's list, which is how texture files reach the
                            // download and write steps.
                            resDatas.Add(new ResData
                            {
                                res_id = texId,
                                name = data.name,
                                main_type = "material",
                                sub_type = "texture",
                                res_url = property.texture_url,
                                resource_type = "UserUpload"
                            });
                        }
                        break;
                    case "Int":
                        jProperty.Add("value", property._int);
                        break;
                    case "Enum":
                        jProperty.Add("value", property._string);
                        break;
                    case "Bool":
                        jProperty.Add("value", property._bool);
                        break;
                }

                // A property type not matched by the switch is still written, just without a
                // value.
                jProperties.Add(jProperty);
            }

            jMat["size"] = data.size.ToString();
            jMat.Add("properties", jProperties);

            return jMat;
        }

        /// <summary>
        /// This is a linear scan by id, so the collection loops cost grows with the square of the
        /// list size.
        /// </summary>
        private static bool Contains(List<ResData> resDatas, string id)
        {
            return resDatas.Any(x => x.res_id == id);
        }

        /// <summary>
        /// 下载资源
        /// </summary>
        /// <param name="resDatas"></param>
        /// <returns></returns>
        public static async Task<JObject> DownloadResource(string projectStr, List<ResData> resDatas)
        {
            // Downloads run one at a time, each awaited before the next entry is handled.
            foreach (var resData in resDatas)
            {
                // InBuilt, OnlineResource and youtube entries keep their URL and get no body.
                if (resData.resource_type != "InBuilt" && resData.resource_type != "OnlineResource" && resData.sub_type.ToLower() != "youtube")
                {
                    if (!string.IsNullOrEmpty(resData.res_url))
                    {
                        // Each file is downloaded to a cache path derived from its URL and then
                        // read back whole.
                        string path = Downloader.GetCacheFilesLocation() + Downloader.UrlToCacheFileName(resData.res_url);
                        byte[] bytes;
                        try
                        {
                            await Downloader.Instance.DownloadFileAsync(resData.res_url, path, false);
                            bytes = File.ReadAllBytes(path);
                        }
                        catch
                        { 
                            // Any exception from the download or the read is treated as a failed
                            // file.
                            bytes = new byte[0];                        
                        }
                        // Plain text replacement across the whole JSON, so every occurrence of
                        // this URL is replaced, including inside a longer string that contains it.
                        // After a failed download the JSON keeps the URL, as no entry has that id.
                        if (bytes.Length > 0)
                        {
                            projectStr = projectStr.Replace(resData.res_url, resData.res_id);
                        }
                        // The URL is cleared even after a failure. The empty byte array then marks
                        // the entry as failed.
                        resData.res_url = "";
                        resData.f_file = bytes;
                        resData.f_length = bytes.Length;
                        // For example, a 13-byte file gives an offset of 3, so 16 bytes are
                        // written for it.
                        resData.f_offset = AlignedLength(resData.f_length);
                    }
                    // A preview whose URL contains "default_snapshot" is not downloaded. That URL
                    // stays set, so it is later written as preview_url.
                    if (!string.IsNullOrEmpty(resData.preview_url) && !resData.preview_url.Contains("default_snapshot"))
                    {
                        string path = Downloader.GetCacheFilesLocation() + Downloader.UrlToCacheFileName(resData.preview_url);
                        byte[] bytes;
                        try
                        {
                            await Downloader.Instance.DownloadFileAsync(resData.preview_url, path, false);
                            bytes = File.ReadAllBytes(path);
                        }
                        catch 
                        {
                            bytes = new byte[0];
                        }
                        if (bytes.Length > 0)
                        {
                            // The preview URL is replaced with the same res_id as the main file,
                            // so both map to one id in the JSON.
                            projectStr = projectStr.Replace(resData.preview_url, resData.res_id);
                        }
                        resData.preview_url = "";
                        resData.p_file = bytes;
                        resData.p_length = bytes.Length;
                        resData.p_offset = AlignedLength(resData.p_length);

                    }               
                }
            }
            // Parsing happens only after all replacements have been made.
            return JObject.Parse(projectStr);
        }

        public static void SerializedResData(JObject projectJson, List<ResData> resDatas)
        {
            JArray jResArray = new JArray();
            foreach (var resData in resDatas)
            {
                // Only entries that IsFailedFile keeps are listed. CreatFile applies the same
                // filter, so this list and the file bodies match one for one.
                if(!IsFailedFile(resData))
                {
                    JObject jRes = new JObject
                    {
                        { "res_id", resData.res_id },
                        { "name", resData.name },
                        { "main_type", resData.main_type },
                        { "sub_type", resData.sub_type },
                        { "resource_type", resData.resource_type }
                    };
                    // An empty URL means the body is embedded, so its length and padding are
                    // recorded instead of a link.
                    if (string.IsNullOrEmpty(resData.res_url))
                    {
                        jRes.Add("f_length", resData.f_length);
                        jRes.Add("f_offset", resData.f_offset);
                    }
                    else
                    {
                        // Taken together, the two branches write res_url for every type except
                        // OnlineResource, which gets neither a URL nor a length.
                        if (resData.resource_type == "UserUpload")
                        {
                            jRes.Add("res_url", resData.res_url);
                        }
                        else if (resData.resource_type != "OnlineResource")
                        {
                            jRes.Add("res_url", resData.res_url);
                        }
                    }

                    // An entry that never had a preview also lands here and gets p_length and
                    // p_offset of 0.
                    if (string.IsNullOrEmpty(resData.preview_url))
                    {
                        jRes.Add("p_length", resData.p_length);
                        jRes.Add("p_offset", resData.p_offset);
                    }
                    else
                    {
                        if (resData.resource_type == "UserUpload")
                        {
                            jRes.Add("preview_url", resData.preview_url);
                        }
                        else if (resData.resource_type != "OnlineResource")
                        {
                            jRes.Add("preview_url", resData.preview_url);
                        }
                    }

                    jResArray.Add(jRes);
                }
            }
            projectJson.Add("resources", jResArray);
        }

        private static bool IsFailedFile(ResData resData)
        {
            // OnlineResource entries are never failed. Other entries fail when their body is
            // empty. An entry that was never downloaded fails unless its sub-type is youtube. The
            // preview does not affect the result.
            if(resData.resource_type != "OnlineResource")
            { 
                if(resData.f_file != null)
                {
                    return resData.f_file.Length <= 0;
                }
                else
                {
                    return resData.sub_type.ToLower() != "youtube";
                }
            }
            return false;
        }

        public static void SerializedMatData(JObject projectJson, JArray matArray)
        {
            // Add throws if "materials" already exists.
            projectJson.Add("materials", matArray);
        }

        /// <summary>
        /// 导出动态生成的makar文件
        /// </summary>
        private static void CreatFile(JObject projectJson, string filePath, List<ResData> resDatas)
        {       
            // JObject.ToString writes indented JSON, and those exact UTF-8 bytes are what gets
            // measured and stored.
            var byteData = UTF8Encoding.UTF8.GetBytes(projectJson.ToString());
            // This is the number of padding bytes needed so the JSON section ends on a multiple of
            // 4.
            int aligned_length = AlignedLength(byteData.Length);//计算补齐的长度
            // An entry left out of the resources list has no body either.
            resDatas = resDatas.Where(resData => !IsFailedFile(resData)).ToList();
            int resFileLength = 0;
            foreach (var resData in resDatas)
            {
                if(resData.f_file != null)
                {
                    // Each body with its padding, so this value is the size of all bodies.
                    resFileLength += resData.f_file.Length + resData.f_offset;
                }
                if(resData.p_file != null)
                {
                    resFileLength += resData.p_file.Length + resData.p_offset;
                }
            }             
            // The 24 is six 4-byte header fields and the 8 is the length field plus the next
            // marker. For example, 101 JSON bytes (padding 3) and one 10-byte body (padding 2)
            // give 24+104+8+12 = 148.
            int totalLength = 24 + byteData.Length + aligned_length + 8 + resFileLength; //计算大小

            FileStream fs;
            // Any existing file is removed, so the output is always written from scratch.
            if (FileTools.IsFileExist(filePath))
            {
                File.Delete(filePath);
                fs = File.Create(filePath);
            }
            else
            {
                fs = File.Create(filePath);
            }

            BinaryWriter br = new BinaryWriter(fs);
            // BitConverter uses the machine's byte order, so every integer field is written in
            // that order.
            br.Write(BitConverter.GetBytes(1918987085u)); // magic_bytes:0x72616B4D
            br.Write(BitConverter.GetBytes(1)); // version:1
            br.Write(BitConverter.GetBytes(0)); // hash_seed:0
            br.Write(BitConverter.GetBytes(totalLength)); // file_size
            // The JSON size includes its padding, so a reader skips straight to the next section.
            br.Write(BitConverter.GetBytes(byteData.Length + aligned_length)); // json_size
            br.Write(BitConverter.GetBytes(1785688688)); // magic_bytes:0x6A6F7270

            for (int i = 0; i < byteData.Length; i++)//工程数据
            {
                br.Write(Convert.ToByte(byteData[i]));
            }

            for (int j = 0; j < aligned_length; j++)//工程数据补齐
            {
                // The padding is space characters, which JSON treats as trailing whitespace.
                br.Write(Convert.ToByte(32));
            }

            // This is the total size of all bodies and their padding, matching the bytes written
            // by the loop below.
            br.Write(BitConverter.GetBytes(resFileLength)); //资源文件字段	(resFiles之前的大小)        
            br.Write(BitConverter.GetBytes(7562610)); // magic_bytes:0x736572

            // Bodies follow resDatas order, main file before preview. Entries that are dropped
            // from the resources list add no bytes, even a downloaded preview, so offsets computed
            // from the listed entries still line up.
            foreach (var resData in resDatas)
            {
                if(resData.f_file != null)
                {
                    br.Write(resData.f_file); // file
                    for (int i = 0; i < resData.f_offset; i++) // 补齐空格到4的倍数
                    {
                        br.Write(Convert.ToByte(32));
                    }
                }
                if (resData.p_file != null)
                {
                    br.Write(resData.p_file); // file
                    for (int i = 0; i < resData.p_offset; i++) // 补齐空格到4的倍数
                    {
                        br.Write(Convert.ToByte(32));
                    }
                }
            }
            // Closing the writer flushes the buffered bytes into the file.
            br.Close();
            fs.Close();
        }

        /// <summary>
        /// 计算对齐长度
        /// </summary>
        /// <param name="length"></param>
        /// <returns></returns>
        private static int AlignedLength(long length)
        {
            // This returns the padding count, not an aligned length: 0 gives 0, 8 gives 0, 10
            // gives 2 and 13 gives 3.
            const long alignment = 4;
            if (length == 0) { return 0; }
            long remainder = length % alignment;
            if (remainder == 0) { return 0; }
            return (int)(alignment - remainder);
        }
    }
}
