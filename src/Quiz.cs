/*
 * Runs a quiz module and stores its settings. Setup parses JSON into settings, questionList and
 * displayList, and attaches a QuizItem that renders questions. Init builds displayOrderList (one
 * question index per displayList slot), counts scored questions and loads the timer. Play then
 * starts at once, after a start popup, or when ActiveByTrigger gets the matching id. OptionClick
 * grades answers and ToNextQuestion advances. UI hooks such as OnShowPopup, OnClickCorrect and
 * OnShowScore receive continuations that must be called for play to go on, and timerActive is
 * usually off while one is pending.
 */
using Garmetor.Module;
using Garmetor;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 問答模組
/// </summary>
public class Quiz : ModuleBase
{
    /// <summary>
    /// 問答名稱
    /// </summary>
    public string subjectName = "Quiz";
    /// <summary>
    /// 時間模式
    /// </summary>
    public TimerType timerType;
    /// <summary>
    /// 總時長
    /// </summary>
    public int totalTime = 0;
    /// <summary>
    /// 計分模式
    /// </summary>
    public ScoreType scoreType;
    /// <summary>
    /// 總分
    /// </summary>
    public int totalScore;

    /// <summary>
    /// 強制登入
    /// </summary>
    public bool forceLogin = false;
    /// <summary>
    /// 允許重複問答
    /// </summary>
    public bool allowRetry = false;
    /// <summary>
    /// 顯示「開始問答」彈窗
    /// </summary>
    public bool showStartPopup = true;
    /// <summary>
    /// 顯示「問答結束」彈窗
    /// </summary>
    public bool showEndPopup = true;
    /// <summary>
    /// 所有問題清單
    /// </summary>
    public List<QuestionItem> questionList = new List<QuestionItem>();
    /// <summary>
    /// 出題順序設置，顯示清單
    /// </summary>
    public List<DisplayOrder> displayList = new List<DisplayOrder>();
    /// <summary>
    /// 關聯音頻
    /// </summary>
    public string trigger = "";

    /// <summary>
    /// 問答UI
    /// </summary>
    public QuizItem quizItem;
    /// <summary>
    /// 原始Json內容
    /// </summary>
    public string setupJson;

    /// <summary>
    /// Turns on Debug.Log tracing of the setup JSON, question order, grading and timing.
    /// </summary>
    [Header("打開Log")]
    public bool LogMode = false;
    /// <summary>
    /// 亂序問題庫清單
    /// </summary>
    public List<int> allowRandomQuestionList;
    /// <summary>
    /// 實際顯示問題清單
    /// </summary>
    public List<int> displayOrderList;
    /// <summary>
    /// 當前問題編號
    /// </summary>
    private int currentQuestionIndex;
    /// <summary>
    /// 總時間
    /// </summary>
    public float timer;
    /// <summary>
    /// 計分題目數量
    /// </summary>
    private int totalActiveScoreQuestion;
    /// <summary>
    /// 答對題目數量
    /// </summary>
    private int correctNumber;
    /// <summary>
    /// 複選題目前已選答案
    /// </summary>
    private List<int> selectedAnswerList = new List<int>();
    /// <summary>
    /// 目前總分
    /// </summary>
    public int score;

    /// <summary>
    /// 計時器開關
    /// </summary>
    public bool timerActive;


    /// <summary>
    /// 遊戲開始
    /// </summary>
    public System.Action OnStart;
    /// <summary>
    /// 遊戲結束
    /// </summary>
    public System.Action OnEnd;
    /// <summary>
    /// 出題
    /// </summary>
    public System.Action<TriggerType> OnNextQuestion;
    /// <summary>
    /// 按對
    /// </summary>
    public System.Action<System.Action> OnClickCorrect;
    /// <summary>
    /// 按錯
    /// </summary>
    public System.Action<System.Action> OnClickWrong;
    /// <summary>
    /// 顯示分數
    /// </summary>
    public System.Action<int, System.Action> OnShowScore;
    /// <summary>
    /// 顯示彈窗
    /// </summary>
    public System.Action<string, System.Action> OnShowPopup;
    /// <summary>
    /// 顯示提示
    /// </summary>
    public System.Action<string, string> OnTipPopup;
    /// <summary>
    /// 計時器啟用
    /// </summary>
    public System.Action<float> OnTimerActive;
    /// <summary>
    /// 選項點擊事件
    /// </summary>
    public System.Action<OptionType, int> OnOptionClick;

