/*
 * Downloads files straight to disk with WebClient, outside the task queue, keeping one client per
 * URL in a shared dictionary reached through the lazily created Instance. DownloadFileAsync skips
 * a URL that is already tracked when its file exists, retries failed attempts, and throws
 * NetworkException when the retries run out. CancelDownload and CancelAllDownload cancel the
 * stored clients. The cache-folder and cache-name helpers follow DownloadManager's, with slashes
 * and backslashes removed from the encoded name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using UnityEngine;

public class Downloader  {
    
    /// <summary>
    /// Keyed by the URL as passed in; a successful download leaves its entry in place, which lets a
    /// later call return early.
    /// </summary>
    Dictionary<string, WebClient> downloadTasks;
    static Downloader instance;
    public static Downloader Instance
    {
        get
        {
            if (instance == null)
                instance = new Downloader()
                {
                    downloadTasks = new Dictionary<string, WebClient>()
                };
            return instance;
        }
    }
    public async Task DownloadFileAsync(string url, string savePath, bool forceNew = false)
    {
        // A tracked URL returns at once when forceNew is false and the file is on disk; otherwise
        // the old entry is dropped so a new attempt can start.
        if (downloadTasks.ContainsKey(url))
        {
            if (!forceNew && FileTools.IsFileExist(savePath))
                return;
            else
                downloadTasks.Remove(url);
        }
        bool sending = true;
        const int maxRetryCount = 3;
        int retryCount = 0;
        while (sending)
        {
            try
            {

                // Stops if another call has registered this URL in the meantime.
                if (downloadTasks.ContainsKey(url))
                    break;

                WebClient client = new WebClient();
                // A relative url names a file shipped in StreamingAssets (the built-in resources),
                // as DownloadHandler reads it.
                string address = url.StartsWith("http://") || url.StartsWith("https://") || url.StartsWith("file://") ? url : Path.Combine(Application.streamingAssetsPath, url);
                Task task = client.DownloadFileTaskAsync(address, savePath);
                downloadTasks.Add(url, client);
                await task;
                break;
            }
            catch (Exception Ex) when (Ex is OperationCanceledException
                || (Ex is WebException && ((WebException)Ex).Status == WebExceptionStatus.RequestCanceled))
            {
                // A cancelled download ends here without another attempt.
                sending = false;
            }
            catch (Exception Ex)
            {
                retryCount++;
                downloadTasks.Remove(url);
                // With a limit of 3, a URL gets four attempts: failures one to three loop again,
                // and the fourth logs each message down the inner-exception chain and throws
                // NetworkException carrying the URL.
                if (retryCount > maxRetryCount)
                {
                    sending = false;
                    while (Ex != null)
                    {
                        LogFile.Instance.WriteLog(Ex.Message + "\nURL:" + url, true);
                        Ex = Ex.InnerException;
                    }

                    throw new NetworkException(url);
                }
            }


        }
    }
    /// <summary>
    /// Only a client that is still busy is cancelled and forgotten; an idle entry stays, so a
    /// finished download keeps counting as tracked.
    /// </summary>
    public void CancelDownload(string url)
    {
        if (downloadTasks.ContainsKey(url))
        {
            if (downloadTasks[url].IsBusy)
            {
                downloadTasks[url].CancelAsync();
                downloadTasks.Remove(url);
            }
        }
    }
    /// <summary>
    /// Cancels every stored client, busy or not, then forgets them all.
    /// </summary>
    public void CancelAllDownload()
    {
        foreach (var task in downloadTasks)
        {
            task.Value.CancelAsync();
        }
        downloadTasks.Clear();
    }



    public static string GetCacheFilesLocation()
    {
        if (!Directory.Exists(Path.Combine(Application.temporaryCachePath, "downloadsV3" + Path.DirectorySeparatorChar)))
        {
            Directory.CreateDirectory(Path.Combine(Application.temporaryCachePath, "downloadsV3" + Path.DirectorySeparatorChar));
        }
        return Path.Combine(Application.temporaryCachePath, "downloadsV3" + Path.DirectorySeparatorChar);
    }
    /// <summary>
    /// Builds a flat cache file name from the URL: the directory part and the file name are
    /// Base64-encoded separately, path separators are removed, and each part is shortened to its
    /// first and last 20 characters plus a digest of the whole part when it is 40 or more long.
    /// </summary>
    public static string UrlToCacheFileName(string inputUrl)
    {
        int subLength = 20;

        // The scheme and the S3 host are removed first, so the same object fetched by http or
        // https maps to the same name.
        string rawFileDit = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(Path.GetDirectoryName(inputUrl.Replace("http://", "").Replace("https://", "").Replace("s3-ap-northeast-1.amazonaws.com/", "")))).Replace("/","").Replace("\\","");
        string rawFileName = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(Path.GetFileName(inputUrl))).Replace("/","").Replace("\\","");



        string fileDirHead = "";
        string fileDirTail = "";
        string fileNameHead = "";
        string fileNameTail = "";
        // Example: a 60-character encoded directory keeps characters 0-19 and 40-59 and adds its
        // 32-character digest, giving 72; a 30-character one is kept whole.
        if (rawFileDit.Length >= subLength * 2)
        {
            fileDirHead = rawFileDit.Substring(0, subLength);
            fileDirTail = rawFileDit.Substring(rawFileDit.Length - subLength, subLength) + DownloadManager.FullDigest(rawFileDit);
        }
        else
        {
            fileDirHead = rawFileDit;
        }
        if (rawFileName.Length >= subLength * 2)
        {
            fileNameHead = rawFileName.Substring(0, subLength);
            fileNameTail = rawFileName.Substring(rawFileName.Length - subLength, subLength) + DownloadManager.FullDigest(rawFileName);
        }
        else
        {
            fileNameHead = rawFileName;
        }
        return fileDirHead + fileDirTail + fileNameHead + fileNameTail;
    }

}


/// <summary>
/// DownloadFileAsync uses the message constructor, passing the URL that failed.
/// </summary>
public class NetworkException : Exception
{
    public NetworkException()
    { }
    public NetworkException(string message)
        : base(message)
    { }
    public NetworkException(string message, Exception inner)
        : base(message, inner)
    { }
}
