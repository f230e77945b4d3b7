/*
 * One row in the question object list, bound to a single scene object (target) and its ObjectData.
 * Its focus toggle and the engine selection mirror each other. Switching the toggle adds the
 * object to or removes it from the selection, and selection changes made elsewhere set the toggle
 * without echoing back. The delete button hands removal to QuestionObjEditor, and static event
 * subscriptions are dropped when the row is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;
using Engine;
using UnityEngine.UI;
using Garmetor.Data;
using UnityEngine.EventSystems;

public class QuestionObjItem : MonoBehaviour
{
    QuestionObjEditor editor;
    public Toggle focusToggle;
    public Text itmeName;
    public Button delBtn;
    public GameObject target;
    public Sprite[] targetObjcetIconOption;
    public Image targetObjcetIcon;

    public ObjectData objectData;

    /// <summary>
    /// Each call adds new listeners and subscriptions, so the editor calls it once on each freshly
    /// created row. target must carry an ObjTag, because SetObjIcon reads it.
    /// </summary>
    public void Setup(QuestionObjEditor _editor, ObjectData _objectData, ToggleGroup _group, GameObject _target, string name)
    {
        editor = _editor;
        target = _target;
        objectData = _objectData;
        itmeName.text = name;

        delBtn.onClick.AddListener(() =>
        {
            EngineSelection.OnSelectChange -= OnSelectionChanged;
            editor.QuestionDelect(this);
            Destroy(gameObject);
        });

        focusToggle.onValueChanged.AddListener(FocusStatusChange);
        SetObjIcon();

        EngineSelection.OnSelectChange += OnSelectionChanged;
        EngineObject.OnNameChanged += OnChangeSelectObjectName;
    }

    void OnChangeSelectObjectName(EngineTag obj)
    {
        // Compared by reference, so only a rename of this row's own ObjectData instance updates
        // the label.
        if (obj.ObjectData == objectData)
        {
            itmeName.text = obj.name;
        }
    }

    /// <summary>
    /// The listener is detached while isOn is set, so mirroring the selection never calls back into
    /// EngineSelection. The toggle ends on only when target is in targetObjs; with an empty list it
    /// stays off.
    /// </summary>
    void OnSelectionChanged(List<GameObject> preObjs, List<GameObject> targetObjs)
    {
        focusToggle.onValueChanged.RemoveListener(FocusStatusChange);
        focusToggle.isOn = false;

        foreach (var item in targetObjs)
        {
            focusToggle.isOn = target == item;
            if (focusToggle.isOn) break;
        }
        focusToggle.onValueChanged.AddListener(FocusStatusChange);
    }

    void FocusStatusChange(bool value)
    {
        if (value)
        {
            EngineSelection.AddObj(target);
        }
        else
        {
            EngineSelection.RemoveObj(target);
        }
    }

    /// <summary>
    /// Picks a sprite by index from targetObjcetIconOption using mainType and then subType. Missing
    /// objects take the sprite at index 10 before the switch is reached. Because index 14 is used,
    /// the array needs at least 15 entries.
    /// </summary>
    void SetObjIcon()
    {
        ObjTag objTag = target.GetComponent<ObjTag>();
        if (objTag.isMissing)
        {
            targetObjcetIcon.sprite = targetObjcetIconOption[10];
            this.targetObjcetIcon.gameObject.SetActive(true);
            return;
        }
        switch (objTag.mainType)
        {
            case "prefab":
                {
                    targetObjcetIcon.sprite = targetObjcetIconOption[1];
                    break;
                }
            case "video":
                {
                    if (objTag.subType == "youtube")
                    {
                        targetObjcetIcon.sprite = targetObjcetIconOption[11];
                    }
                    else
                    {
                        targetObjcetIcon.sprite = targetObjcetIconOption[2];
                    }
                    break;
                }
            case "image":
            case "button":
            case "inputfield":
                {
                    if (objTag.subType == "gif")
                    {
                        targetObjcetIcon.sprite = targetObjcetIconOption[7];
                    }
                    else if (objTag.subType == "txt")
                    {
                        targetObjcetIcon.sprite = targetObjcetIconOption[10];
                    }
                    else
                    {
                        targetObjcetIcon.sprite = targetObjcetIconOption[0];
                    }
                    break;
                }
            case "model":
                {
                    targetObjcetIcon.sprite = targetObjcetIconOption[1];
                    break;
                }
            case "audio":
                {
                    targetObjcetIcon.sprite = targetObjcetIconOption[3];
                    break;
                }
            case "camera":
                {
                    targetObjcetIcon.sprite = targetObjcetIconOption[6];
                    break;
                }
            case "spherical_image":
                {
                    targetObjcetIcon.sprite = targetObjcetIconOption[4];
                    break;
                }
            case "spherical_video":
                {
                    targetObjcetIcon.sprite = targetObjcetIconOption[5];
                    break;
                }
            case "module":
                {
                    if (objTag.subType == "scratch card") targetObjcetIcon.sprite = targetObjcetIconOption[8];
                    else targetObjcetIcon.sprite = targetObjcetIconOption[9];
                    break;
                }
            case "text":
                {
                    targetObjcetIcon.sprite = targetObjcetIconOption[10];
                    break;
                }
            case "light":
                {
                    targetObjcetIcon.sprite = targetObjcetIconOption[13];
                    break;
                }
            case "empty":
                {
                    if (objTag.subType == "quiz")
                        targetObjcetIcon.sprite = targetObjcetIconOption[12];
                    else
                        targetObjcetIcon.sprite = targetObjcetIconOption[14];
                    break;
                }
            default:
                {
                    targetObjcetIcon.sprite = targetObjcetIconOption[14];
                    break;
                }
        }
        this.targetObjcetIcon.gameObject.SetActive(true);
    }

    /// <summary>
    /// The events are static, so unsubscribing here stops them from calling into a destroyed row.
    /// </summary>
    void OnDestroy()
    {
        EngineSelection.OnSelectChange -= OnSelectionChanged;
        EngineObject.OnNameChanged -= OnChangeSelectObjectName;
        focusToggle.group = null;
    }

}
