using System.Collections.Generic;
using System.Linq;
using Garmetor.Data;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class TextToModelTests : ProgramTest
{
    // The text-to-model popup as its prefab gives it: the widgets its fields name and six style
    // toggles in ArtStyle order.
    private static TextToModelPopup OpenPopup()
    {
        var popup = new GameObject("TextToModelPopup", typeof(RectTransform)).AddComponent<TextToModelPopup>();
        MainScene.FillWidgets(popup);
        popup.modelName = Field(popup, "modelName");
        popup.prompt = Field(popup, "prompt");
        popup.negativePrompt = Field(popup, "negativePrompt");
        // Toggles style0 to style5 are listed in ArtStyle order, so indexes 2 and 4 below pick two
        // different styles.
        popup.styleToggleGroups = Enumerable.Range(0, 6).Select(i => Widget<Toggle>(popup, "style" + i)).ToList();
        popup.Setup();
        return popup;
    }

    // An input field with the text child its prefab holds.
    private static InputFieldPlus Field(Component parent, string name)
    {
        var go = new GameObject(name, typeof(RectTransform));
        // AddComponent on an inactive object defers the field's Awake and OnEnable, so they run
        // only at activation, once textComponent is set.
        go.SetActive(false);
        go.transform.SetParent(parent.transform);
        var field = go.AddComponent<InputFieldPlus>();
        field.textComponent = Widget<Text>(field, "Text");
        go.SetActive(true);
        return field;
    }

    private static T Widget<T>(Component parent, string name) where T : Component
    {
        var child = new GameObject(name, typeof(RectTransform));
        child.transform.SetParent(parent.transform);
        return child.AddComponent<T>();
    }

    private static string Shown(TextToModelPopup popup)
    {
        // The shown points figure is the popup's localization parameter named "value"; Single
        // throws if it is missing or repeated.
        return popup.localizationParamsManager._Params.Single(p => p.Name == "value").Value;
    }

    private static JArray Jobs()
    {
        return (JArray)TestUser.Post("Editor/GetGenerateModelStatus", new JObject { { "user_id", User.Instance.ID } })["data"]["model_status"];
    }

    private static JArray Resources()
    {
        return (JArray)TestUser.Post("get_res", new JObject { { "user_id", User.Instance.ID }, { "main_type", "" }, { "sub_type", "" } })["data"]["list"];
    }

    [Fact]
    public void GeneratingAModelFromTextTakesPointsPollsTheJobAndAddsTheModelToTheLibrary()
    {
        HomePage.SetPopupPrefabs();
        TestUser.SignIn("ttm");
        // Clears any jobs an earlier test left queued, so queue counts here start at zero.
        TextToModel.Instance.Dispose();
        int points = User.Instance.GetPlanPointRemaining() + User.Instance.GetUserPointRemaining();
        var popup = OpenPopup();
        Assert.Equal(points.ToString(), Shown(popup));

        popup.modelName.text = "Teapot";
        popup.prompt.text = "a blue teapot";
        popup.styleToggleGroups[2].isOn = true;
        popup.generate.onClick.Invoke();
        TestHost.RunUntil(() => TextToModel.Instance.GetCurrentQueueCount() == 1);
        // One generation costs 15 points, counted over plan and user points together; the popup's
        // figure drops by the same amount.
        Assert.Equal(points - 15, User.Instance.GetPlanPointRemaining() + User.Instance.GetUserPointRemaining());
        Assert.Equal((points - 15).ToString(), Shown(popup));
        var job = (JObject)Assert.Single(Jobs());
        Assert.Equal("Teapot", (string)job["model_name"]);
        popup.styleToggleGroups[2].isOn = false;
        popup.styleToggleGroups[4].isOn = true;
        // A second job, now with style 4 alone, is also accepted, which gives the two models
        // different shapes.
        Assert.Equal(Text("TTM/GeneratingPleaseWait"), Generate(popup, "Apple", "a red apple"));

        // The poll (every 5 s of game time) finds the jobs done, downloads each model, uploads it
        // to the library and deletes the job.
        // The editor's thumbnail camera (EngineGenerate makes it when the editor opens).
        var camera = new GameObject("ObjectImageCamera");
        camera.AddComponent<Camera>().enabled = false;
        camera.AddComponent<Engine.ObjectImageSnapshot>();
        float timeScale = Time.timeScale;
        // At scale 20 the 5-second game-time poll comes about every quarter second of real time.
        // The finally block restores the scale and removes the camera, even on a timeout.
        Time.timeScale = 20;
        try
        {
            // Done once both models are in the library and the server holds no job.
            TestHost.RunUntil(() => Resources().Count == 2 && Jobs().Count == 0);
        }
        finally
        {
            Time.timeScale = timeScale;
            GameObject.Destroy(camera);
        }
        // Each model is made from its job: named after it, in its prompt's colour, shaped by its style.
        var models = Resources().ToDictionary(r => (string)r["res_name"], r => SharpGLTF.Schema2.ModelRoot.ParseGLB(HomePage.GetFile((string)r["res_url"])));
        Assert.Equal(new[] { "Apple", "Teapot" }, models.Keys.OrderBy(k => k));
        Assert.Equal("model", (string)Resources()[0]["main_type"]);
        var blue = models["Teapot"].LogicalMaterials[0].FindChannel("BaseColor").Value.Color;
        var red = models["Apple"].LogicalMaterials[0].FindChannel("BaseColor").Value.Color;
        // The colour is RGBA, so X is red and Z is blue: the blue teapot has more blue than red,
        // the red apple the reverse.
        Assert.True(blue.Z > blue.X && red.X > red.Z);
        Assert.Equal("Teapot", models["Teapot"].LogicalNodes[0].Name);
        // The two styles give meshes with different index counts.
        Assert.NotEqual(models["Teapot"].LogicalMeshes[0].Primitives[0].IndexAccessor.Count, models["Apple"].LogicalMeshes[0].Primitives[0].IndexAccessor.Count);
        Assert.Equal(0, TextToModel.Instance.GetCurrentQueueCount());
        PopupView.RemovePopup();
        Object.Destroy(popup.gameObject);
    }

    // Clicks Generate and gives the text of the alarm it ends with.
    private static string Generate(TextToModelPopup popup, string name, string prompt)
    {
        // Closes any open alarm and runs a frame before the snapshot, so the alarm returned is the
        // first one not already present.
        PopupView.RemovePopup();
        FramePump.RunFrame();
        var before = Object.FindObjectsOfType<AlarmPopup>().ToList();
        popup.modelName.text = name;
        popup.prompt.text = prompt;
        popup.generate.onClick.Invoke();
        AlarmPopup alarm = null;
        TestHost.RunUntil(() => (alarm = Object.FindObjectsOfType<AlarmPopup>().FirstOrDefault(a => !before.Contains(a))) != null);
        return alarm.contentText.text;
    }

    private static string Text(string term) => I2.Loc.LocalizationManager.GetTranslation(term, false);

    [Fact]
    public void GenerateRefusesAnEmptyNameALongPromptAFullQueueAndTooFewPoints()
    {
        HomePage.SetPopupPrefabs();
        TestUser.SignIn("ttmguard");
        TextToModel.Instance.Dispose();
        var popup = OpenPopup();
        try
        {
            Assert.Equal(Text("TTM/PleaseEnterModelName"), Generate(popup, "", "a vase"));
            // 501 characters are refused while 500 are accepted below, so the limit is 500.
            Assert.Equal(Text("TTM/PromptLengthTooLong"), Generate(popup, "Vase", new string('a', 501)));
            Assert.Empty(Jobs());

            // The free plan's 30 points pay for two jobs, and two is the most the queue holds.
            Assert.Equal(Text("TTM/GeneratingPleaseWait"), Generate(popup, "Vase", new string('a', 500)));
            Assert.Equal(Text("TTM/GeneratingPleaseWait"), Generate(popup, "Cup", "a cup"));
            Assert.Equal(2, TextToModel.Instance.GetCurrentQueueCount());
            // The queue holds two jobs, so the third is refused with the cap put into the message.
            Assert.Equal(Text("TTM/OverMaxQueue").Replace("{value}", "2"), Generate(popup, "Bowl", "a bowl"));
            TextToModel.Instance.Dispose();
            // With the queue empty again, the points decide: 30 − 15 − 15 leaves 0, too few for a
            // job.
            Assert.Equal(Text("TTM/InsufficientPoint"), Generate(popup, "Bowl", "a bowl"));
            Assert.Equal(2, Jobs().Count);
            Assert.Equal(0, User.Instance.GetPlanPointRemaining() + User.Instance.GetUserPointRemaining());

            // Points the program still counts but the server has spent: the server refuses.
            User.Instance.GetPaymentData().plan_point_remaining = 15;
            Assert.Equal(Text("TTM/InsufficientPoint"), Generate(popup, "Bowl", "a bowl"));
            Assert.Equal(0, TextToModel.Instance.GetCurrentQueueCount());
            Assert.Equal(15, User.Instance.GetPlanPointRemaining());
            Assert.Equal(2, Jobs().Count);
        }
        finally
        {
            // Runs even after a failed assertion, so later tests start without queued jobs or this
            // popup.
            TextToModel.Instance.Dispose();
            PopupView.RemovePopup();
            Object.Destroy(popup.gameObject);
        }
    }
}
