/*
 * Runs the server side of a hero's support skills and action-bar consumables, and carries the
 * results back to clients. Clients ask through owner-only ServerRpcs that name a skill by ID. The
 * server finds the skill, checks HP, MP, target masks, PvP and bottle rank, and then applies the
 * effect through ServerBuffService. Whenever this hero's effects change, the server sends a full
 * buff snapshot to the owner of the hero that was changed and a visual snapshot to the other
 * observers. An escape-scroll cast is a timed server task held in _escapeCast, and ClearEscapeCast
 * cancels it when the hero takes damage or despawns.
 */
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using PurrNet;
using Player.Controller.PlayerSkill;
using Game.Locations;
using Game.Skill;
using Game.Skill.Enum;
using Game.Slot.Enum;
using Game.Slot;
using Game.StatusEffects;
using UnityEngine;
using LocationsType = Game.Locations.LocationsType;

namespace Server
{
    /// <summary>
    /// The required components are also looked up lazily by CacheComponents, because serialized
    /// references may be empty when a method runs before Awake.
    /// </summary>
    [RequireComponent(typeof(Player.Controller.HeroController.HeroController))]
    [RequireComponent(typeof(HeroIdentity))]
    [RequireComponent(typeof(Player.Controller.PlayerSkill.PlayerSkill))]
    [RequireComponent(typeof(PlayerStatus))]
    public sealed class HeroSkillEffectNetwork : NetworkBehaviour
    {
        [SerializeField] private Player.Controller.HeroController.HeroController _heroController;
        [SerializeField] private HeroIdentity _heroIdentity;
        [SerializeField] private Player.Controller.PlayerSkill.PlayerSkill _playerSkill;
        [SerializeField] private PlayerStatus _playerStatus;
        /// <summary>
        /// This is not a required component; when it is absent, every bottle consumption fails with
        /// "game_manager_missing".
        /// </summary>
        [SerializeField] private Game.GameManager _gameManager;
        /// <summary>
        /// Holds the exact controller that OnSpawned subscribed to, so OnDespawned unsubscribes
        /// from that same instance even if PlayerStatus later exposes a different controller.
        /// </summary>
        private StatusEffectController _observedStatusEffects;

        /// <summary>
        /// Non-null only while a server escape cast is pending. A second escape scroll is refused
        /// while it is set, and escape-scroll cast FX requests are accepted only while it is set.
        /// </summary>
        private CancellationTokenSource _escapeCast;
        /// <summary>
        /// Used on observers only: it is the escape-scroll cast effect spawned by
        /// PlaySupportCastFxObserversRpc, which FinishEscapeCastObserversRpc or OnDespawned
        /// destroys.
        /// </summary>
        private GameObject _escapeCastFx;
        /// <summary>
        /// These are cooldown deadlines in unscaled seconds. A value of 0 means the bottle is ready
        /// now, and OnDespawned resets both to 0.
        /// </summary>
        private double _antidoteReadyAt;
        private double _bandageReadyAt;

        /// <summary>
        /// Waits castSeconds of scaled time, then moves the hero to destination only if the hero is
        /// still alive and still in the location where the cast started. Cancelling the token ends
        /// the task silently and skips the move.
        /// </summary>
        private async UniTask CompleteEscapeCastAsync(
            PlayerID player,
            LocationsType location,
            Vector3 destination,
            float castSeconds,
            CancellationToken token)
        {
            try
            {
                // The deadline is an absolute time, so each retry of the loop waits only for the
                // remainder. For example, if a 3 s cast started at t=10 and the delay ends at
                // 12.98, the loop waits another 0.02 s.
                double completionTime = Time.timeAsDouble + castSeconds;
                while (Time.timeAsDouble < completionTime)
                {
                    // DeltaTime delays follow the time scale, the same clock as Time.timeAsDouble.
                    // The loop guards against a delay that ends just short of the deadline.
                    await UniTask.Delay(
                        System.TimeSpan.FromSeconds(completionTime - Time.timeAsDouble),
                        DelayType.DeltaTime,
                        PlayerLoopTiming.Update,
                        token);
                }
                // The object may have despawned, changed owner or lost its player during the wait.
                // In any of those cases nothing is moved and no RPC is sent.
                if (isServer && isSpawned &&
                    owner == player &&
                    NetworkManager.main?.playerModule?.IsPlayerConnected(player) == true)
                {
                    // HP and location are read again at completion time. If the hero died or
                    // changed location mid-cast, the cast is reported as not completed, so
                    // observers still tear down the effect.
                    bool completed = _playerStatus.statusCal.hp > 0 &&
                                     _playerStatus.PlayerStatusProgress.currentLocation == location;
                    // The server moves the hero itself here. The RPC below moves the hero only on
                    // non-server peers, so a host is not moved twice.
                    if (completed)
                        _heroIdentity.ApplyEscapeScrollPosition(destination, location);
                    FinishEscapeCastObserversRpc(completed, destination, location);
                }
            }
            catch (System.OperationCanceledException) when (token.IsCancellationRequested)
            {
            }
            finally
            {
                // A cancelled token means ClearEscapeCast has already run and released the source.
                // Only a cast that ran to the end, or that threw, clears the source here.
                if (!token.IsCancellationRequested)
                    ClearEscapeCast();
            }
        }


        /// <summary>
        /// The damage path calls this. It does nothing when no cast is active; otherwise it cancels
        /// the cast and tells every peer the cast failed. Destination and location are ignored when
        /// completed is false.
        /// </summary>
        internal void InterruptEscapeCastOnDamage()
        {
            if (_escapeCast == null)
                return;
            ClearEscapeCast();
            FinishEscapeCastObserversRpc(false, default, LocationsType.TalkingIsland);
        }

        /// <summary>
        /// The field is set to null before Cancel runs, so the cancelled task's finally block and
        /// any code it triggers see that no cast is active. The source is then disposed, and only
        /// here.
        /// </summary>
        internal void ClearEscapeCast()
        {
            var source = _escapeCast;
            if (source == null)
                return;
            _escapeCast = null;
            source.Cancel();
            source.Dispose();
        }

        /// <summary>
        /// This RPC runs on the server as well (runLocally), which removes any local cast effect
        /// there too.
        /// </summary>
        [ObserversRpc(runLocally: true)]
        private void FinishEscapeCastObserversRpc(
            bool completed,
            Vector3 destination,
            LocationsType location)
        {
            if (_escapeCastFx != null)
                UnityProxy.Destroy(_escapeCastFx);
            // Only non-server peers apply the move here, because CompleteEscapeCastAsync already
            // moved the hero on the server before sending this RPC.
            if (completed && !isServer)
                _heroIdentity.ApplyEscapeScrollPosition(destination, location);

            // Only the owning client runs the UI and presentation steps below. On every peer, the
            // effect is removed and the position is updated above.
            if (!isOwner)
                return;
            _heroController.InterruptEscapeScrollPresentation();
            if (completed)
                _playerSkill.ShowEscapeScrollArrival();
        }

