// Stand-in for the Unity engine (UnityEngine.Networking): UnityWebRequest, which does real HTTP
// through HttpClient on a background task (file:// URLs and plain paths are read from disk).
// The request's fields fill in when the transfer ends, as Unity's native transfer does; the
// operation returned by SendWebRequest finishes (and raises completed) on the frame pump.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError
        }

        private static readonly HttpClient Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        private readonly Dictionary<string, string> requestHeaders =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> responseHeaders =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private UnityWebRequestAsyncOperation operation;
        private CancellationTokenSource cancellation;
        private volatile bool done;
        private volatile bool aborted;
        private bool disposed;
        private long receivedBytes;
        private long expectedBytes = -1;
        private long code;
        private Result outcome = Result.InProgress;
        private string errorText;

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url;
            this.method = method;
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public string url { get; set; }

        public Uri uri
        {
            get { return new Uri(url); }
        }

        public string method { get; set; }

        // Seconds; 0 means no timeout.
        public int timeout { get; set; }

        public UploadHandler uploadHandler { get; set; }

        public DownloadHandler downloadHandler { get; set; }

        public bool disposeUploadHandlerOnDispose { get; set; } = true;

        public bool disposeDownloadHandlerOnDispose { get; set; } = true;

        public bool isDone
        {
            get { return done; }
        }

        public long responseCode
        {
            get { return Interlocked.Read(ref code); }
        }

        public Result result
        {
            get { return done ? outcome : Result.InProgress; }
        }

        public string error
        {
            get { return done ? errorText : null; }
        }

        public float downloadProgress
        {
            get
            {
                if (done)
                {
                    return 1f;
                }
                long expected = Interlocked.Read(ref expectedBytes);
                return expected > 0 ? (float)Interlocked.Read(ref receivedBytes) / expected : 0f;
            }
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, "GET", new DownloadHandlerBuffer(), null);
        }

        // The form text is URL-encoded and sent as application/x-www-form-urlencoded.
        public static UnityWebRequest PostWwwForm(string uri, string form)
        {
            UploadHandlerRaw upload = new UploadHandlerRaw(Encoding.UTF8.GetBytes(EscapeURL(form)));
            upload.contentType = "application/x-www-form-urlencoded";
            return new UnityWebRequest(uri, "POST", new DownloadHandlerBuffer(), upload);
        }

        // The sections are sent as multipart/form-data.
        public static UnityWebRequest Post(string uri, List<IMultipartFormSection> multipartFormSections)
        {
            string boundary = "----UnityFormBoundary" + Guid.NewGuid().ToString("N");
            MemoryStream body = new MemoryStream();
            foreach (IMultipartFormSection section in multipartFormSections)
            {
                StringBuilder head = new StringBuilder();
                head.Append("--").Append(boundary).Append("\r\n");
                head.Append("Content-Disposition: form-data; name=\"").Append(section.sectionName).Append('"');
                if (section.fileName != null)
                {
                    head.Append("; filename=\"").Append(section.fileName).Append('"');
                }
                head.Append("\r\n");
                if (section.contentType != null)
                {
                    head.Append("Content-Type: ").Append(section.contentType).Append("\r\n");
                }
                head.Append("\r\n");
                byte[] headBytes = Encoding.UTF8.GetBytes(head.ToString());
                body.Write(headBytes, 0, headBytes.Length);
                body.Write(section.sectionData, 0, section.sectionData.Length);
                body.Write(Encoding.ASCII.GetBytes("\r\n"), 0, 2);
            }
            byte[] tail = Encoding.ASCII.GetBytes("--" + boundary + "--\r\n");
            body.Write(tail, 0, tail.Length);
            UploadHandlerRaw upload = new UploadHandlerRaw(body.ToArray());
            upload.contentType = "multipart/form-data; boundary=" + boundary;
            return new UnityWebRequest(uri, "POST", new DownloadHandlerBuffer(), upload);
        }

        public static string EscapeURL(string s)
        {
            return WebUtility.UrlEncode(s);
        }

        public static string UnEscapeURL(string s)
        {
            return WebUtility.UrlDecode(s);
        }

        /// <summary>
        /// Unlike Unity, nothing is checked here: Unity throws on a null or empty name and on a
        /// call after SendWebRequest. In this stub, a header set after sending is stored but never
        /// reaches the message that was already built.
        /// </summary>
        public void SetRequestHeader(string name, string value)
        {
            requestHeaders[name] = value;
        }

        // Null when the answer had no such header (or has not come yet).
        public string GetResponseHeader(string name)
        {
            if (!done)
            {
                return null;
            }
            string value;
            return responseHeaders.TryGetValue(name, out value) ? value : null;
        }

        /// <summary>
        /// Unity throws if a request is sent a second time. This stub has no such check: it starts
        /// a new transfer with a new operation and cancellation source.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            operation = new UnityWebRequestAsyncOperation(this);
            cancellation = new CancellationTokenSource();
            if (timeout > 0)
            {
                cancellation.CancelAfter(TimeSpan.FromSeconds(timeout));
            }
            DownloadHandler download = downloadHandler;
            string localPath = LocalPath(url);
            if (localPath != null)
            {
                Task.Run(() => ReadFile(localPath, download));
            }
            else
            {
                HttpRequestMessage message;
                try
                {
                    message = BuildMessage();
                }
                catch (UriFormatException)
                {
                    Finish(Result.ConnectionError, "Malformed URL");
                    return operation;
                }
                Task.Run(() => Transfer(message, download, cancellation.Token));
            }
            return operation;
        }

        // Ends a request in progress; it finishes with the error "Request aborted".
        public void Abort()
        {
            if (cancellation != null && !done)
            {
                aborted = true;
                cancellation.Cancel();
            }
        }

        public void Dispose()
        {
            if (disposed)
            {
                return;
            }
            disposed = true;
            Abort();
            if (disposeUploadHandlerOnDispose && uploadHandler != null)
            {
                uploadHandler.Dispose();
            }
            if (disposeDownloadHandlerOnDispose && downloadHandler != null)
            {
                downloadHandler.Dispose();
            }
        }

        // The file path of a file:// URL or of a plain absolute path; null for a network URL.
        private static string LocalPath(string url)
        {
            if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                string path = url.Substring("file://".Length);
                return File.Exists(path) ? path : Uri.UnescapeDataString(path);
            }
            return Path.IsPathRooted(url) && !url.Contains("://") ? url : null;
        }

        // Built on the calling thread, so later changes to the request do not reach this transfer.
        private HttpRequestMessage BuildMessage()
        {
            HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(method), url);
            string contentType = null;
            if (uploadHandler != null)
            {
                message.Content = new ByteArrayContent(uploadHandler.data ?? new byte[0]);
                contentType = uploadHandler.contentType ?? "application/octet-stream";
            }
            foreach (KeyValuePair<string, string> header in requestHeaders)
            {
                if (string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                {
                    contentType = header.Value;
                }
                else if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value) && message.Content != null)
                {
                    message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }
            if (message.Content != null && contentType != null)
            {
                message.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
            }
            return message;
        }

        private async Task Transfer(HttpRequestMessage message, DownloadHandler download, CancellationToken token)
        {
            try
            {
                using (message)
                using (HttpResponseMessage response = await Client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, token))
                {
                    foreach (KeyValuePair<string, IEnumerable<string>> header in response.Headers)
                    {
                        responseHeaders[header.Key] = string.Join(", ", header.Value);
                    }
                    foreach (KeyValuePair<string, IEnumerable<string>> header in response.Content.Headers)
                    {
                        responseHeaders[header.Key] = string.Join(", ", header.Value);
                    }
                    Interlocked.Exchange(ref expectedBytes, response.Content.Headers.ContentLength ?? -1);
                    Interlocked.Exchange(ref code, (long)response.StatusCode);
                    using (Stream stream = await response.Content.ReadAsStreamAsync(token))
                    {
                        byte[] buffer = new byte[81920];
                        int read;
                        while ((read = await stream.ReadAsync(buffer, 0, buffer.Length, token)) > 0)
                        {
                            if (download != null)
                            {
                                download.ReceiveData(buffer, read);
                            }
                            Interlocked.Add(ref receivedBytes, read);
                        }
                    }
                    if ((int)response.StatusCode >= 400)
                    {
                        Finish(Result.ProtocolError, string.Format("HTTP/{0} {1} {2}",
                            response.Version, (int)response.StatusCode, response.ReasonPhrase));
                    }
                    else
                    {
                        Finish(Result.Success, null);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                Finish(Result.ConnectionError, aborted ? "Request aborted" : "Request timeout");
            }
            catch (HttpRequestException e)
            {
                Finish(Result.ConnectionError, e.HttpRequestError == HttpRequestError.NameResolutionError
                    ? "Cannot resolve destination host"
                    : "Cannot connect to destination host");
            }
            catch (Exception e)
            {
                Finish(Result.ConnectionError, e.Message);
            }
        }

        private void ReadFile(string path, DownloadHandler download)
        {
            try
            {
                byte[] bytes = File.ReadAllBytes(path);
                Interlocked.Exchange(ref expectedBytes, bytes.Length);
                if (download != null)
                {
                    download.ReceiveData(bytes, bytes.Length);
                }
                Interlocked.Exchange(ref receivedBytes, bytes.Length);
                Interlocked.Exchange(ref code, 200);
                Finish(Result.Success, null);
            }
            catch (Exception)
            {
                Finish(Result.ConnectionError, "Cannot connect to destination host");
            }
        }

        // The request's fields are set before isDone turns true; the operation finishes on the pump.
        private void Finish(Result finalResult, string finalError)
        {
            outcome = finalResult;
            errorText = finalError;
            done = true;
            UnityWebRequestAsyncOperation finished = operation;
            FramePump.Post(() => finished.SetDone());
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest webRequest)
        {
            this.webRequest = webRequest;
        }

        public UnityWebRequest webRequest { get; }
    }
}
