/*
 * Drives an editor panel that shows a user's resources as a folder tree and their image targets as
 * a flat list, each in its own virtual scroll, and turns picked or dragged entries into scene
 * objects. The folder tree is a flat, ordered list of sort rows in DataStorage, where each row
 * carries a layer depth and a parent id. resourceItemDatas mirrors that list, pairing each row
 * with its resource, and the scroll shows items by their index into it. Setup must run first: it
 * initialises both lists and subscribes to store updates, which rebuild the mirror, while moves
 * and folder edits rewrite the mirror and push copies back to the store. Object creation follows
 * one pattern: snapshot the hierarchy, add the object, build it through ObjFactory, snapshot
 * again, record both snapshots for undo, then select the object.
 */
using Engine;
using Garmetor.Data;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A MonoBehaviour whose event subscriptions are added in Setup and removed only in Dispose; this
/// class has no OnDestroy, so Dispose has to be called before the component goes away.
/// </summary>
public class ResourceBox : MonoBehaviour
{
    /// <summary>
    /// Raised with the new folder's SortData two frames after AddFolder has stored it.
    /// </summary>
    public Action<SortData> OnAddFolder;
    /// <summary>
    /// Raised after the resource selection flags change, so item views can redraw their selected
    /// state.
    /// </summary>
    public Action UpdateResourceUI;

    public PathItemManager pathItemManager;
    public ResourceFilter resourceFilter;
    public AddResource addResource;

    public GameObject searchNoResource;
    public InfinityScroll infinityScrollResource;
    public Scrollbar resourceSlider;
    /// <summary>
    /// Set inside the scroll's Init callback. RenewSortData fills the scroll only once it is true,
    /// and Update ignores clicks on the resource list until then.
    /// </summary>
    private bool isResourceInit;
    /// <summary>
    /// Virtual top of the folder tree at layer -1, so top-level rows sit at layer 0. Code here
    /// compares it by reference, for example to tell whether the browser is at the top.
    /// </summary>
    private SortData rootSortData;
    /// <summary>
    /// Folder whose direct children are listed. Each place that changes it also sets
    /// addResource.path to its id, so new uploads land in the folder on screen.
    /// </summary>
    public SortData currentParent;
    public Button resDownloadBtn;
    public Button resReloadBtn;
    public Button resDelBtn;
    /// <summary>
    /// Raised after target selection flags change.
    /// </summary>
    public Action UpdateTargetUI;

    public InfinityScroll infinityScrollTarget;
    public Scrollbar targetSlider;
    private bool isTargetInit;

    [SerializeField]
    private List<AbstractResItem> abstractResItems;
    /// <summary>
    /// Mirror of the sort store in store order, each row paired with its resource or with null for
    /// folders. The resource scroll holds indexes into this list, so any reorder must be followed
    /// by a scroll refresh.
    /// </summary>
    private List<ResourceItemData> resourceItemDatas;
    public List<ModuleItem> moduleItems;
    /// <summary>
    /// Rebuilt from the target store on every update, each entry with a fresh SortData used only
    /// for its isSelect flag.
    /// </summary>
    private List<TargetItemData> targetItemDatas;
    public RectTransform selectArea;
    /// <summary>
    /// Added to this GameObject the first time a 3D drop needs it.
    /// </summary>
    public PlanProjector planProjector;
    public Texture2D missingTexture;
    public Texture2D folderTexture;
    private LeftPanel leftPanel;
    /// <summary>
    /// Drag preview under the canvas. It is replaced by CreatePreviewImage and cleared by the
    /// DeletePreviewObj overloads.
    /// </summary>
    public Image previewImage;

    public bool isDragingItem;
    public GameObject templatePrefab;
    /// <summary>
    /// Exists only between OnModuleDragOn and OnModuleDragOff.
    /// </summary>
    private GameObject templateGameObject;

