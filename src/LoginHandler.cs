/*
 * Holds shared helpers for login flows. They raise the success and error events, build a key from
 * a timestamp followed by generated characters, and read or write the encrypted login record file
 * at the setting's login data path.
 */
using Garmetor.Data;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class LoginHandler 
{
    public delegate void ResultEvent(JObject jsonData);

    public event ResultEvent CorrectCallbackEvent;
    public event ResultEvent ErrorCallbackEvent;

    public static string LoginDataFilePath
    {
        get
        {
            return SettingData.LOGIN_DATA_PATH;
        }
    }

    protected void ErrorCallback(JObject jsonData)
    {
        if (ErrorCallbackEvent != null)
        {
            ErrorCallbackEvent(jsonData);
        }
    }

    protected void CorrectCallback(JObject jsonData)
    {
        if (CorrectCallbackEvent != null )
        {
            CorrectCallbackEvent(jsonData);
        }
    }

    protected string GetSessionKey()
    {
        // The timestamp is cast to int before formatting, so any fraction is dropped. The
        // generated characters are appended after it.
        string sessionKey = ((int)MeasuresTools.UnixTimestamp()).ToString();
        string rand = MeasuresTools.GenerateRandomStringViaNumber(10);
        return sessionKey + rand;
    }

    static public JObject ReadRecord() { 
        // The decrypted file content is wrapped in a new JObject.
        return new JObject(ValvovexEncryption.DecrypContentFromFile(LoginDataFilePath)); 
    } 
    static public void WriteRecord(JObject jsonData) 
    { 
        string jsonString = jsonData.ToString(); 
        // The completion callback is empty, so callers get no notice when the write finishes.
        ValvovexEncryption.EncrypContentAsFile(LoginDataFilePath, jsonString, () => 
        { 
        }); 
    }
}
