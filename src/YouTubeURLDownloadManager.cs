/*
 * Runs network requests one at a time. DownloadRequest and TestRequest only enqueue a handler; a
 * polling loop started by the constructor dequeues the next one every 100 ms while fewer than
 * MAXCOUNT are running. The running count moves through the handler's start and end callbacks.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

public class YoutubeURLDownloadManager
{
    private static YoutubeURLDownloadManager instance;

    public static YoutubeURLDownloadManager Instance
    {
        get { 
            if(instance == null)
            {
                instance = new YoutubeURLDownloadManager();
            }
            return instance; 
        }
        private set { }
    }

    public Queue<YoutubeURLDownloadHandler> queue;

    /// <summary>
    /// With 1, a queued request starts only after the running one has called its end callback.
    /// </summary>
    public const int MAXCOUNT = 1;

    public int currentCount;

    public YoutubeURLDownloadManager()
    {
        currentCount = 0;
        queue = new Queue<YoutubeURLDownloadHandler>();
        UpdateStatus();
    }

    //Download 下載
    public void DownloadRequest(string url , Action<string> onDown , Action<string> onError)
    {
        YoutubeURLDownloadHandler handler = 
            new YoutubeURLDownloadHandler(YoutubeURLDownloadHandler.Method.Download, url, onDown, onError );

        queue.Enqueue(handler);
    }

    //檢驗
    public void TestRequest(string url, Action<string> onDown, Action<string> onError)
    {
        YoutubeURLDownloadHandler handler =
            new YoutubeURLDownloadHandler(YoutubeURLDownloadHandler.Method.TestRequest, url, onDown, onError);

        queue.Enqueue(handler);
    }

    //更新下載狀態
    public async void UpdateStatus()
    {
        if(currentCount < MAXCOUNT)
        {
            if(queue.Count > 0)
            {
                // SendRequest calls the start callback synchronously, so currentCount is raised
                // before this pass ends.
                queue.Dequeue().SendRequest(() => 
                {
                    currentCount++;
                }, () =>
                {
                    currentCount--;
                });
            }
        }

        // The loop never ends; as an async void method, each call returns to its caller at this
        // await.
        await Task.Delay(100);
        UpdateStatus();
    }
}
