/*
 * Server-side behaviour for a networked enemy: it decides aggro, health and status-effect visuals
 * and sends them to observing clients over reliable ordered RPCs, and clients run the same Apply
 * methods locally. Server calls such as SetAggroTarget and SyncHealth change the local
 * EnemyController/EnemyStatus first and then broadcast the change, and a player who becomes an
 * observer later gets a full snapshot in OnObserverAdded. A hero auto-attack is shown on the hero
 * owner's client in two halves: a begin RPC records a pending attack id, the animation impact and
 * the resolve RPC each set a flag, and the hit plays once both have arrived. On the server the
 * enemy also registers with a location interest service and passes visibility and blacklist calls
 * to every NetworkIdentity on its GameObject. Static counters track live, spawned and
 * simulation-active instances across all enemies.
 */
using System.Collections.Generic;
using Client.VContainer;
using Game;
using Game.Locations;
using Game.Skill;
using Game.Skill.Enum;
using Sound;
using PurrNet;
using PurrNet.Modules;
using PurrNet.Packing;
using PurrNet.Transports;
using Server.LocationInterest;
using UI.Message;
using UnityEngine;
using VContainer;

namespace Server
{
    public sealed class EnemyIdentity : NetworkBehaviour
    {
        [SerializeField] EnemyController _enemyController;
        [SerializeField] AnimationManagerEnemy _animationManager;

        /// <summary>
        /// Hero being chased, written by ApplyAggroTarget on the server and on clients alike; it is
        /// cleared on death, and LateUpdate clears it when the hero is destroyed or has no hp left.
        /// </summary>
        private HeroIdentity _aggroTarget;
        /// <summary>
        /// Every NetworkIdentity on this GameObject, gathered once in Awake, this component
        /// included. Entry 0 is treated as the root, and the interest helpers fall back to this
        /// component alone when the array is empty.
        /// </summary>
        private NetworkIdentity[] _locationInterestNetworkIdentities;
        /// <summary>
        /// Makes sure each instance adds to SpawnedInstanceCount at most once, even when OnSpawned
        /// runs for both the server and the client side on a host, and removes itself at most once
        /// across OnDespawned and OnDestroy.
        /// </summary>
        private bool _countedAsSpawned;
        /// <summary>
        /// Mirrors whether this instance is currently included in ServerSimulationActiveCount, so
        /// SetSimulationCounterState only changes the count when the state actually flips.
        /// </summary>
        private bool _countedAsSimulationActive;
        /// <summary>
        /// Set only when RegisterEnemy reports success. It blocks a second registration and makes
        /// unregistering a no-op for an enemy that was never registered.
        /// </summary>
        private bool _isRegisteredWithLocationInterest;
        private bool _serverSimulationActive = true;
        /// <summary>
        /// Auto-attack on the owner's client that is waiting for both its animation impact and its
        /// resolved result. The struct is only meaningful while
        /// _hasPendingHeroAutoAttackPresentation is true.
        /// </summary>
        private PendingHeroAutoAttackPresentation _pendingHeroAutoAttackPresentation;
        private bool _hasPendingHeroAutoAttackPresentation;
        /// <summary>
        /// Last attack id handed out on the server; ids run 1..int.MaxValue and then wrap back to
        /// 1.
        /// </summary>
        private int _nextHeroAutoAttackPresentationId;
        /// <summary>
        /// The exact controller subscribed to in OnSpawned, kept so OnDespawned unsubscribes that
        /// same instance.
        /// </summary>
        private Game.StatusEffects.StatusEffectController _observedStatusEffects;

        /// <summary>
        /// Shared by all enemies. Every decrement is clamped with Mathf.Max so the counts never go
        /// below zero.
        /// </summary>
        public static int LiveInstanceCount { get; private set; }
        public static int SpawnedInstanceCount { get; private set; }
        public static int ServerSimulationActiveCount { get; private set; }
        public LocationsType CurrentLocation { get; private set; } = LocationsType.None;

        public bool HasAssignedLocation => CurrentLocation != LocationsType.None;
        public EnemyController EnemyController
        {
            // Resolves the serialized references lazily in case they were left unassigned in the
            // inspector.
            get
            {
                CacheEnemyController();
                return _enemyController;
            }
        }
        public EnemyStatus EnemyStatus => GetEnemyStatus();

        /// <summary>
        /// Counts the enemy as live and simulation-active at creation, before any network spawn
        /// takes place.
        /// </summary>
        void Awake()
        {
            LiveInstanceCount++;
            _locationInterestNetworkIdentities = GetComponents<NetworkIdentity>();
            SetSimulationCounterState(true);
        }

