/*
 * Builds and saves an editor scratch-card module. Setup parses JSON into the background transform,
 * retry flag, reward password and a list of ScratcherCard entries, each with awards, then calls
 * Init. Init has the IScratchCardExt load record data, create the background, and for each card
 * choose a reward index and create the scratch object. A Scratcher component attached to that
 * object receives the chosen award and follows the object's transform updates. Bake writes the
 * live transforms and awards back in the format Setup reads.
 */
using Engine;
using Garmetor.Data;
using static Garmetor.Data.ObjectData;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Garmetor.Module
{
    public class ScratchCard : ModuleBase
    {
        public string moduleID = "";
        public string backgroundID = "";
        /// <summary>
        /// Background transform loaded by Setup and passed to CreateBgObj.
        /// </summary>
        public List <RectTransformAttr> bRectTransform = new List<RectTransformAttr>();
        public bool allowRetry;
        public string rewardPassword = "";
        /// <summary>
        /// Stays null until Setup fills it, and Init iterates it, so Setup must run before Init.
        /// </summary>
        public List<ScratcherCard> cards;

        //运行时
        public GameObject cardObj;
        /// <summary>
        /// Reassigned for each created card, so after all callbacks it refers to the Scratcher of
        /// the card whose creation finished last.
        /// </summary>
        public Scratcher scratcher;
        public IScratchCardExt ext;

        public override void Init()
        {
            ext.GetRecordData(moduleID, rewardPassword, allowRetry);
            // No background object is requested when backgroundID is null or empty; cardObj then
            // stays null and Bake writes an empty array.
            if (!string.IsNullOrEmpty(backgroundID))
            {
                ext.CreateBgObj(gameObject, backgroundID, bRectTransform, OnCompleted: (GameObject obj) =>
                {
                    cardObj = obj;
                    obj.transform.SetAsFirstSibling();
                });
            }
            foreach (var card in cards)
            {
                // The reward index is chosen before the object exists and captured by the
                // callback, so each card keeps the award picked for it.
                int rewardID = ext.GetRewardID(card.awards);
                ext.CreateScratcherObj(gameObject, card.scratchID, card.sRectTransform, OnCompleted: (GameObject obj) =>
                {
                    if (obj != null)
                    {
                        obj.transform.SetAsLastSibling();
                        card.scratchObj = obj;

                        //挂载组件

                        scratcher = card.scratchObj.AddComponent<Scratcher>();

                        // The handler is assigned before Scratcher.Init, so it is already in place
                        // when Init runs.
                        scratcher.OnShowReward = ext.ShowReward;
                        scratcher.Init(ext, card.scratchObj, card.awards[rewardID],  20);
                        // Subscribing to the controller's transform updates lets the Scratcher
                        // call UpdateAward whenever the scratch object is moved or resized.
                        obj.GetComponent<EngineTag>().controller2D.OnTransUpdate += scratcher.UpdateAward;
                    }
                });
            }

 
        }
        public override void Go()
        {

        }
        public override void Dispose()
        {
            ext.Dispose();
        }
        protected override void OnDestroy()
        {
            ext.RemoveObj(this);         
            base.OnDestroy();
        }

        public override JObject Bake()
        {
            JArray jarr = new JArray();
            JArray jarr2 = new JArray();
            if (cardObj != null)
            {
                foreach (RectTransformAttr rta in cardObj.GetComponent<ObjTag>().objectData.transformAttr.rect_transform)
                {
                    JObject obj = new JObject();
                    obj.Add("position", rta.position);
                    obj.Add("rotation", rta.rotation);
                    obj.Add("scale", rta.scale);
                    obj.Add("size_delta", rta.size_delta);
                    obj.Add("simulated_rotation", rta.simulated_rotation);
                    jarr.Add(obj);
                }
            }

            foreach (ScratcherCard card in cards)
            {
                JArray jarr3 = new JArray();
                // Needs every card's scratchObj to exist with an ObjTag, so Bake depends on all
                // creation callbacks having completed.
                foreach (RectTransformAttr rta in card.scratchObj.GetComponent<ObjTag>().objectData.transformAttr.rect_transform)
                {
                    JObject obj = new JObject();
                    obj.Add("position", rta.position);
                    obj.Add("rotation", rta.rotation);
                    obj.Add("scale", rta.scale);
                    obj.Add("size_delta", rta.size_delta);
                    obj.Add("simulated_rotation", rta.simulated_rotation);
                    jarr3.Add(obj);
                }
                JArray jarr4 = new JArray();
                foreach (ScratchAward award in card.awards)
                {
                    JObject obj = new JObject();
                    obj.Add("awardID", award.awardID);
                    obj.Add("probability", award.probability);
                    // scaleType is saved as the enum name, which Setup turns back into the enum
                    // with Enum.Parse.
                    obj.Add("scaleType", award.scaleType.ToString());
                    jarr4.Add(obj);
                }
                JObject obj2 = new JObject();
                obj2.Add("scratchID", card.scratchID);
                obj2.Add("sRectTransform", jarr3);
                obj2.Add("awards", jarr4);
                jarr2.Add(obj2);
            }
                
            JObject obj3 = new JObject();
            obj3.Add("name", "scratch_card");
            obj3.Add("moduleID", moduleID);
            obj3.Add("backgroundID", backgroundID);
            obj3.Add("bRectTransform", jarr);
            obj3.Add("allowRetry", allowRetry);
            obj3.Add("rewardPassword", rewardPassword);
            obj3.Add("cards", jarr2);
            return obj3;
        }

        public override void Setup(JObject json)
        {
            ext = new ScratchCardExtEditor();
            moduleID = json["moduleID"].ToString();
            backgroundID = json["backgroundID"].ToString();
            foreach (var rt in json["bRectTransform"])
            {
                RectTransformAttr rect = new RectTransformAttr();
                {
                    rect.position = rt["position"].ToString();
                    rect.rotation = rt["rotation"].ToString();
                    rect.scale = rt["scale"].ToString();
                    // Accepts either "size_dalta" or "size_delta"; the former wins when both are
                    // present.
                    rect.size_delta = rt["size_dalta"] == null ? rt["size_delta"].ToString() : rt["size_dalta"].ToString();
                    rect.simulated_rotation = rt["simulated_rotation"].ToString();
                };
                bRectTransform.Add(rect);
            }
            allowRetry = (bool)json["allowRetry"];
            rewardPassword = json["rewardPassword"].ToString().UnicodeToString();
            cards = new List<ScratcherCard>();
            foreach (var item in json["cards"])
            {
                ScratcherCard card = new ScratcherCard();
                if (item["image_url"] != null)
                {
                    // An "image_url" value is resolved first: empty gives "ScratchCard_Default",
                    // otherwise GetImageID is used. The block below then replaces the result
                    // whenever a "scratchID" key is also present.
                    card.scratchID = string.IsNullOrEmpty(item["image_url"].ToString()) ? "ScratchCard_Default" : ext.GetImageID(item["image_url"].ToString());
                }
                if(item["scratchID"] != null) { 
                    card.scratchID = item["scratchID"].ToString();
                };
                // "sRectTransform" is optional; when it is absent the card keeps an empty list.
                if (item["sRectTransform"] != null)
                {
                    foreach (var rt in item["sRectTransform"])
                    {
                        RectTransformAttr rect = new RectTransformAttr();
                        {
                            rect.position = rt["position"].ToString();
                            rect.rotation = rt["rotation"].ToString();
                            rect.scale = rt["scale"].ToString();
                            rect.size_delta = rt["size_dalta"] == null ? rt["size_delta"].ToString() : rt["size_dalta"].ToString();
                            rect.simulated_rotation = rt["simulated_rotation"].ToString();
                        };
                        card.sRectTransform.Add(rect);
                    }
                }


                card.awards = new List<ScratchAward>();
                foreach (var aw in item["awards"])
                {
                    ScratchAward award = new ScratchAward()
                    {
                        scaleType = (Scale_type)System.Enum.Parse(typeof(Scale_type), aw["scaleType"].ToString()),
                        probability = (float)aw["probability"]
                    };
                    if (aw["image_url"] != null)
                    {
                        // Example: an empty "image_url" gives "AcratchCard_Default". Without an
                        // "image_url" key, the saved awardID is used as is.
                        award.awardID = string.IsNullOrEmpty(aw["image_url"].ToString()) ? "AcratchCard_Default" : ext.GetImageID(aw["image_url"].ToString());
                    }
                    else
                    {
                        award.awardID = aw["awardID"].ToString();
                    }
                    card.awards.Add(award);
                }
                cards.Add(card);
            }
            // Init runs after ext and cards are in place, since it depends on both.
            Init();
          
        }
    }


    /// <summary>
    /// One scratch area: its image id and transform, its possible awards, and the scene object
    /// created for it.
    /// </summary>
    public class ScratcherCard
    {
        public GameObject scratchObj;
        /// <summary>
        /// Init indexes this list with the reward id returned by GetRewardID.
        /// </summary>
        public List<ScratchAward> awards;
        public string scratchID = "";
        public List<RectTransformAttr> sRectTransform = new List<RectTransformAttr>();


    }
    /// <summary>
    /// One possible prize. probability and scaleType are saved by Bake and read back by Setup.
    /// </summary>
    public class ScratchAward
    {
        public string awardID = "";
        public float probability;
        public Scale_type scaleType;
    }
}
