using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using Engine;
using Garmetor.Data;
using Newtonsoft.Json.Linq;
using UBlockly.UGUI;
using UniRx;
using UnityEngine;

/// <summary>
/// Mediator of the edit page. The panels, editors and the engine reach it through the state
/// (MainMono.Instance.currentState.basicMediator). It opens the project held in
/// EngineStatus.currentProjectData, keeps the scene data in step with the objects in the editor,
/// and saves, publishes and exports the project.
/// </summary>
public class EditMediator : BasicMediator
{
    LeftPanel leftPanel;
    RightPanel rightPanel;
    HeadPanel headPanel;
    Root2D root2D;
    ScenePanel scenePanel;
    EngineMain engineMain;
    ProjectFactoryHelper projectFactoryHelper;
    RenderingMain renderingMain;
    CompositeDisposable blocklyDisposables;

    /// <summary>
    /// Seconds of editing since the project was opened; HeadPanel adds each frame's deltaTime.
    /// </summary>
    public float openTimer;

    /// <summary>
    /// True once the project has been saved to the backend since it was opened.
    /// </summary>
    public bool hasSaved;

    /// <summary>
    /// The open timer at the last save, sent as the editing duration of the project log.
    /// </summary>
    public float lastSaveTimer;

    /// <summary>
    /// Raised with true when the extended inspector window opens and with false when it closes.
    /// </summary>
    public event Action<bool> OnExtentChange;

    /// <summary>
    /// The logic XML of the scene that has just been built (null for none). It holds the last
    /// value, so a view that subscribes late still builds the current scene's workspace.
    /// </summary>
    public BehaviorSubject<XmlNode> blocklyXml { get; private set; } = new BehaviorSubject<XmlNode>(null);

    /// <summary>
    /// Whether the block editor is shown; the head panel's Blockly button flips it.
    /// </summary>
    public BehaviorSubject<bool> isBlocklyEditorShow { get; private set; } = new BehaviorSubject<bool>(false);

    /// <summary>
    /// The engine and the panels are set up in dependency order: the rendering camera before the
    /// engine, the engine's 3D root and the 2D root before the hierarchy tags its scene object,
    /// and the left panel before the right panel asks for its extension. The project that the
    /// home page put in EngineStatus is then opened.
    /// </summary>
    public void Setup(LeftPanel _leftPanel, RightPanel _rightPanel, HeadPanel _headPanel, Root2D _root2D, ScenePanel _scenePanel, EngineMain _engineMain)
    {
        leftPanel = _leftPanel;
        rightPanel = _rightPanel;
        headPanel = _headPanel;
        root2D = _root2D;
        scenePanel = _scenePanel;
        engineMain = _engineMain;

        projectFactoryHelper = new ProjectFactoryHelper();
        projectFactoryHelper.Setup(this);

        renderingMain = new RenderingMain();
        renderingMain.Init();

        EngineStatus.CurrentOrientation = EngineStatus.currentProjectData.orientation[0];
        engineMain.Setup();
        root2D.Setup();

        leftPanel.Setup(this);
        rightPanel.Setup(this);
        headPanel.Setup(this);
        scenePanel.Setup(this);

        SetupBlockly();
        EngineObject.OnRemoveItem += RemoveObjectFromProject;

        OpenCurrentProject();
    }

    /// <summary>
    /// The Blockly button shows or hides the editor; Play runs the scene's logic from its initial
    /// state and Stop puts the objects back.
    /// </summary>
    void SetupBlockly()
    {
        blocklyDisposables = new CompositeDisposable();
        headPanel.ToggleBlocklyClick
            .Subscribe(_ => isBlocklyEditorShow.OnNext(!isBlocklyEditorShow.Value))
            .AddTo(blocklyDisposables);
        headPanel.PlayBlocklyClick
            .Subscribe(_ => PlayBlockly())
            .AddTo(blocklyDisposables);
        headPanel.StopBlocklyClick
            .Subscribe(_ => StopBlockly())
            .AddTo(blocklyDisposables);
    }

    void PlayBlockly()
    {
        BlocklyAgent.Instance.InitialBlocks();
        BlocklyUI.Run();
        headPanel.IsBtnPlayBlockShow.OnNext(false);
        headPanel.IsBtnStopBlockShow.OnNext(true);
    }

