/*
 * Moves or resizes a UI element to make room for an ad banner, and subclasses decide how in
 * ApplyBannerArea. Awake records the element's starting size and position. Start finds the root
 * canvas rect and a parent CanvasListener, subscribes to the ads banner toggle, and applies the
 * current banner height at once. Later the area is applied again either from that toggle event or
 * from CanvasListener through UpdateBannerArea, and each time OnUpdated is raised afterwards.
 */
using System;
using UnityEngine;

namespace NorroVel.Screen.BannerArea
{
    public abstract class ABannerArea : MonoBehaviour
    {
        [SerializeField] protected RectTransform _rootTransform;
        private CanvasListener _canvasListener;

        protected RectTransform _rectTransform;
        /// <summary>
        /// These are captured once in Awake, so subclasses apply the banner height to this base and
        /// not to the last result. For example, a 100-unit-tall element becomes 150 for a 50-unit
        /// banner, then 160 (not 210) if the banner grows to 60.
        /// </summary>
        protected Vector2 _originSize;
        protected Vector2 _originAnchoredPosition;

        protected abstract void ApplyBannerArea(float bottom);

        public event Action OnUpdated;

        private void Awake()
        {
            _rectTransform = transform as RectTransform;
            _originSize = _rectTransform.sizeDelta;
            _originAnchoredPosition = _rectTransform.anchoredPosition;
        }

        /// <summary>
        /// The flag is not read; the applied height always comes from BannerHeight.
        /// </summary>
        private void AdsManagerOnBannerEnableChange(bool banner)
        {
            ApplyBannerArea(BannerHeight());
            OnUpdated?.Invoke();
        }

        public virtual float BannerHeight() => Ads.AdsManager.GetBannerHeight(_rootTransform.rect.height);

        private void Start()
        {
            // When nothing is assigned in the inspector, the root falls back to the transform of
            // the nearest parent CanvasScaler.
            if (_rootTransform == null)
                _rootTransform = (RectTransform)GetComponentInParent<UnityEngine.UI.CanvasScaler>().transform;

            if (_canvasListener == null)
            {
                _canvasListener = GetComponentInParent<CanvasListener>();
                _canvasListener.Add(this);
            }
            
            // The event is static, so it must be removed in OnDestroy, or it would keep invoking
            // this component after it is destroyed.
            Ads.AdsManager.OnBannerEnableChange += AdsManagerOnBannerEnableChange;
            AdsManagerOnBannerEnableChange(Ads.AdsManager.IsBannerEnabled);
        }

        private void OnDestroy()
        {
            if (_canvasListener != null)
                _canvasListener.Remove(this);
            
            Ads.AdsManager.OnBannerEnableChange -= AdsManagerOnBannerEnableChange;
        }

        public void UpdateBannerArea()
        {
            AdsManagerOnBannerEnableChange(Ads.AdsManager.IsBannerEnabled);
        }
    }
}
