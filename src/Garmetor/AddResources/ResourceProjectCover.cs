/*
 * Handles a custom project cover image. It uses the same byte-based format check as regular images
 * but without GIF, and checks size against the image size limit. PrepareAdditionalFile decodes the
 * file into item.tex2D, scales it to the cover limit from settings, and records the name and
 * dimensions. UploadFileToStorage writes tex2D as a new PNG into the upload folder and sends it to
 * the project snapshot folder rather than the resource folder. PrepareResourceJSON returns only
 * the resulting URL.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Garmetor;
using Garmetor.Data;
using Newtonsoft.Json.Linq;
using SFB;

namespace Garmetor.AddResources
{
    public class ResourceProjectCover : IResource
    {
        public List<AddResourceItem> items
        {
            get;
            set;
        }

        public string cloudPath
        {
            get
            {
                // Covers go under the ProjectSnapshot folder, e.g. "Users/42/ProjectSnapshot/" for
                // user ID "42".
                return "Users/" + User.Instance.ID + "/" + SettingData.S3UserFolderType.ProjectSnapshot.ToString() + "/";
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
            item.res.main_type = MainType.image.ToString();
            byte[] bytes = System.IO.File.ReadAllBytes(item.res.res_url);
            bool pass = true;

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
            else if (TypeCheck.IsBMP(bytes))
            {
                item.res.sub_type = "bmp";
            }
            else
            {
                pass = false;
                item.status = I2.Loc.LocalizationManager.GetTranslation("Resource/FileFormatNotCorrect");
            }

            return pass;
        }

        public bool IsProperFileSize(AddResourceItem item)
        {
            long fileSize = new FileInfo(item.res.res_url).Length;
            long maxSize = User.Instance.GetMaxSingleImageFileSize();
            bool pass = fileSize <= maxSize;
            item.res.size = fileSize.ToString();
            // The size is stored before the check result is used; a file exactly at the limit
            // passes.
            if (!pass) item.status = I2.Loc.LocalizationManager.GetTranslation("Resource/OverFileSize") + MeasuresTools.ConvertBytesToOtherUnit(User.Instance.GetMaxSingleImageFileSize().ToString(), 2);
            return pass;
        }

        public void PrepareAdditionalFile(AddResourceItem item, Action callback)
        {
            CheckProperResolution(item, () =>
            {
                FileInfo selectedFile = new FileInfo(item.res.res_url);
                item.res.res_name = System.IO.Path.GetFileNameWithoutExtension(selectedFile.Name);
                // width_height is taken after scaling, so it gives the cover's scaled size rather
                // than the source file's size.
                if (item.tex2D != null) item.res.width_height = (item.tex2D.width.ToString() + "x" + item.tex2D.height.ToString()).ToString();

                callback.Invoke();
            });
        }

        protected void CheckProperResolution(AddResourceItem item, Action callback)
        {
            try
            {
                byte[] bytes = System.IO.File.ReadAllBytes(item.res.res_url);

                // sub_type from IsFormatCorrect picks the decoder, so that check must run first.
                if (item.res.sub_type == "bmp")
                {
                    BMPDecoder bmp = new BMPDecoder();
                    item.tex2D = bmp.Decode(bytes);

                }
                else
                {
                    item.tex2D = new UnityEngine.Texture2D(1, 1);
                    item.tex2D.LoadImage(bytes);
                }

                // tex2D is passed in and not replaced, so the scaled texture is what later steps
                // read and upload.
                ImageFactory.FitSizeTo(item.tex2D, new UnityEngine.Vector2(CurrentSettingData.project_cover_limit_size_value.x, CurrentSettingData.project_cover_limit_size_value.y));

                // 리사이즈 
                ImageFactory.FitSizeTo(item.tex2D, new UnityEngine.Vector2(CurrentSettingData.project_cover_limit_size_value.x, CurrentSettingData.project_cover_limit_size_value.y));

                // The callback fires only after scaling, so name and dimensions are taken from the
                // final texture.
                callback.Invoke();
            }
            catch (Exception e)
            {
                // A read or decode exception becomes the status, and the callback still fires so
                // preparation completes.
                item.status = e.Message;
                callback.Invoke();
            }
        }

        public void UploadFileToStorage(AddResourceItem item, Action callback)
        {
            string OutputFileDir = FileTools.GetGeneralUploadDirectory();
            // The uploaded file is re-encoded from tex2D, so a JPG or BMP source is sent as a
            // scaled PNG.
            FileInfo selectFileBytes = FileTools.CreatePNGFromTex(item.tex2D, "_customCover.png", OutputFileDir);
            CloudService.Instance.UploadFile(selectFileBytes.Directory.ToString(), cloudPath, selectFileBytes.Name,
            (string file_url) =>
            {
                // The local PNG is deleted once its upload returns a URL.
                selectFileBytes.Delete();
                item.res.res_url = file_url;
                callback.Invoke();
            },
            (int persent) =>
            {

            });
        }

        public JObject PrepareResourceJSON(AddResourceItem item)
        {
            JObject newData = new JObject();
            // Cover records carry only the uploaded URL; the other item.res fields are not sent.
            newData.Add("res_url", item.res.res_url);

            return newData;
        }

    }

}
