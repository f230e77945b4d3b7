/*
 * Hosts the question editing panels for the selected quiz object. It finds the Quiz and QuizItem
 * components, passes this editor or the QuizItem to six sub-editors, and fans Setup and UpdateUI
 * calls out to them. Setup or GetTargetObj must run before SetUIByValue, UpdateUI or SaveValue,
 * which read module, quizItem and target. SaveValue flushes the sub-editors and stores the baked
 * module in the object's tag data.
 */
using System;
using System.Xml.Serialization;
using Garmetor.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Application = UnityEngine.Application;
using EngineTag = Engine.EngineTag;
using Screen = UnityEngine.Screen;

public class QuestionEditor : CanFoldEditor
{
    public GameObject target;
    public Quiz module;
    public QuizItem quizItem;

    public GameObject ObjectRoot;

    public QuestionConfigEditor quizConfigEditor;
    public QuestionObjEditor quizQuestionEditor;
    public QuestionOptionEditor quizOptionEditor;
    public QuestionTimerEditor quizTimerEditor;
    public QuestionScoreEditor quizScoreEditor;
    public QuestionTipsEditor quizTipsEditor;

    public QuestionItem currentQuestionItem;


    public Action emptySelection;

    protected override void Start()
    {
        base.Start();
    }

    //============参数录入相关==========
    public void Setup()
    {
        // Reads the first selected object, so it needs a non-empty selection. The visibility that
        // GetTargetObj sets is then replaced by a check on the current question.
        GetTargetObj(Engine.EngineSelection.Objects[0]);
        ObjectRoot.SetActive(module.quizItem.currentQuestion != null);
    }
    public void GetTargetObj(GameObject obj)
    {
        target = obj;
        module = target.GetComponent<Quiz>();
        ObjectRoot.SetActive(module.questionList.Count > 0);
        quizItem = target.GetComponent<QuizItem>();
    }

    /// <summary>
    /// 添加问题
    /// </summary>
    public void AddFirstCell()
    {
        // Appends a default question only. It does not select the question or refresh the UI.
        module.questionList.Add(new QuestionItem());
    }


    /// <summary>
    /// 初始化时调用
    /// </summary>
    public void SetUIByValue()
    {
        // The panel root is hidden when there are no questions or no current question, but all six
        // sub-editors are still set up.
        ObjectRoot.SetActive(module.questionList.Count > 0 && module.quizItem.currentQuestion != null);
        quizConfigEditor.Setup(this);
        quizQuestionEditor.Setup(this);
        quizOptionEditor.Setup(this);
        quizTimerEditor.Setup(quizItem);
        quizScoreEditor.Setup(quizItem);
        quizTipsEditor.Setup(quizItem);
    }

    /// <summary>
    /// UI刷新
    /// </summary>
    public void UpdateUI()
    {
        ObjectRoot.SetActive(module.quizItem.currentQuestion != null && module.questionList.Count > 0);
        // Sub-editors are refreshed only while a question is selected.
        if (module.quizItem.currentQuestion != null)
        {
            quizConfigEditor.UpdateUI(quizItem.currentQuestion);
            quizQuestionEditor.UpdateUI(quizItem.currentQuestion);
            quizOptionEditor.UpdateUI(quizItem.currentQuestion);
            quizTimerEditor.UpdateUI();
            quizScoreEditor.UpdateUI();
            quizTipsEditor.UpdateUI();
        }
    }

    /// <summary>
    /// 保存
    /// </summary>
    public void SaveValue()
    {
        // The question and option editors write their JSON into the model before Bake reads it.
        // typeAttr is replaced whole with {"module": [baked module]}.
        quizQuestionEditor.SaveJSON();
        quizOptionEditor.SaveJSON();
        var tag = target.GetComponent<EngineTag>();
        JObject extends = new JObject();
        JArray extendsValue = new JArray { module.Bake() };
        extends.Add("module", extendsValue);
        tag.ObjectData.typeAttr = extends;
    }

    /// <summary>
    /// 切换答题类型的时候选择默认图片
    /// </summary>
    public void AnswerTypeChange()
    {
        // Forwards to the option editor. QuestionConfigEditor calls it only when the answer type
        // has actually changed.
        quizOptionEditor.OnOptionTypeChange();
    }

    public void SetQuizNectBtnText(string value)
    {
        quizItem.SetQuizNectBtnText(value);
    }

    public string GetQuizNectBtnText()
    {
         return quizItem.GetQuizNectBtnText();
    }

    public void EmptySelection()
    {
        // Invokes the delegate that the owner assigned to emptySelection.
        emptySelection();
    }
}
