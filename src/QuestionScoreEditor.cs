/*
 * Binds a quiz question's score settings to UI controls. Setup copies showScore, activeScore and
 * score into the controls and registers handlers that write edits back to item.currentQuestion,
 * and UpdateUI refreshes the controls from the same data. The score field is editable only when
 * the module uses ScoreType.Custom; otherwise it shows 0 and the active-score row is shown
 * instead.
 */
using UnityEngine;
using UnityEngine.UI;
using Garmetor.Data;

public class QuestionScoreEditor : MonoBehaviour
{
    public Toggle showScoreToggle;
    public InputField scoreInputField;
    public Toggle activeScoreToggle;
    QuizItem item;

    public GameObject setScoreRoot;
    public GameObject activeScoreRoot;

    public void Setup(QuizItem _item)
    {
        item = _item;
        showScoreToggle.isOn = item.currentQuestion.showScore;

        // The toggle shows the inverse of activeScore, and activeScoreToggleAction inverts the
        // value again on the way back, so the toggle being on means activeScore is false.
        activeScoreToggle.isOn = !item.currentQuestion.activeScore;

        bool setScoreflag = item.module.scoreType == ScoreType.Custom;

        setScoreRoot.SetActive(true);
        activeScoreRoot.SetActive(!setScoreflag);

        if (setScoreflag)
        {
            scoreInputField.interactable = true;
            scoreInputField.text = item.currentQuestion.score.ToString();
        }
        else
        {
            scoreInputField.interactable = false;
            scoreInputField.text = "0";
        }

        // Removing each handler before adding it stops repeated Setup calls from registering the
        // handlers twice.
        showScoreToggle.onValueChanged.RemoveListener(showScoreToggleAction);
        activeScoreToggle.onValueChanged.RemoveListener(activeScoreToggleAction);
        scoreInputField.onValueChanged.RemoveListener(scoreInputFieldAction);
        scoreInputField.onEndEdit.RemoveListener(scoreInputFieldEndEdit);

        showScoreToggle.onValueChanged.AddListener(showScoreToggleAction);
        activeScoreToggle.onValueChanged.AddListener(activeScoreToggleAction);
        scoreInputField.onValueChanged.AddListener(scoreInputFieldAction);
        scoreInputField.onEndEdit.AddListener(scoreInputFieldEndEdit);
    }

    void activeScoreToggleAction(bool value)
    {
        item.currentQuestion.activeScore = !value;
    }

    void showScoreToggleAction(bool value)
    {
        item.currentQuestion.showScore = value;
    }

    void scoreInputFieldAction(string value)
    {
        // Empty text is ignored, so clearing the field keeps the last score. Non-empty text goes
        // through int.Parse, which throws for text that is not a whole number within int range.
        if (!string.IsNullOrEmpty(value) && item.module.scoreType == ScoreType.Custom)
            item.currentQuestion.score = int.Parse(value);
    }

    void scoreInputFieldEndEdit(string value)
    {
        // When editing ends on an empty field, the stored score is written back into the text;
        // that change runs scoreInputFieldAction again with a valid number.
        if (string.IsNullOrEmpty(value))
            scoreInputField.text = item.currentQuestion.score.ToString();
    }

    public void UpdateUI()
    {
        bool setScoreflag = item.module.scoreType == ScoreType.Custom;

        setScoreRoot.SetActive(true);
        activeScoreRoot.SetActive(!setScoreflag);

        showScoreToggle.isOn = item.currentQuestion.showScore;

        activeScoreToggle.isOn = !item.currentQuestion.activeScore;

        if (setScoreflag)
        {
            scoreInputField.interactable = true;
            scoreInputField.text = item.currentQuestion.score.ToString();
        }
        else
        {
            scoreInputField.interactable = false;
            scoreInputField.text = "0";
        } 
    }
}
