/*
 * Produces a duplicate of a project whose data and remote files are separate from the source's.
 * CopyProject deep-copies the data through a JSON round trip and gives it a new id, a free name
 * and fresh metadata. It then, in sequence, re-uploads the cover, script XML files, skybox images
 * and quiz covers, and creates server copies of materials, rewriting each reference in the copy.
 * Every file goes through GetReplaceURL, which downloads the file to the cache, writes it under a
 * new name and uploads it to the user's folder. The source ProjectData is not modified.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using UnityEngine;
using System.Threading.Tasks;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Garmetor.Data;


public class ProjectCopyPaste
{
    public async Task<ProjectData> CopyProject(ProjectData sourceData, List<string> projNameList)
    {
        //複製專案資料
        ProjectData projectData = JsonConvert.DeserializeObject<ProjectData>(sourceData.ToJson().ToString());
        //資料重新命名與時間
        projectData.proj_id = Guid.NewGuid().ToString("N");
        // The name is the decoded source name plus a numbered suffix chosen against the existing
        // names.
        projectData.proj_name = RenameObject(sourceData.proj_name.UnicodeToString(), projNameList);
        projectData.isPublish = false;
        // Cover and short URLs are cleared rather than carried over.
        projectData.proj_cover_urls = new List<string>(); // S3
        projectData.short_urls = new List<string>();
        projectData.editor_license_key = User.Instance.GetLicenseKey();
        projectData.editor_ver = "3.5.4.0";
        projectData.create_date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        projectData.last_update_date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

        //取得replace後的專案資料
        await ReplaceCoverImageUrl(projectData);
        await ReplaceXmlUrl(projectData);
        await ReplaceSkyboxUrl(projectData);
        await ReplaceQuizCoverURL(projectData);
        await ReplaceMaterial(projectData);

        // The copy is returned only after every upload and material creation has finished; an
        // exception in any step propagates and no copy is returned.
        return projectData;
    }

    //Rename
    private string RenameObject(string projName, List<string> projNameList)
    {

        string reName = projName;
        return ApplyUnusedName(projNameList, reName);
    }

    private string ApplyUnusedName(List<string> projNameList, string originName)
    {
        // The suffix starts at 1, so even a free bare name gets " (1)". The list is scanned once
        // and the counter advances whenever the current candidate appears: with [A (1), A (2)] and
        // origin A, the result is A (3).
        int objNameIndex = 1;
        for (int i = 0; i < projNameList.Count; i++)
        {                
            if (originName + " (" + objNameIndex.ToString() + ")" == projNameList[i])
            {
                objNameIndex++;
            }
        }
        return originName + " (" + objNameIndex.ToString() + ")";
    }
    //專案封面圖url
    private async Task ReplaceCoverImageUrl(ProjectData source)
    {
        // The new cover gets a random file name under the project snapshot folder.
        source.snapshot_url = await GetReplaceURL(
                    Guid.NewGuid().ToString("N") + "_snapshot.jpg",
                    SettingData.S3UserFolderType.ProjectSnapshot,
                    source.snapshot_url
            );
    }
    //腳本的物件動態
    private async Task ReplaceXmlUrl(ProjectData source)
    {
        // Maps each distinct non-empty source URL to its upload, so a URL listed twice is uploaded
        // only once.
        Dictionary<string, string> urlsDic = new Dictionary<string, string>();

        foreach (var url in source.xml_urls)
        {
            if (!string.IsNullOrEmpty(url))
            {
                if (urlsDic.ContainsKey(url) == false)
                {
                    urlsDic.Add(url, await GetReplaceURL(
                            Guid.NewGuid().ToString("N") + ".xml",
                            SettingData.S3UserFolderType.XML,
                            url
                    ));
                }
            }
        }

        foreach (var urlDic in urlsDic)
        {
            // Entries in xml_urls are rewritten by substring replacement, with null entries kept
            // as null; a scene's xml_url changes only on an exact match.
            source.xml_urls = source.xml_urls.Select(s => s?.Replace(urlDic.Key, urlDic.Value)).ToList();

            foreach (var scene in source.scenes)
            {
                if (scene.xml_url == urlDic.Key)
                    scene.xml_url = urlDic.Value;
            }
        }
 
    }
    //場景天空圖url
    private async Task ReplaceSkyboxUrl(ProjectData source)
    {
        // One dictionary spans all scenes and all three resolutions, so an image shared by several
        // scenes is uploaded once; the file name is the skybox resource id plus the size.
        Dictionary<string, string> urlsDic = new Dictionary<string, string>();

        foreach (var scene in source.scenes)
        {
            if (!string.IsNullOrEmpty(scene.environment.scene_skybox_snapshot_1024))
            {
                if (urlsDic.ContainsKey(scene.environment.scene_skybox_snapshot_1024) == false)
                {
                    urlsDic.Add(scene.environment.scene_skybox_snapshot_1024, await GetReplaceURL(
                            scene.environment.scene_skybox_res_id + "_1024.jpg",
                            SettingData.S3UserFolderType.VRProjectMipmap,
                            scene.environment.scene_skybox_snapshot_1024
                    ));
                }
            }
            if (!string.IsNullOrEmpty(scene.environment.scene_skybox_snapshot_2048))
            {
                if (urlsDic.ContainsKey(scene.environment.scene_skybox_snapshot_2048) == false)
                {
                    urlsDic.Add(scene.environment.scene_skybox_snapshot_2048, await GetReplaceURL(
                            scene.environment.scene_skybox_res_id + "_2048.jpg",
                            SettingData.S3UserFolderType.VRProjectMipmap,
                            scene.environment.scene_skybox_snapshot_2048
                    ));
                }
            }
            if (!string.IsNullOrEmpty(scene.environment.scene_skybox_snapshot_4096))
            {
                if (urlsDic.ContainsKey(scene.environment.scene_skybox_snapshot_4096) == false)
                {
                    urlsDic.Add(scene.environment.scene_skybox_snapshot_4096, await GetReplaceURL(
                            scene.environment.scene_skybox_res_id + "_4096.jpg",
                            SettingData.S3UserFolderType.VRProjectMipmap,
                            scene.environment.scene_skybox_snapshot_4096
                    ));
                }
            }
        }

        // Each scene's three fields are swapped for their uploaded URLs by exact match.
        foreach (var urlDic in urlsDic)
        {
            foreach (var scene in source.scenes)
            {
                if (scene.environment.scene_skybox_snapshot_1024 == urlDic.Key)
                    scene.environment.scene_skybox_snapshot_1024 = urlDic.Value;
                if (scene.environment.scene_skybox_snapshot_2048 == urlDic.Key)
                    scene.environment.scene_skybox_snapshot_2048 = urlDic.Value;
                if (scene.environment.scene_skybox_snapshot_4096 == urlDic.Key)
                    scene.environment.scene_skybox_snapshot_4096 = urlDic.Value;
            }
        }
    }
    //有問答卡的封面
    private async Task ReplaceQuizCoverURL(ProjectData source)
    {
        // Every question cover is uploaded separately with no dedupe; questions without a
        // cover_url are skipped.
        foreach (SceneData scene in source.scenes)
        {
            foreach (ObjectData obj in scene.objs)
            {
                // Only module objects whose module name is quiz are visited. Assigning to oQ edits
                // the question inside the copy's typeAttr directly.
                if (obj.resourceData.main_type == "module")
                {
                    if (obj.typeAttr["module"]["name"].ToString() == "quiz")
                    {
                        foreach (var oQ in obj.typeAttr["module"]["question_list"])
                        {
                            if (oQ["cover_url"] == null || string.IsNullOrEmpty(oQ["cover_url"].ToString()))
                                continue;
                            oQ["cover_url"] = await GetReplaceURL(
                            Guid.NewGuid().ToString("N") + ".jpg",
                            SettingData.S3UserFolderType.Resource,
                            oQ["cover_url"].ToString()
                            );
                        }
                    }
                }
            }
        }
    }

    //更換url的共通區塊 --------------------------------
    //下載 -> 讀取 -> 換位置 -> 上傳 -> 刪東西
    private async Task<string> GetReplaceURL(string fileName, SettingData.S3UserFolderType s3UserFolderType, string url)
    {
        // The download is cached under a name derived from the URL. Its bytes are rewritten under
        // fileName in the upload directory and uploaded under the prefix Users/<user id>/<folder
        // type>/. The local upload file is then deleted, while the cached download stays.
        string path = Downloader.GetCacheFilesLocation() + Downloader.UrlToCacheFileName(url);
        await Downloader.Instance.DownloadFileAsync(url, path, false);
        byte[] bytes = await FileTools.ReadFile(path);
        var keyName = "Users/" + User.Instance.ID + "/" + s3UserFolderType.ToString() + "/";
        string OutputFileDir = FileTools.GetGeneralUploadDirectory();
        FileTools.WriteFile(bytes, Path.Combine(OutputFileDir, fileName));
        var outputUrl = await CloudService.Instance.UploadFileAsync(OutputFileDir, keyName, fileName);
        FileTools.DeleteFile(Path.Combine(OutputFileDir, fileName));
        return outputUrl;
    }

    private async Task ReplaceMaterial(ProjectData source)
    {
        foreach (var scene in source.scenes)
        {
            var matsDic = new Dictionary<string, string>();

            // Change Material.material_idx in objects
            foreach (var material_id in scene.material_ids)
            {
                int idx = 0;
                // materialDatas grows inside this loop because copies are appended to it, and
                // Count is re-read on each pass, so appended copies are scanned too.
                while(idx < User.Instance.userData.materialDatas.Count)
                {
                    if(User.Instance.userData.materialDatas[idx].id == material_id)
                    {
                        // A temporary material is restored and marked permanent before a material
                        // is generated from it.
                        if(User.Instance.userData.materialDatas[idx].isTemp)
                        {
                            await MaterialSerializer.RestoreMaterial(User.Instance.userData.materialDatas[idx]);
                            User.Instance.userData.materialDatas[idx].isTemp = false;
                        }
                        var mat = MaterialSerializer.GenerateMaterial(User.Instance.userData.materialDatas[idx]);
                        var copyData = MaterialSerializer.RecordMaterial(mat);
                        // The copy records the source material's id as its reference.
                        copyData.reference = User.Instance.userData.materialDatas[idx].id;
                        JObject result =  await APISender.Instance.CreateMaterial(copyData);
                        if (!string.IsNullOrEmpty(result["error"].ToString()))
                        {
                            // A copy the server did not create is not recorded or mapped.
                            idx++;
                            continue;
                        }
                        // The server's id replaces whatever id RecordMaterial gave the copy.
                        copyData.id =   result["data"]["id"].ToString();
                        User.Instance.userData.materialDatas.Add(copyData);

                        Color color;
                        ColorUtility.TryParseHtmlString(ColorMap.GetColorCode(ColorMap.ThemeColor.Black5), out color);
                        // The shared preview background is set before the copy is registered in
                        // MaterialManager's cache.
                        RuntimePreviewGenerator.BackgroundColor = color;
                        MaterialManager.Instance.materialCatches.Add(new MaterialManager.MaterialCatch(){
                            source = MaterialManager.MaterialSource.Project,
                            materialData = copyData
                        });

                        // Add throws if this material_id is already mapped in this scene, for
                        // example when it is listed twice.
                        matsDic.Add(material_id, copyData.id);
                    }
                    idx++;
                }
            }

            foreach (var matDic in matsDic)
            {
                // Mapping is per scene, so each scene gets its own copies. material_ids entries
                // change by substring replacement, while material_idx on object materials changes
                // only on an exact match.
                scene.material_ids = scene.material_ids.Select(s => s.Replace(matDic.Key, matDic.Value)).ToList();

                foreach (ObjectData oD in scene.objs)
                {
                    foreach (var material in oD.materialAttr.materials)
                    {
                        if(material["material_idx"] != null)
                        {
                            if(((string)material["material_idx"]) == matDic.Key)
                            {
                                material["material_idx"] = matDic.Value;
                            }
                        }
                    }
                }
            }
        }
    }

}
