/*
 * Checks that a project exported from its home page card is written as a binary package that holds
 * its JSON and its uploaded files, and that importing such a package makes a new project. It also
 * checks that damaged or newer packages are refused, and that old project JSON is migrated when
 * loaded. The tests build projects on the test server through TestUser posts and HomePage helpers.
 * They preset the file browser's next answer to a temporary path and press the card or view
 * buttons. Then they wait until the written file can be read and parse its layout field by field.
 * Every temporary package is deleted and every opened view is closed or left in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Engine;
using Garmetor.Data;
using Newtonsoft.Json.Linq;
using SFB;
using Xunit;

public class ProjectFileTests : ProgramTest
{
    /// <summary>
    /// A project of the signed-in user whose scene shows an image the user uploaded and an in-built
    /// cube, after images of the resources in shownFirst; the uploaded image's URL comes back in imageUrl.
    /// </summary>
    private static string ProjectWithAnImage(string name, out string imageUrl, params string[] shownFirst)
    {
        // The stored file is put under the signed-in user's Resource folder with a fresh GUID
        // name, so runs never share a key; the same URL serves as both file and preview of the
        // resource.
        imageUrl = HomePage.PutFile("Users/" + User.Instance.ID + "/Resource/" + Guid.NewGuid().ToString("N") + ".png", "image.png");
        JObject resource = new JObject
        {
            { "user_id", User.Instance.ID }, { "res_name", "Orange" }, { "main_type", "image" }, { "sub_type", "png" },
            { "res_url", imageUrl }, { "prev_img_url", imageUrl }, { "size", "1 KB" }, { "width_height", "64,64" }
        };
        // The server gives the new resource id under data.res_id; the scene objects below refer to
        // the resource by this id.
        string resId = (string)TestUser.Post("add_res", resource)["data"]["res_id"];
        string projId = HomePage.AddProject(name, "ar_slam");
        SceneData scene = DataHelper.Instance.GetNewSceneData("ar_slam");
        // Objects keep insertion order: the resources in shownFirst, then the uploaded image, then
        // the in-built Cube. With no shownFirst the image is objs[0] and the Cube objs[1], which
        // the import test relies on.
        foreach (string first in shownFirst)
        {
            scene.objs.Add(new ObjectData { res_id = first, generalAttr = { obj_id = "obj-" + first, obj_name = first, obj_type = "image" } });
        }
        scene.objs.Add(new ObjectData { res_id = resId, generalAttr = { obj_id = "obj-image", obj_name = "Orange", obj_type = "image" } });
        scene.objs.Add(new ObjectData { res_id = "Cube", generalAttr = { obj_id = "obj-cube", obj_name = "Cube", obj_type = "3d" } });
        // The scene is sent whole, as JSON of the SceneData object, replacing the project's scenes
        // through UpdateProjects.
        JObject update = new JObject { { "proj_id", projId }, { "scenes", new JArray(JObject.FromObject(scene)) } };
        TestUser.Post("Editor/UpdateProjects", new JObject { { "user_id", User.Instance.ID }, { "projects", new JArray(update) } });
        return projId;
    }

    private static string TempFile()
    {
        // A unique path in the temp folder with the package extension; callers delete it in their
        // finally blocks.
        return Path.Combine(Path.GetTempPath(), "vv-" + Guid.NewGuid().ToString("N") + ".valvovex");
    }

    /// <summary>
    /// The file's bytes once the writer has closed it.
    /// </summary>
    private static byte[] ReadWhenWritten(string path)
    {
        byte[] bytes = null;
        // Polls until the whole file can be read. Reading throws an IOException while the writer
        // still holds the file, and FileNotFoundException also derives from IOException, so a file
        // not yet created just means another poll.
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

    [Fact]
    public void ExportingAProjectWritesThePackageWithItsJsonAndTheUploadedFiles()
    {
        TestUser.SignIn("export");
        string imageUrl;
        string projId = ProjectWithAnImage("export", out imageUrl);
        HomeView view = HomePage.Open();
        string path = TempFile();
        try
        {
            // Presets the save dialog, so pressing the export option writes straight to this path
            // without a real panel.
            StandaloneFileBrowser.AnswerNextPanelWith(path);
            HomePage.Card(view, "export").projectItemOption.outputBtn.onClick.Invoke();
            byte[] file = ReadWhenWritten(path);

            // Header layout checked here: a four-character tag at offset 0, an int of 1 at 4 (the
            // import test treats 2 there as too new), an int of 0 at 8, the total file length at
            // 12, and the JSON size at 16.
            Assert.Equal("Mkar", Encoding.ASCII.GetString(file, 0, 4));
            Assert.Equal(1, BitConverter.ToInt32(file, 4));
            Assert.Equal(0, BitConverter.ToInt32(file, 8));
            Assert.Equal(file.Length, BitConverter.ToInt32(file, 12));
            int jsonSize = BitConverter.ToInt32(file, 16);
            // The JSON block is padded to a multiple of four bytes, so the size field is always
            // divisible by 4.
            Assert.Equal(0, jsonSize % 4);
            Assert.Equal("proj", Encoding.ASCII.GetString(file, 20, 4));
            string json = Encoding.UTF8.GetString(file, 24, jsonSize);
            JObject project = JObject.Parse(json);
            // After the JSON come an int and a three-character "res" tag, eight bytes in all, so
            // resource data starts at 32 + jsonSize. The int is the length of that data: with a
            // 400-byte JSON in a 1000-byte file it must be 1000 - 32 - 400 = 568.
            Assert.Equal(file.Length - 32 - jsonSize, BitConverter.ToInt32(file, 24 + jsonSize));
            Assert.Equal("res", Encoding.ASCII.GetString(file, 28 + jsonSize, 3));

            // The uploaded image and the snapshot are packed; the snapshot's URL is now its res_id.
            Assert.DoesNotContain(HomePage.Stored(projId).snapshot_url, json);
            Assert.Equal("export", (string)project["proj_name"]);
            JArray resources = (JArray)project["resources"];
            // Only the snapshot and the uploaded image are packed, in that order; the in-built
            // Cube has no entry because it has no uploaded file.
            Assert.Equal(new[] { "snapshot_url", "Orange" }, resources.Select(r => (string)r["name"]));
            Assert.Equal((string)project["snapshot_url"], (string)resources[0]["res_id"]);
            byte[] image = HomePage.GetFile(imageUrl);
            // Walks the entries in order from the start of the resource data. An entry's file
            // bytes start at its position. An entry takes f_length + f_offset + p_length +
            // p_offset bytes, so the walk must land exactly on the file's end.
            int at = 32 + jsonSize;
            foreach (JObject r in resources)
            {
                if ((string)r["name"] == "Orange")
                {
                    Assert.Equal(image, file.Skip(at).Take((int)r["f_length"]).ToArray());
                }
                at += (int)r["f_length"] + (int)r["f_offset"] + (int)r["p_length"] + (int)r["p_offset"];
            }
            Assert.Equal(file.Length, at);
        }
        finally
        {
            HomePage.Close(view);
            File.Delete(path);
        }
    }

    /// <summary>
    /// The project exported to a new file through the card's option, as job 38 does; its path.
    /// </summary>
    private static string Export(HomeView view, string name)
    {
        string path = TempFile();
        StandaloneFileBrowser.AnswerNextPanelWith(path);
        HomePage.Card(view, name).projectItemOption.outputBtn.onClick.Invoke();
        // The bytes are read only to wait until the writer has closed the file; the caller reads
        // them again from the returned path.
        ReadWhenWritten(path);
        return path;
    }

    /// <summary>
    /// The project JSON of a package file.
    /// </summary>
    private static JObject PackageJson(byte[] file)
    {
        // Takes the JSON size from offset 16 and decodes that many UTF-8 bytes from offset 24, the
        // same layout the export test checks.
        return JObject.Parse(Encoding.UTF8.GetString(file, 24, BitConverter.ToInt32(file, 16)));
    }

    [Fact]
    public void ExportingAProjectKeepsAnEmojiInTheNameOfItsMaterial()
    {
        TestUser.SignIn("emoji");
        // The name holds a character outside the Basic Multilingual Plane (a surrogate pair in
        // .NET strings), so the export has to keep both halves intact.
        JObject material = new JObject
        {
            { "user_id", User.Instance.ID }, { "res_name", "Peach \U0001F351" }, { "shader", "Standard" }, { "reference", "" }, { "size", 0 },
            { "properties", new JArray(new JObject { { "key", "_Color" }, { "type", "Color" }, { "description", "Albedo" }, { "value", "1,0.8,0.7,1" } }) }
        };
        string matId = (string)TestUser.Post("Editor/CreateUserMaterial", material)["data"]["id"];
        string projId = HomePage.AddProject("peach", "ar_slam");
        SceneData scene = DataHelper.Instance.GetNewSceneData("ar_slam");
        // The material reaches the package only because the scene lists its id in material_ids.
        scene.material_ids.Add(matId);
        JObject update = new JObject { { "proj_id", projId }, { "scenes", new JArray(JObject.FromObject(scene)) } };
        TestUser.Post("Editor/UpdateProjects", new JObject { { "user_id", User.Instance.ID }, { "projects", new JArray(update) } });
        HomeView view = HomePage.Open();
        string path = Export(view, "peach");
        try
        {
            // Read back as the import reads a material's name.
            JToken packed = PackageJson(File.ReadAllBytes(path))["materials"].Single();
            Assert.Equal(matId, (string)packed["id"]);
            // The packed name is stored in an escaped form; UnicodeToString turns it back, and the
            // result must equal the original name, emoji included.
            Assert.Equal("Peach \U0001F351", ((string)packed["res_name"]).UnicodeToString());
        }
        finally
        {
            HomePage.Close(view);
            File.Delete(path);
        }
    }

    [Fact]
    public void ExportingLeavesOutAResourceWhoseFileIsGoneWithItsPreviewSoTheNextFileReadsIntact()
    {
        TestUser.SignIn("lost");
        // Its file was never stored; its snapshot is the server's sample preview.
        TestUser.AddResource("Lost", "image", "png", "lost.png");
        // This user has no other resources yet, so the first entry of the list is the lost
        // resource.
        string lostId = (string)TestUser.Post("get_res", new JObject { { "user_id", User.Instance.ID } })["data"]["list"][0]["res_id"];
        string imageUrl;
        // The lost resource is shown first, so the scene's objects are Lost, Orange, then Cube.
        string projId = ProjectWithAnImage("lost", out imageUrl, lostId);
        // A cover whose file is gone too: the package keeps its URL, as no entry holds its bytes.
        string lostCover = TestHost.Server.BaseUrl + "/sample-bucket/Users/" + User.Instance.ID + "/ProjectCover/gone.png";
        JObject covers = new JObject { { "proj_id", projId }, { "proj_cover_urls", new JArray(lostCover) } };
        TestUser.Post("Editor/UpdateProjects", new JObject { { "user_id", User.Instance.ID }, { "projects", new JArray(covers) } });
        HomeView view = HomePage.Open();
        string path = Export(view, "lost");
        try
        {
            byte[] file = File.ReadAllBytes(path);
            int jsonSize = BitConverter.ToInt32(file, 16);
            JObject json = PackageJson(file);
            // The cover is left as its original URL because no package entry holds its bytes.
            Assert.Equal(new[] { lostCover }, json["proj_cover_urls"].Select(u => (string)u));
            JArray resources = (JArray)json["resources"];
            // The lost resource has no entry at all, so only the snapshot and the image are
            // listed.
            Assert.Equal(new[] { "snapshot_url", "Orange" }, resources.Select(r => (string)r["name"]));
            // The second entry's offset adds only the snapshot entry's file parts, so this check
            // relies on the snapshot having no preview part.
            int at = 32 + jsonSize + (int)resources[0]["f_length"] + (int)resources[0]["f_offset"];
            Assert.Equal(HomePage.GetFile(imageUrl), file.Skip(at).Take((int)resources[1]["f_length"]).ToArray());
        }
        finally
        {
            HomePage.Close(view);
            File.Delete(path);
        }
    }

    [Fact]
    public void ImportingAPackageUploadsItsFilesAndAddsItAsANewProjectOpenInTheEditor()
    {
        TestUser.SignIn("import");
        string imageUrl;
        string projId = ProjectWithAnImage("trip", out imageUrl);
        // Taken before the export; the import must create a resource with a different id.
        string oldResId = TestUser.Post("get_res", new JObject { { "user_id", User.Instance.ID } })["data"]["list"][0]["res_id"].ToString();
        HomeView view = HomePage.Open();
        string path = Export(view, "trip");
        // Puts the main state machine in the home state, so the switch to EditState after import
        // can be seen; Leave restores the earlier state.
        StateBase before = HomePage.EnterHomeState(view);
        try
        {
            StandaloneFileBrowser.AnswerNextPanelWith(path);
            view.openProjectBtn.onClick.Invoke();
            TestHost.RunUntil(() => MainMono.Instance.currentState is EditState);

            ProjectData imported = EngineStatus.currentProjectData;
            // An import always makes a new project, never overwriting the one that was exported.
            Assert.NotEqual(projId, imported.proj_id);
            Assert.Equal("trip", (string)HomePage.OnServer(imported.proj_id)["proj_name"]);
            // The in-memory store keeps the very instance the editor opened, not a copy.
            Assert.Same(imported, HomePage.Stored(imported.proj_id));
            Assert.False(imported.isPublish);
            // The packed snapshot is uploaded again into the user's ProjectSnapshot folder, so its
            // URL differs from the exported project's.
            Assert.Contains("/Users/" + User.Instance.ID + "/ProjectSnapshot/", imported.snapshot_url);
            Assert.NotEqual(HomePage.Stored(projId).snapshot_url, imported.snapshot_url);

            // The image is a new resource of the user, in a folder named for the project.
            JArray resources = (JArray)TestUser.Post("get_res", new JObject { { "user_id", User.Instance.ID } })["data"]["list"];
            // The user's resource list now holds the original image and, at index 1, the imported
            // copy.
            Assert.Equal(2, resources.Count);
            string newResId = (string)resources[1]["res_id"];
            Assert.Equal(newResId, imported.scenes[0].objs[0].res_id);
            Assert.NotEqual(oldResId, newResId);
            // The in-built Cube keeps its fixed id, since it has no file to upload.
            Assert.Equal("Cube", imported.scenes[0].objs[1].res_id);
            Assert.Equal(HomePage.GetFile(imageUrl), HomePage.GetFile((string)resources[1]["res_url"]));
            // Imported resources are placed in a folder named after the project.
            Assert.Contains(DataStorage.Instance.SortData.GetAllData(), d => ((SortData)d).isFolder && ((SortData)d).name == "trip");
        }
        finally
        {
            HomePage.Leave(before);
            File.Delete(path);
        }
    }

    [Fact]
    public void ImportingAFileThatIsNotAPackageOrIsNewerIsRefused()
    {
        TestUser.SignIn("badfile");
        HomePage.AddProject("p");
        HomeView view = HomePage.Open();
        string path = Export(view, "p");
        try
        {
            byte[] file = File.ReadAllBytes(path);
            // Each case corrupts a fresh clone of a valid package. Overwriting the first tag byte
            // breaks the tag check. Setting the version int to 2, above the 1 that export writes,
            // gives the "too new" message.
            foreach (var (patch, message) in new (Action<byte[]>, string)[]
            {
                (b => b[0] = (byte)'X', "檔案錯誤"),
                (b => b[4] = 2, "檔案版本過新")
            })
            {
                byte[] bad = (byte[])file.Clone();
                patch(bad);
                string badPath = TempFile();
                File.WriteAllBytes(badPath, bad);
                StandaloneFileBrowser.AnswerNextPanelWith(badPath);
                view.openProjectBtn.onClick.Invoke();
                // Waits for an alarm popup showing the exact message of that case; a missing or
                // different message keeps the wait going.
                TestHost.RunUntil(() => UnityEngine.Object.FindObjectsOfType<AlarmPopup>().Any(a => a.contentText.text == message));
            }
            // Neither damaged package was added: only the project created by AddProject is stored.
            Assert.Single(DataStorage.Instance.ProjectData.GetAllData());
        }
        finally
        {
            HomePage.Close(view);
            File.Delete(path);
        }
    }

    [Fact]
    public void AnOldProjectIsMigratedWhenTheHomePageAndItsScenesAreLoaded()
    {
        TestUser.SignIn("old");
        // An object in the old flat shape, with the transform as Euler angle strings and a
        // material whose shader uses an old name.
        JObject oldObject = new JObject
        {
            { "res_id", "r1" }, { "obj_id", "o1" }, { "res_name", "Apple" }, { "obj_type", "3d" }, { "main_type", "model" }, { "sub_type", "glb" },
            { "transform", new JArray("1,2,3", "0,90,0", "1,1,1") }, { "active", true }, { "material", new JArray(new JObject { { "shader", "Unlit/ChromaKey2" } }) }
        };
        JObject oldScene = new JObject
        {
            { "resolution", "1280,720" },
            { "screen", new JObject { { "orientationData", new JArray(new JObject { { "type", 8 }, { "title", "16:9" }, { "width", 1280 }, { "height", 720 }, { "platform", 0 } }) } } },
            { "scene_objs", new JArray(oldObject) }
        };
        // Marked with editor version 3.1.0, with the single target in target_id and more in
        // target_ids, and with scenes using scene_objs and orientation type 8.
        JObject oldProject = new JObject
        {
            { "user_id", User.Instance.ID }, { "proj_name", "old" }, { "proj_type", "ar" }, { "proj_descr", "" }, { "snapshot_url", "" },
            { "proj_platform", new JArray("app") }, { "loc", new JArray() }, { "post_on_news", true }, { "target_id", "t-old" },
            { "target_ids", new JArray("t-2") }, { "editor_ver", "3.1.0" }, { "scenes", new JArray(oldScene) }
        };
        string id = (string)TestUser.Post("Editor/CreateProject", oldProject)["data"]["proj_id"];
        HomeView view = HomePage.Open();
        try
        {
            ProjectData project = HomePage.Stored(id);
            // Home page loading sets the permission to 1 and merges target_id before target_ids.
            // It maps orientation type 8 to 9 and sets the project unpublished.
            Assert.Equal(1, project.permission);
            Assert.Equal(new[] { "t-old", "t-2" }, project.target_ids);
            Assert.Equal(9, project.orientation.Single().type);
            Assert.False(project.isPublish);

            // Scene loading runs the second part of the migration, which fills the project's
            // fields that come from the scene.
            TestHost.Await(DataHelper.Instance.GetProjectScene(User.Instance.ID, id));
            // The scene's old resolution becomes the project's default_resolution.
            Assert.Equal("1280,720", project.default_resolution);
            Assert.Equal(1280, project.orientation.Single().width);
            SceneData scene = project.scenes.Single();
            // Old scenes have no type of their own and take the project's type.
            Assert.Equal("ar", scene.info.type);
            Assert.Equal(new[] { "t-old", "t-2" }, scene.target_ids);
            ObjectData apple = scene.objs.Single();
            Assert.Equal("Apple", apple.generalAttr.obj_name);
            Assert.Equal("o1", apple.generalAttr.obj_id);
            // The Euler rotation "0,90,0" is stored as a quaternion string "x,y,z,w", using the
            // same conversion Unity's Quaternion.Euler gives.
            UnityEngine.Quaternion rotation = UnityEngine.Quaternion.Euler(0, 90, 0);
            Assert.Equal(rotation.x + "," + rotation.y + "," + rotation.z + "," + rotation.w, apple.transformAttr.transform[1]);
            // The old chroma key shader name is mapped to its current name.
            Assert.Equal("Garmetor/ChromaKey", (string)apple.materialAttr.materials[0]["shader"]);

            // Old storage URLs are rewritten: the accelerated host form becomes the regional path
            // form, and the legacy host becomes the current one.
            Assert.Equal("https://s3-ap-northeast-1.amazonaws.com/garmetor0makar0assets/OnlineResource/a.jpg",
                DownCompat.URLFix("https://garmetor0makar0assets.s3-accelerate.amazonaws.com/OnlineResource/a.jpg"));
            Assert.Equal("https://oss.assets-cn.example/a.jpg", DownCompat.URLFix("https://oss-hk.legacy.example/a.jpg"));
        }
        finally
        {
            HomePage.Close(view);
        }
    }

    [Fact]
    public void AVrSceneSavedByVersion350IsLoadedAsItIs()
    {
        JObject scene = new JObject { { "info", new JObject { { "type", "vr" } } }, { "objs", new JArray() }, { "behav", new JArray() } };
        JObject saved = new JObject { { "proj_type", "vr" }, { "editor_ver", "3.5.0" }, { "scenes", new JArray(scene) } };

        // A vr scene saved by editor 3.5.0 needs no conversion, so the very same JObject comes
        // back unchanged.
        Assert.Same(saved, DownCompat.SceneJSON(new ProjectData(), saved));
    }
}
