/*
 * Builds and edits one row of a time-triggered behaviour list, keyed by a start and end time held
 * in two dropdowns. SetUp stores the owner and the initial times, attaches listeners, and for an
 * existing row rebuilds its editors from the time trigger's events whose times match; a new row
 * starts empty. Each behaviour type gets a child editor created from prefabEditor, tracked in
 * editorList and flagged by a has-field. Each editor's OnDelete clears that flag so the type can
 * be added again. Time changes and row deletion write straight into TriggerBroker's timeTrigger
 * events, and eventBases decides which events the row owns.
 */
using Behaviour;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
public class SpecifyTimeItem : MonoBehaviour
{
    private enum EditorTypes
    {
        SkyboxSwitch,
        AnimationSwitch,
        Display,
        TTS,
        LookAt
    }
    public InspectorWindow inspectorWindow;
    public SpecifyTime specifyTime;
    /// <summary>
    /// Editor prefabs indexed by EditorTypes in declaration order: SkyboxSwitch 0, AnimationSwitch
    /// 1, Display 2, TTS 3, LookAt 4. The list must hold five entries in that order.
    /// </summary>
    public List<GameObject> prefabEditor = new List<GameObject>();
    public Toggle foldToggle;
    /// <summary>
    /// Objects shown only while the fold toggle is on; see OnFoldToggleValueChanged.
    /// </summary>
    public GameObject[] hideWhenCollapse;
    public VerticalLayoutGroup verticalLayoutGroup;
    /// <summary>
    /// Editor instances currently under behavRoot; their count decides whether behavLine and
    /// behavRoot are visible.
    /// </summary>
    List<GameObject> editorList;

    public Dropdown startTimeDropDown;
    public Dropdown endTimeDropDown;
    public Button delBtn;
    public Button addBehavBtn;
    public GameObject behavOptinsRoot;
    public GameObject behavLine;
    public GameObject behavRoot;
    public Button behavSkyboxSwitchBtn;
    public Button behavAnimationSwitchBtn;
    public Button behavShowObjectBtn;
    public Button behavTTSBtn;
    public Button behavLookAtBtn;

    /// <summary>
    /// Event objects owned by this row. The time dropdown listeners update only those timeEvents
    /// whose ev is in this list, so every event the row adds or loads is put here.
    /// </summary>
    private List<EventBase> eventBases;
    /// <summary>
    /// One flag per editor type, set when its editor is created and cleared by that editor's
    /// OnDelete. The add-behaviour menu hides the button of any type whose flag is set.
    /// </summary>
    private bool hasSkybox;
    private bool hasPlayAnimation;
    private bool hasDisplay;
    private bool hasTTS;
    private bool hasFacing;
    /// <summary>
    /// Last accepted dropdown values, put back when a new time clashes with another row.
    /// </summary>
    private int oldStartTime;
    private int oldEndTime;
    public void SetUp(SpecifyTime _specifyTime, int startTime, int endTime, bool isNew)
    {
        this.inspectorWindow = _specifyTime.inspectorWindow;
        this.specifyTime = _specifyTime;
        this.editorList = new List<GameObject>();
        this.eventBases = new List<EventBase>();

        // The dropdown values are set before AddListeners, so the initial times don't run the
        // clash check or rewrite events. Dropdown indexes are used directly as the times stored on
        // time events.
        startTimeDropDown.value = startTime;
        endTimeDropDown.value = endTime;
        this.oldStartTime = startTime;
        this.oldEndTime = endTime;

        AddListeners();

        // Only an existing row has events in the time trigger to rebuild; a new one waits for the
        // add-behaviour menu.
        if (!isNew)
        {
            GenereteItem();
        }

        UpdateUI();
    }