    /// <summary>
    /// Each Init call does nothing unless its scroll is active in the hierarchy, and its flag
    /// limits it to one run. A list hidden at Setup stays empty until InitResource or InitTarget is
    /// called again after it is shown.
    /// </summary>
    public void Setup(LeftPanel _leftPanel)
    {
        leftPanel = _leftPanel;
        InitResource();
        InitTarget();
        moduleItems.ForEach(item => item.SetUp(this));
        addResource.Setup();
        addResource.OnAddFolder += AddFolder;

        resDownloadBtn.onClick.AddListener(DownloadSelectRes);
        resReloadBtn.onClick.AddListener(ResortRes);
        resDelBtn.onClick.AddListener(DelectSelectRes);

        // OnSceneTypeChange is invoked elsewhere in this class with no arguments, so it binds to
        // the parameterless overload. Each event gets whichever UpdateModuleItemUI overload
        // matches its delegate type, and only the Mode overload can open the hint popup.
        EngineStatus.OnModeChange += UpdateModuleItemUI;
        EngineStatus.OnSceneTypeChange += UpdateModuleItemUI;

        // Any change to the sort store rebuilds the resource mirror, and any change to the target
        // store rebuilds the target list.
        DataStorage.Instance.SortData.OnUpdate += UploadSortData;
        DataStorage.Instance.TargetData.OnUpdate += UpdateUserTargets;
    }
    /// <summary>
    /// The template is parented under the mediator's sampler with worldPositionStays false, so it
    /// takes local coordinates there. OnModuleDragOff destroys it, so each drag must call both.
    /// </summary>
    public void OnModuleDragOn()
    {
        templateGameObject = GameObject.Instantiate(templatePrefab);
        templateGameObject.transform.SetParent(leftPanel.mediator.GetSampler(), false);
    }
    public void OnModuleDragOff()
    {
        DestroyImmediate(templateGameObject);
    }
    /// <summary>
    /// The name is lower-cased for the duplicate check, the resource ids and the switch, so
    /// "Point_Card" and "point_card" build the same module. A name matching none of the switch
    /// cases builds object data but creates nothing.
    /// </summary>
    public void TryAddModule(string name)
    {
        // For point_card, scratch_card and coloring_target, any registered module already present
        // blocks the add and shows the localized alarm.
        if (HasModule(name.ToLower()))
        {
            PopupView.ShowSimpleAlarmPopup(I2.Loc.LocalizationManager.GetTranslation("Msg/Module/AnotherModuleContent", false));
            return;
        }
        // Every module starts at the origin with no rotation and unit scale.
        var position = Vector3.zero;

        ObjectData objectData = null;
        // 2D modules are sized to the current orientation's width and height, so they fill the
        // screen area.
        if (EngineStatus.CurrentViewMode == Mode.Mode2D)
        {
            objectData = DataHelper.Instance.GetEmptyObjectData2D(new ResourceData()
            {
                res_id = name.ToLower(),
                main_type = "module",
                sub_type = name.ToLower(),
                res_name = name
            }, position, Quaternion.Euler(Vector3.zero), Vector3.one, new Vector2(EngineStatus.CurrentOrientation.width, EngineStatus.CurrentOrientation.height), Vector3.zero);
        }
        else
        {
            objectData = DataHelper.Instance.GetEmptyObjectData3D(new ResourceData()
            {
                res_id = name.ToLower(),
                main_type = "module",
                sub_type = name.ToLower(),
                res_name = name
            }, position, Quaternion.Euler(Vector3.zero), Vector3.one, Vector3.zero);
        }

        switch (name.ToLower())
        {
            case "point_card":
                // The one default point reads the first target id of the current scene, so the
                // scene needs at least one target. Every call gets a fresh Guid as moduleID.
                objectData.typeAttr.Add("module", new JObject()
                {
                    { "name","point_card" },
                    { "moduleID",Guid.NewGuid().ToString() },
                    { "backgroundID","PointCard_Background" },
                    { "rewardPassword","1234" },
                    { "canRewardPointCount",1 },
                    { "points",new JArray(){
                        new JObject(){
                            {"targetID",EngineStatus.currentSceneData.target_ids[0] },
                            {"rectTransform",new JArray(){
                                new JObject(){
                                    { "position","0,0,0" },
                                    { "rotation","0,0,0,1" },
                                    { "scale","1,1,1" },
                                    { "size_delta","99,99" },
                                    { "simulated_rotation","0,0,0" }
                                }
                            } },
                            { "collectedPointID","PointCard_Point_After" },
                            { "uncollectedPointID","PointCard_Point_Before" }
                        }
                    } },
                    { "rectTransform",new JArray()
                    {
                        new JObject()
                        {
                            { "position","0,0,0" },
                            {"rotation","0,0,0,1" },
                            { "scale","1,1,1" },
                            { "size_delta","720,1280" },
                            { "simulated_rotation","0,0,0" }
                        }
                    } }
                });
                CreateModule(objectData);
                break;
            case "scratch_card":
                // The background's size_delta is the current orientation turned into a string, so
                // it matches the screen. The module starts with one card holding one award at
                // probability 20.0.
                objectData.typeAttr.Add("module", new JObject()
                {
                    { "name","scratch_card" },
                    { "moduleID",Guid.NewGuid().ToString() },
                    { "backgroundID","ScratchCard_Background" },
                    { "bRectTransform",new JArray(){
                        new JObject(){
                            { "position","0,0,0" },
                            { "rotation","0,0,0,1" },
                            { "scale","1,1,1" },
                            { "size_delta",new Vector2(EngineStatus.CurrentOrientation.width,EngineStatus.CurrentOrientation.height).AsString() },
                            { "simulated_rotation","0,0,0" }
                        }
                    } },
                    { "cards",new JArray(){
                        new JObject(){
                            {"image_url","" },
                            {"sRectTransform",new JArray(){
                                new JObject(){
                                    { "position","0,-258,0" },
                                    { "rotation","0,0,0,1" },
                                    { "scale","1,1,1" },
                                    { "size_delta","528,504" },
                                    { "simulated_rotation","0,0,0" }
                                }
                            } },
                            { "awards",new JArray()
                            {
                                new JObject()
                                {
                                     { "image_url","" },
                                     { "scaleType","Fit" },
                                     { "probability",20.0 }
                                }
                            } }
                        }
                    } },
                    { "rewardPassword","1234" },
                    { "allowRetry",false }
                });
                CreateModule(objectData);
                break;
            case "quiz":
                // Quiz creation waits for the trigger popup. The closure captures objectData and
                // calls CreateModule only when the popup's callback runs, so a popup closed
                // without that callback creates nothing.
                var popup = UICreator.Instance.CreateView("Popup/QuizTriggerPopup", ViewLayer.TopLayer, true) as QuizTriggerPopup;
                popup.Setup(null, (trigger) =>
                {
                    objectData.typeAttr.Add("module", new JObject()
                    {
                        { "name","quiz" },
                        { "trigger",trigger },
                        { "score_type","Off" },
                        { "timer_type","Off" },
                        { "total_time",0 },
                        { "allow_retry",false },
                        { "force_login",false },
                        { "total_score",0 },
                        { "subject_name","Quiz" },
                        { "show_start_popup",true },
                        { "show_end_popup",true },
                        { "question_list",new JArray() },
                        { "display_order_list",new JArray() }
                    });
                    CreateModule(objectData);
                });
                break;
        }
    }
    /// <summary>
    /// Loading stays on screen from the first step to the last. The undo record pairs a
    /// before-snapshot that names only the new object's id with an after-snapshot holding the
    /// object's full JSON.
    /// </summary>
    public async void CreateModule(ObjectData objectData)
    {
        Loading.Instance.ShowSimple();
        var preSortJSON = this.leftPanel.hierarchy.HierarchyItemToJSON();
        preSortJSON.Add("PreObjs", new JArray() { new JObject() { { "id", objectData.generalAttr.obj_id } } });
        // The hierarchy entry is added before any GameObject exists, with null.
        // CombineHierarchyDataWithObject binds it after the factory has built the object.
        this.leftPanel.AddObjectToHierarchy(EngineStatus.CurrentViewMode == Mode.Mode2D ? Mode.Mode2D : Mode.Mode3D, objectData, null);
        GameObject obj = new GameObject();
        await ObjFactory.Instance.Create(objectData, obj);
        // Unity's overloaded == reports a destroyed GameObject as null, so this branch catches an
        // object destroyed during creation. The hierarchy, project and undo steps below still run
        // in either case.
        if (obj == null)
            LogFile.Instance.WriteLog("Object Create Failed", true);
        else
            EngineObject.AddEngineTag(obj, objectData, EngineStatus.CurrentViewMode == Mode.Mode2D ? ObjectType.Type2D : ObjectType.Type3D);
        this.leftPanel.CombineHierarchyDataWithObject(EngineStatus.CurrentViewMode == Mode.Mode2D ? Mode.Mode2D : Mode.Mode3D, objectData, obj);
        this.leftPanel.AddObjectToProject(objectData);
        var aftSortJSON = this.leftPanel.hierarchy.HierarchyItemToJSON();
        aftSortJSON.Add("AftObjs", new JArray() { objectData.ToJson() });
        EngineUndoHelper.RecordExist(new EngineUndoHelper.ModifyCatch() { obj = null, preJSON = preSortJSON, aftJSON = aftSortJSON });
        if (EngineSelection.Objects != new List<GameObject>() { obj })
            EngineUndoHelper.RecordSelection(EngineSelection.Objects, new List<GameObject>() { obj });
        // The selection is replaced by the new object alone.
        EngineSelection.Objects = new List<GameObject>() { obj };
        Loading.Instance.Remove();
    }
    /// <summary>
    /// The mode argument is ignored and EngineStatus is read instead. With tips turned off, the
    /// hint opens in 3D when there is at least one 3D hierarchy item, or at least two in a "vr"
    /// scene, and in 2D when there is at least one 2D item. Example: a vr scene with one 3D item
    /// gets no hint.
    /// </summary>
    public void UpdateModuleItemUI(Mode mode)
    {
        var is3D = EngineStatus.CurrentViewMode == Mode.Mode3D;
        moduleItems.ForEach(item => item.SetActive(is3D, EngineStatus.currentSceneData.info.type));

        // editor_config must hold a boolean "show_tips", because the value is cast straight to
        // bool.
        if (!(bool)User.Instance.userData.editor_config["show_tips"])
        {
            if (is3D && (leftPanel.hierarchy.hierarchyItemDatas3D.Count > 0 && EngineStatus.currentSceneData.info.type != "vr" || leftPanel.hierarchy.hierarchyItemDatas3D.Count > 1 && EngineStatus.currentSceneData.info.type == "vr"))
            {
                UICreator.Instance.CreateView("Utility/StandardUI/Hint", ViewLayer.PopupLayer, true);
            }
            else if (!is3D && leftPanel.hierarchy.hierarchyItemDatas2D.Count > 0)
            {
                UICreator.Instance.CreateView("Utility/StandardUI/Hint", ViewLayer.PopupLayer, true);
            }
        }
    }
    /// <summary>
    /// Used for scene-type changes. It refreshes only the module items' visibility and never opens
    /// the hint.
    /// </summary>
    public void UpdateModuleItemUI()
    {
        var is3D = EngineStatus.CurrentViewMode == Mode.Mode3D;
        moduleItems.ForEach(item => item.SetActive(is3D, EngineStatus.currentSceneData.info.type));
    }
    /// <summary>
    /// Unknown names fall back to the enum's zero value before the switch. Each of the three listed
    /// types checks only whether any registered module exists, not whether one of the same type
    /// does.
    /// </summary>
    private bool HasModule(string moduleName)
    {
        return (ModuleType)(System.Enum.IsDefined(typeof(ModuleType), moduleName) ? System.Enum.Parse(typeof(ModuleType), moduleName) : 0) switch
        {
            ModuleType.point_card => Garmetor.Module.ModuleRegister.Instance.GetModuleBaseCount() > 0,
            ModuleType.scratch_card => Garmetor.Module.ModuleRegister.Instance.GetModuleBaseCount() > 0,
            ModuleType.coloring_target => Garmetor.Module.ModuleRegister.Instance.GetModuleBaseCount() > 0,
            _ => false,
        };
    }
    #region Resource
    /// <summary>
    /// The scroll calls the lambda once its own setup is done. Everything that needs the scroll,
    /// including the first fill and the path bar, happens inside the lambda.
    /// </summary>
    public void InitResource()
    {
        if (infinityScrollResource.gameObject.activeInHierarchy && !isResourceInit)
        {
            infinityScrollResource.Init(() =>
            {
                // A new root every time, and currentParent points at it, so the browser opens at
                // the top level.
                rootSortData = new SortData() { layer = -1, name = "PathRoot" };
                currentParent = rootSortData;
                addResource.path = currentParent.id;
                // The flag is set before RenewSortData so that call repopulates the scroll, not
                // just the mirror.
                isResourceInit = true;
                RenewSortData();
                pathItemManager.GenerateRootPathObject(rootSortData, EnterFolder);

                // One callback changes the type filter and keeps the current name filter; the
                // other changes the name and keeps the type filters.
                resourceFilter.Setup((main_type, sub_type) =>
                {
                    Search(main_type, sub_type, resourceFilter.filterName);
                }, (pharse) =>
                {
                    Search(resourceFilter.filterMainType, resourceFilter.filterSubType, pharse);
                });
            });
        }
    }
    /// <summary>
    /// Like InitResource: runs once, only while the target scroll is active, and fills the list
    /// from inside the Init callback.
    /// </summary>
    public void InitTarget()
    {
        if (infinityScrollTarget.gameObject.activeInHierarchy && !isTargetInit)
        {
            infinityScrollTarget.Init(() =>
            {
                isTargetInit = true;
                UpdateUserTargets();
            });
        }
    }
    /// <summary>
    /// Rebuilds the mirror in sort-store order. Each row is paired with the resource that has the
    /// same id, and rows whose resource has show set to false are dropped. Folders and any row
    /// without a resource keep res null.
    /// </summary>
    private void RenewSortData()
    {
        resourceItemDatas = new List<ResourceItemData>();
        List<ResourceData> resourceDatas = DataStorage.Instance.UserResourceData.GetAllData().Select(item => item as ResourceData).ToList();
        List<ResourceItemData> removeSort = new List<ResourceItemData>();
        DataStorage.Instance.SortData.GetAllData().ForEach(item => resourceItemDatas.Add(new ResourceItemData() { sort = item as SortData }));
        resourceItemDatas.ForEach(item =>
        {
            // Find returns the first resource with a matching id, or null.
            item.res = resourceDatas.Find(ritem => ritem.res_id == item.sort.id);
            if (item.res != null && !item.res.show)
            {
                removeSort.Add(item);
            }
        });
        // Removal happens after the ForEach, because a List may not be changed while ForEach walks
        // it.
        foreach (ResourceItemData item in removeSort)
        {
            resourceItemDatas.Remove(item);
        }
        if (isResourceInit)
        {
            infinityScrollResource.RemoveAllItem();
            List<int> idxList = new List<int>();
            foreach (ResourceItemData item in resourceItemDatas)
            {
                // Only direct children of currentParent are listed, by their index in the mirror.
                // Example: with currentParent as root, rows of layer 0 whose parent equals the
                // root id appear, and deeper rows do not.
                if (item.sort.parent == currentParent.id)
                {
                    idxList.Add(resourceItemDatas.IndexOf(item));
                }
            }
            infinityScrollResource.AddItemWithIndex(idxList);
            // The no-result image is always hidden here, even when the folder is empty.
            SwitchNoResultImage(false);
        }
    }
    /// <summary>
    /// Called for every sort-store update. The scroll position is read before the rebuild resets
    /// it.
    /// </summary>
    private void UploadSortData()
    {
        var sliderValue = resourceSlider.value;
        RenewSortData();
        if (!DataHelper.Instance.isIniting)
        {
            // The slider is restored one frame later, after the scroll has laid out its new items.
            // During DataHelper's initial load, neither the slider nor the filter is touched.
            StartCoroutine(WaitForUIUpdate(() => resourceSlider.value = sliderValue));
            resourceFilter.Reset();
        }
    }
    /// <summary>
    /// Yields one frame, then runs the callback. It is used to act after UI layout has caught up.
    /// </summary>
    private IEnumerator WaitForUIUpdate(Action callback)
    {
        yield return null;
        callback();
    }
    /// <summary>
    /// ResType.All refreshes both lists; the other values refresh one.
    /// </summary>
    public void RefreshResourceBox(ResType type = ResType.All)
    {
        if (type == ResType.All || type == ResType.Resourece)
            UpdateUserResources();
        if (type == ResType.All || type == ResType.Target)
            UpdateUserTargets();
    }
    /// <summary>
    /// Reconciles the sort store with the resource store, and does nothing while DataHelper is
    /// still loading. Sort rows of files whose resource is gone are removed, and each resource
    /// without a row gets a new row. UploadSortData then runs once, only if anything changed.
    /// </summary>
    private void UpdateUserResources()
    {
        if (DataHelper.Instance.isIniting)
        {
            return;
        }
        CheckResourceMapping(out List<ResourceData> newResourceData, out List<SortData> removeSortData);
        if (removeSortData.Count > 0)
        {
            List<UnitData> removeSort = new List<UnitData>(removeSortData);
            DataStorage.Instance.SortData.RemoveDatas(removeSort, false);
        }
        var dataSource = new List<UnitData>();
        foreach (ResourceData data in newResourceData)
        {
            // A resource with no path goes to the top level, at layer 0.
            if (string.IsNullOrEmpty(data.path))
            {
                var path = new SortData
                {
                    id = data.res_id,
                    name = data.res_name.UnicodeToString(),
                    layer = rootSortData.layer + 1,
                    parent = rootSortData.id
                };
                dataSource.Add(path);
            }
            else
            {
                // Takes the first stored row whose id equals the resource's path. If none matches,
                // the resource falls back to the top level below.
                SortData parentFolder = null;
                foreach (UnitData unit in DataStorage.Instance.SortData.GetAllData())
                {
                    if ((unit as SortData).id == data.path)
                    {
                        parentFolder = unit as SortData;
                        break;
                    }
                }
                if (parentFolder != null)
                {
                    var path = new SortData
                    {
                        id = data.res_id,
                        name = data.res_name.UnicodeToString(),
                        layer = parentFolder.layer + 1,
                        parent = parentFolder.id
                    };
                    dataSource.Add(path);
                }
                else
                {
                    var path = new SortData
                    {
                        id = data.res_id,
                        name = data.res_name.UnicodeToString(),
                        layer = rootSortData.layer + 1,
                        parent = rootSortData.id
                    };
                    dataSource.Add(path);
                }
            }
        }

        // Each new row is inserted just after its parent's row, using GetParentOffset + 1. A row
        // with an empty parent id is inserted at the end of the store instead.
        if (dataSource.Count > 0)
        {
            foreach (SortData data in dataSource)
            {
                if (!string.IsNullOrEmpty(data.parent))
                {
                    foreach (UnitData unit in DataStorage.Instance.SortData.GetAllData())
                    {
                        if ((unit as SortData).id == data.parent)
                        {
                            DataStorage.Instance.SortData.InsertData(GetParentOffset((unit as SortData)) + 1, data, false);
                            break;
                        }
                    }
                }
                else
                    DataStorage.Instance.SortData.InsertData(GetParentOffset(rootSortData) + 1, data, false);
            }
        }
        if (removeSortData.Count > 0 || dataSource.Count > 0)
            UploadSortData();
    }
    /// <summary>
    /// newResourceData gets each resource with no sort row of the same id. removeSortData gets each
    /// non-folder row with no resource of the same id. Folder rows are never removed here, since
    /// they have no resource.
    /// </summary>
    private void CheckResourceMapping(out List<ResourceData> newResourceData, out List<SortData> removeSortData)
    {
        List<ResourceData> resourceUnitDatas = new List<ResourceData>();
        DataStorage.Instance.UserResourceData.GetAllData().ForEach(item => resourceUnitDatas.Add(item as ResourceData));
        List<SortData> sortUnitDatas = new List<SortData>();
        DataStorage.Instance.SortData.GetAllData().ForEach(item => sortUnitDatas.Add(item as SortData));

        newResourceData = new List<ResourceData>();
        removeSortData = new List<SortData>();
        foreach (ResourceData res in resourceUnitDatas)
        {
            bool match = false;
            foreach (SortData sort in sortUnitDatas)
            {
                if (res.res_id == sort.id)
                {
                    match = true;
                    break;
                }
            }
            if (!match)
                newResourceData.Add(res);
        }
        foreach (SortData sort in sortUnitDatas)
        {
            bool match = false;
            if (sort.isFolder)
            {
                match = true;
            }
            else
            {
                foreach (ResourceData res in resourceUnitDatas)
                {
                    if (res.res_id == sort.id)
                    {
                        match = true;
                        break;
                    }
                }
            }
            if (!match)
                removeSortData.Add(sort);
        }
    }
    /// <summary>
    /// For the root it returns the last index, so callers inserting at +1 append. For any other
    /// row, the scan starts at the row itself, whose layer equals its own, so it stops at once and
    /// returns that row's index; callers then insert directly after it as its first child. Example:
    /// rows [A(0), B(1, in A), C(0)]; the result for A is 0, so a new child goes to index 1, before
    /// B.
    /// </summary>
    private int GetParentOffset(SortData sortData)
    {
        if (sortData == rootSortData)
            return DataStorage.Instance.SortData.GetAllData().Count - 1;
        else
        {
            List<SortData> sortUnitDatas = new List<SortData>();
            DataStorage.Instance.SortData.GetAllData().ForEach(item => sortUnitDatas.Add(item as SortData));
            int index = sortUnitDatas.FindIndex(item => item.id == sortData.id);
            for (; index < sortUnitDatas.Count; index++)
            {
                if (sortUnitDatas[index].layer <= sortData.layer)
                    break;
            }
            return index;
        }
    }
    /// <summary>
    /// Every rebuild makes new SortData entries, so any target selection is cleared. The slider
    /// value is read before the scroll is emptied.
    /// </summary>
    private void UpdateUserTargets()
    {
        targetItemDatas = new List<TargetItemData>();
        DataStorage.Instance.TargetData.GetAllData().ForEach(item => targetItemDatas.Add(new TargetItemData() { res = item as TargetData, sort = new SortData() }));
        var sliderValue = targetSlider.value;
        if (isTargetInit)
        {
            infinityScrollTarget.RemoveAllItem();
            List<int> idxList = new List<int>();
            foreach (TargetItemData item in targetItemDatas)
            {
                // Targets are not nested, so the indexes are simply 0 to count-1, in store order.
                idxList.Add(idxList.Count);
            }
            infinityScrollTarget.AddItemWithIndex(idxList);
            StartCoroutine(WaitForUIUpdate(() => targetSlider.value = sliderValue));
        }
    }
    /// <summary>
    /// Maps a scroll index back to its mirror row. An index past the end gives null.
    /// </summary>
    public ResourceItemData GetResourceItemData(int id)
    {
        if (id < resourceItemDatas.Count)
            return resourceItemDatas[id];
        return null;
    }

