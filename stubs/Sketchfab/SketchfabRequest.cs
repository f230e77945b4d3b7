// Stand-in for the Sketchfab for Unity plugin (Sketchfab): SketchfabRequest, one call to the
// Sketchfab web API (a GET, with headers, or a form POST) and the callbacks that get its answer.
using System;
using System.Collections.Generic;
using UnityEngine.Networking;

namespace Sketchfab
{
    public class SketchfabRequest
    {
        private readonly string url;
        private readonly List<IMultipartFormSection> form;
        private readonly Dictionary<string, string> headers;
        private Action<string> textCallback;
        private Action<byte[]> dataCallback;
        private Action<string> failedCallback;
        private Action<float> progressCallback;

        public SketchfabRequest(string url)
        {
            this.url = url;
        }

        // Sent as a multipart/form-data POST.
        public SketchfabRequest(string url, List<IMultipartFormSection> form)
        {
            this.url = url;
            this.form = form;
        }

        public SketchfabRequest(string url, Dictionary<string, string> headers)
        {
            this.url = url;
            this.headers = headers;
        }

        // Gets the answer's body as text.
        public void setCallback(Action<string> callback)
        {
            textCallback = callback;
        }

        // Gets the answer's body as bytes.
        public void setCallback(Action<byte[]> callback)
        {
            dataCallback = callback;
        }

        // Gets the body of a failed answer as text.
        public void setFailedCallback(Action<string> callback)
        {
            failedCallback = callback;
        }

        public void setProgressCallback(Action<float> callback)
        {
            progressCallback = callback;
        }

        internal UnityWebRequest CreateWebRequest()
        {
            UnityWebRequest www = form != null ? UnityWebRequest.Post(url, form) : UnityWebRequest.Get(url);
            if (headers != null)
            {
                foreach (KeyValuePair<string, string> header in headers)
                {
                    www.SetRequestHeader(header.Key, header.Value);
                }
            }
            return www;
        }

        internal void ReportProgress(float progress)
        {
            if (progressCallback != null)
            {
                progressCallback(progress);
            }
        }

        internal void ReportSuccess(DownloadHandler answer)
        {
            if (textCallback != null)
            {
                textCallback(answer.text);
            }
            if (dataCallback != null)
            {
                dataCallback(answer.data);
            }
        }

        internal void ReportFailure(string answer)
        {
            if (failedCallback != null)
            {
                failedCallback(answer);
            }
        }
    }
}
