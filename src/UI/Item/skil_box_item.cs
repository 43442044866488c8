/*
 * Runs action-bar skill slots: a long-press helper that removes its slot after three seconds of
 * holding, and the slot itself, which shows MP cost, item-requirement state and a cooldown timer.
 * Initialize stores the click callback, runs the base setup, computes the cost, subscribes to game
 * and skill events and starts the cooldown loop. A click passes a chain of checks before the hero
 * controller is asked to act. Non-active skills start their cooldown at once, while active skills
 * wait for cast-started or cooldown-confirmed events. The loop polls the skill's SkillDelay entry
 * every 0.1 s until it runs out.
 */
using System;
using System.Linq;
using Assets.Script.Game;
using Assets.Script.Shared;
using Client.VContainer;
using Cysharp.Threading.Tasks;
using Game;
using Game.EventSystem;
using Player.Controller;
using Game.Skill;
using Player.Controller.HeroController;
using Player.Controller.PlayerSkill;
using SaveData.DataStorage;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using UI.Message;
using VContainer;
using Color = UnityEngine.Color;
using Object = UnityEngine.Object;

namespace UI.Item
{
    /// <summary>
    /// Watches left-button presses on a slot and calls the owner's RemoveFromPanel once a press has
    /// been held for LONG_PRESS_DURATION_SECONDS without release or exit.
    /// </summary>
    public sealed class SkillActionBarLongPress : 
        MonoBehaviour, 
        UnityEngine.EventSystems.IPointerDownHandler, 
        UnityEngine.EventSystems.IPointerUpHandler, 
        UnityEngine.EventSystems.IPointerExitHandler
    {
        private const float LONG_PRESS_DURATION_SECONDS = 3f;

        [SerializeField]
        private SkillControlBarItem _owner;

        /// <summary>
        /// Press token: each new press and each cancel increments it, so a wait started by an older
        /// press sees a mismatch and does nothing.
        /// </summary>
        private int _pressVersion;
        private bool _isPressed;

        public void OnPointerDown(UnityEngine.EventSystems.PointerEventData eventData)
        {
            if (eventData.button != UnityEngine.EventSystems.PointerEventData.InputButton.Left || _owner == null)
            {
                return;
            }

            _isPressed = true;
            // The wait captures this press's token; a release, exit or disable before the delay
            // ends changes _pressVersion and voids it.
            int pressVersion = ++_pressVersion;
            WaitForLongPressAsync(pressVersion).Forget();
        }

        public void OnPointerUp(UnityEngine.EventSystems.PointerEventData eventData)
        {
            if (eventData.button == UnityEngine.EventSystems.PointerEventData.InputButton.Left)
            {
                CancelPress();
            }
        }

        /// <summary>
        /// Leaving the button also cancels the press, so the pointer must stay over the slot for
        /// the full duration.
        /// </summary>
        public void OnPointerExit(UnityEngine.EventSystems.PointerEventData eventData)
        {
            CancelPress();
        }

        private async UniTaskVoid WaitForLongPressAsync(int pressVersion)
        {
            // Unscaled time keeps the hold duration working while timeScale is changed or zero.
            // The flag is UniTask's canceled result, which is true when the object was destroyed
            // mid-wait.
            bool completed = await UniTask
                .Delay(TimeSpan.FromSeconds(LONG_PRESS_DURATION_SECONDS), DelayType.UnscaledDeltaTime, cancellationToken: this.GetCancellationTokenOnDestroy())
                .SuppressCancellationThrow();

            // Removal happens only if the delay ran to the end, the press is still held and no
            // newer press or cancel has changed the token.
            if (completed || !_isPressed || pressVersion != _pressVersion || _owner == null)
            {
                return;
            }

            // Bumping the token first means nothing else from this press can fire after the owner
            // is removed.
            CancelPress();
            _owner.RemoveFromPanel();
        }

        private void CancelPress()
        {
            _isPressed = false;
            _pressVersion++;
        }

        private void OnDisable()
        {
            CancelPress();
        }
    }

    /// <summary>
    /// Action-bar slot for one skill. It owns its event subscriptions and cooldown loop, and it
    /// destroys its own GameObject when closed.
    /// </summary>
    public class SkillControlBarItem: SkillItemBase
    {
        [Inject]
        public ActionBarProgress ActionBarProgress { get; set; }

        [SerializeField] private Button _buttonClose;
        [SerializeField] private GameObject _mpCostBackground;

