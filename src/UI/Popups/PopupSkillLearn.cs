/*
 * Runs the trainer popup where the player spends SP: it lists base-stat upgrades for attack,
 * defense, evasion and accuracy, plus learnable or upgradable skills, each as a row instantiated
 * under a layout group. Init rebuilds the whole list from the player's status and skill data, and
 * it reruns on every E.UpdateStatus event, so the levels and costs on screen are the ones read at
 * the last rebuild. Tapping a row opens a sliding skill-context panel. Its action button leads to
 * a confirm popup and then a learn, upgrade or base-stat request through HeroIdentity. A separate
 * help panel slides in from the opposite side, and both panels use the same show, hide and
 * instant-state pattern built on DOTween sequences. Closing the window first waits for any open
 * panel to finish sliding out.
 */
using DG.Tweening;
using NorroVel.Tools.Extensions;
using Game;
using Npc;
using UI.Message;
using System;
using System.Collections.Generic;
using System.Linq;
using Windows;
using Game.Skill;
using Game.Skill.Enum;
using NorroVel.Localizations;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Popups
{
    /// <summary>
    /// The base window supplies OnStartShow, OnStartHide, Close and the close-button hook that this
    /// class overrides below.
    /// </summary>
    public class PopupSkillLearn : BaseWindowAnimatedAlphaMoved
    {
        /// <summary>
        /// The four base stats a trainer can raise with SP; ToServerBaseStat maps each one to the
        /// server's upgrade type.
        /// </summary>
        public enum SkillTypeStatus { Attack, Defense, Evasion, Accuracy }
        
        /// <summary>
        /// Row prefab; one copy is instantiated per base stat and per learnable skill on every
        /// rebuild.
        /// </summary>
        [SerializeField] private SkillItemStatus skillItem;
        [SerializeField] private LayoutGroup layoutGroup;
        /// <summary>
        /// Icons for the base-stat rows, passed through SkillItemView into both the row and the
        /// context panel.
        /// </summary>
        [SerializeField] private Texture2D skillAttackIcon;
        [SerializeField] private Texture2D skillDefenseIcon; 
        [SerializeField] private Texture2D skillEvasionIcon; 
        [SerializeField] private Texture2D skillAccuracyIcon; 
        [SerializeField] private TMPro.TMP_Text spLabel;
        /// <summary>
        /// Made active only when both the base-stat list and the skill list are empty.
        /// </summary>
        [SerializeField] private GameObject emptyListInfo;

        [Header("Help Info")]
        [SerializeField] private Button helpButton;
        [SerializeField] private RectTransform helpInfoRoot;
        [SerializeField] private CanvasGroup helpInfoCanvasGroup;
        [SerializeField] private Button helpInfoCloseButton;
        [Header("SkillContextInfo")]
        [SerializeField] private RectTransform skillContextRoot;
        [SerializeField] private CanvasGroup skillContextCanvasGroup;
        [SerializeField] private TMPro.TMP_Text skillContextDescriptionText;
        [SerializeField] private ScrollRect skillContextScrollRect;
        [SerializeField] private Button skillContextCloseButton;
        [SerializeField] private Button skillContextActionButton;
        
        [SerializeField] private TMPro.TMP_Text skillContextLevelTitleText;
        [SerializeField] private TMPro.TMP_Text skillContextLevelText;
        [SerializeField] private TMPro.TMP_Text skillContextTypeText;
        [SerializeField] private RawImage skillContextIcon;
        [SerializeField] private TMPro.TMP_Text skillContextPrice;
        

        /// <summary>
        /// Current tween for each panel. Both OnKill and OnComplete set it back to null, so a
        /// non-null value means a slide is still running.
        /// </summary>
        private Sequence _helpInfoSequence;
        private Sequence _skillContextSequence;
        /// <summary>
        /// These flags flip at the start of a show or hide, not at its end, so a panel that is
        /// mid-slide-out already counts as hidden.
        /// </summary>
        private bool _isHelpInfoVisible;
        private bool _isSkillContextVisible;
        /// <summary>
        /// Callback for the context panel's action button. ShowSkillContext replaces it on each
        /// call, and snapping the panel hidden clears it.
        /// </summary>
        private Action _selectedSkillContextAction;

        
        /// <summary>
        /// Base-stat rows still below the trainer cap, refilled by GenerateBaseSkills on each Init.
        /// </summary>
        private readonly List<SkillItemView> _skillItems = new();
        /// <summary>
        /// Skills that need learning and whose hero-level requirement is met, refilled by
        /// FilterLearnableSkills on each Init.
        /// </summary>
        private readonly List<Skill> _mainSkillItems = new();
        private PlayerStatus _playerStatus;
        private Player.Controller.PlayerSkill.PlayerSkill _playerSkills;
        /// <summary>
        /// When this is null or the NPC is not a trainer, base-stat levels have no cap.
        /// </summary>
        private Npc.NpcController _trainerNpc;

        /// <summary>
        /// Display data for one base-stat row; the row's click callback in SetView captures it.
        /// </summary>
        [Serializable]
        public class SkillItemView
        {
            public SkillTypeStatus SkillTypeStatus;
            public Texture2D Texture;
            public string SkillName;
            public string Description;
        }

        private const float HelpInfoAnimationDuration = 0.25f;
        private const float SkillContextAnimationDuration = 0.25f;

        /// <summary>
        /// Both panels start snapped hidden before the list is built. The player references must be
        /// assigned before Init, because Init reads them. Init is subscribed so the list rebuilds
        /// whenever E.UpdateStatus fires, and OnDestroy removes that subscription.
        /// </summary>
        private void Start()
        {
            SetupHelpInfo(true);
            SetupSkillContext(true);

            _playerStatus = GameManager.I.PlayerStatus;
            _playerSkills = GameManager.I.PlayerSkill;
            E.UpdateStatus += Init;
            Init();
        }

        /// <summary>
        /// Listeners removed in OnStartHide are re-added here, and both panels are reset to hidden
        /// every time the window opens.
        /// </summary>
        public override void OnStartShow()
        {
            base.OnStartShow();
            SetupHelpInfo(true);
            SetupSkillContext(true);
        }

        /// <summary>
        /// Tears down panel state before the base hide runs. Running slides are killed and both
        /// panels snap off-screen, so the next show starts from a known layout with no listeners
        /// attached.
        /// </summary>
        public override void OnStartHide()
        {
            RemoveHelpInfoButtonListeners();
            RemoveSkillContextButtonListeners();
            KillHelpInfoSequence();
            KillSkillContextSequence();
            SetHelpInfoStateInstant(false);
            SetSkillContextStateInstant(false);
            base.OnStartHide();
        }

        /// <summary>
        /// Only stores the NPC. The cap is read during Init and ApplyBaseSkill, so the trainer
        /// affects the list at the next rebuild or purchase.
        /// </summary>
        public void Initialize(Npc.NpcController trainerNpc)
        {
            _trainerNpc = trainerNpc;
        }

        private void OnDestroy()
        {
            RemoveHelpInfoButtonListeners();
            RemoveSkillContextButtonListeners();
            KillHelpInfoSequence();
            KillSkillContextSequence();
            E.UpdateStatus -= Init;
        }

        /// <summary>
        /// Removing before adding leaves one copy of each listener. This runs at start, on every
        /// show and on every ShowHelpInfo, so adding alone would stack handlers.
        /// </summary>
        private void SetupHelpInfo(bool resetState = false)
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

        private void RemoveHelpInfoButtonListeners()
        {
            if (helpButton != null)
                helpButton.onClick.RemoveListener(ToggleHelpInfo);

            if (helpInfoCloseButton != null)
                helpInfoCloseButton.onClick.RemoveListener(HideHelpInfo);
        }

        private void ToggleHelpInfo()
        {
            if (_isHelpInfoVisible)
            {
                HideHelpInfo();
                return;
            }
            ShowHelpInfo();
        }

        /// <summary>
        /// If a hide slide is running, the visibility flag is already false. The hide is then
        /// killed, and the panel slides back in from wherever it stopped. Input is enabled at once,
        /// before the fade finishes.
        /// </summary>
        private void ShowHelpInfo()
        {
            SetupHelpInfo();

            if (helpInfoRoot == null || helpInfoCanvasGroup == null)
                return;

            // Already shown or sliding in: only input is re-enabled, and any running tween is left
            // alone.
            if (_isHelpInfoVisible)
            {
                helpInfoCanvasGroup.interactable = true;
                helpInfoCanvasGroup.blocksRaycasts = true;
                return;
            }

            KillHelpInfoSequence();
            
            helpInfoCanvasGroup.interactable = true;
            helpInfoCanvasGroup.blocksRaycasts = true;
            _isHelpInfoVisible = true;

            _helpInfoSequence = DOTween.Sequence()
                .Append(helpInfoRoot.DOAnchorPosX(GetHelpInfoAnchoredX(true), HelpInfoAnimationDuration).SetEase(Ease.OutCubic))
                .Join(helpInfoCanvasGroup.DOFade(1f, HelpInfoAnimationDuration).SetEase(Ease.OutQuad))
                .OnKill(() => _helpInfoSequence = null)
                .OnComplete(() => _helpInfoSequence = null);
        }

        private void HideHelpInfo()
        {
            HideHelpInfoInternal(animate: true);
        }

        /// <summary>
        /// Hides the help panel and runs onComplete once it is off-screen. Every early exit still
        /// invokes onComplete so that HideOpenedPanelsAndClose can count the panel down.
        /// </summary>
        private void HideHelpInfoInternal(bool animate, TweenCallback onComplete = null)
        {
            if (helpInfoRoot == null || helpInfoCanvasGroup == null)
            {
                onComplete?.Invoke();
                return;
            }

            // Not marked visible: the panel snaps to hidden and reports completion right away.
            if (!_isHelpInfoVisible)
            {
                SetHelpInfoStateInstant(false);
                onComplete?.Invoke();
                return;
            }

            // Input is cut before the slide starts, so the panel can't be clicked while it is
            // leaving.
            KillHelpInfoSequence();

            helpInfoCanvasGroup.interactable = false;
            helpInfoCanvasGroup.blocksRaycasts = false;

            // Instant path: SetHelpInfoStateInstant also clears the visibility flag, which is why
            // the flag is only set by hand for the animated path below.
            if (!animate)
            {
                SetHelpInfoStateInstant(false);
                onComplete?.Invoke();
                return;
            }

            _isHelpInfoVisible = false;

            // Slides right by the panel width while fading out. onComplete runs only from
            // OnComplete, so a sequence killed before it finishes never reports back to the
            // caller.
            _helpInfoSequence = DOTween.Sequence()
                .Append(helpInfoRoot.DOAnchorPosX(GetHelpInfoAnchoredX(false), HelpInfoAnimationDuration).SetEase(Ease.InCubic))
                .Join(helpInfoCanvasGroup.DOFade(0f, HelpInfoAnimationDuration).SetEase(Ease.InQuad))
                .OnKill(() => _helpInfoSequence = null)
                .OnComplete(() =>
                {
                    _helpInfoSequence = null;
                    onComplete?.Invoke();
                });
        }

        /// <summary>
        /// Sets position, alpha, input and flag together without animation. It does not stop a
        /// running sequence, so the callers kill that first where one may exist.
        /// </summary>
        private void SetHelpInfoStateInstant(bool isVisible)
        {
            if (helpInfoRoot == null || helpInfoCanvasGroup == null)
                return;

            helpInfoRoot.anchoredPosition = new Vector2(
                GetHelpInfoAnchoredX(isVisible),
                helpInfoRoot.anchoredPosition.y);
            helpInfoCanvasGroup.alpha = isVisible ? 1f : 0f;
            helpInfoCanvasGroup.interactable = isVisible;
            helpInfoCanvasGroup.blocksRaycasts = isVisible;
            _isHelpInfoVisible = isVisible;
        }

        /// <summary>
        /// Visible means an anchored X of 0. Hidden means shifted right by the panel's own width;
        /// for example, a 400-wide panel rests at X = 400.
        /// </summary>
        private float GetHelpInfoAnchoredX(bool isVisible)
        {
            if (helpInfoRoot == null)
                return 0f;

            if (isVisible)
                return 0f;

            return helpInfoRoot.rect.width;
        }

        private void KillHelpInfoSequence()
        {
            if (_helpInfoSequence == null)
                return;

            // Kill(false) stops the tween where it is, without jumping to its end values and
            // without firing OnComplete.
            _helpInfoSequence.Kill(false);
            _helpInfoSequence = null;
        }

        /// <summary>
        /// Same remove-then-add pattern as SetupHelpInfo, applied to the context panel's close and
        /// action buttons.
        /// </summary>
        private void SetupSkillContext(bool resetState = false)
        {
            if (skillContextCloseButton != null)
            {
                skillContextCloseButton.onClick.RemoveListener(HideSkillContext);
                skillContextCloseButton.onClick.AddListener(HideSkillContext);
            }

            if (skillContextActionButton != null)
            {
                skillContextActionButton.onClick.RemoveListener(OnSkillContextActionButtonClicked);
                skillContextActionButton.onClick.AddListener(OnSkillContextActionButtonClicked);
            }

            if (resetState)
                SetSkillContextStateInstant(false);
        }

        private void RemoveSkillContextButtonListeners()
        {
            if (skillContextCloseButton != null)
                skillContextCloseButton.onClick.RemoveListener(HideSkillContext);

            if (skillContextActionButton != null)
                skillContextActionButton.onClick.RemoveListener(OnSkillContextActionButtonClicked);
        }

        /// <summary>
        /// Fills the context panel for one row, then slides it in. Contents are written before the
        /// visibility check, so tapping another row while the panel is open swaps the text, icon,
        /// price and action in place with no animation.
        /// </summary>
        private void ShowSkillContext(string title, string description,int nextLevel, int cost,string typeText,Texture icon, Action action)
        {
            SetupSkillContext();

            if (skillContextRoot == null || skillContextCanvasGroup == null)
                return;

            // Stored before any text is written so that the action button acts on the row tapped
            // last.
            _selectedSkillContextAction = action;

            if (skillContextDescriptionText != null)
                skillContextDescriptionText.text = description ?? string.Empty;

            if (skillContextLevelTitleText != null)
                skillContextLevelTitleText.text = title;

            if (skillContextLevelText != null)
                skillContextLevelText.text = $"Level: {nextLevel.ToString()}";

            if (skillContextTypeText != null)
                skillContextTypeText.text = typeText ?? string.Empty;
            
            if (skillContextIcon != null)
                skillContextIcon.texture = icon;

            if (skillContextPrice != null)
                skillContextPrice.text = $"{cost.ToString()} SP";
            
            // Forces layout now so the new text sizes apply before the scroll resets; a normalized
            // vertical position of 1 is the top.
            LayoutRebuilder.ForceRebuildLayoutImmediate(skillContextRoot);

            if (skillContextScrollRect != null)
                skillContextScrollRect.verticalNormalizedPosition = 1f;

            if (_isSkillContextVisible)
            {
                skillContextCanvasGroup.interactable = true;
                skillContextCanvasGroup.blocksRaycasts = true;
                return;
            }

            // Slides from the left edge, where hidden X is the negative width, to 0 while fading
            // in.
            KillSkillContextSequence();

            skillContextCanvasGroup.interactable = true;
            skillContextCanvasGroup.blocksRaycasts = true;
            _isSkillContextVisible = true;

            _skillContextSequence = DOTween.Sequence()
                .Append(skillContextRoot.DOAnchorPosX(GetSkillContextAnchoredX(true), SkillContextAnimationDuration).SetEase(Ease.OutCubic))
                .Join(skillContextCanvasGroup.DOFade(1f, SkillContextAnimationDuration).SetEase(Ease.OutQuad))
                .OnKill(() => _skillContextSequence = null)
                .OnComplete(() => _skillContextSequence = null);
        }

        /// <summary>
        /// Runs whatever the last ShowSkillContext stored, and does nothing once that action has
        /// been cleared.
        /// </summary>
        private void OnSkillContextActionButtonClicked()
        {
            _selectedSkillContextAction?.Invoke();
        }

        /// <summary>
        /// Picks a localized category label. Active attack skills are labeled by targeting mode,
        /// with a generic attack label for other modes. Passive skills get the bonus label, and
        /// every other skill type gets the support label.
        /// </summary>
        private static string GetSkillContextTypeText(Skill skill)
        {
            switch (skill)
            {
                case ActiveSkillAttack activeSkill:
                    switch (activeSkill.SkillTypeUsed)
                    {
                        case SkillTypeUsed.LockTarget:
                            return "skill_target_attack".Translate();
                        case SkillTypeUsed.FreeTarget:
                            return "skill_area_attack".Translate();
                        case SkillTypeUsed.Instance:
                            return "skill_self_cast".Translate();
                        default:
                            return "skill_attack_skill".Translate();
                    }

                case PassiveSkill:
                    return "skill_passive_bonus".Translate();

                default:
                    return "skill_support_skill".Translate();
            }
        }

        /// <summary>
        /// Looks up "skill_&lt;id&gt;_descr"; for example, id 12 gives "skill_12_descr". A null,
        /// empty or whitespace result falls back to the skill's own description field.
        /// </summary>
        private static string GetSkillContextDescriptionText(Skill skill)
        {
            var localizedDescriptionKey = LocalizationManager.TranslateKey("skill_" + skill.skillID + "_descr", true);
            if (!string.IsNullOrWhiteSpace(localizedDescriptionKey))
                return localizedDescriptionKey;

            return skill.description;
        }

        private void HideSkillContext()
        {
            HideSkillContextInternal(animate: true);
        }

        /// <summary>
        /// Mirrors HideHelpInfoInternal for the context panel. Every exit path invokes onComplete,
        /// except a slide that is killed before it finishes.
        /// </summary>
        private void HideSkillContextInternal(bool animate, TweenCallback onComplete = null)
        {
            if (skillContextRoot == null || skillContextCanvasGroup == null)
            {
                onComplete?.Invoke();
                return;
            }

            if (!_isSkillContextVisible)
            {
                SetSkillContextStateInstant(false);
                onComplete?.Invoke();
                return;
            }

            KillSkillContextSequence();

            skillContextCanvasGroup.interactable = false;
            skillContextCanvasGroup.blocksRaycasts = false;

            if (!animate)
            {
                SetSkillContextStateInstant(false);
                onComplete?.Invoke();
                return;
            }

            _isSkillContextVisible = false;

            _skillContextSequence = DOTween.Sequence()
                .Append(skillContextRoot.DOAnchorPosX(GetSkillContextAnchoredX(false), SkillContextAnimationDuration).SetEase(Ease.InCubic))
                .Join(skillContextCanvasGroup.DOFade(0f, SkillContextAnimationDuration).SetEase(Ease.InQuad))
                .OnKill(() => _skillContextSequence = null)
                .OnComplete(() =>
                {
                    _skillContextSequence = null;
                    onComplete?.Invoke();
                });
        }

        private void SetSkillContextStateInstant(bool isVisible)
        {
            if (skillContextRoot == null || skillContextCanvasGroup == null)
                return;

            skillContextRoot.anchoredPosition = new Vector2(
                GetSkillContextAnchoredX(isVisible),
                skillContextRoot.anchoredPosition.y);
            skillContextCanvasGroup.alpha = isVisible ? 1f : 0f;
            skillContextCanvasGroup.interactable = isVisible;
            skillContextCanvasGroup.blocksRaycasts = isVisible;
            _isSkillContextVisible = isVisible;

            // Clearing here means the action button of a panel snapped hidden has nothing to run
            // until the next ShowSkillContext.
            if (!isVisible)
                _selectedSkillContextAction = null;
        }

        /// <summary>
        /// Opposite side from the help panel: hidden X is the negative width, for example -400 for
        /// a 400-wide panel.
        /// </summary>
        private float GetSkillContextAnchoredX(bool isVisible)
        {
            if (skillContextRoot == null)
                return 0f;

            if (!isVisible)
                return -skillContextRoot.rect.width;

            return 0f;
        }

        private void KillSkillContextSequence()
        {
            if (_skillContextSequence == null)
                return;

            _skillContextSequence.Kill(false);
            _skillContextSequence = null;
        }

        /// <summary>
        /// The close button first slides any open panels away, and only then closes the window.
        /// </summary>
        protected override void OnCloseButtonClicked()
        {
            HideOpenedPanelsAndClose();
        }

        /// <summary>
        /// Closes at once when neither panel is open. Otherwise it counts the open panels and
        /// closes when the last hide callback fires. For example, with both panels open the count
        /// is 2; the first finished slide leaves 1, and the second calls Close.
        /// </summary>
        private void HideOpenedPanelsAndClose()
        {
            var helpInfoVisible = _isHelpInfoVisible && helpInfoRoot != null && helpInfoCanvasGroup != null;
            var skillContextVisible = _isSkillContextVisible && skillContextRoot != null && skillContextCanvasGroup != null;

            if (!helpInfoVisible && !skillContextVisible)
            {
                SetHelpInfoStateInstant(false);
                SetSkillContextStateInstant(false);
                Close();
                return;
            }

            var pendingPanels = 0;
            if (helpInfoVisible)
                pendingPanels++;
            if (skillContextVisible)
                pendingPanels++;

            // The local function shares pendingPanels with the enclosing method through its
            // closure, so each hide callback decrements the same counter.
            void OnPanelClosed()
            {
                pendingPanels--;

                if (pendingPanels > 0)
                    return;

                Close();
            }

            if (helpInfoVisible)
                HideHelpInfoInternal(animate: true, onComplete: OnPanelClosed);
            else
                SetHelpInfoStateInstant(false);

            if (skillContextVisible)
                HideSkillContextInternal(animate: true, onComplete: OnPanelClosed);
            else
                SetSkillContextStateInstant(false);
        }

        /// <summary>
        /// Full rebuild, in order: old rows go first, then both lists are refilled, then SetView
        /// reads both lists to build rows and toggle the empty-list info.
        /// </summary>
        private void Init()
        {
            ClearLayout();
            GenerateBaseSkills();
            FilterLearnableSkills();
            SetView();
        }

        /// <summary>
        /// Destroy is deferred to the end of the frame, so old rows disappear after this frame
        /// rather than immediately.
        /// </summary>
        private void ClearLayout()
        {
            foreach (Transform child in layoutGroup.transform)
                Destroy(child.gameObject);
        }

        /// <summary>
        /// Base-stat names and descriptions are fixed English strings here, while skill rows use
        /// localized text.
        /// </summary>
        private void GenerateBaseSkills()
        {
            _skillItems.Clear();
            AddBaseSkillIfAvailable(SkillTypeStatus.Attack, "Attack", "Increase attack power", skillAttackIcon);
            AddBaseSkillIfAvailable(SkillTypeStatus.Defense, "Defense", "Increase defense power", skillDefenseIcon);
            AddBaseSkillIfAvailable(SkillTypeStatus.Evasion, "Evasion", "Increase evasion power", skillEvasionIcon);
            AddBaseSkillIfAvailable(SkillTypeStatus.Accuracy, "Accuracy", "Increase accuracy power", skillAccuracyIcon);
        }

        /// <summary>
        /// A stat at or above the trainer cap gets no row at all.
        /// </summary>
        private void AddBaseSkillIfAvailable(SkillTypeStatus type, string name, string desc, Texture2D icon)
        {
            if (HasReachedTrainerBaseSkillLimit(type))
                return;

            AddSkill(type, name, desc, icon);
        }

        private void AddSkill(SkillTypeStatus type, string name, string desc, Texture2D icon)
        {
            _skillItems.Add(new SkillItemView
            {
                SkillTypeStatus = type,
                SkillName = name,
                Description = desc,
                Texture = icon
            });
        }

        /// <summary>
        /// Example: with a cap of 5 and levelAtk at 5, this returns true and the Attack row is
        /// dropped. With no trainer, the cap is int.MaxValue and this returns false for any level.
        /// </summary>
        private bool HasReachedTrainerBaseSkillLimit(SkillTypeStatus type)
        {
            var maxLevel = GetTrainerBaseSkillMaxLevel();
            return GetCurrentBaseSkillLevel(type) >= maxLevel;
        }

        private int GetTrainerBaseSkillMaxLevel()
        {
            if (_trainerNpc == null || _trainerNpc.npcType != NpcController.NpcType.Trainer)
                return int.MaxValue;

            // A negative configured cap is clamped to 0, so any level of 0 or more counts as
            // reached.
            return Mathf.Max(0, _trainerNpc.trainerBaseSkillMaxLevel);
        }

        private int GetCurrentBaseSkillLevel(SkillTypeStatus type)
        {
            return type switch
            {
                SkillTypeStatus.Attack => _playerStatus.spAttribute.levelAtk,
                SkillTypeStatus.Defense => _playerStatus.spAttribute.levelDef,
                SkillTypeStatus.Evasion => _playerStatus.spAttribute.levelEvasion,
                SkillTypeStatus.Accuracy => _playerStatus.spAttribute.levelAccuracy,
                _ => 0
            };
        }

        /// <summary>
        /// Keeps only non-null skills flagged as needing learning whose next upgrade has a required
        /// hero level at or below the current level. For example, a requirement of 10 with lv 8 is
        /// skipped. A null requirement is also skipped.
        /// </summary>
        private void FilterLearnableSkills()
        {
            _mainSkillItems.Clear();

            foreach (var skill in _playerSkills.allSkill)
            {
                if (skill == null)
                    continue;
                if (!skill.isNeedLearn)
                    continue;

                var requiredLevel = _playerSkills.GetRequiredHeroLevelForNextUpgrade(skill);
                if (!requiredLevel.HasValue || _playerStatus.status.lv < requiredLevel.Value)
                    continue;

                _mainSkillItems.Add(skill);
            }
        }

        /// <summary>
        /// Builds rows in two passes, base stats first and then skills. Each click handler captures
        /// its own loop variable. Skill level and cost are fixed when the row is built, and the
        /// list only updates when Init runs again.
        /// </summary>
        private void SetView()
        {
            spLabel.text = $"{_playerStatus.status.sp} SP";
            UpdateEmptyListInfo();
            foreach (var item in _skillItems)
            {
                var skillItemIns = Instantiate(skillItem, layoutGroup.transform);
                skillItemIns.SetView(_playerStatus,item.SkillTypeStatus,item.Texture,item.SkillName, item.Description,
                    (type, cost) =>
                    {
                        // Base stats reuse the passive-bonus label. Their next level is the
                        // current level plus one, read at the moment the row is tapped rather than
                        // when it was built.
                        ShowSkillContext(
                            title: item.SkillName,
                            description: item.Description,
                            nextLevel: GetCurrentBaseSkillLevel(type) + 1,
                            cost: cost,
                            typeText: "skill_passive_bonus".Translate(),
                            icon: item.Texture,
                            action: () =>
                            {
                                // The base-stat confirm goes straight to ApplyBaseSkill, which
                                // does its own cap and SP checks.
                                ShowConfirmPopup(item.SkillName, cost, () =>
                                {
                                    ApplyBaseSkill(type, item.SkillName);
                                });
                            });
                    });
            }

            foreach (var skill in _mainSkillItems)
            {
                // Level and cost are computed once per row, and the confirm later acts on these
                // captured values.
                var currentLevel = _playerSkills.GetSkillCurrentLevel(skill.skillID);
                var nextLevel = currentLevel + 1;
                var nextCost = _playerSkills.GetNextSkillUpgradeCost(skill);
                var skillItemIns = Instantiate(skillItem, layoutGroup.transform);
                skillItemIns.SetView(skill, nextLevel, nextCost,(_) =>
                {
                    ShowSkillContext(
                        title: skill.skillName,
                        description: GetSkillContextDescriptionText(skill),
                        nextLevel: nextLevel,
                        cost: nextCost,
                        typeText: GetSkillContextTypeText(skill),
                        icon: skill.skillIcon,
                        action: () =>
                        {
                            // SP is checked before the confirm popup is shown. After confirming, a
                            // captured level of 0 or less sends a learn request; any higher level
                            // sends an upgrade.
                            if (_playerStatus.status.sp < nextCost)
                            {
                                ShowNotEnoughSp(skill.skillName);
                                return;
                            }

                            ShowConfirmPopup(skill.skillName, nextCost, () =>
                            {
                                // Hides the panel right after sending; the list is not rebuilt
                                // here and only refreshes when Init next runs.
                                RequestSkillProgression(skill.skillID, currentLevel <= 0);
                                HideSkillContext();
                            });
                        });
                });
            }
        }

        private void UpdateEmptyListInfo()
        {
            if (emptyListInfo == null)
                return;

            emptyListInfo.SetActive(_skillItems.Count == 0 && _mainSkillItems.Count == 0);
        }

        /// <summary>
        /// Recomputes passive status, then rebuilds the list.
        /// </summary>
        private void Apply()
        {
            _playerSkills.UpdatePassiveStatus();
            Init();
        }

        /// <summary>
        /// The translated description serves as a format string, with the skill name and cost as
        /// its arguments. The warning popup runs onConfirm when the player accepts.
        /// </summary>
        void ShowConfirmPopup(string skillName, float cost, Action onConfirm)
        {
            GLog.I.ShowWarningPopup(string.Format($"{LocalizationManager.TranslateKey(LockitKey.log_mess_triner_skill_desc)}", skillName, cost), $"{LocalizationManager.TranslateKey(LockitKey.log_mess_triner_skill_title)}", true, onConfirm);
        }

        private void ShowNotEnoughSp(string skillName)
        {
            GLog.I.AddMessages(
                GLogMessageType.Skill,
                $"{LocalizationManager.TranslateKey(LockitKey.log_mess_triner_skill_no_sp)}",
                new List<object> { skillName },
                Color.white);
        }

        /// <summary>
        /// Rechecks the trainer cap at confirm time. If the cap is reached, it only rebuilds the
        /// list so the row disappears.
        /// </summary>
        private void ApplyBaseSkill(SkillTypeStatus type, string skillName)
        {
            if (HasReachedTrainerBaseSkillLimit(type))
            {
                Init();
                return;
            }

            ref var sp = ref _playerStatus.spAttribute;
            int level;
            int baseValue;

            switch (type)
            {
                case SkillTypeStatus.Attack:
                    level = sp.levelAtk;
                    baseValue = sp.baseAtk;
                    break;
                case SkillTypeStatus.Defense:
                    level = sp.levelDef;
                    baseValue = sp.baseDef;
                    break;
                case SkillTypeStatus.Evasion:
                    level = sp.levelEvasion;
                    baseValue = sp.baseEvasion;
                    break;
                case SkillTypeStatus.Accuracy:
                    level = sp.levelAccuracy;
                    baseValue = sp.baseAccuracy;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }

            // Cost grows linearly with the next level. For example, baseAtk 10 at levelAtk 2 costs
            // 10 × 3 = 30 SP.
            var cost = baseValue * (level + 1);
            if (_playerStatus.status.sp < cost)
            {
                ShowNotEnoughSp(skillName);
                return;
            }

            // Sends the stat and the trainer cap to the server, and changes no local values. The
            // request is skipped when HeroIdentity is null, but the panel still hides.
            _playerStatus.HeroIdentity?.RequestUpgradeBaseStat(ToServerBaseStat(type), GetTrainerBaseSkillMaxLevel());
            HideSkillContext();
        }

        /// <summary>
        /// Sends a learn or an upgrade request according to the caller's flag. It returns without
        /// sending anything when there is no HeroIdentity.
        /// </summary>
        private void RequestSkillProgression(int skillId, bool learn)
        {
            if (_playerStatus?.HeroIdentity == null)
                return;

            var currentLevel = _playerSkills != null
                ? _playerSkills.GetSkillCurrentLevel(skillId)
                : 0;

            if (learn)
                _playerStatus.HeroIdentity.RequestLearnSkill(skillId);
            else
                _playerStatus.HeroIdentity.RequestUpgradeSkill(skillId);
        }

        /// <summary>
        /// Values outside the four stats fall back to Attack.
        /// </summary>
        private static Server.BaseStatUpgradeType ToServerBaseStat(SkillTypeStatus type)
        {
            return type switch
            {
                SkillTypeStatus.Attack => Server.BaseStatUpgradeType.Attack,
                SkillTypeStatus.Defense => Server.BaseStatUpgradeType.Defense,
                SkillTypeStatus.Evasion => Server.BaseStatUpgradeType.Evasion,
                SkillTypeStatus.Accuracy => Server.BaseStatUpgradeType.Accuracy,
                _ => Server.BaseStatUpgradeType.Attack
            };
        }
    }
}
