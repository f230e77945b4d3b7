/*
 * Owns the scene objects for every control point of one BezierCurve. SetUp and UpdateFromJSON
 * create, for each curve cell, a child GameObject with an ObjTag, an engine tag and an
 * EngineBezierCell, then register the group with EngineBezierCurve for drawing. AddCell and
 * DelCell change the curve and the cells list together, bake the curve before and after, and
 * record the pair as one undo step. modifyType chooses what a click on a selected group does,
 * isSelect follows the selection state of its cells, and moving the group's own transform
 * refreshes every BezierFollower on this curve.
 */
using Garmetor.Data;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using UnityEngine;
using System;

namespace Engine
{
    public class EngineBezierCellGroup : MonoBehaviour
    {
        /// <summary>
        /// Raised after a cell has been added or deleted.
        /// </summary>
        public Action OnCellUpdate;
        public enum ModifyType { Add, Delete, Move }

        public ModifyType tempModifyType = ModifyType.Move;
        public ModifyType modifyType = ModifyType.Move;
        public bool isSelect = false;

        /// <summary>
        /// When false, EngineBezierCurve skips this group in all drawing passes.
        /// </summary>
        public bool isEnable = true;

        public BezierCurve bezierCurve;
        /// <summary>
        /// Kept in the same order as bezierCurve.cells: SetUp follows the curve's order, AddCell
        /// inserts at the same index in both, and DelCell removes from both.
        /// </summary>
        public List<EngineBezierCell> cells;

        public void SetUp(BezierCurve _bezierCurve)
        {
            cells = new List<EngineBezierCell>();
            bezierCurve = _bezierCurve;

            ResourceData cellResourceData = DataStorage.Instance.UserResourceData.GetDataById("Curve_Cell") as ResourceData;
            foreach (var item in bezierCurve.cells)
            {
                // The object data's rotation reads the pre-minus-next handle difference as Euler
                // angles, while the transform below takes the cell's stored rotation and a scale
                // of half the handle distance; e.g. handles at (0,0,-2) and (0,0,2) give scale 2.
                ObjectData objectData = DataHelper.Instance.GetEmptyObjectData3D(cellResourceData, item.pos, Quaternion.Euler(item.preVector - item.nextVector), Vector3.one * (item.preVector.magnitude + item.nextVector.magnitude) / 2, item.preVector - item.nextVector);
                GameObject child = new("cell");
                // Links the cell's object data to the group's own ObjTag as parent.
                objectData.generalAttr.obj_parent_id = gameObject.GetComponent<ObjTag>().obj_id;
                child.AddComponent<ObjTag>().SetUp(objectData);
                child.transform.SetParent(gameObject.transform);
                child.transform.position = item.pos;
                child.transform.rotation = item.rotation;
                child.transform.localScale = Vector3.one * (item.nextVector - item.preVector).magnitude / 2;
                EngineBezierCell cell = child.AddComponent<EngineBezierCell>();
                cell.SetUp(this, item);

                EngineObject.AddEngineTag(child, objectData, ObjectType.Type3D);
                cells.Add(cell);
            }

            EngineBezierCurve.Instance.AddGroup(this);
        }

