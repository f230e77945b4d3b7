/*
 * Drives the edit page end to end. Each test signs in a user whose library holds two models, opens
 * a new project through EditorScene.Open, acts through the page's buttons, hotkeys and panel
 * methods, and checks both the live scene (EngineObject.objects, hierarchy rows, inspector
 * editors) and the project data the server returns. Work that runs over frames is waited for with
 * TestHost.RunUntil, mostly paired with EditorScene.Loaded. Every test that opens the editor calls
 * EditorScene.Close in finally, so the next test starts on the state machine it found; the last
 * test builds a Stage and no editor.
 */
using System.Collections.Generic;
using System.Linq;
using Engine;
using Garmetor.Data;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Section 6 of the jobs: the edit page (EditState → EditView → EditMediator) and what is done in it.
/// </summary>
public class EditorTests : ProgramTest
{
    /// <summary>
    /// Signs a user in and loads the user's resources as the home page does before the editor.
    /// </summary>
    static void SignIn(string prefix)
    {
        TestUser.SignIn(prefix);
        // Both names are looked up later by Resource, and a placed object takes its resource's
        // name, which is what ObjectNames returns ("Box", "Crate").
        foreach (string name in new[] { "Box", "Crate" })
        {
            // Models of the user's library, their file in the stand-in storage.
            TestUser.AddResource(name, "model", "glb", "model.glb");
        }
        // The library is loaded only after both resources are added, so DataStorage's user
        // resources already hold them when Resource searches.
        TestUser.LoadLibrary();
        TestHost.Await(new HomeModel().GetProjects());
    }

    static ResourceData Resource(string name)
    {
        // First throws if no resource has the name, so a missing library entry fails the test here
        // and not inside the editor.
        return DataStorage.Instance.UserResourceData.GetAllData().Cast<ResourceData>().First(r => r.res_name == name);
    }

    /// <summary>
    /// Places a library resource in the scene as dropping it from the resource box does.
    /// </summary>
    static GameObject Place(EditMediator editor, ResourceData resource)
    {
        // Objects that exist before the drop are noted so the new one can be told from an earlier
        // object of the same resource, since several tests place the same model more than once.
        var before = new HashSet<GameObject>(EngineObject.objects.Select(tag => tag.gameObject));
        TestHost.Await(editor.GetHierarchy().leftPanel.resourceBox.Create3DObj(new ResourceBox.ResourceItemData { res = resource }));
        // Single throws unless exactly one object of this resource is new.
        return EngineObject.objects.Where(tag => tag.ObjectData.res_id == resource.res_id).Select(tag => tag.gameObject).Single(o => !before.Contains(o));
    }

    /// <summary>
    /// The project's scenes as the stand-in server holds them.
    /// </summary>
    static JArray ServerScenes(string projId)
    {
        // The server is asked directly and not through the editor, so the check sees what was
        // stored.
        JObject reply = TestUser.Post("Editor/GetProjectScenes", new JObject { { "user_id", User.Instance.ID }, { "project_ids", new JArray(projId) } });
        // One project id is sent, so the reply's first project is this one.
        return (JArray)reply["data"]["projects"][0]["scenes"];
    }

    [Fact]
    public void ANewProjectOpensInTheEditorAndIsSavedToTheServerWithItsSceneAndObject()
    {
        SignIn("edit");
        ProjectData project = DataHelper.Instance.GetNewProjectData("ar_slam");
        EditMediator editor = EditorScene.Open(project);
        try
        {
            // Open sets currentSceneData to the first scene; Same shows the page kept that object
            // and did not build a copy.
            Assert.Same(project.scenes[0], EngineStatus.currentSceneData);
            Assert.NotNull(EngineObject.root3D);
            GameObject text = Place(editor, Resource("Box"));
            // A placed 3D object hangs directly under root3D.
            Assert.Same(EngineObject.root3D.transform, text.transform.parent);
            // Placing adds the object's data to the scene as well as building its GameObject.
            Assert.Single(project.scenes[0].objs);

            // A new project has no proj_id until this upload, which is why the id is checked only
            // after it.
            TestHost.Await(editor.UploadProject());

            Assert.False(string.IsNullOrEmpty(project.proj_id));
            Assert.True(editor.hasSaved);
            JArray scenes = ServerScenes(project.proj_id);
            JToken scene = Assert.Single(scenes);
            Assert.Equal(project.scenes[0].info.id, (string)scene["info"]["id"]);
            // The live object's ObjTag id matches the saved object's generalAttr.obj_id, linking
            // the scene to the stored data.
            Assert.Equal(text.GetComponent<ObjTag>().obj_id, (string)scene["objs"][0]["generalAttr"]["obj_id"]);
        }
        finally
        {
            EditorScene.Close();
        }
    }

