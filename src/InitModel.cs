/*
 * Handles startup work: it reapplies saved preferences, fetches update and what's-new data, routes
 * incoming deep links and opens the update popup. UpdatePreference reads the stored PreferenceData
 * once and pushes each field through the PreferenceModel setters. Login deep links are turned into
 * data records and added to the shared DataStorage singleton for other code to consume. The update
 * calls return only the "data" object of the API response, which CreateCheckVersionPopup copies
 * into the popup's setup object.
 */
using Garmetor.Data;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using ImaginationOverflow.UniversalDeepLinking;
using I2.Loc;
using UnityEngine.Networking;

public class InitModel
{
    public void UpdatePreference()
    {
        var model = new PreferenceModel();
        // Localization is initialized before any setter runs, and SetLanguage below is given an
        // empty callback, so nothing waits for the language change.
        LocalizationManager.InitializeIfNeeded();
        PreferenceData preference = model.GetFile();
        model.SetLanguage(preference.language_type, () => { });
        model.SetTheme(preference.theme_type);
        model.SetGeneratePosition(preference.generate_position_type);
        // A stored send_log of 0 turns logging on; any other value passes false.
        model.SetSendLog(preference.send_log == 0);
        model.SetAxis(preference.axis_type);
        model.SetVrMode(preference.vr_mode_type);
        model.SetQuallity(preference.quallity_type);
        model.SetScreenMode(preference.screen_mode_type,preference.resolution_type);
    }

    public async Task<JObject> CheckUpdate()
    {
        var res = await APISender.Instance.CheckUpdate();
        // The as cast gives null when "data" is not a JSON object, so callers must handle null.
        return res["data"] as JObject;
    }

    public async Task<JObject> CheckWhatsNew(string version)
    {
        var res = await APISender.Instance.GetWhatsNew(version);
        return res["data"] as JObject;
    }

    public void ReceiveDeepLinkParam(LinkActivation s)
    {
        var action = s.QueryString["action"];
        // Any action other than the two below does nothing.
        switch (action)
        {
            case "login_ischool":
                DeepLinkLoginISchool(s);
                break;
            case "login_openid":
                DeepLinkLoginOpenID(s);
                break;
        }
    }

    private void DeepLinkLoginISchool(LinkActivation s)
    {
        string code = s.QueryString["code"];

        // The code is stored as it arrives, without the URL-unescaping applied to the OpenID
        // fields.
        DataStorage.Instance.DeepLinkData.AddData(new DeepLinkData("login_ischool", code));
    }

    private void DeepLinkLoginOpenID(LinkActivation s)
    {
        DeepLinkOpenIDData data = GetOpenIDUserData(s);
        DataStorage.Instance.DeepLinkOpenIDData.AddData(data);
    }

    private DeepLinkOpenIDData GetOpenIDUserData(LinkActivation s)
    {
        // Every field, action included, is URL-unescaped before it goes into the record.
        string action = URLDecode(s.QueryString["action"]);
        string fullname = URLDecode(s.QueryString["fullname"]);
        string gender = URLDecode(s.QueryString["gender"]);
        string dob = URLDecode(s.QueryString["dob"]);
        string email = URLDecode(s.QueryString["email"]);
        string guid = URLDecode(s.QueryString["guid"]);
        string claimed_id = URLDecode(s.QueryString["claimed_id"]);
        string schoolID = URLDecode(s.QueryString["school_id"]);
        string unit = URLDecode(s.QueryString["unit"]);
        return new DeepLinkOpenIDData(action, fullname, gender, dob, email, guid, claimed_id, schoolID, unit);
    }

    private static string URLDecode(string value)
    {
        return UnityWebRequest.UnEscapeURL(value);
    }

    public void CreateCheckVersionPopup(string need_update, JObject newsJSON)
    {
        // Each news field is turned into a string, and need_update is passed through as given.
        var data = new JObject
        {
            { "need_update",need_update },
            { "version",newsJSON["version"].ToString() },
            { "whats_new",newsJSON["whats_new"].ToString() },
            { "installer_osx",newsJSON["installer_osx"].ToString()},
            { "installer_x64",newsJSON["installer_x64"].ToString()},
            { "installer_x86",newsJSON["installer_x86"].ToString()}
        };
        (UICreator.Instance.CreateView("Popup/UpdateVersionPopup", ViewLayer.PopupLayer, true) as UpdateVersionPopup).Setup(data);
    }

    public void Dispose()
    {

    }
}
