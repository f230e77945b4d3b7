/*
 * Reads and writes the session key on the first stored login record.
 */
using Garmetor.Data;
using Newtonsoft.Json.Linq;

public static class Session
{
    static public string GetSessionKey()
    {
        string sessionKey = GetLoginData().session_key;
        // A null session key comes back as an empty string, so request payloads always get a
        // string.
        if (string.IsNullOrEmpty(sessionKey))
        {
            return "";
        }

        return sessionKey;
    }

    static public void RecordSession( string session )
    {
        LoginData loginData = DataStorage.Instance.LoginData.GetAllData()[0] as LoginData;
        loginData.session_key = session;
    }

    static private LoginData GetLoginData()
    {
        LoginData loginData = DataStorage.Instance.LoginData.GetAllData()[0] as LoginData;
        return loginData;
    }
}
