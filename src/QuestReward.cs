/*
 * Serializable reward with a count and an ID; PurrEquals treats rewards as equal when both
 * integers match.
 */
using System;
using PurrNet.Packing;

[Serializable]
public class QuestReward : IPurrEquatable<QuestReward>
{
    public int CountReward, IdReward;

    public bool PurrEquals(QuestReward other)
    {
        if (!other.CountReward.Equals(this.CountReward)) return false;
        if (!other.IdReward.Equals(this.IdReward)) return false;
        return true;
    }
}
