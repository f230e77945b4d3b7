/*
 * Talks to the Sketchfab web API through one shared SketchfabAPI queue, which GetAPI creates on
 * first use and Update pumps every frame. Login posts the user name and password to the OAuth URL
 * and keeps the returned token, which GetHeader then sends as a Bearer header on search and
 * download calls. A model download runs in stages: fetchGLTFModel asks the model's download
 * endpoint for a temporary glTF archive URL, requestArchive fetches the archive, and a coroutine
 * unzips it into the temporary cache and hands the path of the .gltf or .glb file to the caller.
 * Search takes a URL built by PhraseSearchQuery and returns the raw response text.
 */
using UnityEngine;
using Garmetor.Data;
using UnityEngine.Networking;
using Sketchfab;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine.UI;
using System.IO;
using Ionic.Zip;
using System;
using Newtonsoft.Json;

public class SketchfabFunction : MonoBehaviour
{
    /// <summary>
    /// Singleton reference for SketchfabAPI
    /// </summary>
    private static SketchfabAPI _api;
    /// <summary>
    /// Lazily creates the shared instance; requests registered on it are only processed while some
    /// SketchfabFunction's Update calls _api.Update.
    /// </summary>
    public static SketchfabAPI GetAPI()
    {
        if (_api == null)
        {
            _api = new SketchfabAPI();
        }
        return _api;
    }

    public bool userLogin = false;
    /// <summary>
    /// Starts as a fixed string and is replaced by the OAuth access token after a successful login;
    /// GetHeader sends whatever it holds.
    /// </summary>
    private string accessTokenKey = "skfb_access_token";

    public void Login(string user_name, string user_password, Action callback, Action<string> errorCallback)
    {
        // The credentials travel as multipart form fields; the grant type and client id are
        // already part of Urls.oauth.
        List<IMultipartFormSection> formData = new List<IMultipartFormSection>
        {
            new MultipartFormDataSection("username", user_name),
            new MultipartFormDataSection("password", user_password)
        };
        SketchfabRequest request = new SketchfabRequest(Urls.oauth, formData);
        request.setCallback((response) => { handleGetToken(response, callback); });
        // The failure body is expected to be JSON with an error_description field; errorCallback
        // receives that text, or the raw body when the field is absent.
        request.setFailedCallback((res) =>
        {
            string message = res;
            try
            {
                JObject json = Utils.JSONParse(res);
                if (json != null && json["error_description"] != null)
                    message = json["error_description"].ToString();
            }
            catch (Exception) { }
            Debug.Log("Authentication failed: " + message);
            errorCallback(message);
        });
        GetAPI().registerRequest(request);
    }


    /// <summary>
    /// Restores the initial string, so later headers carry that string instead of the token;
    /// userLogin is left as it is.
    /// </summary>
    public void Logout()
    {
        accessTokenKey = "skfb_access_token";
    }

    /////////////////////////////
    /// Login/Authentication  ///
    /////////////////////////////
    private void handleGetToken(string response, Action callback = null)
    {
        // When the response has no access_token, the stored token is left unchanged and neither
        // the success callback nor errorCallback runs.
        string accessToken = parseAccessToken(response);
        if (accessToken != null)
        {
            accessTokenKey = accessToken;
            if (callback != null) callback();


        }
    }
    private string parseAccessToken(string text)
    {
        JObject json = Utils.JSONParse(text);
        if (json["access_token"] != null)
        {
            return json["access_token"].ToString();
        }
        return null;
    }

    //These get placed in the header for requests
    public Dictionary<string, string> GetHeader()
    {
        Dictionary<string, string> header = new Dictionary<string, string>();
        header.Add("Authorization", "Bearer " + accessTokenKey);
        return header;
    }

    private void onLoginFailed(string res)
    {
        JObject json = Utils.JSONParse(res);
        Debug.LogError("Authentication failed: " + json["error_description"]);
    }

    /////////////////////////////
    /// Search                ///
    /////////////////////////////

    #region

    void Update()
    {
        // Does nothing until GetAPI has created the shared instance.
        if (_api != null)
        {
            _api.Update();
        }
    }

