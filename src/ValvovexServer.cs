using System;

/// <summary>
/// The one setting: the environment variable VALVOVEX_SERVER (e.g. http://localhost:8081) points
/// the backend, the storage and the outside services at the stand-in server (stubs/Server).
/// Unset, every caller keeps its own host.
/// </summary>
public static class ValvovexServer
{
    /// <summary>
    /// The setting without a trailing '/', or null when unset.
    /// </summary>
    public static string Url
    {
        get
        {
            string url = Environment.GetEnvironmentVariable("VALVOVEX_SERVER");
            return string.IsNullOrEmpty(url) ? null : url.TrimEnd('/');
        }
    }

    /// <summary>
    /// The caller's own host when the setting is unset, else the setting followed by path.
    /// </summary>
    public static string Or(string ownHost, string path = "")
    {
        return Url == null ? ownHost : Url + path;
    }
}
