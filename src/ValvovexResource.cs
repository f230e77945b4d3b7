/*
 * Supplies the online resource list to the external resource popup as an ExternalManager.
 * GetValvovexResourceList asks APISender for one category, rebuilds rootDataList and DataStorage's
 * online resource store from the reply, and flags the entries the user already owns. OnSearch
 * filters rootDataList by title, sorts it by the chosen order and cuts out a 24-item page, setting
 * hasPrePage and hasNextPage before telling the popup to redraw; NextPage and PrePage move
 * currentPage and rerun it. StartDownloadResource registers the resource with the user's account
 * and stores a ResourceData record before handing off to the base download.
 */
using Garmetor.Data;
using UnityEngine.UI;
using I2.Loc;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Networking;
using UnityEngine;
using System.Threading.Tasks;

public class ValvovexResource : ExternalManager
{
    public static string ResCacheTableName = "resource_cache_tableV3";
    /// <summary>
    /// The ten entries line up in order with the ten dropdown options built in UpdateCategoryList.
    /// category indexes into this array, so any value outside 0 to 9 throws.
    /// </summary>
    public static string[] categoryArgs = { "", "characters", "animals", "vehicles", "architecture", "furniture", "plants", "food", "education", "others" };

    /// <summary>
    /// Fetches only on first use; once rootDataList exists, the cached list is kept and the call
    /// goes straight to base.Init.
    /// </summary>
    public override async void Init(Action callback)
    {
        if (rootDataList == null)
        {
            await GetValvovexResourceList(0, 0, 0);
            OnSearch("", 0, 0);
            base.Init(callback);
        }
        else
        {
            base.Init(callback);
        }
    }

    /// <summary>
    /// Always refetches category 0 and reruns the search before base.Init.
    /// </summary>
    public override async void UpdateValue(Action callback)
    {
        await GetValvovexResourceList(0, 0, 0);
        OnSearch("", 0, 0);
        base.Init(callback);
    }

    private async Task GetValvovexResourceList(int mainType, int subType, int category)
    {

        // Each call replaces rootDataList with a new list built from this reply, and the
        // OnlineResource store is renewed and refilled from the same entries.
        var json = await APISender.Instance.GetOnlineResource(categoryArgs[category]);
        rootDataList = new List<ExternalResourceData>();
        DataStorage.Instance.OnlineResource.RenewData(true);
        var list = (Newtonsoft.Json.Linq.JArray)json["data"]["online_res_list"];
        for (int i = 0; i < list.Count; i++)
        {
            DataStorage.Instance.OnlineResource.AddData((Newtonsoft.Json.Linq.JObject)list[i]);
            var resourceData = new ExternalResourceData();
            // resIndex is the entry's position in the server's list.
            resourceData.resIndex = i;
            resourceData.likeNum = (int)list[i]["like"];
            // create_date is split on '-' into year, month and day; each part must be a bare
            // integer, or int.Parse throws.
            var vs = list[i]["create_date"].ToString().Split('-');
            resourceData.creatDateTime = new DateTime(int.Parse(vs[0]), int.Parse(vs[1]), int.Parse(vs[2]));
            resourceData.downloadNum = (int)list[i]["downloads"];
            resourceData.title = list[i]["title"].ToString();
            resourceData.resID = list[i]["res_id"].ToString();
            resourceData.resourceUrl = list[i]["res_url"].ToString();
            resourceData.previewUrl = list[i]["prev_img_url"].ToString();
            resourceData.describe = list[i]["descr"].ToString();
            // An empty data_size gives 0; otherwise the text goes through MeasuresTools to become
            // a byte count.
            resourceData.fileSize = string.IsNullOrEmpty(((Newtonsoft.Json.Linq.JContainer)list[i])["data_size"].ToString())? 0:MeasuresTools.ConverSizeToByte(MeasuresTools.ConvertOtherUnitToBytes(list[i]["data_size"].ToString()));
            resourceData.hasAnimation = (bool)list[i]["has_anim"];
            var voice = DataStorage.Instance.SettingData.GetAllData()[0];
            rootDataList.Add(resourceData);
        }
        // Runs after the list is built so the new entries get their isDownload flags.
        GetUserValvovexResourceList();
    }

    private void GetUserValvovexResourceList()
    {
        // Each user resource marks the first rootDataList entry with the same res_id; nothing here
        // sets a flag back to false.
        foreach (var data in DataStorage.Instance.UserResourceData.GetAllData())
        {
            var local = data as ResourceData;
            foreach (var item in rootDataList)
            {
                if (item.resID == local.res_id)
                {
                    item.isDownload = true;
                    break;
                }
            }
        }
    }

