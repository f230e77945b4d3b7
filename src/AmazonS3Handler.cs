/*
 * Uploads a local file to an S3 bucket or deletes an object from one, and reports the outcome
 * through a string callback. A caller first runs SetUploadConfig or SetDeleteConfig, which store
 * the bucket, client, key parts and callbacks and pick the transfer type. DoTask, a coroutine,
 * then starts the matching request and polls its Task once per frame until it completes. Results
 * reach the callback through NoticeOnMainThread: a public object URL or "succeed" on success, an
 * empty string on upload failure or cancellation, and a status-plus-URL text for a rejected
 * delete. UpdateAsync and DeleteAsync send the same requests with await and return the string
 * instead of calling back.
 */
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Amazon;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Transfer;
using UnityEngine;

public class AmazonS3Handler : AsyncTaskHandler
{
    /// <summary>
    /// Selects which branch DoTask runs; set by SetUploadConfig, SetDeleteConfig, UpdateAsync or
    /// DeleteAsync.
    /// </summary>
    private enum TransferType
    {
        Upload,
        Delete
    }
    
    private TransferType transferType;

    public System.Action<string> callback;
    /// <summary>
    /// Receives the upload's PercentDone values; only Upload raises it, and SetDeleteConfig leaves
    /// it untouched.
    /// </summary>
    public System.Action<int> pregressCallback;

    /// <summary>
    /// Set only by SetDeleteConfig and used only in the message for a delete that returns an
    /// unexpected status.
    /// </summary>
    private string fullFilePath;
    
    private string bucketName;
    /// <summary>
    /// Only SetUploadConfig sets this; UploadResult reads its SystemName to build the public URL.
    /// </summary>
    private RegionEndpoint region;
    private IAmazonS3 client;

    private string localFilePath;
    /// <summary>
    /// Object key prefix that, when non-empty, ends with '/', so serverFilePath + fileName forms
    /// the key: 'models/' + 'a.png' gives 'models/a.png'.
    /// </summary>
    private string serverFilePath;
    private string fileName;

    private Task<PutObjectResponse> uploadTask;
    private Task<DeleteObjectResponse> deleteTask;
    
    public void SetUploadConfig(int sId, string bucketName, RegionEndpoint region, string localFilePath, string serverFilePath, string fileName, IAmazonS3 client, System.Action<string> callback, System.Action<int> pregressCallback)
    {
        this.sId = sId;
        
        this.bucketName = bucketName;
        this.region = region;
        // Guarantees a trailing directory separator so localFilePath + fileName in Upload is a
        // full path; with '/' as separator, 'data' becomes 'data/'.
        this.localFilePath = localFilePath.EndsWith(Path.DirectorySeparatorChar.ToString(), System.StringComparison.CurrentCultureIgnoreCase) ? localFilePath : localFilePath + Path.DirectorySeparatorChar;
        
        // Null or empty stays as is, putting the object at the bucket root under its bare file
        // name; 'models' becomes 'models/'.
        if (string.IsNullOrEmpty(serverFilePath) || serverFilePath.EndsWith("/", System.StringComparison.CurrentCultureIgnoreCase))
        {
            this.serverFilePath = serverFilePath;
        }
        else
        {
            this.serverFilePath = serverFilePath + "/";
        }
        
        this.fileName = fileName;
        this.client = client;

        this.callback = callback;
        this.pregressCallback = pregressCallback;
        
        transferType = TransferType.Upload;
    }

    public void SetDeleteConfig(int sId, string bucketName, string fullFilePath, IAmazonS3 client, System.Action<string> callback)
    {
        this.sId = sId;
        
        this.bucketName = bucketName;
        this.fullFilePath = fullFilePath;

        // An object directly under the bucket yields an empty dir, so the key prefix stays empty.
        string dir = GetS3BucketDictionaryPath(fullFilePath);
        serverFilePath = string.IsNullOrEmpty(dir) ? "" : dir + "/";
        fileName = fullFilePath.GetFileNameFromURL();

        this.client = client;

        this.callback = callback;
        
        transferType = TransferType.Delete;
    }

    public override IEnumerator DoTask()
    {
        switch (transferType)
        {
            case TransferType.Upload:
                Upload();
                // Polls once per frame instead of blocking, so the frame loop keeps running while
                // the request is in flight.
                while (!uploadTask.IsCompleted)
                {
                    yield return null;
                }
                // Faulted and Canceled tasks both take the else branch and report an empty string.
                if (uploadTask.Status == TaskStatus.RanToCompletion)
                {
                    // UploadResult handles cancellation and the HTTP status and calls EndTask
                    // itself.
                    UploadResult(uploadTask.Result);
                }
                else
                {
                    Debug.LogError(uploadTask.Exception);
                    NoticeOnMainThread("");
                    EndTask();
                }
                break;
            case TransferType.Delete:
                Delete();
                while (!deleteTask.IsCompleted)
                {
                    yield return null;
                }
                // A request that did not complete reports an empty string; a completed one is
                // judged by its status code.
                if (deleteTask.Status != TaskStatus.RanToCompletion)
                {
                    Debug.LogError(deleteTask.Exception);
                    NoticeOnMainThread("");
                }
                else if (deleteTask.Result.HttpStatusCode == System.Net.HttpStatusCode.OK || deleteTask.Result.HttpStatusCode == System.Net.HttpStatusCode.NoContent)
                {
                    // Both 200 and 204 count as a successful delete.
                    NoticeOnMainThread("succeed");
                }
                else
                {
                    NoticeOnMainThread(deleteTask.Result.HttpStatusCode + " " + fullFilePath);
                }
                // EndTask runs for all three delete outcomes, after the callback message has been
                // queued.
                EndTask();
                break;
        }

        // Upload and Delete start their request; the coroutine waits across frames until it finishes.
        yield return null;
    }

