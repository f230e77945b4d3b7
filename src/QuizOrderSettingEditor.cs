/*
 * Configures one display slot of a Quiz: whether the slot draws a random question or shows one
 * fixed question, and which one. GetTargetObj binds the quiz and the slot's QuestionTemplate,
 * collects the fixed questions this slot may pick, tallies how many random slots are still
 * allowed, fills and enables the dropdowns, and attaches listeners last so the initial values set
 * here fire none of them. displayQuestionList maps each selectIndexDropdown option to a question
 * index, and every change is written into module.displayList[questionIndex].
 */
using Garmetor.Module;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
public class QuizOrderSettingEditor : CanFoldEditor
{
    /// <summary>
    /// Questions without allowRandom that no other display slot already shows; candidates for this
    /// slot.
    /// </summary>
    public List<int> fixedQuestionList = new List<int>();
    /// <summary>
    /// Maps an option position in selectIndexDropdown to its index in module.questionList; rebuilt
    /// by GenerateDropDownOption.
    /// </summary>
    private List<int> displayQuestionList = new List<int>();
    public Quiz module;
    public QuestionTemplate target;
    public int questionIndex;

    public Dropdown sortTypeDropdown;
    public GameObject randomInfo;
    public Dropdown selectIndexDropdown;
    /// <summary>
    /// Questions flagged allowRandom minus slots already set to Random. sortTypeDropdown is enabled
    /// only while this is above zero, unless this slot is itself Random.
    /// </summary>
    int allowRandomCount = 0;
    protected override void Start()
    {
        base.Start();
    }
    public void GetTargetObj(Quiz quiz, QuestionTemplate _target)
    {
        module = quiz;
        target = _target;
        // target.index is used as this slot's index into module.displayList.
        questionIndex = target.index;
        UpdateUIValue();
        AssignAction();
    }
    private void UpdateUIValue()
    {
        GetQuestionRandomTypeList();
        UpdateRandomTypeListByDisplayList();
        AddSelectIndexDropdownOption();
        UpdateDropdownInterable();
    }
    private void GetQuestionRandomTypeList()
    {
        for (int i = 0; i < module.questionList.Count; ++i)
        {
            if (module.questionList[i].allowRandom)
            {
                ++allowRandomCount;
            }
            else
            {
                bool isFind = false;
                for (int j = 0; j < module.displayList.Count; ++j)
                {
                    // Skips other questions and this slot itself, so a question counts as taken
                    // only when a different slot shows it.
                    if (module.displayList[j].index != i || questionIndex == j)
                        continue;
                    isFind = true;
                    break;
                }
                if (!isFind)
                    fixedQuestionList.Add(i);
            }
        }
    }
    /// <summary>
    /// 計算能重複選取的劇本
    /// </summary>
    private void UpdateRandomTypeListByDisplayList()
    {
        foreach (var displayOrder in module.displayList)
        {
            if (displayOrder.sortType == SortType.Random)
                allowRandomCount--;
        }
    }
    private void AddSelectIndexDropdownOption()
    {
        //如果有option新增
        selectIndexDropdown.AddOptions(GenerateDropDownOption());
        // -1 marks a slot with no fixed question, as written when switching to Random.
        if (module.displayList[questionIndex].index != -1)
        {
            for (int i = 0; i < fixedQuestionList.Count; ++i)
            {
                if (fixedQuestionList[i] == module.displayList[questionIndex].index)
                {
                    sortTypeDropdown.value = i;
                    break;
                }
            }
        }
    }
    private List<Dropdown.OptionData> GenerateDropDownOption()
    {
        this.displayQuestionList.Clear();
        List<Dropdown.OptionData> result = new List<Dropdown.OptionData>();
        foreach (int index in fixedQuestionList)
        {
            bool isOverlap = false;
            foreach (var displayOrder in module.displayList)
            {
                // A question shown by another slot is left out, except the one this slot already
                // shows.
                if (displayOrder.index == index && module.displayList[questionIndex].index != displayOrder.index)
                {
                    isOverlap = true;
                    break;
                }
            }
            if(!isOverlap)
            {
                Dropdown.OptionData data = new Dropdown.OptionData();
                if (string.IsNullOrEmpty(module.questionList[index].name))
                    module.questionList[index].name = $"Scene {index + 1}";
                data.text = module.questionList[index].name;
                result.Add(data);
                displayQuestionList.Add(index);
            }
        }
        return result;
    }
    /// <summary>
    /// 依照當前UI更新可否互動的狀態
    /// </summary>
    private void UpdateDropdownInterable()
    {
        if (allowRandomCount > 0)
            sortTypeDropdown.interactable = true;
        else
            sortTypeDropdown.interactable = false;
        //取得該卷題設定
        if (module.displayList[questionIndex].sortType == SortType.Random)
        {
            // Value 1 is Random and 0 is Fixed. A Random slot keeps the dropdown usable so it can
            // switch back even when no random capacity is left.
            sortTypeDropdown.value = 1;
            sortTypeDropdown.interactable = true;
            randomInfo.SetActive(true);
            selectIndexDropdown.gameObject.transform.parent.gameObject.SetActive(false);
        }
        else
        {
            sortTypeDropdown.value = 0;
            randomInfo.SetActive(false);
            selectIndexDropdown.gameObject.transform.parent.gameObject.SetActive(true);
        }
        if (module.displayList[questionIndex].index != -1)
        {
            for (int i = 0; i < displayQuestionList.Count; ++i)
            {
                if (module.displayList[questionIndex].index == displayQuestionList[i])
                {
                    selectIndexDropdown.value = i;
                    break;
                }
            }
        }
        // With no fixed question left to choose, both dropdowns are disabled and the slot is shown
        // as Random.
        if(selectIndexDropdown.options.Count==0)
        {
            selectIndexDropdown.interactable = false;
            sortTypeDropdown.interactable = false;
            sortTypeDropdown.value = 1;
            randomInfo.SetActive(true);
        }
    }
    private void AssignAction()
    {
        sortTypeDropdown.onValueChanged.AddListener((value) =>
        {
            if(value == 0)
            {
                module.displayList[questionIndex].sortType = SortType.Fixed;
                // Switching to Fixed takes the question currently shown in selectIndexDropdown.
                module.displayList[questionIndex].index = displayQuestionList[selectIndexDropdown.value];
                randomInfo.SetActive(false);
                selectIndexDropdown.gameObject.transform.parent.gameObject.SetActive(true);
                // Leaving Random frees one random slot; the Random branch below takes one.
                ++allowRandomCount;
            }
            else
            {
                module.displayList[questionIndex].sortType = SortType.Random;
                module.displayList[questionIndex].index = -1;
                randomInfo.SetActive(true);
                selectIndexDropdown.gameObject.transform.parent.gameObject.SetActive(false);
                --allowRandomCount;
            }
            // Both listeners end by invoking target.switchBtn's click handlers after displayList
            // has been updated, so those handlers see the new setting.
            target.switchBtn.onClick.Invoke();
        });
        selectIndexDropdown.onValueChanged.AddListener((value) =>
        {
            module.displayList[questionIndex].index = displayQuestionList[value];
            // The snapshot preview is shown only for a Fixed slot whose question has a snapshot;
            // otherwise any existing preview is cleared and made fully transparent.
            if (module.questionList[displayQuestionList[value]].snapshot!=null && module.displayList[target.index].sortType==SortType.Fixed)
            {
                target.preViewImg.texture = module.questionList[displayQuestionList[value]].snapshot;
                target.preViewImg.color = Color.white;
            }
            else if(target.preViewImg.texture != null)
            {
                target.preViewImg.texture = null;
                target.preViewImg.color = new Color(1, 1, 1, 0);
            }
            target.switchBtn.onClick.Invoke();
        });
    }
}
