/*
 * Drives the editor's project settings through its real UI and checks the effects on the open
 * project, the engine state and what the test server stores. SetPrefabs builds the info popup and
 * the size popup once per process, adding star rows, sleeping row and column samples, categories
 * and two phone preset rows. SignIn and TestUser.Register set up a user with models, image targets
 * or saved custom sizes before a test opens the editor scene. Each test closes the scene in
 * finally, and the size test first leaves the 2D view, so the next test starts from the 3D editor.
 */
using System.Collections.Generic;
using System.Linq;
using Engine;
using Garmetor.Data;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Section 6 of the jobs, the project's settings: its info popup (name, description, category,
/// orientation, tracking image, memory page) and the screen sizes of the 2D layout.
/// </summary>
public class ProjectSettingTests : ProgramTest
{
    /// <summary>
    /// Set once the two prefabs are prepared; they stay prepared for every later test in the same
    /// process.
    /// </summary>
    static bool prefabsSet;

    /// <summary>
    /// The two popups' prefabs: the info popup with its star row and its memory page's row and
    /// column samples, the size popup with its preset rows and its custom row sample.
    /// </summary>
    static void SetPrefabs()
    {
        // The flag is raised before the prefabs are built, so a build that throws part way is not
        // tried again by later tests.
        if (prefabsSet)
        {
            return;
        }
        prefabsSet = true;
        ProjectInfoPopup info = TestHost.Prefab<ProjectInfoPopup>("Popup/ProjectInfoPopup");
        EditorScene.Fill(info);
        // Five inactive stars; the popup shows as many as the tracking image's score, which is 3
        // for Card and 2 for Poster in SignIn.
        for (int i = 0; i < 5; i++)
        {
            GameObject star = new GameObject("Star" + i, typeof(RectTransform));
            star.transform.SetParent(info.transform);
            star.SetActive(false);
            info.targetStars.Add(star);
        }
        // The chart's columns and the table's rows are copies of samples kept asleep.
        Object.DestroyImmediate(info.memoryItem);
        // Each table row is copied from this sample; Template puts a fresh one under the popup in
        // place of the destroyed prefab item.
        info.memoryItem = EditorScene.Template<ObjectMemoryItem>(info.transform);
        info.memoryColumnItem.AddComponent<Text>();
        // The column width of 40 fixes the chart's x values: the first column's centre is at 20
        // and the second's at 40 + 20 = 60, as the memory test checks.
        info.memoryColumnItem.GetComponent<RectTransform>().sizeDelta = new Vector2(40, 0);
        info.memoryColumnItem.SetActive(false);
        // The category list: none, then the categories the setting names.
        for (int i = 0; i < 19; i++)
        {
            info.categorySetting.categoryDropdown.options.Add(new Dropdown.OptionData("Category" + i));
        }

        PanelSizeSettingPopup sizes = TestHost.Prefab<PanelSizeSettingPopup>("Popup/PanelSizeSettingPopup");
        EditorScene.Fill(sizes);
        // Only these two phone presets exist, in this order, so phoneItem[0] is 16:9 and
        // phoneItem[1] is 9:20 in the size tests.
        foreach (var (option, keyword) in new[] { (ProjectData.Orientation.Type.Ratio16x9, "16:9 Phone"), (ProjectData.Orientation.Type.Ratio9x20, "9:20 Phone") })
        {
            PanelSizeOptionItem row = EditorScene.Template<PanelSizeOptionItem>(sizes.phoneContentRoot.transform).GetComponent<PanelSizeOptionItem>();
            row.gameObject.SetActive(true);
            row.option = option;
            row.keyword = keyword;
            // Each row points back to the popup so that clicking it can add its size through that
            // popup.
            row.popup = sizes;
            sizes.phoneItem.Add(row);
        }
        // The custom rows are copied from a new sample placed under the popup, not under the row
        // list, so CustomRows finds only the copies.
        Object.DestroyImmediate(sizes.panelSizeCustomItem.gameObject);
        sizes.panelSizeCustomItem = EditorScene.Template<PanelSizeCustomItem>(sizes.transform).GetComponent<PanelSizeCustomItem>();
    }