    /// <summary>
    /// Walks all time events, keeps those whose start and end equal this row's dropdown values,
    /// records each in eventBases and sorts it by event type. A skybox event gets an editor only
    /// when the current scene type is "vr". It is still recorded in eventBases, so time changes
    /// keep moving it with the row.
    /// </summary>
    void GenereteItem()
    {
        List<object> _skyboxEvents = new List<object>();
        List<object> _animationEvents = new List<object>();
        List<object> _displayEvents = new List<object>();
        List<object> _ttsEvents = new List<object>();
        List<object> _facingEvents = new List<object>();

        foreach (var _timeEvent in TriggerBroker.Instance.timeTrigger.timeEvents)
        {
            if (_timeEvent.startTime == startTimeDropDown.value && _timeEvent.endTime == endTimeDropDown.value)
            {
                eventBases.Add(_timeEvent.ev);
                if (_timeEvent.ev is EventSkybox)
                {
                    if (Engine.EngineStatus.currentSceneData.info.type == "vr")
                    {
                        _skyboxEvents.Add(_timeEvent);
                    }
                }
                else if (_timeEvent.ev is EventAnimation)
                {
                    _animationEvents.Add(_timeEvent);
                }
                else if (_timeEvent.ev is EventDisplay)
                {
                    _displayEvents.Add(_timeEvent);
                }
                else if (_timeEvent.ev is EventTTS)
                {
                    _ttsEvents.Add(_timeEvent);
                }
                else if (_timeEvent.ev is EventFacing)
                {
                    _facingEvents.Add(_timeEvent);
                }
            }
        }

        // Skybox gets one editor per event; every other type gets a single editor that receives
        // the whole list.
        if (_skyboxEvents.Count > 0)
        {
            CreateSkyboxSwitchEditor(_skyboxEvents);
        }
        if (_animationEvents.Count > 0)
        {
            CreatePlayAnimationEditor(_animationEvents);
        }
        if (_displayEvents.Count > 0)
        {
            CreateShowObjectEditor(_displayEvents);
        }
        if (_ttsEvents.Count > 0)
        {
            CreateTTSEditor(_ttsEvents);
        }
        if (_facingEvents.Count > 0)
        {
            CreateLookAtEditor(_facingEvents);
        }
    }

    /// <summary>
    /// Shows the behaviour separator and container only while at least one editor exists.
    /// </summary>
    void UpdateUI()
    {
        if (this.editorList.Count > 0)
        {
            behavLine.SetActive(true);
            behavRoot.SetActive(true);
        }
        else
        {
            behavLine.SetActive(false);
            behavRoot.SetActive(false);
        }
    }

