/*
 * Shows the signed-in user's resource library as a browsable folder tree and lets the user select,
 * drag-move, add, delete and download its items. The stored sort table is a flat ordered list
 * whose entries carry a parent id and a layer. RenewSortData joins that table with the stored
 * resources into resourceItemDatas, and the infinite scroll shows rows by their index in that
 * list. currentParent is the folder being viewed, and parentIndex and parentOffest locate it in
 * the stored table so new entries go right after it. Setup must run first: after a session check
 * it wires the buttons and the SortData.OnUpdate subscription, and OnDestroy undoes the
 * subscriptions. The move methods reorder resourceItemDatas and then write the whole order back
 * with RenewData.
 */
using System;
using System.Collections;
using Garmetor.Data;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Engine;
using HotKey;
using I2.Loc;
using SFB;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Object = System.Object;

public class ResourcePopup : BasicUI
{
    /// <summary>
    /// Raised with the new folder's entry two frames after AddFolder stores it.
    /// </summary>
    public Action<SortData> OnAddFolder;
    /// <summary>
    /// Raised when selection flags change, from SelectItem and from a click outside selectArea, so
    /// the item views can redraw their selected state.
    /// </summary>
    public Action UpdateResourceUI;

    public Button closeBtn;

    public PathItemManager pathItemManager;
    public ResourceFilter resourceFilter;
    public AddResource addResource;
    /// <summary>
    /// Made visible only by a filtered Search that matches nothing; every other refresh hides it.
    /// </summary>
    public GameObject searchNoResource;

    /// <summary>
    /// Its rows are identified by indexes into resourceItemDatas, so any reordering or rebuild of
    /// that list changes which item each row id points to.
    /// </summary>
    public InfinityScroll infinityScrollResource;
    public Scrollbar resourceSlider;
    /// <summary>
    /// Set true only inside the scroll's Init callback; until then RenewSortData fills no rows and
    /// Update ignores clicks outside selectArea.
    /// </summary>
    private bool isResourceInit = false;

    /// <summary>
    /// Synthetic root folder with layer -1 that is never stored in DataStorage; its id is left
    /// unset, and top-level entries are the ones whose parent equals that id.
    /// </summary>
    private SortData rootSortData;
    /// <summary>
    /// Index of currentParent in the stored sort table, or -1 while the root is shown.
    /// </summary>
    private int parentIndex = 0;
    /// <summary>
    /// New entries are inserted at parentOffest + 1: at the root that is the end of the table,
    /// otherwise right after the current folder's own entry.
    /// </summary>
    private int parentOffest = 0;
    /// <summary>
    /// Compared by reference with rootSortData to tell whether the root is shown, so it must be
    /// that exact object whenever the root is meant.
    /// </summary>
    private SortData currentParent;

    public Button resDelBtn;
    public Button resReloadBtn;
    public Button resDownloadBtn;
    /// <summary>
    /// One entry per stored sort entry, in storage order, except entries whose resource has show
    /// set to false; because of those gaps an index here does not always equal an index in
    /// DataStorage.
    /// </summary>
    private List<ResourceItemData> resourceItemDatas;

    public RectTransform selectArea;

    public Texture2D missingTexture;
    public Texture2D folderTexture;
    /// <summary>
    /// The drag preview currently on screen; CreatePreviewImage keeps at most one by destroying the
    /// previous one.
    /// </summary>
    private Image previewImage;
    public SimpleGlfDisplayer simpleGlfDisplayer;
    /// <summary>
    /// Frames handed to simpleGlfDisplayer, which is hidden once the resource list has been built.
    /// </summary>
    public Texture[] loadings;
    
    /// <summary>
    /// Nothing is wired until CheckLogin calls back, so after a failed session check with Exit the
    /// popup is disposed with no listeners added.
    /// </summary>
    public void Setup()
    {
        CheckLogin(() =>
        {
            simpleGlfDisplayer.Setup(simpleGlfDisplayer.gameObject.GetComponent<RawImage>(), loadings);
            
            // Hot keys stay off while the popup is open; OnDestroy sets them back on.
            HotKeyReader.Instance.allowHotKey = false;
            
            InitResource();
            addResource.Setup();
            addResource.OnAddFolder += AddFolder;
            resDelBtn.onClick.AddListener(DelectSelectRes);
            resDownloadBtn.onClick.AddListener(DownloadSelectRes);
            resReloadBtn.onClick.AddListener(ResortRes);
            closeBtn.onClick.AddListener(() =>
            {
                Dispose();
            });

            // Each sort table update rebuilds the list while keeping the current scrollbar
            // position, through UploadSortData.
            DataStorage.Instance.SortData.OnUpdate += UploadSortData;
        });
    }

    /// <summary>
    /// Guest ids and ghost sessions skip the server check and run success at once. Otherwise the
    /// first stored login entry's session key is checked; on failure the user can retry, which runs
    /// the whole check again with the same callback, or exit to the login page. Because this is
    /// async void, Setup returns before success runs and exceptions from the request don't reach
    /// the caller.
    /// </summary>
    private async void CheckLogin(Action success)
    {
        if (User.Instance.ID != "guest" && User.Instance.SESSION != "ghost")
        {
            // Requires at least one stored LoginData entry; indexing an empty list throws.
            var loginData = DataStorage.Instance.LoginData.GetAllData()[0] as LoginData;
            var ret = await APISender.Instance.IsSessionValid(User.Instance.ID, loginData.session_key);
            // The response is read as JSON, and the boolean at data.result decides between success
            // and the retry popup.
            if ((bool)ret["data"]["result"])
            {
                success();
            }
            else
            {
                PopupView.ShowAlarmPopup(
                    "Msg/SessionFaild",
                    "Generic/TitleWarning",
                    () =>
                    {
                        CheckLogin(success);
                    },
                    "Generic/ButtonRetry",
                    () =>
                    {
                        MainMono.Instance.ChangeToLoginPage();
                        Dispose();
                    },
                    "Generic/ButtonExit"
                );
            }
        }
        else
        {
            success();
        }
    }

    #region 資源相關

