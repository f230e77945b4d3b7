/*
 * Binds one quiz question's trigger, random flag and answer type to the panel's toggles, dropdowns
 * and target preview, and writes user changes back to that QuestionItem. Setup takes the current
 * question from the owning QuestionEditor, and UpdateUI copies the model into the controls with
 * the toggle and dropdown handlers detached, so those writes do not echo back. Choosing or
 * dropping a target image also keeps the scene's target_ids list and each target's isUse flag in
 * step. Preview textures download asynchronously, and the last one is kept in catchTexture. Answer
 * type changes are forwarded to the editor so the option editor can react.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garmetor.Data;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Engine;

/// <summary>
/// Lists set in the inspector are read by position, so their order is part of the contract with the
/// TriggerType and OptionType values.
/// </summary>
public class QuestionConfigEditor : MonoBehaviour
{
    public RawImage targetImage;
    public Button triggerTargetBtn;
    public Toggle randomableToggle;
    public Toggle hasTipsToggle;
    /// <summary>
    /// The handler casts a toggle's index straight to TriggerType. UpdateUI puts Target at [0] and
    /// Directly at [1], so the enum order must match.
    /// </summary>
    public List<Toggle> triggerTypeToggle = new List<Toggle>();
    /// <summary>
    /// The positions are [0] no answer, [1] cloze, [2] single choice and [3] multiple choice. The
    /// text or image variant for [2] and [3] comes from optionDropdown.
    /// </summary>
    public List<Toggle> answerTypeToggle = new List<Toggle>();
    /// <summary>
    /// [0] serves single choice and [1] serves multiple choice. In both, dropdown value 0 is text
    /// and 1 is image.
    /// </summary>
    public List<Dropdown> optionDropdown = new List<Dropdown>();
    /// <summary>
    /// Only the multiple-choice answer types show this field.
    /// </summary>
    public GameObject nextBtnTextRoot;
    public InputFieldPlus nextBtnTextInputFieldPlus;

    /// <summary>
    /// The question being edited. UpdateUI replaces it each time.
    /// </summary>
    QuestionItem current;
    QuestionEditor editor;
    public Texture2D defaultTexture;
    /// <summary>
    /// Holds the last downloaded target texture, destroyed before it is replaced. A non-null value
    /// tells TriggerTypeToggleAction that a target image is already at hand.
    /// </summary>
    Texture2D catchTexture = null;

    /// <summary>
    /// UpdateUI dereferences the question, so editor.quizItem.currentQuestion must be set before
    /// this is called.
    /// </summary>
    public void Setup(QuestionEditor _editor)
    {
        editor = _editor;
        current = editor.quizItem.currentQuestion;
        UpdateUI(current);

        //AR模式下不允许选中特征图
        triggerTypeToggle[0].interactable = Engine.EngineStatus.currentSceneData.info.type != "ar_slam" && Engine.EngineStatus.currentSceneData.info.type != "vr";
        triggerTargetBtn.interactable = Engine.EngineStatus.currentSceneData.info.type != "ar_slam" && Engine.EngineStatus.currentSceneData.info.type != "vr";
    }

    public void UpdateUI(QuestionItem _current)
    {
        current = _current;

        // The handlers come off first. Otherwise setting triggerTypeToggle[0].isOn below would run
        // TriggerTypeToggleAction, which can open the target picker or edit target_ids.
        RemoveAction();
        randomableToggle.isOn = current.allowRandom;

        //问题条件
        if (current.triggerType == TriggerType.Target)
        {
            triggerTypeToggle[0].isOn = true;
        }
        else if (current.triggerType == TriggerType.Directly)
        {
            triggerTypeToggle[1].isOn = true;
        }

        //作答类型
        nextBtnTextRoot.SetActive(false);
        if (current.optionType == OptionType.None)
        {
            answerTypeToggle[0].isOn = true;
        }
        else if (current.optionType == OptionType.Cloze)
        {
            answerTypeToggle[1].isOn = true;
        }
        else if (current.optionType == OptionType.Option_Text)
        {
            answerTypeToggle[2].isOn = true;
            // Dropdown value 0 selects the text variant. The image branches below use 1.
            optionDropdown[0].value = 0;
        }
        else if (current.optionType == OptionType.Option_Image)
        {
            answerTypeToggle[2].isOn = true;
            optionDropdown[0].value = 1;
        }
        else if (current.optionType == OptionType.MutiOption_Text)
        {
            answerTypeToggle[3].isOn = true;
            optionDropdown[1].value = 0;
            nextBtnTextRoot.SetActive(true);
        }
        else if (current.optionType == OptionType.MutiOption_Image)
        {
            answerTypeToggle[3].isOn = true;
            optionDropdown[1].value = 1;
            nextBtnTextRoot.SetActive(true);
        }

        // The preview shows the default until a download finishes. Any old cached texture is
        // destroyed before a new one is requested.
        targetImage.texture = defaultTexture;

        if (catchTexture != null) GameObject.Destroy(catchTexture);
        // 问题特征;        
        if (!string.IsNullOrEmpty(current.targetID) && current.triggerType == TriggerType.Target)
        {
            // The download is asynchronous, and progress and errors are ignored. If it fails, the
            // preview keeps the default texture.
            TargetData data = DataStorage.Instance.TargetData.GetDataById(current.targetID) as TargetData;
            DownloadManager.Instance.Download(data.image_url, DownloadHandler.DownloadType.Texture, (progress) =>
          {
          }, (_errorMsg) =>
          {

          }, (texObj, catchFile) =>
          {
              Texture2D texture = texObj as Texture2D;
              catchTexture = texture;
              targetImage.texture = texture;
          });
        }
        else
        {
            targetImage.texture = defaultTexture;
        }
        // The next-button text lives on the quiz item and is read through the editor.
        nextBtnTextInputFieldPlus.text = editor.GetQuizNectBtnText();
        AssignAction();
    }


    /// <summary>
    /// Opens a select popup filtered by the type's name. The callers treat a null UnitData as no
    /// selection, and the popup's second callback is ignored.
    /// </summary>
    private void SelectResource(MainType type, Action<UnitData> callback)
    {
        var popup = UICreator.Instance.CreateView("Popup/SelectPopup", ViewLayer.PopupLayer) as SelectPopup;
        popup.SetUp(new List<string>() { type.ToString() }, null, new List<GameObject>(),
            (unitData) =>
            {
                callback(unitData);
            },
            (obj) =>
            {
            });
    }


    /// <summary>
    /// UnityEvent.AddListener does not skip duplicates. Each call must follow RemoveAction, or
    /// every handler would fire once per extra call.
    /// </summary>
    private void AssignAction()
    {
        triggerTargetBtn.onClick.AddListener(TriggerTargetBtnAction);
        randomableToggle.onValueChanged.AddListener(RandomableTogglenAction);
        foreach (var item in answerTypeToggle)
        {
            item.onValueChanged.AddListener(AnswerTypeToggleAction);
        }
        foreach (var item in triggerTypeToggle)
        {
            item.onValueChanged.AddListener(TriggerTypeToggleAction);
        }
        // Each keystroke writes through the editor to the quiz item.
        nextBtnTextInputFieldPlus.onValueChanged.AddListener((string value) =>
        {
            editor.SetQuizNectBtnText(value);
        });
        optionDropdown[0].onValueChanged.AddListener(OptionDropdownAction);
        optionDropdown[1].onValueChanged.AddListener(MutiOptionDropdownAction);
    }

    /// <summary>
    /// RemoveListener matches on method and target, so these method-group calls remove the
    /// listeners that AssignAction added.
    /// </summary>
    private void RemoveAction()
    {
        triggerTargetBtn.onClick.RemoveListener(TriggerTargetBtnAction);
        randomableToggle.onValueChanged.RemoveListener(RandomableTogglenAction);
        foreach (var item in answerTypeToggle)
        {
            item.onValueChanged.RemoveListener(AnswerTypeToggleAction);
        }
        foreach (var item in triggerTypeToggle)
        {
            item.onValueChanged.RemoveListener(TriggerTypeToggleAction);
        }
        optionDropdown[0].onValueChanged.RemoveListener(OptionDropdownAction);
        optionDropdown[1].onValueChanged.RemoveListener(MutiOptionDropdownAction);
    }

    /// <summary>
    /// When the trigger is Directly, the button only turns the Target toggle on. Its handler then
    /// reuses the cached image or opens the picker. Otherwise the picker opens at once to replace
    /// the current target.
    /// </summary>
    private void TriggerTargetBtnAction()
    {
        if (current.triggerType == TriggerType.Directly)
        {
            triggerTypeToggle[0].isOn = true;
        }
        else
        {
            SelectResource(MainType.target, (unitData) =>
            {
                // For example, with target_ids [a, b], old target a and new pick c, the list
                // becomes [c, b]. With no old target, c is appended.
                if (unitData != null)
                {
                    TargetData curData = unitData as TargetData;
                    if (!string.IsNullOrEmpty(current.targetID))
                    {
                        TargetData preTargetData = DataStorage.Instance.TargetData.GetDataById(current.targetID) as TargetData;
                        preTargetData.isUse = false;

                        // The old target id is replaced in place in target_ids, so the list keeps
                        // the same number of entries. If the old id isn't in the list, the new id
                        // is added.
                        string addData = EngineStatus.currentSceneData.target_ids.Where(i => i == preTargetData.target_id).FirstOrDefault();
                        int currentTargetIdIndex = addData == null ? -1 : EngineStatus.currentSceneData.target_ids.IndexOf(addData);
                        if (currentTargetIdIndex != -1) EngineStatus.currentSceneData.target_ids[currentTargetIdIndex] = curData.target_id;
                        else EngineStatus.currentSceneData.target_ids.Add(curData.target_id);
                    }
                    else
                    {
                        EngineStatus.currentSceneData.target_ids.Add(curData.target_id);
                    }

                    // The new target is marked in use and recorded on the question. The old one
                    // was cleared above.
                    current.targetID = curData.target_id;
                    curData.isUse = true;

                    // The old cached texture is destroyed only when the new one arrives, so the
                    // preview is never left pointing at a destroyed texture.
                    DownloadManager.Instance.Download(curData.image_url, DownloadHandler.DownloadType.Texture, (progress) =>
                    {
                    }, (_errorMsg) =>
                    {

                    }, (texObj, catchFile) =>
                    {
                        if (catchTexture != null) GameObject.Destroy(catchTexture);
                        Texture2D texture = texObj as Texture2D;
                        catchTexture = texture;
                        targetImage.texture = texture;
                    });
                }
                else
                {
                    // Cancelling with no target yet reverts to Directly. Turning toggle[1] on runs
                    // TriggerTypeToggleAction, which resets the preview.
                    if (string.IsNullOrEmpty(current.targetID))
                        triggerTypeToggle[1].isOn = true;
                }
            });
        }
    }

    /// <summary>
    /// Toggles fire with false when they switch off, and those calls are ignored. The loop keeps
    /// the last toggle that is on, so turning on [1] sets the trigger to Directly.
    /// </summary>
    private void TriggerTypeToggleAction(bool value)
    {
        if (value)
        {
            for (int i = 0; i < triggerTypeToggle.Count; i++)
            {
                if (triggerTypeToggle[i].isOn)
                {
                    current.triggerType = (TriggerType)i;
                }
            }

            // Switching to Directly removes the id from target_ids and clears isUse.
            // current.targetID and catchTexture are kept, so switching back can restore the target
            // without the picker.
            if (current.triggerType == TriggerType.Directly)
            {
                targetImage.texture = defaultTexture;
                if (!string.IsNullOrEmpty(current.targetID))
                {
                    TargetData curData = DataStorage.Instance.TargetData.GetDataById(current.targetID) as TargetData;
                    curData.isUse = false;
                    Engine.EngineStatus.currentSceneData.target_ids.Remove(curData.target_id);
                }
            }
            else if (current.triggerType == TriggerType.Target)
            {
                // A cached texture means a target was chosen before. It is reused without opening
                // the picker. The id is put back into target_ids here.
                if (catchTexture != null)
                {
                    if (!string.IsNullOrEmpty(current.targetID))
                    {
                        TargetData curData = DataStorage.Instance.TargetData.GetDataById(current.targetID) as TargetData;
                        curData.isUse = true;
                        // The id is appended, not reinserted. With [a, b], dropping a gives [b],
                        // and restoring a gives [b, a].
                        Engine.EngineStatus.currentSceneData.target_ids.Add(curData.target_id);
                    }
                    targetImage.texture = catchTexture;
                    return;
                }
                // With nothing cached, the same pick, replace and download sequence as
                // TriggerTargetBtnAction runs.
                SelectResource(MainType.target, (unitData) =>
                {
                    if (unitData != null)
                    {
                        TargetData curData = unitData as TargetData;
                        if (!string.IsNullOrEmpty(current.targetID))
                        {
                            TargetData preTargetData = DataStorage.Instance.TargetData.GetDataById(current.targetID) as TargetData;
                            preTargetData.isUse = false;

                            string addData = EngineStatus.currentSceneData.target_ids.Where(i => i == preTargetData.target_id).FirstOrDefault();
                            int currentTargetIdIndex = addData == null ? -1 : EngineStatus.currentSceneData.target_ids.IndexOf(addData);
                            if (currentTargetIdIndex != -1) EngineStatus.currentSceneData.target_ids[currentTargetIdIndex] = curData.target_id;
                            else EngineStatus.currentSceneData.target_ids.Add(curData.target_id);
                        }
                        else
                        {
                            EngineStatus.currentSceneData.target_ids.Add(curData.target_id);
                        }

                        current.targetID = curData.target_id;
                        curData.isUse = true;

                        DownloadManager.Instance.Download(curData.image_url, DownloadHandler.DownloadType.Texture, (progress) =>
                        {
                        }, (_errorMsg) =>
                        {

                        }, (texObj, catchFile) =>
                        {
                            if (catchTexture != null) GameObject.Destroy(catchTexture);
                            Texture2D texture = texObj as Texture2D;
                            catchTexture = texture;
                            targetImage.texture = texture;
                        });
                    }
                    else
                    {
                        // Cancelling without any previous target falls back to the Directly
                        // toggle.
                        if (string.IsNullOrEmpty(current.targetID))
                            triggerTypeToggle[1].isOn = true;
                    }
                });
            }
        }
    }

    /// <summary>
    /// 随机选项
    /// </summary>
    /// <param name="value"></param>
    private void RandomableTogglenAction(bool value)
    {
        // When the handler resets isOn below, it fires again with a value that equals the model.
        // This guard makes that second call do nothing.
        if (current.allowRandom != value)
        {
            if (value)
            {
                // Enabling is refused if a Fixed slot in displayList points at this question
                // through its index into questionList. The toggle is switched back and its
                // checkbox animation turned off.
                foreach (var item in editor.module.displayList)
                {
                    if (item.sortType == SortType.Fixed && editor.module.questionList[item.index] == current)
                    {
                        PopupView.ShowSimpleAlarmPopup("EditPage/Module/Quiz/QuestionUsing");
                        randomableToggle.isOn = false;
                        randomableToggle.gameObject.GetComponent<CheckboxAnimation>().animationSwitch = false;
                        return;
                    }
                }
            }
            else
            {
                // Disabling is refused unless the questions that allow random, this one included,
                // outnumber the Random slots. With 2 slots and 2 such questions the count is 0, so
                // it is refused. With 3 questions it is -1, so it is allowed and 2 remain for 2
                // slots.
                int randomCount = 0;
                foreach (var item in editor.module.displayList)
                {
                    if (item.sortType == SortType.Random)
                    {
                        randomCount++;
                    }
                }
                foreach (var item in editor.module.questionList)
                {
                    if (item.allowRandom)
                    {
                        randomCount--;
                    }
                }
                if (randomCount >= 0)
                {
                    randomableToggle.isOn = true;
                    randomableToggle.gameObject.GetComponent<CheckboxAnimation>().animationSwitch = true;
                    return;
                }
            }

            current.allowRandom = value;
        }
    }

    /// <summary>
    /// 作答选项
    /// </summary>
    /// <param name="value"></param>
    private void AnswerTypeToggleAction(bool value)
    {
        // Casting the index assumes OptionType runs None, Cloze, Option_Text, Option_Image,
        // MutiOption_Text, MutiOption_Image. For example, toggle 3 with dropdown value 1 gives 3 +
        // 1 + 1 = 5, the multiple-choice image type.
        if (value)
        {
            var oldValue = current.optionType;
            for (int i = 0; i < answerTypeToggle.Count; i++)
            {
                if (answerTypeToggle[i].isOn)
                {
                    nextBtnTextRoot.SetActive(false);
                    // 单选和多选需要继续选择类型
                    if (i == 2 || i == 3)
                    {
                        if (i == 2)
                        {
                            current.optionType = (OptionType)(i + optionDropdown[0].value);
                        }
                        if (i == 3)
                        {
                            current.optionType = (OptionType)(i + 1 + optionDropdown[1].value);
                            nextBtnTextRoot.SetActive(true);
                        }
                    }
                    else
                    {
                        current.optionType = (OptionType)i;
                    }
                }
            }

            // Only a real change resets the options and the next-button text. Setting the text
            // fires the input listener, so the localized default is also written to the quiz item.
            if (oldValue != current.optionType)
            {
                editor.AnswerTypeChange();
                nextBtnTextInputFieldPlus.text = I2.Loc.LocalizationManager.GetTranslation("Generic/ButtonOk");
            }
        }
    }

    /// <summary>
    /// 单选类型
    /// </summary>
    /// <param name="value"></param>
    private void OptionDropdownAction(int value)
    {
        // If toggle [2] was off, turning it on runs AnswerTypeToggleAction, which already reads
        // the new dropdown value and notifies the editor. needUpdate is read first so the editor
        // is notified once, not twice.
        var needUpdate = answerTypeToggle[2].isOn;
        var oldValue = current.optionType;
        answerTypeToggle[2].isOn = true;
        current.optionType = (OptionType)(2 + optionDropdown[0].value);
        if (oldValue != current.optionType && needUpdate)
        {
            editor.AnswerTypeChange();
        }
    }

    /// <summary>
    /// 多选类型
    /// </summary>
    /// <param name="value"></param>
    private void MutiOptionDropdownAction(int value)
    {
        // Mirrors OptionDropdownAction with base 4. For example, dropdown value 1 gives 5, the
        // multiple-choice image type.
        var needUpdate = answerTypeToggle[3].isOn;
        var oldValue = current.optionType;
        answerTypeToggle[3].isOn = true;
        current.optionType = (OptionType)(4 + optionDropdown[1].value);
        if (oldValue != current.optionType && needUpdate)
        {
            editor.AnswerTypeChange();
        }
    }
}
