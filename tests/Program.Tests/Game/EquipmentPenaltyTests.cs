/*
 * Checks EquipmentPenaltyCalculator's evaluation over a whole loadout, using a small item catalog.
 * The client-side Evaluate takes SlotEquipment lists and the server-side EvaluateEquippedItemIds
 * takes raw ids. Both report the worst grade step, a foreign-weapon flag and HasAnyPenalty.
 */
using System.Collections.Generic;
using Game.Combat;
using Game.Slot;
using Game.Slot.Enum;
using Menu;
using UnityEngine;
using Xunit;

namespace Program.Tests.Game
{
    // Equipping re-evaluates the penalty over every equipped item: the worst grade step and any foreign weapon.
    [Collection("Engine")]
    public class EquipmentPenaltyTests
    {
        /// <summary>
        /// Ids local to this catalog. NoGradeBow has no grade set and goes in the Two_Hand slot.
        /// </summary>
        private const int BGradeSword = 10, CGradeArmor = 11, AGradeRing = 12, NoGradeBow = 13;
        private readonly ItemData _items;

        public EquipmentPenaltyTests()
        {
            EngineLoop.Reset();
            _items = GameTestItems.Catalog(
                new Item { item_ID = BGradeSword, grade = ItemGrade.BGrade, weaponType = WeaponType.Sword, equipment_Type = EquipmentType.Right_Hand },
                new Item { item_ID = CGradeArmor, grade = ItemGrade.CGrade, equipment_Type = EquipmentType.Armor },
                new Item { item_ID = AGradeRing, grade = ItemGrade.AGrade, equipment_Type = EquipmentType.Ring },
                new Item { item_ID = NoGradeBow, weaponType = WeaponType.Bow, equipment_Type = EquipmentType.Two_Hand });
        }

        /// <summary>
        /// Wraps each id in an equipment slot; the tests use 0 as an empty slot.
        /// </summary>
        private static List<SlotEquipment> Slots(params int[] ids)
        {
            var slots = new List<SlotEquipment>();
            foreach (var id in ids)
                slots.Add(new SlotEquipment { item_id = id });
            return slots;
        }

        [Fact]
        public void Equipped_items_give_the_worst_grade_step_and_flag_a_foreign_weapon()
        {
            // At level 20, C grade is one step over and B grade two, so the worst is 2. The 0 slot
            // is skipped, and a sword is foreign to a Mage.
            var state = EquipmentPenaltyCalculator.Evaluate(Slots(CGradeArmor, 0, BGradeSword), 20, ClassType.Mage, _items);

            Assert.Equal(2, state.GradePenaltyLevel);
            Assert.True(state.HasWeaponTypePenalty);
            Assert.True(state.HasAnyPenalty);
        }

        [Fact]
        public void Own_class_weapon_at_an_allowed_grade_carries_no_penalty()
        {
            // At level 52 both grades are allowed, and a sword suits a Swordman.
            var state = EquipmentPenaltyCalculator.Evaluate(Slots(BGradeSword, CGradeArmor), 52, ClassType.Swordman, _items);
            Assert.False(state.HasAnyPenalty);
        }

        [Fact]
        public void Grade_steps_are_capped_at_four_and_unknown_or_empty_slots_are_ignored()
        {
            // An A grade ring at level 1 yields 4, the cap. Id 999 is not in the catalog and is
            // skipped, and with no weapon equipped there is no foreign-weapon flag.
            var state = EquipmentPenaltyCalculator.Evaluate(Slots(999, AGradeRing, 0), 1, ClassType.Archer, _items);
            Assert.Equal(4, state.GradePenaltyLevel);
            Assert.False(state.HasWeaponTypePenalty);

            // A null slot list or a null catalog gives no penalty rather than an error.
            Assert.False(EquipmentPenaltyCalculator.Evaluate(null, 1, ClassType.Mage, _items).HasAnyPenalty);
            Assert.False(EquipmentPenaltyCalculator.Evaluate(Slots(AGradeRing), 1, ClassType.Mage, null).HasAnyPenalty);
        }

        [Fact]
        public void Server_side_evaluation_over_item_ids_gives_the_same_result()
        {
            // -1 and 0 are skipped. C grade armor at level 20 gives 1 step, and the bow is foreign
            // to a Thief.
            var state = EquipmentPenaltyCalculator.EvaluateEquippedItemIds(new[] { -1, NoGradeBow, 0, CGradeArmor }, 20, ClassType.Thief, _items);
            Assert.Equal(1, state.GradePenaltyLevel);
            Assert.True(state.HasWeaponTypePenalty);
            // The same bow suits an Archer, and with no grade set it adds no step.
            Assert.False(EquipmentPenaltyCalculator.EvaluateEquippedItemIds(new[] { NoGradeBow }, 20, ClassType.Archer, _items).HasAnyPenalty);
        }
    }
}
