/*
 * Shows the player's character sheet: combat stats, trainer bonuses, level, class name and icon,
 * base attributes, HP/MP/EXP bars, SP, and PvP, PK and karma counts. It also has a help panel that
 * slides in from the side. Start caches the player status, hero identity and event system,
 * subscribes SetView to several game events and to language changes, and draws once. OnDestroy
 * detaches from those same objects. SetView rebuilds every label from the cached status each time
 * one of those events fires. The help panel is driven by one visibility flag and at most one
 * DOTween sequence, which the show and hide paths kill before starting another.
 */
using System.Linq;
using DG.Tweening;
using Game;
using Game.EventSystem;
using Game.Slot;
using Game.Slot.Enum;
using NorroVel.Localizations;
using Helpers;
using Server;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Windows;

namespace UI.Popups
{
    public class PopupStatus : BaseWindowAnimatedAlphaMoved
    {
        [SerializeField]
        TMP_Text playerNameText,
            playerAttackText,
            playerDefenseText,
            playerEvasionText,
            playerAccuracyText,
            playerCriticalText,
            playerAttackSpeedText,
            playerSpeedText,
            playerAttackRanText,
            playerAttackSkillTrainerText,
            playerDefenceSkillTrainerText,
            playerEvasionSkillTrainerText,
            playerAccuracySkillTrainerText,
            playerLevelText,
            playerClassText,
            pvpValue,   
            pkValue,
            karmaValue,
            pvpLabel,
            pkLabel,
            karmaLabel,
            fightTitle;

        /// <summary>
        /// Hero identity cached in Start. SetFightView reads its kill and karma counts and does
        /// nothing while it is null.
        /// </summary>
        private HeroIdentity _fightIdentity;

        [Header("Class Icon")]
        [SerializeField]
        Image playerClassIcon;

        [SerializeField]
        Sprite swordmanClassIcon,
            archerClassIcon,
            mageClassIcon,
            monkClassIcon,
            thiefClassIcon;

        [Header("Base Parameters")]
        [SerializeField]
        TMP_Text playerStrText,
            playerDexText,
            playerConText,
            playerIntText,
            playerWitText,
            playerMenText;

        [Header("Status HP/MP/EXP")]
        [SerializeField]
        TMP_Text hpLabel;

        [SerializeField]
        Slider hpSlider;

        [SerializeField]
        TMP_Text mpLabel;

        [SerializeField]
        Slider mpSlider;

        [SerializeField]
        TMP_Text expLabel;

        [SerializeField]
        Slider expSlider;

        [Header("Status SP")]
        [SerializeField]
        TMP_Text spLabel;

        [Header("Help Info")]
        [SerializeField]
        Button helpButton;

        [SerializeField]
        RectTransform helpInfoRoot;

        [SerializeField]
        CanvasGroup helpInfoCanvasGroup;

        [SerializeField]
        Button helpInfoCloseButton;

        /// <summary>
        /// Running slide-and-fade tween of the help panel, or null. The tween's own complete and
        /// kill callbacks clear it, so KillHelpInfoSequence skips tweens that have already
        /// finished.
        /// </summary>
        Sequence _helpInfoSequence;
        /// <summary>
        /// True from the moment a show starts until a hide starts, so it holds the target state
        /// rather than what is on screen partway through an animation.
        /// </summary>
        bool _isHelpInfoVisible;
        /// <summary>
        /// Seconds for both the slide and the fade, which run joined in one sequence.
        /// </summary>
        const float HelpInfoAnimationDuration = 0.25f;

