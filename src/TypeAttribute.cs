/*
 * Builds the Unity representation of one scene object from its ObjectData. The builder is picked
 * by resourceData.main_type and, inside most builders, by resourceData.sub_type and
 * generalAttr.obj_type ("2d" or "3d"). File-based builders first download res_url into the
 * Downloader cache, then decode it as an image, GIF, audio clip or GLB model and attach the result
 * to the given GameObject or to children parented under it. GLB builders share one sequence:
 * download, rename the cache file to ".glb" once, then call GLTFComponent.LoadGLTF with a callback
 * that parents the loaded object. Some builders write back into objectData, filling "-1,-1"
 * size_delta entries and a missing "transparent" flag, and objects whose ObjTag is marked missing
 * get a placeholder instead.
 */
using Garmetor.Data;
using Garmetor.Module;
using Newtonsoft.Json.Linq;
using static ProGifPlayerComponent;
using System;
using UnityEngine;
using UnityEngine.UI;
using Engine;
using System.Threading.Tasks;

/// <summary>
/// Implements IObjAttribute with a single public entry point and no fields, so each call works only
/// on the GameObject and ObjectData it is given.
/// </summary>
public class TypeAttribute : IObjAttribute
{
    /// <summary>
    /// Dispatches on main_type. Builders that return a Task are awaited, so the work each of them
    /// awaits is finished before this method completes; the video, webview, curve, module and scene
    /// builders run synchronously. gameObject must carry an ObjTag, which is read before anything
    /// else. main_type is compared case-sensitively.
    /// </summary>
    public async Task ModifyAttr(GameObject gameObject, ObjectData objectData)
    {
        // ObjTag.isMissing decides between the real builders and the placeholder, and no download
        // or decode happens for a missing object.
        if (!gameObject.GetComponent<ObjTag>().isMissing)
        {
            string main_type = objectData.resourceData.main_type;
            string sub_type = objectData.resourceData.sub_type;
            switch (main_type)
            {
                case "video":
                    {
                        Pharse_Video(gameObject, objectData);
                        break;
                    }
                case "image":
                    {
                        await Pharse_Image(gameObject, objectData);
                        break;
                    }
                case "inputfield":
                    {
                        await Pharse_Inputfield(gameObject, objectData);
                        break;
                    }
                case "model":
                    {
                        await Pharse_Model(gameObject, objectData);
                        break;
                    }
                case "text":
                    {
                        await Pharse_Text(gameObject, objectData);
                        break;
                    }
                case "light":
                    {
                        await Pharse_Light(gameObject, objectData);
                        break;
                    }
                case "button":
                    {
                        await Pharse_Button(gameObject, objectData);
                        break;
                    }
                case "audio":
                    {
                        await Pharse_Audio(gameObject, objectData);
                        break;
                    }
                case "webview":
                    {
                        Pharse_WebView(gameObject, objectData);
                        break;
                    }
                case "camera":
                    {
                        await Pharse_Camera(gameObject, objectData);
                        break;
                    }
                case "curve":
                    {
                        Pharse_Curve(gameObject, objectData);
                        break;
                    }
                case "module":
                    {
                        Pharse_Module(gameObject, objectData);
                        break;
                    }
                case "scene":
                    {
                        Pharse_Scene(gameObject, objectData);
                        break;
                    }
                case "prefab":
                    {
                        // res_url is the prefab's Resources path (DataHelper.GetPrefabObjectData3D).
                        GameObject.Instantiate(Resources.Load<GameObject>(objectData.resourceData.res_url)).transform.SetParent(gameObject.transform, false);
                        break;
                    }
                // Any main_type not listed above, including a differently cased one such as
                // "Image", ends here and the exception propagates to the caller of ModifyAttr.
                default:
                    {
                        throw new Exception("unkown main_type：" + main_type);
                    }
            }
        }
        else
        {
            // Missing objects never reach the type switch, so a placeholder is built whatever
            // main_type says.
            Pharse_Missing(gameObject, objectData);
        }
    }