        private Action<Game.Skill.Skill> _onClick;
        /// <summary>
        /// Set in OnDestroy and checked by handlers and the async loop, so callbacks that arrive
        /// after destruction return early.
        /// </summary>
        private bool _isDestroyed;
        /// <summary>
        /// The exact instances subscribed to are kept, so Unsubscribe detaches from them even if
        /// GameManager later exposes different ones.
        /// </summary>
        private GameEventSystem _subscribedEventSystem;
        private PlayerSkill _subscribedPlayerSkill;

        /// <summary>
        /// Order matters: the base call assigns Skill, which SetSkillCost needs. Subscribe first
        /// unsubscribes, so calling Initialize again does not stack handlers. The loop picks up a
        /// cooldown that is already stored in ActionBarProgress for this skill.
        /// </summary>
        public void Initialize(
            Game.Skill.Skill skill,
            Action<Game.Skill.Skill> onClick,
            bool showTimer = false,
            bool showDaleyAnimation = false)
        {
            _onClick = onClick;

            base.Initialize(skill, showTimer, showDaleyAnimation);
            
            CacheMpCostBackground();
            
            SetSkillCost();
            Subscribe();

            StartDelayLoop().Forget();
        }

        /// <summary>
        /// If no background is assigned, the MP label's parent is used instead, but never this item
        /// itself, because hiding that would hide the whole slot.
        /// </summary>
        private void CacheMpCostBackground()
        {
            if (_mpCostBackground != null || _mpCost == null)
            {
                return;
            }

            Transform parent = _mpCost.transform.parent;
            if (parent != null && parent != transform)
            {
                _mpCostBackground = parent.gameObject;
            }
        }
        
        private void SetSkillCost()
        {
            // The this == null check catches a Unity object that has been destroyed but is still
            // referenced.
            if (_isDestroyed || this == null || Skill == null || _mpCost == null || _mpCostLabel == null)
            {
                return;
            }

            if (Skill is Game.Skill.CommandSkill)
            {
                _skillCost = 0;
                _mpCostLabel.text = string.Empty;
                SetMpCostVisible(false);
                return;
            }

            GameManager gm = GameManager.I;
            PlayerSkill playerSkill = gm != null ? gm.PlayerSkill : null;
            if (playerSkill == null || playerSkill.allSkill == null)
            {
                return;
            }

            SkillCategory skillCategory = playerSkill.FindSkillType(Skill.skillID);
            // The cost is shown only when the player actually has this skill in allSkill;
            // otherwise the MP widgets are hidden.
            Game.Skill.Skill ownedSkill = playerSkill.allSkill.FirstOrDefault(skill => skill.skillID == Skill.skillID);
            
            if (ownedSkill == null)
            {
                SetMpCostVisible(false);
                return;
            }

            SetMpCostVisible(true);

            switch (skillCategory)
            {
                case SkillCategory.Active:
                    // An Active skill that is not an ActiveSkillAttack has no mpUse to read, so
                    // its cost stays hidden.
                    if (Skill is not ActiveSkillAttack activeSkillAttack)
                    {
                        SetMpCostVisible(false);
                        return;
                    }

                    _skillCost = activeSkillAttack.mpUse;
                    _mpCostLabel.text = _skillCost.ToString();
                    break;
                case SkillCategory.Support:
                    if (Skill is not ActiveSkillSupport activeSkillSupport)
                    {
                        SetMpCostVisible(false);
                        return;
                    }

                    _skillCost = activeSkillSupport.mpUse;
                    _mpCostLabel.text = _skillCost.ToString();
                    break;
                case SkillCategory.Command:
                    _skillCost = 0;
                    SetMpCostVisible(false);
                    return;
                case SkillCategory.Passive:
                    DebugLogger.LogError("Cannot assign passive skill to control panel.");
                    SetMpCostVisible(false);
                    return;
                case SkillCategory.None:
                default:
                    SetMpCostVisible(false);
                    return;
            }

            // Reached only for Active and Support skills whose cost was written to the label.
            UpdateMpColor();
        }

        private void SetMpCostVisible(bool isVisible)
        {
            if (_mpCost != null)
            {
                _mpCost.SetActive(isVisible);
            }

            if (_mpCostBackground != null)
            {
                _mpCostBackground.SetActive(isVisible);
            }
        }

        /// <summary>
        /// Skipped while a cooldown runs, because the loop paints the label yellow and uses it for
        /// the timer.
        /// </summary>
        private void UpdateMpColor()
        {
            if (_isDestroyed || this == null || _isRunning)
            {
                return;
            }

            if (!_mpCostLabel)
            {
                return;
            }

            GameManager gm = GameManager.I;
            PlayerStatus playerStatus = gm != null ? gm.PlayerStatus : null;
            SumAttribute statusCal = playerStatus != null ? playerStatus.statusCal : null;
            if (statusCal == null)
            {
                return;
            }

            // For example, a cost of 30 with 25 MP turns the label red; with 30 MP it stays white.
            _mpCostLabel.color = (_skillCost <= statusCal.mp) ? Color.white : Color.red;
        }

