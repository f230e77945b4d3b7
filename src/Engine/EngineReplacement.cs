/*
 * Swaps one scene object for a new one built from different resource data. The new object keeps
 * the old one's transform, parent and direct children, and the swap is recorded as one undo step.
 * The old object is deleted only after its children are moved out, and they are put back under the
 * new object once it is created and parented.
 */
using static Behaviour.TriggerClick;
using Garmetor.Data;
using Newtonsoft.Json.Linq;
using System.Linq;
using UnityEngine;

namespace Engine
{
    public class EngineReplacement
    {
        public static async void ReplaceObj(GameObject preObj, ResourceData newRes, Hierarchy hierarchy)
        {
            Loading.Instance.ShowSimple();
            ObjectData objectData;
            if (EngineStatus.CurrentViewMode == Mode.Mode3D)
            {
                objectData = DataHelper.Instance.GetEmptyObjectData3D(newRes,
                    position: Vector3.zero,
                    rotation: Quaternion.Euler(Vector3.zero),
                    scale: Vector3.one,
                    simulatedRotation: Vector3.zero);
            }
            else
            {
                objectData = DataHelper.Instance.GetEmptyObjectData2D(newRes,
                    position: Vector2.zero,
                    rotation: Quaternion.Euler(Vector3.zero),
                    scale: Vector3.one,
                    sizeDelta: Vector3.one * (-1),
                    simulatedRotation: Vector3.zero);
            }

            // The transform and parent id come from the old object's data, so the new object
            // appears in the same place in the hierarchy.
            objectData.transformAttr = preObj.GetComponent<EngineTag>().ObjectData.transformAttr;
            objectData.generalAttr.obj_parent_id = preObj.GetComponent<EngineTag>().ObjectData.generalAttr.obj_parent_id;

            //////////////Redo Object
            JObject preSortJSON = hierarchy.HierarchyItemToJSON();
            preSortJSON.Add("AddObjs", preObj.GetComponent<EngineTag>().ObjectData.ToJson());
            preSortJSON.Add("RemoveObjs", new JObject { { "id", objectData.generalAttr.obj_id } });
            var preObjID = preObj.GetComponent<EngineTag>().ObjectData.generalAttr.obj_id;
            Behaviour.TriggerClick.ClickEvent oldClickEvent = null;
            // If several click events target the old object, only the last match is removed. No
            // click event is carried over to the new object.
            foreach (var item in TriggerBroker.Instance.clickTrigger.clickEvents)
            {
                if (item.objID == preObj.GetComponent<ObjTag>().obj_id)
                {
                    oldClickEvent = item;
                }
            }
            if (oldClickEvent != null)
            {
                TriggerBroker.Instance.clickTrigger.RemoveEvent(oldClickEvent.ev);
            }
            var children = preObj.GetComponentsInChildren<EngineTag>(true).ToList();
            // Only direct children are moved out; deeper descendants travel with them.
            children = children.Where(item => item.transform.parent == preObj.transform).ToList();
            foreach (var item in children)
            {
                hierarchy.PutObjectOutsideChild(item);
            }


            // This runs after the children are detached, so deleting the old object does not take
            // them with it.
            EngineObject.CleanObject(preObj.GetComponent<EngineTag>(), false);
            hierarchy.AddObjectToHierarchy(EngineStatus.CurrentViewMode, objectData, null);
            GameObject tempObject = new GameObject();
            await ObjFactory.Instance.Create(objectData, tempObject);
            EngineObject.AddEngineTag(tempObject, objectData, EngineStatus.CurrentViewMode == Mode.Mode3D ? ObjectType.Type3D : ObjectType.Type2D);
            hierarchy.leftPanel.AddObjectToProject(objectData);

            //set parent
            if (!string.IsNullOrEmpty(objectData.generalAttr.obj_parent_id))
            {
                foreach (EngineTag target in EngineObject.objects)
                {
                    if (target.ObjectData.generalAttr.obj_id == objectData.generalAttr.obj_parent_id)
                    {
                        // Passing false applies the copied local transform relative to the found
                        // parent.
                        tempObject.transform.SetParent(target.gameObject.transform, false);
                    }
                }
            }
            foreach (var item in children)
            {
                // Each detached child is put back under the new object, in the order it was
                // detached.
                hierarchy.PutObjectInsideChild(tempObject.GetComponent<EngineTag>(), item);
            }

            hierarchy.CombineHierarchyDataWithObject(EngineStatus.CurrentViewMode, objectData, tempObject);
            EngineSelection.Objects = new System.Collections.Generic.List<GameObject> { tempObject };

            // The redo state mirrors the undo state: the current hierarchy, with the new object to
            // add and the old object's id to remove.
            JObject curSortJSON = hierarchy.HierarchyItemToJSON();
            curSortJSON.Add("AddObjs", objectData.ToJson());
            curSortJSON.Add("RemoveObjs", new JObject { { "id", preObjID } });
            EngineUndoHelper.RecordReplace(new EngineUndoHelper.ModifyCatch
            {
                obj = null,
                preJSON = preSortJSON,
                aftJSON = curSortJSON
            });
            EngineUndo.Instance.Renew();
            Loading.Instance.Remove();

        }

    }
}
