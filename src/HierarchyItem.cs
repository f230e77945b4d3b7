/*
 * Drives one row of the object hierarchy panel. OnShow binds the row to a
 * Hierarchy.HierarchyItemData looked up by index. The row then mirrors that object's name, type
 * icon, visibility, lock and fold state. It turns pointer input into selection, renaming,
 * visibility, lock and fold toggles, and drag-and-drop reparenting. Selection lives in the static
 * EngineSelection.Objects list and is changed by assigning a new list copy, usually after an
 * EngineUndoHelper.RecordSelection call. Dragging is coordinated through hierarchy.isDragingItem
 * and the dropMarker, whose dropAction decides what OnDrop does.
 */
using Engine;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static DropMarker;

public class HierarchyItem : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IDropHandler
{
    /// <summary>
    /// Passed to hierarchy.GetResourceItemData in OnShow, so it selects which data set the row
    /// index refers to.
    /// </summary>
    public Mode mode;
    /// <summary>
    /// UpdateIcon indexes this list up to 16, and the missing-data path uses 15, so it needs at
    /// least 17 sprites.
    /// </summary>
    public List<Sprite> iconList;

    public Hierarchy hierarchy;
    public DropMarker dropMarker;

    /// <summary>
    /// Null after a failed lookup in OnShow; SelectUpdate and OnChangeSelectObjectName return early
    /// in that case.
    /// </summary>
    public Hierarchy.HierarchyItemData data;
    public RectTransform root;
    public Image inputFieldPlusImage;
    public InputFieldPlus objectInputField;
    public Image typeIcon;
    public Image selectImage;
    public Button expendButton;
    public Image lockIcon;
    public Image expendIcon;
    public Image collapseIcon;
    public Button lockButton;
    public Button eyeButton;
    public Image eyeIcon;
    public Sprite eye;
    public Sprite hide;
    public Sprite lockSprite;
    public Sprite unlockSprite;
    /// <summary>
    /// These three colours are overwritten in Awake from ColorMap, so inspector values for them do
    /// not survive.
    /// </summary>
    public Color normalColor;
    public Color hoverColor;
    public Color selectColor;
    public Color normalTextColor;
    public Color disableTextColor;

    /// <summary>
    /// Guards the static event subscriptions in OnShow so that repeated OnShow calls subscribe only
    /// once; OnDestroy removes them.
    /// </summary>
    bool isAssign=false;

    void Awake()
    {
        eyeButton.onClick.AddListener(EyeSetActive);
        lockButton.onClick.AddListener(LockItem);
        expendButton.onClick.AddListener(ExpandItem);

        // normalColor gets alpha 0 so an unhovered, unselected row shows no highlight at all.
        ColorUtility.TryParseHtmlString(ColorMap.Grey1, out normalColor);
        normalColor.a = 0;
        ColorUtility.TryParseHtmlString(ColorMap.Blue5, out hoverColor);
        ColorUtility.TryParseHtmlString(ColorMap.Blue3, out selectColor);
    }

    void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
    {
        // A double click hides the overlay image and focuses the name field; OnChangeNameEndEdit
        // shows the overlay again when editing ends.
        if (eventData.clickCount == 2)
        {
            inputFieldPlusImage.gameObject.SetActive(false);
            objectInputField.ActivateInputField();
        }
    }

    void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
    {
        // Hovering always reveals the lock and eye buttons; OnPointerExit hides them again unless
        // the object is locked or hidden.
        lockButton.gameObject.SetActive(true);
        eyeButton.gameObject.SetActive(true);

        // While another row is being dragged, entering this row makes it the drop target and
        // places the marker from the pointer position.
        if (hierarchy.isDragingItem)
        {
            dropMarker.SetTraget(this.GetComponent<RectTransform>());
            dropMarker.SetPosition(eventData);
        }
        else
        {
            // A selected row keeps selectColor, so hover colour is applied only to unselected
            // rows.
            if (!EngineSelection.Objects.Contains(data.obj))
            {
                selectImage.color = hoverColor;
            }
        }
    }

