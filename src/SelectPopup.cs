/*
 * A selection popup lists either user resources (or recognition targets) or objects in the scene,
 * and reports the user's choice through callbacks. SetUp filters the stored data into dataList and
 * sceneDataList. Once the scroll view has initialized, RenewSortData turns the current source and
 * folder into a list of indices for the scroll. Each SelectItem cell receives one of those indices
 * in OnShow, fetches its data through GetItemData and fills in its name, thumbnail and type icon.
 * Clicks go back through SeleteObj, which sets selectedIdx and raises OnSelectUpdate so that every
 * subscribed cell refreshes its highlight. Hotkeys are switched off in SetUp and back on by OK,
 * Close or Cancel.
 */
using Garmetor.Data;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using Engine;
using Garmetor.UI;
using I2.Loc;
using HotKey;

/// <summary>
/// One cell in the popup's scroll list. A cell is reused for different indices: OnShow fills it,
/// and OnHide cancels any pending thumbnail download and blanks it again.
/// </summary>
public class SelectItem : MonoBehaviour, IPointerClickHandler
{
    /// <summary>
    /// UpdateIcon reads indices 0 to 14, so this list needs at least fifteen sprites.
    /// </summary>
    public List<Sprite> iconList;
    public Image typeIcon;
    /// <summary>
    /// The data for the current index, taken from GetItemData. When it is null, ResourceShow shows
    /// placeholder text only.
    /// </summary>
    private UnitData data;
    /// <summary>
    /// A new instance is created on every OnShow. GetItemData replaces it only in Resource mode, so
    /// in Scene mode the fresh instance stays in place.
    /// </summary>
    private SortData sortData;
    /// <summary>
    /// The index into the popup's current list. It is compared with selectPopup.selectedIdx to
    /// decide the highlight.
    /// </summary>
    public int id;
    public SelectPopup selectPopup;
    /// <summary>
    /// Holds the texture most recently delivered by a download callback.
    /// </summary>
    private Texture2D texture2D;
    public Texture2D defaultVideo;
    public Texture2D defaultAudio;
    public Texture2D defaultCamera;
    public Texture2D defaultWebView;
    public Texture2D defaultfolder;
    public Texture2D folder;
    public RawImage resourceImg;
    public Text resourceNameText;
    public GameObject loadingImg;
    public GameObject snapshotImg;
    public GameObject selectRoot;
    public GameObject targetRoot;
    public TooltipChild tooltipChild;
    public List<GameObject> targetStars;
    /// <summary>
    /// A value of -1 means no download is pending. A download callback sets it back to -1 once it
    /// finishes.
    /// </summary>
    private int downloadId = -1;
    /// <summary>
    /// If a snapshot URL equals one of these constants, the bundled defaultVideo or defaultAudio
    /// texture is used and nothing is downloaded.
    /// </summary>
    const string defaultVideoURL = "https://s3-ap-northeast-1.amazonaws.com/garmetor0makar0assets/default-snapshot/default_snapshot_video.png";
    const string defaultAudioURL = "https://s3-ap-northeast-1.amazonaws.com/garmetor0makar0assets/default-snapshot/default_snapshot_audio.png";
    void Awake()
    {
        // The subscription lets every cell follow selection changes that any other cell makes
        // through SeleteObj.
        selectPopup.OnSelectUpdate += SelectUpdate;
    }

    public void OnShow(int _id)
    {
        id = _id;
        sortData = new SortData();
        // In Resource mode the sortData argument is overwritten by ref, and its isFolder flag then
        // picks between folder and resource rendering.
        data = selectPopup.GetItemData(id, ref sortData);
        if(sortData.isFolder)
        {
            FolderShow();
            return;
        }
        ResourceShow();
    }

    public void OnHide(int _id)
    {
        // A cell that is scrolled out can still have its thumbnail in flight. Cancelling it stops
        // a texture requested for the old index from landing after the cell is reset.
        if (downloadId != -1)
        {
            DownloadManager.Instance.CancelDownload(downloadId);
        }
        Reset();
    }

