// Stand-in for the Sketchfab for Unity plugin (Sketchfab): SketchfabAPI, a request queue that sends
// each registered SketchfabRequest through UnityWebRequest and, from its Update, hands the answer
// to the request's callbacks.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Sketchfab
{
    public class SketchfabAPI
    {
        private readonly Queue<SketchfabRequest> waiting = new Queue<SketchfabRequest>();
        private readonly List<KeyValuePair<SketchfabRequest, UnityWebRequest>> running =
            new List<KeyValuePair<SketchfabRequest, UnityWebRequest>>();

        public void registerRequest(SketchfabRequest request)
        {
            waiting.Enqueue(request);
        }

        // Sends the requests registered since the last call, reports the progress of those in
        // flight and hands the finished ones to their callbacks.
        public void Update()
        {
            while (waiting.Count > 0)
            {
                SketchfabRequest request = waiting.Dequeue();
                UnityWebRequest www = request.CreateWebRequest();
                www.SendWebRequest();
                running.Add(new KeyValuePair<SketchfabRequest, UnityWebRequest>(request, www));
            }
            for (int i = 0; i < running.Count; i++)
            {
                SketchfabRequest request = running[i].Key;
                UnityWebRequest www = running[i].Value;
                if (!www.isDone)
                {
                    request.ReportProgress(www.downloadProgress);
                    continue;
                }
                running.RemoveAt(i);
                i--;
                using (www)
                {
                    if (www.result == UnityWebRequest.Result.Success)
                    {
                        request.ReportProgress(1f);
                        request.ReportSuccess(www.downloadHandler);
                    }
                    else
                    {
                        Debug.LogWarning("Sketchfab request failed: " + www.url + " " + www.error);
                        request.ReportFailure(www.downloadHandler.text);
                    }
                }
            }
        }
    }
}