    /// <summary>
    /// Signs a user in with two models and two image targets, loaded as the home page does.
    /// </summary>
    static void SignIn(string prefix)
    {
        // The two models are named so that Place can find them by res_name.
        TestUser.SignIn(prefix);
        foreach (string name in new[] { "Box", "Crate" })
        {
            TestUser.AddResource(name, "model", "glb", "model.glb");
        }
        // The score given here is the recognition score that later sets how many stars are lit.
        foreach (var (name, score) in new[] { ("Poster", 2), ("Card", 3) })
        {
            TestUser.Post("add_img_target_via_client", new JObject
            {
                { "user_id", User.Instance.ID }, { "target_name", name }, { "reco_score", score },
                { "image_url", TestHost.Server.BaseUrl + "/sample-bucket/Catalogue/target.png" }
            });
        }
        TestUser.LoadLibrary();
        // Prefabs are prepared after the library loads; the custom-size test calls SetPrefabs
        // itself because it logs in without SignIn.
        SetPrefabs();
    }

    static TargetData Target(string name)
    {
        // First throws if no target with that name was loaded, so a failed upload shows up here.
        return DataStorage.Instance.TargetData.GetAllData().Cast<TargetData>().First(t => t.target_name == name);
    }

    static GameObject Place(EditMediator editor, string name)
    {
        ResourceData resource = DataStorage.Instance.UserResourceData.GetAllData().Cast<ResourceData>().First(r => r.res_name == name);
        // The objects are recorded before placing, so the same model placed twice is still told
        // apart; Single throws unless exactly one new object has the resource's id.
        var before = new HashSet<GameObject>(EngineObject.objects.Select(tag => tag.gameObject));
        TestHost.Await(editor.GetHierarchy().leftPanel.resourceBox.Create3DObj(new ResourceBox.ResourceItemData { res = resource }));
        return EngineObject.objects.Select(tag => tag.gameObject).Single(o => !before.Contains(o) && o.GetComponent<EngineTag>().ObjectData.res_id == resource.res_id);
    }

    static ProjectData.Orientation Landscape()
    {
        // The landscape size, 1280 wide by 720 high; added after a new project's own size, it
        // becomes orientation[1].
        return new ProjectData.Orientation { type = (int)ProjectData.Orientation.Type.Ratio16x9, title = "16:9", width = 1280, height = 720, platform = 0 };
    }

    /// <summary>
    /// Picks the target as the tracking image with the info popup's switch button.
    /// </summary>
    static void Pick(ProjectInfoPopup popup, TargetData target)
    {
        popup.targetSwitchBtn.onClick.Invoke();
        SelectPopup picker = Object.FindObjectOfType<SelectPopup>();
        // The row is chosen by the target's index in the picker's own data list, not by its name.
        picker.SeleteObj(picker.dataList.IndexOf(target));
        picker.okBtn.onClick.Invoke();
        // The picker counts as null once destroyed, because Unity's == treats destroyed objects as
        // null.
        TestHost.RunUntil(() => picker == null);
    }

