/*
 * Turns left-mouse input into click and box selection, and keeps the move, rotate and scale
 * handles in step with the current selection and mouse mode. Setup builds a screen-space overlay
 * canvas that holds the selection rectangle and the HUD, plus a hidden GameObject carrying
 * RangeSelect and the three handles. Press, hold and release share the dragInit and aloweDrag
 * flags, so they are meant to be called in that order for each click. The selection-change and
 * mouse-mode-change handlers are subscribed in Setup and removed in Dispose. Deleting an object
 * also deletes its descendants, which are found through matching parent ids.
 */
using System;
using System.Collections.Generic;
using Garmetor.Module;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

namespace Engine
{
    public class EngineObjController
    {
        static EngineObjController engineController;

        /// <summary>
        /// Instance returns null until Setup has finished and set this flag.
        /// </summary>
        static bool isInit;

        EngineMain main;

        public EngineHUD hud;

        GameObject engineCanvasObj;

        RectTransform selectRange;

        GameObject objController;

        RangeSelect rangeSelect;

        public EnginePositionHandle positionHandle;

        public EngineScaleHandle scaleHandle;

        public EngineRotationHandle rotationHandle;

        /// <summary>
        /// True from the press that started the selection box until the next release; it gates box
        /// drawing and box selection.
        /// </summary>
        bool dragInit;

        /// <summary>
        /// Captured on each press: true only if the pointer was over the Main window, which lets a
        /// box started over other UI be ignored.
        /// </summary>
        bool aloweDrag;

        public static EngineObjController Instance
        {
            get { return isInit ? engineController : null; }
            private set { engineController = value; }
        }

        /// <summary>
        /// Raised from ReleaseLeftMouse on every release over the Main window, whatever the
        /// selection.
        /// </summary>
        public static Action OnRightClickWhenSelectedObject;

        /// <summary>
        /// True while any of the three handles reports hover. EngineMain.ObjHover forwards this,
        /// and the press and hold logic use it to hold back selection while a handle is under the
        /// pointer.
        /// </summary>
        public bool isHovered
        {
            get
            {
                if (positionHandle.IsHover || scaleHandle.IsHover || rotationHandle.IsHover)
                    return true;
                else
                    return false;
            }
            private set
            {
            }
        }

        /// <summary>
        /// Position of the ObjController object that carries the handles and RangeSelect.
        /// </summary>
        public Vector3 center
        {
            get { return objController.transform.position; }
            private set
            {
            }
        }

        /// <summary>
        /// Camera.main is read here and stored in the HUD, RangeSelect and each handle, so a later
        /// change of main camera does not reach them. Returns this so EngineMain can assign the
        /// result in one line.
        /// </summary>
        public EngineObjController Setup(EngineMain _main)
        {
            main = _main;

            engineCanvasObj = new GameObject("EngineCanvas");
            engineCanvasObj.transform.SetParent( UICreator.Instance.uiRoot);
            engineCanvasObj.transform.localPosition = Vector3.zero;
            engineCanvasObj.transform.rotation = Quaternion.identity;
            engineCanvasObj.transform.localScale = Vector3.one;
            Canvas canvas = engineCanvasObj.gameObject.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.pixelPerfect = true;
            canvas.gameObject.AddComponent<CanvasScaler>();
            engineCanvasObj.AddComponent<GraphicRaycaster>();

            selectRange = new GameObject("RangSelectImage").AddComponent<Image>().rectTransform;
            // A white fill at alpha 0.1 makes the box see-through. Turning raycastTarget off keeps
            // the image from catching UI raycasts while it is being drawn.
            selectRange.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0.1f);
            selectRange.GetComponent<Image>().raycastTarget = false;
            selectRange.transform.SetParent(canvas.transform);
            selectRange.transform.localPosition = Vector3.zero;
            selectRange.transform.localScale = Vector3.one;

            hud = MonoBehaviour.Instantiate(Resources.Load<GameObject>("Prefabs/Utility/ObjectControllRoot")).GetComponent<EngineHUD>();
            hud.GetComponent<RectTransform>().SetParent(engineCanvasObj.transform);
            hud.InitSetUp(Camera.main);