    /// <summary>
    /// Same lookup for the target list.
    /// </summary>
    public TargetItemData GetTargetItemData(int id)
    {
        if (id < targetItemDatas.Count)
            return targetItemDatas[id];
        return null;
    }
    /// <summary>
    /// No folder can be created inside the three default folders. The name is made from every row's
    /// name in the mirror, across all folders, not only the current one.
    /// </summary>
    public void AddFolder()
    {
        if (currentParent.id == "default_resource_folder" || currentParent.id == "default_resource_3D_folder" || currentParent.id == "default_resource_2D_folder")
            return;
        List<string> names = new List<string>();
        foreach (ResourceItemData item in resourceItemDatas)
        {
            names.Add(item.sort.name);
        }
        var folder = new SortData()
        {
            id = Guid.NewGuid().ToString(),
            name = names.ToArray().DefaultName("Resource/NewFolder".Localize()),
            layer = currentParent.layer + 1,
            isFolder = true,
            parent = currentParent.id
        };
        // The scroll is reset to the top before the store changes.
        resourceSlider.value = 0;
        // Inserted directly after the current folder's row, or at the end when the current folder
        // is the root.
        DataStorage.Instance.SortData.InsertData(GetParentOffset(currentParent) + 1, folder, true);
        var folderArray = new JArray();
        DataStorage.Instance.SortData.GetAllData().ForEach(item =>
        {
            var sort = item as SortData;
            folderArray.Add(sort.ToJson());
        });
        // The full sort store is sent to ResourceSortManager as JSON, not only the new folder.
        ResourceSortManager.Instance.UpdateSortTable(folderArray);
        // Two nested one-frame waits delay OnAddFolder by two frames after the insert.
        StartCoroutine(WaitForUIUpdate(() =>
        {
            StartCoroutine(WaitForUIUpdate(() =>
            {
                OnAddFolder?.Invoke(folder);
            }));
        }));
    }

    /// <summary>
    /// Builds a drag preview directly under the nearest parent canvas. Files use their sort
    /// thumbnail, or missingTexture when there is none, and folders use folderTexture.
    /// </summary>
    public void CreatePreviewImage(TargetItemData data)
    {
        if (previewImage == null)
            Destroy(previewImage);
        GameObject gameObject = new GameObject() { name = "DraggableItemPreviewImage" };
        LayoutElement layoutElement = gameObject.AddComponent<LayoutElement>();
        // ignoreLayout keeps any layout group on the canvas from placing the preview.
        layoutElement.ignoreLayout = true;
        gameObject.transform.SetParent(this.gameObject.GetComponentInParent<Canvas>().transform);
        var image = gameObject.AddComponent<Image>();
        Texture2D texture;
        if (!data.sort.isFolder)
        {
            if (data.sort.tex != null)
                texture = data.sort.tex;
            else
                texture = missingTexture;
        }
        else
            texture = folderTexture;
        Sprite newSprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
        image.sprite = newSprite;
        // The sprite is drawn at 70% opacity.
        image.color = new Color(1, 1, 1, 0.7f);
        // With raycasts off, the preview does not block drop targets under the pointer.
        image.raycastTarget = false;
        RectTransform parentRect = GetComponent<RectTransform>();
        RectTransform rectTransform = image.GetComponent<RectTransform>();
        // The preview copies this panel's anchorMax into both anchors and into the
        // anchoredPosition. SetPosToMouse then moves it, and it is drawn at 64 by 64 pixels.
        rectTransform.anchorMax = parentRect.anchorMax;
        rectTransform.anchorMin = parentRect.anchorMax;
        rectTransform.anchoredPosition = parentRect.anchorMax;
        rectTransform.sizeDelta = new Vector2(64, 64);
        previewImage = image;
    }
    /// <summary>
    /// Same as the TargetItemData overload, but for a resource row.
    /// </summary>
    public void CreatePreviewImage(ResourceItemData data)
    {
        if (previewImage == null)
            Destroy(previewImage);
        GameObject gameObject = new GameObject() { name = "DraggableItemPreviewImage" };
        LayoutElement layoutElement = gameObject.AddComponent<LayoutElement>();
        layoutElement.ignoreLayout = true;
        gameObject.transform.SetParent(this.gameObject.GetComponentInParent<Canvas>().transform);
        var image = gameObject.AddComponent<Image>();
        Texture2D texture;
        if (!data.sort.isFolder)
        {
            if (data.sort.tex != null)
                texture = data.sort.tex;
            else
                texture = missingTexture;
        }
        else
            texture = folderTexture;
        Sprite newSprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
        image.sprite = newSprite;
        image.color = new Color(1, 1, 1, 0.7f);
        image.raycastTarget = false;
        RectTransform parentRect = GetComponent<RectTransform>();
        RectTransform rectTransform = image.GetComponent<RectTransform>();
        rectTransform.anchorMax = parentRect.anchorMax;
        rectTransform.anchorMin = parentRect.anchorMax;
        rectTransform.anchoredPosition = parentRect.anchorMax;
        rectTransform.sizeDelta = new Vector2(64, 64);
        previewImage = image;
    }
    /// <summary>
    /// Same preview, built from a given texture with no folder or missing-texture choice.
    /// </summary>
    public void CreatePreviewImage(Texture2D texture)
    {
        if (previewImage == null)
            Destroy(previewImage);
        GameObject gameObject = new GameObject() { name = "DraggableItemPreviewImage" };
        LayoutElement layoutElement = gameObject.AddComponent<LayoutElement>();
        layoutElement.ignoreLayout = true;
        gameObject.transform.SetParent(this.gameObject.GetComponentInParent<Canvas>().transform);
        var image = gameObject.AddComponent<Image>();
        Sprite newSprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
        image.sprite = newSprite;
        image.color = new Color(1, 1, 1, 0.7f);
        image.raycastTarget = false;
        RectTransform parentRect = GetComponent<RectTransform>();
        RectTransform rectTransform = image.GetComponent<RectTransform>();
        rectTransform.anchorMax = parentRect.anchorMax;
        rectTransform.anchorMin = parentRect.anchorMax;
        rectTransform.anchoredPosition = parentRect.anchorMax;
        rectTransform.sizeDelta = new Vector2(64, 64);
        previewImage = image;
    }
    /// <summary>
    /// Moves the preview to the mouse's screen position. Called repeatedly while dragging.
    /// </summary>
    public void SetPosToMouse()
    {
        if (previewImage != null)
            previewImage.rectTransform.position = Input.mousePosition;
    }
    /// <summary>
    /// Ends a resource drag. It removes the preview, then creates one scene object for each
    /// selected row, in mirror order. A folder drop creates nothing, because the loop takes rows
    /// only when the dragged item is not a folder.
    /// </summary>
    public async void DeletePreviewObj(ResourceItemData data)
    {
        if (previewImage != null)
        {
            // The sprite made by Sprite.Create is destroyed for files only; for folders only the
            // GameObject is removed.
            if (!data.sort.isFolder)
                DestroyImmediate(previewImage.sprite);
            Destroy(previewImage.gameObject);
            previewImage = null;
        }
        Loading.Instance.ShowSimple();
        var resourceItems = new List<ResourceItemData>();
        foreach (ResourceItemData item in resourceItemDatas)
        {
            if (item.sort.isSelect && !data.sort.isFolder)
            {
                resourceItems.Add(item);
                if (planProjector == null)
                {
                    planProjector = gameObject.AddComponent<PlanProjector>();
                    planProjector.Setup(Camera.main);
                }
                // The projector is created on first use and deactivated before any object is
                // placed.
                planProjector.Active(false);
            }
        }
        foreach (var item in resourceItems)
        {
            // Only two targets create anything: a 3D object when the pointer is over the main
            // window in 3D mode, and a 2D object over the UGUI window in 2D mode. Objects are
            // awaited one at a time, and any other window or mode pairing creates nothing.
            if (EngineStatus.CurrentHoverWindow == Window.Main && EngineStatus.CurrentViewMode == Mode.Mode3D)
            {
                await Create3DObj(item);
            }
            else if (EngineStatus.CurrentHoverWindow == Window.UGUI && EngineStatus.CurrentViewMode == Mode.Mode2D)
            {
                await Create2DObj(item);
            }
        }
        Loading.Instance.Remove();
    }
    /// <summary>
    /// Ends a target drag by removing the preview only. No object is created.
    /// </summary>
    public void DeletePreviewObj(TargetItemData data)
    {
        if (previewImage != null)
        {
            if (!data.sort.isFolder)
                DestroyImmediate(previewImage.sprite);
            Destroy(previewImage.gameObject);
            previewImage = null;
        }
    }
    /// <summary>
    /// Removes the preview and its sprite regardless of item type.
    /// </summary>
    public void DeletePreviewObj()
    {
        if (previewImage != null)
        {
            DestroyImmediate(previewImage.sprite);
            Destroy(previewImage.gameObject);
            previewImage = null;
        }
    }
    /// <summary>
    /// In single mode only the clicked row stays selected, and multiple mode adds the clicked row.
    /// In range mode, endIndex becomes the last selected row before the clicked one, or, if there
    /// is none, the first selected row after it, and the loop stops once both ends are known.
    /// Example: rows 1 and 3 selected, click row 6: endIndex is 3, and the range fills from 3 to 6.
    /// </summary>
    public void SelectItem(ResourceItemData data)
    {
        int endIndex = -1, startIndex = -1;
        foreach (ResourceItemData item in resourceItemDatas)
        {
            if (EngineStatus.SelectMode == EngineSelectMode.single)
                item.sort.isSelect = item == data;
            else if (EngineStatus.SelectMode == EngineSelectMode.multiple)
            {
                if (item == data)
                    item.sort.isSelect = true;
            }
            else if (EngineStatus.SelectMode == EngineSelectMode.range)
            {
                if (item == data)
                {
                    startIndex = resourceItemDatas.IndexOf(data);
                    item.sort.isSelect = true;
                }
                else if (startIndex == -1 || endIndex == -1)
                {
                    if (item.sort.isSelect)
                        endIndex = resourceItemDatas.IndexOf(item);
                }

                if (startIndex != -1 && endIndex != -1)
                    break;
            }
        }

        if (EngineStatus.SelectMode == EngineSelectMode.range)
        {
            if (startIndex != -1 && endIndex != -1)
            {
                var i1 = startIndex < endIndex ? startIndex : endIndex;
                var i2 = endIndex < startIndex ? startIndex : endIndex;
                // The shown rows from i1 up to but not including i2 are set. Both ends are already
                // selected, so only the rows between them need setting. Example: anchor at 2 and
                // click at 5 sets the shown ones of rows 2, 3 and 4.
                infinityScrollResource.GetIdList().Where(id => id >= i1 && id < i2).ToList().ForEach(id => resourceItemDatas[id].sort.isSelect = true);
            }
        }

        // Delete needs any selected row, and download needs a selected row that is not a folder.
        resDelBtn.interactable = resourceItemDatas.Where(item => item.sort.isSelect).ToList().Count > 0;
        resDownloadBtn.interactable = resourceItemDatas.Where(item => item.sort.isSelect && !item.sort.isFolder).ToList().Count > 0;

        UpdateResourceUI?.Invoke();
    }
    /// <summary>
    /// Target selection is always single.
    /// </summary>
    public void SelectItem(TargetItemData data)
    {
        foreach (TargetItemData item in targetItemDatas)
        {
            item.sort.isSelect = item == data;
        }
        UpdateTargetUI?.Invoke();
    }
    /// <summary>
    /// The argument is unused. Only the button states are refreshed from the flags.
    /// </summary>
    public void DeselectItem(ResourceItemData data)
    {
        resDelBtn.interactable = resourceItemDatas.Where(item => item.sort.isSelect).ToList().Count > 0;
        resDownloadBtn.interactable = resourceItemDatas.Where(item => item.sort.isSelect && !item.sort.isFolder).ToList().Count > 0;
    }
    /// <summary>
    /// Both buttons here count any selected row, folders included.
    /// </summary>
    public void DeselectItem()
    {
        resDelBtn.interactable = resourceItemDatas.Where(item => item.sort.isSelect).ToList().Count > 0;
        resDownloadBtn.interactable = resourceItemDatas.Where(item => item.sort.isSelect).ToList().Count > 0;
    }
    public void DeselectItem(TargetItemData data)
    {
    }
    /// <summary>
    /// Hands the target's id to the left panel. Nothing else in this class is touched.
    /// </summary>
    public void CreateTarget(TargetItemData data)
    {
        leftPanel.UpdateTagetData(data.res.target_id);
    }
    /// <summary>
    /// Makes sure the projector exists and is deactivated before Create3DObj reads from it.
    /// </summary>
    public async Task CreateDragDrop3DObj(ResourceItemData data)
    {
        if (planProjector == null)
        {
            planProjector = gameObject.AddComponent<PlanProjector>();
            planProjector.Setup(Camera.main);
        }
        planProjector.Active(false);
        await Create3DObj(data);
    }
    /// <summary>
    /// Spherical images and videos do not become objects: they replace the skybox and clear the
    /// selection. Any other resource becomes a 3D object, built with the same undo-recorded
    /// sequence as CreateModule.
    /// </summary>
    public async Task Create3DObj(ResourceItemData data)
    {
        if (data.res.main_type != "spherical_image" && data.res.main_type != "spherical_video")
        {
            Vector3 position = Vector3.zero;
            // With the projector option on, the object goes to the projected point, which needs
            // planProjector set. Otherwise it goes to the origin.
            if (HyperComment.Instance.objectProjector)
            {
                position = planProjector.GetProjectPoint();
            }
            ObjectData objectData = DataHelper.Instance.GetEmptyObjectData3D(data.res, position, Quaternion.Euler(Vector3.zero), Vector3.one, Vector3.zero);
            var preSortJSON = this.leftPanel.hierarchy.HierarchyItemToJSON();
            preSortJSON.Add("PreObjs", new JArray() { new JObject() { { "id", objectData.generalAttr.obj_id } } });
            this.leftPanel.AddObjectToHierarchy(Mode.Mode3D, objectData, null);
            GameObject obj = new GameObject();
            await ObjFactory.Instance.Create(objectData, obj);
            if (obj == null)
                LogFile.Instance.WriteLog("Object Create Failed", true);
            else
                EngineObject.AddEngineTag(obj, objectData, ObjectType.Type3D);
            this.leftPanel.CombineHierarchyDataWithObject(Mode.Mode3D, objectData, obj);
            this.leftPanel.AddObjectToProject(objectData);
            var aftSortJSON = this.leftPanel.hierarchy.HierarchyItemToJSON();
            aftSortJSON.Add("AftObjs", new JArray() { objectData.ToJson() });
            EngineUndoHelper.RecordExist(new EngineUndoHelper.ModifyCatch() { obj = null, preJSON = preSortJSON, aftJSON = aftSortJSON });
            if (EngineSelection.Objects != new List<GameObject>() { obj })
                EngineUndoHelper.RecordSelection(EngineSelection.Objects, new List<GameObject>() { obj });
            EngineSelection.Objects = new List<GameObject>() { obj };
            // Same hint rule as UpdateModuleItemUI for 3D: at least one 3D item, or at least two
            // in a vr scene, with tips off.
            if (!(bool)User.Instance.userData.editor_config["show_tips"] && (leftPanel.hierarchy.hierarchyItemDatas3D.Count > 0 && EngineStatus.currentSceneData.info.type != "vr" || leftPanel.hierarchy.hierarchyItemDatas3D.Count > 1 && EngineStatus.currentSceneData.info.type == "vr"))
                UICreator.Instance.CreateView("Utility/StandardUI/Hint", ViewLayer.PopupLayer, true);
        }
        else//背景部分不是合法的gameobject
        {
            // The selection is cleared and recorded for undo before the skybox changes.
            if (EngineSelection.Objects != new List<GameObject>())
                EngineUndoHelper.RecordSelection(EngineSelection.Objects, new List<GameObject>());
            EngineSelection.Objects = new List<GameObject>();
            UpdateSkybox(data.res);
        }
    }

