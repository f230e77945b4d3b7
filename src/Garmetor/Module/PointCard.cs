/*
 * Builds, edits and saves a point-card module. Setup parses saved JSON into fields and Point
 * entries, then calls Init. Init has the IPointCardExt load record data, reset each point's
 * collected state, and asynchronously create a background object plus one object per point under
 * this module's GameObject. Go marks the point whose targetID equals target_id as collected. Bake
 * writes the live transforms of the created objects back into JSON that Setup can read again. On
 * destroy, the extension unregisters those objects, releases the points' targets and removes the
 * module from the register.
 */
using Engine;
using Garmetor.Data;
using static Garmetor.Data.ObjectData;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Garmetor.Module
{
    public class PointCard : ModuleBase
    {


        public string moduleID = "";
        public string backgroundID = "" ;
        public string rewardPassword = "";
        public int canRewardPointCount;
        public List<Point> points = new List<Point>();
        /// <summary>
        /// Background transform as read by Setup; when the background object is built, only the
        /// first entry is used.
        /// </summary>
        public List<RectTransformAttr> rectTransform = new List<RectTransformAttr>();


        //运行时
        public GameObject cardObj;
        /// <summary>
        /// Must be set before Init runs, since Init calls it first; Setup assigns a
        /// PointCardExtEditor just before calling Init.
        /// </summary>
        public IPointCardExt ext ;
        /// <summary>
        /// Go compares this against each point's targetID to choose the point to mark.
        /// </summary>
        public string target_id ;


        public override void Init()
        {
            ext.GetRecordData(moduleID, rewardPassword, canRewardPointCount);
            // Collected status is reset before any point object is created, because CreatePointObj
            // picks collectedPointID or uncollectedPointID from isCollected.
            foreach (Point point in points)
            {
                ext.UpdateCollectStatus(point);
            }
            //背景
            ext.CreateBgObj(backgroundID, rectTransform, OnCompleted: (GameObject obj) => { 
            // The callback can run after Init has returned, because creation is awaited. Until it
            // runs, cardObj stays null and Bake writes an empty background array.
            if (obj != null)
                {
                    cardObj = obj;
                    // Passing false keeps the object's local position, rotation and scale relative
                    // to the new parent instead of preserving its world pose.
                    obj.transform.SetParent(gameObject.transform, false);
                    // In Unity UI, earlier siblings are drawn first, so the background stays
                    // behind the points.
                    obj.transform.SetAsFirstSibling();
                }
            });
            //创建点对象
            foreach (Point point in points)
            {
                // Each lambda captures its own loop point, so the object is stored on the point it
                // was created for, even if callbacks finish out of order.
                ext.CreatePointObj(point, OnCompleted: (GameObject obj) => {
                    if (obj != null)
                    {
                        point.pointObj = obj;
                        obj.transform.SetParent(gameObject.transform, false);
                        // Last sibling draws above the background and the points created before
                        // it.
                        obj.transform.SetAsLastSibling();  
                    }
                });
            }
           
        }
        public override void Go()
        {
            // Only the first point whose targetID equals target_id is handled; the break stops the
            // search. If nothing matches, Go changes nothing.
            foreach (Point point in points)
            {
                if (target_id == point.targetID)
                {
                    // ShowCollect sets isCollected before ModifyPointObj reads the point.
                    ext.ShowCollect(point);
                    ext.ModifyPointObj(point);
                    break;
                }
            }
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
            // Transforms are read from the ObjTag's objectData on the created objects, not from
            // the rectTransform fields, so position or size edits made in the editor are what gets
            // saved.
            JArray jarr = new JArray();//背景位置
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
                };
            }
           
            //每个点的位置
            JArray jarr2 = new JArray();
            foreach (Point point in points)
            {
                JArray jarr3 = new JArray();
                // Needs every point's pointObj to exist and carry an ObjTag, so Bake depends on
                // all CreatePointObj callbacks having completed.
                foreach (RectTransformAttr rta in point.pointObj.GetComponent<ObjTag>().objectData.transformAttr.rect_transform)
                {
                    JObject obj = new JObject();
                    obj.Add("position", rta.position);
                    obj.Add("rotation", rta.rotation);
                    obj.Add("scale", rta.scale);
                    obj.Add("size_delta", rta.size_delta);
                    obj.Add("simulated_rotation", rta.simulated_rotation);
                    jarr3.Add(obj);
                }
                JObject obj2 = new JObject();
                obj2.Add("targetID", point.targetID);
                obj2.Add("rectTransform", jarr3);
                obj2.Add("collectedPointID", point.collectedPointID);
                obj2.Add("uncollectedPointID", point.uncollectedPointID);
                jarr2.Add(obj2);
            }

            // Stores resource ids, not URLs, so on reload Setup takes the backgroundID /
            // collectedPointID branches rather than the URL branches.
            JObject obj3 = new JObject();
            obj3.Add("name", "point_card");
            obj3.Add("moduleID", moduleID);
            obj3.Add("backgroundID", backgroundID);
            obj3.Add("rewardPassword", rewardPassword);
            obj3.Add("canRewardPointCount", canRewardPointCount);
            obj3.Add("points", jarr2);
            obj3.Add("rectTransform", jarr);
            return obj3;
        }

        public override void Setup(JObject json)
        {
            ext = new PointCardExtEditor();
            moduleID = json["moduleID"].ToString();
            //背保存的是url，编辑器里转为id
            if (json["image_url"] != null)
            {
                // Example: an empty "image_url" gives "PointCard_Background". A non-empty URL is
                // resolved through GetImageID, which returns "" when no resource matches.
                backgroundID = string.IsNullOrEmpty(json["image_url"].ToString()) ? "PointCard_Background" : ext.GetImageID(json["image_url"].ToString());
            }
            else
            {
                backgroundID = json["backgroundID"].ToString();
            }

            // The "rectTransform" key must be present; a missing key makes the foreach fail.
            foreach (var rt in json["rectTransform"])
            {
                RectTransformAttr rect = new RectTransformAttr();
                {
                    rect.position = rt["position"].ToString();
                    rect.rotation = rt["rotation"].ToString();
                    rect.scale = rt["scale"].ToString();
                    // Reads "size_dalta" when that key exists and falls back to "size_delta", so
                    // JSON with either spelling loads. Bake always writes "size_delta".
                    rect.size_delta = rt["size_dalta"] == null ? rt["size_delta"].ToString() : rt["size_dalta"].ToString();
                    rect.simulated_rotation = rt["simulated_rotation"].ToString();
                };
                rectTransform.Add(rect);
            }
            foreach (var item in json["points"])
            {
                Point point = new Point();
                point.targetID = item["targetID"].ToString();
                RectTransformAttr rect = new RectTransformAttr();
                // One RectTransformAttr is reused for every entry, so later entries overwrite
                // earlier fields. The point ends up with exactly one rect, holding the last
                // entry's values, which is the one CreatePointObj reads.
                foreach (var rt in item["rectTransform"])
                {
                    rect.position = rt["position"].ToString();
                    rect.rotation = rt["rotation"].ToString();
                    rect.scale = rt["scale"].ToString();
                    rect.size_delta = rt["size_dalta"] == null ? rt["size_delta"].ToString() : rt["size_dalta"].ToString();
                    rect.simulated_rotation = rt["simulated_rotation"].ToString();
                }
                point.rectTransform.Add(rect);

                if (item["collected_point_url"] != null)
                {
                    // Example: an empty URL passes "PointCard_Point_After" to GetImageID. That
                    // string matches neither special key, so a resource search runs. If it returns
                    // "", the next line restores the default id.
                    point.collectedPointID = ext.GetImageID(string.IsNullOrEmpty(item["collected_point_url"].ToString()) ? "PointCard_Point_After" : item["collected_point_url"].ToString());
                    point.collectedPointID = string.IsNullOrEmpty(point.collectedPointID) ? "PointCard_Point_After" : point.collectedPointID;
                    // The URL branch also expects "uncollected_point_url" to be present whenever
                    // "collected_point_url" is.
                    point.uncollectedPointID = ext.GetImageID(string.IsNullOrEmpty(item["uncollected_point_url"].ToString()) ? "PointCard_Point_Before" : item["uncollected_point_url"].ToString());
                    point.uncollectedPointID = string.IsNullOrEmpty(point.uncollectedPointID) ? "PointCard_Point_Before" : point.uncollectedPointID;
                }
                else
                {
                    point.collectedPointID = item["collectedPointID"].ToString();
                    point.uncollectedPointID = item["uncollectedPointID"].ToString();
                }
                points.Add(point);
            }
            rewardPassword = json["rewardPassword"].ToString().UnicodeToString(); 
            // The explicit cast requires "canRewardPointCount" to be present and convertible to
            // int.
            canRewardPointCount = (int)json["canRewardPointCount"];
            // Init runs last, after ext, ids, transforms and points are all filled in.
            Init();

        }
    }
    /// <summary>
    /// One collectable slot on the card, holding its target, the two image ids and, once created,
    /// its scene object.
    /// </summary>
    public class Point
    {
        public GameObject pointObj;
        /// <summary>
        /// Object creation reads only index 0, so the list must hold at least one entry.
        /// </summary>
        public List<RectTransformAttr> rectTransform = new List<RectTransformAttr>();
        public string targetID;
        public string collectedPointID = "";
        public string uncollectedPointID = "";
        /// <summary>
        /// Chooses which image id CreatePointObj uses: collectedPointID when true,
        /// uncollectedPointID when false.
        /// </summary>
        public bool isCollected;
    }

    /// <summary>
    /// Editor-side extension. Record data, Dispose and DeletePointObj do nothing here, and
    /// collected state only toggles the isCollected flag.
    /// </summary>
    public class PointCardExtEditor : IPointCardExt
    {
        public void GetRecordData(string cardID, string rewardPassword, int canRewardPointCount)
        {

        }
        /// <summary>
        /// Two literal key names map straight to the default point images. Any other string is
        /// first matched exactly against each resource's res_url. If that fails, the first resource
        /// whose res_id occurs inside the string is returned. With no match at all, the result is
        /// "".
        /// </summary>
        public string  GetImageID(string url)
        {
            if (url == "uncollected_point_url")
            {
                return "PointCard_Point_Before";
            }
            else if (url == "collected_point_url")
            {
                return "PointCard_Point_After";
            }
            else
            {
                foreach (var item in DataStorage.Instance.UserResourceData.GetAllData())
                {
                    var resourceData = item as ResourceData;
                    if (resourceData.res_url == url)
                    {
                        return resourceData.res_id;
                    }
                }
                // The substring pass runs only after no exact URL match, so an exact match always
                // wins over a containment match.
                foreach (var item in DataStorage.Instance.UserResourceData.GetAllData())
                {
                    var resourceData = item as ResourceData;
                    if (url.Contains(resourceData.res_id))
                    {
                        return resourceData.res_id;
                    }
                }
                return "";
            }
            
        }
        public void UpdateCollectStatus(Point point)
        {
            point.isCollected = false;

        }
        public void ShowCollect(Point point)
        {
            point.isCollected = true;

        }
        /// <summary>
        /// Builds the background asynchronously and always reports through OnCompleted: null for an
        /// empty id, otherwise the new GameObject.
        /// </summary>
        public async void CreateBgObj(string id, List<RectTransformAttr> rectTransforms, Action<GameObject> OnCompleted)
        {
            if (string.IsNullOrEmpty(id))
            {
                OnCompleted(null);
                return;
            }
            ResourceData resourceData = null;
            // There is no break, so with duplicate res_id values the last match is used.
            foreach (var item in DataStorage.Instance.UserResourceData.GetAllData())
            {
                ResourceData temp = item as ResourceData;
                if (temp.res_id == id)
                {
                    resourceData = temp;
                }
            }
            // Only the first transform entry is used, so rectTransforms must not be empty.
            ObjectData objectData = DataHelper.Instance.GetEmptyObjectData2D(resourceData, rectTransforms[0].position.AsVec3(), rectTransforms[0].rotation.AsQuat(), rectTransforms[0].scale.AsVec3(), rectTransforms[0].size_delta.AsVec2(), rectTransforms[0].simulated_rotation.AsVec3());
            GameObject go = new GameObject();
            await ObjFactory.Instance.Create(objectData, go);
            // Unity's overloaded == treats a destroyed GameObject as null, so tagging is skipped
            // if the object was destroyed during creation. OnCompleted is still invoked.
            if (go != null)
            {
                EngineObject.AddEngineTag(go, objectData, ObjectType.Type2D);
                go.AddComponent<ModuleObjTag>();
            }
            OnCompleted(go);
        }
        /// <summary>
        /// Chooses the image id from isCollected, so UpdateCollectStatus or ShowCollect must run
        /// first to get the intended image.
        /// </summary>
        public async void CreatePointObj(Point point, Action<GameObject> OnCompleted)
        {
            ResourceData resourceData = null;
            foreach (var item in DataStorage.Instance.UserResourceData.GetAllData())
            {
                ResourceData temp = item as ResourceData;
                if (temp.res_id == (point.isCollected ? point.collectedPointID : point.uncollectedPointID))
                {
                    resourceData = temp;
                }
            }
            // When no resource has the chosen id, the default image for the current state is
            // fetched by its fixed id.
            if (resourceData == null)
            {
                resourceData = point.isCollected ? DataStorage.Instance.UserResourceData.GetDataById("PointCard_Point_After") as ResourceData : DataStorage.Instance.UserResourceData.GetDataById("PointCard_Point_Before") as ResourceData;
                    
            }
            ObjectData objectData = DataHelper.Instance.GetEmptyObjectData2D(resourceData, point.rectTransform[0].position.AsVec3(), point.rectTransform[0].rotation.AsQuat(), point.rectTransform[0].scale.AsVec3(), point.rectTransform[0].size_delta.AsVec2(), point.rectTransform[0].simulated_rotation.AsVec3());
            GameObject go = new GameObject();
            await ObjFactory.Instance.Create(objectData, go);
            if (go != null)
            {
                EngineObject.AddEngineTag(go, objectData, ObjectType.Type2D);
                go.AddComponent<ModuleObjTag>();
            }
            OnCompleted(go);
        }
        public void ModifyBgObj(GameObject obj, string id, List<RectTransformAttr> rectTransforms)
        {
            ResourceData resourceData = null;
            foreach (var item in DataStorage.Instance.UserResourceData.GetAllData())
            {
                ResourceData temp = item as ResourceData;
                if (temp.res_id == id)
                {
                    resourceData = temp;
                }
            }
            ObjectData objectData = DataHelper.Instance.GetEmptyObjectData2D(resourceData, rectTransforms[0].position.AsVec3(), rectTransforms[0].rotation.AsQuat(), rectTransforms[0].scale.AsVec3(), rectTransforms[0].size_delta.AsVec2(), rectTransforms[0].simulated_rotation.AsVec3());
        }
        public void ModifyPointObj(Point point)
        {
            ResourceData resourceData = null;
            foreach (var item in DataStorage.Instance.UserResourceData.GetAllData())
            {
                ResourceData temp = item as ResourceData;
                if (temp.res_id == point.targetID)
                {
                    resourceData = temp;
                }
            }
            ObjectData objectData = DataHelper.Instance.GetEmptyObjectData2D(resourceData, point.rectTransform[0].position.AsVec3(), point.rectTransform[0].rotation.AsQuat(), point.rectTransform[0].scale.AsVec3(), point.rectTransform[0].size_delta.AsVec2(), point.rectTransform[0].simulated_rotation.AsVec3());
        }

        public void DeletePointObj(Point point)
        {

        }
        /// <summary>
        /// Unregisters and disposes the EngineTag of the background and of every created point. It
        /// frees point targets, refreshes the editor's target list and finally removes the module
        /// from ModuleRegister. Called from OnDestroy.
        /// </summary>
        public void RemoveObj(PointCard pointCard)
        {
            if (pointCard.cardObj != null)
            {
                EngineObject.objects.Remove(pointCard.cardObj.GetComponent<EngineTag>());
                pointCard.cardObj.GetComponent<EngineTag>().Dispose();
            }
            foreach (var point in pointCard.points)
            {
                if (point.pointObj != null)
                {
                    EngineObject.objects.Remove(point.pointObj.GetComponent<EngineTag>());
                    point.pointObj.GetComponent<EngineTag>().Dispose();
                    //将target从currentData中移除
                    if (point.targetID != EngineStatus.currentSceneData.target_ids[0])
                    {
                        // Reached only when the point's target differs from the first entry of the
                        // scene's target_ids; that first entry is never released here. Otherwise
                        // the target is marked unused and removed from the scene's list.
                        TargetData targetData = DataStorage.Instance.TargetData.GetDataById(point.targetID) as TargetData;
                        targetData.isUse = false;
                        EngineStatus.currentSceneData.target_ids.Remove(targetData.target_id);

                    }
                }
            }
            // The resource box is refreshed only in the editor state, so the released targets show
            // up again there.
            if (MainMono.Instance.currentState.GetType() == typeof(EditState))
            {
                ((MainMono.Instance.currentState.basicMediator) as EditMediator).RefreshResourceBox(ResourceBox.ResType.Target);
            }
            ModuleRegister.Instance.RemoveModule(pointCard);

        }
        
        public void Dispose()
        {

        }

    }

}
