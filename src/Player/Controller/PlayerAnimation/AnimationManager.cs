/*
 * Drives a hero's Animator from gameplay calls: idle, movement, normal and critical attacks, hit
 * reactions, death and respawn, and timed skill commands. Most parameter writes go through
 * SetAnimBool, SetAnimFloat, SetAnimTrigger and ResetAnimTrigger. These route to NetworkAnimator
 * while it is enabled and spawned, skipping bool and float values already sent, and to the local
 * Animator otherwise. A weapon style selects a CombatAnimationProfile whose attack clips are
 * swapped into an AnimatorOverrideController built in Awake, so Attack, CriticalAttack and their
 * damage steps all read the active style's attack lists. A skill runs in order: SetCommand
 * validates and times it, ActiveSkill starts its animation, and repeated UpdateSkillExecution
 * calls execute it at the impact time or cancel it at the deadline or when the hero leaves its
 * cast states. Death schedules a delayed popup, which Reborn invalidates by bumping a request
 * counter.
 */
using Game.Slot.Enum;
using PurrNet;
using UnityEngine;
using Player.Controller.HeroController;
using Cysharp.Threading.Tasks;
using UnityEngine.UI;
using TMPro;
using Player.Controller.PlayerAnimation.Command;
using Game.Controller;
using Server;
using Client.VContainer;
using System;
using Client;
using System.Collections.Generic;
using System.Linq;

namespace Player.Controller.PlayerAnimation
{
    using HeroController = global::Player.Controller.HeroController.HeroController;
    [RequireComponent(typeof(Animator))]
    [RequireComponent(typeof(NetworkAnimator))]
    public class AnimationManager : MonoHelper
    {
        /// <summary>
        /// Hashed once when the type loads, so every Animator and NetworkAnimator call passes an
        /// int; each name has to exist in the controller assigned to the Animator.
        /// </summary>
        private static readonly int MOVE_SPEED_HASH = Animator.StringToHash("MoveSpeed");
        private static readonly int CAST_SPEED_HASH = Animator.StringToHash("CastSpeed");

        /// <summary>
        /// These hashes serve in different ways: Idle and Run are compared as states by IsInState,
        /// the attack, hit and skill names are fired as triggers, and Death is played directly as a
        /// state by PlayDeathAnimationImmediately.
        /// </summary>
        private static readonly int IDLE_STATE = Animator.StringToHash("Idle");
        private static readonly int RUN_STATE = Animator.StringToHash("Run");
        private static readonly int ATTACK1_STATE = Animator.StringToHash("Attack1");
        private static readonly int ATTACK2_STATE = Animator.StringToHash("Attack2");
        private static readonly int CRITICAL_ATTACK_STATE = Animator.StringToHash("AttackCritical");
        private static readonly int TAKE_DAMAGE1_STATE = Animator.StringToHash("TakeDamage1");
        private static readonly int TAKE_DAMAGE2_STATE = Animator.StringToHash("TakeDamage2");
        private static readonly int SKILL01_STATE = Animator.StringToHash("Skill01");
        private static readonly int SKILL02_STATE = Animator.StringToHash("Skill02");
        /// <summary>
        /// Cast is only ever reset; the cast pose itself is driven by the IsCast bool.
        /// </summary>
        private static readonly int CAST_TRIGGER = Animator.StringToHash("Cast");
        private static readonly int DEATH_TRIGGER = Animator.StringToHash("Death");
        private static readonly int IS_DEAD_BOOL = Animator.StringToHash("IsDead");
        private static readonly int IS_RUNNING = Animator.StringToHash("IsRunning");
        private static readonly int IS_CAST = Animator.StringToHash("IsCast");

        // ========== PUBLIC FIELDS ==========
        public Animator animator;
        public NetworkAnimator networkAnimator;
        /// <summary>
        /// Handler stored through the AnimationState property; it runs once when assigned, not
        /// every frame.
        /// </summary>
        public delegate void AnimationHandle();
        private AnimationHandle _animationState;
        /// <summary>
        /// Holds the latest assignment made while a transition is running; earlier assignments in
        /// the same window are overwritten and never run.
        /// </summary>
        private AnimationHandle _pendingAnimationState;
        private bool _isTransitioning;

        // Animation configurations
        public AnimationBase cast;
        public AnimationWithTuning move;
        public List<AnimationAttack> normalAttack;
        public List<AnimationAttack> criticalAttack;
        /// <summary>
        /// Used for the Unarmed style and for any style with no entry in combatAnimationProfiles;
        /// when this is null as well, the component's own normalAttack and criticalAttack lists
        /// apply.
        /// </summary>
        [SerializeField] private CombatAnimationProfile fallbackCombatAnimationProfile;
        [SerializeField] private List<CombatAnimationProfile> combatAnimationProfiles;

        [Header("Debug/Inspector Controls")]
        private IAnimationCommand _currentCommand;
        /// <summary>
        /// Skill command whose animation is playing; TickSkillExecution runs it once _skillImpactAt
        /// is reached.
        /// </summary>
        private IAnimationCommand _executingCommand;
        /// <summary>
        /// Set by ForceMovementAfterSkillCancellation and consumed by the next Move, which then
        /// runs even while IsCast is still true.
        /// </summary>
        private bool _forceMovementAfterSkillCancellation;

        // ========== COMPONENT REFERENCES ==========
        private HeroController heroController;
        private HeroCombatNetwork heroCombatNetwork;
        private PlayerStatus playerStatus;
        /// <summary>
        /// Last value sent through NetworkAnimator per parameter hash, so a repeated write of the
        /// same value is not sent again; writes to the local Animator are not recorded here.
        /// </summary>
        private readonly Dictionary<int, bool> _sentBoolValues = new Dictionary<int, bool>();
        private readonly Dictionary<int, float> _sentFloatValues = new Dictionary<int, float>();
        /// <summary>
        /// Trigger hashes set through NetworkAnimator and not yet reset; ResetAnimTrigger sends a
        /// reset only for hashes in this set.
        /// </summary>
        private readonly HashSet<int> _armedTriggers = new HashSet<int>();
        /// <summary>
        /// Controller assigned on the Animator at Awake, kept so the override wrapper can be built
        /// around it.
        /// </summary>
        private RuntimeAnimatorController _baseAnimatorController;
        private AnimatorOverrideController _animatorOverrideController;
        private CombatAnimationProfile _activeCombatAnimationProfile;
        private CombatAnimationStyle _activeCombatAnimationStyle;
        private readonly Dictionary<CombatAnimationStyle, CombatAnimationProfile> _combatProfilesByStyle =
            new Dictionary<CombatAnimationStyle, CombatAnimationProfile>();
        /// <summary>
        /// Original clips under the Attack1, Attack2 and AttackCritical names, captured before any
        /// override so ApplyAttackClipOverride can restore them when a profile supplies no clip.
        /// </summary>
        private readonly Dictionary<string, AnimationClip> _baseAttackClipsByName =
            new Dictionary<string, AnimationClip>();

