using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Networking;


namespace YoutubeLight
{
    public class YoutubeUrlPhraser
    {
        private const string RateBypassFlag = "ratebypass";
        public const string SignatureQuery = "signature";
        public string decryptedVideoUrlResult = "";
        public string decryptedAudioUrlResult = "";
        public string encryptedSignatureVideo;
        public string encryptedSignatureAudio;

        public string EncryptUrlForVideo;

        public string EncryptUrlForAudio;

        private string masterURLForVideo;

        private string masterURLForAudio;

        public string videoTitle = "";

        public List<VideoInfo> videoInfos;

        System.Action<string, string> setupUrlDown;

        System.Action<string, bool> decryptCallback;

        class ExtractionInfo
        {
            public bool RequiresDecryption { get; set; }
            public Uri Uri { get; set; }
        }

        public static int GetAudioFormatCode()
        {
            return 18;
        }

        public static int GetFormatCode(bool is360, VideoQuallity videoQuality, VideoType videoFormat)
        {
            if (!is360)
            {
                switch (videoQuality)
                {
                    case VideoQuallity.LOW:
                        switch (videoFormat)
                        {
                            case VideoType.Mp4:
                            case VideoType.WebM:
                            case VideoType.Mobile:
                            default:
                                return 18;
                        }
                    case VideoQuallity.HD:
                        switch (videoFormat)
                        {
                            case VideoType.Mp4:
                                return 136;
                            default:
                                return 247;
                        }
                    case VideoQuallity.FULLHD:
                        switch (videoFormat)
                        {
                            case VideoType.Mp4:
                                return 137;
                            default:
                                return 248;
                        }
                    case VideoQuallity.UHD1440:
                        switch (videoFormat)
                        {
                            case VideoType.Mp4:
                                return 264;
                            default:
                                return 271;
                        }
                    case VideoQuallity.UHD2160:
                        switch (videoFormat)
                        {
                            case VideoType.Mp4:
                                return 266;
                            default:
                                return 313;
                        }
                }
            }
            else
            {
                switch (videoQuality)
                {
                    case VideoQuallity.LOW:
                        switch (videoFormat)
                        {
                            case VideoType.Mp4:
                            case VideoType.WebM:
                            case VideoType.Mobile:
                            default:
                                return 18;
                        }
                    case VideoQuallity.HD:
                        switch (videoFormat)
                        {
                            case VideoType.Mp4:
                                return 136;
                            default:
                                return 247;
                        }
                    case VideoQuallity.FULLHD:
                        switch (videoFormat)
                        {
                            case VideoType.Mp4:
                                return 137;
                            default:
                                return 248;
                        }
                    case VideoQuallity.UHD1440:
                        switch (videoFormat)
                        {
                            case VideoType.Mp4:
                                return 264;
                            default:
                                return 271;
                        }
                    case VideoQuallity.UHD2160:
                        switch (videoFormat)
                        {
                            case VideoType.Mp4:
                                return 266;
                            default:
                                return 313;
                        }
                }
            }
            return 18;
        }

        public int GetStartPlayTime(string url)
        {
            if (url.Contains("?t="))
            {
                int index = url.LastIndexOf("?t=");
                string str = url.Remove(0, index).Replace("?t=", "");
                return int.Parse(str);
            }
            return 0;
        }

