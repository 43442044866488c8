/*
 * Tests BagInventoryHelper, which adds, counts and removes items in a BagProgress slot list for
 * the server. A bag has 24 slots. A stackable item keeps all its units in one slot, while
 * equipment takes one slot per unit. Money is a stackable item whose total is clamped at
 * long.MaxValue rather than overflowing. Adds and removals either apply in full or leave the bag
 * unchanged.
 */
using Game.Bag;
using Game.Slot.Enum;
using SaveData.DataStorage;
using Xunit;

namespace Program.Tests.Game
{
    // The server's bag rules: stackables share one slot, equipment takes a slot a unit, money is item 4001.
    public class BagInventoryTests
    {
        /// <summary>
        /// Used as a stackable item, added with EquipmentType.Null.
        /// </summary>
        private const int Potion = 3001;
        /// <summary>
        /// Used as equipment, so each unit takes its own slot.
        /// </summary>
        private const int Sword = 101;

        private static BagProgress EmptyBag()
        {
            var bag = new BagProgress();
            // Gives the bag its slot list without the default contents that InitializeDefault
            // adds.
            BagInventoryHelper.EnsureBagStorage(bag);
            return bag;
        }

        /// <summary>
        /// A slot counts as used when its item_id is not zero.
        /// </summary>
        private static int UsedSlots(BagProgress bag) => bag.bagItem.FindAll(s => s.item_id != 0).Count;

        [Fact]
        public void Items_and_money_go_into_the_bag_and_come_out_again()
        {
            var bag = new BagProgress();
            // InitializeDefault already holds 1,000,000 in money, so adding 500 gives 1,000,500.
            bag.InitializeDefault();

            Assert.True(BagInventoryHelper.TryAddItem(bag, Potion, 5, EquipmentType.Null, BottleType.Null));
            Assert.True(BagInventoryHelper.TryAddItem(bag, Potion, 3, EquipmentType.Null, BottleType.Null));
            Assert.True(BagInventoryHelper.TryAddItem(bag, Sword, 2, EquipmentType.Right_Hand, BottleType.Null));
            Assert.True(BagInventoryHelper.TryAddCurrency(bag, 500));
            // The potion stack goes 5 + 3 = 8 and then 8 - 6 = 2, all in one slot.
            Assert.True(BagInventoryHelper.RemoveItem(bag, Potion, 6));

            Assert.Equal(24, bag.bagItem.Count);
            Assert.Equal(2L, bag.GetBag(Potion).item_amount);
            Assert.Equal(2, bag.bagItem.FindAll(s => s.item_id == Sword && s.item_amount == 1).Count);
            Assert.Equal(1_000_500L, BagInventoryHelper.GetCurrencyAmount(bag));
            // Four slots are used: one potion stack, two swords and the money stack.
            Assert.Equal(4, UsedSlots(bag));
        }

        [Fact]
        public void Can_add_counts_one_slot_for_a_stack_and_one_slot_per_equipment_unit()
        {
            var bag = EmptyBag();
            // Fills 22 of the 24 slots with different items, leaving 2 free.
            for (int i = 0; i < 22; i++)
                BagInventoryHelper.TryAddItem(bag, 200 + i, 1, EquipmentType.Null, BottleType.Null);

            Assert.True(BagInventoryHelper.CanAddItem(bag, Sword, EquipmentType.Armor, 2));
            // Two armor units fit the 2 free slots; a third would need a third slot.
            Assert.False(BagInventoryHelper.CanAddItem(bag, Sword, EquipmentType.Armor, 3));
            // Any amount of a new stack needs only one slot, but an amount of 0 is refused.
            Assert.True(BagInventoryHelper.CanAddItem(bag, Potion, EquipmentType.Null, 1000));
            Assert.False(BagInventoryHelper.CanAddItem(bag, Potion, EquipmentType.Null, 0));

            BagInventoryHelper.TryAddItem(bag, 300, 1, EquipmentType.Null, BottleType.Null);
            // These two adds fill the last 2 slots, so the bag is full.
            BagInventoryHelper.TryAddItem(bag, 301, 1, EquipmentType.Null, BottleType.Null);
            // A full bag still takes more of a stack it already holds.
            Assert.True(BagInventoryHelper.CanAddItem(bag, 300, EquipmentType.Null, 50));
            Assert.False(BagInventoryHelper.TryAddItem(bag, Potion, 1, EquipmentType.Null, BottleType.Null));
        }