    /// <summary>
    /// WebView needs the object-behaviour entitlement, or the payment bypass flag; otherwise the
    /// subscription popup opens. An existing web view only triggers a warning, and a second one is
    /// still added.
    /// </summary>
    public void CreateAbsObj(AbstractResItem.AbstractResType abstractResType)
    {
        switch (abstractResType)
        {
            case AbstractResItem.AbstractResType.Light:
                AddLight();
                break;
            case AbstractResItem.AbstractResType.Text:
                AddText();
                break;
            case AbstractResItem.AbstractResType.Curve:
                AddCurve();
                break;
            case AbstractResItem.AbstractResType.WebView:
                if (!IsEnableObjBehav())
                {
                    CreateSubscriptionPop();
                    return;
                }
                if (HasWebView())
                {
                    PopupView.ShowSimpleAlarmPopup("Msg/WebViewOverSize");
                }
                AddWebView();
                break;
            default:
                break;
        }
        // The Add methods are async void and return at their first await, so this hint check runs
        // before the new object is in the hierarchy. It checks only 3D counts, whatever the view
        // mode.
        if (!(bool)User.Instance.userData.editor_config["show_tips"])
            if (leftPanel.hierarchy.hierarchyItemDatas3D.Count > 0 && EngineStatus.currentSceneData.info.type != "vr" || leftPanel.hierarchy.hierarchyItemDatas3D.Count > 1 && EngineStatus.currentSceneData.info.type == "vr")
            {
                UICreator.Instance.CreateView("Utility/StandardUI/Hint", ViewLayer.PopupLayer, true);
            }
    }

