/*
 * Builds, tears down and saves the editor's current scene, working through the shared static state
 * in EngineStatus and EngineObject. GenerateScene first creates the helper object for the scene
 * type (a target image for "ar", a ruler for "ar_slam", a hand for "hand"). It then loads the
 * Blockly logic XML and resolves each object's resource data. Each object is registered in the
 * hierarchy through the mediator, built by ObjFactory with progress reported, and finally
 * parented, with behaviours and bezier paths attached. SaveScene goes the other way: it uploads
 * the logic, writes component state back into each object's data, saves behaviours and beziers,
 * collects target ids and sums recorded memory into the scene size.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using Newtonsoft.Json.Linq;
using Garmetor.Data;
using Garmetor.Module;
using UBlockly.UGUI;
using Engine;

public class ProjectFactoryHelper
{
    /// <summary>
    /// Assigned only by Setup and used by GenerateObjects, so Setup must run before GenerateScene
    /// or the first object registration dereferences null.
    /// </summary>
    EditMediator mediator;

    /// <summary>
    /// Works on the passed project rather than EngineStatus and gathers the url of every object
    /// whose res_id is "WebView", grouped by scene. For two scenes where only the second holds one
    /// WebView, the result is {"scenes":[{"objs":[{"main_type":"webview","url":...}]}]}. A project
    /// with none gives {"scenes":[]}.
    /// </summary>
    public static JObject GetProjectAnalyticsData(ProjectData projectData)
    {
        JObject root = new JObject();
        JArray scene_infos = new JArray();

        foreach (var scene in projectData.scenes)
        {
            JObject scene_info = new JObject();
            JArray obj_infos = new JArray();

            foreach (var obj in scene.objs)
            {
                if (obj.res_id == "WebView")
                {
                    obj_infos.Add(new JObject()
                    {
                        ["main_type"] = "webview",
                        ["url"] = obj.typeAttr["url"].ToString()
                    });
                }
            }

            // Scenes without a WebView are left out entirely, so positions in the result array do
            // not match scene indices.
            if (obj_infos.Count > 0)
            {
                scene_info.Add("objs", obj_infos);
                scene_infos.Add(scene_info);
            }
        }

        root.Add("scenes", scene_infos);

        return root;
    }

    /// <summary>
    /// Stores the mediator that GenerateObjects uses to register objects in the hierarchy and bind
    /// them to their GameObjects.
    /// </summary>
    public void Setup(EditMediator _mediator)
    {
        mediator = _mediator;
    }

    /// <summary>
    /// OnGenerate receives the fraction of objects built so far, from above 0 up to 1. The helper
    /// object is created first, and the XML is awaited before any object is built. The type strings
    /// are distinct, so at most one helper is made.
    /// </summary>
    public async Task GenerateScene(Action<float> OnGenerate)
    {
        if (EngineStatus.currentSceneData.info.type == "ar")
        {
            await GenerateTarget();
        }

        if (EngineStatus.currentSceneData.info.type == "ar_slam")
        {
            GenerateRuler();
        }

        if (EngineStatus.currentSceneData.info.type == "hand")
        {
            GenerateHand();
        }

        await GenerateXML();
        await GenerateObjects(OnGenerate);
    }

    /// <summary>
    /// Destroys all three helper objects whatever the old type was, then creates only the one the
    /// current type needs; scene objects are left untouched.
    /// </summary>
    public async Task SwitchSceneType()
    {
        if (EngineObject.rulerGameObject != null)
        {
            UnityEngine.Object.Destroy(EngineObject.rulerGameObject);
        }

        if (EngineObject.handGameObject != null)
        {
            UnityEngine.Object.Destroy(EngineObject.handGameObject);
        }

        if (EngineObject.targetObj != null)
        {
            // The sprite and its texture were built at runtime from a downloaded image, so they
            // are destroyed explicitly along with its GameObject.
            Sprite oldSprite = EngineObject.targetObj.GetComponent<SpriteRenderer>().sprite;
            if (oldSprite != null) UnityEngine.Object.Destroy(oldSprite.texture);
            UnityEngine.Object.Destroy(EngineObject.targetObj.GetComponent<SpriteRenderer>().sprite);
            UnityEngine.Object.Destroy(EngineObject.targetObj);
        }

        if (EngineStatus.currentSceneData.info.type == "ar")
        {
            await GenerateTarget();
        }

        if (EngineStatus.currentSceneData.info.type == "ar_slam")
        {
            GenerateRuler();
        }

        if (EngineStatus.currentSceneData.info.type == "hand")
        {
            GenerateHand();
        }
    }

    /// <summary>
    /// EngineObject holds a single ruler, so any existing one is destroyed before its reference is
    /// replaced with the new object.
    /// </summary>
    void GenerateRuler()
    {
        if (EngineObject.rulerGameObject != null)
        {
            UnityEngine.Object.Destroy(EngineObject.rulerGameObject);
        }

        GameObject rulerGameObject = new GameObject("Ruler");
        SpriteRenderer renderer = rulerGameObject.AddComponent<SpriteRenderer>();
        renderer.sprite = Resources.Load<Sprite>("Image/ruler");
        renderer.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);

        rulerGameObject.transform.SetParent(EngineMain.Instance.transform);
        rulerGameObject.transform.localPosition = new Vector3(0.5f, 0.0f, 0.0f);
        // A 90 degree turn about x lays the sprite flat in the parent's horizontal plane; the
        // ruler sits 0.5 along the parent's local x.
        rulerGameObject.transform.localRotation = Quaternion.Euler(90.0f, 0.0f, 0.0f);
        rulerGameObject.transform.localScale = new Vector3(0.109f, 0.109f, 0.109f);

        EngineObject.rulerGameObject = rulerGameObject;
    }

    /// <summary>
    /// Same pattern as the ruler, but centred on the parent's origin at a tenth of unit scale.
    /// </summary>
    void GenerateHand()
    {
        if (EngineObject.handGameObject != null)
        {
            UnityEngine.Object.Destroy(EngineObject.handGameObject);
        }

        GameObject handGameObject = new GameObject("Hand");
        SpriteRenderer renderer = handGameObject.AddComponent<SpriteRenderer>();
        renderer.sprite = Resources.Load<Sprite>("Image/hand");
        renderer.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);

        handGameObject.transform.SetParent(EngineMain.Instance.transform);
        handGameObject.transform.localPosition = Vector3.zero;
        handGameObject.transform.localRotation = Quaternion.Euler(90.0f, 0.0f, 0.0f);
        handGameObject.transform.localScale = Vector3.one * 0.1f;

        EngineObject.handGameObject = handGameObject;
    }

    /// <summary>
    /// The old target's runtime texture and sprite are destroyed along with it, then a new target
    /// is built from the scene's first target id only. With no id, or an empty one, the scene ends
    /// up with no target object.
    /// </summary>
    public async Task GenerateTarget()
    {
        if (EngineObject.targetObj != null)
        {
            Sprite oldSprite = EngineObject.targetObj.GetComponent<SpriteRenderer>().sprite;
            if (oldSprite != null) UnityEngine.Object.Destroy(oldSprite.texture);
            UnityEngine.Object.Destroy(EngineObject.targetObj.GetComponent<SpriteRenderer>().sprite);
            UnityEngine.Object.Destroy(EngineObject.targetObj);
        }

        string target_id = EngineStatus.currentSceneData.target_ids.FirstOrDefault();

        if (!string.IsNullOrEmpty(target_id))
        {
            TargetData targetUnitData = DataStorage.Instance.TargetData.GetDataById(target_id) as TargetData;

            // The GameObject is created and stored in EngineObject.targetObj before the image
            // download is awaited, so code that runs during the await can already find and remove
            // it.
            GameObject targetGameObject = new GameObject("Target");
            SpriteRenderer spriteRenderer = targetGameObject.AddComponent<SpriteRenderer>();
            spriteRenderer.material = new Material(Shader.Find("Garmetor/EngineGizmo"));

            targetGameObject.transform.SetParent(EngineMain.Instance.gameObject.transform);
            targetGameObject.transform.localRotation = Quaternion.Euler(90.0f, 0.0f, 0.0f);
            // The target sits 0.01 below the parent's origin, just under objects placed at height
            // zero.
            targetGameObject.transform.localPosition = new Vector3(0.0f, -0.01f, 0.0f);
            EngineObject.targetObj = targetGameObject;

            if (!string.IsNullOrEmpty(targetUnitData.image_url))
            {
                // The cache path is the cache folder plus a file name derived from the URL, and
                // the same image is read back from it below.
                string fullName = Downloader.GetCacheFilesLocation() + Downloader.UrlToCacheFileName(targetUnitData.image_url);
                await Downloader.Instance.DownloadFileAsync(targetUnitData.image_url, fullName, false);

                byte[] image = await FileTools.ReadFile(fullName);
                // The 2x2 size is only a placeholder; LoadImage resizes the texture to the decoded
                // image.
                Texture2D texture2D = new Texture2D(2, 2);

                if (texture2D.LoadImage(image))
                {
                    // Unity's overloaded == reports a destroyed component as null, so if the
                    // target was removed during the awaits, the new texture is destroyed here
                    // rather than kept with no owner.
                    if (spriteRenderer == null) { UnityEngine.Object.Destroy(texture2D); return; }
                    // The sprite spans the whole texture with a centred pivot; its texture is what
                    // SwitchSceneType and GenerateTarget later destroy explicitly.
                    Sprite sprite = Sprite.Create(texture2D, new Rect(0.0f, 0.0f, texture2D.width, texture2D.height), new Vector2(0.5f, 0.5f));
                    spriteRenderer.sprite = sprite;
                }
                else
                {
                    // On a decode failure the target GameObject stays in place without a sprite,
                    // and only the unused texture is released.
                    LogFile.Instance.WriteLog("Error(2) : Texture Download Error", true);
                    UnityEngine.Object.Destroy(texture2D);
                }
            }
        }
    }

    /// <summary>
    /// Downloads and parses the scene's logic only when no parsed DOM is held yet, so a scene built
    /// a second time reuses its earlier logic.
    /// </summary>
    async Task GenerateXML()
    {
        try
        {
            if (EngineStatus.currentSceneData.blocklyXML != null) return;
            string xmlUrl = EngineStatus.currentSceneData.xml_url;

            if (!string.IsNullOrEmpty(xmlUrl))
            {
                string fullName = Downloader.GetCacheFilesLocation() + Downloader.UrlToCacheFileName(xmlUrl);
                await Downloader.Instance.DownloadFileAsync(xmlUrl, fullName, true);
                string xml = System.IO.File.ReadAllText(fullName);

                EngineStatus.currentSceneData.blocklyXML = UBlockly.Xml.TextToDom(xml);
            }
        }
        catch (Exception e)
        {
            // Any failure clears both the DOM and xml_url. With xml_url empty, SaveXML will upload
            // the logic under a new GUID key rather than reuse the old file name.
            LogFile.Instance.WriteLog("Error : Logic XML Load Error " + e.Message, true);
            EngineStatus.currentSceneData.blocklyXML = null;
            EngineStatus.currentSceneData.xml_url = "";
        }
    }

    async Task GenerateObjects(Action<float> OnGenerate)
    {
        // A flat snapshot of the user's resources, searched by res_id below to attach resource
        // data to each object.
        var resourceUnitDatas = new List<ResourceData>();
        DataStorage.Instance.UserResourceData.GetAllData().ForEach((item) =>
        {
            resourceUnitDatas.Add(item as ResourceData);
        });

        List<ObjectCatch> objectCatchs = new List<ObjectCatch>();

        // An empty "vr" scene is given a default camera at height 1.7 with a 60 degree field of
        // view, so even a new VR scene builds one object.
        if (EngineStatus.currentSceneData.objs.Count == 0 && EngineStatus.currentSceneData.info.type == "vr")
        {
            var obj = DataHelper.Instance.GetEmptyObjectData3D(DataStorage.Instance.UserResourceData.GetDataById("camera") as ResourceData, new Vector3(0f, 1.7f, 0f), Quaternion.Euler(Vector3.zero), Vector3.one, Vector3.zero);
            obj.typeAttr = new JObject()
            {
                ["fov"] = 60
            };
            EngineStatus.currentSceneData.objs.Add(obj);
        }

        // Counted after the default camera may have been added, so progress includes it.
        int objCount = EngineStatus.currentSceneData.objs.Count;
        int finishedObj = 0;
        
        if (EngineStatus.currentSceneData.objs.Count > 0)
        {
            foreach (var objectData in EngineStatus.currentSceneData.objs)
            {
                // These built-in ids are not looked up in the resource list. Instead, the fields
                // of the object's existing resourceData are overwritten in place.
                if (objectData.res_id == "point_card")
                {
                    objectData.resourceData.res_id = "point_card";
                    objectData.resourceData.main_type = "module";
                    objectData.resourceData.sub_type = "point_card";
                    objectData.resourceData.res_name = "PointCard";
                }
                else if (objectData.res_id == "scratch_card")
                {
                    objectData.resourceData.res_id = "scratch_card";
                    objectData.resourceData.main_type = "module";
                    objectData.resourceData.sub_type = "scratch_card";
                    objectData.resourceData.res_name = "ScratchCard";
                }
                else if (objectData.res_id == "ScratchCardBackground")
                {
                    // The id is rewritten to its underscored form first, and the lookup below then
                    // matches against the new id.
                    objectData.res_id = "ScratchCard_Background";
                    foreach (var item in resourceUnitDatas)
                    {
                        if (item.res_id == objectData.res_id)
                            objectData.resourceData = item;
                    }
                }
                else if (objectData.res_id == "quiz")
                {
                    objectData.resourceData.res_id = "quiz";
                    objectData.resourceData.main_type = "module";
                    objectData.resourceData.sub_type = "quiz";
                    objectData.resourceData.res_name = "Quiz";
                }
                else if (objectData.res_id == "Curve")
                {
                    objectData.resourceData.res_id = "Curve";
                    objectData.resourceData.main_type = "curve";
                    objectData.resourceData.sub_type = "curve";
                    objectData.resourceData.res_name = "Curve";
                }
                else if (objectData.res_id == "empty")
                {
                    objectData.resourceData.res_id = "empty";
                    objectData.resourceData.main_type = "empty";
                    objectData.resourceData.res_name = "empty";
                }
                else
                {
                    // If several resources share the id the last one wins; if none matches, the
                    // object keeps the resourceData it already had.
                    foreach (var item in resourceUnitDatas)
                    {
                        if (item.res_id == objectData.res_id)
                            objectData.resourceData = item;
                    }
                }

                // Any obj_type other than "3d", including a missing one, is handled as 2D here and
                // in the build loop below.
                if (objectData.generalAttr.obj_type == "3d")
                {
                    mediator.AddObjectToHierarchy(Mode.Mode3D, objectData, null);
                }
                else
                {
                    mediator.AddObjectToHierarchy(Mode.Mode2D, objectData, null);
                }

                // ObjectCatch pairs each object's data with the GameObject it gets below;
                // behaviours and beziers are later resolved through this list.
                objectCatchs.Add(new ObjectCatch() { objectData = objectData });
            }
        }

        // Objects are built one at a time, each awaited before the next starts, so progress rises
        // in steady steps.
        foreach (var objectCatch in objectCatchs)
        {
            GameObject gameObject = new GameObject();

            try
            {
                await ObjFactory.Instance.Create(objectCatch.objectData, gameObject);
            }
            catch
            {
                // On failure the partly built object is disposed and destroyed, and creation is
                // retried once on a fresh GameObject with res_id cleared.
                if (gameObject.GetComponent<TransformRecorder>() != null)
                {
                    gameObject.GetComponent<TransformRecorder>().Dispose();
                }

                UnityEngine.Object.Destroy(gameObject);
                gameObject = new GameObject();
                // The JSON round trip gives this object its own ResourceData copy. Clearing res_id
                // then leaves untouched the shared instance from resourceUnitDatas that other
                // objects may reference.
                objectCatch.objectData.resourceData = JObject.FromObject(objectCatch.objectData.resourceData).ToObject<ResourceData>();
                objectCatch.objectData.resourceData.res_id = "";
                await ObjFactory.Instance.Create(objectCatch.objectData, gameObject);
            }

            if (objectCatch.objectData.generalAttr.obj_type == "3d")
            {
                EngineObject.AddEngineTag(gameObject, objectCatch.objectData, ObjectType.Type3D);
                mediator.CombineHierarchyDataWithObject(Mode.Mode3D, objectCatch.objectData, gameObject);
            }
            else
            {
                EngineObject.AddEngineTag(gameObject, objectCatch.objectData, ObjectType.Type2D);
                mediator.CombineHierarchyDataWithObject(Mode.Mode2D, objectCatch.objectData, gameObject);
            }

            finishedObj++;
            objectCatch.gameObject = gameObject;
            // With 4 objects the callback gets 0.25, 0.5, 0.75 and then 1.0. With 0 objects the
            // loop never runs, so there is no division by zero.
            OnGenerate?.Invoke((float)finishedObj/(float)objCount);

            // Parenting, behaviours and beziers need every GameObject to exist, so they run once,
            // after the last object. A scene with no objects never reaches this point.
            if (finishedObj == objCount)
            {
                ReorderGameObject(objectCatchs);
                GenerateBehaviour(objectCatchs);
                GenerateBezier(objectCatchs);
            }
        }
    }

    /// <summary>
    /// Passes the scene's behaviour data with the built object list, which pairs ids in the data
    /// with live GameObjects.
    /// </summary>
    void GenerateBehaviour(List<ObjectCatch> objectCatchs)
    {
        BehaviourFactory.Create((EngineStatus.currentSceneData.behav), objectCatchs);
    }

    void GenerateBezier(List<ObjectCatch> objectCatchs)
    {
        BezierFactory.Create(EngineStatus.currentSceneData.bezier, objectCatchs);
    }

    /// <summary>
    /// Each object is moved to the end of its current sibling list in list order, then placed under
    /// the object whose obj_id equals its obj_parent_id. Passing false keeps the stored local
    /// transform relative to the new parent. An object whose parent id matches nothing stays where
    /// it was created.
    /// </summary>
    void ReorderGameObject(List<ObjectCatch> objectCatchs)
    {
        foreach (var item1 in objectCatchs)
        {
            item1.gameObject.transform.SetAsLastSibling();

            if (!string.IsNullOrEmpty(item1.objectData.generalAttr.obj_parent_id))
            {
                foreach (var item2 in objectCatchs)
                {
                    if (item2.objectData.generalAttr.obj_id == item1.objectData.generalAttr.obj_parent_id)
                    {
                        item1.gameObject.transform.SetParent(item2.gameObject.transform, false);
                    }
                }
            }
        } 
    }

    /// <summary>
    /// Destroys the helper objects and every scene object, then resets EngineObject, undoing what
    /// GenerateScene created.
    /// </summary>
    public void RemoveScene()
    {
        if (EngineObject.targetObj != null)
        {
            UnityEngine.Object.Destroy(EngineObject.targetObj);
        }

        if (EngineObject.rulerGameObject != null)
        {
            UnityEngine.Object.Destroy(EngineObject.rulerGameObject);
        }

        if (EngineObject.handGameObject != null)
        {
            UnityEngine.Object.Destroy(EngineObject.handGameObject);
        }

        // The loop runs from the end because each pass removes the current element from
        // EngineObject.objects, which would shift later indices in a forward loop.
        for (int i = EngineObject.objects.Count - 1; i >= 0; i--)
        {
            EngineSelection.RemoveObj(EngineObject.objects[i].gameObject);
            MaterialManager.Instance.RemoveModel(EngineObject.objects[i].GetComponent<ObjTag>());
            EngineObject.objects[i].Dispose();
            MemoryRecorder.Instance.objMemoryDic.Clear();

            UnityEngine.Object.Destroy(EngineObject.objects[i].gameObject);
            EngineObject.objects.Remove(EngineObject.objects[i]);
        }
        // The objects' codables leave the block lists with them, so a scene built again registers
        // each object once.
        BlocklyAgent.Instance.Dispose();

        EngineObject.Reset();
    }

    /// <summary>
    /// The logic upload is awaited before the other steps. The scene size is then rebuilt from
    /// scratch by multiplying each recorded memory value by 1024*1024 and truncating it, so 1.5
    /// adds 1572864.
    /// </summary>
    public async Task SaveScene()
    {
        await SaveXML();
        SaveObjects();
        SaveBehaviour();
        SaveBezier();
        ColloectTargets();

        EngineStatus.currentSceneData.info.size = 0;

        foreach (float value in MemoryRecorder.Instance.objMemoryDic.Values)
        {
            EngineStatus.currentSceneData.info.size += (long)(value * 1024 * 1024);
        }
    }

    async Task SaveXML()
    {
        // The upload destination is the user's folder for the XML file type.
        string dist = "Users/" + User.Instance.ID + "/" + SettingData.S3UserFolderType.XML.ToString() + "/";
        // A scene with an existing xml_url reuses that file name, so the upload replaces the old
        // file; otherwise a new GUID becomes the key.
        string key = string.IsNullOrEmpty(EngineStatus.currentSceneData.xml_url) ? Guid.NewGuid().ToString() : System.IO.Path.GetFileName( EngineStatus.currentSceneData.xml_url);
        string dir = FileTools.GetCacheFilesLocation();

        // The live Blockly editor contents replace the cached DOM, so the saved text matches what
        // is on screen now.
        EngineStatus.currentSceneData.blocklyXML = UBlockly.UGUI.BlocklyUI.GetLogic();
        FileTools.WriteTextFile(UBlockly.Xml.DomToText(EngineStatus.currentSceneData.blocklyXML), EncryptionHelper.Encoding, System.IO.Path.Combine(dir, key));

        string url = await CloudService.Instance.UploadFileAsync(dir, dist, key);
        EngineStatus.currentSceneData.xml_url = url;

        // The project-level list is rebuilt from every scene in scene order, picking up the url
        // just assigned above.
        EngineStatus.currentProjectData.xml_urls = new List<string>();

        foreach (var item in EngineStatus.currentProjectData.scenes)
        {
            EngineStatus.currentProjectData.xml_urls.Add(item.xml_url);
        }
    }

    /// <summary>
    /// Objects whose id is missing from ids sort with key int.MinValue and so come first, and
    /// OrderBy keeps their relative order. For ids [b,a] and objs [a,c,b] the result is [c,b,a].
    /// </summary>
    public void ReorderObject(Garmetor.Data.SceneData currentSceneData, List<string> ids)
    {
        currentSceneData.objs = currentSceneData.objs.OrderBy(obj => ids.IndexOf(obj.generalAttr.obj_id) == -1 ? int.MinValue : ids.IndexOf(obj.generalAttr.obj_id)).ToList(); 
    }

    /// <summary>
    /// Walks the live EngineObject.objects rather than the scene's objs list, writing each
    /// component's current state back into its ObjectData. Nothing is written when the scene's objs
    /// list is empty, and objects of main_type "scene" are skipped.
    /// </summary>
    void SaveObjects()
    {
        if (EngineStatus.currentSceneData.objs.Count > 0)
        {
            foreach (var objectTag in EngineObject.objects)
            {
                if (objectTag.ObjectData.resourceData.main_type == "scene")
                {
                    continue;
                }

                if (objectTag.ObjectData.resourceData.main_type == "module")
                {
                    ModuleBase module = objectTag.GetComponent<ModuleBase>();
                    // Module state replaces typeAttr entirely, under the single key "module".
                    objectTag.ObjectData.typeAttr = new JObject()
                    {
                        ["module"] = module.Bake()
                    };
                }

                // Runs before the transform is read below, so whatever position SetProgress(0)
                // applies is what gets saved.
                if (objectTag.GetComponent<BezierFollower>() != null)
                {
                    objectTag.GetComponent<BezierFollower>().SetProgress(0);
                }

                if (objectTag.ObjectData.generalAttr.obj_type == "3d" && objectTag.GetComponent<TransformRecorder>() != null)
                {
                    objectTag.ObjectData.transformAttr = DataHelper.Instance.GetCustomTransformAttr3D(objectTag.transform.localPosition, objectTag.transform.localRotation, objectTag.transform.localScale, objectTag.GetComponent<TransformRecorder>().GetReplaceRotation());
                }

                if (objectTag.ObjectData.resourceData.main_type == "curve")
                {
                    objectTag.ObjectData.typeAttr = objectTag.GetComponent<BezierCurve>().Bake();
                }

                if (objectTag.ObjectData.resourceData.main_type == "model")
                {
                    objectTag.ObjectData.materialAttr.materials = MaterialManager.Instance.SerializeMaterial(objectTag.gameObject);

                    // Entries baked by ValvovexMaterial are merged in only where no serialized
                    // material already has mesh_idx equal to their rendererIndex and primitive_idx
                    // equal to their materialIndex. Serialized entries without mesh_idx never
                    // count as matches.
                    if (objectTag.GetComponent<ValvovexMaterial>() != null)
                    {
                        foreach (var item1 in objectTag.GetComponent<ValvovexMaterial>().Bake())
                        {
                            bool isExist = false;

                            foreach (var item2 in objectTag.ObjectData.materialAttr.materials)
                            {
                                if (item2["mesh_idx"] != null	&& (int)item1["rendererIndex"] == (int)item2["mesh_idx"] && (int)item1["materialIndex"] == (int)item2["primitive_idx"])
                                {
                                    isExist = true;
                                }
                            }

                            if (!isExist)
                            {
                                objectTag.ObjectData.materialAttr.materials.Add(item1);
                            }
                        }
                    }

                    if (objectTag.GetComponent<AnimationManager>() != null)
                    {
                        objectTag.GetComponent<AnimationManager>().SaveJSON();
                        objectTag.ObjectData.animationAttr = objectTag.GetComponent<AnimationManager>().materialsJSON;
                    }
                }

                if (objectTag.ObjectData.resourceData.main_type == "light")
                {
                    if (objectTag.GetComponent<LightObj>() != null)
                    {
                        objectTag.ObjectData.typeAttr = objectTag.GetComponent<LightObj>().Back();
                    }
                }

                if (objectTag.ObjectData.resourceData.main_type == "text")
                {
                    TextObj textObj = null;

                    // In 3D the text component is found by searching upward from the first tag
                    // renderer, including inactive objects; in 2D it sits on the tagged object
                    // itself.
                    if (objectTag.ObjectData.generalAttr.obj_type == "3d")
                    {
                        textObj = objectTag.GetComponent<EngineTag>().renderers[0].GetComponentInParent<TextObj>(true);
                    }
                    else
                    {
                        textObj = objectTag.GetComponent<TextObj>();
                    }

                    if (textObj != null)
                    {
                        objectTag.ObjectData.typeAttr = textObj.ToJSON();
                    }
                }

                if (objectTag.ObjectData.resourceData.main_type == "audio")
                {
                    if (objectTag.TryGetComponent<MusicPlayer>(out var audioPlayer))
                    {
                        objectTag.ObjectData.typeAttr = audioPlayer.ToJSON();
                    }
                }

                if (objectTag.ObjectData.resourceData.main_type == "webview")
                {
                    WebViewObj webView = null;

                    if (objectTag.ObjectData.generalAttr.obj_type == "3d")
                    {
                        webView = objectTag.GetComponent<EngineTag>().renderers[0].GetComponentInParent<WebViewObj>();
                    }
                    else
                    {
                        webView = objectTag.GetComponent<WebViewObj>();
                    }

                    if (webView != null)
                    {
                        objectTag.ObjectData.typeAttr = webView.ToJSON();
                    }
                }

                // For YouTube video only the controller visibility flag is stored; other video
                // keeps whatever the child movie player returns.
                if (objectTag.GetComponent<EngineTag>().ObjectData.resourceData.main_type == "video")
                {
                    if (objectTag.GetComponent<EngineTag>().ObjectData.resourceData.sub_type == "youtube")
                    {
                        WebViewObj webview = objectTag.GetComponentInChildren<WebViewObj>();
                        objectTag.ObjectData.typeAttr = new JObject()
                        {
                            ["show_controller"] = webview.GetControllerActive()
                        };
                    }
                    else
                    {
                        MoviePlayerItem movieItem = objectTag.GetComponentInChildren<MoviePlayerItem>();
                        objectTag.ObjectData.typeAttr = movieItem.Review();
                    }
                }

                if (objectTag.ObjectData.resourceData.main_type == "image" && objectTag.ObjectData.resourceData.sub_type == "gif")
                {
                    GifManager gif = objectTag.GetComponentInChildren<GifManager>();
                    if (gif != null)
                    {
                        // Sets only the "clips" key, so the other keys already in typeAttr are
                        // kept.
                        objectTag.ObjectData.typeAttr["clips"] = gif.Bake();
                    }
                }

                // Only non-GIF 3D images get the flag. It is true when the material's _ZSwitch is
                // 0 or when the material has no such property.
                if (objectTag.GetComponent<EngineTag>().ObjectData.resourceData.main_type=="image" && objectTag.GetComponent<EngineTag>().ObjectData.resourceData.sub_type!="gif")
                {
                    if (objectTag.ObjectData.generalAttr.obj_type == "3d")
                    {
                        if (objectTag.GetComponent<SpriteRenderer>().material.HasInt("_ZSwitch"))
                        {
                            objectTag.ObjectData.typeAttr["transparent"] = objectTag.GetComponent<SpriteRenderer>().material.GetInt("_ZSwitch") == 0;
                        }
                        else
                        {
                            objectTag.ObjectData.typeAttr["transparent"] = true;
                        }
                    }
                }
            }
        }
    }

    void SaveBehaviour()
    {
        BehaviourFactory.Save(EngineStatus.currentSceneData);
    }

    void SaveBezier()
    {
        BezierFactory.Save(EngineStatus.currentSceneData);
    }

    /// <summary>
    /// Rebuilds the project's target list from all scenes in order; an id used by several scenes
    /// appears once per scene.
    /// </summary>
    public void ColloectTargets()
    {
        EngineStatus.currentProjectData.target_ids = new List<string>();

        foreach (var scene in EngineStatus.currentProjectData.scenes)
        {
            EngineStatus.currentProjectData.target_ids.AddRange(scene.target_ids);
        }
    }
}