    /// <summary>
    /// Builds a video object either as an embedded web view for YouTube links or from the
    /// VideoPanel prefab for any other URL. resolution falls back to -1 when typeAttr has no
    /// "resolution" key and is only used on the web-view path.
    /// </summary>
    private void Pharse_Video(GameObject gameObject, ObjectData objectData)
    {
        string obj_type = objectData.generalAttr.obj_type;
        float resolution = objectData.typeAttr["resolution"] != null ? (float)objectData.typeAttr["resolution"] : -1;

        if (objectData.resourceData.res_url.Contains("youtu.be/") || objectData.resourceData.res_url.Contains("www.youtube") || objectData.resourceData.res_url.Contains("youtube.com/embed/"))
        {
            string url = "https://www.youtube.com/embed/";
            if (objectData.resourceData.res_url.Contains("www.youtube"))
            {
                // Everything after the first "?v=" is appended, e.g. ".../watch?v=abc123" yields
                // the embed base plus "abc123"; any query text that follows the id stays attached.
                url += objectData.resourceData.res_url.Split("?v=")[1];
            }
            else if (objectData.resourceData.res_url.Contains("youtu.be/"))
            {
                // Short links keep the part after "youtu.be/", e.g. "youtu.be/abc123" gives
                // "abc123".
                url += objectData.resourceData.res_url.Split("youtu.be/")[1];

            }
            else
            {
                // Embed links that reach this branch keep the id after ".com/embed/" and are
                // rebuilt on the same embed base.
                url += objectData.resourceData.res_url.Split(".com/embed/")[1];
            }

            WebViewObj videoObj = gameObject.AddComponent<WebViewObj>();
            // show_controller defaults to true when the key is absent, both here and on the prefab
            // path.
            bool showController = objectData.typeAttr["show_controller"] != null ? (bool)objectData.typeAttr["show_controller"] : true;
            // Only the 2D setup calls UpdateControllerActive after SetControllerActive; an
            // obj_type other than "2d" or "3d" leaves the added WebViewObj without any setup.
            if (obj_type == "2d")
            {
                videoObj.SetUp2D(url, resolution);
                videoObj.SetControllerActive(showController);
                videoObj.UpdateControllerActive();
            }
            else if (obj_type == "3d")
            {
                videoObj.SetUp3D(url, resolution);
                videoObj.SetControllerActive(showController);
            }
        }
        else
        {
            // Non-YouTube URLs use the VideoPanel prefab from Resources, parented without keeping
            // world position and reset to the local origin so it sits exactly on gameObject.
            GameObject moviePlayer = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/Utility/VideoPanel"));
            moviePlayer.transform.SetParent(gameObject.transform, false);
            moviePlayer.transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.Euler(0, 0, 0));
            MoviePlayerItem videoObj = moviePlayer.GetComponent<MoviePlayerItem>();
            // The same prefab serves both modes by scaling: 0.01 for a 3D object and 10 for a 2D
            // one.
            if (obj_type == "3d")
            {
                moviePlayer.transform.localScale = Vector3.one * 0.01f;
            }
            else if (obj_type == "2d")
            {
                moviePlayer.transform.localScale = Vector3.one * 10f;
                // The 2D host gets an Image with alpha 0, so it has a UI graphic while nothing is
                // drawn, and the player is resized to 100 by 100.
                Image img = gameObject.AddComponent<Image>();
                img.color = new Color(0f, 0f, 0f, 0f);
                Vector2 sizeDelta = Vector2.one * 100f;
                videoObj.Resize2D(sizeDelta);
            }
            // volume defaults to 1 and is_loop to true; any obj_type other than "3d" is passed to
            // Setup as not 3D.
            float volume = objectData.typeAttr["volume"] != null ? (float)objectData.typeAttr["volume"] : 1f;
            bool ifLoop = objectData.typeAttr["is_loop"] != null ? (bool)objectData.typeAttr["is_loop"] : true;
            bool showController = objectData.typeAttr["show_controller"] != null ? (bool)objectData.typeAttr["show_controller"] : true;
            bool is_3d = obj_type == "3d" ? true : false;
            videoObj.Setup(objectData.resourceData.res_url, volume, ifLoop, showController, is_3d);
        }
    }

    /// <summary>
    /// Builds an image object from a static file (jfif, jpg, jpeg, bmp, png) or an animated GIF,
    /// after lower-casing sub_type so "PNG" and "png" behave alike. Any other sub_type throws. For
    /// 2D objects the texture goes on a RawImage, for 3D objects on a SpriteRenderer with the
    /// Garmetor/DoubleFace shader.
    /// </summary>
    private async Task Pharse_Image(GameObject gameObject, ObjectData objectData)
    {
        string content = objectData.resourceData.res_url;
        string objName = objectData.resourceData.res_name;
        string subType = objectData.resourceData.sub_type.ToLower();
        string objType = objectData.generalAttr.obj_type;
        switch (subType)
        {
            case "jfif":
            case "jpg":
            case "jpeg":
            case "bmp":
            case "png":
                {
                    // The cache file name is computed from res_url alone, so objects that share a
                    // URL read the same cached file.
                    string path = Downloader.GetCacheFilesLocation() + Downloader.UrlToCacheFileName(content);
                    await Downloader.Instance.DownloadFileAsync(content, path);
                    byte[] bytes = await FileTools.ReadFile(path);
                    // The 2x2 texture is only a placeholder: LoadImage resizes it to the decoded
                    // image, and the bmp branch replaces it with the decoder's own texture.
                    Texture2D texture = new Texture2D(2, 2);
                    if (subType == "bmp")
                    {
                        // bmp goes through BMPDecoder instead of LoadImage; any exception inside
                        // this try, including ones from adding components, deletes the cached file
                        // and is replaced by "BMPDecoder load failed", which does not carry the
                        // original message.
                        try
                        {
                            BMPDecoder bmpDecoder = new BMPDecoder();
                            texture = bmpDecoder.Decode(bytes);
                            switch (objType)
                            {
                                case "2d":
                                    {
                                        RawImage rawImg = gameObject.AddComponent<RawImage>();
                                        rawImg.texture = texture;

                                        // A size_delta of exactly "-1,-1" marks an unset size and
                                        // is replaced with the texture's pixel size, e.g. a
                                        // 640x480 image gives "640,480". RectTransformAttr entries
                                        // are objects, so the change lands in objectData itself;
                                        // entries with any other value are left alone.
                                        foreach (ObjectData.RectTransformAttr rect_transform in objectData.transformAttr.rect_transform)
                                        {
                                            if (rect_transform.size_delta == "-1,-1")
                                            {
                                                rect_transform.size_delta = texture.width.ToString() + "," + texture.height.ToString();
                                            }
                                        }
                                        break;
                                    }
                                case "3d":
                                    {
                                        // The sprite covers the whole texture with a centred pivot
                                        // of (0.5, 0.5).
                                        SpriteRenderer spr = gameObject.AddComponent<SpriteRenderer>();
                                        spr.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                                        spr.material = new Material(Shader.Find("Garmetor/DoubleFace"));

                                        // A missing "transparent" key is written back into
                                        // typeAttr as true, so the stored data records the default
                                        // as well as this render.
                                        if (objectData.typeAttr["transparent"] == null)
                                        {
                                            objectData.typeAttr["transparent"] = true;
                                        }

                                        // Transparent images go to Unity's Transparent render
                                        // queue with _ZSwitch 0; opaque ones use the fixed queue
                                        // 2450 with _ZSwitch 1. Each object gets its own Material
                                        // instance, so these settings do not reach other sprites.
                                        if ((bool)objectData.typeAttr["transparent"])
                                        {
                                            spr.material.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Transparent;
                                            spr.material.SetInt("_ZSwitch", 0);
                                        }
                                        else
                                        {
                                            spr.material.renderQueue = 2450;
                                            spr.material.SetInt("_ZSwitch", 1);
                                        }
                                        break;
                                    }
                            }
                        }
                        catch (Exception ex)
                        {
                            // The cached file is deleted before throwing so the undecodable
                            // download is not kept under this URL's cache name.
                            if (FileTools.IsFileExist(path))
                            {
                                System.IO.File.Delete(path);
                            }
                            throw new Exception("BMPDecoder load failed");
                        }
                    }
                    else if (texture.LoadImage(bytes))
                    {
                        // Repeats the bmp branch's 2D and 3D handling for bytes LoadImage
                        // accepted; an obj_type other than "2d" or "3d" adds nothing and raises no
                        // error.
                        switch (objType)
                        {
                            case "2d":
                                {
                                    RawImage rawImg = gameObject.AddComponent<RawImage>();
                                    rawImg.texture = texture;

                                    foreach (ObjectData.RectTransformAttr rect_transform in objectData.transformAttr.rect_transform)
                                    {
                                        if (rect_transform.size_delta == "-1,-1")
                                        {
                                            rect_transform.size_delta = texture.width.ToString() + "," + texture.height.ToString();
                                        }
                                    }
                                    break;
                                }
                            case "3d":
                                {
                                    SpriteRenderer spr = gameObject.AddComponent<SpriteRenderer>();
                                    spr.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                                    spr.material = new Material(Shader.Find("Garmetor/DoubleFace"));

                                    if (objectData.typeAttr["transparent"] == null)
                                    {
                                        objectData.typeAttr["transparent"] = true;
                                    }

                                    if ((bool)objectData.typeAttr["transparent"])
                                    {
                                        spr.material.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Transparent;
                                        spr.material.SetInt("_ZSwitch", 0);
                                    }
                                    else
                                    {
                                        spr.material.renderQueue = 2450;
                                        spr.material.SetInt("_ZSwitch", 1);
                                    }
                                    break;
                                }
                        }
                    }
                    else
                    {
                        // LoadImage returned false: the cached file is removed and the failure
                        // surfaces as "imageBytes load failed".
                        if (FileTools.IsFileExist(path))
                        {
                            System.IO.File.Delete(path);
                        }
                        throw new Exception("imageBytes load failed");
                    }
                    break;
                }
            // GIFs are not downloaded here; PGif plays straight from res_url and reports the first
            // frame or a failure through callbacks, which a TaskCompletionSource turns into
            // something this method can await.
            case "gif":
                {
                    switch (objType)
                    {
                        case "2d":
                            {
                                // A fresh GUID keys the player, so each GIF object has its own
                                // PGif player even when several use the same URL.
                                string id2d = Guid.NewGuid().ToString();
                                GifManager gif2d = gameObject.AddComponent<GifManager>();
                                RawImage rawImg = gameObject.AddComponent<RawImage>();
                                // The RawImage stays hidden until the first frame exists, so
                                // nothing blank is shown while the GIF loads.
                                rawImg.enabled = false;
                                TaskCompletionSource<bool> downloading = new TaskCompletionSource<bool>();
                                PGif.iPlayGif(content, rawImg, id2d);
                                // The first-frame handler fills "-1,-1" sizes from the frame size,
                                // shows the image, sets up GifManager and applies optional "clips"
                                // before completing the task with true. It then swaps itself for
                                // an empty handler so a later first-frame call cannot reach
                                // SetResult again, which throws once the task has completed. The
                                // second lambda is the failure handler and completes the task with
                                // false.
                                PGif.iGetPlayer(id2d).SetOnFirstFrameCallback((FirstGifFrame firstFrame) =>
                                {
                                    foreach (ObjectData.RectTransformAttr rect_transform in objectData.transformAttr.rect_transform)
                                    {
                                        if (rect_transform.size_delta == "-1,-1")
                                        {
                                            rect_transform.size_delta = firstFrame.width.ToString() + "," + firstFrame.height.ToString();
                                        }
                                    }
                                    rawImg.enabled = true;
                                    gif2d.SetUp(id2d);
                                    if (objectData.typeAttr["clips"] != null)
                                    {
                                        gif2d.Review(id2d, (JArray)objectData.typeAttr["clips"]);
                                    }
                                    PGif.iGetPlayer(id2d).SetOnFirstFrameCallback((FirstGifFrame _) => { });
                                    downloading.SetResult(true);
                                }, () =>
                                {
                                    downloading.SetResult(false);
                                });

                                // When decoding finishes GifManager.isDecodeDown is set, and this
                                // handler is cleared the same way so it acts only once. Nothing
                                // awaits it, so the method can return before decoding ends.
                                PGif.iGetPlayer(id2d).SetOnDecodeCompleteCallback((DecodedResult onDecodeComplete) =>
                                {
                                    gif2d.isDecodeDown = true;
                                    PGif.iGetPlayer(id2d).SetOnDecodeCompleteCallback((DecodedResult _) => { });
                                });

                                // Awaiting here makes ModifyAttr wait for the first frame; a false
                                // result logs the res_id as "Error(3)" and throws.
                                if (await downloading.Task == false)
                                {
                                    LogFile.Instance.WriteLog("Error(3) : " + objectData.resourceData.res_id, true);
                                    throw new Exception("gif load failed");
                                }
                                break;
                            }
                        case "3d":
                            {
                                // In 3D the GIF lives on two new children: obj holds a BoxCollider
                                // and a disabled SpriteRenderer, and its child "GIFImage" holds
                                // the UI Image that PGif draws on.
                                string id3d = Guid.NewGuid().ToString("N");
                                GameObject obj = new GameObject(objName);

                                obj.transform.SetParent(gameObject.transform, false);
                                obj.transform.localScale = new Vector3(1, 1, 1);

                                BoxCollider boxCollider = obj.AddComponent<BoxCollider>();

                                SpriteRenderer sr = obj.AddComponent<SpriteRenderer>();
                                sr.enabled = false;

                                GameObject image_root = new GameObject("GIFImage");
                                image_root.transform.SetParent(obj.transform, false);
                                image_root.AddComponent<RectTransform>();
                                Image image = image_root.AddComponent<Image>();
                                image.enabled = false;
                                TaskCompletionSource<bool> downloading = new TaskCompletionSource<bool>();
                                GifManager gif3d = image_root.AddComponent<GifManager>();

                                PGif.iPlayGif(content, image, id3d);
                                PGif.iGetPlayer(id3d).SetOnFirstFrameCallback((FirstGifFrame firstFrame) =>
                                {
                                    image.enabled = true;
                                    // The first frame multiplies the image root's scale by 0.01
                                    // and sizes its RectTransform to the frame's pixel size, e.g.
                                    // a 200x100 GIF becomes 2 by 1 units relative to obj.
                                    image_root.transform.localScale *= 0.01f;
                                    image_root.GetComponent<RectTransform>().sizeDelta = new Vector2(firstFrame.width, firstFrame.height);
                                    sr.sprite = firstFrame.gifTexture.GetSprite();
                                    // The first frame's sprite is put on the hidden
                                    // SpriteRenderer, and its world bounds divided by obj's lossy
                                    // scale become the collider's local size; with bounds of 2 x 1
                                    // and a lossy scale of 0.5 the collider is 4 x 2.
                                    boxCollider.size = new Vector3(sr.bounds.size.x / obj.transform.lossyScale.x, sr.bounds.size.y / obj.transform.lossyScale.y, sr.bounds.size.z / obj.transform.lossyScale.z);

                                    gif3d.SetUp(id3d);
                                    if (objectData.typeAttr["clips"] != null)
                                    {
                                        gif3d.Review(id3d, (JArray)objectData.typeAttr["clips"]);
                                    }
                                    PGif.iGetPlayer(id3d).SetOnFirstFrameCallback((FirstGifFrame _) => { });
                                    downloading.SetResult(true);
                                }, () =>
                                {
                                    downloading.SetResult(false);
                                });

                                PGif.iGetPlayer(id3d).SetOnDecodeCompleteCallback((DecodedResult onDecodeComplete) =>
                                {
                                    gif3d.isDecodeDown = true;
                                    PGif.iGetPlayer(id3d).SetOnDecodeCompleteCallback((DecodedResult _) => { });
                                });

                                if (await downloading.Task == false)
                                {
                                    LogFile.Instance.WriteLog("Error(3) : " + objectData.resourceData.res_id, true);
                                    throw new Exception("gif load failed");
                                }
                                break;
                            }
                    }
                    break;
                }
            default:
                throw new Exception("unkown image type");
        }
    }

    /// <summary>
    /// Builds an input field's visual from a downloaded image: bmp goes through BMPDecoder and
    /// every other sub_type through LoadImage, with no sub_type check before the download.
    /// Placement matches Pharse_Image, except that 3D sprites get no transparency settings and the
    /// "transparent" key is neither read nor written.
    /// </summary>
    private async Task Pharse_Inputfield(GameObject gameObject, ObjectData objectData)
    {
        string content = objectData.resourceData.res_url;
        string subType = objectData.resourceData.sub_type.ToLower();
        string objType = objectData.generalAttr.obj_type;
        string path = Downloader.GetCacheFilesLocation() + Downloader.UrlToCacheFileName(content);
        await Downloader.Instance.DownloadFileAsync(content, path);
        byte[] bytes = await FileTools.ReadFile(path);
        // Same placeholder texture as in Pharse_Image; it is resized or replaced before use.
        Texture2D texture = new Texture2D(2, 2);
        if (subType == "bmp")
        {
            try
            {
                BMPDecoder bmpDecoder = new BMPDecoder();
                texture = bmpDecoder.Decode(bytes);
                switch (objType)
                {
                    case "2d":
                        {
                            RawImage rawImg = gameObject.AddComponent<RawImage>();
                            rawImg.texture = texture;

                            foreach (ObjectData.RectTransformAttr rect_transform in objectData.transformAttr.rect_transform)
                            {
                                if (rect_transform.size_delta == "-1,-1")
                                {
                                    rect_transform.size_delta = texture.width.ToString() + "," + texture.height.ToString();
                                }
                            }
                            break;
                        }
                    case "3d":
                        {
                            SpriteRenderer spr = gameObject.AddComponent<SpriteRenderer>();
                            spr.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                            spr.material = new Material(Shader.Find("Garmetor/DoubleFace"));
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                if (FileTools.IsFileExist(path))
                {
                    System.IO.File.Delete(path);
                }
                throw new Exception("BMPDecoder load failed");
            }
        }
        else if (texture.LoadImage(bytes))
        {
            switch (objType)
            {
                case "2d":
                    {
                        RawImage rawImg = gameObject.AddComponent<RawImage>();
                        rawImg.texture = texture;

                        foreach (ObjectData.RectTransformAttr rect_transform in objectData.transformAttr.rect_transform)
                        {
                            if (rect_transform.size_delta == "-1,-1")
                            {
                                rect_transform.size_delta = texture.width.ToString() + "," + texture.height.ToString();
                            }
                        }
                        break;
                    }
                case "3d":
                    {
                        SpriteRenderer spr = gameObject.AddComponent<SpriteRenderer>();
                        spr.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                        spr.material = new Material(Shader.Find("Garmetor/DoubleFace"));
                        break;
                    }
            }
        }
        else
        {
            // Undecodable bytes remove the cached file and throw, as in Pharse_Image.
            if (FileTools.IsFileExist(path))
            {
                System.IO.File.Delete(path);
            }
            throw new Exception("imageBytes load failed");
        }
    }

    /// <summary>
    /// Loads a GLB model for sub_type glb, gltf_sketchfab or gltf_poly and, once it arrives,
    /// attaches animation and material handling; other sub_types throw. recenter is true only for
    /// gltf_poly and is passed on to LoadGLTF.
    /// </summary>
    private async Task Pharse_Model(GameObject gameObject, ObjectData objectData)
    {
        bool recenter = objectData.resourceData.sub_type.ToLower() == "gltf_poly";

        string subType = objectData.resourceData.sub_type.ToLower();
        switch (subType)
        {
            case "glb":
            case "gltf_sketchfab":
            case "gltf_poly":
                {
                    string path = Downloader.GetCacheFilesLocation() + Downloader.UrlToCacheFileName(objectData.resourceData.res_url);
                    await Downloader.Instance.DownloadFileAsync(objectData.resourceData.res_url, path);
                    // The downloaded file is renamed to end in ".glb" only when no such file
                    // exists, since File.Move throws when the target is already there; if it does
                    // exist, that earlier ".glb" file is the one loaded.
                    if (!FileTools.IsFileExist(path + ".glb"))
                    {
                        System.IO.File.Move(path, path + ".glb");
                    }

                    // The callback gets either the loaded object or null with an error message; a
                    // null object is only logged as "Error(1)" and does not make this method
                    // throw.
                    await GLTFComponent.LoadGLTF(objectData.resourceData.res_id, path + ".glb", recenter, false, async (GameObject callbackObj, string errorMsg) =>
                    {
                        if (callbackObj == null)
                        {
                            LogFile.Instance.WriteLog("Error(1) : " + errorMsg, true);
                        }
                        else
                        {
                            // The loaded object is parented first, so animation setup, shader
                            // fixes and material collection below act on gameObject with the model
                            // already under it.
                            callbackObj.transform.SetParent(gameObject.transform, false);
                            AnimationJsonPhraser.SetUp(gameObject, objectData.animationAttr);

                            // At most one fix runs, checked in this order: online resource, Poly
                            // model, Sketchfab model.
                            if (OnlineResourceFix.IsOnlineResourece(objectData))
                            {
                                OnlineResourceFix.OnlineResoureceMaterialReplace(gameObject, objectData.resourceData.default_shader_name);
                            }
                            else if (PolyFix.IsPolyModel(objectData))
                            {
                                PolyFix.PolyShaderFixed(gameObject);
                            }
                            else if (SketchfabFix.IsSketchfabModel(objectData))
                            {
                                SketchfabFix.SketchfabFixed(gameObject);
                            }

                            // ValvovexMaterial is added only when materials is non-empty and its
                            // first entry has no "material_idx" key.
                            if (objectData.materialAttr.materials.Count > 0 && objectData.materialAttr.materials[0]["material_idx"] == null && objectData.materialAttr.materials.Count > 0)
                            { 
                                gameObject.AddComponent<ValvovexMaterial>().Review(gameObject, objectData.materialAttr.materials);
                            }

                            // MaterialManager is set up on first use; if SetUp leaves isInit
                            // false, material collection is skipped for this model.
                            if (!MaterialManager.Instance.isInit)
                            {
                                await MaterialManager.Instance.SetUp();
                            }
                            if (MaterialManager.Instance.isInit)
                            {
                                await MaterialManager.Instance.CollectMaterial(gameObject, objectData.materialAttr.materials);
                            }
                        }
                    }, null, false);
                    break;
                }
            default:
                throw new Exception("unkown image type");
        }
    }

    /// <summary>
    /// Builds a text object: 2D text goes straight onto gameObject, while 3D text is drawn on a GLB
    /// model downloaded from res_url. Missing typeAttr keys fall back to content "Text", colour
    /// "1,1,1,1", back colour "1,1,1,0", margin and radious 0 and anchor type 3.
    /// </summary>
    private async Task Pharse_Text(GameObject gameObject, ObjectData objectData)
    {
        string obj_type = objectData.generalAttr.obj_type;
        // content passes through UnicodeToString before use; the "Text" default does not.
        string content = objectData.typeAttr["content"] == null ? "Text" : objectData.typeAttr["content"].ToString().UnicodeToString();
        string colorStr = objectData.typeAttr["color"] == null ? "1,1,1,1" : objectData.typeAttr["color"].ToString();
        string backColorStr = objectData.typeAttr["back_color"] == null ? "1,1,1,0" : objectData.typeAttr["back_color"].ToString();
        float margin = objectData.typeAttr["margin"] == null ? 0 : (float)objectData.typeAttr["margin"];
        float radious = objectData.typeAttr["radious"] == null ? 0 : (float)objectData.typeAttr["radious"];
        int anchorType = objectData.typeAttr["anchor_type"] == null ? 3 : (int)objectData.typeAttr["anchor_type"];


        // An obj_type other than "2d" or "3d" adds nothing.
        if (obj_type == "2d")
        {
            TextObj textObj = gameObject.AddComponent<TextObj>();
            textObj.SetUp2D(content, colorStr, backColorStr, margin, radious, anchorType);
        }
        else if (obj_type == "3d")
        {
            // Same download, rename-once and load sequence as Pharse_Model with recenter off; the
            // TextObj goes on the loaded object, not on gameObject.
            string path = Downloader.GetCacheFilesLocation() + Downloader.UrlToCacheFileName(objectData.resourceData.res_url);
            await Downloader.Instance.DownloadFileAsync(objectData.resourceData.res_url, path);
            if (!FileTools.IsFileExist(path + ".glb"))
            {
                System.IO.File.Move(path, path + ".glb");
            }
            await GLTFComponent.LoadGLTF(objectData.resourceData.res_id, path + ".glb", false, false, (GameObject callbackObj, string errorMsg) =>
            {
                if (callbackObj == null)
                {
                    LogFile.Instance.WriteLog("Error(1) : " + errorMsg, true);
                }
                else
                {
                    callbackObj.transform.SetParent(gameObject.transform, false);
                    TextObj textObj = callbackObj.AddComponent<TextObj>();
                    textObj.SetUp3D(content, colorStr, backColorStr, margin, radious, anchorType);
                }
            }, null, false);
        }
    }

    /// <summary>
    /// Builds a light from a GLB marker model downloaded from res_url plus a directional Light on
    /// gameObject, with LightObj.Review applied last using typeAttr.
    /// </summary>
    private async Task Pharse_Light(GameObject gameObject, ObjectData objectData)
    {
        string path = Downloader.GetCacheFilesLocation() + Downloader.UrlToCacheFileName(objectData.resourceData.res_url);
        await Downloader.Instance.DownloadFileAsync(objectData.resourceData.res_url, path);
        if (!FileTools.IsFileExist(path + ".glb"))
        {
            System.IO.File.Move(path, path + ".glb");
        }

        await GLTFComponent.LoadGLTF(objectData.resourceData.res_id, path + ".glb", false, false, (GameObject callbackObj, string errorMsg) =>
        {
            if (callbackObj == null)
            {
                LogFile.Instance.WriteLog("Error(1) : " + errorMsg, true);
            }
            else
            {
                callbackObj.transform.SetParent(gameObject.transform, false);
                // The marker is shrunk to 0.3 and moved 0.1 back along local z, and shadow casting
                // is turned off on the first MeshRenderer found in it.
                callbackObj.transform.localScale = new Vector3(0.3f, 0.3f, 0.3f);
                callbackObj.transform.localPosition = new Vector3(0, 0, -0.1f);
                callbackObj.GetComponentInChildren<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

                // The Light starts white, intensity 1, directional, vertex-lit, with soft
                // full-strength shadows; LightObj.Review runs after these values are set and
                // receives the whole typeAttr.
                Light lightComp = gameObject.AddComponent<Light>();
                lightComp.color = Color.white;
                lightComp.intensity = 1.0f;
                lightComp.type = LightType.Directional;
                lightComp.renderMode = LightRenderMode.ForceVertex;
                lightComp.shadows = LightShadows.Soft;
                lightComp.shadowStrength = 1.0f;

                LightObj lightObj = gameObject.AddComponent<LightObj>();
                lightObj.Review(objectData.typeAttr);
            }
        }, null, false);
    }

    /// <summary>
    /// Builds a clickable object whose look depends on sub_type: "txt" gives a TextObj, "button" a
    /// background texture with a label, static image types an image, and "gif" an animated GIF.
    /// Text settings are read with the same defaults as Pharse_Text before the switch, even for
    /// sub_types that never use them.
    /// </summary>
    private async Task Pharse_Button(GameObject gameObject, ObjectData objectData)
    {
        string path = Downloader.GetCacheFilesLocation() + Downloader.UrlToCacheFileName(objectData.resourceData.res_url);
        // Unlike the other builders, sub_type is not lower-cased here, so "PNG" does not match
        // "png" and falls to the throwing default.
        string subType = objectData.resourceData.sub_type;
        string objType = objectData.generalAttr.obj_type;
        string objName = objectData.resourceData.res_name;
        string content = objectData.typeAttr["content"] != null ? objectData.typeAttr["content"].ToString().UnicodeToString() : "Text";
        string colorStr = objectData.typeAttr["color"] != null ? objectData.typeAttr["color"].ToString() : "1,1,1,1";
        string backColorStr = objectData.typeAttr["back_color"] != null ? objectData.typeAttr["back_color"].ToString() : "1,1,1,0";
        float margin = objectData.typeAttr["margin"] != null ? (float)objectData.typeAttr["margin"] : 0;
        float radious = objectData.typeAttr["radious"] != null ? (float)objectData.typeAttr["radious"] : 0;
        int anchorType = objectData.typeAttr["anchor_type"] != null ? (int)objectData.typeAttr["anchor_type"] : 3;
        switch (subType)
        {
            case "txt":
                {
                    // 2D text gets a Button on gameObject itself, with no download; 3D text loads
                    // a GLB from res_url and puts both the TextObj and the Button on the loaded
                    // object.
                    if (objType == "2d")
                    {
                        TextObj textObj = gameObject.AddComponent<TextObj>();
                        textObj.SetUp2D(content, colorStr, backColorStr, margin, radious, anchorType);
                        gameObject.AddComponent<Button>();
                    }
                    else if (objType == "3d")
                    {
                        await Downloader.Instance.DownloadFileAsync(objectData.resourceData.res_url, path);
                        if (!FileTools.IsFileExist(path + ".glb"))
                        {
                            System.IO.File.Move(path, path + ".glb");
                        }
                        await GLTFComponent.LoadGLTF(objectData.resourceData.res_id, path + ".glb", false, false, (GameObject callbackObj, string errorMsg) =>
                        {
                            if (callbackObj == null)
                            {
                                LogFile.Instance.WriteLog("Error(1) : " + errorMsg, true);
                            }
                            else
                            {
                                callbackObj.transform.SetParent(gameObject.transform, false);
                                TextObj textObj = callbackObj.AddComponent<TextObj>();
                                textObj.SetUp3D(content, colorStr, backColorStr, margin, radious, anchorType);
                                callbackObj.AddComponent<Button>();
                            }
                        }, null, false);
                    }

                    break;
                }
            // The "button" sub_type downloads a background texture; if LoadImage cannot read it,
            // nothing is added and no exception is thrown.
            case "button":
                {
                    await Downloader.Instance.DownloadFileAsync(objectData.resourceData.res_url, path);
                    var bytes = await FileTools.ReadFile(path);
                    Texture2D texture = new Texture2D(2, 2);

                    if (texture.LoadImage(bytes))
                    {
                        // The default content "Text" becomes "OK", and a typeAttr content that is
                        // literally "Text" is changed too.
                        if (content == "Text")
                        {
                            content = "OK";
                        }
                        switch (objType)
                        {
                            case "2d":
                                {
                                    // The 2D background child stretches over its parent with
                                    // anchors from (0,0) to (1,1) and a zero sizeDelta;
                                    // ButtonObj.content is later pointed at the label's Text.
                                    GameObject background = new GameObject("Background");
                                    background.transform.SetParent(gameObject.transform, false);
                                    RectTransform rt = background.AddComponent<RectTransform>();
                                    rt.anchorMin = Vector2.zero;
                                    rt.anchorMax = Vector2.one;
                                    rt.sizeDelta = Vector2.zero;
                                    ButtonObj buttonObj = background.AddComponent<ButtonObj>();
                                    RawImage img = background.AddComponent<RawImage>();
                                    img.texture = texture;
                                    img.color = Color.white;
                                    Button button = background.AddComponent<Button>();

                                    // The label also stretches over the background, uses the ARIAL
                                    // font from Resources and fits its font size to the area; its
                                    // local transform is reset after parenting.
                                    GameObject textObj = new GameObject("Text");
                                    rt = textObj.AddComponent<RectTransform>();
                                    rt.anchorMin = Vector2.zero;
                                    rt.anchorMax = Vector2.one;
                                    Text text = textObj.AddComponent<Text>();
                                    buttonObj.content = text;
                                    text.text = content;
                                    text.font = Resources.Load("Font/ARIAL") as Font;
                                    text.color = Color.white;
                                    text.alignment = TextAnchor.MiddleCenter;
                                    text.resizeTextForBestFit = true;
                                    textObj.transform.SetParent(background.transform, false);
                                    rt.localPosition = Vector3.zero;
                                    rt.localRotation = Quaternion.Euler(Vector3.zero);
                                    rt.localScale = Vector3.one;
                                    break;
                                }
                            case "3d":
                                {
                                    // The 3D button is laid out at 690 by 150 with 0.01 scale,
                                    // i.e. 6.9 by 1.5 units under gameObject; SetNativeSize runs
                                    // first, but the sizeDelta set after it replaces its result.
                                    Sprite sp = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                                    GameObject background = new GameObject("Background");
                                    background.transform.SetParent(gameObject.transform, false);
                                    Image img = background.AddComponent<Image>();
                                    img.sprite = sp;
                                    img.SetNativeSize();
                                    Button button = background.AddComponent<Button>();
                                    img.rectTransform.localPosition = Vector3.zero;
                                    img.rectTransform.localScale = Vector3.one * 0.01f;
                                    img.rectTransform.sizeDelta = new Vector3(690, 150, 0);

                                    // A cube primitive scaled 690 x 150 x 0 in the background's
                                    // space gives the button a flat collider matching the image,
                                    // and its MeshRenderer is turned off so the cube is not drawn.
                                    GameObject collider = GameObject.CreatePrimitive(PrimitiveType.Cube);
                                    collider.transform.SetParent(background.transform, false);
                                    collider.transform.localScale = Vector3.one;
                                    BoxCollider boxCollider = collider.AddComponent<BoxCollider>();
                                    collider.GetComponent<MeshRenderer>().enabled = false;
                                    collider.transform.localScale = new Vector3(690, 150, 0);

                                    GameObject textObj = new GameObject("Text");
                                    textObj.transform.SetParent(background.transform, false);
                                    textObj.transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.Euler(Vector3.zero));
                                    textObj.transform.localScale = Vector3.one;
                                    Text text = textObj.AddComponent<Text>();
                                    // The 3D label uses the same 690 by 150 area at font size 80,
                                    // centred, and is linked to ButtonObj once it exists.
                                    text.rectTransform.sizeDelta = new Vector3(690, 150, 0);
                                    text.rectTransform.localScale = Vector3.one;
                                    text.fontSize = 80;
                                    text.font = Resources.Load("Font/ARIAL") as Font;
                                    text.text = content;
                                    text.color = Color.white;
                                    text.alignment = TextAnchor.MiddleCenter;

                                    background.AddComponent<ButtonObj>().content = text;

                                    break;
                                }
                        }
                    }
                    break;
                }
            // Static image buttons follow Pharse_Image's decoding and "-1,-1" size fill, add a
            // RectTransform first in 2D and a Button in both modes, and set no transparency in 3D.
            case "jfif":
            case "jpg":
            case "jpeg":
            case "bmp":
            case "png":
                {
                    await Downloader.Instance.DownloadFileAsync(objectData.resourceData.res_url, path);
                    var bytes = await FileTools.ReadFile(path);
                    Texture2D texture = new Texture2D(2, 2);
                    if (subType == "bmp")
                    {
                        try
                        {
                            BMPDecoder bmpDecoder = new BMPDecoder();
                            texture = bmpDecoder.Decode(bytes);
                            switch (objType)
                            {
                                case "2d":
                                    {
                                        // Adding a RectTransform to a GameObject with a plain
                                        // Transform replaces that Transform, so the object can be
                                        // laid out as UI.
                                        gameObject.AddComponent<RectTransform>();
                                        RawImage rawImg = gameObject.AddComponent<RawImage>();
                                        rawImg.texture = texture;
                                        foreach (ObjectData.RectTransformAttr rect_transform in objectData.transformAttr.rect_transform)
                                        {
                                            if (rect_transform.size_delta == "-1,-1")
                                            {
                                                rect_transform.size_delta = texture.width.ToString() + "," + texture.height.ToString();
                                            }
                                        }
                                        Button button = gameObject.AddComponent<Button>();
                                        break;
                                    }
                                case "3d":
                                    {
                                        Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                                        Material material = new Material(Shader.Find("Garmetor/DoubleFace"));
                                        SpriteRenderer spr = gameObject.AddComponent<SpriteRenderer>();
                                        spr.sprite = sprite;
                                        spr.material = material;
                                        Button button = gameObject.AddComponent<Button>();
                                        break;
                                    }
                            }
                        }
                        catch (Exception ex)
                        {
                            if (FileTools.IsFileExist(path))
                            {
                                System.IO.File.Delete(path);
                            }
                            throw new Exception("BMPDecoder load failed");
                        }
                    }
                    else if (texture.LoadImage(bytes))
                    {
                        switch (objType)
                        {
                            case "2d":
                                {
                                    gameObject.AddComponent<RectTransform>();
                                    RawImage rawImg = gameObject.AddComponent<RawImage>();
                                    rawImg.texture = texture;
                                    foreach (ObjectData.RectTransformAttr rect_transform in objectData.transformAttr.rect_transform)
                                    {
                                        if (rect_transform.size_delta == "-1,-1")
                                        {
                                            rect_transform.size_delta = texture.width.ToString() + "," + texture.height.ToString();
                                        }
                                    }
                                    Button button = gameObject.AddComponent<Button>();
                                    break;
                                }
                            case "3d":
                                {
                                    Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                                    Material material = new Material(Shader.Find("Garmetor/DoubleFace"));
                                    SpriteRenderer spr = gameObject.AddComponent<SpriteRenderer>();
                                    spr.sprite = sprite;
                                    spr.material = material;
                                    Button button = gameObject.AddComponent<Button>();
                                    break;
                                }
                        }
                    }
                    else
                    {
                        if (FileTools.IsFileExist(path))
                        {
                            System.IO.File.Delete(path);
                        }
                        throw new Exception("imageBytes load failed");
                    }
                    break;
                }
            // GIF buttons reuse Pharse_Image's GIF setup, except that nothing awaits the first
            // frame, 2D size_delta is not filled, and the failure handler logs and throws from
            // inside the player's callback rather than from this method.
            case "gif":
                {
                    string content_url = objectData.resourceData.res_url;
                    switch (objType)
                    {
                        case "2d":
                            {
                                string id2d = Guid.NewGuid().ToString();
                                GifManager gif2d = gameObject.AddComponent<GifManager>();
                                RawImage rawImg = gameObject.AddComponent<RawImage>();
                                rawImg.enabled = false;
                                PGif.iPlayGif(content_url, rawImg, id2d);
                                // As in Pharse_Image, the handler removes itself after the first
                                // frame, and clips from typeAttr are applied only once that frame
                                // has arrived.
                                PGif.iGetPlayer(id2d).SetOnFirstFrameCallback((FirstGifFrame firstFrame) =>
                                {
                                    rawImg.enabled = true;
                                    gif2d.SetUp(id2d);
                                    if (objectData.typeAttr["clips"] != null)
                                    {
                                        gif2d.Review(id2d, (JArray)objectData.typeAttr["clips"]);
                                    }
                                    PGif.iGetPlayer(id2d).SetOnFirstFrameCallback((FirstGifFrame _) => { });
                                }, () =>
                                {
                                    LogFile.Instance.WriteLog("Error(3) : " + objectData.resourceData.res_id, true);
                                    throw new Exception("gif load failed");
                                });

                                PGif.iGetPlayer(id2d).SetOnDecodeCompleteCallback((DecodedResult onDecodeComplete) =>
                                {
                                    gif2d.isDecodeDown = true;
                                    PGif.iGetPlayer(id2d).SetOnDecodeCompleteCallback((DecodedResult _) => { });
                                });
                                break;
                            }
                        case "3d":
                            {
                                string id3d = Guid.NewGuid().ToString("N");
                                GameObject obj = new GameObject(objName);

                                obj.transform.SetParent(gameObject.transform, false);
                                obj.transform.localScale = new Vector3(1, 1, 1);

                                SpriteRenderer sr = obj.AddComponent<SpriteRenderer>();
                                sr.enabled = false;

                                BoxCollider boxCollider = obj.AddComponent<BoxCollider>();

                                GameObject image_root = new GameObject("GIFImage");
                                image_root.transform.SetParent(obj.transform, false);
                                image_root.AddComponent<RectTransform>();
                                Image image = image_root.AddComponent<Image>();
                                image.enabled = false;
                                GifManager gif3d = image_root.AddComponent<GifManager>();
                                PGif.iPlayGif(content_url, image, id3d);

                                PGif.iGetPlayer(id3d).SetOnFirstFrameCallback((FirstGifFrame firstFrame) =>
                                {
                                    image.enabled = true;
                                    image_root.transform.localScale *= 0.01f;
                                    image_root.GetComponent<RectTransform>().sizeDelta = new Vector2(firstFrame.width, firstFrame.height);
                                    sr.sprite = firstFrame.gifTexture.GetSprite();
                                    boxCollider.size = new Vector3(sr.bounds.size.x / obj.transform.lossyScale.x, sr.bounds.size.y / obj.transform.lossyScale.y, sr.bounds.size.z / obj.transform.lossyScale.z);

                                    gif3d.SetUp(id3d);
                                    if (objectData.typeAttr["clips"] != null)
                                    {
                                        gif3d.Review(id3d, (JArray)objectData.typeAttr["clips"]);
                                    }
                                    PGif.iGetPlayer(id3d).SetOnFirstFrameCallback((FirstGifFrame _) => { });
                                }, () =>
                                {
                                    LogFile.Instance.WriteLog("Error(3) : " + objectData.resourceData.res_id, true);
                                    throw new Exception("gif load failed");
                                });

                                PGif.iGetPlayer(id3d).SetOnDecodeCompleteCallback((DecodedResult onDecodeComplete) =>
                                {
                                    gif3d.isDecodeDown = true;
                                    PGif.iGetPlayer(id3d).SetOnDecodeCompleteCallback((DecodedResult _) => { });
                                });
                                break;
                            }
                    }
                    break;
                }
            default:
                throw new Exception("unkown image type");
        }
    }

    /// <summary>
    /// Builds an audio object from a downloaded file: mp3 and mp4 decode through MP3Helper, ogg and
    /// wav load through UnityWebRequestMultimedia, and anything else is read as raw sample data.
    /// Each path that yields a clip adds a MusicPlayer and a sprite from Image/AudioObj with the
    /// DoubleFace shader. volume defaults to 1 and is_loop to true.
    /// </summary>
    private async Task Pharse_Audio(GameObject gameObject, ObjectData objectData)
    {
        string subType = objectData.resourceData.sub_type.ToLower();
        float volume = objectData.typeAttr["volume"] != null ? (float)objectData.typeAttr["volume"] : 1;
        bool is_loop = objectData.typeAttr["is_loop"] != null ? (bool)objectData.typeAttr["is_loop"] : true;
        // Sub_types other than mp3, mp4, ogg and wav leave the type as UNKNOWN, which sends them
        // to the raw-sample branch.
        AudioType audioType = AudioType.UNKNOWN;
        switch (subType)
        {
            case "mp3":
            case "mp4":
                {
                    audioType = AudioType.MPEG;
                    break;
                }
            case "ogg":
                {
                    audioType = AudioType.OGGVORBIS;
                    break;
                }
            case "wav":
                {
                    audioType = AudioType.WAV;
                    break;
                }
        }

        string path = Downloader.GetCacheFilesLocation() + Downloader.UrlToCacheFileName(objectData.resourceData.res_url);
        await Downloader.Instance.DownloadFileAsync(objectData.resourceData.res_url, path);
        if (audioType == AudioType.MPEG)
        {
            TaskCompletionSource<AudioClip> decodeing = new TaskCompletionSource<AudioClip>();
            // EncodeTOWAV reports through a callback; the TaskCompletionSource lets this method
            // await the resulting clip, which may be null.
            MP3Helper.Instance.EncodeTOWAV(path, (AudioClip outputAudio) =>
            {
                decodeing.SetResult(outputAudio);
            });

            AudioClip audioClip = await decodeing.Task;

            if (audioClip != null)
            {
                MusicPlayer musicPlayer = gameObject.AddComponent<MusicPlayer>();
                Texture2D texture = Resources.Load("Image/AudioObj") as Texture2D;
                Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                SpriteRenderer spr = gameObject.AddComponent<SpriteRenderer>();
                spr.sprite = sprite;
                Material material = new Material(Shader.Find("Garmetor/DoubleFace"));
                spr.material = material;
                // Clips are named after the audio type in upper case, e.g. "MPEG", "WAV",
                // "OGGVORBIS" or "UNKNOWN".
                audioClip.name = audioType.ToString().ToUpper();
                musicPlayer.SetUp(gameObject, audioType, audioClip, audioClip.length, volume, is_loop);
            }
            else
            {
                // If MP3Helper returned no clip, Music.Load is tried on the same cached file
                // instead.
                if (!string.IsNullOrEmpty(path))
                {
                    MusicPlayer musicPlayer = gameObject.AddComponent<MusicPlayer>();
                    Texture2D texture = Resources.Load("Image/AudioObj") as Texture2D;
                    Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                    SpriteRenderer spr = gameObject.AddComponent<SpriteRenderer>();
                    spr.sprite = sprite;
                    Material material = new Material(Shader.Find("Garmetor/DoubleFace"));
                    spr.material = material;
                    AudioClip audioClip2 = Music.Load(audioType, null, path);
                    audioClip2.name = audioType.ToString().ToUpper();
                    musicPlayer.SetUp(gameObject, audioType, audioClip2, audioClip2.length, volume, is_loop);
                }
            }
        }
        else
        {
            // audioClip is assigned on both branches below before the shared setup reads it.
            AudioClip audioClip;
            // ogg and wav are decoded by Unity. Every other non-MPEG type is read here as raw samples.
            if (audioType == AudioType.OGGVORBIS || audioType == AudioType.WAV)
            {
                using (UnityEngine.Networking.UnityWebRequest request = UnityEngine.Networking.UnityWebRequestMultimedia.GetAudioClip("file://" + path, audioType))
                {
                    TaskCompletionSource<bool> loading = new TaskCompletionSource<bool>();
                    // The completed event is bridged to a task so the method can await the request
                    // without a coroutine, and TrySetResult tolerates a second call.
                    request.SendWebRequest().completed += (AsyncOperation _) => loading.TrySetResult(true);
                    await loading.Task;
                    audioClip = UnityEngine.Networking.DownloadHandlerAudioClip.GetContent(request);
                }
            }
            else
            {
                var bytes = await FileTools.ReadFile(path);

                // 將音訊數據轉換為 float 陣列
                float[] samples = new float[bytes.Length / 2];
                // Each pair of bytes is a little-endian signed 16-bit sample, so an odd trailing
                // byte is dropped. Example: bytes 0x34, 0x12 give 0x1234 = 4660, stored as 4660 /
                // 32768 ≈ 0.142; -32768 maps to exactly -1.
                for (int i = 0; i < samples.Length; i++)
                {
                    // 將兩個 byte 轉換為一個 short
                    short sample = (short)(bytes[i * 2 + 1] << 8 | bytes[i * 2]);
                    // 正規化到 -1 到 1 的範圍
                    samples[i] = sample / 32768f;
                }

                // 創建 AudioClip
                audioClip = AudioClip.Create("AudioClip", samples.Length, 1, 44100, false);
                // The clip is mono at 44100 Hz and not streamed, so its length in seconds is
                // samples / 44100, e.g. 88200 bytes give 44100 samples and one second.
                audioClip.SetData(samples, 0);
            }

            // A clip was created or loaded above, so this branch always runs.
            if (audioClip != null)
            {
                // Same visual and MusicPlayer setup as the MPEG branch.
                MusicPlayer musicPlayer = gameObject.AddComponent<MusicPlayer>();
                Texture2D texture = Resources.Load("Image/AudioObj") as Texture2D;
                Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                SpriteRenderer spr = gameObject.AddComponent<SpriteRenderer>();
                spr.sprite = sprite;
                Material material = new Material(Shader.Find("Garmetor/DoubleFace"));
                spr.material = material;
                audioClip.name = audioType.ToString().ToUpper();
                musicPlayer.SetUp(gameObject, audioType, audioClip, audioClip.length, volume, is_loop);
            }
        }
    }

    /// <summary>
    /// Adds a WebViewObj set up in 2D or 3D mode; url defaults to a fixed start page when typeAttr
    /// has no "url", and resolution to -1. Other obj_type values add nothing.
    /// </summary>
    private void Pharse_WebView(GameObject gameObject, ObjectData objectData)
    {
        string obj_type = objectData.generalAttr.obj_type;
        string url = objectData.typeAttr["url"] != null ? objectData.typeAttr["url"].ToString() : "https://www.start-page.example";
        float resolution = objectData.typeAttr["resolution"] != null ? (float)objectData.typeAttr["resolution"] : -1;

        if (obj_type == "2d")
        {
            WebViewObj webViewObj = gameObject.AddComponent<WebViewObj>();
            webViewObj.SetUp2D(url, resolution);
        }
        else if (obj_type == "3d")
        {
            WebViewObj webViewObj = gameObject.AddComponent<WebViewObj>();
            webViewObj.SetUp3D(url, resolution);
        }
    }

    /// <summary>
    /// Builds a camera from a GLB marker downloaded from res_url, scaled to 0.01 under gameObject,
    /// plus a Camera component on gameObject itself.
    /// </summary>
    private async Task Pharse_Camera(GameObject gameObject, ObjectData objectData)
    {
        string path = Downloader.GetCacheFilesLocation() + Downloader.UrlToCacheFileName(objectData.resourceData.res_url);
        await Downloader.Instance.DownloadFileAsync(objectData.resourceData.res_url, path);

        if (!FileTools.IsFileExist(path + ".glb"))
        {
            System.IO.File.Move(path, path + ".glb");
        }

        await GLTFComponent.LoadGLTF(objectData.resourceData.res_id, path + ".glb", false, false, (GameObject callbackObj, string errorMsg) =>
        {
            if (callbackObj == null)
            {
                LogFile.Instance.WriteLog("Error(1) : " + errorMsg, true);
            }
            else
            {
                callbackObj.transform.SetParent(gameObject.transform, false);
                callbackObj.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
                callbackObj.GetComponentInChildren<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                Camera cameraComp = gameObject.AddComponent<Camera>();
                // "fov" is read without a null check, so typeAttr must carry it.
                cameraComp.fieldOfView = (float)objectData.typeAttr["fov"];
                // Depth -1 makes this camera render before cameras with a higher depth; the far
                // plane is 1000, culling mask 1 << 0 renders only layer 0, and clearing uses the
                // skybox.
                cameraComp.depth = -1f;
                cameraComp.farClipPlane = 1000f;
                cameraComp.cullingMask = 1 << 0;
                cameraComp.clearFlags = CameraClearFlags.Skybox;

                // Every renderer under gameObject, marker included, is shown only if
                // EngineStatus.currentViewAspect is ViewAspect.Third when the model loads; later
                // changes of view aspect are not applied here.
                Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>();
                foreach (Renderer renderer in renderers)
                {
                    renderer.enabled = EngineStatus.currentViewAspect == ViewAspect.Third;
                }
            }
        }, null, false);
    }

    /// <summary>
    /// Names gameObject after res_name and hands the whole typeAttr to a new BezierCurve's SetUp.
    /// </summary>
    private void Pharse_Curve(GameObject gameObject, ObjectData objectData)
    {
        string objName = objectData.resourceData.res_name;
        gameObject.name = objName;
        BezierCurve bezier = gameObject.AddComponent<BezierCurve>();
        bezier.SetUp(objectData.typeAttr);
    }

    /// <summary>
    /// Builds a module object when typeAttr has a "module" object and adds nothing without one. The
    /// ObjTag is checked again here, so a missing object also adds nothing.
    /// </summary>
    private void Pharse_Module(GameObject gameObject, ObjectData objectData)
    {
        if (!gameObject.GetComponent<ObjTag>().isMissing)
        {
            if (objectData.typeAttr["module"] != null)
            {
                // A module named "quiz" also gets a sprite from Image/quiz with an alpha-cutout
                // material; with _Cutoff at 0.75, pixels whose alpha is below 0.75 are not drawn.
                if (((JObject)objectData.typeAttr["module"])["name"].ToString() == "quiz")
                {
                    Texture2D texture = Resources.Load("Image/quiz") as Texture2D;
                    Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                    SpriteRenderer spr = gameObject.AddComponent<SpriteRenderer>();
                    spr.sprite = sprite;
                    Material material = new Material(Shader.Find("Unlit/Transparent Cutout"));
                    material.SetFloat("_Cutoff", 0.75f);
                    spr.material = material;
                }
                // Every module, quiz or not, is passed to ModuleBase.Review with its JObject.
                ModuleBase.Review(gameObject, (JObject)objectData.typeAttr["module"]);
            }
        }
    }

    /// <summary>
    /// A scene only renames gameObject to "scene" and adds no component.
    /// </summary>
    private void Pharse_Scene(GameObject gameObject, ObjectData objectData)
    {
        gameObject.name = "scene";
    }

    /// <summary>
    /// Builds the placeholder for a missing resource, a 2D missing-file image or a 3D missing-file
    /// box chosen by obj_type; other obj_types get nothing.
    /// </summary>
    private void Pharse_Missing(GameObject gameObject, ObjectData objectData)
    {
        string objType = objectData.generalAttr.obj_type;
        switch (objType)
        {
            case "2d":
                {
                    // The 2D placeholder takes the texture of a Sprite asset and fills "-1,-1"
                    // sizes from it, as the image builders do.
                    Texture2D texture = Resources.Load<Sprite>("Image/MissingFile/MissingFileImage").texture;
                    RawImage img = gameObject.AddComponent<RawImage>();
                    img.texture = texture;
                    foreach (ObjectData.RectTransformAttr rect_transform in objectData.transformAttr.rect_transform)
                    {
                        if (rect_transform.size_delta == "-1,-1")
                        {
                            rect_transform.size_delta = texture.width.ToString() + "," + texture.height.ToString();
                        }
                    }
                    break;
                }
            case "3d":
                {
                    // The 3D placeholder prefab is instantiated as a child and reset to the local
                    // origin.
                    GameObject missingFile = GameObject.Instantiate(Resources.Load<GameObject>("Model/MissingFile/MissingFileBox"));
                    missingFile.transform.SetParent(gameObject.transform, false);
                    missingFile.transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.Euler(0, 0, 0));
                    break;
                }
        }
    }
}
