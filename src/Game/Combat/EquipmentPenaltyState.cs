/*
 * Immutable result of an equipment scan: a weapon-type flag and a grade level, with derived
 * checks. Its default value means no penalty.
 */
using Game.Skill;
using Game.Skill.Enum;
using Game.Slot;
using Game.Slot.Enum;
using Game.StatusEffects;
using Menu;
using Server;
using UnityEngine;

namespace Game.Combat
{
    /// <summary>
    /// 착용 장비로 인해 발생한 페널티 상태
    /// </summary>
    public readonly struct EquipmentPenaltyState
    {
        public EquipmentPenaltyState(bool hasWeaponTypePenalty, int gradePenaltyLevel)
        {
            HasWeaponTypePenalty = hasWeaponTypePenalty;
            GradePenaltyLevel = gradePenaltyLevel;
        }

        public bool HasWeaponTypePenalty { get; }
        public int GradePenaltyLevel { get; }
        /// <summary>
        /// Any positive level counts; the stored level is not clamped here.
        /// </summary>
        public bool HasGradePenalty => GradePenaltyLevel > 0;
        public bool HasAnyPenalty => HasWeaponTypePenalty || HasGradePenalty;
    }
}
