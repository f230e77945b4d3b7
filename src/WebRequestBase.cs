/*
 * Base for JSON server requests: a subclass names the API and builds the body, Run sends it
 * through NetworkAgentJson, and the reply comes back to CallbackFromServer. Errors are turned into
 * message keys and passed straight to the callers' event. Successful replies go to the subclass's
 * HandleResponseData, which decides when to call CallbackToOther.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;

public abstract class WebRequestBase {

    public delegate void CallbackEvent(JObject data,string error);
    public event CallbackEvent OnCallback;

    /// <summary>
    /// Holds the agent's task id once the request is sent; -1 means it has not been sent yet.
    /// </summary>
    public int sid = -1;
    public bool isCancel = false;
    protected WebRequestBase() { }

    public virtual void Run(CallbackEvent callback)
    {
        // Each call adds the callback again, even when the request was cancelled beforehand and is
        // not sent.
        OnCallback += callback;
        if(!isCancel)
            DoRequest();
    }

    protected abstract string RequestAPIName();

    protected abstract JObject RequestJsonObject();

    protected virtual void DoRequest()
    {
        sid = NetworkAgentJson.Instance.SendCommand(RequestAPIName(), RequestJsonObject(), CallbackFromServer);
    }

    protected abstract void HandleResponseData(JObject data,int cid, string error); 

    void CallbackFromServer(JObject data, int cid, string error)
    {
        if (!string.IsNullOrEmpty(error))
        {
            string errorMsg = "";
            // Matched in lower case: known texts become localisation keys, the two over-max cases
            // leave an empty message, and anything else is passed on unchanged.
            switch (error.ToLower())
            {
                case "cannot resolve destination host":
                case "cannot connect to destination host":
                case "404 not found":
                     errorMsg = "Msg/Networking/ErrorConnectServer";
                    break;
                case "http/1.1 500 internal server error":
                    Debug.Log(RequestAPIName() + ": " + RequestJsonObject().ToString()+" ,Error Responce = " + error);
                    errorMsg = "Msg/Networking/InternalServerError";
                    break;
                case "400 bad request":
                    Debug.Log(RequestAPIName() + ": " + RequestJsonObject().ToString() + " ,Error Responce = " + error);
                    errorMsg = "Msg/Networking/InternalServerError";
                    break;
                case "proj_id is not existed":
                    errorMsg = "Msg/ProjectNotFound";
                    break;
                case "failed to receive data":
                    errorMsg = "Msg/Networking/ErrorReceiveData";
                    break;
                case "no user found":
                case "user_id not found":
                case "user_id not existed":
                    errorMsg = "Msg/UserNotFound";
                    break;
                case "request timeout":
                    errorMsg = "Msg/TiemOut";
                    break;
                case "over max targets":
                    break;
                case "over max fbx size":
                    break;
                default:
                    errorMsg = error;
                    break;
            }
            CallbackToOther(data, errorMsg);
            return;
        }

        HandleResponseData(data, cid, error);
    }

    protected virtual void CallbackToOther(JObject data, string error)
    {
        if (OnCallback != null)
            OnCallback(data, error);
    }

    /// <summary>
    /// Before the request is sent only the flag is set, so a later Run adds its callback but does
    /// not send.
    /// </summary>
    public void Canacel()
    {
        if (sid != -1)
            NetworkAgentJson.Instance.CancelTask(sid);
        else
            isCancel = true;
    }
}