        /// <summary>
        /// One-shot latch: while it is true, Death no longer calls DeadReset or schedules the death
        /// popup.
        /// </summary>
        [HideInInspector] public bool oneCheckDeadReset;
        [HideInInspector] public List<bool> showNormalAtkSize;
        [HideInInspector] public int sizeNAtk;
        [HideInInspector] public List<bool> showCritSize;
        [HideInInspector] public int sizeCritAtk;
        private const string ATTACK1_CLIP_NAME = "Attack1";
        private const string ATTACK2_CLIP_NAME = "Attack2";
        private const string ATTACK_CRITICAL_CLIP_NAME = "AttackCritical";
        /// <summary>
        /// Delay before the death popup opens, 3000 ms or three seconds.
        /// </summary>
        private const int DEATH_POPUP_DELAY_MS = 3000;
        /// <summary>
        /// Cross-fade length in seconds used when Move jumps from a cancelled skill straight into
        /// Run.
        /// </summary>
        private const float SKILL_CANCEL_TO_MOVE_BLEND_DURATION = 0.15f;
        /// <summary>
        /// Identifies the latest death popup request; Death and Reborn both bump it, so a delayed
        /// popup task started earlier sees a different value and does nothing.
        /// </summary>
        private int _deathPopupRequestId;

        // ========== PROPERTIES ==========
        public AnimationHandle AnimationState
        {
            get => _animationState;
            set
            {
                // While ApplyAnimationState sits between running a handler and the next frame, a
                // new value is only parked as pending, so at most one handler runs per frame.
                // Example: assigning A, B and C in one frame runs A now, drops B, and runs C after
                // the yield.
                if (_isTransitioning)
                {
                    _pendingAnimationState = value;
                    return;
                }

                ApplyAnimationState(value).Forget();
            }
        }

        // ========== ANIMATION STATE MANAGEMENT ==========
        private async UniTaskVoid ApplyAnimationState(AnimationHandle newState)
        {
            // Marks the transition busy, runs the handler once, then waits one frame before taking
            // the parked value. The parked handler is skipped when it is the same delegate that
            // just ran, so re-assigning the current state inside the window does not invoke it
            // twice.
            _isTransitioning = true;
            _animationState = newState;
            _animationState?.Invoke();
            await UniTask.Yield();
            _isTransitioning = false;

            var next = _pendingAnimationState;
            _pendingAnimationState = null;
            if (next != null && next != _animationState)
            {
                ApplyAnimationState(next);
            }
        }

        // ========== LIFECYCLE METHODS ==========
        protected override void Awake()
        {
            // Fills any unassigned component references from the same GameObject, then builds the
            // style map and the override controller. A style set before this point swaps no clips,
            // because ApplyAttackClipOverride returns early while the override controller is null.
            base.Awake();
            if (animator == null)
                animator = GetComponent<Animator>();

            if (networkAnimator == null)
                networkAnimator = GetComponent<NetworkAnimator>();

            if (heroController == null)
                heroController = GetComponent<HeroController>();

            if (heroCombatNetwork == null)
                heroCombatNetwork = GetComponent<HeroCombatNetwork>();

            if (playerStatus == null)
                playerStatus = GetComponent<PlayerStatus>();

            InitializeCombatAnimationProfiles();
            InitializeAnimatorOverrideController();
        }

        private void Start()
        {
            // Repeats the reference lookups for any field still null after Awake, and turns root
            // motion off on both the Animator and the NetworkAnimator so clips do not move the
            // transform.
            if (animator == null)
                animator = GetComponent<Animator>();
            if (networkAnimator == null)
                networkAnimator = GetComponent<NetworkAnimator>();
            animator.applyRootMotion = false;
            if (networkAnimator != null)
                networkAnimator.applyRootMotion = false;
            if (heroController == null)
                heroController = GetComponent<HeroController>();
            if (heroCombatNetwork == null)
                heroCombatNetwork = GetComponent<HeroCombatNetwork>();
            if (playerStatus == null)
                playerStatus = GetComponent<PlayerStatus>();
        }

        private void OnDisable()
        {
            // Disabling the component drops any pending or running skill command through the same
            // path as a timeout, including the hero's recovery call.
            CancelPendingSkillCommand();
        }
        
        /// <summary>
        /// Compares the state short-name hash on one layer; during a transition the Animator still
        /// reports the source state.
        /// </summary>
        private bool IsInState(int stateHash, int layer = 0) =>
            animator.GetCurrentAnimatorStateInfo(layer).shortNameHash == stateHash;

        private void InitializeCombatAnimationProfiles()
        {
            // Rebuilds the style-to-profile map from the Inspector list; null entries are skipped,
            // and when two profiles share a style the later one in the list wins.
            _combatProfilesByStyle.Clear();
            if (combatAnimationProfiles == null)
            {
                return;
            }

            foreach (var profile in combatAnimationProfiles)
            {
                if (profile == null)
                {
                    continue;
                }
                _combatProfilesByStyle[profile.style] = profile;
            }
        }

        private void InitializeAnimatorOverrideController()
        {
            if (animator == null)
            {
                return;
            }

            // Keeps the original controller and wraps it, so attack clips can be replaced per
            // style without changing the controller asset. When there is no controller nothing is
            // wrapped, and every later clip override returns without effect.
            _baseAnimatorController = animator.runtimeAnimatorController;
            if (_baseAnimatorController == null)
            {
                return;
            }

            _animatorOverrideController = new AnimatorOverrideController(_baseAnimatorController);
            animator.runtimeAnimatorController = _animatorOverrideController;

            // Base clips are read right after wrapping, while the override controller still
            // returns the originals.
            _baseAttackClipsByName.Clear();
            CacheBaseAttackClip(ATTACK1_CLIP_NAME);
            CacheBaseAttackClip(ATTACK2_CLIP_NAME);
            CacheBaseAttackClip(ATTACK_CRITICAL_CLIP_NAME);
        }

        private void CacheBaseAttackClip(string clipName)
        {
            if (_animatorOverrideController == null || string.IsNullOrEmpty(clipName))
            {
                return;
            }

            // Only non-null results are cached, so a name the controller lacks has no base clip to
            // restore later.
            var clip = _animatorOverrideController[clipName];
            if (clip != null)
            {
                _baseAttackClipsByName[clipName] = clip;
            }
        }

        private List<AnimationAttack> GetActiveNormalAttackList()
        {
            // The profile's list wins only when it has at least one entry; a missing profile or an
            // empty list falls back to the component's own list.
            if (_activeCombatAnimationProfile != null &&
                _activeCombatAnimationProfile.normalAttack != null &&
                _activeCombatAnimationProfile.normalAttack.Count > 0)
            {
                return _activeCombatAnimationProfile.normalAttack;
            }

            return normalAttack;
        }

        private List<AnimationAttack> GetActiveCriticalAttackList()
        {
            // Same rule as the normal list: the profile's critical list is used only when it is
            // non-empty.
            if (_activeCombatAnimationProfile != null &&
                _activeCombatAnimationProfile.criticalAttack != null &&
                _activeCombatAnimationProfile.criticalAttack.Count > 0)
            {
                return _activeCombatAnimationProfile.criticalAttack;
            }

            return criticalAttack;
        }

