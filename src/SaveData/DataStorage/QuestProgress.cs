using System;
using System.Collections.Generic;
using Game.Quest;

namespace SaveData.DataStorage
{
    [Serializable]
    public class QuestProgress : IDataProgress
    {
        public List<QuestProgressData> QuestProgressData = new List<QuestProgressData>();

        public void InitializeDefault()
        {
            QuestProgressData = new List<QuestProgressData>();
        }
    }

    /// <summary>
    /// One quest of the hero; mirrors Server.QuestSnapshotItem.
    /// </summary>
    [Serializable]
    public class QuestProgressData
    {
        public int QuestId;
        public int CurrentCondition;
        public int RewardNpcId;
        public bool ProgressCondition;
        public bool IsRewarded;
        public bool IsComplete;
        public int CurrentEnemyCount;
        public int CurrentItemCount;
        /// <summary>
        /// -1 when no step reward waits to be claimed.
        /// </summary>
        public int PendingStepRewardConditionIndex = -1;
    }

    [Serializable]
    public class QuestNpcMarkerProgress : IDataProgress
    {
        public List<SeenQuestNpcContactData> SeenContacts = new List<SeenQuestNpcContactData>();

        public void InitializeDefault()
        {
            SeenContacts = new List<SeenQuestNpcContactData>();
        }
    }

    /// <summary>
    /// A quest NPC contact the player has already seen; the same shape as QuestNpcContact.
    /// </summary>
    [Serializable]
    public class SeenQuestNpcContactData
    {
        public int QuestId;
        public int NpcId;
        public int StepIndex;
        public QuestNpcContactKind Kind;
    }
}
