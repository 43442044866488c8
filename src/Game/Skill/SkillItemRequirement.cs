/*
 * Checks whether equipped items meet a skill's weapon and armor flag requirements. Each check
 * comes in two forms, one over equipment slots and one over raw item IDs with a separate weapon
 * ID. Items are resolved through ItemData. Active checks need at least one item that matches each
 * constrained category. Passive checks fail only when an equipped item of a constrained category
 * has a type outside the mask. An empty category passes.
 */
using System;
using System.Collections.Generic;
using Game.Slot;
using Menu;
using Game.Slot.Enum;
using PurrNet.Packing;
using UnityEngine;

namespace Game.Skill
{
    [Serializable]
    public sealed class SkillItemRequirement
    {
        [Tooltip("Any = скилл не ограничен типом оружия. Можно выбрать один или несколько типов.")]
        public SkillWeaponRequirement weaponTypes = SkillWeaponRequirement.Any;
        [Tooltip("Any = скилл не ограничен типом брони. Можно выбрать один или несколько типов.")]
        public SkillArmorRequirement armorTypes = SkillArmorRequirement.Any;

        /// <summary>
        /// True only when neither weapon nor armor is constrained. All four checks return true at
        /// once in this case, even with null ItemData.
        /// </summary>
        public bool IsAny => weaponTypes == SkillWeaponRequirement.Any && armorTypes == SkillArmorRequirement.Any;

        /// <summary>
        /// Returns a separate instance with the same flags, so later edits to the copy do not
        /// change this requirement.
        /// </summary>
        public SkillItemRequirement Clone()
        {
            return new SkillItemRequirement
            {
                weaponTypes = weaponTypes,
                armorTypes = armorTypes,
            };
        }

        /// <summary>
        /// Active check. Each constrained category needs at least one equipped item whose type is
        /// in its mask. One item can satisfy both categories. For example, with weapon Sword|Bow
        /// and armor Any, armor starts satisfied and an equipped Bow returns true. If no item
        /// matches, the result is false. Null ItemData fails whenever a constraint exists.
        /// </summary>
        public bool IsSatisfied(IReadOnlyList<SlotEquipment> equipmentSlots, ItemData itemData)
        {
            if (IsAny)
                return true;
            if (itemData == null)
                return false;

            // An unconstrained category starts satisfied, so only the constrained ones need a
            // match.
            bool weaponSatisfied = weaponTypes == SkillWeaponRequirement.Any;
            bool armorSatisfied = armorTypes == SkillArmorRequirement.Any;

            if (equipmentSlots != null)
            {
                for (int i = 0; i < equipmentSlots.Count; i++)
                {
                    SlotEquipment slot = equipmentSlots[i];
                    // An ID of zero or less marks an empty slot.
                    if (slot == null || slot.item_id <= 0)
                        continue;

                    Item item = itemData.Get_Item(slot.item_id);
                    if (item == null)
                        continue;

                    CheckItem(item, ref weaponSatisfied, ref armorSatisfied);
                    // Stops as soon as both categories are satisfied, so the remaining slots are
                    // not looked up.
                    if (weaponSatisfied && armorSatisfied)
                        return true;
                }
            }

            return weaponSatisfied && armorSatisfied;
        }

        /// <summary>
        /// Passive check. Every equipped item that has a weapon or armor type in a constrained
        /// category must match that category's mask, or the check fails at once. For example,
        /// requiring Sword while a Dagger is equipped gives false, and having no weapon equipped
        /// gives true.
        /// </summary>
        public bool IsPassiveSatisfied(IReadOnlyList<SlotEquipment> equipmentSlots, ItemData itemData)
        {
            if (IsAny)
                return true;
            if (itemData == null)
                return false;

            bool weaponSatisfied = weaponTypes == SkillWeaponRequirement.Any;
            bool armorSatisfied = armorTypes == SkillArmorRequirement.Any;

            if (equipmentSlots != null)
            {
                for (int i = 0; i < equipmentSlots.Count; i++)
                {
                    SlotEquipment slot = equipmentSlots[i];
                    if (slot == null || slot.item_id <= 0)
                        continue;

                    Item item = itemData.Get_Item(slot.item_id);
                    if (item == null)
                        continue;

                    if (weaponTypes != SkillWeaponRequirement.Any && item.weaponType != WeaponType.Null)
                    {
                        if (!MatchesWeapon(item.weaponType))
                            return false;

                        weaponSatisfied = true;
                    }

                    if (armorTypes != SkillArmorRequirement.Any && item.armorType != ArmorType.Null)
                    {
                        if (!MatchesArmor(item.armorType))
                            return false;

                        armorSatisfied = true;
                    }
                }
            }

            // Если слот конкретного типа не экипирован, это не считается ошибкой.
            // В одном пассиве можно задавать независимые условия оружия и брони.
            if (armorTypes != SkillArmorRequirement.Any && !armorSatisfied)
                armorSatisfied = true;
            // After these fallbacks, both flags are always true, so reaching the end returns true
            // and only a mismatch inside the loop gives false.
            if (weaponTypes != SkillWeaponRequirement.Any && !weaponSatisfied)
                weaponSatisfied = true;

            return weaponSatisfied && armorSatisfied;
        }

