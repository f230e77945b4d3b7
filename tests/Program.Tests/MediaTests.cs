using System;
using System.Collections.Generic;
using System.Linq;
using Engine;
using Garmetor.Data;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;

public class MediaTests : ProgramTest
{
    /// <summary>
    /// A curve as the resource box adds one: nodes of pre, pos, next handle, up point and rotation.
    /// </summary>
    static JObject Curve(params float[] xs)
    {
        var nodes = new JArray();
        foreach (float x in xs)
        {
            nodes.Add(new JArray($"{x - 0.5f},0,0", $"{x},0,0", $"{x + 0.5f},0,0", $"{x},1,0", "0,0.7071068,0,0.7071068"));
        }
        return new JObject { { "curve_id", Guid.NewGuid().ToString() }, { "is_cycle", false }, { "nodes", nodes } };
    }

    [Fact]
    public void AnObjectPickedOnTheCurveEditorFollowsThePathAndIsSavedWithTheScene()
    {
        TestUser.SignIn("curve");
        // The built-in curve cell of the user's library, from the program's default resource table.
        if (DataStorage.Instance.UserResourceData.GetDataById("Curve_Cell") == null)
        {
            JObject defaults = TestHost.Await(APISender.Instance.GetDefaultResource());
            DataStorage.Instance.UserResourceData.AddData((JObject)defaults["data"]["list"].First(r => (string)r["res_id"] == "Curve_Cell"));
        }
        // The engine of the edit page (its gizmos move the curve's cells), made as EditView makes
        // it and disposed as EditMediator disposes it.
        TestHost.Prefab<EngineHUD>("Prefabs/Utility/ObjectControllRoot");
        MainCamera();
        Stage.Scene();
        EngineMain engine = new GameObject("Engine").AddComponent<EngineMain>();
        engine.Setup();
        try
        {
            Curves();
        }
        finally
        {
            engine.Dispose();
        }
    }

    static void Curves()
    {
        using var stage = new Stage("ar");
        GameObject curve = stage.Add("curve", "curve", "", "Curve", Curve(0, 4, 8));
        GameObject picture = stage.Add("image", "png", TestHost.Server.BaseUrl + "/sample-bucket/Catalogue/image.png", "Picture");
        picture.transform.position = new Vector3(0, 3, 0);
        // The picker's prefab, its list left unlaid (the picked row is chosen as a tap on it does);
        // another test's picker is put back at the end.
        GameObject otherPicker = Resources.Load<GameObject>("Popup/SelectPopup");
        SelectPopup select = TestHost.Prefab<SelectPopup>("Popup/SelectPopup");
        EditorScene.Fill(select);
        select.infinityScrollResource.gameObject.SetActive(false);

        EngineSelection.Objects = new List<GameObject> { curve };
        CurveEditor editor = Stage.Editor<CurveEditor>();
        // The row sample, inactive; its follower is the picked object's, given by SetUp.
        UnityEngine.Object.DestroyImmediate(editor.sample.bezierFollower.gameObject);
        editor.sample.gameObject.SetActive(false);
        editor.playBtn.image = editor.playBtn.gameObject.AddComponent<Image>();
        editor.progressDragItem.Limited = new Vector2(0, 200);
        Stage.Open(editor);

        // The picker offers the scene's objects but not the curve itself.
        editor.SelectBtn.onClick.Invoke();
        SelectPopup popup = UnityEngine.Object.FindObjectOfType<SelectPopup>();
        Assert.DoesNotContain(curve.GetComponent<ObjTag>().objectData, popup.sceneDataList);
        popup.SeleteObj(popup.sceneDataList.IndexOf(picture.GetComponent<ObjTag>().objectData));
        popup.okBtn.onClick.Invoke();
        BezierFollower follower = picture.GetComponent<BezierFollower>();
        Assert.NotNull(follower);
        CurveFollowerItem item = editor.GetComponentInChildren<CurveFollowerItem>();
        item.speedInputField.onEndEdit.Invoke("fast");
        Assert.Equal("1", item.speedInputField.text);
        item.speedInputField.onEndEdit.Invoke("2.5");
        Assert.Equal(2.5f, follower.period);

        // Picked, the object is put on the curve's start; played on the editor, it runs along it.
        Assert.Equal(Vector3.zero, picture.transform.position);
        editor.playBtn.onClick.Invoke();
        float startX = picture.transform.position.x;
        TestHost.RunUntil(() => picture.transform.position.x > startX + 0.5f, 10);
        Vector3 at = picture.transform.position;
        Assert.Equal(0, at.y, 2);
        Assert.InRange(at.x, 0, 8);

        BezierFactory.Save(EngineStatus.currentSceneData);
        JArray saved = EngineStatus.currentSceneData.ToJson().ToObject<SceneData>().bezier;
        UnityEngine.Object.Destroy(follower);
        FramePump.RunFrame();
        List<BezierFollower> made = BezierFactory.Create(saved, stage.Objects);
        Assert.Same(picture.GetComponent<BezierFollower>(), Assert.Single(made));
        Assert.Equal(2.5f, made[0].period);
        made[0].SetProgress(0.5f);
        Assert.Equal(4, picture.transform.position.x, 1);
        UnityEngine.Object.Destroy(editor.gameObject);
        Resources.SetPrefab("Popup/SelectPopup", otherPicker);
    }