    void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
    {
        // After the pointer leaves, each button stays visible only as an indicator: lock when
        // interactable is false, eye when active is false.
        lockButton.gameObject.SetActive(!data.data.generalAttr.interactable);
        eyeButton.gameObject.SetActive(!data.data.generalAttr.active);

        if (hierarchy.isDragingItem)
        {
            // Clearing the target as the pointer leaves keeps the marker from pointing at a row
            // the pointer is no longer over.
            dropMarker.SetTraget(null);
        }
        else
        {
            if (!EngineSelection.Objects.Contains(data.obj))
            {
                selectImage.color = normalColor;
            }
            else
            {
                selectImage.color = selectColor;
            }
        }
    }

    void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
    {
        // Locked objects (canSelect false) ignore presses entirely, so they cannot be selected
        // from the panel.
        if (!data.obj.GetComponent<EngineTag>().canSelect)
        {
            return;
        }

        // Single mode only adds on press, so a drag that starts on an already selected row keeps
        // the whole selection; OnPointerUp narrows it to this object when no drag happened.
        if (EngineStatus.SelectMode == EngineSelectMode.single)
        {
            if (!EngineSelection.Objects.Contains(data.obj))
            {
                List<GameObject> temp = new List<GameObject>(EngineSelection.Objects);
                temp.Add(data.obj);
                EngineSelection.Objects = temp;
            }
        }
        else if (EngineStatus.SelectMode == EngineSelectMode.multiple)
        {
            // Multiple mode toggles membership: an unselected object is appended and a selected
            // one is removed.
            if (!EngineSelection.Objects.Contains(data.obj))
            {
                List<GameObject> temp = new List<GameObject>(EngineSelection.Objects);
                temp.Add(data.obj);
                if (EngineSelection.Objects != temp)
                {
                    EngineUndoHelper.RecordSelection(EngineSelection.Objects, temp);
                }
                EngineSelection.Objects = temp;
            }
            else
            {
                List<GameObject> temp = new List<GameObject>(EngineSelection.Objects);
                temp.Remove(data.obj);
                if (EngineSelection.Objects != temp)
                {
                    EngineUndoHelper.RecordSelection(EngineSelection.Objects, temp);
                }
                EngineSelection.Objects = temp;
            }
        }
        else if (EngineStatus.SelectMode == EngineSelectMode.range)
        {
            // selfId is this row's index and selectId the index of an already selected row in the
            // list for the current view mode.
            int selfId = -1;
            int selectId = -1;
            List<Hierarchy.HierarchyItemData> hierarchyItemDatas = EngineStatus.CurrentViewMode == Mode.Mode3D ? hierarchy.hierarchyItemDatas3D : hierarchy.hierarchyItemDatas2D;
            List<GameObject> temp = new List<GameObject>(EngineSelection.Objects);
            // While this row has not been reached, selectId moves to each selected row found, so
            // it ends at the nearest selected row above; if none is above, the first selected row
            // below is used. Example: selected rows at 1 and 3 and self at 5 give selectId 3 and
            // then break.
            foreach (var itemData in hierarchyItemDatas)
            {
                if (itemData == data)
                {
                    selfId = hierarchyItemDatas.IndexOf(data);
                    if (!EngineSelection.Objects.Contains(data.obj) && !temp.Contains(data.obj))
                    {
                        temp.Add(data.obj);
                    }
                }
                else
                {
                    if (selfId == -1 || selectId == -1)
                    {
                        if (EngineSelection.Objects.Contains(itemData.obj))
                        {
                            selectId = hierarchyItemDatas.IndexOf(itemData);
                        }
                    }
                }
                if (selfId != -1 && selectId != -1)
                {
                    break;
                }
            }
            // GetRange(start, end - start) leaves out index end. For selfId 5 and selectId 3 it
            // takes rows 3 and 4. Row 5 is this row, already added above, so the whole span ends
            // up selected.
            if(selfId != -1 && selectId != -1)
            {
                int start = selfId < selectId ? selfId : selectId;
                int end = selectId < selfId ? selfId : selectId;
                var range = hierarchyItemDatas.GetRange(start, end - start);
                foreach (var selectItemData in range)
                {
                    if (!EngineSelection.Objects.Contains(selectItemData.obj) && !temp.Contains(selectItemData.obj))
                    {
                        temp.Add(selectItemData.obj);
                    }
                }
            }
            if (EngineSelection.Objects != temp)
            {
                EngineUndoHelper.RecordSelection(EngineSelection.Objects, temp);
            }
            EngineSelection.Objects = temp;
        }

        // A press clears any drop target left from an earlier drag.
        dropMarker.SetTraget(null);
    }

