/*
 * Wraps the editor's server calls in one Unity component: each public request method builds a
 * command name and a JObject of parameters, passes them to the current IWebService's SendCommand
 * and returns its JObject reply. A single instance is kept, made on first use of Instance or by
 * Awake, and SetUp then adds the real WebService as a component on the same GameObject.
 * SetServiceType can swap it for FakeWebService, whose reply SetReturnValue sets. Most requests go
 * through ThreadRunner.Retry, and several read the user from User.Instance and the language from
 * the localization tables when called.
 */
using I2.Loc;
using Garmetor.Data;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// Derives from MonoBehaviour so that Awake runs when it is added to a GameObject, and the service
/// back ends can be attached to that same GameObject with AddComponent.
/// </summary>
public class APISender : MonoBehaviour
{
    /// <summary>
    /// The back end that every server request goes through; it is null until the first
    /// SetServiceType finishes, and is replaced, after Dispose, whenever the type changes.
    /// </summary>
    private IWebService webService;
    /// <summary>
    /// WebServer is the first member, so it is also the default value of serverType until set
    /// otherwise, for example in the Inspector.
    /// </summary>
    public enum WebType { WebServer, Fake };
    /// <summary>
    /// Records which back end is active; SetServiceType compares against it to skip rebuilding when
    /// the requested type is already in place.
    /// </summary>
    public WebType serverType;

    /// <summary>
    /// The one live component; Awake sets it before SetUp runs, so code inside SetUp that reads
    /// Instance gets this same object instead of creating another.
    /// </summary>
    private static APISender instance;
    public const string VERSION = "3.5.4.0";

    public static APISender Instance
    {
        get
        {
            if (instance == null)
            {
                // The component is added to a new GameObject, so its Awake runs at once, sets
                // instance and sets up the web service on a live gameObject; the SetUp call after
                // it finds the service already in place.
                instance = new GameObject("APISender").AddComponent<APISender>();
                instance.SetUp();
            }
            return instance;
        }
    }

    void Awake()
    {
        // A second APISender removes only itself as a component, leaving its GameObject in place,
        // and returns before SetUp so it never makes its own web service.
        if (instance != null)
        {
            Destroy(this);
            return;
        }
        // Must come before SetUp because SetServiceType reads Instance; with instance still null
        // that getter would build another GameObject and component.
        instance = this;
        SetUp();
    }

    void SetUp()
    {
        // Always asks for the real server; on the first call webService is null, so the early
        // return in SetServiceType is skipped and a WebService component is added.
        SetServiceType(WebType.WebServer);
    }

    public void SetServiceType(WebType type)
    {
        // Both checks are needed: serverType defaults to WebServer, so on the first SetUp the
        // types already match yet no service exists, and the null test forces it to be built.
        if (type == Instance.serverType && webService != null)
        {
            return;
        }

        // The previous back end is disposed before its replacement is added, so a switch from
        // WebServer to Fake leaves the WebService disposed and FakeWebService in the field.
        if (webService != null)
        {
            webService.Dispose();
            webService = null;
        }

        if (type == WebType.WebServer)
        {
            // The component goes on this GameObject and SetUp is called on it right away, so
            // requests sent after SetServiceType returns go through the new back end.
            serverType = type;
            Instance.webService = gameObject.AddComponent<WebService>();
            Instance.webService.SetUp();
        }
        else if (type == WebType.Fake)
        {
            serverType = type;
            // Same steps as the WebServer branch, with the FakeWebService back end.
            Instance.webService = gameObject.AddComponent<FakeWebService>();
            Instance.webService.SetUp();
        }
    }

    /* 僅 Fake Service 可用 */
    public void SetReturnValue(JObject returnValue)
    {
        // An exact type comparison: only a FakeWebService itself passes, not a type derived from
        // it; with the real server active the value is dropped and a message is written to the log
        // instead.
        if (webService.GetType() == typeof(FakeWebService))
        {
            (webService as FakeWebService).SetReturnValue(returnValue);
        }
        else
        {
            LogFile.Instance.WriteLog("非使用測試伺服器，無法指定回傳參數", true);
        }
    }

