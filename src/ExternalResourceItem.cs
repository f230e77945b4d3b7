/*
 * Drives one tile in the resource grid. Init shows a loading state and fetches the preview through
 * the popup's current source; once the preview arrives, the tile shows the title and the animation
 * tag. Hovering reveals the info and download buttons, and leaving hides them unless a download is
 * running. Download state lives on the shared ExternalResourceData: DownloadData sets
 * isDownloading, the source's progress callback writes downloadingProgress, and Update polls that
 * value each frame, switching to the finished state when it reaches 1. SetDownloadIcon and
 * SetOverSizeTag toggle the same background and icon objects, so the order of their calls decides
 * the final look.
 */
using System;
using Garmetor.Data;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ExternalResourceItem : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public ExternalResourcePopup popup;
    public RawImage previewImg;
    public Image preViewMask;
    public Image LoadingIcon;
    public Text title;
    public DownloadIconAnimHandler downloadingAnim;
    public Button checkInfo;
    public Button downloadItem;
    public GameObject hasAnimationTag;
    public GameObject downloadableIcon;
    public GameObject downloadFinishedIcon;
    public GameObject downloadBg;
    public GameObject overSizeWarming;
    [SerializeField]
    public ExternalResourceData itemData;

    /// <summary>
    /// Raised with the item's data when the info button is clicked; the popup subscribes
    /// OpenItemInfo to it.
    /// </summary>
    public Action<ExternalResourceData> OnCheckInfoClick;

    /// <summary>
    /// -1 means no preview request is pending, so DownloadPreviewImg cancels nothing.
    /// </summary>
    private int downloadIdx = -1;

    public void Init(ExternalResourceData data)
    {
        // A null entry hides the tile; the popup passes null for tiles beyond the result count.
        if (data != null)
        {
            gameObject.SetActive(true);
            downloadItem.gameObject.SetActive(false);
            itemData = data;

            // Releases any previous item's texture before showing the loading title, because tiles
            // are reused across pages.
            ClearTex();
            title.text = I2.Loc.LocalizationManager.GetTranslation("Msg/Networking/Loading") + "...";
            LoadingIcon.gameObject.SetActive(true);

            SetAnimationTag(false);

            // Oversized items get the warning instead of the download icons.
            if (!popup.currentResourceSource.IsItemOverSize(itemData))
            {
                overSizeWarming.SetActive(false);
                SetDownloadIcon();
            }
            else
            {
                SetOverSizeTag();
            }

            GetPreviewImg();
            AssignAction();
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    private void GetPreviewImg()
    {
        downloadIdx = popup.currentResourceSource.DownloadPreviewImg(downloadIdx, itemData, progress =>
        {
        }, (tex) =>
        {
            if (this.gameObject == null)
            {
                ClearTex();
                return;
            }

            downloadIdx = -1;
            LoadingIcon.gameObject.SetActive(false);

            if (tex != null)
            {
                // Fits the texture inside the loading icon's size by shrinking the shorter side; a
                // 100x100 icon and a 400x200 texture give ratio 0.5, so the preview becomes
                // 100x50.
                var realSize = LoadingIcon.GetComponent<RectTransform>().sizeDelta;
                if (tex.width >= tex.height)
                {
                    var ratio = ((float)tex.height) / ((float)tex.width);
                    realSize.y = Mathf.RoundToInt(realSize.y * ratio);
                }
                else
                {
                    var ratio = ((float)tex.width) / ((float)tex.height);
                    realSize.x = Mathf.RoundToInt(realSize.x * ratio);
                }

                previewImg.GetComponent<RectTransform>().sizeDelta = realSize;
            }

            ClearTex();

            if (tex != null)
            {
                previewImg.texture = tex;
            }
            LoadingIcon.gameObject.SetActive(false);

            SetAnimationTag(itemData.hasAnimation);
            title.text = itemData.title;
        });

    }

    private void ClearTex()
    {
        if (previewImg.texture != null)
        {
            UnityEngine.Object.DestroyImmediate(previewImg.texture);
        }
    }

    private void SetAnimationTag(bool status)
    {
        hasAnimationTag.SetActive(status);
    }


    //绑定点击链接
    private void AssignAction()
    {

        checkInfo.onClick.RemoveAllListeners();
        downloadItem.onClick.RemoveAllListeners();

        // Hides both hover buttons before the info page opens.
        checkInfo.onClick.AddListener(() =>
        {
            this.checkInfo.gameObject.SetActive(false);
            downloadItem.gameObject.SetActive(false);
            OnCheckInfoClick?.Invoke(itemData);
        });

        downloadItem.onClick.AddListener(() =>
        {
            // Rechecks the size at click time because usage can change after Init.
            if (!popup.currentResourceSource.IsItemOverSize(itemData))
            {
                DownloadData();
            }
        });
    }

    /// <summary>
    /// Sets the downloading flag before calling the source, so SetDownloadIcon shows the progress
    /// animation. On error, the flag and progress reset and an alert asks the user to retry.
    /// </summary>
    private void DownloadData()
    {
        itemData.isDownloading = true;
        SetDownloadIcon();

        popup.currentResourceSource.StartDownloadResource(
            itemData,
            progress =>
            {
                itemData.downloadingProgress = progress;
            },
            () =>
            {
                itemData.downloadingProgress = 1f;
                popup.UpdateUsageInfo();
            },
            () =>
            {
                itemData.downloadingProgress = 0f;
                itemData.isDownloading = false;
                SetDownloadIcon();
                PopupView.ShowSimpleAlarmPopup("Download " + itemData.title + " Failed, Please Retry.");
            });
    }

    private void SetDownloadingPregress(float progress)
    {
        downloadingAnim.SetProgress(progress);
    }


    /// <summary>
    /// While downloading, hides the download and finished icons and shows the progress animation
    /// over the background; otherwise, isDownload chooses between the downloadable icon and the
    /// finished icon.
    /// </summary>
    private void SetDownloadIcon()
    {
        if (itemData.isDownloading)
        {
            downloadItem.interactable = !itemData.isDownloading;
            downloadItem.GetComponent<Image>().enabled = !itemData.isDownloading;
            downloadBg.SetActive(itemData.isDownloading);
            downloadableIcon.SetActive(!itemData.isDownloading);
            downloadFinishedIcon.SetActive(!itemData.isDownloading);
            downloadingAnim.gameObject.SetActive(itemData.isDownloading);
            // Keeps the download button object visible during a download, which OnPointerExit also
            // respects by not hiding it.
            downloadItem.gameObject.SetActive(itemData.isDownloading);
            downloadingAnim.PlayStartDownload();
        }
        else
        {
            downloadItem.interactable = !itemData.isDownload;
            downloadItem.GetComponent<Image>().enabled = !itemData.isDownload;
            downloadBg.SetActive(itemData.isDownload);
            downloadableIcon.SetActive(!itemData.isDownload);
            downloadFinishedIcon.SetActive(itemData.isDownload);
            downloadingAnim.gameObject.SetActive(false);
        }
    }

    private void OnEnable()
    {
        if (itemData != null)
        {
            SetDownloadIcon();
        }
    }

    /// <summary>
    /// Polls the shared progress written by the source callbacks; a value of exactly 1, set by the
    /// completion callback, marks the item downloaded and redraws the icons.
    /// </summary>
    private void Update()
    {
        if (itemData.isDownloading)
        {
            SetDownloadingPregress(itemData.downloadingProgress);
            if (itemData.downloadingProgress == 1)
            {
                itemData.isDownloading = false;
                itemData.isDownload = true;
                SetDownloadIcon();
            }
        }
    }

    /// <summary>
    /// The background is only switched on here, never off, so a background already shown for a
    /// download stays visible.
    /// </summary>
    private void SetOverSizeTag()
    {
        var overSize = popup.currentResourceSource.IsItemOverSize(itemData);

        if (!downloadBg.activeSelf)
        {
            downloadBg.SetActive(overSize);
        }

        if (overSize)
        {
            downloadFinishedIcon.SetActive(false);
            downloadingAnim.gameObject.SetActive(false);
        }
        overSizeWarming.SetActive(overSize);
    }

    /// <summary>
    /// Shows both buttons and refreshes the download icons only when the background is not already
    /// showing. The over-size state is applied last so it takes effect over the download icons.
    /// </summary>
    void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
    {
        checkInfo.gameObject.SetActive(true);
        downloadItem.gameObject.SetActive(true);

        if (itemData != null)
        {
            if (!downloadBg.activeSelf)
            {
                SetDownloadIcon();
            }
            SetOverSizeTag();
        }
    }

    void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
    {
        if (itemData != null)
        {
            if (!itemData.isDownloading)
            {
                downloadItem.gameObject.SetActive(false);
            }
            checkInfo.gameObject.SetActive(false);
        }
        else
        {
            checkInfo.gameObject.SetActive(false);
            downloadItem.gameObject.SetActive(false);
        }

    }
}
