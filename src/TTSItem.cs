/*
 * One row of a text-to-speech panel, bound to an EventTTS unwrapped from a click, gyro or time
 * trigger event. SetUp stores the owning panel and the wrapper and extracts the TTS event. It then
 * shows the name of the linked text object, fills the language and speed controls, and wires
 * listeners that write those values back into the event. SelectRes opens a popup of text objects
 * not already used by TTS events on the same trigger. Both choices end in UpdateRef: picking an
 * existing object directly, or picking a resource that CreatObj instantiates first. UpdateRef
 * stores the text object's id and reports the event to the panel.
 */
using System.Collections.Generic;
using UnityEngine;
using Garmetor.Data;
using System.Linq;
using UnityEngine.UI;
using System;
using I2.Loc;

public class TTSItem : MonoBehaviour
{
    public CloseWhenClickOutside closeWhenClickOutside;
    /// <summary>
    /// 所属的TTS面板
    /// </summary>
    private TTS tTS;
    /// <summary>
    /// TTS事件数据
    /// </summary>
    public Behaviour.EventTTS eventTTS;
    /// <summary>
    /// 事件包装器
    /// </summary>
    public object wrapEvent;
    /// <summary>
    /// 选择资源按键
    /// </summary>
    public Button selectTexBtn;
    /// <summary>
    /// 资源和物体的名称
    /// </summary> 
    public Text targetText;
    /// <summary>
    /// 播放语言
    /// </summary>
    public Dropdown languageDropdown;
    /// <summary>
    /// 语速
    /// </summary>
    public Slider speedSlider;
    /// <summary>
    /// 语速的数值输入框
    /// </summary>
    public InputFieldPlus speedInputFieldPlus;

    /// <summary>
    /// 初始化
    /// </summary>
    public void SetUp(TTS _tTS, object _wrapEvent)
    {
        tTS = _tTS;
        wrapEvent = _wrapEvent;

        #region 拆箱
        // Only these three wrapper types are unwrapped. The `as` cast yields null when the wrapped
        // event is not an EventTTS.
        if (wrapEvent is Behaviour.TriggerClick.ClickEvent)
        {
            eventTTS = (wrapEvent as Behaviour.TriggerClick.ClickEvent).ev as Behaviour.EventTTS;
        }
        else if (wrapEvent is Behaviour.TriggerGyro.GyroEvent)
        {
            eventTTS = (wrapEvent as Behaviour.TriggerGyro.GyroEvent).ev as Behaviour.EventTTS;
        }
        else if (wrapEvent is Behaviour.TriggerTime.TimeEvent)
        {
            eventTTS = (wrapEvent as Behaviour.TriggerTime.TimeEvent).ev as Behaviour.EventTTS;
        }
        #endregion

        #region 文本物体有objID
        // With no objID the label is left unchanged. When the text object is not resolved yet, the
        // first scene object with that id supplies the name; otherwise the name comes from the
        // ObjTag on the text object's parent.
        if (!string.IsNullOrEmpty(eventTTS.objID))
        {
            if (eventTTS.textObj == null)
            {
                foreach (var item in Engine.EngineObject.objects)
                {
                    if (item.ObjectData.generalAttr.obj_id == eventTTS.objID)
                    {
                        targetText.text = item.ObjectData.generalAttr.obj_name.UnicodeToString();
                        break;
                    }
                }
            }
            else
            {
                targetText.text = eventTTS.textObj.transform.parent.GetComponent<ObjTag>().objectData.generalAttr.obj_name.UnicodeToString();
            }
        }
        #endregion

        if (languageDropdown != null)
        {
            // The options are built before the value is set, so the stored index selects a real
            // entry. Both happen before AddListener, so nothing is written back.
            GenerateLanguageOption();
            languageDropdown.value = eventTTS.language;
        }
        if (speedSlider != null)
        {
            speedSlider.value = eventTTS.speed;
        }
        if (speedInputFieldPlus != null)
        {
            speedInputFieldPlus.text = eventTTS.speed.ToString();
            speedInputFieldPlus.garmetorText.text = eventTTS.speed.ToString();
        }
        AddListener();
    }