        /// <summary>
        /// Returns -1 for an empty list, otherwise pins the index into range. Example: with a count
        /// of 2, index 5 becomes 1 and index -3 becomes 0.
        /// </summary>
        private static int ClampAttackIndex(int index, int count)
        {
            if (count <= 0)
            {
                return -1;
            }
            return Mathf.Clamp(index, 0, count - 1);
        }

        private void ApplyAttackClipOverride(string clipName, AnimationClip overrideClip)
        {
            if (_animatorOverrideController == null || string.IsNullOrEmpty(clipName))
            {
                return;
            }

            // A supplied clip replaces the slot; a null clip restores the cached original, and
            // with nothing cached the slot is left as it is.
            if (overrideClip != null)
            {
                _animatorOverrideController[clipName] = overrideClip;
                return;
            }

            if (_baseAttackClipsByName.TryGetValue(clipName, out var baseClip) && baseClip != null)
            {
                _animatorOverrideController[clipName] = baseClip;
            }
        }

        private void ApplyCombatAnimationProfile(CombatAnimationProfile profile)
        {
            // The profile is set first so the list helpers resolve against it. Only three slots
            // exist: the first two normal attacks fill Attack1 and Attack2, and the first critical
            // attack fills AttackCritical. A profile with a single normal attack therefore puts
            // Attack2 back to its base clip.
            _activeCombatAnimationProfile = profile;
            var resolvedNormalAttacks = GetActiveNormalAttackList();
            var resolvedCriticalAttacks = GetActiveCriticalAttackList();

            ApplyAttackClipOverride(ATTACK1_CLIP_NAME,
                resolvedNormalAttacks != null && resolvedNormalAttacks.Count > 0
                    ? resolvedNormalAttacks[0].animation
                    : null);

            ApplyAttackClipOverride(ATTACK2_CLIP_NAME,
                resolvedNormalAttacks != null && resolvedNormalAttacks.Count > 1
                    ? resolvedNormalAttacks[1].animation
                    : null);

            ApplyAttackClipOverride(ATTACK_CRITICAL_CLIP_NAME,
                resolvedCriticalAttacks != null && resolvedCriticalAttacks.Count > 0
                    ? resolvedCriticalAttacks[0].animation
                    : null);
        }

        public void SetCombatAnimationStyle(CombatAnimationStyle style)
        {
            // Returns early only when the style is unchanged and a profile is active; with a null
            // fallback and no matching profile, the lookup runs again on every call.
            if (_activeCombatAnimationStyle == style && _activeCombatAnimationProfile != null)
            {
                return;
            }

            // The map is rebuilt on each change so it matches the current combatAnimationProfiles
            // list. Unarmed never consults the map and always ends up with the fallback profile.
            InitializeCombatAnimationProfiles();
            CombatAnimationProfile selectedProfile = null;
            if (style != CombatAnimationStyle.Unarmed)
            {
                _combatProfilesByStyle.TryGetValue(style, out selectedProfile);
            }

            if (selectedProfile == null)
            {
                selectedProfile = fallbackCombatAnimationProfile;
            }

            _activeCombatAnimationStyle = style;
            ApplyCombatAnimationProfile(selectedProfile);
        }

        public void SetCombatAnimationStyleForWeapon(WeaponType weaponType)
        {
            CombatAnimationStyle style;
            // Weapon types other than the four listed map to Unarmed, which selects the fallback
            // profile.
            switch (weaponType)
            {
                case WeaponType.Sword:
                    style = CombatAnimationStyle.Sword;
                    break;
                case WeaponType.Staff:
                    style = CombatAnimationStyle.Staff;
                    break;
                case WeaponType.Dagger:
                    style = CombatAnimationStyle.Dagger;
                    break;
                case WeaponType.Bow:
                    style = CombatAnimationStyle.Bow;
                    break;
                default:
                    style = CombatAnimationStyle.Unarmed;
                    break;
            }
            SetCombatAnimationStyle(style);
        }

        public int GetAttackVariantCount(bool isCritical)
        {
            // Counts the variants in whichever list is active, so the number follows the profile
            // fallback; a null list counts as 0.
            var attacks = isCritical ? GetActiveCriticalAttackList() : GetActiveNormalAttackList();
            return attacks?.Count ?? 0;
        }

        public bool TryGetAttackData(bool isCritical, int attackIndex, out AnimationAttack attackData)
        {
            // Out-of-range indexes are clamped rather than rejected, so index 4 with three attacks
            // returns the third. The result is false only when the list is empty or the chosen
            // entry is null.
            attackData = null;
            var attacks = isCritical ? GetActiveCriticalAttackList() : GetActiveNormalAttackList();
            if (attacks == null || attacks.Count == 0)
            {
                return false;
            }

            var clampedIndex = ClampAttackIndex(attackIndex, attacks.Count);
            if (clampedIndex < 0)
            {
                return false;
            }

            attackData = attacks[clampedIndex];
            return attackData != null;
        }

        /// <summary>
        /// Plays idle animation with optimization.
        /// </summary>
        public void Idle()
        {
            // A cancelled skill keeps its cast pose, so Idle does nothing until
            // ResumeSkillPresentationForNewAction clears that flag. It also does nothing while
            // IsCast is true or the Animator is already in Idle.
            if (_preserveCancelledSkillVisuals)
            {
                return;
            }
            if (IsInState(IDLE_STATE) || animator.GetBool(IS_CAST))
            {
                return;
            }
            
            SetAnimBool(IS_RUNNING, false);
            // Updating the Animator by zero time makes the IsRunning change take effect this frame
            // rather than at the next Animator update.
            heroController.CtrlAnimState = ControlAnimationState.Idle;
            animator.Update(0f);
        }

        public void Cast()
        {
            // Only stops the run blend; the cast pose itself comes from TriggerSkillAnimation.
            SetAnimBool(IS_RUNNING, false);
        }

        /// <summary>
        /// Plays movement animation with optimization.
        /// </summary>
        public void Move()
        {
            // Clears a cancelled skill's kept IsCast pose before movement is considered.
            ResumeSkillPresentationForNewAction();
            // Movement is ignored during a cast unless ForceMovementAfterSkillCancellation has set
            // the flag.
            if (animator.GetBool(IS_CAST) && !_forceMovementAfterSkillCancellation)
            {
                return;
            }
            
            // Reset Attack trigger to prevent conflict
            if (_isAttacking)
            {
                _isAttacking = false;
                ResetAnimTrigger(ATTACK1_STATE);
                ResetAnimTrigger(ATTACK2_STATE);
                ResetAnimTrigger(CRITICAL_ATTACK_STATE);
                SetAnimFloat(CAST_SPEED_HASH, 1f);
            }

            // With speedTuning, the run animation speed is the move stat divided by 3 and scaled
            // by move.speed; for example, movespd 6 and speed 1.5 give 3. Without speedTuning,
            // move.speed is used as it is.
            float movespd = playerStatus.statusCal.movespd;
            float adjustedSpeed = move.speedTuning
                ? (movespd / 3f * move.speed)
                : move.speed;

            // The forced path consumes the flag and cross-fades straight into Run over 0.15 s
            // instead of waiting for the IsRunning transition.
            if (_forceMovementAfterSkillCancellation)
            {
                _forceMovementAfterSkillCancellation = false;
                SetAnimFloat(MOVE_SPEED_HASH, adjustedSpeed);
                SetAnimBool(IS_RUNNING, true);
                animator.CrossFadeInFixedTime(RUN_STATE,
                    SKILL_CANCEL_TO_MOVE_BLEND_DURATION);
                return;
            }

            // Already running: only the speed is refreshed, and SetAnimFloat drops the write when
            // the value has not changed.
            if (IsInState(RUN_STATE))
            {
                SetAnimFloat(MOVE_SPEED_HASH, adjustedSpeed);
                return;
            }

            SetAnimFloat(MOVE_SPEED_HASH, adjustedSpeed);
            SetAnimBool(IS_RUNNING, true);
        }
        