    static void MainCamera()
    {
        if (Camera.main == null)
        {
            new GameObject("Main Camera", typeof(Camera)).tag = "MainCamera";
        }
    }

    static VideoPlayer VideoOf(GameObject obj)
    {
        return obj.GetComponentsInChildren<VideoPlayer>(true)[0];
    }

    [Fact]
    public void VideosOfTheSceneGetTheirStreamsFromAFileOrFromYouTube()
    {
        TestUser.SignIn("video");
        MainCamera();
        using var stage = new Stage("vr");
        // A video object of a file: the panel's player plays its URL; the stand-in decodes only
        // local files, so for this served one the player reports the error and the panel waits in
        // Prepare.
        MoviePlayerItem panel = TestHost.Prefab<MoviePlayerItem>("Prefabs/Utility/VideoPanel");
        EditorScene.Fill(panel);
        panel.ProgressSlider.gameObject.AddComponent<UnityEngine.EventSystems.EventTrigger>();
        panel.simpleGlfDisplayer.gameObject.AddComponent<RawImage>();
        panel.loadings = new Texture[] { new Texture2D(1, 1), new Texture2D(1, 1) };
        string file = Stage.Serve("clip.mp4", new byte[64]);
        GameObject video = stage.Add("video", "mp4", file, "Clip");
        MoviePlayer player = video.GetComponentInChildren<MoviePlayer>();
        TestHost.RunUntil(() => VideoOf(video).url == file, 5);
        Assert.Equal(file, player.originUrl);

        // Its editor: a volume above 1 is held at 1, 0.4 is taken; the loop is switched off.
        EngineSelection.Objects = new List<GameObject> { video };
        MovieEditor editor = Stage.Editor<MovieEditor>();
        editor.progressSlider.gameObject.AddComponent<UnityEngine.EventSystems.EventTrigger>();
        editor.playBtn.image = editor.playBtn.gameObject.AddComponent<Image>();
        Stage.Open(editor);
        editor.volumeInputField.text = "5";
        Assert.Equal("1", editor.volumeInputField.text);
        editor.volumeInputField.text = "0.4";
        Assert.Equal(0.4f, player.GetVolume(), 3);
        editor.repeatVideoToggle.isOn = false;
        UnityEngine.Object.Destroy(editor.gameObject);
        TestHost.Await(new ProjectFactoryHelper().SaveScene());
        JToken saved = EngineStatus.currentSceneData.ToJson().ToObject<SceneData>().objs.Single().typeAttr;
        Assert.Equal(0.4f, (float)saved["volume"], 3);
        Assert.False((bool)saved["is_loop"]);

        // A 360 YouTube skybox of the scene: the player API, then the 1080p stream whose signature
        // is deciphered with the player script, checked by a test request before it is played.
        var skyboxes = DataStorage.Instance.UserResourceData;
        skyboxes.AddData(new JObject
        {
            { "res_id", "sky360" }, { "res_name", "Sky" }, { "main_type", "video" }, { "sub_type", "youtube" },
            { "res_url", "https://www.youtube.com/watch?v=vvDemo360vr" }
        });
        var environment = EngineStatus.currentSceneData.environment;
        environment.scene_skybox_res_id = "sky360";
        environment.shader = "Skybox/Panoramic";
        var rendering = new RenderingSkybox();
        rendering.Init();
        rendering.UpdateSkybox(environment);
        GameObject sky = RenderingSkybox.videoSkyboxObj;
        TestHost.RunUntil(() => VideoOf(sky).url != null && VideoOf(sky).url.Contains("videoplayback"), 20);
        string stream = VideoOf(sky).url;
        Assert.Contains("id=vvDemo360vr", stream);
        Assert.Contains("itag=137", stream);
        Assert.Contains("&sig=", stream);
        UnityEngine.Object.Destroy(sky);
        RenderingSkybox.videoSkyboxObj = null;
    }