    /// <summary>
    /// 按键和控件事件
    /// </summary>
    private void AddListener()
    {
        //打开资源选择窗
        selectTexBtn.onClick.AddListener(SelectRes);

        //语言的下拉
        if (languageDropdown != null)
        {
            languageDropdown.onValueChanged.AddListener(value =>
            {
                eventTTS.language = value;
            });
        }

        //语速的滑动条
        if (speedSlider != null)
        {
            speedSlider.onValueChanged.AddListener(value =>
            {
                eventTTS.speed = value;
                // The text is rewritten only when it differs from the slider value as a string.
                if (speedInputFieldPlus.text != value.ToString())
                {
                    speedInputFieldPlus.text = eventTTS.speed.ToString();
                    speedInputFieldPlus.garmetorText.text = eventTTS.speed.ToString();
                }
            });
        }

        //数值输入
        if (speedInputFieldPlus != null)
        {
            speedInputFieldPlus.onValueChanged.AddListener(value =>
            {
                // TryParse overwrites a and returns false for non-numeric text, which leaves speed
                // unchanged. While typing, the value is clamped to the slider range and the slider
                // is set without notification, so the typed text stays as it is. For example, with
                // a range of 0.5 to 2, typing 3 stores 2 but still shows 3.
                float a = eventTTS.speed;
                if (float.TryParse(value, out a))
                {
                    if (a > speedSlider.maxValue)
                    {
                        a = speedSlider.maxValue;
                    }
                    if (a < speedSlider.minValue)
                    {
                        a = speedSlider.minValue;
                    }
                    eventTTS.speed = a;
                    if (speedSlider.value != a)
                    {
                        speedSlider.SetValueWithoutNotify(a);
                    }
                }
            });
            // At end of edit, clamping also rewrites the text. The slider is then set with
            // notification, which runs its listener.
            speedInputFieldPlus.onEndEdit.AddListener(value =>
            {
                float a = eventTTS.speed;
                if (float.TryParse(value, out a))
                {
                    if (a > speedSlider.maxValue)
                    {
                        a = speedSlider.maxValue;
                        speedInputFieldPlus.text = a.ToString();
                    }
                    if (a < speedSlider.minValue)
                    {
                        a = speedSlider.minValue;
                        speedInputFieldPlus.text = a.ToString();
                    }
                    eventTTS.speed = a;
                    if (speedSlider.value != a)
                    {
                        speedSlider.value = a;
                    }
                }
            });
        }
    }

    /// <summary>
    /// 选择文本物体
    /// </summary>
    public void SelectRes()
    {

        List<string> objIDs = new List<string>();
        // Gathers the text ids of TTS events on the same trigger. Exact type checks decide which
        // list is scanned. Click events match by object id, gyro events by start and end vectors,
        // and time events by start and end times.
        if (wrapEvent.GetType() == typeof(Behaviour.TriggerClick.ClickEvent))
        {
            foreach (var item in TriggerBroker.Instance.clickTrigger.clickEvents)
            {
                if (item.ev.GetType() == typeof(Behaviour.EventTTS) && (wrapEvent as Behaviour.TriggerClick.ClickEvent).objID == item.objID)
                {
                    objIDs.Add((item.ev as Behaviour.EventTTS).objID);
                }
            }
        }
        if (wrapEvent.GetType() == typeof(Behaviour.TriggerGyro.GyroEvent))
        {
            foreach (var item in TriggerBroker.Instance.gyroTrigger.gyroEvents)
            {
                if (item.ev.GetType() == typeof(Behaviour.EventTTS) && (wrapEvent as Behaviour.TriggerGyro.GyroEvent).startVec == item.startVec && (wrapEvent as Behaviour.TriggerGyro.GyroEvent).endVec == item.endVec)
                {
                    objIDs.Add((item.ev as Behaviour.EventTTS).objID);
                }
            }
        }
        if (wrapEvent.GetType() == typeof(Behaviour.TriggerTime.TimeEvent))
        {
            foreach (var item in TriggerBroker.Instance.timeTrigger.timeEvents)
            {
                if (item.ev.GetType() == typeof(Behaviour.EventTTS) && (wrapEvent as Behaviour.TriggerTime.TimeEvent).startTime == item.startTime && (wrapEvent as Behaviour.TriggerTime.TimeEvent).endTime == item.endTime)
                {
                    objIDs.Add((item.ev as Behaviour.EventTTS).objID);
                }
            }
        }
        // Candidates are "text" objects whose id is not among those collected.
        List<GameObject> gameObjects = Engine.EngineObject.objects.Where(item => !objIDs.Contains(item.ObjectData.generalAttr.obj_id) && item.ObjectData.resourceData.main_type == "text").Select(item => item.gameObject).ToList();

        SelectPopup selectPopup = UICreator.Instance.CreateView("Popup/SelectPopup", ViewLayer.PopupLayer) as SelectPopup;

        // Stays disabled while the popup is open and is re-enabled in either callback.
        closeWhenClickOutside.enabled = false;
        selectPopup.SetUp(new List<string>() { "text" }, null, gameObjects, (unitData) =>
        {
            closeWhenClickOutside.enabled = true;
            // A null result removes this row when it has no linked object. A row that already has
            // a link keeps it.
            if (unitData == null)
            {
                if (string.IsNullOrEmpty(eventTTS.objID))
                {
                    tTS.RemoveTtsItem(this);
                }
                return;
            }
            CreatObj(unitData);
        }, (go) =>
           {
               closeWhenClickOutside.enabled = true;
               eventTTS.textObj = go.GetComponentInChildren<TextObj>();
               UpdateRef();
           });
    }