    /// <summary>
    /// Switches scene as the scene list does and runs frames until the scene is built.
    /// </summary>
    static void Switch(ScenePanel scenes, SceneData scene)
    {
        // The new scene is built over frames; waiting for both conditions means the old scene's
        // objects are gone and the loading popup has closed before anything is asserted.
        scenes.SwitchScene(scene);
        TestHost.RunUntil(() => EngineStatus.currentSceneData == scene && EditorScene.Loaded());
    }

    /// <summary>
    /// Whether an alarm popup shows the message (a term, shown translated).
    /// </summary>
    static bool Shown(string message)
    {
        // The popup shows the translated text, so the term is translated before it is compared.
        return Object.FindObjectsOfType<AlarmPopup>().Any(popup => popup.contentText.text == I2.Loc.LocalizationManager.GetTranslation(message, false));
    }

    /// <summary>
    /// Names are sorted so comparisons do not depend on the order in which objects were created.
    /// </summary>
    static string[] ObjectNames()
    {
        // Beside the scene's objects the editor holds the hierarchy's scene row.
        return EngineObject.objects.Select(tag => tag.ObjectData).Where(o => o.resourceData.main_type != "scene")
            .Select(o => o.generalAttr.obj_name).OrderBy(n => n).ToArray();
    }

    [Fact]
    public void ScenesAreAddedUpToThePlanAndSwitchingKeepsEachScenesObjects()
    {
        SignIn("scenes");
        ProjectData project = DataHelper.Instance.GetNewProjectData("ar_slam");
        EditMediator editor = EditorScene.Open(project);
        try
        {
            ScenePanel scenes = Object.FindObjectOfType<ScenePanel>();
            Place(editor, Resource("Box"));
            scenes.AddScene();
            scenes.AddScene();
            // A new project starts with one scene; two AddScene calls give three, and the scene
            // list has one item for each.
            Assert.Equal(3, project.scenes.Count);
            Assert.Equal(3, scenes.sceneItemList.Count);
            // The free plan holds 3 scenes: a fourth asks for a subscription.
            scenes.AddScene();
            // The refused scene adds nothing to the project.
            Assert.Equal(3, project.scenes.Count);
            Assert.True(Shown("Payment/SubscriptionPromot"));
            // The subscription popup is removed so it does not sit over later clicks or checks.
            PopupView.RemovePopup();

            SceneData first = project.scenes[0], second = project.scenes[1];
            Switch(scenes, second);
            // The second scene starts empty: the Box stayed in the first.
            Assert.Empty(ObjectNames());
            Place(editor, Resource("Crate"));
            Place(editor, Resource("Box"));
            Switch(scenes, first);
            // Switching back rebuilds the first scene with only its Box; then the second shows
            // both its objects, sorted as "Box", "Crate".
            Assert.Equal(new[] { "Box" }, ObjectNames());
            Switch(scenes, second);
            Assert.Equal(new[] { "Box", "Crate" }, ObjectNames());
            // The data agrees with what was shown: one object, two objects, none in the third
            // scene.
            Assert.Single(first.objs);
            Assert.Equal(2, second.objs.Count);
            Assert.Empty(project.scenes[2].objs);
        }
        finally
        {
            EditorScene.Close();
        }
    }

    /// <summary>
    /// Holds the keys down for a frame and lets them go, as the user presses a hotkey.
    /// </summary>
    static void Press(params int[] keys)
    {
        // Keys are held through one frame so HotKeyReader sees them down, then released and
        // another frame run so it sees them up; without the second frame a following Press could
        // look like a key still held.
        foreach (int key in keys)
        {
            Input.SetKey((KeyCode)key, true);
        }
        TestHost.RunUntil(() => true);
        FramePump.RunFrame();
        foreach (int key in keys)
        {
            Input.SetKey((KeyCode)key, false);
        }
        FramePump.RunFrame();
    }

    /// <summary>
    /// KeyCode values kept as ints and cast back in Press. Command with D duplicates, Backspace
    /// deletes and Command with Z undoes, as the assertions below show.
    /// </summary>
    const int Command = 310, KeyD = 100, KeyZ = 122, Backspace = 8;