        public void Reborn()
        {
            // Bumping the request id first stops any death popup that is still waiting out its
            // delay. IsDead is written with ForceAnimBool so it reaches both animators even if the
            // cache already holds false.
            _deathPopupRequestId++;
            WindowsManager?.SetGameplayWindowOpeningBlocked(false);
            ForceAnimBool(IS_DEAD_BOOL, false);
            // Skill and attack bookkeeping is cleared directly rather than through
            // CancelPendingSkillCommand, so the hero's cancelled-skill recovery is not triggered.
            _animationState = null;
            _pendingAnimationState = null;
            _isTransitioning = false;
            _currentCommand = null;
            _executingCommand = null;
            _isSkillAnimating = false;
            _isAttacking = false;
            _preserveCancelledSkillVisuals = false;
            _skillDeadline = 0.0;
            SetAnimBool(IS_CAST, false);
            SetAnimBool(IS_RUNNING, false);
            SetAnimFloat(MOVE_SPEED_HASH, 1f);
            SetAnimFloat(CAST_SPEED_HASH, 1f);
            // On the network path, ResetAnimTrigger resets only the triggers still listed in
            // _armedTriggers.
            ResetAnimTrigger(ATTACK1_STATE);
            ResetAnimTrigger(ATTACK2_STATE);
            ResetAnimTrigger(CRITICAL_ATTACK_STATE);
            ResetAnimTrigger(TAKE_DAMAGE1_STATE);
            ResetAnimTrigger(TAKE_DAMAGE2_STATE);
            ResetAnimTrigger(CAST_TRIGGER);
            ResetAnimTrigger(SKILL01_STATE);
            ResetAnimTrigger(SKILL02_STATE);
            ResetAnimTrigger(DEATH_TRIGGER);
            if (animator != null)
            {
                // Plays Idle from its start and evaluates it at once, so the respawned hero leaves
                // the death pose in the same frame.
                animator.Play(IDLE_STATE, 0, 0f);
                animator.Update(0f);
            }
        }

        /// <summary>
        /// Triggers death animation and handles cleanup.
        /// </summary>
        public void Death()
        {
            // Plays the death state only while IsDead is still false, so repeated calls do not
            // restart it.
            if (!animator.GetBool(IS_DEAD_BOOL))
            {
                PlayDeathAnimationImmediately();
            }
            
            // Only the side where NetworkAnimator reports isController, or a hero with no
            // NetworkAnimator, calls DeadReset and schedules the popup. This happens once per
            // latch, and only when the hero controller is already in the Death state.
            if ((networkAnimator == null || networkAnimator.isController) && !oneCheckDeadReset &&
                heroController.CtrlAnimState == ControlAnimationState.Death)
            {
                oneCheckDeadReset = true;
                heroController.DeadReset();

                // Each request takes a new id, which the delayed task checks before it opens
                // anything.
                _deathPopupRequestId++;
                ShowDeathPopupAfterDelayAsync(_deathPopupRequestId).Forget();
            }
        }

        private async UniTaskVoid ShowDeathPopupAfterDelayAsync(int requestId)
        {
            try
            {
                // Waits three seconds; destroying this GameObject cancels the wait, and the task
                // then ends without opening anything.
                await UniTask.Delay(DEATH_POPUP_DELAY_MS,
                    cancellationToken: this.GetCancellationTokenOnDestroy());
            }
            catch (OperationCanceledException)
            {
                return;
            }

            // Skips the popup when Reborn or a later Death has changed the id, when the controller
            // is gone, or when the hero left the Death state during the wait.
            if (requestId != _deathPopupRequestId ||
                heroController == null ||
                heroController.CtrlAnimState != ControlAnimationState.Death)
            {
                return;
            }

            // The popup may open even while gameplay windows are blocked, and it receives
            // heroController.Reborn as its callback.
            WindowsManager.Open<Assets.Script.UI.Popups.PopupDeadWindow>(allowWhenGameplayBlocked: true)
                .Init(heroController.Reborn);
        }

        // ========== ATTACK METHODS ==========
        /// <summary>
        /// Plays attack animation and schedules damage application.
        /// </summary>
        public void Attack()
        {
            // Trace lines are written only for player targets. The _isAttacking guard stops a
            // second call from restarting an attack in progress, the permission checks run before
            // any state changes, and _isAttacking is set only once attack data exists.
            ResumeSkillPresentationForNewAction();
            if (heroController?.target?.HeroIdentity != null)
                PvpClientTrace.Write(PvpClientTraceStage.Animation, playerStatus?.HeroIdentity,
                    heroController.target.HeroIdentity, _isAttacking ? "already_attacking" : "attack_enter",
                    heroController.IsCtrlModeEnabled);
            if (_isAttacking) return;
            if (heroController == null || !heroController.CanStartAutoAttack())
                return;
            if (heroController.target?.HeroIdentity != null && !heroController.CanStartPvpAttack())
            {
                PvpClientTrace.Write(PvpClientTraceStage.AnimationBlocked, playerStatus?.HeroIdentity,
                    heroController.target.HeroIdentity, "peace_zone_blocked",
                    heroController.IsCtrlModeEnabled);
                return;
            }
            var resolvedNormalAttacks = GetActiveNormalAttackList();
            if (resolvedNormalAttacks == null || resolvedNormalAttacks.Count == 0)
            {
                if (heroController.target?.HeroIdentity != null)
                {
                    PvpClientTrace.Write(PvpClientTraceStage.AnimationBlocked, playerStatus?.HeroIdentity,
                        heroController.target.HeroIdentity, "attack_data_empty", heroController.IsCtrlModeEnabled);
                }
                return;
            }

            _isAttacking = true;
            // The hero's typeAttack is clamped to the active list and stored, so ApplyAttackDamage
            // reads the same entry later; with two variants, typeAttack 3 becomes 1.
            _typeAttack = ClampAttackIndex(heroController.typeAttack, resolvedNormalAttacks.Count);
            var currentAttackData = resolvedNormalAttacks[_typeAttack];
            // The network reservation is requested when the animation starts, before the trigger
            // fires.
            TryReserveAutoAttackAtAnimationStart();
            // Speeds up or slows down the attack clip so it fits attackTimer at the current attack
            // speed.
            ApplyScaledAnimationSpeed(currentAttackData.animation, currentAttackData.attackTimer);

            // Only indexes 0 and 1 have their own trigger; any other index fires Attack1, which
            // plays whatever clip the profile placed in that slot.
            var state = _typeAttack switch
            {
                0 => ATTACK1_STATE,
                1 => ATTACK2_STATE,
                _ => ATTACK1_STATE
            };

            SetAnimTrigger(state);
        }

