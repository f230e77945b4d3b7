/*
 * Shows one template card: its cover image, an icon for the project type and the decoded project
 * name. SetUp stores the project and fills all three. The cover loads asynchronously and hides the
 * templateLoading placeholder when it finishes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;

using Garmetor.Data;

using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

using static UnityEngine.Networking.UnityWebRequest;


public class TemplateItem : MonoBehaviour
{
    public ProjectData projectData;
    private Texture2D coverTex;
    public RawImage projectCoverImage;
    public Image projectTypeIcon;
    public Text projectName;
    public List<Sprite> projectTypes;
    public Toggle selectToggle;
    public TemplateLoading templateLoading;

    public void SetUp(ProjectData _projectData, bool allowDrag = true)
    {
        projectData = _projectData;
        DownloadProjectCover();
        UpdateTypeIcon();
        UpdateInfo();
    }

    private async void DownloadProjectCover()
    {
        try
        {
            // Uses the first cover URL when there is one; otherwise it uses the snapshot URL.
            var loadTag = projectData.proj_cover_urls.Count > 0 ? projectData.proj_cover_urls[0] : projectData.snapshot_url;

            // GIFs are played by PGif with a fresh guid. Other images are downloaded to a cache
            // path derived from the URL, read back from disk and decoded.
            if (Path.GetExtension(loadTag) == ".gif")
            {
                string gifGuid = Guid.NewGuid().ToString();
                PGif.iPlayGif(loadTag, projectCoverImage, gifGuid);
            }
            else
            {
                string imgPath = Downloader.GetCacheFilesLocation() + Downloader.UrlToCacheFileName(loadTag);
                await Downloader.Instance.DownloadFileAsync(loadTag, imgPath);
                byte[] img = await FileTools.ReadFile(imgPath);
                // The 2x2 size is only a starting size; LoadImage resizes the texture to the
                // image. If decoding fails, the previous texture stays on the card.
                coverTex = new Texture2D(2, 2);
                if (coverTex.LoadImage(img))
                {
                    projectCoverImage.texture = coverTex;
                }
            }
            // Reached only when no exception occurs. The empty catch leaves the loading
            // placeholder showing after any failure.
            templateLoading.gameObject.SetActive(false);

        }
        catch
        {
        }
    }

    private void UpdateTypeIcon()
    {
        // projectTypes needs at least five sprites in the order ar, vr, ar_slam, hand, mix. Any
        // other proj_type leaves the icon unchanged.
        switch (projectData.proj_type)
        {
            case "ar":
                projectTypeIcon.sprite = projectTypes[0];
                break;
            case "vr":
                projectTypeIcon.sprite = projectTypes[1];
                break;
            case "ar_slam":
                projectTypeIcon.sprite = projectTypes[2];
                break;
            case "hand":
                projectTypeIcon.sprite = projectTypes[3];
                break;
            case "mix":
                projectTypeIcon.sprite = projectTypes[4];
                break;
        }
    }

    private void UpdateInfo()
    {
        projectName.text = projectData.proj_name.UnicodeToString();
    }
}
