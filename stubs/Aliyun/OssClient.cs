// Stand-in for the Aliyun OSS SDK (Aliyun.OSS): a small client that stores, deletes and sets the
// access of objects over HTTP at its endpoint, path style (/<bucket>/<key>).
using System;
using System.IO;
using System.Net.Http;
using Aliyun.OSS.Common;

namespace Aliyun.OSS
{
    public enum CannedAccessControlList
    {
        PublicRead
    }

    public class OssClient
    {
        private static readonly HttpClient Http = new HttpClient();

        private readonly string endpoint;

        // An endpoint without a scheme is reached over http. The key pair is not checked by the
        // storage this client talks to, so requests go unsigned.
        public OssClient(string endpoint, string accessKeyId, string accessKeySecret)
        {
            this.endpoint = (endpoint.Contains("://") ? endpoint : "http://" + endpoint).TrimEnd('/');
        }

        public void PutObject(string bucketName, string key, string fileToUpload)
        {
            using (FileStream stream = File.OpenRead(fileToUpload))
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Put, ObjectUrl(bucketName, key));
                request.Content = new StreamContent(stream);
                Send(request);
            }
        }

        public void DeleteObject(string bucketName, string key)
        {
            Send(new HttpRequestMessage(HttpMethod.Delete, ObjectUrl(bucketName, key)));
        }

        // The object's access is set by PUT <object>?acl with the x-oss-object-acl header.
        public void SetObjectAcl(string bucketName, string key, CannedAccessControlList acl)
        {
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Put, ObjectUrl(bucketName, key) + "?acl");
            request.Headers.Add("x-oss-object-acl", "public-read");
            Send(request);
        }

        private string ObjectUrl(string bucketName, string key)
        {
            string[] parts = key.Split('/');
            for (int i = 0; i < parts.Length; i++)
            {
                parts[i] = Uri.EscapeDataString(parts[i]);
            }
            return endpoint + "/" + Uri.EscapeDataString(bucketName) + "/" + string.Join("/", parts);
        }

        // Runs on the caller's thread; an answer other than 2xx becomes an OssException.
        private void Send(HttpRequestMessage request)
        {
            using (request)
            using (HttpResponseMessage response = Http.Send(request))
            {
                if (!response.IsSuccessStatusCode)
                {
                    string body = new StreamReader(response.Content.ReadAsStream()).ReadToEnd();
                    throw new OssException(string.Format("{0} {1} answered {2} {3}: {4}",
                        request.Method, request.RequestUri, (int)response.StatusCode, response.ReasonPhrase, body));
                }
            }
        }
    }
}