    void StopBlockly()
    {
        BlocklyUI.Stop();
        BlocklyAgent.Instance.ResetCodables();
        headPanel.IsBtnPlayBlockShow.OnNext(true);
        headPanel.IsBtnStopBlockShow.OnNext(false);
    }

    /// <summary>
    /// Opens the project the page was entered with and removes the loading popup the home page
    /// left open.
    /// </summary>
    async void OpenCurrentProject()
    {
        try
        {
            await LoadProject(EngineStatus.currentProjectData);
        }
        catch (Exception e)
        {
            LogFile.Instance.WriteLog(e.Message, true);
            PopupView.ShowSimpleAlarmPopup(e.Message);
        }
        Loading.Instance.Remove();
    }

    #region Project

    /// <summary>
    /// Opens another project in the page (after RemoveProject); the panels are then told that the
    /// scene type may have changed.
    /// </summary>
    public async Task OpenProject(ProjectData projectData)
    {
        await LoadProject(projectData);
        EngineStatus.OnSceneTypeChange?.Invoke();
    }

    /// <summary>
    /// Makes the project current with its first scene, lists its scenes and builds the first one.
    /// The targets the project uses are marked as in use, since the home page clears the marks
    /// before opening. The first open raises no scene-type event: the panels have just been set up
    /// from this scene, and the hierarchy's scene row may still be in the making.
    /// </summary>
    async Task LoadProject(ProjectData projectData)
    {
        EngineStatus.currentProjectData = projectData;
        EngineStatus.currentSceneData = projectData.scenes[0];
        // On the first open the size list has already chosen the project's default size.
        if (!projectData.orientation.Contains(EngineStatus.CurrentOrientation))
        {
            EngineStatus.CurrentOrientation = projectData.orientation[0];
        }

        List<string> targetIds = projectData.target_ids.Concat(projectData.scenes.SelectMany(scene => scene.target_ids)).ToList();
        foreach (string targetId in targetIds)
        {
            if (DataStorage.Instance.TargetData.GetDataById(targetId) is TargetData targetData)
            {
                targetData.isUse = true;
            }
        }
        leftPanel.RefreshResourceBox(ResourceBox.ResType.Target);

        scenePanel.UpdateProjectSceneItems();
        await GenerateScene();
        EngineStatus.OnPtojectNameChange?.Invoke();
    }

    /// <summary>
    /// Clears the scene and the scene list and leaves the editor with no project; the log timers
    /// start again for the next project. onRemoved runs last.
    /// </summary>
    public void RemoveProject(Action onRemoved)
    {
        ClearScene();
        renderingMain.RemoveSkybox();
        scenePanel.RemoveSceneItems();
        blocklyXml.OnNext(null);
        isBlocklyEditorShow.OnNext(false);
        headPanel.IsBlocklyEnabled.OnNext(false);

        EngineStatus.currentProjectData = null;
        EngineStatus.currentSceneData = null;
        openTimer = 0;
        lastSaveTimer = 0;
        hasSaved = false;
        onRemoved?.Invoke();
    }

    /// <summary>
    /// The name is stored as typed; HeadPanel raises the name-change event after this.
    /// </summary>
    public void UpdateProjectName(string name)
    {
        EngineStatus.currentProjectData.proj_name = name;
    }

    /// <summary>
    /// Saves the current scene, the snapshot and the project with its scenes to the backend, then
    /// shows the saved popup.
    /// </summary>
    public async Task UploadProject()
    {
        if (await SaveProjectWithLoading())
        {
            SuccessSavePopup successSavePopup = UICreator.Instance.CreateView("Popup/SuccessSavePopup", ViewLayer.PopupLayer, true) as SuccessSavePopup;
            successSavePopup.Setup();
        }
    }

    /// <summary>
    /// Saves under the loading popup; a failure is logged and shown, and gives false.
    /// </summary>
    private async Task<bool> SaveProjectWithLoading()
    {
        Loading.Instance.ShowSimple();
        bool saved = false;
        try
        {
            saved = await SaveProject();
        }
        catch (Exception e)
        {
            LogFile.Instance.WriteLog(e.Message, true);
            PopupView.ShowSimpleAlarmPopup("Msg/Networking/ErrorUploadResource");
        }
        Loading.Instance.Remove();
        return saved;
    }

