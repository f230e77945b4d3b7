using System;
using System.IO;
using System.Linq;
using System.Text;
using Engine;
using Garmetor.Data;
using Newtonsoft.Json.Linq;
using SFB;
using Xunit;

public class ProjectFileTests
{
    /// <summary>
    /// A project of the signed-in user whose scene shows an image the user uploaded and an in-built
    /// cube; the uploaded image's URL comes back in imageUrl.
    /// </summary>
    private static string ProjectWithAnImage(string name, out string imageUrl)
    {
        imageUrl = HomePage.PutFile("Users/" + User.Instance.ID + "/Resource/" + Guid.NewGuid().ToString("N") + ".png", "image.png");
        JObject resource = new JObject
        {
            { "user_id", User.Instance.ID }, { "res_name", "Orange" }, { "main_type", "image" }, { "sub_type", "png" },
            { "res_url", imageUrl }, { "prev_img_url", imageUrl }, { "size", "1 KB" }, { "width_height", "64,64" }
        };
        string resId = (string)TestUser.Post("add_res", resource)["data"]["res_id"];
        string projId = HomePage.AddProject(name, "ar_slam");
        SceneData scene = DataHelper.Instance.GetNewSceneData("ar_slam");
        scene.objs.Add(new ObjectData { res_id = resId, generalAttr = { obj_id = "obj-image", obj_name = "Orange", obj_type = "image" } });
        scene.objs.Add(new ObjectData { res_id = "Cube", generalAttr = { obj_id = "obj-cube", obj_name = "Cube", obj_type = "3d" } });
        JObject update = new JObject { { "proj_id", projId }, { "scenes", new JArray(JObject.FromObject(scene)) } };
        TestUser.Post("Editor/UpdateProjects", new JObject { { "user_id", User.Instance.ID }, { "projects", new JArray(update) } });
        return projId;
    }

    private static string TempFile()
    {
        return Path.Combine(Path.GetTempPath(), "vv-" + Guid.NewGuid().ToString("N") + ".valvovex");
    }

    /// <summary>
    /// The file's bytes once the writer has closed it.
    /// </summary>
    private static byte[] ReadWhenWritten(string path)
    {
        byte[] bytes = null;
        TestHost.RunUntil(() =>
        {
            try
            {
                bytes = File.ReadAllBytes(path);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        });
        return bytes;
    }

    /// <summary>
    /// The project exported to a new file through the card's option, as job 38 does; its path.
    /// </summary>
    private static string Export(HomeView view, string name)
    {
        string path = TempFile();
        StandaloneFileBrowser.AnswerNextPanelWith(path);
        HomePage.Card(view, name).projectItemOption.outputBtn.onClick.Invoke();
        ReadWhenWritten(path);
        return path;
    }

}