        /// <summary>
        /// Active check over raw IDs. The weapon ID is checked first. Entries equal to it in the
        /// array are then skipped, so the weapon is not looked up twice. Items that cannot be found
        /// are ignored by CheckItem.
        /// </summary>
        public bool IsSatisfied(int[] equippedItemIds, int weaponItemId, ItemData itemData)
        {
            if (IsAny)
                return true;
            if (itemData == null)
                return false;

            bool weaponSatisfied = weaponTypes == SkillWeaponRequirement.Any;
            bool armorSatisfied = armorTypes == SkillArmorRequirement.Any;

            if (weaponItemId > 0)
                CheckItem(itemData.Get_Item(weaponItemId), ref weaponSatisfied, ref armorSatisfied);

            if (equippedItemIds != null)
            {
                for (int i = 0; i < equippedItemIds.Length; i++)
                {
                    int itemId = equippedItemIds[i];
                    if (itemId <= 0 || itemId == weaponItemId)
                        continue;

                    CheckItem(itemData.Get_Item(itemId), ref weaponSatisfied, ref armorSatisfied);
                    if (weaponSatisfied && armorSatisfied)
                        return true;
                }
            }

            return weaponSatisfied && armorSatisfied;
        }

        /// <summary>
        /// Passive check over raw IDs, following the same rules as the slot form. The separate
        /// weapon is looked up only when weapons are constrained. Any weapon with a set type
        /// outside the mask fails at once.
        /// </summary>
        public bool IsPassiveSatisfied(int[] equippedItemIds, int weaponItemId, ItemData itemData)
        {
            if (IsAny)
                return true;
            if (itemData == null)
                return false;

            bool weaponSatisfied = weaponTypes == SkillWeaponRequirement.Any;
            bool armorSatisfied = armorTypes == SkillArmorRequirement.Any;

            if (weaponItemId > 0 && !weaponSatisfied)
            {
                Item weapon = itemData.Get_Item(weaponItemId);
                if (weapon != null && weapon.weaponType != WeaponType.Null)
                {
                    if (!MatchesWeapon(weapon.weaponType))
                        return false;

                    weaponSatisfied = true;
                }
            }

            if (equippedItemIds != null)
            {
                for (int i = 0; i < equippedItemIds.Length; i++)
                {
                    int itemId = equippedItemIds[i];
                    if (itemId <= 0 || itemId == weaponItemId)
                        continue;

                    Item item = itemData.Get_Item(itemId);
                    if (item == null)
                        continue;

                    if (weaponTypes != SkillWeaponRequirement.Any && item.weaponType != WeaponType.Null)
                    {
                        if (!MatchesWeapon(item.weaponType))
                            return false;

                        weaponSatisfied = true;
                    }

                    if (armorTypes != SkillArmorRequirement.Any && item.armorType != ArmorType.Null)
                    {
                        if (!MatchesArmor(item.armorType))
                            return false;

                        armorSatisfied = true;
                    }
                }
            }

            // As in the slot form, both flags end up true here, so only a mismatch returns false.
            if (armorTypes != SkillArmorRequirement.Any && !armorSatisfied)
                armorSatisfied = true;
            if (weaponTypes != SkillWeaponRequirement.Any && !weaponSatisfied)
                weaponSatisfied = true;

            return weaponSatisfied && armorSatisfied;
        }

        /// <summary>
        /// Only raises flags to true and never clears one. Once a category is satisfied, later
        /// items are not tested for it.
        /// </summary>
        private void CheckItem(Item item, ref bool weaponSatisfied, ref bool armorSatisfied)
        {
            if (item == null)
                return;

            if (!weaponSatisfied && MatchesWeapon(item.weaponType))
                weaponSatisfied = true;
            if (!armorSatisfied && MatchesArmor(item.armorType))
                armorSatisfied = true;
        }

        /// <summary>
        /// Tests the flag that matches the item's weapon type against the mask. Any type not
        /// listed, including Null, gives false.
        /// </summary>
        private bool MatchesWeapon(Game.Slot.Enum.WeaponType weaponType)
        {
            return weaponType switch
            {
                Game.Slot.Enum.WeaponType.Sword => (weaponTypes & SkillWeaponRequirement.Sword) != 0,
                Game.Slot.Enum.WeaponType.Staff => (weaponTypes & SkillWeaponRequirement.Staff) != 0,
                Game.Slot.Enum.WeaponType.Dagger => (weaponTypes & SkillWeaponRequirement.Dagger) != 0,
                Game.Slot.Enum.WeaponType.Bow => (weaponTypes & SkillWeaponRequirement.Bow) != 0,
                _ => false,
            };
        }

        /// <summary>
        /// Same as MatchesWeapon, but for armor. Types other than Heavy, Light and Robe give false.
        /// </summary>
        private bool MatchesArmor(Game.Slot.Enum.ArmorType armorType)
        {
            return armorType switch
            {
                Game.Slot.Enum.ArmorType.Heavy => (armorTypes & SkillArmorRequirement.Heavy) != 0,
                Game.Slot.Enum.ArmorType.Light => (armorTypes & SkillArmorRequirement.Light) != 0,
                Game.Slot.Enum.ArmorType.Robe => (armorTypes & SkillArmorRequirement.Robe) != 0,
                _ => false,
            };
        }
    }
}
