/*
 * Drives the home screen. Setup builds a HomeMediator around the three viewers and asks
 * DataStorage to renew its data sets. It then sets up the user info and menu bar and awaits the
 * mediator. Only after that does it wire the listeners, fire OnSetupComplete and reselect the tab
 * saved in SettingData.mainpageTab. The tab toggles, the two drop receivers and the buttons
 * forward work to the mediator or open popups, while SwitchPage shows one of three page roots and
 * stores its index for the next Setup. The open button imports a local project file, checks it
 * against the user's storage quota, uploads it through APISender and moves to the edit page,
 * reporting failures in alarm popups.
 */
using System.IO;
using Engine;
using I2.Loc;
using ValvovexFile;
using Garmetor.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class HomeView : BasicUI
{
    public MenuBar menuBar;

    public Toggle recentToggle;
    public Toggle tutorialToggle;
    public Toggle filebrowserToggle;

    public GameObject recentRoot;
    public GameObject tutorialRoot;
    public GameObject filebrowserRoot;


    public DraggableItemReceiver publishedReceiver;
    public DraggableItemReceiver unpublishedReceiver;
    public AdvertismentViewer advertismentViewer;
    public TutorialViewer tutorialViewer;
    public FileBrowserViewer fileBrowserViewer;
    public ProjectItem projectItemSample;

    public Text uploadVolum;
    public RawImage coverRawImage;
    public Button newProjectBtn;
    public Button openProjectBtn;
    public Transform recentProjectRoot;
    public UserInfoRoot userInfoRoot;



    /// <summary>
    /// Created at the start of Setup and used by every listener and by Dispose, so AddListener and
    /// Dispose rely on Setup having run first.
    /// </summary>
    HomeMediator mediator;
    /// <summary>
    /// async void, so the caller cannot await it: everything before the await on mediator.Setup
    /// runs synchronously, and the rest resumes later, which is why OnSetupComplete is the signal
    /// that the view is ready.
    /// </summary>
    public override async void Setup(System.Action<BasicMediator> OnSetup, System.Action OnDispose)
    {
        base.Setup(OnSetup, OnDispose);

        // The mediator must exist before the listeners below are attached, since every handler
        // calls into it.
        this.mediator = new HomeMediator(this, this.advertismentViewer, this.tutorialViewer, this.fileBrowserViewer);

        //Data Request
        DataStorage.Instance.TargetData.RenewData(true);
        // None of these renew calls is awaited in this method; they are only issued before the
        // mediator and the listeners are set up.
        DataStorage.Instance.ProjectData.RenewData(true);
        DataStorage.Instance.TemplateProjectData.RenewData(true);
        DataStorage.Instance.ExtraProjectData.RenewData(true);
		DataStorage.Instance.NowEditProjectData.RenewData(true);

        DataStorage.Instance.UserResourceData.RenewData(false);
        DataStorage.Instance.OnlineResource.RenewData(true);
        DataStorage.Instance.SortData.RenewData(false);
        DataStorage.Instance.MessageData.RenewData(true);


        userInfoRoot.Setup(this);
        menuBar.Setup();
        // Awaiting here keeps the toggles, receivers and buttons unwired until the mediator has
        // finished its own setup, so no page switch or publish request can reach a half-built
        // mediator.
        await this.mediator.Setup();

        this.AddListener();
        // OnSetupComplete belongs to the base class and is handed the mediator once listeners
        // exist.
        OnSetupComplete.Invoke(this.mediator);

        TextToModel.Instance.CheckModel();


        // Restores the last tab. Setting isOn raises onValueChanged only when the value actually
        // changes, and the listeners are already attached, so this goes through
        // mediator.SwitchPage; a saved value outside 0 to 2 selects no toggle.
        switch (SettingData.mainpageTab)
        {
            case 0:
                recentToggle.isOn = true;
                break;
            case 1:
                tutorialToggle.isOn = true;
                break;
            case 2:
                filebrowserToggle.isOn = true;
                break;
        }

    }

    /// <summary>
    /// Each of these three buttons opens a fixed external page in the system browser through
    /// Application.OpenURL.
    /// </summary>
    public Button facebookBtn;
    public Button lineBtn;
    public Button youtubeBtn;
    void AddListener()
    {
        facebookBtn.onClick.AddListener(() => {
            Application.OpenURL("https://www.facebook.com/groups/examplegroup/");
        });
        lineBtn.onClick.AddListener(() => {
            Application.OpenURL("https://liff.line.me/LIFF_APP_ID_PLACEHOLDER/?accountId=ACCOUNT_ID_PLACEHOLDER");
        });
        youtubeBtn.onClick.AddListener(() => {
            Application.OpenURL("https://www.youtube.com/@examplechannel");
        });
        

        // Only the transition to on is acted on, so the off event of the previously selected
        // toggle does not trigger a second page switch.
        recentToggle.onValueChanged.AddListener((value) => {
            if (value == true)
            {
                this.mediator.SwitchPage(HomeMediator.PageType.Recent);
            }
        });

        tutorialToggle.onValueChanged.AddListener((value) => {
            if (value == true)
            {
                this.mediator.SwitchPage(HomeMediator.PageType.Tutorial);
            }
        });

        filebrowserToggle.onValueChanged.AddListener((value) => {
            if (value == true)
            {
                this.mediator.SwitchPage(HomeMediator.PageType.FileBrowser);
            }
        });

        
        // Dropped items without a DraggableItemProjectCard component are ignored; only project
        // cards are forwarded to the mediator to publish.
        publishedReceiver.OnReceivedUI += (item) =>
        {
            if (item.GetComponent<DraggableItemProjectCard>() != null)
            {
                this.mediator.PublishProject(item);
            }
        };

        // Same filter as the published receiver, but the card is forwarded for unpublishing.
        unpublishedReceiver.OnReceivedUI += (item) =>
        {
            if (item.GetComponent<DraggableItemProjectCard>() != null)
            {
                this.mediator.UnpublishProject(item);
            }
        };


        this.newProjectBtn.onClick.AddListener(() =>
        {
            var popup = UICreator.Instance.CreateView("Popup/CreateNewProjectPopup", 2, true) as CreateNewProjectPopup;
            popup.Setup();
        });

        this.openProjectBtn.onClick.AddListener(() =>
        {
            // The loading overlay is shown before the file panel opens; the storage check, every
            // catch block, both panel error and no-argument callbacks, and the read error callback
            // remove it again.
            Loading.Instance.Show(0, "", 0);
            var fileBrowser = new FileBrowser(SettingData.EXTENSION_MAKARFILE, false, "", "");
            fileBrowser.OpenFilePanel((path) =>
            {
                try
                {
                    // Only the first selected path is used, both for the size check and for
                    // reading the file.
                    FileInfo fileInfo = new FileInfo(path[0]);
                    long fileSize = fileInfo.Length;

                    long usedSize = User.Instance.GetUsedStorageSize();
                    long maxSize = User.Instance.GetMaxStorageSize();
                    
                    // Rejects the import when it would exceed the quota: with 900 used, a maximum
                    // of 1000 and a 150 file, 1050 exceeds 1000 and the alert is shown; a sum
                    // exactly equal to the maximum is still accepted.
                    if (usedSize + fileSize > maxSize)
                    {
                        Loading.Instance.Remove();
                        PopupView.ShowSimpleAlarmPopup("Resource/Insufficient");
                        return;
                    }
                    

                    // The progress callback is left empty; the success callback is async, so
                    // exceptions from the upload occur after this try block has already exited and
                    // are not handled by the catches below.
                    ValvovexFileReader.ReadFileFromMakr(
                        path[0],
                        (describe, progress) =>
                        {

                        },
                    async (projectData) =>
                    {
                        // The imported project is assigned to the current user and becomes the
                        // engine's current project, with its first scene as the current scene, so
                        // the read data is expected to hold at least one scene.
                        projectData.user_id = User.Instance.ID;
                        EngineStatus.currentProjectData = projectData;
                        EngineStatus.currentSceneData = projectData.scenes[0];
                        // The imported copy starts unpublished regardless of the flag stored in
                        // the file.
                        EngineStatus.currentProjectData.isPublish = false;

                        // An empty "error" field in the response counts as success; the server's
                        // proj_id is written into the project before it is added to ProjectData,
                        // so the stored entry carries the server id.
                        var respones = await APISender.Instance.AddProjects(EngineStatus.currentProjectData.ToJson());
                        if (string.IsNullOrEmpty(respones["error"].ToString()) == true)
                        {
                            EngineStatus.currentProjectData.proj_id = respones["data"]["proj_id"].ToString();
                            DataStorage.Instance.ProjectData.AddData(EngineStatus.currentProjectData);
                        }
                        else
                        {
                            PopupView.ShowSimpleAlarmPopup(respones["error"].ToString());
                        }
                        // The edit page is opened whether or not the upload succeeded.
                        MainMono.Instance.ChangeToEditPage();

                    },
                    (errorMsg) =>
                    {
                        Loading.Instance.Remove();

                        // Error popup fed a JObject of localization keys and the message; the
                        // first button is blank, the second is OK, and both callbacks do nothing.
                        var popup = UICreator.Instance.CreateView("Popup/AlarmPopup", ViewLayer.PopupLayer, true) as AlarmPopup;
                        popup.Setup(new JObject()
                        {
                            {"title", "Generic/TitleError"},
                            {"content", errorMsg},
                            {"firstBtn", ""},
                            {"secondBtn", "Generic/ButtonOk"}
                        }, () =>
                        {

                        }, () =>
                        {

                        });
                    });
                }
                catch (ValvovexFileException e)
                {
                    // The typed catches all show the same popup with the exception message; they
                    // cover exceptions raised synchronously in this block, such as from FileInfo,
                    // the storage queries or the start of the read.
                    Loading.Instance.Remove();

                    var popup = UICreator.Instance.CreateView("Popup/AlarmPopup", ViewLayer.PopupLayer, true) as AlarmPopup;
                    popup.Setup(new JObject()
                    {
                        {"title", "Generic/TitleError"},
                        {"content", e.Message},
                        {"firstBtn", ""},
                        {"secondBtn", "Generic/ButtonOk"}
                    }, () =>
                    {

                    }, () =>
                    {

                    });
                }
                catch (SettingDataException e)
                {
                    Loading.Instance.Remove();

                    var popup = UICreator.Instance.CreateView("Popup/AlarmPopup", ViewLayer.PopupLayer, true) as AlarmPopup;
                    popup.Setup(new JObject()
                    {
                        {"title", "Generic/TitleError"},
                        {"content", e.Message},
                        {"firstBtn", ""},
                        {"secondBtn", "Generic/ButtonOk"}
                    }, () =>
                    {

                    }, () =>
                    {

                    });
                }
                catch(PaymentDataException e)
                {
                    Loading.Instance.Remove();

                    var popup = UICreator.Instance.CreateView("Popup/AlarmPopup", ViewLayer.PopupLayer, true) as AlarmPopup;
                    popup.Setup(new JObject()
                    {
                        {"title", "Generic/TitleError"},
                        {"content", e.Message},
                        {"firstBtn", ""},
                        {"secondBtn", "Generic/ButtonOk"}
                    }, () =>
                    {

                    }, () =>
                    {

                    });
                }
                catch (UserResourceException e)
                {
                    Loading.Instance.Remove();

                    var popup = UICreator.Instance.CreateView("Popup/AlarmPopup", ViewLayer.PopupLayer, true) as AlarmPopup;
                    popup.Setup(new JObject()
                    {
                        {"title", "Generic/TitleError"},
                        {"content", e.Message},
                        {"firstBtn", ""},
                        {"secondBtn", "Generic/ButtonOk"}
                    }, () =>
                    {

                    }, () =>
                    {

                    });
                }
                catch (System.Exception e)
                {
                    Loading.Instance.Remove();
                    // Only exceptions falling through to this general catch are also written to
                    // the log file.
                    LogFile.Instance.WriteLog(e.Message, true);

                    var popup = UICreator.Instance.CreateView("Popup/AlarmPopup", ViewLayer.PopupLayer, true) as AlarmPopup;
                    popup.Setup(new JObject()
                    {
                        {"title", "Generic/TitleError"},
                        {"content", e.Message},
                        {"firstBtn", ""},
                        {"secondBtn", "Generic/ButtonOk"}
                    }, () =>
                    {

                    }, () =>
                    {

                    });
                }
            },
            (error) =>
            {
                // Error callback of the file panel itself, shown with the same popup layout as the
                // read errors.
                Loading.Instance.Remove();

                var popup = UICreator.Instance.CreateView("Popup/AlarmPopup", ViewLayer.PopupLayer, true) as AlarmPopup;
                popup.Setup(new JObject()
                {
                    { "title", "Generic/TitleError"},
                    { "content", error },
                    {"firstBtn", "" },
                    { "secondBtn", "Generic/ButtonOk" },
                }, () =>
                {

                }, () =>
                {

                });
            },
            () =>
            {
                // This final callback takes no arguments and only removes the loading overlay,
                // leaving the home screen as it was.
                Loading.Instance.Remove();

            });
        });
    }

    public override void Dispose()
    {
        // The mediator is disposed before the base view is torn down.
        this.mediator.Dispose();
        base.Dispose();
    }

    /// <summary>
    /// Copies the cover texture held in the current user's data onto the cover image.
    /// </summary>
    public void UpdateCover()
    {
        this.coverRawImage.texture = User.Instance.userData.coverTex;
    }

    /// <summary>
    /// Shows exactly one of the three page roots and stores its index in SettingData.mainpageTab;
    /// the indices 0, 1 and 2 must match the switch in Setup that restores the tab.
    /// </summary>
    public void SwitchPage(HomeMediator.PageType pageType)
    {
        switch (pageType)
        {
            case HomeMediator.PageType.Recent:
                this.recentRoot.SetActive(true);
                this.tutorialRoot.SetActive(false);
                this.filebrowserRoot.SetActive(false);

                SettingData.mainpageTab = 0;
                break;

            case HomeMediator.PageType.Tutorial:
                this.recentRoot.SetActive(false);
                this.tutorialRoot.SetActive(true);
                this.filebrowserRoot.SetActive(false);

                SettingData.mainpageTab = 1;
                break;

            case HomeMediator.PageType.FileBrowser:
                this.recentRoot.SetActive(false);
                this.tutorialRoot.SetActive(false);
                this.filebrowserRoot.SetActive(true);

                SettingData.mainpageTab = 2;
                break;
        }
    }
}
