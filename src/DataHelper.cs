/*
 * Builds default records for objects, transforms, projects, scenes and users. It also loads a
 * user's settings, payment, resources, targets, sort order and project scenes from APISender into
 * the DataStorage agents. The instance is created lazily on first access to Instance, and the
 * static user id and the isIniting flag are shared state that the load methods set.
 * SetupAllUserResource stores the user id and must run before SetupSortData, which builds a
 * fallback sort list from the loaded resources and is the only place isIniting becomes false. In
 * the Setup methods an HttpRequestException becomes a typed exception; other failures are logged,
 * the affected data is reset, and a typed exception carrying the user id is thrown.
 */
using Garmetor.Data;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;
using Newtonsoft.Json;
using Engine;

public class DataHelper {
    /// <summary>
    /// Set only by the Instance getter, on its first read.
    /// </summary>
    private static DataHelper instance;
    public static DataHelper Instance {
        get {
            if (instance == null) {
                instance = new DataHelper(); 
            }
            return instance;
        }
    }

    /// <summary>
    /// Static, so shared by all instances. SetupAllUserResource sets it, RenewData clears it, and
    /// GetNewProjectData stamps it into new projects.
    /// </summary>
    private static string user_id = "";
    public static string USERID {
        get {
            return user_id;
        }
    }

    /// <summary>
    /// Starts true, and SetupAllUserResource and RenewData set it back to true. Only a
    /// SetupSortData run that reaches its end sets it false.
    /// </summary>
    public bool isIniting = true;

    #region Resource

    /// <summary>
    /// Records the prefab under a fixed resource id and types, with a fresh Guid as object id.
    /// Transform position, rotation, scale and simulated rotation are all zero.
    /// </summary>
    public ObjectData GetPrefabObjectData3D(string name, string url) {
        // The generalAttr block is a nested object initializer: it assigns members of the instance
        // ObjectData already holds rather than creating one, so that member must be non-null after
        // construction.
        return new ObjectData {
            resourceData = new ResourceData {
                res_id = "prefab",
                res_name = name,
                res_url = url,
                main_type = "prefab",
                sub_type = "prefab"
            },
            generalAttr = {
                obj_id = Guid.NewGuid().ToString(),
                obj_name = name,
                obj_type = "3d",
            },
            transformAttr = GetCustomTransformAttr3D(Vector3.zero,
                                                     Quaternion.Euler(Vector3.zero),
                                                     Vector3.zero,
                                                     Vector3.zero)
        };
    }

    /// <summary>
    /// Each call gets a new Guid object id. The object name is res_name, run through
    /// UnicodeToString when ContainsUnicodeFormat reports true.
    /// </summary>
    public ObjectData GetEmptyObjectData3D(ResourceData resource, Vector3 position, Quaternion rotation, Vector3 scale, Vector3 simulatedRotation) {
        return new ObjectData {
            resourceData = resource,
            generalAttr = {
                obj_id = Guid.NewGuid().ToString(),
                obj_name = resource.res_name.ContainsUnicodeFormat() ? resource.res_name.UnicodeToString() : resource.res_name,
                obj_type = "3d",
            },
            transformAttr = GetCustomTransformAttr3D(position,
                                                     rotation,
                                                     scale,
                                                     simulatedRotation)
        };
    }

    /// <summary>
    /// Same as GetEmptyObjectData3D but typed "2d", with per-orientation rect transforms built from
    /// sizeDelta instead of a single 3D transform.
    /// </summary>
    public ObjectData GetEmptyObjectData2D(ResourceData resource, Vector3 position, Quaternion rotation, Vector3 scale, Vector2 sizeDelta, Vector3 simulatedRotation) {
        return new ObjectData {
            resourceData = resource,
            generalAttr = {
                obj_id = Guid.NewGuid().ToString(),
                obj_name = resource.res_name.ContainsUnicodeFormat() ? resource.res_name.UnicodeToString() : resource.res_name,
                obj_type = "2d",
            },
            transformAttr = GetCustomTransformAttr2D(position,
                                                     rotation,
                                                     scale,
                                                     sizeDelta,
                                                     simulatedRotation)
        };
    }