        private void ApplyAttackDamage()
        {
            // Resolves the hit for the attack that Attack started. On copies that are not the
            // controller, or when a component is missing, this only clears _isAttacking, so damage
            // is worked out on the controlling side only.
            if (networkAnimator == null ||
                !networkAnimator.isController ||
                heroController == null ||
                playerStatus == null)
            {
                _isAttacking = false;
                return;
            }

            // Attack data is looked up again with the stored index; if the active list is now
            // empty, the hero goes back to waiting without dealing damage.
            if (!TryGetAttackData(false, _typeAttack, out var currentAttackData))
            {
                heroController.CtrlAnimState = ControlAnimationState.WaitAttack;
                _isAttacking = false;
                return;
            }

            var target = heroController.target;
            // If the target has vanished or the hero can no longer auto-attack, the target is
            // dropped and the hero returns to Idle.
            if (target?.TargetObject == null || !heroController.CanStartAutoAttack())
            {
                heroController.ClearTargetSelectionVisual();
                heroController.target = null;
                heroController.CtrlAnimState = ControlAnimationState.Idle;
                _isAttacking = false;
                return;
            }

            var enemy = target.EnemyController;
            if (enemy != null)
            {
                // Damage is applied locally only when there is no HeroCombatNetwork or the enemy
                // has no network identity; otherwise no damage is applied here. The amount is atk
                // times multipleDamage, so atk 120 with a multiplier of 1.5 gives 180.
                if (heroCombatNetwork == null || target.EnemyIdentity == null)
                {
                    playerStatus.RegisterCombatResourceUse();
                    enemy.LockTarget(heroController.gameObject);
                    enemy.GetDamage(playerStatus, playerStatus.statusCal.atk * currentAttackData.multipleDamage,
                        playerStatus.statusCal.accuracy,
                        currentAttackData.flichValue, currentAttackData.attackFX, currentAttackData.soundFX, true);
                }
            }
            else if (target.HeroIdentity != null)
            {
                // A player target that fails the attack check sends the hero to Idle; otherwise
                // this path only registers resource use, and only when there is no
                // HeroCombatNetwork.
                if (!heroController.CanAttackPlayerTarget(target.HeroIdentity))
                {
                    heroController.CtrlAnimState = ControlAnimationState.Idle;
                    _isAttacking = false;
                    return;
                }

                if (heroCombatNetwork == null)
                {
                    playerStatus.RegisterCombatResourceUse();
                }
            }

            // Every path through this method ends with _isAttacking false, which lets Attack,
            // CriticalAttack and SetCommand proceed again.
            heroController.CtrlAnimState = ControlAnimationState.WaitAttack;
            _isAttacking = false;
        }

        /// <summary>
        /// Index of the critical attack in progress, written by CriticalAttack and read back by
        /// ApplyCriticalAttackDamage.
        /// </summary>
        private int _typeCriticalAttack = 0;
        /// <summary>
        /// Index of the normal attack in progress, written by Attack and read back by
        /// ApplyAttackDamage.
        /// </summary>
        private int _typeAttack = 0;
        /// <summary>
        /// Set when an attack or skill starts and cleared by its damage or completion step, a
        /// cancel, Move or Reborn; while it is true, new attacks, SetCommand and ActiveSkill are
        /// refused.
        /// </summary>
        private bool _isAttacking;

        /// <summary>
        /// Plays critical attack animation and schedules critical damage application.
        /// </summary>
        public void CriticalAttack()
        {
            // Mirrors Attack but uses the critical list. There is a single critical trigger, so
            // the clamped index only selects the data, and the clip shown is whatever sits in the
            // AttackCritical slot.
            ResumeSkillPresentationForNewAction();
            if (heroController?.target?.HeroIdentity != null)
                PvpClientTrace.Write(PvpClientTraceStage.Animation, playerStatus?.HeroIdentity,
                    heroController.target.HeroIdentity, _isAttacking ? "already_attacking" : "attack_enter",
                    heroController.IsCtrlModeEnabled);
            if (_isAttacking) return;
            if (heroController == null || !heroController.CanStartAutoAttack())
                return;
            if (heroController.target?.HeroIdentity != null && !heroController.CanStartPvpAttack())
            {
                PvpClientTrace.Write(PvpClientTraceStage.AnimationBlocked, playerStatus?.HeroIdentity,
                    heroController.target.HeroIdentity, "peace_zone_blocked",
                    heroController.IsCtrlModeEnabled);
                return;
            }
            var resolvedCriticalAttacks = GetActiveCriticalAttackList();
            if (resolvedCriticalAttacks == null || resolvedCriticalAttacks.Count == 0)
            {
                if (heroController.target?.HeroIdentity != null)
                {
                    PvpClientTrace.Write(PvpClientTraceStage.AnimationBlocked, playerStatus?.HeroIdentity,
                        heroController.target.HeroIdentity, "attack_data_empty", heroController.IsCtrlModeEnabled);
                }
                return;
            }

            _isAttacking = true;
            _typeCriticalAttack = ClampAttackIndex(heroController.typeAttack, resolvedCriticalAttacks.Count);
            var currentAttackData = resolvedCriticalAttacks[_typeCriticalAttack];
            TryReserveAutoAttackAtAnimationStart();
            ApplyScaledAnimationSpeed(currentAttackData.animation, currentAttackData.attackTimer);
            SetAnimTrigger(CRITICAL_ATTACK_STATE);
        }

        /// <summary>
        /// Same flow as ApplyAttackDamage, reading the critical list at _typeCriticalAttack.
        /// </summary>
        private void ApplyCriticalAttackDamage()
        {
            if (networkAnimator == null ||
                !networkAnimator.isController ||
                heroController == null ||
                playerStatus == null)
            {
                _isAttacking = false;
                return;
            }

            if (!TryGetAttackData(true, _typeCriticalAttack, out var critAttackData))
            {
                heroController.CtrlAnimState = ControlAnimationState.WaitAttack;
                _isAttacking = false;
                return;
            }

            var target = heroController.target;
            if (target?.TargetObject == null || !heroController.CanStartAutoAttack())
            {
                heroController.ClearTargetSelectionVisual();
                heroController.target = null;
                heroController.CtrlAnimState = ControlAnimationState.Idle;
                _isAttacking = false;
                return;
            }

            var enemy = target.EnemyController;
            if (enemy != null)
            {
                if (heroCombatNetwork == null || target.EnemyIdentity == null)
                {
                    playerStatus.RegisterCombatResourceUse();
                    enemy.LockTarget(heroController.gameObject);
                    enemy.GetDamage(playerStatus,
                        playerStatus.statusCal.atk * critAttackData.multipleDamage,
                        playerStatus.statusCal.accuracy,
                        critAttackData.flichValue, critAttackData.attackFX, critAttackData.soundFX, true);
                }
            }
            else if (target.HeroIdentity != null)
            {
                if (!heroController.CanAttackPlayerTarget(target.HeroIdentity))
                {
                    heroController.CtrlAnimState = ControlAnimationState.Idle;
                    _isAttacking = false;
                    return;
                }

                if (heroCombatNetwork == null)
                {
                    playerStatus.RegisterCombatResourceUse();
                }
            }

            heroController.CtrlAnimState = ControlAnimationState.WaitAttack;
            _isAttacking = false;
        }

