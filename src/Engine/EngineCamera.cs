using UnityEngine;

namespace Engine
{
    /// <summary>
    /// The editor's view camera. The main camera hangs under a pivot and EngineMouseOrbit keeps it
    /// on a sphere of radius EngineStatus.CameraDistance around that pivot: right mouse orbits,
    /// middle mouse (or left mouse in drag mode) pans the pivot, the wheel zooms. Focus and home
    /// animate the pivot and distance through EngineFocus and EngineSceneGizmo.
    /// </summary>
    public class EngineCamera
    {
        private static EngineCamera engineCamera;

        private static bool isInit;

        public static EngineCamera Instance
        {
            get { return isInit ? engineCamera : null; }
            private set { engineCamera = value; }
        }

        public EngineMouseOrbit mouseOrbit;

        private EngineMain main;

        private Camera sceneCamera;

        private GameObject cameraPivot;

        private EngineFocus focus;

        private EngineAnimation engineAnimation;

        private EngineSceneGizmo sceneGizmo;

        private EngineGridHandle gridHandle;

        private EngineGLRenderer glRenderer;

        private OutlineEffect outlineEffect;

        private OutlineEffectMaterial outlineEffectMaterial;

        private RectTransform gizmoAllignmentObj;

        /// <summary>
        /// Drag mode (middle mouse or the drag-view key): left mouse pans the view instead of
        /// selecting.
        /// </summary>
        private bool dragMode;

        private bool isDragging;

        private bool rotateMode;

        private Vector3 dragMousePosition;

        /// <summary>
        /// True while drag mode is on, so a left click pans instead of picking an object.
        /// </summary>
        public bool DragIni
        {
            get { return dragMode; }
            private set { }
        }

        public EngineCamera Setup(EngineMain _main)
        {
            main = _main;
            sceneCamera = Camera.main;

            // The pivot starts at the home position; the camera hangs under it so first-person
            // editing can move the pivot and the camera together.
            cameraPivot = new GameObject("CameraPivot");
            cameraPivot.transform.SetParent(main.transform);
            cameraPivot.transform.position = Vector3.zero;
            sceneCamera.transform.SetParent(cameraPivot.transform, true);

            engineAnimation = main.gameObject.AddComponent<EngineAnimation>();
            engineAnimation.SetUp();

            mouseOrbit = new EngineMouseOrbit(sceneCamera, cameraPivot.transform);
            mouseOrbit.SetCameraDistance(5);
            focus = new EngineFocus(mouseOrbit);

            sceneGizmo = main.gameObject.AddComponent<EngineSceneGizmo>();
            sceneGizmo.SetUp(sceneCamera, cameraPivot.transform);
            sceneGizmo.engineMouseOrbit = mouseOrbit;

            glRenderer = sceneCamera.gameObject.AddComponent<EngineGLRenderer>();
            glRenderer.SetUp(sceneCamera);
            gridHandle = new EngineGridHandle(sceneCamera);

            outlineEffect = sceneCamera.gameObject.AddComponent<OutlineEffect>();
            outlineEffectMaterial = sceneCamera.gameObject.AddComponent<OutlineEffectMaterial>();

            engineCamera = this;
            isInit = true;
            return this;
        }

        #region outline
        public OutlineEffectMaterial GetOutlineMat()
        {
            return outlineEffectMaterial;
        }

        public OutlineEffect GetOutlineEffect()
        {
            return outlineEffect;
        }
        #endregion

        /// <summary>
        /// The scene gizmo's buttons keep to the left edge of this rect (the right panel).
        /// </summary>
        public void AssignGizmoAllignmentObj(RectTransform rect)
        {
            gizmoAllignmentObj = rect;
        }

        #region mouse
        public void PressedLeftMouse()
        {
            if (dragMode && EngineStatus.CurrentHoverWindow == Window.Main)
            {
                isDragging = true;
                dragMousePosition = Input.mousePosition;
            }
        }

        public void HoldLeftMouse()
        {
            if (isDragging)
            {
                Pan();
            }
        }

        public void HoldMiddleMouse()
        {
            if (isDragging)
            {
                Pan();
            }
        }

