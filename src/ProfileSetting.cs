/*
 * Edits a project's name, description and cover image in a working ProjectData, which UpdateDate
 * copies back into the caller's data. Setup copies the fields and chooses Custom cover mode when
 * cover urls exist, or Default when there are none. It then fills the UI, loads the cover and
 * wires the listeners. Selecting Default deletes every stored cover file and falls back to the
 * snapshot or the default texture, while Custom enables uploading a cover that replaces all
 * earlier ones. DownloadProjectCover reads coverType and proj_cover_urls, so both must be set
 * before each call to it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using Garmetor.Data;
using System;
using Garmetor;
using System.IO;

public class ProfileSetting : MonoBehaviour
{
    /// <summary>
    /// The order matches the cover dropdown index: 0 is Default and 1 is Custom.
    /// </summary>
    public enum CoverType
    {
        Default,
        Custom
    }

    public ProjectData projectData;
    public CoverType coverType;
    public Button uploadImageBtn;
    public RawImage projectCoverImage_Current;
    public Image underLine;
    public Dropdown projectCoverTypeDropdown;
    public RectTransform coverSize;
    public InputField projectIDInputField;
    public InputFieldPlus projectNameInputField;
    public InputFieldPlus projectDescriptionInputField;
    public Texture2D defaultTex;
    /// <summary>
    /// Texture decoded from the most recently downloaded cover or snapshot.
    /// </summary>
    Texture2D coverTex;

    /// <summary>
    /// Indexed by project type in UpdateUI (0 ar, 1 ar_slam, 2 vr, 3 hand, 4 mix), so it needs at
    /// least five sprites.
    /// </summary>
    public List<Sprite> projTypeIcon;

    public Image projTypeImg;

    public Text projTypeText;

    public void Setup(ProjectData _projectData)
    {
        projectData = new ProjectData();
        // Copies the name, description, snapshot and cover list, and fires the project-name-change
        // event.
        SyncData(ref projectData, _projectData);
        projectData.proj_id = _projectData.proj_id;
        // No cover urls gives Default (0); one or more gives Custom (1).
        coverType = (CoverType)(projectData.proj_cover_urls.Count == 0 ? 0 : 1);
        UpdateUI(_projectData.proj_type);
        DownloadProjectCover();
        AddListener();
    }

    void UpdateUI(string proj_type)
    {
        // The stored name and description are decoded with UnicodeToString for display, and the
        // listeners write the raw input text back.
        projectNameInputField.text = projectData.proj_name.UnicodeToString();
        if(projectIDInputField!=null)
            projectIDInputField.text = "ID：" + projectData.proj_id;
        projectDescriptionInputField.text = projectData.proj_descr.UnicodeToString();

        // Upload starts enabled only when custom covers already exist.
        uploadImageBtn.interactable = projectData.proj_cover_urls.Count == 0 ? false : true;
        projectCoverTypeDropdown.value = projectData.proj_cover_urls.Count == 0 ? 0 : 1;
        if (projTypeImg != null)
        {
            // Any type not listed here leaves the icon and label unchanged.
            switch (proj_type)
            {
                case "ar":
                    projTypeImg.sprite = projTypeIcon[0];
                    projTypeText.text = LocalizationManager.GetTranslation("Project/TypeAR");
                    break;
                case "ar_slam":
                    projTypeImg.sprite = projTypeIcon[1];
                    projTypeText.text = LocalizationManager.GetTranslation("Project/TypeMR");
                    break;
                case "vr":
                    projTypeImg.sprite = projTypeIcon[2];
                    projTypeText.text = LocalizationManager.GetTranslation("Project/TypeVR");
                    break;
                case "hand":
                    projTypeImg.sprite = projTypeIcon[3];
                    projTypeText.text = LocalizationManager.GetTranslation("Project/TypeHand");
                    break;
                case "mix":
                    projTypeImg.sprite = projTypeIcon[4];
                    projTypeText.text = LocalizationManager.GetTranslation("Project/TypeCustom");
                    break;
            }
        }
    }

    void AddListener()
    {
        projectCoverTypeDropdown.onValueChanged.AddListener((value) =>
        {
            // Any index other than 0 counts as Custom.
            coverType = (CoverType)(value == 0 ? 0 : 1);
            if (value == 0)
            {
                // Delete requests are sent without waiting, and their replies are ignored. The
                // list is then replaced with an empty one, so DownloadProjectCover shows the
                // snapshot or the default texture.
                foreach(string url in projectData.proj_cover_urls)
                {
                    CloudService.Instance.DeleteFile(url, (msg) =>
                    {
                       
                    });
                }
                projectData.proj_cover_urls = new List<string>();
                DownloadProjectCover();
            }
            else
            {
                // Only index 1 enables upload.
                uploadImageBtn.interactable = value == 1;
            }
        });
        projectNameInputField.onValueChanged.AddListener((value) =>
        {
            projectData.proj_name = value;
        });
        projectDescriptionInputField.onValueChanged.AddListener((value) =>
        {
            projectData.proj_descr = value;
        });
        uploadImageBtn.onClick.AddListener(() =>
        {
            //選取封面
            Loading.Instance.ShowSimple();

            // The result is "cancel", an error message (non-empty text that does not start with
            // http), or anything else, which is taken as the new cover url, including an empty
            // string.
            new UserReosurce().Upload(MainType.cover, "", async (result) => {

                if (result == "cancel")
                {
                    Loading.Instance.Remove();
                }
                else if (!string.IsNullOrEmpty(result) && !result.StartsWith("http"))
                {
                    Loading.Instance.Remove();
                    PopupView.ShowSimpleAlarmPopup(result);
                    LogFile.Instance.WriteLog(result, true);
                }
                else
                {
                    // Old covers are deleted only once the new one is uploaded. Keeps a single cover
                    // url; the payment data refresh runs after the loading indicator is removed.
                    foreach (string url in projectData.proj_cover_urls)
                    {
                        CloudService.Instance.DeleteFile(url, (msg) =>
                        {

                        });
                    }
                    projectData.proj_cover_urls = new List<string> { result };
                    DownloadProjectCover();
                    Loading.Instance.Remove();
                    await DataHelper.Instance.SetupPaymentData(User.Instance.ID);
                }
            });


        });
    }

    /// <summary>
    /// Picks the image source: the first cover url in Custom mode, the snapshot in Default mode,
    /// and otherwise the default texture. A GIF cover is played through PGif under a new unique
    /// cache name instead of being decoded. Any other image is downloaded to a cache file named
    /// from its url, read back and decoded into coverTex. A failed decode or any exception leaves
    /// the displayed texture unchanged.
    /// </summary>
    async void DownloadProjectCover()
    {
        try
        {
            if (projectData.proj_cover_urls.Count > 0 && coverType == CoverType.Custom)
            {
                
                if (Path.GetExtension(projectData.proj_cover_urls[0]) == ".gif")
                {
                    string cacheName = System.Guid.NewGuid().ToString();
                    PGif.iPlayGif(projectData.proj_cover_urls[0], projectCoverImage_Current, cacheName);
                    return;
                }
                string path = Downloader.GetCacheFilesLocation() + Downloader.UrlToCacheFileName(projectData.proj_cover_urls[0]);
                await Downloader.Instance.DownloadFileAsync(projectData.proj_cover_urls[0], path);
                byte[] bytes = await FileTools.ReadFile(path);
                // LoadImage replaces the 2x2 placeholder size with the image's own size.
                coverTex = new Texture2D(2, 2);
                if (coverTex.LoadImage(bytes))
                {
                    projectCoverImage_Current.texture = coverTex;
                }
            }
            else if(!string.IsNullOrEmpty(projectData.snapshot_url)&& coverType==CoverType.Default)
            {
                string path = Downloader.GetCacheFilesLocation() + Downloader.UrlToCacheFileName(projectData.snapshot_url);
                await Downloader.Instance.DownloadFileAsync(projectData.snapshot_url, path);
                byte[] bytes = await FileTools.ReadFile(path);
                coverTex = new Texture2D(2, 2);
                if (coverTex.LoadImage(bytes))
                {
                    projectCoverImage_Current.texture = coverTex;
                }
            }
            else
            {
                projectCoverImage_Current.texture = defaultTex;
            }
        }
        catch
        {
           
        }
    }

    /// <summary>
    /// Copies only the fields this panel edits and invokes OnPtojectNameChange on every call, so
    /// the event also fires during Setup and UpdateDate.
    /// </summary>
    void SyncData(ref ProjectData newData, ProjectData data)
    {
        newData.proj_name = data.proj_name;
        newData.proj_descr = data.proj_descr;
        newData.snapshot_url = data.snapshot_url;
        newData.proj_cover_urls = data.proj_cover_urls;
        Engine.EngineStatus.OnPtojectNameChange?.Invoke();
    }

    public void UpdateDate(ref ProjectData data)
    {
        SyncData(ref data, projectData);
    }
}
