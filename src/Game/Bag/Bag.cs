/*
 * Models inventory slots and the rules for filling them. A Bag is one slot: an item_id of 0 marks
 * it as empty. An EquipmentType of Null marks its item as stackable, so many units share one slot,
 * while any other type takes one slot per unit. BagInventoryHelper first pads the bag or warehouse
 * list up to its slot count, then scans it in list order to add, remove, merge or count items,
 * using the first matching stack and the first empty slot. Currency is the stackable item 4001,
 * kept in a single stack, and sums are clamped at long.MaxValue instead of wrapping.
 */
using System.Collections.Generic;
using Game.Slot.Enum;
using PurrNet.Packing;
using SaveData.DataStorage;
using UnityEngine;

namespace Game.Bag
{
    [System.Serializable]
    public class Bag : IPurrEquatable<Bag>
    {
        public EquipmentType equipmentType;
        public BottleType typeBottle;
        public bool isEquip;
        public bool isItem;
        public long item_amount;
        public int item_id;
        public int HashCode => GetHashCode();
        /// <summary>
        /// Combines the same six fields that PurrEquals compares, so slots that are equal under
        /// PurrEquals hash alike; because the fields are mutable, the value changes whenever the
        /// slot's content does.
        /// </summary>
        public override int GetHashCode() 
            => ((((unchecked((17 * 23) + equipmentType.GetHashCode()) * 23 
                + typeBottle.GetHashCode()) * 23 
                + isEquip.GetHashCode()) * 23 
                + isItem.GetHashCode()) * 23
                + item_amount.GetHashCode()) * 23 
                + item_id;
        public bool PurrEquals(Bag other)
        {
            if (!PurrEquality<EquipmentType>.Equals(other.equipmentType, equipmentType)
                || !PurrEquality<BottleType>.Equals(other.typeBottle, typeBottle)
                || other.isEquip != isEquip
                || other.isItem != isItem
                || other.item_amount != item_amount
                || other.item_id != item_id)
                return false;

            return true;
        }
    }
    
    public static class BagInventoryHelper
    {
        public const int CurrencyItemId = 4001;
        public const int DefaultBagSlotCount = 24;

        /// <summary>
        /// Pads the bag to 24 slots, the same count GetBagSlotCount gives for Mage, Monk and
        /// unknown classes.
        /// </summary>
        public static void EnsureBagStorage(BagProgress bagProgress) => EnsureBagStorage(bagProgress, DefaultBagSlotCount);

        /// <summary>
        /// Only grows the list; a list already longer than requiredSlotCount is left as it is. A
        /// null bag or a count of zero or less does nothing.
        /// </summary>
        public static void EnsureBagStorage(BagProgress bagProgress, int requiredSlotCount)
        {
            if (bagProgress == null || requiredSlotCount <= 0)
                return;

            bagProgress.bagItem ??= new List<Bag>();
            EnsureSlotCount(bagProgress.bagItem, requiredSlotCount);
        }

        /// <summary>
        /// Slot capacity per class: Swordman gets 42, Archer and Thief get 30, and every other
        /// value gets 24.
        /// </summary>
        public static int GetBagSlotCount(Slot.Enum.ClassType classType)
        {
            return classType switch
            {
                Slot.Enum.ClassType.Swordman => 42,
                Slot.Enum.ClassType.Archer or Slot.Enum.ClassType.Thief => 30,
                Slot.Enum.ClassType.Mage or Slot.Enum.ClassType.Monk => DefaultBagSlotCount,
                _ => DefaultBagSlotCount
            };
        }

        public static void EnsureWarehouseStorage(BagProgress bagProgress, int requiredSlotCount)
        {
            if (bagProgress == null || requiredSlotCount <= 0)
                return;

            bagProgress.warehouseItem ??= new List<Bag>();
            EnsureSlotCount(bagProgress.warehouseItem, requiredSlotCount);
        }

        /// <summary>
        /// Appends new empty slots (item_id 0) until Count reaches requiredCount.
        /// </summary>
        private static void EnsureSlotCount(List<Bag> items, int requiredCount)
        {
            for (var i = items.Count; i < requiredCount; i++)
                items.Add(new Bag());
        }

        /// <summary>
        /// Changes nothing except padding the bag to its default size; it only reports whether
        /// there is room.
        /// </summary>
        public static bool CanAddItem(BagProgress bagProgress, int itemId, EquipmentType equipmentType, int amount = 1)
        {
            if (amount <= 0)
                return false;

            EnsureBagStorage(bagProgress);
            if (bagProgress?.bagItem == null)
                return false;

            var stackable = IsStackable(equipmentType);
            var emptySlots = 0;
            foreach (var slot in bagProgress.bagItem)
            {
                // A stackable item can always join an existing stack with the same id, even when
                // no slot is empty.
                if (stackable && slot.item_id == itemId)
                    return true;

                if (slot.item_id == 0)
                    emptySlots++;
            }

            // A stackable item needs one empty slot, and a non-stackable one needs one empty slot
            // per unit. Example: adding 3 units of a non-stackable item with 2 empty slots returns
            // false.
            return stackable ? emptySlots > 0 : emptySlots >= amount;
        }

