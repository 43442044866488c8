/*
 * Defines the synced payload for a hero's active effects: a BuffSnapshot holds a sequence number
 * plus one BuffSnapshotItem per effect, and the PurrEquals methods decide whether a new value
 * differs from the last. Two snapshots are equal only when the sequence and every item field
 * match, with floats compared exactly.
 */
using PurrNet;
using PurrNet.Packing;
using UnityEngine;

namespace Server
{
    [System.Serializable]
    public struct BuffSnapshot : IPurrEquatable<BuffSnapshot>, IDuplicate<BuffSnapshot>
    {
        public uint Sequence;
        public BuffSnapshotItem[] Items;

        public bool PurrEquals(BuffSnapshot other)
        {
            // The item arrays are compared through PurrEquality, and a different Sequence alone
            // makes two snapshots unequal even when their items match.
            return other.Sequence == Sequence && PurrEquality<BuffSnapshotItem[]>.Equals(other.Items, Items);
        }

        public BuffSnapshot Duplicate()
        {
            // Copies the struct by value, so the duplicate refers to the same Items array as the
            // original.
            return this;
        }
    }

    [System.Serializable]
    public struct BuffSnapshotItem : IPurrEquatable<BuffSnapshotItem>
    {
        public int SourceSkillId;
        public byte EffectType;
        public byte TargetType;
        public byte StackMode;
        public byte AddAttribute;
        public byte ValueSkillType;
        public float Magnitude;
        public float RemainingDuration;
        public float TickInterval;
        public byte Stacks;
        public byte MaxStacks;
        public bool CanRefreshDuration;
        public bool IsSystemEffect;
        public int SourceInstanceId;
        public string EffectId;

        public bool PurrEquals(BuffSnapshotItem other)
        {
            // RemainingDuration is compared exactly, so any step in its countdown makes the item
            // count as changed.
            return other.SourceSkillId == SourceSkillId &&
                other.EffectType == EffectType &&
                other.TargetType == TargetType &&
                other.StackMode == StackMode &&
                other.AddAttribute == AddAttribute &&
                other.ValueSkillType == ValueSkillType &&
                other.Magnitude == Magnitude &&
                other.RemainingDuration == RemainingDuration &&
                other.TickInterval == TickInterval &&
                other.Stacks == Stacks &&
                other.MaxStacks == MaxStacks &&
                other.CanRefreshDuration == CanRefreshDuration &&
                other.IsSystemEffect == IsSystemEffect &&
                other.SourceInstanceId == SourceInstanceId &&
                other.EffectId == EffectId;
        }
    }
}
