/*
 * Shows one external resource's preview in a list cell. Init stores the popup and the data, then
 * asks the popup's current resource source to download the preview image. The completion callback
 * fits the RawImage to the texture's aspect ratio within the frame's size and swaps in the new
 * texture.
 */
using Garmetor.Data;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class ExternalResourcePreviewItem : MonoBehaviour
{
    public ExternalResourcePopup popup;
    public ExternalResourceData currentData;
    public RawImage preViewImage;
    public Image frame;
    public Button selectBtn;
    /// <summary>
    /// Holds what DownloadPreviewImg returned while a preview request is pending; the callback sets
    /// it back to -1.
    /// </summary>
    private int downloadIdx = -1;

    public void Init(ExternalResourcePopup popup, ExternalResourceData item)
    {
        this.popup = popup;
        currentData = item;
        GetPreviewImg();
    }
    private void GetPreviewImg()
    {

        downloadIdx = popup.currentResourceSource.DownloadPreviewImg(downloadIdx, currentData, (progress) =>
        {
        }, (tex) =>
        {
            if (gameObject == null)
            {
                ClearTex();
                return;
            }
            downloadIdx = -1;
            if (tex != null)
            {
                // The frame's size is the bounding box: the long side keeps it and the short side
                // shrinks. E.g. a 200x200 frame and a 400x200 texture give rate 0.5 and a 200x100
                // preview.
                var size = frame.GetComponent<RectTransform>().sizeDelta;
                if (tex.width >= tex.height)
                {
                    var rate = (float)tex.height / tex.width;
                    size.y = Mathf.RoundToInt(size.y * rate);
                }
                else
                {
                    var rate = (float)tex.width / tex.height;
                    size.x = Mathf.RoundToInt(size.x * rate);
                }
                preViewImage.GetComponent<RectTransform>().sizeDelta = size;
            }
            ClearTex();
            if (tex != null)
            {
                preViewImage.texture = tex;
            }

        });
        frame.gameObject.SetActive(false);
    }

    private void ClearTex()
    {
        if (preViewImage.texture != null)
        {
            DestroyImmediate(preViewImage.texture);
        }
    }
}
