using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using Garmetor.Data;
using I2.Loc;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityToolbox;
using Xunit;

/// <summary>
/// The home page's objects as its prefab gives them (the page, its viewers and card samples, and
/// the loading and alarm popups it opens), and the user's projects put on the stand-in server.
/// </summary>
public static class HomePage
{
    private static GameObject prefabs;

    /// <summary>
    /// The loading and alarm popups, handed to Resources as their prefabs.
    /// </summary>
    public static void SetPopupPrefabs()
    {
        // The main scene has started (its UICreator, storage and transfer list exist).
        TestHost.RunUntil(() => UICreator.Instance != null);
        if (prefabs == null)
        {
            prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            UnityEngine.Object.DontDestroyOnLoad(prefabs);
        }
        // The scene's hotkey reader, which the popups switch off and on (the host's MainScene does
        // not create it).
        if (HotKey.HotKeyReader.Instance == null)
        {
            new GameObject("HotKeyReader").AddComponent<HotKey.HotKeyReader>();
        }
        CloudService.Instance.SetUp();
        LoadingPopup loading = TestHost.Prefab<LoadingPopup>("Popup/LoadingPopup");
        loading.tweenMoveTos = new TweenRectTransformMoveTo[0];
        AlarmPopup alarm = TestHost.Prefab<AlarmPopup>("Popup/AlarmPopup");
        foreach (Text text in new[] { alarm.titleText, alarm.firstBtnText, alarm.secondBtnText })
        {
            text.gameObject.AddComponent<Localize>();
        }
    }

    /// <summary>
    /// The user info and delete-account popups, handed to Resources as their prefabs, and the
    /// job and country tables the installation's StreamingAssets/SettingData holds.
    /// </summary>
    public static void SetUserInfoPrefabs()
    {
        UserInfoPopup info = TestHost.Prefab<UserInfoPopup>("Popup/UserInfoPopup");
        info.fixAccountText = Field(info.transform);
        info.nameInputField = Field(info.transform);
        info.jobDropDown = Child<DropDownExtension>(info.transform);
        info.jobDropDown.gameObject.AddComponent<LocalizeDropdown>();
        info.locationDropDown = Child<DropDownExtension>(info.transform);
        info.qRCodeGenerator = QRCode(info.transform);
        info.saveQRCodeBtn = SaveQRCodeButton(info.transform);
        foreach (Text text in new[] { info.expireDateText, info.proj_publish, info.targetNum, info.MPointNum })
        {
            text.gameObject.AddComponent<Localize>();
            text.gameObject.AddComponent<LocalizationParamsManager>();
        }
        DeleteAccountPopup delete = TestHost.Prefab<DeleteAccountPopup>("Popup/DeleteAccountPopup");
        delete.passwordInputField = Field(delete.transform);
    }

    /// <summary>
    /// An input field with the text it shows, as the prefab gives it.
    /// </summary>
    public static InputFieldPlus Field(Transform parent)
    {
        InputFieldPlus field = Child<InputFieldPlus>(parent);
        field.textComponent = Child<Text>(field.transform);
        return field;
    }

    /// <summary>
    /// A QR code image with the icon the prefab gives it.
    /// </summary>
    public static QRCodeGenerator QRCode(Transform parent)
    {
        QRCodeGenerator qr = Child<QRCodeGenerator>(parent);
        if (qr.GetComponent<RawImage>() == null)
        {
            qr.gameObject.AddComponent<RawImage>();
        }
        qr.sourceIcon = new Texture2D(64, 64);
        return qr;
    }

    /// <summary>
    /// The QR code's save button, a Button as its prefab gives it.
    /// </summary>
    public static SaveQRCodeBtn SaveQRCodeButton(Transform parent)
    {
        SaveQRCodeBtn save = Child<Button>(parent).gameObject.AddComponent<SaveQRCodeBtn>();
        MainScene.FillWidgets(save);
        return save;
    }