    /// <summary>
    /// The publish popup confirms first. A project needs a category and a free publish slot
    /// (as on the home page); it is then saved as published and the share popup opens.
    /// </summary>
    public void PublishProject()
    {
        PublishProjectPopup publishProjectPopup = UICreator.Instance.CreateView("Popup/PublishProjectPopup", ViewLayer.PopupLayer, true) as PublishProjectPopup;
        publishProjectPopup.Setup(async () =>
        {
            ProjectData projectData = EngineStatus.currentProjectData;
            if (projectData.category.Count < 1)
            {
                PopupView.ShowSimpleAlarmPopup("Msg/CategoryNotSetting");
                return;
            }
            if (!projectData.isPublish && User.Instance.GetCurrentProjPublishCount() >= User.Instance.GetMaxProjPublishCount())
            {
                PopupView.ShowSimpleAlarmPopup("License/OverMaxProjects");
                return;
            }

            projectData.isPublish = true;
            if (await SaveProjectWithLoading())
            {
                SuccessUploadPopup successUploadPopup = UICreator.Instance.CreateView("Popup/SuccessUploadPopup", ViewLayer.PopupLayer, true) as SuccessUploadPopup;
                successUploadPopup.Setup();
            }
        });
    }

    /// <summary>
    /// Writes the current project to a .valvovex file chosen in the save dialog, after saving the
    /// current scene so the file holds the latest edits.
    /// </summary>
    public void OutputProject()
    {
        ProjectData projectData = EngineStatus.currentProjectData;
        Loading.Instance.ShowSimple();
        new FileBrowser().SaveFilePanel(async (string[] savePath) =>
        {
            try
            {
                LogFile.Instance.WriteLog("Creating ValvovexFile", true);
                await projectFactoryHelper.SaveScene();
                await ValvovexFile.ValvovexFileBuilder.BuildValvovexFile(savePath[0], projectData,
                    DataStorage.Instance.UserResourceData.GetAllData().Select(item => item as ResourceData).ToList(),
                    DataStorage.Instance.TargetData.GetAllData().Select(item => item as TargetData).ToList(),
                    MaterialManager.Instance.materialCatches.Select(item => item.materialData).ToList());
                LogFile.Instance.WriteLog("Create ValvovexFile Down", true);
            }
            catch (Exception e)
            {
                LogFile.Instance.WriteLog(e.Message, true);
                PopupView.ShowSimpleAlarmPopup(e.Message);
            }
            Loading.Instance.Remove();
        }, (string errorMsg) =>
        {
            PopupView.ShowSimpleAlarmPopup(errorMsg);
            Loading.Instance.Remove();
        }, () =>
        {
            Loading.Instance.Remove();
        }, projectData.proj_name.UnicodeToString());
    }

    /// <summary>
    /// A project without proj_id is created on the backend (Editor/CreateProject), which gives
    /// its id; one that has it is updated (Editor/UpdateProjects). Both send the whole project
    /// with its scenes. Gives false when the backend refuses.
    /// </summary>
    async Task<bool> SaveProject()
    {
        ProjectData projectData = EngineStatus.currentProjectData;
        bool isNew = string.IsNullOrEmpty(projectData.proj_id);
        if (isNew && User.Instance.GetCurrentProjSavedCount() >= User.Instance.GetMaxProjSavedCount())
        {
            PopupView.ShowSimpleAlarmPopup("License/OverMaxProjects");
            return false;
        }

        await projectFactoryHelper.SaveScene();
        await TakeSnapshot(projectData);
        projectData.last_update_date = DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", System.Globalization.CultureInfo.InvariantCulture);

        JObject response;
        if (isNew)
        {
            response = await APISender.Instance.AddProjects(projectData.ToJson());
        }
        else
        {
            response = await APISender.Instance.UpdateProjects(User.Instance.ID, new JArray { projectData.ToJson() });
        }
        if (!string.IsNullOrEmpty(response["error"].ToString()))
        {
            PopupView.ShowSimpleAlarmPopup(response["error"].ToString());
            return false;
        }
        if (isNew)
        {
            projectData.proj_id = response["data"]["proj_id"].ToString();
            DataStorage.Instance.ProjectData.AddData(projectData);
        }

        hasSaved = true;
        lastSaveTimer = openTimer;
        return true;
    }

