// Stand-in for Unity's UI layout parts: ScrollRect (content offset <-> normalized position, computed from the
// RectTransforms as Unity does; no pointer drags happen here), Mask and ContentSizeFitter.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        RectTransform m_Content;

        public RectTransform content
        {
            get { return m_Content; }
            set { m_Content = value; }
        }

        public Vector2 normalizedPosition
        {
            get { return new Vector2(GetNormalizedPosition(0), GetNormalizedPosition(1)); }
            set
            {
                SetNormalizedPosition(value.x, 0);
                SetNormalizedPosition(value.y, 1);
            }
        }

        public float horizontalNormalizedPosition
        {
            get { return GetNormalizedPosition(0); }
            set { SetNormalizedPosition(value, 0); }
        }

        public float verticalNormalizedPosition
        {
            get { return GetNormalizedPosition(1); }
            set { SetNormalizedPosition(value, 1); }
        }

        // The view is this object's rect; the content's rect is measured in the view's space.
        void Bounds(int axis, out float viewMin, out float viewSize, out float contentMin, out float contentSize)
        {
            // The view is always this object's own rect here, whereas Unity's ScrollRect measures
            // against its viewport RectTransform when one is assigned.
            RectTransform view = GetComponent<RectTransform>();
            Rect v = view.rect;
            viewMin = axis == 0 ? v.x : v.y;
            viewSize = axis == 0 ? v.width : v.height;
            contentMin = 0f;
            contentSize = 0f;
            if (m_Content != null)
            {
                Vector3 pivot = view.InverseTransformPoint(m_Content.position);
                Rect c = m_Content.rect;
                contentMin = axis == 0 ? pivot.x + c.x : pivot.y + c.y;
                contentSize = axis == 0 ? c.width : c.height;
            }
        }

        float GetNormalizedPosition(int axis)
        {
            float viewMin, viewSize, contentMin, contentSize;
            Bounds(axis, out viewMin, out viewSize, out contentMin, out contentSize);
            if (contentSize <= viewSize)
            {
                return viewMin > contentMin ? 1f : 0f;
            }
            return (viewMin - contentMin) / (contentSize - viewSize);
        }

        void SetNormalizedPosition(float value, int axis)
        {
            if (m_Content == null)
            {
                return;
            }
            float viewMin, viewSize, contentMin, contentSize;
            Bounds(axis, out viewMin, out viewSize, out contentMin, out contentSize);
            float delta = viewMin - value * (contentSize - viewSize) - contentMin;
            Vector3 local = m_Content.localPosition;
            if (axis == 0)
            {
                local.x += delta;
            }
            else
            {
                local.y += delta;
            }
            if (Mathf.Abs(delta) > 0.01f)
            {
                m_Content.localPosition = local;
            }
        }

        /// <summary>
        /// The three drag handlers do nothing in this stub. In Unity, ScrollRect moves its content
        /// with the pointer while dragging and keeps a velocity for inertia when the drag ends.
        /// </summary>
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Mask : UIBehaviour
    {
        public RectTransform rectTransform
        {
            get { return GetComponent<RectTransform>(); }
        }
    }

    // Sizes come from font metrics and layout elements, which this stand-in does not have (nothing is drawn), so
    // the rect keeps the size it was given.
    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour
    {
        public virtual void SetLayoutVertical() { }
    }
}