            objController = new GameObject("ObjController");
            rangeSelect = objController.AddComponent<RangeSelect>();
            // RangeSelect shares objController's transform, so this parents the whole
            // ObjController object under EngineMain.
            rangeSelect.transform.SetParent(main.transform);
            rangeSelect.SetUp(Camera.main, canvas, selectRange, canvas.GetComponent<RectTransform>(), BoxSelectionMethod.looseFitting);

            positionHandle = objController.AddComponent<EnginePositionHandle>();
            positionHandle.sceneCamera = Camera.main;

            scaleHandle = objController.AddComponent<EngineScaleHandle>();
            scaleHandle.sceneCamera = Camera.main;

            rotationHandle = objController.AddComponent<EngineRotationHandle>();
            rotationHandle.sceneCamera = Camera.main;

            // Hidden until a selection exists. Of the three handles, only the position handle
            // starts enabled.
            objController.SetActive(false);

            positionHandle.enabled = true;
            scaleHandle.enabled = false;
            rotationHandle.enabled = false;

            engineController = this;
            isInit = true;
            // Both handlers are removed in Dispose.
            EngineSelection.OnSelectChange += OnObjectSelect;
            EngineStatus.OnMouseModeChange += MouseModeChange;
            return this;
        }

        public void PressedLeftMouse()
        {
            // Recorded before the hover checks so that HoldLeftMouse and ReleaseLeftMouse can tell
            // where the press began.
            aloweDrag = EngineStatus.CurrentHoverWindow == Window.Main ? true : false;
            if (!main.ObjHover && EngineStatus.CanvasMode == EngineCanvasMode.selectMode)
            {
                // A click selects over the Main window only when the camera is not dragging, and
                // over UGUI regardless of camera drag; both cases are skipped while selectColor is
                // set.
                if (EngineStatus.CurrentHoverWindow == Window.Main && !EngineCamera.Instance.DragIni && !EngineStatus.selectColor)
                    ClickSelect.ClickObj(Camera.main);

                if (EngineStatus.CurrentHoverWindow == Window.UGUI && !EngineStatus.selectColor)
                    ClickSelect.ClickObj(Camera.main);

                // Starts the box once per press. The flag is cleared in ReleaseLeftMouse, so a
                // repeated press without a release does not restart it.
                if (dragInit == false)
                {
                    rangeSelect.InitDrawSelectBox();
                    dragInit = true;
                }
            }

            // If any target is a camera while in resize mode, this switches back to select mode
            // and returns before the handles are shown or retargeted.
            if (EngineSelection.GetTargetsIncludeCam().Length != 0)
                foreach (var target in EngineSelection.GetTargetsIncludeCam())
                {
                    if (target.gameObject.GetComponent<EngineTag>().ObjectData.resourceData.main_type == "camera" && EngineStatus.MouseMode == MouseMode.resizeMode)
                    {
                        SelectObject();
                        return;
                    }
                }

            // The handles show only when something is selected and the view is 3D; in any other
            // case the object is hidden.
            objController.SetActive(EngineSelection.GetTargetsIncludeCam().Length != 0 && EngineStatus.CurrentViewMode == Mode.Mode3D);
            if (EngineSelection.GetTargetsIncludeCam().Length != 0)
            {
                positionHandle.Targets = EngineSelection.GetTargetsIncludeCam();
                rotationHandle.Targets = EngineSelection.GetTargetsIncludeCam();
                scaleHandle.Targets = EngineSelection.GetTargetsIncludeCam();
            }
        }

        public void HoldLeftMouse()
        {
            // Draws the box only for a press that began over Main, with no handle hovered, Space
            // and the middle button not held, and the box already started.
            if (EngineStatus.CurrentHoverWindow == Window.Main && aloweDrag && !main.ObjHover
                && !Input.GetKey(KeyCode.Space)
                && !Input.GetMouseButton(2) && dragInit == true)
                rangeSelect.DrawSelectBox();
        }