        /// <summary>
        /// This is the final step of every bottle path. The skill ID doubles as the BottleType
        /// value, and GameManager takes the item away. The out reason names the check that failed,
        /// or is "approved_consumed".
        /// </summary>
        private bool TryConsumeBottleItem(PlayerID player, int itemId, int skillId, out string reason)
        {
            CacheComponents();
            if (_gameManager == null)
            {
                reason = "game_manager_missing";
                return false;
            }

            // Skill IDs that are not BottleType members are rejected before any inventory call, so
            // the cast on the next line only ever sees defined values.
            if (!System.Enum.IsDefined(typeof(BottleType), skillId))
            {
                reason = $"invalid_bottle_skill skillId={skillId}";
                return false;
            }

            var bottleType = (BottleType)skillId;
            if (!_gameManager.TryConsumeValidatedBottleOnServer(player, itemId, bottleType))
            {
                reason = $"consume_failed itemId={itemId} bottleType={bottleType}";
                return false;
            }

            reason = "approved_consumed";
            return true;
        }

        /// <summary>
        /// Server side of a consumable used from the action bar. A cleansing bottle is checked
        /// against its own cooldown, used up and removes its effect at once. Any other bottle is
        /// checked and used up here, and its effect lands when the owner's cast completes and asks
        /// for it; an escape scroll also starts the server cast that moves the hero to the
        /// location's respawn point. The reason names the step that decided.
        /// </summary>
        public bool TryProcessAuthoritativeActionBarConsumable(PlayerID player, int itemId, int potionType, out string reason)
        {
            // Both concrete branches below depend on components that may not be assigned yet.
            CacheComponents();
            var bottleType = (BottleType)potionType;
            // A bottle with a cleansed effect ID takes its own path. That path skips
            // TryValidateBottleUse and uses the per-bottle cooldown instead.
            string cleansedEffectId = bottleType.GetCleansedEffectId();
            if (cleansedEffectId != null)
                return TryProcessCleanseBottle(player, itemId, bottleType, cleansedEffectId, out reason);

            // An escape scroll is refused before validation while a cast is already pending, so it
            // cannot consume a second scroll.
            bool isEscapeScroll = Player.Controller.PlayerSkill.PlayerSkill.IsEscapeScroll(potionType);
            if (isEscapeScroll && _escapeCast != null)
            {
                reason = "escape_cast_active";
                return false;
            }

            if (!TryValidateBottleUse(potionType, out reason))
                return false;

            // For ordinary bottles, validation is followed directly by consumption; the effect
            // itself is requested later through the support RPCs.
            if (!isEscapeScroll)
                return TryConsumeBottleItem(player, itemId, potionType, out reason);

            // The cast keeps the location it started in; CompleteEscapeCastAsync only moves a hero
            // still alive and still in that location.
            LocationsType location = _playerStatus.PlayerStatusProgress.currentLocation;
            // The respawn point is looked up before the item is consumed, so a location without
            // one fails without costing the scroll.
            Transform respawnPoint = HeroIdentity.GetRespawnPoint(location);
            if (respawnPoint == null)
            {
                reason = $"escape_destination_missing location={location}";
                return false;
            }

            // This provides the skill whose castTime sets the server wait below. Validation above
            // has already found the same ID through the same lookup.
            TryFindAnySupportSkillById(_playerSkill, potionType, out var skill, out _);
            if (!TryConsumeBottleItem(player, itemId, potionType, out reason))
                return false;

            // The source is stored before the task starts, so the escape_cast_active check and the
            // cast-FX gate see the cast immediately.
            _escapeCast = new CancellationTokenSource();
            CompleteEscapeCastAsync(player, location, respawnPoint.position, skill.castTime, _escapeCast.Token).Forget();
            reason = $"approved_escape_cast location={location}";
            return true;
        }

        /// <summary>
        /// This checks that the hero is alive and that the bottle's cooldown has passed, then
        /// consumes the item, starts the cooldown and removes the cleansed effect. It approves even
        /// when no such effect was present.
        /// </summary>
        private bool TryProcessCleanseBottle(PlayerID player, int itemId, BottleType bottleType, string cleansedEffectId, out string reason)
        {
            if (_playerStatus == null || _heroIdentity == null)
            {
                reason = "dependencies_missing";
                return false;
            }

            if (_playerStatus.statusCal.hp <= 0)
            {
                reason = "hero_dead";
                return false;
            }

            // Unscaled time keeps the cooldown in real seconds whatever the time scale.
            double now = Time.unscaledTimeAsDouble;
            // Antidote has its own deadline, and every other cleansing bottle shares the bandage
            // deadline.
            double readyAt = bottleType == BottleType.Antidote ? _antidoteReadyAt : _bandageReadyAt;
            if (now < readyAt)
            {
                reason = $"cleanse_cooldown bottleType={bottleType}";
                return false;
            }

            if (!TryConsumeBottleItem(player, itemId, (int)bottleType, out reason))
                return false;

            // The cooldown starts only after the item was actually consumed. For example, if a use
            // at now=100 succeeds, the next one is allowed once the time reaches 100 +
            // CLEANSE_COOLDOWN_SECONDS.
            if (bottleType == BottleType.Antidote)
                _antidoteReadyAt = now + BottleTypeExtensions.CLEANSE_COOLDOWN_SECONDS;
            else
                _bandageReadyAt = now + BottleTypeExtensions.CLEANSE_COOLDOWN_SECONDS;

            // The owner receives a fresh snapshot only when an effect was actually removed.
            // Nothing is sent when there was nothing to cleanse.
            bool removed = _playerStatus.StatusEffectController != null &&
                           _playerStatus.StatusEffectController.RemoveEffect(cleansedEffectId);
            if (removed)
                SendBuffSnapshotToOwner(_heroIdentity);

            reason = $"approved_cleanse effectId={cleansedEffectId} removed={removed}";
            return true;
        }

        /// <summary>
        /// This is the server handler for OnEffectsChanged. It broadcasts a visual-only snapshot of
        /// this hero's effects to observers, which ignore it on the server and on the owner.
        /// </summary>
        private void SyncStatusEffectVisuals()
        {
            if (!isServer || !isSpawned)
                return;

            SyncStatusEffectVisualsObserversRpc(ServerBuffService.BuildVisualSnapshot(_observedStatusEffects));
        }

        [ObserversRpc]
        private void SyncStatusEffectVisualsObserversRpc(StatusEffectProgress[] snapshot)
        {
            ApplyStatusEffectVisuals(snapshot);
        }

        /// <summary>
        /// This version is sent to one observer that just joined. It applies the snapshot with
        /// presentation suppressed, so effects that started earlier do not replay their start
        /// presentation.
        /// </summary>
        [TargetRpc]
        private void SyncStatusEffectVisualsTargetRpc(PlayerID target, StatusEffectProgress[] snapshot)
        {
            ApplyStatusEffectVisuals(snapshot, suppressPresentation: true);
        }

        /// <summary>
        /// The server holds the real effects, and the owner gets full snapshots through
        /// ApplyBuffSnapshotTargetRpc. Only remote observers replace their presentation-only copy.
        /// </summary>
        private void ApplyStatusEffectVisuals(StatusEffectProgress[] snapshot, bool suppressPresentation = false)
        {
            if (isServer || isOwner)
                return;

            _playerStatus?.StatusEffectController?
                .ReplacePresentationSnapshot(snapshot, suppressPresentation);
        }