    /// <summary>
    /// Adds one rect transform per project orientation, in the order of the orientation list, so
    /// rect_transform index i belongs to orientation i. Each entry is the given layout, authored at
    /// the current orientation and rescaled to that orientation's resolution.
    /// </summary>
    public ObjectData.TransformAttr GetCustomTransformAttr2D(Vector3 anchorPosition, Quaternion rotation, Vector3 scale, Vector2 sizeDelta, Vector3 simulatedRotation) {
        ObjectData.TransformAttr transformAttr = new ObjectData.TransformAttr();
        foreach (ProjectData.Orientation modifyer in EngineStatus.currentProjectData.orientation) {
            transformAttr.rect_transform.Add(CalculatPosForRes(modifyer, anchorPosition, rotation, scale, sizeDelta, simulatedRotation));
        }
        return transformAttr;
    }

    /// <summary>
    /// Entries are position, rotation quaternion xyzw, and scale, in that order. Numbers are
    /// written with the invariant culture, so a decimal separator never mixes with the comma
    /// delimiters.
    /// </summary>
    public ObjectData.TransformAttr GetCustomTransformAttr3D(Vector3 position, Quaternion rotation, Vector3 scale, Vector3 simulatedRotation) {
        ObjectData.TransformAttr transformAttr = new ObjectData.TransformAttr();
        transformAttr.transform.Add(position.AsString());
        transformAttr.transform.Add(rotation.AsString());
        transformAttr.transform.Add(scale.AsString());
        // Simulated rotation is kept in its own field, outside the three-entry list.
        transformAttr.simulated_rotation = simulatedRotation.AsString();
        return transformAttr;
    }

    /// <summary>
    /// Overwrites in place only the entry for EngineStatus.CurrentOrientation and returns the same
    /// object, so entries for other orientations keep their stored values. The list must already
    /// have an entry at that orientation's index, as the other overload builds it from the same
    /// orientation list.
    /// </summary>
    public ObjectData.TransformAttr GetCustomTransformAttr2D(ObjectData.TransformAttr transformAttr, Vector3 anchorPosition, Quaternion rotation, Vector3 scale, Vector2 sizeDelta, Vector3 simulatedRotation) {
        foreach (ProjectData.Orientation modifyer in EngineStatus.currentProjectData.orientation) {
            if (EngineStatus.CurrentOrientation == modifyer) {
                transformAttr.rect_transform[EngineStatus.currentProjectData.orientation.IndexOf(modifyer)] = CalculatPosForRes(modifyer, anchorPosition, rotation, scale, sizeDelta, simulatedRotation);
            }
        }
        return transformAttr;
    }

    /// <summary>
    /// Position goes through GetNewPos, from the current orientation's resolution to modifyer's;
    /// rotation, scale, size delta and simulated rotation are copied unchanged. When modifyer is
    /// the current orientation, both ratios are 1 and the position passes through with z set to 1.
    /// </summary>
    ObjectData.RectTransformAttr CalculatPosForRes(ProjectData.Orientation modifyer, Vector3 anchorPosition, Quaternion rotation, Vector3 scale, Vector2 sizeDelta, Vector3 simulatedRotation) {
        ObjectData.RectTransformAttr newTransform = new ObjectData.RectTransformAttr();
        newTransform.position = GetNewPos(new Vector2(EngineStatus.CurrentOrientation.width, EngineStatus.CurrentOrientation.height),
                                          new Vector2(modifyer.width, modifyer.height),
                                          anchorPosition,
                                          sizeDelta,
                                          scale).AsString();
        newTransform.rotation = rotation.AsString();
        newTransform.scale = scale.AsString();
        newTransform.size_delta = sizeDelta.AsString();
        newTransform.simulated_rotation = simulatedRotation.AsString();
        return newTransform;
    }

