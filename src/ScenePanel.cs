/*
 * Manages the editor's strip of scene thumbnails for the current project: it builds one SceneItem
 * per scene and adds, copies, deletes, reorders and switches scenes. It keeps sceneItemList in
 * step with EngineStatus.currentProjectData.scenes, and most edits end by raising
 * EngineStatus.OnSceneChange. Adding or copying an AR scene first asks for a target in a selection
 * popup and finishes inside that popup's callback. Copying re-uploads the scene's XML file and
 * quiz covers, gives scratch cards new ids and clones materials on the server, so the copy owns
 * its own assets. Setup must run before Update, which slides the panel open or closed each frame.
 */
using Engine;
using Garmetor.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using static EditMediator;

public class ScenePanel : BasicUI
{
    /// <summary>
    /// Item objects in the same order as the project's scenes; UpdateSceneOrder and DeleteScene
    /// edit both lists together to keep positions aligned.
    /// </summary>
    public List<SceneItem> sceneItemList = new List<SceneItem>();

    /// <summary>
    /// Target state for the slide animation in Update: true moves the panel down by its own height,
    /// false moves it back to the origin.
    /// </summary>
    public bool closeUpStatus = false;
    RectTransform rootRect;

    /// <summary>
    /// Raised after the items are rebuilt and after a scene switch completes.
    /// </summary>
    public Action OnSceneSelect;
    private EditMediator mediator;

    public Button closeupBtn;
    public RectTransform closeupIcon;

    public GameObject addSceneRoot;
    public Button addSceneButton;
    public GameObject sceneRoot;
    public GameObject sceneItemTemplate;

    /// <summary>
    /// Wires the add and collapse buttons and caches the RectTransform; Update dereferences
    /// rootRect and mediator, so this must be called first.
    /// </summary>
    public void Setup(EditMediator _mediator)
    {
        mediator = _mediator;

        addSceneButton.onClick.AddListener(AddScene);

        closeupBtn.onClick.AddListener(CloseUp);
        rootRect = gameObject.GetComponent<RectTransform>();
    }

    /// <summary>
    /// Only flips the target state; the movement itself happens gradually in Update.
    /// </summary>
    private void CloseUp()
    {
        closeUpStatus = !closeUpStatus;
    }

    /// <summary>
    /// Rebuilds the whole strip from scratch: old item objects are destroyed before new ones are
    /// made from the current project's scenes.
    /// </summary>
    public void UpdateProjectSceneItems()
    {
        RemoveSceneItems();

        CreateSceneItemObjs();

        OnSceneSelect?.Invoke();
    }

    /// <summary>
    /// Refreshes only the items bound to the current scene, looking the skybox up by the given id;
    /// if no resource is found the thumbnail URL passed is an empty string.
    /// </summary>
    public void UpdateSceneItemObj(string skybox_id)
    {
        ResourceData resourceData = DataStorage.Instance.UserResourceData.GetDataById(skybox_id) as ResourceData;
        
        foreach (SceneItem item in sceneItemList)
        {
            if (item.data == EngineStatus.currentSceneData)
            {
                if (resourceData != null)
                {
                    item.UpdateUI(EngineStatus.currentSceneData.info.name, resourceData.snapshot_url);
                }
                else
                {
                    item.UpdateUI(EngineStatus.currentSceneData.info.name, "");
                }
            }
        }
    }

    /// <summary>
    /// Collects every user resource once, then matches each scene to its skybox in that list, so
    /// items appear in the project's scene order.
    /// </summary>
    private void CreateSceneItemObjs()
    {
        List<ResourceData> resourceUnitDatas = new List<ResourceData>();
        DataStorage.Instance.UserResourceData.GetAllData().ForEach(item =>
        {
            resourceUnitDatas.Add(item as ResourceData);
        });
        foreach (SceneData sceneData in EngineStatus.currentProjectData.scenes)
        {
            CreateSceneItemObj(sceneData, GetSkyboxData(resourceUnitDatas, sceneData));
        }
    }

    /// <summary>
    /// Linear search returning the first resource whose res_id equals the scene's skybox id, or
    /// null when none matches.
    /// </summary>
    private ResourceData GetSkyboxData(List<ResourceData> resourceUnitDatas, SceneData sceneData)
    {
        foreach (ResourceData resourceData in resourceUnitDatas)
        {
            if (resourceData.res_id == sceneData.environment.scene_skybox_res_id)
            {
                return resourceData;
            }
        }
        return null;
    }

