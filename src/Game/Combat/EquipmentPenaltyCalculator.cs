/*
 * Derives two equipment penalties: a grade level from how far an item's grade exceeds what the
 * player's level allows, and a weapon-type flag when the class does not match the weapon. Evaluate
 * and EvaluateEquippedItemIds scan equipped items and return an EquipmentPenaltyState;
 * ApplyWeaponTypePenalty and ApplyGradePenalty then scale a SumAttribute in place. The percentage
 * helpers are shared with the status-effect service so displayed numbers match applied ones.
 */
using System.Collections.Generic;
using Game.Skill;
using Game.Skill.Enum;
using Game.Slot;
using Game.Slot.Enum;
using Game.StatusEffects;
using Menu;
using UnityEngine;

namespace Game.Combat
{
    /// <summary>
    /// 무기 계열/제작 등급 페널티 판정과 보정 계산
    /// </summary>
    public static class EquipmentPenaltyCalculator
    {
        /// <summary>
        /// Upper bound of the grade penalty level; every helper clamps to 0..4.
        /// </summary>
        public const int MaxGradePenaltyLevel = 4;
        private const int GRADE_PENALTY_LINEAR_REDUCTION_PER_LEVEL_PERCENT = 10;
        private const int GRADE_PENALTY_BASE_REDUCTION_PERCENT = 10;
        /// <summary>
        /// Weapon-type mismatch cuts accuracy, evasion, critical rate and attack speed by 15% and
        /// range and move speed by 10%.
        /// </summary>
        private const float WeaponTypePenaltyAccuracyMultiplier = 0.85f;
        private const float WeaponTypePenaltyEvasionMultiplier = 0.85f;
        private const float WeaponTypePenaltyCriticalRateMultiplier = 0.85f;
        private const float WeaponTypePenaltyAttackSpeedMultiplier = 0.85f;
        private const float WeaponTypePenaltyAttackRangeMultiplier = 0.9f;
        private const float WeaponTypePenaltyMoveSpeedMultiplier = 0.9f;

        /// <summary>
        /// Returns default (no weapon penalty, level 0) when the slot list or item data is null.
        /// </summary>
        public static EquipmentPenaltyState Evaluate(
            IReadOnlyList<SlotEquipment> equipmentSlots,
            int playerLevel,
            ClassType heroClass,
            ItemData itemsData)
        {
            if (equipmentSlots == null || itemsData == null)
            {
                return default;
            }

            int maxGradePenaltyLevel = 0;
            bool hasWeaponTypePenalty = false;

            for (int i = 0; i < equipmentSlots.Count; i++)
            {
                var slot = equipmentSlots[i];
                // Empty slots (item id 0) and ids the item data cannot resolve are skipped.
                if (slot == null || slot.item_id == 0)
                {
                    continue;
                }

                var item = itemsData.Get_Item(slot.item_id);
                if (item == null)
                {
                    continue;
                }

                int gradePenaltyLevel = GetGradePenaltyLevel(item, playerLevel);
                // The worst single item sets the level; levels from several items are not added
                // together.
                if (gradePenaltyLevel > maxGradePenaltyLevel)
                {
                    maxGradePenaltyLevel = gradePenaltyLevel;
                }

                hasWeaponTypePenalty |= IsWeaponTypePenaltyRequired(item, heroClass);
                // Once the level is at its cap and the flag is set, neither can change, so the
                // rest of the slots are skipped.
                if (maxGradePenaltyLevel >= MaxGradePenaltyLevel && hasWeaponTypePenalty)
                {
                    break;
                }
            }

            return new EquipmentPenaltyState(hasWeaponTypePenalty, maxGradePenaltyLevel);
        }

        /// <summary>
        /// Same scan as Evaluate over raw item ids; ids of zero or below are skipped.
        /// </summary>
        public static EquipmentPenaltyState EvaluateEquippedItemIds(
            IReadOnlyList<int> equippedItemIds,
            int playerLevel,
            ClassType heroClass,
            ItemData itemsData)
        {
            if (equippedItemIds == null || itemsData == null)
            {
                return default;
            }

            int maxGradePenaltyLevel = 0;
            bool hasWeaponTypePenalty = false;

            for (int i = 0; i < equippedItemIds.Count; i++)
            {
                int itemId = equippedItemIds[i];
                if (itemId <= 0)
                {
                    continue;
                }

                var item = itemsData.Get_Item(itemId);
                if (item == null)
                {
                    continue;
                }

                int gradePenaltyLevel = GetGradePenaltyLevel(item, playerLevel);
                if (gradePenaltyLevel > maxGradePenaltyLevel)
                {
                    maxGradePenaltyLevel = gradePenaltyLevel;
                }

                hasWeaponTypePenalty |= IsWeaponTypePenaltyRequired(item, heroClass);
                if (maxGradePenaltyLevel >= MaxGradePenaltyLevel && hasWeaponTypePenalty)
                {
                    break;
                }
            }

            return new EquipmentPenaltyState(hasWeaponTypePenalty, maxGradePenaltyLevel);
        }

        /// <summary>
        /// 플레이어 레벨과 장비 등급 차이만으로 등급 패널티 여부 판정
        /// </summary>
        public static bool IsGradePenaltyRequired(Item item, int playerLevel)
        {
            return GetGradePenaltyLevel(item, playerLevel) > 0;
        }