        /// <summary>
        /// Only registers with the interest service on a running server. If the location is set
        /// before that, OnSpawned tries the registration again.
        /// </summary>
        public void SetLocation(LocationsType location)
        {
            CurrentLocation = location;
            TryRegisterLocationInterest();
        }

        public void SetServerSimulationActive(bool active)
        {
        }

        /// <summary>
        /// Lets the interest service prepare the enemy for its location before spawning finishes.
        /// This runs only on the server and only when a location has been assigned.
        /// </summary>
        protected override void OnEarlySpawn(bool asServer)
        {
            base.OnEarlySpawn(asServer);
            if (!asServer || !HasAssignedLocation)
                return;

            if (TryResolveLocationInterestService(out var locationInterestService))
                locationInterestService.PrepareEnemyForSpawn(CurrentLocation, this);
        }

        protected override void OnSpawned(bool asServer)
        {
            base.OnSpawned(asServer);
            // On a host this runs twice, for the server and the client side; the flag keeps it to
            // a single count.
            if (!_countedAsSpawned)
            {
                SpawnedInstanceCount++;
                _countedAsSpawned = true;
            }
            if (!asServer)
                return;
            CacheEnemyController();
            // Subscribes so that every change to the server's effects pushes a fresh visual
            // snapshot to all observers.
            _observedStatusEffects = EnemyStatus?.StatusEffectController;
            if (_observedStatusEffects != null)
                _observedStatusEffects.OnEffectsChanged += SyncStatusEffectVisuals;
            _enemyController?.BeginSpawnAggroDelay();
            if (!HasAssignedLocation)
                return;
            // The location check above means an enemy with no location never registers.
            TryRegisterLocationInterest();
        }

        protected override void OnDespawned(bool asServer)
        {
            if (_countedAsSpawned)
            {
                // Decremented here and reset so that OnDestroy does not subtract the same instance
                // again.
                SpawnedInstanceCount = Mathf.Max(0, SpawnedInstanceCount - 1);
                _countedAsSpawned = false;
            }
            // Acts only for the server-side call, and only if an earlier registration succeeded.
            UnregisterLocationInterest(asServer);
            if (asServer && _observedStatusEffects != null)
            {
                _observedStatusEffects.OnEffectsChanged -= SyncStatusEffectVisuals;
                _observedStatusEffects = null;
            }
            // Pure clients drop their presentation-only effect copies. A host skips this because
            // its server side holds the real effects.
            if (!asServer && !isServer)
                EnemyStatus?.StatusEffectController?.ClearPresentationEffects();
            base.OnDespawned(asServer);
        }

        /// <summary>
        /// A new observer first receives hp, mp, the dead flag and the aggro target, then a
        /// snapshot of the current effect visuals, both sent only to that player.
        /// </summary>
        protected override void OnObserverAdded(PlayerID player)
        {
            if (!isServer)
                return;
            SendCurrentStateToObserver(player);
            SyncStatusEffectVisualsTargetRpc(player, ServerBuffService.BuildVisualSnapshot(EnemyStatus?.StatusEffectController));
        }

        protected override void OnObserverRemoved(PlayerID player)
        {
            base.OnObserverRemoved(player);
        }

        /// <summary>
        /// Handler for OnEffectsChanged. The guard stops an RPC from being sent before spawn or
        /// from a non-server peer.
        /// </summary>
        private void SyncStatusEffectVisuals()
        {
            if (isServer && isSpawned)
                SyncStatusEffectVisualsObserversRpc(ServerBuffService.BuildVisualSnapshot(_observedStatusEffects));
        }

        /// <summary>
        /// The server already holds the real effects, so only non-server peers replace their
        /// presentation copy. The false argument is passed through unchanged.
        /// </summary>
        [ObserversRpc(channel: Channel.ReliableOrdered)]
        private void SyncStatusEffectVisualsObserversRpc(Game.StatusEffects.StatusEffectProgress[] snapshot)
        {
            if (!isServer)
                EnemyStatus?.StatusEffectController?.ReplacePresentationSnapshot(snapshot, false);
        }

        /// <summary>
        /// Same as the observers version, but sent only to one player when that player becomes an
        /// observer.
        /// </summary>
        [TargetRpc(channel: Channel.ReliableOrdered)]
        private void SyncStatusEffectVisualsTargetRpc(PlayerID target, Game.StatusEffects.StatusEffectProgress[] snapshot)
        {
            if (!isServer)
                EnemyStatus?.StatusEffectController?.ReplacePresentationSnapshot(snapshot, false);
        }

