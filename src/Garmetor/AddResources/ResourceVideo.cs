using SFB;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json.Linq;
using Garmetor.Data;
using I2.Loc;

namespace Garmetor.AddResources
{
    /// <summary>
    /// Validates, re-encodes, snapshots and uploads a local MP4 file as a user resource, then
    /// builds its JSON record. The steps chain through callbacks: IsFormatCorrect sets sub_type,
    /// PrepareAdditionalFile calls EncodeMP4 on a background thread and then takes a snapshot, and
    /// UploadFileToStorage sends both files. item.res.res_url holds the original path, then the
    /// encoded file path, then the cloud URL, so each step depends on the one before it having run.
    /// </summary>
    public class ResourceVideo : IResource
    {
        /// <summary>
        /// Created on first use and reused for later items, so one snapshot GameObject serves this
        /// instance.
        /// </summary>
        private MakeVideoSnapshot videoSnapshot;

        public List<AddResourceItem> items { get; set; }

        public string cloudPath { get { return "Users/" + User.Instance.ID + "/" + SettingData.S3UserFolderType.Resource.ToString() + "/"; } }

        public ExtensionFilter[] Extension { get { return SettingData.EXTENSION_VIDEO; } }

        public bool IsFormatCorrect(AddResourceItem item)
        {
            item.res.main_type = MainType.video.ToString();

            byte[] imgBytes = File.ReadAllBytes(item.res.res_url);

            bool pass = true;
            if (TypeCheck.IsMP4(imgBytes))
            {
                item.res.sub_type = "mp4";
            }
            else
            {
                pass = false;
                item.status = LocalizationManager.GetTranslation("Resource/FileFormatNotCorrect");
            }

            return pass;
        }

        public bool IsProperFileSize(AddResourceItem item)
        {
            long fileSize = new FileInfo(item.res.res_url).Length;
            // Same rule as for images, but against the per-user video limit: equal to the limit
            // passes, and the size is always recorded.
            long fileSizeLimit = User.Instance.GetMaxSingleVideoFileSize();            

            bool ret = fileSize <= fileSizeLimit;

            item.res.size = fileSize.ToString();

            if (!ret)
                item.status = LocalizationManager.GetTranslation("Resource/OverFileSize") + MeasuresTools.ConvertBytesToOtherUnit(User.Instance.GetMaxSingleVideoFileSize().ToString(), 2);

            return ret;
        }

        public void PrepareAdditionalFile(AddResourceItem item, Action callback)
        {
            FileInfo fi = new FileInfo(item.res.res_url);
            // The name is taken from the user's original file before EncodeMP4 replaces res_url
            // with the encoder's output path.
            item.res.res_name = Path.GetFileNameWithoutExtension(fi.Name);

            EncodeMP4(item,() => //處理成標準尺寸
            {
                if (videoSnapshot == null)
                    videoSnapshot = new GameObject().AddComponent<MakeVideoSnapshot>();

                string generalUploadDir = FileTools.GetGeneralUploadDirectory();
                // A GUID prefix keeps snapshots from different items from colliding in the shared
                // upload directory.
                string snapshotPath = Path.Combine(generalUploadDir, Guid.NewGuid().ToString() + "_snapshot.jpg");
                videoSnapshot.MakeSnapshot(item.res.res_url, snapshotPath, (outputfilePath) =>
                {
                    // An empty path means no frame could be saved. The item is then flagged as
                    // unsupported, but the callback still runs.
                    if (!string.IsNullOrEmpty(outputfilePath)) //截圖存成功
                    {
                        FileInfo resFi = new FileInfo(item.res.res_url);
                        item.res.snapshot_url = outputfilePath;
                        callback();
                    }
                    else  //截圖失敗
                    {
                        item.status = LocalizationManager.GetTranslation("Resource/UnsupportFileFormate");
                        callback();
                    }
                });
            });
        }