    void AddListeners()
    {
        // Each option button appears only if its type has no editor yet; the skybox option also
        // needs a "vr" scene.
        addBehavBtn.onClick.AddListener(() =>
        {
            behavOptinsRoot.SetActive(true);
            behavSkyboxSwitchBtn.gameObject.SetActive(!hasSkybox && Engine.EngineStatus.currentSceneData.info.type == "vr");
            behavAnimationSwitchBtn.gameObject.SetActive(!hasPlayAnimation);
            behavShowObjectBtn.gameObject.SetActive(!hasDisplay);
            behavTTSBtn.gameObject.SetActive(!hasTTS);
            behavLookAtBtn.gameObject.SetActive(!hasFacing);
        });

        // Removes every time event with this row's start and end, not only those in eventBases,
        // then destroys the row.
        delBtn.onClick.AddListener(() =>
        {
            TriggerBroker.Instance.timeTrigger.timeEvents = TriggerBroker.Instance.timeTrigger.timeEvents.Where(item => (item.startTime != startTimeDropDown.value || item.endTime != endTimeDropDown.value)).ToList();
            Destroy(this.gameObject);
        });

        // Each add button follows the same order: record the new event in eventBases, close the
        // menu, and register the event with the time trigger. It then hands the returned wrapper
        // to the matching Create method in a one-item list and refreshes visibility.
        behavSkyboxSwitchBtn.onClick.AddListener(() =>
        {
            EventSkybox eventSkybox = new EventSkybox();
            eventBases.Add(eventSkybox);
            behavOptinsRoot.SetActive(false);
            object wrapEvent = TriggerBroker.Instance.timeTrigger.AddEvent(startTimeDropDown.value, endTimeDropDown.value, eventSkybox);
            List<object> wrapEvents = new List<object>();
            wrapEvents.Add(wrapEvent);
            CreateSkyboxSwitchEditor(wrapEvents);
            UpdateUI();
        });

        behavAnimationSwitchBtn.onClick.AddListener(() =>
        {
            EventAnimation eventAnimation = new EventAnimation();
            eventBases.Add(eventAnimation);
            behavOptinsRoot.SetActive(false);
            object wrapEvent = TriggerBroker.Instance.timeTrigger.AddEvent(startTimeDropDown.value, endTimeDropDown.value, eventAnimation);
            List<object> wrapEvents = new List<object>();
            wrapEvents.Add(wrapEvent);
            CreatePlayAnimationEditor(wrapEvents);
            UpdateUI();
        });

        behavShowObjectBtn.onClick.AddListener(() =>
        {
            // The display event targets the object currently selected in the inspector.
            EventDisplay eventDisplay = new EventDisplay(inspectorWindow.nowSelectObj.GetComponent<Engine.EngineTag>().ObjectData.generalAttr.obj_id);
            eventBases.Add(eventDisplay);
            behavOptinsRoot.SetActive(false);
            object wrapEvent = TriggerBroker.Instance.timeTrigger.AddEvent(startTimeDropDown.value, endTimeDropDown.value, eventDisplay);
            List<object> wrapEvents = new List<object>();
            wrapEvents.Add(wrapEvent);
            CreateShowObjectEditor(wrapEvents);
            UpdateUI();
        });

        behavTTSBtn.onClick.AddListener(() =>
        {
            EventTTS eventTTS = new EventTTS();
            eventBases.Add(eventTTS);
            behavOptinsRoot.SetActive(false);
            object wrapEvent = TriggerBroker.Instance.timeTrigger.AddEvent(startTimeDropDown.value, endTimeDropDown.value, eventTTS);
            List<object> wrapEvents = new List<object>();
            wrapEvents.Add(wrapEvent);
            CreateTTSEditor(wrapEvents);
            UpdateUI();
        });

        behavLookAtBtn.onClick.AddListener(() =>
        {
            EventFacing eventFacing = new EventFacing();
            eventBases.Add(eventFacing);
            behavOptinsRoot.SetActive(false);
            object wrapEvent = TriggerBroker.Instance.timeTrigger.AddEvent(startTimeDropDown.value, endTimeDropDown.value, eventFacing);
            List<object> wrapEvents = new List<object>();
            wrapEvents.Add(wrapEvent);
            CreateLookAtEditor(wrapEvents);
            UpdateUI();
        });

        // If the new start time clashes with another row, the old value is put back. Assigning
        // Dropdown.value sends onValueChanged again, so this listener re-runs with the old value.
        // Otherwise the value is kept and moved onto each owned event; for example, picking 5 sets
        // startTime to 5 on every event in eventBases.
        this.startTimeDropDown.onValueChanged.AddListener((value) =>
        {
            if (this.specifyTime.CheckTimeRepeat(value, endTimeDropDown.value, this))
            {
                this.startTimeDropDown.value = this.oldStartTime;
                PopupView.ShowSimpleAlarmPopup("Msg/TimeRepeat");
            }
            else
            {
                this.oldStartTime = value;
                foreach (var _timeEvent in TriggerBroker.Instance.timeTrigger.timeEvents)
                {
                    if (eventBases.Contains(_timeEvent.ev))
                    {
                        _timeEvent.startTime = value;
                    }
                }
            }

        });

        // Same as the start-time listener, applied to the end time.
        this.endTimeDropDown.onValueChanged.AddListener((value) =>
        {
            if (this.specifyTime.CheckTimeRepeat(startTimeDropDown.value, value, this))
            {
                this.endTimeDropDown.value = this.oldEndTime;
                PopupView.ShowSimpleAlarmPopup("Msg/TimeRepeat");
            }
            else
            {
                this.oldEndTime = value;
                foreach (var _timeEvent in TriggerBroker.Instance.timeTrigger.timeEvents)
                {
                    if (eventBases.Contains(_timeEvent.ev))
                    {
                        _timeEvent.endTime = value;
                    }
                }
            }
        });
        // foldToggle is optional; without it the row never collapses.
        if (foldToggle != null)
        {
            foldToggle.onValueChanged.AddListener(OnFoldToggleValueChanged);
        }
    }

    /// <summary>
    /// Expanded (b true) gives 16 bottom padding and shows the collapsible objects; collapsed gives
    /// 0 and hides them. The behaviour line and root show only when the row is expanded and
    /// editorList is not empty. For example, 2 editors with b false hides both.
    /// </summary>
    private void OnFoldToggleValueChanged(bool b)
    {
        verticalLayoutGroup.padding = new RectOffset(0, 0, 0, b ? 16 : 0);
        foreach (var item in hideWhenCollapse)
        {
            item.SetActive(b);
        }

        behavLine.SetActive(editorList.Count > 0 && b == true);
        behavRoot.SetActive(editorList.Count > 0 && b == true);
    }

