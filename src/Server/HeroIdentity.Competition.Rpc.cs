/*
 * Networked RPC entry points for one hero: server RPCs take client requests and hand them to async
 * handlers, while observer and target RPCs push teleport, reborn, vitals, buff, premium and full
 * owner-state data back to clients. Async work is started and never awaited, so each RPC returns
 * before its work finishes and any failure stays inside the discarded task. Client-side methods
 * branch on isOwner: the owner drives the local Hero singleton, and other observers only update
 * the visible model. A buff snapshot that reports PendingRetry schedules a later resync instead of
 * being dropped.
 */
using System;
using Cysharp.Threading.Tasks;
using PurrNet;
using PurrNet.Transports;

namespace Server
{
    public partial class HeroIdentity
    {
        /// <summary>
        /// With runLocally the sending side also runs the teleport, not only the observers.
        /// </summary>
        [ObserversRpc(Channel.ReliableOrdered, runLocally: true)]
        public void ApplyAdminTeleportObserversRpc(UnityEngine.Vector3 position, Game.Locations.LocationsType location)
        {
            ApplyPersonalAdminTeleport(position, location);
        }

        [ServerRpc]
        public void RequestRebornServerRpc()
        {
            // A hero with no owner ignores the request; otherwise the reborn handler runs for that
            // owner's PlayerID.
            if (owner.HasValue)
                _ = HandleRequestRebornAsync(owner.Value);
        }

        [TargetRpc(Channel.ReliableOrdered, runLocally: true)]
        public void PeacefulZoneStateTargetRpc(PlayerID target, bool isInside)
        {
            PeacefulZoneController.ApplyState(isInside);
        }

        [TargetRpc(Channel.ReliableOrdered, runLocally: false)]
        public void ClearKillerTargetLockTargetRpc(PlayerID target, HeroIdentity killer, HeroIdentity victim)
        {
            if (Game.Locations.AutoPathingController.Instance != null)
                Game.Locations.AutoPathingController.Instance.StopMovement();
            if (Game.Player.Hero.Instance != null)
                Game.Player.Hero.Instance.ClearLockTarget();
            // A null killer maps to id 0, and only positive ids trigger the lookup, whose task is
            // discarded so only its side effects matter.
            var killerId = killer == null ? 0L : killer.GetIdentityInstanceId();
            if (killerId > 0 && NotifyCache.Instance != null)
                _ = NotifyCache.Instance.GetBasicPlayerByIdAsync((int)killerId);
        }

        [ObserversRpc(Channel.ReliableOrdered, runLocally: true)]
        public void NotifyPvpKillObserversRpc(HeroIdentity killer, HeroIdentity victim)
        {
            EventBus.Publish(new PvpKillNotifyArgs(killer, victim));
        }

        [ObserversRpc(Channel.ReliableOrdered, runLocally: true)]
        public void ApplyRebornObserversRpc(UnityEngine.Vector3 position, int playerLevel, int currentHp, int currentMp, int currentExp, int lostExp)
        {
            // Only the owning client restores state, position, HUD and vitals; every other
            // observer just updates the shown level.
            if (base.isOwner)
            {
                Game.Player.Hero.Instance.StateController.RestoreState(State.StateType.Idle);
                Game.Player.Hero.Instance.gameObject.SetActive(true);
                Game.Player.Hero.Instance.PositionMover.SetHeroPosition(position, false);
                Game.Player.Hero.Instance.PositionMover.SnapToSurface();
                CharacterComponent component = Game.Player.Hero.Instance.ModelHost.GetComponent<CharacterComponent>();
                if (component != null)
                    component.PlayerLevel = playerLevel;
                CoreGameProvider.Instance.StartCoroutine(SafetyZoneController.Instance.RespawnProtectionCoroutine());
                // Whether the hero was dead is read before any vitals change, because CurrentHp is
                // overwritten further down.
                bool isRestoring = CurrentHp <= 0;
                if (lostExp > 0 && RpgCoroutines.Instance != null)
                    RpgCoroutines.Instance.StartCoroutine(RpgCoroutines.Instance.ShowDeathHud("UI_AlertDead".Translate(), lostExp));
                // A dead hero gets its vitals through a delayed coroutine, and a living one gets
                // them at once.
                if (CurrentHp <= 0)
                    CoreGameProvider.Instance.StartCoroutine(ApplyRebornVitalsAfterDeathDelay(currentHp, currentMp, currentExp, lostExp));
                else
                    ApplyRebornVitalsImmediately(currentHp, currentMp, currentExp, lostExp);

                // Example: CurrentHp 0 with currentHp 250 starts the delayed coroutine, then sets
                // CurrentHp to 1 right away, before that coroutine has run.
                if (isRestoring)
                    CurrentHp = 1;
            }
            else
            {
                CharacterComponent component = GetComponentInChildren<CharacterComponent>();
                if (component != null)
                    component.PlayerLevel = playerLevel;
            }
        }

