/*
 * Turns an externally sourced model, described by an ExternalResourceData, into an upload record
 * through the IResource steps. The format and size checks accept every item, and the storage step
 * only invokes its callback, so all upload work happens in PrepareAdditionalFile. That method
 * downloads the preview image when there is one, shrinks it, writes it as a PNG and uploads it,
 * then uploads the model file and fills item.res. PrepareResourceJSON reads those fields, so it
 * must run after PrepareAdditionalFile's callback has fired.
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
    public class ResourceExternal : IResource
    {
        /// <summary>
        /// Source of the title, preview URL, local model path and resID; it is set only by the
        /// constructor.
        /// </summary>
        public ExternalResourceData resource;
        public List<AddResourceItem> items
        {
            get;
            set;
        }
        public string cloudPath
        {
            get
            {
                // Upload prefix built per call from the current user, e.g. user ID "42" gives
                // "Users/42/Resource/".
                return "Users/" + User.Instance.ID + "/" + SettingData.S3UserFolderType.Resource.ToString() + "/";
            }
        }
              
        public ExtensionFilter[] Extension
        {
            get { return SettingData.EXTENSION_MODEL; }
        }
        SettingData CurrentSettingData
        {
            // Takes the first entry returned by the settings store as the active settings.
            get { return DataStorage.Instance.SettingData.GetAllData()[0] as SettingData; }
        }

        public ResourceExternal(ExternalResourceData _resource)
        {
            resource = _resource;
        }
        public bool IsFormatCorrect(AddResourceItem item)
        {
            return true;
        }

        public bool IsProperFileSize(AddResourceItem item)
        {
            return true;
        }

        public void PrepareAdditionalFile(AddResourceItem item, Action callback)
        {
            // The model file is uploaded after the snapshot, so both URLs are known when the
            // record is filled in.
            Action<string> uploadModel = (string snapshot_url) =>
            {
                // resourceUrl is used as a local file path, and its directory and file name are
                // passed separately to the upload.
                FileInfo resourceFile = new FileInfo(resource.resourceUrl);
                CloudService.Instance.UploadFile(resourceFile.Directory.ToString(), cloudPath, resourceFile.Name,
                (string glt_url) =>
                {
                    item.res.main_type = MainType.model.ToString();
                    item.res.sub_type = "gltf_sketchfab";
                    item.res.res_name = resource.title;
                    item.res.res_url = glt_url;
                    // Only one model file is uploaded, so the same URL goes into both res_url and
                    // res_url_fbx.
                    item.res.res_url_fbx = glt_url;
                    item.res.snapshot_url = snapshot_url;
                    // Size is the local file length in bytes, stored as a decimal string.
                    item.res.size = resourceFile.Length.ToString();

                    callback.Invoke();
                },
                (int persent) =>
                {

                });
            };

            // With no preview URL no snapshot is made and only the model file is uploaded.
            if (!string.IsNullOrEmpty(resource.previewUrl))
            {
                // Progress reports are ignored; only the failure and success callbacks drive the
                // flow.
                DownloadManager.Instance.Download(resource.previewUrl, DownloadHandler.DownloadType.Texture, (float progress) =>
                {
                }, (string _errorMsg) =>
                {
                    // On a failed download the error becomes the status and the callback runs with
                    // no upload, so item.res is left unfilled.
                    item.status = _errorMsg;
                    callback.Invoke();
                }, (object texObj, string catchFile) =>
                {
                    Texture2D tex = texObj as Texture2D;

                    string fixedTitle = UnityEngine.Networking.UnityWebRequest.EscapeURL(resource.title);
                    // The texture is shrunk to the snapshot size from settings before it is
                    // encoded, so the uploaded preview is small.
                    ImageFactory.FitSizeTo(tex, CurrentSettingData.resource_snapshot_size_value);

                    byte[] bytes = tex.EncodeToPNG();
                    // The snapshot file is named by resID, so importing the same resource again
                    // writes to the same local file.
                    FileInfo snapShotFile = new FileInfo(System.IO.Path.Combine(FileTools.GetGeneralModelDirectory(), resource.resID + "_snapshot.png"));
                    FileTools.WriteFile(bytes, snapShotFile.FullName);

                    // Uploads run in a fixed order, snapshot first and then the model file.
                    CloudService.Instance.UploadFile(snapShotFile.Directory.ToString(), cloudPath, snapShotFile.Name, uploadModel, (int persent) =>
                    {

                    });


                }, true, UnityEngine.AudioType.MPEG, null);


            }
            else
            {
                // An empty string is recorded as the snapshot URL.
                uploadModel("");
            }
        }

        public void UploadFileToStorage(AddResourceItem item, Action callback)
        {
            // Nothing is left to upload here because PrepareAdditionalFile already stored both
            // files.
            callback.Invoke();
        }

        public JObject PrepareResourceJSON(AddResourceItem item)
        {
            // Platform-specific URLs and ai_model_id are sent blank and dpi is fixed at "72"; the
            // other values come from item.res as filled during preparation.
            JObject newData = new JObject();
            newData.Add("user_id", User.Instance.ID);
            newData.Add("ai_model_id", "");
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
