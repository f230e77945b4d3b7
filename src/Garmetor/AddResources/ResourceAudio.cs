/*
 * Handles audio uploads as an ordered pipeline. IsFormatCorrect sets main and sub type from the
 * file's bytes, and IsProperFileSize records the size and checks it against the user's audio
 * limit. PrepareAdditionalFile names the item and re-encodes mp4 or mp3 to mp3 on a worker thread,
 * UploadFileToStorage sends a copy to cloud storage, and PrepareResourceJSON packs the result.
 * Each step reads fields that earlier steps set, and failures leave a message in item.status.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Newtonsoft.Json.Linq;
using UnityEngine;
using I2.Loc;
using Garmetor.Data;

namespace Garmetor.AddResources{
    public class ResourceAudio : IResource
    {
        public List<AddResourceItem> items { get; set; }

        public string cloudPath{
            get{
                return $"Users/" + User.Instance.ID + "/" + SettingData.S3UserFolderType.Resource.ToString() + "/";
            }
        }
        public SFB.ExtensionFilter[] Extension{
            get{
                return SettingData.EXTENSION_AUDIO;
            }
        }

        private const string defaultSnapshot = "https://assets.example/DefaultResource/2D/icon/Audio_icon.png";

        public bool IsFormatCorrect(AddResourceItem item){
            item.res.main_type = MainType.audio.ToString();

            byte[] arrData;
            arrData = File.ReadAllBytes(item.res.res_url);

            // Sub type comes from the first content check that matches, in the order mp4, mp3,
            // ogg, wav, and the file extension plays no part; a file matching none is rejected
            // with a translated message.
            var isCorrect = true;
            if(TypeCheck.IsMP4(arrData)){
                item.res.sub_type = "mp4";
            }else if(TypeCheck.IsMP3(arrData)){
                item.res.sub_type = "mp3";
            }else if(TypeCheck.IsOGG(arrData)){
                item.res.sub_type = "ogg";
            }else if(TypeCheck.IsWAV(arrData)){
                item.res.sub_type = "wav";
            }else{
                isCorrect = false;
                item.status = LocalizationManager.GetTranslation("Resource/FileFormatNotCorrect");
            } 
            return isCorrect;
        }
        public bool IsProperFileSize(AddResourceItem item){
            FileInfo file = new FileInfo(item.res.res_url);
            long fileSize = file.Length;
            long maxSize = User.Instance.GetMaxSingleAudioFileSize();
            // A size equal to the limit passes. The size is stored as a decimal string before the
            // check, so it is set even on rejection.
            bool hasSetText = fileSize <= maxSize;
            item.res.size = fileSize.ToString();

            if(!hasSetText){
                item.status = LocalizationManager.GetTranslation("Resource/OverFileSize") + MeasuresTools.ConvertBytesToOtherUnit(User.Instance.GetMaxSingleAudioFileSize().ToString(), 2);
            }
            return hasSetText;
        }

        public void PrepareAdditionalFile(AddResourceItem item, System.Action callback){
            // Only mp4 and mp3 go through the encoder; ogg and wav keep their file and are named
            // straight from the path. Both branches set the snapshot to the fixed audio icon.
            if(item.res.sub_type == "mp4" || item.res.sub_type == "mp3"){
                item.res.res_name = Path.GetFileNameWithoutExtension(item.res.res_url);

                EncodeMP3(item, ()=>{
                    FileInfo file = new FileInfo(item.res.res_url);
                    item.res.snapshot_url = defaultSnapshot;
                    callback.Invoke();
                });
            }else{
                FileInfo file = new FileInfo(item.res.res_url);
                item.res.res_name = Path.GetFileNameWithoutExtension(file.Name);
                item.res.snapshot_url = defaultSnapshot;
                callback.Invoke();
            }
        }

        private void EncodeMP3(AddResourceItem item, Action callback){
            string OutputFileDir = FileTools.GetGeneralUploadDirectory();

            // Encoding runs on a background thread against a uniquely named copy in the upload
            // folder, and that copy is removed once the encoder reports back.
            var thread = new Thread(() => {
                string tempPath = Path.Combine(OutputFileDir, Guid.NewGuid().ToString() + item.res.sub_type);
                File.Copy(item.res.res_url, tempPath);
                    
                FFMPEGConverter.Mp3Encoder(
                    Application.streamingAssetsPath,
                    tempPath, 
                    OutputFileDir,
                    (result, log) => {
                        File.Delete(tempPath);

                        // Result handling is queued to Unity's main thread. On success the
                        // encoder's returned text becomes the new local path, otherwise it is
                        // stored as the status. The callback runs in both cases, so callers must
                        // check status.
                        UnityMainThreadDispatcher.Instance().Enqueue(() => {
                            if (result) {
                                item.res.res_url = log;
                            } else {
                                item.status = log;
                            }

                            callback.Invoke();
                        });
                    }
                );
            });

            thread.IsBackground = true;
            thread.Start();
        }

        public void UploadFileToStorage(AddResourceItem item, System.Action callback){
            //路徑拷貝到專案的可寫入路徑
            string fileLocation = Path.Combine(FileTools.GetGeneralUploadDirectory(), Guid.NewGuid().ToString() + Path.GetExtension(item.res.res_url));
            // The GUID name keeps the source extension, so repeated uploads of the same file do
            // not overwrite each other in the upload folder.
            byte[] fileBytes = File.ReadAllBytes(item.res.res_url);
            FileTools.WriteFile(fileBytes, fileLocation);

            FileInfo fileLocationInfo = new FileInfo(fileLocation);

            CloudService.Instance.UploadFile(
                fileLocationInfo.Directory.ToString(), cloudPath, fileLocationInfo.Name,
                (file_url) => {
                    //china中轉站使用
                    if(item.res.sub_type == "mp4"){
                        // For mp4 items the local file at res_url, which after encoding is the
                        // encoder output, is deleted and the sub type relabeled mp3 before res_url
                        // is replaced by the cloud URL.
                        File.Delete(item.res.res_url);
                        item.res.sub_type = "mp3";
                    }

                    item.res.res_url = file_url;
                    callback.Invoke();
                },
                (persent)=>{}
            );
        }

        public JObject PrepareResourceJSON(AddResourceItem item){
            // Platform-specific URL fields and ai_model_id are sent empty and dpi is fixed at 72;
            // the other fields come from values set by the earlier steps.
            var resJObject = new JObject();
            resJObject.Add("user_id", User.Instance.ID);
            resJObject.Add("ai_model_id", "");
            resJObject.Add("main_type", item.res.main_type);
            resJObject.Add("sub_type", item.res.sub_type);
            resJObject.Add("res_url", item.res.res_url);
            resJObject.Add("res_url_fbx", "");
            resJObject.Add("res_url_android", "");
            resJObject.Add("res_url_ios", "");
            resJObject.Add("res_url_osx", "");
            resJObject.Add("res_url_windows", "");
            resJObject.Add("snapshot_url", item.res.snapshot_url);
            resJObject.Add("res_name", item.res.res_name);
            resJObject.Add("size", item.res.size);
            resJObject.Add("editor_license_key", User.Instance.LICENSE);
            resJObject.Add("dpi", "72");
            resJObject.Add("width_height", item.res.width_height);
            return resJObject;
        }
    }
}