    /// <summary>
    /// The work runs in the scroll's Init callback. It creates the root folder, builds the list,
    /// sets up the path bar with EnterFolder as its navigation callback, and wires the filter to
    /// Search.
    /// </summary>
    public void InitResource()
    {
        if (!isResourceInit)
        {
            infinityScrollResource.Init(
                () =>
                {
                    // A new root object is made on each initialization, and reference checks
                    // against rootSortData depend on currentParent holding this same object.
                    rootSortData = new SortData() { layer = -1, name = "PathRoot" };
                    currentParent = rootSortData;
                    addResource.path = currentParent.id;
                    // Set before RenewSortData so that call also fills the scroll with the root's
                    // children.
                    isResourceInit = true;
                    // Passes 1 so the scrollbar is set to 1 one frame later, unless DataHelper is
                    // still initializing.
                    RenewSortData(1);  

                    pathItemManager.GenerateRootPathObject(rootSortData, EnterFolder);

                    // A type change keeps the current name filter and a phrase change keeps the
                    // current types; both run Search again on the folder being viewed.
                    resourceFilter.Setup(
                        (main_type, sub_type) =>
                        {
                            Search(main_type, sub_type, resourceFilter.filterName);
                        },
                        (pharse) =>
                        {
                            Search(resourceFilter.filterMainType, resourceFilter.filterSubType, pharse);
                        }
                    );
                    
                    simpleGlfDisplayer.gameObject.SetActive(false);
                });
        }
    }

    /// <summary>
    /// 取得當前資料夾下之 logic data 和 ui data
    /// </summary>
    /// <param name="sliderValue"></param>
    private void RenewSortData(float sliderValue)
    {
        // Each stored sort entry is matched to the resource whose res_id equals the entry id. With
        // no match, as for folders, the item gets only its sort entry. With a match, it is added
        // only if the resource's show flag is true. Each item takes item.ShallowCopy() as its
        // sort. The Find scan runs once per sort entry, so the cost grows with sort entries times
        // resources.
        resourceItemDatas = new List<ResourceItemData>();

        var resourceDatas = DataStorage.Instance.UserResourceData.GetAllData().Select(item => (item as ResourceData)).ToList();
        DataStorage.Instance.SortData.GetAllData().ForEach((item) =>
        {
            var sortData = (item as SortData);
            var resource = resourceDatas.Find((a) => { return a.res_id == sortData.id; });
            if (resource == null)
            {
                resourceItemDatas.Add(new ResourceItemData()
                {
                    sort = item.ShallowCopy() as SortData
                });
            }
            else
            {
                if (resource.show)
                {
                    resourceItemDatas.Add(new ResourceItemData()
                    {
                        sort = item.ShallowCopy() as SortData,
                        res = resource,
                    });
                } 
            }
        });

        // Before initialization only the data is rebuilt. Afterwards the rows are replaced with
        // the direct children of currentParent; active filters are not applied here and the
        // no-result image is hidden.
        if (isResourceInit)
        {
            infinityScrollResource.RemoveAllItem();
            List<int> indexes = new List<int>();
            foreach (var item in resourceItemDatas)
            {
                if (item.sort.parent == currentParent.id)
                {
                    // The items are distinct objects, so IndexOf gives each item's own position,
                    // which is the row id the scroll uses.
                    indexes.Add(resourceItemDatas.IndexOf(item));
                }
            }
            infinityScrollResource.AddItemWithIndex(indexes);
            SwitchNoResultImage(false);
        }
        // Recomputed after every rebuild so later insertions use positions from the current stored
        // table.
        UpdateParentIndex();
        
        // The slider is set one frame later, after the scroll has rebuilt its rows, and not at all
        // while DataHelper is initializing.
        StartCoroutine(WaitForUIUpdate(() =>
        {
            if (!DataHelper.Instance.isIniting)
            {
                resourceSlider.value = sliderValue;
            }
        }));
    }

    /// <summary>
    /// Waits exactly one frame before running callback; AddFolder nests two of these to wait two
    /// frames.
    /// </summary>
    IEnumerator WaitForUIUpdate(Action callback)
    {
        yield return null;
        callback();
    }

    /// <summary>
    /// Handler for SortData.OnUpdate; it reads the scrollbar before rebuilding so the view keeps
    /// its scroll position.
    /// </summary>
    private void UploadSortData()
    {
        var barValue = resourceSlider.value;
        RenewSortData(barValue);
    }

    /// <summary>
    /// Reconciles the sort table with the resource list. Sort entries for non-folders with no
    /// resource are removed, and resources with no sort entry get one inside the current folder. It
    /// does nothing while DataHelper is initializing.
    /// </summary>
    private void UpdateUserResources()
    {
        if (DataHelper.Instance.isIniting)
        {
            return;
        }

        CheckResourceMapping(out var newResourceData, out var removeSortData);

        // The parent index is recomputed after removal because the insert position below depends
        // on it.
        if (removeSortData.Count > 0)
        {
            var removeUnitData = new List<UnitData>(removeSortData);
            DataStorage.Instance.SortData.RemoveDatas(removeUnitData, false);
            UpdateParentIndex();
        }
        
        List<UnitData> insertUnitData = new List<UnitData>();
        foreach (var item in newResourceData)
        {
            // New entries go into the folder being viewed, one layer deeper, with a name decoded
            // by UnicodeToString.
            SortData sortData = new SortData()
            {
                id = item.res_id,
                name = item.res_name.UnicodeToString(),
                layer = currentParent.layer + 1,
                parent = currentParent.id
            };

            // When an external resource root is set, online resources get no sort entry; otherwise
            // every new resource gets one.
            if (UICreator.Instance.externalResourceRoot == null)
            {
                insertUnitData.Add(sortData);
            }
            else
            {
                if (item.resource_type != ResourceType.OnlineResource.ToString())
                {
                    insertUnitData.Add(sortData);
                }
            }
        }
        if (insertUnitData.Count > 0)
        {
            foreach (var item in insertUnitData)
            {
                // Every entry goes to the same index, so later ones push earlier ones down:
                // inserting A and then B right after the folder leaves B first and A second.
                DataStorage.Instance.SortData.InsertData(parentOffest + 1, item, false);
            }
            UpdateParentIndex();
        }

        // Rebuilds once more through UploadSortData only when the table changed; RenewSortData
        // below runs in every case.
        if (removeSortData.Count > 0 || insertUnitData.Count > 0)
        {
            UploadSortData();
        }

        RenewSortData(resourceSlider.value);
    }

