/*
 * Fits a UI element to the device safe area, and subclasses decide in ApplySafeArea whether to
 * resize it, shift it or inset its edges. Awake stores the starting size and position. Start
 * resolves the root canvas rect and a parent CanvasListener, both optional here, and applies once;
 * CanvasListener calls UpdateSafeArea again on later size changes. Each update converts the
 * screen's pixel insets into canvas units and then raises OnUpdated.
 */
using System;
using UnityEngine;

namespace NorroVel.Screen.SafeArea
{
    public abstract class ASafeArea : MonoBehaviour
    {
        [SerializeField] RectTransform _rootTransform;
        private CanvasListener _canvasListener;

        protected RectTransform _rectTransform;
        protected Vector2 _originSize;
        protected Vector2 _originAnchoredPosition;

        protected abstract void ApplySafeArea(float left, float bottom, float right, float top);

        public event Action OnUpdated;

        private void Awake()
        {
            _rectTransform = transform as RectTransform;
            _originSize = _rectTransform.sizeDelta;
            _originAnchoredPosition = _rectTransform.anchoredPosition;
        }

        private void Start()
        {
            if (_rootTransform == null)
            {
                _rootTransform = GetComponentInParent<UnityEngine.UI.CanvasScaler>()?.transform as RectTransform;
            }

            if (_canvasListener == null)
            {
                _canvasListener = GetComponentInParent<CanvasListener>();
                _canvasListener?.Add(this);
            }

            UpdateSafeArea();
        }

        private void OnDestroy()
        {
            if (_canvasListener != null)
                _canvasListener.Remove(this);
        }
    
        public void UpdateSafeArea()
        {
            // Start allows a missing CanvasScaler parent; without a root there is nothing to scale
            // by, so the update is skipped.
            if (_rootTransform == null)
                return;
        
            var safeArea = UnityEngine.Screen.safeArea;
        
            Rect screen = new Rect(0, 0, UnityEngine.Screen.width, UnityEngine.Screen.height);
        
            float left = safeArea.xMin;
            float right = screen.width - safeArea.xMax;
            // Unity's safeArea has its origin at the bottom-left, so yMin is the gap at the bottom
            // edge of the screen, and the next line gives the gap at the top.
            float top = safeArea.yMin;
            float bottom = screen.height - safeArea.yMax;

            // Pixels per canvas unit, taken from the heights. For example, a 2400-pixel-tall
            // screen over a 1200-unit root gives 2, so an 80-pixel notch becomes 40 units. The
            // same ratio also divides the horizontal insets.
            var convertToCanvasSpaceYCoof = UnityEngine.Screen.height / _rootTransform.rect.height;
            left /= convertToCanvasSpaceYCoof;
            right /= convertToCanvasSpaceYCoof;
            bottom /= convertToCanvasSpaceYCoof;
            top /= convertToCanvasSpaceYCoof;

            // Passing (left, top, right, bottom) into parameters declared (left, bottom, right,
            // top) puts the bottom-edge gap into the subclass's bottom parameter and the top-edge
            // gap into its top parameter.
            ApplySafeArea(left, top, right, bottom);
            
            OnUpdated?.Invoke();
        }
    }
}
