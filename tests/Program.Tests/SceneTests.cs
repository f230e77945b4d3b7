/*
 * Checks the editor's scene settings and the placing of objects in a scene, in tests that drive
 * the real editor through its panels and read back both the engine objects and the project data.
 * Each test signs a user in with a fixed library, opens a new project with EditorScene.Open, and
 * closes it in a finally block so the next test starts from a closed editor. Inspector must run
 * before any inspector panel is shown, because it fills in the dropdown choices, slider ranges and
 * graphics that the tests set by index or value. Drop and SwitchView set the global hover window
 * and view mode, and Close puts both back.
 */
using System.Collections.Generic;
using System.Linq;
using Engine;
using Garmetor.Data;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

/// <summary>
/// Section 6 of the jobs, the scene itself: its settings (type, target or skybox, ground shadow,
/// lights) and what is placed in it (library resources, targets, the built-in text and light).
/// </summary>
public class SceneTests : ProgramTest
{
    /// <summary>
    /// Signs a user in with a model, a picture and a 360° picture in the library and the given
    /// number of image targets, loaded as the home page loads them before the editor.
    /// </summary>
    static void SignIn(string prefix, int targets = 0)
    {
        // The prefix keeps each test's user apart from those of the other tests.
        TestUser.SignIn(prefix);
        string files = TestHost.Server.BaseUrl + "/sample-bucket/Catalogue/";
        // Each row holds the resource name, its main type, its sub type and the catalogue file it
        // points at. Pick and Row find resources by the first field, such as "Sky" or "Photo".
        foreach (string[] res in new[] { new[] { "Box", "model", "glb", "model.glb" }, new[] { "Photo", "image", "png", "image.png" }, new[] { "Sky", "spherical_image", "png", "image.png" } })
        {
            TestUser.AddResource(res[0], res[1], res[2], res[3]);
        }
        // Targets are named Poster0, Poster1 and so on. All of them share one picture, so only the
        // name tells them apart.
        for (int i = 0; i < targets; i++)
        {
            TestUser.Post("add_img_target_via_client", new JObject
            {
                { "user_id", User.Instance.ID }, { "target_name", "Poster" + i }, { "image_url", files + "target.png" }
            });
        }
        // The library is loaded only after every resource and target has been added, so the lists
        // the editor reads hold all of them.
        TestUser.LoadLibrary();
    }

    /// <summary>
    /// Gives the inspector's editor prefabs the parts their prefabs hold and the shared templates
    /// leave out (the scene editor's choices, the light editor's ranges, the colour buttons'
    /// images, the transform editor's nine drag fields), and the drop pointer's prefab.
    /// </summary>
    static InspectorWindow Inspector()
    {
        // The drop pointer's prefab is only made when loading fails, so a second call leaves the
        // first prefab in place.
        if (Resources.Load<GameObject>("Prefabs/PositionPointer/positionPointer") == null)
        {
            TestHost.Prefab<SpriteRenderer>("Prefabs/PositionPointer/positionPointer");
        }
        InspectorWindow inspector = Object.FindObjectOfType<RightPanel>().inspectorWindow;
        // Every fill-in below is guarded by an emptiness check on the part it fills. Calling
        // Inspector from several tests therefore never adds a dropdown choice twice or a second
        // Image to a button.
        foreach (GameObject prefab in inspector.prefabEditor)
        {
            // The project types are added in this order, so dropdown value 0 is "ar", 1 is "vr"
            // and 2 is "ar_slam". The tests set and assert these indices.
            if (prefab.GetComponent<SceneEditor>() is SceneEditor scene && scene.projtypeDropdown.options.Count == 0)
            {
                foreach (string type in new[] { "ar", "vr", "ar_slam", "hand", "mix" })
                {
                    scene.projtypeDropdown.options.Add(new UnityEngine.UI.Dropdown.OptionData(type));
                }
                // Skybox choice 0 is a library resource and choice 1 is the device camera.
                scene.skyboxTypeDropdown.options.Add(new UnityEngine.UI.Dropdown.OptionData("Resource"));
                scene.skyboxTypeDropdown.options.Add(new UnityEngine.UI.Dropdown.OptionData("Camera"));
            }
            // The button's missing targetGraphic is the guard for the whole light editor setup, so
            // the ranges and choices are added only once along with it.
            if (prefab.GetComponent<LightEditor>() is LightEditor light && light.pickColorButton.targetGraphic == null)
            {
                light.pickColorButton.targetGraphic = light.pickColorButton.gameObject.AddComponent<UnityEngine.UI.Image>();
                // Intensity is capped at 5, which is why a typed 9 comes out as 5 in the light
                // test.
                light.intensitySlider.maxValue = 5;
                light.rangeSlider.maxValue = 50;
                light.spotAngleSlider.maxValue = 90;
                // With this order, light type value 1 is Directional and value 2 is Point.
                foreach (string type in new[] { "Spot", "Directional", "Point" })
                {
                    light.lightTypeDropDown.options.Add(new UnityEngine.UI.Dropdown.OptionData(type));
                }
            }
            if (prefab.GetComponent<TextObjEditor>() is TextObjEditor text && text.pickColorButton.targetGraphic == null)
            {
                text.pickColorButton.targetGraphic = text.pickColorButton.gameObject.AddComponent<UnityEngine.UI.Image>();
                text.backPickColorButton.targetGraphic = text.backPickColorButton.gameObject.AddComponent<UnityEngine.UI.Image>();
            }
            if (prefab.GetComponent<TransformEditor3D>() is TransformEditor3D transform && transform.dragFields.Length == 0)
            {
                // Nine drag fields are made from the shared template and parented under the
                // editor's own transform.
                transform.dragFields = Enumerable.Range(0, 9).Select(i => EditorScene.Template<DragField>(transform.transform).GetComponent<DragField>()).ToArray();
            }
        }
        return inspector;
    }

