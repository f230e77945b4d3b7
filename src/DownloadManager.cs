/*
 * Queues DownloadHandler tasks through the AsyncTaskManager base and keeps one live instance,
 * destroying the GameObject of any later duplicate. It also provides the cache-name and
 * cache-folder helpers that DownloadHandler uses to decide where each download is stored.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.IO;

public class DownloadManager : AsyncTaskManager<DownloadHandler> {

    public static DownloadManager Instance
    {
        get
        {
            return instance;
        }
    }

    static DownloadManager instance;

    protected override void InitProps()
    {
        base.InitProps();

        if (instance == null)
            instance = this;
        else if (instance != this)
            Destroy(gameObject);
    }

    public int Download(string downloadUrl, DownloadHandler.DownloadType downloadType, System.Action<float> OnProgress, 
        System.Action<string> OnError, System.Action<object, string> OnFinished, bool saveFile = true, UnityEngine.AudioType audioType = UnityEngine.AudioType.MPEG
        , System.Collections.Generic.Dictionary<string, string> headers = null)
    {
        // The id is the base class's taskIndex, read before queueing; it is returned to the caller
        // and is what CancelDownload expects.
        int taskId = taskIndex;

        DownloadHandler handler = GetHandler();
        handler.Setup (taskId,downloadUrl,downloadType,OnProgress,OnError, OnFinished,saveFile,audioType);
        handler.SetTimeout(taskTimeout);

        // Headers are copied one by one into the handler's own dictionary.
        if(headers != null)
        {
            foreach (System.Collections.Generic.KeyValuePair<string, string> header in headers)
            {
                handler.AssignHeaderDic(header.Key, header.Value);
            }
        }

        AddToTaskQueue (handler);


        return taskId;
    }

    /// <summary>
    /// Strips the scheme and the S3 host, then Base64-encodes the directory part and the file name
    /// separately. A part of 40 or more characters keeps its first and last 20 plus its
    /// 32-character digest, so 40 becomes 72, while a 39-character part is kept whole.
    /// </summary>
    public static string UrlToCacheFileName(string inputUrl)
    {
        int subLength = 20;
        string rawFileDit = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(Path.GetDirectoryName(inputUrl.Replace("http://", "").Replace("https://", "").Replace("s3-ap-northeast-1.amazonaws.com/", ""))));
        string rawFileName = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(Path.GetFileName(inputUrl)));
        string fileDirHead = "";
        string fileDirTail = "";
        string fileNameHead = "";
        string fileNameTail = "";
        if (rawFileDit.Length >= subLength * 2)
        {
            fileDirHead = rawFileDit.Substring(0, subLength);
            fileDirTail = rawFileDit.Substring(rawFileDit.Length - subLength, subLength) + FullDigest(rawFileDit);
        }
        else
        {
            fileDirHead = rawFileDit;
        }
        if (rawFileName.Length >= subLength * 2)
        {
            fileNameHead = rawFileName.Substring(0, subLength);
            fileNameTail = rawFileName.Substring(rawFileName.Length - subLength, subLength) + FullDigest(rawFileName);
        }
        else
        {
            fileNameHead = rawFileName;
        }
        return fileDirHead + fileDirTail + fileNameHead + fileNameTail;
    }

    /// <summary>
    /// Returns the MD5 of the UTF-8 text as 32 uppercase hex digits, with the dashes from
    /// BitConverter removed.
    /// </summary>
    public static string FullDigest(string value)
    {
        using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
        {
            byte[] hash = md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(value));
            return System.BitConverter.ToString(hash).Replace("-", "");
        }
    }
    /// <summary>
    /// Creates the downloadsV3 folder under Unity's temporary cache path if needed and returns it
    /// with a trailing separator, so a file name can be appended directly.
    /// </summary>
    public static string GetCacheFilesLocation()
    {
        if (!Directory.Exists(Path.Combine(Application.temporaryCachePath, "downloadsV3" + Path.DirectorySeparatorChar)))
        {
            Directory.CreateDirectory(Path.Combine(Application.temporaryCachePath, "downloadsV3" + Path.DirectorySeparatorChar));
        }
        return Path.Combine(Application.temporaryCachePath, "downloadsV3" + Path.DirectorySeparatorChar);
    }

    public void CancelDownload(int idx)
    {
        CancelTask(idx);
    }
}