    /// <summary>
    /// The flags isNew and isRemove become true when a match is found. A resource is reported new
    /// only when no sort entry has its id, and a sort entry is reported for removal only when it is
    /// not a folder and no resource has its id. Example: resources r1 and r2 with sort entries r1,
    /// folder f and x give new = [r2] and remove = [x].
    /// </summary>
    private void CheckResourceMapping(out List<ResourceData> newResourceData, out List<SortData> removeSortData)
    {
        List<ResourceData> resourceUnitDatas = new List<ResourceData>();
        DataStorage.Instance.UserResourceData.GetAllData().ForEach(
            item =>
            {
                resourceUnitDatas.Add(item as ResourceData);
            }
        );

        List<SortData> sortUnitDatas = new List<SortData>();
        DataStorage.Instance.SortData.GetAllData().ForEach(
            item =>
            {
                sortUnitDatas.Add(item as SortData);
            }
        );

        newResourceData = new List<ResourceData>();
        removeSortData = new List<SortData>();
        foreach (var resource in resourceUnitDatas)
        {
            bool isNew = false;
            foreach (var sort in sortUnitDatas)
            {
                if (resource.res_id == sort.id)
                {
                    isNew = true;
                    break;
                }
            }
            if (!isNew)
            {
                newResourceData.Add(resource);
            }
        }

        foreach (var sort in sortUnitDatas)
        {
            bool isRemove = false;
            if (!sort.isFolder)
            {
                foreach (var resource in resourceUnitDatas)
                {
                    if (resource.res_id == sort.id)
                    {
                        isRemove = true;
                        break;
                    }
                }  
            }
            else
            {
                isRemove = true;
            }
            
            if (!isRemove)
            {
                removeSortData.Add(sort);
            }
        }
    }

    private void UpdateParentIndex()
    {
        List<SortData> sortUnitDatas = new List<SortData>();
        DataStorage.Instance.SortData.GetAllData().ForEach(
            item =>
            {
                sortUnitDatas.Add(item as SortData);
            }
        );

        // At the root, parentOffest is the last index, so inserting at parentOffest + 1 appends to
        // the table.
        if (currentParent == rootSortData)
        {
            parentIndex = -1;
            parentOffest = DataStorage.Instance.SortData.GetAllData().Count - 1;
        }
        else
        {
            // Looked up by id, not by reference, since currentParent may be a different object
            // from the stored entry.
            parentIndex = sortUnitDatas.FindIndex((item) => { return item.id == currentParent.id; });
            // The scan starts on the folder's own entry. When its stored layer equals
            // currentParent.layer, the scan stops at once and parentOffest equals parentIndex; for
            // a folder at index 4 both are 4, and a new child goes to index 5.
            int i = parentIndex;
            for (; i < sortUnitDatas.Count; i++)
            {
                if (sortUnitDatas[i].layer <= currentParent.layer)
                {
                    break;
                }
            }
            parentOffest = i;
        }
    }

    /// <summary>
    /// 根據 ui item id 取得 resource data
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public ResourceItemData GetResourceItemData(int id)
    {
        // Row ids are indexes into resourceItemDatas; an id at or beyond the end gives null.
        if (id < resourceItemDatas.Count)
        {
            return resourceItemDatas[id];
        }
        return null;
    }

    /// <summary>
    /// Pairs a sort entry with its matching resource; res is null for folders and for entries that
    /// have no resource.
    /// </summary>
    public class ResourceItemData
    {
        public SortData sort;
        public ResourceData res;
    }

    /// <summary>
    /// The three default folders get no new subfolders. The folder name is made unique against
    /// every item name in the list, not only the current folder. It is stored right after the
    /// current folder, or appended at the root, and then the full table is sent to
    /// ResourceSortManager. OnAddFolder fires two frames later.
    /// </summary>
    public void AddFolder()
    {
        if (currentParent.id == "default_resource_folder" || currentParent.id == "default_resource_3D_folder" || currentParent.id == "default_resource_2D_folder")
        {
            return;
        }
        
        var nameCheck = new List<string>();
        foreach (var item in resourceItemDatas)
        {
            nameCheck.Add(item.sort.name);
        }

        SortData sortData = new SortData()
        {
            id = System.Guid.NewGuid().ToString(),
            name = NameTo.DefaultName(nameCheck.ToArray(), LocalizationManager.GetTranslation("Resource/NewFolder")),
            layer = currentParent.layer + 1,
            isFolder = true,
            parent = currentParent.id
        };

        // Set before the insert, so any rebuild through UploadSortData reads 0 and the view stays
        // at that position.
        resourceSlider.value = 0;

        DataStorage.Instance.SortData.InsertData(parentOffest + 1, sortData, true);
        
        UpdateParentIndex();
        
        // The whole table is serialized in storage order, not just the new folder.
        JArray jArray = new JArray();
        DataStorage.Instance.SortData.GetAllData().ForEach(
            item =>
            {
                var sort = item as SortData;
                jArray.Add(sort.ToJson());
            }
        );
        ResourceSortManager.Instance.UpdateSortTable(jArray);
        
        StartCoroutine(WaitForUIUpdate(() =>
        {
            StartCoroutine(WaitForUIUpdate(() =>
            {
                OnAddFolder?.Invoke(sortData);
            }));
        }));
    }
    #endregion

    /// <summary>
    /// Only one drag preview exists at a time. Folders use folderTexture, and other items use their
    /// sort texture or missingTexture. The final null check also covers a folderTexture that was
    /// never assigned.
    /// </summary>
    public void CreatePreviewImage(ResourceItemData data)
    {
        if (previewImage != null)
        {
            Destroy(previewImage.gameObject);
        }
        
        // LayoutElement with ignoreLayout keeps any layout group on the canvas from positioning
        // the preview.
        GameObject preview = new GameObject() { name = "DraggableItemPreviewImage" };
        var le = preview.AddComponent<LayoutElement>();
        le.ignoreLayout = true;
        
        // Parented to the nearest enclosing Canvas, so it is not laid out inside the popup's own
        // hierarchy.
        preview.transform.SetParent(gameObject.GetComponentInParent<Canvas>().transform);

        Image cPreview = preview.AddComponent<Image>();
        Texture2D texture = null;
        if (!data.sort.isFolder)
        {
            if (data.sort.tex != null)
            {
                texture = data.sort.tex;
            }
            else
            {
                texture = missingTexture;
            }
        }
        else
        {
            texture = folderTexture;
        }

        if (texture == null)
        {
            texture = missingTexture;
        }
        // With a pivot of Vector2.zero the sprite's bottom-left corner sits at the position that
        // SetPosToMouse assigns.
        Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
        cPreview.sprite = sprite;
        // The preview is 70% opaque and ignores raycasts, so pointer events still reach the drop
        // targets under the cursor.
        cPreview.color = new Color(1, 1, 1, 0.7f);
        cPreview.raycastTarget = false;

        RectTransform rt = GetComponent<RectTransform>();
        RectTransform pT = cPreview.GetComponent<RectTransform>();
        // Both anchors are set to this popup's anchorMax, and the anchored position uses the same
        // vector; the size is fixed at 64 by 64 pixels.
        pT.anchorMax = rt.anchorMax;
        pT.anchorMin = rt.anchorMax;
        pT.anchoredPosition = rt.anchorMax;
        pT.sizeDelta = new Vector2(64, 64);
        
        previewImage = cPreview;
    }