        /// <summary>
        /// bufferLast keeps the latest call, so observers that join later still receive the current
        /// vitals.
        /// </summary>
        [ObserversRpc(bufferLast: true)]
        public void RpcSyncVitals(int currentHp, int currentMp)
        {
            // The old value is kept for the death check below, which needs the state before this
            // sync.
            int oldHp = CurrentHp;
            CurrentHp = currentHp;
            CurrentMp = currentMp;
            if (base.isOwner)
            {
                if (CurrentHp > 0)
                    Game.Player.Hero.Instance.ReviveMover.SetReviveHp(CurrentHp);
                // Example: ReviveMover is in Die and hp arrives as 120, so the hero revives with
                // 120, moves to the nearest safe-zone point and gets respawn protection. A living
                // hero that receives hp 0 is killed instead.
                if (Game.Player.Hero.Instance.ReviveMover.State == HpReviveMover.HpReviveState.Die && CurrentHp > 0)
                {
                    Game.Player.Hero.Instance.ReviveMover.TryReviveWithHp(CurrentHp);
                    SafetyZoneController.Instance.TeleportToNearestSafezonePoint();
                    CoreGameProvider.Instance.StartCoroutine(SafetyZoneController.Instance.RespawnProtectionCoroutine());
                }
                else if (Game.Player.Hero.Instance.ReviveMover.State != HpReviveMover.HpReviveState.Die && CurrentHp <= 0)
                {
                    Game.Player.Hero.Instance.ReviveMover.TryKill();
                }

                // Velocity is cleared only on the transition from above 0 to 0 or less, so
                // repeated zero syncs leave it alone.
                if (oldHp > 0 && currentHp <= 0)
                    Game.Player.Hero.Instance.PositionMover.Root.velocity = UnityEngine.Vector3.zero;
            }
        }

        [TargetRpc(Channel.ReliableOrdered, runLocally: false)]
        public void RpcSyncBuffSnapshot(PlayerID target, HeroIdentity targetHeroIdentity, BuffSnapshot snapshot, bool suppressPresentation)
        {
            // A null target hero is treated like a snapshot that could not be applied yet.
            var result = targetHeroIdentity != null
                ? targetHeroIdentity.ApplyBuffStateSnapshot(snapshot, suppressPresentation)
                : BuffStateConsistencyResult.PendingRetry;
            if (result == BuffStateConsistencyResult.PendingRetry)
                _ = RetryIncomingBuffSnapshotAfterInitialAsync(target, snapshot, suppressPresentation);
        }

        [TargetRpc(Channel.ReliableOrdered, runLocally: false)]
        public void SyncPremiumSubscriptionTargetRpc(PlayerID target, long expiresAtUnixSeconds)
        {
            // Zero or negative seconds mean no expiry and cache 0. For example, 86400 becomes the
            // ticks of the Unix epoch plus one day in UTC.
            CachedPremiumExpiryTicks = expiresAtUnixSeconds <= 0 ? 0 : DateTime.UnixEpoch.AddSeconds(expiresAtUnixSeconds).ToUniversalTime().Ticks;
            // Every instance caches the expiry, but only the owner forwards it to NotifyCache.
            if (isOwner && NotifyCache.Instance != null)
                NotifyCache.Instance.SetPremiumExpiry(CachedPremiumExpiryTicks);
        }