    [Fact]
    public void TheProjectSettingsEditTheOpenProjectAndSwapItsTrackingImageBeforeItIsSaved()
    {
        // Opens a new AR project with a second, landscape size, edits it in the info popup and
        // saves it, checking the server's copy.
        SignIn("info");
        ProjectData project = DataHelper.Instance.GetNewProjectData("ar");
        project.orientation.Add(Landscape());
        EditMediator editor = EditorScene.Open(project);
        try
        {
            HeadPanel head = Object.FindObjectOfType<HeadPanel>();
            head.menuBar.projectSettingBtn.onClick.Invoke();
            ProjectInfoPopup popup = Object.FindObjectOfType<ProjectInfoPopup>();
            Assert.Equal(project.proj_name, popup.projectNameInputfieldPlus.text);
            Assert.EndsWith(I2.Loc.LocalizationManager.GetTranslation("Project/TypeAR"), popup.typeTitle.text);
            // The dropdown lists the project's sizes as height : width, with the new project's
            // portrait size first and the added landscape second.
            Assert.Equal(new[] { "720 : 1280", "1280 : 720" }, popup.orientationDropdown.options.Select(o => o.text).ToArray());
            Assert.True(popup.basicContentRoot.activeSelf);
            Assert.False(HotKey.HotKeyReader.Instance.allowHotKey);

            popup.projectNameInputfieldPlus.text = "Museum tour";
            popup.projectDescribeInputfieldPlus.text = "Three rooms";
            popup.orientationDropdown.value = 1;
            popup.categorySetting.categoryDropdown.value = 4;
            // The name and the size change as soon as a field changes, but the category stays
            // empty until OK.
            Assert.Equal("Museum tour", project.proj_name);
            Assert.Equal("Museum tour", head.projectNameInputFieldPlus.text);
            Assert.Same(project.orientation[1], EngineStatus.CurrentOrientation);
            Assert.Empty(project.category);

            // The tracking image: picked for the first scene, then replaced there by another.
            TargetData card = Target("Card"), poster = Target("Poster");
            Pick(popup, card);
            // A pick writes the target to the first scene at once.
            Assert.Equal(new[] { card.target_id }, project.scenes[0].target_ids);
            TestHost.RunUntil(() => popup.targetRawImg.texture != null);
            Assert.Equal(3, popup.targetStars.Count(s => s.activeSelf));
            Assert.NotNull(EngineObject.targetObj.GetComponent<SpriteRenderer>().sprite);
            // The picker closed without a choice changes nothing.
            popup.targetSwitchBtn.onClick.Invoke();
            Object.FindObjectOfType<SelectPopup>().CloseBtn.onClick.Invoke();
            TestHost.RunUntil(() => Object.FindObjectOfType<SelectPopup>() == null);
            // Closing the picker with its close button leaves the project's target list holding
            // only Card.
            Assert.Equal(new[] { card.target_id }, project.target_ids);
            // The texture is cleared so that the wait below needs Poster's image, not Card's image
            // still in place.
            popup.targetRawImg.texture = null;
            Pick(popup, poster);
            Assert.Equal(new[] { poster.target_id }, project.scenes[0].target_ids);
            Assert.Equal(new[] { poster.target_id }, project.target_ids);
            TestHost.RunUntil(() => popup.targetRawImg.texture != null);
            Assert.Equal(2, popup.targetStars.Count(s => s.activeSelf));

            popup.okBtn.onClick.Invoke();
            TestHost.RunUntil(() => popup == null);
            // The dropdown's choice at index 4 is written as "Educate" only when OK is pressed.
            Assert.Equal(new[] { "Educate" }, project.category);
            Assert.True(HotKey.HotKeyReader.Instance.allowHotKey);

            // Uploading saves the project, and the user's project list on the server should then
            // hold just this one.
            TestHost.Await(editor.UploadProject());
            JObject reply = TestUser.Post("Editor/GetProjects", new JObject { { "user_id", User.Instance.ID } });
            JToken saved = Assert.Single((JArray)reply["data"]["projects"]);
            Assert.Equal("Museum tour", (string)saved["proj_name"]);
            Assert.Equal("Three rooms", (string)saved["proj_descr"]);
            Assert.Equal(poster.target_id, (string)saved["target_ids"][0]);
            Assert.Equal("Educate", (string)saved["category"][0]);
        }
        finally
        {
            EditorScene.Close();
        }
    }

