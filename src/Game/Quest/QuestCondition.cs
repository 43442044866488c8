using System.Collections.Generic;
using PurrNet;
using UnityEngine;

namespace Game.Quest
{
    /// <summary>
    /// One step of a quest; conditionType selects which of the id and count fields are meaningful.
    /// </summary>
    [System.Serializable]
    public class QuestCondition 
    {
        public ConditionType conditionType;

        /// <summary>
        /// Quest description
        /// </summary>
        [Multiline] 
        public string QuestStartDescription; 
        public string QuestShortTitle;
        [Multiline]
        public string QuestProgressDescription;
        

        /// <summary>
        /// Enemy id used in HuntingQuest system
        /// </summary>
        public int EnemyId;

        /// <summary>
        /// Count Of enemy needs to be killed in HuntingQuest system
        /// </summary>
        public int EnemyCount;

        /// <summary>
        /// Item id used in CollectQuest system
        /// </summary>
        public int ItemId;

        /// <summary>
        /// Count Of item need to caught in CollectQuest system
        /// </summary>
        public int ItemCount;

        /// <summary>
        /// Npc id used in MeetingNpc system
        /// </summary>
        public int NcpId;

        /// <summary>
        /// Starts as an empty list, so a step without rewards is never null.
        /// </summary>
        public List<QuestReward> StepRewards = new List<QuestReward>();
    }
}
