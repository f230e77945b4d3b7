using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using I2.Loc;
using Garmetor.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace ValvovexFile
{
    public class ValvovexFileReader : MonoBehaviour
    {
        private static readonly int READER_VERSION = 1;

        //進度回饋
        public static Action<string, float> OnProgress;

        /// <summary>
        /// 讀取Makr檔案
        /// </summary>
        /// <param name="path"></param>
        /// <param name="progressAction"></param>
        /// <param name="finishAction"></param>
        /// <param name="failedAction"></param>
        public static void ReadFileFromMakr(string path, Action<string, float> progressAction,
            Action<ProjectData> finishAction, Action<string> failedAction)
        {
            OnProgress += progressAction;

            ProjectData projectData = new ProjectData();
            JArray materialArray = new JArray();
            List<ResData> resDatas = new List<ResData>();
            FileStream bmpFile = File.Open(path, FileMode.Open);
            BinaryReader fileReader = new BinaryReader(bmpFile);


            try
            {
                OnProgress?.Invoke("解析標頭", 0.1f);
                DecodeHeader(fileReader);
                OnProgress?.Invoke("解析專案檔", 0.2f);
                DecodeProjectJson(fileReader, ref projectData, ref materialArray, ref resDatas);
                OnProgress?.Invoke("解析素材", 0.5f);
                ResourceSortManager.Instance.enableSort = false;
                UploadProjectResource(fileReader, projectData, materialArray, resDatas, (errorMsg) =>
                {
                    ResourceSortManager.Instance.enableSort = true;
                    ResourceSortManager.Instance.UpdateSortTable();

                    if (!string.IsNullOrEmpty(errorMsg))
                    {
                        OnProgress?.Invoke("準備完成", 0.99f);
                        bmpFile.Close();
                        fileReader.Close();
                        OnProgress -= progressAction;
                        failedAction.Invoke(errorMsg);
                        return;
                    }

                    OnProgress?.Invoke("準備完成", 0.99f);
                    bmpFile.Close();
                    fileReader.Close();
                    OnProgress -= progressAction;
                    finishAction.Invoke(projectData);
                });
            }
            catch (ValvovexFileException e)
            {
                ResourceSortManager.Instance.enableSort = true;
                ResourceSortManager.Instance.UpdateSortTable();
                bmpFile.Close();
                fileReader.Close();
                OnProgress -= progressAction;
                throw e;
            }
            catch (Exception)
            {
                ResourceSortManager.Instance.enableSort = true;
                ResourceSortManager.Instance.UpdateSortTable();
                bmpFile.Close();
                fileReader.Close();
                OnProgress -= progressAction;
                throw new ValvovexFileException("載入異常");
            }
        }


        public struct Header
        {
            public string MAGIC_NUMBER;
            public int version;
            public int contain_file;
            public int totle_size;
        }

        /// <summary>
        /// 解檔標頭，並檢查是否為可辨識的檔案
        /// </summary>
        /// <param name="fileReader"></param>
        /// <returns></returns>
        private static Header DecodeHeader(BinaryReader fileReader)
        {
            Header header = new Header();
            byte[] magic = new byte[4];
            byte[] version = new byte[4];
            byte[] container_file = new byte[4];
            byte[] total_size = new byte[4];


            fileReader.Read(magic, 0, 4);
            fileReader.Read(version, 0, 4);
            fileReader.Read(container_file, 0, 4);
            fileReader.Read(total_size, 0, 4);

            header.MAGIC_NUMBER = Encoding.UTF8.GetString(magic);
            header.version = BitConverter.ToInt32(version, 0);
            header.contain_file = BitConverter.ToInt32(container_file, 0);
            header.totle_size = BitConverter.ToInt32(total_size, 0);

            if (header.MAGIC_NUMBER != "Mkar")
            {
                LogFile.Instance.WriteLog($"Error(7) : 檔案錯誤",
                    true);
                throw new ValvovexFileException("檔案錯誤");
            }

            if (header.version > READER_VERSION)
            {

                LogFile.Instance.WriteLog($"Error(7) : 版本過新",
                    true);
                throw new ValvovexFileException("檔案版本過新");
            }

            if (header.version < READER_VERSION)
            {
                LogFile.Instance.WriteLog($"Error(7) : 版本過舊",
                    true);
                throw new ValvovexFileException("檔案版本過舊");
            }

            return header;
        }

        /// <summary>
        /// 讀取專案Json
        /// </summary>
        /// <param name="fileReader"></param>
        /// <param name="projectData">以參考帶出JSON文本</param>
        /// <returns></returns>
        private static void DecodeProjectJson(BinaryReader fileReader, ref ProjectData projectData,
            ref JArray matArray, ref List<ResData> resDatas)
        {
            byte[] jsonSize = new byte[4];
            byte[] fieldName = new byte[4];
            fileReader.Read(jsonSize, 0, 4);
            fileReader.Read(fieldName, 0, 4);

            int fieldNameInt = BitConverter.ToInt32(fieldName, 0);
            //遊戲結構 = "proj"
            if (fieldNameInt == 1785688688)
            {
                byte[] jsonContext = new byte[BitConverter.ToInt32(jsonSize, 0)];
                fileReader.Read(jsonContext, 0, jsonContext.Length);
                string jsonStr = Encoding.UTF8.GetString(jsonContext);
                projectData = JsonConvert.DeserializeObject<ProjectData>(jsonStr);
                projectData.user_id = JObject.Parse(jsonStr)["user_id"].ToString();
                projectData.last_update_date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                DecodeResDatas(ref resDatas, (JArray) JObject.Parse(jsonStr)["resources"]);
                matArray = (JArray) JObject.Parse(jsonStr)["materials"];

                int version = int.Parse(MainVersionSetting.VERSION.Replace(".", ""));
                int projVersion = int.Parse(projectData.editor_ver.Replace(".", ""));

                if (projVersion > version)
                {
                    throw new ValvovexFileException("專案使用編輯器過新");
                }
            }
            else
            {
                throw new ValvovexFileException("找不到場景標籤");
            }
        }

        private static void DecodeResDatas(ref List<ResData> resDatas, JArray resJArray)
        {
            foreach (var item in resJArray)
            {
                ResData temp = new ResData
                {
                    res_id = item["res_id"].ToString(),
                    name = item["name"].ToString(),
                    main_type = item["main_type"].ToString(),
                    sub_type = item["sub_type"].ToString(),
                    resource_type = item["resource_type"].ToString()
                };

                if (item["res_url"] != null)
                {
                    temp.res_url = item["res_url"].ToString();
                }

                if (item["preview_url"] != null)
                {
                    temp.preview_url = item["preview_url"].ToString();
                }

                if (item["f_length"] != null)
                {
                    temp.f_length = (int) item["f_length"];
                }

                if (item["f_offset"] != null)
                {
                    temp.f_offset = (int) item["f_offset"];
                }

                if (item["p_length"] != null)
                {
                    temp.p_length = (int) item["p_length"];
                }

                if (item["p_offset"] != null)
                {
                    temp.p_offset = (int) item["p_offset"];
                }

                resDatas.Add(temp);
            }
        }

        /// <summary>
        /// 讀出素材，並上傳至雲端
        /// </summary>
        /// <param name="fileReader"></param>
        /// <param name="projectData"></param>
        private static void UploadProjectResource(BinaryReader fileReader,
            ProjectData projectData,
            JArray matArray, List<ResData> resDatas, Action<string> callback)
        {
            List<ResData> deleteList = new List<ResData>();
            byte[] jsonSize = new byte[4];
            byte[] offset = new byte[4];
            byte[] fieldName = new byte[4];

            fileReader.Read(jsonSize, 0, 4);
            fileReader.Read(fieldName, 0, 4);

            //內容物 = "res"
            int fieldNameInt = BitConverter.ToInt32(fieldName, 0);
            if (fieldNameInt == 7562610)
            {
                foreach (var item in resDatas)
                {
                    if (item.resource_type == "UserUpload")
                    {
                        if (item.sub_type.ToLower() != "youtube")
                        {
                            if (item.f_length > 0)
                            {
                                item.f_file = new byte[item.f_length];
                                fileReader.Read(item.f_file, 0, (int) item.f_length);
                                fileReader.Read(offset, 0, item.f_offset);
                            }

                            if (item.p_length > 0)
                            {
                                item.p_file = new byte[item.p_length];
                                fileReader.Read(item.p_file, 0, (int) item.p_length);
                                fileReader.Read(offset, 0, item.p_offset);
                            }
                        }

                        deleteList.Add(item);
                    }
                    else if (item.resource_type == "OnlineResource")
                    {
                        deleteList.Add(item);
                    }
                }

                if (IsOverTargetAvailableStorage(deleteList))
                {
                    callback.Invoke(LocalizationManager.GetTranslation("Resource/OverMaxTargets"));
                    return;
                }
                
                UploadFile(CreateNewFolder(projectData), deleteList.Count - 1, projectData, deleteList, (errorMsg) =>
                {
                    if (!string.IsNullOrEmpty(errorMsg))
                    {
                        callback.Invoke(errorMsg);
                        return;
                    }

                    UploadProjectMaterial(projectData, matArray, resDatas,
                        () => { callback.Invoke(""); });
                });
            }
            else
            {
                throw new ValvovexFileException("找不到素材標籤");
            }
        }

        private static bool IsOverTargetAvailableStorage(List<ResData> resDatas)
        {
            int uploadedTargetCount = 0;
            int maxAvailableTargets;

            foreach (var resource in resDatas)
            {
                if (resource.sub_type == SubType.target.ToString())
                {
                    uploadedTargetCount++;
                }
            }

            maxAvailableTargets = User.Instance.GetMaxTargetsUsage();

            return User.Instance.GetTargetsUsage() + uploadedTargetCount > maxAvailableTargets;
        }

        private async static void UploadProjectMaterial(ProjectData projectData, JArray matArray,
            List<ResData> resDatas, Action callback)
        {
            foreach (JObject item in matArray)
            {
                var materialData = await Deserialize(item, resDatas);
                var json = await APISender.Instance.CreateMaterial(materialData);

                if (string.IsNullOrEmpty(json["error"].ToString()))
                {
                    foreach (var scene in projectData.scenes)
                    {
                        if (scene.material_ids.Contains(materialData.id))
                        {
                            scene.material_ids.Remove(materialData.id);
                            scene.material_ids.Add(json["data"]["id"].ToString());
                        }

                        foreach (var obj in scene.objs)
                        {
                            foreach (JObject mats in obj.materialAttr.materials)
                            {
                                if (mats["material_idx"] != null
                                    && mats["material_idx"].ToString() == materialData.id)
                                {
                                    mats["material_idx"] = json["data"]["id"].ToString();
                                }
                            }
                        }
                    }

                    materialData.id = json["data"]["id"].ToString();
                    User.Instance.userData.materialDatas.Add(materialData);

                    MaterialManager.Instance.materialCatches.Add(new MaterialManager.MaterialCatch()
                    {
                        source = MaterialManager.MaterialSource.Project,
                        materialData = materialData
                    });
                }
            }

            callback.Invoke();
        }

        public static async System.Threading.Tasks.Task<MaterialData> Deserialize(JObject json, List<ResData> resDatas)
        {
            var materialData = new MaterialData
            {
                id = json["id"].ToString(),
                name = json["res_name"].ToString().UnicodeToString(),
                shader = json["shader"].ToString(),
                reference = json["reference"].ToString(),
                size = (int) json["size"],
                emissionEnable = json["emission_enable"] != null && (bool) json["emission_enable"],
                isTemp = true,
                properties = new List<Property>()
            };


            foreach (var propertyJSON in json["properties"])
            {
                bool texFailed = false;
                Property property = new Property
                {
                    key = propertyJSON["key"].ToString(),
                    type = propertyJSON["type"].ToString(),
                    description = propertyJSON["description"] == null ? null : propertyJSON["description"].ToString()
                };

                switch (propertyJSON["type"].ToString())
                {
                    case "Color":
                        property._color = propertyJSON["value"].ToString().AsColor();
                        break;
                    case "Vector":
                        property._vector4 = propertyJSON["value"].ToString().AsVec4();
                        break;
                    case "Range":
                        property._float = (float) propertyJSON["value"];
                        property._range_limited = propertyJSON["rangeLimited"].ToString().AsVec2();
                        break;
                    case "Float":
                        property._float = (float) propertyJSON["value"];
                        break;
                    case "Texture":
                        foreach (var item in resDatas)
                        {
                            if (item.res_id == propertyJSON["value"].ToString())
                            {
                                property.texture_url = item.res_url;
                            }
                        }

                        if (property.texture_url == null)
                        {
                            texFailed = true;
                            break;
                        }

                        var filePath = Downloader.GetCacheFilesLocation() + Downloader.UrlToCacheFileName(property.texture_url);
                        await Downloader.Instance.DownloadFileAsync(property.texture_url, filePath, false);
                        var theFile = await FileTools.ReadFile(filePath);
                        Texture2D newTex = new Texture2D(2, 2);

                        if (newTex.LoadImage(theFile))
                        {
                            property.texture = newTex;
                        }

                        property.texture_scale = propertyJSON["scale"].ToString().AsVec2();
                        break;
                    case "Int":
                        property._int = (int) propertyJSON["value"];
                        break;
                    case "Enum":
                        property._string = propertyJSON["value"].ToString();
                        break;
                    case "Bool":
                        property._bool = (bool) propertyJSON["value"];
                        break;
                }

                if (!texFailed)
                {
                    materialData.properties.Add(property);
                }
            }

            return materialData;
        }

        private static void UploadFile(string folderID, int total, ProjectData projectData, List<ResData> resDatas,
            Action<string> callback)
        {
            if (total < 0)
            {
                callback.Invoke("");
                return;
            }

            if (resDatas[total].resource_type == ResourceType.UserUpload.ToString())
            {
                switch (resDatas[total].name)
                {
                    case "quiz_cover_url":
                        ReplaceQuizCoverImage(projectData, resDatas[total], (() =>
                        {
                            if (--total >= 0)
                            {
                                UploadFile(folderID, total, projectData, resDatas, callback);
                            }
                            else
                            {
                                callback.Invoke("");
                            }
                        }));
                        return;
                    case "snapshot_url":

                        ReplaceCoverImage(projectData, resDatas[total], (() =>
                        {
                            if (--total >= 0)
                            {
                                UploadFile(folderID, total, projectData, resDatas, callback);
                            }
                            else
                            {
                                callback.Invoke("");
                            }
                        }));
                        return;
                    case "proj_cover_url":
                        ReplaceCustomCoverImage(projectData, resDatas[total], (() =>
                        {
                            if (--total >= 0)
                            {
                                UploadFile(folderID, total, projectData, resDatas, callback);
                            }
                            else
                            {
                                callback.Invoke("");
                            }
                        }));
                        return;
                    case "xml":
                        ReplaceXML(projectData, resDatas[total], (() =>
                        {
                            if (--total >= 0)
                            {
                                UploadFile(folderID, total, projectData, resDatas, callback);
                            }
                            else
                            {
                                callback.Invoke("");
                            }
                        }));
                        return;
                    case "scene_skybox_snapshot_1024":
                    case "scene_skybox_snapshot_2048":
                    case "scene_skybox_snapshot_4096":
                        ReplaceSkyboxImage(projectData, resDatas[total], (() =>
                        {
                            if (--total >= 0)
                            {
                                UploadFile(folderID, total, projectData, resDatas, callback);
                            }
                            else
                            {
                                callback.Invoke("");
                            }
                        }));
                        return;
                    default:
                        if (resDatas[total].main_type == MainType.material.ToString())
                        {
                            ReplaceTexture(resDatas[total], (() =>
                            {
                                if (--total >= 0)
                                {
                                    UploadFile(folderID, total, projectData, resDatas, callback);
                                }
                                else
                                {
                                    callback.Invoke("");
                                }
                            }));
                            return;
                        }

                        AddResource(projectData, folderID, resDatas[total], (errorMsg) =>
                        {
                            if (!string.IsNullOrEmpty(errorMsg))
                            {
                                LogFile.Instance.WriteLog(errorMsg, true);
                                callback.Invoke(errorMsg);
                                return;
                            }

                            if (--total >= 0)
                            {
                                UploadFile(folderID, total, projectData, resDatas, callback);
                            }
                            else
                            {
                                callback.Invoke("");
                            }
                        });

                        break;
                }
            }
            else
            {
                AddOnlineResource(folderID, resDatas[total], (errorMsg) =>
                {
                    if (!string.IsNullOrEmpty(errorMsg))
                    {
                        LogFile.Instance.WriteLog(errorMsg, true);
                        callback.Invoke(errorMsg);
                        return;
                    }

                    if (--total >= 0)
                    {
                        UploadFile(folderID, total, projectData, resDatas, callback);
                    }
                    else
                    {
                        callback.Invoke("");
                    }
                });
            }
        }

        private static async void AddOnlineResource(string folderID, ResData resData, Action<string> callback)
        {
            if (HasData(resData.res_id))
            {
                callback.Invoke("");
                return;
            }

            JObject json = await APISender.Instance.AddOnlineResourceToUser(User.Instance.ID, resData.res_id);

            if (json["data"]["result"].ToString() != "ok")
            {
                callback.Invoke("Add Online Resource To User Failed : " + json["data"]["result"].ToString());
                return;
            }

            ResourceData res_data = DataStorage.Instance.OnlineResource.GetDataById(resData.res_id) as ResourceData;
            res_data.res_name = res_data.descr;
            res_data.resource_type = ResourceType.OnlineResource.ToString();
            res_data.path = folderID;

            JObject newResource = res_data.ToJson();

            DataStorage.Instance.UserResourceData.AddData(newResource);
            callback.Invoke("");
        }

        private static bool HasData(string res_id)
        {
            List<UnitData> datas = DataStorage.Instance.UserResourceData.GetAllData();

            foreach (var item in datas)
            {
                if ((item as ResourceData).res_id == res_id)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 創建新專案目錄並回傳
        /// </summary>
        /// <param name="projectData"></param>
        private static string CreateNewFolder(ProjectData projectData)
        {
            string new_id = Guid.NewGuid().ToString();
            SortData sortData = new SortData
            {
                id = new_id,
                name = projectData.proj_name,
                layer = 1,
                isFolder = true,
                parent = ""
            };

            DataStorage.Instance.SortData.AddData(sortData);

            JArray newSortData = new JArray();
            DataStorage.Instance.SortData.GetAllData().ForEach((item) =>
            {
                SortData data = item as SortData;
                newSortData.Add(data.ToJson());
            });

            ResourceSortManager.Instance.UpdateSortTable(newSortData);
            return new_id;
        }


        private static void AddResource(ProjectData projectData, string folderID, ResData resData, Action<string> callback)
        {
            UserReosurce userReosurce = new UserReosurce();

            if (resData.sub_type != SubType.youtube.ToString())
            {
                string fileName = resData.name.ToString();
                string path = FileTools.GetGeneralUploadDirectory();

                if (resData.sub_type == SubType.gltf_sketchfab.ToString())
                {
                    fileName += ".glb";
                }
                else
                {
#if UNITY_WEBGL
                    fileName = fileName + "_." + resData.sub_type;
#else
                    fileName = fileName + "." + resData.sub_type;
#endif
                }

                if (!IsInsideDirectory(path, Path.Combine(path, fileName)))
                {
                    string errorMsg = "Invalid resource file name : " + resData.name;
                    LogFile.Instance.WriteLog(errorMsg, true);
                    callback.Invoke(errorMsg);
                    return;
                }

                Stream bmpFile = File.Create(Path.Combine(path, fileName));
                BinaryWriter fileWriter = new BinaryWriter(bmpFile);
                fileWriter.Write(resData.f_file);
                fileWriter.Close();
                bmpFile.Close();

                if (resData.sub_type == SubType.gcss.ToString())
                {
                    callback.Invoke("");
                    return;
                }

                userReosurce.UploadFile(new string[] {Path.Combine(path, fileName)}, folderID,
                    (MainType) Enum.Parse(typeof(MainType), resData.main_type), errorMsg =>
                    {
                        if (!string.IsNullOrEmpty(errorMsg))
                        {
                            LogFile.Instance.WriteLog(errorMsg, true);
                            callback.Invoke(errorMsg);
                            return;
                        }

                        for (int i = 0; i < projectData.target_ids.Count; i++)
                        {
                            if (projectData.target_ids[i] == resData.res_id)
                            {
                                projectData.target_ids[i] = userReosurce.res_id;
                            }
                        }

                        for (int i = 0; i < projectData.scenes.Count; i++)
                        {
                            if (projectData.scenes[i].environment.scene_skybox_res_id == resData.res_id)
                            {
                                projectData.scenes[i].environment.scene_skybox_res_id = userReosurce.res_id;
                            }

                            for (int j = 0; j < projectData.scenes[i].target_ids.Count; j++)
                            {
                                if (projectData.scenes[i].target_ids[j] == resData.res_id)
                                {
                                    projectData.scenes[i].target_ids[j] = userReosurce.res_id;
                                }
                            }

                            for (int j = 0; j < projectData.scenes[i].objs.Count; j++)
                            {
                                if (projectData.scenes[i].objs[j].res_id == resData.res_id)
                                {
                                    projectData.scenes[i].objs[j].res_id = userReosurce.res_id;
                                }

                                if (projectData.scenes[i].objs[j].typeAttr["module"] != null)
                                {
                                    string moduleString = projectData.scenes[i].objs[j].typeAttr["module"].ToString();
                                    moduleString = moduleString.Replace(resData.res_id, userReosurce.res_id);

                                    projectData.scenes[i].objs[j].typeAttr["module"] =
                                        JObject.Parse(moduleString);
                                }
                            }
                        }

                        for (int i = 0; i < projectData.target_ids.Count; i++)
                        {
                            if (projectData.target_ids[i] == resData.res_id)
                            {
                                projectData.target_ids[i] = userReosurce.res_id;
                            }
                        }

                        callback.Invoke("");
                    });
            }
            else
            {
                string fileName = resData.name;


                userReosurce.UploadYoutube(fileName, folderID, MainType.video,
                    resData.res_url, errorMsg =>
                    {
                        if (!string.IsNullOrEmpty(errorMsg))
                        {
                            LogFile.Instance.WriteLog(errorMsg, true);
                            callback.Invoke(errorMsg);
                            return;
                        }

                        for (int i = 0; i < projectData.scenes.Count; i++)
                        {
                            for (int j = 0; j < projectData.scenes[i].objs.Count; j++)
                            {
                                if (projectData.scenes[i].objs[j].res_id == resData.res_id)
                                {
                                    projectData.scenes[i].objs[j].res_id = userReosurce.res_id;
                                }
                            }
                        }

                        callback.Invoke("");
                    });
            }
        }

        private static bool IsInsideDirectory(string baseDir, string filePath)
        {
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(filePath).StartsWith(basePath, StringComparison.Ordinal);
        }

        private static async void ReplaceQuizCoverImage(ProjectData projectData, ResData resData,
            Action callback)
        {
            if (resData.f_file.Length != 0)
            {
                string fileName = Guid.NewGuid() + ".jpg";
                byte[] bytes = resData.f_file;
                string transferTargetFolder = "Users/" + User.Instance.ID + "/" + SettingData.S3UserFolderType.Resource + "/";
                string folderPath = FileTools.GetGeneralUploadDirectory();
                FileTools.WriteFile(bytes, Path.Combine(folderPath, fileName));
                var url = await CloudService.Instance.UploadFileAsync(folderPath, transferTargetFolder, fileName);

                for (int i = 0; i < projectData.scenes.Count; i++)
                {
                    for (int j = 0; j < projectData.scenes[i].objs.Count; j++)
                    {
                        if (projectData.scenes[i].objs[j].typeAttr["module"] != null)
                        {
                            string moduleString = projectData.scenes[i].objs[j].typeAttr["module"].ToString();
                            moduleString = moduleString.Replace(resData.res_id, url);

                            projectData.scenes[i].objs[j].typeAttr["module"] =
                                JObject.Parse(moduleString);
                        }
                    }
                }

                callback.Invoke();
            }
            else
            {
                for (int i = 0; i < projectData.scenes.Count; i++)
                {
                    for (int j = 0; j < projectData.scenes[i].objs.Count; j++)
                    {
                        if (projectData.scenes[i].objs[j].typeAttr["module"] != null)
                        {
                            string moduleString = projectData.scenes[i].objs[j].typeAttr["module"].ToString();
                            moduleString = moduleString.Replace(resData.res_id, "");

                            projectData.scenes[i].objs[j].typeAttr["module"] =
                                JObject.Parse(moduleString);
                        }
                    }
                }

                callback.Invoke();
            }
        }

        private static async void ReplaceCoverImage(ProjectData projectData, ResData resData, Action callback)
        {
            string fileName = Guid.NewGuid() + ".jpg";
            byte[] bytes = resData.f_file;
            string transferTargetFolder = "Users/" + User.Instance.ID + "/" + SettingData.S3UserFolderType.ProjectSnapshot + "/";
            string folderPath = FileTools.GetGeneralUploadDirectory();
            FileTools.WriteFile(bytes, Path.Combine(folderPath, fileName));
            projectData.snapshot_url = (await CloudService.Instance.UploadFileAsync(folderPath, transferTargetFolder, fileName));
            callback.Invoke();
        }

        private static async void ReplaceTexture(ResData resData, Action callback)
        {
            string fileName = Guid.NewGuid() + ".png";
            byte[] bytes = resData.f_file;
            string transferTargetFolder = "Users/" + User.Instance.ID + "/" + SettingData.S3UserFolderType.Material.ToString() + "/";
            string folderPath = FileTools.GetGeneralUploadDirectory();
            FileTools.WriteFile(bytes, Path.Combine(folderPath, fileName));
            resData.res_url = (await CloudService.Instance.UploadFileAsync(folderPath, transferTargetFolder, fileName));

            callback.Invoke();
        }

        private static async void ReplaceCustomCoverImage(ProjectData projectData, ResData resData, Action callback)
        {
            string fileName = Guid.NewGuid() + ".jpg";
            byte[] bytes = resData.f_file;
            string transferTargetFolder = "Users/" + User.Instance.ID + "/" + SettingData.S3UserFolderType.ProjectSnapshot + "/";
            string folderPath = FileTools.GetGeneralUploadDirectory();

            if (FileTools.WriteFile(bytes, Path.Combine(folderPath, fileName)))
            {
                var url = await CloudService.Instance.UploadFileAsync(folderPath, transferTargetFolder, fileName);
                for (int i = 0; i < projectData.proj_cover_urls.Count; i++)
                {
                    if (projectData.proj_cover_urls[i] == resData.res_id)
                    {
                        projectData.proj_cover_urls[i] = url;
                    }
                }
            }
            else
            {
                for (int i = 0; i < projectData.proj_cover_urls.Count; i++)
                {
                    if (projectData.proj_cover_urls[i] == resData.res_id)
                    {
                        projectData.proj_cover_urls[i] = "";
                    }
                }
            }

            callback.Invoke();
        }

        private static async void ReplaceXML(ProjectData projectData, ResData resData, Action callback)
        {
            string fileName = Guid.NewGuid() + ".xml";
            string folderPath = FileTools.GetGeneralUploadDirectory();
            byte[] bytes = resData.f_file;
            string transferTargetFolder = "Users/" + User.Instance.ID + "/" + SettingData.S3UserFolderType.XML + "/";

            FileTools.WriteFile(bytes, Path.Combine(folderPath, fileName));
            var url = await CloudService.Instance.UploadFileAsync(folderPath, transferTargetFolder, fileName);

            for (int i = 0; i < projectData.xml_urls.Count; i++)
            {
                if (projectData.xml_urls[i] == resData.res_id)
                {
                    projectData.xml_urls[i] = url;
                }
            }

            for (int i = 0; i < projectData.scenes.Count; i++)
            {
                if (projectData.scenes[i].xml_url == resData.res_id)
                {
                    projectData.scenes[i].xml_url = url;
                }
            }

            callback.Invoke();
        }

        private static async void ReplaceSkyboxImage(ProjectData projectData, ResData resData, Action callback)
        {
            string fileName = Guid.NewGuid() + ".jpg";
            string folderPath = FileTools.GetGeneralUploadDirectory();
            byte[] bytes = resData.f_file;
            string transferTargetFolder = "Users/" + User.Instance.ID + "/" + SettingData.S3UserFolderType.VRProjectMipmap + "/";

            FileTools.WriteFile(bytes, Path.Combine(folderPath, fileName));
            var url = await CloudService.Instance.UploadFileAsync(folderPath, transferTargetFolder, fileName);

            for (int i = 0; i < projectData.scenes.Count; i++)
            {
                if (projectData.scenes[i].environment.scene_skybox_snapshot_1024 == resData.res_id)
                {
                    projectData.scenes[i].environment.scene_skybox_snapshot_1024 = url;
                }

                if (projectData.scenes[i].environment.scene_skybox_snapshot_2048 == resData.res_id)
                {
                    projectData.scenes[i].environment.scene_skybox_snapshot_2048 = url;
                }

                if (projectData.scenes[i].environment.scene_skybox_snapshot_4096 == resData.res_id)
                {
                    projectData.scenes[i].environment.scene_skybox_snapshot_4096 = url;
                }
            }

            callback.Invoke();
        }
    }
}
