/*
 * Lists teleport destinations. Init shows the player's money, then instantiates one PortItem from
 * a template into a layout grid for each setting and passes the popup's close handler to every
 * entry. The help panel works like the one in PopupStatus: a visibility flag and at most one
 * DOTween sequence slide and fade it, and closing waits for its slide-out. OnDestroy only detaches
 * the buttons and stops the tween.
 */
using System.Collections.Generic;
using DG.Tweening;
using Game;
using Game.Locations;
using Helpers;
using Npc;
using UI.Item;
using UnityEngine;
using UnityEngine.UI;
using Windows;

namespace UI.Popups
{
    class PopupTeleport : BaseWindowAnimatedAlphaMoved
    {
        [SerializeField]
        private LayoutGroup _grid;

        [SerializeField]
        private TMPro.TextMeshProUGUI _money;

        [SerializeField]
        private PortItem _item;

        [Header("Help Info")]
        [SerializeField]
        Button helpButton;

        [SerializeField]
        RectTransform helpInfoRoot;

        [SerializeField]
        CanvasGroup helpInfoCanvasGroup;

        [SerializeField]
        Button helpInfoCloseButton;

        Sequence _helpInfoSequence;
        bool _isHelpInfoVisible;
        const float HelpInfoAnimationDuration = 0.25f;

        private void Awake()
        {
            SetupHelpInfo(true);
        }

        public override void OnStartShow()
        {
            base.OnStartShow();
            SetupHelpInfo(true);
        }

        public override void OnStartHide()
        {
            RemoveHelpInfoButtonListeners();
            KillHelpInfoSequence();
            // Unlike in PopupStatus, the panel is also snapped hidden as the window hides.
            SetHelpInfoStateInstant(false);
            base.OnStartHide();
        }

        public void Init(List<NpcController.TeleportBoxSetting> listPort)
        {
            // Unity's object check skips the money label when it is unassigned or destroyed.
            // AdenaFormatter formats the amount.
            if (_money)
                AdenaFormatter.SetText(_money, GameManager.I.Money, true);

            SetView(listPort);
        }

        /// <summary>
        /// Appends entries without removing existing grid children, so each call adds another full
        /// set. An empty list adds nothing, and a null list throws in the foreach.
        /// </summary>
        private void SetView(List<NpcController.TeleportBoxSetting> listPort)
        {
            foreach (var item in listPort)
            {
                // Clones the template under the grid and names the clone after the destination
                // type, using TeleportManager.
                var go = PortItem.Instantiate(_item, _grid.transform);
                go.name = TeleportManager.TeleportName(item.Type);
                var box = go.GetComponent<PortItem>();
                if (box)
                {
                    // Each entry gets its setting and OnCloseButtonClicked, so a close started
                    // through an entry also waits for an open help panel to slide out.
                    box.Initialize(item, OnCloseButtonClicked);
                }

                // Forces unit scale so the entry lays out at the grid's scale, whatever scale the
                // clone starts with.
                go.transform.localScale = Vector3.one;
            }
        }

        /// <summary>
        /// Remove-then-add keeps at most one copy of each handler across Awake, each show and each
        /// ShowHelpInfo. resetState also snaps the panel hidden.
        /// </summary>
        void SetupHelpInfo(bool resetState = false)
        {
            if (helpButton != null)
            {
                helpButton.onClick.RemoveListener(ToggleHelpInfo);
                helpButton.onClick.AddListener(ToggleHelpInfo);
            }

            if (helpInfoCloseButton != null)
            {
                helpInfoCloseButton.onClick.RemoveListener(HideHelpInfo);
                helpInfoCloseButton.onClick.AddListener(HideHelpInfo);
            }

            if (resetState)
                SetHelpInfoStateInstant(false);
        }

        void RemoveHelpInfoButtonListeners()
        {
            if (helpButton != null)
                helpButton.onClick.RemoveListener(ToggleHelpInfo);

            if (helpInfoCloseButton != null)
                helpInfoCloseButton.onClick.RemoveListener(HideHelpInfo);
        }

        /// <summary>
        /// Branches on the target-state flag, so a click during a slide reverses it.
        /// </summary>
        void ToggleHelpInfo()
        {
            if (_isHelpInfoVisible)
            {
                HideHelpInfo();
                return;
            }

            ShowHelpInfo();
        }

