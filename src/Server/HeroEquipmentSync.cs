/*
 * Defines the synced snapshot of a hero's equipped items: a sequence number plus one
 * equipment-type and item-id pair per entry. The snapshots are compared field by field through
 * PurrEquals, so a new sequence or any changed entry counts as a new value.
 */
using PurrNet;
using PurrNet.Packing;

namespace Server
{
    [System.Serializable]
    public struct EquipmentSnapshot : IPurrEquatable<EquipmentSnapshot>, IDuplicate<EquipmentSnapshot>
    {
        public uint Sequence;
        public EquipmentSnapshotItem[] Items;

        public bool PurrEquals(EquipmentSnapshot other)
        {
            return other.Sequence == Sequence && PurrEquality<EquipmentSnapshotItem[]>.Equals(other.Items, Items);
        }

        public EquipmentSnapshot Duplicate()
        {
            return this;
        }
    }

    [System.Serializable]
    public struct EquipmentSnapshotItem : IPurrEquatable<EquipmentSnapshotItem>
    {
        public byte EquipmentType;
        public int ItemId;

        public bool PurrEquals(EquipmentSnapshotItem other)
        {
            return other.EquipmentType == EquipmentType && other.ItemId == ItemId;
        }
    }
}