    /// <summary>
    /// Scales the anchor per axis by the resolution ratio, then moves it away from the centre by
    /// half the size growth that ratio causes, times scale. A negative growth moves it inward, and
    /// an axis at exactly 0 stays put. Example: 720x1280 to 1280x720, anchor (100, -200), size (50,
    /// 40), scale 1 gives x = 177.78 + 38.89/2 = 197.22 and y = -112.5 + 17.5/2 = -103.75. z is
    /// always 1.
    /// </summary>
    Vector3 GetNewPos(Vector2 orgRes, Vector2 newRes, Vector3 anchorPosition, Vector2 sizeDelta, Vector3 scale) {
        // The implicit Vector3 to Vector2 conversion drops z, so the input z is never used.
        Vector2 anchorPosition2d = anchorPosition;
        var sizeDelta2 = sizeDelta;

        anchorPosition2d.x = anchorPosition2d.x * (newRes.x / orgRes.x);
        anchorPosition2d.y = anchorPosition2d.y * (newRes.y / orgRes.y);

        // This is the growth in size, not the new size: a factor of 1.78 gives 0.78 times the
        // width, and a factor of 0.5625 gives -0.4375 times the height.
        sizeDelta2.x = sizeDelta2.x * (newRes.x / orgRes.x - 1);
        sizeDelta2.y = sizeDelta2.y * (newRes.y / orgRes.y - 1);

        if (anchorPosition2d.x != 0) {
            anchorPosition2d.x += (anchorPosition2d.x > 0) ? (sizeDelta2.x / 2) * scale.x : (-sizeDelta2.x / 2) * scale.x;
        }
        if (anchorPosition2d.y != 0) {
            anchorPosition2d.y += (anchorPosition2d.y > 0) ? (sizeDelta2.y / 2) * scale.y : (-sizeDelta2.y / 2) * scale.y;
        }
        return new Vector3(anchorPosition2d.x, anchorPosition2d.y, 1);
    }
    #endregion

    #region Project
    /// <summary>
    /// The name is today's date plus a two-digit count from GetAllProjectDate, so with two projects
    /// already created today the suffix is 03. The orientation and the first scene both follow
    /// type.
    /// </summary>
    public ProjectData GetNewProjectData(string type) {
        ProjectData projectData = new ProjectData() {
            proj_name = DateTime.Now.ToString("yyyy-MM-dd") + "-" + GetAllProjectDate(),
            proj_type = type,
            user_id = user_id,
            create_date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
            editor_license_key = User.Instance.GetLicenseKey(),
            editor_ver = "3.5.4.0"
        };
        // Exactly one orientation, so rect transforms built later for this project hold one entry
        // each.
        projectData.orientation.Add(GetDefaultOrientation(type));
        projectData.scenes.Add(GetNewSceneData(type));
        return projectData;
    }

    /// <summary>
    /// Starts at 1 and adds one per stored project whose create_date falls on today's local date,
    /// so the first project of the day gets 01. Only the text before a 'T' is used; it is split on
    /// '-' into year, month and day, and each part is compared as text with today's zero-padded
    /// value. A count of 100 or more prints all its digits.
    /// </summary>
    string GetAllProjectDate() {
        int p = 1;
        foreach (var data in DataStorage.Instance.ProjectData.GetAllData()) {
            var date = (data as ProjectData).create_date.Split('T')[0];
            var year = date.Split('-')[0];
            var month = date.Split('-')[1];
            var day = date.Split('-')[2];

            if (year == DateTime.Now.ToString("yyyy")) {
                if (month == DateTime.Now.ToString("MM")) {
                    if (day == DateTime.Now.ToString("dd")) {
                        p += 1;
                    }
                }
            }
        }
        return p.ToString("D02");
    }

    public ProjectData.Orientation GetDefaultOrientation(string type) {
        // Every type other than exactly "vr" (case-sensitive) gets the 720x1280 portrait layout;
        // "vr" gets the 1280x720 landscape layout.
        if (type != "vr") {
            return new ProjectData.Orientation {
                type = 9,
                title = "9:16",
                width = 720,
                height = 1280,
                platform = 0
            };
        } else {
            return new ProjectData.Orientation {
                type = 8,
                title = "16:9",
                width = 1280,
                height = 720,
                platform = 0
            };
        }
    }