    private void Upload()
    {
        // Opened read-only with FileShare.Read, so other readers can still open the file during
        // the upload.
        FileStream file = new FileStream(localFilePath + fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
            
        PutObjectRequest request = new PutObjectRequest()
        {
            BucketName = bucketName,
            Key = serverFilePath + fileName,
            InputStream = file,
            CannedACL = S3CannedACL.PublicRead
        };
        // The SDK raises this progress event during the transfer; each PercentDone value is queued
        // through UnityMainThreadDispatcher instead of invoking pregressCallback inside the event
        // handler.
        request.StreamTransferProgress += (sender, args) =>
        {
            UnityMainThreadDispatcher.Instance().Enqueue(() =>
            {
                pregressCallback(args.PercentDone);
            });
        };
        
        StartTask();
        // DoTask waits for this request across frames and then handles its result.
        uploadTask = client.PutObjectAsync(request);
    }

    /// <summary>
    /// Awaitable upload that takes the paths as given, without adding separators, so callers pass
    /// localFilePath and serverFilePath with their trailing separators. It returns the public URL
    /// for status 200 and an empty string otherwise; no callback, progress or cancel check is
    /// involved.
    /// </summary>
    public async Task<string> UpdateAsync(string bucketName, RegionEndpoint region, string localFilePath, string serverFilePath, string fileName, IAmazonS3 client)
    {
        transferType = TransferType.Upload;
        
        FileStream file = new FileStream(localFilePath + fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
            
        PutObjectRequest request = new PutObjectRequest()
        {
            BucketName = bucketName,
            Key = serverFilePath + fileName,
            InputStream = file,
            CannedACL = S3CannedACL.PublicRead
        };

        PutObjectResponse response = await client.PutObjectAsync(request);

        if (response.HttpStatusCode == System.Net.HttpStatusCode.OK)
        {
            // Same URL format as UploadResult; Task.FromResult already holds the value, so the
            // await returns it at once.
            return await Task.FromResult(string.Format(ValvovexServer.Or("https://s3-{0}.amazonaws.com") + "/{1}/{2}", region.SystemName, bucketName, serverFilePath + fileName));
        }
        else
        {
            return await Task.FromResult("");
        }
    }
    
    private void UploadResult(PutObjectResponse responseObj)
    {
        // A cancel seen after the upload finished reports an empty string and deletes the object
        // just written; that delete is not awaited, so its outcome is never checked.
        if (IsCancelTask)
        {
            NoticeOnMainThread("");
            
            DeleteObjectRequest deleteRequest = new DeleteObjectRequest()
            {
                BucketName = bucketName,
                Key = serverFilePath + fileName
            };

            client.DeleteObjectAsync(deleteRequest);
        }
        else
        {
            if (responseObj.HttpStatusCode == System.Net.HttpStatusCode.OK)
            {
                // The placeholders take region SystemName, bucket and key in that order, e.g.
                // 'us-east-1', 'b' and 'models/a.png'.
                string res = string.Format(ValvovexServer.Or("https://s3-{0}.amazonaws.com") + "/{1}/{2}", region.SystemName, bucketName, serverFilePath + fileName);
                NoticeOnMainThread(res);
            }
            else
            {
                Debug.LogError(responseObj.HttpStatusCode);
                NoticeOnMainThread("");
            }
        }
        
        // Runs after every branch, including the cancel path.
        EndTask();
    }
    
    private void Delete()
    {
        StartTask();
        // DoTask waits for this request, reports its outcome to the callback and ends the task.
        deleteTask = client.DeleteObjectAsync(bucketName, serverFilePath + fileName);
    }

    /// <summary>
    /// Derives the key prefix and file name from the URL as SetDeleteConfig does, stores them on
    /// the instance, and returns "succeed" for 200 or 204, otherwise the status code followed by
    /// the URL.
    /// </summary>
    public async Task<string> DeleteAsync(string bucketName, string fullFilePath, IAmazonS3 client)
    {
        string dir = GetS3BucketDictionaryPath(fullFilePath);
        serverFilePath = string.IsNullOrEmpty(dir) ? "" : dir + "/";
        fileName = fullFilePath.GetFileNameFromURL();

        transferType = TransferType.Delete;
        
        var response = await client.DeleteObjectAsync(bucketName, serverFilePath + fileName);

        if (response.HttpStatusCode == System.Net.HttpStatusCode.OK || response.HttpStatusCode == System.Net.HttpStatusCode.NoContent)
        {
            return await Task.FromResult("succeed");
        }
        else
        {
            return await Task.FromResult(response.HttpStatusCode + " " + fullFilePath);
        }
    }
    
    /// <summary>
    /// The callback field is read when the queued action runs rather than when it is queued; if it
    /// is null then, the message is dropped.
    /// </summary>
    private void NoticeOnMainThread(string msg)
    {
        UnityMainThreadDispatcher.Instance().Enqueue(() =>
        {
            if (callback != null)
            {
                callback(msg);
            }
        });
    }

    private static string GetS3BucketDictionaryPath(string url)
    {
        System.Uri url_ = new System.Uri(url);
        string tmp = url_.LocalPath.Split('/')[2];
        var index = url_.LocalPath.IndexOf(tmp, System.StringComparison.CurrentCultureIgnoreCase);
        var str = url_.LocalPath.Substring(index);

        var fileName = url.GetFileNameFromURL();
        var path = str == fileName ? "" : str.Replace("/" + fileName, "");
        return path;
    }
}
