/*
 * Sends the password login request and turns the returned fields into the shared user profile. The
 * payload given to the constructor is normalized into a single-line copy, and every send returns
 * that copy. Before callers get the response, the session key is recorded, the user singleton is
 * set up from the built profile, and missing editor settings receive defaults.
 */
using Garmetor.Data;
using Newtonsoft.Json.Linq;
using System;
using System.Text.RegularExpressions;

public class Login : WebRequestBase
{
    public const string cmd = "login";

    JObject jsonData;
    public Login(JObject jsonData)
    {
        // Serializing and reparsing gives this request its own copy, so later edits to the
        // caller's object do not reach it.
        this.jsonData = JObject.Parse(RemoveUnnecessaryChar(jsonData.ToString()));
    }

    string RemoveUnnecessaryChar(string inputStr)
    {
        // Only the formatting line breaks of the serialized text are removed. Line breaks inside
        // string values survive because the serializer writes them as escape sequences.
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
        OnPreCallback(data);
        CallbackToOther(data, error);
    }

    void OnPreCallback(JObject data)
    {
        // The first stored setting record supplies the default head picture used below.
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
        // For home_country, a non-empty value is converted and a missing key becomes "TW". A key
        // that is present but empty is left out of the profile.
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
        // If head_pic is empty after conversion, it falls back to the setting's default head
        // picture.
        if (!string.IsNullOrEmpty(ConvertUnicodeStr(data["head_pic"].ToString())))
        {
            userData["head_pic"] = ConvertUnicodeStr(data["head_pic"].ToString());
        }
        else{
            userData["head_pic"] = setting.default_head_pic;
        }
        if ( data["update_shared_id"] != null)
        {
            userData["update_shared_id"] = (bool)data["update_shared_id"];
        }
        else
        {
            userData["update_shared_id"] = false;
        }

        if (data["editor_config"] != null)
        {
            userData["editor_config"] = data["editor_config"];
        }
        else
        {
            userData["editor_config"] = new JObject();
        }

        // The session key is recorded in the stored login data before the user singleton is set
        // up.
        Session.RecordSession(ConvertUnicodeStr(data["session_key"].ToString()));

        User.Instance.SetUp(Newtonsoft.Json.JsonConvert.DeserializeObject<UserData>(userData.ToString()));

        // Defaults are added only for keys the response did not provide, so a server value such as
        // show_tips true is kept.
        if (User.Instance.userData.editor_config["web_domain"] == null)
        {
            User.Instance.userData.editor_config.Add("web_domain", new JArray(){"localhost"});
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