        private void EncodeMP4(AddResourceItem item, Action callback)
        {
            string OutputFileDir = FileTools.GetGeneralUploadDirectory();
            // Encoding runs on a background thread so the Unity main thread is not blocked.
            // IsBackground lets the process exit without waiting for it.
            new Thread(() =>
            {
                string tempPath = Path.Combine(OutputFileDir, Guid.NewGuid().ToString() + item.res.sub_type);
                // The encoder works on a copy, so the user's source file is never handed to it.
                File.Copy(item.res.res_url, tempPath);

                FFMPEGConverter.Mp4Encoder(UnityEngine.Application.streamingAssetsPath, tempPath, OutputFileDir, (result, log) =>
                {
                    File.Delete(tempPath);

                    // The result is applied through the main-thread dispatcher, so item updates
                    // and the callback, which goes on to create GameObjects, run on Unity's main
                    // thread.
                    UnityMainThreadDispatcher.Instance().Enqueue(() =>
                    {
                        if (result)
                        {
                            // On success the second argument is the output file path, and it
                            // replaces res_url. On failure it is the error text shown as the
                            // status.
                            item.res.res_url = log;
                        }
                        else
                        {
                            item.status = log;
                        }

                        callback();
                    });
                });

            })
            { IsBackground = true }.Start();
        }

        public void UploadFileToStorage(AddResourceItem item, Action callback)
        {
            string generalUploadDir = FileTools.GetGeneralUploadDirectory();
            string fileSuffix = Guid.NewGuid().ToString();

            FileInfo fileInfo = new FileInfo(item.res.res_url);
            // Uploads are sequential: the snapshot starts only after the video succeeds, and both
            // go to the same cloud folder.
            CloudService.Instance.UploadFile(fileInfo.Directory.ToString(), cloudPath, fileInfo.Name, 
            (file_url) => { //#上傳成功
                FileInfo fileSnapshotInfo = new FileInfo(item.res.snapshot_url);
                CloudService.Instance.UploadFile(fileSnapshotInfo.Directory.ToString(), cloudPath, fileSnapshotInfo.Name,
                (snapshot_url) => //#上傳成功
                {
                    // Local copies are deleted only after both uploads finish. Then the local
                    // paths are replaced by the returned cloud URLs that PrepareResourceJSON
                    // sends.
                    File.Delete(item.res.res_url);
                    File.Delete(item.res.snapshot_url);

                    item.res.res_url = file_url;
                    item.res.snapshot_url = snapshot_url;
                    callback();
                },
                (persent) => { });
            }, 
            (persent) => { //#上傳進度中
            }); 
        }

        /// <summary>
        /// Must run after UploadFileToStorage, so that res_url and snapshot_url are cloud URLs.
        /// Per-platform and FBX URL fields are sent empty and dpi is fixed at "72".
        /// </summary>
        public JObject PrepareResourceJSON(AddResourceItem item)
        {
            JObject jsonContent = new JObject();
            jsonContent.Add("user_id", User.Instance.ID);
            jsonContent.Add("ai_model_id", "");
            jsonContent.Add("main_type", item.res.main_type);
            jsonContent.Add("sub_type", item.res.sub_type);
            jsonContent.Add("res_url", item.res.res_url);
            jsonContent.Add("res_url_fbx", "");
            jsonContent.Add("res_url_android", "");
            jsonContent.Add("res_url_ios", "");
            jsonContent.Add("res_url_osx", "");
            jsonContent.Add("res_url_windows", "");
            jsonContent.Add("snapshot_url", item.res.snapshot_url);
            jsonContent.Add("res_name", item.res.res_name);
            jsonContent.Add("size", item.res.size);
            jsonContent.Add("editor_license_key", User.Instance.LICENSE);
            jsonContent.Add("dpi", "72");
            jsonContent.Add("width_height", item.res.width_height);
            return jsonContent;
        }
    }
}