    /// <summary>
    /// The scene type is "ar_slam" for "mix" and the given type otherwise, and ground shadow is off
    /// only for "vr". info and environment are nested initializers, filled on instances SceneData
    /// already holds.
    /// </summary>
    public SceneData GetNewSceneData(string type) {
        return new SceneData {
            info = {
                id = Guid.NewGuid().ToString(),
                name = "Untitled",
                size = 0,
                type = type == "mix" ? "ar_slam" : type,
            },
            environment = {
                shader = "Skybox/Panoramic",
                scene_skybox_res_id = "",
                scene_skybox_snapshot_4096 = "",
                scene_skybox_snapshot_2048 = "",
                scene_skybox_snapshot_1024 = "",
                ground_shadow = type == "vr" ? false : true
            }
        }; ;
    }
    #endregion

    /// <summary>
    /// Builds user data locally from the id alone, with no API call: the id doubles as shared_id
    /// and the editor config is fixed. The result goes to User.Instance.SetUp, and the method
    /// returns nothing.
    /// </summary>
    public void GetUserData(string _user_id) {
        UserData userData = new UserData {
            user_id = _user_id,
            shared_id = _user_id,
            editor_config = new JObject()
        };
        userData.editor_config.Add("web_domain", new JArray { "localhost" });
        userData.editor_config.Add("show_tips", false);
        userData.editor_config.Add("show_youtube", false) ;
        User.Instance.SetUp(userData);
    }

    public async Task SetupPaymentData(string _user_id) {
        //API Get Payment
        try {
            JObject paymentInfoObj = await APISender.Instance.GetUserPayment(_user_id);
            // An empty error field means success, and the data object is deserialized into the
            // stored payment. A non-empty error shows an alert and leaves the stored payment as it
            // was. A missing error field or bad data reaches the general catch, which stores an
            // empty PaymentData before throwing.
            if (string.IsNullOrEmpty(paymentInfoObj["error"].ToString())) {
                User.Instance.UpdatePayment((PaymentData)JsonConvert.DeserializeObject(paymentInfoObj["data"].ToString(), typeof(PaymentData)));
            } else {
                PopupView.ShowSimpleAlarmPopup("方案錯誤");
            }
        } catch (HttpRequestException e) {
            // Network failures leave the stored payment untouched.
            throw new PaymentDataException("HttpRequestError");
        } catch (Exception e) {
            User.Instance.UpdatePayment(new PaymentData());
            LogFile.Instance.WriteLog(e.Message);
            throw new PaymentDataException("PaymentDataParseError" + _user_id);
        }
    }

    public async Task SetupSettingData(string _user_id) {
        try {
            // The request runs before anything is cleared, so an HTTP failure keeps the previous
            // settings.
            JObject settingDataJson = await APISender.Instance.GetSettingData(_user_id, User.Instance.GetLicenseKey());
            // Clears and then adds one record, and each step raises OnUpdate, so listeners see an
            // empty state first. If data is not an object, the cast yields null, AddData throws,
            // and the catch clears the settings again.
            DataStorage.Instance.SettingData.RenewData();
            DataStorage.Instance.SettingData.AddData(settingDataJson["data"] as JObject);
        } catch (HttpRequestException e) {
            throw new SettingDataException("HttpRequestError");
        } catch (Exception e) {
            DataStorage.Instance.SettingData.RenewData();
            LogFile.Instance.WriteLog(e.Message);
            throw new SettingDataException("SettingDataParseError" + _user_id);
        }
    }