        /// <summary>
        /// Cooldown text reuses the MP label. Once nothing is left the label is cleared, and
        /// SetSkillCost later restores the cost.
        /// </summary>
        private void SetTimerDelayUsed(SkillDelay skillItem)
        {
            if (_isDestroyed || this == null || !_mpCostLabel)
            {
                return;
            }

            float remainingCooldown = GetRemainingCooldown(skillItem);

            if (remainingCooldown <= 0)
            {
                _mpCostLabel.text = "";
                return;
            }
            
            TimeSpan t = TimeSpan.FromSeconds(remainingCooldown);
            _mpCostLabel.text = GameHelper.FormatShortTime(t);
        }

        private void Subscribe()
        {
            Unsubscribe();

            GameManager gm = GameManager.I;
            GameEventSystem gameEventSystem = gm != null ? gm.E : null;
            if (gameEventSystem != null)
            {
                _subscribedEventSystem = gameEventSystem;
                // MP changes recolor the cost, equipment events recheck item requirements, and a
                // combat-state reset clears the cooldown display.
                gameEventSystem.ChangePlayerStatus += UpdateMpColor;
                gameEventSystem.PutEquipItem += UpdateItemRequirementVisual;
                gameEventSystem.RemoteEquipItem += UpdateItemRequirementVisual;
                gameEventSystem.EquipmentPlayerLoaded += UpdateItemRequirementVisual;
                gameEventSystem.PlayerCombatStateReset += ResetCooldownVisual;
            }

            PlayerSkill playerSkill = gm != null ? gm.PlayerSkill : null;
            if (playerSkill != null)
            {
                _subscribedPlayerSkill = playerSkill;
                playerSkill.OnActiveSkillCastStarted += HandleActiveSkillCastStarted;
                playerSkill.OnActiveSkillCooldownConfirmed += HandleActiveSkillCooldownConfirmed;
            }

            if (_buttonSkill != null)
            {
                // Button listeners are also removed in Unsubscribe, so re-initializing does not
                // make one click fire twice.
                _buttonSkill.onClick.AddListener(OnUseSkill);
            }

            if (_buttonClose != null)
            {
                _buttonClose.onClick.AddListener(Remove);
            }
        }

        private void Unsubscribe()
        {
            GameEventSystem eventSystem = _subscribedEventSystem;
            if (eventSystem != null)
            {
                eventSystem.ChangePlayerStatus -= UpdateMpColor;
                eventSystem.PutEquipItem -= UpdateItemRequirementVisual;
                eventSystem.RemoteEquipItem -= UpdateItemRequirementVisual;
                eventSystem.EquipmentPlayerLoaded -= UpdateItemRequirementVisual;
                eventSystem.PlayerCombatStateReset -= ResetCooldownVisual;
                _subscribedEventSystem = null;
            }

            if (_subscribedPlayerSkill != null)
            {
                _subscribedPlayerSkill.OnActiveSkillCastStarted -= HandleActiveSkillCastStarted;
                _subscribedPlayerSkill.OnActiveSkillCooldownConfirmed -= HandleActiveSkillCooldownConfirmed;
                _subscribedPlayerSkill = null;
            }

            if (_buttonSkill != null)
            {
                _buttonSkill.onClick.RemoveListener(OnUseSkill);
            }

            if (_buttonClose != null)
            {
                _buttonClose.onClick.RemoveListener(Remove);
            }
        }