    [Fact]
    public void TheMemoryPageListsEachObjectsShareAndChartsTheirRunningTotal()
    {
        // Places two models, deletes a third, then checks the memory table and the running-total
        // chart on the info popup's memory page.
        SignIn("memory");
        EditMediator editor = EditorScene.Open(DataHelper.Instance.GetNewProjectData("ar_slam"));
        try
        {
            GameObject box = Place(editor, "Box");
            GameObject crate = Place(editor, "Crate");
            // An object deleted from the scene leaves the memory table.
            EngineSelection.Objects = new List<GameObject> { Place(editor, "Box") };
            editor.GetHierarchy().deleteBtn.onClick.Invoke();
            // Waits until the deleted Box is gone, leaving the two models placed first.
            TestHost.RunUntil(() => EngineObject.objects.Count(t => t.ObjectData.resourceData.main_type == "model") == 2);
            Dictionary<GameObject, float> memory = MemoryRecorder.Instance.objMemoryDic;
            // The recorder keeps the objects in the order they were placed, and each has a
            // positive memory size.
            Assert.Equal(new[] { box, crate }, memory.Keys.ToArray());
            Assert.All(memory.Values, mb => Assert.True(mb > 0));

            editor.GetHierarchy().memoryBtn.onClick.Invoke();
            ProjectInfoPopup popup = Object.FindObjectOfType<ProjectInfoPopup>();
            Assert.True(popup.memoryContentRoot.activeSelf);
            Assert.False(popup.basicContentRoot.activeSelf);
            // Rows are numbered from 1 and show each object's name and its memory size followed by
            // " MB".
            ObjectMemoryItem[] rows = popup.memoryRoot.GetComponentsInChildren<ObjectMemoryItem>();
            Assert.Equal(new[] { "1", "2" }, rows.Select(r => r.sortText.text).ToArray());
            Assert.Equal(new[] { "Box", "Crate" }, rows.Select(r => r.objNameText.text).ToArray());
            Assert.Equal(memory[crate] + " MB", rows[1].memoryUsageText.text);

            // A frame later the line rises over the columns' centres to the running total.
            TestHost.RunUntil(() => popup.uiLineRenderer.Points.Length == 3);
            // The line starts at the origin and then takes one point per column, at x = 20 and x =
            // 60, with each point higher as the totals add up.
            Assert.Equal(Vector2.zero, popup.uiLineRenderer.Points[0]);
            Assert.Equal(20f, popup.uiLineRenderer.Points[1].x);
            Assert.Equal(60f, popup.uiLineRenderer.Points[2].x);
            Assert.True(popup.uiLineRenderer.Points[2].y > popup.uiLineRenderer.Points[1].y);

            // Back on the general page; a second look at the memory page adds no rows.
            popup.basicToggle.isOn = true;
            Assert.True(popup.basicContentRoot.activeSelf);
            // Coming back to the memory page must not build its rows again; the count stays at 2.
            popup.memoryToggle.isOn = true;
            Assert.Equal(2, popup.memoryRoot.GetComponentsInChildren<ObjectMemoryItem>().Length);
            popup.okBtn.onClick.Invoke();
        }
        finally
        {
            EditorScene.Close();
        }
    }

    /// <summary>
    /// Switches between the 3D and 2D views as the view button does.
    /// </summary>
    static void SwitchView()
    {
        Object.FindObjectOfType<RightPanel>().viewModeBtn.onClick.Invoke();
        // The scene is loaded again after the switch, so the test waits until it is ready.
        TestHost.RunUntil(() => EditorScene.Loaded());
    }

    /// <summary>
    /// The user's custom sizes as the stand-in server holds them.
    /// </summary>
    static string[] SavedCustomSizes()
    {
        JToken sizes = TestHost.Server.Store.Users[User.Instance.ID]["editor_config"]["custom_orientations"];
        // No saved list gives an empty array; each saved size reads as name, width "x" height, for
        // example "Tall 720x1600".
        return sizes == null ? new string[0] : sizes.Select(s => s["name"] + " " + s["width"] + "x" + s["height"]).ToArray();
    }

    /// <summary>
    /// The size list of the right panel, its groups' layout parts there as the prefab has them and
    /// its list closed.
    /// </summary>
    static PanelSizeSetting SizeList()
    {
        PanelSizeSetting sizes = Object.FindObjectOfType<RightPanel>().panelSizeSetting;
        foreach (PanelSizeSetting.PanelItem group in new[] { sizes.phonePanel, sizes.padPanel, sizes.headsetPanel, sizes.customPanel })
        {
            // A ContentSizeFitter is added only where a group lacks one, so calling this twice
            // adds none.
            if (group.panelRoot.GetComponent<ContentSizeFitter>() == null)
            {
                group.panelRoot.gameObject.AddComponent<ContentSizeFitter>();
            }
        }
        // The list is closed here so that OpenSizePopup starts from a known state.
        sizes.detailRoot.gameObject.SetActive(false);
        return sizes;
    }