        /// <summary>
        /// Once spawned, only the server may change aggro and calls from clients are ignored;
        /// before spawn the target is simply applied.
        /// </summary>
        public void SetAggroTarget(HeroIdentity heroIdentity)
        {
            if (isSpawned && !isServer)
                return;

            CacheEnemyController();
            // A new target is refused while the controller is doing a hard leash return, but
            // clearing the target (null) is still allowed.
            if (heroIdentity != null && _enemyController != null && _enemyController.IsHardLeashReturning)
                return;

            if (heroIdentity == null)
            {
                // Applied locally before the broadcast so that server-side logic sees the new
                // target in the same frame.
                ApplyAggroTarget(null);
                RpcSyncAggroTarget(null);
                return;
            }
            ApplyAggroTarget(heroIdentity);
            RpcSyncAggroTarget(heroIdentity);
        }

        [ObserversRpc(channel: Channel.ReliableOrdered)]
        private void RpcSyncAggroTarget(HeroIdentity heroIdentity)
        {
            ApplyAggroTarget(heroIdentity);
        }

        /// <summary>
        /// mp is read from the current status and rebroadcast unchanged. Example: currentHp 0 gives
        /// isDead true, so the server and every observer enter the death state. The server skips
        /// the UI notification and observers raise it.
        /// </summary>
        public void SyncHealth(int currentHp)
        {
            int currentMp = 0;
            EnemyStatus status = GetEnemyStatus();
            if (status != null)
                currentMp = status.status.mp;

            bool isDead = IsDeadState(currentHp);
            ApplyVitals(currentHp, currentMp, false, isDead);
            RpcSyncVitals(currentHp, currentMp, isDead);
        }

        [ObserversRpc(channel: Channel.ReliableOrdered)]
        private void RpcSyncVitals(int currentHp, int currentMp, bool isDead)
        {
            ApplyVitals(currentHp, currentMp, true, isDead);
        }

        /// <summary>
        /// The message goes only to the client that owns the target hero; a hero with no owner or a
        /// blank skill name sends nothing.
        /// </summary>
        public void NotifySupportSkillApplied(HeroIdentity targetHeroIdentity, string enemyName, string skillName)
        {
            if (targetHeroIdentity?.owner == null || string.IsNullOrWhiteSpace(skillName))
                return;

            RpcNotifySupportSkillApplied(targetHeroIdentity.owner.Value, enemyName, skillName);
        }

        /// <summary>
        /// The progress is sent field by field and rebuilt on the owning client, with null strings
        /// sent as empty strings.
        /// </summary>
        public void SyncStatusEffectToHeroOwner(HeroIdentity targetHeroIdentity, Game.StatusEffects.StatusEffectProgress progress)
        {
            if (targetHeroIdentity?.owner == null || progress == null)
                return;

            RpcApplyStatusEffectToHeroOwner(
                targetHeroIdentity.owner.Value,
                targetHeroIdentity,
                progress.effectId ?? string.Empty,
                progress.effectName ?? string.Empty,
                progress.description ?? string.Empty,
                progress.sourceSkillId,
                progress.effectType,
                progress.targetType,
                progress.stackMode,
                progress.addAttribute,
                progress.valueSkillType,
                progress.magnitude,
                progress.remainingDuration,
                progress.tickInterval,
                progress.stacks,
                progress.maxStacks,
                progress.canRefreshDuration,
                progress.isVisualOnly,
                progress.isSystemEffect,
                progress.sourceInstanceId);
        }

        /// <summary>
        /// Returns 0 when no RPC was sent. Ids start at 1 and wrap from int.MaxValue back to 1, so
        /// 0 is never a real id. Example: counter at int.MaxValue gives id 1.
        /// </summary>
        public int BeginHeroAutoAttackPresentation(HeroIdentity targetHeroIdentity)
        {
            if (targetHeroIdentity?.owner == null)
                return 0;

            _nextHeroAutoAttackPresentationId = _nextHeroAutoAttackPresentationId == int.MaxValue
                ? 1
                : _nextHeroAutoAttackPresentationId + 1;
            RpcBeginHeroAutoAttackPresentation(targetHeroIdentity.owner.Value,
                targetHeroIdentity, _nextHeroAutoAttackPresentationId);
            return _nextHeroAutoAttackPresentationId;
        }

