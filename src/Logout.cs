/*
 * Ends the current session on the server and then clears the stored session key on disk. The
 * request reads the first stored login record for the session key and sends it with the user id
 * and device details. A false result is reported with a fixed error key. A true result rewrites
 * the encrypted login file, keeping the stored fields but with session_key empty, then reports
 * success with an empty error.
 */
using Garmetor.Data;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class Logout : WebRequestBase
{
    public const string cmd = "logout";

    protected override string RequestAPIName()
    {
        return cmd;
    }

    protected override JObject RequestJsonObject()
    {
        LoginData loginData = DataStorage.Instance.LoginData.GetAllData()[0] as LoginData;

        JObject jsonData = new JObject();
        jsonData.Add("client", "editor");
        jsonData.Add("user_id", this.GetCurrectUserId() );
        jsonData.Add("session_key", loginData.session_key );
        jsonData.Add("brand", SystemInfo.deviceModel);
        jsonData.Add("os", SystemInfo.operatingSystem);
        jsonData.Add("device_id", SettingData.DEVICE_ID);

        return jsonData;
    }

    protected override void HandleResponseData(JObject data, int cid, string error)
    {
        // The response must contain a boolean result, and its value picks the branch.
        bool result = (bool)data["result"];
        if (!result)
        {
            CallbackToOther(data, "Msg/Networking/ErrorRequestResultFalse");
            return;
        }

        OnPreCallback();
        CallbackToOther(data, "");
    }

    void OnPreCallback()
    {
        ClearLocalSession();
    }

    void ClearLocalSession()
    {
        LoginData loginData = DataStorage.Instance.LoginData.GetAllData()[0] as LoginData;

        JObject jsonData = new JObject();
        jsonData.Add("account", loginData.account);
        jsonData.Add("password", loginData.password);
        jsonData.Add("is_remember_password", loginData.is_remember_password);
        jsonData.Add("server_location", loginData.server_location);
        jsonData.Add("license", loginData.license);
        // session_key is written as an empty string while the other saved fields are copied from
        // the login record, so the next read of the file finds no session.
        jsonData.Add("session_key", "");
        jsonData.Add("vr_mode", HyperComment.Instance.simulateCamera);

        // encryption
        string content = jsonData.ToString();
        ValvovexEncryption.EncrypContentAsFile(loginData.filePath, content, () =>
        {
        });
    }
}
