/*
 * Shows one answer option of a question in an editor list and keeps it in step with a scene
 * object. Setup stores the editor, question, object data and target, fills the label and answer
 * toggles, wires the button and toggle listeners, picks an icon, and subscribes to the engine's
 * static selection-change and rename events. Checking the focus toggle adds the target to the
 * engine selection or removes it. Selection changes coming back from the engine only move the
 * toggle and do not call back into the engine. Deleting the option or destroying the object
 * unsubscribes from the static events.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Garmetor.Data;
using Engine;

public class QuestionOptionItem : MonoBehaviour
{
    QuestionOptionEditor editor;
    QuestionItem item;
    public Toggle focusToggle;
    public Toggle markAsAnswerToggle_CheckBox;
    public Toggle markAsAnswerToggle_Radio;
    public Text itmeName;
    public Button delBtn;
    public GameObject target;
    public Sprite[] targetObjcetIconOption;
    public Image targetObjcetIcon;
    public ObjectData objectJSON;

    public void Setup(QuestionOptionEditor _editor, QuestionItem _item, ObjectData _objectJSON, GameObject _target, string name, bool isAnswer, bool allowDelect)
    {
        editor = _editor;
        item = _item;
        target = _target;
        objectJSON = _objectJSON;

        itmeName.text = name;
        markAsAnswerToggle_CheckBox.isOn = isAnswer;
        markAsAnswerToggle_Radio.isOn = isAnswer;
        delBtn.gameObject.SetActive(allowDelect);
        // The check box appears only for multi-choice types and the radio button only for
        // single-choice types, and both stay hidden when deletion is not allowed, so allowDelect
        // also controls whether answers can be marked.
        markAsAnswerToggle_CheckBox.gameObject.SetActive(allowDelect && (item.optionType == OptionType.MutiOption_Image || item.optionType == OptionType.MutiOption_Text)); // Q1 對於思考: 沒有可以標記為正確答案的項目 開啟勾選框就沒有意義
        markAsAnswerToggle_Radio.gameObject.SetActive(allowDelect && (item.optionType == OptionType.Option_Image || item.optionType == OptionType.Option_Text));

        delBtn.onClick.AddListener(() =>
        {
            // 移除事件
            Engine.EngineSelection.OnSelectChange -= OnSelectionChanged;
            // The editor is told about the removal before the GameObject is destroyed; OnDestroy
            // then removes the selection handler a second time, which has no effect on a delegate
            // that is already detached.
            editor.OptionDelect(this);
            Destroy(this.gameObject);
        });

        markAsAnswerToggle_CheckBox.onValueChanged.AddListener((value) =>
        {
            // Both answer toggles report through the same call, keyed by the target object rather
            // than by the option's position.
            editor.SetOptionAnswer(target, value);
        });

        markAsAnswerToggle_Radio.onValueChanged.AddListener((value) =>
        {
            editor.SetOptionAnswer(target, value);
        });

        focusToggle.onValueChanged.AddListener(FocusStatusChange);

        SetObjIcon();

        // 加入選擇物件後觸發的事件
        EngineSelection.OnSelectChange += OnSelectionChanged;

        // 更名事件監聽
        EngineObject.OnNameChanged += OnChangeSelectObjectName;
    }

    void OnChangeSelectObjectName(EngineTag obj)
    {
        // Only an option whose stored ObjectData compares equal to the renamed tag's data updates
        // its label; every other option ignores the event.
        if(obj.ObjectData == objectJSON)
        {
            itmeName.text = obj.name;
        }
    }

    private void OnSelectionChanged(List<GameObject> preObjs, List<GameObject> targetObjs)
    {
        // The listener is detached while the toggle is set, so that mirroring the engine's
        // selection does not call AddObj or RemoveObj and feed the change back into the engine
        // selection.
        focusToggle.onValueChanged.RemoveListener(FocusStatusChange);
        focusToggle.isOn = false;
        // The toggle ends on only if the target is among the newly selected objects; the break
        // stops a later non-matching entry from switching it off again. Example: for targets [A,
        // target, B] the toggle goes false, then true, then the loop stops.
        foreach (GameObject item in targetObjs)
        {
            focusToggle.isOn = target == item ? true : false;
            if (focusToggle.isOn)
                break;
        }
        focusToggle.onValueChanged.AddListener(FocusStatusChange);
    }

    void FocusStatusChange(bool value)
    {
        if (value) // 點選開啟
        {
            Engine.EngineSelection.AddObj(target);
        }
        else // 點選關閉
        {
            Engine.EngineSelection.RemoveObj(target);
        }
    }

    void SetObjIcon()
    {
        // The target must carry an ObjTag, and a tag flagged as missing takes precedence over its
        // mainType.
        ObjTag tag = target.GetComponent<ObjTag>();
        if (tag.isMissing)
        {
            targetObjcetIcon.sprite = targetObjcetIconOption[10];
        }
        else
        {
            // Maps the tag's mainType, and for some types its subType, to an index in
            // targetObjcetIconOption, so that array needs at least 15 entries (indices 0 to 14).
            // Several types share a sprite: prefab and model both use 1, and the txt subtype uses
            // 10, the same as text and a missing object.
            switch (tag.mainType)
            {
                case "prefab":
                    targetObjcetIcon.sprite = targetObjcetIconOption[1];
                    break;

                case "video":
                    if (tag.subType == "youtube")
                        targetObjcetIcon.sprite = targetObjcetIconOption[11];
                    else
                        targetObjcetIcon.sprite = targetObjcetIconOption[2];
                    break;

                case "image":
                case "button":
                case "inputfield":
                    if (tag.subType == "gif")
                        targetObjcetIcon.sprite = targetObjcetIconOption[7];
                    else if (tag.subType == "txt")
                        targetObjcetIcon.sprite = targetObjcetIconOption[10];
                    else
                        targetObjcetIcon.sprite = targetObjcetIconOption[0];
                    break;

                case "model":
                    targetObjcetIcon.sprite = targetObjcetIconOption[1];
                    break;

                case "audio":
                    targetObjcetIcon.sprite = targetObjcetIconOption[3];
                    break;

                case "camera":
                    targetObjcetIcon.sprite = targetObjcetIconOption[6];
                    break;

                case "spherical_image":
                    targetObjcetIcon.sprite = targetObjcetIconOption[4];
                    break;

                case "spherical_video":
                    targetObjcetIcon.sprite = targetObjcetIconOption[5];
                    break;

                case "module":

                    if (tag.subType == "scratch card")
                        targetObjcetIcon.sprite = targetObjcetIconOption[8];
                    else
                        targetObjcetIcon.sprite = targetObjcetIconOption[9];
                    break;

                case "text":
                    targetObjcetIcon.sprite = targetObjcetIconOption[10];
                    break;

                case "light":
                    targetObjcetIcon.sprite = targetObjcetIconOption[13];
                    break;

                case "empty":
                    if (tag.subType == "quiz")
                        targetObjcetIcon.sprite = targetObjcetIconOption[12];// Question Group
                    else
                        targetObjcetIcon.sprite = targetObjcetIconOption[14];
                    break;
                default:
                    targetObjcetIcon.sprite = targetObjcetIconOption[14];
                    break;
            }
        }
        // The icon object is switched on after every branch, including the missing-object and
        // default cases.
        targetObjcetIcon.gameObject.SetActive(true);
    }

    /// <summary>
    /// Both the rename listener and the selection listener are removed here.
    /// </summary>
    private void OnDestroy()
    {
        // 移除事件監聽
        EngineObject.OnNameChanged -= OnChangeSelectObjectName;
        EngineSelection.OnSelectChange -= OnSelectionChanged;
    }
}
