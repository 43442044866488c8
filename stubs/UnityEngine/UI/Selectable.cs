// Stand-in for UnityEngine.UI.Selectable, ColorBlock, Button, Slider, Scrollbar, InputField and
// ScrollRect. Real: interactable (with parent CanvasGroups), Button.onClick raised by a left
// click (IPointerClickHandler) or by onClick.Invoke(), Slider values clamped to min/max and
// rounded for whole numbers with onValueChanged, set by a left press or drag at a screen point
// along its rectangle (left to right), ScrollRect normalized positions computed from
// the content and viewport rectangles and dragging the content. Colour transitions are plain.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    // Tint colours of a selectable's states (kept; nothing is drawn).
    [Serializable]
    public struct ColorBlock
    {
        [SerializeField] Color m_HighlightedColor;
        [SerializeField] Color m_PressedColor;

        public Color highlightedColor
        {
            get => m_HighlightedColor;
            set => m_HighlightedColor = value;
        }

        public Color pressedColor
        {
            get => m_PressedColor;
            set => m_PressedColor = value;
        }

        internal static ColorBlock Default => new ColorBlock
        {
            m_HighlightedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f),
            m_PressedColor = new Color(0.7843137f, 0.7843137f, 0.7843137f, 1f),
        };
    }

    // The base of the UI controls a user can interact with.
    [RequireComponent(typeof(RectTransform))]
    public class Selectable : UIBehaviour
    {
        [SerializeField] bool m_Interactable = true;
        [SerializeField] ColorBlock m_Colors = ColorBlock.Default;
        [SerializeField] Graphic m_TargetGraphic;

        public bool interactable
        {
            get => m_Interactable;
            set
            {
                if (m_Interactable == value) return;
                m_Interactable = value;
                // A control that stops being interactable loses the selection.
                var es = EventSystem.current;
                if (!value && es != null && m_GameObject != null && es.currentSelectedGameObject == m_GameObject)
                    es.SetSelectedGameObject(null);
            }
        }

        public ColorBlock colors
        {
            get => m_Colors;
            set => m_Colors = value;
        }

        // The graphic the colour transitions tint; the object's own graphic unless set.
        public Graphic targetGraphic
        {
            get => m_TargetGraphic;
            set => m_TargetGraphic = value;
        }

        // Interactable, and no enabled CanvasGroup above it turns interaction off.
        public virtual bool IsInteractable() => m_Interactable && CanvasGroup.AllowInteraction(transform);

        // Called by EventSystem.SetSelectedGameObject.
        internal virtual void OnSelected() { }
        internal virtual void OnDeselected() { }

        internal override void OnComponentAwake()
        {
            if (m_TargetGraphic == null)
                m_TargetGraphic = GetComponent<Graphic>();
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick => m_OnClick ??= new ButtonClickedEvent();

        // A left click on an active, interactable button raises onClick.
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData != null && eventData.button != PointerEventData.InputButton.Left) return;
            if (!IsActive() || !IsInteractable()) return;
            onClick.Invoke();
        }
    }

    public class Slider : Selectable, IPointerDownHandler, IDragHandler
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        [SerializeField] float m_MinValue;
        [SerializeField] float m_MaxValue = 1f;
        [SerializeField] bool m_WholeNumbers;
        [SerializeField] float m_Value;
        [SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();

        public SliderEvent onValueChanged => m_OnValueChanged ??= new SliderEvent();

        public float minValue
        {
            get => m_MinValue;
            set
            {
                if (m_MinValue == value) return;
                m_MinValue = value;
                Set(m_Value, true);
            }
        }

        public float maxValue
        {
            get => m_MaxValue;
            set
            {
                if (m_MaxValue == value) return;
                m_MaxValue = value;
                Set(m_Value, true);
            }
        }

        public bool wholeNumbers
        {
            get => m_WholeNumbers;
            set
            {
                if (m_WholeNumbers == value) return;
                m_WholeNumbers = value;
                Set(m_Value, true);
            }
        }

        // Clamped to [minValue, maxValue] and rounded when wholeNumbers; a change raises
        // onValueChanged.
        public virtual float value
        {
            get => m_WholeNumbers ? MathF.Round(m_Value) : m_Value;
            set => Set(value, true);
        }

        // The value as a 0..1 fraction of the range.
        public float normalizedValue
        {
            get => Mathf.Approximately(m_MinValue, m_MaxValue) ? 0f : Mathf.InverseLerp(m_MinValue, m_MaxValue, value);
            set => this.value = Mathf.Lerp(m_MinValue, m_MaxValue, value);
        }

        public virtual void SetValueWithoutNotify(float input) => Set(input, false);

        float Clamp(float input)
        {
            float v = Mathf.Clamp(input, Math.Min(m_MinValue, m_MaxValue), Math.Max(m_MinValue, m_MaxValue));
            return m_WholeNumbers ? MathF.Round(v) : v;
        }

        void Set(float input, bool sendCallback)
        {
            float v = Clamp(input);
            if (m_Value == v) return;
            m_Value = v;
            if (sendCallback) onValueChanged.Invoke(v);
        }

        // A left press or drag of an active, interactable slider moves its value to where the
        // pointer falls along the rectangle, from minValue at the left edge to maxValue at the right.
        public virtual void OnPointerDown(PointerEventData eventData) => UpdateDrag(eventData);

        public virtual void OnDrag(PointerEventData eventData) => UpdateDrag(eventData);

        void UpdateDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable()) return;
            var rt = transform as RectTransform;
            if (rt == null || !RectTransformUtility.ScreenPointToLocal(rt, eventData.position, out var local)) return;
            var r = rt.rect;
            if (r.width <= 0f) return;
            normalizedValue = Mathf.Clamp01((local.x - r.x) / r.width);
        }
    }

    public class Scrollbar : Selectable
    {
    }

    // The legacy UI input field (only looked for by type).
    public class InputField : Selectable
    {
    }

    // A scrolled view: content moved inside a viewport. There is no inertia or elasticity:
    // dragging moves the content with the pointer and keeps it inside the viewport's bounds.
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [SerializeField] RectTransform m_Content;
        [SerializeField] bool m_Horizontal = true;
        [SerializeField] bool m_Vertical = true;
        [SerializeField] RectTransform m_Viewport;
        [SerializeField] Scrollbar m_VerticalScrollbar;

        [NonSerialized] bool m_Dragging;
        [NonSerialized] Vector2 m_PointerStart;
        [NonSerialized] Vector2 m_ContentStart;

        public RectTransform content
        {
            get => m_Content;
            set => m_Content = value;
        }

        public RectTransform viewport
        {
            get => m_Viewport;
            set => m_Viewport = value;
        }

        public bool vertical
        {
            get => m_Vertical;
            set => m_Vertical = value;
        }

        public Scrollbar verticalScrollbar
        {
            get => m_VerticalScrollbar;
            set => m_VerticalScrollbar = value;
        }

        RectTransform ViewRect => m_Viewport != null ? m_Viewport : transform as RectTransform;

        // 0 = content at its left / bottom end, 1 = at its right / top end.
        public Vector2 normalizedPosition
        {
            get => new Vector2(GetNormalized(0), GetNormalized(1));
            set
            {
                SetNormalized(0, value.x);
                SetNormalized(1, value.y);
            }
        }

        public float verticalNormalizedPosition
        {
            get => GetNormalized(1);
            set => SetNormalized(1, value);
        }

        // Nothing keeps moving after a drag here, so there is no motion to stop.
        public virtual void StopMovement()
        {
        }

        // The content's and the view's extent along an axis, in the view's local space.
        bool Extents(int axis, out float contentMin, out float contentMax, out float viewMin, out float viewMax)
        {
            contentMin = contentMax = viewMin = viewMax = 0f;
            var view = ViewRect;
            if (m_Content == null || view == null) return false;
            var cr = m_Content.rect;
            var a = view.InverseTransformPoint(m_Content.TransformPoint(new Vector3(cr.xMin, cr.yMin, 0f)));
            var b = view.InverseTransformPoint(m_Content.TransformPoint(new Vector3(cr.xMax, cr.yMax, 0f)));
            var vr = view.rect;
            if (axis == 0)
            {
                contentMin = Math.Min(a.x, b.x); contentMax = Math.Max(a.x, b.x);
                viewMin = vr.xMin; viewMax = vr.xMax;
            }
            else
            {
                contentMin = Math.Min(a.y, b.y); contentMax = Math.Max(a.y, b.y);
                viewMin = vr.yMin; viewMax = vr.yMax;
            }
            return true;
        }

        float GetNormalized(int axis)
        {
            if (!Extents(axis, out var cMin, out var cMax, out var vMin, out var vMax)) return 0f;
            float hidden = (cMax - cMin) - (vMax - vMin);
            if (hidden <= 0f) return vMin > cMin + 0.001f ? 1f : 0f;
            return (vMin - cMin) / hidden;
        }

        void SetNormalized(int axis, float value)
        {
            if (!Extents(axis, out var cMin, out var cMax, out var vMin, out var vMax)) return;
            float hidden = (cMax - cMin) - (vMax - vMin);
            float targetMin = vMin - value * hidden;
            float delta = targetMin - cMin;
            if (Math.Abs(delta) <= 0.001f) return;
            var p = m_Content.anchoredPosition;
            if (axis == 0) p.x += delta; else p.y += delta;
            m_Content.anchoredPosition = p;
        }

        // Moves the content back inside the view along an axis (never past its ends).
        void Clamp(int axis)
        {
            if (!Extents(axis, out var cMin, out var cMax, out var vMin, out var vMax)) return;
            float offset = 0f;
            if (cMax - cMin <= vMax - vMin)
            {
                if (cMin < vMin) offset = vMin - cMin;
                else if (cMax > vMax) offset = vMax - cMax;
            }
            else
            {
                if (cMin > vMin) offset = vMin - cMin;
                else if (cMax < vMax) offset = vMax - cMax;
            }
            if (offset == 0f) return;
            var p = m_Content.anchoredPosition;
            if (axis == 0) p.x += offset; else p.y += offset;
            m_Content.anchoredPosition = p;
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null) return;
            if (!RectTransformUtility.ScreenPointToLocal(ViewRect, eventData.position, out m_PointerStart)) return;
            m_ContentStart = m_Content.anchoredPosition;
            m_Dragging = true;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null) return;
            if (!RectTransformUtility.ScreenPointToLocal(ViewRect, eventData.position, out var pointer)) return;
            var delta = pointer - m_PointerStart;
            var p = m_ContentStart;
            if (m_Horizontal) p.x += delta.x;
            if (m_Vertical) p.y += delta.y;
            m_Content.anchoredPosition = p;
            if (m_Horizontal) Clamp(0);
            if (m_Vertical) Clamp(1);
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            m_Dragging = false;
        }
    }
}