        [TargetRpc(Channel.ReliableOrdered, runLocally: true)]
        public void ApplyOwnerStateSnapshotTargetRpc(
            PlayerID target,
            HeroIdentity targetHeroIdentity,
            InventorySnapshot inventory,
            EquipmentSnapshot equipment,
            StatusSnapshot status,
            QuestSnapshot quest,
            BuffSnapshot buff)
        {
            // A null target falls back to this identity.
            var heroIdentity = targetHeroIdentity ?? this;
            // Task state is overwritten from the inventory's raw JSON before the inventory manager
            // applies the same snapshot.
            Game.Task.TaskManager.Instance.OverwriteState(inventory.RawJson);
            Game.Inventory.UserInventoryManager.Instance.ApplyServerSnapshot(inventory);
            // Equipment, status and quest snapshots start without awaiting, so they may finish in
            // any order and after this method returns.
            _ = Game.Cache.EquipCache.Instance.ApplyServerSnapshotAsync(equipment);
            _ = Game.Cache.StatusCache.Instance.ApplyServerSnapshotAsync(status);
            _ = Game.Task.QuestManager.Instance.ApplyServerSnapshotAsync(quest);
            // The buff snapshot is applied with presentation suppressed; on PendingRetry a resync
            // is requested with 0.35F, not a boot sync, and not as server.
            if (heroIdentity.ApplyBuffStateSnapshot(buff, true) == BuffStateConsistencyResult.PendingRetry)
                _ = heroIdentity.SyncBuffSnapshotToOwnerAsync(0.35F, boot: false, heroIdentity.isOwner, asServer: false);
            // The premium expiry is copied only when a status snapshot is present.
            if (status != null)
                heroIdentity.CachedPremiumExpiryTicks = status.PremiumExpiresTicks;
        }

        [ServerRpc]
        public void RequestRegenTickServerRpc()
        {
            // A vitals snapshot is built for the stable account id, or its fallback, and applied
            // as a regen step.
            _ = Game.Cache.StatusCache.Instance.ApplyRegenSnapshotAsync(
                Game.Cache.StatusCache.Instance.BuildVitalsSnapshot(GetOrFallbackStableAccountId()));
        }

        [ServerRpc]
        public void RequestUseConsumableServerRpc(int itemId)
        {
            _ = HandleRequestUseConsumableAsync(itemId);
        }

        [ServerRpc]
        public void RequestLevelUpApplyServerRpc()
        {
            _ = HandleRequestLevelUpApplyAsync();
        }


        /// <summary>
        /// Without the ownership requirement any client may call this, so the caller is resolved
        /// from RPCInfo and the grant runs on the caller's own identity, not on this object.
        /// </summary>
        [ServerRpc(requireOwnership: false)]
        public void RequestDebugProgressGrantServerRpc(int exp, int sp, RPCInfo info = default)
        {
            // An unresolved caller ends the request silently.
            if (!HeroIdentity.TryResolveServerCaller(info, out HeroIdentity caller, out _))
                return;
            _ = caller.HandleRequestDebugProgressGrantAsync(exp, sp);
        }

        [ServerRpc(requireOwnership: false)]
        public void RequestDebugInventoryGrantServerRpc(int itemId, int amount, RPCInfo info = default)
        {
            // Same caller resolution as above; the item id and amount pass through unchanged.
            if (!HeroIdentity.TryResolveServerCaller(info, out HeroIdentity caller, out _))
                return;
            _ = caller.HandleRequestDebugInventoryGrantAsync(itemId, amount);
        }

        [ServerRpc(requireOwnership: false)]
        public void RequestDebugTeleportServerRpc(Game.Locations.TeleportType teleportType, RPCInfo info = default)
        {
            // The teleport runs on the resolved caller's identity, whichever hero received the
            // call.
            if (!HeroIdentity.TryResolveServerCaller(info, out HeroIdentity caller, out _))
                return;
            _ = caller.HandleRequestDebugTeleportAsync(teleportType);
        }

        [ServerRpc(requireOwnership: false)]
        public void RequestLearnSkillServerRpc(int skillId, RPCInfo info = default)
        {
            // The skill id is forwarded as given, and the handler is left to check it.
            if (!HeroIdentity.TryResolveServerCaller(info, out HeroIdentity caller, out _))
                return;
            _ = caller.HandleRequestLearnSkillAsync(skillId);
        }

        [ServerRpc(requireOwnership: false)]
        public void RequestUpgradeSkillServerRpc(int skillId, RPCInfo info = default)
        {
            // The upgrade targets the resolved caller, never the receiving hero.
            if (!HeroIdentity.TryResolveServerCaller(info, out HeroIdentity caller, out _))
                return;
            _ = caller.HandleRequestUpgradeSkillAsync(skillId);
        }

        [ServerRpc(requireOwnership: false)]
        public void RequestUpgradeBaseStatServerRpc(byte type, int trainerMaxLevel, RPCInfo info = default)
        {
            // The stat type byte and trainer maximum level are both forwarded unchanged to the
            // caller's handler.
            if (!HeroIdentity.TryResolveServerCaller(info, out HeroIdentity caller, out _))
                return;
            _ = caller.HandleRequestUpgradeBaseStatAsync(type, trainerMaxLevel);
        }
    }
}