    /// <summary>
    /// ProjectSnapshot answers through a callback, also when the upload fails.
    /// </summary>
    Task TakeSnapshot(ProjectData projectData)
    {
        TaskCompletionSource<bool> done = new TaskCompletionSource<bool>();
        new ProjectSnapshot().Snapshot(projectData, _ => done.TrySetResult(true));
        return done.Task;
    }

    #endregion

    #region Scene

    /// <summary>
    /// Saves the scene being left into its data, then builds the given one. Both scenes keep their
    /// objects in their data.
    /// </summary>
    public async Task SwitchScene(SceneData data)
    {
        await SaveScene();
        ClearScene();
        EngineStatus.currentSceneData = data;
        await GenerateScene();
        EngineStatus.OnSceneTypeChange?.Invoke();
    }

    /// <summary>
    /// Bakes the editor's objects, behaviours, curves and logic into the current scene's data.
    /// </summary>
    public async Task SaveScene()
    {
        await projectFactoryHelper.SaveScene();
    }

    /// <summary>
    /// Rebuilds the scene-type objects (target, ruler, hand) and the skybox and ground shadow from
    /// the current scene's data.
    /// </summary>
    public async Task SwitchSceneType()
    {
        await projectFactoryHelper.SwitchSceneType();
        renderingMain.UpdateSkybox(EngineStatus.currentSceneData.environment);
        renderingMain.ShadowPlane(EngineStatus.currentSceneData);
        scenePanel.UpdateSceneItemObj(EngineStatus.currentSceneData.environment.scene_skybox_res_id);
    }