    /// <summary>
    /// Like the other request methods, it passes Retry a lambda rather than a started task, so each
    /// attempt can call SendCommand again with the same parameters; the count 2 and the one-second
    /// span are interpreted by ThreadRunner.Retry.
    /// </summary>
    public async Task<JObject> CheckUpdate()
    {
        string cmd = "check_update";
        string platform = "";
        // The empty value from the line before is overwritten at once, so the os field is always
        // "osx" whatever the host system.
        platform = "osx";
        JObject parameters = new JObject
            {
                { "type", "editor" },
                { "os", platform },
                { "tag", "" }
            };

        return await ThreadRunner.Retry(
            () => webService.SendCommand(cmd, parameters), 2, System.TimeSpan.FromSeconds(1));
    }

    /// <summary>
    /// offset and limit are sent as given, with no range check here; the language comes from
    /// GetLocale at the moment the call is made.
    /// </summary>
    public async Task<JObject> GetAdvertise(int offset, int limit)
    {
        string cmd = "Editor/GetAdvertise";

        JObject parameters = new JObject
            {
                { "language", GetLocale() },
                {"offset", offset },
                {"limit", limit }
            };
        return await ThreadRunner.Retry(
            () => webService.SendCommand(cmd, parameters), 2, System.TimeSpan.FromSeconds(1));
    }

    public async Task<JObject> GetAllLearningResource()
    {
        string cmd = "Editor/GetAllLearningResource";

        JObject parameters = new JObject
            {
                { "language", GetLocale() }
            };
        return await ThreadRunner.Retry(
            () => webService.SendCommand(cmd, parameters), 2, System.TimeSpan.FromSeconds(1));
    }

    public async Task<JObject> GetProjects(string userId)
    {
        string cmd = "Editor/GetProjects";
        JObject parameters = new JObject
            {
                { "user_id", userId }
            };
        return await ThreadRunner.Retry(() =>
            webService.SendCommand(cmd, parameters), 2, System.TimeSpan.FromSeconds(1)
        );
    }

    /// <summary>
    /// Sends the same command with the same single user_id field as GetProjects, so the two methods
    /// produce identical requests.
    /// </summary>
    public async Task<JObject> GetTemplateProjects(string userId)
    {
        string cmd = "Editor/GetProjects";
        JObject parameters = new JObject
            {
                { "user_id", userId }
            };
        return await ThreadRunner.Retry(() =>
            webService.SendCommand(cmd, parameters), 2, System.TimeSpan.FromSeconds(1)
        );
    }


    /// <summary>
    /// The version string is passed through unchanged next to the fixed app_type "editor".
    /// </summary>
    public async Task<JObject> GetWhatsNew(string version)
    {
        string cmd = "get_whats_new";
        JObject parameters = new JObject
            {
                { "app_type", "editor" },
                { "language", GetLocale() },
                { "version", version },
            };
        return await ThreadRunner.Retry(
            () => webService.SendCommand(cmd, parameters), 2, System.TimeSpan.FromSeconds(1));
    }

    /// <summary>
    /// Reads the language with the same translation key that GetLocale uses, and sends main_type
    /// and sub_type as empty strings.
    /// </summary>
    public async Task<JObject> GetOnlineResource(string category)
    {
        string cmd = "get_online_res";
        JObject parameters = new JObject
            {
                { "language", I2.Loc.LocalizationManager.GetTranslation("Generic/Language/SystemLanguage") },
                { "main_type", ""},
                { "sub_type", ""},
                { "category", category },
            };
        return await ThreadRunner.Retry(
            () => webService.SendCommand(cmd, parameters), 2, System.TimeSpan.FromSeconds(1));
    }

    /// <summary>
    /// JArray.FromObject turns the list of project ids into a JSON array, one string item per id,
    /// in list order.
    /// </summary>
    public async Task<JObject> GetProjectsScene(string userId, List<string> proj_ids)
    {
        string cmd = "Editor/GetProjectScenes";
        JObject parameters = new JObject
            {
                { "user_id", userId },
                { "project_ids", JArray.FromObject(proj_ids) }
            };
        return await ThreadRunner.Retry(() =>
            webService.SendCommand(cmd, parameters), 2, System.TimeSpan.FromSeconds(1));
    }

