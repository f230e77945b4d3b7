/*
 * Validates and uploads a local 3D model file. IsFormatCorrect recognises three formats from the
 * path, IsProperFileSize applies the model size limit, and PrepareAdditionalFile only derives the
 * display name. UploadFileToStorage hands the file to ModelImage, which yields three files passed
 * to its callback as glt, fbx and snapshot. These are uploaded one after another, each started
 * from the previous upload's success callback, and the three URLs are written to item.res for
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

namespace Garmetor.AddResources
{
    public class ResourceModel : IResource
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
                return "Users/" + User.Instance.ID + "/" + SettingData.S3UserFolderType.Resource.ToString() + "/";
            }
        }

        public ExtensionFilter[] Extension
        {
            get { return SettingData.EXTENSION_MODEL; }
        }


        public bool IsFormatCorrect(AddResourceItem item)
        {
            item.res.main_type = MainType.model.ToString();
            bool pass = true;
            // Unlike the image checks, these tests take the file path rather than the file bytes.
            if (TypeCheck.IsFBX(item.res.res_url))
            {
                // Every accepted format is recorded with the sub_type "glb".
                item.res.sub_type = "glb";
            }
            else if (TypeCheck.IsGLB(item.res.res_url))
            {
                item.res.sub_type = "glb";
            }
            else if (TypeCheck.IsSTL(item.res.res_url))
            {
                item.res.sub_type = "glb";
            }
            else
            {
                pass = false;
                // A path that matches none of the three checks gets the localized format error.
                item.status = I2.Loc.LocalizationManager.GetTranslation("Resource/FileFormatNotCorrect");
            }

            return pass;
        }

        public bool IsProperFileSize(AddResourceItem item)
        {
            long fileSize = new FileInfo(item.res.res_url).Length;
            long maxSize = User.Instance.GetMaxSingleFbxFileSize();
            // The limit is inclusive; the byte count is stored in size whether or not the check
            // passes.
            bool pass = fileSize <= maxSize;
            item.res.size = fileSize.ToString();
            if (!pass) item.status = I2.Loc.LocalizationManager.GetTranslation("Resource/OverFileSize") + MeasuresTools.ConvertBytesToOtherUnit(User.Instance.GetMaxSingleFbxFileSize().ToString(), 2);
            return pass;
        }

        public void PrepareAdditionalFile(AddResourceItem item, Action callback)
        {
            FileInfo selectedFile = new FileInfo(item.res.res_url);
            // The display name is the file name without extension, e.g. "chair.fbx" gives "chair".
            item.res.res_name = System.IO.Path.GetFileNameWithoutExtension(selectedFile.Name);
            callback.Invoke();
        }

        public void UploadFileToStorage(AddResourceItem item, Action callback)
        {
            ModelImage modelImage = new ModelImage(item.res.res_url);
            // A null or empty error string means ModelImage succeeded and all three FileInfo
            // arguments are used.
            modelImage.Run((FileInfo gltFileInfo, FileInfo fbxFileInfo, FileInfo snapshotFileInfo, string error) =>
            {
                if (string.IsNullOrEmpty(error))
                {
                    // The uploads are nested so they run in order, glt, then fbx, then snapshot;
                    // the callback fires only after the last one succeeds.
                    CloudService.Instance.UploadFile(gltFileInfo.Directory.ToString(), cloudPath, gltFileInfo.Name,
                    (string glt_url) =>
                    {
                        CloudService.Instance.UploadFile(fbxFileInfo.Directory.ToString(), cloudPath, fbxFileInfo.Name,
                        (string fbx_url) =>
                        {
                            CloudService.Instance.UploadFile(snapshotFileInfo.Directory.ToString(), cloudPath, snapshotFileInfo.Name,
                            (string snapshot_url) =>
                            {
                                // The local copies are removed only once all three uploads have
                                // returned URLs.
                                modelImage.DeleteCopyFile();
                                item.res.res_url = glt_url;
                                item.res.res_url_fbx = fbx_url;
                                item.res.snapshot_url = snapshot_url;

                                callback.Invoke();
                            },
                            (int persent) =>
                            {

                            });

                        },
                        (int persent) =>
                        {

                        });
                    },
                    (int persent) =>
                    {

                    });
                }
                else
                {
                    // On a conversion error the message becomes the status and the callback runs
                    // with item.res unchanged.
                    item.status = error;
                    callback.Invoke();
                }
            });
        }

        public JObject PrepareResourceJSON(AddResourceItem item)
        {
            JObject newData = new JObject();
            newData.Add("user_id", User.Instance.ID);
            // Unlike the other resource types, this record carries the item's ai_model_id.
            newData.Add("ai_model_id", item.ai_model_id);
            newData.Add("main_type", item.res.main_type);
            newData.Add("sub_type", item.res.sub_type);
            newData.Add("res_url", item.res.res_url);
            newData.Add("res_url_fbx", item.res.res_url_fbx);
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
