/*
 * Cursor-following PopupHint: InitializeWindow caches the transforms and the parent's Canvas.
 * ShowHint brings the window forward without letting it catch pointer input, and LateUpdate
 * repositions it beside the mouse each frame while it is showing.
 */
using NorroVel.Windows;
using UnityEngine;

namespace Assets.Script.UI.Popups
{
    class PopupHintCursor : PopupHint
    {
        [SerializeField] private RectTransform _content;

        private RectTransform _root;
        private RectTransform _parent;
        private Canvas _parentCanvas;

        public override void InitializeWindow(WindowsManager manager)
        {
            base.InitializeWindow(manager);
            _root = transform as RectTransform;
            _parent = transform.parent as RectTransform;
            _parentCanvas = _parent.GetComponent<Canvas>();
            if (_closeButton != null)
            {
                _closeButton.gameObject.SetActive(false);
            }
        }

        public void ShowHint()
        {
            SortingOrder = 30000;
            transform.SetAsLastSibling();
            _canvas.enabled = true;
            // With raycasts off, the hint never sits between the pointer and the element that
            // triggered it.
            _canvasRaycaster.enabled = false;
            // Forces layout so the content rect has its size for the first placement.
            Canvas.ForceUpdateCanvases();
            PositionHint();
        }

        private void LateUpdate()
        {
            if (IsShowing)
            {
                PositionHint();
            }
        }

        private void PositionHint()
        {
            Camera parentCamera = _parentCanvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : _parentCanvas.worldCamera;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(_parent, Input.mousePosition, parentCamera, out Vector2 localPoint))
            {
                return;
            }

            Vector2 hintSize = _content.rect.size;
            Rect parentRect = _parent.rect;
            const float cursorGap = 18f;
            float desiredX = localPoint.x + cursorGap;
            float desiredY = localPoint.y - cursorGap;
            // Overflowing the right edge flips the hint to the left of the cursor. Example: parent
            // x from -960 to 960, hint 300 wide, cursor at 800: 818 + 300 > 960, so x becomes 482.
            if (desiredX + hintSize.x > parentRect.xMax)
            {
                desiredX = localPoint.x - hintSize.x - cursorGap;
            }

            desiredX = Mathf.Clamp(desiredX, parentRect.xMin, Mathf.Max(parentRect.xMin, parentRect.xMax - hintSize.x));
            // The clamps treat the position as the top-left corner, so y stays in [yMin + height,
            // yMax]; cursor -500, yMin -540 and height 200 give -340.
            desiredY = Mathf.Clamp(desiredY, Mathf.Min(parentRect.yMax, parentRect.yMin + hintSize.y), parentRect.yMax);
            _root.localPosition = new Vector3(desiredX, desiredY, 0f);
        }
    }
}