    /// <summary>
    /// Clones the template under sceneRoot and appends the item to sceneItemList; a null resource
    /// yields an empty snapshot URL.
    /// </summary>
    void CreateSceneItemObj(SceneData scene, ResourceData data)
    {
        GameObject obj = Instantiate(sceneItemTemplate);
        obj.transform.SetParent(sceneRoot.transform);
        obj.SetActive(true);
        // SetParent keeps the world transform by default, so the local scale is reset to one after
        // parenting.
        obj.transform.localScale = Vector3.one;
        SceneItem sceneItem = obj.GetComponent<SceneItem>();
        if (data != null)
        {
            sceneItem.Setup(this, scene, scene.info.name, data.snapshot_url);
        }
        else
        {
            sceneItem.Setup(this, scene, scene.info.name, "");
        }
        sceneItemList.Add(sceneItem);
    }

    /// <summary>
    /// Creates a new scene unless the plan's scene limit is reached, in which case a subscription
    /// prompt is shown instead.
    /// </summary>
    public void AddScene()
    {
        if (!IsOverMaxScene())
        {
            if (EngineStatus.currentProjectData == null)
            {
                return;
            }
            // AR scenes need a target before they exist, so this branch only opens the picker and
            // returns; the scene is built in the callback.
            if (EngineStatus.currentProjectData.proj_type == "ar")
            {

                // Blocks when the project already uses as many targets as allowed, e.g. a limit of
                // 3 with 3 targets used gives 3 > 2.
                if (EngineStatus.currentProjectData.target_ids.Count > User.Instance.GetMaxTargetsUsage() - 1)
                {
                    PopupView.ShowSimpleAlarmPopup("Msg/OverMaxTargetScene");
                    return;
                }
                SelectPopup selectPopup = UICreator.Instance.CreateView("Popup/SelectPopup") as SelectPopup;
                // A null selection means the popup was dismissed, and nothing is created.
                selectPopup.SetUp(new() { MainType.target.ToString() }, null, new(), (UnitData unitData) => {
                    if(unitData == null)
                    {
                        return;
                    }
                    TargetData targetData = unitData as TargetData;
                    targetData.isUse = true;
                    mediator.RefreshResourceBox(ResourceBox.ResType.Target);

                    // Mixed projects create their new scenes with the "ar_slam" type; other
                    // projects use their own type.
                    SceneData newSceneData = DataHelper.Instance.GetNewSceneData(EngineStatus.currentProjectData.proj_type == "mix" ? "ar_slam" : EngineStatus.currentProjectData.proj_type);
                    newSceneData.info.name = FindUniqueName(newSceneData.info.name);
                    EngineStatus.currentProjectData.scenes.Add(newSceneData);
                    // The new scene gets exactly the chosen target, which is also recorded in the
                    // project-wide target list that the limit check counts.
                    newSceneData.target_ids = new() { targetData.target_id };
                    EngineStatus.currentProjectData.target_ids.Add(targetData.target_id);

                    // Create SceneItem 
                    List<ResourceData> resourceUnitDatas = new List<ResourceData>();
                    DataStorage.Instance.UserResourceData.GetAllData().ForEach(item =>
                    {
                        resourceUnitDatas.Add(item as ResourceData);
                    });
                    CreateSceneItemObj(newSceneData, GetSkyboxData(resourceUnitDatas, newSceneData));
                    EngineStatus.OnSceneChange?.Invoke();
                }, (obj) => { });
                return;
            }
            SceneData data = DataHelper.Instance.GetNewSceneData(EngineStatus.currentProjectData.proj_type == "mix" ? "ar_slam" : EngineStatus.currentProjectData.proj_type);
            data.info.name = FindUniqueName(data.info.name);
            EngineStatus.currentProjectData.scenes.Add(data);

            // VR scenes start with a camera 1.7 units above the origin with a field of view of 60,
            // and a panoramic skybox.
            if (data.info.type == "vr")
            {
                ObjectData objectData_camera = DataHelper.Instance.GetEmptyObjectData3D(DataStorage.Instance.UserResourceData.GetDataById("camera") as ResourceData, new Vector3(0, 1.7f, 0), Quaternion.Euler(Vector3.zero), Vector3.one, Vector3.zero);
                objectData_camera.typeAttr = new JObject() { { "fov", 60 } };
                data.objs.Add(objectData_camera);
                data.environment.shader = "Skybox/Panoramic";
                data.environment.scene_skybox_res_id = "SphericalImage";
            }

            // Create SceneItem
            List<ResourceData> resourceUnitDatas = new List<ResourceData>();
            DataStorage.Instance.UserResourceData.GetAllData().ForEach(item =>
            {
                resourceUnitDatas.Add(item as ResourceData);
            });
            CreateSceneItemObj(data, GetSkyboxData(resourceUnitDatas, data));
            EngineStatus.OnSceneChange?.Invoke();
        }
        else
        {
            // The subscription link is read from the first entry of the stored settings.
            PopupView.ShowAlarmPopup("Payment/SubscriptionPromot", "Generic/TitleNormal", () => Application.OpenURL((DataStorage.Instance.SettingData.GetAllData()[0] as SettingData).SUBSCRIPTION_URL), "Generic/ButtonSubscription", "Generic/ButtonCancel");
        }
    }