        public string GetStanderYoutubeUrl(string url)
        {
            if (url.Contains("?t="))
            {
                int index = url.LastIndexOf("?t=");
                url = url.Remove(index);
            }

            if (!url.Contains("youtu"))
            {
                url = "youtube.com/watch?v=" + url;
            }
            return url;
        }
        public bool TryNormalizeYoutubeUrl(string url, out string normalizedUrl)
        {
            url = url.Trim();

            url = url.Replace("youtu.be/", "youtube.com/watch?v=");
            url = url.Replace("www.youtube", "youtube");
            url = url.Replace("youtube.com/embed/", "youtube.com/watch?v=");

            if (url.Contains("/v/"))
            {
                url = "https://youtube.com" + new Uri(url).AbsolutePath.Replace("/v/", "/watch?v=");
            }

            url = url.Replace("/watch#", "/watch?");

            IDictionary<string, string> query = HTTPHelperYoutube.ParseQueryString(url);
            string VideoId;
            if (!query.TryGetValue("v", out VideoId))
            {
                normalizedUrl = null;
                return false;
            }

            normalizedUrl = "https://youtube.com/watch?v=" + VideoId;
            return true;
        }
        public string GetVideoTitle()
        {
            return videoTitle;
        }
        public void SearchTargetUrl(VideoDownloader.DownloadUrlResponse downloadYoutubeUrlResponse, VideoQuallity quality, bool is360, Action<string, string> callback,Action errorCallback)
        {
            setupUrlDown = callback;

            if (downloadYoutubeUrlResponse.isValid)
            {
                if (IsVideoUnavailable(downloadYoutubeUrlResponse.data))
                {
                    throw new Exception();
                }

                try
                {
                    
                    Scrambler scrambler = null;
                    string playerSource = TryGetPlayerSource(downloadYoutubeUrlResponse);
                    if (!string.IsNullOrEmpty(playerSource))
                    {
                        scrambler = TryGetSignatureScrambler(playerSource);
                    }

                    JObject json;

                    json = IsInnerTubePlayer(downloadYoutubeUrlResponse.data);
                       

                    if (json != null)
                    {
                        videoTitle =  GetInnerTubeVideoTitle(json);

                        IEnumerable<ExtractionInfo> infos = InnerTubeExtractDownloadUrls(json, scrambler);
                        List<VideoInfo> videoInfos = GetVideoInfos(infos).ToList();

                        if(videoInfos.Count == 0)
                        {
                            setupUrlDown("", "");
                        }
                        else
                        {
                            this.videoInfos = videoInfos;
                            UrlsLoaded(is360, quality, errorCallback);
                        }
                       
                        return;
                    }

                    json = IsYtPlayer(downloadYoutubeUrlResponse.data, scrambler);
                     
                     

                    if (json != null)
                    {
                        videoTitle =  GetVideoTitle(json);

                        IEnumerable<ExtractionInfo> infos = ExtractDownloadUrls(json, scrambler);
                        List<VideoInfo> videoInfos = GetVideoInfos(infos).ToList();

                        if(videoInfos.Count == 0)
                        {
                            setupUrlDown("", "");
                        }
                        else
                        {
                            this.videoInfos = videoInfos;
                            UrlsLoaded(is360, quality, errorCallback);
                        }

                        return;
                    }
                    json = IsYtInitialPlayerResponse(downloadYoutubeUrlResponse.data);



                    if (json != null)
                    {
                        videoTitle = ytInitialGetVideoTitle(json);

                        IEnumerable<ExtractionInfo> infos = ytInitialExtractDownloadUrls(json, scrambler);
                        List<VideoInfo> videoInfos = GetVideoInfos(infos).ToList();

                        if (videoInfos.Count == 0)
                        {
                            errorCallback();
                        }
                        else
                        {
                            this.videoInfos = videoInfos;
                            UrlsLoaded(is360, quality, errorCallback);
                        }

                        return;
                    }
                    errorCallback();
                }
                catch (Exception err)
                {
                    Debug.Log(err.Message);
                    errorCallback();
                }
            }
            else
            {
                errorCallback();
            }
        }
        string TryGetPlayerSource(VideoDownloader.DownloadUrlResponse downloadYoutubeUrlResponse)
        {
            string responseData = downloadYoutubeUrlResponse.data;

            string playerSourceUrl = TryGetPlayerSourceURL(responseData);
            if (string.IsNullOrEmpty(playerSourceUrl))
            {
                return null;
            }

            UnityWebRequest request = UnityWebRequest.Get(playerSourceUrl);
            request.SendWebRequest();
            while(!request.isDone)
            {
                
            }
           
            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.Log(request.result);
                return null;
            }

