/*
 * Edits one gyro angle range in the inspector, together with the behaviour events that fire inside
 * that range. The events are stored in TriggerBroker.Instance.gyroTrigger.gyroEvents, and each has
 * its range in the y components of startVec and endVec. SetUp records the range, wires the buttons
 * and, for an existing range, builds one editor per event kind from the matching stored events.
 * Each add button creates one event, registers it with the trigger and shows its editor. Range
 * edits from GyroRangeSetter rewrite this item's events in place, and closing the setter asks the
 * owning Gyro whether the new range repeats another one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class GyroItem : MonoBehaviour
{
    public InspectorWindow inspectorWindow;
    public Gyro gyro;
    public Toggle foldToggle;
    /// <summary>
    /// Shown when the fold toggle is on and hidden when it is off.
    /// </summary>
    public GameObject[] hideWhenCollapse;
    public VerticalLayoutGroup verticalLayoutGroup;
    public Button delBtn;
    public Button addBehavBtn;
    public GameObject behavOptinsRoot;
    public GameObject behavLine;
    /// <summary>
    /// Filled in the Inspector and indexed by EditorTypes cast to int.
    /// </summary>
    public List<GameObject> prefabEditor = new List<GameObject>();
    public GameObject behavRoot;

    public Button setGyroRange;
    public Text setGyroText;
    public GyroRangeSetter gyroRangeSetter;

    public Button behavSkyboxSwitchBtn;
    public Button behavAnimationSwitchBtn;
    public Button behavShowObjectBtn;
    public Button behavTTSBtn;
    public Button behavLookAtBtn;
    public CloseWhenClickOutside closeWhenClickOutside;

    /// <summary>
    /// Editor instances under behavRoot; its count decides whether behavLine and behavRoot are
    /// visible.
    /// </summary>
    private List<GameObject> editorList;
    /// <summary>
    /// Events owned by this item, found later by reference so range edits touch only them.
    /// </summary>
    private List<Behaviour.EventBase> eventBases;
    public float startR;
    public float endR;
    /// <summary>
    /// One flag per event kind; a set flag hides that kind in the add menu and blocks a second
    /// editor of that kind.
    /// </summary>
    bool hasSkybox = false;
    bool hasPlayAnimation = false;
    bool hasDisplay = false;
    bool hasTTS = false;
    bool hasFacing = false;
    /// <summary>
    /// The order here fixes the prefabEditor indices: SkyboxSwitch 0, AnimationSwitch 1, Display 2,
    /// TTS 3, LookAt 4.
    /// </summary>
    enum EditorTypes
    {
        SkyboxSwitch,
        AnimationSwitch,
        Display,
        TTS,
        LookAt
    }

    /// <summary>
    /// Last range that passed the repeat check; the setter's inputs are reset to these values when
    /// a new range is rejected.
    /// </summary>
    float oldStartR;
    float oldEndR;

    /// <summary>
    /// Pass isNew as false to rebuild editors from events already stored under this exact range;
    /// all button handlers are attached here, so the item does nothing until SetUp runs.
    /// </summary>
    public void SetUp(Gyro _gyro, float _startR, float _endR, bool isNew)
    {
        gyro = _gyro;
        inspectorWindow = _gyro.inspectorWindow;
        startR = _startR;
        endR = _endR;
        oldStartR = _startR;
        oldEndR = _endR;
        // The label shows the float values unrounded, and GenereteItem matches stored events
        // against the same float values.
        setGyroText.text = startR.ToString() + "° ~ " + endR.ToString() + "°";

        editorList = new List<GameObject>();
        eventBases = new List<Behaviour.EventBase>();

        AddListeners();
        if (!isNew)
        {
            GenereteItem();
        }
        // Runs after GenereteItem so the behaviour area starts visible only if editors were built.
        UpdateUI();

        // 角度范围控制
        gyroRangeSetter.SetUp(startR, endR);
        // The setter sends whole degrees. Matching events are found through eventBases, not by
        // their range, because their vectors are the thing being rewritten. Keeping them equal to
        // startR and endR lets the delete button and GenereteItem still match them.
        gyroRangeSetter.gyroUpdate += (value) =>
        {
            startR = value.x;
            endR = value.y;
            setGyroText.text = value.x.ToString() + "° ~ " + value.y.ToString() + "°";
            foreach (Behaviour.TriggerGyro.GyroEvent e in TriggerBroker.Instance.gyroTrigger.gyroEvents)
            {
                if (eventBases.Contains(e.ev))
                {
                    e.startVec = new Vector3(0, value.x, 0);
                    e.endVec = new Vector3(0, value.y, 0);
                }
            }
        };
        // A click outside the setter runs the same repeat check as closing it with the range
        // button.
        closeWhenClickOutside.OnClose += CloseRangeSetterUICheckAngleRepeat;
    }

    /// <summary>
    /// Sorts the matching events by kind, then builds at most one creator call per kind, in a fixed
    /// order that ignores stored order.
    /// </summary>
    private void GenereteItem()
    {
        List<object> skyboyEvents = new List<object>();
        List<object> animationEvents = new List<object>();
        List<object> displayEvents = new List<object>();
        List<object> ttsEvents = new List<object>();
        List<object> lookatEvents = new List<object>();

        foreach (Behaviour.TriggerGyro.GyroEvent e in TriggerBroker.Instance.gyroTrigger.gyroEvents)
        {
            // The startVec and endVec y values are compared with the float ranges, so 30.7
            // matches a stored 30.7.
            if (e.startVec.y == startR && e.endVec.y == endR)
            {
                // The event is recorded before the kind checks, so a skybox event skipped outside
                // "vr" scenes still moves with range edits.
                eventBases.Add(e.ev);
                if (e.ev is Behaviour.EventSkybox)
                {
                    // Skybox events get an editor only when the current scene type is "vr".
                    if (Engine.EngineStatus.currentSceneData.info.type != "vr")
                        continue;
                    skyboyEvents.Add(e);
                }
                else if (e.ev is Behaviour.EventAnimation)
                {
                    animationEvents.Add(e);
                }
                else if (e.ev is Behaviour.EventDisplay)
                {
                    displayEvents.Add(e);

                }
                else if (e.ev is Behaviour.EventTTS)
                {
                    ttsEvents.Add(e);
                }
                else if (e.ev is Behaviour.EventFacing)
                {
                    lookatEvents.Add(e);
                }
            }
        }
        if (skyboyEvents.Count > 0)
        {
            CreateSkyboxSwitchEditor(skyboyEvents);
        }
        if (animationEvents.Count > 0)
        {
            CreatePlayAnimationEditor(animationEvents);
        }
        if (displayEvents.Count > 0)
        {
            CreateShowObjectEditor(displayEvents);
        }
        if (ttsEvents.Count > 0)
        {
            CreateTTSEditor(ttsEvents);
        }
        if (lookatEvents.Count > 0)
        {
            CreateLookAtEditor(lookatEvents);
        }
    }

    void UpdateUI()
    {
        // Ignores the fold state; it looks only at whether any editor exists.
        behavLine.SetActive(editorList.Count > 0);
        behavRoot.SetActive(editorList.Count > 0);

    }

    private void AddListeners()
    {
        // Each option stays hidden while an editor of that kind exists; skybox also requires a
        // "vr" scene.
        addBehavBtn.onClick.AddListener(() => {
            behavOptinsRoot.SetActive(true);
            behavSkyboxSwitchBtn.gameObject.SetActive(!hasSkybox && Engine.EngineStatus.currentSceneData.info.type == "vr");
            behavAnimationSwitchBtn.gameObject.SetActive(!hasPlayAnimation);
            behavShowObjectBtn.gameObject.SetActive(!hasDisplay);
            behavTTSBtn.gameObject.SetActive(!hasTTS);
            behavLookAtBtn.gameObject.SetActive(!hasFacing);
        });
        delBtn.onClick.AddListener(() => {
            // Keeps every event whose start or end y differs from this range, drops the rest, and
            // replaces the list with a new one.
            TriggerBroker.Instance.gyroTrigger.gyroEvents = TriggerBroker.Instance.gyroTrigger.gyroEvents.Where(item => item.startVec.y != startR || item.endVec.y != endR).ToList();
            Destroy(gameObject);
        });
        behavSkyboxSwitchBtn.onClick.AddListener(() => {
            Behaviour.EventSkybox ev = new Behaviour.EventSkybox();
            eventBases.Add(ev);
            behavOptinsRoot.SetActive(false);
            // AddEvent's return value is the wrapped event that the editor's SetUp receives.
            object e = TriggerBroker.Instance.gyroTrigger.AddEvent(new Vector3(0, startR, 0), new Vector3(0, endR, 0), ev);
            List<object> list = new List<object>() { e };
            CreateSkyboxSwitchEditor(list);
            UpdateUI();
        });
        behavAnimationSwitchBtn.onClick.AddListener(() => {
            Behaviour.EventAnimation ev = new Behaviour.EventAnimation();
            eventBases.Add(ev);
            behavOptinsRoot.SetActive(false);
            object e = TriggerBroker.Instance.gyroTrigger.AddEvent(new Vector3(0, startR, 0), new Vector3(0, endR, 0), ev);
            List<object> list = new List<object>() { e };
            CreatePlayAnimationEditor(list);
            UpdateUI();
        });
        behavShowObjectBtn.onClick.AddListener(() => {
            // The selected object must carry an EngineTag; its obj_id becomes the Display event's
            // target.
            Behaviour.EventDisplay ev = new Behaviour.EventDisplay(inspectorWindow.nowSelectObj.GetComponent<Engine.EngineTag>().ObjectData.generalAttr.obj_id);
            eventBases.Add(ev);
            behavOptinsRoot.SetActive(false);
            object e = TriggerBroker.Instance.gyroTrigger.AddEvent(new Vector3(0, startR, 0), new Vector3(0, endR, 0), ev);
            List<object> list = new List<object>() { e };
            CreateShowObjectEditor(list);
            UpdateUI();
        });
        behavTTSBtn.onClick.AddListener(() => {
            Behaviour.EventTTS ev = new Behaviour.EventTTS();
            eventBases.Add(ev);
            behavOptinsRoot.SetActive(false);
            object e = TriggerBroker.Instance.gyroTrigger.AddEvent(new Vector3(0, startR, 0), new Vector3(0, endR, 0), ev);
            List<object> list = new List<object>() { e };
            CreateTTSEditor(list);
            UpdateUI();
        });
        behavLookAtBtn.onClick.AddListener(() => {
            Behaviour.EventFacing ev = new Behaviour.EventFacing();
            eventBases.Add(ev);
            behavOptinsRoot.SetActive(false);
            object e = TriggerBroker.Instance.gyroTrigger.AddEvent(new Vector3(0, startR, 0), new Vector3(0, endR, 0), ev);
            List<object> list = new List<object>() { e };
            CreateLookAtEditor(list);
            UpdateUI();
        });

        setGyroRange.onClick.AddListener(() =>
        {
            // Checks the range only when the setter is being hidden; opening it does no check.
            if (gyroRangeSetter.gameObject.activeSelf)
                CloseRangeSetterUICheckAngleRepeat();
            gyroRangeSetter.gameObject.SetActive(!gyroRangeSetter.gameObject.activeSelf);
        });

        if (foldToggle != null) foldToggle.onValueChanged.AddListener(OnFoldToggleValueChanged);
    }

    void OnFoldToggleValueChanged(bool b)
    {
        // Bottom padding is 16 when expanded and 0 when collapsed; the behaviour area also needs
        // at least one editor to show.
        verticalLayoutGroup.padding = new RectOffset(8, 8, 0, b ? 16 : 0);
        foreach (var item in hideWhenCollapse)
        {
            item.SetActive(b);
        }
        behavLine.SetActive(editorList.Count > 0 && b);
        behavRoot.SetActive(editorList.Count > 0 && b);
    }

    void CloseRangeSetterUICheckAngleRepeat()
    {
        // Gyro.CheckAngleRepeat gets this item as well as the range. On a repeat, startR and endR
        // keep the rejected values, and only the setter's input texts go back to the last accepted
        // pair.
        if (gyro.CheckAngleRepeat(startR, endR, this))
        {
            gyroRangeSetter.m_inputSAngle.text = oldStartR.ToString();
            gyroRangeSetter.m_inputEAngle.text = oldEndR.ToString();
            PopupView.ShowSimpleAlarmPopup("Msg/AngleRepeat");
        }
        else
        {
            oldStartR = startR;
            oldEndR = endR;
        }
    }

    /// <summary>
    /// Builds one editor per wrapped event and does not check hasSkybox first. Deleting any of
    /// these editors clears the flag.
    /// </summary>
    public void CreateSkyboxSwitchEditor(List<object> wrapEvents)
    {
        foreach (var e in wrapEvents)
        {
            hasSkybox = true;

            GameObject obj = Instantiate(prefabEditor[(int)EditorTypes.SkyboxSwitch]);
            editorList.Add(obj);
            obj.transform.SetParent(behavRoot.transform, false);
            obj.GetComponent<SwitchSkybox>().OnDelete += (obj) => { editorList.Remove(obj); hasSkybox = false; UpdateUI(); };
            obj.GetComponent<SwitchSkybox>().SetUp(inspectorWindow, e);
        }
    }

    /// <summary>
    /// Builds a single editor that gets the whole list; the call is ignored while an animation
    /// editor already exists.
    /// </summary>
    public void CreatePlayAnimationEditor(List<object> wrapEvents)
    {
        if (!hasPlayAnimation)
        {
            hasPlayAnimation = true;

            GameObject obj = Instantiate(prefabEditor[(int)EditorTypes.AnimationSwitch]);
            editorList.Add(obj);
            obj.transform.SetParent(behavRoot.transform, false);
            obj.GetComponent<AnimationSwitch>().OnDelete += (obj) => { editorList.Remove(obj); hasPlayAnimation = false; UpdateUI(); };
            obj.GetComponent<AnimationSwitch>().SetUp(inspectorWindow, inspectorWindow.nowSelectObj, wrapEvents);
        }
    }

    /// <summary>
    /// Same rule as the animation editor: one editor gets all display events, and repeat calls are
    /// ignored while the flag is set.
    /// </summary>
    public void CreateShowObjectEditor(List<object> wrapEvents)
    {
        if (!hasDisplay)
        {
            hasDisplay = true;
            GameObject obj = Instantiate(prefabEditor[(int)EditorTypes.Display]);
            editorList.Add(obj);
            obj.transform.SetParent(behavRoot.transform, false);
            obj.GetComponent<DisplayObj>().OnDelete += (obj) => { editorList.Remove(obj); hasDisplay = false; UpdateUI(); };
            obj.GetComponent<DisplayObj>().SetUp(inspectorWindow, inspectorWindow.nowSelectObj, wrapEvents);
        }
    }

    /// <summary>
    /// One TTS editor receives all TTS events for this range; the flag is cleared through OnDelete.
    /// </summary>
    public void CreateTTSEditor(List<object> wrapEvents)
    {
        if (!hasTTS)
        {
            hasTTS = true;

            GameObject obj = Instantiate(prefabEditor[(int)EditorTypes.TTS]);
            editorList.Add(obj);
            obj.transform.SetParent(behavRoot.transform, false);
            obj.GetComponent<TTS>().OnDelete += (obj) => { editorList.Remove(obj); hasTTS = false; UpdateUI(); };
            obj.GetComponent<TTS>().SetUp(inspectorWindow, inspectorWindow.nowSelectObj, wrapEvents);
        }
    }
    /// <summary>
    /// One look-at editor receives all facing events; it is tied to the currently selected object.
    /// </summary>
    public void CreateLookAtEditor(List<object> wrapEvents)
    {
        if (!hasFacing)
        {
            hasFacing = true;
            GameObject obj = Instantiate(prefabEditor[(int)EditorTypes.LookAt]);
            editorList.Add(obj);
            obj.transform.SetParent(behavRoot.transform, false);
            obj.GetComponent<Facing>().OnDelete += (obj) => { editorList.Remove(obj); hasFacing = false; UpdateUI(); };
            obj.GetComponent<Facing>().SetUp(inspectorWindow, inspectorWindow.nowSelectObj, wrapEvents);
        }
    }

}
