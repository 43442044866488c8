/*
 * Defines the two flat records the status effect system passes around. StatusEffectData is the
 * authored definition of an effect. Its Unity asset fields are marked JsonIgnore so JSON
 * serialization skips them, and it offers derived checks for periodic behaviour, stat modifiers
 * and the id used for lookups. StatusEffectProgress is the saveable and replicable snapshot of one
 * applied effect, carrying remaining time, stack count and a source id in place of the full
 * duration and assets. AppliedStatusEffect converts between the two, and both records implement
 * PurrEquals as field-by-field equality.
 */
using System;
using Game.Skill.Enum;
using UnityEngine;
using PurrNet;
using PurrNet.Packing;
using Newtonsoft.Json;

namespace Game.StatusEffects
{
    [Serializable]
    public class StatusEffectData : IPurrEquatable<StatusEffectData>
    {
        /// <summary>
        /// When blank, RuntimeId falls back to effectName, and Matches moves past the id
        /// comparison.
        /// </summary>
        public string effectId = "";
        public string effectName = "";
        [Multiline] public string description = "";
        public int sourceSkillId;
        public StatusEffectType effectType;
        public StatusEffectTargetType targetType;
        public StatusEffectStackMode stackMode;
        public AddAttribute addAttribute = AddAttribute.none;
        public ValueSkillType valueSkillType;
        public float magnitude;
        /// <summary>
        /// The full length restored on refresh or stacking; negative values are treated as 0.
        /// </summary>
        public float duration = 1f;
        /// <summary>
        /// Users of this value raise it to at least 0.01 s before use.
        /// </summary>
        public float tickInterval = 1f;
        public int maxStacks = 1;
        public bool canRefreshDuration = true;
        /// <summary>
        /// Excludes the effect from IsStatModifier; replicated copies are forced to true.
        /// </summary>
        public bool isVisualOnly;
        /// <summary>
        /// System effects are left out of exported progress and survive snapshot replacement.
        /// </summary>
        public bool isSystemEffect;
        [JsonIgnore]
        public Texture2D effectIcon;
        [JsonIgnore]
        public Rect effectIconUvRect = new Rect(0f, 0f, 1f, 1f);
        [JsonIgnore]
        public GameObject applyFx;

        /// <summary>
        /// Only over-time types tick; all other types just run out.
        /// </summary>
        [JsonIgnore]
        public bool IsPeriodic => effectType == StatusEffectType.DamageOverTime || effectType == StatusEffectType.HealOverTime;
        [JsonIgnore]
        public bool IsStatModifier => !isVisualOnly && (effectType == StatusEffectType.Buff || effectType == StatusEffectType.Debuff);
        /// <summary>
        /// A whitespace-only id counts as missing.
        /// </summary>
        [JsonIgnore]
        public string RuntimeId => string.IsNullOrWhiteSpace(effectId) ? effectName : effectId;

        /// <summary>
        /// Compares assets through PurrEquality and the rectangle and floats exactly.
        /// </summary>
        public bool PurrEquals(StatusEffectData other) => 
            other.effectId == effectId
            && other.effectName == effectName
            && other.description == description
            && other.sourceSkillId == sourceSkillId
            && PurrEquality<StatusEffectType>.Equals(other.effectType, effectType)
            && PurrEquality<StatusEffectTargetType>.Equals(other.targetType, targetType)
            && PurrEquality<StatusEffectStackMode>.Equals(other.stackMode, stackMode)
            && PurrEquality<AddAttribute>.Equals(other.addAttribute, addAttribute)
            && PurrEquality<ValueSkillType>.Equals(other.valueSkillType, valueSkillType)
            && other.magnitude == magnitude
            && other.duration == duration
            && other.tickInterval == tickInterval
            && other.maxStacks == maxStacks
            && other.canRefreshDuration == canRefreshDuration
            && other.isVisualOnly == isVisualOnly
            && other.isSystemEffect == isSystemEffect
            && PurrEquality<Texture2D>.Equals(other.effectIcon, effectIcon)
            && other.effectIconUvRect == effectIconUvRect
            && PurrEquality<GameObject>.Equals(other.applyFx, applyFx);
    }

    [Serializable]
    public sealed class StatusEffectProgress : IPurrEquatable<StatusEffectProgress>
    {
        public string effectId = string.Empty;
        public string effectName = string.Empty;
        public string description = string.Empty;
        public int sourceSkillId;
        public StatusEffectType effectType;
        public StatusEffectTargetType targetType;
        public StatusEffectStackMode stackMode;
        public AddAttribute addAttribute = AddAttribute.none;
        public ValueSkillType valueSkillType;
        public float magnitude;
        /// <summary>
        /// Becomes the rebuilt definition's duration, so the remainder is what later refreshes
        /// restore.
        /// </summary>
        public float remainingDuration;
        public float tickInterval = 1f;
        public int stacks = 1;
        public int maxStacks = 1;
        public bool canRefreshDuration = true;
        public bool isVisualOnly;
        public bool isSystemEffect;
        /// <summary>
        /// Only the instance id of the source is kept, never the source object.
        /// </summary>
        public int sourceInstanceId;

        /// <summary>
        /// Returns a copy with isVisualOnly forced to true and leaves this record unchanged.
        /// </summary>
        public StatusEffectProgress CloneForPresentation()
        {
            return new StatusEffectProgress
            {
                effectId = effectId,
                effectName = effectName,
                description = description,
                sourceSkillId = sourceSkillId,
                effectType = effectType,
                targetType = targetType,
                stackMode = stackMode,
                addAttribute = addAttribute,
                valueSkillType = valueSkillType,
                magnitude = magnitude,
                remainingDuration = remainingDuration,
                tickInterval = tickInterval,
                stacks = stacks,
                maxStacks = maxStacks,
                canRefreshDuration = canRefreshDuration,
                isVisualOnly = true,
                isSystemEffect = isSystemEffect,
                sourceInstanceId = sourceInstanceId
            };
        }

        public bool PurrEquals(StatusEffectProgress other) =>
            other.effectId == effectId
            && other.effectName == effectName
            && other.description == description
            && other.sourceSkillId == sourceSkillId
            && PurrEquality<StatusEffectType>.Equals(other.effectType, effectType)
            && PurrEquality<StatusEffectTargetType>.Equals(other.targetType, targetType)
            && PurrEquality<StatusEffectStackMode>.Equals(other.stackMode, stackMode)
            && PurrEquality<AddAttribute>.Equals(other.addAttribute, addAttribute)
            && PurrEquality<ValueSkillType>.Equals(other.valueSkillType, valueSkillType)
            && other.magnitude == magnitude
            && other.remainingDuration == remainingDuration
            && other.tickInterval == tickInterval
            && other.stacks == stacks
            && other.maxStacks == maxStacks
            && other.canRefreshDuration == canRefreshDuration
            && other.isVisualOnly == isVisualOnly
            && other.isSystemEffect == isSystemEffect
            && other.sourceInstanceId == sourceInstanceId;
    }
}
