/*
 * Drives the new-project dialog. Setup creates a blank AR project, hands it to each settings panel
 * and lists published templates that are not scratch-card or point-card modules; the dropdown
 * filters those templates by type. On OK with no template selected, the panels write into the
 * blank project before the edit page opens. With a template selected, its scene and resources are
 * downloaded first, and the copy is reset to an unpublished project owned by the current user.
 * TargetData updates keep the OK button in step with the AR target count.
 */
using Garmetor.Data;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class CreateNewProjectPopup : BasicUI
{

    public Button okBtn;
    public Button closeBtn;
    public Button cancelBtn;
    public ProjectData projectData;
    public ProfileSetting profileSetting;
    public CategorySetting categorySetting;
    public GPSSetting gpsSetting;
    public PrivacySetting privacySetting;
    public TagSetting tagSetting;
    public TargetSetting targetSetting;
    public SkyboxSetting skyboxSetting;
    public GameObject advRoot;
    public TemplateItem templateSample;
    public Transform templateRoot;
    public List<TemplateItem> templateProjects;
    public Dropdown templateDropdown;

    public void Setup()
    {
        // The success callback is empty, so the only effect is the retry-or-exit popup when the
        // stored session is rejected.
        CheckLogin(() => { });
        projectData = DataHelper.Instance.GetNewProjectData("ar");
        profileSetting.Setup(projectData);
        categorySetting.Setup(projectData);
        gpsSetting.Setup(projectData);
        privacySetting.Setup(projectData);
        tagSetting.Setup(projectData);
        targetSetting.Setup(projectData, true);
        skyboxSetting.Setup(projectData);


        okBtn.onClick.AddListener(OnOkBtnClicked);
        closeBtn.onClick.AddListener(OnCancelBtnClick);
        cancelBtn.onClick.AddListener(OnCancelBtnClick);


        // Only AR shows the target panel and only VR shows the skybox panel; the advanced section
        // appears for either one.
        targetSetting.gameObject.SetActive(projectData.proj_type == "ar");
        skyboxSetting.gameObject.SetActive(projectData.proj_type == "vr");
        advRoot.SetActive(projectData.proj_type == "vr" || projectData.proj_type == "ar");
        // OK needs at least one target for AR or one skybox for VR; any other type can be
        // confirmed straight away.
        if (projectData.proj_type == "ar")
        {
            okBtn.interactable = targetSetting.items.Count > 0;
        }
        else if (projectData.proj_type == "vr")
        {
            okBtn.interactable = skyboxSetting.items.Count > 0;
        }
        else
        {
            okBtn.interactable = true;
        }

        // Removed again in OnDestroy, so the data store stops calling into this popup once it is
        // gone.
        DataStorage.Instance.TargetData.OnUpdate += UpdateUI;
        GetTemplateProject();

        // Dropdown index 0 shows every template, and indices 1 to 5 show only ar, vr, ar_slam,
        // hand or mix templates; other indices leave visibility unchanged.
        templateDropdown.onValueChanged.AddListener((int value) =>
        {
            foreach (var item in templateProjects)
            {
                if (value == 0)
                {
                    item.gameObject.SetActive(true);
                }
                else if (value == 1)
                {
                    item.gameObject.SetActive(item.projectData.proj_type == "ar");
                }
                else if (value == 2)
                {
                    item.gameObject.SetActive(item.projectData.proj_type == "vr");
                }
                else if (value == 3)
                {
                    item.gameObject.SetActive(item.projectData.proj_type == "ar_slam");
                }
                else if (value == 4)
                {
                    item.gameObject.SetActive(item.projectData.proj_type == "hand");
                }
                else if (value == 5)
                {
                    item.gameObject.SetActive(item.projectData.proj_type == "mix");
                }

                
            }
        });
    }

    /// <summary>
    /// Rechecks only the AR case; for other types the button keeps the state set by Setup or
    /// SwitchProjType.
    /// </summary>
    void UpdateUI()
    {
        if (projectData.proj_type == "ar")
        {
            okBtn.interactable = targetSetting.items.Count > 0;
        }

    }

    /// <summary>
    /// Guest IDs and ghost sessions succeed at once without a server call. Otherwise the first
    /// LoginData record's session key is validated. On failure a popup offers Retry, which calls
    /// this method again with the same callback, or Exit, which goes to the login page and disposes
    /// this popup.
    /// </summary>
    private async void CheckLogin(System.Action success)
    {
        if (User.Instance.ID != "guest" && User.Instance.SESSION != "ghost")
        {
            var Json = APISender.Instance.IsSessionValid(User.Instance.ID, ((LoginData)DataStorage.Instance.LoginData.GetAllData()[0]).session_key);
            if ((bool)(await Json)["data"]["result"])
            {
                success();
            }
            else
            {
                PopupView.ShowAlarmPopup("Msg/SessionFaild", "Generic/TitleWarning", () =>
                  {
                      CheckLogin(success);

                  }, "Generic/ButtonRetry", () =>
                  {
                      MainMono.Instance.ChangeToLoginPage();
                      Dispose();
                  }, "Generic/ButtonExit");
            }
        }
        else
        {
            success();
        }
    }

    void GetTemplateProject()
    {
        templateProjects = new List<TemplateItem>();
        // Keeps only published templates whose module types contain neither scratch_card nor
        // point_card.
        List<ProjectData> data = DataStorage.Instance.TemplateProjectData
           .GetAllData()
           .Select(item => item as ProjectData)
           .Where((item) => { return item.isPublish; })
           .Where((item) => { return !item.module_type.Contains("scratch_card") && !item.module_type.Contains("point_card"); })
           .ToList<ProjectData>();
        // Each instance's loading offset is raised by 0.2 more than the previous one in list
        // order, so the third template gets +0.4.
        float offset = 0;
        foreach (var item in data)
        {
            var instance = Instantiate(templateSample, templateRoot);
            instance.SetUp(item, false);

            // Switching any template on changes the new project to ar_slam, which hides the target
            // and skybox panels and enables OK.
            instance.selectToggle.onValueChanged.AddListener((bool isOn) =>
            {
                if (isOn)
                {
                    SwitchProjType("ar_slam");
                }
            });

            instance.gameObject.SetActive(true);
            templateProjects.Add(instance);

            instance.templateLoading.offset += offset;
            offset += 0.2f;
        }
    }

    /// <summary>
    /// Replaces projectData with a fresh project of the given type and applies the same panel
    /// visibility and OK rules as Setup.
    /// </summary>
    public void SwitchProjType(string type)
    {
        projectData = DataHelper.Instance.GetNewProjectData(type);
        projectData.proj_type = type;
        targetSetting.gameObject.SetActive(projectData.proj_type == "ar");
        skyboxSetting.gameObject.SetActive(projectData.proj_type == "vr");
        advRoot.gameObject.SetActive(projectData.proj_type == "vr" || projectData.proj_type == "ar");
        if (projectData.proj_type == "ar")
        {
            okBtn.interactable = targetSetting.items.Count > 0;
        }
        else if (projectData.proj_type == "vr")
        {
            okBtn.interactable = skyboxSetting.items.Count > 0;
        }
        else
        {
            okBtn.interactable = true;
        }
    }

    private async void OnOkBtnClicked()
    {

        // The first template whose toggle is on is used; if none is on, the blank project is used.
        TemplateItem usingTemplateProject = null;
        foreach (var item in templateProjects)
        {
            if (item.selectToggle.isOn)
            {
                usingTemplateProject = item;
                break;
            }
        }

        if (usingTemplateProject == null)
        {
            Loading.Instance.Modify(30, LocalizationManager.GetTranslation("Msg/ImportingProject"));
            // The blank project targets the app and web platforms.
            projectData.proj_platform = new List<string> {

                        "app",
                        "web",

                    };
            (Engine.EngineStatus.currentProjectData) = projectData;
            (Engine.EngineStatus.currentSceneData) = projectData.scenes[0];

            // The panels write their values into projectData by ref after it has become the
            // current project; target and skybox data are written only for AR and VR respectively.
            profileSetting.UpdateDate(ref projectData);
            categorySetting.UpdateDate(ref projectData);
            gpsSetting.UpdateDate(ref projectData);
            privacySetting.UpdateDate(ref projectData);
            tagSetting.UpdateDate(ref projectData);
            if (projectData.proj_type == "ar")
            {
                targetSetting.UpdateDate(ref projectData);
            }

            if (projectData.proj_type == "vr")
            {
                skyboxSetting.UpdateDate(ref projectData);
            }

            MainMono.Instance.ChangeToEditPage();

        }
        else
        {
            // Marks every stored target as unused before the template is loaded.
            DataStorage.Instance.TargetData.GetAllData().ForEach((item) =>
            {
                ((Garmetor.Data.TargetData)item).isUse = false;
            });
            Engine.EngineStatus.currentProjectData = usingTemplateProject.projectData;
            // Existing scenes are cleared before the scene download; if the list is still empty
            // when Run finishes, a blank ar_slam scene is added.
            if (usingTemplateProject.projectData.scenes.Count != 0)
            {
                usingTemplateProject.projectData.scenes = new List<SceneData>();
            }



            // The template ID comes from the first settings record, and the scene download
            // completes before the resource download starts.
            var templateID = ((SettingData)DataStorage.Instance.SettingData.GetAllData()[0]).template_id;
            //Download ScenePart
            await DataHelper.Instance.GetTemplateProjectScene(templateID, usingTemplateProject.projectData.proj_id);

            //Download ResourcePart
            var resourceDownloader = new DownloadTemplateResourceData(ref usingTemplateProject.projectData);

            // Progress is scaled by 80 for the loading bar, so a value of 0.5 shows as 40.
            resourceDownloader.OnDownloadProgressEvent += (str, value) =>
             {
                 Loading.Instance.Modify(value * 80, str, 4);
             };
            Loading.Instance.Show(1, "start", 100);
            // The callback gives the copy an empty project ID, the current user and an unpublished
            // state; only the profile, category, GPS, privacy and tag panels are applied to it.
            await resourceDownloader.Run(() =>
               {


                   if (usingTemplateProject.projectData.scenes.Count == 0)
                   {
                       usingTemplateProject.projectData.scenes.Add(DataHelper.Instance.GetNewSceneData("ar_slam"));
                   }
                   (Engine.EngineStatus.currentSceneData) = usingTemplateProject.projectData.scenes[0];

                   (Engine.EngineStatus.currentProjectData).proj_id = "";
                   (Engine.EngineStatus.currentProjectData).user_id = User.Instance.ID;
                   (Engine.EngineStatus.currentProjectData).isPublish = false;
                   profileSetting.UpdateDate(ref usingTemplateProject.projectData);
                   categorySetting.UpdateDate(ref usingTemplateProject.projectData);
                   gpsSetting.UpdateDate(ref usingTemplateProject.projectData);
                   privacySetting.UpdateDate(ref usingTemplateProject.projectData);

                   tagSetting.UpdateDate(ref usingTemplateProject.projectData);

                   MainMono.Instance.ChangeToEditPage();
               });
        }


        // On the template path this is reached only after both awaited downloads have returned.
        Dispose();
    }

    private void OnCancelBtnClick()
    {
        Dispose();
    }

    void OnDestroy()
    {
        DataStorage.Instance.TargetData.OnUpdate -= UpdateUI;
    }
}
