/*
 * Drives one entry of the resource list. It fills itself with a folder or resource record fetched
 * from the resource box by id, loads and sizes a thumbnail, and sends pointer, drag, drop and
 * rename input back to the box. OnShow and OnHide bracket each use of the item: OnShow binds the
 * name field's listeners, and OnHide unbinds them and restores the default visuals. Awake
 * subscribes to four events (mode change, box UI refresh, folder add, language change), and
 * OnDestroy removes the same four. The allowUsed flag, recomputed on mode change, gates every
 * pointer handler, so a disabled entry ignores input entirely.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Linq;

public class ResourceItem : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, IBeginDragHandler, IDragHandler, IDropHandler, IEndDragHandler,
    IPointerClickHandler
{
    /// <summary>
    /// Marker that is activated during a drag and supplies dropAction on drop; while it is active,
    /// pointer-up skips its selection logic.
    /// </summary>
    public ListViewDropMarker dropMarker;
    /// <summary>
    /// Type icons indexed by UpdateIcon; indices up to 11 are used, so the list needs at least
    /// twelve sprites.
    /// </summary>
    public List<Sprite> iconList;
    /// <summary>
    /// Shown instead of a download when the thumbnail url equals defaultVideoURL.
    /// </summary>
    public Texture2D defaultVideo;
    /// <summary>
    /// Shown for every resource whose main_type is "audio", whatever its urls.
    /// </summary>
    public Texture2D defaultAudio;
    /// <summary>
    /// Used for the three built-in folder ids; user folders get folder instead.
    /// </summary>
    public Texture2D defaultfolder;

    public Texture2D folder;

    public ResourceBox resourceBox;
    /// <summary>
    /// Record set by OnShow; sort carries the name, folder flag, selection flag and cached texture,
    /// and res carries the types and image urls.
    /// </summary>
    public ResourceBox.ResourceItemData data;

    /// <summary>
    /// Highlight object whose active state mirrors data.sort.isSelect.
    /// </summary>
    public GameObject selectRoot;

    /// <summary>
    /// Fallback image downloaded into the same cache path when the download for a "youtube"
    /// sub_type resource throws.
    /// </summary>
    private const string missingYoutubeURL = "https://assets.example/DefaultResource/2D/icon/YouTube404.jpg";
    /// <summary>
    /// Snapshot url compared exactly to choose the defaultVideo texture without downloading.
    /// </summary>
    private const string defaultVideoURL = "https://assets.example/default-snapshot/default_snapshot_video.png";

    /// <summary>
    /// Kept as a pair: loadingImg is on while a thumbnail is pending, and snapshotImg is on once
    /// one is shown.
    /// </summary>
    public GameObject loadingImg, snapshotImg;
    public Image inputFieldPlusImage;
    public InputFieldPlus resourceNameInputField;
    public RawImage resourceImg;
    public Image typeIcon;

    public Color normalColor;
    public Color hoverColor;
    public Color selectColor;

    /// <summary>
    /// True when this press selected the item, so the matching pointer-up does not call SelectItem
    /// a second time.
    /// </summary>
    bool preSelect;

    /// <summary>
    /// When false, every pointer and drag handler returns immediately; set by UpdateUsed.
    /// </summary>
    public bool allowUsed = true;

    private void Awake()
    {
        // resourceBox is dereferenced here, so it must be assigned before Awake runs; each
        // subscription has a matching removal in OnDestroy.
        Engine.EngineStatus.OnModeChange += UpdateUsed;
        resourceBox.UpdateResourceUI += SelectUpdate;
        resourceBox.OnAddFolder += OnRenameFolder;
        // The parse results are not checked; normalColor then gets alpha 0 so the normal state is
        // transparent.
        ColorUtility.TryParseHtmlString(ColorMap.Grey1, out normalColor);
        normalColor.a = 0;
        ColorUtility.TryParseHtmlString(ColorMap.Blue5, out hoverColor);
        ColorUtility.TryParseHtmlString(ColorMap.Blue3, out selectColor);
        allowUsed = true;
        I2.Loc.LocalizationManager.OnLanguageChange += UpdateFolderName;
    }

    /// <summary>
    /// Runs on language change; only the three built-in folders re-translate, because their
    /// sort.name is passed through GetTranslation, while user folders keep their literal name.
    /// </summary>
    public void UpdateFolderName() {
        if (data.sort.id == "default_resource_folder" || data.sort.id == "default_resource_3D_folder" || data.sort.id == "default_resource_2D_folder") {
            resourceNameInputField.text = I2.Loc.LocalizationManager.GetTranslation(data.sort.name);
            tooltipChild.tipStr = I2.Loc.LocalizationManager.GetTranslation(data.sort.name);
        }
    }

    /// <summary>
    /// Reads EngineStatus.CurrentViewMode rather than the mode argument. Folders and incomplete
    /// records are always usable, and in 3D mode everything is. Otherwise model, audio,
    /// spherical_image and spherical_video are disabled; for example, an audio item outside 3D sets
    /// allowUsed false and locks the name field.
    /// </summary>
    public void UpdateUsed(Engine.Mode mode) {
        // This early return skips the interactable update at the end, which is why OnShow also
        // sets interactable itself.
        if (data == null || data.sort == null || data.res == null || data.sort.isFolder) {
            allowUsed = true;
            return;
        }

        if (Engine.EngineStatus.CurrentViewMode == Engine.Mode.Mode3D) {
            allowUsed = true;
        }
        else {
            if (data.res.main_type == "model" || data.res.main_type == "audio" || data.res.main_type == "spherical_image" || data.res.main_type == "spherical_video") {
                allowUsed = false;
            }
            else {
                allowUsed = true;
            }
        }

        resourceNameInputField.interactable = allowUsed;
    }

    /// <summary>
    /// async void: the awaits below can finish after the item is hidden, reused or destroyed, so
    /// later steps recheck state. A texture cached on data.sort.tex lets later shows skip loading.
    /// </summary>
    public async void OnShow(int id)
    {
        data = resourceBox.GetResourceItemData(id);
        // The base size is reset to 72 by 72; aspect ratio is expressed later through localScale.
        resourceImg.rectTransform.sizeDelta = Vector2.one * 72;

        UpdateUsed(Engine.EngineStatus.CurrentViewMode);
        resourceNameInputField.interactable = allowUsed;


        if (data.sort.isFolder)
        {
            loadingImg.SetActive(false);
            snapshotImg.SetActive(true);

            // Built-in folder names are translated; user folder names are shown as typed.
            if (data.sort.id != "default_resource_folder" && data.sort.id != "default_resource_3D_folder" && data.sort.id != "default_resource_2D_folder")
            {
                resourceNameInputField.text = data.sort.name;
                tooltipChild.tipStr = data.sort.name;
            }
            else
            {
                resourceNameInputField.text = I2.Loc.LocalizationManager.GetTranslation(data.sort.name);
                tooltipChild.tipStr = I2.Loc.LocalizationManager.GetTranslation(data.sort.name);
            }
            // Centered for folders; Reset restores left alignment.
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
            // This return, like the next one, also skips binding the name listeners and
            // SelectUpdate at the end.
            if (data == null) { resourceNameInputField.text = "資料遺失"; tooltipChild.tipStr = "資料遺失"; return; }
            if (data.sort == null || data.res == null) { resourceNameInputField.text = "資料遺失"; tooltipChild.tipStr = "資料遺失"; return; }

            // Loading stays visible until a texture is applied; paths that never apply one leave
            // it on.
            loadingImg.SetActive(true);
            snapshotImg.SetActive(false);

            resourceNameInputField.text = data.sort.name;
            tooltipChild.tipStr = data.sort.name;

            UpdateIcon();
            string url = data.res.snapshot_url;
            // Prefers snapshot_url and falls back to prev_img_url when the snapshot is missing or
            // empty.
            if (string.IsNullOrEmpty(url)) url = data.res.prev_img_url;
            if (url == defaultVideoURL) {
                resourceImg.texture = defaultVideo;
                resourceImg.rectTransform.localScale = new Vector3(1, 1, 1);
                loadingImg.SetActive(false);
                snapshotImg.SetActive(true);
            }
            else if (data.res.main_type == "audio") {
                resourceImg.texture = defaultAudio;
                resourceImg.rectTransform.localScale = new Vector3(1, 1, 1);
                loadingImg.SetActive(false);
                snapshotImg.SetActive(true);
            }
            else if (data.sort.tex == null)
            {
                if (url.StartsWith("http"))
                {
                    // The same cache-path formula is recomputed later to check which url this
                    // download belonged to.
                    string cacheFilePath = Downloader.GetCacheFilesLocation() +
                                           Downloader.UrlToCacheFileName(url);
                    try
                    {
                        await Downloader.Instance.DownloadFileAsync(url, cacheFilePath, false);
                    }
                    catch
                    {
                        if (data.sort.isFolder)
                        {
                            loadingImg.SetActive(false);
                            snapshotImg.SetActive(true);

                            resourceNameInputField.text = data.sort.name;
                            tooltipChild.tipStr = data.sort.name;
                            resourceNameInputField.textComponent.alignment = TextAnchor.MiddleCenter;
                            resourceNameInputField.garmetorText.alignment = TextAnchor.MiddleCenter;

                            if (data.sort.id == "default_resource_folder" || data.sort.id == "default_resource_3D_folder" ||
                                data.sort.id == "default_resource_2D_folder")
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
                            // For youtube resources the fallback image is written to the same
                            // cache path, so the read loop below finds a file; other failures fall
                            // through to the read attempts.
                            if (data.res.sub_type == "youtube")
                            {
                                await Downloader.Instance.DownloadFileAsync(missingYoutubeURL, cacheFilePath, false);
                            }
                        }
                    }

                    // The loop ends once readFailed is set, either on a successful read or after
                    // the eleventh failure, which yields an empty array. Each pass waits 100 ms,
                    // so the worst case is about 1.1 s.
                    byte[] texData = null;
                    bool readFailed = false;
                    int numAttempts = 0;
                    int maxAttempts = 10;
                    while (!readFailed) {
                        try {
                            texData = System.IO.File.ReadAllBytes(cacheFilePath);
                            readFailed = true;
                        }
                        catch (Exception) {
                            numAttempts++;
                            if (numAttempts > maxAttempts) {
                                texData = new byte[] { };
                                readFailed = true;
                                Debug.Log("Could not read file " + cacheFilePath);
                            }
                        }
                        await Task.Delay(100);
                    }

                    // Unity's overloaded equality makes a destroyed component compare equal to
                    // null, so this stops work on an item destroyed during the awaits.
                    if (this == null) return;

                    // An empty read leaves the loading indicator on and no texture set.
                    if (texData.Length != 0)
                    {
                        // The 2 by 2 size is a starting size; LoadImage replaces it with the
                        // decoded image's size.
                        Texture2D tex2d = new Texture2D(2, 2);
                        tex2d.LoadImage(texData);
                        if (data.res != null)
                        {
                            if (string.IsNullOrEmpty(data.res.snapshot_url))
                            {
                                // The texture is applied only if the cache path still matches this
                                // record's prev_img_url, so a result that no longer matches the
                                // current record is dropped.
                                if (cacheFilePath == Downloader.GetCacheFilesLocation() + Downloader.UrlToCacheFileName(data.res.prev_img_url))
                                {
                                    float ratio = 0;
                                    // Stretches the longer axis by the aspect ratio: 200x100 gives
                                    // ratio 2 and scale (2,1,1), and 100x200 gives (1,2,1). A
                                    // square image goes to the else branch with ratio 1.
                                    if (tex2d.width > tex2d.height)
                                    {
                                        ratio = (float)tex2d.width / (float)tex2d.height;
                                        resourceImg.rectTransform.localScale = new Vector3(ratio, 1, 1);
                                    }
                                    else
                                    {
                                        ratio = (float)tex2d.height / (float)tex2d.width;
                                        resourceImg.rectTransform.localScale = new Vector3(1, ratio, 1);
                                    }

                                    // Caching on the sort record sends later OnShow calls straight
                                    // to the cached-texture branch.
                                    data.sort.tex = tex2d;

                                    resourceImg.texture = data.sort.tex;

                                    // Add loading status off.
                                    loadingImg.SetActive(false);
                                    snapshotImg.SetActive(true);
                                }
                            }
                            else
                            {
                                // Same ownership check as above, against snapshot_url.
                                if (cacheFilePath == Downloader.GetCacheFilesLocation() + Downloader.UrlToCacheFileName(data.res.snapshot_url))
                                {
                                    float ratio = 0;
                                    if (tex2d.width > tex2d.height)
                                    {
                                        ratio = (float)tex2d.width / (float)tex2d.height;
                                        resourceImg.rectTransform.localScale = new Vector3(ratio, 1, 1);
                                    }
                                    else
                                    {
                                        ratio = (float)tex2d.height / (float)tex2d.width;
                                        resourceImg.rectTransform.localScale = new Vector3(1, ratio, 1);
                                    }

                                    data.sort.tex = tex2d;

                                    resourceImg.texture = data.sort.tex;

                                    resourceImg.rectTransform.localScale = new Vector3(1, 1, 1);
                                    // Add loading status off.
                                    loadingImg.SetActive(false);
                                    snapshotImg.SetActive(true);
                                }
                            }

                        }
                    }
                }
                else
                {
                    Texture2D tex2d = new Texture2D(2, 2);
                    // Non-http urls are treated as relative to streamingAssetsPath.
                    tex2d.LoadImage(await FileTools.ReadFile(System.IO.Path.Combine(Application.streamingAssetsPath, url)));
                    data.sort.tex = tex2d;
                    resourceImg.texture = data.sort.tex;

                    float resolution = 0;
                    if (tex2d.width > tex2d.height)
                    {
                        resolution = (float)tex2d.width / (float)tex2d.height;
                        resourceImg.rectTransform.localScale = new Vector3(resolution, 1, 1);
                    }
                    else
                    {
                        resolution = (float)tex2d.height / (float)tex2d.width;
                        resourceImg.rectTransform.localScale = new Vector3(1, resolution, 1);
                    }
                    // Add loading status off.
                    loadingImg.SetActive(false);
                    snapshotImg.SetActive(true);
                }
            }
            else
            {
                // Reuses the cached texture with the same aspect scaling and also recenters the
                // image.
                resourceImg.texture = data.sort.tex;

                float resolution = 0;
                if (data.sort.tex.width > data.sort.tex.height)
                {
                    resolution = (float)data.sort.tex.width / (float)data.sort.tex.height;
                    resourceImg.rectTransform.localScale = new Vector3(resolution, 1, 1);
                }
                else
                {
                    resolution = (float)data.sort.tex.height / (float)data.sort.tex.width;
                    resourceImg.rectTransform.localScale = new Vector3(1, resolution, 1);
                }
                resourceImg.rectTransform.localPosition = Vector2.zero;
                // Add loading status off.
                loadingImg.SetActive(false);
                snapshotImg.SetActive(true);
            }
        }

        // OnHide removes these same two listeners, so each OnShow needs a matching OnHide.
        resourceNameInputField.onValueChanged.AddListener(ChangeName);
        resourceNameInputField.onEndEdit.AddListener(OnChangeNameEndEdit);

        // Syncs the highlight with the record's current selection flag.
        SelectUpdate();

        // Run again because the view mode may have changed during the awaits above.
        UpdateUsed(Engine.EngineStatus.CurrentViewMode);
    }

    /// <summary>
    /// The id is not used; unbinding and the visual reset do not depend on it.
    /// </summary>
    public void OnHide(int id)
    {
        resourceNameInputField.onValueChanged.RemoveListener(ChangeName);
        resourceNameInputField.onEndEdit.RemoveListener(OnChangeNameEndEdit);
        Reset();
    }

    /// <summary>
    /// Maps main_type (and sub_type for gif and youtube) to an iconList index, e.g. image→0 or 9
    /// for gif, video→3 or 4 for youtube, text→10, light→11. Unlisted types keep the sprite that
    /// Reset cleared to null.
    /// </summary>
    public void UpdateIcon()
    {
        if (!data.sort.isFolder)
        {
            switch (data.res.main_type)
            {
                case "image":
                    if (data.res.sub_type == "gif") typeIcon.sprite = iconList[9];
                    else typeIcon.sprite = iconList[0];
                    break;
                case "model":
                    typeIcon.sprite = iconList[1];
                    break;
                case "video":
                    if (data.res.sub_type == "youtube") typeIcon.sprite = iconList[4];
                    else typeIcon.sprite = iconList[3];
                    break;
                case "audio":
                    typeIcon.sprite = iconList[5];
                    break;
                case "spherical_image":
                    typeIcon.sprite = iconList[6];
                    break;
                case "spherical_video":
                    if (data.res.sub_type == "youtube") typeIcon.sprite = iconList[8];
                    else typeIcon.sprite = iconList[7];
                    break;
                case "text":
                    typeIcon.sprite = iconList[10];
                    break;
                case "light":
                    typeIcon.sprite = iconList[11];
                    break;
            }
        }
    }

    /// <summary>
    /// Unity also calls a MonoBehaviour method named Reset in the editor when the component is
    /// added or reset.
    /// </summary>
    private void Reset()
    {
        // Restores the state OnShow expects: empty name, left alignment, no highlight, loading
        // visible and type icon visible.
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

    /// <summary>
    /// Selects on press only if the item was not already selected, and records that in preSelect.
    /// </summary>
    void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
    {
        if (!allowUsed) return;
        dropMarker.SetTraget(null);
        preSelect = false;
        if (!data.sort.isSelect)
        {
            resourceBox.SelectItem(data);
            preSelect = true;
        }
    }

    void IPointerClickHandler.OnPointerClick(PointerEventData eventData) {
        if (!allowUsed) return;

        // On a double-click over the name field's overlay image of a user folder, editing starts
        // with hotkeys off. Otherwise a double-clicked folder is entered; for example,
        // double-clicking a built-in folder's name always enters it.
        if (eventData.clickCount == 2) {
            bool enterEdit = false;
            for (int i = 0; i < eventData.hovered.Count; i++) {
                var result = eventData.hovered[i];
                if (result == inputFieldPlusImage.gameObject && data.sort.isFolder && data.sort.id != "default_resource_folder" &&
                    data.sort.id != "default_resource_3D_folder" && data.sort.id != "default_resource_2D_folder") {
                    inputFieldPlusImage.gameObject.SetActive(false);
                    resourceNameInputField.ActivateInputField();
                    HotKey.HotKeyReader.Instance.allowHotKey = false;
                    enterEdit = true;
                    break;
                }
            }

            if (data.sort.isFolder && !enterEdit) {
                resourceBox.EnterFolder(data.sort);
            }
        }
    }

    /// <summary>
    /// Raised by the box's OnAddFolder; only the item holding the same SortData reference selects
    /// itself and opens its name for editing.
    /// </summary>
    private void OnRenameFolder(Garmetor.Data.SortData sortData) {
        if (sortData == data.sort && data.sort.isFolder && data.sort.id != "default_resource_folder" &&
                    data.sort.id != "default_resource_3D_folder" && data.sort.id != "default_resource_2D_folder") {
            resourceBox.SelectItem(data);
            inputFieldPlusImage.gameObject.SetActive(false);
            resourceNameInputField.ActivateInputField();
            resourceNameInputField.Select();
            HotKey.HotKeyReader.Instance.allowHotKey = false;
        }
    }

    void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
    {
        if (!allowUsed) return;
        // Points the drop marker at this item so a drag over it can target it.
        dropMarker.SetTraget(GetComponent<RectTransform>());
        dropMarker.SetPosition(eventData);
    }

    void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
    {
        if (!allowUsed) return;
        dropMarker.SetTraget(null);
    }

    /// <summary>
    /// Always removes the drag preview. If the marker is still active, the press became a drag and
    /// selection is left alone; otherwise a click on an already selected item calls SelectItem
    /// again.
    /// </summary>
    void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
    {
        if (!allowUsed) return;
        resourceBox.DeletePreviewObj(data);
        if (dropMarker.gameObject.activeSelf)
            return;
        if (data.sort.isSelect && !preSelect)
        {
            resourceBox.SelectItem(data);
        }
    }
   
    /// <summary>
    /// Shows the marker and preview. For non-folders in 3D mode it adds one PlanProjector to the
    /// box the first time and keeps it inactive until OnDrag.
    /// </summary>
    void IBeginDragHandler.OnBeginDrag(PointerEventData eventData)
    {
        if (!allowUsed) return;
        dropMarker.gameObject.SetActive(true);
        dropMarker.SetTraget(GetComponent<RectTransform>());
        resourceBox.isDragingItem = true;

        resourceBox.CreatePreviewImage(data);

        if (data.sort.isFolder == false  && Engine.EngineStatus.CurrentViewMode == Engine.Mode.Mode3D) {
            if(resourceBox.planProjector == null) {
                resourceBox.planProjector = resourceBox.gameObject.AddComponent<PlanProjector>();
                resourceBox.planProjector.Setup(Camera.main);
                resourceBox.planProjector.Active(false);
            }
        }
    }

    void IDragHandler.OnDrag(PointerEventData eventData)
    {
        if (!allowUsed) return;
        resourceBox.SetPosToMouse();
        // The projector is turned on only while objectProjector is set, the item is a non-folder,
        // the view is 3D and the pointer is over the main window; this matches the conditions
        // under which OnBeginDrag created it.
        if(HyperComment.Instance.objectProjector && data.sort.isFolder == false && Engine.EngineStatus.CurrentViewMode == Engine.Mode.Mode3D &&
            Engine.EngineStatus.CurrentHoverWindow == Engine.Window.Main) {
            resourceBox.planProjector.Active(true);
        }

        dropMarker.SetPosition(eventData);
    }

    /// <summary>
    /// The path drop is checked before deselecting; the flags are then cleared so the next press
    /// starts fresh.
    /// </summary>
    void IEndDragHandler.OnEndDrag(PointerEventData eventData)
    {
        if (!allowUsed) return;
        CheckDropOnResourcePath(eventData);

        resourceBox.DeselectItem(data);
        resourceBox.isDragingItem = false;
        dropMarker.gameObject.SetActive(false);
        data.sort.isSelect = false;
    }

    /// <summary>
    /// A drop on the path bar's "PathRoot" entry passes an empty string; otherwise the hit object's
    /// parent name is passed as the destination.
    /// </summary>
    private void CheckDropOnResourcePath(PointerEventData eventData)
    {
        if (IsDropOnResourcePath(eventData))
        {
            var dropOnRightObj = eventData.pointerCurrentRaycast;
            var resourcePathItemName = dropOnRightObj.gameObject.transform.parent.name;
            if (resourcePathItemName == "PathRoot")
            {
                resourceBox.PutObjectInChild(string.Empty);
            }
            else { resourceBox.PutObjectInChild(resourcePathItemName); }
        }
    }

    /// <summary>
    /// Raycasts through the parent GraphicRaycaster and reports whether any hit is named
    /// "ScrollViewPatch".
    /// </summary>
    private bool IsDropOnResourcePath(PointerEventData eventData)
    {
        var raycastResult = new List<RaycastResult>();
        var graphicsRaycaster = gameObject.GetComponentInParent<GraphicRaycaster>();
        graphicsRaycaster.Raycast(eventData, raycastResult);
        return raycastResult.Where(result => result.gameObject.name == "ScrollViewPatch").Count() > 0;
    }

    /// <summary>
    /// Runs on the item under the pointer; dropAction selects moving into this item, after it
    /// (argument 1) or before it (argument 0).
    /// </summary>
    void IDropHandler.OnDrop(PointerEventData eventData)
    {
        if (!allowUsed) return;
        dropMarker.gameObject.SetActive(false);
        switch (dropMarker.dropAction)
        {
            case ListViewDropMarker.DropAction.SetLastChild:
                resourceBox.PutObjectInChild(data);
                break;
            case ListViewDropMarker.DropAction.SetNextSibling:
                resourceBox.PutObjectOutsideChild(data, 1);
                break;
            case ListViewDropMarker.DropAction.SetPrevSibling:
                resourceBox.PutObjectOutsideChild(data, 0);
                break;
        }
    }

    /// <summary>
    /// Writes each edit straight into the record, except for the three built-in folders, whose
    /// names stay as stored.
    /// </summary>
    private void ChangeName(string value)
    {
        if (data.sort.id != "default_resource_folder" &&
            data.sort.id != "default_resource_3D_folder" && data.sort.id != "default_resource_2D_folder")
        {
            data.sort.name = value;
        }
    }

    /// <summary>
    /// Unlike ChangeName this writes the name without the built-in check. It restores hotkeys and
    /// the overlay image disabled when editing began, then refreshes the sort table.
    /// </summary>
    private void OnChangeNameEndEdit(string value)
    {
        data.sort.name = value;
        HotKey.HotKeyReader.Instance.allowHotKey = true;
        inputFieldPlusImage.gameObject.SetActive(true);
        resourceBox.UpdateSortTable();
    }

    /// <summary>
    /// Called on every UpdateResourceUI event, so the highlight follows selection changes made
    /// elsewhere.
    /// </summary>
    private void SelectUpdate()
    {
        if(selectRoot != null)
        selectRoot.SetActive(data.sort.isSelect);
    }



    /// <summary>
    /// Its tipStr is kept equal to the displayed name.
    /// </summary>
    public Garmetor.UI.TooltipChild tooltipChild;

    /// <summary>
    /// Mirrors the four subscriptions made in Awake.
    /// </summary>
    private void OnDestroy()
    {
        Engine.EngineStatus.OnModeChange -= UpdateUsed;
        resourceBox.UpdateResourceUI -= SelectUpdate;
        resourceBox.OnAddFolder -= OnRenameFolder;
        I2.Loc.LocalizationManager.OnLanguageChange -= UpdateFolderName;
    }
}