        public void ReleaseLeftMouse()
        {
            isDragging = false;
        }

        public void ActiveDragMode()
        {
            dragMode = true;
        }

        public void ReleaseDragMode()
        {
            dragMode = false;
            isDragging = false;
        }

        /// <summary>
        /// Orbiting starts only over the main view; LateUpdate turns the camera while it lasts.
        /// </summary>
        public void ActiveRotateMode()
        {
            if (EngineStatus.CurrentHoverWindow != Window.Main)
            {
                return;
            }
            rotateMode = true;
            // Without this the first frame would turn by the whole way from the last drag.
            mouseOrbit.mousePosition = Input.mousePosition;
        }

        public void ReleaseRotateMode()
        {
            rotateMode = false;
        }
        #endregion

        /// <summary>
        /// Moves the pivot in the camera's plane so the point under the mouse stays under it: one
        /// pixel is the view height at the pivot's distance over the screen height (distance
        /// floored at 1, so first-person view, at distance 0, still pans).
        /// </summary>
        private void Pan()
        {
            Vector3 delta = Input.mousePosition - dragMousePosition;
            dragMousePosition = Input.mousePosition;
            if (delta == Vector3.zero)
            {
                return;
            }

            float viewHeight = sceneCamera.orthographic
                ? sceneCamera.orthographicSize * 2f
                : 2f * Mathf.Max(EngineStatus.CameraDistance, 1f) * Mathf.Tan(sceneCamera.fieldOfView * 0.5f * Mathf.Deg2Rad);
            float unitsPerPixel = viewHeight / Screen.height;

            cameraPivot.transform.position -= (sceneCamera.transform.right * delta.x + sceneCamera.transform.up * delta.y) * unitsPerPixel;
            mouseOrbit.FocusUpdate();
        }

        public void FocusTarget()
        {
            focus.Focus();
        }

        public void HomePosition()
        {
            sceneGizmo.HomePosition();
        }

        /// <summary>
        /// EngineStatus.currentViewAspect already holds the new view; this flies the camera to it.
        /// </summary>
        public void ViewAspect()
        {
            sceneGizmo.SwitchCameraViewAspect();
        }

        public void ActiveSpecialPositionDraw(bool active)
        {
            gridHandle.ActiveSpecialPositionDraw(active);
        }

        public void SpecialPositionAssign(Vector3 position)
        {
            gridHandle.SpecialPositionAssign(position);
        }

        /// <summary>
        /// Called by EngineMain every frame, after the objects have moved.
        /// </summary>
        public void LateUpdate()
        {
            if (rotateMode)
            {
                mouseOrbit.Rotate();
            }

            if (Input.mouseScrollDelta.y != 0 && EngineStatus.CurrentHoverWindow == Window.Main && !isDragging)
            {
                mouseOrbit.Zoom();
            }

            AlignGizmo();
        }

        private void AlignGizmo()
        {
            if (gizmoAllignmentObj == null || sceneGizmo.buttonGroupObj == null)
            {
                return;
            }
            RectTransform gizmoRect = sceneGizmo.buttonGroupObj.GetComponent<RectTransform>();
            Vector3[] corners = new Vector3[4];
            gizmoAllignmentObj.GetWorldCorners(corners);
            // corners[1] is the top left corner: the gizmo sits just left of it.
            gizmoRect.position = new Vector3(corners[1].x - gizmoRect.rect.width * gizmoRect.lossyScale.x,
                corners[1].y - gizmoRect.rect.height * gizmoRect.lossyScale.y, gizmoRect.position.z);
        }

        public void Dispose()
        {
            isInit = false;
            engineCamera = null;
            EngineAnimation.Instance.ClearAnimation();
            // The camera belongs to the rendering setup, so it leaves the pivot before the pivot
            // goes.
            sceneCamera.transform.SetParent(null, true);
            main.DestroyMono(glRenderer);
            main.DestroyMono(outlineEffect);
            main.DestroyMono(outlineEffectMaterial);
            main.DestroyMono(sceneGizmo);
            main.DestroyMono(engineAnimation);
            main.DestroyObj(cameraPivot);
        }
    }
}
