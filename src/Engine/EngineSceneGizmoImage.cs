/*
 * Clickable gizmo face that highlights on hover and press, and on a still click animates the
 * camera to look along the negative of selectedAxis. Colour changes go through a per-instance copy
 * of the image material's _FrontColor. boolColor marks the pressed state and stops hover from
 * changing the colour. isCanClick set to true turns off both the reset on release and the click
 * rotation. actionColorTrue and actionColorFalse are called directly on press, release and click,
 * so both must be assigned.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Engine
{
    public class EngineSceneGizmoImage : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler, IPointerExitHandler, IPointerEnterHandler
    {
        public IAnimationInfo rotateAnimation;
        public EngineMouseOrbit mouseOrbit;
        public EngineSceneGizmo sceneGizmo;
        public Vector3 selectedAxis;
        /// <summary>
        /// Highlight colour; the normal colour is read into mColor in Start.
        /// </summary>
        public Color selectedColor;
        public bool boolColor;
        public bool isCanClick;
        public System.Action actionColorTrue;
        public System.Action actionColorFalse;

        private Material useMaterial;
        private Image useImage;
        private Vector3 mousePosition;
        private Color mColor;
        private GameObject currentHover;
        /// <summary>
        /// Set to true on hover, press and click and to false on exit and release; it is not read
        /// in this class.
        /// </summary>
        public bool isLock;

        /// <summary>
        /// 鼠标移动上去
        /// </summary>
        /// <param name="eventData"></param>
        public void OnPointerEnter(PointerEventData eventData)
        {
            // While pressed, hovering leaves the colour as it is.
            if (!boolColor)
            {
                isLock = true;
                useMaterial.SetColor("_FrontColor", selectedColor);
                if (eventData.pointerCurrentRaycast.gameObject != null)
                {
                    // Remembered so that Update keeps re-applying the highlight every frame while
                    // the pointer stays over the image.
                    currentHover = eventData.pointerCurrentRaycast.gameObject;
                }
            }
        }

        /// <summary>
        /// 鼠标移动出去
        /// </summary>
        /// <param name="eventData"></param>
        public void OnPointerExit(PointerEventData eventData)
        {
            if (!boolColor)
            {
                isLock = false;
                useMaterial.SetColor("_FrontColor", mColor);
            }
            // Cleared even while pressed, which stops Update from re-highlighting.
            currentHover = null;
        }

        /// <summary>
        /// 鼠标按下
        /// </summary>
        /// <param name="eventData"></param>
        public void OnPointerDown(PointerEventData eventData)
        {
            isLock = true;
            // Saved so that the click handler can tell a still click from a drag.
            mousePosition = Input.mousePosition;
            useMaterial.SetColor("_FrontColor", selectedColor);
            boolColor = true;
            actionColorTrue();
        }

        /// <summary>
        /// 鼠标抬起
        /// </summary>
        /// <param name="eventData"></param>
        public void OnPointerUp(PointerEventData eventData)
        {
            // With isCanClick set, release leaves the face highlighted and still marked as
            // pressed.
            if (isCanClick == false)
            {
                isLock = false;
                useMaterial.SetColor("_FrontColor", mColor);
                boolColor = false;
                actionColorFalse();
            }
        }

        /// <summary>
        /// 鼠标点击
        /// </summary>
        /// <param name="eventData"></param>
        public void OnPointerClick(PointerEventData eventData)
        {
            // Exact equality means a move of even one pixel between press and click cancels the
            // rotation. Release runs before click, so the colour has already been reset.
            if (mousePosition == Input.mousePosition && isCanClick == false)
            {
                isLock = true;
                RotationGizomAxis(selectedAxis);
                actionColorFalse();
            }
        }

        private void Start()
        {
            useImage = this.GetComponent<Image>();
            // A private copy of the material, so colour changes affect only this image. mColor is
            // read from the shared original before the swap.
            useMaterial = Material.Instantiate(useImage.material);
            mColor = useImage.material.GetColor("_FrontColor");
            useImage.material = useMaterial;
        }

        private void Update()
        {
            if (currentHover != null)
            {
                isLock = true;
                useMaterial.SetColor("_FrontColor", selectedColor);
            }
        }

        /// <summary>
        /// Same animation as the button version: the camera, the button group and the orbit's
        /// angles ease over 0.5 s toward LookRotation(−axis, up).
        /// </summary>
        void RotationGizomAxis(Vector3 selectedAxis)
        {
            if (rotateAnimation != null)
            {
                EngineAnimation.Instance.CancelAnimation(rotateAnimation);
            }
            Quaternion rotation = Quaternion.LookRotation(-selectedAxis, Vector3.up);
            rotateAnimation = new QuaternionAnimation(sceneGizmo.sceneCamera.transform.rotation, rotation,
                0.5f, ShiftType.EaseOutCubic, (value, currentProgress, isCompleted) =>
                {
                    sceneGizmo.buttonGroupObj.transform.rotation = value;
                    sceneGizmo.engineMouseOrbit.cameraRotationX = value.eulerAngles.y;
                    sceneGizmo.engineMouseOrbit.cameraRotationY = value.eulerAngles.x;

                    sceneGizmo.sceneCamera.transform.rotation =
                        Quaternion.Euler(value.eulerAngles.x, value.eulerAngles.y, value.eulerAngles.z);
                    sceneGizmo.engineMouseOrbit.AnimationUpdate();
                });
            EngineAnimation.Instance.ClearAnimation();
            EngineAnimation.Instance.ApplyAnimation(rotateAnimation);
        }
    }
}