    /// <summary>
    /// True when one more scene would exceed the plan's maximum, e.g. with a maximum of 5, a
    /// project holding 5 scenes gives 6 &gt; 5.
    /// </summary>
    private bool IsOverMaxScene()
    {
        int nowTargetScenesCount = EngineStatus.currentProjectData.scenes.Count;
        int maxTargetScenesCount = User.Instance.GetMaxVRProjScene();
        return (nowTargetScenesCount + 1) > maxTargetScenesCount;
    }

    /// <summary>
    /// Builds the same default camera used for new VR scenes and registers it in the 3D hierarchy
    /// before its object exists; the object is then created, tagged, and bound to that hierarchy
    /// entry before being added to the project.
    /// </summary>
    public async Task AddCamera()
    {
        ObjectData data_camera = DataHelper.Instance.GetEmptyObjectData3D(DataStorage.Instance.UserResourceData.GetDataById("camera") as ResourceData, new Vector3(0, 1.7f, 0), Quaternion.Euler(Vector3.zero), Vector3.one, Vector3.zero);
        data_camera.typeAttr = new JObject() { { "fov", 60 } };
        mediator.AddObjectToHierarchy(Mode.Mode3D, data_camera);

        GameObject obj_camera = new();
        await ObjFactory.Instance.Create(data_camera, obj_camera);
        EngineObject.AddEngineTag(obj_camera, data_camera, ObjectType.Type3D);
        mediator.CombineHierarchyDataWithObject(Mode.Mode3D, data_camera, obj_camera);

        mediator.AddObjectToProject(data_camera);
    }

    /// <summary>
    /// Shows the loading overlay at 30 while the mediator switches scenes, then resets the undo
    /// history and notifies listeners before removing the overlay.
    /// </summary>
    public async void SwitchScene(SceneData data)
    {

        Loading.Instance.Show();
        Loading.Instance.Modify(30, I2.Loc.LocalizationManager.GetTranslation("Msg/ImportingProject"));
        await mediator.SwitchScene(data);

        EngineUndo.Instance.Renew();

        OnSceneSelect?.Invoke();
        Loading.Instance.Remove();
    }