    public async Task<JObject> DelProjects(string userId, List<string> proj_ids)
    {
        string cmd = "Editor/DeleteProjects";
        JObject parameters = new JObject
            {
                {"user_id", userId },
                {"project_ids", JArray.FromObject(proj_ids) }
            };
        return await ThreadRunner.Retry(() =>
            webService.SendCommand(cmd, parameters), 2, System.TimeSpan.FromSeconds(1));
    }

    /// <summary>
    /// The projects array is placed in the request as given; no conversion or check happens here.
    /// </summary>
    public async Task<JObject> UpdateProjects(string userId, JArray projsJSON)
    {
        string cmd = "Editor/UpdateProjects";
        JObject parameters = new JObject
            {
                {"user_id", userId },
                {"projects", projsJSON }
            };
        return await ThreadRunner.Retry(
            () => webService.SendCommand(cmd, parameters), 2, System.TimeSpan.FromSeconds(1));
    }

    /// <summary>
    /// Adds device details from Unity's SystemInfo and the stored device id beside the caller's
    /// project fields; duration_time is sent as an integer.
    /// </summary>
    public async Task<JObject> AddProjectLog(string userId, string proj_id, string proj_type, int duration_time)
    {
        string cmd = "add_project_log";
        JObject parameters = new JObject
            {
                { "brand", SystemInfo.deviceModel },
                { "os", SystemInfo.operatingSystem },
                { "device_id", SettingData.DEVICE_ID},
                { "client", "editor" },
                { "user_id", userId },
                { "proj_id", proj_id },
                { "proj_type", proj_type },
                { "duration_time", duration_time}
            };
        return await ThreadRunner.Retry(
            () => webService.SendCommand(cmd, parameters), 2, System.TimeSpan.FromSeconds(1));
    }

    /// <summary>
    /// proj_data is nested whole under its key, beside the user and project names.
    /// </summary>
    public async Task<JObject> CreateDataAnalytics(string user_id, string user_name, string proj_id, string proj_name, string proj_type, JObject proj_data)
    {
        string cmd = "Editor/CreateDataAnalytics";
        JObject parameters = new JObject
            {
                {"user_id", user_id },
                {"user_name",user_name},
                {"proj_id", proj_id },
                { "proj_name", proj_name},
                { "proj_type", proj_type},
                { "proj_data", proj_data}
            };

        return await ThreadRunner.Retry(
            () => webService.SendCommand(cmd, parameters), 2, System.TimeSpan.FromSeconds(1));
    }

    /// <summary>
    /// Every field is read from User.Instance once, when the parameter object is built, and every
    /// attempt sends that same object.
    /// </summary>
    public async Task<JObject> UpdateUserData()
    {
        string cmd = "upde_usr_info_by_user_id";
        JObject parameters = new JObject
            {
                { "user_id", User.Instance.ID },
                { "shared_id", User.Instance.SHAREDID },
                { "job", User.Instance.userData.job },
                { "home_country", User.Instance.userData.home_country },
                { "name", User.Instance.userData.name},
                { "editor_config", User.Instance.userData.editor_config}
            };
        return await ThreadRunner.Retry(
            () => webService.SendCommand(cmd, parameters), 2, System.TimeSpan.FromSeconds(1));
    }


    /// <summary>
    /// Uses the same command as UpdateUserData but sends only the user id and head_pic, so only the
    /// cover picture travels in this request.
    /// </summary>
    public async Task<JObject> UpdateUserCoverData()
    {
        string cmd = "upde_usr_info_by_user_id";
        JObject parameters = new JObject
            {
                { "user_id", User.Instance.ID },
                { "head_pic", User.Instance.userData.head_pic},
            };
        return await ThreadRunner.Retry(
            () => webService.SendCommand(cmd, parameters), 2, System.TimeSpan.FromSeconds(1));
    }

