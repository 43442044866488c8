// Stand-in for UnityEngine.Canvas, CanvasGroup, CanvasRenderer and RenderMode, and for
// UnityEngine.UI.CanvasScaler and GraphicRaycaster. Nothing is drawn. A root screen-space canvas
// lays its RectTransform over the screen (Screen.width x Screen.height, centred at half the
// screen, scale 1), so world x/y under it are screen pixels: the screen-point conversions and
// the raycaster rely on that. CanvasGroup flags are honoured by selectables and raycasts.
// GraphicRaycaster really finds the graphics of its screen-space canvas under a screen point.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2,
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed partial class Canvas : Behaviour
    {
        // Canvases that are enabled in an active hierarchy.
        static readonly List<Canvas> s_Enabled = new List<Canvas>();

        static Canvas() => EngineLoop.Resetting += () => s_Enabled.Clear();

        [SerializeField] RenderMode m_RenderMode = RenderMode.ScreenSpaceOverlay;
        [SerializeField] int m_SortingOrder;

        public RenderMode renderMode
        {
            get => m_RenderMode;
            set
            {
                m_RenderMode = value;
                if (isActiveAndEnabled) PlaceOnScreen();
            }
        }

        public int sortingOrder
        {
            get => m_SortingOrder;
            set => m_SortingOrder = value;
        }

        // Canvas units per screen pixel; there is no scaling here.
        public float scaleFactor => 1f;

        // Lays every root screen-space canvas over the screen again (after a screen size change).
        public static void ForceUpdateCanvases()
        {
            foreach (var c in s_Enabled.ToArray())
                if (c != null && c.isActiveAndEnabled) c.PlaceOnScreen();
        }

        internal bool IsScreenSpace => m_RenderMode != RenderMode.WorldSpace;

        // No enabled canvas above this one.
        internal bool IsRootCanvas
        {
            get
            {
                for (var t = transform.parent; t != null; t = t.parent)
                    foreach (var c in t.gameObject.GetComponents<Canvas>())
                        if (c.isActiveAndEnabled) return false;
                return true;
            }
        }

        // The root canvas this one sits in (itself when it is the root).
        internal Canvas RootCanvas
        {
            get
            {
                var root = this;
                for (var t = transform.parent; t != null; t = t.parent)
                    foreach (var c in t.gameObject.GetComponents<Canvas>())
                        if (c.isActiveAndEnabled) { root = c; break; }
                return root;
            }
        }

        // The nearest enabled canvas at or above a transform.
        internal static Canvas NearestTo(Transform t)
        {
            for (; t != null; t = t.parent)
                foreach (var c in t.gameObject.GetComponents<Canvas>())
                    if (c.isActiveAndEnabled) return c;
            return null;
        }

        void PlaceOnScreen()
        {
            if (!IsScreenSpace || !IsRootCanvas) return;
            var rt = transform as RectTransform;
            if (rt == null) return;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(Screen.width, Screen.height);
            rt.rotation = Quaternion.identity;
            rt.localScale = Vector3.one;
            rt.position = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
        }

        internal override void OnComponentEnable()
        {
            if (!s_Enabled.Contains(this)) s_Enabled.Add(this);
            PlaceOnScreen();
        }

        internal override void OnComponentDisable() => s_Enabled.Remove(this);

        internal override void OnComponentDestroy() => s_Enabled.Remove(this);
    }

    // Fades and gates the UI below it.
    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] float m_Alpha = 1f;
        [SerializeField] bool m_Interactable = true;
        [SerializeField] bool m_BlocksRaycasts = true;

        public float alpha
        {
            get => m_Alpha;
            set => m_Alpha = Mathf.Clamp01(value);
        }

        public bool interactable
        {
            get => m_Interactable;
            set => m_Interactable = value;
        }

        public bool blocksRaycasts
        {
            get => m_BlocksRaycasts;
            set => m_BlocksRaycasts = value;
        }

        // True unless an enabled group at or above the transform turns interaction off.
        internal static bool AllowInteraction(Transform t)
        {
            for (; t != null; t = t.parent)
                foreach (var g in t.gameObject.GetComponents<CanvasGroup>())
                    if (g.isActiveAndEnabled && !g.m_Interactable) return false;
            return true;
        }

        // True unless an enabled group at or above the transform turns raycasts off.
        internal static bool AllowRaycasts(Transform t)
        {
            for (; t != null; t = t.parent)
                foreach (var g in t.gameObject.GetComponents<CanvasGroup>())
                    if (g.isActiveAndEnabled && !g.m_BlocksRaycasts) return false;
            return true;
        }
    }

    // Carries a UI element's geometry to the renderer; nothing is drawn here.
    public sealed class CanvasRenderer : Component
    {
    }
}

namespace UnityEngine.UI
{
    // Scales the canvas with the screen; the stand-in keeps a scale of 1.
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
    }

    // Finds the graphics of its canvas under a screen point.
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : UIBehaviour
    {
        internal static readonly List<GraphicRaycaster> s_Active = new List<GraphicRaycaster>();

        static GraphicRaycaster() => EngineLoop.Resetting += () => s_Active.Clear();

        // Appends the raycast-target graphics of this canvas (not of canvases nested in it) that
        // contain eventData.position, topmost first. Graphics under a CanvasGroup that does not
        // block raycasts are skipped. World-space canvases are not hit (no camera is modelled).
        public virtual void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var canvas = GetComponent<Canvas>();
            if (canvas == null || !canvas.isActiveAndEnabled || !canvas.RootCanvas.IsScreenSpace) return;
            var graphics = new List<Graphic>();
            canvas.gameObject.GetComponentsInChildren(false, graphics);
            var hits = new List<RaycastResult>();
            int depth = 0;
            foreach (var g in graphics)
            {
                depth++;
                if (!g.raycastTarget || !g.isActiveAndEnabled) continue;
                if (Canvas.NearestTo(g.transform) != canvas) continue;
                if (!g.rectTransform.ContainsScreenPoint(eventData.position)) continue;
                if (!CanvasGroup.AllowRaycasts(g.transform)) continue;
                hits.Add(new RaycastResult { gameObject = g.gameObject, sortingOrder = canvas.sortingOrder, depth = depth });
            }
            hits.Sort(RaycastResult.TopmostFirst);
            resultAppendList.AddRange(hits);
        }

        internal override void OnComponentEnable()
        {
            if (!s_Active.Contains(this)) s_Active.Add(this);
        }

        internal override void OnComponentDisable() => s_Active.Remove(this);

        internal override void OnComponentDestroy() => s_Active.Remove(this);
    }
}