    /// <summary>
    /// Duplicates a scene within the plan's scene limit; the mediator's save is awaited first so
    /// the copy is taken from saved data.
    /// </summary>
    public async void CopyScene(SceneData data)
    {
        if (!IsOverMaxScene())
        {
            if (EngineStatus.currentProjectData == null)
            {
                return;
            }

            await mediator.SaveScene();

            if (data.info.type == "ar")
            {
                // A copy receives exactly one new target, so scenes bound to several targets are
                // refused.
                if (data.target_ids.Count > 1)
                {
                    PopupView.ShowSimpleAlarmPopup("Msg/FailedCopyMultiTargetScene");
                    return;
                }

                if (EngineStatus.currentProjectData.target_ids.Count > User.Instance.GetMaxTargetsUsage() - 1)
                {
                    PopupView.ShowSimpleAlarmPopup("Msg/OverMaxTargetScene");
                    return;
                }
                SelectPopup selectPopup = UICreator.Instance.CreateView("Popup/SelectPopup") as SelectPopup;
                selectPopup.SetUp(new() { MainType.target.ToString() }, null, new(), async (UnitData unitData) => {
                    if (unitData == null)
                    {
                        return;
                    }
                    // The overlay is shown only after a target is chosen, and removed once the
                    // copy and its item are in place.
                    Loading.Instance.ShowSimple();
                    TargetData targetData = unitData as TargetData;
                    targetData.isUse = true;
                    mediator.RefreshResourceBox(ResourceBox.ResType.Target);

                    // Round-tripping through JSON yields an independent deep copy, which then gets
                    // a fresh id so it doesn't share identity with the source.
                    SceneData sceneData = JsonConvert.DeserializeObject<SceneData>(data.ToJson().ToString());
                    sceneData.info.id = Guid.NewGuid().ToString();
                    sceneData.info.name = FindUniqueName(data.info.name);
                    EngineStatus.currentProjectData.scenes.Add(sceneData);

                    sceneData.target_ids = new() { targetData.target_id };
                    EngineStatus.currentProjectData.target_ids.Add(targetData.target_id);

                    // Replace xml url
                    sceneData.xml_url = await ReplaceXMLURL(sceneData.xml_url);
                    await ReplaceQuizCoverURL(sceneData);
                    ReplaceScratchID(sceneData);
                    await ReplaceMaterial(sceneData);

                    // Create SceneItem 
                    List<ResourceData> resourceUnitDatas = new List<ResourceData>();
                    DataStorage.Instance.UserResourceData.GetAllData().ForEach(item =>
                    {
                        resourceUnitDatas.Add(item as ResourceData);
                    });
                    CreateSceneItemObj(sceneData, GetSkyboxData(resourceUnitDatas, sceneData));
                    EngineStatus.OnSceneChange?.Invoke();
                    Loading.Instance.Remove();
                }, (obj) => { });
                return;
            }
            else
            {
                Loading.Instance.ShowSimple();
                // Non-AR copies go through the same deep copy, but scratch card ids are left
                // unchanged here.
                SceneData sceneData = JsonConvert.DeserializeObject<SceneData>(data.ToJson().ToString());
                sceneData.info.id = Guid.NewGuid().ToString();
                sceneData.info.name = FindUniqueName(sceneData.info.name);
                //清除screenShotURL
                sceneData.environment.scene_skybox_snapshot_1024 = "";
                sceneData.environment.scene_skybox_snapshot_2048 = "";
                sceneData.environment.scene_skybox_snapshot_4096 = "";
                
                EngineStatus.currentProjectData.scenes.Add(sceneData);
                sceneData.xml_url = await ReplaceXMLURL(sceneData.xml_url);
                await ReplaceQuizCoverURL(sceneData);
                await ReplaceMaterial(sceneData);
                List<ResourceData> resourceUnitDatas = new List<ResourceData>();
                DataStorage.Instance.UserResourceData.GetAllData().ForEach(item =>
                {
                    resourceUnitDatas.Add(item as ResourceData);
                });
                CreateSceneItemObj(sceneData, GetSkyboxData(resourceUnitDatas, sceneData));
                EngineStatus.OnSceneChange?.Invoke();
                Loading.Instance.Remove();
            }
        }
        else
        {
            PopupView.ShowAlarmPopup("Payment/SubscriptionPromot", "Generic/TitleNormal", () => Application.OpenURL((DataStorage.Instance.SettingData.GetAllData()[0] as SettingData).SUBSCRIPTION_URL), "Generic/ButtonSubscription", "Generic/ButtonCancel");
        }
    }

