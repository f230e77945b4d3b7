/*
 * Drives the option menu of one project item in the file browser. SetUp stores the project and
 * browser, wires every button and decides which options are visible. Each action closes the menu
 * and raises OnClose. Copy, publish, unpublish, delete and export talk to the server through
 * APISender and keep DataStorage and the FileBrowserViewer lists in step. Most actions show the
 * Loading overlay for the whole operation and remove it on their exit paths.
 */
using System;
using System.Collections.Generic;
using Garmetor.Data;
using Newtonsoft.Json.Linq;
using SFB;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using System.Linq;
using UnityEngine.Networking;


public class ProjectItemOption : MonoBehaviour
{
    private FileBrowserViewer fileBrowserViewer;
    private ProjectData projectData;
    public Action OnClose;
    public GameObject optionDetail;
    public RectTransform blockZone;
    public Button settingBtn;
    public Button copyBtn;
    public Button shareBtn;
    public Button publishBtn;
    public Button unpublishBtn;
    public Button deleteBtn;
    public Button outputBtn;

    /// <summary>
    /// When false, the copy, delete, publish and unpublish buttons are hidden. Setting and export
    /// stay available, and share still depends only on publish state.
    /// </summary>
    private bool allowDrag;

    public void SetUp(ProjectData _projectData, FileBrowserViewer _fileBrowserViewer ,bool _allowDrag = true)
    {
        allowDrag = _allowDrag;
        fileBrowserViewer = _fileBrowserViewer;
        projectData = _projectData;

        AddListener();
        SetupOptions();
    }

    void AddListener()
    {
        settingBtn.onClick.AddListener(Setting);
        copyBtn.onClick.AddListener(Copy);
        publishBtn.onClick.AddListener(Publish);
        unpublishBtn.onClick.AddListener(Unpublish);
        deleteBtn.onClick.AddListener(Delete);
        outputBtn.onClick.AddListener(Output);
        shareBtn.onClick.AddListener(Share);
    }

    public void SetupOptions()
    {
        // When allowDrag is true, exactly one of publish and unpublish is shown. When it is false,
        // neither is. An expired project keeps publish, share and copy visible but not clickable.
        publishBtn.gameObject.SetActive(allowDrag && !projectData.isPublish);
        publishBtn.interactable = !projectData.isExpired;      
        unpublishBtn.gameObject.SetActive(allowDrag && projectData.isPublish);
        shareBtn.gameObject.SetActive(projectData.isPublish);
        shareBtn.interactable = !projectData.isExpired;
        copyBtn.gameObject.SetActive(allowDrag);
        copyBtn.interactable = !projectData.isExpired;
        deleteBtn.gameObject.SetActive(allowDrag);
    }

    void Update()
    {
        // A left press outside both this panel and blockZone closes the menu. A press inside
        // either one leaves it open.
        if (Input.GetMouseButtonDown(0) && !RectTransformUtility.RectangleContainsScreenPoint(GetComponent<RectTransform>(), Input.mousePosition) && !RectTransformUtility.RectangleContainsScreenPoint(blockZone, Input.mousePosition))
        {
            optionDetail.SetActive(false);
            OnClose?.Invoke();
        }
    }

    void Setting()
    {
        ProjectSettingView projectSettingView = UICreator.Instance.CreateView("Popup/ProjectSettingPopup", 2, true) as ProjectSettingView;
        projectSettingView.Setup(projectData);

        optionDetail.SetActive(false);
        OnClose?.Invoke();
    }

