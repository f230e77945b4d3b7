/*
 * These tests drive the program's startup and shutdown through a test host. InitPage registers the
 * init page and update popup prefabs once, under a hidden holder that outlives scene loads.
 * Started() then opens the init state's page if no state has one yet, and closes any popup, so
 * every test begins from the same point. The tests share MainMono.Instance, the preference file
 * and the host's mail and log store, so each puts back in finally blocks what it changes. QuitIn
 * swaps MainMono's private state machine by reflection and restores it before any later frame
 * runs.
 */
using System.IO;
using System.Linq;
using System.Text;
using Garmetor.Data;
using I2.Loc;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The start page and the update popup as their prefabs give them. The host loads the main scene
/// before any test can hand these in, so its first InitState found no page; Started() hands them
/// in and lets that state open its page, as it would have with the prefab there.
/// </summary>
public static class InitPage
{
    /// <summary>
    /// Parent of the prefab instances; once set, SetPrefabs returns at once, so the prefabs are
    /// registered only once per run.
    /// </summary>
    private static GameObject holder;

    public static void SetPrefabs()
    {
        if (holder != null)
            return;
        holder = new GameObject("InitPagePrefabs");
        // The holder is inactive before children are added, so every prefab instance under it
        // stays inactive in the hierarchy.
        holder.SetActive(false);
        // The holder survives scene loads, so the registered prefabs stay in place when tests open
        // and close scenes.
        Object.DontDestroyOnLoad(holder);
        HomePage.SetPopupPrefabs();
        var init = HomePage.Child<InitView>(holder.transform);
        Resources.SetPrefab("Page/InitPage/InitPage", init.gameObject);
        var popup = HomePage.Child<UpdateVersionPopup>(holder.transform);
        // Localize components are added here because WaitForPopup and Label read the buttons'
        // Localize terms.
        popup.titleText.gameObject.AddComponent<Localize>();
        popup.versionText.gameObject.AddComponent<LocalizationParamsManager>();
        foreach (var button in new[] { popup.okBtn, popup.cancelBtn })
            HomePage.Child<Text>(button.transform).gameObject.AddComponent<Localize>();
        // NewPopup passes this same path to CreateView.
        Resources.SetPrefab("Popup/UpdateVersionPopup", popup.gameObject);
        LoginPage.SetPrefab();
    }

    /// <summary>
    /// The program past its start: the prefabs handed in and the first state's page open.
    /// </summary>
    public static void Started()
    {
        SetPrefabs();
        // A null state means no state has opened its page yet; only then is the init page opened
        // and its popup awaited, so later calls never reopen it.
        if (MainMono.Instance.currentState == null)
        {
            MainMono.Instance.ChangeToInitPage();
            WaitForPopup();
        }
        // Closes any popup left open by this call or an earlier test.
        ClosePopups();
    }

    public static void ClosePopups()
    {
        foreach (var popup in Object.FindObjectsOfType<UpdateVersionPopup>())
            popup.Dispose();
        // One frame runs so the disposals have taken effect before anyone looks for popups again.
        FramePump.RunFrame();
    }

    /// <summary>
    /// The next update popup the program opens (any one already open is closed first).
    /// </summary>
    public static UpdateVersionPopup WaitForPopup()
    {
        // Assigned inside the condition so the popup that satisfied it is the one returned.
        UpdateVersionPopup popup = null;
        // The popup is made once both answers are in, on the thread the answer came on; it is
        // set up once its cancel button is labelled.
        TestHost.RunUntil(() => (popup = Object.FindObjectOfType<UpdateVersionPopup>()) != null
            && !string.IsNullOrEmpty(popup.cancelBtn.GetComponentInChildren<Localize>().Term));
        return popup;
    }
}

public class StartupTests : ProgramTest
{
    [Fact]
    public void TheMainSceneStartsTheStateMachineInTheInitState()
    {
        TestHost.RunUntil(() => MainMono.Instance != null);
        Assert.NotNull(UICreator.Instance);
        // The first state the machine loaded (later tests move it on).
        string log = LogFile.Instance.ReadLogFile();
        // The first occurrence of the marker is the first state loaded, and later entries don't
        // matter. If the marker is absent, IndexOf gives -1 and Substring throws.
        Assert.StartsWith("載入場景: InitState", log.Substring(log.IndexOf("載入場景: ")));
    }