        /// <summary>
        /// On a hit, the attack FX go to every observer except the owner, whose client plays them
        /// through the detailed hit presentation sent only to it.
        /// </summary>
        public void NotifyHeroAutoAttackPresentation(HeroIdentity targetHeroIdentity, int attackId, bool isCritical, int attackIndex,
            bool didHit, int damage, bool didFlinch, bool died)
        {
            if (targetHeroIdentity?.owner == null)
                return;

            if (didHit)
                PlayHeroAutoAttackFxObserversRpc(targetHeroIdentity, isCritical, attackIndex);

            RpcApplyHeroAutoAttackPresentation(targetHeroIdentity.owner.Value,
                targetHeroIdentity, attackId, isCritical, attackIndex, didHit, damage, didFlinch, died,
                EnemyStatus != null ? EnemyStatus.enemyName : string.Empty);
        }

        /// <summary>
        /// Called on the client when the attack animation reaches impact. The hit is shown now if
        /// the resolve RPC has already arrived, otherwise when it does.
        /// </summary>
        public void NotifyHeroAutoAttackAnimationImpact()
        {
            if (!_hasPendingHeroAutoAttackPresentation)
                return;

            _pendingHeroAutoAttackPresentation.VisualImpactReached = true;
            TryApplyPendingHeroAutoAttackPresentation();
        }

        [TargetRpc(channel: Channel.ReliableOrdered)]
        private void RpcNotifySupportSkillApplied(PlayerID target, string enemyName, string skillName)
        {
            // Without a log instance there is nowhere to write the message, so it is dropped.
            if (GLog.I == null)
                return;

            // Falls back to a localized "unknown enemy" name when the sender gave none.
            string resolvedEnemyName = string.IsNullOrWhiteSpace(enemyName)
                ? NorroVel.Localizations.LocalizationManager.TranslateKey(LockitKey.log_mess_unknown_enemy)
                : enemyName;

            GLog.I.AddMessages(
                GLogMessageType.Damage,
                NorroVel.Localizations.LocalizationManager.TranslateKey(LockitKey.log_mess_enemy_skill_applied),
                new List<object> { resolvedEnemyName, skillName },
                new Color(1f, 0.45f, 0.45f));
        }

        [TargetRpc(channel: Channel.ReliableOrdered)]
        private void RpcApplyStatusEffectToHeroOwner(PlayerID target, HeroIdentity targetHeroIdentity,
            string effectId, string effectName, string description, int sourceSkillId,
            Game.StatusEffects.StatusEffectType effectType, Game.StatusEffects.StatusEffectTargetType targetType,
            Game.StatusEffects.StatusEffectStackMode stackMode, AddAttribute addAttribute, ValueSkillType valueSkillType,
            float magnitude, float remainingDuration, float tickInterval, int stacks, int maxStacks,
            bool canRefreshDuration, bool isVisualOnly, bool isSystemEffect, int sourceInstanceId)
        {
            // Only non-server peers apply the replicated copy, and only when the hero has a
            // PlayerStatus with an effect controller.
            if (isServer || targetHeroIdentity == null)
                return;

            PlayerStatus targetStatus = targetHeroIdentity.PlayerStatus;
            if (targetStatus?.StatusEffectController == null)
                return;

            targetStatus.StatusEffectController.TryApplyReplicatedEffect(new Game.StatusEffects.StatusEffectProgress
            {
                effectId = effectId ?? string.Empty,
                effectName = effectName ?? string.Empty,
                description = description ?? string.Empty,
                sourceSkillId = sourceSkillId,
                effectType = effectType,
                targetType = targetType,
                stackMode = stackMode,
                addAttribute = addAttribute,
                valueSkillType = valueSkillType,
                magnitude = magnitude,
                remainingDuration = remainingDuration,
                tickInterval = tickInterval,
                stacks = stacks,
                maxStacks = maxStacks,
                canRefreshDuration = canRefreshDuration,
                isVisualOnly = isVisualOnly,
                isSystemEffect = isSystemEffect,
                sourceInstanceId = sourceInstanceId
            });
        }

        [TargetRpc(channel: Channel.ReliableOrdered)]
        private void RpcBeginHeroAutoAttackPresentation(PlayerID target,
            HeroIdentity targetHeroIdentity, int attackId)
        {
            // A dedicated server has no visuals, so it never records a pending attack.
            if (IsDedicatedServerRuntime() || targetHeroIdentity == null)
                return;

            // Replaces any earlier pending attack. VisualImpactReached and IsResolved start false,
            // so the hit waits for both.
            _pendingHeroAutoAttackPresentation = new PendingHeroAutoAttackPresentation
            {
                AttackId = attackId,
                Target = targetHeroIdentity
            };
            _hasPendingHeroAutoAttackPresentation = true;
        }

