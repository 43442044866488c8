/*
 * Runs server-authoritative combat for one networked hero. Clients and the host send auto attacks,
 * single-target skills and area skills to the server through RPCs that check the sender is the
 * owner. The server then checks range, cooldown, MP, equipment and PvP rules, applies damage to
 * enemies or other heroes, and broadcasts hit effects to observers. Enemy skills can also use a
 * reservation handshake: approve an intent, confirm the cast started, then request the impact,
 * with a refund when an unstarted reservation is dropped. Auto attacks store a snapshot and land
 * after a delay scaled by attack speed. Combat stats flow from server to observers as a buffered
 * snapshot.
 */
using PurrNet;
using System;
using System.Collections.Generic;
using System.Threading;
using Game.Combat;
using Game.EventSystem;
using Player.Controller.HeroController;
using Player.Controller.PlayerAnimation;
using Player.Controller.PlayerSkill;
using Game.Controller;
using Game.Skill;
using Game.Slot.Enum;
using Menu;
using Server.Diagnostics;
using Cysharp.Threading.Tasks;

namespace Server
{
    /// <summary>
    /// Networked combat component for a hero. Skill cooldowns live in one table shared by every
    /// skill path. There is at most one enemy skill reservation and at most one auto attack in
    /// flight at a time. Every damage path runs on a server instance, either called directly on the
    /// host or reached through an RPC.
    /// </summary>
    [UnityEngine.RequireComponent(typeof(HeroController))]
    [UnityEngine.RequireComponent(typeof(AnimationManager))]
    [UnityEngine.RequireComponent(typeof(PlayerStatus))]
    [UnityEngine.RequireComponent(typeof(PlayerSkill))]
    [UnityEngine.Scripting.Preserve]
    public sealed class HeroCombatNetwork : NetworkBehaviour
    {
        private const string CombatDamageTraceEnvironmentVariable = "WOH_COMBAT_DAMAGE_TRACE";
        private const string SkillTraceEnvironmentVariable = "WOH_SKILL_TRACE";
        /// <summary>
        /// Runs at subsystem registration, before the first scene loads. It zeroes the shared
        /// per-stage trace timestamps, so if the static array survives from an earlier play
        /// session, no stage stays muted by an old timestamp.
        /// </summary>
        [UnityEngine.RuntimeInitializeOnLoadMethod(UnityEngine.RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetPvpServerTrace() =>
            Array.Clear(NEXT_PVP_SERVER_TRACE_AT, 0, NEXT_PVP_SERVER_TRACE_AT.Length);

        /// <summary>
        /// Server-only debug log for the player-vs-player auto-attack pipeline. The stage argument
        /// indexes NEXT_PVP_SERVER_TRACE_AT: callers use 0 for request received, 1 for a rejection,
        /// 2 for reserved and 3 for the impact outcome. Each stage logs at most once every 2
        /// real-time seconds across all instances of this component. Many heroes therefore share
        /// one slot per stage.
        /// </summary>
        private void TracePlayerAutoAttack(int stage, string reason, HeroIdentity target, bool forceAttack, int executionId = 0)
        {
            if (!isServer || !CombatDamageTraceEnabled) return;
            var now = UnityEngine.Time.realtimeSinceStartupAsDouble;
            // Per-stage throttle. Example: a stage-1 log at t=10.0 sets the next allowed time to
            // 12.0. Any stage-1 call before that is dropped, whatever hero or reason it carries.
            if (now < NEXT_PVP_SERVER_TRACE_AT[stage]) return;
            NEXT_PVP_SERVER_TRACE_AT[stage] = now + 2.0;
            UnityEngine.Debug.Log($"[PVP_SERVER] stage={stage} reason={reason} executionId={executionId} "
                + $"sourceHeroId={_heroIdentity?.ServerHeroId ?? 0} targetHeroId={target?.ServerHeroId ?? 0} "
                + $"forceAttack={forceAttack} sourceMode={_heroIdentity?.PvpDisposition} sourceKarma={_heroIdentity?.Karma} "
                + $"sourcePkKills={_heroIdentity?.PkKills} hasSourceProgress={_playerStatus?.PlayerStatusProgress!=null} "
                + $"targetMode={target?.PvpDisposition} sourceHp={_playerStatus?.statusCal?.hp ?? -1} targetHp={target?.PlayerStatus?.statusCal?.hp ?? -1} "
                + $"sourcePos={transform.position} targetPos={(target != null ? target.transform.position : UnityEngine.Vector3.zero)} "
                + $"sourcePeace={PeacefulZone.Contains(transform.position)} "
                + $"targetPeace={target!=null&&PeacefulZone.Contains(target.transform.position)} "
                + $"utc={DateTime.UtcNow:O}", this);
        }

        /// <summary>
        /// Static trace switches, shared by every instance; TracePlayerAutoAttack reads the damage
        /// trace flag before formatting anything.
        /// </summary>
        private static readonly bool CombatDamageTraceEnabled = true;
        private static readonly bool SkillTraceEnabled = true;
        /// <summary>
        /// Next real time at which each auto-attack trace stage may log again. There are four
        /// slots, one per stage, shared by all instances and zeroed by ResetPvpServerTrace.
        /// </summary>
        private static readonly double[] NEXT_PVP_SERVER_TRACE_AT = new double[4];
        private const string CombatLogKey = "[CombatDamageTrace]";
        private const string SkillTraceLogKey = "[SKILL_TRACE]";
        /// <summary>
        /// Minimum seconds between enemy skill intents on the server. Any intent that passes the
        /// owner and rate checks consumes the window, even one that is rejected later as stale or
        /// invalid.
        /// </summary>
        private const double EnemySkillIntentMinimumInterval = 0.15;
        /// <summary>
        /// Lifetime of an approved enemy skill reservation in seconds. Expiry is checked lazily
        /// whenever an intent, confirmation or impact is handled. An expired reservation that never
        /// started is refunded.
        /// </summary>
        private const double ENEMY_SKILL_RESERVATION_SECONDS = 15.0;
        /// <summary>
        /// Attack speed at which an animation's attackTimer is used unscaled. A higher atkSpd
        /// shortens the impact delay proportionally, and a lower one lengthens it.
        /// </summary>
        private const float BASE_ATTACK_SPEED_VALUE = 300f;
        /// <summary>
        /// Clamp bounds in seconds for the auto-attack impact delay. The minimum value is also used
        /// as the lower bound for attack range and skill range throughout this class.
        /// </summary>
        private const float MIN_AUTO_ATTACK_IMPACT_DELAY = 0.1f;
        private const float MAX_AUTO_ATTACK_IMPACT_DELAY = 5.0f;
        /// <summary>
        /// Size of the shared non-allocating overlap buffers. An area cast considers at most 64
        /// colliders, and the physics query does not return any colliders beyond that.
        /// </summary>
        private const int AreaOverlapCapacity = 64;
        /// <summary>
        /// Extra distance allowed between the caster and the requested area centre, on top of skill
        /// range plus area radius.
        /// </summary>
        private const float AreaCastPositionTolerance = 1f;
        /// <summary>
        /// Extra reach added to attack range and skill range for single-target skills and auto
        /// attacks.
        /// </summary>
        private const float PlayerAttackRangeTolerance = 1f;
        /// <summary>
        /// Client and server each throttle combat stat refreshes to one per 0.25 unscaled seconds.
        /// The server throttle belongs to this component instance.
        /// </summary>
        private const float ClientCombatStatsRefreshInterval = 0.25f;
        private const float ServerCombatStatsRefreshInterval = 0.25f;

        [UnityEngine.SerializeField]
        private HeroController _heroController;

        [UnityEngine.SerializeField]
        private HeroIdentity _heroIdentity;

        [UnityEngine.SerializeField]
        private AnimationManager _animationManager;

        [UnityEngine.SerializeField]
        private PlayerStatus _playerStatus;

        [UnityEngine.SerializeField]
        private PlayerSkill _playerSkill;

        [UnityEngine.SerializeField]
        private HeroWeaponSync _heroWeaponSync;

        /// <summary>
        /// Physics layers searched by area skills. The default ~0 includes every layer.
        /// </summary>
        [UnityEngine.SerializeField]
        private UnityEngine.LayerMask _areaSkillTargetLayers = ~0;

        /// <summary>
        /// Reused scratch buffers for area skills: raw overlap hits, then deduplicated enemies and
        /// heroes. The enemy and hero buffers are nulled as they are consumed, so they hold no
        /// references between casts.
        /// </summary>
        private readonly UnityEngine.Collider[] _areaOverlapBuffer = new UnityEngine.Collider[AreaOverlapCapacity];
        private readonly EnemyController[] _areaEnemyBuffer = new EnemyController[AreaOverlapCapacity];
        private readonly HeroIdentity[] _areaHeroBuffer = new HeroIdentity[AreaOverlapCapacity];

        /// <summary>
        /// Server cooldown table mapping skill id to the Time.timeAsDouble at which the skill may
        /// be used again. Area, direct and reserved skill paths all share it, so a skill used on
        /// one path is on cooldown for the others. Reborn clears the table, and a refunded
        /// reservation may remove its entry.
        /// </summary>
        private readonly Dictionary<int, double> _skillReadyAt = new();
        /// <summary>
        /// State of the single enemy skill reservation. The execution id is 0 when none exists. The
        /// other fields record the intent's request id, the expiry time, whether the owner
        /// confirmed the cast started, and the MP cost and cooldown end kept for a possible refund.
        /// </summary>
        private PendingEnemySkillExecution _pendingEnemySkillExecution;
        private int _pendingEnemySkillExecutionId;
        private int _pendingEnemySkillIntentRequestId;
        private double _pendingEnemySkillExpiresAt;
        private bool _pendingEnemySkillStarted;
        private int _pendingEnemySkillMpCost;
        private double _pendingEnemySkillReadyAt;
        /// <summary>
        /// Highest intent request id the server has accepted. New ids are compared against it with
        /// wrap-aware ordering, so replayed or out-of-order intents are rejected as stale.
        /// </summary>
        private int _lastServerEnemySkillIntentRequestId;
        /// <summary>
        /// Owner-side counterpart: the newest intent response already handled. Responses to older
        /// requests that arrive late are dropped.
        /// </summary>
        private int _lastClientEnemySkillIntentResponseId;
        /// <summary>
        /// Auto-attack reservations: one pending enemy slot and one pending player slot, each with
        /// a flag and a token source for its delayed impact. Both reservation methods check both
        /// flags, so at most one auto attack of either kind is pending.
        /// </summary>
        private PendingEnemyAutoAttackExecution _pendingEnemyAutoAttackExecution;
        private bool _hasPendingEnemyAutoAttackExecution;
        private CancellationTokenSource _enemyAutoAttackCts;
        private PendingPlayerAutoAttackExecution _pendingPlayerAutoAttackExecution;
        private bool _hasPendingPlayerAutoAttackExecution;
        private CancellationTokenSource _playerAutoAttackCts;
        /// <summary>
        /// Guards that let Awake and OnSpawned both call TrySubscribeToStatusEvents without adding
        /// a handler twice. OnDestroy reads them to decide what to unsubscribe.
        /// </summary>
        private bool _isSubscribedToStatusEvents;
        private bool _isSubscribedToAuthoritativeVitals;
        /// <summary>
        /// True while a replicated stat snapshot raises the status update event. During that time
        /// the refresh request triggered by the event returns early instead of asking the server
        /// again.
        /// </summary>
        private bool _isApplyingReplicatedCombatStats;
        /// <summary>
        /// Unscaled-time throttle markers: the next moment a client refresh may be sent or a server
        /// refresh accepted. Also the next moment a throttle notice may be logged, at most once per
        /// second on each side.
        /// </summary>
        private float _nextClientCombatStatsRefreshAt;
        private float _nextServerCombatStatsRefreshAt;
        private float _nextClientCombatStatsThrottleLogAt;
        private float _nextServerCombatStatsThrottleLogAt;
        /// <summary>
        /// Rolling id counters. Each wraps from int.MaxValue back to 1, so 0 stays free to mean
        /// none.
        /// </summary>
        private int _nextEnemySkillRequestId;
        private int _nextEnemySkillExecutionId;
        private int _nextEnemyAutoAttackExecutionId;
        private int _nextPlayerAutoAttackExecutionId;
        /// <summary>
        /// Earliest server times at which another auto attack or enemy skill intent is accepted.
        /// Every auto-attack reservation sets both auto-attack fields to the same value, so enemy
        /// and player attacks share one cooldown.
        /// </summary>
        private double _nextEnemyAutoAttackAllowedAt;
        private double _nextPlayerAutoAttackAllowedAt;
        private double _nextEnemySkillIntentAllowedAt;

        /// <summary>
        /// Raised on a non-server owner instance for requests sent through
        /// RequestEnemySingleTargetSkill. It carries the request id, the target, and whether the
        /// target's hp was 0 or less after the hit.
        /// </summary>
        public event Action<int, EnemyIdentity, bool> EnemySingleTargetSkillResolved;
        /// <summary>
        /// Raised on the owner with the request id, skill id, target, approval flag, execution id
        /// (0 when rejected) and a reason string such as approved, cooldown or out_of_range.
        /// </summary>
        public event Action<int, int, EnemyIdentity, bool, int, string> EnemySkillIntentResolved;

        /// <summary>
        /// Request id of the latest direct enemy skill request sent from a client. Compare it with
        /// ids arriving through EnemySingleTargetSkillResolved.
        /// </summary>
        public int LastEnemySkillRequestId { get; private set; }

        /// <summary>
        /// Server-only reset after revival. It forgets cooldowns and drops the enemy skill
        /// reservation, refunding MP if the reservation was never started. It also cancels both
        /// pending auto-attack timers and reopens every rate window.
        /// </summary>
        public void ResetAfterRebornOnServer()
        {
            if (!isServer)
                return;

            _skillReadyAt.Clear();
            ClearPendingEnemySkillExecution();
            // Marks every request id issued so far as answered. When the owner is also the server,
            // responses to intents sent before revival are then ignored.
            _lastClientEnemySkillIntentResponseId = _nextEnemySkillRequestId;
            ClearPendingEnemyAutoAttackExecution(cancel: true);
            ClearPendingPlayerAutoAttackExecution(cancel: true);
            _nextEnemyAutoAttackAllowedAt = 0.0;
            _nextPlayerAutoAttackAllowedAt = 0.0;
            _nextEnemySkillIntentAllowedAt = 0.0;
        }

        /// <summary>
        /// Starts an auto attack on an enemy. A server instance passes its owner id, or default
        /// when unowned, as the sender; an unowned instance then fails the reservation's owner
        /// check. A client forwards the request by RPC.
        /// </summary>
        public void RequestEnemyAutoAttackStart(EnemyIdentity enemyIdentity)
        {
            if (enemyIdentity == null) return;
            if (isServer)
                TryReserveEnemyAutoAttackExecution(enemyIdentity, owner.HasValue ? owner.Value : default);
            else
                RequestEnemyAutoAttackStartServerRpc(enemyIdentity);
        }

        /// <summary>
        /// Owner-facing entry for auto-attacking another hero. The local checks (target present,
        /// controller can start PvP) decide which trace reason is written and whether anything is
        /// sent. Ctrl mode becomes the forceAttack flag, which the server checks against the
        /// target's PvP disposition.
        /// </summary>
        public void RequestPlayerAutoAttackStart(HeroIdentity targetHeroIdentity)
        {
            var canStart = targetHeroIdentity != null
                && _heroController != null
                && _heroController.CanStartPvpAttack();
            PvpClientTrace.Write(
                PvpClientTraceStage.AutoAttackRequest,
                _heroIdentity,
                targetHeroIdentity,
                canStart ? "request_enter" : "local_validation_failed",
                _heroController != null && _heroController.IsCtrlModeEnabled);
            if (!canStart) return;
            // Requests a throttled stats resync before the attack. On a server instance this
            // rebroadcasts the authoritative snapshot immediately.
            TrySyncCombatStatsWithServer();

            if (isServer)
                TryReservePlayerAutoAttackExecution(
                    targetHeroIdentity,
                    owner.HasValue ? owner.Value : default,
                    _heroController.IsCtrlModeEnabled);
            else
            {
                PvpClientTrace.Write(
                    PvpClientTraceStage.AutoAttackSent,
                    _heroIdentity,
                    targetHeroIdentity,
                    "sending_rpc",
                    _heroController.IsCtrlModeEnabled);
                RequestPlayerAutoAttackStartServerRpc(
                    targetHeroIdentity,
                    _heroController.IsCtrlModeEnabled);
            }
        }

        /// <summary>
        /// Server entry for a client's PvP auto-attack request. RPCInfo.sender is passed on, and
        /// the reservation performs the owner check.
        /// </summary>
        [ServerRpc]
        private void RequestPlayerAutoAttackStartServerRpc(HeroIdentity targetHeroIdentity, bool forceAttack, RPCInfo info = default)
        {
            TryReservePlayerAutoAttackExecution(targetHeroIdentity, info.sender, forceAttack);
        }

        /// <summary>
        /// Server entry for a client's enemy auto-attack request. The owner check happens inside
        /// the reservation, which rejects silently.
        /// </summary>
        [ServerRpc]
        private void RequestEnemyAutoAttackStartServerRpc(EnemyIdentity enemyIdentity, RPCInfo info = default)
        {
            TryReserveEnemyAutoAttackExecution(enemyIdentity, info.sender);
        }

        /// <summary>
        /// Convenience overload that allocates the next request id. It returns that id, or 0 when
        /// the request is refused locally; note that the id is consumed even on refusal.
        /// </summary>
        public int RequestEnemySingleTargetSkillIntent(int skillId, EnemyIdentity enemyIdentity)
        {
            return RequestEnemySingleTargetSkillIntent(skillId, enemyIdentity, AllocateEnemySkillIntentRequestId());
        }

        /// <summary>
        /// Advances and returns the shared request counter, wrapping from int.MaxValue to 1 so the
        /// returned id is always positive. RequestEnemySingleTargetSkill advances the same counter.
        /// </summary>
        public int AllocateEnemySkillIntentRequestId()
        {
            _nextEnemySkillRequestId = _nextEnemySkillRequestId == int.MaxValue
                ? 1
                : _nextEnemySkillRequestId + 1;
            return _nextEnemySkillRequestId;
        }

        /// <summary>
        /// Treats every id issued so far as already answered. Example: with ids up to 7 issued, the
        /// last handled id becomes 7. A late response for 7 then fails the newer-than check, and
        /// the next id, 8, is accepted.
        /// </summary>
        public void ResetLocalEnemySkillIntentResponses()
        {
            _lastClientEnemySkillIntentResponseId = _nextEnemySkillRequestId;
        }

        /// <summary>
        /// Sends an enemy skill intent under a caller-chosen id. Only a spawned owner may send, and
        /// the id must be positive. It returns the id on dispatch or 0 when refused; the answer
        /// arrives later through EnemySkillIntentResolved.
        /// </summary>
        public int RequestEnemySingleTargetSkillIntent(int skillId, EnemyIdentity enemyIdentity, int requestId)
        {
            // Every refusal here returns 0 before anything is sent, which is how callers tell a
            // local refusal from a dispatched request.
            if (enemyIdentity == null || !isSpawned || !isOwner || requestId <= 0) return 0;

            if (isServer)
            {
                TryReserveEnemySkillExecution(
                    skillId,
                    enemyIdentity,
                    requestId,
                    owner.HasValue ? owner.Value : default);
            }
            else
            {
                RequestEnemySingleTargetSkillIntentServerRpc(skillId, enemyIdentity, requestId);
            }
            return requestId;
        }

        /// <summary>
        /// Asks the server to land a reserved enemy skill. It lands only when the id matches the
        /// current reservation and that reservation has already been confirmed as started.
        /// </summary>
        public void RequestReservedEnemySingleTargetSkillImpact(int executionId)
        {
            if (executionId <= 0) return;

            if (isServer)
                ApplyReservedEnemySkillExecution(executionId);
            else
                RequestReservedEnemySingleTargetSkillImpactServerRpc(executionId);
        }

        /// <summary>
        /// Withdraws an intent by its request id. The server clears the reservation only if that
        /// request id still owns it, and refunds when the cast had not started.
        /// </summary>
        public void CancelEnemySkillIntent(int requestId)
        {
            if (requestId <= 0 || !isSpawned || !isOwner) return;
            if (isServer)
                CancelEnemySkillIntentOnServer(requestId);
            else
                CancelEnemySkillIntentServerRpc(requestId);
        }

        /// <summary>
        /// Marks the current reservation as started. From then on a cancel or expiry no longer
        /// refunds MP or cooldown, and an impact request for that execution is accepted.
        /// </summary>
        public void ConfirmEnemySkillStarted(int executionId)
        {
            if (executionId <= 0 || !isSpawned || !isOwner) return;
            if (isServer)
                ConfirmEnemySkillStartedOnServer(executionId);
            else
                ConfirmEnemySkillStartedServerRpc(executionId);
        }

        [ServerRpc]
        private void ConfirmEnemySkillStartedServerRpc(int executionId, RPCInfo info = default)
        {
            // Accepted only from the owning connection; other senders are ignored without a reply.
            if (owner.HasValue && owner.Value == info.sender)
                ConfirmEnemySkillStartedOnServer(executionId);
        }

        private void ConfirmEnemySkillStartedOnServer(int executionId)
        {
            // An overdue reservation is expired first. A confirmation arriving after the 15-second
            // window therefore finds no matching id and changes nothing.
            ExpirePendingEnemySkillExecution(UnityEngine.Time.timeAsDouble);
            if (executionId > 0 && executionId == _pendingEnemySkillExecutionId)
                _pendingEnemySkillStarted = true;
        }

        [ServerRpc]
        private void CancelEnemySkillIntentServerRpc(int requestId, RPCInfo info = default)
        {
            if (owner.HasValue && owner.Value == info.sender)
                CancelEnemySkillIntentOnServer(requestId);
        }

        /// <summary>
        /// Only the request id currently holding the reservation can clear it, so a late cancel for
        /// an older intent cannot remove a newer reservation.
        /// </summary>
        private void CancelEnemySkillIntentOnServer(int requestId)
        {
            if (requestId == _pendingEnemySkillIntentRequestId)
                ClearPendingEnemySkillExecution();
        }

        /// <summary>
        /// Dispatches an auto attack by target kind. It returns true once a request has been sent,
        /// not when it hits. A hero target must also pass the controller's CanAttackPlayerTarget
        /// check; a failed check returns false.
        /// </summary>
        public bool RequestAutoAttack(Target target)
        {
            if (target == null || !target.IsValid || !target.IsCombatTarget)
                return false;

            switch (target.CombatType)
            {
                case CombatTargetType.Enemy:
                    if (target.EnemyIdentity != null)
                    {
                        RequestAutoAttack(target.EnemyIdentity);
                        return true;
                    }
                    break;
                case CombatTargetType.Hero:
                    if (target.HeroIdentity != null)
                    {
                        if (_heroController == null || !_heroController.CanAttackPlayerTarget(target.HeroIdentity))
                            return false;
                        RequestPlayerAttack(target.HeroIdentity);
                        return true;
                    }
                    break;
            }

            return false;
        }

        /// <summary>
        /// Caches components and subscribes to status events as early as possible. OnSpawned
        /// repeats both calls, and the subscription flags keep the handlers from being added twice.
        /// </summary>
        private void Awake()
        {
            CacheComponents();
            TrySubscribeToStatusEvents();
        }

        public void RequestAutoAttack(EnemyIdentity enemyIdentity)
        {
            RequestEnemyAutoAttackStart(enemyIdentity);
        }

        private void RequestPlayerAttack(HeroIdentity targetHeroIdentity)
        {
            RequestPlayerAutoAttackStart(targetHeroIdentity);
        }

        /// <summary>
        /// Area skill request. With player targets allowed, the caster must be able to start PvP
        /// locally before anything is sent. The server validates everything else in ApplyAreaSkill,
        /// and a client's ctrl mode is forwarded as forceAttack.
        /// </summary>
        public void RequestAreaSkill(int skillId, UnityEngine.Vector3 position, bool allowPlayerTargets)
        {
            if (allowPlayerTargets && (_heroController == null || !_heroController.CanStartPvpAttack()))
                return;

            TrySyncCombatStatsWithServer();
            if (isServer)
                ApplyAreaSkill(skillId, position, allowPlayerTargets, _heroController != null && _heroController.IsCtrlModeEnabled);
            else
                RequestAreaSkillServerRpc(skillId, position, allowPlayerTargets, _heroController != null && _heroController.IsCtrlModeEnabled);
        }

        [ServerRpc]
        private void RequestAreaSkillServerRpc(int skillId, UnityEngine.Vector3 position, bool allowPlayerTargets, bool forceAttack, RPCInfo info = default)
        {
            if (!owner.HasValue || owner.Value != info.sender)
                return;
            ApplyAreaSkill(skillId, position, allowPlayerTargets, forceAttack);
        }

        /// <summary>
        /// Single-target skill on another hero. Each local rejection is traced with a reason:
        /// missing target, missing controller, controller refusing PvP (reported as
        /// peace_zone_blocked), or no attack intent on this target (intent_missing).
        /// </summary>
        public void RequestSingleTargetSkill(int skillId, HeroIdentity targetHeroIdentity)
        {
            PvpClientTrace.Write(
                PvpClientTraceStage.SkillRequest,
                _heroIdentity,
                targetHeroIdentity,
                "request_enter",
                _heroController != null && _heroController.IsCtrlModeEnabled,
                skillId);
            if (targetHeroIdentity == null || _heroController == null || !_heroController.CanStartPvpAttack())
            {
                PvpClientTrace.Write(
                    PvpClientTraceStage.SkillBlocked,
                    _heroIdentity,
                    targetHeroIdentity,
                    targetHeroIdentity == null
                        ? "target_missing"
                        : _heroController == null
                            ? "controller_missing"
                            : "peace_zone_blocked",
                    _heroController != null && _heroController.IsCtrlModeEnabled,
                    skillId);
                return;
            }
            if (!_heroController.CanAttackPlayerTarget(targetHeroIdentity))
            {
                PvpClientTrace.Write(
                    PvpClientTraceStage.SkillBlocked,
                    _heroIdentity,
                    targetHeroIdentity,
                    "intent_missing",
                    _heroController.IsCtrlModeEnabled,
                    skillId);
                return;
            }

            TrySyncCombatStatsWithServer();
            if (isServer)
                ApplyPlayerSingleTargetSkill(skillId, targetHeroIdentity, _heroController.IsCtrlModeEnabled);
            else
            {
                PvpClientTrace.Write(
                    PvpClientTraceStage.SkillSent,
                    _heroIdentity,
                    targetHeroIdentity,
                    "sending_rpc",
                    _heroController.IsCtrlModeEnabled,
                    skillId);
                RequestSingleTargetSkillServerRpc(skillId, targetHeroIdentity, _heroController.IsCtrlModeEnabled);
            }
        }

        /// <summary>
        /// Direct enemy skill without reservation. A server applies it at once and returns false,
        /// since no reply follows. A client advances the shared request counter, stores the id in
        /// LastEnemySkillRequestId and returns true, expecting EnemySingleTargetSkillResolved.
        /// </summary>
        public bool RequestEnemySingleTargetSkill(int skillId, EnemyIdentity enemyIdentity)
        {
            if (enemyIdentity == null)
                return false;

            TrySyncCombatStatsWithServer();
            if (isServer)
            {
                ApplyEnemySingleTargetSkill(skillId, enemyIdentity);
                return false;
            }
            else
            {
                _nextEnemySkillRequestId = _nextEnemySkillRequestId == int.MaxValue ? 1 : _nextEnemySkillRequestId + 1;
                LastEnemySkillRequestId = _nextEnemySkillRequestId;
                RequestEnemySingleTargetSkillServerRpc(skillId, enemyIdentity, _nextEnemySkillRequestId);
                return true;
            }
        }

        [ServerRpc]
        private void RequestSingleTargetSkillServerRpc(int skillId, HeroIdentity targetHeroIdentity, bool forceAttack, RPCInfo info = default)
        {
            if (!owner.HasValue || owner.Value != info.sender)
                return;
            ApplyPlayerSingleTargetSkill(skillId, targetHeroIdentity, forceAttack);
        }

        [ServerRpc]
        private void RequestEnemySingleTargetSkillServerRpc(int skillId, EnemyIdentity enemyIdentity, int requestId, RPCInfo info = default)
        {
            if (!owner.HasValue || owner.Value != info.sender)
                return;
            ApplyEnemySingleTargetSkill(skillId, enemyIdentity, requestId);
        }

        /// <summary>
        /// There is no owner check in this handler. TryReserveEnemySkillExecution performs it and
        /// answers a non-owner with sender_not_owner.
        /// </summary>
        [ServerRpc]
        private void RequestEnemySingleTargetSkillIntentServerRpc(int skillId, EnemyIdentity enemyIdentity, int requestId, RPCInfo info = default)
        {
            TryReserveEnemySkillExecution(skillId, enemyIdentity, requestId, info.sender);
        }

        /// <summary>
        /// Server entry for landing a reserved skill. Non-owner senders are dropped before the
        /// reservation is consulted.
        /// </summary>
        [ServerRpc]
        private void RequestReservedEnemySingleTargetSkillImpactServerRpc(
            int executionId,
            RPCInfo info = default)
        {
            if (!owner.HasValue || owner.Value != info.sender)
                return;
            ApplyReservedEnemySkillExecution(executionId);
        }

        /// <summary>
        /// Server-side area skill. Order: validate skill, equipment and cast distance; check
        /// cooldown; spend MP; start cooldown; play source fx; then collect and damage targets. MP
        /// and cooldown are spent before the overlap query, so a cast that finds no targets still
        /// costs both.
        /// </summary>
        private void ApplyAreaSkill(int skillId, UnityEngine.Vector3 position, bool allowPlayerTargets, bool forceAttack)
        {
            CacheComponents();
            if (!TryGetAreaSkill(skillId, out var skill) || _heroIdentity == null || _playerStatus == null)
                return;
            if (_playerSkill == null || !_playerSkill.CanUseSkillWithCurrentEquipment(skill))
                return;

            // Cast position limit = max(0, range) + area + 1. Example: range 5 and area 3 give 9,
            // compared as squared distance against 81 to avoid a square root.
            float maxCastDistance = UnityEngine.Mathf.Max(0f, skill.skillRange) + skill.skillArea + AreaCastPositionTolerance;
            if ((position - transform.position).sqrMagnitude > maxCastDistance * maxCastDistance)
                return;

            double now = UnityEngine.Time.timeAsDouble;
            if (_skillReadyAt.TryGetValue(skillId, out var readyAt) && now < readyAt)
                return;
            if (!TrySpendMpForSkill(skill))
                return;

            // A negative delayToUse counts as 0, which leaves the skill ready again at the same
            // time.
            _skillReadyAt[skillId] = now + UnityEngine.Mathf.Max(0f, skill.delayToUse);

            if (skill.skillFX != null)
                PlayAttackSkillSourceFxObserversRpc(skillId);

            // Trigger colliders are included in the query. A target with several colliders can
            // appear more than once, and the Contains checks below filter out the duplicates.
            int overlapCount = UnityEngine.Physics.OverlapSphereNonAlloc(
                position,
                skill.skillArea,
                _areaOverlapBuffer,
                _areaSkillTargetLayers,
                UnityEngine.QueryTriggerInteraction.Collide);
            int enemyCount = 0;
            int heroCount = 0;
            for (int index = 0; index < overlapCount; index++)
            {
                var collider = _areaOverlapBuffer[index];
                if (collider == null) continue;

                // Collider-to-component lookups go through CombatTargetCache, so repeated casts
                // avoid GetComponentInParent.
                var enemy = CombatTargetCache.ResolveEnemy(collider);
                if (CanApplyDamage(enemy) && !ContainsAreaEnemy(enemy, enemyCount))
                    _areaEnemyBuffer[enemyCount++] = enemy;

                // With player targets disallowed, heroes are never resolved; enemies are still
                // collected.
                if (!allowPlayerTargets)
                    continue;

                // A hero must pass the damage and PvP rules and have its transform position inside
                // the sphere; a collider merely touching the sphere is not enough.
                var targetHeroIdentity = CombatTargetCache.ResolveHero(collider);
                if (CanApplyPlayerDamage(targetHeroIdentity, out _, out _)
                    && PlayerPvpRules.CanAttack(targetHeroIdentity.PvpDisposition, forceAttack)
                    && IsPlayerTargetInArea(targetHeroIdentity, position, skill.skillArea)
                    && !ContainsAreaHero(targetHeroIdentity, heroCount))
                    _areaHeroBuffer[heroCount++] = targetHeroIdentity;
            }

            // Attack power is computed once per cast and used for every target. Example: atk 100,
            // multipleDamage 1.5 and an upgrade multiplier of 1.2 give 180.
            float effectMultiplier = _playerSkill.GetSkillUpgradeEffectMultiplier(skill);
            float attackPower = _playerStatus.statusCal.atk * skill.multipleDamage * effectMultiplier;

            for (int index = 0; index < enemyCount; index++)
            {
                var enemy = _areaEnemyBuffer[index];
                // Each slot is cleared as it is read, so the buffer is empty for the next cast
                // even when an entry is skipped.
                _areaEnemyBuffer[index] = null;
                var targetEnemyIdentity = enemy?.EnemyIdentity;
                if (targetEnemyIdentity == null)
                    continue;

                enemy.LockTarget(_heroController.gameObject);
                // canMiss false means skill damage skips the miss roll. The return value is
                // discarded, so aggro and the hit broadcast follow for every collected enemy.
                _ = enemy.GetDamage(
                    _playerStatus,
                    attackPower,
                    skill.skillAccurate,
                    skill.flichValue,
                    null,
                    skill.soundFxTarget,
                    canMiss: false);
                targetEnemyIdentity.SetAggroTarget(_heroIdentity);
                PlayAreaSkillHitFxObserversRpc(targetEnemyIdentity, skillId);
            }

            for (int index = 0; index < heroCount; index++)
            {
                var targetHeroIdentity = _areaHeroBuffer[index];
                _areaHeroBuffer[index] = null;
                // Each hero is checked again at commit; one that fails is skipped without stopping
                // the loop.
                if (!CanApplyPlayerDamage(targetHeroIdentity, out var targetController, out var targetStatus)
                    || !PlayerPvpRules.CanAttack(targetHeroIdentity.PvpDisposition, forceAttack))
                    continue;

                // Aggression is registered before damage, so it is recorded even if the target
                // controller then rejects the hit.
                _heroIdentity.RegisterPvpAggression(targetHeroIdentity);
                // The target's disposition is read after aggression is registered and before
                // damage, then passed to RegisterPvpDamage.
                var attackerDispositionAtCommit = targetHeroIdentity.PvpDisposition;
                // Defence reduction, weapon modifiers and a ±10% random spread happen in
                // CalculatePlayerDamage, with a minimum of 1.
                int damage = CalculatePlayerDamage(attackPower, targetStatus.statusCal.def);
                bool didFlinch, died;
                // When the target controller rejects the damage, no PvP damage is registered and
                // no hit is broadcast for that hero.
                if (!targetController.ReceivePvpDamage(
                        damage,
                        skill.flichValue,
                        spawnDamageText: true,
                        out didFlinch,
                        out died))
                {
                    continue;
                }

                targetHeroIdentity.RegisterPvpDamage(
                    _heroIdentity,
                    died,
                    attackerDispositionAtCommit);
                PlayAreaSkillHitFxOnHeroObserversRpc(targetHeroIdentity, skillId, didFlinch, died);
            }
        }

        /// <summary>
        /// Observer-side enemy hit fx. It is skipped on a dedicated server. The effect spawns at
        /// the enemy's position with the prefab's own rotation and is parented to the enemy,
        /// keeping its world pose.
        /// </summary>
        [ObserversRpc]
        private void PlayAreaSkillHitFxObserversRpc(EnemyIdentity enemyIdentity, int skillId)
        {
            if (IsDedicatedServerRuntime() || enemyIdentity == null || !TryGetAttackPresentationSkill(skillId, out var skill) || skill.skillFxTarget == null)
                return;

            var enemyTransform = enemyIdentity.transform;
            var fx = UnityEngine.Object.Instantiate(skill.skillFxTarget, enemyTransform.position, skill.skillFxTarget.transform.rotation);
            fx.transform.SetParent(enemyTransform, true);
        }

        [ObserversRpc]
        private void PlayAreaSkillHitFxOnHeroObserversRpc(
            HeroIdentity heroIdentity,
            int skillId,
            bool didFlinch,
            bool died)
        {
            // The trace is written before the dedicated-server check, so it runs on every
            // receiving instance.
            PvpClientTrace.Write(PvpClientTraceStage.HitReceived, _heroIdentity, heroIdentity, "area_hit_received", skillId: skillId);
            if (IsDedicatedServerRuntime() || heroIdentity == null)
                return;

            // The flinch and death presentation runs even when the skill defines no target fx.
            heroIdentity.HeroController?.ApplyPvpHitPresentation(didFlinch, died);
            if (!TryGetAttackPresentationSkill(skillId, out var skill) || skill.skillFxTarget == null)
                return;

            var heroTransform = heroIdentity.transform;
            var fx = UnityEngine.Object.Instantiate(
                skill.skillFxTarget,
                heroTransform.position,
                skill.skillFxTarget.transform.rotation);
            fx.transform.SetParent(heroTransform, true);
        }

        [ObserversRpc]
        private void PlayAttackSkillSourceFxObserversRpc(int skillId)
        {
            // Both a dedicated server and the owning client skip the caster-side fx.
            if (IsDedicatedServerRuntime() || isOwner || !TryGetAttackPresentationSkill(skillId, out var skill) || skill.skillFX == null)
                return;

            UnityEngine.Object.Instantiate(skill.skillFX, transform.position, UnityEngine.Quaternion.identity, transform);
        }

        /// <summary>
        /// Looks the skill up in the player skill data first, then in the item skill data. A skill
        /// that is not an ActiveSkillAttack counts as not found in either.
        /// </summary>
        private bool TryGetAttackPresentationSkill(int skillId, out ActiveSkillAttack skill)
        {
            skill = _playerSkill?.PlayerSkillData?.FindSkill(skillId) as ActiveSkillAttack
                ?? _playerSkill?.ItemSkillData?.FindSkill(skillId) as ActiveSkillAttack;
            return skill != null;
        }

        /// <summary>
        /// Returns the first active attack skill with this id and a positive area radius. A skill
        /// with zero area is never treated as an area skill.
        /// </summary>
        private bool TryGetAreaSkill(int skillId, out ActiveSkillAttack skill)
        {
            skill = null;
            if (_playerSkill == null || _playerSkill.activeSkillAttack == null)
                return false;

            for (int i = 0; i < _playerSkill.activeSkillAttack.Count; i++)
            {
                var candidate = _playerSkill.activeSkillAttack[i];
                if (candidate == null || candidate.skillID != skillId || candidate.skillArea <= 0f)
                    continue;

                skill = candidate;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Server approval for an enemy skill intent; every exit reports a reason to the sender.
        /// Checks run in order: owner, rate window, request ordering, existing reservation, skill
        /// and target, equipment, range, cooldown, MP. Approval spends MP, starts the cooldown and
        /// stores a snapshot under a new execution id that expires in 15 seconds.
        /// </summary>
        private void TryReserveEnemySkillExecution(
            int skillId,
            EnemyIdentity enemyIdentity,
            int requestId,
            PlayerID sender)
        {
            CacheComponents();
            if (!owner.HasValue || owner.Value != sender)
            {
                ResolveEnemySkillIntent(requestId, skillId, enemyIdentity, false, 0, "sender_not_owner", sender);
                return;
            }

            // The rate window is consumed before the ordering check. A stale request therefore
            // also blocks another intent for 0.15 seconds.
            double now = UnityEngine.Time.timeAsDouble;
            if (now < _nextEnemySkillIntentAllowedAt)
            {
                ResolveEnemySkillIntent(requestId, skillId, enemyIdentity, false, 0, "rate_limited", sender);
                return;
            }
            _nextEnemySkillIntentAllowedAt = now + EnemySkillIntentMinimumInterval;
            if (!IsNewerEnemySkillRequest(requestId, _lastServerEnemySkillIntentRequestId))
            {
                ResolveEnemySkillIntent(requestId, skillId, enemyIdentity, false, 0, "stale_request", sender);
                return;
            }
            // Recorded before the remaining checks. A request id rejected below cannot be approved
            // on a retry with the same id.
            _lastServerEnemySkillIntentRequestId = requestId;
            // An overdue reservation is dropped, with a refund if unstarted, so it does not block
            // this intent.
            ExpirePendingEnemySkillExecution(now);
            if (_pendingEnemySkillExecutionId != 0)
            {
                ResolveEnemySkillIntent(requestId, skillId, enemyIdentity, false, 0, "execution_pending", sender);
                return;
            }

            var enemy = enemyIdentity != null ? enemyIdentity.EnemyController : null;
            // _playerStatus is dereferenced here only after CanApplyDamage has already required it
            // to be non-null.
            if (!TryGetSingleTargetSkill(skillId, out var skillAttack)
                || !CanApplyDamage(enemy)
                || _heroIdentity == null
                || _playerStatus.statusCal.hp <= 0)
            {
                ResolveEnemySkillIntent(requestId, skillId, enemyIdentity, false, 0, "invalid_skill_or_target", sender);
                return;
            }

            if (_playerSkill == null || !_playerSkill.CanUseSkillWithCurrentEquipment(skillAttack))
            {
                ResolveEnemySkillIntent(
                    requestId,
                    skillId,
                    enemyIdentity,
                    false,
                    0,
                    "item_requirement_failed",
                    sender);
                return;
            }

            // Reach = max(0.1, skillRange) + 1. Example: skillRange 3 allows 4 units of combat
            // distance, measured with body radii by IsEnemyTargetInRange.
            float maxSkillRange = UnityEngine.Mathf.Max(
                MIN_AUTO_ATTACK_IMPACT_DELAY,
                skillAttack.skillRange) + PlayerAttackRangeTolerance;

            if (!IsEnemyTargetInRange(enemyIdentity, transform.position, maxSkillRange))
            {
                ResolveEnemySkillIntent(requestId, skillId, enemyIdentity, false, 0, "out_of_range", sender);
                return;
            }

            if (_skillReadyAt.TryGetValue(skillId, out var readyAt) && now < readyAt)
            {
                ResolveEnemySkillIntent(requestId, skillId, enemyIdentity, false, 0, "cooldown", sender);
                return;
            }

            // The upgrade multiplier is read before MP is spent. Attack power is then fixed into
            // the snapshot, so later stat changes do not alter the reserved hit.
            float effectMultiplier = _playerSkill.GetSkillUpgradeEffectMultiplier(skillAttack);
            if (!TrySpendMpForSkill(skillAttack))
            {
                ResolveEnemySkillIntent(requestId, skillId, enemyIdentity, false, 0, "insufficient_mp", sender);
                return;
            }
            _skillReadyAt[skillId] = now + UnityEngine.Mathf.Max(0f, skillAttack.delayToUse);

            // Execution ids wrap from int.MaxValue to 1, so a live reservation never has id 0.
            _nextEnemySkillExecutionId = _nextEnemySkillExecutionId == int.MaxValue
                ? 1
                : _nextEnemySkillExecutionId + 1;
            int executionId = _nextEnemySkillExecutionId;
            _pendingEnemySkillExecution = new PendingEnemySkillExecution(
                skillId,
                enemyIdentity,
                _playerStatus.statusCal.atk * skillAttack.multipleDamage * effectMultiplier,
                skillAttack.skillAccurate,
                skillAttack.flichValue,
                skillAttack.soundFxTarget);
            _pendingEnemySkillExecutionId = executionId;
            _pendingEnemySkillIntentRequestId = requestId;
            // Expiry is measured from approval, not from the start confirmation.
            _pendingEnemySkillExpiresAt = now + ENEMY_SKILL_RESERVATION_SECONDS;
            _pendingEnemySkillStarted = false;
            // Stored for a refund; it equals the amount TrySpendMpForSkill just deducted.
            _pendingEnemySkillMpCost = UnityEngine.Mathf.Max(0, skillAttack.mpUse);
            // Kept so a refund can tell whether the cooldown entry is still the one this approval
            // set.
            _pendingEnemySkillReadyAt = _skillReadyAt[skillId];
            // The approved reply carries the remaining cooldown that was just set, which the owner
            // uses to align its local cooldown.
            ResolveEnemySkillIntent(requestId, skillId, enemyIdentity, true, executionId, "approved", sender);
        }

        /// <summary>
        /// Wrap-aware ordering of positive ids with a half-window of 2^30 - 1. Previous 5, request
        /// 6: diff 1, newer. Previous 5, request 3: diff -2, not newer. Previous int.MaxValue,
        /// request 1: diff about -2.1 billion, below the window, so the wrapped id is newer.
        /// Previous 0 accepts any positive id, and equal ids are never newer.
        /// </summary>
        private static bool IsNewerEnemySkillRequest(int requestId, int previousId)
        {
            if (requestId <= 0)
                return false;
            // The difference is taken in long so subtracting ids near the int limits cannot
            // overflow.
            long diff = (long)requestId - previousId;
            return previousId == 0 || (diff > 0L && diff <= 1073741823L) || diff < -1073741823L;
        }

        /// <summary>
        /// Drops the reservation and resets all of its fields. If one existed and was never
        /// confirmed as started, the approval is undone: the MP cost is returned, capped at mpMax,
        /// and the cooldown entry is removed. With nothing pending, only the fields are reset.
        /// </summary>
        private void ClearPendingEnemySkillExecution()
        {
            bool wasApproved = _pendingEnemySkillExecutionId != 0 && !_pendingEnemySkillStarted;
            // These values are read before the fields are reset, because the refund below needs
            // them.
            int skillId = _pendingEnemySkillExecution.SkillId;
            int mpCost = _pendingEnemySkillMpCost;
            double approvedReadyAt = _pendingEnemySkillReadyAt;
            _pendingEnemySkillExecution = default;
            _pendingEnemySkillExecutionId = 0;
            _pendingEnemySkillIntentRequestId = 0;
            _pendingEnemySkillExpiresAt = 0;
            _pendingEnemySkillStarted = false;
            _pendingEnemySkillMpCost = 0;
            _pendingEnemySkillReadyAt = 0;

            if (!wasApproved) return;
            // A later use of the same skill that set a new cooldown is left untouched. Example:
            // approved readyAt 20.0 with the table still at 20.0 removes the entry; a table value
            // of 25.0 is kept.
            if (_skillReadyAt.TryGetValue(skillId, out double currentReadyAt)
                && currentReadyAt == approvedReadyAt)
            {
                _skillReadyAt.Remove(skillId);
            }
            if (mpCost > 0 && _playerStatus != null)
            {
                // The refund is widened to long before adding, then capped. Example: mp 10, cost
                // 20 and mpMax 25 give 25, not 30.
                _playerStatus.statusCal.mp = (int)Math.Min(
                    _playerStatus.mpMax,
                    (long)_playerStatus.statusCal.mp + mpCost);
                // The refunded vitals are pushed only while both this component and the hero
                // identity are spawned on a server.
                if (isServer && isSpawned
                    && _heroIdentity != null && _heroIdentity.isSpawned)
                {
                    _heroIdentity.SyncVitals(_playerStatus.statusCal.hp, _playerStatus.statusCal.mp);
                }
            }
        }

        /// <summary>
        /// Lazy expiry: runs at the start of reserve, confirm and impact handling rather than on a
        /// timer.
        /// </summary>
        private void ExpirePendingEnemySkillExecution(double now)
        {
            if (_pendingEnemySkillExecutionId != 0 && now >= _pendingEnemySkillExpiresAt)
                ClearPendingEnemySkillExecution();
        }

        /// <summary>
        /// Lands a reserved enemy skill. The reservation is cleared before damage, and because it
        /// had started no refund happens. The target's life is checked again, while the stored
        /// snapshot supplies attack power, accuracy, flinch and sound.
        /// </summary>
        private void ApplyReservedEnemySkillExecution(int executionId)
        {
            ExpirePendingEnemySkillExecution(UnityEngine.Time.timeAsDouble);
            // The impact is ignored unless the id matches the live reservation and the owner
            // confirmed the start. An unconfirmed reservation stays pending until cancel or
            // expiry.
            if (executionId <= 0 || executionId != _pendingEnemySkillExecutionId
                || !_pendingEnemySkillStarted)
                return;

            var execution = _pendingEnemySkillExecution;
            ClearPendingEnemySkillExecution();

            // A target that died since approval only loses the hit; MP and cooldown stay spent.
            var enemy = execution.Target != null ? execution.Target.EnemyController : null;
            if (!CanApplyDamage(enemy) || _playerStatus.statusCal.hp <= 0)
                return;

            // If GetDamage reports no damage, aggro and fx are skipped.
            enemy.LockTarget(_heroController.gameObject);
            if (!enemy.GetDamage(
                    _playerStatus,
                    execution.AttackPower,
                    execution.Accuracy,
                    execution.FlinchValue,
                    null,
                    execution.Sound,
                    canMiss: false))
                return;

            execution.Target.SetAggroTarget(_heroIdentity);
            // Caster fx play at impact time, not at approval.
            if (TryGetAttackPresentationSkill(execution.SkillId, out var skill)
                && skill.skillFX != null)
            {
                PlayAttackSkillSourceFxObserversRpc(execution.SkillId);
            }
            PlaySingleTargetSkillHitFxOnEnemyObserversRpc(execution.Target, execution.SkillId);
        }

        /// <summary>
        /// Replies to the requesting player. The remaining cooldown comes from the server table at
        /// reply time, or 0 when the skill has no entry. A host owner handles the reply directly,
        /// because the TargetRpc handler returns on server instances.
        /// </summary>
        private void ResolveEnemySkillIntent(
            int requestId,
            int skillId,
            EnemyIdentity enemyIdentity,
            bool approved,
            int executionId,
            string reason,
            PlayerID target)
        {
            float cooldownRemaining = _skillReadyAt.TryGetValue(skillId, out var readyAt)
                ? (float)Math.Max(0.0, readyAt - UnityEngine.Time.timeAsDouble)
                : 0f;
            if (isServer && isClient && isOwner)
            {
                HandleEnemySkillIntentResponse(requestId, skillId, enemyIdentity, approved, executionId, reason, cooldownRemaining);
            }
            ResolveEnemySkillIntentTargetRpc(target, requestId, skillId, enemyIdentity, approved, executionId, reason, cooldownRemaining);
        }

        /// <summary>
        /// Delivered only to the target player given as the first argument.
        /// </summary>
        [TargetRpc]
        private void ResolveEnemySkillIntentTargetRpc(
            PlayerID target,
            int requestId,
            int skillId,
            EnemyIdentity enemyIdentity,
            bool approved,
            int executionId,
            string reason,
            float cooldownRemaining)
        {
            // Server instances return here; a host already handled the reply in
            // ResolveEnemySkillIntent.
            if (isServer)
                return;
            HandleEnemySkillIntentResponse(requestId, skillId, enemyIdentity, approved, executionId, reason, cooldownRemaining);
        }

        /// <summary>
        /// Owner-side reply handling. Stale replies are dropped by id ordering. A rejection with
        /// cooldown left syncs the local cooldown before the event fires. An approval syncs it
        /// after the event, and only if PlayerSkill still treats that execution as current.
        /// </summary>
        private void HandleEnemySkillIntentResponse(
            int requestId,
            int skillId,
            EnemyIdentity enemyIdentity,
            bool approved,
            int executionId,
            string reason,
            float cooldownRemaining)
        {
            if (!isOwner || !IsNewerEnemySkillRequest(requestId, _lastClientEnemySkillIntentResponseId))
                return;
            _lastClientEnemySkillIntentResponseId = requestId;

            if (!approved && cooldownRemaining > 0f)
                _playerSkill?.ConfirmActiveSkillCooldown(skillId, cooldownRemaining);

            EnemySkillIntentResolved?.Invoke(requestId, skillId, enemyIdentity, approved, executionId, reason);
            if (approved && cooldownRemaining > 0f && _playerSkill != null
                && _playerSkill.IsApprovedEnemySkillExecutionCurrent(executionId))
            {
                _playerSkill.ConfirmActiveSkillCooldown(skillId, cooldownRemaining);
            }
        }

        /// <summary>
        /// Immediate enemy skill path without reservation. It uses the same checks as intent
        /// approval, minus the owner, rate and ordering checks. Every rejection logs a reason and
        /// answers with targetDied false. On success the reply reports whether the enemy's hp is 0
        /// or less after the hit.
        /// </summary>
        private void ApplyEnemySingleTargetSkill(int skillId, EnemyIdentity enemyIdentity, int requestId = 0)
        {
            CacheComponents();
            var enemy = enemyIdentity != null ? enemyIdentity.EnemyController : null;
            if (!TryGetSingleTargetSkill(skillId, out var skill))
            {
                LogEnemySingleTargetSkillRejected(
                    skillId,
                    requestId,
                    enemyIdentity,
                    "unknown_or_non_single_target_skill");
                ResolveEnemySingleTargetSkillRequest(requestId, enemyIdentity, false);
                return;
            }

            if (!CanApplyDamage(enemy))
            {
                LogEnemySingleTargetSkillRejected(skillId, requestId, enemyIdentity, "invalid_or_dead_enemy", skill);
                ResolveEnemySingleTargetSkillRequest(requestId, enemyIdentity, false);
                return;
            }

            if (_heroIdentity == null)
            {
                LogEnemySingleTargetSkillRejected(skillId, requestId, enemyIdentity, "missing_attacker_identity", skill);
                ResolveEnemySingleTargetSkillRequest(requestId, enemyIdentity, false);
                return;
            }

            if (_playerSkill == null || !_playerSkill.CanUseSkillWithCurrentEquipment(skill))
            {
                LogEnemySingleTargetSkillRejected(
                    skillId,
                    requestId,
                    enemyIdentity,
                    "item_requirement_failed",
                    skill);
                ResolveEnemySingleTargetSkillRequest(requestId, enemyIdentity, false);
                return;
            }

            // Same reach rule as intent approval: max(0.1, skillRange) + 1.
            float maxSkillRange = UnityEngine.Mathf.Max(
                MIN_AUTO_ATTACK_IMPACT_DELAY,
                skill.skillRange) + PlayerAttackRangeTolerance;

            if (!IsEnemyTargetInRange(enemyIdentity, transform.position, maxSkillRange))
            {
                LogEnemySingleTargetSkillRejected(
                    skillId,
                    requestId,
                    enemyIdentity,
                    "out_of_range",
                    skill,
                    maxSkillRange);
                ResolveEnemySingleTargetSkillRequest(requestId, enemyIdentity, false);
                return;
            }

            double now = UnityEngine.Time.timeAsDouble;
            if (_skillReadyAt.TryGetValue(skillId, out var readyAt) && now < readyAt)
            {
                LogEnemySingleTargetSkillRejected(skillId, requestId, enemyIdentity, "cooldown", skill, maxSkillRange, readyAt);
                ResolveEnemySingleTargetSkillRequest(requestId, enemyIdentity, false);
                return;
            }
            if (!TrySpendMpForSkill(skill))
            {
                LogEnemySingleTargetSkillRejected(skillId, requestId, enemyIdentity, "insufficient_mp", skill, maxSkillRange);
                ResolveEnemySingleTargetSkillRequest(requestId, enemyIdentity, false);
                return;
            }
            // The cooldown starts only after MP was spent, so an MP failure leaves the skill
            // ready.
            _skillReadyAt[skillId] = now + UnityEngine.Mathf.Max(0f, skill.delayToUse);

            float effectMultiplier = _playerSkill.GetSkillUpgradeEffectMultiplier(skill);
            float attackPower = _playerStatus.statusCal.atk * skill.multipleDamage * effectMultiplier;
            enemy.LockTarget(_heroController.gameObject);
            bool damageApplied = enemy.GetDamage(
                _playerStatus,
                attackPower,
                skill.skillAccurate,
                skill.flichValue,
                null,
                skill.soundFxTarget,
                canMiss: false);
            if (!damageApplied)
            {
                LogEnemySingleTargetSkillRejected(skillId, requestId, enemyIdentity, "damage_not_applied", skill, maxSkillRange);
                ResolveEnemySingleTargetSkillRequest(requestId, enemyIdentity, false);
                return;
            }

            enemyIdentity.SetAggroTarget(_heroIdentity);
            if (skill.skillFX != null)
                PlayAttackSkillSourceFxObserversRpc(skillId);
            PlaySingleTargetSkillHitFxOnEnemyObserversRpc(enemyIdentity, skillId);
            // The death flag is read after GetDamage, so it reflects this hit.
            ResolveEnemySingleTargetSkillRequest(requestId, enemyIdentity, enemy.enemyStatus.status.hp <= 0);
        }

        private void LogEnemySingleTargetSkillRejected(
            int skillId,
            int requestId,
            EnemyIdentity enemyIdentity,
            string reason,
            ActiveSkillAttack skill = null,
            float maxSkillRange = 0f,
            double readyAt = 0.0)
        {
            if (!SkillTraceEnabled)
                return;
        }

        /// <summary>
        /// Only requests with a positive id get a reply. The server path passes 0, so no reply is
        /// sent; the reply goes to the owner of the hero identity.
        /// </summary>
        private void ResolveEnemySingleTargetSkillRequest(int requestId, EnemyIdentity enemyIdentity, bool targetDied)
        {
            if (requestId <= 0 || _heroIdentity == null || !_heroIdentity.owner.HasValue)
                return;

            ResolveEnemySingleTargetSkillTargetRpc(_heroIdentity.owner.Value, requestId, enemyIdentity, targetDied);
        }

        /// <summary>
        /// Any server instance returns here, so a host never raises EnemySingleTargetSkillResolved.
        /// </summary>
        [TargetRpc]
        private void ResolveEnemySingleTargetSkillTargetRpc(PlayerID target, int requestId, EnemyIdentity enemyIdentity, bool targetDied)
        {
            if (isServer)
                return;

            EnemySingleTargetSkillResolved?.Invoke(requestId, enemyIdentity, targetDied);
        }

        /// <summary>
        /// Server-side single-target skill against a hero; rejections return silently. Order:
        /// skill, damage and PvP rules, equipment, range, cooldown, MP. Damage is then reduced by
        /// the target's defence; no hit roll is made for skills.
        /// </summary>
        private void ApplyPlayerSingleTargetSkill(
            int skillId,
            HeroIdentity targetHeroIdentity,
            bool forceAttack)
        {
            CacheComponents();
            // CanApplyPlayerDamage runs before the disposition is read, so PvpDisposition is never
            // read from a null target.
            if (!TryGetSingleTargetSkill(skillId, out var skill)
                || !CanApplyPlayerDamage(targetHeroIdentity, out var targetController, out var targetStatus)
                || !PlayerPvpRules.CanAttack(targetHeroIdentity.PvpDisposition, forceAttack))
                return;
            if (_playerSkill == null || !_playerSkill.CanUseSkillWithCurrentEquipment(skill))
                return;

            float maxSkillRange = UnityEngine.Mathf.Max(
                MIN_AUTO_ATTACK_IMPACT_DELAY,
                skill.skillRange) + PlayerAttackRangeTolerance;

            if (!IsPlayerTargetInRange(targetHeroIdentity, transform.position, maxSkillRange))
                return;

            double now = UnityEngine.Time.timeAsDouble;
            if (_skillReadyAt.TryGetValue(skillId, out var readyAt) && now < readyAt)
                return;

            if (!TrySpendMpForSkill(skill))
                return;
            _skillReadyAt[skillId] = now + UnityEngine.Mathf.Max(0f, skill.delayToUse);

            float effectMultiplier = _playerSkill.GetSkillUpgradeEffectMultiplier(skill);
            float attackPower = _playerStatus.statusCal.atk * skill.multipleDamage * effectMultiplier;
            _heroIdentity.RegisterPvpAggression(targetHeroIdentity);
            // The target's disposition is captured after aggression is registered and before
            // damage, mirroring the area and auto-attack paths.
            var attackerDispositionAtCommit = targetHeroIdentity.PvpDisposition;
            int damage = CalculatePlayerDamage(attackPower, targetStatus.statusCal.def);
            bool didFlinch;
            bool died;
            if (!targetController.ReceivePvpDamage(
                    damage,
                    skill.flichValue,
                    spawnDamageText: true,
                    out didFlinch,
                    out died))
            {
                return;
            }

            targetHeroIdentity.RegisterPvpDamage(_heroIdentity, died, attackerDispositionAtCommit);
            if (skill.skillFX != null)
                PlayAttackSkillSourceFxObserversRpc(skillId);
            PlaySingleTargetSkillHitOnHeroObserversRpc(
                targetHeroIdentity,
                skillId,
                didFlinch,
                died);
        }

        /// <summary>
        /// Returns the first active attack skill with this id whose target type is SingleTarget.
        /// Other skill types sharing the id are skipped.
        /// </summary>
        private bool TryGetSingleTargetSkill(int skillId, out ActiveSkillAttack skill)
        {
            skill = null;
            if (_playerSkill == null || _playerSkill.activeSkillAttack == null)
                return false;

            for (int i = 0; i < _playerSkill.activeSkillAttack.Count; i++)
            {
                var candidate = _playerSkill.activeSkillAttack[i];
                if (candidate == null || candidate.skillID != skillId)
                    continue;
                if (candidate.targetSkill != Game.Skill.Enum.TargetSkill.SingleTarget)
                    continue;

                skill = candidate;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Deducts MP on success, treating negative costs as 0. Example: mp 30 with cost 25 leaves
        /// 5; mp 20 with cost 25 returns false with mp unchanged. The new vitals are pushed through
        /// the hero identity when there is one.
        /// </summary>
        private bool TrySpendMpForSkill(ActiveSkillAttack skill)
        {
            if (_playerStatus == null || skill == null)
                return false;
            int mpCost = UnityEngine.Mathf.Max(0, skill.mpUse);
            if (_playerStatus.statusCal.mp < mpCost)
                return false;
            _playerStatus.statusCal.mp -= mpCost;
            _playerStatus.RegisterCombatResourceUse();
            _heroIdentity?.SyncVitals(_playerStatus.statusCal.hp, _playerStatus.statusCal.mp);
            return true;
        }

        [ObserversRpc]
        private void PlaySingleTargetSkillHitFxOnEnemyObserversRpc(EnemyIdentity enemyIdentity, int skillId)
        {
            if (IsDedicatedServerRuntime() || enemyIdentity == null || !TryGetAttackPresentationSkill(skillId, out var skill) || skill.skillFxTarget == null)
                return;

            var enemyTransform = enemyIdentity.transform;
            var fx = UnityEngine.Object.Instantiate(skill.skillFxTarget, enemyTransform.position, skill.skillFxTarget.transform.rotation);
            fx.transform.SetParent(enemyTransform, true);
        }

        [ObserversRpc]
        private void PlaySingleTargetSkillHitOnHeroObserversRpc(
            HeroIdentity heroIdentity,
            int skillId,
            bool didFlinch,
            bool died)
        {
            PvpClientTrace.Write(PvpClientTraceStage.HitReceived, _heroIdentity, heroIdentity, "skill_hit_received", skillId: skillId);
            if (IsDedicatedServerRuntime() || heroIdentity == null)
                return;

            heroIdentity.HeroController?.ApplyPvpHitPresentation(didFlinch, died);
            if (!TryGetAttackPresentationSkill(skillId, out var skill) || skill.skillFxTarget == null)
                return;

            var heroTransform = heroIdentity.transform;
            var fx = UnityEngine.Object.Instantiate(
                skill.skillFxTarget,
                heroTransform.position,
                skill.skillFxTarget.transform.rotation);
            fx.transform.SetParent(heroTransform, true);
        }

        /// <summary>
        /// Linear search over the first count entries. The count never exceeds 64, so the cost is
        /// bounded.
        /// </summary>
        private bool ContainsAreaEnemy(EnemyController enemy, int count)
        {
            for (int index = 0; index < count; index++)
            {
                if (_areaEnemyBuffer[index] == enemy)
                    return true;
            }

            return false;
        }

        private bool ContainsAreaHero(HeroIdentity heroIdentity, int count)
        {
            for (int index = 0; index < count; index++)
            {
                if (_areaHeroBuffer[index] == heroIdentity)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Re-caches components and retries subscriptions. A server then calls StartRegen, while a
        /// client asks for a stats resync.
        /// </summary>
        protected override void OnSpawned()
        {
            base.OnSpawned();

            CacheComponents();
            TrySubscribeToStatusEvents();
            if (isServer)
                _playerStatus?.StartRegen();
            else
                TrySyncCombatStatsWithServer();
        }

        /// <summary>
        /// Reserves an enemy auto attack on the server. It returns false with no side effects when
        /// the sender is not the owner, any auto attack is pending, the shared cooldown has not
        /// elapsed, the target cannot be damaged or is out of reach, or no attack data resolves.
        /// </summary>
        private bool TryReserveEnemyAutoAttackExecution(EnemyIdentity enemyIdentity, PlayerID sender)
        {
            if (!owner.HasValue || owner.Value != sender)
                return false;
            if (_hasPendingEnemyAutoAttackExecution || _hasPendingPlayerAutoAttackExecution)
                return false;

            double now = UnityEngine.Time.timeAsDouble;
            if (now < _nextEnemyAutoAttackAllowedAt || now < _nextPlayerAutoAttackAllowedAt)
                return false;

            CacheComponents();
            var enemy = enemyIdentity != null ? enemyIdentity.EnemyController : null;
            if (!CanApplyDamage(enemy) || _heroIdentity == null)
                return false;

            // Reach = max(0.1, atkRange) + 1. Example: atkRange 2 allows 3 units of combat
            // distance.
            float maxAttackRange = UnityEngine.Mathf.Max(
                MIN_AUTO_ATTACK_IMPACT_DELAY,
                _playerStatus.statusCal.atkRange) + PlayerAttackRangeTolerance;

            if (!IsEnemyTargetInRange(enemyIdentity, transform.position, maxAttackRange))
                return false;

            if (!TryResolveAuthoritativeAttack(
                    out var isCritical,
                    out var attackIndex,
                    out var attackData))
                return false;

            float impactDelay = ResolveAutoAttackImpactDelay(attackData);
            // The cooldown equals the impact delay, so the next attack becomes possible exactly
            // when this one lands.
            _nextEnemyAutoAttackAllowedAt = now + impactDelay;
            _nextPlayerAutoAttackAllowedAt = now + impactDelay;
            _nextEnemyAutoAttackExecutionId = _nextEnemyAutoAttackExecutionId == int.MaxValue
                ? 1
                : _nextEnemyAutoAttackExecutionId + 1;

            // Attack power, accuracy, fx and sound are fixed now. The miss roll happens at impact
            // inside GetDamage.
            _pendingEnemyAutoAttackExecution = new PendingEnemyAutoAttackExecution(
                _nextEnemyAutoAttackExecutionId,
                enemyIdentity,
                isCritical,
                attackIndex,
                _playerStatus.statusCal.atk * attackData.multipleDamage,
                _playerStatus.statusCal.accuracy,
                attackData.flichValue,
                attackData.attackFX,
                attackData.soundFX);
            _hasPendingEnemyAutoAttackExecution = true;
            // Linked to the destroy token, so destroying the component cancels the wait. The
            // source is kept so ClearPendingEnemyAutoAttackExecution can cancel it.
            _enemyAutoAttackCts = CancellationTokenSource.CreateLinkedTokenSource(this.GetCancellationTokenOnDestroy());
            ApplyReservedEnemyAutoAttackAfterDelayAsync(
                _pendingEnemyAutoAttackExecution.ExecutionId,
                impactDelay,
                _enemyAutoAttackCts.Token).Forget();

            _playerStatus.RegisterCombatResourceUse();
            return true;
        }

        /// <summary>
        /// Waits for the impact delay, and a cancellation ends it silently. After the wait, the
        /// pending slot must still hold this execution id on a server instance. Otherwise a newer
        /// or cleared reservation owns the slot, and this continuation does nothing.
        /// </summary>
        private async UniTaskVoid ApplyReservedEnemyAutoAttackAfterDelayAsync(
            int executionId,
            float impactDelay,
            CancellationToken cancellationToken)
        {
            try
            {
                await UniTask.Delay(
                    TimeSpan.FromSeconds(impactDelay),
                    cancellationToken: cancellationToken);
            }
            catch (OperationCanceledException)
            {
                return;
            }

            if (!isServer
                || !_hasPendingEnemyAutoAttackExecution
                || _pendingEnemyAutoAttackExecution.ExecutionId != executionId)
            {
                return;
            }

            var execution = _pendingEnemyAutoAttackExecution;
            // Cleared without cancelling: the wait is already over, so the token source is only
            // disposed and the slot is free for the next reservation.
            ClearPendingEnemyAutoAttackExecution(cancel: false);
            ApplyReservedEnemyAutoAttackExecution(execution);
        }

        /// <summary>
        /// Always drops the pending flag. It cancels the delayed impact only when asked, then
        /// disposes and forgets the token source.
        /// </summary>
        private void ClearPendingEnemyAutoAttackExecution(bool cancel)
        {
            _hasPendingEnemyAutoAttackExecution = false;
            if (_enemyAutoAttackCts == null)
                return;

            if (cancel)
                _enemyAutoAttackCts.Cancel();
            _enemyAutoAttackCts.Dispose();
            _enemyAutoAttackCts = null;
        }

        /// <summary>
        /// Applies the stored snapshot if the enemy is still alive; canMiss true lets GetDamage
        /// roll accuracy. Hit fx are broadcast only when damage applied and this runtime is a
        /// dedicated server. Aggro is set whether or not the hit landed.
        /// </summary>
        private void ApplyReservedEnemyAutoAttackExecution(PendingEnemyAutoAttackExecution execution)
        {
            var enemy = execution.Target != null ? execution.Target.EnemyController : null;
            if (!CanApplyDamage(enemy))
                return;

            enemy.LockTarget(_heroController.gameObject);
            if (enemy.GetDamage(
                    _playerStatus,
                    execution.AttackPower,
                    execution.Accuracy,
                    execution.FlinchValue,
                    execution.AttackFx,
                    execution.Sound,
                    canMiss: true)
                && IsDedicatedServerRuntime())
            {
                PlayAutoAttackHitFxObserversRpc(
                    execution.Target,
                    execution.IsCritical,
                    execution.AttackIndex);
            }
            execution.Target.SetAggroTarget(_heroIdentity);
        }

        /// <summary>
        /// Delay = attackTimer × clamped impact point × 300 / atkSpd, clamped to [0.1, 5]. Example:
        /// timer 1.0, point 0.5, atkSpd 300 gives 0.5 s; atkSpd 600 gives 0.25 s; atkSpd 30 gives
        /// 5.0 s. Missing data yields 0.1 s.
        /// </summary>
        private float ResolveAutoAttackImpactDelay(AnimationAttack attackData)
        {
            if (attackData == null)
                return MIN_AUTO_ATTACK_IMPACT_DELAY;

            // Attack speed is floored at 1 before dividing, so a zero or negative stat cannot
            // cause a division by zero.
            float attackSpeed = UnityEngine.Mathf.Max(1f, _playerStatus.statusCal.atkSpd);
            float impactNormalizedTime = UnityEngine.Mathf.Clamp(attackData.impactNormalizedTime, 0.01f, 1f);
            float impactDelay = UnityEngine.Mathf.Max(0f, attackData.attackTimer) * impactNormalizedTime * BASE_ATTACK_SPEED_VALUE / attackSpeed;
            return UnityEngine.Mathf.Clamp(impactDelay, MIN_AUTO_ATTACK_IMPACT_DELAY, MAX_AUTO_ATTACK_IMPACT_DELAY);
        }

        /// <summary>
        /// Server reservation for a PvP auto attack. Each rejection writes a stage-1 trace with its
        /// reason; success writes stage 2. Checks mirror the enemy reservation and add the PvP
        /// disposition rule against forceAttack.
        /// </summary>
        private void TryReservePlayerAutoAttackExecution(
            HeroIdentity targetHeroIdentity,
            PlayerID sender,
            bool forceAttack)
        {
            // Stage 0 is traced before any check, so unowned or flooding requests also appear in
            // the throttled log.
            TracePlayerAutoAttack(0, "request_received", targetHeroIdentity, forceAttack);
            if (!owner.HasValue || owner.Value != sender)
            {
                TracePlayerAutoAttack(1, "owner_mismatch", targetHeroIdentity, forceAttack);
                return;
            }
            if (_hasPendingEnemyAutoAttackExecution || _hasPendingPlayerAutoAttackExecution)
            {
                TracePlayerAutoAttack(1, "execution_pending", targetHeroIdentity, forceAttack);
                return;
            }

            double now = UnityEngine.Time.timeAsDouble;
            if (now < _nextEnemyAutoAttackAllowedAt || now < _nextPlayerAutoAttackAllowedAt)
            {
                TracePlayerAutoAttack(1, "cooldown", targetHeroIdentity, forceAttack);
                return;
            }

            CacheComponents();
            if (!CanApplyPlayerDamage(targetHeroIdentity, out var targetController, out var targetStatus))
            {
                TracePlayerAutoAttack(1, "target_state_or_peace_zone", targetHeroIdentity, forceAttack);
                return;
            }
            if (!PlayerPvpRules.CanAttack(targetHeroIdentity.PvpDisposition, forceAttack))
            {
                TracePlayerAutoAttack(1, "force_attack_required", targetHeroIdentity, forceAttack);
                return;
            }

            float maxAttackRange = UnityEngine.Mathf.Max(
                MIN_AUTO_ATTACK_IMPACT_DELAY,
                _playerStatus.statusCal.atkRange) + PlayerAttackRangeTolerance;
            if (!IsPlayerTargetInRange(targetHeroIdentity, transform.position, maxAttackRange))
            {
                TracePlayerAutoAttack(1, "out_of_range", targetHeroIdentity, forceAttack);
                return;
            }
            if (!TryResolveAuthoritativeAttack(
                    out var isCritical,
                    out var attackIndex,
                    out var attackData))
            {
                TracePlayerAutoAttack(1, "attack_data_missing", targetHeroIdentity, forceAttack);
                return;
            }

            // Aggression is registered at reservation and again at impact.
            _heroIdentity.RegisterPvpAggression(targetHeroIdentity);

            float impactDelay = ResolveAutoAttackImpactDelay(attackData);
            _nextEnemyAutoAttackAllowedAt = now + impactDelay;
            _nextPlayerAutoAttackAllowedAt = now + impactDelay;
            _nextPlayerAutoAttackExecutionId = _nextPlayerAutoAttackExecutionId == int.MaxValue
                ? 1
                : _nextPlayerAutoAttackExecutionId + 1;
            // forceAttack is stored in the snapshot so the impact rechecks the disposition rule
            // with the flag the request carried.
            _pendingPlayerAutoAttackExecution = new PendingPlayerAutoAttackExecution(
                _nextPlayerAutoAttackExecutionId,
                targetHeroIdentity,
                isCritical,
                attackIndex,
                _playerStatus.statusCal.atk * attackData.multipleDamage,
                _playerStatus.statusCal.accuracy,
                attackData.flichValue,
                forceAttack);
            _hasPendingPlayerAutoAttackExecution = true;
            TracePlayerAutoAttack(2, "reserved", targetHeroIdentity, forceAttack, _nextPlayerAutoAttackExecutionId);
            // Linked to the destroy token, like the enemy variant, so destruction cancels the
            // pending impact.
            _playerAutoAttackCts = CancellationTokenSource.CreateLinkedTokenSource(
                this.GetCancellationTokenOnDestroy());
            ApplyReservedPlayerAutoAttackAfterDelayAsync(
                _pendingPlayerAutoAttackExecution.ExecutionId,
                impactDelay,
                _playerAutoAttackCts.Token).Forget();

            _playerStatus.RegisterCombatResourceUse();
        }

        /// <summary>
        /// Same guarded delay as the enemy variant: cancellation ends silently, and a mismatched or
        /// cleared execution id makes the continuation a no-op.
        /// </summary>
        private async UniTaskVoid ApplyReservedPlayerAutoAttackAfterDelayAsync(
            int executionId,
            float impactDelay,
            CancellationToken cancellationToken)
        {
            try
            {
                await UniTask.Delay(
                    TimeSpan.FromSeconds(impactDelay),
                    cancellationToken: cancellationToken);
            }
            catch (OperationCanceledException)
            {
                return;
            }

            if (!isServer
                || !_hasPendingPlayerAutoAttackExecution
                || _pendingPlayerAutoAttackExecution.ExecutionId != executionId)
            {
                return;
            }

            var execution = _pendingPlayerAutoAttackExecution;
            ClearPendingPlayerAutoAttackExecution(cancel: false);
            ApplyReservedPlayerAutoAttackExecution(execution);
        }

        /// <summary>
        /// Drops the pending flag. A cancel is traced from the stored snapshot before the token is
        /// cancelled; when no source exists, nothing is traced or cancelled.
        /// </summary>
        private void ClearPendingPlayerAutoAttackExecution(bool cancel)
        {
            _hasPendingPlayerAutoAttackExecution = false;
            if (_playerAutoAttackCts == null)
                return;

            if (cancel)
            {
                TracePlayerAutoAttack(
                    3,
                    "execution_cancelled",
                    _pendingPlayerAutoAttackExecution.Target,
                    _pendingPlayerAutoAttackExecution.ForceAttack,
                    _pendingPlayerAutoAttackExecution.ExecutionId);
                _playerAutoAttackCts.Cancel();
            }
            _playerAutoAttackCts.Dispose();
            _playerAutoAttackCts = null;
        }

        /// <summary>
        /// Impact for a PvP auto attack. Rules are checked again with the stored forceAttack, and
        /// aggression is registered. A hit roll then compares the stored accuracy with the target's
        /// current evasion; a miss ends here with no damage and no broadcast.
        /// </summary>
        private void ApplyReservedPlayerAutoAttackExecution(PendingPlayerAutoAttackExecution execution)
        {
            if (!CanApplyPlayerDamage(execution.Target, out var targetController, out var targetStatus) || !PlayerPvpRules.CanAttack(execution.Target.PvpDisposition, execution.ForceAttack))
            {
                TracePlayerAutoAttack(3, "impact_validation_failed", execution.Target, execution.ForceAttack, execution.ExecutionId);
                return;
            }

            _heroIdentity.RegisterPvpAggression(execution.Target);
            var attackerDispositionAtCommit = execution.Target.PvpDisposition;
            if (!LineageDamageFormula.RollHit(
                    execution.Accuracy,
                    targetStatus.statusCal.evasion))
            {
                TracePlayerAutoAttack(3, "miss", execution.Target, execution.ForceAttack, execution.ExecutionId);
                return;
            }

            int damage = CalculatePlayerDamage(execution.AttackPower, targetStatus.statusCal.def);
            bool didFlinch;
            bool died;
            if (!targetController.ReceivePvpDamage(
                    damage,
                    execution.FlinchValue,
                    spawnDamageText: true,
                    out didFlinch,
                    out died))
            {
                TracePlayerAutoAttack(3, "damage_rejected", execution.Target, execution.ForceAttack, execution.ExecutionId);
                return;
            }
            TracePlayerAutoAttack(3, "damage_applied", execution.Target, execution.ForceAttack, execution.ExecutionId);
            execution.Target.RegisterPvpDamage(_heroIdentity, died, attackerDispositionAtCommit);
            PlayPlayerAutoAttackHitObserversRpc(
                execution.Target,
                execution.IsCritical,
                execution.AttackIndex,
                didFlinch,
                died);
        }

        [ObserversRpc]
        private void PlayPlayerAutoAttackHitObserversRpc(
            HeroIdentity targetHeroIdentity,
            bool isCritical,
            int attackIndex,
            bool didFlinch,
            bool died)
        {
            PvpClientTrace.Write(PvpClientTraceStage.HitReceived, _heroIdentity, targetHeroIdentity,
                died ? "server_hit_dead" : "server_hit_alive");
            if (IsDedicatedServerRuntime() || targetHeroIdentity == null)
                return;
            targetHeroIdentity.HeroController?.ApplyPvpHitPresentation(didFlinch, died);

            if (!TryGetAttackData(isCritical, attackIndex, out var attackData) || attackData.attackFX == null)
            {
                PvpClientTrace.Write(PvpClientTraceStage.HitEffect, _heroIdentity, targetHeroIdentity, "attack_data_or_fx_missing");
                return;
            }
            PvpClientTrace.Write(PvpClientTraceStage.HitEffect, _heroIdentity, targetHeroIdentity, "spawning_fx");

            var fx = UnityEngine.Object.Instantiate(attackData.attackFX, targetHeroIdentity.transform.position, attackData.attackFX.transform.rotation);
            fx.transform.SetParent(targetHeroIdentity.transform, true);
        }

        /// <summary>
        /// Damage from LineageDamageFormula using the equipped weapon's item data when a weapon id
        /// and ItemData exist, then a ±10% spread. Example: base 100 gives 90 to 110 after
        /// flooring. A base of 0.5 floors to 0 and is raised to the minimum of 1.
        /// </summary>
        private int CalculatePlayerDamage(float attackPower, int targetDefense)
        {
            float baseDamage = LineageDamageFormula.CalculateAutoAttackDamage(
                attackPower,
                targetDefense,
                1f,
                _heroWeaponSync != null && _heroWeaponSync.WeaponItemId != 0 && ItemData.instance != null ? ItemData.instance.Get_Item(_heroWeaponSync.WeaponItemId) : null);
            return UnityEngine.Mathf.Max(1, UnityEngine.Mathf.FloorToInt(baseDamage * UnityEngine.Random.Range(0.9f, 1.1f)));
        }

        /// <summary>
        /// Observer-side auto-attack fx. The animation data is looked up locally from the critical
        /// flag and index sent by the server, so every observer spawns the same variant.
        /// </summary>
        [ObserversRpc]
        private void PlayAutoAttackHitFxObserversRpc(EnemyIdentity enemyIdentity, bool isCritical, int attackIndex)
        {
            if (IsDedicatedServerRuntime() || enemyIdentity == null)
                return;

            if (!TryGetAttackData(isCritical, attackIndex, out var attackData) || attackData.attackFX == null)
                return;

            var enemyTransform = enemyIdentity.transform;
            var fx = UnityEngine.Object.Instantiate(attackData.attackFX, enemyTransform.position, attackData.attackFX.transform.rotation);
            fx.transform.SetParent(enemyTransform, true);
        }

        /// <summary>
        /// Returns false with null data when no AnimationManager is cached.
        /// </summary>
        private bool TryGetAttackData(bool isCritical, int attackIndex, out AnimationAttack attackData)
        {
            attackData = null;
            if (_animationManager == null)
                return false;

            return _animationManager.TryGetAttackData(isCritical, attackIndex, out attackData);
        }

        /// <summary>
        /// Rolls a critical from the critical rate and weapon type. When no critical variants
        /// exist, it falls back to a normal attack. Then it picks a random variant index; with 3
        /// variants the index is 0, 1 or 2, since the integer Random.Range excludes its upper
        /// bound.
        /// </summary>
        private bool TryResolveAuthoritativeAttack(out bool isCritical, out int attackIndex, out AnimationAttack attackData)
        {
            isCritical = false;
            attackIndex = 0;
            attackData = null;
            if (_animationManager == null || _playerStatus == null)
                return false;

            var weaponType = ResolveCurrentWeaponType();
            bool rolledCritical = LineageDamageFormula.RollCritical(
                _playerStatus.statusCal.criticalRate,
                weaponType);
            // Falls back to normal attacks when the critical pool is empty; with no normal
            // variants either, the attack fails.
            int variantCount = _animationManager.GetAttackVariantCount(rolledCritical);
            if (variantCount <= 0 && rolledCritical)
            {
                rolledCritical = false;
                variantCount = _animationManager.GetAttackVariantCount(false);
            }
            if (variantCount <= 0)
                return false;

            isCritical = rolledCritical;
            attackIndex = UnityEngine.Random.Range(0, variantCount);
            return TryGetAttackData(isCritical, attackIndex, out attackData);
        }

        /// <summary>
        /// Returns WeaponType.Null when there is no weapon sync, the weapon id is 0, ItemData is
        /// missing, or the item is not found.
        /// </summary>
        private WeaponType ResolveCurrentWeaponType()
        {
            if (_heroWeaponSync == null
                || _heroWeaponSync.WeaponItemId == 0
                || ItemData.instance == null)
                return WeaponType.Null;

            var item = ItemData.instance.Get_Item(_heroWeaponSync.WeaponItemId);
            return item == null ? WeaponType.Null : item.weaponType;
        }

        /// <summary>
        /// An enemy is damageable when it and its status exist and its hp is above 0, and this hero
        /// has a controller and a status.
        /// </summary>
        private bool CanApplyDamage(EnemyController enemy)
        {
            return enemy != null && enemy.enemyStatus != null && enemy.enemyStatus.status.hp > 0 && _heroController != null && _playerStatus != null;
        }

        /// <summary>
        /// A hero target is damageable only when it is not the attacker, neither side stands in a
        /// PeacefulZone, the target has a controller and status with hp above 0, and the attacker
        /// is alive. The out values are filled even when the check fails.
        /// </summary>
        private bool CanApplyPlayerDamage(HeroIdentity targetHeroIdentity, out HeroController targetController, out PlayerStatus targetStatus)
        {
            targetController = targetHeroIdentity != null ? targetHeroIdentity.HeroController : null;
            targetStatus = targetHeroIdentity != null ? targetHeroIdentity.PlayerStatus : null;
            return targetHeroIdentity != null
                && targetHeroIdentity != _heroIdentity
                && !PeacefulZone.Contains(transform.position)
                && !PeacefulZone.Contains(targetHeroIdentity.transform.position)
                && targetController != null
                && targetStatus != null
                && targetStatus.statusCal.hp > 0
                && _heroController != null
                && _playerStatus != null
                && _playerStatus.statusCal.hp > 0;
        }

        /// <summary>
        /// Centre-distance test for area hits; a negative range counts as 0.
        /// </summary>
        private static bool IsPlayerTargetInArea(HeroIdentity targetHeroIdentity, UnityEngine.Vector3 origin, float range)
        {
            if (targetHeroIdentity == null)
                return false;

            float clampedRange = UnityEngine.Mathf.Max(0f, range);
            return (targetHeroIdentity.transform.position - origin).sqrMagnitude <= clampedRange * clampedRange;
        }

        /// <summary>
        /// Uses combat distance between bodies: the attacker's body radius is passed in, so reach
        /// is measured between body edges rather than between centres.
        /// </summary>
        private bool IsPlayerTargetInRange(HeroIdentity targetHeroIdentity, UnityEngine.Vector3 origin, float range)
        {
            if (targetHeroIdentity == null || _heroIdentity == null)
                return false;

            float attackerRadius = Target.GetBodyRadius(_heroIdentity.CombatBody);
            float distance = Target.GetCombatDistanceFrom(
                targetHeroIdentity.transform,
                targetHeroIdentity.CombatBody,
                origin,
                attackerRadius);
            return distance <= UnityEngine.Mathf.Max(0f, range);
        }

        /// <summary>
        /// Measures from the origin to the enemy's combat target with this hero's radius, which is
        /// 0 when unknown. A missing combat target counts as out of range.
        /// </summary>
        private bool IsEnemyTargetInRange(EnemyIdentity enemyIdentity, UnityEngine.Vector3 origin, float range)
        {
            if (enemyIdentity == null)
                return false;

            var target = enemyIdentity.EnemyController?.thisTagret;
            if (target == null)
                return false;

            float attackerRadius = _heroController?.thisTagret?.GetRadius() ?? 0f;
            float distance = target.GetCombatDistanceFrom(origin, attackerRadius);
            return distance <= UnityEngine.Mathf.Max(0f, range);
        }

        /// <summary>
        /// Fills only null references, so serialized assignments win and the method can run
        /// repeatedly.
        /// </summary>
        private void CacheComponents()
        {
            if (_heroController == null)
                _heroController = GetComponent<HeroController>();

            if (_heroIdentity == null)
                _heroIdentity = GetComponent<HeroIdentity>();

            if (_animationManager == null)
                _animationManager = GetComponent<AnimationManager>();

            if (_playerStatus == null)
                _playerStatus = GetComponent<PlayerStatus>();

            if (_playerSkill == null)
                _playerSkill = GetComponent<PlayerSkill>();

            if (_heroWeaponSync == null)
                _heroWeaponSync = GetComponent<HeroWeaponSync>();
        }

        /// <summary>
        /// Each subscription is made once its source exists and is flagged, so repeated calls from
        /// Awake and OnSpawned add no duplicate handlers.
        /// </summary>
        private void TrySubscribeToStatusEvents()
        {
            if (!_isSubscribedToStatusEvents)
            {
                if (_playerStatus?.E != null)
                {
                    _playerStatus.E.UpdateStatus += TrySyncCombatStatsWithServer;
                    _isSubscribedToStatusEvents = true;
                }
            }

            if (!_isSubscribedToAuthoritativeVitals && _playerStatus != null)
            {
                _playerStatus.AuthoritativeVitalsChanged += HandleAuthoritativeVitalsChanged;
                _isSubscribedToAuthoritativeVitals = true;
            }
        }

        /// <summary>
        /// Server-only reaction to authoritative vitals. A death drops the enemy skill reservation,
        /// refunding it if unstarted, before the vitals are synced.
        /// </summary>
        private void HandleAuthoritativeVitalsChanged()
        {
            if (!isServer || _heroIdentity == null || _playerStatus == null)
                return;

            if (_playerStatus.statusCal.hp <= 0)
                ClearPendingEnemySkillExecution();

            _heroIdentity.SyncVitals(_playerStatus.statusCal.hp, _playerStatus.statusCal.mp);
        }

        private void TrySyncCombatStatsWithServer()
        {
            RequestCombatStatsFromServer(force: false);
        }

        /// <summary>
        /// Route for stat refreshes. A server rebroadcasts immediately, ignoring force. A client
        /// sends a request only as owner, with no pending equipment snapshot, and outside the
        /// 0.25-second throttle unless forced.
        /// </summary>
        private void RequestCombatStatsFromServer(bool force)
        {
            CacheComponents();
            // Returning while a replicated snapshot is being applied stops the status event it
            // raises from requesting another refresh.
            if (_isApplyingReplicatedCombatStats || _playerStatus == null)
                return;

            if (isServer)
            {
                SyncAuthoritativeCombatStats();
                return;
            }

            if ((_heroWeaponSync != null && _heroWeaponSync.IsEquipmentSnapshotSyncPending)
                || _heroIdentity == null
                || !_heroIdentity.isOwner)
            {
                return;
            }

            if (!force && UnityEngine.Time.unscaledTime < _nextClientCombatStatsRefreshAt)
            {
                LogClientCombatStatsThrottle();
                return;
            }

            _nextClientCombatStatsRefreshAt = UnityEngine.Time.unscaledTime + ClientCombatStatsRefreshInterval;
            RequestAuthoritativeCombatStatsServerRpc();
        }

        public void RequestAuthoritativeCombatStatsRefresh()
        {
            RequestCombatStatsFromServer(force: true);
        }

        /// <summary>
        /// Server-only. It clamps the current stats (level and hpMax at least 1, atkSpd at least
        /// 0.01, atkRange at least 0.1), applies them locally, then broadcasts the same values.
        /// Example: an atkSpd of 0 is sent as 0.01.
        /// </summary>
        public void SyncAuthoritativeCombatStats()
        {
            CacheComponents();
            if (!isServer || _playerStatus == null)
                return;

            int level = UnityEngine.Mathf.Max(1, _playerStatus.status.lv);
            int hpMax = UnityEngine.Mathf.Max(1, _playerStatus.hpMax);
            int mpMax = UnityEngine.Mathf.Max(0, _playerStatus.mpMax);
            int atk = UnityEngine.Mathf.Max(0, _playerStatus.statusCal.atk);
            int def = UnityEngine.Mathf.Max(0, _playerStatus.statusCal.def);
            int accuracy = UnityEngine.Mathf.Max(0, _playerStatus.statusCal.accuracy);
            int evasion = UnityEngine.Mathf.Max(0, _playerStatus.statusCal.evasion);
            float criticalRate = UnityEngine.Mathf.Max(0f, _playerStatus.statusCal.criticalRate);
            float atkSpd = UnityEngine.Mathf.Max(0.01f, _playerStatus.statusCal.atkSpd);
            float atkRange = UnityEngine.Mathf.Max(MIN_AUTO_ATTACK_IMPACT_DELAY, _playerStatus.statusCal.atkRange);
            float moveSpd = UnityEngine.Mathf.Max(0f, _playerStatus.statusCal.movespd);

            ApplyCombatStatsSnapshot(level, hpMax, mpMax, atk, def, accuracy, evasion, criticalRate, atkSpd, atkRange, moveSpd);
            SyncCombatStatsObserversRpc(level, hpMax, mpMax, atk, def, accuracy, evasion, criticalRate, atkSpd, atkRange, moveSpd);
        }

        /// <summary>
        /// Server handler for a client's refresh. Non-owners are rejected and logged. Requests
        /// inside the 0.25-second window are dropped, with the throttle notice logged at most once
        /// per second.
        /// </summary>
        [ServerRpc]
        private void RequestAuthoritativeCombatStatsServerRpc(RPCInfo info = default)
        {
            if (!owner.HasValue || owner.Value != info.sender)
            {
                ServerAuthorityLog.Reject(info.sender, 0, "combat_stats.refresh", "sender_not_owner");
                return;
            }

            if (UnityEngine.Time.unscaledTime < _nextServerCombatStatsRefreshAt)
            {
                LogServerCombatStatsThrottle(info.sender);
                return;
            }

            _nextServerCombatStatsRefreshAt = UnityEngine.Time.unscaledTime + ServerCombatStatsRefreshInterval;
            ServerAuthorityLog.Info(info.sender, 0, "combat_stats.refresh", "accepted=true");
            SyncAuthoritativeCombatStats();
        }

        private void LogClientCombatStatsThrottle()
        {
            if (UnityEngine.Time.unscaledTime < _nextClientCombatStatsThrottleLogAt)
                return;

            _nextClientCombatStatsThrottleLogAt = UnityEngine.Time.unscaledTime + 1f;
        }

        /// <summary>
        /// Logs at most once per second that a refresh was throttled.
        /// </summary>
        private void LogServerCombatStatsThrottle(PlayerID player)
        {
            if (UnityEngine.Time.unscaledTime < _nextServerCombatStatsThrottleLogAt)
                return;

            _nextServerCombatStatsThrottleLogAt = UnityEngine.Time.unscaledTime + 1f;
            ServerAuthorityLog.Info(player, 0, "combat_stats.refresh", "throttled=true");
        }

        /// <summary>
        /// bufferLast keeps the latest snapshot for observers that join later, so they receive
        /// current stats without asking.
        /// </summary>
        [ObserversRpc(bufferLast: true)]
        private void SyncCombatStatsObserversRpc(int level, int hpMax, int mpMax, int atk, int def, int accuracy, int evasion, float criticalRate, float atkSpd, float atkRange, float moveSpd)
        {
            ApplyCombatStatsSnapshot(level, hpMax, mpMax, atk, def, accuracy, evasion, criticalRate, atkSpd, atkRange, moveSpd);
        }

        /// <summary>
        /// Writes a stat snapshot into PlayerStatus with the same clamps the server uses, then
        /// clamps current hp and mp to the new maximums. Example: hp 120 with hpMax 100 becomes
        /// 100. The status update event fires only when some traced value changed.
        /// </summary>
        private void ApplyCombatStatsSnapshot(int level, int hpMax, int mpMax, int atk, int def, int accuracy, int evasion, float criticalRate, float atkSpd, float atkRange, float moveSpd)
        {
            if (_playerStatus == null)
                return;

            var before = _playerStatus.CaptureStatsTraceSnapshot();
            int clampedLevel = UnityEngine.Mathf.Max(1, level);
            int clampedHpMax = UnityEngine.Mathf.Max(1, hpMax);
            int clampedMpMax = UnityEngine.Mathf.Max(0, mpMax);
            _playerStatus.status.lv = clampedLevel;
            _playerStatus.hpMax = clampedHpMax;
            _playerStatus.mpMax = clampedMpMax;
            _playerStatus.statusCal.atk = UnityEngine.Mathf.Max(0, atk);
            _playerStatus.statusCal.def = UnityEngine.Mathf.Max(0, def);
            _playerStatus.statusCal.accuracy = UnityEngine.Mathf.Max(0, accuracy);
            _playerStatus.statusCal.evasion = UnityEngine.Mathf.Max(0, evasion);
            _playerStatus.statusCal.criticalRate = UnityEngine.Mathf.Max(0f, criticalRate);
            _playerStatus.statusCal.atkSpd = UnityEngine.Mathf.Max(0.01f, atkSpd);
            _playerStatus.statusCal.atkRange = UnityEngine.Mathf.Max(MIN_AUTO_ATTACK_IMPACT_DELAY, atkRange);
            _playerStatus.statusCal.movespd = UnityEngine.Mathf.Max(0f, moveSpd);
            // hp and mp are clamped after the maximums are written, so they use the new limits.
            _playerStatus.statusCal.hp = UnityEngine.Mathf.Clamp(_playerStatus.statusCal.hp, 0, _playerStatus.hpMax);
            _playerStatus.statusCal.mp = UnityEngine.Mathf.Clamp(_playerStatus.statusCal.mp, 0, _playerStatus.mpMax);
            _playerStatus.LogStatsTraceIfChanged(before, $"ApplyCombatStatsSnapshot netSnapshot level={level}");

            // The flag is reset in finally, so an exception in a status listener cannot leave
            // refreshes suppressed.
            if (before.HasDifferentValues(_playerStatus.CaptureStatsTraceSnapshot()))
            {
                _isApplyingReplicatedCombatStats = true;
                try
                {
                    _playerStatus.E?.OnUpdateStatus();
                }
                finally
                {
                    _isApplyingReplicatedCombatStats = false;
                }
            }
        }

        /// <summary>
        /// Drops the reservation, refunding it if unstarted, and marks every issued intent id as
        /// answered. It then lets the controller cancel its pending intent before base despawn
        /// handling.
        /// </summary>
        protected override void OnDespawned()
        {
            ClearPendingEnemySkillExecution();
            ResetLocalEnemySkillIntentResponses();
            _heroController?.CancelPendingEnemySkillIntentOnDespawn();
            base.OnDespawned();
        }

        /// <summary>
        /// Drops the reservation and cancels both pending auto-attack timers. It then unsubscribes
        /// the handlers that the subscription flags record as added.
        /// </summary>
        private void OnDestroy()
        {
            base.OnDestroy();

            ClearPendingEnemySkillExecution();
            ClearPendingEnemyAutoAttackExecution(cancel: true);
            ClearPendingPlayerAutoAttackExecution(cancel: true);

            if (_isSubscribedToStatusEvents)
            {
                if (_playerStatus?.E != null)
                    _playerStatus.E.UpdateStatus -= TrySyncCombatStatsWithServer;
            }

            if (_isSubscribedToAuthoritativeVitals && _playerStatus != null)
                _playerStatus.AuthoritativeVitalsChanged -= HandleAuthoritativeVitalsChanged;
        }

        /// <summary>
        /// True when the global network manager is a server without a client; observer fx and hero
        /// presentation are skipped in that case.
        /// </summary>
        private static bool IsDedicatedServerRuntime()
        {
            return NetworkManager.main != null && NetworkManager.main.isServer && !NetworkManager.main.isClient;
        }

        /// <summary>
        /// Static lookup from collider instance id to the enemy or hero component in its parents,
        /// shared by every instance. A cached null or destroyed component is looked up again on the
        /// next call.
        /// </summary>
        private static class CombatTargetCache
        {
            private static readonly Dictionary<int, EnemyController> EnemyByColliderId = new();
            private static readonly Dictionary<int, HeroIdentity> HeroByColliderId = new();

            public static EnemyController ResolveEnemy(UnityEngine.Collider collider)
            {
                if (collider == null)
                    return null;

                int colliderId = collider.GetInstanceID();
                // Unity's null check treats destroyed components as null, so such cache hits fall
                // through to a fresh lookup.
                if (EnemyByColliderId.TryGetValue(colliderId, out var cached) && cached != null)
                    return cached;

                var resolved = collider.GetComponentInParent<EnemyController>();
                EnemyByColliderId[colliderId] = resolved;
                return resolved;
            }

            public static HeroIdentity ResolveHero(UnityEngine.Collider collider)
            {
                if (collider == null)
                    return null;

                int colliderId = collider.GetInstanceID();
                if (HeroByColliderId.TryGetValue(colliderId, out var cached) && cached != null)
                    return cached;

                var resolved = collider.GetComponentInParent<HeroIdentity>();
                HeroByColliderId[colliderId] = resolved;
                return resolved;
            }
        }

        /// <summary>
        /// Snapshot of an approved enemy skill, taken at approval and used unchanged at impact. The
        /// default value has skill id 0 and no target.
        /// </summary>
        internal readonly struct PendingEnemySkillExecution
        {
            public readonly int SkillId;
            public readonly EnemyIdentity Target;
            public readonly float AttackPower;
            public readonly float Accuracy;
            public readonly float FlinchValue;
            public readonly Sound.SFXPlayerDamage Sound;

            public PendingEnemySkillExecution(
                int skillId,
                EnemyIdentity target,
                float attackPower,
                float accuracy,
                float flinchValue,
                Sound.SFXPlayerDamage sound)
            {
                SkillId = skillId;
                Target = target;
                AttackPower = attackPower;
                Accuracy = accuracy;
                FlinchValue = flinchValue;
                Sound = sound;
            }
        }

        /// <summary>
        /// Snapshot of a reserved enemy auto attack: its execution id, target, animation variant,
        /// attack power, accuracy, flinch, fx and sound.
        /// </summary>
        internal readonly struct PendingEnemyAutoAttackExecution
        {
            public readonly int ExecutionId;
            public readonly EnemyIdentity Target;
            public readonly bool IsCritical;
            public readonly int AttackIndex;
            public readonly float AttackPower;
            public readonly float Accuracy;
            public readonly float FlinchValue;
            public readonly UnityEngine.GameObject AttackFx;
            public readonly Sound.SFXPlayerDamage Sound;

            public PendingEnemyAutoAttackExecution(
                int executionId,
                EnemyIdentity target,
                bool isCritical,
                int attackIndex,
                float attackPower,
                float accuracy,
                float flinchValue,
                UnityEngine.GameObject attackFx,
                Sound.SFXPlayerDamage sound)
            {
                ExecutionId = executionId;
                Target = target;
                IsCritical = isCritical;
                AttackIndex = attackIndex;
                AttackPower = attackPower;
                Accuracy = accuracy;
                FlinchValue = flinchValue;
                AttackFx = attackFx;
                Sound = sound;
            }
        }

        /// <summary>
        /// Snapshot of a reserved PvP auto attack. Accuracy is rolled against the target's evasion
        /// at impact, and the execution id ties it to its delayed continuation.
        /// </summary>
        internal readonly struct PendingPlayerAutoAttackExecution
        {
            public readonly int ExecutionId;
            /// <summary>
            /// Reserve-time request flag. It is consumed by the execution
            /// snapshot and contains no object/component reference.
            /// </summary>
            public readonly bool ForceAttack;
            public readonly HeroIdentity Target;
            public readonly bool IsCritical;
            public readonly int AttackIndex;
            public readonly float AttackPower;
            public readonly float Accuracy;
            public readonly float FlinchValue;

            public PendingPlayerAutoAttackExecution(
                int executionId,
                HeroIdentity target,
                bool isCritical,
                int attackIndex,
                float attackPower,
                float accuracy,
                float flinchValue,
                bool forceAttack)
            {
                ExecutionId = executionId;
                ForceAttack = forceAttack;
                Target = target;
                IsCritical = isCritical;
                AttackIndex = attackIndex;
                AttackPower = attackPower;
                Accuracy = accuracy;
                FlinchValue = flinchValue;
            }
        }
    }
}