    [Fact]
    public void HotkeysDuplicateDeleteAndUndoTheSelectionButNotWhileAQuizIsEdited()
    {
        SignIn("keys");
        EditMediator editor = EditorScene.Open(DataHelper.Instance.GetNewProjectData("ar_slam"));
        try
        {
            Place(editor, Resource("Box"));
            // The placed box is the selection that the duplicate hotkey copies.
            Press(Command, KeyD);
            // Duplication finishes over frames, so the count is waited for before the data is
            // checked.
            TestHost.RunUntil(() => ObjectNames().Length == 2);
            Assert.Equal(2, EngineStatus.currentSceneData.objs.Count);

            // With usingQuiz set the reader ignores Backspace, so the count is asserted straight
            // after Press with nothing to wait for.
            HotKey.HotKeyReader.Instance.usingQuiz = true;
            Press(Backspace);
            Assert.Equal(2, ObjectNames().Length);
            HotKey.HotKeyReader.Instance.usingQuiz = false;

            Press(Backspace);
            TestHost.RunUntil(() => ObjectNames().Length == 1);
            Assert.Single(EngineStatus.currentSceneData.objs);
            // Undo brings back the deleted object, both in the scene and in the scene's data.
            Press(Command, KeyZ);
            TestHost.RunUntil(() => ObjectNames().Length == 2);
            Assert.Equal(2, EngineStatus.currentSceneData.objs.Count);
        }
        finally
        {
            // The flag is cleared here too: Open creates the HotKeyReader only when none exists,
            // so the same reader outlives this test, and a flag left set would silence hotkeys in
            // later tests.
            HotKey.HotKeyReader.Instance.usingQuiz = false;
            EditorScene.Close();
        }
    }

    /// <summary>
    /// The hierarchy's row showing the object.
    /// </summary>
    static HierarchyItem Row(EditMediator editor, GameObject obj)
    {
        // A row is matched to the object through the 3D hierarchy data and the name its input
        // field shows. Inactive rows, such as the hidden item templates, are skipped, and Single
        // throws if two active rows match, for example two objects with the same name.
        return editor.GetHierarchy().GetComponentsInChildren<HierarchyItem>().Single(row => row.gameObject.activeInHierarchy
            && editor.GetHierarchy().hierarchyItemDatas3D.Any(d => d.obj == obj && row.objectInputField.text == d.data.generalAttr.obj_name));
    }

    [Fact]
    public void TheHierarchyRenamesHidesLocksAndDeletesObjects()
    {
        SignIn("tree");
        EditMediator editor = EditorScene.Open(DataHelper.Instance.GetNewProjectData("ar_slam"));
        try
        {
            GameObject box = Place(editor, Resource("Box"));
            GameObject crate = Place(editor, Resource("Crate"));
            HierarchyItem row = Row(editor, box);

            // Assigning the text raises the field's change event, and the rename reaches the
            // object's data with no frame run.
            row.objectInputField.text = "Chair";
            Assert.Equal("Chair", box.GetComponent<EngineTag>().ObjectData.generalAttr.obj_name);
            // Hiding turns off the GameObject and clears the saved active flag; the data is found
            // by the new name "Chair".
            row.eyeButton.onClick.Invoke();
            Assert.False(box.activeSelf);
            Assert.False(EngineStatus.currentSceneData.objs.First(o => o.generalAttr.obj_name == "Chair").generalAttr.active);
            // Locking makes the object unselectable and takes it out of the selection.
            row.lockButton.onClick.Invoke();
            Assert.False(box.GetComponent<EngineTag>().canSelect);
            Assert.DoesNotContain(box, EngineSelection.Objects);

            // Only the crate is selected, so the delete button removes it and leaves "Chair" in
            // both the data and the hierarchy's 3D rows.
            EngineSelection.Objects = new List<GameObject> { crate };
            editor.GetHierarchy().deleteBtn.onClick.Invoke();
            TestHost.RunUntil(() => ObjectNames().Length == 1);
            Assert.Equal(new[] { "Chair" }, EngineStatus.currentSceneData.objs.Select(o => o.generalAttr.obj_name).ToArray());
            Assert.Single(editor.GetHierarchy().hierarchyItemDatas3D);
        }
        finally
        {
            EditorScene.Close();
        }
    }