        protected override void OnSpawned()
        {
            base.OnSpawned();
            CacheComponents();

            // Only the server watches effect changes. Clients receive them through the RPCs above.
            if (!isServer || _playerStatus == null)
                return;

            _observedStatusEffects = _playerStatus.StatusEffectController;
            if (_observedStatusEffects != null)
                _observedStatusEffects.OnEffectsChanged += SyncStatusEffectVisuals;
        }

        protected override void OnDespawned()
        {
            if (_observedStatusEffects != null)
                _observedStatusEffects.OnEffectsChanged -= SyncStatusEffectVisuals;
            _observedStatusEffects = null;
            // Cooldowns, a pending cast and its effect do not outlive the spawn, so a later spawn
            // starts clean.
            _antidoteReadyAt = 0;
            _bandageReadyAt = 0;
            ClearEscapeCast();
            if (_escapeCastFx != null)
                UnityProxy.Destroy(_escapeCastFx);

            // Remote observers drop the presentation effects they copied from snapshots. The
            // server and owner keep theirs because they do not hold copies.
            if (!isServer && !isOwner)
                _playerStatus?.StatusEffectController?.ClearPresentationEffects();

            base.OnDespawned();
        }

        /// <summary>
        /// This sends a late-joining peer the current effect state. The owner gets the full buff
        /// snapshot and any other observer gets the visual snapshot, both with presentation
        /// suppressed.
        /// </summary>
        protected override void OnObserverAdded(PlayerID player)
        {
            base.OnObserverAdded(player);
            if (!isServer)
                return;

            if (owner.HasValue && owner.Value == player)
            {
                SendBuffSnapshotTo(player);
                return;
            }

            SyncStatusEffectVisualsTargetRpc(player, ServerBuffService.BuildVisualSnapshot(_playerStatus?.StatusEffectController));
        }

        private void Awake()
        {
            CacheComponents();
        }

        /// <summary>
        /// This returns true once the request has been issued, not once the effect has landed. A
        /// host applies it at once, while a client sends the skill ID so the server can find the
        /// skill in its own list.
        /// </summary>
        public bool RequestSupportStatusEffect(
            int supportSkillIndex,
            EnemyIdentity enemyTarget = null,
            HeroIdentity heroTarget = null,
            bool ownerAlreadyApplied = false,
            StatusEffectTargetType heroTargetType = StatusEffectTargetType.Ally)
        {
            // The local check rejects an index out of range, an empty slot, or a skill that is not
            // a status effect, before anything is sent.
            if (!TryGetSupportSkill(supportSkillIndex, SupportActionType.StatusEffect, out _))
                return false;

            if (isServer)
            {
                ApplyRequestedStatusEffect(
                    _playerSkill.activeSkillSupport[supportSkillIndex],
                    supportSkillIndex,
                    enemyTarget,
                    heroTarget,
                    ownerAlreadyApplied,
                    heroTargetType,
                    _playerSkill.HasForcedSupportAttackIntent);
                return true;
            }

            RequestSupportStatusEffectServerRpc(
                _playerSkill.activeSkillSupport[supportSkillIndex].skillID,
                enemyTarget,
                heroTarget,
                ownerAlreadyApplied,
                heroTargetType,
                _playerSkill.HasForcedSupportAttackIntent);
            return true;
        }

        /// <summary>
        /// This works like RequestSupportStatusEffect but for instant-heal skills, and it carries
        /// no target type or forced-attack flag.
        /// </summary>
        public bool RequestSupportInstantEffect(
            int supportSkillIndex,
            EnemyIdentity enemyTarget = null,
            HeroIdentity heroTarget = null,
            bool ownerAlreadyApplied = false)
        {
            if (!TryGetSupportSkill(supportSkillIndex, SupportActionType.InstantHeal, out _))
                return false;

            if (isServer)
            {
                ApplyRequestedInstantSupport(
                    _playerSkill.activeSkillSupport[supportSkillIndex],
                    supportSkillIndex,
                    enemyTarget,
                    heroTarget,
                    ownerAlreadyApplied);
                return true;
            }

            RequestSupportInstantEffectServerRpc(
                _playerSkill.activeSkillSupport[supportSkillIndex].skillID,
                enemyTarget,
                heroTarget,
                ownerAlreadyApplied);
            return true;
        }

        /// <summary>
        /// Spends MP and plays the cast effect for a support skill. Unlike the other requests, a
        /// client sends the slot index rather than the skill ID.
        /// </summary>
        public bool RequestSupportCastEffect(int supportSkillIndex)
        {
            if (!TryGetSupportSkill(supportSkillIndex, out _))
                return false;

            if (!isServer)
            {
                RequestSupportCastEffectServerRpc(supportSkillIndex);
                return true;
            }

            // An escape scroll's cast effect is accepted only while a server escape cast is
            // pending, which means after the action-bar consumable has started it.
            if (Player.Controller.PlayerSkill.PlayerSkill.IsEscapeScroll(_playerSkill.activeSkillSupport[supportSkillIndex].skillID) && _escapeCast == null)
                return false;
            if (!TrySpendMpForSupportSkill(_playerSkill.activeSkillSupport[supportSkillIndex]))
                return false;
            if (_playerSkill.activeSkillSupport[supportSkillIndex].castFX != null)
                PlaySupportCastFxObserversRpc(_playerSkill.activeSkillSupport[supportSkillIndex].skillID);
            return true;
        }

        /// <summary>
        /// The server checks who sent the request, then finds the skill by ID in its own list. It
        /// does not use the client's index.
        /// </summary>
        [ServerRpc]
        private void RequestSupportStatusEffectServerRpc(
            int supportSkillId,
            EnemyIdentity enemyTarget,
            HeroIdentity heroTarget,
            bool ownerAlreadyApplied,
            StatusEffectTargetType heroTargetType,
            bool forceAttack,
            RPCInfo info = default)
        {
            if (!CanAcceptOwnerRpc(info, nameof(RequestSupportStatusEffectServerRpc), supportSkillId))
                return;

            // This fails when the ID is not in the active support list or has a different action
            // type. A skill found only through the data tables has index -1 and is also rejected.
            if (!TryGetSupportSkillById(supportSkillId, SupportActionType.StatusEffect, out var skill, out var supportSkillIndex))
                return;

            ApplyRequestedStatusEffect(
                skill,
                supportSkillIndex,
                enemyTarget,
                heroTarget,
                ownerAlreadyApplied,
                heroTargetType,
                forceAttack);
        }

        [ServerRpc]
        private void RequestSupportInstantEffectServerRpc(
            int supportSkillId,
            EnemyIdentity enemyTarget,
            HeroIdentity heroTarget,
            bool ownerAlreadyApplied,
            RPCInfo info = default)
        {
            if (!CanAcceptOwnerRpc(info, nameof(RequestSupportInstantEffectServerRpc), supportSkillId))
                return;

            if (!TryGetSupportSkillById(supportSkillId, SupportActionType.InstantHeal, out var skill, out var supportSkillIndex))
                return;

            ApplyRequestedInstantSupport(skill, supportSkillIndex, enemyTarget, heroTarget, ownerAlreadyApplied);
        }