    /// <summary>
    /// Uses the built-in "Text" resource. In 3D it is placed like Create3DObj; in 2D it goes at the
    /// mouse.
    /// </summary>
    private async void AddText()
    {
        Loading.Instance.ShowSimple();
        var resource = DataStorage.Instance.UserResourceData.GetDataById("Text") as ResourceData;
        ObjectData objectData;
        if (EngineStatus.CurrentViewMode == Engine.Mode.Mode3D)
        {
            Vector3 position = Vector3.zero;
            if (HyperComment.Instance.objectProjector)
            {
                position = planProjector.GetProjectPoint();
            }
            objectData = DataHelper.Instance.GetEmptyObjectData3D(resource, position, Quaternion.Euler(Vector3.zero), Vector3.one, Vector3.zero);
        }
        else
        {
            // Passing a null camera converts the mouse position as for a Screen Space Overlay
            // canvas.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(EngineObject.root2D.GetComponent<RectTransform>(), Input.mousePosition, null, out Vector2 local);
            objectData = DataHelper.Instance.GetEmptyObjectData2D(resource, new Vector3(local.x, local.y, 0), Quaternion.Euler(Vector3.zero), Vector3.one, Vector2.one * -1, Vector3.zero);
        }
        var preSortJSON = this.leftPanel.hierarchy.HierarchyItemToJSON();
        preSortJSON.Add("PreObjs", new JArray() { new JObject() { { "id", objectData.generalAttr.obj_id } } });
        // Unlike CreateModule, the current view mode is passed through directly.
        this.leftPanel.AddObjectToHierarchy(EngineStatus.CurrentViewMode, objectData, null);
        GameObject obj = new GameObject();
        await ObjFactory.Instance.Create(objectData, obj);
        if (obj == null)
            LogFile.Instance.WriteLog("Object Create Failed", true);
        else
            EngineObject.AddEngineTag(obj, objectData, EngineStatus.CurrentViewMode == Mode.Mode3D ? ObjectType.Type3D : ObjectType.Type2D);
        this.leftPanel.CombineHierarchyDataWithObject(EngineStatus.CurrentViewMode, objectData, obj);
        this.leftPanel.AddObjectToProject(objectData);
        var aftSortJSON = this.leftPanel.hierarchy.HierarchyItemToJSON();
        aftSortJSON.Add("AftObjs", new JArray() { objectData.ToJson() });
        EngineUndoHelper.RecordExist(new EngineUndoHelper.ModifyCatch() { obj = null, preJSON = preSortJSON, aftJSON = aftSortJSON });
        if (EngineSelection.Objects != new List<GameObject>() { obj })
            EngineUndoHelper.RecordSelection(EngineSelection.Objects, new List<GameObject>() { obj });
        EngineSelection.Objects = new List<GameObject>() { obj };
        Loading.Instance.Remove();
    }
    /// <summary>
    /// Uses the built-in "Light" resource, which is always built as 3D data.
    /// </summary>
    private async void AddLight()
    {
        Loading.Instance.ShowSimple();
        var resource = DataStorage.Instance.UserResourceData.GetDataById("Light") as ResourceData;
        // Whatever point is chosen, the light is raised to y = 1 and tilted 25 degrees about the X
        // axis.
        var position = new Vector3(0, 1, 0);
        if (HyperComment.Instance.objectProjector)
        {
            position = planProjector.GetProjectPoint();
        }
        ObjectData objectData = DataHelper.Instance.GetEmptyObjectData3D(resource, new Vector3(position.x, 1, position.z), Quaternion.Euler(new Vector3(25, 0, 0)), Vector3.one, new Vector3(25, 0, 0));
        var preSortJSON = this.leftPanel.hierarchy.HierarchyItemToJSON();
        preSortJSON.Add("PreObjs", new JArray() { new JObject() { { "id", objectData.generalAttr.obj_id } } });
        this.leftPanel.AddObjectToHierarchy(EngineStatus.CurrentViewMode, objectData, null);
        GameObject obj = new GameObject();
        await ObjFactory.Instance.Create(objectData, obj);
        if (obj == null)
            LogFile.Instance.WriteLog("Object Create Failed", true);
        else
            EngineObject.AddEngineTag(obj, objectData, EngineStatus.CurrentViewMode == Mode.Mode3D ? ObjectType.Type3D : ObjectType.Type2D);
        this.leftPanel.CombineHierarchyDataWithObject(EngineStatus.CurrentViewMode, objectData, obj);
        this.leftPanel.AddObjectToProject(objectData);
        var aftSortJSON = this.leftPanel.hierarchy.HierarchyItemToJSON();
        aftSortJSON.Add("AftObjs", new JArray() { objectData.ToJson() });
        EngineUndoHelper.RecordExist(new EngineUndoHelper.ModifyCatch() { obj = null, preJSON = preSortJSON, aftJSON = aftSortJSON });
        if (EngineSelection.Objects != new List<GameObject>() { obj })
            EngineUndoHelper.RecordSelection(EngineSelection.Objects, new List<GameObject>() { obj });
        EngineSelection.Objects = new List<GameObject>() { obj };
        Loading.Instance.Remove();
    }
    /// <summary>
    /// Uses the built-in "Curve" resource. Its typeAttr is replaced wholesale by a curve made
    /// around the same position the object uses.
    /// </summary>
    private async void AddCurve()
    {
        Loading.Instance.ShowSimple();
        var resource = DataStorage.Instance.UserResourceData.GetDataById("Curve") as ResourceData;
        Vector3 position = Vector3.zero;
        if (HyperComment.Instance.objectProjector)
        {
            position = planProjector.GetProjectPoint();
        }
        ObjectData objectData = DataHelper.Instance.GetEmptyObjectData3D(resource, position, Quaternion.Euler(Vector3.zero), Vector3.one, Vector3.zero);
        objectData.typeAttr = CreateCurveJSON(position);
        var preSortJSON = this.leftPanel.hierarchy.HierarchyItemToJSON();
        preSortJSON.Add("PreObjs", new JArray() { new JObject() { { "id", objectData.generalAttr.obj_id } } });
        this.leftPanel.AddObjectToHierarchy(EngineStatus.CurrentViewMode, objectData, null);
        GameObject obj = new GameObject();
        await ObjFactory.Instance.Create(objectData, obj);
        if (obj == null)
            LogFile.Instance.WriteLog("Object Create Failed", true);
        else
            EngineObject.AddEngineTag(obj, objectData, EngineStatus.CurrentViewMode == Mode.Mode3D ? ObjectType.Type3D : ObjectType.Type2D);
        this.leftPanel.CombineHierarchyDataWithObject(EngineStatus.CurrentViewMode, objectData, obj);
        this.leftPanel.AddObjectToProject(objectData);
        var aftSortJSON = this.leftPanel.hierarchy.HierarchyItemToJSON();
        aftSortJSON.Add("AftObjs", new JArray() { objectData.ToJson() });
        EngineUndoHelper.RecordExist(new EngineUndoHelper.ModifyCatch() { obj = null, preJSON = preSortJSON, aftJSON = aftSortJSON });
        if (EngineSelection.Objects != new List<GameObject>() { obj })
            EngineUndoHelper.RecordSelection(EngineSelection.Objects, new List<GameObject>() { obj });
        EngineSelection.Objects = new List<GameObject>() { obj };
        Loading.Instance.Remove();
    }
    /// <summary>
    /// Uses the built-in "WebView" resource, sized 16:9 in both modes.
    /// </summary>
    private async void AddWebView()
    {
        Loading.Instance.ShowSimple();
        var resource = DataStorage.Instance.UserResourceData.GetDataById("WebView") as ResourceData;
        ObjectData objectData;
        if (EngineStatus.CurrentViewMode == Mode.Mode3D)
        {
            Vector3 position = Vector3.zero;
            if (HyperComment.Instance.objectProjector)
            {
                position = planProjector.GetProjectPoint();
            }
            // An X scale of 1.7777 on a unit height gives roughly 16:9.
            objectData = DataHelper.Instance.GetEmptyObjectData3D(resource, position, Quaternion.Euler(Vector3.zero), new Vector3(1.7777f, 1, 1), Vector3.zero);
        }
        else
        {
            RectTransformUtility.ScreenPointToLocalPointInRectangle(EngineObject.root2D.GetComponent<RectTransform>(), Input.mousePosition, null, out Vector2 local);
            // 720 by 405 is exactly 16:9, since 720 / 16 × 9 = 405.
            objectData = DataHelper.Instance.GetEmptyObjectData2D(resource, new Vector3(local.x, local.y, 0), Quaternion.Euler(Vector3.zero), Vector3.one, new Vector2(720, 405), Vector3.zero);
        }
        var preSortJSON = this.leftPanel.hierarchy.HierarchyItemToJSON();
        preSortJSON.Add("PreObjs", new JArray() { new JObject() { { "id", objectData.generalAttr.obj_id } } });
        this.leftPanel.AddObjectToHierarchy(EngineStatus.CurrentViewMode, objectData, null);
        GameObject obj = new GameObject();
        await ObjFactory.Instance.Create(objectData, obj);
        if (obj == null)
            LogFile.Instance.WriteLog("Object Create Failed", true);
        else
            EngineObject.AddEngineTag(obj, objectData, EngineStatus.CurrentViewMode == Mode.Mode3D ? ObjectType.Type3D : ObjectType.Type2D);
        this.leftPanel.CombineHierarchyDataWithObject(EngineStatus.CurrentViewMode, objectData, obj);
        this.leftPanel.AddObjectToProject(objectData);
        var aftSortJSON = this.leftPanel.hierarchy.HierarchyItemToJSON();
        aftSortJSON.Add("AftObjs", new JArray() { objectData.ToJson() });
        EngineUndoHelper.RecordExist(new EngineUndoHelper.ModifyCatch() { obj = null, preJSON = preSortJSON, aftJSON = aftSortJSON });
        if (EngineSelection.Objects != new List<GameObject>() { obj })
            EngineUndoHelper.RecordSelection(EngineSelection.Objects, new List<GameObject>() { obj });
        EngineSelection.Objects = new List<GameObject>() { obj };
        Loading.Instance.Remove();
    }

    /// <summary>
    /// Picks a shape from a held key or the stored curve type, checking square, circle and ellipse
    /// in that order. Held Z, X or C wins over the stored type. Each node is five strings: three
    /// points around the node on the ground plane (the middle one is the node), a raised point, and
    /// a rotation given as "x,y,z,w". Every curve gets a fresh Guid id.
    /// </summary>
    private JObject CreateCurveJSON(UnityEngine.Vector3 position)
    {
        string key;
        var jObject = new JObject();
        if (Input.GetKey(KeyCode.Z) || EngineStatus.curveType == CurveType.Square)
        {
            // 正方形曲线节点数据
            jObject = new JObject();
            key = Guid.NewGuid().ToString();
            jObject.Add("curve_id", key);
            jObject.Add("is_cycle", true);
            // Closed square of eight nodes with corners at (±1, ±1) and edge midpoints between
            // them. Corner side points are only 0.001 from the corner, while midpoint side points
            // are 0.5 away. The raised point is 0.2 up.
            jObject.Add("nodes", new JArray(new object[8]
                {
            new JArray(new object[5]
            {
              (position + new Vector3(-1.001f, 0.0f, -1f)).AsString(),
              (position + new Vector3(-1f, 0.0f, -1f)).AsString(),
              (position + new Vector3(-0.999f, 0.0f, -1f)).AsString(),
              (position + new Vector3(-1f, 0.2f, -1f)).AsString(),
              "0,0.7071068,0,0.7071068"
            }),
            new JArray(new object[5]
            {
              (position + new Vector3(-0.5f, 0.0f, -0.9999999f)).AsString(),
              (position + new Vector3(0.0f, 0.0f, -1f)).AsString(),
              (position + new Vector3(0.5f, 0.0f, -1f)).AsString(),
              (position + new Vector3(0.0f, 0.2f, -1f)).AsString(),
              "0,0.7071068,0,0.7071068"
            }),
            new JArray(new object[5]
            {
              (position + new Vector3(0.999f, 0.0f, -1f)).AsString(),
              (position + new Vector3(1f, 0.0f, -1f)).AsString(),
              (position + new Vector3(1.001f, 0.0f, -1f)).AsString(),
              (position + new Vector3(1f, 0.2f, -1f)).AsString(),
              "0,0.7071068,0,0.7071068"
            }),
            new JArray(new object[5]
            {
              (position + new Vector3(1f, 0.0f, -0.5f)).AsString(),
              (position + new Vector3(1f, 0.0f, 0.0f)).AsString(),
              (position + new Vector3(1f, 0.0f, 0.5f)).AsString(),
              (position + new Vector3(1f, 0.2f, 0.0f)).AsString(),
              "0,0,0,1"
            }),
            new JArray(new object[5]
            {
              (position + new Vector3(1f, 0.0f, 0.999f)).AsString(),
              (position + new Vector3(1f, 0.0f, 1f)).AsString(),
              (position + new Vector3(1f, 0.0f, 1.001f)).AsString(),
              (position + new Vector3(1f, 0.2f, 1f)).AsString(),
              "0,0,0,1"
            }),
            new JArray(new object[5]
            {
              (position + new Vector3(0.8660254f, 0.0f, 1f)).AsString(),
              (position + new Vector3(0.0f, 0.0f, 1f)).AsString(),
              (position + new Vector3(-0.8660254f, 0.0f, 0.9999999f)).AsString(),
              (position + new Vector3(0.0f, 0.2f, 1f)).AsString(),
              "0,-0.7071068,0,0.7071068"
            }),
            new JArray(new object[5]
            {
              (position + new Vector3(-0.999f, 0.0f, 1f)).AsString(),
              (position + new Vector3(-1f, 0.0f, 1f)).AsString(),
              (position + new Vector3(-1.001f, 0.0f, 1f)).AsString(),
              (position + new Vector3(-1f, 0.2f, 1f)).AsString(),
              "0,-0.7071068,0,0.7071068"
            }),
            new JArray(new object[5]
            {
              (position + new Vector3(-1f, 0.0f, 0.5f)).AsString(),
              (position + new Vector3(-1f, 0.0f, 0.0f)).AsString(),
              (position + new Vector3(-1f, 0.0f, -0.5f)).AsString(),
              (position + new Vector3(-1f, 0.2f, 0.0f)).AsString(),
              "0,1,0,-0.0004371139"
            })
                }));
        }
        else if (Input.GetKey(KeyCode.X) || EngineStatus.curveType == CurveType.Circle)
        {
            jObject = new JObject();
            key = Guid.NewGuid().ToString();
            jObject.Add("curve_id", key);
            jObject.Add("is_cycle", true);
            // Closed loop of four nodes, one per side at distance 1 from the centre. Each node's
            // side points lie 0.55 along its side.
            jObject.Add("nodes", new JArray(new object[4]
                {

            new JArray(
              (position + new Vector3(-0.55f, 0.0f, -1f)).AsString(),
              (position + new Vector3(0.0f, 0.0f, -1f)).AsString(),
              (position + new Vector3(0.55f, 0.0f, -1f)).AsString(),
              (position + new Vector3(0.0f, 0.2f, -1f)).AsString(),
              "0,0.7071068,0,0.7071068"
            ),
            new JArray(
              (position + new Vector3(1f, 0.0f, -0.55f)).AsString(),
              (position + new Vector3(1f, 0.0f, 0.0f)).AsString(),
              (position + new Vector3(1f, 0.0f, 0.55f)).AsString(),
              (position + new Vector3(1f, 0.2f, 0.0f)).AsString(),
              "0,0,0,1"
            ),
            new JArray(
              (position + new Vector3(0.55f, 0.0f, 1f)).AsString(),
              (position + new Vector3(0.0f, 0.0f, 1f)).AsString(),
              (position + new Vector3(-0.55f, 0.0f, 1f)).AsString(),
              (position + new Vector3(0.0f, 0.2f, 1f)).AsString(),
              "0,0.7071068,0,-0.7071068"
            ),
            new JArray(
              (position + new Vector3(-1f, 0.0f, 0.55f)).AsString(),
              (position + new Vector3(-1f, 0.0f, 0.0f)).AsString(),
              (position + new Vector3(-1f, 0.0f, -0.55f)).AsString(),
              (position + new Vector3(-1f, 0.2f, 0.0f)).AsString(),
              "0,1,0,0"
            )
                }));
        }
        else if (Input.GetKey(KeyCode.C) || EngineStatus.curveType == CurveType.Elliptical)
        {
            jObject = new JObject();
            key = Guid.NewGuid().ToString();
            jObject.Add("curve_id", key);
            jObject.Add("is_cycle", true);
            // Closed loop of seven nodes spanning x from -2 to 2 and z from -1 to 1. Several nodes
            // repeat the same point three times, so they have no spread along the curve.
            jObject.Add("nodes", new JArray(new object[7]
                {

            new JArray(
              (position + new Vector3(-1f, 0.0f, 1f)).AsString(),
              (position + new Vector3(-1f, 0.0f, 1f)).AsString(),
              (position + new Vector3(-1f, 0.0f, 1f)).AsString(),
              (position + new Vector3(-1f, 0.2f, 1f)).AsString(),
              "0,0.7071068,0,-0.7071068"
            ),
            new JArray(
              (position + new Vector3(-2f, 0.0f, 1f)).AsString(),
              (position + new Vector3(-2f, 0.0f, 0.0f)).AsString(),
              (position + new Vector3(-2f, 0.0f, -1f)).AsString(),
              (position + new Vector3(-2f, 0.2f, 0.0f)).AsString(),
              "0,1,0,0"
            ),
            new JArray(
              (position + new Vector3(-1f, 0.0f, -1f)).AsString(),
              (position + new Vector3(-1f, 0.0f, -1f)).AsString(),
              (position + new Vector3(-1f, 0.0f, -1f)).AsString(),
              (position + new Vector3(-1f, 0.2f, -1f)).AsString(),
              "0,0.7071068,0,0.7071068"
            ),
            new JArray(
              (position + new Vector3(-0.5f, 0.0f, -1f)).AsString(),
              (position + new Vector3(0.0f, 0.0f, -1f)).AsString(),
              (position + new Vector3(0.5f, 0.0f, -1f)).AsString(),
              (position + new Vector3(0.0f, 0.2f, -1f)).AsString(),
              "0,0.7071068,0,0.7071068"
            ),
            new JArray(
              (position + new Vector3(1f, 0.0f, -1f)).AsString(),
              (position + new Vector3(1f, 0.0f, -1f)).AsString(),
              (position + new Vector3(1f, 0.0f, -1f)).AsString(),
              (position + new Vector3(1f, 0.2f, -1f)).AsString(),
              "0,0.7071068,0,0.7071068"
            ),
            new JArray(
              (position + new Vector3(2f, 0.0f, -1f)).AsString(),
              (position + new Vector3(2f, 0.0f, 0.0f)).AsString(),
              (position + new Vector3(2f, 0.0f, 1f)).AsString(),
              (position + new Vector3(2f, 0.2f, 0.0f)).AsString(),
              "0,0,0,1"
            ),
            new JArray(
              (position + new Vector3(-1.001f, 0.0f, 1f)).AsString(),
              (position + new Vector3(1f, 0.0f, 1f)).AsString(),
              (position + new Vector3(1f, 0.0f, 1f)).AsString(),
              (position + new Vector3(1f, 0.2f, 1f)).AsString(),
              "0,-0.7071068,0,0.7071068"
            )
                }));
        }
        else
        {
            // Anything else gives an open two-node line from x = -1 to x = 1. Side points lie 0.5
            // away, and the raised points are 1 up rather than 0.2.
            jObject = new JObject();
            key = Guid.NewGuid().ToString();
            jObject.Add("curve_id", key);
            jObject.Add("is_cycle", false);
            jObject.Add("nodes", new JArray(new object[2]
                {

            new JArray(
              (position + new Vector3(-1.5f, 0.0f, 0.0f)).AsString(),
              (position + new Vector3(-1f, 0.0f, 0.0f)).AsString(),
              (position + new Vector3(-0.5f, 0.0f, 0.0f)).AsString(),
              (position + new Vector3(-1f, 1f, 0.0f)).AsString(),
              "0,0.70711,0,0.70711"
            ),
            new JArray(
              (position + new Vector3(0.5f, 0.0f, 0.0f)).AsString(),
              (position + new Vector3(1f, 0.0f, 0.0f)).AsString(),
              (position + new Vector3(1.5f, 0.0f, 0.0f)).AsString(),
              (position + new Vector3(1f, 1f, 0.0f)).AsString(),
              "0,0.70711,0,0.70711"
            )
                }));
        }
        return jObject;
    }