    [Fact]
    public void AGroupMovedIntoAnotherObjectKeepsItsChildrenInTheirOrder()
    {
        SignIn("group");
        ProjectData project = DataHelper.Instance.GetNewProjectData("ar_slam");
        EditMediator editor = EditorScene.Open(project);
        try
        {
            Hierarchy tree = editor.GetHierarchy();
            // Four objects in the order Box, Crate, Crate, Box; ids[0] to ids[3] follow that
            // order.
            string[] ids = new[] { "Box", "Crate", "Crate", "Box" }.Select(name => Place(editor, Resource(name)).GetComponent<ObjTag>().obj_id).ToArray();
            string[] Rows() => tree.hierarchyItemDatas3D.Select(row => row.data.generalAttr.obj_id).ToArray();
            Hierarchy.HierarchyItemData Row(string id) => tree.hierarchyItemDatas3D.Single(row => row.data.generalAttr.obj_id == id);
            // The two crates dropped on the first box, which lists them last first.
            EngineSelection.Objects = new List<GameObject> { Row(ids[1]).obj, Row(ids[2]).obj };
            // PutObjectInChild moves the current selection under the given row's object, as a drop
            // on that row does.
            tree.PutObjectInChild(Row(ids[0]));
            // Rows are listed flat: a parent first, then its children, with the second crate ahead
            // of the first.
            Assert.Equal(new[] { ids[0], ids[2], ids[1], ids[3] }, Rows());

            // The scene built again from its saved objects, then the group dropped on the other box.
            ScenePanel scenes = Object.FindObjectOfType<ScenePanel>();
            // A second scene gives somewhere to switch to; switching away and back rebuilds the
            // first scene from its saved objects, so matching rows show the order was saved and
            // not only drawn.
            scenes.AddScene();
            Switch(scenes, project.scenes[1]);
            Switch(scenes, project.scenes[0]);
            Assert.Equal(new[] { ids[0], ids[2], ids[1], ids[3] }, Rows());
            EngineSelection.Objects = new List<GameObject> { Row(ids[0]).obj };
            // The box that holds the crates is moved under the last box and takes its children
            // with it.
            tree.PutObjectInChild(Row(ids[3]));
            Assert.Equal(new[] { ids[3], ids[0], ids[2], ids[1] }, Rows());
            // The scene's saved objects follow the same order as the rows.
            Assert.Equal(new[] { ids[3], ids[0], ids[2], ids[1] }, EngineStatus.currentSceneData.objs.Select(o => o.generalAttr.obj_id).ToArray());
        }
        finally
        {
            EditorScene.Close();
        }
    }