    /// <summary>
    /// Maps main_type, and for video, image and spherical_video also sub_type, to a sprite index.
    /// For example ("image", "gif") gives 2 and ("image", "png") gives 3. Any unlisted main_type
    /// falls to index 14.
    /// </summary>
    public void UpdateIcon(string main_type, string sub_type)
    {
        switch (main_type)
        {
            case "video":
                if (sub_type == "youtube")
                    typeIcon.sprite = iconList[0];
                else
                    typeIcon.sprite = iconList[1];
                break;
            case "image":
                if (sub_type == "gif")
                    typeIcon.sprite = iconList[2];
                else
                    typeIcon.sprite = iconList[3];
                break;
            case "model":
                typeIcon.sprite = iconList[4];
                break;
            case "text":
                typeIcon.sprite = iconList[5];
                break;
            case "light":
                typeIcon.sprite = iconList[6];
                break;
            case "audio":
                typeIcon.sprite = iconList[7];
                break;
            case "target":
                typeIcon.sprite = iconList[8];
                break;
            case "spherical_image":
                typeIcon.sprite = iconList[9];
                break;
            case "spherical_video":
                if (sub_type == "youtube")
                    typeIcon.sprite = iconList[10];
                else
                    typeIcon.sprite = iconList[11];
                break;
            case "camera":
                typeIcon.sprite = iconList[12];
                break;
            case "webview":
                typeIcon.sprite = iconList[13];
                break;
            default:
                typeIcon.sprite = iconList[14];
                break;
        }
    }

    /// <summary>
    /// Puts the cell back into its blank loading state. The type icon object is re-enabled here
    /// because FolderShow hides it.
    /// </summary>
    void Reset()
    {
        typeIcon.sprite = null;
        resourceNameText.text = "";
        tooltipChild.tipStr = "";
        selectRoot.SetActive(false);
        loadingImg.SetActive(true);
        snapshotImg.SetActive(false);
        typeIcon.gameObject.SetActive(true);
        targetRoot.SetActive(false);
        targetStars.ForEach(item => item.SetActive(false));
    }

    void SelectUpdate()
    {
        // Highlights only the cell whose index matches the popup's current selection.
        selectRoot.SetActive(selectPopup.selectedIdx == id);
    }

    /// <summary>
    /// Folders never download anything. A static folder texture is shown at once, with the scale
    /// reset so that a stretch left over from an earlier image does not remain.
    /// </summary>
    void FolderShow()
    {
        loadingImg.SetActive(false);
        snapshotImg.SetActive(true);
        // The three built-in folder ids keep a localization key in their name, so their text goes
        // through the translation lookup. User folders show their stored name as it is.
        if(sortData.id != "default_resource_folder" && sortData.id != "default_resource_3D_folder" && sortData.id != "default_resource_2D_folder")
        {
            resourceNameText.text = sortData.name;
            tooltipChild.tipStr = sortData.name;
        }
        else
        {
            resourceNameText.text = LocalizationManager.GetTranslation(sortData.name);
            tooltipChild.tipStr = LocalizationManager.GetTranslation(sortData.name);
        }
        if(sortData.id == "default_resource_folder" || sortData.id == "default_resource_3D_folder" || sortData.id == "default_resource_2D_folder")
        {
            resourceImg.texture = defaultfolder;
        }
        else
        {
            resourceImg.texture = folder;

        }
        resourceImg.rectTransform.localScale = new Vector3(1f, 1f, 1f);
        typeIcon.gameObject.SetActive(false);
        selectRoot.SetActive(selectPopup.selectedIdx == id);
    }