    /// <summary>
    /// 初始化
    /// </summary>
    public override void Init()
    {
        if (LogMode)
        {
            Debug.Log("本問答JSON = " + this.setupJson);
        }
        InitQuestion();
    }

    /// <summary>
    /// 初始化問題 隨機題號指派
    /// </summary>
    private void InitQuestion()
    {
        // With no display order nothing is prepared and displayOrderList is not built, so the
        // remaining methods have no order to work from.
        if (displayList.Count > 0)
        {
            // The order matters. GetDisplayOrder consumes allowRandomQuestionList, and both
            // GetActiveScoreQuestion and SetupTimer read the displayOrderList it builds.
            currentQuestionIndex = 0;
            GetAllowRandomQuestion();
            GetDisplayOrder();
            GetActiveScoreQuestion();
            SetupTimer();
            // With a trigger id set, this method only prepares the quiz; the first question waits
            // for ActiveByTrigger.
            if (string.IsNullOrEmpty(this.trigger))
            {
                if (!showStartPopup)
                {
                    OnStart();
                    // OnNextQuestion gets the trigger type first. Only Directly questions show
                    // content now; Target questions wait for an outside call to Go.
                    OnNextQuestion(questionList[displayOrderList[currentQuestionIndex]].triggerType);
                    if (questionList[displayOrderList[currentQuestionIndex]].triggerType == TriggerType.Directly)
                    {
                        UpdateQuestionContent();
                    }
                }
                else
                {
                    // OnShowPopup must be assigned. The quiz starts only when the popup invokes
                    // the continuation, which also enables the timer.
                    ShowQuizPopup("點擊開始問答", () =>
                    {
                        this.timerActive = true;
                        OnStart();
                        OnNextQuestion(questionList[displayOrderList[currentQuestionIndex]].triggerType);
                        if (questionList[displayOrderList[currentQuestionIndex]].triggerType == TriggerType.Directly)
                        {
                            UpdateQuestionContent();
                        }
                    });
                }
            }
        }
        else
        {
            if (LogMode)
            {
                Debug.Log("本問答沒有設定題目順序");
                Debug.Log("題庫數量 = "+questionList.Count);
            }

        }
    }

    /// <summary>
    /// 觸發點觸發啟動
    /// </summary>
    public void ActiveByTrigger(string trigger_id)
    {
        // Uses the displayOrderList built by Init, so Init must have run with a non-empty
        // displayList. A different id does nothing.
        if (this.trigger == trigger_id)
        {
            if (!showStartPopup)
            {
                OnStart();
                OnNextQuestion(questionList[displayOrderList[currentQuestionIndex]].triggerType);
                if (questionList[displayOrderList[currentQuestionIndex]].triggerType == TriggerType.Directly)
                {
                    UpdateQuestionContent();
                }
            }
            else
            {
                ShowQuizPopup("點擊開始問答", () =>
                {
                    this.timerActive = true; 
                    OnStart();
                    OnNextQuestion(questionList[displayOrderList[currentQuestionIndex]].triggerType);
                    if (questionList[displayOrderList[currentQuestionIndex]].triggerType == TriggerType.Directly)
                    {
                        UpdateQuestionContent();
                    }
                });
            }
        }

    }

    /// <summary>
    /// 外部啟動
    /// </summary>
    public override void Go()
    {
        // Shows the current question only while the position is in range, so a call after the last
        // question is ignored.
        if (currentQuestionIndex < displayOrderList.Count)
        {
            UpdateQuestionContent();
        }
    }

    /// <summary>
    /// 判斷目前題目是否為辨識圖內容
    /// </summary>
    /// <param name="targetID"></param>
    /// <returns></returns>
    public bool IsCurrentQuestionTargetID(string targetID)
    {
        // This local shadows the field and holds the question index at the current position. For
        // example, position 2 in order [4, 0, 3] gives question 3.
        int currentQuestionIndex = displayOrderList[this.currentQuestionIndex];

        if (LogMode)
        {
            if (questionList[currentQuestionIndex].targetID == targetID)
            {
                Debug.Log("找到正確辨識圖");
            }
            else
            {
                Debug.Log("錯誤的辨識圖");
            }
        }

        return questionList[currentQuestionIndex].targetID == targetID;
    }

    /// <summary>
    /// 釋放
    /// </summary>
    public override void Dispose()
    {

    }

    /// <summary>
    /// 更新
    /// </summary>
    void Update()
    {

    }

