/*
 * Fetches the editor configuration and stores it in the shared setting data. When someone is
 * logged in, the request carries the current user's id and license key; otherwise both are sent as
 * empty strings. A non-null response goes into the setting store, through RenewData and then
 * AddData, before callers are notified.
 */
using Garmetor.Data;
using Newtonsoft.Json.Linq;

public class GetEditorConfig : WebRequestBase
{
    public const string cmd = "get_editor_config";

    protected override string RequestAPIName()
    {
        return cmd;
    }

    protected override JObject RequestJsonObject()
    {
        JObject jsonData = new JObject();
        // Both keys are always present in the payload, and they stay empty strings for a
        // logged-out user.
        jsonData.Add("user_id", "");
        jsonData.Add("license_key", "");

        if ( IsLogin() )
        {
            jsonData["user_id"] = this.GetCurrectUserId();
            jsonData["license_key"] = User.Instance.licenseData.license_key;
        }

        return jsonData;
    }

    protected override void HandleResponseData(JObject data, int cid, string error)
    {
        if (data == null)
        {
            // A null response is reported with a fixed error message key in place of the incoming
            // error.
            CallbackToOther( data, "Msg/Networking/ErrorRequestResultFalse");
            return;
        }

        OnPreCallback(data);
        CallbackToOther(data, error);
    }

    private void OnPreCallback(JObject data)
    {
        DataStorage.Instance.SettingData.RenewData(true);
        DataStorage.Instance.SettingData.AddData(data);
    }

    bool IsLogin()
    {
        return !string.IsNullOrEmpty(User.Instance.ID);
    }
}