    /// <summary>
    /// Passes the skybox change to the left panel.
    /// </summary>
    private void UpdateSkybox(ResourceData data)
    {
        leftPanel.UpdateSkybox(data);
    }

    /// <summary>
    /// Always creates a 2D object at the mouse inside root2D. It follows the same undo-recorded
    /// sequence, with size fixed after creation by sub type.
    /// </summary>
    public async Task Create2DObj(ResourceItemData data)
    {
        RectTransformUtility.ScreenPointToLocalPointInRectangle(EngineObject.root2D.GetComponent<RectTransform>(), Input.mousePosition, null, out Vector2 local);
        ObjectData objectData = DataHelper.Instance.GetEmptyObjectData2D(data.res, new Vector3(local.x, local.y, 0), Quaternion.Euler(Vector3.zero), Vector3.one, Vector2.one * -1, Vector3.zero);
        var preSortJSON = this.leftPanel.hierarchy.HierarchyItemToJSON();
        preSortJSON.Add("PreObjs", new JArray() { new JObject() { { "id", objectData.generalAttr.obj_id } } });
        this.leftPanel.AddObjectToHierarchy(Mode.Mode2D, objectData, null);
        GameObject obj = new GameObject();
        await ObjFactory.Instance.Create(objectData, obj);
        if (obj == null)
            LogFile.Instance.WriteLog("Object Create Failed", true);
        else
        {
            EngineObject.AddEngineTag(obj, objectData, ObjectType.Type2D);
            // Text resources get a fixed 90 by 50 rect. GIFs keep the size the factory gave them,
            // and any other object with a RawImage takes its texture's native size.
            if (data.res.sub_type == "txt")
            {
                var rect = obj.GetComponent<RectTransform>();
                rect.sizeDelta = new Vector2(90, 50);
            }
            else if (data.res.sub_type == "gif")//有一種情況是gif較大時 transform.x根本無法壓縮 所以直接鎖定
            {

            }
            else
            {
                if (obj.GetComponent<RawImage>() != null)
                    obj.GetComponent<RawImage>().SetNativeSize();
            }
        }
        this.leftPanel.CombineHierarchyDataWithObject(Mode.Mode2D, objectData, obj);
        this.leftPanel.AddObjectToProject(objectData);
        var aftSortJSON = this.leftPanel.hierarchy.HierarchyItemToJSON();
        aftSortJSON.Add("AftObjs", new JArray() { objectData.ToJson() });
        EngineUndoHelper.RecordExist(new EngineUndoHelper.ModifyCatch() { obj = null, preJSON = preSortJSON, aftJSON = aftSortJSON });
        if (EngineSelection.Objects != new List<GameObject>() { obj })
            EngineUndoHelper.RecordSelection(EngineSelection.Objects, new List<GameObject>() { obj });
        EngineSelection.Objects = new List<GameObject>() { obj };
        // With tips off, any 2D hierarchy item opens the hint.
        if (!(bool)User.Instance.userData.editor_config["show_tips"] && leftPanel.hierarchy.hierarchyItemDatas2D.Count > 0)
            UICreator.Instance.CreateView("Utility/StandardUI/Hint", ViewLayer.PopupLayer, true);
    }

