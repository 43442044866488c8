/*
 * Keeps the saved per-quest progress records and moves them through a quest's ordered conditions.
 * Every method reads and writes the one QuestProgressData list owned by the injected
 * QuestProgress, and collect conditions read item amounts from the bag progress. StartQuest
 * creates or resets a record, and AddKillCount and ChangeItemCount feed its counters.
 * UpdateQuestProgress is called with the NPC being talked to and checks each catalog quest's
 * current condition. It hands a met condition to AdvanceOrReward, which either steps to the next
 * condition or marks the quest ready for its reward. Changes to records that are not complete
 * update LastChangedQuestId.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using Game.Bag;
using NorroVel.Localizations;
using Newtonsoft.Json;
using SaveData.DataStorage;
using UI.Message;
using UnityEngine;

namespace Game.Quest
{
    public class QuestProgressService
    {
        private readonly QuestProgress _questProgress;
        private readonly BagProgress _bagProgress;
        /// <summary>
        /// Id of the last non-complete quest whose progress changed; cleared when that quest's
        /// record is removed and left unchanged by ApplySnapshot.
        /// </summary>
        private int? _lastChangedQuestId;

        public QuestProgressService(QuestProgress questProgress, BagProgress bagProgress)
        {
            _questProgress = questProgress;
            _bagProgress = bagProgress;
        }

        public QuestProgressData Get(int questId)
        {
            return _questProgress.QuestProgressData.FirstOrDefault(progress => progress.QuestId == questId);
        }

        public int? LastChangedQuestId => _lastChangedQuestId;

        /// <summary>
        /// Appends a fresh record at step 0 only when none exists, so repeated calls return the
        /// same instance.
        /// </summary>
        public QuestProgressData GetOrCreate(int questId)
        {
            var progress = Get(questId);
            if (progress != null)
                return progress;

            progress = CreateProgressData(questId);
            _questProgress.QuestProgressData.Add(progress);
            return progress;
        }

        public void Remove(int questId)
        {
            var progress = Get(questId);
            if (progress == null)
                return;

            _questProgress.QuestProgressData.Remove(progress);
            if (_lastChangedQuestId == questId)
                _lastChangedQuestId = null;
        }

        /// <summary>
        /// Active means present and not complete; list order decides which record is first or last,
        /// and null is returned when none is active.
        /// </summary>
        public QuestProgressData GetActive(bool lastActive = false)
        {
            var activeProgresses = _questProgress.QuestProgressData.Where(progress => progress != null && !progress.IsComplete);
            return lastActive ? activeProgresses.LastOrDefault() : activeProgresses.FirstOrDefault();
        }

        public IReadOnlyList<QuestProgressData> GetAllActive()
        {
            return _questProgress.QuestProgressData
                .Where(progress => progress != null && !progress.IsComplete)
                .ToList();
        }

        /// <summary>
        /// Replaces all records with those in a JSON QuestProgress payload; a blank or malformed
        /// payload, or one without a list, returns false and leaves the current records untouched.
        /// </summary>
        public bool ApplySnapshot(string payload)
        {
            if (string.IsNullOrWhiteSpace(payload))
                return false;

            QuestProgress snapshot;
            try
            {
                snapshot = JsonConvert.DeserializeObject<QuestProgress>(payload);
            }
            catch (JsonException)
            {
                return false;
            }
            if (snapshot?.QuestProgressData == null)
                return false;

            // Clearing and refilling keeps the same list instance that the QuestProgress object
            // holds.
            _questProgress.QuestProgressData.Clear();
            _questProgress.QuestProgressData.AddRange(snapshot.QuestProgressData);
            return true;
        }

        /// <summary>
        /// Quests without conditions are ignored. A stored step index that is still in range is
        /// kept, otherwise the step falls back to 0: a saved index of 3 on a two-condition quest
        /// becomes 0. Counters and reward flags are cleared.
        /// </summary>
        public void StartQuest(int questId, QuestSetting questSetting)
        {
            if (questSetting?.Condition == null || questSetting.Condition.Count == 0)
                return;

            var progress = GetOrCreate(questId);
            progress.IsComplete = false;
            progress.IsRewarded = false;
            progress.ProgressCondition = false;
            progress.PendingStepRewardConditionIndex = -1;
            progress.RewardNpcId = 0;
            if (progress.CurrentCondition < 0 || progress.CurrentCondition >= questSetting.Condition.Count)
                progress.CurrentCondition = 0;
            progress.CurrentEnemyCount = 0;
            progress.CurrentItemCount = 0;

            var condition = questSetting.Condition[progress.CurrentCondition];
            if (condition.conditionType != ConditionType.Collect)
            {
                MarkQuestChanged(progress);
                return;
            }

            // A collect step is seeded from items already in the bag, so 4 owned items toward a
            // target of 5 start the step at 4.
            var bag = _bagProgress?.GetBag(condition.ItemId);
            if (bag != null && bag.item_amount > 0)
                progress.CurrentItemCount = BagInventoryHelper.ClampToInt(bag.item_amount);

            MarkQuestChanged(progress);
        }

        /// <summary>
        /// Returns false when the quest has no record; the count is not capped, so it can pass the
        /// condition's target.
        /// </summary>
        public bool AddKillCount(int questId, int amount = 1)
        {
            var progress = Get(questId);
            if (progress == null)
                return false;

            progress.CurrentEnemyCount += amount;
            MarkQuestChanged(progress);
            return true;
        }

        /// <summary>
        /// The count never drops below zero: 2 with a delta of -5 becomes 0. LastChangedQuestId is
        /// touched only when the stored value changed, so 0 with a delta of -1 marks nothing.
        /// </summary>
        public bool ChangeItemCount(int questId, int delta)
        {
            var progress = Get(questId);
            if (progress == null)
                return false;

            var beforeChange = progress.CurrentItemCount;
            progress.CurrentItemCount += delta;
            if (progress.CurrentItemCount < 0)
                progress.CurrentItemCount = 0;

            if (beforeChange != progress.CurrentItemCount)
                MarkQuestChanged(progress);

            return true;
        }

        /// <summary>
        /// Resyncs the current collect step's count with the bag, using 0 when the item is absent;
        /// out-of-range steps and other condition types are left alone, and the change is not
        /// marked.
        /// </summary>
        public void RefreshCurrentCollectItemCount(QuestSetting questSetting)
        {
            if (questSetting?.Condition == null)
                return;

            var progress = Get(questSetting.QuestId);
            if (progress == null)
                return;

            if (progress.CurrentCondition < 0 || progress.CurrentCondition >= questSetting.Condition.Count)
                return;

            var condition = questSetting.Condition[progress.CurrentCondition];
            if (condition == null || condition.conditionType != ConditionType.Collect)
                return;

            var bag = _bagProgress?.GetBag(condition.ItemId);
            progress.CurrentItemCount = BagInventoryHelper.ClampToInt(bag != null ? bag.item_amount : 0);
        }

        /// <summary>
        /// Scans catalog quests in order and acts on the first one whose current condition is met,
        /// then returns true. At most one quest moves per call, and false means nothing was met for
        /// questNpcId.
        /// </summary>
        public bool UpdateQuestProgress(
            int questNpcId,
            QuestCatalog questCatalog,
            Action<int, int> consumeQuestItems,
            Action<QuestCondition> applyStepRewards = null)
        {
            if (questCatalog == null)
                return false;

            foreach (var setting in questCatalog.All)
            {
                if (setting?.Condition == null || setting.Condition.Count == 0)
                    continue;

                var progress = Get(setting.QuestId);
                // Quests without a record, or already waiting for their reward, are skipped.
                if (progress == null || progress.IsRewarded)
                    continue;

                var condition = setting.Condition.Count > progress.CurrentCondition
                    ? setting.Condition[progress.CurrentCondition]
                    : null;
                if (condition == null)
                    continue;

                switch (condition.conditionType)
                {
                    case ConditionType.Hunting:
                        // Hunting steps complete on an interaction with any NPC once the kill
                        // count reaches the target.
                        if (condition.EnemyCount <= progress.CurrentEnemyCount)
                        {
                            AdvanceOrReward(progress, setting, condition, applyStepRewards);
                            MarkQuestChanged(progress);
                            return true;
                        }
                        break;

                    case ConditionType.Collect:
                    {
                        var bag = _bagProgress?.GetBag(condition.ItemId);
                        progress.CurrentItemCount = BagInventoryHelper.ClampToInt(bag != null ? bag.item_amount : 0);
                        // A condition NPC id of 0 falls back to the quest giver: NcpId 0 with
                        // QuestNpcId 12 means only NPC 12 accepts the items. The count is
                        // refreshed from the bag first, so it reflects items gained or spent
                        // elsewhere.
                        var conditionNpcId = condition.NcpId != 0 ? condition.NcpId : setting.QuestNpcId;
                        if (conditionNpcId == questNpcId && condition.ItemCount <= progress.CurrentItemCount)
                        {
                            // The callback receives the item id and the required count before the
                            // quest advances.
                            consumeQuestItems?.Invoke(condition.ItemId, condition.ItemCount);
                            var advanced = AdvanceOrReward(progress, setting, condition, applyStepRewards);
                            if (advanced)
                                progress.CurrentItemCount = 0;
                            MarkQuestChanged(progress);
                            return true;
                        }
                        break;
                    }

                    case ConditionType.Find:
                        // Find steps match only the condition's own NPC id, with no fallback to
                        // the quest giver.
                        if (condition.NcpId == questNpcId)
                        {
                            AdvanceOrReward(progress, setting, condition, applyStepRewards);
                            MarkQuestChanged(progress);
                            return true;
                        }
                        break;

                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true when the quest stepped to its next condition, and false when the last
        /// condition was finished and the quest became ready for its reward.
        /// </summary>
        private bool AdvanceOrReward(
            QuestProgressData qProgress,
            QuestSetting questSetting,
            QuestCondition completedCondition,
            Action<QuestCondition> applyStepRewards)
        {
            if (qProgress.CurrentCondition < questSetting.Condition.Count - 1)
            {
                var nextConditionIndex = qProgress.CurrentCondition + 1;
                var nextCondition = questSetting.Condition[nextConditionIndex];
                // Flags the new step's index when that step has step rewards; -1 means nothing is
                // pending.
                qProgress.PendingStepRewardConditionIndex =
                    (nextCondition?.StepRewards is { Count: > 0 })
                        ? nextConditionIndex
                        : -1;
                qProgress.CurrentCondition++;
                qProgress.ProgressCondition = false;
                qProgress.IsComplete = false;
                qProgress.IsRewarded = false;
                qProgress.RewardNpcId = 0;
                qProgress.CurrentEnemyCount = 0;
                qProgress.CurrentItemCount = 0;
                if (nextCondition?.conditionType == ConditionType.Collect)
                {
                    var nextBag = _bagProgress?.GetBag(nextCondition.ItemId);
                    if (nextBag != null && nextBag.item_amount > 0)
                        qProgress.CurrentItemCount = BagInventoryHelper.ClampToInt(nextBag.item_amount);
                }
                // Logs the one-based step number against the total, so leaving index 0 of a
                // three-condition quest logs step 2 of 3.
                GLog.I?.AddMessages(GLogMessageType.Quest,
                    LocalizationManager.TranslateKey(LockitKey.log_mess_quest_step),
                    new List<object>
                    {
                        GetQuestLogName(questSetting),
                        qProgress.CurrentCondition + 1,
                        questSetting.Condition.Count,
                    }, Color.cyan);
                return true;
            }

            qProgress.PendingStepRewardConditionIndex = -1;
            // IsRewarded marks the quest as waiting for its reward at RewardNpcId. IsComplete
            // stays false, so the record still counts as active, and UpdateQuestProgress skips it
            // from now on.
            qProgress.RewardNpcId = ResolveRewardNpcId(questSetting, completedCondition);
            qProgress.IsRewarded = true;
            GLog.I?.AddMessages(GLogMessageType.Quest,
                LocalizationManager.TranslateKey(LockitKey.log_mess_quest_reward_ready),
                new List<object>
                {
                    GetQuestLogName(questSetting),
                }, Color.cyan);
            return false;
        }

        private static QuestProgressData CreateProgressData(int questId)
        {
            return new QuestProgressData
            {
                QuestId = questId,
                CurrentCondition = 0,
                RewardNpcId = 0,
                IsComplete = false,
                CurrentEnemyCount = 0,
                CurrentItemCount = 0
            };
        }

        /// <summary>
        /// Collect and Find conditions give the reward at their own NPC when one is set, otherwise
        /// at the quest giver; Hunting uses the quest giver. A null setting yields 0.
        /// </summary>
        private static int ResolveRewardNpcId(QuestSetting questSetting, QuestCondition completedCondition)
        {
            if (completedCondition == null)
                return questSetting?.QuestNpcId ?? 0;

            return completedCondition.conditionType switch
            {
                ConditionType.Collect => completedCondition.NcpId != 0
                    ? completedCondition.NcpId
                    : (questSetting?.QuestNpcId ?? 0),
                ConditionType.Find => completedCondition.NcpId != 0
                    ? completedCondition.NcpId
                    : (questSetting?.QuestNpcId ?? 0),
                _ => questSetting?.QuestNpcId ?? 0
            };
        }

        /// <summary>
        /// Completed quests and null records never become the last changed quest.
        /// </summary>
        private void MarkQuestChanged(QuestProgressData progressData)
        {
            if (progressData == null || progressData.IsComplete)
                return;

            _lastChangedQuestId = progressData.QuestId;
        }

        /// <summary>
        /// Prefers the translated quest name, then "Unknown" for a missing setting, then the id,
        /// such as "#42".
        /// </summary>
        private static string GetQuestLogName(QuestSetting questSetting)
        {
            if (!string.IsNullOrWhiteSpace(questSetting?.QuestName))
                return LocalizationManager.TranslateKey(questSetting.QuestName);
            if (questSetting == null)
                return "Unknown";
            return $"#{questSetting.QuestId}";
        }
    }
}
