/*
 * Runs one download as a queued coroutine task. Setup stores the id, URL, type and callbacks.
 * DoTask picks a local cache file or source URL, builds a UnityWebRequest of the matching kind and
 * reports progress each frame. It then writes fresh data to the cache and passes the decoded
 * result to OnFinished, or a message to OnError, and calls EndTask when it finishes. CancelTask
 * aborts the request in flight, and the cache path comes from DownloadManager's name and folder
 * helpers.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Networking;
using System;
using System.Collections.Generic;
using System.IO;

public class DownloadHandler : AsyncTaskHandler {

    public enum DownloadType
    {
        AssetBundle,
        File,
        Texture,
        Audio_MPEG,
        Audio_OGGVORBIS,
        Audio_WAV
    }

    public Action<float> OnProgress;
    public Action<string> OnError;
    public Action<object, string> OnFinished;



    private string downloadUrl;
    private DownloadType downloadType;
    private bool saveFile;
    private UnityWebRequest www;

    /// <summary>
    /// Filled by AssignHeaderDic and applied to the request just before it is sent; because
    /// Dictionary.Add is used, adding the same header name twice throws ArgumentException.
    /// </summary>
    public Dictionary<string, string> headers;

    public void AssignHeaderDic(string _headerName, string _headerValue)
    {

        if (headers == null)
            headers = new Dictionary<string, string>();

        headers.Add(_headerName, _headerValue);
    }


    public void Setup(int id, string url, DownloadType _downloadType, Action<float> _OnProgress, Action<string> _OnError,
        Action<object, string> _OnFinished, bool saveFile = true, UnityEngine.AudioType audioType = UnityEngine.AudioType.UNKNOWN)
    {

        sId = id;
        downloadUrl = DownCompat.URLFix(url);
        OnProgress = _OnProgress;
        OnError = _OnError;
        OnFinished = _OnFinished;
        downloadType = _downloadType;
        this.saveFile = saveFile;
    }
    public override IEnumerator DoTask()
    {
        if (string.IsNullOrEmpty(downloadUrl))
        {
            if (OnError != null)
                OnError("Invalid download url" + downloadUrl);
            EndTask();
            yield break;
        }

        string cacheFilePath = CacheFilePathPharser();
        bool isLoadFromCache = (saveFile && FileTools.IsFileExist(cacheFilePath)) || downloadUrl.StartsWith("file://");

        string finalDownloadUrl = UrlPharser(cacheFilePath);

        switch (downloadType) {
            case DownloadType.AssetBundle:
                www = UnityWebRequestAssetBundle.GetAssetBundle(finalDownloadUrl);
                break;
            case DownloadType.File:
                www = UnityWebRequest.Get(finalDownloadUrl);
                break;
            case DownloadType.Texture:
                www = UnityWebRequestTexture.GetTexture(finalDownloadUrl);
                break;
            case DownloadType.Audio_MPEG:
                www = UnityWebRequestMultimedia.GetAudioClip(finalDownloadUrl,UnityEngine.AudioType.MPEG);
                break;
            case DownloadType.Audio_OGGVORBIS:
                www = UnityWebRequestMultimedia.GetAudioClip(finalDownloadUrl, UnityEngine.AudioType.OGGVORBIS);
                break;
            case DownloadType.Audio_WAV:
                www = UnityWebRequestMultimedia.GetAudioClip(finalDownloadUrl, UnityEngine.AudioType.WAV);
                break;
        }

        if (headers != null)
        {
            foreach (KeyValuePair<string, string> header in headers)
            {
                www.SetRequestHeader(header.Key, header.Value);
            }
        }

        // The timeout comes from the base class, set by the manager through SetTimeout, and
        // StartTask runs before the request is sent.
        www.timeout = timeout;
        StartTask();
        www.SendWebRequest();

        // Polls once per frame, passing the 0-to-1 download progress to OnProgress until the
        // request completes.
        while (!www.isDone)
        {
            if (OnProgress != null)
                OnProgress(www.downloadProgress);
            yield return null;
        }

        if (www.result != UnityWebRequest.Result.Success)
        {
            // A timeout gets a fixed user-facing message; every other failure is logged with its
            // URL, and its error text is passed on.
            if(www.error == "Request timeout")
            {
                if (OnError != null)
                    OnError("下載時間過長");
            }
            else
            {
                Debug.Log(www.error + " " + finalDownloadUrl);
                if (OnError != null)
               
                    OnError(www.error);
            }   
        }
        else
        {
            //Caching
            if (!isLoadFromCache && (downloadType != DownloadType.AssetBundle))
            {
                //wait until file unlock
                while (FileTools.IsFileUsing(cacheFilePath))
                    yield return null;

                // Asset bundles are never written here. Other types are written to the cache path
                // whenever the data did not come from the cache, after waiting frame by frame
                // until the file is no longer in use.
                FileTools.WriteFile(www.downloadHandler.data, cacheFilePath);

            }

            switch (downloadType)
            {
                case DownloadType.AssetBundle:
                    if (OnFinished != null)
                        OnFinished(DownloadHandlerAssetBundle.GetContent(www), cacheFilePath);
                    break;
                // File downloads hand over the request itself, so the caller reads the bytes or
                // text from it.
                case DownloadType.File:
                    if (OnFinished != null)
                        OnFinished(www, cacheFilePath);
                    break;
                case DownloadType.Texture:
                    if (OnFinished != null)
                        OnFinished(DownloadHandlerTexture.GetContent(www), cacheFilePath);
                    break;
                case DownloadType.Audio_MPEG:
                case DownloadType.Audio_OGGVORBIS:
                case DownloadType.Audio_WAV:
                    if (OnFinished != null)
                        OnFinished(DownloadHandlerAudioClip.GetContent(www), cacheFilePath);
                    break;
            }    
        }
        EndTask();
    }

    public override void CancelTask()
    {
        // Aborts and disposes any request in flight before the base class ends the task.
        if(www != null)
        {
            www.Abort();
            www.Dispose();
        }
       
        base.CancelTask();
    }

    public string CacheFilePathPharser()
    {
        if (downloadUrl.StartsWith("file://"))
            return downloadUrl.Replace("file://", "");

        string fileName = DownloadManager.UrlToCacheFileName(downloadUrl);
        string cacheFilesLocation = DownloadManager.GetCacheFilesLocation();
        string cacheFilePath = cacheFilesLocation + fileName;

        if (saveFile)
        {
            if (!FileTools.IsDirectoryExist(cacheFilesLocation))
            {
                FileTools.CreateDirectory(cacheFilesLocation);
            }


            string[] downloadUrlSplit = downloadUrl.Split('.');
            if (downloadUrlSplit.Length > 0 && downloadUrlSplit[downloadUrlSplit.Length - 1].ToLower() == "mp4")
                cacheFilePath += ".mp4";
        }





        return cacheFilePath;
    }

    public string UrlPharser(string cacheFilePath)
    {
        string finalDownloadUrl = downloadUrl;
        if (saveFile)
        {
            if (downloadUrl.StartsWith("http://") || downloadUrl.StartsWith("https://"))
            {
                if (FileTools.IsFileExist(cacheFilePath))
                    finalDownloadUrl = "file://" + cacheFilePath;
            }
            else if (!downloadUrl.StartsWith("file://"))
            {
                //file in local
                finalDownloadUrl = "file://" + Application.streamingAssetsPath + Path.DirectorySeparatorChar + downloadUrl;
            }
        }
        return finalDownloadUrl;
    }
}