    #region 初始化
    /// <summary>
    /// 取得全部允許亂數排序之題目清單
    /// </summary>
    private void GetAllowRandomQuestion()
    {
        // Rebuilt on each call with the indices of questions that allow random order.
        // GetIndexInAllowRandomList removes entries as they are drawn.
        allowRandomQuestionList = new List<int>();
        for (int i = 0; i < questionList.Count; i++)
        {
            if (questionList[i].allowRandom == true)
            {
                allowRandomQuestionList.Add(i);

                if (LogMode)
                {
                    Debug.Log("找到可亂數排序之題目，編號 = " + i + " 加入亂數排序清單");
                }

            }
        }
    }

    /// <summary>
    /// 取得亂數排序表
    /// </summary>
    private void GetDisplayOrder()
    {
        displayOrderList = new List<int>();
        for (int i = 0; i < displayList.Count; i++)
        {
            string log = "第 " + i + " 題，";
            // Fixed slots copy their stored index, and random slots draw one index from the pool.
            // For example, slots [Fixed 0, Random, Random] with pool [2, 5] give [0, 2, 5] or [0,
            // 5, 2].
            if (displayList[i].sortType == SortType.Fixed)
            {
                displayOrderList.Add(displayList[i].index);
                log += "固定題目為 第" + displayList[i].index + "題";
            }
            else
            {
                int index = GetIndexInAllowRandomList();
                displayOrderList.Add(index);
                log += "隨機指派題庫 第" + index + "題";
            }

            if (LogMode)
            {
                Debug.Log(log);
            }
            log = "";
        }
    }

    /// <summary>
    /// 取得允許亂數題庫表中的問題編號 並移除其數值
    /// </summary>
    /// <returns></returns>
    private int GetIndexInAllowRandomList()
    {
        // Once the pool is exhausted, each further random slot gets -1 and an error is logged. The
        // configuration therefore needs at least as many random-eligible questions as random
        // slots.
        if (allowRandomQuestionList.Count <= 0)
        {
            Debug.LogError("允許亂數題目庫數量不足");
            return -1;
        }

        // Range with int arguments excludes the maximum, so randomIndex is always a valid
        // position. Removing that entry makes the draws run without repetition.
        int randomIndex = UnityEngine.Random.Range(0, allowRandomQuestionList.Count);
        int index = allowRandomQuestionList[randomIndex];
        allowRandomQuestionList.RemoveAt(randomIndex);
        return index;
    }

    /// <summary>
    /// 取得有效計分的題目，用於計算分數
    /// </summary>
    private void GetActiveScoreQuestion()
    {
        // Counted per position in displayOrderList, not per distinct question, and used as the
        // denominator of Total scoring. correctNumber restarts at zero here.
        correctNumber = 0;
        totalActiveScoreQuestion = 0;
        for (int i = 0; i < displayOrderList.Count; i++)
        {
            if (questionList[displayOrderList[i]].activeScore)
            {
                totalActiveScoreQuestion++;
            }
        }
    }
    #endregion

    #region 問題事件
    /// <summary>
    /// UI接口 點擊選項
    /// </summary>
    /// <param name="index"></param>
    public void OptionClick(int index)
    {
        // displayOrderList is null until Init builds it, so clicks before then are ignored.
        if (this.displayOrderList == null)
        {
            return;
        }
        // The UI hook fires before grading, for every option type, and must be assigned.
        OnOptionClick(questionList[displayOrderList[currentQuestionIndex]].optionType, index);

        if (questionList[displayOrderList[currentQuestionIndex]].optionType == OptionType.Option_Image || questionList[displayOrderList[currentQuestionIndex]].optionType == OptionType.Option_Text)
        {
            // A single-choice answer is correct when the clicked index is any one of the listed
            // answers.
            if (questionList[displayOrderList[currentQuestionIndex]].answerList.Contains(index))
            {
                //答對，加分後進入下一題
                CorrectAnswer(() =>
                {
                    this.timerActive = true;
                    AddScore();
                    ToNextQuestion();
                });
            }
            else
            {
                //答錯，進入下一題
                WrongAnswer(() =>
                {
                    this.timerActive = true;
                    ToNextQuestion();
                });
            }
        }
        else if (questionList[displayOrderList[currentQuestionIndex]].optionType == OptionType.MutiOption_Image || questionList[displayOrderList[currentQuestionIndex]].optionType == OptionType.MutiOption_Text)
        {
            // In multi-choice mode, 0 means submit; any other index toggles it in the current
            // selection. A correct answer is one where the selection matches the answers exactly.
            if (index != 0)
            {
                // Toggling means clicking the same index twice cancels it. For example, clicks 2,
                // 3, 2 then 0 submit {3}, which matches only an answerList of exactly {3}, in any
                // order and regardless of duplicates.
                if (selectedAnswerList.Contains(index))
                {
                    // The selection is kept apart from the question's answerList, so the stored
                    // answers stay as set up.
                    selectedAnswerList.Remove(index);
                }
                else
                {
                    selectedAnswerList.Add(index);
                }
            }
            else
            {
                //當按鈕為0，檢查已選答案是否與答案清單相同
                if (new HashSet<int>(questionList[displayOrderList[currentQuestionIndex]].answerList).SetEquals(selectedAnswerList))
                {
                    //已選答案與答案清單相同，代表全對，加分後進入下一題
                    CorrectAnswer(() =>
                    {
                        this.timerActive = true;
                        AddScore();
                        ToNextQuestion();
                    });
                }
                else
                {
                    //回答錯誤，進入下一題
                    WrongAnswer(() =>
                    {
                        this.timerActive = true;
                        ToNextQuestion();
                    });
                }
            }
        }
        else if (questionList[displayOrderList[currentQuestionIndex]].optionType == OptionType.None || questionList[displayOrderList[currentQuestionIndex]].optionType == OptionType.Cloze)
        {
            // None and Cloze questions are not graded; a click just advances with no score and no
            // feedback.
            ToNextQuestion();
        }
    }

