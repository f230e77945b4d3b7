/*
 * Applies a partial JSON description onto an existing scene object, updating both its ObjTag data
 * and its live components. Modify handles four optional sections independently. The generalAttr
 * section writes the name, parent, flags and active state; transformAttr sets the 3D transform or
 * the rect transform for the current orientation. The typeAttr section passes settings to light or
 * text objects, and for video and 3D image objects writes the object's current state back into the
 * JSON; nodes update a Bezier group. An absent section or key leaves that value unchanged.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class ObjModifyer
{
    /// <summary>
    /// 依原始物件資訊修改物件
    /// </summary>
    /// <param name="obj">目標物件</param>
    /// <param name="objJSON">原始物件資訊</param>
    public static void Modify(GameObject obj, JObject objJSON)
    {
            //oobj_name
            if (objJSON["generalAttr"] != null)
            {
                // Renaming happens only when the incoming name differs from the stored one; a name
                // for which ContainsUnicodeFormat is true is first passed through UnicodeToString.
                if (objJSON["generalAttr"]["obj_name"] != null && objJSON["generalAttr"]["obj_name"].ToString() != obj.GetComponent<ObjTag>().objectData.generalAttr.obj_name)
                {
                    var jObjectName = objJSON["generalAttr"]["obj_name"].ToString().ContainsUnicodeFormat() ? objJSON["generalAttr"]["obj_name"].ToString().UnicodeToString() : objJSON["generalAttr"]["obj_name"].ToString();
                    var cObjectName = objJSON["generalAttr"]["obj_name"].ToString().ContainsUnicodeFormat() ? objJSON["generalAttr"]["obj_name"].ToString().UnicodeToString() : objJSON["generalAttr"]["obj_name"].ToString();
                    // The resulting name goes both into the stored data and to EngineTag.SetName.
                    obj.GetComponent<ObjTag>().objectData.generalAttr.obj_name = cObjectName;
                    obj.GetComponent<Engine.EngineTag>().SetName(jObjectName);
                }

                if (objJSON["generalAttr"]["obj_parent_id"] != null)
                {
                    obj.GetComponent<ObjTag>().objectData.generalAttr.obj_parent_id = objJSON["generalAttr"]["obj_parent_id"].ToString();
                }

                //logic
                if (objJSON["generalAttr"]["logic"] != null)
                {
                    // The (bool) cast throws if the token cannot convert to a boolean.
                    obj.GetComponent<ObjTag>().objectData.generalAttr.logic = (bool)objJSON["generalAttr"]["logic"];
                }

                //interactable
                if (objJSON["generalAttr"]["interactable"] != null)
                {
                    obj.GetComponent<ObjTag>().objectData.generalAttr.interactable = (bool)objJSON["generalAttr"]["interactable"];
                }

                //isFold
                if (objJSON["generalAttr"]["isFold"] != null)
                {
                    obj.GetComponent<ObjTag>().objectData.generalAttr.isFold = (bool)objJSON["generalAttr"]["isFold"];
                }

                //active
                if (objJSON["generalAttr"]["active"] != null)
                {
                    // The stored flag and the GameObject's active state are changed together.
                    obj.GetComponent<ObjTag>().objectData.generalAttr.active = (bool)objJSON["generalAttr"]["active"];
                    obj.SetActive((bool)objJSON["generalAttr"]["active"]);
                }
            }

            //transformAttr
            if (objJSON["transformAttr"] != null)
            {
                //Refresh Object
                if (((JArray)objJSON["transformAttr"]["transform"]).Count > 0)
                {
                    // Entries 0, 1 and 2 are read as position, rotation and scale, and
                    // simulated_rotation must also exist. The casts above require both transform
                    // and rect_transform whenever transformAttr is present.
                    obj.transform.localPosition = objJSON["transformAttr"]["transform"][0].ToString().AsVec3();
                    obj.transform.localRotation = objJSON["transformAttr"]["transform"][1].ToString().AsQuat();
                    obj.transform.localScale = objJSON["transformAttr"]["transform"][2].ToString().AsVec3();
                    obj.GetComponent<TransformRecorder>().SetReplaceRotation(objJSON["transformAttr"]["simulated_rotation"].ToString().AsVec3());
                }
 
                // UI version
                if (((JArray)objJSON["transformAttr"]["rect_transform"]).Count > 0)
                {
                    // The rect entry is chosen by where the current orientation sits in the
                    // project's orientation list. With two orientations and the current one
                    // second, index is 1; if the current one is not listed, FindIndex gives -1 and
                    // the lookup fails.
                    int index = Engine.EngineStatus.currentProjectData.orientation.FindIndex(item => item == Engine.EngineStatus.CurrentOrientation);
                    var rt = obj.GetComponent<RectTransform>();
                    rt.anchoredPosition3D = objJSON["transformAttr"]["rect_transform"][index]["position"].ToString().AsVec3();
                    rt.localRotation = objJSON["transformAttr"]["rect_transform"][index]["rotation"].ToString().AsQuat();
                    rt.localScale = objJSON["transformAttr"]["rect_transform"][index]["scale"].ToString().AsVec3();
                    obj.GetComponent<TransformRecorder>().SetReplaceRotation(objJSON["transformAttr"]["rect_transform"][index]["simulated_rotation"].ToString().AsVec3());
                    // A size_delta of (-1, -1) means keep the existing size.
                    if (objJSON["transformAttr"]["rect_transform"][index]["size_delta"].ToString().AsVec2() != new Vector2(-1f, -1f))
                    {
                        rt.sizeDelta = objJSON["transformAttr"]["rect_transform"][index]["size_delta"].ToString().AsVec2();
                    }
                }
            }

            //typeAttr
            if (objJSON["typeAttr"] != null)
            {
                //light
                if (obj.GetComponent<LightObj>() != null)
                {
                    // The whole typeAttr object goes to LightObj.Review, and the gizmo is
                    // refreshed afterwards.
                    obj.GetComponent<LightObj>().Review((JObject)objJSON["typeAttr"]);
                    //refresh light gizmo
                    obj.GetComponentInChildren<Engine.EngineLightGizmo>().ChangeLightType(true);
                }

                //text
                if (obj.GetComponent<Engine.EngineTag>().ObjectData.resourceData.main_type == "text")
                {
                    TextObj text = null;
                    // 3D text looks upward from the first renderer for a TextObj, inactive ones
                    // included, while 2D text must carry it on the object itself; if none is
                    // found, the text update is skipped.
                    if (obj.GetComponent<Engine.EngineTag>().ObjectData.generalAttr.obj_type == "3d")
                    {
                        text = obj.GetComponent<Engine.EngineTag>().renderers[0].GetComponentInParent<TextObj>(true);
                    }
                    else
                    {
                        text = obj.GetComponent<TextObj>();
                    }

                    if (text != null)
                    {
                        text.Review((JObject)objJSON["typeAttr"]);
                    }
                }

                //video
                if (obj.GetComponent<Engine.EngineTag>().ObjectData.resourceData.main_type == "video")
                {
                    if (obj.GetComponent<Engine.EngineTag>().ObjectData.resourceData.sub_type == "youtube")
                    {
                        WebViewObj webViewObj = obj.GetComponentInChildren<WebViewObj>();
                        // For video the direction reverses: typeAttr in the caller's JSON is
                        // overwritten with the object's current state, so anyone reading objJSON
                        // afterwards sees the live values rather than what was sent.
                        objJSON["typeAttr"] = new Newtonsoft.Json.Linq.JObject
                        {
                            { "show_controller", webViewObj.GetControllerActive() }   
                        };
                    }
                    else
                    {
                        MoviePlayerItem movie = obj.GetComponentInChildren<MoviePlayerItem>();
                        objJSON["typeAttr"] = movie.Review();
                    }
                }
                
                //image是否透明
                if (obj.GetComponent<Engine.EngineTag>().ObjectData.resourceData.main_type == "image" 
                    && obj.GetComponent<Engine.EngineTag>().ObjectData.generalAttr.obj_type == "3d")
                {
                    // transparent is written as true when the sprite material's _ZSwitch integer
                    // is 0, and false otherwise.
                    objJSON["typeAttr"]["transparent"] = obj.GetComponent<SpriteRenderer>().material.GetInt("_ZSwitch") == 0;
                }
            }

            //nodes
            if (objJSON["nodes"] != null)
            {
                // The whole JSON is passed on, not only the nodes section.
                obj.GetComponent<Engine.EngineBezierCellGroup>().UpdateFromJSON(objJSON);
            }
    }
}
