/*
 * Drives the editor's module workflow end to end. Each editor test signs a test user in and opens
 * a new project. It builds the module-list items and fills in the inspector editors that the test
 * scene lacks, then drags modules in, edits them through their editors and checks what the server
 * stores after upload. The trigger popup prefab is built once behind a static flag, and the quiz
 * and point card editor prefabs are patched only while they still lack the added parts, since
 * these prefabs outlive a single test. Each test that opens the editor closes it in a finally
 * block, after switching back to the 3D view if needed. The last two tests build a quiz and its
 * question editors directly, without opening the editor.
 */
using System.Linq;
using Engine;
using Garmetor.Data;
using Garmetor.Module;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Section 11 of the jobs: the modules (quiz, scratch card, point card) dragged from the resource
/// box into the scene, edited and saved with the project.
/// </summary>
public class ModuleTests : ProgramTest
{
    /// <summary>
    /// Static, so it survives from one test to the next within the run: the first SetPrefabs call
    /// builds the popup prefab and later calls return at once.
    /// </summary>
    static bool prefabSet;

    // The quiz trigger popup's prefab, its object list a dropdown.
    static void SetPrefabs()
    {
        if (prefabSet)
        {
            return;
        }
        prefabSet = true;
        var popup = TestHost.Prefab<QuizTriggerPopup>("Popup/QuizTriggerPopup");
        var list = new GameObject("objList", typeof(RectTransform));
        list.transform.SetParent(popup.transform);
        // The tests later pick the trigger object by matching option text on this dropdown, so it
        // must be in place before any quiz is dropped.
        popup.objList = list.AddComponent<DropDownExtension>();
    }

    static ResourceData SignIn(string prefix)
    {
        // Signs a fresh user in under the prefix, gives them one model resource named Box and
        // loads the library. It then returns that resource from storage; First throws if the load
        // did not bring Box in, so a failed upload fails here rather than later.
        TestUser.SignIn(prefix);
        TestUser.AddResource("Box", "model", "glb", "model.glb");
        TestUser.LoadLibrary();
        return DataStorage.Instance.UserResourceData.GetAllData().Cast<ResourceData>().First(r => r.res_name == "Box");
    }

