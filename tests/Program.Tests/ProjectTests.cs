/*
 * Drives project operations on the home page through its cards, option buttons, popups and file
 * browser, against the test server. Covered operations are opening a project in the editor, single
 * and batch publishing, copying, deleting, sharing, editing settings, covers and invitations,
 * creating blank and template projects, and copying projects with logic files. Each test signs in
 * a fresh user and seeds projects with HomePage.AddProject. It opens a HomeView, acts, and then
 * checks both the in-memory stores and what the server returns. Popups are built from test prefabs
 * before the button that opens them is pressed. Tests that change the server's shared template
 * data put it back in finally blocks, so later tests see the original template.
 */
using System.Linq;
using Engine;
using Garmetor.Data;
using Newtonsoft.Json.Linq;
using UnityEngine.EventSystems;
using Xunit;

public class ProjectTests : ProgramTest
{
    [Fact]
    public void EditingAProjectLoadsItsScenesAndOpensTheEditorOnTheFirst()
    {
        TestUser.SignIn("open");
        HomePage.AddProject("first");
        // AddProject returns the new project's id; its second argument sets the project type, so
        // this card opens as a vr project.
        string id = HomePage.AddProject("second", "vr");
        HomeView view = HomePage.Open();
        // The state machine is put in the home state so that the switch to EditState can be
        // awaited; Leave restores what was current before.
        StateBase before = HomePage.EnterHomeState(view);
        try
        {
            ProjectItem card = HomePage.Card(view, "second");
            // The home list loads cards without scenes; they are fetched only when the project is
            // edited.
            Assert.Empty(card.projectData.scenes);
            card.editBtn.onClick.Invoke();
            TestHost.RunUntil(() => MainMono.Instance.currentState is EditState);
            // The editor works on the stored instance itself, and its current scene is the first
            // of the loaded scenes.
            Assert.Same(HomePage.Stored(id), EngineStatus.currentProjectData);
            Assert.Single(EngineStatus.currentProjectData.scenes);
            Assert.Same(EngineStatus.currentProjectData.scenes[0], EngineStatus.currentSceneData);
            Assert.Equal("vr", EngineStatus.currentSceneData.info.type);
        }
        finally
        {
            HomePage.Leave(before);
        }
    }

    [Fact]
    public void DroppingACardOnThePublishedAreaPublishesItWithinThePlanAndTheOptionUnpublishesIt()
    {
        TestUser.SignIn("pub");
        string a = HomePage.AddProject("a", "ar", false, "Educate");
        HomePage.AddProject("b");
        string c = HomePage.AddProject("c", "ar", false, "Music");
        HomeView view = HomePage.Open();
        try
        {
            FileBrowserViewer browser = view.fileBrowserViewer;
            // No category: refused before anything is sent.
            view.publishedReceiver.Receive(HomePage.Card(view, "b").draggableItemProjectCard, null);
            HomePage.AssertAlarm("Msg/CategoryNotSetting");
            Assert.False(HomePage.Card(view, "b").projectData.isPublish);

            view.publishedReceiver.Receive(HomePage.Card(view, "a").draggableItemProjectCard, null);
            // Publishing finishes asynchronously; the published list gains the card once the
            // server has answered.
            TestHost.RunUntil(() => browser.publishItems.Count == 1);
            Assert.True((bool)HomePage.OnServer(a)["isPublish"]);
            // The counter shows published projects over the plan's limit, so one of one here.
            Assert.Equal("1/1", view.uploadVolum.text);

            // The free plan publishes one project.
            PopupView.RemovePopup();
            // With one project already published the free plan is full, so c is refused even
            // though it has a category.
            view.publishedReceiver.Receive(HomePage.Card(view, "c").draggableItemProjectCard, null);
            HomePage.AssertAlarm("License/OverMaxProjects");
            Assert.False((bool)HomePage.OnServer(c)["isPublish"]);

            HomePage.Card(view, "a").projectItemOption.unpublishBtn.onClick.Invoke();
            TestHost.RunUntil(() => browser.publishItems.Count == 0);
            Assert.False((bool)HomePage.OnServer(a)["isPublish"]);
            // After unpublishing, all three projects are back in the unpublished list.
            Assert.Equal(3, browser.unpublishItems.Count);
        }
        finally
        {
            HomePage.Close(view);
        }
    }