    public void SetPosToMouse()
    {
        if (previewImage != null)
        {
            // Puts the preview at the mouse position in screen space.
            previewImage.rectTransform.position = Input.mousePosition;
        }
    }

    public void DeletePreviewObj(ResourceItemData data)
    {
        if (previewImage != null)
        {
            if (!data.sort.isFolder)
            {
                // The sprite is destroyed only for non-folder data.
                DestroyImmediate(previewImage.sprite);
            }
            
            Destroy(previewImage.gameObject);
            previewImage = null;
        }
    }
    
    /// <summary>
    /// Update chooses the mode from the modifier keys. A plain click selects only data. Ctrl or
    /// Command adds data to the selection. Shift selects from an anchor to data, where the anchor
    /// is the nearest item already selected above data or, if there is none, the nearest one below.
    /// Example: with 2 and 5 selected, clicking 8 uses anchor 5; with 3 selected, clicking 1 uses
    /// anchor 3.
    /// </summary>
    public void SelectItem(ResourceItemData data)
    {
        int startIndex = -1;
        int endIndex = -1;
        
        foreach (var item in resourceItemDatas)
        {
            if (!mutiSelect && !rangeSelect)
            {
                item.sort.isSelect = item == data;
            }
            else if (mutiSelect)
            {
                if (item == data)
                {
                    item.sort.isSelect = true;
                }
            }
            else if (rangeSelect)
            {
                if (item == data)
                {
                    startIndex = resourceItemDatas.IndexOf(data);
                    item.sort.isSelect = true;
                }
                else if (startIndex == -1 || endIndex == -1)
                {
                    // Before data is reached, each selected item overwrites endIndex, so the last
                    // one above data wins. After data, the first selected item sets it and the
                    // loop stops.
                    if (item.sort.isSelect)
                    {
                        endIndex = resourceItemDatas.IndexOf(item);
                    }
                    
                }

                if (startIndex != -1 && endIndex != -1)
                {
                    break;
                }
            }  
        }

        if (rangeSelect && startIndex != -1 && endIndex != -1)
        {
            // Example: clicked 8 with anchor 5 gives bIndex 5 and eIndex 8, so visible rows 5, 6
            // and 7 are set and 8 is already selected.
            var bIndex = startIndex < endIndex ? startIndex : endIndex;
            var eIndex = endIndex < startIndex ? startIndex : endIndex;
            // The shown rows from bIndex up to eIndex are selected; the range stops before eIndex.
            // That end is already selected, either as the clicked item or as the earlier selection.
            foreach (var id in infinityScrollResource.GetIdList().Where(id => id >= bIndex && id < eIndex))
            {
                resourceItemDatas[id].sort.isSelect = true;
            }
        }

        // Delete is enabled by any selection, while Download needs at least one selected
        // non-folder.
        resDelBtn.interactable = resourceItemDatas.Where((item) => { return item.sort.isSelect; }).ToList().Count > 0;
        resDownloadBtn.interactable = resourceItemDatas.Where((item) => { return item.sort.isSelect && !item.sort.isFolder; }).ToList().Count > 0;
        UpdateResourceUI?.Invoke();
    }

    /// <summary>
    /// Leaves data's flag unchanged; it only recomputes both buttons from the selection flags as
    /// they stand.
    /// </summary>
    public void DeselectItem(ResourceItemData data)
    {
        resDelBtn.interactable = resourceItemDatas.Where((item) => { return item.sort.isSelect; }).ToList().Count > 0;
        resDownloadBtn.interactable = resourceItemDatas.Where((item) => { return item.sort.isSelect && !item.sort.isFolder; }).ToList().Count > 0;
    }

    /// <summary>
    /// After the user picks a folder, each selected non-folder item uploaded by the user that is
    /// not a YouTube link is downloaded into the first chosen path, one file after another. Every
    /// other selected item shows a cannot-download alarm. Afterwards all selection flags are
    /// cleared and both buttons are disabled.
    /// </summary>
    private void DownloadSelectRes()
    {
        var fileBrowser = new FileBrowser(null, false, "選擇存放位置", "");
        fileBrowser.OpenFolderPanel(async paths =>
        {
            foreach (var item in resourceItemDatas)
            {
                if (item.sort.isSelect)
                {
                    if (!item.sort.isFolder)
                    {
                        if (item.res != null && item.res.resource_type == "UserUpload" && item.res.sub_type != "youtube" && !item.sort.isFolder)
                        {
                            // The file extension is the sub type, with two changes. A glb whose
                            // FBX URL is set and does not contain ".glb" is saved as "name.fbx"
                            // from res_url_fbx. The gltf_sketchFab, gltf_sketchfab and gltf_poly
                            // types are saved as glb.
                            string type = item.res.sub_type;
                            if (item.res.sub_type == "glb" && !String.IsNullOrEmpty(item.res.res_url_fbx) && !item.res.res_url_fbx.Contains(".glb"))
                            {
                                type = "fbx";
                            }
                            if (type == "gltf_sketchFab" || type == "gltf_sketchfab" || type == "gltf_poly")
                            {
                                type = "glb";
                            }
                            
                            // The download list entry is registered with the original sub type and
                            // marked complete with progress 1 after the await returns.
                            var uid = DownloadManagerController.Instance.AddDownLoadItem(DownloadManagerController.Type.Download, item.res.res_name.UnicodeToString(), item.res.main_type, item.res.sub_type);
                            await Downloader.Instance.DownloadFileAsync(type == "fbx" ? item.res.res_url_fbx : item.res.res_url,Path.Combine(paths[0], item.res.res_name.UnicodeToString() + "." + type), true);
                            DownloadManagerController.Instance.UpdateItemProgress(uid, 1, "down");
                        }
                        else
                        {
                            PopupView.ShowSimpleAlarmPopup("Msg/CanNotDownloadLocalResource");
                        }
                    }
                    else
                    {
                        PopupView.ShowSimpleAlarmPopup("Msg/CanNotDownloadLocalResource");
                    }
                }
            }

            foreach (var item in resourceItemDatas)
            {
                item.sort.isSelect = false;
            }
            
            resDelBtn.interactable = false;
            resDownloadBtn.interactable = false;
        },
        error =>
        {
            // A path error shows an alarm, and the third callback, for a cancelled dialog, does
            // nothing.
            PopupView.ShowSimpleAlarmPopup("選擇路徑錯誤");
        },
        () =>
        {
        });
    }

