/*
 * Models one quiz question: how it is triggered (directly or by an image target), its question and
 * option objects, and the indices of correct options. It also holds scoring, the time limit, the
 * cover image and tips. Setup fills the fields from a JSON object and keeps the raw text in
 * setupJson, and Bake writes them back under the same keys. Quiz builds one item per entry of its
 * question list. It reads answerList, optionType, activeScore and timeLimit while running, and
 * calls Bake when serializing itself.
 */
using Garmetor.Data;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 問題模型
/// </summary>
[System.Serializable]
public class QuestionItem
{
    /// <summary>
    /// 題庫名稱
    /// </summary>
    public string name = "";
    /// <summary>
    /// 觸發類型
    /// </summary>
    public TriggerType triggerType = TriggerType.Directly;
    /// <summary>
    /// 圖片編號
    /// </summary>
    public string targetID = "";

    //問題模塊
    /// <summary>
    /// 是否允許亂數排序
    /// </summary>
    public bool allowRandom;
    /// <summary>
    /// 題目物件清單
    /// </summary>
    public List<ObjectData> questionDatas = new List<ObjectData>();

    //選項模塊
    /// <summary>
    /// 選項類型
    /// </summary>
    public OptionType optionType;
    /// <summary>
    /// 選種物件清單
    /// </summary>
    public List<ObjectData> optionDatas = new List<ObjectData>();
    /// <summary>
    /// 答案清單
    /// </summary>
    public List<int> answerList = new List<int>();

    //分數
    /// <summary>
    /// 「答對該題間的分數」自訂模式
    /// </summary>
    public int score;

    /// <summary>
    /// 時間限制
    /// </summary>
    public int timeLimit;

    /// <summary>
    /// 是否顯示該題得分
    /// </summary>
    public bool showScore;

    /// <summary>
    /// 該題是否計入總分
    /// </summary>
    public bool activeScore;

    //圖片辨識
    public string preCoverURL;

    public string coverURL;
    public Texture2D snapshot;

    //提示
    public bool showTips;
    public string tipsContent = "";
    public string tipsImageID = "";

    /// <summary>
    /// Raw JSON passed to Setup, kept so Quiz can log the full question when it is shown.
    /// </summary>
    public string setupJson;

    /// <summary>
    /// These defaults apply to keys that Setup finds missing: a 60 second limit, counted toward the
    /// total, score hidden, no random ordering and single-choice text options.
    /// </summary>
    public QuestionItem()
    {
        optionType = OptionType.Option_Text;

        allowRandom = false;
        score = 0;
        timeLimit = 60;
        activeScore = true;
        showScore = false;
    }

