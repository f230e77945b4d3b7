/*
 * Takes a 360 video through the add-resource steps. It accepts only content with an MP4 signature
 * and checks the video size limit. PrepareAdditionalFile re-encodes the file with FFmpeg on a
 * background thread and then makes a JPG snapshot of the result. UploadFileToStorage uploads the
 * video and then the snapshot, deletes both local files, and swaps in the cloud URLs;
 * PrepareResourceJSON builds the payload. Work finished off the main thread is handed back through
 * UnityMainThreadDispatcher before the item is touched, and failures are reported through
 * item.status while callbacks still fire.
 */
using I2.Loc;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine;

namespace Garmetor.AddResources
{
    // 360 影片類型(內有空間資源資訊)
    public class ResourceSphericalVideo : IResource
    {
        // 要上傳的Items
        public List<AddResourceItem> items { get; set; }
        // 雲端路徑
        public string cloudPath { get { return "Users/" + User.Instance.ID + "/" + Garmetor.Data.SettingData.S3UserFolderType.Resource.ToString() + "/"; } }
        // 擴展副檔名格式
        public SFB.ExtensionFilter[] Extension { get { return Data.SettingData.EXTENSION_VIDEO; } }

        // 是否為正確的檔案格式
        public bool IsFormatCorrect(AddResourceItem item)
        {
            // main_type is set before the content check, so rejected items carry it too.
            item.res.main_type = Data.MainType.spherical_video.ToString();

            byte[] bytes = File.ReadAllBytes(item.res.res_url);
            bool success = true;
            // Only an MP4 signature is accepted; every other content is rejected and sub_type is
            // left as it was.
            if (TypeCheck.IsMP4(bytes))
            {
                item.res.sub_type = "mp4";
            }
            else
            {
                success = false;
                item.status = LocalizationManager.GetTranslation("Resource/FileFormatNotCorrect");
            }
            return success;
        }

        // 是否超過檔案大小上限
        public bool IsProperFileSize(AddResourceItem item)
        {
            var length = new FileInfo(item.res.res_url).Length;

            var maxSize = User.Instance.GetMaxSingleVideoFileSize();
            // A file equal to the video limit passes. The byte count is recorded on the next lines
            // whatever the outcome.
            bool success = length <= maxSize;

            item.res.size = length.ToString();

            if (!success)
            {
                item.status = LocalizationManager.GetTranslation("Resource/OverFileSize") + MeasuresTools.ConvertBytesToOtherUnit(User.Instance.GetMaxSingleVideoFileSize().ToString(), 2);
            }
            return success;
        }

        // 準備額外的檔案
        public void PrepareAdditionalFile(AddResourceItem item, Action callback)
        {
            // Encoding runs first, so on success the snapshot is taken from the encoder's output.
            // On failure res_url still points at the source file and the error is already in
            // item.status.
            EncodeMP4(item, () =>
            {
                // 影片縮圖
                if (videoSnapshot == null)
                {
                    // A single snapshot component is created on first use and then reused by this
                    // instance.
                    videoSnapshot = new GameObject().AddComponent<MakeVideoSnapshot>();
                }

                string tempPath = Path.Combine(FileTools.GetGeneralUploadDirectory(), Guid.NewGuid().ToString() + "_snapshot.jpg");
                videoSnapshot.MakeSnapshot(item.res.res_url, tempPath, (outputfilePath) =>
                {
                    // A null or empty output path means the snapshot failed. res_name is then left
                    // unset, but the callback still fires.
                    if (!string.IsNullOrEmpty(outputfilePath))
                    {
                        // 填入檔名
                        var fileinfo = new FileInfo(item.res.res_url);
                        item.res.res_name = Path.GetFileNameWithoutExtension(fileinfo.Name);

                        // Snapshot 覆蓋縮圖路徑
                        item.res.snapshot_url = outputfilePath;
                        callback.Invoke();
                    }
                    else
                    {
                        item.status = LocalizationManager.GetTranslation("Resource/UnsupportFileFormate");
                        callback.Invoke();
                    }
                });
            });
        }

