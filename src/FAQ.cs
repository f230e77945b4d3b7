/*
 * A settings panel whose buttons close it, add missing sort entries, delete the download cache
 * folders, raise the quality level, and export or import the sort table. Start wires every button,
 * shows debug-only objects only in debug mode, and turns hotkeys off while the panel is open.
 * Every action handler first calls OnClickClose, which turns hotkeys back on and destroys the
 * panel. The handler then either asks for confirmation through CreateAlarm and does the work in
 * the confirm callback, or shows a loading overlay around an asynchronous ResourceSortManager
 * call.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Garmetor.Data;
using I2.Loc;
using Newtonsoft.Json.Linq;
using System.Linq;

public class FAQ : BasicUI
{
    public Button CloseBtn;
    public Button FixSortAssetsBtn;
    public Button ClearCacheBtn;
    public Button HighQualityBtn;
    public Button ExportSortBtn;
    public Button ImportSortBtn;
    /// <summary>
    /// Shown only when HyperComment.Instance.debugMode is true. Start applies this once, so
    /// changing debug mode later does not affect an open panel.
    /// </summary>
    public GameObject[] debugFuntion;
    // Start is called before the first frame update
    void Start()
    {
        CloseBtn.onClick.AddListener(OnClickClose);
        FixSortAssetsBtn.onClick.AddListener(OnClickFixSort);
        ClearCacheBtn.onClick.AddListener(OnClickClearCache);
        HighQualityBtn.onClick.AddListener(OnClickHighQuality);
        ExportSortBtn.onClick.AddListener(OnExportSort);
        ImportSortBtn.onClick.AddListener(OnImportSort);
        foreach (var function in debugFuntion)
        {
            function.SetActive(HyperComment.Instance.debugMode);
        }

        // Hotkeys stay disabled while the panel exists. Only OnClickClose turns them back on.
        HotKey.HotKeyReader.Instance.allowHotKey = false;
    }

    /// <summary>
    /// Removes exactly the listeners that Start added, one for each button.
    /// </summary>
    void OnDestroy()
    {
        CloseBtn.onClick.RemoveListener(OnClickClose);
        FixSortAssetsBtn.onClick.RemoveListener(OnClickFixSort);
        ClearCacheBtn.onClick.RemoveListener(OnClickClearCache);
        HighQualityBtn.onClick.RemoveListener(OnClickHighQuality);
        ExportSortBtn.onClick.RemoveListener(OnExportSort);
        ImportSortBtn.onClick.RemoveListener(OnImportSort);
    }

    /// <summary>
    /// Every action handler calls this first. The panel is therefore destroyed and hotkeys are
    /// restored before any confirmation popup or loading overlay appears.
    /// </summary>
    void OnClickClose() 
    {
        HotKey.HotKeyReader.Instance.allowHotKey = true;
        Destroy(gameObject); 
    }

    void OnClickFixSort()
    {
        OnClickClose();
        // The reset runs only after the user confirms. It is skipped when the ID is "guest" or the
        // session is "ghost".
        CreateAlarm("Popup/FAQ/FixResourceSort","Generic/TitleWarning",()=>
        {
         if (User.Instance.ID !="guest" && User.Instance.SESSION != "ghost")
         {
            ResetUserResourceSort();   
         }  
        });
    }

    /// <summary>
    /// Makes sure every resource the user owns has a sort entry. Each user resource is matched by
    /// res_id against the sort list, and a default entry is appended for each one with no match.
    /// Only if something was appended is the whole list stored and the full table sent as JSON.
    /// Example: 3 resources and 2 sort entries give one new root-level entry (layer 0, empty
    /// parent), and then all 3 entries are sent.
    /// </summary>
    void ResetUserResourceSort()
    {
        bool hasMissing = false;
        var userResData = DataStorage.Instance.UserResourceData.GetAllData().Select(item =>
        {
            return item as ResourceData;
        }).ToList();
        var sortDatas = DataStorage.Instance.SortData.GetAllData().Select(item =>
        {
            return item as SortData;
        }).ToList();
        userResData.ForEach(item =>
        {
            // Does a linear Find for each resource, so the cost grows with resources times sort
            // entries.
            var target = sortDatas.Find(sortItem => sortItem.id == item.res_id);
            if (target == null)
            {
                //update sort datas
                hasMissing = true;
                // The Unicode-escaped res_name is decoded once for the log and again for the
                // entry's display name.
                Debug.Log("Find Missing Obj :"+item.res_name.UnicodeToString());
                sortDatas.Add(new SortData()
                {
                    id = item.res_id,
                    name = item.res_name.UnicodeToString(),
                    isExpanded = true,
                    isFolder = false,
                    isShow = true,
                    isSelect = false,
                    layer = 0,
                    parent = ""
                });
            }
        });
        //update sql
        if (hasMissing)
        {
            // Stores the merged list, including the existing entries, not just the new ones.
            DataStorage.Instance.SortData.AddDatas(sortDatas.Select(item =>
            {
                return (item as UnitData);
            }).ToList());
            JArray jArray = new JArray();
            // The JSON is rebuilt from storage after AddDatas, so it reflects what SortData now
            // holds rather than the local list.
            DataStorage.Instance.SortData.GetAllData().ForEach(item =>
            {
                var sortData = item as SortData;
                jArray.Add(sortData.ToJson());
            });
            ResourceSortManager.Instance.UpdateSortTable(jArray);
        }
    }
    void OnClickClearCache()
    {
        OnClickClose();
        // Cache deletion is refused while the current state is EditState. The user is told to
        // return to the home page instead.
        if(MainMono.Instance.currentState.GetType() != typeof(EditState))
        {
            CreateAlarm("Popup/FAQ/DeleteCacheFile","Generic/TitleWarning",()=>
            {
                DeleteCacheFile();
            }); 
        }     
        else
        {
            PopupView.ShowSimpleAlarmPopup(LocalizationManager.GetTranslation("Popup/FAQ/PleaseReturnHomePage"));
        }   
    }

    void OnClickHighQuality()
    {
        OnClickClose();
        CreateAlarm("Popup/FAQ/HighQuallitySetting","Generic/TitleWarning",()=>
        {
            // The second argument asks Unity to apply expensive changes, such as anti-aliasing,
            // right away.
            QualitySettings.SetQualityLevel(5, true);
        }); 
    }

    void OnExportSort()
    {
        //匯出排序表
        OnClickClose();
        Loading.Instance.ShowSimple();
        // The loading overlay is removed only inside the completion callback.
        ResourceSortManager.Instance.OutputSortTable(()=>
        {
            Loading.Instance.Remove();
        });
    }

    void OnImportSort()
    {
        // 上傳排序表
        OnClickClose();
        Loading.Instance.ShowSimple();
        ResourceSortManager.Instance.ReplaceSortTable(()=>
        {
            Loading.Instance.Remove();
            // The panel refreshes no view itself; this popup is the only feedback after the
            // import.
            PopupView.ShowSimpleAlarmPopup("排序表更新完畢，請手動更新介面，程式不會自動更新UI");
        });
    }

    /// <summary>
    /// Recursively deletes the downloadsV3 folder under both the persistent data path and the
    /// temporary cache path. Each folder is checked for existence first, so a missing folder is
    /// skipped instead of throwing.
    /// </summary>
    void DeleteCacheFile()
    {
        //刪除clone asset
        string catchFolder = "downloadsV3";
        DirectoryInfo outputDirectory = new DirectoryInfo(Application.persistentDataPath + Path.DirectorySeparatorChar + catchFolder);
        if (Directory.Exists(outputDirectory.FullName))
        {
            outputDirectory.Delete(true);
        }
        DirectoryInfo tempOutputDirectory = new DirectoryInfo(Application.temporaryCachePath + Path.DirectorySeparatorChar + catchFolder);
        if (Directory.Exists(tempOutputDirectory.FullName))
        {
            tempOutputDirectory.Delete(true);
        }
    }

    /// <summary>
    /// Runs callback only when the alarm's confirm action fires. A null callback would throw at
    /// that point.
    /// </summary>
    void CreateAlarm(string msg,string title, System.Action callback)
    {
        PopupView.ShowAlarmPopup(msg, title, () =>
        {
            callback.Invoke();
        });
    }
}