    void ResourceShow()
    {
        // The loading image that Reset turned on stays visible here, because no thumbnail is
        // assigned.
        if (data == null)
        {
            resourceNameText.text = "資料遺失";
            tooltipChild.tipStr = "資料遺失";
            return;
        }
        // This is an exact type comparison, so a subclass of ResourceData would match none of
        // these branches.
        if (data.GetType() == typeof(ResourceData))
        {
            ResourceData res = data as ResourceData;
            resourceNameText.text = res.res_name.UnicodeToString();
            tooltipChild.tipStr = res.res_name.UnicodeToString();
            // The snapshot URL is preferred, and the preview image URL is the fallback when the
            // snapshot URL is null or empty.
            string url = res.snapshot_url;
            if (string.IsNullOrEmpty(url))
            {
                url = res.prev_img_url;
            }
            // The default video or audio URL, and the camera or webview types, all use bundled
            // textures. Their scale is set to 1 and the thumbnail appears without any network
            // request.
            if (url == defaultVideoURL)
            {
                resourceImg.rectTransform.localScale = new Vector3(1f, 1f, 1f);
                resourceImg.texture = defaultVideo;
                downloadId = -1;
                loadingImg.SetActive(false);
                snapshotImg.SetActive(true);
            }
            else if (url == defaultAudioURL)
            {
                resourceImg.rectTransform.localScale = new Vector3(1f, 1f, 1f);
                resourceImg.texture = defaultAudio;
                downloadId = -1;
                loadingImg.SetActive(false);
                snapshotImg.SetActive(true);
            } 
            else if (res.main_type == "camera")
            {
                resourceImg.rectTransform.localScale = new Vector3(1f, 1f, 1f);
                resourceImg.texture = defaultCamera;
                downloadId = -1;
                loadingImg.SetActive(false);
                snapshotImg.SetActive(true);
            }
            else if (res.main_type == "webview")
            {
                resourceImg.rectTransform.localScale = new Vector3(1f, 1f, 1f);
                resourceImg.texture = defaultWebView;
                downloadId = -1;
                loadingImg.SetActive(false);
                snapshotImg.SetActive(true);
            }
            else
            {
                // The returned id is kept so that OnHide can cancel the request. The success
                // callback runs later, when the cell may already be showing a different index.
                downloadId = DownloadManager.Instance.Download(url, DownloadHandler.DownloadType.Texture, progress =>
                {

                }, errorMsg =>
                {
                    LogFile.Instance.WriteLog("Error(2) : " + errorMsg, true);
                }, (texObj, catchFile) =>
                {
                    Texture2D tex = texObj as Texture2D;
                    texture2D = tex;
                    // Unity's overloaded null check is true for a destroyed component, so the
                    // callback stops if the cell's image is gone.
                    if(resourceImg == null)
                    {
                        return;
                    }
                    // Stretches the longer axis by the aspect ratio. A 200x100 texture gives scale
                    // 2 on x, and a 100x200 texture gives scale 2 on y. A square texture takes the
                    // else branch with scale 1.
                    float scale = 0f;
                    if (tex.width > tex.height)
                    {
                        scale = (float)tex.width / (float)tex.height;
                        resourceImg.rectTransform.localScale = new Vector3(scale, 1f, 1f);
                    }
                    else
                    {
                        scale = (float)tex.height / (float)tex.width;
                        resourceImg.rectTransform.localScale = new Vector3(1f, scale, 1f);
                    }
                    resourceImg.texture = texture2D;
                    downloadId = -1;
                    loadingImg.SetActive(false);
                    snapshotImg.SetActive(true);
                });
            }

            // The type icon is set straight away and does not wait for the download.
            UpdateIcon(res.main_type, res.sub_type);
        }
        else if(data.GetType() == typeof(TargetData))
        {
            TargetData target = data as TargetData;
            resourceNameText.text = target.target_name.UnicodeToString();
            tooltipChild.tipStr = target.target_name.UnicodeToString();
            string url = target.image_url;
            targetRoot.SetActive(true);
            // Turns on the first reco_score star objects. For example, a score of 3 lights
            // targetStars[0] through targetStars[2].
            for(int i = 0;i< target.reco_score; i++)
            {
                targetStars[i].SetActive(true);
            }
            downloadId = DownloadManager.Instance.Download(url, DownloadHandler.DownloadType.Texture, progress =>
            {

            }, errorMsg =>
            {
                LogFile.Instance.WriteLog("Error(2) : " + errorMsg, true);
            }, (texObj, catchFile) =>
            {
                Texture2D tex = texObj as Texture2D;
                texture2D = tex;
                resourceImg.texture = texture2D;
                float scale = 0f;
                if (tex.width > tex.height)
                {
                    scale = (float)tex.width / (float)tex.height;
                    resourceImg.rectTransform.localScale = new Vector3(scale, 1f, 1f);
                }
                else
                {
                    scale = (float)tex.height / (float)tex.width;
                    resourceImg.rectTransform.localScale = new Vector3(1f, scale, 1f);
                }
                downloadId = -1;
                loadingImg.SetActive(false);
                snapshotImg.SetActive(true);
            });
            // Every target uses the "target" icon, which is sprite index 8.
            UpdateIcon("target", "");
        }
        else if (data.GetType() == typeof(ObjectData))
        {
            ObjectData obj = data as ObjectData;
            // The name comes from the object's general attributes. The thumbnail URL and the type
            // come from its underlying resourceData.
            resourceNameText.text = obj.generalAttr.obj_name.UnicodeToString();
            tooltipChild.tipStr = obj.generalAttr.obj_name.UnicodeToString();
            string url = obj.resourceData.snapshot_url;
            if (string.IsNullOrEmpty(url))
            {
                url = obj.resourceData.prev_img_url;
            }
            if (url == defaultVideoURL)
            {
                resourceImg.texture = defaultVideo;
                resourceImg.rectTransform.localScale = new Vector3(1f, 1f, 1f);
                downloadId = -1;
                loadingImg.SetActive(false);
                snapshotImg.SetActive(true);
            }
            else if (url == defaultAudioURL)
            {
                resourceImg.texture = defaultAudio;
                resourceImg.rectTransform.localScale = new Vector3(1f, 1f, 1f);
                downloadId = -1;
                loadingImg.SetActive(false);
                snapshotImg.SetActive(true);
            }
            else if (obj.resourceData.main_type == "camera")
            {
                resourceImg.texture = defaultCamera;
                resourceImg.rectTransform.localScale = new Vector3(1f, 1f, 1f);
                downloadId = -1;
                loadingImg.SetActive(false);
                snapshotImg.SetActive(true);
            }
            else if (obj.resourceData.main_type == "webview")
            {
                resourceImg.texture = defaultWebView;
                resourceImg.rectTransform.localScale = new Vector3(1f, 1f, 1f);
                downloadId = -1;
                loadingImg.SetActive(false);
                snapshotImg.SetActive(true);
            }
            else
            {
                downloadId = DownloadManager.Instance.Download(url, DownloadHandler.DownloadType.Texture, progress =>
                {

                }, errorMsg =>
                {
                    LogFile.Instance.WriteLog("Error(2) : " + errorMsg, true);
                }, (texObj, catchFile) =>
                {
                    Texture2D tex = texObj as Texture2D;
                    texture2D = tex;
                    if (resourceImg == null)
                    {
                        return;
                    }
                    resourceImg.texture = texture2D;
                    float scale = 0f;
                    if (tex.width > tex.height)
                    {
                        scale = (float)tex.width / (float)tex.height;
                        resourceImg.rectTransform.localScale = new Vector3(scale, 1f, 1f);
                    }
                    else
                    {
                        scale = (float)tex.height / (float)tex.width;
                        resourceImg.rectTransform.localScale = new Vector3(1f, scale, 1f);
                    }
                    downloadId = -1;
                    loadingImg.SetActive(false);
                    snapshotImg.SetActive(true);
                });
            }
            UpdateIcon(obj.resourceData.main_type, obj.resourceData.sub_type);
        }
        // Reapplies the highlight that Reset cleared, in case this index is the current selection.
        selectRoot.SetActive(selectPopup.selectedIdx == id);
    }

