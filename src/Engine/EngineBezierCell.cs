/*
 * Turns one control point of a Bezier curve into a scene object with a small box collider.
 * Whenever its transform moves, the point's position, rotation and tangent handles are rewritten
 * from it, and the curve and every BezierFollower on the same curve are refreshed. While the
 * owning EngineBezierCellGroup is selected, a left click deletes the point in Delete mode or
 * inserts a new one on the clicked segment in Add mode. Drags on the position, rotation and scale
 * handles are bracketed by OnDragStart and OnDragEnd, which record the group's object data before
 * and after for undo. SetUp hooks these events once, and OnDestroy unhooks them.
 */
using Garmetor.Data;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Engine
{
    public class EngineBezierCell : MonoBehaviour, IGLClick
    {
        /// <summary>
        /// Set by the selection-change handler: true only while this cell's own GameObject is in
        /// the selected list.
        /// </summary>
        public bool isSelect = false;

        public Action<int> OnclickLine;

        [SerializeField] public BezierCurve.BezierCell bezierCell;
        public EngineBezierCellGroup group;

        BoxCollider boxCollider;

        /// <summary>
        /// Filled by OnDragStart with the group's pre-drag JSON and completed by OnDragEnd; null
        /// until the first drag starts.
        /// </summary>
        private List<EngineUndoHelper.ModifyCatch> modifyCatches;

        public void SetUp(EngineBezierCellGroup _group, BezierCurve.BezierCell _bezierCell)
        {
            group = _group;
            bezierCell = _bezierCell;

            // UpdatePos and Update later reset the size to 0.05 divided by lossyScale.x, which
            // keeps the collider at about 0.05 world units; e.g. at lossyScale.x 0.5 the local
            // size becomes 0.1.
            boxCollider = gameObject.AddComponent<BoxCollider>();
            boxCollider.size = Vector3.one * 0.05f;

            // Each registration made here is removed again in OnDestroy.
            EngineSelection.OnSelectChange += OnObjectSelect;

            ClickSelect.AddIGLClick(this);

            AssignAllDelegate();
        }

        private void OnObjectSelect(List<GameObject> pre, List<GameObject> obj)
        {
            isSelect = false;
            foreach (var o in obj)
            {
                if (o == gameObject)
                {
                    isSelect = true;
                }
            }

            // The group recomputes its own isSelect from all its cells, so it counts as selected
            // when any one cell is.
            group.CheckSelect();
        }

        /// <summary>
        /// Rebuilds this cell's curve data from the transform. The handles lie one unit back and
        /// forward along the rotated z axis, scaled by localScale.x: at position (0,0,0), no
        /// rotation and scale 2, preVector is (0,0,-2) and nextVector (0,0,2). upVector sits 0.2
        /// above pos in the rotated frame.
        /// </summary>
        public void UpdatePos()
        {
            Matrix4x4 m44 = Matrix4x4.TRS(Vector3.zero, transform.rotation, Vector3.one);
            Vector3 pre = m44.MultiplyPoint(new Vector3(0, 0, -1.0f));
            Vector3 next = m44.MultiplyPoint(new Vector3(0, 0, 1.0f));
            Vector3 up = m44.MultiplyPoint(new Vector3(0, 0.2f, 0));
            bezierCell.preVector = pre.normalized * transform.localScale.x + transform.position;
            bezierCell.nextVector = next.normalized * transform.localScale.x + transform.position;
            bezierCell.pos = transform.position;
            bezierCell.upVector = up + transform.position;
            bezierCell.rotation = transform.rotation;
            boxCollider.size = Vector3.one * 0.05f / transform.lossyScale.x;
            // OnUpdate runs before followers are refreshed so they read the updated curve; the
            // handlers that UpdateFromJSON attaches recompute this cell's partial length and
            // points.
            bezierCell.OnUpdate();
            foreach (EngineTag item in EngineObject.objects)
            {
                if (item.GetComponent<BezierFollower>() != null
                && item.GetComponent<BezierFollower>().bezierCurve == group.bezierCurve)
                {
                    item.GetComponent<BezierFollower>().UpdatePos();
                }
            }
        }

        private void Update()
        {
            // Same rebuild as UpdatePos, done only when the transform changed; clearing hasChanged
            // afterwards stops it from repeating every frame.
            if (transform.hasChanged)
            {
                Matrix4x4 m44 = Matrix4x4.TRS(Vector3.zero, transform.rotation, Vector3.one);
                Vector3 pre = m44.MultiplyPoint(new Vector3(0, 0, -1.0f));
                Vector3 next = m44.MultiplyPoint(new Vector3(0, 0, 1.0f));
                Vector3 up = m44.MultiplyPoint(new Vector3(0, 0.2f, 0));
                bezierCell.preVector = pre.normalized * transform.localScale.x + transform.position;
                bezierCell.nextVector = next.normalized * transform.localScale.x + transform.position;
                bezierCell.pos = transform.position;
                bezierCell.upVector = up + transform.position;
                bezierCell.rotation = transform.rotation;
                boxCollider.size = Vector3.one * 0.05f / transform.lossyScale.x;
                bezierCell.OnUpdate();
                transform.hasChanged = false;

                foreach (EngineTag item in EngineObject.objects)
                {
                    if (item.GetComponent<BezierFollower>() != null && item.GetComponent<BezierFollower>().bezierCurve == group.bezierCurve)
                    {
                        item.GetComponent<BezierFollower>().UpdatePos();
                    }
                }
            }

            // Delete and Add clicks act only while the group is selected and in the matching mode,
            // with a 10-pixel screen tolerance.
            if (Input.GetMouseButtonDown(0) && group.isSelect && group.modifyType == EngineBezierCellGroup.ModifyType.Delete && HitCenter())
            {
                group.DelCell(this);
            }
            if (Input.GetMouseButtonDown(0) && group.isSelect && HitLine() != -1 && group.modifyType == EngineBezierCellGroup.ModifyType.Add)
            {
                AddPoint(HitLine());
            }
        }

        /// <summary>
        /// True when the mouse is within 10 pixels of this cell's screen position; the depth is
        /// dropped by the Vector2 conversion.
        /// </summary>
        public bool HitCenter()
        {
            Vector2 dst = Camera.main.WorldToScreenPoint(transform.position);
            if ((Input.mousePosition - (Vector3)dst).magnitude <= 10)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Tests the mouse against each segment of the pointsToNext polyline in screen space and
        /// returns the first segment index within 10 pixels, or -1. For each segment, dis is the
        /// perpendicular distance from the mouse to the line through a and b, and t is the mouse's
        /// projection along it, which must lie between 0 and the segment length. Segments whose two
        /// points are equal are skipped.
        /// </summary>
        public int HitLine()
        {
            for (int i = 0; i < bezierCell.pointsToNext.Count - 1; i++)
            {
                if (bezierCell.pointsToNext[i] != bezierCell.pointsToNext[i + 1])
                {
                    Vector2 a = Camera.main.WorldToScreenPoint(bezierCell.pointsToNext[i]);
                    Vector2 b = Camera.main.WorldToScreenPoint(bezierCell.pointsToNext[i + 1]);
                    Vector2 ori = Input.mousePosition;
                    Vector2 dir = (b - a).normalized;
                    float dis = Mathf.Abs((ori.x - a.x) * dir.y - (ori.y - a.y) * dir.x);
                    float t = Vector3.Dot(ori - a, dir);
                    if (t <= (b - a).magnitude && t >= 0 && dis <= 10)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Inserts a new cell at point idx of this cell's polyline, facing from the previous point
        /// to the next one (clamped to idx at either end) with its up direction toward
        /// normalVector[idx]. It goes into the group directly after this cell, scaled to one eighth
        /// of the summed magnitudes of preVector and nextVector.
        /// </summary>
        private void AddPoint(int idx)
        {
            float len = 0;
            for (int i = 1; i < idx; i++)
            {
                len += (bezierCell.pointsToNext[i] - bezierCell.pointsToNext[i - 1]).magnitude;
            }
            Vector3 pre = idx == 0 ? bezierCell.pointsToNext[idx] : bezierCell.pointsToNext[idx - 1];
            Vector3 next = idx == bezierCell.pointsToNext.Count - 1 ? bezierCell.pointsToNext[idx] : bezierCell.pointsToNext[idx + 1];
            Quaternion rotation = Quaternion.LookRotation(next - pre, bezierCell.normalVector[idx] - bezierCell.pointsToNext[idx]);
            group.AddCell(bezierCell.pointsToNext[idx], rotation, Vector3.one * (bezierCell.preVector.magnitude + bezierCell.nextVector.magnitude) / 8f, rotation.eulerAngles, group.cells.IndexOf(this) + 1);
        }

        private void OnDestroy()
        {
            // Undoes every registration that SetUp made.
            EngineObject.CleanObject(gameObject.GetComponent<EngineTag>(), true);
            EngineSelection.OnSelectChange -= OnObjectSelect;
            ClickSelect.RemoveIGLClick(this);

            RemoveAllDelegate();
        }

        /// <summary>
        /// Same screen-space segment test as HitLine, reporting only whether any segment was hit.
        /// </summary>
        public bool isClick()
        {
            for (int i = 0; i < bezierCell.pointsToNext.Count - 1; i++)
            {
                if (bezierCell.pointsToNext[i] != bezierCell.pointsToNext[i + 1])
                {
                    Vector2 a = Camera.main.WorldToScreenPoint(bezierCell.pointsToNext[i]);
                    Vector2 b = Camera.main.WorldToScreenPoint(bezierCell.pointsToNext[i + 1]);
                    Vector2 ori = Input.mousePosition;
                    Vector2 dir = (b - a).normalized;
                    float dis = Mathf.Abs((ori.x - a.x) * dir.y - (ori.y - a.y) * dir.x);
                    float t = Vector3.Dot(ori - a, dir);
                    if (t <= (b - a).magnitude && t >= 0 && dis <= 10)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// A click on a cell resolves to its group's GameObject.
        /// </summary>
        public GameObject GetClickTarget()
        {
            return group.gameObject;
        }

        #region undo

        /// <summary>
        /// Every handle's begin-drag reaches every cell, so only a cell that is itself selected
        /// captures the group's current object data as JSON.
        /// </summary>
        public void OnDragStart()
        {
            modifyCatches = new List<EngineUndoHelper.ModifyCatch>();
            foreach (GameObject item in EngineSelection.Objects)
            {
                if (item == gameObject)
                {
                    modifyCatches.Add(new EngineUndoHelper.ModifyCatch
                    { obj = group.gameObject, preJSON = group.gameObject.GetComponent<EngineTag>().ObjectData.ToJson(), aftJSON = null });
                }
            }
        }
        /// <summary>
        /// For each captured entry, refreshes the cell data, bakes the curve into the group's
        /// typeAttr and stores the after-JSON; one undo step is recorded only if something was
        /// captured. With no prior drag start, an empty list is used and nothing is recorded.
        /// </summary>
        public void OnDragEnd()
        {
            if (modifyCatches is null)
            {
                modifyCatches = new List<EngineUndoHelper.ModifyCatch>();
            }
            foreach (GameObject item in EngineSelection.Objects)
            {
                foreach (EngineUndoHelper.ModifyCatch idx in modifyCatches)
                {
                    if (idx.obj == group.gameObject)
                    {
                        UpdatePos();
                        idx.obj.GetComponent<EngineTag>().ObjectData.typeAttr = group.gameObject.GetComponent<BezierCurve>().Bake();
                        if (idx.obj.GetComponent<BezierCurve>() != null)
                        {
                            idx.obj.GetComponent<EngineTag>().ObjectData.typeAttr = idx.obj.GetComponent<BezierCurve>().Bake();
                        }
                        idx.aftJSON = idx.obj.GetComponent<EngineTag>().ObjectData.ToJson();
                    }
                }
            }
            if (modifyCatches.Count > 0)
            {
                EngineUndoHelper.RecordModify(modifyCatches);
            }
        }

        #endregion

        /// <summary>
        /// Registers this cell on begin and end drag of all three transform handles.
        /// </summary>
        private void AssignAllDelegate()
        {
            EngineObjController.Instance.positionHandle.BeginDrag.AddListener(OnDragStart);
            EngineObjController.Instance.positionHandle.EndDrag.AddListener(OnDragEnd);
            EngineObjController.Instance.rotationHandle.BeginDrag.AddListener(OnDragStart);
            EngineObjController.Instance.rotationHandle.EndDrag.AddListener(OnDragEnd);
            EngineObjController.Instance.scaleHandle.BeginDrag.AddListener(OnDragStart);
            EngineObjController.Instance.scaleHandle.EndDrag.AddListener(OnDragEnd);
        }
        private void RemoveAllDelegate()
        {
            EngineObjController.Instance.rotationHandle.BeginDrag.RemoveListener(OnDragStart);
            EngineObjController.Instance.rotationHandle.EndDrag.RemoveListener(OnDragEnd);
            EngineObjController.Instance.positionHandle.BeginDrag.RemoveListener(OnDragStart);
            EngineObjController.Instance.positionHandle.EndDrag.RemoveListener(OnDragEnd);
            EngineObjController.Instance.scaleHandle.BeginDrag.RemoveListener(OnDragStart);
            EngineObjController.Instance.scaleHandle.EndDrag.RemoveListener(OnDragEnd);
        }
    }
}
