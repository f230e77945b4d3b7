/*
 * Carries a user's asset upload from file choice to the server record, and deletes uploaded assets
 * and slides from cloud storage and the server. Each public upload method stores the folder path
 * and a completion callback, picks an IResource handler for the asset kind, adds one item per
 * file, then runs CheckFile. Each passing item then goes through CheckUsage,
 * PrepareAdditionalFile, UploadFileToStorage and UploadDataToServer, and each step continues only
 * while item.status stays empty. The resource, path and callback fields are shared by these
 * asynchronous steps, so a new upload call on the same instance replaces them for any upload still
 * in flight. Deletion issues cloud file deletions first, logging any reply other than "succeed",
 * then removes server rows and refreshes payment data after resource rows go.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using Garmetor.Data;
using Newtonsoft.Json.Linq;
using Garmetor.AddResources;
using I2.Loc;

public class UserReosurce
{
    /// <summary>
    /// Placeholder snapshot addresses that the delete paths compare against, so a snapshot_url
    /// equal to either one is never passed to CloudService.DeleteFile.
    /// </summary>
    private const string defaultVideoURL = "https://assets.example/default-snapshot/default_snapshot_video.png";
    private const string defaultAudioURL = "https://assets.example/default-snapshot/default_snapshot_audio.png";
    /// <summary>
    /// Folder path for the upload, or the file's own path in UploadExistFile and UploadAIModel;
    /// UploadDataToServer writes it into the saved resource record as "path".
    /// </summary>
    public string path = "";
    /// <summary>
    /// Completion handler for the current upload: it receives "" on success, a status key or server
    /// error text on failure, "cancel" when no file was taken, or the stored res_url for a project
    /// cover.
    /// </summary>
    public System.Action<string> callback;
    /// <summary>
    /// Type-specific handler chosen by the latest upload call; it owns the items list and does the
    /// format, size, preparation, storage and JSON steps, and its runtime type selects branches in
    /// the checks below.
    /// </summary>
    public IResource resource;
    /// <summary>
    /// Set from the server reply to the new res_id or target_id only when an upload succeeds, so
    /// callers can read it after the callback reports "".
    /// </summary>
    public string res_id = "";

    /// <summary>
    /// 新增素材
    /// </summary>
    /// <param name="mainType">類型</param>
    /// <param name="_path">上層資料夾路徑</param>
    public void Upload(MainType mainType, string _path, System.Action<string> _callback)
    {
        // Both fields are read later from file panel and upload callbacks, so they must be set
        // before SelectFile opens the panel.
        this.path = _path;
        this.callback = _callback;

        // Maps the kind to a fresh handler; a kind with no case here leaves resource holding
        // whatever it held before this call.
        switch (mainType)
        {
            case MainType.audio: resource = new ResourceAudio(); break;
            case MainType.model: resource = new ResourceModel(); break;
            case MainType.image: resource = new ResourceImage(); break;
            case MainType.spherical_image: resource = new ResourceSphericalImage(); break;
            case MainType.video: resource = new ResourceVideo(); break;
            case MainType.spherical_video: resource = new ResourceSphericalVideo(); break;
            case MainType.target: resource = new ResourceTarget(); break;
            case MainType.cover: resource = new ResourceProjectCover(); break;
            case MainType.user_cover: resource = new ResourceUserCover(); break;
        }
        // Returns before any file is chosen; the file panel callbacks later fill resource.items
        // and start CheckFile.
        this.SelectFile();
    }

    // 直接傳入多檔案
    public void UploadFile(string[] files, string _path, MainType mainType, System.Action<string> _callback)
    {
        this.path = _path;
        this.callback = _callback;

        switch (mainType)
        {
            case MainType.audio: resource = new ResourceAudio(); break;
            case MainType.model: resource = new ResourceModel(); break;
            case MainType.image: resource = new ResourceImage(); break;
            case MainType.spherical_image: resource = new ResourceSphericalImage(); break;
            case MainType.video: resource = new ResourceVideo(); break;
            case MainType.spherical_video: resource = new ResourceSphericalVideo(); break;
            case MainType.target: resource = new ResourceTarget(); break;
        }

        foreach (var item in files)
        {
            if (FileTools.IsFileExist(item))
            {
                resource.AddNewItem(item);
            }
        }
        this.CheckFile();
    }

    /// <summary>
    /// 新增指定檔案
    /// </summary>
    /// <param name="mainType">類型</param>
    /// <param name="filePath">檔案路徑</param>
    public void UploadExistFile(MainType mainType, string filePath, System.Action<string> _callback)
    {
        this.path = filePath;
        this.callback = _callback;

        switch (mainType)
        {
            case MainType.audio: resource = new ResourceAudio(); break;
            case MainType.model: resource = new ResourceModel(); break;
            case MainType.image: resource = new ResourceImage(); break;
            case MainType.spherical_image: resource = new ResourceSphericalImage(); break;
            case MainType.video: resource = new ResourceVideo(); break;
            case MainType.spherical_video: resource = new ResourceSphericalVideo(); break;
            case MainType.target: resource = new ResourceTarget(); break;
            case MainType.cover: resource = new ResourceProjectCover(); break;
            case MainType.user_cover: resource = new ResourceUserCover(); break;
        }
        if (FileTools.IsFileExist(this.path))
        {
            resource.AddNewItem(this.path);
            this.CheckFile();
        }
        else
        {
            // A missing file reports "cancel", the same text as a dismissed file panel.
            this.callback.Invoke("cancel");
        }
    }

    /// <summary>
    /// 新增單純數位人模型
    /// </summary>
    /// <param name="ai_model_id">數位人id</param>
    /// <param name="filePath">檔案路徑</param>
    public void UploadAIModel(string ai_model_id, string filePath, System.Action<string> _callback)
    {
        this.path = filePath;
        this.callback = _callback;

        resource = new ResourceModel();
        
        if (FileTools.IsFileExist(this.path))
        {
            resource.AddNewItem(this.path);
            // items[0] is the item just added, because resource was created fresh above.
            resource.items[0].ai_model_id = ai_model_id;
            this.CheckFile();
        }
        else
        {
            this.callback.Invoke("cancel");
        }
    }

    /// <summary>
    /// 匯入投擲進來的素材
    /// </summary>
    /// <param name="filePath">檔案路徑</param>
    public void UploadDragDropFile(string filePath, System.Action<string> _callback = null)
    {
        // Null or empty input returns without invoking _callback.
        if(string.IsNullOrEmpty(filePath))
        {
            return;
        }

        // Image, model, video and audio lists are tried in that order and the first hit wins; the
        // test is a substring match on "." plus the extension against the lowercased path, so
        // "clip.png.mp4" contains ".png" and is taken as an image.
        MainType type = MainType.none;
        // Only the first filter group of each extension table is consulted.
        foreach (var extension in SettingData.EXTENSION_IMAGE[0].Extensions)
        {
            if (filePath.ToLower().Contains("." + extension))
            {
                type = MainType.image;
                break;
            }
        }

        if (type == MainType.none)
        {
            foreach (var extension in SettingData.EXTENSION_MODEL[0].Extensions)
            {
                if (filePath.ToLower().Contains("." + extension))
                {
                    type = MainType.model;
                    break;
                }
            }
        }

        if (type == MainType.none)
        {
            foreach (var extension in SettingData.EXTENSION_VIDEO[0].Extensions)
            {
                if (filePath.ToLower().Contains("." + extension))
                {
                    type = MainType.video;
                    break;
                }
            }
        }

        if (type == MainType.none)
        {
            foreach (var extension in SettingData.EXTENSION_AUDIO[0].Extensions)
            {
                if (filePath.ToLower().Contains("." + extension))
                {
                    type = MainType.audio;
                    break;
                }
            }
        }

        if (type == MainType.none)
        {
            // An unsupported file only shows an alert; _callback is not invoked in this case.
            PopupView.ShowSimpleAlarmPopup("未支援的檔案素材");
        }
        else
        {
            Loading.Instance.ShowSimple();
            this.UploadExistFile(type, filePath, (errorMsg) =>
            {
                Loading.Instance.Remove();
                // An empty message means success; any other text is shown to the user and logged
                // before being passed on.
                if (!string.IsNullOrEmpty(errorMsg))
                {
                    PopupView.ShowSimpleAlarmPopup(errorMsg);
                    LogFile.Instance.WriteLog(errorMsg);
                }

                if (_callback != null)
                {
                    _callback(errorMsg);
                }
            });
        }
    }

    /// <summary>
    /// 新增素材
    /// </summary>
    /// <param name="resourceData">要上傳的內容</param>
    public void Upload(ExternalResourceData resourceData, System.Action<string> _callback)
    {
        this.callback = _callback;

        resource = new ResourceExternal(resourceData);
        resource.AddNewItem(resourceData.resourceUrl);
        this.CheckFile();
    }

    /// <summary>
    /// Skips CheckFile, so no permission, format, size or storage check runs; the progress entry is
    /// registered here with "youtube" as its sub type, and the flow starts at
    /// PrepareAdditionalFile.
    /// </summary>
    public void UploadYoutube(string name, string _path, MainType mainType, string url, System.Action<string> _callback)
    {
        this.path = _path;
        this.callback = _callback;

        resource = new ResourceYoutube(name, mainType);

        AddResourceItem item = resource.AddNewItem(url);

        // The returned uid ties the progress entry to this item, and CancelUpload uses it to find
        // the item again.
        item.uid = DownloadManagerController.Instance.AddDownLoadItem(DownloadManagerController.Type.Upload, name, mainType.ToString(), "youtube", this.CancelUpload);

        this.PrepareAdditionalFile(item);
    }

    /// <summary>
    /// 刪除素材
    /// </summary>
    /// <param name="data">素材資料</param>
    public async void DeleteResource(UnitData data)
    {
        // Exact type comparison, so a subclass of ResourceData falls through to the not-found log.
        if (data.GetType() == typeof(ResourceData))
        {
            ResourceData resourceData = data as ResourceData;
            // Non-online resources have cloud files and a server row to remove; online ones only
            // have a subscription record, deleted through the API before the payment data is
            // refreshed.
            if (resourceData.resource_type != ResourceType.OnlineResource.ToString())
            {
                this.DeleteStorageFile(resourceData);
            }
            else
            {
                // 線上資源忘記取消訂閱，刪除資料庫紀錄
                await APISender.Instance.DelUserOnlineResource(User.Instance.ID, resourceData.res_id);
                await DataHelper.Instance.SetupPaymentData(User.Instance.ID);
            }

        }
        else
        {
            LogFile.Instance.WriteLog("Error(2) : 找不到素材");
        }
    }

    /// <summary>
    /// 刪除投影片
    /// </summary>
    /// <param name="targetData">投影片資料</param>
    public void DeleteTarget(TargetData targetData)
    {
        this.DeleteStorageFile(targetData);
    }

    /// <summary>
    /// 取消上傳
    /// </summary>
    /// <param name="uid"></param>
    private void CancelUpload(int uid)
    {
        foreach (AddResourceItem item in this.resource.items)
        {
            if (item.uid == uid)
            {
                item.status = "cancel";

                if (!string.IsNullOrEmpty(item.res.res_name)) { this.DeleteResource(item.res); }
                if (!string.IsNullOrEmpty(item.targetRes.target_name)) { this.DeleteTarget(item.targetRes); }
                break;
            }
        }
    }

    /// <summary>
    /// 選擇檔案
    /// </summary>
    private void SelectFile()
    {
        // The handler's Extension supplies the file type filter, so resource must be assigned
        // before this call.
        FileBrowser.FileTypes filter = resource.Extension;

        FileBrowser fb = new FileBrowser(filter, true);
        // Three callbacks: files chosen, error text passed straight to callback, and dismissal
        // reported as "cancel".
        fb.OpenFilePanel(
            (string[] _paths) =>
            {
                foreach (var item in _paths)
                {
                    if (FileTools.IsFileExist(item))
                    {
                        resource.AddNewItem(item);
                    }
                }
                this.CheckFile();
            },
            (string errorMsg) =>
            {
                this.callback.Invoke(errorMsg);
            },
            () =>
            {
                this.callback.Invoke("cancel");
            });
    }

    /// <summary>
    /// 檢查檔案格式與大小
    /// </summary>
    private void CheckFile()
    {
        // Each item is judged on its own: a failing item reports its status at once while passing
        // items continue, so the callback can fire once per item.
        foreach (AddResourceItem item in this.resource.items)
        {
            // Checks short-circuit in order: permission, then format, then size;
            // HasAccessPermission writes "NoAccessPermission" to item.status on failure, and that
            // status is what the callback receives.
            if (HasAccessPermission(item) && resource.IsFormatCorrect(item) && resource.IsProperFileSize(item))
            {
                // User cover uploads are not registered with the download manager; the later steps
                // likewise skip progress updates for them.
                if (resource.GetType() != typeof(ResourceUserCover))
                {
                    // The entry is named from the file name without extension, e.g. res_url
                    // "C:/a/b/clip.mp4" gives "clip".
                    item.uid = DownloadManagerController.Instance.AddDownLoadItem(
                        DownloadManagerController.Type.Upload,
                        Path.GetFileNameWithoutExtension(item.res.res_url),
                        item.res.main_type,
                        item.res.sub_type,
                        CancelUpload);
                }
                
                CheckUsage(item);
            }
            else
            {
                this.callback.Invoke(item.status);
            }
        }
    }
    
    /// <summary>
    /// 檢查是否還有空間能存
    /// </summary>
    /// <param name="item"></param>
    private void CheckUsage(AddResourceItem item)
    {
        if (resource.GetType() != typeof(ResourceUserCover))
        {
            DownloadManagerController.Instance.UpdateItemProgress(item.uid, 0.1f, LocalizationManager.GetTranslation("Msg/CheckDataUsage"));
        }

        // On failure IsAvailableStorageToSave has already set item.status and removed the progress
        // entry, so only the callback remains to be invoked.
        if (this.IsAvailableStorageToSave(item))
        {
            this.PrepareAdditionalFile(item);
        }
        else
        {
            this.callback.Invoke(item.status);
        }
    }

    /// <summary>
    /// Uses FileInfo.IsReadOnly on res_url; a read-only file gets status "NoAccessPermission" and
    /// its progress entry removed.
    /// </summary>
    private bool HasAccessPermission(AddResourceItem item)
    {
        FileInfo fileInfo = new FileInfo(item.res.res_url);
        if (fileInfo.IsReadOnly)
        {
            item.status = "NoAccessPermission";
            DownloadManagerController.Instance.RemoveDownLoadItem(item.uid);
            return false;
        }
        return true;
    }

    /// <summary>
    /// 是否有空間足夠存
    /// </summary>
    /// <param name="item"></param>
    /// <returns></returns>
    private bool IsAvailableStorageToSave(AddResourceItem item)
    {
        // Slides count against a slide quota, external resources always pass, and every other kind
        // compares bytes against the storage limit.
        bool isAvailable = false;

        if (resource.GetType() == typeof(ResourceTarget))
        {
            int maxTargetsUsage = User.Instance.GetMaxTargetsUsage();
            int usedTargetsAmount = User.Instance.GetTargetsUsage();
            // Strictly less than: with a maximum of 10 slides and 10 used, the upload is refused.
            isAvailable = usedTargetsAmount < maxTargetsUsage;
        }
        else if (resource.GetType() == typeof(ResourceExternal))
        {
            isAvailable = true;
        }
        else
        {
            // item.res.size is parsed as a whole number, and a non-numeric size throws here; with
            // 900 used, a maximum of 1000 and a new file of 100, the check passes since 1000 <=
            // 1000, while a file of 101 fails unless the item carries an ai_model_id.
            long newFileSize = long.Parse(item.res.size);
            long usedStorageSize = User.Instance.GetUsedStorageSize();
            long maxStorageSize = User.Instance.GetMaxStorageSize();

            // 增加 AI模型是否為空的判斷是因為當初預估的Storage是超大容量
            // 雖然用戶可能已經滿了，但是此時如果合成好新的模型，總大小會突然超過當初預估的大小
            // 故這邊不管目前Storage是否滿了，都會讓用戶儲存模型
            // 最後數位人存取時，如果用戶Storage還是滿的則會跳錯誤訊息説Storage不足以存取
            isAvailable = (usedStorageSize + newFileSize <= maxStorageSize) || !string.IsNullOrEmpty(item.ai_model_id);
        }

        // The status key set here is what CheckUsage passes to the callback.
        if (!isAvailable)
        {
            item.status = "Resource/Insufficient";
            DownloadManagerController.Instance.RemoveDownLoadItem(item.uid);
        }

        return isAvailable;
    }

    /// <summary>
    /// 檢查額外素材
    /// </summary>
    /// <param name="item"></param>
    private void PrepareAdditionalFile(AddResourceItem item)
    {
        // The handler builds any extra files its type needs; the continuation moves on only if
        // item.status is still empty after that work.
        if (resource.GetType() != typeof(ResourceUserCover))
        {
            DownloadManagerController.Instance.UpdateItemProgress(item.uid, 0.1f, LocalizationManager.GetTranslation("Msg/PrepareingFile"));
        }


        this.resource.PrepareAdditionalFile(item, () =>
        {
            if (string.IsNullOrEmpty(item.status))
            {
                this.UploadFileToStorage(item);
            }
            else
            {
                this.callback.Invoke(item.status);
            }
        });
    }

    /// <summary>
    /// 上傳檔案到Storage
    /// </summary>
    /// <param name="item"></param>
    private void UploadFileToStorage(AddResourceItem item)
    {
        if (resource.GetType() != typeof(ResourceUserCover))
        {
            DownloadManagerController.Instance.UpdateItemProgress(item.uid, 0.1f, LocalizationManager.GetTranslation("Msg/UpdateUserDB"));
        }

        // The continuation is an async lambda; UploadDataToServer's task is awaited inside it, so
        // server errors surface there and not to UploadFileToStorage.
        this.resource.UploadFileToStorage(item, async () =>
        {
            if (string.IsNullOrEmpty(item.status))
            {
                await this.UploadDataToServer(item);
            }
            else
            {
                this.callback.Invoke(item.status);
            }
        });
    }

    /// <summary>
    /// 上傳資料到Server
    /// </summary>
    /// <param name="item"></param>
    private async Task UploadDataToServer(AddResourceItem item)
    {
        // The JSON built by the handler is both the request body and, after success, the record
        // stored locally.
        var json = resource.PrepareResourceJSON(item);

        if (resource.GetType() == typeof(ResourceTarget))
        {
            JObject result = await APISender.Instance.UploadTarget(json);
            // The slide error "over max images size" is replaced by the localized quota message;
            // any other error text is passed through unchanged.
            if (!string.IsNullOrEmpty(result["error"].ToString()))
            {
                if (result["error"].ToString() == "over max images size")
                {
                    this.callback.Invoke(LocalizationManager.GetTranslation("Resource/OverMaxTargets"));
                }
                else
                {
                    this.callback.Invoke(result["error"].ToString());
                }
                return;
            }

            // The server-issued id and creation date are added to the record, and target_name is
            // converted with UnicodeToString before the record is stored locally.
            this.res_id = result["data"]["target_id"].ToString();
            json.Add("target_id", result["data"]["target_id"].ToString());
            json.Add("create_date", result["data"]["create_date"].ToString());

            json["target_name"] = json["target_name"].ToString().UnicodeToString();

            // Progress 1 with the text "down" marks the entry complete.
            DownloadManagerController.Instance.UpdateItemProgress(item.uid, 1, "down");
            DataStorage.Instance.TargetData.AddData(json);

            this.callback.Invoke("");
        }
        else if (resource.GetType() == typeof(ResourceProjectCover))
        {
            // Project covers create no server row here; the callback receives the stored URL
            // instead of an empty string.
            DownloadManagerController.Instance.RemoveDownLoadItem(item.uid);
            this.callback.Invoke(json["res_url"].ToString());
        }
        else if (resource.GetType() == typeof(ResourceUserCover))
        {
            // User covers only refresh the user's cover data on the server before reporting
            // success.
            await APISender.Instance.UpdateUserCoverData();
            this.callback.Invoke("");
        }
        else
        {
            var result = await APISender.Instance.UploadResource(json);
            // On success the record gains the id, creation date, converted name, path and
            // resource_type "UserUpload" before it is added to the local resource data.
            if (string.IsNullOrEmpty(result["error"].ToString()))
            {
                this.res_id = result["data"]["res_id"].ToString();
                json.Add("res_id", result["data"]["res_id"].ToString());
                json.Add("create_date", result["data"]["create_date"].ToString());
                json["res_name"] = json["res_name"].ToString().UnicodeToString();
                json.Add("path", this.path);
                json.Add("resource_type", "UserUpload");
                DownloadManagerController.Instance.UpdateItemProgress(item.uid, 1, "down");
                DataStorage.Instance.UserResourceData.AddData(json);

                this.callback.Invoke("");
            }
            else
            {
                // On failure the item is cancelled, which deletes any files already stored for it,
                // and the entry is left at 0.99 with the message; "over max storage size" is
                // mapped to the "Resource/Insufficient" key.
                this.CancelUpload(item.uid);
                if (result["error"].ToString() == "over max storage size")
                {
                    this.callback.Invoke("Resource/Insufficient");

                    DownloadManagerController.Instance.UpdateItemProgress(item.uid, 0.99f, LocalizationManager.GetTranslation("Resource/Insufficient"));
                }
                else
                {
                    this.callback.Invoke(result["error"].ToString());

                    DownloadManagerController.Instance.UpdateItemProgress(item.uid, 0.99f, result["error"].ToString());
                }
            }
        }
    }
    #region Delete Data

    /// <summary>
    /// Cloud deletions are started without waiting and their replies only log failures; the server
    /// row is deleted right after the requests are issued, whatever their outcome.
    /// </summary>
    void DeleteStorageFile(UnitData rawData)
    {
        if (rawData.GetType() == typeof(TargetData))
        {
            TargetData targetData = rawData as TargetData;
            CloudService.Instance.DeleteFile(targetData.image_url, (string msg) =>
            {
                if (msg != "succeed")
                    LogFile.Instance.WriteLog("Error(2) : " + msg);
            });

            CloudService.Instance.DeleteFile(targetData.gcss_url, (string msg) =>
            {
                if (msg != "succeed")
                {
                    LogFile.Instance.WriteLog("Error(2) : " + msg);
                }
            });

            this.DeleteServerData(rawData);
        }
        else
        {
            ResourceData resourceData = rawData as ResourceData;
            // YouTube items hold a video address rather than a stored file, so their URL is only
            // logged.
            if (!string.IsNullOrEmpty(resourceData.res_url) && resourceData.sub_type != "youtube")
            {
                CloudService.Instance.DeleteFile(resourceData.res_url, (string msg) =>
                {
                    if (msg != "succeed")
                        LogFile.Instance.WriteLog("Error(2) : " + msg);
                });
            }
            else if (!string.IsNullOrEmpty(resourceData.res_url) && resourceData.sub_type == "youtube")
            {
                LogFile.Instance.WriteLog(resourceData.res_url);
            }
            if (!string.IsNullOrEmpty(resourceData.res_url_fbx))
            {
                CloudService.Instance.DeleteFile(resourceData.res_url_fbx, (string msg) =>
                {
                    if (msg != "succeed")
                        LogFile.Instance.WriteLog("Error(2) : " + msg);
                });
            }
            // Audio snapshots and the two default snapshot addresses are kept in storage.
            if (!string.IsNullOrEmpty(resourceData.snapshot_url) && resourceData.main_type != "audio"
                && resourceData.snapshot_url != defaultVideoURL
                && resourceData.snapshot_url != defaultAudioURL)
            {
                CloudService.Instance.DeleteFile(resourceData.snapshot_url, (string msg) =>
                {
                    if (msg != "succeed")
                        LogFile.Instance.WriteLog("Error(2) : " + msg);
                });
            }
            // res_gltf_resource is iterated directly, so it must be non-null for every resource
            // that reaches here; empty entries are skipped.
            foreach (string item in resourceData.res_gltf_resource)
            {
                if (!string.IsNullOrEmpty(item))
                {
                    CloudService.Instance.DeleteFile(item, (string msg) =>
                    {
                        if (msg != "succeed")
                            LogFile.Instance.WriteLog("Error(2) : " + msg);
                    });
                }
            }

            this.DeleteServerData(rawData);
        }
    }

    /// <summary>
    /// Returns early when there is no id, as for an item whose upload never reached the server;
    /// payment data is refreshed only after resource rows, not slide rows.
    /// </summary>
    async void DeleteServerData(UnitData rawData)
    {
        if (rawData.GetType() == typeof(TargetData))
        {
            TargetData targetData = rawData as TargetData;
            if (string.IsNullOrEmpty(targetData.target_id)) { return; }

            APISender.Instance.DelUserTarget(User.Instance.ID, targetData.target_id);
        }
        else
        {
            ResourceData resourceData = rawData as ResourceData;
            if (string.IsNullOrEmpty(resourceData.res_id)) { return; }

            APISender.Instance.DelUserResource(User.Instance.ID, resourceData.res_id);
            await DataHelper.Instance.SetupPaymentData(User.Instance.ID);
        }

    }
    #endregion

    #region Batch delete

    /// <summary>
    /// 批次刪除
    /// </summary>
    /// <param name="datas"></param>
    public async void DeleteResources(List<UnitData> datas)
    {
        var resources = new List<ResourceData>();
        var onlineResourceIds = new List<string>();
        foreach (UnitData data in datas)
        {
            if (data.GetType() == typeof(ResourceData))
            {
                ResourceData resourceData = data as ResourceData;
                if (resourceData.resource_type != ResourceType.OnlineResource.ToString())
                {
                    resources.Add(resourceData);
                }
                else
                {
                    onlineResourceIds.Add(resourceData.res_id);
                }

            }
            else
            {
                LogFile.Instance.WriteLog("Error(2) : 找不到素材");
            }
        }

        if(resources.Count > 0)
        {
            this.DeleteResourceDataStorageFiles(resources);
        }

        // 線上資源忘記取消訂閱，刪除資料庫紀錄
        if (onlineResourceIds.Count > 0)
        {
            await APISender.Instance.DelUserResources(User.Instance.ID, onlineResourceIds);
            await DataHelper.Instance.SetupPaymentData(User.Instance.ID);
        }
    }

    /// <summary>
    /// 刪除資料
    /// </summary>
    /// <param name="resources"></param>
    private void DeleteResourceDataStorageFiles(List<ResourceData> resources)
    {
        // Applies the same per-file rules as DeleteStorageFile, then removes all server rows in
        // one request.
        foreach (var resourceData in resources)
        {
            if (!string.IsNullOrEmpty(resourceData.res_url) && resourceData.sub_type != "youtube")
            {
                CloudService.Instance.DeleteFile(resourceData.res_url, (string msg) =>
                {
                    if (msg != "succeed")
                        LogFile.Instance.WriteLog("Error(2) : " + msg);
                });
            }
            else if (!string.IsNullOrEmpty(resourceData.res_url) && resourceData.sub_type == "youtube")
            {
                LogFile.Instance.WriteLog(resourceData.res_url);
            }
            if (!string.IsNullOrEmpty(resourceData.res_url_fbx))
            {
                CloudService.Instance.DeleteFile(resourceData.res_url_fbx, (string msg) =>
                {
                    if (msg != "succeed")
                        LogFile.Instance.WriteLog("Error(2) : " + msg);
                });
            }
            if (!string.IsNullOrEmpty(resourceData.snapshot_url) && resourceData.main_type != "audio"
                && resourceData.snapshot_url != defaultVideoURL
                && resourceData.snapshot_url != defaultAudioURL)
            {
                CloudService.Instance.DeleteFile(resourceData.snapshot_url, (string msg) =>
                {
                    if (msg != "succeed")
                        LogFile.Instance.WriteLog("Error(2) : " + msg);
                });
            }
            foreach (string item in resourceData.res_gltf_resource)
            {
                if (!string.IsNullOrEmpty(item))
                {
                    CloudService.Instance.DeleteFile(item, (string msg) =>
                    {
                        if (msg != "succeed")
                            LogFile.Instance.WriteLog("Error(2) : " + msg);
                    });
                }
            }
        }

        this.DeleteResourceDataServerDatas(resources);
    }

    /// <summary>
    /// Resources without a res_id are left out, and when none remain no request or payment refresh
    /// is made.
    /// </summary>
    private async void DeleteResourceDataServerDatas(List<ResourceData> resources)
    {
        var resIDs = new List<string>();
        foreach (var resourceData in resources)
        {
            if (!string.IsNullOrEmpty(resourceData.res_id)) { resIDs.Add(resourceData.res_id); }
        }

        if(resIDs.Count > 0)
        {
            await APISender.Instance.DelUserResources(User.Instance.ID, resIDs);
            await DataHelper.Instance.SetupPaymentData(User.Instance.ID);
        }
    }
    #endregion
}