        /// <summary>
        /// Nothing is requested without HeroCombatNetwork or a target; for a player target, a trace
        /// line records the missing component.
        /// </summary>
        private void TryReserveAutoAttackAtAnimationStart()
        {
            var target = heroController?.target;
            if (heroCombatNetwork == null || target == null)
            {
                if (target?.HeroIdentity != null)
                {
                    PvpClientTrace.Write(PvpClientTraceStage.AnimationRequest, playerStatus?.HeroIdentity,
                        target.HeroIdentity, "network_component_missing", heroController.IsCtrlModeEnabled);
                }
                return;
            }

            // Enemy targets with a network identity are reserved unconditionally. Player targets
            // must pass both the target check and the peace-zone check, and the trace records
            // which check stopped the request.
            if (target.EnemyIdentity != null)
            {
                heroCombatNetwork.RequestEnemyAutoAttackStart(target.EnemyIdentity);
                return;
            }

            if (target.HeroIdentity == null)
            {
                return;
            }

            var targetAllowed = heroController.CanAttackPlayerTarget(target.HeroIdentity);
            var peaceAllowed = targetAllowed && heroController.CanStartPvpAttack();
            PvpClientTrace.Write(PvpClientTraceStage.AnimationRequest, playerStatus?.HeroIdentity,
                target.HeroIdentity, !targetAllowed ? "intent_missing" : peaceAllowed ? "calling_network" : "peace_zone_blocked",
                heroController.IsCtrlModeEnabled);
            if (peaceAllowed)
            {
                heroCombatNetwork.RequestPlayerAutoAttackStart(target.HeroIdentity);
            }
        }

        // ========== TAKE ATTACK ==========
        public void TakeAttack()
        {
            // Picks the hit reaction from this hero's own typeAttack; 0 and 1 have their own
            // triggers, and any other value uses TakeDamage1.
            var state = heroController.typeAttack switch
            {
                0 => TAKE_DAMAGE1_STATE,
                1 => TAKE_DAMAGE2_STATE,
                _ => TAKE_DAMAGE1_STATE
            };

            SetAnimTrigger(state);
        }

        /// <summary>
        /// Sets the trigger on the local Animator only, bypassing NetworkAnimator and the trigger
        /// cache; the index mapping matches TakeAttack.
        /// </summary>
        public void PlayReplicatedTakeAttack(int attackIndex)
        {
            if (animator == null)
            {
                return;
            }

            var state = attackIndex switch
            {
                0 => TAKE_DAMAGE1_STATE,
                1 => TAKE_DAMAGE2_STATE,
                _ => TAKE_DAMAGE1_STATE
            };

            animator.SetTrigger(state);
        }

        /// <summary>
        /// Plays the death state from replicated data, without the reset or popup work that Death
        /// does.
        /// </summary>
        public void PlayReplicatedDeath()
        {
            if (animator != null && !animator.GetBool(IS_DEAD_BOOL))
            {
                PlayDeathAnimationImmediately();
            }
        }

        /// <summary>
        /// IsDead is forced on both animators before the Death state is played from its start on
        /// layer 0, so the GetBool checks in Death and PlayReplicatedDeath prevent a replay.
        /// </summary>
        private void PlayDeathAnimationImmediately()
        {
            if (animator == null)
                return;

            ForceAnimBool(IS_DEAD_BOOL, true);
            animator.Play(DEATH_TRIGGER, 0, 0f);
        }

        /// <summary>
        /// Completes on the first frame the given layer reports the state, polling each frame with
        /// no timeout.
        /// </summary>
        private UniTask WaitForAnimation(int state, int layer = 0)
        {
            return UniTask.WaitUntil(() => IsInState(state, layer));
        }

        // ========== SKILL SYSTEM ==========
        private int _skillExecutionId;
        private float _skillDuration;
        private double _skillImpactAt;
        private double _skillDeadline;
        private double _skillVisualEndsAt;
        private bool _preserveCancelledSkillVisuals;
        private bool _isSkillAnimating;
        private const float BASE_ATTACK_SPEED_VALUE = 300f;
        private const float SKILL_COMPLETION_GRACE_SECONDS = 0.5f;
        private const float MAX_SKILL_DURATION_SECONDS = 10f;
        private const float MAX_SUPPORT_SKILL_DURATION_SECONDS = 60f;

        /// <summary>
        /// Calculate actual cast duration based on CastTime
        /// </summary>
        private float GetRealCastDuration(AnimationClip clip, float baseCastTime, bool isConstantCastSpeed)
        {
            // Returns the skill length in seconds. With a positive CastTime and variable speed,
            // the result reduces to CastTime × 300 / atkSpd: a 2 s clip with CastTime 1 and atkSpd
            // 600 gives a scale of 2, realCastTime 2 × 2 / 1 = 4, and a duration of 2 / 4 = 0.5 s.
            // In constant mode CastTime is the duration, and without a clip the result is 0.
            if (clip == null) return 0f;

            // If CastTime <= 0, use original animation length
            if (baseCastTime <= 0)
                return clip.length;

            // Mode 1: Constant Cast Speed - fixed speed regardless of attack speed
            if (isConstantCastSpeed)
            {
                // Duration = CastTime (direct, not multiplied by 100)
                return baseCastTime;
            }

            // Mode 2: Variable Attack Speed (default) - speed scales with attack speed % 
            float playerSpeed = playerStatus.statusCal.atkSpd / BASE_ATTACK_SPEED_VALUE;
            // A zero or negative atkSpd makes realCastTime non-positive, and the clip's own length
            // is then returned instead of dividing by it.
            float realCastTime = clip.length * playerSpeed / baseCastTime;
            
            // If too low or zero speed, use original duration
            if (realCastTime <= 0) return clip.length;
            
            return clip.length / realCastTime;
        }

        private void TriggerSkillAnimation(AnimationClip clip)
        {
            if (clip == null) return;
            
            // Leftover skill triggers are cleared first so a trigger from an earlier skill cannot
            // fire on top of this one.
            ResetAnimTrigger(CAST_TRIGGER);
            ResetAnimTrigger(SKILL01_STATE);
            ResetAnimTrigger(SKILL02_STATE);

            // The animation is chosen by clip name: a clip named Cast turns on the IsCast bool,
            // Skill01 and Skill02 fire their triggers, and any other name is tried as a layer-0
            // state with the same name.
            if (clip.name == "Cast")
            {
                // Set bool to play the new single cast animation
                SetAnimBool(IS_CAST, true);
            }
            else
            {
                var skillTrigger = clip.name switch
                {
                    "Skill01" => SKILL01_STATE,
                    "Skill02" => SKILL02_STATE,
                    _ => 0
                };
                if (skillTrigger == 0)
                {
                    // When no state has that name, no new animation starts.
                    TryPlaySkillAnimationStateByName(clip.name);
                    return;
                }
                SetAnimTrigger(skillTrigger);
            }
        }

