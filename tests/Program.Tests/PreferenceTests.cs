/*
 * Exercises the preferences popup through the widgets a user touches. The popup is opened from a
 * freshly built menu bar, and each dropdown or toggle change is applied at once and written to the
 * file at PREFERENCE_DATA_PATH, which a reopened popup reads back. The tests share that file and
 * settings global to the run (language, theme, quality, screen, HyperComment flags), so the first
 * three delete the file in finally and restore what they changed. Others cover an unreadable file,
 * theme recolouring of mapped images, the tips hint's server flag, the About and forum links, and
 * the VR mode lock while a project is open.
 */
using System.IO;
using System.Linq;
using Garmetor.Data;
using I2.Loc;
using Newtonsoft.Json.Linq;
using UBlockly;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Section 13 of the jobs: the preferences popup (PreferencePopup → PreferenceMediator →
/// PreferenceModel), the tips hint and the About and forum links.
/// </summary>
public class PreferenceTests : ProgramTest
{
    /// <summary>
    /// Static, so the popup prefabs are built once per run.
    /// </summary>
    static bool prefabsSet;

    // The popups' prefabs: the preferences popup with each dropdown and its choices, and the About
    // popup.
    static void SetPrefabs()
    {
        // HomePage's popup prefabs are set on every call, before the flag is checked.
        HomePage.SetPopupPrefabs();
        if (prefabsSet)
        {
            return;
        }
        prefabsSet = true;
        var popup = TestHost.Prefab<PreferencePopup>("Popup/PreferencePopup");
        // The option lists give the choices by index as the tests use them; for example, theme 3
        // is Dark and Center is generate position 1.
        popup.languageDropDown = Choices(popup, "language", "English", "繁體中文", "简体中文");
        popup.themeDropDown = Choices(popup, "theme", "Standard", "Blue", "Pink", "Dark");
        popup.generatePositionDropDown = Choices(popup, "generatePosition", "Free", "Center");
        popup.axisDropDown = Choices(popup, "axis", "Basic", "Advanced");
        popup.vrModeDropDown = Choices(popup, "vrMode", "First person", "Third person");
        popup.quallityDropDown = Choices(popup, "quality", "Fantastic", "Good", "Fast");
        // No choices are given here: the popup fills the resolution list itself, as the first test
        // checks.
        popup.resolutionDropDown = Choices(popup, "resolution");
        popup.screenModeDropDown = Choices(popup, "screenMode", "Full screen", "Window");
        TestHost.Prefab<AboutValvovex>("Popup/AboutValvovex");
    }

    // The edit page's menu bar, set up as its head panel does.
    static MenuBar MenuBar()
    {
        var bar = new GameObject("MenuBar", typeof(RectTransform)).AddComponent<MenuBar>();
        MainScene.FillWidgets(bar);
        bar.OnRelease = () => { };
        bar.Setup();
        return bar;
    }

    static PreferencePopup OpenPreferences()
    {
        SetPrefabs();
        var bar = MenuBar();
        bar.preferenceBtn.onClick.Invoke();
        // The bar is needed only for the click and is destroyed once the popup is open.
        Object.Destroy(bar.gameObject);
        return Object.FindObjectsOfType<PreferencePopup>().Single(p => p.gameObject.activeInHierarchy);
    }

    static DropDownExtension Choices(Component parent, string name, params string[] options)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent.transform);
        var dropdown = go.AddComponent<DropDownExtension>();
        dropdown.options = options.Select(o => new Dropdown.OptionData(o)).ToList();
        return dropdown;
    }

    static JObject SavedFile()
    {
        // Parsed on each call, so it reflects the file as last written.
        return JObject.Parse(File.ReadAllText(SettingData.PREFERENCE_DATA_PATH));
    }

    [Fact]
    public void ChangingPreferencesAppliesEachAndSavesItForTheNextOpening()
    {
        TestUser.SignIn("pref");
        // Removing the file makes the popup start from its defaults.
        if (File.Exists(SettingData.PREFERENCE_DATA_PATH))
        {
            File.Delete(SettingData.PREFERENCE_DATA_PATH);
        }
        // Each setting the popup can change is recorded here and put back in finally.
        string language = LocalizationManager.CurrentLanguage;
        int quality = QualitySettings.GetQualityLevel();
        bool projector = HyperComment.Instance.objectProjector;
        bool planeHandle = HyperComment.Instance.activePlainPositionHandle;
        bool simulate = HyperComment.Instance.simulateCamera;
        int width = Screen.width, height = Screen.height;
        bool fullScreen = Screen.fullScreen;
        try
        {
            var popup = OpenPreferences();
            // A new file holds the defaults, and the resolution list is the table of the screen's
            // aspect ratio with "Free" first.
            Assert.Equal(1, (int)SavedFile()["quallity_type"]);
            // Free is index 0 and the sizes follow from largest down, so index 4 is 1280 X 720.
            Assert.Equal(new[] { "Free", "2560 X 1440", "2048 X 1152", "1680 X 945", "1280 X 720", "1152 X 648" },
                popup.resolutionDropDown.options.Select(o => o.text).ToArray());
            Assert.Equal(1, popup.quallityDropDown.value);
            Assert.True(popup.sendLogToggle.isOn);

            // Counted before the language change, which is expected to load more online resources.
            int online = DataStorage.Instance.OnlineResource.GetAllData().Count;
            popup.languageDropDown.value = 1;
            // Waits for the new language and for the loading popup to be gone.
            TestHost.RunUntil(() => LocalizationManager.CurrentLanguage == "Chinese (Traditional)" && Object.FindObjectOfType<LoadingPopup>() == null);
            Assert.Equal(I18n.Loc.cht, I18n.CurrentLoc);
            Assert.True(DataStorage.Instance.OnlineResource.GetAllData().Count > online);
            popup.themeDropDown.value = 3;
            Assert.Equal(Theme.Mode.Dark, Theme.ThemeMode);
            popup.generatePositionDropDown.value = 1;
            Assert.False(HyperComment.Instance.objectProjector);
            popup.axisDropDown.value = 1;
            Assert.True(HyperComment.Instance.activePlainPositionHandle);
            popup.vrModeDropDown.value = 1;
            Assert.True(HyperComment.Instance.simulateCamera);
            popup.sendLogToggle.isOn = false;
            Assert.False(LogFile.Instance.autoSendLog);
            popup.quallityDropDown.value = 2;
            // Quality choice 2 gives Unity's quality level 1: the dropdown index is not the level
            // itself.
            Assert.Equal(1, QualitySettings.GetQualityLevel());
            popup.resolutionDropDown.value = 4;
            // Index 4 is 1280 X 720, and picking a fixed resolution also leaves full screen.
            Assert.Equal(new[] { 1280, 720 }, new[] { Screen.width, Screen.height });
            Assert.False(Screen.fullScreen);
            popup.screenModeDropDown.value = 0;
            Assert.True(Screen.fullScreen);

            popup.okBtn.onClick.Invoke();
            // Unity's == on a destroyed object is true, so this waits until OK has closed the
            // popup.
            TestHost.RunUntil(() => popup == null);
            JObject saved = SavedFile();
            // One int per key, in the order the widgets were changed above.
            Assert.Equal(new[] { 1, 3, 1, 1, 1, 1, 2, 4, 0 }, new[] { "language_type", "theme_type", "generate_position_type",
                "axis_type", "vr_mode_type", "send_log", "quallity_type", "resolution_type", "screen_mode_type" }.Select(k => (int)saved[k]).ToArray());

            // Opened again, the popup shows what was saved.
            popup = OpenPreferences();
            // Eight dropdowns here; the send-log toggle is checked on its own below.
            Assert.Equal(new[] { 1, 3, 1, 1, 1, 2, 4, 0 }, new[] { popup.languageDropDown, popup.themeDropDown, popup.generatePositionDropDown,
                popup.axisDropDown, popup.vrModeDropDown, popup.quallityDropDown, popup.resolutionDropDown, popup.screenModeDropDown }.Select(d => d.value).ToArray());
            Assert.False(popup.sendLogToggle.isOn);
            popup.closeBtn.onClick.Invoke();
            TestHost.RunUntil(() => popup == null);
        }
        finally
        {
            File.Delete(SettingData.PREFERENCE_DATA_PATH);
            LocalizationManager.CurrentLanguage = language;
            // Language and theme go back to English and Standard rather than to values saved
            // before the test.
            I18n.ChangeLoc(I18n.Loc.en);
            Theme.Init(Theme.Mode.Standard);
            QualitySettings.SetQualityLevel(quality, true);
            HyperComment.Instance.objectProjector = projector;
            HyperComment.Instance.activePlainPositionHandle = planeHandle;
            HyperComment.Instance.simulateCamera = simulate;
            LogFile.Instance.autoSendLog = true;
            Screen.SetResolution(width, height, fullScreen);
        }
    }

    [Fact]
    public void AnUnreadablePreferenceFileGivesTheDefaultsAndTheNextChangeWritesItAnew()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(SettingData.PREFERENCE_DATA_PATH));
        // The JSON is cut off mid-object, so the file cannot be parsed.
        File.WriteAllText(SettingData.PREFERENCE_DATA_PATH, "{ \"theme_type\": ");
        FramePump.RunFrame();
        try
        {
            var popup = OpenPreferences();
            // Defaults: theme 0, quality 1 and screen mode 1.
            Assert.Equal(new[] { 0, 1, 1 }, new[] { popup.themeDropDown.value, popup.quallityDropDown.value, popup.screenModeDropDown.value });
            popup.themeDropDown.value = 2;
            Assert.Equal(Theme.Mode.Pink, Theme.ThemeMode);
            // The theme change rewrites the whole file, which keeps the default quality.
            Assert.Equal(2, (int)SavedFile()["theme_type"]);
            Assert.Equal(1, (int)SavedFile()["quallity_type"]);
            popup.cancelBtn.onClick.Invoke();
            TestHost.RunUntil(() => popup == null);
        }
        finally
        {
            File.Delete(SettingData.PREFERENCE_DATA_PATH);
            Theme.Init(Theme.Mode.Standard);
        }
    }

    static Image Mapped(ColorMap.ThemeColor slot, Color own)
    {
        // A standalone Image with its own colour, and a ColorMapper on the same object that
        // targets it for the given slot.
        var image = new GameObject(slot.ToString(), typeof(RectTransform)).AddComponent<Image>();
        image.color = own;
        var mapper = image.gameObject.AddComponent<ColorMapper>();
        mapper.targetImage = image;
        mapper.ColotType = slot;
        return image;
    }

    [Fact]
    public void AThemeChangeRecoloursTheMappedWidgetsButNotOneWhoseMapperIsGoneOrOneWithoutASlot()
    {
        Color own = new Color(0.2f, 0.4f, 0.6f);
        Image mapped = Mapped(ColorMap.ThemeColor.Black2, own), unmapped = Mapped(ColorMap.ThemeColor.Black2, own), plain = Mapped(ColorMap.ThemeColor.None, own);
        // The first frame lets the mappers start; the second lets Unity's deferred Destroy remove
        // the one mapper.
        FramePump.RunFrame();
        Object.Destroy(unmapped.GetComponent<ColorMapper>());
        FramePump.RunFrame();
        // Read after those frames, so any colour the mapper set before it was removed is included.
        Color standard = unmapped.color;
        try
        {
            var popup = OpenPreferences();
            popup.themeDropDown.value = 3;
            ColorUtility.TryParseHtmlString(ColorMap.Black2, out Color dark);
            // Dark recolours only the image with a live mapper and a slot. NotEqual ensures the
            // unmapped check would catch a recolour.
            Assert.Equal(new[] { dark, standard, own }, new[] { mapped.color, unmapped.color, plain.color });
            Assert.NotEqual(standard, dark);
            popup.cancelBtn.onClick.Invoke();
            TestHost.RunUntil(() => popup == null);
        }
        finally
        {
            File.Delete(SettingData.PREFERENCE_DATA_PATH);
            Theme.Init(Theme.Mode.Standard);
            foreach (Image image in new[] { mapped, unmapped, plain })
            {
                Object.Destroy(image.gameObject);
            }
        }
    }

    // The server's record of the user's editor config, as a login on another device reads it.
    static JToken ServerConfig(TestUser user)
    {
        var login = TestUser.Post("login", new JObject { { "client", "editor" }, { "user_id", user.Account }, { "password", user.Password }, { "forced_login", true } });
        return login["data"]["editor_config"];
    }

    [Fact]
    public void ClosingTheTipsHintSavesThatTheUserHasSeenThem()
    {
        HomePage.SetPopupPrefabs();
        var user = TestUser.SignIn("hint");
        var holder = new GameObject("Utility", typeof(RectTransform));
        var hint = new GameObject("Hint", typeof(RectTransform));
        // Kept inactive until it is filled and given its key, so it wakes with both in place.
        hint.SetActive(false);
        hint.transform.SetParent(holder.transform);
        MainScene.FillWidgets(hint.AddComponent<Hint>());
        hint.GetComponent<Hint>().localizeKey = "Msg/Hint/DragToScene";
        hint.SetActive(true);
        FramePump.RunFrame();
        Assert.Equal("Msg/Hint/DragToScene", hint.GetComponent<Hint>().localize.Term);

        // NotEqual(true) accepts a missing or false show_tips before the hint is closed.
        Assert.NotEqual(true, (bool?)ServerConfig(user)["show_tips"]);
        hint.GetComponent<Hint>().closeBtn.onClick.Invoke();
        // Closing the hint is expected to remove the whole Utility holder.
        TestHost.RunUntil(() => holder == null);
        Assert.True((bool)ServerConfig(user)["show_tips"]);
    }

    [Fact]
    public void TheMenuOpensAboutWithTheLegalNoteAndTheForum()
    {
        SetPrefabs();
        TestUser.SignIn("about");
        var settings = (SettingData)DataStorage.Instance.SettingData.GetAllData()[0];
        var bar = MenuBar();
        bar.aboutBtn.onClick.Invoke();
        FramePump.RunFrame();
        var about = Object.FindObjectsOfType<AboutValvovex>().Single(a => a.gameObject.activeInHierarchy);
        Assert.Equal("Version 3.5.4.0", about.version.text);
        // Hot keys are off while About is open and come back on after it closes.
        Assert.False(HotKey.HotKeyReader.Instance.allowHotKey);
        about.OpenLink();
        Assert.Equal(settings.LEGAL_NOTE, Application.LastOpenedUrl);
        Assert.StartsWith(TestHost.Server.BaseUrl, settings.LEGAL_NOTE);
        about.CloseBtn.onClick.Invoke();
        // The popup is expected to be gone straight after the click.
        Assert.True(about == null);
        Assert.True(HotKey.HotKeyReader.Instance.allowHotKey);

        bar.helpForumBtn.onClick.Invoke();
        Assert.Equal(settings.FORUM_URL, Application.LastOpenedUrl);
        // The two URLs differ, so each check proves its own link.
        Assert.NotEqual(settings.LEGAL_NOTE, settings.FORUM_URL);
        Object.Destroy(bar.gameObject);
    }

    [Fact]
    public void TheVrModeCannotBeChangedWhileAProjectIsEdited()
    {
        TestUser.SignIn("prefvr");
        TestUser.LoadLibrary();
        SetPrefabs();
        bool simulate = HyperComment.Instance.simulateCamera;
        EditorScene.Open(DataHelper.Instance.GetNewProjectData("ar_slam"));
        try
        {
            var popup = OpenPreferences();
            int stored = popup.vrModeDropDown.value;
            // 1 - stored flips between the two modes, 0 and 1.
            popup.vrModeDropDown.value = 1 - stored;
            // The choice snaps back, and neither the camera flag nor the file changes while the
            // editor is open.
            Assert.Equal(stored, popup.vrModeDropDown.value);
            Assert.Equal(simulate, HyperComment.Instance.simulateCamera);
            Assert.Equal(stored, (int)SavedFile()["vr_mode_type"]);
            popup.closeBtn.onClick.Invoke();
        }
        finally
        {
            EditorScene.Close();
            HyperComment.Instance.simulateCamera = simulate;
        }
    }
}