        public void ReleaseLeftMouse()
        {
            // A box select runs only when the press began over Main, no handle is hovered and the
            // box was started by the matching press.
            if (!positionHandle.IsHover && !scaleHandle.IsHover && !rotationHandle.IsHover && aloweDrag && dragInit == true)
                rangeSelect.BoxSelectObj();

            if (EngineStatus.CurrentHoverWindow == Window.Main)
                OnRightClickWhenSelectedObject?.Invoke();

            // Clearing the flag lets the next press start a new box.
            if (dragInit == true)
            {
                dragInit = false;
            }
        }

        /// <summary>
        /// Removes an object and its whole subtree, then clears the selection. The list holds the
        /// object first and its descendants in depth-first order, and it is cleaned from the end,
        /// so children go before parents. Example: A has child B, and B has child C; the list is
        /// [A, B, C] and cleaning runs C, B, A.
        /// </summary>
        public void RemoveObject(EngineTag engineTag)
        {
            List<GameObject> tempList = new List<GameObject>();
            tempList.Add(engineTag.gameObject);
            // Uses the id from the tag's ObjectData, while Getchildren matches
            // ObjTag.obj_parent_id.
            tempList.AddRange(Getchildren(engineTag.ObjectData.generalAttr.obj_id));
            for (int i = tempList.Count - 1; i >= 0; i--)
            {
                EngineObject.CleanObject(tempList[i].GetComponent<EngineTag>(), true);
            }
            EngineSelection.Objects = new List<GameObject>();

            objController.SetActive(EngineSelection.GetTargetsIncludeCam().Length != 0 && EngineStatus.CurrentViewMode == Mode.Mode3D);
        }

        /// <summary>
        /// Removes every selected target with its descendants, except targets that carry
        /// EngineBezierCell, which are not queued for cleaning. ModuleBase.Dispose still runs for
        /// every target that has the component, Bezier cells included.
        /// </summary>
        public void RemoveSelectedObject()
        {
            if (EngineSelection.GetTargets().Length == 0)
                return;
            List<GameObject> tempList = new List<GameObject>();
            for (int i = EngineSelection.GetTargets().Length - 1; i >= 0; i--)
            {
                // The Contains check stops a target from being queued twice if it was already
                // added.
                if (!tempList.Contains(EngineSelection.GetTargets()[i].gameObject) && EngineSelection.GetTargets()[i].gameObject.GetComponent<EngineBezierCell>() == null)
                {
                    tempList.Add(EngineSelection.GetTargets()[i].gameObject);
                    tempList.AddRange(Getchildren(EngineSelection.GetTargets()[i].gameObject.GetComponent<ObjTag>().obj_id));
                }
                // Remove Module
                if (EngineSelection.GetTargets()[i].GetComponent<ModuleBase>() != null)
                {
                    EngineSelection.GetTargets()[i].GetComponent<ModuleBase>().Dispose();
                }
            }
            // Cleans in reverse, so objects added later, such as descendants, are removed before
            // the objects they were added after.
            for (int i = tempList.Count - 1; i >= 0; i--)
            {
                EngineObject.CleanObject(tempList[i].GetComponent<EngineTag>(), true);
            }
            EngineSelection.Objects = new List<GameObject>();
            // Refreshes handle visibility, which hides them once the selection is empty.
            objController.SetActive(EngineSelection.GetTargetsIncludeCam().Length != 0 && EngineStatus.CurrentViewMode == Mode.Mode3D);
        }

