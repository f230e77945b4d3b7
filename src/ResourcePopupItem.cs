/*
 * A list item view for the resource popup: it fills its name, thumbnail and type icon from the
 * popup's item data, and turns pointer, drag and drop events into selection, folder navigation,
 * renaming and move requests on the popup. The popup calls OnShow with an item id and OnHide when
 * the item is released, so one instance can serve different items over time. A cancellable
 * snapshot download is tracked in downloadId, and finished textures are cached on the item's sort
 * data. Handlers subscribed in Awake to popup and localization events are removed in OnDestroy.
 */
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using Garmetor.Data;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ResourcePopupItem : MonoBehaviour, IPointerDownHandler, IDragHandler, IBeginDragHandler, IDropHandler, IEndDragHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    public ListViewDropMarker dropMarker;

    public List<Sprite> iconList;
    public Texture2D defaultVideo;
    public Texture2D defaultAudio;
    public Texture2D defaultfolder;
    public Texture2D folder;
    public ResourcePopup resourcePopup;
    /// <summary>
    /// Item currently bound to this view, replaced on every OnShow; most handlers read data.sort,
    /// so they assume OnShow has already run.
    /// </summary>
    public ResourcePopup.ResourceItemData data;
    public GameObject selectRoot;
    public GameObject loadingImg, snapshotImg;
    public Image inputFieldPlusImage;
    public InputFieldPlus resourceNameInputField;
    public RawImage resourceImg;
    public Image typeIcon;
    public Garmetor.UI.TooltipChild tooltipChild;
    public Color normalColor, hoverColor, selectColor;

    /// <summary>
    /// Snapshot addresses that are compared exactly against the resource's snapshot; a match shows
    /// the local defaultVideo or defaultAudio texture instead of downloading.
    /// </summary>
    private const string defaultVideoURL = "https://s3-ap-northeast-1.amazonaws.com/garmetor0makar0assets/default-snapshot/default_snapshot_video.png";
    private const string defaultAudioURL = "https://s3-ap-northeast-1.amazonaws.com/garmetor0makar0assets/default-snapshot/default_snapshot_audio.png";

    /// <summary>
    /// Id of the pending snapshot download, or -1 when none is pending; it lets a later OnShow or
    /// OnHide cancel a download started for an earlier item.
    /// </summary>
    int downloadId = -1;

    /// <summary>
    /// True when this press is what selected the item, so the following pointer-up does not call
    /// SelectItem a second time.
    /// </summary>
    bool preSelect = false;

    private void Awake()
    {
        resourcePopup.UpdateResourceUI += SelectUpdate;
        resourcePopup.OnAddFolder += OnRenameFolder;

        // Colors are parsed at Awake, so these values replace whatever was assigned in the
        // inspector; normal gets alpha 0 and is fully transparent.
        ColorUtility.TryParseHtmlString(ColorMap.Grey1, out normalColor);
        normalColor.a = 0;

        ColorUtility.TryParseHtmlString(ColorMap.Blue5, out hoverColor);
        ColorUtility.TryParseHtmlString(ColorMap.Blue3, out selectColor);

        // Static event; the matching removal in OnDestroy keeps it from calling into a destroyed
        // item.
        LocalizationManager.OnLanguageChange += UpdateFolderName;
    }

    /// <summary>
    /// For the three built-in folders, sort.name holds a localization key, so a language change
    /// re-translates the shown name and tooltip while the key stays stored.
    /// </summary>
    public void UpdateFolderName()
    {
        if (data.sort.id == "default_resource_folder" || data.sort.id == "default_resource_3D_folder" || data.sort.id == "default_resource_2D_folder")
        {
            string nameKey = data.sort.name;
            resourceNameInputField.text = LocalizationManager.GetTranslation(nameKey);
            data.sort.name = nameKey;
            tooltipChild.tipStr = LocalizationManager.GetTranslation(nameKey);
        }
    }

    /// <summary>
    /// Fills the view for the given id. Folders show a folder texture with centered text; other
    /// resources show a snapshot and a type icon. Listeners added near the end must be paired with
    /// the removals in OnHide, or repeated shows would stack duplicate handlers.
    /// </summary>
    public void OnShow(int id)
    {
        data = resourcePopup.GetResourceItemData(id);
        // The base size is reset to 72x72 because the snapshot branches later stretch one axis
        // through localScale.
        resourceImg.rectTransform.sizeDelta = Vector2.one * 72;
        if (data.sort.isFolder)
        {
            loadingImg.SetActive(false);
            snapshotImg.SetActive(true);

            // User folders show their stored name, while built-in folders show the translation of
            // their name key.
            if (data.sort.id != "default_resource_folder" && data.sort.id != "default_resource_3D_folder" && data.sort.id != "default_resource_2D_folder")
            {
                resourceNameInputField.text = data.sort.name;
                tooltipChild.tipStr = data.sort.name;
            }
            else
            {
                resourceNameInputField.text = LocalizationManager.GetTranslation(data.sort.name);
                tooltipChild.tipStr = LocalizationManager.GetTranslation(data.sort.name);
            }

            resourceNameInputField.textComponent.alignment = TextAnchor.MiddleCenter;
            resourceNameInputField.garmetorText.alignment = TextAnchor.MiddleCenter;
            if (data.sort.id == "default_resource_folder" || data.sort.id == "default_resource_3D_folder" || data.sort.id == "default_resource_2D_folder")
            {
                resourceImg.texture = defaultfolder;
            }
            else
            {
                resourceImg.texture = folder;
            }
            resourceImg.rectTransform.localScale = new Vector3(1, 1, 1);
            typeIcon.gameObject.SetActive(false);
        }
        else
        {
            // These early returns show placeholder text and skip the listener registration and
            // SelectUpdate at the end of the method.
            if (data == null)
            {
                resourceNameInputField.text = "資料遺失";
                tooltipChild.tipStr = "資料遺失";
                return;
            }
            if (data.sort == null || data.res == null)
            {
                resourceNameInputField.text = "資料遺失";
                tooltipChild.tipStr = "資料遺失";
                return;
            }
            loadingImg.SetActive(true);
            snapshotImg.SetActive(false);
            resourceNameInputField.text = data.sort.name;
            tooltipChild.tipStr = data.sort.name;

            string snapshot_url = null;

            //プレビユーア名前空からもしかないんで気をつけてください。
            snapshot_url = data.res.snapshot_url;
            // If there is no snapshot address, the preview image address is used instead.
            if (string.IsNullOrEmpty(snapshot_url))
            {
                snapshot_url = data.res.prev_img_url;
            }


            if (snapshot_url == defaultVideoURL)
            {
                resourceImg.texture = defaultVideo;
                resourceImg.rectTransform.localScale = new Vector3(1, 1, 1);
                downloadId = -1;
                loadingImg.SetActive(false);
                snapshotImg.SetActive(true);
            }
            else if (snapshot_url == defaultAudioURL)
            {
                resourceImg.texture = defaultAudio;
                resourceImg.rectTransform.localScale = new Vector3(1, 1, 1);
                downloadId = -1;
                loadingImg.SetActive(false);
                snapshotImg.SetActive(true);
            }
            else
            {
                //ダウンロード中止
                if (downloadId != -1)
                {
                    DownloadManager.Instance.CancelDownload(downloadId);
                    downloadId = -1;
                }

                // A texture cached from an earlier show is reused, so each snapshot is downloaded
                // only until its first success.
                if (data.sort.tex == null)
                {
                    downloadId = DownloadManager.Instance.Download(snapshot_url,
                                                                    DownloadHandler.DownloadType.Texture,
                                                                    (progress) => { },
                                                                    (errorMsg) => {
                                                                        LogFile.Instance.WriteLog("Error(2) : " + errorMsg, true);
                                                                        downloadId = -1;
                                                                    },
                                                                    (texObj, catchFile) =>
                                                                    {
                                                                        // Unity's overloaded == reports a destroyed
                                                                        // component as null, so a download that finishes
                                                                        // after the item is gone changes nothing.
                                                                        if (this == null)
                                                                            return;
                                                                        // The view may have been rebound to another item
                                                                        // while downloading; the result is applied only if
                                                                        // the current item still uses the requested address.
                                                                        if (data.res.snapshot_url != snapshot_url &&
                                                                        data.res.prev_img_url != snapshot_url)
                                                                            return;
                                                                        Texture2D texture = texObj as Texture2D;
                                                                        resourceImg.texture = texture;
                                                                        float scale = 0;
                                                                        // The longer side is stretched by the aspect ratio:
                                                                        // a 200x100 texture gives scale 2 and localScale
                                                                        // (2,1,1), so the 72x72 rect draws 144x72.
                                                                        if (texture.width > texture.height)
                                                                        {
                                                                            scale = (float)texture.width / texture.height;
                                                                            resourceImg.rectTransform.localScale = new Vector3(scale, 1, 1);
                                                                        }
                                                                        else
                                                                        {
                                                                            scale = (float)texture.height / texture.width;
                                                                            resourceImg.rectTransform.localScale = new Vector3(1, scale, 1);
                                                                        }
                                                                        resourceImg.rectTransform.localPosition = Vector2.zero;
                                                                        downloadId = -1;

                                                                        data.sort.tex = texture;
                                                                        loadingImg.SetActive(false);
                                                                        snapshotImg.SetActive(true);
                                                                    });
                }
                else
                {
                    resourceImg.texture = data.sort.tex;
                    float scale = 0;
                    if (data.sort.tex.width > data.sort.tex.height)
                    {
                        scale = (float)data.sort.tex.width / data.sort.tex.height;
                        resourceImg.rectTransform.localScale = new Vector3(scale, 1, 1);
                    }
                    else
                    {
                        scale = (float)data.sort.tex.height / data.sort.tex.width;
                        resourceImg.rectTransform.localScale = new Vector3(1, scale, 1);
                    }
                    loadingImg.SetActive(false);
                    snapshotImg.SetActive(true);
                }
            }
            UpdateIcon();
        }
        // Name editing writes through ChangeName on every keystroke and commits in
        // OnChangeNameEndEdit.
        resourceNameInputField.onValueChanged.AddListener(ChangeName);
        resourceNameInputField.onEndEdit.AddListener(OnChangeNameEndEdit);

        SelectUpdate();
    }

    /// <summary>
    /// Cancels any pending snapshot download so its callback no longer targets this reused view,
    /// then detaches the name listeners and restores the default look.
    /// </summary>
    public void OnHide(int id)
    {
        if (downloadId != -1)
        {
            DownloadManager.Instance.CancelDownload(downloadId);
            downloadId = -1;
        }
        resourceNameInputField.onValueChanged.RemoveListener(ChangeName);
        resourceNameInputField.onEndEdit.RemoveListener(OnChangeNameEndEdit);
        Reset();
    }

    /// <summary>
    /// Picks the type icon by main_type, and for some types by sub_type, through fixed positions in
    /// iconList, which must have an entry at every index used here (up to 11). An unknown type
    /// leaves the sprite unchanged.
    /// </summary>
    public void UpdateIcon()
    {
        string typeName = data.res.main_type;
        switch(typeName)
        {
            case "model":
                typeIcon.sprite = iconList[1];
                break;
            case "image":
                if(data.res.sub_type == "gif")
                    typeIcon.sprite = iconList[9];
                else
                    typeIcon.sprite = iconList[0];
                break;
            case "video":
                if (data.res.sub_type == "youtube")
                    typeIcon.sprite = iconList[4];
                else
                    typeIcon.sprite = iconList[3];
                break;
            case "audio":
                typeIcon.sprite = iconList[5];
                break;
            case "spherical_image":
                typeIcon.sprite = iconList[6];
                break;
            case "spherical_video":
                if (data.res.sub_type == "youtube")
                    typeIcon.sprite = iconList[8];
                else
                    typeIcon.sprite = iconList[7];
                break;
            case "text":
                typeIcon.sprite = iconList[10];
                break;
            case "light":
                typeIcon.sprite = iconList[11];
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Restores the state expected before the next OnShow: empty text, left alignment, loading
    /// image visible and type icon enabled.
    /// </summary>
    private void Reset()
    {
        typeIcon.sprite = null;
        resourceNameInputField.text = "";
        tooltipChild.tipStr = "";
        resourceNameInputField.textComponent.alignment = TextAnchor.MiddleLeft;
        resourceNameInputField.garmetorText.alignment = TextAnchor.MiddleLeft;
        selectRoot.SetActive(false);
        loadingImg.SetActive(true);
        snapshotImg.SetActive(false);
        typeIcon.gameObject.SetActive(true);
    }

    void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
    {
        // Clearing the marker target on press keeps a stale marker from the hover state out of a
        // following drag.
        dropMarker.SetTraget(null);

        preSelect = false;

        // Only an item that is not yet selected is selected on press; an already selected one is
        // handled on release.
        if (!data.sort.isSelect)
        {
            resourcePopup.SelectItem(data);
            preSelect = true;
        }
    }

    void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
    {
        // Only a double click acts. On the rename image of a user folder it starts editing the
        // name; anywhere else on a folder it opens that folder.
        if (eventData.clickCount == 2)
        {
            bool isClickInputFIeldPlus = false;
            for (int i = 0; i < eventData.hovered.Count; i++)
            {
                if (eventData.hovered[i] == inputFieldPlusImage.gameObject && data.sort.isFolder &&
                    data.sort.id != "default_resource_folder" && data.sort.id != "default_resource_3D_folder" && data.sort.id != "default_resource_2D_folder")
                {
                    inputFieldPlusImage.gameObject.SetActive(false);
                    resourceNameInputField.ActivateInputField();
                    // Hot keys stay off while the name is edited, so typed keys don't trigger
                    // shortcuts; OnChangeNameEndEdit turns them back on.
                    HotKey.HotKeyReader.Instance.allowHotKey = false;
                    isClickInputFIeldPlus = true;
                    break;
                }
            }

            if (data.sort.isFolder && !isClickInputFIeldPlus)
            {
                resourcePopup.EnterFolder(data.sort);
            }
        }
    }

    /// <summary>
    /// Every item receives OnAddFolder, but only the item whose sort object is the new folder's own
    /// reference selects itself and opens its name for editing; built-in folders are excluded.
    /// </summary>
    private void OnRenameFolder(SortData sortData)
    {
        Debug.Log(sortData.name);
        Debug.Log(data.sort.name);
        if (sortData == data.sort && data.sort.isFolder &&
            data.sort.id != "default_resource_folder" && data.sort.id != "default_resource_3D_folder" && data.sort.id != "default_resource_2D_folder")
        {
            Debug.Log(data.sort.name);
            resourcePopup.SelectItem(data);
            inputFieldPlusImage.gameObject.SetActive(false);
            resourceNameInputField.ActivateInputField();
            resourceNameInputField.Select();
            HotKey.HotKeyReader.Instance.allowHotKey = false;
        }
    }

    void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
    {
        dropMarker.SetTraget(GetComponent<RectTransform>());
        dropMarker.SetPosition(eventData);
    }

    void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
    {
        dropMarker.SetTraget(null);
    }

    /// <summary>
    /// The drag preview is deleted on every release. While the drop marker is active a drag is in
    /// progress, so the selection is left alone.
    /// </summary>
    void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
    {
        resourcePopup.DeletePreviewObj(data);

        if (dropMarker.gameObject.activeSelf)
            return;

        // A press on an item that was already selected does nothing on press, so the SelectItem
        // call for it happens here on release.
        if (data.sort.isSelect && !preSelect)
        {
            resourcePopup.SelectItem(data);
        }
    }

    /// <summary>
    /// ドラックとドロップの開始
    /// </summary>
    /// <param name="eventData"></param>
    void IBeginDragHandler.OnBeginDrag(PointerEventData eventData)
    {
        // The marker is made active here, and OnPointerUp checks that state to tell a drag from a
        // click.
        dropMarker.gameObject.SetActive(true);
        resourcePopup.CreatePreviewImage(data);
        dropMarker.SetTraget(GetComponent<RectTransform>());
    }

    /// <summary>
    /// ドラッグ中
    /// </summary>
    /// <param name="eventData"></param>
    void IDragHandler.OnDrag(PointerEventData eventData)
    {
        resourcePopup.SetPosToMouse();
        dropMarker.SetPosition(eventData);
    }

    /// <summary>
    /// ドラックとドロップ終了
    /// </summary>
    /// <param name="eventData"></param>
    void IEndDragHandler.OnEndDrag(PointerEventData eventData)
    {
        // A drop on the path bar is handled before the item is deselected and its isSelect flag is
        // cleared.
        CheckDropOnResourcePath(eventData);

        resourcePopup.DeselectItem(data);
        dropMarker.gameObject.SetActive(false);
        data.sort.isSelect = false;
    }

    /// <summary>
    /// パスにドロップしたかのチェック
    /// </summary>
    /// <param name="eventData"></param>
    private void CheckDropOnResourcePath(PointerEventData eventData)
    {
        if (IsDropOnResourcePath(eventData))
        {
            var result = eventData.pointerCurrentRaycast;
            // The hit object's parent name is used as the target; the root entry of the path is
            // passed as an empty string.
            string parentName = result.gameObject.transform.parent.name;
            if(parentName == "PathRoot")
            {
                resourcePopup.PutObjectInChild("");
                return;
            }
            resourcePopup.PutObjectInChild(parentName);
        }
    }

    /// <summary>
    /// リソース窓にドロップしたかのチェック
    /// </summary>
    /// <param name="eventData"></param>
    private bool IsDropOnResourcePath(PointerEventData eventData)
    {
        var list = new List<RaycastResult>();
        // Raycasts through the GraphicRaycaster found among this object's ancestors, so the item
        // must sit under a canvas that has one.
        base.gameObject.GetComponentInParent<GraphicRaycaster>().Raycast(eventData, list);
        // True when any hit object is named "ScrollViewPatch".
        return list.Where(result => result.gameObject.name == "ScrollViewPatch").Count() > 0;
    }

    /// <summary>
    /// Runs on the item under the pointer, not the dragged one; the marker's dropAction, set
    /// through SetPosition, decides whether the dragged object goes into this item or before (0) or
    /// after (1) it.
    /// </summary>
    void IDropHandler.OnDrop(PointerEventData eventData)
    {
        dropMarker.gameObject.SetActive(false);
        switch (dropMarker.dropAction)
        {
            case ListViewDropMarker.DropAction.SetLastChild:
                resourcePopup.PutObjectInChild(data);
                break;
            case ListViewDropMarker.DropAction.SetNextSibling:
                resourcePopup.PutObjectOutsideChild(data, 1);
                break;
            case ListViewDropMarker.DropAction.SetPrevSibling:
                resourcePopup.PutObjectOutsideChild(data, 0);
                break;
            default:
                break;
        }
    }

    private void ChangeName(string value)
    {
        // Keeps the bound item's name in step with the field on every keystroke.
        data.sort.name = value;
    }

    /// <summary>
    /// Commits a rename: finds the stored SortData with the same id, writes the value there and on
    /// the bound item, restores hot keys and the rename image, then asks the popup to apply it.
    /// </summary>
    private void OnChangeNameEndEdit(string value)
    {
        //今はフォルダー名の変更だけ対応
        SortData realData = DataStorage.Instance.SortData.GetAllData().
            Find(item => (item as SortData).id == data.sort.id) as SortData;

        data.sort.name = value;
        realData.name = value;
        HotKey.HotKeyReader.Instance.allowHotKey = true;
        inputFieldPlusImage.gameObject.SetActive(true);
        resourcePopup.Rename();
    }

    /// <summary>
    /// The selection highlight follows sort.isSelect; the popup raises UpdateResourceUI after
    /// selection changes so every item refreshes.
    /// </summary>
    private void SelectUpdate()
    {
        selectRoot.SetActive(data.sort.isSelect);
    }

    /// <summary>
    /// Unsubscribes from the popup and the static localization event so they don't keep calling
    /// into a destroyed item.
    /// </summary>
    private void OnDestroy()
    {
        resourcePopup.UpdateResourceUI -= SelectUpdate;
        resourcePopup.OnAddFolder -= OnRenameFolder;

        LocalizationManager.OnLanguageChange -= UpdateFolderName;
    }
}