        /// <summary>
        /// 장비 등급이 허용 등급보다 몇 단계 높은지 계산합니다.
        /// 한 단계 초과마다 직선 감소는 10%씩 추가하고, 배율 감소는 이전보다 2배씩 커집니다.
        /// </summary>
        public static int GetGradePenaltyLevel(Item item, int playerLevel)
        {
            if (item == null)
            {
                return 0;
            }

            // Compares the grade enum's underlying values, so a larger value counts as a higher
            // grade; an item two values above the allowed grade yields level 2.
            int itemGradeLevel = (int)item.grade;
            int allowedGradeLevel = (int)GetAllowedGradeByLevel(playerLevel);

            int excessGradeLevel = itemGradeLevel - allowedGradeLevel;
            if (excessGradeLevel <= 0)
            {
                return 0;
            }

            // Excess beyond four steps still yields level 4.
            return Mathf.Min(excessGradeLevel, MaxGradePenaltyLevel);
        }

        public static int ClampGradePenaltyLevel(int gradePenaltyLevel)
        {
            return Mathf.Clamp(gradePenaltyLevel, 0, MaxGradePenaltyLevel);
        }

        /// <summary>
        /// 명중률, 회피율, 이동 속도처럼 값에 직접 감소를 적용하는 스탯의 합계 감소율.
        /// 1단계 초과는 10%, 2단계부터 1단계마다 10%씩 추가됩니다.
        /// </summary>
        public static int GetGradePenaltyLinearReductionPercent(int gradePenaltyLevel)
        {
            // Grows by 10 points per level: 1 → 10%, 2 → 20%, 3 → 30%, 4 → 40%; negative levels
            // give 0.
            return GRADE_PENALTY_LINEAR_REDUCTION_PER_LEVEL_PERCENT * ClampGradePenaltyLevel(gradePenaltyLevel);
        }

        /// <summary>
        /// 물리 공격력, 치명타율, 공격 속도처럼 배율 방식으로 감소하는 스탯의 합계 감소율.
        /// 1단계 초과는 10%, 2단계부터 직전 단계가 2배씩 커집니다.
        /// </summary>
        public static int GetGradePenaltyReductionPercent(int gradePenaltyLevel)
        {
            return GRADE_PENALTY_BASE_REDUCTION_PERCENT * GetGradePenaltyScale(gradePenaltyLevel);
        }

        private static int GetGradePenaltyScale(int gradePenaltyLevel)
        {
            int normalizedLevel = ClampGradePenaltyLevel(gradePenaltyLevel);
            // Doubles per level: 1, 2, 4, 8, giving 10%, 20%, 40%, 80% from the method above;
            // level 0 gives 0.
            return normalizedLevel > 0 ? 1 << (normalizedLevel - 1) : 0;
        }

        public static void ApplyWeaponTypePenalty(SumAttribute status)
        {
            if (status == null)
            {
                return;
            }

            // Integer stats are rounded and kept at least 1; accuracy 20 becomes 17. Each call
            // scales again, so applying this twice compounds the cut.
            status.accuracy = Mathf.Max(1, Mathf.RoundToInt(status.accuracy * WeaponTypePenaltyAccuracyMultiplier));
            status.evasion = Mathf.Max(1, Mathf.RoundToInt(status.evasion * WeaponTypePenaltyEvasionMultiplier));
            status.criticalRate *= WeaponTypePenaltyCriticalRateMultiplier;
            status.atkSpd *= WeaponTypePenaltyAttackSpeedMultiplier;
            status.atkRange *= WeaponTypePenaltyAttackRangeMultiplier;
            status.movespd *= WeaponTypePenaltyMoveSpeedMultiplier;
        }

        public static void ApplyGradePenalty(SumAttribute status, int gradePenaltyLevel)
        {
            if (status == null || gradePenaltyLevel <= 0)
            {
                return;
            }

            // Example at level 3: this factor is 0.6 and the linear one below is 0.7, so P. Atk 50
            // becomes 30 and accuracy 20 becomes 14; at level 4 they are 0.2 and 0.6.
            float multiplierDecreaseFactor = (100 - GetGradePenaltyReductionPercent(gradePenaltyLevel)) / 100f;
            status.atk = Mathf.Max(1, Mathf.RoundToInt(status.atk * multiplierDecreaseFactor));

            // Accuracy and move speed take the linear cut; P. Atk, critical rate and attack speed
            // take the doubling one. Evasion is left unchanged here.
            float linearDecreaseFactor = (100 - GetGradePenaltyLinearReductionPercent(gradePenaltyLevel)) / 100f;
            status.accuracy = Mathf.Max(1, Mathf.RoundToInt(status.accuracy * linearDecreaseFactor));
            status.movespd *= linearDecreaseFactor;
            status.criticalRate *= multiplierDecreaseFactor;
            status.atkSpd *= multiplierDecreaseFactor;
        }

        public static ItemGrade GetAllowedGradeByLevel(int playerLevel)
        {
            // Thresholds are checked from highest down: 61+ A, 52+ B, 40+ C, 20+ D, otherwise
            // NoGrade; level 55 allows BGrade.
            if (playerLevel >= 61)
            {
                return ItemGrade.AGrade;
            }

            if (playerLevel >= 52)
            {
                return ItemGrade.BGrade;
            }

            if (playerLevel >= 40)
            {
                return ItemGrade.CGrade;
            }

            if (playerLevel >= 20)
            {
                return ItemGrade.DGrade;
            }

            return ItemGrade.NoGrade;
        }

        public static bool IsWeaponTypePenaltyRequired(Item item, ClassType heroClass)
        {
            if (item == null)
            {
                return false;
            }

            // Staff is allowed for two classes; weapon types not listed, including none, never
            // cause this penalty.
            return item.weaponType switch
            {
                WeaponType.Sword => heroClass != ClassType.Swordman,
                WeaponType.Staff => heroClass != ClassType.Mage && heroClass != ClassType.Monk,
                WeaponType.Dagger => heroClass != ClassType.Thief,
                WeaponType.Bow => heroClass != ClassType.Archer,
                _ => false,
            };
        }
    }
}