    public async Task SetupAllUserResource(string _user_id) {
        try {
            // State is reset before the first request, so while the awaits run the resource and
            // target agents are empty and isIniting is true. user_id stays set even if a request
            // then fails.
            ResourceSortManager.Instance.Dispose();
            isIniting = true;
            // RenewData
            DataStorage.Instance.UserResourceData.RenewData();
            DataStorage.Instance.TargetData.RenewData();
            user_id = _user_id;

            // Get System Resource
            JObject defaultResource = await APISender.Instance.GetDefaultResource();
            // Get User Online Resource
            JObject userOnlineResource = await APISender.Instance.GetUserOnlineResource(user_id);
            // Get User Resource
            JObject userResource = await APISender.Instance.GetUserResource(user_id);
            // Get User Target
            JObject userTarget = await APISender.Instance.GetUserTarget(user_id);
            // Update Resource Data

            foreach (JObject jsonData in defaultResource["data"]["list"]) {
                (DataStorage.Instance.UserResourceData.AddData(jsonData) as ResourceData).resource_type = ResourceType.InBuilt.ToString();
            }
            // Built-in resources were added first; online ones follow, then user uploads, and each
            // record's resource_type marks its source. Each AddData raises OnUpdate, so listeners
            // are notified once per record.
            foreach (JObject jsonData in userOnlineResource["data"]["online_res_list"]) {
                (DataStorage.Instance.UserResourceData.AddData(jsonData) as ResourceData).resource_type = ResourceType.OnlineResource.ToString();
            }
            foreach (JObject jsonData in userResource["data"]["list"]) {
                (DataStorage.Instance.UserResourceData.AddData(jsonData) as ResourceData).resource_type = ResourceType.UserUpload.ToString();
            }

            // Targets load only when the target response has an empty error; a non-empty error
            // leaves targets empty without failing the method.
            if (string.IsNullOrEmpty(userTarget["error"].ToString())) {
                foreach (JObject jsonData in userTarget["data"]["list"]) {
                    DataStorage.Instance.TargetData.AddData(jsonData);
                }
            }
        } catch (HttpRequestException e) {
            // On any failure both agents are cleared, discarding records already added from
            // earlier responses.
            DataStorage.Instance.UserResourceData.RenewData();
            DataStorage.Instance.TargetData.RenewData();
            throw new UserResourceException("HttpRequestError");
        } catch (Exception e) {
            DataStorage.Instance.UserResourceData.RenewData();
            DataStorage.Instance.TargetData.RenewData();
            LogFile.Instance.WriteLog(e.Message);
            throw new UserResourceException("UserResourceDatasPharseError" + _user_id);
        }
    }

    /// <summary>
    /// Needs UserResourceData loaded first, because the fallback sort list is built from it.
    /// </summary>
    public async Task SetupSortData(string _user_id) {
        try {
            JObject userSort = await APISender.Instance.GetUserSort(_user_id);
            if (string.IsNullOrEmpty(userSort["error"].ToString())) {
                // On success the stored sort is replaced with no update for the clear and one
                // update after the batch add.
                DataStorage.Instance.SortData.RenewData(false);
                DataStorage.Instance.SortData.AddDatas(userSort["data"]["sort"] as JArray);
            } else {
                // Only this exact error text triggers a fallback list; any other error leaves the
                // sort data as it was, and setup still continues below.
                if (userSort["error"].ToString() == "user not resource sort") {
                    //BuildNewResource
                    JArray newSortData = new JArray();
                    DataStorage.Instance.UserResourceData.GetAllData().ForEach(item => {
                        var data = item as ResourceData;
                        // Each resource with show set becomes a top-level, expanded, visible,
                        // non-folder entry with the resource's id and name; hidden resources get
                        // no entry.
                        if (data.show) {
                            SortData sortData = new SortData() {
                                id = data.res_id,
                                name = data.res_name,
                                isExpanded = true,
                                isFolder = false,
                                isShow = true,
                                isSelect = false,
                                layer = 0,
                                parent = ""
                            };
                            newSortData.Add(sortData.ToJson());
                        }
                    });
                    // The same new list goes to both ResourceSortManager and SortData.
                    ResourceSortManager.Instance.UpdateSortTable(newSortData);
                    DataStorage.Instance.SortData.RenewData(false);
                    DataStorage.Instance.SortData.AddDatas(newSortData);
                }
            }
            // Reached only when nothing above threw; an earlier failure leaves isIniting true and
            // skips manager setup.
            isIniting = false;
            ResourceSortManager.Instance.Setup();
            ResourceSortManager.Instance.AddDefaultResourceFolder();
        } catch (HttpRequestException e) {
            // Sort data is cleared on both failure paths, without raising OnUpdate.
            DataStorage.Instance.SortData.RenewData(false);
            throw new SortDataException("HttpRequestError");
        } catch (Exception e) {
            DataStorage.Instance.SortData.RenewData(false);
            LogFile.Instance.WriteLog(e.Message);
            throw new SortDataException("SettingDataParseError " + _user_id);
        }
    }

