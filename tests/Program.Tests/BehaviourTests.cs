/*
 * Sets up the edit page's static engine state for one test and checks object behaviours and their
 * triggers against it. Stage replaces the 3D and 2D roots and the current project and scene,
 * resets BehaviourFactory, and builds objects through ObjFactory. Each built object is tagged,
 * added to the scene's objs and kept in Objects, the list BehaviourFactory.Create receives to link
 * behaviours to objects. Stage also builds inspectors whose editor prefabs sit at chosen indexes.
 * Each test holds its Stage in a using declaration, so Dispose clears selection, tags, roots,
 * behaviours and event groups when the test ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Behaviour;
using Engine;
using Garmetor.Data;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The edit page's stage for the behaviour and media tests: the 3D and 2D roots and the current
/// project and scene (as EngineMain, Root2D and EditMediator set them), objects made by
/// ObjFactory from ObjectData as ResourceBox makes them, and files served by the stand-in storage.
/// </summary>
public sealed class Stage : IDisposable
{
    public readonly List<ObjectCatch> Objects = new List<ObjectCatch>();

    /// <summary>
    /// sceneType goes into the scene's info.type; tests pass "vr" (the default) or "ar", and the
    /// save test relies on an "ar" scene to drop its skybox switch.
    /// </summary>
    public Stage(string sceneType = "vr")
    {
        // Each Stage assigns new roots to these statics; Dispose destroys the same two objects.
        EngineObject.root3D = new GameObject("SceneRoot");
        EngineObject.root2D = new GameObject("Root2D", typeof(RectTransform));
        EngineStatus.currentProjectData = new ProjectData();
        EngineStatus.currentSceneData = new SceneData();
        // Every Stage gets a fresh random scene id, then the scene is added to the new project's
        // scene list.
        EngineStatus.currentSceneData.info.id = Guid.NewGuid().ToString();
        EngineStatus.currentSceneData.info.type = sceneType;
        EngineStatus.currentProjectData.scenes.Add(EngineStatus.currentSceneData);
        // Called here, in Dispose, and in the save test between Save and Create, so each pass over
        // BehaviourFactory starts from its reset state.
        BehaviourFactory.Reset();
        Scene();
    }

    /// <summary>
    /// The edit page's scene objects the editors use: the hotkey reader and the alarm popup.
    /// </summary>
    public static void Scene()
    {
        // The reader is built only when no instance exists, so a second Stage in the same run
        // reuses the first one.
        if (HotKey.HotKeyReader.Instance == null)
        {
            new GameObject("HotKeyReader").AddComponent<HotKey.HotKeyReader>().transform.SetParent(MainMono.scriptRoot);
        }
        // The alarm prefab is built only when nothing loads from that path.
        if (Resources.Load<GameObject>("Popup/AlarmPopup") == null)
        {
            // The alarm popup's prefab, its texts localized.
            AlarmPopup alarm = TestHost.Prefab<AlarmPopup>("Popup/AlarmPopup");
            foreach (Text text in new[] { alarm.titleText, alarm.firstBtnText, alarm.secondBtnText })
            {
                text.gameObject.AddComponent<I2.Loc.Localize>();
            }
        }
        // Unity's == treats destroyed objects as null, so this drops tags whose objects were
        // destroyed by an earlier Dispose.
        EngineObject.objects.RemoveAll(tag => tag == null);
    }

    /// <summary>
    /// A file made by the test, served back by the stand-in storage; gives its URL.
    /// </summary>
    public static string Serve(string name, byte[] bytes)
    {
        // The "N" format gives 32 hex digits with no hyphens, so every call gets its own folder;
        // two files named "beep.wav" never overwrite each other. The key is both the storage path
        // and the URL tail.
        string key = Guid.NewGuid().ToString("N") + "/" + name;
        string file = TestHost.Server.StoragePath("test-files", key);
        // File.WriteAllBytes does not create folders, so the random folder must exist first.
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllBytes(file, bytes);
        return TestHost.Server.BaseUrl + "/test-files/" + key;
    }

    /// <summary>
    /// A 3D object of the scene made as ResourceBox makes one.
    /// </summary>
    public GameObject Add(string mainType, string subType, string url, string name = "obj", JObject typeAttr = null)
    {
        var resource = new ResourceData { res_id = Guid.NewGuid().ToString("N"), res_name = name, main_type = mainType, sub_type = subType, res_url = url };
        ObjectData data = DataHelper.Instance.GetEmptyObjectData3D(resource, Vector3.zero, Quaternion.identity, Vector3.one, Vector3.zero);
        // The data's res_id is set to the resource's, so the object and its resource share one id.
        data.res_id = resource.res_id;
        if (typeAttr != null)
        {
            data.typeAttr = typeAttr;
        }
        var obj = new GameObject();
        // TestHost.Await waits on ObjFactory's task, so the object is fully built before it is
        // tagged and listed.
        TestHost.Await(ObjFactory.Instance.Create(data, obj));
        EngineObject.AddEngineTag(obj, data, ObjectType.Type3D);
        EngineStatus.currentSceneData.objs.Add(data);
        Objects.Add(new ObjectCatch { objectData = data, gameObject = obj });
        return obj;
    }

    /// <summary>
    /// The inspector of the edit page with the given behaviour editors as its prefabs (index of
    /// InspectorWindow's editor list, editor type), the object selected.
    /// </summary>
    public static InspectorWindow Inspector(GameObject selected, params (int index, Type type)[] editors)
    {
        var inspector = new GameObject("InspectorWindow", typeof(RectTransform)).AddComponent<InspectorWindow>();
        MainScene.FillWidgets(inspector);
        // The scroll view's own RectTransform becomes its content, so editors the inspector
        // creates land under it, where the click test finds OpenWeb with GetComponentInChildren.
        inspector.scrollView.content = inspector.scrollView.GetComponent<RectTransform>();
        inspector.nowSelectObj = selected;
        var holder = new GameObject("prefabs");
        // The holder stays inactive, so the templates under it are inactive in the hierarchy even
        // after each is switched on at 356.
        holder.SetActive(false);
        // 34 empty slots make indexes 0 to 33 valid; the tests fill 21, 28 and 29 and leave the
        // rest null.
        for (int i = 0; i < 34; i++)
        {
            inspector.prefabEditor.Add(null);
        }
        foreach (var (index, type) in editors)
        {
            // The editor type is known only at run time, so Template<T> is closed over it by
            // reflection and invoked with a null target because it is static.
            var template = typeof(Stage).GetMethod("Template").MakeGenericMethod(type);
            inspector.prefabEditor[index] = ((Component)template.Invoke(null, new object[] { holder.transform })).gameObject;
            inspector.prefabEditor[index].SetActive(true);
        }
        return inspector;
    }

    /// <summary>
    /// A prefab sample of an editor (as EditorScene.Template), its object fields UI objects too.
    /// </summary>
    public static T Template<T>(Transform parent) where T : Component
    {
        T view = EditorScene.Template<T>(parent).GetComponent<T>();
        // GetFields with no flags returns the public fields. Any field holding a GameObject that
        // has no RectTransform gets one, so UI code on the editor finds one.
        foreach (var field in typeof(T).GetFields())
        {
            if (field.GetValue(view) is GameObject go && go.GetComponent<RectTransform>() == null)
            {
                go.AddComponent<RectTransform>();
            }
        }
        return view;
    }

    /// <summary>
    /// An editor as its prefab gives it, under an inactive holder so it sleeps until Open.
    /// </summary>
    public static T Editor<T>() where T : Component
    {
        var holder = new GameObject("prefabs");
        holder.SetActive(false);
        return Template<T>(holder.transform);
    }

    /// <summary>
    /// Opens the editor in the inspector (here, at the root) and runs its Start.
    /// </summary>
    public static void Open(Component editor)
    {
        // Taking the editor out of the inactive holder makes it active in the hierarchy; the frame
        // run next is where its Start runs.
        editor.transform.SetParent(null);
        editor.gameObject.SetActive(true);
        FramePump.RunFrame();
    }

    public static string Id(GameObject obj)
    {
        return obj.GetComponent<ObjTag>().obj_id;
    }

    public void Dispose()
    {
        // Selection is cleared first, so no destroyed object stays selected.
        EngineSelection.Objects = new List<GameObject>();
        foreach (var item in Objects)
        {
            // IsChildOf is true for the object itself too, so this removes the object's own tag,
            // its children's tags and any already destroyed.
            EngineObject.objects.RemoveAll(tag => tag == null || tag.transform.IsChildOf(item.gameObject.transform));
            UnityEngine.Object.Destroy(item.gameObject);
        }
        UnityEngine.Object.Destroy(EngineObject.root3D);
        UnityEngine.Object.Destroy(EngineObject.root2D);
        BehaviourFactory.Reset();
        EventGroupHelper.Instance.Init();
        // Object.Destroy takes effect only after the frame, so a frame is run to finish the
        // removals before the next test.
        FramePump.RunFrame();
    }
}

public class BehaviourTests : ProgramTest
{
    [Fact]
    public void AClickBehaviourAddedOnThePanelOpensItsPageWhenTheObjectIsTapped()
    {
        var user = TestUser.SignIn("behav");
        using var stage = new Stage();
        // The image comes from the server's sample bucket; the OpenWeb editor takes slot 21 of the
        // inspector.
        GameObject picture = stage.Add("image", "png", TestHost.Server.BaseUrl + "/sample-bucket/Catalogue/image.png", "Picture");
        InspectorWindow inspector = Stage.Inspector(picture, (21, typeof(OpenWeb)));
        var panel = new GameObject("AddBehavPanel", typeof(RectTransform)).AddComponent<AddBehavPanel>();
        panel.behavsRoot = new GameObject("behavsRoot", typeof(RectTransform));
        panel.behavsRoot.transform.SetParent(panel.transform);
        MainScene.FillWidgets(panel);
        // The menu root starts hidden, so the assertions can tell whether a press opened it.
        panel.behavsRoot.SetActive(false);
        panel.Setup(inspector, picture);
        bool prompted = false;
        panel.OnPromoteSubscribe += () => prompted = true;

        // The free plan has no object behaviours: the subscription prompt, no menu.
        panel.addBehavsButton.onClick.Invoke();
        Assert.True(prompted);
        Assert.False(panel.behavsRoot.activeSelf);

        // Plan "ProA" runs 30 days from today in yyyy-MM-dd form; SetupPaymentData reloads the
        // account's payment data so the next press sees the plan.
        TestHost.Server.SetPlan(user.Account, "ProA", DateTime.Now.AddDays(30).ToString("yyyy-MM-dd"));
        TestHost.Await(DataHelper.Instance.SetupPaymentData(User.Instance.ID));
        panel.addBehavsButton.onClick.Invoke();
        Assert.True(panel.behavsRoot.activeSelf);
        Assert.True(panel.openWebButton.gameObject.activeSelf);
        Assert.True(panel.mattingButton.gameObject.activeSelf);
        panel.openWebButton.onClick.Invoke();

        OpenWeb editor = inspector.scrollView.content.GetComponentInChildren<OpenWeb>();
        // Assert.Single also proves the button added exactly one click event; its EventURL is the
        // object the editor writes to.
        var ev = (EventURL)Assert.Single(TriggerBroker.Instance.clickTrigger.clickEvents).ev;
        // A string that is not a valid address leaves the URL at EventURL's default and raises a
        // popup, which is removed so later popup checks start clean.
        editor.urlInputField.onEndEdit.Invoke("not a host!");
        Assert.Equal(new EventURL().url, ev.url);
        Assert.True(PopupView.HasPopup());
        PopupView.RemovePopup();
        // The port and path survive, and the detail field shows the same text.
        editor.urlInputField.onEndEdit.Invoke("https://example.com:8443/shop");
        Assert.Equal("https://example.com:8443/shop", ev.url);
        Assert.Equal(ev.url, editor.urlDetailInputField.text);

        // A second open of the menu no longer offers a kind the object already has.
        panel.addBehavsButton.onClick.Invoke();
        panel.addBehavsButton.onClick.Invoke();
        Assert.False(panel.openWebButton.gameObject.activeSelf);
        Assert.True(panel.phoneCallButton.gameObject.activeSelf);

        // A tap fires after the delay; a cancel within it drops that tap.
        TriggerBroker.Instance.InvokeClick(Stage.Id(picture));
        TriggerBroker.Instance.CancelClick(Stage.Id(picture));
        DateTime after = DateTime.UtcNow.AddSeconds(1.2);
        TestHost.RunUntil(() => DateTime.UtcNow > after);
        Assert.NotEqual(ev.url, Application.LastOpenedUrl);
        TriggerBroker.Instance.InvokeClick(Stage.Id(picture));
        // An uncancelled tap must open the page within the 5 given to RunUntil.
        TestHost.RunUntil(() => Application.LastOpenedUrl == "https://example.com:8443/shop", 5);
    }

    [Fact]
    public void TimeAndTiltTriggersOfTheSceneAreEditedOnTheirEditorsAndFireInTheirRange()
    {
        var user = TestUser.SignIn("timer");
        using var stage = new Stage("ar");
        GameObject picture = stage.Add("image", "png", TestHost.Server.BaseUrl + "/sample-bucket/Catalogue/image.png", "Picture");
        GameObject logo = stage.Add("image", "png", TestHost.Server.BaseUrl + "/sample-bucket/Catalogue/target.png", "Logo");
        // The scene as loaded: the picture shows from second 2 to 4, the logo hides from 4 to 6.
        var behav = new JArray();
        // Each tuple is (object, switch, start second, end second): the picture shows from 2 to 4
        // and the logo hides from 4 to 6.
        foreach (var (obj, type, start, end) in new[] { (picture, "Show", 2, 4), (logo, "Hide", 4, 6) })
        {
            behav.Add(new JObject
            {
                { "trigger_type", "Time" }, { "trigger_obj_id", "" }, { "trigger_start_time", start }, { "trigger_end_time", end },
                { "behav_type", "Display" }, { "switch_type", type }, { "obj_id", Stage.Id(obj) }, { "group", "" }, { "reset", true }
            });
        }
        // Tilted 30 to 90 degrees the logo shows.
        behav.Add(new JObject
        {
            { "trigger_type", "Gyro" }, { "trigger_obj_id", "" }, { "trigger_start_vec", "0,30,0" }, { "trigger_end_vec", "0,90,0" },
            { "behav_type", "Display" }, { "switch_type", "Show" }, { "obj_id", Stage.Id(logo) }, { "group", "" }, { "reset", true }
        });
        BehaviourFactory.Create(behav, stage.Objects);
        // The picture starts hidden, so a Show firing later is visible as activeSelf turning true.
        picture.SetActive(false);

        // The scene's inspector: the add-event panel and the time editor, whose rows copy a sample.
        GameObject sceneObj = stage.Add("scene", "scene", "", "Scene");
        // The scene object's inspector holds the time editor at slot 28 and the tilt editor at 29.
        InspectorWindow inspector = Stage.Inspector(sceneObj, (28, typeof(SpecifyTime)), (29, typeof(Gyro)));
        SpecifyTime timePrefab = inspector.prefabEditor[28].GetComponent<SpecifyTime>();
        timePrefab.timeSample = Stage.Template<SpecifyTimeItem>(timePrefab.transform);
        foreach (Dropdown dropdown in new[] { timePrefab.timeSample.startTimeDropDown, timePrefab.timeSample.endTimeDropDown })
        {
            for (int i = 0; i < 24; i++)
            {
                // 24 options "0" to "23" make a dropdown's value equal its hour, so value 2 reads
                // as second 2.
                dropdown.options.Add(new Dropdown.OptionData(i.ToString()));
            }
        }
        DisplayEditor(timePrefab.timeSample.prefabEditor, timePrefab.transform);

        Gyro gyroPrefab = inspector.prefabEditor[29].GetComponent<Gyro>();
        gyroPrefab.gyroSample = Stage.Template<GyroItem>(gyroPrefab.transform);
        DisplayEditor(gyroPrefab.gyroSample.prefabEditor, gyroPrefab.transform);
        // The range dial's pointers and fill, serialized on its prefab.
        GyroRangeSetter dial = gyroPrefab.gyroSample.gyroRangeSetter;
        foreach (string name in new[] { "fillImg", "m_ImgSPointer", "m_ImgEPointer" })
        {
            var anchor = new GameObject(name + "Anchor", typeof(RectTransform));
            anchor.transform.SetParent(dial.transform);
            var image = new GameObject(name, typeof(RectTransform)).AddComponent<Image>();
            image.transform.SetParent(anchor.transform);
            // The three fields are private, so reflection sets each to an Image placed under its
            // own anchor inside the dial.
            typeof(GyroRangeSetter).GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(dial, image);
        }

        var panel = new GameObject("AddEventPanel", typeof(RectTransform)).AddComponent<AddEventPanel>();
        MainScene.FillWidgets(panel);
        panel.eventRoot.SetActive(false);
        panel.Setup(inspector, sceneObj);
        bool prompted = false;
        panel.OnPromoteSubscribe += () => prompted = true;
        panel.addEventButton.onClick.Invoke();
        Assert.True(prompted);
        Assert.False(panel.eventRoot.activeSelf);
        // Plan "ProB" unlocks the event menu the same way "ProA" unlocks the behaviour menu above.
        TestHost.Server.SetPlan(user.Account, "ProB", DateTime.Now.AddDays(30).ToString("yyyy-MM-dd"));
        TestHost.Await(DataHelper.Instance.SetupPaymentData(User.Instance.ID));
        panel.addEventButton.onClick.Invoke();
        Assert.True(panel.eventRoot.activeSelf);
        // The scene has both kinds of trigger already: neither can be added again.
        Assert.False(panel.specifyTimeButton.gameObject.activeSelf);
        Assert.False(panel.gyroscopeButton.gameObject.activeSelf);

        SpecifyTime editor = inspector.CreateSpecifyTimeEditor();
        // One row per Time behaviour: 2 rows, the first starting at 2.
        Assert.Equal(2, editor.specifyTimeItems.Count);
        SpecifyTimeItem first = editor.specifyTimeItems[0];
        Assert.Equal(2, first.startTimeDropDown.value);
        Assert.NotNull(first.GetComponentInChildren<DisplayObj>(true));

        // The first window cannot take the second's times; moved to 8-10 it fires there.
        first.startTimeDropDown.value = 4;
        first.endTimeDropDown.value = 6;
        Assert.Equal(4, first.startTimeDropDown.value);
        Assert.Equal(4, first.endTimeDropDown.value);
        Assert.True(PopupView.HasPopup());
        PopupView.RemovePopup();
        // The end moves first, so the window never has its start 8 past an end of 4 on the way to
        // 8–10.
        first.endTimeDropDown.value = 10;
        first.startTimeDropDown.value = 8;

        // At second 3 the picture's old 2–4 window no longer applies, so it stays hidden; at 5 the
        // logo's 4–6 Hide fires; at 9 the new 8–10 Show fires.
        TriggerBroker.Instance.InvokeTime(3);
        Assert.False(picture.activeSelf);
        TriggerBroker.Instance.InvokeTime(5);
        Assert.False(logo.activeSelf);
        TriggerBroker.Instance.InvokeTime(9);
        Assert.True(picture.activeSelf);

        // The tilt editor: its range widened to 120 degrees, a tilt of 100 shows the logo.
        Gyro gyro = inspector.CreateGyroEditor();
        GyroItem range = Assert.Single(gyro.gyroItems);
        // The dial text comes from the loaded 0,30,0 and 0,90,0 vectors, written as degrees.
        Assert.Equal("30° ~ 90°", range.setGyroText.text);
        TriggerBroker.Instance.InvokeGyro(Quaternion.Euler(0, -100, 0));
        Assert.False(logo.activeSelf);
        // The rotation goes back to none before the range changes, then the rotation that failed
        // against 30–90 succeeds once the end is 120.
        TriggerBroker.Instance.InvokeGyro(Quaternion.identity);
        range.gyroRangeSetter.m_inputEAngle.text = "120";
        Assert.Equal(120, TriggerBroker.Instance.gyroTrigger.gyroEvents[0].endVec.y);
        TriggerBroker.Instance.InvokeGyro(Quaternion.Euler(0, -100, 0));
        Assert.True(logo.activeSelf);
    }

    /// <summary>
    /// The show/hide editor as a trigger row's prefab list holds it (index 2), with its row samples.
    /// </summary>
    static void DisplayEditor(List<GameObject> editors, Transform holder)
    {
        // Five empty slots make index 2, the show/hide editor's slot, valid.
        for (int i = 0; i < 5; i++)
        {
            editors.Add(null);
        }
        DisplayObj displayPrefab = Stage.Template<DisplayObj>(holder);
        editors[2] = displayPrefab.gameObject;
        displayPrefab.gameObject.SetActive(true);
        displayPrefab.displayObjShortCutSample = Stage.Template<DisplayObjItem>(displayPrefab.transform);
        displayPrefab.displayObjShortCutDetailSample = Stage.Template<DisplayObjItem>(displayPrefab.transform);
        foreach (DisplayObjItem sample in new[] { displayPrefab.displayObjShortCutSample, displayPrefab.displayObjShortCutDetailSample })
        {
            for (int i = 0; i < 17; i++)
            {
                // Each row sample gets 17 small icons.
                sample.iconList.Add(new Texture2D(2, 2));
            }
        }
    }

    /// <summary>
    /// 16-bit PCM samples as the stand-in storage serves a "wav" audio resource.
    /// </summary>
    static byte[] Pcm()
    {
        // 4000 zero bytes, which is 2000 silent 16-bit samples.
        return new byte[4000];
    }

    [Fact]
    public void BehavioursSavedWithTheSceneComeBackLinkedToTheirObjects()
    {
        using var stage = new Stage("ar");
        GameObject picture = stage.Add("image", "png", TestHost.Server.BaseUrl + "/sample-bucket/Catalogue/image.png", "Picture");
        GameObject music = stage.Add("audio", "wav", Stage.Serve("beep.wav", Pcm()), "Beep");
        // Moving the audio object to x = 3 puts it straight along +x from the picture at the
        // origin, so the facing event must turn the picture's forward to x ≈ 1.
        music.transform.position = new Vector3(3, 0, 0);
        GameObject label = stage.Add("text", "", "DefaultResource/Text.glb", "Label", new JObject { { "content", "Good morning" } });

        var clicks = TriggerBroker.Instance.clickTrigger;
        clicks.AddEvent(Stage.Id(picture), false, new EventDisplay(Stage.Id(picture)) { objID = Stage.Id(picture), switchType = EventDisplay.SwitchType.Hide, group = "" });
        clicks.AddEvent(Stage.Id(picture), false, new EventMedia(Stage.Id(picture)) { objID = Stage.Id(music), switchType = EventMedia.SwitchType.Play, group = "" });
        // A skybox switch is kept only in a VR scene: this one leaves it out.
        clicks.AddEvent(Stage.Id(picture), false, new EventSkybox { skyboxID = "sky" });
        clicks.AddEvent(Stage.Id(music), false, new EventEmail { mailTo = "shop@example.com", subject = "Hi there", body = "A & B" });
        clicks.AddEvent(Stage.Id(label), false, new EventTTS { objID = Stage.Id(label), language = 3, pitch = 1.5f, speed = 0.5f });
        TriggerBroker.Instance.gyroTrigger.AddEvent(new Vector3(0, -30, 0), new Vector3(0, 30, 0), new EventDial { phoneNumber = "+15550100" });
        TriggerBroker.Instance.timeTrigger.AddEvent(10, 20, new EventURL { url = "https://example.com/a" });
        TriggerBroker.Instance.timeTrigger.AddEvent(10, 20, new EventFacing { sourceID = Stage.Id(picture), towardID = Stage.Id(music) });

        BehaviourFactory.Save(EngineStatus.currentSceneData);
        // Round-tripping through JSON means Create reads only what Save wrote into the scene data.
        SceneData reloaded = EngineStatus.currentSceneData.ToJson().ToObject<SceneData>();
        Assert.Equal(7, reloaded.behav.Count);
        BehaviourFactory.Reset();
        BehaviourFactory.Create(reloaded.behav, stage.Objects);

        // Four click events survive: the picture's display and media, the audio's email and the
        // label's text-to-speech.
        Assert.Equal(4, TriggerBroker.Instance.clickTrigger.clickEvents.Count);
        TriggerBroker.Instance.InvokeClick(Stage.Id(picture));
        Assert.False(picture.activeSelf);
        Assert.Equal(IMedia.Status.Play, music.GetComponent<MusicPlayer>().status);
        TriggerBroker.Instance.InvokeClick(Stage.Id(music));
        // Spaces become %20 and the ampersand %26 in the mailto subject and body.
        Assert.Equal("mailto:shop@example.com?subject=Hi%20there&body=A%20%26%20B", Application.LastOpenedUrl);

        // Text-to-speech keeps its pitch and speed, and a tap says the text into a whole WAV file.
        var tts = (EventTTS)TriggerBroker.Instance.clickTrigger.clickEvents.Single(e => e.ev is EventTTS).ev;
        Assert.Equal((3, 1.5f, 0.5f), (tts.language, tts.pitch, tts.speed));
        // Files that existed before the tap are listed, so only a file made by the tap counts.
        string[] before = Directory.GetFiles(Application.temporaryCachePath, "*.wav");
        TriggerBroker.Instance.InvokeClick(Stage.Id(label));
        TestHost.RunUntil(() => Directory.GetFiles(Application.temporaryCachePath, "*.wav").Except(before).Any(file =>
        {
            byte[] wav = File.ReadAllBytes(file);
            // A file counts once it is over 22050 bytes and its RIFF size field at byte 4 equals
            // the file length minus 8, the 8 being the RIFF header.
            return wav.Length > 22050 && BitConverter.ToInt32(wav, 4) == wav.Length - 8;
        }), 10);

        var gyro = Assert.Single(TriggerBroker.Instance.gyroTrigger.gyroEvents);
        // The start angle −30 comes back as 330, its value within 0 to 360; a rotation of 10 falls
        // between it and 30, so the dial URL opens.
        Assert.Equal(330, gyro.startVec.y);
        TriggerBroker.Instance.InvokeGyro(Quaternion.Euler(0, 10, 0));
        Assert.Equal("tel:+15550100", Application.LastOpenedUrl);

        // Second 15 lies in 10–20, so both time events fire: the page opens and the picture turns
        // toward the audio object.
        TriggerBroker.Instance.InvokeTime(15);
        Assert.Equal("https://example.com/a", Application.LastOpenedUrl);
        Assert.Equal(1, picture.transform.forward.x, 3);
    }

    [Fact]
    public void ABehaviourOfAnUnknownTypeIsSkippedAndTheSceneStillSaves()
    {
        using var stage = new Stage();
        // "Hologram" is not a behaviour type Create handles, so the row is skipped rather than
        // stopping the load.
        BehaviourFactory.Create(new JArray(new JObject
        {
            { "trigger_type", "Time" }, { "trigger_obj_id", "" }, { "trigger_start_time", 0 }, { "trigger_end_time", 5 }, { "behav_type", "Hologram" }
        }), stage.Objects);

        BehaviourFactory.Save(EngineStatus.currentSceneData);
        // Save writes the empty behaviour list back, so the skipped row does not reach the saved
        // scene.
        Assert.Empty(EngineStatus.currentSceneData.behav);
    }
}