            return request.downloadHandler.text;
        }

        string TryGetPlayerSourceURL(string js)
        {
            string pattern = @"\bsrc\S*player_ias\S*\b.js";
            Match playerSource;
            if ((playerSource = Regex.Match(js, pattern)).Success)
            {
                return ValvovexServer.Or("https://youtube.com") + playerSource.Groups[0].Value.Replace("src=\"", "");
            }

            return null;
        }

        Scrambler TryGetSignatureScrambler(string playerSource)
        {
            string signatureFunctionName = TryGetSignatureFunctionName(playerSource);

            if (!string.IsNullOrEmpty(signatureFunctionName))
            {
                string signatureFunctionDefinition = TryGetSignatureFunction(playerSource, signatureFunctionName);
                if (string.IsNullOrEmpty(signatureFunctionDefinition))
                {
                    return null;
                }

                string[] lines = signatureFunctionDefinition.Split(';');

                Scrambler scrambler = new Scrambler();

                foreach (string currentLine in lines.Skip(1).Take(lines.Length - 2))
                {
                    string functionID = GetFunctionFromLine(currentLine);
                    string reverseFunctionPattern = string.Format(@"{0}:\bfunction\b\(\w+\)", functionID);
                    string spliceFunctionPattern = string.Format(@"{0}:\bfunction\b\([a],b\).(\breturn\b)?.?\w+\.", functionID);
                    string swapFunctionPattern = string.Format(@"{0}:\bfunction\b\(\w+\,\w\).\bvar\b.\bc=a\b", functionID);

                    Match reverseKey;
                    if ((reverseKey = Regex.Match(playerSource, reverseFunctionPattern)).Success)
                    {
                        reverseKey = Regex.Match(currentLine, @"\(\w+,(?<index>\d+)\)");
                        scrambler.AddFunction("Reverse", int.Parse(reverseKey.Groups["index"].Value));
                    }

                    if ((reverseKey = Regex.Match(playerSource, spliceFunctionPattern)).Success)
                    {
                        reverseKey = Regex.Match(currentLine, @"\(\w+,(?<index>\d+)\)");
                        scrambler.AddFunction("Slice", int.Parse(reverseKey.Groups["index"].Value));
                    }

                    if ((reverseKey = Regex.Match(playerSource, swapFunctionPattern)).Success)
                    {
                        reverseKey = Regex.Match(currentLine, @"\(\w+,(?<index>\d+)\)");
                        scrambler.AddFunction("Swap", int.Parse(reverseKey.Groups["index"].Value));
                    }
                }

                return scrambler;
            }

            return null;
        }

        string TryGetSignatureFunctionName(string playerSourceUrl)
        {
            Match signatureFunctionName;
            if ((signatureFunctionName = Regex.Match(playerSourceUrl, @"\w+=\w+\(decodeURIComponent\([A-Za-z.]+\)\)")).Success)
            {
                return Regex.Split(Regex.Match(signatureFunctionName.Groups[0].Value, @"\w+\(decodeURIComponent\([A-Za-z.]+\)\)").Groups[0].Value, @"\(decodeURIComponent", RegexOptions.IgnoreCase)[0];
            }

            return null;
        }

        string TryGetSignatureFunction(string playerSource, string functionName)
        {
            Match functionDefinition;
            if ((functionDefinition = Regex.Match(playerSource, @"(?!h\.)" + functionName + @"=function\(\w+\)\{.*?\}")).Success)
            {
                return functionDefinition.Groups[0].Value;
            }

            return null;
        }

        string GetFunctionFromLine(string currentLine)
        {
            Regex functionIDMatcher = new Regex(@"\w+\.(?<functionID>\w+)\(");
            return functionIDMatcher.Match(currentLine).Groups["functionID"].Value;
        }

