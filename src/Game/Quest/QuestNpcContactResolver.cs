/*
 * Works out what one NPC should offer the player in quest dialogue. GetContactsForNpc asks
 * QuestCatalog.GetNpcQuests for that NPC's list and keeps only the first entry. ResolveContact
 * then re-reads that quest's progress and classifies it as a start offer, a reward turn-in, or a
 * progress talk for a Find or Collect step. QuestNpcContact carries the quest, NPC, step index and
 * kind of that one interaction.
 */
using System.Collections.Generic;
using PurrNet;
using SaveData.DataStorage;

namespace Game.Quest
{
    public sealed class QuestNpcContact
    {
        public int QuestId;
        public int NpcId;
        /// <summary>
        /// Set to -1 for a start offer, to the condition count for a turn-in, and otherwise to the
        /// current condition index.
        /// </summary>
        public int StepIndex;
        public QuestNpcContactKind Kind;
    }

    public class QuestNpcContactResolver
    {
        private readonly QuestCatalog _questCatalog;
        private readonly QuestProgressService _questProgressService;

        public QuestNpcContactResolver(QuestCatalog questCatalog, QuestProgressService questProgressService)
        {
            _questCatalog = questCatalog;
            _questProgressService = questProgressService;
        }

        public IReadOnlyList<QuestNpcContact> GetContactsForNpc(int npcId, int playerLevel)
        {
            var contacts = new List<QuestNpcContact>();
            // An NPC id of 0 or below never has contacts.
            if (_questCatalog == null || _questProgressService == null || npcId <= 0)
                return contacts;

            var questSettings = _questCatalog.GetNpcQuests(npcId, _questProgressService, playerLevel);
            if (questSettings.Count == 0)
                return contacts;

            // Only the first quest is resolved. GetNpcQuests puts in-progress quests before
            // startable ones, so an ongoing quest wins. If that quest resolves to null, nothing is
            // returned even when later quests would qualify.
            var qs = questSettings[0];
            var contact = ResolveContact(qs, npcId, playerLevel);
            if (contact != null)
                contacts.Add(contact);

            return contacts;
        }

        private QuestNpcContact ResolveContact(QuestSetting questSetting, int npcId, int playerLevel)
        {
            var progressData = _questProgressService.Get(questSetting.QuestId);
            if (progressData == null)
            {
                // Rechecks the level and the giver, which GetNpcQuests already filtered for
                // unstarted quests.
                if (playerLevel < questSetting.MinLevelForStartQuest || questSetting.QuestNpcId != npcId)
                    return null;

                return new QuestNpcContact
                {
                    QuestId = questSetting.QuestId,
                    NpcId = npcId,
                    StepIndex = -1,
                    Kind = QuestNpcContactKind.StartOffer
                };
            }

            // A completed quest yields no contact, including a repeatable one that GetNpcQuests
            // listed as startable.
            if (progressData.IsComplete)
                return null;

            if (progressData.IsRewarded)
            {
                var rewardNpcId = progressData.RewardNpcId != 0
                    ? progressData.RewardNpcId
                    : questSetting.QuestNpcId;
                if (rewardNpcId != npcId)
                    return null;

                // A turn-in's StepIndex is one past the last step, so with 3 conditions it is 3.
                return new QuestNpcContact
                {
                    QuestId = questSetting.QuestId,
                    NpcId = npcId,
                    StepIndex = questSetting.Condition?.Count ?? 0,
                    Kind = QuestNpcContactKind.TurnIn
                };
            }

            // Pending step rewards and the first-step giver rule from GetNpcQuests are not handled
            // here, so those listings produce no contact.
            var condition = _questCatalog.GetCurrentCondition(progressData);
            if (condition == null)
                return null;

            if (condition.conditionType == ConditionType.Find)
            {
                if (condition.NcpId != npcId || condition.NcpId == 0)
                    return null;

                return new QuestNpcContact
                {
                    QuestId = questSetting.QuestId,
                    NpcId = npcId,
                    StepIndex = progressData.CurrentCondition,
                    Kind = QuestNpcContactKind.ProgressTalk
                };
            }

            if (condition.conditionType == ConditionType.Collect)
            {
                var targetNpcId = condition.NcpId != 0
                    ? condition.NcpId
                    : questSetting.QuestNpcId;
                if (targetNpcId != npcId || targetNpcId == 0)
                    return null;

                // The talk appears only once the held count reaches the target. For example, 4 of
                // 5 items returns null.
                if (progressData.CurrentItemCount < condition.ItemCount)
                    return null;

                return new QuestNpcContact
                {
                    QuestId = questSetting.QuestId,
                    NpcId = npcId,
                    StepIndex = progressData.CurrentCondition,
                    Kind = QuestNpcContactKind.ProgressTalk
                };
            }

            // Hunting steps and other condition types never produce a contact.
            return null;
        }
    }
}
