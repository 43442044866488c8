/*
 * Grants quest rewards on the client and has the server approve a reward claim before it is paid.
 * A client calls ValidateClaimAsync, which stores a completion source under a new request id and
 * sends a server RPC. The server checks the claim in TryValidateClaimOnServer, either through
 * ServerQuestService or through its own catalog and progress checks, then grants the rewards and
 * replies with a target RPC carrying an inventory snapshot. The reply reaches the instance held in
 * the static Current, whose HandleValidationResponse applies the snapshot and completes the
 * waiting task. ApplyRewards grants rewards locally, QuestSetting holds a quest's data, and
 * QuestTextParser turns bracket tags in quest text into colored rich text.
 */
using Cysharp.Threading.Tasks;
using PurrNet;
using PurrNet.Modules;
using PurrNet.Packing;
using PurrNet.Transports;
using System;
using System.Collections.Generic;
using Menu;
using NorroVel.Localizations;
using SaveData.DataStorage;
using Server;
using UI.Message;
using UnityEngine;
using VContainer;

namespace Game.Quest
{
    /// <summary>
    /// Instance state (pending requests, item data, inventory) serves the client side; the static
    /// members serve the server side and the RPC reply path, which has no instance of its own.
    /// </summary>
    public class QuestRewardService
    {
        /// <summary>
        /// Result of a claim check; only Accepted is carried, and the server's reason string is not
        /// kept.
        /// </summary>
        public readonly struct ClaimValidationResult
        {
            public ClaimValidationResult(bool accepted)
            {
                Accepted = accepted;
            }

            public bool Accepted { get; }

            public static readonly ClaimValidationResult Rejected = new ClaimValidationResult(false);
        }

        /// <summary>
        /// How long a client waits for the server's reply before treating the claim as rejected.
        /// </summary>
        private static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(10);
        private readonly ItemData _itemsData;
        private readonly QuestInventoryService _questInventoryService;
        /// <summary>
        /// Maps a request id to the task waiting on it; an entry is removed when the reply arrives
        /// or when the wait times out, whichever comes first.
        /// </summary>
        private readonly Dictionary<int, UniTaskCompletionSource<ClaimValidationResult>> _pendingRequests = new Dictionary<int, UniTaskCompletionSource<ClaimValidationResult>>();
        /// <summary>
        /// Incremented before use, so the first request id is 1; ids are unique only within one
        /// instance.
        /// </summary>
        private int _nextRequestId;
        /// <summary>
        /// Set by ConfigureServerValidation and read only by the server's fallback checks, which
        /// run when ServerQuestService isn't running.
        /// </summary>
        private static QuestCatalog ServerQuestCatalog { get; set; }
        private static ItemData ServerItemsData { get; set; }
        /// <summary>
        /// The instance the TargetRpc reply is routed to; the last instance injected wins, and with
        /// none set, replies are dropped.
        /// </summary>
        private static QuestRewardService Current { get; set; }

        [Inject] private NetworkManager NetworkManager { get; set; }

        public QuestRewardService(ItemData itemsData, QuestInventoryService questInventoryService)
        {
            _itemsData = itemsData;
            _questInventoryService = questInventoryService;
        }

        /// <summary>
        /// Must be called on the server before claims arrive if ServerQuestService.Current may be
        /// null; otherwise every fallback claim fails with "missing_gate_data".
        /// </summary>
        public static void ConfigureServerValidation(QuestCatalog questCatalog, ItemData itemsData)
        {
            ServerQuestCatalog = questCatalog;
            ServerItemsData = itemsData;
        }

        /// <summary>
        /// VContainer calls this after construction, which makes the injected instance reachable
        /// from the static RPC handler.
        /// </summary>
        [Inject]
        private void BindCurrentInstance()
        {
            Current = this;
        }

