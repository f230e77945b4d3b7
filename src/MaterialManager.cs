/*
 * Keeps a lazily created, single in-memory catalogue of materials, each tagged with where it came
 * from, plus one record per renderer material slot of each loaded model linking that slot to the
 * material data applied to it. SetUp must run first: it creates the lists and loads online and
 * user materials from the API. CollectMaterial records a model's materials and re-applies saved
 * slot assignments, SerializeMaterial writes those assignments back as JSON, and RemoveModel
 * undoes them. New and deleted project materials are staged in two lists, and RemoveCatch either
 * sends them to the server (rewriting ids in scene data) or rolls them back. Preview thumbnails go
 * through RuntimePreviewGenerator's static settings, which each method sets again before
 * rendering.
 */
using Garmetor.Data;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Rendering;

public class MaterialManager
{
    /// <summary>
    /// Dispose sets this back to null, so the next Instance access builds a fresh manager whose
    /// main lists stay null until SetUp runs again.
    /// </summary>
    private static MaterialManager instance;
    public static MaterialManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new MaterialManager();
            }
            return instance;
        }
    }

    /// <summary>サムネ処理あり</summary>
    public Action OnInit;
    /// <summary>
    /// Raised by CollectMaterial with only the Model-source entries that call created, not the
    /// whole catalogue.
    /// </summary>
    public Action<List<MaterialCatch>> OnAdd;
    /// <summary>
    /// Raised by RemoveModel with the Model-source entries it dropped for the removed object.
    /// </summary>
    public Action<List<MaterialCatch>> OnDelete;

    /// <summary>
    /// One entry per material slot of every collected model, including slots that reuse a material
    /// already seen. RemoveProjectMaterialCatch replaces it with an empty list.
    /// </summary>
    public List<ModelMaterialCookie> modelMaterialCookies;
    /// <summary>
    /// The full catalogue across all sources. Several methods rebuild it with Where or Except, so
    /// hold no long-lived reference to the old list.
    /// </summary>
    public List<MaterialCatch> materialCatches;
    public string sceneID;

    /// <summary>
    /// Becomes true only after SetUp's loading finishes. If a request throws before then, it stays
    /// false.
    /// </summary>
    public bool isInit;
    /// <summary>
    /// Tracks RestoreMaterials: Unprepared after SetUp, Prepareing while a run is in progress,
    /// Finished after it.
    /// </summary>
    public MaterialTexGen texGenState;

    /// <summary>初期セットアップ</summary>
    public async Task SetUp()
    {
        // The staged add and delete lists are reset here as well as by their field initialisers,
        // so SetUp also discards any pending changes.
        deleteMatCatches = new List<MaterialCatch>();
        addMatCatches    = new List<MaterialCatch>();
        modelMaterialCookies = new List<ModelMaterialCookie>();
        materialCatches      = new List<MaterialCatch>();
        sceneID = "";
        await GetMatereialSets();
        isInit = true;
        texGenState = MaterialTexGen.Unprepared;
    }

    /// <summary>初期セットアップ中のサムネ取得</summary>
    private async Task GetMatereialSets()
    {
        Color projectColor;
        // Black5 is the background for Project-source previews and Black6 for all others. The bool
        // returned by TryParseHtmlString is ignored.
        ColorUtility.TryParseHtmlString(ColorMap.GetColorCode(ColorMap.ThemeColor.Black5), out projectColor);
        Color userColor;
        ColorUtility.TryParseHtmlString(ColorMap.GetColorCode(ColorMap.ThemeColor.Black6), out userColor);

        // These are static settings shared by every preview call, which is why each method that
        // renders a thumbnail assigns them again first.
        RuntimePreviewGenerator.Padding = -0.13f;
        RuntimePreviewGenerator.PreviewDirection = new Vector3(-0.57735f, -1.14f, -0.57735f); //斜め下45°
        RuntimePreviewGenerator.BackgroundColor = userColor;
        // Every online material becomes an Online entry. The response must hold a data.materials
        // array, or the cast and loop throw.
        JObject onlineResult = await APISender.Instance.GetOnlineMaterial();
        foreach (JToken material in (JArray)onlineResult["data"]["materials"]) 
        {
            MaterialData matData = await MaterialSerializer.Deserialize((JObject)material, true);
            materialCatches.Add(new MaterialCatch() 
            {
                source = MaterialSource.Online, 
                materialData = matData
            });
        }

        //userの持つマテリアルデータはサムネ後回し
        JObject usrResult = await APISender.Instance.GetUserMaterial(User.Instance.ID);

        // In this loop the background colour is set in each branch, but no preview is rendered
        // after it. Thumbnails for these entries come later from RestoreMaterials.
        foreach (JToken material in (JArray)usrResult["data"]["materials"])
        {
            MaterialData matData = await MaterialSerializer.Deserialize((JObject)material, true);
            // Each user material is also appended to the user's own data list, whatever its
            // reference value.
            User.Instance.userData.materialDatas.Add(matData);
            // An empty reference marks a plain user material (User source). Any reference marks a
            // project setting derived from another material (Project source).
            if (string.IsNullOrEmpty(matData.reference))
            {
                //モデル設定値
                RuntimePreviewGenerator.BackgroundColor = userColor;
                materialCatches.Add(new MaterialCatch()
                {
                    source = MaterialSource.User,
                    materialData = matData
                });
            }
            else
            {
                //プロジェクト設定値
                RuntimePreviewGenerator.BackgroundColor = projectColor;
                materialCatches.Add(new MaterialCatch()
                {
                    source = MaterialSource.Project,
                    materialData = matData
                });
            }
        }

    }

    /// <summary>ロード時の再生成処理</summary>
    public async Task RestoreMaterials()
    {
        // A second caller polls every 100 ms until the running pass ends, then regenerates every
        // thumbnail again itself.
        while (texGenState == MaterialTexGen.Prepareing)
        {
            await Task.Delay(100);
        }
        texGenState = MaterialTexGen.Prepareing;
        Color projectColor;
        ColorUtility.TryParseHtmlString(ColorMap.GetColorCode(ColorMap.ThemeColor.Black5), out projectColor);
        Color userColor;
        ColorUtility.TryParseHtmlString(ColorMap.GetColorCode(ColorMap.ThemeColor.Black6), out userColor);

        RuntimePreviewGenerator.Padding = -0.13f;
        RuntimePreviewGenerator.PreviewDirection = new Vector3(-0.57735f, -1.14f, -0.57735f); //斜め下45°
        // Walks the catalogue from the end. Temporary data is restored by MaterialSerializer
        // first, because the preview is rendered from its material.
        for (int idx = materialCatches.Count -1; idx >= 0; idx--)
        {
            if(materialCatches[idx].materialData.isTemp)
            {
                await MaterialSerializer.RestoreMaterial(materialCatches[idx].materialData);
            }
            // Only Project entries get the Black5 background. User, Online and Model entries all
            // get Black6. Each result is a 128×128 sphere preview.
            if (materialCatches[idx].source == MaterialSource.Project)
            {
                //プロジェクト設定値
                RuntimePreviewGenerator.BackgroundColor = projectColor;
                materialCatches[idx].materialData.previewTex = RuntimePreviewGenerator.GenerateMaterialPreview(materialCatches[idx].materialData.material, PrimitiveType.Sphere, 128, 128);
            }
            else
            {
                //モデル設定値
                RuntimePreviewGenerator.BackgroundColor = userColor;
                materialCatches[idx].materialData.previewTex = RuntimePreviewGenerator.GenerateMaterialPreview(materialCatches[idx].materialData.material, PrimitiveType.Sphere, 128, 128);
            }
        }
        texGenState = MaterialTexGen.Finished;
    }

    /// <summary>プロジェクトの値のキャッシュを破棄</summary>
    public void RemoveProjectMaterialCatch()
    {
        // Only Model-source entries are dropped, with their preview textures destroyed. Project,
        // User and Online entries stay. All slot records are cleared.
        foreach (MaterialCatch mCatch in materialCatches)
        {
            if (mCatch.source == MaterialSource.Model)
            {
                UnityEngine.Object.Destroy(mCatch.materialData.previewTex);
            }
        }
        materialCatches = materialCatches.Where(item => item.source != MaterialSource.Model).ToList();
        modelMaterialCookies = new List<ModelMaterialCookie>();
    }

    /// <summary>モデル解析時の重複マテリアルのコレクション</summary>
    /// <param name="modelObj"></param>
    public async Task<List<Material>> CollectMaterial(GameObject modelObj, JArray jArray)
    {
        Color userColor;
        ColorUtility.TryParseHtmlString(ColorMap.GetColorCode(ColorMap.ThemeColor.Black6), out userColor);
        RuntimePreviewGenerator.BackgroundColor = userColor;
        RuntimePreviewGenerator.Padding = -0.13f;
        RuntimePreviewGenerator.PreviewDirection = new Vector3(-0.57735f, -1.14f, -0.57735f); //斜め下45°
        // GetComponentsInChildren skips inactive children by default. meshIdx is the position in
        // this array, so saved mesh_idx values only match while the hierarchy order and active
        // state stay the same.
        Renderer[] renderers = modelObj.GetComponentsInChildren<Renderer>();
        List<Material> materialList = new List<Material>(); //実体
        List<MaterialCatch> materialCatchAdd = new List<MaterialCatch>();
        for (int meshIdx = 0; meshIdx < renderers.Length; meshIdx++)
        {
            Material[] materials = renderers[meshIdx].sharedMaterials;

            for (int materialIndex = 0; materialIndex < materials.Length; materialIndex++)
            {
                // materialList removes duplicates across all renderers of this model. The first
                // use of a material gets a catalogue entry, and later uses only get a slot record.
                // Example: renderers A [m1,m2] and B [m1] give entries for (0,0) and (0,1), and
                // slot records for (0,0), (0,1) and (1,0), where (1,0) shares the data of (0,0).
                if (!materialList.Contains(materials[materialIndex]))
                {
                    materialList.Add(materials[materialIndex]);
                    MaterialData matDat;

                    // The recorded data carries the model's obj_id as its reference. Its thumbnail
                    // is rendered with the Black6 background set at the top of this method.
                    matDat = MaterialSerializer.RecordMaterial(materials[materialIndex]);
                    matDat.isTemp = false;
                    matDat.reference = modelObj.GetComponent<ObjTag>().obj_id;
                    matDat.previewTex = RuntimePreviewGenerator.GenerateMaterialPreview(matDat.material, PrimitiveType.Sphere, 128, 128);
                    MaterialCatch mCatch = new MaterialCatch()
                    {
                        source = MaterialSource.Model,
                        obj_id = modelObj.GetComponent<ObjTag>().obj_id,
                        meshIndex = meshIdx,
                        primitiveIndex = materialIndex,
                        materialData = matDat
                    };
                    materialCatches.Add(mCatch);
                    materialCatchAdd.Add(mCatch);

                    modelMaterialCookies.Add(new ModelMaterialCookie()
                    {
                        applyData  = matDat,
                        gameObject = modelObj,
                        renderer   = renderers[meshIdx],
                        meshIndex  = meshIdx,
                        meshName   = renderers[meshIdx].name,
                        primitiveIndex = materialIndex,
                        material = materials[materialIndex]
                    });
                }
                else
                {
                    // Find returns the first slot record holding that material instance. This can
                    // be a record from an earlier collected model that shares the same instance.
                    MaterialData matDat = modelMaterialCookies.Find(item => item.material == materials[materialIndex]).applyData;
                    modelMaterialCookies.Add(new ModelMaterialCookie()
                    {
                        applyData = matDat,
                        gameObject = modelObj,
                        renderer = renderers[meshIdx],
                        meshIndex = meshIdx,
                        meshName = renderers[meshIdx].name,
                        primitiveIndex = materialIndex,
                        material = materials[materialIndex]
                    });

                }
            }
        }

        // Each entry is a saved assignment in the shape SerializeMaterial writes. Entries without
        // material_idx are left to the model's own materials.
        foreach (JToken jToken in jArray)
        {
            //mat保存分はprojectで管理
            if (jToken["material_idx"] != null)
            {
                int mesh_idx = (int)jToken["mesh_idx"];
                int primitiveIdx = (int)jToken["primitive_idx"];
                string mat_idx = jToken["material_idx"].ToString();
                ModelMaterialCookie targetCookie = null;
                foreach (ModelMaterialCookie matCookie in modelMaterialCookies)
                {
                    
                    // Every slot record of this model at the given mesh and slot is pointed at the
                    // last catalogue entry with that id. If no entry has the id, the slot keeps
                    // its own material and the assignment is ignored.
                    if (matCookie.gameObject == modelObj && matCookie.meshIndex == mesh_idx && matCookie.primitiveIndex == primitiveIdx)
                    {
                        MaterialCatch hit = materialCatches.FindLast(item => item.materialData.id == mat_idx);
                        if (hit != null)
                        {
                            matCookie.applyData = hit.materialData;
                            targetCookie = matCookie;
                        }

                    }
                }

                if (targetCookie != null)
                {
                    // Temporary data is restored before GenerateMaterial builds a live material
                    // from it.
                    if (targetCookie.applyData.isTemp)
                    {
                        await MaterialSerializer.RestoreMaterial(targetCookie.applyData);
                    }
                    // Renderer.sharedMaterials returns a copy, so a full new array is built and
                    // assigned back. Only the targeted slot changes.
                    Material[] backup = new Material[targetCookie.renderer.sharedMaterials.Length];
                    Material mat = MaterialSerializer.GenerateMaterial(targetCookie.applyData);
                    // Materials using this shader get the skybox camera's render texture as
                    // _MainTex.
                    if (mat.shader.name == "Unlit/ScreenCutoutShader")
                    {
                        mat.SetTexture("_MainTex", SkyboxCamHelper.Instance.RenderTexture);
                    }
                    for (int slotIdx = 0; slotIdx < targetCookie.renderer.sharedMaterials.Length; slotIdx++)
                    {
                        if (slotIdx != targetCookie.primitiveIndex)
                        {
                            backup[slotIdx] = targetCookie.renderer.sharedMaterials[slotIdx];
                        }
                        else
                        {
                            backup[slotIdx] = mat;//マテリアル詰め替えモーション 
                        }
                    }
                    targetCookie.renderer.sharedMaterials = backup;

                    // The slot record now holds the new instance, so later Find calls by the
                    // model's original material no longer match this slot.
                    targetCookie.material = mat;
                }
                targetCookie = null;

            }
        }
        // Returns the distinct original materials of the model. The trailing comment says they
        // persist, so callers should not destroy them.
        OnAdd?.Invoke(materialCatchAdd);
        return materialList; //以降持続マテリアルなので捨てない
    }

    public void RemoveModel(ObjTag objTag)
    {
        // First drops every slot record of the removed object. The loop below then works only on
        // other objects' slots.
        List<ModelMaterialCookie> modelMaterialCookies_remove = new List<ModelMaterialCookie>();
        foreach (ModelMaterialCookie modelMaterialCookie in modelMaterialCookies)
        {
            if (modelMaterialCookie.gameObject == objTag.gameObject)
            {
                modelMaterialCookies_remove.Add(modelMaterialCookie);
            }
        }
        modelMaterialCookies = modelMaterialCookies.Except(modelMaterialCookies_remove).ToList(); //参考
        //プロジェクトによるマテリアル上書き分を除去
        List<MaterialCatch> materialCatches_model = new List<MaterialCatch>();
        // Collects the removed object's own Model-source entries, matched by obj_id.
        foreach (MaterialCatch materialCatch in materialCatches)
        {

            if (materialCatch.source == MaterialSource.Model)
            {
                if (!materialCatches_model.Contains(materialCatch))
                {
                    if (materialCatch.obj_id == objTag.obj_id)
                    {
                        materialCatches_model.Add(materialCatch);
                    }
                }
            }
        }
        List<MaterialData> targetMatData = materialCatches_model.Select(item => item.materialData).ToList();
        // Looks for slots on other objects whose applied data is one of the removed object's
        // materials. Each such slot is put back to that object's own Model entry for the same mesh
        // and slot. Example: removing X while Y's slot (0,1) uses X's material regenerates it from
        // Y's entry for (0,1). Slots that reused an earlier material have no own entry, so they
        // keep X's data.
        for (int modelMatCookieIdx = 0; modelMatCookieIdx < modelMaterialCookies.Count; modelMatCookieIdx++)
        {
            for (int materialCatchesIdx = 0; materialCatchesIdx < materialCatches_model.Count; materialCatchesIdx++)
            {
                //マテリアル参照が一致 && Catch被りが自分のGameObjectのCatchでない
                if (materialCatches_model[materialCatchesIdx].materialData == modelMaterialCookies[modelMatCookieIdx].applyData && modelMaterialCookies[modelMatCookieIdx].gameObject.GetComponent<ObjTag>().objectData.generalAttr.obj_id != materialCatches_model[materialCatchesIdx].obj_id)
                {
                    for (int materialCatchesIdxBackUp = 0; materialCatchesIdxBackUp < materialCatches.Count; materialCatchesIdxBackUp++)
                    {
                        if (materialCatches[materialCatchesIdxBackUp].source == MaterialSource.Model && materialCatches[materialCatchesIdxBackUp].obj_id == modelMaterialCookies[modelMatCookieIdx].gameObject.GetComponent<ObjTag>().objectData.generalAttr.obj_id && materialCatches[materialCatchesIdxBackUp].meshIndex == modelMaterialCookies[modelMatCookieIdx].meshIndex && materialCatches[materialCatchesIdxBackUp].primitiveIndex == modelMaterialCookies[modelMatCookieIdx].primitiveIndex)
                        {
                            Material mat = MaterialSerializer.GenerateMaterial(materialCatches[materialCatchesIdxBackUp].materialData);
                            // The copy returned by the getter is edited in place and then assigned
                            // back to the renderer.
                            Material[] backup = modelMaterialCookies[modelMatCookieIdx].renderer.sharedMaterials;
                            //常時マテリアル置き換え有効時は、常時マテリアルの情報に戻す必要がある
                            backup[modelMaterialCookies[modelMatCookieIdx].primitiveIndex] = mat;
                            modelMaterialCookies[modelMatCookieIdx].renderer.sharedMaterials = backup;
                            modelMaterialCookies[modelMatCookieIdx].applyData = materialCatches[materialCatchesIdxBackUp].materialData;
                            modelMaterialCookies[modelMatCookieIdx].material = mat;

                        }
                    }

                }
            }
        }
        // Only the removed object's Model-source entries leave the catalogue. Listeners get the
        // same list.
        materialCatches = materialCatches.Except(materialCatches_model).ToList();
        OnDelete?.Invoke(materialCatches_model);
    }

    /// <summary>プロジェクト設定値マテリアル作成（新規）</summary>
    public MaterialCatch AddProjectMaterialData(MaterialData reference)
    {
        MaterialData matDat;

        // Copies the referenced material into new data whose reference is the source id. isCatch
        // marks it as staged and not yet on the server. RemoveCatch later creates it or rolls it
        // back through addMatCatches.
        matDat = MaterialSerializer.RecordMaterial(reference.material);
        matDat.isTemp = false;
        matDat.reference = reference.id;
        Color projectColor;
        ColorUtility.TryParseHtmlString(ColorMap.GetColorCode(ColorMap.ThemeColor.Black5), out projectColor);
        RuntimePreviewGenerator.BackgroundColor = projectColor;
        RuntimePreviewGenerator.Padding = -0.13f;
        RuntimePreviewGenerator.PreviewDirection = new Vector3(-0.57735f, -1.14f, -0.57735f); //斜め下45°
        matDat.previewTex = RuntimePreviewGenerator.GenerateMaterialPreview(matDat.material, PrimitiveType.Sphere, 128, 128);
        MaterialCatch newCatch = new MaterialCatch()
        {
            source       = MaterialSource.Project,
            materialData = matDat,
            isCatch = true
        };
        addMatCatches.Add(newCatch);
        materialCatches.Add(newCatch);

        return newCatch;
    }

    /// <summary>ユーザー設定値マテリアル作成（新規）</summary>
    public async Task<MaterialCatch> AddSettingMaterialData(MaterialData reference)
    {
        MaterialData matDat;

        // Unlike a Project entry, no reference is set and nothing is staged. The entry is added to
        // the catalogue before the server call, so it stays even if creation fails.
        matDat = MaterialSerializer.RecordMaterial(reference.material);
        matDat.isTemp = false;

        Color userColor;
        ColorUtility.TryParseHtmlString(ColorMap.GetColorCode(ColorMap.ThemeColor.Black6), out userColor);
        RuntimePreviewGenerator.BackgroundColor = userColor;
        RuntimePreviewGenerator.Padding = -0.13f;
        RuntimePreviewGenerator.PreviewDirection = new Vector3(-0.57735f, -1.14f, -0.57735f); //斜め下45°
        matDat.previewTex = RuntimePreviewGenerator.GenerateMaterialPreview(matDat.material, PrimitiveType.Sphere, 128, 128);
        
        MaterialCatch MaterialCatch = new MaterialCatch()
        {
            source       = MaterialSource.User,
            materialData = matDat
        };
        materialCatches.Add(MaterialCatch);

        JObject response = await APISender.Instance.CreateMaterial(matDat);
        // Takes the server id only when the response's error is empty. Otherwise the data keeps
        // the id it had after RecordMaterial. A response without an error key makes this throw.
        if (string.IsNullOrEmpty(response["error"].ToString()))
        {
            matDat.id = response["data"]["id"].ToString();
        }
        return MaterialCatch;
    }

    /// <summary>シーン変更時メモリのみの削除</summary>
    public void DeleteSceneMaterialData(List<string> sceneMatIDs)
    {
        // Only Project-source entries whose id is listed are removed, and only from memory. They
        // are staged in deleteMatCatches. RemoveCatch(true) deletes them on the server, and
        // RemoveCatch(false) puts them back.
        List<MaterialCatch> deleteCandidate = new List<MaterialCatch>();
        //サーバーに送らない
        foreach (MaterialCatch materialCatch in materialCatches)
        {
            if (sceneMatIDs.Contains(materialCatch.materialData.id))
            {
                if (materialCatch.source == MaterialSource.Project)
                {
                    deleteCandidate.Add(materialCatch);
                }
            }
        }

        materialCatches = materialCatches.Except(deleteCandidate).ToList();
        deleteMatCatches.AddRange(deleteCandidate);

    }

    /// <summary>[テスト用] APIリクエスト分サーバー側で削除</summary>
    public async void DeleteUserMaterialData(List<string> sceneMatIDs, bool isDelProject)
    {
        // sceneMatIDs : 削除予定のid
        // material.id : 現在持っているmaterialの参照id
        List<MaterialCatch> toDelCatches = new List<MaterialCatch>();

        // Being async void, this cannot be awaited by callers. With isDelProject true, a listed id
        // matches entries of any source, not only Project.
        foreach (MaterialCatch materialCatch in materialCatches)
        {
            if (sceneMatIDs.Contains(materialCatch.materialData.id))
            {
                if (isDelProject || materialCatch.source == MaterialSource.User)
                {
                    toDelCatches.Add(materialCatch);
                }
            }
        }

        materialCatches = materialCatches.Except(toDelCatches).ToList();

        // The id list is sent even when nothing matched.
        await APISender.Instance.DeleteMaterial(toDelCatches.Select(item => item.materialData.id).ToList());
    }

    /// <summary>マテリアル編集時の、Catch側にAPI送信を依頼</summary>
    public async void UpdateMaterialData(MaterialData materialData)
    {
        foreach (MaterialCatch material in materialCatches)
        {
            // Sends an update only for User or Project entries that are not staged. Staged project
            // data goes to the server in RemoveCatch instead. Data held by two matching entries is
            // sent twice.
            if (material.materialData == materialData && material.source != MaterialSource.Online  && material.source != MaterialSource.Model && !material.isCatch)
            {
                await APISender.Instance.UpdateMaterial(materialData);
            }
        }
    }

    /// <summary>シリアライズ前</summary>
    public JArray SerializeMaterial(GameObject modelObj)
    {
        JArray jArray = new JArray();
        // For each slot of the model, one entry is written per non-Model catalogue entry sharing
        // its data. Slots still showing the model's own material are left out, and CollectMaterial
        // reads these entries back.
        foreach (ModelMaterialCookie cookie in modelMaterialCookies)
        {
            if (cookie.gameObject == modelObj)
            {
                foreach (MaterialCatch material in materialCatches)
                {
                    if (material.materialData == cookie.applyData && material.source != MaterialSource.Model)
                    {
                        jArray.Add(new JObject()
                        {
                            {"mesh_idx",cookie.meshIndex},
                            {"primitive_idx",cookie.primitiveIndex},
                            {"material_idx",cookie.applyData.id}
                        });
                    }
                }
            }
        }
        return jArray;
    }

    /// <summary>
    /// Staging lists for project materials, filled by AddProjectMaterialData and
    /// DeleteSceneMaterialData and emptied by RemoveCatch on either path.
    /// </summary>
    public List<MaterialCatch> addMatCatches = new List<MaterialCatch>();
    public List<MaterialCatch> deleteMatCatches = new List<MaterialCatch>();
    public async Task RemoveCatch(ProjectData projectData, bool isUpdate)
    {
        if (isUpdate)
        {
            // Each staged addition is created on the server. On success, its old id is replaced by
            // the server id in scene material_ids, in object slot assignments, and in the question
            // and option data of live quiz components. This must happen before the data's own id
            // changes, since the matching uses the old id.
            foreach (MaterialCatch addMatCatch in addMatCatches)
            {
                JObject response = await APISender.Instance.CreateMaterial(addMatCatch.materialData);
                if (string.IsNullOrEmpty(response["error"].ToString()))
                {
                    foreach (SceneData sceneData in projectData.scenes)
                    {
                        if (sceneData.material_ids.Contains(addMatCatch.materialData.id))
                        {
                            sceneData.material_ids.Remove(addMatCatch.materialData.id);
                            sceneData.material_ids.Add(response["data"]["id"].ToString());
                        }
                        foreach (ObjectData obj in sceneData.objs)
                        {
                            foreach (JObject material in obj.materialAttr.materials)
                            {
                                if (material["material_idx"] != null)
                                {
                                    if (material["material_idx"].ToString() == addMatCatch.materialData.id)
                                    {
                                        material["material_idx"] = response["data"]["id"].ToString();

                                    }

                                }
                            }
                            if (obj.res_id == "quiz")
                            {
                                // Quiz question and option data is reached through the live
                                // component found among the engine's objects, not through the
                                // scene data itself.
                                foreach (Engine.EngineTag engineTag in Engine.EngineObject.objects)
                                {
                                    if (engineTag.ObjectData == obj)
                                    {
                                        foreach (QuestionItem question in engineTag.gameObject.GetComponent<Quiz>().questionList)
                                        {
                                            foreach (ObjectData objData in question.questionDatas)
                                            {
                                                foreach (JObject material in objData.materialAttr.materials)
                                                {
                                                    if (material["material_idx"] != null && material["material_idx"].ToString() == addMatCatch.materialData.id)
                                                    {
                                                        material["material_idx"] = response["data"]["id"].ToString();

                                                    }
                                                }
                                            }
                                            foreach (ObjectData objData in question.optionDatas)
                                            {
                                                foreach (JObject material in objData.materialAttr.materials)
                                                {
                                                    if (material["material_idx"] != null && material["material_idx"].ToString() == addMatCatch.materialData.id)
                                                    {
                                                        material["material_idx"] = response["data"]["id"].ToString();
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // After the switch, isCatch is false, so UpdateMaterialData will send later
                    // edits. A failed create keeps its old id and isCatch true, but is still
                    // dropped from staging below.
                    addMatCatch.materialData.id = response["data"]["id"].ToString();
                    addMatCatch.isCatch = false;
                }
            }
            // All staged deletions go out in one request, and only when there are any.
            if (deleteMatCatches.Count > 0) await APISender.Instance.DeleteMaterial(deleteMatCatches.Select(item => item.materialData.id).ToList());
            deleteMatCatches = new List<MaterialCatch>();
            addMatCatches = new List<MaterialCatch>();
        }
        else
        {

            // Rollback path: staged additions leave the catalogue, and staged deletions are
            // appended at its end. If the project has an id, its scenes are then fetched again.
            materialCatches = materialCatches.Except(addMatCatches).ToList();
            materialCatches.AddRange(deleteMatCatches);
            deleteMatCatches = new List<MaterialCatch>();
            addMatCatches = new List<MaterialCatch>();
            if (!string.IsNullOrEmpty(projectData.proj_id)) await DataHelper.Instance.GetProjectScene(User.Instance.ID, projectData.proj_id);
        }
        
    }

    public void Dispose()
    {
        // Destroys every catalogue entry's thumbnail, then clears the singleton. Any later
        // Instance access needs SetUp again.
        foreach (MaterialCatch material in materialCatches)
        {
            UnityEngine.Object.Destroy(material.materialData.previewTex);
        }
        instance = null;
    }

    /// <summary>
    /// One catalogue entry. obj_id, meshIndex and primitiveIndex are set only for Model-source
    /// entries, and the indexes stay -1 otherwise. isCatch is true only for project materials
    /// created locally and not yet sent.
    /// </summary>
    public class MaterialCatch
    {
        public MaterialSource source = MaterialSource.User;
        public MaterialData materialData;
        public string obj_id;
        public bool isCatch;
        public int meshIndex = -1;
        public int primitiveIndex = -1;
    }
    /// <summary>
    /// One renderer material slot of a collected model. material is the instance currently in the
    /// slot and changes when data is re-applied. applyData is the data shown there, which may
    /// belong to another source.
    /// </summary>
    public class ModelMaterialCookie
    {
        public GameObject gameObject;
        public Renderer renderer;
        public string meshName;
        public Material material;
        public MaterialData applyData;

        public int meshIndex = -1;
        public int primitiveIndex = -1;
    }
    
    /// <summary>
    /// Besides choosing the preview background, the source decides what UpdateMaterialData sends,
    /// what SerializeMaterial saves and what each removal method drops.
    /// </summary>
    public enum MaterialSource
    {
        User,//ユーザーに紐づいている値
        Online,//オンライン値
        Model,//モデルに設定されている値
        Project,//モデル変化無しの、プロジェクトに紐づく値
    }

    /// <summary>
    /// Only RestoreMaterials waits on this state.
    /// </summary>
    public enum MaterialTexGen
    {
        Unprepared,
        Prepareing,
        Finished
        
    }
}
