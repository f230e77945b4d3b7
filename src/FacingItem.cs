/*
 * Edits one "facing" event (a source object that turns toward a target object) inside the
 * inspector, as one row owned by a Facing panel. SetUp takes the event out of its click, gyro or
 * time trigger wrapper, builds the two dropdown lists from the scene objects, shows the current
 * choice, and then wires the controls. Dropdown and toggle handlers write directly into the shared
 * EventFacing and its wrapper, then call facing.UpdateUI so the panel can refresh every row. When
 * that refresh reaches UpdateUI here, the lists are rebuilt with the handlers detached, so setting
 * dropdown values from code does not start another refresh. If no valid objects remain, the row
 * asks the panel to remove it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Behaviour;
using Engine;
using System.Linq;

public class FacingItem : MonoBehaviour
{
    /// <summary>
    /// Both lists match their dropdown's options one to one, so a dropdown value is used directly
    /// as an index here and FindIndex results are written back as dropdown values.
    /// </summary>
    private List<GameObject> sourceObjs;
    private List<GameObject> towardObjs;
    private Facing facing;
    public EventFacing eventFacing;
    /// <summary>
    /// The trigger wrapper that holds eventFacing; the delay toggles cast it to
    /// TriggerClick.ClickEvent and write its delay flag.
    /// </summary>
    public object wrapEvent;
    public Dropdown sourceDropdown;
    public Dropdown towardDropdown;
    public Button deleteButton;
    public GameObject delayRoot;
    public Toggle eventImmediately;
    public Toggle eventDelay;
    public Toggle eventFront;
    public Toggle eventBack;

    public void SetUp(Facing _facing, object _wrapEvent)
    {
        facing = _facing;
        wrapEvent = _wrapEvent;
        // Only the three known wrapper types set eventFacing; any other wrapper leaves the field
        // as it was.
        switch (wrapEvent)
        {
            case TriggerClick.ClickEvent clickEvent:
                eventFacing = clickEvent.ev as EventFacing;
                break;
            case TriggerGyro.GyroEvent gyroEvent:
                eventFacing = gyroEvent.ev as EventFacing;
                break;
            case TriggerTime.TimeEvent timeEvent:
                eventFacing = timeEvent.ev as EventFacing;
                break;
        }
        // GenerateAvaliableOption assigns the first candidate's id to an empty sourceID, so a new
        // event usually reaches the index lookup below as well.
        GenerateAvaliableOption();
        if (!string.IsNullOrEmpty(eventFacing.sourceID))
        {
            sourceDropdown.value = sourceObjs.FindIndex(item => item.GetComponent<ObjTag>().objectData.generalAttr.obj_id == eventFacing.sourceID);
            towardDropdown.value = towardObjs.FindIndex(item => item.GetComponent<ObjTag>().objectData.generalAttr.obj_id == eventFacing.towardID);
        }
        if (eventImmediately != null)
        {
            // Only click triggers have an immediate-or-delayed choice, so the delay group is
            // hidden for gyro and time events.
            delayRoot.SetActive(wrapEvent.GetType() == typeof(TriggerClick.ClickEvent));
            if (wrapEvent.GetType() == typeof(TriggerClick.ClickEvent))
            {
                eventImmediately.isOn = !(wrapEvent as TriggerClick.ClickEvent).delay;
                eventDelay.isOn = (wrapEvent as TriggerClick.ClickEvent).delay;
            }
        }
        if (eventFront != null)
        {
            // Front and back work as a pair of opposite states from the single isFront flag.
            eventFront.isOn = eventFacing.isFront;
            eventBack.isOn = !eventFacing.isFront;
        }
        AddListener();
    }

    private void AddListener()
    {
        if (deleteButton != null)
        {
            // Removes this row first, then asks the panel to refresh the other rows, because the
            // source ids they exclude can change once this event is gone.
            deleteButton.onClick.AddListener(() =>
            {
                facing.RemoveItem(this);
                facing.UpdateUI(eventFacing);
            });
        }
        if (eventImmediately != null)
        {
            // The immediate and delay toggles both write the same delay flag, immediate as its
            // inverse, so either toggle keeps the two consistent.
            eventImmediately.onValueChanged.AddListener(isOn =>
            {
                (wrapEvent as TriggerClick.ClickEvent).delay = !isOn;
            });
        }
        if (eventDelay != null)
        {
            eventDelay.onValueChanged.AddListener(isOn =>
            {
                (wrapEvent as TriggerClick.ClickEvent).delay = isOn;
            });
        }
        if (eventFront != null)
        {
            eventFront.onValueChanged.AddListener(isOn =>
            {
                eventFacing.isFront = isOn;
            });
        }
        if (eventBack != null)
        {
            eventBack.onValueChanged.AddListener(isOn =>
            {
                eventFacing.isFront = !isOn;
            });
        }
        if (sourceDropdown != null)
        {
            sourceDropdown.onValueChanged.AddListener(OnSourceDropdownChange);
        }
        // These dropdown handlers are the ones UpdateUI detaches and reattaches around its own
        // value changes.
        towardDropdown.onValueChanged.AddListener(OnTowardDropdownChange);
    }

    private void OnSourceDropdownChange(int value)
    {
        // Toward candidates are 3D objects of any main type except curve, scene, curve_cell and
        // module, with the newly chosen source object excluded, so an object never faces itself.
        towardObjs = EngineObject.objects.Where((EngineTag item) => item.gameObject != sourceObjs[value] && item.ObjectData.resourceData.main_type != "curve"
                                                     && item.ObjectData.resourceData.main_type != "scene" && item.ObjectData.resourceData.main_type != "curve_cell"
                                                      && item.ObjectData.resourceData.main_type != "module" && item.ObjectData.generalAttr.obj_type == "3d").Select(item => item.gameObject).ToList();
        // With no target left the event cannot be complete, so the row shows the object-limit
        // alert and is removed.
        if (towardObjs.Count == 0)
        {
            PopupView.ShowSimpleAlarmPopup("EditPage/Inspector/ObjectLimit");
            facing.RemoveItem(this);
            return;
        }
        List<Dropdown.OptionData> avaliableTowardOption = new List<Dropdown.OptionData>();
        foreach (var item in towardObjs)
        {
            // Names that ContainsUnicodeFormat reports as escaped are converted with
            // UnicodeToString before display; other names are shown as stored.
            avaliableTowardOption.Add(new Dropdown.OptionData(item.GetComponent<ObjTag>().objectData.generalAttr.obj_name.ContainsUnicodeFormat()
            ? item.GetComponent<ObjTag>().objectData.generalAttr.obj_name.UnicodeToString() : item.GetComponent<ObjTag>().objectData.generalAttr.obj_name));
        }
        towardDropdown.options = avaliableTowardOption;

        // 设置当前可选
        eventFacing.sourceID = sourceObjs[value].GetComponent<ObjTag>().objectData.generalAttr.obj_id;
        // The toward options were just replaced, so the target resets to the first entry, which
        // matches dropdown index 0.
        eventFacing.towardID = towardObjs[0].GetComponent<ObjTag>().objectData.generalAttr.obj_id;
        eventFacing.sourceObj = sourceObjs[value];
        eventFacing.towardObj = towardObjs[0];
        // The panel refresh rebuilds the other rows, whose source lists exclude the source just
        // chosen here.
        facing.UpdateUI(eventFacing);
    }

    private void OnTowardDropdownChange(int value)
    {
        // value indexes towardObjs because the toward options were built from that list in the
        // same order.
        eventFacing.towardID = towardObjs[value].GetComponent<ObjTag>().objectData.generalAttr.obj_id;
        eventFacing.towardObj = towardObjs[value];
        facing.UpdateUI(eventFacing);
    }

    /// <summary>
    /// Builds both candidate lists and their dropdown options, removing the row and returning early
    /// if either list comes out empty.
    /// </summary>
    private void GenerateAvaliableOption()
    {
        List<Dropdown.OptionData> avaliableSourceOption = new List<Dropdown.OptionData>();
        List<string> objIDs = new List<string>();
        if (wrapEvent.GetType() == typeof(TriggerClick.ClickEvent))
        {
            foreach (var item in TriggerBroker.Instance.clickTrigger.clickEvents)
            {
                // Collects the sources already used by other facing events on the same trigger key
                // (same objID for clicks, same start and end vectors for gyro, same start and end
                // times for time). This event's own sourceID is skipped so it stays selectable.
                // For example, if two facing events on one click use sources A and B, the row
                // whose source is A lists A but not B.
                if (item.ev.GetType() == typeof(EventFacing) && (wrapEvent as TriggerClick.ClickEvent).objID == item.objID
                    && (item.ev as EventFacing).sourceID != eventFacing.sourceID)
                {
                    objIDs.Add((item.ev as EventFacing).sourceID);
                }
            }
        }
        if (wrapEvent.GetType() == typeof(TriggerGyro.GyroEvent))
        {
            foreach (var item in TriggerBroker.Instance.gyroTrigger.gyroEvents)
            {
                if (item.ev.GetType() == typeof(EventFacing) && (wrapEvent as TriggerGyro.GyroEvent).startVec == item.startVec
                    && (wrapEvent as TriggerGyro.GyroEvent).endVec == item.endVec && (item.ev as EventFacing).sourceID != eventFacing.sourceID)
                {
                    objIDs.Add((item.ev as EventFacing).sourceID);
                }
            }
        }
        if (wrapEvent.GetType() == typeof(TriggerTime.TimeEvent))
        {
            foreach (var item in TriggerBroker.Instance.timeTrigger.timeEvents)
            {
                if (item.ev.GetType() == typeof(EventFacing) && (wrapEvent as TriggerTime.TimeEvent).startTime == item.startTime
                    && (wrapEvent as TriggerTime.TimeEvent).endTime == item.endTime && (item.ev as EventFacing).sourceID != eventFacing.sourceID)
                {
                    objIDs.Add((item.ev as EventFacing).sourceID);
                }
            }
        }
        // Source candidates use the same type filter as the targets but leave out the ids
        // collected above.
        sourceObjs = EngineObject.objects.Where((EngineTag item) => !objIDs.Contains(item.ObjectData.generalAttr.obj_id) && item.ObjectData.resourceData.main_type != "curve"
                                                     && item.ObjectData.resourceData.main_type != "scene" && item.ObjectData.resourceData.main_type != "curve_cell"
                                                      && item.ObjectData.resourceData.main_type != "module" && item.ObjectData.generalAttr.obj_type == "3d").Select(item => item.gameObject).ToList();
        if (sourceObjs.Count == 0)
        {
            PopupView.ShowSimpleAlarmPopup("EditPage/Inspector/ObjectLimit");
            facing.RemoveItem(this);
            return;
        }
        if (string.IsNullOrEmpty(eventFacing.sourceID))
        {
            eventFacing.sourceID = sourceObjs[0].GetComponent<ObjTag>().objectData.generalAttr.obj_id;
        }
        // The target list leaves out the current source id, which the step above may have just
        // set.
        towardObjs = EngineObject.objects.Where((EngineTag item) => item.GetComponent<ObjTag>().objectData.generalAttr.obj_id != eventFacing.sourceID 
            && item.ObjectData.resourceData.main_type != "curve" && item.ObjectData.resourceData.main_type != "scene" && item.ObjectData.resourceData.main_type != "curve_cell"
            && item.ObjectData.resourceData.main_type != "module" && item.ObjectData.generalAttr.obj_type == "3d"
            ).Select(item => item.gameObject).ToList();
        if (towardObjs.Count == 0)
        {
            PopupView.ShowSimpleAlarmPopup("EditPage/Inspector/ObjectLimit");
            facing.RemoveItem(this);
            return;
        }
        foreach (var item in sourceObjs)
        {
            avaliableSourceOption.Add(new Dropdown.OptionData(item.GetComponent<ObjTag>().objectData.generalAttr.obj_name.ContainsUnicodeFormat()
            ? item.GetComponent<ObjTag>().objectData.generalAttr.obj_name.UnicodeToString() : item.GetComponent<ObjTag>().objectData.generalAttr.obj_name));
        }
        sourceDropdown.options = avaliableSourceOption;
        var avaliableTowardOption = new List<Dropdown.OptionData>();
        foreach (var item in towardObjs)
        {
            avaliableTowardOption.Add(new Dropdown.OptionData(item.GetComponent<ObjTag>().objectData.generalAttr.obj_name.ContainsUnicodeFormat()
            ? item.GetComponent<ObjTag>().objectData.generalAttr.obj_name.UnicodeToString() : item.GetComponent<ObjTag>().objectData.generalAttr.obj_name));
        }
        towardDropdown.options = avaliableTowardOption;
    }

    /// <summary>
    /// Resets both dropdowns and the event to the first candidate of each list; an empty option
    /// list means there is nothing valid to choose, so the row is removed.
    /// </summary>
    public void SelectFirst()
    {
        if (sourceDropdown.options.Count == 0 || towardDropdown.options.Count == 0)
        {
            facing.RemoveItem(this);
            return;
        }
        // Setting a dropdown value from code can fire its onValueChanged handler when the value
        // changes, so the ids and objects are written explicitly afterward to end in a known
        // state.
        sourceDropdown.value = 0;
        towardDropdown.value = 0;
        eventFacing.sourceID = sourceObjs[0].GetComponent<ObjTag>().objectData.generalAttr.obj_id;
        eventFacing.towardID = towardObjs[0].GetComponent<ObjTag>().objectData.generalAttr.obj_id;
        eventFacing.sourceObj = sourceObjs[0];
        eventFacing.towardObj = towardObjs[0];
        facing.UpdateUI(eventFacing);
    }

    public void UpdateUI(EventFacing _eventFacing)
    {
        // Handlers are detached first because the value assignments below would otherwise call
        // facing.UpdateUI again and repeat the refresh.
        towardDropdown.onValueChanged.RemoveListener(OnTowardDropdownChange);
        if (sourceDropdown != null)
        {
            sourceDropdown.onValueChanged.RemoveListener(OnSourceDropdownChange);
            // Options are rebuilt because another row's choice can change which sources this row
            // may offer.
            GenerateAvaliableOption();
        }

        // Indices are looked up from this row's own eventFacing ids; a missing id gives FindIndex
        // a result of -1.
        sourceDropdown.value = sourceObjs.FindIndex(item => item.GetComponent<ObjTag>().objectData.generalAttr.obj_id == eventFacing.sourceID);
        towardDropdown.value = towardObjs.FindIndex(item => item.GetComponent<ObjTag>().objectData.generalAttr.obj_id == eventFacing.towardID);
        if (sourceDropdown != null)
        {
            sourceDropdown.onValueChanged.AddListener(OnSourceDropdownChange);
        }
        towardDropdown.onValueChanged.AddListener(OnTowardDropdownChange);
    }
}
