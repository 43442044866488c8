/*
 * Drives a tab bar whose tabs are keyed by an enum: one page is current, clicks switch pages with
 * DOTween slide sequences, and silent switches happen without animation. Awake chooses FirstTab
 * unless _nowTab is already set, and Start then sets each tab's visibility and initializes it.
 * _animationActive blocks clicks until a switch sequence finishes. The bottom bar can be hidden
 * and shown again, and its last visible Y is remembered.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using NorroVel.Tools;
using NorroVel.Tools.Extensions;
using UnityEngine.UI;

namespace NorroVel.Tabs
{
    public class TabSystem<T> : MonoBehaviour where T : Enum
    {
        [SerializeField]
        private RectTransform _tabsPanel;
        [SerializeField]
        protected List<ATab<T>> _tabs;
        /// <summary>
        /// Raised with true after a silent switch and with false once an animated switch finishes.
        /// </summary>
        public Action<bool, T> OnChangeTab;
        protected ATab<T> _nowTab;
        /// <summary>
        /// Set by ChangeTab and cleared by the last callback of its sequence; while it is true,
        /// OnClickTab returns without acting.
        /// </summary>
        protected bool _animationActive;
        /// <summary>
        /// Y the bar returns to when shown; it stays 0 until a hide records the visible position.
        /// </summary>
        private float _defaultHeightOfBottomPanel;
        private bool _panelHidden;

        /// <summary>
        /// Defaults to default(T), the enum's zero value; Awake's First throws
        /// InvalidOperationException if no tab has that key.
        /// </summary>
        protected virtual T FirstTab { get; }

        private void Awake()
        {
            if (_nowTab == null)
                _nowTab = _tabs.First(tab => Equals(tab.Tab, FirstTab));
        }

        /// <summary>
        /// The current tab is shown without animation and every other tab hidden; each tab then
        /// gets this system through Initialize, and InitializeTabs unlocks them all.
        /// </summary>
        protected virtual void Start()
        {
            for (int i = 0; i < _tabs.Count; i++)
            {
                if (_tabs[i] == _nowTab)
                {
                    _nowTab.Active(true);
                    _nowTab.PageAnimator?.ShowFast();
                }
                else
                {
                    _tabs[i].Active(false);
                    _tabs[i].PageAnimator?.HideFast();
                }

                _tabs[i].Initialize(this);
            }
            
            _animationActive = false;
            InitializeTabs();
        }

        /// <summary>
        /// Subclasses can override this; the base version unlocks every tab, and ShowNow and
        /// ShowNowFast run it again before showing the page.
        /// </summary>
        protected virtual void InitializeTabs()
        {
            for (int i = 0; i < _tabs.Count; i++)
            {
                _tabs[i].SetLocked(false);
            }
        }

        public void OnClickTabDisabled(ATab<T> tab)
        {
            _ = _animationActive;
        }

        /// <summary>
        /// Ignored during an animation, for a null tab, or for a tab that isn't in the list.
        /// </summary>
        public virtual void OnClickTab(ATab<T> tab, bool withRepeat = true)
        {
            if (_animationActive || tab == null)
                return;

            if (_tabs.Contains(tab))
            {
                ChangeTab(tab, withRepeat);
            }
        }

        /// <summary>
        /// Returns an empty sequence when there is no current tab, so callers can always chain the
        /// result.
        /// </summary>
        public Tween HideNow()
        {
            if (_nowTab != null)
                return _nowTab.PageAnimator.Hide();

            return DOTween.Sequence();
        }

        public Tween ShowNow()
        {
            var seq = DOTween.Sequence();
            if (_nowTab != null)
            {
                seq.AppendCallback(InitializeTabs);
                seq.Append(_nowTab.PageAnimator.Show());
            }

            return seq;
        }

        public void HideNowFast()
        {
            if (_nowTab == null)
                return;

            _nowTab.PageAnimator.HideFast();
        }

        public void ShowNowFast()
        {
            if (_nowTab == null)
                return;

            InitializeTabs();
            _nowTab.PageAnimator.ShowFast();
        }

        /// <summary>
        /// Switches at once without animation and without checking _animationActive; reselecting
        /// the current tab does nothing unless force is set, and First throws if no tab has that
        /// key.
        /// </summary>
        public void SilentChangeTab(T tabType, bool force = false)
        {
            var newTab = _tabs.First(t => Equals(t.Tab, tabType));

            if (_nowTab == newTab && !force)
                return;

            var oldTab = _nowTab;
            _nowTab = newTab;

            oldTab?.Deactivate();
            newTab.Activate();
            
            oldTab?.PageAnimator?.HideFast();
            newTab.PageAnimator?.ShowFast();

            OnChangeTab?.Invoke(true, newTab.Tab);
        }

        /// <summary>
        /// Clicking the current tab with withRepeat runs its repeat callback and stops; without
        /// withRepeat, the same tab is deactivated, activated again and animated.
        /// </summary>
        protected virtual void ChangeTab(ATab<T> tab, bool withRepeat)
        {
            if (_nowTab == tab && withRepeat)
            {
                tab.PageAnimator?.OnClickRepeat?.Invoke();
                return;
            }

            var oldTab = _nowTab;
            _nowTab = tab;

            oldTab?.Deactivate();
            tab.Activate();

            _animationActive = true;

            var oldSide = Side.Left;
            var newSide = Side.Right;
            
            // Moving to a tab later in the list swaps the sides: index 0 to 2 hides the old page
            // with Side.Left and shows the new one with Side.Right, and moving back does the
            // opposite.
            if (oldTab != null && _tabs.IndexOf(oldTab) < _tabs.IndexOf(tab))
            {
                oldSide = Side.Right;
                newSide = Side.Left;
            }

            // Append puts the hide first and the show after it, and the final callback runs only
            // after both.
            var seq = DOTween.Sequence();
            
            if (oldTab?.PageAnimator != null)
                seq.Append(oldTab.PageAnimator.Hide(newSide));
            
            if (tab.PageAnimator != null)
                seq.Append(tab.PageAnimator.Show(oldSide));
            
            seq.AppendCallback(() =>
            {
                _animationActive = false;
                OnChangeTab?.Invoke(false, tab.Tab);
            });
        }

        /// <summary>
        /// Snaps to the remembered Y without animation.
        /// </summary>
        public void ShowPanelFast()
        {
            _panelHidden = false;
            _tabsPanel.SetAnchorPositionY(_defaultHeightOfBottomPanel);
            OnShowed();
        }

        /// <summary>
        /// Stores the current Y before hiding, unless already hidden, so ShowPanelFast and ShowPanel can return the panel
        /// there. The bar moves to its own height plus 33 units below the anchor, e.g. height 120
        /// gives Y -153.
        /// </summary>
        public void HidePanelFast()
        {
            float height = _tabsPanel.rect.height;
            if (!_panelHidden)
                _defaultHeightOfBottomPanel = _tabsPanel.anchoredPosition.y;
            _panelHidden = true;
            _tabsPanel.SetAnchorPositionY(-(height + 33f));
            OnHided();
        }

        /// <summary>
        /// Tweens back to the remembered Y over 0.2 seconds.
        /// </summary>
        public Tween ShowPanel()
        {
            var seq = DOTween.Sequence();

            _panelHidden = false;
            seq.Append(_tabsPanel.DOAnchorPosY(_defaultHeightOfBottomPanel, 0.2f));
            seq.AppendCallback(OnShowed);

            return seq;
        }

        /// <summary>
        /// Saves the position the same way as HidePanelFast, then tweens below the anchor over 0.2
        /// seconds with an InCubic ease.
        /// </summary>
        public Tween HidePanel()
        {
            var seq = DOTween.Sequence();
            
            float height = _tabsPanel.rect.height;
            if (!_panelHidden)
                _defaultHeightOfBottomPanel = _tabsPanel.anchoredPosition.y;
            _panelHidden = true;
            seq.Append(_tabsPanel.DOAnchorPosY(-(height + 33f), 0.2f).SetEase(Ease.InCubic));
            seq.AppendCallback(OnHided);

            return seq;
        }

        private void OnShowed()
        { }
        
        private void OnHided()
        { }

        /// <summary>
        /// Runs on CoroutineManager, waiting one frame first and one more before each tab's
        /// Prepare, so the work is spread over several frames.
        /// </summary>
        public void PrepareTabs()
        {
            CoroutineManager.StartCoroutineStatic(PrepareTabsCoroutine());
        }

        IEnumerator PrepareTabsCoroutine()
        {
            yield return null;
            
            for (int i = 0; i < _tabs.Count; i++)
            {
                yield return null;
                _tabs[i].PageAnimator.Prepare();
            }
        }
    }
}