    #region 設置
    /// <summary>
    /// 解析問題架構
    /// </summary>
    /// <param name="json"></param>
    public void Setup(JObject json)
    {
        // Setup appends to questionDatas, optionDatas and answerList rather than replacing them,
        // so each call on the same instance adds those entries again.
        setupJson = json.ToString();
        //trigger
        var trigger = json["trigger_type"].ToString();
        // trigger_type and target_id are read without a null check, so both keys must be present.
        // An unrecognized trigger string keeps Directly.
        switch (trigger)
        {
            case "Directly":
                triggerType = TriggerType.Directly;
                break;
            case "Target":
                triggerType = TriggerType.Target;
                break;
        }
        if (json["name"] != null)
        {
            name = json["name"].ToString().UnicodeToString();
        }
        targetID = json["target_id"].ToString();

        //question
        allowRandom = (bool)json["allowRandom"];
        // Each question entry goes through DownCompat.ObjectJSON before being deserialized into
        // ObjectData. A missing or non-array key leaves the list as it was.
        if (json["questions_json"] != null && json["questions_json"].IsArray())
        {
            foreach (JObject j in (JArray)json["questions_json"])
            {
                //序列化物件
                questionDatas.Add(DownCompat.ObjectJSON(j).ToObject<ObjectData>());
            }
        }
        //option
        var type = json["option_type"].ToString();
        // Matches the enum names exactly, as Bake writes them with ToString. Any other string
        // keeps the current value, Option_Text on a fresh instance.
        switch (type)
        {
            case "None":
                optionType = OptionType.None;
                break;
            case "Cloze":
                optionType = OptionType.Cloze;
                break;
            case "Option_Text":
                optionType = OptionType.Option_Text;
                break;
            case "Option_Image":
                optionType = OptionType.Option_Image;
                break;
            case "MutiOption_Text":
                optionType = OptionType.MutiOption_Text;
                break;
            case "MutiOption_Image":
                optionType = OptionType.MutiOption_Image;
                break;
        }

        if (json["options_json"] != null && json["options_json"].IsArray())
        {
            foreach (JObject j in (JArray)json["options_json"])
            {
                //序列化物件
                optionDatas.Add(DownCompat.ObjectJSON(j).ToObject<ObjectData>());
            }
        }

        // Entries are option indices that Quiz compares with the clicked index. Single choice
        // checks membership; multiple choice checks exact set equality.
        if (json["answer_list"] != null && json["answer_list"].IsArray())
        {
            foreach (var item in (JArray)json["answer_list"])
            {
                answerList.Add((int)item);
            }
        }

        //score
        if (json["score"] != null)
        {
            score = (int)json["score"];
        }

        //time limit
        if (json["time_limit"] != null)
        {
            timeLimit = (int)json["time_limit"];
        }

        //show score
        if (json["show_score"] != null)
        {
            showScore = (bool)json["show_score"];
        }
        //active score
        if (json["active_score"] != null)
        {
            // Unlike the other optional keys, a missing active_score is reset to true here, even
            // if the field was changed before.
            activeScore = (bool)json["active_score"];
        }
        else
        {
            activeScore = true;
        }

        //cover
        if (json["cover_url"] != null)
        {
            coverURL = json["cover_url"].ToString();
            // Only a non-empty cover URL is handed to QuizExt.GetSnapshotImage along with this
            // item. An empty string is stored but triggers nothing.
            if (!string.IsNullOrEmpty(coverURL))
            {
                QuizExt.GetSnapshotImage(this, coverURL);
            }
        }

        //tips
        if (json["show_tips"] != null)
        {
            showTips = (bool)json["show_tips"];
        }

        if (json["tips_content"] != null)
        {
            tipsContent = json["tips_content"].ToString(); 
        }

        if (json["tips_image_id"] != null)
        {
            tipsImageID = json["tips_image_id"].ToString(); 
        }
    }

    /// <summary>
    /// 烘焙
    /// </summary>
    /// <returns></returns>
    public JObject Bake()
    {
        // Bake writes every key that Setup reads, including the optional ones, so the output never
        // relies on Setup's defaults.
        JObject questionJson = new JObject
        {
            {"name",name },
            { "trigger_type", triggerType.ToString() },
            { "target_id", targetID }
        };

        JArray questionJsonList = new JArray();
        foreach (ObjectData item in questionDatas)
        {
            //序列化
            questionJsonList.Add(item.ToJson());
        }
        questionJson.Add("questions_json", questionJsonList);

        //選項
        JArray optionJsonList = new JArray();
        foreach (ObjectData item in optionDatas)
        {
            optionJsonList.Add(item.ToJson());
        }

        questionJson.Add("allowRandom", allowRandom);
        questionJson.Add("option_type", optionType.ToString());
        questionJson.Add("options_json", optionJsonList);

        JArray answerList = new JArray();
        foreach (var item in this.answerList)
        {
            answerList.Add(item);
        }
        questionJson.Add("answer_list", answerList);

        questionJson.Add("score", score);
        questionJson.Add("time_limit", timeLimit);
        questionJson.Add("show_score", showScore);
        questionJson.Add("active_score", activeScore);

        //封面
        if (!string.IsNullOrEmpty(preCoverURL))
        {
            // A non-empty preCoverURL makes QuizExt.UpdateCoverImage run with this item before
            // cover_url is written below. The saved value is therefore coverURL as it stands after
            // that call returns.
            QuizExt.UpdateCoverImage(this);
        }

        //提示
        questionJson.Add("show_tips", showTips);
        questionJson.Add("tips_content", tipsContent);
        questionJson.Add("tips_image_id", tipsImageID);
        questionJson.Add("cover_url", coverURL);
        return questionJson;
    }
    #endregion
}
