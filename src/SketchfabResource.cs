/*
 * An external-resource provider backed by the model search service. The first Init creates
 * rootDataList and logs in, and a successful login starts the first search, sorted by likes. Every
 * search sends _lastQuery plus an optional cursor. handleSearch then rebuilds rootDataList and the
 * paging flags and either finishes the pending Init or refreshes the popup. Paging moves three
 * cursor strings, and OnSearch resets them and rebuilds the query. A download fetches the archive,
 * converts it to GLB, uploads it as a user resource, and passes the stored resource to the base
 * download.
 */
using System.Collections.Generic;
using Garmetor.Data;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.IO;
using System.IO.Compression;
using System;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class SketchfabResource : ExternalManager
{
    public SketchfabFunction sketchfabFunction;
    public SketchfabLoginPage sketchfabLoginPage;
    public GameObject loginRoot;
    /// <summary>
    /// Paging cursors are kept as strings, and both "" and "null" are treated as no cursor.
    /// </summary>
    private string _prevCursor = "";
    private string _currentCursor = "";
    private string _nextCursor = "";    

    /// <summary>
    /// Holds resIDs whose fetch, convert and upload is still running, so a result that reappears
    /// shows as downloading.
    /// </summary>
    List<string> downloadingList = new List<string>();

    private const string INITIAL_SEARCH = "&sort_by=-likeCount";
    private string _lastQuery;

    /// <summary>
    /// Set only during the first Init. handleSearch invokes it once and clears it, which decides
    /// between finishing Init and refreshing the popup.
    /// </summary>
    Action onInitFinish;

    /// <summary>
    /// A null rootDataList means the provider is not initialized yet, so Init shows the login root
    /// and logs in. Later calls only show or hide the login root according to userLogin and then
    /// defer to base.Init.
    /// </summary>
    public override void Init(Action callback)
    {
        if (rootDataList == null)
        {
            rootDataList = new List<ExternalResourceData>();
            onInitFinish = callback;
            loginRoot.SetActive(true);
            // On login failure rootDataList is reset to null, so the next Init tries again.
            sketchfabFunction.Login("sketchfab-account@service.example", "YOUR_SKETCHFAB_PASSWORD", startInitialSearch, (String errorMsg) => { rootDataList = null; });
        }
        else
        {
            if (sketchfabFunction.userLogin == true)
            {
                loginRoot.SetActive(false);
            }
            else { loginRoot.SetActive(true); }
            base.Init(callback);
        }
    }

    public override void Close()
    {
        // The login root is hidden only after Init has created the list.
        if (rootDataList != null)
            loginRoot.SetActive(false);
    }

    public void startInitialSearch()
    {
        // The first search always uses this fixed like-count sort. OnSearch later builds new
        // queries starting from this one.
        _lastQuery = Urls.searchEndpoint + INITIAL_SEARCH;
        startSearch("");
    }

    public void startSearch(string cursor = "")
    {
        sketchfabFunction.Search(_lastQuery, cursor, handleSearch);
    }
    /// <summary>
    /// Parses one page of results. If "results" is missing, it returns early and leaves the list,
    /// the cursors and the flags unchanged.
    /// </summary>
    private void handleSearch(String response)
    {
        JObject o = Utils.JSONParse(response);
        JArray results = (JArray)o["results"];
        if (results == null) return;

        if (o["cursors"] != null)
        {
            // Works out the previous cursor from the new next cursor. If it parses to 24, the
            // previous cursor is cleared; otherwise the old _nextCursor minus 24 is used when one
            // exists. Example: old next "48" and new next "72" give prev "24".
            if (Int32.TryParse(o["cursors"]["next"].ToString(),out int newHead) == true)
            {
                if (newHead == 24) { _prevCursor = ""; }
                else if (_nextCursor != "null" && _nextCursor != ""){
                    _prevCursor = (int.Parse(_nextCursor) - 24).ToString() ?? "";
                }
            }
            _nextCursor = o["cursors"]["next"].ToString();
        }
        // A set, nonzero current cursor overrides the value above: current "48" gives prev "24".
        if (!string.IsNullOrEmpty(_currentCursor)&&_currentCursor!="0")
        {
            _prevCursor = (int.Parse(_currentCursor) - 24).ToString() ?? "";
        }
        // The previous-page flag depends on the current cursor and the next-page flag on the next
        // cursor, not on _prevCursor.
        if (string.IsNullOrEmpty(_currentCursor) || _currentCursor == "0") hasPrePage = false; else hasPrePage = true;
        if (string.IsNullOrEmpty(_nextCursor) || _nextCursor == "null") hasNextPage = false; else hasNextPage = true;

        // The list is cleared first, so isInModels only removes duplicates within this one
        // response.
        rootDataList.Clear();
        foreach (JObject result in results)
        {
            if (!isInModels(result["uid"].ToString()))
            {
                ExternalResourceData data = new ExternalResourceData()
                {
                    title = StringVaildFix(result["name"].ToString()),
                    resID = result["uid"].ToString(),
                    creatDateTime = DateTime.Parse(result["publishedAt"].ToString()),
                    author = "Sketchfab",
                };

                data.author = result["user"]["displayName"].ToString();
                data.describe = richifyText(result["description"].ToString());
                // Compares the title against the user's stored resource names.
                data.isDownload = isDownloaded(data.title);
                data.isDownloading = isDownloading(result["uid"].ToString());
                data.faceCount = (int)result["faceCount"];
                data.likeNum = (int)result["likeCount"];
                data.downloadNum = (int)result["viewCount"];
                data.fileSize = (int)result["archives"]["gltf"]["size"];
                data.hasAnimation = ((int)result["animationCount"] > 0) ;
                // Every result gets the same fixed license string; no license field is read from
                // the response.
                data.license = "https://creativecommons.org/licenses/by/4.0/";
                // The detail preview uses the widest thumbnail narrower than 721 pixels.
                data.previewUrl = getThumbnailUrl(result, 721);
                rootDataList.Add(data);
                extractUidFromUrl(getThumbnailUrl(result,257));
            }
        }
        // afterSearchDataList points to the same list instance as rootDataList, not to a copy.
        afterSearchDataList = rootDataList;
        if (onInitFinish != null)
        {
            onInitFinish?.Invoke();
            onInitFinish = null;
        }
        else
        {
            popup.UpdateItemData();
        }
    }

    /// <summary>
    /// Removes "&lt;br&gt;" tags only; any other markup is left in place.
    /// </summary>
    private string richifyText(string text)
    {
        if (text != null)
            text = text.Replace("<br>", "");
        return text;
    }

    private bool isInModels(String uid)
    {
        foreach (ExternalResourceData model in rootDataList)
        {
            if (model.resID == uid)
                return true;
        }
        return false;
    }

    private String extractUidFromUrl(String url)
    {
        String[] urlParts = url.Split('/');
        return urlParts[4];
    }

    /// <summary>
    /// Sorts the widths in descending order and returns the first one strictly below maxWidth. For
    /// widths 1024, 720 and 256: maxWidth 721 gives 720, and the default 257 gives 256. Returns
    /// null if none is narrower. Two images with the same width make Dictionary.Add throw.
    /// </summary>
    private String getThumbnailUrl( JObject node,int maxWidth =257)
    {
        JArray images = (JArray)node["thumbnails"]["images"];
        Dictionary<int, String> widths = new Dictionary<int, string>();
        List<int> availablewidths = new List<int>();
        foreach (JObject image in images)
        {
            widths.Add((int)image["width"], image["url"].ToString());
            availablewidths.Add((int)image["width"]);
        }
        availablewidths.Sort();
        availablewidths.Reverse();
        foreach (int width in availablewidths)
        {
            if (width < maxWidth)
            {
                return widths[width];
            }
        }
        return null;
    }

    /// <summary>
    /// Does a linear scan over all user resources, matching res_name exactly.
    /// </summary>
    private bool isDownloaded(string name)
    {
        foreach (var resData in DataStorage.Instance.UserResourceData.GetAllData())
        {
            ResourceData data = resData as ResourceData;
            if (data.res_name == name) return true;
        }
        return false;
    }

     private bool isDownloading(string resID) {
        foreach(String downloadingId in downloadingList){
            if(downloadingId == resID) return true;
        }
        return false;
    }

    /// <summary>
    /// A missing next cursor is only logged as an error, and the search still runs. The current
    /// cursor moves to the next one before the request is sent.
    /// </summary>
    public override void NextPage()
    {
        currentPage++;
        if (!hasNextResults())
        {
            Debug.LogError("No next results");
        }
        // Cleared before the response arrives, so the list is empty while the request is in
        // flight.
        rootDataList.Clear();
        _currentCursor = _nextCursor;
        string cursor = "&cursor=" + _nextCursor;
        startSearch(cursor);
    }

    public override void PrePage()
    {
        currentPage--;
        if (!hasPreviousResults())
        {
            Debug.LogError("No pre results");
        }
        rootDataList.Clear();
        _currentCursor = _prevCursor;
        string cursor = "&cursor=" + _prevCursor;
        startSearch(cursor);
    }

    /// <summary>
    /// Any non-empty string counts, including "null".
    /// </summary>
    public bool hasNextResults()
    {
        return _nextCursor.Length > 0;
    }

    /// <summary>
    /// Treats both "" and "null" as no previous page.
    /// </summary>
    public bool hasPreviousResults()
    {
        return _prevCursor != "null" && _prevCursor.Length > 0;
    }

    /// <summary>
    /// Fills the dropdown with nineteen localized options in a fixed order, with All first.
    /// </summary>
    public override void UpdateCategoryList(Dropdown categoryDropdown)
    {
        categoryDropdown.ClearOptions();

        Dropdown.OptionData actOption = new Dropdown.OptionData(LocalizationManager.GetTranslation("Popup/ExternalResource/Category/All"));
        Dropdown.OptionData creOption = new Dropdown.OptionData(LocalizationManager.GetTranslation("Popup/ExternalResource/Category/Creature"));
        Dropdown.OptionData petsOption = new Dropdown.OptionData(LocalizationManager.GetTranslation("Popup/ExternalResource/Category/Pets"));
        Dropdown.OptionData vehOption = new Dropdown.OptionData(LocalizationManager.GetTranslation("Popup/ExternalResource/Category/Vehicle"));
        Dropdown.OptionData buldingOption = new Dropdown.OptionData(LocalizationManager.GetTranslation("Popup/ExternalResource/Category/Building"));
        Dropdown.OptionData furnitOption = new Dropdown.OptionData(LocalizationManager.GetTranslation("Popup/ExternalResource/Category/Furniture"));
        Dropdown.OptionData natOption = new Dropdown.OptionData(LocalizationManager.GetTranslation("Popup/ExternalResource/Category/Natural"));
        Dropdown.OptionData foodOption = new Dropdown.OptionData(LocalizationManager.GetTranslation("Popup/ExternalResource/Category/Food"));
        Dropdown.OptionData tecOption = new Dropdown.OptionData(LocalizationManager.GetTranslation("Popup/ExternalResource/Category/Technology"));
        Dropdown.OptionData artOption = new Dropdown.OptionData(LocalizationManager.GetTranslation("Popup/ExternalResource/Category/Art"));
        Dropdown.OptionData histOption = new Dropdown.OptionData(LocalizationManager.GetTranslation("Popup/ExternalResource/Category/History"));
        Dropdown.OptionData elecOption = new Dropdown.OptionData(LocalizationManager.GetTranslation("Popup/ExternalResource/Category/Electrics"));
        Dropdown.OptionData fasOption = new Dropdown.OptionData(LocalizationManager.GetTranslation("Popup/ExternalResource/Category/Fashion"));
        Dropdown.OptionData musicOption = new Dropdown.OptionData(LocalizationManager.GetTranslation("Popup/ExternalResource/Category/Music"));
        Dropdown.OptionData newsOption = new Dropdown.OptionData(LocalizationManager.GetTranslation("Popup/ExternalResource/Category/News"));
        Dropdown.OptionData personOption = new Dropdown.OptionData(LocalizationManager.GetTranslation("Popup/ExternalResource/Category/Person"));
        Dropdown.OptionData placeOption = new Dropdown.OptionData(LocalizationManager.GetTranslation("Popup/ExternalResource/Category/Place"));
        Dropdown.OptionData sportOption = new Dropdown.OptionData(LocalizationManager.GetTranslation("Popup/ExternalResource/Category/Sport"));
        Dropdown.OptionData weaponOption = new Dropdown.OptionData(LocalizationManager.GetTranslation("Popup/ExternalResource/Category/Weapon"));

        List<Dropdown.OptionData> categories = new List<Dropdown.OptionData>
        {
            actOption,
            creOption,
            petsOption,
            vehOption,
            buldingOption,
            furnitOption,
            natOption,
            foodOption,
            tecOption,
            artOption,
            histOption,
            elecOption,
            fasOption,
            musicOption,
            newsOption,
            personOption,
            placeOption,
            sportOption,
            weaponOption,
        };

        categoryDropdown.AddOptions(categories);
    }
    /// <summary>
    /// Starts again from page 0 with no cursors and keeps the keyword, order and category on the
    /// base fields.
    /// </summary>
    public override void OnSearch(string key, int category, int order)
    {
        currentPage = 0;
        _prevCursor = "";
        _currentCursor = "";
        _nextCursor = "";
        keyword = key;
        orderIdx = order;
        categoryIdx = category;
        // The new query is built from the previous _lastQuery, not from the initial search string.
        _lastQuery = sketchfabFunction.PhraseSearchQuery(_lastQuery, keyword, categoryIdx, orderIdx);
        startSearch();
    }
    /// <summary>
    /// Marks a copy of the item as downloading, fetches the glTF, and converts it to a GLB named by
    /// its resID. It then sets resourceUrl on the original item and uploads that item. The upload
    /// callback deletes the fetched folder whatever the outcome. On an error message it refreshes
    /// the payment data, shows and logs the message, calls OnError and unmarks the item. On success
    /// it unmarks the item, swaps the copy's resID for the stored res_id, and runs the base
    /// download.
    /// </summary>
    public override void StartDownloadResource(ExternalResourceData item, Action<float> OnProgress, Action OnComplete, Action OnError)
    {
        var copyItem = item.Copy(item);
        downloadingList.Add(copyItem.resID);
        sketchfabFunction.fetchGLTFModel(copyItem, OnProgress, (resourcePath) =>
        {
            gLTF2glbConvertor gltfConvertor = new gLTF2glbConvertor();
            gltfConvertor.ConvertToGLB(resourcePath, copyItem.resID, (path) =>
            {
                item.resourceUrl = path;
                new UserReosurce().Upload(item, async (errorMsg) =>
                {
                    DeleteSketchfabCatchFile(resourcePath);
                    if (!String.IsNullOrEmpty(errorMsg))
                    {
                        await DataHelper.Instance.SetupPaymentData(User.Instance.ID);
                        PopupView.ShowSimpleAlarmPopup(errorMsg);
                        LogFile.Instance.WriteLog(errorMsg, true);
                        OnError?.Invoke();
                        downloadingList.Remove(copyItem.resID);
                        return;
                    }
                    downloadingList.Remove(copyItem.resID);
                    //retrive new download resourcedata 
                    foreach (var resData in DataStorage.Instance.UserResourceData.GetAllData())
                    {
                        ResourceData data = resData as ResourceData;
                        // Matches the stored resource by title; if several match, the last one
                        // wins.
                        if (data.res_name == copyItem.title)
                        {
                            copyItem.resID = data.res_id;
                        }
                    }

                    // Runs only after a successful upload.
                    base.StartDownloadResource(copyItem, OnProgress, OnComplete, OnError);
                });
            });
        });
    }

    /// <summary>
    /// Deletes the whole parent folder of path recursively, not just the file.
    /// </summary>
    private void DeleteSketchfabCatchFile(string path)
    {
        var parentDir = Path.GetDirectoryName(path);
        DirectoryInfo outputDirectory = new DirectoryInfo(parentDir);
        if (Directory.Exists(outputDirectory.FullName))
        {
            outputDirectory.Delete(true);
        }
    }

    /// <summary>
    /// Removes every character that is invalid in a file name or a path; for example "a/b" becomes
    /// "ab".
    /// </summary>
    private String StringVaildFix(String name)
    {
        string regexInvalidFiles = new string(Path.GetInvalidFileNameChars());
        string regexInvalidPath = new string(Path.GetInvalidPathChars());
        regexInvalidFiles += regexInvalidPath;
        for (int i = 0; i < regexInvalidFiles.Length; i++)
        {
            char c = regexInvalidFiles[i];
            name = name.Replace(c.ToString(), "");
        }
        return name;
    }
}