    async void Copy()
    {
        // The limit is checked before anything is loaded, so at a count equal to the maximum (for
        // example 10 of 10) the copy is refused.
        if(DataStorage.Instance.ProjectData.GetAllData().Count >= User.Instance.GetMaxProjSavedCount())
        {
            PopupView.ShowSimpleAlarmPopup("License/OverMaxProjects");
            Loading.Instance.Remove();
            return;
        }
        // The names of every item currently listed, published and unpublished, are passed to
        // CopyProject together with the source project.
        List<string> projectName = new List<string>();
        projectName.AddRange(fileBrowserViewer.publishItems.Select(item => item.projectName.text).ToList());
        projectName.AddRange(fileBrowserViewer.unpublishItems.Select(item => item.projectName.text).ToList());
        Loading.Instance.ShowSimple();

        // 因為是使用當前專案複製的，所以當前的專案就是目標專案，這邊要先把舊的場景刪掉
        if (projectData.scenes.Count != 0)
        {
            projectData.scenes = new List<SceneData>();
        }
        // The awaited result is not read here; the next check reads projectData.scenes. A project
        // that still has no scenes gets one new "ar_slam" scene, so the copy always has at least
        // one.
        await DataHelper.Instance.GetProjectScene(User.Instance.ID, projectData.proj_id);
        if (projectData.scenes.Count == 0)
        {
           projectData.scenes.Add(DataHelper.Instance.GetNewSceneData("ar_slam"));
        }

        ProjectCopyPaste projectCopyPaste = new ProjectCopyPaste();
        ProjectData newProjData = await projectCopyPaste.CopyProject(projectData, projectName);
        try
        {
            newProjData.editor_license_key = User.Instance.GetLicenseKey();
            newProjData.editor_ver = "3.5.4.0";


            JObject addProjData = await APISender.Instance.AddProjects(newProjData.ToJson());
            // An empty "error" field means success. The server-assigned proj_id replaces the
            // copy's id before it is stored locally and added to the browser. Otherwise the error
            // text itself is used as the popup's message key.
            if (string.IsNullOrEmpty(addProjData["error"].ToString()))
            {
                newProjData.proj_id = addProjData["data"]["proj_id"].ToString();
                
                DataStorage.Instance.ProjectData.AddData(newProjData);
                fileBrowserViewer.AddProject(newProjData);
            }
            else
            {
                PopupView.ShowSimpleAlarmPopup(addProjData["error"].ToString());
            }
        }
        catch (Exception ex)
        {
            LogFile.Instance.WriteLog(ex.Message, true);
            PopupView.ShowSimpleAlarmPopup("Msg/Networking/ErrorUploadResource");
        }
        
        // The overlay is removed and the menu closed whether the upload succeeded, reported an
        // error or threw.
        Loading.Instance.Remove();

        optionDetail.SetActive(false);
        OnClose?.Invoke();
    }

    async void Publish()
    {
        Loading.Instance.ShowSimple();

        //發佈專案需要至少一分類
        if (projectData.category.Count < 1)
        {
            PopupView.ShowSimpleAlarmPopup("Msg/CategoryNotSetting");
            Loading.Instance.Remove();
            return;
        }

        //最多發佈數
        if (DataStorage.Instance.ProjectData.GetAllData().Select(item => (ProjectData)item).ToList().Where(item => item.isPublish).Count() >= User.Instance.GetMaxProjPublishCount())
        {
            PopupView.ShowSimpleAlarmPopup("License/OverMaxProjects");
            Loading.Instance.Remove();
            return;
        }
        // The flag and timestamp are changed on the shared projectData before the request. The
        // invariant culture keeps the date digits and separators fixed whatever the device locale
        // is.
        projectData.isPublish = true;
        projectData.last_update_date = DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", System.Globalization.CultureInfo.InvariantCulture);
        var json = projectData.ToJson();
        // Scenes are stripped so only project-level fields are sent. UpdateProjects takes an
        // array, here holding this one project.
        json.Remove("scenes");

        JArray pjs = new JArray { json };
        await APISender.Instance.UpdateProjects(User.Instance.ID, pjs);

        fileBrowserViewer.UpdateProjectStatus(projectData);
        optionDetail.SetActive(false);
        Loading.Instance.Remove();
        OnClose?.Invoke();
    }

    async void Unpublish()
    {
        Loading.Instance.ShowSimple();
        // Unlike Publish, there is no category or limit check; the flag is cleared and the same
        // update request is sent.
        projectData.isPublish = false;
        projectData.last_update_date = DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", System.Globalization.CultureInfo.InvariantCulture);
        var json = projectData.ToJson();
        json.Remove("scenes");

        JArray pjs = new JArray { json };
        await APISender.Instance.UpdateProjects(User.Instance.ID, pjs);

        fileBrowserViewer.UpdateProjectStatus(projectData);
        optionDetail.SetActive(false);

        Loading.Instance.Remove();
        OnClose?.Invoke();
    }

