/*
 * Turns a video address into playable video and audio stream urls and hands them to a callback set
 * by the caller. For an online address, the url is normalised by the phraser and the lookup is
 * queued on the shared YoutubeURLDownloadManager. The returned player data is then searched for
 * streams at the chosen quality, and the video stream is probed with a test request. Only then
 * does the callback fire, with both urls and a duration read from the stream url. Failures of the
 * download, the stream search or the probe go through RetryDownloadYoutubeVideo, which repeats the
 * whole lookup up to a limit and then raises the error callback. Setup must run first because it
 * creates the phraser that the instance methods use.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using YoutubeLight;

public class VideoDownloader
{
    //目前清晰度要求
    public UrlVideoQuality videoQuality;

    //是否為VR影片
    public bool is360;
    
    //目前為重測第幾次
    private int currentRetryTime = 0;

    //最大重測次數 超過要求重新setup
    private int retryTimeUntilToRequestFromServer = 4;


    //判斷是否為youtube影片
    private bool isYoutubeUrl = true;

    /// <summary>
    /// Created by Setup and null until then, so SetUpOnlineVideoUrl and GetstartPlayTime depend on
    /// Setup having run.
    /// </summary>
    public YoutubeUrlPhraser urlPhraser;

    /// <summary>
    /// Rebuilt in each successful download callback and passed to the phraser's stream search.
    /// </summary>
    private DownloadUrlResponse downloadYoutubeUrlResponse;

    /// <summary>
    /// Player data wrapper for the phraser; it starts invalid with code 0, and DownloadYoutubeUrl
    /// fills it as a valid 200 response.
    /// </summary>
    public class DownloadUrlResponse
    {
        public string data;
        public bool isValid;
        public long httpCode;

        public DownloadUrlResponse()
        {
            data = null;
            isValid = false;
            httpCode = 0;
        }
    }

    /// <summary>
    /// Each value maps by the same name onto the phraser's VideoQuallity level in
    /// DownloadYoutubeUrl.
    /// </summary>
    public enum UrlVideoQuality
    {
        LOW,
        HD,
        FULLHD,
        UHD1440,
        UHD2160,
        UHD4320
    }


    public VideoDownloader(UrlVideoQuality quality, bool _is360)
    {
        videoQuality = quality;
        is360 = _is360;
    }



    /// <summary>
    /// The callback runs synchronously inside SetUpYoutubeUrlPhraser, so it runs before
    /// isYoutubeUrl and currentRetryTime are reset on the next lines.
    /// </summary>
    public void Setup(Action callback)
    {
        SetUpYoutubeUrlPhraser(callback);
        isYoutubeUrl = true;
        currentRetryTime = 0;
    }

    private void SetUpYoutubeUrlPhraser(Action callback)
    {
        urlPhraser = new YoutubeUrlPhraser();
        callback();
    }


    public int GetstartPlayTime(string url)
    {
        return urlPhraser.GetStartPlayTime(url);
    }


    /// <summary>
    /// Stored by the latest SetUp...Url call so a retry can reuse them; a later call replaces them
    /// for any retry still pending.
    /// </summary>
    private Action<string, string, float> UrlDownLoadCallback;
    private Action ErrorCallback;


    /// <summary>
    /// With the limit at 4, the first three calls raise the counter to 1, 2 and 3 and each restarts
    /// the lookup; the fourth call logs and raises ErrorCallback. Only Setup resets the counter, so
    /// a later url starts from the count already reached.
    /// </summary>
    public void RetryDownloadYoutubeVideo(string url)
    {
        currentRetryTime++;
        if (currentRetryTime < retryTimeUntilToRequestFromServer)
        {
            SetUpOnlineVideoUrl(url, UrlDownLoadCallback, ErrorCallback);
        }
        else
        {
            UnityEngine.Debug.Log("讀取失敗");
            ErrorCallback?.Invoke();
        }
    }

    /// <summary>
    /// A local path is passed through as both the video and the audio url with duration 0; nothing
    /// is downloaded or probed.
    /// </summary>
    public void SetUpLoaclVideoUrl(string url, Action<string, string, float> callback, Action errorCallback)
    {
        UrlDownLoadCallback = callback;
        ErrorCallback = errorCallback;
        UrlDownLoadCallback?.Invoke(url, url , 0);
    }


    public void SetUpOnlineVideoUrl(string url , Action<string , string , float> callback, Action errorCallback)
    {
        UrlDownLoadCallback = callback;
        ErrorCallback = errorCallback;
        string node = null;
        //如果是Youtube
        if (isYoutubeUrl)
        {
            // The standard url is normalised again; if TryNormalizeYoutubeUrl fails, nothing is
            // queued and neither callback fires.
            node = urlPhraser.GetStanderYoutubeUrl(url);
            if (urlPhraser.TryNormalizeYoutubeUrl(node, out node))
            {
                DownloadYoutubeUrl(node);
            }
        }
    }

    //取得Youtube Url 資訊
    private void DownloadYoutubeUrl(string url)
    {
        // The request waits in the manager's queue, so these callbacks run later, when the handler
        // finishes.
        YoutubeURLDownloadManager.Instance.DownloadRequest(url, (data) =>
        {
            downloadYoutubeUrlResponse = new()
            {
                httpCode = 200,
                isValid = true,
                data = data
            };
            // Starting level is FULLHD for 360 video and LOW otherwise; each defined
            // UrlVideoQuality then sets the level of the same name.
            VideoQuallity level = is360 ? VideoQuallity.FULLHD : VideoQuallity.LOW;
            switch (videoQuality)
            {
                case UrlVideoQuality.LOW:
                    level = VideoQuallity.LOW;
                    break;
                case UrlVideoQuality.HD:
                    level = VideoQuallity.HD;
                    break;
                case UrlVideoQuality.FULLHD:
                    level = VideoQuallity.FULLHD;
                    break;
                case UrlVideoQuality.UHD1440:
                    level = VideoQuallity.UHD1440;
                    break;
                case UrlVideoQuality.UHD2160:
                    level = VideoQuallity.UHD2160;
                    break;
                case UrlVideoQuality.UHD4320:
                    level = VideoQuallity.UHD4320;
                    break;
            }
            // The phraser yields video and audio urls for the level; its failure callback retries
            // the lookup from the normalised url.
            urlPhraser.SearchTargetUrl(downloadYoutubeUrlResponse, level, is360, (videoUrl, audioUrl) =>
            {   
                //測試有無403錯誤
                TestURL403ERROR(videoUrl , () =>
                {
                    // Reached only after the video url answered a test GET; an empty video url
                    // keeps the duration at 0.
                    float vidduration = 0.0f;

                    if (!string.IsNullOrEmpty(videoUrl))
                    {
                        vidduration = GetVideoDuration(videoUrl);
                    }

                    UrlDownLoadCallback?.Invoke(videoUrl, audioUrl , vidduration);

                }, () => {

                    UnityEngine.Debug.Log("ERROR 403");
                    // A refused stream restarts the whole lookup, not just the probe, and counts
                    // toward the retry limit.
                    RetryDownloadYoutubeVideo(url);
                });
               

            }, () => {
                
                UnityEngine.Debug.Log("重新嘗試");
                RetryDownloadYoutubeVideo(url);
            });

        }, (msg) => {

            UnityEngine.Debug.Log("重新嘗試");
            RetryDownloadYoutubeVideo(url);

        });
    }


    //測試影像有無錯誤
    private void TestURL403ERROR(string url , Action successCallback , Action errorCallback)
    {
        // The probe is queued like a download, so it waits behind other requests; the response
        // body is ignored.
        YoutubeURLDownloadManager.Instance.TestRequest(url, (data) => {

            successCallback.Invoke();

        }, (msg) => {

            errorCallback.Invoke();

        });
    }

    //取得影強時間
    public float GetVideoDuration(string url)
    {
        // Reads the dur query value as seconds. For "...&dur=212.5&x=1", startIndex moves past the
        // 5 characters of "&dur=", the next "&" is 5 characters on, and "212.5" parses to 212.5.
        // With no later "&", the value runs to the end of the url. A dur that is the first
        // parameter, after "?", is not found and gives 0.
        var dur = "&dur=";
        var startIndex = url.IndexOf(dur);
        if (startIndex < 0)
        {
            return 0.0f;
        }
        startIndex = startIndex + 5;

        var stopIndex = url.Substring(startIndex).IndexOf("&");
        if (stopIndex < 0)
        {
            stopIndex = url.Length - startIndex;
        }
        // The invariant culture keeps "." as the decimal point; text that is not a number makes
        // float.Parse throw.
        return float.Parse(url.Substring(startIndex, stopIndex), CultureInfo.InvariantCulture);
    }

    public static string GetYoutubeImageUrl(string url)
    {
        // Medium-quality thumbnail on the default server; an unrecognised address gives a null id,
        // which string.Format writes as an empty segment.
        return GetYoutubeImageUrl(GetYoutubeVideoID(url), "i.ytimg.com", "mqdefault", false);
    }

    //取得影片ID
    public static string GetYoutubeVideoID(string uri)
    {
        // A domain entry matches when it contains the parsed authority as a substring, after which
        // the regex must still find an id.
        var youtubedomains = new[]
          {
                "youtube.com",
                "www.youtube.com",
                "youtu.be",
                "www.youtu.be",
            };

        var regex = new Regex(@"(?:.+?)?(?:\/v\/|watch\/|\?v=|\&v=|youtu\.be\/|\/v=|^youtu\.be\/)([a-zA-Z0-9_-]{11})+",
                              RegexOptions.IgnoreCase);

        try
        {
            // UriBuilder accepts addresses without a scheme; any parse exception falls into the
            // empty catch and the method returns null.
            var host = new System.UriBuilder(uri).Uri.Authority.ToLower();

            for (var i = 0; i < youtubedomains.Length; i++)
            {
                // ReSharper disable once PossibleNullReferenceException
                if (youtubedomains[i].Contains(host))
                {
                    var match = regex.Match(uri.ToString());
                    if (match.Success)
                    {
                        return match.Groups[1].Value;
                    }
                }
            }
        }
        catch 
        {

        }

        return null;
    }

    //取得影片縮圖網址
    public static string GetYoutubeImageUrl(string videoId, string server = "i.ytimg.com", string type = "",
        bool getWebp = false)
    {
        var extension = ".jpg";
        var basename = "vi";
        if (getWebp)
        {
            extension = ".webp";
            basename = "vi_webp";
        }
        if (ValvovexServer.Url != null)
        {
            return string.Format("{0}/{3}/{1}/{2}{4}", ValvovexServer.Url, videoId, type, basename, extension);
        }

        if (type == "mqdefault")
        {
            return string.Format("https://{0}/{3}/{1}/{2}{4}", server, videoId, type, basename, extension);
        }

        if (type == "hqdefault")
        {
            return string.Format("https://{0}/{3}/{1}/{2}{4}", server, videoId, type, basename, extension);
        }

        if (type == "sddefault")
        {
            return string.Format("https://{0}/{3}/{1}/{2}{4}", server, videoId, type, basename, extension);
        }

        if (type == "maxresdefault")
        {
            return string.Format("https://{0}/{3}/{1}/{2}{4}", server, videoId, type, basename, extension);
        }

        return string.Format("https://{0}/{3}/{1}/{2}{4}", server, videoId, type, basename, extension);
    }

}