    /// <summary>
    /// The project settings panels of a settings or new-project popup, as its prefab gives them.
    /// </summary>
    public static void FillSettings(Transform root, out ProfileSetting profile, out CategorySetting category, out GPSSetting gps,
        out PrivacySetting privacy, out TagSetting tag, out TargetSetting target)
    {
        profile = Child<ProfileSetting>(root);
        profile.projectNameInputField = Field(profile.transform);
        profile.projectDescriptionInputField = Field(profile.transform);
        profile.projTypeIcon = new List<Sprite> { null, null, null, null, null };
        category = Child<CategorySetting>(root);
        category.categoryDropdown = Child<DropDownExtension>(category.transform);
        category.categoryDropdown.AddOptions(Enumerable.Range(0, 19).Select(i => "category " + i).ToList());
        gps = Child<GPSSetting>(root);
        gps.inputLatitude.placeholder = Child<Text>(gps.inputLatitude.transform);
        gps.inputLongitude.placeholder = Child<Text>(gps.inputLongitude.transform);
        privacy = Child<PrivacySetting>(root);
        privacy.privacyDropDownExtension = Child<DropDownExtension>(privacy.transform);
        privacy.privacyDropDownExtension.AddOptions(new List<string> { "public", "private", "friends" });
        privacy.emailInputFiled = Field(privacy.transform);
        privacy.privacyEmailItem = Prefab<PrivacyEmailItem>();
        tag = Child<TagSetting>(root);
        RectTransform row = (RectTransform)new GameObject("row", typeof(RectTransform)).transform;
        row.SetParent(tag.transform);
        tag.roots = new List<RectTransform> { row };
        tag.normalTag = new List<GameObject>();
        target = Child<TargetSetting>(root);
        target.items = new List<ProjectTargetItem>();
        target.sample = Prefab<ProjectTargetItem>();
        // A target's recognition score shows as up to five stars.
        target.sample.scoreList = Enumerable.Range(0, 5).Select(i => new GameObject("star")).ToList();
    }

    /// <summary>
    /// An object holding T, its widgets filled, among the prefabs (not in the scene).
    /// </summary>
    public static T Prefab<T>() where T : Component
    {
        return Child<T>(prefabs.transform);
    }

    /// <summary>
    /// A child object holding T, its widgets filled.
    /// </summary>
    public static T Child<T>(Transform parent) where T : Component
    {
        GameObject go = new GameObject(typeof(T).Name, typeof(RectTransform));
        go.transform.SetParent(parent);
        T component = go.AddComponent<T>();
        MainScene.FillWidgets(component);
        return component;
    }

    public static ProjectItem ProjectItemSample(Transform parent)
    {
        ProjectItem item = Child<ProjectItem>(parent);
        item.draggableItemProjectCard = item.gameObject.AddComponent<DraggableItemProjectCard>();
        item.projectItemOption = Child<ProjectItemOption>(item.transform);
        item.projectTypes = new List<Sprite> { null, null, null, null, null };
        item.hoverUIs = new List<GameObject>();
        item.selectUIs = new List<GameObject>();
        item.gameObject.SetActive(false);
        return item;
    }

    /// <summary>
    /// The home page as its prefab gives it, not yet set up.
    /// </summary>
    public static HomeView Build()
    {
        SetPopupPrefabs();
        Transform container = new GameObject("Page", typeof(RectTransform)).transform;
        HomeView view = Child<HomeView>(container);
        Transform root = view.transform;
        view.menuBar = Child<MenuBar>(root);
        view.userInfoRoot = Child<UserInfoRoot>(root);
        view.publishedReceiver = Child<DraggableItemReceiver>(root);
        view.unpublishedReceiver = Child<DraggableItemReceiver>(root);
        view.advertismentViewer = Child<AdvertismentViewer>(root);
        view.advertismentViewer.toggleSample.gameObject.SetActive(false);
        foreach (Button banner in new[] { view.advertismentViewer.preBtn, view.advertismentViewer.currentBtn, view.advertismentViewer.aftBtn })
        {
            banner.image = banner.gameObject.AddComponent<Image>();
        }
        view.tutorialViewer = Child<TutorialViewer>(root);
        view.tutorialViewer.catagorySample = Child<TutorialCatagoryItem>(view.tutorialViewer.transform);
        view.tutorialViewer.catagorySample.sample = Child<TutorialLessonItem>(view.tutorialViewer.catagorySample.transform);
        view.tutorialViewer.catagorySample.gameObject.SetActive(false);
        view.fileBrowserViewer = Child<FileBrowserViewer>(root);
        view.fileBrowserViewer.projectItemSample = ProjectItemSample(view.fileBrowserViewer.transform);
        view.fileBrowserViewer.title.gameObject.AddComponent<Localize>();
        view.fileBrowserViewer.title.gameObject.AddComponent<LocalizationParamsManager>();
        view.projectItemSample = ProjectItemSample(root);
        return view;
    }