    void Delete()
    {
        optionDetail.SetActive(false);
        OnClose?.Invoke();
        // The menu closes immediately. The deletion runs only if the OK button of the confirmation
        // popup is chosen.
        PopupView.ShowAlarmPopup("Msg/DelectWarning", "Generic/TitleWarning", async () =>
            {
                Loading.Instance.ShowSimple();

                // 刪除資料需要拉取完整project資料
                await DataHelper.Instance.GetProjectScene(User.Instance.ID, projectData.proj_id);

                // The project leaves the browser and local storage before material cleanup and
                // before the server delete call.
                fileBrowserViewer.DeleteProject(projectData);

                DataStorage.Instance.ProjectData.RemoveData(projectData);
                

                Loading.Instance.Remove();

                //remove material
                foreach (SceneData sceneData in projectData.scenes)
                {
                    if (sceneData.material_ids.Count > 0)
                    {
                        // An open MaterialPopup handles removal itself; otherwise the texture files
                        // of the scene's materials are deleted from cloud storage and material data
                        // is removed directly.
                        if (MaterialPopup.popup != null)
                        {
                            MaterialPopup.popup.RemoveMaterial(sceneData.material_ids);
                        }
                        else
                        {
                            foreach (MaterialManager.MaterialCatch materialCatch in MaterialManager.Instance.materialCatches.Where(item => sceneData.material_ids.Contains(item.materialData.id)))
                            {
                                //delete texture url
                                foreach (Property property in materialCatch.materialData.properties)
                                {
                                    if (property.type == "Texture" && !String.IsNullOrEmpty(property.texture_url))
                                    {
                                        // The callback ignores the returned message.
                                        CloudService.Instance.DeleteFile(property.texture_url, (string msg) => { });
                                    }
                                }
                            }
                            MaterialManager.Instance.DeleteUserMaterialData(sceneData.material_ids, true);
                        }

                    }
                }
                // The server delete is the last step, after the local state has already been
                // removed.
                await APISender.Instance.DelProjects(User.Instance.ID, new List<string> { projectData.proj_id });

            }, "Generic/ButtonOk", "Generic/ButtonCancel");
    }

    void Output()
    {
        optionDetail.SetActive(false);
        OnClose?.Invoke();
        // Export needs a project and a non-empty USERID. The menu has already closed even when
        // this check fails.
        if (projectData != null && !string.IsNullOrEmpty(DataHelper.USERID))
        {
            Loading.Instance.ShowSimple();
            // Each of the three callbacks (saved paths, error message, cancel) removes the
            // overlay. Only the first returned path is used, and the suggested file name is the
            // decoded project name.
            new FileBrowser().SaveFilePanel(async (string[] savePath) =>
            {            
                LogFile.Instance.WriteLog("Creating ValvovexFile", true);

                await DataHelper.Instance.GetProjectScene(User.Instance.ID, projectData.proj_id);

                // Links each object to its resource before building, so the file builder receives
                // objects with resourceData filled in.
                MatchResData(projectData);

                await ValvovexFile.ValvovexFileBuilder.BuildValvovexFile(savePath[0], projectData, DataStorage.Instance.UserResourceData.GetAllData().Select((item) => { return item as ResourceData; }).ToList(), DataStorage.Instance.TargetData.GetAllData().Select((item) => { return item as TargetData; }).ToList(), MaterialManager.Instance.materialCatches.Select((item) => item.materialData).ToList());

                LogFile.Instance.WriteLog("Create ValvovexFile Down", true);
                Loading.Instance.Remove();
            }, (string errorMsg) =>
            {
                PopupView.ShowSimpleAlarmPopup(errorMsg);
                Loading.Instance.Remove();
            }, () => {
                Loading.Instance.Remove();
            }, projectData.proj_name.UnicodeToString());
        }
    }

    void Share()
    {
        ProjectSharePopup projectSharePopup = UICreator.Instance.CreateView("Popup/ProjectSharePopup", 3, true) as ProjectSharePopup;
        projectSharePopup.Setup(projectData);

        optionDetail.SetActive(false);
        OnClose?.Invoke();
    }


    /// <summary>
    /// Links objects to the user's resources by res_id, comparing each scene's objects against
    /// every resource. If several resources share an id, the last one in the list wins. Objects
    /// with no match keep their existing resourceData.
    /// </summary>
    void MatchResData(ProjectData projectData)
    {
        List<ResourceData> userResourceDatas = DataStorage.Instance.UserResourceData.GetAllData().Select((item) => { return item as ResourceData; }).ToList();
        foreach (SceneData sceneData in projectData.scenes)
        {
            foreach (ObjectData objData in sceneData.objs)
            {
                foreach (ResourceData resourceData in userResourceDatas)
                {
                    if (resourceData.res_id == objData.res_id)
                    {
                        objData.resourceData = resourceData;
                    }
                }
            }
        }
    }
}