        /// <summary>
        /// A conditionIndex of zero or more claims that condition's step reward; a negative one
        /// claims the quest's final reward.
        /// </summary>
        public async UniTask<ClaimValidationResult> ValidateClaimAsync(int questId, int conditionIndex)
        {
            if (questId <= 0)
                return ClaimValidationResult.Rejected;

            // Without a network manager, or on a peer that isn't a client, the claim is accepted
            // without asking the server.
            if (NetworkManager == null || !NetworkManager.isClient)
                return new ClaimValidationResult(true);

            int requestId = ++_nextRequestId;
            var source = new UniTaskCompletionSource<ClaimValidationResult>();
            // Registered before the RPC is sent, so even a fast reply finds its source.
            _pendingRequests[requestId] = source;

            Rpc.RequestValidateClaimQuestRewardServerRpc(requestId, questId, conditionIndex);
            // TimeoutWithoutException yields (timed out, result). A reply resolves the source and
            // removes the entry itself, so only a timeout reaches the removal below, and a reply
            // arriving after that is ignored.
            var result = await source.Task.TimeoutWithoutException(RequestTimeout);
            if (!result.Item1)
                return result.Item2;

            _pendingRequests.Remove(requestId);
            return ClaimValidationResult.Rejected;
        }

        /// <summary>
        /// With RandomRewards set, one entry from Rewards is picked at random; otherwise every
        /// entry with a positive IdReward is granted.
        /// </summary>
        public void ApplyRewards(QuestSetting quest)
        {
            if (quest == null || quest.Rewards == null) return;

            if (quest.RandomRewards)
            {
                // Pick one random reward
                var randomReward = quest.Rewards[UnityEngine.Random.Range(0, quest.Rewards.Count)];
                // The picked entry isn't filtered here; ApplyReward ignores it if its IdReward
                // isn't positive, so that roll grants nothing.
                ApplyReward(randomReward);
                return;
            }

            // Apply ALL rewards
            foreach (var reward in quest.Rewards)
            {
                if (reward.IdReward <= 0) continue;
                ApplyReward(reward);
            }
        }

        /// <summary>
        /// Grants every non-null entry with a positive IdReward, with no random pick.
        /// </summary>
        public void ApplyRewards(IReadOnlyList<QuestReward> rewards)
        {
            if (rewards == null) return;

            for (int i = 0; i < rewards.Count; i++)
            {
                var reward = rewards[i];
                if (reward == null || reward.IdReward <= 0)
                    continue;

                ApplyReward(reward);
            }
        }

        /// <summary>
        /// Currency goes to money, and any other id is looked up in the item data and added to the
        /// bag; each grant writes a green line to the game log with its count.
        /// </summary>
        private void ApplyReward(QuestReward questReward)
        {
            if (questReward == null || questReward.IdReward <= 0)
                return;

            // Handle currency rewards (e.g. Adena, id = 4001)
            if (questReward.IdReward == Game.Bag.BagInventoryHelper.CurrencyItemId)
            {
                _questInventoryService.AddMoney(questReward.CountReward);

                GLog.I?.AddMessages(
                    GLogMessageType.System,
                    LocalizationManager.TranslateKey(LockitKey.log_mess_quest_reward_adena),
                    new List<object>() { questReward.CountReward },
                    Color.green
                );
                return;
            }

            // Handle normal item rewards
            var reward = _itemsData.Get_Item(questReward.IdReward);
            // An id missing from the item data grants nothing and logs nothing.
            if (reward == null)
                return;

            _questInventoryService.PickupItem(reward, questReward.CountReward);

            GLog.I?.AddMessages(
                GLogMessageType.System,
                LocalizationManager.TranslateKey(LockitKey.log_mess_quest_reward_item),
                new List<object>()
                {
                    questReward.CountReward,
                    reward.item_Name
                },
                Color.green
            );
        }

        /// <summary>
        /// questId, conditionIndex and reason arrive with the reply but aren't used; a rejection
        /// shows one fixed localized message.
        /// </summary>
        private void HandleValidationResponse(int requestId, int questId, int conditionIndex, bool accepted, string reason, string snapshotPayload)
        {
            // Unknown ids, including ones already dropped by a timeout, are ignored.
            if (!_pendingRequests.TryGetValue(requestId, out var source))
                return;

            _pendingRequests.Remove(requestId);
            if (!accepted)
            {
                GLog.I?.AddMessages(
                    GLogMessageType.Validation,
                    LocalizationManager.TranslateKey(LockitKey.log_mess_quest_reward_rejected),
                    Color.yellow
                );
            }
            else if (!string.IsNullOrWhiteSpace(snapshotPayload))
            {
                // The server's snapshot replaces money and bag on the client and leaves the
                // warehouse as it is; an accepted reply with a blank payload changes nothing here.
                GameManager.I?.ApplyInventorySnapshot(snapshotPayload, changeMoney: true, changeBag: true, changeWarehouse: false);
            }

            source.TrySetResult(new ClaimValidationResult(accepted));
        }