        /// <summary>
        /// Handler for EngineSelection.OnSelectChange: pre is the old selection and obj is the new
        /// one. It applies the same camera and resize-mode rule, visibility and retargeting as
        /// PressedLeftMouse, then switches 2D controllers.
        /// </summary>
        private void OnObjectSelect(List<GameObject> pre, List<GameObject> obj)
        {
            // Unity's null comparison is also true for a destroyed GameObject, so this returns
            // both before Setup and after objController has been destroyed.
            if (objController == null)
                return;

            if (EngineSelection.GetTargetsIncludeCam().Length != 0)
                foreach (var target in EngineSelection.GetTargetsIncludeCam())
                {
                    if (target.gameObject.GetComponent<EngineTag>().ObjectData.resourceData.main_type == "camera" && EngineStatus.MouseMode == MouseMode.resizeMode)
                    {
                        SelectObject();
                        return;
                    }
                }

            objController.SetActive(EngineSelection.GetTargetsIncludeCam().Length != 0 && EngineStatus.CurrentViewMode == Mode.Mode3D);
            if (EngineSelection.GetTargetsIncludeCam().Length != 0)
            {
                positionHandle.Targets = EngineSelection.GetTargetsIncludeCam();
                rotationHandle.Targets = EngineSelection.GetTargetsIncludeCam();
                scaleHandle.Targets = EngineSelection.GetTargetsIncludeCam();
            }

            // The old selection is turned off before the new one is turned on, so an object in
            // both lists ends up with its 2D controller active.
            foreach (var item in pre)
            {
                var engineTag = item.GetComponent<EngineTag>();
                if (engineTag.controller2D != null)
                {
                    engineTag.controller2D.SetControllerActive(false);
                }
            }

            foreach (var item in obj)
            {
                var engineTag = item.GetComponent<EngineTag>();
                if (engineTag.controller2D != null)
                {
                    engineTag.controller2D.SetControllerActive(true);
                }
            }
        }

        /// <summary>
        /// Finds all descendants of obj_id by scanning EngineObject.objects for matching
        /// obj_parent_id and recursing into each match, giving a depth-first, parent-before-child
        /// list. Bezier cells are skipped, and so are their subtrees. Each level scans the full
        /// object list again.
        /// </summary>
        List<GameObject> Getchildren(string obj_id)
        {
            List<GameObject> objs = new List<GameObject>();
            foreach (var obj in EngineObject.objects)
            {
                if (obj.GetComponent<ObjTag>().obj_parent_id == obj_id && obj.GetComponent<EngineBezierCell>() == null)
                {
                    objs.Add(obj.gameObject);
                    objs.AddRange(Getchildren(obj.GetComponent<ObjTag>().obj_id));
                }
            }
            return objs;
        }

        public Vector2 ToPoint(Vector3 pos)
        {
            return rangeSelect.ToPoint(pos);
        }

        public void PressAlignment()
        {
            EngineStatus.Alignment = true;
        }

        public void ReleaseAlignment()
        {
            EngineStatus.Alignment = false;
        }

        /// <summary>
        /// These modifiers only move between single and one other mode. Example: while multiple is
        /// held, pressing range leaves multiple unchanged because the mode is not single, and
        /// releasing range then does nothing too.
        /// </summary>
        public void MultipleSelectModePressed()
        {
            if (EngineStatus.SelectMode == EngineSelectMode.single)
                EngineStatus.SelectMode = EngineSelectMode.multiple;
        }

        public void MultipleSelectModeReleased()
        {
            if (EngineStatus.SelectMode == EngineSelectMode.multiple)
                EngineStatus.SelectMode = EngineSelectMode.single;
        }

        public void RangeSelectModePressed()
        {
            if (EngineStatus.SelectMode == EngineSelectMode.single)
                EngineStatus.SelectMode = EngineSelectMode.range;
        }

        public void RangeSelectModeReleased()
        {
            if (EngineStatus.SelectMode == EngineSelectMode.range)
                EngineStatus.SelectMode = EngineSelectMode.single;
        }

        public void SwitchPivotMode()
        {
            // The pivot toggle is ignored while either Control key is held.
            if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
                return;

            if (EngineTools.PivotRotation == EnginePivotRotation.global)
                EngineTools.PivotRotation = EnginePivotRotation.local;
            else
                EngineTools.PivotRotation = EnginePivotRotation.global;
        }

        /// <summary>
        /// Each of these four mode setters sets CanvasMode to selectMode, which PressedLeftMouse
        /// requires before click selection, and sets one MouseMode.
        /// </summary>
        public void SelectObject()
        {
            EngineStatus.CanvasMode = EngineCanvasMode.selectMode;
            EngineStatus.MouseMode = MouseMode.selectMode;
        }

