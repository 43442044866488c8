/*
 * Holds a fixed list of quest settings and answers lookups over it: a quest by id, a condition by
 * quest and index, and the condition that a progress record currently points at. The three query
 * methods walk every setting, fetch that quest's progress from the QuestProgressService they are
 * given, and sort it by its state flags. GetNpcQuests decides which quests an NPC should list, and
 * the two GetActiveQuestsBy methods find unfinished quests whose current step collects a given
 * item or hunts a given enemy. Nothing is cached between calls, so results follow the progress
 * service as it changes.
 */
using System.Collections.Generic;
using System.Linq;
using PurrNet;
using SaveData.DataStorage;

namespace Game.Quest
{
    public class QuestCatalog
    {
        /// <summary>
        /// Filled once in the constructor through ToList, so later changes to the source collection
        /// do not reach the catalog.
        /// </summary>
        private readonly List<QuestSetting> _questSettings;

        public QuestCatalog(IEnumerable<QuestSetting> questSettings)
        {
            // A null input gives an empty catalog: HasAny is false and every query returns null or
            // an empty list.
            _questSettings = questSettings != null
                ? questSettings.ToList()
                : new List<QuestSetting>();
        }

        public bool HasAny => _questSettings.Count > 0;
        public IReadOnlyList<QuestSetting> All => _questSettings;

        public QuestSetting GetById(int questId)
        {
            // Linear search. If several settings share an id, the first in list order wins, and an
            // unknown id returns null.
            return _questSettings.FirstOrDefault(q => q.QuestId == questId);
        }

        public QuestCondition GetCondition(int questId, int conditionIndex)
        {
            var questSetting = GetById(questId);
            if (questSetting?.Condition == null)
                return null;

            // An out-of-range index returns null instead of throwing. For example, with 3
            // conditions, index 3 (one past the last step) yields null.
            if (conditionIndex < 0 || conditionIndex >= questSetting.Condition.Count)
                return null;

            return questSetting.Condition[conditionIndex];
        }

        public QuestCondition GetCurrentCondition(QuestProgressData progressData)
        {
            if (progressData == null)
                return null;

            return GetCondition(progressData.QuestId, progressData.CurrentCondition);
        }

        /// <summary>
        /// Returns the quests this NPC should show, with in-progress ones first and then the ones
        /// it can offer to start. Every branch below ends with continue, so a quest lands in at
        /// most one list and the order of the checks decides which.
        /// </summary>
        public List<QuestSetting> GetNpcQuests(int npcId, QuestProgressService questProgressService, int playerLevel)
        {
            if (questProgressService == null)
                return new List<QuestSetting>();

            var availableQuests = new List<QuestSetting>();
            var startableQuests = new List<QuestSetting>();

            foreach (var questSetting in _questSettings)
            {
                // The level gate applies in every state, including quests that are already in
                // progress.
                if (playerLevel < questSetting.MinLevelForStartQuest)
                    continue;

                var progressData = questProgressService.Get(questSetting.QuestId);
                if (progressData == null)
                {
                    if (questSetting.QuestNpcId == npcId)
                        startableQuests.Add(questSetting);
                    continue;
                }

                // A completed quest comes back only as startable, and only when it repeats and
                // this NPC gives it.
                if (progressData.IsComplete)
                {
                    if (questSetting.RepeatQuest && questSetting.QuestNpcId == npcId)
                        startableQuests.Add(questSetting);
                    continue;
                }

                if (progressData.IsRewarded)
                {
                    // A RewardNpcId of 0 falls back to the quest giver.
                    var rewardNpcId = progressData.RewardNpcId != 0
                        ? progressData.RewardNpcId
                        : questSetting.QuestNpcId;

                    if (rewardNpcId == npcId)
                        availableQuests.Add(questSetting);
                    continue;
                }

                // A pending step reward is checked before the current condition. The NPC comes
                // from the condition one before the stored index.
                if (progressData.PendingStepRewardConditionIndex >= 0 &&
                    ResolvePendingRewardNpcId(questSetting, progressData) == npcId)
                {
                    availableQuests.Add(questSetting);
                    continue;
                }

                // On the first step, the quest giver lists the quest whatever the condition type.
                if (progressData.CurrentCondition == 0 && questSetting.QuestNpcId == npcId)
                {
                    availableQuests.Add(questSetting);
                    continue;
                }

                var currentCondition = GetCurrentCondition(progressData);
                if (currentCondition == null)
                    continue;

                // The nonzero check keeps an unset NcpId from matching an NPC id of 0.
                if (currentCondition.conditionType == ConditionType.Find &&
                    currentCondition.NcpId == npcId &&
                    currentCondition.NcpId != 0)
                {
                    availableQuests.Add(questSetting);
                    continue;
                }

                // The quest is listed at the collecting NPC however many items are held.
                // QuestNpcContactResolver adds the item-count check.
                if (currentCondition.conditionType == ConditionType.Collect)
                {
                    var collectNpcId = ResolveCollectNpcId(questSetting, currentCondition);
                    if (collectNpcId == npcId)
                        availableQuests.Add(questSetting);
                }
            }

            // Startable quests are placed after the quests already in progress.
            availableQuests.AddRange(startableQuests);
            return availableQuests;
        }

