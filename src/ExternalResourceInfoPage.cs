/*
 * Fills the detail page for one external resource: the text fields, optional statistics, a preview
 * image and buttons for the license, for returning to the list and for downloading. Init must run
 * each time an item is opened, and it rebinds all three buttons after clearing their old
 * listeners. The preview request index is kept so a new request can cancel one still in flight.
 * The loaded texture is destroyed when the page is left or the preview is replaced. Downloads go
 * through the popup's current source, and its callbacks update the same item data object that the
 * list tile polls.
 */
using System;
using Garmetor.Data;
using UnityEngine;
using UnityEngine.UI;

public class ExternalResourceInfoPage : MonoBehaviour
{
    public ExternalResourcePopup popup;
    public ExternalResourceData currentData;
    public Image preViewRoot;
    public RawImage preViewImage;
    public Text titleText;
    public Text creatDateText;
    public Text authorText;
    public Text describeText;
    public GameObject loadingObj;
    public GameObject fileSizeIcon;
    public Text fileSize;
    public GameObject likeNumIcon;
    public GameObject likeNumTextRoot;
    public Text likeNumText;
    public GameObject downloadNumIcon;
    public GameObject downloadNumTextRoot;
    public Text downloadNumText;
    public GameObject hasAnimationIcon;
    public Button licenseBtn;
    public Button downloadBtn;
    public Button backToListBtn;
    public Texture[] loadings;
    /// <summary>
    /// -1 means no preview request is pending; otherwise it holds the DownloadManager task index.
    /// </summary>
    private int downloadIdx = -1;

    public void Init(ExternalResourceData item)
    {
        currentData = item;
        titleText.text = item.title;
        creatDateText.text = item.creatDateTime.ToString("yyyy/MM/dd");
        describeText.text = item.describe;
        authorText.text = item.author;
        // Download is offered only when the item is neither downloaded nor downloading and it fits
        // within the user's storage limits.
        downloadBtn.interactable = !currentData.isDownload && !currentData.isDownloading && !popup.currentResourceSource.IsItemOverSize(currentData);

        if (!string.IsNullOrEmpty(item.license))
        {
            licenseBtn.gameObject.SetActive(true);
        }
        else
        {
            licenseBtn.gameObject.SetActive(false);
        }

        // A value of -1 marks an unknown size, which hides the size icon and text; like and
        // download counts below follow the same -1 convention.
        if (item.fileSize == -1)
        {
            fileSizeIcon.gameObject.SetActive(false);
            fileSize.gameObject.SetActive(false);
        }
        else
        {
            fileSizeIcon.gameObject.SetActive(true);
            fileSize.gameObject.SetActive(true);
            fileSize.text = MeasuresTools.ConvertBytesToOtherUnit(item.fileSize.ToString(), 2);
        }

        if (item.likeNum == -1)
        {
            likeNumIcon.gameObject.SetActive(false);
            likeNumTextRoot.gameObject.SetActive(false);
        }
        else
        {
            likeNumIcon.gameObject.SetActive(true);
            likeNumTextRoot.gameObject.SetActive(true);
            likeNumText.text = item.likeNum.ToString();
        }

        if (item.downloadNum == -1)
        {
            downloadNumIcon.gameObject.SetActive(false);
            downloadNumTextRoot.gameObject.SetActive(false);
        }
        else
        {
            downloadNumIcon.gameObject.SetActive(true);
            downloadNumTextRoot.gameObject.SetActive(true);
            downloadNumText.text = item.downloadNum.ToString();
        }



        if (!item.hasAnimation)
        {
            hasAnimationIcon.gameObject.SetActive(false);
        }
        else
        {
            hasAnimationIcon.gameObject.SetActive(true);
        }

        // Shows the loading animation and hides the previous preview until the new texture
        // arrives.
        loadingObj.SetActive(true);
        preViewImage.gameObject.SetActive(false);
        // The animated loader component is added only on the first open and reused afterwards.
        if (loadingObj.GetComponent<SimpleGlfDisplayer>() == null)
        {
            SetUpLoadingSprite();
        }
        GetPreviewImg();


        // Listeners are cleared before rebinding because Init runs on the same buttons every time
        // an item is opened; without this, handlers would stack.
        backToListBtn.onClick.RemoveAllListeners();
        downloadBtn.onClick.RemoveAllListeners();
        licenseBtn.onClick.RemoveAllListeners();

        licenseBtn.onClick.AddListener(() =>
        {
            Application.OpenURL(item.license);
        });

        backToListBtn.onClick.AddListener(() =>
        {
            ClearTex();
            popup.CloseInfoPage();
        });

        // Disables the button and flags the item as downloading at once, so a second click cannot
        // start another download; the error callback restores both.
        downloadBtn.onClick.AddListener(() =>
        {
            downloadBtn.interactable = false;
            currentData.isDownloading = true;
            popup.currentResourceSource.StartDownloadResource(
                currentData,
                progress =>
                {
                    currentData.downloadingProgress = progress;
                },
                () =>
                {
                    currentData.downloadingProgress = 1f;
                    popup.UpdateUsageInfo();
                },
                () =>
                {
                    downloadBtn.interactable = true;
                    currentData.isDownloading = false;
                });
        });
    }


    private void SetUpLoadingSprite()
    {
        loadingObj.AddComponent<SimpleGlfDisplayer>().Setup(loadingObj.GetComponent<RawImage>(), loadings);
    }


    private void GetPreviewImg()
    {

        downloadIdx = popup.currentResourceSource.DownloadPreviewImg(downloadIdx, currentData, progress =>
        {
        }, tex =>
        {
            // Handles the page object having been destroyed before the download finished: the
            // texture is released and nothing else is touched.
            if (gameObject == null)
            {
                ClearTex();
                return;
            }

            downloadIdx = -1;

            if (tex != null)
            {
                // Sizes the preview from the root's other side times the texture aspect. For a
                // 100x100 root and a 400x200 texture, ratio is 2 and rat is 1, so the width
                // becomes 200. A portrait texture sets the height the same way.
                var realSize = preViewRoot.GetComponent<RectTransform>().sizeDelta;
                if (tex.width >= tex.height)
                {
                    var ratio = ((float)tex.width) / ((float)tex.height);
                    var rat = realSize.y / realSize.x;
                    realSize.x = realSize.x * ratio * rat;
                }
                else
                {
                    var ratio = ((float)tex.height) / ((float)tex.width);
                    var rat = realSize.x / realSize.y;
                    realSize.y = realSize.y * ratio * rat;
                }

                preViewImage.GetComponent<RectTransform>().sizeDelta = realSize;
            }

            // The previous preview texture is destroyed before the new one is assigned.
            ClearTex();

            if (tex != null)
            {
                preViewImage.texture = tex;
            }
            loadingObj.SetActive(false);
            preViewImage.gameObject.SetActive(true);
        });
    }

    /// <summary>
    /// Destroys the texture currently shown, which this page owns once it is assigned.
    /// </summary>
    private void ClearTex()
    {
        if (preViewImage.texture != null)
        {
            UnityEngine.Object.DestroyImmediate(preViewImage.texture);
        }
    }
}
