// Stand-in for the Unity UI ScrollRect (the scroll position is computed from where the content sits in the viewport; no dragging or inertia), so the game's scripts run outside the engine.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {

        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] RectTransform m_Content;
        [SerializeField] RectTransform m_Viewport;
        [SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;

        RectTransform ViewRect => m_Viewport != null ? m_Viewport : transform as RectTransform;

        // The content's rect, expressed in the viewport's local space.
        bool GetBounds(out Rect view, out Rect content)
        {
            view = default; content = default;
            var v = ViewRect;
            if (v == null || m_Content == null) return false;
            view = v.rect;
            var corners = new Vector3[4];
            m_Content.GetWorldCorners(corners);
            Vector3 min = v.InverseTransformPoint(corners[0]), max = min;
            for (int i = 1; i < 4; i++)
            {
                Vector3 p = v.InverseTransformPoint(corners[i]);
                min = Vector3.Min(min, p); max = Vector3.Max(max, p);
            }
            content = Rect.MinMaxRect(min.x, min.y, max.x, max.y);
            return true;
        }

        float GetNormalized(int axis)
        {
            Rect view, content;
            if (!GetBounds(out view, out content)) return 0f;
            float vMin = axis == 0 ? view.xMin : view.yMin, cMin = axis == 0 ? content.xMin : content.yMin;
            float vSize = axis == 0 ? view.width : view.height, cSize = axis == 0 ? content.width : content.height;
            if (cSize <= vSize) return vMin > cMin ? 1f : 0f;
            return (vMin - cMin) / (cSize - vSize);
        }

        void SetNormalized(float value, int axis)
        {
            Rect view, content;
            if (!GetBounds(out view, out content)) return;
            float vMin = axis == 0 ? view.xMin : view.yMin, cMin = axis == 0 ? content.xMin : content.yMin;
            float vSize = axis == 0 ? view.width : view.height, cSize = axis == 0 ? content.width : content.height;
            float wantedMin = vMin - value * (cSize - vSize);
            float delta = wantedMin - cMin;
            if (Mathf.Abs(delta) <= 0.01f) return;
            Vector3 lp = m_Content.localPosition;
            if (axis == 0) lp.x += delta; else lp.y += delta;
            m_Content.localPosition = lp;
            // Raised at once and once per axis moved; Unity raises it once, in LateUpdate, after
            // the content has moved.
            m_OnValueChanged.Invoke(normalizedPosition);
        }

        public float horizontalNormalizedPosition { get => GetNormalized(0); set => SetNormalized(value, 0); }
        public float verticalNormalizedPosition { get => GetNormalized(1); set => SetNormalized(value, 1); }

        public Vector2 normalizedPosition
        {
            get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);
            set { SetNormalized(value.x, 0); SetNormalized(value.y, 1); }
        }


        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }

        // A drag moves the content with the pointer along the enabled axes.
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || m_Content == null || !IsActive()) return;
            // The delta is added unscaled and unclamped; Unity converts the pointer into the
            // viewport's space and applies the movement type's limits.
            MoveContent(eventData.delta);
        }

        void MoveContent(Vector2 delta)
        {
            Vector3 lp = m_Content.localPosition;
            if (horizontal) lp.x += delta.x;
            if (vertical) lp.y += delta.y;
            if (lp == m_Content.localPosition) return;
            m_Content.localPosition = lp;
            m_OnValueChanged.Invoke(normalizedPosition);
        }
    }
}