    [Fact]
    public void BatchPublishingPastThePlanIsRefusedByTheServerAndTheProjectsStayUnpublished()
    {
        TestUser.SignIn("batch");
        string a = HomePage.AddProject("a", "ar", false, "Educate");
        string b = HomePage.AddProject("b", "ar", false, "Music");
        HomeView view = HomePage.Open();
        try
        {
            FileBrowserViewer browser = view.fileBrowserViewer;
            // Clicking cards with no event data selects them, which enables the browser's publish
            // button.
            HomePage.Card(view, "a").OnPointerClick(null);
            HomePage.Card(view, "b").OnPointerClick(null);
            Assert.True(browser.publishBtn.interactable);
            browser.publishBtn.onClick.Invoke();
            // The batch request is refused by the server, because the free plan publishes only one
            // project. The wait ends when the top button group hides, and then no project is
            // marked published anywhere.
            TestHost.RunUntil(() => !browser.topBtnGroup.activeSelf);
            Assert.False(HomePage.Stored(a).isPublish);
            Assert.False(HomePage.Stored(b).isPublish);
            Assert.False((bool)HomePage.OnServer(a)["isPublish"]);
            Assert.Empty(browser.publishItems);
        }
        finally
        {
            HomePage.Close(view);
        }
    }

    [Fact]
    public void CopyingAProjectAddsANewlyNamedCopyWithItsScenesUntilThePlanIsFull()
    {
        TestUser.SignIn("copy");
        string a = HomePage.AddProject("a");
        HomePage.AddProject("b");
        HomeView view = HomePage.Open();
        try
        {
            FileBrowserViewer browser = view.fileBrowserViewer;
            // The copy takes the first free name of the form "name (n)" and is put at the head of
            // the unpublished list, which reaches three cards.
            HomePage.Card(view, "a").projectItemOption.copyBtn.onClick.Invoke();
            TestHost.RunUntil(() => browser.unpublishItems.Count == 3);
            ProjectData copy = browser.unpublishItems[0].projectData;
            Assert.Equal("a (1)", copy.proj_name);
            Assert.NotEqual(a, copy.proj_id);
            JObject onServer = HomePage.OnServer(copy.proj_id);
            Assert.Equal("a (1)", (string)onServer["proj_name"]);
            // The snapshot is copied into the user's own ProjectSnapshot folder rather than shared
            // with the source.
            Assert.Contains("/Users/" + User.Instance.ID + "/ProjectSnapshot/", copy.snapshot_url);
            // The copy's scenes are read back from the server, so the copy must have saved its one
            // scene too.
            JObject scenes = TestUser.Post("Editor/GetProjectScenes", new JObject { { "user_id", User.Instance.ID }, { "project_ids", new JArray(copy.proj_id) } });
            Assert.Single(scenes["data"]["projects"][0]["scenes"]);

            // The free plan saves three projects.
            HomePage.Card(view, "b").projectItemOption.copyBtn.onClick.Invoke();
            HomePage.AssertAlarm("License/OverMaxProjects");
            Assert.Equal(3, DataStorage.Instance.ProjectData.GetAllData().Count);
        }
        finally
        {
            HomePage.Close(view);
        }
    }

    [Fact]
    public void DeletingAProjectAfterConfirmingRemovesItFromTheServerAndTheList()
    {
        TestUser.SignIn("del");
        string a = HomePage.AddProject("a");
        string b = HomePage.AddProject("b");
        HomeView view = HomePage.Open();
        try
        {
            FileBrowserViewer browser = view.fileBrowserViewer;
            HomePage.Card(view, "a").projectItemOption.deleteBtn.onClick.Invoke();
            // The second alarm button cancels, so the project must still exist on the server.
            HomePage.Alarm().secondBtn.onClick.Invoke();
            Assert.NotNull(HomePage.OnServer(a));

            HomePage.Card(view, "a").projectItemOption.deleteBtn.onClick.Invoke();
            // The first alarm button confirms; deletion finishes asynchronously, so the test waits
            // until the server no longer returns the project.
            HomePage.Alarm().firstBtn.onClick.Invoke();
            TestHost.RunUntil(() => HomePage.OnServer(a) == null);
            Assert.Single(browser.unpublishItems);
            Assert.Null(HomePage.Stored(a));
            Assert.NotNull(HomePage.OnServer(b));
        }
        finally
        {
            HomePage.Close(view);
        }
    }

