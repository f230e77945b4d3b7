/*
 * Shows one project as a card. SetUp binds the ProjectData and an optional FileBrowserViewer,
 * configures the drag card and option menu, and fills the name, date, cover and type icon. It then
 * subscribes to EngineStatus.OnPtojectNameChange and ProjectData.OnUpdate, which Dispose
 * unsubscribes again. The pointer handlers keep isClick and isHover in step with the select and
 * hover visuals and report selection to the file browser. The edit button reloads the project's
 * scenes and switches to the edit page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Engine;
using I2.Loc;
using ValvovexFile;
using Garmetor.Data;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ProjectItem : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{
    public DraggableItemProjectCard draggableItemProjectCard;
    public ProjectData projectData;
    /// <summary>
    /// Texture created by this card for the cover; the previous one is destroyed when a new image
    /// loads successfully.
    /// </summary>
    private Texture2D coverTex;

    public RawImage projectCoverImage;
    public Image projectTypeIcon;
    public Text projectName;
    public Text projectDate;
    public List<Sprite> projectTypes;
    public GameObject expiredIcon;
    public GameObject gpsIcon;

    public Button editBtn;
    public Button optionBtn;
    public ProjectItemOption projectItemOption;
    public GameObject optionDetail;
    public GameObject hoverInfo;
    public List<GameObject> hoverUIs;
    public List<GameObject> selectUIs;

    public bool isClick;
    public bool isHover;

    /// <summary>
    /// Null when SetUp is given no file browser, in which case the option menu is not set up.
    /// </summary>
    FileBrowserViewer fileBrowserViewer;
    public void SetUp(ProjectData _projectData, FileBrowserViewer _fileBrowserViewer,bool allowDrag = true)
    {
        this.projectData = _projectData;
        this.fileBrowserViewer = _fileBrowserViewer;

        draggableItemProjectCard.Setup(projectData);
        // allowDrag both disables the drag component and is passed on to the option menu.
        draggableItemProjectCard.enabled = allowDrag;
        if (_fileBrowserViewer != null)
        {
            projectItemOption.SetUp(projectData, _fileBrowserViewer,allowDrag);
            // When the option menu closes, the hover visuals are hidden only if the pointer has
            // already left the card; otherwise they stay until OnPointerExit.
            projectItemOption.OnClose += () =>
            {
                if (isHover == false)
                {
                    projectItemOption.gameObject.SetActive(false);
                    hoverInfo.SetActive(false);

                    foreach (var item in hoverUIs)
                    {
                        item.SetActive(false);
                    }
                }
            };
        }

        AddListener();
        DownloadProjectCover();
        UpdateTypeIcon();
        UpdateInfo();


        // Dispose removes these two handlers again.
        EngineStatus.OnPtojectNameChange += UpdateProjectName;

        DataStorage.Instance.ProjectData.OnUpdate += UpdateUI;
    }

    /// <summary>
    /// Runs on every ProjectData update, so each update also re-downloads the cover.
    /// </summary>
    void UpdateUI()
    {
        this.UpdateProjectName();
        this.DownloadProjectCover();
        this.UpdateTypeIcon();
        this.UpdateInfo();
    }

    void UpdateProjectName()
    {
        this.projectName.text = this.projectData.proj_name.UnicodeToString();
    }

    public void SetupOptions()
    {
        projectItemOption.SetupOptions();
    }

    /// <summary>
    /// Reformats "YYYY-MM-DDThh:mm:ss" to "YYYY.MM.DD" by cutting at 'T' and joining the three dash
    /// parts with dots; the date must contain at least three dash-separated parts.
    /// </summary>
    public void UpdateTime()
    {
        string time = projectData.last_update_date.Split('T')[0];
        projectDate.text = time.Split('-')[0] + "." + time.Split('-')[1] + "." + time.Split('-')[2];
    }

    void AddListener()
    {

        optionBtn.onClick.AddListener(() =>
        {
            optionDetail.SetActive(!optionDetail.activeSelf);
            // Moves the menu up by however far the button's world y lies below 210: with the
            // button at y 150 the local y becomes 16 + 60 = 76, and at 210 or above it stays at
            // 16.
            optionDetail.transform.localPosition = new Vector3(optionDetail.transform.localPosition.x, 16f + (optionBtn.transform.position.y < 210f ? 210f - optionBtn.transform.position.y: 0), optionDetail.transform.localPosition.z);
        });

        editBtn.onClick.AddListener(async () =>
        {
            try
            {
                Loading.Instance.Show(0, "", 0);

                // Clears the isUse flag on every target before another project is opened.
                DataStorage.Instance.TargetData.GetAllData().ForEach((item) =>
                {
                    (item as TargetData).isUse = false;
                });
            EngineStatus.currentProjectData = projectData;
            //update project's scene
            if(this.projectData.scenes.Count > 0)
            {
                this.projectData.scenes = new List<SceneData>();
            }
            
            await DataHelper.Instance.GetProjectScene(User.Instance.ID,this.projectData.proj_id);
            

            // If no scene is present after the fetch, a fresh "ar_slam" scene is added so
            // scenes[0] below has a value.
            if(this.projectData.scenes.Count == 0)
            {
                this.projectData.scenes.Add(DataHelper.Instance.GetNewSceneData("ar_slam"));
            }
            
                EngineStatus.currentSceneData = projectData.scenes[0];

                Loading.Instance.Show(30, LocalizationManager.GetTranslation("Msg/Loading"), 0);


                MainMono.Instance.ChangeToEditPage();
            }
            catch (Exception e)
            {
                Loading.Instance.Remove();

                // Retry re-invokes the edit button's click, rerunning this whole handler; Cancel
                // does nothing.
                var popup = UICreator.Instance.CreateView("Popup/AlarmPopup", ViewLayer.PopupLayer, true) as AlarmPopup;
                popup.Setup(new Newtonsoft.Json.Linq.JObject()
                {
                    {"title", "Generic/TitleError"},
                    {"content", e.Message},
                    {"firstBtn", "Generic/ButtonRetry"},
                    {"secondBtn", "Generic/ButtonCancel"}
                }, () =>
                {
                    editBtn.onClick.Invoke();
                }, () =>
                {

                });
            }



        });
    }

    /// <summary>
    /// Uses the first cover URL, or snapshot_url when there is none. GIFs are handed to PGif with a
    /// new GUID id; other images are downloaded to the cache, loaded into a new texture and
    /// stretched by the ratio of the longer side to the shorter. For example, 400x200 gives an x
    /// scale of 2, and a square image gives 1 on y. Any exception is swallowed, leaving the
    /// previous cover shown.
    /// </summary>
    async void DownloadProjectCover()
    {
        try
        {

            string result = projectData.proj_cover_urls.Count > 0 ? projectData.proj_cover_urls[0] : projectData.snapshot_url;
            if (Path.GetExtension(result) == ".gif")
            {
                var id = Guid.NewGuid().ToString();
                TaskCompletionSource<bool> playCheck = new TaskCompletionSource<bool>();
                PGif.iPlayGif(result, projectCoverImage, id);

            }
            else
            {
                var filePath = Downloader.GetCacheFilesLocation() + Downloader.UrlToCacheFileName(result);
                await Downloader.Instance.DownloadFileAsync(result, filePath);
                var imageFile = await FileTools.ReadFile(filePath);

                var oldTex = coverTex;
                // The 2x2 size is only a placeholder; LoadImage resizes the texture to the decoded
                // image.
                coverTex = new Texture2D(2, 2);
                if (coverTex.LoadImage(imageFile))
                {

                    float scale = 0;
                    if (coverTex.width > coverTex.height)
                    {
                        scale = (float)coverTex.width / (float)coverTex.height;
                        projectCoverImage.rectTransform.localScale = new Vector3(scale, 1, 1);
                    }
                    else
                    {
                        scale = (float)coverTex.height / (float)coverTex.width;
                        projectCoverImage.rectTransform.localScale = new Vector3(1, scale, 1);
                    }
                    projectCoverImage.texture = coverTex;
                    if (oldTex != null) Destroy(oldTex);
                }
                else
                {
                    // A failed decode discards the new texture and restores the previous one, so
                    // the displayed cover is unchanged.
                    Destroy(coverTex);
                    coverTex = oldTex;
                }
            }

        }
        catch
        {

        }



    }

    /// <summary>
    /// Maps the five known project types to the sprites at indices 0 to 4; any other type leaves
    /// the current sprite unchanged. The GPS icon shows when the project has at least one location
    /// entry.
    /// </summary>
    void UpdateTypeIcon()
    {
        string type = projectData.proj_type;
        switch (type)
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
        gpsIcon.SetActive(projectData.loc.Count > 0);
    }

    /// <summary>
    /// Expired projects show the expired icon and have the edit button disabled.
    /// </summary>
    void UpdateInfo()
    {
        projectName.text = projectData.proj_name.UnicodeToString();
        string time = projectData.last_update_date.Split('T')[0];
        projectDate.text = time.Split('-')[0] + "." + time.Split('-')[1] + "." + time.Split('-')[2];

        expiredIcon.SetActive(projectData.isExpired);
        editBtn.interactable = projectData.isExpired == false;
    }

    /// <summary>
    /// Returns the card to unselected, not hovered, with all hover, select and option visuals
    /// hidden.
    /// </summary>
    public void Reset()
    {
        isClick = false;
        foreach (var item in selectUIs)
        {
            item.SetActive(isClick);
        }

        isHover = false;
        hoverInfo.SetActive(false);

        foreach (var item in hoverUIs)
        {
            item.SetActive(false);
            projectItemOption.gameObject.SetActive(false);
        }

        optionDetail.gameObject.SetActive(false);
    }

    public void HideOptionDetail()
    {
        optionDetail.gameObject.SetActive(false);
    }

    /// <summary>
    /// Each click toggles selection; a selected card hides its hover info, and the new state is
    /// passed to the file browser along with the project.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {

        isClick = !isClick;

        foreach (var item in selectUIs)
        {
            item.SetActive(isClick);
        }

        if (isClick)
        {
            hoverInfo.SetActive(false);
        }

        fileBrowserViewer.SelectProject(this.projectData, isClick);
    }

    /// <summary>
    /// Hover info appears only on unselected cards; the hover visuals and option menu are shown
    /// regardless of selection.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        isHover = true;
        if (!isClick)
        {
            hoverInfo.SetActive(true);
        }
        foreach (var item in hoverUIs)
        {
            item.SetActive(true);
            projectItemOption.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// While the option detail is open the hover visuals are kept so the menu stays usable; the
    /// option menu's close handler hides them later if the pointer is gone.
    /// </summary>
    public void OnPointerExit(PointerEventData eventData)
    {
        isHover = false;
        if (!optionDetail.gameObject.activeSelf)
        {
            hoverInfo.SetActive(false);

            foreach (var item in hoverUIs)
            {
                item.SetActive(false);
                projectItemOption.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Undoes the two subscriptions made in SetUp.
    /// </summary>
    public void Dispose()
    {
        DataStorage.Instance.ProjectData.OnUpdate -= UpdateUI;
        EngineStatus.OnPtojectNameChange -= UpdateProjectName;
    }
}