    /// <summary>
    /// 提示按鈕點擊，提示面板顯示活連結開啟
    /// </summary>
    public void TipClick()
    {
        // OnTipPopup must be assigned. It receives the current question's tip text and tip image
        // id.
        OnTipPopup(questionList[displayOrderList[currentQuestionIndex]].tipsContent, questionList[displayOrderList[currentQuestionIndex]].tipsImageID);
    }

    /// <summary>
    /// 評分標準函式
    /// </summary>
    private void AddScore()
    {
        // Only questions with activeScore earn points. Custom adds the question's own score; Total
        // rescales so that answering every scored question correctly gives totalScore.
        if (scoreType == ScoreType.Custom && questionList[displayOrderList[currentQuestionIndex]].activeScore)
        {
            correctNumber += 1;
            score += questionList[displayOrderList[currentQuestionIndex]].score;

            if (LogMode)
            {
                Debug.Log(scoreType + " 得分 " + questionList[displayOrderList[currentQuestionIndex]].score + " 分" + " 共= " + score + "分");
            }
        }
        else if (scoreType == ScoreType.Total && questionList[displayOrderList[currentQuestionIndex]].activeScore)
        {
            correctNumber += 1;

            // The float division keeps the fraction, and the cast then truncates the product. For
            // example, totalScore 100 with 1 of 3 correct gives 33, and 3 of 3 gives 100.
            score = (int)(totalScore * ((float)correctNumber / totalActiveScoreQuestion));
            if (LogMode)
            {
                Debug.Log(scoreType + " 得分 " + totalScore / displayOrderList.Count + " 分" + " 共= " + score + "分");
            }
        }
        else
        {
            if (LogMode)
            {
                Debug.Log(ScoreType.Off);
            }
        }
    }