    [Fact]
    public void DeletingProjectsDeletesTheMaterialsTheirScenesUseAndOnlyTheirTextures()
    {
        TestUser.SignIn("bdel");
        // Each project's scene uses a material of its own, with a texture in storage.
        var textures = new System.Collections.Generic.Dictionary<string, string>();
        foreach (string name in new[] { "a", "b", "kept" })
        {
            // Each texture is stored under the user's Material folder and referenced by the
            // material's _MainTex property.
            textures[name] = HomePage.PutFile("Users/" + User.Instance.ID + "/Material/" + name + ".png", "preview.png");
            JObject material = new JObject
            {
                { "user_id", User.Instance.ID }, { "res_name", name }, { "shader", "Standard" }, { "reference", "" }, { "size", 0 },
                { "properties", new JArray(new JObject { { "key", "_MainTex" }, { "type", "Texture" }, { "value", textures[name] }, { "scale", "1,1" } }) }
            };
            JObject scene = JObject.FromObject(DataHelper.Instance.GetNewSceneData("ar"));
            // The scene lists the new material by the id the server returned, linking the material
            // to this project only.
            scene["material_ids"] = new JArray((string)TestUser.Post("Editor/CreateUserMaterial", material)["data"]["id"]);
            TestUser.Post("Editor/UpdateProjects", new JObject { { "user_id", User.Instance.ID }, { "projects", new JArray(new JObject { { "proj_id", HomePage.AddProject(name) }, { "scenes", new JArray(scene) } }) } });
        }
        HomeView view = HomePage.Open();
        try
        {
            // Opening the home page loads all three user materials into the material cache.
            Assert.Equal(3, MaterialManager.Instance.materialCatches.Count(m => m.source == MaterialManager.MaterialSource.User));
            // One by its card's option, one from the file browser's selection.
            HomePage.Card(view, "a").projectItemOption.deleteBtn.onClick.Invoke();
            HomePage.Alarm().firstBtn.onClick.Invoke();
            HomePage.Card(view, "b").OnPointerClick(null);
            view.fileBrowserViewer.deleteBtn.onClick.Invoke();
            HomePage.Alarm().firstBtn.onClick.Invoke();
            TestHost.RunUntil(() => view.fileBrowserViewer.unpublishItems.Count == 1);
            // Only the kept project's material is left on the server once both deletions finish.
            TestHost.RunUntil(() => TestUser.Post("Editor/GetUserMaterials", new JObject { { "user_id", User.Instance.ID } })["data"]["materials"].Count() == 1);
            TestHost.RunUntil(() => !System.IO.File.Exists(TestHost.Server.StoragePath("sample-bucket", "Users/" + User.Instance.ID + "/Material/b.png")));
            // a's texture is no longer served, so fetching it throws; kept's texture is still
            // there, so only the deleted projects' textures went.
            Assert.Throws<System.Net.Http.HttpRequestException>(() => HomePage.GetFile(textures["a"]));
            Assert.NotEmpty(HomePage.GetFile(textures["kept"]));
        }
        finally
        {
            HomePage.Close(view);
        }
    }

    [Fact]
    public void SharingAPublishedProjectGivesItsLinksAndQRCodeAndTheWebARLinksOnlyOnAPlanWithWebAR()
    {
        TestUser user = TestUser.SignIn("share");
        string id = HomePage.AddProject("shown", "ar", true, "Educate");
        HomeView view = HomePage.Open();
        // The share popup prefab gets a QR code generator and a save button; the embed popup gets
        // an autoplay toggle.
        ProjectSharePopup share = TestHost.Prefab<ProjectSharePopup>("Popup/ProjectSharePopup");
        share.qRCodeGenerator = HomePage.QRCode(share.transform);
        share.saveQRCodeBtn = HomePage.SaveQRCodeButton(share.transform);
        WebXRPopup embed = TestHost.Prefab<WebXRPopup>("Popup/WebXRPopup");
        embed.autoPlayToggle = HomePage.Child<TogglePlus>(embed.transform);
        try
        {
            ProjectItemOption option = HomePage.Card(view, "shown").projectItemOption;
            // The share option is shown for this project, which AddProject created published and
            // with a category.
            Assert.True(option.shareBtn.gameObject.activeSelf);
            option.shareBtn.onClick.Invoke();
            ProjectSharePopup popup = UnityEngine.Object.FindObjectsOfType<ProjectSharePopup>().Single();
            string deepLink = "garmetor://valvovex/?openpage=ProjectPlayPage&projectType=ar&projectId=" + id;
            // The viewer link wraps the app deep link, which names the project type and id, in the
            // share domain's deeplink page.
            Assert.Equal(ProjectSharePopup.domain + "/deeplink?url=" + deepLink, popup.viewerInputField.text);
            Assert.NotNull(popup.qRCodeGenerator.GetComponent<UnityEngine.UI.RawImage>().texture);
            popup.viewerBtn.onClick.Invoke();
            // The viewer button copies the link text to the system clipboard.
            Assert.Equal(popup.viewerInputField.text, UnityEngine.GUIUtility.systemCopyBuffer);
            // The free plan has no WebAR.
            Assert.False(popup.webBtn.interactable);
            Assert.False(popup.embedShareBtn.interactable);
            popup.Cancel();

            // Moving the account to a plan that has WebAR takes effect only after the payment data
            // is fetched again.
            TestHost.Server.SetPlan(user.Account, "ProA", "");
            TestHost.Await(DataHelper.Instance.SetupPaymentData(User.Instance.ID));
            option.shareBtn.onClick.Invoke();
            // Picks the newly opened popup, as the cancelled one can still be found.
            popup = UnityEngine.Object.FindObjectsOfType<ProjectSharePopup>().Single(p => p != popup);
            Assert.True(popup.webBtn.interactable);
            popup.webBtn.onClick.Invoke();
            // The WebAR button copies a link built from the account and project id.
            Assert.Equal(TestHost.Server.BaseUrl + "/webar/project-info/" + user.Account + "/" + id, UnityEngine.GUIUtility.systemCopyBuffer);
            popup.embedShareBtn.onClick.Invoke();
            WebXRPopup code = UnityEngine.Object.FindObjectsOfType<WebXRPopup>().Single();
            // The embed code's src uses the same account and project id, and the allowed domain
            // field starts as localhost.
            Assert.Contains("src=\"" + TestHost.Server.BaseUrl + "/webar/embed/" + user.Account + "/" + id + "\"", code.codeInputField.text);
            Assert.Equal("localhost", code.domainInputField.text);
        }
        finally
        {
            HomePage.Close(view);
        }
    }

