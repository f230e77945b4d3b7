/*
 * Keeps two flat, ordered lists of hierarchy rows, one for the 3D mode and one for the 2D mode,
 * and drives one InfinityScroll view per mode from them; each row knows its parent, its children
 * and its depth. Objects arrive in two steps: AddObjectToHierarchy adds the data row, and
 * CombineHierarchyDataWithObject binds the GameObject and moves a child below its parent.
 * Drag-and-drop reparenting rearranges a list, ReorderGameObject copies that order onto the
 * Transform tree and the mediator, and HierarchyItemToJSON snapshots are handed to
 * EngineUndoHelper. Undo comes back through UndoRequest, which rebuilds a list from a snapshot's
 * "Sort" array. Setup must run first, because it creates the lists and subscribes the static-event
 * handlers that Dispose removes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Linq;
using Garmetor.Data;
using Engine;
using UnityEngine.Events;
using Newtonsoft.Json.Linq;
using I2.Loc;
using Newtonsoft.Json;
using System.Threading.Tasks;

/// <summary>
/// Through IPointerDownHandler, a press on the panel that no row handles clears the selection (see
/// OnPointerDown).
/// </summary>
public class Hierarchy : MonoBehaviour, IPointerDownHandler
{
    /// <summary>
    /// Assigned in Setup. It supplies the mediator that receives the new id order, and undo uses it
    /// to re-add recreated objects.
    /// </summary>
    public LeftPanel leftPanel;
    /// <summary>
    /// Each scroll view shows a row by its index in the matching list, so any insertion or removal
    /// in a list changes the row ids and needs a rebuild through UpdateinfinityScroll.
    /// </summary>
    public InfinityScroll infinityScroll3D;
    public InfinityScroll infinityScroll2D;
    public HierarchySceneItem hierarchySceneItem;

    /// <summary>
    /// One row of the hierarchy. The parent and childeren links are kept only by this class and
    /// must be updated together on every move, because GetChildren follows childeren while the
    /// ancestor walks follow parent.
    /// </summary>
    public class HierarchyItemData
    {
        public ObjectData data;
        public GameObject obj;
        /// <summary>
        /// Depth of the row: 0 at the top level and parent's depth + 1 below it. Updated only
        /// through the layer property.
        /// </summary>
        private int _layer=0;
        public HierarchyItemData parent;
        public List<HierarchyItemData> childeren = new List<HierarchyItemData>();
        /// <summary>
        /// The setter mirrors the depth into the object's EngineTag when an object is bound. A row
        /// created with a null obj is updated later by CombineHierarchyDataWithObject.
        /// </summary>
        public int layer
        {
            get { return _layer; }
            set {
                this._layer = value;
                if (obj != null) {
                    obj.GetComponent<EngineTag>().layer = this._layer;
                }
            }
        }
    }
    #region Hierarchy Item

    /// <summary>
    /// Row height in pixels, measured once in Setup. DragItem uses it as the unit for the
    /// auto-scroll speed.
    /// </summary>
    private float hierarchyItemHeight;
    public LocalizationParamsManager localizationParamsManager;
    public Button deleteBtn;
    public Button memoryBtn;
    #endregion
    /// <summary>
    /// Added to this GameObject in Setup. TryGetMemory is called when an object is bound and
    /// RemoveMeneory when it is removed, and its OnTotleMemoryChange event refreshes the memory
    /// label.
    /// </summary>
    MemoryRecorder memoryRecorder;
    ScrollRect scrollRect3D;
    ScrollRect scrollRect2D;
    public bool isDragingItem = false;
    /// <summary>
    /// Meant to run once: each call adds another MemoryRecorder and another copy of every handler.
    /// Only the 3D scroll is initialised here; the 2D scroll is initialised the first time
    /// OnObjectTypeSwitch runs.
    /// </summary>
    public void Setup(LeftPanel _leftPanel)
    {
        leftPanel = _leftPanel;
        hierarchySceneItem.Setup();
        EngineStatus.OnModeChange += OnObjectTypeSwitch;
        infinityScroll3D.Init(() => { });
        hierarchyItemDatas3D = new List<HierarchyItemData>();
        hierarchyItemDatas2D = new List<HierarchyItemData>();
        scrollRect3D = infinityScroll3D.gameObject.GetComponent<ScrollRect>();
        scrollRect2D = infinityScroll2D.gameObject.GetComponent<ScrollRect>();
        EngineObject.OnRemoveItem += RemoveObjectToHierarchy;
        memoryRecorder = gameObject.AddComponent<MemoryRecorder>();
        memoryRecorder.OnTotleMemoryChange += UpdateMemoryText;

        // The memory label shows "0" until the recorder reports its first total.
        localizationParamsManager.SetParameterValue("value", "0");
        EngineUndoHelper.OnUpdate += UndoRequest;
        // Stays disabled until OnObjectSelect sees at least one selected target.
        deleteBtn.interactable = false;
        deleteBtn.onClick.AddListener(() => { EngineMain.Instance.DeleteObject(); });
        EngineSelection.OnSelectChange += OnObjectSelect;
        // The height is read from the scene item's RectTransform at Setup time and reused for
        // every drag.
        hierarchyItemHeight = hierarchySceneItem.GetComponent<RectTransform>().rect.height;
        memoryBtn.onClick.AddListener(() =>{
            var popup = UICreator.Instance.CreateView("Popup/ProjectInfoPopup",ViewLayer.PopupLayer,true) as ProjectInfoPopup;
            popup.Setup(true);
        });
    }


    /// <summary>
    /// Ignores both lists it receives and reads the current targets from EngineSelection instead.
    /// </summary>
    private void OnObjectSelect(List<GameObject> pre, List<GameObject> obj)
    {
        deleteBtn.interactable = EngineSelection.GetTargets().Length > 0;
    }
    public void AddSceneObj()
    {
        hierarchySceneItem.AddSceneObj();
    }
    public void SwitchScene()
    {
        hierarchySceneItem.SwitchScene();
    }
    public void UpdateMemoryText(float sum)
    {
        // "F" is fixed-point with the culture's default number of decimals, so 3.5 becomes "3.50"
        // where that default is two.
        localizationParamsManager.SetParameterValue("value", sum.ToString("F"));
    }
    /// <summary>
    /// Appends a data-only row to the end of the mode's list. When a row with the parent's obj_id
    /// is already present, the new row is linked under it and its depth is the parent's ancestor
    /// count + 1. When the parent isn't found yet, the row stays at the top level with depth 0
    /// until CombineHierarchyDataWithObject links it.
    /// </summary>
    public void AddObjectToHierarchy(Mode mode, ObjectData _data, GameObject _obj)
    {
        // _obj may be null, as when undo recreates objects. The layer setter then skips the
        // EngineTag.
        var newData = new HierarchyItemData { data = _data, obj = _obj };
        if (mode == Mode.Mode3D)
        {
            if (!string.IsNullOrEmpty(_data.generalAttr.obj_parent_id))
            {
                foreach (var item in hierarchyItemDatas3D)
                {
                    if (item.data.generalAttr.obj_id == _data.generalAttr.obj_parent_id)
                    {
                        item.childeren.Add(newData);
                        newData.parent = item;
                        
                        HierarchyItemData parent = item;
                        // The loop adds one for the parent and one for each ancestor above it. A
                        // parent at the top level gives depth 1; a parent under one top-level row
                        // gives 2.
                        while (parent != null)
                        {
                            newData.layer += 1;
                            parent = parent.parent;
                        }
                        // The first row with a matching obj_id is taken as the parent.
                        break;
                    }
                }
            }
            hierarchyItemDatas3D.Add(newData);
        }
        else if (mode == Mode.Mode2D)
        {
            if (!string.IsNullOrEmpty(_data.generalAttr.obj_parent_id))
            {
                foreach (var item in hierarchyItemDatas2D)
                {
                    if (item.data.generalAttr.obj_id == _data.generalAttr.obj_parent_id)
                    {
                        item.childeren.Add(newData);
                        newData.parent = item;
                        
                        HierarchyItemData parent = item;
                        while (parent != null)
                        {
                            newData.layer += 1;
                            parent = parent.parent;
                        }
                        break;
                    }
                }
            }
            hierarchyItemDatas2D.Add(newData);
        }
        UpdateinfinityScroll(mode);
    }
    /// <summary>
    /// Binds obj to every row whose data compares equal (==) to data; the last such row is the one
    /// placed below its parent. A row whose parent is still missing keeps its place. The memory
    /// recording and the row rebuild run even when no row matched.
    /// </summary>
    public void CombineHierarchyDataWithObject(Mode mode, ObjectData data, GameObject obj)
    {
        if (mode == Mode.Mode3D)
        {
            HierarchyItemData dataItem = null;
            foreach (var item in hierarchyItemDatas3D)
            {
                if (item.data == data)
                {
                    item.obj = obj;
                    // The depth is copied by hand here because the layer setter ran while obj was
                    // still null.
                    obj.GetComponent<EngineTag>().layer = item.layer;
                    dataItem = item;
                }
            }
            if (dataItem != null)
            {
                if (!string.IsNullOrEmpty(dataItem.data.generalAttr.obj_parent_id))
                {
                    HierarchyItemData parentItem = null;
                    foreach (var item in hierarchyItemDatas3D)
                    {
                        // No break here, so when several rows share the parent id, the last one
                        // wins, while AddObjectToHierarchy takes the first.
                        if (item.data.generalAttr.obj_id == dataItem.data.generalAttr.obj_parent_id)
                        {
                            parentItem = item;
                        }
                    }
                    if (parentItem != null)
                    {
                        dataItem.parent = parentItem;
                        // AddObjectToHierarchy may already have linked the row when the parent was
                        // present, so the Contains check keeps the child from being listed twice.
                        if (!parentItem.childeren.Contains(dataItem))
                        {
                            parentItem.childeren.Add(dataItem);
                        }
                        dataItem.layer = dataItem.parent.layer + 1;
                        int parentIndex = hierarchyItemDatas3D.IndexOf(parentItem);
                        int dataItemIndex = hierarchyItemDatas3D.IndexOf(dataItem);
                        // The row is moved only when it sits before its parent. Removing it shifts
                        // the parent one place left, so inserting at the old parentIndex lands it
                        // directly after the parent: [C, P] with parentIndex 1 becomes [P] and
                        // then [P, C].
                        if (parentIndex > dataItemIndex)
                        {
                            hierarchyItemDatas3D.Remove(dataItem);
                            hierarchyItemDatas3D.Insert(parentIndex, dataItem);
                            // Pulls the moved row's unselected descendants in directly after it.
                            UpdatDataChildPos(hierarchyItemDatas3D, dataItem);
                        }
                    }
                }
            }
        }
        else if (mode == Mode.Mode2D)
        {
            HierarchyItemData dataItem = null;
            foreach (var item in hierarchyItemDatas2D)
            {
                if (item.data == data)
                {
                    item.obj = obj;
                    obj.GetComponent<EngineTag>().layer = item.layer;
                    dataItem = item;
                }
            }

            if (dataItem != null)
            {
                if (!string.IsNullOrEmpty(dataItem.data.generalAttr.obj_parent_id))
                {
                    HierarchyItemData parentItem = null;
                    foreach (var item in hierarchyItemDatas2D)
                    {
                        if (item.data.generalAttr.obj_id == dataItem.data.generalAttr.obj_parent_id)
                        {
                            parentItem = item;
                        }
                    }
                    if (parentItem != null)
                    {
                        dataItem.parent = parentItem;
                        if (!parentItem.childeren.Contains(dataItem))
                        {
                            parentItem.childeren.Add(dataItem);
                        }
                        dataItem.layer = dataItem.parent.layer + 1;
                        int parentIndex = hierarchyItemDatas2D.IndexOf(parentItem);
                        int dataItemIndex = hierarchyItemDatas2D.IndexOf(dataItem);
                        if (parentIndex > dataItemIndex)
                        {
                            hierarchyItemDatas2D.Remove(dataItem);
                            hierarchyItemDatas2D.Insert(parentIndex, dataItem);
                            UpdatDataChildPos(hierarchyItemDatas2D, dataItem);
                        }
                    }
                }
            }
        }

        memoryRecorder.TryGetMemory(data.generalAttr.obj_id, obj);
        UpdateinfinityScroll(mode);
    }

    /// <summary>
    /// Handler for EngineObject.OnRemoveItem, also called directly with record false. The 3D list
    /// is searched first, then the 2D list. The row and all its descendants leave the list and
    /// their objects are cleaned. The memory entry is dropped even when neither list holds the
    /// object.
    /// </summary>
    public void RemoveObjectToHierarchy(EngineTag tag, bool record = true)
    {
        // HierarchyItemToJSON snapshots the list of EngineStatus.CurrentViewMode. The snapshot is
        // taken before anything is removed, so it still lists the rows being deleted.
        JObject preJson = HierarchyItemToJSON();

        memoryRecorder.RemoveMeneory(tag.gameObject);
        // LastOrDefault picks the last row bound to this GameObject.
        HierarchyItemData removeItem = hierarchyItemDatas3D.LastOrDefault(item => item.obj == tag.gameObject);
        JObject aftJSON;
        if (removeItem != null)
        {
            // The descendants come in depth-first order and are serialised before the removed row.
            // In "AftObjs", children therefore come before their parent.
            var childerns = GetChildren(hierarchyItemDatas3D, removeItem);
            JArray addObjsJson = new JArray();
            JArray removeObjsJson = new JArray();
            foreach (var child in childerns)
            {
                hierarchyItemDatas3D.Remove(child);

                addObjsJson.Add(child.data.ToJson());
                removeObjsJson.Add(new JObject { { "id", child.data.generalAttr.obj_id } });
                // Every descendant row must have a bound object with an EngineTag here.
                EngineObject.CleanObject(child.obj.GetComponent<EngineTag>());
            }

            hierarchyItemDatas3D.Remove(removeItem);
            addObjsJson.Add(removeItem.data.ToJson());
            removeObjsJson.Add(new JObject { { "id", removeItem.data.generalAttr.obj_id } });

            // The undo entry pairs the full object JSON ("AftObjs") with the earlier order, and
            // the bare ids ("PreObjs") with the later order. UndoExist recreates what is under
            // "AftObjs" and deletes what is under "PreObjs", so whichever snapshot comes back
            // either restores the objects or removes them again.
            preJson.Add("AftObjs", addObjsJson);
            aftJSON = HierarchyItemToJSON();
            aftJSON.Add("PreObjs", removeObjsJson);
            // Callers that must not add an undo step pass record false.
            if (record)
            {
                EngineUndoHelper.RecordExist(new EngineUndoHelper.ModifyCatch { obj = null, preJSON = preJson, aftJSON = aftJSON });
            }
            // The object itself is cleaned only after the undo entry has been recorded from its
            // data.
            EngineObject.CleanObject(tag);
            // The row must also be unlinked from its parent, or GetChildren would keep reaching it
            // through the parent's childeren.
            removeItem.parent?.childeren.Remove(removeItem);
            UpdateinfinityScroll(Mode.Mode3D);
            return;
        }


        // The 2D list is searched only when the object wasn't in the 3D list.
        removeItem = hierarchyItemDatas2D.LastOrDefault(item => item.obj == tag.gameObject);
        if (removeItem != null)
        {
            var childerns = GetChildren(hierarchyItemDatas2D, removeItem);
            JArray addObjsJson = new JArray();
            JArray removeObjsJson = new JArray();
            foreach (var child in childerns)
            {
                hierarchyItemDatas2D.Remove(child);

                addObjsJson.Add(child.data.ToJson());
                removeObjsJson.Add(new JObject { { "id", child.data.generalAttr.obj_id } });
                EngineObject.CleanObject(child.obj.GetComponent<EngineTag>());
            }

            hierarchyItemDatas2D.Remove(removeItem);
            addObjsJson.Add(removeItem.data.ToJson());
            removeObjsJson.Add(new JObject { { "id", removeItem.data.generalAttr.obj_id } });

            preJson.Add("AftObjs", addObjsJson);
            aftJSON = HierarchyItemToJSON();
            aftJSON.Add("PreObjs", removeObjsJson);
            if (record)
            {
                EngineUndoHelper.RecordExist(new EngineUndoHelper.ModifyCatch { obj = null, preJSON = preJson, aftJSON = aftJSON });
            }
            EngineObject.CleanObject(tag);
            removeItem.parent?.childeren.Remove(removeItem);
            UpdateinfinityScroll(Mode.Mode2D);
            return;
        }
    }
    #region InfinityScroll

    /// <summary>
    /// Records the current selection as an undo step, then clears it.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
        if (EngineSelection.Objects != new List<GameObject>())
        {
            EngineUndoHelper.RecordSelection(EngineSelection.Objects, new List<GameObject>());
        }
        EngineSelection.Objects = new List<GameObject>();
    }
    /// <summary>
    /// Reads the row's isFold flag and doesn't change it. When it is false, the rows of the
    /// unfolded descendants are shown; otherwise all descendant rows are hidden. The per-row
    /// NoUpdate calls skip relayout, so one UpdateAllItemPosAndStatus call positions every row
    /// afterwards.
    /// </summary>
    public void ExpendFolder(HierarchyItemData data, Mode mode)
    {
        if (mode == Mode.Mode3D)
        {
            if (!data.data.generalAttr.isFold)
            {
                OpenFolder(data, mode);
            }
            else
            {
                CloseFolder(data, mode);
            }
            infinityScroll3D.UpdateAllItemPosAndStatus(false);

        }
        else
        {
            if (!data.data.generalAttr.isFold)
            {
                OpenFolder(data, mode);
            }
            else
            {
                CloseFolder(data, mode);
            }
            infinityScroll2D.UpdateAllItemPosAndStatus(false);
        }
    }
    /// <summary>
    /// Shows each direct child's row, then recurses into that child. The condition tests the fold
    /// flag of data, so a folded child still gets its own row but its children stay hidden.
    /// </summary>
    void OpenFolder(HierarchyItemData data, Mode mode)
    {
        if (mode == Mode.Mode3D)
        {
            foreach (var item in hierarchyItemDatas3D)
            {
                // The index is the row's list position, which is the id the scroll view uses.
                int index = hierarchyItemDatas3D.IndexOf(item);
                if (item.parent == data && !item.parent.data.generalAttr.isFold)
                {
                    infinityScroll3D.AddItemWithIndexNoUpdate(index);
                    OpenFolder(item, mode);
                }
            }
        }
        else
        {
            foreach (var item in hierarchyItemDatas2D)
            {
                int index = hierarchyItemDatas2D.IndexOf(item);
                if (item.parent == data && !item.parent.data.generalAttr.isFold)
                {
                    infinityScroll2D.AddItemWithIndexNoUpdate(index);

                    OpenFolder(item, mode);
                }
            }
        }
    }
    /// <summary>
    /// Hides the rows of all descendants at any depth, whatever their own fold flags are.
    /// </summary>
    void CloseFolder(HierarchyItemData data, Mode mode)
    {
        if (mode == Mode.Mode3D)
        {
            foreach (var item in hierarchyItemDatas3D)
            {
                int index = hierarchyItemDatas3D.IndexOf(item);
                if (item.parent == data)
                {
                    infinityScroll3D.RemoveItemWithIndexNoUpdate(index);
                    CloseFolder(item, mode);
                }
            }
        }
        else
        {
            foreach (var item in hierarchyItemDatas2D)
            {
                int index = hierarchyItemDatas2D.IndexOf(item);
                if (item.parent == data)
                {
                    infinityScroll2D.RemoveItemWithIndexNoUpdate(index);

                    CloseFolder(item, mode);
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds the mode's rows from scratch: it clears every row, then adds, in list order, each
    /// index whose ancestors are all unfolded. For [A (top, folded), B (child of A), C (top)] only
    /// indices 0 and 2 are shown. Because the method is async void, callers go on before a delayed
    /// rebuild runs.
    /// </summary>
    public async void UpdateinfinityScroll(Mode mode)
    {
        if (mode == Mode.Mode3D)
        {
            int retryTime = 0;
            // For 3D, waits in 100 ms steps until the scroll view reports it is initialised, so
            // early calls from Setup or undo are not lost.
            while (!infinityScroll3D.IsInit())
            {
                // Unity's synchronization context resumes the method on the main thread after each
                // await.
                await Task.Delay(100);
                retryTime++;
            }
            if(!infinityScroll3D.IsInit()  && retryTime>10){ return;}
            infinityScroll3D.RemoveAllItem();
            foreach (var item in hierarchyItemDatas3D)
            {
                int index = hierarchyItemDatas3D.IndexOf(item);
                if (item.parent == null)
                {
                    infinityScroll3D.AddItemWithIndex(index);
                    continue;
                }
                HierarchyItemData p = null;
                p = item.parent;
                bool isOver = false;
                // Walks up to the root, because a row is hidden if any ancestor is folded, not
                // only its direct parent.
                while (p != null)
                {
                    if (p.data.generalAttr.isFold)
                    {
                        isOver = true;
                        break;
                    }
                    p = p.parent;
                }
                if (isOver) { continue; }
                infinityScroll3D.AddItemWithIndex(index);
            }
        }
        else if (mode == Mode.Mode2D)
        {
            // The 2D view doesn't wait: a call made before its Init skips the rebuild.
            if(!infinityScroll2D.IsInit()){ return;}
            infinityScroll2D.RemoveAllItem();
            foreach (var item in hierarchyItemDatas2D)
            {
                int index = hierarchyItemDatas2D.IndexOf(item);
                if (item.parent == null)
                {
                    infinityScroll2D.AddItemWithIndex(index);
                    continue;
                }
                HierarchyItemData p = null;
                p = item.parent;
                bool isOver = false;
                while (p != null)
                {
                    if (p.data.generalAttr.isFold)
                    {
                        isOver = true;
                        break;
                    }
                    p = p.parent;
                }
                if (isOver) { continue; }
                infinityScroll2D.AddItemWithIndex(index);
            }
        }
    }

    /// <summary>
    /// Handler for EngineStatus.OnModeChange. It shows the new mode's scroll view and hides the
    /// other one. A view that isn't initialised yet gets Init first, and its visibility is set in
    /// the Init callback. The rows of the new mode are then rebuilt.
    /// </summary>
    public void OnObjectTypeSwitch(Mode mode)
    {
        if (mode == Mode.Mode3D)
        {
            if (!infinityScroll3D.IsInit())
            {
                infinityScroll3D.Init(() =>{ infinityScroll3D.gameObject.SetActive(true); });
            }
            else
            {
                infinityScroll3D.gameObject.SetActive(true);
            }

            if (!infinityScroll2D.IsInit())
            {
                infinityScroll2D.Init(() =>{infinityScroll2D.gameObject.SetActive(false); });
            }
            else
            {
                infinityScroll2D.gameObject.SetActive(false);
            }
        }
        else if (mode == Mode.Mode2D)
        {
            if (!infinityScroll3D.IsInit())
            {
                infinityScroll3D.Init(() =>{ infinityScroll3D.gameObject.SetActive(false); });
            }
            else
            {
                infinityScroll3D.gameObject.SetActive(false);
            }

            if (!infinityScroll2D.IsInit())
            {
                infinityScroll2D.Init(() =>{ infinityScroll2D.gameObject.SetActive(true); });
            }
            else
            {
                infinityScroll2D.gameObject.SetActive(true);
            }
        }
        UpdateinfinityScroll(mode);
    }


    /// <summary>
    /// Drops the selected rows into parent as its first children. Each moved row is unlinked,
    /// inserted directly after parent, given depth parent + 1, and followed by its unselected
    /// descendants. The ids, transforms, mediator order and an undo reorder step are then updated.
    /// </summary>
    public void PutObjectInChild(HierarchyItemData parent)
    {
        JObject preJSON = HierarchyItemToJSON();
        // Only the new depth of the dropped rows is checked against SettingData.MAXLAYER. If the
        // limit were 2, a parent at depth 2 would refuse children.
        if (parent.layer + 1 > SettingData.MAXLAYER)
        {
            PopupView.ShowSimpleAlarmPopup("EditPage/Warming/OverMaxLayerLimit");
            return;
        }
        // A row whose resource main_type is "module" can't take children, and the drop is ignored
        // without a message.
        if (parent.data.resourceData.main_type == "module") {
                   
            return;
        }
        List<HierarchyItemData> temp = EngineStatus.CurrentViewMode == Mode.Mode3D ? hierarchyItemDatas3D : hierarchyItemDatas2D;
        
        var movingObjsData = new List<HierarchyItemData>();


        var parentIndex = temp.IndexOf(parent);


        foreach (var item in temp)
        {
            // A row moves only if its object is selected and isn't the target itself. Rows with
            // the main types camera, module, curve or curve_cell never move.
            if (EngineSelection.Objects.Contains(item.obj) && item.obj != parent.obj  && item.data.resourceData.main_type!="camera" && item.data.resourceData.main_type!="module" && item.data.resourceData.main_type!="curve" && item.data.resourceData.main_type!="curve_cell")
            {
                HierarchyItemData p = parent;
                bool isParentChild = false;
                // The walk starts at parent, so a selected ancestor of the target is kept out; it
                // would otherwise become a child of its own descendant and close a loop in the
                // tree.
                while (p != null)
                {
                    if (p == item)
                    {
                        isParentChild = true;
                        break;
                    }
                    p = p.parent;
                }
                if (!isParentChild)
                {
                    // Every selected row becomes a direct child of parent, even one that was under
                    // another selected row, because it is unlinked from its old parent here.
                    movingObjsData.Add(item);
                    if (item.parent != null)
                    {
                        item.parent.childeren.Remove(item);
                    }
                    item.parent = null;
                    item.layer = 0;
                }
            }
        }

        // parentIndex was read before any move. If the row was after the parent, it goes to
        // parentIndex + 1. If it was before, its removal shifts the parent left, so inserting at
        // parentIndex still lands right after the parent: moving X in [X, P, Y] gives [P, X, Y].
        foreach (var item in movingObjsData)
        {
            var index = temp.IndexOf(item);
            item.parent = parent;
            // The parent is unfolded so the rows just dropped into it are visible.
            item.parent.data.generalAttr.isFold = false;
            parent.childeren.Add(item);
            temp.Remove(item);
            if (index > parentIndex)
            {
                temp.Insert(parentIndex + 1, item);
            }
            else
            {
                temp.Insert(parentIndex, item);
            }

            item.layer = item.parent.layer + 1;
            // The moved row's descendants are still at its old position, so they are pulled in
            // after it with fresh depths.
            UpdatDataChildPos(temp, item);
            // obj_parent_id is kept in step, so saved data and a later
            // CombineHierarchyDataWithObject see the new parent.
            item.data.generalAttr.obj_parent_id = parent.data.generalAttr.obj_id;
        }
        UpdateinfinityScroll(EngineStatus.CurrentViewMode);

        ReorderGameObject();

        // The "after" snapshot is taken only when the lists, the transforms and the mediator are
        // all updated.
        EngineUndoHelper.RecordReorder(preJSON, HierarchyItemToJSON());

    }
    /// <summary>
    /// Drops the selected rows beside neighbor as its siblings: offset 0 places them before
    /// neighbor, offset 1 after neighbor and its descendant rows. Each moved row takes neighbor's
    /// parent and depth, and its descendants follow it with their depths shifted by the same
    /// amount.
    /// </summary>
    public void PutObjectOutsideChild(HierarchyItemData neighbor, int offset)
    {
        JObject preJSON = HierarchyItemToJSON();

        List<HierarchyItemData> temp = EngineStatus.CurrentViewMode == Mode.Mode3D ? hierarchyItemDatas3D : hierarchyItemDatas2D;

        var movingObjsData = new List<HierarchyItemData>();
        foreach (var item in temp)
        {
            if (EngineSelection.Objects.Contains(item.obj) && item.obj != neighbor.obj )
            {
                // The walk starts at neighbor's parent. A selected ancestor of neighbor is kept
                // out, because it would become a child of its own descendant.
                HierarchyItemData p = neighbor.parent;
                bool isParentChild = false;
                while (p != null)
                {
                    if (p == item) { isParentChild = true; break; }
                    p = p.parent;
                }
                if (!isParentChild)
                {
                    movingObjsData.Add(item);
                    if (item.parent != null)
                    {
                        // Except builds a new list without item; it also drops any duplicate
                        // entries, since Except compares as a set.
                        item.parent.childeren = item.parent.childeren.Except(new List<HierarchyItemData> { item }).ToList();
                    }
                    // Cleared here and rewritten from neighbor once the row is placed.
                    item.data.generalAttr.obj_parent_id = "";
                    item.parent = null;
                }
            }
        }

        // All moved rows leave the list first, so the positions found below count only the rows
        // that stay.
        foreach (var item in movingObjsData)
        {
            temp.Remove(item);
        }
        foreach (var item in movingObjsData)
        {
            // The descendants still hang off item through childeren, because only item was cut
            // from its own parent, so GetChildren finds them and lifts them out too.
            var children = GetChildren(temp, item);
            foreach (var child in children)
            {
                temp.Remove(child);
            }

            // Looked up again for each moved row, because the previous insertions shift neighbor.
            var index = temp.IndexOf(neighbor);
            var indexOffset = 0;
            // With offset 1, the rows that follow neighbor at a greater depth belong to it and are
            // skipped. For [N(0), a(1), b(2), M(0)] the count stops at M with indexOffset 3; the
            // decrement makes it 2, and the row goes in at 0 + 2 + 1 = 3, between b and M. For
            // [N(0), a(1)] the list ends and the row goes at 2, the end.
            if (offset == 1 && (index + 1) < temp.Count && temp[index + 1].layer > neighbor.layer)
            {
                indexOffset = 1;
                while (temp[index + indexOffset].layer > neighbor.layer)
                {
                    indexOffset++;
                    if (index + indexOffset >= temp.Count) { break; }
                }
                indexOffset--;
            }

            temp.Insert(index + indexOffset + offset, item);
            
            // The shift is taken before the depth changes and is relative to the row's old depth.
            // A row at depth 2 dropped beside a top-level neighbor gives -2, so its child at depth
            // 3 becomes 1.
            int layerOffset = neighbor.layer - item.layer;
            item.layer = neighbor.layer;
            item.parent = neighbor.parent;
            if (item.parent != null)
            {
                // The row is added at the end of the parent's childeren whatever its row position;
                // UpdatDataChildPos sorts childeren by row order when it next runs on that parent.
                item.parent.childeren.Add(item);
            }
            for (var i = 0; i < children.Count; i++)
            {
                // The descendants are reinserted right after item in the depth-first order
                // GetChildren produced.
                temp.Insert(index + indexOffset + offset + i + 1, children[i]);
                children[i].layer += layerOffset;
            }

            // An empty parent id (a top-level neighbor) makes the moved row top-level too.
            item.data.generalAttr.obj_parent_id = neighbor.data.generalAttr.obj_parent_id;
        }
        UpdateinfinityScroll(EngineStatus.CurrentViewMode);

        ReorderGameObject();

        EngineUndoHelper.RecordReorder(preJSON, HierarchyItemToJSON());
    }

    /// <summary>
    /// Same drop as the overload above, with two differences. Neighbor is the row bound to tag's
    /// object, and that row must exist in the current mode's list. The moved rows are reset to
    /// depth 0 first, and descendant depths are recomputed from their parents instead of shifted.
    /// </summary>
    public void PutObjectOutsideChild(EngineTag tag, int offset)
    {
        JObject preJSON = HierarchyItemToJSON();

        List<HierarchyItemData> temp = EngineStatus.CurrentViewMode == Mode.Mode3D ? hierarchyItemDatas3D : hierarchyItemDatas2D;

        var neighbor = temp.LastOrDefault(item => item.obj == tag.gameObject);

        var movingObjsData = new List<HierarchyItemData>();
        foreach (var item in temp)
        {
            if (EngineSelection.Objects.Contains(item.obj) && item.obj != neighbor.obj)
            {
                HierarchyItemData p = neighbor.parent;
                bool isParentChild = false;
                while (p != null)
                {
                    if (p == item) { isParentChild = true; break; }
                    p = p.parent;
                }
                if (!isParentChild)
                {

                    movingObjsData.Add(item);
                    if (item.parent != null)
                    {
                        item.parent.childeren = item.parent.childeren.Except(new List<HierarchyItemData> { item }).ToList();
                    }
                    item.data.generalAttr.obj_parent_id = "";
                    item.parent = null;
                    item.layer = 0;
                }
            }
        }

        foreach (var item in movingObjsData)
        {
            temp.Remove(item);
        }
        foreach (var item in movingObjsData)
        {
            var children = GetChildren(temp, item);
            foreach (var child in children)
            {
                temp.Remove(child);
            }

            var index = temp.IndexOf(neighbor);

            int indexOffset = 0;
            if (offset == 1 && (index + 1) < temp.Count && temp[index + 1].layer > neighbor.layer)
            {
                indexOffset = 1;
                while (temp[index + indexOffset].layer > neighbor.layer)
                {
                    indexOffset++;
                    if (index + indexOffset >= temp.Count) { break; }
                }
                indexOffset--;
            }

            temp.Insert(index + indexOffset + offset, item);

            int layerOffset = neighbor.layer - item.layer;
            item.layer = neighbor.layer;
            item.parent = neighbor.parent;
            if (item.parent != null)
            {
                item.parent.childeren.Add(item);
            }
            for (var i = 0; i < children.Count; i++)
            {
                temp.Insert(index + indexOffset + offset + i + 1, children[i]);
                // Depth-first order puts every parent before its children, so child.parent.layer
                // has already been updated when each child is reached.
                children[i].layer = children[i].parent.layer + 1;
            }

            item.data.generalAttr.obj_parent_id = neighbor.data.generalAttr.obj_parent_id;
        }
        UpdateinfinityScroll(EngineStatus.CurrentViewMode);

        ReorderGameObject();

        EngineUndoHelper.RecordReorder(preJSON, HierarchyItemToJSON());
    }




    /// <summary>
    /// Returns all descendants in depth-first order: each child is followed by its own
    /// descendants. An item without children gives an empty list.
    /// </summary>
    List<HierarchyItemData> GetChildren(List<HierarchyItemData> datas, HierarchyItemData parent)
    {
        // Follows only the childeren links; datas plays no part in the result. A with children [B,
        // C], where B has [D], gives [B, D, C].
        List<HierarchyItemData> children = new List<HierarchyItemData>();
        foreach (var item in parent.childeren)
        {
            children.Add(item);
            children.AddRange(GetChildren(datas, item));
        }
        return children;
    }

    /// <summary>
    /// Copies list order onto the Transform tree in both modes. Each object is parented to its
    /// parent row's object, or to the mode's root, and then made last sibling; doing this in list
    /// order leaves the siblings ordered as the rows. Every row must have a bound object.
    /// SetParent(Transform) keeps world positions.
    /// </summary>
    void ReorderGameObject()
    {
        foreach (var item in hierarchyItemDatas3D)
        {
            if (item.parent != null)
            {
                item.obj.transform.SetParent(item.parent.obj.transform);
            }
            else
            {
                item.obj.transform.SetParent(EngineObject.root3D.transform);
            }
            item.obj.transform.SetAsLastSibling();
        }

        foreach (var item in hierarchyItemDatas2D)
        {
            if (item.parent != null)
            {
                item.obj.transform.SetParent(item.parent.obj.transform);
            }
            else
            {
                item.obj.transform.SetParent(EngineObject.root2D.transform);
            }
            item.obj.transform.SetAsLastSibling();
        }
        ReorderObject();
    }

    /// <summary>
    /// Sends the obj_id of every row to the mediator, 3D rows first, then 2D rows, each in list
    /// order.
    /// </summary>
    void ReorderObject()
    {
        var ids = new List<string>();
        hierarchyItemDatas3D.ForEach(item =>
        {
            ids.Add(item.data.generalAttr.obj_id);
        });
        hierarchyItemDatas2D.ForEach(item =>
        {
            ids.Add(item.data.generalAttr.obj_id);
        });
        leftPanel.mediator.ReorderObject(ids);
    }

    void UpdatDataChildPos(List<HierarchyItemData> hierarchyItemDatas, HierarchyItemData targetData)
    {
        // The children are taken in their current row order, which a drop into a parent does not
        // keep in the child list (it adds to the list's end but puts the row first).
        targetData.childeren = targetData.childeren.OrderBy(item => hierarchyItemDatas.IndexOf(item)).ToList();
        // Children are handled from last to first, and each is inserted directly after the target,
        // so the first child ends up first. For target T with children [c1, c2]: c2 goes right
        // after T, then c1 goes right after T, which gives T, c1, c2. Selected children are left
        // where they are for the caller to place.
        for (int i = targetData.childeren.Count - 1; i >= 0; i--)
        {
            if (!EngineSelection.Objects.Contains(targetData.childeren[i].obj))
            {
                hierarchyItemDatas.Remove(targetData.childeren[i]);
                // Read again after the removal, because removing a child that sat before the
                // target shifts the target left.
                int targetIndex = hierarchyItemDatas.IndexOf(targetData) + 1;
                targetData.childeren[i].layer = targetData.childeren[i].parent.layer + 1;
                // When the target is the last row, the child is appended.
                if (hierarchyItemDatas.Count > targetIndex)
                {
                    hierarchyItemDatas.Insert(targetIndex, targetData.childeren[i]);
                }
                else
                {
                    hierarchyItemDatas.Add(targetData.childeren[i]);
                }
                // The recursion places the whole subtree, so grandchildren end up after their own
                // parent, before the next child.
                UpdatDataChildPos(hierarchyItemDatas, targetData.childeren[i]);
            }
        }
    }

    /// <summary>
    /// id is a row id from the scroll view, that is, an index into the mode's list. An index past
    /// the end gives null.
    /// </summary>
    public HierarchyItemData GetResourceItemData(Mode mode, int id)
    {
        if (mode == Mode.Mode3D)
        {
            if (id >= hierarchyItemDatas3D.Count) return null;
            return hierarchyItemDatas3D[id];
        }
        else if (mode == Mode.Mode2D)
        {
            if (id >= hierarchyItemDatas2D.Count) return null;
            return hierarchyItemDatas2D[id];
        }
        return null;
    }

    /// <summary>
    /// Does nothing until Setup has found the scroll rects. Up and Down move the selection to the
    /// previous or next visible row, taking the first selected object as the current one. The keys
    /// are ignored while a UI element has focus. Each frame the drag auto-scroll speed is also
    /// applied.
    /// </summary>
    private void Update()
    {
        if (scrollRect3D == null) { return;}
        if (Input.GetKeyDown(KeyCode.UpArrow) && EventSystem.current.currentSelectedGameObject==null)
        {
            if (EngineStatus.CurrentViewMode == Mode.Mode3D && EngineSelection.Objects.Count>0)
            {
                var item = hierarchyItemDatas3D.LastOrDefault((entry) => entry.obj == EngineSelection.Objects[0]);
                if (item != null)
                {
                    var itemIndex = hierarchyItemDatas3D.IndexOf(item);
                    var childern = infinityScroll3D.GetIdList();
                    // GetIdList gives the shown row ids in display order. A selected row that is
                    // hidden under a folded ancestor gives -1, so Up does nothing and Down selects
                    // the first shown row.
                    var itemOrder = childern.IndexOf(itemIndex);
                    if(itemOrder>0){
                        int preIndex = childern[itemOrder-1];
                        if(EngineSelection.Objects != new List<GameObject> { hierarchyItemDatas3D[preIndex].obj }){
                            EngineUndoHelper.RecordSelection(EngineSelection.Objects, new List<GameObject> { hierarchyItemDatas3D[preIndex].obj });
                        }
                        EngineSelection.Objects = new List<GameObject> { hierarchyItemDatas3D[preIndex].obj };
                    }
                    
                }
            }else if(EngineStatus.CurrentViewMode == Mode.Mode2D && EngineSelection.Objects.Count>0){
                var item = hierarchyItemDatas2D.LastOrDefault((entry) => entry.obj == EngineSelection.Objects[0]);
                if (item != null)
                {
                    var itemIndex = hierarchyItemDatas2D.IndexOf(item);
                    var childern = infinityScroll2D.GetIdList();
                    var itemOrder = childern.IndexOf(itemIndex);
                    if(itemOrder>0){
                        int preIndex = childern[itemOrder-1];
                        if(EngineSelection.Objects != new List<GameObject> { hierarchyItemDatas2D[preIndex].obj }){
                            EngineUndoHelper.RecordSelection(EngineSelection.Objects, new List<GameObject> { hierarchyItemDatas2D[preIndex].obj });
                        }
                        EngineSelection.Objects = new List<GameObject> { hierarchyItemDatas2D[preIndex].obj };
                    }
                    
                }
            }
        }
        else if (Input.GetKeyDown(KeyCode.DownArrow) && EventSystem.current.currentSelectedGameObject==null)
        {
            if (EngineStatus.CurrentViewMode == Mode.Mode3D && EngineSelection.Objects.Count > 0)
            {
                var item = hierarchyItemDatas3D.LastOrDefault((entry) => entry.obj == EngineSelection.Objects[0]);
                if (item != null)
                {
                    var itemIndex = hierarchyItemDatas3D.IndexOf(item);
                    var childern = infinityScroll3D.GetIdList();
                    var itemOrder = childern.IndexOf(itemIndex);
                    if(itemOrder<childern.Count-1){
                        int preIndex = childern[itemOrder+1];
                        if(EngineSelection.Objects != new List<GameObject> { hierarchyItemDatas3D[preIndex].obj }){
                            EngineUndoHelper.RecordSelection(EngineSelection.Objects, new List<GameObject> { hierarchyItemDatas3D[preIndex].obj });
                        }
                        EngineSelection.Objects = new List<GameObject> { hierarchyItemDatas3D[preIndex].obj };
                    }
                    
                }
            }
            else if (EngineStatus.CurrentViewMode == Mode.Mode2D && EngineSelection.Objects.Count > 0)
            {
                var item = hierarchyItemDatas2D.LastOrDefault((entry) => entry.obj == EngineSelection.Objects[0]);
                if (item != null)
                {
                    var itemIndex = hierarchyItemDatas2D.IndexOf(item);
                    var childern = infinityScroll2D.GetIdList();
                    var itemOrder = childern.IndexOf(itemIndex);
                    if(itemOrder<childern.Count-1){
                        int preIndex = childern[itemOrder+1];
                        if(EngineSelection.Objects != new List<GameObject> { hierarchyItemDatas2D[preIndex].obj }){
                            EngineUndoHelper.RecordSelection(EngineSelection.Objects, new List<GameObject> { hierarchyItemDatas2D[preIndex].obj });
                        }
                        EngineSelection.Objects = new List<GameObject> { hierarchyItemDatas2D[preIndex].obj };
                    }
                    
                }
            }
        }
        if (EngineStatus.CurrentViewMode == Mode.Mode3D)
        {
            // The speed is set every frame, which overrides the ScrollRect's own inertia; velocity
            // is 100 × volecity, so -5 gives -500. Only the current mode's view scrolls.
            scrollRect3D.velocity = new Vector2(0, 1000 * volecity / 10);
        }
        else if (EngineStatus.CurrentViewMode == Mode.Mode2D)
        {
            scrollRect2D.velocity = new Vector2(0, 1000 * volecity / 10);
        }
        // Releasing the mouse button stops both views and clears the drag speed.
        if (!Input.GetMouseButton(0) && volecity != 0)
        {
            scrollRect3D.velocity = Vector2.zero;
            scrollRect2D.velocity = Vector2.zero;
            volecity = 0.0f;
        }
    }

    /// <summary>
    /// Scroll speed factor set by DragItem: from -5 near and above the top edge to 5 near and below
    /// the bottom edge, 0 in between.
    /// </summary>
    float volecity = 0.0f;
    public void DragItem(Vector3 mousePos)
    {
        // While the pointer is over no window or over UGUI, the last speed is kept unchanged.
        if (EngineStatus.CurrentHoverWindow == Window.None || EngineStatus.CurrentHoverWindow == Window.UGUI) { return; }
        RectTransform rectTransform = null;
        if (EngineStatus.CurrentViewMode == Mode.Mode3D)
        {
            rectTransform = scrollRect3D.GetComponent<RectTransform>();
        }
        else if (EngineStatus.CurrentViewMode == Mode.Mode2D)
        {
            rectTransform = scrollRect2D.GetComponent<RectTransform>();
        }

        // The mouse is measured from the scroll rect's position and compared with half its height,
        // so the rect's pivot is taken as its vertical centre.
        Vector2 distVec = mousePos - rectTransform.position;
        if (distVec.y > rectTransform.rect.height / 2 - 20)
        {
            if (distVec.y < (rectTransform.rect.height / 2 + hierarchyItemHeight))
            {
                // Example with height 400 and row height 40: at y = 190 the speed is -((200 + 40)
                // - 190) / 40 × 2 = -2.5; from y = 240 upward it is -5.
                volecity = -((rectTransform.rect.height / 2 + hierarchyItemHeight) - distVec.y) / hierarchyItemHeight * 2;
                return;
            }
            volecity = -5.0f;
            return;
        }
        else if (distVec.y < -(rectTransform.rect.height / 2 - 20))
        {
            if (distVec.y < -(rectTransform.rect.height / 2 + hierarchyItemHeight))
            {
                volecity = 5.0f;
                return;
            }
            // With the same sizes, y = -190 gives -(-190 + 200 - 40) / 40 × 2 = 1.5; below y =
            // -240 it is 5.
            volecity = -(distVec.y + rectTransform.rect.height / 2 - hierarchyItemHeight) / hierarchyItemHeight * 2;
            return;
        }
        volecity = 0.0f;
    }
    public void ResetDrag()
    {
        volecity = 0.0f;
        scrollRect3D.velocity = Vector2.zero;
        scrollRect2D.velocity = Vector2.zero;
    }
    #endregion

    #region flow read data req
    /// <summary>
    /// Returns the live list of the current mode, not a copy, so changes to it change the
    /// hierarchy.
    /// </summary>
    public List<HierarchyItemData> GetHierarchyItemDatas()
    {
        if (EngineStatus.CurrentViewMode == Mode.Mode3D)
        {
            return hierarchyItemDatas3D;
        }
        else
        {
            return hierarchyItemDatas2D;
        }
    }

    /// <summary>
    /// Moves the row of engineTag's object to the top level at the end of the list, with its
    /// descendants after it, and unparents the transform. No undo step, row rebuild or mediator
    /// update happens here. The row must currently have a parent.
    /// </summary>
    public void PutObjectOutsideChild(EngineTag engineTag)
    {
        List<HierarchyItemData> temp = EngineStatus.CurrentViewMode == Mode.Mode3D ? hierarchyItemDatas3D : hierarchyItemDatas2D;

        HierarchyItemData movingData = null;
        // No break, so the last row holding this ObjectData is moved.
        foreach (var item in temp)
        {
            if (item.data == engineTag.ObjectData)
            {
                movingData = item;
            }
        }

        movingData.parent.childeren = movingData.parent.childeren.Except(new List<HierarchyItemData> { movingData }).ToList();
        movingData.data.generalAttr.obj_parent_id = "";
        movingData.parent = null;
        movingData.layer = 0;
        var children = GetChildren(temp, movingData);
        temp.Remove(movingData);
        foreach (var child in children)
        {
            temp.Remove(child);
        }

        temp.Add(movingData);
        foreach (var child in children)
        {
            temp.Add(child);
            // Depth-first order means each child's parent already has its new depth.
            child.layer = child.parent.layer + 1;
        }
        // SetParent(null) puts the object at the scene root, not under EngineObject.root3D or
        // root2D as ReorderGameObject does.
        engineTag.transform.SetParent(null);
    }
    /// <summary>
    /// Single-object form of PutObjectInChild without its checks, undo step or row rebuild.
    /// engineTag's row becomes the first child of parentTag's row, its descendants follow it, and
    /// its transform is reparented under the parent's transform. Both rows must be in the current
    /// mode's list.
    /// </summary>
    public void PutObjectInsideChild(EngineTag parentTag, EngineTag engineTag)
    {
        HierarchyItemData parentData = null;
        HierarchyItemData engineTagData = null;
        List<HierarchyItemData> temp = EngineStatus.CurrentViewMode == Mode.Mode3D ? hierarchyItemDatas3D : hierarchyItemDatas2D;

        foreach (var item in temp)
        {
            if (item.data == parentTag.ObjectData)
            {
                parentData = item;
            }
            if (item.data == engineTag.ObjectData)
            {
                engineTagData = item;
            }
        }

        int parentIndex = temp.IndexOf(parentData);


        engineTagData.parent?.childeren.Remove(engineTagData);
        engineTagData.parent = null;
        engineTagData.layer = 0;
        // The position is read before the row is removed, so the before-or-after test below
        // compares original positions.
        int engineTagDataIndex = temp.IndexOf(engineTagData);

        engineTagData.parent = parentData;
        engineTagData.parent.data.generalAttr.isFold = false;
        parentData.childeren.Add(engineTagData);
        temp.Remove(engineTagData);
        // Same rule as in PutObjectInChild: both branches land the row directly after the parent.
        if (engineTagDataIndex > parentIndex)
        {
            temp.Insert(parentIndex + 1, engineTagData);
        }
        else
        {
            temp.Insert(parentIndex, engineTagData);
        }

        engineTagData.layer = engineTagData.parent.layer + 1;
        UpdatDataChildPos(temp, engineTagData);

        engineTagData.data.generalAttr.obj_parent_id = parentData.data.generalAttr.obj_id;
        engineTag.gameObject.transform.SetParent(parentTag.gameObject.transform);
    }

    /// <summary>
    /// Snapshot of the current mode's list in row order: for each row its id, fold flag, depth and
    /// parent id ("" at the top level), together with the mode as an integer. UndoReorder,
    /// UndoExist and UndoReplace rebuild a list from this "Sort" array.
    /// </summary>
    public JObject HierarchyItemToJSON()
    {
        List<HierarchyItemData> temp = EngineStatus.CurrentViewMode == Mode.Mode3D ? hierarchyItemDatas3D : hierarchyItemDatas2D;
        JArray hierarchyArray = new JArray();
        foreach (var item in temp)
        {
            JObject order = new JObject
            {
                { "id", item.data.generalAttr.obj_id },
                { "isFold", item.data.generalAttr.isFold },
                { "Layer", item.layer },
                { "parent", item.parent == null ? "" : item.parent.data.generalAttr.obj_id }
            };
            hierarchyArray.Add(order);
        }
        JObject obj = new JObject {
            { "Mode", (int)EngineStatus.CurrentViewMode },
            { "Sort", hierarchyArray }
        };
        return obj;
    }

    #endregion

    #region flow undo req

    /// <summary>
    /// Handler for EngineUndoHelper.OnUpdate. Only the first entry's "Action" is read; other
    /// entries and unknown actions are ignored.
    /// </summary>
    public void UndoRequest(List<JToken> itemsJSON)
    {
        if (itemsJSON[0]["Action"].ToString() == "Reorder")
        {
            UndoReorder(itemsJSON[0]);
        }
        else if (itemsJSON[0]["Action"].ToString() == "Modify")
        {
            UndoModify(itemsJSON[0]);
        }
        else if (itemsJSON[0]["Action"].ToString() == "Exist")
        {
            UndoExist(itemsJSON[0]);
        }
        else if (itemsJSON[0]["Action"].ToString() == "Replace")
        {
            UndoReplace(itemsJSON[0]);
        }
    }
    /// <summary>
    /// Replaces the mode's list with rows rebuilt from the snapshot's "Sort". Each id is matched
    /// against the objects in EngineObject.objects, and ids without an object are skipped. A parent
    /// is found only if its entry came earlier in "Sort"; list order puts parents first. The rows
    /// and the transforms are then refreshed.
    /// </summary>
    void UndoReorder(JToken itemsJSON)
    {

        Mode mode = (Mode)(int)itemsJSON["Value"]["Mode"];
        List<HierarchyItemData> temp = mode == Mode.Mode3D ? hierarchyItemDatas3D : hierarchyItemDatas2D;
        temp.Clear();
        foreach (var order in itemsJSON["Value"]["Sort"])
        {
            var item = new HierarchyItemData();
            foreach (var tag in EngineObject.objects)
            {
                if (tag.GetComponent<EngineTag>().ObjectData.generalAttr.obj_id == order["id"].ToString())
                {
                    item.data = tag.GetComponent<EngineTag>().ObjectData;
                    item.obj = tag.gameObject;
                    // The stored depth goes through the layer setter, so the EngineTag is updated
                    // too.
                    item.layer = (int)order["Layer"];
                    item.data.generalAttr.isFold = (bool)order["isFold"];
                    if (!string.IsNullOrEmpty(order["parent"].ToString()))
                    {
                        foreach (var parent in temp)
                        {
                            if (parent.data.generalAttr.obj_id == (string)order["parent"])
                            {
                                item.parent = parent;
                                parent.childeren.Add(item);
                            }
                        }
                    }
                    temp.Add(item);
                }
            }
        }
        UpdateinfinityScroll(mode);
        ReorderGameObject();
    }

    /// <summary>
    /// Only the rows of the current mode are refreshed.
    /// </summary>
    void UndoModify(JToken itemsJSON)
    {
        UpdateinfinityScroll(EngineStatus.CurrentViewMode);
    }

    /// <summary>
    /// The user's resource with the object's res_id. When the resource is no longer in the user's
    /// data, a placeholder of type "module" is built from the res_id so the object can still be
    /// recreated.
    /// </summary>
    ResourceData ResourceDataOf(JToken objJSON)
    {
        var tempResourceData = DataStorage.Instance.UserResourceData.GetAllData().Where(item => ((ResourceData)item).res_id == objJSON["res_id"].ToString()).ToList().Select(item => (ResourceData)item).FirstOrDefault();
        if (tempResourceData != null)
        {
            return tempResourceData;
        }
        // res_id and sub_type are lower-cased, while res_name keeps the id as stored.
        return new ResourceData(){
            res_id = objJSON["res_id"].ToString().ToLower(),
            main_type = "module",
            sub_type = objJSON["res_id"].ToString().ToLower(),
            res_name = objJSON["res_id"].ToString()
        };
    }

    /// <summary>
    /// With "AftObjs", each listed object is recreated in order: data row, GameObject from the
    /// factory, tag, binding and project entry. Otherwise the objects whose ids are under "PreObjs"
    /// are removed together with their descendants. The list is then rebuilt from "Sort". Being
    /// async void, the method is still running after UndoRequest returns.
    /// </summary>
    async void UndoExist(JToken itemsJSON)
    {
        Mode mode = (Mode)(int)itemsJSON["Value"]["Mode"];
        List<HierarchyItemData> temp = mode == Mode.Mode3D ? hierarchyItemDatas3D : hierarchyItemDatas2D;
        if (itemsJSON["Value"]["AftObjs"] != null)
        {
            foreach (var objJSON in itemsJSON["Value"]["AftObjs"])
            {
                var objData = JsonConvert.DeserializeObject<ObjectData>(objJSON.ToString());
                objData.resourceData = ResourceDataOf(objJSON);
                leftPanel.AddObjectToHierarchy(mode, objData, null);
                var obj = new GameObject();

                // Each creation is awaited before the next starts, so the objects appear one at a
                // time in "AftObjs" order.
                await ObjFactory.Instance.Create(objData, obj);

                // Unity's == reports a destroyed GameObject as null, so this catches an object the
                // factory destroyed.
                if (obj == null)
                {
                    LogFile.Instance.WriteLog("Object Create Failed");
                }
                else
                {
                    EngineObject.AddEngineTag(obj, objData, (ObjectType)((int)mode + 1));
                }
                leftPanel.CombineHierarchyDataWithObject(mode, objData, obj);
                leftPanel.AddObjectToProject(objData);
            }
        }
        else
        {
            // Tags are collected and cleaned only after both loops, so EngineObject.objects isn't
            // cleaned from inside its own enumeration.
            var removeTags = new List<EngineTag>();
            foreach (var objJSON in itemsJSON["Value"]["PreObjs"])
            {
                foreach (EngineTag tag in EngineObject.objects)
                {
                    if (tag.GetComponent<EngineTag>().ObjectData.generalAttr.obj_id == objJSON["id"].ToString())
                    {
                        memoryRecorder.RemoveMeneory(tag.gameObject);
                        var removeItem = temp.LastOrDefault((item) => item.obj == tag.gameObject);
                        var childerns = GetChildren(temp, removeItem);
                        foreach (var child in childerns)
                        {
                            temp.Remove(child);
                            removeTags.Add(child.obj.GetComponent<EngineTag>());
                        }

                        temp.Remove(removeItem);
                        removeTags.Add(tag);
                        removeItem.parent?.childeren.Remove(removeItem);
                    }
                }
            }
            foreach (var tag in removeTags)
            {
                EngineObject.CleanObject(tag);
            }
        }
        // The rows placed by the steps above are discarded. "Sort" alone decides the final order,
        // the parents and the depths.
        temp.Clear();
        foreach (var order in itemsJSON["Value"]["Sort"])
        {
            var item = new HierarchyItemData();
            foreach (var tag in EngineObject.objects)
            {
                if (tag.GetComponent<EngineTag>().ObjectData.generalAttr.obj_id == order["id"].ToString())
                {
                    item.data = tag.GetComponent<EngineTag>().ObjectData;
                    item.obj = tag.gameObject;
                    item.layer = (int)order["Layer"];
                    item.data.generalAttr.isFold = (bool)order["isFold"];
                    if (!string.IsNullOrEmpty(order["parent"].ToString()))
                    {
                        foreach (var parent in temp)
                        {
                            if (parent.data.generalAttr.obj_id == (string)order["parent"])
                            {
                                item.parent = parent;
                                parent.childeren.Add(item);
                            }
                        }
                    }
                    temp.Add(item);
                    // Stops at the first object with the id, so each "Sort" entry gives one row.
                    break;
                }
            }
        }
        UpdateinfinityScroll(mode);
        ReorderGameObject();
    }

    /// <summary>
    /// Like UndoExist, but "AddObjs" is a single object JSON and "RemoveObjs" a single id, and both
    /// may be present; the add runs first. The removed object's descendants are unlinked and set to
    /// depth 0 rather than deleted, and only that object is cleaned. The list is then rebuilt from
    /// "Sort".
    /// </summary>
    async void UndoReplace(JToken itemsJSON)
    {
        UnityEngine.Debug.Log(itemsJSON.ToString());
        Mode mode = (Mode)(int)itemsJSON["Value"]["Mode"];
        List<HierarchyItemData> temp = mode == Mode.Mode3D ? hierarchyItemDatas3D : hierarchyItemDatas2D;
        if (itemsJSON["Value"]["AddObjs"] != null)
        {
            var objJSON = itemsJSON["Value"]["AddObjs"];
            var objData = JsonConvert.DeserializeObject<ObjectData>(objJSON.ToString());
            objData.resourceData = ResourceDataOf(objJSON);
            leftPanel.AddObjectToHierarchy(mode, objData, null);
            var obj = new GameObject();


            await ObjFactory.Instance.Create(objData, obj);
            if (obj == null)
            {
                LogFile.Instance.WriteLog("Object Create Failed");
            }
            else
            {
                EngineObject.AddEngineTag(obj, objData, (ObjectType)((int)mode + 1));
            }
            leftPanel.CombineHierarchyDataWithObject(mode, objData, obj);
            leftPanel.AddObjectToProject(objData);
        }
        if (itemsJSON["Value"]["RemoveObjs"] != null)
        {
            var objJSON = itemsJSON["Value"]["RemoveObjs"];
            EngineTag reomveTag = null;
            foreach (var tag in EngineObject.objects)
            {
                if (tag.GetComponent<EngineTag>().ObjectData.generalAttr.obj_id == objJSON["id"].ToString())
                {
                    reomveTag = tag;
                    memoryRecorder.RemoveMeneory(tag.gameObject);
                    var removeItem = temp.LastOrDefault((item) => item.obj == tag.gameObject);
                    var childerns = GetChildren(temp, removeItem);
                    foreach (var child in childerns)
                    {
                        child.parent?.childeren.Remove(child);
                        child.parent = null;
                        child.layer = 0;
                    }

                }
            }
            EngineObject.CleanObject(reomveTag);
        }
        // As in UndoExist, "Sort" alone decides the final rows.
        temp.Clear();
        foreach (var order in itemsJSON["Value"]["Sort"])
        {
            var item = new HierarchyItemData();
            foreach (var tag in EngineObject.objects)
            {
                if (tag.GetComponent<EngineTag>().ObjectData.generalAttr.obj_id == order["id"].ToString())
                {
                    item.data = tag.GetComponent<EngineTag>().ObjectData;
                    item.obj = tag.gameObject;
                    item.layer = (int)order["Layer"];
                    item.data.generalAttr.isFold = (bool)order["isFold"];
                    if (!string.IsNullOrEmpty(order["parent"].ToString()))
                    {
                        foreach (var parent in temp)
                        {
                            if (parent.data.generalAttr.obj_id == (string)order["parent"])
                            {
                                item.parent = parent;
                                parent.childeren.Add(item);
                            }
                        }
                    }
                    temp.Add(item);
                    break;
                }
            }
        }
        
        UpdateinfinityScroll(mode);
        ReorderGameObject();
    }
    #endregion

    /// <summary>
    /// Empties both lists and both views; the scene objects themselves are left alone.
    /// </summary>
    public void Reset(){
        hierarchyItemDatas3D = new List<HierarchyItemData>();
        hierarchyItemDatas2D = new List<HierarchyItemData>();
        UpdateinfinityScroll(Mode.Mode3D);
        UpdateinfinityScroll(Mode.Mode2D);
    }

    /// <summary>
    /// A row's position in these lists is its row id in the scroll view and its place in the
    /// display and Transform order.
    /// </summary>
    public List<HierarchyItemData> hierarchyItemDatas3D;
    public List<HierarchyItemData> hierarchyItemDatas2D;

    /// <summary>
    /// Removes the handlers Setup added to the static events; until it runs, those events keep this
    /// component referenced.
    /// </summary>
    public void Dispose()
    {
        EngineObject.OnRemoveItem -= RemoveObjectToHierarchy;
        EngineStatus.OnModeChange -= OnObjectTypeSwitch;
        EngineUndoHelper.OnUpdate -= UndoRequest;
        EngineSelection.OnSelectChange -= OnObjectSelect;
    }
}