        [TargetRpc(channel: Channel.ReliableOrdered)]
        private void RpcApplyHeroAutoAttackPresentation(PlayerID target,
            HeroIdentity targetHeroIdentity, int attackId, bool isCritical, int attackIndex,
            bool didHit, int damage, bool didFlinch, bool died, string enemyName)
        {
            if (IsDedicatedServerRuntime() || targetHeroIdentity == null)
                return;

            // If nothing is pending or the id differs (a newer begin replaced it, or no begin
            // arrived), the hit is shown at once. Example: begin 5, begin 6, then apply 5 shows 5
            // immediately and 6 stays pending.
            if (!_hasPendingHeroAutoAttackPresentation || _pendingHeroAutoAttackPresentation.AttackId != attackId)
            {
                ApplyHeroAutoAttackPresentation(new PendingHeroAutoAttackPresentation
                {
                    Target = targetHeroIdentity,
                    IsCritical = isCritical,
                    AttackIndex = attackIndex,
                    DidHit = didHit,
                    Damage = damage,
                    DidFlinch = didFlinch,
                    Died = died,
                    EnemyName = enemyName
                });
                return;
            }

            // Fills in the result and marks it resolved; it is shown now if the impact flag is
            // already set.
            _pendingHeroAutoAttackPresentation.Target = targetHeroIdentity;
            _pendingHeroAutoAttackPresentation.IsResolved = true;
            _pendingHeroAutoAttackPresentation.IsCritical = isCritical;
            _pendingHeroAutoAttackPresentation.AttackIndex = attackIndex;
            _pendingHeroAutoAttackPresentation.DidHit = didHit;
            _pendingHeroAutoAttackPresentation.Damage = damage;
            _pendingHeroAutoAttackPresentation.DidFlinch = didFlinch;
            _pendingHeroAutoAttackPresentation.Died = died;
            _pendingHeroAutoAttackPresentation.EnemyName = enemyName;
            TryApplyPendingHeroAutoAttackPresentation();
        }

        /// <summary>
        /// Needs both flags, so impact and resolve can arrive in either order.
        /// </summary>
        private void TryApplyPendingHeroAutoAttackPresentation()
        {
            if (!_hasPendingHeroAutoAttackPresentation ||
                !_pendingHeroAutoAttackPresentation.VisualImpactReached ||
                !_pendingHeroAutoAttackPresentation.IsResolved)
                return;

            // Copies the struct and clears the pending flag before applying, so a later call
            // cannot show the same attack a second time.
            PendingHeroAutoAttackPresentation presentation = _pendingHeroAutoAttackPresentation;
            _hasPendingHeroAutoAttackPresentation = false;
            ApplyHeroAutoAttackPresentation(presentation);
        }

        private void ApplyHeroAutoAttackPresentation(PendingHeroAutoAttackPresentation presentation)
        {
            CacheEnemyController();
            GameObject attackPrefab = null;
            // Keeps a null prefab and EnemyHit1 when there is no animation manager to supply them.
            SFXDamageEnemy hitSfx = SFXDamageEnemy.EnemyHit1;
            _animationManager?.TryGetAttackPresentation(presentation.IsCritical,
                presentation.AttackIndex, out attackPrefab, out hitSfx);
            presentation.Target.HeroController?.ApplyEnemyHitPresentation(presentation.DidHit,
                presentation.Damage, presentation.EnemyName, presentation.DidFlinch,
                presentation.Died, attackPrefab, hitSfx);
        }

        [ObserversRpc(channel: Channel.ReliableOrdered)]
        private void PlayHeroAutoAttackFxObserversRpc(HeroIdentity targetHeroIdentity,
            bool isCritical, int attackIndex)
        {
            // Skips the owner, whose client gets the prefab through ApplyEnemyHitPresentation
            // instead.
            if (IsDedicatedServerRuntime() || targetHeroIdentity == null || targetHeroIdentity.isOwner)
                return;

            CacheEnemyController();
            if (_animationManager == null ||
                !_animationManager.TryGetAttackPresentation(isCritical,
                    attackIndex, out var attackPrefab, out _) ||
                attackPrefab == null)
                return;

            Transform spawnAnchor = targetHeroIdentity.transform;
            // Spawned at the hero's position with the prefab's own rotation and parented to the
            // hero, so it follows the hero.
            Instantiate(attackPrefab, spawnAnchor.position, attackPrefab.transform.rotation, spawnAnchor);
        }

        public void PlayInstantSupportFx(int skillId, HeroIdentity heroTarget)
        {
            // The server sends the support FX only after spawn.
            if (isServer && isSpawned)
                PlayInstantSupportFxObserversRpc(skillId, heroTarget);
        }