        /// <summary>
        /// Adds a control point at index, or at the end for -1, to both the curve and cells; the
        /// curve is baked before and after so undo can restore it as a whole. The curve cell is
        /// built from the child's transform after parenting, so the position is in world space
        /// while the Euler angles and scale are local to the group.
        /// </summary>
        public void AddCell(Vector3 pos, Quaternion rotation, Vector3 scale, Vector3 simulatedRotation, int index = -1)
        {
            JObject curveJSON = bezierCurve.Bake();

            ResourceData cellResourceData = DataStorage.Instance.UserResourceData.GetDataById("Curve_Cell") as ResourceData;
            ObjectData objectData = DataHelper.Instance.GetEmptyObjectData3D(cellResourceData, pos, rotation, scale, simulatedRotation);
            GameObject child = new("cell");
            objectData.generalAttr.obj_parent_id = gameObject.GetComponent<ObjTag>().obj_id;
            child.AddComponent<ObjTag>().SetUp(objectData);
            child.transform.SetParent(gameObject.transform);
            child.transform.position = pos;
            child.transform.rotation = rotation;
            child.transform.localScale = scale;
            EngineBezierCell cell = child.AddComponent<EngineBezierCell>();
            if (index == -1)
            {
                cell.SetUp(this, bezierCurve.AddCell(child.transform.position, child.transform.localEulerAngles, child.transform.localScale, -1));
                cells.Add(cell);
            }
            else
            {
                cell.SetUp(this, bezierCurve.AddCell(child.transform.position, child.transform.localEulerAngles, child.transform.localScale, index));
                cells.Insert(index, cell);
            }

            EngineObject.AddEngineTag(child, objectData, ObjectType.Type3D);

            JObject curveJSONTwo = bezierCurve.Bake();
            List<EngineUndoHelper.ModifyCatch> modifyCatches = new List<EngineUndoHelper.ModifyCatch>();
            modifyCatches.Add(new EngineUndoHelper.ModifyCatch { obj = gameObject, preJSON = curveJSON, aftJSON = curveJSONTwo });
            EngineUndoHelper.RecordModify(modifyCatches);


            OnCellUpdate?.Invoke();
        }

        public void DelCell(EngineBezierCell cell)
        {
            // A curve keeps at least two points: at two or fewer, deletion shows an alert and
            // changes nothing.
            if (bezierCurve.cells.Count <= 2)
            {
                PopupView.ShowSimpleAlarmPopup("EditPage/Inspector/CurvePointLimit");
                return;
            }
            JObject curveJSONPre = bezierCurve.Bake();

            cells.Remove(cell);

            // A selected cell is first taken out of the selection, recording that change for undo.
            if (EngineSelection.Objects.Contains(cell.gameObject))
            {
                List<GameObject> temp = new List<GameObject>(EngineSelection.Objects);
                temp.Remove(cell.gameObject);

                if (EngineSelection.Objects != temp)
                {
                    EngineUndoHelper.RecordSelection(EngineSelection.Objects, temp);
                }

                EngineSelection.Objects = temp;
            }

            // Unity destroys the object at the end of the frame, and cell.bezierCell still holds
            // its data for the next line.
            Destroy(cell.gameObject);

            bezierCurve.DelCell(cell.bezierCell);

            JObject curveJSONAft = bezierCurve.Bake();
            List<EngineUndoHelper.ModifyCatch> modifyCatches = new List<EngineUndoHelper.ModifyCatch>();
            modifyCatches.Add(new EngineUndoHelper.ModifyCatch { obj = gameObject, preJSON = curveJSONPre, aftJSON = curveJSONAft });
            EngineUndoHelper.RecordModify(modifyCatches);

            OnCellUpdate?.Invoke();
        }

        public void CycleSwitch(bool _isCycle)
        {
            bezierCurve.CycleSwitch(_isCycle);
        }

