/*
 * One selectable thumbnail in the skybox list. SetData stores the resource, subscribes the
 * caller's callback, joins the shared toggle group and shows either camTex for the res_id "camera"
 * entry or a downloaded snapshot. Turning the toggle on passes the resource to subscribers, and
 * the item destroys its downloaded texture when it is destroyed.
 */
using System;
using Garmetor;
using Garmetor.Data;
using UnityEngine;
using UnityEngine.UI;

public class ProjectSkyboxItem : MonoBehaviour
{
    public Texture2D tex;
    public Texture2D camTex;

    public RawImage rawImage;
    public ResourceData resData;
    public Toggle selectToggle;
    public delegate void OnSelectedEvent(ResourceData data);
    public event OnSelectedEvent SelectedCallback;
    public void SetData(ResourceData data,ToggleGroup toggleGroup, OnSelectedEvent callback)
    {
        resData = data;
        SelectedCallback += callback;

        selectToggle.group = toggleGroup;
        selectToggle.onValueChanged.AddListener((a) =>
        {
            OnToggleValueChange(selectToggle);
        });

        if (data.res_id != "camera")
            DownloadPic();
        else
            rawImage.texture = camTex;
    }

    void OnDestroy()
    {
        selectToggle.onValueChanged.RemoveListener((a) =>
        {
            OnToggleValueChange(selectToggle);
        });
        // The camera entry shows the shared camTex, so only downloaded textures are destroyed
        // here.
        if (rawImage.texture && resData.res_id != "camera")
            DestroyImmediate(rawImage.texture);
    }

    async void DownloadPic()
    {
        try
        {
            string path = Downloader.GetCacheFilesLocation() + Downloader.UrlToCacheFileName(resData.snapshot_url);
            await Downloader.Instance.DownloadFileAsync(resData.snapshot_url, path);
            byte[] bytes = await FileTools.ReadFile(path);
            tex = new Texture2D(2, 2);
            if (tex.LoadImage(bytes))
            {
                if (rawImage != null)
                {
                    RectTransform rectTransform= rawImage.GetComponent<RectTransform>();
                    // After FitSizeTo, the rect is resized to the texture's width and height.
                    ImageFactory.FitSizeTo(tex, new Vector2(rectTransform.rect.width, rectTransform.rect.height));
                    rawImage.texture = tex;
                    rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, tex.width);
                    rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, tex.height);
                }
            }
        }
        catch
        {
        }
    }

    void OnToggleValueChange(Toggle toggle)
    {
        if (selectToggle == toggle)
        {
            // Only turning the toggle on reports a selection. Turning it off, as when the group
            // switches to another item, reports nothing.
            if (toggle.isOn)
            {
                if(SelectedCallback!=null)
                SelectedCallback.Invoke(resData);
            }
        }
    }
}
