/*
 * Edits one display event in the behaviour inspector. SetUp unwraps the EventDisplay from a click,
 * gyro or time trigger event and fills the target name, type icon, mode, delay and group controls
 * from it. Only then does it attach listeners that write user changes back into that same
 * EventDisplay. SelectRes picks a target through a selection popup: it either points the event at
 * an existing object or builds a new one through CreatObj. Both routes end in UpdateRef, which
 * keeps the target, objID, labels and the owning DisplayObj in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Behaviour;
using Engine;
using I2.Loc;
using Garmetor.Data;
using UnityEngine;
using UnityEngine.UI;

public class DisplayObjItem : MonoBehaviour {
    public CloseWhenClickOutside closeWhenClickOutside;
    /// <summary>
    /// Owning list panel. It is told about every edit through UpdateDisplay and is asked to
    /// RemoveDisplayItem when this row is deleted or abandoned.
    /// </summary>
    private DisplayObj displayObj;
    public EventDisplay eventDisplay;
    /// <summary>
    /// Trigger wrapper (click, gyro or time event) that holds eventDisplay; click wrappers also
    /// carry the delay flag edited by the two toggles.
    /// </summary>
    public object wrapEvent;
    /// <summary>
    /// Type icons indexed by UpdateIcon; its mapping reads indices 0 to 16, so the list needs at
    /// least 17 entries.
    /// </summary>
    public List<Texture2D> iconList;
    public RawImage typeIcon;
    public Dropdown typeDropdown;
    public Button selectTexBtn;
    public Text targetText;
    public Button deleteButton;
    public GameObject delayRoot;
    public Toggle eventImmediately;
    public Toggle eventDelay;
    public GameObject groupRoot;
    public Toggle groupToggle;
    public Dropdown groupDropdown;

    public void SetUp(DisplayObj _displayObj,object _wrapEvent) {
        displayObj = _displayObj;
        wrapEvent = _wrapEvent;
        // Unwraps the EventDisplay from whichever trigger wrapper was passed; the rest of SetUp
        // requires one of these three to match and its payload to be an EventDisplay.
        if(wrapEvent is TriggerClick.ClickEvent)
            eventDisplay = (wrapEvent as TriggerClick.ClickEvent).ev as EventDisplay;
        else if(wrapEvent is TriggerGyro.GyroEvent)
            eventDisplay = (wrapEvent as TriggerGyro.GyroEvent).ev as EventDisplay;
        else if(wrapEvent is TriggerTime.TimeEvent)
            eventDisplay = (wrapEvent as TriggerTime.TimeEvent).ev as EventDisplay;

        // An event loaded with only an objID has no live target yet, so the scene objects are
        // scanned and the first one with that id is bound. With no match, the name and icon are
        // left as they were.
        if(!String.IsNullOrEmpty(eventDisplay.objID)) {
            if(eventDisplay.target == null) {
                foreach(var item in EngineObject.objects) {
                    if(item.ObjectData.generalAttr.obj_id == eventDisplay.objID) {
                        eventDisplay.target = item.gameObject;
                        UpdateIcon();
                        targetText.text = item.ObjectData.generalAttr.obj_name.UnicodeToString();
                        break;
                    }
                }
            }
            else {
                UpdateIcon();
                targetText.text = eventDisplay.target.GetComponent<ObjTag>().objectData.generalAttr.obj_name.UnicodeToString();
            }
        }
        GenerateTypeOption();
        // The dropdown index is the SwitchType cast to int, so the option order in
        // GenerateTypeOption has to follow the enum order.
        typeDropdown.value = (int)eventDisplay.switchType;
        // The delay choice exists only for click triggers; for gyro and time events its row is
        // hidden and the toggles are left untouched.
        if(eventImmediately != null) {
            delayRoot.SetActive(wrapEvent.GetType() == typeof(TriggerClick.ClickEvent));
            if(wrapEvent.GetType() == typeof(TriggerClick.ClickEvent)) {
                eventImmediately.isOn = !(wrapEvent as TriggerClick.ClickEvent).delay;
                eventDelay.isOn = (wrapEvent as TriggerClick.ClickEvent).delay;

            }
        }
        // Groups are stored as a 1-based string while the dropdown is 0-based: group "3" selects
        // index 2, and an empty or non-numeric group parses to 0 and selects the first entry. The
        // toggle, not the dropdown, shows whether a group is set at all.
        if(groupToggle != null) {
            groupRoot.SetActive(eventDisplay.switchType == EventDisplay.SwitchType.Switch);
            groupToggle.isOn = !String.IsNullOrEmpty(eventDisplay.group);
            int.TryParse(eventDisplay.group,out var group);
            if(group > 0) {
                group--;
            }
            GenerateGroupOption();
            groupDropdown.value = group;
        }
        // Listeners are attached after every control has been filled, so the value assignments
        // above do not fire them and write back into the event.
        AddListener();
    }

    /// <summary>
    /// Chooses the type icon from the target's resource main_type, refined by sub_type for images,
    /// videos and modules. It requires eventDisplay.target to carry an ObjTag.
    /// </summary>
    void UpdateIcon() {
        if(typeIcon != null) {
            switch(eventDisplay.target.GetComponent<ObjTag>().objectData.resourceData.main_type) {
                case "image":
                    if(eventDisplay.target.GetComponent<ObjTag>().objectData.resourceData.sub_type == "gif")
                        typeIcon.texture = iconList[1];
                    else
                        typeIcon.texture = iconList[0];
                    break;
                case "video":
                    if(eventDisplay.target.GetComponent<ObjTag>().objectData.resourceData.sub_type == "youtube")
                        typeIcon.texture = iconList[3];
                    else
                        typeIcon.texture = iconList[2];
                    break;
                case "audio":
                    typeIcon.texture = iconList[4];
                    break;
                case "model":
                    typeIcon.texture = iconList[5];
                    break;
                case "text":
                    typeIcon.texture = iconList[6];
                    break;
                case "light":
                    typeIcon.texture = iconList[7];
                    break;
                case "camera":
                    typeIcon.texture = iconList[8];
                    break;
                case "module":
                // For modules and empty objects, point_card maps to 9 and scratch_card to 10.
                // Quiz, iot and information_displayer map to 11 to 13, and bezier shares the curve
                // icon 14. Any other sub type keeps the previous texture.
                case "empty":
                    if(eventDisplay.target.GetComponent<ObjTag>().objectData.resourceData.sub_type == "point_card")
                        typeIcon.texture = iconList[9];
                    else if(eventDisplay.target.GetComponent<ObjTag>().objectData.resourceData.sub_type == "scratch_card")
                        typeIcon.texture = iconList[10];
                    if(eventDisplay.target.GetComponent<ObjTag>().objectData.resourceData.sub_type == "quiz")
                        typeIcon.texture = iconList[11];
                    else if(eventDisplay.target.GetComponent<ObjTag>().objectData.resourceData.sub_type == "iot")
                        typeIcon.texture = iconList[12];
                    else if(eventDisplay.target.GetComponent<ObjTag>().objectData.resourceData.sub_type == "information_displayer")
                        typeIcon.texture = iconList[13];
                    else if(eventDisplay.target.GetComponent<ObjTag>().objectData.resourceData.sub_type == "bezier")
                        typeIcon.texture = iconList[14];
                    break;
                case "curve":
                    typeIcon.texture = iconList[14];
                    break;
                case "webview":
                    typeIcon.texture = iconList[15];
                    break;
                default: //other
                    typeIcon.texture = iconList[16];
                    break;
            }
        }
    }

    void AddListener() {
        selectTexBtn.onClick.AddListener(SelectRes);
        // Writes the chosen mode straight into the event. The group row is shown only for index 0,
        // the first option in GenerateTypeOption, and then the owner is refreshed.
        typeDropdown.onValueChanged.AddListener(value => {
            eventDisplay.switchType = (EventDisplay.SwitchType)value;
            if(groupRoot != null) {
                groupRoot.SetActive(value == 0);
            }
            displayObj.UpdateDisplay(eventDisplay);
        });
        if(deleteButton != null) {
            deleteButton.onClick.AddListener(() =>{
                displayObj.RemoveDisplayItem(this);
            });
        }
        // The two toggles are complementary views of one flag: each one writes delay, so whichever
        // changes last decides it.
        if(eventImmediately != null) {
            eventImmediately.onValueChanged.AddListener(isOn => {
                (wrapEvent as TriggerClick.ClickEvent).delay = !isOn;
            });
        }
        if(eventDelay != null) {
            eventDelay.onValueChanged.AddListener(isOn => {
                (wrapEvent as TriggerClick.ClickEvent).delay = isOn;
            });
        }
        // Turning grouping on stores the dropdown index plus one, so index 0 becomes "1"; turning
        // it off clears the group to an empty string.
        if(groupToggle != null) {
            groupToggle.onValueChanged.AddListener(isOn => {
                eventDisplay.group = isOn ? (groupDropdown.value + 1).ToString() : "";
            });
        }
        // Dropdown changes are stored only while the group toggle is on, so picking a group with
        // grouping off leaves the event ungrouped.
        if(groupDropdown != null) {
            groupDropdown.onValueChanged.AddListener(value => {
                if(groupToggle.isOn)
                    eventDisplay.group = (groupDropdown.value + 1).ToString();
            });
        }
    }

    /// <summary>
    /// Builds the candidate list for the selection popup. It first gathers the objIDs already
    /// targeted by display events on the same trigger, so one trigger is not offered the same
    /// object twice.
    /// </summary>
    public void SelectRes() {
        List<string> objIDs = new List<string>();

        // The same trigger means the same clicked objID for clicks, the same start and end vectors
        // for gyro events, and the same start and end times for time events. This event's own
        // objID is collected as well.
        if(wrapEvent.GetType() == typeof(TriggerClick.ClickEvent)) {
            foreach(TriggerClick.ClickEvent item in TriggerBroker.Instance.clickTrigger.clickEvents) {
                if(item.ev.GetType() == typeof(EventDisplay) && (wrapEvent as TriggerClick.ClickEvent).objID == item.objID) {
                    objIDs.Add((item.ev as EventDisplay).objID);
                }
            }
        }
        if(wrapEvent.GetType() == typeof(TriggerGyro.GyroEvent)) {
            foreach(TriggerGyro.GyroEvent item in TriggerBroker.Instance.gyroTrigger.gyroEvents) {
                if(item.ev.GetType() == typeof(EventDisplay) && (wrapEvent as TriggerGyro.GyroEvent).startVec == item.startVec && (wrapEvent as TriggerGyro.GyroEvent).endVec == item.endVec) {
                    objIDs.Add((item.ev as EventDisplay).objID);
                }
            }
        }
        if(wrapEvent.GetType() == typeof(TriggerTime.TimeEvent)) {
            foreach(TriggerTime.TimeEvent item in TriggerBroker.Instance.timeTrigger.timeEvents) {
                if(item.ev.GetType() == typeof(EventDisplay) && (wrapEvent as TriggerTime.TimeEvent).startTime == item.startTime && (wrapEvent as TriggerTime.TimeEvent).endTime == item.endTime) {
                    objIDs.Add((item.ev as EventDisplay).objID);
                }
            }
        }
        // Candidates leave out the current target, the collected ids, and curve, scene,
        // curve_cell, camera and module objects.
        List<GameObject> objects = EngineObject.objects.Where(item =>{
            return item.ObjectData.generalAttr.obj_id != eventDisplay.objID && !objIDs.Contains(item.ObjectData.generalAttr.obj_id) &&
            item.ObjectData.resourceData.main_type != "curve" &&
            item.ObjectData.resourceData.main_type != "scene" &&
            item.ObjectData.resourceData.main_type != "curve_cell" &&
            item.ObjectData.resourceData.main_type != "camera" &&
            item.ObjectData.resourceData.main_type != "module";
                }).Select(item =>item.gameObject).ToList();
        SelectPopup selectPopup = UICreator.Instance.CreateView("Popup/SelectPopup", ViewLayer.PopupLayer, true) as SelectPopup;
        // Closing on an outside click is paused while the popup is open, and both callbacks switch
        // it back on before doing anything else.
        closeWhenClickOutside.enabled = false;
        // The first callback receives a resource chosen for a new object, or null on cancel; the
        // second receives an existing scene object from the candidate list.
        selectPopup.SetUp(new List<string> { "model", "image", "text", "light", "video", "audio" },null,objects, unitData =>{
            closeWhenClickOutside.enabled = true;
            if(unitData == null) {
                // Cancelling on a row that never got a target removes the row, so a freshly added
                // display row is not left empty; a row that has a target keeps it.
                if(String.IsNullOrEmpty(eventDisplay.objID)) {
                    displayObj.RemoveDisplayItem(this);
                }
                return;
            }
            CreatObj(unitData);
        }, obj =>{
            closeWhenClickOutside.enabled = true;
            eventDisplay.target = obj;
            UpdateRef();
        });
    }

    /// <summary>
    /// Creates a new scene object from the chosen resource, registers it in the hierarchy and
    /// project, and makes it this event's target. Model, light and audio resources always go to 3D
    /// mode; other types use the current view mode.
    /// </summary>
    async void CreatObj(UnitData unitData) {
        Loading.Instance.ShowSimple();

        ResourceData resourceData = unitData as ResourceData;
        EditMediator mediator = (MainMono.Instance.currentState.basicMediator as EditMediator);
        Mode mode = EngineStatus.CurrentViewMode;
        if(resourceData.main_type == "model" ||
        resourceData.main_type == "light" ||
        resourceData.main_type == "audio") {
            mode = Mode.Mode3D;
        }

        ObjectData objData;
        if(mode == Mode.Mode3D) {
            objData = DataHelper.Instance.GetEmptyObjectData3D(unitData as ResourceData,Vector3.zero,Quaternion.Euler(Vector3.zero),Vector3.one,Vector3.zero);
        }
        else {
            objData = DataHelper.Instance.GetEmptyObjectData2D(unitData as ResourceData,Vector3.zero,Quaternion.Euler(Vector3.zero),Vector3.one,-Vector2.one,Vector3.zero);
        }
        // The new object is parented under the owner's target only when it lands in the view being
        // edited and that target is not the scene root; otherwise no parent id is assigned.
        if(mode == EngineStatus.CurrentViewMode && displayObj.targetObj != mediator.GetHierarchy().hierarchySceneItem.data.obj) {
            objData.generalAttr.obj_parent_id = displayObj.targetObj.GetComponent<ObjTag>().obj_id;
        }
        mediator.AddObjectToHierarchy(mode, objData, null);

        // The factory fills this fresh GameObject. A destroyed Unity object compares equal to
        // null, and the check below uses that to detect a failed creation.
        GameObject gameObject = new GameObject();
        await ObjFactory.Instance.Create(objData, gameObject);
        if(gameObject == null) {
            LogFile.Instance.WriteLog("Object Create Failed", true);
            Loading.Instance.Remove();
            return;
        }
        else {
            EngineObject.AddEngineTag(gameObject, objData, mode == Mode.Mode3D ? ObjectType.Type3D : ObjectType.Type2D);
        }

        // The hierarchy entry, project entry and scene parent are set only after creation
        // succeeded. worldPositionStays false keeps the zero local position, zero rotation and
        // unit scale passed to the data helper.
        mediator.CombineHierarchyDataWithObject(mode, objData, gameObject);
        mediator.AddObjectToProject(objData);
        if(mode == EngineStatus.CurrentViewMode && displayObj.targetObj != mediator.GetHierarchy().hierarchySceneItem.data.obj) {
            gameObject.transform.SetParent(displayObj.targetObj.transform,false);
        }

        eventDisplay.target = gameObject;
        UpdateRef();
        Loading.Instance.Remove();
    }

    void GenerateTypeOption() {
        List<Dropdown.OptionData> options = new List<Dropdown.OptionData>();
        options.Add(new Dropdown.OptionData(LocalizationManager.GetTranslation("EditPage/Behaviour/SwitchMode")));
        options.Add(new Dropdown.OptionData(LocalizationManager.GetTranslation("EditPage/Behaviour/ShowMode")));
        options.Add(new Dropdown.OptionData(LocalizationManager.GetTranslation("EditPage/Behaviour/CloseMode")));
        typeDropdown.options = options;
    }

    /// <summary>
    /// Seven groups; index i stands for stored group i + 1, so stored values run from "1" to "7".
    /// </summary>
    void GenerateGroupOption() {
        List<Dropdown.OptionData> options = new List<Dropdown.OptionData>();
        options.Add(new Dropdown.OptionData(LocalizationManager.GetTranslation("EditPage/Inspector/GroupOne")));
        options.Add(new Dropdown.OptionData(LocalizationManager.GetTranslation("EditPage/Inspector/GroupTwo")));
        options.Add(new Dropdown.OptionData(LocalizationManager.GetTranslation("EditPage/Inspector/GroupThree")));
        options.Add(new Dropdown.OptionData(LocalizationManager.GetTranslation("EditPage/Inspector/GroupFour")));
        options.Add(new Dropdown.OptionData(LocalizationManager.GetTranslation("EditPage/Inspector/GroupFive")));
        options.Add(new Dropdown.OptionData(LocalizationManager.GetTranslation("EditPage/Inspector/GroupSix")));
        options.Add(new Dropdown.OptionData(LocalizationManager.GetTranslation("EditPage/Inspector/GroupSeven")));
        groupDropdown.options = options;
    }

    /// <summary>
    /// Takes objID from the target's ObjTag so the saved id matches the live target, refreshes the
    /// icon and name, and then notifies the owner.
    /// </summary>
    public void UpdateRef() {
        UpdateIcon();
        eventDisplay.objID = eventDisplay.target.GetComponent<ObjTag>().obj_id;
        targetText.text = eventDisplay.target.GetComponent<ObjTag>().objectData.generalAttr.obj_name.UnicodeToString();
        displayObj.UpdateDisplay(eventDisplay);
    }

    /// <summary>
    /// Called by the owner after an event changes elsewhere; rows holding a different EventDisplay
    /// instance ignore the call. Setting the dropdown value fires its listener when the value
    /// differs, which sends the mode to the owner again.
    /// </summary>
    public void UpdateUI(EventDisplay _eventDisplay) {
        if(eventDisplay == _eventDisplay) {
            UpdateIcon();
            targetText.text = eventDisplay.target.GetComponent<ObjTag>().objectData.generalAttr.obj_name.UnicodeToString();
            typeDropdown.value = (int)eventDisplay.switchType;
        }
    }

    /// <summary>
    /// Reloads the mode and group from the event using the same 1-based to 0-based group mapping as
    /// SetUp. Unlike SetUp, it needs groupDropdown to be assigned.
    /// </summary>
    public void UpdateUI() {
        typeDropdown.value = (int)eventDisplay.switchType;
        int.TryParse(eventDisplay.group,out var group);
        if(group > 0) {
            group--;
        }
        groupDropdown.value = group;
    }
}
