/*
 * Edits one animation event as a row with a model dropdown, an animation-clip dropdown, optional
 * repeat and reset toggles and an optional delete button. SetUp takes the EventAnimation out of
 * the wrapped click, gyro or time event. It then fills the model list with scene models that have
 * more than one animation entry and are not used by another animation event of the same trigger,
 * and restores the stored model and clip before listeners are attached. Dropdown indices map
 * directly to sceneObjs and animationDatas, which are built in the same order as the options. Each
 * change writes into eventAnimation and asks the owning AnimationSwitch to refresh all rows
 * through UpdateUI.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class AnimationSwitchItem : MonoBehaviour
{
    /// <summary>
    /// Eligible scene models; index i matches modelDropdown option i.
    /// </summary>
    List<GameObject> sceneObjs;
    /// <summary>
    /// Animation list of the selected model's AnimationManager, held by reference; index i matches
    /// animationDropdown option i.
    /// </summary>
    List<AnimationData> animationDatas;

    private AnimationSwitch animationSwitch;

    /// <summary>
    /// Shared with the twin row in the other list of the owning AnimationSwitch, so edits in either
    /// row land in the same object.
    /// </summary>
    public Behaviour.EventAnimation eventAnimation;

    public object wrapEvent;

    public Dropdown modelDropdown;
    public Dropdown animationDropdown;
    public Button deleteButton;

    public Toggle eventRepeatOnceToggle;
    public Toggle eventRepeatLoopToggle;
    public Toggle resetToggle;

    public void SetUp(AnimationSwitch _animationSwitch, object _wrapEvent)
    {
        animationSwitch = _animationSwitch;
        wrapEvent = _wrapEvent;

        if (wrapEvent is Behaviour.TriggerClick.ClickEvent)
        {
            eventAnimation = (wrapEvent as Behaviour.TriggerClick.ClickEvent).ev as Behaviour.EventAnimation;
        }

        if (wrapEvent is Behaviour.TriggerGyro.GyroEvent)
        {
            eventAnimation = (wrapEvent as Behaviour.TriggerGyro.GyroEvent).ev as Behaviour.EventAnimation;
        }

        if (wrapEvent is Behaviour.TriggerTime.TimeEvent)
        {
            eventAnimation = (wrapEvent as Behaviour.TriggerTime.TimeEvent).ev as Behaviour.EventAnimation;
        }

        // Options are built from this event's current objID, so its own model stays selectable;
        // when no model qualifies, this call already removes the row.
        GenerateAvaliableOption();

        if (!string.IsNullOrEmpty(eventAnimation.objID))
        {
            // When the stored model is not in the list, FindIndex returns -1 and the first eligible
            // model is selected instead.
            int modelIndex = sceneObjs.FindIndex(item => item.GetComponent<ObjTag>().objectData.generalAttr.obj_id == eventAnimation.objID);
            if (modelIndex < 0)
            {
                if (sceneObjs.Count == 0)
                {
                    return;
                }

                SelectFirst();
            }
            else
            {
                modelDropdown.value = modelIndex;
                GenerateAvaliableAnimation(sceneObjs[modelDropdown.value]);
            }
        }

        // The stored clip is restored by matching uid in the selected model's animation list.
        if (!string.IsNullOrEmpty(eventAnimation.uid))
        {
            animationDropdown.value = animationDatas.FindIndex(item => item.uid == eventAnimation.uid);
        }

        // Listeners are attached only after the stored values are written, so restoring the
        // dropdowns does not fire the handlers that overwrite the clip and refresh every row.
        AddListener();

        // Once and Loop are opposite views of the single loop flag: loop false turns Once on and
        // Loop off.
        if (eventRepeatOnceToggle != null)
        {
            eventRepeatOnceToggle.isOn = !eventAnimation.loop;
        }

        if (eventRepeatLoopToggle != null)
        {
            eventRepeatLoopToggle.isOn = eventAnimation.loop;
        }

        if (resetToggle != null)
        {
            resetToggle.isOn = eventAnimation.reset;
        }
    }

    /// <summary>
    /// 加入監聽
    /// </summary>
    private void AddListener()
    {
        // Picking a model stores its object and obj_id, reloads the clip list and resets the clip
        // to the first entry. It then refreshes all rows so the other rows stop offering this
        // model.
        modelDropdown.onValueChanged.AddListener(value =>
        {
            eventAnimation.target = sceneObjs[value];
            eventAnimation.objID = sceneObjs[value].GetComponent<ObjTag>().objectData.generalAttr.obj_id;

            GenerateAvaliableAnimation(sceneObjs[value]);
            eventAnimation.uid = animationDatas[0].uid;
            animationDropdown.value = 0;
            animationSwitch.UpdateAnimation(eventAnimation);
        });

        animationDropdown.onValueChanged.AddListener(value =>
        {
            eventAnimation.uid = animationDatas[value].uid;
            animationSwitch.UpdateAnimation(eventAnimation);
        });

        if (deleteButton != null)
        {
            // Removes this row and its twin, then refreshes the rows that remain.
            deleteButton.onClick.AddListener(() =>
            {
                animationSwitch.RemoveAnimationItem(this);
                animationSwitch.UpdateAnimation(eventAnimation);
            });
        }

        if (eventRepeatOnceToggle != null)
        {
            eventRepeatOnceToggle.onValueChanged.AddListener(isOn => eventAnimation.loop = !isOn);
        }

        if (eventRepeatLoopToggle != null)
        {
            eventRepeatLoopToggle.onValueChanged.AddListener(isOn => eventAnimation.loop = isOn);
        }

        if (resetToggle != null)
        {
            resetToggle.onValueChanged.AddListener(isOn => eventAnimation.reset = isOn);
        }
    }

    //AnimationEvent產生所有可用名稱
    private void GenerateAvaliableOption()
    {
        List<Dropdown.OptionData> options = new List<Dropdown.OptionData>();

        List<string> objIDs = new List<string>();

        // Click events belong to the same group when their objID equals the panel target's obj_id.
        if (wrapEvent.GetType() == typeof(Behaviour.TriggerClick.ClickEvent))
        {
            foreach (Behaviour.TriggerClick.ClickEvent click in TriggerBroker.Instance.clickTrigger.clickEvents)
            {
                // Collects the models animated by the other animation events of the group. Events
                // whose objID equals this row's own are skipped, so the current choice stays
                // listed. Example: if this row uses A and another event uses B, B is hidden and A
                // stays.
                if (click.ev.GetType() == typeof(Behaviour.EventAnimation) &&
                    click.objID == animationSwitch.targetObj.GetComponent<ObjTag>().objectData.generalAttr.obj_id &&
                    (click.ev as Behaviour.EventAnimation).objID != eventAnimation.objID)
                {
                    objIDs.Add((click.ev as Behaviour.EventAnimation).objID);
                }
            }
        }

        if (wrapEvent.GetType() == typeof(Behaviour.TriggerGyro.GyroEvent))
        {
            foreach (Behaviour.TriggerGyro.GyroEvent gyro in TriggerBroker.Instance.gyroTrigger.gyroEvents)
            {
                // Gyro events belong to the same group when their start and end vectors are equal.
                if (gyro.ev.GetType() == typeof(Behaviour.EventAnimation) &&
                    (wrapEvent as Behaviour.TriggerGyro.GyroEvent).startVec == gyro.startVec &&
                    (wrapEvent as Behaviour.TriggerGyro.GyroEvent).endVec == gyro.endVec &&
                    (gyro.ev as Behaviour.EventAnimation).objID != eventAnimation.objID)
                {
                    objIDs.Add((gyro.ev as Behaviour.EventAnimation).objID);
                }
            }
        }

        if (wrapEvent.GetType() == typeof(Behaviour.TriggerTime.TimeEvent))
        {
            foreach (Behaviour.TriggerTime.TimeEvent time in TriggerBroker.Instance.timeTrigger.timeEvents)
            {
                // Time events belong to the same group when their start and end times are equal.
                if (time.ev.GetType() == typeof(Behaviour.EventAnimation) &&
                    (wrapEvent as Behaviour.TriggerTime.TimeEvent).startTime == time.startTime &&
                    (wrapEvent as Behaviour.TriggerTime.TimeEvent).endTime == time.endTime &&
                    (time.ev as Behaviour.EventAnimation).objID != eventAnimation.objID)
                {
                    objIDs.Add((time.ev as Behaviour.EventAnimation).objID);
                }
            }
        }

        // Keeps scene objects of main type model that no other event has taken, then only those
        // whose AnimationManager holds more than one animation entry.
        sceneObjs = Engine.EngineObject.objects
                                                .Where(item => (!objIDs.Contains(item.ObjectData.generalAttr.obj_id) && item.ObjectData.resourceData.main_type == "model"))
                                                .Select(item => item.gameObject)
                                                .ToList();

        sceneObjs = sceneObjs.Where(item => item.GetComponent<AnimationManager>() != null)
                                                .Where(item => item.GetComponent<AnimationManager>().animationList.Count > 1)
                                                .ToList();

        // No eligible model: shows the alarm popup and removes this row and its twin; execution
        // continues, leaving the model dropdown empty.
        if (sceneObjs.Count == 0)
        {
            PopupView.ShowSimpleAlarmPopup("EditPage/Inspector/AnimationLimit");

            animationSwitch.RemoveAnimationItem(this);
        }

        foreach (GameObject gameObject in sceneObjs)
        {
            // Names for which ContainsUnicodeFormat is true are shown through UnicodeToString; all
            // others are shown as stored.
            options.Add(new Dropdown.OptionData(gameObject.GetComponent<ObjTag>().objectData.generalAttr.obj_name.ContainsUnicodeFormat() ?
                                                gameObject.GetComponent<ObjTag>().objectData.generalAttr.obj_name.UnicodeToString() :
                                                gameObject.GetComponent<ObjTag>().objectData.generalAttr.obj_name));
        }

        modelDropdown.options = options;
    }

    /// <summary>
    /// 動畫下拉式選單產生所有檔案名稱
    /// </summary>
    private void GenerateAvaliableAnimation(GameObject gameObject)
    {
        List<Dropdown.OptionData> options = new List<Dropdown.OptionData>();

        // Only called with members of sceneObjs, whose lists passed the more-than-one-entry
        // filter, so callers can read index 0.
        animationDatas = gameObject.GetComponent<AnimationManager>().animationList;

        foreach (AnimationData animationData in animationDatas)
        {
            options.Add(new Dropdown.OptionData(animationData.clipName));
        }

        animationDropdown.options = options;
    }

    /// <summary>
    /// 一開始選擇第一個下拉選項
    /// </summary>
    public void SelectFirst()
    {
        // An empty model list means no eligible model, so the row removes itself instead of
        // indexing sceneObjs[0].
        if (modelDropdown.options.Count == 0)
        {
            animationSwitch.RemoveAnimationItem(this);
            return;
        }

        eventAnimation.target = sceneObjs[0];
        eventAnimation.objID = sceneObjs[0].GetComponent<ObjTag>().objectData.generalAttr.obj_id;
        modelDropdown.value = 0;

        GenerateAvaliableAnimation(sceneObjs[0]);
        eventAnimation.uid = animationDatas[0].uid;
        animationDropdown.value = 0;

        // Refreshes every row of the panel so the newly taken model leaves the other rows' lists.
        animationSwitch.UpdateAnimation(eventAnimation);
    }

    /// <summary>
    /// 更新UI
    /// </summary>
    public void UpdateUI(Behaviour.EventAnimation _entryAnimation)
    {
        // Rebuilds the model list because other rows may have taken or freed models;
        // SetValueWithoutNotify then reselects this event's model without firing the handler that
        // would reset its clip.
        GenerateAvaliableOption();

        modelDropdown.SetValueWithoutNotify(sceneObjs.FindIndex(item => item.GetComponent<ObjTag>().objectData.generalAttr.obj_id == eventAnimation.objID));
        GenerateAvaliableAnimation(sceneObjs[modelDropdown.value]);
        // The clip is reselected by uid in the rebuilt animation list.
        animationDropdown.value = animationDatas.FindIndex(item => item.uid == eventAnimation.uid);
    }
}