    /// <summary>
    /// A single click selects the item. On a double click, a folder is entered and any other item
    /// is selected and highlighted. The first click of a double click arrives with clickCount 1, so
    /// a folder is selected briefly, and EnterFolder then disables OK again.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.clickCount == 2)
        {
            if (sortData.isFolder)
            {
                selectPopup.EnterFolder(sortData);
                
            }
            else
            {
                // SeleteObj already raises OnSelectUpdate, and that updates this cell's highlight
                // as well as the others.
                selectPopup.SeleteObj(id);
                selectRoot.SetActive(true);
            }
        }
        else if (eventData.clickCount == 1)
        {
            selectPopup.SeleteObj(id);
        }
    }
}
/// <summary>
/// Holds the two data sources, the folder position, the current selection and the result callbacks
/// for the popup.
/// </summary>
public class SelectPopup : BasicUI
{
    /// <summary>
    /// Chooses which list the scroll shows. The resource and scene toggles switch between the two
    /// values.
    /// </summary>
    public enum Source
    {
        Resource = 0,
        Scene
    }

    /// <summary>
    /// Pairs a folder-tree entry with its resource. For a folder entry, res is null.
    /// </summary>
    private class ResourceItemData
    {
        public ResourceData res;
        public SortData sort;
    }

    /// <summary>
    /// Targets have no folder tree, so each one is paired with a new, empty SortData.
    /// </summary>
    private class TargetItemData
    {
        public TargetData res;
        public SortData sort;
    }
    /// <summary>
    /// Raised by SeleteObj. Each SelectItem subscribes to it in Awake.
    /// </summary>
    public System.Action OnSelectUpdate;
    /// <summary>
    /// Receives the chosen resource or target on OK, and null on Close or Cancel.
    /// </summary>
    public System.Action<UnitData> reosurceCallBack;
    /// <summary>
    /// Receives the GameObject of the chosen scene object. It is invoked only when a matching live
    /// object is found.
    /// </summary>
    public System.Action<GameObject> sceneCallBack;
    public InfinityScroll infinityScrollResource;
    /// <summary>
    /// Stays false until the scroll's Init callback runs. Until then RenewSortData does nothing.
    /// </summary>
    private bool isResourceInit = false;
    public List<UnitData> dataList = new List<UnitData>();
    /// <summary>
    /// Holds the ObjectData of each scene object, in the same order as the list passed to SetUp, so
    /// indices line up.
    /// </summary>
    public List<ObjectData> sceneDataList = new List<ObjectData>();
    public Toggle resourceToggle;
    public Toggle sceneToggle;
    public Button CloseBtn;
    public Button okBtn;
    public Button cancelBtn;
    /// <summary>
    /// An index into the list for the current source, with -1 meaning nothing is selected.
    /// Switching source resets it.
    /// </summary>
    public int selectedIdx = -1;
    public Source source = Source.Scene;
    public PathItemManager pathItemManager;
    public GameObject pathRoot;
    SortData rootSortData;
    /// <summary>
    /// Only entries whose sort.parent equals this entry's id are listed. EnterFolder replaces it.
    /// </summary>
    SortData currentParent;
    /// <summary>
    /// Positions in this list are the indices handed to the scroll and stored as SelectItem.id.
    /// </summary>
    private List<ResourceItemData> resourceItemDatas;
    private List<TargetItemData> targetItemDatas;
    private bool isTarget;
    /// <summary>
    /// Stores the callbacks, wires the buttons and toggles, filters both data sources and starts
    /// scroll initialization. mainTypes must not be null, because Contains is called on it here.
    /// </summary>
    public void SetUp(List<string> mainTypes, List<string> subTypes, List<GameObject> sceneObjs, System.Action<UnitData> _reosurceCallBack, System.Action<GameObject> _sceneCallBack)
    {
        reosurceCallBack = _reosurceCallBack;
        sceneCallBack = _sceneCallBack;
        CloseBtn.onClick.AddListener(OnCloseBtnClick);
        cancelBtn.onClick.AddListener(OnCancelBtnClick);
        okBtn.onClick.AddListener(OnOkBtnClick);
        resourceToggle.onValueChanged.AddListener(value =>
        {
            // Only acts when this toggle turns on and the source actually changes. Repeated events
            // and the off event therefore do nothing.
            if(value && source == Source.Scene)
            {
                source = Source.Resource;
                selectedIdx = -1;
                okBtn.interactable = false;
                RenewSortData();
                UpdatePathActive();
            }
        });
        sceneToggle.onValueChanged.AddListener(value =>
        {
            if (value && source == Source.Resource)
            {
                source = Source.Scene;
                selectedIdx = -1;
                okBtn.interactable = false;
                RenewSortData();
                UpdatePathActive();
            }
        });

        //關閉hotkey
        HotKeyReader.Instance.allowHotKey = false;
        // When "target" is requested, the resource side lists recognition targets instead of
        // resources, without any folders.
        isTarget = mainTypes.Contains("target");
        LoadResource(mainTypes, subTypes);
        LoadSceneObjs(sceneObjs);

        // With no scene objects, the Resource tab is forced on. Setting isOn fires the listener
        // above and switches source away from the default Scene. RenewSortData is still a no-op at
        // that point, because initialization has not finished.
        if(sceneObjs.Count == 0)
        {
            resourceToggle.isOn = true;
            sceneToggle.interactable = false;
        }
        okBtn.interactable = false;
        InitResource();
    }

