/*
 * Connects an inspector panel's toggles, dropdowns, input fields and buttons to the Quiz component
 * on the first selected engine object. Start resolves the EditMediator, picks the target and makes
 * sure it has a QuizItem, copies the module's settings into the controls, and then registers
 * listeners that write each control change back onto the module. The timer and score controls work
 * the same way: a dropdown picks the type, and only the Total type shows and unlocks its numeric
 * field. The open-editor button puts the scene into a quiz editing state by turning off selection
 * of engine objects and clearing the selection.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Engine;
using UnityEngine.Events;

public class QuizEditor : CanFoldEditor
{
    public EditMediator editMediator;

    public Button openEditorBtn;

    public GameObject target;
    public Quiz module;
    public QuizItem quizItem;

    public Toggle forceLoginToggle;
    public Toggle allowRetryToggle;
    public Toggle showStartPopupToggle;
    public Toggle showEndPopupToggle;
    public Dropdown timerDropDown;
    public Dropdown scoreDropDown;
    public GameObject setTimerRoot;
    public GameObject setScoreRoot;
    public InputField timerInputField;
    public InputField scoreInputField;
    public Button triggerBtn;

    protected override void Start()
    {
        // The mediator is set first because UpdateUIValue reads the extended inspector window
        // state from it.
        editMediator = MainMono.Instance.currentState.basicMediator as EditMediator;
        base.Start();

        // The selection must hold at least one object, because only its first entry is read.
        GetTargetObj(Engine.EngineSelection.Objects[0]);

        // Controls are filled before listeners are attached, so setting their values here does not
        // write back to the module through the change handlers.
        UpdateUIValue();
        AssignAction();
    }

    public void GetTargetObj(GameObject obj)
    {
        target = obj;
        module = target.GetComponent<Quiz>();
        quizItem = target.GetComponent<QuizItem>();

        // A missing QuizItem is added, set up with the Quiz, and stored both on module.quizItem
        // and in this editor's field. The module itself is dereferenced here without a check.
        if (quizItem == null)
        {
            module.quizItem = target.AddComponent<QuizItem>();
            module.quizItem.Setup(module);
            quizItem = module.quizItem;
        }
    }

    /// <summary>
    /// Appends an empty QuestionItem to the module's question list.
    /// </summary>
    public void AddFirstCell()
    {
        module.questionList.Add(new QuestionItem());
    }

    private void UpdateUIValue()
    {
        timerDropDown.value = (int)module.timerType;
        // The timer dropdown is usable only while the start popup is shown, matching the
        // showStartPopupToggle handler.
        timerDropDown.interactable = module.showStartPopup;
        scoreDropDown.value = (int)module.scoreType;

        setTimerRoot.SetActive(module.timerType == TimerType.Total);
        setScoreRoot.SetActive(module.scoreType == ScoreType.Total);

        timerInputField.interactable = module.timerType == TimerType.Total;
        scoreInputField.interactable = module.scoreType == ScoreType.Total;

        timerInputField.text = module.totalTime.ToString();
        scoreInputField.text = module.totalScore.ToString();

        forceLoginToggle.isOn = module.forceLogin;
        allowRetryToggle.isOn = module.allowRetry;
        showStartPopupToggle.isOn = module.showStartPopup;
        showEndPopupToggle.isOn = module.showEndPopup;

        // Both the on and pressed states of the button's color handler follow whether the extended
        // inspector window is active.
        openEditorBtn.gameObject.GetComponent<UIColorHandler>().isOn = editMediator.GetActiveExtInspectorWindow();
        openEditorBtn.gameObject.GetComponent<UIColorHandler>().isPressed = editMediator.GetActiveExtInspectorWindow();
    }

    private void AssignAction()
    {
        openEditorBtn.onClick.AddListener(() =>
        {
            HotKey.HotKeyReader.Instance.usingQuiz = true;
            editMediator.ActiveExtInspectorWindowLeft();
            editMediator.ActiveExtInspectorWindowRight();
            editMediator.ActiveExtInspectorWindowHead();

            // In 3D view each non-camera object is changed. A quiz-subtyped object has its first
            // renderer hidden, an object with any renderer has its child collider disabled, and
            // every such object becomes unselectable.
            if (EngineStatus.CurrentViewMode == Mode.Mode3D)
            {
                foreach (var tag in EngineObject.objects)
                {
                    if (tag.GetComponent<ObjTag>().mainType != "camera")
                    {
                        if (tag.GetComponent<ObjTag>().subType == "quiz")
                        {
                            tag.GetComponent<EngineTag>().renderers[0].enabled = false;
                        }
                        if (tag.GetComponent<EngineTag>().renderers.Count > 0)
                        {
                            tag.GetComponentInChildren<Collider>().enabled = false;
                        }
                        tag.GetComponent<EngineTag>().canSelect = false;
                    }
                }
            }
            else if (EngineStatus.CurrentViewMode == Mode.Mode2D)
            {
                // In 2D view only selectability is turned off, and this includes camera objects.
                foreach (var tag in EngineObject.objects)
                {
                    tag.GetComponent<EngineTag>().canSelect = false;
                }
            }

            // The selection is replaced with an empty list, and then the undo state is renewed.
            EngineSelection.Objects = new List<GameObject>();
            EngineUndo.Instance.Renew();
        });

        timerDropDown.onValueChanged.AddListener((value) =>
        {
            module.timerType = (TimerType)value;
            if (module.timerType == TimerType.Total)
            {
                setTimerRoot.SetActive(true);
                timerInputField.interactable = true;
            }
            else
            {
                setTimerRoot.SetActive(false);
                timerInputField.interactable = false;

                // When the type moves away from Total, an empty field is reset to "0" and
                // totalTime to 0. Otherwise the text is parsed, so "30" sets totalTime to 30.
                if (string.IsNullOrEmpty(timerInputField.text))
                {
                    timerInputField.text = "0";
                    module.totalTime = 0;
                }
                else
                {
                    module.totalTime = int.Parse(timerInputField.text);
                }
            }
        });

        scoreDropDown.onValueChanged.AddListener((value) =>
        {
            module.scoreType = (ScoreType)value;
            if (module.scoreType == ScoreType.Total)
            {
                setScoreRoot.SetActive(true);
                scoreInputField.interactable = true;
            }
            else
            {
                setScoreRoot.SetActive(false);
                scoreInputField.interactable = false;

                // Same as the timer branch: an empty score field becomes "0", otherwise its text
                // is parsed into totalScore.
                if (string.IsNullOrEmpty(scoreInputField.text))
                {
                    scoreInputField.text = "0";
                    module.totalScore = 0;
                }
                else
                {
                    module.totalScore = int.Parse(scoreInputField.text);
                }
            }
        });

        timerInputField.onValueChanged.AddListener((value) =>
        {
            var time = module.totalTime;
            // TryParse sets time to 0 when parsing fails, so clearing the field or typing
            // non-digits sets totalTime to 0, while "45" sets it to 45.
            int.TryParse(value, out time);
            if (time != module.totalTime)
            {
                module.totalTime = time;
            }
        });

        timerInputField.onEndEdit.AddListener((value) =>
        {
            // On end of edit, an empty field is refilled from totalTime, which the change handler
            // has already set to 0. Any non-positive value is then clamped, so "-5" becomes 0 and
            // the text becomes "0".
            if (string.IsNullOrEmpty(value))
            {
                timerInputField.text = module.totalTime.ToString();
            }
            if (module.totalTime <= 0)
            {
                module.totalTime = 0;
                timerInputField.text = "0";
            }
        });

        scoreInputField.onValueChanged.AddListener((value) =>
        {
            var score = module.totalScore;
            // Mirrors the timer field: text that fails to parse sets totalScore to 0.
            int.TryParse(value, out score);
            if (score != module.totalScore)
            {
                module.totalScore = score;
            }
        });

        scoreInputField.onEndEdit.AddListener((value) =>
        {
            // Empty or non-positive scores are restored as 0, as for the timer field.
            if (string.IsNullOrEmpty(value))
            {
                scoreInputField.text = module.totalScore.ToString();
            }
            if (module.totalScore <= 0)
            {
                module.totalScore = 0;
                scoreInputField.text = "0";
            }
        });

        allowRetryToggle.onValueChanged.AddListener((value) =>
        {
            module.allowRetry = value;
        });

        showStartPopupToggle.onValueChanged.AddListener((value) =>
        {
            module.showStartPopup = value;
            // Turning the start popup off resets the timer dropdown to index 0. Because that
            // changes the dropdown's value, its handler also updates module.timerType to the type
            // cast from 0.
            if (!module.showStartPopup)
            {
                timerDropDown.value = 0;
                timerDropDown.interactable = false;
            }
            else
            {
                timerDropDown.interactable = true;
            }
        });

        showEndPopupToggle.onValueChanged.AddListener((value) =>
        {
            module.showEndPopup = value;
        });

        forceLoginToggle.onValueChanged.AddListener((value) =>
        {
            module.forceLogin = value;
        });

        triggerBtn.onClick.AddListener(() =>
        {
            // Opens the trigger popup on the top layer. Its callback stores the chosen trigger on
            // the module.
            var panel = UICreator.Instance.CreateView("Popup/QuizTriggerPopup", ViewLayer.TopLayer, true) as QuizTriggerPopup;
            panel.Setup(module, trigger =>
            {
                module.trigger = trigger;
            });
        });
    }
}