    void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
    {
        if (!data.obj.GetComponent<EngineTag>().canSelect)
        {
            return;
        }

        // Completes the single-mode click: a release with no drag replaces the selection with just
        // this object.
        if (EngineStatus.SelectMode == EngineSelectMode.single && !hierarchy.isDragingItem)
        {
            List<GameObject> temp = new List<GameObject>();
            temp.Add(data.obj);
            if (EngineSelection.Objects != temp)
            {
                EngineUndoHelper.RecordSelection(EngineSelection.Objects, temp);
            }
            EngineSelection.Objects = temp;
        }
    }

    void IBeginDragHandler.OnBeginDrag(PointerEventData eventData)
    {
        // Dragging an unselected row first adds it, so the dragged set always includes the row
        // under the pointer.
        if (!EngineSelection.Objects.Contains(data.obj))
        {
            List<GameObject> temp = new List<GameObject>(EngineSelection.Objects);
            temp.Add(data.obj);
            if (EngineSelection.Objects != temp)
            {
                EngineUndoHelper.RecordSelection(EngineSelection.Objects, temp);
            }
            EngineSelection.Objects = temp;
        }
        dropMarker.gameObject.SetActive(true);
        dropMarker.SetTraget(GetComponent<RectTransform>());
        // Other rows read this flag in their enter and exit handlers to switch from hover
        // highlighting to drop targeting.
        hierarchy.isDragingItem = true;
    }

    void IDragHandler.OnDrag(PointerEventData eventData)
    {
        // The marker recomputes its dropAction from the pointer, and the hierarchy receives the
        // screen mouse position.
        dropMarker.SetPosition(eventData);
        hierarchy.DragItem(Input.mousePosition);
    }

    void IEndDragHandler.OnEndDrag(PointerEventData eventData)
    {
        // Runs on the dragged row and ends the drag state that OnBeginDrag set up.
        dropMarker.gameObject.SetActive(false);
        hierarchy.isDragingItem = false;
        hierarchy.ResetDrag();
    }

    void IDropHandler.OnDrop(PointerEventData eventData)
    {
        dropMarker.gameObject.SetActive(false);
        // Runs on the row under the pointer at release. dropAction comes from the marker's last
        // SetPosition and chooses: child of this row, or sibling after (1) or before (0) it.
        switch (dropMarker.dropAction)
        {
            case DropAction.None:
                break;
            case DropAction.SetLastChild:
                hierarchy.PutObjectInChild(data);
                break;
            case DropAction.SetNextSibling:
                hierarchy.PutObjectOutsideChild(data, 1);
                break;
            case DropAction.SetPrevSibling:
                hierarchy.PutObjectOutsideChild(data, 0);
                break;
        }
    }

    public void OnShow(int id)
    {
        // Static events outlive a single binding, so they are subscribed once per component and
        // unsubscribed only in OnDestroy.
        if (!isAssign)
        {
            EngineSelection.OnSelectChange += SelectUpdate;
            EngineObject.OnNameChanged += OnChangeSelectObjectName;
            isAssign = true;
        }

        data = hierarchy.GetResourceItemData(mode, id);

        // With no data the row shows a placeholder text and iconList[15] and skips all other
        // binding.
        if (data == null)
        {
            objectInputField.text = "素材遺失";
            typeIcon.sprite = iconList[15];
            return;
        }

        // Indents by nesting depth: layer 0 gives an 8 px left offset and layer 2 gives (2 + 1) *
        // 8 = 24 px.
        root.offsetMin = new Vector2((data.layer + 1) * 8, 0);

        eyeIcon.sprite = data.data.generalAttr.active ? eye : hide;
        // Names stored with Unicode escape sequences are decoded for display; other names are
        // shown as they are.
        objectInputField.text = data.data.generalAttr.obj_name.ContainsUnicodeFormat() ? data.data.generalAttr.obj_name.UnicodeToString() : data.data.generalAttr.obj_name;
        UpdateIcon();
        lockButton.gameObject.SetActive(data.data.resourceData.res_id!="camera");
        if (!EngineSelection.Objects.Contains(data.obj))
        {
            selectImage.color = normalColor;
        }
        else
        {
            selectImage.color = selectColor;
        }
        // The expand button appears only for items with children, and exactly one of the expand
        // and collapse icons is shown, based on isFold.
        expendButton.gameObject.SetActive(data.childeren.Count>0);
        expendIcon.gameObject.SetActive(!data.data.generalAttr.isFold);
        collapseIcon.gameObject.SetActive(data.data.generalAttr.isFold);
        // These listeners are removed in OnHide, so every OnShow must be matched by an OnHide, or
        // changes fire twice.
        objectInputField.onValueChanged.AddListener(ChangeName);
        objectInputField.onEndEdit.AddListener(OnChangeNameEndEdit);
        lockButton.gameObject.SetActive(!data.data.generalAttr.interactable);
        eyeButton.gameObject.SetActive(!data.data.generalAttr.active);
    }