        /// <summary>
        /// Set in Start. SetView and its helpers dereference it without checks, so they must not
        /// run before Start.
        /// </summary>
        PlayerStatus _playerStatus;
        GameEventSystem _subscribedEventSystem;
        /// <summary>
        /// Called on every show, at the start of each SetView, and whenever the identity raises
        /// PvpPresentationChanged.
        /// </summary>
        void SetFightView()
        {
            if (_fightIdentity == null)
                return;

            pvpValue.SetText("{0}", _fightIdentity.PvpKills);
            pkValue.SetText("{0}", _fightIdentity.PkKills);
            karmaValue.SetText("{0}", _fightIdentity.Karma);
            pvpLabel.text = LocalizationManager.TranslateKey(LockitKey.status_pvp);
            pkLabel.text = LocalizationManager.TranslateKey(LockitKey.status_pk);
            karmaLabel.text = LocalizationManager.TranslateKey(LockitKey.status_karma);
            fightTitle.text = LocalizationManager.TranslateKey(LockitKey.status_fight);
        }

        private void Awake()
        {
            // Registers the help buttons and snaps the panel to its hidden state before the window
            // is first used.
            SetupHelpInfo(true);
        }

        private void Start()
        {
            _playerStatus = GameManager.I.PlayerStatus;
            _fightIdentity = _playerStatus.HeroIdentity;
            _subscribedEventSystem = GameManager.I.E;
            // The identity may be null, so the handler is attached only when it exists; OnDestroy
            // makes the same check when detaching.
            if (_fightIdentity != null)
                _fightIdentity.PvpPresentationChanged += SetFightView;

            // Each of these parameterless events triggers a full redraw of every label through
            // SetView.
            GameManager.I.E.UpdateStatus += SetView;
            GameManager.I.E.ChangePlayerStatus += SetView;
            GameManager.I.E.UsedItem += SetView;
            GameManager.I.E.ChangeBuffItem += SetView;
            GameManager.I.E.PutEquipItem += SetView;
            GameManager.I.E.RemoteEquipItem += SetView;
            GameManager.I.E.BaffPlayerLoaded += SetView;
            LocalizationManager.OnChangeLanguageEvent += SetView;

            // Draws once right away so the labels are filled before any of the events fire.
            SetView();
        }

        public override void OnStartShow()
        {
            base.OnStartShow();
            // Refreshes the fight block on each show. SetupHelpInfo(true) re-adds the listeners
            // that OnStartHide removed and snaps the panel hidden.
            SetFightView();
            SetupHelpInfo(true);
        }

        public override void OnStartHide()
        {
            // Detaches the help buttons and stops any panel tween before the base hide runs;
            // OnStartShow restores both.
            RemoveHelpInfoButtonListeners();
            KillHelpInfoSequence();
            base.OnStartHide();
        }

        void SetView()
        {
            SetFightView();
            playerNameText.text = GameManager.I.HeroController.Name;
            playerAttackText.text = _playerStatus.statusCal.atk.ToString();
            playerDefenseText.text = _playerStatus.statusCal.def.ToString();
            playerEvasionText.text = _playerStatus.statusCal.evasion.ToString();
            playerAccuracyText.text = _playerStatus.statusCal.accuracy.ToString();
            // These four stats show one decimal place, while attack, defense, evasion and accuracy
            // print as they are.
            playerCriticalText.text = FormatOneDecimalStat(_playerStatus.statusCal.criticalRate);
            playerAttackSpeedText.text = FormatOneDecimalStat(_playerStatus.statusCal.atkSpd);
            playerSpeedText.text = FormatOneDecimalStat(_playerStatus.statusCal.movespd);
            playerAttackRanText.text = FormatOneDecimalStat(_playerStatus.statusCal.atkRange);
            // Trainer bonus is level times the per-level value. For example, levelAtk 3 with
            // baseAtkForLevel 5 shows 15.
            playerAttackSkillTrainerText.text = (_playerStatus.spAttribute.levelAtk * _playerStatus.spAttribute.baseAtkForLevel).ToString();
            playerDefenceSkillTrainerText.text = (_playerStatus.spAttribute.levelDef * _playerStatus.spAttribute.baseDefForLevel).ToString();
            playerEvasionSkillTrainerText.text = (_playerStatus.spAttribute.levelEvasion * _playerStatus.spAttribute.baseEvasionForLevel).ToString();
            playerAccuracySkillTrainerText.text = (_playerStatus.spAttribute.levelAccuracy * _playerStatus.spAttribute.baseAccuracyForLevel).ToString();
            // Translated format strings supply the layout, and the level or class name fills their
            // first placeholder.
            playerLevelText.text = string.Format(LockitKey.status_level_format.Translate(), _playerStatus.status.lv);
            playerClassText.text = string.Format(LockitKey.status_class_format.Translate(), GetClassDisplayName(GameManager.I.HeroController.classType));
            SetClassIcon();
            SetBaseParametersView();
            // Bars and SP are redrawn last, on every SetView.
            ChangePlayerStatus();
        }

