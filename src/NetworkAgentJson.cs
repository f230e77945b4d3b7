/*
 * Sends JSON commands to the API server as coroutines, hands each reply to a callback, and tracks
 * running requests so they can be cancelled. SendCommand numbers each request with an increasing
 * cid, starts DoRequest and records the coroutine in taskList. DoRequest wraps the payload in a
 * cid/ver/data envelope and posts it to ServerSite plus the command. When the reply arrives it
 * removes itself from taskList and invokes the callback with data, cid and error text. Logging
 * goes to the console in debug mode and always to LogFile, with command codes turned into display
 * labels by NetWorkCmdConvertor.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Text;
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Garmetor.Data;

public class NetworkAgentJson : MonoBehaviour
{
    public const string RELEASE_SERVER_SITE = "https://release-api.example/Valvovex";
    public const string TEST_SERVER_SITE = "https://test-api.example/Valvovex";
    public const string LOCAL_SERVER_SITE = "http://localhost:8081/Valvovex";

    public const int REQUEST_TIMEOUT_SEC = 0;

    /// <summary>
    /// Next request id; it starts at 0 and only grows, so ids are not reused within one agent's
    /// lifetime.
    /// </summary>
    private int cid;
    /// <summary>
    /// Base URL for every command; set in Awake and replaceable through AssignServerSite.
    /// </summary>
    private string ServerSite;
    public static NetworkAgentJson Instance { get; private set; }
    /// <summary>
    /// Maps each in-flight request's cid to its coroutine; an entry leaves when its reply arrives
    /// or it is cancelled.
    /// </summary>
    public Dictionary<int, Coroutine> taskList = new Dictionary<int, Coroutine>();


    public int SendCommand(string cmd, JObject data, Action<JObject, int, string> callback)
    {
        // The request starts with the current cid. The value returned is that same key stored in
        // taskList, so CancelTask with that value targets this request.
        Coroutine sCoroutine = StartCoroutine(DoRequest(cid, cmd, data, callback));
        // StartCoroutine runs DoRequest only up to its first yield, which is the web request, so
        // DoRequest's Remove always comes after this Add. With cid 5, the request is stored under
        // 5, cid becomes 6 and 5 is returned.
        taskList.Add(cid, sCoroutine);
        cid++;

        return cid - 1;
    }
    // 產生網路連線以執行傳送與接收工作
    private IEnumerator DoRequest(int cid, string cmd, JObject data, Action<JObject, int, string> callback)
    {
        var jsonData = new JObject();

        // The server gets cid as a string in the envelope, with the caller's payload nested under
        // data.
        jsonData.Add("cid", cid.ToString());
        jsonData.Add("ver", "3.5.4.0");
        jsonData.Add("data", data);

        // 訊息加入 Log 前先先用 JObject 更準確
        JObject jObjectlogMsg = (JObject) jsonData.DeepClone();
        // Only the logged copy loses password; the body sent from jsonData still carries it.
        JObject logData = jObjectlogMsg["data"] as JObject;
        if (logData != null)
        {
            logData.Remove("password");
        }
        LogRequest(cmd, jObjectlogMsg.ToString());

        // cmd is appended after one slash, so 'Editor/login_edu' adds two path segments to
        // ServerSite.
        var url = ServerSite + "/" + cmd;

        var uploader = new UploadHandlerRaw(Encoding.UTF8.GetBytes(jsonData.ToString()));
        uploader.contentType = "application/json; charset=utf-8";
        DownloadHandlerBuffer downloader = new DownloadHandlerBuffer();

        using (UnityWebRequest request = UnityWebRequest.PostWwwForm(url, "POST"))
        {
            // PostWwwForm creates its own upload handler; it is disposed before the raw JSON
            // uploader replaces it.
            request.uploadHandler.Dispose();
            request.uploadHandler = uploader;
            request.downloadHandler = downloader;
            // A timeout of 0 means UnityWebRequest applies no timeout, so the request lasts until
            // the connection itself finishes or fails.
            request.timeout = REQUEST_TIMEOUT_SEC;

            request.SetRequestHeader("Content-Type", "application/json");
            request.SetRequestHeader("Accept", "application/json");

            request.disposeUploadHandlerOnDispose = true;
            request.disposeDownloadHandlerOnDispose = true;

            yield return request.SendWebRequest();

            var xTraceID = request.GetResponseHeader("X-Trace-Id");

            // Removed as soon as the reply arrives, so a later CancelTask for this cid finds
            // nothing and returns quietly.
            taskList.Remove(cid);

            // HTTP codes of 400 and above count as ProtocolError; both error kinds reach the
            // callback as null data, the local cid and request.error.
            if (request.result == UnityWebRequest.Result.ConnectionError ||
                request.result == UnityWebRequest.Result.ProtocolError)
            {
                LogError(cmd, request.error, xTraceID);
                string errorMsg = request.error;
                request.Dispose();
                downloader.Dispose();
                callback?.Invoke(null, cid, errorMsg);
            }
            else if (request.responseCode == 200) // HTTP_OK
            {
                // The body must be a JSON object with cid and error keys; the callback gets the
                // server's cid rather than the local one, and the error value as text.
                var chars = Encoding.UTF8.GetString(request.downloadHandler.data);
                LogResult(cmd, chars, xTraceID);
                var msgObj = JObject.Parse(chars);
                int recvCid = (int) msgObj["cid"];
                JObject data_ = (JObject) msgObj["data"];
                string error_ = msgObj["error"].ToString();
                request.Dispose();
                downloader.Dispose();
                callback?.Invoke(data_, recvCid, error_);
            }
            else
            {
                // Any other result, such as a 2xx or 3xx code other than 200, reaches the callback
                // as null data with the code in the message.
                string msg_ = "Http problems, response code: " + request.responseCode;
                LogError(cmd, msg_, xTraceID);
                request.Dispose();
                downloader.Dispose();
                callback?.Invoke(null, cid, msg_);
            }
        }
    }
    private void Awake()
    {
        // A disabled agent never registers as Instance and never gets a ServerSite.
        if (!enabled)
        {
            return;
        }

        if (Instance != null)
        {
            Debug.LogError("NetworkAgent.Instance duplicate, destroy this one");
            // Destroy takes effect later, so disabling first keeps this duplicate inactive until
            // then.
            enabled = false;
            Destroy(this);
            return;
        }
        ServerSite = ValvovexServer.Or(RELEASE_SERVER_SITE, "/Valvovex");
        Instance = this;
    }
    private void OnDestroy()
    {
        // Clears the singleton only when this is the registered instance, so a rejected duplicate
        // leaves the live instance in place.
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public bool IsReleaseServer()
    {
        // Exact string comparison: any other base URL, even the release one with a trailing slash,
        // counts as not release.
        return ServerSite == RELEASE_SERVER_SITE;
    }
    public void CancelAllTask()
    {
        // Stopped coroutines never reach their callback, so callers of cancelled commands get no
        // reply at all.
        foreach (KeyValuePair<int, Coroutine> sKeyPair in taskList)
        {
            StopCoroutine(sKeyPair.Value);
        }
        taskList.Clear();
    }
    public void CancelTask(int sid)
    {
        // -1 is rejected with an error log; ids that already finished or were cancelled are
        // ignored.
        if (sid == -1)
        {
            Debug.LogError("Try Cancel Invalid Task");
            return;
        }
        if (taskList.ContainsKey(sid))
        {
            StopCoroutine(taskList[sid]);
            taskList.Remove(sid);
        }
    }

    public void AssignServerSite(string url)
    {
        ServerSite = url;
    }
    
    private void LogRequest(string cmd, string msg) 
    {
        // The message body appears only on the console in debug mode; the log file gets the
        // translated command name only.
        if (HyperComment.Instance.debugMode == true) {
            Debug.LogFormat("<color=#FFBFFF>[{0}]</color>: {1}", cmd, msg);
        }
        // 排序功能
        if (cmd == "update_user_resource_sort")
        {
            LogFile.Instance.WriteLog("請求 API " + NetWorkCmdConvertor.CmdConvertor(cmd) + ": 排序表內容隱藏", true);
        }
        else
        {
            LogFile.Instance.WriteLog("請求 API " + NetWorkCmdConvertor.CmdConvertor(cmd), true);
        }
    }

    private void LogResult(string cmd, string msg, string xTraceID) 
    {
        if (HyperComment.Instance.debugMode == true) {
            Debug.LogFormat("<color=green>[{0}]\n</color>id : {2}\n{1} ", cmd, msg, xTraceID);
        }
        // The log file records the trace id but not the response body.
        LogFile.Instance.WriteLog("收到 API " + NetWorkCmdConvertor.CmdConvertor(cmd)+ " \n" + xTraceID , true);
    }

    private void LogError(string cmd, string msg, string xTraceID) 
    {
        // Outside debug mode the console line omits the error text, while the log file always gets
        // the label, trace id and message.
        if (HyperComment.Instance.debugMode == true) {
            Debug.LogFormat("<color=red>[{0}]\n</color>id : {2}\nerror: {1}", cmd, msg, xTraceID);
        }   else {
            Debug.LogFormat("[{0}]\nid : {1}\nerror", NetWorkCmdConvertor.CmdConvertor(cmd), xTraceID);
        }
        LogFile.Instance.WriteLog("[錯誤] API " + NetWorkCmdConvertor.CmdConvertor(cmd)+ "\n" + xTraceID + "\n" + msg, true);
    }
}

/// <summary>
/// Maps API command codes to the display labels used in logs; every request, result and error log
/// line looks its command up here.
/// </summary>
public static class NetWorkCmdConvertor
{
    public static string CmdConvertor(string cmdCode)
    {
        return ConvertCmd(cmdCode);
    }

    /// <summary>
    /// 將 API 字串轉譯成遊戲內稱呼
    /// </summary>
    private static string ConvertCmd(string cmdCode)
    {
        // Matching is exact and case-sensitive, and cmdCode is reused to hold the label that is
        // returned.
        switch (cmdCode)
        {
            // 新增類
            case "add_ar_proj":
                cmdCode = "新增AR專案";
                break;
            case "add_arslam_proj":
                cmdCode = "新增AR_SLAM專案";
                break;
            case "add_vr_proj":
                cmdCode = "新增VR專案";
                break;
            case "add_online_res_to_usr":
                cmdCode = "下載線上素材到使用者帳號";
                break;
            case "add_online_res_template_to_usr":
                cmdCode = "下載樣板素材到使用者帳號";
                break;
            case "check_update":
                cmdCode = "檢查版本更新狀況";
                break;
            case "get_whats_new":
                cmdCode = "取得公告內容";
                break;
            // 刪除類
            case "del_ar_proj":
                cmdCode = "刪除AR專案";
                break;
            case "del_arslam_proj":
                cmdCode = "刪除AR_SLAM專案";
                break;
            case "del_vr_proj":
                cmdCode = "刪除VR專案";
                break;
            // 取得類
            case "get_editor_config":
                cmdCode = "載入編輯器資訊";
                break;
            case "get_online_res":
                cmdCode = "取得線上素材";
                break;
            case "get_pay_info":
                cmdCode = "取得用戶付費資料";
                break;
            case "get_res":
                cmdCode = "取得用戶擁有素材";
                break;
            case "get_img_targets":
                cmdCode = "取得用戶擁有辨識圖";
                break;
            case "get_usr_online_res":
                cmdCode = "取得用戶擁有線上素材";
                break;
            case "get_local_resource":
                cmdCode = "取得用戶擁有本地素材";
                break;
            case "get_default_resource":
                cmdCode = "取得預設素材";
                break;
            case "get_ar_projs":
                cmdCode = "取得用戶擁有之所有AR專案";
                break;
            case "get_arslam_projs":
                cmdCode = "取得用戶擁有之所有AR_SLAM專案";
                break;
            case "get_vr_projs":
                cmdCode = "取得用戶擁有之所有VR專案";
                break;
            case "get_ar_proj_scene":
                cmdCode = "取得該AR專案場景內容";
                break;
            case "get_arslam_proj_scene":
                cmdCode = "取得該AR_SLAM專案場景內容";
                break;
            case "get_vr_proj_scene":
                cmdCode = "取得該VR專案場景內容";
                break;
            case "bind_e_lice":
                cmdCode = "綁定序號";
                break;
            case "get_binded_e_lice":
                cmdCode = "取得綁定序號資料";
                break;
            case "unbind_e_lice":
                cmdCode = "解除綁定序號";
                break;
            case "get_message":
                cmdCode = "取得私人訊息";
                break;
            case "read_message":
                cmdCode = "讀取私人訊息確認";
                break;
            case "usr_publish_proj":
                cmdCode = "發布專案";
                break;
            case "usr_unpublish_proj":
                cmdCode = "下架專案";
                break;
            case "del_user_resource_sort":
                cmdCode = "刪除用戶排序表";
                break;
            case "get_user_resource_sort":
                cmdCode = "取得用戶排序表";
                break;
            case "update_user_resource_sort":
                cmdCode = "更新用戶排序表";
                break;
            case "get_usr_publish_projs":
                cmdCode = "取得用戶發布所有專案";
                break;
            // 更新類
            case "upde_ar_proj":
                cmdCode = "更新AR專案";
                break;
            case "upde_arslam_proj":
                cmdCode = "更新AR_SLAM專案";
                break;
            case "upde_vr_proj":
                cmdCode = "更新VR專案";
                break;
            // 登入相關類
            case "add_img_target_via_client":
                cmdCode = "新增辨識圖";
                break;
            case "check_session":
                cmdCode = "檢查登入狀況";
                break;
            case "login":
                cmdCode = "登入";
                break;
            // login_thirdparty and xr_openid share one label, as do edu_login and Editor/login_edu
            // further down.
            case "login_thirdparty":
                case "xr_openid":
                cmdCode = "第三方登入";
                break;
            case "logout":
                cmdCode = "登出";
                break;
            case "upde_usr_info_by_user_id":
                cmdCode = "更新用戶資料";
                break;
            case "add_res":
                cmdCode = "新增素材";
                break;
            case "del_img_target":
                cmdCode = "移除辨識圖";
                break;
            case "del_res":
                cmdCode = "移除個人素材";
                break;
            case "del_usr_online_res":
                cmdCode = "移除線上素材";
                break;
            case "get_user_agreement":
                cmdCode = "取得用戶協議";
                break;
            case "get_online_res_detail":
                cmdCode = "取得線上素材詳細資訊";
                break;
            case "feel_to_online_res":
                cmdCode = "喜歡該線上素材";
                break;
            case "unfeel_to_online_res":
                cmdCode = "取消喜歡該線上素材";
                break;
            case "add_project_log":
                cmdCode = "數據分析";
                break;
            case "is_email_regied":
                cmdCode = "檢查信箱是否存在";
                break;
            case "is_user_id_regied":
                cmdCode = "檢查帳號是否存在";
                break;
            case "regi_usr_by_email":
                cmdCode = "註冊";
                break;
            case "get_img_target_template":
                cmdCode = "取得樣板辨識圖";
                break;
            case "get_resource_template":
                cmdCode = "取得樣板素材";
                break;
            case "edu_login":
                cmdCode = "教育版登入";
                break;
            case "del_user":
                cmdCode = "刪除帳號";
                break;
            case "get_friend":
                cmdCode = "搜尋用戶";
                break;
            case "Editor/login_edu":
                cmdCode = "教育版登入";
                break;
            default:
                // An unknown code logs this error on every lookup, so each request with an
                // unlisted command adds at least one such entry.
                Debug.LogError("Undefine Command Name");
                cmdCode = "未定義";
                break;
        }

        return cmdCode;
    }
}
