/*
 * Carries out one queued request: either a plain GET that checks that a stream answers, or the
 * lookup of a video's player data. A lookup first GETs the url and returns that page if it answers
 * within 200 ms with an OK playability status. Otherwise it takes the API key from the GET's page
 * and posts one player request per entry of the configured client list. It then reports the first
 * post to finish. taskStart and taskEnd let the manager count running requests, so each branch
 * ends by calling taskEnd. When ValvovexServer.Url is set, GETs go to it with the original path
 * and query.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using UnityEngine;

public class YoutubeURLDownloadHandler
{
    public enum Method
    {
        Download,
        TestRequest 
    }

    /// <summary>
    /// The API key found by GetAPIKey is appended after "key=" when posting.
    /// </summary>
    private static string YoutubePlayerUrl => ValvovexServer.Or("https://www.youtube.com") + "/youtubei/v1/player?key=";

    //網址
    private string url;

    //方法
    private Method method;

    //成功回傳
    private Action<string> OnDown;

    //失敗回傳
    private Action<string> OnError;

    public YoutubeURLDownloadHandler(Method _method , string _url , Action<string> onDown , Action<string> onError)
    {
        url = _url;
        method = _method;
        OnDown = onDown;
        OnError = onError;
    }

    public async void SendRequest(Action taskStart , Action taskEnd)
    {
        taskStart();
        YoutubeWebService service = new YoutubeWebService();

        // A test request only asks whether the stream answers (a refused stream gives 403).
        if (method == Method.TestRequest)
        {
            try
            {
                OnDown?.Invoke(await service.Get(ValvovexServer.Url == null ? url : ValvovexServer.Url + new Uri(url).PathAndQuery, new JObject()));
            }
            catch (Exception ex)
            {
                OnError?.Invoke(ex.Message);
            }
            taskEnd();
            return;
        }

        var r = service.Get(ValvovexServer.Url == null ? url : ValvovexServer.Url + new Uri(url).PathAndQuery, new JObject());
        // The direct GET gets 200 ms. If it is slower or the result is not playable, the player
        // API posts are used instead, and the GET's page only gives their API key.
        var start  = await Task.WhenAny(r, Task.Delay(TimeSpan.FromMilliseconds(200)));

        // The page is inspected only if the GET finished successfully within the wait; a faulted
        // or unfinished GET falls through to the posts.
        if (start == r && r.Status == TaskStatus.RanToCompletion)
        {
            string data = await r;
            if (data.Contains("\"playabilityStatus\":{\"status\":\"OK\""))
            {
                OnDown?.Invoke(data);
                taskEnd();
                return;
            }
        }

        try
        {
            var dataList = GetPostData(AndroidConfig.Config, GetVideoID(url));
            
            // Awaiting r here waits for the GET even if it took longer than 200 ms. A failed GET,
            // or a page without the key (Result on a failed match throws), ends in the catch as
            // OnError.
            var apikey = GetAPIKey(await r);
            // WhenAny returns whichever post finishes first, successful or faulted; awaiting a
            // faulted one rethrows into the catch, and the other posts' results are dropped.
            var arry = await Task.WhenAny(dataList.Select(post => 
                service.Post(YoutubePlayerUrl + apikey, post.header, post.body)));
            var bestJson = await arry;
            
            
            // An empty message means playabilityStatus.status is OK; any other status text is
            // passed to OnError.
            var errorMsg = GetErrorMessage(bestJson.ToString());

            if (errorMsg == "")
            {
                OnDown?.Invoke(bestJson.ToString());
            }else
            {
                UnityEngine.Debug.Log("出錯了");
                OnError?.Invoke(errorMsg);
            }

        }
        catch (Exception ex)
        {
            OnError?.Invoke(ex.Message);
        }

        taskEnd();
    }

    private class PostData
    {
        public JObject header = new JObject();
        public JObject body = new JObject();
    }

    /// <summary>
    /// Each entry of the config's data array becomes one post: its header object is sent as request
    /// headers, and its body object becomes the context beside videoId.
    /// </summary>
    private List<PostData> GetPostData(string configData, string videoId)
    {
        List<PostData> dataList = new List<PostData>();

        foreach (JObject data in JObject.Parse(configData)["data"] as JArray)
        {
            var body = new JObject();
            body.Add("context", data["body"] as JObject);
            body.Add("videoId", videoId);

            dataList.Add(new PostData()
            {
                header = data["header"] as JObject,
                body = body
            });
        }

        return dataList;
    }

    private string GetAPIKey(string data)
    {
        var regex = new Regex("\"INNERTUBE_API_KEY\":\"([^\"]+)\"");
        return regex.Match(data).Result("$1");
    }

    /// <summary>
    /// Returns an empty string when the url has no "v=".
    /// </summary>
    private string GetVideoID(string url)
    {
        // Takes everything after the first "v=", up to the next query parameter.
        var regex = new Regex(@"(?<=v=)([^&]*)");
        return regex.Match(url).Value;
    }

    //取得錯誤訊息代碼
    private string GetErrorMessage(string data)
    {
        // Returns "" for status OK and the status text for any other status. Unparsable JSON, a
        // missing playabilityStatus or a missing status give ParserException.
        try
        {
            JToken result;
            if (!JObject.Parse(data).TryGetValue("playabilityStatus", out result))
            {
                return "ParserException";
            }
            JToken jtoken;
            if (!((JObject)result).TryGetValue("status", out jtoken))
            {
                return "ParserException";
            }
            if (jtoken.ToString() != "OK")
            {
                return jtoken.ToString();
            }
        }
        catch
        {
            return "ParserException";
        }

        return "";
    }
}