    /// <summary>
    /// Fills dataList. A hidden resource is skipped unless it is text or light. An empty mainTypes
    /// list keeps every type. When subTypes is null, every subtype except "assetbundle" is kept.
    /// For example, mainTypes {"image"} with null subTypes keeps a png image and drops an image
    /// assetbundle. In target mode, only targets not already in use are kept.
    /// </summary>
    void LoadResource(List<string> mainTypes, List<string> subTypes)
    {
        dataList.Clear();
        if(!isTarget)
        {
            foreach (var res in  DataStorage.Instance.UserResourceData.GetAllData())
            {
                ResourceData resData = res as ResourceData;
                if (!resData.show && resData.main_type != "text" && resData.main_type != "light")
                    continue;
                if (mainTypes.Count == 0)
                    dataList.Add(res);
                else if(mainTypes.Contains(resData.main_type))
                {
                    if (subTypes == null)
                    {
                        if(resData.sub_type != "assetbundle")
                            dataList.Add(res);
                    }
                    else if(subTypes.Contains(resData.sub_type))
                        dataList.Add(res);
                }
            }
        }
        else
        {
            foreach (var target in DataStorage.Instance.TargetData.GetAllData())
            {
                TargetData resData = target as TargetData;
                if (!resData.isUse)
                    dataList.Add(target);
            }
        }
    }

