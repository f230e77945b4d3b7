using System;
using UnityEngine;
using UnityEngine.UI;

namespace Engine
{
    /// <summary>
    /// The frame of a selected 2D object: a resize handle on each corner and side and a rotate
    /// handle above the top. The handles are built once by SetUp on a child that spans the
    /// object, and shown only while the object is selected. isUsing is set by a handle for the
    /// length of its drag.
    /// </summary>
    public class Controller2D : MonoBehaviour
    {
        /// <summary>
        /// Handle size in the object's own units.
        /// </summary>
        private const float HandleSize = 12f;

        /// <summary>
        /// How far above the top edge the rotate handle sits.
        /// </summary>
        private const float RotateHandleOffset = 30f;

        public bool isUsing;

        /// <summary>
        /// Raised once a frame when the object's position, rotation, scale or size changed since
        /// the last frame, by a handle or by anything else.
        /// </summary>
        public Action OnTransUpdate;

        private EngineTag engineTag;

        private GameObject frame;

        private RectTransform root;

        private Vector3 lastPosition;

        private Quaternion lastRotation;

        private Vector3 lastScale;

        private Vector2 lastSize;

        public void SetUp(EngineTag _engineTag)
        {
            engineTag = _engineTag;
            root = engineTag.GetComponent<RectTransform>();
            Remember();

            frame = new GameObject("Controller2D", typeof(RectTransform));
            RectTransform frameRect = frame.GetComponent<RectTransform>();
            frameRect.SetParent(root, false);
            frameRect.anchorMin = Vector2.zero;
            frameRect.anchorMax = Vector2.one;
            frameRect.sizeDelta = Vector2.zero;
            frameRect.anchoredPosition = Vector2.zero;

            // Each handle keeps the opposite side (resizeVector) still. The four cursor types are
            // the handle's arrow at 0, 45, 90 and 135 degrees of the object's rotation.
            AddResizer(root, new Vector2(0f, 0.5f), true, false,
                CursorHelper.CursorType.resizeHorizontal, CursorHelper.CursorType.resizeDiagonal, CursorHelper.CursorType.resize, CursorHelper.CursorType.resizeBackDiagonal);
            AddResizer(root, new Vector2(1f, 0.5f), true, false,
                CursorHelper.CursorType.resizeHorizontal, CursorHelper.CursorType.resizeDiagonal, CursorHelper.CursorType.resize, CursorHelper.CursorType.resizeBackDiagonal);
            AddResizer(root, new Vector2(0.5f, 0f), false, true,
                CursorHelper.CursorType.resize, CursorHelper.CursorType.resizeBackDiagonal, CursorHelper.CursorType.resizeHorizontal, CursorHelper.CursorType.resizeDiagonal);
            AddResizer(root, new Vector2(0.5f, 1f), false, true,
                CursorHelper.CursorType.resize, CursorHelper.CursorType.resizeBackDiagonal, CursorHelper.CursorType.resizeHorizontal, CursorHelper.CursorType.resizeDiagonal);
            AddResizer(root, new Vector2(0f, 0f), true, true,
                CursorHelper.CursorType.resizeDiagonal, CursorHelper.CursorType.resize, CursorHelper.CursorType.resizeBackDiagonal, CursorHelper.CursorType.resizeHorizontal);
            AddResizer(root, new Vector2(1f, 1f), true, true,
                CursorHelper.CursorType.resizeDiagonal, CursorHelper.CursorType.resize, CursorHelper.CursorType.resizeBackDiagonal, CursorHelper.CursorType.resizeHorizontal);
            AddResizer(root, new Vector2(1f, 0f), true, true,
                CursorHelper.CursorType.resizeBackDiagonal, CursorHelper.CursorType.resizeHorizontal, CursorHelper.CursorType.resizeDiagonal, CursorHelper.CursorType.resize);
            AddResizer(root, new Vector2(0f, 1f), true, true,
                CursorHelper.CursorType.resizeBackDiagonal, CursorHelper.CursorType.resizeHorizontal, CursorHelper.CursorType.resizeDiagonal, CursorHelper.CursorType.resize);

            RectTransform rotateRect = CreateHandle("Rotate", new Vector2(0.5f, 1f));
            rotateRect.anchoredPosition = new Vector2(0f, RotateHandleOffset);
            rotateRect.gameObject.AddComponent<Rotate2D>().SetUp(this, root);

            SetControllerActive(false);
        }

        /// <summary>
        /// A handle at the point of the object opposite resizeVector: (0, 0.5) keeps the left side
        /// still, so its handle is on the right side.
        /// </summary>
        private void AddResizer(RectTransform root, Vector2 resizeVector, bool controllWidth, bool controllHeight,
            CursorHelper.CursorType typeOne, CursorHelper.CursorType typeTwo, CursorHelper.CursorType typeThree, CursorHelper.CursorType typeFour)
        {
            RectTransform handle = CreateHandle("Resize", Vector2.one - resizeVector);
            handle.gameObject.AddComponent<Resizer2D>().SetUp(this, root, resizeVector, controllHeight, controllWidth, typeOne, typeTwo, typeThree, typeFour);
        }

        private RectTransform CreateHandle(string name, Vector2 anchor)
        {
            GameObject handle = new GameObject(name, typeof(RectTransform));
            RectTransform rect = handle.GetComponent<RectTransform>();
            rect.SetParent(frame.transform, false);
            rect.anchorMin = anchor;
            rect.anchorMax = anchor;
            rect.sizeDelta = new Vector2(HandleSize, HandleSize);
            rect.anchoredPosition = Vector2.zero;
            // The image is what catches the pointer.
            handle.AddComponent<Image>().color = Color.white;
            return rect;
        }

        private void LateUpdate()
        {
            if (root == null)
            {
                return;
            }
            if (root.anchoredPosition3D != lastPosition || root.localRotation != lastRotation
                || root.localScale != lastScale || root.sizeDelta != lastSize)
            {
                Remember();
                OnTransUpdate?.Invoke();
            }
        }

        private void Remember()
        {
            lastPosition = root.anchoredPosition3D;
            lastRotation = root.localRotation;
            lastScale = root.localScale;
            lastSize = root.sizeDelta;
        }

        public void SetControllerActive(bool active)
        {
            frame.SetActive(active);
        }
    }
}