    /// <summary>
    /// 按下全部重抓資源按鈕後執行
    /// </summary>
    private async void ResortRes()
    {
        // Resources are reloaded fully before the sort data, and the second request starts only
        // after the first completes.
        await DataHelper.Instance.SetupAllUserResource(User.Instance.ID);
        await DataHelper.Instance.SetupSortData(User.Instance.ID);
    }

    private void DelectSelectRes()
    {
        // Runs only after the user confirms the warning.
        PopupView.ShowAlarmPopup("Msg/DelectWarning", "Generic/TitleWarning",
            async () =>
            {
                // Collects every selected item plus, for each selected folder, all its descendants
                // that have not been gathered yet.
                List<ResourceItemData> delResourceItems = new List<ResourceItemData>();
            foreach (var item in resourceItemDatas)
            {
                if (item.sort.isSelect)
                {
                    delResourceItems.Add(item);
                    if (item.sort.isFolder)
                    {
                        delResourceItems.AddRange(GetChildren(item).Where((child) => { return !delResourceItems.Contains(child); }).ToList());
                    }
                }
            }

            // If any gathered item is an InBuilt resource, the whole delete stops with an alarm
            // before anything is changed.
            var result = delResourceItems.Where((item) => { return item.res != null; }).ToList();
            if (result.Find(
                (item) =>
                {
                    return item.res.resource_type ==
                           ResourceType.InBuilt.ToString();
                }) != null)
            {
                PopupView.ShowSimpleAlarmPopup(
                    "Msg/CanNotDeleteLocalResource");
                return;
            }

            // Scene cleanup happens only in the edit state: objects built from a deleted resource
            // are removed, and a skybox that used one is reset.
            if (MainMono.Instance.currentState.GetType() == typeof(EditState))
            {
                var tags = new List<EngineTag>();
                foreach (var item in delResourceItems)
                {
                    if (!item.sort.isFolder && item.res != null)
                    {
                        foreach (var tag in EngineObject.objects)
                        {
                            if (tag.ObjectData.resourceData.res_id == item.res.res_id)
                            {
                                tags.Add(tag);
                            }
                        }
                        
                        if (EngineStatus.currentSceneData.environment.scene_skybox_res_id == item.res.res_id)
                        {
                            // The skybox falls back to the panoramic shader and the SphericalImage
                            // resource. The mediator then updates the skybox and scene type, and
                            // the scene-type event fires after both awaits finish.
                            EngineStatus.currentSceneData.environment.shader = "Skybox/Panoramic";
                            EngineStatus.currentSceneData.environment.scene_skybox_res_id = "SphericalImage";
                            if (MainMono.Instance.currentState.GetType() == typeof(EditState))
                            {
                                var mmono = (MainMono.Instance.currentState.basicMediator as EditMediator);
                                var skybox = DataStorage.Instance.UserResourceData.GetDataById("SphericalImage") as ResourceData;
                                await mmono.UpdateSkybox(skybox);
                                await mmono.SwitchSceneType();
                                EngineStatus.OnSceneTypeChange?.Invoke();
                            }   
                        }

                    }
                }

                // Objects are removed after the scan so EngineObject.objects is not changed while
                // it is being iterated.
                foreach (var item in tags)
                {
                    EngineObjController.Instance.RemoveObject(item);
                }
            }
            
            // Only non-folder items that have a resource are sent to DeleteResources.
            List<UnitData> resDatas = new List<UnitData>();
            delResourceItems.Where((item) =>
            {
                return !item.sort.isFolder && item.res != null;
            }).ToList().ForEach(
                (item) =>
                {
                    resDatas.Add(item.res);
                }
            );
            if (resDatas.Count > 0)
            {
                new UserReosurce().DeleteResources(resDatas);
            }
            DataStorage.Instance.UserResourceData.RemoveDatas(delResourceItems.Where((item) => { return !item.sort.isFolder; }).Select((item) => { return (UnitData)item.res; }).ToList(), true);

            // Only folder entries are removed from the sort table here. Entries for deleted
            // resources stay until they are reconciled, as CheckResourceMapping reports non-folder
            // entries with no resource.
            var sortUnitDatas = DataStorage.Instance.SortData.GetAllData().Select(item => (item as SortData)).Where((item) => { return item.isFolder; }).ToList();
            List<UnitData> removeUnitData = new List<UnitData>();
            foreach (var item in sortUnitDatas)
            {
                foreach (var temp in delResourceItems)
                {
                    if (temp.sort.id == item.id)
                    {
                        removeUnitData.Add(item);
                        break;
                    }
                }
            }
            
            DataStorage.Instance.SortData.RemoveDatas(removeUnitData, true);
        },
            "Generic/ButtonOk", "Generic/ButtonCancel");
    }

    private List<ResourceItemData> GetChildren(ResourceItemData parent)
    {
        // Collects all descendants by parent id, depth first in list order, with each folder's
        // descendants right after it. Example: A holds folder B and then c, and B holds d, so the
        // result is [B, d, c]. A cycle in parent links would recurse without end.
        var list = new List<ResourceItemData>();
        foreach (var item in resourceItemDatas)
        {
            if (item.sort.parent == parent.sort.id)
            {
                list.Add(item);
                if (item.sort.isFolder)
                {
                    list.AddRange(GetChildren(item));
                }
            }
        }

        return list;
    }

