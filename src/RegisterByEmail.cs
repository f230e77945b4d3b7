/*
 * Sends the email registration request for one account, and rewrites two known server error texts
 * into fixed messages before passing the response on.
 */
using Garmetor.Data;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;

public class RegisterByEmail : WebRequestBase
{
    public const string cmd = "regi_usr_by_email";

    private string email;
    private string account;
    private string password;

    protected override string RequestAPIName()
    {
        return cmd;
    }

    protected override JObject RequestJsonObject()
    {
        JObject json = new JObject();

        json.Add("user_id", account);
        json.Add("password", password);
        json.Add("email", email);
        // name reuses the account, and the remaining profile fields are fixed values rather than
        // user input.
        json.Add("name", account);
        json.Add("gender", "others");
        json.Add("birth", "1999-01-01");
        json.Add("home_country", "CN");
        json.Add("job", "資訊及通訊傳播業");

        return json;
    }

    public RegisterByEmail(string email, string account, string password)
    {
        this.email = email;
        this.account = account;
        this.password = password;
    }

    protected override void HandleResponseData(JObject data, int cid, string error)
    {
        OnPreCallback(data);

        // Only these two exact server texts are rewritten. Any other server error leaves the
        // incoming error argument as it was, and the response data is passed on unchanged.
        if (data["error"] != null)
        {
            if (data["error"].ToString() == "this email has been registered")
            {
                // 信箱已被註冊
                error = "信箱已被註冊";
            }
            else if (data["error"].ToString() == "this user_id has been registered")
            {
                // 帳號已被使用
                error = "帳號已被使用";
            }
        }

        CallbackToOther(data, error);
    }

    private void OnPreCallback(JObject data)
    {

    }
}