    /// <summary>
    /// The only server request here that skips ThreadRunner.Retry: the caller's object is sent once
    /// as the whole body, and any exception from SendCommand reaches the caller through the await.
    /// </summary>
    public async Task<JObject> AddProjects(JObject projsJSON)
    {
        string cmd = "Editor/CreateProject";

        return await webService.SendCommand(cmd, projsJSON);
    }

    /// <summary>
    /// Empty main_type and sub_type are sent together with the user id.
    /// </summary>
    public async Task<JObject> GetUserResource(string userId)
    {
        string cmd = "get_res";
        JObject parameters = new JObject
            {
                { "user_id", userId },
                { "main_type", ""},
                { "sub_type", ""}
            };
        return await ThreadRunner.Retry(
            () => webService.SendCommand(cmd, parameters), 2, System.TimeSpan.FromSeconds(1));
    }

    public async Task<JObject> DelUserResource(string userId, string res_id)
    {
        string cmd = "del_res";
        JObject parameters = new JObject
            {
                {"user_id", userId },
                { "res_id", res_id }
            };

        return await ThreadRunner.Retry(
            () => webService.SendCommand(cmd, parameters), 2, System.TimeSpan.FromSeconds(1));
    }

    /// <summary>
    /// Copies the ids one by one into a JArray; an empty list sends an empty array, and a null list
    /// throws in the foreach before anything is sent.
    /// </summary>
    public async Task<JObject> DelUserResources(string userId, List<string> res_ids)
    {
        JArray ids = new JArray();
        foreach (string id in res_ids)
        {
            ids.Add(id);
        }
        string cmd = "Editor/DeleteUserResources";
        JObject parameters = new JObject
            {
                {"user_id", userId },
                { "ids", ids }
            };

        return await ThreadRunner.Retry(
            () => webService.SendCommand(cmd, parameters), 2, System.TimeSpan.FromSeconds(1));
    }

    public async Task<JObject> DelUserOnlineResource(string userId, string res_id)
    {
        string cmd = "del_usr_online_res";
        JObject parameters = new JObject
            {
                {"user_id", userId },
                { "res_id", res_id }
            };

        return await ThreadRunner.Retry(
            () => webService.SendCommand(cmd, parameters), 2, System.TimeSpan.FromSeconds(1));
    }

    public async Task<JObject> DelUserTarget(string userId, string target_id)
    {
        string cmd = "del_img_target";
        JObject parameters = new JObject
            {
                { "user_id", userId },
                { "target_id", target_id }
            };

        return await ThreadRunner.Retry(
            () => webService.SendCommand(cmd, parameters), 2, System.TimeSpan.FromSeconds(1));
    }

    /// <summary>
    /// The caller's object is sent as the whole body with no fields added.
    /// </summary>
    public async Task<JObject> UploadResource(JObject json)
    {
        string cmd = "add_res";
        JObject parameters = json;

        return await ThreadRunner.Retry(
            () => webService.SendCommand(cmd, parameters), 2, System.TimeSpan.FromSeconds(1));
    }

    /// <summary>
    /// Same pattern as UploadResource: the caller's object is the entire body of the command.
    /// </summary>
    public async Task<JObject> UploadTarget(JObject json)
    {
        string cmd = "add_img_target_via_client";
        JObject parameters = json;

        return await ThreadRunner.Retry(
            () => webService.SendCommand(cmd, parameters), 2, System.TimeSpan.FromSeconds(1));
    }

    public async Task<JObject> GetUserOnlineResource(string userId)
    {
        string cmd = "get_usr_online_res";
        JObject parameters = new JObject
            {
                { "user_id", userId },
                { "main_type", ""},
                { "sub_type", ""},
                { "category", ""}
            };
        return await ThreadRunner.Retry(
            () => webService.SendCommand(cmd, parameters), 2, System.TimeSpan.FromSeconds(1));
    }