    /// <summary>
    /// A 2 by 2 GIF of the given frames, each one colour of a four-colour table, a tenth of a second
    /// each; the LZW codes are 3 bits, a clear code before every two pixels.
    /// </summary>
    static byte[] Gif(params int[] frames)
    {
        var gif = new List<byte>();
        gif.AddRange(System.Text.Encoding.ASCII.GetBytes("GIF89a"));
        gif.AddRange(new byte[] { 2, 0, 2, 0, 0xF1, 0, 0 });
        gif.AddRange(new byte[] { 0, 0, 0, 255, 0, 0, 0, 255, 0, 0, 0, 255 });
        foreach (int colour in frames)
        {
            gif.AddRange(new byte[] { 0x21, 0xF9, 4, 0, 10, 0, 0, 0 });
            gif.AddRange(new byte[] { 0x2C, 0, 0, 0, 0, 2, 0, 2, 0, 0, 2 });
            int[] codes = { 4, colour, colour, 4, colour, colour, 5 };
            int bits = 0;
            for (int i = 0; i < codes.Length; i++)
            {
                bits |= codes[i] << (3 * i);
            }
            gif.AddRange(new byte[] { 3, (byte)bits, (byte)(bits >> 8), (byte)(bits >> 16), 0 });
        }
        gif.Add(0x3B);
        return gif.ToArray();
    }

    [Fact]
    public void ClipsSplitOffAGifOnItsEditorAreSavedWithTheSceneAndComeBack()
    {
        TestUser.SignIn("gif");
        using var stage = new Stage("ar");
        string url = Stage.Serve("wave.gif", Gif(1, 2, 3, 1));
        GameObject gifObj = stage.Add("image", "gif", url, "Wave");
        GifManager gif = gifObj.GetComponentInChildren<GifManager>();
        TestHost.RunUntil(() => gif.isDecodeDown && gif.currentData != null, 10);
        Assert.Equal(4, gif.GetTotalFrame());

        EngineSelection.Objects = new List<GameObject> { gifObj };
        GifEditor editor = Stage.Editor<GifEditor>();
        editor.gifItem = Stage.Template<GifItem>(editor.transform).gameObject;
        editor.detailRoot.SetActive(false);
        editor.playBtn.image = editor.playBtn.gameObject.AddComponent<Image>();
        Stage.Open(editor);
        Assert.Equal("Default", Assert.Single(editor.nameDropDownExtension.options).text);

        // A clip needs a name: without one the name field is outlined and nothing is added.
        editor.addBtn.onClick.Invoke();
        Assert.Single(gif.gifClipDatas);
        editor.nameInputField.text = "Intro";
        editor.addBtn.onClick.Invoke();
        Assert.Equal(2, gif.gifClipDatas.Count);
        editor.startTimeInputField.onEndEdit.Invoke("1");
        editor.endTimeInputField.onEndEdit.Invoke("3");
        Assert.Equal(1, gif.GetStartFrame());
        Assert.Equal(3, gif.GetEndFrame());
        Assert.Equal(0, gif.gifClipDatas[0].startTime);

        // Paused on frame 3 (blue), previous shows frame 2 (green) and next frame 3 again.
        Image shown = gif.proGifPlayerComponent.GetComponent<Image>();
        editor.playBtn.onClick.Invoke();
        editor.currentTimeInputField.onEndEdit.Invoke("3");
        FramePump.RunFrame();
        Assert.Equal(3, gif.GetCurrentFrame());
        editor.lastFrameBtn.onClick.Invoke();
        FramePump.RunFrame();
        Assert.Equal("2", editor.currentTimeInputField.text);
        Assert.Equal(Color.green, shown.sprite.texture.GetPixel(0, 0));
        editor.nextFrameBtn.onClick.Invoke();
        FramePump.RunFrame();
        Assert.Equal(3, gif.GetCurrentFrame());
        Assert.Equal(Color.blue, shown.sprite.texture.GetPixel(0, 0));

        TestHost.Await(new ProjectFactoryHelper().SaveScene());
        ObjectData saved = EngineStatus.currentSceneData.ToJson().ToObject<SceneData>().objs.Single();
        Assert.Equal(2, ((JArray)saved.typeAttr["clips"]).Count);

        GameObject again = stage.Add("image", "gif", url, "Wave", saved.typeAttr);
        GifManager loaded = again.GetComponentInChildren<GifManager>();
        TestHost.RunUntil(() => loaded.gifClipDatas.Count == 2, 10);
        Assert.Equal("Intro", loaded.gifClipDatas[0].clipName);
        Assert.Equal(1, loaded.currentData.startTime);
        Assert.Equal(3, loaded.currentData.endTime);
        UnityEngine.Object.Destroy(editor.gameObject);
    }