    public override void UpdateCategoryList(Dropdown categoryDropdown)
    {
        // Rebuilds the dropdown from scratch with ten localised options.
        categoryDropdown.ClearOptions();
        //All
        var allOption = new Dropdown.OptionData(LocalizationManager.GetTranslation("Popup/ExternalResource/Category/All"));

        //Human
        var peopleOption = new Dropdown.OptionData(LocalizationManager.GetTranslation("Popup/ExternalResource/Category/Person"));

        //animals
        var animalsOption = new Dropdown.OptionData(LocalizationManager.GetTranslation("Popup/ExternalResource/Category/Animals"));

        //Vehicle
        var vehicleOption = new Dropdown.OptionData(LocalizationManager.GetTranslation("Popup/ExternalResource/Category/Vehicle"));

        //Building
        var ictOption = new Dropdown.OptionData(LocalizationManager.GetTranslation("Popup/ExternalResource/Category/Building"));

        //Furniture
        var furnitureOption = new Dropdown.OptionData(LocalizationManager.GetTranslation("Popup/ExternalResource/Category/Furniture"));

        //botany
        var botanyOption = new Dropdown.OptionData(LocalizationManager.GetTranslation("Popup/ExternalResource/Category/Plant"));

        //food
        var foodOption = new Dropdown.OptionData(LocalizationManager.GetTranslation("Popup/ExternalResource/Category/Food"));

        //education
        var educationOption = new Dropdown.OptionData(LocalizationManager.GetTranslation("Popup/ExternalResource/Category/Education"));

        var otherOption = new Dropdown.OptionData(LocalizationManager.GetTranslation("Popup/ExternalResource/Category/Other"));

        IEnumerable<Dropdown.OptionData> enumerable = new List<Dropdown.OptionData>()
        {
            allOption,
            peopleOption,
            animalsOption,
            vehicleOption,
            ictOption,
            furnitureOption,
            botanyOption,
            foodOption,
            educationOption,
            otherOption
        };

        categoryDropdown.AddOptions(enumerable.ToList());
    }

    public override async void OnSearch(string key, int category, int order)
    {
        // Starts empty, so when rootDataList is empty or order is not 0, 1 or 2, the page is
        // empty.
        afterSearchDataList = new List<ExternalResourceData>();
        // Any change of keyword, category or order returns to the first page.
        if (keyword != key || categoryIdx != category || orderIdx != order)
        {
            currentPage = 0;
        }
        keyword = key;
        orderIdx = order;
        // Only a category change goes back to the server. Otherwise the cached rootDataList is
        // filtered again, and with no await on that path the method finishes before returning to
        // its caller.
        if (categoryIdx != category)
        {
            categoryIdx = category;
            await GetValvovexResourceList(0, 0, categoryIdx);
            if (rootDataList.Count > 0)
            {
                if (orderIdx == 0)
                {
                    // Titles are decoded with UnicodeToString and must contain key as an ordinal,
                    // case-sensitive substring; an empty key keeps every non-empty title. Order 0
                    // sorts by likes, 1 by creation date and 2 by downloads, all descending.
                    afterSearchDataList = rootDataList.Where(z => !string.IsNullOrEmpty(z.title) && z.title.UnicodeToString().Contains(key)).OrderByDescending(x => x.likeNum).ToList();

                }
                if (orderIdx == 1)
                {
                    afterSearchDataList = rootDataList.Where(z => !string.IsNullOrEmpty(z.title) && z.title.UnicodeToString().Contains(key)).OrderByDescending(x => x.creatDateTime).ToList();
                }
                if (orderIdx == 2)
                {
                    afterSearchDataList = rootDataList.Where(z => !string.IsNullOrEmpty(z.title) && z.title.UnicodeToString().Contains(key)).OrderByDescending(x => x.downloadNum).ToList();
                }
            }
            if (currentPage == 0)
            {
                hasPrePage = false;
            }
            else
            {
                hasPrePage = true;
            }
            // Page size is 24. With 50 results, page 1 has 50 > 48, so hasNextPage is true and
            // items 24 to 47 are taken; page 2 has 50 > 72 false, so GetRange(48, 2) takes the
            // last two.
            if (afterSearchDataList.Count > (currentPage + 1) * 24)
            {
                hasNextPage = true;
            }
            else
            {
                hasNextPage = false;
            }
            if (afterSearchDataList.Count > (currentPage + 1) * 24)
            {
                afterSearchDataList = afterSearchDataList.GetRange(currentPage * 24, 24);
            }
            else
            {
                // currentPage * 24 must not exceed the result count, or GetRange throws.
                afterSearchDataList = afterSearchDataList.GetRange(currentPage * 24, afterSearchDataList.Count - currentPage * 24);
            }
            popup.UpdateItemData();
        }
        else
        {
            // Same filtering, sorting and paging as above, on the cached list.
            if (rootDataList.Count > 0)
            {
                if (orderIdx == 0)
                {
                    afterSearchDataList = rootDataList.Where(z => !string.IsNullOrEmpty(z.title) && z.title.UnicodeToString().Contains(key)).OrderByDescending(x => x.likeNum).ToList();

                }
                if (orderIdx == 1)
                {
                    afterSearchDataList = rootDataList.Where(z => !string.IsNullOrEmpty(z.title) && z.title.UnicodeToString().Contains(key)).OrderByDescending(x => x.creatDateTime).ToList();
                }
                if (orderIdx == 2)
                {
                    afterSearchDataList = rootDataList.Where(z => !string.IsNullOrEmpty(z.title) && z.title.UnicodeToString().Contains(key)).OrderByDescending(x => x.downloadNum).ToList();
                }
            }
            if (currentPage == 0)
            {
                hasPrePage = false;
            }
            else
            {
                hasPrePage = true;
            }
            if (afterSearchDataList.Count > (currentPage + 1) * 24)
            {
                hasNextPage = true;
            }
            else
            {
                hasNextPage = false;
            }
            if (afterSearchDataList.Count > (currentPage + 1) * 24)
            {
                afterSearchDataList = afterSearchDataList.GetRange(currentPage * 24, 24);
            }
            else
            {
                afterSearchDataList = afterSearchDataList.GetRange(currentPage * 24, afterSearchDataList.Count - currentPage * 24);
            }
            popup.UpdateItemData();
        }
    }