    [Fact]
    public void TheInitPageAppliesTheSavedPreferencesAndOffersContinueWhenNoUpdateIsNeeded()
    {
        InitPage.Started();
        // The Fast quality type is expected to map to quality level 1 in the assertion below.
        var saved = new JObject
        {
            { "language_type", (int)PreferenceType.LanguageType.Chinese_TW },
            { "theme_type", 0 },
            { "generate_position_type", (int)PreferenceType.GeneratePositionType.Center },
            { "axis_type", (int)PreferenceType.AxisType.Advence },
            { "vr_mode_type", (int)PreferenceType.VrModeType.TPView },
            { "send_log", (int)PreferenceType.SendLog.Disable },
            { "quallity_type", (int)PreferenceType.QuallityType.Fast },
            { "aspect_ratio_type", 0 },
            { "resolution_type", 0 },
            { "screen_mode_type", 1 }
        };
        // The directory may not exist on a fresh machine, and WriteAllText would throw.
        Directory.CreateDirectory(Path.GetDirectoryName(SettingData.PREFERENCE_DATA_PATH));
        File.WriteAllText(SettingData.PREFERENCE_DATA_PATH, saved.ToString());
        try
        {
            // The page opened by Started read the old preferences, so it is closed and the init
            // page reopened to read this file.
            InitPage.ClosePopups();
            MainMono.Instance.ChangeToInitPage();
            var popup = InitPage.WaitForPopup();

            Assert.Equal("Chinese (Traditional)", LocalizationManager.CurrentLanguage);
            Assert.False(HyperComment.Instance.objectProjector);
            Assert.True(HyperComment.Instance.activePlainPositionHandle);
            Assert.True(HyperComment.Instance.simulateCamera);
            Assert.False(LogFile.Instance.autoSendLog);
            Assert.Equal(1, QualitySettings.GetQualityLevel());

            // The client is 3.5.4.0, the newest release: no update, the notes of that release.
            Assert.Contains("使用者材質", popup.contentText.text);
            // With no update the ok button is hidden, and cancel moves on to LoginState.
            Assert.False(popup.okBtn.gameObject.activeSelf);
            popup.cancelBtn.onClick.Invoke();
            TestHost.RunUntil(() => MainMono.Instance.currentState is LoginState);
        }
        finally
        {
            File.Delete(SettingData.PREFERENCE_DATA_PATH);
            // Setting English and having InitModel update the preferences undoes the loaded
            // settings; the second Delete removes whatever that call leaves at the path.
            LocalizationManager.CurrentLanguage = "English";
            new InitModel().UpdatePreference();
            File.Delete(SettingData.PREFERENCE_DATA_PATH);
        }
    }

    private static UpdateVersionPopup NewPopup(JObject release, string needUpdate)
    {
        InitPage.Started();
        // The copy constructor deep-copies release, so each popup gets its own need_update and the
        // shared object is never changed.
        var data = new JObject(release) { ["need_update"] = needUpdate };
        // With the as cast, a view of another type gives null and Setup throws.
        var popup = UICreator.Instance.CreateView("Popup/UpdateVersionPopup", ViewLayer.PopupLayer, true) as UpdateVersionPopup;
        popup.Setup(data);
        return popup;
    }

    private static string Label(Button button)
    {
        return button.GetComponentInChildren<Localize>().Term;
    }

    [Fact]
    public void TheUpdatePopupOffersUpdateOrExitByTheServersVerdict()
    {
        InitPage.Started();
        // Asks about an older client version, so the answer carries that release's notes.
        var release = TestHost.Await(new InitModel().CheckWhatsNew("3.5.3.0"));
        Assert.Equal("Bug fixes.", release["whats_new"].ToString());

        // Force shows ok with an Exit cancel; maintain hides ok and still exits; recommend shows
        // ok and lets the user continue.
        var force = NewPopup(release, "force_update");
        Assert.True(force.okBtn.gameObject.activeSelf);
        Assert.Equal("Generic/ButtonExit", Label(force.cancelBtn));
        var maintain = NewPopup(release, "maintain");
        Assert.False(maintain.okBtn.gameObject.activeSelf);
        Assert.Equal("Generic/ButtonExit", Label(maintain.cancelBtn));
        var recommend = NewPopup(release, "recommend_update");
        Assert.True(recommend.okBtn.gameObject.activeSelf);
        Assert.Equal("Generic/ButtonContinue", Label(recommend.cancelBtn));
        InitPage.ClosePopups();
    }