        /// <summary>
        /// Checks that layer 0 has the state before cross-fading into it over 0.05 s, so an unknown
        /// name returns false instead of asking the Animator for a missing state.
        /// </summary>
        private bool TryPlaySkillAnimationStateByName(string stateName)
        {
            if (string.IsNullOrWhiteSpace(stateName))
            {
                return false;
            }

            var stateHash = Animator.StringToHash(stateName);
            if (!animator.HasState(0, stateHash))
            {
                return false;
            }

            animator.CrossFadeInFixedTime(stateHash, 0.05f);
            return true;
        }

        /// <summary>
        /// Calculate impact time based on animation clip events.
        /// </summary>
        private static float GetSkillImpactFraction(AnimationClip clip)
        {
            // Uses the first ApplySkillEffect event as the impact point, given as a fraction of
            // the clip length: an event at 0.6 s in a 1.2 s clip gives 0.5. Without such an event,
            // or with a zero-length clip, the impact falls at the end (1).
            foreach (var evt in clip.events)
            {
                if (evt.functionName == "ApplySkillEffect" && clip.length > 0f)
                {
                    return Mathf.Clamp01(evt.time / clip.length);
                }
            }
            return 1f;
        }

        private void ApplySkillEffect()
        {
            // Not used anymore - animation just plays without triggering skill effect
        }

        private void CompleteSkillExecution(int executionId)
        {
            // Ignores a stale id or a command that has already been cleared. Skill state is
            // cleared before the command runs, so it executes at most once even if it throws.
            if (executionId != _skillExecutionId || _executingCommand == null)
            {
                return;
            }

            var command = _executingCommand;
            _executingCommand = null;
            _skillImpactAt = 0d;
            _skillDeadline = 0d;
            _isSkillAnimating = false;
            var completed = false;
            try
            {
                // If PrepareExecute or Execute throws, the finally block treats the skill as
                // cancelled: the cast pose is kept, the hero recovers with the visual time still
                // left, and the exception still reaches the caller.
                command.PrepareExecute();
                command.Execute();
                completed = true;
            }
            finally
            {
                _isAttacking = false;
                if (!completed)
                {
                    _preserveCancelledSkillVisuals = true;
                    heroController?.RecoverCancelledAnimationSkill(
                        (float)Math.Max(0.0, _skillVisualEndsAt - Time.timeAsDouble));
                }
                else if (executionId == _skillExecutionId && _currentCommand == null)
                {
                // When no newer command was accepted in the meantime, the cast pose ends here; a
                // hero still in ActiveSkill then goes back to attacking if allowed, and otherwise
                // idles.
                SetAnimBool(IS_CAST, false);
                SetAnimFloat(CAST_SPEED_HASH, 1f);
                if (heroController != null &&
                    heroController.CtrlAnimState == ControlAnimationState.ActiveSkill)
                {
                    heroController.CtrlAnimState = heroController.CanResumeAutoAttackAfterSkill()
                        ? ControlAnimationState.Attack
                        : ControlAnimationState.Idle;
                }
                }
            }
        }

        /// <summary>
        /// Ends a cancelled skill's kept pose on the next action and does nothing otherwise, so
        /// Move, Attack, CriticalAttack and ActiveSkill can call it every time.
        /// </summary>
        private void ResumeSkillPresentationForNewAction()
        {
            if (!_preserveCancelledSkillVisuals)
            {
                return;
            }
            _preserveCancelledSkillVisuals = false;
            SetAnimBool(IS_CAST, false);
        }

        // ========== UTILITY METHODS ==========

        /// <summary>
        /// Set animation speed based on the clip length and cast time.
        /// </summary>
        private void ApplyScaledAnimationSpeed(AnimationClip clip, float baseCastTime, bool isConstantCastSpeed = false)
        {
            // Without a clip or a positive cast time, CastSpeed goes back to 1 and the clip plays
            // at its own length.
            if (clip == null || baseCastTime <= 0)
            {
                SetAnimFloat(CAST_SPEED_HASH, 1f);
                return;
            }

            // Mode 1: Constant Cast Speed - fixed speed regardless of attack speed
            if (isConstantCastSpeed)
            {
                // Animation speed = clip length / desired cast time
                // This ensures the animation plays at a constant rate regardless of player's attack speed stat
                float speed = clip.length / baseCastTime;
                SetAnimFloat(CAST_SPEED_HASH, speed);
            }
            else
            {
                // Mode 2: Variable Attack Speed (default) - speed scales with attack speed stat
                var playerSpeed = playerStatus.statusCal.atkSpd / BASE_ATTACK_SPEED_VALUE;
                // Variable speed: a 2 s clip with cast time 1 and atkSpd 600 gives 2 × 2 / 1 = 4,
                // so it plays in 0.5 s, which matches GetRealCastDuration; atkSpd 300 with cast
                // time 2 gives a speed of 1.
                var speed = clip.length * playerSpeed / baseCastTime;
                SetAnimFloat(CAST_SPEED_HASH, speed);
            }
        }

        public bool SetCommand(IAnimationCommand command)
        {
            // Refuses a command with no clip, and refuses any command while another skill is
            // pending or executing or an attack is running.
            if (command?.Clip == null || _currentCommand != null ||
                _executingCommand != null || _isAttacking)
            {
                return false;
            }

            var duration = GetRealCastDuration(command.Clip, command.CastTime,
                command.IsConstantCastSpeed);
            // Refuses durations that are not finite, not positive, or above the limit: 60 s for
            // Support skills and 10 s for all others.
            var maximumDuration = command.SkillCategory == SkillCategory.Support
                ? MAX_SUPPORT_SKILL_DURATION_SECONDS
                : MAX_SKILL_DURATION_SECONDS;
            if (float.IsNaN(duration) || float.IsInfinity(duration) ||
                duration <= 0f || duration > maximumDuration)
            {
                return false;
            }

            // The id wraps from int.MaxValue back to 1 instead of overflowing;
            // CompleteSkillExecution compares against it to ignore stale calls.
            _skillExecutionId = _skillExecutionId == int.MaxValue
                ? 1 : _skillExecutionId + 1;
            _skillDuration = duration;
            _skillVisualEndsAt = Time.timeAsDouble + duration;
            // Impact stays at infinity until ActiveSkill sets it, so TickSkillExecution cannot
            // execute a command that has not started. The deadline already allows the duration
            // plus 0.5 s, and a skill not started within that window is cancelled.
            _skillImpactAt = double.PositiveInfinity;
            _skillDeadline = Time.timeAsDouble + duration + SKILL_COMPLETION_GRACE_SECONDS;
            _currentCommand = command;
            return true;
        }