    /// <summary>
    /// Waits until the inspector window holds a component of type T somewhere below it, then
    /// returns that component.
    /// </summary>
    static T Shown<T>() where T : Component
    {
        TestHost.RunUntil(() => Object.FindObjectOfType<RightPanel>().inspectorWindow.GetComponentInChildren<T>() != null);
        return Object.FindObjectOfType<RightPanel>().inspectorWindow.GetComponentInChildren<T>();
    }

    static string[] Alarms()
    {
        // Collects the text of every alert popup on screen, so a test can look for one localized
        // message among them.
        return Object.FindObjectsOfType<AlarmPopup>().Select(a => a.contentText.text).ToArray();
    }

    static string[] ObjectNames()
    {
        // The scene's own object, whose main type is "scene", is left out. The names are sorted so
        // that assertions do not depend on creation order: a text and a light give {"Light",
        // "Text"}.
        return EngineObject.objects.Select(tag => tag.ObjectData).Where(o => o.resourceData.main_type != "scene")
            .Select(o => o.generalAttr.obj_name).OrderBy(n => n).ToArray();
    }

    /// <summary>
    /// Picks the row of the open picker whose resource or target has the name, and confirms.
    /// </summary>
    static void Pick(string name)
    {
        SelectPopup picker = Object.FindObjectOfType<SelectPopup>();
        Assert.NotNull(picker);
        foreach (string list in new[] { "resourceItemDatas", "targetItemDatas" })
        {
            // The picker keeps its rows in non-public fields, which are read by reflection. A
            // field that is null gives index -1, so the loop moves on to the other list.
            var rows = (System.Collections.IList)typeof(SelectPopup).GetField(list, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(picker);
            // Each row's public field "res" holds either a ResourceData or a TargetData. The row
            // matches on res_name for the first and target_name for the second, and the first
            // matching row wins.
            int index = rows == null ? -1 : rows.Cast<object>().ToList().FindIndex(row =>
                (row.GetType().GetField("res").GetValue(row) as ResourceData)?.res_name == name || (row.GetType().GetField("res").GetValue(row) as TargetData)?.target_name == name);
            if (index >= 0)
            {
                // Selecting the row and confirming are two separate steps, the same two a user
                // takes. The wait for EditorScene.Loaded covers whatever loading the choice
                // starts.
                picker.SeleteObj(index);
                picker.okBtn.onClick.Invoke();
                TestHost.RunUntil(() => EditorScene.Loaded());
                return;
            }
        }
        // Reached only when neither list has a row with the name, so a missing resource fails here
        // rather than later.
        Assert.Fail("no row " + name);
    }

    [Fact]
    public void AMixScenesTypeSkyboxAndGroundShadowAreChosenInTheSceneEditor()
    {
        SignIn("scenetype");
        // A "mix" project's first scene is an "ar_slam" scene, which is why the type dropdown
        // starts at value 2.
        ProjectData project = DataHelper.Instance.GetNewProjectData("mix");
        EditMediator editor = EditorScene.Open(project);
        try
        {
            SceneData scene = project.scenes[0];
            // The scene editor is created directly, without selecting anything, and Shown then
            // waits for it to appear.
            Inspector().CreateSceneEditor();
            SceneEditor settings = Shown<SceneEditor>();
            Assert.True(settings.projtypeDropdown.interactable);
            Assert.Equal(2, settings.projtypeDropdown.value);
            // (An editor an earlier test could not close may have left its own plane behind.)
            int Planes() => Object.FindObjectsOfType<MeshRenderer>().Count(r => r.gameObject.name == "ShadowCastPlaneFront");
            // The count is taken before the toggle, and the expected value is one less than this
            // count, not zero.
            int planes = Planes();
            Assert.True(planes > 0);

            settings.shadowToggle.isOn = false;
            // Switching the ground shadow off removes one plane and clears ground_shadow in the
            // scene's environment data.
            TestHost.RunUntil(() => Planes() == planes - 1);
            Assert.False(scene.environment.ground_shadow);

            // A VR scene asks for its 360° background; closing the picker keeps the scene as it is.
            settings.projtypeDropdown.value = 1;
            // Choosing "vr" opens the picker for a 360° picture. Cancelling it leaves the type as
            // "ar_slam" and sets the dropdown back to 2.
            Object.FindObjectOfType<SelectPopup>().cancelBtn.onClick.Invoke();
            TestHost.RunUntil(() => true);
            Assert.Equal("ar_slam", scene.info.type);
            Assert.Equal(2, settings.projtypeDropdown.value);

            // The same choice again, this time confirmed with the library's "Sky" picture.
            settings.projtypeDropdown.value = 1;
            Pick("Sky");
            Assert.Equal("vr", scene.info.type);
            // The skybox is stored as the library resource id of "Sky", looked up by name in the
            // user's resource data.
            Assert.Equal(DataStorage.Instance.UserResourceData.GetAllData().Cast<ResourceData>().Single(r => r.res_name == "Sky").res_id, scene.environment.scene_skybox_res_id);
            Assert.Equal("Sky", settings.resName.text);
            // The skybox texture is only waited for after the data has changed, because the
            // picture loads after the scene type is set.
            TestHost.RunUntil(() => RenderSettings.skybox != null && RenderSettings.skybox.GetTexture("_MainTex") != null);
            Assert.Equal(SkyboxMode.Texture, EngineStatus.currentSkyboxMode);

            // The device camera as the background instead.
            settings.skyboxTypeDropdown.value = 1;
            // Skybox choice 1 stores the literal id "camera" in place of a resource id. The engine
            // then switches its skybox mode to Color while the camera keeps clearing to the
            // skybox.
            TestHost.RunUntil(() => scene.environment.scene_skybox_res_id == "camera");
            Assert.Equal(CameraClearFlags.Skybox, Camera.main.clearFlags);
            Assert.Equal(SkyboxMode.Color, EngineStatus.currentSkyboxMode);
        }
        finally
        {
            EditorScene.Close();
        }
    }

    [Fact]
    public void ASceneBecomesAnImageTargetSceneOnlyWhileThePlanHasATargetToSpare()
    {
        SignIn("scenetarget", 1);
        ProjectData project = DataHelper.Instance.GetNewProjectData("mix");
        EditMediator editor = EditorScene.Open(project);
        try
        {
            SceneData scene = project.scenes[0];
            Inspector().CreateSceneEditor();
            SceneEditor settings = Shown<SceneEditor>();

            // The free plan's five targets are used by the project's other scenes.
            project.target_ids.AddRange(new[] { "t1", "t2", "t3", "t4", "t5" });
            // Value 0 asks for an "ar" scene, which needs a target. With all five plan slots
            // taken, the switch is refused before any picker opens.
            settings.projtypeDropdown.value = 0;
            Assert.Contains(I2.Loc.LocalizationManager.GetTranslation("Msg/OverMaxTargetScene", false), Alarms());
            Assert.Null(Object.FindObjectOfType<SelectPopup>());
            // The refusal puts the dropdown back on "ar_slam" (value 2).
            Assert.Equal(2, settings.projtypeDropdown.value);
            Assert.Equal("ar_slam", scene.info.type);
            // The alert popup is removed so that the next Alarms check or picker starts from a
            // clear screen.
            PopupView.RemovePopup();

            // Dropping one id leaves four of the five slots used, so one target is free.
            project.target_ids.RemoveAt(4);
            settings.projtypeDropdown.value = 0;
            // Poster0 is the only target the user has, since SignIn was called with a count of 1.
            Pick("Poster0");
            TargetData poster = DataStorage.Instance.TargetData.GetAllData().Cast<TargetData>().Single();
            Assert.Equal("ar", scene.info.type);
            // The target is recorded both on the scene and in the project's list, and the
            // project's list is what the plan limit counts.
            Assert.Equal(new[] { poster.target_id }, scene.target_ids);
            Assert.Contains(poster.target_id, project.target_ids);
            TestHost.RunUntil(() => EngineObject.targetObj != null);

            // Leaving AR frees the target.
            settings.projtypeDropdown.value = 2;
            // Value 2 turns the scene back into "ar_slam". The wait covers both the reload and the
            // type change before the target bookkeeping is checked.
            TestHost.RunUntil(() => EditorScene.Loaded() && scene.info.type == "ar_slam");
            Assert.Empty(scene.target_ids);
            Assert.DoesNotContain(poster.target_id, project.target_ids);
            // Leaving AR clears the target's isUse flag as well as removing its id from both
            // lists.
            Assert.False(poster.isUse);
            TestHost.RunUntil(() => EngineObject.targetObj == null);
        }
        finally
        {
            EditorScene.Close();
        }
    }

    [Fact]
    public void DeletingAnImageTargetSceneFreesItsTargetForTheProject()
    {
        SignIn("scenedelete", 1);
        ProjectData project = DataHelper.Instance.GetNewProjectData("mix");
        EditMediator editor = EditorScene.Open(project);
        try
        {
            ScenePanel scenes = Object.FindObjectOfType<ScenePanel>();
            // The project gets a second scene, which the test then turns into an image-target
            // scene by hand.
            scenes.AddScene();
            SceneData scene = project.scenes[1];
            TargetData poster = DataStorage.Instance.TargetData.GetAllData().Cast<TargetData>().Single();
            // The type and target ids are set directly on the data, without going through the
            // scene editor.
            scene.info.type = "ar";
            scene.target_ids.Add(poster.target_id);
            project.target_ids.Add(poster.target_id);

            // Deleting the scene must also take its target id out of the project's list, since the
            // scene is no longer there to release it.
            scenes.DeleteScene(scene);
            Assert.DoesNotContain(scene, project.scenes);
            Assert.DoesNotContain(poster.target_id, project.target_ids);
        }
        finally
        {
            EditorScene.Close();
        }
    }

    [Fact]
    public void AVRScenesCameraTakesItsFieldOfViewFromTheCameraPanel()
    {
        SignIn("camera");
        ProjectData project = DataHelper.Instance.GetNewProjectData("vr");
        EditMediator editor = EditorScene.Open(project);
        try
        {
            // Inspector is called for its side effects only: the camera panel that appears later
            // is built from the prefabs it fills in.
            Inspector();
            // A new VR scene holds the viewer's camera.
            ScenePanel scenes = Object.FindObjectOfType<ScenePanel>();
            scenes.AddScene();
            SceneData scene = project.scenes[1];
            // The camera only exists once the new scene is the current one and has finished
            // loading.
            scenes.SwitchScene(scene);
            TestHost.RunUntil(() => EngineStatus.currentSceneData == scene && EditorScene.Loaded());
            GameObject camera = EngineObject.cameraObj;
            Assert.Equal("camera", camera.GetComponent<EngineTag>().ObjectData.res_id);
            // A new VR camera starts at a field of view of 60 at eye height, 1.7 units up.
            Assert.Equal(60f, camera.GetComponent<Camera>().fieldOfView);
            Assert.Equal(new Vector3(0, 1.7f, 0), camera.transform.localPosition);

            // Selecting the camera shows its panel in the inspector.
            EngineSelection.Objects = new List<GameObject> { camera };
            CameraEditor panel = Shown<CameraEditor>();
            TestHost.RunUntil(() => panel.target == camera);
            // A field of view of 60 is shown as slider value 0.25.
            Assert.Equal(0.25f, panel.fovSlider.value);
            // With no video background the playback controls are off.
            Assert.False(panel.playBtn.interactable);

            // Slider value 0.5 gives a field of view of 80. The new value goes both to the Camera
            // component and to the "fov" entry of the camera object's typeAttr.
            panel.fovSlider.value = 0.5f;
            Assert.Equal(80f, camera.GetComponent<Camera>().fieldOfView);
            Assert.Equal(80f, (float)scene.objs.Single(o => o.res_id == "camera").typeAttr["fov"]);
            // Resetting gives 72, which is not the starting 60.
            panel.resetFovBtn.onClick.Invoke();
            Assert.Equal(72f, camera.GetComponent<Camera>().fieldOfView);
        }
        finally
        {
            EditorScene.Close();
        }
    }

    [Fact]
    public void ALightsSettingsAreEditedWithUndo()
    {
        SignIn("lightedit");
        EditMediator editor = EditorScene.Open(DataHelper.Instance.GetNewProjectData("ar_slam"));
        try
        {
            Inspector();
            editor.GetHierarchy().leftPanel.resourceBox.CreateAbsObj(AbstractResItem.AbstractResType.Light);
            TestHost.RunUntil(() => ObjectNames().Contains("Light") && EditorScene.Loaded());
            Light light = EngineSelection.Objects[0].GetComponent<Light>();
            LightEditor panel = Shown<LightEditor>();
            TestHost.RunUntil(() => true);

            // Setting the slider changes the light at once, with no wait between the set and the
            // check.
            panel.intensitySlider.value = 3;
            Assert.Equal(3f, light.intensity);
            // Typed values are held to the slider's range.
            panel.intensityInputField.text = "9";
            // The typed 9 is held to the slider maximum of 5 set in Inspector, and 5 is also what
            // is saved in typeAttr.
            Assert.Equal(5f, light.intensity);
            Assert.Equal(5f, (float)EngineSelection.Objects[0].GetComponent<EngineTag>().ObjectData.typeAttr["intensity"]);

            // One undo takes the light back to 3. Both the typed value and its clamping were
            // therefore recorded as a single step.
            EngineUndoHelper.Undo();
            TestHost.RunUntil(() => true);
            Assert.Equal(3f, light.intensity);
            // The panel reads the light again after the undo.
            Assert.Equal(3f, panel.intensitySlider.value);

            // Value 2 is Point, from the order filled in by Inspector. Switching to Point also
            // gives the light a range of 10.
            panel.lightTypeDropDown.value = 2;
            Assert.Equal(LightType.Point, light.type);
            // The type is saved in typeAttr as a lower-case name.
            Assert.Equal(10f, light.range);
            Assert.Equal("point", (string)EngineSelection.Objects[0].GetComponent<EngineTag>().ObjectData.typeAttr["light_type"]);
            EngineUndoHelper.Undo();
            // A newly created light is Directional, so undoing the type change brings that back.
            Assert.Equal(LightType.Directional, light.type);
        }
        finally
        {
            EditorScene.Close();
        }
    }

    [Fact]
    public void ResourcesDraggedFromTheResourceBoxArePlacedInTheSceneAndOnTheScreen()
    {
        SignIn("place");
        ProjectData project = DataHelper.Instance.GetNewProjectData("ar_slam");
        EditMediator editor = EditorScene.Open(project);
        try
        {
            Inspector();
            ResourceBox box = editor.GetHierarchy().leftPanel.resourceBox;
            // The drop pointer is made on the first drop (the panel's prefab holds none).
            box.planProjector = null;
            // Rows are matched by resource name. The null-conditional checks skip rows whose data
            // or resource is not set.
            ResourceItem Row(string name) => box.GetComponentsInChildren<ResourceItem>().Single(r => r.data?.res?.res_name == name);
            TestHost.RunUntil(() => box.GetComponentsInChildren<ResourceItem>().Any(r => r.data?.res?.res_name == "Box"));

            ((IPointerDownHandler)Row("Box")).OnPointerDown(new PointerEventData(EventSystem.current));
            // The pointer-down before the drop starts the drag, as a press on the row does.
            // Hovering over Main puts the model in the 3D root.
            Drop(Row("Box"), Window.Main);
            GameObject model = EngineSelection.Objects.Single();
            Assert.Equal("Box", model.GetComponent<EngineTag>().ObjectData.generalAttr.obj_name);
            Assert.Same(EngineObject.root3D.transform, model.transform.parent);
            Assert.NotNull(model.GetComponentInChildren<MeshRenderer>());
            Assert.Single(editor.GetHierarchy().hierarchyItemDatas3D, d => d.obj == model);
            Assert.Single(project.scenes[0].objs);
            // Undone in two steps, as recorded: the selection, then the object.
            EngineUndoHelper.Undo();
            // The first undo only clears the selection, so the object is still in the scene's
            // data.
            TestHost.RunUntil(() => EngineSelection.Objects.Count == 0);
            Assert.Single(project.scenes[0].objs);
            // The second undo removes the object from both the engine and the scene's list.
            EngineUndoHelper.Undo();
            TestHost.RunUntil(() => ObjectNames().Length == 0);
            Assert.Empty(project.scenes[0].objs);

            // On the screen a picture is laid at its own size; a model is not taken there.
            SwitchView();
            ((IPointerDownHandler)Row("Box")).OnPointerDown(new PointerEventData(EventSystem.current));
            // A model dropped on the 2D view adds nothing to the scene.
            Drop(Row("Box"), Window.UGUI);
            Assert.Empty(project.scenes[0].objs);
            ((IPointerDownHandler)Row("Photo")).OnPointerDown(new PointerEventData(EventSystem.current));
            Drop(Row("Photo"), Window.UGUI);
            GameObject photo = EngineSelection.Objects.Single();
            UnityEngine.UI.RawImage image = photo.GetComponent<UnityEngine.UI.RawImage>();
            Assert.NotNull(image.texture);
            // The picture's rect is sized to its texture in pixels, for example 512 by 256 for a
            // 512 by 256 picture.
            Assert.Equal(new Vector2(image.texture.width, image.texture.height), photo.GetComponent<RectTransform>().sizeDelta);
            Assert.Equal("2d", Assert.Single(project.scenes[0].objs).generalAttr.obj_type);
            Assert.Contains(editor.GetHierarchy().hierarchyItemDatas2D, d => d.obj == photo);
        }
        finally
        {
            Close();
        }
    }

    [Fact]
    public void ATargetDroppedInTheSceneIsTheScenesOnlyWhileThePlanHasOneToSpare()
    {
        SignIn("droptarget", 2);
        ProjectData project = DataHelper.Instance.GetNewProjectData("ar");
        EditMediator editor = EditorScene.Open(project);
        try
        {
            ResourceBox box = editor.GetHierarchy().leftPanel.resourceBox;
            // The wait counts target items whose data has a target, including inactive ones, and
            // expects the two made by SignIn.
            TestHost.RunUntil(() => box.GetComponentsInChildren<TargetItem>(true).Count(t => t.data?.res != null) == 2);
            TargetItem[] targets = box.GetComponentsInChildren<TargetItem>(true).Where(t => t.data?.res != null).ToArray();

            // The free plan's five targets are used by the project's other scenes.
            project.target_ids.AddRange(new[] { "t1", "t2", "t3", "t4", "t5" });
            // Window.None means the pointer is outside every panel, so this is a drop into the
            // scene, which is refused while the plan is full.
            Drop(targets[0], Window.None);
            Assert.Contains(I2.Loc.LocalizationManager.GetTranslation("Msg/OverMaxTargetScene", false), Alarms());
            Assert.Empty(project.scenes[0].target_ids);
            PopupView.RemovePopup();
            // The list is emptied so that the plan has room for the drops below.
            project.target_ids.Clear();

            // Dropped over a panel, nothing happens; outside the panels it is the scene's target.
            Drop(targets[0], Window.Main);
            // A drop over the Main window does not assign a target.
            Assert.Empty(project.scenes[0].target_ids);
            // The target is recorded on the scene and on the project, and marked in use.
            Drop(targets[0], Window.None);
            TestHost.RunUntil(() => EngineObject.targetObj != null);
            Assert.Equal(new[] { targets[0].data.res.target_id }, project.scenes[0].target_ids);
            Assert.Equal(new[] { targets[0].data.res.target_id }, project.target_ids);
            Assert.True(targets[0].data.res.isUse);

            // A second one takes its place.
            GameObject first = EngineObject.targetObj;
            // The second drop replaces the first target in both lists rather than adding to them.
            Drop(targets[1], Window.None);
            TestHost.RunUntil(() => EngineObject.targetObj != null && EngineObject.targetObj != first);
            Assert.Equal(new[] { targets[1].data.res.target_id }, project.scenes[0].target_ids);
            Assert.Equal(new[] { targets[1].data.res.target_id }, project.target_ids);
            // The replaced target is marked free again.
            Assert.False(targets[0].data.res.isUse);
            Assert.True(targets[1].data.res.isUse);
        }
        finally
        {
            Close();
        }
    }

    [Fact]
    public void ObjectsWhoseFilesAreGoneOpenAsPlaceholders()
    {
        SignIn("missing");
        // The placeholder prefab is registered under the path the editor loads for a model whose
        // file cannot be fetched.
        GameObject box = TestHost.Prefab<MeshFilter>("Model/MissingFile/MissingFileBox").gameObject;
        string gone = TestHost.Server.BaseUrl + "/sample-bucket/Catalogue/gone.glb";
        ResourceData model = new ResourceData { res_id = "gone-model", res_name = "Gone", main_type = "model", sub_type = "glb", res_url = gone };
        ResourceData picture = new ResourceData { res_id = "gone-picture", res_name = "Gone picture", main_type = "image", sub_type = "png", res_url = gone.Replace(".glb", ".png") };
        ProjectData project = DataHelper.Instance.GetNewProjectData("ar_slam");
        project.scenes[0].objs.Add(DataHelper.Instance.GetEmptyObjectData3D(model, Vector3.zero, Quaternion.identity, Vector3.one, Vector3.zero));
        // A size of (-1, -1) is given on purpose. After loading, it must be replaced by the
        // placeholder picture's own size.
        project.scenes[0].objs.Add(DataHelper.Instance.GetEmptyObjectData2D(picture, Vector3.zero, Quaternion.identity, Vector3.one, Vector2.one * -1, Vector3.zero));
        EditMediator editor = EditorScene.Open(project);
        try
        {
            GameObject model3D = EngineObject.objects.Single(t => t.ObjectData.generalAttr.obj_type == "3d" && t.ObjectData.resourceData.main_type == "model").gameObject;
            Assert.True(model3D.GetComponent<ObjTag>().isMissing);
            // The placeholder is the model's first child, named after the prefab with Unity's
            // "(Clone)" suffix.
            Assert.Equal(box.name + "(Clone)", model3D.transform.GetChild(0).name);
            GameObject picture2D = EngineObject.objects.Single(t => t.ObjectData.generalAttr.obj_type == "2d").gameObject;
            Assert.True(picture2D.GetComponent<ObjTag>().isMissing);
            Texture missing = Resources.Load<Sprite>("Image/MissingFile/MissingFileImage").texture;
            Assert.Equal(missing.width, picture2D.GetComponent<UnityEngine.UI.RawImage>().texture.width);
            // The saved size is written as "width,height" from the placeholder picture, for
            // example "64,64" for a 64 by 64 image.
            Assert.Equal(missing.width + "," + missing.height, project.scenes[0].objs[1].transformAttr.rect_transform[0].size_delta);
            // Both broken objects stay in the scene's data rather than being dropped on load.
            Assert.Equal(2, project.scenes[0].objs.Count);
        }
        finally
        {
            EditorScene.Close();
        }
    }

    // The right panel's button between the 3D view and the 2D (screen) view.
    static void SwitchView()
    {
        // The button toggles the view, so calling it twice brings back the view it started from.
        Object.FindObjectOfType<RightPanel>().viewModeBtn.onClick.Invoke();
        TestHost.RunUntil(() => EditorScene.Loaded());
        // One extra frame lets the new view settle before the next drop reads it.
        FramePump.RunFrame();
    }

    // Leaves the editor in its 3D view, as it opens, and the pointer over the 3D view.
    static void Close()
    {
        // The hover window is reset before closing, because Drop changes this global and a later
        // test would otherwise start with a stale value.
        EngineStatus.CurrentHoverWindow = Window.Main;
        // A test that ended in the 2D view is switched back first, so every test opens the editor
        // in its 3D view.
        if (EngineStatus.CurrentViewMode == Mode.Mode2D)
        {
            SwitchView();
        }
        EditorScene.Close();
    }

    /// <summary>
    /// Lets go of the item over the window, as the end of a drag from the resource box does.
    /// </summary>
    static void Drop(IPointerUpHandler item, Window window)
    {
        // The drop decides where to place the item from the hovered window, so this must be set
        // before the pointer-up.
        EngineStatus.CurrentHoverWindow = window;
        item.OnPointerUp(new PointerEventData(EventSystem.current));
        TestHost.RunUntil(() => EditorScene.Loaded());
        FramePump.RunFrame();
    }

    [Fact]
    public void BuiltInTextAndLightAreDroppedInTheSceneAndOnlyTextOnTheScreen()
    {
        SignIn("builtins");
        ProjectData project = DataHelper.Instance.GetNewProjectData("ar_slam");
        EditMediator editor = EditorScene.Open(project);
        try
        {
            Inspector();
            ResourceBox box = editor.GetHierarchy().leftPanel.resourceBox;
            box.planProjector = null;
            AbstractResItem BuiltIn(AbstractResItem.AbstractResType type)
            {
                // The built-in item is made by hand under the resource box, with its box and type
                // set, in place of the prefab row.
                AbstractResItem item = new GameObject(type.ToString(), typeof(RectTransform)).AddComponent<AbstractResItem>();
                item.transform.SetParent(box.transform);
                item.resourceBox = box;
                item.abstractResType = type;
                return item;
            }
            AbstractResItem text = BuiltIn(AbstractResItem.AbstractResType.Text), light = BuiltIn(AbstractResItem.AbstractResType.Light);

            // A text dropped on the 3D view becomes a 3D object under the 3D root.
            Drop(text, Window.Main);
            GameObject text3D = EngineSelection.Objects.Single();
            Assert.NotNull(text3D.GetComponentInChildren<TextObj>());
            Assert.Same(EngineObject.root3D.transform, text3D.transform.parent);
            // A light dropped on the 3D view is Directional and placed one unit up.
            Drop(light, Window.Main);
            GameObject light3D = EngineSelection.Objects.Single();
            Assert.Equal(LightType.Directional, light3D.GetComponent<Light>().type);
            Assert.Equal(new Vector3(0, 1, 0), light3D.transform.localPosition);
            Assert.Equal(new[] { "Light", "Text" }, ObjectNames());

            // On the screen a light is not placed, a text is.
            SwitchView();
            // A light dropped on the screen adds nothing: the count stays at the two 3D objects.
            Drop(light, Window.UGUI);
            Assert.Equal(2, project.scenes[0].objs.Count);
            Drop(text, Window.UGUI);
            GameObject text2D = EngineSelection.Objects.Single();
            Assert.NotNull(text2D.GetComponent<TextObj>());
            // After the text drop on the screen, the scene holds one 2D text and the two 3D
            // objects. The types are sorted so the check does not depend on order.
            Assert.Equal(new[] { "2d", "3d", "3d" }, project.scenes[0].objs.Select(o => o.generalAttr.obj_type).OrderBy(t => t).ToArray());
            Assert.Contains(editor.GetHierarchy().hierarchyItemDatas2D, d => d.obj == text2D);
        }
        finally
        {
            Close();
        }
    }

    [Fact]
    public void ALightsColourComesBackWhereDecimalsAreWrittenWithAComma()
    {
        System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
        // In the de-DE culture the decimal separator is a comma. The colour is written with Back
        // and read with Review on a second light, and must come back unchanged.
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        try
        {
            GameObject saved = new GameObject("Light", typeof(Light));
            saved.GetComponent<Light>().color = new Color(1f, 0.5f, 0.25f);
            GameObject loaded = new GameObject("Light", typeof(Light));
            // Back is taken from a LightObj on the light that has the colour, and Review applies
            // it to a fresh light.
            loaded.AddComponent<LightObj>().Review(saved.AddComponent<LightObj>().Back());
            Assert.Equal(new Color(1f, 0.5f, 0.25f), loaded.GetComponent<Light>().color);
        }
        finally
        {
            // The culture is restored even if the assertion fails, because CurrentCulture is
            // shared by the tests that run later on this thread.
            System.Globalization.CultureInfo.CurrentCulture = culture;
        }
    }
}
