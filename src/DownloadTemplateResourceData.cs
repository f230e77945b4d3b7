/*
 * Copies the external assets of a template project into the current user's account and points the
 * project data at the copies. Run files a new folder in the sort table, then runs chained stages:
 * AR targets or VR skyboxes, then logic XML files, then object and quiz resources. Each stage
 * fills a list of ReplaceItem pairs, downloads and re-uploads every item, and counts finished
 * items. When the count reaches the list size, the stage rewrites the matching ids in projData and
 * starts the next stage. Progress goes out through OnDownloadProgressEvent, and the chain ends
 * with OnCompleteCallback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using I2.Loc;
using Garmetor;
using Garmetor.Data;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Keeps one replace list and one completion counter per stage, plus the folder id that uploaded
/// copies are filed under. The lists are re-created and the counters reset when their stage starts.
/// </summary>
public class DownloadTemplateResourceData
{
    /// <summary>
    /// Set by AddProjectFolder to a new GUID string. It is used as the sort-table folder id, as the
    /// target folder of every upload, and as the path given to online resources added in the last
    /// stage.
    /// </summary>
    public string folderPath;
    /// <summary>
    /// Called when the resource stage ends, either from AddResourceComplete or directly when
    /// nothing is missing. Run adds to it with +=, so handlers added earlier stay attached.
    /// </summary>
    public Action OnCompleteCallback;
    /// <summary>
    /// Holds the continuation after the target or skybox stage; CheckMissingTarget stores
    /// CheckMissingXML here.
    /// </summary>
    public Action OnTargetCompleteCallback;
    public event Action<string> OnNetworkErrorEvent;
    /// <summary>
    /// Receives a localized status text and an overall fraction. Targets fill 0 to 0.25, skyboxes
    /// 0.25 to 0.5, XML 0.5 to 0.75 and resources 0.75 to 0.95, and 0.99 is sent just before
    /// completion.
    /// </summary>
    public Action<string, float> OnDownloadProgressEvent;

    private ProjectData projData;
    /// <summary>
    /// Resource ids used by scene objects and quizzes that the user lacks; aftStr becomes the id of
    /// the user's copy.
    /// </summary>
    private List<ReplaceItem> replaceResourcesDict;
    /// <summary>
    /// Counts finished resource items, whether or not they succeeded; it is compared with
    /// replaceResourcesDict.Count to detect the last one.
    /// </summary>
    private int completeAddedTempleteResourceCount;
    /// <summary>
    /// Non-empty logic XML URLs of the project; aftStr becomes the URL returned by the cloud
    /// upload.
    /// </summary>
    private List<ReplaceItem> replaceXmlDict;
    private int completeAddedTempleteXmlCount;
    /// <summary>
    /// Every AR target id of the project, with the user's new target id in aftStr.
    /// </summary>
    private List<ReplaceItem> replaceTargetsDict;
    private int completeAddedTempleteTargetCount;
    /// <summary>
    /// Skybox resource ids of VR scenes that are not in the user's resource store.
    /// </summary>
    private List<ReplaceItem> replaceSkyboxDict;
    private int completeAddedTempleteSkyboxCount;
    /// <summary>
    /// Only stores the project whose ids the stages rewrite; no request is made until Run.
    /// </summary>
    public DownloadTemplateResourceData(ref ProjectData projData)
    {
        this.projData = projData;
    }

    /// <summary>
    /// Starts the chain. Later stages continue from upload callbacks, so the end of the whole run
    /// is reported through callback, which is added to OnCompleteCallback.
    /// </summary>
    public async Task Run(Action callback)
    {
        OnCompleteCallback += callback;
        // The folder must exist first, because every upload in the later stages names folderPath
        // as its target folder.
        AddProjectFolder();
        await CheckMissingTarget(CheckMissingXML);
    }

    void AddProjectFolder()
    {
        // A fresh GUID per run, so each copied template gets its own folder even when project
        // names repeat.
        folderPath = Guid.NewGuid().ToString();
        {
            // 需先把資料夾加至SortTable
            SortData data = new SortData();
            data.id = folderPath;
            data.name = StringExtension.UnicodeToString(projData.proj_name);
            data.layer = 0;
            data.isFolder = true;
            data.parent = "";
            DataStorage.Instance.SortData.AddData(data);
            // After the new row is added, every sort entry is serialized again, and the full table
            // is handed to ResourceSortManager.
            JArray jArray = new JArray();
            DataStorage.Instance.SortData.GetAllData().ForEach(item =>
            {
                jArray.Add((item as SortData).ToJson());
            });
            ResourceSortManager.Instance.UpdateSortTable(jArray);
        }
    }

    #region TargetMethods
    /// <summary>
    /// Picks the first stage by project type: "ar" copies targets, "vr" copies missing skyboxes,
    /// and any other type goes straight to the continuation. In each branch, an empty queue also
    /// calls the continuation at once, so the chain never waits on zero items.
    /// </summary>
    async Task CheckMissingTarget(Action _OnTargetCompleteCallback)
    {
        OnTargetCompleteCallback = _OnTargetCompleteCallback;
        replaceTargetsDict = new List<ReplaceItem>();
        replaceSkyboxDict = new List<ReplaceItem>();
        // 檢查遺失圖檔
        if (projData.proj_type == "ar")
        {
            // Unlike skyboxes, every target id is queued without checking whether the user already
            // has it.
            for (int i = 0; i < projData.target_ids.Count; i++)
            {
                replaceTargetsDict.Add(new ReplaceItem(projData.target_ids[i], ""));
            }

            if (replaceTargetsDict.Count > 0)
            {
                await AddMissingTarget();
            }
            else
            {
                OnTargetCompleteCallback();
            }
        }
        else if(projData.proj_type == "vr")
        {
            //取得skybox
            for (int i = 0; i < projData.scenes.Count; i++)
            {
                // A skybox is queued only when the user's resource store returns no entry for that
                // id.
                if (DataStorage.Instance.UserResourceData.GetDataById(projData.scenes[i].environment.scene_skybox_res_id) == null)
                {
                    replaceSkyboxDict.Add(new ReplaceItem(projData.scenes[i].environment.scene_skybox_res_id, ""));
                }
            }
            if (replaceSkyboxDict.Count > 0)
            {
                await AddMissingSkybox();
            }
            else
            {
                OnTargetCompleteCallback();
            }
        }
        else
        {
            OnTargetCompleteCallback();
        }
    }

    async Task AddMissingTarget()
    {
        // Announces the stage as 0 of N before any request is sent.
        OnDownloadProgressEvent?.Invoke(LocalizationManager.GetTranslation("Msg/DownloadTemplateTarget") + " (0/" + replaceTargetsDict.Count.ToString() + ")", 0);

        completeAddedTempleteTargetCount = 0;
        // Items are handled one at a time: each template lookup and download is awaited before the
        // next, while each upload reports back through its callback.
        foreach (ReplaceItem target in replaceTargetsDict)
        {
            JObject res = await APISender.Instance.GetTemplateTarget(target.preStr);

            // The cache file name comes from the image URL, so the same URL maps to the same cache
            // path.
            string path = Downloader.GetCacheFilesLocation() + Downloader.UrlToCacheFileName(res["data"]["image_url"].ToString());
            await Downloader.Instance.DownloadFileAsync(res["data"]["image_url"].ToString(),
                        path, false);
            UserReosurce userReosurce = new UserReosurce();
            // Files the image as a target in the run's folder. The callback's error message is not
            // read; the outcome is taken from res_id alone.
            userReosurce.UploadFile(new string[] { path }, folderPath, MainType.target, (string errorMsg) =>
            {
                // aftStr is read after the upload callback fires. A failed upload leaves res_id
                // empty.
                target.aftStr = userReosurce.res_id;
                AddTargetComplete();
            });
        }
    }
    /// <summary>
    /// Runs once per finished target. Progress is 0.25 × done / total, so 1 of 4 targets gives
    /// 0.0625 and 4 of 4 gives 0.25. The rewrite runs only on the call that makes the count equal
    /// the queue size.
    /// </summary>
    void AddTargetComplete()
    {
        completeAddedTempleteTargetCount++;
        OnDownloadProgressEvent?.Invoke(LocalizationManager.GetTranslation("Msg/DownloadTemplateTarget") + " (" + completeAddedTempleteTargetCount.ToString() + "/" + replaceTargetsDict.Count.ToString() + ")", 0.25f * completeAddedTempleteTargetCount / replaceTargetsDict.Count);
        if (completeAddedTempleteTargetCount == replaceTargetsDict.Count)
        {
            // A failed item keeps the template id.
            foreach (ReplaceItem target in replaceTargetsDict.Where(item => item.aftStr != ""))
            {
                for (int i = 0; i < projData.target_ids.Count; i++)
                {
                    // string.Replace swaps the template id wherever it occurs inside an entry, not
                    // only on an exact match.
                    projData.target_ids[i] = projData.target_ids[i].Replace(target.preStr, target.aftStr);
                }
                for (int i = 0; i < projData.scenes.Count; i++)
                {
                    // Scene target lists and quiz settings are rewritten with the same pair, so
                    // all references to a target move together.
                    for (int j = 0; j < projData.scenes[i].target_ids.Count; j++)
                    {
                        projData.scenes[i].target_ids[j] = projData.scenes[i].target_ids[j].Replace(target.preStr, target.aftStr);
                    }

                    for (int j = 0; j < projData.scenes[i].objs.Count; j++)
                    {
                        ReplaceInQuiz(projData.scenes[i].objs[j], target);
                    }
                }
            }
            // The continuation runs even when some targets kept their template id.
            OnTargetCompleteCallback();
        }
    }

    /// <summary>
    /// Quiz settings may hold target and resource ids anywhere in their JSON. The whole object is
    /// turned into text, replaced and parsed back.
    /// </summary>
    void ReplaceInQuiz(ObjectData obj, ReplaceItem item)
    {
        // Only objects whose typeAttr has a module named "quiz" are changed; other objects keep
        // their settings.
        if (obj.typeAttr.JsonDataContainsKey("module") && obj.typeAttr["module"]["name"].ToString() == "quiz")
        {
            // Because the replacement is plain text over the whole JSON, any value that contains
            // preStr is changed, including longer ids that only contain it.
            obj.typeAttr = JObject.Parse(obj.typeAttr.ToString().Replace(item.preStr, item.aftStr));
        }
    }
    #endregion TargetMethods

    #region SkyboxMethods
    /// <summary>
    /// Uses the same one-at-a-time pattern as targets, with progress starting at 0.25. The API
    /// answer decides how each skybox is copied. Spherical images and non-YouTube spherical videos
    /// are downloaded and uploaded as files.
    /// </summary>
    async Task AddMissingSkybox()
    {
        OnDownloadProgressEvent?.Invoke(LocalizationManager.GetTranslation("Msg/DownloadTemplateSkybox") + " (0/" + replaceSkyboxDict.Count.ToString() + ")", 0.25f);
        completeAddedTempleteSkyboxCount = 0;

        foreach (ReplaceItem skybox in replaceSkyboxDict)
        {
            JObject res = await APISender.Instance.GetTemplateResource(skybox.preStr);

            // Only resources of type "user_resource" are downloaded here. Any other type, or a main
            // type not handled below, keeps its id and is counted as done.
            if (res["data"]["type"].ToString() == "user_resource")
            {
                string url = res["data"]["resource"]["res_url"].ToString();
                string path = "";
                switch (res["data"]["resource"]["main_type"].ToString())
                {
                    case "spherical_image":
                        path = Downloader.GetCacheFilesLocation() +
                               Downloader.UrlToCacheFileName(url);
                        await Downloader.Instance.DownloadFileAsync(url, path,
                            false);
                        UserReosurce userReosurceSI = new UserReosurce();
                        userReosurceSI.UploadFile(new string[] { path }, folderPath, MainType.spherical_image,
                            (string errorMsg) =>
                            {
                                skybox.aftStr = userReosurceSI.res_id;
                                AddSkyboxComplete();
                            });
                        break;
                    case "spherical_video":
                        // YouTube spherical videos are registered by name and URL through
                        // UploadYoutube, with no download.
                        if (res["data"]["resource"]["sub_type"].ToString() == "youtube")
                        {
                            UserReosurce userReosurceYT = new UserReosurce();
                            userReosurceYT.UploadYoutube(res["data"]["resource"]["res_name"].ToString(),folderPath,
                                MainType.spherical_video,
                                res["data"]["resource"]["res_url"].ToString(), (string errorMsg) =>
                                {
                                    skybox.aftStr = userReosurceYT.res_id;
                                    AddSkyboxComplete();
                                });
                        }
                        else
                        {
                            path = Downloader.GetCacheFilesLocation() +
                                     Downloader.UrlToCacheFileName(url);
                            await Downloader.Instance.DownloadFileAsync(url, path,
                                false);
                            UserReosurce userReosurceSV = new UserReosurce();
                            userReosurceSV.UploadFile(new string[] { path }, folderPath, MainType.spherical_video,
                                (string errorMsg) =>
                                {
                                    skybox.aftStr = userReosurceSV.res_id;
                                    AddSkyboxComplete();
                                });
                        }
                        break;
                    default:
                        // Setting aftStr to preStr makes the later Replace change nothing for this
                        // item while still counting it toward completion.
                        skybox.aftStr = skybox.preStr;
                        AddSkyboxComplete();
                        break;
                }
            }
            else
            {
                skybox.aftStr = skybox.preStr;
                AddSkyboxComplete();
            }
        }
    }
    /// <summary>
    /// Progress is 0.25 + 0.25 × done / total, so 1 of 2 skyboxes gives 0.375. When the last one
    /// reports, every scene's skybox id is rewritten and the stored continuation runs.
    /// </summary>
    void AddSkyboxComplete()
    {
        completeAddedTempleteSkyboxCount++;
        OnDownloadProgressEvent?.Invoke(LocalizationManager.GetTranslation("Msg/DownloadTemplateSkybox") + " (" + completeAddedTempleteSkyboxCount.ToString() + "/" + replaceSkyboxDict.Count.ToString() + ")", 0.25f + 0.25f * completeAddedTempleteSkyboxCount / replaceSkyboxDict.Count);
        if (completeAddedTempleteSkyboxCount == replaceSkyboxDict.Count)
        {
            // A failed item keeps the template id.
            foreach (ReplaceItem skybox in replaceSkyboxDict.Where(item => item.aftStr != ""))
            {
                for (int i = 0; i < projData.scenes.Count; i++)
                {
                    projData.scenes[i].environment.scene_skybox_res_id = projData.scenes[i].environment.scene_skybox_res_id.Replace(skybox.preStr, skybox.aftStr);
                }
            }
            OnTargetCompleteCallback();
        }
    }
    #endregion SkyboxMethods

    #region XMLMethods
    /// <summary>
    /// Second stage, reached through OnTargetCompleteCallback. Null or empty URLs are skipped. If
    /// the list is null or nothing remains, the resource stage starts directly.
    /// </summary>
    async void CheckMissingXML()
    {
        replaceXmlDict = new List<ReplaceItem>();
        // 檢查遺失模組XML
        if (projData.xml_urls != null)
        {
            foreach (string xml_url in projData.xml_urls)
            {
                if (!string.IsNullOrEmpty(xml_url))
                {
                    replaceXmlDict.Add(new ReplaceItem(xml_url, ""));
                }
            }

            if (replaceXmlDict.Count > 0)
            {
                await AddMissingXML();
            }
            else
            {
                CheckMissingResource();
            }
        }
        else
        {
            CheckMissingResource();
        }
    }

    /// <summary>
    /// Each XML file is downloaded to the cache, then uploaded from the cache folder to
    /// Users/&lt;user id&gt;/&lt;XML folder type&gt;/ under the same cache file name. Both steps
    /// are awaited, so AddXmlComplete runs in queue order for each item.
    /// </summary>
    async Task AddMissingXML()
    {
        completeAddedTempleteXmlCount = 0;
        OnDownloadProgressEvent?.Invoke(LocalizationManager.GetTranslation("Msg/DownloadTemplateLogic") + " (0/" + replaceXmlDict.Count.ToString() + ")", 0.5f);
        foreach (ReplaceItem xml_url in replaceXmlDict)
        {
            string filePath = Downloader.GetCacheFilesLocation() + Downloader.UrlToCacheFileName(xml_url.preStr);

            try
            {
                await Downloader.Instance.DownloadFileAsync(xml_url.preStr,
                    filePath, false);
                string uploadFolder = "Users/" + User.Instance.ID + "/" +
                                      SettingData.S3UserFolderType.XML + "/";

                var result = await CloudService.Instance.UploadFileAsync
                    (Downloader.GetCacheFilesLocation(), uploadFolder,
                        Downloader.UrlToCacheFileName(xml_url.preStr));
                // The upload result becomes the replacement URL used in AddXmlComplete.
                xml_url.aftStr = result;
                AddXmlComplete();
            }
            catch (Exception re)
            {
                Debug.Log(re.Message);
                xml_url.aftStr = "";
                AddXmlComplete();
            }
        }
    }
    /// <summary>
    /// Progress is 0.5 + 0.25 × done / total; with 3 files, the second gives about 0.667. On the
    /// last file the URLs are rewritten and the resource stage begins.
    /// </summary>
    void AddXmlComplete()
    {
        completeAddedTempleteXmlCount++;
        OnDownloadProgressEvent?.Invoke(LocalizationManager.GetTranslation("Msg/DownloadTemplateLogic") + " (" +  completeAddedTempleteXmlCount.ToString() + "/" + replaceXmlDict.Count.ToString() + ")", 0.5f + 0.25f * completeAddedTempleteXmlCount / replaceXmlDict.Count);
        if (completeAddedTempleteXmlCount == replaceXmlDict.Count)
        {
            // A failed file keeps the template's URL.
            foreach (ReplaceItem xml_url in replaceXmlDict.Where(item => item.aftStr != ""))
            {
                for (int i = 0; i < projData.xml_urls.Count; i++)
                {
                    // The null-conditional leaves null entries in xml_urls as null instead of
                    // throwing.
                    projData.xml_urls[i] = projData.xml_urls[i]?.Replace(xml_url.preStr, xml_url.aftStr);
                }
            }
            CheckMissingResource();
        }
    }
    #endregion XMLMethods

    #region ResourceMethods
    /// <summary>
    /// Final stage. Queues ids that appear in the template but are not among the user's online or
    /// in-built resources, skipping "empty" and "Button". If none are left, the run reports 0.99
    /// and completes at once.
    /// </summary>
    async void CheckMissingResource()
    {
        List<string> templateResourceList = GetTemplateResources();
        List<string> onlineResourceList = GetUserOnlineResources();
        List<string> userResourceList = GetUserLocalResources();

        replaceResourcesDict = new List<ReplaceItem>();
        // Except is a set difference that also drops duplicates. Template ids [a, b, a, c] with
        // user ids [c] give [a, b], so an id used by several objects is copied once, and every use
        // of it is rewritten later.
        foreach (var resId in templateResourceList.Except(onlineResourceList).Except(userResourceList).ToList())
        {
            if (resId != "empty" && resId != "Button")
            {
                replaceResourcesDict.Add(new ReplaceItem(resId, ""));
            }
        }

        //缺少的路徑重貼
        if (replaceResourcesDict.Count > 0)
        {
            await AddMissingResources();
        }
        else
        {
            replaceResourcesDict = replaceResourcesDict.Where(item => item.aftStr != "ResourceAlreadyExisted").Where(item => item.aftStr != "").ToList();
            OnDownloadProgressEvent?.Invoke(LocalizationManager.GetTranslation("Msg/UpdateUserSortTable"), 0.99f);
            OnCompleteCallback?.Invoke();
        }
    }
    /// <summary>
    /// Looks up each queued id through the template API, one at a time. User resources are
    /// downloaded and re-uploaded by main type. Online resources are linked to the user instead of
    /// being copied. Any other type is counted as done with no replacement.
    /// </summary>
    async Task AddMissingResources()
    {
        completeAddedTempleteResourceCount = 0;
        DataStorage.Instance.UserResourceData.GetAllData();
        OnDownloadProgressEvent?.Invoke(LocalizationManager.GetTranslation("Msg/DownloadTemplateResource") + " (0/" + replaceResourcesDict.Count.ToString() + ")", 0.75f);
        foreach (ReplaceItem item in replaceResourcesDict)
        {
            JObject userResourceJObject = await APISender.Instance.GetTemplateResource(item.preStr);

            // On an API error aftStr stays empty, so the item's objects keep the template id.
            if (string.IsNullOrEmpty(userResourceJObject["error"].ToString()))
            {
                string type = userResourceJObject["data"]["type"].ToString();
                var name = "";
                if (userResourceJObject["data"]["resource"].JsonDataContainsKey("res_name"))
                {
                    name = userResourceJObject["data"]["resource"]["res_name"].ToString();
                }
                else if (userResourceJObject["data"]["resource"].JsonDataContainsKey("title"))
                {
                    name = userResourceJObject["data"]["resource"]["title"].ToString();
                }
                if (type == "user_resource")
                {
                    string url = userResourceJObject["data"]["resource"]["res_url"].ToString();
                    string path = "";
                    UserReosurce userReosurce = new UserReosurce();
                    // Image, audio and non-YouTube video files go through the download cache,
                    // while YouTube videos are registered by URL; one UserReosurce instance serves
                    // the whole item.
                    switch (userResourceJObject["data"]["resource"]["main_type"].ToString())
                    {
                        case "image":
                            path = Downloader.GetCacheFilesLocation() +
                                   Downloader.UrlToCacheFileName(url);
                            await Downloader.Instance.DownloadFileAsync(url, path,
                                false);
                            userReosurce.UploadFile(new string[] { path },
                                folderPath, MainType.image,
                                (string errorMsg) =>
                                {
                                    item.aftStr = userReosurce.res_id;
                                    AddResourceComplete();
                                });
                            break;
                        case "video":
                            if (userResourceJObject["data"]["resource"]["sub_type"]
                                .ToString() == "youtube")
                            {
                                userReosurce.UploadYoutube(userResourceJObject["data"]["resource"]["res_name"].ToString(),folderPath,
                                    MainType.video,
                                    userResourceJObject["data"]["resource"]["res_url"]
                                        .ToString(), (string errorMsg) =>
                                    {
                                        item.aftStr = userReosurce.res_id;
                                        AddResourceComplete();
                                    });

                            }
                            else
                            {
                                path = Downloader.GetCacheFilesLocation() +
                                       Downloader.UrlToCacheFileName(url);
                                await Downloader.Instance.DownloadFileAsync(url, path,
                                    false);
                                userReosurce.UploadFile(new string[] { path },
                                    folderPath, MainType.video,
                                    (string errorMsg) =>
                                    {
                                        item.aftStr = userReosurce.res_id;
                                        AddResourceComplete();
                                    });

                            }
                            break;
                        case "audio":
                            path = Downloader.GetCacheFilesLocation() +
                                   Downloader.UrlToCacheFileName(url);
                            await Downloader.Instance.DownloadFileAsync(url, path,
                                false);
                            userReosurce.UploadFile(new string[] { path },
                                folderPath, MainType.audio,
                                (string errorMsg) =>
                                {
                                    item.aftStr = userReosurce.res_id;
                                    AddResourceComplete();
                                });
                            break;
                        case "model":
                            url = userResourceJObject["data"]["resource"]["res_url"].ToString();
                            path = Downloader.GetCacheFilesLocation() +
                                   Downloader.UrlToCacheFileName(url);
                            await Downloader.Instance.DownloadFileAsync(url, path,
                                false);
                            // A downloaded model with no file extension is copied to a ".glb" file
                            // and the copy is uploaded; the cache file without an extension stays
                            // where it is.
                            if (string.IsNullOrEmpty(Path.GetExtension(path)))
                            {
                                File.Copy(path, path + ".glb", true);
                                path = path + ".glb";
                            }
                            userReosurce.UploadFile(new string[] { path },
                                folderPath,
                                MainType.model,
                                (string errorMsg) =>
                                {
                                    Debug.Log(errorMsg);
                                    item.aftStr = userReosurce.res_id;
                                    AddResourceComplete();
                                });
                            break;
                        // Unknown main types leave aftStr empty, so the item is counted but
                        // dropped before the rewrite.
                        default:
                            AddResourceComplete();
                            break;
                    }
                }
                else if(type == "online_resource")
                {
                    // For online resources aftStr is the res_id from the template answer, so
                    // objects are pointed at that shared resource rather than a copy.
                    item.aftStr = userResourceJObject["data"]["resource"]["res_id"].ToString();
                    JObject res = await APISender.Instance.AddOnlineResourceToUser(User.Instance.ID,
                        userResourceJObject["data"]["resource"]["res_id"].ToString());
                    // The resource is filed for the user only when the server answers "ok"; either
                    // way it is counted as done.
                    if (res["data"]["result"].ToString() == "ok")
                    {
                        // The resource is read from the online resource store by id, marked as an
                        // online resource and given the run's folder as its path before it joins
                        // the user's resources.
                        ResourceData resourceData = DataStorage.Instance.OnlineResource.GetDataById(userResourceJObject["data"]["resource"]["res_id"].ToString()) as ResourceData;
                        resourceData.resource_type = ResourceType.OnlineResource.ToString();
                        resourceData.path = this.folderPath;
                        DataStorage.Instance.UserResourceData.AddData(resourceData);
                    }
                    AddResourceComplete();
                }
                else
                {
                    AddResourceComplete();
                }
            }
            else
            {
                item.aftStr = "";
                AddResourceComplete();
            }
        }
    }

    /// <summary>
    /// Collects the res_id of every scene object except those whose res_id is one of the listed
    /// module names. Quiz media ids are added as well. Duplicates are left for the set difference
    /// in CheckMissingResource.
    /// </summary>
    List<string> GetTemplateResources()
    {
        List<string> templateResourceList = new List<string>();
        foreach (SceneData scene in projData.scenes)
        {
            foreach (ObjectData obj in scene.objs)
            {
                if (obj.res_id != "iot" && obj.res_id != "quiz" && obj.res_id != "coloring_target" &&
                    obj.res_id != "point_card" && obj.res_id != "scratch_card" && obj.res_id != "IOT" &&
                    obj.res_id != "Quiz" && obj.res_id != "ColoringTarget" &&
                    obj.res_id != "PointCardProjectModule" &&
                    obj.res_id != "ScratchCardModule")
                {
                    templateResourceList.Add(obj.res_id);
                }

                if (obj.typeAttr.JsonDataContainsKey("module"))
                {
                    // Only the "quiz" module adds extra ids; other modules contribute nothing
                    // beyond the object's own res_id.
                    switch (obj.typeAttr["module"]["name"].ToString())
                    {
                        case "quiz":
                            // Quiz option and question media are resources too. They are collected
                            // here, and AddResourceComplete rewrites them inside the quiz.
                            foreach (JToken question in obj.typeAttr["module"]["question_list"])
                            {
                                foreach (JToken option in question["options_json"])
                                {
                                    templateResourceList.Add(option["res_id"].ToString());
                                }

                                foreach (JToken q in question["questions_json"])
                                {
                                    templateResourceList.Add(q["res_id"].ToString());
                                }
                            }

                            break;
                    }
                }
            }
        }

        return templateResourceList;
    }
    /// <summary>
    /// Ids of the user's resources marked OnlineResource; these count as already present.
    /// </summary>
    List<string> GetUserOnlineResources()
    {
        return DataStorage.Instance.UserResourceData.GetAllData().Select(item => item as ResourceData).Where(item =>
            item.resource_type == ResourceType.OnlineResource.ToString()).Select(item => item.res_id).ToList();
    }
    /// <summary>
    /// Ids of the user's resources marked InBuilt, which also count as already present.
    /// </summary>
    List<string> GetUserLocalResources()
    {
        return DataStorage.Instance.UserResourceData.GetAllData().Select(item => item as ResourceData).Where(item =>
            item.resource_type == ResourceType.InBuilt.ToString()).Select(item => item.res_id).ToList();
    }

    /// <summary>
    /// Progress is 0.75 + 0.2 × done / total, so 2 of 4 resources gives 0.85. On the last item,
    /// each remaining pair is applied to every object's res_id and quiz settings, and the run
    /// finishes with 0.99 and OnCompleteCallback.
    /// </summary>
    void AddResourceComplete()
    {
        completeAddedTempleteResourceCount++;
        OnDownloadProgressEvent?.Invoke(LocalizationManager.GetTranslation("Msg/DownloadTemplateResource") + " (" + completeAddedTempleteResourceCount.ToString() + "/" + replaceResourcesDict.Count.ToString() + ")", 0.75f + 0.2f * completeAddedTempleteResourceCount / replaceResourcesDict.Count);
        if (completeAddedTempleteResourceCount == replaceResourcesDict.Count)
        {
            // Filtering happens only after the count has reached the full queue size. From here
            // on, the list's Count is that of the filtered copy: entries whose aftStr is empty or
            // "ResourceAlreadyExisted" are gone.
            replaceResourcesDict = replaceResourcesDict.Where(item => item.aftStr != "ResourceAlreadyExisted").Where(item => item.aftStr != "").ToList();
            foreach (ReplaceItem item in replaceResourcesDict)
            {
                for (int i = 0; i < projData.scenes.Count; i++)
                {
                    for (int j = 0; j < projData.scenes[i].objs.Count; j++)
                    {
                        // Substring Replace, as in the other stages, so an id that merely contains
                        // preStr is changed too.
                        projData.scenes[i].objs[j].res_id = projData.scenes[i].objs[j].res_id.Replace(item.preStr, item.aftStr);
                        // Quiz question and option media are linked to their copies too.
                        ReplaceInQuiz(projData.scenes[i].objs[j], item);
                    }
                }
            }
            OnDownloadProgressEvent?.Invoke(LocalizationManager.GetTranslation("Msg/UpdateUserSortTable"), 0.99f);
            OnCompleteCallback?.Invoke();
        }
    }
    #endregion ResourceMethods

    /// <summary>
    /// One rewrite pair: preStr is the template's id or URL, and aftStr is the user's replacement.
    /// An empty aftStr means no replacement was made, and every rewrite loop in the stages skips
    /// such pairs.
    /// </summary>
    public class ReplaceItem
    {
        public string preStr;
        public string aftStr;
        public ReplaceItem(string _preStr, string _aftStr)
        {
            this.preStr = _preStr;
            this.aftStr = _aftStr;
        }
    }
}
