using System.Linq;
using Engine;
using Garmetor.Data;
using Newtonsoft.Json.Linq;
using UBlockly.UGUI;
using UnityEngine;
using Xunit;

/// <summary>
/// Section 12 of the jobs: visual coding in the editor (the head panel's block editor, play and
/// stop buttons, an object's logic switch) and the scene's logic XML saved to storage and loaded back.
/// </summary>
public class BlocklyTests : ProgramTest
{
    /// <summary>
    /// Signs a user in with one model in the library, loaded as the home page does.
    /// </summary>
    static ResourceData SignIn(string prefix)
    {
        TestUser.SignIn(prefix);
        TestUser.AddResource("Box", "model", "glb", "model.glb");
        TestUser.LoadLibrary();
        return DataStorage.Instance.UserResourceData.GetAllData().Cast<ResourceData>().First(r => r.res_name == "Box");
    }

    static GameObject Place(EditMediator editor, ResourceData resource)
    {
        var before = EngineObject.objects.Select(tag => tag.gameObject).ToList();
        TestHost.Await(editor.GetHierarchy().leftPanel.resourceBox.Create3DObj(new ResourceBox.ResourceItemData { res = resource }));
        return EngineObject.objects.Single(tag => !before.Contains(tag.gameObject) && tag.ObjectData.resourceData.main_type != "scene").gameObject;
    }

    // A logic that turns the object 90 degrees clockwise about its up axis.
    static string TurnLogic(string uuid)
    {
        return "<xml xmlns=\"https://developers.google.com/blockly/xml\"><block type=\"transform_rotate_with_axis_in_second\" id=\"turn\" x=\"10\" y=\"10\">"
            + "<field name=\"DIRECTION\">CLOCKWISE</field>"
            + "<value name=\"GAME_OBJECT\"><block type=\"text\"><field name=\"TEXT\">" + uuid + "</field></block></value>"
            + "<value name=\"DEGREE\"><block type=\"math_number\"><field name=\"NUM\">90</field></block></value>"
            + "<value name=\"ROTATION\"><block type=\"lists_create_with\">"
            + "<value name=\"ADD0\"><block type=\"math_number\"><field name=\"NUM\">0</field></block></value>"
            + "<value name=\"ADD1\"><block type=\"math_number\"><field name=\"NUM\">1</field></block></value>"
            + "<value name=\"ADD2\"><block type=\"math_number\"><field name=\"NUM\">0</field></block></value>"
            + "</block></value>"
            + "<value name=\"SECOND\"><block type=\"math_number\"><field name=\"NUM\">0.2</field></block></value>"
            + "</block></xml>";
    }

    // How far the object is turned about its up axis from the start, in degrees (0..180).
    static float Turned(float start, GameObject obj)
    {
        float d = ((obj.transform.localEulerAngles.y - start) % 360 + 360) % 360;
        return d > 180 ? 360 - d : d;
    }

    // The inspector's logic switch for the selected object. (The test scene keeps its editor
    // prefabs inactive, so the copy the inspector makes is switched on here, as a prefab's is.)
    static BlocklyEditor LogicSwitch()
    {
        var content = Object.FindObjectOfType<RightPanel>().inspectorWindow.scrollView.content;
        FramePump.RunFrame();
        var editor = content.GetComponentsInChildren<BlocklyEditor>(true).Single();
        editor.gameObject.SetActive(true);
        FramePump.RunFrame();
        return editor;
    }

    [Fact]
    public void LogicOfAnEnabledObjectRunsFromTheHeadPanelAndStopPutsTheObjectBack()
    {
        ResourceData box = SignIn("blockly");
        EditMediator editor = EditorScene.Open(DataHelper.Instance.GetNewProjectData("ar_slam"));
        try
        {
            GameObject obj = Place(editor, box);
            Assert.Equal(new[] { obj }, EngineSelection.Objects);
            ObjectData data = obj.GetComponent<EngineTag>().ObjectData;
            BlocklyEditor logicSwitch = LogicSwitch();
            Assert.False(logicSwitch.blocklyToggle.isOn);
            logicSwitch.blocklyToggle.isOn = true;
            Assert.True(data.generalAttr.logic);
            Assert.Equal(data.generalAttr.obj_id, data.blocklyAttr.uid);
            Assert.NotNull(BlocklyAgent.Instance.GetGameObjectById(data.generalAttr.obj_id));

            HeadPanel head = Object.FindObjectOfType<HeadPanel>();
            Assert.True(head.btnBlocklySwitch.interactable);
            head.btnBlocklySwitch.onClick.Invoke();
            Assert.Equal(BlocklyEditorState.Show, BlocklyUI.EditorState);
            Assert.True(BlocklyUI.WorkspaceView.gameObject.activeSelf);
            BlocklyUI.LoadLogic(UBlockly.Xml.TextToDom(TurnLogic(data.generalAttr.obj_id)));

            float start = obj.transform.localEulerAngles.y;
            head.btnPlayBlockly.onClick.Invoke();
            Assert.Equal(BlocklyRunnerState.Running, BlocklyUI.runnerState.Value);
            TestHost.RunUntil(() => BlocklyUI.runnerState.Value == BlocklyRunnerState.Stop, 5);
            Assert.Equal(90f, Turned(start, obj), 1);

            head.btnStopBlockly.onClick.Invoke();
            Assert.Equal(0f, Turned(start, obj), 1);
            head.btnBlocklySwitch.onClick.Invoke();
            Assert.Equal(BlocklyEditorState.Hide, BlocklyUI.EditorState);

            // Logic switched off: the object leaves the blocks, and the run no longer turns it.
            logicSwitch.blocklyToggle.isOn = false;
            Assert.Equal("", data.blocklyAttr.uid);
            Assert.Null(BlocklyAgent.Instance.GetGameObjectById(data.generalAttr.obj_id));
            head.btnPlayBlockly.onClick.Invoke();
            TestHost.RunUntil(() => BlocklyUI.runnerState.Value == BlocklyRunnerState.Stop, 5);
            Assert.Equal(0f, Turned(start, obj), 1);
            head.btnStopBlockly.onClick.Invoke();
        }
        finally
        {
            EditorScene.Close();
        }
    }