        /// <summary>
        /// Only the current condition is matched, so an item needed in a later step does not count
        /// yet.
        /// </summary>
        public List<QuestSetting> GetActiveQuestsByItemId(int itemId, QuestProgressService questProgressService)
        {
            if (questProgressService == null)
                return new List<QuestSetting>();

            var result = new List<QuestSetting>();
            foreach (var questSetting in _questSettings)
            {
                var progressData = questProgressService.Get(questSetting.QuestId);
                if (progressData == null || progressData.IsComplete)
                    continue;

                var currentCondition = GetCurrentCondition(progressData);
                if (currentCondition == null || currentCondition.conditionType != ConditionType.Collect)
                    continue;

                if (currentCondition.ItemId != itemId)
                    continue;

                result.Add(questSetting);
            }

            return result;
        }

        public List<QuestSetting> GetActiveQuestsByEnemyId(int enemyId, QuestProgressService questProgressService)
        {
            if (questProgressService == null)
                return new List<QuestSetting>();

            var result = new List<QuestSetting>();
            foreach (var questSetting in _questSettings)
            {
                var progressData = questProgressService.Get(questSetting.QuestId);
                if (progressData == null || progressData.IsComplete)
                    continue;

                var currentCondition = GetCurrentCondition(progressData);
                if (currentCondition == null || currentCondition.conditionType != ConditionType.Hunting)
                    continue;

                if (currentCondition.EnemyId != enemyId)
                    continue;

                result.Add(questSetting);
            }

            return result;
        }

        /// <summary>
        /// Uses the condition's own NPC, or the quest giver when that is 0. It returns 0 when
        /// neither is available.
        /// </summary>
        private static int ResolveCollectNpcId(QuestSetting questSetting, QuestCondition condition)
        {
            if (condition == null)
                return 0;

            return condition.NcpId != 0 ? condition.NcpId : questSetting?.QuestNpcId ?? 0;
        }

        /// <summary>
        /// The stored index is one past the step whose reward is pending. For example,
        /// PendingStepRewardConditionIndex 2 resolves from Condition[1], and 0 gives stepIndex -1,
        /// which falls back to the quest giver.
        /// </summary>
        private static int ResolvePendingRewardNpcId(QuestSetting questSetting, QuestProgressData progressData)
        {
            if (questSetting?.Condition == null || progressData == null)
                return 0;

            var stepIndex = progressData.PendingStepRewardConditionIndex - 1;
            if (stepIndex < 0 || stepIndex >= questSetting.Condition.Count)
                return questSetting.QuestNpcId;

            var condition = questSetting.Condition[stepIndex];
            // Only Collect and Find steps name their own NPC. A null condition or any other type
            // goes to the quest giver.
            return condition == null
                ? questSetting.QuestNpcId
                : condition.conditionType switch
                {
                    ConditionType.Collect => ResolveCollectNpcId(questSetting, condition),
                    ConditionType.Find => condition.NcpId != 0 ? condition.NcpId : questSetting.QuestNpcId,
                    _ => questSetting.QuestNpcId
                };
        }
    }
}
