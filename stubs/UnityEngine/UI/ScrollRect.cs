// Stand-in for the Unity engine (UnityEngine.UI): ScrollRect, a view that scrolls its content. The
// scroll position is read from and written to the content's place inside the view (its
// RectTransforms); a velocity moves the content each frame, kept inside the view, and onValueChanged
// fires in the frame the content or the view moved. Nothing is drawn; there is no dragging.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        [SerializeField]
        private RectTransform m_Content;

        [SerializeField]
        private RectTransform m_Viewport;

        [SerializeField]
        private bool m_Inertia = true;

        [SerializeField]
        private float m_DecelerationRate = 0.135f;

        [SerializeField]
        private float m_ScrollSensitivity = 1.0f;

        [SerializeField]
        private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        private Vector2 m_Velocity;
        private Bounds m_ContentBounds;
        private Bounds m_ViewBounds;
        private Bounds m_PrevContentBounds;
        private Bounds m_PrevViewBounds;
        private Vector2 m_PrevPosition = Vector2.zero;

        public RectTransform content
        {
            get { return m_Content; }
            set { m_Content = value; }
        }

        /// <summary>The visible area; the ScrollRect's own rect when not set.</summary>
        public RectTransform viewport
        {
            get { return m_Viewport; }
            set { m_Viewport = value; }
        }

        public float scrollSensitivity
        {
            get { return m_ScrollSensitivity; }
            set { m_ScrollSensitivity = value; }
        }

        public ScrollRectEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        /// <summary>Units per second the content moves, slowing down by decelerationRate per second.</summary>
        public Vector2 velocity
        {
            get { return m_Velocity; }
            set { m_Velocity = value; }
        }

        private RectTransform viewRect
        {
            get { return m_Viewport != null ? m_Viewport : (RectTransform)transform; }
        }

        public Vector2 normalizedPosition
        {
            get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
            set
            {
                SetNormalizedPosition(value.x, 0);
                SetNormalizedPosition(value.y, 1);
            }
        }

        /// <summary>0 when the content's left edge is at the view's, 1 when its right edge is.</summary>
        public float horizontalNormalizedPosition
        {
            get { return GetNormalizedPosition(0); }
            set { SetNormalizedPosition(value, 0); }
        }

        /// <summary>0 when the content's bottom is at the view's, 1 when its top is.</summary>
        public float verticalNormalizedPosition
        {
            get { return GetNormalizedPosition(1); }
            set { SetNormalizedPosition(value, 1); }
        }

        private float GetNormalizedPosition(int axis)
        {
            UpdateBounds();
            float hiddenLength = m_ContentBounds.size[axis] - m_ViewBounds.size[axis];
            if (hiddenLength <= 0.0001f)
            {
                return m_ViewBounds.min[axis] > m_ContentBounds.min[axis] ? 1 : 0;
            }
            return (m_ViewBounds.min[axis] - m_ContentBounds.min[axis]) / hiddenLength;
        }

        /// <summary>Moves the content so that the given part of it is in view (values outside 0..1 overshoot).</summary>
        private void SetNormalizedPosition(float value, int axis)
        {
            if (m_Content == null)
            {
                return;
            }
            UpdateBounds();
            float hiddenLength = m_ContentBounds.size[axis] - m_ViewBounds.size[axis];
            float contentBoundsMinPosition = m_ViewBounds.min[axis] - value * hiddenLength;
            Vector3 localPosition = m_Content.localPosition;
            float newPosition = localPosition[axis] + contentBoundsMinPosition - m_ContentBounds.min[axis];
            if (Mathf.Abs(localPosition[axis] - newPosition) > 0.01f)
            {
                localPosition[axis] = newPosition;
                m_Content.localPosition = localPosition;
                m_Velocity[axis] = 0;
                UpdateBounds();
            }
        }

        /// <summary>
        /// The view's rect, and the content's rect in the view's space; a content smaller than the
        /// view counts as the view's size, placed by its pivot.
        /// </summary>
        private void UpdateBounds()
        {
            Rect view = viewRect.rect;
            m_ViewBounds = new Bounds(view.center, view.size);
            if (m_Content == null)
            {
                m_ContentBounds = new Bounds();
                return;
            }
            Vector3[] corners = new Vector3[4];
            m_Content.GetWorldCorners(corners);
            Matrix4x4 toLocal = viewRect.worldToLocalMatrix;
            Bounds bounds = new Bounds(toLocal.MultiplyPoint3x4(corners[0]), Vector3.zero);
            for (int i = 1; i < 4; i++)
            {
                bounds.Encapsulate(toLocal.MultiplyPoint3x4(corners[i]));
            }
            Vector3 contentSize = bounds.size;
            Vector3 contentPos = bounds.center;
            Vector2 contentPivot = m_Content.pivot;
            Vector3 excess = m_ViewBounds.size - contentSize;
            for (int axis = 0; axis < 2; axis++)
            {
                if (excess[axis] > 0)
                {
                    contentPos[axis] -= excess[axis] * (contentPivot[axis] - 0.5f);
                    contentSize[axis] = m_ViewBounds.size[axis];
                }
            }
            bounds.size = contentSize;
            bounds.center = contentPos;
            m_ContentBounds = bounds;
        }

        /// <summary>How far the content, moved by delta, must move back to stay inside the view.</summary>
        private Vector2 CalculateOffset(Vector2 delta)
        {
            Vector2 offset = Vector2.zero;
            Vector2 min = m_ContentBounds.min;
            Vector2 max = m_ContentBounds.max;
            min += delta;
            max += delta;
            float maxOffset = m_ViewBounds.max.x - max.x;
            float minOffset = m_ViewBounds.min.x - min.x;
            if (minOffset < -0.001f)
            {
                offset.x = minOffset;
            }
            else if (maxOffset > 0.001f)
            {
                offset.x = maxOffset;
            }
            maxOffset = m_ViewBounds.max.y - max.y;
            minOffset = m_ViewBounds.min.y - min.y;
            if (maxOffset > 0.001f)
            {
                offset.y = maxOffset;
            }
            else if (minOffset < -0.001f)
            {
                offset.y = minOffset;
            }
            return offset;
        }

        protected virtual void LateUpdate()
        {
            if (m_Content == null)
            {
                return;
            }
            UpdateBounds();
            if (m_Velocity != Vector2.zero)
            {
                float deltaTime = Time.unscaledDeltaTime;
                Vector2 position = m_Content.anchoredPosition;
                for (int axis = 0; axis < 2; axis++)
                {
                    if (m_Inertia)
                    {
                        m_Velocity[axis] *= Mathf.Pow(m_DecelerationRate, deltaTime);
                        if (Mathf.Abs(m_Velocity[axis]) < 1)
                        {
                            m_Velocity[axis] = 0;
                        }
                        position[axis] += m_Velocity[axis] * deltaTime;
                    }
                    else
                    {
                        m_Velocity[axis] = 0;
                    }
                }
                position += CalculateOffset(position - m_Content.anchoredPosition);
                if (position != m_Content.anchoredPosition)
                {
                    m_Content.anchoredPosition = position;
                    UpdateBounds();
                }
            }
            if (m_ViewBounds != m_PrevViewBounds || m_ContentBounds != m_PrevContentBounds || m_Content.anchoredPosition != m_PrevPosition)
            {
                m_OnValueChanged.Invoke(normalizedPosition);
                m_PrevPosition = m_Content.anchoredPosition;
                m_PrevViewBounds = m_ViewBounds;
                m_PrevContentBounds = m_ContentBounds;
            }
        }
    }
}
