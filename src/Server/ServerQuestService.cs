/*
 * Runs quest commands on the server and returns the outcome to the requesting client. Each nested
 * static server RPC takes the sender from RPCInfo and reaches this service through the static
 * Current. It then calls one Try* method, which checks the request and changes that player's
 * QuestProgress held in ServerPlayerState. Accept saves and serializes the full quest state.
 * Reject serializes it without saving. The QuestCommandResult goes back through
 * ReturnQuestCommandResultTargetRpc, and on the receiving client ApplyCommandResult applies the
 * quest and inventory payloads.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Game.EventSystem;
using Game.Quest;
using Menu;
using Newtonsoft.Json;
using VContainer.Unity;
using UnityEngine;
using PurrNet;
using Server.Diagnostics;
using QuestProgress = SaveData.DataStorage.QuestProgress;
using QuestProgressData = SaveData.DataStorage.QuestProgressData;

namespace Server
{
    /// <summary>
    /// The server quest runtime. It owns normal quest mutations and rewards.
    /// Cancel is the bounded exception that uses a server RPC, ordered save, and
    /// an authoritative result.
    ///
    /// Result payloads are server-to-target only; clients never send quest
    /// progress back upward.
    /// </summary>
    public sealed class ServerQuestService : IInitializable, IDisposable
    {
        /// <summary>
        /// The static RPC handlers have no instance, so they reach the service through this
        /// property. It is set in Initialize and stays null until then, and in that state every RPC
        /// replies "service_unavailable".
        /// </summary>
        public static ServerQuestService Current { get; private set; }

        /// <summary>
        /// Radius of the sphere checked around the hero's position when a command needs the player
        /// to be near a quest NPC.
        /// </summary>
        private const float QuestNpcInteractionRange = 4f;

        private readonly QuestCatalog _questCatalog;
        private readonly ItemData _itemsData;
        private readonly ServerInventoryService _inventory;
        private readonly ServerBagSnapshotService _bagSnapshots;
        private readonly QuestProgressService _clientQuestProgress;
        private readonly GameEventSystem _events;
        private readonly NetworkManager _networkManager;
        /// <summary>
        /// Shared scratch buffer for the proximity query, so no array is allocated per command.
        /// Only the first 64 overlapping colliders can be examined.
        /// </summary>
        private readonly Collider[] _questNpcOverlapBuffer = new Collider[64];

        public ServerQuestService(
            QuestCatalog questCatalog,
            ItemData itemsData,
            ServerInventoryService inventory,
            ServerBagSnapshotService bagSnapshots,
            QuestProgressService clientQuestProgress,
            GameEventSystem events,
            NetworkManager networkManager)
        {
            _questCatalog = questCatalog;
            _itemsData = itemsData;
            _inventory = inventory;
            _bagSnapshots = bagSnapshots;
            _clientQuestProgress = clientQuestProgress;
            _events = events;
            _networkManager = networkManager;
        }

        public void Initialize()
        {
            Current = this;
        }

        public void Dispose()
        {
            // The reference check keeps a newer service that has already set Current from being
            // cleared by an older one being disposed.
            if (ReferenceEquals(Current, this))
                Current = null;
        }

        /// <summary>
        /// Checks run in this order: state, quest with at least one condition, level, NPC
        /// proximity, then the existing progress entry. A repeatable quest that is already complete
        /// reuses its entry and has every field reset below.
        /// </summary>
        public bool TryStartQuest(PlayerID player, int questId, out QuestCommandResult result)
        {
            result = QuestCommandResult.Rejected("missing_state");
            if (!TryGetState(player, out var state, out var progress))
                return false;

            var quest = _questCatalog.GetById(questId);
            if (quest?.Condition == null || quest.Condition.Count == 0)
                return Reject("missing_quest", state, out result);

            // A level that cannot be read is treated the same as a level that is too low.
            if (!TryGetPlayerLevel(player, out var playerLevel) || playerLevel < quest.MinLevelForStartQuest)
                return Reject("min_level", state, out result);

            if (!IsPlayerWithinQuestNpcRange(player, quest.QuestNpcId))
                return Reject("npc_not_in_range", state, out result);
            // Logged only after the proximity check has passed, so the log records accepted NPC
            // interactions only.
            ServerAuthorityLog.Info(player, state.HeroId, "quest.npc_proximity",
                $"accepted=true operation=start npcId={quest.QuestNpcId}");
            var existing = Get(progress, questId);
            if (existing != null && !existing.IsComplete)
                return Reject("already_active", state, out result);
            if (existing != null && existing.IsComplete && !quest.RepeatQuest)
                return Reject("already_complete", state, out result);

            if (existing == null)
            {
                existing = CreateProgressData(questId);
                progress.QuestProgressData.Add(existing);
            }

            // These resets must match CreateProgressData, so that a restarted repeatable quest
            // begins in the same state as a new one.
            existing.CurrentCondition = 0;
            existing.RewardNpcId = 0;
            existing.ProgressCondition = true;
            existing.IsRewarded = false;
            existing.IsComplete = false;
            existing.CurrentEnemyCount = 0;
            // If the first condition is Collect, items the player already holds count at once. For
            // example, holding 3 of the item gives CurrentItemCount 3 right away.
            existing.CurrentItemCount = ResolveCurrentCollectCount(player, quest.Condition[0]);
            // -1 marks that no step reward is waiting; TryClaimStepReward only accepts an index
            // equal to this field.
            existing.PendingStepRewardConditionIndex = -1;
            return Accept(state, saveQuest: true, includeInventorySnapshot: false, saveInventory: false, out result);
        }

        /// <summary>
        /// Removes the requesting player's active quest progress. Rejects unknown,
        /// inactive or completed quests and persists the change.
        /// </summary>
        public bool TryCancelQuest(PlayerID player, int questId, out QuestCommandResult result)
        {
            result = QuestCommandResult.Rejected("missing_state");
            // A non-positive id or missing player state returns the default result without calling
            // Reject, so nothing is logged for it.
            if (questId <= 0 || !TryGetState(player, out var state, out var progress))
                return false;

            if (_questCatalog.GetById(questId) == null)
                return Reject("missing_quest", state, out result);

            var existing = Get(progress, questId);
            if (existing == null)
                return Reject("quest_not_active", state, out result);
            if (existing.IsComplete)
                return Reject("quest_already_complete", state, out result);

            // The counts before and after removal are logged so the mutation can be traced next to
            // the later persistence log in HandleCancelQuestAsync.
            var previousCount = progress.QuestProgressData.Count;
            progress.QuestProgressData.Remove(existing);
            ServerAuthorityLog.Info(player, state.HeroId, "quest.cancel.mutated",
                $"questId={questId} countBefore={previousCount} countAfter={progress.QuestProgressData.Count}");
            // This saves through SaveQuest as usual. The RPC path then also awaits a flush before
            // replying.
            return Accept(state, saveQuest: true, includeInventorySnapshot: false, saveInventory: false, out result);
        }

        /// <summary>
        /// Only the first quest in catalog order whose current condition is Hunting for this enemy
        /// is credited. A single kill never advances two quests.
        /// </summary>
        public bool TryRegisterKill(PlayerID player, int enemyId, out QuestCommandResult result)
        {
            result = QuestCommandResult.Rejected("missing_state");
            if (enemyId <= 0 || !TryGetState(player, out var state, out var progress))
                return false;

            for (var i = 0; i < _questCatalog.All.Count; i++)
            {
                var quest = _questCatalog.All[i];
                // GetActiveProgress yields null for missing, completed or reward-waiting entries;
                // the catalog's current-condition lookup on that value decides whether the quest
                // is skipped.
                var data = GetActiveProgress(progress, quest);
                var condition = _questCatalog.GetCurrentCondition(data);
                if (condition == null || condition.conditionType != ConditionType.Hunting || condition.EnemyId != enemyId)
                    continue;

                // Clamped so the counter cannot drop below zero. With EnemyCount 3 and a count of
                // 2, this kill makes it 3 and advances the quest immediately, without an NPC
                // visit.
                data.CurrentEnemyCount = Math.Max(0, data.CurrentEnemyCount + 1);
                if (data.CurrentEnemyCount >= condition.EnemyCount)
                    AdvanceOrMarkReward(player, data, quest, condition);

                return Accept(state, saveQuest: true, includeInventorySnapshot: false, saveInventory: false, out result);
            }

            return Reject("no_matching_hunting_quest", state, out result);
        }

        /// <summary>
        /// Unlike kills, this updates every matching quest. It also replaces the count with the bag
        /// snapshot total instead of adding one. Collect conditions only advance later, at an NPC.
        /// </summary>
        public bool TryRegisterCollectItem(PlayerID player, int itemId, out QuestCommandResult result)
        {
            result = QuestCommandResult.Rejected("missing_state");
            if (itemId <= 0 || !TryGetState(player, out var state, out var progress))
                return false;

            var changed = false;
            for (var i = 0; i < _questCatalog.All.Count; i++)
            {
                var quest = _questCatalog.All[i];
                var data = GetActiveProgress(progress, quest);
                var condition = _questCatalog.GetCurrentCondition(data);
                if (condition == null || condition.conditionType != ConditionType.Collect || condition.ItemId != itemId)
                    continue;

                // Because the count is re-read from the bag, it also falls if items were dropped
                // or spent.
                data.CurrentItemCount = ResolveCurrentCollectCount(player, condition);
                changed = true;
            }

            return changed
                ? Accept(state, saveQuest: true, includeInventorySnapshot: false, saveInventory: false, out result)
                : Reject("no_matching_collect_quest", state, out result);
        }

        /// <summary>
        /// Finds the first active quest in catalog order whose current condition can be finished at
        /// this NPC. If consuming collect items fails, it rejects at once and does not try later
        /// quests.
        /// </summary>
        public bool TryAdvanceQuestAtNpc(PlayerID player, int npcId, out QuestCommandResult result)
        {
            result = QuestCommandResult.Rejected("missing_state");
            if (npcId <= 0 || !TryGetState(player, out var state, out var progress))
                return false;
            if (!IsPlayerWithinQuestNpcRange(player, npcId))
                return Reject("npc_not_in_range", state, out result);

            ServerAuthorityLog.Info(player, state.HeroId, "quest.npc_proximity",
                $"accepted=true operation=advance npcId={npcId}");

            for (var i = 0; i < _questCatalog.All.Count; i++)
            {
                var quest = _questCatalog.All[i];
                var data = GetActiveProgress(progress, quest);
                var condition = _questCatalog.GetCurrentCondition(data);
                if (condition == null)
                    continue;
                // CanCompleteAtNpc also writes a refreshed item count into data for Collect
                // conditions, even when it returns false.
                if (!CanCompleteAtNpc(player, npcId, quest, data, condition, out _))
                    continue;

                // Items are consumed before the quest advances, so a failed consume leaves the
                // quest step unchanged.
                if (condition.conditionType == ConditionType.Collect &&
                    !_inventory.TryConsumeItem(player, condition.ItemId, condition.ItemCount))
                    return Reject("missing_collect_items", state, out result);

                AdvanceOrMarkReward(player, data, quest, condition);
                // A Collect step removed items, so the current inventory snapshot is sent back for
                // the client to show the removal.
                return Accept(state, saveQuest: true, includeInventorySnapshot: condition.conditionType == ConditionType.Collect, saveInventory: false, out result);
            }

            return Reject("wrong_npc_or_incomplete", state, out result);
        }

        public bool TryClaimStepReward(PlayerID player, int questId, int conditionIndex, out QuestCommandResult result)
        {
            result = QuestCommandResult.Rejected("missing_state");
            if (!TryGetState(player, out var state, out var progress))
                return false;

            var quest = _questCatalog.GetById(questId);
            var data = Get(progress, questId);
            if (quest?.Condition == null || data == null)
                return Reject("missing_quest", state, out result);
            // The lower-bound check stops a request for -1 from matching the "nothing pending"
            // value -1.
            if (data.PendingStepRewardConditionIndex != conditionIndex || conditionIndex < 0 || conditionIndex >= quest.Condition.Count)
                return Reject("no_pending_step_reward", state, out result);

            var rewards = quest.Condition[conditionIndex]?.StepRewards;
            // When a reward fails partway, the item grants before it are taken back. The pending
            // index stays set, so a retry grants the whole list again.
            if (!TryApplyRewards(_inventory, _itemsData, player, rewards, out var reason))
                return Reject(reason, state, out result);

            data.PendingStepRewardConditionIndex = -1;
            // AdvanceOrMarkReward sets ProgressCondition false while a step reward is pending;
            // claiming it sets the flag back to true.
            data.ProgressCondition = true;
            return Accept(state, saveQuest: true, includeInventorySnapshot: false, saveInventory: true, out result);
        }

        /// <summary>
        /// Pays out a quest whose last condition is done. The player must be at the NPC recorded
        /// when the quest was marked rewardable, or at the quest giver when none was recorded.
        /// </summary>
        public bool TryClaimFinalReward(PlayerID player, int questId, int npcId, out QuestCommandResult result)
        {
            result = QuestCommandResult.Rejected("missing_state");
            if (!TryGetState(player, out var state, out var progress))
                return false;

            var quest = _questCatalog.GetById(questId);
            var data = Get(progress, questId);
            if (quest?.Rewards == null || data == null)
                return Reject("missing_quest", state, out result);
            if (!data.IsRewarded || data.IsComplete)
                return Reject("reward_not_ready", state, out result);

            // RewardNpcId 0 means no specific NPC was recorded, so the quest giver's id is
            // expected.
            var expectedNpc = data.RewardNpcId != 0 ? data.RewardNpcId : quest.QuestNpcId;
            if (npcId != expectedNpc)
                return Reject("wrong_reward_npc", state, out result);
            if (!IsPlayerWithinQuestNpcRange(player, expectedNpc))
                return Reject("npc_not_in_range", state, out result);

            ServerAuthorityLog.Info(player, state.HeroId, "quest.npc_proximity",
                $"accepted=true operation=claim_final_reward npcId={expectedNpc}");

            // With RandomRewards a single entry is drawn per claim, so each claim can grant a
            // different reward.
            var rewards = quest.RandomRewards ? CreateServerRandomRewardList(quest.Rewards) : quest.Rewards;
            if (!TryApplyRewards(_inventory, _itemsData, player, rewards, out var reason))
                return Reject(reason, state, out result);

            // The entry is kept and marked complete. A later start then returns
            // "already_complete", or resets the entry if the quest repeats.
            data.IsComplete = true;
            data.IsRewarded = false;
            data.PendingStepRewardConditionIndex = -1;
            return Accept(state, saveQuest: true, includeInventorySnapshot: false, saveInventory: true, out result);
        }

        public bool TryBuildSnapshot(PlayerID player, out QuestCommandResult result)
        {
            result = QuestCommandResult.Rejected("missing_state");
            // Accept with every flag false only serializes the current quest state; nothing is
            // saved and no inventory is included.
            return TryGetState(player, out var state, out _) && Accept(state, false, false, false, out result);
        }

        #region Client command helpers

        /// <summary>
        /// Request to start a quest using the active server player. Returns true only
        /// when an observing client actually dispatches the request.
        /// </summary>
        public bool StartQuest(int questId)
        {
            // True means only that the request was sent. The server's verdict arrives later
            // through ReturnQuestCommandResultTargetRpc.
            if (questId <= 0 || !CanSendClientCommand()) return false;
            Rpc.RequestStartQuestServerRpc(questId);
            return true;
        }

        public bool CancelQuest(int questId)
        {
            if (questId <= 0 || !CanSendClientCommand()) return false;
            Rpc.RequestCancelQuestServerRpc(questId);
            return true;
        }

        /// <summary>Kill progress belongs to the authoritative encounter system, not the observing client.</summary>
        public bool RegisterKill(int enemyId)
        {
            // Always false and sends nothing; enemyId is ignored.
            return false;
        }

        public bool RegisterCollectItem(int itemId)
        {
            if (itemId <= 0 || !CanSendClientCommand()) return false;
            Rpc.RequestRegisterCollectItemServerRpc(itemId);
            return true;
        }

        public bool AdvanceQuestAtNpc(int npcId)
        {
            if (npcId <= 0 || !CanSendClientCommand()) return false;
            Rpc.RequestAdvanceQuestAtNpcServerRpc(npcId);
            return true;
        }

        public bool ClaimStepReward(int questId, int conditionIndex)
        {
            if (questId <= 0 || conditionIndex < 0 || !CanSendClientCommand()) return false;
            Rpc.RequestClaimStepRewardServerRpc(questId, conditionIndex);
            return true;
        }

        public bool ClaimFinalReward(int questId, int npcId)
        {
            if (questId <= 0 || npcId <= 0 || !CanSendClientCommand()) return false;
            Rpc.RequestClaimFinalRewardServerRpc(questId, npcId);
            return true;
        }

        private bool CanSendClientCommand()
        {
            return _networkManager != null && _networkManager.isClient;
        }

        /// <summary>
        /// Applied only on the target client.
        /// </summary>
        private void ApplyCommandResult(QuestCommandResult result)
        {
            // Rejections also carry a quest snapshot, so a rejected command still resyncs the
            // client's quest view. The status event fires only when ApplySnapshot reports success.
            if (!string.IsNullOrWhiteSpace(result.QuestSnapshotPayload) &&
                _clientQuestProgress.ApplySnapshot(result.QuestSnapshotPayload))
            {
                _events?.OnChangeQuestStatus();
            }

            // Only Accept fills this payload, and only when an inventory snapshot was asked for or
            // the inventory was saved.
            if (!string.IsNullOrWhiteSpace(result.InventorySnapshotPayload))
                Game.GameManager.I?.ApplyInventorySnapshot(result.InventorySnapshotPayload, true, true, false);
            _ = result.Accepted;
        }
        #endregion

        
        /// <summary>
        /// Decides whether the current condition finishes at npcId. A false result caused by the
        /// wrong NPC leaves reason as "accepted", so reason alone cannot tell the cases apart.
        /// </summary>
        private bool CanCompleteAtNpc(
            PlayerID player,
            int npcId,
            QuestSetting quest,
            QuestProgressData progress,
            QuestCondition condition,
            out string reason)
        {
            reason = "accepted";
            switch (condition.conditionType)
            {
                case ConditionType.Hunting:
                    if (progress.CurrentEnemyCount < condition.EnemyCount)
                    {
                        reason = "missing_kills";
                        return false;
                    }
                    // A Hunting step can only be handed in to the quest giver.
                    return npcId == quest.QuestNpcId;
                case ConditionType.Collect:
                    // The stored count is overwritten from the bag snapshot before the comparison,
                    // so the check uses current holdings and not an older value.
                    progress.CurrentItemCount = ResolveCurrentCollectCount(player, condition);
                    if (progress.CurrentItemCount < condition.ItemCount)
                    {
                        reason = "missing_collect_items";
                        return false;
                    }
                    // The hand-in NPC is the condition's NcpId, or the quest giver when that is 0.
                    return npcId == ResolveCollectNpcId(quest, condition);
                case ConditionType.Find:
                    return npcId == condition.NcpId;
                default:
                    reason = "unknown_condition";
                    return false;
            }
        }

        /// <summary>
        /// Moves to the next condition, or marks the quest ready for its final reward. With 3
        /// conditions, CurrentCondition 0 or 1 advances (both are below 2), and 2 takes the else
        /// branch.
        /// </summary>
        private void AdvanceOrMarkReward(
            PlayerID player,
            QuestProgressData progress,
            QuestSetting quest,
            QuestCondition completedCondition)
        {
            if (progress.CurrentCondition < quest.Condition.Count - 1)
            {
                var nextIndex = progress.CurrentCondition + 1;
                var nextCondition = quest.Condition[nextIndex];
                progress.CurrentCondition = nextIndex;
                // If the next condition has step rewards, its index becomes pending and
                // ProgressCondition turns false until TryClaimStepReward runs.
                progress.PendingStepRewardConditionIndex = nextCondition?.StepRewards is { Count: > 0 } ? nextIndex : -1;
                progress.ProgressCondition = progress.PendingStepRewardConditionIndex < 0;
                progress.IsRewarded = false;
                progress.IsComplete = false;
                progress.RewardNpcId = 0;
                progress.CurrentEnemyCount = 0;
                // Counters restart for the new step, and a Collect step is seeded with what the
                // bag already holds.
                progress.CurrentItemCount = ResolveCurrentCollectCount(player, nextCondition);
            }
            else
            {
                // With IsRewarded set, GetActiveProgress drops this quest from the kill, collect
                // and NPC scans. Only TryClaimFinalReward can move it on.
                progress.PendingStepRewardConditionIndex = -1;
                // The reward NPC depends on the kind of condition just finished.
                progress.RewardNpcId = ResolveRewardNpcId(quest, completedCondition);
                progress.IsRewarded = true;
                progress.ProgressCondition = true;
            }
        }

        /// <summary>
        /// Grants items one at a time and adds up all currency into a single grant at the end. For
        /// [item A×2, currency 50, currency 30, item B×1], A and B are granted, then 80 currency.
        /// If B fails, A is consumed back; if the currency fails, both A and B are consumed back.
        /// </summary>
        internal static bool TryApplyRewards(ServerInventoryService inventory, ItemData itemsData, PlayerID player, IReadOnlyList<QuestReward> rewards, out string reason)
        {
            reason = "accepted";
            // A null or empty list counts as success with nothing granted.
            if (rewards == null || rewards.Count == 0)
                return true;

            var currencyTotal = 0;
            var grantedItems = new List<QuestReward>();
            for (var i = 0; i < rewards.Count; i++)
            {
                var reward = rewards[i];
                // Entries that are null or have a non-positive id or count are skipped silently
                // and do not fail the claim.
                if (reward == null || reward.IdReward <= 0 || reward.CountReward <= 0)
                    continue;

                if (reward.IdReward == Game.Bag.BagInventoryHelper.CurrencyItemId)
                {
                    currencyTotal += reward.CountReward;
                    continue;
                }

                // With no item table, a null item is passed on, and TryGrantItem's result decides
                // whether the claim fails.
                var rewardItem = itemsData != null ? itemsData.Get_Item(reward.IdReward) : null;
                if (!inventory.TryGrantItem(player, rewardItem, reward.CountReward))
                {
                    RollbackItemRewards(inventory, player, grantedItems);
                    reason = "item_reward_rejected";
                    return false;
                }
                grantedItems.Add(reward);
            }

            if (currencyTotal > 0 && !inventory.TryGrantCurrency(player, currencyTotal))
            {
                RollbackItemRewards(inventory, player, grantedItems);
                reason = "currency_reward_rejected";
                return false;
            }

            return true;
        }

        private static void RollbackItemRewards(ServerInventoryService inventory, PlayerID player, List<QuestReward> grantedItems)
        {
            // Walks backwards, undoing the most recent grant first.
            for (var i = grantedItems.Count - 1; i >= 0; i--)
                inventory.TryConsumeItem(player, grantedItems[i].IdReward, grantedItems[i].CountReward);
        }

        /// <summary>
        /// Succeeds only when the player has server state and that state holds a QuestProgress
        /// object.
        /// </summary>
        private bool TryGetState(PlayerID player, out ServerPlayerState state, out QuestProgress progress)
        {
            state = null;
            progress = null;
            if (ServerPlayerStateService.Current == null || !ServerPlayerStateService.Current.TryGet(player, out state))
                return false;

            progress = state.Quest;
            return progress != null;
        }

        private bool IsPlayerWithinQuestNpcRange(PlayerID player, int npcId)
        {
            // A player with no hero in the scene is never in range, so the command is rejected as
            // "npc_not_in_range".
            if (npcId <= 0 || !PlayerIdentity<HeroIdentity>.TryGetPlayer(player, out var heroIdentity) || heroIdentity == null)
                return false;

            // Searches all layers (~0) and includes trigger colliders, since NPC interaction zones
            // may be triggers.
            var overlapCount = Physics.OverlapSphereNonAlloc(
                heroIdentity.transform.position,
                QuestNpcInteractionRange,
                _questNpcOverlapBuffer,
                ~0,
                QueryTriggerInteraction.Collide);

            for (var i = 0; i < overlapCount; i++)
            {
                var candidate = _questNpcOverlapBuffer[i];
                // Each slot is cleared as it is read, so the shared buffer does not keep those
                // collider references after the call.
                _questNpcOverlapBuffer[i] = null;
                if (candidate == null)
                    continue;

                // The controller is searched from the collider up through its parents, so child
                // colliders on an NPC's hierarchy also match.
                var npcController = candidate.GetComponentInParent<Npc.NpcController>();
                if (npcController != null && npcController.Id == npcId)
                    return true;
            }

            return false;
        }

        private bool TryGetPlayerLevel(PlayerID player, out int level)
        {
            level = 0;
            if (ServerPlayerStateService.Current != null &&
                ServerPlayerStateService.Current.TryGet(player, out var state) &&
                state.Status != null)
            {
                level = state.Status.playerLevel;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns 0 for a null or non-Collect condition and when the server bag snapshot has no
        /// count for the player.
        /// </summary>
        private int ResolveCurrentCollectCount(PlayerID player, QuestCondition condition)
        {
            if (condition == null || condition.conditionType != ConditionType.Collect)
                return 0;

            return _bagSnapshots != null &&
                   _bagSnapshots.TryGetItemCount(player, condition.ItemId, out var count)
                ? count
                : 0;
        }

        /// <summary>
        /// The quest is saved before serializing, so the payload matches what was saved. Always
        /// returns true, so callers can end with return Accept(...).
        /// </summary>
        private bool Accept(
            ServerPlayerState state,
            bool saveQuest,
            bool includeInventorySnapshot,
            bool saveInventory,
            out QuestCommandResult result)
        {
            if (saveQuest)
                SaveQuest(state);

            var inventoryPayload = string.Empty;
            // The inventory payload is read before the bag snapshot is saved.
            if ((includeInventorySnapshot || saveInventory) && _inventory != null &&
                _inventory.TryGetSnapshotPayload(state.Player, out var payload))
            {
                inventoryPayload = payload;
            }

            if (saveInventory)
                _bagSnapshots?.TrySaveSnapshot(state.Player, null);

            result = new QuestCommandResult(
                accepted: true,
                reason: "accepted",
                questSnapshotPayload: JsonConvert.SerializeObject(state.Quest),
                inventorySnapshotPayload: inventoryPayload);
            ServerAuthorityLog.Info(state.Player, state.HeroId, "quest.command",
                $"accepted=true saveQuest={saveQuest} inventorySnapshot={!string.IsNullOrEmpty(inventoryPayload)} saveInventory={saveInventory}");
            return true;
        }

        /// <summary>
        /// Does not save, yet still sends the current quest state so the client can correct a stale
        /// view. A null state gives an empty payload and logs with a default player and hero 0.
        /// </summary>
        private bool Reject(string reason, ServerPlayerState state, out QuestCommandResult result)
        {
            result = new QuestCommandResult(
                accepted: false,
                reason: reason,
                questSnapshotPayload: state?.Quest != null ? JsonConvert.SerializeObject(state.Quest) : string.Empty,
                inventorySnapshotPayload: string.Empty);
            ServerAuthorityLog.Reject(state?.Player ?? default, state?.HeroId ?? 0, "quest.command", reason);
            return false;
        }

        /// <summary>
        /// Writes the quest back into the player state, then tries to save. A failed save is only
        /// logged, and the command is still reported as accepted.
        /// </summary>
        private static void SaveQuest(ServerPlayerState state)
        {
            if (state?.Quest == null)
                return;

            state.SetQuest(state.Quest);
            if (ServerPlayerStateService.Current != null &&
                ServerPlayerStateService.Current.TrySave(state.Player, state.HeroId))
            {
                ServerAuthorityLog.Info(state.Player, state.HeroId, "quest.persist", "result=success");
            }
            else
            {
                ServerAuthorityLog.Error(state.Player, state.HeroId, "quest.persist", "result=failed");
            }
        }

        /// <summary>
        /// Returns the first entry with a matching QuestId, or null when the list or the progress
        /// is missing.
        /// </summary>
        internal static QuestProgressData Get(QuestProgress progress, int questId)
        {
            if (progress?.QuestProgressData == null)
                return null;

            for (var i = 0; i < progress.QuestProgressData.Count; i++)
            {
                var data = progress.QuestProgressData[i];
                if (data != null && data.QuestId == questId)
                    return data;
            }

            return null;
        }

        /// <summary>
        /// Active means present, not complete and not waiting for the final reward. A null quest
        /// looks up id 0.
        /// </summary>
        private QuestProgressData GetActiveProgress(QuestProgress progress, QuestSetting quest)
        {
            var data = Get(progress, quest?.QuestId ?? 0);
            return data is { IsComplete: false, IsRewarded: false } ? data : null;
        }

        private static QuestProgressData CreateProgressData(int questId)
        {
            return new QuestProgressData
            {
                QuestId = questId,
                CurrentCondition = 0,
                RewardNpcId = 0,
                ProgressCondition = true,
                IsRewarded = false,
                IsComplete = false,
                CurrentEnemyCount = 0,
                CurrentItemCount = 0,
                PendingStepRewardConditionIndex = -1
            };
        }

        /// <summary>Server-side random rewards never mutate the shared reward list.</summary>
        private static List<QuestReward> CreateServerRandomRewardList(IReadOnlyList<QuestReward> rewards)
        {
            if (rewards == null || rewards.Count == 0)
                return null;

            var selected = new List<QuestReward>();
            // The int overload of Random.Range excludes its upper bound, so with 3 rewards the
            // index is 0, 1 or 2.
            selected.Add(rewards[UnityEngine.Random.Range(0, rewards.Count)]);
            return selected;
        }

        private static int ResolveCollectNpcId(QuestSetting quest, QuestCondition condition)
        {
            // Example: NcpId 12 gives 12, and NcpId 0 falls back to the quest giver's id.
            return condition?.NcpId != 0 ? condition.NcpId : quest?.QuestNpcId ?? 0;
        }

        private static int ResolveRewardNpcId(QuestSetting quest, QuestCondition condition)
        {
            if (condition == null)
                return quest?.QuestNpcId ?? 0;

            // Collect and Find send the player to the condition's NPC when one is set. Hunting and
            // any other kind use the quest giver.
            return condition.conditionType switch
            {
                ConditionType.Collect => ResolveCollectNpcId(quest, condition),
                ConditionType.Find => condition.NcpId != 0 ? condition.NcpId : quest?.QuestNpcId ?? 0,
                _ => quest?.QuestNpcId ?? 0
            };
        }

        /// <summary>
        /// requireOwnership is false, so any connected client may call these. The player acted on
        /// is always info.sender and not a client-supplied id.
        /// </summary>
        internal abstract class Rpc
        {
            [ServerRpc(requireOwnership: false)]
            public static void RequestStartQuestServerRpc(int questId, RPCInfo info = default)
            {
                // Even with no service, a rejection is sent back, so the client always gets a
                // reply.
                var result = QuestCommandResult.Rejected("service_unavailable");
                if (Current != null)
                    Current.TryStartQuest(info.sender, questId, out result);
                ReturnQuestCommandResultTargetRpc(info.sender, result);
            }

            [ServerRpc(requireOwnership: false)]
            public static void RequestCancelQuestServerRpc(int questId, RPCInfo info = default)
            {
                // Hero id 0 is logged because the player's state has not been looked up yet.
                ServerAuthorityLog.Info(info.sender, 0, "quest.cancel.rpc_received", $"questId={questId}");
                // Started without awaiting, so the RPC returns at once and the reply is sent after
                // the flush completes.
                HandleCancelQuestAsync(info.sender, questId).Forget();
            }

            private static async UniTaskVoid HandleCancelQuestAsync(PlayerID player, int questId)
            {
                var result = QuestCommandResult.Rejected("service_unavailable");
                // If TryCancelQuest rejects, its result is sent as it is. If it accepts but no
                // state service exists, the else branch turns the result into a rejection. The
                // removal already made in memory stays in place in both of these
                // accepted-but-rejected cases.
                if (Current != null &&
                    Current.TryCancelQuest(player, questId, out result) &&
                    ServerPlayerStateService.Current != null)
                {
                    var saved = await ServerPlayerStateService.Current.FlushPlayerAsync(player, "quest_cancel");
                    ServerAuthorityLog.Info(player, 0, "quest.cancel.persistence",
                        $"questId={questId} result={(saved ? "saved" : "save_failed")}");
                    // The client is told the cancel failed even though its in-memory progress no
                    // longer holds the quest.
                    if (!saved)
                        result = QuestCommandResult.Rejected("persistence_failed");
                }
                else if (result.Accepted)
                {
                    result = QuestCommandResult.Rejected("state_service_unavailable");
                }

                ReturnQuestCommandResultTargetRpc(player, result);
            }

            [ServerRpc(requireOwnership: false)]
            public static void RequestRegisterKillServerRpc(int enemyId, RPCInfo info = default)
            {
                // Kills are never accepted from clients; the reply is always a rejection.
                ReturnQuestCommandResultTargetRpc(info.sender, QuestCommandResult.Rejected("server_only_kill"));
            }

            [ServerRpc(requireOwnership: false)]
            public static void RequestRegisterCollectItemServerRpc(int itemId, RPCInfo info = default)
            {
                var result = QuestCommandResult.Rejected("service_unavailable");
                if (Current != null)
                    Current.TryRegisterCollectItem(info.sender, itemId, out result);
                ReturnQuestCommandResultTargetRpc(info.sender, result);
            }

            [ServerRpc(requireOwnership: false)]
            public static void RequestAdvanceQuestAtNpcServerRpc(int npcId, RPCInfo info = default)
            {
                var result = QuestCommandResult.Rejected("service_unavailable");
                if (Current != null)
                    Current.TryAdvanceQuestAtNpc(info.sender, npcId, out result);
                ReturnQuestCommandResultTargetRpc(info.sender, result);
            }

            [ServerRpc(requireOwnership: false)]
            public static void RequestClaimStepRewardServerRpc(int questId, int conditionIndex, RPCInfo info = default)
            {
                var result = QuestCommandResult.Rejected("service_unavailable");
                if (Current != null)
                    Current.TryClaimStepReward(info.sender, questId, conditionIndex, out result);
                ReturnQuestCommandResultTargetRpc(info.sender, result);
            }

            [ServerRpc(requireOwnership: false)]
            public static void RequestClaimFinalRewardServerRpc(int questId, int npcId, RPCInfo info = default)
            {
                var result = QuestCommandResult.Rejected("service_unavailable");
                if (Current != null)
                    Current.TryClaimFinalReward(info.sender, questId, npcId, out result);
                ReturnQuestCommandResultTargetRpc(info.sender, result);
            }

            [TargetRpc]
            internal static void ReturnQuestCommandResultTargetRpc(PlayerID target, QuestCommandResult result)
            {
                // Runs on the target client, where Current is that client's instance; with no
                // instance there the result is dropped.
                Current?.ApplyCommandResult(result);
            }
        }
    }
}
