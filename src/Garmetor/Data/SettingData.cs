using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SFB;
using System.Globalization;
using UnityEngine;

namespace Garmetor.Data
{
    /// <summary>
    /// The editor's settings. The static members are the program's own: device ids, storage
    /// settings, the files it keeps under Application.persistentDataPath and the file types it
    /// accepts. The instance fields are the editor config of the server (get_editor_config) and
    /// are replaced on every load; DataStorage seeds one record with the defaults below, so
    /// GetAllData()[0] always holds one.
    /// </summary>
    public class SettingData : UnitData
    {
        /// <summary>
        /// Folders of a user's files in cloud storage: Users/&lt;user id&gt;/&lt;folder&gt;/.
        /// </summary>
        public enum S3UserFolderType
        {
            XML,
            Resource,
            ProjectSnapshot,
            ImageTarget,
            HeadPic,
            Material,
            VRProjectMipmap,
        }

        #region device

        /// <summary>
        /// Sent with login, logout and every licence request; a licence is bound to it.
        /// </summary>
        public static string DEVICE_ID
        {
            get { return SystemInfo.deviceUniqueIdentifier; }
        }

        /// <summary>
        /// The device id earlier editor versions sent (the device's name), so a licence bound with
        /// it is still found.
        /// </summary>
        public static string DEVICE_ID_OLD
        {
            get { return SystemInfo.deviceName; }
        }

        #endregion

        #region storage

        public static readonly AmazonS3.AmazonRegionEndpoint S3_COGNITO_IDENTITY_REGION = AmazonS3.AmazonRegionEndpoint.APSoutheast1;
        public static readonly AmazonS3.AmazonRegionEndpoint S3_REGION = AmazonS3.AmazonRegionEndpoint.APSoutheast1;
        public static readonly string S3_IDENTITY_POOL_ID = "YOUR_IDENTITY_POOL_ID";
        public static readonly string S3_BUCKET_NAME = "sample-bucket";
        public static readonly string ACCESS_KEY_ID = "YOUR_ACCESS_KEY_ID";
        public static readonly string SECRET_ACCESS_KEY = "YOUR_SECRET_ACCESS_KEY";

        public static readonly string OSS_ENDPOINT = "oss-cn-beijing.aliyuncs.com";
        public static readonly string OSS_ACCESS_KEY_ID = "YOUR_ACCESS_KEY_ID";
        public static readonly string OSS_ACCESS_KEY_SECRET = "YOUR_ACCESS_KEY_SECRET";
        public static readonly string OSS_BUCKET_NAME = "sample-bucket";

        /// <summary>
        /// Site of the school-account service (editor_auth, editor_writeback_makarid).
        /// </summary>
        public static readonly string EDU_URL = "https://edu-api.example/Valvovex";

        #endregion

        #region local files

        /// <summary>
        /// The encrypted login record (LoginData) in the RecordFile folder.
        /// </summary>
        public static string LOGIN_DATA_PATH
        {
            get { return Application.persistentDataPath + "/RecordFile/LoginInfoEncryp.json"; }
        }

        /// <summary>
        /// The login record of earlier versions, written in clear; deleted when found.
        /// </summary>
        public static string PRE_LOGIN_DATA_PATH
        {
            get { return Application.persistentDataPath + "/RecordFile/LoginInfo.json"; }
        }

        /// <summary>
        /// The licence record; deleted when the server reports no licence bound.
        /// </summary>
        public static string LICENSE_FILE_PATH
        {
            get { return Application.persistentDataPath + "/RecordFile/License.json"; }
        }

        /// <summary>
        /// Folder of the Sketchfab sign-in records, one sub-folder per user id.
        /// </summary>
        public static string LOGIN_SKETCHFAB_PATH
        {
            get { return Application.persistentDataPath + "/RecordFile/Sketchfab"; }
        }

        /// <summary>
        /// The preferences (PreferenceData) in the PreferenceFile folder.
        /// </summary>
        public static string PREFERENCE_DATA_PATH
        {
            get { return Application.persistentDataPath + "/PreferenceFile/Preference.json"; }
        }

        #endregion

        #region file types

        public static readonly ExtensionFilter[] EXTENSION_IMAGE = new ExtensionFilter[]
        {
            new ExtensionFilter("Image Files", "png", "jpg", "jpeg", "gif", "bmp"),
        };

        public static readonly ExtensionFilter[] EXTENSION_IMAGE_SPHERICAL = new ExtensionFilter[]
        {
            new ExtensionFilter("Image Files", "png", "jpg", "jpeg"),
        };

        public static readonly ExtensionFilter[] EXTENSION_TARGET = new ExtensionFilter[]
        {
            new ExtensionFilter("Image Files", "png", "jpg", "jpeg"),
        };

        public static readonly ExtensionFilter[] EXTENSION_MODEL = new ExtensionFilter[]
        {
            new ExtensionFilter("Model Files", "fbx", "glb", "stl"),
        };