    /// <summary>
    /// Uses _api directly, so GetAPI must have run at least once before, as Login and
    /// fetchGLTFModel do. The cursor is appended verbatim to the query URL, and the response text
    /// goes to callback unparsed.
    /// </summary>
    public void Search(string _lastQuery, string cursor, Action<string> callback)
    {
        SketchfabRequest request = new SketchfabRequest(string.Concat(_lastQuery, cursor), GetHeader());
        request.setCallback((response) => { callback(response); });
        _api.registerRequest(request);
    }

    public string PhraseSearchQuery(string _lastQuery,string key,int category,int order)
    {
        // The incoming _lastQuery value is overwritten, so the result depends only on key, order
        // and category. E.g. key "car", order 1, category 3 appends
        // "&q=car&sort_by=-publishedAt&categories=cars-vehicles" to Urls.searchEndpoint.
        _lastQuery = Urls.searchEndpoint;
        if (!string.IsNullOrEmpty(key))
        {
            _lastQuery += "&q="+key;
        }
        // Order values other than 0, 1 or 2 add no sort parameter.
        switch (order)
        {
            case 0:
                _lastQuery += "&sort_by=-likeCount";
                break;
            case 1:
                _lastQuery += "&sort_by=-publishedAt";
                break;
            case 2:
                _lastQuery += "&sort_by=-viewCount";
                break;
        }
        // Category 0, or any value outside 1 to 18, adds no category filter.
        switch (category)
        {
            case 1:
                _lastQuery += "&categories=characters-creatures";
                break;
            case 2:
                _lastQuery += "&categories=animals-pets";
                break;
            case 3:
                _lastQuery += "&categories=cars-vehicles";
                break;
            case 4:
                _lastQuery += "&categories=architecture";
                break;
            case 5:
                _lastQuery += "&categories=furniture-home";
                break;
            case 6:
                _lastQuery += "&categories=nature-plants";
                break;
            case 7:
                _lastQuery += "&categories=food-drink";
                break;
            case 8:
                _lastQuery += "&categories=science-technology";
                break;
            case 9:
                _lastQuery += "&categories=art-abstract";
                break;
            case 10:
                _lastQuery += "&categories=cultural-heritage-history";
                break;

            case 11:
                _lastQuery += "&categories=electronics-gadgets";
                break;
            case 12:
                _lastQuery += "&categories=fashion-style";
                break;
            case 13:
                _lastQuery += "&categories=music";
                break;
            case 14:
                _lastQuery += "&categories=news-politics";
                break;
            case 15:
                _lastQuery += "&categories=people";
                break;

            case 16:
                _lastQuery += "&categories=places-travel";
                break;
            case 17:
                _lastQuery += "&categories=sports-fitness";
                break;
            case 18:
                _lastQuery += "&categories=weapons-military";
                break;
        }
        return _lastQuery;
    }
    #endregion

    /////////////////////////////
    /// File Format and Model ///
    /////////////////////////////
    #region
    public void fetchGLTFModel(ExternalResourceData item, Action<float> progressCallback, Action<string> callback)
    {
        // Asks the model's download endpoint, with the auth header, for archive links;
        // handleDownloadAPIResponse handles the reply.
        SketchfabRequest request = new SketchfabRequest(string.Concat(Urls.modelEndPoint, "/", item.resID, "/download"), GetHeader());
        request.setCallback((response) =>
        {
            handleDownloadAPIResponse(item, response, progressCallback, callback);
        });
        GetAPI().registerRequest(request);
    }
    #endregion

    /////////////////////////////
    /// Model download ///
    /////////////////////////////
    #region
    private void handleDownloadAPIResponse(ExternalResourceData item, string response, Action<float> progressCallback, Action<string> callback)
    {
        JObject json = Utils.JSONParse(response);
        // Only the gltf entry is used; when it is missing this step just logs, and neither
        // progressCallback nor callback is ever called.
        if (json["gltf"] != null)
        {
            item.tempDownloadUrl = json["gltf"]["url"].ToString();
            // Stores the expiry value from the response, and the realtime clock at this moment, on
            // the item alongside the URL.
            item.urlValidityDuration = (int)(json["gltf"]["expires"]);
            item.downloadRequestTime = Time.realtimeSinceStartup;
            requestArchive(item, item.tempDownloadUrl, progressCallback, callback);
        }
        else
        {
            Debug.Log("Unexpected Error: Model archive is not available");
        }
    }