        [ServerRpc]
        private void RequestSupportCastEffectServerRpc(int supportSkillIndex, RPCInfo info = default)
        {
            if (!CanAcceptOwnerRpc(info, nameof(RequestSupportCastEffectServerRpc), supportSkillIndex))
                return;

            if (!TryGetSupportSkill(supportSkillIndex, out var skill))
                return;

            // The server also checks that the hero's current equipment allows the skill before any
            // MP is spent.
            if (_playerSkill != null && !_playerSkill.CanUseSkillWithCurrentEquipment(skill))
                return;
            if (Player.Controller.PlayerSkill.PlayerSkill.IsEscapeScroll(skill.skillID) && _escapeCast == null)
                return;
            if (!TrySpendMpForSupportSkill(skill))
                return;
            if (skill.castFX != null)
                PlaySupportCastFxObserversRpc(skill.skillID);
        }

        /// <summary>
        /// A negative mpUse is treated as free. For example, with 30 MP and a cost of 12, MP
        /// becomes 18 and the vitals are synced. With 10 MP and a cost of 12, it returns false and
        /// nothing changes.
        /// </summary>
        private bool TrySpendMpForSupportSkill(ActiveSkillSupport skill)
        {
            CacheComponents();
            if (_playerStatus == null || skill == null)
                return false;

            int mpCost = Mathf.Max(0, skill.mpUse);
            if (_playerStatus.statusCal.mp < mpCost)
                return false;

            _playerStatus.statusCal.mp -= mpCost;
            _playerStatus.RegisterCombatResourceUse();
            _heroIdentity?.SyncVitals(_playerStatus.statusCal.hp, _playerStatus.statusCal.mp);
            return true;
        }

        /// <summary>
        /// Only the connected owner of this hero may invoke its ServerRpcs. A hero with no owner
        /// rejects every request.
        /// </summary>
        private bool CanAcceptOwnerRpc(RPCInfo info, string rpcName, int requestId)
        {
            return owner.HasValue && owner.Value == info.sender;
        }

        /// <summary>
        /// The owning client plays its own cast effect locally, so it is skipped here to avoid a
        /// second copy.
        /// </summary>
        [ObserversRpc]
        private void PlaySupportCastFxObserversRpc(int supportSkillId)
        {
            if (isOwner)
                return;

            CacheComponents();
            // Observers resolve the skill from the data tables, since their copy of the source's
            // active list may not hold it.
            if (!TryResolveSupportPresentationSkill(_playerSkill, supportSkillId, out var skill))
                return;

            GameObject escapeCastFx = _playerSkill.PlayNetworkedSupportCastEffect(skill);
            // Only the escape-scroll effect is kept, replacing any earlier one, so the finish RPC
            // or a despawn can destroy it. Other cast effects are left to themselves.
            if (Player.Controller.PlayerSkill.PlayerSkill.IsEscapeScroll(skill.skillID))
            {
                if (_escapeCastFx != null)
                    UnityProxy.Destroy(_escapeCastFx);
                _escapeCastFx = escapeCastFx;
            }
        }

        /// <summary>
        /// The owner of targetHeroIdentity receives that hero's full buff state. The server skips
        /// this because it already holds the authoritative effects.
        /// </summary>
        [TargetRpc]
        private void ApplyBuffSnapshotTargetRpc(PlayerID target, HeroIdentity targetHeroIdentity, StatusEffectProgress[] snapshot, bool suppressPresentation)
        {
            if (isServer || targetHeroIdentity == null)
                return;

            ServerBuffService.ApplySnapshotToPresentation(targetHeroIdentity.PlayerStatus, snapshot, suppressPresentation);
            Game.GameManager.I?.E?.OnChangeBuffItem();
        }

        /// <summary>
        /// This replays an instant support on the target owner's client, using the source hero's
        /// copy of the skill, so the owner's local state matches what the server applied.
        /// </summary>
        [TargetRpc]
        private void ApplyHeroInstantSupportTargetRpc(PlayerID target, HeroIdentity sourceHeroIdentity, HeroIdentity targetHeroIdentity, int supportSkillId)
        {
            if (isServer || sourceHeroIdentity == null || targetHeroIdentity == null)
                return;

            var playerSkill = sourceHeroIdentity.PlayerSkill;
            if (!TryFindSupportSkillById(playerSkill, supportSkillId, SupportActionType.InstantHeal, out var skill, out _))
                return;

            playerSkill.ApplyInstantSupportToHero(targetHeroIdentity, skill, false, false);
        }

        /// <summary>
        /// This runs on every peer, the host included (runLocally), and spawns the buff effect on
        /// the target's status anchor. An enemy target takes precedence over a hero target.
        /// </summary>
        [ObserversRpc(runLocally: true)]
        private void PlayInstantSupportBuffFxObserversRpc(
            HeroIdentity sourceHeroIdentity,
            EnemyIdentity enemyTarget,
            HeroIdentity heroTarget,
            int supportSkillId,
            bool skipSourceOwner)
        {
            if (sourceHeroIdentity == null)
                return;

            // When the source's owner already applied the support to itself locally, that client
            // skips the effect so it does not show twice.
            if (skipSourceOwner && isOwner)
                return;

            var playerSkill = sourceHeroIdentity.PlayerSkill;
            if (!TryResolveSupportPresentationSkill(playerSkill, supportSkillId, out var skill) ||
                skill.supportActionType != SupportActionType.InstantHeal ||
                skill.buffFX == null)
            {
                return;
            }

            if (enemyTarget != null)
            {
                var enemyStatus = enemyTarget.EnemyStatus;
                if (enemyStatus != null)
                    playerSkill.SpawnSupportBuffFx(skill, enemyStatus.StatusEffectAnchor);
                return;
            }

            if (heroTarget != null)
            {
                var heroStatus = heroTarget.PlayerStatus;
                if (heroStatus != null)
                    playerSkill.SpawnSupportBuffFx(skill, heroStatus.StatusEffectAnchor);
            }
        }