    /// <summary>
    /// Builds the home page and runs its Setup (HomeView → HomeMediator) to the end.
    /// </summary>
    public static HomeView Open()
    {
        // As logging out leaves it: the next home page loads the user's materials afresh.
        if (MaterialManager.Instance.isInit)
        {
            MaterialManager.Instance.Dispose();
        }
        SettingData.mainpageTab = 0;
        HomeView view = Build();
        BasicMediator mediator = null;
        view.Setup(m => mediator = m, () => { });
        TestHost.RunUntil(() => mediator != null);
        // The remembered tab (the recent page) is shown after a session check.
        TestHost.RunUntil(() => !view.filebrowserRoot.activeSelf);
        return view;
    }

    public static void Close(HomeView view)
    {
        view.Dispose();
        ClosePopups();
    }

    /// <summary>
    /// Closes the loading bar and every popup the job left open (each view UICreator made sits in
    /// its own canvas), and puts the remembered tab back.
    /// </summary>
    public static void ClosePopups()
    {
        Loading.Instance.Remove();
        PopupView.RemovePopup();
        PopupView.RemoveSpectialPopup();
        foreach (BasicUI popup in UnityEngine.Object.FindObjectsOfType<BasicUI>())
        {
            if (popup.transform.parent != null && popup.transform.parent.GetComponent<Canvas>() != null)
            {
                UnityEngine.Object.Destroy(popup.transform.parent.gameObject);
            }
        }
        SettingData.mainpageTab = 0;
        TestHost.RunUntil(() => true);
        FramePump.RunFrame();
    }

    /// <summary>
    /// A project of the signed-in user put on the server (as a saved project would be), its id.
    /// </summary>
    public static string AddProject(string name, string type = "ar", bool publish = false, params string[] category)
    {
        ProjectData project = DataHelper.Instance.GetNewProjectData(type);
        project.proj_name = name;
        project.user_id = User.Instance.ID;
        project.isPublish = publish;
        project.category.AddRange(category);
        project.snapshot_url = PutFile("Users/" + User.Instance.ID + "/ProjectSnapshot/" + Guid.NewGuid().ToString("N") + ".png", "preview.png");
        JObject reply = TestUser.Post("Editor/CreateProject", project.ToJson());
        Assert.Equal("", (string)reply["error"]);
        return (string)reply["data"]["proj_id"];
    }

    private static readonly HttpClient http = new HttpClient();

    /// <summary>
    /// Puts a copy of one of the server's sample files (stubs/Server/Data/files) in storage under
    /// the key, as an earlier upload would have; its URL.
    /// </summary>
    public static string PutFile(string key, string sample)
    {
        byte[] bytes = http.GetByteArrayAsync(TestHost.Server.BaseUrl + "/sample-bucket/Catalogue/" + sample).GetAwaiter().GetResult();
        string url = TestHost.Server.BaseUrl + "/sample-bucket/" + key;
        http.PutAsync(url, new ByteArrayContent(bytes)).GetAwaiter().GetResult().EnsureSuccessStatusCode();
        return url;
    }

    public static byte[] GetFile(string url)
    {
        return http.GetByteArrayAsync(url).GetAwaiter().GetResult();
    }

    /// <summary>
    /// The project as the server keeps it (Editor/GetProjects), or null.
    /// </summary>
    public static JObject OnServer(string projId)
    {
        JObject reply = TestUser.Post("Editor/GetProjects", new JObject { { "user_id", User.Instance.ID } });
        return reply["data"]["projects"].Cast<JObject>().FirstOrDefault(p => (string)p["proj_id"] == projId);
    }