        void ShowHelpInfo()
        {
            SetupHelpInfo();

            if (helpInfoRoot == null || helpInfoCanvasGroup == null)
                return;

            // Already shown or showing: only input is re-enabled.
            if (_isHelpInfoVisible)
            {
                helpInfoCanvasGroup.interactable = true;
                helpInfoCanvasGroup.blocksRaycasts = true;
                return;
            }

            // Stops a hide that may be in progress so the two tweens do not compete.
            KillHelpInfoSequence();

            helpInfoCanvasGroup.interactable = true;
            helpInfoCanvasGroup.blocksRaycasts = true;
            _isHelpInfoVisible = true;

            _helpInfoSequence = DOTween.Sequence()
                .Append(helpInfoRoot.DOAnchorPosX(GetHelpInfoAnchoredX(true), HelpInfoAnimationDuration).SetEase(Ease.OutCubic))
                .Join(helpInfoCanvasGroup.DOFade(1f, HelpInfoAnimationDuration).SetEase(Ease.OutQuad))
                .OnComplete(() => _helpInfoSequence = null)
                .OnKill(() => _helpInfoSequence = null);
        }

        void HideHelpInfo()
        {
            HideHelpInfoInternal(true);
        }

        /// <summary>
        /// Missing references or an already hidden panel still run the callback at once, so a
        /// pending Close is not lost. A tween killed before it finishes never runs the callback.
        /// </summary>
        void HideHelpInfoInternal(bool animate, TweenCallback onComplete = null)
        {
            if (helpInfoRoot == null || helpInfoCanvasGroup == null)
            {
                onComplete?.Invoke();
                return;
            }

            if (!_isHelpInfoVisible)
            {
                SetHelpInfoStateInstant(false);
                onComplete?.Invoke();
                return;
            }

            KillHelpInfoSequence();

            // Input is cut immediately so the panel ignores clicks while it fades.
            helpInfoCanvasGroup.interactable = false;
            helpInfoCanvasGroup.blocksRaycasts = false;

            if (!animate)
            {
                SetHelpInfoStateInstant(false);
                onComplete?.Invoke();
                return;
            }

            _isHelpInfoVisible = false;

            _helpInfoSequence = DOTween.Sequence()
                .Append(helpInfoRoot.DOAnchorPosX(GetHelpInfoAnchoredX(false), HelpInfoAnimationDuration).SetEase(Ease.InCubic))
                .Join(helpInfoCanvasGroup.DOFade(0f, HelpInfoAnimationDuration).SetEase(Ease.InQuad))
                .OnComplete(() =>
                {
                    _helpInfoSequence = null;
                    onComplete?.Invoke();
                })
                .OnKill(() => _helpInfoSequence = null);
        }

        void SetHelpInfoStateInstant(bool isVisible)
        {
            if (helpInfoRoot == null || helpInfoCanvasGroup == null)
                return;

            helpInfoRoot.anchoredPosition = new Vector2(GetHelpInfoAnchoredX(isVisible), helpInfoRoot.anchoredPosition.y);
            helpInfoCanvasGroup.alpha = isVisible ? 1f : 0f;
            helpInfoCanvasGroup.interactable = isVisible;
            helpInfoCanvasGroup.blocksRaycasts = isVisible;
            _isHelpInfoVisible = isVisible;
        }

        /// <summary>
        /// The visible panel sits at x 0 and the hidden one is offset by its own width.
        /// </summary>
        float GetHelpInfoAnchoredX(bool isVisible)
        {
            if (helpInfoRoot == null)
                return 0f;

            if (isVisible)
                return 0f;

            return helpInfoRoot.rect.width;
        }

        void KillHelpInfoSequence()
        {
            if (_helpInfoSequence == null)
                return;

            _helpInfoSequence.Kill();
            _helpInfoSequence = null;
        }

        /// <summary>
        /// With the help panel open, the window closes only after the slide-out finishes.
        /// </summary>
        protected override void OnCloseButtonClicked()
        {
            if (_isHelpInfoVisible)
            {
                HideHelpInfoInternal(true, () => Close());
                return;
            }

            Close();
        }

        /// <summary>
        /// Nothing else is subscribed here, so only the buttons and the tween are released.
        /// </summary>
        private void OnDestroy()
        {
            RemoveHelpInfoButtonListeners();
            KillHelpInfoSequence();
        }
    }
}
