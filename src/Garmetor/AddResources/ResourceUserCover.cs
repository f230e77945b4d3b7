/*
 * Checks, resizes and uploads a local image file as the signed-in user's head picture.
 * IsFormatCorrect runs first and sets sub_type, and CheckProperResolution needs that value to
 * choose a decoder. PrepareAdditionalFile then fills item.tex2D, and UploadFileToStorage encodes
 * that texture as PNG, not the original file. The new URL is written straight into
 * User.Instance.userData.head_pic, so PrepareResourceJSON has nothing to send and returns an empty
 * object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json.Linq;
using SFB;
using Garmetor.Data;
using I2.Loc;

namespace Garmetor.AddResources
{
    public class ResourceUserCover : IResource
    {
        public List<AddResourceItem> items { get; set; }

        /// <summary>
        /// Resolves to "Users/&lt;user ID&gt;/HeadPic/", and is evaluated on each read, so it
        /// follows whichever user is signed in when an upload starts.
        /// </summary>
        public string cloudPath { get { return "Users/" + User.Instance.ID + "/" + SettingData.S3UserFolderType.HeadPic.ToString() + "/"; } }

        public ExtensionFilter[] Extension { get { return SettingData.EXTENSION_IMAGE; } }

        /// <summary>
        /// Takes the first entry of the stored setting data. That entry must exist and be a
        /// SettingData, or the resolution checks fail.
        /// </summary>
        private SettingData CurrentSettingData { get { return DataStorage.Instance.SettingData.GetAllData()[0] as SettingData; } }

        public bool IsFormatCorrect(AddResourceItem item)
        {
            // main_type is set before the check, so it is "image" even when the file is rejected.
            item.res.main_type = MainType.image.ToString();

            byte[] imgBytes = File.ReadAllBytes(item.res.res_url);

            bool pass = true;
            if (TypeCheck.IsJPG(imgBytes))
            {
                // A JPEG in CMYK is refused with a fixed, untranslated status. Its sub_type stays
                // unset.
                if (TypeCheck.IsCMYK(imgBytes))
                {
                    pass = false;
                    item.status = "RGB ONLY";
                }
                else
                {
                    item.res.sub_type = "jpg";
                }
            }
            else if (TypeCheck.IsPNG(imgBytes))
            {
                item.res.sub_type = "png";
            }
            else if (TypeCheck.IsBMP(imgBytes))
            {
                item.res.sub_type = "bmp";
            }
            else
            {
                pass = false;
                item.status = LocalizationManager.GetTranslation("Resource/FileFormatNotCorrect");
            }

            return pass;
        }

        /// <summary>
        /// A file exactly at the limit passes, e.g. 1048576 bytes against a 1048576-byte limit. The
        /// byte count is stored in item.res.size as a string whether or not the check passes.
        /// </summary>
        public bool IsProperFileSize(AddResourceItem item)
        {
            long fileSize = new FileInfo(item.res.res_url).Length;
            long fileSizeLimit = User.Instance.GetMaxSingleImageFileSize(); //bytes

            bool ret = fileSize <= fileSizeLimit;

            item.res.size = fileSize.ToString();

            if (!ret)
                item.status = LocalizationManager.GetTranslation("Resource/OverFileSize") + MeasuresTools.ConvertBytesToOtherUnit(User.Instance.GetMaxSingleImageFileSize().ToString(), 2);

            return ret;
        }

        public void PrepareAdditionalFile(AddResourceItem item, Action callback)
        {
            // Name and dimensions are read only after the resolution check has replaced tex2D, so
            // width_height describes the resized texture, e.g. "512x512". The outer callback still
            // runs if the check left an error in item.status.
            CheckProperResolution(item, () =>
            {
                FileInfo fi = new FileInfo(item.res.res_url);
                item.res.res_name = Path.GetFileNameWithoutExtension(fi.Name);
                if (item.tex2D != null)
                    item.res.width_height = item.tex2D.width.ToString() + "x" + item.tex2D.height.ToString();

                callback();
            });           
        }

        protected void CheckProperResolution(AddResourceItem item, Action callback)
        {
            try
            {
                byte[] textBytes = File.ReadAllBytes(item.res.res_url);

                // BMP goes through BMPDecoder because Texture2D.LoadImage reads only PNG and JPG
                // data. Both branches then pass the texture through the same OverflowSizeTo call
                // with the head-picture limit.
                if (item.res.sub_type == "bmp")
                {
                    BMPDecoder bmpDecoder = new BMPDecoder();
                    item.tex2D = bmpDecoder.Decode(textBytes);
                    item.tex2D = ImageFactory.OverflowSizeTo(item.tex2D, CurrentSettingData.user_head_pic_limit_size_value, Color.white, true);
                }
                else
                {
                    // The 1x1 texture is only a placeholder. LoadImage replaces its size and
                    // pixels with the decoded image.
                    item.tex2D = new Texture2D(1, 1);
                    item.tex2D.LoadImage(textBytes);
                    item.tex2D = ImageFactory.OverflowSizeTo(item.tex2D, CurrentSettingData.user_head_pic_limit_size_value, Color.white, true);
                }

                // Measured after OverflowSizeTo, so this status is set only if the texture still
                // exceeds the configured width or height.
                if (item.tex2D.width > CurrentSettingData.user_head_pic_limit_size_value.x || item.tex2D.height > CurrentSettingData.user_head_pic_limit_size_value.y)
                    item.status = LocalizationManager.GetTranslation("Resource/OverResolutionSize") + "\n (" + CurrentSettingData.user_head_pic_limit_size_value.x + " x " + CurrentSettingData.user_head_pic_limit_size_value.y + ")";

                callback();
            }
            catch (Exception e)
            {
                item.status = e.Message;
                callback();
            }
        }

        public void UploadFileToStorage(AddResourceItem item, Action callback)
        {
            string uploadMovieDir = FileTools.GetGeneralUploadDirectory();
            // The texture is written to a new PNG in the general upload directory. That local file
            // is what gets uploaded and later deleted.
            FileInfo selectFilebBytes = FileTools.CreatePNGFromTex(item.tex2D, "_headPic.png", uploadMovieDir);

            CloudService.Instance.UploadFile(selectFilebBytes.Directory.ToString(), cloudPath, selectFilebBytes.Name,
            (file_url) =>
            {
                selectFilebBytes.Delete();

                // The old URL is read before head_pic is overwritten below. Reversing the order
                // would delete the picture just uploaded.
                if (!string.IsNullOrEmpty(User.Instance.userData.head_pic))
                {
                    string head_pic_url = User.Instance.userData.head_pic;
                    // The shared default picture is never removed from cloud storage.
                    if(head_pic_url != CurrentSettingData.default_head_pic)
                    {
                        CloudService.Instance.DeleteFile(head_pic_url,
                        (msg) => {
                            // A failed delete is only logged. The new picture is kept and the
                            // callback still runs.
                            if (msg != "succeed")
                            {
                                LogFile.Instance.WriteLog("Error(2) : " + msg, true);
                            }
                        });
                    }
                };


                User.Instance.userData.head_pic = file_url;
                callback();
            }, 
            (persent) => { });
        }

        public JObject PrepareResourceJSON(AddResourceItem item)
        {
            return new JObject();
        }
    }
}
