/*
 * Singleton Unity component that turns upload and delete requests into AlibabaOSSHandler tasks and
 * hands them to the AsyncTaskManager base, which runs a limited number at once and queues the
 * rest. Each request returns a task id that works with the base class's cancel and status queries,
 * and results arrive through the caller's callback. All handlers share one lazily created
 * OssClient built from the endpoint and key fields.
 */
using Aliyun.OSS;
using System;
using UnityEngine;
using System.Threading.Tasks;

public class AlibabaOSS : AsyncTaskManager<AlibabaOSSHandler>, ICloudService
{

    public static AlibabaOSS Instance { get; private set; }

    private OssClient _client;

    public string endpoint = "oss-cn-beijing.aliyuncs.com";
    public string access_key_id = "YOUR_ACCESS_KEY_ID";
    public string access_key_secret = "YOUR_ACCESS_KEY_SECRET";



    public string bucketName = "sample-bucket";

    private AlibabaOSS() { }

    /// <summary>
    /// Runs from the base Awake; the first instance becomes Instance and any later copy destroys
    /// its whole GameObject.
    /// </summary>
    protected override void InitProps()
    {
        base.InitProps();
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }
    }
    public int UploadFile(string localFilePath, string serverFilePath, string fileName, Action<string> callback, Action<int> pregressCallback)
    {
        // Read before AddToTaskQueue increments taskIndex, so the returned id equals the handler's
        // SId.
        int sid = taskIndex;
        AlibabaOSSHandler handler = GetHandler();
        handler.SetUploadConfig(
            sId: sid,
            bucketName: bucketName,
            endPoint: endpoint,
            localFilePath: localFilePath,
            serverFilePath: serverFilePath,
            fileName: fileName,
            client: Client,
            callback,
            pregressCallback
            );
        handler.SetTimeout(taskTimeout);
        AddToTaskQueue(handler);

        return sid;
    }
    public async Task<string> UploadFileAsync(string localFilePath, string serverFilePath, string fileName)
    {
        return await Task.FromResult("") ;
    }
    public async Task<string> DeleteFileAsync(string fullFilePath)
    {
        return await Task.FromResult("");
    }
    public int DeleteFile(string fullFilePath, Action<string> callback)
    {
        int sid = taskIndex;
        AlibabaOSSHandler handler = GetHandler();
        handler.SetDeleteConfig(
            sId: sid,
            bucketName: bucketName,
            fullFilePath: fullFilePath,
            client: Client,
            callback);
        handler.SetTimeout(taskTimeout);
        AddToTaskQueue(handler);
        return sid;
    }

    /// <summary>
    /// Built on first access from the current field values; later edits to endpoint or keys do not
    /// reach the cached client.
    /// </summary>
    private OssClient Client
    {
        get
        {
            if (_client == null)
            {
                _client = new OssClient(endpoint, access_key_id, access_key_secret);
            }
            return _client;
        }
    }

    public void Dispose()
    {
        Destroy(this);
    }
}