    static string[] Sizes(PanelSizeSetting.PanelItem group)
    {
        return group.panelContentRoot.GetComponentsInChildren<PanelSizeSettingItem>().Select(i => i.ratioText.text).ToArray();
    }

    /// <summary>
    /// Opens the size popup from the size list's add button.
    /// </summary>
    static PanelSizeSettingPopup OpenSizePopup(PanelSizeSetting sizes)
    {
        sizes.showDetail.onClick.Invoke();
        sizes.addPanelBtn.onClick.Invoke();
        // The add button closes the list it was opened from before showing the popup.
        Assert.False(sizes.detailRoot.gameObject.activeSelf);
        PanelSizeSettingPopup popup = Object.FindObjectOfType<PanelSizeSettingPopup>();
        // One frame runs so the popup can fill its lists before the test reads them.
        FramePump.RunFrame();
        return popup;
    }

    static PanelSizeCustomItem[] CustomRows(PanelSizeSettingPopup popup)
    {
        return popup.customItemContentRoot.GetComponentsInChildren<PanelSizeCustomItem>();
    }

    [Fact]
    public void APresetAndACustomSizeAreAddedAndTheChosenSizeBecomesTheProjectsAndLaysOutThe2DView()
    {
        // Places a picture in the 2D view, adds a preset and a custom size, then makes the
        // landscape size the project's own and saves it.
        SignIn("sizes");
        TestUser.AddResource("Picture", "image", "png", "image.png");
        // The image resource is loaded into the user's data so that the lookup by name below can
        // find it.
        TestHost.Await(DataHelper.Instance.SetupAllUserResource(User.Instance.ID));
        ProjectData project = DataHelper.Instance.GetNewProjectData("ar_slam");
        EditMediator editor = EditorScene.Open(project);
        try
        {
            PanelSizeSetting sizes = SizeList();
            // A new project opens in its one size, its portrait one.
            Assert.Same(project.orientation[0], sizes.currentItem.orientation);
            SwitchView();
            ResourceData picture = DataStorage.Instance.UserResourceData.GetAllData().Cast<ResourceData>().First(r => r.res_name == "Picture");
            TestHost.Await(editor.GetHierarchy().leftPanel.resourceBox.Create2DObj(new ResourceBox.ResourceItemData { res = picture }));
            EngineTag image = EngineObject.objects.Single(t => t.ObjectData.res_id == picture.res_id);
            RectTransform rect = (RectTransform)image.transform;
            rect.anchoredPosition3D = new Vector3(100, 200, 0);
            rect.sizeDelta = new Vector2(50, 50);

            // A preset, the phone's 16:9: the picture is laid out for it from where it is now.
            PanelSizeSettingPopup popup = OpenSizePopup(sizes);
            PanelSizeOptionItem landscape = popup.phoneItem[0];
            landscape.button.onClick.Invoke();
            // Once added, the preset's button is disabled, and the phone group lists portrait and
            // then 16:9.
            Assert.False(landscape.button.interactable);
            Assert.Equal(new[] { "9:16", "16:9" }, Sizes(sizes.phonePanel));
            // The picture keeps one layout per project size: 2 after the preset and 3 after the
            // custom size.
            Assert.Equal(2, image.ObjectData.transformAttr.rect_transform.Count);

            // A custom size is kept with the user on the server, and applied to the project.
            popup.nameInput.text = "Tall";
            popup.widthInput.text = "720";
            popup.heightInput.text = "1600";
            popup.addCustomItem.onClick.Invoke();
            PanelSizeCustomItem tall = Assert.Single(CustomRows(popup));
            // A custom row reads as name (width:height).
            Assert.Equal("Tall (720:1600)", tall.ratioText.text);
            // The size reaches the server after a delay, so the test waits before comparing.
            TestHost.RunUntil(() => SavedCustomSizes().Length == 1);
            Assert.Equal(new[] { "Tall 720x1600" }, SavedCustomSizes());
            tall.applyBtn.onClick.Invoke();
            // Applying adds the size to the project's custom group and disables the row's apply
            // button.
            Assert.False(tall.applyBtn.interactable);
            Assert.Equal(new[] { "Tall (720:1600)" }, Sizes(sizes.customPanel));
            Assert.Equal(3, image.ObjectData.transformAttr.rect_transform.Count);
            popup.okBtn.onClick.Invoke();

            // Choosing the landscape size makes it the project's and lays the picture out for it.
            sizes.phonePanel.panelContentRoot.GetComponentsInChildren<PanelSizeSettingItem>()[1].toggleBtn.isOn = true;
            Assert.Equal("1280,720", project.default_resolution);
            Assert.Same(project.orientation[1], EngineStatus.CurrentOrientation);
            Assert.Equal("1280 : 720", sizes.showDetailText.text);
            // The picture takes the position stored in its layout for orientation[1], not the
            // position it had before.
            Assert.Equal(image.ObjectData.transformAttr.rect_transform[1].position.AsVec3(), rect.anchoredPosition3D);
            Assert.NotEqual(new Vector3(100, 200, 0), rect.anchoredPosition3D);

            TestHost.Await(editor.UploadProject());
            JObject reply = TestUser.Post("Editor/GetProjects", new JObject { { "user_id", User.Instance.ID } });
            JToken saved = Assert.Single((JArray)reply["data"]["projects"]);
            Assert.Equal("1280,720", (string)saved["default_resolution"]);
            // The saved sizes keep their order: portrait, then the preset, then the custom size.
            Assert.Equal(new[] { "720x1280", "1280x720", "720x1600" }, saved["orientation"].Select(o => o["width"] + "x" + o["height"]).ToArray());
        }
        finally
        {
            // If the view is still 2D, it is switched back so later tests start in 3D.
            if (EngineStatus.CurrentViewMode == Mode.Mode2D)
            {
                SwitchView();
            }
            EditorScene.Close();
        }
    }

