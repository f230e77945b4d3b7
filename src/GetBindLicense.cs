/*
 * Asks the server which license is bound to this device, sending both the current and the old
 * device ID, and keeps the local license file in step with the answer. An error or an empty
 * license_key deletes the local file. A reply without an error is also stored as the user's
 * license data before listeners receive it.
 */
using Garmetor.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class GetBindLicense : WebRequestBase
{
    public const string cmd = "get_binded_e_lice";

    protected override string RequestAPIName()
    {
        return cmd;
    }

    protected override JObject RequestJsonObject()
    {
        JObject packet = new JObject();
        packet.Add("device_id", SettingData.DEVICE_ID);
        packet.Add("device_id_old", SettingData.DEVICE_ID_OLD);
        return packet;
    }

    protected override void HandleResponseData(JObject data, int cid, string error)
    {
        if (!string.IsNullOrEmpty(error))
        {
            // Any request error removes the local license file before the listener is told.
            DeleteLocalLicense();
            CallbackToOther(data, error);
            return;
        }

        // The reply must contain license_key; the data is still stored below even when that key is
        // empty.
        if (string.IsNullOrEmpty(data["license_key"].ToString()))
        {
            DeleteLocalLicense();
        }
        OnPreCallback(data);
        CallbackToOther(data, "");
    }

    private void DeleteLocalLicense()
    {
        if (FileTools.IsFileExist(SettingData.LICENSE_FILE_PATH))
        {
            FileTools.DeleteFile(SettingData.LICENSE_FILE_PATH);
        }
    }

    private void OnPreCallback(JObject data)
    {
        LicenseData newData = JsonConvert.DeserializeObject<LicenseData>(data.ToString());
        User.Instance.UpdateLicenseData(newData);
    }
}
