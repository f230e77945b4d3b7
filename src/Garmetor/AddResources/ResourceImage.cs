/*
 * Checks and uploads a single local image file through the IResource steps. Format detection reads
 * the file's bytes and sets sub_type, which CheckProperResolution then uses to pick a decoder: the
 * BMP decoder, the first frame from the GIF player, or Texture2D.LoadImage. It stores the result
 * in item.tex2D. Problems found by the checks are reported by writing a message to item.status,
 * and the callbacks still run so the chain continues. The upload step copies the file into the
 * upload folder and uploads it, then builds and uploads a resized PNG snapshot from item.tex2D, so
 * it depends on the resolution step having filled tex2D. The resulting URLs feed
 * PrepareResourceJSON.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Garmetor;
using Garmetor.Data;
using Newtonsoft.Json.Linq;
using SFB;
using UnityEngine;
using UnityEngine.UI;

namespace Garmetor.AddResources
{
    public class ResourceImage : IResource
    {
        public List<AddResourceItem> items
        {
            get;
            set;
        }

        /// <summary>
        /// Holder object with an Image component that the GIF player draws into; it is created on
        /// first use and reused for later GIFs.
        /// </summary>
        GameObject gifObj;

        public string cloudPath
        {
            get
            {
                return "Users/" + User.Instance.ID + "/" + SettingData.S3UserFolderType.Resource.ToString() + "/";
            }
        }

        public ExtensionFilter[] Extension
        {
            get { return SettingData.EXTENSION_IMAGE; }
        }

        SettingData CurrentSettingData
        {
            get { return DataStorage.Instance.SettingData.GetAllData()[0] as SettingData; }
        }

        public bool IsFormatCorrect(AddResourceItem item)
        {
            // main_type is set before any check, so it is filled in even when the format is
            // rejected.
            item.res.main_type = MainType.image.ToString();

            byte[] bytes = System.IO.File.ReadAllBytes(item.res.res_url);
            bool pass = true;

            // Detection goes by file content, not extension, and the first matching test wins.
            if (TypeCheck.IsJPG(bytes))
            {
                // cmyk permission    	
                if (TypeCheck.IsCMYK(bytes))
                {
                    pass = false;
                    // A CMYK JPEG is rejected with a fixed message, and sub_type is left unset.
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
            else if (TypeCheck.IsGIF(bytes))
            {
                item.res.sub_type = "gif";
            }
            else if (TypeCheck.IsBMP(bytes))
            {
                item.res.sub_type = "bmp";
            }
            else
            {
                pass = false;
                // A file that matches none of the four types gets the localized format error.
                item.status = I2.Loc.LocalizationManager.GetTranslation("Resource/FileFormatNotCorrect");
            }

            return pass;
        }

        public bool IsProperFileSize(AddResourceItem item)
        {
            long fileSize = new FileInfo(item.res.res_url).Length;
            long maxSize = User.Instance.GetMaxSingleImageFileSize();
            // The limit is inclusive, so a file exactly at the maximum passes; size is recorded
            // whether or not it passes.
            bool pass = fileSize <= maxSize;
            item.res.size = fileSize.ToString();
            // The message appends the limit, formatted from its byte count by
            // ConvertBytesToOtherUnit.
            if (!pass) item.status = I2.Loc.LocalizationManager.GetTranslation("Resource/OverFileSize") + MeasuresTools.ConvertBytesToOtherUnit(User.Instance.GetMaxSingleImageFileSize().ToString(), 2);
            return pass;
        }

        public void PrepareAdditionalFile(AddResourceItem item, Action callback)
        {
            CheckProperResolution(item, () =>
            {
                FileInfo selectedFile = new FileInfo(item.res.res_url);
                // The display name is the file name without extension, e.g. "photo.jpg" gives
                // "photo".
                item.res.res_name = System.IO.Path.GetFileNameWithoutExtension(selectedFile.Name);
                // tex2D can be null when decoding threw; width_height is then left unchanged,
                // otherwise it becomes e.g. "1920x1080".
                if (item.tex2D != null)
                    item.res.width_height = (item.tex2D.width.ToString() + "x" + item.tex2D.height.ToString()).ToString();

                callback.Invoke();
            });
        }

        protected void CheckProperResolution(AddResourceItem item, Action callback)
        {
            try
            {
                // The bytes are read up front; the GIF branch does not use them because the GIF
                // player loads from the path.
                byte[] bytes = System.IO.File.ReadAllBytes(item.res.res_url);

                // GIFs are measured asynchronously, and their callback comes from the player's
                // first-frame event rather than from this method.
                if (item.res.sub_type == "gif")
                {
                    CheckGifResolution(item, callback);
                }
                else
                {
                    if (item.res.sub_type == "bmp")
                    {
                        BMPDecoder bmp = new BMPDecoder();
                        item.tex2D = bmp.Decode(bytes);

                    }
                    else
                    {
                        // A 1x1 placeholder is created, and LoadImage replaces its size with that
                        // of the decoded image.
                        item.tex2D = new Texture2D(1, 1);
                        item.tex2D.LoadImage(bytes);
                    }

                    // 사이즈 체크
                    if (item.tex2D.width > CurrentSettingData.resource_image_limit_size_value.x || item.tex2D.height > CurrentSettingData.resource_image_limit_size_value.y)
                        item.status = I2.Loc.LocalizationManager.GetTranslation("Resource/OverResolutionSize")
                            + "\n (" + CurrentSettingData.resource_image_limit_size_value.x + " x " + CurrentSettingData.resource_image_limit_size_value.y + ")";


                    // The callback runs even when the resolution check above set an over-size
                    // status. For example, with a 4096 x 4096 limit, a 5000 x 3000 image fails on
                    // width but still continues.
                    callback.Invoke();
                }
            }
            catch (Exception e)
            {
                // Any exception, such as a read or decode failure, becomes the status, and the
                // callback still fires so the chain does not stall.
                item.status = e.Message;
                callback.Invoke();
            }
        }

        void CheckGifResolution(AddResourceItem item, Action callback)
        {
            // The 32-hex-digit id is used both to name the holder object and as the player key, so
            // the player can be looked up again right after it starts.
            string uuid = Guid.NewGuid().ToString("N");

            if (gifObj == null)
            {
                gifObj = new GameObject("Gif" + uuid);
                gifObj.AddComponent<Image>();
            }

            PGif.iPlayGif(item.res.res_url, gifObj.GetComponent<Image>(), uuid, null, false);
            PGif.iGetPlayer(uuid).SetOnFirstFrameCallback((ProGifPlayerComponent.FirstGifFrame firstFrame) =>
            {
                // The first frame's texture becomes tex2D, which later supplies width_height and
                // the snapshot.
                item.tex2D = firstFrame.gifTexture.GetTexture2D();

                // 사이즈 체크
                if (item.tex2D.width > CurrentSettingData.resource_image_limit_size_value.x || item.tex2D.height > CurrentSettingData.resource_image_limit_size_value.y)
                    item.status = I2.Loc.LocalizationManager.GetTranslation("Resource/OverResolutionSize")
                        + "\n (" + CurrentSettingData.resource_image_limit_size_value.x + " x " + CurrentSettingData.resource_image_limit_size_value.y + ")";

                callback.Invoke();

            }, null);
        }

        public void UploadFileToStorage(AddResourceItem item, Action callback)
        {
            string OutputFileDir = FileTools.GetGeneralUploadDirectory();
            string guid = Guid.NewGuid().ToString();
            // The temporary copy gets a fresh GUID name so it cannot collide with other files in
            // the upload folder.
            string tempPath = System.IO.Path.Combine(OutputFileDir, guid + ".png");
            FileTools.WriteFile(System.IO.File.ReadAllBytes(item.res.res_url), tempPath);
            FileInfo file = new FileInfo(tempPath);

            CloudService.Instance.UploadFile(file.Directory.ToString(), cloudPath, file.Name, (string file_url) =>
            {
                // The copy is removed once its upload succeeds.
                System.IO.File.Delete(tempPath);

                // tempPath is reassigned to the snapshot path, so the delete in the inner callback
                // removes the snapshot, not the first copy.
                tempPath = System.IO.Path.Combine(OutputFileDir, guid + "_snapshot.png");
                FileInfo snapShotFile = CreateSnapShot(item, tempPath);
                if (snapShotFile != null)
                {
                    CloudService.Instance.UploadFile(snapShotFile.Directory.ToString(), cloudPath, snapShotFile.Name, (string snapshot_url) =>
                    {
                        System.IO.File.Delete(tempPath);
                        // res_url holds the local path until here; it is replaced by the cloud URL
                        // only after both uploads succeed.
                        item.res.res_url = file_url;
                        item.res.snapshot_url = snapshot_url;
                        callback.Invoke();
                    },
                    (int persent) =>
                    {

                    });
                }
                else
                {
                    item.res.res_url = file_url;
                    callback.Invoke();
                }
            },
            (int persent) =>
            {

            });
        }

        FileInfo CreateSnapShot(AddResourceItem item, string fullPath)
        {
            // The snapshot is made from a PNG round-trip copy of tex2D, which is then scaled to
            // the snapshot size from settings.
            Texture2D snapShotTex = new Texture2D(1, 1);
            snapShotTex.LoadImage(item.tex2D.EncodeToPNG());
            ImageFactory.FitSizeTo(snapShotTex, CurrentSettingData.resource_snapshot_size_value);
            FileTools.WriteFile(snapShotTex.EncodeToPNG(), fullPath);

            GameObject.DestroyImmediate(snapShotTex);
            // Both textures are destroyed after the file is written, so item.tex2D cannot be used
            // after this call.
            GameObject.DestroyImmediate(item.tex2D);

            return new FileInfo(fullPath);
        }

        public JObject PrepareResourceJSON(AddResourceItem item)
        {
            // Image records send res_url_fbx and the platform URLs blank, with dpi fixed at "72".
            JObject newData = new JObject();
            newData.Add("user_id", User.Instance.ID);
            newData.Add("ai_model_id", "");
            newData.Add("main_type", item.res.main_type);
            newData.Add("sub_type", item.res.sub_type);
            newData.Add("res_url", item.res.res_url);
            newData.Add("res_url_fbx", "");
            newData.Add("res_url_android", "");
            newData.Add("res_url_ios", "");
            newData.Add("res_url_osx", "");
            newData.Add("res_url_windows", "");
            newData.Add("snapshot_url", item.res.snapshot_url);
            newData.Add("res_name", item.res.res_name);
            newData.Add("size", item.res.size);
            newData.Add("editor_license_key", User.Instance.LICENSE);
            newData.Add("dpi", "72");
            newData.Add("width_height", item.res.width_height);

            return newData;
        }
    }
}
