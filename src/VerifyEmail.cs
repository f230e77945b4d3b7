/*
 * Asks the server whether an email is already registered, and turns a true result into a fixed
 * error message before calling back.
 */
using Garmetor.Data;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;

public class VerifyEmail : WebRequestBase
{
    public const string cmd = "is_email_regied";

    private string email;

    protected override string RequestAPIName()
    {
        return cmd;
    }

    protected override JObject RequestJsonObject()
    {
        JObject json = new JObject();

        json.Add("email", email);

        return json;
    }

    public VerifyEmail(string email)
    {
        this.email = email;
    }

    protected override void HandleResponseData(JObject data, int cid, string error)
    {
        // A false result keeps the incoming error argument unchanged.
        if ((bool)data["result"])
        {
            error = "該信箱已註冊過";
        }

        CallbackToOther(data, error);
    }
}
