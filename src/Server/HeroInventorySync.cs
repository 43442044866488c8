/*
 * Defines the synced snapshot of a hero's bag and warehouse contents, each held in its own array
 * of slot entries under one shared sequence number.
 */
using PurrNet;
using PurrNet.Packing;

namespace Server
{
    [System.Serializable]
    public struct InventorySnapshot : IPurrEquatable<InventorySnapshot>, IDuplicate<InventorySnapshot>
    {
        public uint Sequence;
        public InventorySnapshotItem[] BagItems;
        public InventorySnapshotItem[] WarehouseItems;

        public bool PurrEquals(InventorySnapshot other)
        {
            // Sequence and both arrays must all match, so a change in either the bag or the
            // warehouse makes the whole snapshot differ.
            return other.Sequence == Sequence &&
                PurrEquality<InventorySnapshotItem[]>.Equals(other.BagItems, BagItems) &&
                PurrEquality<InventorySnapshotItem[]>.Equals(other.WarehouseItems, WarehouseItems);
        }

        public InventorySnapshot Duplicate()
        {
            // Copies the struct by value, so both arrays are shared with the original.
            return this;
        }
    }

    [System.Serializable]
    public struct InventorySnapshotItem : IPurrEquatable<InventorySnapshotItem>
    {
        public ushort SlotIndex;
        public int ItemId;
        public long Amount;
        public byte EquipmentType;
        public int BottleType;

        public bool PurrEquals(InventorySnapshotItem other)
        {
            return other.SlotIndex == SlotIndex &&
                other.ItemId == ItemId &&
                other.Amount == Amount &&
                other.EquipmentType == EquipmentType &&
                other.BottleType == BottleType;
        }
    }
}
