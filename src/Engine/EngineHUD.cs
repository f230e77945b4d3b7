/*
 * Positions a HUD element over the first selected object and keeps the move, rotate and scale
 * toggles in step with the editor mouse mode. InitSetUp must run first, because it stores the
 * camera, subscribes to the selection and status events and wires the toggle listeners. Selection
 * changes reach SetUp, which stores the target and calls Update at once so the element jumps into
 * place without waiting a frame. Unity then calls Update every frame to follow the target. Dispose
 * removes the event subscriptions.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Engine
{
    public class EngineHUD : MonoBehaviour
    {
        #region ----- Data -----

        public bool isHubEnable = true;
        public Toggle moveToggle;
        public Toggle rotateToggle;
        public Toggle scaleToggle;


        /// <summary>
        /// Vertical offset in pixels for a 1920-pixel-wide screen, scaled by screen width in
        /// Update.
        /// </summary>
        private float height = 150;

        #endregion

        #region ----- View -----

        private Camera uICamera;
        private GameObject targetObject;

        public bool centerMode = true;

        public RectTransform targetRectTransform;
        public static RectTransform thisRectTransform;

        #endregion


        #region ----- Life Cycle -----

        public void InitSetUp(Camera uICamerae)
        {
            uICamera = uICamerae;

            isHubEnable = true;

            EngineSelection.OnSelectChange += OnObjectSelect;
            EngineStatus.OnCanvasModeChange += CanvasModeChange;
            EngineStatus.OnMouseModeChange += MouseModeChange;


            // Runs before the listeners below are added, so syncing the toggles to the current
            // mode does not write a mode back to EngineStatus.
            MouseModeChange(EngineStatus.MouseMode);


            moveToggle.onValueChanged.AddListener(delegate(bool isOn)
            {
                // The inequality check skips writing the mode that is already current, for example
                // when MouseModeChange itself turned this toggle on.
                if (isOn && EngineStatus.MouseMode != MouseMode.moveMode)
                {
                    EngineStatus.MouseMode = MouseMode.moveMode;
                }

                // When the toggle group ends with every toggle off, the mode falls back to
                // selection.
                if (!moveToggle.group.AnyTogglesOn())
                {
                    EngineStatus.MouseMode = MouseMode.selectMode;
                }
            });
            rotateToggle.onValueChanged.AddListener(delegate(bool isOn)
            {
                if (isOn && EngineStatus.MouseMode != MouseMode.rotateMode)
                {
                    EngineStatus.MouseMode = MouseMode.rotateMode;
                }

                if (!moveToggle.group.AnyTogglesOn())
                {
                    EngineStatus.MouseMode = MouseMode.selectMode;
                }
            });
            scaleToggle.onValueChanged.AddListener(delegate(bool isOn)
            {
                if (isOn && EngineStatus.MouseMode != MouseMode.resizeMode)
                {
                    EngineStatus.MouseMode = MouseMode.resizeMode;
                }

                if (!moveToggle.group.AnyTogglesOn())
                {
                    EngineStatus.MouseMode = MouseMode.selectMode;
                }
            });
        }

        public void SetUp(GameObject targetObjecte)
        {
            targetObject = targetObjecte;
            isHubEnable = true;
            // The element is shown only in 3D view mode; a null target is hidden by Update
            // instead.
            if (targetObject != null)
            {
                targetRectTransform.gameObject.SetActive(EngineStatus.CurrentViewMode == Mode.Mode3D);
            }

            // Called directly so the element is positioned immediately rather than on the next
            // frame.
            Update();
        }

        public void SetHudEnable()
        {
            isHubEnable = true;
        }
        public void SetHudDisable()
        {
            isHubEnable = false;
        }
        private void CanvasModeChange(EngineCanvasMode canvasMode)
        {
        }

        private void OnObjectSelect(List<GameObject> pre, List<GameObject> obj)
        {
            // Unity's overloaded equality makes a destroyed component compare equal to null, so a
            // handler still subscribed after destruction returns here.
            if (this == null)
            {
                return;
            }

            if (EngineSelection.GetTargets().Length == 0)
            {
                SetUp(null);
            }
            else
            {
                // Only the first selected target positions the HUD.
                SetUp(EngineSelection.GetTargets()[0].gameObject);
            }
        }

        /// <summary>
        /// Exactly one toggle is on for move, rotate or resize mode and none for select mode; any
        /// other mode leaves the toggles as they are.
        /// </summary>
        private void MouseModeChange(MouseMode mouseMode)
        {
            if (mouseMode == MouseMode.selectMode)
            {
                moveToggle.isOn = false;
                rotateToggle.isOn = false;
                scaleToggle.isOn = false;
            }
            else if (mouseMode == MouseMode.moveMode)
            {
                moveToggle.isOn = true;
                rotateToggle.isOn = false;
                scaleToggle.isOn = false;
            }
            else if (mouseMode == MouseMode.rotateMode)
            {
                moveToggle.isOn = false;
                rotateToggle.isOn = true;
                scaleToggle.isOn = false;
            }
            else if (mouseMode == MouseMode.resizeMode)
            {
                moveToggle.isOn = false;
                rotateToggle.isOn = false;
                scaleToggle.isOn = true;
            }
        }


        private void Update()
        {
            if (targetObject == null)
            {
                // The activeSelf check avoids calling SetActive on every frame while nothing is
                // selected.
                if (targetRectTransform.gameObject.activeSelf)
                {
                    targetRectTransform.gameObject.SetActive(false);
                }

                return;
            }

            Vector3 _target = new Vector3(0, 0, 0);
            // Center pivot uses the mean of all child collider bounds centres. Otherwise, or when
            // there is no collider, the transform position is used.
            Collider[] colliders = EngineTools.PivotMode == EnginePivotMode.center ? targetObject.GetComponentsInChildren<Collider>() : System.Array.Empty<Collider>();
            if (colliders.Length > 0)
            {
                foreach (var _box in colliders)
                {
                    _target += _box.bounds.center;
                }
                // Example: two colliders centred at (0,0,0) and (2,0,0) give a pivot of (1,0,0).
                _target /= colliders.Length;
            }
            else
            {
                _target = targetObject.transform.position;
            }
            Vector2 pos = uICamera.WorldToViewportPoint(_target);

            // Viewport coordinates run from 0 to 1, so multiplying by the screen size gives
            // pixels, and the element sits height pixels above, scaled by width over 1920. On a
            // 1920x1080 screen a viewport point (0.5, 0.5) lands at (960, 690); at 960 wide the
            // offset becomes 75.
            targetRectTransform.position = new Vector2(pos.x * Screen.width,
                pos.y * Screen.height + height * (Screen.width / 1920f));
            // Scale follows the same width ratio: 1 at 1920 pixels wide, 0.5 at 960.
            targetRectTransform.localScale = new Vector3(Screen.width / 1920f, Screen.width / 1920f, 1);
        }

        public bool IsInView(Vector3 worldPos)
        {
            Transform cameraTransform = uICamera.transform;
            Vector2 viewportPos = uICamera.WorldToViewportPoint(worldPos);
            Vector3 dirToTarget = (worldPos - cameraTransform.position).normalized;
            // The dot product test rejects points behind the camera, whose viewport coordinates
            // can still fall inside 0 to 1.
            bool isInView = (Vector3.Dot(cameraTransform.forward, dirToTarget) > 0) &&
                            (viewportPos.x >= 0 && viewportPos.x <= 1) && (viewportPos.y >= 0 && viewportPos.y <= 1);
            if (isInView)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Needs calling before the HUD goes away, because the events otherwise keep referring to
        /// its handlers.
        /// </summary>
        public void Dispose()
        {
            EngineSelection.OnSelectChange -= OnObjectSelect;
            EngineStatus.OnCanvasModeChange -= CanvasModeChange;
            EngineStatus.OnMouseModeChange -= MouseModeChange;
        }

        #endregion
    }
}