        /// <summary>
        /// runLocally also runs the FX on the sending peer; a dedicated server returns early
        /// inside.
        /// </summary>
        [ObserversRpc(channel: Channel.ReliableOrdered, runLocally: true)]
        private void PlayInstantSupportFxObserversRpc(int skillId, HeroIdentity heroTarget)
        {
            if (IsDedicatedServerRuntime() || EnemySupportSkillDatabase.Instance == null ||
                !EnemySupportSkillDatabase.Instance.TryGetSkillBySkillId(skillId, out var skillAsset))
                return;

            // Uses the hero's status-effect anchor when a hero is targeted, otherwise the enemy's
            // own anchor.
            Transform targetAnchor = heroTarget != null ? heroTarget.PlayerStatus?.StatusEffectAnchor : EnemyStatus?.StatusEffectAnchor;
            SupportSkillEffectExecutor.SpawnSupportBuffFx(skillAsset, targetAnchor);
        }

        /// <summary>
        /// True only for a server that is not also a client, that is, not a host.
        /// </summary>
        private static bool IsDedicatedServerRuntime()
        {
            return NetworkManager.main != null &&
                   NetworkManager.main.isServer &&
                   !NetworkManager.main.isClient;
        }

        /// <summary>
        /// Shared by the server, the aggro RPC and snapshots. Clearing sets Idle unless the enemy
        /// is dead. A new target moves only Idle or Move into WaitAttack and leaves other states
        /// untouched.
        /// </summary>
        private void ApplyAggroTarget(HeroIdentity heroIdentity)
        {
            _aggroTarget = heroIdentity;
            CacheEnemyController();
            if (_enemyController == null)
                return;

            GameObject aggroTargetObject = heroIdentity != null ? heroIdentity.gameObject : null;
            _enemyController.AcquireAggroTarget(aggroTargetObject);

            if (heroIdentity == null)
            {
                if (_enemyController.ctrlAnimState != ControlAnimationState.Death)
                    _enemyController.ctrlAnimState = ControlAnimationState.Idle;
                return;
            }
            var ctrlAnimState = _enemyController.ctrlAnimState;
            if (ctrlAnimState is ControlAnimationState.Idle or ControlAnimationState.Move)
                _enemyController.ctrlAnimState = ControlAnimationState.WaitAttack;
        }

        /// <summary>
        /// Runs on every peer. With no aggro target, a controller still chasing an invalid target
        /// is reset to its spawn point. Otherwise an invalid hero is dropped, and a controller that
        /// stopped chasing or drifted to another target is pointed back at the hero.
        /// </summary>
        void LateUpdate()
        {
            if (!_serverSimulationActive)
                return;

            if (_aggroTarget == null)
            {
                if (_enemyController != null && _enemyController.chaseTarget)
                {
                    var target = _enemyController.target;
                    if (target == null || !target.IsValid)
                        _enemyController.ClearAggroAndReturnToSpawn();
                }
                return;
            }

            CacheEnemyController();
            if (_enemyController == null)
                return;

            if (!IsAggroTargetValid())
            {
                _aggroTarget = null;
                _enemyController.ClearAggroAndReturnToSpawn();
                return;
            }

            if (_enemyController.target?.TargetObject != _aggroTarget.gameObject ||
                !_enemyController.chaseTarget)
                _enemyController.AcquireAggroTarget(_aggroTarget.gameObject);
        }

        /// <summary>
        /// A dead snapshot skips aggro because ApplyDeathState has already cleared the target.
        /// </summary>
        [TargetRpc(channel: Channel.ReliableOrdered)]
        private void RpcSyncStateSnapshot(PlayerID target, int currentHp, int currentMp, bool isDead, HeroIdentity aggroTarget)
        {
            ApplyVitals(currentHp, currentMp, true, isDead);
            if (isDead)
                return;

            ApplyAggroTarget(aggroTarget);
        }

        private void SendCurrentStateToObserver(PlayerID player)
        {
            EnemyStatus status = GetEnemyStatus();
            if (status == null)
                return;

            int currentHp = status.status.hp;
            int currentMp = status.status.mp;
            bool isDead = IsDeadState(currentHp);
            // A dead enemy or an invalid hero is sent as no target.
            HeroIdentity aggroTarget = isDead || !IsAggroTargetValid() ? null : _aggroTarget;
            RpcSyncStateSnapshot(player, currentHp, currentMp, isDead, aggroTarget);
        }

