/*
 * Performs one Aliyun OSS upload or delete per instance on a background thread and reports the
 * outcome on Unity's main thread. A SetUploadConfig or SetDeleteConfig call fills the fields and
 * picks the operation; DoTask, started as a coroutine by AsyncTaskManager, then launches the
 * worker thread and returns. The worker marks the handler started and finished through StartTask
 * and EndTask, which is how the manager learns the task is done, and the callback receives a URL,
 * "succeed" or an empty string on failure.
 */
using Aliyun.OSS;
using Aliyun.OSS.Common;
using System;
using System.Collections;
using System.Threading;
using UnityEngine;
using UnityEngine.Networking;


public class AlibabaOSSHandler : AsyncTaskHandler
{
    enum TransferType
    {
        Upload,
        Delete
    }
    private TransferType transferType;

    public Action<string> callback;
    public Action<int> pregressCallback;


    private string fullFilePath;
    private string bucketName;
    private string endPoint;
    private OssClient client;
    private string localFilePath;
    private string serverFilePath;
    private string fileName;

    private Thread putObjectThread;

    public void SetUploadConfig(
        int sId,
        string bucketName,
        string endPoint,
        string localFilePath,
        string serverFilePath,
        string fileName,
        OssClient client,
        Action<string> callback,
        Action<int> pregressCallback)
    {
        this.sId = sId;
        this.bucketName = bucketName;
        this.endPoint = endPoint;
        // Forces a trailing separator so appending fileName works; on Windows "C:\data" with
        // "a.png" gives "C:\data\a.png".
        this.localFilePath = localFilePath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal) ? localFilePath : localFilePath + System.IO.Path.DirectorySeparatorChar;
        // Adds a trailing "/" unless empty or already present: "img" becomes "img/", while an
        // empty prefix stays empty so the object key is just fileName.
        this.serverFilePath = (string.IsNullOrEmpty(serverFilePath) || serverFilePath.EndsWith("/", StringComparison.Ordinal)) ? serverFilePath : serverFilePath + "/";
        this.fileName = fileName;
        this.client = client;
        this.callback = callback;
        this.pregressCallback = pregressCallback;

        transferType = TransferType.Upload;
    }

    public void SetDeleteConfig(
        int sId,
        string bucketName,
        string fullFilePath,
        OssClient client,
        Action<string> callback)
    {
        this.sId = sId;
        this.bucketName = bucketName;
        this.fullFilePath = fullFilePath;
        // The object key for the delete is rebuilt from the URL's path; see
        // GetOSSBucketDictionaryPath for a traced example.
        this.serverFilePath = GetOSSBucketDictionaryPath(fullFilePath) + "/";
        this.fileName = FileTools.GetFileNameFromURL(fullFilePath);
        this.client = client;
        this.callback = callback;

        transferType = TransferType.Delete;
    }

    /// <summary>
    /// The coroutine ends after one frame while the thread keeps running, so completion is tracked
    /// by the EndTask flag rather than by the coroutine.
    /// </summary>
    public override IEnumerator DoTask()
    {
        switch (transferType)
        {
            case TransferType.Upload:
                Upload();
                break;

            case TransferType.Delete:
                Delete();
                break;
            default:
                break;
        }

        yield return null;
    }

    private void Upload()
    {
        LogFile.Instance.WriteLog("Try Upload file to OSS " +  localFilePath + fileName, true);
        if (putObjectThread != null) putObjectThread.Abort();

        putObjectThread = new Thread(DoUpload);
        putObjectThread.Start();
    }

    private void DoUpload()
    {
        StartTask();
        string BucketFileName = serverFilePath + fileName;
        string localFile = localFilePath + fileName;
        try
        {
            client.PutObject(bucketName, BucketFileName, localFile);
            // Makes the object publicly readable so the URL built next can be fetched without
            // signing.
            client.SetObjectAcl(bucketName, BucketFileName, CannedAccessControlList.PublicRead);
            string url = string.Format("https://{0}.{1}/{2}", bucketName, endPoint, BucketFileName);
            LogFile.Instance.WriteLog("Upload file to OSS success " + url, true);
            NoticeOnMainThread(url);
        }
        catch (OssException e)
        {
            LogFile.Instance.WriteLog("Upload file from OSS error " + e.Message, true);
            NoticeOnMainThread("");
        }
        catch (Exception e)
        {
            LogFile.Instance.WriteLog("Upload file from OSS error " + e.Message, true);
            NoticeOnMainThread("");
        }
        finally
        {
            // Marks the handler finished so the manager's Update drops it and frees its slot,
            // whether or not the call succeeded.
            EndTask();
            putObjectThread.Abort();
        }
    }

    private void Delete()
    {
        LogFile.Instance.WriteLog("Try Delete file from OSS " + fullFilePath, true);
        if (putObjectThread != null) putObjectThread.Abort();

        putObjectThread = new Thread(DoDelete);
        putObjectThread.Start();
    }

    private void DoDelete()
    {
        string BucketFileName = serverFilePath + fileName;

        StartTask();
        try
        {
            client.DeleteObject(bucketName, BucketFileName);
            LogFile.Instance.WriteLog("Delete file from OSS success " + fullFilePath, true);
            NoticeOnMainThread("succeed");
        }
        catch (OssException e)
        {
            LogFile.Instance.WriteLog("Delete file from OSS error " + e.Message, true);
            NoticeOnMainThread("");
        }
        catch (Exception e)
        {
            LogFile.Instance.WriteLog("Delete file from OSS error " + e.Message, true);
            NoticeOnMainThread("");
        }
        finally
        {
            EndTask();
            putObjectThread.Abort();
        }
    }

    /// <summary>
    /// Callbacks are queued onto Unity's main thread, since the worker thread must not touch most
    /// Unity APIs.
    /// </summary>
    private void NoticeOnMainThread(string msg)
    {
        UnityMainThreadDispatcher.Instance().Enqueue(() => {
            callback?.Invoke(msg);
        });
    }

    private static string GetOSSBucketDictionaryPath(string url)
    {
        Uri uri = new Uri(url);
        string appname = uri.LocalPath.Split('/')[1];
        int index = uri.LocalPath.IndexOf(appname, StringComparison.Ordinal);
        string ossBucketDictionaryPath = uri.LocalPath.Substring(index);
        string file = FileTools.GetFileNameFromURL(url);
        return ossBucketDictionaryPath.Replace("/" + file, "");
    }

}
