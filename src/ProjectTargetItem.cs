/*
 * A selectable thumbnail for a recognition target. SetTargetData stores the target, subscribes the
 * callback, adds the toggle to the group, shows the score markers and downloads image_url into
 * rawImage. Turning the toggle on reports the target, and the shown texture is destroyed with the
 * item.
 */
using System;
using System.Collections.Generic;
using Garmetor;
using Garmetor.Data;
using UnityEngine;
using UnityEngine.UI;

public class ProjectTargetItem : MonoBehaviour
{
    public Texture2D tex;

    public RawImage rawImage;
    public TargetData targetData;
    public List<GameObject> scoreList;
    public Toggle selectToggle;
    public delegate void OnSelectedEvent(TargetData data);
    public event OnSelectedEvent SelectedCallback;
    public void SetTargetData(TargetData data,ToggleGroup toggleGroup, OnSelectedEvent callback)
    {
        targetData = data;
        SelectedCallback += callback;
        selectToggle.group = toggleGroup;
        selectToggle.onValueChanged.AddListener((a) =>
        {
            OnToggleValueChange(selectToggle);
        });
        SetScore();
        DownloadPic();
    }

    void OnDestroy()
    {
        selectToggle.onValueChanged.RemoveListener((a) =>
        {
            OnToggleValueChange(selectToggle);
        });
        if (rawImage.texture)
            DestroyImmediate(rawImage.texture);
    }

    void SetScore()
    {
        // Turns on the first reco_score markers; for example, a score of 3 turns on scoreList[0]
        // through scoreList[2]. Markers are never turned off here, and scoreList needs at least
        // reco_score entries.
        for (int i = 0; i < targetData.reco_score; i++)
        {
            scoreList[i].SetActive(true);
        }
    }


    async void DownloadPic()
    {
        try
        {
            string path = Downloader.GetCacheFilesLocation() + Downloader.UrlToCacheFileName(targetData.image_url);
            await Downloader.Instance.DownloadFileAsync(targetData.image_url, path);
            byte[] bytes = await FileTools.ReadFile(path);
            tex = new Texture2D(2, 2);
            // A failed decode or any exception in this block leaves rawImage as it was.
            if (tex.LoadImage(bytes))
            {
                if (rawImage != null)
                {
                    RectTransform rectTransform = rawImage.GetComponent<RectTransform>();
                    // After FitSizeTo, the rect takes the texture's width and height, so the
                    // thumbnail follows the image's proportions.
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
            // Turning the toggle off reports nothing, so subscribers only hear about the newly
            // chosen target.
            if (toggle.isOn)
            {
                if(SelectedCallback!=null)
                SelectedCallback.Invoke(targetData);
            }
        }
    }
}