        /// <summary>
        /// Fixed one-decimal text using the current culture's decimal separator. For example, 2
        /// becomes "2.0" and 1.5 stays "1.5".
        /// </summary>
        private static string FormatOneDecimalStat(float value)
        {
            return value.ToString("0.0");
        }

        /// <summary>
        /// Maps the class to a translated name. Any class outside the five listed falls back to the
        /// status_class_none key.
        /// </summary>
        static string GetClassDisplayName(ClassType classType)
        {
            return classType switch
            {
                ClassType.Swordman => LockitKey.hero_create_swordman_name.Translate(),
                ClassType.Archer => LockitKey.hero_create_archer_name.Translate(),
                ClassType.Mage => LockitKey.hero_create_mage_name.Translate(),
                ClassType.Monk => LockitKey.hero_create_monk_name.Translate(),
                ClassType.Thief => LockitKey.hero_create_thief_name.Translate(),
                _ => LockitKey.status_class_none.Translate()
            };
        }

        /// <summary>
        /// Picks the sprite for the hero's class. For any other class the sprite is null and the
        /// Image is disabled instead of drawing an empty graphic.
        /// </summary>
        void SetClassIcon()
        {
            var icon = GameManager.I.HeroController.classType switch
            {
                ClassType.Swordman => swordmanClassIcon,
                ClassType.Archer => archerClassIcon,
                ClassType.Mage => mageClassIcon,
                ClassType.Monk => monkClassIcon,
                ClassType.Thief => thiefClassIcon,
                _ => null
            };

            playerClassIcon.sprite = icon;

            playerClassIcon.enabled = icon != null;
        }

        void SetBaseParametersView()
        {
            // Prefers the calculated stats and falls back to the base stats. With neither, the six
            // labels keep whatever they last showed.
            var characterStats = _playerStatus.characterStatsCal ?? _playerStatus.characterBaseStats;
            if (characterStats == null)
                return;

            playerStrText.text = characterStats.str.ToString();
            playerDexText.text = characterStats.dex.ToString();
            playerConText.text = characterStats.con.ToString();
            playerIntText.text = characterStats.intelligence.ToString();
            playerWitText.text = characterStats.wit.ToString();
            playerMenText.text = characterStats.men.ToString();
        }

        void ChangePlayerStatus()
        {
            // Each ratio is guarded so that a maximum of zero or less gives 0 instead of dividing
            // by it. For example, hp 50 of hpMax 200 puts 0.25 on the slider and "50 / 200" on the
            // label.
            float mpPercent = _playerStatus.mpMax > 0 ? (float)_playerStatus.statusCal.mp / _playerStatus.mpMax : 0f;
            float hpPercent = _playerStatus.hpMax > 0 ? (float)_playerStatus.statusCal.hp / _playerStatus.hpMax : 0f;
            float expPercent = _playerStatus.expMax > 0 ? _playerStatus.status.exp / _playerStatus.expMax : 0f;

            hpSlider.value = hpPercent;
            mpSlider.value = mpPercent;
            expSlider.value = expPercent;

            hpLabel.text = string.Format("{0} / {1}", _playerStatus.statusCal.hp, _playerStatus.hpMax);
            mpLabel.text = string.Format("{0} / {1}", _playerStatus.statusCal.mp, _playerStatus.mpMax);
            // EXP shows as a rounded percentage; for example, a ratio of 0.42 prints "42%".
            expLabel.text = string.Format("{0}%", Mathf.RoundToInt(expPercent * 100f));
            spLabel.text = string.Format("{0} SP", _playerStatus.status.sp);
        }