    /// <summary>
    /// 根據選擇的 ui item 和目標移動 parent，對 ui 元件和 data 進行操作
    /// </summary>
    /// <param name="parent"></param>
    public void PutObjectInChild(ResourceItemData parent)
    {
        // Drop onto a folder. Non-folders and the three default folders are rejected. The items
        // moved are the selected ones that are not already direct children of the target, not the
        // target itself, not default folders, not InBuilt resources, and not folders whose subtree
        // contains the target.
        if (!parent.sort.isFolder)
        {
            return;
        }

        if (parent.sort.id == "default_resource_folder" || parent.sort.id == "default_resource_3D_folder" || parent.sort.id == "default_resource_2D_folder")
        {
            return;
        }

        List<ResourceItemData> selectDatas = new List<ResourceItemData>();
        
        // The insert point is the last item already inside the target, or the target itself when
        // it is empty.
        var resDataIndex = resourceItemDatas.FindLastIndex((item) => { return item.sort.parent == parent.sort.id; });
        if (resDataIndex == -1)
        {
            resDataIndex = resourceItemDatas.IndexOf(parent);
        }
         
        foreach (var item in resourceItemDatas)
        {
            if (item.sort.isSelect && item.sort.parent != parent.sort.id && item.sort.id != parent.sort.id && item.sort.id != "default_resource_folder" && item.sort.id != "default_resource_3D_folder" && item.sort.id != "default_resource_2D_folder")
            {
                if (!item.sort.isFolder)
                {
                    // Requires res to be set on every selected non-folder item.
                    if (item.res.resource_type != ResourceType.InBuilt.ToString())
                    {
                        selectDatas.Add(item);
                    }
                }
                else if (!GetChildren(item).Contains(parent))
                {
                    selectDatas.Add(item);
                }
            }
        }

        if (selectDatas.Count > 0)
        {
            foreach (var item in selectDatas)
            {
                int curResDataInsertIndex = resourceItemDatas.IndexOf(item);
                item.sort.parent = parent.sort.id;
                resourceItemDatas.Remove(item);
                var needOffset = false;
                // After Remove, items above the insert point shift down by one. Example: the
                // target's last child is at 10; an item at 14 goes to 11, and an item at 3 goes to
                // 10, which is again just after that child, now at 9. Several items coming from
                // below each go to index 11, so the one processed last ends up first.
                if (curResDataInsertIndex > resDataIndex)
                {
                    resourceItemDatas.Insert(resDataIndex + 1, item);
                    curResDataInsertIndex = resDataIndex + 1;
                    item.sort.layer = parent.sort.layer + 1;
                    needOffset = true;
                }
                else
                {
                    resourceItemDatas.Insert(resDataIndex, item);
                    curResDataInsertIndex = resDataIndex;
                    item.sort.layer = parent.sort.layer + 1;
                }
                
                // Moves the item's unselected direct children, and their children, along with it
                // and fixes their layers.
                UpdatDataChildPos(curResDataInsertIndex, item, needOffset);
            }

            {
                // Writes the whole list back as new SortData objects in list order.
                List<UnitData> unitResDatas = new List<UnitData>();
                foreach (var item in resourceItemDatas)
                {
                    SortData sortData = new SortData()
                    {
                        id = item.sort.id,
                        name = item.sort.name,
                        isExpanded = item.sort.isExpanded,
                        isFolder = item.sort.isFolder,
                        isShow = item.sort.isShow,
                        isSelect = item.sort.isSelect,
                        layer = item.sort.layer,
                        parent = item.sort.parent,
                        tex = item.sort.tex,
                    };
                    
                    // The check is by reference. When currentParent is one of the list's entries,
                    // it is swapped for the new object so later reference checks and
                    // addResource.path follow the stored data.
                    if (currentParent == item.sort)
                    {
                        currentParent = sortData;
                        addResource.path = currentParent.id;
                    }
                    
                    unitResDatas.Add(sortData);
                }

                DataStorage.Instance.SortData.RenewData(unitResDatas);
            }
        }
    }

    /// <summary>
    /// 根據目標 id 和選擇的 res 移動 parent，對 ui 元件和 data 進行操作
    /// </summary>
    /// <param name="id"></param>
    public void PutObjectInChild(string id)
    {
        // Move into a folder given by id, where a null or empty id means the root. All selected
        // items except the three default folders and InBuilt resources are moved, including items
        // already directly inside the target.
        List<ResourceItemData> selectDatas = new List<ResourceItemData>();

        SortData parent = null;
        int resDataIndex = -1;
        if (String.IsNullOrEmpty(id))
        {
            parent = rootSortData;
            // For the root the insert point is the last index, so every moved item ends up at the
            // end of the list. Example: in a list of 6, the item at 2 is removed and inserted at
            // 5, which is last.
            resDataIndex = resourceItemDatas.Count - 1;
        }
        else
        {
            if (id == "default_resource_folder" || id == "default_resource_3D_folder" || id == "default_resource_2D_folder")
            {
                return;
            }
            
            // FindLast by id assumes the id is present in the list; a missing id makes the .sort
            // access throw.
            parent = resourceItemDatas.FindLast(item => { return item.sort.id == id; }).sort;
            resDataIndex = resourceItemDatas.FindLastIndex((item) => { return item.sort.parent == parent.id; });
            if (resDataIndex == -1)
            {
                resDataIndex = resourceItemDatas.FindIndex((item) => { return item.sort.id == id; });
            }
        }
         
        foreach (var item in resourceItemDatas)
        {
            if (item.sort.isSelect && item.sort.id != "default_resource_folder" && item.sort.id != "default_resource_3D_folder" && item.sort.id != "default_resource_2D_folder")
            {
                if (!item.sort.isFolder)
                {
                    if (item.res.resource_type != ResourceType.InBuilt.ToString())
                    {
                        selectDatas.Add(item);
                    }
                }
                else
                {
                    selectDatas.Add(item);
                }
            }
        }

        if (selectDatas.Count > 0)
        {
            foreach (var item in selectDatas)
            {
                int curResDataInsertIndex = resourceItemDatas.IndexOf(item);
                item.sort.parent = parent.id;
                resourceItemDatas.Remove(item);
                var needOffset = false;
                if (curResDataInsertIndex > resDataIndex)
                {
                    resourceItemDatas.Insert(resDataIndex + 1, item);
                    curResDataInsertIndex = resDataIndex + 1;
                    item.sort.layer = parent.layer + 1;
                    needOffset = true;
                }
                else
                {
                        resourceItemDatas.Insert(resDataIndex, item);
                        curResDataInsertIndex = resDataIndex;
                    item.sort.layer = parent.layer + 1;
                    
                }
                
                UpdatDataChildPos(curResDataInsertIndex, item, needOffset);
            }

            {
                List<UnitData> unitResDatas = new List<UnitData>();
                foreach (var item in resourceItemDatas)
                {
                    SortData sortData = new SortData()
                    {
                        id = item.sort.id,
                        name = item.sort.name,
                        isExpanded = item.sort.isExpanded,
                        isFolder = item.sort.isFolder,
                        isShow = item.sort.isShow,
                        isSelect = item.sort.isSelect,
                        layer = item.sort.layer,
                        parent = item.sort.parent,
                        tex = item.sort.tex,
                    };
                    
                    if (currentParent == item.sort)
                    {
                        currentParent = sortData;
                        addResource.path = currentParent.id;
                    }
                    
                    unitResDatas.Add(sortData);
                }

                DataStorage.Instance.SortData.RenewData(unitResDatas);
            }
        }
    }