    [Fact]
    public void UpdateDownloadsTheInstallerAndRunsTheInstallScriptOnIt()
    {
        InitPage.Started();
        var release = TestHost.Await(new InitModel().CheckWhatsNew("3.5.3.0"));
        // The project's install script puts the installer it is given into Installed.
        string installed = Path.Combine(Application.temporaryCachePath, "Installed", "Valvovex-3.5.3.0.pkg");

        var popup = NewPopup(release, "recommend_update");
        popup.okBtn.onClick.Invoke();
        // The click disables the ok button at once, before the download finishes.
        Assert.False(popup.okBtn.interactable);
        // The file can exist before its contents are written, so the wait also needs it non-empty.
        TestHost.RunUntil(() => File.Exists(installed) && File.ReadAllText(installed) != "");
        // The installed file must match the server's stored copy byte for byte.
        Assert.Equal(File.ReadAllBytes(TestHost.Server.StoragePath("sample-bucket", "Catalogue/Valvovex-3.5.3.0.pkg")), File.ReadAllBytes(installed));
        Assert.Equal(1f, popup.progressBar.value);
        Assert.True(popup.progressLabel.activeSelf);
        InitPage.ClosePopups();
    }

    /// <summary>
    /// The log attached to the mail, decoded.
    /// </summary>
    private static string AttachedLog(string mail)
    {
        // From the LogFile part header, the blank line ending the part's headers is found, and the
        // +4 skips its two CRLFs. For example, a blank line at 150 gives start 154. The body runs
        // to the next boundary line.
        int start = mail.IndexOf("\r\n\r\n", mail.IndexOf("name=LogFile")) + 4;
        int end = mail.IndexOf("\r\n--", start);
        // Line breaks are stripped because the base64 body is wrapped.
        return Encoding.UTF8.GetString(System.Convert.FromBase64String(mail.Substring(start, end - start).Replace("\r\n", "")));
    }

    [Fact]
    public void AnErrorIsMailedOnceWhenSendLogIsOnAndOnConfirmInDebugMode()
    {
        InitPage.Started();
        bool debugMode = HyperComment.Instance.debugMode;
        try
        {
            // Debug mode is off so the error is sent without asking.
            HyperComment.Instance.debugMode = false;
            LogFile.Instance.autoSendLog = true;
            int before = TestHost.Server.ReceivedMail().Count;
            Debug.LogError("first failure");
            TestHost.RunUntil(() => TestHost.Server.ReceivedMail().Count == before + 1);
            // Sending turns autoSendLog off, which is why only the first error goes.
            Assert.False(LogFile.Instance.autoSendLog);
            Assert.Contains("first failure", AttachedLog(TestHost.Server.ReceivedMail().Last()));

            // Only the first error after the preference is set is sent.
            Debug.LogError("second failure");
            // A fixed half-second wait; the count check can only show that no mail came within it.
            var end = System.DateTime.UtcNow.AddSeconds(0.5);
            TestHost.RunUntil(() => System.DateTime.UtcNow > end);
            Assert.Equal(before + 1, TestHost.Server.ReceivedMail().Count);

            // In debug mode each error asks first; OK sends it under the loading bar, which goes
            // once it is sent.
            HyperComment.Instance.debugMode = true;
            Debug.LogError("third failure");
            TestUser.WaitForAlarm("系統發生未預期之錯誤\n請點選確定協助傳送錯誤訊息並關閉，或取消繼續使用").firstBtn.onClick.Invoke();
            Assert.NotNull(Object.FindObjectOfType<LoadingPopup>());
            TestHost.RunUntil(() => TestHost.Server.ReceivedMail().Count == before + 2);
            Assert.Contains("third failure", AttachedLog(TestHost.Server.ReceivedMail().Last()));
            TestHost.RunUntil(() => Object.FindObjectOfType<LoadingPopup>() == null);
        }
        finally
        {
            // Restores the debug mode the test found.
            HyperComment.Instance.debugMode = debugMode;
        }
    }