        /// <summary>
        /// Removing before adding keeps at most one copy of each handler no matter how often this
        /// runs: in Awake, on each show and in each ShowHelpInfo. With resetState the panel is also
        /// snapped hidden.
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
            // Refreshes the listeners only; passing no reset leaves the panel where it is.
            SetupHelpInfo();

            if (helpInfoRoot == null || helpInfoCanvasGroup == null)
                return;

            // Already shown or showing: only input is re-enabled, and the running tween is left
            // alone.
            if (_isHelpInfoVisible)
            {
                helpInfoCanvasGroup.interactable = true;
                helpInfoCanvasGroup.blocksRaycasts = true;
                return;
            }

            // Stops a hide that may be partway through so the two tweens do not compete. The show
            // then starts from the current position and alpha.
            KillHelpInfoSequence();

            // Input is enabled at the start of the slide, not at its end.
            helpInfoCanvasGroup.interactable = true;
            helpInfoCanvasGroup.blocksRaycasts = true;
            _isHelpInfoVisible = true;

            // Slides to x 0 and fades to full alpha together over 0.25 seconds, and both callbacks
            // clear the field.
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

        void HideHelpInfoInternal(bool animate, TweenCallback onComplete = null)
        {
            // Without the panel references the callback still runs, so a pending Close is not
            // lost.
            if (helpInfoRoot == null || helpInfoCanvasGroup == null)
            {
                onComplete?.Invoke();
                return;
            }

            // Already hidden or hiding, since the flag drops when a hide starts: snap to the
            // hidden state and run the callback at once.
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

            // The flag drops before the tween starts, so a toggle partway through the slide shows
            // the panel again.
            _isHelpInfoVisible = false;

            // Slides to the hidden offset and fades out. onComplete runs only if the tween
            // finishes; it does not run if the tween is killed first, for example by ShowHelpInfo
            // or OnStartHide.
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

        /// <summary>
        /// Applies position, alpha, input and flag in one step with no tween. It does not stop a
        /// tween that is already running.
        /// </summary>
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
        /// The visible panel sits at x 0 and the hidden one is offset by its own width; for
        /// example, a 400-unit-wide panel parks at x 400.
        /// </summary>
        float GetHelpInfoAnchoredX(bool isVisible)
        {
            if (helpInfoRoot == null)
                return 0f;

            if (isVisible)
                return 0f;

            return helpInfoRoot.rect.width;
        }

        /// <summary>
        /// Kill also fires the OnKill callback that nulls the field. Nulling it here as well keeps
        /// the field cleared either way.
        /// </summary>
        void KillHelpInfoSequence()
        {
            if (_helpInfoSequence == null)
                return;

            _helpInfoSequence.Kill();
            _helpInfoSequence = null;
        }

        /// <summary>
        /// With the help panel open, the window waits for the slide-out to finish before closing;
        /// otherwise it closes at once.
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

        private void OnDestroy()
        {
            // Unsubscribes from the same objects Start used.
            LocalizationManager.OnChangeLanguageEvent -= SetView;
            if (_fightIdentity != null)
                _fightIdentity.PvpPresentationChanged -= SetFightView;

            RemoveHelpInfoButtonListeners();
            KillHelpInfoSequence();

            // The event system outlives GameManager, so the one subscribed to in Start is used.
            var e = _subscribedEventSystem;
            if (e == null)
                return;
            e.ChangePlayerStatus -= SetView;
            e.ChangeBuffItem -= SetView;
            e.UsedItem -= SetView;
            e.PutEquipItem -= SetView;
            e.RemoteEquipItem -= SetView;
            e.BaffPlayerLoaded -= SetView;
            e.UpdateStatus -= SetView;
        }
    }
}