    /// <summary>
    /// Shows loading, builds empty object data at the origin for the current 2D or 3D mode, and
    /// registers it in the hierarchy. It then creates and tags the object, adds it to the project,
    /// places it under the panel's target and links the first TextObj found in its children.
    /// </summary>
    private async void CreatObj(UnitData unitData)
    {
        Loading.Instance.ShowSimple();
        EditMediator mediator = MainMono.Instance.currentState.basicMediator as EditMediator;
        Engine.Mode mode = Engine.EngineStatus.CurrentViewMode;
        ObjectData objectData;
        if (mode == Engine.Mode.Mode3D)
        {
            objectData = DataHelper.Instance.GetEmptyObjectData3D(unitData as ResourceData, Vector3.zero, Quaternion.Euler(Vector3.zero), Vector3.one, Vector3.zero);
        }
        else
            objectData = DataHelper.Instance.GetEmptyObjectData2D(unitData as ResourceData, Vector3.zero, Quaternion.Euler(Vector3.zero), Vector3.one, -Vector3.one, Vector3.zero);

        // The new object is parented to the panel's target unless that target is the hierarchy's
        // scene object.
        if (mode == Engine.EngineStatus.CurrentViewMode && tTS.targetObj != mediator.GetHierarchy().hierarchySceneItem.data.obj)
        {
            objectData.generalAttr.obj_parent_id = tTS.targetObj.GetComponent<ObjTag>().obj_id;
        }

        mediator.AddObjectToHierarchy(mode, objectData);


        var obj = new UnityEngine.GameObject();
        await ObjFactory.Instance.Create(objectData, obj);
        // A failed creation is logged, the loading screen is removed and the remaining steps are skipped.
        if (obj == null)
        {
            LogFile.Instance.WriteLog("Object Create Failed", true);
            Loading.Instance.Remove();
            return;
        }
        else
        {
            Engine.EngineObject.AddEngineTag(obj, objectData, mode == Engine.Mode.Mode3D ? Engine.ObjectType.Type3D : Engine.ObjectType.Type2D);
        }
        mediator.CombineHierarchyDataWithObject(mode, objectData, obj);
        mediator.AddObjectToProject(objectData);
        // The mode is compared again after the await, so a view-mode change during creation skips
        // the reparenting. SetParent with false keeps the local transform values under the new
        // parent.
        if (mode == Engine.EngineStatus.CurrentViewMode && tTS.targetObj != mediator.GetHierarchy().hierarchySceneItem.data.obj)
            obj.transform.SetParent(tTS.targetObj.transform, false);
        eventTTS.textObj = obj.GetComponentInChildren<TextObj>();
        UpdateRef();
        Loading.Instance.Remove();
    }

    /// <summary>
    /// 刷新语言选项
    /// </summary>
    private void GenerateLanguageOption()
    {
        // The order here sets the meaning of the index stored in eventTTS.language, from 0 for
        // English to 4 for Korean.
        List<Dropdown.OptionData> optionDatas = new List<Dropdown.OptionData>();
        optionDatas.Add(new Dropdown.OptionData(LocalizationManager.GetTranslation("Generic/Language/English")));
        optionDatas.Add(new Dropdown.OptionData(LocalizationManager.GetTranslation("Generic/Language/TraditionalChinese")));
        optionDatas.Add(new Dropdown.OptionData(LocalizationManager.GetTranslation("Generic/Language/SimplifiedChinese")));
        optionDatas.Add(new Dropdown.OptionData(LocalizationManager.GetTranslation("Generic/Language/Japan")));
        optionDatas.Add(new Dropdown.OptionData(LocalizationManager.GetTranslation("Generic/Language/Korean")));
        languageDropdown.options = optionDatas;
    }

    /// <summary>
    /// 更新TTS关联
    /// </summary>
    public void UpdateRef()
    {
        // The id and name are read from the ObjTag on the text object's background.
        eventTTS.objID = eventTTS.textObj.background.GetComponent<ObjTag>().obj_id;
        targetText.text = eventTTS.textObj.background.GetComponent<ObjTag>().objectData.generalAttr.obj_name.UnicodeToString();
        tTS.UpdateTTS(eventTTS);
    }

    public void UpdateUI(Behaviour.EventTTS _eventTTS)
    {
        // Reference equality means only the row holding this exact event refreshes its label.
        if (eventTTS == _eventTTS)
        {
            targetText.text = eventTTS.textObj.background.GetComponent<ObjTag>().objectData.generalAttr.obj_name.UnicodeToString();
        }
    }
}