    /// <summary>
    /// First clones each of the scene's materials on the server and records old-to-new ids; then
    /// rewrites the scene's id list and every object's material_idx entries to point at the clones.
    /// </summary>
    private async Task ReplaceMaterial(SceneData sceneData) 
    {
        Dictionary<string, string> matsDic = new();

        foreach (var material_id in sceneData.material_ids)
        {
            for (int j = 0; j < User.Instance.userData.materialDatas.Count; j++)
            {
                if (User.Instance.userData.materialDatas[j].id == material_id)
                {
                    // Temporary materials are restored and marked permanent before they are
                    // cloned.
                    if (User.Instance.userData.materialDatas[j].isTemp)
                    {
                        await MaterialSerializer.RestoreMaterial(User.Instance.userData.materialDatas[j]);
                        User.Instance.userData.materialDatas[j].isTemp = false;
                    }

                    Material temp = MaterialSerializer.GenerateMaterial(User.Instance.userData.materialDatas[j]);
                    MaterialData copyData = MaterialSerializer.RecordMaterial(temp);
                    // The clone keeps the source material's id in its reference field.
                    copyData.reference = User.Instance.userData.materialDatas[j].id;
                    var getData = await APISender.Instance.CreateMaterial(copyData);
                    // A copy the server did not create is not recorded or mapped.
                    if (!string.IsNullOrEmpty(getData["error"].ToString()))
                        continue;
                    // The server-assigned id becomes the clone's id, and the clone is added to the
                    // user's materials and the project material cache.
                    copyData.id = getData["data"]["id"].ToString();
                    User.Instance.userData.materialDatas.Add(copyData);
                    ColorUtility.TryParseHtmlString(ColorMap.GetColorCode(ColorMap.ThemeColor.Black5), out Color color);
                    RuntimePreviewGenerator.BackgroundColor = color;
                    MaterialManager.Instance.materialCatches.Add(new MaterialManager.MaterialCatch { source = MaterialManager.MaterialSource.Project, materialData = copyData });
                    matsDic.Add((material_id), copyData.id);
                }
            }
        }

        foreach (var matDic in matsDic)
        {
            // This replaces the old id as a substring of each entry, not only whole matches.
            sceneData.material_ids = sceneData.material_ids.Select(s => s.Replace(matDic.Key, matDic.Value)).ToList();

            foreach (var p in sceneData.objs)
            {
                foreach (var m in p.materialAttr.materials)
                {
                    // Only entries whose material_idx equals the old id exactly are changed;
                    // entries without that key are skipped.
                    if (m["material_idx"] != null && m["material_idx"].ToString() == matDic.Key)
                    {
                        m["material_idx"] = matDic.Value;
                    }
                }
            }

        }
    }

    /// <summary>
    /// Returns an empty string for an empty URL; otherwise downloads the file, rewrites its text
    /// under a new GUID name in the cache folder and uploads it to the user's XML folder, returning
    /// the uploaded URL.
    /// </summary>
    private async Task<string> ReplaceXMLURL(string xml_url)
    {
        if (!string.IsNullOrEmpty(xml_url))
        {
            string localPath = Downloader.GetCacheFilesLocation() + Downloader.UrlToCacheFileName(xml_url);
            await Downloader.Instance.DownloadFileAsync(xml_url, localPath, true);
            string fileContent = System.IO.File.ReadAllText(localPath);
            
            string fileName = Guid.NewGuid().ToString();
            string OutputFileDir = FileTools.GetCacheFilesLocation();
            FileTools.WriteTextFile(fileContent, EncryptionHelper.Encoding, System.IO.Path.Combine(OutputFileDir, fileName));
            string directory = "Users/" + User.Instance.ID + "/" + SettingData.S3UserFolderType.XML.ToString() + "/";
            return await CloudService.Instance.UploadFileAsync(OutputFileDir, directory, fileName);
        }
        return "";
    }

    private async Task ReplaceQuizCoverURL(SceneData sceneData)
    {
        foreach (var objs in sceneData.objs)
        {
            // Only module objects whose module name is "quiz" are touched; every question's
            // cover_url is replaced by a re-uploaded copy with a new .jpg name.
            if (objs.resourceData.main_type == MainType.module.ToString() && objs.typeAttr["module"]["name"].ToString() == "quiz")
            {
                foreach (var item in objs.typeAttr["module"]["question_list"])
                {
                    item["cover_url"] = await GetReplaceURL(Guid.NewGuid().ToString("N") + ".jpg", SettingData.S3UserFolderType.Resource, item["cover_url"].ToString());
                }
            }
        }
    }

    private void ReplaceScratchID(SceneData sceneData)
    {
        foreach (var objs in sceneData.objs)
        {
            // Scratch card modules get a new moduleID so the copy doesn't share the original's id.
            if (objs.resourceData.main_type == MainType.module.ToString() && objs.typeAttr["module"]["name"].ToString() == "scratch_card")
            {
                objs.typeAttr["module"]["moduleID"] = Guid.NewGuid().ToString();
            }
        }
    }