        /// <summary>
        /// Runs on the server for the player who sent the RPC; returns whether the claim was paid,
        /// with a reason code and, on success, the player's inventory snapshot for the client.
        /// </summary>
        private static bool TryValidateClaimOnServer(PlayerID player, int questId, int conditionIndex, out string reason, out string snapshotPayload)
        {
            reason = "accepted";
            snapshotPayload = string.Empty;

            var questService = ServerQuestService.Current;
            // When ServerQuestService is running, it alone decides and pays the claim and the
            // checks below are skipped; a final claim passes npc id 0.
            if (questService != null)
            {
                bool questAccepted = conditionIndex >= 0
                    ? questService.TryClaimStepReward(player, questId, conditionIndex, out var commandResult)
                    : questService.TryClaimFinalReward(player, questId, npcId: 0, result: out commandResult);
                reason = commandResult.Reason;
                snapshotPayload = commandResult.InventorySnapshotPayload;
                return questAccepted;
            }

            // The fallback below works from the static catalog and item data, and rejects with a
            // reason code at the first check that fails.
            if (ServerQuestCatalog == null || ServerItemsData == null)
            {
                reason = "missing_gate_data";
                return false;
            }

            var quest = ServerQuestCatalog.GetById(questId);
            if (quest?.Condition == null || quest.Condition.Count == 0)
            {
                reason = "missing_quest";
                return false;
            }

            // Checked for step claims too, so a quest with step rewards but no final rewards
            // rejects every claim here.
            if (quest.Rewards == null || quest.Rewards.Count == 0)
            {
                reason = "missing_reward";
                return false;
            }

            var snapshotService = ServerBagSnapshotService.Current;
            if (snapshotService == null)
            {
                reason = "missing_snapshot_service";
                return false;
            }

            if (!snapshotService.TryGetPlayerLevel(player, out var level))
            {
                reason = "missing_player_level";
                return false;
            }

            // Example: MinLevelForStartQuest 20 and a stored level of 19 rejects with "min_level".
            if (level < quest.MinLevelForStartQuest)
            {
                reason = "min_level";
                return false;
            }

            // The player's stored progress says which reward is owed, and a paid claim is marked
            // in it as ServerQuestService marks it, so each reward is paid once.
            QuestProgressData progress = null;
            // progress stays null when no player state is found, and the validators below then
            // reject the claim.
            if (ServerPlayerStateService.Current != null && ServerPlayerStateService.Current.TryGet(player, out var state))
                progress = ServerQuestService.Get(state.Quest, questId);

            if (conditionIndex >= 0)
            {
                if (!ValidateStepReward(quest, progress, conditionIndex, out reason))
                    return false;

                if (!TryApplyQuestRewardsOnServer(player, quest.Condition[conditionIndex].StepRewards, out reason, out snapshotPayload))
                    return false;

                // Reached only after ValidateStepReward, so progress is non-null; clearing the
                // pending index makes a repeat claim of the same step fail with
                // "no_pending_step_reward".
                progress.PendingStepRewardConditionIndex = -1;
                progress.ProgressCondition = true;
                return true;
            }

            // The random pick is made on the server for each claim, so the client learns what it
            // got only from the snapshot.
            var finalRewards = quest.RandomRewards
                ? new List<QuestReward> { quest.Rewards[UnityEngine.Random.Range(0, quest.Rewards.Count)] }
                : quest.Rewards;
            if (!ValidateFinalReward(quest, progress, out reason))
                return false;

            if (!TryApplyQuestRewardsOnServer(player, finalRewards, out reason, out snapshotPayload))
                return false;

            // Final claims need IsRewarded set and IsComplete clear; flipping both here makes a
            // second claim fail with "reward_not_ready".
            progress.IsComplete = true;
            progress.IsRewarded = false;
            progress.PendingStepRewardConditionIndex = -1;
            return true;
        }