        MakeVideoSnapshot videoSnapshot;

        // 轉檔 mp4
        private void EncodeMP4(AddResourceItem item, Action callback)
        {
            string OutputFileDir = FileTools.GetGeneralUploadDirectory();
            // The FFmpeg call runs on a background thread; IsBackground keeps it from holding the
            // process open at exit.
            Thread thread = new Thread(() =>
            {
                string tempPath = Path.Combine(OutputFileDir, Guid.NewGuid().ToString() + item.res.sub_type);
                // The encoder works on a GUID-named copy, leaving the source file as it was.
                File.Copy(item.res.res_url, tempPath);

                FFMPEGConverter.Mp4Encoder(Application.streamingAssetsPath, tempPath, OutputFileDir, (result, log) =>
                {
                    // The temporary copy is deleted in the encoder callback, whatever the result.
                    File.Delete(tempPath);

                    // The item update and the callback are queued to Unity's main thread, because
                    // this callback runs on the worker thread.
                    UnityMainThreadDispatcher.Instance().Enqueue(() =>
                    {
                        // log holds the output file path on success and the error text on failure.
                        if (result)
                        {
                            // Encoder 覆蓋上傳檔案路徑
                            item.res.res_url = log;
                        }
                        else
                        {
                            item.status = log;
                        }
                        callback.Invoke();
                    });
                });
            });
            thread.IsBackground = true;
            thread.Start();
        }

        // 本階段的上傳檔案
        public void UploadFileToStorage(AddResourceItem item, Action callback)
        {
            string OutputFileDir = FileTools.GetGeneralUploadDirectory();
            var guid = Guid.NewGuid().ToString();
            // At this point res_url is the local file left by PrepareAdditionalFile, normally the
            // encoder output.
            FileInfo tempfile = new FileInfo(item.res.res_url);

            // 上傳影片檔案
            CloudService.Instance.UploadFile(tempfile.Directory.ToString(), cloudPath, tempfile.Name, (file_url) =>
            {
                // snapshot_url still holds the local JPG path set by PrepareAdditionalFile.
                FileInfo snapshot = new FileInfo(item.res.snapshot_url);
                // 上傳縮圖檔案
                CloudService.Instance.UploadFile(snapshot.Directory.ToString(), cloudPath, snapshot.Name, (snapshot_url) =>
                {
                    // The local files at res_url and snapshot_url are deleted before those fields
                    // are overwritten with the cloud URLs.
                    File.Delete(item.res.res_url);
                    File.Delete(item.res.snapshot_url);

                    // 紀錄 file_url, snapshot_url
                    item.res.res_url = file_url;
                    item.res.snapshot_url = snapshot_url;
                    callback.Invoke();
                },
                (persent) =>
                {
                    // 縮圖上傳中
                });
            },
            (persent) =>
            {
                // 影片上傳中
            });
        }

        // 準備 JSON 結構
        public JObject PrepareResourceJSON(AddResourceItem item)
        {
            // Same field layout as the image payload. width_height is not set anywhere in this
            // class, so it carries whatever value the item already had.
            JObject obj = new JObject();
            obj.Add("user_id", User.Instance.ID);
            obj.Add("ai_model_id", "");
            obj.Add("main_type", item.res.main_type);
            obj.Add("sub_type", item.res.sub_type);
            obj.Add("res_url", item.res.res_url);
            obj.Add("res_url_fbx", "");
            obj.Add("res_url_android", "");
            obj.Add("res_url_ios", "");
            obj.Add("res_url_osx", "");
            obj.Add("res_url_windows", "");
            obj.Add("snapshot_url", item.res.snapshot_url);
            obj.Add("res_name", item.res.res_name);
            obj.Add("size", item.res.size);
            obj.Add("editor_license_key", User.Instance.LICENSE);
            obj.Add("dpi", "72");
            obj.Add("width_height", item.res.width_height);
            return obj;
        }
    }
}
