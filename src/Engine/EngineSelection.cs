/*
 * Holds the static list of selected scene objects and keeps their outlines in step with it. Every
 * OutlineMaterial under a selected object is enabled, and those under deselected objects are
 * disabled. Changes arrive through the Objects setter, AddObj or RemoveObj, and each change fires
 * OnSelectChange with a copy of the previous list and the new one. The Objects getter and setter
 * subscribe Undo to EngineUndoHelper.OnUpdate when they first create the list, so recorded
 * selection states can be restored. GetTargets and GetTargetsIncludeCam turn the selection into
 * transforms, skipping scene objects and module parts.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Engine
{
    public class EngineSelection
    {
        /// <summary>
        /// Raised after each change with the arguments (copy of the old selection, new selection).
        /// </summary>
        public static Action<List<GameObject>, List<GameObject>> OnSelectChange;
        /// <summary>
        /// Null at the start and after Dispose. The Objects getter and setter subscribe Undo only
        /// when they find this null.
        /// </summary>
        static List<GameObject> objects;
        public static List<GameObject> Objects
        {
            get
            {
                if (objects == null)
                {
                    EngineUndoHelper.OnUpdate += Undo;
                    objects = new List<GameObject>();
                }
                return objects;
            }
            set
            {
                if (objects == null)
                {
                    EngineUndoHelper.OnUpdate += Undo;
                    objects = new List<GameObject>();
                }
                // Outlines of the previous selection are switched off before the new ones are
                // switched on, so an object that appears in both lists ends up outlined.
                foreach (GameObject g in objects)
                {
                    OutlineMaterial[] outlines = g.GetComponentsInChildren<OutlineMaterial>();
                    foreach (OutlineMaterial outline in outlines)
                    {
                        outline.GetComponent<OutlineMaterial>().enabled = false;
                    }
                }
                foreach (GameObject g in value)
                {
                    // An object whose res_id is "camera" gets no outline while the view aspect is
                    // First. Every object assigned here must carry an EngineTag with ObjectData.
                    if (g.GetComponent<EngineTag>().ObjectData.res_id != "camera" || EngineStatus.currentViewAspect != ViewAspect.First)
                    {
                        OutlineMaterial[] outlines = g.GetComponentsInChildren<OutlineMaterial>();
                        foreach (OutlineMaterial outline in outlines)
                        {
                            outline.GetComponent<OutlineMaterial>().enabled = true;
                        }
                    }
                }
                // The old list is copied before the assignment. The new list is stored by
                // reference, so later AddObj or RemoveObj calls also change the list the caller
                // passed in.
                var oldValue = new List<GameObject>(objects);
                objects = value;
                OnSelectChange?.Invoke(oldValue, objects);
            }
        }
        /// <summary>
        /// Adds one object if it is absent, outlines it and fires OnSelectChange. A duplicate is
        /// ignored and raises no event. No undo record is made here.
        /// </summary>
        public static void AddObj(GameObject obj)
        {

            if (objects == null)
            {
                objects = new List<GameObject>();
            }
            if (!objects.Contains(obj))
            {
                var oldValue = new List<GameObject>(objects);
                objects.Add(obj);
                OutlineMaterial[] outlines = obj.GetComponentsInChildren<OutlineMaterial>();
                foreach (OutlineMaterial outline in outlines)
                {
                    outline.GetComponent<OutlineMaterial>().enabled = true;
                }
                OnSelectChange?.Invoke(oldValue, objects);
            }
        }
        /// <summary>
        /// Mirror of AddObj: removes the object and disables its outlines, and does nothing if the
        /// object is not selected.
        /// </summary>
        public static void RemoveObj(GameObject obj)
        {
            if (objects == null)
            {
                objects = new List<GameObject>();
            }
            if (objects.Contains(obj))
            {
                var oldValue = new List<GameObject>(objects);
                objects.Remove(obj);
                OutlineMaterial[] outlines = obj.GetComponentsInChildren<OutlineMaterial>();
                foreach (OutlineMaterial outline in outlines)
                {
                    outline.GetComponent<OutlineMaterial>().enabled = false;
                }
                OnSelectChange?.Invoke(oldValue, objects);
            }
        }

        /// <summary>
        /// Returns the transforms of selected objects that tools may act on. An object is dropped
        /// if its ObjTag mainType is "scene" or "camera", or if it has a ModuleObjTag. Each
        /// selected object must carry an ObjTag.
        /// </summary>
        public static Transform[] GetTargets()
        {
            var trans = Objects
                .Where(item =>
                    {
                        return item.GetComponent<ObjTag>().mainType != "scene"
                        && item.GetComponent<ObjTag>().mainType != "camera"
                        && !item.transform.TryGetComponent<ModuleObjTag>(out _);
                    })
                .Select(g => g.transform)
                .ToArray();
            return trans;
        }

        /// <summary>
        /// Uses the same filter as GetTargets but keeps camera objects.
        /// </summary>
        public static Transform[] GetTargetsIncludeCam()
        {
            var trans = Objects
                .Where(item =>
                    {
                        return item.GetComponent<ObjTag>().mainType != "scene"
                        && !item.transform.TryGetComponent<ModuleObjTag>(out _);
                    })
                .Select(g => g.transform)
                .ToArray();
            return trans;
        }

        public static void Dispose()
        {
            // Left empty as at the start, so the next first access subscribes Undo again.
            objects = null;
            EngineUndoHelper.OnUpdate -= Undo;
            OnSelectChange = null;
        }

        /// <summary>
        /// Restores a recorded selection. Only the first token is read; when its Action is
        /// "Selection", its Value is a list of obj_id strings. Each id is matched against
        /// EngineObject.objects, and the result follows the order of Value, with unmatched ids
        /// skipped. Assigning through Objects updates outlines and fires OnSelectChange.
        /// </summary>
        public static void Undo(List<JToken> jToken)
        {
            if (jToken[0]["Action"].ToString() == "Selection")
            {
                List<GameObject> enginetag = new List<GameObject>();
                var jarr = jToken[0]["Value"];
                foreach (JToken j in jarr)
                {

                    foreach (var g in EngineObject.objects)
                    {
                        if (g.ObjectData.generalAttr.obj_id == j.ToString())
                        {
                            enginetag.Add(g.gameObject);
                        }
                    }
                }
                Objects = enginetag;
            }
        }
    }
}
