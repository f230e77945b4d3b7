/*
 * Captures a screenshot at the size given by the first stored settings item and saves it as a JPG
 * under the temporary cache path. It then uploads the file to the user's ProjectSnapshot cloud
 * folder. When the upload returns a non-empty URL, it deletes the local file and the project's
 * previous cloud snapshot and stores the new URL in projectData. The callback receives an empty
 * string in both cases.
 */
using Garmetor.Data;
using System;
using UnityEngine;
using UnityEngine.UI;
using cFile = System.IO.File;
using System.IO;

public class ProjectSnapshot
{
    public void Snapshot(ProjectData projectData, Action<string> callback)
    {
        TakeSnapshot(projectData, callback);
    }

    private void TakeSnapshot(ProjectData projectData,Action<string> callback)
    {
        // The int casts truncate, so a setting of 1920.7 by 1080.2 gives 1920 by 1080.
        int width = (int)CurrentSettingData.project_snapshot_size_value.x;
        int height = (int)CurrentSettingData.project_snapshot_size_value.y;

        string snapshotFileName = Guid.NewGuid().ToString("N");
        
        var preURL = projectData.snapshot_url;
        GameObject shotObj = new GameObject();
        var sc = shotObj.AddComponent<ScreenShot>();
        Texture2D texture = null;
        sc.TakeSnapShot(Vector2.zero, width, height, tex => {

            texture = tex;

            //保存成临时文件
            FileInfo snapshotFile = new FileInfo(Application.temporaryCachePath + "/Project/" + snapshotFileName + "_snapshot.jpg");
            FileTools.WriteFile(texture.EncodeToJPG(), snapshotFile.FullName);

            //上传
            //in cloud ： Users/{UserID}/ProjectSnapshot/以 32 位 Guid 命名的 jpg 文件
            string fileFoldKey = Path.Combine("Users/" + User.Instance.ID + "/" + SettingData.S3UserFolderType.ProjectSnapshot.ToString() + "/");
            // fileFoldKey comes from Path.Combine with a single argument, which returns that
            // argument unchanged, for example Users/42/ProjectSnapshot/.
            CloudService.Instance.UploadFile(snapshotFile.Directory.ToString(), fileFoldKey, snapshotFile.Name,
                image_url => {
                    if (!string.IsNullOrEmpty(image_url))
                    {
                        //删除冗余文件
                        FileTools.DeleteFile(snapshotFile.FullName);
                        if (!string.IsNullOrEmpty(projectData.snapshot_url))
                        {
                            CloudService.Instance.DeleteFile(projectData.snapshot_url, msg=>{});
                        }
                        //保存为新的URL
                        projectData.snapshot_url = image_url;
                        callback?.Invoke("");
                    }
                    else
                    {
                        // On an empty URL, the local JPG stays on disk and snapshot_url is left
                        // unchanged.
                        callback?.Invoke("");
                    }
                    // The texture and the helper object are freed only once the upload reports
                    // back.
                    UnityEngine.Object.Destroy(texture);
                    GameObject.DestroyImmediate(shotObj);
                }, percent => { });

        });
    }

    private SettingData CurrentSettingData
    {
        // Uses the first stored item; the as cast yields null if that item is not a SettingData.
        get { return DataStorage.Instance.SettingData.GetAllData()[0] as SettingData; }
    }
}