    /// <summary>
    /// Downloads the file at url, writes its bytes under fileName in the general upload directory,
    /// uploads it to Users/{user id}/{folder}/, deletes the local file and returns the new URL.
    /// </summary>
    private async Task<string> GetReplaceURL(string fileName, SettingData.S3UserFolderType s3UserFolderType, string url)
    {
        string localPath = Downloader.GetCacheFilesLocation() + Downloader.UrlToCacheFileName(url);
        await Downloader.Instance.DownloadFileAsync(url, localPath, false);
        byte[] data = await FileTools.ReadFile(localPath);
        string directory = "Users/" + User.Instance.ID + "/" + s3UserFolderType.ToString() + "/";
        string OutputFileDir = FileTools.GetGeneralUploadDirectory();
        FileTools.WriteFile(data, System.IO.Path.Combine(OutputFileDir, fileName));
        var url2 = await CloudService.Instance.UploadFileAsync(OutputFileDir, directory, fileName);
        FileTools.DeleteFile(System.IO.Path.Combine(OutputFileDir, fileName));
        return url2;
    }

    /// <summary>
    /// When the scene being deleted is the open one, the editor first moves to another scene: the
    /// first scene, or the second if the first is the open one. The only scene is never deleted.
    /// </summary>
    public void DeleteScene(SceneData data)
    {
        if (EngineStatus.currentSceneData == data)
        {
            if (EngineStatus.currentProjectData.scenes[0] != EngineStatus.currentSceneData)
            {
                // SwitchScene is not awaited, so the removal below runs without waiting for the
                // switch to finish.
                SwitchScene(EngineStatus.currentProjectData.scenes[0]);
            }
            else
            {
                if (EngineStatus.currentProjectData.scenes.Count > 1)
                    SwitchScene(EngineStatus.currentProjectData.scenes[1]);
                else
                {
                    LogFile.Instance.WriteLog("Can't Delete Only Scene");
                    return;
                }

            }
        }

        SceneItem sceneItem = null;

        // Nothing is removed unless the scene has an item in the strip; otherwise only a log line
        // is written.
        foreach (var item in sceneItemList)
        {
            if (item.data == data)
            {
                sceneItem = item;
                break;
            }
        }

        if (sceneItem != null)
        {

            // Every target bound to the scene is marked unused and dropped from the project's
            // target list, so the target limit in AddScene and CopyScene counts them as free
            // again.
            foreach (var item in DataStorage.Instance.TargetData.GetAllData())
            {
                foreach (var playScenes in data.target_ids)
                {
                    if ((item as TargetData).target_id == playScenes)
                    {
                        (item as TargetData).isUse = false;
                    }
                }
            }
            foreach (var targetId in data.target_ids)
            {
                EngineStatus.currentProjectData.target_ids.Remove(targetId);
            }
            mediator.RefreshResourceBox(ResourceBox.ResType.Target);

            EngineStatus.currentProjectData.scenes.Remove(data);
            sceneItemList.Remove(sceneItem);
            // The scene and its item leave both lists before the item object is destroyed, keeping
            // the two lists aligned.
            GameObject.Destroy(sceneItem.gameObject);
            EngineStatus.OnSceneChange?.Invoke();
        }
        else
        {
            LogFile.Instance.WriteLog("Scene Item not Exist");
        }
    }

    /// <summary>
    /// Destroys every item object and replaces the list with a new empty one.
    /// </summary>
    public void RemoveSceneItems()
    {
        foreach (SceneItem item in sceneItemList)
        {
            GameObject.Destroy(item.gameObject);
        }
        sceneItemList = new List<SceneItem>();
    }