        /// <summary>
        /// Checks run in order and each rejection logs its reason: destroyed or empty slot, running
        /// cooldown, the delay-animation flag, item requirement, missing hero, busy hero, then the
        /// controller's own refusal.
        /// </summary>
        public void OnUseSkill()
        {
            if (_isDestroyed || this == null || Skill == null)
                return;

            Debug.Log(
                $"[ACTION_BAR_TRACE] stage=ui.click entryType=Skill skillId={Skill.skillID} skill={Skill.skillName} skillClass={Skill.GetType().Name}",
                this);

            if (_isRunning)
            {
                Debug.Log($"[SKILL_TRACE] stage=ui.rejected reason=cooldown skillId={Skill.skillID} skill={Skill.skillName}", this);
                return;
            }

            // Clicks are accepted only when the slot was initialized with showDaleyAnimation set
            // to true.
            if (!_showDaleyAnimation)
            {
                Debug.Log(
                    $"[SKILL_TRACE] stage=ui.rejected reason=visual_not_ready skillId={Skill.skillID} skill={Skill.skillName}",
                    this);
                return;
            }

            // A failed requirement posts a message to the game log and refreshes the icon, in case
            // the equipment changed without an event.
            if (!IsSkillAvailableByItemRequirement())
            {
                Debug.Log($"[SKILL_TRACE] stage=ui.rejected reason=item_requirement skillId={Skill.skillID} skill={Skill.skillName}", this);
                LogUnavailableSkillUse();
                UpdateItemRequirementVisual();
                return;
            }

            GameManager gm = GameManager.I;
            Player.Controller.HeroController.HeroController controller = gm != null ? gm.HeroController : null;
            if (controller == null)
            {
                Debug.LogWarning($"[SKILL_TRACE] stage=ui.rejected reason=missing_hero skillId={Skill.skillID} skill={Skill.skillName}", this);
                return;
            }

            // Without PlayerSkill the category is None, which is not Command, so a busy hero still
            // blocks the request.
            SkillCategory skillType = gm.PlayerSkill != null
                ? gm.PlayerSkill.FindSkillType(Skill.skillID)
                : SkillCategory.None;

            // Command skills may be issued while the hero is executing a skill; every other
            // category is rejected then.
            if (skillType != SkillCategory.Command && controller.IsSkillExecuting)
            {
                Debug.Log(
                    $"[SKILL_TRACE] stage=ui.rejected reason=hero_busy skillId={Skill.skillID} skill={Skill.skillName} state={controller.CtrlAnimState}",
                    this);
                return;
            }

            Debug.Log(
                $"[SKILL_TRACE] stage=ui.request skillId={Skill.skillID} skill={Skill.skillName} type={skillType} state={controller.CtrlAnimState}",
                this);

            if (!controller.UseSkillOrCommand(Skill.skillID))
            {
                Debug.Log(
                    $"[SKILL_TRACE] stage=ui.rejected reason=controller_rejected skillId={Skill.skillID} skill={Skill.skillName} state={controller.CtrlAnimState}",
                    this);
                return;
            }

            Debug.Log(
                $"[SKILL_TRACE] stage=ui.accepted skillId={Skill.skillID} skill={Skill.skillName} state={controller.CtrlAnimState}",
                this);

            // For Active skills the cooldown display starts later, from the PlayerSkill events
            // handled below, rather than at click time.
            if (skillType == SkillCategory.Active)
                return;

            _onClick?.Invoke(Skill);
            _remainingTime = Skill.delayToUse;
            StartDelayLoop().Forget();
        }

        /// <summary>
        /// Reacts only to this slot's skill id. It is ignored while a loop is already running, so a
        /// second loop is never started for the same cooldown.
        /// </summary>
        private void HandleActiveSkillCastStarted(int skillId)
        {
            if (_isDestroyed || Skill == null || Skill.skillID != skillId || _isRunning)
            {
                return;
            }

            _onClick?.Invoke(Skill);
            _remainingTime = Skill.delayToUse;
            StartDelayLoop().Forget();
        }