        /// <summary>
        /// This is the server-side check and apply for status-effect support. The steps are:
        /// equipment, then PvP permission for harmful effects on another hero, then the target
        /// mask. An enemy target wins over a hero target, and with no target the effect goes to
        /// this hero.
        /// </summary>
        private void ApplyRequestedStatusEffect(
            ActiveSkillSupport skill,
            int supportSkillIndex,
            EnemyIdentity enemyTarget,
            HeroIdentity heroTarget,
            bool ownerAlreadyApplied,
            StatusEffectTargetType heroTargetType,
            bool forceAttack)
        {
            CacheComponents();
            if (_playerSkill == null || _playerStatus == null || skill == null)
                return;
            if (skill.supportActionType != SupportActionType.StatusEffect)
                return;
            if (!_playerSkill.CanUseSkillWithCurrentEquipment(skill))
                return;
            // Harmful effects on another hero need PvP permission, and forceAttack can widen that
            // permission. The caster targeting itself, or a helpful effect on another hero, skips
            // this check.
            if (heroTarget != null && heroTarget != _heroIdentity && IsHarmfulEffect(skill.effectType) &&
                !PlayerPvpRules.CanAttack(heroTarget.PvpDisposition, forceAttack))
                return;

            var targetMask = ResolveTargetMask(skill);
            if (enemyTarget != null)
            {
                if (!IsTargetAllowed(targetMask, StatusEffectTargetMask.Enemy))
                    return;

                ApplyEffectToEnemy(enemyTarget, skill, supportSkillIndex);
                return;
            }

            if (heroTarget != null)
            {
                StatusEffectTargetMask requiredMask;
                // The caster may target itself only with type Self. Any other type aimed at its
                // own identity is dropped.
                if (heroTarget == _heroIdentity)
                {
                    if (heroTargetType != StatusEffectTargetType.Self)
                        return;
                    requiredMask = StatusEffectTargetMask.Self;
                }
                else if (heroTargetType == StatusEffectTargetType.Enemy)
                {
                    // A hero treated as an enemy may only receive Debuff or DamageOverTime
                    // effects.
                    if (!IsHarmfulEffect(skill.effectType))
                        return;
                    requiredMask = StatusEffectTargetMask.Enemy;
                }
                else if (heroTargetType == StatusEffectTargetType.Ally)
                {
                    requiredMask = StatusEffectTargetMask.Ally;
                }
                else
                {
                    return;
                }

                if (!IsTargetAllowed(targetMask, requiredMask))
                    return;
                // Both the caster and the target must be alive.
                if (!CanApplyEffectToHero(heroTarget))
                    return;

                ApplyEffectToHero(heroTarget, skill, supportSkillIndex, false, heroTargetType);
                return;
            }

            if (!IsTargetAllowed(targetMask, StatusEffectTargetMask.Self))
                return;

            ApplyEffectToHero(
                _heroIdentity,
                skill,
                supportSkillIndex,
                ownerAlreadyApplied,
                StatusEffectTargetType.Self);
        }

        /// <summary>
        /// This is the server-side check and apply for instant-heal support. The order of checks
        /// matches ApplyRequestedStatusEffect, but there is no PvP gate, and a hero target needs
        /// Self when it is the caster and Ally otherwise.
        /// </summary>
        private void ApplyRequestedInstantSupport(
            ActiveSkillSupport skill,
            int supportSkillIndex,
            EnemyIdentity enemyTarget,
            HeroIdentity heroTarget,
            bool ownerAlreadyApplied)
        {
            CacheComponents();
            if (_playerSkill == null || _playerStatus == null || skill == null)
                return;
            if (skill.supportActionType != SupportActionType.InstantHeal)
                return;
            if (!_playerSkill.CanUseSkillWithCurrentEquipment(skill))
                return;

            StatusEffectTargetMask targetMask = ResolveTargetMask(skill);

            if (enemyTarget != null)
            {
                if (!IsTargetAllowed(targetMask, StatusEffectTargetMask.Enemy))
                    return;

                ApplyInstantSupportToEnemy(enemyTarget, skill, supportSkillIndex);
                return;
            }

            if (heroTarget != null)
            {
                var requiredMask = heroTarget == _heroIdentity
                    ? StatusEffectTargetMask.Self
                    : StatusEffectTargetMask.Ally;
                if (!IsTargetAllowed(targetMask, requiredMask))
                    return;

                ApplyInstantSupportToHero(heroTarget, skill, supportSkillIndex, ownerAlreadyApplied);
                return;
            }

            if (!IsTargetAllowed(targetMask, StatusEffectTargetMask.Self))
                return;

            ApplyInstantSupportToHero(_heroIdentity, skill, supportSkillIndex, ownerAlreadyApplied);
        }

        /// <summary>
        /// Sets aggro only when the effect actually applied, so a rejected effect leaves the
        /// enemy's target unchanged.
        /// </summary>
        private void ApplyEffectToEnemy(EnemyIdentity enemyTarget, ActiveSkillSupport skill, int supportSkillIndex)
        {
            if (enemyTarget == null || !TryBuildNetworkStatusEffectData(_playerSkill, skill, supportSkillIndex, StatusEffectTargetType.Enemy, out var effectData))
                return;

            var controller = enemyTarget.EnemyStatus?.StatusEffectController;
            if (controller == null)
                return;
            if (!ServerBuffService.TryApplyEffect(enemyTarget.EnemyStatus, effectData, _playerStatus))
                return;

            if (_heroIdentity != null)
                enemyTarget.SetAggroTarget(_heroIdentity);
        }

        /// <summary>
        /// Applies a status effect to a hero. The steps are: build the effect data, settle the
        /// bottle rank, block harmful effects when either hero stands in a peaceful zone, apply,
        /// then sync the target's buffs and vitals to its owner.
        /// </summary>
        private void ApplyEffectToHero(HeroIdentity targetHeroIdentity, ActiveSkillSupport skill, int supportSkillIndex, bool ownerAlreadyApplied, StatusEffectTargetType targetType)
        {
            if (targetHeroIdentity == null || !TryBuildNetworkStatusEffectData(_playerSkill, skill, supportSkillIndex, targetType, out var effectData))
                return;

            var controller = targetHeroIdentity.PlayerStatus?.StatusEffectController;
            if (controller == null)
                return;
            var targetStatus = targetHeroIdentity.PlayerStatus;
            // For bottle skills, this refuses a bottle whose rank is not above an active one in
            // the same group, and removes weaker ones before the new effect goes on.
            if (!PrepareBottleStatusEffect(targetStatus, skill))
                return;

            bool harmfulPvpEffect = targetHeroIdentity != _heroIdentity && IsHarmfulEffect(skill.effectType);
            if (harmfulPvpEffect &&
                (PeacefulZone.Contains(transform.position) ||
                 PeacefulZone.Contains(targetHeroIdentity.transform.position)))
            {
                return;
            }

            // Aggression is registered before the apply attempt, so it counts even if
            // ServerBuffService rejects the effect.
            if (harmfulPvpEffect)
                _heroIdentity?.RegisterPvpAggression(targetHeroIdentity);

            if (!ServerBuffService.TryApplyEffect(targetStatus, effectData, _playerStatus))
                return;
            // Assistance is registered only for a helpful effect that actually applied.
            if (!harmfulPvpEffect)
                _heroIdentity?.RegisterPvpAssistance(targetHeroIdentity);

            SendBuffSnapshotToOwner(targetHeroIdentity);
            targetHeroIdentity.SyncVitals(targetStatus.statusCal.hp, targetStatus.statusCal.mp);
        }

        /// <summary>
        /// This does nothing on clients or when the target hero has no owner. The snapshot is sent
        /// without suppression, so the owner sees the new effect presented.
        /// </summary>
        private void SendBuffSnapshotToOwner(HeroIdentity targetHeroIdentity)
        {
            if (!isServer || targetHeroIdentity?.owner == null)
                return;

            ApplyBuffSnapshotTargetRpc(targetHeroIdentity.owner.Value, targetHeroIdentity, ServerBuffService.BuildSnapshot(targetHeroIdentity.PlayerStatus), false);
        }

        /// <summary>
        /// This sends this hero's own snapshot with presentation suppressed. OnObserverAdded uses
        /// it for an owner who connects late.
        /// </summary>
        private void SendBuffSnapshotTo(PlayerID target)
        {
            CacheComponents();
            if (_heroIdentity == null || _playerStatus == null)
                return;

            ApplyBuffSnapshotTargetRpc(target, _heroIdentity, ServerBuffService.BuildSnapshot(_playerStatus), true);
        }