    /// <summary>
    /// newIndex counts from 1; after it is converted, the item and its scene are removed and
    /// reinserted at the same position in both lists, e.g. newIndex 3 puts them at index 2. The
    /// converted index must be within 0 and the shortened list's count, or Insert throws.
    /// </summary>
    public void UpdateSceneOrder(SceneItem item, int newIndex)
    {
        newIndex -= 1;
        int oldIndex = sceneItemList.FindIndex(v => v == item);
        sceneItemList.Remove(item);
        EngineStatus.currentProjectData.scenes.Remove(item.data);
        sceneItemList.Insert(newIndex, item);
        EngineStatus.currentProjectData.scenes.Insert(newIndex, item.data);
        EngineStatus.OnSceneChange?.Invoke();
    }
    /// <summary>
    /// Eases the panel toward its target each frame with Lerp at 10 times deltaTime, and snaps it
    /// into place once within 10 units. The arrow icon is rotated 0 degrees when open and 180 when
    /// closed. While moving, the mediator is told the canvas layout changed.
    /// </summary>
    void Update()
    {
        if (!closeUpStatus && Vector3.Distance(rootRect.anchoredPosition, Vector3.zero) > 1)
        {
            if (!addSceneRoot.activeSelf)
            {
                // The add-scene controls are visible only while the panel is open or opening.
                addSceneRoot.SetActive(true);
            }
            rootRect.anchoredPosition = Vector3.Lerp(rootRect.anchoredPosition, Vector3.zero, Time.deltaTime * 10);
            if (Vector3.Distance(rootRect.anchoredPosition, Vector3.zero) < 10)
            {
                closeupIcon.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
                rootRect.anchoredPosition = Vector3.zero;
            }

            mediator.OnCanvasModeChange();
        }
        else if(closeUpStatus && Vector3.Distance(rootRect.anchoredPosition, new Vector3(0, -rootRect.sizeDelta.y,0)) > 1)
        {
            if (addSceneRoot.activeSelf)
            {
                addSceneRoot.SetActive(false);
            }
            rootRect.anchoredPosition = Vector3.Lerp(rootRect.anchoredPosition, new Vector3(0, -rootRect.sizeDelta.y, 0), Time.deltaTime * 10);
            if (Vector3.Distance(rootRect.anchoredPosition, new Vector3(0, -rootRect.sizeDelta.y, 0)) < 10)
            {
                closeupIcon.localRotation = Quaternion.Euler(new Vector3(0, 0, 180));
                rootRect.anchoredPosition = new Vector3(0, -rootRect.sizeDelta.y, 0);
            }
            mediator.OnCanvasModeChange();
        }
    }

    /// <summary>
    /// Strips a trailing " (n)" suffix and picks the lowest unused number. E.g. with "Scene (1)"
    /// and "Scene (2)" in the project, "Scene (2)" becomes base "Scene" and returns "Scene (3)".
    /// </summary>
    static string FindUniqueName(string sceneName)
    {
        if (isContentIndex(sceneName))
        {
            int idxA = sceneName.LastIndexOf('(');
            // idxA - 1 also drops the space before the parenthesis.
            return ApplyUnusedName(sceneName.Substring(0, idxA - 1));
        }
        else
        {
            return ApplyUnusedName(sceneName);
        }
    }

    /// <summary>
    /// True only when the last '(' is preceded by a space and the text between the last '(' and the
    /// last ')' parses as a non-negative integer, e.g. "Scene (2)" passes while "Scene(2)" and
    /// "Scene (x)" fail.
    /// </summary>
    static bool isContentIndex(string sceneName)
    {
        int idxA = sceneName.LastIndexOf('(');
        int idxB = sceneName.LastIndexOf(')');
        string space = "not correct pattern";
        // A '(' at position 0 has no preceding character to check, so such names are rejected.
        if (idxA > 0)
        {
            space = sceneName.Substring(idxA - 1, 1);
        }
        else
        {
            return false;
        }
        if (sceneName.Contains("(") && sceneName.Contains(")") && sceneName.Contains(" "))
        {
            if (idxA != -1 && idxB != -1 && space == " ")
            {
                if (int.TryParse(sceneName.Substring(idxA + 1, idxB - idxA - 1), out int index))
                {
                    if (index >= 0)
                        return true;
                    else
                        return false;
                }
                else
                    return false;
            }
            else
            {
                return false;
            }
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Counts up from 1 until "{name} ({n})" doesn't match any current scene name; a name with no
    /// scenes yet gets " (1)".
    /// </summary>
    static string ApplyUnusedName(string originName)
    {
        int idx = 1;
        List<string> sceneNameList = EngineStatus.currentProjectData.scenes.Select(item => item.info.name).ToList();
        while (sceneNameList.Contains(originName + $" ({idx.ToString()})"))
        {
            idx++;
        }
        return originName + $" ({idx.ToString()})";
    }

    public override void Dispose()
    {
        base.Dispose();
    }
}