    static string Fetch(string url)
    {
        using (var http = new System.Net.Http.HttpClient())
        {
            return http.GetStringAsync(url).GetAwaiter().GetResult();
        }
    }

    // The project as the home page has it after loading its scenes from the server.
    static ProjectData Reload(string projId)
    {
        TestHost.Await(DataHelper.Instance.GetProjectScene(User.Instance.ID, projId));
        return (ProjectData)DataStorage.Instance.ProjectData.GetDataById(projId);
    }

    [Fact]
    public void TheScenesLogicIsSavedToStorageWithTheProjectAndLoadedWhenTheProjectOpens()
    {
        ResourceData box = SignIn("logicxml");
        ProjectData project = DataHelper.Instance.GetNewProjectData("ar_slam");
        EditMediator editor = EditorScene.Open(project);
        string uuid;
        string url;
        try
        {
            uuid = Place(editor, box).GetComponent<EngineTag>().ObjectData.generalAttr.obj_id;
            LogicSwitch().blocklyToggle.isOn = true;
            BlocklyUI.LoadLogic(UBlockly.Xml.TextToDom(TurnLogic(uuid)));
            TestHost.Await(editor.UploadProject());
            url = project.scenes[0].xml_url;
            Assert.StartsWith(TestHost.Server.BaseUrl + "/", url);
            Assert.Contains("/Users/" + User.Instance.ID + "/XML/", url);
            Assert.Equal(new[] { url }, project.xml_urls);
            string saved = Fetch(url);
            Assert.Contains("transform_rotate_with_axis_in_second", saved);
            Assert.Contains(uuid, saved);

            // Saved again, the logic goes to the same file.
            BlocklyUI.LoadLogic(UBlockly.Xml.TextToDom("<xml xmlns=\"https://developers.google.com/blockly/xml\"></xml>"));
            TestHost.Await(editor.UploadProject());
            Assert.Equal(url, project.scenes[0].xml_url);
            Assert.DoesNotContain("<block", Fetch(url));
            BlocklyUI.LoadLogic(UBlockly.Xml.TextToDom(TurnLogic(uuid)));
            TestHost.Await(editor.UploadProject());
        }
        finally
        {
            EditorScene.Close();
        }

        ProjectData reloaded = Reload(project.proj_id);
        Assert.Equal(url, reloaded.scenes[0].xml_url);
        Assert.Null(reloaded.scenes[0].blocklyXML);
        EditorScene.Open(reloaded);
        try
        {
            Assert.Contains(uuid, UBlockly.Xml.DomToText(BlocklyUI.GetLogic()));
            Assert.Equal("transform_rotate_with_axis_in_second", BlocklyUI.Workspace.TopBlocks.Single().Type);

            // Play turns the reopened object: the first open's codables went with its scene.
            GameObject obj = EngineObject.objects.Single(tag => tag.ObjectData.generalAttr.obj_id == uuid).gameObject;
            float start = obj.transform.localEulerAngles.y;
            Object.FindObjectOfType<HeadPanel>().btnPlayBlockly.onClick.Invoke();
            TestHost.RunUntil(() => BlocklyUI.runnerState.Value == BlocklyRunnerState.Stop, 5);
            Assert.Equal(90f, Turned(start, obj), 1);
            Object.FindObjectOfType<HeadPanel>().btnStopBlockly.onClick.Invoke();
        }
        finally
        {
            EditorScene.Close();
        }

        // A logic file that is gone from storage leaves the scene without logic.
        reloaded = Reload(project.proj_id);
        reloaded.scenes[0].xml_url = TestHost.Server.BaseUrl + "/sample-bucket/Users/" + User.Instance.ID + "/XML/missing";
        EditorScene.Open(reloaded);
        try
        {
            Assert.Equal("", reloaded.scenes[0].xml_url);
            Assert.Empty(BlocklyUI.Workspace.TopBlocks);
        }
        finally
        {
            EditorScene.Close();
        }
    }
}
