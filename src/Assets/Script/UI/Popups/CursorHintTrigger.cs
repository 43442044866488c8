/*
 * Shows a shared cursor-following hint window after the mouse rests on this UI element for a
 * delay. Pointer events start and stop hovering, and Update counts down on unscaled time. Once the
 * delay is due, Update fetches the PopupHintCursor window, fills it through the callback given to
 * Bind and shows it. A static owner field lets only the trigger that opened the shared window hide
 * it. Until Bind has run, entering does nothing.
 */
using NorroVel.Windows;
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Script.UI.Popups
{
    internal class CursorHintTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler
    {
        private const float SHOW_DELAY = 1f;

        public static bool UsesCursor => !Application.isMobilePlatform && Input.mousePresent;

        private float _showAt;
        private bool _hovering;
        private static CursorHintTrigger _owner;
        private WindowsManager _manager;
        private Action<PopupHint> _initialize;
        private PopupHintCursor _window;
        public void Bind(WindowsManager manager, Action<PopupHint> initialize)
        {
            _hovering = false;
            Hide();
            _manager = manager;
            _initialize = initialize;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Mouse pointers in Unity's event system have negative ids and touches have
            // non-negative ones, so touch entries are ignored here.
            if (!UsesCursor || eventData.pointerId >= 0 || _manager == null || _initialize == null) return;

            // Unscaled time keeps the delay running while the game is paused; entering at 5.0 s
            // shows the hint at 6.0 s.
            _showAt = Time.unscaledTime + SHOW_DELAY;
            _hovering = true;
        }

        private void Update()
        {
            if (!_hovering) return;
            if (!UsesCursor || IsMouseButtonHeld())
            {
                ResetDelay();
                return;
            }
            if (_window != null || Time.unscaledTime < _showAt) return;

            _window = _manager.GetWindow<PopupHintCursor>();
            if (_window == null) return;

            _owner = this;
            _initialize(_window);
            _window.ShowHint();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            StopHover();
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            ResetDelay();
        }

        private void OnDisable() => StopHover();

        private void StopHover()
        {
            _hovering = false;
            Hide();
        }

        private static bool IsMouseButtonHeld()
        {
            for (int button = 0; button < 7; button++)
            {
                if (Input.GetMouseButton(button)) return true;
            }

            return false;
        }

        private void ResetDelay()
        {
            Hide();
            _showAt = Time.unscaledTime + SHOW_DELAY;
        }

        private void Hide()
        {
            // A trigger whose hover ended after another trigger took over must not close that
            // other trigger's hint.
            if (_owner == this)
            {
                if (_window != null) _window.HideFast();
                _owner = null;
            }

            _window = null;
        }
    }
}