    /// <summary>
    /// The project settings popup, handed to Resources as its prefab.
    /// </summary>
    private static void SetSettingsPrefab()
    {
        // The settings popup needs its setting sections, QR code generator and save button filled
        // in before the option button builds it.
        ProjectSettingView settings = TestHost.Prefab<ProjectSettingView>("Popup/ProjectSettingPopup");
        HomePage.FillSettings(settings.transform, out settings.profileSetting, out settings.categorySetting, out settings.gpsSetting,
            out settings.privacySetting, out settings.tagSetting, out settings.targetSetting);
        settings.qRCodeGenerator = HomePage.QRCode(settings.transform);
        settings.saveQRCodeBtn = HomePage.SaveQRCodeButton(settings.transform);
    }

    /// <summary>
    /// Prepares the prefab, presses the card's setting option, and returns the only settings popup
    /// now open.
    /// </summary>
    private static ProjectSettingView OpenSettings(HomeView view, string name)
    {
        SetSettingsPrefab();
        HomePage.Card(view, name).projectItemOption.settingBtn.onClick.Invoke();
        return UnityEngine.Object.FindObjectsOfType<ProjectSettingView>().Single();
    }

    [Fact]
    public void SavingTheProjectSettingsSendsTheNewNameCategoryAndPlace()
    {
        TestUser.SignIn("settings");
        string id = HomePage.AddProject("before");
        HomePage.AddProject("other");
        HomeView view = HomePage.Open();
        try
        {
            ProjectSettingView settings = OpenSettings(view, "before");
            Assert.Equal("before", settings.profileSetting.projectNameInputField.text);
            settings.profileSetting.projectNameInputField.text = "after";
            settings.profileSetting.projectDescriptionInputField.text = "a card";
            // Dropdown index 4 is the Educate category, as the saved category checks.
            settings.categorySetting.categoryDropdown.value = 4;
            // Turning on GPS saves the default location shown below and adds "gps" to the
            // project's module types.
            settings.gpsSetting.showToggle.isOn = true;
            settings.okBtn.onClick.Invoke();
            // Unity's overloaded == reports a destroyed object as null, so this waits for the
            // popup to close after saving.
            TestHost.RunUntil(() => settings == null);

            JObject saved = HomePage.OnServer(id);
            Assert.Equal("after", (string)saved["proj_name"]);
            Assert.Equal("a card", (string)saved["proj_descr"]);
            Assert.Equal(new[] { "Educate" }, saved["category"].ToObject<string[]>());
            Assert.Equal(new[] { 25.033f, 121.5654f }, saved["loc"].ToObject<float[]>());
            Assert.Contains("gps", saved["module_type"].ToObject<string[]>());
            Assert.Equal("after", HomePage.Card(view, "after").projectName.text);
            // The other project keeps its name, so only the edited project was sent.
            Assert.Equal("other", (string)HomePage.OnServer(HomePage.Card(view, "other").projectData.proj_id)["proj_name"]);
        }
        finally
        {
            HomePage.Close(view);
        }
    }

