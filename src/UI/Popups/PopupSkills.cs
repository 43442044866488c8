/*
 * Builds and shows the player's skill list in three grids (active attack and support skills,
 * command skills, passive skills), plus a help panel that slides in and out. Start subscribes to
 * the hotbar-change event, takes the skill lists from the game manager, fills the empty-slot grids
 * once and builds the skill views; each later hotbar change rebuilds the views through a
 * coroutine. The help panel's button listeners are added in Awake and OnStartShow and removed in
 * OnStartHide and OnDestroy. One DOTween sequence is kept in _helpInfoSequence and killed before
 * another starts, while _isHelpInfoVisible records which state the panel is showing or heading to.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Game.Skill;
using Game.Skill.Enum;
using NorroVel.Tools;
using Player.Controller.PlayerSkill;
using UI.Item;
using UnityEngine;
using UnityEngine.UI;
using VContainer;

namespace UI.Popups
{
    internal class PopupSkills : Windows.BaseWindowAnimatedAlphaMoved
    {
        [Header("Skills")]
        [SerializeField]
        private GridLayoutGroup _gridActive;
        [SerializeField]
        private GridLayoutGroup _gridActiveEmpty;
        [SerializeField]
        private ScrollRect _scrollActive;
        [SerializeField]
        private GridLayoutGroup _gridCommand;
        [SerializeField]
        private GridLayoutGroup _gridCommandEmpty;
        [SerializeField]
        private GridLayoutGroup _gridPassive;
        [SerializeField]
        private GridLayoutGroup _gridPassiveEmpty;
        [SerializeField]
        private ScrollRect _scrollPassive;

        [SerializeField]
        private SkillItem _skillItemView;
        [SerializeField]
        private GameObject emptyItemPrefab;

        [Header("Help Info")]
        [SerializeField]
        private Button helpButton;
        [SerializeField]
        private RectTransform helpInfoRoot;
        [SerializeField]
        private CanvasGroup helpInfoCanvasGroup;
        [SerializeField]
        private Button helpInfoCloseButton;

        /// <summary>
        /// The running show or hide tween, or null when none runs; its OnKill and OnComplete
        /// callbacks reset it to null, so a non-null value means a tween is live.
        /// </summary>
        private Sequence _helpInfoSequence;
        /// <summary>
        /// Set when a show or hide animation starts, not when it ends, so a toggle during the
        /// animation reverses it.
        /// </summary>
        private bool _isHelpInfoVisible;

        /// <summary>
        /// Seconds for both the slide and the fade, which run in parallel through Join.
        /// </summary>
        private const float HelpInfoAnimationDuration = 0.25f;

        private Action _callBackReposition;

        /// <summary>
        /// These hold the list instances PlayerSkill returns at Start; they are not fetched again,
        /// so later rebuilds read these same instances.
        /// </summary>
        private List<ActiveSkillAttack> _activeSkillAttack;
        private List<ActiveSkillSupport> _activeSkillSupport;
        private List<CommandSkill> _commandSkill;
        private List<PassiveSkill> _passiveSkill;
        private PlayerSkill _playerSkills;
        private PlayerStatus _playerStatus;

        /// <summary>
        /// Used instead of Instantiate so each skill view gets its dependencies injected.
        /// </summary>
        [Inject]
        public InstantiateManager InstantiateManager { get; set; }

        private void Awake()
        {
            // Wires the help buttons and snaps the panel to hidden before the window is first
            // shown.
            SetupHelpInfo(resetState: true);
        }

        private void Start()
        {
            // Unsubscribed in OnDestroy. The lists and status must be assigned before
            // UpdateSkillView, which reads them.
            E.SkillHotBarChanged += UpdateSkillView;
            _playerSkills = Game.GameManager.I.PlayerSkill;
            _playerStatus = Game.GameManager.I.PlayerStatus;
            _activeSkillAttack = _playerSkills.activeSkillAttack;
            _activeSkillSupport = _playerSkills.activeSkillSupport;
            _commandSkill = _playerSkills.commandSkill;
            _passiveSkill = _playerSkills.passiveSkill;
            // Empty slots are built only here, not on hotbar changes, so each empty grid keeps 12
            // children.
            SetEmptyView();
            UpdateSkillView();
        }

        public override void OnStartShow()
        {
            base.OnStartShow();
            // Re-adds the listeners removed in OnStartHide and returns the panel to hidden each
            // time the window opens.
            SetupHelpInfo(resetState: true);
        }

        public override void OnStartHide()
        {
            // Listeners go and any help tween is stopped before the base hide logic runs.
            RemoveHelpInfoButtonListeners();
            KillHelpInfoSequence();
            base.OnStartHide();
        }

        private void UpdateSkillView()
        {
            // Runs as a coroutine so the grids can be re-enabled one frame after the rebuild.
            StartCoroutine(SetView());
        }

        private void SetEmptyView()
        {
            // Layout groups are off while children are added so they do not lay out after each
            // one.
            _gridActiveEmpty.enabled = false;
            _gridCommandEmpty.enabled = false;
            _gridPassiveEmpty.enabled = false;
            for (var i = 0; i < 12; i++)
            {
                // worldPositionStays is true, so the scale the instance gets under its parent is
                // reset to one on the next lines. Names run from 0 to 11.
                var emptyItem = Instantiate(emptyItemPrefab, _gridActiveEmpty.transform, true);
                emptyItem.name = i.ToString();
                emptyItem.transform.localScale = Vector3.one;
            }

            for (var i = 0; i < 12; i++)
            {
                var emptyItem = Instantiate(emptyItemPrefab, _gridCommandEmpty.transform, true);
                emptyItem.name = i.ToString();
                emptyItem.transform.localScale = Vector3.one;
            }

            for (var i = 0; i < 12; i++)
            {
                var emptyItem = Instantiate(emptyItemPrefab, _gridPassiveEmpty.transform, true);
                emptyItem.name = i.ToString();
                emptyItem.transform.localScale = Vector3.one;
            }

            _gridActiveEmpty.enabled = true;
            _gridCommandEmpty.enabled = true;
            _gridPassiveEmpty.enabled = true;
        }

        private System.Collections.IEnumerator SetView()
        {
            // Destroy in ClearSkill is deferred to the end of the frame, so the old children still
            // exist here; the grids stay disabled until after the yield, so layout runs only once
            // the old views are gone.
            _gridActive.enabled = false;
            _gridCommand.enabled = false;
            _gridPassive.enabled = false;
            ClearSkill();

            // Attack and support skills share the active grid, attack skills first; the a_, b_, c_
            // and p_ name prefixes tell the kinds apart in the hierarchy.
            foreach (var skill in _activeSkillAttack)
            {
                if (IsCanUsageSkillOnCurrentLevel(skill))
                {
                    var view = InstantiateManager.InstantiateAndInject(_skillItemView, _gridActive.transform);
                    view.name = "a_" + skill.skillName;
                    view.Initialized(skill, SkillType.Active);
                }
            }

            foreach (var skill in _activeSkillSupport)
            {
                // Support skills flagged isNeedHideOnPopup are never shown, whatever their level.
                if (!skill.isNeedHideOnPopup && IsCanUsageSkillOnCurrentLevel(skill))
                {
                    var view = InstantiateManager.InstantiateAndInject(_skillItemView, _gridActive.transform);
                    view.name = "b_" + skill.skillName;
                    view.Initialized(skill, SkillType.Buff);
                }
            }

            // Only the command list is checked for null; a null in one of the other lists would
            // throw in its foreach.
            if (_commandSkill != null)
            {
                foreach (var skill in _commandSkill)
                {
                    if (IsCanUsageSkillOnCurrentLevel(skill))
                    {
                        var view = InstantiateManager.InstantiateAndInject(_skillItemView, _gridCommand.transform);
                        view.name = "c_" + skill.skillName;
                        view.Initialized(skill, SkillType.Command);
                    }
                }
            }

            foreach (var skill in _passiveSkill)
            {
                if (IsCanUsageSkillOnCurrentLevel(skill))
                {
                    var view = InstantiateManager.InstantiateAndInject(_skillItemView, _gridPassive.transform);
                    view.name = "p_" + skill.skillName;
                    view.Initialized(skill, SkillType.Passive);
                }
            }

            yield return null;

            _gridActive.enabled = true;
            _gridCommand.enabled = true;
            _gridPassive.enabled = true;
        }

        private void ClearSkill()
        {
            // Destroy is deferred, so removing children while enumerating the parent does not
            // disturb the loop.
            void ClearChildren(Transform parent)
            {
                foreach (Transform child in parent)
                {
                    Destroy(child.gameObject);
                }
            }

            ClearChildren(_gridActive.transform);
            ClearChildren(_gridCommand.transform);
            ClearChildren(_gridPassive.transform);
        }

        /// <summary>
        /// Command skills need isNeedShow and enough level but not learning. Every other skill
        /// needs isNeedLearn, learned status and enough level. Example: at level 5 a learned skill
        /// with unlockLevel 5 passes, but at level 4 it does not; a null skill always fails.
        /// </summary>
        private bool IsCanUsageSkillOnCurrentLevel(Skill skill)
        {
            if (skill == null) return false;
            var unlockLv = skill.unlockLevel;
            if (skill is CommandSkill)
            {
                return skill.isNeedShow && !(_playerStatus.status.lv < unlockLv);
            }

            if (!skill.isNeedLearn) return false;
            var skillLearned = _playerSkills.IsSkillLearned(skill.skillID);
            return _playerStatus.status.lv >= unlockLv && skillLearned;
        }

        private void SetupHelpInfo(bool resetState = false)
        {
            if (helpButton != null)
            {
                // Removing before adding keeps exactly one listener however often this runs.
                helpButton.onClick.RemoveListener(ToggleHelpInfo);
                helpButton.onClick.AddListener(ToggleHelpInfo);
            }

            if (helpInfoCloseButton != null)
            {
                helpInfoCloseButton.onClick.RemoveListener(HideHelpInfo);
                helpInfoCloseButton.onClick.AddListener(HideHelpInfo);
            }

            // Only Awake and OnStartShow reset state; ShowHelpInfo calls this just to rewire the
            // buttons.
            if (resetState)
            {
                SetHelpInfoStateInstant(false);
            }
        }

        private void RemoveHelpInfoButtonListeners()
        {
            if (helpButton != null)
            {
                helpButton.onClick.RemoveListener(ToggleHelpInfo);
            }

            if (helpInfoCloseButton != null)
            {
                helpInfoCloseButton.onClick.RemoveListener(HideHelpInfo);
            }
        }

        private void ToggleHelpInfo()
        {
            if (_isHelpInfoVisible)
            {
                HideHelpInfo();
            }
            else
            {
                ShowHelpInfo();
            }
        }

        private void ShowHelpInfo()
        {
            // Rewires the buttons in case OnStartHide removed them.
            SetupHelpInfo();

            if (helpInfoRoot == null || helpInfoCanvasGroup == null)
            {
                return;
            }

            // Already shown or showing: only input is turned back on and the running tween is left
            // alone.
            if (_isHelpInfoVisible)
            {
                helpInfoCanvasGroup.interactable = true;
                helpInfoCanvasGroup.blocksRaycasts = true;
                return;
            }

            // Stops a running hide so the show tween starts from wherever the panel currently is.
            KillHelpInfoSequence();

            helpInfoCanvasGroup.interactable = true;
            helpInfoCanvasGroup.blocksRaycasts = true;
            _isHelpInfoVisible = true;

            // Slides X to 0 and fades alpha to 1 together.
            _helpInfoSequence = DOTween.Sequence()
                .Append(helpInfoRoot.DOAnchorPosX(GetHelpInfoAnchoredX(true), HelpInfoAnimationDuration)
                    .SetEase(Ease.OutCubic))
                .Join(helpInfoCanvasGroup.DOFade(1f, HelpInfoAnimationDuration)
                    .SetEase(Ease.OutQuad))
                .OnKill(() => _helpInfoSequence = null)
                .OnComplete(() => _helpInfoSequence = null);
        }

        private void HideHelpInfo()
        {
            HideHelpInfoInternal(animate: true);
        }

        /// <summary>
        /// Every path calls onComplete except one: if the animated hide's sequence is killed first
        /// (by ShowHelpInfo, OnStartHide or OnDestroy), its OnComplete never runs and onComplete is
        /// skipped.
        /// </summary>
        private void HideHelpInfoInternal(bool animate, TweenCallback onComplete = null)
        {
            if (helpInfoRoot == null || helpInfoCanvasGroup == null)
            {
                onComplete?.Invoke();
                return;
            }

            // Already hidden or hiding: snaps to hidden, which also ends any hide still under way.
            if (!_isHelpInfoVisible)
            {
                SetHelpInfoStateInstant(false);
                onComplete?.Invoke();
                return;
            }

            KillHelpInfoSequence();

            // Input is blocked at once, before the fade finishes.
            helpInfoCanvasGroup.interactable = false;
            helpInfoCanvasGroup.blocksRaycasts = false;

            if (!animate)
            {
                SetHelpInfoStateInstant(false);
                onComplete?.Invoke();
                return;
            }

            // Cleared at the start so a toggle during the hide starts a show.
            _isHelpInfoVisible = false;

            _helpInfoSequence = DOTween.Sequence()
                .Append(helpInfoRoot.DOAnchorPosX(GetHelpInfoAnchoredX(false), HelpInfoAnimationDuration)
                    .SetEase(Ease.InCubic))
                .Join(helpInfoCanvasGroup.DOFade(0f, HelpInfoAnimationDuration)
                    .SetEase(Ease.InQuad))
                .OnKill(() => _helpInfoSequence = null)
                .OnComplete(() =>
                {
                    _helpInfoSequence = null;
                    onComplete?.Invoke();
                });
        }

        private void SetHelpInfoStateInstant(bool isVisible)
        {
            if (helpInfoRoot == null || helpInfoCanvasGroup == null)
            {
                return;
            }

            // Only X changes; Y keeps its current value.
            helpInfoRoot.anchoredPosition = new Vector2(GetHelpInfoAnchoredX(isVisible), helpInfoRoot.anchoredPosition.y);
            helpInfoCanvasGroup.alpha = isVisible ? 1f : 0f;
            helpInfoCanvasGroup.interactable = isVisible;
            helpInfoCanvasGroup.blocksRaycasts = isVisible;
            _isHelpInfoVisible = isVisible;
        }

        private float GetHelpInfoAnchoredX(bool isVisible)
        {
            if (helpInfoRoot == null)
            {
                return 0f;
            }

            // Hidden means shifted by the panel's own width: a 400-wide panel sits at X 400 when
            // hidden and at X 0 when shown.
            return isVisible ? 0f : helpInfoRoot.rect.width;
        }

        private void KillHelpInfoSequence()
        {
            if (_helpInfoSequence == null)
            {
                return;
            }

            // Kill fires OnKill, which also clears the field; clearing it here as well keeps the
            // field null once Kill returns.
            _helpInfoSequence.Kill();
            _helpInfoSequence = null;
        }

        protected override void OnCloseButtonClicked()
        {
            if (_isHelpInfoVisible)
            {
                // Close waits until the hide animation completes.
                HideHelpInfoInternal(animate: true, onComplete: () => Close());
                return;
            }

            Close();
        }

        private void OnDestroy()
        {
            RemoveHelpInfoButtonListeners();
            KillHelpInfoSequence();
            // Removes the handler added in Start.
            E.SkillHotBarChanged -= UpdateSkillView;
        }
    }
}