    /// <summary>
    /// Makes the resource the current scene's skybox; the snapshots of the old one are dropped.
    /// SwitchSceneType then applies it.
    /// </summary>
    public Task UpdateSkybox(ResourceData data)
    {
        SetSkybox(data.res_id);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Makes the device camera the current scene's background.
    /// </summary>
    public Task UpdateSkyboxCam()
    {
        SetSkybox("camera");
        return Task.CompletedTask;
    }

    void SetSkybox(string res_id)
    {
        SceneData.Environment environment = EngineStatus.currentSceneData.environment;
        environment.scene_skybox_res_id = res_id;
        environment.scene_skybox_snapshot_1024 = "";
        environment.scene_skybox_snapshot_2048 = "";
        environment.scene_skybox_snapshot_4096 = "";
    }

    /// <summary>
    /// A scene has one target: the given one is added, or replaces the scene's target in the scene
    /// and in the project. The old target is freed and the new one marked as in use.
    /// </summary>
    public void UpdateTagetData(string target_id)
    {
        SceneData sceneData = EngineStatus.currentSceneData;
        ProjectData projectData = EngineStatus.currentProjectData;
        if (sceneData.target_ids.Count == 0)
        {
            sceneData.target_ids.Add(target_id);
        }
        else
        {
            string oldTargetId = sceneData.target_ids[0];
            if (DataStorage.Instance.TargetData.GetDataById(oldTargetId) is TargetData oldTarget)
            {
                oldTarget.isUse = false;
            }
            projectData.target_ids.Remove(oldTargetId);
            sceneData.target_ids[0] = target_id;
        }
        projectData.target_ids.Add(target_id);
        (DataStorage.Instance.TargetData.GetDataById(target_id) as TargetData).isUse = true;
        leftPanel.RefreshResourceBox(ResourceBox.ResType.Target);
    }

    /// <summary>
    /// The 2D view's sample area, under which dragged module templates are shown.
    /// </summary>
    public RectTransform GetSampler()
    {
        return root2D.sampler;
    }

    /// <summary>
    /// Builds the current scene: background, ground shadow, then the scene's target or guide and
    /// its objects, then hands its logic to the block editor.
    /// </summary>
    async Task GenerateScene()
    {
        renderingMain.UpdateSkybox(EngineStatus.currentSceneData.environment);
        renderingMain.ShadowPlane(EngineStatus.currentSceneData);
        await projectFactoryHelper.GenerateScene((float progress) =>
        {
            Loading.Instance.Modify(progress * 100f, I2.Loc.LocalizationManager.GetTranslation("Msg/ImportingProject"));
        });

        blocklyXml.OnNext(EngineStatus.currentSceneData.blocklyXML);
        isBlocklyEditorShow.OnNext(false);
        headPanel.IsBlocklyEnabled.OnNext(EngineStatus.CurrentViewMode == Mode.Mode3D);
    }

    /// <summary>
    /// Removes the scene's objects from the editor (their data stays in the scene) and empties
    /// the hierarchy; the hierarchy's scene row gets a new scene object.
    /// </summary>
    void ClearScene()
    {
        projectFactoryHelper.RemoveScene();
        leftPanel.Reset();
        leftPanel.GetHierarchy().AddSceneObj();
    }

    #endregion

    #region Hierarchy and objects

    public Hierarchy GetHierarchy()
    {
        return leftPanel.GetHierarchy();
    }

    /// <summary>
    /// Adds the object's row; obj is null while the object is still being made.
    /// </summary>
    public void AddObjectToHierarchy(Mode mode, ObjectData data, GameObject obj = null)
    {
        leftPanel.AddObjectToHierarchy(mode, data, obj);
    }

    /// <summary>
    /// Links the made object to the row added for its data.
    /// </summary>
    public void CombineHierarchyDataWithObject(Mode mode, ObjectData data, GameObject obj)
    {
        leftPanel.CombineHierarchyDataWithObject(mode, data, obj);
    }

    /// <summary>
    /// Adds the object to the current scene's data, so it is saved with the scene.
    /// </summary>
    public void AddObjectToProject(ObjectData data)
    {
        EngineStatus.currentSceneData.objs.Add(data);
    }

    /// <summary>
    /// An object deleted from the editor leaves the scene's data too. Clearing the scene on a
    /// switch does not raise this, so the scene keeps its objects.
    /// </summary>
    void RemoveObjectFromProject(EngineTag tag, bool record)
    {
        EngineStatus.currentSceneData.objs.Remove(tag.ObjectData);
    }

    /// <summary>
    /// Orders the current scene's objects as the hierarchy lists them.
    /// </summary>
    public void ReorderObject(List<string> ids)
    {
        projectFactoryHelper.ReorderObject(EngineStatus.currentSceneData, ids);
    }

    #endregion

    #region Panels

    public void RefreshResourceBox(ResourceBox.ResType type)
    {
        leftPanel.RefreshResourceBox(type);
    }

    /// <summary>
    /// The folder open in the resource box, where a new resource is filed.
    /// </summary>
    public SortData GetResourceBoxCurrentPath()
    {
        return leftPanel.resourceBox.currentParent;
    }

    public ExtentLeftPanel GetExtLeftPanel()
    {
        return leftPanel.GetExtLeftPanel();
    }

    public void ActiveExtInspectorWindowLeft()
    {
        leftPanel.ActiveExtInspectorWindow();
    }

    public void DeactiveExtInspectorWindowLeft()
    {
        leftPanel.DeactiveExtInspectorWindow();
    }

    public void ActiveExtInspectorWindowRight()
    {
        rightPanel.ActiveExtInspectorWindow();
        OnExtentChange?.Invoke(true);
    }

    public void DeactiveExtInspectorWindowRight()
    {
        rightPanel.DeactiveExtInspectorWindow();
        OnExtentChange?.Invoke(false);
    }

    public void ActiveExtInspectorWindowHead()
    {
        headPanel.ActiveExtInspectorWindow();
    }

    public void DeactiveExtInspectorWindowHead()
    {
        headPanel.DeactiveExtInspectorWindow();
    }

    public bool GetActiveExtInspectorWindow()
    {
        return rightPanel.activeExtInspectorWindow;
    }

    /// <summary>
    /// Called while a panel slides: the 2D canvas is fitted again to the space left between the
    /// panels.
    /// </summary>
    public void OnCanvasModeChange()
    {
        root2D.OnCanvasModeChange(EngineStatus.CurrentOrientation);
    }

    #endregion

    /// <summary>
    /// Removes the scene's objects, then the panels (each drops its event subscriptions), the
    /// engine and the rendering set-up.
    /// </summary>
    public override void Dispose()
    {
        EngineObject.OnRemoveItem -= RemoveObjectFromProject;
        blocklyDisposables.Dispose();
        BlocklyUI.Stop();
        projectFactoryHelper.RemoveScene();

        leftPanel.Dispose();
        rightPanel.Dispose();
        headPanel.Dispose();
        scenePanel.Dispose();
        root2D.Dispose();
        engineMain.Dispose();
        renderingMain.Dispose();

        blocklyXml.Dispose();
        isBlocklyEditorShow.Dispose();
    }
}