        public void CancelPendingSkillCommand()
        {
            if (_currentCommand == null && _executingCommand == null)
            {
                return;
            }

            // The remaining visual time is read before the state is cleared and is passed to the
            // hero's recovery; the kept-pose flag stops Idle from overriding the cast pose until a
            // new action starts.
            var remainingSeconds = (float)Math.Max(0.0,
                _skillVisualEndsAt - Time.timeAsDouble);
            _currentCommand = null;
            _executingCommand = null;
            _skillImpactAt = 0d;
            _skillDeadline = 0d;
            _isSkillAnimating = false;
            _isAttacking = false;
            _preserveCancelledSkillVisuals = true;
            heroController?.RecoverCancelledAnimationSkill(remainingSeconds);
        }

        /// <summary>
        /// Finishes the controller-local cast portion after controllership changes. The
        /// skill effect itself remains owned by the server command and continues normally.
        /// </summary>
        internal void EndCancelledCastPresentation()
        {
            _preserveCancelledSkillVisuals = false;
            SetAnimBool(IS_CAST, false);
            SetAnimFloat(CAST_SPEED_HASH, 1f);
        }

        public void ForceMovementAfterSkillCancellation()
        {
            _forceMovementAfterSkillCancellation = true;
        }

        public bool TryGetSkillRemainingProgress(out float progress)
        {
            progress = 0f;
            // Reports progress only while a skill is pending or executing and the hero is in Cast
            // or ActiveSkill.
            if (!isActiveAndEnabled ||
                (_currentCommand == null && _executingCommand == null) ||
                heroController == null ||
                (heroController.CtrlAnimState != ControlAnimationState.Cast &&
                 heroController.CtrlAnimState != ControlAnimationState.ActiveSkill))
            {
                return false;
            }

            var elapsed = Time.timeAsDouble;
            // Before ActiveSkill the value counts down the whole duration; afterwards it counts
            // down to the impact time. Example: a 2 s duration with impact fraction 0.5 gives a 1
            // s span, so 0.25 s after the start the progress is 0.75. A zero span, as with an
            // impact event at time 0, returns false.
            var endsAt = _executingCommand == null ? _skillVisualEndsAt : _skillImpactAt;
            var startsAt = _skillVisualEndsAt - _skillDuration;
            var fullDuration = endsAt - startsAt;
            if (fullDuration <= 0d || elapsed >= _skillDeadline)
            {
                return false;
            }

            progress = Mathf.Clamp01((float)((endsAt - elapsed) / fullDuration));
            return true;
        }

        public void UpdateSkillExecution()
        {
            // Impact execution and deadline cancellation happen only when this is called.
            TickSkillExecution(Time.timeAsDouble);
        }

        private void TickSkillExecution(double now)
        {
            if (_currentCommand == null && _executingCommand == null)
            {
                return;
            }

            // Because && binds tighter than ||, this cancels when the deadline has passed, or when
            // a non-null hero controller is in neither Cast nor ActiveSkill; a null controller
            // skips only the state check.
            if (heroController != null &&
                heroController.CtrlAnimState != ControlAnimationState.Cast &&
                heroController.CtrlAnimState != ControlAnimationState.ActiveSkill ||
                now >= _skillDeadline)
            {
                CancelPendingSkillCommand();
                return;
            }

            // Before ActiveSkill, _skillImpactAt is infinite, so this branch cannot fire for a
            // command that is only pending.
            if (_executingCommand != null && now >= _skillImpactAt)
            {
                CompleteSkillExecution(_skillExecutionId);
            }
        }

        public void ActiveSkill()
        {
            // Moves the pending command to executing and re-times everything from now, since time
            // may have passed since SetCommand. The impact time is the duration times the clip's
            // impact fraction, so 2 s and 0.5 put the impact 1 s after the start.
            if (_isAttacking || _currentCommand == null)
            {
                return;
            }

            ResumeSkillPresentationForNewAction();
            _isAttacking = true;
            _isSkillAnimating = true;
            _executingCommand = _currentCommand;
            _currentCommand = null;
            var impactFraction = GetSkillImpactFraction(_executingCommand.Clip);
            _skillImpactAt = Time.timeAsDouble + _skillDuration * impactFraction;
            _skillDeadline = Time.timeAsDouble + _skillDuration +
                             SKILL_COMPLETION_GRACE_SECONDS;
            _skillVisualEndsAt = Time.timeAsDouble + _skillDuration;
            SetAnimBool(IS_RUNNING, false);

            // Apply speed scaling
            ApplyScaledAnimationSpeed(_executingCommand.Clip, _executingCommand.CastTime, _executingCommand.IsConstantCastSpeed);
            TriggerSkillAnimation(_executingCommand.Clip);
        }

        // ========== NETWORK ANIMATOR METHODS ==========
        private bool UseNetworkAnimator => networkAnimator != null && 
                                   networkAnimator.enabled && 
                                   networkAnimator.isSpawned;

        /// <summary>
        /// Sets boolean parameter, using NetworkAnimator if available for network sync.
        /// </summary>
        /// <param name="hash">Animator parameter hash.</param>
        /// <param name="value">Boolean value to set.</param>
        private void SetAnimBool(int hash, bool value)
        {
            // The network path is used only while NetworkAnimator is enabled and spawned; on that
            // path a value equal to the last one sent is dropped, while local writes always go
            // through.
            if (UseNetworkAnimator)
            {
                if (_sentBoolValues.TryGetValue(hash, out var currentValue) && currentValue == value)
                {
                    return;
                }
                _sentBoolValues[hash] = value;
                networkAnimator.SetBool(hash, value);
            }
            else
            {
                animator.SetBool(hash, value);
            }
        }

        /// <summary>
        /// Writes past the cache to NetworkAnimator when it is usable and to the local Animator,
        /// and records the value so later SetAnimBool calls compare against it.
        /// </summary>
        private void ForceAnimBool(int hash, bool value)
        {
            _sentBoolValues[hash] = value;
            if (UseNetworkAnimator)
            {
                networkAnimator.SetBool(hash, value);
            }

            if (animator != null)
            {
                animator.SetBool(hash, value);
            }
        }

        private void SetAnimFloat(int hash, float value)
        {
            if (UseNetworkAnimator)
            {
                // A value equal within Mathf.Approximately counts as unchanged and is not sent.
                if (_sentFloatValues.TryGetValue(hash, out var currentValue) && Mathf.Approximately(currentValue, value))
                {
                    return;
                }
                _sentFloatValues[hash] = value;
                networkAnimator.SetFloat(hash, value);
            }
            else
            {
                animator.SetFloat(hash, value);
            }
        }
        private void SetAnimTrigger(int hash)
        {
            if (UseNetworkAnimator)
            {
                // The trigger is recorded when set, so a later ResetAnimTrigger knows a reset
                // needs sending.
                _armedTriggers.Add(hash);
                networkAnimator.SetTrigger(hash);
            }
            else
            {
                animator.SetTrigger(hash);
            }
        }

        private void ResetAnimTrigger(int hash)
        {
            if (UseNetworkAnimator)
            {
                // A trigger not set on this path since its last reset is skipped, so no reset is
                // sent for it; local resets always go through.
                if (!_armedTriggers.Remove(hash))
                {
                    return;
                }
                networkAnimator.ResetTrigger(hash);
            }
            else
            {
                animator.ResetTrigger(hash);
            }
        }
    }
}