    /// <summary>
    /// Takes the license key from User.Instance.GetLicenseKey(), while the material methods below
    /// read User.Instance.LICENSE.
    /// </summary>
    public async Task<JObject> AddOnlineResourceToUser(string userId, string res_id)
    {
        string cmd = "add_online_res_to_usr";
        JObject parameters = new JObject
            {
                { "user_id", userId },
                { "res_id", res_id },
                 { "language", I2.Loc.LocalizationManager.GetTranslation("Generic/Language/SystemLanguage") },
                { "editor_license_key", User.Instance.GetLicenseKey() }
            };
        return await ThreadRunner.Retry(
            () => webService.SendCommand(cmd, parameters), 2, System.TimeSpan.FromSeconds(1));
    }

    /// <summary>
    /// The caller's sort array is sent under the key sort next to the user id.
    /// </summary>
    public async Task<JObject> UploadSort(string userId, JArray json)
    {
        string cmd = "update_user_resource_sort";
        JObject parameters = new JObject
            {
                { "user_id", userId },
                { "sort", json }
            };

        return await ThreadRunner.Retry(
            () => webService.SendCommand(cmd, parameters), 2, System.TimeSpan.FromSeconds(1));
    }

    /// <summary>
    /// Reads a text asset bundled in Resources and makes no server call, so it behaves the same
    /// with either back end.
    /// </summary>
    public async Task<JObject> GetDefaultResource()
    {
        // Resources.Load runs on the calling thread; if the asset is absent it returns null and
        // reading text throws a NullReferenceException.
        string defaultResourceTable = Resources.Load<TextAsset>("File/DefaultResource").text;
        // Only the JSON parsing moves to a pool thread through Task.Factory.StartNew; the text is
        // read beforehand because Unity's Resources API is meant for the main thread.
        JObject json = await Task<JObject>.Factory.StartNew(() =>
        {
            return JObject.Parse(defaultResourceTable);
        });

        return json;
    }

    public async Task<JObject> GetTemplateTarget(string resID)
    {
        string cmd = "get_img_target_template";
        JObject parameters = new JObject
            {
                { "target_id", resID },
            };

        return await ThreadRunner.Retry(
            () => webService.SendCommand(cmd, parameters), 2, System.TimeSpan.FromSeconds(1));
    }

    /// <summary>
    /// Sends the template id with the current language, whereas GetTemplateTarget sends the id
    /// alone.
    /// </summary>
    public async Task<JObject> GetTemplateResource(string resID)
    {
        string cmd = "get_resource_template";
        JObject parameters = new JObject
            {
                { "res_id", resID },
                { "language", GetLocale() }
            };

        return await ThreadRunner.Retry(
            () => webService.SendCommand(cmd, parameters), 2, System.TimeSpan.FromSeconds(1));
    }

    public async Task<JObject> GetUserTarget(string userId)
    {
        string cmd = "get_img_targets";
        JObject parameters = new JObject
            {
                { "user_id", userId }
            };

        return await ThreadRunner.Retry(
            () => webService.SendCommand(cmd, parameters), 2, System.TimeSpan.FromSeconds(1));
    }

    public async Task<JObject> GetUserSort(string userId)
    {
        string cmd = "get_user_resource_sort";
        JObject parameters = new JObject
            {
                { "user_id", userId }
            };

        return await ThreadRunner.Retry(
            () => webService.SendCommand(cmd, parameters), 2, System.TimeSpan.FromSeconds(1));
    }

    /// <summary>
    /// Uses the license key the caller passes rather than reading it from User.Instance.
    /// </summary>
    public async Task<JObject> GetSettingData(string userId, string license_key)
    {
        string cmd = "get_editor_config";
        JObject parameters = new JObject
            {
                {"user_id", userId},
                {"license_key", license_key}
            };

        return await ThreadRunner.Retry(
            () => webService.SendCommand(cmd, parameters), 2, System.TimeSpan.FromSeconds(1));
    }

    /// <summary>
    /// The user id comes from User.Instance, so a user must already be set there before a code is
    /// redeemed.
    /// </summary>
    public async Task<JObject> RedeemCode(string code)
    {
        string cmd = "Editor/CreateCouponExchange";
        JObject parameters = new JObject
            {
                {"user_id", User.Instance.ID},
                {"code", code }
            };

        return await ThreadRunner.Retry(
            () => webService.SendCommand(cmd, parameters), 2, System.TimeSpan.FromSeconds(1));
    }

