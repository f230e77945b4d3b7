/*
 * Keeps a static clipboard of cloned ObjectData records. CopyObject first writes the live state of
 * every component back into each object's data, then clones each eligible selected root and all of
 * its eligible descendants. PasteObject runs Clone only when the view mode matches the one
 * recorded at copy time. Clone gives each record a fresh id and name, rewires the parent ids of
 * its descendants, builds the objects asynchronously, reparents them and selects them. Clone then
 * replaces the clipboard with fresh clones, so later pastes do not reuse records already bound to
 * created objects. DuplicateObject does copy and paste in one call.
 */
using static Behaviour.TriggerClick;
using Garmetor.Data;
using Garmetor.Module;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Engine
{
    public class EngineCopyPaste
    {
        /// <summary>
        /// The view mode recorded by Init; a paste is ignored while the editor is in another mode.
        /// </summary>
        private static Mode copyMode;
        /// <summary>
        /// Null until Init first runs. Each parent record comes before its descendants, and Clone
        /// relies on that order to rewrite parent ids and reparent.
        /// </summary>
        private static List<ObjectData> catchObjs;

        #region copy
        public static void CopyObject()
        {
            Init();
            // Live transforms, materials and component settings are baked into ObjectData first,
            // so the clones capture the current state rather than stale data.
            SaveObjects();
            catchObjs = new List<ObjectData>();
            if (EngineSelection.Objects.Count > 0)
            {
                foreach (GameObject myObject in EngineSelection.Objects)
                {
                    ObjectData objInfo = myObject.GetComponent<EngineTag>().ObjectData;
                    // Modules, cameras, scenes, curve cells and web views are never copied. An
                    // object whose ancestor is also selected is skipped here, so only the topmost
                    // selected object acts as a root.
                    if (!IsModule(myObject) && !IsSomeObjChild(myObject) && !IsCamera(objInfo) && !IsScene(objInfo) && !IsCell(objInfo) && !IsWebView(objInfo))
                    {
                        catchObjs.Add(myObject.GetComponent<EngineTag>().ObjectData.Clone());
                        // The root record is added first, followed by its subtree, which keeps the
                        // parent-before-child order.
                        catchObjs.AddRange(Getchildren(myObject.GetComponent<EngineTag>().ObjectData));
                    }
                }
            }
        }

        /// <summary>
        /// Walks the data hierarchy rather than the transforms, matching each object's ObjTag
        /// parent id against this id. Recursion only follows accepted children, so an excluded
        /// child drops out together with its whole subtree. The result is depth-first: each child,
        /// then its descendants.
        /// </summary>
        private static List<ObjectData> Getchildren(ObjectData objectData)
        {
            List<ObjectData> objectDatas = new List<ObjectData>();

            foreach (EngineTag item in EngineObject.objects)
            {   
                if (item.GetComponent<ObjTag>().obj_parent_id == objectData.generalAttr.obj_id && !IsModule(item.gameObject) && !IsCamera(item.ObjectData) && !IsScene(item.ObjectData) && !IsCell(item.ObjectData) && !IsWebView(item.ObjectData))
                {
                    objectDatas.Add(item.GetComponent<EngineTag>().ObjectData.Clone());
                    objectDatas.AddRange(Getchildren(item.GetComponent<EngineTag>().ObjectData));
                }
            }
  
            return objectDatas;
        }

        public static void Init()
        {
            copyMode = EngineStatus.CurrentViewMode;
            catchObjs = new List<ObjectData>();
        }

        /// <summary>
        /// Collects every Transform above the object, excluding its own, and returns true if any of
        /// them belongs to a selected object.
        /// </summary>
        private static bool IsSomeObjChild(GameObject myObject)
        {
            var mytag = myObject.GetComponent<EngineTag>();
            var myTransform = myObject.GetComponentsInParent<Transform>().ToList().Where(item => item.gameObject != myObject).ToArray();
            foreach (var targetObj in EngineSelection.Objects)
            {
                foreach (var t in myTransform)
                {
                    if (t.gameObject == targetObj)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// An object counts as a module if it has either a ModuleBase or a ModuleObjTag component.
        /// </summary>
        private static bool IsModule(GameObject myObject)
        {
            bool answer = false;
            if (myObject.GetComponent<ModuleBase>() != null || myObject.GetComponent<ModuleObjTag>() != null)
            {
                answer = true;
            }
            return answer;
        }

        private static bool IsCamera(ObjectData objectData)
        {
            bool answer = false;
            if (objectData.resourceData.main_type == "camera")
            {
                answer = true;
            }
            return answer;
        }

        private static bool IsScene(ObjectData objectData)
        {
            bool answer = false;
            if (objectData.resourceData.main_type == "scene")
            {
                answer = true;
            }
            return answer;
        }

        private static bool IsWebView(ObjectData objectData)
        {
            bool answer = false;
            if (objectData.resourceData.main_type == "webview")
            {
                answer = true;
            }
            return answer;
        }

        private static bool IsCell(ObjectData objectData)
        {
            bool answer = false;
            if (objectData.resourceData.main_type == "curve_cell")
            {
                answer = true;
            }
            return answer;
        }
        #endregion
        #region paste
        /// <summary>
        /// GC.Collect and UnloadUnusedAssets run even when nothing is pasted. Clone is async void,
        /// so they run once Clone reaches its first await, not after pasting finishes.
        /// </summary>
        public static void PasteObject(Hierarchy hierarchy)
        {
            if (catchObjs != null && EngineStatus.CurrentViewMode == copyMode)
            {
                Clone(hierarchy);
            }
            GC.Collect();
            Resources.UnloadUnusedAssets();
        }

        public static void DuplicateObject(Hierarchy hierarchy)
        {
            // CopyObject calls Init again itself. The mode recorded is the current one, so the
            // mode check that PasteObject makes is not needed here.
            Init();
            CopyObject();
            Clone(hierarchy);
        }

        /// <summary>
        /// Mutates the clipboard records in place: ids, names and parent ids are rewritten before
        /// the objects are built from them. Being async void, it cannot be awaited, and callers
        /// return while objects are still being created.
        /// </summary>
        private static async void Clone(Hierarchy hierarchy)
        {
            // An empty clipboard returns before the loading indicator is shown.
            if (catchObjs.Count == 0) return;
            Loading.Instance.ShowSimple();

            Dictionary<ObjectData, GameObject> creatObjDic = new Dictionary<ObjectData, GameObject>();

            foreach (ObjectData objectData in catchObjs)
            {
                string newID;
                string orginID;
                newID = Guid.NewGuid().ToString();
                orginID = objectData.generalAttr.obj_id;
                objectData.generalAttr.obj_id = newID;
                objectData.generalAttr.obj_name = FindUniqueName(objectData.generalAttr.obj_name);
                // The blockly uid follows the new id only for referenced objects; otherwise it is
                // cleared.
                objectData.blocklyAttr.uid = objectData.blocklyAttr.reference ? objectData.generalAttr.obj_id : "";
                // Points every record that named the old id as its parent at the new id. Example:
                // with parent A followed by child B, processing A changes B's parent from A to A'.
                // When B is processed later, the reparent loop below finds A'. A copied root keeps
                // its original parent id, so its copy lands under the same parent.
                foreach (var i in catchObjs)
                {
                    if (i.generalAttr.obj_parent_id == orginID)
                    {
                        i.generalAttr.obj_parent_id = newID;
                    }
                }

                hierarchy.AddObjectToHierarchy(copyMode, objectData, null);
                GameObject tempObject = new GameObject();
                // Creation is awaited before tagging, so the object is registered in
                // EngineObject.objects before any later child searches for it as a parent.
                await ObjFactory.Instance.Create(objectData, tempObject);
                EngineObject.AddEngineTag(tempObject, objectData, copyMode == Mode.Mode3D ? ObjectType.Type3D : ObjectType.Type2D);
                hierarchy.leftPanel.AddObjectToProject(objectData);
                creatObjDic.Add(objectData, tempObject);

                //set parent
                if (!string.IsNullOrEmpty(objectData.generalAttr.obj_parent_id))
                {
                    foreach (EngineTag target in EngineObject.objects)
                    {
                        if (target.ObjectData.generalAttr.obj_id == objectData.generalAttr.obj_parent_id)
                        {
                            // Passing false keeps the stored local transform values relative to
                            // the new parent. If no parent is found, the object stays at the scene
                            // root.
                            tempObject.gameObject.transform.SetParent(target.gameObject.transform, false);
                        }
                    }
                }


            }

            List<GameObject> objects = new List<GameObject>();

            // A second pass runs once every object exists, so hierarchy data is combined with
            // fully created and parented objects.
            foreach (ObjectData objectData in catchObjs)
            {
                hierarchy.CombineHierarchyDataWithObject(copyMode, objectData, creatObjDic[objectData]);
                objects.Add(creatObjDic[objectData]);
            }

            EngineSelection.Objects = objects;
            RenewObjectData();
            Loading.Instance.Remove();
        }

        /// <summary>
        /// Swaps the clipboard for clones of the mutated records. The next paste therefore edits
        /// new records, and its names derive from this paste's names: for example, "Cube (1)" is
        /// stripped back to "Cube" by FindUniqueName.
        /// </summary>
        private static void RenewObjectData()
        {
            List<ObjectData> objectDatas = new List<ObjectData>();

            foreach (var objects in catchObjs)
            {
                objectDatas.Add(objects.Clone());
            }

            catchObjs = objectDatas;
        }

        /// <summary>
        /// Runs only when the current scene has objects, and skips the scene object itself. Each
        /// branch keys on main_type and serialises one kind of component state into the object's
        /// ObjectData: modules, bezier followers, 3D transforms, curves, models, lights, audio,
        /// text, web views and images.
        /// </summary>
        private static void SaveObjects()
        {
            if (EngineStatus.currentSceneData.objs.Count > 0)
            {
                foreach (EngineTag objectItem in EngineObject.objects)
                {
                    if (objectItem.ObjectData.resourceData.main_type == "scene") continue;

                    // Saved module object parameters
                    if (objectItem.ObjectData.resourceData.main_type == "module")
                    {
                        JObject moduleJObject = new JObject { { "module", objectItem.GetComponent<ModuleBase>().Bake() } };
                        objectItem.ObjectData.typeAttr = moduleJObject;
                    }

                    // Bezier followers 设置位移进度为起点
                    if (objectItem.GetComponent<BezierFollower>() != null)
                    {
                        objectItem.GetComponent<BezierFollower>().SetProgress(0);
                    }

                    // Saving Pos, Rot, Scale of 3D objs
                    if (objectItem.ObjectData.generalAttr.obj_type == "3d" && objectItem.GetComponent<TransformRecorder>() != null)
                    {
                        // Only 3D objects that carry a TransformRecorder have their local
                        // position, rotation and scale, plus the recorder's replacement rotation,
                        // captured.
                        objectItem.ObjectData.transformAttr = DataHelper.Instance.GetCustomTransformAttr3D(
                        objectItem.transform.localPosition,
                        objectItem.transform.localRotation,
                        objectItem.transform.localScale,
                        objectItem.GetComponent<TransformRecorder>().GetReplaceRotation());
                    }

                    // Curve
                    if (objectItem.ObjectData.resourceData.main_type == "curve")
                    {
                        objectItem.ObjectData.typeAttr = objectItem.GetComponent<BezierCurve>().Bake();
                    }

                    // Model
                    if (objectItem.ObjectData.resourceData.main_type == "model")
                    {
                        objectItem.ObjectData.materialAttr.materials = MaterialManager.Instance.SerializeMaterial(objectItem.gameObject);
                        // Save Animation
                        if (objectItem.GetComponent<AnimationManager>() != null)
                        {
                            objectItem.GetComponent<AnimationManager>().SaveJSON();
                            objectItem.ObjectData.animationAttr = objectItem.GetComponent<AnimationManager>().materialsJSON;
                        }
                    }

                    // Light
                    if (objectItem.ObjectData.resourceData.main_type == "light" && objectItem.GetComponent<LightObj>() != null)
                    {
                        objectItem.ObjectData.typeAttr = objectItem.GetComponent<LightObj>().Back();
                    }

                    // Music Player
                    if (objectItem.ObjectData.resourceData.main_type == "audio" && objectItem.TryGetComponent(out MusicPlayer musicPlayer))
                    {
                        objectItem.ObjectData.typeAttr = musicPlayer.ToJSON();
                    }

                    // Text Obj
                    if (objectItem.ObjectData.resourceData.main_type == "text")
                    {
                        TextObj textObj = null;
                        if (objectItem.ObjectData.generalAttr.obj_type == "3d")
                        {
                            // For 3D text, the TextObj is looked up from the parents of the first
                            // renderer, so this expects at least one renderer. Nothing is written
                            // if no TextObj is found.
                            textObj = objectItem.GetComponent<EngineTag>().renderers[0].GetComponentInParent<TextObj>();
                        }
                        else
                        {
                            textObj = objectItem.GetComponent<TextObj>();
                        }
                        if (textObj != null) objectItem.ObjectData.typeAttr = textObj.ToJSON();
                    }

                    // Web View Obj
                    if (objectItem.ObjectData.resourceData.main_type == "webview")
                    {
                        WebViewObj webviewObj = null;
                        if (objectItem.ObjectData.generalAttr.obj_type == "3d")
                        {
                            webviewObj = objectItem.GetComponent<EngineTag>().renderers[0].GetComponentInParent<WebViewObj>();
                        }
                        else
                        {
                            webviewObj = objectItem.GetComponent<WebViewObj>();
                        }
                        if(webviewObj!=null) objectItem.ObjectData.typeAttr = webviewObj.ToJSON();
                    }

                    // Image Obj
                    if (objectItem.ObjectData.resourceData.main_type == "image" &&
                        objectItem.GetComponent<EngineTag>().ObjectData.resourceData.sub_type != "gif" &&
                        objectItem.ObjectData.generalAttr.obj_type == "3d")
                    {
                        // Only non-gif 3D images get this flag. It is true when the sprite
                        // material's _ZSwitch int is 0.
                        objectItem.ObjectData.typeAttr["transparent"] = objectItem.GetComponent<SpriteRenderer>().material.GetInt("_ZSwitch").Equals(0);
                    }
                }
            }
        }

        /// <summary>
        /// Strips an existing " (n)" suffix before choosing a new one. Example: for "Cube (2)", '('
        /// is at index 5 and Substring(0, 4) gives "Cube", dropping the space too. ApplyUnusedName
        /// then adds a new suffix.
        /// </summary>
        private static string FindUniqueName(string objName)
        {
            if (isContentIndex(objName))
            {
                int objNumberIndex = objName.LastIndexOf('(');
                return ApplyUnusedName(objName.Substring(0, objNumberIndex - 1));
            }
            return ApplyUnusedName(objName);
        }

        /// <summary>
        /// Returns true only when the last '(' is past index 0, a space sits right before it, and
        /// the text between the last '(' and the last ')' parses as a non-negative int. "Cube (2)"
        /// passes, while "Cube(2)" and "(2)" do not.
        /// </summary>
        private static bool isContentIndex(string objName)
        {
            int objNumberIndexStart = objName.LastIndexOf('(');
            int objNumberIndexEnd = objName.LastIndexOf(')');
            string spaceChar = "not correct pattern";

            if (objNumberIndexStart > 0)
            {
                spaceChar = objName.Substring(objNumberIndexStart - 1, 1);
            }
            else
            {
                return false;
            }

            if (objName.Contains("(") && objName.Contains(")") && objName.Contains(" "))
            {
                if (objNumberIndexStart != -1 && objNumberIndexEnd != -1 && spaceChar == " ")
                {
                    if (int.TryParse(objName.Substring(objNumberIndexStart + 1, objNumberIndexEnd - objNumberIndexStart - 1), out int ans))
                    {
                        if (ans >= 0)
                            return true;
                        else
                            return false;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Compares candidates with GameObject names, not obj_name, in a single pass starting from
        /// count 1. A suffix is always added, even when the base name is unused. Example: with
        /// objects "Cube (1)" and "Cube (2)" in that order, the result is "Cube (3)".
        /// </summary>
        private static string ApplyUnusedName(string originName)
        {
            int count = 1;

            for (int i = 0; i < EngineObject.objects.Count; i++)
            {
                if (originName + " (" + count.ToString() + ")" == EngineObject.objects[i].name)
                {
                    count += 1;
                }
            }
            return originName + " (" + count.ToString() + ")";
        }

        #endregion
    }
}
