/*
 * Finds the skill definition behind a status effect by its source skill ID, searching several
 * skill databases in a fixed order. Databases registered here are used before the ones reached
 * through GameManager. Two hydration methods then fill StatusEffectData from the found skill.
 * Visual hydration only fills fields that are missing. Runtime hydration overwrites timing and
 * stacking with support-skill values.
 */
using Game.Skill;
using Player.Controller;
using UnityEngine;

namespace Game.StatusEffects
{
    public static class StatusEffectSkillResolver
    {
        /// <summary>
        /// Static and shared by all callers. Both stay null until RegisterSkillDatabases is called,
        /// and lookups then go through GameManager.
        /// </summary>
        private static PlayerSkillData _playerSkillData;
        private static DataSkill _itemSkillData;

        /// <summary>
        /// Passing null for either database makes that lookup fall back to GameManager again.
        /// </summary>
        public static void RegisterSkillDatabases(PlayerSkillData playerSkillData, DataSkill itemSkillData)
        {
            _playerSkillData = playerSkillData;
            _itemSkillData = itemSkillData;
        }

        /// <summary>
        /// IDs of zero or less give null. The first match wins, searching in this order: player
        /// skills, item skills, runtime PlayerSkill, the enemy support database, then the system
        /// database. If an ID appears in more than one source, the earlier source shadows the later
        /// ones.
        /// </summary>
        public static Game.Skill.Skill ResolveSourceSkill(int sourceSkillId)
        {
            if (sourceSkillId <= 0)
                return null;

            var playerSkill = _playerSkillData != null
                ? _playerSkillData.FindSkill(sourceSkillId)
                : GameManager.I?.PlayerSkill?.PlayerSkillData?.FindSkill(sourceSkillId);
            if (playerSkill != null)
                return playerSkill;

            var itemSkill = _itemSkillData != null
                ? _itemSkillData.FindSkill(sourceSkillId)
                : GameManager.I?.PlayerSkill?.ItemSkillData?.FindSkill(sourceSkillId);
            if (itemSkill != null)
                return itemSkill;

            var runtimeSkill = GameManager.I?.PlayerSkill?.FindSkill(sourceSkillId);
            if (runtimeSkill != null)
                return runtimeSkill;

            if (EnemySupportSkillDatabase.Instance != null
                && EnemySupportSkillDatabase.Instance.TryGetSkillBySkillId(sourceSkillId, out var enemySupportSkill))
            {
                return enemySupportSkill;
            }

            if (SystemSkillDatabase.Instance != null
                && SystemSkillDatabase.Instance.TryGetSkillBySkillId(sourceSkillId, out var systemSkill))
            {
                return systemSkill;
            }

            return null;
        }

        /// <summary>
        /// Fills in the icon, apply FX, name and description only where they are null or
        /// whitespace, so values the effect already carries are kept. Only an ActiveSkillSupport
        /// source supplies FX.
        /// </summary>
        public static void HydrateVisualData(StatusEffectData effectData)
        {
            if (effectData == null || effectData.sourceSkillId <= 0)
                return;

            var sourceSkill = ResolveSourceSkill(effectData.sourceSkillId);
            if (sourceSkill == null)
            {
                return;
            }

            if (effectData.effectIcon == null)
                effectData.effectIcon = sourceSkill.skillIcon;

            if (effectData.applyFx == null && sourceSkill is ActiveSkillSupport support)
                effectData.applyFx = support.buffFX;

            if (string.IsNullOrWhiteSpace(effectData.effectName))
                effectData.effectName = sourceSkill.skillName ?? string.Empty;

            if (string.IsNullOrWhiteSpace(effectData.description))
                effectData.description = sourceSkill.GetDescriptionText() ?? string.Empty;
        }

        /// <summary>
        /// Works only when the source is an ActiveSkillSupport. The effect ID, name and description
        /// are filled only if they are blank. Stack mode, duration, tick interval, stack cap,
        /// refresh flag, icon and FX are always overwritten, using the same clamps as
        /// SupportSkillEffectBuilder. Magnitude, value type and attribute are left as they are.
        /// </summary>
        public static void HydrateRuntimeData(StatusEffectData effectData)
        {
            if (effectData == null || effectData.sourceSkillId <= 0)
                return;

            var sourceSkill = ResolveSourceSkill(effectData.sourceSkillId) as ActiveSkillSupport;
            if (sourceSkill == null)
                return;

            effectData.effectId = string.IsNullOrWhiteSpace(effectData.effectId)
                ? SupportSkillEffectBuilder.BuildEffectId(sourceSkill)
                : effectData.effectId;
            effectData.effectName = string.IsNullOrWhiteSpace(effectData.effectName)
                ? sourceSkill.skillName ?? string.Empty
                : effectData.effectName;
            effectData.description = string.IsNullOrWhiteSpace(effectData.description)
                ? sourceSkill.GetDescriptionText() ?? string.Empty
                : effectData.description;
            effectData.stackMode = sourceSkill.stackMode;
            effectData.duration = Mathf.Max(0f, sourceSkill.duration);
            effectData.tickInterval = Mathf.Max(0.01f, sourceSkill.tickInterval);
            effectData.maxStacks = Mathf.Max(1, sourceSkill.maxStacks);
            effectData.canRefreshDuration = sourceSkill.canRefreshDuration;
            effectData.effectIcon = sourceSkill.skillIcon;
            effectData.applyFx = sourceSkill.buffFX;
        }
    }
}