        /// <summary>
        /// Grants a list of rewards through ServerQuestService and reads back the player's
        /// inventory snapshot; a null or empty list succeeds with no grant and an empty payload.
        /// </summary>
        private static bool TryApplyQuestRewardsOnServer(PlayerID player, IReadOnlyList<QuestReward> rewards, out string reason, out string snapshotPayload)
        {
            reason = "accepted";
            snapshotPayload = string.Empty;
            if (rewards == null || rewards.Count == 0)
                return true;

            var inventoryService = ServerInventoryService.Current;
            if (inventoryService == null)
            {
                reason = "missing_inventory_service";
                return false;
            }

            // Currency is granted after the items, and the items granted are taken back when a
            // later grant fails, so a rejected claim grants nothing.
            if (!ServerQuestService.TryApplyRewards(inventoryService, ServerItemsData, player, rewards, out reason))
                return false;

            if (!inventoryService.TryGetSnapshotPayload(player, out snapshotPayload))
            {
                reason = "missing_inventory_snapshot";
                return false;
            }

            // Stores the updated bag; its result isn't checked, so the claim stays accepted either
            // way.
            ServerBagSnapshotService.Current?.TrySaveSnapshot(player, null);
            return true;
        }

        /// <summary>
        /// Example: with three conditions, index 3 fails with "invalid_condition"; index 1 passes
        /// only if progress has PendingStepRewardConditionIndex 1 and condition 1 has step rewards.
        /// </summary>
        private static bool ValidateStepReward(QuestSetting quest, QuestProgressData progress, int conditionIndex, out string reason)
        {
            reason = "accepted";
            if (conditionIndex < 0 || conditionIndex >= quest.Condition.Count)
            {
                reason = "invalid_condition";
                return false;
            }

            if (progress == null || progress.PendingStepRewardConditionIndex != conditionIndex)
            {
                reason = "no_pending_step_reward";
                return false;
            }

            var rewards = quest.Condition[conditionIndex]?.StepRewards;
            if (rewards != null && rewards.Count > 0)
                return true;

            reason = "missing_step_reward";
            return false;
        }

        private static bool ValidateFinalReward(QuestSetting quest, QuestProgressData progress, out string reason)
        {
            reason = "accepted";
            // TryValidateClaimOnServer has already rejected quests with no conditions, so this
            // index is at least 0.
            int lastConditionIndex = quest.Condition.Count - 1;
            if (quest.Condition[lastConditionIndex] == null)
            {
                reason = "missing_final_condition";
                return false;
            }

            if (progress == null || !progress.IsRewarded || progress.IsComplete)
            {
                reason = "reward_not_ready";
                return false;
            }

            return true;
        }

        internal abstract class Rpc
        {
            [ServerRpc]
            public static void RequestValidateClaimQuestRewardServerRpc(int requestId, int questId, int conditionIndex, RPCInfo info = default)
            {
                // The player comes from info.sender rather than from a parameter, and the reply
                // goes back to that same player.
                bool accepted = TryValidateClaimOnServer(info.sender, questId, conditionIndex, out var reason, out var snapshotPayload);
                ReturnValidateClaimQuestRewardTargetRpc(info.sender, requestId, questId, conditionIndex, accepted, reason, snapshotPayload);
            }

            [TargetRpc]
            public static void ReturnValidateClaimQuestRewardTargetRpc(PlayerID target, int requestId, int questId, int conditionIndex, bool accepted, string reason, string snapshotPayload)
            {
                Current?.HandleValidationResponse(requestId, questId, conditionIndex, accepted, reason, snapshotPayload);
            }
        }
    }

    /// <summary>
    /// Serializable quest definition; PurrNet compares instances through PurrEquals.
    /// </summary>
    [System.Serializable]
    public class QuestSetting : IPurrEquatable<QuestSetting>
    {
        public int QuestId;
        public string QuestName;
        public int QuestNpcId;

        public int MinLevelForStartQuest;

        public Texture2D QuestIconTexture;


        /// <summary>
        /// Stored on its own and compared in PurrEquals; nothing here ties it to Condition.Count,
        /// and SizeRewards likewise stands apart from Rewards.Count.
        /// </summary>
        public int SizeConditions;
        public List<QuestCondition> Condition;

        public string QuestRewardDescription;

        // New reward system
        public bool RandomRewards;               // false = give all rewards, true = random one
        public bool RepeatQuest;

        public List<QuestReward> Rewards;
        public int SizeRewards;

        /// <summary>
        /// Starts both lists empty so a newly built setting has non-null Rewards and Condition.
        /// </summary>
        public QuestSetting()
        {
            Rewards = new List<QuestReward>();
            Condition = new List<QuestCondition>();
        }

