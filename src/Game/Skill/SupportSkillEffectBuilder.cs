/*
 * Turns ActiveSkillSupport settings into runtime values: a stable effect ID, a single target type
 * from the mask, StatusEffectData for status effects, and an integer amount for instant support.
 * The magnitude is always addValue times the upgrade multiplier. It is read as absolute or as a
 * percentage of a base value.
 */
using Game.Skill.Enum;
using Game.StatusEffects;
using UnityEngine;

namespace Game.Skill
{
    public static class SupportSkillEffectBuilder
    {
        /// <summary>
        /// Negative IDs are raised to 0, and a null skill also gives "skill_0". For example, ID 42
        /// gives "skill_42".
        /// </summary>
        public static string BuildEffectId(ActiveSkillSupport skill)
        {
            int skillId = Mathf.Max(0, skill != null ? skill.skillID : 0);
            return $"skill_{skillId}";
        }

        /// <summary>
        /// Precedence is Self, then Enemy, then Ally. A mask with none of these bits falls back to
        /// Self.
        /// </summary>
        public static StatusEffectTargetType ResolvePrimaryTargetType(StatusEffectTargetMask targetMask)
        {
            if ((targetMask & StatusEffectTargetMask.Self) != 0)
                return StatusEffectTargetType.Self;
            if ((targetMask & StatusEffectTargetMask.Enemy) != 0)
                return StatusEffectTargetType.Enemy;
            if ((targetMask & StatusEffectTargetMask.Ally) != 0)
                return StatusEffectTargetType.Ally;

            return StatusEffectTargetType.Self;
        }

        /// <summary>
        /// Returns null for a null skill. For damage-over-time or heal-over-time effects with an
        /// attribute set and a source base value given, the percentage is fixed into an absolute
        /// amount at build time. For example, addValue 10 as a Percentage with multiplier 1.5 gives
        /// 15, and a base of 200 then gives an Absolute magnitude of 30. For other cases the value
        /// type is kept unchanged.
        /// </summary>
        public static StatusEffectData BuildStatusEffectData(
            ActiveSkillSupport skill,
            float upgradeMultiplier,
            StatusEffectTargetType targetType,
            float? sourceBaseValue = null)
        {
            if (skill == null)
                return null;

            float resolvedMagnitude = skill.addValue * upgradeMultiplier;
            var resolvedValueType = skill.valueSkillType;
            if (sourceBaseValue.HasValue && IsSourceScaledPeriodic(skill))
            {
                resolvedMagnitude = CalculateEffect(sourceBaseValue.Value, resolvedMagnitude, skill.valueSkillType);
                resolvedValueType = ValueSkillType.Absolute;
            }

            return new StatusEffectData
            {
                effectId = BuildEffectId(skill),
                effectName = string.IsNullOrWhiteSpace(skill.skillName) ? "Support Effect" : skill.skillName,
                description = skill.description ?? string.Empty,
                sourceSkillId = skill.skillID,
                effectType = skill.effectType,
                targetType = targetType,
                stackMode = skill.stackMode,
                addAttribute = skill.addAttribute,
                valueSkillType = resolvedValueType,
                magnitude = resolvedMagnitude,
                duration = Mathf.Max(0f, skill.duration),
                tickInterval = Mathf.Max(0.01f, skill.tickInterval),
                maxStacks = Mathf.Max(1, skill.maxStacks),
                canRefreshDuration = skill.canRefreshDuration,
                effectIcon = skill.skillIcon,
                applyFx = skill.buffFX,
            };
        }

        private static bool IsSourceScaledPeriodic(ActiveSkillSupport skill)
        {
            return skill != null
                   && (skill.effectType == StatusEffectType.DamageOverTime || skill.effectType == StatusEffectType.HealOverTime)
                   && skill.addAttribute != AddAttribute.none;
        }

        /// <summary>
        /// Returns the amount floored to an integer and never below 0. For example, addValue 20 as
        /// a Percentage with multiplier 1 and base 250 gives 50. A null skill gives 0.
        /// </summary>
        public static int CalculateInstantSupportAmount(ActiveSkillSupport skill, float baseValue, float upgradeMultiplier)
        {
            if (skill == null)
                return 0;

            float resolvedMagnitude = skill.addValue * upgradeMultiplier;
            float resolved = CalculateEffect(baseValue, resolvedMagnitude, skill.valueSkillType);
            return Mathf.Max(0, Mathf.FloorToInt(resolved));
        }

        /// <summary>
        /// Percentage reads addValue as a percent of baseValue. Absolute, and any other value type,
        /// returns addValue unchanged.
        /// </summary>
        private static float CalculateEffect(float baseValue, float addValue, ValueSkillType valueSkillType)
        {
            return valueSkillType switch
            {
                ValueSkillType.Absolute => addValue,
                ValueSkillType.Percentage => baseValue * (addValue / 100f),
                _ => addValue,
            };
        }
    }
}
