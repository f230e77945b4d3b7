/*
 * Sends JSON commands to the Valvovex server over HTTP POST and returns the parsed JSON reply.
 * SetUp must run first to fill baseURL; each request wraps the caller's parameters in an envelope
 * with fixed cid and ver fields.
 */
using System;
using System.Text;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using UnityEngine;



public class WebService : MonoBehaviour,IWebService
{
    public const string RELEASE_SERVER_SITE = "https://release-server.example/Valvovex";
    public const string TEST_SERVER_SITE = "https://test-server.example/Valvovex";

    public const int REQUEST_TIMEOUT_SEC = 30;

    private string baseURL = "";

    /// <summary>
    /// One static HttpClient shared by all instances, so connections are reused across requests.
    /// </summary>
    private static readonly HttpClient client = new HttpClient();

    public void SetUp()
    {
        baseURL = ValvovexServer.Or(RELEASE_SERVER_SITE, "/Valvovex");
    }

    public async Task<JObject> SendCommand(string cmd,JObject parameters)
    {
        string jsonResponse;
        JObject postData = new JObject
        {
            { "cid", "0" },
            { "ver", "3.5.4.0" },
            { "data",parameters},
        };

        string url = baseURL + "/" + cmd;
        

        using (HttpContent jsonContent = new StringContent(postData.ToString(), Encoding.UTF8, "application/json"))
        using (HttpResponseMessage response = await client.PostAsync(url, jsonContent))
        {
            Debug.LogFormat("<color=#FFBFFF>[{0}]</color>: {1}", cmd, postData.ToString());
            response.EnsureSuccessStatusCode();
            // EnsureSuccessStatusCode already throws for non-2xx codes; this check also rejects
            // other 2xx codes such as 204.
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
                throw new HttpRequestException("Only accept 200 result");

            
            jsonResponse = await response.Content.ReadAsStringAsync();

            IEnumerable<string> values;
            if (response.Headers.TryGetValues("X-Trace-Id", out values))
            {
                values.First();
            }

            // Parsing runs on the thread pool; JObject.Parse throws if the body is not a JSON
            // object.
            return await Task<JObject>.Factory.StartNew(() =>
            {
                Debug.LogFormat("<color=green>[{0}]\n</color>id : {1} ", cmd, jsonResponse);
               

                return JObject.Parse(jsonResponse);
            });
        }
    }

    public void Dispose()
    {
        Destroy(this);
    }
}