    private void requestArchive(ExternalResourceData item, string modelUrl, Action<float> progressCallback, Action<string> callback)
    {
        // The archive URL is requested without the auth header. Its download progress is scaled
        // into the first 40% of the overall range, so half the archive received reports 0.2.
        SketchfabRequest request = new SketchfabRequest(modelUrl);
        request.setCallback((data) => { handleArchive(item, data, progressCallback, callback); });
        request.setProgressCallback((progress) => { progressCallback(progress * 0.4f); });
        GetAPI().registerRequest(request);
    }

    private void handleArchive(ExternalResourceData item, byte[] data, Action<float> progressCallback, Action<string> callback)
    {
        StartCoroutine(UpdateZipUI(item.resID, data, progressCallback, callback));
    }

    System.Collections.IEnumerator UpdateZipUI(string uid, byte[] data, Action<float> progressCallback, Action<string> callback)
    {
        // Progress jumps to 0.6 once the archive has arrived. The yield lets one frame pass so the
        // UI can show it before the unzip, which then runs synchronously on the main thread.
        progressCallback(0.6f);
        yield return null;
        string path = unzipGLTFArchiveData(uid, data);

        // path is "" when the archive holds no top-level .gltf or .glb file.
        callback(path);
    }

    #endregion

    /////////////////////////////
    /// Functions for unzip ///
    /////////////////////////////
    #region
    private string unzipGLTFArchiveData(string uid, byte[] zipData)
    {
        // Each model unpacks into its own folder under the temporary cache, named after its
        // resource id.
        string archiveDirectory = Application.temporaryCachePath + "/unzip/" + uid;

        if (!Directory.Exists(archiveDirectory))
        {
            Directory.CreateDirectory(archiveDirectory);
        }
        else //If it exists remove all files
        {
            // A reused folder keeps its old files: only the previous glTF file is deleted, and
            // extraction overwrites the rest.
            deleteExistingGLTF(uid);
        }

        // This is the normalised full path with exactly one trailing separator, so the prefix test
        // in isInsideDirectory cannot match a sibling folder such as .../unzip/ab2 when the base
        // is .../unzip/ab.
        string baseFullPath = Path.GetFullPath(archiveDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        Stream stream = new MemoryStream(zipData);
        foreach (ZipEntry entry in ZipFile.Read(stream))
        {
            // Entries with empty names, or whose names resolve outside the folder (such as ones
            // using "../"), are skipped instead of extracted.
            if (!isInsideDirectory(baseFullPath, archiveDirectory, entry.FileName))
            {
                Debug.LogWarning("Skipped archive entry outside the extraction folder: " + entry.FileName);
                continue;
            }
            entry.Extract(archiveDirectory, ExtractExistingFileAction.OverwriteSilently);
        }
        //Find out path of gltf file
        string path = findGltfFile(archiveDirectory);



        return path;
    }

    /// <summary>
    /// Remove the .gltf file, textures will be overwritten when we unpack the new zip.
    /// </summary>
    /// <param name="uid"></param>
    private void deleteExistingGLTF(string uid)
    {
        string archiveDirectory = Application.temporaryCachePath + "/unzip/" + uid;

        string currentGltf = findGltfFile(archiveDirectory);
        if (currentGltf != "")
        {
            File.Delete(currentGltf);
        }
    }


    /// <summary>
    /// Find the .gltf file used to import the model.
    /// </summary>
    /// <param name="directory"></param>
    /// <returns></returns>
    private string findGltfFile(string directory)
    {
        // Only the folder itself is searched, not its subfolders. If several files match, the last
        // one enumerated wins, and "" is returned when none do.
        var di = new DirectoryInfo(directory);
        string path = "";
        foreach (FileInfo file in di.GetFiles())
        {
            if (isSupportedFile(file.FullName))
                path = file.FullName;
        }
        return path;
    }

    private bool isInsideDirectory(string baseFullPath, string directory, string entryName)
    {
        if (string.IsNullOrEmpty(entryName))
            return false;
        // GetFullPath resolves ".." segments, and Path.Combine returns an absolute entry name in
        // place of directory, so either case fails the ordinal prefix test.
        string targetPath = Path.GetFullPath(Path.Combine(directory, entryName));
        return targetPath.StartsWith(baseFullPath, StringComparison.Ordinal);
    }

    private bool isSupportedFile(string filepath)
    {
        string extension = Path.GetExtension(filepath);
        // The comparison is case-sensitive, so ".GLTF" or ".GLB" does not count.
        return extension == ".gltf" || extension == ".glb";
    }
    #endregion


}