        private bool CanApplyEffectToHero(HeroIdentity targetHeroIdentity)
        {
            if (targetHeroIdentity == null || _playerStatus == null || _playerStatus.statusCal.hp <= 0)
                return false;

            var targetStatus = targetHeroIdentity.PlayerStatus;
            return targetStatus != null && targetStatus.statusCal.hp > 0;
        }

        /// <summary>
        /// A valid slot index is tried first, and the target type is written over that result. The
        /// skill-based build is the fallback, and also covers index -1 from the lookups by ID.
        /// </summary>
        private static bool TryBuildNetworkStatusEffectData(
            Player.Controller.PlayerSkill.PlayerSkill sourcePlayerSkill,
            ActiveSkillSupport skill,
            int supportSkillIndex,
            StatusEffectTargetType targetType,
            out StatusEffectData effectData)
        {
            effectData = null;
            if (sourcePlayerSkill == null || skill == null)
                return false;

            if (supportSkillIndex >= 0 &&
                sourcePlayerSkill.TryBuildStatusEffectData(supportSkillIndex, out effectData) &&
                effectData != null)
            {
                effectData.targetType = targetType;
                return true;
            }

            return sourcePlayerSkill.TryBuildStatusEffectData(skill, targetType, out effectData) &&
                   effectData != null;
        }

        /// <summary>
        /// Only Debuff and DamageOverTime count as harmful. This decides both the PvP checks and
        /// the Enemy-type gate for heroes.
        /// </summary>
        private static bool IsHarmfulEffect(StatusEffectType effectType)
        {
            return effectType == StatusEffectType.Debuff ||
                   effectType == StatusEffectType.DamageOverTime;
        }

        private void ApplyInstantSupportToEnemy(EnemyIdentity enemyTarget, ActiveSkillSupport skill, int supportSkillIndex)
        {
            if (enemyTarget == null || skill == null)
                return;

            if (_playerSkill.ApplyInstantSupportToEnemy(enemyTarget, skill, false))
                PlayInstantSupportBuffFxObserversRpc(_heroIdentity, enemyTarget, null, skill.skillID, skipSourceOwner: false);
        }

        /// <summary>
        /// Skips a target that already has this skill's marker. It reports EXP and SP supports to
        /// the target's owner, and marks a level-up when the level rose during the apply.
        /// </summary>
        private void ApplyInstantSupportToHero(
            HeroIdentity targetHeroIdentity,
            ActiveSkillSupport skill,
            int supportSkillIndex,
            bool ownerAlreadyApplied)
        {
            if (targetHeroIdentity == null || skill == null)
                return;

            if (_playerSkill.HasInstantSupportStatusMarker(targetHeroIdentity, skill))
                return;

            var targetStatus = targetHeroIdentity.PlayerStatus;
            // With no PlayerStatus the old level is 0, but the progression sync below is skipped
            // anyway.
            int oldLevel = targetStatus != null ? targetStatus.status.lv : 0;
            if (!_playerSkill.ApplyInstantSupportToHero(targetHeroIdentity, skill, false, false))
                return;
            if (skill.addAttribute == AddAttribute.exp || skill.addAttribute == AddAttribute.sp)
            {
                if (targetStatus != null)
                {
                    bool leveledUp = targetStatus.status.lv > oldLevel;
                    targetHeroIdentity.SyncInstantSupportProgressionToOwner(
                        skill.skillID,
                        leveledUp);
                }
            }

            _heroIdentity?.RegisterPvpAssistance(targetHeroIdentity);
            // Only a self-cast that the owner already applied locally suppresses the owner's
            // effect.
            bool skipSourceOwner = ownerAlreadyApplied && targetHeroIdentity == _heroIdentity;
            PlayInstantSupportBuffFxObserversRpc(_heroIdentity, null, targetHeroIdentity, skill.skillID, skipSourceOwner);
            // The target owner's client replays the support unless it has already applied it. A
            // host targeting its own hero is also skipped, because the host applied it directly.
            if (targetHeroIdentity.owner.HasValue &&
                !ownerAlreadyApplied &&
                (targetHeroIdentity != _heroIdentity || !isOwner))
            {
                ApplyHeroInstantSupportTargetRpc(targetHeroIdentity.owner.Value, _heroIdentity, targetHeroIdentity, skill.skillID);
            }

        }

        /// <summary>
        /// This accepts a slot index only if it is in range, the slot is not empty, and the action
        /// type matches exactly.
        /// </summary>
        private bool TryGetSupportSkill(
            int supportSkillIndex,
            SupportActionType requiredActionType,
            out Game.Skill.ActiveSkillSupport skill)
        {
            skill = null;
            CacheComponents();
            if (_playerSkill == null || supportSkillIndex < 0 || supportSkillIndex >= _playerSkill.activeSkillSupport.Count)
                return false;

            skill = _playerSkill.activeSkillSupport[supportSkillIndex];
            if (skill == null)
                return false;

            return skill.supportActionType == requiredActionType;
        }

        /// <summary>
        /// Runs the server checks for a bottle used on the hero itself, and the out reason names
        /// the check that failed. Instant heals are refused while their marker is present. Status
        /// effects are refused when a non-refreshable IgnoreIfExists copy is active or a bottle of
        /// equal or higher rank in the same group is active. Utility skills always pass.
        /// </summary>
        private bool TryValidateBottleUse(int skillId, out string reason)
        {
            CacheComponents();
            if (_playerSkill == null || _playerStatus == null || _heroIdentity == null)
            {
                reason = $"dependencies_missing playerSkill={_playerSkill != null} playerStatus={_playerStatus != null} heroIdentity={_heroIdentity != null}";
                return false;
            }

            if (_playerStatus.statusCal.hp <= 0)
            {
                reason = "hero_dead";
                return false;
            }

            if (!TryFindAnySupportSkillById(_playerSkill, skillId, out var skill, out var supportSkillIndex))
            {
                reason = "skill_not_found";
                return false;
            }

            LogBottleValidationTrace($"BottleValidation inspect skillId={skill.skillID} name={skill.skillName} index={supportSkillIndex} action={skill.supportActionType} attribute={skill.addAttribute} valueType={skill.valueSkillType} addValue={skill.addValue:0.###} hpMp={_playerStatus.statusCal.hp}/{_playerStatus.statusCal.mp} maxHpMp={_playerStatus.hpMax}/{_playerStatus.mpMax}");

            var targetMask = ResolveTargetMask(skill);
            // A skill with no mask resolves to Self, so a bottle fails here only when its explicit
            // mask leaves out Self.
            if (!IsTargetAllowed(targetMask, StatusEffectTargetMask.Self))
            {
                reason = $"self_target_not_allowed targetMask={targetMask}";
                return false;
            }

            switch (skill.supportActionType)
            {
                case SupportActionType.InstantHeal:
                    if (_playerSkill.HasInstantSupportStatusMarker(_heroIdentity, skill))
                    {
                        reason = "instant_marker_active";
                        return false;
                    }

                    reason = $"approved_instant index={supportSkillIndex}";
                    return true;
                case SupportActionType.StatusEffect:
                {
                    if (!TryBuildNetworkStatusEffectData(_playerSkill, skill, supportSkillIndex, StatusEffectTargetType.Self, out var effectData))
                    {
                        reason = $"status_data_failed index={supportSkillIndex} skillId={skill.skillID}";
                        return false;
                    }

                    var targetController = _playerStatus.StatusEffectController;
                    if (targetController == null)
                    {
                        reason = "status_controller_missing";
                        return false;
                    }

                    // A matching active effect blocks the bottle only when the stack mode ignores
                    // duplicates and the duration cannot be refreshed. Any other stack setting
                    // lets the use proceed.
                    if (targetController.TryGetEffect(effectData.RuntimeId, out var activeEffect) &&
                        activeEffect != null &&
                        effectData.stackMode == StatusEffectStackMode.IgnoreIfExists &&
                        !effectData.canRefreshDuration)
                    {
                        reason = "status_effect_active effectId=" + effectData.RuntimeId;
                        return false;
                    }

                    // This only checks the rank here and does not remove anything. Weaker bottles
                    // are removed later, when the effect is applied through
                    // PrepareBottleStatusEffect.
                    if (!CanApplyBottleStatusEffect(targetController, (BottleType)skill.skillID, false))
                    {
                        reason = $"bottle_group_active skillId={skill.skillID}";
                        return false;
                    }

                    reason = $"approved_status index={supportSkillIndex} skillId={skill.skillID}";
                    return true;
                }
                case SupportActionType.Utility:
                    reason = $"approved_utility index={supportSkillIndex}";
                    return true;
                default:
                    reason = $"unsupported_action action={skill.supportActionType}";
                    return false;
            }
        }

