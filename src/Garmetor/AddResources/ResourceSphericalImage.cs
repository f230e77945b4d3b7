/*
 * Takes a 360 image through the add-resource steps: format check, size check, resolution check
 * with the file's name and dimensions filled in, upload, and JSON payload. Each check reports
 * rejection by writing a message to item.status and returning false or still invoking its
 * callback, so the caller reads item.status between steps. PrepareAdditionalFile leaves the
 * decoded texture in item.tex2D, and UploadFileToStorage needs it to build the snapshot, so the
 * two must run in that order. item.res.res_url starts as a local path and is replaced by the cloud
 * URL only after the uploads finish.
 */
using I2.Loc;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Garmetor.AddResources
{
    // 360 圖片類型(內有空間資源資訊)
    public class ResourceSphericalImage : IResource
    {
        // 要上傳的Items
        public List<AddResourceItem> items { get; set; }
        // 雲端路徑
        public string cloudPath { get { return "Users/" + User.Instance.ID + "/" + Garmetor.Data.SettingData.S3UserFolderType.Resource.ToString() + "/";}}
        // 擴展副檔名格式
        public SFB.ExtensionFilter[] Extension { get { return Data.SettingData.EXTENSION_IMAGE_SPHERICAL; } }
        /// <summary>
        /// Looked up on every access from the first stored setting entry; the `as` cast yields null
        /// if that entry is not a SettingData.
        /// </summary>
        private Data.SettingData CurrentSettingData { get { return DataStorage.Instance.SettingData.GetAllData()[0] as Data.SettingData; } }

        // 是否為正確的檔案格式
        public bool IsFormatCorrect(AddResourceItem item)
        {
            // main_type is written before any check, so even a rejected item carries the
            // spherical_image type.
            item.res.main_type = Data.MainType.spherical_image.ToString();
            // The whole file is read and judged by its content signature; the file extension plays
            // no part.
            byte[] bytes = File.ReadAllBytes(item.res.res_url);
            bool success = true;
            if (TypeCheck.IsJPG(bytes))
            {
                // A CMYK JPEG is rejected with a fixed, untranslated status text, and its sub_type
                // is left unset.
                if (TypeCheck.IsCMYK(bytes))
                {
                    success = false;
                    item.status = "RGB ONLY";
                }
                else
                {
                    item.res.sub_type = "jpg";
                }
            }
            else if (TypeCheck.IsPNG(bytes))
            {
                item.res.sub_type = "png";
            }
            else
            {
                // Anything that is neither JPG nor PNG is rejected, and sub_type keeps whatever
                // value it had before.
                success = false;
                item.status = LocalizationManager.GetTranslation("Resource/FileFormatNotCorrect");
            }
            return success;
        }

        // 是否超過檔案大小上限
        public bool IsProperFileSize(AddResourceItem item)
        {
            var length = new FileInfo(item.res.res_url).Length;

            var maxSize = User.Instance.GetMaxSingleImageFileSize();
            // A file exactly at the limit passes: with a limit of 10485760 bytes, a 10485760-byte
            // file is accepted and a 10485761-byte file is not.
            bool success = length <= maxSize;

            // The byte count is stored as a decimal string whether or not the check passes.
            item.res.size = length.ToString();

            if (!success)
            {
                // The message is the translated text followed by the limit converted from bytes to
                // another unit, with 2 passed as the second argument.
                item.status = LocalizationManager.GetTranslation("Resource/OverFileSize") + MeasuresTools.ConvertBytesToOtherUnit(User.Instance.GetMaxSingleImageFileSize().ToString(), 2);
            }
            return success;
        }

        // 準備額外的檔案
        public void PrepareAdditionalFile(AddResourceItem item, Action callback)
        {
            // check proper resolution
            CheckProperResolution(item, () =>
            {
                // fill out the resource
                var fileinfo = new FileInfo(item.res.res_url);
                // Takes the name without its extension, so "room.jpg" becomes "room".
                item.res.res_name = Path.GetFileNameWithoutExtension(fileinfo.Name);
                // tex2D can be null here if CheckProperResolution failed before creating the
                // texture; otherwise this gives a value such as "4096x2048".
                if (item.tex2D != null)
                    item.res.width_height = item.tex2D.width.ToString() + "x" + item.tex2D.height.ToString();

                // Runs even when a resolution error was recorded, so the caller has to check
                // item.status.
                callback.Invoke();
            });
        }

        // check and make sure the resolution is properly size
        protected void CheckProperResolution(AddResourceItem item, Action callback)
        {
            // Any exception from reading or decoding becomes the status message, and the callback
            // is still invoked so the pipeline continues.
            try
            {
                FileInfo fileinfo = new FileInfo(item.res.res_url);
                byte[] file = File.ReadAllBytes(item.res.res_url);

                // get file resolution
                item.tex2D = new Texture2D(1, 1);
                // LoadImage replaces the 1x1 placeholder size with the decoded image's size.
                item.tex2D.LoadImage(file);
                // Failing either dimension is enough. With a limit of (8192, 4096), an 8192x4096
                // image passes and an 8193x4096 image fails. The texture stays on the item either
                // way.
                if (item.tex2D.width > CurrentSettingData.resource_image_limit_size_value.x || item.tex2D.height > CurrentSettingData.resource_image_limit_size_value.y)
                {
                    item.status = LocalizationManager.GetTranslation("Resource/OverResolutionSize") + "\n (" + CurrentSettingData.resource_image_limit_size_value.x + " x " + CurrentSettingData.resource_image_limit_size_value.y + ")";
                }

                callback.Invoke();
            }
            catch (Exception e)
            {
                item.status = e.Message;
                callback.Invoke();
            }
        }

        // 本階段的上傳檔案
        public void UploadFileToStorage(AddResourceItem item, Action callback)
        {
            // The source is copied under a fresh GUID name with a .png extension, whatever its
            // sub_type, so the upload name is unique and the original file is not touched.
            string OutputFileDir = FileTools.GetGeneralUploadDirectory();
            var guid = Guid.NewGuid().ToString();
            string tempPath = Path.Combine(OutputFileDir, guid + ".png");
            FileTools.WriteFile(File.ReadAllBytes(item.res.res_url), tempPath);
            FileInfo tempfile = new FileInfo(tempPath);

            // 上傳 360 圖片檔案
            CloudService.Instance.UploadFile(tempfile.Directory.ToString(), cloudPath, tempfile.Name, (file_url) =>
            {
                // The temporary copy is removed once the main upload reports back.
                File.Delete(tempPath);

                // 建立縮圖
                tempPath = Path.Combine(OutputFileDir, guid + "_snapshot.png");
                // tempPath is reused for the snapshot, so the later delete inside the inner
                // callback removes the snapshot file.
                FileInfo snapshot = CreateSnapShot(item, tempPath);
                if (snapshot != null)
                {
                    // 上傳縮圖檔案
                    CloudService.Instance.UploadFile(snapshot.Directory.ToString(), cloudPath, snapshot.Name, (snapshot_url) =>
                    {
                        File.Delete(tempPath);

                        // 紀錄 file_url, snapshot_url
                        item.res.res_url = file_url;
                        // Both cloud URLs are stored only after both uploads complete, so
                        // PrepareResourceJSON must run after this callback.
                        item.res.snapshot_url = snapshot_url;
                        callback.Invoke();
                    },
                    (persent) =>
                    {
                        // 縮圖上傳中
                    });
                }
                else
                {
                    item.res.res_url = file_url;
                    callback.Invoke();
                }
            },
            (persent) =>
            {
                // 360 圖片上傳中
            });
        }

        /// <summary>
        /// Re-encodes item.tex2D to PNG and loads that into a new texture, fits it to the snapshot
        /// size, and writes it to fullPath. It then destroys both textures, so item.tex2D must be
        /// non-null on entry and cannot be used after this call.
        /// </summary>
        private FileInfo CreateSnapShot(AddResourceItem item, string fullPath)
        {
            Texture2D snapShot = new Texture2D(1, 1);
            snapShot.LoadImage(item.tex2D.EncodeToPNG());
            ImageFactory.FitSizeTo(snapShot, CurrentSettingData.resource_snapshot_size_value);
            FileTools.WriteFile(snapShot.EncodeToPNG(), fullPath);

            // 釋放資源
            GameObject.DestroyImmediate(snapShot);
            GameObject.DestroyImmediate(item.tex2D);

            return new FileInfo(fullPath);
        }

        // 準備 JSON 結構
        public JObject PrepareResourceJSON(AddResourceItem item)
        {
            // The platform-specific URL fields and ai_model_id are sent as empty strings, and dpi
            // is always "72".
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
