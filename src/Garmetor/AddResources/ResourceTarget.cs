/*
 * Prepares and uploads 2D recognition target images, working on item.targetRes rather than
 * item.res. Only non-CMYK JPEG content within the image size limit is accepted.
 * PrepareAdditionalFile checks the resolution, then resizes the image to fit 256 and 512 boxes
 * with FFmpeg on a background thread. Back on the main thread it moves the outputs to GUID names
 * and trains target data from the 512 image, after which BuildTargetCallback either records
 * reco_score or turns the trainer's error description into a translated status.
 * UploadFileToStorage sends the 256 image and the .gcss file, and PrepareResourceJSON builds the
 * payload from the cloud URLs. Throughout, an empty item.status means "continue", and callbacks
 * fire on failure too.
 */
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Threading;
using UnityEngine;
using I2.Loc;

namespace Garmetor.AddResources
{
    // 2D 辨識圖類型
    public class ResourceTarget : IResource
    {
        // 要上傳的Items
        public System.Collections.Generic.List<AddResourceItem> items { get; set; }

        // 雲端路徑
        public string cloudPath { get { return "Users/" + User.Instance.ID + "/" + Garmetor.Data.SettingData.S3UserFolderType.ImageTarget.ToString()+"/"; } }
        // 擴展副檔名格式
        public SFB.ExtensionFilter[] Extension { get { return Data.SettingData.EXTENSION_TARGET; } }
        /// <summary>
        /// Read from the first stored setting entry on every access; supplies the resolution limit
        /// and the temporary training folder.
        /// </summary>
        private Data.SettingData CurrentSettingData { get { return DataStorage.Instance.SettingData.GetAllData()[0] as Data.SettingData; } }

