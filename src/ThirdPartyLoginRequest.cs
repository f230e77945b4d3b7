/*
 * Starts a third-party login at construction and reports the outcome through a success callback
 * and an error callback that also receives the provider type. The three constructors build three
 * payloads: an access-token login, a login with an authorization code, id token and names, and an
 * OpenID login sent through a different request type. Every payload carries the device model,
 * operating system and device id, and all three route their response to the same callback
 * handling.
 */
using Garmetor.Data;
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;

public class ThirdPartyLoginRequest
{
    public WebRequestBase requestBase;

    public Action CorrectCallbackEvent;
    public Action<string, string> ErrorCallbackEvent;

    /// <summary>
    /// This is the provider label passed to the error callback; the OpenID constructor fixes it to
    /// "OpenID".
    /// </summary>
    string thirdpartyType = "";

    public ThirdPartyLoginRequest(string thirdparty, string accessToken, bool forceLogin, Action correctCallback, Action<string,string> errorCallback)
    {
        thirdpartyType = thirdparty;
        CorrectCallbackEvent += correctCallback;
        ErrorCallbackEvent += errorCallback;
        // Only this constructor stores the running request in requestBase; the other two leave it
        // unset.
        requestBase = ThirdPartyLogin(thirdparty, accessToken, forceLogin);
    }

    private WebRequestBase ThirdPartyLogin(string thirdparty, string accessToken, bool forceLogin)
    {
        JObject jsonData = new JObject();
        jsonData.Add("client", "editor");
        jsonData.Add("access_token", accessToken);
        // The stored session key is sent, or an empty string when none is recorded.
        jsonData.Add("session_key", Session.GetSessionKey());
        jsonData.Add("thirdparty", thirdparty);
        jsonData.Add("forced_login", forceLogin);
        jsonData.Add("brand", SystemInfo.deviceModel);
        jsonData.Add("os", SystemInfo.operatingSystem);
        jsonData.Add("device_id", SettingData.DEVICE_ID);

        ThirdPartyLogin login = new ThirdPartyLogin(jsonData);
        login.Run(new WebRequestBase.CallbackEvent(LoginCallback));

        return login;
    }

    public ThirdPartyLoginRequest(string thirdParty, string authCode, string idToken, string firstName, string lastName, bool forceLogin, Action correctCallback, Action<string, string> errorCallback)
    {
        thirdpartyType = thirdParty;
        CorrectCallbackEvent += correctCallback;
        ErrorCallbackEvent += errorCallback;
        ThirdPartyAppleLogin(thirdParty, authCode, idToken, firstName, lastName, forceLogin);
    }

    private void ThirdPartyAppleLogin(string thirdParty, string authCode, string idToken, string firstName, string lastName, bool forceLogin)
    {
        JObject jsonData = new JObject();
        jsonData.Add("client", "editor");
        jsonData.Add("auth_code", authCode);
        jsonData.Add("id_token", idToken);
        jsonData.Add("first_name", firstName);
        jsonData.Add("last_name", lastName);
        jsonData.Add("session_key", Session.GetSessionKey());
        jsonData.Add("thirdparty", thirdParty);
        jsonData.Add("use_apple_biometric", false);
        jsonData.Add("forced_login", forceLogin);
        jsonData.Add("brand", SystemInfo.deviceModel);
        jsonData.Add("os", SystemInfo.operatingSystem);
        jsonData.Add("device_id", SettingData.DEVICE_ID);

        ThirdPartyLogin login = new ThirdPartyLogin(jsonData);
        login.Run(new WebRequestBase.CallbackEvent(LoginCallback));
    }

    public ThirdPartyLoginRequest(string unit, string name, string gender, string birth, string email, string guid, string claimedId, string schoolId, Action correctCallback, Action<string, string> errorCallback)
    {
        thirdpartyType = "OpenID";
        CorrectCallbackEvent += correctCallback;
        ErrorCallbackEvent += errorCallback;

        // This payload uses its own field names, such as fullname and dob, and has no client,
        // session_key or forced_login entry.
        var jsonData = new JObject();
        jsonData.Add("fullname", name);
        jsonData.Add("gender", gender);
        jsonData.Add("dob", birth);
        jsonData.Add("email", email);
        jsonData.Add("guid", guid);
        jsonData.Add("claimed_id", claimedId);
        jsonData.Add("school_id", schoolId);
        jsonData.Add("brand", SystemInfo.deviceModel);
        jsonData.Add("os", SystemInfo.operatingSystem);
        jsonData.Add("device_id", SettingData.DEVICE_ID);

        // The OpenID request builds the user profile itself when the response carries a user id.
        var login = new ThirdPartyOpenIdLogin(jsonData);
        login.Run(new WebRequestBase.CallbackEvent(LoginCallback));
    }

    void LoginCallback(JObject json, string error)
    {
        // A null or empty error means success. Otherwise the error text goes to the error callback
        // together with thirdpartyType.
        if (string.IsNullOrEmpty(error))
        {
            CorrectCallback();
            return;
        }

        ErrorCallback(error);
    }

    void ErrorCallback(string msg)
    {
        if (ErrorCallbackEvent != null)
        {
            ErrorCallbackEvent(thirdpartyType, msg);
        }
    }

    void CorrectCallback()
    {
        if (CorrectCallbackEvent != null)
        {
            CorrectCallbackEvent();
        }
    }
}