        JObject IsInnerTubePlayer(string responseData)
        {
            try
            {
                JObject config = JObject.Parse(responseData);
                if (config != null) { return config; }
            }
            catch
            {
                return null;
            }
            return null;
        }

        JObject IsYtPlayer(string responseData, Scrambler scrambler)
        {
            Regex playerConfigRegex = new Regex(@"ytplayer\.config\s*=\s*(\{.+?\});", RegexOptions.Multiline);
            if (playerConfigRegex.Match(responseData).Success)
            {

                try
                {
                    JObject config = JObject.Parse(playerConfigRegex.Match(responseData).Result("$1"));
                    if (config != null) { return config; }
                }
                catch
                {
                    return null;
                }
            }
            return null;
        }

        JObject IsYtInitialPlayerResponse(string responseData)
        {
            Regex playerConfigRegex = new Regex(@"ytInitialPlayerResponse\s*=\s*(\{.+?\});", RegexOptions.Multiline);
            if (playerConfigRegex.Match(responseData).Success)
            {

                try
                {
                    JObject config = JObject.Parse(playerConfigRegex.Match(responseData).Result("$1"));
                    if (config != null) { return config; }
                }
                catch
                {
                    return null;
                }
            }
            return null;
        }

        bool IsVideoUnavailable(string pageSource)
        {
            const string unavailableContainer = @"<div id=""watch-player-unavailable"">";
            return pageSource.Contains(unavailableContainer);
        }

        string GetInnerTubeVideoTitle(JObject json)
        {
            string title = json["videoDetails"]["title"].ToString();
            if (!string.IsNullOrEmpty(title))
            {
                return title;
            }
            return string.Empty;
        }

        string GetVideoTitle(JObject json)
        {
            string title = JObject.Parse(JObject.Parse(json["args"]["player_response"].ToString())["videoDetails"].ToString())["title"].ToString();
            if (!string.IsNullOrEmpty(title))
            {
                return title;
            }
            return string.Empty;
        }

        string ytInitialGetVideoTitle(JObject json)
        {
            string title = json["videoDetails"]["title"].ToString();
            if (!string.IsNullOrEmpty(title))
            {
                return title;
            }
            return string.Empty;
        }


        IEnumerable<ExtractionInfo> InnerTubeExtractDownloadUrls(JObject json, Scrambler scrambler)
        {
            JObject streamingData = JObject.Parse(json["streamingData"].ToString());

            List<string> streamSourceInfos = new List<string>();

            JToken formats;
            if (streamingData.TryGetValue("formats", out formats))
            {
                foreach (var format in (JArray)formats)
                {
                    if ((string)format["type"] != null && (string)format["type"] == "FORMAT_STREAM_TYPE_OTF") continue;
                    if (UnityWebRequest.UnEscapeURL((string)format["url"]) != null)
                    {
                        streamSourceInfos.Add(UnityWebRequest.UnEscapeURL((string)format["url"]));
                    }
                    else if (UnityWebRequest.UnEscapeURL((string)format["signatureCipher"]) != null && scrambler != null)
                    {
                        string encryptedSignatureWithUrl = UnityWebRequest.UnEscapeURL((string)format["signatureCipher"]);
                        int encrytedSignatureStart = encryptedSignatureWithUrl.IndexOf("&sp=");
                        int urlStart = encryptedSignatureWithUrl.IndexOf("&url=");
                        string encrytedSignature = encryptedSignatureWithUrl.Substring(2, encrytedSignatureStart - 2);
                        string url = encryptedSignatureWithUrl.Substring(urlStart + 5);

                        streamSourceInfos.Add(DecryptVideoURL(url, encrytedSignature, scrambler));
                    }
                }
            }

            JToken adaptiveFormats;
            if (streamingData.TryGetValue("adaptiveFormats", out adaptiveFormats))
            {
                foreach (var adaptiveFormat in (JArray)adaptiveFormats)
                {
                    if ((string)adaptiveFormat["type"] != null && (string)adaptiveFormat["type"] == "FORMAT_STREAM_TYPE_OTF") continue;
                    if (UnityWebRequest.UnEscapeURL((string)adaptiveFormat["url"]) != null)
                    {
                        streamSourceInfos.Add(UnityWebRequest.UnEscapeURL((string)adaptiveFormat["url"]));
                    }
                    else if (UnityWebRequest.UnEscapeURL((string)adaptiveFormat["signatureCipher"]) != null && scrambler != null)
                    {
                        string encryptedSignatureWithUrl = UnityWebRequest.UnEscapeURL((string)adaptiveFormat["signatureCipher"]);
                        int encrytedSignatureStart = encryptedSignatureWithUrl.IndexOf("&sp=");
                        int urlStart = encryptedSignatureWithUrl.IndexOf("&url=");
                        string encrytedSignature = encryptedSignatureWithUrl.Substring(2, encrytedSignatureStart - 2);
                        string url = encryptedSignatureWithUrl.Substring(urlStart + 5);

                        streamSourceInfos.Add(DecryptVideoURL(url, encrytedSignature, scrambler));
                    }
                }
            }

            string[] urls = streamSourceInfos.ToArray(); 

            foreach (string url in urls)
            {
                var queries = HTTPHelperYoutube.ParseQueryString(url);

                string sigEncrypted = url;
                if (!HTTPHelperYoutube.ParseQueryString(sigEncrypted).ContainsKey(RateBypassFlag))
                {
                    sigEncrypted += string.Format("&{0}={1}", RateBypassFlag, "yes");
                }
                yield return new ExtractionInfo
                {
                    RequiresDecryption = false,
                    Uri = new Uri(sigEncrypted)
                };
            }
        }