    /// <summary>
    /// 拖曳到其他地方，往上或往下
    /// </summary>
    /// <param name="neighbor"></param>
    /// <param name="offset"></param>
    public void PutObjectOutsideChild(ResourceItemData neighbor, int offset)
    {
        // Drag beside neighbor: offset 0 places the items before it and 1 places them after it and
        // its whole subtree. Moved items take the neighbor's layer and parent, and their
        // descendants move with them shifted by the same layer difference.
        List<ResourceItemData> selectDatas = new List<ResourceItemData>();
        foreach (var item in resourceItemDatas)
        {
            if (item.sort.isSelect && item.sort.id != neighbor.sort.id && item.sort.id != "default_resource_folder" && item.sort.id != "default_resource_3D_folder" && item.sort.id != "default_resource_2D_folder")
            {
                if (!item.sort.isFolder)
                {
                    if (item.res.resource_type != ResourceType.InBuilt.ToString())
                    {
                        selectDatas.Add(item);
                    }
                }
                else
                {
                    selectDatas.Add(item);
                }
            }
        }
        
        if (selectDatas.Count > 0)
        {
            // 先把所有選到的 ui 拿出來 - 這樣算出來偏移值才會正確
            foreach (var item in selectDatas)
            {
                resourceItemDatas.Remove(item);
            }

            foreach (var item in selectDatas)
            {
                var childrenDatas = GetChildren(item);
                
                foreach (var child in childrenDatas)
                {
                    resourceItemDatas.Remove(child);
                }

                // Looked up after the removals, so the index counts only the items that remain.
                int neighborIndex = resourceItemDatas.IndexOf(neighbor);

                // 如果有子層，因為從下面移上來的話，會插入在子層物件的中間，所以需要額外偏移值
                int offsetIndex = 0;
                // Counts the entries of the neighbor's subtree that follow it. Example: neighbor
                // at 3 on layer 0, entries 4 and 5 on layer 1 and entry 6 on layer 0 give
                // offsetIndex 2 after the final decrement, so the item goes to index 6, right
                // after the subtree.
                if (offset == 1 && neighborIndex + 1 < resourceItemDatas.Count)
                {
                    if (resourceItemDatas[neighborIndex + 1].sort.layer > neighbor.sort.layer)
                    {
                        offsetIndex = 1;
                        while (resourceItemDatas[neighborIndex + offsetIndex].sort.layer > neighbor.sort.layer)
                        {
                            offsetIndex++;
                            if (neighborIndex + offsetIndex >= resourceItemDatas.Count)
                            {
                                break;
                            }
                        }
                        offsetIndex--;
                    }
                }

                resourceItemDatas.Insert(neighborIndex + offsetIndex + offset, item);
                // Computed before the layer is overwritten. Example: an item on layer 2 moved
                // beside a neighbor on layer 0 gives -2, so its children on layer 3 become layer
                // 1.
                var layerOffset = (neighbor.sort.layer - item.sort.layer);
                item.sort.layer = neighbor.sort.layer;
                item.sort.parent = neighbor.sort.parent;

                for (int i = 0; i < childrenDatas.Count; i++)
                {
                    // Descendants are put back right after the item, in GetChildren order.
                    resourceItemDatas.Insert(neighborIndex + offsetIndex + offset + i + 1, childrenDatas[i]);
                    childrenDatas[i].sort.layer += layerOffset; 
                }
            }

            {
                List<UnitData> unitResDatas = new List<UnitData>();
                foreach (var item in resourceItemDatas)
                {
                    SortData sortData = new SortData()
                    {
                        id = item.sort.id,
                        name = item.sort.name,
                        isExpanded = item.sort.isExpanded,
                        isFolder = item.sort.isFolder,
                        isShow = item.sort.isShow,
                        isSelect = item.sort.isSelect,
                        layer = item.sort.layer,
                        parent = item.sort.parent,
                        tex = item.sort.tex,
                    };
                    
                    if (currentParent == item.sort)
                    {
                        currentParent = sortData;
                        addResource.path = currentParent.id;
                    }
                    
                    unitResDatas.Add(sortData);
                }

                DataStorage.Instance.SortData.RenewData(unitResDatas);
            }
        }
    }

    private void UpdatDataChildPos(int parentIdx, ResourceItemData targetData, bool needOffset)
    {
        // Only folders have children to move. Selected children are skipped because the caller
        // moves each of them itself. With needOffset, child i goes to parentIdx + i + 1. Otherwise
        // it is inserted at parentIdx, or appended when parentIdx is past the end. Each placed
        // child is then handled the same way for its own children.
        if (targetData.sort.isFolder)
        {
            List<ResourceItemData> children = new List<ResourceItemData>();
            foreach (var item in resourceItemDatas)
            {
                if (!item.sort.isSelect && item.sort.parent == targetData.sort.id)
                {
                    children.Add(item);
                }                    
            }

            for (int i = 0; i < children.Count; i++)
            {
                resourceItemDatas.Remove(children[i]);

                children[i].sort.layer = targetData.sort.layer + 1;
            
                if (needOffset)
                {
                    resourceItemDatas.Insert(parentIdx + i + 1, children[i]);
                    UpdatDataChildPos(parentIdx + i + 1, children[i], needOffset);
                }
                else
                {
                    if (resourceItemDatas.Count > parentIdx)
                    {
                        resourceItemDatas.Insert(parentIdx, children[i]);
                    }
                    else
                    {
                        resourceItemDatas.Add(children[i]);
                    }
                    UpdatDataChildPos(parentIdx + i, children[i], needOffset);
                }
            }
        }
    }