    /// <summary>
    /// Both private fields are read by name; if a name doesn't match, GetField gives null and
    /// GetValue throws.
    /// </summary>
    private static readonly System.Reflection.FieldInfo Machine = typeof(MainMono).GetField("stateMachine", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
    private static readonly System.Reflection.FieldInfo ConfirmQuit = typeof(MainMono).GetField("confirmQuit", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

    private static bool SessionValid(TestUser user, string key)
    {
        return (bool)TestHost.Await(APISender.Instance.IsSessionValid(user.Account, key))["data"]["result"];
    }

    /// <summary>
    /// Closes the window (Application.Quit asks wantsToQuit) while the program is in the given
    /// state; the state machine the test found is put back before any frame runs.
    /// </summary>
    private static bool QuitIn<T>(System.Func<StateMachine, T> state) where T : StateBase
    {
        var saved = Machine.GetValue(MainMono.Instance);
        var machine = new StateMachine();
        machine.SetState(state(machine), StateMachine.State.HomeState);
        Machine.SetValue(MainMono.Instance, machine);
        // A zero-length frame lets the swapped machine be in place before the quit.
        FramePump.Run(0);
        try
        {
            Application.Quit();
            // True means the quit went through rather than being held back.
            return FramePump.QuitRequested;
        }
        finally
        {
            Machine.SetValue(MainMono.Instance, saved);
            // Clears confirmQuit so no quit confirmation carries into later tests.
            ConfirmQuit.SetValue(MainMono.Instance, false);
            FramePump.Run(0);
        }
    }

    [Fact]
    public void ClosingTheWindowOutsideTheEditorLogsOutOnlyAfterLogin()
    {
        InitPage.Started();
        var user = TestUser.SignIn("quit");
        string key = Session.GetSessionKey();
        // In LoginState the quit goes through and the session stays valid.
        Assert.True(QuitIn(m => new LoginState(m)));
        Assert.True(SessionValid(user, key));

        // After login the quit also goes through, but the session is ended.
        Assert.True(QuitIn(m => new HomeState(m)));
        TestHost.RunUntil(() => !SessionValid(user, key));
        var record = JObject.Parse(ValvovexEncryption.DecrypContentFromFile(SettingData.LOGIN_DATA_PATH));
        Assert.Equal(user.Account, (string)record["account"]);
        // The stored login record keeps the account and drops the session key.
        Assert.Null(record["session_key"]);
    }

    [Fact]
    public void ClosingTheEditorAsksFirstAndReportsTheSavedProjectsUse()
    {
        var user = TestUser.SignIn("quitedit");
        TestHost.Await(MaterialManager.Instance.SetUp());
        string key = Session.GetSessionKey();
        var project = DataHelper.Instance.GetNewProjectData("ar_slam");
        project.proj_id = "quit-" + user.Account;
        var editor = EditorScene.Open(project);
        try
        {
            FramePump.Run(0);
            // A saved project with 42.7 seconds on its timer is expected to be logged with a
            // duration of 42.
            editor.hasSaved = true;
            editor.lastSaveTimer = 42.7f;
            Engine.EngineStatus.currentProjectData.scenes[0].objs.Add(new ObjectData { res_id = "WebView", typeAttr = new JObject { { "url", "https://example.com/page" } } });
            Application.Quit();
            // In the editor, the first quit is held back until the user confirms.
            Assert.False(FramePump.QuitRequested);
            // Gives the last log entry of the given kind for this project, or null if that kind is
            // absent or has no entry for it.
            JObject Log(string kind) => (TestHost.Server.Store.Logs[kind] as JArray)?.Cast<JObject>().LastOrDefault(l => (string)l["proj_id"] == project.proj_id);
            TestHost.RunUntil(() => Log("project_log") != null && Log("analytics") != null);
            Assert.Equal(42, (int)Log("project_log")["duration_time"]);
            Assert.Equal("https://example.com/page", (string)Log("analytics")["proj_data"]["scenes"][0]["objs"][0]["url"]);
            // The logs go out before confirmation, while the session is still valid.
            Assert.True(SessionValid(user, key));

            // Confirming lets the quit through, and the session then ends.
            TestUser.WaitForAlarm(LocalizeTableEditor.QuitConfirm).firstBtn.onClick.Invoke();
            Assert.True(FramePump.QuitRequested);
            TestHost.RunUntil(() => !SessionValid(user, key));
        }
        finally
        {
            // Clears the quit confirmation and runs a frame before the editor scene is closed.
            ConfirmQuit.SetValue(MainMono.Instance, false);
            FramePump.Run(0);
            EditorScene.Close();
        }
    }
}
