/*
 * Integration tests for the resource library, driving the real upload, window and store code
 * against a local test server and checking both the answers and what storage and the server keep.
 * Each test signs a fresh user in through SignIn, which also detaches earlier views and empties
 * the local library, so Library() afterwards holds only what that test added. Input files are
 * generated on the fly (PNG and JPG via textures, a hand-built GIF, ffmpeg-made MP4 and MP3 clips,
 * inline STL and FBX text) in a new temporary folder per test. Upload feeds the files to the file
 * browser's panel and waits for one callback answer per file; an empty answer means the file was
 * accepted. The window tests fill prefabs with FillViews and the popup helpers before opening them
 * from the menu bar, then press buttons and wait on server or storage state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using Garmetor.Data;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Section 7 of the jobs: uploading resources and targets, the library and its tools.
/// </summary>
public class ResourceTests : ProgramTest
{
    /// <summary>
    /// One client shared by every test, used synchronously by Fetch and Gone to read back the
    /// stored files by URL.
    /// </summary>
    private static readonly HttpClient http = new HttpClient();

    private static string NewFolder()
    {
        // The GUID in "N" format is 32 hex digits without hyphens, so every call gets a fresh
        // folder and files from different tests never collide.
        string dir = Path.Combine(Path.GetTempPath(), "jd-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    private static string WritePng(string dir, string name, int width, int height)
    {
        // The texture's size is what the upload later reports as width_height, e.g. 40 and 30 here
        // give "40x30".
        Texture2D tex = new Texture2D(width, height);
        string path = Path.Combine(dir, name);
        // The file is whatever EncodeToPNG produces for the new texture; only its size and format
        // matter to the tests.
        File.WriteAllBytes(path, tex.EncodeToPNG());
        return path;
    }

    /// <summary>
    /// Signs a new user in and sets the storage up, as the login page does.
    /// </summary>
    private static TestUser SignIn()
    {
        // The prefix passed to SignIn is the only thing this file chooses about the user.
        TestUser user = TestUser.SignIn("res");
        CloudService.Instance.SetUp();
        // The scene's hotkey reader, which the popups switch off and on.
        if (HotKey.HotKeyReader.Instance == null)
        {
            // Created only when the scene has none, so repeated tests reuse one reader instead of
            // stacking several.
            new GameObject("HotKeyReader").AddComponent<HotKey.HotKeyReader>();
        }
        // Views of earlier tests' pages no longer listen to the library (the sort manager joins
        // again when the sort table is loaded).
        DataStorage.Instance.UserResourceData.OnUpdate = null;
        DataStorage.Instance.SortData.OnUpdate = null;
        DataStorage.Instance.TargetData.OnUpdate = null;
        // Empties the local library (not the server's) so that Library() in the calling test lists
        // only the records its own uploads add.
        DataStorage.Instance.UserResourceData.RemoveDatas(DataStorage.Instance.UserResourceData.GetAllData().ToList());
        return user;
    }

    /// <summary>
    /// Runs UserReosurce.Upload, as the add buttons do, with the files picked in its file panel;
    /// gives each answer of its callback once count have come.
    /// </summary>
    private static List<string> Upload(MainType type, int count, params string[] files)
    {
        List<string> answers = new List<string>();
        // Must come before Upload is called, since the answer is queued for the next file panel
        // the upload opens.
        SFB.StandaloneFileBrowser.AnswerNextPanelWith(files);
        new UserReosurce().Upload(type, "", e => answers.Add(e));
        // count is the number of answers to wait for, normally the number of files; the callback
        // appends one answer per file, so with fewer files than count this wait would not end on
        // its own.
        TestHost.RunUntil(() => answers.Count >= count);
        return answers;
    }

    private static byte[] Fetch(string url)
    {
        // Blocks on the request; a failing status throws from GetByteArrayAsync, so a missing file
        // fails the test here rather than returning empty bytes.
        return http.GetByteArrayAsync(url).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Whether storage no longer serves the file.
    /// </summary>
    private static bool Gone(string url)
    {
        // Any non-success status counts as gone; an exception from the request itself is not
        // caught and fails the caller.
        return !http.GetAsync(url).GetAwaiter().GetResult().IsSuccessStatusCode;
    }

    /// <summary>
    /// A GIF of width x height pixels: each pixel sent as its own LZW code after a clear code, so
    /// the code size stays 3 bits.
    /// </summary>
    private static string WriteGif(string dir, string name, int width, int height)
    {
        // Header plus logical screen descriptor: width and height little-endian, then packed byte
        // 0x81, meaning a global colour table of 2^(1+1) = 4 entries, background index 0 and
        // aspect 0.
        List<byte> gif = new List<byte>(System.Text.Encoding.ASCII.GetBytes("GIF89a"));
        gif.AddRange(new byte[] { (byte)width, (byte)(width >> 8), (byte)height, (byte)(height >> 8), 0x81, 0, 0 });
        // The four palette entries as RGB triples: black, red, green and blue, so pixel i gets
        // colour i % 4.
        gif.AddRange(new byte[] { 0, 0, 0, 255, 0, 0, 0, 255, 0, 0, 0, 255 });
        // Image descriptor at 0,0 with the full size and no local table, followed by LZW minimum
        // code size 2, which makes 4 the clear code, 5 the end code and the first code width 3
        // bits.
        gif.AddRange(new byte[] { 0x2C, 0, 0, 0, 0, (byte)width, (byte)(width >> 8), (byte)height, (byte)(height >> 8), 0, 2 });
        List<int> codes = new List<int>();
        for (int i = 0; i < width * height; i++)
        {
            // A clear code before every pixel resets the LZW table, so no code is ever added and
            // every code stays 3 bits wide.
            codes.Add(4);
            codes.Add(i % 4);
        }
        // End-of-information code. For 3x2 pixels there are 6 x 2 + 1 = 13 codes, i.e. 39 bits,
        // packed into 5 bytes.
        codes.Add(5);
        List<byte> data = new List<byte>();
        int bits = 0, count = 0;
        foreach (int code in codes)
        {
            // Codes are packed least significant bit first, as GIF requires. Trace: code 4 gives
            // bits 4 and count 3; code 0 leaves bits 4 and count 6; the next 4 adds 4 << 6 = 256,
            // making bits 260 and count 9, so byte 0x04 goes out and bits 1 with count 1 remain.
            bits |= code << count;
            count += 3;
            while (count >= 8)
            {
                data.Add((byte)bits);
                bits >>= 8;
                count -= 8;
            }
        }
        // The leftover high bits, fewer than 8, go out as one last partly filled byte.
        if (count > 0)
        {
            data.Add((byte)bits);
        }
        // GIF data is split into sub-blocks of at most 255 bytes, each preceded by its length,
        // e.g. 300 bytes become a 255-byte block and a 45-byte block.
        for (int at = 0; at < data.Count; at += 255)
        {
            int length = Math.Min(255, data.Count - at);
            gif.Add((byte)length);
            gif.AddRange(data.GetRange(at, length));
        }
        // A zero-length block ends the image data, and 0x3B is the trailer byte ending the file.
        gif.AddRange(new byte[] { 0, 0x3B });
        string path = Path.Combine(dir, name);
        File.WriteAllBytes(path, gif.ToArray());
        return path;
    }

    private static List<ResourceData> Library()
    {
        // Cast throws if the store holds a record that isn't a ResourceData.
        return DataStorage.Instance.UserResourceData.GetAllData().Cast<ResourceData>().ToList();
    }

    /// <summary>
    /// Three files are picked together: a real PNG, the generated GIF and a text file named .png;
    /// the two images must succeed and the text file must get the format message.
    /// </summary>
    [Fact]
    public void UploadingImagesPutsThemInStorageAndTheLibrary()
    {
        SignIn();
        string dir = NewFolder();
        string a = WritePng(dir, "first.png", 40, 30);
        string b = WriteGif(dir, "second.gif", 3, 2);
        string bad = Path.Combine(dir, "notes.png");
        File.WriteAllText(bad, "not an image");

        List<string> answers = Upload(MainType.image, 3, a, bad, b);

        // Keeps only the empty answers, so this checks that exactly two files succeeded.
        Assert.Equal(new[] { "", "" }, answers.Where(e => e == "").ToArray());
        Assert.Contains(I2.Loc.LocalizationManager.GetTranslation("Resource/FileFormatNotCorrect"), answers);
        List<ResourceData> library = DataStorage.Instance.UserResourceData.GetAllData().Cast<ResourceData>().ToList();
        // Names come from the file names without extension; sorted, because the order the answers
        // arrive in is not fixed.
        Assert.Equal(new[] { "first", "second" }, library.Select(r => r.res_name).OrderBy(n => n).ToArray());
        ResourceData first = library.First(r => r.res_name == "first");
        Assert.Equal("png", first.sub_type);
        Assert.Equal("40x30", first.width_height);
        Assert.Equal(new[] { "gif", "3x2" }, new[] { library[1].sub_type, library[1].width_height });
        // The original PNG is stored byte for byte, while the snapshot is only checked to be
        // non-empty.
        Assert.Equal(File.ReadAllBytes(a), Fetch(first.res_url));
        Assert.NotEmpty(Fetch(first.snapshot_url));
    }

    /// <summary>
    /// A file that starts with the bitmap signature but holds nothing else gets the decoder's own
    /// message, untranslated, and nothing joins the library.
    /// </summary>
    [Fact]
    public void ADamagedBitmapIsAnsweredWithTheDecodersError()
    {
        SignIn();
        string bmp = Path.Combine(NewFolder(), "broken.bmp");
        File.WriteAllText(bmp, "BM and no bitmap after it");

        Assert.Equal(new[] { "Not a bitmap file" }, Upload(MainType.image, 1, bmp));
        // The record would be named after the file without extension, so no entry named "broken"
        // means nothing was added.
        Assert.DoesNotContain(Library(), r => r.res_name == "broken");
    }

    /// <summary>
    /// An MP4 (MPEG-4 part 2, not yet the converter's H.264) of 30 frames at 10 a second: red, then
    /// the middle two frames in the given colour, then green.
    /// </summary>
    private static string WriteMp4(string dir, string name, string size, string middle)
    {
        string path = Path.Combine(dir, name);
        // Each colour source uses the given size and 10 frames a second; at that rate red and
        // green last 14 frames each and the middle colour 2, i.e. frames 15 and 16 of 30.
        string colour = "color=s=" + size + ":r=10:c=";
        // WaitForExit blocks until ffmpeg has written the file, so the caller can upload it at
        // once; the mpeg4 codec makes sure the upload really has to convert it.
        System.Diagnostics.Process.Start("ffmpeg", "-nostdin -loglevel error -filter_complex \"" + colour + "red:d=1.4[a];"
            + colour + middle + ":d=0.2[b];" + colour + "lime:d=1.4[c];[a][b][c]concat=n=3\" -c:v mpeg4 \"" + path + "\"").WaitForExit();
        return path;
    }

    /// <summary>
    /// Checks the stored video is the converter's H.264 and the snapshot's middle is the colour.
    /// </summary>
    private static void AssertStored(ResourceData video, Color colour)
    {
        Assert.Equal("mp4", video.sub_type);
        // Checks the converted bytes contain the text the x264 encoder writes into its output,
        // rather than decoding the video.
        Assert.Contains("x264", System.Text.Encoding.ASCII.GetString(Fetch(video.res_url)));
        // The 1x1 size is a placeholder; LoadImage resizes the texture to the decoded snapshot.
        Texture2D snapshot = new Texture2D(1, 1);
        Assert.True(snapshot.LoadImage(Fetch(video.snapshot_url)));
        Color middle = snapshot.GetPixel(snapshot.width / 2, snapshot.height / 2);
        // The channel differences are summed and must stay under 0.2; e.g. a middle of (0.05,
        // 0.02, 0.93) against blue gives 0.05 + 0.02 + 0.07 = 0.14 and passes. The pixel's value
        // is the failure message.
        Assert.True(Math.Abs(middle.r - colour.r) + Math.Abs(middle.g - colour.g) + Math.Abs(middle.b - colour.b) < 0.2f, middle.ToString());
    }

    /// <summary>
    /// A PNG named .mp4 is sent next to the real clip, so both the success and the format message
    /// are expected from one batch of two.
    /// </summary>
    [Fact]
    public void UploadingVideosStoresTheConvertedFileAndTheMiddleFrameAsSnapshot()
    {
        SignIn();
        string dir = NewFolder();
        string clip = WriteMp4(dir, "clip.mp4", "64x48", "blue");
        string png = WritePng(dir, "still.mp4", 4, 4);

        List<string> answers = Upload(MainType.video, 2, clip, png);

        Assert.Contains("", answers);
        Assert.Contains(I2.Loc.LocalizationManager.GetTranslation("Resource/FileFormatNotCorrect"), answers);
        // Single() also proves the PNG named as a video added nothing.
        ResourceData video = Library().Single();
        Assert.Equal(new[] { "video", "clip" }, new[] { video.main_type, video.res_name });
        AssertStored(video, Color.blue);

        // A 360 video: the spherical upload, 2:1.
        Assert.Equal(new[] { "" }, Upload(MainType.spherical_video, 1, WriteMp4(dir, "room.mp4", "128x64", "yellow")));
        AssertStored(Library().Single(r => r.main_type == "spherical_video"), Color.yellow);

        // Not a video: the encoder reports its error, then the snapshot replaces it with its own.
        byte[] mp4 = new byte[64];
        // 64 bytes that are zero except for the "ftyp" box type and "isom" brand at offset 4, so
        // the file looks like an MP4 only at its start.
        System.Text.Encoding.ASCII.GetBytes("ftypisom").CopyTo(mp4, 4);
        string fake = Path.Combine(dir, "fake.mp4");
        File.WriteAllBytes(fake, mp4);
        // Only the translated snapshot message comes back, one answer for one file, and the
        // library count stays at the two earlier videos.
        Assert.Equal(new[] { I2.Loc.LocalizationManager.GetTranslation("Resource/UnsupportFileFormate") }, Upload(MainType.video, 1, fake));
        Assert.Equal(2, Library().Count);
    }

    /// <summary>
    /// Four files in one batch: a minimal WAV header, an Ogg page signature, a real MP3 made by
    /// ffmpeg and a file that only starts with an ID3 tag.
    /// </summary>
    [Fact]
    public void UploadingAudioStoresWavAndOggConvertsMp3AndReportsAnUnreadableOne()
    {
        SignIn();
        string dir = NewFolder();
        byte[] wav = new byte[44];
        // 44 bytes, the size of a canonical WAV header, with the size fields left zero.
        System.Text.Encoding.ASCII.GetBytes("RIFF\0\0\0\0WAVEfmt ").CopyTo(wav, 0);
        string wavPath = Path.Combine(dir, "beep.wav");
        File.WriteAllBytes(wavPath, wav);
        byte[] ogg = new byte[32];
        System.Text.Encoding.ASCII.GetBytes("OggS").CopyTo(ogg, 0);
        string oggPath = Path.Combine(dir, "hum.ogg");
        File.WriteAllBytes(oggPath, ogg);
        // A short recording, and a file that only starts as an MP3 does.
        string mp3Path = Path.Combine(dir, "song.mp3");
        // Synthesizes a 0.3-second sine tone and encodes it as MP3, waiting for ffmpeg to finish.
        System.Diagnostics.Process.Start("ffmpeg", "-nostdin -loglevel error -f lavfi -i sine=duration=0.3 \"" + mp3Path + "\"").WaitForExit();
        byte[] broken = new byte[32];
        System.Text.Encoding.ASCII.GetBytes("ID3").CopyTo(broken, 0);
        string brokenPath = Path.Combine(dir, "noise.mp3");
        File.WriteAllBytes(brokenPath, broken);

        List<string> answers = Upload(MainType.audio, 4, wavPath, oggPath, mp3Path, brokenPath);

        // Three successes; the broken MP3 gets ffmpeg's error text, checked with Contains since
        // the answer may carry more around it.
        Assert.Equal(3, answers.Count(e => e == ""));
        Assert.Contains(answers, e => e.Contains("Invalid data found when processing input"));
        List<ResourceData> library = Library();
        Assert.Equal(new[] { "beep", "hum", "song" }, library.Select(r => r.res_name).OrderBy(n => n).ToArray());
        ResourceData beep = library.First(r => r.res_name == "beep");
        Assert.Equal(new[] { "audio", "wav" }, new[] { beep.main_type, beep.sub_type });
        // WAV is stored unchanged, byte for byte.
        Assert.Equal(wav, Fetch(beep.res_url));
        // Audio has no picture of its own; its snapshot points to an icon.
        Assert.EndsWith("Audio_icon.png", beep.snapshot_url);
        // The MP3 is stored as the converter wrote it.
        ResourceData song = library.First(r => r.res_name == "song");
        Assert.Equal("mp3", song.sub_type);
        // Only the first three bytes are compared, since the converter's output differs from the
        // uploaded file; the ID3 tag is what ffmpeg's MP3 writer puts first.
        Assert.Equal("ID3", System.Text.Encoding.ASCII.GetString(Fetch(song.res_url), 0, 3));
    }

    /// <summary>
    /// GLB, ASCII STL and a text file named .glb go up together; the FBX is uploaded on its own
    /// afterwards and only on x86-64.
    /// </summary>
    [Fact]
    public void UploadingModelsStoresTheGlbTheOriginalAndASnapshot()
    {
        SignIn();
        // The editor's thumbnail camera (EngineGenerate makes it when the editor opens).
        GameObject camera = new GameObject("ObjectImageCamera");
        // The camera stays disabled; the snapshot component is what the model upload looks up to
        // render its thumbnail.
        camera.AddComponent<Camera>().enabled = false;
        camera.AddComponent<Engine.ObjectImageSnapshot>();
        string dir = NewFolder();
        string glb = Path.Combine(dir, "robot.glb");
        // A sample model the test server serves from its catalogue.
        File.WriteAllBytes(glb, HomePage.GetFile(TestHost.Server.BaseUrl + "/sample-bucket/Catalogue/model.glb"));
        string stl = Path.Combine(dir, "wedge.stl");
        // One facet, i.e. a single triangle, in ASCII STL.
        File.WriteAllText(stl, "solid wedge\nfacet normal 0 0 1\nouter loop\nvertex 0 0 0\nvertex 1 0 0\nvertex 0 1 0\nendloop\nendfacet\nendsolid wedge\n");
        string fbx = Path.Combine(dir, "box.fbx");
        // An ASCII FBX with one triangle.
        File.WriteAllText(fbx, "; FBX 7.4.0 project file\nDefinitions: {\nObjectType: \"Model\" {\n}\nObjectType: \"Geometry\" {\n}\n}\nObjects: {\n"
            + "Geometry: 1, \"Geometry::tri\", \"Mesh\" {\nVertices: *9 {\na: 0,0,0,1,0,0,0,1,0\n}\nPolygonVertexIndex: *3 {\na: 0,1,-3\n}\n}\n"
            + "Model: 2, \"Model::tri\", \"Mesh\" {\nProperties70: {\nP: \"DefaultAttributeIndex\", \"int\", \"Integer\", \"\",0\n}\n}\n}\n"
            + "Connections: {\nC: \"OO\",1,2\nC: \"OO\",2,0\n}\n");
        // Named .glb but holding text, so it must be refused with the format message.
        string text = Path.Combine(dir, "readme.glb");
        File.WriteAllText(text, "plain words");

        List<string> answers = Upload(MainType.model, 3, glb, stl, text);

        Assert.Equal(2, answers.Count(e => e == ""));
        Assert.Contains(I2.Loc.LocalizationManager.GetTranslation("Resource/FileFormatNotCorrect"), answers);
        List<ResourceData> library = Library();
        Assert.Equal(new[] { "robot", "wedge" }, library.Select(r => r.res_name).OrderBy(n => n).ToArray());
        ResourceData robot = library.First(r => r.res_name == "robot");
        Assert.Equal(new[] { "model", "glb" }, new[] { robot.main_type, robot.sub_type });
        Assert.Equal(File.ReadAllBytes(glb), Fetch(robot.res_url));
        // For a GLB upload both URLs serve the same uploaded bytes.
        Assert.Equal(File.ReadAllBytes(glb), Fetch(robot.res_url_fbx));
        Assert.NotEmpty(Fetch(robot.snapshot_url));
        // FBX2glTF's Linux build (npm's fbx2gltf) is x86-64 only: elsewhere the FBX part is skipped.
        if (System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture == System.Runtime.InteropServices.Architecture.X64)
        {
            Assert.Equal(new[] { "" }, Upload(MainType.model, 1, fbx));
            ResourceData box = Library().First(r => r.res_name == "box");
            Assert.Equal("glb", box.sub_type);
            // The converted file starts with the glTF binary magic, while res_url_fbx keeps the
            // FBX as uploaded.
            Assert.Equal("glTF", System.Text.Encoding.ASCII.GetString(Fetch(box.res_url), 0, 4));
            Assert.Equal(File.ReadAllBytes(fbx), Fetch(box.res_url_fbx));
        }
        // Removes the thumbnail camera so later tests don't find it.
        GameObject.Destroy(camera);
    }

    /// <summary>
    /// Runs the STL converter directly, without signing in, and reads its GLB back with SharpGLTF.
    /// </summary>
    [Fact]
    public void AnStlModelIsConvertedToTriangles()
    {
        string dir = NewFolder();
        string stl = Path.Combine(dir, "wedge.stl");
        File.WriteAllText(stl, "solid wedge\nfacet normal 0 0 1\nouter loop\nvertex 0 0 0\nvertex 1 0 0\nvertex 0 1 0\nendloop\nendfacet\nendsolid wedge\n");
        string glb = null;
        // glb is read right after this call, so the test relies on the callback having run by the
        // time StlToGltfSetUp returns; the error argument is ignored.
        StlToGltf.StlToGltfSetUp(stl, Path.Combine(dir, "wedge.glb"), (path, error) => glb = path);

        var model = SharpGLTF.Schema2.ModelRoot.ParseGLB(File.ReadAllBytes(glb));
        // The one facet must come out as a triangle-list primitive in the first mesh.
        Assert.Equal(SharpGLTF.Schema2.PrimitiveType.TRIANGLES, model.LogicalMeshes[0].Primitives[0].DrawPrimitiveType);
    }

    /// <summary>
    /// An outside resource with an empty previewUrl must still be added, answered with an empty
    /// string.
    /// </summary>
    [Fact]
    public void AnOutsideModelWithoutAPreviewIsStillAddedToTheLibrary()
    {
        SignIn();
        string glb = Path.Combine(NewFolder(), "robot.glb");
        File.WriteAllBytes(glb, HomePage.GetFile(TestHost.Server.BaseUrl + "/sample-bucket/Catalogue/model.glb"));
        string answer = null;
        // resourceUrl is a local path here; the stored file is compared byte for byte with it.
        new UserReosurce().Upload(new ExternalResourceData { title = "robot", resID = "robot1", resourceUrl = glb, previewUrl = "" }, e => answer = e);
        TestHost.RunUntil(() => answer != null);

        Assert.Equal("", answer);
        ResourceData robot = Library().Single(r => r.res_name == "robot");
        Assert.Equal(File.ReadAllBytes(glb), Fetch(robot.res_url));
    }

    /// <summary>
    /// A 64x32 JPG and a 32x16 PNG are accepted; a 4097x1 PNG is refused for its resolution.
    /// </summary>
    [Fact]
    public void UploadingSphericalImagesChecksFormatAndResolution()
    {
        SignIn();
        string dir = NewFolder();
        string jpg = Path.Combine(dir, "room.jpg");
        // 64x32 keeps the 2:1 shape of spherical images.
        File.WriteAllBytes(jpg, new Texture2D(64, 32).EncodeToJPG());
        string png = WritePng(dir, "hall.png", 32, 16);
        string wide = WritePng(dir, "wide.png", 4097, 1);

        List<string> answers = Upload(MainType.spherical_image, 3, jpg, png, wide);

        Assert.Equal(2, answers.Count(e => e == ""));
        // StartsWith, because the answer goes on past the translated message.
        Assert.Contains(answers, e => e.StartsWith(I2.Loc.LocalizationManager.GetTranslation("Resource/OverResolutionSize")));
        List<ResourceData> library = Library();
        Assert.Equal(new[] { "hall", "room" }, library.Select(r => r.res_name).OrderBy(n => n).ToArray());
        ResourceData room = library.First(r => r.res_name == "room");
        Assert.Equal(new[] { "spherical_image", "jpg", "64x32" }, new[] { room.main_type, room.sub_type, room.width_height });
        Assert.Equal(File.ReadAllBytes(jpg), Fetch(room.res_url));
    }

    /// <summary>
    /// The user starts with 3 targets on the server; six files cover a format error, a resolution
    /// error, a picture with too few features, two accepted pictures and one refused for the plan's
    /// limit.
    /// </summary>
    [Fact]
    public void UploadingTargetsTrainsThemAndKeepsToThePlansNumberOfTargets()
    {
        SignIn();
        // Clears the local target list, so the count checked later covers only this batch.
        DataStorage.Instance.TargetData.RemoveDatas(DataStorage.Instance.TargetData.GetAllData().ToList());
        for (int i = 0; i < 3; i++)
        {
            // Three targets posted straight to the server, so the plan's count of used targets
            // starts at 3.
            TestUser.Post("add_img_target_via_client", new Newtonsoft.Json.Linq.JObject { { "user_id", User.Instance.ID }, { "target_name", "old" + i } });
        }
        // Reloads the plan data so the client knows about the 3 targets just posted.
        TestHost.Await(DataHelper.Instance.SetupPaymentData(User.Instance.ID));
        string dir = NewFolder();
        // Pictures the project's trainer finds features in, and a blank one it fails.
        string poster = Path.Combine(dir, "poster.jpg");
        File.WriteAllBytes(poster, Valvovex.Server.BackendServer.ShippedBytes("files/target.jpg"));
        string card = Path.Combine(dir, "card.jpg");
        File.Copy(poster, card);
        string wall = Path.Combine(dir, "wall.jpg");
        File.WriteAllBytes(wall, new Texture2D(600, 300).EncodeToJPG());
        // A PNG saved under a .jpg name, answered with the format message.
        string png = WritePng(dir, "logo.jpg", 10, 10);
        string big = Path.Combine(dir, "big.jpg");
        // 2049 is too wide; the answer carries the size as "(2049, 8)".
        File.WriteAllBytes(big, new Texture2D(2049, 8).EncodeToJPG());
        // The free plan holds 5 targets; with 3 used the client lets the batch through and the
        // server refuses the one past the fifth.
        string third = Path.Combine(dir, "third.jpg");
        File.Copy(card, third);
        // poster and card are accepted (3 + 2 = 5); third is the same picture again and is refused
        // by the server as the sixth target.
        List<string> answers = Upload(MainType.target, 6, poster, png, wall, card, big, third);

        Assert.Contains(I2.Loc.LocalizationManager.GetTranslation("Resource/FileFormatNotCorrect"), answers);
        Assert.Contains(answers, e => e.StartsWith("File resolution over limit size. file: (2049, 8)"));
        Assert.Contains(I2.Loc.LocalizationManager.GetTranslation("Msg/Target/RecognizeFeatureTooLess"), answers);
        Assert.Equal(2, answers.Count(e => e == ""));
        Assert.Contains(I2.Loc.LocalizationManager.GetTranslation("Resource/OverMaxTargets"), answers);
        List<TargetData> targets = DataStorage.Instance.TargetData.GetAllData().Cast<TargetData>().ToList();
        Assert.Equal(2, targets.Count);
        TargetData first = targets.First(t => t.target_name == "poster" || t.target_name == "card");
        // The score lies between 1 and 5, and the trained file at gcss_url must be fetchable.
        Assert.InRange(first.reco_score, 1, 5);
        Assert.NotEmpty(Fetch(first.gcss_url));
        Texture2D preview = new Texture2D(1, 1);
        // Only checks the preview decodes to some image; LoadImage's result is not asserted.
        preview.LoadImage(Fetch(first.image_url));
        Assert.True(preview.width > 0);

        // Now full: the client refuses before anything is sent.
        TestHost.Await(DataHelper.Instance.SetupPaymentData(User.Instance.ID));
        // The refusal comes back as the raw term, not its translation, and nothing reaches the
        // server.
        Assert.Equal(new[] { "Resource/Insufficient" }, Upload(MainType.target, 1, card));
    }

    /// <summary>
    /// The library page's add panel with its widgets; YoutubePrefab is the URL popup's prefab.
    /// </summary>
    private static AddResource NewAddPanel()
    {
        // The panel needs a RectTransform as a UI object.
        AddResource panel = new GameObject("AddResource", typeof(RectTransform)).AddComponent<AddResource>();
        MainScene.FillWidgets(panel);
        // Set before Setup so the URL popup's prefab is in place when the panel wires its buttons.
        panel.YoutubePrefab = TestHost.Prefab<AddYoutubeUrl>("Prefab/AddYoutubeUrl").gameObject;
        panel.Setup();
        return panel;
    }

    /// <summary>
    /// Types the name and link in the open URL popup and presses OK.
    /// </summary>
    private static void EnterYoutube(string name, string url)
    {
        // Takes the last popup found, i.e. the one just opened; with none open, popup is null and
        // the next line throws.
        AddYoutubeUrl popup = UnityEngine.Object.FindObjectsOfType<AddYoutubeUrl>().LastOrDefault();
        popup.fileName.text = name;
        popup.youtubeUrl.text = url;
        // Pressing OK is what sends the name and link on.
        popup.okBtn.onClick.Invoke();
    }

    /// <summary>
    /// Adds a normal link, then a 360 one behind its warning, then a link that can't be played.
    /// </summary>
    [Fact]
    public void AddingYoutubeLinksRecordsThemAndAsksOnceBefore360()
    {
        SignIn();
        AddResource panel = NewAddPanel();
        // The same setup as SetAlarmPrefab, done inline: the warning popup's texts get Localize
        // components.
        AlarmPopup warning = TestHost.Prefab<AlarmPopup>("Popup/AlarmPopup");
        foreach (UnityEngine.UI.Text text in new[] { warning.titleText, warning.firstBtnText, warning.secondBtnText })
        {
            text.gameObject.AddComponent<I2.Loc.Localize>();
        }

        panel.addVoideYoutbueBtn.onClick.Invoke();
        EnterYoutube("My \"Clip\"\n", "https://www.youtube.com/watch?v=vvDemoVid01");
        // The link is recorded through the server and then reaches the local library.
        TestHost.RunUntil(() => Library().Count == 1);
        ResourceData clip = Library()[0];
        // The quotes and line break are stripped from the name; the link is stored as the resource
        // URL.
        Assert.Equal(new[] { "video", "youtube", "My Clip", "https://www.youtube.com/watch?v=vvDemoVid01" }, new[] { clip.main_type, clip.sub_type, clip.res_name, clip.res_url });
        // The snapshot URL is built from the video id.
        Assert.Contains("vvDemoVid01", clip.snapshot_url);

        // 360: the warning first; ticking "don't show again" keeps that on the server.
        panel.addSphericalYoutubeBtn.onClick.Invoke();
        AlarmPopup shown = ShownAlarm("Resource/YoutubeWarming");
        shown.checkToggle.isOn = true;
        shown.firstBtn.onClick.Invoke();
        // The URL popup only opens once the warning has been answered, so the wait is for it to
        // appear.
        TestHost.RunUntil(() => UnityEngine.Object.FindObjectsOfType<AddYoutubeUrl>().LastOrDefault() != null);
        EnterYoutube("Tour", "https://youtu.be/vvDemo360vr");
        TestHost.RunUntil(() => Library().Count == 2);
        // Index 1 is the second entry added, the 360 link.
        Assert.Equal("spherical_video", Library()[1].main_type);
        // Ticking the box stored the choice in the user's editor_config on the server.
        Assert.True((bool)TestHost.Server.Store.Users[User.Instance.ID]["editor_config"]["show_youtube"]);

        // A link the site can't play is refused.
        panel.addVoideYoutbueBtn.onClick.Invoke();
        EnterYoutube("Gone", "https://www.youtube.com/watch?v=noSuchVideo");
        // The term's translation is translated once more and compared with what the alarm popup
        // shows.
        string refused = I2.Loc.LocalizationManager.GetTranslation(I2.Loc.LocalizationManager.GetTranslation("Resource/YoutubeNoPermission"), false);
        // Waits with a longer limit of 60, since the check against the video site takes time; a
        // refused link must not add an entry.
        TestHost.RunUntil(() => UnityEngine.Object.FindObjectsOfType<AlarmPopup>().LastOrDefault()?.contentText.text == refused, 60);
        Assert.Equal(2, Library().Count);
    }

    /// <summary>
    /// Fills a view's widget fields and, as its prefab nests them, the program's own sub-views
    /// (scroll lists, filters, panels) with theirs.
    /// </summary>
    private static void FillViews(Component view, int depth = 2)
    {
        MainScene.FillWidgets(view);
        // Only public instance fields are looked at; private serialized fields are left as
        // FillWidgets set them.
        foreach (System.Reflection.FieldInfo field in view.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public))
        {
            // Only program types deriving from MonoBehaviour that are still unset get a sub-view;
            // depth stops the recursion, so with the default 2 the view's sub-views and theirs are
            // built and deeper fields stay empty. The cast makes == use Unity's null check, so
            // destroyed objects count as unset too.
            if (depth > 0 && typeof(MonoBehaviour).IsAssignableFrom(field.FieldType) && field.FieldType.Assembly == typeof(UserReosurce).Assembly
                && field.GetValue(view) as UnityEngine.Object == null)
            {
                GameObject child = new GameObject(field.Name, typeof(RectTransform));
                // Kept inactive while it is built, so the component's Awake and OnEnable run only
                // after it and its own widgets are filled.
                child.SetActive(false);
                child.transform.SetParent(view.transform);
                Component sub = child.AddComponent(field.FieldType);
                field.SetValue(view, sub);
                FillViews(sub, depth - 1);
                // A sub-view deriving from InputField also needs a Text child as its text
                // component.
                if (sub is InputField input)
                {
                    GameObject text = new GameObject("Text", typeof(RectTransform), typeof(Text));
                    text.transform.SetParent(child.transform);
                    input.textComponent = text.GetComponent<Text>();
                }
                // Activating last runs the sub-view's Awake and OnEnable with everything in place.
                child.SetActive(true);
            }
        }
    }

    /// <summary>
    /// The alarm popup's prefab (its texts localized), for the confirmations and warnings, and the
    /// loading popup's.
    /// </summary>
    private static void SetAlarmPrefab()
    {
        LoadingPopup loading = TestHost.Prefab<LoadingPopup>("Popup/LoadingPopup");
        // No move tweens, so the loading popup opens and closes without animating.
        loading.tweenMoveTos = new UnityToolbox.TweenRectTransformMoveTo[0];
        AlarmPopup alarm = TestHost.Prefab<AlarmPopup>("Popup/AlarmPopup");
        foreach (UnityEngine.UI.Text text in new[] { alarm.titleText, alarm.firstBtnText, alarm.secondBtnText })
        {
            // The title and button texts get Localize components, as in the scene.
            text.gameObject.AddComponent<I2.Loc.Localize>();
        }
    }

    /// <summary>
    /// The open alarm popup showing the message of this term.
    /// </summary>
    private static AlarmPopup ShownAlarm(string term)
    {
        // Translated once, as the popup shows it, and compared exactly with its content text.
        string text = I2.Loc.LocalizationManager.GetTranslation(term, false);
        AlarmPopup alarm = null;
        // Waits for the last alarm popup showing that text; the assignment inside the test hands
        // it out.
        TestHost.RunUntil(() => (alarm = UnityEngine.Object.FindObjectsOfType<AlarmPopup>().LastOrDefault(a => a.contentText.text == text)) != null);
        return alarm;
    }

    private static JArray ServerSort()
    {
        // The server's sort table for the signed-in user; the cast throws if it isn't an array.
        return (JArray)TestHost.Server.Store.Sorts[User.Instance.ID];
    }

    /// <summary>
    /// Uploads two images, builds the resource window's prefab, then goes through folders,
    /// uploading into a folder, search, download, deleting a folder and reloading.
    /// </summary>
    [Fact]
    public void TheResourceWindowKeepsFoldersSearchesDownloadsAndDeletes()
    {
        SignIn();
        SetAlarmPrefab();
        string dir = NewFolder();
        Assert.Equal(new[] { "", "" }, Upload(MainType.image, 2, WritePng(dir, "sky.png", 8, 8), WritePng(dir, "sea.png", 8, 8)).ToArray());
        // What the home page loads after signing in.
        TestHost.Await(DataHelper.Instance.SetupAllUserResource(User.Instance.ID));
        TestHost.Await(DataHelper.Instance.SetupSortData(User.Instance.ID));

        ResourcePopup prefab = TestHost.Prefab<ResourcePopup>("Popup/ResourcePopup");
        FillViews(prefab);
        // The path bar's crumbs: icon, arrow and label.
        foreach (Button crumb in new[] { prefab.pathItemManager.patchRoot, prefab.pathItemManager.patchItem })
        {
            for (int i = 0; i < 3; i++)
            {
                // Each crumb gets three children, two Images and a label: a Text on the root
                // crumb, a TextPlus on the others.
                new GameObject("part" + i, typeof(RectTransform), i < 2 ? typeof(Image) : crumb == prefab.pathItemManager.patchRoot ? typeof(Text) : typeof(TextPlus)).transform.SetParent(crumb.transform);
            }
        }
        // The path bar's scroll view uses its own RectTransform as content, so the crumbs are its
        // children.
        prefab.pathItemManager.scrollViewPatch.content = prefab.pathItemManager.scrollViewPatch.GetComponent<RectTransform>();
        prefab.simpleGlfDisplayer.gameObject.AddComponent<RawImage>();
        GiveScrollContent(prefab.infinityScrollResource);
        prefab.loadings = new Texture[] { new Texture2D(1, 1) };
        // Opens the window as the menu bar's button does; the wait below also needs its scroll
        // list to be set up.
        new MenuBarFunction(new GameObject("MenuBar").AddComponent<MenuBar>()).OnWindowMyResourceBtn();
        ResourcePopup popup = null;
        TestHost.RunUntil(() => (popup = UnityEngine.Object.FindObjectsOfType<ResourcePopup>().LastOrDefault()) != null && popup.infinityScrollResource.IsInit());

        // A folder, then an image uploaded into it.
        popup.addResource.addFolderBtn.onClick.Invoke();
        // A new folder is named "New Folder" and reaches the server's sort table.
        TestHost.RunUntil(() => ServerSort().Any(e => (string)e["name"] == "New Folder"));
        JToken folder = ServerSort().First(e => (string)e["name"] == "New Folder");
        popup.EnterFolder(DataStorage.Instance.SortData.GetDataById((string)folder["id"]) as SortData);
        // Queued before the button, so the upload's file panel picks sand.png, which goes into the
        // entered folder.
        SFB.StandaloneFileBrowser.AnswerNextPanelWith(WritePng(dir, "sand.png", 8, 8));
        popup.addResource.addImageBtn.onClick.Invoke();
        TestHost.RunUntil(() => ServerSort().Any(e => (string)e["name"] == "sand"));
        JToken sand = ServerSort().First(e => (string)e["name"] == "sand");
        // Inside the folder, the entry's parent is the folder's id and its layer is 1.
        Assert.Equal(new object[] { (string)folder["id"], 1 }, new object[] { (string)sand["parent"], (int)sand["layer"] });

        // Search from the root: by name, then by a type none of them is.
        popup.pathItemManager.scrollViewPatch.content.GetChild(0).GetComponent<Button>().onClick.Invoke();
        popup.Search(MainType.image, new[] { "png" }, "s");
        // Items without a user upload behind them, such as folders, are filtered out; all three
        // images contain "s" and are PNGs.
        Assert.Equal(new[] { "sand", "sea", "sky" }, popup.infinityScrollResource.GetIdList().Select(popup.GetResourceItemData).Where(d => d.res?.resource_type == "UserUpload").Select(d => d.sort.name).OrderBy(n => n).ToArray());
        popup.Search(MainType.audio, null, "sky");
        Assert.Empty(popup.infinityScrollResource.GetIdList());
        // No audio matches, so the list is empty and the no-result notice shows.
        Assert.True(popup.searchNoResource.activeSelf);

        // Download the selected one into a folder picked in the panel.
        popup.Search(MainType.all, null, "sky");
        popup.SelectItem(popup.GetResourceItemData(popup.infinityScrollResource.GetIdList()[0]));
        string saveTo = NewFolder();
        // The folder picked in the download panel; the file is saved there under its library name
        // with extension.
        SFB.StandaloneFileBrowser.AnswerNextPanelWith(saveTo);
        popup.resDownloadBtn.onClick.Invoke();
        // The download button is expected to be disabled once the file is written.
        TestHost.RunUntil(() => File.Exists(Path.Combine(saveTo, "sky.png")) && !popup.resDownloadBtn.interactable);
        Assert.Equal(File.ReadAllBytes(Path.Combine(dir, "sky.png")), File.ReadAllBytes(Path.Combine(saveTo, "sky.png")));

        // Delete the folder (with what it holds) after confirming.
        ResourceData sandRes = Library().First(r => r.res_name == "sand");
        popup.Search(MainType.all, null, "");
        // An empty search lists everything; the folder is the item whose sort id is the folder's.
        popup.SelectItem(popup.infinityScrollResource.GetIdList().Select(popup.GetResourceItemData).First(d => d.sort.id == (string)folder["id"]));
        popup.resDelBtn.onClick.Invoke();
        ShownAlarm("Msg/DelectWarning").firstBtn.onClick.Invoke();
        // The table is sent once without the image, then once without the folder too; neither is
        // awaited, so which of the two the server keeps last is up to the order they land in.
        TestHost.RunUntil(() => !TestHost.Server.Store.Resources.ContainsKey(sandRes.res_id) && !ServerSort().Any(e => (string)e["id"] == sandRes.res_id)
            && Gone(sandRes.res_url) && Gone(sandRes.snapshot_url));
        // The folder's entry is also removed from the local sort table.
        Assert.DoesNotContain(DataStorage.Instance.SortData.GetAllData().Cast<SortData>(), e => e.id == (string)folder["id"]);

        // Reload: the library read again from the server.
        popup.resReloadBtn.onClick.Invoke();
        // Checked right after the click, so the reload must set this flag before returning.
        Assert.True(DataHelper.Instance.isIniting);
        TestHost.RunUntil(() => !DataHelper.Instance.isIniting);
        // sand went with its folder, leaving the two root images.
        Assert.Equal(new[] { "sea", "sky" }, Library().Where(r => r.resource_type == "UserUpload").Select(r => r.res_name).OrderBy(n => n).ToArray());
    }

    /// <summary>
    /// A list window's prefab (resource or target window): its scroll list with content.
    /// </summary>
    private static void GiveScrollContent(InfinityScroll list)
    {
        GameObject content = new GameObject("Content", typeof(RectTransform));
        content.transform.SetParent(list.transform);
        // Needs a ScrollRect on the list's object; GetComponent returns null otherwise and the
        // assignment throws.
        list.GetComponent<ScrollRect>().content = content.GetComponent<RectTransform>();
    }

    /// <summary>
    /// Adds two targets through the window, then checks that one used by a project can't be
    /// deleted, that both download, and that the other one deletes.
    /// </summary>
    [Fact]
    public void TheTargetWindowAddsDownloadsAndDeletesTargetsNotInUse()
    {
        SignIn();
        SetAlarmPrefab();
        DataStorage.Instance.TargetData.RemoveDatas(DataStorage.Instance.TargetData.GetAllData().ToList());
        // With no projects left, no target starts out as in use.
        DataStorage.Instance.ProjectData.RemoveDatas(DataStorage.Instance.ProjectData.GetAllData().ToList());
        TargetPopup prefab = TestHost.Prefab<TargetPopup>("Popup/TargetPopup");
        FillViews(prefab);
        GiveScrollContent(prefab.infinityScrollTarget);
        MenuBarFunction menu = new MenuBarFunction(new GameObject("MenuBar").AddComponent<MenuBar>());
        menu.OnWindowTargetBtn();
        TargetPopup popup = null;
        TestHost.RunUntil(() => (popup = UnityEngine.Object.FindObjectsOfType<TargetPopup>().LastOrDefault()) != null && popup.infinityScrollTarget.IsInit());

        string dir = NewFolder();
        string door = Path.Combine(dir, "door.jpg");
        File.WriteAllBytes(door, Valvovex.Server.BackendServer.ShippedBytes("files/target.jpg"));
        string wall = Path.Combine(dir, "wall.jpg");
        File.Copy(door, wall);
        // The same picture under two names, so both pass training.
        SFB.StandaloneFileBrowser.AnswerNextPanelWith(door, wall);
        popup.addTargetBtn.onClick.Invoke();
        TestHost.RunUntil(() => popup.infinityScrollTarget.GetIdList().Count == 2);

        // A project uses the wall, then the window is opened again: the wall can't be deleted.
        string wallId = DataStorage.Instance.TargetData.GetAllData().Cast<TargetData>().First(t => t.target_name == "wall").target_id;
        // Added only locally; the window decides what's in use when it opens, hence the reopen
        // below.
        DataStorage.Instance.ProjectData.AddData(new ProjectData { proj_id = "p1", target_ids = new List<string> { wallId } });
        popup.closeBtn.onClick.Invoke();
        // Unity's null check: the closed popup counts as null once destroyed.
        TestHost.RunUntil(() => popup == null);
        menu.OnWindowTargetBtn();
        TestHost.RunUntil(() => (popup = UnityEngine.Object.FindObjectsOfType<TargetPopup>().LastOrDefault()) != null && popup.infinityScrollTarget.IsInit());
        TargetPopup.TargetItemData doorItem = popup.GetTargetItemData(popup.infinityScrollTarget.GetIdList().First(id => popup.GetTargetItemData(id).res.target_name == "door"));
        TargetPopup.TargetItemData wallItem = popup.GetTargetItemData(popup.infinityScrollTarget.GetIdList().First(id => popup.GetTargetItemData(id).res.target_name == "wall"));
        popup.SelectItem(wallItem);
        // With the used target selected alone, delete can't be pressed.
        Assert.False(popup.tarDelBtn.interactable);
        popup.SelectItem(doorItem);
        // Multi-select makes the next selection add to door instead of replacing it.
        popup.mutiSelect = true;
        popup.SelectItem(wallItem);
        popup.mutiSelect = false;
        popup.tarDelBtn.onClick.Invoke();
        // Checked at once, without waiting: a selection that holds a target in use deletes
        // nothing, so both stay on the server.
        Assert.Equal(2, TestHost.Server.Store.Targets.Properties().Count(t => (string)t.Value["user_id"] == User.Instance.ID));

        // Download both, then delete the door alone.
        string saveTo = NewFolder();
        SFB.StandaloneFileBrowser.AnswerNextPanelWith(saveTo);
        // The selection still holds both targets, so both are saved into the picked folder.
        popup.tarDownloadBtn.onClick.Invoke();
        TestHost.RunUntil(() => !popup.tarDownloadBtn.interactable);
        Assert.Equal(new[] { "door.jpg", "wall.jpg" }, Directory.GetFiles(saveTo).Select(Path.GetFileName).OrderBy(n => n).ToArray());
        popup.SelectItem(doorItem);
        popup.tarDelBtn.onClick.Invoke();
        // The server record and both stored files (trained data and image) must go.
        TestHost.RunUntil(() => !TestHost.Server.Store.Targets.ContainsKey(doorItem.res.target_id) && Gone(doorItem.res.gcss_url) && Gone(doorItem.res.image_url));
        Assert.Equal(new[] { "wall" }, popup.infinityScrollTarget.GetIdList().Select(id => popup.GetTargetItemData(id).res.target_name).ToArray());
        // Removes the project added above so later tests start without it.
        DataStorage.Instance.ProjectData.RemoveDatas(DataStorage.Instance.ProjectData.GetAllData().ToList());
    }

    /// <summary>
    /// The store popup's prefab with one source, and the info page with its download button.
    /// </summary>
    private static T StorePrefab<T>() where T : ExternalManager
    {
        ExternalResourcePopup prefab = TestHost.Prefab<ExternalResourcePopup>("Popup/ExternalResourcePopup");
        T source = new GameObject(typeof(T).Name).AddComponent<T>();
        source.transform.SetParent(prefab.transform);
        // The source and popup point at each other; the popup takes this one as the only source,
        // with no toggles or items.
        source.popup = prefab;
        prefab.resourceSourceArray = new ExternalManager[] { source };
        prefab.currentResourceSource = source;
        prefab.resourceSourceToggle = new Toggle[0];
        prefab.items = new ExternalResourceItem[0];
        ExternalResourceInfoPage page = new GameObject("InfoPage", typeof(RectTransform)).AddComponent<ExternalResourceInfoPage>();
        page.transform.SetParent(prefab.transform);
        page.popup = prefab;
        MainScene.FillWidgets(page);
        // The info page's loading image needs a RawImage, and loadings its frame.
        page.loadingObj.AddComponent<RawImage>();
        page.loadings = new Texture[] { new Texture2D(1, 1) };
        prefab.infoPage = page;
        // Three order options, so index 1 is "newest" in the test below.
        prefab.orderCondictionDropdown.AddOptions(new List<string> { "likes", "newest", "downloads" });
        return source;
    }

    private static void CloseStore()
    {
        // Destroys the whole popup through its root's parent and clears the reference, so the next
        // test's menu call builds a new store; called from finally, so it runs even when a test
        // fails.
        if (UICreator.Instance.externalResourceRoot != null)
        {
            UnityEngine.Object.Destroy(UICreator.Instance.externalResourceRoot.parent.gameObject);
        }
        UICreator.Instance.externalResourceRoot = null;
    }

    /// <summary>
    /// The built-in catalogue source: ordering, keyword, category and not-found search, then
    /// downloading a resource the user then owns.
    /// </summary>
    [Fact]
    public void TheOnlineStoreListsSearchesAndAddsAResourceToTheUser()
    {
        SignIn();
        SetAlarmPrefab();
        TestHost.Await(DataHelper.Instance.SetupAllUserResource(User.Instance.ID));
        StorePrefab<ValvovexResource>();
        MenuBarFunction menu = new MenuBarFunction(new GameObject("MenuBar").AddComponent<MenuBar>());
        try
        {
            menu.OnWindowOnlineResourceBtn();
            ExternalResourcePopup popup = null;
            popup = UICreator.Instance.externalResourceRoot.GetComponent<ExternalResourcePopup>();
            // The list is filled once the first search has come back.
            TestHost.RunUntil(() => popup.currentResourceSource.afterSearchDataList != null);
            ExternalManager store = popup.currentResourceSource;
            // The catalogue, most liked first.
            Assert.Equal(new[] { "Triangle", "Orange card", "Green card" }, store.afterSearchDataList.Select(r => r.title).ToArray());
            // Ordered by likes, most first, so the three download counts appear as 40, 9, 1.
            Assert.Equal(new[] { 40, 9, 1 }, store.afterSearchDataList.Select(r => r.downloadNum).ToArray());

            // By newest, with a keyword; then a category (asked of the server).
            popup.orderCondictionDropdown.value = 1;
            popup.keywordInputFild.text = "card";
            popup.searchBtn.onClick.Invoke();
            Assert.Equal(new[] { "Green card", "Orange card" }, store.afterSearchDataList.Select(r => r.title).ToArray());
            popup.categoryCondictionDropdown.value = Array.IndexOf(ValvovexResource.categoryArgs, "education");
            // Choosing a category asks the server again; the wait is for the source to take up the
            // new index and the single education result.
            TestHost.RunUntil(() => store.categoryIdx == popup.categoryCondictionDropdown.value && store.afterSearchDataList.Count == 1);
            Assert.Equal("Orange card", store.afterSearchDataList[0].title);
            // Changing the category cleared the keyword.
            Assert.Equal("", popup.keywordInputFild.text);
            popup.keywordInputFild.text = "nothing like it";
            popup.searchBtn.onClick.Invoke();
            Assert.True(popup.searchNotFoundRoot.activeSelf);

            // Its page, then download: the user owns it and it joins the library.
            popup.keywordInputFild.text = "";
            // With the category still chosen, the list again holds only the orange card.
            popup.searchBtn.onClick.Invoke();
            ExternalResourceData orange = store.afterSearchDataList[0];
            popup.OpenItemInfo(orange);
            Assert.True(popup.infoPage.downloadBtn.interactable);
            popup.infoPage.downloadBtn.onClick.Invoke();
            TestHost.RunUntil(() => orange.downloadingProgress == 1f);
            // The server records the id in the user's online resources.
            Assert.Contains("online-image-orange", ((JArray)TestHost.Server.Store.UserOnlineResources[User.Instance.ID]).Select(t => (string)t));
            ResourceData owned = (ResourceData)DataStorage.Instance.UserResourceData.GetDataById("online-image-orange");
            Assert.Equal(new[] { "Orange card", "OnlineResource" }, new[] { owned.res_name, owned.resource_type });
            // Once owned, the download button is disabled.
            Assert.False(popup.infoPage.downloadBtn.interactable);
        }
        finally
        {
            CloseStore();
        }
    }

    /// <summary>
    /// The model source: browsing before signing in, a refused sign-in, the user agreement, a
    /// search and importing a model as GLB.
    /// </summary>
    [Fact]
    public void SketchfabModelsAreSearchedAfterSigningInAndImportedAsGlb()
    {
        SignIn();
        SetAlarmPrefab();
        TestHost.Await(DataHelper.Instance.SetupAllUserResource(User.Instance.ID));
        SketchfabResource source = StorePrefab<SketchfabResource>();
        // Wires the source's function component, login root and login page as the prefab would.
        source.sketchfabFunction = source.gameObject.AddComponent<SketchfabFunction>();
        source.loginRoot = new GameObject("LoginRoot");
        source.loginRoot.transform.SetParent(source.transform);
        source.sketchfabLoginPage = new GameObject("LoginPage", typeof(RectTransform)).AddComponent<SketchfabLoginPage>();
        source.sketchfabLoginPage.transform.SetParent(source.loginRoot.transform);
        source.sketchfabLoginPage.sketchfabFunction = source.sketchfabFunction;
        MainScene.FillWidgets(source.sketchfabLoginPage);
        source.sketchfabLoginPage.loginPageRoot = source.loginRoot;
        try
        {
            new MenuBarFunction(new GameObject("MenuBar").AddComponent<MenuBar>()).OnWindowOnlineResourceBtn();
            ExternalResourcePopup popup = null;
            popup = UICreator.Instance.externalResourceRoot.GetComponent<ExternalResourcePopup>();
            SketchfabResource sketchfab = (SketchfabResource)popup.currentResourceSource;
            SketchfabLoginPage login = sketchfab.sketchfabLoginPage;
            // The program's own service account gives the first page; the user signs in to download.
            TestHost.RunUntil(() => sketchfab.afterSearchDataList != null && sketchfab.afterSearchDataList.Count == 2);
            Assert.Equal(new[] { "Red pyramid", "Blue tile" }, sketchfab.afterSearchDataList.Select(m => m.title).ToArray());
            Assert.True(sketchfab.loginRoot.activeSelf);
            login.accountInputField.text = "maker@sketchfab.example";
            login.passwordInputField.text = "wrong";
            login.loginBtn.onClick.Invoke();
            // Waits for any error text, then checks it is the account mismatch message.
            TestHost.RunUntil(() => login.errorText.text != "");
            Assert.Equal(I2.Loc.LocalizationManager.GetTranslation("Msg/AccountMatchError"), login.errorText.text);
            login.passwordInputField.text = "sketchfab";
            login.loginBtn.onClick.Invoke();
            // A correct sign-in leads to the user agreement, which must have text and be
            // confirmed.
            TestHost.RunUntil(() => login.userAgreementRoot.activeSelf);
            Assert.NotEmpty(login.userAgreementText.text);
            login.userAgreementConfirmBtn.onClick.Invoke();

            popup.keywordInputFild.text = "tile";
            popup.searchBtn.onClick.Invoke();
            TestHost.RunUntil(() => sketchfab.afterSearchDataList.Count == 1);

            // Its page: the licence link, then download and import.
            ExternalResourceData tile = sketchfab.afterSearchDataList[0];
            popup.OpenItemInfo(tile);
            popup.infoPage.licenseBtn.onClick.Invoke();
            // The licence button opens the model's licence link, recorded by
            // Application.LastOpenedUrl.
            Assert.Equal("https://creativecommons.org/licenses/by/4.0/", Application.LastOpenedUrl);
            popup.infoPage.downloadBtn.onClick.Invoke();
            // Waits with the longer limit of 60 while the model is downloaded and imported.
            TestHost.RunUntil(() => tile.downloadingProgress == 1f, 60);
            ResourceData model = Library().First(r => r.res_name == "Blue tile");
            // Imported models get this sub_type; the stored file starts with the glTF magic and
            // the server has its record.
            Assert.Equal(new[] { "model", "gltf_sketchfab" }, new[] { model.main_type, model.sub_type });
            byte[] glb = Fetch(model.res_url);
            Assert.Equal("glTF", System.Text.Encoding.ASCII.GetString(glb, 0, 4));
            Assert.True(TestHost.Server.Store.Resources.ContainsKey(model.res_id));
        }
        finally
        {
            CloseStore();
        }
    }

    /// <summary>
    /// Opens the help window from the menu, presses one of its buttons and confirms its warning.
    /// </summary>
    private static void FaqButton(MenuBarFunction menu, Func<FAQ, Button> button, string warning)
    {
        menu.OnHelpFAQBtn();
        FAQ faq = null;
        // Waits for the help window to appear after the menu call.
        TestHost.RunUntil(() => (faq = UnityEngine.Object.FindObjectsOfType<FAQ>().LastOrDefault()) != null);
        // Its buttons are joined when it starts, on the next frame.
        FramePump.RunFrame();
        FramePump.RunFrame();
        button(faq).onClick.Invoke();
        // With no warning term, the button's action runs without a confirmation.
        if (warning != null)
        {
            ShownAlarm(warning).firstBtn.onClick.Invoke();
        }
    }

    /// <summary>
    /// Repairs a sort table missing a resource, exports it, imports it reversed, imports a file
    /// that isn't a table, then clears caches and sets high quality.
    /// </summary>
    [Fact]
    public void TheHelpWindowFixesExportsAndImportsTheSortTableAndClearsCaches()
    {
        SignIn();
        SetAlarmPrefab();
        string dir = NewFolder();
        Upload(MainType.image, 2, WritePng(dir, "moon.png", 4, 4), WritePng(dir, "star.png", 4, 4));
        // A sort table on the server that misses the star.
        string moonId = Library().First(r => r.res_name == "moon").res_id;
        string starId = Library().First(r => r.res_name == "star").res_id;
        // Replaces the server's sort table with one that holds only the moon entry.
        TestUser.Post("update_user_resource_sort", new JObject { { "user_id", User.Instance.ID }, { "sort", new JArray(new SortData { id = moonId, name = "moon" }.ToJson()) } });
        TestHost.Await(DataHelper.Instance.SetupAllUserResource(User.Instance.ID));
        TestHost.Await(DataHelper.Instance.SetupSortData(User.Instance.ID));
        // Confirms the star is missing before the repair.
        Assert.DoesNotContain(ServerSort(), e => (string)e["id"] == starId);
        FAQ prefab = TestHost.Prefab<FAQ>("Popup/FAQ");
        // No debug buttons on the help window.
        prefab.debugFuntion = new GameObject[0];
        MenuBarFunction menu = new MenuBarFunction(new GameObject("MenuBar").AddComponent<MenuBar>());

        FaqButton(menu, f => f.FixSortAssetsBtn, "Popup/FAQ/FixResourceSort");
        // The repair adds the star to the server's sort table.
        TestHost.RunUntil(() => ServerSort().Any(e => (string)e["id"] == starId));

        // Export to a picked folder, then import the table with its order turned round.
        string exportTo = NewFolder();
        SFB.StandaloneFileBrowser.AnswerNextPanelWith(exportTo);
        FaqButton(menu, f => f.ExportSortBtn, null);
        // Exactly one file is written into the picked folder.
        TestHost.RunUntil(() => Directory.GetFiles(exportTo).Length == 1);
        JArray exported = JArray.Parse(File.ReadAllText(Directory.GetFiles(exportTo)[0]));
        // The export lists the local sort table's ids in the same order.
        Assert.Equal(DataStorage.Instance.SortData.GetAllData().Select(e => ((SortData)e).id), exported.Select(e => (string)e["id"]));
        string edited = Path.Combine(exportTo, "edited");
        // The reversed table is written to a file without an extension, which the import panel
        // then picks.
        File.WriteAllText(edited, new JArray(exported.Reverse()).ToString());
        SFB.StandaloneFileBrowser.AnswerNextPanelWith(edited);
        FaqButton(menu, f => f.ImportSortBtn, null);
        TestHost.RunUntil(() => ServerSort().Select(e => (string)e["id"]).SequenceEqual(exported.Reverse().Select(e => (string)e["id"])));
        // Both the server and the local table now have the reversed order.
        Assert.Equal(exported.Reverse().Select(e => (string)e["id"]), DataStorage.Instance.SortData.GetAllData().Select(e => ((SortData)e).id));
        const string imported = "排序表更新完畢，請手動更新介面，程式不會自動更新UI";
        // The notice is matched by its literal text and closed with its first button.
        TestUser.WaitForAlarm(imported).firstBtn.onClick.Invoke();

        // A file that is no table replaces nothing, and the import still ends with its notice.
        File.WriteAllText(edited, "{\"not\":\"a table\"}");
        SFB.StandaloneFileBrowser.AnswerNextPanelWith(edited);
        FaqButton(menu, f => f.ImportSortBtn, null);
        TestUser.WaitForAlarm(imported);
        // Waits for the loading popup to close before checking that the local table is unchanged.
        TestHost.RunUntil(() => UnityEngine.Object.FindObjectOfType<LoadingPopup>() == null);
        Assert.Equal(exported.Reverse().Select(e => (string)e["id"]), DataStorage.Instance.SortData.GetAllData().Select(e => ((SortData)e).id));
        // In debug mode the logged error has its own popup.
        PopupView.RemoveSpectialPopup();
        // The turned table no longer starts with the default block: the next load puts the block
        // first, once.
        TestHost.Await(DataHelper.Instance.SetupSortData(User.Instance.ID));
        List<string> ids = DataStorage.Instance.SortData.GetAllData().Select(e => ((SortData)e).id).ToList();
        // The next load puts the default folder first, and no id appears twice.
        Assert.Equal("default_resource_folder", ids[0]);
        Assert.Equal(ids.Distinct(), ids);

        // Clear the download caches; set high quality.
        string[] caches = { Path.Combine(Application.persistentDataPath, "downloadsV3"), Path.Combine(Application.temporaryCachePath, "downloadsV3") };
        foreach (string cache in caches)
        {
            // Makes sure both cache folders exist and hold a file before clearing.
            Directory.CreateDirectory(cache);
            File.WriteAllText(Path.Combine(cache, "old"), "x");
        }
        // Not while a project is open in the editor.
        if (MainMono.Instance.currentState is EditState)
        {
            FaqButton(menu, f => f.ClearCacheBtn, null);
            ShownAlarm("Popup/FAQ/PleaseReturnHomePage");
            // In the editor the clear is refused with a notice and the folders stay.
            Assert.True(caches.All(Directory.Exists));
        }
        else
        {
            FaqButton(menu, f => f.ClearCacheBtn, "Popup/FAQ/DeleteCacheFile");
            // Otherwise, after the confirmation both cache folders are removed.
            Assert.False(caches.Any(Directory.Exists));
        }
        int quality = QualitySettings.GetQualityLevel();
        FaqButton(menu, f => f.HighQualityBtn, "Popup/FAQ/HighQuallitySetting");
        // The high quality button sets level 5; the level before is then restored, with the
        // expensive changes applied.
        Assert.Equal(5, QualitySettings.GetQualityLevel());
        QualitySettings.SetQualityLevel(quality, true);
    }
}
