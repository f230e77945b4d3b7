/*
 * Binds a quiz question's time limit to an input field that is editable only when the module uses
 * TimerType.Custom and otherwise shows 60. Setup and UpdateUI fill the field from
 * item.currentQuestion, and the handlers write valid integers back.
 */
using UnityEngine;
using UnityEngine.UI;
using Garmetor.Data;

public class QuestionTimerEditor : MonoBehaviour
{
    public InputField timerInputField;
    public Toggle activeTimerToggle;
    QuizItem item;
    public GameObject setTimerRoot;
    public GameObject activeTimerRoot;
    public void Setup(QuizItem _item)
    {
        item = _item;

        bool timerflag = item.module.timerType == TimerType.Custom;

        setTimerRoot.SetActive(true);
        // The active-timer row is hidden here, and UpdateUI leaves it as it is.
        activeTimerRoot.SetActive(false);

        if (timerflag)
        {
            timerInputField.interactable = true;
            timerInputField.text = item.currentQuestion.timeLimit.ToString();
        }
        else
        {
            timerInputField.interactable = false;
            timerInputField.text = "60";
        }

        timerInputField.onValueChanged.RemoveListener(timerInputFieldAction);
        timerInputField.onValueChanged.AddListener(timerInputFieldAction);
        timerInputField.onEndEdit.RemoveListener(timerInputFieldEndEdit);
        timerInputField.onEndEdit.AddListener(timerInputFieldEndEdit);
    }

    void timerInputFieldAction(string value)
    {
        if (item.module.timerType != TimerType.Custom)
            return;
        if (!string.IsNullOrEmpty(value))
        {
            // On failure TryParse sets time to 0, so this starting value has no effect; the
            // assignment is then skipped and the old limit stays. Example: "9x" leaves timeLimit
            // unchanged, while "45" sets it to 45.
            int time = item.currentQuestion.timeLimit;
            if (int.TryParse(value, out time))
            {
                item.currentQuestion.timeLimit = time;
            }
        }
    }

    void timerInputFieldEndEdit(string value)
    {
        if (string.IsNullOrEmpty(value))
            timerInputField.text = item.currentQuestion.timeLimit.ToString();
    }

    public void UpdateUI()
    {
        bool timerflag = item.module.timerType == TimerType.Custom;

        setTimerRoot.SetActive(true);

        if (timerflag)
        {
            timerInputField.interactable = true;
            timerInputField.text = item.currentQuestion.timeLimit.ToString();
        }
        else
        {
            timerInputField.interactable = false;
            timerInputField.text = "60";
        }
    }
}