    /// <summary>
    /// Checks that saved custom sizes are listed, that the phone filter works, that an incomplete
    /// size is not added and that a row can be deleted.
    /// </summary>
    [Fact]
    public void TheSizePopupFiltersItsPresetsListsTheSavedCustomSizesAndAddsNoneWithAnEmptyField()
    {
        // A user who saved a custom size before.
        TestUser user = TestUser.Register("custom");
        JArray saved = new JArray(new JObject { { "uid", "banner" }, { "name", "Banner" }, { "width", 1600 }, { "height", 720 } });
        // The size is stored with the user's editor settings before login, so logging in loads it.
        TestUser.Post("upde_usr_info_by_user_id", new JObject { { "user_id", user.Account }, { "editor_config", new JObject { { "custom_orientations", saved } } } });
        user.LogIn();
        SetPrefabs();
        EditorScene.Open(DataHelper.Instance.GetNewProjectData("ar_slam"));
        try
        {
            PanelSizeSettingPopup popup = OpenSizePopup(SizeList());
            PanelSizeCustomItem banner = Assert.Single(CustomRows(popup));
            Assert.Equal("Banner (1600:720)", banner.ratioText.text);
            Assert.True(banner.applyBtn.interactable);

            popup.phoneInputField.text = "9:20";
            // The text "9:20" hides the 16:9 row and leaves only the 9:20 row showing; the cancel
            // button shows both again.
            Assert.Equal(new[] { false, true }, popup.phoneItem.Select(i => i.gameObject.activeSelf).ToArray());
            popup.phoneCanacelBtn.onClick.Invoke();
            Assert.All(popup.phoneItem, i => Assert.True(i.gameObject.activeSelf));

            // A size without its height is not added.
            popup.nameInput.text = "Square";
            popup.widthInput.text = "800";
            popup.addCustomItem.onClick.Invoke();
            // With no height given, the add button adds nothing and the saved row stays alone.
            Assert.Single(CustomRows(popup));

            banner.deleteBtn.onClick.Invoke();
            // Deleting removes the size from the server and then from the popup; the user's local
            // settings are left with an empty list.
            TestHost.RunUntil(() => SavedCustomSizes().Length == 0);
            TestHost.RunUntil(() => CustomRows(popup).Length == 0);
            Assert.Empty((JArray)User.Instance.userData.editor_config["custom_orientations"]);
        }
        finally
        {
            EditorScene.Close();
        }
    }