    /// <summary>
    /// The alarm popup open now (PopupView's ordinary popup), or null.
    /// </summary>
    public static AlarmPopup Alarm()
    {
        object popupView = typeof(PopupView).GetProperty("Instance", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        AlarmPopup alarm = typeof(PopupView).GetField("currectPopup", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(popupView) as AlarmPopup;
        return alarm != null ? alarm : null;
    }

    public static void AssertAlarm(string term)
    {
        TestHost.RunUntil(() => Alarm() != null);
        Assert.Equal(LocalizationManager.GetTranslation(term, false), Alarm().contentText.text);
    }

    /// <summary>
    /// Puts the state machine in the home state holding this view, as HomeState.StateInit leaves
    /// it with the prefab; gives back the state it replaced, for Leave.
    /// </summary>
    public static StateBase EnterHomeState(HomeView view)
    {
        StateMachine machine = Machine();
        StateBase before = machine.nowState;
        HomeState home = new HomeState(machine);
        typeof(HomeState).GetField("view", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(home, view);
        machine.nowState = home;
        // The edit page itself is not opened here (the editor's own tests build it): a prefab
        // another test handed in is taken back until Leave.
        editPage = Resources.Load<GameObject>(EditPagePath);
        Resources.SetPrefab(EditPagePath, null);
        return before;
    }

    private const string EditPagePath = "Page/EditPage/EditPage";
    private static GameObject editPage;

    private static StateMachine Machine()
    {
        return (StateMachine)typeof(MainMono).GetField("stateMachine", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(MainMono.Instance);
    }

    /// <summary>
    /// Puts back the state EnterHomeState replaced, before the new state's page is made.
    /// </summary>
    public static void Leave(StateBase before)
    {
        StateMachine machine = Machine();
        // A job that stopped before the editor leaves the home state and its page as they were.
        if (machine.nowState is HomeState)
        {
            machine.nowState.StateDispose();
        }
        machine.nowState = before;
        typeof(StateMachine).GetField("isInit", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(machine, true);
        Resources.SetPrefab(EditPagePath, editPage);
        ClosePopups();
    }

    public static ProjectItem Card(HomeView view, string name)
    {
        return view.fileBrowserViewer.publishItems.Concat(view.fileBrowserViewer.unpublishItems).First(i => i.projectData.proj_name == name);
    }

    public static ProjectData Stored(string projId)
    {
        return (ProjectData)DataStorage.Instance.ProjectData.GetDataById(projId);
    }
}

public class HomeTests : ProgramTest
{
    [Fact]
    public void OpeningTheHomePageLoadsAdsTutorialsResourcesAndProjectsAndMarksProjectsOverTheQuotaExpired()
    {
        TestUser.SignIn("home");
        // The free plan saves 3 projects: of 4, the oldest is over the quota.
        foreach (string name in new[] { "p1", "p2", "p3", "p4" })
        {
            HomePage.AddProject(name);
        }
        HomeView view = HomePage.Open();
        try
        {
            FileBrowserViewer browser = view.fileBrowserViewer;
            Assert.Equal(4, browser.unpublishItems.Count);
            Assert.Equal("4", browser.totleProjs.text);
            Assert.Equal("0/1", view.uploadVolum.text);
            Assert.True(HomePage.Card(view, "p1").projectData.isExpired);
            Assert.False(HomePage.Card(view, "p1").editBtn.interactable);
            Assert.All(new[] { "p2", "p3", "p4" }, n => Assert.False(HomePage.Card(view, n).projectData.isExpired));
            Assert.Equal(4, view.recentProjectRoot.Cast<Transform>().Count());

            Assert.True(view.advertismentViewer.toggleRoot.childCount > 1);
            TestHost.RunUntil(() => view.tutorialViewer.tutorialRoot.childCount > 1);
            Assert.Contains(DataStorage.Instance.UserResourceData.GetAllData(), r => ((ResourceData)r).resource_type == "InBuilt");
            Assert.NotEmpty(DataStorage.Instance.SortData.GetAllData());
            Assert.NotEmpty(DataStorage.Instance.TemplateProjectData.GetAllData());
            Assert.True(MaterialManager.Instance.isInit);
        }
        finally
        {
            HomePage.Close(view);
        }
    }

    [Fact]
    public void AdsTutorialsAndCommunityLinksOpenTheirPagesAndReloadInANewLanguage()
    {
        TestUser.SignIn("browse");
        HomeView view = HomePage.Open();
        string language = LocalizationManager.CurrentLanguage;
        try
        {
            string server = TestHost.Server.BaseUrl;
            AdvertismentViewer ads = view.advertismentViewer;
            ads.currentBtn.onClick.Invoke();
            Assert.Equal(server + "/news/text-to-model", Application.LastOpenedUrl);
            ads.NextPage();
            ads.currentBtn.onClick.Invoke();
            Assert.Equal(server + "/news/materials", Application.LastOpenedUrl);

            TestHost.RunUntil(() => view.tutorialViewer.tutorialRoot.GetComponentsInChildren<TutorialCatagoryItem>().Length == 2);
            TutorialCatagoryItem category = view.tutorialViewer.tutorialRoot.GetComponentsInChildren<TutorialCatagoryItem>()[0];
            category.moreBtn.onClick.Invoke();
            Assert.Equal(server + "/learn/getting-started", Application.LastOpenedUrl);
            TutorialLessonItem[] lessons = category.lessonRoot.GetComponentsInChildren<TutorialLessonItem>();
            Assert.Equal(2, lessons.Length);
            lessons[1].link.onClick.Invoke();
            Assert.Equal(server + "/learn/image-targets", Application.LastOpenedUrl);
            view.youtubeBtn.onClick.Invoke();
            Assert.Equal("https://www.youtube.com/@examplechannel", Application.LastOpenedUrl);

            // A new language reloads both lists in place of the old ones.
            Toggle[] oldToggles = ads.toggleRoot.GetComponentsInChildren<Toggle>();
            LocalizationManager.CurrentLanguage = language == "English" ? "Chinese (Traditional)" : "English";
            TestHost.RunUntil(() => oldToggles.All(t => t == null) && ads.toggleRoot.GetComponentsInChildren<Toggle>().Length == 2);
            TestHost.RunUntil(() => view.tutorialViewer.tutorialRoot.GetComponentsInChildren<TutorialCatagoryItem>().Length == 2 && category == null);
        }
        finally
        {
            LocalizationManager.CurrentLanguage = language;
            HomePage.Close(view);
        }
    }

    [Fact]
    public void SwitchingTabsChecksTheSessionAndShowsThePageItRemembers()
    {
        TestUser user = TestUser.SignIn("tabs");
        HomeView view = HomePage.Open();
        try
        {
            view.tutorialToggle.isOn = true;
            TestHost.RunUntil(() => view.tutorialRoot.activeSelf);
            Assert.False(view.recentRoot.activeSelf);
            Assert.Equal(1, SettingData.mainpageTab);

            // A session ended elsewhere stops the switch and asks to retry.
            LoginAnswer(user);
            view.filebrowserToggle.isOn = true;
            HomePage.AssertAlarm("Msg/SessionFaild");
            Assert.False(view.filebrowserRoot.activeSelf);
            Assert.Equal(1, SettingData.mainpageTab);
        }
        finally
        {
            HomePage.Close(view);
        }
    }

    private static UserInfoPopup OpenUserInfo(HomeView view)
    {
        HomePage.SetUserInfoPrefabs();
        UserInfoPopup[] before = UnityEngine.Object.FindObjectsOfType<UserInfoPopup>();
        view.userInfoRoot.userInfoBtn.onClick.Invoke();
        return UnityEngine.Object.FindObjectsOfType<UserInfoPopup>().Except(before).Single();
    }

    private static JObject LoginAnswer(TestUser user)
    {
        return TestUser.Post("login", new JObject { { "client", "editor" }, { "user_id", user.Account }, { "password", user.Password }, { "forced_login", true } })["data"] as JObject;
    }

    [Fact]
    public void SavingTheUserInfoPopupUpdatesTheProfileAndRefusesABadDomain()
    {
        TestUser user = TestUser.SignIn("info");
        HomeView view = HomePage.Open();
        try
        {
            UserInfoPopup popup = OpenUserInfo(view);
            Assert.Equal(user.Account, popup.accountInputField.text);
            popup.nameInputField.text = "Ada";
            popup.accountInputField.text = user.Account + "-ada";
            popup.locationDropDown.value = popup.countryData.FindIndex(c => c.id == "JP");
            popup.domainInputField.text = "bad domain!";
            popup.okBtn.onClick.Invoke();
            HomePage.AssertAlarm("Msg/Networking/ErrorRequestResultFalse");

            popup.domainInputField.text = "example.com";
            popup.okBtn.onClick.Invoke();
            TestHost.RunUntil(() => view.userInfoRoot.userName.text == "Ada");
            Assert.Equal(user.Account + "-ada", view.userInfoRoot.userID.text);
            JObject saved = LoginAnswer(user);
            Assert.Equal("Ada", (string)saved["name"]);
            Assert.Equal(user.Account + "-ada", (string)saved["shared_id"]);
            Assert.Equal("JP", (string)saved["home_country"]);
            Assert.Equal("example.com", (string)saved["editor_config"]["web_domain"][0]);
            Assert.False((bool)saved["update_shared_id"]);
        }
        finally
        {
            HomePage.Close(view);
        }
    }

    [Fact]
    public void UploadingAHeadPictureStoresItAndShowsItOnTheHomePage()
    {
        TestUser user = TestUser.SignIn("head");
        HomeView view = HomePage.Open();
        string picture = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "vv-head-" + Guid.NewGuid().ToString("N") + ".png");
        // Not square: scaled to cover the 512 x 512 limit and cut to it.
        System.IO.File.WriteAllBytes(picture, new Texture2D(40, 30).EncodeToPNG());
        try
        {
            UserInfoPopup popup = OpenUserInfo(view);
            Texture before = view.coverRawImage.texture;
            SFB.StandaloneFileBrowser.AnswerNextPanelWith(picture);
            popup.uploadHeadPicBtn.onClick.Invoke();
            TestHost.RunUntil(() => view.coverRawImage.texture != before);
            Assert.Same(view.coverRawImage.texture, popup.coverRawImage.texture);
            string headPic = (string)LoginAnswer(user)["head_pic"];
            Assert.Contains("/Users/" + user.Account + "/HeadPic/", headPic);
            Assert.Equal(User.Instance.userData.head_pic, headPic);
            Texture2D stored = new Texture2D(2, 2);
            Assert.True(stored.LoadImage(HomePage.GetFile(headPic)));
            Assert.Equal(new[] { 512, 512 }, new[] { stored.width, stored.height });
        }
        finally
        {
            HomePage.Close(view);
            System.IO.File.Delete(picture);
        }
    }

    [Fact]
    public void DeletingTheAccountNeedsItsPassword()
    {
        TestUser user = TestUser.SignIn("gone");
        HomeView view = HomePage.Open();
        try
        {
            UserInfoPopup popup = OpenUserInfo(view);
            popup.deleteAccountBtn.onClick.Invoke();
            HomePage.Alarm().firstBtn.onClick.Invoke();
            DeleteAccountPopup delete = UnityEngine.Object.FindObjectsOfType<DeleteAccountPopup>().Single();
            delete.passwordInputField.text = "wrong";
            delete.confirmBtn.onClick.Invoke();
            Assert.True(delete.errorMsg.activeSelf);
            Assert.True((bool)TestUser.Post("is_user_id_regied", new JObject { { "user_id", user.Account } })["data"]["result"]);

            delete.passwordInputField.text = user.Password;
            Assert.False(delete.errorMsg.activeSelf);
            delete.confirmBtn.onClick.Invoke();
            TestHost.RunUntil(() => delete == null);
            Assert.False((bool)TestUser.Post("is_user_id_regied", new JObject { { "user_id", user.Account } })["data"]["result"]);
        }
        finally
        {
            HomePage.Close(view);
        }
    }
}