        /// <summary>
        /// With no EnemyStatus the hp and mp values are discarded, but death is still applied to
        /// the controller.
        /// </summary>
        private void ApplyVitals(int currentHp, int currentMp, bool notifyUi, bool isDead)
        {
            EnemyStatus status = GetEnemyStatus();
            if (status == null)
            {
                if (isDead)
                    ApplyDeathState();
                return;
            }

            status.status.hp = currentHp;
            status.status.mp = currentMp;

            if (isDead)
                ApplyDeathState();

            if (notifyUi)
                GameManager.I?.E?.OnDamageEnemy(status);
        }

        /// <summary>
        /// Clears the target, stops chasing and disables colliders on every peer; the death visuals
        /// and fade run only off the server.
        /// </summary>
        private void ApplyDeathState()
        {
            CacheEnemyController();
            if (_enemyController == null)
                return;

            _aggroTarget = null;
            _enemyController.LockTarget(null);
            _enemyController.chaseTarget = false;
            _enemyController.ctrlAnimState = ControlAnimationState.Death;
            _enemyController.DisableCollidersForDeath();
            if (!isServer)
            {
                _enemyController.NotifyDeathPresentation();
                // The fade delay comes from the animation manager, or 0 when there is none.
                _enemyController.BeginDeathFadePresentation(_animationManager?.GetDeathPresentationDelay() ?? 0f);
            }
        }

        private bool IsAggroTargetValid()
        {
            // The gameObject check uses Unity's destroyed-object test, so a destroyed hero counts
            // as invalid.
            if (_aggroTarget == null || !_aggroTarget.gameObject)
                return false;

            PlayerStatus playerStatus = _aggroTarget.PlayerStatus;
            // The hero also needs calculated stats with hp above 0.
            return playerStatus != null && playerStatus.statusCal != null && playerStatus.statusCal.hp > 0;
        }

        internal bool BlacklistPlayerForLocationInterest(PlayerID player)
        {
            return ApplyLocationInterestBlacklist(player, true);
        }

        internal bool RemoveBlacklistPlayerForLocationInterest(PlayerID player)
        {
            return ApplyLocationInterestBlacklist(player, false);
        }

        /// <summary>
        /// Falls back to this component's own visibility check when no identities were gathered.
        /// </summary>
        internal void EvaluateLocationInterestVisibility(PlayerID player)
        {
            if (_locationInterestNetworkIdentities == null ||
                _locationInterestNetworkIdentities.Length == 0)
            {
                EvaluateVisibility(player);
                return;
            }

            for (int i = 0; i < _locationInterestNetworkIdentities.Length; i++)
            {
                NetworkIdentity networkIdentity = _locationInterestNetworkIdentities[i];
                if (networkIdentity != null)
                    networkIdentity.EvaluateVisibility(player);
            }
        }