        /// <summary>
        /// Writes a trace only when this hero's PlayerStatus has vitals tracing switched on.
        /// </summary>
        private void LogBottleValidationTrace(string reason)
        {
            if (_playerStatus == null || !_playerStatus.TraceVitalsChanges)
                return;

            _playerStatus.LogVitalsTrace($"ServerBottle {reason}");
        }

        /// <summary>
        /// This is the same as the typed overload but accepts any action type, because cast effects
        /// apply to every support skill.
        /// </summary>
        private bool TryGetSupportSkill(int supportSkillIndex, out Game.Skill.ActiveSkillSupport skill)
        {
            skill = null;
            CacheComponents();
            if (_playerSkill == null || supportSkillIndex < 0 || supportSkillIndex >= _playerSkill.activeSkillSupport.Count)
                return false;

            skill = _playerSkill.activeSkillSupport[supportSkillIndex];
            return skill != null;
        }

        /// <summary>
        /// Requires a real slot index. A skill found only through the data-table fallback has index
        /// -1 and is rejected, so ServerRpcs act only on skills in the active support list.
        /// </summary>
        private bool TryGetSupportSkillById(
            int supportSkillId,
            SupportActionType requiredActionType,
            out Game.Skill.ActiveSkillSupport skill,
            out int supportSkillIndex)
        {
            CacheComponents();
            if (!TryFindSupportSkillById(_playerSkill, supportSkillId, requiredActionType, out skill, out supportSkillIndex))
                return false;

            return supportSkillIndex >= 0;
        }

        /// <summary>
        /// Looks the skill up by ID in the player skill data, then in the item skill data, without
        /// touching the active list. IDs of 0 or below never resolve.
        /// </summary>
        private static bool TryResolveSupportPresentationSkill(
            Player.Controller.PlayerSkill.PlayerSkill sourcePlayerSkill,
            int skillId,
            out Game.Skill.ActiveSkillSupport skill)
        {
            skill = null;
            if (sourcePlayerSkill == null || skillId <= 0)
                return false;

            skill = sourcePlayerSkill.PlayerSkillData?.FindSkill(skillId) as Game.Skill.ActiveSkillSupport;
            skill ??= sourcePlayerSkill.ItemSkillData?.FindSkill(skillId) as Game.Skill.ActiveSkillSupport;
            return skill != null;
        }

        /// <summary>
        /// First looks in the active support list for a matching ID and action type, and returns
        /// its slot. If none is found, it falls back to FindSkill and then the item skill data. A
        /// skill found that way is returned with index -1.
        /// </summary>
        private static bool TryFindSupportSkillById(
            Player.Controller.PlayerSkill.PlayerSkill sourcePlayerSkill,
            int supportSkillId,
            SupportActionType requiredActionType,
            out Game.Skill.ActiveSkillSupport skill,
            out int supportSkillIndex)
        {
            skill = null;
            supportSkillIndex = -1;

            if (sourcePlayerSkill == null || supportSkillId <= 0)
                return false;

            var supportSkills = sourcePlayerSkill.activeSkillSupport;
            if (supportSkills != null)
            {
                for (int i = 0; i < supportSkills.Count; i++)
                {
                    var supportSkill = supportSkills[i];
                    if (supportSkill == null || supportSkill.skillID != supportSkillId)
                        continue;
                    if (supportSkill.supportActionType != requiredActionType)
                        continue;

                    skill = supportSkill;
                    supportSkillIndex = i;
                    return true;
                }
            }

            Game.Skill.Skill foundSkill = sourcePlayerSkill.FindSkill(supportSkillId);
            foundSkill ??= sourcePlayerSkill.ItemSkillData?.FindSkill(supportSkillId);
            var foundSupportSkill = foundSkill as Game.Skill.ActiveSkillSupport;
            if (foundSupportSkill == null || foundSupportSkill.supportActionType != requiredActionType)
                return false;

            skill = foundSupportSkill;
            return true;
        }

        /// <summary>
        /// This is the same search as TryFindSupportSkillById but without the action-type filter.
        /// </summary>
        private static bool TryFindAnySupportSkillById(
            Player.Controller.PlayerSkill.PlayerSkill sourcePlayerSkill,
            int supportSkillId,
            out Game.Skill.ActiveSkillSupport skill,
            out int supportSkillIndex)
        {
            skill = null;
            supportSkillIndex = -1;

            if (sourcePlayerSkill == null || supportSkillId <= 0)
                return false;

            var supportSkills = sourcePlayerSkill.activeSkillSupport;
            if (supportSkills != null)
            {
                for (int i = 0; i < supportSkills.Count; i++)
                {
                    var supportSkill = supportSkills[i];
                    if (supportSkill == null || supportSkill.skillID != supportSkillId)
                        continue;

                    skill = supportSkill;
                    supportSkillIndex = i;
                    return true;
                }
            }

            Game.Skill.Skill foundSkill = sourcePlayerSkill.FindSkill(supportSkillId);
            foundSkill ??= sourcePlayerSkill.ItemSkillData?.FindSkill(supportSkillId);
            var foundSupportSkill = foundSkill as Game.Skill.ActiveSkillSupport;
            if (foundSupportSkill == null)
                return false;

            skill = foundSupportSkill;
            return true;
        }

        /// <summary>
        /// A null skill gives None. A skill with no explicit mask defaults to Self only.
        /// </summary>
        private static StatusEffectTargetMask ResolveTargetMask(ActiveSkillSupport skill)
        {
            if (skill == null)
                return StatusEffectTargetMask.None;

            if (skill.effectTargetMask != StatusEffectTargetMask.None)
                return skill.effectTargetMask;

            return StatusEffectTargetMask.Self;
        }

