/*
 * Checks whether a skill's item requirement holds for what a character has equipped. The
 * constructor builds a four-item catalog. Slots turns item ids into equipment slots, and Requires
 * builds the requirement under test. The active IsSatisfied needs a matching item in every
 * constrained category and fails without a catalog. Its overload over item ids takes a separate
 * weapon id that counts as equipped. IsPassiveSatisfied accepts an empty category but rejects an
 * item of the wrong type.
 */
using System.Collections.Generic;
using Game.Skill;
using Game.Slot;
using Game.Slot.Enum;
using Menu;
using UnityEngine;
using Xunit;

namespace Program.Tests.Game
{
    // A skill may be used only with the weapon and armour types its requirement names.
    [Collection("Engine")]
    public class SkillItemRequirementTests
    {
        /// <summary>
        /// These ids are only keys into the test catalog built below, so they must stay distinct
        /// from one another.
        /// </summary>
        private const int Sword = 20, Bow = 21, HeavyArmor = 22, Robe = 23;
        private readonly ItemData _items;

        public SkillItemRequirementTests()
        {
            // Resets the shared engine loop used by the Engine collection, so that each test
            // starts from a fresh state.
            EngineLoop.Reset();
            _items = GameTestItems.Catalog(
                new Item { item_ID = Sword, weaponType = WeaponType.Sword, equipment_Type = EquipmentType.Right_Hand },
                new Item { item_ID = Bow, weaponType = WeaponType.Bow, equipment_Type = EquipmentType.Two_Hand },
                new Item { item_ID = HeavyArmor, armorType = ArmorType.Heavy, equipment_Type = EquipmentType.Armor },
                new Item { item_ID = Robe, armorType = ArmorType.Robe, equipment_Type = EquipmentType.Armor });
        }

        /// <summary>
        /// Each id becomes one SlotEquipment in argument order. Passing no ids gives an empty list,
        /// which the tests use for nothing equipped.
        /// </summary>
        private static List<SlotEquipment> Slots(params int[] ids)
        {
            var slots = new List<SlotEquipment>();
            foreach (var id in ids)
                slots.Add(new SlotEquipment { item_id = id });
            return slots;
        }

        /// <summary>
        /// Armour defaults to Any, so a call that names only weapons leaves the armour category
        /// unconstrained.
        /// </summary>
        private static SkillItemRequirement Requires(SkillWeaponRequirement weapons, SkillArmorRequirement armor = SkillArmorRequirement.Any) =>
            new SkillItemRequirement { weaponTypes = weapons, armorTypes = armor };

        [Fact]
        public void A_sword_skill_is_usable_with_a_sword_and_not_with_a_bow()
        {
            // The flags are OR'ed, so a sword or a dagger fits. Armour is Any here, so the heavy
            // armour in the slots does not affect the result.
            var skill = Requires(SkillWeaponRequirement.Sword | SkillWeaponRequirement.Dagger);
            Assert.True(skill.IsSatisfied(Slots(HeavyArmor, Sword), _items));
            Assert.False(skill.IsSatisfied(Slots(HeavyArmor, Bow), _items));
        }

        [Fact]
        public void Every_constrained_category_needs_a_matching_item()
        {
            var skill = Requires(SkillWeaponRequirement.Bow, SkillArmorRequirement.Light | SkillArmorRequirement.Robe);
            Assert.True(skill.IsSatisfied(Slots(Bow, Robe), _items));
            Assert.False(skill.IsSatisfied(Slots(Bow, HeavyArmor), _items));
            // Empty slots fail because both the bow and the armour category are constrained. A
            // null catalog fails as well, even with matching ids, since the item types cannot be
            // looked up.
            Assert.False(skill.IsSatisfied(Slots(), _items));
            Assert.False(skill.IsSatisfied(Slots(Bow, Robe), null));
        }

        [Fact]
        public void A_skill_without_requirement_is_always_usable()
        {
            // With both categories left at Any, even null slots and a null catalog pass.
            Assert.True(Requires(SkillWeaponRequirement.Any).IsSatisfied(null, null));
        }

        [Fact]
        public void Server_check_over_item_ids_counts_the_weapon_slot()
        {
            var skill = Requires(SkillWeaponRequirement.Sword, SkillArmorRequirement.Heavy);
            // The middle argument is the weapon id, checked alongside the id list.
            Assert.True(skill.IsSatisfied(new[] { HeavyArmor, Sword }, Sword, _items));
            // Passes with only armour in the list, because the sword comes in through the separate
            // weapon argument.
            Assert.True(skill.IsSatisfied(new[] { HeavyArmor }, Sword, _items));
            Assert.False(skill.IsSatisfied(new[] { HeavyArmor }, Bow, _items));
        }

        [Fact]
        public void Passive_check_fails_only_on_a_wrong_item_not_on_an_empty_slot()
        {
            var passive = Requires(SkillWeaponRequirement.Sword, SkillArmorRequirement.Heavy);
            // With nothing equipped, neither constrained category has a wrong item, so the passive
            // check holds.
            Assert.True(passive.IsPassiveSatisfied(Slots(), _items));
            Assert.True(passive.IsPassiveSatisfied(Slots(HeavyArmor), _items));
            // The sword fits, but the robe is a wrong item in the Heavy armour category, so this
            // fails.
            Assert.False(passive.IsPassiveSatisfied(Slots(Sword, Robe), _items));
            // A wrong weapon passed as the separate weapon id fails the passive check even when
            // the id list is empty.
            Assert.False(passive.IsPassiveSatisfied(new int[0], Bow, _items));
        }
    }
}