    public async Task GetOnlineResource() {
        //API get Online Resource
        try {
            // Cleared before the request, so the agent is empty while the request runs and after
            // any failure.
            DataStorage.Instance.OnlineResource.RenewData();
            JObject onlineResource = await APISender.Instance.GetOnlineResource("");
            // A response without this list throws on access or on Count; the general catch logs
            // that and rethrows the same exception.
            JArray onlineResourceArray = (JArray)onlineResource["data"]["online_res_list"];
            for (int i = 0; i < onlineResourceArray.Count; i++) {
                DataStorage.Instance.OnlineResource.AddData(onlineResourceArray[i] as JObject);
            }
        } catch (HttpRequestException e) {
            // Network failures surface as UserResourceException rather than the original
            // exception.
            DataStorage.Instance.OnlineResource.RenewData();
            throw new UserResourceException("HttpRequestError");
        } catch (Exception e) {
            DataStorage.Instance.OnlineResource.RenewData();
            LogFile.Instance.WriteLog(e.Message);
            throw e;
        }
    }

    /// <summary>
    /// Unlike GetProjectScene, looks the project up in TemplateProjectData and appends the returned
    /// scenes to its existing list instead of replacing it.
    /// </summary>
    public async Task GetTemplateProjectScene(string user_id, string proj_id) {
        // API get Project Scene
        try {
            var proj = DataStorage.Instance.TemplateProjectData.GetDataById(proj_id);
            ProjectData projectData;
            if ((projectData = proj as ProjectData) == null) {
                // This is thrown inside the try, so the general catch turns it into a
                // ProjectException with "ProjectScenePharseError", and callers never see this
                // message.
                throw new ProjectException("ProjectSceneNotFound");
            }
            JObject projectsScene = await APISender.Instance.GetProjectsScene(user_id, new List<string> { proj_id });
            if (!string.IsNullOrEmpty(projectsScene["error"].ToString())) {
                throw new Exception("Project Data Not Exist");
            }
            // Only the first project in the response is read. DownCompat.SceneJSON receives the
            // stored project and that JSON, and its result must hold a "scenes" array.
            JObject fullSceneData = DownCompat.SceneJSON(projectData, projectsScene["data"]["projects"][0] as JObject);

            foreach (JToken scene in fullSceneData["scenes"]) {
                projectData.scenes.Add(scene.ToObject<SceneData>());
            }
        } catch (HttpRequestException e) {
            throw new UserResourceException("HttpRequestError");
        } catch (Exception e) {
            LogFile.Instance.WriteLog(e.Message);
            throw new ProjectException("ProjectScenePharseError");
        }
    }

    public async Task GetProjectScene(string user_id, string proj_id) {
        // API get Project Scene
        try {
            var proj = DataStorage.Instance.ProjectData.GetDataById(proj_id);
            ProjectData projectData;
            if ((projectData = proj as ProjectData) == null) {
                throw new ProjectException("ProjectSceneNotFound");
            }
            JObject projectsScene = await APISender.Instance.GetProjectsScene(user_id, new List<string> { proj_id });
            if (!string.IsNullOrEmpty(projectsScene["error"].ToString())) {
                throw new Exception("Project Data Not Exist");
            }
            JObject fullSceneData = DownCompat.SceneJSON(projectData, projectsScene["data"]["projects"][0] as JObject);
            // The old scenes are replaced only after the error check passed, so failures before
            // this point keep them.
            projectData.scenes = new List<SceneData>();
            foreach (JToken scene in fullSceneData["scenes"]) {
                projectData.scenes.Add(scene.ToObject<SceneData>());
            }
        } catch (HttpRequestException e) {
            throw new UserResourceException("HttpRequestError");
        } catch (Exception e) {
            LogFile.Instance.WriteLog(e.Message);
            throw new ProjectException("ProjectScenePharseError");
        }
    }

