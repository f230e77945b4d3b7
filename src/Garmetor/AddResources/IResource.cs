/*
 * Defines the steps an audio, image or video resource handler supplies to validate, prepare and
 * upload a local file, and carries each pending upload as an AddResourceItem whose fields those
 * steps fill in.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using UnityEngine;
using Garmetor.Data;

namespace Garmetor.AddResources{
    public interface IResource
    {
        List<AddResourceItem> items {get; set;}

        string cloudPath {get;}
        SFB.ExtensionFilter[] Extension {get;}

        bool IsFormatCorrect(AddResourceItem item);
        bool IsProperFileSize(AddResourceItem item);
        void PrepareAdditionalFile(AddResourceItem item, System.Action callback);
        void UploadFileToStorage(AddResourceItem item, System.Action callback);
        JObject PrepareResourceJSON(AddResourceItem uploadedItem);

        /// <summary>
        /// 新增一個model/ image/ video
        /// </summary>
        public AddResourceItem AddNewItem(string url){
            // Default interface method: creates the list on first use, then appends an item whose
            // resource URL and target image URL both start as the given local path, and returns it
            // for the checks that follow.
            if(items == null){
                items = new List<AddResourceItem>();
            }
            AddResourceItem resourceImage = new AddResourceItem();
            resourceImage.res = new ResourceData(){
                res_url = url
            };
            resourceImage.targetRes = new TargetData(){
                image_url = url
            };
            items.Add(resourceImage);

            return resourceImage;
        }
    }

    public class AddResourceItem{
        public int uid; // user_resource_id
        public ResourceData res;
        public TargetData targetRes;
        public Texture2D tex2D;
        public string status;
        public string ai_model_id = "";
    }
}