    /// <summary>
    /// 切到下一個題目(all)
    /// </summary>
    private void ToNextQuestion()
    {
        // The previous question and option objects are cleared before either branch, including at
        // the end of the quiz.
        quizItem.DelectPreviousOptions();
        quizItem.DelectPreviousQuestions();
        // displayList and displayOrderList have one entry per slot, so this tests whether another
        // position remains.
        if (currentQuestionIndex + 1 < displayList.Count)
        {
            //顯示計分階段
            if (questionList[displayOrderList[currentQuestionIndex]].showScore)
            {
                // The score screen is shown after a question whose showScore is set, and the
                // position advances only when its continuation runs.
                if (OnShowScore != null)
                {
                    // The timer stays off while the score screen is up and is restarted by its
                    // continuation.
                    timerActive = false;
                    OnShowScore(score, () =>
                    {
                        this.timerActive = true;
                        currentQuestionIndex++;
                        OnNextQuestion(questionList[displayOrderList[currentQuestionIndex]].triggerType);
                        if (questionList[displayOrderList[currentQuestionIndex]].triggerType == TriggerType.Directly)
                        {
                            UpdateQuestionContent();
                        }
                    });
                }
                else
                {
                    // Without an OnShowScore hook the quiz stops here. It logs, turns the timer
                    // off and calls Dispose, which is empty in this class, and the position never
                    // advances.
                    Debug.LogError("需要接上 OnShowScore Action");
                    this.timerActive = false; 
                    Dispose();
                }

            }
            else
            {
                // Without a score screen, the next position is taken immediately.
                currentQuestionIndex++;
                OnNextQuestion(questionList[displayOrderList[currentQuestionIndex]].triggerType);
                if (questionList[displayOrderList[currentQuestionIndex]].triggerType == TriggerType.Directly)
                {
                    UpdateQuestionContent();
                }
            }
        }
        else
        {
            //結束階段
            timerActive = false; 
            // OnEnd fires before any end popup. With showEndPopup off, nothing else is shown.
            OnEnd();
            if (showEndPopup)
            { 
                //顯示計分階段
                if (questionList[displayOrderList[currentQuestionIndex]].showScore)
                {
                    // At the end, a missing OnShowScore hook only logs, and the end popup is
                    // skipped as well.
                    if (OnShowScore != null)
                    {
                        OnShowScore(score, () =>
                        {
                            ShowQuizPopup("問答結束", () => { });
                        });
                    }
                    else
                    {
                        Debug.LogError("需要接上 OnShowScore Action");
                    }

                }
                else
                {
                    ShowQuizPopup("問答結束", () => { });
                }
           }
        }
    }

    /// <summary>
    /// 更新問題模塊，顯示內容物
    /// </summary>
    private async void UpdateQuestionContent()
    {
        // Because this is async void, callers carry on before QuizItem finishes switching, and
        // exceptions are not returned to them.
        var displayIndex = displayOrderList[currentQuestionIndex];
        // Clearing the multi-choice selection here gives every shown question a fresh selection.
        selectedAnswerList.Clear();

        if (LogMode)
        {
            Debug.Log("切換第" + currentQuestionIndex + "題，題庫編號 " + displayIndex+ " 題目JSON= "+questionList[displayIndex].setupJson);
        }
        // The timer is paused while QuizItem builds the question and resumed once QuestionSwitch
        // completes.
        this.timerActive = false;
        await quizItem.QuestionSwitch(questionList[displayIndex], () =>
        {

        });
        this.timerActive = true;
        // Custom mode resets the timer value to this question's limit. Total mode keeps the
        // running value set by SetupTimer.
        if (timerType == TimerType.Custom)
        {
            timer = questionList[displayIndex].timeLimit;
            if (LogMode)
            {
                Debug.Log("本題時間限制為 = " + timer + " 秒");
            }
        }
    }

    /// <summary>
    /// 答對
    /// </summary>
    /// <param name="callback"></param>
    private void CorrectAnswer(System.Action callback)
    {
        if (LogMode)
        {
            Debug.Log("答對");
        }
        // Feedback hooks run only for scored questions. Otherwise, or with no hook assigned, the
        // continuation runs at once, so grading still advances.
        if (OnClickCorrect != null && questionList[displayOrderList[currentQuestionIndex]].activeScore)
        {

            this.timerActive = false;
            OnClickCorrect(callback);
        }
        else
        {
            callback();
        }
    }

    /// <summary>
    /// 答錯
    /// </summary>
    /// <param name="callback"></param>
    private void WrongAnswer(System.Action callback)
    {
        if (LogMode)
        {
            Debug.Log("答錯");
        }

        // Same rule as CorrectAnswer: an unscored question or a missing hook skips the feedback
        // and continues immediately.
        if (OnClickWrong != null && questionList[displayOrderList[currentQuestionIndex]].activeScore)
        {
            this.timerActive = false; 
            OnClickWrong(callback);
        }
        else
        {
            callback();
        }
    }

    /// <summary>
    /// 顯示問答彈窗
    /// </summary>
    /// <param name="text"></param>
    /// <param name="callback"></param>
    private void ShowQuizPopup(string text, System.Action callback)
    {
        if (LogMode)
        {
            Debug.Log(text);
        }
        // OnShowPopup is invoked without a null check, so it must be assigned before any popup is
        // shown.
        OnShowPopup(text, callback);
    }

    /// <summary>
    /// 初始化計時模式
    /// </summary>
    private void SetupTimer()
    {
        // Off leaves timer at its current value. Custom uses the first displayed question's limit,
        // since currentQuestionIndex is 0 at this point.
        if (timerType == TimerType.Total)
        {
            timer = totalTime;
        }
        else if (timerType == TimerType.Custom)
        {
            timer = questionList[displayOrderList[currentQuestionIndex]].timeLimit;
        }
        if (LogMode)
        {
            Debug.Log("時間模式，模式 = " + timerType);
        }
    }
    #endregion


