/*
 * Serves as the base data source behind the external resource popup. It holds the current search
 * results, paging flags and filter state that the popup reads, and it marks each result as
 * downloaded by matching its title against the user's stored sort data. The virtual Init,
 * UpdateValue, OnSearch and paging methods are meant to be overridden; the base versions only run
 * the callback or ask the popup to redraw. Preview images go through DownloadManager by task
 * index, so a caller can cancel its earlier request. StartDownloadResource refreshes the user's
 * payment data before it reports completion.
 */
using System;
using System.Collections.Generic;
using Garmetor.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ExternalManager : MonoBehaviour
{
    /// <summary>
    /// Must be assigned before any method that redraws is called; the popup sets it in Init, in
    /// UpdateValue and when the source is switched.
    /// </summary>
    public ExternalResourcePopup popup;
    /// <summary>
    /// Stays null until a derived source fills it; OnEnable uses null to skip the downloaded-state
    /// refresh.
    /// </summary>
    protected List<ExternalResourceData> rootDataList = null;
    /// <summary>
    /// The list the popup draws from, one entry per item tile in display order.
    /// </summary>
    public List<ExternalResourceData> afterSearchDataList;
    public string keyword = "";
    private ExternalResourceData currentData;
    public int currentPage = 0;
    public int categoryIdx = 0;
    public int orderIdx = 0;
    public bool hasNextPage = false;
    public bool hasPrePage = false;

    /// <summary>
    /// The base version has no data to load and only runs the callback, which the popup uses to
    /// redraw items, search state and usage.
    /// </summary>
    virtual public void Init(Action callback)
    {
        if (callback != null)
        {
            callback();
        }
    }

    virtual public void UpdateValue(Action callback)
    {
        if (callback != null)
        {
            callback();
        }
    }

    virtual public void Close()
    {

    }

    virtual public void UpdateCategoryList(Dropdown categoryDropdown)
    {

    }

    /// <summary>
    /// Ignores its arguments; the popup shows a loading overlay before calling this, and
    /// UpdateItemData removes it.
    /// </summary>
    virtual public void OnSearch(string key, int category, int order)
    {
        popup.UpdateItemData();
    }

    virtual public void NextPage()
    {
        popup.UpdateItemData();
    }
    virtual public void PrePage()
    {
        popup.UpdateItemData();
    }

    /// <summary>
    /// Re-checks downloaded flags each time the component is re-enabled, but only once a source has
    /// populated rootDataList.
    /// </summary>
    private void OnEnable()
    {
        if (rootDataList != null)
        {
            RefreshDownloadWarmimg();
        }
    }

    /// <summary>
    /// A result is marked downloaded when some stored sort entry's "name" field equals the result's
    /// title; the popup then redraws.
    /// </summary>
    virtual public void RefreshDownloadWarmimg()
    {
        var checkList = GetUserSortData();
        foreach (var item in afterSearchDataList)
        {
            if (isDownloaded(GetUserSortData(), item.title, "name"))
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

    /// <summary>
    /// Linear scan that converts each entry to JSON and compares the chosen field's string form to
    /// id; for entries named A, B and C and id B, it returns true on the second entry.
    /// </summary>
    protected bool isDownloaded(List<UnitData> rawDatas, string id, string key)
    {
        foreach (var raw in rawDatas)
        {
            if (raw.ToJson()[key].ToString() == id)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Cancels the task at idx first unless idx is -1, the caller's marker for no pending request.
    /// It then starts a texture download and returns the new task index, which the caller keeps for
    /// later cancellation.
    /// </summary>
    public int DownloadPreviewImg(int idx, ExternalResourceData itemData, Action<float> progressCallback, Action<Texture2D> callback)
    {
        if (idx != -1)
        {
            CancelDownloadingTask(idx);
        }

        if (string.IsNullOrEmpty(itemData.previewUrl))
        {
            callback(null);
        }

        idx = DownloadManager.Instance.Download(
                    itemData.previewUrl,
                    DownloadHandler.DownloadType.Texture,
                    progress =>
                    {
                        progressCallback(progress);
                    },
                    errorMsg =>
                    {

                    },
                    (texObj, catchFile) =>
                    {
                        // The callback receives null when the downloaded object is not a
                        // Texture2D.
                        Texture2D tex = texObj as Texture2D;
                        callback(tex);
                    });
        return idx;
    }

    private void CancelDownloadingTask(int idx)
    {
        if (DownloadManager.Instance != null)
        {
            DownloadManager.Instance.CancelTask(idx);
        }
    }


    /// <summary>
    /// Base version only refreshes the quota from the server and reports completion. OnProgress is
    /// never called here; OnError is called when the quota refresh fails.
    /// </summary>
    public virtual async void StartDownloadResource(ExternalResourceData item, Action<float> OnProgress, Action OnComplete, Action OnError)
    {
        //更新用量
        try
        {
            // Refreshes the stored payment record so the used and maximum storage figures match
            // the server before the popup redraws usage.
            JObject res = await APISender.Instance.GetUserPayment(User.Instance.ID);
            User.Instance.UpdatePayment(JsonConvert.DeserializeObject<PaymentData>(res["data"].ToString()));
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            OnError();
            return;
        }
        popup.UpdateUsageInfo();
        OnComplete();
    }

    protected List<UnitData> GetUserSortData()
    {
        return DataStorage.Instance.SortData.GetAllData();
    }

    /// <summary>
    /// Over size means the file would reach or exceed the total quota, or the file alone exceeds
    /// the single-file limit; with 80 used, 100 max and a 20 file, 80+20&gt;=100 gives true.
    /// </summary>
    public bool IsItemOverSize(ExternalResourceData data)
    {
        long fileSize = data.fileSize;
        long userSize = User.Instance.GetUsedStorageSize();
        long maxSize = User.Instance.GetMaxStorageSize();

        if (fileSize + userSize >= maxSize || data.fileSize > User.Instance.GetMaxSingleFbxFileSize())
        {
            return true;
        }
        return false;
    }
}