    [Fact]
    public void CancellingTheCoverPickerKeepsTheProjectsCustomCoverAndANewCoverReplacesIt()
    {
        TestUser.SignIn("cover");
        string id = HomePage.AddProject("covered");
        string key = "Users/" + User.Instance.ID + "/ProjectSnapshot/" + System.Guid.NewGuid().ToString("N") + ".png";
        string cover = HomePage.PutFile(key, "preview.png");
        string picture = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "vv-cover-" + System.Guid.NewGuid().ToString("N") + ".png");
        // An 8x8 PNG on disk, used as the picked cover on the second opening.
        System.IO.File.WriteAllBytes(picture, new UnityEngine.Texture2D(8, 8).EncodeToPNG());
        TestUser.Post("Editor/UpdateProjects", new JObject { { "user_id", User.Instance.ID }, { "projects", new JArray(new JObject { { "proj_id", id }, { "proj_cover_urls", new JArray(cover) } }) } });
        HomeView view = HomePage.Open();
        try
        {
            ProjectSettingView settings = OpenSettings(view, "covered");
            Assert.True(settings.profileSetting.uploadImageBtn.interactable);
            // No file is picked: the picker answers as cancelled.
            settings.profileSetting.uploadImageBtn.onClick.Invoke();
            settings.okBtn.onClick.Invoke();
            TestHost.RunUntil(() => settings == null);
            // A cancelled pick keeps the custom cover URL and its stored file.
            Assert.Equal(new[] { cover }, HomePage.OnServer(id)["proj_cover_urls"].ToObject<string[]>());
            Assert.NotEmpty(HomePage.GetFile(cover));

            settings = OpenSettings(view, "covered");
            SFB.StandaloneFileBrowser.AnswerNextPanelWith(picture);
            settings.profileSetting.uploadImageBtn.onClick.Invoke();
            // A picked picture is uploaded as a new cover URL; the wait ends once it replaces the
            // old one.
            TestHost.RunUntil(() => settings.profileSetting.projectData.proj_cover_urls[0] != cover);
            // The replaced cover's stored file is then deleted from storage.
            TestHost.RunUntil(() => !System.IO.File.Exists(TestHost.Server.StoragePath("sample-bucket", key)));
            Assert.NotEmpty(HomePage.GetFile(settings.profileSetting.projectData.proj_cover_urls.Single()));
        }
        finally
        {
            HomePage.Close(view);
            System.IO.File.Delete(picture);
        }
    }

    [Fact]
    public void InvitingPeopleToAPrivateProjectSavesThoseWhoExist()
    {
        TestUser friend = TestUser.Register("friend");
        TestUser.SignIn("privacy");
        string id = HomePage.AddProject("private");
        HomeView view = HomePage.Open();
        try
        {
            PrivacySetting privacy = OpenSettings(view, "private").privacySetting;
            // Privacy value 2 shows the email field used for invitations.
            privacy.privacyDropDownExtension.value = 2;
            Assert.True(privacy.emailInputFiled.gameObject.activeSelf);
            privacy.emailInputFiled.text = friend.Account;
            privacy.addEmailBtn.onClick.Invoke();
            // An existing account is added as one row in the invite list once the server confirms
            // it.
            TestHost.RunUntil(() => privacy.emailListContentRoot.childCount == 1);
            // Nobody has this id: refused with a message, nothing added.
            privacy.emailInputFiled.text = "nobody-" + friend.Account;
            privacy.addEmailBtn.onClick.Invoke();
            HomePage.AssertAlarm("Msg/UserNotExist");
            Assert.Equal(1, privacy.emailListContentRoot.childCount);

            UnityEngine.Object.FindObjectsOfType<ProjectSettingView>().Single().okBtn.onClick.Invoke();
            // Saving with invitations stores permission 3 and one permission_friend entry, with
            // the friend's id, email and status normal.
            TestHost.RunUntil(() => (int)HomePage.OnServer(id)["permission"] == 3);
            JObject invited = (JObject)HomePage.OnServer(id)["permission_friend"].Single();
            Assert.Equal(friend.Account, (string)invited["user_id"]);
            Assert.Equal(friend.Email, (string)invited["email"]);
            Assert.Equal("normal", (string)invited["status"]);
        }
        finally
        {
            HomePage.Close(view);
        }
    }

    /// <summary>
    /// The new-project popup, handed to Resources as its prefab.
    /// </summary>
    private static void SetNewProjectPrefab()
    {
        // Besides the shared setting sections, the new-project popup needs a skybox list with a
        // sample item and a hidden template item sample. The sample gets a loading child and five
        // project type sprites.
        CreateNewProjectPopup popup = TestHost.Prefab<CreateNewProjectPopup>("Popup/CreateNewProjectPopup");
        HomePage.FillSettings(popup.transform, out popup.profileSetting, out popup.categorySetting, out popup.gpsSetting,
            out popup.privacySetting, out popup.tagSetting, out popup.targetSetting);
        popup.skyboxSetting = HomePage.Child<SkyboxSetting>(popup.transform);
        popup.skyboxSetting.items = new System.Collections.Generic.List<ProjectSkyboxItem>();
        popup.skyboxSetting.sample = HomePage.Prefab<ProjectSkyboxItem>();
        popup.templateSample = HomePage.Child<TemplateItem>(popup.transform);
        popup.templateSample.templateLoading = HomePage.Child<TemplateLoading>(popup.templateSample.transform);
        popup.templateSample.projectTypes = new System.Collections.Generic.List<UnityEngine.Sprite> { null, null, null, null, null };
        popup.templateSample.gameObject.SetActive(false);
    }

    /// <summary>
    /// Prepares the prefab, presses the view's new-project button, and returns the only popup now
    /// open.
    /// </summary>
    private static CreateNewProjectPopup OpenNewProject(HomeView view)
    {
        SetNewProjectPrefab();
        view.newProjectBtn.onClick.Invoke();
        return UnityEngine.Object.FindObjectsOfType<CreateNewProjectPopup>().Single();
    }

    [Fact]
    public void CreatingABlankProjectOpensTheEditorOnItsFirstSceneAndAnARProjectNeedsATarget()
    {
        TestUser.SignIn("new");
        HomePage.AddProject("old");
        HomeView view = HomePage.Open();
        StateBase before = HomePage.EnterHomeState(view);
        try
        {
            CreateNewProjectPopup popup = OpenNewProject(view);
            // The user has no image target yet: an AR project can't be made.
            Assert.Equal("ar", popup.projectData.proj_type);
            Assert.False(popup.okBtn.interactable);

            popup.SwitchProjType("ar_slam");
            Assert.True(popup.okBtn.interactable);
            popup.profileSetting.projectNameInputField.text = "fresh";
            // Category index 13 is Music, as the saved category checks.
            popup.categorySetting.categoryDropdown.value = 13;
            popup.okBtn.onClick.Invoke();
            TestHost.RunUntil(() => MainMono.Instance.currentState is EditState);

            ProjectData project = EngineStatus.currentProjectData;
            Assert.Equal("fresh", project.proj_name);
            Assert.Equal("ar_slam", project.proj_type);
            Assert.Equal(new[] { "Music" }, project.category);
            // A new project defaults to the app and web platforms and belongs to the signed-in
            // user.
            Assert.Equal(new[] { "app", "web" }, project.proj_platform);
            Assert.Equal(User.Instance.ID, project.user_id);
            Assert.Same(project.scenes.Single(), EngineStatus.currentSceneData);
            Assert.Equal("ar_slam", EngineStatus.currentSceneData.info.type);
            // The project opens in the editor unsaved, so it has no id yet.
            Assert.Equal("", project.proj_id);
        }
        finally
        {
            HomePage.Leave(before);
        }
    }

    [Fact]
    public void CreatingAProjectFromATemplateCopiesItsTargetAndResourcesIntoTheUsersLibrary()
    {
        TestUser.SignIn("tmpl");
        HomeView view = HomePage.Open();
        StateBase before = HomePage.EnterHomeState(view);
        try
        {
            CreateNewProjectPopup popup = OpenNewProject(view);
            // The test server offers exactly one template project.
            TemplateItem template = popup.templateProjects.Single();
            Assert.Equal("template-ar-card", template.projectData.proj_id);
            template.selectToggle.isOn = true;
            popup.okBtn.onClick.Invoke();
            TestHost.RunUntil(() => MainMono.Instance.currentState is EditState);

            ProjectData project = EngineStatus.currentProjectData;
            Assert.Equal("", project.proj_id);
            Assert.Equal(User.Instance.ID, project.user_id);
            Assert.False(project.isPublish);
            Assert.Same(project.scenes[0], EngineStatus.currentSceneData);
            // The template's target is copied into the user's library, and the project and its
            // first scene both refer to the copy.
            string targetId = (string)TestUser.Post("get_img_targets", new JObject { { "user_id", User.Instance.ID } })["data"]["list"].Single()["target_id"];
            Assert.Equal(new[] { targetId }, project.target_ids);
            Assert.Equal(new[] { targetId }, project.scenes[0].target_ids);
            JArray resources = (JArray)TestUser.Post("get_res", new JObject { { "user_id", User.Instance.ID } })["data"]["list"];
            // The template's image resource is copied as the user's only resource, while the
            // online model keeps its shared id.
            Assert.Equal((string)resources.Single()["res_id"], project.scenes[0].objs[0].res_id);
            Assert.Equal("online-model-triangle", project.scenes[0].objs[1].res_id);
        }
        finally
        {
            HomePage.Leave(before);
        }
    }

    /// <summary>
    /// Creates a project from the only template, as job 27 does, and waits for the editor.
    /// </summary>
    private static void CopyTemplate(HomeView view)
    {
        // The template is selected by its toggle before OK; the call returns once the editor state
        // is current.
        CreateNewProjectPopup popup = OpenNewProject(view);
        popup.templateProjects.Single().selectToggle.isOn = true;
        popup.okBtn.onClick.Invoke();
        TestHost.RunUntil(() => MainMono.Instance.currentState is EditState);
    }

    /// <summary>
    /// A template scene object showing the template resource resId, as its JSON.
    /// </summary>
    private static JObject TemplateObject(string resId, string type, JObject typeAttr)
    {
        // The object id and name are built from resId, so every object made here stays unique per
        // resource.
        return JObject.FromObject(new ObjectData { res_id = resId, typeAttr = typeAttr, generalAttr = { obj_id = "obj-" + resId, obj_name = resId, obj_type = type } });
    }

    [Fact]
    public void CopyingATemplateTwiceCopiesItsModelEachTimeAndLinksItsQuizMediaToTheCopies()
    {
        TestUser.SignIn("tmplquiz");
        // The template also shows a model of its own and a quiz whose question and option show the
        // template's image.
        JObject box = new JObject
        {
            { "user_id", "template" }, { "res_id", "template-res-box" }, { "res_name", "Box" }, { "main_type", "model" }, { "sub_type", "glb" },
            { "res_url", TestHost.Server.BaseUrl + "/sample-bucket/Catalogue/model.glb" }, { "snapshot_url", TestHost.Server.BaseUrl + "/sample-bucket/Catalogue/preview.png" }, { "size", "1 KB" }
        };
        TestHost.Server.Store.Resources["template-res-box"] = box;
        // A quiz question whose question and option each show the template's orange image by its
        // template id.
        JObject question = new JObject
        {
            { "trigger_type", "Directly" }, { "target_id", "" }, { "allowRandom", false }, { "option_type", "Option_Image" }, { "cover_url", "" },
            { "questions_json", new JArray(TemplateObject("template-res-orange", "image", new JObject())) },
            { "options_json", new JArray(TemplateObject("template-res-orange", "image", new JObject())) }, { "answer_list", new JArray(0) }
        };
        JObject quiz = new JObject { { "module", new JObject { { "name", "quiz" }, { "trigger", "" }, { "question_list", new JArray(question) }, { "display_order_list", new JArray() } } } };
        // The box model and the quiz are appended to the template's scene after its orange image
        // and triangle model, as objects 2 and 3.
        JArray objs = (JArray)TestHost.Server.Store.Projects["template-ar-card"]["scenes"][0]["objs"];
        objs.Add(TemplateObject("template-res-box", "model", new JObject()));
        objs.Add(TemplateObject("quiz", "module", quiz));
        // The editor's thumbnail camera, which photographs the model's copy.
        UnityEngine.GameObject camera = new UnityEngine.GameObject("ObjectImageCamera");
        camera.AddComponent<UnityEngine.Camera>().enabled = false;
        camera.AddComponent<ObjectImageSnapshot>();
        try
        {
            for (int copy = 1; copy <= 2; copy++)
            {
                HomeView view = HomePage.Open();
                StateBase before = HomePage.EnterHomeState(view);
                try
                {
                    CopyTemplate(view);

                    ProjectData project = EngineStatus.currentProjectData;
                    JArray resources = (JArray)TestUser.Post("get_res", new JObject { { "user_id", User.Instance.ID } })["data"]["list"];
                    // Each copy adds two resources, the orange image and the box model, so after
                    // copy n the user has 2n.
                    Assert.Equal(copy * 2, resources.Count);
                    // The model's copy is the newest resource and the orange image's copy the one
                    // before it.
                    Assert.Equal((string)resources[resources.Count - 1]["res_id"], project.scenes[0].objs[2].res_id);
                    string orangeId = project.scenes[0].objs[0].res_id;
                    Assert.Equal((string)resources[resources.Count - 2]["res_id"], orangeId);
                    JToken copied = project.scenes[0].objs[3].typeAttr["module"]["question_list"][0];
                    // Both the quiz question and its option are relinked to this copy's orange
                    // resource, not to the template's id.
                    Assert.Equal(new[] { orangeId, orangeId }, new[] { (string)copied["questions_json"][0]["res_id"], (string)copied["options_json"][0]["res_id"] });
                }
                finally
                {
                    HomePage.Leave(before);
                }
            }
        }
        finally
        {
            UnityEngine.Object.Destroy(camera);
            // Index 3 is removed before index 2, so the second removal still hits the box object.
            objs.RemoveAt(3);
            objs.RemoveAt(2);
            TestHost.Server.Store.Resources.Remove("template-res-box");
        }
    }

    [Fact]
    public void ATemplateWhoseResourceTargetOrLogicCannotBeCopiedStillOpensAndKeepsTheTemplatesIds()
    {
        TestUser.SignIn("tmplgone");
        JObject resources = TestHost.Server.Store.Resources;
        JToken orange = resources["template-res-orange"];
        // The template's image resource is removed so it cannot be copied; it is put back in the
        // finally block.
        resources.Remove("template-res-orange");
        // The user's plan holds no more targets, and the template's logic file is gone.
        for (int i = 0; i < 5; i++)
        {
            // Five targets are stored for the user, leaving the plan no room for the template's
            // target copy.
            TestHost.Server.Store.Targets["full-" + User.Instance.ID + i] = new JObject { { "user_id", User.Instance.ID }, { "target_id", "full-" + User.Instance.ID + i } };
        }
        JObject template = (JObject)TestHost.Server.Store.Projects["template-ar-card"];
        string lostXml = TestHost.Server.BaseUrl + "/sample-bucket/Users/template/XML/gone";
        // The template's logic list points at a file that does not exist in storage.
        template["xml_urls"] = new JArray(lostXml);
        HomeView view = HomePage.Open();
        StateBase before = HomePage.EnterHomeState(view);
        try
        {
            CopyTemplate(view);

            ProjectData project = EngineStatus.currentProjectData;
            Assert.Same(project.scenes[0], EngineStatus.currentSceneData);
            // Where copying fails the project keeps the template's own ids, for the resource, the
            // target and the logic URL alike, and still opens on its first scene.
            Assert.Equal("template-res-orange", project.scenes[0].objs[0].res_id);
            Assert.Equal("online-model-triangle", project.scenes[0].objs[1].res_id);
            Assert.Equal(new[] { "template-target-green" }, project.target_ids);
            Assert.Equal(new[] { "template-target-green" }, project.scenes[0].target_ids);
            Assert.Equal(new[] { lostXml }, project.xml_urls);
        }
        finally
        {
            // The template's logic list and resource are put back so later tests see the original
            // template.
            template["xml_urls"] = new JArray();
            resources["template-res-orange"] = orange;
            HomePage.Leave(before);
        }
    }

    [Fact]
    public void CopyingAProjectWhoseLogicListHasAnEmptyEntryCopiesItsLogic()
    {
        TestUser.SignIn("copyxml");
        // Built locally with a stored snapshot, so CopyProject has a snapshot to copy.
        ProjectData project = DataHelper.Instance.GetNewProjectData("ar");
        project.snapshot_url = HomePage.PutFile("Users/" + User.Instance.ID + "/ProjectSnapshot/" + System.Guid.NewGuid().ToString("N") + ".png", "preview.png");
        // The scene's logic file (its bytes are copied as they are).
        string xml = HomePage.PutFile("Users/" + User.Instance.ID + "/XML/" + System.Guid.NewGuid().ToString("N"), "image.png");
        project.scenes[0].xml_url = xml;
        // The project's logic list holds the scene's file and a null entry.
        project.xml_urls = new System.Collections.Generic.List<string> { xml, null };

        // Copied directly, without the home page, with an empty list as its second argument.
        ProjectData copy = TestHost.Await(new ProjectCopyPaste().CopyProject(project, new System.Collections.Generic.List<string>()));
        // The logic file is copied to a new URL under the user's XML folder.
        Assert.NotEqual(xml, copy.scenes[0].xml_url);
        Assert.Contains("/Users/" + User.Instance.ID + "/XML/", copy.scenes[0].xml_url);
        // The copy's logic list maps the scene's old URL to the new one and keeps the null entry
        // in place.
        Assert.Equal(new[] { copy.scenes[0].xml_url, null }, copy.xml_urls);
    }
}