    /// <summary>
    /// A .glb of one node and two animations of it, "Spin" (2 s) and "Hop" (1 s).
    /// </summary>
    static byte[] AnimatedModel()
    {
        var model = SharpGLTF.Schema2.ModelRoot.CreateModel();
        var node = model.UseScene("Scene").CreateNode("Dancer");
        model.CreateAnimation("Spin").CreateRotationChannel(node, new Dictionary<float, System.Numerics.Quaternion>
        {
            { 0, System.Numerics.Quaternion.Identity }, { 2, System.Numerics.Quaternion.CreateFromYawPitchRoll(3, 0, 0) }
        });
        model.CreateAnimation("Hop").CreateTranslationChannel(node, new Dictionary<float, System.Numerics.Vector3>
        {
            { 0, System.Numerics.Vector3.Zero }, { 1, System.Numerics.Vector3.UnitY }
        });
        string file = System.IO.Path.GetTempFileName() + ".glb";
        model.SaveGLB(file);
        byte[] bytes = System.IO.File.ReadAllBytes(file);
        System.IO.File.Delete(file);
        return bytes;
    }

    [Fact]
    public void AnimationClipsDefinedOnTheEditorPlayAndComeBackWithTheScene()
    {
        TestUser.SignIn("anim");
        if (!MaterialManager.Instance.isInit)
        {
            TestHost.Await(MaterialManager.Instance.SetUp());
        }
        using var stage = new Stage("ar");
        string url = Stage.Serve("dancer.glb", AnimatedModel());
        GameObject model = stage.Add("model", "glb", url, "Dancer");
        TestHost.RunUntil(() => model.GetComponent<AnimationManager>() != null, 10);
        AnimationManager manager = model.GetComponent<AnimationManager>();
        Assert.Equal(new[] { "Spin", "Hop" }, manager.animationList.Select(a => a.animationName));

        EngineSelection.Objects = new List<GameObject> { model };
        AnimationEditor editor = Stage.Editor<AnimationEditor>();
        editor.playBtn.image = editor.playBtn.gameObject.AddComponent<Image>();
        foreach (string rate in new[] { "1", "24", "25", "30", "60" })
        {
            editor.animationFrameRate.options.Add(new Dropdown.OptionData(rate));
        }
        editor.animationLoop.options.Add(new Dropdown.OptionData("Loop"));
        editor.animationLoop.options.Add(new Dropdown.OptionData("Once"));
        Stage.Open(editor);
        Assert.Equal(2, editor.animationName.options.Count);
        Assert.Equal("120", editor.endTimeInputField.text);

        // A clip needs a name; "Wind-up" takes frames 30 to 90 of the spin, a second at 60 fps.
        editor.addBtn.onClick.Invoke();
        Assert.Equal(2, manager.animationList.Count);
        editor.newAnimationName.text = "Wind-up";
        editor.startTimeInputField.text = "30";
        editor.endTimeInputField.text = "90";
        editor.addBtn.onClick.Invoke();
        AnimationData windUp = manager.animationList.Last();
        Assert.Equal(0.5f, windUp.startTime, 3);
        Assert.Equal(1.5f, windUp.endTime, 3);
        editor.animationName.value = 2;
        Assert.Same(windUp, manager.current);

        // Saved with the scene and loaded again, the clips keep their names, times and rate.
        TestHost.Await(new ProjectFactoryHelper().SaveScene());
        ObjectData saved = EngineStatus.currentSceneData.ToJson().ToObject<SceneData>().objs.Single();
        Assert.Equal(3, saved.animationAttr.Count);
        var resource = model.GetComponent<ObjTag>().objectData.resourceData;
        saved.resourceData = resource;
        var again = new GameObject();
        TestHost.Await(ObjFactory.Instance.Create(saved, again));
        TestHost.RunUntil(() => again.GetComponent<AnimationManager>() != null, 10);
        AnimationManager loaded = again.GetComponent<AnimationManager>();
        Assert.Equal(new[] { "Spin", "Hop", "Wind-up" }, loaded.animationList.Select(a => a.clipName));
        Assert.Equal(1.5f, loaded.animationList[2].endTime, 3);
        Assert.Equal(60, loaded.animationList[2].overrideFrameRate);

        // The switch-animation behaviour plays a clip by its uid.
        var ev = new Behaviour.EventAnimation { uid = windUp.uid };
        ev.LinkTarget(new List<GameObject> { again });
        ev.Trigger();
        Assert.Equal(windUp.uid, loaded.current.uid);
        UnityEngine.Object.Destroy(editor.gameObject);
        UnityEngine.Object.Destroy(again);
    }