    public void OnHide(int id)
    {
        // Drops the name listeners before Reset clears the text, so clearing the field does not
        // rename the object.
        objectInputField.onValueChanged.RemoveListener(ChangeName);
        objectInputField.onEndEdit.RemoveListener(OnChangeNameEndEdit);

        Reset();
    }

    void SelectUpdate(List<GameObject> preObject, List<GameObject> newObject)
    {
        if (data == null)
        {
            return;
        }
        // Recolours from the new selection list passed by the event, not from
        // EngineSelection.Objects.
        if (!newObject.Contains(data.obj))
        {
            selectImage.color = normalColor;
        }
        else
        {
            selectImage.color = selectColor;
        }
    }

    void OnChangeSelectObjectName(EngineTag objName)
    {
        if (data == null)
        {
            return;
        }
        // Only reacts when the renamed object's ObjectData is the one bound to this row. Writing
        // the text only when it differs keeps the field from re-triggering ChangeName.
        if (objName.ObjectData == data.data)
        {
            if (objectInputField.text != objName.ObjectData.generalAttr.obj_name.UnicodeToString())
            {
                objectInputField.text = objName.ObjectData.generalAttr.obj_name.UnicodeToString();
            }
        }
    }

    void UpdateIcon()
    {
        lockIcon.sprite = data.data.generalAttr.interactable ? unlockSprite : lockSprite;
        // Picks the type icon from main_type, then from sub_type for image, video, module and
        // empty. Any other main_type gets iconList[16].
        switch (data.data.resourceData.main_type)
        {
            case "image":
                if(data.data.resourceData.sub_type== "gif")
                {
                    typeIcon.sprite = iconList[1];
                }
                else
                {
                    typeIcon.sprite = iconList[0];
                }
                break;
            case "video":
                if (data.data.resourceData.sub_type == "youtube")
                {
                    typeIcon.sprite = iconList[3];
                }
                else
                {
                    typeIcon.sprite = iconList[2];
                }
                break;
            case "audio":
                typeIcon.sprite = iconList[4];
                break;
            case "model":
                typeIcon.sprite = iconList[5];
                break;
            case "text":
                typeIcon.sprite = iconList[6];
                break;
            case "light":
                typeIcon.sprite = iconList[7];
                break;
            case "camera":
                typeIcon.sprite = iconList[8];
                break;
            case "webview":
                typeIcon.sprite = iconList[9];
                break;
            case "module":
            case "empty":
                if (data.data.resourceData.sub_type == "point_card")
                {
                    typeIcon.sprite = iconList[10];
                }
                else if (data.data.resourceData.sub_type == "scratch_card")
                {
                    typeIcon.sprite = iconList[11];
                }
                if (data.data.resourceData.sub_type == "quiz")
                {
                    typeIcon.sprite = iconList[12];
                }
                if (data.data.resourceData.sub_type == "iot")
                {
                    typeIcon.sprite = iconList[13];
                }
                if (data.data.resourceData.sub_type == "information_displayer")
                {
                    typeIcon.sprite = iconList[14];
                }
                if (data.data.resourceData.sub_type == "bezier")
                {
                    typeIcon.sprite = iconList[15];
                }
                break;
            case "curve":
                typeIcon.sprite = iconList[15];
                break;
            default:
                typeIcon.sprite = iconList[16];
                break;
        }
    }