        public static readonly ExtensionFilter[] EXTENSION_VIDEO = new ExtensionFilter[]
        {
            new ExtensionFilter("Video Files", "mp4"),
        };

        public static readonly ExtensionFilter[] EXTENSION_AUDIO = new ExtensionFilter[]
        {
            new ExtensionFilter("Audio Files", "mp3", "wav", "ogg"),
        };

        /// <summary>
        /// The program's project files (ValvovexFile).
        /// </summary>
        public static readonly ExtensionFilter[] EXTENSION_MAKARFILE = new ExtensionFilter[]
        {
            new ExtensionFilter("Valvovex Files", "valvovex"),
        };

        #endregion

        /// <summary>
        /// Deepest layer of the scene hierarchy: objects at this layer take no children.
        /// </summary>
        public const int MAXLAYER = 5;

        /// <summary>
        /// The tab of the home page last shown: 0 recent projects, 1 tutorials, 2 the project browser.
        /// </summary>
        public static int mainpageTab = 0;

        #region editor config (server)

        public string template_id = "";
        /// <summary>
        /// Avatar of users who have none.
        /// </summary>
        public string default_head_pic = "";
        public string webar_url = "";
        public string REGISTER_URL = "";
        public string RESET_PWD_URL = "";
        public string SUBSCRIPTION_URL = "";
        public string PURCHASE_POINT_URL = "";
        public string ANALYSIS_URL = "";
        public string FORUM_URL = "";
        public string LEGAL_NOTE = "";

        /// <summary>
        /// A quota at or above this number counts as unlimited.
        /// </summary>
        public int unlimited_number = 9999;

        /// <summary>
        /// Where the map of the GPS setting starts: { "lat": .., "lng": .. }.
        /// </summary>
        public JObject default_map_pos = new JObject { { "lat", 0f }, { "lng", 0f } };
        public int default_map_zoom = 15;

        // Sizes are kept as "width,height" text, e.g. "512,512".
        public string resource_snapshot_size = "256,256";
        public string resource_snapshot_video_size = "256,256";
        public string resource_image_limit_size = "4096,4096";
        public string resource_target_image_limit_size = "2048,2048";
        public string project_cover_limit_size = "1024,1024";
        public string project_snapshot_size = "512,512";
        public string user_head_pic_limit_size = "512,512";

        #endregion

        #region values worked out from the fields

        /// <summary>
        /// default_map_pos as (latitude, longitude).
        /// </summary>
        [JsonIgnore]
        public Vector2 default_map_pos_value
        {
            get
            {
                if (default_map_pos == null)
                {
                    return Vector2.zero;
                }
                return new Vector2(default_map_pos.Value<float>("lat"), default_map_pos.Value<float>("lng"));
            }
        }

        [JsonIgnore]
        public Vector2 resource_snapshot_size_value { get { return ParseSize(resource_snapshot_size); } }
        [JsonIgnore]
        public Vector2 resource_snapshot_video_size_value { get { return ParseSize(resource_snapshot_video_size); } }
        [JsonIgnore]
        public Vector2 resource_image_limit_size_value { get { return ParseSize(resource_image_limit_size); } }
        [JsonIgnore]
        public Vector2 resource_target_image_limit_size_value { get { return ParseSize(resource_target_image_limit_size); } }
        [JsonIgnore]
        public Vector2 project_cover_limit_size_value { get { return ParseSize(project_cover_limit_size); } }
        [JsonIgnore]
        public Vector2 project_snapshot_size_value { get { return ParseSize(project_snapshot_size); } }
        [JsonIgnore]
        public Vector2 user_head_pic_limit_size_value { get { return ParseSize(user_head_pic_limit_size); } }

        /// <summary>
        /// Folder where target images are resized and trained; ends with a separator, as callers
        /// append file names to it.
        /// </summary>
        [JsonIgnore]
        public string Train_target_tmp_folder
        {
            get { return Application.temporaryCachePath + "/TrainTarget/"; }
        }

        /// <summary>
        /// The external program that trains an image target, in the StreamingAssets folder beside
        /// the other tools.
        /// </summary>
        [JsonIgnore]
        public string Target_trainer_path
        {
            get { return Application.streamingAssetsPath + "/TargetTrainer-Mac/TargetTrainer-Mac.sh"; }
        }

        #endregion

        /// <summary>
        /// "width,height" (also "widthxheight") to a Vector2; zero when the text holds no size.
        /// </summary>
        static Vector2 ParseSize(string size)
        {
            if (string.IsNullOrEmpty(size))
            {
                return Vector2.zero;
            }
            string[] parts = size.Split(',', 'x');
            if (parts.Length < 2)
            {
                return Vector2.zero;
            }
            float width;
            float height;
            float.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out width);
            float.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out height);
            return new Vector2(width, height);
        }
    }
}