    public override void NextPage()
    {
        // Passing the stored keyword, category and order keeps currentPage from being reset, and
        // no refetch happens, so OnSearch has already refreshed the page when the extra
        // UpdateItemData runs.
        currentPage++;
        OnSearch(keyword, categoryIdx, orderIdx);
        popup.UpdateItemData();
    }

    public override void PrePage()
    {
        // Expects currentPage > 0 beforehand; at page 0 the new start index would be negative and
        // GetRange in OnSearch would throw.
        currentPage--;
        OnSearch(keyword, categoryIdx, orderIdx);
        popup.UpdateItemData();
    }

    public override async void StartDownloadResource(ExternalResourceData item, Action<float> OnProgress, Action OnComplete, Action OnError)
    {
        // The server registration finishes before the local record is built; default_shader_name
        // is copied from the OnlineResource entry stored by GetValvovexResourceList.
        await APISender.Instance.AddOnlineResourceToUser(User.Instance.ID, item.resID);
        var data = DataStorage.Instance.OnlineResource.GetDataById(item.resID) as ResourceData;
        string path = "";
        // The state's exact type must be EditState, not a subclass; then path takes
        // GetResourceBoxCurrentPath().id from the edit mediator, otherwise it stays empty.
        if (MainMono.Instance.currentState.GetType() == typeof(EditState))
        {
            path = (MainMono.Instance.currentState.basicMediator as EditMediator).GetResourceBoxCurrentPath().id;
        }
        var ud = new ResourceData() { res_id = item.resID, res_name = item.title, main_type = "model", sub_type = "glb", res_url = item.resourceUrl, snapshot_url = item.previewUrl, default_shader_name = data.default_shader_name, resource_type = ResourceType.OnlineResource.ToString(),path = path };
        // The user record exists before base.StartDownloadResource runs, whatever that call's
        // outcome.
        DataStorage.Instance.UserResourceData.AddData(ud);
        base.StartDownloadResource(item, OnProgress, OnComplete, OnError);
    }

    public override void RefreshDownloadWarmimg()
    {
        // Only the current page in afterSearchDataList is rechecked, against GetUserSortData via
        // isDownloaded with key "id". Each flag is set either way before the popup redraws.
        var allDates = GetUserSortData();

        foreach (var item in afterSearchDataList)
        {
            if (isDownloaded(allDates, item.resID, "id"))
            {
                item.isDownload = true;
            }
            else
            {
                item.isDownload = false;
            }
        }

        popup.UpdateItemData();
    }
}
