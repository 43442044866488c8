/*
 * Defines the synced snapshot of a hero's quest log: a sequence number plus one QuestSnapshotItem
 * per quest, holding its progress counters and its completion and reward flags. Equality is
 * checked field by field, so any counter step or flag change is seen as a new value.
 */
using PurrNet;
using PurrNet.Packing;

namespace Server
{
    [System.Serializable]
    public struct QuestSnapshot : IPurrEquatable<QuestSnapshot>, IDuplicate<QuestSnapshot>
    {
        public uint Sequence;
        public QuestSnapshotItem[] Items;

        public bool PurrEquals(QuestSnapshot other)
        {
            // Because Sequence is checked, two logs with identical quests still differ when their
            // sequence numbers differ.
            return other.Sequence == Sequence && PurrEquality<QuestSnapshotItem[]>.Equals(other.Items, Items);
        }

        public QuestSnapshot Duplicate()
        {
            // Copies the struct by value, so the Items array is shared with the original.
            return this;
        }
    }

    [System.Serializable]
    public struct QuestSnapshotItem : IPurrEquatable<QuestSnapshotItem>
    {
        public int QuestId;
        public short CurrentCondition;
        public int RewardNpcId;
        public bool ProgressCondition;
        public bool IsRewarded;
        public bool IsComplete;
        public ushort CurrentEnemyCount;
        public ushort CurrentItemCount;
        public short PendingStepRewardConditionIndex;

        public bool PurrEquals(QuestSnapshotItem other)
        {
            return other.QuestId == QuestId &&
                other.CurrentCondition == CurrentCondition &&
                other.RewardNpcId == RewardNpcId &&
                other.ProgressCondition == ProgressCondition &&
                other.IsRewarded == IsRewarded &&
                other.IsComplete == IsComplete &&
                other.CurrentEnemyCount == CurrentEnemyCount &&
                other.CurrentItemCount == CurrentItemCount &&
                other.PendingStepRewardConditionIndex == PendingStepRewardConditionIndex;
        }
    }
}