    /// <summary>
    /// Every id is resolved before the request, so one unknown id fails the call with nothing sent.
    /// Response projects are paired with ids by position, so the server must return them in request
    /// order.
    /// </summary>
    public async Task GetProjectsScene(string user_id, List<string> proj_ids) {
        // API get Project Scene
        try {
            List<ProjectData> projectDatas = new List<ProjectData>();
            foreach (string proj_id in proj_ids) {
                var proj = DataStorage.Instance.ProjectData.GetDataById(proj_id);
                ProjectData projectData; 
                if ((projectData = proj as ProjectData) == null) {
                    throw new ProjectException("ProjectSceneNotFound");
                }
                projectDatas.Add(projectData);
            }

            JObject projectsScene = await APISender.Instance.GetProjectsScene(user_id, proj_ids);

            // If an exception leaves this loop, projects at earlier indexes have already had their
            // scenes replaced.
            for (int i = 0; i < projectDatas.Count; ++i) {
                if (!string.IsNullOrEmpty(projectsScene["error"].ToString())) {
                    throw new Exception("Project Data Not Exist");
                }
                JObject fullSceneData = DownCompat.SceneJSON(projectDatas[i], projectsScene["data"]["projects"][i] as JObject);
                projectDatas[i].scenes = new List<SceneData>();
                foreach (JToken scene in fullSceneData["scenes"]) {
                    projectDatas[i].scenes.Add(scene.ToObject<SceneData>());
                }
            }
        } catch (HttpRequestException e) {
            throw new UserResourceException("HttpRequestError");
        } catch (Exception e) {
            LogFile.Instance.WriteLog(e.Message);
            throw new ProjectException("ProjectScenePharseError");
        }
    }

    /// <summary>
    /// Resets what the Setup methods loaded: settings, resources, targets and sort order, plus
    /// user_id and isIniting. Sort data is cleared without OnUpdate, and payment, online resources
    /// and project data are left as they are.
    /// </summary>
    public void RenewData() {
        ResourceSortManager.Instance.Dispose();
        isIniting = true;
        user_id = "";
        DataStorage.Instance.SettingData.RenewData();
        DataStorage.Instance.UserResourceData.RenewData();
        DataStorage.Instance.TargetData.RenewData();
        DataStorage.Instance.SortData.RenewData(false);
    }
}

/// <summary>
/// Thrown by SetupSettingData.
/// </summary>
public class SettingDataException : Exception {
    public SettingDataException() { }
    public SettingDataException(string message) : base(message) { }
    public SettingDataException(string message, Exception inner) : base(message, inner) { }
}
/// <summary>
/// Thrown by SetupAllUserResource, and on network errors by GetOnlineResource and the project scene
/// loaders.
/// </summary>
public class UserResourceException : Exception {
    public UserResourceException() { }
    public UserResourceException(string message) : base(message) { }
    public UserResourceException(string message, Exception inner) : base(message, inner) { }
}
/// <summary>
/// Thrown by SetupSortData.
/// </summary>
public class SortDataException : Exception {
    public SortDataException() { }
    public SortDataException(string message) : base(message) { }
    public SortDataException(string message, Exception inner) : base(message, inner) { }
}
/// <summary>
/// Thrown by SetupPaymentData.
/// </summary>
public class PaymentDataException : Exception {
    public PaymentDataException() { }
    public PaymentDataException(string message) : base(message) { }
    public PaymentDataException(string message, Exception inner) : base(message, inner) { }
}

/// <summary>
/// Thrown by the project scene loaders for any failure other than a network error.
/// </summary>
public class ProjectException : Exception {
    public ProjectException() { }
    public ProjectException(string message) : base(message) { }
    public ProjectException(string message, Exception inner) : base(message, inner) { }
}

public class GenerateSceneException : Exception {
    public GenerateSceneException() { }
    public GenerateSceneException(string message) : base(message) { }
    public GenerateSceneException(string message, Exception inner) : base(message, inner) { }
}
