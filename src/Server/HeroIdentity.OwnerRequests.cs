/*
 * Server-side handling of a hero owner's requests. Each public Request method calls its Apply path
 * directly when this instance is the server and otherwise sends a ServerRpc, whose handler checks
 * again that the sender is the owner before applying. The Apply methods read and write the
 * per-hero ServerPlayerState, record accepted and rejected requests through ServerAuthorityLog,
 * and answer the owner with TargetRpcs that carry snapshots, action bar JSON or use results.
 * Action bar saves, action bar uses and premium requests are throttled by cooldown fields measured
 * in unscaled time, and uses also need strictly increasing request ids. On a client, a received
 * action bar layout is held until the local game manager points at this hero, and only then is it
 * written to local storage.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Helpers;
using Newtonsoft.Json;
using PurrNet;
using SaveData;
using SaveData.DataStorage;
using Server.Diagnostics;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Server
{
    public partial class HeroIdentity : PlayerIdentity<HeroIdentity>
    {
        /// <summary>
        /// Sends the owner the current buff list. The sequence comes from the same per-owner
        /// counter that SyncOwnerStateSnapshot uses. suppressPresentation is only logged and
        /// forwarded to the client RPC.
        /// </summary>
        public void SyncBuffSnapshot(bool suppressPresentation = false)
        {
            if (!isServer || !owner.HasValue || _playerStatus == null) return;
            var sequence = NextOwnerStateSequence(owner.Value);
            var snapshot = PlayerStateSnapshotProtocol.BuildBuff(ServerBuffService.BuildSnapshot(_playerStatus), sequence);
            ServerAuthorityLog.Info(owner.Value, _serverHeroId, "snapshot.buff.send",
                $"sequence={sequence} effects={snapshot.Items?.Length ?? 0} suppressPresentation={suppressPresentation}");
            RpcSyncBuffSnapshot(owner.Value, this, snapshot, suppressPresentation);
        }

        /// <summary>
        /// Pushes the cached expiry to the owner. It is called after a successful save and also
        /// after every rejection or failed save, so a client that asked for a value it did not get
        /// is sent back the stored one.
        /// </summary>
        public void SyncPremiumSubscription()
        {
            if (!isServer || !owner.HasValue) return;
            SyncPremiumSubscriptionTargetRpc(owner.Value, _premiumSubscriptionExpiresAtUnixSeconds);
        }

        /// <summary>
        /// The owner asks for an absolute expiry in Unix seconds. Ownership is checked again here,
        /// and the async apply is started without awaiting it.
        /// </summary>
        [ServerRpc(requireOwnership: true)]
        private void RequestPremiumSubscriptionServerRpc(long expiresAtUnixSeconds, RPCInfo info = default)
        {
            if (!owner.HasValue || owner.Value != info.sender)
            {
                ServerAuthorityLog.Reject(info.sender, _serverHeroId, "premium.subscription.request", "sender_not_owner");
                return;
            }
            ApplyPremiumSubscriptionAsync(expiresAtUnixSeconds, info.sender).Forget();
        }

        private async UniTaskVoid ApplyPremiumSubscriptionAsync(long expiresAtUnixSeconds, PlayerID sender)
        {
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // Checked again inside the async method because it also runs for hosts. It needs
            // positive account and hero ids before anything can be saved.
            if (!isServer || !owner.HasValue || owner.Value != sender || _serverAccountId <= 0
                || _serverHeroId <= 0) return;
            // Only one save runs at a time. The 2-second window is stamped before the range
            // checks, so even a rejected request blocks the next one for 2 seconds.
            if (_premiumSubscriptionUpdateInProgress || Time.unscaledTime < _nextPremiumSubscriptionRequestAt) return;
            _nextPremiumSubscriptionRequestAt = Time.unscaledTime + 2f;

            // The expiry must be in the future and at most
            // MAX_PREMIUM_SUBSCRIPTION_DURATION_SECONDS ahead. For example, with now=1000 and a
            // maximum of 500, only values from 1001 to 1500 pass.
            if (expiresAtUnixSeconds <= now || expiresAtUnixSeconds > now + MAX_PREMIUM_SUBSCRIPTION_DURATION_SECONDS)
            {
                ServerAuthorityLog.Reject(sender, _serverHeroId, "premium.subscription.request", "expiration_out_of_range");
                SyncPremiumSubscription();
                return;
            }
            // Never shortens a subscription: an expiry at or before the cached one just resends
            // the current value.
            if (expiresAtUnixSeconds <= _premiumSubscriptionExpiresAtUnixSeconds)
            {
                SyncPremiumSubscription();
                return;
            }

            // Set before the await, so requests arriving while the save is running stop at the
            // in-progress guard above.
            _premiumSubscriptionUpdateInProgress = true;
            try
            {
                var roster = ServerPlayerRosterService.Current;
                // The cache is updated only after the roster reports a successful save. A missing
                // service or a failed save leaves the old expiry, and the resync returns it to the
                // client.
                if (roster == null || !await roster.SavePremiumSubscriptionExpiryAsync(_serverAccountId, expiresAtUnixSeconds))
                {
                    ServerAuthorityLog.Error(sender, _serverHeroId, "premium.subscription.persist", "save_failed");
                    SyncPremiumSubscription();
                    return;
                }

                _premiumSubscriptionExpiresAtUnixSeconds = expiresAtUnixSeconds;
                ServerAuthorityLog.Info(sender, _serverHeroId, "premium.subscription.persist",
                    $"result=success expiresAt={expiresAtUnixSeconds}");
                SyncPremiumSubscription();
            }
            catch (Exception exception)
            {
                // The exception path only logs; no resync is sent from here.
                ServerAuthorityLog.Error(sender, _serverHeroId, "premium.subscription.persist",
                    "result=exception errorType=" + exception.GetType().Name);
            }
            finally
            {
                // Cleared on every exit path, including early returns and exceptions, so later
                // requests are not locked out.
                _premiumSubscriptionUpdateInProgress = false;
            }
        }

        /// <summary>
        /// Sends the owner a full state snapshot made of bag, equipment, status, quests and buffs.
        /// All parts carry one shared sequence number.
        /// </summary>
        public void SyncOwnerStateSnapshot()
        {
            if (!isServer || !owner.HasValue) return;
            CacheComponents();
            var player = owner.Value;
            var sequence = NextOwnerStateSequence(player);

            // A missing service or a failed build falls back to an empty snapshot, so the combined
            // RPC is always sent.
            var bag = ServerBagSnapshotService.Current != null &&
                      ServerBagSnapshotService.Current.TryBuildInventorySnapshot(player, sequence, out var inventorySnapshot)
                ? inventorySnapshot
                : new InventorySnapshot();
            var equipment = ServerBagSnapshotService.Current != null &&
                            ServerBagSnapshotService.Current.TryBuildEquipmentSnapshot(player, sequence, out var equipmentSnapshot)
                ? equipmentSnapshot
                : new EquipmentSnapshot();
            var status = PlayerStateSnapshotProtocol.BuildStatus(_playerStatus?.PlayerStatusProgress, sequence);
            var quests = ServerPlayerStateService.Current != null &&
                         ServerPlayerStateService.Current.TryGet(player, _serverHeroId, out var serverState)
                ? PlayerStateSnapshotProtocol.BuildQuest(serverState.Quest, sequence)
                : new QuestSnapshot();
            var buffs = PlayerStateSnapshotProtocol.BuildBuff(ServerBuffService.BuildSnapshot(_playerStatus), sequence);
            // The action bar goes out separately, as JSON with an empty rejection reason, before
            // the combined snapshot. It is skipped when no server state exists for this hero.
            if (ServerPlayerStateService.Current != null &&
                ServerPlayerStateService.Current.TryGet(player, _serverHeroId, out var actionBarState))
                ApplyActionBarTargetRpc(player,
                    JsonConvert.SerializeObject(actionBarState.ActionBar), string.Empty);
            ServerAuthorityLog.Info(player, _serverHeroId, "snapshot.owner_state.send",
                $"sequence={sequence} bag={bag.BagItems?.Length ?? 0} warehouse={bag.WarehouseItems?.Length ?? 0} equipment={equipment.Items?.Length ?? 0} skills={status.SkillLevels?.Length ?? 0} quests={quests.Items?.Length ?? 0} buffs={buffs.Items?.Length ?? 0}");
            ApplyOwnerStateSnapshotTargetRpc(player, this, bag, equipment, status, quests, buffs);
        }

        /// <summary>
        /// On a host the snapshot is built in place; a client has to ask through the owner-checked
        /// ServerRpc.
        /// </summary>
        public void RequestOwnerStateSnapshot()
        {
            if (isServer)
            {
                SyncOwnerStateSnapshot();
                return;
            }
            RequestOwnerStateSnapshotServerRpc();
        }

        public void RequestActionBarSave(ActionBarProgress actionBar)
        {
            TryRequestActionBarSave(actionBar);
        }

        /// <summary>
        /// Returns false when nothing was applied or sent. On a host the save is applied directly
        /// and skips the 0.20 s cooldown of the RPC path.
        /// </summary>
        public bool TryRequestActionBarSave(ActionBarProgress actionBar)
        {
            if (actionBar == null || !isSpawned) return false;
            if (isServer)
            {
                if (!owner.HasValue) return false;
                ApplyActionBarSave(owner.Value, JsonConvert.SerializeObject(actionBar));
                return true;
            }
            // Only a pure client that owns this hero sends the request; a host has already taken
            // the isServer branch above.
            if (!isOwner || networkManager == null || !networkManager.isClient || networkManager.isServer)
                return false;
            var json = JsonConvert.SerializeObject(actionBar);
            RequestActionBarSaveServerRpc(json);
            return true;
        }

        /// <summary>
        /// Asks the server to trigger one action bar slot. revision must match the server's stored
        /// layout revision, and requestId must be higher than every id used before for slot or
        /// consumable uses. On a client, true only means the request was sent; the verdict arrives
        /// through ActionBarUseResult.
        /// </summary>
        public bool RequestActionBarUse(int pageIndex, int slotIndex, uint revision, uint requestId)
        {
            if (pageIndex < 0 || slotIndex < 0 || revision == 0 || requestId == 0 || !isSpawned) return false;
            if (isServer)
                return ApplyActionBarUse(owner.GetValueOrDefault(), pageIndex, slotIndex, revision, requestId);
            RequestActionBarUseServerRpc(pageIndex, slotIndex, revision, requestId);
            return true;
        }

        [ServerRpc(requireOwnership: true)]
        private void RequestActionBarUseServerRpc(int pageIndex, int slotIndex, uint revision, uint requestId,
            RPCInfo info = default)
        {
            // Repeats the owner check on top of requireOwnership before applying.
            if (!owner.HasValue || owner.Value != info.sender) return;
            ApplyActionBarUse(info.sender, pageIndex, slotIndex, revision, requestId);
        }

        private bool ApplyActionBarUse(PlayerID sender, int pageIndex, int slotIndex, uint revision, uint requestId)
        {
            // The id is recorded before the cooldown check, so a throttled request still raises
            // the floor. For example, with last=7, a request 8 sent within 0.10 s returns false,
            // and a retry has to use 9. Duplicate and throttled requests get no result RPC; the
            // rejections below do.
            if (requestId == 0 || requestId <= _lastActionBarUseRequestId) return false;
            _lastActionBarUseRequestId = requestId;
            if (Time.unscaledTime < _nextActionBarUseAllowedAt) return false;
            _nextActionBarUseAllowedAt = Time.unscaledTime + 0.10f;
            // The revision check turns away uses made against an outdated layout. The bounds
            // checks protect the page and slot indexing that follows.
            if (ServerPlayerStateService.Current == null || !ServerPlayerStateService.Current.TryGet(sender, _serverHeroId, out var state) ||
                state.ActionBar == null || state.ActionBar.revision != revision ||
                pageIndex < 0 || pageIndex >= state.ActionBar.pages.Count ||
                slotIndex < 0 || slotIndex >= state.ActionBar.pages[pageIndex].slots.Count)
                return RejectActionBarUse(sender, requestId, "invalid_state_or_revision");

            var slot = state.ActionBar.pages[pageIndex].slots[slotIndex];
            // The slot's entryType selects the handler from the registry; any entry type without a
            // handler is rejected.
            if (slot == null || slot.IsEmpty || !ActionBarServerEntryHandlerRegistry.TryGet(slot.entryType, out var handler))
                return RejectActionBarUse(sender, requestId, "unsupported_or_empty_entry");

            CacheComponents();
            // The handler gets the sender, the server state, the slot and the skill effect
            // network, and it decides the failure reason itself.
            var context = new ActionBarServerUseContext(sender, state, slot, _heroSkillEffectNetwork);
            if (!handler.TryUse(context, out var failureReason))
                return RejectActionBarUse(sender, requestId, failureReason);
            SendActionBarUseResult(sender, requestId, true);
            return true;
        }

        public bool RequestActionBarConsumableUse(int itemId, uint requestId)
        {
            if (itemId <= 0 || requestId == 0 || !isSpawned) return false;
            if (isServer)
                return ApplyActionBarConsumableUse(owner.GetValueOrDefault(), itemId, requestId);
            RequestActionBarConsumableUseServerRpc(itemId, requestId);
            return true;
        }

        [ServerRpc(requireOwnership: true)]
        private void RequestActionBarConsumableUseServerRpc(int itemId, uint requestId, RPCInfo info = default)
        {
            if (!owner.HasValue || owner.Value != info.sender) return;
            ApplyActionBarConsumableUse(info.sender, itemId, requestId);
        }

        private bool ApplyActionBarConsumableUse(PlayerID sender, int itemId, uint requestId)
        {
            // Shares the id counter and cooldown with slot uses, so ids have to increase across
            // both kinds of use.
            if (requestId == 0 || requestId <= _lastActionBarUseRequestId) return false;
            _lastActionBarUseRequestId = requestId;
            if (Time.unscaledTime < _nextActionBarUseAllowedAt) return false;
            _nextActionBarUseAllowedAt = Time.unscaledTime + 0.10f;
            if (ServerPlayerStateService.Current == null || !ServerPlayerStateService.Current.TryGet(sender, _serverHeroId, out var state) ||
                state.Bag?.bagItem == null)
                return RejectActionBarUse(sender, requestId, "missing_inventory_state");

            // Takes the first bag stack of itemId that has a positive amount and a bottle type. 0
            // means none was found, because BottleType.Null stacks are skipped.
            var potionType = 0;
            foreach (var item in state.Bag.bagItem)
            {
                if (item == null || item.item_id != itemId || item.item_amount <= 0 ||
                    item.typeBottle == Game.Slot.Enum.BottleType.Null) continue;
                potionType = (int)item.typeBottle;
                break;
            }
            if (potionType <= 0) return RejectActionBarUse(sender, requestId, "consumable_not_in_inventory");

            CacheComponents();
            if (_heroSkillEffectNetwork == null)
                return RejectActionBarUse(sender, requestId, "skill_effect_network_missing");
            if (!_heroSkillEffectNetwork.TryProcessAuthoritativeActionBarConsumable(sender, itemId, potionType,
                    out var failureReason))
                return RejectActionBarUse(sender, requestId, failureReason);

            SendActionBarUseResult(sender, requestId, true);
            return true;
        }

        /// <summary>
        /// Every rejection both logs the reason and sends the owner approved=false for that
        /// requestId.
        /// </summary>
        private bool RejectActionBarUse(PlayerID sender, uint requestId, string reason)
        {
            ServerAuthorityLog.Reject(sender, _serverHeroId, "action_bar.use", reason);
            SendActionBarUseResult(sender, requestId, false);
            return false;
        }

        private void SendActionBarUseResult(PlayerID target, uint requestId, bool approved)
        {
            ApplyActionBarUseResultTargetRpc(target, requestId, approved);
        }

        [TargetRpc]
        private void ApplyActionBarUseResultTargetRpc(PlayerID target, uint requestId, bool approved)
        {
            // On a host, only the owner's instance raises the event.
            if (isServer && !isOwner) return;
            ActionBarUseResult?.Invoke(requestId, approved);
        }

        [ServerRpc(requireOwnership: true)]
        private void RequestActionBarSaveServerRpc(string json, RPCInfo info = default)
        {
            if (!owner.HasValue || owner.Value != info.sender) return;
            // Saves through the RPC are limited to one per 0.20 s. Extra saves are dropped
            // silently with no resync.
            if (Time.unscaledTime < _nextActionBarSaveAllowedAt) return;
            _nextActionBarSaveAllowedAt = Time.unscaledTime + 0.20f;
            ApplyActionBarSave(info.sender, json);
        }

        private void ApplyActionBarSave(PlayerID sender, string json)
        {
            if (ServerPlayerStateService.Current == null ||
                !ServerPlayerStateService.Current.TryGet(sender, _serverHeroId, out var state))
            {
                ServerAuthorityLog.Reject(sender, _serverHeroId, "action_bar.save", "missing_state");
                return;
            }
            // The payload size is capped at 8192 characters before deserializing. A null payload
            // is treated the same way.
            if (json == null || json.Length > 8192)
            {
                RejectActionBarSave(sender, state, "invalid_payload");
                return;
            }
            try
            {
                var actionBar = JsonConvert.DeserializeObject<ActionBarProgress>(json);
                if (actionBar == null)
                {
                    RejectActionBarSave(sender, state, "empty_layout");
                    return;
                }
                if (!TryValidateActionBar(state, actionBar, out var reason))
                {
                    RejectActionBarSave(sender, state, reason);
                    return;
                }
                // A hero with no stored bar counts as revision 0.
                var currentRevision = state.ActionBar?.revision ?? 0u;
                // Equal or higher client revisions are accepted, but the server always assigns its
                // own next value. For example, with stored 5, a client sending 5 or 9 is saved as
                // 6, and a client sending 4 is rejected as stale.
                if (actionBar.revision < currentRevision)
                {
                    RejectActionBarSave(sender, state, "stale_revision");
                    return;
                }
                // The wrap goes to 1, not 0, because use requests with revision 0 are rejected.
                actionBar.revision = currentRevision == uint.MaxValue ? 1u : currentRevision + 1;
                state.SetActionBar(actionBar);
                ServerPlayerStateService.Current.TrySave(sender, _serverHeroId);
                // The saved layout is sent back so the client adopts the server-assigned revision.
                ApplyActionBarTargetRpc(sender, JsonConvert.SerializeObject(actionBar), string.Empty);
            }
            catch (JsonException)
            {
                RejectActionBarSave(sender, state, "invalid_json");
            }
        }

        /// <summary>
        /// Sends the stored layout along with the reason so the client can return to it. Nothing is
        /// sent when there is no stored layout.
        /// </summary>
        private void RejectActionBarSave(PlayerID sender, ServerPlayerState state, string reason)
        {
            ServerAuthorityLog.Reject(sender, _serverHeroId, "action_bar.save", reason);
            if (state?.ActionBar != null)
                ApplyActionBarTargetRpc(sender,
                    JsonConvert.SerializeObject(state.ActionBar), reason);
        }

        private bool TryValidateActionBar(ServerPlayerState state, ActionBarProgress actionBar, out string reason)
        {
            if (state == null)
            {
                reason = "invalid_layout_structure";
                return false;
            }

            // Fixed shape: exactly 3 pages, an active page index of 0 to 2, and 10 skillDelay
            // entries.
            if (actionBar.pages == null || actionBar.pages.Count != 3 ||
                actionBar.activePageIndex < 0 || actionBar.activePageIndex >= 3 ||
                actionBar.skillDelay == null || actionBar.skillDelay.Count != 10)
            {
                reason = "invalid_layout_structure";
                return false;
            }

            for (var pageIndex = 0; pageIndex < actionBar.pages.Count; pageIndex++)
            {
                // Every page must exist and have exactly 7 slots; a null page or null slot list
                // fails as well.
                if (actionBar.pages[pageIndex]?.slots?.Count != 7)
                {
                    reason = "invalid_layout_structure";
                    return false;
                }
            }

            // RemoveUnavailableSkillEntries runs on the incoming layout with the same skill set
            // before TryValidate sees it. Non-skill entries are judged by their registry handler
            // through IsNonSkillActionBarEntryAllowed.
            var availableSkillIds = GetAvailableActionBarSkillIds(state);
            ActionBarLayoutRules.RemoveUnavailableSkillEntries(actionBar, availableSkillIds);
            return ActionBarLayoutRules.TryValidate(
                actionBar,
                availableSkillIds,
                IsNonSkillActionBarEntryAllowed,
                out reason);
        }

        /// <summary>
        /// Collects the skill ids the hero may place on the bar. The HashSet removes duplicates
        /// across the three sources, and the level is 0 when the state has no status.
        /// </summary>
        private HashSet<int> GetAvailableActionBarSkillIds(ServerPlayerState state)
        {
            var result = new HashSet<int>();
            CacheComponents();
            var playerLevel = state.Status?.playerLevel ?? 0;

            if (_playerSkill?.allSkill != null)
            {
                for (var i = 0; i < _playerSkill.allSkill.Count; i++)
                {
                    var skill = _playerSkill.allSkill[i];
                    // Command skills count as soon as they are shown, have a positive id and are
                    // unlocked by level; no learned check applies to them.
                    if (skill is Game.Skill.CommandSkill commandSkill)
                    {
                        if (commandSkill.isNeedShow && commandSkill.skillID > 0 &&
                            commandSkill.unlockLevel <= playerLevel)
                            result.Add(commandSkill.skillID);
                        continue;
                    }

                    // Other skills must need learning, must not be passive or hidden supports,
                    // must be unlocked by level, and must be learned according to the saved
                    // status.
                    if (skill == null || !skill.isNeedLearn || skill is Game.Skill.PassiveSkill) continue;
                    if (skill is Game.Skill.ActiveSkillSupport support && support.isNeedHideOnPopup) continue;
                    if (skill.skillID <= 0 || skill.unlockLevel > playerLevel) continue;
                    if ((state.Status?.IsSkillLearned(skill.skillID) ?? false)) result.Add(skill.skillID);
                }
            }

            // Command skills also come from two other lists, filtered by the same shown, id and
            // level rules.
            AddAvailableCommandSkillIds(_playerSkill?.commandSkill, playerLevel, result);
            AddAvailableCommandSkillIds(_playerSkill?.PlayerSkillData?.commandSkill, playerLevel, result);
            return result;
        }

        private static void AddAvailableCommandSkillIds(IReadOnlyList<Game.Skill.CommandSkill> commandSkills,
            int playerLevel, ISet<int> allowedSkillIds)
        {
            if (commandSkills == null) return;
            for (var i = 0; i < commandSkills.Count; i++)
            {
                var commandSkill = commandSkills[i];
                if (commandSkill != null && commandSkill.isNeedShow && commandSkill.skillID > 0 &&
                    commandSkill.unlockLevel <= playerLevel)
                    allowedSkillIds.Add(commandSkill.skillID);
            }
        }

        private static bool IsNonSkillActionBarEntryAllowed(ActionBarSlot slot)
        {
            // Allowed only when a handler exists for the entry type and that handler accepts the
            // slot.
            return slot != null &&
                   ActionBarServerEntryHandlerRegistry.TryGet(slot.entryType, out var handler) &&
                   handler.CanAssign(slot);
        }

        [TargetRpc]
        private void ApplyActionBarTargetRpc(PlayerID target, string json, string rejectionReason)
        {
            // On a host, only the owner's instance applies the layout, and it does so at once.
            // Observers that are not the owner ignore it.
            if (isServer)
            {
                if (isOwner)
                {
                    ApplyActionBarLocally(JsonConvert.DeserializeObject<ActionBarProgress>(json));
                    LogActionBarSaveRejection(rejectionReason);
                }
                return;
            }
            LogActionBarSaveRejection(rejectionReason);
            // On a pure client, the newest JSON overwrites any earlier pending value, so a loop
            // that is already waiting applies only the latest layout.
            _pendingActionBarJson = json;
            ApplyPendingPanelLayoutsAsync().Forget();
        }

        private static void LogActionBarSaveRejection(string reason)
        {
            if (!string.IsNullOrEmpty(reason))
            {
            }
        }

        private async UniTaskVoid ApplyPendingPanelLayoutsAsync()
        {
            // Only one waiting loop runs at a time. It waits for the game manager to have action
            // bar progress and to point at this hero, and it stops when this object is destroyed.
            if (_panelLayoutApplyLoopRunning) return;
            _panelLayoutApplyLoopRunning = true;
            try
            {
                await UniTask.WaitUntil(() => Game.GameManager.I?.ActionBarProgress != null &&
                                              Game.GameManager.I.PlayerStatus?.HeroIdentity == this,
                    PlayerLoopTiming.Update, this.GetCancellationTokenOnDestroy());
            }
            catch (OperationCanceledException)
            {
                return;
            }
            finally
            {
                // Cleared whether the wait completes or is cancelled, so a later layout can start
                // a new loop.
                _panelLayoutApplyLoopRunning = false;
            }

            // The field is read after the wait, so it picks up any layout that arrived during it.
            var actionBar = JsonConvert.DeserializeObject<ActionBarProgress>(_pendingActionBarJson);
            ApplyActionBarLocally(actionBar);
        }

        private void ApplyActionBarLocally(ActionBarProgress actionBar)
        {
            // Ignored unless this is the local player's current hero.
            if (actionBar == null ||
                Game.GameManager.I?.ActionBarProgress == null ||
                Game.GameManager.I.PlayerStatus?.HeroIdentity != this)
                return;
            var local = Game.GameManager.I.ActionBarStorage;
            // A layout that local storage already reports as its own is left untouched, so the
            // server copy is not written over it.
            if (local == null || local.HasLocalLayout) return;
            // Fields are copied onto the existing ActionBarProgress object rather than replacing
            // it.
            Game.GameManager.I.ActionBarProgress.activePageIndex = actionBar.activePageIndex;
            Game.GameManager.I.ActionBarProgress.revision = actionBar.revision;
            Game.GameManager.I.ActionBarProgress.pages = actionBar.pages;
            Game.GameManager.I.ActionBarProgress.skillDelay = actionBar.skillDelay;
            // EnsureStructure(3, 7) matches the 3 pages of 7 slots that the server validates. The
            // result is then saved locally and the active page is shown.
            Game.GameManager.I.ActionBarProgress.EnsureStructure(3, 7);
            local.SaveLocal();
            ActionBarPanel.I?.ShowPage(Game.GameManager.I.ActionBarProgress.activePageIndex);
        }

        [ServerRpc(requireOwnership: true)]
        private void RequestOwnerStateSnapshotServerRpc(RPCInfo info = default)
        {
            // Rejects senders that do not own this hero before any snapshot is built.
            if (!owner.HasValue || owner.Value != info.sender)
            {
                ServerAuthorityLog.Reject(info.sender, _serverHeroId, "snapshot.owner_state.request", "sender_not_owner");
                return;
            }
            ServerAuthorityLog.Info(info.sender, _serverHeroId, "snapshot.owner_state.request", "accepted=true source=dev_console");
            SyncOwnerStateSnapshot();
        }

        #region Update Status (Call this method to Sync Data)

        public void RequestRegenTick()
        {
            if (isServer)
            {
                ApplyRegenTick();
            }
            else
            {
                RequestRegenTickServerRpc();
            }
        }

        /// <summary>
        /// Non-positive item ids are dropped before any call or RPC is made.
        /// </summary>
        public void RequestUseConsumable(int itemId)
        {
            if (itemId <= 0) return;

            if (isServer)
            {
                ApplyConsumableIntent(itemId);
            }
            else
            {
                RequestUseConsumableServerRpc(itemId);
            }
        }

        public void RequestLevelUpApply()
        {
            if (isServer)
            {
                ApplyLevelUpIntent();
            }
            else
            {
                RequestLevelUpApplyServerRpc();
            }
        }

        public void RequestDebugProgressGrant(int exp, int sp)
        {
            // Debug grants need at least one positive amount.
            if (exp <= 0 && sp <= 0) return;

            if (isServer)
            {
                ApplyProgressGrantOnServer(exp, sp, false);
            }
            else
            {
                RequestDebugProgressGrantServerRpc(exp, sp);
            }
        }

        public void RequestDebugInventoryGrant(int itemId, int amount)
        {
            if (amount <= 0) return;

            if (isServer)
            {
                ApplyDebugInventoryGrantOnServer(owner.GetValueOrDefault(), itemId, amount);
            }
            else
            {
                RequestDebugInventoryGrantServerRpc(itemId, amount);
            }
        }

        public void RequestDebugTeleport(Game.Locations.TeleportType teleportType)
        {
            if (teleportType == Game.Locations.TeleportType.None) return;
            // None and values outside the enum are dropped before the RPC is sent.
            if (!Enum.IsDefined(typeof(Game.Locations.TeleportType), teleportType)) return;

            if (isServer)
            {
                ApplyDebugTeleportOnServer(owner.GetValueOrDefault(), teleportType);
            }
            else
            {
                RequestDebugTeleportServerRpc(teleportType);
            }
        }

        public void RequestLearnSkill(int skillId)
        {
            if (skillId <= 0) return;

            if (isServer)
            {
                ApplyLearnSkillIntent(owner.GetValueOrDefault(), skillId);
            }
            else
            {
                RequestLearnSkillServerRpc(skillId);
            }
        }

        public void RequestUpgradeSkill(int skillId)
        {
            if (skillId <= 0) return;

            if (isServer)
            {
                ApplyUpgradeSkillIntent(owner.GetValueOrDefault(), skillId);
            }
            else
            {
                RequestUpgradeSkillServerRpc(skillId);
            }
        }

        public void RequestUpgradeBaseStat(BaseStatUpgradeType type, int trainerMaxLevel)
        {
            if (isServer)
            {
                ApplyUpgradeBaseStatIntent(owner.GetValueOrDefault(), type, trainerMaxLevel);
            }
            else
            {
                // The stat type is narrowed to a byte for the RPC.
                RequestUpgradeBaseStatServerRpc((byte)type, trainerMaxLevel);
            }
        }

        public void SetServerLocation(Game.Locations.LocationsType location, Vector3 position)
        {
            // Runs on the server, or when no NetworkManager.main exists; a pure client returns
            // here.
            if (NetworkManager.main != null && !NetworkManager.main.isServer) return;
            var oldLocation = _serverCurrentLocation;
            // LocationsType.None is stored as TalkingIsland.
            _serverCurrentLocation = location == Game.Locations.LocationsType.None ? Game.Locations.LocationsType.TalkingIsland : location;
            CacheComponents();

            // Without runtime progress only the location field changes, and no save happens.
            if (_playerStatus?.PlayerStatusProgress == null) return;
            if (PlayerStatus.EnvironmentDamageTraceEnabled)
                _playerStatus.LogEnvironmentDamageTrace(
                    $"server_location.change from={oldLocation} to={_serverCurrentLocation} targetPosition={position}");
            _playerStatus.ResetEnvironmentDamageTracking();
            _playerStatus.PlayerStatusProgress.currentLocation = _serverCurrentLocation;
            _playerStatus.PlayerStatusProgress.CurrentPosition = position;

            // With no owner or no stored state, only the runtime progress is updated.
            if (!owner.HasValue || ServerPlayerStateService.Current == null) return;
            if (!ServerPlayerStateService.Current.TryGet(owner.Value, _serverHeroId, out var state) || state.Status == null)
                return;

            state.Status.currentLocation = _serverCurrentLocation;
            state.Status.CurrentPosition = position;
            // Marks the position as saved and flags the server as waiting for the transform to
            // confirm it, with the mismatch log re-armed. Then the authoritative status is saved.
            _hasPersistedServerPosition = true;
            _lastPersistedPositionAt = Time.unscaledTime;
            _awaitingServerTransformConfirmation = true;
            _initialServerTransformMismatchLogged = false;
            TrySaveAuthoritativeStatus(_playerStatus.PlayerStatusProgress);
        }

        internal void InterruptEscapeCastOnDamage()
        {
            _heroSkillEffectNetwork?.InterruptEscapeCastOnDamage();
        }

        internal void ApplyEscapeScrollPosition(Vector3 position, Game.Locations.LocationsType location)
        {
            SetPositionImmediately(position);
            // The server records the location and saves it; a client only mirrors the position in
            // its local progress.
            if (isServer) SetServerLocation(location, position);
            else if (_playerStatus?.PlayerStatusProgress != null)
                _playerStatus.PlayerStatusProgress.CurrentPosition = position;
        }

        /// <summary>
        /// Server-only teleport that also revives the hero. Runtime progress is updated before
        /// SetServerLocation, which then copies the same values into the stored state and saves.
        /// </summary>
        public void ApplyAdminTeleportOnServer(Vector3 position, Game.Locations.LocationsType location)
        {
            if (!isServer) return;

            var finalLocation = location == Game.Locations.LocationsType.None ? Game.Locations.LocationsType.TalkingIsland : location;
            CacheComponents();

            if (_playerStatus?.PlayerStatusProgress != null)
            {
                _playerStatus.PlayerStatusProgress.isDead = false;
                _playerStatus.PlayerStatusProgress.currentLocation = finalLocation;
                _playerStatus.PlayerStatusProgress.CurrentPosition = position;
            }

            SetPositionImmediately(position);
            SetServerLocation(finalLocation, position);
            ApplyAdminTeleportObserversRpc(position, finalLocation);
            ServerAuthorityLog.Info(owner.GetValueOrDefault(), _serverHeroId, "admin.teleport.apply_runtime",
                $"location={finalLocation} position={position}");
        }

        /// <summary>
        /// bufferLast keeps the most recent call for observers that join later. Every receiver
        /// moves the hero and updates its progress copy.
        /// </summary>
        [ObserversRpc(bufferLast = true)]
        private void ApplyAdminTeleportObserversRpc(Vector3 position, Game.Locations.LocationsType location)
        {
            CacheComponents();
            SetPositionImmediately(position);

            var finalLocation = location == Game.Locations.LocationsType.None ? Game.Locations.LocationsType.TalkingIsland : location;
            if (_playerStatus?.PlayerStatusProgress != null)
            {
                _playerStatus.PlayerStatusProgress.isDead = false;
                _playerStatus.PlayerStatusProgress.currentLocation = finalLocation;
                _playerStatus.PlayerStatusProgress.CurrentPosition = position;
            }

            // Only the owner also updates the game manager's progress and raises the status change
            // event.
            if (!isOwner) return;
            var progress = Game.GameManager.I?.PlayerStatusProgress;
            if (progress == null) return;

            progress.isDead = false;
            progress.currentLocation = finalLocation;
            progress.CurrentPosition = position;

            Game.GameManager.I?.E?.OnChangePlayerStatus();
        }

        public void RequestReborn()
        {
            // The async reborn is started without awaiting it on both paths.
            if (isServer)
            {
                ApplyRebornOnServerAsync().Forget();
            }
            else
            {
                RequestRebornServerRpc();
            }
        }

        [ServerRpc(requireOwnership: true)]
        private void RequestRebornServerRpc()
        {
            ApplyRebornOnServerAsync().Forget();
        }

        #endregion
    }
}