    /// <summary>
    /// An MP3 of silent frames: MPEG-1 layer III, 128 kbit/s, 44.1 kHz, stereo, 417 bytes a frame.
    /// </summary>
    static byte[] Mp3(int frames)
    {
        var mp3 = new byte[417 * frames];
        for (int i = 0; i < frames; i++)
        {
            mp3[417 * i] = 0xFF;
            mp3[417 * i + 1] = 0xFB;
            mp3[417 * i + 2] = 0x90;
        }
        return mp3;
    }

    [Fact]
    public void AudioObjectsAreDecodedPlayedOnTheirEditorAndSavedWithTheirSettings()
    {
        TestUser.SignIn("audio");
        using var stage = new Stage("ar");
        // Without ffmpeg beside the program the MP3 is decoded by NLayer: 20 frames of 1152 samples.
        GameObject song = stage.Add("audio", "mp3", Stage.Serve("song.mp3", Mp3(20)), "Song");
        MusicPlayer player = song.GetComponent<MusicPlayer>();
        Assert.NotNull(player);
        Assert.Equal(20 * 1152, player.clip.samples);
        Assert.Equal(2, player.clip.channels);
        GameObject beep = stage.Add("audio", "wav", Stage.Serve("beep.wav", new byte[882]), "Beep", new JObject { { "volume", 0.5f }, { "is_loop", false } });
        Assert.Equal(0.5f, beep.GetComponent<MusicPlayer>().musicSource.volume);
        Assert.False(beep.GetComponent<MusicPlayer>().musicSource.loop);

        EngineSelection.Objects = new List<GameObject> { song };
        AudioEditor editor = Stage.Editor<AudioEditor>();
        editor.playBtn.image = editor.playBtn.gameObject.AddComponent<Image>();
        Stage.Open(editor);
        Assert.True(editor.loopBtn.isOn);
        editor.playBtn.onClick.Invoke();
        Assert.True(player.musicSource.isPlaying);
        editor.playBtn.onClick.Invoke();
        Assert.False(player.musicSource.isPlaying);
        editor.volumeSlider.value = 0.25f;
        editor.loopBtn.isOn = false;
        UnityEngine.Object.Destroy(editor.gameObject);

        // An audio object that plays on a tap cannot loop: its editor turns the loop off.
        TriggerBroker.Instance.clickTrigger.AddEvent(Stage.Id(beep), false, new Behaviour.EventMedia(Stage.Id(beep)));
        beep.GetComponent<MusicPlayer>().musicSource.loop = true;
        EngineSelection.Objects = new List<GameObject> { beep };
        AudioEditor beepEditor = Stage.Editor<AudioEditor>();
        beepEditor.playBtn.image = beepEditor.playBtn.gameObject.AddComponent<Image>();
        Stage.Open(beepEditor);
        Assert.False(beepEditor.loopBtn.interactable);
        Assert.False(beep.GetComponent<MusicPlayer>().musicSource.loop);
        UnityEngine.Object.Destroy(beepEditor.gameObject);

        TestHost.Await(new ProjectFactoryHelper().SaveScene());
        ObjectData saved = EngineStatus.currentSceneData.ToJson().ToObject<SceneData>().objs.First(o => o.generalAttr.obj_id == Stage.Id(song));
        Assert.Equal(0.25f, (float)saved.typeAttr["volume"]);
        Assert.False((bool)saved.typeAttr["is_loop"]);
    }