        /// <summary>
        /// Sums amounts in slots using item id 4001.
        /// </summary>
        public static long GetCurrencyAmount(BagProgress bagProgress)
        {
            EnsureBagStorage(bagProgress);
            if (bagProgress?.bagItem == null)
                return 0;

            var total = 0L;
            foreach (var slot in bagProgress.bagItem)
            {
                // Zero or negative amounts are skipped, so they neither add to nor reduce the
                // total. Example: stacks of 10 and 5 give 15.
                if (slot.item_id != CurrencyItemId || slot.item_amount <= 0)
                    continue;

                total = SaturatingAdd(total, slot.item_amount);
            }

            return total;
        }

        /// <summary>
        /// Consolidates currency into one stack; extra stacks are cleared.
        /// </summary>
        public static bool TrySetCurrencyAmount(BagProgress bagProgress, long amount)
        {
            if (amount < 0)
                return false;

            EnsureBagStorage(bagProgress);
            if (bagProgress?.bagItem == null)
                return false;

            // The first currency slot in list order keeps the total, and every later currency slot
            // is emptied.
            Bag primary = null;
            foreach (var slot in bagProgress.bagItem)
            {
                if (slot.item_id != CurrencyItemId)
                    continue;

                if (primary == null)
                {
                    primary = slot;
                    continue;
                }

                ClearBagItem(slot);
            }

            // Setting zero also empties the kept stack, which leaves no currency slot, and counts
            // as success.
            if (amount == 0)
            {
                if (primary != null)
                    ClearBagItem(primary);

                return true;
            }

            // With no existing stack, the first empty slot takes the currency; if no slot is
            // empty, the call fails and nothing has changed.
            if (primary == null)
            {
                foreach (var slot in bagProgress.bagItem)
                {
                    if (slot.item_id != 0)
                        continue;

                    primary = slot;
                    break;
                }
            }

            if (primary == null)
                return false;

            // Example: stacks of 10 and 5 set to 20 leave 20 in the first slot and an empty second
            // slot.
            FillBagItem(primary, CurrencyItemId, amount, EquipmentType.Null, BottleType.Null);
            return true;
        }

        public static bool TryAddCurrency(BagProgress bagProgress, long amount)
        {
            if (amount <= 0)
                return false;

            var current = GetCurrencyAmount(bagProgress);
            // Clamps at long.MaxValue instead of overflowing, so adding to a full total still
            // succeeds.
            var next = current > long.MaxValue - amount ? long.MaxValue : current + amount;
            return TrySetCurrencyAmount(bagProgress, next);
        }

        public static bool CanAddCurrency(BagProgress bagProgress, long amount)
        {
            if (amount <= 0)
                return false;

            EnsureBagStorage(bagProgress);
            if (bagProgress?.bagItem == null)
                return false;

            // Unlike TryAddCurrency, this refuses any amount that would push the total past
            // long.MaxValue.
            if (GetCurrencyAmount(bagProgress) > long.MaxValue - amount)
                return false;

            foreach (var slot in bagProgress.bagItem)
            {
                if (slot == null)
                    continue;

                // Either an existing currency stack or an empty slot counts as enough room.
                if (slot.item_id == CurrencyItemId || slot.item_id == 0)
                    return true;
            }

            return false;
        }

        public static bool TryAddItem(
            BagProgress bagProgress,
            int itemId,
            int amount,
            EquipmentType equipmentType,
            BottleType bottleType)
        {
            if (amount <= 0)
                return false;

            EnsureBagStorage(bagProgress);
            if (bagProgress?.bagItem == null)
                return false;

            // Stackable path: every stack with this id is merged into the first one, together with
            // the new amount.
            if (IsStackable(equipmentType))
            {
                Bag primary = null;
                var stackAmount = (long)amount;
                foreach (var slot in bagProgress.bagItem)
                {
                    if (slot.item_id != itemId)
                        continue;

                    if (primary == null)
                    {
                        primary = slot;
                        // Example: stacks of 3 and 4 plus an added 2 give 9 in the first slot, and
                        // the second slot is cleared.
                        stackAmount = SaturatingAdd(stackAmount, slot.item_amount);
                        continue;
                    }

                    stackAmount = SaturatingAdd(stackAmount, slot.item_amount);
                    ClearBagItem(slot);
                }

                if (primary != null)
                {
                    primary.item_amount = stackAmount;
                    // The merged stack takes the caller's equipment and bottle types and has both
                    // flags cleared.
                    primary.equipmentType = equipmentType;
                    primary.typeBottle = bottleType;
                    primary.isEquip = false;
                    primary.isItem = false;
                    return true;
                }

                // With no stack of this id, the first empty slot takes the whole amount; a bag
                // with no empty slot returns false.
                foreach (var slot in bagProgress.bagItem)
                {
                    if (slot.item_id != 0)
                        continue;

                    FillBagItem(slot, itemId, amount, equipmentType, bottleType);
                    return true;
                }

                return false;
            }

            // Non-stackable path: this check guarantees one empty slot per unit, and the loop then
            // fills them one unit each in list order.
            if (!CanAddItem(bagProgress, itemId, equipmentType, amount))
                return false;

            var remaining = amount;
            foreach (var slot in bagProgress.bagItem)
            {
                if (slot.item_id != 0)
                    continue;

                FillBagItem(slot, itemId, 1, equipmentType, bottleType);
                remaining--;
                if (remaining == 0)
                    return true;
            }

            return false;
        }