    /// <summary>
    /// Every scene object must carry an EngineTag component, because its ObjectData is read
    /// directly.
    /// </summary>
    void LoadSceneObjs(List<GameObject> sceneObjs)
    {
        sceneDataList.Clear();
        foreach (var item in sceneObjs)
        {
            sceneDataList.Add(item.GetComponent<EngineTag>().ObjectData);
        }
    }

    /// <summary>
    /// Runs only while the scroll object is active in the hierarchy and not yet initialized. The
    /// Init callback creates the root path entry, builds the first list and creates the root
    /// breadcrumb, which navigates through EnterFolder.
    /// </summary>
    public void InitResource()
    {
        if (infinityScrollResource.gameObject.activeInHierarchy && !isResourceInit)
        {
            infinityScrollResource.Init(() =>
            {
                isResourceInit = true;
                rootSortData = new SortData { layer = -1, name = "PathRoot" };
                currentParent = rootSortData;
                isResourceInit = true;
                RenewSortData();
                UpdatePathActive();
                pathItemManager.GenerateRootPathObject(rootSortData, EnterFolder);
            });
        }

    }

    /// <summary>
    /// Clears the scroll and rebuilds the index list for the current source, then hands it to the
    /// scroll. For resources, a sort entry is kept if it is a folder or matches a loaded resource.
    /// Its resource is then attached, and any entry whose resource is hidden is dropped. That
    /// removes the hidden text and light resources that LoadResource let through. Finally, only
    /// children of currentParent are listed.
    /// </summary>
    void RenewSortData()
    {
        if(isResourceInit)
        {
            infinityScrollResource.RemoveAllItem();
            List<int> ids = new List<int>();
            if (source == Source.Resource)
            {
                if (!isTarget)
                {
                    resourceItemDatas = new List<ResourceItemData>();
                    List<ResourceData> resourceDatas = dataList.Select(item => item as ResourceData).ToList();
                    List<ResourceItemData> removeSort = new List<ResourceItemData>();
                    DataStorage.Instance.SortData.GetAllData().ForEach(item => {
                        if (resourceDatas.Find(ritem => ritem.res_id == (item as SortData).id) != null ||
                        (item as SortData).isFolder)
                        {
                            resourceItemDatas.Add(new ResourceItemData { sort = item.ShallowCopy() as SortData });
                        }
                    });
                    resourceItemDatas.ForEach(item =>
                    {
                        item.res = resourceDatas.Find(ritem => ritem.res_id == item.sort.id);
                        if(item.res != null && !item.res.show)
                        {
                            removeSort.Add(item);
                        }
                        
                    });
                    foreach(var item in removeSort)
                    {
                        resourceItemDatas.Remove(item);
                    }
                    foreach (var item in resourceItemDatas)
                    {
                        if (item.sort.parent == currentParent.id)
                            ids.Add(resourceItemDatas.IndexOf(item));
                    }
                }
                else
                {
                    // Every target is listed in the order of dataList, so ids run from 0 to n-1.
                    targetItemDatas = new List<TargetItemData>();
                    dataList.ForEach(item =>
                    {
                        targetItemDatas.Add(new TargetItemData { res = item as TargetData, sort = new SortData() });
                    });
                    foreach (var item in targetItemDatas)
                    {
                        ids.Add(targetItemDatas.IndexOf(item));
                    }
                }
            }
            else if (source == Source.Scene)
            {
                // Every scene object is listed by its position in sceneDataList.
                foreach (var item in sceneDataList)
                {
                    ids.Add(sceneDataList.IndexOf(item));
                }
            }
            infinityScrollResource.AddItemWithIndex(ids);
        }
    }