    // A module of the resource box's list, as its prefab gives it (the name is the module's).
    static ModuleItem Item(ResourceBox box, string name, bool is2D, bool allowAR, bool allowSLAM)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(box.transform);
        var item = go.AddComponent<ModuleItem>();
        MainScene.FillWidgets(item);
        // allow3D and allow2D are always set opposite, so an item belongs to one view. allowAR and
        // allowSLAM decide which project kinds accept it; the first test expects a quiz with
        // allowSLAM false to be refused in an ar_slam project.
        item.allow3D = !is2D;
        item.allow2D = is2D;
        item.allowAR = allowAR;
        item.allowSLAM = allowSLAM;
        item.SetUp(box);
        // SetActive is given the view and scene type current at build time; the tests build their
        // items after switching views, so this state matches the view they drop into.
        item.SetActive(EngineStatus.CurrentViewMode == Mode.Mode3D, EngineStatus.currentSceneData.info.type);
        return item;
    }

    // The right panel's button between the 3D view and the 2D (screen) view.
    static void SwitchView()
    {
        Object.FindObjectOfType<RightPanel>().viewModeBtn.onClick.Invoke();
        // Clicking the button reloads the view; the test waits until the editor reports it loaded,
        // then runs one more frame so work queued for the next frame has run.
        TestHost.RunUntil(() => EditorScene.Loaded());
        FramePump.RunFrame();
    }

    // Leaves the editor in its 3D view, as it opens.
    static void Close()
    {
        if (EngineStatus.CurrentViewMode == Mode.Mode2D)
        {
            SwitchView();
        }
        EditorScene.Close();
    }

    // Drags the module from the list and drops it on the 3D view; gives the object it made.
    static GameObject Drop(ModuleItem item)
    {
        var before = EngineObject.objects.Select(tag => tag.gameObject).ToList();
        // The drag handlers get null event data, so the hover window set here is what places the
        // drop on the main view.
        EngineStatus.CurrentHoverWindow = Window.Main;
        item.OnBeginDrag(null);
        item.OnEndDrag(null);
        TestHost.RunUntil(() => EditorScene.Loaded());
        FramePump.RunFrame();
        // Gives null when the drop was refused. Objects listed before the drop are left out, so a
        // module already in the scene never matches, and the main_type check skips non-module
        // objects such as the box model. SingleOrDefault throws if one drop made two new module
        // objects.
        return EngineObject.objects.Select(tag => tag.gameObject).SingleOrDefault(o => !before.Contains(o) && o.GetComponent<EngineTag>().ObjectData.resourceData.main_type == "module");
    }

    // The texts of the alarms showing.
    static string[] Alarms()
    {
        return Object.FindObjectsOfType<AlarmPopup>().Select(a => a.contentText.text).ToArray();
    }

    [Fact]
    public void ModulesDraggedIntoTheSceneAreBuiltRegisteredAndOnlyOneCardMayExist()
    {
        ResourceData box = SignIn("module");
        SetPrefabs();
        // A new ar_slam project; its kind is what refuses the quiz item whose allowSLAM is false.
        EditMediator editor = EditorScene.Open(DataHelper.Instance.GetNewProjectData("ar_slam"));
        PrepareEditorPrefabs(editor);
        try
        {
            ResourceBox resourceBox = editor.GetHierarchy().leftPanel.resourceBox;
            // A module not allowed in this kind of project, or in this view, is not dropped.
            Assert.Null(Drop(Item(resourceBox, "Quiz", false, true, false)));
            // This card is 2D while the editor is still in the 3D view it opened in, so here the
            // view refuses it, not the project kind.
            Assert.Null(Drop(Item(resourceBox, "Scratch_Card", true, false, true)));

            // The cards are laid on the screen, in the 2D view.
            SwitchView();
            // Built after the switch so SetActive sees the 2D view.
            ModuleItem scratch = Item(resourceBox, "Scratch_Card", true, false, true);
            ModuleItem point = Item(resourceBox, "Point_Card", true, true, true);

            GameObject card = Drop(scratch);
            Assert.NotNull(card);
            // One module registered, the scratch card; the two refused drops above added none.
            Assert.Equal(1, ModuleRegister.Instance.GetModuleBaseCount());
            Assert.NotNull(card.GetComponent<ScratchCard>());
            // The dropped module becomes the only selected object.
            Assert.Equal(new[] { card }, EngineSelection.Objects);
            ObjectData cardData = EngineStatus.currentSceneData.objs.Single(o => o.resourceData.main_type == "module");
            // The module name kept in typeAttr is lower case, unlike the item's name Scratch_Card.
            Assert.Equal("scratch_card", (string)cardData.typeAttr["module"]["name"]);
            Assert.Contains(editor.GetHierarchy().hierarchyItemDatas2D, d => d.obj == card);

            // Another card is refused while one is in the scene.
            Assert.Null(Drop(point));
            Assert.Contains(I2.Loc.LocalizationManager.GetTranslation("Msg/Module/AnotherModuleContent", false), Alarms());
            // Closing the alarm keeps it out of later alarm and popup lookups.
            PopupView.RemovePopup();

            // A quiz (in the 3D view) asks for its trigger first: a placed object starts it.
            SwitchView();
            // This quiz allows both AR and SLAM, so the ar_slam project accepts it in the 3D view.
            ModuleItem quizItem = Item(resourceBox, "Quiz", false, true, true);
            GameObject model = null;
            // The box model is placed first so the trigger popup has an object to list.
            TestHost.Await(resourceBox.Create3DObj(new ResourceBox.ResourceItemData { res = box }));
            model = EngineObject.objects.Single(t => t.ObjectData.resourceData.main_type == "model").gameObject;
            // Counted before the drag because the quiz object only appears once the popup is
            // confirmed, which Drop's one-frame lookup would miss.
            var before = EngineObject.objects.Count;
            EngineStatus.CurrentHoverWindow = Window.Main;
            quizItem.OnBeginDrag(null);
            quizItem.OnEndDrag(null);
            FramePump.RunFrame();
            var popup = Object.FindObjectsOfType<QuizTriggerPopup>().Single(p => p.gameObject.activeInHierarchy);
            // OK stays disabled until a trigger is chosen.
            Assert.False(popup.okBtn.interactable);
            popup.objToggle.isOn = true;
            // Selects the option whose text is the box's resource name.
            popup.objList.value = popup.objList.options.FindIndex(o => o.text == "Box");
            Assert.True(popup.okBtn.interactable);
            popup.okBtn.onClick.Invoke();
            // Waits for exactly one new object, the quiz, and for the editor to finish loading.
            TestHost.RunUntil(() => EngineObject.objects.Count == before + 1 && EditorScene.Loaded());
            FramePump.RunFrame();
            Quiz quiz = EngineObject.objects.Select(t => t.GetComponent<Quiz>()).Single(q => q != null);
            // The trigger kept on the quiz is the box object's obj_id.
            Assert.Equal(model.GetComponent<EngineTag>().ObjectData.generalAttr.obj_id, quiz.trigger);
            // Two modules now: the scratch card and the quiz.
            Assert.Equal(2, ModuleRegister.Instance.GetModuleBaseCount());

            TestHost.Await(editor.UploadProject());
            // Reads the project back from the server: first project, first scene, its objs array.
            JArray saved = (JArray)TestUser.Post("Editor/GetProjectScenes", new JObject { { "user_id", User.Instance.ID }, { "project_ids", new JArray(EngineStatus.currentProjectData.proj_id) } })["data"]["projects"][0]["scenes"][0]["objs"];
            // Sorted so the check does not hang on the order the server returns objects in.
            Assert.Equal(new[] { "quiz", "scratch_card" }, saved.Where(o => (string)o["res_id"] == "quiz" || (string)o["res_id"] == "scratch_card")
                .Select(o => (string)o["typeAttr"]["module"]["name"]).OrderBy(n => n).ToArray());
        }
        finally
        {
            // In finally so a failed assertion still closes the editor and the next test opens a
            // fresh one.
            Close();
        }
        FramePump.RunFrame();
        // The test expects the modules to have left the register once a frame has run after the
        // close.
        Assert.Equal(0, ModuleRegister.Instance.GetModuleBaseCount());
    }

    // The inspector's module editors as their prefabs give them: the parts the test scene's
    // filling leaves out, and no module of their own (the selected object's is set at run time).
    static void PrepareEditorPrefabs(EditMediator editor)
    {
        // The prefabs are shared by every test. So the quiz editor is patched only while it lacks
        // a UIColorHandler, and the point card editor only while its button has no target graphic.
        // The scratch card's options are simply replaced each time.
        foreach (GameObject prefab in Object.FindObjectOfType<RightPanel>().inspectorWindow.prefabEditor)
        {
            foreach (ModuleBase held in prefab.GetComponentsInChildren<ModuleBase>(true))
            {
                // DestroyImmediate removes them at once rather than at the end of the frame.
                Object.DestroyImmediate(held.gameObject);
            }
            if (prefab.GetComponent<QuizEditor>() is QuizEditor quiz && quiz.openEditorBtn.GetComponent<UIColorHandler>() == null)
            {
                quiz.openEditorBtn.gameObject.AddComponent<UIColorHandler>();
                // Each dropdown gets three options numbered by index, so the values the tests
                // assign have options to select.
                Options(quiz.timerDropDown, 3);
                Options(quiz.scoreDropDown, 3);
            }
            if (prefab.GetComponent<ScratchCardEditor>() is ScratchCardEditor scratch)
            {
                Options(scratch.backgroundTypeDropdown, 2);
            }
            if (prefab.GetComponent<PointCardEditor>() is PointCardEditor point && point.pickColorButton.targetGraphic == null)
            {
                Options(point.backgroundTypeDropdown, 3);
                // Gives the button a target graphic; the null check above makes this happen once
                // per prefab.
                point.pickColorButton.targetGraphic = point.pickColorButton.gameObject.AddComponent<UnityEngine.UI.Image>();
            }
        }
    }

    // The inspector's editor of type T for the selected object.
    static T InspectorEditor<T>() where T : Component
    {
        // The content is fetched first, then two frames run so the inspector has built the
        // selected object's editors. Single throws if there is no editor of type T under the
        // content, or more than one.
        var content = Object.FindObjectOfType<RightPanel>().inspectorWindow.scrollView.content;
        FramePump.RunFrame();
        FramePump.RunFrame();
        return content.GetComponentsInChildren<T>().Single();
    }

    static void Options(UnityEngine.UI.Dropdown dropdown, int count)
    {
        // Options are labelled with their index, 0 to count - 1; for example, a count of 3 gives
        // "0", "1", "2".
        dropdown.options = Enumerable.Range(0, count).Select(i => new UnityEngine.UI.Dropdown.OptionData(i.ToString())).ToList();
    }

    static QuizTriggerPopup TriggerPopup()
    {
        // One frame lets the popup open; Single then requires exactly one active trigger popup.
        FramePump.RunFrame();
        return Object.FindObjectsOfType<QuizTriggerPopup>().Single(p => p.gameObject.activeInHierarchy);
    }

    static JObject SavedModule(string name)
    {
        // Sends the same scene query as the first test and returns the typeAttr.module object of
        // the one saved object whose res_id is name; Single throws if the scene holds none or two.
        JObject reply = TestUser.Post("Editor/GetProjectScenes", new JObject { { "user_id", User.Instance.ID }, { "project_ids", new JArray(EngineStatus.currentProjectData.proj_id) } });
        JArray objs = (JArray)reply["data"]["projects"][0]["scenes"][0]["objs"];
        return (JObject)objs.Single(o => (string)o["res_id"] == name)["typeAttr"]["module"];
    }

    [Fact]
    public void TheQuizEditorSetsScoreTimerRetryPopupsLoginAndTriggerAndTheyAreSaved()
    {
        ResourceData box = SignIn("quizedit");
        SetPrefabs();
        EditMediator editor = EditorScene.Open(DataHelper.Instance.GetNewProjectData("ar_slam"));
        PrepareEditorPrefabs(editor);
        try
        {
            ResourceBox resourceBox = editor.GetHierarchy().leftPanel.resourceBox;
            // The box is placed before the quiz so the popup can list it when the trigger is
            // changed later.
            TestHost.Await(resourceBox.Create3DObj(new ResourceBox.ResourceItemData { res = box }));
            string boxId = EngineObject.objects.Single(t => t.ObjectData.resourceData.main_type == "model").ObjectData.generalAttr.obj_id;
            ModuleItem quizItem = Item(resourceBox, "Quiz", false, true, true);
            EngineStatus.CurrentHoverWindow = Window.Main;
            quizItem.OnBeginDrag(null);
            quizItem.OnEndDrag(null);
            QuizTriggerPopup popup = TriggerPopup();
            // With dirToggle on instead of an object, the quiz is made with an empty trigger.
            popup.dirToggle.isOn = true;
            popup.okBtn.onClick.Invoke();
            TestHost.RunUntil(() => EngineObject.objects.Any(t => t.GetComponent<Quiz>() != null) && EditorScene.Loaded());
            Quiz quiz = EngineObject.objects.Select(t => t.GetComponent<Quiz>()).Single(q => q != null);
            Assert.Equal("", quiz.trigger);

            QuizEditor quizEditor = InspectorEditor<QuizEditor>();
            // The quiz editor in the inspector is bound to the new quiz, which is the selection.
            Assert.Same(quiz, quizEditor.module);
            // The score field is locked at the default score type; choosing Total unlocks it.
            Assert.False(quizEditor.scoreInputField.interactable);

            quizEditor.scoreDropDown.value = (int)ScoreType.Total;
            Assert.True(quizEditor.scoreInputField.interactable);
            quizEditor.scoreInputField.text = "-5";
            // Only onEndEdit is raised by hand: -5 is clamped to 0 on the quiz and the field is
            // rewritten to "0".
            quizEditor.scoreInputField.onEndEdit.Invoke("-5");
            Assert.Equal(0, quiz.totalScore);
            Assert.Equal("0", quizEditor.scoreInputField.text);
            // From here, setting a text or value alone is expected to reach the quiz through the
            // widgets' change events, without onEndEdit.
            quizEditor.scoreInputField.text = "100";
            quizEditor.timerDropDown.value = (int)TimerType.Total;
            quizEditor.timerInputField.text = "30";
            quizEditor.allowRetryToggle.isOn = true;
            quizEditor.forceLoginToggle.isOn = true;
            quizEditor.showEndPopupToggle.isOn = false;
            Assert.Equal(new object[] { 100, TimerType.Total, 30, true, true, false }, new object[] { quiz.totalScore, quiz.timerType, quiz.totalTime, quiz.allowRetry, quiz.forceLogin, quiz.showEndPopup });

            // The box now starts the quiz.
            quizEditor.triggerBtn.onClick.Invoke();
            popup = TriggerPopup();
            Assert.True(popup.dirToggle.isOn);
            popup.objToggle.isOn = true;
            popup.objList.value = popup.objList.options.FindIndex(o => o.text == "Box");
            popup.okBtn.onClick.Invoke();
            Assert.Equal(boxId, quiz.trigger);
            // Adds one question, so question_list is saved with one entry.
            quizEditor.AddFirstCell();

            TestHost.Await(editor.UploadProject());
            JObject saved = SavedModule("quiz");
            // The start popup, never touched, is saved as true, and the score and timer types are
            // saved by name.
            Assert.Equal(new object[] { "Total", 100, "Total", 30, true, true, true, false, boxId, 1 },
                new object[] { (string)saved["score_type"], (int)saved["total_score"], (string)saved["timer_type"], (int)saved["total_time"],
                    (bool)saved["allow_retry"], (bool)saved["force_login"], (bool)saved["show_start_popup"], (bool)saved["show_end_popup"],
                    (string)saved["trigger"], ((JArray)saved["question_list"]).Count });

            // Without the start popup there is no timer.
            quizEditor.showStartPopupToggle.isOn = false;
            Assert.Equal(TimerType.Off, quiz.timerType);
            Assert.False(quizEditor.timerDropDown.interactable);
            // Only the timer type is turned off; the total time stays at 30.
            Assert.Equal(30, quiz.totalTime);
        }
        finally
        {
            Close();
        }
    }

    [Fact]
    public void TheScratchCardEditorSetsThePrizeChanceThePasswordAndTheBackgroundAndKeepsOnePrize()
    {
        SignIn("scratchedit");
        // Sets the popup prefabs so the alarm raised on deleting the last prize can open.
        HomePage.SetPopupPrefabs();
        EditMediator editor = EditorScene.Open(DataHelper.Instance.GetNewProjectData("ar_slam"));
        PrepareEditorPrefabs(editor);
        try
        {
            SwitchView();
            ModuleItem item = Item(editor.GetHierarchy().leftPanel.resourceBox, "Scratch_Card", true, false, true);
            GameObject cardObj = Drop(item);
            ScratchCard card = cardObj.GetComponent<ScratchCard>();
            // The card builds its scratcher some time after the drop; the editor is opened only
            // once it exists.
            TestHost.RunUntil(() => card.scratcher != null);

            ScratchCardEditor cardEditor = InspectorEditor<ScratchCardEditor>();
            // Waits until the editor lists the card's one default prize.
            TestHost.RunUntil(() => cardEditor.prizeRoot.GetComponentsInChildren<PrizeEditor>().Length == 1);
            PrizeEditor prize = cardEditor.prizeRoot.GetComponentInChildren<PrizeEditor>();
            TestHost.RunUntil(() => prize.probabilityInputField.text == "20");
            // The default prize takes 20, so 100 - 20 = 80 remains.
            Assert.Equal("80", cardEditor.remainProbabilityText.text);
            Assert.Equal("Scratch Card", cardEditor.backgroundText.text);
            Assert.Equal("1234", cardEditor.rewardPasswordInputField.text);

            // A chance above what is free is cut to it.
            prize.probabilityInputField.text = "150";
            // 150 is cut to 100, all that is free with one prize, so 100 - 100 = 0 remains.
            Assert.Equal(100f, card.cards[0].awards[0].probability);
            Assert.Equal("100", prize.probabilityInputField.text);
            Assert.Equal("0", cardEditor.remainProbabilityText.text);
            prize.probabilityInputField.text = "35.5";
            // 100 - 35.5 = 64.5; fractions are kept.
            Assert.Equal("64.5", cardEditor.remainProbabilityText.text);

            // The last prize stays.
            prize.deleteBtn.onClick.Invoke();
            Assert.Contains(I2.Loc.LocalizationManager.GetTranslation("EditPage/Module/ReachPointCardLimit", false), Alarms());
            PopupView.RemovePopup();
            // The alarm carries the ReachPointCardLimit message, and the prize list keeps its one
            // entry.
            Assert.Single(card.cards[0].awards);

            cardEditor.rewardPasswordInputField.text = "5678";
            cardEditor.backgroundTypeDropdown.value = 1;
            // Background type 1 clears both the background id and its label.
            Assert.Equal("", card.backgroundID);
            Assert.Equal("", cardEditor.backgroundText.text);

            TestHost.Await(editor.UploadProject());
            JObject saved = SavedModule("scratch_card");
            Assert.Equal("5678", (string)saved["rewardPassword"]);
            Assert.Equal("", (string)saved["backgroundID"]);
            Assert.Equal(35.5, (double)saved["cards"][0]["awards"][0]["probability"]);
        }
        finally
        {
            Close();
        }
    }

    [Fact]
    public void ThePointCardGetsTheScenesTargetAsItsPointAndItsEditorKeepsTheRewardCountWithinThePoints()
    {
        SignIn("pointedit");
        HomePage.SetPopupPrefabs();
        // Adds an image target for the user on the server and reads its id from the reply.
        string targetId = (string)TestUser.Post("add_img_target_via_client", new JObject
        {
            { "user_id", User.Instance.ID }, { "target_name", "Poster" },
            { "image_url", TestHost.Server.BaseUrl + "/sample-bucket/Catalogue/target.png" }
        })["data"]["target_id"];
        // Reloads the user's resources so the new target is known before the project uses it.
        TestHost.Await(DataHelper.Instance.SetupAllUserResource(User.Instance.ID));
        ProjectData project = DataHelper.Instance.GetNewProjectData("ar");
        // The ar project's scene gets the target; the point card dropped below takes its point
        // from it.
        project.scenes[0].target_ids.Add(targetId);
        EditMediator editor = EditorScene.Open(project);
        PrepareEditorPrefabs(editor);
        try
        {
            SwitchView();
            // This card allows AR but not SLAM, matching the ar project.
            ModuleItem item = Item(editor.GetHierarchy().leftPanel.resourceBox, "Point_Card", true, true, false);
            PointCard card = Drop(item).GetComponent<PointCard>();
            Assert.Equal(targetId, card.points.Single().targetID);

            PointCardEditor cardEditor = InspectorEditor<PointCardEditor>();
            TestHost.RunUntil(() => cardEditor.pointsRoot.GetComponentsInChildren<PointItem>().Length == 1);
            // Defaults: one point, a reward count of 1 and password 1234.
            Assert.Equal(new[] { "1", "1", "1234" }, new[] { cardEditor.pointCountText.text, cardEditor.rewardCountInputField.text, cardEditor.rewardPasswordInputField.text });

            // No more points can be asked for than the card holds; text that is no number is put back.
            cardEditor.rewardCountInputField.text = "0";
            cardEditor.rewardCountInputField.text = "3";
            // 3 is more than the card's one point, so both the card and the field are cut back to
            // 1.
            Assert.Equal(1, card.canRewardPointCount);
            Assert.Equal("1", cardEditor.rewardCountInputField.text);
            cardEditor.rewardCountInputField.text = "many";
            cardEditor.rewardCountInputField.onEndEdit.Invoke("many");
            Assert.Equal("1", cardEditor.rewardCountInputField.text);
            cardEditor.rewardPasswordInputField.text = "9999";

            TestHost.Await(editor.UploadProject());
            JObject saved = SavedModule("point_card");
            Assert.Equal("9999", (string)saved["rewardPassword"]);
            Assert.Equal(1, (int)saved["canRewardPointCount"]);
            Assert.Equal(targetId, (string)saved["points"][0]["targetID"]);
        }
        finally
        {
            Close();
        }
        FramePump.RunFrame();
        // As in the first test, the register is expected to be empty one frame after the close.
        Assert.Equal(0, ModuleRegister.Instance.GetModuleBaseCount());
    }

    // The IoT module's sensor panel prefab: a block per reading, four battery bars, the leak signs.
    static void SetSensorPanelPrefab()
    {
        const string path = "Prefabs/Page/EditPage/Module/IOT/PriroNiaView";
        // Returns early once the prefab is registered, so later tests reuse the one built here.
        if (Resources.Load<GameObject>(path) != null)
        {
            return;
        }
        // Under an inactive holder the prefab itself never wakes.
        var holder = new GameObject("prefab " + path);
        holder.SetActive(false);
        var view = new GameObject("PriroNiaView", typeof(RectTransform));
        view.transform.SetParent(holder.transform);
        // Template builds the panel under the view. Activating it under the still-inactive holder
        // keeps it inactive in the hierarchy.
        var panel = EditorScene.Template<PriroNiaPanel>(view.transform).GetComponent<PriroNiaPanel>();
        panel.gameObject.SetActive(true);
        panel.gameObject.AddComponent<DynamicMesh>();
        // The three sample particle objects are switched off inside the prefab.
        foreach (ParticleMovement sample in new[] { panel.tVOCManager.tvoc10Sample, panel.tVOCManager.tvoc50Sample, panel.tVOCManager.tvoc100Sample })
        {
            sample.gameObject.SetActive(false);
        }
        // Eight data blocks, each with a value Text and a Graph Image child. The IoT test looks up
        // its CO2 and Temperature blocks in this list through GetIdx.
        for (int i = 0; i < 8; i++)
        {
            var block = new PriroNiaPanel.DataBlock { root = new GameObject("Block" + i, typeof(RectTransform)).transform };
            block.root.SetParent(panel.transform);
            block.valueText = block.root.gameObject.AddComponent<UnityEngine.UI.Text>();
            block.GraphImg = new GameObject("Graph", typeof(RectTransform)).AddComponent<UnityEngine.UI.Image>();
            block.GraphImg.transform.SetParent(block.root);
            panel.dataBlocks.Add(block);
        }
        panel.batteryLevelImg = Enumerable.Range(0, 4).Select(i => new GameObject("Bar" + i)).ToArray();
        panel.waterLeakageImg = Enumerable.Range(0, 2).Select(i => new GameObject("Leak" + i)).ToArray();
        // All six parts are parented under the panel so they belong to the prefab.
        foreach (GameObject part in panel.batteryLevelImg.Concat(panel.waterLeakageImg))
        {
            part.transform.SetParent(panel.transform);
        }
        // The view, and the panel under it, is stored under path for Resources.Load to find.
        Resources.SetPrefab(path, view);
    }

    // A module object of a saved scene, its module under the name its Bake writes.
    static ObjectData SavedModuleObject(string resId, JObject module)
    {
        // An object at the origin, unrotated and at unit scale. Its res_id, sub_type and res_name
        // are all resId, and main_type is module, which is how the tests tell module objects
        // apart.
        ObjectData data = DataHelper.Instance.GetEmptyObjectData3D(new ResourceData { res_id = resId, main_type = "module", sub_type = resId, res_name = resId },
            Vector3.zero, Quaternion.identity, Vector3.one, Vector3.zero);
        data.typeAttr.Add("module", module);
        return data;
    }

    [Fact]
    public void AColoringTargetAndAnIotSensorOfASavedProjectLoadAndTheSensorShowsTheServicesReadings()
    {
        SignIn("iot");
        SetSensorPanelPrefab();
        ProjectData project = DataHelper.Instance.GetNewProjectData("ar_slam");
        project.proj_name = "Sensors";
        project.user_id = User.Instance.ID;
        // An iot module of brand 0 and sensor type 1, aimed at the test server's /Prod path with
        // two URL parameters, one header and an update rate of 0.2.
        project.scenes[0].objs.Add(SavedModuleObject("iot", new JObject
        {
            { "name", "iot" }, { "subject_name", "Greenhouse" }, { "brand_type", 0 }, { "sensor_type", 1 },
            { "domain", TestHost.Server.BaseUrl + "/Prod" }, { "input_url_para_list", new JArray("farm", "sensor-7") },
            { "input_header_list", new JArray("grower") }, { "update_rate", 0.2 }
        }));
        project.scenes[0].objs.Add(SavedModuleObject("coloring_target", new JObject
        {
            { "name", "coloring_target" }, { "obj_id", "page" }, { "mesh_name", "Page" }, { "material_name", "Paper" }
        }));
        // The project is created on the server with both objects. The returned id is set after the
        // project joins local storage, and the scene is then fetched by that id.
        string projId = (string)TestUser.Post("Editor/CreateProject", project.ToJson())["data"]["proj_id"];
        DataStorage.Instance.ProjectData.AddData(project);
        project.proj_id = projId;
        TestHost.Await(DataHelper.Instance.GetProjectScene(User.Instance.ID, projId));

        EditorScene.Open(project);
        try
        {
            IOT iot = EngineObject.objects.Select(t => t.GetComponent<IOT>()).Single(m => m != null);
            ColoringTarget coloring = EngineObject.objects.Select(t => t.GetComponent<ColoringTarget>()).Single(m => m != null);
            // The material name is expected with the " (Instance)" suffix Unity gives a material
            // copied for one renderer.
            Assert.Equal(new[] { "Page", "Paper (Instance)" }, new[] { coloring.meshName, coloring.materialName });
            // Bake writes the module back under the name coloring_target.
            Assert.Equal("coloring_target", (string)coloring.Bake()["name"]);
            // Two modules loaded from the saved scene: the sensor and the coloring target.
            Assert.Equal(2, ModuleRegister.Instance.GetModuleBaseCount());

            // The second brand has no panel: switched to it as the IoT editor does, the sensor
            // runs and stops with nothing shown.
            iot.brandType = 1;
            iot.SwitchModule();
            iot.Init();
            iot.Go();
            FramePump.RunFrame();
            Assert.Null(iot.GetComponentInChildren<PriroNiaPanel>());
            iot.Dispose();
            iot.brandType = 0;
            // Back to brand 0, whose panel prefab SetSensorPanelPrefab built.
            iot.SwitchModule();

            // Run, the sensor polls the IoT service and its panel shows the device's readings.
            iot.Init();
            iot.Go();
            PriroNiaPanel panel = null;
            // The lambda assigns panel while it polls. The wait ends once the panel exists and its
            // CO2 block shows a value in ppm, with 10 as the wait's limit.
            TestHost.RunUntil(() => (panel = iot.GetComponentInChildren<PriroNiaPanel>()) != null && panel.dataBlocks[panel.GetIdx("CO2")].valueText.text.EndsWith(" ppm"), 10);
            Assert.EndsWith("℃", panel.dataBlocks[panel.GetIdx("Temperature")].valueText.text);
            Assert.False(panel.loadingImg.activeSelf);

            // A device the service refuses (no user header) shows the panel offline.
            iot.inputHeaderList[0] = "";
            // The running sensor picks up the cleared header without a restart, and the loading
            // image turns back on.
            TestHost.RunUntil(() => panel.loadingImg.activeSelf, 10);
            iot.Dispose();
        }
        finally
        {
            Close();
        }
    }

    [Fact]
    public void PlayingAMultipleChoiceQuestionMarksTheRightPicksAndKeepsItsAnswers()
    {
        Quiz quiz = new GameObject("Quiz").AddComponent<Quiz>();
        try
        {
            // A scoring text question with several answers, whose right answers are options 1 and
            // 2.
            QuestionItem question = new QuestionItem { optionType = OptionType.MutiOption_Text, activeScore = true };
            question.answerList.AddRange(new[] { 1, 2 });
            quiz.questionList.Add(question);
            // The display order holds index 0, the quiz's only question.
            quiz.displayOrderList = new System.Collections.Generic.List<int> { 0 };
            bool? right = null;
            // OnOptionClick does nothing; the test watches only the correct and wrong callbacks,
            // and each one records its verdict in right.
            quiz.OnOptionClick = (type, index) => { };
            quiz.OnClickCorrect = next => right = true;
            quiz.OnClickWrong = next => right = false;

            // Options 1 and 2 picked, then the submit button (0).
            quiz.OptionClick(1);
            quiz.OptionClick(2);
            quiz.OptionClick(0);
            Assert.True(right);
            // Picking options leaves the question's stored answers unchanged.
            Assert.Equal(new[] { 1, 2 }, question.answerList);
        }
        finally
        {
            Object.Destroy(quiz.gameObject);
        }
    }

    [Fact]
    public void AQuestionKeepsItsOwnScoreAndTimeWhileTheQuizScoresAndTimesAsAWhole()
    {
        GameObject root = new GameObject("QuestionEditor");
        try
        {
            QuizItem item = root.AddComponent<QuizItem>();
            item.module = root.AddComponent<Quiz>();
            // Both editors are set up under custom scoring and timing, and the quiz is then
            // switched to Total for both.
            item.module.scoreType = ScoreType.Custom;
            item.module.timerType = TimerType.Custom;
            item.currentQuestion = new QuestionItem { score = 7, timeLimit = 20 };
            QuestionScoreEditor score = root.AddComponent<QuestionScoreEditor>();
            MainScene.FillWidgets(score);
            QuestionTimerEditor timer = root.AddComponent<QuestionTimerEditor>();
            MainScene.FillWidgets(timer);
            score.Setup(item);
            timer.Setup(item);

            item.module.scoreType = ScoreType.Total;
            item.module.timerType = TimerType.Total;
            score.UpdateUI();
            timer.UpdateUI();
            // Under Total the fields show 0 and 60 rather than the question's 7 and 20, while the
            // question keeps its own values.
            Assert.Equal(new[] { "0", "60" }, new[] { score.scoreInputField.text, timer.timerInputField.text });
            Assert.Equal(new[] { 7, 20 }, new[] { item.currentQuestion.score, item.currentQuestion.timeLimit });
        }
        finally
        {
            Object.Destroy(root);
        }
    }
}