        /// <summary>
        /// Two settings are equal only if all twelve fields match, with the texture and both lists
        /// compared through PurrEquality.
        /// </summary>
        public bool PurrEquals(QuestSetting other)
        {
            if (other.QuestId != QuestId
            || other.QuestName != QuestName
            || other.QuestNpcId != QuestNpcId
            || other.MinLevelForStartQuest != MinLevelForStartQuest
            || !PurrEquality<Texture2D>.Equals(other.QuestIconTexture, QuestIconTexture)
            || other.SizeConditions != SizeConditions
            || !PurrEquality<List<QuestCondition>>.Equals(other.Condition, Condition)
            || other.QuestRewardDescription != QuestRewardDescription
            || other.RandomRewards != RandomRewards
            || other.RepeatQuest != RepeatQuest
            || !PurrEquality<List<QuestReward>>.Equals(other.Rewards, Rewards)
            || other.SizeRewards != SizeRewards)
                return false;
            return true;
        }
    }

    /// <summary>
    /// Replaces [tag] and [tag=param] markers in quest text with values from registered handlers,
    /// each wrapped in bold color tags.
    /// </summary>
    public class QuestTextParser
    {
        private const string DefaultParsedTagColorHex = "FFD392";

        /// <summary>
        /// Used only when the constructor gets no color table; a table passed in replaces this one
        /// entirely rather than merging with it.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, string> DefaultTagColors =
            new Dictionary<string, string>
            {
                ["id"] = DefaultParsedTagColorHex,
                ["npc"] = "8DD8FF",
                ["count"] = "F3974B"
            };

        /// <summary>
        /// Backs the count tag: receives the parsed id and returns the number to show.
        /// </summary>
        private readonly Func<int, int> _getQuestCondition; // example: id -> player count
        private readonly string _defaultParsedTagColorHex;
        private readonly IReadOnlyDictionary<string, string> _tagColors;
        /// <summary>
        /// Keyed by tag name with the default comparer, so tag names match case-sensitively.
        /// </summary>
        private readonly Dictionary<string, Func<string, string>> tagHandlers = new Dictionary<string, Func<string, string>>();


        public QuestTextParser(Func<int, int> getQuestCondition, IReadOnlyDictionary<string, string> tagColors = null, string defaultParsedTagColorHex = DefaultParsedTagColorHex)
        {
            _getQuestCondition = getQuestCondition;
            _defaultParsedTagColorHex = defaultParsedTagColorHex;
            _tagColors = tagColors ?? DefaultTagColors;

            // register built-in tags
            RegisterTag("id", id => ItemData.instance.Get_Item(int.Parse(id)).ItemName);
            RegisterTag("npc", id => LocalizationManager.TranslateKey($"npc_{id}_name"));
            // If no callback was given, the ?. chain yields null and the tag shows "0".
            RegisterTag("count", id => _getQuestCondition?.Invoke(int.Parse(id)).ToString() ?? "0");
        }

        /// <summary>
        /// A later registration under the same name replaces the earlier handler, built-in ones
        /// included.
        /// </summary>
        public void RegisterTag(string tagName, Func<string, string> handler)
        {
            tagHandlers[tagName] = handler;
        }

        public string Parse(string input)
        {
            if (string.IsNullOrEmpty(input))
                return input;

            // Group 1 is the tag name and group 3 the text after "=" up to the next "]". Example:
            // "Bring [count=7] to [npc=12]" calls the count handler with "7" and the npc handler
            // with "12"; if the callback returns 3, the first becomes
            // <b><color=#F3974B>3</color></b>.
            return System.Text.RegularExpressions.Regex.Replace(input, @"\[(\w+)(=([^\]]+))?\]", match =>
            {
                string tag = match.Groups[1].Value;
                // A tag without "=" hands its handler null.
                string param = match.Groups[3].Success ? match.Groups[3].Value : null;

                if (tagHandlers.TryGetValue(tag, out var handler))
                {
                    string value = handler(param);
                    return WrapWithColor(value, tag);
                }

                return match.Value; // leave unknown tags unchanged
            });
        }

        /// <summary>
        /// Empty values stay unwrapped; a tag without its own color uses the default, and a blank
        /// color leaves the value plain.
        /// </summary>
        private string WrapWithColor(string value, string tag)
        {
            if (string.IsNullOrEmpty(value))
                return value;

            string colorHex = _tagColors != null && _tagColors.TryGetValue(tag, out string mappedColor)
                ? mappedColor
                : _defaultParsedTagColorHex;

            if (string.IsNullOrWhiteSpace(colorHex))
                return value;

            return $"<b><color=#{colorHex}>{value}</color></b>";
        }
    }
}