    /// <summary>
    /// In Resource mode it returns the item's data and also sets sortData. In Scene mode it returns
    /// the scene ObjectData and leaves sortData untouched.
    /// </summary>
    public UnitData GetItemData(int id, ref SortData sortData)
    {
        if (source == Source.Resource)
        {
            if (!isTarget)
            {
                sortData = resourceItemDatas[id].sort;
                return resourceItemDatas[id].res;
            }
            else
            {
                sortData = targetItemDatas[id].sort;
                return targetItemDatas[id].res;
            }
        }
        else if (source == Source.Scene)
            return sceneDataList[id];
        return dataList[id];
    }

    /// <summary>
    /// Records the choice and enables OK, then lets every cell update its highlight.
    /// </summary>
    public void SeleteObj(int idx)
    {
        selectedIdx = idx;
        okBtn.interactable = true;
        OnSelectUpdate?.Invoke();
    }

    /// <summary>
    /// Turns hotkeys back on and reports the selection. selectedIdx must refer to the list that is
    /// current at the time of the click.
    /// </summary>
    void OnOkBtnClick()
    {
        //開啟hotkey
        HotKeyReader.Instance.allowHotKey = true;
        if (source == Source.Resource)
        {
            if(isTarget)
                reosurceCallBack?.Invoke(targetItemDatas[selectedIdx].res as UnitData);
            else
                reosurceCallBack?.Invoke(resourceItemDatas[selectedIdx].res as UnitData);
        }
        else if (source == Source.Scene)
        {
            // Finds the live engine object that holds this exact ObjectData and whose resource
            // type is not "module". If there is none, sceneCallBack is not called.
            var tag = EngineObject.objects.Find(item => item.ObjectData == sceneDataList[selectedIdx] && item.ObjectData.resourceData.main_type != "module");
            var obj = tag != null ? tag.gameObject : null;
            if (obj != null)
                sceneCallBack?.Invoke(obj);
        }
        Destroy(gameObject);
    }

    /// <summary>
    /// Reports "nothing selected" with null, then closes the popup.
    /// </summary>
    void OnCloseBtnClick()
    {
        //開啟hotkey
        HotKeyReader.Instance.allowHotKey = true;
        reosurceCallBack?.Invoke(null);
        Dispose();
    }

    /// <summary>
    /// Behaves the same as the Close button.
    /// </summary>
    void OnCancelBtnClick()
    {
        //開啟hotkey
        HotKeyReader.Instance.allowHotKey = true;
        reosurceCallBack?.Invoke(null);
        Dispose();
    }

    /// <summary>
    /// The folder breadcrumb is shown only for non-target resources, because targets and scene
    /// objects have no folders.
    /// </summary>
    void UpdatePathActive()
    {
        pathRoot.SetActive(source == Source.Resource && !isTarget);
    }

    /// <summary>
    /// Lists the children of the given folder from resourceItemDatas, so it relies on RenewSortData
    /// having built that list in non-target mode. It also clears isSelect on every entry, makes the
    /// folder the new breadcrumb root and disables OK until a new selection is made.
    /// </summary>
    public void EnterFolder(SortData data)
    {
        currentParent = data;
        infinityScrollResource.RemoveAllItem();
        List<int> ids = new List<int>();
        foreach (var item in resourceItemDatas)
        {
            if (item.sort.parent == currentParent.id)
                ids.Add(resourceItemDatas.IndexOf(item));
            item.sort.isSelect = false;
        }
        infinityScrollResource.AddItemWithIndex(ids);
        pathItemManager.AssignNewRoot(data, EnterFolder);
        okBtn.interactable = false;
    }

}
