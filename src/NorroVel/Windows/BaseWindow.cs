using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace NorroVel.Windows
{
    /// <summary>
    /// A window is shown and hidden by switching its own canvas and raycaster; the GameObject stays
    /// active. The plain window does this at once; the animated subclasses wrap the same steps in
    /// their tweens.
    /// </summary>
    public class BaseWindow : MonoBehaviour, IShowable
    {
        [Header("Window")]
        [SerializeField] private WindowLayersEnum _windowLayer = WindowLayersEnum.Fullscreen;
        [SerializeField] private bool _isShowBanner;
        [SerializeField] private bool _isDestroyAfterClose;
        [SerializeField] protected Canvas _canvas;
        [SerializeField] protected GraphicRaycaster _canvasRaycaster;
        [SerializeField] protected Button _closeButton;

        protected WindowsManager _windowsManager;

        public WindowLayersEnum WindowLayersEnum => _windowLayer;
        public bool IsShowBanner => _isShowBanner;
        public bool IsDestroyAfterClose => _isDestroyAfterClose;
        public bool HasCanvas => _canvas != null;

        /// <summary>
        /// Follows the canvas, so a window whose canvas was switched on directly counts as showing
        /// too.
        /// </summary>
        public bool IsShowing => _canvas != null && _canvas.enabled;

        public int SortingOrder
        {
            get => _canvas.sortingOrder;
            set => _canvas.sortingOrder = value;
        }

        /// <summary>
        /// WindowsManager creates windows inactive and calls this once, before the first HideFast;
        /// the GameObject is switched on here, so Awake already sees the manager.
        /// </summary>
        public virtual void InitializeWindow(WindowsManager manager)
        {
            _windowsManager = manager;

            if (_closeButton != null)
                _closeButton.onClick.AddListener(OnCloseButtonClicked);

            gameObject.SetActive(true);
        }

        /// <summary>
        /// Switches the canvas on as a sequence step, so the window appears when the sequence gets
        /// there; on its own it completes on its first update.
        /// </summary>
        public virtual Sequence Show()
        {
            Sequence sequence = DOTween.Sequence();
            sequence.AppendCallback(() => SetCanvasEnabled(true));
            return sequence;
        }

        public virtual Sequence Hide()
        {
            Sequence sequence = DOTween.Sequence();
            sequence.AppendCallback(() => SetCanvasEnabled(false));
            return sequence;
        }

        public virtual void ShowFast()
        {
            SetCanvasEnabled(true);
        }

        public virtual void HideFast()
        {
            SetCanvasEnabled(false);
        }

        public virtual void OnStartShow()
        {
        }

        public virtual void OnShowed()
        {
        }

        public virtual void OnStartHide()
        {
        }

        public virtual void OnHided()
        {
        }

        public void Close()
        {
            _windowsManager.Close(this);
        }

        /// <summary>
        /// onClosed runs when the close sequence completes, after the hide animation.
        /// </summary>
        public void Close(Action onClosed)
        {
            _windowsManager.Close(this).OnComplete(() => onClosed?.Invoke());
        }

        protected virtual void OnCloseButtonClicked()
        {
            Close();
        }

        /// <summary>
        /// Called by WindowsManager after every close. Only windows flagged to be destroyed after
        /// close are destroyed; the others stay cached for the next open.
        /// </summary>
        public virtual void Dispose()
        {
            if (_isDestroyAfterClose)
                Destroy(gameObject);
        }

        private void SetCanvasEnabled(bool isEnabled)
        {
            _canvas.enabled = isEnabled;

            if (_canvasRaycaster != null)
                _canvasRaycaster.enabled = isEnabled;
        }
    }
}
