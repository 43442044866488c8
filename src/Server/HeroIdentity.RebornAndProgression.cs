/*
 * Runs the server side of a hero's death and respawn, peaceful-zone tracking, PvP kill credit and
 * kill or debug progression rewards, and applies the replicated results on clients. Client intents
 * arrive as ServerRpc calls and are checked against the owner or handed to the server services.
 * Results go back as TargetRpc calls to the owning player or ObserversRpc calls to every peer. The
 * owner's full state snapshot is buffered and retried each frame until the local game managers
 * exist. Per-kind sequence counters, shared by every snapshot path, drop stale or duplicate data.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Assets.Script.Environment;
using NorroVel.Localizations;
using UnityEngine;
using UnityEngine.Scripting;
using Newtonsoft.Json;
using PurrNet;
using PurrNet.Prediction;
using Game;
using Game.Locations;
using Navigation.Scenes.Game;
using UI.Message;

namespace Server
{
    [Preserve]
    public partial class HeroIdentity
    {
        /// <summary>
        /// Revives the hero only while its HP is zero or below and no other revive is running. The
        /// flag is set before the first await, so a second call made during position resolution
        /// returns at once. Incoming respawn damage stays blocked for the whole routine and is
        /// released in the finally block, even when the revive is abandoned.
        /// </summary>
        private async UniTaskVoid ApplyRebornOnServerAsync()
        {
            CacheComponents();
            // Missing components or a living hero make the call a no-op, so repeated death
            // triggers cannot revive twice or revive a hero that is not dead.
            if (_isRebornInProgress || _playerStatus == null || _heroController == null || _playerStatus.statusCal.hp > 0)
            {
                return;
            }

            _isRebornInProgress = true;
            _playerStatus.SetRespawnDamageBlocked(true);
            try
            {
                // These flags make RegisterPvpDamage and RegisterServerDeathStatistic report only
                // once per death, so they must be cleared here before the next death can be
                // credited.
                _lastPvpAttacker = null;
                _pvpDeathReported = false;
                _deathStatisticsReported = false;
                // The location comes from the server-tracked value first, then from saved
                // progress, and TalkingIsland is the last fallback. Saved progress can still hold
                // None, which the next check also maps to TalkingIsland.
                var location = _serverCurrentLocation != LocationsType.None
                    ? _serverCurrentLocation
                    : (_playerStatus.PlayerStatusProgress != null
                        ? _playerStatus.PlayerStatusProgress.currentLocation
                        : LocationsType.TalkingIsland);
                if (location == LocationsType.None)
                {
                    location = LocationsType.TalkingIsland;
                }

                var spawnPosition = await ResolveRespawnPositionAsync(location);
                // Vector3.zero means no respawn point was found. The hero stays dead with HP
                // unchanged, and the finally block still lifts the damage block.
                if (spawnPosition == Vector3.zero)
                {
                    return;
                }
                // Protection is granted before HP is restored, so no hit can land between the
                // revive and the protection window.
                _playerStatus.GrantRespawnDamageProtection(RESPAWN_DAMAGE_PROTECTION_SECONDS);

                // Half of each maximum, rounded down by integer division, e.g. hpMax 101 gives 50
                // HP. HP is clamped to at least 1 so the hero is alive even when hpMax is 1 (1 / 2
                // = 0).
                var restoredHp = Mathf.Max(1, _playerStatus.hpMax / 2);
                var restoredMp = Mathf.Max(0, _playerStatus.mpMax / 2);
                var currentExp = _playerStatus.status.exp;
                // The experience lost on this death is captured here, then reset to zero only
                // after the revive is broadcast.
                var lostExp = _lostExpOnCurrentDeath;
                _playerStatus.statusCal.hp = restoredHp;
                _playerStatus.statusCal.mp = restoredMp;
                _playerStatus.ClearStatusEffectsOnDeath();
                _playerStatus.StartRegen();
                _heroCombatNetwork?.ResetAfterRebornOnServer();

                // The transform is moved first, then the server location is recorded and the
                // status saved, so the save sees the respawn spot and location.
                SetPositionImmediately(spawnPosition);
                SetServerLocation(location, spawnPosition);
                _playerStatus.SettingsStatusSave(true, false);

                // Every peer gets the same position and values the server just applied, so clients
                // snap and refresh without waiting for normal movement sync.
                ApplyRebornObserversRpc(spawnPosition, _playerStatus.status.lv, restoredHp, restoredMp, currentExp, lostExp);
                SyncVitals(restoredHp, restoredMp);
                _lostExpOnCurrentDeath = 0;
            }
            finally
            {
                _playerStatus.SetRespawnDamageBlocked(false);
                _isRebornInProgress = false;
            }
        }

        /// <summary>
        /// The game scene's spawn logic is tried first. When the scene is absent or returns zero,
        /// the fallback is the fixed respawn point for the location, adjusted against the terrain.
        /// Vector3.zero is returned when neither source yields a point.
        /// </summary>
        private async UniTask<Vector3> ResolveRespawnPositionAsync(LocationsType location)
        {
            var normalizedLocation = location == LocationsType.None ? LocationsType.TalkingIsland : location;
            var gameScene = GameScene.Current;
            if (gameScene != null)
            {
                var scenePosition = await gameScene.PrepareServerSpawnPositionAsync(normalizedLocation, Vector3.zero);
                if (scenePosition != Vector3.zero)
                {
                    return scenePosition;
                }
            }

            // Only the locations mapped in GetRespawnPoint have a fallback, so a revive in any
            // other location depends entirely on the scene.
            var respawnPoint = GetRespawnPoint(normalizedLocation);
            if (respawnPoint == null)
            {
                Debug.LogError($"[HeroIdentity] Missing default respawn point for {normalizedLocation}. Reborn is rejected to avoid reviving at death position or moving to another location.");
                return Vector3.zero;
            }

            return TerrainUtils.FixPlayerPosition(respawnPoint.position, respawnPoint.position, 2f);
        }

        /// <summary>
        /// Maps a location to its fixed teleport anchor: TalkingIsland to its village, GludinIsland
        /// to its sea port, GludinDandeon to its own point. Any other value, including None,
        /// returns null, and so does a missing EnviromentManager.
        /// </summary>
        internal static Transform GetRespawnPoint(LocationsType location)
        {
            var enviromentManager = EnviromentManager.Instance;
            if (enviromentManager == null)
            {
                return null;
            }

            switch (location)
            {
                case LocationsType.TalkingIsland:
                    return enviromentManager.TeleportPosition(TeleportType.TalkingIslandVillage);
                case LocationsType.GludinIsland:
                    return enviromentManager.TeleportPosition(TeleportType.GludinIslandSeaPort);
                case LocationsType.GludinDandeon:
                    return enviromentManager.TeleportPosition(TeleportType.GludinDandeonLocation);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Tracks every peaceful zone the hero currently overlaps, so overlapping zones do not
        /// cancel each other. The owner is told only when the set goes from empty to non-empty or
        /// back. Example: enter A (0→1, "entered"), enter B (1→2, silent), leave A (2→1, silent),
        /// leave B (1→0, "left").
        /// </summary>
        internal void SetPeacefulZoneMembership(PeacefulZone zone, bool isInside)
        {
            if (!isServer || zone == null)
            {
                return;
            }

            var wasPeaceful = _peacefulZones.Count > 0;
            if (isInside)
            {
                // A repeated enter for the same zone is ignored, so one zone never counts twice.
                if (!_peacefulZones.Contains(zone))
                {
                    _peacefulZones.Add(zone);
                }
            }
            else if (!_peacefulZones.Remove(zone))
            {
                return;
            }

            var isPeaceful = _peacefulZones.Count > 0;
            // No transition, or no owning player to target, means there is nothing to report.
            if (wasPeaceful == isPeaceful || !owner.HasValue)
            {
                return;
            }

            PeacefulZoneStateTargetRpc(owner.Value, isPeaceful);
        }

        /// <summary>
        /// Runs on the owning client. Leaving the zone resets the attack warning before the
        /// localized enter or leave message is logged, green for entering and yellow for leaving.
        /// </summary>
        [TargetRpc]
        private void PeacefulZoneStateTargetRpc(PlayerID target, bool isInside)
        {
            if (!isOwner)
            {
                return;
            }

            if (!isInside)
            {
                _heroController?.ResetPeacefulZoneAttackWarning();
            }

            var messageKey = isInside
                ? LockitKey.log_mess_peaceful_zone_entered
                : LockitKey.log_mess_peaceful_zone_left;
            var message = LocalizationManager.TranslateKey(messageKey, false);
            GLog.I?.AddPersonalMessages(this, GLogMessageType.System, message,
                isInside ? Color.green : Color.yellow);
        }

        /// <summary>
        /// Remembers the most recent attacker on every hit from another hero. Self-damage and null
        /// attackers are ignored. A kill is credited only when the caller reports death, the HP
        /// really is zero or below, and this death has not been credited yet.
        /// </summary>
        public void RegisterPvpDamage(HeroIdentity attacker, bool died, PlayerPvpDisposition? victimDisposition = null)
        {
            if (!isServer || attacker == null || attacker == this)
            {
                return;
            }

            CacheComponents();
            _lastPvpAttacker = attacker;

            if (!died || _pvpDeathReported || _playerStatus == null || _playerStatus.statusCal.hp > 0)
            {
                return;
            }

            // Marked before the kill is handed out, so further lethal hits in the same death
            // return at the check above.
            _pvpDeathReported = true;
            var killer = _lastPvpAttacker;
            // The victim's disposition passed by the caller wins. Otherwise the disposition at the
            // moment of death is used.
            killer.RegisterPvpKill(victimDisposition ?? PvpDisposition);
            if (killer.owner.HasValue)
            {
                ServerPlayerStateService.Current?.RegisterPlayerKill(killer.owner.Value, killer._serverHeroId);
            }

            if (killer.owner.HasValue)
            {
                // Sent to the killer's player rather than this hero's owner, so the killer's
                // client drops its target lock on the defeated victim.
                ClearKillerTargetLockTargetRpc(killer.owner.Value, killer, this);
            }

            NotifyPvpKillObserversRpc(killer, this);
        }

        /// <summary>
        /// Runs at most once per death, because the flag is cleared only by the revive. The PvP
        /// death drop is applied before the death is recorded with the player state service.
        /// </summary>
        public void RegisterServerDeathStatistic()
        {
            if (!isServer || _deathStatisticsReported || !owner.HasValue)
            {
                return;
            }

            _deathStatisticsReported = true;
            CacheComponents();
            _heroController?.ApplyServerPvpDeathDrop();
            ServerPlayerStateService.Current?.RegisterDeath(owner.Value, _serverHeroId);
        }

        [TargetRpc]
        private void ClearKillerTargetLockTargetRpc(PlayerID target, HeroIdentity killer, HeroIdentity victim)
        {
            // Runs on the killer's client and uses the killer reference it receives, not this
            // hero's own controller.
            killer?.HeroController?.ClearDefeatedPvpTarget(victim);
        }

        /// <summary>
        /// Every peer raises the PvP kill event and logs a public red message naming the killer and
        /// the victim. It does nothing if either reference failed to resolve on that peer.
        /// </summary>
        [ObserversRpc]
        private void NotifyPvpKillObserversRpc(HeroIdentity killer, HeroIdentity victim)
        {
            if (killer == null || victim == null)
            {
                return;
            }

            GameManager.I?.E?.OnPvpPlayerKilled(killer, victim);
            GLog.I?.AddPublicMessages(GLogMessageType.Death,
                LocalizationManager.TranslateKey(LockitKey.log_mess_pvp_kill, false),
                new List<object> { ResolveHeroLogName(killer), ResolveHeroLogName(victim) },
                Color.red);
        }

        /// <summary>
        /// Each peer snaps the hero to the respawn position before the controller applies the
        /// revived level, vitals and experience, so the revive presentation starts at the new spot.
        /// </summary>
        [ObserversRpc]
        private void ApplyRebornObserversRpc(Vector3 position, int playerLevel, int currentHp, int currentMp, int currentExp, int lostExp)
        {
            CacheComponents();
            SetPositionImmediately(position);
            _heroController?.ApplyServerReborn(playerLevel, currentHp, currentMp, currentExp, lostExp, position);
        }

        /// <summary>
        /// Uses the player name when it has visible text, then the GameObject name, and "Unknown"
        /// when the identity is null.
        /// </summary>
        private static string ResolveHeroLogName(HeroIdentity heroIdentity)
        {
            if (!string.IsNullOrWhiteSpace(heroIdentity?.PlayerName))
            {
                return heroIdentity.PlayerName;
            }

            return heroIdentity != null ? heroIdentity.name : "Unknown";
        }

        /// <summary>
        /// Unity's CharacterController can override a direct transform write while it is enabled,
        /// so it is turned off around the move and turned back on only if it was on before.
        /// Clearing interpolation stops the network transform from gliding from the old position.
        /// </summary>
        private void SetPositionImmediately(Vector3 position)
        {
            CacheComponents();
            var wasCharacterControllerEnabled = _characterController != null && _characterController.enabled;
            if (wasCharacterControllerEnabled)
            {
                _characterController.enabled = false;
            }

            transform.position = position;
            _networkTransform?.ClearInterpolation(position, transform.rotation);
            _heroController?.ResetMovementAfterAuthoritativePosition();

            if (wasCharacterControllerEnabled)
            {
                _characterController.enabled = true;
            }
        }
        /// <summary>
        /// Scales the same experience formula used for offline kills by the hero's share of the
        /// reward. Example: a base of 100 with expRate 1.5 gives 150, and a share of 0.5 gives 75.
        /// SP is that value times EnemySpDifficulty, so a difficulty of 0.2 would give 15. Both
        /// values are truncated to int.
        /// </summary>
        public void GrantKillReward(EnemyStatus enemyStatus, float rewardShare = 1f)
        {
            CacheComponents();
            if (_playerStatus == null || enemyStatus == null || !owner.HasValue)
            {
                return;
            }

            // Shares are clamped to the range 0 to 2.25, so negative or oversized shares cannot
            // produce negative or runaway rewards.
            rewardShare = Mathf.Clamp(rewardShare, 0f, 2.25f);
            // The offline formula of PlayerStatus.OnChangeStatusByKillEnemy, scaled by the share.
            var expFinal = (float)Assets.Script.Game.GameHelper.CalculateFinalExp(enemyStatus.ExpGive,
                _playerStatus.status.lv, enemyStatus.LevelEnemy);
            // Only rates above 1 apply, so a rate at or below 1 never reduces the reward.
            if (_playerStatus.statusAdd.expRate > 1f)
                expFinal *= _playerStatus.statusAdd.expRate;
            expFinal *= rewardShare;
            var spFinal = expFinal * Server.Config.ServerBalanceConfigBridge.Current.EnemySpDifficulty;
            // Passing true routes the grant through the kill path, which reduces karma, records a
            // mob kill and shows the reward log on the owner.
            ApplyProgressGrantOnServer((int)expFinal, (int)spFinal, true);
        }

        /// <summary>
        /// Applied on every peer. Clients that are not the server also log the incoming values with
        /// timing data to trace when vitals arrive.
        /// </summary>
        [ObserversRpc]
        private void RpcSyncVitals(int currentHp, int currentMp)
        {
            if (!isServer)
            {
                Debug.Log($"[PlayerVitalsRpcClient] received hero={name} heroId={GetInstanceID()} " +
                    $"incomingHpMp={currentHp}/{currentMp} realtime={Time.realtimeSinceStartup:F3} " +
                    $"utc={DateTime.UtcNow:O} frame={Time.frameCount}", this);
            }

            ApplyVitals(currentHp, currentMp);
        }

        /// <summary>
        /// Applies a buff snapshot on the owning client only. A snapshot whose sequence is not
        /// newer than the last one applied is dropped. The counter is shared with the full
        /// owner-state path, so neither path can roll buffs back.
        /// </summary>
        [TargetRpc]
        private void RpcSyncBuffSnapshot(PlayerID target, HeroIdentity targetHeroIdentity, BuffSnapshot snapshot, bool suppressPresentation)
        {
            if (isServer || targetHeroIdentity == null)
            {
                return;
            }

            if (!PlayerStateSnapshotProtocol.IsNewer(snapshot.Sequence, _lastAppliedBuffSequence))
            {
                return;
            }

            _lastAppliedBuffSequence = snapshot.Sequence;
            PlayerStateSnapshotProtocol.Apply(snapshot, GameManager.I?.BuffProgress);
            ServerBuffService.ApplySnapshotToPresentation(targetHeroIdentity.PlayerStatus,
                PlayerStateSnapshotProtocol.ToStatusEffectProgressArray(snapshot), suppressPresentation);
            GameManager.I?.E?.OnChangeBuffItem();
        }

        /// <summary>
        /// Negative expiry times are stored as 0.
        /// </summary>
        [TargetRpc]
        private void SyncPremiumSubscriptionTargetRpc(PlayerID target, long expiresAtUnixSeconds)
        {
            if (isServer)
            {
                return;
            }

            _premiumSubscriptionExpiresAtUnixSeconds = Math.Max(0L, expiresAtUnixSeconds);
        }

        /// <summary>
        /// Skipped only on a server that is not also a client, so a host still applies it. The
        /// snapshot is stored rather than applied at once because the local managers may not exist
        /// yet, and a newer snapshot overwrites one that has not been applied.
        /// </summary>
        [TargetRpc]
        private void ApplyOwnerStateSnapshotTargetRpc(PlayerID target, HeroIdentity targetHeroIdentity,
            InventorySnapshot inventory, EquipmentSnapshot equipment, StatusSnapshot status,
            QuestSnapshot quest, BuffSnapshot buff)
        {
            if ((!isClient && isServer) || targetHeroIdentity == null)
            {
                return;
            }

            _pendingOwnerStateTarget = target;
            _pendingOwnerStateHeroIdentity = targetHeroIdentity;
            _pendingOwnerStateInventory = inventory;
            _pendingOwnerStateEquipment = equipment;
            _pendingOwnerStateStatus = status;
            _pendingOwnerStateQuest = quest;
            _pendingOwnerStateBuff = buff;
            _hasPendingOwnerStateSnapshot = true;

            // Starting the loop again is harmless, because the loop returns immediately while
            // another instance is running.
            ApplyPendingOwnerStateSnapshotAsync().Forget();
        }

        /// <summary>
        /// At most one loop runs at a time. It retries once per Update frame for up to 120 frames
        /// until the managers are ready. If they never become ready, the snapshot stays pending
        /// until the next RPC starts a new loop. Destroying the object cancels the wait.
        /// </summary>
        private async UniTaskVoid ApplyPendingOwnerStateSnapshotAsync()
        {
            if (_ownerStateApplyLoopRunning)
            {
                return;
            }

            _ownerStateApplyLoopRunning = true;
            try
            {
                var cancellationToken = this.GetCancellationTokenOnDestroy();
                for (var attempt = 0; attempt < 120; attempt++)
                {
                    // The snapshot was already applied by an earlier attempt, so the loop ends.
                    if (!_hasPendingOwnerStateSnapshot)
                    {
                        return;
                    }

                    if (TryApplyPendingOwnerStateSnapshot(attempt))
                    {
                        return;
                    }

                    await UniTask.Yield(PlayerLoopTiming.Update, cancellationToken);
                }
            }
            catch (OperationCanceledException)
            {
                // The network behaviour was destroyed while waiting for local UI/progress systems.
            }
            finally
            {
                _ownerStateApplyLoopRunning = false;
            }
        }

        /// <summary>
        /// Returns true when there is nothing left to apply or the snapshot was just applied. It
        /// returns false only while the target or the managers are not ready yet.
        /// </summary>
        private bool TryApplyPendingOwnerStateSnapshot(int attempt)
        {
            if (!_hasPendingOwnerStateSnapshot)
            {
                return true;
            }

            var gameManager = GameManager.I;
            // Falls back to this identity when the RPC did not carry a usable target.
            var targetHeroIdentity = _pendingOwnerStateHeroIdentity != null ? _pendingOwnerStateHeroIdentity : this;
            if (!IsOwnerStateSnapshotTargetReady(gameManager, targetHeroIdentity))
            {
                return false;
            }

            ApplyOwnerStateSnapshotNow(_pendingOwnerStateTarget, targetHeroIdentity, _pendingOwnerStateInventory,
                _pendingOwnerStateEquipment, _pendingOwnerStateStatus, _pendingOwnerStateQuest,
                _pendingOwnerStateBuff, gameManager);
            // Cleared only after a successful apply, so a failed readiness check leaves the
            // snapshot for the next attempt.
            _hasPendingOwnerStateSnapshot = false;
            return true;
        }

        /// <summary>
        /// Every progress container the apply step writes to must exist, along with the target's
        /// PlayerStatus. Otherwise the apply would dereference null.
        /// </summary>
        private static bool IsOwnerStateSnapshotTargetReady(GameManager gameManager, HeroIdentity targetHeroIdentity)
        {
            return gameManager != null
                && gameManager.BagProgress != null
                && gameManager.PlayerStatusProgress != null
                && gameManager.SlotProgress != null
                && gameManager.QuestProgress != null
                && gameManager.BuffProgress != null
                && targetHeroIdentity != null
                && targetHeroIdentity.PlayerStatus != null;
        }

        /// <summary>
        /// Inventory is always applied. Equipment, status, quest and buff each apply only when
        /// their sequence is newer than the last one applied for that kind, so an older snapshot
        /// can still update inventory while leaving the other kinds as they are.
        /// </summary>
        private void ApplyOwnerStateSnapshotNow(PlayerID target, HeroIdentity targetHeroIdentity,
            InventorySnapshot inventory, EquipmentSnapshot equipment, StatusSnapshot status,
            QuestSnapshot quest, BuffSnapshot buff, GameManager gameManager)
        {
            gameManager.ApplyInventorySnapshot(inventory, true, true, true);
            if (PlayerStateSnapshotProtocol.IsNewer(equipment.Sequence, _lastAppliedEquipmentSequence))
            {
                _lastAppliedEquipmentSequence = equipment.Sequence;
                PlayerStateSnapshotProtocol.Apply(equipment, gameManager.SlotProgress);
                targetHeroIdentity.CacheComponents();
                targetHeroIdentity._heroWeaponSync?.ApplyReplicatedEquipmentSnapshot(PlayerStateSnapshotProtocol.ToEquipmentItemIds(equipment));
            }

            if (PlayerStateSnapshotProtocol.IsNewer(status.Sequence, _lastAppliedStatusSequence))
            {
                _lastAppliedStatusSequence = status.Sequence;
                // Captured before the status is overwritten, so a location change in the snapshot
                // can be detected.
                var previousLocation = gameManager.PlayerStatusProgress.currentLocation;
                PlayerStateSnapshotProtocol.Apply(status, gameManager.PlayerStatusProgress);
                targetHeroIdentity.PlayerStatus.ApplyServerLoadedProgress(gameManager.PlayerStatusProgress,
                    "OwnerState DB status snapshot", preserveAuthoritativeVitalsAndProgress: false);
                // Only the owner moves. A changed, valid location loads that location through the
                // scene. Otherwise the hero snaps to the saved position within the current one.
                if (targetHeroIdentity.isOwner)
                {
                    var snapshotLocation = gameManager.PlayerStatusProgress.currentLocation;
                    if (snapshotLocation != LocationsType.None
                        && snapshotLocation != previousLocation
                        && GameScene.Current != null)
                    {
                        GameScene.Current.ChangeLocation(snapshotLocation, TeleportType.None);
                    }
                    else
                    {
                        targetHeroIdentity.SetPositionImmediately(gameManager.PlayerStatusProgress.CurrentPosition);
                    }
                }
                // Passive skills are recalculated from the new status before the status, hotbar
                // and player-status events let the UI refresh.
                targetHeroIdentity._playerSkill?.UpdatePassiveStatus();
                gameManager.E?.OnUpdateStatus();
                gameManager.E?.OnSkillHotBarChanged();
                gameManager.E?.OnChangePlayerStatus();
            }

            if (PlayerStateSnapshotProtocol.IsNewer(quest.Sequence, _lastAppliedQuestSequence))
            {
                _lastAppliedQuestSequence = quest.Sequence;
                PlayerStateSnapshotProtocol.Apply(quest, gameManager.QuestProgress);
                gameManager.E?.OnChangeQuestStatus();
            }

            if (PlayerStateSnapshotProtocol.IsNewer(buff.Sequence, _lastAppliedBuffSequence))
            {
                _lastAppliedBuffSequence = buff.Sequence;
                PlayerStateSnapshotProtocol.Apply(buff, gameManager.BuffProgress);
                ServerBuffService.ApplySnapshotToPresentation(targetHeroIdentity.PlayerStatus,
                    PlayerStateSnapshotProtocol.ToStatusEffectProgressArray(buff), suppressPresentation: true);
                gameManager.E?.OnChangeBuffItem();
            }
        }

        /// <summary>
        /// Regen, consumable and level-up requests carry no sender and are passed straight to their
        /// server handlers.
        /// </summary>
        [ServerRpc]
        private void RequestRegenTickServerRpc()
        {
            ApplyRegenTick();
        }

        [ServerRpc]
        private void RequestUseConsumableServerRpc(int itemId)
        {
            ApplyConsumableIntent(itemId);
        }

        [ServerRpc]
        private void RequestLevelUpApplyServerRpc()
        {
            ApplyLevelUpIntent();
        }

        /// <summary>
        /// Only the owning player may grant itself progress. Requests from anyone else are dropped
        /// without a log entry, unlike the inventory and teleport requests below.
        /// </summary>
        [ServerRpc]
        private void RequestDebugProgressGrantServerRpc(int exp, int sp, RPCInfo info = default)
        {
            if (!owner.HasValue || owner.Value != info.sender)
            {
                return;
            }

            ApplyProgressGrantOnServer(exp, sp, false);
        }

        /// <summary>
        /// Requests from a sender that does not own this hero are logged as rejected and ignored.
        /// </summary>
        [ServerRpc]
        private void RequestDebugInventoryGrantServerRpc(int itemId, int amount, RPCInfo info = default)
        {
            if (!owner.HasValue || owner.Value != info.sender)
            {
                Server.Diagnostics.ServerAuthorityLog.Reject(
                    info.sender, _serverHeroId, "inventory.debug_grant", "sender_not_owner");
                return;
            }

            ApplyDebugInventoryGrantOnServer(info.sender, itemId, amount);
        }

        /// <summary>
        /// Same owner check as the inventory grant, logged under the teleport action.
        /// </summary>
        [ServerRpc]
        private void RequestDebugTeleportServerRpc(TeleportType teleportType, RPCInfo info = default)
        {
            if (!owner.HasValue || owner.Value != info.sender)
            {
                Server.Diagnostics.ServerAuthorityLog.Reject(
                    info.sender, _serverHeroId, "teleport.debug", "sender_not_owner");
                return;
            }

            ApplyDebugTeleportOnServer(info.sender, teleportType);
        }

        /// <summary>
        /// The sender is passed on so the progression service can check it against this hero.
        /// </summary>
        [ServerRpc]
        private void RequestLearnSkillServerRpc(int skillId, RPCInfo info = default)
        {
            ApplyLearnSkillIntent(info.sender, skillId);
        }

        [ServerRpc]
        private void RequestUpgradeSkillServerRpc(int skillId, RPCInfo info = default)
        {
            ApplyUpgradeSkillIntent(info.sender, skillId);
        }

        /// <summary>
        /// The raw byte is checked against the enum before the cast, so undefined stat types are
        /// dropped before reaching the service.
        /// </summary>
        [ServerRpc]
        private void RequestUpgradeBaseStatServerRpc(byte type, int trainerMaxLevel, RPCInfo info = default)
        {
            if (!Enum.IsDefined(typeof(BaseStatUpgradeType), type))
            {
                return;
            }

            ApplyUpgradeBaseStatIntent(info.sender, (BaseStatUpgradeType)type, trainerMaxLevel);
        }

        /// <summary>
        /// Runs on the owning client to mirror the server's progress result. The localized reward
        /// message with EXP and SP values appears only for kill rewards.
        /// </summary>
        [TargetRpc]
        private void ApplyProgressRewardTargetRpc(PlayerID target, int expReward, int spReward, int playerLevel,
            int currentExp, int currentSp, int currentHp, int currentMp, bool leveledUp, bool showKillLog)
        {
            CacheComponents();
            if (_playerStatus == null)
            {
                return;
            }

            _playerStatus.ApplyReplicatedProgressReward(expReward, spReward, playerLevel, currentExp, currentSp,
                currentHp, currentMp, leveledUp, showKillLog ? "KillReward replicated" : "DebugProgressGrant replicated");

            if (showKillLog && GLog.I != null)
            {
                GLog.I.AddPersonalMessages(this, GLogMessageType.Reward,
                    LocalizationManager.TranslateKey(LockitKey.log_mess_triner_kill_enemy, false),
                    new List<object> { expReward, spReward },
                    Color.white);
            }
        }

        /// <summary>
        /// The currency id goes to the currency grant. Any other item must exist and be a potion or
        /// have a bottle type to be granted. A zero or negative amount is ignored. The owner is
        /// always sent a fresh state snapshot, even on rejection, so the client is put back to the
        /// server's inventory.
        /// </summary>
        private void ApplyDebugInventoryGrantOnServer(PlayerID player, int itemId, int amount)
        {
            if (!isServer || !owner.HasValue || owner.Value != player || amount <= 0)
            {
                return;
            }

            var itemsData = _gameManager != null ? _gameManager.ItemsData : Menu.ItemData.instance;
            var item = itemId == Game.Bag.BagInventoryHelper.CurrencyItemId ? null : itemsData?.Get_Item(itemId);
            var applied = itemId == Game.Bag.BagInventoryHelper.CurrencyItemId
                ? ServerInventoryService.Current?.TryGrantCurrency(player, amount) == true
                : item != null && (item.potion || item.bottle_Type != Game.Slot.Enum.BottleType.Null)
                    && ServerInventoryService.Current?.TryGrantItem(player, item, amount) == true;
            if (!applied)
            {
                Server.Diagnostics.ServerAuthorityLog.Reject(player, _serverHeroId,
                    "inventory.debug_grant", $"itemId={itemId} amount={amount} reason=validation_failed");
                SyncOwnerStateSnapshot();
                return;
            }

            // The bag is saved only after a successful grant, before the snapshot is pushed.
            ServerBagSnapshotService.Current?.TrySaveSnapshot(player, null);
            Server.Diagnostics.ServerAuthorityLog.Info(player, _serverHeroId,
                "inventory.debug_grant", $"itemId={itemId} amount={amount}");
            SyncOwnerStateSnapshot();
        }

        /// <summary>
        /// Accepts only the owner and a defined teleport type other than None. A type with no
        /// teleport point is logged as rejected. A valid point moves the hero through the admin
        /// teleport together with its matching location.
        /// </summary>
        private void ApplyDebugTeleportOnServer(PlayerID player, TeleportType teleportType)
        {
            if (!isServer || !owner.HasValue || owner.Value != player
                || teleportType == TeleportType.None || !Enum.IsDefined(typeof(TeleportType), teleportType))
            {
                return;
            }

            var teleportPoint = TeleportManager.TeleportPosition(teleportType);
            if (teleportPoint == null)
            {
                Server.Diagnostics.ServerAuthorityLog.Reject(player, _serverHeroId,
                    "teleport.debug", $"teleportType={teleportType} reason=position_missing");
                return;
            }

            ApplyAdminTeleportOnServer(teleportPoint.position, TeleportManager.GetCurrentLocationType(teleportType));
        }

        /// <summary>
        /// Applies EXP and SP on the server, then books the source. Kills reduce PvP karma by the
        /// EXP reward and record a mob kill, while debug grants are recorded as suspicious events.
        /// The owner then receives the new totals, and combat stats and vitals are resynced because
        /// a level-up can change them.
        /// </summary>
        private void ApplyProgressGrantOnServer(int expReward, int spReward, bool showKillLog)
        {
            CacheComponents();
            if (!isServer || _playerStatus == null || !owner.HasValue)
            {
                return;
            }

            var leveledUp = _playerStatus.ApplyProgressReward(expReward, spReward, false, false, false,
                showKillLog ? "KillReward server" : "DebugProgressGrant server");
            if (showKillLog)
            {
                ReducePvpKarma(expReward, onDeath: false);
                ServerPlayerStateService.Current?.RegisterMobKill(owner.Value, _serverHeroId, expReward);
            }
            else
            {
                ServerPlayerStateService.Current?.RegisterSuspiciousEvent(
                    owner.Value,
                    _serverHeroId,
                    "progression.debug_grant",
                    $"exp={expReward} sp={spReward}");
            }
            Server.Diagnostics.ServerAuthorityLog.Info(owner.Value, _serverHeroId,
                "progression.grant", $"exp={expReward} sp={spReward} level={_playerStatus.status.lv} " +
                                     $"currentExp={_playerStatus.status.exp} currentSp={_playerStatus.status.sp} " +
                                     $"leveledUp={leveledUp} source={(showKillLog ? "kill" : "debug")}");
            ApplyProgressRewardTargetRpc(owner.Value, expReward, spReward, _playerStatus.status.lv,
                _playerStatus.status.exp, _playerStatus.status.sp, _playerStatus.statusCal.hp,
                _playerStatus.statusCal.mp, leveledUp, showKillLog);
            _heroCombatNetwork?.SyncAuthoritativeCombatStats();
            SyncVitals(_playerStatus.statusCal.hp, _playerStatus.statusCal.mp);
        }

        /// <summary>
        /// With no service, or when the service refuses, the owner is resent the current
        /// progression so its local view matches the server.
        /// </summary>
        private void ApplyLearnSkillIntent(PlayerID player, int skillId)
        {
            if (ServerProgressionService.Current == null
                || !ServerProgressionService.Current.TryLearnSkill(player, this, skillId, out var snapshot))
            {
                SyncCurrentProgressionToOwner();
                return;
            }

            // Sent only to the requesting player. The combat stats and vitals resync afterwards
            // reaches the other peers.
            ApplyProgressionSnapshotTargetRpc(player, snapshot.Level, snapshot.Exp, snapshot.Sp, snapshot.CurrentHp,
                snapshot.CurrentMp, snapshot.SkillId, snapshot.SkillLevel, snapshot.SpentSp,
                (byte)snapshot.BaseStatType, snapshot.BaseStatLevel, snapshot.LeveledUp, "LearnSkill replicated");
            _heroCombatNetwork?.SyncAuthoritativeCombatStats();
            SyncVitals(snapshot.CurrentHp, snapshot.CurrentMp);
        }

        /// <summary>
        /// Same flow as learning a skill, with the service's upgrade check; the false flag is
        /// passed to the service unchanged.
        /// </summary>
        private void ApplyUpgradeSkillIntent(PlayerID player, int skillId)
        {
            if (ServerProgressionService.Current == null
                || !ServerProgressionService.Current.TryUpgradeSkill(player, this, skillId, false, out var snapshot))
            {
                SyncCurrentProgressionToOwner();
                return;
            }

            ApplyProgressionSnapshotTargetRpc(player, snapshot.Level, snapshot.Exp, snapshot.Sp, snapshot.CurrentHp,
                snapshot.CurrentMp, snapshot.SkillId, snapshot.SkillLevel, snapshot.SpentSp,
                (byte)snapshot.BaseStatType, snapshot.BaseStatLevel, snapshot.LeveledUp, "UpgradeSkill replicated");
            _heroCombatNetwork?.SyncAuthoritativeCombatStats();
            SyncVitals(snapshot.CurrentHp, snapshot.CurrentMp);
        }

        /// <summary>
        /// Same flow for base stats. The trainer's maximum level from the client is handed to the
        /// service for its check.
        /// </summary>
        private void ApplyUpgradeBaseStatIntent(PlayerID player, BaseStatUpgradeType type, int trainerMaxLevel)
        {
            if (ServerProgressionService.Current == null
                || !ServerProgressionService.Current.TryUpgradeBaseStat(player, this, type, trainerMaxLevel, out var snapshot))
            {
                SyncCurrentProgressionToOwner();
                return;
            }

            ApplyProgressionSnapshotTargetRpc(player, snapshot.Level, snapshot.Exp, snapshot.Sp, snapshot.CurrentHp,
                snapshot.CurrentMp, snapshot.SkillId, snapshot.SkillLevel, snapshot.SpentSp,
                (byte)snapshot.BaseStatType, snapshot.BaseStatLevel, snapshot.LeveledUp, "UpgradeBaseStat replicated");
            _heroCombatNetwork?.SyncAuthoritativeCombatStats();
            SyncVitals(snapshot.CurrentHp, snapshot.CurrentMp);
        }

        /// <summary>
        /// Sends the server's level, EXP, SP and vitals with all skill and stat fields zero.
        /// Because spentSp is 0, the client refreshes without showing any progression effect.
        /// </summary>
        private void SyncCurrentProgressionToOwner()
        {
            if (!owner.HasValue)
            {
                return;
            }

            CacheComponents();
            if (_playerStatus == null)
            {
                return;
            }

            ApplyProgressionSnapshotTargetRpc(owner.Value, _playerStatus.status.lv, _playerStatus.status.exp,
                _playerStatus.status.sp, _playerStatus.statusCal.hp, _playerStatus.statusCal.mp, 0, 0, 0, 0, 0,
                false, "Progression rejected refresh");
        }

        /// <summary>
        /// Applies the snapshot to this hero's status and, if GameManager holds a different
        /// PlayerStatus, to that one as well so both views agree. Passive skills are refreshed the
        /// same way. The learn or upgrade presentation runs only when SP was actually spent.
        /// </summary>
        [TargetRpc]
        private void ApplyProgressionSnapshotTargetRpc(PlayerID target, int playerLevel, int currentExp, int currentSp,
            int currentHp, int currentMp, int skillId, int skillLevel, int spentSp, byte baseStatType,
            int baseStatLevel, bool leveledUp, string traceReason)
        {
            CacheComponents();
            if (_playerStatus == null)
            {
                return;
            }

            _playerStatus.ApplyProgressionSnapshot(playerLevel, currentExp, currentSp, currentHp, currentMp, skillId,
                skillLevel, baseStatType, baseStatLevel, leveledUp, traceReason);

            var gameManagerStatus = GameManager.I?.PlayerStatus;
            if (gameManagerStatus != null && gameManagerStatus != _playerStatus)
            {
                gameManagerStatus.ApplyProgressionSnapshot(playerLevel, currentExp, currentSp, currentHp, currentMp,
                    skillId, skillLevel, baseStatType, baseStatLevel, leveledUp, traceReason);
            }

            _playerSkill?.UpdatePassiveStatus();
            var gameManagerSkill = GameManager.I?.PlayerSkill;
            if (gameManagerSkill != null && gameManagerSkill != _playerSkill)
            {
                gameManagerSkill.UpdatePassiveStatus();
            }

            if (spentSp > 0)
            {
                ShowProgressionPresentation(skillId, skillLevel, baseStatType, baseStatLevel, spentSp);
            }
        }
    }
}
