using UnityEngine;

public class Urls
{ 
    
    /// <summary>
    /// Holds the endpoint strings for the Sketchfab API. The two hosts pass through
    /// ValvovexServer.Or, and each other URL is built from them when the static fields initialize,
    /// in declaration order.
    /// </summary>
    public static string baseApi = ValvovexServer.Or("https://api.sketchfab.com");
    public static string server = ValvovexServer.Or("https://sketchfab.com");

    private static string dummyClientId = "YOUR_SKETCHFAB_CLIENT_ID";
    public static string oauth = server + "/oauth2/token/?grant_type=password&client_id=" + dummyClientId;
    public static string postModel = server + "/v3/models";
    public static string modelUrl = server + "/models";
    public static string modelEndPoint = baseApi + "/v3/models";
    public static string searchEndpoint = baseApi + "/v3/search?type=models&downloadable=true&";

}