        /// <summary>
        /// Every bit of the required mask must be set in the source mask. For example, a mask of
        /// Self|Ally allows Ally but refuses Enemy.
        /// </summary>
        private static bool IsTargetAllowed(StatusEffectTargetMask sourceMask, StatusEffectTargetMask requiredMask)
        {
            return (sourceMask & requiredMask) == requiredMask;
        }

        /// <summary>
        /// Fills only the references that are still null, so references assigned in the inspector
        /// are kept. Every lookup is on this GameObject, GameManager included.
        /// </summary>
        private void CacheComponents()
        {
            if (_heroController == null)
                _heroController = GetComponent<Player.Controller.HeroController.HeroController>();
            if (_heroIdentity == null)
                _heroIdentity = GetComponent<HeroIdentity>();
            if (_gameManager == null)
                _gameManager = GetComponent<Game.GameManager>();
            if (_playerSkill == null)
                _playerSkill = GetComponent<Player.Controller.PlayerSkill.PlayerSkill>();
            if (_playerStatus == null)
                _playerStatus = GetComponent<PlayerStatus>();
        }

        /// <summary>
        /// Non-bottle skills, and targets without a status controller, pass without any change. For
        /// a bottle, this runs the rank check and removes weaker bottle effects in the same group.
        /// </summary>
        private static bool PrepareBottleStatusEffect(PlayerStatus targetPlayerStatus, ActiveSkillSupport skill)
        {
            var controller = targetPlayerStatus?.StatusEffectController;
            if (controller == null || skill == null || !IsBottleSupportSkill(skill))
                return true;

            return CanApplyBottleStatusEffect(targetPlayerStatus, controller, (BottleType)skill.skillID, true);
        }

        private static bool CanApplyBottleStatusEffect(
            StatusEffectController controller,
            BottleType bottleType,
            bool removeWeaker)
        {
            return CanApplyBottleStatusEffect(null, controller, bottleType, removeWeaker);
        }

        /// <summary>
        /// Returns false when an active stat-modifier bottle in the same group has an equal or
        /// higher level. For example, with MidHp (group 1, level 2) active, SmallHp and MidHp are
        /// refused, while BigHp passes and MidHp is removed if removeWeaker is true.
        /// </summary>
        private static bool CanApplyBottleStatusEffect(
            PlayerStatus targetPlayerStatus,
            StatusEffectController controller,
            BottleType bottleType,
            bool removeWeaker)
        {
            // IDs that are not ranked bottles, including BottleType.Null, are never blocked by
            // this check.
            if (controller == null || bottleType == BottleType.Null ||
                !TryGetBottleRank(bottleType, out int group, out int level))
            {
                return true;
            }

            List<string> weakerEffectIds = removeWeaker ? new List<string>() : null;
            var activeEffects = controller.ActiveEffects;
            for (int i = 0; i < activeEffects.Count; i++)
            {
                var effect = activeEffects[i];
                // Expired effects, effects that are not stat modifiers, and effects whose source
                // skill is not a ranked bottle in this group are ignored.
                if (effect?.Data == null ||
                    effect.RemainingDuration <= 0f ||
                    !effect.Data.IsStatModifier ||
                    !TryGetBottleRank((BottleType)effect.Data.sourceSkillId, out int activeGroup, out int activeLevel) ||
                    activeGroup != group)
                {
                    continue;
                }

                // This returns before anything is removed, so a refused bottle never strips weaker
                // effects.
                if (activeLevel >= level)
                    return false;

                if (removeWeaker)
                    weakerEffectIds.Add(effect.RuntimeId);
            }

            // Weaker effects are removed only after the whole scan, once no equal or stronger
            // bottle has been found. Their finish log is suppressed first, so that the replacement
            // does not log as an expiry.
            if (weakerEffectIds != null)
            {
                for (int i = 0; i < weakerEffectIds.Count; i++)
                {
                    targetPlayerStatus?.SuppressNextStatusEffectFinishLog(weakerEffectIds[i]);
                    controller.RemoveEffect(weakerEffectIds[i]);
                }
            }

            return true;
        }

        /// <summary>
        /// A bottle skill is one whose ID is a BottleType member and which is not a learned skill.
        /// </summary>
        private static bool IsBottleSupportSkill(ActiveSkillSupport skill)
        {
            return skill != null && !skill.isNeedLearn &&
                   System.Enum.IsDefined(typeof(BottleType), skill.skillID);
        }

        /// <summary>
        /// Maps each bottle type to a group and a strength level from 1 to 3. Bottles compete only
        /// within their group, and anything not listed here has no rank.
        /// </summary>
        private static bool TryGetBottleRank(BottleType bottleType, out int group, out int level)
        {
            group = 0;
            level = 0;

            switch (bottleType)
            {
                case BottleType.SmallHp: case BottleType.MidHp: case BottleType.BigHp:
                    group = 1; level = bottleType == BottleType.SmallHp ? 1 : bottleType == BottleType.MidHp ? 2 : 3; return true;
                case BottleType.SmallMp: case BottleType.MidMp: case BottleType.BigMp:
                    group = 2; level = bottleType == BottleType.SmallMp ? 1 : bottleType == BottleType.MidMp ? 2 : 3; return true;
                case BottleType.MoveSpeedSmall: case BottleType.MoveSpeed: case BottleType.MoveSpeedBig:
                    group = 3; level = bottleType == BottleType.MoveSpeedSmall ? 1 : bottleType == BottleType.MoveSpeed ? 2 : 3; return true;
                case BottleType.EvationSmall: case BottleType.Evation: case BottleType.EvationBig:
                    group = 4; level = bottleType == BottleType.EvationSmall ? 1 : bottleType == BottleType.Evation ? 2 : 3; return true;
                case BottleType.AlacritySmall: case BottleType.Alacrity: case BottleType.AlacrityBig:
                    group = 5; level = bottleType == BottleType.AlacritySmall ? 1 : bottleType == BottleType.Alacrity ? 2 : 3; return true;
                case BottleType.AccuracySmall: case BottleType.Accuracy: case BottleType.AccuracyBig:
                    group = 6; level = bottleType == BottleType.AccuracySmall ? 1 : bottleType == BottleType.Accuracy ? 2 : 3; return true;
                case BottleType.SmallAtkRange: case BottleType.AtkRange:
                    group = 7; level = bottleType == BottleType.SmallAtkRange ? 1 : 2; return true;
                case BottleType.SmallOverExp: case BottleType.OverExp: case BottleType.BigOverExp:
                    group = 8; level = bottleType == BottleType.SmallOverExp ? 1 : bottleType == BottleType.OverExp ? 2 : 3; return true;
                // Both cash-up bottles have level 1, so either one blocks the other while it is
                // active.
                case BottleType.SmallCashUp: case BottleType.CashUp:
                    group = 9; level = 1; return true;
                case BottleType.SmallRewardExp: case BottleType.RewardExp: case BottleType.BigRewardExp:
                    group = 10; level = bottleType == BottleType.SmallRewardExp ? 1 : bottleType == BottleType.RewardExp ? 2 : 3; return true;
                case BottleType.SmallRewardSp: case BottleType.RewardSp: case BottleType.BigRewardSp:
                    group = 11; level = bottleType == BottleType.SmallRewardSp ? 1 : bottleType == BottleType.RewardSp ? 2 : 3; return true;
                default:
                    return false;
            }
        }
    }
}