        // 是否為正確的檔案格式
        public bool IsFormatCorrect(AddResourceItem item)
        {
            byte[] bytes = File.ReadAllBytes(item.targetRes.image_url);
            bool success = true;
            // Only JPEG is accepted here; PNG content is rejected. No sub_type is recorded for
            // targets.
            if (TypeCheck.IsJPG(bytes))
            {
                // A CMYK JPEG is rejected with a fixed, untranslated status text.
                if (TypeCheck.IsCMYK(bytes))
                {
                    success = false;
                    item.status = "RGB ONLY";
                }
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
            var length = new FileInfo(item.targetRes.image_url).Length;

            var maxSize = User.Instance.GetMaxSingleImageFileSize();
            // A file equal to the limit passes. Unlike the other resource types, the size is not
            // stored on the item.
            bool success = length <= maxSize;

            if (!success)
            {
                item.status = LocalizationManager.GetTranslation("Resource/OverFileSize") + MeasuresTools.ConvertBytesToOtherUnit(User.Instance.GetMaxSingleImageFileSize().ToString(), 2);
            }
            return success;
        }

        // 準備額外的檔案
        public void PrepareAdditionalFile(AddResourceItem item, Action callback)
        {
            // The bytes are read once and reused for both fitted-size calculations below.
            byte[] file = File.ReadAllBytes(item.targetRes.image_url);

            IsProperResolution(item, () =>
            {
                // An empty status means the resolution check passed, and any earlier error also
                // skips the processing. The callback fires in both branches.
                if (string.IsNullOrEmpty(item.status))
                {
                    string guid = Guid.NewGuid().ToString();
                    // The paths below are built by plain concatenation, so the folder setting must
                    // end with a directory separator for the files to land inside it.
                    if (!Directory.Exists(CurrentSettingData.Train_target_tmp_folder))
                    {
                        Directory.CreateDirectory(CurrentSettingData.Train_target_tmp_folder);
                    }
                    // All four paths share one GUID. The _256 image is what gets uploaded, the 512
                    // image is what the trainer reads, and the .gcss path is what gets recorded
                    // for upload.
                    string tex2DPath_256 = CurrentSettingData.Train_target_tmp_folder + guid + "_256.jpg";
                    string tex2DPath_512 = CurrentSettingData.Train_target_tmp_folder + guid + ".jpg";
                    string localPath_gcss = CurrentSettingData.Train_target_tmp_folder + guid + ".gcss";
                    string localPath_gcss_all = CurrentSettingData.Train_target_tmp_folder + guid + "_all.gcss";

                    // Fitted sizes keep the aspect ratio. For example, a 1024x512 source gives
                    // {256, 128} and {512, 256}.
                    int[] siz256 = ImageResize(file, new Vector2(256, 256));
                    int[] siz512 = ImageResize(file, new Vector2(512, 512));

                    // 縮圖的動作，會拋到 ffmpeg 處理，但是會卡住所以使用非同步方式
                    Thread thread = new Thread(() =>
                    {
                        // The 256 resize finishes before the 512 resize starts, because the second
                        // call is nested in the first one's callback.
                        FFMPEGConverter.JPGResizer(Application.streamingAssetsPath, item.targetRes.image_url, CurrentSettingData.Train_target_tmp_folder, siz256, (result256, log256) =>
                        {
                            FFMPEGConverter.JPGResizer(Application.streamingAssetsPath, item.targetRes.image_url, CurrentSettingData.Train_target_tmp_folder, siz512, (result512, log512) =>
                            {
                                // Moving files and training happen on the main thread, queued from
                                // the FFmpeg worker thread.
                                UnityMainThreadDispatcher.Instance().Enqueue(() =>
                                {
                                    // The resizer's log is taken as the output file name inside
                                    // the temporary folder, and the file is renamed to its GUID
                                    // path.
                                    File.Move(CurrentSettingData.Train_target_tmp_folder + log256, tex2DPath_256);
                                    File.Move(CurrentSettingData.Train_target_tmp_folder + log512, tex2DPath_512);

                                    BuildTarget(item, tex2DPath_512, () =>
                                    {
                                        if (string.IsNullOrEmpty(item.status))
                                        {
                                            // 填入檔名
                                            var fileinfo = new FileInfo(item.targetRes.image_url);
                                            // The target name has to come from the original path
                                            // before image_url is overwritten two lines below.
                                            item.targetRes.target_name = Path.GetFileNameWithoutExtension(fileinfo.Name);

                                            // 覆蓋縮圖路徑
                                            item.targetRes.image_url = tex2DPath_256;
                                            item.targetRes.gcss_url = localPath_gcss;

                                            callback.Invoke();
                                        } else
                                        {
                                            // On failure BuildTargetCallback has already set
                                            // status, and no paths are changed.
                                            callback.Invoke();
                                        }
                                    });
                                });
                            });
                        });
                    });
                    thread.IsBackground = true;
                    thread.Start();
                }
                else
                {
                    callback.Invoke();
                }
            });
        }

        // 確保是 proper resolution
        protected void IsProperResolution(AddResourceItem item, Action callback)
        {
            byte[] file = File.ReadAllBytes(item.targetRes.image_url);

            // get file resolution
            item.tex2D = new Texture2D(1, 1);
            item.tex2D.LoadImage(file);
            // Each dimension may equal its limit and still pass; going over in either one fails.
            if (!(item.tex2D.width <= CurrentSettingData.resource_target_image_limit_size_value.x && item.tex2D.height <= CurrentSettingData.resource_target_image_limit_size_value.y))
            {
                // The message is untranslated and includes the limit as the Vector2 prints itself.
                item.status = "File resolution over limit size. file: (" + item.tex2D.width + ", " + item.tex2D.height + "), limit:  " + CurrentSettingData.resource_target_image_limit_size_value;
            }
            // The texture is released right after measuring, so item.tex2D must not be used for
            // drawing afterwards.
            GameObject.Destroy(item.tex2D);
            callback.Invoke();
        }

        // 調整檔案大小
        private int[] ImageResize(byte[] file, Vector2 maxSize)
        {
            // Fits the image inside maxSize and returns {width, height}. If the image is
            // relatively wider than the box, width is pinned; otherwise height is. For a 600x1200
            // image and a 256x256 box, the ratio 0.5 is below 1, so rate = 256/1200 and the result
            // is {128, 256}. A square image takes the width branch, and smaller images are scaled
            // up, so 100x100 gives {256, 256}.
            Texture2D texture2d = new Texture2D(1, 1);
            texture2d.LoadImage(file);

            // 計算比例(高度)
            float maxRatio = maxSize.x / maxSize.y;
            float fileRatio = (float)texture2d.width / (float)texture2d.height;
            float rate = maxRatio <= fileRatio ? maxSize.x / texture2d.width : maxSize.y / texture2d.height;

            // 釋放資源
            GameObject.Destroy(texture2d);

            return maxRatio <= fileRatio ? new int[] { (int)maxSize.x, (int)(texture2d.height * rate) } : new int[] { (int)(texture2d.width * rate), (int)maxSize.y };
        }

        // 產生 Target
        private void BuildTarget(AddResourceItem item, string tex2DPath_512, Action callback)
        {
            TargetTrainer targetTrainer = new TargetTrainer();
            // The trainer's message and error are turned into item state before the caller's
            // callback runs.
            targetTrainer.BuildTarget(tex2DPath_512, (string msg, string error) =>
            {
                BuildTargetCallback(item, msg, error);
                callback.Invoke();
            });
        }

        /// <summary>
        /// Sets item.status on any failure and stores reco_score on success; leaves status
        /// untouched when training succeeds.
        /// </summary>
        private void BuildTargetCallback(AddResourceItem item, string msg, string error)
        {
            // Any non-empty error text gives a single generic processing-failure status, and msg
            // is not looked at.
            if (!string.IsNullOrEmpty(error))
            {
                item.status = LocalizationManager.GetTranslation("Msg/Target/FailedToProcessGCSS");
            }
            else
            {
                // msg must be a JSON object; JObject.Parse throws otherwise.
                JObject result = JObject.Parse(msg);
                if (result == null || result.ToString() == "null")
                {
                    item.status = LocalizationManager.GetTranslation("Msg/Target/FailedToGenerateTargetData");
                }
                else
                {
                    string successCode = null;
                    // If the "result" key is missing, successCode stays null and the result is
                    // treated as a success.
                    if (result["result"] != null)
                    {
                        successCode = result["result"].ToString();
                    }

                    // 若成功就以新取出的解析度為主，若失敗就丟出錯誤訊息
                    if (successCode == "fail")
                    {
                        // On "fail", a "description" key is required.
                        string description = result["description"].ToString();
                        // Descriptions are matched by exact text. Both feature messages map to
                        // RecognizeFeatureTooLess, the three write errors map to
                        // NoAccessPermision, and any unmatched text gives UnExpectException.
                        if (description == "recognize feature number is too less.")
                        {
                            item.status = LocalizationManager.GetTranslation("Msg/Target/RecognizeFeatureTooLess");
                        }
                        else if (description == "recognize feature size too small.")
                        {
                            item.status = LocalizationManager.GetTranslation("Msg/Target/RecognizeFeatureTooLess");
                        }
                        else if (description == "Out of memory!!")
                        {
                            item.status = LocalizationManager.GetTranslation("Msg/Target/OutOfMemory");
                        }
                        else if (description == "Error: unable to determine extension of the file.")
                        {
                            item.status = LocalizationManager.GetTranslation("Resource/FileFormatNotCorrect");
                        }
                        else if (description == "Error: JPEG image size is too small.")
                        {
                            item.status = LocalizationManager.GetTranslation("Msg/Target/ImageSizeTooSmall");
                        }
                        else if (description == "Error: file extension is not supported for reading.")
                        {
                            item.status = LocalizationManager.GetTranslation("Resource/FileFormatNotCorrect");
                        }
                        else if (description == "Error:Image ratio is too large")
                        {
                            item.status = LocalizationManager.GetTranslation("Msg/Target/RatioTooLarge");
                        }
                        else if (description == "Error: unable to open file for writing")
                        {
                            item.status = LocalizationManager.GetTranslation("Msg/Target/NoAccessPermision");
                        }
                        else if (description == "Error saving image set: error writing data.")
                        {
                            item.status = LocalizationManager.GetTranslation("Msg/Target/NoAccessPermision");
                        }
                        else if (description == "fset saving error!!")
                        {
                            item.status = LocalizationManager.GetTranslation("Msg/Target/NoAccessPermision");
                        }
                        else
                        {
                            item.status = LocalizationManager.GetTranslation("Msg/Target/UnExpectException");
                        }
                    }
                    else
                    {
                        // The explicit int cast of the JSON token is where the recognition score
                        // is read.
                        item.targetRes.reco_score = (int)result["reco_score"];
                    }
                }
            }
        }

        // 本階段的上傳檔案
        public void UploadFileToStorage(AddResourceItem item, Action callback)
        {
            // Uploads the 256 thumbnail first and the .gcss file second; the local paths are
            // replaced by cloud URLs only after both uploads report back.
            FileInfo imageFile = new FileInfo(item.targetRes.image_url);
            CloudService.Instance.UploadFile(imageFile.Directory.ToString(), cloudPath, imageFile.Name, (image_url) =>
            {
                FileInfo gcssFile = new FileInfo(item.targetRes.gcss_url);
                CloudService.Instance.UploadFile(gcssFile.Directory.ToString(), cloudPath, gcssFile.Name, (gcss_url) =>
                {
                    // 紀錄 image_url, gcss_url
                    item.targetRes.image_url = image_url;
                    item.targetRes.gcss_url = gcss_url;
                    callback.Invoke();
                },
                (persent) =>
                {
                    // GCSS 上傳中
                });
            },
            (persent) =>
            {
                // 圖片上傳中
            });
        }

        // 準備 JSON 結構
        public JObject PrepareResourceJSON(AddResourceItem item)
        {
            // target_type is always "nft", and reco_score is sent as the number stored by
            // BuildTargetCallback.
            JObject obj = new JObject();
            obj.Add("user_id", User.Instance.ID);
            obj.Add("editor_license_key", User.Instance.LICENSE);
            obj.Add("target_name", item.targetRes.target_name);
            obj.Add("target_type", "nft");
            obj.Add("image_url", item.targetRes.image_url);
            obj.Add("gcss_url", item.targetRes.gcss_url);
            obj.Add("reco_score", item.targetRes.reco_score);
            return obj;
        }
    }
}
