/*
 * Asks the server whether a user_id is already registered, and turns a true result into a fixed
 * error message so that a taken account reports as a failure.
 */
using Garmetor.Data;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;

public class VerifyAccount : WebRequestBase
{
    public const string cmd = "is_user_id_regied";

    private string account;

    protected override string RequestAPIName()
    {
        return cmd;
    }

    protected override JObject RequestJsonObject()
    {
        JObject json = new JObject();

        json.Add("user_id", account);

        return json;
    }

    public VerifyAccount(string account)
    {
        this.account = account;
    }

    protected override void HandleResponseData(JObject data, int cid, string error)
    {
        // The response must contain a boolean result field.
        if ((bool)data["result"])
        {
            error = "帳號已存在";
        }

        CallbackToOther(data, error);
    }
}