    /// <summary>
    /// Downloads each selected file into the chosen folder. Only user-uploaded files that are not
    /// YouTube links are downloaded; built-in files, YouTube entries and folders show an alarm
    /// each. Files are fetched one after another, and their names come from the decoded resource
    /// name plus an extension.
    /// </summary>
    private void DownloadSelectRes()
    {
        FileBrowser fileBrowser = new FileBrowser(null, false, "選擇存放位置", "");
        fileBrowser.OpenFolderPanel(async (string[] paths) =>
        {
            foreach (ResourceItemData item in resourceItemDatas)
            {
                if (item.sort.isSelect)
                {
                    if (!item.sort.isFolder)
                    {
                        if (item.res != null && item.res.resource_type == "UserUpload")
                        {
                            if (item.res.sub_type != "youtube")
                            {
                                // The extension starts as the sub type. For "glb" with an fbx URL,
                                // the URL decides: ".glb" gives glb, ".stl" gives stl, and
                                // anything else gives fbx. Example: sub type glb with an fbx URL
                                // holding ".stl" saves as "name.stl". Sketchfab and poly glTF
                                // entries save as glb.
                                var extension = item.res.sub_type;
                                if (item.res.sub_type == "glb" && !string.IsNullOrEmpty(item.res.res_url_fbx))
                                {
                                    if (item.res.res_url_fbx.Contains(".glb"))
                                        extension = "glb";
                                    else if (item.res.res_url_fbx.Contains(".stl"))
                                        extension = "stl";
                                    else
                                        extension = "fbx";
                                }
                                else if (item.res.sub_type == "gltf_sketchFab" || item.res.sub_type == "gltf_sketchfab" || item.res.sub_type == "gltf_poly")
                                    extension = "glb";
                                // Each file gets an entry in the download manager, which is marked
                                // done at progress 1 after the await finishes.
                                int id = DownloadManagerController.Instance.AddDownLoadItem(DownloadManagerController.Type.Download, item.res.res_name.UnicodeToString(), item.res.main_type, item.res.sub_type, null, "");
                                await Downloader.Instance.DownloadFileAsync(item.res.res_url, Path.Combine(paths[0], $"{item.res.res_name.UnicodeToString()}.{extension}"), true);
                                DownloadManagerController.Instance.UpdateItemProgress(id, 1, "down", "");
                            }
                            else
                                PopupView.ShowSimpleAlarmPopup("Msg/CanNotDownloadLocalResource");
                        }
                        else
                            PopupView.ShowSimpleAlarmPopup("Msg/CanNotDownloadLocalResource");
                    }
                    else
                        PopupView.ShowSimpleAlarmPopup("Msg/CanNotDownloadLocalResource");
                }
            }
            // All resource selection is cleared after the downloads, whatever their outcome.
            foreach (ResourceItemData item in resourceItemDatas)
            {
                item.sort.isSelect = false;
            }
            // Selected targets are downloaded too, always as .jpg from their image URL.
            foreach (TargetItemData item in targetItemDatas)
            {
                if (item.sort.isSelect)
                {
                    int id = DownloadManagerController.Instance.AddDownLoadItem(DownloadManagerController.Type.Download, item.res.target_name.UnicodeToString(), "target", "jpg", null, "");
                    await Downloader.Instance.DownloadFileAsync(item.res.image_url, Path.Combine(paths[0], $"{item.res.target_name.UnicodeToString()}.jpg"), false);
                    DownloadManagerController.Instance.UpdateItemProgress(id, 1, "down", "");
                }
            }
            foreach (TargetItemData item in targetItemDatas)
            {
                item.sort.isSelect = false;
            }
            // Only UpdateTargetUI is raised here. The resource list's selected look is not redrawn
            // by this method.
            resDelBtn.interactable = false;
            resDownloadBtn.interactable = false;
            UpdateTargetUI?.Invoke();
        }, errorMsg =>
        {
            PopupView.ShowSimpleAlarmPopup("選擇路徑錯誤");
        }, () => { });
    }
    /// <summary>
    /// Reloads all user resources first, then the sort data. Each step is awaited so the sort rows
    /// load after the resources they point to.
    /// </summary>
    private async void ResortRes()
    {
        await DataHelper.Instance.SetupAllUserResource(User.Instance.ID);
        await DataHelper.Instance.SetupSortData(User.Instance.ID);
    }
    /// <summary>
    /// Runs only after the user confirms the warning. The set to delete is every selected row plus
    /// every descendant of selected folders, without duplicates.
    /// </summary>
    private void DelectSelectRes()
    {
        PopupView.ShowAlarmPopup("Msg/DelectWarning", "Generic/TitleWarning", async () =>
        {
            List<ResourceItemData> delResourceItems = new List<ResourceItemData>();

            foreach (ResourceItemData item in resourceItemDatas)
            {
                if (item.sort.isSelect)
                {
                    delResourceItems.Add(item);
                    if (item.sort.isFolder)
                    {
                        delResourceItems.AddRange(GetChildren(item).Where(item => !delResourceItems.Contains(item)).ToList());
                    }
                }
            }
            // If any resource in the set is built in, the whole deletion is refused and nothing is
            // removed.
            if (delResourceItems.Where(item => item.res != null).ToList().Find(item => item.res.resource_type == ResourceType.InBuilt.ToString()) != null)
            {
                PopupView.ShowSimpleAlarmPopup("Msg/CanNotDeleteLocalResource".Localize());
            }
            else
            {
                // 如果物件場景有用到資源 就把資源刪除
                var tags = new List<EngineTag>();
                // Scene objects using a deleted resource are collected first and removed only
                // after the scan over EngineObject.objects has finished.
                foreach (var item in delResourceItems)
                {
                    if (!item.sort.isFolder && item.res != null)
                    {
                        foreach (var objTag in EngineObject.objects)
                        {
                            if (objTag.ObjectData.resourceData.res_id == item.res.res_id)
                            {
                                tags.Add(objTag);
                            }
                        }
                        // If the scene's skybox uses a deleted resource, it is reset to the
                        // built-in "SphericalImage" with the panoramic shader. The mediator's
                        // skybox and scene type are updated and awaited, and OnSceneTypeChange is
                        // raised so module items refresh.
                        if (EngineStatus.currentSceneData.environment.scene_skybox_res_id == item.res.res_id)
                        {
                            EngineStatus.currentSceneData.environment.shader = "Skybox/Panoramic";
                            EngineStatus.currentSceneData.environment.scene_skybox_res_id = "SphericalImage";
                            
                            var mediator = MainMono.Instance.currentState.basicMediator as EditMediator;
                            ResourceData resData = DataStorage.Instance.UserResourceData.GetDataById("SphericalImage") as ResourceData;
                            await mediator.UpdateSkybox(resData);
                            await mediator.SwitchSceneType();
                            EngineStatus.OnSceneTypeChange?.Invoke();
                        }
                    }
                }
                foreach (var tag in tags)
                    EngineObjController.Instance.RemoveObject(tag);
                // 刪除DB上資源
                var resUnits = new List<UnitData>();
                foreach (var item in delResourceItems)
                {
                    if (!item.sort.isFolder && item.res != null)
                        resUnits.Add(item.res);
                }
                // Server-side deletion is asked for only when at least one file is in the set.
                if (resUnits.Count > 0)
                {
                    var userResource = new UserReosurce();
                    userResource.DeleteResources(resUnits);
                }
                // Every non-folder row's resource is removed from the local resource store.
                DataStorage.Instance.UserResourceData.RemoveDatas(delResourceItems.Where(item => !item.sort.isFolder).Select(item => (UnitData)item.res).ToList(), true);

                // Only folder rows are removed from the sort store here. File rows whose resource
                // is gone are dropped by CheckResourceMapping on the next UpdateUserResources.
                var sortItems = DataStorage.Instance.SortData.GetAllData().Select(item => item as SortData).Where(item => item.isFolder).ToList();
                var removedSort = new List<UnitData>();
                foreach (var sort in sortItems)
                {
                    foreach (var resItem in delResourceItems)
                    {
                        if (resItem.sort.id == sort.id)
                        {
                            removedSort.Add(sort);
                            break;
                        }
                    }
                }
                DataStorage.Instance.SortData.RemoveDatas(removedSort, true);
            }
        }, "Generic/ButtonOk", "Generic/ButtonCancel");
    }
    /// <summary>
    /// Returns all descendants depth first, in mirror order: each direct child, then that child's
    /// own descendants. The parent itself is not included.
    /// </summary>
    private List<ResourceItemData> GetChildren(ResourceItemData parent)
    {
        List<ResourceItemData> children = new List<ResourceItemData>();
        foreach (ResourceItemData item in resourceItemDatas)
        {
            if (item.sort.parent == parent.sort.id)
            {
                children.Add(item);
                if (item.sort.isFolder)
                {
                    children.AddRange(GetChildren(item));
                }
            }
        }
        return children;
    }
    /// <summary>
    /// Moves the selected rows into the given folder, which must not be a default folder. A row is
    /// skipped if it is already directly in the folder, is the folder itself, is a default folder,
    /// or is a built-in file. A folder that contains the target is also skipped, so no folder can
    /// end up inside itself.
    /// </summary>
    public void PutObjectInChild(ResourceItemData parent)
    {
        if (!parent.sort.isFolder)
        {
            return;
        }
        if (parent.sort.id == "default_resource_folder" || parent.sort.id == "default_resource_3D_folder" || parent.sort.id == "default_resource_2D_folder")
            return;
        List<ResourceItemData> selectedItems = new List<ResourceItemData>();
        // Insertion point is the last direct child of the folder, or the folder itself when it is
        // empty.
        int parentLastChildIndex = resourceItemDatas.FindLastIndex(item => item.sort.parent == parent.sort.id);
        if (parentLastChildIndex == -1)
        {
            parentLastChildIndex = resourceItemDatas.IndexOf(parent);
        }
        foreach (ResourceItemData item in resourceItemDatas)
        {
            if (item.sort.isSelect && item.sort.parent != parent.sort.id && item.sort.id != parent.sort.id && item.sort.id != "default_resource_folder" && item.sort.id != "default_resource_3D_folder" && item.sort.id != "default_resource_2D_folder")
            {
                if (!item.sort.isFolder)
                {
                    if (item.res.resource_type != ResourceType.InBuilt.ToString())
                        selectedItems.Add(item);
                }
                else if (!GetChildren(item).Contains(parent))
                    selectedItems.Add(item);
            }
        }
        if (selectedItems.Count > 0)
        {
            foreach (ResourceItemData item in selectedItems)
            {
                // A row after the insertion point goes right after it. A row before it goes at the
                // same index, because removing the row shifts the rest left by one. Example: [X,
                // F, c], where c is in F, gives the point 2. X is removed, leaving [F, c], and
                // inserting at 2 gives [F, c, X].
                int idx = resourceItemDatas.IndexOf(item);
                item.sort.parent = parent.sort.id;
                resourceItemDatas.Remove(item);
                bool needOffset = false;
                if (idx > parentLastChildIndex)
                {
                    resourceItemDatas.Insert(parentLastChildIndex + 1, item);
                    idx = parentLastChildIndex + 1;
                    item.sort.layer = parent.sort.layer + 1;
                    needOffset = true;
                }
                else
                {
                    resourceItemDatas.Insert(parentLastChildIndex, item);
                    idx = parentLastChildIndex;
                    item.sort.layer = parent.sort.layer + 1;
                }
                // If the moved row is a folder, its unselected children are pulled along after it
                // and their layers reset.
                UpdatDataChildPos(idx, item, needOffset);
            }
            // The store gets new SortData copies in mirror order. currentParent is switched to its
            // copy, found by reference, so it keeps pointing at a stored row.
            List<UnitData> resourceDatas = new List<UnitData>();
            foreach (ResourceItemData item in resourceItemDatas)
            {
                SortData sortData = new SortData() { id = item.sort.id, name = item.sort.name, isExpanded = item.sort.isExpanded, isFolder = item.sort.isFolder, isShow = item.sort.isShow, isSelect = item.sort.isSelect, layer = item.sort.layer, parent = item.sort.parent, tex = item.sort.tex };
                if (currentParent == item.sort)
                {
                    currentParent = sortData;
                    addResource.path = currentParent.id;
                }
                resourceDatas.Add(sortData);
            }
            DataStorage.Instance.SortData.RenewData(resourceDatas);
        }
    }
    /// <summary>
    /// Moves the selected rows into the folder with this id, or to the top level for an empty id.
    /// The filter here drops only unselected rows, default folders and built-in files.
    /// </summary>
    public void PutObjectInChild(string id)
    {
        List<ResourceItemData> selectedItems = new List<ResourceItemData>();
        SortData parent = null;
        int parentLastChildIndex = -1;
        if (string.IsNullOrEmpty(id))
        {
            parent = rootSortData;
            // At the top level the insertion point is the last row, so moved rows go to the end.
            parentLastChildIndex = resourceItemDatas.Count - 1;
        }
        else
        {
            if (id == "default_resource_folder" || id == "default_resource_3D_folder" || id == "default_resource_2D_folder")
                return;
            // FindLast takes the last row with this id, and the insertion point is its last direct
            // child or the row itself.
            parent = resourceItemDatas.FindLast(item => item.sort.id == id).sort;
            parentLastChildIndex = resourceItemDatas.FindLastIndex(item => item.sort.parent == parent.id);
            if (parentLastChildIndex == -1)
            {
                parentLastChildIndex = resourceItemDatas.FindIndex(item => item.sort.id == id);
            }
        }
        foreach (ResourceItemData item in resourceItemDatas)
        {
            if (item.sort.isSelect && item.sort.id != "default_resource_folder" && item.sort.id != "default_resource_3D_folder" && item.sort.id != "default_resource_2D_folder")
            {
                if (!item.sort.isFolder)
                {
                    if (item.res.resource_type != ResourceType.InBuilt.ToString())
                        selectedItems.Add(item);
                }
                else
                    selectedItems.Add(item);
            }
        }
        if (selectedItems.Count > 0)
        {
            foreach (ResourceItemData item in selectedItems)
            {
                int idx = resourceItemDatas.IndexOf(item);
                item.sort.parent = parent.id;
                resourceItemDatas.Remove(item);
                bool needOffset = false;
                if (idx > parentLastChildIndex)
                {
                    resourceItemDatas.Insert(parentLastChildIndex + 1, item);
                    idx = parentLastChildIndex + 1;
                    item.sort.layer = parent.layer + 1;
                    needOffset = true;
                }
                else
                {
                    resourceItemDatas.Insert(parentLastChildIndex, item);
                    idx = parentLastChildIndex;
                    item.sort.layer = parent.layer + 1;
                }
                UpdatDataChildPos(idx, item, needOffset);
            }
            List<UnitData> resourceDatas = new List<UnitData>();
            foreach (ResourceItemData item in resourceItemDatas)
            {
                SortData sortData = new SortData() { id = item.sort.id, name = item.sort.name, isExpanded = item.sort.isExpanded, isFolder = item.sort.isFolder, isShow = item.sort.isShow, isSelect = item.sort.isSelect, layer = item.sort.layer, parent = item.sort.parent, tex = item.sort.tex };
                if (currentParent == item.sort)
                {
                    currentParent = sortData;
                    addResource.path = currentParent.id;
                }
                resourceDatas.Add(sortData);
            }
            DataStorage.Instance.SortData.RenewData(resourceDatas);
        }
    }
    /// <summary>
    /// 物件要插到另一個區塊背後，需注意物件要脫離家長且走到鄰近的位置。
    /// </summary>
    public void PutObjectOutsideChild(ResourceItemData neighbor, int offset)
    {
        // Offset 0 inserts the selected rows before the neighbor. Offset 1 inserts them after the
        // neighbor and every deeper row that follows it. Moved rows take the neighbor's parent and
        // layer, and their descendants move with them.
        List<ResourceItemData> selectedItems = new List<ResourceItemData>();
        foreach (ResourceItemData item in resourceItemDatas)
        {
            if (item.sort.isSelect && item.sort.id != neighbor.sort.id && item.sort.id != "default_resource_folder" && item.sort.id != "default_resource_3D_folder" && item.sort.id != "default_resource_2D_folder")
            {
                if (!item.sort.isFolder)
                {
                    if (item.res.resource_type != ResourceType.InBuilt.ToString())
                        selectedItems.Add(item);
                }
                else
                    selectedItems.Add(item);
            }
        }
        if (selectedItems.Count > 0)
        {
            foreach (ResourceItemData item in selectedItems)
            {
                // All selected rows leave the list before any are reinserted, so later index
                // lookups do not see them.
                resourceItemDatas.Remove(item);
            }
            foreach (ResourceItemData item in selectedItems)
            {
                // Descendants are found while the folder is out of the list but its children are
                // still in place, then taken out to be reinserted after it.
                List<ResourceItemData> children = GetChildren(item);
                foreach (ResourceItemData child in children)
                {
                    resourceItemDatas.Remove(child);
                }
                int idx = resourceItemDatas.IndexOf(neighbor);
                int childrenLayerInterval = 0;
                // Counts the deeper rows right after the neighbor. Example: neighbor at 4 with
                // rows 5 and 6 deeper and row 7 not: the loop ends at 3, minus 1 gives 2, so the
                // item goes at 4 + 2 + 1 = 7. If the run reaches the end of the list, the loop
                // breaks on the bounds check and the result is the same.
                if (offset == 1 && (idx + 1) < resourceItemDatas.Count && resourceItemDatas[idx + 1].sort.layer > neighbor.sort.layer)
                {
                    childrenLayerInterval = 1;
                    while (resourceItemDatas[idx + childrenLayerInterval].sort.layer > neighbor.sort.layer)
                    {
                        childrenLayerInterval++;
                        if ((idx + childrenLayerInterval) >= resourceItemDatas.Count)
                        {
                            break;
                        }
                    }
                    childrenLayerInterval = childrenLayerInterval - 1;
                }
                resourceItemDatas.Insert(idx + childrenLayerInterval + offset, item);
                // The layer shift is taken before the item's own layer changes. Example: an item
                // at layer 2 placed beside a neighbor at layer 0 gives a shift of -2, so a child
                // at layer 3 becomes 1.
                int layerInterval = neighbor.sort.layer - item.sort.layer;
                item.sort.layer = neighbor.sort.layer;
                item.sort.parent = neighbor.sort.parent;
                for (int i = 0; i < children.Count; i++)
                {
                    resourceItemDatas.Insert(idx + childrenLayerInterval + offset + i + 1, children[i]);
                    children[i].sort.layer += layerInterval;
                }
            }
            List<UnitData> resourceDatas = new List<UnitData>();
            foreach (ResourceItemData item in resourceItemDatas)
            {
                SortData sortData = new SortData() { id = item.sort.id, name = item.sort.name, isExpanded = item.sort.isExpanded, isFolder = item.sort.isFolder, isShow = item.sort.isShow, isSelect = item.sort.isSelect, layer = item.sort.layer, parent = item.sort.parent, tex = item.sort.tex };
                if (currentParent == item.sort)
                {
                    currentParent = sortData;
                    addResource.path = currentParent.id;
                }
                resourceDatas.Add(sortData);
            }
            DataStorage.Instance.SortData.RenewData(resourceDatas);
        }
    }
    /// <summary>
    /// For a folder that has just been placed at parentIdx, moves its unselected direct children
    /// right behind it and sets their layer one deeper. It then recurses so nested folders carry
    /// their own children. Selected children are skipped because they are moved on their own.
    /// </summary>
    private void UpdatDataChildPos(int parentIdx, ResourceItemData targetData, bool needOffset)
    {
        if (targetData.sort.isFolder)
        {
            List<ResourceItemData> children = new List<ResourceItemData>();
            foreach (ResourceItemData item in resourceItemDatas)
            {
                if (!item.sort.isSelect && item.sort.parent == targetData.sort.id)
                {
                    children.Add(item);
                }
            }
            for (int i = 0; i < children.Count; i++)
            {
                resourceItemDatas.Remove(children[i]);
                children[i].sort.layer = targetData.sort.layer + 1;
                // When the folder moved backward (needOffset), its children lie after it, and each
                // is inserted at the next slot after it.
                if (needOffset)
                {
                    resourceItemDatas.Insert(parentIdx + i + 1, children[i]);
                    UpdatDataChildPos(parentIdx + i + 1, children[i], needOffset);
                }
                else
                {
                    // When the folder moved forward, its children still lie before it. Each
                    // removal shifts the folder one left, so inserting at parentIdx places the
                    // child just after the folder and any children already moved. If the list has
                    // become shorter than parentIdx, the child is appended.
                    if (resourceItemDatas.Count > parentIdx)
                        resourceItemDatas.Insert(parentIdx, children[i]);
                    else
                        resourceItemDatas.Add(children[i]);
                    UpdatDataChildPos(parentIdx + i, children[i], needOffset);
                }
            }
        }
    }
    /// <summary>
    /// Opens a folder and clears every row's selection. The filter is reset first, then the filter
    /// state is checked. Without an active filter, only direct children are listed. With one,
    /// matching direct children are listed: folders by name, files by main type, sub type list and
    /// resource name.
    /// </summary>
    public void EnterFolder(SortData data)
    {
        resourceFilter.Reset();
        currentParent = data;
        addResource.path = currentParent.id;
        infinityScrollResource.RemoveAllItem();
        List<int> idxList = new List<int>();
        if (resourceFilter.filterMainType != Garmetor.Data.MainType.all || resourceFilter.filterSubType != null || !string.IsNullOrEmpty(resourceFilter.filterName))
        {
            foreach (ResourceItemData item in resourceItemDatas)
            {
                if (item.sort.isFolder)
                {
                    if ((string.IsNullOrEmpty(resourceFilter.filterName) || (item.sort.name.ToLower().Contains(resourceFilter.filterName.ToLower()) && item.sort.parent == currentParent.id)) && item.sort.parent == currentParent.id && item.sort.layer > currentParent.layer)
                        idxList.Add(resourceItemDatas.IndexOf(item));
                }
                else
                {
                    // A file row with no resource is never listed under a filter.
                    if (item.res == null)
                        continue;
                    if (resourceFilter.filterMainType == Garmetor.Data.MainType.all || item.res.main_type == resourceFilter.filterMainType.ToString())
                    {
                        if (resourceFilter.filterSubType == null || resourceFilter.filterSubType.Contains(item.res.sub_type))
                        {
                            if ((string.IsNullOrEmpty(resourceFilter.filterName) || item.res.res_name.UnicodeToString().ToLower().Contains(resourceFilter.filterName.ToLower())) && item.sort.parent == currentParent.id)
                                idxList.Add(resourceItemDatas.IndexOf(item));
                        }
                    }
                }
                item.sort.isSelect = false;
            }
        }
        else
        {
            foreach (ResourceItemData item in resourceItemDatas)
            {
                if (item.sort.parent == currentParent.id)
                {
                    idxList.Add(resourceItemDatas.IndexOf(item));
                }
                item.sort.isSelect = false;
            }
        }
        infinityScrollResource.AddItemWithIndex(idxList);
        // The no-result image shows only when nothing is listed.
        SwitchNoResultImage(idxList.Count == 0);
        resDelBtn.interactable = false;
        resDownloadBtn.interactable = false;
        // The path bar is rebuilt from this folder, with EnterFolder as its click handler.
        pathItemManager.AssignNewRoot(data, EnterFolder);
    }
    /// <summary>
    /// With any filter set, every descendant of the current folder is searched, or the whole mirror
    /// at the top level. Example: name "car" at the top level lists a folder "Cars" and matching
    /// files at any depth. With no filter, it lists direct children and clears all selection, as
    /// EnterFolder does.
    /// </summary>
    public void Search(Garmetor.Data.MainType type, string[] subType, string nameFilter)
    {
        infinityScrollResource.RemoveAllItem();
        List<ResourceItemData> children = new List<ResourceItemData>();
        if (type != Garmetor.Data.MainType.all || subType != null || !string.IsNullOrEmpty(nameFilter))
        {
            if (currentParent != rootSortData)
            {
                // The current folder's row is found by id, and its whole subtree is searched.
                children = GetChildren(resourceItemDatas.Find(item => item.sort.id == currentParent.id));
            }
            else
            {
                children = resourceItemDatas;
            }
            List<int> idxList = new List<int>();
            foreach (ResourceItemData item in children)
            {
                // Folders match on name alone. The type filters apply only to files.
                if (item.sort.isFolder)
                {
                    if (string.IsNullOrEmpty(nameFilter) || item.sort.name.ToLower().Contains(nameFilter.ToLower()))
                        idxList.Add(resourceItemDatas.IndexOf(item));
                }
                else if (type == Garmetor.Data.MainType.all || item.res.main_type == type.ToString())
                {
                    if (subType == null || subType.Contains(item.res.sub_type))
                    {
                        // Files match on their sort row's decoded name here, whereas EnterFolder
                        // uses the resource name.
                        if (string.IsNullOrEmpty(nameFilter) || item.sort.name.UnicodeToString().ToLower().Contains(nameFilter.ToLower()))
                            idxList.Add(resourceItemDatas.IndexOf(item));
                    }
                }
            }
            infinityScrollResource.AddItemWithIndex(idxList);
            SwitchNoResultImage(idxList.Count == 0);
        }
        else
        {
            List<int> idxList = new List<int>();
            foreach (ResourceItemData item in resourceItemDatas)
            {
                if (item.sort.parent == currentParent.id)
                {
                    idxList.Add(resourceItemDatas.IndexOf(item));
                }
                item.sort.isSelect = false;
            }
            infinityScrollResource.AddItemWithIndex(idxList);
            SwitchNoResultImage(idxList.Count == 0);
        }
    }
    private void SwitchNoResultImage(bool flag)
    {
        searchNoResource.SetActive(flag);
    }
    /// <summary>
    /// Sends the whole sort store, as JSON, to ResourceSortManager.
    /// </summary>
    public void UpdateSortTable()
    {
        var folderArray = new JArray();
        DataStorage.Instance.SortData.GetAllData().ForEach(item =>
        {
            var folder = item as SortData;
            folderArray.Add(folder.ToJson());
        });
        ResourceSortManager.Instance.UpdateSortTable(folderArray);
    }
    /// <summary>
    /// Both checks run only while hotkeys are allowed. A left click outside selectArea clears the
    /// selection of the resource list if it is shown and ready, or else the target list.
    /// </summary>
    void Update()
    {
        if (Input.GetMouseButtonDown(0) && HotKey.HotKeyReader.Instance.allowHotKey)
        {
            if (!RectTransformUtility.RectangleContainsScreenPoint(selectArea, Input.mousePosition))
                if (infinityScrollResource.gameObject.activeInHierarchy && isResourceInit)
                {
                    foreach (ResourceItemData item in resourceItemDatas)
                    {
                        item.sort.isSelect = false;
                    }
                    resDelBtn.interactable = false;
                    resDownloadBtn.interactable = false;
                    UpdateResourceUI?.Invoke();
                }
                else if (infinityScrollTarget.gameObject.activeInHierarchy && isTargetInit)
                {
                    foreach (TargetItemData item in targetItemDatas)
                    {
                        item.sort.isSelect = false;
                    }
                    UpdateTargetUI?.Invoke();
                }
        }
        // Backspace with the mouse inside selectArea goes up one folder. If the parent row is not
        // in the mirror, the browser goes to the top level; at the top level nothing happens.
        if (Input.GetKeyDown(KeyCode.Backspace) && HotKey.HotKeyReader.Instance.allowHotKey)
        {
            if (RectTransformUtility.RectangleContainsScreenPoint(selectArea, Input.mousePosition) && currentParent != rootSortData)
            {
                if (resourceItemDatas.FindLast(item => item.sort.id == currentParent.parent) != null)
                    EnterFolder(resourceItemDatas.FindLast(item => item.sort.id == currentParent.parent).sort);
                else
                    EnterFolder(rootSortData);
            }
        }
    }
    /// <summary>
    /// True when the user has the object-behaviour entitlement or the payment bypass flag is set.
    /// </summary>
    private bool IsEnableObjBehav()
        => User.Instance.IsEnableObjBehav() || HyperComment.Instance.ignorePayment;
    /// <summary>
    /// True when any scene object's resource has main type "webview".
    /// </summary>
    private bool HasWebView()
        => EngineObject.objects.Any(obj => obj.ObjectData._resourceData.main_type == "webview");
    private void CreateSubscriptionPop()
    {
        PopupView.ShowAlarmPopup("Payment/SubscriptionPromot", "Generic/TitleNormal", () =>
        {
            // Opens the subscription URL from the first settings entry, so at least one settings
            // record must be loaded.
            Application.OpenURL((DataStorage.Instance.SettingData.GetAllData()[0] as SettingData).SUBSCRIPTION_URL);
        }, "Generic/ButtonSubscription", "Generic/ButtonCancel");
    }
    /// <summary>
    /// Removes the subscriptions Setup added. The button listeners added in Setup stay in place.
    /// </summary>
    public void Dispose()
    {
        EngineStatus.OnModeChange -= UpdateModuleItemUI;
        EngineStatus.OnSceneTypeChange -= UpdateModuleItemUI;

        addResource.OnAddFolder -= AddFolder;

        DataStorage.Instance.SortData.OnUpdate -= UploadSortData;
        DataStorage.Instance.TargetData.OnUpdate -= UpdateUserTargets;
    }
    /// <summary>
    /// Pairs a sort row with its resource. res is null for folders and for rows whose id matches no
    /// resource.
    /// </summary>
    [Serializable]
    public class ResourceItemData
    {
        public ResourceData res;
        public SortData sort;
    }
    /// <summary>
    /// Pairs a target with a throwaway SortData that holds only selection state.
    /// </summary>
    public class TargetItemData
    {
        public TargetData res;
        public SortData sort;
    }
    /// <summary>
    /// Chooses which list RefreshResourceBox reloads.
    /// </summary>
    public enum ResType
    {
        All,
        Resourece,
        Target
    }
    #endregion
}