    public async Task<JObject> GetUserPayment(string userId)
    {
        string cmd = "get_pay_info";
        JObject parameters = new JObject
            {
                { "user_id", userId },
            };

        return await ThreadRunner.Retry(
            () => webService.SendCommand(cmd, parameters), 2, System.TimeSpan.FromSeconds(1));
    }

    /// <summary>
    /// Builds one entry per position in idxs, reading the same position from the other three lists.
    /// For idxs [3, 7], the entries pair index 3 with user_ids[0] and index 7 with user_ids[1], so
    /// each other list needs at least idxs.Count items or its indexer throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public async Task<JObject> GetFriend(List<int> idxs, List<string> user_ids, List<string> shared_ids, List<string> emails)
    {
        string cmd = "get_friend";

        JArray friend_list = new JArray();
        for (int i = 0; i < idxs.Count; i++)
        {
            friend_list.Add(new JObject
            {
                {"index", idxs[i] },
                {"user_id",user_ids[i] },
                {"shared_id",shared_ids[i] },
                {"email",emails[i] }
            });
        }

        JObject parameters = new JObject
        {
            {"friend_list", friend_list }
        };
        return await ThreadRunner.Retry(
            () => webService.SendCommand(cmd, parameters), 2, System.TimeSpan.FromSeconds(1));
    }


    /// <summary>
    /// Sends the client name "editor" with the user id and session key; the reply is returned
    /// without being examined here.
    /// </summary>
    public async Task<JObject> IsSessionValid(string userId, string session_key)
    {
        string cmd = "check_session";
        JObject parameters = new JObject
            {
                { "client", "editor" },
                { "user_id", userId },
                { "session_key", session_key }
            };
        return await ThreadRunner.Retry(
            () => webService.SendCommand(cmd, parameters), 2, System.TimeSpan.FromSeconds(1));
    }

    public async Task<JObject> DeleteAccount(string userId)
    {
        string cmd = "del_user";
        JObject parameters = new JObject
            {
                { "user_id", userId },
            };

        return await ThreadRunner.Retry(
            () => webService.SendCommand(cmd, parameters), 2, System.TimeSpan.FromSeconds(1));
    }

    /// <summary>
    /// Declared async void, so callers cannot await it: it returns at the first await, and the
    /// logout request finishes later with no result handed back.
    /// </summary>
    public async void Logout(string userId, string session_key)
    {
        // When IsDrarelixUser is true, sign-out goes through DrareLixAuthenticator alone and no
        // logout command is sent to the server.
        if (IsDrarelixUser())
        {
            DrareLixAuthenticator.Instance.SignOut();
            return;
        }

        string cmd = "logout";

        JObject parameters = new JObject
        {
            { "client", "editor" },
            { "user_id", userId },
            { "session_key", session_key },
            { "brand", SystemInfo.deviceModel },
            { "os", SystemInfo.operatingSystem },
            { "device_id", SettingData.DEVICE_ID}
        };

        await ThreadRunner.Retry(
            () => webService.SendCommand(cmd, parameters), 2, System.TimeSpan.FromSeconds(1));
    }

    private bool IsDrarelixUser()
    {
        // Lower-cases the id before the prefix test, so "DrareLix_1" and "drarelix_1" both match;
        // a null ID throws here.
        return User.Instance.ID.ToLower().StartsWith("drarelix");
    }

    /// <summary>
    /// Returns the translation of a fixed key in the current localization, used as the language
    /// field in several requests.
    /// </summary>
    string GetLocale()
    {
        return I2.Loc.LocalizationManager.GetTranslation("Generic/Language/SystemLanguage");
    }
    #region AI

