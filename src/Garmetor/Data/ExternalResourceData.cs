/*
 * Describes an external downloadable asset, such as a glTF model with preview, counters and
 * download state, as a flat set of public fields. Numeric fields start at -1 to mean not known
 * yet. Copy builds a new instance from the argument's fields, not from this one.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Garmetor.Data
{
    public class ExternalResourceData : UnitData
    {
        public string resID = "";
        public string title = "";
        /// <summary>
        /// Spelled creatDateTime. Renaming it changes the member name that other code reads.
        /// </summary>
        public DateTime creatDateTime;
        public int resIndex = -1;
        public int likeNum = -1;
        public int downloadNum = -1;
        public string author = "Garmetor Design";
        public string describe;
        public string license;
        public string gltfRoot;
        /// <summary>
        /// Entries belong with gltfRoot, and together they describe the model's files.
        /// </summary>
        public List<string> gltfResource;
        public string resourceUrl = "";
        public string resCachePath = "";
        public string previewUrl = "";
        public bool isDownload;
        public bool isLike;
        public bool hasAnimation;
        public string tempDownloadUrl; //開放式存放，請當前需要的資源存進去
        public int urlValidityDuration = 0; //小於零代表無限期
        public float downloadRequestTime;
        public long fileSize = -1;
        public long faceCount = -1;
        public bool isDownloading;
        public float downloadingProgress;

        /// <summary>
        /// Only the listed fields are copied, and the rest take their initial values in the new
        /// instance. Uses include license, tempDownloadUrl, urlValidityDuration,
        /// downloadRequestTime and downloadingProgress. gltfResource is assigned, not duplicated,
        /// so both instances share one list.
        /// </summary>
        public ExternalResourceData Copy(ExternalResourceData data)
        {
            return new ExternalResourceData
            {
                resIndex = data.resIndex,
                resID = data.resID,
                title = data.title,
                creatDateTime = data.creatDateTime,
                likeNum = data.likeNum,
                downloadNum = data.downloadNum,
                author = data.author,
                describe = data.describe,
                gltfRoot = data.gltfRoot,
                gltfResource = data.gltfResource,
                resourceUrl = data.resourceUrl,
                resCachePath = data.resCachePath,
                previewUrl = data.previewUrl,
                isDownload = data.isDownload,
                isLike = data.isLike,
                hasAnimation = data.hasAnimation,
                fileSize = data.fileSize,
                faceCount = data.faceCount,
                isDownloading = data.isDownloading
            };
        }
    }
}
