using Garmetor.Data;
using Newtonsoft.Json.Linq;
using SFB;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Video;
using I2.Loc;

namespace Garmetor.AddResources
{
    /// <summary>
    /// Registers a YouTube link as a resource without uploading anything. The local-file checks
    /// always pass. PrepareAdditionalFile instead asks VideoDownloader to resolve a playable stream
    /// URL, and a link counts as usable only if one comes back. item.res.res_url holds the link
    /// itself, and PrepareResourceJSON sends it with size "0".
    /// </summary>
    public class ResourceYoutube : IResource
    {
        private string name;
        private MainType type;
        private VideoPlayer moviePlayerObj; //youtube

        /// <summary>
        /// The display name and main type come from the caller, because the link carries no file to
        /// inspect.
        /// </summary>
        public ResourceYoutube(string _name, MainType _type)
        {
            name = _name;
            type = _type;
        }

        public List<AddResourceItem> items { get; set; }

        public string cloudPath { get; }

        public ExtensionFilter[] Extension { get; }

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
            //#實做youtube最簡檢測
            CheckYoutubePermission(item, (permission) =>
            {
                // Type, name and snapshot are filled only for a link that resolved. A refused link
                // keeps its old fields and gets a status message.
                if (permission)
                {
                    item.res.main_type = type.ToString();
                    item.res.sub_type = "youtube";
                    // Strips quotes, CR, LF, tabs and backslashes from the title, e.g. "My
                    // \"Clip\"\n" becomes "My Clip".
                    item.res.res_name = name.Replace("\"", "").Replace("\r", "").Replace("\n", "").Replace("\t", "").Replace("\\", "");
                    item.res.snapshot_url = VideoDownloader.GetYoutubeImageUrl(item.res.res_url);
                    callback();
                }
                else
                {
                    item.status = LocalizationManager.GetTranslation("Resource/YoutubeNoPermission");
                    callback();
                }
            });
        }

        private void CheckYoutubePermission(AddResourceItem item, Action<bool> callback)
        {
            // Spherical video types are resolved as equirectangular, and every other type as flat
            // video.
            bool isEquirectangular = type == MainType.spherical_video; //#是否全景影片

            // The VideoPlayer object is created lazily, and it is destroyed once a stream URL has
            // been found.
            if (moviePlayerObj == null)
                moviePlayerObj = new GameObject("VideoObject").AddComponent<VideoPlayer>();

            // Low quality is requested, since only whether a stream URL exists is used here.
            VideoDownloader videoDownloader = new VideoDownloader(VideoDownloader.UrlVideoQuality.LOW, isEquirectangular);

            videoDownloader.Setup(() =>
            {
                videoDownloader.SetUpOnlineVideoUrl(item.res.res_url, (videoUrl, audioUrl, duartion) =>
                {
                    // A non-empty video URL is the only sign of access. An empty URL or the error
                    // callback both report false.
                    if(!string.IsNullOrEmpty(videoUrl))
                    {
                        UnityEngine.Object.Destroy(moviePlayerObj.gameObject);
                        callback(true);
                    }
                    else
                    {
                        callback(false);
                    }
                }, () =>
                {
                    callback(false);
                });
            });
        }

        /// <summary>
        /// There is no file to upload, so the chain continues at once.
        /// </summary>
        public void UploadFileToStorage(AddResourceItem item, Action callback)
        {
            callback();
        }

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
            jsonContent.Add("size", "0");
            jsonContent.Add("editor_license_key", User.Instance.LICENSE);
            jsonContent.Add("dpi", "72");
            jsonContent.Add("width_height", item.res.width_height);
            return jsonContent;
        }
    }
}
