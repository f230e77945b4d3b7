/*
 * Shows one target resource as a list cell and turns pointer input on it into resourceBox calls.
 * OnShow(id) loads the item's data and fills in the name, tooltip, stars and used overlay. It then
 * either reuses the texture cached in data.sort.tex or downloads it and caches it there. OnHide
 * cancels a pending download and clears the cell for reuse. Every touch handler does nothing in 2D
 * mode or when the item is already used. downloadId holds the one in-flight request shared by
 * OnShow, its callback and OnHide.
 */
using Engine;
using System.Collections.Generic;
using Garmetor;
using Garmetor.Data;
using Garmetor.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TargetItem : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public ResourceBox resourceBox;
    public ResourceBox.TargetItemData data;

    public GameObject loadingImg;
    public GameObject snapshotImg;

    public Text targetNameText;
    public RawImage targetImg;

    public List<GameObject> stars;

    //被使用的遮罩
    public GameObject isUsedRoot;

    //被選取時的外框
    public GameObject selectRoot;

    public TooltipChild tooltipChild;

    private Texture2D texture2D;

    public Color normalColor;
    public Color disableColor;
    
    /// <summary>
    /// A value of -1 means no download is pending. It is set when a download starts and cleared on
    /// completion, on cancel, or in OnHide.
    /// </summary>
    private int downloadId = -1;
    
    private void Awake()
    {
        // These parsed colors replace whatever the inspector assigned.
        ColorUtility.TryParseHtmlString(ColorMap.White, out normalColor);
        ColorUtility.TryParseHtmlString(ColorMap.Grey3, out disableColor);
        
        // Both handlers are removed in OnDestroy.
        resourceBox.UpdateTargetUI += SelectUpdate;
        
        EngineStatus.OnModeChange += UpdateUsed;
    }

    /// <summary>
    /// The name is shown normally only in 3D mode, matching the touch handlers, which ignore input
    /// in 2D.
    /// </summary>
    private void UpdateUsed(Mode mode)
    {
        targetNameText.color = mode == Mode.Mode3D ? normalColor : disableColor;
    }

    public void OnShow(int id)
    {
        // The color is set here as well, because UpdateUsed runs only when the mode changes.
        targetNameText.color = EngineStatus.CurrentViewMode == Mode.Mode3D ? normalColor : disableColor;
        data = resourceBox.GetTargetItemData(id);
        // With no data, only placeholder text is shown and the images stay as they were.
        if (data == null)
        {
            targetNameText.text = "資料遺失";
            tooltipChild.tipStr = "資料遺失";
            return;
        }
        
        loadingImg.SetActive(true);
        snapshotImg.SetActive(false);
        targetNameText.text = data.res.target_name.UnicodeToString();
        tooltipChild.tipStr = data.res.target_name.UnicodeToString();
        
        // A request still pending from an earlier OnShow is cancelled before a new one starts.
        if (downloadId != -1)
        {
            DownloadManager.Instance.CancelDownload(downloadId);
            downloadId = -1;
        }
        
        // The texture is downloaded only the first time; later shows of the same data reuse
        // data.sort.tex.
        if (data.sort.tex == null)
        {
            //下載貼圖
            downloadId = DownloadManager.Instance.Download(data.res.image_url, DownloadHandler.DownloadType.Texture,
                progress => { },
                errorMsg =>
                {
                    LogFile.Instance.WriteLog("Error(2) : " +  errorMsg);
                },
                (texObj, catchFile) =>
                {
                    // The callback can arrive after this object is destroyed. Unity's null check
                    // on the destroyed RawImage then makes it return early.
                    if (targetImg == null)
                    {
                        return;
                    }

                    var tex2D = texObj as Texture2D;
                    texture2D = tex2D;

                    var ratio = 0f;
                    // The longer axis is stretched by the aspect ratio. For example, 400x200 gives
                    // ratio 2 and a scale of (2,1,1), while 200x400 gives (1,2,1). Square textures
                    // give (1,1,1).
                    if (texture2D.width > texture2D.height)
                    {
                        ratio = (float) texture2D.width / (float) texture2D.height;
                        targetImg.rectTransform.localScale = new Vector3(ratio, 1.0f, 1.0f);
                    }
                    else
                    {
                        ratio = (float) texture2D.height / (float) texture2D.width;
                        targetImg.rectTransform.localScale = new Vector3(1.0f, ratio, 1.0f);
                    }

                    targetImg.texture = texture2D;
                    downloadId = -1;
                    data.sort.tex = tex2D;
                    loadingImg.SetActive(false);
                    snapshotImg.SetActive(true);
                });
        }
        else
        {
            targetImg.texture = data.sort.tex;
            var ratio = 0f;
            if (data.sort.tex.width > data.sort.tex.height)
            {
                ratio = (float) data.sort.tex.width / (float) data.sort.tex.height;
                targetImg.rectTransform.localScale = new Vector3(ratio, 1.0f, 1.0f);
            }
            else
            {
                ratio = (float) data.sort.tex.height / (float) data.sort.tex.width;
                targetImg.rectTransform.localScale = new Vector3(1.0f, ratio, 1.0f);
            }

            loadingImg.SetActive(false);
            snapshotImg.SetActive(true);
        }

        // The first reco_score stars are lit; a score of 3 lights stars[0] to stars[2]. The rest
        // stay off from Reset, and reco_score must not exceed stars.Count.
        for (var i = 0; i < data.res.reco_score; i++)
        {
            stars[i].SetActive(true);
        }

        isUsedRoot.SetActive(data.res.isUse);
    }

    public void OnHide(int id)
    {
        if (downloadId != -1)
        {
            DownloadManager.Instance.CancelDownload(downloadId);
            downloadId = -1;
        }

        Reset();
    }

    #region Touch functions

    void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
    {
        // Pressing selects the item in resourceBox, which later drives SelectUpdate through
        // UpdateTargetUI.
        if (EngineStatus.CurrentViewMode == Mode.Mode2D || data.res.isUse)
        {
            return;
        }

        resourceBox.SelectItem(data);
    }

    void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
    {
        if (EngineStatus.CurrentViewMode == Mode.Mode2D || data.res.isUse)
        {
            return;
        }

        // Releasing always removes the preview. A target is created only when no window is
        // hovered, the mode is 3D, and the project is below its limit. Count > max - 1 means Count
        // >= max, so with a limit of 5 and 5 targets the popup is shown instead.
        resourceBox.DeletePreviewObj(data);
        if (EngineStatus.CurrentHoverWindow == Window.None &&
            EngineStatus.CurrentViewMode == Mode.Mode3D)
        {
            if (EngineStatus.currentProjectData.target_ids.Count > User.Instance.GetMaxTargetsUsage() - 1)
            {
                PopupView.ShowSimpleAlarmPopup("Msg/OverMaxTargetScene");
                return;
            }

            resourceBox.CreateTarget(data);
        }
    }

    void IBeginDragHandler.OnBeginDrag(PointerEventData eventData)
    {
        if (EngineStatus.CurrentViewMode == Mode.Mode2D || data.res.isUse)
        {
            return;
        }

        // A drag starts the preview image, and OnDrag then moves it to the pointer each frame.
        resourceBox.CreatePreviewImage(data);
    }

    void IDragHandler.OnDrag(PointerEventData eventData)
    {
        if (EngineStatus.CurrentViewMode == Mode.Mode2D || data.res.isUse)
        {
            return;
        }

        resourceBox.SetPosToMouse();
    }

    void IEndDragHandler.OnEndDrag(PointerEventData eventData)
    {
        if (EngineStatus.CurrentViewMode == Mode.Mode2D || data.res.isUse)
        {
            return;
        }

        // Ending a drag clears both the box's drag flag and the item's selection flag.
        resourceBox.DeselectItem(data);
        resourceBox.isDragingItem = false;
        data.sort.isSelect = false;
    }

    #endregion

    private void SelectUpdate()
    {
        // This reflects data.sort.isSelect, which resourceBox and OnEndDrag change.
        selectRoot.SetActive(data.sort.isSelect);
    }

    private void Reset()
    {
        // Reset returns the cell to its empty loading state: no stars, no overlay, no text, and
        // the loading image shown.
        stars.ForEach(item => item.SetActive(false));
        isUsedRoot.SetActive(false);
        targetNameText.text = "";
        tooltipChild.tipStr = "";
        loadingImg.SetActive(true);
        snapshotImg.SetActive(false);
    }

    private void OnDestroy()
    {
        EngineStatus.OnModeChange -= UpdateUsed;
        resourceBox.UpdateTargetUI -= SelectUpdate;
    }
}
