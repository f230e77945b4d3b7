/*
 * Starts a password login as soon as it is constructed and reports the outcome through two
 * callbacks. The constructor subscribes the given callbacks, then builds the payload from the
 * credentials, the stored session key and device details. It runs a Login request, whose response
 * handler sets up the user before this class is called back.
 */
using Garmetor.Data;
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;

public class LoginRequest
{
    public WebRequestBase requestBase;

    public Action CorrectCallbackEvent;
    public Action<string> ErrorCallbackEvent;

    public LoginRequest(string account, string password, Action correctCallback, Action<string> errorCallback, bool forceLogin)
    {
        CorrectCallbackEvent += correctCallback;
        ErrorCallbackEvent += errorCallback;
        // requestBase keeps the running request so callers can reach it after construction.
        requestBase = Login(account, password, forceLogin);
    }

    private WebRequestBase Login(string account, string password, bool forceLogin)
    {
        JObject jsonData = new JObject();
        jsonData.Add("client", "editor");
        jsonData.Add("user_id", account );
        jsonData.Add("password", password) ;
        jsonData.Add("session_key", Session.GetSessionKey());
        jsonData.Add("forced_login", forceLogin);
        jsonData.Add("brand", SystemInfo.deviceModel);
        jsonData.Add("os", SystemInfo.operatingSystem);
        jsonData.Add("device_id", SettingData.DEVICE_ID);

        Login login = new Login(jsonData);
        login.Run(new WebRequestBase.CallbackEvent(LoginCallback));

        return login;
    }

    void LoginCallback(JObject json, string error)
    {
        // A null or empty error counts as success. Any other text is handed to the error callback
        // unchanged.
        if ( string.IsNullOrEmpty( error ) )
        {
            CorrectCallback();
            return;
        }

        ErrorCallback( error );
    }

    void ErrorCallback(string msg)
    {
        if (ErrorCallbackEvent != null)
        {
            ErrorCallbackEvent(msg);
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