    [Fact]
    public void TheMenuExportsTheProjectStartsANewOneAndOpensTheExportedFile()
    {
        SignIn("menu");
        ProjectData project = DataHelper.Instance.GetNewProjectData("ar_slam");
        project.proj_name = "Exported";
        EditMediator editor = EditorScene.Open(project);
        try
        {
            // The menu's buttons are on the head panel.
            MenuBar menu = Object.FindObjectOfType<HeadPanel>().menuBar;
            Place(editor, Resource("Box"));
            // A fresh temporary path for each run, with the extension of an exported project.
            string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.Guid.NewGuid().ToString("N") + ".valvovex");
            // The next file dialog returns this path without asking.
            SFB.StandaloneFileBrowser.AnswerNextPanelWith(file);
            menu.saveFileBtn.onClick.Invoke();
            // Export has finished once the file exists and the loading popup has closed.
            TestHost.RunUntil(() => System.IO.File.Exists(file) && EditorScene.Loaded());

            menu.newFileBtn.onClick.Invoke();
            // The new project is a different object of the same type, with no objects and its name
            // shown in the head panel.
            TestHost.RunUntil(() => EngineStatus.currentProjectData != null && EngineStatus.currentProjectData != project && EditorScene.Loaded());
            Assert.Equal("ar_slam", EngineStatus.currentProjectData.proj_type);
            Assert.Empty(ObjectNames());
            Assert.Equal(EngineStatus.currentProjectData.proj_name, Object.FindObjectOfType<HeadPanel>().projectNameInputFieldPlus.text);

            SFB.StandaloneFileBrowser.AnswerNextPanelWith(file);
            menu.openFileBtn.onClick.Invoke();
            // Waits for the import to load or for an alarm; the next assertion then turns an alarm
            // into a failure that shows its message, not a timeout.
            TestHost.RunUntil(() => (EngineStatus.currentProjectData != null && EngineStatus.currentProjectData.proj_name == "Exported" && EditorScene.Loaded()) || Object.FindObjectOfType<AlarmPopup>() != null);
            Assert.Null(Object.FindObjectOfType<AlarmPopup>()?.contentText.text);
            Assert.Equal(new[] { "Box" }, ObjectNames());
            // The opened file becomes a project of the signed-in user.
            Assert.Equal(User.Instance.ID, EngineStatus.currentProjectData.user_id);
        }
        finally
        {
            EditorScene.Close();
        }
    }

    [Fact]
    public void ThePublishMenuItemPublishesTheOpenProjectAndKeepsTheUser()
    {
        SignIn("menupublish");
        ProjectData project = DataHelper.Instance.GetNewProjectData("ar_slam");
        // Publishing asks for a category; without one it stops with a message, as a later test
        // shows.
        project.category.Add("education");
        EditMediator editor = EditorScene.Open(project);
        try
        {
            string user = User.Instance.ID;
            Object.FindObjectOfType<HeadPanel>().menuBar.publishFileBtn.onClick.Invoke();
            Object.FindObjectOfType<PublishProjectPopup>().okbutton.onClick.Invoke();
            // The share popup appears once the publish request has finished.
            TestHost.RunUntil(() => Object.FindObjectOfType<SuccessUploadPopup>() != null);
            // Publishing keeps the same user and the same open project object.
            Assert.Equal(user, User.Instance.ID);
            Assert.Same(project, EngineStatus.currentProjectData);
            JObject reply = TestUser.Post("Editor/GetProjects", new JObject { { "user_id", user } });
            // The user has exactly one project and it is flagged as published.
            Assert.True((bool)Assert.Single((JArray)reply["data"]["projects"])["isPublish"]);
        }
        finally
        {
            EditorScene.Close();
        }
    }

    [Fact]
    public void LeavingForTheHomePageAsksFirstThenLogsTheSavedProjectAndClosesIt()
    {
        SignIn("home");
        // Gives the home page its prefab, so leaving the editor has a page to go to.
        LoginPage.SetHomePrefab();
        ProjectData project = DataHelper.Instance.GetNewProjectData("ar_slam");
        EditMediator editor = EditorScene.Open(project);
        try
        {
            HeadPanel head = Object.FindObjectOfType<HeadPanel>();
            Place(editor, Resource("Box"));
            // Saved first so the project has a proj_id for the log entry checked below; the save's
            // popup is then removed.
            TestHost.Await(editor.UploadProject());
            PopupView.RemovePopup();

            // The home button asks first; its second button answers no and the editor stays open.
            head.homeButton.onClick.Invoke();
            Object.FindObjectOfType<AlarmPopup>().secondBtn.onClick.Invoke();
            TestHost.RunUntil(() => true);
            Assert.IsType<EditState>(MainMono.Instance.currentState);
            Assert.Same(project, EngineStatus.currentProjectData);

            head.homeButton.onClick.Invoke();
            // The first button leaves: the project is closed, the scene emptied and the visit
            // logged.
            Object.FindObjectOfType<AlarmPopup>().firstBtn.onClick.Invoke();
            LoginPage.WaitForHome();
            Assert.Null(EngineStatus.currentProjectData);
            Assert.Empty(ObjectNames());
            JArray logs = (JArray)TestHost.Server.Store.Logs["project_log"];
            // The log holds an entry naming both the project and the user.
            Assert.Contains(logs, log => (string)log["proj_id"] == project.proj_id && (string)log["user_id"] == User.Instance.ID);
        }
        finally
        {
            EditorScene.Close();
        }
    }

    [Fact]
    public void TheInspectorShowsTheSelectionsEditorsAndItsTransformFieldsMoveTheObjectWithUndo()
    {
        SignIn("inspect");
        // The picture is added after SignIn loaded the library, so the user's resources are set up
        // again to include it.
        TestUser.AddResource("Picture", "image", "png", "image.png");
        TestHost.Await(DataHelper.Instance.SetupAllUserResource(User.Instance.ID));
        EditMediator editor = EditorScene.Open(DataHelper.Instance.GetNewProjectData("ar_slam"));
        try
        {
            InspectorWindow inspector = Object.FindObjectOfType<RightPanel>().inspectorWindow;
            GameObject box = Place(editor, Resource("Box"));
            // The inspector builds its editors over frames after the selection changes.
            TestHost.RunUntil(() => inspector.GetComponentInChildren<TransformEditor3D>() != null);
            Assert.Equal("Box", inspector.selectObjName.text);
            // A 3D object gets only the 3D transform editor.
            Assert.Null(inspector.GetComponentInChildren<TransformEditor2D>());

            TransformEditor3D transform = inspector.GetComponentInChildren<TransformEditor3D>();
            TestHost.RunUntil(() => true);
            // The field is focused and two frames run so it is being edited when its text changes;
            // the change then moves the object at once.
            transform.postionInputX.ActivateInputField();
            FramePump.RunFrame();
            FramePump.RunFrame();
            transform.postionInputX.text = "2.5";
            Assert.Equal(2.5f, box.transform.localPosition.x);
            // The saved transform string starts with the x position followed by a comma.
            Assert.StartsWith("2.5,", box.GetComponent<EngineTag>().ObjectData.transformAttr.transform[0]);
            transform.postionInputX.DeactivateInputField();
            // Deactivating ends the edit first, so undo returns the position to 0.
            EngineUndoHelper.Undo();
            Assert.Equal(0f, box.transform.localPosition.x);

            // With nothing selected the transform editor closes.
            EngineSelection.Objects = new List<GameObject>();
            TestHost.RunUntil(() => inspector.GetComponentInChildren<TransformEditor3D>() == null);

            // In the 2D view a deleted picture's transform editor closes without an update for
            // the selection that is gone.
            Object.FindObjectOfType<RightPanel>().viewModeBtn.onClick.Invoke();
            TestHost.RunUntil(() => EditorScene.Loaded());
            TestHost.Await(editor.GetHierarchy().leftPanel.resourceBox.Create2DObj(new ResourceBox.ResourceItemData { res = Resource("Picture") }));
            TestHost.RunUntil(() => inspector.GetComponentInChildren<TransformEditor2D>() != null);
            // Exceptions reach the test only as Unity log messages, so they are collected through
            // the log callback; the handler is removed before asserting so later logs do not add
            // to the list.
            var thrown = new List<string>();
            Application.LogCallback log = (message, stack, type) => { if (type == LogType.Exception) thrown.Add(message); };
            Application.logMessageReceived += log;
            editor.GetHierarchy().deleteBtn.onClick.Invoke();
            FramePump.RunFrame();
            Application.logMessageReceived -= log;
            Assert.Empty(thrown);
            Assert.Null(inspector.GetComponentInChildren<TransformEditor2D>());
        }
        finally
        {
            EditorScene.Close();
        }
    }

    [Fact]
    public void ABuiltInCurveIsAddedAndAWebViewNeedsAPlanThatHasIt()
    {
        SignIn("builtin");
        EditMediator editor = EditorScene.Open(DataHelper.Instance.GetNewProjectData("ar_slam"));
        try
        {
            ResourceBox box = editor.GetHierarchy().leftPanel.resourceBox;
            // The built-in curve needs no library resource: its res_id is "Curve" and it carries
            // an EngineBezierCellGroup.
            box.CreateAbsObj(AbstractResItem.AbstractResType.Curve);
            TestHost.RunUntil(() => ObjectNames().Contains("Curve") && EditorScene.Loaded());
            Assert.NotNull(EngineObject.objects.Single(t => t.ObjectData.res_id == "Curve").GetComponent<EngineBezierCellGroup>());

            // The free plan has no web views: the subscription is offered and nothing is added.
            box.CreateAbsObj(AbstractResItem.AbstractResType.WebView);
            // The promotion is checked at once, with no frame run, because it appears during the
            // call.
            Assert.True(Shown("Payment/SubscriptionPromot"));
            PopupView.RemovePopup();
            // A frame later there is still no web view; the scene holds only the curve.
            TestHost.RunUntil(() => true);
            Assert.DoesNotContain("WebView", ObjectNames());
            Assert.Single(EngineStatus.currentSceneData.objs);
        }
        finally
        {
            EditorScene.Close();
        }
    }

    [Fact]
    public void ResettingAWebViewIn2DStoresItsFixedSize()
    {
        SignIn("webreset");
        // A plan of the ProA type lasting 30 days, then loaded into the client's payment data so
        // the editor allows web views.
        TestHost.Server.SetPlan(User.Instance.ID, "ProA", System.DateTime.Now.AddDays(30).ToString("yyyy-MM-dd"));
        TestHost.Await(DataHelper.Instance.SetupPaymentData(User.Instance.ID));
        // The 2D web view's prefab.
        TestHost.Prefab<Vuplex.WebView.CanvasWebViewPrefab>("CanvasWebViewPrefab");
        EditMediator editor = EditorScene.Open(DataHelper.Instance.GetNewProjectData("ar_slam"));
        try
        {
            // The view mode button switches the editor to the 2D view.
            Object.FindObjectOfType<RightPanel>().viewModeBtn.onClick.Invoke();
            TestHost.RunUntil(() => EditorScene.Loaded());
            editor.GetHierarchy().leftPanel.resourceBox.CreateAbsObj(AbstractResItem.AbstractResType.WebView);
            TestHost.RunUntil(() => EngineObject.objects.Any(t => t.ObjectData.res_id == "WebView") && EditorScene.Loaded());
            GameObject web = EngineObject.objects.Single(t => t.ObjectData.res_id == "WebView").gameObject;
            EngineSelection.Objects = new List<GameObject> { web };
            TransformEditor2D transform = null;
            // The editor is kept from inside the wait, so the test holds the instance that was
            // found.
            TestHost.RunUntil(() => (transform = Object.FindObjectOfType<RightPanel>().inspectorWindow.GetComponentInChildren<TransformEditor2D>()) != null);
            web.GetComponent<RectTransform>().sizeDelta = new Vector2(300, 200);
            // A frame runs so the editor sees the changed size before the reset.
            FramePump.RunFrame();

            transform.restButton.onClick.Invoke();
            // Reset sets the same fixed size on the live RectTransform and in the saved rect
            // transform, formatted by AsString.
            Assert.Equal(new Vector2(720, 405), web.GetComponent<RectTransform>().sizeDelta);
            Assert.Equal(new Vector2(720, 405).AsString(), web.GetComponent<EngineTag>().ObjectData.transformAttr.rect_transform[0].size_delta);
        }
        finally
        {
            EditorScene.Close();
        }
    }

    [Fact]
    public void PublishingNeedsACategoryThenSavesThePublishedProjectAndItsPrivacy()
    {
        SignIn("publish");
        ProjectData project = DataHelper.Instance.GetNewProjectData("ar_slam");
        EditMediator editor = EditorScene.Open(project);
        try
        {
            HeadPanel head = Object.FindObjectOfType<HeadPanel>();
            Place(editor, Resource("Box"));
            head.publishButton.onClick.Invoke();
            PublishProjectPopup confirm = Object.FindObjectOfType<PublishProjectPopup>();
            // Turned off here so the saved project reports show_target as false.
            confirm.showTargetToggle.isOn = false;
            confirm.okbutton.onClick.Invoke();
            Assert.True(Shown("Msg/CategoryNotSetting"));
            // With no category nothing is uploaded, so the project still has no id.
            Assert.True(string.IsNullOrEmpty(project.proj_id));

            project.category.Add("education");
            head.publishButton.onClick.Invoke();
            Object.FindObjectOfType<PublishProjectPopup>().okbutton.onClick.Invoke();
            TestHost.RunUntil(() => Object.FindObjectOfType<SuccessUploadPopup>() != null);
            SuccessUploadPopup share = Object.FindObjectOfType<SuccessUploadPopup>();
            // The privacy at dropdown index 1 is what the server later holds as permission 2.
            share.prvacyDropdown.value = 1;
            share.okBtn.onClick.Invoke();
            // A destroyed component compares equal to null under Unity's equality, so this waits
            // until the share popup is gone.
            TestHost.RunUntil(() => share == null);

            JObject reply = TestUser.Post("Editor/GetProjects", new JObject { { "user_id", User.Instance.ID } });
            JToken saved = Assert.Single((JArray)reply["data"]["projects"]);
            Assert.Equal(project.proj_id, (string)saved["proj_id"]);
            Assert.True((bool)saved["isPublish"]);
            Assert.False((bool)saved["show_target"]);
            Assert.Equal(2, (int)saved["permission"]);
            // The published scene holds the one placed box.
            Assert.Single(ServerScenes(project.proj_id)[0]["objs"]);
        }
        finally
        {
            EditorScene.Close();
        }
    }

    [Fact]
    public void ReplacingAnObjectsResourceFromTheInspectorKeepsItsPlace()
    {
        SignIn("replace");
        EditMediator editor = EditorScene.Open(DataHelper.Instance.GetNewProjectData("ar_slam"));
        try
        {
            InspectorWindow inspector = Object.FindObjectOfType<RightPanel>().inspectorWindow;
            GameObject box = Place(editor, Resource("Box"));
            // Moved as the transform tools do: the object and its data.
            box.transform.localPosition = new Vector3(3, 0, 1);
            // The data is given the same position so the replacement reads it from there.
            box.GetComponent<EngineTag>().ObjectData.transformAttr = DataHelper.Instance.GetCustomTransformAttr3D(box.transform.localPosition, Quaternion.identity, Vector3.one, Vector3.zero);
            TestHost.RunUntil(() => inspector.GetComponentInChildren<TransformEditor3D>() != null);

            inspector.replaceButton.onClick.Invoke();
            SelectPopup picker = Object.FindObjectOfType<SelectPopup>();
            // The picker's rows are a non-public list read by reflection; each row has a public
            // field res, and FindIndex gives -1 when no row holds "Crate".
            var rows = (System.Collections.IList)typeof(SelectPopup).GetField("resourceItemDatas", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(picker);
            int crate = rows.Cast<object>().ToList().FindIndex(row => (row.GetType().GetField("res").GetValue(row) as ResourceData)?.res_name == "Crate");
            // A row is chosen by its index, as a tap on it does, and OK replaces the object.
            picker.SeleteObj(crate);
            picker.okBtn.onClick.Invoke();
            TestHost.RunUntil(() => ObjectNames().SequenceEqual(new[] { "Crate" }) && EditorScene.Loaded());

            GameObject replaced = EngineObject.objects.Single(t => t.ObjectData.res_id == Resource("Crate").res_id).gameObject;
            // The new object takes the old one's position, is the only object in the data and
            // becomes the selection.
            Assert.Equal(new Vector3(3, 0, 1), replaced.transform.localPosition);
            Assert.Equal(Resource("Crate").res_id, Assert.Single(EngineStatus.currentSceneData.objs).res_id);
            Assert.Equal(new List<GameObject> { replaced }, EngineSelection.Objects);
        }
        finally
        {
            EditorScene.Close();
        }
    }

    [Fact]
    public void DroppingASphericalImageMakesItTheScenesSkyboxInsteadOfAnObject()
    {
        SignIn("skybox");
        TestUser.AddResource("Sky", "spherical_image", "png", "image.png");
        TestHost.Await(DataHelper.Instance.SetupAllUserResource(User.Instance.ID));
        ProjectData project = DataHelper.Instance.GetNewProjectData("ar_slam");
        EditMediator editor = EditorScene.Open(project);
        try
        {
            SceneData.Environment environment = project.scenes[0].environment;
            // A snapshot value set beforehand so the test can see the drop clear it.
            environment.scene_skybox_snapshot_1024 = "old.jpg";
            ResourceData sky = Resource("Sky");
            TestHost.Await(editor.GetHierarchy().leftPanel.resourceBox.Create3DObj(new ResourceBox.ResourceItemData { res = sky }));
            TestHost.RunUntil(() => environment.scene_skybox_res_id == sky.res_id && EditorScene.Loaded());
            // The snapshot is cleared, no object of the sky's resource is added and nothing is
            // selected.
            Assert.Equal("", environment.scene_skybox_snapshot_1024);
            Assert.Empty(project.scenes[0].objs.Where(o => o.res_id == sky.res_id));
            Assert.Empty(EngineSelection.Objects);
        }
        finally
        {
            EditorScene.Close();
        }
    }

    [Fact]
    public void RotatingAGroupTurnsTheObjectsNestedInItOnce()
    {
        using var stage = new Stage("ar");
        GameObject group = stage.Add("text", "", "DefaultResource/Text.glb", "Group");
        GameObject inner = stage.Add("text", "", "DefaultResource/Text.glb", "Inner");
        GameObject label = stage.Add("text", "", "DefaultResource/Text.glb", "Label");
        // Three levels of nesting: Label under Inner under Group.
        inner.transform.SetParent(group.transform);
        label.transform.SetParent(inner.transform);

        // The rotation is set only on the group.
        group.GetComponent<TransformRecorder>().SetReplaceRotation(new Vector3(0, 30, 0));

        // The nested objects turn with the group: their own rotation, which is saved, stays 0.
        Assert.Equal(Vector3.zero, inner.GetComponent<TransformRecorder>().GetReplaceRotation());
        Assert.Equal(Vector3.zero, label.GetComponent<TransformRecorder>().GetReplaceRotation());
    }
}