    /// <summary>
    /// Unlike the other Create methods, this has no has-flag guard and creates one editor per
    /// wrapper, setting hasSkybox for each.
    /// </summary>
    public void CreateSkyboxSwitchEditor(List<object> wrapEvents)
    {
        foreach (var wrapEvent in wrapEvents)
        {
            this.hasSkybox = true;
            var item = Instantiate(prefabEditor[(int)EditorTypes.SkyboxSwitch]);
            this.editorList.Add(item);
            item.transform.SetParent(behavRoot.transform, false);
            // On deletion the editor is dropped from editorList and the flag is cleared. The type
            // can then be added again, and the container hides once it is empty.
            item.GetComponent<SwitchSkybox>().OnDelete += (obj) =>
            {
                this.editorList.Remove(obj);
                this.hasSkybox = false;
                this.UpdateUI();
            };
            item.GetComponent<SwitchSkybox>().SetUp(this.inspectorWindow, wrapEvent);
        }
    }

    /// <summary>
    /// Creates at most one animation editor, passing it the selected inspector object and all given
    /// wrappers. A call while one exists does nothing.
    /// </summary>
    public void CreatePlayAnimationEditor(List<object> wrapEvents)
    {
        if (!this.hasPlayAnimation)
        {
            this.hasPlayAnimation = true;
            var item = Instantiate(prefabEditor[(int)EditorTypes.AnimationSwitch]);
            this.editorList.Add(item);
            item.transform.SetParent(behavRoot.transform, false);
            item.GetComponent<AnimationSwitch>().OnDelete += (obj) =>
            {
                this.editorList.Remove(obj);
                this.hasPlayAnimation = false;
                this.UpdateUI();
            };
            item.GetComponent<AnimationSwitch>().SetUp(this.inspectorWindow, this.inspectorWindow.nowSelectObj, wrapEvents);
        }
    }

    /// <summary>
    /// Same pattern as CreatePlayAnimationEditor, for display events.
    /// </summary>
    public void CreateShowObjectEditor(List<object> wrapEvents)
    {
        if (!this.hasDisplay)
        {
            this.hasDisplay = true;
            var item = Instantiate(prefabEditor[(int)EditorTypes.Display]);
            this.editorList.Add(item);
            item.transform.SetParent(behavRoot.transform, false);
            item.GetComponent<DisplayObj>().OnDelete += (obj) =>
            {
                this.editorList.Remove(obj);
                this.hasDisplay = false;
                this.UpdateUI();
            };
            item.GetComponent<DisplayObj>().SetUp(this.inspectorWindow, this.inspectorWindow.nowSelectObj, wrapEvents);
        }
    }

    /// <summary>
    /// Same pattern as CreatePlayAnimationEditor, for TTS events.
    /// </summary>
    public void CreateTTSEditor(List<object> wrapEvents)
    {
        if (!this.hasTTS)
        {
            this.hasTTS = true;
            var item = Instantiate(prefabEditor[(int)EditorTypes.TTS]);
            this.editorList.Add(item);
            item.transform.SetParent(behavRoot.transform, false);
            item.GetComponent<TTS>().OnDelete += (obj) =>
            {
                this.editorList.Remove(obj);
                this.hasTTS = false;
                this.UpdateUI();
            };
            item.GetComponent<TTS>().SetUp(this.inspectorWindow, this.inspectorWindow.nowSelectObj, wrapEvents);
        }
    }

    /// <summary>
    /// Same pattern as CreatePlayAnimationEditor, for facing events.
    /// </summary>
    public void CreateLookAtEditor(List<object> wrapEvents)
    {
        if (!this.hasFacing)
        {
            this.hasFacing = true;
            var item = Instantiate(prefabEditor[(int)EditorTypes.LookAt]);
            this.editorList.Add(item);
            item.transform.SetParent(behavRoot.transform, false);
            item.GetComponent<Facing>().OnDelete += (obj) =>
            {
                this.editorList.Remove(obj);
                this.hasFacing = false;
                this.UpdateUI();
            };
            item.GetComponent<Facing>().SetUp(this.inspectorWindow, this.inspectorWindow.nowSelectObj, wrapEvents);
        }
    }
}