        internal bool HasAnyNetworkObserver(PlayerID player)
        {
            // A null array checks this component only; an empty array gives false.
            if (_locationInterestNetworkIdentities == null)
                return IsObserver(player);

            for (int i = 0; i < _locationInterestNetworkIdentities.Length; i++)
            {
                NetworkIdentity networkIdentity = _locationInterestNetworkIdentities[i];
                if (networkIdentity != null && networkIdentity.IsObserver(player))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Gives the first gathered identity, or this component when the array is empty or that
        /// entry is null.
        /// </summary>
        internal NetworkIdentity GetRootLocationInterestNetworkIdentity()
        {
            if (_locationInterestNetworkIdentities == null || _locationInterestNetworkIdentities.Length == 0)
                return this;
            return _locationInterestNetworkIdentities[0] != null ? _locationInterestNetworkIdentities[0] : this;
        }

        /// <summary>
        /// Returns the number written. Example: buffer length 2 and 3 identities copies the first 2
        /// and returns 2. With no identities, this component goes into slot 0.
        /// </summary>
        internal int CopyLocationInterestNetworkIdentities(NetworkIdentity[] buffer)
        {
            if (buffer == null)
                return 0;
            if (_locationInterestNetworkIdentities == null || _locationInterestNetworkIdentities.Length == 0)
            {
                if (buffer.Length == 0)
                    return 0;
                buffer[0] = this;
                return 1;
            }

            int count = Mathf.Min(buffer.Length, _locationInterestNetworkIdentities.Length);
            for (int i = 0; i < count; i++)
                buffer[i] = _locationInterestNetworkIdentities[i];
            return count;
        }

        /// <summary>
        /// Returns true if any identity's blacklist state changed; null entries are skipped.
        /// </summary>
        private bool ApplyLocationInterestBlacklist(PlayerID player, bool blacklist)
        {
            bool changed = false;
            if (_locationInterestNetworkIdentities == null || _locationInterestNetworkIdentities.Length == 0)
            {
                return blacklist ? BlacklistPlayer(player) : RemoveBlacklistPlayer(player);
            }

            for (int i = 0; i < _locationInterestNetworkIdentities.Length; i++)
            {
                NetworkIdentity networkIdentity = _locationInterestNetworkIdentities[i];
                if (networkIdentity == null)
                    continue;
                changed |= blacklist
                    ? networkIdentity.BlacklistPlayer(player)
                    : networkIdentity.RemoveBlacklistPlayer(player);
            }
            return changed;
        }

        /// <summary>
        /// Any hp of 0 or below counts as dead.
        /// </summary>
        private static bool IsDeadState(int currentHp)
        {
            return currentHp <= 0;
        }

        private void CacheEnemyController()
        {
            if (_enemyController == null)
                _enemyController = GetComponent<EnemyController>();
            if (_animationManager == null)
                _animationManager = GetComponent<AnimationManagerEnemy>();
        }

        /// <summary>
        /// Also stores the found EnemyStatus on the controller so later calls skip the lookup.
        /// </summary>
        private EnemyStatus GetEnemyStatus()
        {
            CacheEnemyController();
            if (_enemyController == null)
                return null;
            if (_enemyController.enemyStatus == null)
                _enemyController.enemyStatus = _enemyController.GetComponent<EnemyStatus>();
            return _enemyController.enemyStatus;
        }

        /// <summary>
        /// Returns false when the scope, its container or the service is missing, with the out
        /// value left null.
        /// </summary>
        private static bool TryResolveLocationInterestService(out LocationInterestService locationInterestService)
        {
            locationInterestService = null;
            return MonoHelper.Scope != null &&
                   MonoHelper.Scope.Container != null &&
                   MonoHelper.Scope.Container.TryResolve(out locationInterestService);
        }

        /// <summary>
        /// Requires a server NetworkManager and an assigned location. A failed registration leaves
        /// the flag false, so a later call can try again.
        /// </summary>
        private void TryRegisterLocationInterest()
        {
            if (_isRegisteredWithLocationInterest ||
                !HasAssignedLocation ||
                NetworkManager.main == null ||
                !NetworkManager.main.isServer)
                return;

            if (!TryResolveLocationInterestService(out var locationInterestService))
                return;

            _isRegisteredWithLocationInterest = locationInterestService.RegisterEnemy(CurrentLocation, this);
        }

        /// <summary>
        /// The flag is cleared even when the service cannot be resolved, so the enemy is never
        /// unregistered twice.
        /// </summary>
        private void UnregisterLocationInterest(bool isServerRuntime)
        {
            if (!_isRegisteredWithLocationInterest ||
                !isServerRuntime ||
                !HasAssignedLocation)
                return;

            if (TryResolveLocationInterestService(out var locationInterestService))
                locationInterestService.UnregisterEnemy(CurrentLocation, this);
            _isRegisteredWithLocationInterest = false;
        }

        /// <summary>
        /// Also covers objects destroyed without a despawn. The spawn flag stops a double decrement
        /// after OnDespawned.
        /// </summary>
        void OnDestroy()
        {
            base.OnDestroy();
            UnregisterLocationInterest(NetworkManager.main != null && NetworkManager.main.isServer);
            LiveInstanceCount = Mathf.Max(0, LiveInstanceCount - 1);
            if (_countedAsSpawned)
            {
                SpawnedInstanceCount = Mathf.Max(0, SpawnedInstanceCount - 1);
                _countedAsSpawned = false;
            }
            SetSimulationCounterState(false);
        }

        /// <summary>
        /// Changes the shared count only when the state flips; the result is clamped at zero.
        /// </summary>
        private void SetSimulationCounterState(bool active)
        {
            if (active == _countedAsSimulationActive)
                return;

            _countedAsSimulationActive = active;
            ServerSimulationActiveCount = Mathf.Max(
                0,
                ServerSimulationActiveCount + (active ? 1 : -1));
        }

        /// <summary>
        /// One pending hero hit: the id from the begin RPC, the two readiness flags, and the result
        /// fields copied in by the resolve RPC.
        /// </summary>
        private struct PendingHeroAutoAttackPresentation
        {
            public int AttackId;
            public HeroIdentity Target;
            public bool VisualImpactReached;
            public bool IsResolved;
            public bool IsCritical;
            public int AttackIndex;
            public bool DidHit;
            public int Damage;
            public bool DidFlinch;
            public bool Died;
            public string EnemyName;
        }
    }
}