        [Fact]
        public void Equipment_that_does_not_fit_whole_leaves_the_bag_untouched()
        {
            var bag = EmptyBag();
            for (int i = 0; i < 22; i++)
                BagInventoryHelper.TryAddItem(bag, 200 + i, 1, EquipmentType.Null, BottleType.Null);

            // Three swords need 3 slots and only 2 are free, so nothing is added, not even the 2
            // that would fit.
            Assert.False(BagInventoryHelper.TryAddItem(bag, Sword, 3, EquipmentType.Right_Hand, BottleType.Null));
            Assert.Equal(22, UsedSlots(bag));
            Assert.Null(bag.GetBag(Sword));
        }

        [Fact]
        public void Adding_to_a_split_stack_folds_it_into_the_first_slot()
        {
            var bag = EmptyBag();
            bag.bagItem[3].item_id = Potion;
            bag.bagItem[3].item_amount = 4;
            bag.bagItem[9].item_id = Potion;
            bag.bagItem[9].item_amount = 6;

            // Both partial stacks fold into the earlier slot, 4 + 6 + 1 = 11, and the slot takes
            // the new bottle type.
            Assert.True(BagInventoryHelper.TryAddItem(bag, Potion, 1, EquipmentType.Null, BottleType.SmallHp));
            Assert.Equal((Potion, 11L, BottleType.SmallHp), (bag.bagItem[3].item_id, bag.bagItem[3].item_amount, bag.bagItem[3].typeBottle));
            Assert.Equal((0, 0L), (bag.bagItem[9].item_id, bag.bagItem[9].item_amount));
        }

        [Fact]
        public void Removal_spans_stacks_frees_emptied_slots_and_is_all_or_nothing()
        {
            var bag = EmptyBag();
            bag.bagItem[0].item_id = Potion;
            bag.bagItem[0].item_amount = 3;
            bag.bagItem[5].item_id = Potion;
            bag.bagItem[5].item_amount = 4;

            // Eight is more than the 3 + 4 = 7 held, so the removal fails and both stacks are
            // unchanged.
            Assert.False(BagInventoryHelper.RemoveItem(bag, Potion, 8));
            Assert.Equal((3L, 4L), (bag.bagItem[0].item_amount, bag.bagItem[5].item_amount));
            Assert.False(BagInventoryHelper.RemoveItem(bag, Potion, 0));

            // Removal takes from the lower slot first: all 3 from slot 0, which is freed, then 2
            // of slot 5's 4.
            Assert.True(BagInventoryHelper.RemoveItem(bag, Potion, 5));
            Assert.Equal(0, bag.bagItem[0].item_id);
            Assert.Equal((Potion, 2L), (bag.bagItem[5].item_id, bag.bagItem[5].item_amount));
        }

        [Fact]
        public void Currency_merges_into_one_stack_and_saturates_instead_of_overflowing()
        {
            var bag = EmptyBag();
            bag.bagItem[2].item_id = BagInventoryHelper.CurrencyItemId;
            bag.bagItem[2].item_amount = 100;
            bag.bagItem[7].item_id = BagInventoryHelper.CurrencyItemId;
            bag.bagItem[7].item_amount = 50;

            // The two money stacks merge into the first, 100 + 50 + 10 = 160, and the second slot
            // is freed.
            Assert.True(BagInventoryHelper.TryAddCurrency(bag, 10));
            Assert.Equal(160L, bag.bagItem[2].item_amount);
            Assert.Equal(0, bag.bagItem[7].item_id);

            Assert.False(BagInventoryHelper.TryAddCurrency(bag, 0));
            // CanAddCurrency refuses an add that would overflow, yet TryAddCurrency accepts it and
            // clamps the total at long.MaxValue.
            Assert.False(BagInventoryHelper.CanAddCurrency(bag, long.MaxValue));
            Assert.True(BagInventoryHelper.TryAddCurrency(bag, long.MaxValue));
            Assert.Equal(long.MaxValue, BagInventoryHelper.GetCurrencyAmount(bag));
        }

        [Fact]
        public void Currency_needs_its_own_stack_or_a_free_slot()
        {
            var bag = EmptyBag();
            for (int i = 0; i < 24; i++)
                BagInventoryHelper.TryAddItem(bag, 200 + i, 1, EquipmentType.Null, BottleType.Null);

            // All 24 slots are full and none holds money, so the add fails and no money appears.
            Assert.False(BagInventoryHelper.TryAddCurrency(bag, 10));
            Assert.Equal(0L, BagInventoryHelper.GetCurrencyAmount(bag));
        }
    }
}