        public static bool RemoveItem(BagProgress bagProgress, int itemId, int amount)
        {
            if (amount <= 0)
                return false;

            EnsureBagStorage(bagProgress);
            if (bagProgress?.bagItem == null)
                return false;

            // Counts everything first, so a removal that cannot be fully met changes no slot.
            var available = 0L;
            foreach (var slot in bagProgress.bagItem)
            {
                if (slot.item_id == itemId && slot.item_amount > 0)
                    available = SaturatingAdd(available, slot.item_amount);
            }

            if (available < amount)
                return false;

            var remaining = amount;
            foreach (var slot in bagProgress.bagItem)
            {
                if (remaining <= 0)
                    break;

                if (slot.item_id != itemId || slot.item_amount <= 0)
                    continue;

                // Takes units from slots in list order. Example: with slots of 3 and 5, removing 6
                // clears the first slot and leaves 2 in the second.
                var removed = Mathf.Min(remaining, ClampToInt(slot.item_amount));
                slot.item_amount -= removed;
                remaining -= removed;

                if (slot.item_amount <= 0)
                    ClearBagItem(slot);
            }

            return remaining == 0;
        }

        /// <summary>
        /// Copies each occupied slot's equipment and bottle type from the item catalogue, then
        /// splits any equipment slot holding more than one unit into single-unit slots.
        /// </summary>
        public static void NormalizeNonStackableItems(List<Bag> items, Menu.ItemData itemData)
        {
            if (items == null || itemData == null)
                return;

            for (var i = 0; i < items.Count; i++)
            {
                var slot = items[i];
                if (slot.item_id <= 0)
                    continue;

                var item = itemData.Get_Item(slot.item_id);
                // Ids the catalogue does not know are left unchanged.
                if (item == null)
                    continue;

                slot.equipmentType = item.equipment_Type;
                slot.typeBottle = item.bottle_Type;

                if (item.equipment_Type == EquipmentType.Null || slot.item_amount <= 1)
                    continue;

                var extraAmount = slot.item_amount - 1;
                var emptySlots = 0;
                for (var j = 0; j < items.Count; j++)
                {
                    if (items[j].item_id == 0)
                        emptySlots++;
                }

                // A split happens only when every extra unit can find an empty slot; otherwise the
                // slot keeps its full amount. Example: a slot with an amount of 3 needs 2 empty
                // slots.
                if (emptySlots < extraAmount)
                    continue;

                slot.item_amount = 1;
                // Single-unit slots created later in the list are reached by the outer loop too,
                // but they are skipped because their amount is 1.
                for (var j = 0; j < items.Count && extraAmount > 0; j++)
                {
                    var target = items[j];
                    if (target.item_id != 0)
                        continue;

                    FillBagItem(target, item.item_ID, 1, item.equipment_Type, item.bottle_Type);
                    extraAmount--;
                }
            }
        }

        /// <summary>
        /// Overwrites every field of the slot and clears both flags.
        /// </summary>
        private static void FillBagItem(Bag bagItem, int itemId, long amount, EquipmentType equipmentType, BottleType bottleType)
        {
            bagItem.item_id = itemId;
            bagItem.item_amount = amount;
            bagItem.equipmentType = equipmentType;
            bagItem.typeBottle = bottleType;
            bagItem.isEquip = false;
            bagItem.isItem = false;
        }

        private static bool IsStackable(EquipmentType equipmentType) => equipmentType == EquipmentType.Null;

        /// <summary>
        /// Returns long.MaxValue when the sum would exceed it. Example: long.MaxValue - 1 plus 5
        /// gives long.MaxValue.
        /// </summary>
        private static long SaturatingAdd(long left, long right)
        {
            if (left > long.MaxValue - right)
                return long.MaxValue;

            return left + right;
        }

        /// <summary>
        /// Clamps a long into the int range; RemoveItem uses it so that a very large stack can be
        /// compared with an int request.
        /// </summary>
        public static int ClampToInt(long value)
        {
            if (value <= int.MinValue)
                return int.MinValue;

            if (value >= int.MaxValue)
                return int.MaxValue;

            return (int)value;
        }

        /// <summary>
        /// Resets a slot to the empty state, with item_id 0, that the other methods search for.
        /// </summary>
        private static void ClearBagItem(Bag bagItem)
        {
            bagItem.item_id = 0;
            bagItem.item_amount = 0;
            bagItem.equipmentType = EquipmentType.Null;
            bagItem.typeBottle = BottleType.Null;
            bagItem.isEquip = false;
            bagItem.isItem = false;
        }
    }
}
