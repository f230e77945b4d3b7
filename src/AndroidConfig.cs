/// <summary>
/// The client the YouTube player request (youtubei/v1/player) presents itself as: the Android app.
/// Config is JSON: under "data" one entry per client to try, each with its request headers
/// ("header"; request headers only, the body always goes as JSON) and the request's context
/// ("body").
/// </summary>
public static class AndroidConfig
{
    public const string Config = @"{
  ""data"": [
    {
      ""header"": {
        ""User-Agent"": ""com.google.android.youtube/19.09.37 (Linux; U; Android 11) gzip"",
        ""X-YouTube-Client-Name"": ""3"",
        ""X-YouTube-Client-Version"": ""19.09.37""
      },
      ""body"": {
        ""client"": {
          ""clientName"": ""ANDROID"",
          ""clientVersion"": ""19.09.37"",
          ""androidSdkVersion"": 30,
          ""hl"": ""en"",
          ""gl"": ""US""
        }
      }
    }
  ]
}";
}
