/*
 * Sends a third-party login request and, when the response names a user, builds the shared user
 * profile from it before callers are notified. The constructor keeps a single-line reparsed copy
 * of the payload, and every send returns that copy. Profile building follows the password login,
 * except that editor_config is not copied from the response and the account type is marked as
 * third party after setup.
 */
using Garmetor.Data;
using Newtonsoft.Json.Linq;
using System;
using System.Text.RegularExpressions;

public class ThirdPartyLogin : WebRequestBase
{
    public const string cmd = "login_thirdparty";

    JObject jsonData;
    public ThirdPartyLogin(JObject jsonData)
    {
        // Reparsing yields a separate object, so later changes to the caller's payload are not
        // sent.
        this.jsonData = JObject.Parse(RemoveUnnecessaryChar(jsonData.ToString()));
    }

    string RemoveUnnecessaryChar(string inputStr)
    {
        inputStr = Regex.Replace(inputStr, @"[\n\r]", "");
        inputStr = inputStr.Trim();
        return inputStr;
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
        // When the response carries user fields, the user is set up before callers are notified,
        // even when an error is passed along.
        if (data != null && data["user_id"] != null)
        {
            OnPreCallback(data);
        }
        CallbackToOther(data, error);
    }

    void OnPreCallback(JObject data)
    {
        SettingData setting = DataStorage.Instance.SettingData.GetAllData()[0] as SettingData;

        JObject userData = new JObject
        {
            { "user_id", ConvertUnicodeStr(data["user_id"].ToString()) },
            { "session_key", ConvertUnicodeStr(data["session_key"].ToString()) },
            { "email", ConvertUnicodeStr(data["email"].ToString()) },
            { "name", ConvertUnicodeStr(data["name"].ToString()) },
            { "job", ConvertUnicodeStr(data["job"].ToString()) },
            { "birth", ConvertUnicodeStr(data["birth"].ToString()) },
            { "gender", ConvertUnicodeStr(data["gender"].ToString()) },
            { "cell_phone", ConvertUnicodeStr(data["cell_phone"].ToString()) }
        };
        // A non-empty home_country is converted and a missing one becomes "TW". One that is
        // present but empty is left out of the profile.
        if (data["home_country"] != null && !string.IsNullOrEmpty(data["home_country"].ToString()))
        {
            userData["home_country"] = ConvertUnicodeStr(data["home_country"].ToString());
        }
        if (data["home_country"] == null)
        {
            userData.Add("home_country", "TW");
        }
        if ( data["shared_id"] != null)
        {
            userData["shared_id"] = ConvertUnicodeStr(data["shared_id"].ToString());
        }
        // If the converted head_pic is empty, the default head picture from the first setting
        // record is used instead.
        if (!string.IsNullOrEmpty(ConvertUnicodeStr(data["head_pic"].ToString())))
        {
            userData["head_pic"] = ConvertUnicodeStr(data["head_pic"].ToString());
        }
        else{
            userData["head_pic"] = setting.default_head_pic;
        }
        // update_shared_id is cast to bool when present and defaults to false otherwise.
        if ( data["update_shared_id"] != null)
        {
            userData["update_shared_id"] = (bool)data["update_shared_id"];
        }
        else
        {
            userData["update_shared_id"] = false;
        }

        Session.RecordSession(ConvertUnicodeStr(data["session_key"].ToString()));

        User.Instance.SetUp(Newtonsoft.Json.JsonConvert.DeserializeObject<UserData>(userData.ToString()));
        // account_type is set after SetUp, so it overwrites whatever the deserialized profile
        // carried.
        User.Instance.userData.account_type = "third_party";

        // Missing editor settings get defaults: web_domain becomes a list holding "localhost", and
        // show_tips and show_youtube become false. Existing values stay.
        if (User.Instance.userData.editor_config["web_domain"] == null)
        {
            User.Instance.userData.editor_config.Add("web_domain", new JArray() { "localhost" });
        }

        if (User.Instance.userData.editor_config["show_tips"] == null)
        {
            User.Instance.userData.editor_config.Add("show_tips", false);
        }

        if (User.Instance.userData.editor_config["show_youtube"] == null)
        {
            User.Instance.userData.editor_config.Add("show_youtube", false);
        }
    }

    string ConvertUnicodeStr(string str)
    {
        return StringExtension.UnicodeToString(str);
    }
}