        IEnumerable<ExtractionInfo> ExtractDownloadUrls(JObject json, Scrambler scrambler)
        {
            JObject streamMap = (JObject)JObject.Parse(json["args"]["player_response"].ToString())["streamingData"];

            List<string> streamSourceInfos = new List<string>();

            foreach (var format in (JArray)streamMap["formats"])
            {
                if ((string)format["type"] != null && (string)format["type"] == "FORMAT_STREAM_TYPE_OTF") continue;
                if (UnityWebRequest.UnEscapeURL((string)format["url"]) != null)
                {
                    streamSourceInfos.Add(UnityWebRequest.UnEscapeURL((string)format["url"]));
                }
                else if (UnityWebRequest.UnEscapeURL((string)format["signatureCipher"]) != null && scrambler != null)
                {
                    string encryptedSignatureWithUrl = UnityWebRequest.UnEscapeURL((string)format["signatureCipher"]);
                    int encrytedSignatureStart = encryptedSignatureWithUrl.IndexOf("&sp=");
                    int urlStart = encryptedSignatureWithUrl.IndexOf("&url=");
                    string encrytedSignature = encryptedSignatureWithUrl.Substring(2, encrytedSignatureStart - 2);
                    string url = encryptedSignatureWithUrl.Substring(urlStart + 5);

                    streamSourceInfos.Add(DecryptVideoURL(url, encrytedSignature, scrambler));
                }
            }
            foreach (var adaptiveFormat in (JArray)streamMap["adaptiveFormats"])
            {
                if ((string)adaptiveFormat["type"] != null && (string)adaptiveFormat["type"] == "FORMAT_STREAM_TYPE_OTF") continue;
                if (UnityWebRequest.UnEscapeURL((string)adaptiveFormat["url"]) != null)
                {
                    streamSourceInfos.Add(UnityWebRequest.UnEscapeURL((string)adaptiveFormat["url"]));
                }
                else if (UnityWebRequest.UnEscapeURL((string)adaptiveFormat["signatureCipher"]) != null && scrambler != null)
                {
                    string encryptedSignatureWithUrl = UnityWebRequest.UnEscapeURL((string)adaptiveFormat["signatureCipher"]);
                    int encrytedSignatureStart = encryptedSignatureWithUrl.IndexOf("&sp=");
                    int urlStart = encryptedSignatureWithUrl.IndexOf("&url=");
                    string encrytedSignature = encryptedSignatureWithUrl.Substring(2, encrytedSignatureStart - 2);
                    string url = encryptedSignatureWithUrl.Substring(urlStart + 5);

                    streamSourceInfos.Add(DecryptVideoURL(url, encrytedSignature, scrambler));
                }
            }
            string[] urls = streamSourceInfos.ToArray();

            foreach (string url in urls)
            {
                var queries = HTTPHelperYoutube.ParseQueryString(url);

                string sigEncrypted = url;
                if (!HTTPHelperYoutube.ParseQueryString(sigEncrypted).ContainsKey(RateBypassFlag))
                {
                    sigEncrypted += string.Format("&{0}={1}", RateBypassFlag, "yes");
                }
                yield return new ExtractionInfo
                {
                    RequiresDecryption = false,
                    Uri = new Uri(sigEncrypted)
                };
            }
        }