    #region Setup
    /// <summary>
    /// 烘焙
    /// </summary>
    /// <returns></returns>
    public override JObject Bake()
    {
        // The name key is always the literal quiz, and Setup does not read it.
        JObject quizModel = new JObject
             {
                { "name", "quiz" },
                { "subject_name", subjectName },
                { "timer_type", timerType.ToString() },
                { "total_time", totalTime },
                { "score_type", scoreType.ToString() },
                { "total_score", totalScore },
                { "force_login", forceLogin },
                { "allow_retry", allowRetry },
                { "show_start_popup", showStartPopup },
                { "show_end_popup", showEndPopup },
                { "trigger",trigger},
            };

        // Empty lists are omitted, and Setup replaces a list only when its key is present.
        if (questionList.Count > 0)
        {
            JArray questionJsonList = new JArray();
            foreach (QuestionItem item in questionList)
            {
                questionJsonList.Add(item.Bake());
            }
            quizModel.Add("question_list", questionJsonList);

        }

        if (displayList.Count > 0)
        {
            JArray displayJsonList = new JArray();
            foreach (DisplayOrder item in displayList)
            {
                displayJsonList.Add(item.Bake());
            }
            quizModel.Add("display_order_list", displayJsonList);
        }

        return quizModel;
    }

    /// <summary>
    /// 設置
    /// </summary>
    /// <param name="json"></param>
    public override void Setup(JObject json)
    {
        // Keeps the raw input for the LogMode dump in Init.
        setupJson = json.ToString();

        subjectName = json["subject_name"].ToString().UnicodeToString();

        string time = json["timer_type"].ToString();
        // timer_type Total requires total_time. Off and Custom both reset totalScore, which the
        // score_type switch below sets again.
        switch (time)
        {
            case "Off":
                timerType = TimerType.Off;
                totalScore = 0;
                break;
            case "Total":
                timerType = TimerType.Total;
                totalTime = (int)json["total_time"];
                break;
            case "Custom":
                timerType = TimerType.Custom;
                totalScore = 0;
                break;
        }

        // score_type Total requires total_score, while Off and Custom zero it. An unknown string
        // in either switch keeps the previous enum value.
        time = json["score_type"].ToString();
        switch (time)
        {
            case "Off":
                scoreType = ScoreType.Off;
                totalScore = 0;
                break;
            case "Total":
                scoreType = ScoreType.Total;
                totalScore = (int)json["total_score"];
                break;
            case "Custom":
                scoreType = ScoreType.Custom;
                totalScore = 0;
                break;
        }

        if (json["allow_retry"] != null)
        {
            allowRetry = (bool)json["allow_retry"];
        }

        // Missing popup keys default to shown, while missing allow_retry, force_login and trigger
        // keys keep their current values.
        if (json["show_start_popup"] != null)
        {
            showStartPopup = (bool)json["show_start_popup"];
        }
        else
        {
            showStartPopup = true;
        }
        if (json["show_end_popup"] != null)
        {
            showEndPopup = (bool)json["show_end_popup"];
        }
        else
        {
            showEndPopup = true;
        }

        if (json["force_login"] != null)
        {
            forceLogin = (bool)json["force_login"];
        }

        if (json["trigger"] != null)
        {
            trigger =json["trigger"].ToString();
        }

        //question
        if (json["question_list"] != null)
        {
            questionList = new List<QuestionItem>();
            // Each entry is parsed into a new QuestionItem in order, so positions in this list are
            // the question indices that display order entries refer to.
            foreach (JObject i in json["question_list"])
            {
                QuestionItem q = new QuestionItem();
                q.Setup(i);
                questionList.Add(q);
            }
        }

        //display list
        if (json["display_order_list"] != null)
        {
            displayList = new List<DisplayOrder>();
            foreach (JObject i in json["display_order_list"])
            {
                DisplayOrder d = new DisplayOrder();
                d.Setup(i);
                this.displayList.Add(d);
            }
        }

        // Adds a new QuizItem component on each call and hands it this quiz. ToNextQuestion and
        // UpdateQuestionContent rely on it being set.
        quizItem = this.gameObject.AddComponent<QuizItem>();
        quizItem.Setup(this);
    }
    #endregion
}
