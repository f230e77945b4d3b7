/*
 * Shows a popup that lets the user choose what starts a quiz: either the direct trigger, which is
 * an empty trigger id, or one scene object picked from a dropdown. Setup scans
 * EngineObject.objects once to find quizzes and candidate objects. It then fills the UI and wires
 * the listeners. After that, the toggle and dropdown callbacks keep the result field in step with
 * the user's choice. OK passes result to OnSelect, while cancel closes the popup without calling
 * it. Hotkeys stay disabled from Setup until either button is clicked.
 */
using Engine;
using Garmetor.Data;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class QuizTriggerPopup : BasicUI
{
    /// <summary>
    /// Holds the chosen trigger id. An empty string means the direct trigger.
    /// </summary>
    private string result = "";

    public System.Action<string> OnSelect;

    public Toggle dirToggle;
    public Toggle objToggle;
    public Button okBtn;
    public Button cancelBtn;

    public DropDownExtension objList;

    /// <summary>
    /// Candidate trigger objects, in the same order as the dropdown options, so a dropdown index
    /// maps straight to an index in this list.
    /// </summary>
    private List<EngineTag> vacantList;
    /// <summary>
    /// True when some other quiz already uses the direct trigger.
    /// </summary>
    private bool has_dir_trigger;

    /// <summary>
    /// Handlers are added with +=, so calling Setup twice makes OK invoke both callbacks.
    /// </summary>
    public virtual void Setup(Quiz quiz, System.Action<string> _OnSelect)
    {
        OnSelect += _OnSelect;
        
        HotKey.HotKeyReader.Instance.allowHotKey = false;
        var existQuizList = GetExistQuiz();

        has_dir_trigger = CheckDirectTrigger(quiz, existQuizList);
        vacantList = GetVacantItem(quiz, existQuizList);

        UpdateUI(quiz);
        AddListener();
    }
    private List<Quiz> GetExistQuiz()
    {
        var ret = new List<Quiz>();
        foreach (var obj in EngineObject.objects)
        {
            if (obj.ObjectData.resourceData.sub_type == "quiz")
            {
                ret.Add(obj.GetComponent<Quiz>());
            }
        }
        return ret;
    }
    /// <summary>
    /// Returns true only when a quiz other than target has an empty trigger. If target is null, any
    /// quiz with an empty trigger counts.
    /// </summary>
    private bool CheckDirectTrigger(Quiz target, List<Quiz> quizList)
    {
        foreach (Quiz q in quizList)
        {
            if (string.IsNullOrEmpty(q.trigger))
            {
                if (target != q) return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Skips objects of the excluded main types, and skips objects already used as the trigger of a
    /// different quiz. The target's own current trigger stays selectable. For example, if quiz A
    /// uses object 7 and quiz B uses object 9, then opening the popup for A keeps 7 in the list and
    /// leaves 9 out.
    /// </summary>
    private List<EngineTag> GetVacantItem(Quiz target, List<Quiz> quizList)
    {
        var ret = new List<EngineTag>();
        foreach (var obj in EngineObject.objects)
        {
            bool isAvailable = true;
            ObjectData engineData = obj.ObjectData;
            if (engineData.resourceData.main_type == "empty")            isAvailable = false;
            else if (engineData.resourceData.main_type == "scene")       isAvailable = false;
            else if (engineData.resourceData.main_type == "module")      isAvailable = false;
            else if (engineData.resourceData.main_type == "light")       isAvailable = false;
            else if (engineData.resourceData.main_type == "audio")       isAvailable = false;
            else if (engineData.resourceData.main_type == "camera")      isAvailable = false;
            else
            {
                foreach (Quiz q in quizList)
                {
                    if (q.trigger == engineData.generalAttr.obj_id)
                    {
                        if (target != q)
                        {
                            isAvailable = false;
                            break;
                        }
                    }
                }
                if(isAvailable)
                    ret.Add(obj);
            }
        }
        return ret;
    }
    private void UpdateUI(Quiz quiz)
    {
        // The direct trigger can't be chosen when another quiz already holds it.
        if(has_dir_trigger)
        {
            dirToggle.interactable = false;
            dirToggle.isOn = false;
        }
        if(vacantList.Count == 0)
        {
            objToggle.interactable = false;
            objToggle.isOn = false;
        }
        okBtn.interactable = (dirToggle.isOn || objToggle.isOn);
        // Options are rebuilt in vacantList order so the listeners can index vacantList with the
        // dropdown value.
        objList.options.Clear();
        foreach (EngineTag obj in vacantList)
        {
            string name = StringExtension.UnicodeToString(obj.ObjectData.generalAttr.obj_name);
            Dropdown.OptionData data = new Dropdown.OptionData
            {
                text = name
            };
            objList.options.Add(data);
        }
        // With a null quiz, the toggles keep their current state and result stays empty.
        if (quiz != null)
        {
            if (string.IsNullOrEmpty(quiz.trigger))
            {
                dirToggle.isOn = true;
                objToggle.isOn = false;
                objList.gameObject.SetActive(false);
            }
            else
            {
                // If the current trigger object is no longer in vacantList and the list is empty,
                // neither toggle is switched on, and OK keeps the state computed above.
                if (vacantList.Count > 0)
                {
                    dirToggle.isOn = false;
                    objToggle.isOn = true;
                    objList.gameObject.SetActive(true);
                    foreach (EngineTag et in vacantList)
                    {
                        if (et.ObjectData.generalAttr.obj_id == quiz.trigger)
                        {
                            objList.value = vacantList.IndexOf(et);
                            break;
                        }
                    }

                }
            }
        }
        // When the object is not found in vacantList, objList.value keeps its previous index; this
        // step is skipped if vacantList is empty.
        if(quiz!=null && !string.IsNullOrEmpty(quiz.trigger) && vacantList.Count > 0)
        {
            result = vacantList[objList.value].ObjectData.generalAttr.obj_id;
        }
    }
    private void AddListener()
    {
        // The two toggles act as a pair: switching one on turns the other off. The OK button is
        // enabled only while one of them is on.
        dirToggle.onValueChanged.AddListener((bool value) =>
        {
            if (value)
            {
                objList.gameObject.SetActive(false);
                objToggle.isOn = false;
                objList.gameObject.SetActive(false);
                result = "";
            }
            okBtn.interactable = (dirToggle.isOn || objToggle.isOn);
        });
        objToggle.onValueChanged.AddListener((bool value) =>
        {
            if (value)
            {
                objList.gameObject.SetActive(true);
                dirToggle.isOn = false;
                objList.gameObject.SetActive(true);
                // This reads the dropdown's current index, so it needs a non-empty vacantList.
                // UpdateUI disables this toggle when the list is empty.
                result = vacantList[objList.value].ObjectData.generalAttr.obj_id;
            }
            okBtn.interactable = (dirToggle.isOn || objToggle.isOn);
        });
        objList.onValueChanged.AddListener((int value) =>
        {
            result = vacantList[value].ObjectData.generalAttr.obj_id;
        });
        okBtn.onClick.AddListener(OnOkBtnClicked);
        cancelBtn.onClick.AddListener(OnCloseBtnClick);
    }
    public void OnOkBtnClicked()
    {
        HotKey.HotKeyReader.Instance.allowHotKey = true;
        // An empty result tells the caller that the direct trigger was chosen.
        OnSelect(result);
        Dispose();
    }
    public void OnCloseBtnClick()
    {
        HotKey.HotKeyReader.Instance.allowHotKey = true;
        Dispose();
    }
}