        IEnumerable<ExtractionInfo> ytInitialExtractDownloadUrls(JObject json, Scrambler scrambler)
        {
            JObject streamMap = (JObject)json["streamingData"];

            List<string> streamSourceInfos = new List<string>();

            foreach (var format in (JArray)streamMap["formats"])
            {
                if ((string)format["type"] != null && (string)format["type"] == "FORMAT_STREAM_TYPE_OTF") continue;
                if (UnityWebRequest.UnEscapeURL((string)format["url"]) != null)
                {
                    streamSourceInfos.Add(UnityWebRequest.UnEscapeURL((string)format["url"]));
                }
                else if (UnityWebRequest.UnEscapeURL((string)format["signatureCipher"]) != null && scrambler != null)
                {
                    string encryptedSignatureWithUrl = UnityWebRequest.UnEscapeURL((string)format["signatureCipher"]);
                    int encrytedSignatureStart = encryptedSignatureWithUrl.IndexOf("&sp=");
                    int urlStart = encryptedSignatureWithUrl.IndexOf("&url=");
                    string encrytedSignature = encryptedSignatureWithUrl.Substring(2, encrytedSignatureStart - 2);
                    string url = encryptedSignatureWithUrl.Substring(urlStart + 5);

                    streamSourceInfos.Add(DecryptVideoURL(url, encrytedSignature, scrambler));
                }
            }
            foreach (var adaptiveFormat in (JArray)streamMap["adaptiveFormats"])
            {
                if ((string)adaptiveFormat["type"] != null && (string)adaptiveFormat["type"] == "FORMAT_STREAM_TYPE_OTF") continue;
                if (UnityWebRequest.UnEscapeURL((string)adaptiveFormat["url"]) != null)
                {
                    streamSourceInfos.Add(UnityWebRequest.UnEscapeURL((string)adaptiveFormat["url"]));
                }
                else if (UnityWebRequest.UnEscapeURL((string)adaptiveFormat["signatureCipher"]) != null && scrambler != null)
                {
                    string encryptedSignatureWithUrl = UnityWebRequest.UnEscapeURL((string)adaptiveFormat["signatureCipher"]);
                    int encrytedSignatureStart = encryptedSignatureWithUrl.IndexOf("&sp=");
                    int urlStart = encryptedSignatureWithUrl.IndexOf("&url=");
                    string encrytedSignature = encryptedSignatureWithUrl.Substring(2, encrytedSignatureStart - 2);
                    string url = encryptedSignatureWithUrl.Substring(urlStart + 5);

                    streamSourceInfos.Add(DecryptVideoURL(url, encrytedSignature, scrambler));
                }
            }
            string[] urls = streamSourceInfos.ToArray();

            foreach (string url in urls)
            {
                var queries = HTTPHelperYoutube.ParseQueryString(url);

                string sigEncrypted = url;
                if (!HTTPHelperYoutube.ParseQueryString(sigEncrypted).ContainsKey(RateBypassFlag))
                {
                    sigEncrypted += string.Format("&{0}={1}", RateBypassFlag, "yes");
                }
                yield return new ExtractionInfo
                {
                    RequiresDecryption = false,
                    Uri = new Uri(sigEncrypted)
                };
            }
        }
        IEnumerable<VideoInfo> GetVideoInfos(IEnumerable<ExtractionInfo> extractionInfos)
        {
            List<VideoInfo> videoInfos = new List<VideoInfo>();

            foreach (var extractionInfo in extractionInfos)
            {
                string itag = HTTPHelperYoutube.ParseQueryString(extractionInfo.Uri.Query)["itag"];
                int formatCode = int.Parse(itag);

                VideoInfo info = VideoInfo.Defaults.SingleOrDefault(videoInfo => videoInfo.FormatCode == formatCode);

                if (info != null)
                {
                    info = new VideoInfo(info)
                    {
                        DownloadUrl = extractionInfo.Uri.ToString(),
                        Title = videoTitle,
                        RequiresDecryption = extractionInfo.RequiresDecryption
                    };
                }
                else
                {
                    info = new VideoInfo(formatCode)
                    {
                        DownloadUrl = extractionInfo.Uri.ToString()
                    };
                }

                videoInfos.Add(info);
            }

            return videoInfos;
        }

