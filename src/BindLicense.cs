/*
 * Binds a license key to this device through the bind_e_lice request and, when the reply carries a
 * license_key, stores the reply as the user's license data before passing it to the listener.
 */
using Garmetor.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class BindLicense : WebRequestBase
{
    public const string cmd = "bind_e_lice";
    private string licenseKey;
    private string deviceId;

    public BindLicense(string licenseKey, string deviceId)
    {
        this.licenseKey = licenseKey;
        this.deviceId = deviceId;
    }
    protected override string RequestAPIName()
    {
        return cmd;
    }

    protected override JObject RequestJsonObject()
    {
        JObject packet = new JObject();
        packet.Add("device_id", deviceId);
        packet.Add("license_key", licenseKey);
        return packet;
    }

    protected override void HandleResponseData(JObject data, int cid, string error)
    {
        if (!string.IsNullOrEmpty(error))
        {
            // On error the listener gets null data and the error text, and the stored license data
            // stays as it was.
            CallbackToOther(null, error);
            return;
        }
        
        // license 序號有發生改變的話，更新 License.json
        if (data["license_key"] != null)
        {
            OnPreCallback(data);
        }
        CallbackToOther(data, "");
    }

    private void OnPreCallback(JObject data)
    {
        // The whole reply is deserialized, so LicenseData takes whichever of its fields the reply
        // carries.
        LicenseData newData = JsonConvert.DeserializeObject<LicenseData>(data.ToString());
        User.Instance.UpdateLicenseData(newData);
    }
   
}
