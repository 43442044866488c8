/*
 * Makes an alpha-animated window draggable by the pointer and remembers its position for each
 * window type. OnStartShow builds a preference key from the runtime type name, creates the stored
 * Vector2 under that key, caches the window and parent rects, and restores the saved position. It
 * must run before any pointer handler, because they all use those cached fields. Pointer down and
 * drag start bring the window to the top of its layer and record the grab offset. Dragging moves
 * the window, and pointer up or drag end saves the position.
 */
using Game.EventSystem;
using NorroVel.DataManager;
using NorroVel.Windows;
using UnityEngine;
using UnityEngine.EventSystems;
using VContainer;

namespace Windows
{
    public class BaseWindowAnimatedAlphaMoved : BaseWindowAnimatedAlpha,
        IPointerDownHandler,
        IPointerUpHandler,
        IBeginDragHandler,
        IDragHandler,
        IEndDragHandler
    {
        private Vector2 _offset;

        private RectTransform _selfRect;
        private RectTransform _parentCanvasRect;

        private ComplexPrefsVector2 _lastOpenedPicturePosition;
        private Vector2 LastOpenedPicturePosition
        {
            get { return _lastOpenedPicturePosition.GetValue(); }
            set { _lastOpenedPicturePosition.Set(value, true); }
        }
        [Inject] public GameEventSystem E { get; set; }

        public string WindowKey { get; private set; }

        public override void OnStartShow()
        {
            base.OnStartShow();
            // For example, a subclass named InventoryWindow gets the key Window_InventoryWindow.
            // Each subclass therefore keeps its own saved position, while all instances of one
            // type share it.
            WindowKey = "Window_" + this.GetType().Name;

            _lastOpenedPicturePosition = new ComplexPrefsVector2(WindowKey, Vector2.zero);

            _selfRect = GetComponent<RectTransform>();
            _parentCanvasRect = _selfRect.parent.GetComponent<RectTransform>();

            LoadPosition();
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            _windowsManager.SetTopCurrentWindow(WindowLayersEnum, this);
            UpdateDragOffset(eventData);
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            _windowsManager.SetTopCurrentWindow(WindowLayersEnum, this);
            UpdateDragOffset(eventData);
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(_parentCanvasRect, eventData.position,
                    eventData.pressEventCamera, out var localPoint))
            {
                _selfRect.anchoredPosition = localPoint + _offset;
            }
        }

        private void LoadPosition()
        {
            _selfRect.anchoredPosition = LastOpenedPicturePosition;
        }

        private void SavePosition()
        {
            LastOpenedPicturePosition = _selfRect.anchoredPosition;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            SavePosition();
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            SavePosition();
        }

        private void UpdateDragOffset(PointerEventData eventData)
        {
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(_parentCanvasRect, eventData.position,
                    eventData.pressEventCamera, out var localPoint))
            {
                // The offset keeps the grab point fixed under the pointer. With the window at
                // (100, 50) and the pointer at (120, 60), the offset is (-20, -10), and OnDrag
                // adds it back to every new pointer point.
                _offset = _selfRect.anchoredPosition - localPoint;
            }
        }
    }
}