        void UrlsLoaded(bool is360,VideoQuallity quality,Action errorCallback)
        {
            string videoUrl = null;
            string audioUrl = null;
            bool videoUrlLoaded = false;
            bool audioUrlLoaded = false;
            VideoType type = VideoType.Mp4;

            foreach (var info in videoInfos)
            {
                if (info.FormatCode == GetAudioFormatCode())
                {
                    audioUrl = info.DownloadUrl;
                    audioUrlLoaded = true;
                }
                if (info.FormatCode == GetFormatCode(is360, quality, type))
                {
                    videoUrl = info.DownloadUrl;
                    videoUrlLoaded = true;
                }
            }

           

            
            if (!videoUrlLoaded||!audioUrlLoaded)
            {
                switch (quality)
                {
                    case VideoQuallity.LOW:
                        errorCallback();


                        return;
                    case VideoQuallity.HD:
                        quality = VideoQuallity.LOW;
                        break;
                    case VideoQuallity.FULLHD:
                        quality = VideoQuallity.HD;
                        break;
                    case VideoQuallity.UHD1440:
                        quality = VideoQuallity.FULLHD;
                        break;
                    case VideoQuallity.UHD2160:
                        quality = VideoQuallity.UHD1440;
                        break;
                    case VideoQuallity.UHD4320:
                        quality = VideoQuallity.UHD2160;
                        break;
                    default:
                        break;
                }
                UrlsLoaded(is360, quality, errorCallback);
                return;
            }

            setupUrlDown(videoUrl,audioUrl);


        }

        string DecryptVideoURL(string url, string sig, Scrambler scrambler)
        {
            for (int i = 0; i < scrambler.operation.Count; i++)
            {
                switch (scrambler.operation[i])
                {
                    case "Reverse":
                        sig = Reverse(sig, scrambler.index[i]);
                        break;
                    case "Slice":
                        sig = Splice(sig, scrambler.index[i]);
                        break;
                    case "Swap":
                        sig = Swap(sig, scrambler.index[i]);
                        break;
                    default:
                        break;
                }
            }

            url = url + "&sig=" + sig;

            return url;
        }

        string Reverse(string sig, int index)
        {
            char[] charArray = sig.ToCharArray();
            Array.Reverse(charArray, 0, sig.ToCharArray().Length);

            return new string(charArray);
        }

        string Splice(string sig, int index)
        {
            return sig.Substring(index);
        }

        string Swap(string sig, int index)
        {

            char[] arr = sig.ToCharArray();
            char temp = arr[0];
            arr[0] = arr[index];
            arr[index] = temp;

            return new string(arr);
        }
    }
}
