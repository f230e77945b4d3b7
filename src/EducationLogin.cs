/*
 * Logs in to the education service by sending the account, password and school ID through an added
 * EditorAuth component. On success it turns the reply into a ThirdPartyUserInfo and raises
 * GetUserCallback; on failure it raises GetUserErrorCallback.
 */
using UnityEngine;
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class EducationLogin : MonoBehaviour, IThirdPartyLogin<ThirdPartyUserInfo>
{
    public string partyName 
    {
        get
        {
            return "education";
        }
    }

    public event Action<ThirdPartyUserInfo> GetUserCallback;

    public event Action<string> GetUserErrorCallback;

    public void Login(string account, string password, string school_id)
    {
        // Each call adds another EditorAuth component to this GameObject.
        EditorAuth editorAuth = gameObject.AddComponent<EditorAuth>();

        JObject data = new JObject();
        data.Add("account", account);
        data.Add("password", password);
        data.Add("school_id", school_id);

        editorAuth.Run(data, (JObject json, string errorMsg) =>
        {
            Debug.Log(json != null ? "Education login response received" : errorMsg);

            // EditorAuth gives an empty message only along with the inner "data" object, so json
            // is non-null here, and missing fields get fixed fallback text.
            if (string.IsNullOrEmpty(errorMsg))
            {
                ThirdPartyUserInfo userInfo = new ThirdPartyUserInfo
                {
                    thirdParty = "education",
                    accessToken = json["token"] != null ? json["token"].ToString() : "該用戶無token",
                    userId = json["edu_user_id"] != null ? json["edu_user_id"].ToString() : "該用戶無ID",
                    userEmail = account,
                    userName = json["user_name"] != null ? json["user_name"].ToString() : "該用戶無用戶名",
                };

                // Both events are raised without a null check, so subscribe to them before calling
                // Login.
                GetUserCallback(userInfo);
            }
            else
            {
                // The server's own error text is not passed on here.
                GetUserErrorCallback("Education Failed");
            }
        });
    }

    public JObject GetSchoolIDList()
    {
        return new JObject();
    }

    
}