    public void EnterFolder(SortData data)
    {
        // The filter is reset first, so the filtered branch below runs only if Reset leaves a type
        // or name filter set.
        resourceFilter.Reset();

        currentParent = data;
        addResource.path = currentParent.id;
        
        // Every item's selection is cleared on entry, and both buttons are disabled at the end.
        infinityScrollResource.RemoveAllItem();

        var resultIndexs = new List<int>();
        if (resourceFilter.filterMainType != MainType.all || resourceFilter.filterSubType != null ||
            !string.IsNullOrEmpty(resourceFilter.filterName))
        {
            foreach (var item in resourceItemDatas)
            {
                if (item.sort.isFolder)
                {
                    if ((string.IsNullOrEmpty(resourceFilter.filterName) ||
                         item.sort.name.ToLower().Contains(resourceFilter.filterName.ToLower())) &&
                        item.sort.parent == currentParent.id)
                    {
                        // Only direct children of the new folder are listed; a folder matches by
                        // name alone, ignoring type filters.
                        if (item.sort.parent == currentParent.id && item.sort.layer > currentParent.layer)
                        {
                            resultIndexs.Add(resourceItemDatas.IndexOf(item));
                        }
                    };
                }
                else
                {
                    if (item.res == null)
                    {
                        continue;
                    }

                    if (resourceFilter.filterMainType == MainType.all || item.res.main_type == resourceFilter.filterMainType.ToString())
                    {
                        if (resourceFilter.filterSubType == null || resourceFilter.filterSubType.Contains(item.res.sub_type))
                        {
                            // Names are decoded with UnicodeToString and compared
                            // case-insensitively.
                            if ((string.IsNullOrEmpty(resourceFilter.filterName) || item.res.res_name.UnicodeToString().ToLower()
                                .Contains(resourceFilter.filterName.ToLower())) && item.sort.parent == currentParent.id)
                            {
                                resultIndexs.Add(resourceItemDatas.IndexOf(item));
                            }
                        }
                    }
                }

                item.sort.isSelect = false;
            }
        }
        else
        {
            foreach (var item in resourceItemDatas)
            {
                if (item.sort.parent == currentParent.id)
                {
                    resultIndexs.Add(resourceItemDatas.IndexOf(item));
                }
                
                item.sort.isSelect = false;
            }
        }
        
        infinityScrollResource.AddItemWithIndex(resultIndexs);
        SwitchNoResultImage(false);

        UpdateParentIndex();
        
        resDelBtn.interactable = false;
        resDownloadBtn.interactable = false;
        
        // The path bar is rebuilt with the new folder as its end and EnterFolder as its navigation
        // callback.
        pathItemManager.AssignNewRoot(data, EnterFolder);
    }

    /// <summary>
    /// A filtered search covers the current folder's whole subtree, or the whole list at the root.
    /// An unfiltered one lists only direct children and clears all selection. Folders match on name
    /// alone. Resources must match the main type (or all), a sub type in the array (or a null
    /// array), and the name, all case-insensitively, so "Tree" matches "big tree".
    /// </summary>
    public void Search(MainType type, string[] subType, string nameFilter)
    {
        infinityScrollResource.RemoveAllItem();

        List<ResourceItemData> list = new List<ResourceItemData>();
        if (type != MainType.all || subType != null || !string.IsNullOrEmpty(nameFilter))
        {
            if (currentParent != rootSortData)
            {
                // The Find compares ids, so it also matches after the list has been rebuilt with
                // fresh copies.
                list = GetChildren(resourceItemDatas.Find((item) => { return item.sort.id == currentParent.id; }));
            }
            else
            {
                list = resourceItemDatas;
            }
            
            List<int> resultIndexs = new List<int>();
            foreach (var item in list)
            {
                if (item.sort.isFolder)
                {
                    if (string.IsNullOrEmpty(nameFilter) || item.sort.name.ToLower().Contains(nameFilter.ToLower()))
                    {
                        resultIndexs.Add(resourceItemDatas.IndexOf(item));
                    };
    
                    continue;
                }
                
                if (item.res == null)
                {
                    continue;
                }

                if (type == MainType.all || item.res.main_type == type.ToString())
                {
                    if (subType == null  || subType.Contains(item.res.sub_type))
                    {
                        if (string.IsNullOrEmpty(nameFilter) || item.sort.name.UnicodeToString()
                            .ToLower().Contains(nameFilter.ToLower()))
                        {
                            resultIndexs.Add(resourceItemDatas.IndexOf(item));
                        }
                    }
                }
            }
            infinityScrollResource.AddItemWithIndex(resultIndexs);
            // The no-result image appears only when a filtered search matches nothing.
            SwitchNoResultImage(resultIndexs.Count == 0);
        }
        else
        {
            var resultIndexs = new List<int>();
            foreach (var item in resourceItemDatas)
            {
                if (item.sort.parent == currentParent.id)
                {
                    resultIndexs.Add(resourceItemDatas.IndexOf(item));
                }
                
                item.sort.isSelect = false;
            }
            
            infinityScrollResource.AddItemWithIndex(resultIndexs);
            SwitchNoResultImage(false);
        }
    }

    private void SwitchNoResultImage(bool flag)
    {
        searchNoResource.SetActive(flag);
    }

    public void Rename()
    {
        // Sends the full sort table, in storage order, to ResourceSortManager just as AddFolder
        // does; it changes no data itself.
        JArray jArray = new JArray();
        DataStorage.Instance.SortData.GetAllData().ForEach(
            item =>
            {
                var sort = item as SortData;
                jArray.Add(sort.ToJson());
            }
        );
        ResourceSortManager.Instance.UpdateSortTable(jArray);
    }

    private void Update()
    {
        // A left click outside selectArea clears every selection once the list is built; like
        // Backspace below, it acts only while hot keys are allowed.
        if (Input.GetMouseButtonDown(0) && HotKeyReader.Instance.allowHotKey 
                                        && !RectTransformUtility.RectangleContainsScreenPoint(selectArea, Input.mousePosition)
                                        && isResourceInit)
        {
            foreach (var data in resourceItemDatas)
            {
                data.sort.isSelect = false;
            }     
            resDelBtn.interactable = false;
            resDownloadBtn.interactable = false;
            UpdateResourceUI?.Invoke();
        }
        
        // Backspace with the mouse over selectArea goes up one folder. When the parent id is not
        // found in the list, as for top-level folders, it goes to the root.
        if (Input.GetKeyDown(KeyCode.Backspace) && HotKeyReader.Instance.allowHotKey 
                                                && RectTransformUtility.RectangleContainsScreenPoint(selectArea, Input.mousePosition)
                                                && currentParent != rootSortData)
        {
            if (resourceItemDatas.FindLast(item => item.sort.id == currentParent.parent) != null)
            {
                EnterFolder(resourceItemDatas.FindLast((item) => item.sort.id == currentParent.parent).sort);

            }
            else
            {
                EnterFolder(rootSortData);

            }
        }

        // Ctrl or Command wins over Shift. The flags are recomputed every frame, and SelectItem
        // reads them on the next click.
        if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl) ||
            Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand))
        {
            mutiSelect = true;
            rangeSelect = false;
        }
        else if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
        {
            mutiSelect = false;
            rangeSelect = true;
        }
        else
        {
            rangeSelect = false;
            mutiSelect = false;
        }
    }

    /// <summary>
    /// Public, but Update overwrites both every frame, so values set from outside last only until
    /// the next Update.
    /// </summary>
    public bool mutiSelect;
    public bool rangeSelect;

    /// <summary>
    /// Removes the handlers added in Setup and sets hot keys back on.
    /// </summary>
    private void OnDestroy()
    {
        addResource.OnAddFolder -= AddFolder;
        DataStorage.Instance.SortData.OnUpdate -= UploadSortData;
        HotKeyReader.Instance.allowHotKey = true;
    }
}
