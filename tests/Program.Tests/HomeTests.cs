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
        // The transfer list's row, as its prefab holds it: the nine type icons and the tooltip of
        // its state.
        DownloadItem row = DownloadManagerController.Instance.downloadItem.GetComponent<DownloadItem>();
        if (row.iconSprites == null)
        {
            row.iconSprites = Enumerable.Range(0, 9).Select(i => Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero)).ToArray();
            GameObject tip = new GameObject("tooltip");
            tip.transform.SetParent(row.transform);
            row.localizeDynamicToolTip = tip.AddComponent<LocalizeDynamicToolTip>();
            row.localizeDynamicToolTip.tooltipChild = tip.AddComponent<Garmetor.UI.TooltipChild>();
        }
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
        info.saveQRCodeBtn = Child<SaveQRCodeBtn>(info.transform);
        foreach (Text text in new[] { info.expireDateText, info.proj_publish, info.targetNum, info.MPointNum })
        {
            text.gameObject.AddComponent<Localize>();
            text.gameObject.AddComponent<LocalizationParamsManager>();
        }
        DeleteAccountPopup delete = TestHost.Prefab<DeleteAccountPopup>("Popup/DeleteAccountPopup");
        delete.passwordInputField = Field(delete.transform);

        string tables = System.IO.Path.Combine(Application.streamingAssetsPath, "SettingData");
        System.IO.Directory.CreateDirectory(tables);
        System.IO.File.WriteAllText(System.IO.Path.Combine(tables, "JobTable.json"), "{\"Data\": [\"Teacher\", \"Student\", \"Engineer\"]}");
        System.IO.File.WriteAllText(System.IO.Path.Combine(tables, "CountryTable.json"),
            "{\"data\": [{\"iso\": \"TW\", \"printable_name\": \"Taiwan\"}, {\"iso\": \"JP\", \"printable_name\": \"Japan\"}, {\"iso\": \"FR\", \"printable_name\": \"France\"}]}");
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

public class HomeTests
{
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

}
