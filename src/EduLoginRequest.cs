/*
 * Builds the education login request and turns the server's user record into the app's signed-in
 * user. The constructor encodes the password and assembles the whole request body once, and
 * RequestJsonObject returns that same object. HandleResponseData runs OnPreCallback before
 * forwarding the data and error. By the time listeners run, the session key is recorded, User
 * holds the new UserData marked as an education account, and any missing editor_config entries
 * have defaults.
 */
using Garmetor.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Text;
using UnityEngine;

public class EduLoginRequest : WebRequestBase
{
    public const string cmd = "Editor/login_edu";
    private JObject jsonData;

    /// <summary>
    /// 安排登入所需參數的預處理及設定
    /// </summary>
    /// <param name="school_id">當前登入的學校id</param>
    /// <param name="account">帳號</param>
    /// <param name="password">密碼</param>
    public EduLoginRequest(string school_id, string account, string password , bool force_login)
    {
        // 密碼加密處理
        string encodedWord = Convert.ToBase64String(Encoding.UTF8.GetBytes(password));
        // The password is sent as Base64 of its UTF-8 bytes, then each byte of that Base64 text is
        // written as two uppercase hex digits with the dashes removed: 'ab' gives Base64 'YWI=',
        // whose bytes 59 57 49 3D become '5957493D'.
        string hexEncodePassword = BitConverter.ToString(Encoding.UTF8.GetBytes(encodedWord)).Replace("-", string.Empty);

        jsonData = new JObject
        {
            {"user_id", account},
            {"password", hexEncodePassword},
            {"code", school_id},
            {"force_login", force_login},
            {"brand", SystemInfo.deviceModel},
            {"os" , SystemInfo.operatingSystem},
            {"session_key", Session.GetSessionKey()}
        };
        
    }

    protected override string RequestAPIName()
    {
        return cmd;
    }

    protected override JObject RequestJsonObject()
    {
        return jsonData;
    }

    protected override void HandleResponseData(JObject data, int cid, string error)
    {
        // OnPreCallback runs first, so listeners already see the updated User and recorded
        // session.
        OnPreCallback(data);
        CallbackToOther(data, error);
    }

    private void OnPreCallback(JObject data)
    {
        // 取得預設素材路徑
        SettingData settingData = DataStorage.Instance.SettingData.GetAllData()[0] as SettingData;

        // Only this clone loses session_key, which keeps the key out of the console log while data
        // keeps it for the steps below.
        JObject logData = (JObject) data.DeepClone();
        logData.Remove("session_key");
        // The record built next needs user_id, session_key, email, name, job, birth and gender in
        // the reply; for a missing key the indexer returns null and ToString throws.
        Debug.Log(logData.ToString());

        // 有回傳 head_pic, update_shared_id 的話則直接使用，非有 shared_id 檢查是否為空白字串
        JObject newData = new JObject
        {
            ["user_id"] = ConvertUnicodeStr(data["user_id"].ToString()),
            ["session_key"] = ConvertUnicodeStr(data["session_key"].ToString()),
            ["email"] = ConvertUnicodeStr(data["email"].ToString()),
            ["name"] = ConvertUnicodeStr(data["name"].ToString()),
            ["job"] = ConvertUnicodeStr(data["job"].ToString()),
            ["birth"] = ConvertUnicodeStr(data["birth"].ToString()),
            ["gender"] = ConvertUnicodeStr(data["gender"].ToString())
        };
        // 目前國碼添加
        if (data["home_country"] != null && String.IsNullOrEmpty(data["home_country"].ToString()) == false)
        {
             // home_country has three outcomes: a non-empty value is converted and kept, a missing
             // key defaults to 'TW', and a present but empty value leaves the field unset.
             newData["home_country"] = ConvertUnicodeStr(data["home_country"].ToString());
        }
        if (data["home_country"] == null) {
            newData.Add("home_country", "TW");
        }
        

        if (data["shared_id"] != null)
        {
            newData["shared_id"] = ConvertUnicodeStr(data["shared_id"].ToString());
        } 

        // 有回傳 head_pic, update_shared_id 的話則直接使用，否則設定成空字串或為false（成功登入後需自動將原本在尚未登入時提供的數值丟到新伺服器上）
        if (data["head_pic"] != null && String.IsNullOrEmpty(ConvertUnicodeStr(data["head_pic"].ToString())) == false)
        {
            newData["head_pic"] = ConvertUnicodeStr(data["head_pic"].ToString());
        } else
        {
            // Falls back to the settings' default_head_pic when head_pic is missing or converts to
            // an empty string.
            newData["head_pic"] = settingData.default_head_pic;
        }
        newData["update_shared_id"] = data["update_shared_id"] != null ? (bool)data["update_shared_id"] : false;

        // 設置登入時間，若沒超過時間則不用重複登入
        Session.RecordSession(ConvertUnicodeStr(data["session_key"].ToString()));
        // 從回應中初始化使用者資訊
        User.Instance.SetUp(JsonConvert.DeserializeObject<UserData>(newData.ToString()));
        // Assigned after SetUp, so it overrides any account_type the deserialized UserData
        // carried.
        User.Instance.userData.account_type = "education";
        // 新增 原本 GetAccountInfo中 editor_config 是空時要有的值
        // URL白名單：設定為 localhost
        if (User.Instance.userData.editor_config["web_domain"] == null) {
            // Each default is added only when its key is missing, because JObject.Add throws on a
            // key that already exists.
            User.Instance.userData.editor_config.Add("web_domain", new JArray { "localhost" });
        }
        // 是否顯示Tips ==> 假如原本沒設定顯示成false
        // 是否開啟學習影片（YT Studio） ==> 假如原本沒設定顯示成false
        if (User.Instance.userData.editor_config["show_tips"] == null) {
            User.Instance.userData.editor_config.Add("show_tips", false);
        }
        if (User.Instance.userData.editor_config["show_youtube"] == null) {
            User.Instance.userData.editor_config.Add("show_youtube", false);
        }
        
    }

    private string ConvertUnicodeStr(string str)
    {
        return str.UnicodeToString();
    }
}