    public async Task<JObject> GetUserMaterial(string userId)
    {
        string cmd = "Editor/GetUserMaterials";
        JObject parameters = new JObject
            {
                { "user_id", userId },
            };

        return await ThreadRunner.Retry(
            () => webService.SendCommand(cmd, parameters), 2, System.TimeSpan.FromSeconds(1));
    }
    /// <summary>
    /// Sends an empty parameter object, so the command name alone selects the data.
    /// </summary>
    public async Task<JObject> GetOnlineMaterial()
    {
        string cmd = "Editor/GetOnlineMaterials";
        JObject parameters = new JObject
            {
            };

        return await ThreadRunner.Retry(
            () => webService.SendCommand(cmd, parameters), 2, System.TimeSpan.FromSeconds(1));
    }
    /// <summary>
    /// Unlike DelUserResources, it takes no user id parameter: the owner sent is always
    /// User.Instance.ID.
    /// </summary>
    public async Task<JObject> DeleteMaterial(List<string> ids)
    {
        JArray idArray = new JArray();
        foreach (string id in ids)
        {
            idArray.Add(id);
        }
        string cmd = "Editor/DeleteUserMaterials";
        JObject parameters = new JObject
            {
                {"user_id", User.Instance.ID },
                { "ids", idArray }
            };

        return await ThreadRunner.Retry(
            () => webService.SendCommand(cmd, parameters), 2, System.TimeSpan.FromSeconds(1));
    }

    /// <summary>
    /// Awaits serialization before adding fields; JObject.Add throws ArgumentException if the
    /// serialized object already holds user_id or editor_license_key.
    /// </summary>
    public async Task<JObject> CreateMaterial(MaterialData materialData)
    {
        JObject materialJson = await MaterialSerializer.Serialize(materialData);

        materialJson.Add("user_id", User.Instance.ID);
        materialJson.Add("editor_license_key", User.Instance.LICENSE);
        string cmd = "Editor/CreateUserMaterial";
        JObject parameters = materialJson;
        return await ThreadRunner.Retry(
            () => webService.SendCommand(cmd, parameters), 2, System.TimeSpan.FromSeconds(1));
    }

    /// <summary>
    /// Builds the same body as CreateMaterial, with the same duplicate-key rule, but sends it under
    /// the update command.
    /// </summary>
    public async Task<JObject> UpdateMaterial(MaterialData materialData)
    {
        JObject materialJson = await MaterialSerializer.Serialize(materialData);

        materialJson.Add("user_id", User.Instance.ID);
        materialJson.Add("editor_license_key", User.Instance.LICENSE);
        string cmd = "Editor/UpdateUserMaterial";
        JObject parameters = materialJson;

        return await ThreadRunner.Retry(
            () => webService.SendCommand(cmd, parameters), 2, System.TimeSpan.FromSeconds(1));
    }


    /// <summary>
    /// Asks for the status of the logged-in user only; no model id is sent.
    /// </summary>
    public async Task<JObject> GetGenerateModelStatus()
    {
        string cmd = "Editor/GetGenerateModelStatus";
        JObject parameters = new JObject
            {
                {"user_id", User.Instance.ID },
            };

        return await ThreadRunner.Retry(
            () => webService.SendCommand(cmd, parameters), 2, System.TimeSpan.FromSeconds(1));
    }
    /// <summary>
    /// All four texts are sent as given, together with a fixed ai_model value, and no check for
    /// empty prompts happens here.
    /// </summary>
    public async Task<JObject> GenerateModelFromText(string model_name, string promptText, string artStyleText, string negativePromptText)
    {
        string cmd = "Editor/GenerateModelFromText";
        JObject parameters = new JObject
            {
                {"user_id", User.Instance.ID },
                {"model_name", model_name },
                {"prompt", promptText },
                {"art_style", artStyleText },
                {"negative_prompt", negativePromptText },
                {"ai_model", "meshy-4" }
            };

        return await ThreadRunner.Retry(
            () => webService.SendCommand(cmd, parameters), 2, System.TimeSpan.FromSeconds(1));
    }
    /// <summary>
    /// The id is sent beside User.Instance.ID, so it is always tied to the logged-in user.
    /// </summary>
    public async Task<JObject> DeleteGenerateModel(string id)
    {
        string cmd = "Editor/DeleteGenerateModel";
        JObject parameters = new JObject
            {
                {"user_id", User.Instance.ID },
                { "id", id },
            };

        return await ThreadRunner.Retry(
            () => webService.SendCommand(cmd, parameters), 2, System.TimeSpan.FromSeconds(1));
    }
    #endregion
}
