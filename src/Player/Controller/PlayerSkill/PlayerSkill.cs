/*
 * Runs a hero's skills at runtime. At Start it builds the per-category skill lists from serialized
 * references and database entries, clamps support skill data, and folds passive skill bonuses into
 * the player's status. A cast enters through CastSkill, which queues an animation command, runs
 * the init phase (item check, mana, target lock, cast effect) and switches the controller to the
 * active state. SetSkillEffect, called after the cast, applies the impact: attack skills become
 * requests on the combat network, and support skills resolve a target from the controller's
 * current or last target and go through the skill effect network or apply locally. Fields such as
 * canCast, _setupSkillTimer, oneShotResetTarget, _lockTargetAtCast and the approved enemy
 * execution ids carry state from init to impact, and CancelCurrentSkillExecution and CastBreak
 * reset them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Client.VContainer;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Game.Controller;
using Game.Slot;
using Game.Slot.Enum;
using Game.Skill;
using Game.Skill.Enum;
using Game.StatusEffects;
using Menu;
using Player.Controller.PlayerAnimation;
using Player.Controller.PlayerAnimation.Command;
using Player.Controller.HeroController;
using SaveData.DataStorage;
using Server;
using Sound;
using UI.Popups;
using UnityEngine;
using UnityEngine.AI;
using VContainer;
using Object = UnityEngine.Object;

namespace Player.Controller.PlayerSkill
{
    public class PlayerSkill : MonoHelper
    {
        /// <summary>
        /// Runtime skill instances per category, refilled by BuildRuntimeSkillLists. A position in
        /// these lists is the indexSkill value that casting, impact and network FX methods take, so
        /// rebuilding a list can change which skill an index means.
        /// </summary>
        public List<ActiveSkillAttack> activeSkillAttack = new();
        public List<CommandSkill> commandSkill = new();
        public List<PassiveSkill> passiveSkill = new();
        public List<ActiveSkillSupport> activeSkillSupport = new();
        /// <summary>
        /// Flat cache of passive, attack, support and command skills, in that order. Only
        /// RebuildAllSkillCache fills it, so FindSkill(int) sees list changes only after that runs.
        /// </summary>
        public List<Game.Skill.Skill> allSkill = new();
        /// <summary>
        /// Target captured by InitLockTargetSkill, so the impact uses what was selected at cast
        /// time even if the controller's target changes meanwhile. It is cleared on impact and on
        /// cancel.
        /// </summary>
        private Target _lockTargetAtCast;
        /// <summary>
        /// Non-zero while a server-approved enemy skill execution is pending. In that state
        /// InitActiveSkill skips the mana check, lock-target init spends no mana, and the
        /// single-target impact asks for the reserved impact instead of sending a new request.
        /// </summary>
        private int _approvedEnemySkillExecutionId;
        /// <summary>
        /// Request id paired with the execution id. CancelCurrentSkillExecution cancels the network
        /// intent only when both ids are positive.
        /// </summary>
        private int _approvedEnemySkillRequestId;
        /// <summary>
        /// Magic circle already handed to a delayed destroy, so that repeated cancels do not
        /// schedule the same object again.
        /// </summary>
        private GameObject _scheduledMagicCircleCleanup;

        /// <summary>
        /// Skill ids set per category in the inspector. BuildRuntimeSkillLists turns each entry
        /// with skillID &gt; 0 into a runtime skill through the PlayerSkillData factories.
        /// </summary>
        [SerializeField] private List<PlayerSkillReference> _activeSkillReferences = new();
        [SerializeField] private List<PlayerSkillReference> _supportSkillReferences = new();
        [SerializeField] private List<PlayerSkillReference> _passiveSkillReferences = new();
        [SerializeField] private List<PlayerSkillReference> _commandSkillReferences = new();
        /// <summary>
        /// When true, database skills that need no learning are merged into the passive, attack and
        /// support lists after the referenced ones.
        /// </summary>
        [SerializeField] private bool _includeDatabaseUtilitySkills = true;

        [SerializeField] private TextDamageSpawner _textDamage;
        [SerializeField] private HeroSkillEffectNetwork _heroSkillEffectNetwork;
        [SerializeField] private HeroCombatNetwork _heroCombatNetwork;
        [SerializeField] private HeroWeaponSync _heroWeaponSync;
        /// <summary>
        /// Passive bonus currently added into the player's statusAdd. It is kept apart so it can be
        /// subtracted exactly before the passives are recomputed.
        /// </summary>
        private readonly SubAttribute _passiveStatusAdd = new();


        /// <summary>
        /// Set by the init phase when the cast may go on. CastSkill reads it right after init to
        /// choose between finishing the cast and cancelling it.
        /// </summary>
        [HideInInspector] public bool canCast;
        /// <summary>
        /// Set once a lock-target or free-target skill has been initialized. While it is true those
        /// inits return at once; SetSkillEffect and CancelCurrentSkillExecution clear it.
        /// </summary>
        [HideInInspector] public bool oneShotResetTarget;
        [HideInInspector] public int sizeActiveAttack;
        [HideInInspector] public int sizeActiveSupport;
        [HideInInspector] public int sizePassiveSkill;
        [HideInInspector] public List<bool> showActiveAttackSize = new();
        [HideInInspector] public List<bool> showActiveSupportSize = new();
        [HideInInspector] public List<bool> showPassiveSize = new();
        [HideInInspector] public bool foldoutActive;
        [HideInInspector] public bool foldoutSupport;
        [HideInInspector] public bool foldoutPassive;

        /// <summary>
        /// Defaults for skills without their own upgrade data. With unlockLevel 10, upgrades unlock
        /// at hero levels 15, 20 and 25 (step 5, three upgrades), so the maximum skill level is 4.
        /// </summary>
        private const int DefaultUpgradeStepLevel = 5;
        private const int DefaultUpgradeLevelsCount = 3;
        /// <summary>
        /// Base of the cost growth, used when the skill's own multiplier is not above 1.
        /// </summary>
        private const float DefaultUpgradeCostMultiplier = 1.5f;
        /// <summary>
        /// Per-level effect step used when the skill's upgradeEffectStep is not positive: 0.5 for
        /// attack skills, 0.15 for every other skill type.
        /// </summary>
        private const float DefaultActiveUpgradeEffectStep = 0.5f;
        private const float DefaultSupportUpgradeEffectStep = 0.15f;

        private AnimationManager _animationManager;
        private HeroController.HeroController _controller;
        private HeroIdentity _heroIdentity;
        /// <summary>
        /// Index last returned by FindSkillIndex. It points into whichever list matched, so on its
        /// own it does not say which category.
        /// </summary>
        private int _currentUseSkill;
        private GameObject _magicCircle;
        private PlayerStatus _playerStatus;
        /// <summary>
        /// Category last found by FindSkillType. A miss leaves the previous value in place.
        /// </summary>
        private SkillCategory typeofSkill;
        /// <summary>
        /// Ctrl mode captured at the start of a support cast. It counts only while
        /// _supportCastCtrlModeSnapshotValid is true.
        /// </summary>
        private bool _supportCastCtrlModeSnapshot;
        private bool _supportCastCtrlModeSnapshotValid;
        /// <summary>
        /// True from a cast's init phase (a positive attack cast time, or any support cast) until
        /// FinishCast or a cancel. While it is true, CastSkill neither queues a new command nor
        /// runs init again.
        /// </summary>
        private bool _setupSkillTimer;
        /// <summary>
        /// Whether auto attack should resume once the pending enemy single-target request resolves
        /// without a kill.
        /// </summary>
        private bool _resumeAutoAttackAfterEnemySkillResolution;
        /// <summary>
        /// Request id that HandleEnemySingleTargetSkillResolved waits for. Resolutions carrying any
        /// other id are ignored.
        /// </summary>
        private int _pendingEnemySkillRequestId;

        [Inject] public BuffProgress BuffProgress { get; set; }
        [Inject] public PlayerSkillData PlayerSkillData { get; set; }
        [Inject] public DataSkill ItemSkillData { get; set; }
        [Inject] public ActionBarProgress ActionBarProgress { get; set; }
        [Inject] public SlotProgress SlotProgress { get; set; }
        [Inject] public ItemData ItemsData { get; set; }

        /// <summary>
        /// Becomes true at the end of Start, once the lists, the support data and the passive
        /// bonuses are ready.
        /// </summary>
        public bool IsInit { get; private set; }
        public event Action<int> OnActiveSkillCastStarted;
        public event Action<int, float> OnActiveSkillCooldownConfirmed;

        public IReadOnlyList<PlayerSkillReference> ActiveSkillReferences => _activeSkillReferences;
        public IReadOnlyList<PlayerSkillReference> SupportSkillReferences => _supportSkillReferences;
        public IReadOnlyList<PlayerSkillReference> PassiveSkillReferences => _passiveSkillReferences;
        public IReadOnlyList<PlayerSkillReference> CommandSkillReferences => _commandSkillReferences;

        /// <summary>
        /// Records an approved enemy skill execution for the next active cast. An id of 0 clears
        /// it.
        /// </summary>
        public void SetApprovedEnemySkillExecution(int executionId, int requestId = 0)
        {
            _approvedEnemySkillExecutionId = executionId;
            _approvedEnemySkillRequestId = requestId;
        }

        /// <summary>
        /// Ids of 0 or below never match, so a cleared state is never current.
        /// </summary>
        internal bool IsApprovedEnemySkillExecutionCurrent(int executionId)
        {
            return executionId > 0 && _approvedEnemySkillExecutionId == executionId;
        }

        /// <summary>
        /// Clears every piece of pending cast state. The network intent is cancelled before the ids
        /// are zeroed, because the check reads them. The magic circle is destroyed after
        /// visualTailSeconds, clamped to 0–60 s, so the cast visual can linger briefly; a value of
        /// 2.5 keeps it for 2.5 s.
        /// </summary>
        public void CancelCurrentSkillExecution(float visualTailSeconds = 0f)
        {
            if (_approvedEnemySkillExecutionId > 0 && _approvedEnemySkillRequestId > 0)
                _heroCombatNetwork?.CancelEnemySkillIntent(_approvedEnemySkillRequestId);
            _approvedEnemySkillExecutionId = 0;
            _approvedEnemySkillRequestId = 0;
            _lockTargetAtCast = null;
            oneShotResetTarget = false;
            _setupSkillTimer = false;
            canCast = false;
            ClearSupportCastCtrlModeSnapshot();
            // Skips a second delayed destroy of the same circle. The field still holds the object,
            // and Unity's null check becomes true once it is gone.
            if (_magicCircle != null && _magicCircle != _scheduledMagicCircleCleanup)
            {
                _scheduledMagicCircleCleanup = _magicCircle;
                global::PurrNet.UnityProxy.Destroy(
                    _magicCircle,
                    Mathf.Clamp(visualTailSeconds, 0f, 60f));
            }
        }

        /// <summary>
        /// Ids 5001 and 5002 are the ones treated as escape scrolls. HandleMainSkill teleports for
        /// them, and TryGetTeleportCastProgress reports cast progress only for them.
        /// </summary>
        internal static bool IsEscapeScroll(int skillId)
        {
            return skillId is 5001 or 5002;
        }

        /// <summary>
        /// Reports remaining cast progress only for an escape scroll cast by the local owner. It
        /// returns false, with progress left at 0, when the component is disabled, a component is
        /// missing, the hero is a spawned non-owner, or the controller's cast id is another skill.
        /// </summary>
        public bool TryGetTeleportCastProgress(out float progress)
        {
            progress = 0f;
            if (!isActiveAndEnabled || _controller == null || _animationManager == null ||
                (_heroIdentity != null && _heroIdentity.isSpawned && !_heroIdentity.isOwner) ||
                !IsEscapeScroll(_controller.castid)) return false;
            return _animationManager.TryGetSkillRemainingProgress(out progress);
        }

        /// <summary>
        /// Passes a cooldown confirmed elsewhere on to OnActiveSkillCooldownConfirmed listeners.
        /// </summary>
        public void ConfirmActiveSkillCooldown(int skillId, float remainingSeconds)
        {
            OnActiveSkillCooldownConfirmed?.Invoke(skillId, remainingSeconds);
        }

        /// <summary>
        /// Caches sibling components. The three serialized network references are overwritten with
        /// whatever GetComponent finds on this object, null included.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            _controller = GetComponent<HeroController.HeroController>();
            _playerStatus = GetComponent<PlayerStatus>();
            _animationManager = GetComponent<AnimationManager>();
            _heroIdentity = GetComponent<HeroIdentity>();
            _heroSkillEffectNetwork = GetComponent<HeroSkillEffectNetwork>();
            _heroCombatNetwork = GetComponent<HeroCombatNetwork>();
            _heroWeaponSync = GetComponent<HeroWeaponSync>();
        }

        /// <summary>
        /// The order matters. The databases are registered before building; the lists are built and
        /// support data clamped before UpdatePassiveStatus reads passiveSkill; and the cache is
        /// built from the final lists. IsInit is set only after all of this has run.
        /// </summary>
        private void Start()
        {
            E.ChangePlayerStatus += ChangeSpeedCast;
            E.LoadPlayerStatus += UpdatePassiveStatus;
            E.PutEquipItem += UpdatePassiveStatus;
            E.RemoteEquipItem += UpdatePassiveStatus;
            StatusEffectSkillResolver.RegisterSkillDatabases(PlayerSkillData, ItemSkillData);
            BuildRuntimeSkillLists();
            NormalizeSupportSkillRuntimeData();
            UpdatePassiveStatus();
            RebuildAllSkillCache();
            if (_heroCombatNetwork != null) _heroCombatNetwork.EnemySingleTargetSkillResolved += HandleEnemySingleTargetSkillResolved;
            IsInit = true;
        }

        /// <summary>
        /// Refills all four runtime lists from scratch. Referenced skills go in first, so the
        /// database additions that follow skip ids already present. Without PlayerSkillData the
        /// lists are left untouched.
        /// </summary>
        private void BuildRuntimeSkillLists()
        {
            if (PlayerSkillData == null) return;

            // A serialized list can arrive null, and Clear below would throw on it.
            commandSkill ??= new List<CommandSkill>();

            passiveSkill.Clear();
            activeSkillAttack.Clear();
            activeSkillSupport.Clear();
            commandSkill.Clear();

            if (!HasSkillReferences())
                Debug.LogWarning("PlayerSkill: no Player_Skill references configured. Runtime class skills will be empty.", this);

            AddReferencedSkills(_passiveSkillReferences, passiveSkill, PlayerSkillData.TryCreatePassiveSkill);
            AddReferencedSkills(_activeSkillReferences, activeSkillAttack, PlayerSkillData.TryCreateActiveSkill);
            AddReferencedSkills(_supportSkillReferences, activeSkillSupport, PlayerSkillData.TryCreateSupportSkill);
            AddReferencedSkills(_commandSkillReferences, commandSkill, PlayerSkillData.TryCreateCommandSkill);

            // Database utility skills are optional. Database command skills are always merged.
            if (_includeDatabaseUtilitySkills) AddDatabaseUtilitySkills();
            AddDatabaseCommandSkills();
        }

        private bool HasSkillReferences()
        {
            return HasEntries(_activeSkillReferences) ||
                   HasEntries(_supportSkillReferences) ||
                   HasEntries(_passiveSkillReferences) ||
                   HasEntries(_commandSkillReferences);
        }

        private static bool HasEntries(List<PlayerSkillReference> references)
        {
            // A list counts only when it holds at least one non-null entry with a positive id.
            return references != null && references.Exists(reference => reference != null && reference.skillID > 0);
        }

        /// <summary>
        /// Matches the PlayerSkillData TryCreate* methods, so that one loop can fill any category.
        /// </summary>
        private delegate bool CreateSkillDelegate<TSkill>(int skillId, PlayerSkillReference reference,
            out TSkill skill) where TSkill : Game.Skill.Skill;

        /// <summary>
        /// Adds one runtime skill per valid reference, in list order. Null entries and ids of 0 or
        /// below are skipped silently; ids the factory rejects are skipped with a warning.
        /// Duplicate ids in one reference list are not filtered here.
        /// </summary>
        private static void AddReferencedSkills<TSkill>(
            List<PlayerSkillReference> references,
            List<TSkill> target,
            CreateSkillDelegate<TSkill> createSkill) where TSkill : Game.Skill.Skill
        {
            if (references == null) return;

            for (var i = 0; i < references.Count; i++)
            {
                var reference = references[i];
                if (reference == null || reference.skillID <= 0) continue;
                if (!createSkill(reference.skillID, reference, out var skill) || skill == null)
                {
                    Debug.LogWarning(
                        $"PlayerSkill: skill id {reference.skillID} ({reference.skillName}) is missing in Player_Skill.");
                    continue;
                }

                target.Add(skill);
            }
        }

        /// <summary>
        /// Merges the database's attack, passive and support skills that need no learning and whose
        /// ids are not already in the runtime list, building each entry through the database's
        /// Create*Copy factory.
        /// </summary>
        private void AddDatabaseUtilitySkills()
        {
            if (ItemSkillData == null) return;

            for (var i = 0; i < ItemSkillData.passiveSkill.Count; i++)
            {
                var source = ItemSkillData.passiveSkill[i];
                // Skills that must be learned come only from the reference lists, never from this
                // merge.
                if (source == null || source.isNeedLearn || ContainsSkill(passiveSkill, source.skillID)) continue;
                var copy = ItemSkillData.CreatePassiveSkillCopy(source);
                if (copy != null) passiveSkill.Add(copy);
            }

            for (var i = 0; i < ItemSkillData.activeSkillAttack.Count; i++)
            {
                var source = ItemSkillData.activeSkillAttack[i];
                if (source == null || source.isNeedLearn || ContainsSkill(activeSkillAttack, source.skillID)) continue;
                var copy = ItemSkillData.CreateActiveSkillCopy(source);
                if (copy != null) activeSkillAttack.Add(copy);
            }

            for (var i = 0; i < ItemSkillData.activeSkillSupport.Count; i++)
            {
                var source = ItemSkillData.activeSkillSupport[i];
                if (source == null || source.isNeedLearn || ContainsSkill(activeSkillSupport, source.skillID)) continue;
                var copy = ItemSkillData.CreateSupportSkillCopy(source);
                if (copy != null) activeSkillSupport.Add(copy);
            }
        }

        /// <summary>
        /// Merges every database command skill whose id is missing from the list; unlike the
        /// utility merge, isNeedLearn is not checked here.
        /// </summary>
        private void AddDatabaseCommandSkills()
        {
            if (PlayerSkillData == null || PlayerSkillData.commandSkill == null) return;

            commandSkill ??= new List<CommandSkill>();

            for (var i = 0; i < PlayerSkillData.commandSkill.Count; i++)
            {
                var source = PlayerSkillData.commandSkill[i];
                if (source == null || ContainsSkill(commandSkill, source.skillID)) continue;
                var copy = PlayerSkillData.CreateCommandSkillCopy(source);
                if (copy != null) commandSkill.Add(copy);
            }
        }

        /// <summary>
        /// Linear search by id that ignores null entries.
        /// </summary>
        private static bool ContainsSkill<TSkill>(List<TSkill> skills, int skillId) where TSkill : Game.Skill.Skill
        {
            for (var i = 0; i < skills.Count; i++)
                if (skills[i] != null && skills[i].skillID == skillId) return true;

            return false;
        }

        /// <summary>
        /// Must run after every list rebuild, or FindSkill(int) keeps returning skills from the
        /// previous lists.
        /// </summary>
        private void RebuildAllSkillCache()
        {
            allSkill.Clear();
            for (var i = 0; i < passiveSkill.Count; i++) allSkill.Add(passiveSkill[i]);
            for (var i = 0; i < activeSkillAttack.Count; i++) allSkill.Add(activeSkillAttack[i]);
            for (var i = 0; i < activeSkillSupport.Count; i++) allSkill.Add(activeSkillSupport[i]);
            if (commandSkill != null)
                for (var i = 0; i < commandSkill.Count; i++)
                    allSkill.Add(commandSkill[i]);
        }

        /// <summary>
        /// Scales each attack skill's cast time and animation speed by the ratio of status to
        /// statusCal attack speed. It always starts from the First values, so repeated calls do not
        /// compound. Example: 1.2 over 1.0 gives diff 1.2, so castTimeFirst 2 becomes 2.4 and
        /// speedAnimationFirst 1 becomes about 0.83.
        /// </summary>
        private void ChangeSpeedCast()
        {
            var diff = _playerStatus.status.atkSpd / _playerStatus.statusCal.atkSpd;
            foreach (var skill in activeSkillAttack)
            {
                skill.castTime = skill.castTimeFirst * diff;
                skill.speedAnimation = skill.speedAnimationFirst / diff;
            }
        }

        /// <summary>
        /// Entry point for casting a skill by category and list index. With no setup timer running,
        /// it builds and queues an animation command and, only if that is accepted, runs the init
        /// phase. The cast then finishes only when canCast is true and a command was queued now or
        /// by an earlier call; otherwise this component and the controller are reset to idle with
        /// no cast id or range.
        /// </summary>
        public void CastSkill(SkillCategory skillType, int indexSkill)
        {
            var queuedNow = _setupSkillTimer;
            // Used only for logs and the cast-started event. It stays 0 for other categories and
            // for an out-of-range index.
            var skillId = skillType == SkillCategory.Active && indexSkill >= 0 && indexSkill < activeSkillAttack.Count
                ? activeSkillAttack[indexSkill].skillID
                : 0;
            if (!_setupSkillTimer)
            {
                var command = SetCurrentSkillAnimation(skillType, indexSkill);
                if (command != null && _animationManager.SetCommand(command))
                {
                    Debug.Log($"[SKILL_TRACE] stage=command.queued category={skillType} skillId={skillId} index={indexSkill} state={_controller.CtrlAnimState}", this);
                    // Init runs only after the command is accepted, so mana is never spent on a
                    // cast the animation manager refused.
                    HandleInitPhase(skillType, indexSkill);
                    queuedNow = true;
                }
                else
                {
                    Debug.Log($"[SKILL_TRACE] stage=command.rejected category={skillType} skillId={skillId} index={indexSkill} reason=animation_busy state={_controller.CtrlAnimState}", this);
                    canCast = false;
                }
            }

            // Covers a failed init (missing item, too little mana, no target) as well as a refused
            // command; both need the same full reset.
            if (!canCast || !queuedNow)
            {
                CancelCurrentSkillExecution();
                Debug.Log($"[SKILL_TRACE] stage=cast.cancelled category={skillType} skillId={skillId} canCast={canCast} hasCommand={queuedNow} state={_controller.CtrlAnimState}", this);
                _animationManager.CancelPendingSkillCommand();
                _controller.ResetOldCast();
                _controller.castid = 0;
                _controller.SkillRange = 0f;
                _controller.CtrlAnimState = ControlAnimationState.Idle;
                ClearSupportCastCtrlModeSnapshot();
                return;
            }

            // Tells the server that the approved execution has started, before FinishCast moves
            // the controller into the active state.
            if (skillType == SkillCategory.Active &&
                _approvedEnemySkillExecutionId > 0)
                _heroCombatNetwork?.ConfirmEnemySkillStarted(_approvedEnemySkillExecutionId);
            FinishCast(skillType, indexSkill);
            if (skillType == SkillCategory.Active)
                OnActiveSkillCastStarted?.Invoke(skillId);
            Debug.Log($"[SKILL_TRACE] stage=cast.active category={skillType} skillId={skillId} state={_controller.CtrlAnimState}", this);
        }

        /// <summary>
        /// Hard interruption. On top of the shared cancel it destroys the magic circle without the
        /// tail delay, drops the pending animation command and clears the controller's target along
        /// with its selection visual.
        /// </summary>
        public void CastBreak()
        {
            CancelCurrentSkillExecution();
            if (_magicCircle != null)
                Destroy(_magicCircle);
            _animationManager.CancelPendingSkillCommand();
            _controller.ClearTargetSelectionVisual();
            _controller.target = null;
            ClearSupportCastCtrlModeSnapshot();
            _setupSkillTimer = false;
            canCast = false;
        }

        public void CastBreakForMovement()
        {
            CastBreak();
            _animationManager.ForceMovementAfterSkillCancellation();
        }

        /// <summary>
        /// Resets casting after a respawn. The pending enemy skill intent responses are reset
        /// first, then the cast is broken and every attack and support cast timer is zeroed.
        /// </summary>
        public void ResetAfterReborn(bool resetLocalCooldowns)
        {
            _heroCombatNetwork?.ResetLocalEnemySkillIntentResponses();
            CastBreak();

            oneShotResetTarget = false;
            _currentUseSkill = 0;
            typeofSkill = SkillCategory.None;
            ClearSupportCastCtrlModeSnapshot();

            for (var i = 0; i < activeSkillAttack.Count; i++)
            {
                if (activeSkillAttack[i] == null) continue;
                activeSkillAttack[i].castTimer = 0;
            }

            for (var i = 0; i < activeSkillSupport.Count; i++)
            {
                if (activeSkillSupport[i] == null) continue;
                activeSkillSupport[i].castTimer = 0;
            }

            // Action bar cooldowns, their confirmations and the combat state reset event are
            // handled only when resetLocalCooldowns is true and the delay list exists.
            if (!resetLocalCooldowns || ActionBarProgress?.skillDelay == null)
                return;

            for (var i = 0; i < ActionBarProgress.skillDelay.Count; i++)
            {
                var cooldown = ActionBarProgress.skillDelay[i];
                if (cooldown == null) continue;
                cooldown.skillId = 0;
                cooldown.time = 0;
                cooldown.ClearCooldownConfirmation();
            }

            E?.OnPlayerCombatStateReset();
        }

        /// <summary>
        /// Checks the item requirement and mana, then branches on how the skill picks its target.
        /// An unknown SkillTypeUsed throws.
        /// </summary>
        private void InitActiveSkill(int indexSkill)
        {
            var skill = activeSkillAttack[indexSkill];
            if (RejectSkillIfItemRequirementFailed(skill)) return;

            // An approved enemy execution skips the mana check, because the server has already
            // accepted the cast.
            if (_approvedEnemySkillExecutionId == 0 &&
                _playerStatus.statusCal.mp < skill.mpUse)
            {
                canCast = false;
                return;
            }

            switch (skill.SkillTypeUsed)
            {
                case SkillTypeUsed.Instance:
                    InitInstanceSkill(skill, indexSkill);
                    break;

                case SkillTypeUsed.LockTarget:
                    InitLockTargetSkill(skill);
                    break;

                case SkillTypeUsed.FreeTarget:
                    InitFreeTargetSkill(skill);
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Resets the controller's cast state, spends the mana and allows the cast at once. A
        /// positive cast time also starts the cast effect and the setup timer and zeroes the
        /// skill's cast timer.
        /// </summary>
        private void InitInstanceSkill(ActiveSkillAttack skill, int indexSkill)
        {
            _controller.ResetBeforeCast();
            _controller.ResetOldCast();

            _playerStatus.statusCal.mp -= skill.mpUse;
            if (skill.mpUse > 0) _playerStatus.RegisterCombatResourceUse();
            E.OnChangePlayerStatus();
            canCast = true;

            if (skill.castTime > 0)
            {
                StartActiveCastEffect(skill.soundFxCast, skill.castFX);
                _setupSkillTimer = true;
                skill.castTimer = 0;
            }

            LogSkillUsed(SkillCategory.Active, indexSkill);
        }

        /// <summary>
        /// Locks the current target, or else the last target, as long as it is valid. Without
        /// either, canCast becomes false and nothing is spent. It then sets the controller's skill
        /// range and cast id and switches the mouse cursor.
        /// </summary>
        private void InitLockTargetSkill(ActiveSkillAttack skill)
        {
            // A lock-target cast that is already initialized is not set up again until the flag is
            // cleared by an impact or a cancel.
            if (oneShotResetTarget)
                return;

            _lockTargetAtCast = _controller.target != null && _controller.target.IsValid
                ? _controller.target
                : _controller.lastTarget != null && _controller.lastTarget.IsValid ? _controller.lastTarget : null;

            if (_lockTargetAtCast == null)
            {
                canCast = false;
                return;
            }

            _controller.ResetBeforeCast();

            _controller.ResetOldCast();
            _controller.UseSkill = true;

            // Mana is spent here only when no approved execution is pending, since that path was
            // already approved by the server.
            if (_approvedEnemySkillExecutionId == 0)
            {
                _playerStatus.statusCal.mp -= skill.mpUse;
                if (skill.mpUse > 0) _playerStatus.RegisterCombatResourceUse();
                E.OnChangePlayerStatus();
            }
            _controller.SkillRange = skill.skillRange;
            _controller.castid = skill.skillID;
            ClientSettings.Instance.SetMouseCursor(2);
            oneShotResetTarget = true;
            canCast = true;
        }

        /// <summary>
        /// Spends mana and marks a free-position cast on the controller, with skill range and cast
        /// id set. The area cursor is resized to skill.skillArea, so the player aims the area that
        /// FreePosSkill will later carry.
        /// </summary>
        private void InitFreeTargetSkill(ActiveSkillAttack skill)
        {
            if (oneShotResetTarget) return;

            _controller.ResetBeforeCast();

            _controller.ResetOldCast();

            _playerStatus.statusCal.mp -= skill.mpUse;
            if (skill.mpUse > 0) _playerStatus.RegisterCombatResourceUse();
            E.OnChangePlayerStatus();

            _controller.UseSkill = true;
            _controller.UseFreeSkill = true;

            _controller.SkillRange = skill.skillRange;
            _controller.castid = skill.skillID;

            ClientSettings.Instance.SetMouseCursor(3);
            // The area cursor object must carry an AreaSkillCursor component, or this call throws.
            ClientSettings.Instance.AreaSkillCursorObj.GetComponent<AreaSkillCursor>()
                .ConvertSizeSkillArea(skill.skillArea);
            oneShotResetTarget = true;
            canCast = true;
        }

        /// <summary>
        /// Plays the cast sound and replaces any previous magic circle with a new one at the hero's
        /// feet, raised 0.01 units and left unparented. With no effect prefab, the old circle is
        /// still removed.
        /// </summary>
        private void StartActiveCastEffect(SFXCastSkill sound, GameObject effect)
        {
            AudioGameManager.Instance.PlaySoundCast(sound);

            if (_magicCircle != null)
                Destroy(_magicCircle);

            if (effect == null) return;

            _magicCircle = Instantiate(
                effect,
                transform.position + Vector3.up * 0.01f,
                Quaternion.identity
            );
        }

        /// <summary>
        /// Impact of an attack skill. A lock-target skill whose locked target has gone invalid is
        /// dropped after resetting the controller. Otherwise the skill FX spawns parented to the
        /// hero, the hit sound plays, and the area or single-target request goes out according to
        /// the targeting type.
        /// </summary>
        private void HandleAttackSkill(int index)
        {
            var skill = activeSkillAttack[index];
            Debug.Log($"[SKILL_TRACE] stage=impact.animation_event skillId={skill.skillID} skill={skill.skillName} type={skill.SkillTypeUsed} targetType={skill.targetSkill} state={_controller.CtrlAnimState} mp={_playerStatus.statusCal.mp}", this);
            if (skill.SkillTypeUsed == SkillTypeUsed.LockTarget && (_lockTargetAtCast == null || !_lockTargetAtCast.IsValid))
            {
                Debug.LogWarning($"[SKILL_TRACE] stage=impact.rejected reason=missing_locked_target skillId={skill.skillID}", this);
                _controller.ResetAfterAttackSkill(skill.resumeBasicAttackAfterUse);
                return;
            }

            if (skill.skillFX)
                Instantiate(skill.skillFX, transform.position, Quaternion.identity, transform);

            AudioGameManager.Instance.PlaySoundDamage(skill.soundFxTarget);

            // Only a zero value is replaced, and the filled value stays on the runtime skill for
            // later casts.
            if (skill.skillAccurate == 0)
                skill.skillAccurate = _playerStatus.status.evasion;

            _playerStatus.RegisterCombatResourceUse();
            switch (skill.SkillTypeUsed)
            {
                case SkillTypeUsed.Instance:
                    ApplyAreaSkill(transform.position, index);
                    _controller.ResetAfterAttackSkill(skill.resumeBasicAttackAfterUse);
                    break;

                case SkillTypeUsed.LockTarget:
                    // The locked target is taken and cleared, so a later impact cannot reuse it.
                    var combatTarget = _lockTargetAtCast;
                    _lockTargetAtCast = null;
                    if (skill.targetSkill == TargetSkill.MultipleTarget && combatTarget != null && combatTarget.IsValid)
                        ApplyAreaSkill(combatTarget.TargetObject.transform.position, index);
                    else if (skill.targetSkill == TargetSkill.SingleTarget && combatTarget != null && combatTarget.IsValid)
                    {
                        var submitted = ApplySingleTarget(index, combatTarget);
                        if (submitted)
                        {
                            _resumeAutoAttackAfterEnemySkillResolution = skill.resumeBasicAttackAfterUse;
                            _pendingEnemySkillRequestId = _heroCombatNetwork.LastEnemySkillRequestId;
                        }
                        // When a request went out, auto attack resumes from
                        // HandleEnemySingleTargetSkillResolved instead of here, so the reset is
                        // told not to resume.
                        _controller.ResetAfterAttackSkill(skill.resumeBasicAttackAfterUse && !submitted);
                        break;
                    }
                    // Reached for an invalid target or for a targetSkill that is neither single
                    // nor multiple.
                    _controller.ResetAfterAttackSkill(skill.resumeBasicAttackAfterUse);
                    break;

                case SkillTypeUsed.FreeTarget:
                    ApplyAreaSkill(_controller.FreePosSkill, index);
                    _controller.ResetAfterAttackSkill(skill.resumeBasicAttackAfterUse);
                    break;
            }
        }

        /// <summary>
        /// Sends an area request for the skill at a position. Player targets are allowed when the
        /// controller has a PvP attack intent or may attack the hero of the current or last target.
        /// Without the combat network the request is dropped with an error.
        /// </summary>
        private void ApplyAreaSkill(Vector3 position, int index)
        {
            var skill = activeSkillAttack[index];
            if (_heroCombatNetwork == null)
            {
                Debug.LogError($"[PlayerSkill] HeroCombatNetwork is not assigned; area skill {skill.skillName} was rejected.", this);
                return;
            }

            // target takes precedence over lastTarget here, and neither is checked for validity.
            var combatTarget = _controller != null ? _controller.target ?? _controller.lastTarget : null;
            var requestIncludesMixedCombat = _controller != null && (_controller.HasPvpAttackIntent ||
                _controller.CanAttackPlayerTarget(combatTarget?.HeroIdentity));
            Debug.Log($"[SKILL_TRACE] stage=network.request_area skillId={skill.skillID} position={position} allowPlayerTargets={requestIncludesMixedCombat}", this);
            _heroCombatNetwork.RequestAreaSkill(skill.skillID, position, requestIncludesMixedCombat);
        }

        /// <summary>
        /// Returns true only when a request went out whose result will arrive through
        /// EnemySingleTargetSkillResolved: the reserved-impact path for an approved execution, or
        /// the enemy request's own result. Hero targets are requested as well but return false, so
        /// no resolution is awaited for them.
        /// </summary>
        private bool ApplySingleTarget(int index, Target combatTarget)
        {
            var skill = activeSkillAttack[index];
            if (_approvedEnemySkillExecutionId > 0)
            {
                // The ids are cleared before the request, so that a following cancel does not also
                // cancel this intent.
                var executionId = _approvedEnemySkillExecutionId;
                _approvedEnemySkillExecutionId = 0;
                _approvedEnemySkillRequestId = 0;
                _heroCombatNetwork.RequestReservedEnemySingleTargetSkillImpact(executionId);
                return true;
            }
            Debug.Log($"[SKILL_TRACE] stage=network.target_resolved skillId={skill.skillID} target={(combatTarget?.TargetObject != null ? combatTarget.TargetObject.name : "null")} valid={combatTarget != null && combatTarget.IsValid} enemyIdentity={combatTarget?.EnemyIdentity != null} heroIdentity={combatTarget?.HeroIdentity != null} networkReady={_heroCombatNetwork != null}", this);
            if (combatTarget == null || !combatTarget.IsValid)
            {
                Debug.Log($"[SKILL_TRACE] stage=network.rejected reason=invalid_target skillId={skill.skillID}", this);
                return false;
            }

            if (combatTarget.HeroIdentity != null)
            {
                if (_controller == null || !_controller.CanAttackPlayerTarget(combatTarget.HeroIdentity))
                {
                    Debug.Log($"[SKILL_TRACE] stage=network.rejected reason=pvp_intent_missing skillId={skill.skillID}", this);
                    return false;
                }

                if (_heroCombatNetwork == null)
                {
                    Debug.LogError($"[PlayerSkill] HeroCombatNetwork is not assigned; single-target PvP skill {skill.skillName} was rejected.", this);
                    return false;
                }

                Debug.Log($"[SKILL_TRACE] stage=network.request_hero_target skillId={skill.skillID} target={combatTarget.TargetObject.name}", this);
                _heroCombatNetwork.RequestSingleTargetSkill(skill.skillID, combatTarget.HeroIdentity);
                return false;
            }

            if (combatTarget.EnemyIdentity == null)
            {
                Debug.Log($"[SKILL_TRACE] stage=network.rejected reason=missing_enemy_identity skillId={skill.skillID} target={combatTarget.TargetObject.name}", this);
                return false;
            }

            if (_heroCombatNetwork == null)
            {
                Debug.LogError($"[PlayerSkill] HeroCombatNetwork is not assigned; single-target enemy skill {skill.skillName} was rejected.", this);
                return false;
            }

            Debug.Log($"[SKILL_TRACE] stage=network.request_enemy_target skillId={skill.skillID} target={combatTarget.TargetObject.name}", this);
            return _heroCombatNetwork.RequestEnemySingleTargetSkill(skill.skillID, combatTarget.EnemyIdentity);
        }

        /// <summary>
        /// Acts only on the resolution this component is waiting for. A killed target is cleared
        /// from the controller; otherwise auto attack resumes if the skill asked for it.
        /// </summary>
        private void HandleEnemySingleTargetSkillResolved(int requestId, EnemyIdentity enemyIdentity, bool targetDied)
        {
            if (requestId != _pendingEnemySkillRequestId)
                return;
            _pendingEnemySkillRequestId = 0;
            var shouldResumeAutoAttack = _resumeAutoAttackAfterEnemySkillResolution;
            _resumeAutoAttackAfterEnemySkillResolution = false;
            if (targetDied) _controller.ClearDefeatedEnemyTarget(enemyIdentity);
            else if (shouldResumeAutoAttack) _controller.ResumeAutoAttackAfterSkillResolution(enemyIdentity);
        }

        /// <summary>
        /// Only Support and Active get a command from SetCurrentSkillAnimation, so only they reach
        /// this from CastSkill; the other categories leave canCast unchanged.
        /// </summary>
        private void HandleInitPhase(SkillCategory skillType, int indexSkill)
        {
            switch (skillType)
            {
                case SkillCategory.Support:
                    InitSupportSkill(indexSkill);
                    break;

                case SkillCategory.Active:
                    InitActiveSkill(indexSkill);
                    break;

                case SkillCategory.None:
                case SkillCategory.Passive:
                case SkillCategory.Command:
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(skillType), skillType, null);
            }
        }

        /// <summary>
        /// Command skills skip the animation cast path; the controller runs them directly, and only
        /// a successful run is logged. An out-of-range index, a null skill or a missing controller
        /// returns false.
        /// </summary>
        public bool TryExecuteCommandSkill(int indexSkill)
        {
            if (commandSkill == null || indexSkill < 0 || indexSkill >= commandSkill.Count)
            {
                return false;
            }

            CommandSkill skill = commandSkill[indexSkill];
            if (skill == null || _controller == null)
            {
                return false;
            }

            bool executed = _controller.TryExecuteCommandSkill(skill);
            if (executed)
            {
                LogSkillUsed(SkillCategory.Command, indexSkill);
            }

            return executed;
        }

        /// <summary>
        /// Puts the controller into the active-skill state and clears the init flags, so the next
        /// CastSkill queues a new command.
        /// </summary>
        private void FinishCast(SkillCategory skillType, int indexSkill)
        {
            _controller.CtrlAnimState = ControlAnimationState.ActiveSkill;
            _setupSkillTimer = false;
            canCast = false;
        }

        /// <summary>
        /// Searches passive, command, support and then attack skills, so an id found in two lists
        /// resolves to the first. A hit is also stored in typeofSkill, while None leaves that field
        /// as it was.
        /// </summary>
        public SkillCategory FindSkillType(int skillID)
        {
            if (passiveSkill.Any(t => skillID == t.skillID))
            {
                typeofSkill = SkillCategory.Passive;
                return typeofSkill;
            }

            if (commandSkill != null && commandSkill.Any(t => skillID == t.skillID))
            {
                typeofSkill = SkillCategory.Command;
                return typeofSkill;
            }

            if (activeSkillSupport.Any(t => skillID == t.skillID))
            {
                typeofSkill = SkillCategory.Support;
                return typeofSkill;
            }

            if (activeSkillAttack.Any(t => skillID == t.skillID))
            {
                typeofSkill = SkillCategory.Active;
                return typeofSkill;
            }

            return SkillCategory.None;
        }

        /// <summary>
        /// Returns the index inside whichever list first contains the id, in the same order as
        /// FindSkillType, and stores it in _currentUseSkill.
        /// </summary>
        public int FindSkillIndex(int skillID)
        {
            for (var i = 0; i < passiveSkill.Count; i++)
            {
                if (skillID != passiveSkill[i].skillID) continue;

                _currentUseSkill = i;
                return _currentUseSkill;
            }

            if (commandSkill != null)
            {
                for (var i = 0; i < commandSkill.Count; i++)
                {
                    if (skillID != commandSkill[i].skillID) continue;

                    _currentUseSkill = i;
                    return _currentUseSkill;
                }
            }

            for (var i = 0; i < activeSkillSupport.Count; i++)
            {
                if (skillID != activeSkillSupport[i].skillID) continue;

                _currentUseSkill = i;
                return _currentUseSkill;
            }

            for (var i = 0; i < activeSkillAttack.Count; i++)
            {
                if (skillID != activeSkillAttack[i].skillID) continue;

                _currentUseSkill = i;
                return _currentUseSkill;
            }

            // A miss also returns 0, the same as a match at index 0, so callers use FindSkillType
            // to tell the two apart.
            return 0;
        }

        /// <summary>
        /// Looks in the list that matches the SkillType; Buff maps to the support skills and
        /// unknown types give null.
        /// </summary>
        public Game.Skill.Skill FindSkill(SkillType type, int id)
        {
            return type switch
            {
                SkillType.Active => activeSkillAttack.FirstOrDefault(t => id == t.skillID),
                SkillType.Passive => passiveSkill.FirstOrDefault(t => id == t.skillID),
                SkillType.Buff => activeSkillSupport.FirstOrDefault(t => id == t.skillID),
                SkillType.Command => commandSkill.FirstOrDefault(t => id == t.skillID),
                _ => null
            };
        }

        /// <summary>
        /// Tries the cache first. On a miss, if any reference list names the id, the lists, support
        /// data and cache are rebuilt and the lookup retried before falling back to the database
        /// entry. An id that no reference names returns null even when the database has it.
        /// </summary>
        public Game.Skill.Skill FindSkill(int skillId)
        {
            var runtimeSkill = allSkill.FirstOrDefault(skill => skill.skillID == skillId);
            if (runtimeSkill != null) return runtimeSkill;

            // The rebuild replaces the passive skill instances but does not rerun
            // UpdatePassiveStatus.
            if (!HasReferencedSkill(skillId)) return null;
            if (PlayerSkillData != null)
            {
                BuildRuntimeSkillLists();
                NormalizeSupportSkillRuntimeData();
                RebuildAllSkillCache();
                runtimeSkill = allSkill.FirstOrDefault(skill => skill.skillID == skillId);
                if (runtimeSkill != null) return runtimeSkill;
            }

            return PlayerSkillData != null ? PlayerSkillData.FindSkill(skillId) : null;
        }

        private bool HasReferencedSkill(int skillId)
        {
            return ContainsReference(_activeSkillReferences, skillId) ||
                   ContainsReference(_supportSkillReferences, skillId) ||
                   ContainsReference(_passiveSkillReferences, skillId) ||
                   ContainsReference(_commandSkillReferences, skillId);
        }

        private static bool ContainsReference(IReadOnlyList<PlayerSkillReference> references, int skillId)
        {
            if (references == null) return false;
            for (var i = 0; i < references.Count; i++)
            {
                var reference = references[i];
                if (reference != null && reference.skillID == skillId)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Skills that need no learning count as at least level 1 (their skillLv). Learnable ones
        /// read their level from saved progress, which gives 0 when the skill is not learned or the
        /// progress is missing.
        /// </summary>
        public int GetSkillCurrentLevel(int skillId)
        {
            var skill = FindSkill(skillId);
            if (skill == null) return 0;
            if (!skill.isNeedLearn) return Mathf.Max(1, skill.skillLv);

            return _playerStatus?.PlayerStatusProgress?.GetSkillLevel(skillId) ?? 0;
        }

        public bool IsSkillLearned(int skillId)
        {
            return GetSkillCurrentLevel(skillId) > 0;
        }

        /// <summary>
        /// Skills that need no learning are capped at their own level. Learnable ones are capped at
        /// one more than their upgrade count, so three default upgrades give a maximum of 4.
        /// </summary>
        public int GetSkillMaxLevel(Game.Skill.Skill skill)
        {
            if (skill == null) return 0;
            if (!skill.isNeedLearn) return Mathf.Max(1, skill.skillLv);

            var upgradeCount = GetUpgradeLevelsCount(skill);
            return Mathf.Max(1, upgradeCount + 1);
        }

        /// <summary>
        /// Null when the skill is missing or already at its maximum. Level 0 needs the unlock
        /// level. Level n ≥ 1 uses upgradeUnlockLevels[n−1] when that list has entries, else
        /// unlockLevel + 5·n while n ≤ 3. Every result is at least 1.
        /// </summary>
        public int? GetRequiredHeroLevelForNextUpgrade(Game.Skill.Skill skill)
        {
            if (skill == null) return null;

            var currentLevel = GetSkillCurrentLevel(skill.skillID);
            var maxLevel = GetSkillMaxLevel(skill);
            if (currentLevel >= maxLevel) return null;

            if (currentLevel <= 0)
                return Mathf.Max(1, skill.unlockLevel);

            var upgradeIndex = currentLevel - 1;
            if (upgradeIndex < 0) return null;

            if (skill.upgradeUnlockLevels != null && skill.upgradeUnlockLevels.Count > 0)
            {
                if (upgradeIndex >= skill.upgradeUnlockLevels.Count) return null;
                return Mathf.Max(1, skill.upgradeUnlockLevels[upgradeIndex]);
            }

            if (upgradeIndex >= DefaultUpgradeLevelsCount) return null;
            return Mathf.Max(1, skill.unlockLevel + DefaultUpgradeStepLevel * (upgradeIndex + 1));
        }

        /// <summary>
        /// Cost is skillSpCost × multiplier^currentLevel, rounded, at least 1, and 0 when the base
        /// cost is not positive. Example: base 10, default 1.5 and level 2 give 22.5, which
        /// Mathf.RoundToInt rounds to the even 22.
        /// </summary>
        public int GetNextSkillUpgradeCost(Game.Skill.Skill skill)
        {
            if (skill == null) return 0;

            var currentLevel = GetSkillCurrentLevel(skill.skillID);
            var multiplier = skill.upgradeCostMultiplier > 1f ? skill.upgradeCostMultiplier : DefaultUpgradeCostMultiplier;
            var exactCost = skill.skillSpCost * Mathf.Pow(multiplier, currentLevel);
            return skill.skillSpCost <= 0 ? 0 : Mathf.Max(1, Mathf.RoundToInt(exactCost));
        }

        /// <summary>
        /// Level 1 or below gives 1; above that, 1 + step × (level − 1). Example: an attack skill
        /// at level 3 with no step of its own gives 1 + 0.5 × 2 = 2.0, and a support skill gives
        /// 1.3.
        /// </summary>
        public float GetSkillUpgradeEffectMultiplier(Game.Skill.Skill skill)
        {
            if (skill == null) return 1f;

            var currentLevel = GetSkillCurrentLevel(skill.skillID);
            if (currentLevel <= 1) return 1f;

            var step = skill.upgradeEffectStep > 0f ? skill.upgradeEffectStep : GetDefaultUpgradeEffectStep(skill);
            return 1f + step * (currentLevel - 1);
        }

        /// <summary>
        /// Only learnable skills below their maximum qualify, and only when the hero's level meets
        /// the next requirement and sp covers the next cost.
        /// </summary>
        public bool CanUpgradeSkill(Game.Skill.Skill skill)
        {
            if (skill == null || !skill.isNeedLearn || _playerStatus == null) return false;

            var currentLevel = GetSkillCurrentLevel(skill.skillID);
            var maxLevel = GetSkillMaxLevel(skill);
            if (currentLevel >= maxLevel) return false;

            var requiredHeroLevel = GetRequiredHeroLevelForNextUpgrade(skill);
            if (!requiredHeroLevel.HasValue || _playerStatus.status.lv < requiredHeroLevel.Value) return false;

            return _playerStatus.status.sp >= GetNextSkillUpgradeCost(skill);
        }

        private static int GetUpgradeLevelsCount(Game.Skill.Skill skill)
        {
            if (skill?.upgradeUnlockLevels != null && skill.upgradeUnlockLevels.Count > 0)
                return skill.upgradeUnlockLevels.Count;

            return DefaultUpgradeLevelsCount;
        }

        private static float GetDefaultUpgradeEffectStep(Game.Skill.Skill skill)
        {
            return skill is ActiveSkillAttack ? DefaultActiveUpgradeEffectStep : DefaultSupportUpgradeEffectStep;
        }

        /// <summary>
        /// Finds the category first (which also sets typeofSkill), then reads the unlock level from
        /// that list. An unknown id returns null.
        /// </summary>
        public int? FindUnlockedLevel(int skillID)
        {
            switch (FindSkillType(skillID))
            {
                case SkillCategory.Support:
                    return activeSkillSupport.FirstOrDefault(t => skillID == t.skillID)?.unlockLevel;
                case SkillCategory.Active:
                    return activeSkillAttack.FirstOrDefault(t => skillID == t.skillID)?.unlockLevel;
                case SkillCategory.Passive:
                    return passiveSkill.FirstOrDefault(t => skillID == t.skillID)?.unlockLevel;
                case SkillCategory.Command:
                    return commandSkill.FirstOrDefault(t => skillID == t.skillID)?.unlockLevel;
                case SkillCategory.None:
                default:
                    return null;
            }
        }

        /// <summary>
        /// A lock-target skill uses the current target's position and falls back to the hero when
        /// there is no target; a free-target skill uses the controller's free position.
        /// </summary>
        private Vector3 GetAttackSkillPosition(SkillTypeUsed type)
        {
            return type switch
            {
                SkillTypeUsed.Instance => transform.position,
                SkillTypeUsed.LockTarget => _controller.target?.TargetObject.transform.position ??
                                            transform.position,
                SkillTypeUsed.FreeTarget => _controller.FreePosSkill,
                _ => transform.position
            };
        }

        /// <summary>
        /// Reads the base status, not statusCal. Passive bonuses and instant support amounts take
        /// their percentages from these values, and unknown attributes give 0.
        /// </summary>
        private float GetBaseValue(AddAttribute attribute)
        {
            Attribute status = _playerStatus.status;
            return attribute switch
            {
                AddAttribute.hp => status.hp,
                AddAttribute.mp => status.mp,
                AddAttribute.atk => status.atk,
                AddAttribute.def => status.def,
                AddAttribute.accuracy => status.accuracy,
                AddAttribute.evasion => status.evasion,
                AddAttribute.criticalRate => status.criticalRate,
                AddAttribute.atkSpd => status.atkSpd,
                AddAttribute.atkRange => status.atkRange,
                AddAttribute.moveSpd => status.movespd,
                _ => 0
            };
        }

        private void InitTextDamage(Color colorText, string damageGet)
        {
            if (_textDamage == null) return;

            _textDamage.SpawnDamage(colorText, damageGet, transform);
        }

        /// <summary>
        /// The index must be valid for the category's list; other categories are logged as Unknown.
        /// </summary>
        private void LogSkillUsed(SkillCategory category, int index)
        {
            string skillName = category switch
            {
                SkillCategory.Support => activeSkillSupport[index].skillName,
                SkillCategory.Active => activeSkillAttack[index].skillName,
                SkillCategory.Command => commandSkill[index].skillName,
                _ => "Unknown"
            };

            Debug.Log($"[SKILL] Used: {skillName} ({category})");
        }

        /// <summary>
        /// A skill with no requirement, or an Any requirement, always passes, and missing item data
        /// fails. On the server only the synced equipment snapshot counts, and no snapshot means
        /// failure. Clients prefer the snapshot and otherwise check the local equipment slots.
        /// </summary>
        public bool CanUseSkillWithCurrentEquipment(Game.Skill.Skill skill)
        {
            if (skill?.itemRequirement == null || skill.itemRequirement.IsAny) return true;

            ItemData item = ItemsData != null ? ItemsData : ItemData.instance;
            if (item == null) return false;
            if (_heroIdentity != null && _heroIdentity.isServer)
            {
                if (_heroWeaponSync == null || !_heroWeaponSync.HasEquipmentSnapshot) return false;
                return _heroWeaponSync.IsSkillItemRequirementSatisfied(skill.itemRequirement);
            }

            if (_heroWeaponSync != null && _heroWeaponSync.HasEquipmentSnapshot)
                return _heroWeaponSync.IsSkillItemRequirementSatisfied(skill.itemRequirement);

            return skill.itemRequirement.IsSatisfied(SlotProgress?.slotEquipment, item);
        }

        /// <summary>
        /// Same order as CanUseSkillWithCurrentEquipment, but with the passive rules and without
        /// the server-only branch.
        /// </summary>
        private bool CanApplyPassiveSkillWithCurrentEquipment(Game.Skill.Skill skill)
        {
            if (skill?.itemRequirement == null || skill.itemRequirement.IsAny) return true;

            ItemData item = ItemsData != null ? ItemsData : ItemData.instance;
            if (item == null) return false;
            if (_heroWeaponSync != null && _heroWeaponSync.HasEquipmentSnapshot)
                return _heroWeaponSync.IsPassiveSkillItemRequirementSatisfied(skill.itemRequirement);

            return skill.itemRequirement.IsPassiveSatisfied(SlotProgress?.slotEquipment, item);
        }

        /// <summary>
        /// Command skills ignore item requirements; passives use the passive check and every other
        /// type the active one.
        /// </summary>
        public bool IsSkillItemRequirementSatisfied(Game.Skill.Skill skill, SkillType skillType)
        {
            if (skillType == SkillType.Command) return true;
            if (skillType == SkillType.Passive) return CanApplyPassiveSkillWithCurrentEquipment(skill);

            return CanUseSkillWithCurrentEquipment(skill);
        }

        /// <summary>
        /// Returns true and clears canCast when the requirement fails, so the init method stops
        /// before spending mana.
        /// </summary>
        private bool RejectSkillIfItemRequirementFailed(Game.Skill.Skill skill)
        {
            if (CanUseSkillWithCurrentEquipment(skill)) return false;

            canCast = false;
            Debug.Log($"PlayerSkill: rejected skill {skill?.skillID ?? 0} ({skill?.skillName ?? "null"}) because equipped item types do not satisfy Item Requirement.", this);
            return true;
        }

        /// <summary>
        /// Recomputes every passive bonus. It subtracts the old contribution, rebuilds the
        /// accumulator from each passive that is unlocked by hero level, learned and allowed by
        /// current equipment, adds the total back, then refreshes attributes. Subtracting first
        /// stops the bonus from being counted twice across the repeated calls from status and
        /// equipment events.
        /// </summary>
        public void UpdatePassiveStatus()
        {
            RemovePassiveContribution();

            for (var i = 0; i < passiveSkill.Count; i++)
            {
                var skill = passiveSkill[i];
                var level = GetPassiveSkillCurrentLevel(skill);
                var meetsItemRequirement = CanApplyPassiveSkillWithCurrentEquipment(skill);
                var shouldApply = skill.unlockLevel <= _playerStatus.status.lv && level > 0 &&
                                  meetsItemRequirement;
                // isAdd mirrors whether this passive counted in the latest recompute.
                skill.isAdd = shouldApply;

                if (shouldApply)
                    CheckAddAttributePassive(i, level);
            }

            ApplyPassiveContribution();
            _playerStatus.UpdateAttribute(true, "UpdatePassiveStatus", true, "UpdatePassiveStatus");
        }

        private int GetPassiveSkillCurrentLevel(Game.Skill.PassiveSkill skill)
        {
            if (skill == null) return 0;
            if (!skill.isNeedLearn) return Mathf.Max(1, skill.skillLv);

            return _playerStatus?.PlayerStatusProgress?.GetSkillLevel(skill.skillID) ?? 0;
        }

        /// <summary>
        /// Value grows linearly with level: addValue 5 at level 3 gives 15. Percentage skills scale
        /// the base status, so 10% of 200 hp is 20. Integer attributes are floored per skill before
        /// being summed, while rates and speeds keep their fractions.
        /// </summary>
        private void CheckAddAttributePassive(int indexSkill, int currentLevel)
        {
            var skill = passiveSkill[indexSkill];
            var value = skill.addValue * Mathf.Max(1, currentLevel);
            var baseValue = GetBaseValue(skill.addAttribute);
            var effect = CalculateEffect(baseValue, value, skill.valueSkillType);

            switch (skill.addAttribute)
            {
                case AddAttribute.hp:
                    _passiveStatusAdd.hp += Mathf.FloorToInt(effect);
                    break;
                case AddAttribute.mp:
                    _passiveStatusAdd.mp += Mathf.FloorToInt(effect);
                    break;
                case AddAttribute.atk:
                    _passiveStatusAdd.atk += Mathf.FloorToInt(effect);
                    break;
                case AddAttribute.def:
                    _passiveStatusAdd.def += Mathf.FloorToInt(effect);
                    break;
                case AddAttribute.accuracy:
                    _passiveStatusAdd.accuracy += Mathf.FloorToInt(effect);
                    break;
                case AddAttribute.evasion:
                    _passiveStatusAdd.evasion += Mathf.FloorToInt(effect);
                    break;
                case AddAttribute.criticalRate:
                    _passiveStatusAdd.criticalRate += effect;
                    break;
                case AddAttribute.atkSpd:
                    _passiveStatusAdd.atkSpd += effect;
                    break;
                case AddAttribute.atkRange:
                    _passiveStatusAdd.atkRange += effect;
                    break;
                case AddAttribute.moveSpd:
                    _passiveStatusAdd.movespd += effect;
                    break;
                // These attributes are not accumulated from passives.
                case AddAttribute.expRate:
                case AddAttribute.exp:
                case AddAttribute.sp:
                case AddAttribute.none:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Works through a reference to the field itself, so the writes land in the player's
        /// statusAdd even if its type is a struct. The accumulator is zeroed afterwards so it can
        /// be filled again.
        /// </summary>
        private void RemovePassiveContribution()
        {
            ref var bonus = ref _playerStatus.statusAdd;
            bonus.hp -= _passiveStatusAdd.hp;
            bonus.mp -= _passiveStatusAdd.mp;
            bonus.atk -= _passiveStatusAdd.atk;
            bonus.def -= _passiveStatusAdd.def;
            bonus.accuracy -= _passiveStatusAdd.accuracy;
            bonus.evasion -= _passiveStatusAdd.evasion;
            bonus.criticalRate -= _passiveStatusAdd.criticalRate;
            bonus.atkSpd -= _passiveStatusAdd.atkSpd;
            bonus.atkRange -= _passiveStatusAdd.atkRange;
            bonus.movespd -= _passiveStatusAdd.movespd;
            bonus.expRate -= _passiveStatusAdd.expRate;

            _passiveStatusAdd.hp = 0;
            _passiveStatusAdd.mp = 0;
            _passiveStatusAdd.atk = 0;
            _passiveStatusAdd.def = 0;
            _passiveStatusAdd.accuracy = 0;
            _passiveStatusAdd.evasion = 0;
            _passiveStatusAdd.criticalRate = 0;
            _passiveStatusAdd.atkSpd = 0;
            _passiveStatusAdd.atkRange = 0;
            _passiveStatusAdd.movespd = 0;
            _passiveStatusAdd.expRate = 0;
        }

        /// <summary>
        /// Must follow RemovePassiveContribution and a refill of the accumulator, or the bonuses
        /// would be counted twice.
        /// </summary>
        private void ApplyPassiveContribution()
        {
            ref var bonus = ref _playerStatus.statusAdd;
            bonus.hp += _passiveStatusAdd.hp;
            bonus.mp += _passiveStatusAdd.mp;
            bonus.atk += _passiveStatusAdd.atk;
            bonus.def += _passiveStatusAdd.def;
            bonus.accuracy += _passiveStatusAdd.accuracy;
            bonus.evasion += _passiveStatusAdd.evasion;
            bonus.criticalRate += _passiveStatusAdd.criticalRate;
            bonus.atkSpd += _passiveStatusAdd.atkSpd;
            bonus.atkRange += _passiveStatusAdd.atkRange;
            bonus.movespd += _passiveStatusAdd.movespd;
            bonus.expRate += _passiveStatusAdd.expRate;
        }

        /// <summary>
        /// True only for target-selecting support skills whose mask allows enemy or ally but not
        /// self, so a target has to be locked first. A mask that includes self can always fall back
        /// to the caster.
        /// </summary>
        public bool SupportSkillRequiresLockedTarget(int indexSkill)
        {
            if (indexSkill < 0 || indexSkill >= activeSkillSupport.Count) return false;
            var skill = activeSkillSupport[indexSkill];
            if (skill == null || !UsesSupportTargetSelection(skill)) return false;

            var mask = EnsureSupportTargetMask(skill);
            var hasSelf = HasTargetMask(mask, StatusEffectTargetMask.Self);
            return (mask & (StatusEffectTargetMask.Enemy | StatusEffectTargetMask.Ally)) != 0 && !hasSelf;
        }

        /// <summary>
        /// True for a null skill or one that needs no target selection; otherwise it reports
        /// whether a target resolves right now. An out-of-range index returns false.
        /// </summary>
        public bool TryPrepareSupportSkillTarget(int indexSkill)
        {
            if (indexSkill < 0 || indexSkill >= activeSkillSupport.Count) return false;
            var skill = activeSkillSupport[indexSkill];
            if (skill == null) return true;
            if (!UsesSupportTargetSelection(skill)) return true;

            return TryResolveStatusEffectTarget(skill, out _);
        }

        /// <summary>
        /// Clamps support data by action type. Status effects get a self mask when none is set, a
        /// tick of at least 0.01, at least one stack and a non-negative duration. Instant heals are
        /// clamped the same way but always have one stack. Utility skills are forced to self with
        /// one stack, and unknown types throw.
        /// </summary>
        public void NormalizeSupportSkillRuntimeData()
        {
            if (activeSkillSupport == null) return;

            for (var i = 0; i < activeSkillSupport.Count; i++)
            {
                var skill = activeSkillSupport[i];
                if (skill == null) continue;

                switch (skill.supportActionType)
                {
                    case SupportActionType.StatusEffect:
                        EnsureStatusEffectTargetMask(skill);
                        skill.tickInterval = Mathf.Max(0.01f, skill.tickInterval);
                        skill.maxStacks = Mathf.Max(1, skill.maxStacks);
                        skill.duration = Mathf.Max(0f, skill.duration);
                        break;
                    case SupportActionType.InstantHeal:
                        EnsureSupportTargetMask(skill);
                        skill.tickInterval = Mathf.Max(0.01f, skill.tickInterval);
                        skill.duration = Mathf.Max(0f, skill.duration);
                        skill.maxStacks = 1;
                        break;
                    case SupportActionType.Utility:
                        skill.effectTargetMask = StatusEffectTargetMask.Self;
                        skill.maxStacks = 1;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(skill.supportActionType), skill.supportActionType, null);
                }
            }
        }

        /// <summary>
        /// Support init: checks the item requirement and mana, puts the controller in the cast
        /// state, spends mana, starts the attached cast effect and sound, and starts the cast
        /// timer.
        /// </summary>
        private void InitSupportSkill(int indexSkill)
        {
            var skill = activeSkillSupport[indexSkill];
            if (RejectSkillIfItemRequirementFailed(skill)) return;

            if (_playerStatus.statusCal.mp < skill.mpUse)
            {
                canCast = false;
                return;
            }

            _controller.CtrlAnimState = ControlAnimationState.Cast;
            _playerStatus.statusCal.mp -= skill.mpUse;
            if (skill.mpUse > 0) _playerStatus.RegisterCombatResourceUse();
            E.OnChangePlayerStatus();
            canCast = true;
            StartSupportCastEffect(skill);
            AudioGameManager.Instance.PlaySoundDamage(skill.soundFX);

            _setupSkillTimer = true;
            skill.castTimer = 0;

            // Skills whose id maps to a cleansed bottle effect stop here, before the networked FX
            // and the log; HandleSupportSkill skips them too.
            if (BottleTypeExtensions.GetCleansedEffectId((BottleType)skill.skillID) != null)
                return;

            RequestNetworkedSupportCastEffect(indexSkill);
            LogSkillUsed(SkillCategory.Support, indexSkill);
        }

        /// <summary>
        /// During a support cast the snapshot taken at its start decides, so a ctrl mode change
        /// mid-cast does not switch the outcome; otherwise the live ctrl mode is used.
        /// </summary>
        public bool HasForcedSupportAttackIntent =>
            _supportCastCtrlModeSnapshotValid
                ? _supportCastCtrlModeSnapshot
                : _controller != null && _controller.IsCtrlModeEnabled;

        /// <summary>
        /// Enemy effects are allowed with a forced intent, or when the current or last target is an
        /// enemy or a freely attackable hero.
        /// </summary>
        private bool IsEnemySupportTargetingAllowedForCurrentCast()
        {
            if (HasForcedSupportAttackIntent) return true;

            var combatTarget = _controller != null ? _controller.target ?? _controller.lastTarget : null;
            return combatTarget?.EnemyIdentity != null ||
                   (combatTarget?.HeroIdentity != null && combatTarget.HeroIdentity.IsFreelyAttackable);
        }

        /// <summary>
        /// With a forced intent and a valid current or last target that is an enemy or another
        /// hero, the enemy target is used even if the skill's mask lacks Enemy.
        /// </summary>
        public bool ShouldForceEnemySupportTargetForCurrentCast()
        {
            if (!HasForcedSupportAttackIntent) return false;

            var currentTarget = _controller != null && _controller.target != null && _controller.target.IsValid
                ? _controller.target
                : null;
            var lastTarget = _controller != null && _controller.lastTarget != null && _controller.lastTarget.IsValid
                ? _controller.lastTarget
                : null;
            var combatTarget = currentTarget ?? lastTarget;
            return combatTarget != null &&
                   (combatTarget.EnemyIdentity != null ||
                    (combatTarget.HeroIdentity != null &&
                     combatTarget.HeroIdentity != _heroIdentity));
        }

        /// <summary>
        /// Unlike the attack cast effect, this circle is parented to the hero and follows it.
        /// </summary>
        private void StartSupportCastEffect(ActiveSkillSupport skill)
        {
            AudioGameManager.Instance.PlaySoundCast(skill.soundFxCast);

            if (_magicCircle != null)
                Destroy(_magicCircle);

            if (skill.castFX == null) return;

            _magicCircle = Instantiate(skill.castFX, transform);
            _magicCircle.transform.localPosition = Vector3.zero;
            _magicCircle.transform.localRotation = Quaternion.identity;
        }

        /// <summary>
        /// Runs only when the network component is spawned. An exception from the request is logged
        /// as a warning, so a failed FX request does not abort the cast.
        /// </summary>
        private void RequestNetworkedSupportCastEffect(int indexSkill)
        {
            if (_heroSkillEffectNetwork == null || !_heroSkillEffectNetwork.isSpawned) return;

            try
            {
                _heroSkillEffectNetwork.RequestSupportCastEffect(indexSkill);
            }
            catch (Exception exception)
            {
                Debug.LogWarning($"PlayerSkill: support cast FX network request failed for skill index {indexSkill}: {exception.Message}");
            }
        }

        /// <summary>
        /// Index-based overload for playing a support FX by list index; out-of-range indices are
        /// ignored.
        /// </summary>
        public void PlayNetworkedSupportCastEffect(int indexSkill)
        {
            if (indexSkill < 0 || indexSkill >= activeSkillSupport.Count) return;
            PlayNetworkedSupportCastEffect(activeSkillSupport[indexSkill]);
        }

        /// <summary>
        /// Spawns a copy of the cast FX that destroys itself after the cast time plus 0.25 s, never
        /// sooner than 0.25 s; castTime 1.5 gives 1.75 s. _magicCircle is left alone.
        /// </summary>
        public GameObject PlayNetworkedSupportCastEffect(ActiveSkillSupport skill)
        {
            if (skill == null || skill.castFX == null) return null;

            AudioGameManager.Instance.PlaySoundCast(skill.soundFxCast);

            var castFx = Instantiate(skill.castFX, transform);
            castFx.transform.localPosition = Vector3.zero;
            castFx.transform.localRotation = Quaternion.identity;
            Destroy(castFx, Mathf.Max(0.25f, skill.castTime + 0.25f));
            return castFx;
        }

        /// <summary>
        /// Impact of a support skill. Cleansed bottle ids do nothing here. Status effects and
        /// instant heals go through the network when it can take them and return after saving, and
        /// local status effects also return early. Only local instant heals and utility skills
        /// reach the attribute refresh and buff events below.
        /// </summary>
        private void HandleSupportSkill(int index)
        {
            var skill = activeSkillSupport[index];
            if (BottleTypeExtensions.GetCleansedEffectId((BottleType)skill.skillID) != null)
                return;

            switch (skill.supportActionType)
            {
                case SupportActionType.StatusEffect:
                    if (TryHandleNetworkedStatusEffectSupportSkill(index, skill))
                    {
                        E.OnSavePlayerStatus();
                        return;
                    }

                    HandleStatusEffectSupportSkill(skill);
                    E.OnSavePlayerStatus();
                    return;
                case SupportActionType.InstantHeal:
                    if (TryHandleNetworkedInstantSupportSkill(index, skill))
                    {
                        E.OnSavePlayerStatus();
                        return;
                    }

                    HandleInstantHealSupportSkill(skill);
                    break;
                case SupportActionType.Utility:
                    HandleUtilitySupportSkill(skill);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(skill.supportActionType), skill.supportActionType, null);
            }

            _playerStatus.UpdateAttribute(
                true,
                $"HandleSupportSkill skillId={skill.skillID} action={skill.supportActionType}",
                true,
                "HandleSupportSkill");
            E.OnChangeBuffItem();
            E.OnSavePlayerStatus();
        }

        private void HandleInstantHealSupportSkill(ActiveSkillSupport skill)
        {
            if (!TryResolveStatusEffectTarget(skill, out var resolvedTarget))
                return;

            ApplyInstantSupportToResolvedTarget(skill, resolvedTarget, true);
        }

        private void HandleUtilitySupportSkill(ActiveSkillSupport skill)
        {
            if (skill == null) return;

            HandleMainSkill(skill);
        }

        /// <summary>
        /// Builds effect data for the resolved target type and applies it with this player as the
        /// source. Status and buff events fire only when the target is this player.
        /// </summary>
        private void HandleStatusEffectSupportSkill(ActiveSkillSupport skill)
        {
            if (!TryResolveStatusEffectTarget(skill, out var resolvedTarget))
                return;

            var effectData = BuildStatusEffectData(skill, resolvedTarget.Type);
            var applied = resolvedTarget.Controller.TryApplyEffect(effectData, _playerStatus);
            // A failed apply needs no event when the effect ignores existing copies and cannot
            // refresh their duration, since nothing changed.
            if (!applied &&
                skill.stackMode == StatusEffectStackMode.IgnoreIfExists &&
                !skill.canRefreshDuration)
                return;

            if (resolvedTarget.Controller == _playerStatus.StatusEffectController)
            {
                E.OnChangePlayerStatus();
                E.OnChangeBuffItem();
            }
        }

        /// <summary>
        /// Builds data without resolving a live target; the type follows the mask's preference of
        /// Self, then Enemy, then Ally.
        /// </summary>
        public bool TryBuildStatusEffectData(int indexSkill, out StatusEffectData effectData)
        {
            effectData = null;
            if (indexSkill < 0 || indexSkill >= activeSkillSupport.Count) return false;

            var skill = activeSkillSupport[indexSkill];
            if (skill == null || skill.supportActionType != SupportActionType.StatusEffect) return false;

            var resolvedType = ResolvePreferredTargetType(skill);
            effectData = BuildStatusEffectData(skill, resolvedType);
            return effectData != null;
        }

        public bool TryBuildStatusEffectData(ActiveSkillSupport skill, StatusEffectTargetType targetType,
            out StatusEffectData effectData)
        {
            effectData = null;
            if (skill == null || skill.supportActionType != SupportActionType.StatusEffect) return false;
            effectData = BuildStatusEffectData(skill, targetType);
            return effectData != null;
        }

        /// <summary>
        /// Returns false when the network is not spawned or no target resolves, so the caller
        /// applies the effect locally. Self sends no identities, enemy sends both identities (one
        /// of them null) with an explicit enemy type, and ally sends the hero identity.
        /// </summary>
        private bool TryHandleNetworkedStatusEffectSupportSkill(int index, ActiveSkillSupport skill)
        {
            if (_heroSkillEffectNetwork == null || !_heroSkillEffectNetwork.isSpawned) return false;
            if (!TryResolveStatusEffectTarget(skill, out var resolvedTarget)) return false;

            switch (resolvedTarget.Type)
            {
                case StatusEffectTargetType.Self:
                    return _heroSkillEffectNetwork.RequestSupportStatusEffect(index, null, null);
                case StatusEffectTargetType.Enemy:
                    return _heroSkillEffectNetwork.RequestSupportStatusEffect(index, resolvedTarget.EnemyIdentity, resolvedTarget.HeroIdentity, false, StatusEffectTargetType.Enemy);
                case StatusEffectTargetType.Ally:
                    return _heroSkillEffectNetwork.RequestSupportStatusEffect(index, null, resolvedTarget.HeroIdentity);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Enemy and ally targets are left entirely to the network request, which reports whether
        /// it went out.
        /// </summary>
        private bool TryHandleNetworkedInstantSupportSkill(int index, ActiveSkillSupport skill)
        {
            if (_heroSkillEffectNetwork == null || !_heroSkillEffectNetwork.isSpawned) return false;
            if (!TryResolveStatusEffectTarget(skill, out var resolvedTarget)) return false;

            switch (resolvedTarget.Type)
            {
                case StatusEffectTargetType.Self:
                    // On a client the self heal is applied locally first and the request carries
                    // that flag; if the local apply fails nothing is sent. On the server only the
                    // request runs.
                    var shouldSendIntent = !_heroSkillEffectNetwork.isServer;
                    if (shouldSendIntent && !ApplyInstantSupportToResolvedTarget(skill, resolvedTarget, true))
                        return false;
                    return _heroSkillEffectNetwork.RequestSupportInstantEffect(index, null, null, shouldSendIntent);
                case StatusEffectTargetType.Enemy:
                    return _heroSkillEffectNetwork.RequestSupportInstantEffect(index, resolvedTarget.EnemyIdentity, null, false);
                case StatusEffectTargetType.Ally:
                    return _heroSkillEffectNetwork.RequestSupportInstantEffect(index, null, resolvedTarget.HeroIdentity, false);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Tries enemy, then ally, then self, so a mask that allows several picks the first one
        /// that resolves. The mask may be written back onto the skill by EnsureSupportTargetMask.
        /// </summary>
        private bool TryResolveStatusEffectTarget(ActiveSkillSupport skill,
            out ResolvedStatusEffectTarget resolvedTarget)
        {
            resolvedTarget = default;
            if (skill == null) return false;

            var targetMask = EnsureSupportTargetMask(skill);

            if (TryResolveTargetObjectForEffect(StatusEffectTargetType.Enemy, targetMask,
                    out var enemyObject))
            {
                var enemyStatus = enemyObject.GetComponent<EnemyStatus>();
                if (enemyStatus?.StatusEffectController != null)
                {
                    resolvedTarget = new ResolvedStatusEffectTarget(
                        StatusEffectTargetType.Enemy,
                        enemyStatus.StatusEffectController,
                        enemyObject,
                        enemyObject.GetComponent<EnemyIdentity>());
                    return true;
                }

                // Reached when the enemy-side object is a hero rather than an enemy, which covers
                // hostile player targets; the caster itself is excluded.
                var targetHeroIdentity = enemyObject.GetComponent<HeroIdentity>();
                var targetStatus = targetHeroIdentity != null ? targetHeroIdentity.PlayerStatus : null;
                if (targetHeroIdentity != null && targetHeroIdentity != _heroIdentity &&
                    targetStatus?.StatusEffectController != null)
                {
                    resolvedTarget = new ResolvedStatusEffectTarget(
                        StatusEffectTargetType.Enemy,
                        targetStatus.StatusEffectController,
                        targetHeroIdentity.gameObject,
                        null,
                        targetHeroIdentity);
                    return true;
                }
            }

            if (TryResolveTargetObjectForEffect(StatusEffectTargetType.Ally, targetMask,
                    out var targetAllyObject))
            {
                var heroStatus = targetAllyObject.GetComponent<PlayerStatus>();
                if (heroStatus?.StatusEffectController != null)
                {
                    resolvedTarget = new ResolvedStatusEffectTarget(
                        StatusEffectTargetType.Ally,
                        heroStatus.StatusEffectController,
                        targetAllyObject,
                        null,
                        targetAllyObject.GetComponent<HeroIdentity>());
                    return true;
                }
            }

            if (HasTargetMask(targetMask, StatusEffectTargetMask.Self))
            {
                if (_playerStatus?.StatusEffectController != null)
                {
                    resolvedTarget = new ResolvedStatusEffectTarget(
                        StatusEffectTargetType.Self,
                        _playerStatus.StatusEffectController,
                        _playerStatus.gameObject,
                        null,
                        _heroIdentity);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Uses the valid current target, else the valid last target. A forced enemy target skips
        /// the mask check.
        /// </summary>
        private bool TryResolveTargetObjectForEffect(StatusEffectTargetType targetType,
            StatusEffectTargetMask allowedMask, out GameObject resolvedObject)
        {
            resolvedObject = null;
            var forceEnemyTarget = targetType == StatusEffectTargetType.Enemy &&
                                   ShouldForceEnemySupportTargetForCurrentCast();
            if (!forceEnemyTarget && !IsTargetAllowed(allowedMask, targetType))
                return false;

            var currentTarget = _controller.target != null && _controller.target.IsValid
                ? _controller.target
                : null;
            var lastTarget = _controller.lastTarget != null && _controller.lastTarget.IsValid
                ? _controller.lastTarget
                : null;
            var combatTarget = currentTarget ?? lastTarget;
            if (combatTarget?.TargetObject == null) return false;

            switch (targetType)
            {
                case StatusEffectTargetType.Enemy:
                    if (!IsEnemySupportTargetingAllowedForCurrentCast()) return false;

                    var hasEnemy = combatTarget.EnemyIdentity != null;
                    var hasHeroTarget = combatTarget.HeroIdentity != null && combatTarget.HeroIdentity != _heroIdentity;
                    if (!hasEnemy && !hasHeroTarget) return false;

                    // When only the last target is still valid, it is restored as the controller's
                    // target so that later steps see the same target.
                    if (currentTarget == null && lastTarget != null)
                        _controller.target = lastTarget;

                    // A hero identity wins over an enemy identity when a target has both.
                    resolvedObject = hasHeroTarget
                        ? combatTarget.HeroIdentity.gameObject
                        : combatTarget.EnemyIdentity.gameObject;
                    return true;
                case StatusEffectTargetType.Ally:
                    if (combatTarget.HeroIdentity == null) return false;
                    if (currentTarget == null && lastTarget != null)
                        _controller.target = lastTarget;
                    resolvedObject = combatTarget.HeroIdentity.gameObject;
                    return true;
                default:
                    return false;
            }
        }

        private StatusEffectData BuildStatusEffectData(ActiveSkillSupport skill,
            StatusEffectTargetType resolvedTargetType)
        {
            return SupportSkillEffectBuilder.BuildStatusEffectData(
                skill,
                GetSkillUpgradeEffectMultiplier(skill),
                resolvedTargetType,
                GetSupportEffectSourceBaseValue(skill));
        }

        /// <summary>
        /// Unlike GetBaseValue, support status effects scale from statusCal values.
        /// </summary>
        private float GetSupportEffectSourceBaseValue(ActiveSkillSupport skill)
        {
            if (skill == null) return 0f;

            return skill.addAttribute switch
            {
                AddAttribute.hp => _playerStatus.statusCal.hp,
                AddAttribute.mp => _playerStatus.statusCal.mp,
                AddAttribute.atk => _playerStatus.statusCal.atk,
                AddAttribute.def => _playerStatus.statusCal.def,
                AddAttribute.accuracy => _playerStatus.statusCal.accuracy,
                AddAttribute.evasion => _playerStatus.statusCal.evasion,
                AddAttribute.criticalRate => _playerStatus.statusCal.criticalRate,
                AddAttribute.atkSpd => _playerStatus.statusCal.atkSpd,
                AddAttribute.atkRange => _playerStatus.statusCal.atkRange,
                AddAttribute.moveSpd => _playerStatus.statusCal.movespd,
                _ => 0f
            };
        }

        private static string BuildGeneratedEffectId(ActiveSkillSupport skill)
        {
            return SupportSkillEffectBuilder.BuildEffectId(skill);
        }

        /// <summary>
        /// Bottle support skills are forced to self. Others keep a mask that is already set, or
        /// default to self. The result is written back onto the skill.
        /// </summary>
        private static StatusEffectTargetMask EnsureStatusEffectTargetMask(ActiveSkillSupport skill)
        {
            if (skill == null) return StatusEffectTargetMask.None;

            if (IsBottleSupportSkill(skill))
            {
                skill.effectTargetMask = StatusEffectTargetMask.Self;
                return skill.effectTargetMask;
            }

            if (skill.effectTargetMask != StatusEffectTargetMask.None)
            {
                return skill.effectTargetMask;
            }

            skill.effectTargetMask = StatusEffectTargetMask.Self;
            return skill.effectTargetMask;
        }

        private static StatusEffectTargetMask EnsureSupportTargetMask(ActiveSkillSupport skill)
        {
            return EnsureStatusEffectTargetMask(skill);
        }

        /// <summary>
        /// A bottle skill is one that needs no learning and whose id is a defined BottleType value.
        /// </summary>
        private static bool IsBottleSupportSkill(ActiveSkillSupport skill)
        {
            return skill != null &&
                   !skill.isNeedLearn &&
                   Enum.IsDefined(typeof(BottleType), skill.skillID);
        }

        private static StatusEffectTargetType ResolvePreferredTargetType(ActiveSkillSupport skill)
        {
            var mask = EnsureSupportTargetMask(skill);
            if (HasTargetMask(mask, StatusEffectTargetMask.Self)) return StatusEffectTargetType.Self;
            if (HasTargetMask(mask, StatusEffectTargetMask.Enemy)) return StatusEffectTargetType.Enemy;
            if (HasTargetMask(mask, StatusEffectTargetMask.Ally)) return StatusEffectTargetType.Ally;
            return StatusEffectTargetType.Self;
        }

        private static bool IsTargetAllowed(StatusEffectTargetMask targetMask, StatusEffectTargetType targetType)
        {
            var flag = targetType switch
            {
                StatusEffectTargetType.Enemy => StatusEffectTargetMask.Enemy,
                StatusEffectTargetType.Ally => StatusEffectTargetMask.Ally,
                _ => StatusEffectTargetMask.Self
            };

            return HasTargetMask(targetMask, flag);
        }

        /// <summary>
        /// Every bit of requiredMask must be set, which for a combined mask is stricter than any
        /// overlap.
        /// </summary>
        private static bool HasTargetMask(StatusEffectTargetMask sourceMask, StatusEffectTargetMask requiredMask)
        {
            return (sourceMask & requiredMask) == requiredMask;
        }

        private static bool UsesSupportTargetSelection(ActiveSkillSupport skill)
        {
            return skill != null &&
                   (skill.supportActionType == SupportActionType.StatusEffect ||
                    skill.supportActionType == SupportActionType.InstantHeal);
        }

        /// <summary>
        /// The base value comes from status through GetBaseValue and is scaled by the upgrade
        /// multiplier inside the builder.
        /// </summary>
        public int CalculateInstantSupportAmount(ActiveSkillSupport skill)
        {
            if (skill == null) return 0;

            var baseValue = GetBaseValue(skill.addAttribute);
            return SupportSkillEffectBuilder.CalculateInstantSupportAmount(
                skill,
                baseValue,
                GetSkillUpgradeEffectMultiplier(skill));
        }

        /// <summary>
        /// Applies the amount to the target hero, then adds a visual-only status marker (self or
        /// ally) and, if asked, floating text. A missing target status or a rejected apply returns
        /// false, and no marker is added.
        /// </summary>
        public bool ApplyInstantSupportToHero(HeroIdentity targetHeroIdentity, ActiveSkillSupport skill,
            bool showFloatingText, bool showFx = true)
        {
            if (targetHeroIdentity == null || skill == null) return false;

            var targetPlayerStatus = targetHeroIdentity.PlayerStatus;
            if (targetPlayerStatus == null) return false;

            var amount = CalculateInstantSupportAmount(skill);
            targetPlayerStatus.LogVitalsTrace(
                $"InstantSupportSkill begin skillId={skill.skillID} name={skill.skillName} " +
                $"action={skill.supportActionType} attribute={skill.addAttribute} " +
                $"valueType={skill.valueSkillType} addValue={skill.addValue:0.###} amount={amount}");
            if (!SupportSkillEffectExecutor.ApplyInstantSupport(targetPlayerStatus, skill, amount, showFx))
            {
                targetPlayerStatus.LogVitalsTrace(
                    $"InstantSupportSkill rejected skillId={skill.skillID} name={skill.skillName} attribute={skill.addAttribute} amount={amount}");
                return false;
            }

            ApplyInstantSupportStatusMarker(targetPlayerStatus, skill,
                targetHeroIdentity == _heroIdentity
                    ? StatusEffectTargetType.Self
                    : StatusEffectTargetType.Ally);
            if (showFloatingText) ShowInstantSupportFloatingText(skill.addAttribute, amount);
            targetPlayerStatus.LogVitalsTrace(
                $"InstantSupportSkill end skillId={skill.skillID} name={skill.skillName} attribute={skill.addAttribute} amount={amount}");
            return true;
        }

        /// <summary>
        /// Only skills with a positive duration get a marker, and it is found by the builder's
        /// generated effect id.
        /// </summary>
        public bool HasInstantSupportStatusMarker(HeroIdentity targetHeroIdentity, ActiveSkillSupport skill)
        {
            if (targetHeroIdentity == null || skill == null || skill.duration <= 0f)
                return false;

            var targetPlayerStatus = targetHeroIdentity.PlayerStatus;
            var controller = targetPlayerStatus != null ? targetPlayerStatus.StatusEffectController : null;
            return controller != null && controller.HasEffect(BuildGeneratedEffectId(skill));
        }

        /// <summary>
        /// Turns the skill's effect data into a visual-only buff with no attribute, zero magnitude
        /// and no apply FX. ApplyInstantSupportToResolvedTarget checks for it to refuse a repeat
        /// while it lasts.
        /// </summary>
        private bool ApplyInstantSupportStatusMarker(PlayerStatus targetPlayerStatus, ActiveSkillSupport skill,
            StatusEffectTargetType targetType)
        {
            if (targetPlayerStatus?.StatusEffectController == null || skill == null || skill.duration <= 0f)
                return false;

            var effectData = BuildStatusEffectData(skill, targetType);
            if (effectData == null) return false;

            effectData.isVisualOnly = true;
            effectData.effectType = StatusEffectType.Buff;
            effectData.addAttribute = AddAttribute.none;
            effectData.magnitude = 0f;
            // The tick interval equals the duration, with 0.01 as the floor; a 5 s marker gets an
            // interval of 5.
            effectData.tickInterval = Mathf.Max(0.01f, effectData.duration);
            effectData.applyFx = null;

            return targetPlayerStatus.StatusEffectController.TryApplyEffect(effectData, _playerStatus);
        }

        public bool ApplyInstantSupportToEnemy(EnemyIdentity enemyIdentity, ActiveSkillSupport skill, bool showFx = true)
        {
            if (enemyIdentity == null || skill == null) return false;

            var enemyStatus = enemyIdentity.GetComponent<EnemyStatus>();
            if (enemyStatus == null) return false;

            var amount = CalculateInstantSupportAmount(skill);
            return SupportSkillEffectExecutor.ApplyInstantSupport(enemyStatus, skill, amount, showFx);
        }

        /// <summary>
        /// Heroes (self or ally) that already carry the marker are refused, so the same instant
        /// support cannot stack during its duration. A self target without a hero identity falls
        /// back to this hero.
        /// </summary>
        private bool ApplyInstantSupportToResolvedTarget(ActiveSkillSupport skill, ResolvedStatusEffectTarget resolvedTarget, bool showFloatingText, bool showFx = true)
        {
            if (skill == null || !resolvedTarget.IsValid) return false;
            var targetHeroIdentity = resolvedTarget.HeroIdentity ?? _heroIdentity;
            if ((resolvedTarget.Type == StatusEffectTargetType.Ally ||
                 resolvedTarget.Type == StatusEffectTargetType.Self) &&
                HasInstantSupportStatusMarker(targetHeroIdentity, skill))
                return false;

            switch (resolvedTarget.Type)
            {
                case StatusEffectTargetType.Enemy:
                    return ApplyInstantSupportToEnemy(resolvedTarget.EnemyIdentity, skill, showFx);
                case StatusEffectTargetType.Self:
                case StatusEffectTargetType.Ally:
                    return ApplyInstantSupportToHero(targetHeroIdentity, skill, showFloatingText, showFx);
                default:
                    return false;
            }
        }

        public void SpawnSupportBuffFx(ActiveSkillSupport skill, Transform targetAnchor)
        {
            SupportSkillEffectExecutor.SpawnSupportBuffFx(skill, targetAnchor);
        }

        /// <summary>
        /// Green for hp, exp, sp and none, cyan for mp. Other attributes and amounts of 0 or below
        /// show nothing, and the text always spawns at this hero, even for an ally target.
        /// </summary>
        private void ShowInstantSupportFloatingText(AddAttribute attribute, int amount)
        {
            if (amount <= 0) return;

            switch (attribute)
            {
                case AddAttribute.hp:
                case AddAttribute.exp:
                case AddAttribute.sp:
                case AddAttribute.none:
                    InitTextDamage(Color.green, amount.ToString(CultureInfo.InvariantCulture));
                    break;
                case AddAttribute.mp:
                    InitTextDamage(Color.cyan, amount.ToString(CultureInfo.InvariantCulture));
                    break;
            }
        }

        internal void ShowEscapeScrollArrival()
        {
            Camera.WowCamera.SnapToTarget();
            WindowsManager.Open<PopupShadow>().Init(null);
        }

        /// <summary>
        /// Only escape scrolls do anything here, and only when the hero is not spawned on the
        /// network: the shadow popup opens and the hero teleports to the current location's
        /// teleport point.
        /// </summary>
        private void HandleMainSkill(ActiveSkillSupport skill)
        {
            var skillId = skill.skillID;
            if (IsEscapeScroll(skillId))
            {
                if (_heroIdentity != null && _heroIdentity.isSpawned) return;

                WindowsManager.Open<PopupShadow>().Init(null);
                Transform tpM = Game.Locations.TeleportManager.TeleportPosition(_playerStatus.PlayerStatusProgress
                    .currentLocation);
                _controller.TeleportPlayer(tpM.position);
            }
        }

        /// <summary>
        /// Taken for a support cast. SetSkillEffect, cancels and resets clear it.
        /// </summary>
        public void CaptureSupportCastCtrlModeSnapshot()
        {
            _supportCastCtrlModeSnapshot = _controller != null && _controller.IsCtrlModeEnabled;
            _supportCastCtrlModeSnapshotValid = true;
        }

        public void ClearSupportCastCtrlModeSnapshot()
        {
            _supportCastCtrlModeSnapshot = false;
            _supportCastCtrlModeSnapshotValid = false;
        }

        /// <summary>
        /// Support commands use the skill's clip or the manager's cast clip, and their last flag is
        /// true only when speedAnimation is 0. Attack commands always pass true, and other
        /// categories give null, which CastSkill treats as refused.
        /// </summary>
        private IAnimationCommand SetCurrentSkillAnimation(SkillCategory skillType, int indexSkill)
        {
            return skillType switch
            {
                SkillCategory.Support => new SkillAnimationCommand(
                    this,
                    skillType,
                    indexSkill,
                    GetSupportSkillAnimationClip(activeSkillSupport[indexSkill]),
                    activeSkillSupport[indexSkill].castTime,
                    activeSkillSupport[indexSkill].speedAnimation == 0
                ),
                SkillCategory.Active => new SkillAnimationCommand(
                    this,
                    skillType,
                    indexSkill,
                    activeSkillAttack[indexSkill].animationAttack,
                    activeSkillAttack[indexSkill].castTime,
                    true
                ),
                _ => null
            };
        }

        private AnimationClip GetSupportSkillAnimationClip(ActiveSkillSupport skill)
        {
            if (skill != null && skill.animationSupport != null)
                return skill.animationSupport;

            return _animationManager != null ? _animationManager.cast.animation : null;
        }

        /// <summary>
        /// Only removes the magic circle; the category switch does nothing beyond throwing on
        /// undefined values.
        /// </summary>
        public void PrepareSkillEffect(SkillCategory skillType, int index)
        {
            if (_magicCircle != null)
                Destroy(_magicCircle);

            switch (skillType)
            {
                case SkillCategory.None:
                    break;
                case SkillCategory.Support:
                    break;
                case SkillCategory.Active:
                    break;
                case SkillCategory.Passive:
                    break;
                case SkillCategory.Command:
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(skillType), skillType, null);
            }
        }

        /// <summary>
        /// Impact entry point: removes the cast circle, runs the support or attack handler for the
        /// index, and clears the one-shot target flag for every category. Support impacts also end
        /// the ctrl mode snapshot.
        /// </summary>
        public void SetSkillEffect(SkillCategory skillType, int indexSkill)
        {
            if (_magicCircle != null)
                Destroy(_magicCircle);

            switch (skillType)
            {
                case SkillCategory.Support:
                    HandleSupportSkill(indexSkill);
                    ClearSupportCastCtrlModeSnapshot();
                    if (oneShotResetTarget)
                        oneShotResetTarget = false;
                    break;

                case SkillCategory.Active:
                    HandleAttackSkill(indexSkill);
                    if (oneShotResetTarget)
                        oneShotResetTarget = false;
                    break;

                case SkillCategory.None:
                case SkillCategory.Passive:
                case SkillCategory.Command:
                    if (oneShotResetTarget)
                        oneShotResetTarget = false;
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(skillType), skillType, null);
            }
        }

        /// <summary>
        /// Absolute returns addValue unchanged; Percentage returns that percent of baseValue, so 25
        /// on 80 gives 20. Any other type throws.
        /// </summary>
        private float CalculateEffect(float baseValue, float addValue, ValueSkillType valueSkillType)
        {
            return valueSkillType switch
            {
                ValueSkillType.Absolute => addValue,
                ValueSkillType.Percentage => baseValue * (addValue / 100f),
                _ => throw new Exception("Unknown value type")
            };
        }

        /// <summary>
        /// Unsubscribes everything Start subscribed and saves buffs.
        /// </summary>
        private void OnDestroy()
        {
            if (_heroCombatNetwork != null) _heroCombatNetwork.EnemySingleTargetSkillResolved -= HandleEnemySingleTargetSkillResolved;
            E.OnSaveBuffItem();
            E.ChangePlayerStatus -= ChangeSpeedCast;
            E.LoadPlayerStatus -= UpdatePassiveStatus;
            E.PutEquipItem -= UpdatePassiveStatus;
            E.RemoteEquipItem -= UpdatePassiveStatus;
        }

        private void OnApplicationPause(bool pauseStatus)
        {
            if (pauseStatus)
                E.OnSaveBuffItem();
        }

        private void OnApplicationQuit()
        {
            E.OnSaveBuffItem();
        }
        
        /// <summary>
        /// Result of target resolution: the target type, the status effect controller to apply to,
        /// and the identities that network requests need. A default instance has no controller and
        /// counts as invalid.
        /// </summary>
        private readonly struct ResolvedStatusEffectTarget
        {
            public ResolvedStatusEffectTarget(
                StatusEffectTargetType type,
                StatusEffectController controller,
                GameObject targetObject = null,
                EnemyIdentity enemyIdentity = null,
                HeroIdentity heroIdentity = null)
            {
                Type = type;
                Controller = controller;
                TargetObject = targetObject;
                EnemyIdentity = enemyIdentity;
                HeroIdentity = heroIdentity;
            }

            public StatusEffectTargetType Type { get; }
            public StatusEffectController Controller { get; }
            public GameObject TargetObject { get; }
            public EnemyIdentity EnemyIdentity { get; }
            public HeroIdentity HeroIdentity { get; }
            public bool IsValid => Controller != null;
        }
    }
}