        /// <summary>
        /// Rebuilds the curve from JSON: clears the selection, unregisters from drawing, tears down
        /// every cell object, then reads each node as five strings in the order pre handle,
        /// position, next handle, up vector and rotation, plus the is_cycle flag. Lengths and
        /// points are recomputed for the whole curve before new cell objects are made from it, and
        /// the group registers for drawing again.
        /// </summary>
        public void UpdateFromJSON(JObject json)
        {
            EngineSelection.Objects = new List<GameObject>();
            EngineBezierCurve.Instance.DelGroup(this);

            for (int i = cells.Count - 1; i >= 0; i--)
            {
                EngineObject.CleanObject(cells[i].gameObject.GetComponent<EngineTag>(), true);
                Destroy(cells[i].gameObject);
            }

            bezierCurve.cells = new();

            foreach (var item in json["nodes"])
            {
                BezierCurve.BezierCell c = new()
                {
                    preVector = item[0].ToString().AsVec3(),
                    pos = item[1].ToString().AsVec3(),
                    nextVector = item[2].ToString().AsVec3(),
                    upVector = item[3].ToString().AsVec3(),
                    rotation = item[4].ToString().AsQuat()
                };

                // The handler looks up its cell's index at call time, so it stays right after
                // inserts or deletes shift the cell.
                c.OnUpdate += () =>
                {
                    bezierCurve.UpdatePartialLength(bezierCurve.cells.IndexOf(c));
                    bezierCurve.UpdatePartialPoints(bezierCurve.cells.IndexOf(c));
                };

                bezierCurve.cells.Add(c);
            }

            bezierCurve.isCycle = (bool)json["is_cycle"];
            bezierCurve.UpdateLength();
            bezierCurve.UpdatePoints();

            cells = new List<EngineBezierCell>();

            ResourceData cellResourceData = DataStorage.Instance.UserResourceData.GetDataById("Curve_Cell") as ResourceData;
            foreach (var item in bezierCurve.cells)
            {
                ObjectData objectData = DataHelper.Instance.GetEmptyObjectData3D(cellResourceData, item.pos, Quaternion.Euler(item.preVector - item.nextVector), Vector3.one * (item.preVector.magnitude + item.nextVector.magnitude) / 2, item.preVector - item.nextVector);
                GameObject child = new("cell");
                objectData.generalAttr.obj_parent_id = gameObject.GetComponent<ObjTag>().obj_id;
                child.AddComponent<ObjTag>().SetUp(objectData);
                child.transform.SetParent(gameObject.transform);
                child.transform.position = item.pos;
                child.transform.rotation = item.rotation;
                child.transform.localScale = Vector3.one * (item.nextVector - item.preVector).magnitude / 2;

                EngineObject.AddEngineTag(child, objectData, ObjectType.Type3D);

                EngineBezierCell cell = child.AddComponent<EngineBezierCell>();
                cell.SetUp(this, item);
                cells.Add(cell);
            }

            EngineBezierCurve.Instance.AddGroup(this);
        }

        /// <summary>
        /// Refreshes every follower on this curve when the group's own transform changed, then
        /// clears the flag so this runs once per change.
        /// </summary>
        public void Update()
        {
            if (transform.hasChanged)
            {
                foreach (EngineTag item in EngineObject.objects)
                {
                    if (item.GetComponent<BezierFollower>() != null && item.GetComponent<BezierFollower>().bezierCurve == bezierCurve)
                    {
                        item.GetComponent<BezierFollower>().UpdatePos();
                    }
                }
                transform.hasChanged = false;
            }
        }

        /// <summary>
        /// Called by each cell on every selection change.
        /// </summary>
        public void CheckSelect()
        {
            isSelect = false;
            foreach (var item in cells)
            {
                isSelect = isSelect || item.isSelect;
            }
        }

        /// <summary>
        /// Sorts the drag corners into min and max so any drag direction works, then returns true
        /// as soon as one control point's screen position, passed through
        /// EngineObjController.ToPoint, lies inside; e.g. a drag from (100,50) to (20,80) becomes
        /// (20,50)-(100,80).
        /// </summary>
        public bool TryRangeSelect(Vector2 startPt, Vector2 endPt)
        {
            Vector2 minPt = new Vector2(startPt.x < endPt.x ? startPt.x : endPt.x, startPt.y < endPt.y ? startPt.y : endPt.y);
            Vector2 maxPt = new Vector2(startPt.x < endPt.x ? endPt.x : startPt.x, startPt.y < endPt.y ? endPt.y : startPt.y);

            foreach (var item in bezierCurve.cells)
            {
                Vector2 unityScreen = EngineObjController.Instance.ToPoint(Camera.main.WorldToScreenPoint(item.pos));
                if (unityScreen.x >= minPt.x && unityScreen.x <= maxPt.x && unityScreen.y >= minPt.y && unityScreen.y <= maxPt.y)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Signals the curve's deletion, unregisters from drawing only if the renderer still
        /// exists, and clears the selection.
        /// </summary>
        private void OnDestroy()
        {
            bezierCurve.OnDelete?.Invoke();
            if (EngineBezierCurve.Instance != null)
            {
                EngineBezierCurve.Instance.DelGroup(this);
            }
            EngineSelection.Objects = new List<GameObject>();
        }
    }
}