    void EyeSetActive()
    {
        // The state snapshot is taken before the toggle, so the undo record holds both the old and
        // the new JSON.
        JObject preJSON = data.data.ToJson();
        data.data.generalAttr.active = !data.data.generalAttr.active;
        eyeIcon.sprite = data.data.generalAttr.active ? eye : hide;
        // Bezier groups also carry their own isEnable flag, which is kept equal to the active
        // state.
        if (data.obj.GetComponent<EngineBezierCellGroup>() != null)
        {
            data.obj.GetComponent<EngineBezierCellGroup>().isEnable = data.data.generalAttr.active;
        }
        data.obj.SetActive(data.data.generalAttr.active);
        // Listeners are told about the change only after the GameObject's active state has been
        // applied.
        EngineObject.OnActiveChanged?.Invoke(data.obj.GetComponent<EngineTag>());
        // 紀錄Undo
        List<EngineUndoHelper.ModifyCatch> modifyCatches = new List<EngineUndoHelper.ModifyCatch>();
        modifyCatches.Add(new EngineUndoHelper.ModifyCatch()
        {
            obj = data.obj,
            preJSON = preJSON,
            aftJSON = data.data.ToJson()
        });
        EngineUndoHelper.RecordModify(modifyCatches);
    }

    void ExpandItem()
    {
        // Stores the fold state in the object data, then asks the hierarchy to expand or collapse
        // the children for the current view mode.
        data.data.generalAttr.isFold = !data.data.generalAttr.isFold;
        expendIcon.gameObject.SetActive(!data.data.generalAttr.isFold);
        collapseIcon.gameObject.SetActive(data.data.generalAttr.isFold);
        hierarchy.ExpendFolder(data, EngineStatus.CurrentViewMode);
    }

    void LockItem() {
        if (data.obj != null)
        {
            data.data.generalAttr.interactable = !data.data.generalAttr.interactable;
            // canSelect mirrors interactable, which is what makes OnPointerDown and OnPointerUp
            // ignore locked objects.
            data.obj.GetComponent<EngineTag>().canSelect = data.data.generalAttr.interactable;
            lockIcon.sprite = data.data.generalAttr.interactable ? unlockSprite : lockSprite;
            // The object is removed from the selection after every lock toggle.
            EngineSelection.RemoveObj(data.obj);
        }
    }

    void ChangeName(string value)
    {
        if (data.obj != null)
        {
            // Fires on every keystroke, so one undo entry is recorded per change that differs from
            // the stored name.
            if (value != data.data.generalAttr.obj_name)
            {
                // 紀錄Undo
                JObject preJSON = data.data.ToJson();

                data.obj.GetComponent<EngineTag>().SetName(value);

                // 紀錄Undo
                List<EngineUndoHelper.ModifyCatch> modifyCatches = new List<EngineUndoHelper.ModifyCatch>();
                modifyCatches.Add(new EngineUndoHelper.ModifyCatch()
                {
                    obj = data.obj,
                    preJSON = preJSON,
                    aftJSON = data.data.ToJson()
                });
                EngineUndoHelper.RecordModify(modifyCatches);
            }
        }
    }

    void OnChangeNameEndEdit(string value)
    {
        if(data.obj != null)
        {
            // 紀錄Undo
            JObject preJSON = data.data.ToJson();
            
            // Unlike ChangeName, this renames and records undo even when the value is unchanged.
            data.obj.GetComponent<EngineTag>().SetName(value);

            // 紀錄Undo
            List<EngineUndoHelper.ModifyCatch> modifyCatches = new List<EngineUndoHelper.ModifyCatch>();
            modifyCatches.Add(new EngineUndoHelper.ModifyCatch()
            {
                obj = data.obj,
                preJSON = preJSON,
                aftJSON = data.data.ToJson()
            });
            EngineUndoHelper.RecordModify(modifyCatches);
        }
        // Shows the overlay again that the double click hid.
        inputFieldPlusImage.gameObject.SetActive(true);
    }

    void Reset()
    {
        // Returns the visuals to a blank state between bindings; expand controls stay hidden until
        // the next OnShow decides them.
        typeIcon.sprite = null;
        objectInputField.text = "";
        typeIcon.gameObject.SetActive(true);
        expendButton.gameObject.SetActive(false);
        expendIcon.gameObject.SetActive(false);
        collapseIcon.gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        // Balances the one-time subscriptions from OnShow, so destroyed rows receive no further
        // static events.
        EngineSelection.OnSelectChange -= SelectUpdate;
        EngineObject.OnNameChanged -= OnChangeSelectObjectName;
    }
}