    [Fact]
    public void AWebPageObjectTakesOnlyAddressesItsEditorAllows()
    {
        TestUser.SignIn("web");
        // The view's prefab: the page is drawn on a plane below it.
        var prefab = TestHost.Prefab<Vuplex.WebView.WebViewPrefab>("WebViewPrefab");
        new GameObject("View", typeof(MeshRenderer)).transform.SetParent(prefab.transform);
        using var stage = new Stage("ar");
        GameObject page = stage.Add("webview", "webview", "", "Page", new JObject { { "url", "https://example.com/start" }, { "resolution", 432f } });
        WebViewObj web = page.GetComponent<WebViewObj>();
        TestHost.RunUntil(() => page.GetComponentInChildren<Vuplex.WebView.WebViewPrefab>().WebView?.Url == "https://example.com/start", 5);
        Assert.Equal(20, web.GetResolution(), 3);

        EngineSelection.Objects = new List<GameObject> { page };
        WebEditor editor = Stage.Editor<WebEditor>();
        editor.resolutionSlider.maxValue = 100;
        Stage.Open(editor);
        Assert.Equal("https://example.com/start", editor.urlInputField.text);

        // Empty, not a host, or one of the blocked sites: the field goes back to the page's address.
        foreach (string refused in new[] { "", "not a host!", "https://studio.example/deeplink?url=x" })
        {
            editor.urlInputField.text = refused;
            editor.urlBtn.onClick.Invoke();
            Assert.Equal("https://example.com/start", editor.urlInputField.text);
        }
        editor.urlInputField.text = "https://example.org/menu";
        editor.urlBtn.onClick.Invoke();
        var view = page.GetComponentInChildren<Vuplex.WebView.WebViewPrefab>().WebView;
        TestHost.RunUntil(() => view.Url == "https://example.org/menu", 5);
        editor.resolutionSlider.value = 30;
        Assert.Equal(30, web.GetResolution(), 3);
        UnityEngine.Object.Destroy(editor.gameObject);

        TestHost.Await(new ProjectFactoryHelper().SaveScene());
        ObjectData saved = EngineStatus.currentSceneData.ToJson().ToObject<SceneData>().objs.Single();
        Assert.Equal("https://example.org/menu", (string)saved.typeAttr["url"]);
        Assert.Equal(30 * 21.6f, (float)saved.typeAttr["resolution"], 2);
    }

    [Fact]
    public void AnMp3ThatCannotBeConvertedIsAnsweredEachTimeItIsAsked()
    {
        // Not an MP3: the conversion fails, and the same file asked again is answered too.
        string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".mp3");
        System.IO.File.WriteAllBytes(path, new byte[64]);
        var clips = new List<AudioClip>();
        MP3Helper.Instance.EncodeTOWAV(path, clips.Add);
        TestHost.RunUntil(() => clips.Count == 1, 10);
        MP3Helper.Instance.EncodeTOWAV(path, clips.Add);
        TestHost.RunUntil(() => clips.Count == 2, 10);
        Assert.All(clips, Assert.Null);
    }
}
