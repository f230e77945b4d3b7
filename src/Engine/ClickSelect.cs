/*
 * Turns a pointer click into a change of the shared selection held by EngineSelection. ClickObj
 * picks a tagged object by a physics raycast in 3D mode, or from RaycastHelper's UI raycast
 * results in 2D mode. When nothing tagged is hit, it falls back to registered IGLClick handlers.
 * ApplySelection then replaces, extends or shrinks the selection according to the static
 * multi-select and multi-deselect flags. Each change is passed to EngineUndoHelper.RecordSelection
 * before EngineSelection.Objects is assigned. All state is static and shared by every caller.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Engine
{
    public class ClickSelect : MonoBehaviour
    {
        /// <summary>
        /// Global switch: while false, ClickObj returns at once and leaves the selection as it is.
        /// </summary>
        public static bool allowClick = true;
        /// <summary>
        /// Extra click sources, asked only when the raycast finds no tagged object. The list is
        /// null until AddIGLClick or RemoveIGLClick first creates it.
        /// </summary>
        static List<IGLClick> gLClicks;
        /// <summary>
        /// When set, a click adds to the selection and a click on empty space keeps it.
        /// ApplySelection checks this flag before isMutiDeSelect, so it wins if both are set.
        /// </summary>
        static bool isMutiSelect;
        /// <summary>
        /// When set and multi-select is not, clicking an already selected object removes it from
        /// the selection.
        /// </summary>
        static bool isMutiDeSelect;
        public static void SetMutiSelect(bool _isMutiSelect)
        {
            isMutiSelect = _isMutiSelect;
        }
        public static void SetMutiDeSelect(bool _isMutiDeSelect)
        {
            isMutiDeSelect = _isMutiDeSelect;
        }
        public static void AddIGLClick(IGLClick gLClick)
        {
            if (gLClicks == null)
            {
                gLClicks = new List<IGLClick>();
            }
            gLClicks.Add(gLClick);
        }
        public static void RemoveIGLClick(IGLClick gLClick)
        {
            if (gLClicks == null)
            {
                gLClicks = new List<IGLClick>();
            }
            gLClicks.Remove(gLClick);
        }

        /// <summary>
        /// Entry point for one click. The 3D and 2D branches do the same steps with different
        /// pickers; in any other view mode nothing happens.
        /// </summary>
        public static void ClickObj(Camera mainCam)
        {
            if (!allowClick) return;
            if (EngineStatus.CurrentViewMode == Mode.Mode3D)
            {
                GameObject gameObject = null;
                gameObject = Get3DObj(mainCam);
                // Every registered IGLClick is asked in turn, and each hit overwrites gameObject.
                // If several report a click, the last one in list order wins.
                if (gameObject == null && gLClicks != null)
                {
                    foreach (var item in gLClicks)
                    {
                        if (item.isClick())
                        {
                            gameObject = item.GetClickTarget();
                        }
                    }
                }
                if (gameObject != null)
                {
                    ApplySelection(gameObject);
                }
                else if (!isMutiSelect)
                {
                    // Clicking empty space without multi-select clears the selection, recording
                    // the old list and an empty one for undo first.
                    if (EngineSelection.Objects != new List<GameObject>())
                        EngineUndoHelper.RecordSelection(EngineSelection.Objects, new List<GameObject>());
                    EngineSelection.Objects = new List<GameObject>();
                }
            }
            if (EngineStatus.CurrentViewMode == Mode.Mode2D)
            {
                GameObject gameObject = null;
                gameObject = Get2DObj();
                if (gameObject == null && gLClicks != null)
                {
                    foreach (var item in gLClicks)
                    {
                        if (item.isClick())
                        {
                            gameObject = item.GetClickTarget();
                        }
                    }
                }
                if (gameObject != null)
                {
                    ApplySelection(gameObject);
                }
                else if (!isMutiSelect)
                {
                    if (EngineSelection.Objects != new List<GameObject>())
                        EngineUndoHelper.RecordSelection(EngineSelection.Objects, new List<GameObject>());
                    EngineSelection.Objects = new List<GameObject>();
                }
            }
        }
        /// <summary>
        /// Casts a ray with unlimited range from the camera through the mouse position. It returns
        /// the nearest EngineTag on the hit collider or its parents, so clicking a child mesh
        /// selects the tagged root. Returns null on a miss or when no EngineTag is found.
        /// </summary>
        static GameObject Get3DObj(Camera mainCam)
        {
            Ray ray = mainCam.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit, float.MaxValue))
            {
                if (hit.collider.gameObject.GetComponentInParent<EngineTag>() == null)
                    return null;
                return hit.collider.gameObject.GetComponentInParent<EngineTag>().gameObject;
            }
            return null;

        }
        /// <summary>
        /// Scans the current UI raycast results from RaycastHelper and returns the EngineTag owner
        /// of the first tagged result, in the order the results are given. Returns null when the
        /// list is empty or nothing in it is tagged.
        /// </summary>
        static GameObject Get2DObj()
        {
            List<GameObject> go = new List<GameObject>();
            IReadOnlyList<RaycastResult> raycastResult = RaycastHelper.Instance.GetResult();
            for (int i = 0; i < raycastResult.Count; i++)
            {
                EngineTag engineTag = raycastResult[i].gameObject.GetComponentInParent<EngineTag>();
                if (engineTag)
                {
                    go.Add(engineTag.gameObject);
                }
            }
            if (go.Count > 0)
            {
                return go[0];
            }
            return null;
        }
        /// <summary>
        /// Builds the new selection as a fresh list and hands it to EngineSelection.Objects, so the
        /// old list passed to the undo record stays unchanged. Example with selection [A, B]: a
        /// multi-select click on C gives [C, A, B], since new items go to the front. A multi-select
        /// click on A gives [A, B]. A multi-deselect click on A gives [B], and a plain click on C
        /// gives [C].
        /// </summary>
        static void ApplySelection(GameObject clickObj)
        {
            if (IsSelectable(clickObj))
            {
                if (isMutiSelect)
                {
                    List<GameObject> objects = new List<GameObject>();
                    objects.AddRange(EngineSelection.Objects);
                    if (!objects.Contains(clickObj))
                        objects.Insert(0, clickObj);
                    if (EngineSelection.Objects != objects)
                        EngineUndoHelper.RecordSelection(EngineSelection.Objects, objects);
                    EngineSelection.Objects = objects;
                }
                else if (isMutiDeSelect)
                {
                    List<GameObject> objects = new List<GameObject>();
                    objects.AddRange(EngineSelection.Objects);
                    if (objects.Contains(clickObj))
                        objects.Remove(clickObj);
                    if (EngineSelection.Objects != objects)
                        EngineUndoHelper.RecordSelection(EngineSelection.Objects, objects);
                    EngineSelection.Objects = objects;
                }
                else
                {
                    List<GameObject> objects = new List<GameObject>() { clickObj };
                    if (EngineSelection.Objects != objects)
                        EngineUndoHelper.RecordSelection(EngineSelection.Objects, objects);
                    EngineSelection.Objects = objects;
                }
            }
            else if (!isMutiSelect)
            {
                // A non-selectable target clears the selection just as an empty click does. With
                // multi-select on, the click changes nothing.
                if (EngineSelection.Objects != new List<GameObject>())
                    EngineUndoHelper.RecordSelection(EngineSelection.Objects, new List<GameObject>());
                EngineSelection.Objects = new List<GameObject>();
            }
        }
        /// <summary>
        /// Expects an EngineTag on the object itself, not on a parent. Objects from Get3DObj and
        /// Get2DObj always meet this, because they are the tag's own GameObject.
        /// </summary>
        static bool IsSelectable(GameObject go)
        {
            return go.GetComponent<EngineTag>().canSelect;
        }
    }
}