    [Fact]
    public void AProjectOpensInItsDefaultSizeAndItsOtherSizesCanBeDeletedButNotThePortraitOne()
    {
        // Opens a project with three sizes whose default is the landscape one, then deletes the
        // tablet size.
        SignIn("default");
        ProjectData project = DataHelper.Instance.GetNewProjectData("ar_slam");
        project.orientation.Add(Landscape());
        // The platform value of 1 puts this size in the pad group rather than the phone group.
        project.orientation.Add(new ProjectData.Orientation { type = (int)ProjectData.Orientation.Type.Ratio4x3, title = "4:3", width = 1280, height = 960, platform = 1 });
        // The default matches orientation[1] by width,height, so the editor opens in landscape.
        project.default_resolution = "1280,720";
        EditorScene.Open(project);
        try
        {
            PanelSizeSetting sizes = SizeList();
            Assert.Same(project.orientation[1], EngineStatus.CurrentOrientation);
            Assert.Same(project.orientation[1], sizes.currentItem.orientation);
            Assert.True(sizes.currentItem.toggleBtn.isOn);
            Assert.Equal("1280 : 720", sizes.showDetailText.text);
            Assert.Equal(new[] { "9:16", "16:9" }, Sizes(sizes.phonePanel));
            Assert.Equal(new[] { "4:3" }, Sizes(sizes.padPanel));

            PanelSizeSettingItem[] phone = sizes.phonePanel.panelContentRoot.GetComponentsInChildren<PanelSizeSettingItem>();
            // The portrait size, the first phone row, cannot be deleted, while the pad size can.
            Assert.False(phone[0].deleteBtn.interactable);
            PanelSizeSettingItem pad = sizes.padPanel.panelContentRoot.GetComponentsInChildren<PanelSizeSettingItem>()[0];
            Assert.True(pad.deleteBtn.interactable);
            pad.deleteBtn.onClick.Invoke();
            TestHost.RunUntil(() => Sizes(sizes.padPanel).Length == 0);
            // Deleting leaves the portrait and landscape sizes in the project, and the empty pad
            // group is hidden.
            Assert.Equal(new[] { 720, 1280 }, project.orientation.Select(o => o.width).ToArray());
            Assert.False(sizes.padPanel.panelRoot.gameObject.activeSelf);
        }
        finally
        {
            EditorScene.Close();
        }
    }

    [Fact]
    public void AVrProjectWithoutAMatchingDefaultSizeOpensInItsLandscapeSize()
    {
        // Opens a new VR project whose default resolution names a portrait size and checks it
        // opens in its first size.
        SignIn("vrsize");
        ProjectData project = DataHelper.Instance.GetNewProjectData("vr");
        // A new VR project's default is 720,1280 before the editor opens it.
        Assert.Equal("720,1280", project.default_resolution);
        EditorScene.Open(project);
        try
        {
            PanelSizeSetting sizes = SizeList();
            Assert.Same(project.orientation[0], sizes.currentItem.orientation);
            Assert.Same(sizes.defaulItem, sizes.currentItem);
            // Opening rewrites the default to the size it chose, 1280,720, which is also the
            // list's default item.
            Assert.Equal("1280,720", project.default_resolution);
            Assert.Equal("1280 : 720", sizes.showDetailText.text);
        }
        finally
        {
            EditorScene.Close();
        }
    }
}