        /// <summary>
        /// Applies a confirmed cooldown for this skill. Zero or negative remaining time is ignored,
        /// and the callback runs even if no SkillDelay entry exists yet.
        /// </summary>
        private void HandleActiveSkillCooldownConfirmed(int skillId, float remainingSeconds)
        {
            if (_isDestroyed || Skill == null || Skill.skillID != skillId || remainingSeconds <= 0f)
            {
                return;
            }

            _onClick?.Invoke(Skill);

            SkillDelay skillItem = ActionBarProgress?.skillDelay?.FirstOrDefault(s => s.skillId == skillId);
            if (skillItem == null)
            {
                return;
            }

            // The confirmation is passed with the full delay and both the realtime and Unix
            // clocks; a loop that is already running reads the updated entry on its next tick.
            skillItem.ConfirmCooldown(
                Skill.delayToUse,
                remainingSeconds,
                Time.realtimeSinceStartupAsDouble,
                DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
            if (!_isRunning)
            {
                StartDelayLoop().Forget();
            }
        }

        private void LogUnavailableSkillUse()
        {
            string requirementText = NorroVel.Localizations.LocalizationManager.TranslateKey(LockitKey.popup_hint_current, false);
            string skillName = Skill != null ? Skill.skillName : string.Empty;
            // For example, with a skill name the message reads "Name: hint text"; without one it
            // is just the translated hint.
            string message = string.IsNullOrWhiteSpace(skillName)
                ? requirementText
                : $"{skillName}: {requirementText}";

            GLog.I?.AddMessages(GLogMessageType.Skill, message, Color.red);
        }

        /// <summary>
        /// Called on a combat-state reset. Clearing _isRunning makes a running loop exit at its
        /// next condition check, and the cost and requirement visuals are redrawn.
        /// </summary>
        private void ResetCooldownVisual()
        {
            if (_isDestroyed || this == null)
            {
                return;
            }

            _isRunning = false;
            _isShowTimer = false;
            _remainingTime = 0f;

            if (_buttonSkill != null)
            {
                _buttonSkill.interactable = true;
            }

            SetSkillCost();
            UpdateItemRequirementVisual();
        }

        /// <summary>
        /// Finds this skill's SkillDelay entry in ActionBarProgress, and if time remains, disables
        /// the button and refreshes the shader progress and timer text every 0.1 s until the
        /// cooldown ends.
        /// </summary>
        protected virtual async UniTaskVoid StartDelayLoop()
        {

            if (_isDestroyed || this == null)
            {
                return;
            }

            if (Skill == null)
            {
                return;
            }
            
            if (ActionBarProgress == null|| ActionBarProgress.skillDelay == null)
            {
                return;
            }
            
            SkillDelay skillItem = ActionBarProgress.skillDelay.FirstOrDefault(s => s.skillId == Skill.skillID);

            _isRunning = GetDiffTime(skillItem);
            while (_isRunning && skillItem != null)
            {
                // The button or label can be destroyed while the loop waits, so both are checked
                // on every pass.
                if (_isDestroyed || this == null || !_buttonSkill || !_mpCostLabel)
                {
                    return;
                }

                _buttonSkill.interactable = false;
                
                _mpCostLabel.color =  Color.yellow;

                // When the cooldown ends, the entry's skillId and time are zeroed and its
                // confirmation cleared, so later lookups by skill id no longer find it. The shader
                // is set to 1, and the cost text and color are restored.
                if (!GetDiffTime(skillItem))
                {
                    _buttonSkill.interactable = true;
                    _isShowTimer = false;
                    skillItem.skillId = 0;
                    skillItem.time = 0;
                    skillItem.ClearCooldownConfirmation();
                    SetDelayForSkill(1f);
                    _isRunning = false;
                    SetSkillCost();
                    UpdateItemRequirementVisual();
                    break;
                }

                // Progress is the elapsed fraction: with delayToUse 8 and 2 s remaining, 1 - 2/8
                // gives 0.75. A zero delay gives 0.
                SetDelayForSkill(Skill.delayToUse > 0f
                    ? Mathf.Clamp01(1f - (GetRemainingCooldown(skillItem) / Skill.delayToUse))
                    : 0f);
                SetTimerDelayUsed(skillItem);

                // The wait ignores timeScale and is canceled when this object is destroyed.
                await UniTask.Delay(TimeSpan.FromSeconds(0.1f), true, cancellationToken: this.GetCancellationTokenOnDestroy());
                
                // The object may have been destroyed during the await, so this is checked before
                // the loop condition is read again.
                if (_isDestroyed || this == null)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// A missing entry counts as no cooldown.
        /// </summary>
        private bool GetDiffTime(SkillDelay skillItem)
        {
            if (skillItem == null)
            {
                return false;
            }

            return GetRemainingCooldown(skillItem) > 0f;
        }

        /// <summary>
        /// The skill's full delay, the realtime clock and the current Unix time in milliseconds are
        /// handed to SkillDelay, which computes the remaining seconds.
        /// </summary>
        private float GetRemainingCooldown(SkillDelay skillItem)
        {
            return skillItem.GetRemainingCooldown(
                Skill.delayToUse,
                Time.realtimeSinceStartupAsDouble,
                DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
        }

        private void Remove()
        {
            // The panel entry is keyed by skill id, with 0 used when no skill is set.
            // Unsubscribing happens before the destroy so no event reaches this slot afterwards.
            Helpers.ActionBarPanel.I?.RemoveEntry(ActionBarEntryType.Skill, Skill?.skillID ?? 0);
            Unsubscribe();
            PurrNet.UnityProxy.Destroy(gameObject);
        }

        /// <summary>
        /// Entry point for SkillActionBarLongPress, since Remove is private.
        /// </summary>
        internal void RemoveFromPanel()
        {
            Remove();
        }

        private void OnDestroy()
        {
            // The flag is set before unsubscribing so a pending loop or handler that resumes
            // afterwards returns early.
            _isDestroyed = true;
            Unsubscribe();
        }
    }
}
