// Stand-in for UnityEngine.RectTransform: a Transform with a rectangle laid out against its
// parent's rectangle by anchors, pivot, anchoredPosition and sizeDelta. Without a RectTransform
// parent the rectangle is just sizeDelta around the pivot. The anchored position and the local
// position are kept in step: when the transform was moved through the Transform API (or
// reparented keeping its world position) the local position wins; otherwise the anchored position
// wins, so reparenting with worldPositionStays=false or resizing the parent keeps the anchored
// layout, as in Unity. Changing a rectangle re-places its children at once.
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        Vector2 m_AnchoredPosition;
        Vector2 m_SizeDelta = new Vector2(100f, 100f);
        Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
        // The local x/y this transform last placed itself at from the anchored position.
        Vector2 m_PlacedLocal;

        // ---- anchored position and local position in step ----------------------------------

        // The parent point the anchored position is measured from: the pivot's place inside the
        // anchors' rectangle in the parent's rectangle.
        Vector2 AnchorReference
        {
            get
            {
                var p = m_Parent is RectTransform pr ? pr.rect : new Rect(0f, 0f, 0f, 0f);
                float ax = m_AnchorMin.x + (m_AnchorMax.x - m_AnchorMin.x) * m_Pivot.x;
                float ay = m_AnchorMin.y + (m_AnchorMax.y - m_AnchorMin.y) * m_Pivot.y;
                return new Vector2(p.x + p.width * ax, p.y + p.height * ay);
            }
        }

        void Sync()
        {
            var r = AnchorReference;
            if (m_LocalPosition.x != m_PlacedLocal.x || m_LocalPosition.y != m_PlacedLocal.y)
                m_AnchoredPosition = new Vector2(m_LocalPosition.x - r.x, m_LocalPosition.y - r.y);
            else
                m_LocalPosition = new Vector3(r.x + m_AnchoredPosition.x, r.y + m_AnchoredPosition.y, m_LocalPosition.z);
            m_PlacedLocal = new Vector2(m_LocalPosition.x, m_LocalPosition.y);
        }

        void Place()
        {
            var r = AnchorReference;
            m_LocalPosition = new Vector3(r.x + m_AnchoredPosition.x, r.y + m_AnchoredPosition.y, m_LocalPosition.z);
            m_PlacedLocal = new Vector2(m_LocalPosition.x, m_LocalPosition.y);
        }

        // A change of anchors, pivot or size: this transform keeps its anchored position and
        // the children are re-placed in the new rectangle.
        void ChangeLayout(System.Action change)
        {
            Sync();
            foreach (var t in m_Children)
                if (t is RectTransform rt) rt.Sync();
            change();
            Place();
            foreach (var t in m_Children)
                if (t is RectTransform rt) rt.Replace();
        }

        // The parent's rectangle changed: re-placed from the anchored position, and so on down.
        void Replace()
        {
            foreach (var t in m_Children)
                if (t is RectTransform rt) rt.Sync();
            Place();
            foreach (var t in m_Children)
                if (t is RectTransform rt) rt.Replace();
        }

        // ---- layout properties -------------------------------------------------------------

        public Vector2 anchoredPosition
        {
            get
            {
                Sync();
                return m_AnchoredPosition;
            }
            set
            {
                Sync();
                m_AnchoredPosition = value;
                Place();
            }
        }

        public Vector2 sizeDelta
        {
            get => m_SizeDelta;
            set => ChangeLayout(() => m_SizeDelta = value);
        }

        public Vector2 anchorMin
        {
            get => m_AnchorMin;
            set => ChangeLayout(() => m_AnchorMin = value);
        }

        public Vector2 anchorMax
        {
            get => m_AnchorMax;
            set => ChangeLayout(() => m_AnchorMax = value);
        }

        public Vector2 pivot
        {
            get => m_Pivot;
            set => ChangeLayout(() => m_Pivot = value);
        }

        // The lower-left corner relative to the lower-left anchor.
        public Vector2 offsetMin
        {
            get
            {
                var a = anchoredPosition;
                return new Vector2(a.x - m_SizeDelta.x * m_Pivot.x, a.y - m_SizeDelta.y * m_Pivot.y);
            }
            set
            {
                var d = value - offsetMin;
                ChangeLayout(() =>
                {
                    m_SizeDelta -= d;
                    m_AnchoredPosition += new Vector2(d.x * (1f - m_Pivot.x), d.y * (1f - m_Pivot.y));
                });
            }
        }

        // The upper-right corner relative to the upper-right anchor.
        public Vector2 offsetMax
        {
            get
            {
                var a = anchoredPosition;
                return new Vector2(a.x + m_SizeDelta.x * (1f - m_Pivot.x), a.y + m_SizeDelta.y * (1f - m_Pivot.y));
            }
            set
            {
                var d = value - offsetMax;
                ChangeLayout(() =>
                {
                    m_SizeDelta += d;
                    m_AnchoredPosition += new Vector2(d.x * m_Pivot.x, d.y * m_Pivot.y);
                });
            }
        }

        // The rectangle in this transform's local space (the pivot at the origin): the anchors'
        // share of the parent's rectangle plus sizeDelta.
        public Rect rect
        {
            get
            {
                var p = m_Parent is RectTransform pr ? pr.rect : new Rect(0f, 0f, 0f, 0f);
                float w = p.width * (m_AnchorMax.x - m_AnchorMin.x) + m_SizeDelta.x;
                float h = p.height * (m_AnchorMax.y - m_AnchorMin.y) + m_SizeDelta.y;
                return new Rect(-m_Pivot.x * w, -m_Pivot.y * h, w, h);
            }
        }

        // True when a screen point (a screen-space canvas's coordinates) falls in the rectangle.
        internal bool ContainsScreenPoint(Vector2 screenPoint)
        {
            if (!RectTransformUtility.ScreenPointToLocal(this, screenPoint, out var local)) return false;
            var r = rect;
            return local.x >= r.xMin && local.x <= r.xMax && local.y >= r.yMin && local.y <= r.yMax;
        }
    }
}
