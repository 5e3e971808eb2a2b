// Stand-in for Unity's UnityEngine.UI.ScrollRect (content position, normalized position, linked scrollbars, pointer drag), written from what src/ calls.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Unity's ScrollRect also scrolls with the mouse wheel through its scroll handler, but this
    /// stub has no such handler, so the wheel does nothing here.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public enum ScrollbarVisibility
        {
            Permanent,
            AutoHide,
            AutoHideAndExpandViewport
        }

        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        public RectTransform content;
        public RectTransform viewport;
        public bool horizontal = true;
        public bool vertical = true;
        /// <summary>
        /// Unity hides an AutoHide scrollbar when the content fits the view, but this stub only
        /// stores the two visibility settings and never reads them.
        /// </summary>
        public ScrollbarVisibility horizontalScrollbarVisibility;
        public ScrollbarVisibility verticalScrollbarVisibility;
        public ScrollRectEvent onValueChanged = new ScrollRectEvent();

        [SerializeField] private Scrollbar m_HorizontalScrollbar;
        [SerializeField] private Scrollbar m_VerticalScrollbar;
        private Scrollbar hookedH, hookedV;
        private Vector2 lastPosition = new Vector2(float.NaN, float.NaN);
        private Vector2 dragStartPointer;
        private Vector3 dragStartContent;
        private Rect dragStartBounds;

        public Scrollbar horizontalScrollbar
        {
            get { Hook(); return m_HorizontalScrollbar; }
            set { m_HorizontalScrollbar = value; Hook(); }
        }

        public Scrollbar verticalScrollbar
        {
            get { Hook(); return m_VerticalScrollbar; }
            set { m_VerticalScrollbar = value; Hook(); }
        }

        private RectTransform View => viewport != null ? viewport : (RectTransform)transform;

        // A scrollbar moved by code or by the user moves the content (listeners re-added each time,
        // as a copied ScrollRect meets scrollbars with fresh events).
        private void Hook()
        {
            if (hookedH != null && hookedH != m_HorizontalScrollbar)
            {
                hookedH.onValueChanged.RemoveListener(SetHorizontal);
            }
            if (hookedV != null && hookedV != m_VerticalScrollbar)
            {
                hookedV.onValueChanged.RemoveListener(SetVertical);
            }
            hookedH = m_HorizontalScrollbar;
            hookedV = m_VerticalScrollbar;
            hookedH?.onValueChanged.RemoveListener(SetHorizontal);
            hookedH?.onValueChanged.AddListener(SetHorizontal);
            hookedV?.onValueChanged.RemoveListener(SetVertical);
            hookedV?.onValueChanged.AddListener(SetVertical);
        }

        private void SetHorizontal(float v) => SetNormalized(v, 0);
        private void SetVertical(float v) => SetNormalized(v, 1);

        // The content's bounds in the view's local space.
        private Rect ContentBounds()
        {
            var corners = new Vector3[4];
            content.GetWorldCorners(corners);
            Vector2 min = new Vector2(float.MaxValue, float.MaxValue), max = new Vector2(float.MinValue, float.MinValue);
            foreach (Vector3 c in corners)
            {
                Vector2 p = View.InverseTransformPoint(c);
                min = Vector2.Min(min, p);
                max = Vector2.Max(max, p);
            }
            return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
        }

        private float GetNormalized(int axis)
        {
            if (content == null)
            {
                return 0;
            }
            Rect c = ContentBounds(), v = View.rect;
            if (c.size[axis] <= v.size[axis])
            {
                return v.min[axis] > c.min[axis] ? 1 : 0;
            }
            return (v.min[axis] - c.min[axis]) / (c.size[axis] - v.size[axis]);
        }

        private void SetNormalized(float value, int axis)
        {
            if (content == null)
            {
                return;
            }
            Rect c = ContentBounds(), v = View.rect;
            float offset = v.min[axis] - value * (c.size[axis] - v.size[axis]) - c.min[axis];
            if (Mathf.Abs(offset) > 0.0001f)
            {
                var delta = Vector3.zero;
                delta[axis] = offset;
                MoveContent(content.position, delta);
            }
        }

        // Moves the content by a view-space offset from a world start position.
        private void MoveContent(Vector3 start, Vector3 viewDelta)
        {
            content.position = start + View.TransformPoint(viewDelta) - View.TransformPoint(Vector3.zero);
        }

        public Vector2 normalizedPosition
        {
            get => new Vector2(GetNormalized(0), GetNormalized(1));
            set
            {
                SetNormalized(value.x, 0);
                SetNormalized(value.y, 1);
            }
        }

        public float horizontalNormalizedPosition
        {
            get => GetNormalized(0);
            set => SetNormalized(value, 0);
        }

        // Scrollbars follow the content, and onValueChanged reports a moved content, once a frame.
        private void LateUpdate()
        {
            Hook();
            if (content == null)
            {
                return;
            }
            Rect c = ContentBounds(), v = View.rect;
            Vector2 position = normalizedPosition;
            if (m_HorizontalScrollbar != null)
            {
                m_HorizontalScrollbar.size = c.width > 0 ? Mathf.Clamp01(v.width / c.width) : 1;
                m_HorizontalScrollbar.value = position.x;
            }
            if (m_VerticalScrollbar != null)
            {
                m_VerticalScrollbar.size = c.height > 0 ? Mathf.Clamp01(v.height / c.height) : 1;
                m_VerticalScrollbar.value = position.y;
            }
            if (position != lastPosition && !float.IsNaN(lastPosition.x))
            {
                onValueChanged.Invoke(position);
            }
            lastPosition = position;
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || content == null)
            {
                return;
            }
            RectTransformUtility.ScreenPointToLocalPointInRectangle(View, eventData.position, null, out dragStartPointer);
            dragStartContent = content.position;
            dragStartBounds = ContentBounds();
        }

        // The content follows the pointer on the enabled axes, clamped so it keeps covering the view.
        public virtual void OnDrag(PointerEventData eventData)
        {
            // Unity's default movement is elastic, with inertia after release, but this stub stops
            // the drag at the content's edges, with no overshoot or coasting afterwards.
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || content == null
                || !RectTransformUtility.ScreenPointToLocalPointInRectangle(View, eventData.position, null, out Vector2 pointer))
            {
                return;
            }
            Vector3 delta = pointer - dragStartPointer;
            Rect c = dragStartBounds, v = View.rect;
            for (int axis = 0; axis < 2; axis++)
            {
                bool enabledAxis = axis == 0 ? horizontal : vertical;
                delta[axis] = !enabledAxis || c.size[axis] <= v.size[axis] ? 0
                    : Mathf.Clamp(delta[axis], v.max[axis] - c.max[axis], v.min[axis] - c.min[axis]);
            }
            MoveContent(dragStartContent, delta);
        }

        public virtual void OnEndDrag(PointerEventData eventData) { }
    }
}
