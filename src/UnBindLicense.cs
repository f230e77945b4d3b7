/*
 * Asks the server to unbind a license. On success it deletes the local license file and resets the
 * user's license data to a new empty record before notifying callers.
 */
using Garmetor.Data;
using Newtonsoft.Json.Linq;

public class UnBindLicense : WebRequestBase
{
    public const string cmd = "unbind_e_lice";

    JObject jsonData;

    public UnBindLicense(JObject jsonData)
    {
        this.jsonData = jsonData;
    }

    protected override string RequestAPIName()
    {
        return cmd;
    }

    protected override JObject RequestJsonObject()
    {
        // device_id is added at send time, so the caller's payload must not already contain that
        // key, because JObject.Add rejects duplicates.
        jsonData.Add("device_id", SettingData.DEVICE_ID);

        return jsonData;
    }

    protected override void HandleResponseData(JObject data, int cid, string error)
    {
        // Only the exact result text "ok" counts as success. Failure passes null data and a fixed
        // message.
        if ( data["result"].ToString() != "ok" ) {
            CallbackToOther(null, "UnBind License Failed");
            return;
        }

        OnPreCallback();
        CallbackToOther(data, null);
    }

    void OnPreCallback()
    {
        DeleteLocalLicense();
    }

    void DeleteLocalLicense()
    {
        FileTools.DeleteFile(SettingData.LICENSE_FILE_PATH);
        User.Instance.UpdateLicenseData(new LicenseData());
    }  
}
