// Stand-in for UnityEngine.EventSystems: UIBehaviour (the base of the UI components), the
// EventSystem (current, the selected object, raycasts over the UI), the input modules, pointer
// event data, the pointer and drag handler interfaces and EventTrigger. No device is read here:
// the host raises pointer events by calling the handler interfaces on the components of an
// object, e.g.
//   var data = new PointerEventData(EventSystem.current) { position = p };
//   foreach (var h in go.GetComponents<IPointerClickHandler>()) h.OnPointerClick(data);
// and says whether the pointer is over the UI through EventSystem.pointerOverUI.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    // ---- base of the UI components ----------------------------------------------------------

    public abstract class UIBehaviour : MonoBehaviour
    {
        // Active in the hierarchy and enabled.
        internal bool IsActive() => isActiveAndEnabled;
    }

    // ---- the event system --------------------------------------------------------------------

    public class EventSystem : UIBehaviour
    {
        // Enabled event systems in the order they were enabled; the first is current.
        static readonly List<EventSystem> s_Enabled = new List<EventSystem>();

        static EventSystem() => EngineLoop.Resetting += () => s_Enabled.Clear();

        [NonSerialized] GameObject m_Selected;
        [NonSerialized] bool m_Selecting;

        [SerializeField] int m_DragThreshold = 10;

        // Stand-in only (the host's say): whether the pointer is over a UI object. Nothing here
        // tracks a real pointer, so this is false unless the host sets it.
        public bool pointerOverUI { get; set; }

        public static EventSystem current => s_Enabled.Count > 0 ? s_Enabled[0] : null;

        public GameObject currentSelectedGameObject => m_Selected != null ? m_Selected : null;

        // Pixels a pointer moves before a press becomes a drag.
        public int pixelDragThreshold
        {
            get => m_DragThreshold;
            set => m_DragThreshold = value;
        }

        public bool IsPointerOverGameObject() => pointerOverUI;

        // Makes the object the selected one: the old one's selectables are deselected (an input
        // field ends its edit) and the new one's selected (an input field starts editing).
        public void SetSelectedGameObject(GameObject selected)
        {
            if (m_Selecting)
            {
                Debug.LogError("Attempting to select " + (selected != null ? selected.name : "null") + " while already selecting an object.");
                return;
            }
            if (selected == m_Selected) return;
            m_Selecting = true;
            try
            {
                var old = m_Selected;
                m_Selected = selected;
                if (old != null)
                    foreach (var s in old.GetComponents<UnityEngine.UI.Selectable>())
                        s.OnDeselected();
                if (selected != null)
                    foreach (var s in selected.GetComponents<UnityEngine.UI.Selectable>())
                        s.OnSelected();
            }
            finally
            {
                m_Selecting = false;
            }
        }

        // Every UI graphic under the screen point (eventData.position) that takes raycasts, from
        // every active GraphicRaycaster, topmost first.
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (var raycaster in UnityEngine.UI.GraphicRaycaster.s_Active.ToArray())
                if (raycaster != null && raycaster.isActiveAndEnabled)
                    raycaster.Raycast(eventData, raycastResults);
            raycastResults.Sort(RaycastResult.TopmostFirst);
        }

        internal override void OnComponentEnable()
        {
            if (!s_Enabled.Contains(this)) s_Enabled.Add(this);
        }

        internal override void OnComponentDisable()
        {
            s_Enabled.Remove(this);
        }
    }

    // The module that would turn a device into events; here the host raises events itself.
    public abstract class BaseInputModule : UIBehaviour
    {
    }

    public class StandaloneInputModule : BaseInputModule
    {
    }

    // ---- raycasts and event data -------------------------------------------------------------

    public struct RaycastResult
    {
        public GameObject gameObject;

        // Sort keys: the canvas's sorting order, then the draw order within it (later on top).
        internal int sortingOrder;
        internal int depth;

        public bool isValid => gameObject != null;

        internal static int TopmostFirst(RaycastResult a, RaycastResult b)
        {
            if (a.sortingOrder != b.sortingOrder) return b.sortingOrder.CompareTo(a.sortingOrder);
            return b.depth.CompareTo(a.depth);
        }
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    // What a pointer event carries; the host fills in what it knows.
    public partial class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left = 0,
            Right = 1,
            Middle = 2,
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        // -1 for the left mouse button, 0 and up for touches.
        public int pointerId { get; set; } = -1;
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public InputButton button { get; set; } = InputButton.Left;
        public int clickCount { get; set; }
        public bool dragging { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
    }

    // ---- handler interfaces ------------------------------------------------------------------

    public interface IEventSystemHandler
    {
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IBeginDragHandler : IEventSystemHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }

    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IEndDragHandler : IEventSystemHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }

    // ---- EventTrigger ------------------------------------------------------------------------

    public enum EventTriggerType
    {
        PointerClick = 4,
    }

    // Runs the callbacks of its entries when their event reaches the object.
    public class EventTrigger : MonoBehaviour, IPointerClickHandler
    {
        [Serializable]
        public class TriggerEvent : UnityEvent<BaseEventData>
        {
        }

        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        [SerializeField] List<Entry> m_Delegates;

        public List<Entry> triggers => m_Delegates ??= new List<Entry>();

        void Execute(EventTriggerType id, BaseEventData eventData)
        {
            foreach (var entry in triggers.ToArray())
                if (entry != null && entry.eventID == id)
                    entry.callback?.Invoke(eventData);
        }

        public virtual void OnPointerClick(PointerEventData eventData) => Execute(EventTriggerType.PointerClick, eventData);
    }
}