        public void MoveObject()
        {
            EngineStatus.CanvasMode = EngineCanvasMode.selectMode;
            EngineStatus.MouseMode = MouseMode.moveMode;
        }

        public void RotateObject()
        {
            EngineStatus.CanvasMode = EngineCanvasMode.selectMode;
            EngineStatus.MouseMode = MouseMode.rotateMode;
        }

        public void ScaleObject()
        {
            EngineStatus.CanvasMode = EngineCanvasMode.selectMode;
            EngineStatus.MouseMode = MouseMode.resizeMode;
        }

        /// <summary>
        /// Handler for EngineStatus.OnMouseModeChange. At most one handle is enabled at a time, and
        /// select mode disables all three. A handle's targets are refreshed only when that handle
        /// is enabled and the selection is not empty. In resize mode, a camera among the targets
        /// sends the mode back to select and returns before the scale handle is enabled.
        /// </summary>
        void MouseModeChange(MouseMode mouseMode)
        {
            if (mouseMode == MouseMode.selectMode)
            {
                positionHandle.enabled = false;
                scaleHandle.enabled = false;
                rotationHandle.enabled = false;
            }
            else if (mouseMode == MouseMode.moveMode)
            {
                if (EngineSelection.GetTargetsIncludeCam().Length != 0)
                {
                    positionHandle.Targets = EngineSelection.GetTargetsIncludeCam();
                }
                positionHandle.enabled = true;
                scaleHandle.enabled = false;
                rotationHandle.enabled = false;
            }
            else if (mouseMode == MouseMode.rotateMode)
            {
                if (EngineSelection.GetTargetsIncludeCam().Length != 0)
                {
                    rotationHandle.Targets = EngineSelection.GetTargetsIncludeCam();
                }
                positionHandle.enabled = false;
                scaleHandle.enabled = false;
                rotationHandle.enabled = true;
            }
            else if (mouseMode == MouseMode.resizeMode)
            {
                if (EngineSelection.GetTargetsIncludeCam().Length != 0)
                {
                    foreach (var target in EngineSelection.GetTargetsIncludeCam())
                    {
                        if (target.gameObject.GetComponent<EngineTag>().ObjectData.resourceData.main_type == "camera")
                        {
                            SelectObject();
                            return;
                        }
                    }
                }
                positionHandle.enabled = false;
                scaleHandle.enabled = true;
                rotationHandle.enabled = false;
            }
        }

        public void CopyObject()
        {
            EngineCopyPaste.CopyObject();
        }

        public void PasteObject()
        {
            // The current state must be an EditState whose basicMediator is an EditMediator; if
            // not, the casts throw InvalidCastException. The same holds for DuplicateObject.
            EngineCopyPaste.PasteObject(((EditMediator)((EditState)MainMono.Instance.currentState).basicMediator).GetHierarchy());
        }

        public void DuplicateObject()
        {
            EngineCopyPaste.DuplicateObject(((EditMediator)((EditState)MainMono.Instance.currentState).basicMediator).GetHierarchy());

        }

        public void Undo()
        {
            EngineUndoHelper.Undo();
        }

        public void Redo()
        {
            EngineUndoHelper.Redo();
        }

        public void Save()
        {
            // An exact type comparison, so the upload runs only when the current state's runtime
            // type is EditState itself.
            if (MainMono.Instance.currentState.GetType() == typeof(EditState))
            {
                ((EditMediator)((EditState)MainMono.Instance.currentState).basicMediator).UploadProject();
            }
        }

        /// <summary>
        /// Disposes the HUD, removes both handlers, disposes the selection, then destroys
        /// objController, which takes RangeSelect and the handles with it, and the canvas, which
        /// takes the selection rectangle and the HUD, both through DestroyImmediate.
        /// </summary>
        public void Dispose()
        {
            hud.Dispose();
            EngineSelection.OnSelectChange -= OnObjectSelect;
            EngineStatus.OnMouseModeChange -= MouseModeChange;

            EngineSelection.Dispose();
            main.DestroyObj(objController);
            main.DestroyObj(engineCanvasObj);
        }

    }
}
